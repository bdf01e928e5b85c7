/*
 * The code-behind for the current-station view only loads its XAML.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls.Noodoe
{
    /// <summary>
    /// Interaction logic for NoodoeCurrentStationControl.xaml
    /// </summary>
    public partial class NoodoeCurrentStationControl : UserControl
    {
        public NoodoeCurrentStationControl()
        {
            InitializeComponent();
        }
    }
}
