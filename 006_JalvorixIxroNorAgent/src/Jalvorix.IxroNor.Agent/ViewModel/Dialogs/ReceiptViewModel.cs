/*
 * Holds the shared state of a receipt: customer name and email, amount, the location and time of
 * the transaction, and the customer's postal address, phone and license plate. Each is a bindable
 * property that raises change notification under its own name. Strings start empty and the amount
 * starts at zero. Clear returns every property to those starting values, used by
 * ReceiptDialogViewModel when it closes.
 */
namespace Jalvorix.IxroNor.Agent.ViewModel.Dialogs
{
    public class ReceiptViewModel : ViewModelBase
    {
        /// <summary>
        /// Notifications pass property names as string literals, so renaming a property needs its
        /// string changed too, or bindings stop updating.
        /// </summary>
        private string _customerName = "";
        public string CustomerName
        {
            get { return _customerName; }
            set { _customerName = value; OnPropertyChanged("CustomerName"); }
        }

        private string _customerEmail = "";
        public string CustomerEmail
        {
            get { return _customerEmail; }
            set { _customerEmail = value; OnPropertyChanged("CustomerEmail"); }
        }

        /// <summary>
        /// Stored as a decimal so the amount keeps exact cents, and formatted as currency only when
        /// a Receipt is built.
        /// </summary>
        private decimal _cashCreditAmount = 0m;
        public decimal CashCreditAmount
        {
            get { return _cashCreditAmount; }
            set
            {
                _cashCreditAmount = value;
                OnPropertyChanged("CashCreditAmount");
            }
        }

        private string _parkingLocation = "";
        public string ParkingLocation
        {
            get { return _parkingLocation; }
            set { _parkingLocation = value; OnPropertyChanged("ParkingLocation"); }
        }

        private string _dateOfTransaction = "";
        public string DateOfTransaction
        {
            get { return _dateOfTransaction;  }
            set { _dateOfTransaction = value; OnPropertyChanged("DateOfTransaction"); }
        }

        private string _address = "";
        public string Address
        {
            get { return _address; }
            set { _address = value; OnPropertyChanged("Address"); }
        }

        private string _city = "";
        public string City
        {
            get { return _city; }
            set { _city = value; OnPropertyChanged("City"); }
        }

        private string _stateProvince = "";
        public string StateProvince
        {
            get { return _stateProvince; }
            set { _stateProvince = value; OnPropertyChanged("StateProvince"); }
        }

        private string _zipCode = "";
        public string ZipCode
        {
            get { return _zipCode; }
            set { _zipCode = value; OnPropertyChanged("ZipCode"); }
        }

        private string _phone = "";
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; OnPropertyChanged("Phone"); }
        }

        private string _licensePlate = "";
        public string LicensePlate
        {
            get { return _licensePlate; }
            set { _licensePlate = value; OnPropertyChanged("LicensePlate"); }
        }

        /// <summary>
        /// Resets through the setters rather than the fields, so every bound view receives a change
        /// notification.
        /// </summary>
        protected void Clear()
        {
            CustomerName = "";
            CustomerEmail = "";
            CashCreditAmount = 0m;
            ParkingLocation = "";
            DateOfTransaction = "";
            Address = "";
            City = "";
            StateProvince = "";
            ZipCode = "";
            Phone = "";
            LicensePlate = "";
        }
    }
}
