// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): a text box (a plain WPF TextBox).
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadWatermarkTextBox : TextBox
{
}
