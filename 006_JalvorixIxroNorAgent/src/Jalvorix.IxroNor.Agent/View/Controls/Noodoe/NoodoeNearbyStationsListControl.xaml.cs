/*
 * Lists nearby stations. The parent supplies two things through dependency properties: a
 * collection of station view models, and a flag saying whether any nearby stations are available.
 * The XAML binds to both.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Noodoe;

namespace Jalvorix.IxroNor.Agent.View.Controls.Noodoe
{
    /// <summary>
    /// Interaction logic for NoodoeNearbyStationsListControl.xaml
    /// </summary>
    public partial class NoodoeNearbyStationsListControl : UserControl
    {
        /// <summary>
        /// Because the type is an ObservableCollection, items that are added or removed in the
        /// bound collection raise change notifications for list bindings. Replacing the whole
        /// collection goes through this property instead. The default is null.
        /// </summary>
        public static readonly DependencyProperty StationsProperty = DependencyProperty.Register(
            nameof(Stations), typeof(ObservableCollection<NoodoeStationControlViewModel>),
            typeof(NoodoeNearbyStationsListControl));
        public ObservableCollection<NoodoeStationControlViewModel> Stations
        {
            get { return (ObservableCollection<NoodoeStationControlViewModel>)GetValue(StationsProperty); }
            set { SetValue(StationsProperty, value); }
        }

        /// <summary>
        /// The default is false, so the control treats nearby stations as unavailable until a
        /// binding or setter says otherwise.
        /// </summary>
        public static readonly DependencyProperty IsNearbyStationsAvailableProperty = DependencyProperty.Register(
            nameof(IsNearbyStationsAvailable), typeof(bool), typeof(NoodoeNearbyStationsListControl),
            new PropertyMetadata(false));
        public bool IsNearbyStationsAvailable
        {
            get { return (bool)GetValue(IsNearbyStationsAvailableProperty); }
            set { SetValue(IsNearbyStationsAvailableProperty, value); }
        }

        public NoodoeNearbyStationsListControl()
        {
            InitializeComponent();
        }
    }
}
