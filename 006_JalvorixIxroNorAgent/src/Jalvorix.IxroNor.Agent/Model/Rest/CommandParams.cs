/*
 * Groups the command and option enums for several revenue-control integrations with the interfaces
 * that describe a command request. A request carries lot, lane and call identifiers and a params
 * object. The params expose an API type and a type name, and the request exposes those params as a
 * JSON object and a route. IPParking params extend the common params interface with the IPParking
 * command to run.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

/// <summary>
/// Member order sets the numbers 0 to 7, so inserting a member in the middle shifts every later
/// value.
/// </summary>
public enum AmanoOneCommand
{
    GetFacilities,
    ChangeStatus,
    UseCredential,
    DeviceStateDetail,
    GetImage,
    CycleDeviceGate,
    Vend,
    ReCall
}

public enum CCLAgentStatus
{
    Available,
    OnCall,
    Busy,
    NotAvailable
}

public enum CCLQueueStatus
{
    LoggedIn,
    LoggedOut
}

public enum DataparkEntityType
{
    Location,
    Lanes,
    Lane
}

public enum EventCategory
{
    Subscriber,
    Transient,
    Details
}

public enum FlashParcsAction
{
    MonthlyAccountSearch,
    GetMonthlyAccountDetails,
    ResetMonthlyAccountToNeutral
}

/// <summary>
/// Any IPParking params object is still an IRevenueControlCommandParams, so it must also supply
/// GrmApiType and TypeName.
/// </summary>
public interface IIPParkingExecuteActionCommandParams : IRevenueControlCommandParams
{
    public IPParkingCommand Command { get; }
}

public enum IPParkingCommand
{
    GetFacilities,
    GetParkerInfo,
    GetTerminals,
    AssistedPassage,
    ActivateTerminal,
    DeactivateTerminal,
    SearchLastMovementsAndPaymentsForSubscriber,
    SearchLastMovementsAndPaymentsForTransient,
    SearchDetailsOfTransient,
    GetLastMovementsAndPaymentsForTerminal,
    DetailsWithHistory,
    RecentHistory
}

public enum IPParkingOpenGateReasonType
{
    Other,
    Visitor,
    TerminalOutOfOrder,
    CardReaderOutOfOrder,
    CardDefect,
    CardNotPresent
}

public interface IRevenueControlCommandParams
{
    string GrmApiType { get; }
    string TypeName { get; }
}

/// <summary>
/// CommandParamsJson and CommandRoute are read-only, so their values come from the implementing
/// class rather than from callers.
/// </summary>
public interface IRevenueControlCommandRequest
{
    long LotId { get; set; }
    long LaneId { get; set; }
    string CallId { get; set; }
    IRevenueControlCommandParams CommandParams { get; set; }
    object CommandParamsJson { get; }
    string CommandRoute { get; }
}

public enum ParkingBaseCommand
{
    GetCompanies,
    GetGarages,
    Vend,
    KeepOpen,
    GetDevice,
    GetTickets,
    GetMonthlyParkers,
    SendToKiosk,
    ResetStatus,
    ResetToNeutral,
    GetReservations,
    SearchReservations
}

/// <summary>
/// Values are explicit and leave gaps, such as 6 to 9 and 22 to 49, so each member must keep its
/// number; casting an unlisted number such as 7 yields a value with no name.
/// </summary>
public enum PaymentType
{
    Cash = 0,

    CommonCreditCard = 1,

    Check = 2,

    ValueCard1 = 3,

    ValueCard2 = 4,

    AviPassCard = 5,

    CreditCard1 = 10,

    CreditCard2 = 11,

    CreditCard3 = 12,

    CreditCard4 = 13,

    CreditCard5 = 14,

    CreditCard6 = 15,

    CreditCard7 = 16,

    CreditCard8 = 17,

    CreditCard9 = 18,

    CreditCard10 = 19,

    CreditCard11 = 20,

    CreditCard12 = 21,

    AviService = 50,

    DecliningBalance = 60,

    InsufficientFunds = 100,

    MixedPayment = 101,

    TagPayment = 102,

    ExternalRevenue = 400
}

public enum ResolveParkingCommand
{
    OpenGate,
    CloseGate,
    Vend,
    GateStatus,
}

public enum SearchType
{
    ByLicensePlate,
    ByExternalNumber,
    ByInternalNumber
}

public enum TibaAction
{
    GetMonthliesList,
    GetMonthlyDetails,
    UpdateMonthly
}

/// <summary>
/// None is 0, so an unset ValidationType reads as None.
/// </summary>
public enum ValidationType
{
    None,

    Amount,

    TimeOff,

    PercentageOff,

    DifferentRate,

    DifferentRateNoMinAmount,

    DifferentRateNoMinAmountNoVal
}
