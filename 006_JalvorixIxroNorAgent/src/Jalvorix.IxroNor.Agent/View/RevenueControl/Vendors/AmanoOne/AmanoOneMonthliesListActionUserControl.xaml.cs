/*
 * Code-behind for a markup-defined view; the constructor only runs InitializeComponent to build
 * it.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Vendors.AmanoOne;

public partial class AmanoOneMonthliesListActionUserControl : UserControl
{
    public AmanoOneMonthliesListActionUserControl()
    {
        InitializeComponent();
    }
}
