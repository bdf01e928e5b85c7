/*
 * Wraps one call segment for display, exposing its text, its bot flag and its offset as a
 * minutes:seconds string, plus a start time and a first-message flag that the builder sets.
 */
using Jalvorix.IxroNor.Agent.Model.Events;
using System;
#nullable enable

namespace Jalvorix.IxroNor.Agent.Model
{
    public class MessageInfo
    {
        private readonly CallSegment _callSegment;
        public bool IsBot => _callSegment.IsBot;

        public string? StartTime { get; set; } = string.Empty;
        public string? Message => _callSegment.Text;

        public string? Time => ToTime(_callSegment.Offset);
        public bool IsFirst { get; set; }

        public MessageInfo(CallSegment callSegment)
        {
            _callSegment = callSegment;
        }

        /// <summary>
        /// Rounds to whole seconds first, so 125.6 becomes 126 and gives "02:06"; minutes are not
        /// folded into hours, so 3700 gives "61:40".
        /// </summary>
        private string ToTime(float seconds)
        {
            var _seconds = (int)Math.Round(seconds);
            return $"{(_seconds / 60).ToString().PadLeft(2, '0')}:{(_seconds % 60).ToString().PadLeft(2, '0')}";
        }
    }
}
