/*
 * Shows the Parkchirp transactions view. The caller supplies the view model, and radio buttons
 * filter the GridTransactions grid by its last column.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Parkchirp;

namespace Jalvorix.IxroNor.Agent.View.Controls.Parkchirp
{
    /// <summary>
    /// Interaction logic for ParkchirpUserControl.xaml
    /// </summary>
    public partial class ParkchirpUserControl : UserControl
    {
        public ParkchirpUserControl(ParkchirpUserControlViewModel viewModel)
        {
            base.DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// When the checked button's content is "All", the filter on the last column is removed.
        /// Any other content, for example "Paid", filters that column to rows equal to "Paid".
        /// </summary>
        private void OnRadRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadRadioButton;
            // The code selects the column by position, so reordering the grid's columns changes
            // which field the buttons filter.
            var descriptor = GridTransactions.Columns.Last().ColumnFilterDescriptor;
            // Notifications are suspended while the operator and value change, so the grid
            // refilters once on resume instead of once per change.
            descriptor.SuspendNotifications();
            if (radioButton.Content.Equals("All"))
                descriptor.FieldFilter.Clear();
            else
            {
                descriptor.FieldFilter.Filter1.Operator = FilterOperator.IsEqualTo;
                descriptor.FieldFilter.Filter1.Value = radioButton.Content;
            }
            descriptor.ResumeNotifications();
        }
    }
}
