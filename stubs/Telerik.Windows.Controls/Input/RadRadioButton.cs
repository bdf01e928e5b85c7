// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): a radio button (a plain WPF RadioButton).
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadRadioButton : RadioButton
{
}
