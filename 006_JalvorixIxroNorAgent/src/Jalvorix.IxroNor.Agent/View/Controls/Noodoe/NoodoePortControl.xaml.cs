/*
 * Displays one Port model object. The object is passed in through the Port dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.View.Controls.Noodoe
{
    /// <summary>
    /// Interaction logic for NoodoePortControl.xaml
    /// </summary>
    public partial class NoodoePortControl : UserControl
    {
        /// <summary>
        /// No default is registered, so Port is null until it is bound or set, and the XAML
        /// bindings see null until then.
        /// </summary>
        public static readonly DependencyProperty PortProperty = DependencyProperty.Register(
            nameof(Port), typeof(Port), typeof(NoodoePortControl));
        public Port Port
        {
            get { return (Port)GetValue(PortProperty); }
            set { SetValue(PortProperty, value); }
        }

        public NoodoePortControl()
        {
            InitializeComponent();
        }
    }
}
