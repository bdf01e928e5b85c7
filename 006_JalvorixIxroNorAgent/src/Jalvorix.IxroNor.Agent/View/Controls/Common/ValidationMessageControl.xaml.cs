/*
 * Code-behind for a validation message user control that exposes ErrorMessage and ErrorTooltip as
 * dependency properties, both defaulting to an empty string.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls.Common
{
    /// <summary>
    /// Interaction logic for ValidationMessageControl.xaml
    /// </summary>
    public partial class ValidationMessageControl : UserControl
    {
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register(nameof(ErrorMessage), typeof(string),
           typeof(ValidationMessageControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ErrorTooltipProperty = DependencyProperty.Register(nameof(ErrorTooltip), typeof(string),
           typeof(ValidationMessageControl), new PropertyMetadata(string.Empty));

        public ValidationMessageControl()
        {
            InitializeComponent();
        }

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        public string ErrorTooltip
        {
            get
            {
                // When the tooltip is null or empty the getter returns ErrorMessage, so for the
                // message "Required" with no tooltip set it returns "Required". WPF bindings read
                // the dependency property itself rather than this getter, so the fallback applies
                // only to code that reads the property.
                var result = (string?)GetValue(ErrorTooltipProperty);

                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }

                return ErrorMessage;
            }
            set => SetValue(ErrorTooltipProperty, value);
        }
    }
}
