/*
 * A text display control. It exposes a bindable string Value and creates its own view model as its
 * data context.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Noodoe;

namespace Jalvorix.IxroNor.Agent.View.Controls.Noodoe
{
    /// <summary>
    /// Interaction logic for TextBlockWithContextControl.xaml
    /// </summary>
    public partial class TextBlockWithContextControl : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(TextBlockWithContextControl));
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public TextBlockWithContextControl()
        {
            InitializeComponent();
            // This runs after InitializeComponent and replaces the control's inherited
            // DataContext. As a result, bindings on this control that have no explicit source
            // resolve against this new view model, not against the parent's.
            DataContext = new TextBlockWithContextControlViewModel();
        }
    }
}
