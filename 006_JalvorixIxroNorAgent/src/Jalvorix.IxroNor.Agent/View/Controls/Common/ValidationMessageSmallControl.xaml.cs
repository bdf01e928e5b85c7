/*
 * Code-behind for a compact validation message user control with the same two string dependency
 * properties, ErrorMessage and ErrorTooltip, both defaulting to empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls.Common
{
    /// <summary>
    /// Interaction logic for ValidationMessageSmallControl.xaml
    /// </summary>
    public partial class ValidationMessageSmallControl : UserControl
    {
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register(nameof(ErrorMessage), typeof(string),
           typeof(ValidationMessageSmallControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ErrorTooltipProperty = DependencyProperty.Register(nameof(ErrorTooltip), typeof(string),
           typeof(ValidationMessageSmallControl), new PropertyMetadata(string.Empty));

        public ValidationMessageSmallControl()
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
                // ErrorMessage stands in when this value is null or empty, so a message "Too long"
                // with no tooltip gives the tooltip "Too long". Bindings use the dependency
                // property directly and bypass this fallback.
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
