/*
 * Code-behind limited to the InitializeComponent call; the XAML and the DataContext supplied to
 * the control define what it shows.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign
{
    /// <summary>
    /// Interaction logic for TibaShowTicketInfoUserControl.xaml
    /// </summary>
    public partial class TibaShowTicketInfoUserControl : UserControl
    {
        public TibaShowTicketInfoUserControl()
        {
            this.InitializeComponent();
        }
    }
}
