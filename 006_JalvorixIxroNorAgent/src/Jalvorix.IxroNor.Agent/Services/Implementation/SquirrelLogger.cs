/*
 * Adapts Squirrel's internal logger interface to Microsoft.Extensions.Logging, so library messages
 * reach the host's logging pipeline.
 */
using Microsoft.Extensions.Logging;
using System.ComponentModel;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class SquirrelLogger : Squirrel.SimpleSplat.ILogger
    {
        private readonly Microsoft.Extensions.Logging.ILogger<SquirrelLogger> _logger;

        public SquirrelLogger(Microsoft.Extensions.Logging.ILogger<SquirrelLogger> logger)
        {
            _logger = logger;
        }

        public Squirrel.SimpleSplat.LogLevel Level { get; set; }

        public void Write([Localizable(false)] string message, Squirrel.SimpleSplat.LogLevel logLevel)
        {
            // The logLevel argument is ignored, and every Squirrel message is written at Debug.
            _logger.LogDebug(message);
        }
    }
}
