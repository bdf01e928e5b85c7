/*
 * Turns incoming calls into a resolved location, or lets the operator pick one by hand. StartAsync
 * first waits for the location data provider to load lots and lanes, then subscribes to call
 * events. ResolveLocation tries three strategies in order: the charging station id, a lane's
 * stored phone number, then a lot and lane number encoded in the caller's digits. The first
 * non-null result wins. A resolved call is published as LocationCallEvent. An unresolved one opens
 * the selection window. The shared window-state provider decides whether a new call goes straight
 * through or to an accepted-call window, and it blocks a second window. Destroy undoes the
 * subscriptions and stops the provider.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Linq;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.View;
using Jalvorix.IxroNor.Agent.Helpers;
using Prism.Events;
using System.Windows;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class LocationService : ILocationService
    {
        private readonly LocationsWindow _window;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger<LocationService> _logger;
        private readonly ILocationDataProvider _locationDataProvider;
        private readonly ILocationIncidentWindowStateProvider _locationIncidentWindowStateProvider;
        private readonly INoodoeClient _client;
        private SubscriptionToken _callStarted;
        private SubscriptionToken _acceptedCallStarted;
        private readonly IRulesService _rulesService;
        private readonly IWpfNotificationsService _notificationsService;
        private readonly IWindowFactory _windowFactory;

        public LocationService(LocationsWindow window, ILocationDataProvider locationDataProvider, IEventAggregator eventAggregator, 
            ILogger<LocationService> logger, ILocationIncidentWindowStateProvider locationIncidentWindowStateProvider, 
            INoodoeClient client, IRulesService rulesService, IWpfNotificationsService notificationsService, IWindowFactory windowFactory)
        {
            _window = window;
            _eventAggregator = eventAggregator;
            _logger = logger;
            _locationDataProvider = locationDataProvider;
            _locationIncidentWindowStateProvider = locationIncidentWindowStateProvider;
            _client = client;
            _rulesService = rulesService;
            _notificationsService = notificationsService;
            _windowFactory = windowFactory;
        }

        public async Task StartAsync()
        {
            _logger.LogInformation("Starting locations service...");

            // The provider's collections are loaded before the subscriptions exist, so no call is
            // resolved against empty lots and lanes.
            await _locationDataProvider.StartAsync();

            // The handler is an async lambda, so Subscribe returns before the location is
            // resolved. Each CallStartedEvent runs its own resolution independently.
            _callStarted = _eventAggregator.GetEvent<CallStartedEvent>().Subscribe(async (call) =>
            {
                _logger.LogInformation("CallStartedEvent handling...");                
                var resolvedLocation = await ResolveLocation(call);

                // While a call window is already open, the new call and its resolved location
                // (possibly null) go to a separate accepted-call window. The normal flow would be
                // refused by ShowWindow's single-window rule.
                if (_locationIncidentWindowStateProvider.IsOpened) 
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _windowFactory.CreateAndShowAcceptedCallWindow(resolvedLocation, call);                        
                    });
                } 
                else 
                {
                    StartLocationCall(resolvedLocation, call);
                }
            });

            // Item1 is the resolved location (possibly null) and Item2 is the call, matching the
            // arguments of StartLocationCall.
            _acceptedCallStarted = _eventAggregator.GetEvent<AcceptedCallStartedEvent>().Subscribe((data) =>
            {
                StartLocationCall(data.Item1, data.Item2);
            });

            _logger.LogInformation("Locations service started");
        }

        private void StartLocationCall(ResolvedLocationEventArgs resolvedLocation, Call call)
        {
            // A null location means every strategy failed or threw, so the operator chooses the
            // location in the selection window, which is prefilled with this call.
            if (resolvedLocation == null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ShowWindow(call);
                });
            }
            else
            {
                _logger.LogInformation("Location {@Location} resolved automatically by {@Call} ", resolvedLocation, call);
                _eventAggregator.GetEvent<LocationCallEvent>().Publish(resolvedLocation);
            }
        }


        public void Destroy()
        {
            _logger.LogInformation("Stopping locations service...");
            // Subscriptions are removed before the provider is destroyed, so no handler keeps
            // running against collections that Destroy has just emptied.
            _eventAggregator.GetEvent<CallStartedEvent>().Unsubscribe(_callStarted);
            _eventAggregator.GetEvent<AcceptedCallStartedEvent>().Unsubscribe(_acceptedCallStarted);
            _locationDataProvider.Destroy();
            _logger.LogInformation("Locations service stopped");
        }

        /// <summary>
        /// Call is null when the window is opened without an incoming call. The two guards are
        /// checked in order: a disabled state reports a warning, and an already open window reports
        /// an error.
        /// </summary>
        public void ShowWindow(Call call = null)
        {
            if (!_locationIncidentWindowStateProvider.IsOpeningEnabled)
            {
                _logger.LogWarning("Potential call ringing detected when opening Location Incident window. Location selection dialog disabled.");
                _notificationsService.Warning("Call window opening disabled while call ringing.");
                return;
            }

            if (_locationIncidentWindowStateProvider.IsOpened)
            {
                _logger.LogError("Call window is already open. Only one call window is allowed.");
                _notificationsService.Error("Call window is already open. Only one call window is allowed.");
                return;
            }

            _logger.LogInformation("Show location selection dialog.");

            // The view model receives the provider's live Lots and Lanes collections, not
            // snapshots.
            _window.GetViewModel<LocationsWindowViewModel>()
                .Load(_locationDataProvider.Lots, _locationDataProvider.Lanes, call);

            _window.ShowActivated();
        }

        public async Task<ResolvedLocationEventArgs> ResolveLocation(Call call)
        {
            ResolvedLocationEventArgs result = null;
            try
            {
                // The ?? chain stops at the first non-null result. An exception in an earlier
                // strategy skips the later ones and leaves result null.
                result = await ResolveLocationByStationId(call) ??
                    ResolveLocationByLanePhoneNumber(call) ??
                    await ResolveLocationByPhoneNumber(call);
            }
            catch (InvalidOperationException ex)
            {
                const string message = "Can not to resolve location. Check please that there is a unique location number and lane number for the incoming call number.";

                _logger.LogError(ex, message);
                _notificationsService.Error(message);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Can not to resolve location.");
            }

            return result;
        }

        private async Task<ResolvedLocationEventArgs> ResolveLocationByStationId(Call call)
        {
            if (call.StationId == null) return null;

            NoodoeStationResponse response = await _client.GetNoodoeStationAsync(call.StationId);
            Station station = response.Station;
            // A missing station, or a station whose id differs from the requested one, counts as
            // no match.
            if (station?.StationID != call.StationId)
            {
                return null;
            }

            // This matches only lots with NoodoeEnabled whose NoodoeLocationId equals the
            // station's site id. Two such lots throw and are caught by ResolveLocation.
            var location = _locationDataProvider.Lots.SingleOrDefault(l => l.NoodoeEnabled && l.NoodoeLocationId == station.SiteInfo.SiteID);

            //if locations not resolved then create a default location by station id
            if (location == null )
            {
                location = GetDefaultNoodoeLocation(station.SiteInfo.SiteID);
                if (location == null) return null;
            }

            return new ResolvedLocationEventArgs()
            {
                Lot = location,
                Station = station,
                Call = call
            };
        }

        /// <summary>
        /// Rule set choice goes in order: first the rule set flagged IsNoodoeDefault, then the rule
        /// set of the first problem in the EVCharger category. If neither exists, RuleSetId and
        /// RegionId fall back to 0.
        /// </summary>
        private Lot GetDefaultNoodoeLocation(string locationId)
        {
            var ruleSet = _rulesService.RuleSets.FirstOrDefault(p => p.IsNoodoeDefault);
            if (ruleSet == null)
            {
                var problem = _rulesService.Problems.FirstOrDefault(p => p.CategoryId == (long)ProblemCategoryType.EVCharger);
                if (problem != null)
                {
                    ruleSet = _rulesService.RuleSets.FirstOrDefault(rs => rs.Id == problem.RuleSetId);
                }
            }

            if (ruleSet == null) 
            {
                _logger.LogWarning("Default Noodoe Ruleset not found.");
            }

            // The lot is built in memory with Id 0 and is not added to the provider's Lots.
            var location = new Lot()
            {
                Id = 0,
                Name = "Default EV charger Location",
                DisplayName = "Default EV charger Location",
                RuleSetId = ruleSet?.Id ?? 0,
                NoodoeEnabled = true,
                NoodoeLocationId = locationId,
                RegionId = ruleSet?.RegionId ?? 0
            };

            return location;
        }

        public static string ParseCallerIdNumber(string callerUri)
        {
            // Null or input shorter than 3 characters gives null. The callers treat null as "no
            // number".
            if (callerUri == null || callerUri.Length < 3) return null;

            // Replace removes every occurrence, not just a prefix. For example, "tel:+15551234567"
            // becomes "5551234567". A number without "+1", such as "+44…", only loses its leading
            // "+" below.
            var number = callerUri.Replace("sip:", "").Replace("tel:", "").Replace("+1", "");
            if (number.StartsWith("+"))
                number = number.Remove(0, 1);

            return number;
        }

        private ResolvedLocationEventArgs ResolveLocationByLanePhoneNumber(Call call)
        {
            // Caller and lane numbers are normalized by the same ParseCallerIdNumber, so formats
            // such as "sip:" and "tel:" compare equal.
            var callerNumber = ParseCallerIdNumber(call.CallerUri);
            if (callerNumber == null) return null;

            // A lane with a null or too-short PhoneNumber parses to null and never equals the
            // non-null caller number.
            var lanes = _locationDataProvider.Lanes.Where(l => ParseCallerIdNumber(l.PhoneNumber) == callerNumber).ToList();
            if (lanes.Count == 0)
            {
                _logger.LogTrace("No lanes found by phone number {PhoneNumber}", callerNumber);
                return null;
            }
            if (lanes.Count > 1)
            {
                _logger.LogWarning("Multiple lanes {@Lanes} found by phone number {PhoneNumber}", lanes, callerNumber);
            }

            //Get first active or the first lane if many lanes found by phone number
            Lane lane = lanes.FirstOrDefault(l => l.IsActive) ?? lanes[0];

            // If the lane's lot is not in Lots, this strategy returns null and ResolveLocation
            // moves on to ResolveLocationByPhoneNumber.
            Lot location = _locationDataProvider.Lots.SingleOrDefault(l => l.Id == lane.LotId);
            if (location == null) return null;

            return new ResolvedLocationEventArgs()
            {
                Lot = location,
                Lane = lane,
                Call = call
            };
        }

        /// <summary>
        /// The method is synchronous but returns a Task so it fits the awaited ?? chain. Each
        /// failed check returns the same completed null task.
        /// </summary>
        private Task<ResolvedLocationEventArgs> ResolveLocationByPhoneNumber(Call call)
        {
            Task<ResolvedLocationEventArgs> task = Task.FromResult<ResolvedLocationEventArgs>(null);

            var callerNumber = ParseCallerIdNumber(call.CallerUri);

            if (callerNumber == null) return task;

            // Left padding to 10 digits restores dropped leading zeros. For example, "1234561"
            // becomes "0001234561", which gives lot "000123" = 123 and lane digit "4".
            if (callerNumber.Length < 10)
            {
                callerNumber = callerNumber.PadLeft(10, '0');
            }

            // The first six digits are read as the lot Id. Any characters after the tenth are
            // ignored.
            var locationPart = callerNumber.Substring(0, 6);
            if (!locationPart.IsDigitsOnly()) return task;

            var locationId = Convert.ToInt32(locationPart);

            Lot location = _locationDataProvider.Lots.SingleOrDefault(l => l.Id == locationId);

            if (location == null) return task;

            var lanePart = callerNumber.Substring(6, 1);
            if (!lanePart.IsDigitsOnly()) return task;

            var laneNumber = Convert.ToInt32(lanePart);

            Lane lane;
            // A lane digit of 9 switches to a four-digit lane code. For "0001239005", "9005" minus
            // 9000 gives lane 5, and "9000" gives 0, which is mapped to lane 1.
            if (laneNumber == 9)
            {
                if (callerNumber.Length < 10) return task;
                var fivedigitpart = callerNumber.Substring(6, 4);
                if (!fivedigitpart.IsDigitsOnly()) return task;
                var tmplane = Convert.ToInt32(fivedigitpart);
                laneNumber = tmplane - 9000;
                laneNumber = (laneNumber == 0) ? 1 : laneNumber;
                lane = _locationDataProvider.Lanes.SingleOrDefault(l => l.Number == laneNumber && l.LotId == locationId);
            }
            else
            {
                lane = _locationDataProvider.Lanes.SingleOrDefault(l => l.Number == laneNumber && l.LotId == locationId);
            }




            // Both the lot and the lane must exist. Duplicate lane numbers within one lot make
            // SingleOrDefault throw, and that is handled in ResolveLocation.
            if (lane == null) return task;

            return Task.FromResult<ResolvedLocationEventArgs>(new ResolvedLocationEventArgs()
            {
                Lot = location,
                Lane = lane,
                Call = call
            });
        }
    }
}
