/*
 * Code-behind limited to InitializeComponent, so this control's content comes from its XAML and
 * the DataContext it is handed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign
{
    /// <summary>
    /// Interaction logic for TibaMonthlyDetailsUserControl.xaml
    /// </summary>
    public partial class TibaMonthlyDetailsUserControl : UserControl
    {
        public TibaMonthlyDetailsUserControl()
        {
            InitializeComponent();
        }
    }
}
