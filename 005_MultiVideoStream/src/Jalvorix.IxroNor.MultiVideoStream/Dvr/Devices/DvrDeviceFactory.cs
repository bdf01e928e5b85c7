/*
 * Chooses the device class for a DVR setting by its manufacturer name. It returns null when the
 * setting fails validation or the name is not recognised.
 */
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.DvrSdk;

namespace Jalvorix.IxroNor.MultiVideoStream.Dvr.Devices;

public class DvrDeviceFactory : IDvrDeviceFactory
{
    private readonly ILogger<IDvrDevice> _logger;
    private readonly ITimeProvider _timeProvider;

    public DvrDeviceFactory(ILogger<IDvrDevice> logger, ITimeProvider timeProvider)
    {
        _logger = logger;
        _timeProvider = timeProvider;
    }

    public IDvrDevice? CreateDevice(DvrVideoStreamSetting settings)
    {
        if (string.IsNullOrWhiteSpace(settings.Manufacturer))
        {
            // A blank manufacturer is filled in on the passed settings object itself, before
            // validation. That makes IsValid's manufacturer check pass and selects the
            // NETClient-based class.
            settings.Manufacturer = "Jalvorix";
        }
        if (!settings.IsValid)
        {
            _logger.LogInformation("Invalid dvr settings: {@settings}, video stream would not be perform", settings);
            return null;
        }
        // The name is upper-cased first, so "dahua" and "Dahua" both match. The default name and
        // DAHUA build the same class.
        return settings.Manufacturer.ToUpper() switch
        {
            "DAHUA" => new Dahua(settings, _logger, _timeProvider),
            "JALVORIX" => new Dahua(settings, _logger, _timeProvider),
            "SPECO" => new Speco(settings, _logger),
            _ => null
        };
    }
}
