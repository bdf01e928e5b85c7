/*
 * Code-behind that just builds the control from XAML; its bindings draw on whatever DataContext it
 * receives from its parent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign
{
    /// <summary>
    /// Interaction logic for TibaSetLostTicketUserControl.xaml
    /// </summary>
    public partial class TibaSetLostTicketUserControl : UserControl
    {
        public TibaSetLostTicketUserControl()
        {
            this.InitializeComponent();
        }
    }
}
