/*
 * Drives a receipt dialog. Load fills in the parking location, the current local time and a logo
 * for the given domain, and the user enters the customer and amount fields inherited from
 * ReceiptViewModel. SendCommand validates those fields, maps this view model to a Receipt, formats
 * the amount and publishes the result. Validation raises one flag per problem, so all missing
 * fields show at once, and only then checks the email format. Send resets every error before
 * validating, and close resets them as well as clearing the receipt fields.
 */
using System;
using AutoMapper;
using Prism.Events;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.Dialogs;
using System.Windows.Input;
using System.Net.Mail;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace Jalvorix.IxroNor.Agent.ViewModel.Dialogs
{
    public class ReceiptDialogViewModel : ReceiptViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ITimeProvider _timeProvider;
        private readonly IMapper _mapper;

        /// <summary>
        /// Uses the logo from the localhost customer folder until Load replaces it with the
        /// domain's own.
        /// </summary>
        private ImageSource? _logo = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Customers/localhost/splash.png"));

        private bool _isCustomerNameError;
        public bool IsCustomerNameError
        {
            get { return _isCustomerNameError; }
            set { 
                _isCustomerNameError = value;
                OnPropertyChanged("IsCustomerNameError");
            }
        }

        private bool _isAmountError;
        public bool IsAmountError
        {
            get { return _isAmountError; }
            set { 
                _isAmountError = value; 
                OnPropertyChanged("IsAmountError");
            }
        }

        public ImageSource? Logo
        {
            get { return _logo; }
            set { _logo = value; OnPropertyChanged("Logo"); }
        }

        public ReceiptDialogViewModel(IEventAggregator eventAggregator, ITimeProvider timeProvider, IMapper mapper)
        {
            _eventAggregator = eventAggregator;
            _timeProvider = timeProvider;
            _mapper = mapper;
        }

        public void Load(string domain, Lot lot)
        {
            // Uses DisplayName when it is set, otherwise Name, otherwise an empty string.
            ParkingLocation = lot.DisplayName ?? lot.Name ?? "";
            // Reads the time provider's local time as day, month, four-digit year, then a 12-hour
            // time with an AM/PM marker.
            DateOfTransaction = $"{_timeProvider.Now.LocalDateTime:dd/MM/yyyy hh:mm:ss tt}";
            // The domain string becomes a folder name inside the resource pack URI.
            Logo = new BitmapImage(new Uri($"pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Customers/{domain}/splash.png"));
        }

        #region Commands

        public ICommand SendCommand => new ErrorHandlingDelegateCommand<ReceiptDialog>((d) =>
        {
            // Cleared first so that flags from an earlier failed attempt do not survive a
            // corrected one.
            IsCustomerNameError = false;
            IsAmountError = false;
            IsError = false;
            ErrorMessage = "";

            if (!IsValid()) return;

            // AutoMapper copies the bound fields, then the amount is overwritten as a two-decimal
            // currency string in the current culture. For example, 12.5 becomes "$12.50" under
            // en-US.
            var receipt = _mapper.Map<Receipt>(this);
            receipt.CashCreditAmount = CashCreditAmount.ToString("C2");
            _eventAggregator.GetEvent<SaveReceiptEvent>().Publish(receipt);
            // Close also clears the fields, so a sent receipt is not shown again.
            CloseCommand.Execute(d);
        });

        public override ICommand CloseCommand => new ErrorHandlingDelegateCommand<ReceiptDialog>((d) =>
        {
            Clear();
            IsCustomerNameError = false;
            IsAmountError = false;
            IsError = false;
            ErrorMessage = "";
            base.CloseCommand.Execute(d);
        });

        #endregion

        /// <summary>
        /// Flags every empty or invalid field before returning false. The email format is checked
        /// only once all three values are present.
        /// </summary>
        private bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(CustomerName))
            {
                IsCustomerNameError = true;
            }

            if (string.IsNullOrWhiteSpace(CustomerEmail))
            {
                IsError = true;
                ErrorMessage = "Customer Email is mandatory";
            }

            // Rejects zero and negative amounts.
            if (CashCreditAmount <= 0)
            {
                IsAmountError = true;
            }

            if (IsAmountError || IsCustomerNameError || IsError)
            {
                return false;
            }

            // The MailAddress constructor throws on a malformed address. Any exception here, such
            // as one for "name@", is reported as a bad email.
            try
            {
                var m = new MailMessage();
                m.To.Add(new MailAddress(CustomerEmail, CustomerName));
            }
            catch
            {
                IsError = true;
                ErrorMessage = "Email address is not correct";
                return false;
            }

            return true;
        }
    }
}
