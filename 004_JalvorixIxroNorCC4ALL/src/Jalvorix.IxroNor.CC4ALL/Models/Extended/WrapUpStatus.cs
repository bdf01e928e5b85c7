/*
 * Describes the wrap-up state of a session for an agent: the queue and agent references, the
 * presence and reason, the timer settings and the available wrap-up codes. Only some properties
 * carry an Information-level Log tag, among them the session id, SIP address, presence, reason and
 * default code.
 */
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models.Extended
{
    [LogFilterEnabled]
    public class WrapUpStatus
    {
        [Log(LogEventLevel.Information)]
        public string? SessionId { get; set; }

        public string? QueueRef { get; set; }

        public string? AgentRef { get; set; }

        [Log(LogEventLevel.Information)]
        public string? SipAddress { get; set; }

        /// <summary>
        /// A double with no unit stated in this class.
        /// </summary>
        public double WrapUpTimeInterval { get; set; }

        [Log(LogEventLevel.Information)]
        public PresenceAvailability Presence { get; set; }

        [Log(LogEventLevel.Information)]
        public string? Reason { get; set; }

        public bool WrapupTimerVisibility { get; set; }

        public bool IsLevelOneHidden { get; set; }

        public DateTime RecordDate { get; set; }

        /// <summary>
        /// Can be null when no default code is assigned.
        /// </summary>
        [Log(LogEventLevel.Information)]
        public WrapUpCodeDto? DefaultAssignedWrapUpCode { get; set; }

        /// <summary>
        /// Nullable, so readers must handle a missing list separately from an empty one.
        /// </summary>
        public IEnumerable<WrapUpCodeDto>? AllWrapUpCodesFromCollections { get; set; }
    }
}
