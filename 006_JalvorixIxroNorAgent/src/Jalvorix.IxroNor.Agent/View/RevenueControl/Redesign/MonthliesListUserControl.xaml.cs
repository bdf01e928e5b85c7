/*
 * Wraps a Telerik RadGridView named grid and exposes bindable loading state, items, selected item,
 * two commands and an auto-generate switch as dependency properties. AutoGenerateColumns chooses
 * how the grid's columns are built. When it is false, every change to Columns rebuilds
 * grid.Columns from that collection and then re-appends the columns tagged "CmdColumn". When it is
 * true, the grid's auto-generating handler inserts each generated column itself and reorders so
 * that data columns come before every non-data column.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

public partial class MonthliesListUserControl : UserControl
{
    /// <summary>
    /// Backing store for Columns, which always hands out this one instance. The constructor
    /// subscribes to its changes, so edits made after construction reach the grid.
    /// </summary>
    private ObservableCollection<GridViewColumn> _columns = new ObservableCollection<GridViewColumn>();

    public static readonly DependencyProperty IsLoadingProperty =
        DependencyProperty.Register(
            nameof(IsLoading),
            typeof(bool),
            typeof(MonthliesListUserControl),
            new PropertyMetadata(default(bool)));

    public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
        nameof(Items),
        typeof(IEnumerable<object>),
        typeof(MonthliesListUserControl),
        new PropertyMetadata(default(IEnumerable<object>)));

    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
        nameof(SelectedItem),
        typeof(object),
        typeof(MonthliesListUserControl),
        new PropertyMetadata(default(object?)));

    public static readonly DependencyProperty ResetCommandProperty =
        DependencyProperty.Register(
            nameof(ResetCommand),
            typeof(ICommand),
            typeof(MonthliesListUserControl),
            new PropertyMetadata(default(ICommand)));

    public static readonly DependencyProperty DetailsCommandProperty =
        DependencyProperty.Register(
            nameof(DetailsCommand),
            typeof(ICommand),
            typeof(MonthliesListUserControl),
            new PropertyMetadata(default(ICommand)));

    /// <summary>
    /// Defaults to false, so the Columns collection drives the grid layout unless a binding or
    /// setter turns generation on.
    /// </summary>
    public static readonly DependencyProperty AutoGenerateColumnsProperty =
        DependencyProperty.Register(
            nameof(AutoGenerateColumns),
            typeof(bool),
            typeof(MonthliesListUserControl),
            new PropertyMetadata(false));

    #region properties

    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }

    public IEnumerable<object> Items
    {
        get { return (IEnumerable<object>)GetValue(ItemsProperty); }
        set { SetValue(ItemsProperty, value); }
    }

    public object? SelectedItem
    {
        get { return GetValue(SelectedItemProperty); }
        set { SetValue(SelectedItemProperty, value); }
    }

    public object? ResetCommand
    {
        get { return (ICommand?)GetValue(ResetCommandProperty); }
        set { SetValue(ResetCommandProperty, value); }
    }

    public object? DetailsCommand
    {
        get { return (ICommand?)GetValue(DetailsCommandProperty); }
        set { SetValue(DetailsCommandProperty, value); }
    }

    public bool AutoGenerateColumns
    {
        get { return (bool)GetValue(AutoGenerateColumnsProperty); }
        set { SetValue(AutoGenerateColumnsProperty, value); }
    }

    public ObservableCollection<GridViewColumn> Columns => _columns;

    #endregion

    public MonthliesListUserControl()
    {
        InitializeComponent();
        // Subscribing after InitializeComponent ensures the grid field from the markup exists when
        // the handler first runs.
        Columns.CollectionChanged += Columns_CollectionChanged;
    }

    /// <summary>
    /// Rebuilds rather than patches: each add, remove or reset re-adds the whole Columns list.
    /// Example: grid [A, Cmd] with Columns becoming [A, B] yields grid [A, B, Cmd].
    /// </summary>
    private void Columns_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (!AutoGenerateColumns && Columns != null)
        {
            // keep the command columns and append them after the custom columns.
            List<GridViewColumn> noHeaderColumns = grid.Columns.OfType<GridViewColumn>().Where(x => (string)x.Tag == "CmdColumn").ToList();
            // Clearing first prevents duplicates, since every column in Columns is added again
            // below.
            grid.Columns.Clear();
            foreach (GridViewColumn column in Columns)
            {
                grid.Columns.Add(column);
            }

            grid.Columns.AddRange(noHeaderColumns);
        }
    }

    private void grid_AutoGeneratingColumn(object sender, GridViewAutoGeneratingColumnEventArgs e)
    {
        // In Columns mode the event is left untouched and not cancelled.
        if (!AutoGenerateColumns)
        {
            return;
        }

        // sender is the grid raising the event; this local shadows the grid field.
        RadGridView? grid = sender as RadGridView;
        if (grid != null)
        {
            grid.Columns.Add(e.Column);

            // Cancelling after the manual add stops the grid from adding the same column a second
            // time.
            e.Cancel = true;
            // Example: grid [Cmd, Data1] receiving Data2 becomes [Cmd, Data1, Data2], splits into
            // data [Data1, Data2] and others [Cmd], and ends as [Data1, Data2, Cmd].
            List<GridViewColumn> allColumns = grid.Columns.OfType<GridViewColumn>().ToList();
            // auto generated data columns
            List<GridViewDataColumn> dataColumns = grid.Columns.OfType<GridViewDataColumn>().ToList();
            // new add command columns.
            List<GridViewColumn> commonColumns = allColumns.Except(dataColumns).ToList(); 
            // remove old columns
            grid.Columns.Clear();
            // add auto-generate column
            grid.Columns.AddRange(dataColumns);
            // add new add columns
            grid.Columns.AddRange(commonColumns);
        }
    }

}
