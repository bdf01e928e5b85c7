/*
 * Code-behind for a user control that adds one bindable bool, IsNotLoading, to the controls it
 * builds from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign
{
    /// <summary>
    /// Interaction logic for ParkingBaseSearchTicketParamsUserControl.xaml
    /// </summary>
    public partial class ParkingBaseSearchTicketParamsUserControl : UserControl
    {
        /// <summary>
        /// Registered as a dependency property with default true, so the control counts as not
        /// loading until a binding or setter supplies false.
        /// </summary>
        public static readonly DependencyProperty IsNotLoadingProperty =
            DependencyProperty.Register(
                nameof(IsNotLoading), typeof(bool), typeof(ParkingBaseSearchTicketParamsUserControl), new PropertyMetadata(true));

        public bool IsNotLoading
        {
            get { return (bool)GetValue(IsNotLoadingProperty); }
            set { SetValue(IsNotLoadingProperty, value); }
        }

        public ParkingBaseSearchTicketParamsUserControl()
        {
            this.InitializeComponent();
        }
    }
}
