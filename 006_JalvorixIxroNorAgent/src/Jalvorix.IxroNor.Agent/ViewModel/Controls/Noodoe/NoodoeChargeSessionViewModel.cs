/*
 * Represents one Noodoe charge session in a list by its Id and fetches the session details only
 * when the row is first expanded. The fetch runs on a thread pool task, and its result is posted
 * back to the WPF dispatcher.
 */
using System.Threading.Tasks;
using System.Windows;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.Noodoe
{
    public class NoodoeChargeSessionViewModel : ViewModelBase
    {
        private readonly INoodoeClient _noodoeClient;

        private bool _isLoading;
        private bool _isExpanded;

        private ChargeSession _session;

        public NoodoeChargeSessionViewModel(string id, INoodoeClient noodoeClient)
        {
            Id = id;
            _noodoeClient = noodoeClient;
        }

        public string Id { get; }

        public bool IsLoading { get => _isLoading; private set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));

                // A request is made only on expand while no session is held. Collapsing, or
                // expanding after a session has arrived, makes no request.
                if (value && Session == null)
                {
                    IsLoading = true;
                    Task.Run(LoadAsync).LogExceptions();
                }
            }
        }

        public ChargeSession Session { get => _session; set { _session = value; OnPropertyChanged(nameof(Session)); } }

        private async Task LoadAsync()
        {
            var response = await _noodoeClient.GetNoodoeChargeSessionAsync(Id);
            var session = response.ChargeSession;
            // Session and IsLoading raise change notifications for bound controls, so they are set
            // on the UI thread. When there is no current Application, nothing is assigned.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                Session = session;
                IsLoading = false;
            });
        }
    }
}
