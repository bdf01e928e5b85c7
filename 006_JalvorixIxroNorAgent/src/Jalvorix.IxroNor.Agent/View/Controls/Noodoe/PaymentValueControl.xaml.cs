/*
 * A user control that shows one optional number supplied through its bindable Value property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls.Noodoe
{
    /// <summary>
    /// Interaction logic for PaymentValueControl.xaml
    /// </summary>
    public partial class PaymentValueControl : UserControl
    {
        /// <summary>
        /// No default is given at registration, so Value starts as null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(double?), typeof(PaymentValueControl));
        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public PaymentValueControl()
        {
            InitializeComponent();
        }
    }
}
