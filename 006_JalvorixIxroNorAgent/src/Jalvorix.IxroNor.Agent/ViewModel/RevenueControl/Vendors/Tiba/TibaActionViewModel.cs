/*
 * Holds the list of named commands for the Tiba execute-action form, plus an action-panel-mode
 * flag that raises change notifications. TibaRevenueControlViewModel creates this view model when
 * its execute-action command runs, places it behind a TibaActionUserControl, and enables
 * execute-action only while this Actions list has at least one entry.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Enums;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Tiba
{
    internal class TibaActionViewModel : BaseActionViewModel
    {
        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;

        private bool _isActionPanelMode;

        /// <summary>
        /// The setter is private, so only this class can replace the list. The contents can still
        /// be changed through the List reference.
        /// TibaRevenueControlViewModel.IsExecuteActionEnabled reads Count and needs it to be
        /// greater than zero.
        /// </summary>
        public List<TibaAction> Actions { get; private set; } = new();

        public override string CommandDisplayName => "Execute action";
        public TibaActionUserControl UserControl { get; set; }

        public override ICommand ApplyCommand => new ErrorHandlingDelegateCommand(() =>
        {

        }, () => false);

        public TibaActionViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, ILogger logger, IAutofillingDataPublisher autofillingDataPublisher) : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _analyticsTracker = analyticsTracker;
            _autofillingDataPublisher = autofillingDataPublisher;
            Actions = new();
        }

        public bool IsActionPanelMode
        {
            get => _isActionPanelMode;
            // Raises PropertyChanged on every assignment, even when the value is unchanged,
            // because it does not go through SetProperty.
            set
            {
                _isActionPanelMode = value;
                OnPropertyChanged(nameof(IsActionPanelMode));
            }
        }

        public override IRevenueControlCommandParams? GetRevenueControlCommandParams() => null;

        /// <summary>
        /// Pairs a display name with the command it runs. Both are set once in the constructor and
        /// have private setters.
        /// </summary>
        public class TibaAction
        {
            public string Name { get; private set; }
            public ICommand Action { get; private set; }

            public TibaAction(string name, ICommand action)
            {
                Name = name;
                Action = action;
            }
        }
    }
}
