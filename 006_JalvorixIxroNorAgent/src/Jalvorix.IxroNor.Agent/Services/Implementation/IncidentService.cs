/*
 * Turns Prism aggregator events into shown windows, REST calls and follow-up events, and keeps one
 * current call in the shared _call field that several handlers read and replace. Start has to run
 * before any event is handled, and Destroy removes every subscription again. Most handlers push
 * their work onto Task.Run and marshal UI-facing publishes back through the WPF dispatcher. A
 * location call sets the current call and loads the location window, or is republished as an
 * anonymous call when it has no lot. An incident event hangs up a still-open call, fills the save
 * request from call timings, posts it, and then publishes a saved or failed event. After a video
 * is persisted, matching files are uploaded for the incident and every listed video file is
 * deleted.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using RestSharp;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View;
using Jalvorix.IxroNor.Agent.ViewModel;
using Jalvorix.IxroNor.Agent.ViewModel.LocationIncident;
using Jalvorix.IxroNor.CC4All.Models;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

/// <summary>
/// One instance holds the subscription tokens and the current call state, so all handlers
/// registered by Start share the same _call and the same guard fields.
/// </summary>
public class IncidentService : IIncidentService
{
	/// <summary>
	/// Matches a video file name without its extension as four underscore-free fields, any of which
	/// may be empty. For example, "42_1_sess_1200" gives LotId "42", Channel "1", CallId "sess" and
	/// Time "1200". A name with more or fewer underscore-separated parts does not match. The
	/// compiled pattern is static, so it is built once for the class.
	/// </summary>
	private static readonly Regex IncidentFileMatchRegex = new Regex(@"^(?<LotId>[^_]*)_(?<Channel>[^_]*)_(?<CallId>[^_]*)_(?<Time>[^_]*)$",
	                                                                 RegexOptions.Compiled);

	private readonly IIncidentClient _client;
	private readonly IOcraClient _ocraClient;
	private readonly AnonymousCallWindow _anonymousCallWindow;
	private readonly LocationIncidentWindow _locationIncidentWindow;
	private readonly HistoryWindow _historyWindow;
	private readonly IEventAggregator _eventAggregator;
	private readonly ICallService _callService;
	private readonly ITimeProvider _timeProvider;
	private readonly ILogger<IncidentService> _logger;
	private readonly IApplicationInfoProvider _appInfoProvider;
	private readonly IIncidentVideoStorageService _incidentVideoStorageService;
	private readonly IAnalyticsTrackerService _analyticsTracker;
	private readonly IWpfNotificationsService _wpfNotifications;
	private readonly IWorkflowTracker _workflowTracker;
	/// <summary>
	/// Current call for the running workflow. It is set by SetCall, refreshed by CallEndedEvent
	/// only while non-null, cleared after a successful incident save, and touched both from
	/// dispatcher callbacks and from Task.Run bodies.
	/// </summary>
	private Call _call;
	/// <summary>
	/// Read and set inside the OCRA Task.Run body. A request that arrives while another is still
	/// awaiting the client returns at once, so only the first request's result is published.
	/// </summary>
	private bool _isOcraRequestInProgress;
	/// <summary>
	/// Kept as an int so Interlocked can use it: 0 means idle and 1 means a location call event is
	/// being processed. It is released in that handler's finally block.
	/// </summary>
	private int _isCallEventProcessingInProgress;
	/// <summary>
	/// Each token returned by Subscribe is kept so Destroy can remove the matching handler; Start
	/// assigns all nine of them.
	/// </summary>
	private SubscriptionToken _anonCallEvent;
	private SubscriptionToken _incidentEvent;
	private SubscriptionToken _locationCallEvent;
	private SubscriptionToken _callEndedEvent;
	private SubscriptionToken _endCallEvent;
	private SubscriptionToken _receiptEvent;
	private SubscriptionToken _historyRequestEvent;
	private SubscriptionToken _ocraRequestEvent;
	private SubscriptionToken _videoPersistedInDiskEvent;

	/// <summary>
	/// Only stores the dependencies. No event is handled until Start subscribes. The three windows
	/// are single injected instances that are reused for every call.
	/// </summary>
	public IncidentService(IIncidentClient client,
	                       IOcraClient ocraClient,
	                       AnonymousCallWindow anonymousCallWindow,
	                       LocationIncidentWindow locationIncidentWindow,
	                       HistoryWindow historyWindow,
	                       IEventAggregator eventAggregator,
	                       ICallService callService,
	                       ITimeProvider timeProvider,
	                       ILogger<IncidentService> logger,
	                       IApplicationInfoProvider appInfoProvider,
	                       IIncidentVideoStorageService incidentVideoStorageService,
	                       IAnalyticsTrackerService analyticsTracker,
	                       IWpfNotificationsService wpfNotifications,
	                       IWorkflowTracker workflowTracker)
	{
		_client = client;
		_ocraClient = ocraClient;
		_anonymousCallWindow = anonymousCallWindow;
		_locationIncidentWindow = locationIncidentWindow;
		_historyWindow = historyWindow;
		_eventAggregator = eventAggregator;
		_callService = callService;
		_timeProvider = timeProvider;
		_logger = logger;
		_appInfoProvider = appInfoProvider;
		_incidentVideoStorageService = incidentVideoStorageService;
		_analyticsTracker = analyticsTracker;
		_wpfNotifications = wpfNotifications;
		_workflowTracker = workflowTracker;
	}

	/// <summary>
	/// Registers all handlers. Prism runs each one on the publisher's thread by default, which is
	/// why the longer work is moved onto Task.Run. A second call would add another set of
	/// subscriptions and overwrite the stored tokens.
	/// </summary>
	public void Start()
	{
		_logger.LogInformation("Starting incidents service...");

		// SetCall may swap in the call service's own instance, so the view model loads _call
		// rather than the raw argument. This handler touches the window directly and relies on
		// being published from the UI thread, as the location handler does from inside its
		// dispatcher callback.
		_anonCallEvent = _eventAggregator.GetEvent<AnonymousCallEvent>().Subscribe((call) =>
		                                                                           {
			                                                                           SetCall(call);
			                                                                           _anonymousCallWindow.GetViewModel<AnonymousCallWindowViewModel>()
			                                                                                               .Load(_call);
			                                                                           _anonymousCallWindow.ShowActivated();
		                                                                           });
		_incidentEvent = _eventAggregator.GetEvent<IncidentEvent>().Subscribe(i =>
		                                                                      {
			                                                                      try
			                                                                      {
				                                                                      if (i.Call == null)
				                                                                      {
					                                                                      // by design, we do not restore incident call upon restart
					                                                                      // therefore we can expect empty call in incident form args. That form is not saved though,
					                                                                      // but we need to notify the dashboard that relevant processing is complete and we are ready
					                                                                      // for topping.
					                                                                      _eventAggregator.GetEvent<IncidentSavedEvent>().Publish(new Incident());
					                                                                      // Returning here, before Task.Run, means nothing is
					                                                                      // hung up, posted or cleared for a form that has no
					                                                                      // call.
					                                                                      return;
				                                                                      }

				                                                                      // The save flow runs off the publisher thread. The
				                                                                      // outer try only covers scheduling the task, while
				                                                                      // the inner catch covers every failure inside the
				                                                                      // flow and reports it as a failed save.
				                                                                      Task.Run(async () =>
				                                                                               {
					                                                                               try
					                                                                               {
						                                                                               // Hangs up only when the stored call has no end time
						                                                                               // yet. Ended and EndedLocal get the same instant
						                                                                               // first, so if the event's call has no end times
						                                                                               // PopulateIncident falls back to these values, and
						                                                                               // the zero offset between them leaves the wrap-up
						                                                                               // time unchanged.
						                                                                               if (_call != null)
						                                                                               {
							                                                                               if (_call.Ended == null)
							                                                                               {
								                                                                               _call.Ended = _timeProvider.Now
									                                                                               .LocalDateTime;
								                                                                               _call.EndedLocal = _timeProvider.Now
									                                                                               .LocalDateTime;
								                                                                               await _callService.HangupAsync();
							                                                                               }
						                                                                               }

						                                                                               // i.Call was already checked above, so this branch
						                                                                               // really turns on i.Incident. A null incident skips
						                                                                               // the save and clears the stored videos instead.
						                                                                               if (i.Incident != null && i.Call != null)
						                                                                               {
							                                                                               // Fills the request object in place; the same object
							                                                                               // is then sent to the API.
							                                                                               PopulateIncident(i.Incident, i.Call);

							                                                                               _workflowTracker.Track(WorkflowType.IncidentSave,
							                                                                                                      "Incident call properties populated.");
							                                                                               // calling the API
							                                                                               var response = await _client
								                                                                                                    .SaveIncident(i.Incident);
							                                                                               _workflowTracker.Track(WorkflowType.IncidentSave,
							                                                                                                      "Incident request " +
							                                                                                                      "completed by server.");
							                                                                               // Success means the response data carries an
							                                                                               // incident. A null Data or a missing incident goes
							                                                                               // down the failure path, and the message taken there
							                                                                               // may be null.
							                                                                               if (response.Data?.Incident != null)
							                                                                               {
								                                                                               // Saved-event subscribers are invoked on the UI
								                                                                               // thread, and the notification and log follow once
								                                                                               // that dispatch completes.
								                                                                               await Application.Current.Dispatcher
								                                                                                                .InvokeAsync(() =>
								                                                                                                             {
									                                                                                                             _eventAggregator
										                                                                                                             .GetEvent<IncidentSavedEvent>()
										                                                                                                             .Publish(response
											                                                                                                                      .Data
											                                                                                                                      .Incident);
								                                                                                                             });

								                                                                               _wpfNotifications.Success("Incident " +
								                                                                                                         "successfully " +
								                                                                                                         "created.");
								                                                                               _logger.LogInformation("Incident " +
								                                                                                                      "successfully " +
								                                                                                                      "created.");

								                                                                               // Clearing the call means a later incident event
								                                                                               // will not hang it up again, and PopulateIncident
								                                                                               // will fall back to the call service's current call.
								                                                                               _call = null;
							                                                                               }
							                                                                               else
							                                                                               {
								                                                                               // The server's message is written onto the event
								                                                                               // args themselves, so failed-event subscribers
								                                                                               // receive it together with the original incident.
								                                                                               i.ErrorMessage = response.Data?.Message;
								                                                                               await Application.Current
								                                                                                                .Dispatcher.InvokeAsync(() =>
								                                                                                                                        {
									                                                                                                                        _eventAggregator
										                                                                                                                        .GetEvent<
											                                                                                                                        IncidentSaveFailedEvent>()
										                                                                                                                        .Publish(i);
								                                                                                                                        });
							                                                                               }
						                                                                               }
						                                                                               else
						                                                                               {
							                                                                               // No incident was sent, so the stored videos have
							                                                                               // nothing to be attached to and are cleared.
							                                                                               _incidentVideoStorageService
								                                                                               .ClearIncidentVideos();
						                                                                               }
					                                                                               }
					                                                                               catch (Exception ex)
					                                                                               {
						                                                                               // An exception anywhere in the flow, including
						                                                                               // during hangup or the API call, ends up here. This
						                                                                               // publish runs on the pool thread, unlike the
						                                                                               // dispatcher-marshalled failure publish above.
						                                                                               _eventAggregator
							                                                                               .GetEvent<IncidentSaveFailedEvent>()
							                                                                               .Publish(i);
						                                                                               _logger.LogError(ex, "Incident handling failed.");
					                                                                               }
				                                                                               })
				                                                                         .LogExceptions();
			                                                                      }
			                                                                      catch (Exception e)
			                                                                      {
				                                                                      _logger.LogError(e, "IncidentEvent handling failed.");
			                                                                      }
		                                                                      });
		// The upload runs only when the persisted incident has a CallId. The file match itself
		// compares SessionId and LotId. Stored videos are cleared afterwards whether or not an
		// upload was attempted.
		_videoPersistedInDiskEvent = _eventAggregator.GetEvent<VideoPersistedInDiskEvent>().Subscribe(incident =>
		                                                                                              {
			                                                                                              Task.Run(async () =>
			                                                                                                       {
				                                                                                                       try
				                                                                                                       {
					                                                                                                       if (!string.IsNullOrEmpty(
						                                                                                                           incident.CallId))
					                                                                                                       {
						                                                                                                       await SendIncidentVideoRecordAsync(
							                                                                                                       incident);
					                                                                                                       }

					                                                                                                       // Runs after the upload loop, which has already
					                                                                                                       // deleted every file it listed.
					                                                                                                       _incidentVideoStorageService
						                                                                                                       .ClearIncidentVideos();
				                                                                                                       }
				                                                                                                       catch (Exception e)
				                                                                                                       {
					                                                                                                       _logger.LogError(e,
					                                                                                                                        "VideoPersistedInDiskEvent handling failed.");
				                                                                                                       }
			                                                                                                       }).LogExceptions();
		                                                                                              });
		_locationCallEvent = _eventAggregator.GetEvent<LocationCallEvent>().Subscribe(l =>
		                                                                              {
			                                                                              // CompareExchange atomically swaps 0 to 1 and
			                                                                              // returns the old value. If two events arrive back
			                                                                              // to back, the first sees 0 and proceeds, while the
			                                                                              // second sees 1 and is dropped with a warning rather
			                                                                              // than queued.
			                                                                              if (Interlocked.CompareExchange(ref _isCallEventProcessingInProgress, 1, 0) != 0)
			                                                                              {
				                                                                              _logger.LogWarning("LocationCallEvent skipped. Previous event still processing.");
				                                                                              return;
			                                                                              }

			                                                                              Task.Run(async () =>
			                                                                              {
				                                                                              try
				                                                                              {
					                                                                              _logger.LogInformation("LocationCallEvent handling...");
					                                                                              // InvokeAsync with an async lambda yields an
					                                                                              // operation whose result is the lambda's Task. The
					                                                                              // first await gets that Task and the second waits
					                                                                              // for the lambda to finish, so exceptions from
					                                                                              // LoadAsync reach the catch and the flag is released
					                                                                              // only after loading is done.
					                                                                              await await Application.Current.Dispatcher.InvokeAsync(async () =>
					                                                                              {
						                                                                              SetCall(l.Call);
						                                                                              var vm = _locationIncidentWindow.GetViewModel<LocationIncidentWindowViewModel>();
						                                                                              // A call without a lot is treated as anonymous and
						                                                                              // republished with the call just stored. The
						                                                                              // republish happens on the dispatcher thread, so the
						                                                                              // anonymous handler can touch its window.
						                                                                              if (l.Lot == null)
						                                                                              {
							                                                                              _eventAggregator.GetEvent<AnonymousCallEvent>().Publish(_call);

							                                                                              return;
						                                                                              }

						                                                                              // The call service receives the lot and lane before
						                                                                              // the view model loads, so the lane is already set
						                                                                              // by the time LoadAsync runs.
						                                                                              _callService.SetCurrentLotLane(l.Lot, l.Lane);
						                                                                              var isLoaded = await vm.LoadAsync(l.Lot, l.Lane, l.Station, _call);
						                                                                              // The window is shown only when loading reports
						                                                                              // true. Otherwise the handler ends without showing
						                                                                              // anything or logging.
						                                                                              if (isLoaded)
						                                                                              {
							                                                                              _logger.LogInformation("Incident location window loaded.");
							                                                                              _locationIncidentWindow.ShowActivated();
						                                                                              }
					                                                                              });
				                                                                              }
				                                                                              catch (Exception ex)
				                                                                              {
					                                                                              _logger.LogError(ex, "LocationCallEvent handling failed.");
				                                                                              }
				                                                                              finally
				                                                                              {
					                                                                              Interlocked.Exchange(ref _isCallEventProcessingInProgress, 0);
				                                                                              }
			                                                                              })
			                                                                             .LogExceptions();
		                                                                              });
		// Only hangs up, off the publisher thread. It does not touch _call; that happens through
		// CallEndedEvent.
		_endCallEvent = _eventAggregator.GetEvent<EndCallEvent>().Subscribe(() =>
		                                                                    {
			                                                                    Task.Run(async () =>
			                                                                             {
				                                                                             await _callService.HangupAsync();
			                                                                             })
			                                                                        .LogExceptions();
		                                                                    });
		// The event payload is ignored. When a call is tracked, it is replaced by whatever the
		// call service now reports as current, which may be null. When nothing is tracked, the
		// field stays null.
		_callEndedEvent = _eventAggregator.GetEvent<CallEndedEvent>().Subscribe(call =>
		                                                                        {
			                                                                        if (_call == null)
			                                                                        {
				                                                                        return;
			                                                                        }

			                                                                        _call = _callService.CurrentCall;
		                                                                        });
		// The save result is shown on the dispatcher thread, and the analytics event is recorded
		// whether the save succeeded or not. If SaveReceiptAsync throws, neither the notification
		// nor the tracking happens.
		_receiptEvent = _eventAggregator.GetEvent<SaveReceiptEvent>().Subscribe(receipt =>
		                                                                        {
			                                                                        Task.Run(async () =>
			                                                                                 {
				                                                                                 var success = await _client.SaveReceiptAsync(receipt);

				                                                                                 await Application.Current.Dispatcher.InvokeAsync(() =>
				                                                                                                                                  {
					                                                                                                                                  if (success)
					                                                                                                                                  {
						                                                                                                                                  _wpfNotifications.Success("Receipt saved.");
					                                                                                                                                  }
					                                                                                                                                  else
					                                                                                                                                  {
						                                                                                                                                  _wpfNotifications.Error("Failed to save receipt.");
					                                                                                                                                  }
				                                                                                                                                  });

				                                                                                 _analyticsTracker.TrackEvent(AnalyticsEventType
					                                                                                                              .CustomerReceiptSubmitted);
			                                                                                 })
			                                                                            .LogExceptions();
		                                                                        });
		// Null filter, sort and field collections are replaced with empty collections before the
		// query, so the client always receives non-null lists.
		_historyRequestEvent = _eventAggregator.GetEvent<HistoryRequestEvent>().Subscribe(args =>
		                                                                                          {
			                                                                                          Task.Run(async () =>
					                                                                                           {
						                                                                                           var response = await _client.GetHistory(args.From, args.To,
						                                                                                                                                   args.LotId,
						                                                                                                                                   args.DynamicFields ?? [],
						                                                                                                                                   args.ColumnFilters ?? [],
						                                                                                                                                   args.ColumnSorts ?? [],
						                                                                                                                                   args.Limit,
						                                                                                                                                   args.Skip);
						                                                                                           // The response is tagged with the request's history
						                                                                                           // kind so refresh subscribers can tell incident
						                                                                                           // history from other history. The publish happens on
						                                                                                           // the pool thread.
						                                                                                           response.IsIncidentsHistory = args.IsIncidentsHistory;
						                                                                                           _eventAggregator
							                                                                                           .GetEvent<RefreshHistoryEvent>()
							                                                                                           .Publish(response);
					                                                                                           })
					                                                                              .LogExceptions();
		                                                                                          });
		// Reservation results are published even when the request failed, after an error
		// notification has been shown.
		_ocraRequestEvent = _eventAggregator.GetEvent<OcraRequestEvent>().Subscribe(args =>
		                                                                            {
			                                                                            Task.Run(async () =>
			                                                                                     {
				                                                                                     if (_isOcraRequestInProgress)
				                                                                                     {
					                                                                                     return;
				                                                                                     }

				                                                                                     _isOcraRequestInProgress = true;
				                                                                                     try
				                                                                                     {
					                                                                                     var result = await _ocraClient.GetOcraReservationsAsync(args.LocationId, args.From,
					                                                                                                                                             args.To);
					                                                                                     if (!result.Success)
					                                                                                     {
						                                                                                     // A blank server message falls back to a generic
						                                                                                     // text, while the log records the raw message as it
						                                                                                     // came back.
						                                                                                     _wpfNotifications.Error(string.IsNullOrWhiteSpace(result.ResponseErrorMessage)
								                                                                                                             ? "Oops! We encountered a technical issue. Please" +
								                                                                                                               " try again later."
								                                                                                                             : result.ResponseErrorMessage);
						                                                                                     _logger.LogError("Ocra service response doesn't indicate success: " + result.ResponseErrorMessage);
					                                                                                     }

					                                                                                     _eventAggregator.GetEvent<RefreshOcraEvent>().Publish(result);
				                                                                                     }
				                                                                                     finally
				                                                                                     {
					                                                                                     // Runs even when the client throws, so a failed
					                                                                                     // request does not keep later requests blocked.
					                                                                                     _isOcraRequestInProgress = false;
				                                                                                     }
			                                                                                     }).LogExceptions();
		                                                                            });
		_logger.LogInformation("Incidents service started");
	}

	/// <summary>
	/// Shows the single injected history window instance; no data is requested here.
	/// </summary>
	public void ShowHistory() => _historyWindow.ShowActivated();

	/// <summary>
	/// When the call service recognises the session id, the service's own call object is kept, so
	/// later updates to it are seen through _call. Otherwise the argument is stored as given,
	/// including null, which clears the current call.
	/// </summary>
	private void SetCall(Call call)
	{
		if (call != null && _callService.SetCurrentCall(call.SessionId))
		{
			_call = _callService.CurrentCall;
			return;
		}

		_call = call;
	}

	/// <summary>
	/// Lists every stored video file, uploads those whose name matches the incident, and deletes
	/// every listed file whether it matched, uploaded or failed. An exception from the upload or
	/// the delete stops the loop and reaches the caller's catch.
	/// </summary>
	private async Task SendIncidentVideoRecordAsync(Incident incident)
	{
		var lotId = incident.LotId;
		var sessionId = incident.SessionId;
		var videoFiles = _incidentVideoStorageService.ListIncidentVideoFiles();
		foreach (var filePath in videoFiles)
		{
			_logger.LogInformation("Found incident video file {FilePath}", filePath);
			var fileName = Path.GetFileNameWithoutExtension(filePath);
			// Both parts are compared as strings. Lot 42 with session "sess" matches
			// "42_1_sess_1200". A null LotId gives null, which never equals a group value because
			// that is never null, so such an incident uploads nothing.
			var match = IncidentFileMatchRegex.Match(fileName);
			if (match.Success &&
			    match.Groups["CallId"].Value == sessionId &&
			    match.Groups["LotId"].Value == lotId?.ToString())
			{
				var incidentId = incident.Id;
				var fileInfo = new FileInfo(filePath);
				_logger.LogInformation("Uploading video {FilePath} for incident {IncidentId}. File size: {FileSize}",
				                       filePath,
				                       incidentId,
				                       fileInfo.Length);
				// The upload is tied to the saved incident's id and this agent's SIP identity. The
				// returned status is only used for the error log.
				var (isSuccess, resultStatus) = await _client.UploadVideoRecord(incidentId, _appInfoProvider.AgentSip, filePath);
				if (isSuccess)
				{
					_wpfNotifications.Success("Incident video has uploaded to the server.");
				}
				else
				{
					_wpfNotifications.Error("The video has not been uploaded.");
					_logger.LogError("Error occured while uploading video {FilePath} for incident {IncidentId}. Status = {Status}",
					                 filePath,
					                 incidentId,
					                 resultStatus);
				}
			}

			// Deletion sits outside the match check, so files for other incidents and files whose
			// upload failed are removed as well.
			_logger.LogWarning("Deleting incident video file {FilePath}", filePath);
			File.Delete(filePath);
		}
	}

	/// <summary>
	/// Forwards to the client and returns only the first element of its result tuple.
	/// </summary>
	public async Task<bool> UpdateNotesAsync(string notes,
	                                         string oldNotes,
	                                         string agentName,
	                                         long incidentId,
	                                         bool sendAlert)
	{
		var result = await _client.UpdateNotes(notes, oldNotes, agentName, incidentId, sendAlert);
		return result.Item1;
	}

	/// <summary>
	/// Unsubscribes all nine handlers that Start registered. Tasks that have already started keep
	/// running to completion.
	/// </summary>
	public void Destroy()
	{
		_logger.LogInformation("Stopping incidents service...");
		_eventAggregator.GetEvent<VideoPersistedInDiskEvent>().Unsubscribe(_videoPersistedInDiskEvent);
		_eventAggregator.GetEvent<EndCallEvent>().Unsubscribe(_endCallEvent);
		_eventAggregator.GetEvent<CallEndedEvent>().Unsubscribe(_callEndedEvent);
		_eventAggregator.GetEvent<AnonymousCallEvent>().Unsubscribe(_anonCallEvent);
		_eventAggregator.GetEvent<LocationCallEvent>().Unsubscribe(_locationCallEvent);
		_eventAggregator.GetEvent<IncidentEvent>().Unsubscribe(_incidentEvent);
		_eventAggregator.GetEvent<SaveReceiptEvent>().Unsubscribe(_receiptEvent);
		_eventAggregator.GetEvent<HistoryRequestEvent>().Unsubscribe(_historyRequestEvent);
		_eventAggregator.GetEvent<OcraRequestEvent>().Unsubscribe(_ocraRequestEvent);
		_logger.LogInformation("Incidents service stopped");
	}

	/// <summary>
	/// Each value prefers the event's call and falls back to the stored call, so one call's gaps
	/// are filled by the other.
	/// </summary>
	private void PopulateIncident(SaveIncidentRequest incident, Call call)
	{
		// With no stored call, the call service's current call becomes the fallback, and it also
		// stays stored afterwards.
		if (_call == null)
		{
			_call = _callService.CurrentCall;
		}

		var start = call.Started ?? _call?.Started;
		var accepted = call.Accepted ?? _call?.Accepted;
		// Lifted comparison on nullable times is false when either side is null, so the clamp only
		// applies when both are known. For example, a start of 10:05 with acceptance at 10:00
		// becomes 10:00, giving a queue time of 0.
		if (start > accepted)
		{
			_logger.LogError($"Call started has wrong value and will be adjusted. Call started: {start}, call accepted: {accepted}.");
			start = accepted;
		}

		var end = call.Ended ?? _call?.Ended;
		// A missing end or acceptance time gives 0, so no warning is logged. A gap over an hour in
		// either direction is logged, but the value is kept.
		if (Math.Abs((end - accepted)?.TotalSeconds ?? 0) > 3600)
		{
			_logger.LogWarning($"Call ended maybe has wrong value. Call ended: {end}, call accepted: {accepted}.");
		}

		var wrappedUp = call.WrappedUp ?? _call?.WrappedUp;

		// we need to display call time in local ( of the client ) time to not confuse
		// agent
		// it does not matter for the database, as we anyways post time as UTC offset, but
		// it does matter for client.
		var endedLocal = call.EndedLocal ?? _call?.EndedLocal;
		if (endedLocal != null && end != null)
		{
			// Shifts wrap-up by the gap between the local and plain end times. For example, an end
			// of 15:00, a local end of 17:00 and a wrap-up of 17:03 give a wrap-up of 15:03, so
			// the wrap-up duration is 180 seconds. A null wrap-up stays null.
			var localOffset = endedLocal - end;
			wrappedUp -= localOffset;
		}

		// Priority order is the event's ScenarioId, then the stored one, then the event's
		// ConversationKey, then the stored one.
		var callId = call.ScenarioId ?? _call?.ScenarioId ?? call.ConversationKey ?? _call?.ConversationKey;
		var sessionId = call.SessionId ?? _call?.SessionId;
		// The swap runs after both values are resolved, so the fallbacks above apply to each value
		// before they trade places.
		if (call.IsV2Cc4All)
		{
			// For kx and telzio we need to swap it.
			(callId, sessionId) = (sessionId, callId);
		}

		incident.Caller = call.CallerUri ?? _call?.CallerUri;
		incident.AgentSip = _appInfoProvider.AgentSip;
		incident.AgentName = _appInfoProvider.AppName;
		incident.CallId = callId;
		incident.SessionId = sessionId;
		// Each duration is rounded to whole seconds by Convert.ToInt32, which rounds halves to
		// even, so 12.5 s becomes 12. A missing endpoint gives 0. These values use the possibly
		// clamped start and the shifted wrap-up time.
		incident.InQueue = Convert.ToInt32((accepted - start)?.TotalSeconds ?? 0);
		incident.CallDuration = Convert.ToInt32((end - accepted)?.TotalSeconds ?? 0);
		incident.WrapupDuration = Convert.ToInt32((wrappedUp - end)?.TotalSeconds ?? 0);
		// Raw timestamps are sent alongside the durations, including the clamped start and the
		// adjusted wrap-up time.
		incident.SessionIdTime = start;
		incident.HangupTime = end;
		incident.WrapupTime = wrappedUp;
		// These two fields come only from the event's call, with no fallback to the stored call.
		incident.CallSource = call.CallCenter;
		incident.IsTransferred = call.IsTransferred;
	}
}
