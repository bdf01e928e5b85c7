/*
 * One editable parameter row that reports its errors through IDataErrorInfo. An empty Value counts
 * as an error only after validation is switched on, and that happens the first time Value is set
 * to a non-empty string. A new empty row therefore shows no error until the user types something
 * and then clears it.
 */
using System.ComponentModel;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase
{
    public class ParkingBaseParameterViewModel : ViewModelBase, IDataErrorInfo
    {
        private string _value;

        public bool IsValidationEnabled { get; set; }
        public string Name { get; set; }

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                if (!string.IsNullOrEmpty(_value))
                {
                    // Nothing in this class switches validation off again.
                    IsValidationEnabled = true;
                }

                OnPropertyChanged(nameof(Value));
                // HasErrors is computed from Error, so raising its change here keeps bound error
                // indicators in step with Value.
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public string this[string columnName]
        {
            get
            {
                if (!IsValidationEnabled)
                {
                    return string.Empty;
                }

                var error = string.Empty;

                switch (columnName)
                {
                    // Only Value is checked; any other column name gives an empty string, which
                    // means no error.
                    case nameof(Value):

                        if (string.IsNullOrEmpty(Value))
                        {
                            error = "Parameter should be non empty.";
                        }

                        break;
                }

                return error;
            }
        }

        public string Error => GetErrors();

        public bool HasErrors => !string.IsNullOrEmpty(Error);

        /// <summary>
        /// A one-element array holding the current Value error, or an empty string when there is
        /// none.
        /// </summary>
        public string[] ValidateProps => new[] { this[nameof(Value)] };

        protected virtual string GetErrors()
        {
            return this[nameof(Value)];
        }
    }
}
