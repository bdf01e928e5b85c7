/*
 * Extends LoginData with company, tenant and session expiry values; only TenantId is tagged for
 * Information-level logging.
 */
using Jalvorix.IxroNor.Common.Logging;
using Serilog.Events;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;
[LogFilterEnabled]
public class ExtendedLoginData : LoginData
{
    public string CompanyId { get; set; }
    public long SessionExpiryTimestamp { get; set; }
    [Log(LogEventLevel.Information)]
    public string TenantId { get; set; }
}
