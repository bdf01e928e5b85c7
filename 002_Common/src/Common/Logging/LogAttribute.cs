/*
 * Marks a property with the highest event level at which the filter keeps it; the default, Fatal,
 * keeps it at every level.
 */
using Serilog.Events;
using System;

namespace Jalvorix.IxroNor.Common.Logging
{
    [AttributeUsage(AttributeTargets.Property)]
    public class LogAttribute : Attribute
    {
        public LogEventLevel Level { get; private set; }

        public LogAttribute() : this(LogEventLevel.Fatal)
        {
        }

        public LogAttribute(LogEventLevel level)
        {
            this.Level = level;
        }
    }
}
