/*
 * Tells whether a call service, which may be null, has the IxroNor_IPT type name, compared without
 * regard to case; null gives false.
 */
using Jalvorix.IxroNor.Common.Models;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public static class CallServiceExtensions
{
    public static bool IsIxroNorSIP(this ICallService callService)
    {
        return callService?.CallServiceType.Equals(CCType.IxroNor_IPT.ToString(), StringComparison.InvariantCultureIgnoreCase) ?? false;
    }
}
