/*
 * Backs the in-call control bar: hold and resume, cold transfer, and warm (consult) transfer, plus
 * a contact picker with location-contact, Teams-contact and dialpad tabs. Commands call
 * ICallService, but most visible state changes only when the matching Prism event arrives. Init
 * subscribes twelve handlers that drive IsInHold and the private WarmState machine, and Dispose
 * removes the same twelve. Every WarmState change goes through UpdateWarmControls, which sets the
 * warm-transfer window fields and raises the notifications that the computed Is*Enabled properties
 * depend on. LotLoadedAsync fills the location contacts; Teams contacts are requested each time
 * their tab is activated and arrive through the ContactsLoaded event.
 */
using CommandLine;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.CC4All.Events;
using Jalvorix.IxroNor.CC4All.Models;
using Jalvorix.IxroNor.Common.Events;
using Jalvorix.IxroNor.Common.Models;
using ICallService = Jalvorix.IxroNor.Agent.ICallService;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls;

public class CallControlsViewModel : ViewModelBase, IDisposable
{
    private readonly ICallService _callService;
    private readonly IEventAggregator _eventAggregator;
    private readonly ILocationClient _locationClient;
    private readonly IAnalyticsTrackerService _analyticsTracker;
    private readonly ILogger<CallControlsViewModel> _logger;
    private readonly IWpfNotificationsService _notificationsService;

    /// <summary>
    /// Wall-clock moment the current hold began. HoldTimerTick measures from it, so the shown
    /// duration does not depend on how regularly the timer fires.
    /// </summary>
    private DateTime _startTime;
    /// <summary>
    /// Wall-clock moment the consult call was accepted, read by WarmTimerTick in the same way.
    /// </summary>
    private DateTime _startWarmTime;

    /// <summary>
    /// Tokens are kept so that Dispose can unsubscribe exactly these handlers from the shared event
    /// aggregator.
    /// </summary>
    private SubscriptionToken _callHolded, _callResumed, _callStarted, _callEnded, _coldTransferInitiated;

    public ImageSource ColdTransferIcon => _coldTransferIcon;
    private readonly BitmapImage _coldTransferIcon = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/ColdTransfer.png"));
    public string ColdTransferTitle => "Transfer";
    private readonly Brush _activeColdTransfer = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4AA3F5"));
    private readonly Brush _inactiveBrush = new SolidColorBrush(Colors.White);
    /// <summary>
    /// Uses the highlight brush while IsColdTransferEnabled is true and white otherwise. It is
    /// re-read whenever a setter or HoldChanged raises ColdTransferIconForeground alongside
    /// IsColdTransferEnabled.
    /// </summary>
    public Brush ColdTransferIconForeground
    {
        get
        {
            if (!IsColdTransferEnabled)
            {
                return _inactiveBrush;
            }

            return _activeColdTransfer;
        }
    }
    /// <summary>
    /// True only when neither consult popup is open, the call is not held and no warm transfer is
    /// under way. For example, while the call is on hold this is false, so the transfer icon turns
    /// white.
    /// </summary>
    public bool IsColdTransferEnabled => !IsWarmContactsMenuOpen && !IsWarmTransferWindowOpened && !_isInHold && WarmState == WarmTransferState.None;
    /// <summary>
    /// While the transfer contacts menu is open, consult is disabled. Being on hold disables
    /// consult only while no warm transfer is running, so a held call in the middle of a consult
    /// keeps the consult button usable.
    /// </summary>
    public bool IsWarmTransferEnabled => !IsContactsMenuOpen && (!_isInHold || WarmState != WarmTransferState.None);
    /// <summary>
    /// Hold is blocked while any contact popup or the consult window is open, or while any
    /// warm-transfer state other than None is active.
    /// </summary>
    public bool IsHoldEnabled => !IsWarmContactsMenuOpen && !IsWarmTransferWindowOpened && !IsContactsMenuOpen && _warmState == WarmTransferState.None;

    /// <summary>
    /// Stages of a consult: None is idle, CallingToAgent means an invite is out, ConsultInProgress
    /// is set when the invite is accepted or the agent switches to the consulted contact, and
    /// ConsultOnHold when the agent switches back to the caller.
    /// </summary>
    private enum WarmTransferState
    {
        None,
        CallingToAgent,
        ConsultInProgress,
        ConsultOnHold,
    }

    private WarmTransferState _warmState;
    /// <summary>
    /// Key returned by ColdTransferAsync. The ColdTransferInitiateResult handler compares each
    /// result's token with it, so results for any other transfer are ignored.
    /// </summary>
    private string _coldTransferConversationKey;

    /// <summary>
    /// The setter is the only place _warmState changes, and it reapplies the UI through
    /// UpdateWarmControls even when the new value equals the old one.
    /// </summary>
    private WarmTransferState WarmState
    {
        get => _warmState;
        set
        {
            _warmState = value;
            UpdateWarmControls(_warmState);
        }
    }

    /// <summary>
    /// Translates a warm state into window visibility, titles and button flags. It then raises
    /// change notifications for the hold and warm-derived properties, whose getters read WarmState.
    /// </summary>
    private void UpdateWarmControls(WarmTransferState warmState)
    {
        switch (warmState)
        {
            // Full reset: both warm popups close, the selected contact and phone are cleared, and
            // the consult timer stops. Both end-of-call and cancel paths rely on this.
            case WarmTransferState.None:
                IsWarmTransferWindowOpened = false;
                IsWarmContactsMenuOpen = false;
                SelectedWarmContact = null;
                SelectedWarmContactPhoneType = null;
                SelectedContactPhone = null;
                IsCancelTransferringEnabled = false;
                StopWarmTimer();
                break;
            // Builds the window caption from the selected phone. For phone 123 of type Work it
            // gives "Calling 123" and "(Work)". With no selected phone the ?. yields null, so the
            // results are "Calling " and "()".
            case WarmTransferState.CallingToAgent:
                IsWarmContactsMenuOpen = false;
                IsWarmTransferWindowOpened = true;
                WarmTransferWindowTitle = "Calling " + SelectedContactPhone?.Phone;
                SelectedWarmContactPhoneType = "(" + SelectedContactPhone?.Type + ")";
                IsCancelTransferringEnabled = true;
                break;
            // Enables the switch button so it reads "Switch to Caller", and clears the caption and
            // cancel option, because the call is now connected.
            case WarmTransferState.ConsultInProgress:
                IsWarmSwitchCallerEnabled = true;
                WarmTransferWindowTitle = "";
                SelectedWarmContactPhoneType = null;
                IsCancelTransferringEnabled = false;
                OnPropertyChanged(nameof(SelectedWarmContactPhoneType));
                break;
            // Turning IsWarmSwitchCallerEnabled off flips the switch button title to "Switch to
            // Contact", which SwitchTransferCommand reads to pick the direction.
            case WarmTransferState.ConsultOnHold:
                IsWarmSwitchCallerEnabled = false;
                WarmTransferWindowTitle = "Consult Contact on Hold";
                break;
        }
        // Raised for every state, because HoldIcon, HoldTitle and the other listed properties are
        // computed from the current state rather than stored.
        OnPropertyChanged("HoldIcon");
        OnPropertyChanged("HoldTitle");
        OnPropertyChanged("HoldTooltip");
        OnPropertyChanged("ConsultContactTitle");
        OnPropertyChanged("IsWarmActive");
        OnPropertyChanged("IsTransferWindowCaptionVisible");
    }

    private bool _isWarmContactsMenuOpen;
    private bool _isWarmTransferWindowOpened;
    private string _warmTransferWindowTitle;

    public ImageSource ConsultContactIcon => _consultContactIcon;
    private readonly BitmapImage _consultContactIcon = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/ConsultContact.png"));
    public string ConsultContactTitle => "Consult";
    /// <summary>
    /// Besides its own notification, the setter raises every computed property that reads this
    /// flag. Any new flag feeding those getters needs the same list, or bound controls will show
    /// stale values.
    /// </summary>
    public bool IsWarmContactsMenuOpen
    {
        get => _isWarmContactsMenuOpen;
        set
        {
            _isWarmContactsMenuOpen = value;
            OnPropertyChanged(nameof(IsWarmContactsMenuOpen));
            OnPropertyChanged(nameof(IsColdTransferEnabled));
            OnPropertyChanged(nameof(ColdTransferIconForeground));
            OnPropertyChanged(nameof(IsWarmTransferEnabled));
            OnPropertyChanged(nameof(IsHoldEnabled));
        }
    }

    /// <summary>
    /// Same dependent notifications as IsWarmContactsMenuOpen, since the enable rules read both
    /// flags.
    /// </summary>
    public bool IsWarmTransferWindowOpened
    {
        get => _isWarmTransferWindowOpened;
        set
        {
            _isWarmTransferWindowOpened = value;
            OnPropertyChanged(nameof(IsWarmTransferWindowOpened));
            OnPropertyChanged(nameof(IsColdTransferEnabled));
            OnPropertyChanged(nameof(ColdTransferIconForeground));
            OnPropertyChanged(nameof(IsWarmTransferEnabled));
            OnPropertyChanged(nameof(IsHoldEnabled));
        }
    }

    public string WarmTransferWindowTitle
    {
        get => _warmTransferWindowTitle;
        set
        {
            _warmTransferWindowTitle = value;
            OnPropertyChanged(nameof(WarmTransferWindowTitle));
        }
    }

    private IContactViewModel _selectedWarmContact;
    /// <summary>
    /// Also raises SelectedWarmContactPhoneType so that bindings showing the contact and its phone
    /// type refresh together.
    /// </summary>
    public IContactViewModel SelectedWarmContact
    {
        get => _selectedWarmContact;
        set
        {
            _selectedWarmContact = value;
            OnPropertyChanged(nameof(SelectedWarmContact));
            OnPropertyChanged(nameof(SelectedWarmContactPhoneType));
        }
    }

    private string _selectedWarmContactPhoneType;
    public string SelectedWarmContactPhoneType
    {
        get => _selectedWarmContactPhoneType;
        set
        {
            _selectedWarmContactPhoneType = value;
            OnPropertyChanged(nameof(SelectedWarmContactPhoneType));
        }
    }

    /// <summary>
    /// Both timers fire every 200 ms. The displayed seconds come from the wall clock, so the
    /// interval only sets how soon the text catches up, at most about a fifth of a second late.
    /// </summary>
    private readonly System.Timers.Timer _ticker = new System.Timers.Timer(200);
    private readonly System.Timers.Timer _tickerWarm = new System.Timers.Timer(200);

    private IContactPhoneNumberViewModel _contactPhone;
    public IContactPhoneNumberViewModel SelectedContactPhone
    {
        get => _contactPhone;
        set
        {
            _contactPhone = value;
            OnPropertyChanged(nameof(SelectedContactPhone));
        }
    }

    /// <summary>
    /// Consult duration as mm:ss, written by WarmTimerTick.
    /// </summary>
    private string _warmTimer = "00:00";
    public string WarmTimer
    {
        get => _warmTimer;
        set
        {
            _warmTimer = value;
            OnPropertyChanged(nameof(WarmTimer));
            OnPropertyChanged(nameof(ConsultContactTitle));
        }
    }

    /// <summary>
    /// Starts true, so before any consult the switch button reads "Switch to Caller".
    /// </summary>
    private bool _isWarmSwitchCallerEnabled = true;
    public bool IsWarmSwitchCallerEnabled
    {
        get => _isWarmSwitchCallerEnabled;
        set
        {
            _isWarmSwitchCallerEnabled = value;
            OnPropertyChanged(nameof(IsWarmSwitchCallerEnabled));
            OnPropertyChanged(nameof(WarmSwitchTitle));
        }
    }

    /// <summary>
    /// Derived from IsWarmSwitchCallerEnabled: true gives "Switch to Caller", false gives "Switch
    /// to Contact".
    /// </summary>
    public string WarmSwitchTitle
    {
        get
        {
            if (!IsWarmSwitchCallerEnabled)
            {
                return ("Switch to Contact");
            }

            return ("Switch to Caller");
        }
    }

    private bool _isCancelTransferringEnabled;
    public bool IsCancelTransferringEnabled
    {
        get => _isCancelTransferringEnabled;
        set
        {
            _isCancelTransferringEnabled = value;
            OnPropertyChanged(nameof(IsCancelTransferringEnabled));
        }
    }

    /// <summary>
    /// The caption is hidden only during ConsultInProgress, which is also the state in which
    /// UpdateWarmControls blanks the title.
    /// </summary>
    public bool IsTransferWindowCaptionVisible => WarmState != WarmTransferState.ConsultInProgress;

    /// <summary>
    /// True from the moment the consult picker opens until the state returns to None with the
    /// picker closed.
    /// </summary>
    public bool IsWarmActive => WarmState != WarmTransferState.None || IsWarmContactsMenuOpen;

    private SubscriptionToken _warmInviteSent, _warmInviteAccepted, _warmCancelled, _warmInviteRejected, _warmSwitchToCaller, _warmSwitchToAgent, _loadContactsResult;
    private bool _isInHold = false;

    /// <summary>
    /// Location contacts is the default tab. It is also forced back on by LotLoadedAsync and by
    /// both open-contact commands.
    /// </summary>
    private bool _isLocationsContactTabActive = true;
    public bool IsLocationsContactTabActive
    {
        get => _isLocationsContactTabActive;
        set
        {
            _isLocationsContactTabActive = value;
            OnPropertyChanged(nameof(IsLocationsContactTabActive));
            // Tabs are mutually exclusive. Activating one writes the other two backing fields
            // directly, which avoids re-entering their setters and avoids reloading Teams
            // contacts. Setting a tab to false touches nothing else, so all three can end up
            // false.
            if (value)
            {
                _isTeamsContactTabActive = false;
                _isDialpadTabActive = false;
                OnPropertyChanged(nameof(IsTeamsContactTabActive));
                OnPropertyChanged(nameof(IsDialpadTabActive));
            }
        }
    }

    private bool _isTeamsContactTabActive;
    public bool IsTeamsContactTabActive
    {
        get => _isTeamsContactTabActive;
        set
        {
            _isTeamsContactTabActive = value;
            OnPropertyChanged(nameof(IsTeamsContactTabActive));
            // Every activation of the Teams tab issues a new contacts request. The result comes
            // back later through the ContactsLoaded subscription in Init.
            if (value)
            {
                LoadTeamsContacts();
                _isLocationsContactTabActive = false;
                _isDialpadTabActive = false;
                OnPropertyChanged(nameof(IsLocationsContactTabActive));
                OnPropertyChanged(nameof(IsDialpadTabActive));
            }
        }
    }

    private bool _isDialpadTabActive;
    public bool IsDialpadTabActive
    {
        get => _isDialpadTabActive;
        set
        {
            _isDialpadTabActive = value;
            OnPropertyChanged(nameof(IsDialpadTabActive));
            if (value)
            {
                _isLocationsContactTabActive = false;
                _isTeamsContactTabActive = false;
                OnPropertyChanged(nameof(IsLocationsContactTabActive));
                OnPropertyChanged(nameof(IsTeamsContactTabActive));
            }
        }
    }

    private string _dialpadPhoneNumber = "";

    public string DialpadPhoneNumber
    {
        get => _dialpadPhoneNumber;
        set
        {
            _dialpadPhoneNumber = value;
            OnPropertyChanged(nameof(DialpadPhoneNumber));
        }
    }
    /// <summary>
    /// The _all* collections hold the full unfiltered list. The public collections are the filtered
    /// view, refilled in place so bound controls keep the same instance.
    /// </summary>
    private ObservableCollection<TeamsContactViewModel> _allTeamsContacts = new ObservableCollection<TeamsContactViewModel>();
    private ObservableCollection<TeamsContactViewModel> _teamsContacts = new ObservableCollection<TeamsContactViewModel>();

    public ObservableCollection<TeamsContactViewModel> TeamsContacts
    {
        get => _teamsContacts;
        set
        {
            _teamsContacts = value;
            OnPropertyChanged(nameof(TeamsContacts));
        }
    }

    private string _teamsContactSearchString;
    public string TeamsContactSearchString
    {
        get => _teamsContactSearchString;
        set
        {
            // Each change of search text refilters the Teams list immediately.
            _teamsContactSearchString = value;
            OnPropertyChanged(nameof(TeamsContactSearchString));
            FilterTeamsContacts();
        }
    }

    /// <summary>
    /// Used to show an empty-list state. FilterTeamsContacts raises this property after every
    /// refill.
    /// </summary>
    public bool IsTeamsContactsExists => TeamsContacts != null && TeamsContacts.Count > 0;

    /// <summary>
    /// Leaving hold resets the timer text to "00:00", so the next hold starts its display from zero
    /// instead of showing the last duration.
    /// </summary>
    public bool IsInHold
    {
        get => _isInHold;
        set
        {
            _isInHold = value;
            if (!_isInHold)
            {
                HoldTimer = "00:00";
            }
            OnPropertyChanged("IsInHold");
        }
    }
    private readonly BitmapImage _holdInActiveIcon = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/Hold.png"));
    private readonly BitmapImage _holdActiveIcon = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/HoldActive.png"));
    public ImageSource HoldIcon
    {
        get
        {
            if (!_isInHold)
            {
                return _holdInActiveIcon;
            }

            return _holdActiveIcon;
        }
    }

    /// <summary>
    /// While the call is held, the button label shows the running hold duration instead of the word
    /// Hold.
    /// </summary>
    public string HoldTitle
    {
        get
        {
            if (!_isInHold)
            {
                return ("Hold");
            }

            return HoldTimer;
        }
    }

    public string HoldTooltip
    {
        get
        {
            if (!_isInHold)
            {
                return ("Hold the call");
            }

            return "Resume the call";
        }
    }

    private string _holdTimer = "00:00";
    /// <summary>
    /// Only HoldTitle is notified, because that is the sole bound value showing this text.
    /// </summary>
    public string HoldTimer
    {
        get => _holdTimer;
        set
        {
            _holdTimer = value;
            OnPropertyChanged("HoldTitle");
        }
    }

    private bool _isContactsMenuOpen;

    private ObservableCollection<LocationContactViewModel> _allLocationContacts = new ObservableCollection<LocationContactViewModel>();
    private ObservableCollection<LocationContactViewModel> _locationContacts = new ObservableCollection<LocationContactViewModel>();

    private string _contactSearchString;

    private bool _visible;

    /// <summary>
    /// Raises the same dependent enable properties as the warm popup flags, because the transfer
    /// menu also blocks consult and hold.
    /// </summary>
    public bool IsContactsMenuOpen
    {
        get => _isContactsMenuOpen;
        set
        {
            _isContactsMenuOpen = value;
            OnPropertyChanged("IsContactsMenuOpen");
            OnPropertyChanged("IsColdTransferEnabled");
            OnPropertyChanged("ColdTransferIconForeground");
            OnPropertyChanged("IsWarmTransferEnabled");
            OnPropertyChanged("IsHoldEnabled");
        }
    }

    public string ContactSearchString
    {
        get => _contactSearchString;
        set
        {
            _contactSearchString = value;
            OnPropertyChanged(nameof(ContactSearchString));

            // Keeps contacts whose name, or any of whose phone numbers, contains the text,
            // ignoring case. For example, "ab" matches a contact named "Abby". Null or whitespace
            // text restores the full list.
            if (!string.IsNullOrWhiteSpace(_contactSearchString))
            {
                LocationContacts.Clear();
                LocationContacts.AddRange(_allLocationContacts.Where(contact => contact.Name.Contains(_contactSearchString, StringComparison.InvariantCultureIgnoreCase) || contact.Phones.Any(phone => phone.Phone.Contains(_contactSearchString, StringComparison.InvariantCultureIgnoreCase))));
            }
            else
            {
                LocationContacts.Clear();
                LocationContacts.AddRange(_allLocationContacts);
            }

            // Raised after each refill so any empty-list state updates.
            OnPropertyChanged("IsContactsExists");
        }
    }

    public ObservableCollection<LocationContactViewModel> LocationContacts
    {
        get => _locationContacts;
        set
        {
            _locationContacts = value;
            OnPropertyChanged(nameof(LocationContacts));
        }
    }

    public bool Visible
    {
        get => _visible;
        set
        {
            _visible = value;
            OnPropertyChanged(nameof(Visible));
        }
    }

    /// <summary>
    /// True when the filtered list has at least one entry.
    /// </summary>
    public bool IsContactsExists => LocationContacts != null && LocationContacts.Count > 0;

    /// <summary>
    /// Subscribing happens in the constructor, so the instance reacts to events from construction
    /// until Dispose.
    /// </summary>
    public CallControlsViewModel(ICallService callService, IEventAggregator eventAggregator, ILocationClient locationClient, IAnalyticsTrackerService analyticsTracker, ILogger<CallControlsViewModel> logger, IWpfNotificationsService notificationsService)
    {
        _callService = callService;
        _eventAggregator = eventAggregator;
        _locationClient = locationClient;
        _analyticsTracker = analyticsTracker;
        _logger = logger;
        _notificationsService = notificationsService;
        Init();
    }

    private void Init()
    {
        // Hold and resume state is set only here, in response to the events. Both HoldCommand and
        // any other publisher therefore update this view model the same way. The payload is not
        // read.
        _callHolded = _eventAggregator.GetEvent<CallHolded>().Subscribe((callSession) =>
        {
            StartHoldTimer();
            IsInHold = true;
            HoldChanged();
        });
        _callResumed = _eventAggregator.GetEvent<CallResumed>().Subscribe((callSession) =>
        {
            StopHoldTimer();
            IsInHold = false;
            HoldChanged();
        });
        // Start and end events are compared with the current call's session, so events for other
        // sessions are ignored. When there is no current call, the ?. gives null, and the event is
        // dropped unless its SessionId is also null.
        _callStarted = _eventAggregator.GetEvent<CallStartedEvent>().Subscribe((callSession) =>
        {
            if (_callService.CurrentCall?.SessionId != callSession.SessionId)
            {
                return;
            }
            // The control bar is shown or hidden according to the negated result of IsIxroNorSIP
            // on the call service.
            Visible = !_callService.IsIxroNorSIP();
        });
        _callEnded = _eventAggregator.GetEvent<CallEndedEvent>().Subscribe((callSession) =>
        {
            if (_callService.CurrentCall?.SessionId != callSession.SessionId)
            {
                return;
            }

            // Ending the call resets everything. Setting WarmState to None closes the warm popups
            // and stops the consult timer, and IsInHold false resets the hold text.
            Visible = false;

            IsContactsMenuOpen = false;
            SelectedContactPhone = null;
            WarmState = WarmTransferState.None;
            IsInHold = false;
        });
        _coldTransferInitiated = _eventAggregator.GetEvent<ColdTransferInitiateResult>().Subscribe((coldTransferResult) =>
        {
            // The result is handled only when its token matches the key saved by the last cold
            // transfer.
            if (coldTransferResult.token == _coldTransferConversationKey)
            {
                if (coldTransferResult.isValid)
                {
                    // The name comes from SelectedContactPhone. For dialpad transfers this is the
                    // dialed number, set in DailpadPhoneNumberCallStart.
                    _notificationsService.Success("The call has been transferred to '" + this.SelectedContactPhone?.Name + "'.");
                }
                else
                {
                    _notificationsService.Error("The call can not be transferred to '" + this.SelectedContactPhone?.Name + "'.");
                }

                IsContactsMenuOpen = false;
            }
        });
        // The same CallingToAgent state is also set directly by WarmTransferCommand after a
        // successful start.
        _warmInviteSent = _eventAggregator.GetEvent<WarmInviteSent>().Subscribe((callSession) =>
        {
            WarmState = WarmTransferState.CallingToAgent;
        });
        _warmInviteAccepted = _eventAggregator.GetEvent<WarmInviteAccepted>().Subscribe((callSession) =>
        {
            // WarmState must change before OpenWarmContactsCommand runs. With a state other than
            // None, that command takes its else branch and closes the picker while opening the
            // consult window.
            WarmState = WarmTransferState.ConsultInProgress;
            OpenWarmContactsCommand.Execute(null);
            StartWarmTimer();
        });
        // After a cancel, a held call is resumed by running HoldCommand, which takes its resume
        // branch because IsInHold is true.
        _warmCancelled = _eventAggregator.GetEvent<WarmCancelled>().Subscribe((callSession) =>
        {
            WarmState = WarmTransferState.None;
            StopWarmTimer();

            if (_isInHold)
            {
                HoldCommand?.Execute(null);
            }
        });
        _warmInviteRejected = _eventAggregator.GetEvent<WarmInviteRejected>().Subscribe((callSession) =>
        {
            // The "unavailable" notice appears only if the invite was still ringing. A rejection
            // in any other state resets silently.
            if (WarmState == WarmTransferState.CallingToAgent)
            {
                _notificationsService.Info("The contact you are trying to reach is currently unavailable.");
            }

            WarmState = WarmTransferState.None;
            StopWarmTimer();

            if (_isInHold)
            {
                HoldCommand?.Execute(null);
            }
        });
        _warmSwitchToCaller = _eventAggregator.GetEvent<WarmSwitchToCaller>().Subscribe((callSession) =>
        {
            WarmState = WarmTransferState.ConsultOnHold;
        });
        _warmSwitchToAgent = _eventAggregator.GetEvent<WarmSwitchToAgent>().Subscribe((callSession) =>
        {
            WarmState = WarmTransferState.ConsultInProgress;
        });
        // The master list is rebuilt on the publishing thread, and null ResultList leaves it
        // empty. Only the filtering step, which rewrites the bound TeamsContacts collection, is
        // run on the UI dispatcher.
        _loadContactsResult = _eventAggregator.GetEvent<ContactsLoaded>().Subscribe((contactData) =>
        {
            _allTeamsContacts.Clear();
            if (contactData.ResultList != null)
            {
                _allTeamsContacts.AddRange(contactData.ResultList.Select(teamsContact => new TeamsContactViewModel(teamsContact)));
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                FilterTeamsContacts();
            });
        });
    }

    /// <summary>
    /// Raises every property whose getter reads _isInHold. It is called after each hold or resume
    /// event.
    /// </summary>
    private void HoldChanged()
    {
        OnPropertyChanged("HoldIcon");
        OnPropertyChanged("HoldTitle");
        OnPropertyChanged("HoldTooltip");
        OnPropertyChanged("IsColdTransferEnabled");
        OnPropertyChanged("ColdTransferIconForeground");
        OnPropertyChanged("IsWarmTransferEnabled");
        OnPropertyChanged("IsHoldEnabled");
    }

    /// <summary>
    /// Resets both search strings and lists and the dialpad before loading. Clearing a search
    /// string refills the view from the old master list, so the master lists and views are cleared
    /// again right after.
    /// </summary>
    internal async Task LotLoadedAsync(Lot lot)
    {
        ContactSearchString = null;
        _allLocationContacts.Clear();
        LocationContacts.Clear();
        TeamsContactSearchString = null;
        _allTeamsContacts.Clear();
        TeamsContacts.Clear();
        DialpadPhoneNumber = string.Empty;
        IsLocationsContactTabActive = true;
        // With a null lot no request is made, and both location lists stay empty.
        if (lot != null)
        {
            LocationContactsResponse locationContactsResponse = await _locationClient.GetLocationContactsAsync(lot.Id);
            if (locationContactsResponse.Success)
            {
                // Keeps only contacts marked IsAgentPage that have at least one non-blank phone,
                // wrapped in view models and sorted by OrderNumber.
                _allLocationContacts.AddRange(locationContactsResponse.LocationContacts.Where(lc => lc.IsAgentPage && lc.ContactPhones != null && lc.ContactPhones.Any(cp => !string.IsNullOrWhiteSpace(cp.Phone))).Select(lc => new LocationContactViewModel(lc)).OrderBy(lcvm => lcvm.OrderNumber));
            }
            else
            {
                // On failure the error is logged and the list stays empty, so IsContactsExists
                // will be false.
                _logger.LogError("Location contacts not loaded: errorCode - " + locationContactsResponse.ErrorCode + ", message - " + locationContactsResponse.Message);
            }
        }
        // The search string was reset above, so the visible list is the full unfiltered master
        // list.
        LocationContacts.AddRange(_allLocationContacts);
        OnPropertyChanged("IsContactsExists");
    }

    /// <summary>
    /// Toggles hold through the call service. If the service returns false, nothing is tracked or
    /// published and the UI stays as it was. On success it publishes the event that the Init
    /// handlers use to update IsInHold and the timer.
    /// </summary>
    public ICommand HoldCommand => new ErrorHandlingDelegateCommand(async () =>
    {
        if (IsInHold)
        {
            if (!await _callService.ResumeCallAsync())
            {
                return;
            }
            TrackEvent(AnalyticsEventType.UnHold);
            // An empty CallInfo is published because the handlers in this class ignore the
            // payload.
            _eventAggregator.GetEvent<CallResumed>().Publish(new Common.Models.CallInfo());
        }
        else
        {
            if (!await _callService.HoldCallAsync())
            {
                return;
            }
            TrackEvent(AnalyticsEventType.Hold);
            _eventAggregator.GetEvent<CallHolded>().Publish(new Common.Models.CallInfo());
        }
    });

    /// <summary>
    /// Records the start time and attaches the tick handler, which StopHoldTimer detaches. The
    /// timer is started on a thread-pool task, and ticks run off the UI thread.
    /// </summary>
    public void StartHoldTimer()
    {
        _startTime = DateTime.Now;
        _ticker.Elapsed += HoldTimerTick;
        Task.Run(() => { _ticker.Start(); }).LogExceptions();
    }

    /// <summary>
    /// Does nothing if the timer is not running. Otherwise it detaches the handler added by
    /// StartHoldTimer and stops ticking.
    /// </summary>
    public void StopHoldTimer()
    {
        if (!_ticker.Enabled)
        {
            return;
        }
        _ticker.Elapsed -= HoldTimerTick;
        _ticker.Stop();
    }

    private void HoldTimerTick(Object sender, EventArgs e)
    {
        // Whole elapsed seconds are split into minutes and seconds. For example, 125 s gives
        // 125/60 = 2 and 125%60 = 5, shown as "02:05". Past 99 minutes the minutes field simply
        // grows beyond two digits.
        int time = (int)(DateTime.Now - _startTime).TotalSeconds;
        HoldTimer = $"{time / 60:00}:{time % 60:00}";
    }

    /// <summary>
    /// Opening the transfer picker always lands on the location tab and records a Transfer
    /// analytics event without caller data.
    /// </summary>
    public ICommand OpenContactsCommand => new ErrorHandlingDelegateCommand(() =>
    {
        IsLocationsContactTabActive = true;
        IsContactsMenuOpen = true;
        _analyticsTracker.TrackEvent(AnalyticsEventType.Transfer, null);
    });

    public ICommand ClosePopupCommand => new ErrorHandlingDelegateCommand(() => { IsContactsMenuOpen = false; });

    /// <summary>
    /// Arguments that are not IContactPhoneNumberViewModel are ignored. The returned key is stored
    /// first so the later ColdTransferInitiateResult can be matched against it.
    /// </summary>
    public ICommand ColdTransferCommand => new DelegateCommand<object>(async (Phone) =>
    {
        if (Phone is IContactPhoneNumberViewModel)
        {
            _coldTransferConversationKey = await _callService.ColdTransferAsync((Phone as IContactPhoneNumberViewModel).Phone);
            SelectedContactPhone = Phone as IContactPhoneNumberViewModel;
            TrackCallTransferred(false);
        }
    });

    /// <summary>
    /// The analytics event depends on which picker is open. A consult picker records the Consult*
    /// variant, and anything else records the Transfer* variant. The same rule applies to the next
    /// two commands.
    /// </summary>
    public ICommand ActivateLocationContactsCommand => new ErrorHandlingDelegateCommand(() =>
    {
        IsLocationsContactTabActive = true;
        TrackEvent(IsWarmContactsMenuOpen ? AnalyticsEventType.ConsultContactOpen : AnalyticsEventType.TransferContactOpen);
    });

    public ICommand ActivateTeamsContactsCommand => new ErrorHandlingDelegateCommand(() =>
    {
        IsTeamsContactTabActive = true;
        TrackEvent(IsWarmContactsMenuOpen ? AnalyticsEventType.ConsultTeamsContactOpen : AnalyticsEventType.TransferTeamsContactOpen);
    });

    public ICommand ActivateDialpadCommand => new ErrorHandlingDelegateCommand(() =>
    {
        IsDialpadTabActive = true;
        TrackEvent(IsWarmContactsMenuOpen ? AnalyticsEventType.ConsultDialpadOpen : AnalyticsEventType.TransferDialpadOpen);
    });

    /// <summary>
    /// When no warm transfer is active, this opens the consult picker on the location tab. When one
    /// is active, it reopens the consult window instead. That path clears every tab flag, so
    /// TrackCallTransferred would record nothing until a tab is chosen again.
    /// </summary>
    public ICommand OpenWarmContactsCommand => new ErrorHandlingDelegateCommand(() =>
    {
        if (WarmState == WarmTransferState.None)
        {
            IsLocationsContactTabActive = true;
            IsWarmContactsMenuOpen = true;
            _analyticsTracker.TrackEvent(AnalyticsEventType.Consult, null);
        }
        else
        {
            IsLocationsContactTabActive = false;
            IsWarmContactsMenuOpen = false;
            IsWarmTransferWindowOpened = true;
        }
    });

    public ICommand CloseWarmPopupCommand => new ErrorHandlingDelegateCommand(() => { IsWarmContactsMenuOpen = false; });

    public ICommand CloseTransferPopupCommand => new ErrorHandlingDelegateCommand(() => { IsWarmTransferWindowOpened = false; });

    /// <summary>
    /// The phone is selected before the start call so that UpdateWarmControls can build its
    /// caption. On failure an error is shown and the state stays as before. On success the state
    /// moves to CallingToAgent and the transfer is tracked as warm.
    /// </summary>
    public ICommand WarmTransferCommand => new DelegateCommand<object>(async (Phone) =>
    {
        if (Phone is IContactPhoneNumberViewModel)
        {
            SelectedContactPhone = Phone as IContactPhoneNumberViewModel;
            if (SelectedContactPhone != null)
            {
                if (!await _callService.WarmTransferStartAsync(SelectedContactPhone.Phone))
                {
                    _notificationsService.Error("Unable to initialize warm transfer with " + SelectedContactPhone.Phone);
                    return;
                }

                SelectedWarmContact = SelectedContactPhone.Contact;
                WarmState = WarmTransferState.CallingToAgent;
                TrackCallTransferred(true);
            }
        }
    });

    /// <summary>
    /// Mirrors StartHoldTimer for the consult duration and also refreshes the window title binding.
    /// </summary>
    public void StartWarmTimer()
    {
        _startWarmTime = DateTime.Now;
        _tickerWarm.Elapsed += WarmTimerTick;
        Task.Run(() => { _tickerWarm.Start(); }).LogExceptions();
        OnPropertyChanged("WarmTransferWindowTitle");
    }

    /// <summary>
    /// Mirrors StopHoldTimer. It is also called from the None branch of UpdateWarmControls, so
    /// calling it again when already stopped is a no-op.
    /// </summary>
    public void StopWarmTimer()
    {
        if (!_tickerWarm.Enabled)
        {
            return;
        }
        _tickerWarm.Elapsed -= WarmTimerTick;
        _tickerWarm.Stop();
        OnPropertyChanged("WarmTransferWindowTitle");
    }

    private void WarmTimerTick(Object sender, EventArgs e)
    {
        int time = (int)(DateTime.Now - _startWarmTime).TotalSeconds;
        // Same mm:ss formatting as the hold timer. For example, 61 s gives "01:01".
        WarmTimer = $"{time / 60:00}:{time % 60:00}";
    }

    /// <summary>
    /// Cancels a ringing consult in two steps: eject the dialed number from the meeting, then
    /// cancel the warm transfer. The state returns to None only if both succeed.
    /// </summary>
    public ICommand CancelTransferingCommand => new ErrorHandlingDelegateCommand(async () =>
    {
        if (await _callService.EjectFromMeetingAsync(SelectedContactPhone.Phone))
        {
            if (await _callService.WarmTransferCancelAsync(SelectedContactPhone.Phone))
            {
                WarmState = WarmTransferState.None;
            }
        }
    });

    /// <summary>
    /// Chooses direction from the switch flag. This command does not change WarmState itself; the
    /// state, and the button title, change only when a WarmSwitchToCaller or WarmSwitchToAgent
    /// event arrives.
    /// </summary>
    public ICommand SwitchTransferCommand => new ErrorHandlingDelegateCommand(async () =>
    {
        if (IsWarmSwitchCallerEnabled)
        {
            await _callService.SwitchToCallerDuringWarmTransferAsync();
        }
        else
        {
            await _callService.SwitchToAgentDuringWarmTransferAsync();
        }
    });

    /// <summary>
    /// Drops the consulted contact. If the agent was talking to that contact, the call is first
    /// switched back to the caller before the warm transfer is cancelled. The state returns to None
    /// only when the cancel succeeds.
    /// </summary>
    public ICommand DisconnectTransferCommand => new ErrorHandlingDelegateCommand(async () =>
    {
        if (await _callService.EjectFromMeetingAsync(_contactPhone.Phone))
        {
            if (WarmState == WarmTransferState.ConsultInProgress)
            {
                await _callService.SwitchToCallerDuringWarmTransferAsync();
            }
            if (await _callService.WarmTransferCancelAsync(_contactPhone.Phone))
            {
                WarmState = WarmTransferState.None;
            }
        }
    });

    /// <summary>
    /// Hands the call over to the consulted party. The state is reset to None once the await
    /// completes, which closes the consult window and stops its timer.
    /// </summary>
    public ICommand FinalizeTransferCommand => new ErrorHandlingDelegateCommand(async () =>
    {
        await _callService.WarmTransferFinalizeAsync();
        WarmState = WarmTransferState.None;
    });

    /// <summary>
    /// Entry point for other code. It disconnects the consulted party only while the consult window
    /// is open, and otherwise does nothing.
    /// </summary>
    public void DisconnectTransferringAgent()
    {
        if (IsWarmTransferWindowOpened)
        {
            DisconnectTransferCommand.Execute(null);
        }
    }

    public ICommand DialpadPhoneNumberClick => new DelegateCommand<string>((string stringNumber) =>
    {
        // Digits stop being appended once the number reaches 100 characters.
        if (DialpadPhoneNumber.Length == 100)
        {
            return;
        }
        DialpadPhoneNumber += stringNumber;
    });

    /// <summary>
    /// Removes the last character, for example "123" becomes "12". An empty number is left as is.
    /// </summary>
    public ICommand DialpadPhoneNumberBackspaceDelete => new ErrorHandlingDelegateCommand(() =>
    {
        if (DialpadPhoneNumber.Length == 0)
        {
            return;
        }
        DialpadPhoneNumber = DialpadPhoneNumber.Remove(DialpadPhoneNumber.Length - 1);
    });

    /// <summary>
    /// An empty dialpad number does nothing. Otherwise the number becomes the selected phone, so
    /// notifications and the consult window can show it as the name.
    /// </summary>
    public ICommand DailpadPhoneNumberCallStart => new ErrorHandlingDelegateCommand(async () =>
    {
        if (_dialpadPhoneNumber.Length == 0)
        {
            return;
        }

        // An existing unknown-number entry is updated in place rather than replaced. Any other
        // selection is replaced with a new unknown entry built from the dialed number.
        if (SelectedContactPhone is UnknownContactPhoneNumberViewModel unknownPhone)
        {
            unknownPhone.Contact = new UnknownContactViewModel(_dialpadPhoneNumber);
            SelectedContactPhone.Name = _dialpadPhoneNumber;
            SelectedContactPhone.Type = "";
            SelectedContactPhone.Phone = _dialpadPhoneNumber;
        }
        else
        {
            SelectedContactPhone = new UnknownContactPhoneNumberViewModel() { Name = _dialpadPhoneNumber, Phone = _dialpadPhoneNumber, Contact = new UnknownContactViewModel(_dialpadPhoneNumber) };
        }

        // Whether the consult picker is open decides between a warm start and a cold transfer. On
        // the warm path, WarmState is not set here; it follows from the WarmInviteSent event.
        if (IsWarmContactsMenuOpen)
        {
            await _callService.WarmTransferStartAsync(_dialpadPhoneNumber);
            SelectedWarmContact = SelectedContactPhone.Contact;
        }
        else
        {
            _coldTransferConversationKey = await _callService.ColdTransferAsync(_dialpadPhoneNumber);
        }

        TrackEvent(AnalyticsEventType.TransferDialpadCall);
    });


    /// <summary>
    /// Only requests the contacts. The list is filled when ContactsLoaded is published and handled
    /// in Init.
    /// </summary>
    private async void LoadTeamsContacts()
    {
        await _callService.GetAllContactsAsync("", "Agent");
    }

    /// <summary>
    /// Same filtering rule as ContactSearchString, but null names and null phone numbers are
    /// skipped instead of being searched.
    /// </summary>
    private void FilterTeamsContacts()
    {
        if (!string.IsNullOrWhiteSpace(_teamsContactSearchString))
        {
            TeamsContacts.Clear();
            TeamsContacts.AddRange(_allTeamsContacts.Where(contact => (contact.Name != null && contact.Name.Contains(_teamsContactSearchString, StringComparison.InvariantCultureIgnoreCase)) || contact.Phones.Any(phone => phone.Phone != null && phone.Phone.Contains(_teamsContactSearchString, StringComparison.InvariantCultureIgnoreCase))));
        }
        else
        {
            TeamsContacts.Clear();
            TeamsContacts.AddRange(_allTeamsContacts);
        }
        OnPropertyChanged("IsTeamsContactsExists");
    }

    /// <summary>
    /// The event is chosen by the active tab and whether the transfer was warm. If no tab is
    /// active, nothing is tracked. The caller ID is null when there is no current call.
    /// </summary>
    private void TrackCallTransferred(bool isWarmTransfer)
    {
        var analyticsData = new AnalyticsData() { CallerId = _callService.CurrentCall?.CallerUri };
        AnalyticsEventType eventType = null;
        if (IsLocationsContactTabActive)
        {
            eventType = isWarmTransfer ? AnalyticsEventType.ConsultContactSelected : AnalyticsEventType.TransferContactSelected;
        }
        else if (IsTeamsContactTabActive)
        {
            eventType = isWarmTransfer ? AnalyticsEventType.ConsultTeamsContactSelected : AnalyticsEventType.TransferTeamsContactSelected;
        }
        else if (IsDialpadTabActive)
        {
            eventType = isWarmTransfer ? AnalyticsEventType.ConsultDialpadCall : AnalyticsEventType.TransferDialpadCall;
        }
        if (eventType != null)
        {
            _analyticsTracker.TrackEvent(eventType, analyticsData);
        }
    }

    /// <summary>
    /// Attaches the current call's caller URI, or null without a call, to every tracked event.
    /// </summary>
    private void TrackEvent(AnalyticsEventType eventType)
    {
        var analyticsData = new AnalyticsData() { CallerId = _callService.CurrentCall?.CallerUri };
        _analyticsTracker.TrackEvent(eventType, analyticsData);
    }

    /// <summary>
    /// Unsubscribes all twelve handlers registered in Init, whatever the value of disposing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        _eventAggregator.GetEvent<CallHolded>().Unsubscribe(_callHolded);
        _eventAggregator.GetEvent<CallResumed>().Unsubscribe(_callResumed);
        _eventAggregator.GetEvent<CallStartedEvent>().Unsubscribe(_callStarted);
        _eventAggregator.GetEvent<CallEndedEvent>().Unsubscribe(_callEnded);
        _eventAggregator.GetEvent<ColdTransferInitiateResult>().Unsubscribe(_coldTransferInitiated);
        _eventAggregator.GetEvent<WarmInviteSent>().Unsubscribe(_warmInviteSent);
        _eventAggregator.GetEvent<WarmInviteAccepted>().Unsubscribe(_warmInviteAccepted);
        _eventAggregator.GetEvent<WarmCancelled>().Unsubscribe(_warmCancelled);
        _eventAggregator.GetEvent<WarmInviteRejected>().Unsubscribe(_warmInviteRejected);
        _eventAggregator.GetEvent<WarmSwitchToCaller>().Unsubscribe(_warmSwitchToCaller);
        _eventAggregator.GetEvent<WarmSwitchToAgent>().Unsubscribe(_warmSwitchToAgent);
        _eventAggregator.GetEvent<ContactsLoaded>().Unsubscribe(_loadContactsResult);
    }

    public void Dispose()
    {
        Dispose(true);
    }
}
