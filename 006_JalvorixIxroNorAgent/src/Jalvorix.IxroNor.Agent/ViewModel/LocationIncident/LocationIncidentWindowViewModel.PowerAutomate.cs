/*
 * Builds the Power Automate search field controls for the selected lot issue and passes search
 * requests from those controls to the rules client through the event aggregator.
 * SubscribeToPowerAutomateEvents registers OnPowerAutomateSearchRequested. Each request runs the
 * search on a thread-pool task and publishes the result as a PowerAutomateSearchCompletedEvent.
 * The created controls collect in PowerAutomateSearchFieldControls until
 * CleanupPowerAutomateStateOnClose disposes them and empties the collection.
 */
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.View;

namespace Jalvorix.IxroNor.Agent.ViewModel.LocationIncident
{
    public partial class LocationIncidentWindowViewModel
    {
        /// <summary>
        /// Generate Power Automate search field controls for the selected issue.
        /// </summary>
        private void GeneratePowerAutomateSearchControls(LotIssue lotIssue)
        {
            // Nothing is built when the customer config turns Power Automate off or the issue has
            // no integrations list. An empty list simply loops zero times.
            if (!_customerConfig.Config.PowerAutomateEnabled || lotIssue.PowerAutomateIntegrations == null)
                return;

            foreach (Model.Issue.PowerAutomateIntegrationJsonModel paSearchField in lotIssue.PowerAutomateIntegrations)
            {
                // Each integration id on the issue is looked up among the rules service's loaded
                // integrations. An id with no match is skipped without a message, so no control
                // appears for it.
                PowerAutomateIntegration integration = _rulesService.PowerAutomateIntegrations
                    .FirstOrDefault(pai => pai.Id == paSearchField.Id);

                if (integration != null)
                {
                    // Controls are appended, and this method does not clear the collection first.
                    PowerAutomateSearchFieldControls.Add(
                        _controlFactory.CreatePowerAutomateSearchFieldControl(integration));
                }
            }
        }

        /// <summary>
        /// Subscribe to Power Automate events.
        /// </summary>
        private void SubscribeToPowerAutomateEvents()
        {
            // Unsubscribing first means a repeated call does not register the handler a second
            // time, which would run every search twice.
            UnsubscribeFromPowerAutomateEvents();
            _powerAutomateSearchRequest = _eventAggregator
                .GetEvent<PowerAutomateSearchRequestEvent>()
                .Subscribe(OnPowerAutomateSearchRequested);
        }

        /// <summary>
        /// Unsubscribe from Power Automate events.
        /// </summary>
        private void UnsubscribeFromPowerAutomateEvents()
        {
            if (_powerAutomateSearchRequest != null)
                _eventAggregator.GetEvent<PowerAutomateSearchRequestEvent>().Unsubscribe(_powerAutomateSearchRequest);
        }

        /// <summary>
        /// Handler for Power Automate search requests.
        /// </summary>
        /// <param name="searchParams">Search parameters.</param>
        private void OnPowerAutomateSearchRequested(PowerAutomateSearchRequest searchParams)
        {
            // The search runs on the thread pool, so the completed event is published from a
            // background thread, not the UI thread. The task is handed to LogExceptions rather
            // than awaited.
            Task.Run(async () =>
            {
                PowerAutomateSearchResult result = await _rulesClient
                    .SearchPowerAutomateAsync(searchParams);

                _eventAggregator
                    .GetEvent<PowerAutomateSearchCompletedEvent>()
                    .Publish(result);
            })
            .LogExceptions();
        }

        /// <summary>
        /// Clean up state when window closes - dispose controls.
        /// </summary>
        private void CleanupPowerAutomateStateOnClose()
        {
            // Dispose all PowerAutomate search field controls
            foreach (IFieldsControl control in PowerAutomateSearchFieldControls)
                control.Dispose();

            PowerAutomateSearchFieldControls.Clear();
        }
    }
}
