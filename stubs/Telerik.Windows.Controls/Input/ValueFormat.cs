// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): how RadNumericUpDown shows its value.
namespace Telerik.Windows.Controls;

public enum ValueFormat
{
    Numeric
}
