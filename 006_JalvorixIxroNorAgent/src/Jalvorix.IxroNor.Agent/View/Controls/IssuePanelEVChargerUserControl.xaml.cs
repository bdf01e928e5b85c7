/*
 * Code-behind for the EV charger issue panel; it only loads its XAML and takes no view model, so
 * its DataContext comes from its parent or host.
 */
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls
{
    /// <summary>
    /// Interaction logic for IssuePanelEVChargerUserControl.xaml
    /// </summary>
    public partial class IssuePanelEVChargerUserControl : UserControl
    {
        public IssuePanelEVChargerUserControl()
        {
            InitializeComponent();
        }
    }
}
