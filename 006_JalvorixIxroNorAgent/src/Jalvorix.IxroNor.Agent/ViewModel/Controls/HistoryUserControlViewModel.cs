using System;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{
    /// <summary>
    /// Disposing unloads IncidentHistory, which drops its event subscriptions and clears its data.
    /// </summary>
    public class HistoryUserControlViewModel : ViewModelBase, IDisposable
    {
        private bool _disposedValue;

        public IncidentHistoryViewModel IncidentHistory { get; private set; }
        public CallCenterHistoryViewModel CallCenterHistory { get; private set; }

        public HistoryUserControlViewModel(IncidentHistoryViewModel incidentHistory, CallCenterHistoryViewModel callCenterHistory)
        {
            IncidentHistory = incidentHistory;
            CallCenterHistory = callCenterHistory;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat Dispose calls do nothing once the first has run.
            if (_disposedValue)
            {
                return;
            }

            if (disposing)
            {
                IncidentHistory?.Unload();
            }

            _disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
