#nullable enable
using System;

namespace Jalvorix.IxroNor.Agent.Model;

/// <summary>
/// SignalR client registration info used by the Agent when connecting to the IxroNor backend hub.
/// </summary>
public class SignalRClientInfo
{
    /// <summary>
    /// These are public fields, not properties. GroupName starts as "Agent" and ClientType as 0.
    /// </summary>
    public int ClientType;

    public string GroupName = "Agent";
    public string? ConnectionId { get; set; }

    public string? Version { get; set; }
    public string? AgentStatus { get; set; }
    public string? OsVersion { get; set; }
    public string? Architecture { get; set; }
    public string? ComputerName { get; set; }
    public string? WindowsUserName { get; set; }
    public string? WindowsUserDomain { get; set; }
    public string? IpAddress { get; set; }
}
