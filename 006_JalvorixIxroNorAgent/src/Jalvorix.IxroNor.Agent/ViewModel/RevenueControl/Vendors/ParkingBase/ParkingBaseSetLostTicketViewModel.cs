/*
 * Backs the Set Lost Ticket form with bindable fields for account, permit, contact, vehicle,
 * value, times and the monthly flag, plus per-field validation and an apply command. Validation
 * stays off until the user first changes any property, so a fresh form shows no errors. Every
 * setter turns validation on and raises change notification for itself and for HasErrors.
 * GetRevenueControlCommandParams packs all the fields into a ParkingBaseParkingInfo inside
 * ParkingBaseSetLostTicketCommandParams for the revenue-control request.
 */
using System;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;

internal class ParkingBaseSetLostTicketViewModel : BaseActionViewModel
{
    private readonly RevenueAnalyticsTracker _analyticsTracker;
    private readonly Lane _lane;
    private string _accountNumber = string.Empty;
    private string _accountId = string.Empty;
    private string _permitNumber = string.Empty;
    private string _permitId = string.Empty;
    private string _name = string.Empty;
    private string _email = string.Empty;
    private string _phone = string.Empty;
    private string _plate = string.Empty;
    private string _color = string.Empty;
    private string _make = string.Empty;
    private decimal _value;
    /// <summary>
    /// Both times default to the local time at construction rather than default(DateTime). The
    /// "should be selected" checks therefore fire only if a binding sets a default value.
    /// </summary>
    private DateTime _enter = DateTime.Now;
    private DateTime _exit = DateTime.Now;
    private bool _monthly;

    public override string CommandDisplayName => "Set Lost Ticket";

    #region Properties

    public string AccountNumber
    {
        get => _accountNumber;
        set
        {
            _accountNumber = value;
            // Any edit enables validation for the whole form, not just this field. After the
            // constructor, nothing in this class turns it off again.
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(AccountNumber));
            // Raising HasErrors after every change lets bindings that depend on it re-read the
            // error state.
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    public string AccountId
    {
        get => _accountId;
        set
        {
            _accountId = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(AccountId));
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    public string PermitNumber
    {
        get => _permitNumber;
        set
        {
            _permitNumber = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(PermitNumber));
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    public string PermitId
    {
        get => _permitId;
        set
        {
            _permitId = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(PermitId));
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    public string Name
    {
        get => _name;
        set
        {
            _name = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    public string Email
    {
        get => _email;
        set
        {
            _email = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(Email));
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    public string Phone
    {
        get => _phone;
        set
        {
            _phone = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(Phone));
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    public string Plate
    {
        get => _plate;
        set
        {
            _plate = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(Plate));
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    public string Color
    {
        get => _color;
        set
        {
            _color = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(Color));
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    public string Make
    {
        get => _make;
        set
        {
            _make = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(Make));
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    /// <summary>
    /// Negative values fail validation; zero is accepted.
    /// </summary>
    public decimal Value
    {
        get => _value;
        set
        {
            _value = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    public DateTime Enter
    {
        get => _enter;
        set
        {
            _enter = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(Enter));
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    public DateTime Exit
    {
        get => _exit;
        set
        {
            _exit = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(Exit));
            OnPropertyChanged(nameof(HasErrors));
        }
    }
    public bool Monthly
    {
        get => _monthly;
        set
        {
            _monthly = value;
            IsValidationEnabled = true;
            OnPropertyChanged(nameof(Monthly));
            OnPropertyChanged(nameof(HasErrors));
        }
    }

    #endregion


    #region Validate

    /// <summary>
    /// Returns the error text for one property, or empty when validation is off or the property has
    /// no rule. Only Value, Enter and Exit have rules, so the text fields are never flagged.
    /// </summary>
    public override string? this[string columnName]
    {
        get
        {
            if (!IsValidationEnabled)
                return string.Empty;

            //Check properties and return a respective error msg
            var result = string.Empty;
            switch (columnName)
            {
                case nameof(Value):
                    if (Value < 0)
                    {
                        result = "Value must be greater than or equal to 0.";
                    }
                    break;
                case nameof(Enter):
                    if (Enter == default)
                    {
                        result = "Enter should be selected.";
                    }
                    // This check runs after the default check and overwrites its message. With
                    // Enter at 10:00 and Exit at 09:00, this gives the order message here and the
                    // matching one under Exit, so both pickers show an error. Equal times pass.
                    if (Enter > Exit)
                    {
                        result = "Enter time must be before exit time.";
                    }
                    break;
                case nameof(Exit):
                    if (Exit == default)
                    {
                        result = "Exit should be selected.";
                    }
                    // A default Exit is also earlier than any Enter that has been set, so the
                    // order message replaces "Exit should be selected."
                    if (Exit < Enter)
                    {
                        result = "Exit time must be after enter time.";
                    }
                    break;
            }
            return result;
        }
    }

    /// <summary>
    /// Collects the current messages for the three properties that have rules; while validation is
    /// off, all three are empty.
    /// </summary>
    public override string?[] ValidateProps =>
    [
        this[nameof(Value)],
        this[nameof(Enter)],
        this[nameof(Exit)],
    ];
    #endregion

    public ParkingBaseSetLostTicketViewModel(
        IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        RevenueAnalyticsTracker analyticsTracker,
        IWpfNotificationsService wpfNotifications,
        Lane lane,
        ILogger logger)
        : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
    {
        _analyticsTracker = analyticsTracker;

        _lane = lane;
        // The fields are initialized directly rather than through setters, so validation stays off
        // until the first user edit.
        IsValidationEnabled = false;
    }

    /// <summary>
    /// Creates a new command on each read; the command can run only while HasErrors is false.
    /// </summary>
    public override ICommand ApplyCommand =>
        new ErrorHandlingDelegateCommand(async () =>
            {
                try
                {
                    var commandResult =
                        await ExecuteCommand<SetLostTicketRequest>();
                    // A false result is turned into an exception so it takes the same path as a
                    // thrown failure: it is logged, shown as an error notification, and not
                    // tracked.
                    if (!commandResult)
                        throw new Exception(
                            "Command execution failed in the revenue control side.");

                    // Controlled Event - notification
                    _wpfNotifications.Success($"{this.CommandDisplayName} command executed successfully.");

                    // Analytics is recorded only after success and includes the plate, value,
                    // times and monthly flag, not the contact or account data.
                    _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.LostTicket, new {
                        Plate,
                        Value,
                        Enter,
                        Exit,
                        Monthly,
                    });
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Set Lost Ticket failed.");

                    // Controlled Event - notification
                    _wpfNotifications.Error($"Set Lost Ticket failed: {e.Message}");
                }
            },
            () => !HasErrors, CommandDisplayName);

    /// <summary>
    /// Copies every form field into the request payload. new DateTimeOffset(DateTime) takes its
    /// offset from the value's Kind. A local time, such as the DateTime.Now defaults, gets the
    /// machine's UTC offset for that date, so 10:00 local at UTC+2 is sent as 10:00+02:00. A value
    /// with Utc Kind gets +00:00.
    /// </summary>
    public override IRevenueControlCommandParams GetRevenueControlCommandParams()
    {
        return new ParkingBaseSetLostTicketCommandParams
        {
            ParkingInfo = new ParkingBaseParkingInfo
            {
                AccountId = AccountId,
                AccountNumber = AccountNumber,
                Color = Color,
                Email = Email,
                Enter = new DateTimeOffset(Enter),
                Exit = new DateTimeOffset(Exit),
                Make = Make,
                Monthly = Monthly,
                Name = Name,
                PermitId = PermitId,
                PermitNumber = PermitNumber,
                Phone = Phone,
                Plate = Plate,
                Value = Value
            },
        };
    }
}
