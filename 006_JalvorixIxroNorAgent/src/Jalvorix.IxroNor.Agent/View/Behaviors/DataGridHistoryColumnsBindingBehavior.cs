/*
 * Builds the columns of a Telerik RadGridView at run time from an attached collection of
 * HistoryColumnViewModel items, with one GridViewDataColumn per item. The IsEnabled property hooks
 * the grid's Loaded event for a first build. Assigning a non-null HistoryColumns value rebuilds
 * the columns, and so does resetting IsConfigured to false. ConfigureColumns is the one routine
 * that clears and refills the columns, and it ends by setting IsConfigured to true, which feeds
 * back into that property's callback.
 */
using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.View.Behaviors
{
    public class DataGridHistoryColumnsBindingBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled",
            typeof(bool),
            typeof(DataGridHistoryColumnsBindingBehavior),
            new PropertyMetadata(false, OnIsEnabledChanged));

        /// <summary>
        /// ConfigureColumns sets this to true after each build; setting it back to false from
        /// outside asks for a fresh build.
        /// </summary>
        public static readonly DependencyProperty IsConfiguredProperty = DependencyProperty.RegisterAttached(
            "IsConfigured",
            typeof(bool),
            typeof(DataGridHistoryColumnsBindingBehavior),
            new PropertyMetadata(false, OnIsConfiguredChanged));

        public static readonly DependencyProperty HistoryColumnsProperty = DependencyProperty.RegisterAttached(
            "HistoryColumns",
            typeof(IReadOnlyCollection<HistoryColumnViewModel>),
            typeof(DataGridHistoryColumnsBindingBehavior),
            new PropertyMetadata(null, OnHistoryColumnsChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        public static bool GetIsConfigured(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsConfiguredProperty);
        }

        public static void SetIsConfigured(DependencyObject obj, bool value)
        {
            obj.SetValue(IsConfiguredProperty, value);
        }

        public static IReadOnlyCollection<HistoryColumnViewModel> GetHistoryColumns(DependencyObject obj)
        {
            return (IReadOnlyCollection<HistoryColumnViewModel>)obj.GetValue(HistoryColumnsProperty);
        }

        public static void SetHistoryColumns(DependencyObject obj, bool value)
        {
            obj.SetValue(HistoryColumnsProperty, value);
        }

        private static void OnHistoryColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadGridView gridView = (RadGridView)d;

            // A null new value does nothing, so the current columns stay until the next build.
            var historyColumns = (IReadOnlyCollection<HistoryColumnViewModel>?)e.NewValue;

            if (historyColumns != null)
            {
                ConfigureColumns(gridView);
            }
        }

        private static void OnIsConfiguredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadGridView gridView = (RadGridView)d;

            var historyColumns = GetHistoryColumns(gridView);

            // Rebuilds when the flag turns false, or when it turns true while a collection is set
            // and the grid already has columns. When ConfigureColumns flips the flag from false to
            // true after adding at least one column, this runs ConfigureColumns once more. That
            // nested call sets an unchanged true value, so no further callback fires.
            if (!(bool)e.NewValue || (historyColumns != null && gridView.Columns.Count > 0))
            {
                ConfigureColumns(gridView);
            }
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gridView = d as RadGridView;

            // Subscribes on any change of IsEnabled, whatever the new value; OnLoaded removes the
            // handler after the first load.
            gridView.Loaded += OnLoaded;
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as RadGridView;

            grid.Loaded -= OnLoaded;

            ConfigureColumns(grid);
        }

        private static void ConfigureColumns(RadGridView grid)
        {
            // Clearing first makes every call a full rebuild, so repeated calls never duplicate
            // columns; with no collection set, the grid is left with no columns.
            grid.Columns.Clear();

            var historyColumns = GetHistoryColumns(grid);

            if (historyColumns == null)
            {
                return;
            }

            foreach (var historyColumn in historyColumns)
            {
                // For two items where only the first has IsSelected true, both columns are added
                // and the second starts hidden.
                GridViewDataColumn column = new GridViewDataColumn()
                {
                    Header = historyColumn.Title,
                    DataMemberBinding = new System.Windows.Data.Binding(historyColumn.Path),
                    IsSearchable = true,
                    IsVisible = historyColumn.IsSelected
                };

                grid.Columns.Add(column);
            }

            SetIsConfigured(grid, true);
        }
    }
}
