/*
 * Gives GenericFieldControlViewModel a concrete value type for booleans, strings, nullable dates,
 * nullable ints and nullable decimals. The string, date and decimal types override IsValid with
 * their own rules. Only the string override falls back to the base required-field check.
 */
using System;
using System.Linq;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.Utils.Core.Helpers;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{
    public class BoolFieldControlViewModel : GenericFieldControlViewModel<bool>
    {
        public BoolFieldControlViewModel(Field field) : base(field) { }
    }

    public class StringFieldControlViewModel : GenericFieldControlViewModel<string>
    {
        public StringFieldControlViewModel(Field field) : base(field) { }

        public override bool IsValid()
        {
            // A Length of 0 means no limit. With Length 10, a 12-character value fails with "Max
            // length is 10"; a null value counts as length 0.
            if (Field.Length != 0 && (this.Value?.Length ?? 0) > Field.Length)
            {
                ErrorMessage = $"Max length is {Field.Length}";
                IsError = true;
                return false;
            }

            return base.IsValid();
        }
    }

    public class DateTimeFieldControlViewModel : GenericFieldControlViewModel<DateTime?>
    {
        private readonly Lot _lot;

        public DateTimeFieldControlViewModel(Field field, Lot lot) : base(field)
        {
            _lot = lot;
        }

        /// <summary>
        /// Applies only when the field name contains "TicketDate" and the lot has a time zone. The
        /// value is compared with UtcNow shifted by the zone's current offset in hours; for
        /// example, with an offset of -5 at 15:00 UTC, anything after 10:00 fails. The base
        /// required check is not run.
        /// </summary>
        public override bool IsValid()
        {
            if (Field.FieldName != null && Field.FieldName.Contains("TicketDate") && !string.IsNullOrWhiteSpace(_lot.TimeZone))
            {
                var timeZoneOffset = TimeZoneHelper.GetCurrentUtcOffset(_lot.TimeZone);

                if (Value != null && Value > DateTime.UtcNow.AddHours(timeZoneOffset))
                {
                    ErrorMessage = "Ticket date cannot be greater than current date/time";
                    IsError = true;
                    return false;
                }
            }

            ErrorMessage = "";
            IsError = false;
            return true;
        }
    }

    public class IntFieldControlViewModel : GenericFieldControlViewModel<int?>
    {
        public IntFieldControlViewModel(Field field) : base(field) { }
    }

    public class DecimalFieldControlViewModel : GenericFieldControlViewModel<decimal?>
    {
        public DecimalFieldControlViewModel(Field field) : base(field) { }

        public override bool IsValid()
        {
            // Rejects a negative value only when the field name contains "MachinePrice". Null and
            // every other decimal field are valid, since the base required check is not run.
            if (Field.FieldName != null && Field.FieldName.Contains("MachinePrice") && Value != null && Value < 0)
            {
                ErrorMessage = "Price cannot be less than 0";
                IsError = true;
                return false;
            }

            ErrorMessage = "";
            IsError = false;
            return true;
        }
    }
}
