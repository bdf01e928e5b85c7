/*
 * Builds the WPF controls for call handling, each paired with a view model wired to the services
 * received through the constructor. Generic data fields go through CreateFieldControl, which picks
 * a builder from a table keyed by the field's lower-cased type name, binds a new control to the
 * view model's Value and places it in grid column 1. The other Create methods each build one kind
 * of panel (notes, browser, timer, history, vendor and revenue-control dashboards) by constructing
 * its view model, sometimes loading it, and wrapping it in the matching user control. Fields whose
 * names are listed as specific are never turned into generic controls.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using AutoMapper;
using CommandLine;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Prism.Events;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Enums;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.Behaviors;
using Jalvorix.IxroNor.Agent.View.Controls;
using Jalvorix.IxroNor.Agent.View.Controls.Inex;
using Jalvorix.IxroNor.Agent.View.Controls.Mitte;
using Jalvorix.IxroNor.Agent.View.Controls.Parkchirp;
using Jalvorix.IxroNor.Agent.View.Controls.ParkingBase;
using Jalvorix.IxroNor.Agent.View.Dialogs;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Inex;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Mitte;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Noodoe;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.Parkchirp;
using Jalvorix.IxroNor.Agent.ViewModel.Controls.ParkingBase;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;
using Jalvorix.IxroNor.Agent.ViewModel.UserControls;
using Jalvorix.IxroNor.CC4All.Helpers;
using Jalvorix.IxroNor.CC4All.Models.Extended;

namespace Jalvorix.IxroNor.Agent.View;

public class ControlFactory(
    IEventAggregator eventAggregator,
    ITimeProvider timeProvider,
    IRulesService rulesService,
    ICallHistoryGridSettingsService settingsService,
    ICallCenterHistoryGridSettingsService callCenterSettingsService,
    ICallService callService,
    IIncidentClient client,
    IWpfNotificationsService wpfNotifications,
    IMitteClient mitteClient,
    IParkchirpClient parkchirpClient,
    ILogger<ControlFactory> logger,
    ICc4AllExtendedService cc4AllExtendedService,
    ILogger<BrowserUserControl> bucLogger,
    ILocationService locationService,
    CallSessionHelper callSessionHelper,
    ILocationIncidentWindowStateProvider locationIncidentWindowStateProvider,
    IAutofillingDataPublisher autofillingDataPublisher,
    IInexClient inexClient,
    ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
    IIPParkingCommandService ipParkingCommandService,
    IRevenueControlClient revenueControlClient,
    IParkingBaseIntegrationClient parkingBaseIntegrationClient)
    : IControlFactory
{
    /// <summary>
    /// Field names recognised by IsSpecificField; CreateFieldControl returns null for any field
    /// carrying one of these names, whatever its FieldType.
    /// </summary>
    public class StaticFields
    {
        public const string Alert = "cAlert";
        public const string AudioVideoQuality = "cAudioVideoQuality";
        public const string Notes = "cNotes";
        public const string Support = "cSupport";
    }

    /// <summary>
    /// Tooltip text for each timer kind. CreateTimerWidget indexes this map directly, so a
    /// TimerKind missing from it throws KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<TimerKind, string> _timerKindString = new()
    {
        { TimerKind.OnQueue, "Queue duration for the current call" },
        { TimerKind.OnCall, "Current call duration" },
        { TimerKind.OnWrapup, "Wrap up duration" }
    };

    /// <summary>
    /// Checked with List.Contains, which compares strings ordinally, so "calert" would not match
    /// "cAlert".
    /// </summary>
    private List<string> _specificFields =
    [
        StaticFields.Alert,
        StaticFields.AudioVideoQuality,
        StaticFields.Notes,
        StaticFields.Support
    ];

    /// <summary>
    /// Builders keyed by lower-case type name; CreateFieldControl lower-cases FieldType before the
    /// lookup, so "Bool" and "BOOL" both reach the "bool" entry. Only the datetime builder uses the
    /// Lot argument. Each binding sets Source to the view model explicitly, so it does not depend
    /// on the control's DataContext.
    /// </summary>
    private readonly Dictionary<string, Func<Field, Lot, GenericFieldControl>> _controls = new()
    {
        {
            "bool", (f, _) =>
            {
                var viewModel = new BoolFieldControlViewModel(f);
                var control = new ToggleButton
                {
                    Style = Application.Current.FindResource("ToggleButtonSwitch") as Style
                };

                control.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Value") { Source = viewModel });
                Grid.SetColumn(control, 1);
                // A field without a TabIndex gets 0, so several such fields share the same tab
                // position.
                control.TabIndex = viewModel.Field.TabIndex ?? 0;
                control.HorizontalAlignment = HorizontalAlignment.Left;
                return new GenericFieldControl(control, viewModel);
            }
        },
        {
            "int", (f, _) =>
            {
                var viewModel = new IntFieldControlViewModel(f);
                var control = new RadNumericUpDown();

                control.SetBinding(RadRangeBase.ValueProperty, new Binding("Value") { Source = viewModel });
                Grid.SetColumn(control, 1);
                control.TabIndex = viewModel.Field.TabIndex ?? 0;
                
                return new GenericFieldControl(control, viewModel);
            }
        },
        {
            "decimal", (f, _) =>
            {
                var viewModel = new DecimalFieldControlViewModel(f);
                var control = new RadNumericUpDown
                {
                    ValueFormat = ValueFormat.Numeric,
                    NumberDecimalDigits = 2
                };

                control.SetBinding(RadRangeBase.ValueProperty, new Binding("Value") { Source = viewModel });
                Grid.SetColumn(control, 1);
                control.TabIndex = viewModel.Field.TabIndex ?? 0;

                // The behavior is attached after the binding exists, so it acts on a control
                // already tied to the view model.
                new NumericUpDownDefaultNullValueBehavior().Attach(control);

                return new GenericFieldControl(control, viewModel);
            }
        },
        {
            "string", (f, _) =>
            {
                var viewModel = new StringFieldControlViewModel(f);
                var control = new TextBox();

                // PropertyChanged pushes every keystroke to the view model; the lookup builder
                // below keeps TextBox's default LostFocus trigger, so its Value changes only when
                // focus leaves.
                control.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = viewModel, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                // A resource reference is resolved dynamically and follows later changes to the
                // resource, unlike the one-time FindResource in the bool builder.
                control.SetResourceReference(FrameworkElement.StyleProperty, "AutofillingTextBoxStyle");
                Grid.SetColumn(control, 1);
                control.TabIndex = viewModel.Field.TabIndex ?? 0;

                return new GenericFieldControl(control, viewModel);
            }
        },
        {
            "datetime", (f, lot) =>
            {
                // The lot goes to this view model only, for its date handling.
                var viewModel = new DateTimeFieldControlViewModel(f, lot);
                var control = new RadDateTimePicker();

                control.SetBinding(RadDateTimePicker.SelectedValueProperty, new Binding("Value") { Source = viewModel });
                new DateTimePickerDefaultNullValueBehavior().Attach(control);
                Grid.SetColumn(control, 1);
                control.TabIndex = viewModel.Field.TabIndex ?? 0;
                control.SetResourceReference(FrameworkElement.StyleProperty, "AutofillingDateTimePickerStyle");

                return new GenericFieldControl(control, viewModel);
            }
        },
        {
            "lookup", (f, _) =>
            {
                var viewModel = new StringFieldControlViewModel(f);
                var control = new TextBox();
                control.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = viewModel });
                Grid.SetColumn(control, 1);
                control.TabIndex = viewModel.Field.TabIndex ?? 0;

                return new GenericFieldControl(control, viewModel);
            }
        },
        {
            "dropdown", (f, _) =>
            {
                var viewModel = new StringFieldControlViewModel(f);
                var control = new ComboBox();

                // Items are plain strings, so the combo box shows a selection only when Value
                // equals one of the deserialized strings.
                control.SetBinding(Selector.SelectedItemProperty, new Binding("Value") { Source = viewModel });
                Grid.SetColumn(control, 1);
                control.TabIndex = viewModel.Field.TabIndex ?? 0;

                // Without Module the combo box gets no ItemsSource and offers no choices.
                if(viewModel.Field.Module == null)
                    return new GenericFieldControl(control, viewModel);

                // Module is JSON such as {"DropDownList":["A","B"]}, which yields two items.
                // System.Text.Json matches property names case-sensitively by default, so the key
                // must be spelled DropDownList.
                var dropdown = System.Text.Json.JsonSerializer.Deserialize<DropDown>(viewModel.Field.Module!);
                // A JSON null, or a missing DropDownList property, falls back to an empty list
                // rather than leaving ItemsSource null.
                var items = dropdown?.DropDownList ?? [];

                control.ItemsSource = items;
                return new GenericFieldControl(control, viewModel);
            }
        }
    };

    /// <summary>
    /// Returns null in three cases, checked in order: a specific field name, an empty or null
    /// FieldType, and a type with no builder. For example, FieldType "DateTime" is lower-cased to
    /// "datetime" and gets a RadDateTimePicker bound to a DateTimeFieldControlViewModel.
    /// </summary>
    public IFieldsControl? CreateFieldControl(Field field, Lot lot)
    {
        if (IsSpecificField(field))
            return null;

        if (string.IsNullOrEmpty(field.FieldType))
            return null;

        if (!_controls.TryGetValue(field.FieldType.ToLower(), out var control))
            return null;

        // TryGetValue succeeded, and every table entry is a non-null lambda, so the builder runs
        // here.
        return control?.Invoke(field, lot);
    }

    public IFieldsControl CreateNotesFieldControl(Field field, bool isVendAllowed, bool isNotify,
        bool isLiveCall, bool isVended, bool isVendTimeoutEnabled)
    {
        // The view model receives the event aggregator, logger and notification service from this
        // factory; the flags come from the caller.
        var viewModel = new NotesFieldControlViewModel(eventAggregator, logger, wpfNotifications)
        {
            IsAlertEnabled = isNotify,
            Vend = isVended,
            IsVendAllowed = isVendAllowed,
            IsVendTimeoutEnabled = isVendTimeoutEnabled,
            Field = field,
            IsCallEnded = !isLiveCall // This is opposite value of isLiveCall
        };

        // Notes stays at the view model's own default when the field has no value.
        if (field.Value != null)
            viewModel.Notes = field.Value.ToString();

        return new NotesFiledUserControl(viewModel);
    }

    public IFieldsControl CreatePowerAutomateSearchFieldControl(PowerAutomateIntegration powerAutomateIntegration)
    {
        var viewModel =
            new PowerAutomateSearchFieldControlViewModel(eventAggregator, powerAutomateIntegration, logger);

        return new PowerAutomateSearchFieldControl(viewModel);
    }

    public IBrowserUserControl CreateIssueRulesFieldControl(string rules)
    {
        var viewModel = new IssueRulesFieldControlViewModel()
        {
            Rules = rules
        };

        return new IssueRulesFieldUserControl(viewModel);
    }

    public IBrowserUserControl CreateBrowserUserControl(string url, string? username = null, string? password = null, bool useCompositionControl = false)
    {
        logger.LogInformation("Create a new browser user control with starting {Url}", url);

        BrowserUserControl control = null!;
        // Dispatcher.Invoke runs synchronously on the UI thread, so the control is created there
        // even when this method is called from another thread, and it is assigned before the
        // return below.
        Application.Current.Dispatcher.Invoke(() =>
        {
            control = new BrowserUserControl(callService, bucLogger, wpfNotifications, useCompositionControl)
            {
                DataContext = new BrowserUserControlViewModel()
                {
                    UserName = username,
                    Password = password,
                    Source = url
                }
            };
        });

        return control;
    }

    /// <summary>
    /// Builds a timer widget whose text, value and icon are bound to its own view model, then seeds
    /// that view model from the arguments.
    /// </summary>
    public TimerWidget CreateTimerWidget(TimerKind timerKind, int okSeconds = 20, int warningSeconds = 40,
        int? startTime = null, bool tick = true)
    {
        var control = new TimerWidget
        {
            TimerKind = timerKind
        };

        var viewModel = control.GetViewModel<TimerWidgetViewModel>();
        control.SetBinding(TimerWidget.TimerTextProperty, new Binding("ToolTip") { Source = viewModel });
        control.SetBinding(TimerWidget.TimerValueProperty, new Binding("Timer") { Source = viewModel });
        control.SetBinding(TimerWidget.TimerIconProperty, new Binding("Icon") { Source = viewModel });

        // Integer division splits seconds into minutes and seconds: 125 gives 2 and 5, shown as
        // "02:05". 6000 seconds gives "100:00", because the format pads but does not truncate.
        viewModel.Timer = startTime != null ? $"{startTime / 60:00}:{startTime % 60:00}" : "00:00";
        viewModel.OkSeconds = okSeconds;
        viewModel.WarningSeconds = warningSeconds;
        viewModel.ToolTip = _timerKindString[timerKind];
        viewModel.TimerKind = timerKind;
        // With tick false the widget shows the start value but is not started; the command
        // receives startTime, which may be null.
        if (tick)
            viewModel.StartTimerCommand.Execute(startTime);
        return control;
    }

    public HistoryUserControl CreateHistoryUserControl(Lot? lot = null)
    {
        // The view model gets a factory instead of a dialog, so it can create a fresh dialog each
        // time one is needed.
        Func<ConfigureHistoryDialog> configureHistoryDialogFactory = () => new ConfigureHistoryDialog();

        var viewModel = new IncidentHistoryViewModel(eventAggregator, client, wpfNotifications, timeProvider,
            configureHistoryDialogFactory, rulesService, settingsService);
        // A null lot is allowed by the signature and is passed on unchanged to Load.
        viewModel.Load(lot);

        return new HistoryUserControl(viewModel);
    }

    public CallCenterHistoryUserControl CreateCallCenterHistoryUserControl()
    {
        Func<ConfigureHistoryDialog> configureHistoryDialogFactory = () => new ConfigureHistoryDialog();

        // Unlike the incident history, this view model is loaded with no lot argument.
        var viewModel = new CallCenterHistoryViewModel(eventAggregator, timeProvider, configureHistoryDialogFactory,
            callCenterSettingsService, cc4AllExtendedService, locationService, callSessionHelper,
            locationIncidentWindowStateProvider, wpfNotifications);
        viewModel.Load();

        return new CallCenterHistoryUserControl(viewModel);
    }

    public OcraUserControl CreateOcraUserControl(Lot? lot = null)
    {
        var viewModel = new OcraUserControlViewModel(eventAggregator, timeProvider);
        viewModel.Load(lot);

        return new OcraUserControl(viewModel);
    }

    public MitteUserControl CreateMitteUserControl(Lot lot)
    {
        var viewModel = new MitteUserControlViewModel(eventAggregator, timeProvider, mitteClient, wpfNotifications,
            lot);

        return new MitteUserControl(viewModel);
    }

    public ParkchirpUserControl CreateParkchirpUserControl(Lot lot)
    {
        var viewModel = new ParkchirpUserControlViewModel(timeProvider, parkchirpClient, wpfNotifications,
            lot, autofillingDataPublisher);

        return new ParkchirpUserControl(viewModel);
    }

    public InexUserControl CreateInexUserControl(Lot lot, Lane lane)
    {
        // Same dependencies as the Inex view model built in CreateDashboardUserControl; only the
        // final flag differs, false here and true there.
        var viewModel = new InexUserControlViewModel(timeProvider, inexClient, wpfNotifications, lot,
            lane, autofillingDataPublisher, callCenterTimeOffsetProvider, eventAggregator, false);

        return new InexUserControl(viewModel);
    }

    public VoiceBotTranscriptUserControl CreateVoiceBotUserControl(VoiceBotCallInfo voiceBotEvent)
    {
        var viewModel = new VoiceBotTranscriptUserControlViewModel();
        viewModel.Load(voiceBotEvent);
        return new VoiceBotTranscriptUserControl(viewModel);
    }

    public NoodoeUserControl CreateNoodoeUserControl(Lot lot, INoodoeClient noodoeClient, Site noodoeSite)
    {
        // The Noodoe client and site are supplied by the caller, not taken from the factory's
        // constructor.
        var viewModel = new NoodoeUserControlViewModel(eventAggregator, timeProvider, noodoeClient, noodoeSite);

        return new NoodoeUserControl(viewModel);
    }

    public IPParkingUserControl CreateIPParkingUserControl(Lot lot, Lane lane, IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings)
    {
        // Settings, lot and lane come from the caller; the command service, time offset,
        // autofilling publisher, notifications and events come from this factory.
        var viewModel = new IPParkingUserControlViewModel(revenueControlSettings, lot, lane, callCenterTimeOffsetProvider, ipParkingCommandService, autofillingDataPublisher, wpfNotifications, eventAggregator);

        return new IPParkingUserControl(viewModel);
    }

    public DashboardUserControl CreateDashboardUserControl(Lot lot, Lane lane, RevenueControlSettings revenueControlSettings)
    {
        // The Inex view model is built with isDashboard true and handed to the dashboard view
        // model, which wraps it.
        var inexViewModel = new InexUserControlViewModel(
            timeProvider,
            inexClient,
            wpfNotifications,
            lot,
            lane,
            autofillingDataPublisher,
            callCenterTimeOffsetProvider,
            eventAggregator,
            isDashboard: true
        );

        var viewModel = new DashboardUserControlViewModel(revenueControlSettings, lot, lane, callCenterTimeOffsetProvider, ipParkingCommandService, autofillingDataPublisher, wpfNotifications, eventAggregator, inexViewModel);

        return new DashboardUserControl(viewModel);
    }

    public ParkingBaseDashboardUserControl CreateParkingBaseDashboardUserControl(Lot lot, Lane lane)
    {
        // CallId takes the current call's conversation key, or null when there is no current call.
        var revenueControlSettings = new RevenueControlSettings()
        {
            LotId = lot.Id,
            LaneId = lane.Id,
            CallId = callService?.CurrentCall?.ConversationKey
        };

        // Thrown after the settings are built but before any view model exists, so nothing is
        // created for a lot without a manufacturer.
        if (lot.RevenueControlManufacturer == null)
        {
            throw new Exception($"Revenue control manufacturer not found for the lot '{lot.Number}'.");
        }

        var viewModel = new ParkingBaseDashboardViewModel(
            logger,
            revenueControlClient,
            revenueControlSettings,
            wpfNotifications,
            timeProvider,
            callCenterTimeOffsetProvider,
            lot,
            autofillingDataPublisher);

        return new ParkingBaseDashboardUserControl(viewModel);

    }

    public ParkingBaseDashboardUserControl CreateParkingBaseIntegrationDashboardUserControl(Lot lot)
    {
        // Shares the control type with the revenue-control dashboard but uses the integration
        // client and view model, and needs no lane or settings.
        var viewModel = new ParkingBaseIntegrationDashboardViewModel(
            logger,
            parkingBaseIntegrationClient,
            wpfNotifications,
            timeProvider,
            callCenterTimeOffsetProvider,
            lot,
            autofillingDataPublisher);

        return new ParkingBaseDashboardUserControl(viewModel);
    }

    private bool IsSpecificField(Field field)
    {
        // A field with a null name is never treated as specific.
        return field.FieldName != null && _specificFields.Contains(field.FieldName);
    }

    /// <summary>
    /// Shape of the JSON in Field.Module, read only by the dropdown builder.
    /// </summary>
    private class DropDown
    {
        public List<string> DropDownList { get; set; }
    }
}
