/*
 * Backs a two-step FlashParcs ticket-validation form. In search mode the operator enters a ticket
 * number or partial card, phone and name details, and SearchTicketCommand queries the
 * revenue-control client. It shifts the returned entry and exit times with
 * FlashTimesConverterHelper and lists the tickets as FlashParcsTicketWrapper items. When tickets
 * are found and a discount price list loads, the form switches to validation mode, where the
 * operator picks a ticket and a discount and ApplyCommand sends a ValidateTicketRequest.
 * IsSearchEnter and IsValidationEnter choose which field rules the indexer applies, and
 * NewValidationCommand returns the form to search mode.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using static Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs.FlashParcsValidateTicketViewModel;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs
{
    class FlashParcsValidateTicketViewModel : BaseActionViewModel
    {
        private readonly RevenueAnalyticsTracker _analyticsTracker;
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;
        private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
        /// <summary>
        /// Only its TimeZone is read, and only when it is passed to the time adjustment during a
        /// search; a null lot gives a null zone.
        /// </summary>
        private readonly Lot _lot;

        private string _ticketNumber;
        private string _cardLastFourDigits;
        private string _mobileLastFourDigits;
        private string _mobileFirstSixDigits;
        private string _lastName;
        private string _firstName;
        /// <summary>
        /// The form opens in search mode; IsValidationEnter starts false.
        /// </summary>
        private bool _isSearchEnter = true;
        private bool _isValidationEnter;
        private List<FlashParcsTicketWrapper> _tickets;
        private List<ValidationDiscount> _availableValidationDiscounts;
        private string _selectedValidationId;
        private FlashParcsTicketWrapper _selectedValidationTicket;
        private bool _isTicketsNotFoundVisible;

        public FlashParcsValidateTicketViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings,
            RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, ILogger logger,
            IAutofillingDataPublisher autofillingDataPublisher,
            ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider,
            Lot lot)
            : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
            _analyticsTracker = analyticsTracker;
            _autofillingDataPublisher = autofillingDataPublisher;
            _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
            _lot = lot;
        }

        public string TicketNumber
        {
            get => _ticketNumber;
            set
            {
                _ticketNumber = value;
                OnPropertyChanged(nameof(TicketNumber));
                // Raising HasErrors as well lets anything bound to it refresh after each edit; the
                // other checked inputs follow the same pairing.
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public string CardLastFourDigits
        {
            get => _cardLastFourDigits;
            set
            {
                _cardLastFourDigits = value;
                OnPropertyChanged(nameof(CardLastFourDigits));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public string MobileLastFourDigits
        {
            get => _mobileLastFourDigits;
            set
            {
                _mobileLastFourDigits = value;
                OnPropertyChanged(nameof(MobileLastFourDigits));
                OnPropertyChanged(nameof(HasErrors));
            }
        }
        public string MobileFirstSixDigits
        {
            get => _mobileFirstSixDigits;
            set
            {
                _mobileFirstSixDigits = value;
                OnPropertyChanged(nameof(MobileFirstSixDigits));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        /// <summary>
        /// Names have no rule in the indexer, so unlike the digit fields their setters do not raise
        /// HasErrors.
        /// </summary>
        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                OnPropertyChanged(nameof(LastName));
            }
        }
        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                OnPropertyChanged(nameof(FirstName));
            }
        }

        public bool IsSearchEnter
        {
            get => _isSearchEnter;
            set
            {
                _isSearchEnter = value;
                OnPropertyChanged(nameof(IsSearchEnter));
            }
        }

        public bool IsValidationEnter
        {
            get => _isValidationEnter;
            set
            {
                _isValidationEnter = value;
                OnPropertyChanged();
            }
        }

        public List<FlashParcsTicketWrapper> Tickets
        {
            get => _tickets;
            set
            {
                _tickets = value;
                OnPropertyChanged();
            }
        }

        public List<ValidationDiscount> AvailableValidationDiscounts
        {
            get => _availableValidationDiscounts;
            set
            {
                _availableValidationDiscounts = value;
                OnPropertyChanged();
            }
        }

        public string SelectedValidationId
        {
            get => _selectedValidationId;
            set
            {
                _selectedValidationId = value;
                // Any assignment turns validation back on, including the null written during a
                // reset, so code that wants it off must turn it off after setting this.
                IsValidationEnabled = true;
                OnPropertyChanged(nameof(SelectedValidationId));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public FlashParcsTicketWrapper SelectedValidationTicket
        {
            get => _selectedValidationTicket;
            set
            {
                _selectedValidationTicket = value;
                IsValidationEnabled = true;
                OnPropertyChanged(nameof(SelectedValidationTicket));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public bool IsTicketsNotFoundVisible
        {
            get => _isTicketsNotFoundVisible;
            set
            {
                _isTicketsNotFoundVisible = value;
                OnPropertyChanged(nameof(IsTicketsNotFoundVisible));
            }
        }

        /// <summary>
        /// Returns the error text for one property, or an empty string when there is no error;
        /// while IsValidationEnabled is false every property passes. Empty search fields also pass,
        /// so any subset of criteria can be left blank.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (!IsValidationEnabled)
                {
                    return string.Empty;
                }
                var result = string.Empty;
                if (IsSearchEnter)
                {
                    switch (columnName)
                    {
                        case nameof(TicketNumber):
                            // char.IsDigit also accepts non-ASCII Unicode digits, not only 0 to 9.
                            if (!string.IsNullOrEmpty(TicketNumber) && !TicketNumber.All(char.IsDigit))
                            {
                                result = "Ticket should be numeric value.";
                            }
                            break;
                        case nameof(MobileFirstSixDigits):
                            // For example "12345" fails for being short, "1234567" passes because
                            // extra digits are allowed, and "12a456" fails on the letter.
                            if (!string.IsNullOrEmpty(MobileFirstSixDigits) && !(MobileFirstSixDigits.All(char.IsDigit) && MobileFirstSixDigits.Length >= 6))
                            {
                                result = "Should be entered a minimum 6 digits.";
                            }
                            break;
                        case nameof(MobileLastFourDigits):
                            if (!string.IsNullOrEmpty(MobileLastFourDigits) && !(MobileLastFourDigits.All(char.IsDigit) && MobileLastFourDigits.Length >= 4))
                            {
                                result = "Should be entered a minimum 4 digits.";
                            }
                            break;
                        case nameof(CardLastFourDigits):
                            // Same rule as MobileLastFourDigits: empty passes, otherwise at least
                            // four characters and all of them digits.
                            if (!string.IsNullOrEmpty(CardLastFourDigits))
                            {
                                if (!(CardLastFourDigits.All(char.IsDigit) && CardLastFourDigits.Length >= 4))
                                {
                                    result = "Should be entered a minimum 4 digits.";
                                }
                            }
                            break;
                    }
                }

                // Runs after the search block, but the two blocks check different property names,
                // so neither overwrites the other's result.
                if (IsValidationEnter)
                {
                    switch (columnName)
                    {
                        case nameof(SelectedValidationId):
                            if (string.IsNullOrEmpty(SelectedValidationId))
                            {
                                result = "Validation discount should be selected.";
                            }
                            break;
                        case nameof(SelectedValidationTicket):
                            if (SelectedValidationTicket == null)
                            {
                                result = "Validation ticket should be selected.";
                            }
                            break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Collects the indexer result for all six checked properties; an entry is an empty string
        /// wherever its rule passes or does not apply in the current mode.
        /// </summary>
        public override string[] ValidateProps
        {
            get
            {
                return new[]
                {
                    this[nameof(TicketNumber)],
                    this[nameof(MobileFirstSixDigits)],
                    this[nameof(MobileLastFourDigits)],
                    this[nameof(CardLastFourDigits)],
                    this[nameof(SelectedValidationTicket)],
                    this[nameof(SelectedValidationId)]
                };
            }
        }

        public override string CommandDisplayName => "Validate Ticket";
        /// <summary>
        /// As an expression-bodied property, it builds a new command through
        /// ApplyCommandWithLoading on every read.
        /// </summary>
        public override ICommand ApplyCommand => ApplyCommandWithLoading(async () =>
        {
            await ExecuteCommand<ValidateTicketRequest>();
        }, CommandDisplayName);

        public ICommand SearchTicketCommand => ApplyCommandWithLoading(async () =>
        {
            // Every criterion is sent as entered, including null or empty ones.
            var ticketsInfo = await ExecuteCommand<ShowTicketInfoRequest, TicketInfoResponse>(new FlashParcsShowTicketInfoCommandParams
            {
                Ticket = this.TicketNumber,
                FirstName = this.FirstName,
                LastName = this.LastName,
                MobileFirstSixDigits = this.MobileFirstSixDigits,
                MobileLastFourDigits = this.MobileLastFourDigits,
                CardLastFourDigits = this.CardLastFourDigits
            });
            // A null response, or Success not true, skips the list update and goes straight to
            // analytics tracking.
            if (ticketsInfo?.Success == true)
            {
                // AdjustTimes changes the returned ticket objects in place, so the wrappers built
                // next show the shifted times.
                var outputTickets = FlashTimesConverterHelper.AdjustTimes(ticketsInfo.Tickets, _callCenterTimeOffsetProvider, _lot?.TimeZone);

                Tickets = outputTickets?.Select(tt => new FlashParcsTicketWrapper(tt)).ToList();
                // By this point Tickets has already been set, to an empty list or null. Returning
                // early here also skips the analytics call at the end.
                if (ticketsInfo.Tickets == null || !ticketsInfo.Tickets.Any())
                {
                    IsTicketsNotFoundVisible = true;
                    return;
                }
                else
                {
                    var discountPriceList = await GetValidationPriceList();
                    // If the price list does not load, the form stays in search mode with the
                    // found tickets still listed.
                    if (discountPriceList != null)
                    {
                        AvailableValidationDiscounts = discountPriceList;
                        IsSearchEnter = false;
                        this.SelectedValidationId = null;
                        this.SelectedValidationTicket = null;
                        // Must come after the two resets above, because their setters set
                        // IsValidationEnabled to true. Placed here, the validation step opens with
                        // no error messages until the operator picks something.
                        IsValidationEnabled = false;
                        IsValidationEnter = true;
                    }
                }
            }

            // Reached after a failed search, a missing price list or a switch to validation mode,
            // but not when the search found no tickets.
            this._analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ValidateTicket);
        }, "Search Ticket");


        /// <summary>
        /// Clears every result and selection and returns to search mode. Setting
        /// IsTicketsNotFoundVisible to false hides the notice left by an empty search.
        /// </summary>
        public ICommand NewValidationCommand => new ErrorHandlingDelegateCommand(() =>
        {
            IsSearchEnter = true;
            IsValidationEnter = false;
            IsValidationEnabled = true;
            Tickets = null;
            AvailableValidationDiscounts = null;
            SelectedValidationId = null;
            SelectedValidationTicket = null;
            IsTicketsNotFoundVisible = false;
        });

        /// <summary>
        /// Builds the validate request from the two selections. Ticket is the selected ticket's
        /// GUID as text, or null when none is picked.
        /// </summary>
        public override IRevenueControlCommandParams GetRevenueControlCommandParams()
        {
            var cmdParams = new ValidateTicketCommandParams
            {
                PriceId = SelectedValidationId,
                Ticket = SelectedValidationTicket?.Id.ToString()
            };

            // Each call also publishes the ticket and the chosen discount's display name for
            // autofilling. Price is null when the list is null or when no discount has the
            // selected ValidationId.
            _autofillingDataPublisher.PublishFlashAutofilling(null, null, passBackSearcParams: null, validateTicketParams: new Shared.Contracts.Autofilling.FlashParcsMappingValidateCmdParams
            {
                Ticket = cmdParams.Ticket,
                Price = AvailableValidationDiscounts?.FirstOrDefault(discount => discount.ValidationId == SelectedValidationId)?.ValidationName
            });

            return cmdParams;
        }

        /// <summary>
        /// Adapts a GrmFlashParcsTicket for list display and selection, keeping a reference to the
        /// ticket rather than copying its values.
        /// </summary>
        internal class FlashParcsTicketWrapper
        {
            private GrmFlashParcsTicket _ticketInfo;
            public FlashParcsTicketWrapper(GrmFlashParcsTicket ticketInfo)
            {
                _ticketInfo = ticketInfo;
            }

            public Guid Id => _ticketInfo.TicketId;
            public string DisplayName
            {
                get
                {
                    // Arrived uses the current culture's general short date and time pattern; a
                    // null arrival leaves that part blank.
                    return $"Id - {this.Id}, Ticket Number - {_ticketInfo.TicketNumber}, Entry Time - {_ticketInfo.Arrived?.ToString("g")}, Customer Name - {_ticketInfo.CustomerName}, Phone Number - {_ticketInfo.PhoneNumber}.";
                }
            }

        }
    }
}
