using AutoMapper;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.Helpers;

public class SignalRProfile : Profile
{
    public SignalRProfile()
    {
        CreateMap<Lot, Lot>()
            .ForMember(l => l.RevenueControlManufacturer, o => o.Ignore());
        // skip updating RevenueControl, since it contains RevenueControlConfig property in database, while Agent model is using name Configuration
        // the mismatch leads to the displaying icons for all lane, when there is active lane

        CreateMap<Lane, Lane>();

        CreateMap<CallCenter, CallCenter>();

        // Self-maps for the other entities SignalrCollectionUpdater refreshes in place.
        CreateMap<Issue, Issue>();
        CreateMap<RuleSet, RuleSet>();
        CreateMap<Region, Region>();
        CreateMap<RevenueControl, RevenueControl>();
        CreateMap<TickerNotification, TickerNotification>();
        CreateMap<TicketStatus, TicketStatus>();
        CreateMap<ParkonectCredential, ParkonectCredential>();
        CreateMap<PowerAutomateIntegration, PowerAutomateIntegration>();
        CreateMap<LocationIFrameTab, LocationIFrameTab>();
    }
}
