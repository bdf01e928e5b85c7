/*
 * Supplies whole-hour UTC offsets for time zone names. Each name is converted through
 * TimeZoneHelper and TZConvert, and a null or empty name falls back to a global default. That
 * default is worked out on the first read of GlobalDefaultTimeOffset: the global region's call
 * center time zone comes first, then the app settings time zone, then zero. The result is cached
 * in a field for later reads.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Jalvorix.IxroNor.Agent.Settings;
using Jalvorix.Utils.Core.Helpers;
using Jalvorix.Utils.Core.TimeService;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public class CallCenterTimeOffsetProvider : ICallCenterTimeOffsetProvider
{
    private readonly ILogger<CallCenterTimeOffsetProvider> _logger;
    private readonly AppSettings _appSettings;
    private readonly ICallCenterService _callCenterService;
    private readonly IRegionService _regionService;
    /// <summary>
    /// Null until GetDefaultTimeOffset first runs; after that, GlobalDefaultTimeOffset returns this
    /// value without querying the services again.
    /// </summary>
    private int? _globalDefaultTimeOffset = null;

    public CallCenterTimeOffsetProvider(
        ILogger<CallCenterTimeOffsetProvider> logger,
        IOptions<AppSettings> appSettings,
        ICallCenterService callCenterService,
        IRegionService regionService)
    {
        _logger = logger;
        _appSettings = appSettings.Value;
        _callCenterService = callCenterService;
        _regionService = regionService;
    }

    /// <inheritdoc />
    public int GlobalDefaultTimeOffset => _globalDefaultTimeOffset ?? GetDefaultTimeOffset();

    /// <inheritdoc />
    public int GetTZRelatedTimeOffset(string? timeZone, DateTimeOffset dateTimeOffset)
    {
        if (!string.IsNullOrEmpty(timeZone))
        {
            var timezone = TimeZoneHelper.ConvertSystemTimeZoneName(timeZone);
            var tz = TimeZoneConverter.TZConvert.GetTimeZoneInfo(timezone);
            // This is the offset valid at the given instant, so daylight saving counts. Hours
            // drops the minutes, so a +05:30 zone gives 5 and a -03:30 zone gives -3.
            return tz.GetUtcOffset(dateTimeOffset).Hours;
        }

        return GlobalDefaultTimeOffset;
    }

    /// <inheritdoc />
    public int GetTZOffset(string? timeZone)
    {
        if (!string.IsNullOrEmpty(timeZone))
        {
            var timezone = TimeZoneHelper.ConvertSystemTimeZoneName(timeZone);
            var tz = TimeZoneConverter.TZConvert.GetTimeZoneInfo(timezone);
            // Unlike GetTZRelatedTimeOffset, this uses the standard offset and ignores daylight
            // saving: a zone at +01:00 in winter and +02:00 in summer gives 1 all year.
            return tz.BaseUtcOffset.Hours;
        }

        return GlobalDefaultTimeOffset;
    }

    private int GetDefaultTimeOffset()
    {
        _logger.LogInformation("Call centers time offset provider reading default time...");

        // Only the first call center in the global region is looked at; with no global region
        // there is none.
        var defaultCallCenter = _regionService.GlobalRegion != null
            ? _callCenterService.CallCenters.FirstOrDefault(cc => cc.RegionId == _regionService.GlobalRegion.Id)
            : null;

        // If that call center has no time zone, the app settings zone is used rather than another
        // call center's; with neither, the default is 0.
        var globalDefaultTimeOffset = defaultCallCenter != null && !string.IsNullOrEmpty(defaultCallCenter.TimeZone)
            ? defaultCallCenter.TimeZone.GetCurrentUtcOffset()
            : string.IsNullOrEmpty(_appSettings.TimeZone)
                ? 0
                : _appSettings.TimeZone.GetCurrentUtcOffset();

        _logger.LogInformation(
            $"Call centers default time offset is '{globalDefaultTimeOffset}'");
        _globalDefaultTimeOffset = globalDefaultTimeOffset;

        return globalDefaultTimeOffset;
    }
}
