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
    }
}
