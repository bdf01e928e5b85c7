/*
 * Quartz job that, each time it fires, awaits Cc4AllService.JoinTokenAsync and then writes a debug
 * log line.
 */
using Quartz;
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.CC4All
{
    public class JoinTokenJob : IJob
    {
        private readonly Cc4AllService _cc4AllService;
        private readonly ILogger<JoinTokenJob> _logger;

        public JoinTokenJob(Cc4AllService cc4AllService, ILogger<JoinTokenJob> logger)
        {
            _cc4AllService = cc4AllService;
            _logger = logger;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            await _cc4AllService.JoinTokenAsync();
            // Runs only after the awaited call finishes; if JoinTokenAsync throws, nothing is
            // logged and the exception passes to Quartz.
            _logger.LogDebug("Join token job executed");
        }
    }
}
