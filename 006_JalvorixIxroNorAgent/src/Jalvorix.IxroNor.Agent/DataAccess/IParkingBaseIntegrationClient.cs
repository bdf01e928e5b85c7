/*
 * Queries reservations, monthly parkers and tickets for a lot, and resets reservation status or
 * monthly-parker pass-back. Query results are wrapped in Response<T> and resets report a bool.
 */
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface IParkingBaseIntegrationClient
{
    /// <summary>
    /// Paged by skip and limit, which default to the first 1000 rows; either bound of the date
    /// range may be null.
    /// </summary>
    Task<Response<ParkingBaseReservation>> GetParkingBaseReservationsAsync(long lotId, DateTime? startDateTime, DateTime? endDateTime,
        int limit = 1000, int skip = 0);

    Task<Response<ParkingBaseReservation>> SearchParkingBaseReservationsAsync(long lotId, string? licencePlate,
        string? phoneNumber, string? email, DateTime? startDateTime, DateTime? endDateTime, int limit = 1000,
        int skip = 0);

    Task<Response<ParkingBaseMonthlyParker>> GetParkingBaseMonthlyParkersAsync(long lotId, string? phone,
        string? email, string? accountNumber, string? licensePlate);

    /// <summary>
    /// The license plate and ticket type are required strings, while the other filters, the ticket
    /// number and the date are optional.
    /// </summary>
    Task<Response<ParkingBaseTicket>> GetParkingBaseTicketsAsync(long lotId, string licensePlate,
        string? email, string? phone, string? name, string ticketType, string? ticketNumber = null, DateTime? date = null);

    Task<bool> ResetReservationStatusAsync(long lotId, string reservationCode, string permitId,
        string vehicleId);
    Task<bool> ResetMonthlyParkerPassBackAsync(long lotId, string accountId, string plate, string permitId);
}
