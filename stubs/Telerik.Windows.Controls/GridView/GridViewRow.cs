// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.GridView): the row container of a RadGridView; its
// DataContext and Item are the row's record (cell templates pass the row as a command parameter).
using System.Windows.Controls;

namespace Telerik.Windows.Controls.GridView;

public class GridViewRow : DataGridRow
{
}
