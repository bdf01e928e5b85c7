using System;
using Jalvorix.IxroNor.Common.Logging;
using Serilog.Events;

namespace Jalvorix.IxroNor.MultiVideoStream.Rtsp;

[LogFilterEnabled]
public class RtspVideoStreamSetting : VideoStreamSettingBase
{
    /// <summary>
    /// Gets or sets the ip address.
    /// </summary>
    [Log(LogEventLevel.Information)]
    public string Address { get; set; }
    /// <summary>
    /// Gets or sets the username.
    /// </summary>
    [Log(LogEventLevel.Information)]
    public string UserName { get; set; }
    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Transport protocol.
    /// </summary>
    [Log(LogEventLevel.Information)]
    public RtspTransport Transport { get; set; }

    [Log(LogEventLevel.Information)]
    public long LotId { get; set; }
    [Log(LogEventLevel.Information)]
    public new string? LotName { get => base.LotName; set => base.LotName = value; }

    [Log(LogEventLevel.Information)]
    public new string? LaneName { get => base.LaneName; set => base.LaneName = value; }

    [Log(LogEventLevel.Information)]
    public string? CallId { get; set; }

    [Log(LogEventLevel.Information)]
    public bool SaveVideo { get; set; }

    /// <summary>
    /// Gets a value indicating whether the setting is valid.
    /// </summary>
    public bool IsValid
    {
        get
        {
            if (string.IsNullOrWhiteSpace(Address))
                return false;

            if (string.IsNullOrWhiteSpace(Password))
                return false;

            return !string.IsNullOrWhiteSpace(UserName);
        }
    }

    /// <summary>
    /// Get encoded URI.
    /// </summary>
    /// <returns>Encoded URI.</returns>
    public Uri GetEncodedUri()
    {
        var cleanAddress = Address!.Trim();
        const string rtspPrefix = "rtsp://";
        if (cleanAddress.StartsWith(rtspPrefix, StringComparison.OrdinalIgnoreCase))
        {
            cleanAddress = cleanAddress.Substring(rtspPrefix.Length);
        }

        var encodedUser = Uri.EscapeDataString(UserName!);
        var encodedPassword = Uri.EscapeDataString(Password!);
        return new Uri($"{rtspPrefix}{encodedUser}:{encodedPassword}@{cleanAddress}");
    }
}
