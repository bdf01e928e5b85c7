/*
 * Code-behind whose only work is loading the control's XAML-defined layout in its constructor.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;

public partial class BaseConfirmCommandUserControl : UserControl
{
    public BaseConfirmCommandUserControl()
    {
        InitializeComponent();
    }
}
