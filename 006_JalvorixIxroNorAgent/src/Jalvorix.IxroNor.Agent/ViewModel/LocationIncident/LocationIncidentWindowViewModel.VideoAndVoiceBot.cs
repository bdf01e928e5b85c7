/*
 * Records support notes, audio quality and tickets raised from dialog events, and turns a lane's
 * DVR, RTSP, Axxon and WebRTC settings into stream settings that it passes to the multi-video
 * stream service. It also shows a voice bot tab when the incoming call belongs to a known voice
 * bot conference. Several methods share state: _resultFields, _incidentTickets, TabItems and
 * _voiceBotConferenceId. ProcessVoiceBotResults sets the conference id, and
 * CleanupVoiceBotStateOnClose later clears it, so a close must follow the processing to release
 * that call info.
 */
using AutoMapper;
using Prism.Commands;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.LaneVideoSettings;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View;
using Jalvorix.IxroNor.Agent.View.Controls;
using Jalvorix.IxroNor.MultiVideoStream;
using Jalvorix.IxroNor.MultiVideoStream.Axxon;
using Jalvorix.IxroNor.MultiVideoStream.Dvr;
using Jalvorix.IxroNor.MultiVideoStream.Rtsp;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;
using LaneRtspTransport = Jalvorix.IxroNor.Agent.Model.LaneVideoSettings.RtspTransport;
using StreamRtspTransport = Jalvorix.IxroNor.MultiVideoStream.Rtsp.RtspTransport;

namespace Jalvorix.IxroNor.Agent.ViewModel.LocationIncident
{
    public partial class LocationIncidentWindowViewModel : ViewModelBase, IDisposable, INotificationSubscriber
    {
        #region Registered event handlers
        private void OnSupportCompleted(SupportFieldsCompletedEventArgs args)
        {
            try
            {
                // Earlier entries are removed first, so a repeated submission replaces both fields
                // instead of adding duplicates. Both are removed even if one of them cannot be
                // found below.
                _resultFields.RemoveAll(f => f.FieldName is "cSupport" or "cAudioVideoQuality");

                // SingleOrDefault throws if two fields share this name. The catch then logs the
                // error and skips the notification, after the removal above has already run.
                var cSupportField = Fields.SingleOrDefault(f => f.FieldName == "cSupport");
                if (cSupportField is not null)
                {
                    // The mapper builds a new Field, so setting Value does not change the entry
                    // held in Fields.
                    var support = _mapper.Map<Field>(cSupportField);
                    support.Value = args.Notes;
                    _resultFields.Add(support);
                }
                else
                {
                    _logger.LogError("Failed to find static field cSupport in SupportFieldsCompletedEvent");
                }

                var cAudioVideoQualityField = Fields.SingleOrDefault(f => f.FieldName == "cAudioVideoQuality");
                if (cAudioVideoQualityField is not null)
                {
                    var audioQuality = _mapper.Map<Field>(cAudioVideoQualityField);
                    audioQuality.Value = args.AudioQuality;
                    _resultFields.Add(audioQuality);
                }
                else
                {
                    _logger.LogError("Failed to find static field cAudioVideoQuality in SupportFieldsCompletedEvent");
                }

                // The success message and the analytics event fire even when one or both fields
                // were missing, because those cases are only logged.
                _wpfNotifications.Success("Support information added.");
                _analyticsTracker.TrackEvent(AnalyticsEventType.AudioQualitySubmitted);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SupportFieldsCompletedEvent handling failed.");
            }
        }

        private void OnCreateTicket(Ticket ticket)
        {
            try
            {
                // Without a Lot, LocationId gets the default value of its type.
                ticket.LocationId = Lot?.Id ?? default;

                _incidentTickets.Add(ticket);

                _wpfNotifications.Success("Ticket added.");
                _analyticsTracker.TrackEvent(AnalyticsEventType.CreateTicketSubmitted);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "CreateTicketEvent handling failed.");
            }
        }
        #endregion

        /// <summary>
        /// Disposes every field control and every disposable tab content, then empties both
        /// collections and shows the problems grid again.
        /// </summary>
        private void CleanupUIControls()
        {
            foreach (var uiControl in FieldControls)
            {
                uiControl.Dispose();
            }

            FieldControls.Clear();

            foreach (var tabItem in TabItems)
            {
                // The DataContext is detached before the content is disposed and removed, so the
                // tab no longer binds to this view model.
                tabItem.DataContext = null;
                if (tabItem.Content is IDisposable disposableContent)
                {
                    disposableContent.Dispose();
                }

                tabItem.Content = null;
            }

            // The browser reference is dropped because its tab is cleared with the rest.
            _locationBrowser = null;
            TabItems.Clear();

            ProblemsGridVisible = true;
        }

        private void HideDialogs()
        {
            _dialogService.SupportDialog?.Hide();
            _dialogService.ReceiptDialog?.Hide();
            _dialogService.CreateTicketDialog?.Hide();
            _dialogService.SmsDialog?.Hide();
        }

        private async Task ShowVideoStreamWindowAsync(Lot lot, Lane lane, Call call = null)
        {
            if (lane is null) return;
            // Counts all video settings, not only DVR ones. For example, a lane with an empty list
            // and WebRTC disabled opens nothing.
            var hasDvrSettings = (lane.VideoSettings?.Count ?? 0) > 0;
            var canShowWebRtc = CanShowWebRtc(lane);

            if (!hasDvrSettings && !canShowWebRtc) return;

            await ShowMultiVideoStreamAsync(lot, lane, call);
        }

        private WebRtcVideoStreamSetting MapWebRtcSetting(Lot lot, Lane lane, Call call)
        {
            // A WebRTC stream is never primary, and the lane's Type is used as its display name.
            return new WebRtcVideoStreamSetting
            {
                IsPrimary = false,
                LotId = lot.Id,
                LaneId = lane.Id,
                LotName = lot.Name,
                LaneName = lane.Type,
                CallId = call?.SessionId,
                VideoStreamDirection = GetVideoStreamDirection(lane),
                ServerConfig = _webRtcConfig.Config,
            };
        }

        private DvrVideoStreamSetting MapDvrSetting(Lot lot, Lane lane, Call call, LaneVideoSettingsDvr setting)
        {
            // DVR_Channel wins when it is not blank, otherwise lane.Number is used: "3" gives 3,
            // while a blank value with lane number 5 gives 5. A non-numeric value makes int.Parse
            // throw, which ShowMultiVideoStreamAsync catches, so no cameras are shown.
            var channel = !string.IsNullOrWhiteSpace(setting.DVR_Channel) ? int.Parse(setting.DVR_Channel) : lane.Number;
            // Reached only when the channel is blank and the lane has no number. The caller
            // filters out the null.
            if (channel == null) return null;

            return new DvrVideoStreamSetting
            {
                IsPrimary = setting.IsPrimary,
                CallId = call?.SessionId,
                Channel = channel.Value,
                Manufacturer = lot.DvrManufacturer,
                LotId = lot.Id,
                Password = lot.DvrPassword,
                UserName = lot.DvrUser,
                Port = lot.DvrPort ?? (ushort)37777,
                WebIp = lot.DvrIp,
                ConnectType = lot.DvrConnectionType,
                SerialNumber = lot.DvrSerialNumber,
                SaveVideo = _customerConfig.Config.VideoRecordingSaving && lot.VideoRecordingEnabled,
            };
        }

        private RtspVideoStreamSetting MapRtspSetting(Lot lot, Lane lane, Call call, LaneVideoSettingsRtsp setting)
        {
            return new RtspVideoStreamSetting
            {
                IsPrimary = setting.IsPrimary,
                Address = setting.RtspAddress,
                UserName = setting.RtspUsername,
                Password = setting.RtspPassword,
                Transport = setting.RtspTransportEnum == LaneRtspTransport.Udp
                    ? StreamRtspTransport.Udp
                    : StreamRtspTransport.Tcp,
                LotId = lot.Id,
                LotName = lot.Name,
                LaneName = lane.Type,
                CallId = call?.SessionId,
                SaveVideo = _customerConfig.Config.VideoRecordingSaving && lot.VideoRecordingEnabled,
            };
        }

        private AxxonVideoStreamSetting MapAxxonSetting(Lot lot, Lane lane, Call call, LaneVideoSettingsAxxon setting)
        {
            return new AxxonVideoStreamSetting
            {
                IsPrimary = setting.IsPrimary,
                LotName = lot.Name,
                LaneName = lane.Type,
                DomainId = lot.AxxonDomainId!.Value,
                CameraId = setting.CameraId
            };
        }

        private async Task ShowMultiVideoStreamAsync(Lot lot, Lane lane, Call call)
        {
            try
            {
                // Settings are collected in this order: DVR, RTSP, Axxon, then WebRTC.
                var settings = new List<VideoStreamSettingBase>();

                // An entry passes only if both its source-type flag and its concrete class match,
                // so an entry whose flag and class disagree is dropped.
                settings.AddRange(lane.VideoSettings
                    .Where(vs => vs.StreamSourceTypeEnum == StreamSourceType.Dvr)
                    .OfType<LaneVideoSettingsDvr>()
                    .Select(vs => MapDvrSetting(lot, lane, call, vs))
                    .Where(s => s != null));

                settings.AddRange(lane.VideoSettings
                    .Where(vs => vs.StreamSourceTypeEnum == StreamSourceType.Rtsp)
                    .OfType<LaneVideoSettingsRtsp>()
                    .Select(vs => MapRtspSetting(lot, lane, call, vs)));

                // Axxon streams need the customer feature and a domain id on the lot. This check
                // also guards MapAxxonSetting.
                if (_customerConfig.Config.AxxonEnabled &&
                    lot.AxxonDomainId.HasValue)
                {
                    settings.AddRange(lane.VideoSettings
                        .Where(vs => vs.StreamSourceTypeEnum == StreamSourceType.Axxon)
                        .OfType<LaneVideoSettingsAxxon>()
                        .Select(vs => MapAxxonSetting(lot, lane, call, vs)));
                }

                if (CanShowWebRtc(lane))
                {
                    settings.Add(MapWebRtcSetting(lot, lane, call));
                }

                // When nothing applies, the service is not called at all.
                if (settings.Count == 0)
                {
                    return;
                }

                await _multiVideoStreamService.ShowCameraAsync(settings, App.WebViewEnvironment);
            }
            catch (Exception ex)
            {
                // Any error, including a bad channel value, is logged and no window opens.
                _logger.LogError(ex, "Failed to load Cameras");
            }
        }

        private bool CanShowWebRtc(Lane lane)
        {
            // The lane needs a facility lane code or a voice platform device id, and also a
            // direction other than None.
            if (string.IsNullOrEmpty(lane.FacilityLaneCode) && string.IsNullOrEmpty(lane.VoicePlatformDeviceId)) { return false; }
            var dir = GetVideoStreamDirection(lane);
            return dir != VideoStreamDirection.None;
        }

        private VideoStreamDirection GetVideoStreamDirection(Lane lane)
        {
            if (!_webRtcConfig.Config.Enabled) { return VideoStreamDirection.None; }
            // A lane without a stored direction yields the enum's default value.
            return lane.VideoStreamDirectionEnum.GetValueOrDefault();
        }

        private async Task CleanupVideoResourcesAsync()
        {
            await _multiVideoStreamService.CloseCamerasAsync();
        }

        private void ClearIncidentVideoStorage()
        {
            _incidentVideoStorageService?.ClearIncidentVideos();
        }

        private async Task ProcessVoiceBotResults()
        {
            // The current call info is cleared before any early return, so it is reset for every
            // call.
            _vbService.ClearCurrentCallInfo();

            if (Lot is null || _call is null || !Lot.IsVoiceBotEnabled)
            {
                return;
            }

            // An empty parsed caller id ends processing with a warning, and no service lookup
            // happens.
            var callerId = LocationService.ParseCallerIdNumber(_call.CallerUri);
            if (string.IsNullOrEmpty(callerId))
            {
                _logger.LogWarning("Skipping Voice Bot processing: empty callerId. CallerUri: {CallerUri}, LotId: {LotId}, LaneNumber: {LaneNumber}",
                    _call.CallerUri, Lot.Id, _lane?.Number);
                return;
            }

            VoiceBotCallInfo voiceBotEvent = await _vbService.GetVoiceBotCallInfo(callerId);
            if (voiceBotEvent is null)
            {
                _logger.LogWarning("Unknown incoming voicebot call. Skipping show tab. Call: {@Call}, CallerId: {CallerId}, LotId: {LotId}, LaneNumber: {LaneNumber}",
                    _call, callerId, Lot.Id, _lane?.Number);
                return;
            }
            // Stored so that CleanupVoiceBotStateOnClose can release this conference's info when
            // the window closes.
            _voiceBotConferenceId = voiceBotEvent.ConferenceId;
            // Creating controls and changing TabItems happens on the UI dispatcher, because this
            // method can resume on a worker thread.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() => { ShowVoiceBotTab(voiceBotEvent); }).Task.ConfigureAwait(false);
        }

        private void ShowVoiceBotTab(VoiceBotCallInfo voiceBotEvent)
        {
            var vbControl = _controlFactory.CreateVoiceBotUserControl(voiceBotEvent);

            // Any existing voice bot tab is replaced, so at most one tab with this header is added
            // here.
            var existingVbTabItem = TabItems.FirstOrDefault(item => item.Header.Equals(VoiceBotTabCaption));
            if (existingVbTabItem is not null)
            {
                TabItems.Remove(existingVbTabItem);
            }

            var optionsTabItem = new TabItem();
            optionsTabItem.Header = VoiceBotTabCaption;
            optionsTabItem.Content = vbControl;
            var voiceBotTabItem = optionsTabItem;

            // Inserting at index 0 and selecting the tab puts the voice bot view first and makes
            // it the active tab.
            TabItems.Insert(0, voiceBotTabItem);
            SelectedTabItem = voiceBotTabItem;
        }

        private void CleanupVoiceBotStateOnClose()
        {
            // Does nothing when no conference was recorded. Resetting the id afterwards makes
            // later calls no-ops as well.
            if (_voiceBotConferenceId == null)
                return;
            _vbService.ClearCallInfo(_voiceBotConferenceId);
            _voiceBotConferenceId = null;
        }
    }
}
