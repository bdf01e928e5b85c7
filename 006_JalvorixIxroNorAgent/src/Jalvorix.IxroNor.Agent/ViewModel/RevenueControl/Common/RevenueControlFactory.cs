/*
 * Creates the view model for a lot's revenue-control vendor. CreateViewModel first rejects a null
 * manufacturer and builds one RatesProcessor. It then lower-cases the manufacturer name and
 * matches it against the vendor constants. Each match builds that vendor's view model with its own
 * set of injected services, a new RevenueAnalyticsTracker labelled with the vendor's display name,
 * and ten capability flags copied from the manufacturer record. Any other name, including a null
 * one, ends in NotSupportedException.
 */
using System;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Amano;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Dataparc;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Flowbird;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.IPParking;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ResolveParking;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Tiba;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Zeag;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common
{
    /// <summary>
    /// Holds services injected once and passes different subsets of them to each vendor view model.
    /// It keeps no per-call state, so one instance can create view models again and again.
    /// </summary>
    public class RevenueControlFactory : IRevenueControlFactory
    {
        /// <summary>
        /// Each key is compared with manufacturer.Name after ToLower, so it must stay lower-case
        /// and match exactly, spaces included. "Amano McGann" lowers to "amano mcgann" and matches,
        /// but "AmanoMcGann" or a name with a trailing space falls through to the default branch.
        /// </summary>
        public const string TibaVendor = "tiba";
        public const string FlashParcsVendor = "flashparcs";
        public const string ZeagVendor = "zeag";
        public const string AmanoVendor = "amano mcgann";
        public const string DataParkVendor = "datapark";
        public const string AmanoOneVendor = "amano one";
        public const string IPParkingVendor = "ipparking";
        public const string FlowbirdVendor = "flowbird";
        public const string ParkingBaseVendor = "parking base";
        public const string ResolveParkingVendor = "resolve parking";
        
        /// <summary>
        /// Shared by every tracker the factory creates; each tracker adds its own vendor label.
        /// </summary>
        private readonly IAnalyticsTrackerService _analyticsTracker;
        private readonly IWpfNotificationsService _wpfNotifications;
        /// <summary>
        /// Passed to every tracker so events can read the current call. Of the view models, only
        /// Flowbird receives it directly.
        /// </summary>
        private readonly ICallService _callService;
        private readonly ILocationClient _locationClient;
        private readonly ILogger<RevenueControlFactory> _logger;
        /// <summary>
        /// Given to the Tiba, FlashParcs, Amano One, IPParking and Parking Base view models; the
        /// other vendors are built without it.
        /// </summary>
        private readonly IAutofillingDataPublisher _autofillingDataPublisher;
        /// <summary>
        /// Only the FlashParcs, IPParking and Parking Base view models receive the time offset
        /// provider.
        /// </summary>
        private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;
        /// <summary>
        /// Used only by the IPParking view model, which also alone receives the authentication
        /// service.
        /// </summary>
        private readonly IIPParkingCommandService _ipParkingCommandService;
        private readonly IAuthenticationService _authenticationService;


        public RevenueControlFactory(IAnalyticsTrackerService analyticsTracker, 
            IWpfNotificationsService wpfNotifications, ICallService callService, ILocationClient locationClient, 
            ILogger<RevenueControlFactory> logger, IAutofillingDataPublisher autofillingDataPublisher,
            ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider, IIPParkingCommandService ipParkingCommandService,
            IAuthenticationService authenticationService)
        {
            _analyticsTracker = analyticsTracker;
            _wpfNotifications = wpfNotifications;
            _callService = callService;
            _locationClient = locationClient;
            _logger = logger;
            _autofillingDataPublisher = autofillingDataPublisher;
            _callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
            _ipParkingCommandService = ipParkingCommandService;
            _authenticationService = authenticationService;
        }

        /// <summary>
        /// lane goes only to the DataPark, Amano One, IPParking, Flowbird, Parking Base and Resolve
        /// Parking view models. Tiba, FlashParcs, Zeag and Amano McGann are built with the lot
        /// alone.
        /// </summary>
        public IRevenueControlModel CreateViewModel(Model.RevenueControl manufacturer, IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, Lot lot, Lane lane, int locationTimeZoneOffset)
        {
            // Checked first, before any object is built, so a null manufacturer stops here with
            // ArgumentNullException.
            if (manufacturer == null)
            {
                throw new ArgumentNullException(nameof(manufacturer), "Revenue control manufactirer should be not null");
            }

            // Built once before the switch and handed to whichever view model is chosen. It is
            // also built for an unsupported name, just before the exception is thrown.
            var ratesProcessor = new RatesProcessor(revenueControlClient, _locationClient, manufacturer, lot, _logger, revenueControlSettings);

            // A null Name makes the switch value null. That matches no case and reaches the
            // default branch.
            switch (manufacturer.Name?.ToLower())
            {
                // Tiba gets the lot, logger and autofilling publisher but no lane. The capability
                // flags are mapped with changed names, for example CanOpenGate to
                // IsVendGateEnabled. In every branch the object initializer runs after the
                // constructor, so these flags are still unset while the constructor body runs.
                case TibaVendor:
                    return new TibaRevenueControlViewModel(revenueControlClient, revenueControlSettings, ratesProcessor, new RevenueAnalyticsTracker("Tiba", _analyticsTracker, _callService), _wpfNotifications, lot, _logger, _autofillingDataPublisher)
                    {
                        IsVendGateEnabled = manufacturer.CanOpenGate,
                        IsShowTicketInfoEnabled = manufacturer.CanShowTicketInfo,
                        IsValidateTicketEnabled = manufacturer.CanValidateTicket,
                        IsSetPriceEnabled = manufacturer.CanSetPrice,
                        IsCloseGateEnabled = manufacturer.CanCloseGate,
                        IsSetLostTicketEnabled = manufacturer.CanSetLostTicket,
                        IsSwallowTicketEnabled = manufacturer.CanSwallowTicket,
                        IsEjectTicketEnabled = manufacturer.CanEjectTicket,
                        IsExecuteActionEnabled = manufacturer.CanExecuteAction,
                        IsMonthlyPassEnabled = manufacturer.CanMonthlyPass
                    };
                // The key flashparcs maps to the analytics label Flash, so the reported Provider
                // differs from the key. Among the vendors built without a lane, this is the only
                // one that receives the time offset provider, passed after the lot.
                case FlashParcsVendor:
                    return new FlashParcsRevenueControlViewModel(revenueControlClient, revenueControlSettings, ratesProcessor, new RevenueAnalyticsTracker("Flash", _analyticsTracker, _callService), _wpfNotifications, _logger, _autofillingDataPublisher, lot, _callCenterTimeOffsetProvider)
                    {
                        IsVendGateEnabled = manufacturer.CanOpenGate,
                        IsShowTicketInfoEnabled = manufacturer.CanShowTicketInfo,
                        IsValidateTicketEnabled = manufacturer.CanValidateTicket,
                        IsSetPriceEnabled = manufacturer.CanSetPrice,
                        IsCloseGateEnabled = manufacturer.CanCloseGate,
                        IsSetLostTicketEnabled = manufacturer.CanSetLostTicket,
                        IsSwallowTicketEnabled = manufacturer.CanSwallowTicket,
                        IsEjectTicketEnabled = manufacturer.CanEjectTicket,
                        IsExecuteActionEnabled = manufacturer.CanExecuteAction,
                        IsMonthlyPassEnabled = manufacturer.CanMonthlyPass
                    };
                // Zeag gets the smallest set of arguments: client, settings, rates processor,
                // tracker, notifications, lot and logger.
                case ZeagVendor:
                    return new ZeagRevenueControlViewModel(revenueControlClient, revenueControlSettings, ratesProcessor, new RevenueAnalyticsTracker("Zeag", _analyticsTracker, _callService), _wpfNotifications, lot, _logger)
                    {
                        IsVendGateEnabled = manufacturer.CanOpenGate,
                        IsShowTicketInfoEnabled = manufacturer.CanShowTicketInfo,
                        IsValidateTicketEnabled = manufacturer.CanValidateTicket,
                        IsSetPriceEnabled = manufacturer.CanSetPrice,
                        IsCloseGateEnabled = manufacturer.CanCloseGate,
                        IsSetLostTicketEnabled = manufacturer.CanSetLostTicket,
                        IsSwallowTicketEnabled = manufacturer.CanSwallowTicket,
                        IsEjectTicketEnabled = manufacturer.CanEjectTicket,
                        IsExecuteActionEnabled = manufacturer.CanExecuteAction,
                        IsMonthlyPassEnabled = manufacturer.CanMonthlyPass
                    };
                // The key amano mcgann maps to the label Amano McGANN. Changing the label changes
                // the Provider value in every event this view model reports.
                case AmanoVendor:
                    return new AmanoMcGannRevenueControlViewModel(revenueControlClient, revenueControlSettings, ratesProcessor, new RevenueAnalyticsTracker("Amano McGANN", _analyticsTracker, _callService), _wpfNotifications, lot, _logger)
                    {
                        IsVendGateEnabled = manufacturer.CanOpenGate,
                        IsShowTicketInfoEnabled = manufacturer.CanShowTicketInfo,
                        IsValidateTicketEnabled = manufacturer.CanValidateTicket,
                        IsSetPriceEnabled = manufacturer.CanSetPrice,
                        IsCloseGateEnabled = manufacturer.CanCloseGate,
                        IsSetLostTicketEnabled = manufacturer.CanSetLostTicket,
                        IsSwallowTicketEnabled = manufacturer.CanSwallowTicket,
                        IsEjectTicketEnabled = manufacturer.CanEjectTicket,
                        IsExecuteActionEnabled = manufacturer.CanExecuteAction,
                        IsMonthlyPassEnabled = manufacturer.CanMonthlyPass
                    };
                // The key datapark creates a DataparcRevenueControlViewModel labelled DataPark.
                // This is the first branch in the switch that passes the lane, after the lot.
                case DataParkVendor:
                    return new DataparcRevenueControlViewModel(revenueControlClient, revenueControlSettings, ratesProcessor, new RevenueAnalyticsTracker("DataPark", _analyticsTracker, _callService), _wpfNotifications, lot, lane, _logger)
                    {
                        IsVendGateEnabled = manufacturer.CanOpenGate,
                        IsShowTicketInfoEnabled = manufacturer.CanShowTicketInfo,
                        IsValidateTicketEnabled = manufacturer.CanValidateTicket,
                        IsSetPriceEnabled = manufacturer.CanSetPrice,
                        IsCloseGateEnabled = manufacturer.CanCloseGate,
                        IsSetLostTicketEnabled = manufacturer.CanSetLostTicket,
                        IsSwallowTicketEnabled = manufacturer.CanSwallowTicket,
                        IsEjectTicketEnabled = manufacturer.CanEjectTicket,
                        IsExecuteActionEnabled = manufacturer.CanExecuteAction,
                        IsMonthlyPassEnabled = manufacturer.CanMonthlyPass
                    };
                // Amano One receives the lane and the autofilling publisher. It is told apart from
                // the Amano McGann branch only by the second word of the lowered name.
                case AmanoOneVendor:
                    return new AmanoOneRevenueControlViewModel(revenueControlClient, revenueControlSettings, ratesProcessor, new RevenueAnalyticsTracker("Amano One", _analyticsTracker, _callService), _wpfNotifications, lot, lane, _logger, _autofillingDataPublisher)
                    {
                        IsVendGateEnabled = manufacturer.CanOpenGate,
                        IsShowTicketInfoEnabled = manufacturer.CanShowTicketInfo,
                        IsValidateTicketEnabled = manufacturer.CanValidateTicket,
                        IsSetPriceEnabled = manufacturer.CanSetPrice,
                        IsCloseGateEnabled = manufacturer.CanCloseGate,
                        IsSetLostTicketEnabled = manufacturer.CanSetLostTicket,
                        IsSwallowTicketEnabled = manufacturer.CanSwallowTicket,
                        IsEjectTicketEnabled = manufacturer.CanEjectTicket,
                        IsExecuteActionEnabled = manufacturer.CanExecuteAction,
                        IsMonthlyPassEnabled = manufacturer.CanMonthlyPass
                    };
                // IPParking takes the longest argument list. On top of lot and lane, it gets the
                // autofilling publisher, the IPParking command service, the authentication service
                // and the time offset provider, in that order.
                case IPParkingVendor:
                    return new IPParkingRevenueControlViewModel(revenueControlClient, revenueControlSettings, ratesProcessor, new RevenueAnalyticsTracker("IPParking", _analyticsTracker, _callService), _wpfNotifications, lot, lane, _logger, _autofillingDataPublisher, _ipParkingCommandService, _authenticationService, _callCenterTimeOffsetProvider)
                    {
                        IsVendGateEnabled = manufacturer.CanOpenGate,
                        IsShowTicketInfoEnabled = manufacturer.CanShowTicketInfo,
                        IsValidateTicketEnabled = manufacturer.CanValidateTicket,
                        IsSetPriceEnabled = manufacturer.CanSetPrice,
                        IsCloseGateEnabled = manufacturer.CanCloseGate,
                        IsSetLostTicketEnabled = manufacturer.CanSetLostTicket,
                        IsSwallowTicketEnabled = manufacturer.CanSwallowTicket,
                        IsEjectTicketEnabled = manufacturer.CanEjectTicket,
                        IsExecuteActionEnabled = manufacturer.CanExecuteAction,
                        IsMonthlyPassEnabled = manufacturer.CanMonthlyPass
                    };
                // Flowbird is the only view model given ICallService directly, as its third
                // argument, besides the tracker built here that also holds it.
                case FlowbirdVendor:
                    return new FlowbirdRevenueControlViewModel(revenueControlClient, revenueControlSettings, _callService, ratesProcessor, new RevenueAnalyticsTracker("Flowbird", _analyticsTracker, _callService), _wpfNotifications, lot, lane, _logger)
                    {
                        IsVendGateEnabled = manufacturer.CanOpenGate,
                        IsShowTicketInfoEnabled = manufacturer.CanShowTicketInfo,
                        IsValidateTicketEnabled = manufacturer.CanValidateTicket,
                        IsSetPriceEnabled = manufacturer.CanSetPrice,
                        IsCloseGateEnabled = manufacturer.CanCloseGate,
                        IsSetLostTicketEnabled = manufacturer.CanSetLostTicket,
                        IsSwallowTicketEnabled = manufacturer.CanSwallowTicket,
                        IsEjectTicketEnabled = manufacturer.CanEjectTicket,
                        IsExecuteActionEnabled = manufacturer.CanExecuteAction,
                        IsMonthlyPassEnabled = manufacturer.CanMonthlyPass
                    };
                // Parking Base receives the autofilling publisher and then the time offset
                // provider after the logger. Its key has a space, so a name lowered to parkingbase
                // would not match.
                case ParkingBaseVendor:
                    return new ParkingBaseRevenueControlViewModel(revenueControlClient, revenueControlSettings, ratesProcessor, new RevenueAnalyticsTracker("Parking Base", _analyticsTracker, _callService), _wpfNotifications, lot, lane, _logger, _autofillingDataPublisher, _callCenterTimeOffsetProvider)
                    {
                        IsVendGateEnabled = manufacturer.CanOpenGate,
                        IsShowTicketInfoEnabled = manufacturer.CanShowTicketInfo,
                        IsValidateTicketEnabled = manufacturer.CanValidateTicket,
                        IsSetPriceEnabled = manufacturer.CanSetPrice,
                        IsCloseGateEnabled = manufacturer.CanCloseGate,
                        IsSetLostTicketEnabled = manufacturer.CanSetLostTicket,
                        IsSwallowTicketEnabled = manufacturer.CanSwallowTicket,
                        IsEjectTicketEnabled = manufacturer.CanEjectTicket,
                        IsExecuteActionEnabled = manufacturer.CanExecuteAction,
                        IsMonthlyPassEnabled = manufacturer.CanMonthlyPass
                    };
                // The key resolve parking maps to the label ResolveParking, written without the
                // space.
                case ResolveParkingVendor:
                    return new ResolveParkingRevenueControlViewModel(revenueControlClient, revenueControlSettings, ratesProcessor, new RevenueAnalyticsTracker("ResolveParking", _analyticsTracker, _callService), _wpfNotifications, lot, lane, _logger)
                    {
                        IsVendGateEnabled = manufacturer.CanOpenGate,
                        IsShowTicketInfoEnabled = manufacturer.CanShowTicketInfo,
                        IsValidateTicketEnabled = manufacturer.CanValidateTicket,
                        IsSetPriceEnabled = manufacturer.CanSetPrice,
                        IsCloseGateEnabled = manufacturer.CanCloseGate,
                        IsSetLostTicketEnabled = manufacturer.CanSetLostTicket,
                        IsSwallowTicketEnabled = manufacturer.CanSwallowTicket,
                        IsEjectTicketEnabled = manufacturer.CanEjectTicket,
                        IsExecuteActionEnabled = manufacturer.CanExecuteAction,
                        IsMonthlyPassEnabled = manufacturer.CanMonthlyPass
                    };
                // The message uses the original, un-lowered Name. A null Name interpolates as an
                // empty string, giving empty quotes.
                default:
                    throw new NotSupportedException($"Revenue control '{manufacturer.Name}' is not supported.");
            }
        }
    }
}
