/*
 * Code-behind that only builds the control from XAML in its constructor; data reaches it solely
 * through the DataContext it is given.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign
{
    /// <summary>
    /// Interaction logic for ResolveParkingActionUserControl.xaml
    /// </summary>
    public partial class ResolveParkingActionUserControl : UserControl
    {
        public ResolveParkingActionUserControl()
        {
            InitializeComponent();
        }
    }

}
