/*
 * The code-behind for the location-info view only loads its XAML.
 */
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls.Noodoe
{
    /// <summary>
    /// Interaction logic for NoodoeLocationInfoControl.xaml
    /// </summary>
    public partial class NoodoeLocationInfoControl : UserControl
    {
        public NoodoeLocationInfoControl()
        {
            InitializeComponent();
        }
    }
}
