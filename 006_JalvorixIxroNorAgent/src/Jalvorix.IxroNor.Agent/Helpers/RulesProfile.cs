/*
 * AutoMapper profile that copies an Issue into a LotIssue and clones Field and Problem instances,
 * leaving LotIssue.Fields and each Field's TabIndex and IsRequired unset by the map.
 */
using AutoMapper;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.Helpers;

public class RulesProfile : Profile
{
    public RulesProfile()
    {
        CreateMap<Issue, LotIssue>()
            .ForMember(m => m.Fields, o => o.Ignore());

        CreateMap<Field, Field>()
            .ForMember(m => m.TabIndex, o => o.Ignore())
            .ForMember(m => m.IsRequired, o => o.Ignore());

        CreateMap<Problem, Problem>();
    }
}
