/*
 * Mutable record of one call: caller, session and conversation key, the stage timestamps, routing
 * ids and several flags. Every property except IsV2Cc4All and IsTransferred carries an
 * Information-level Log attribute under the class's LogFilterEnabled marker.
 */
using System.Diagnostics.CodeAnalysis;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.Agent.Model
{
    [LogFilterEnabled]
    public class Call
    {
        [Log(Serilog.Events.LogEventLevel.Information)]
        public string? CallerUri { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public string? CallerName { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public string? SessionId { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public string? ConversationKey { get; set; }
        /// <summary>
        /// Started, Accepted, WrappedUp and Ended are nullable, so each stage stays null until
        /// something sets it; EndedLocal is a separate field and is not derived from Ended here.
        /// </summary>
        [Log(Serilog.Events.LogEventLevel.Information)]
        public DateTime? Started { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public DateTime? Accepted { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public DateTime? WrappedUp { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public DateTime? Ended { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public DateTime? EndedLocal { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public string? CallCenter { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public string? ScenarioId { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public string? QueueId { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public string? StationId { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public bool IsManualCall { get; set; }
        /// <summary>
        /// Unlike the other timestamps this is a non-nullable DateTimeOffset, so when unset it
        /// reads as default(DateTimeOffset), not null; check IsManualCall before relying on it.
        /// </summary>
        [Log(Serilog.Events.LogEventLevel.Information)]
        public DateTimeOffset ManualCallWrapupStarted { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public bool IsCallTerminated { get; set; }
        [Log(Serilog.Events.LogEventLevel.Information)]
        public string? AgentId { get; set; }
        public bool IsV2Cc4All { get; set; }
        public bool IsTransferred { get; set; }
    }
}
