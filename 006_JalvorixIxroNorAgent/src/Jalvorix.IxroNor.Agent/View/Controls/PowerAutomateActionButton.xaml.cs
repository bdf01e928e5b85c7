using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
///     Interaction logic for PowerAutomateActionButton.xaml
/// </summary>
public partial class PowerAutomateActionButton : UserControl
{
    /// <summary>
    /// No code-behind logic; everything comes from the XAML.
    /// </summary>
    public PowerAutomateActionButton()
    {
        InitializeComponent();
    }
}
