/*
 * The code-behind for the station-tariff view only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls.Noodoe
{
    /// <summary>
    /// Interaction logic for NoodoeStationTariffControl.xaml
    /// </summary>
    public partial class NoodoeStationTariffControl : UserControl
    {
        public NoodoeStationTariffControl()
        {
            InitializeComponent();
        }
    }
}
