/*
 * Searches a lot's monthly parkers by account number, phone, email or plate, and lets the user
 * open one, reset it or send it to autofill. A search validates the four filters, sends a
 * GetMonthlyParkers command and deserializes the JSON list. It then shifts each parker's park
 * times through ParkingBaseTimesConverterHelper and shows the grid. Picking a row copies that
 * parker into MonthlyDetails, which switches the view to details mode and hides the grid. A
 * successful ResetToNeutral request, or the back command, clears MonthlyDetails and shows the grid
 * again. Items, MonthlyDetails, IsGridVisible, Width and ErrorText are the shared state these
 * steps read and write.
 */
using Microsoft.Extensions.Logging;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Converters;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase.Actions
{
    internal class ParkingBaseMonthliesListActionViewModel : BaseActionViewModel
    {
        public override string CommandDisplayName => "Monthly Pass";
        /// <summary>
        /// Hosting control, assigned from outside; nothing in this class reads it.
        /// </summary>
        public Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign.RevenueControl UserControl { get; set; }
        /// <summary>
        /// Rows of the current search. Only this class replaces the list, and each replacement
        /// raises a change notification so the grid rebinds.
        /// </summary>
        public List<ParkingBaseMonthlyParker> Items
        {
            get => _items;
            private set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;
        private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
        private readonly Lot _lot;

        private string _accountNumber;
        public string AccountNumber
        {
            get => _accountNumber;
            // Every filter setter also raises HasErrors, so validation shown in the view is
            // re-evaluated on each keystroke.
            set
            {
                _accountNumber = value;
                OnPropertyChanged(nameof(AccountNumber));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        private string _phone;
        public string Phone
        {
            get => _phone;
            set
            {
                _phone = value;
                OnPropertyChanged(nameof(Phone));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        private string _email;
        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        private string _licensePlate;
        public string LicensePlate
        {
            get => _licensePlate;
            set
            {
                _licensePlate = value;
                OnPropertyChanged(nameof(LicensePlate));
                OnPropertyChanged(nameof(HasErrors));
            }
        }
        /// <summary>
        /// Details mode is on exactly when a parker has been copied into MonthlyDetails.
        /// </summary>
        public bool IsDetailsMode => _monthlyDetails != null;

        /// <summary>
        /// Reads Parks without a null check. For parkers from a search this works, because
        /// AdjustTimes always replaces a null Parks with an empty list.
        /// </summary>
        public bool HasParks => _monthlyDetails?.Parks.Any() == true;

        private ParkingBaseMonthlyParker _monthlyDetails;
        public ParkingBaseMonthlyParker MonthlyDetails
        {
            get => _monthlyDetails;
            // Switching details on or off also resizes the view. Details with parks give 800 and
            // details without parks give 600. With no details, a non-empty list gives 1200 and an
            // empty one gives 350.
            set
            {
                _monthlyDetails = value;
                OnPropertyChanged(nameof(MonthlyDetails));
                OnPropertyChanged(nameof(IsDetailsMode));
                OnPropertyChanged(nameof(HasParks));
                Width = IsDetailsMode ? (HasParks ? 800 : 600) : (_items != null && _items.Count > 0 ? 1200 : 350);
            }
        }

        private bool _isGridVisible;
        public bool IsGridVisible
        {
            get => _isGridVisible;
            set
            {
                _isGridVisible = value;
                OnPropertyChanged(nameof(IsGridVisible));
            }
        }

        private string _errorText;
        public string ErrorText
        {
            get => _errorText;
            set
            {
                _errorText = value;
                // ErrorVisible is derived here, so a null or empty message hides the error area.
                ErrorVisible = !string.IsNullOrEmpty(_errorText);
                OnPropertyChanged(nameof(ErrorText));
            }
        }

        private bool _errorVisible;
        public bool ErrorVisible
        {
            get => _errorVisible;
            set
            {
                _errorVisible = value;
                OnPropertyChanged(nameof(ErrorVisible));
            }
        }

        /// <summary>
        /// Collects the indexer's message for each of the four filters; an empty entry means that
        /// filter passed.
        /// </summary>
        public override string[] ValidateProps => new string[] {
            this[nameof(AccountNumber)],
            this[nameof(Phone)],
            this[nameof(Email)],
            this[nameof(LicensePlate)]
        };


        private List<ParkingBaseMonthlyParker> _items = new List<ParkingBaseMonthlyParker>();
        /// <summary>
        /// Per-field messages take priority and are joined with commas, for example "bad phone,bad
        /// email". Only when every field passes does the rule that at least one filter be non-empty
        /// apply.
        /// </summary>
        protected override string GetErrors()
        {
            if (ValidateProps.Any(vp => !string.IsNullOrEmpty(vp)))
            {
                return string.Join(',', ValidateProps.Where(s => (!string.IsNullOrEmpty(s))));
            }

            if (string.IsNullOrEmpty(AccountNumber) && string.IsNullOrEmpty(Phone) && string.IsNullOrEmpty(Email) && string.IsNullOrEmpty(LicensePlate))
            {
                return "At least one parameter should be filled";
            }

            return string.Empty;
        }

        /// <summary>
        /// A new command is built on every read. Validation runs first, and any message stops the
        /// search before a request is sent. ObservesProperty re-evaluates can-execute when
        /// IsLoading changes, so the button is disabled while a request runs.
        /// </summary>
        public override ICommand ApplyCommand => (ApplyCommandWithLoading(async () =>
        {
            ErrorText = GetErrors();
            if (!string.IsNullOrEmpty(ErrorText))
            {
                return;
            }
            await OnApplyCommand();
        }, () => !IsLoading, CommandDisplayName) as ErrorHandlingDelegateCommand)
        .ObservesProperty(() => IsLoading);

        /// <summary>
        /// Each request in this class passes its own ParkingBaseExecuteActionCommandParams to
        /// ExecuteCommand instead of using this hook.
        /// </summary>
        public override IRevenueControlCommandParams GetRevenueControlCommandParams()
        {
            return null;
        }

        /// <summary>
        /// The can-execute predicate records an analytics event each time it is evaluated and
        /// always allows execution.
        /// </summary>
        public ICommand DetailsBackCommand => new ErrorHandlingDelegateCommand(
                OnDetailsBackCommand,

                //we use controversial behaviour as in vend gate
                () =>
                {
                    _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionDeviceDetailBack, new { CommandDisplayName }, AnalyticsEventType.RevenueControlResetMonthlyExecuted);
                    return true;
                });

        /// <summary>
        /// Starts at 350, the width of the empty list view.
        /// </summary>
        private int _width = 350;
        public int Width
        {
            get => _width;
            set
            {
                _width = value;
                OnPropertyChanged(nameof(Width));
            }
        }

        /// <summary>
        /// Resets the parker shown in details. Observing MonthlyDetails enables the command only
        /// while a parker is open.
        /// </summary>
        public ICommand ResetCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand(
                    async () => await OnResetCommand(MonthlyDetails),
                    () => MonthlyDetails != null).ObservesProperty(() => MonthlyDetails);
            }
        }

        public ParkingBaseMonthliesListActionViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings,
            RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, ILogger logger, IAutofillingDataPublisher autofillingDataPublisher,
            ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider, Lot lot)
            : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger) {
            _analyticsTracker = analyticsTracker;
            _autofillingDataPublisher = autofillingDataPublisher;
            _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
            _lot = lot;

            // Going through the setter rather than the field runs the width rule once; with Items
            // empty, Width stays 350.
            MonthlyDetails = null;
        }

        /// <summary>
        /// Sends a request to search for Monthly Parkers by the entered parameters
        /// and fills the results list
        /// </summary>
        private async Task OnApplyCommand() {
            // Clears the previous error, details and rows before the request, so stale results are
            // not shown while it runs.
            ErrorText = null;
            MonthlyDetails = null;
            Items = new List<ParkingBaseMonthlyParker>();

            var responce = await ExecuteCommand<ExecuteActionRequest, ParkingBaseExecuteActionResponse>(
                new ParkingBaseExecuteActionCommandParams
                {
                    Command = ParkingBaseCommand.GetMonthlyParkers,
                    Parameters = new Dictionary<string, string>
                    {
                    {"Email", Email??"" },
                    {"LicensePlate", LicensePlate??"" },
                    {"Phone", Phone??"" },
                    {"AccountNumber", AccountNumber??"" }
                    }
                }, false);

            // A failed call or an empty body sets the error and returns early. In that case grid
            // visibility and analytics are left untouched.
            if (responce?.Success == true && !string.IsNullOrEmpty(responce.ResponseContent))
            {
                try
                {
                    // A JSON literal null deserializes to null and is replaced by an empty list.
                    var items = JsonSerializer.Deserialize<List<ParkingBaseMonthlyParker>>(responce.ResponseContent, ParkingBaseParksConverter.JsonDefaultOptions) ?? new List<ParkingBaseMonthlyParker>();

                    // AdjustTimes changes each parker in place and returns it, so the list holds
                    // the same objects with their park times shifted.
                    Items = items.Select(mp => ParkingBaseTimesConverterHelper.AdjustTimes(mp, _callCenterTimeOffsetProvider, _lot.TimeZone)).ToList();
                }
                catch (JsonException ex)
                {
                    ErrorText = $"Error parsing response data: {ex.Message}";
                    Items = new List<ParkingBaseMonthlyParker>();
                }
            }
            else
            {
                ErrorText = "Unable to get search results.";
                return;
            }

            // Recomputed here because the MonthlyDetails setter ran before the new Items were in
            // place. Details mode is off at this point, so three results give 1200 and none give
            // 350.
            OnPropertyChanged(nameof(HasParks));
            Width = IsDetailsMode ? (HasParks ? 1000 : 600) : (_items != null && _items.Count > 0 ? 1200 : 350);

            if (Items == null || Items.Count == 0)
            {
                ErrorText = "There are no items to display.";
                IsGridVisible = false;
            }
            else
            {
                IsGridVisible = true;
            }
            // Recorded only after a successful response, together with the filters used.
            _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.MonthlyReset, new { CommandDisplayName, AccountNumber, Phone, Email, LicensePlate },
                AnalyticsEventType.RevenueControlResetMonthlyExecuted);
        }
        /// <summary>
        /// As with the back command, can-execute logs an analytics event on every evaluation and
        /// always returns true.
        /// </summary>
        public ICommand DetailsCommand => new DelegateCommand<GridViewRow>(
            OnDetailsClickCommand,
            //we use controversial behaviour as in vend gate
            (p) =>
                    {
                        _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionDeviceStateDetail,
                    new { CommandDisplayName, AccountNumber, Phone, Email, LicensePlate }, AnalyticsEventType.RevenueControlResetMonthlyExecuted);
                        return true;
                    });

        private void OnDetailsClickCommand(GridViewRow gridViewRow)
        {
            // Rows whose data is not a parker, or a parker without an AccountId, are ignored.
            var item = gridViewRow.DataContext as ParkingBaseMonthlyParker;
            if (item?.AccountId != null)
            {
                LoadMonthlyDetails(item.AccountId);
            }
        }

        private void LoadMonthlyDetails(string accountId)
        {
            try
            {
                IsLoading = true;
                MonthlyDetails = null;

                // Looks the parker up in Items by AccountId; if two rows share an id, the first
                // one wins.
                var monthlyParker = Items.FirstOrDefault(item => item.AccountId == accountId);

                if (monthlyParker != null)
                {
                    // Builds a new instance so details mode gets its own object. Parks is assigned
                    // by reference, so both objects hold the same list. Setting MonthlyDetails
                    // resizes the view to 800 or 600.
                    MonthlyDetails = new ParkingBaseMonthlyParker()
                    {
                        AccountId = monthlyParker.AccountId,
                        PermitId = monthlyParker.PermitId,
                        VehicleId = monthlyParker.VehicleId,
                        AccountNumber = monthlyParker.AccountNumber,
                        PermitNumber = monthlyParker.PermitNumber,
                        Name = monthlyParker.Name,
                        Status = monthlyParker.Status,
                        Email = monthlyParker.Email,
                        Phone = monthlyParker.Phone,
                        Plate = monthlyParker.Plate,
                        Parks = monthlyParker.Parks,
                        Color = monthlyParker.Color,
                        Make = monthlyParker.Make,
                        Model = monthlyParker.Model,
                        State = monthlyParker.State,
                    };
                }

            }
            finally
            {
                // Runs even when no parker matched, so the grid is hidden in both cases.
                IsLoading = false;
                IsGridVisible = false;
            }
        }



        private void OnDetailsBackCommand()
        {
            // Leaving details mode recomputes Width from the current Items, and showing the grid
            // returns the view to the list.
            MonthlyDetails = null;
            IsGridVisible = true;
        }

        /// <summary>
        /// Resets a specified Monthly Parker
        /// </summary>
        private async Task OnResetCommand(ParkingBaseMonthlyParker monthlyDetails)
        {
            // Starts false, so an exception or an unsuccessful response leaves the user in details
            // mode.
            var isSuccess = false;
            try
            {
                IsLoading = true;

                var responce = await ExecuteCommand<ExecuteActionRequest, RevenueExecuteActionResponse>(
                    new ParkingBaseExecuteActionCommandParams
                    {
                        Command = ParkingBaseCommand.ResetToNeutral,
                        Parameters = new Dictionary<string, string>
                    {
                        {"AccountId", monthlyDetails.AccountId },
                        {"Plate", monthlyDetails.Plate },
                        {"PermitId", monthlyDetails.PermitId.ToString() }
                    }
                    }, true);
                // A null response counts as failure.
                isSuccess = responce?.Success ?? false;
            }
            finally
            {
                IsLoading = false;

                // Returns to the list only on success. Items are not re-queried, so the rows keep
                // the data from the last search.
                if (isSuccess)
                {
                    OnDetailsBackCommand();
                }
            }
        }

        /// <summary>
        /// Resets a specified Monthly Parker
        /// </summary>
        private async Task OnResetCommand(GridViewRow gridViewRow)
        {
            // Grid-row variant: a null row, or one not bound to a parker, exits before IsLoading
            // is touched.
            var item = (gridViewRow)?.DataContext as ParkingBaseMonthlyParker;
            if (item == null)
            {
                return;
            }

            // Copies the three request values out of the row's parker before any await.
            var accountId = item.AccountId;
            var plate = item.Plate;
            var permitId = item.PermitId;

            var isSuccess = false;
            try
            {
                IsLoading = true;

                var responce = await ExecuteCommand<ExecuteActionRequest, RevenueExecuteActionResponse>(
                    new ParkingBaseExecuteActionCommandParams
                    {
                        Command = ParkingBaseCommand.ResetToNeutral,
                        Parameters = new Dictionary<string, string>
                        {
                            {"AccountId", accountId },
                            {"Plate", plate },
                            {"PermitId", permitId.ToString() }
                        }
                    }, true);
                isSuccess = responce?.Success ?? false;
            }
            finally
            {
                IsLoading = false;

                if (isSuccess)
                {
                    // In grid mode MonthlyDetails is already null, so this mainly ensures the grid
                    // is visible.
                    OnDetailsBackCommand();
                }
            }
        }

        /// <summary>
        /// Passes the parker as the publisher's second argument, with every other slot null; a null
        /// parker publishes nothing.
        /// </summary>
        public ICommand AutofillCommand => new DelegateCommand<ParkingBaseMonthlyParker>(OnAutofillCommand);
        private void OnAutofillCommand(ParkingBaseMonthlyParker account) {
            if (account == null) return;
            _autofillingDataPublisher.PublishParkingBaseAutofilling(null, account, null, null, null);
        }

        /// <summary>
        /// Same as the parker autofill, but the ticket goes in the fourth slot.
        /// </summary>
        public ICommand AutofillFromParkingEventCommand => new DelegateCommand<ParkingBaseTicket>(OnAutofillFromParkingEventCommand);
        private void OnAutofillFromParkingEventCommand(ParkingBaseTicket parkingEvent)
        {
            if (parkingEvent == null) return;

            _autofillingDataPublisher.PublishParkingBaseAutofilling(null, null, null, parkingEvent, null);
        }
        /// <summary>
        /// Per-row reset. Can-execute logs an analytics event on every evaluation and always allows
        /// the reset.
        /// </summary>
        public ICommand ButtonResetCommand => new DelegateCommand<GridViewRow>(
            async (p) => { await OnResetCommand(p); },
            (p) =>
            {
                _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionResetPassBack,
            new { CommandDisplayName }, AnalyticsEventType.RevenueControlResetMonthlyExecuted);
                return true;
            });
    }
}
