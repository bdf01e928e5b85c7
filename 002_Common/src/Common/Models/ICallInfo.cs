/*
 * Defines the call data that the event types share, plus the call-centre type enum.
 */
using System;

namespace Jalvorix.IxroNor.Common.Models
{
    public interface ICallInfo
    {
        CCType CallCenterType { get; set; }
        string SessionId { get; set; }
        string CallId { get; set; }
        DateTime StartDate { get; set; }
        DateTime MessageDate { get; set; }
        string CallerUri { get; set; }
        string CallerName { get; set; }
        string CalleeUri { get; set; }
        Object OriginalSource { get; set; }
        bool IsTransferred { get; set; }

    }

    /// <summary>
    /// Members take implicit values from 0 in order, so inserting or moving one renumbers every
    /// member after it.
    /// </summary>
    public enum CCType{ CC4AllExt, IxroNorSIP, Genesys, CC4All, Manual,
        // CC4All call-session types (004)
        Agent, SERVICE, OMNICHANNEL,
        // call-centre types the IxroNor server sends (006)
        IxroNor, IxroNor_IPT, Cc4All_Extended, Softphone, UnifiedX }
}
