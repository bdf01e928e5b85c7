/*
 * Code-behind that only calls InitializeComponent; the control's layout and bindings are defined
 * in XAML and fed by its DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign
{
    /// <summary>
    /// Interaction logic for TibaMonthliesListActionUserControl.xaml
    /// </summary>
    public partial class TibaMonthliesListActionUserControl : UserControl
    {
        public TibaMonthliesListActionUserControl()
        {
            InitializeComponent();
        }
    }
}
