// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): the arguments of RadGridView.AutoGeneratingColumn.
using System.ComponentModel;

namespace Telerik.Windows.Controls;

public class GridViewAutoGeneratingColumnEventArgs : CancelEventArgs
{
    public GridViewAutoGeneratingColumnEventArgs(GridViewColumn column)
    {
        Column = column;
    }

    public GridViewColumn Column { get; set; }
}
