/*
 * Displays one charge session. The parent passes a NoodoeChargeSessionViewModel in through the
 * Session dependency property, and the XAML binds to it.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Noodoe;

namespace Jalvorix.IxroNor.Agent.View.Controls.Noodoe
{
    /// <summary>
    /// Interaction logic for NoodoeChargeSessionControl.xaml
    /// </summary>
    public partial class NoodoeChargeSessionControl : UserControl
    {
        /// <summary>
        /// This is a dependency property so that a parent can bind a session view model into it. It
        /// is null until that binding or a setter supplies one.
        /// </summary>
        public static readonly DependencyProperty SessionProperty = DependencyProperty.Register(nameof(Session),
            typeof(NoodoeChargeSessionViewModel), typeof(NoodoeChargeSessionControl));
        public NoodoeChargeSessionViewModel Session
        {
            get { return (NoodoeChargeSessionViewModel)GetValue(SessionProperty); }
            set { SetValue(SessionProperty, value); }
        }

        public NoodoeChargeSessionControl()
        {
            InitializeComponent();
        }
    }
}
