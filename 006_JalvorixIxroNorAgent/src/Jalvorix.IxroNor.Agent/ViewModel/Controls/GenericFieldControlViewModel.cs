/*
 * Binds one typed value of type T to a Field record and mirrors every change into Field.Value. It
 * exposes the field's label and required marker for display. It also tracks whether the current
 * value came from autofill. Setting Value clears the autofill flag and revalidates, while
 * TrySetValue assigns a boxed value and then sets the autofill flag again from the result.
 * Validation writes the inherited ErrorMessage and IsError.
 */
using System;
using System.Text.Json;
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{
    public class GenericFieldControlViewModel<T> : ViewModelBase, IGenericFieldControlViewModel
    {
        private T? _value;
        public T? Value
        {
            get => _value;
            set
            {
                _value = value;
                // Writes the value back into Field.Value on every set, so the Field always holds
                // what the control shows.
                Field.Value = value;
                OnPropertyChanged(nameof(Value));
                // A normal assignment counts as a manual edit; TrySetValue sets the flag again
                // right after using this setter.
                IsAutofilled = false;
                IsValid();
            }
        }
        /// <summary>
        /// Written only by TrySetValue.
        /// </summary>
        private T? LastAutofillValue;

        public string Label
        {
            get => _label;
            set
            {
                _label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        public string RequiredMarker
        {
            get => _requiredMarker;
            set
            {
                _requiredMarker = value;
                OnPropertyChanged(nameof(RequiredMarker));
            }
        }

        public Field Field { get; }

        private string _label = "";
        private string _requiredMarker = "*";

        protected GenericFieldControlViewModel(Field field)
        {
            Field = field;

            // The initial value is written to the backing field, so Field.Value is left as is and
            // no validation runs during construction. If the cast fails, the value stays at
            // default(T).
            if (Field.Value != null)
            {
                try
                {
                    this._value = (T)Field.Value;
                }
                catch { }
            }

            this.Label = field.DisplayName ?? "";
            this.RequiredMarker = field.IsRequired ? "*" : "";
        }

        /// <summary>
        /// The required check uses the value's text, so a whitespace-only string passes, and a bool
        /// field is never empty because false prints as "False".
        /// </summary>
        public virtual bool IsValid()
        {
            if ((string.IsNullOrEmpty(Value?.ToString())) && Field.IsRequired)
            {
                ErrorMessage = "Field is required";
                IsError = true;
                return false;
            }

            ErrorMessage = "";
            IsError = false;
            return true;
        }

        /// <summary>
        /// The cast is an unboxing cast. A boxed int assigns to an int? field, but a boxed long
        /// throws InvalidCastException, which is returned through ex along with false. IsAutofilled
        /// is then set from the stored value alone: it is true only when the value is non-null and
        /// its text is not blank.
        /// </summary>
        public bool TrySetValue(object value, out Exception? ex, bool isAutofill = false)
        {
            try
            {
                Value = (T)value;
                LastAutofillValue = Value;
                this.IsAutofilled = LastAutofillValue != null && !string.IsNullOrWhiteSpace(this.LastAutofillValue?.ToString());
                ex = null;
                return true;
            }
            catch (Exception e)
            {
                ex = e;
                return false;
            }
        }

        private bool _isAutofilled;
        public bool IsAutofilled
        {
            get => _isAutofilled;
            set
            {
                _isAutofilled = value;
                OnPropertyChanged(nameof(IsAutofilled));
            }
        }
    }
}
