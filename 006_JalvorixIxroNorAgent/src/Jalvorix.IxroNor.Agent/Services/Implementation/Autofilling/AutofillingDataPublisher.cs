/*
 * Builds vendor-specific autofill payloads from parking and charging records and broadcasts each
 * one through a single Prism event aggregator event. Every Publish method copies its inputs into a
 * mapping-data object, leaving a field null or default when its source is missing. It then
 * publishes that object paired with the Name constant of a vendor handler. The event is resolved
 * once in the constructor and shared by all methods, so subscribers of AutofillDataRecievedEvent
 * receive every vendor's data and can tell the payloads apart by that name.
 */
using Prism.Events;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne;
using Jalvorix.IxroNor.Shared.Contracts.Autofilling;
namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;

public class AutofillingDataPublisher : IAutofillingDataPublisher
{
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// This is the cached event instance; every publish method reuses it instead of looking it up
    /// again on each call.
    /// </summary>
    private readonly AutofillDataRecievedEvent _autofillDataEvent;

    public AutofillingDataPublisher(IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
        // GetEvent returns the aggregator's single instance for this event type, so resolving it
        // once here serves every later Publish.
        _autofillDataEvent = _eventAggregator.GetEvent<AutofillDataRecievedEvent>();
    }

    /// <summary>
    /// Flattens a charging site, station, session and port into Noodoe mapping data. Any argument
    /// may be null. Each field drawn from a null source becomes null, except
    /// StationMaintenanceMode, which falls back to false when the station or its settings are
    /// missing.
    /// </summary>
    public void PublishNoodoeAutofilling(Site? site, Station? station, ChargeSession? session, Port? port)
    {

        // Only the first connector of the port feeds the Connector fields, so a port with no
        // connectors leaves them all null. Amperage and Voltage take their Current readings.
        var data = new NoodoeMappingData
        {
            // Site related
            SiteId = site?.SiteID,
            SiteName = site?.Name,
            SiteCountry = site?.Country,
            SiteState = site?.State,
            SiteAddress = site?.Address,
            SiteDescription = site?.Description,
            SiteAccessType = site?.AccessType.ToString(),

            // Station related
            StationID = station?.StationID,
            StationSerialNumber = station?.SerialNumber,
            StationMaintenanceMode = station?.Settings?.MaintenanceMode ?? false,

            // Port related
            StationPortID = port?.PortID,
            StationPortStatus = port?.Status.ToString(),
            StationPortAmperage = port?.Amperage.Current,
            StationPortVoltage = port?.Voltage.Current,
            ConnectorType = port?.Connectors.FirstOrDefault()?.ConnectorType.ToString(),
            ConnectorDescription = port?.Connectors.FirstOrDefault()?.Description,
            ConnectorPowerType = port?.Connectors.FirstOrDefault()?.PowerType,
            ConnectorMaxAmperage = port?.Connectors.FirstOrDefault()?.MaxAmperage,
            ConnectorMaxVoltage = port?.Connectors.FirstOrDefault()?.MaxVoltage,

            // Charge session
            ChargeDuration = session?.ChargingInfo?.ChargeDuration,
            ChargeSessionID = session?.ChargeSessionID,
            DriverEmail = session?.Driver?.Email,
            EnergyDelivered = session?.ChargingInfo?.EnergyDelivered,
            SessionStartTime = session?.SessionStartTime,
            SessionEndTime = session?.SessionEndTime,
            PlugInTime = session?.ChargingInfo?.PlugInTime,
            PlugOutTime = session?.ChargingInfo?.PlugOutTime,
            OccupancyStartTime = session?.ChargingInfo?.OccupancyStartTime,
            OccupancyEndTime = session?.ChargingInfo?.OccupancyEndTime,

            // site contact
            ContactEmail = site?.Contact?.Email,
            ContactName = site?.Contact?.Name,
            ContactPhone = site?.Contact?.Phone
        };

        // The payload is paired with NoodoeAutofillDataHandler.Name so a receiver can pick the
        // handler that reads NoodoeMappingData.
        _autofillDataEvent.Publish(new(NoodoeAutofillDataHandler.Name, data));
    }

    /// <summary>
    /// Assembles FlashParcs data from a ticket lookup result and three command parameter sets. The
    /// ticket result is stored as given. The other three are copied field by field into new
    /// objects, so a null parameter set still produces a non-null sub-object whose fields are null.
    /// </summary>
    public void PublishFlashAutofilling(FlashParcsMappingShowTicketInfoResult showTicketInfoResult, FlashParcsMappingSetLostTicketCmdParams setLostTicketParams, FlashParcsMappingValidateCmdParams validateTicketParams, FlashParcsMappingPassBackCmdParams passBackSearcParams)
    {
        var data = new FlashParcsMappingData
        {
            ShowTicketInfoResult = showTicketInfoResult,
            SetLostTicketCmd = new FlashParcsMappingSetLostTicketCmdParams
            {
                Price = setLostTicketParams?.Price,
                EntryDateTime = setLostTicketParams?.EntryDateTime
            },
            Validation = new FlashParcsMappingValidateCmdParams
            {
                Ticket = validateTicketParams?.Ticket,
                Price = validateTicketParams?.Price
            },
            PassBack = new FlashParcsMappingPassBackCmdParams
            {
                AccountNumber = passBackSearcParams?.AccountNumber,
                TagNumber = passBackSearcParams?.TagNumber,
                MobileNumber = passBackSearcParams?.MobileNumber,
                ContactName = passBackSearcParams?.ContactName,
                UnitNumber = passBackSearcParams?.UnitNumber,
                EmailAddress = passBackSearcParams?.EmailAddress
            }
        };
        // Tagged with the FlashParcs handler name, whose GetValues accepts only
        // FlashParcsMappingData and throws for anything else.
        _autofillDataEvent.Publish(new(FlashParcsAutofillDataHandler.Name, data));
    }

    /// <summary>
    /// Copies an IPParking parker record into mapping data. A null parker yields an empty
    /// IPParkingMappingData.
    /// </summary>
    public void PublishIPParkingAutofilling(IPParkingParkerInfo parkerInfo)
    {
        // When the parker exists, Card and LicensePlate are always created even if the source has
        // none, so consumers see null fields rather than a missing object.
        // IsInternalNumberEncrypted defaults to false.
        var data = parkerInfo != null ? new IPParkingMappingData
        {
            ParkerInfo = new IPParkingMappingParkerInfo
            {
                AmountDue = parkerInfo.AmountDue,
                EndValidity = parkerInfo.EndValidity,
                EntryTerminal = parkerInfo.EntryTerminal,
                EntryTime = parkerInfo.EntryTime,
                Facility = parkerInfo.Facility,
                Identification = parkerInfo.Identification,
                IsPresent = parkerInfo.IsPresent,
                Name = parkerInfo.Name,
                StartValidity = parkerInfo.StartValidity,
                Status = parkerInfo.Status,
                Card = new IPParkingMappingCard
                {
                    EndValidity = parkerInfo.Card?.EndValidity,
                    StartValidity = parkerInfo.Card?.StartValidity,
                    Status = parkerInfo.Card?.Status,
                    ExternalNumber = parkerInfo.Card?.ExternalNumber,
                    InternalNumber = parkerInfo.Card?.InternalNumber,
                    IsInternalNumberEncrypted = parkerInfo.Card?.IsInternalNumberEncrypted ?? false,
                    Medium = parkerInfo.Card?.Medium,
                    Publisher = parkerInfo.Card?.Publisher,
                    RegistrationCode = parkerInfo.Card?.RegistrationCode,
                },
                LicensePlate = new IPParkingMappingLicensePlate
                {
                    Country = parkerInfo.LicensePlate?.Country,
                    Status = parkerInfo.LicensePlate?.Status,
                    StartValidity = parkerInfo.LicensePlate?.StartValidity,
                    EndValidity = parkerInfo.LicensePlate?.EndValidity,
                    Number = parkerInfo.LicensePlate?.Number
                }
            }
        }
        : new IPParkingMappingData();

        // Publishing happens after both branches, so a missing parker still raises the event,
        // carrying empty data.
        _autofillDataEvent.Publish(new(IPParkingAutofillDataHandler.Name, data));
    }

    /// <summary>
    /// Ticket number and price pass through unchanged as strings. MonthlyPass is always created and
    /// holds null fields when monthlyDetails is null.
    /// </summary>
    public void PublishTibaAutofilling(string ticketNumber, string price, TibaMonthlyDetails? monthlyDetails)
    {
        var data = new TibaMappingData
        {
            TicketNumber = ticketNumber,
            Price = price,
            // Monthly pass related
            MonthlyPass = new TibaMonthlyPassMappingData
            {
                FirstName = monthlyDetails?.FirstName,
                LastName = monthlyDetails?.LastName,
                CompanyID = monthlyDetails?.CompanyID,
                CompanyName = monthlyDetails?.CompanyName,
                MonthlyID = monthlyDetails?.MonthlyID,
                MonthlyPrice = monthlyDetails?.MonthlyPrice,
                RateID = monthlyDetails?.RateID
            }
        };
        _autofillDataEvent.Publish(new(TibaAutofillDataHandler.Name, data));
    }
    /// <summary>
    /// Maps a ParkChirp transaction together with its parker and subscription. The transaction's
    /// own members are read without a null check, so it must be supplied. The Parker and
    /// Subscription sub-objects are always created and hold nulls when the transaction lacks them.
    /// </summary>
    public void PublishParkChirpAutofilling(ParkchirpTransaction transaction)
    {
        var data = new ParkChirpMappingData
        {
            // transaction
            DateCreated = transaction.DateCreated,
            TransactionId = transaction.TransactionId,
            LicensePlateNumber = transaction.LicensePlateNumber,
            LicensePlateState = transaction.LicensePlateState,
            EndDate = transaction.EndDate,
            StartDate = transaction.StartDate,
            Type = transaction.Type,
            Color = transaction.Color,
            Model = transaction.Model,
            Make = transaction.Make,
            Decal = transaction.Decal,

            // parker
            Parker = new ParkChirpParkerMappingData
            {
                Id = transaction.Parker?.Id,
                FirstName = transaction.Parker?.FirstName,
                LastName = transaction.Parker?.LastName,
            },

            // Subscription
            Subscription = new ParkChirpSubscriptionMappingData
            {
                Id = transaction.Subscription?.Id,
                SubscriptionName = transaction.Subscription?.SubscriptionName,
                AccountId = transaction.Subscription?.AccountId
            }
        };

        _autofillDataEvent.Publish(new(ParkchirpAutofillDataHandler.Name, data));
    }

    /// <summary>
    /// Maps an Inex event to plate and transaction fields, converting TransactionId to its string
    /// form. The event must not be null, since its members are read directly.
    /// </summary>
    public void PublishInexAutofilling(InexEvent inexEvent)
    {
        var data = new InexMappingData
        {
            TransactionId = inexEvent.TransactionId.ToString(),
            LicensePlateNumber = inexEvent.PlateRead,
            LicensePlateState = inexEvent.PlateState,
            TransactionTimestamp = inexEvent.TransactionTimestamp
        };

        _autofillDataEvent.Publish(new(InexAutofillDataHandler.Name, data));
    }

    /// <summary>
    /// Builds ParkingBase data from up to four optional records plus a rate that is stored as
    /// given. Each optional record fills its own section only when present; an absent record leaves
    /// that section unset.
    /// </summary>
    public void PublishParkingBaseAutofilling(ParkingBaseTicket? ticketInfo, ParkingBaseMonthlyParker? monthlyAccount, ParkingBaseRate rate, ParkingBaseTicket? parkingEvent, ParkingBaseReservation? reservation)
    {
        var data = new ParkingBaseMappingData
        {
            Rate = rate
        };

        if (monthlyAccount != null)
        {
            // Permit and vehicle ids are converted to strings, and ValidationColor comes from the
            // account's Color.
            data.Monthly = new()
            {
                MonthlyAccountId = monthlyAccount.AccountId,
                MonthlyAccountNumber = monthlyAccount.AccountNumber,
                MonthlyParkerEmail = monthlyAccount.Email,
                MonthlyParkerName = monthlyAccount.Name,
                MonthlyParkerPhone = monthlyAccount.Phone,
                MonthlyPermitId = monthlyAccount.PermitId.ToString(),
                MonthlyPermitNumber = monthlyAccount.PermitNumber,
                MonthlyStatus = monthlyAccount.Status,
                MonthlyVehicleId = monthlyAccount.VehicleId.ToString(),
                MonthlyVehicleMake = monthlyAccount.Make,
                MonthlyVehicleModel = monthlyAccount.Model,
                MonthlyVehiclePlate = monthlyAccount.Plate,
                MonthlyVehicleState = monthlyAccount.State,
                ValidationColor = monthlyAccount.Color,
            };
        }

        if (ticketInfo != null)
        {
            // Money values use the F2 format, which gives two decimal places, so 12.5 becomes
            // 12.50 with the current culture's decimal separator. Times use MM/dd/yyyy hh:mm:sstt,
            // a 12-hour clock with the AM/PM mark placed directly after the seconds, so 14:05:09
            // appears as 02:05:09PM. A missing exit time becomes an empty string.
            data.TicketInfo = new()
            {
                AccountID = ticketInfo.AccountId,
                AccountNumber = ticketInfo.AccountNumber,
                AccountPaid = ticketInfo.AmountPaid.ToString("F2"),
                BalanceDue = ticketInfo.BalanceDue.ToString("F2"),
                CcLast4 = ticketInfo.CcLast4,
                EnterDateAndTime = ticketInfo.Enter.ToString("MM/dd/yyyy hh:mm:sstt"),
                ExitDateAndTime = ticketInfo.Exit == null ? string.Empty : ticketInfo.Exit.Value.ToString("MM/dd/yyyy hh:mm:sstt"),
                HotelName = ticketInfo.HotelName,
                HotelNote = ticketInfo.HotelNote,
                HotelRoomNumber = ticketInfo.HotelRoomNumber,
                HotelTicket = ticketInfo.HotelTicket,
                ParkerEmail = ticketInfo.Email,
                ParkerName = ticketInfo.Name,
                ParkerPermitId = ticketInfo.PermitId,
                PermitNumber = ticketInfo.PermitNumber,
                ParkerPhone = ticketInfo.Phone,
                RateCard = ticketInfo.RateCard,
                Status = ticketInfo.Status,
                TicketId = ticketInfo.TicketId.ToString(),
                TicketNumber = ticketInfo.TicketNumber,
                TotalDue = ticketInfo.TotalDue.ToString("F2"),
                ValidationCode = ticketInfo.ValidationCode,
                ValidationEnd = ticketInfo.ValidationEnd.ToString("MM/dd/yyyy hh:mm:sstt"),
                ValidationStart = ticketInfo.ValidationStart.ToString("MM/dd/yyyy hh:mm:sstt"),
                ValidationName = ticketInfo.ValidationName,
                VehicleColor = ticketInfo.Color,
                VehicleId = ticketInfo.VehicleId.ToString(),
                VehicleMake = ticketInfo.Make,
                VehicleModel = ticketInfo.Model,
                VehiclePlate = ticketInfo.Plate
            };
        }

        if (parkingEvent != null)
        {
            // This block runs after the ticketInfo block and assigns the same TicketInfo property.
            // When both ticketInfo and parkingEvent are given, the parking event's values replace
            // the ticket's. Here a missing exit time yields null rather than an empty string, and
            // VehicleId is assigned without ToString.
            data.TicketInfo = new()
            {
                AccountID = parkingEvent.AccountId,
                AccountNumber = parkingEvent.AccountNumber,
                AccountPaid = parkingEvent.AmountPaid.ToString("F2"),
                BalanceDue = parkingEvent.BalanceDue.ToString("F2"),
                CcLast4 = parkingEvent.CcLast4,
                EnterDateAndTime = parkingEvent.Enter.ToString("MM/dd/yyyy hh:mm:sstt"),
                ExitDateAndTime = parkingEvent.Exit == null ? null : parkingEvent.Exit.GetValueOrDefault().ToString("MM/dd/yyyy hh:mm:sstt"),
                HotelName = parkingEvent.HotelName,
                HotelNote = parkingEvent.HotelNote,
                HotelRoomNumber = parkingEvent.HotelRoomNumber,
                HotelTicket = parkingEvent.HotelTicket,
                ParkerEmail = parkingEvent.Email,
                ParkerName = parkingEvent.Name,
                ParkerPermitId = parkingEvent.PermitId,
                PermitNumber = parkingEvent.PermitNumber,
                ParkerPhone = parkingEvent.Phone,
                RateCard = parkingEvent.RateCard,
                Status = parkingEvent.Status,
                TicketId = parkingEvent.TicketId.ToString(),
                TicketNumber = parkingEvent.TicketNumber,
                TotalDue = parkingEvent.TotalDue.ToString("F2"),
                ValidationCode = parkingEvent.ValidationCode,
                ValidationEnd = parkingEvent.ValidationEnd.ToString("MM/dd/yyyy hh:mm:sstt"),
                ValidationStart = parkingEvent.ValidationStart.ToString("MM/dd/yyyy hh:mm:sstt"),
                ValidationName = parkingEvent.ValidationName,
                VehicleColor = parkingEvent.Color,
                VehicleId = parkingEvent.VehicleId,
                VehicleMake = parkingEvent.Make,
                VehicleModel = parkingEvent.Model,
                VehiclePlate = parkingEvent.Plate
            };
        }

        if (reservation != null)
        {
            // Check-in and check-out fall back to an empty string when absent, while a missing
            // Value stays null. Only the license plate is taken from VehicleInfo.
            data.Reservation = new()
            {
                ReservationId = reservation.VendorReservationId,
                CheckIn = reservation.CheckinTime?.ToString("MM/dd/yyyy hh:mm:sstt") ?? string.Empty,
                CheckOut = reservation.CheckoutTime?.ToString("MM/dd/yyyy hh:mm:sstt") ?? string.Empty,
                Status = reservation.Status,
                Value = reservation.Value?.ToString("F2"),
                Name = reservation.CustomerName,
                Email = reservation.CustomerEmail,
                Phone = reservation.CustomerPhone,
                LicensePlate = reservation.VehicleInfo?.VehicleLicensePlate
            };
        }

        _autofillDataEvent.Publish(new(ParkingBaseAutofillDataHandler.Name, data));
    }

    /// <summary>
    /// Combines an AmanoOne monthly item and a ticket search row into one credential record. Either
    /// input may be null. If both are given, the ticket row is applied second and overwrites
    /// FirstName and LastName, while the fields set only by the monthly item remain.
    /// </summary>
    public void PublishAmanoOneAutofilling(AmanoOneMonthliesListActionViewModel.AmanoOneMonthlyItem monthlyItem, AmanoOneShowTicketInfoViewModel.TicketResultItemViewModel searchTicketInfo)
    {
        var credentialInfo = new AmanoOneMappingCredentialInfo();

        if(monthlyItem != null)
        {
            credentialInfo.FirstName = monthlyItem.FirstName;
            credentialInfo.LastName = monthlyItem.LastName;
            credentialInfo.Company = monthlyItem.Company;
            credentialInfo.AccessGroupName = monthlyItem.AccessGroupName;
            // Prefers the phone number flagged primary and otherwise takes the first one; with no
            // phone numbers at all the result is null. The email and address lines below follow
            // the same rule.
            credentialInfo.Phone = monthlyItem.SearchItem?.PhoneNumbers?.Where(phone => phone.IsPrimary)?.FirstOrDefault()?.Value ?? monthlyItem.SearchItem?.PhoneNumbers?.FirstOrDefault()?.Value;
            credentialInfo.Email = monthlyItem.SearchItem?.Emails?.Where(email => email.IsPrimary)?.FirstOrDefault()?.Value ?? monthlyItem.SearchItem?.Emails?.FirstOrDefault()?.Value;
            credentialInfo.Address = AmanoOneExtensions.AddressToString(monthlyItem.SearchItem?.Addresses?.Where(adr => adr.IsPrimary)?.FirstOrDefault() 
                ?? monthlyItem.SearchItem?.Addresses?.FirstOrDefault());
        }

        if (searchTicketInfo != null)
        {
            credentialInfo.FirstName = searchTicketInfo.FirstName;
            credentialInfo.LastName = searchTicketInfo.LastName;
            credentialInfo.Credential = searchTicketInfo.Credential;
            credentialInfo.EntryTime = searchTicketInfo.EntryTime;
            credentialInfo.PaidTime = searchTicketInfo.PaidTime;
        }
        
        var data = new AmanoOneMappingData
        {
            CredentialInfo = credentialInfo
        };
        // The event is published even when both inputs are null, carrying a credential record with
        // nothing copied into it.
        _autofillDataEvent.Publish(new(AmanoOneAutofillDataHandler.Name, data));
    }

}
