/*
 * Holds the ticket search form's inputs as bindable strings, plus the fixed list of ticket types
 * the TicketType choice draws from. Each setter raises change notification for its own property,
 * even when the value is unchanged.
 */
using System.Linq;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;

public class ParkingBaseSearchTicketParamsViewModel : ViewModelBase
{
    public string[] TicketTypeList => _ticketTypeList;

    public string Ticket
    {
        get => _ticket;
        set
        {
            _ticket = value;
            OnPropertyChanged(nameof(Ticket));
        }
    }

    public string LicensePlate
    {
        get => _licensePlate;
        set
        {
            _licensePlate = value;
            OnPropertyChanged(nameof(LicensePlate));
        }
    }

    public string Phone
    {
        get => _phone;
        set
        {
            _phone = value;
            OnPropertyChanged(nameof(Phone));
        }
    }

    public string Name
    {
        get => _name;
        set
        {
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    public string Email
    {
        get => _email;
        set
        {
            _email = value;
            OnPropertyChanged(nameof(Email));
        }
    }

    public string TicketType
    {
        get => _ticketType;
        set
        {
            _ticketType = value;
            OnPropertyChanged(nameof(TicketType));
        }
    }

    /// <summary>
    /// The list is static, so it is filled before any instance initializer runs; _ticketType
    /// therefore starts as "MONTHLY", the first entry. The text fields below start as null, so
    /// Ticket, LicensePlate, Phone, Name and Email read null until the form assigns them.
    /// </summary>
    private static readonly string[] _ticketTypeList =
    [
        "MONTHLY",
        "TRANSIENT"
    ];
    private string _ticketType = _ticketTypeList.FirstOrDefault()!;
    private string? _ticket;
    private string? _licensePlate;
    private string? _phone;
    private string? _name;
    private string? _email;
}
