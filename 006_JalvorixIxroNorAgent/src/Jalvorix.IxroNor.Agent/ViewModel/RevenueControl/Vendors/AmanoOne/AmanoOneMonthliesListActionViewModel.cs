/*
 * Backs a WPF screen that searches an AmanoOne lane for monthly pass holders, lists the matches in
 * a grid and can open one of them or change its in/out status. The apply command sends the entered
 * term and chosen category through ExecuteCommand and turns each result into an
 * AmanoOneMonthlyItem. That refills Items and shows or hides the grid. The details and reset
 * commands get their item from a clicked GridViewRow. A reset posts a ChangeStatus action carrying
 * the view model's IOStatus. After a successful reset, the screen returns from the details view to
 * the grid. The two views are toggled only through MonthlyDetails and IsGridVisible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Telerik.Windows.Controls.GridView;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne
{
    public class AmanoOneMonthliesListActionViewModel : BaseActionViewModel
    {
        /// <summary>
        /// Matches the first key in AvailableCategories, so the category picker starts on license
        /// plate.
        /// </summary>
        private const string DefaultCategory = "LicensePlate";

        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private readonly Lane _lane;
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;

        /// <summary>
        /// Edits to MonthlyId or Category turn validation on, so a fresh form shows no errors until
        /// the user types or picks something.
        /// </summary>
        private string _monthlyId;
        private string _category = DefaultCategory;
        private AmanoOneMonthlyItem _selectedItem;
        private AmanoOneMonthlyItem _monthlyDetails;

        public override string CommandDisplayName => "Monthly Pass";

        public string MonthlyId
        {
            get { return _monthlyId; }
            set
            {
                _monthlyId = value;
                IsValidationEnabled = true;

                OnPropertyChanged(nameof(MonthlyId));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public string Category
        {
            get { return _category; }
            set
            {
                _category = value;
                IsValidationEnabled = true;

                OnPropertyChanged(nameof(Category));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public List<AmanoOneMonthlyItem> Items { get; private set; } = new List<AmanoOneMonthlyItem>();

        public AmanoOneMonthlyItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Computed from MonthlyDetails, so the MonthlyDetails setter raises the change for this
        /// property as well.
        /// </summary>
        public bool IsDetailsMode => MonthlyDetails != null;

        public AmanoOneMonthlyItem MonthlyDetails
        {
            get { return _monthlyDetails; }
            set
            {
                _monthlyDetails = value;

                OnPropertyChanged(nameof(MonthlyDetails));
                OnPropertyChanged(nameof(IsDetailsMode));
            }
        }

        private bool _isGridVisible;
        public bool IsGridVisible
        {
            get { return _isGridVisible; }
            set
            {
                _isGridVisible = value;
                OnPropertyChanged(nameof(IsGridVisible));
            }
        }

        /// <summary>
        /// Each read builds a new array of the lowercase status strings offered in the status
        /// picker.
        /// </summary>
        public string[] AvailalbleIOStatuses => new[] { IOStatuses.IN, IOStatuses.OUT, IOStatuses.NEUTRAL };

        /// <summary>
        /// Starts at neutral and is sent as the Status parameter of every reset, whichever row is
        /// being reset.
        /// </summary>
        private string _ioStatus = IOStatuses.NEUTRAL;
        public string IOStatus
        {
            get { return _ioStatus; }
            set
            {
                _ioStatus = value;
                OnPropertyChanged(nameof(IOStatus));
            }
        }

        private string _errorText;
        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                // Null and the empty string both hide the error area, so clearing ErrorText also
                // hides it.
                ErrorVisible = !string.IsNullOrEmpty(_errorText);

                OnPropertyChanged(nameof(ErrorText));
            }
        }

        private bool _errorVisible = false;
        public bool ErrorVisible
        {
            get { return _errorVisible; }
            set
            {
                _errorVisible = value;
                OnPropertyChanged(nameof(ErrorVisible));
            }
        }

        /// <summary>
        /// Returns an empty string while validation is off or the field is valid. Example: a
        /// MonthlyId of "AB" (2 characters) gets the message, while "ABC" passes. Columns other
        /// than the two listed always pass.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (!IsValidationEnabled) return string.Empty;

                string result = string.Empty;
                switch (columnName)
                {
                    case nameof(MonthlyId):
                        if (string.IsNullOrEmpty(MonthlyId) || MonthlyId.Length < 3)
                            result = "Monthly pass should include at least 3 characters.";
                        break;
                    case nameof(Category):
                        if (string.IsNullOrEmpty(Category))
                            result = "Category should be selected.";
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// Holds the current message for both validated fields, with empty strings where nothing is
        /// wrong.
        /// </summary>
        public override string[] ValidateProps => new[] { this[nameof(MonthlyId)], this[nameof(Category)] };

        /// <summary>
        /// A new command is built on each read. ObservesProperty makes it re-check CanExecute
        /// whenever IsLoading or MonthlyId changes, so the button is disabled during a request or
        /// while the ID is empty. The 3-character rule is enforced only by the indexer's messages.
        /// </summary>
        public override ICommand ApplyCommand => ((DelegateCommand)ApplyCommandWithLoading(
            async () =>
            {
                await OnApplyCommand();
            },
            () => !IsLoading && !string.IsNullOrEmpty(MonthlyId), CommandDisplayName
            ))
            .ObservesProperty(() => IsLoading)
            .ObservesProperty(() => MonthlyId);

        /// <summary>
        /// Returns null. The commands here build their AmanoOne parameter objects themselves and
        /// hand them to ExecuteCommand directly.
        /// </summary>
        public override IRevenueControlCommandParams GetRevenueControlCommandParams()
        {
            return null;
        }

        public ICommand DetailsBackCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand(
                    () =>
                    {
                        OnDetailsBackCommand();
                    },
                    () =>
                    {
                        _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionDeviceDetailBack, new { Type = CommandDisplayName }, AnalyticsEventType.RevenueControlResetMonthlyExecuted);
                        return true;
                    });
            }
        }

        public ICommand ResetCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand(
                    async () =>
                    {
                        await OnResetCommand(MonthlyDetails);
                    },
                    () =>
                    {
                        // Resetting from the details view needs an opened item. ObservesProperty
                        // re-evaluates this check whenever MonthlyDetails changes.
                        return MonthlyDetails != null;
                    })
                .ObservesProperty(() => MonthlyDetails);
            }
        }

        public ICommand ButtonResetCommand
        {
            get
            {
                // The grid passes the clicked row as the parameter, and the GridViewRow overload
                // of OnResetCommand extracts the item from it.
                return new DelegateCommand<GridViewRow>(
                    async (p) =>
                        {
                            await OnResetCommand(p);
                        },
                    (p) =>
                    {
                        _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionResetPassBack, new { Type = CommandDisplayName, ID = MonthlyId }, AnalyticsEventType.RevenueControlResetMonthlyExecuted);
                        return true;
                    });
            }
        }

        public ICommand DetailsCommand
        {
            get
            {
                return new DelegateCommand<GridViewRow>(
                    (p) =>
                    {
                        OnDetailsClickCommand(p);
                    },
                    (p) =>
                    {
                        _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionDeviceStateDetail, new { Type = CommandDisplayName, ID = MonthlyId }, AnalyticsEventType.RevenueControlResetMonthlyExecuted);
                        return true;
                    });
            }
        }

        public ICommand AutofillCommand
        {
            get
            {
                // The grid binds the item directly, so no row lookup is needed here.
                return new DelegateCommand<AmanoOneMonthlyItem>(OnAutofillCommand);
            }
        }

        public class AmanoOneMonthlyItem
        {
            private readonly AmanoOneMonthliesListActionViewModel _parentModel;

            public AmanoOneMonthlyItem(AmanoOneSearchTicketResultItem searchItem, AmanoOneMonthliesListActionViewModel parentModel)
            {
                _parentModel = parentModel;

                SearchItem = searchItem;
                // Each field uses a null-conditional read, so a null search result yields an item
                // whose fields are all null.
                AccessHolderId = searchItem?.AccessHolderId;
                FirstName = searchItem?.FirstName;
                LastName = searchItem?.LastName;
                IOStatus = searchItem?.IOStatus;
                LastActivity = searchItem?.LastActivity;
                Mode = searchItem?.Mode;
                StartDate = searchItem?.StartDate;
                EndDate = searchItem?.EndDate;
                Company = searchItem?.Company;
                AccessGroupName = searchItem?.AccessGroupName;
                // Blank entries are dropped before joining. Example: phones "555", " " and "777"
                // become "555,777", and a missing list becomes an empty string.
                PhoneNumbers = string.Join(",", searchItem?.PhoneNumbers?.Select(phone => phone.Value).Where(phone => !string.IsNullOrWhiteSpace(phone)) ?? Array.Empty<string>());
                Emails = string.Join(",", searchItem?.Emails?.Select(email => email.Value).Where(email => !string.IsNullOrWhiteSpace(email)) ?? Array.Empty<string>());
                // Addresses are joined with ";" instead of "," and are not filtered for blanks.
                Addresses = string.Join(";", searchItem?.Addresses?.Select(address => address.AddressToString()) ?? Array.Empty<string>());
            }


            [Display(AutoGenerateField =false)]
            public AmanoOneSearchTicketResultItem SearchItem { get; private set; }

            public string AccessHolderId { get; private set; }
            public string FirstName { get; private set; }
            public string LastName { get; private set; }
            public string IOStatus { get; private set; }
            public string LastActivity { get; private set; }
            public string Mode { get; private set; }
            public DateTime? StartDate { get; private set; }
            public DateTime? EndDate { get; private set; }
            public string Company { get; private set; }
            public string AccessGroupName { get; private set; }
            public string PhoneNumbers { get; private set; }
            public string Emails { get; private set; }
            public string Addresses { get; private set; }

            /// <summary>
            /// Gives bound templates inside a row a way back to the owning view model.
            /// </summary>
            public AmanoOneMonthliesListActionViewModel ParentModel
            {
                get
                {
                    return _parentModel;
                }
            }

        }

        public static class IOStatuses
        {
            public const string IN = "in";
            public const string OUT = "out";
            public const string NEUTRAL = "neutral";
        }

        /// <summary>
        /// Each key is what is sent as the search category, and each value is the label shown to
        /// the user.
        /// </summary>
        public KeyValuePair<string, string>[] AvailableCategories { get; } = new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("LicensePlate", "License Plate"),
            new KeyValuePair<string, string>("Name", "Name"),
            new KeyValuePair<string, string>("ContractCredential", "Contract Credential"),
        };

        public AmanoOneMonthliesListActionViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, RevenueAnalyticsTracker analyticsTracker,IWpfNotificationsService wpfNotifications, Lane lane,IAutofillingDataPublisher autofillingDataPublisher , ILogger logger) : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _analyticsTracker = analyticsTracker;
            _autofillingDataPublisher = autofillingDataPublisher;
            _lane = lane;

            // Validation starts off and the details view starts closed, so the first screen shows
            // only the search form.
            IsValidationEnabled = false;
            MonthlyDetails = null;
          }

        private void OnAutofillCommand(AmanoOneMonthlyItem monthlyItem)
        {
            // A null item is ignored. Otherwise the item goes to the autofilling publisher with no
            // second argument.
            if(monthlyItem == null)
                return;
            _autofillingDataPublisher.PublishAmanoOneAutofilling(monthlyItem, null);
        }

        private async Task OnApplyCommand()
        {
            // Clears any earlier message before the request, so an old error doesn't stay on
            // screen during a new search.
            ErrorText = null;

            try
            {
                var response = await ExecuteCommand<ShowTicketInfoRequest, AmanoOneSearchTicketResponse>(
                    new AmanoOneTicketSearchCommandParams()
                    {
                        SearchTerm = MonthlyId,
                        DeviceID = _lane.FacilityLaneCode,
                        SearchCategory = Category?.Trim()
                    },
                    showSuccessNotification: false);

                // Items is only replaced when the response reports success. On failure the
                // previous list and grid visibility stay as they were, and only the error text
                // changes.
                if (response?.Success == true)
                    Items = response.Collection.Select(item => new AmanoOneMonthlyItem(item, this)).ToList();
                else
                {
                    ErrorText = "Unable to get search results.";
                    return;
                }

                // A successful search with no matches hides the grid and says so, while a
                // non-empty result shows the grid and clears the error.
                if (Items == null || Items.Count == 0)
                {
                    ErrorText = "There are no items to display.";
                    IsGridVisible = false;
                }
                else
                {
                    ErrorText = null;
                    IsGridVisible = true;
                }

            }
            finally
            {
                // Items has a private setter that raises nothing, so the change is announced here.
                // This also runs on the early return and when an exception escapes.
                OnPropertyChanged(nameof(Items));
            }
        }

        private void OnDetailsBackCommand()
        {
            // Closing the details view always brings the grid back, whatever its state before the
            // item was opened.
            MonthlyDetails = null;
            IsGridVisible = true;
        }

        private async Task OnResetCommand(AmanoOneMonthlyItem monthlyDetails)
        {
            // Stays false unless the server reports success with a non-empty response body, which
            // is the only case that returns to the grid.
            bool isSuccess = false;
            try
            {
                // IsLoading is set first, so ApplyCommand stays disabled while the status change
                // is in flight.
                IsLoading = true;

                // The status comes from the view model's selected IOStatus, not from the item. The
                // item only supplies its AccessHolderId.
                var parameters = new Dictionary<string, string>
                {
                    { "Status", _ioStatus },
                    { "AccessHolderID", monthlyDetails.AccessHolderId }

                };

                var response = await ExecuteCommand<ExecuteActionRequest, AmanoOneExecuteActionResponse>(
                    new AmanoOneExecuteActionCommandParams
                    {
                        DeviceID = _lane.FacilityLaneCode,
                        Command = AmanoOneCommand.ChangeStatus,
                        Parameters = parameters
                    },
                    true, CommandDisplayName);
                
                if(response != null && response.Success && !string.IsNullOrEmpty(response.ResponseContent))
                {
                    isSuccess = true;
                }
                
                // This runs after any response, successful or not, but is skipped if
                // ExecuteCommand throws.
                _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.MonthlyReset, new { Type = CommandDisplayName, Info = parameters }, AnalyticsEventType.RevenueControlResetMonthlyExecuted);
            }
            finally
            {
                // Runs through the application dispatcher, so IsLoading is cleared and the view
                // switched on the UI thread even when the awaited call resumes elsewhere.
                Application.Current.Dispatcher.Invoke(() => {
                    IsLoading = false;
                    if(isSuccess)
                        OnDetailsBackCommand();
                });
            }
        }

        private void OnDetailsClickCommand(GridViewRow gridViewRow)
        {
            // A null row or a row whose DataContext is not a monthly item leaves the view
            // unchanged.
            AmanoOneMonthlyItem monthlyItem = ((FrameworkElement)gridViewRow)?.DataContext as AmanoOneMonthlyItem;
            if (monthlyItem != null)
            {
                MonthlyDetails = monthlyItem;
                IsGridVisible = false;
            }
        }

        private async Task OnResetCommand(GridViewRow gridViewRow)
        {
            var monthlyItem = (gridViewRow as GridViewRow)?.DataContext as AmanoOneMonthlyItem;
            // Rows without an access holder ID or without a recorded status are skipped without
            // any request or message.
            if (monthlyItem?.AccessHolderId == null || monthlyItem.IOStatus == null) return;
            await OnResetCommand(monthlyItem);
        }
    }
}
