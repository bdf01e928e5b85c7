/*
 * Publishes autofill data with one void method per integration. Every parameter is nullable except
 * the ParkingBase rate, so implementations must be ready for nulls in any of the others.
 */
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne;
using Jalvorix.IxroNor.Shared.Contracts.Autofilling;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;

public interface IAutofillingDataPublisher
{
    void PublishNoodoeAutofilling(Site? site, Station? station, ChargeSession? session, Port? port);

    /// <summary>
    /// Takes four Flash results and command params, any of which may be null.
    /// </summary>
    void PublishFlashAutofilling(FlashParcsMappingShowTicketInfoResult? showTicketInfoResult,
        FlashParcsMappingSetLostTicketCmdParams? setLostTicketParams,
        FlashParcsMappingValidateCmdParams? validateTicketParams,
        FlashParcsMappingPassBackCmdParams? passBackSearcParams);

    void PublishIPParkingAutofilling(IPParkingParkerInfo? parkerInfo);

    void PublishTibaAutofilling(string? ticketNumber, string? price, TibaMonthlyDetails? monthlyDetails);

    void PublishParkChirpAutofilling(ParkchirpTransaction? transaction);

    void PublishInexAutofilling(InexEvent? inexEvent);

    /// <summary>
    /// rate is the only non-nullable parameter in this interface.
    /// </summary>
    void PublishParkingBaseAutofilling(ParkingBaseTicket? ticketInfo, ParkingBaseMonthlyParker? monthlyAccount, ParkingBaseRate rate, ParkingBaseTicket? parkingEvent, ParkingBaseReservation? reservation);

    /// <summary>
    /// Takes item types nested inside the AmanoOne view models.
    /// </summary>
    void PublishAmanoOneAutofilling(AmanoOneMonthliesListActionViewModel.AmanoOneMonthlyItem? monthlyItem, AmanoOneShowTicketInfoViewModel.TicketResultItemViewModel? searchTicketInfo);
}
