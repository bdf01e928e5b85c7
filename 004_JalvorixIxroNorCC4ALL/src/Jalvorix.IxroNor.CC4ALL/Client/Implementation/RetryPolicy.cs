/*
 * Reconnect delays for the SignalR client: retries 0 to 4 wait 0 s, retries 5 to 9 wait 5 s, then
 * every retry waits 10 s. It never returns null, so reconnecting never stops.
 */
using Microsoft.AspNetCore.SignalR.Client;

namespace Jalvorix.IxroNor.CC4All.Client.Implementation;

public class RetryPolicy : IRetryPolicy
{
    public TimeSpan? NextRetryDelay(RetryContext retryContext) =>
        retryContext.PreviousRetryCount switch
        {
            var x when x < 5 => TimeSpan.FromSeconds(0),
            var x when x < 10 => TimeSpan.FromSeconds(5),
            _ => TimeSpan.FromSeconds(10)
        };
}
