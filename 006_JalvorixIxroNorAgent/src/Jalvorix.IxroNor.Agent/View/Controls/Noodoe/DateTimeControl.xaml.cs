/*
 * A user control with three bindable inputs: a title, a nullable date-time offset and a nullable
 * Unix-style number. The XAML displays them, and none of them has logic here.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls.Noodoe
{
    /// <summary>
    /// Interaction logic for DateTimeControl.xaml
    /// </summary>
    public partial class DateTimeControl : UserControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title),
            typeof(string), typeof(DateTimeControl));
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        /// <summary>
        /// Nullable, so a missing date is held as null. It starts null because no default metadata
        /// is registered.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value),
            typeof(DateTimeOffset?), typeof(DateTimeControl));
        public DateTimeOffset? Value
        {
            get { return (DateTimeOffset?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Separate from Value: nothing in this class converts between UnixValue and Value, so each
        /// holds only what is assigned or bound to it.
        /// </summary>
        public static readonly DependencyProperty UnixValueProperty =
            DependencyProperty.Register(nameof(UnixValue), typeof(double?), typeof(DateTimeControl));

        public double? UnixValue
        {
            get { return (double?)GetValue(UnixValueProperty); }
            set { SetValue(UnixValueProperty, value); }
        }

        public DateTimeControl()
        {
            InitializeComponent();
        }
    }
}
