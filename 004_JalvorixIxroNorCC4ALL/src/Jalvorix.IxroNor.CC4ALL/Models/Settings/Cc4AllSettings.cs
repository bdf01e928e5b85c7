/*
 * Settings bound from the configuration section named by Section: URLs, DTMF delay and socket
 * timeout. SignalR, call-center and override strings default to empty, and ApiVersion defaults to
 * V1.
 */
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models.Settings;

[LogFilterEnabled]
public class Cc4AllSettings
{
    public const string Section = "CC4All";

    [LogAttribute]
    public string SocketUrl { get; set; }
    [LogAttribute]
    public string SignalRUrl { get; set; } = string.Empty;
    [LogAttribute]
    public string CallCenterApiUrl { get; set; } = string.Empty;
    /// <summary>
    /// 0 unless configured.
    /// </summary>
    [LogAttribute]
    public int DtmfToneDelayMs { get; set; }
    [LogAttribute]
    public int SocketIoTimeoutSeconds { get; set; }
    public string DeploymentKeyOverride { get; set; } = string.Empty;
        public string ApiVersion { get; set; } = "V1";
}
