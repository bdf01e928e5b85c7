namespace Jalvorix.IxroNor.Shared.Contracts.Autofilling;

/// <summary>Autofill data of the ParkingBase dashboard.</summary>
public class ParkingBaseMappingData
{
    public ParkingBaseRate? Rate { get; set; }

    public ParkingBaseMonthlyMappingData? Monthly { get; set; }

    public ParkingBaseTicketInfoMappingData? TicketInfo { get; set; }

    public ParkingBaseReservationMappingData? Reservation { get; set; }
}

public class ParkingBaseMonthlyMappingData
{
    public string? MonthlyAccountId { get; set; }

    public string? MonthlyAccountNumber { get; set; }

    public string? MonthlyParkerEmail { get; set; }

    public string? MonthlyParkerName { get; set; }

    public string? MonthlyParkerPhone { get; set; }

    public string? MonthlyPermitId { get; set; }

    public string? MonthlyPermitNumber { get; set; }

    public string? MonthlyStatus { get; set; }

    public string? MonthlyVehicleId { get; set; }

    public string? MonthlyVehicleMake { get; set; }

    public string? MonthlyVehicleModel { get; set; }

    public string? MonthlyVehiclePlate { get; set; }

    public string? MonthlyVehicleState { get; set; }

    public string? ValidationColor { get; set; }
}

public class ParkingBaseTicketInfoMappingData
{
    public string? AccountID { get; set; }

    public string? AccountNumber { get; set; }

    public string? AccountPaid { get; set; }

    public string? BalanceDue { get; set; }

    public string? CcLast4 { get; set; }

    public string? EnterDateAndTime { get; set; }

    public string? ExitDateAndTime { get; set; }

    public string? HotelName { get; set; }

    public string? HotelNote { get; set; }

    public string? HotelRoomNumber { get; set; }

    public string? HotelTicket { get; set; }

    public string? ParkerEmail { get; set; }

    public string? ParkerName { get; set; }

    public string? ParkerPermitId { get; set; }

    public string? PermitNumber { get; set; }

    public string? ParkerPhone { get; set; }

    public string? RateCard { get; set; }

    public string? Status { get; set; }

    public string? TicketId { get; set; }

    public string? TicketNumber { get; set; }

    public string? TotalDue { get; set; }

    public string? ValidationCode { get; set; }

    public string? ValidationEnd { get; set; }

    public string? ValidationStart { get; set; }

    public string? ValidationName { get; set; }

    public string? VehicleColor { get; set; }

    public string? VehicleId { get; set; }

    public string? VehicleMake { get; set; }

    public string? VehicleModel { get; set; }

    public string? VehiclePlate { get; set; }
}

public class ParkingBaseReservationMappingData
{
    public string? ReservationId { get; set; }

    public string? CheckIn { get; set; }

    public string? CheckOut { get; set; }

    public string? Status { get; set; }

    public string? Value { get; set; }

    public string? Name { get; set; }

    public string? Email { get; set; }

    public string? Phone { get; set; }

    public string? LicensePlate { get; set; }
}
