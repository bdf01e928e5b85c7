/*
 * Builds the tab strip of the location incident window from the current Lot and Lane. It also
 * holds the toolbar commands, the event subscriptions and the disposal of the form controls. Each
 * Show…Tab method checks lot or customer flags, asks _controlFactory for a user control and wraps
 * it in a TabItem added to TabItems. Most of these changes go through
 * Application.Current.Dispatcher.Invoke at Background priority, so they run on the UI thread.
 * Mitte, Parkchirp, Inex, IPParking, ParkBase and Dashboard first remove any tab with their
 * header, so a repeat call replaces the tab. Ocra, History and the screen tabs instead skip when a
 * tab with that header already exists.
 */
namespace Jalvorix.IxroNor.Agent.ViewModel.LocationIncident;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Agent.Infrastructure;
using Agent.DataAccess;
using Agent.Model;
using Agent.Model.Enums;
using Agent.Model.Events;
using Agent.Model.Rest;
using Agent.Services;
using Agent.Settings;
using Agent.View.Dialogs;
using Agent.ViewModel.Dialogs;
using Agent.ViewModel.RevenueControl.Common;
using Helpers;
using Prism.Events;
using Telerik.Windows.Controls;
using ViewModelBase = Jalvorix.IxroNor.Agent.ViewModel.ViewModelBase;
using Agent.View;
using Agent.View.Controls;
using Agent.View.Controls.Mitte;
using Agent.View.Controls.Parkchirp;
using Agent.View.Controls.Inex;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Serilog.Events;
using JsonException = System.Text.Json.JsonException;
using JsonSerializer = System.Text.Json.JsonSerializer;

public partial class LocationIncidentWindowViewModel : ViewModelBase, IDisposable, INotificationSubscriber
{
    /// <summary>
    /// True only when no problem is selected, loading has finished and Problems holds zero items. A
    /// null Problems yields false, because null == 0 is false.
    /// </summary>
    public bool IsNoProblemsExists => _selectedProblem is null && IsProblemsLoaded && Problems?.Count == 0;

    public bool SmsEnabled => _customerConfig.Config.SmsEnabled;

    /// <summary>
    /// Raises the change notification on every set, even when the value has not changed.
    /// </summary>
    public bool IsTabsLoading
    {
        get => _isTabsLoading;
        set
        {
            _isTabsLoading = value;
            OnPropertyChanged(nameof(IsTabsLoading));
        }
    }

    /// <summary>
    /// Skips lots that are missing or have a non-positive Id. Unlike the other tab methods, it adds
    /// and selects the tab directly rather than through the dispatcher. The browser is kept in
    /// _locationBrowser so HomeCommand can dispose and replace it later.
    /// </summary>
    private void ShowLocationInfoTab()
    {
        if (Lot == null || Lot.Id <= 0) return;
        // The r query value varies the URL between loads. The generator is seeded from the current
        // millisecond (0–999), and Next returns 0 to int.MaxValue - 1.
        var random = new Random(DateTime.Now.Millisecond).Next(0, int.MaxValue);
        // The trailing slash is trimmed so that joining with "/api/LocationInfo/" gives exactly
        // one slash.
        var domainUrl = _appInfoProvider.IxroNorUrl.ToString().TrimEnd('/');

        // With no auth info the ss-id parameter is sent empty rather than omitted.
        var sessionId = this._authService.AuthInfo?.SessionId ?? "";
        var url = $"{domainUrl}/api/LocationInfo/{Lot?.Id}?ss-id={sessionId}&r={random}";
        _locationBrowser = _controlFactory.CreateBrowserUserControl(url);
        TabItems.Add(new TabItem { Header = LocationInfoTabHeader, Content = _locationBrowser, IsSelected = true });
    }

    private void ShowConfluenceTab()
    {
        // Needs both the base URL and the lot's ConfluenceId. The URL is plain concatenation, so
        // the base must already end where the id belongs.
        if (string.IsNullOrEmpty(_confluenceSettings.Url) || string.IsNullOrEmpty(Lot?.ConfluenceId)) return;
        // The control is created on the calling thread; only the collection change is dispatched.
        var confluenceBrowser = _controlFactory.CreateBrowserUserControl(_confluenceSettings.Url + Lot.ConfluenceId);

        Application.Current.Dispatcher.Invoke(() =>
        {
            TabItems.Add(new TabItem { Header = ConfluenceTabHeader, Content = confluenceBrowser, IsSelected = true }); //all others tabs not selected

        }, DispatcherPriority.Background);
    }

    private void ShowParkonectTab()
    {
        // Needs the Parkonect base URL and a lot ParkonectId; either missing means no tab.
        if (string.IsNullOrEmpty(_parkonectSettings.Url) || (Lot?.ParkonectId == null))
            return;
        var creds = this._callCenterService.GetCallCenterParkonectCredentials(this._callCenter.Id);
        // Each field falls back separately: a lot username with no lot password takes the password
        // from the call center credentials. If creds is null too, that field stays null.
        var username = Lot.ParkonectUsername ?? creds?.Username;
        var password = Lot.ParkonectPassword ?? creds?.Password;

        var parkonectBrowser = _controlFactory.CreateBrowserUserControl($"{_parkonectSettings.Url}{Lot.ParkonectId}", username, password);

        Application.Current.Dispatcher.Invoke(() =>
        {
            TabItems.Add(new TabItem { Header = ParkonectTabHeader, Content = parkonectBrowser }); //all others tabs not selected

        }, DispatcherPriority.Background);
    }

    private void ShowOcraTab()
    {
        // Both the customer-wide flag and the lot's own flag must be set.
        if (!_customerConfig.Config.OcraEnabled) return;
        if (Lot == null || !Lot.OcraEnabled) return;

        Application.Current.Dispatcher.Invoke(() =>
        {
            // This existence check runs inside the dispatcher call. A repeat call keeps the
            // existing Ocra tab and its original control, even if Lot has since changed.
            var ocraTabItem = TabItems.FirstOrDefault(item => item.Header.Equals(OcraTabHeader));
            if (ocraTabItem != null) return;

            UserControl ocraUserControl = _controlFactory.CreateOcraUserControl(this.Lot);
            ocraTabItem = new TabItem { Header = OcraTabHeader, Content = ocraUserControl };
            TabItems.Add(ocraTabItem);
        }, DispatcherPriority.Background);
    }

    private void ShowMitteTab()
    {
        // Removing before adding makes a lot change replace the tab. If Mitte is disabled for the
        // new lot, the old tab is just removed.
        Application.Current.Dispatcher.Invoke(() =>
        {
            //make sure tab doesn't exist yet
            TabItems.RemoveAll(x => x.Header.Equals(MitteTabHeader));

            //don't show tab if mitte not enabled for lot
            if (Lot?.MitteEnabled != true)
                return;

            UserControl mitteUserControl = _controlFactory.CreateMitteUserControl(this.Lot);
            var mitteTabItem = new TabItem { Header = MitteTabHeader, Content = mitteUserControl };

            TabItems.Add(mitteTabItem);

        }, DispatcherPriority.Background);
    }

    private void ShowParkchirpTab()
    {

        // Same remove-then-add pattern as Mitte, keyed on ParkChirpTabHeader and the lot's
        // ParkchirpEnabled flag.
        Application.Current.Dispatcher.Invoke(() =>
        {
            //make sure tab doesn't exist yet
            TabItems.RemoveAll(x => x.Header.Equals(ParkChirpTabHeader));

            //don't show tab if parkchirp not enabled for lot
            if (Lot?.ParkchirpEnabled != true)
                return;

            var parkchirpUserControl = _controlFactory.CreateParkchirpUserControl(this.Lot);
            var parkchirpTabItem = new TabItem { Header = ParkChirpTabHeader, Content = parkchirpUserControl };

            TabItems.Add(parkchirpTabItem);

        }, DispatcherPriority.Background);
    }

    private void ShowInexTab()
    {

        // Same remove-then-add pattern. The control is also kept in _inexUserControl and is built
        // from both Lot and Lane.
        Application.Current.Dispatcher.Invoke(() =>
        {
            //make sure tab doesn't exist yet
            TabItems.RemoveAll(x => x.Header.Equals(InexLprTabHeader));

            //don't show tab if inex lpr not enabled for lot
            if (Lot?.InexLPREnabled != true)
                return;

            _inexUserControl = _controlFactory.CreateInexUserControl(this.Lot, this.Lane);

            var inexTabItem = new TabItem { Header = InexLprTabHeader, Content = _inexUserControl };
            TabItems.Add(inexTabItem);

        }, DispatcherPriority.Background);
    }

    private void ShowIPParkingTab()
    {

        // The removal is queued first. The eligibility check, settings and control creation then
        // run on the calling thread, and only the final add is dispatched.
        Application.Current.Dispatcher.Invoke(() =>
        {
            //make sure tab doesn't exist yet
            TabItems.RemoveAll(x => x.Header.Equals(IpParkingTabHeader));

        }, DispatcherPriority.Background);

        // Requires revenue control to be enabled on the lot and an integrated manufacturer whose
        // name matches "IPParking" case-insensitively.
        if (Lot?.RevenueControlEnabled != true || Lot.RevenueControlManufacturer == null ||
            !Lot.RevenueControlManufacturer.IsIntegrated ||
            !Lot.RevenueControlManufacturer.Name.Equals("IPParking", StringComparison.InvariantCultureIgnoreCase))
            return;

        // CallId is null when there is no call service or no current call.
        RevenueControlSettings rcSettings = new RevenueControlSettings
        {
            LotId = Lot.Id,
            LaneId = Lane.Id,
            CallId = _callService?.CurrentCall?.ConversationKey
        };

        _ipParkingUserControl = _controlFactory.CreateIPParkingUserControl(this.Lot, this.Lane, this._revenueControlClient, rcSettings);

        Application.Current.Dispatcher.Invoke(() =>
        {
            var ocraTabItem = new TabItem { Header = IpParkingTabHeader, Content = _ipParkingUserControl };
            TabItems.Add(ocraTabItem);

        }, DispatcherPriority.Background);
    }

    private void ShowParkBaseTab()
    {
        // Both parking-base headers are cleared, so at most one of the two tabs exists afterwards.
        Application.Current.Dispatcher.Invoke(() =>
        {
            //make sure tab doesn't exist yet
            TabItems.RemoveAll(x => x.Header.Equals(ParkingBaseTabHeader));
            TabItems.RemoveAll(x => x.Header.Equals(ParkingBaseIntegrationTabHeader));

            // An integrated revenue-control manufacturer named like ParkingBaseTabHeader takes
            // precedence. Only otherwise does the lot's ParkingBaseEnabled flag give the
            // integration dashboard.
            if (Lot?.RevenueControlEnabled == true && Lot.RevenueControlManufacturer != null &&
                Lot.RevenueControlManufacturer.IsIntegrated &&
                Lot.RevenueControlManufacturer.Name.Equals(ParkingBaseTabHeader, StringComparison.InvariantCultureIgnoreCase))
            {
                var parkingBaseTabItem =
                    new TabItem
                    {
                        Header = ParkingBaseTabHeader,
                        Content = _controlFactory.CreateParkingBaseDashboardUserControl(this.Lot, this.Lane)
                    };

                TabItems.Add(parkingBaseTabItem);
            }

            else if (Lot?.ParkingBaseEnabled == true)
            {
                var parkingBaseIntegrationTabItem =
                    new TabItem
                    {
                        Header = ParkingBaseIntegrationTabHeader,
                        Content = _controlFactory.CreateParkingBaseIntegrationDashboardUserControl(this.Lot)
                    };

                TabItems.Add(parkingBaseIntegrationTabItem);
            }
        }, DispatcherPriority.Background);
    }

    private void ShowDashboardTab()
    {

        Application.Current.Dispatcher.Invoke(() =>
        {
            //make sure tab doesn't exist yet
            TabItems.RemoveAll(x => x.Header.Equals(DashboardTabHeader));

        }, DispatcherPriority.Background);

        // The name test returns only when Equals yields false. For example, "ipparking" gives true
        // and continues, "Other" gives false and returns, and a null Name gives null, which is not
        // false, so it continues.
        if (Lot?.RevenueControlEnabled != true || Lot.RevenueControlManufacturer == null ||
            !Lot.RevenueControlManufacturer.IsIntegrated || Lot.RevenueControlManufacturer.Name?.Equals("IPParking", StringComparison.InvariantCultureIgnoreCase) == false)
            return;

        // Lot is non-null here because of the check above. A null Lane gives LaneId 0.
        RevenueControlSettings rcSettings = new RevenueControlSettings
        {
            LotId = Lot?.Id ?? 0,
            LaneId = Lane?.Id ?? 0,
            CallId = _callService?.CurrentCall?.ConversationKey
        };

        _dashboardUserControl = _controlFactory.CreateDashboardUserControl(Lot, Lane, rcSettings);

        Application.Current.Dispatcher.Invoke(() =>
        {
            var dashboardTabItem = new TabItem { Header = DashboardTabHeader, Content = _dashboardUserControl };
            TabItems.Add(dashboardTabItem);

        }, DispatcherPriority.Background);
    }

    private void ShowHistoryTab()
    {
        // The history tab is created once; later calls leave the existing tab and its control in
        // place.
        Application.Current.Dispatcher.Invoke(() =>
        {
            TabItem tabItem = TabItems.FirstOrDefault(item => item.Header.Equals(HistoryTabHeader));
            if (tabItem != null) return;

            UserControl historyUserControl = _controlFactory.CreateHistoryUserControl(this.Lot);
            tabItem = new TabItem { Header = HistoryTabHeader, Content = historyUserControl };
            TabItems.Add(tabItem);
        }, DispatcherPriority.Background);
    }

    private void ShowScreenTabs()
    {
        if (this.Lot == null)
            return;

        // Blocks the calling thread until the location's iframe list has been fetched.
        var iframeTabs = AsyncHelper.RunSync(async () => await _locationClient.GetLocationIFramesAsync(this.Lot.Id));
        // Each iframe is dispatched separately and de-duplicated by Title. Two entries with the
        // same title produce one tab, built from the first. Tabs with other titles from earlier
        // calls remain.
        if (iframeTabs is { IFrameTabs: not null })
            foreach (LocationIFrameTab iFrame in iframeTabs.IFrameTabs)
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TabItem tabItem = TabItems.FirstOrDefault(item => item.Header.Equals(iFrame.Title));
                    if (tabItem == null)
                    {
                        var iframeBrowserControl = _controlFactory.CreateBrowserUserControl(iFrame.Url, iFrame.Username, iFrame.Password);
                        tabItem = new TabItem { Header = iFrame.Title, Content = iframeBrowserControl };
                        TabItems.Add(tabItem);
                    }
                }, DispatcherPriority.Background);
    }

    private void SetGridsVisibility()
    {
        // The problems grid shows while no problem is selected. The issues grid shows once a
        // problem is selected but no issue is. Both are hidden when a problem and an issue are
        // both selected.
        ProblemsGridVisible = _selectedProblem == null;
        IssuesGridVisible = _selectedProblem != null && _selectedIssue == null;
    }

    #region Commands

    /// <summary>
    /// Each access to the property creates a new command instance. The command rebuilds the
    /// location URL with a fresh r value. If no location tab exists, the new browser is created but
    /// not shown.
    /// </summary>
    public ICommand HomeCommand => new ErrorHandlingDelegateCommand(() =>
    {
        var random = new Random(DateTime.Now.Millisecond).Next(0, int.MaxValue);
        var domainUrl = _appInfoProvider.IxroNorUrl.ToString().TrimEnd('/');

        var sessionId = this._authService.AuthInfo?.SessionId ?? "";
        var url = $"{domainUrl}/api/LocationInfo/{Lot?.Id}?ss-id={sessionId}&r={random}";
        // The previous browser is disposed before the field is overwritten, so it is not left
        // running unreferenced.
        _locationBrowser?.Dispose();
        _locationBrowser = _controlFactory.CreateBrowserUserControl(url);
        var tabItem =
            this.TabItems.FirstOrDefault(TabItem => TabItem.Header.Equals(LocationInfoTabHeader));
        if (tabItem != null)
        {
            tabItem.Content = _locationBrowser;
            tabItem.IsSelected = true;
        }
        _analyticsTracker.TrackEvent(AnalyticsEventType.HomeClicked);
    });


    public ICommand SupportCommand => new ErrorHandlingDelegateCommand(() =>
    {
        _dialogService.SupportDialog.ShowActivated();
        _analyticsTracker.TrackEvent(AnalyticsEventType.AudioQualityOpen);
    });

    public ICommand ReceiptCommand => new ErrorHandlingDelegateCommand(() =>
    {
        ReceiptDialog receiptDialog = _dialogService.ReceiptDialog;
        // With no Lot, an empty Lot is passed so the dialog can still load.
        receiptDialog.GetViewModel<ReceiptDialogViewModel>().Load(_appInfoProvider.Domain, Lot ?? new Lot());
        receiptDialog.ShowActivated();
        _analyticsTracker.TrackEvent(AnalyticsEventType.CustomerReceiptOpen);
    });


    public ICommand TicketCommand => new ErrorHandlingDelegateCommand(() =>
    {
        var createTicketDialog = _dialogService.CreateTicketDialog;
        // Only the ticket statuses whose RegionId matches the call center's region are appended to
        // the dialog's list.
        createTicketDialog.GetViewModel<CreateTicketDialogViewModel>().StatusList.AddRange(
            _callCenterService.TicketStatuses.Where(t => t.RegionId == _callCenter.RegionId));
        createTicketDialog.ShowActivated();

        _analyticsTracker.TrackEvent(AnalyticsEventType.CreateTicketOpen);
    });

    public ICommand RevenueControlCommand => new ErrorHandlingDelegateCommand(() =>
    {
        // Delegates to InitRevenueMenu using the currently selected location offset.
        InitRevenueMenu(_selectedLocationOffset);
    });

    public ICommand SmsCommand => new ErrorHandlingDelegateCommand(() =>
    {
        SmsDialog smsDialog = _dialogService.SmsDialog;
        smsDialog.GetViewModel<SmsDialogViewModel>().Load(_callCenter.Id);
        smsDialog.ShowActivated();

        _analyticsTracker.TrackEvent(AnalyticsEventType.SmsFormOpened);
    });

    #endregion

    #region Event Management
    /// <summary>
    /// The previous token is removed first, so repeated calls leave one OnSupportCompleted handler
    /// rather than several.
    /// </summary>
    private void SubscribeToSupportEvents()
    {
        if (_supportCompleted is not null)
            _eventAggregator.GetEvent<SupportFieldsCompletedEvent>().Unsubscribe(_supportCompleted);
        _supportCompleted = _eventAggregator.GetEvent<SupportFieldsCompletedEvent>().Subscribe(OnSupportCompleted);
    }

    /// <summary>
    /// Same replace pattern for CreateTicketEvent, reusing the unsubscribe method below.
    /// </summary>
    private void SubscribeToTicketEvents()
    {
        UnsubscribeFromTicketEvents();
        _createTicket = _eventAggregator.GetEvent<CreateTicketEvent>().Subscribe(OnCreateTicket);
    }

    /// <summary>
    /// Same replace pattern for SmsSendEvent, so OnSmsSend is tracked once per send.
    /// </summary>
    private void SubscribeToSmsEvents()
    {
        if (_smsSent is not null)
            _eventAggregator.GetEvent<SmsSendEvent>().Unsubscribe(_smsSent);
        _smsSent = _eventAggregator.GetEvent<SmsSendEvent>().Subscribe(OnSmsSend);
    }

    /// <summary>
    /// Unsubscribes when a token exists, but leaves _smsSent set.
    /// </summary>
    private void UnsubscribeFromSmsEvents() { if (_smsSent is not null) _eventAggregator.GetEvent<SmsSendEvent>().Unsubscribe(_smsSent); }

    private void UnsubscribeFromSupportEvents() => _eventAggregator.GetEvent<SupportFieldsCompletedEvent>().Unsubscribe(_supportCompleted);

    private void UnsubscribeFromTicketEvents()
    {
        if (_createTicket is not null)
            _eventAggregator.GetEvent<CreateTicketEvent>().Unsubscribe(_createTicket);
    }

    #endregion

    /// <summary>
    /// Disposes every control in the three form collections, skipping null entries, then empties
    /// each collection so disposed controls are not shown again.
    /// </summary>
    private void ClearFormControls()
    {
        foreach (var control in FieldControls)
        {
            control?.Dispose();
        }
        FieldControls.Clear();

        foreach (var control in RulesControls)
        {
            control?.Dispose();
        }
        RulesControls.Clear();

        foreach (var control in PowerAutomateSearchFieldControls)
        {
            control?.Dispose();
        }
        PowerAutomateSearchFieldControls.Clear();
    }

    /// <summary>
    /// Handling a sent SMS here consists only of recording the analytics event.
    /// </summary>
    private void OnSmsSend() => _analyticsTracker.TrackEvent(AnalyticsEventType.SmsSend);
}
