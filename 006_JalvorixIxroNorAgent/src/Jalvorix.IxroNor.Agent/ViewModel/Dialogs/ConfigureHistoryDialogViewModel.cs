/*
 * Splits a list of history grid columns into selected and unselected lists for a dialog. Apply or
 * reset then rebuilds HistoryColumns as one ordered list and closes the dialog with a true result.
 * The constructor keeps the selected columns in their given order and sorts the unselected ones by
 * Title. Apply marks each column by the list it ends up in. Reset instead selects the columns
 * whose paths match the settings service defaults, in the defaults' order. HistoryColumns is set
 * only by these two commands, so it stays null until one of them runs.
 */
using Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.Dialogs;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using Jalvorix.Utils.Core.Extensions;
using Jalvorix.IxroNor.Agent.Services;

namespace Jalvorix.IxroNor.Agent.ViewModel.Dialogs
{
    public class ConfigureHistoryDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Both commands copy this to a local and clear the field before setting DialogResult and
        /// calling Close.
        /// </summary>
        private View.Dialogs.ConfigureHistoryDialog _configureHistoryDialog;
        private readonly ICallHistoryGridSettingsService _settingsService;

        public ObservableCollection<HistoryColumnViewModel> HistoryColumns { get; set; }
        public ObservableCollection<HistoryColumnViewModel> SelectedHistoryColumns { get; set; }
        public ObservableCollection<HistoryColumnViewModel> UnselectedHistoryColumns { get; set; }

        public ICommand ApplyColumnsConfigurationCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // IsSelected is taken from the list a column sits in at apply time, not from
                    // the value it had before.
                    SelectedHistoryColumns.ForEach(column => column.IsSelected = true);
                    UnselectedHistoryColumns.ForEach(column => column.IsSelected = false);

                    // Selected columns come first in their current order, then unselected ones.
                    // For example, selected [A, B] and unselected [C] give [A, B, C], with A and B
                    // marked selected.
                    HistoryColumns = new ObservableCollection<HistoryColumnViewModel>(SelectedHistoryColumns.Concat(UnselectedHistoryColumns));

                    var tempConfigureHistoryDialog = _configureHistoryDialog;
                    _configureHistoryDialog = null;

                    tempConfigureHistoryDialog.DialogResult = true;
                    tempConfigureHistoryDialog.Close();
                });
            }
        }

        public ICommand ResetColumnsConfigurationCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Defaults are matched to the current columns only by Path.
                    var defaultColumns = _settingsService.GetDefaults();

                    // This is a deferred query over both collections, so each later use enumerates
                    // them again in selected-then-unselected order.
                    var allColumns = SelectedHistoryColumns.Concat(UnselectedHistoryColumns);

                    // Clears every selection first, so only columns named by the defaults end up
                    // selected.
                    allColumns.ForEach(col => col.IsSelected = false);

                    var resetColumnsList = new List<HistoryColumnViewModel>();

                    foreach (var defColumn in defaultColumns)
                    {
                        // A default whose Path matches no current column is skipped. If several
                        // columns share a Path, only the first is selected.
                        var actualColumn = allColumns.FirstOrDefault(col => col.Path == defColumn.Path);
                        if (actualColumn != null)
                        {
                            actualColumn.IsSelected = true;
                            resetColumnsList.Add(actualColumn);
                        }
                    }

                    // Columns not in the defaults follow, unselected, in their existing order. For
                    // example, defaults [B, X] over columns [A, B, C] give [B, A, C] with only B
                    // selected.
                    resetColumnsList.AddRange(allColumns.Except(resetColumnsList));

                    HistoryColumns = new ObservableCollection<HistoryColumnViewModel>(resetColumnsList);

                    var tempConfigureHistoryDialog = _configureHistoryDialog;
                    _configureHistoryDialog = null;

                    tempConfigureHistoryDialog.DialogResult = true;
                    tempConfigureHistoryDialog.Close();
                });
            }
        }

        public ConfigureHistoryDialogViewModel(List<HistoryColumnViewModel> historyColumns, View.Dialogs.ConfigureHistoryDialog configureHistoryDialog, ICallHistoryGridSettingsService settingsService)
        {
            // Selected columns keep their input order, while the unselected list starts sorted by
            // Title.
            var selectedColumns = historyColumns.Where(x => x.IsSelected);
            var unselectedColumns = historyColumns.Where(x => !x.IsSelected).OrderBy(x => x.Title);
            SelectedHistoryColumns = new ObservableCollection<HistoryColumnViewModel>(selectedColumns);
            UnselectedHistoryColumns = new ObservableCollection<HistoryColumnViewModel>(unselectedColumns);
            _configureHistoryDialog = configureHistoryDialog;
            _settingsService = settingsService;
        }
    }
}
