/*
 * Code-behind that just runs InitializeComponent, so its XAML and the DataContext it is given
 * determine this control's content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign
{
    /// <summary>
    /// Interaction logic for TibaValidateTicketUserControl.xaml
    /// </summary>
    public partial class TibaValidateTicketUserControl : UserControl
    {
        public TibaValidateTicketUserControl()
        {
            this.InitializeComponent();
        }
    }
}
