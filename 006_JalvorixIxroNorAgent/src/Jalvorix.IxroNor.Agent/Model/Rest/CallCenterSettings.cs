/*
 * Call center settings response; Type is written and read as the enum member's name, and the URL
 * and key fields stay null when absent.
 */
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Common.Models;

namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class CallCenterSettings : Response
{
    /// <summary>
    /// JsonStringEnumConverter maps the enum to its member name, so renaming a member breaks
    /// matching with JSON that uses the old name.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public CCType Type { get; set; }
    public string? SoftPhoneAppUrl { get; set; }
    public string? SipServerWebRtcUrl { get; set; }
    public string? Cc4AllDeploymentKey { get; set; }
    public string? Cc4AllExtendedDeploymentKey { get; set; }
}
