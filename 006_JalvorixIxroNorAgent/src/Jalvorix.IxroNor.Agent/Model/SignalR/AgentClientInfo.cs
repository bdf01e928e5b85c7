/*
 * Connection details for an agent client. The constructor fixes ClientType to Agent, and six
 * agent-specific strings extend the base fields. CopyNonEmptyFields merges another snapshot into
 * this one without erasing known values. GroupName gives the same text that GetGroupName returns
 * for an agent instance.
 */
using System;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.Agent.Model.SignalR;

[LogFilterEnabled]
public class AgentClientInfo : ClientInfo
{
    [Log]
    public string? Version { get; set; }
    [Log]
    public string? SkypeLogin { get; set; }
    [Log]
    public string? SkypeDisplayName { get; set; }
    [Log]
    public string? AgentStatus { get; set; }
    [Log]
    public string? WindowsUserName { get; set; }
    [Log]
    public string? WindowsUserDomain { get; set; }


    /// <summary>
    /// ClientType must be set here because its base setter is protected; GetGroupName then returns
    /// "Agent".
    /// </summary>
    public AgentClientInfo()
    {
        ClientType = SignalRClientTypes.Agent;
    }

    /// <summary>
    /// Runs the base merge first, then copies each agent string only when it is neither null nor
    /// empty. For example, {Version "2", AgentStatus ""} merged over {Version "1", AgentStatus
    /// "Busy"} gives Version "2" and keeps "Busy". Returns this for chaining. It overloads rather
    /// than overrides the base method, so a call through a ClientInfo reference runs only the base
    /// copy.
    /// </summary>
    public AgentClientInfo CopyNonEmptyFields(AgentClientInfo from)
    {
        base.CopyNonEmptyFields(from);

        if (!string.IsNullOrEmpty(from.Version))
        {
            Version = from.Version;
        }

        if (!string.IsNullOrEmpty(from.SkypeLogin))
        {
            SkypeLogin = from.SkypeLogin;
        }

        if (!string.IsNullOrEmpty(from.SkypeDisplayName))
        {
            SkypeDisplayName = from.SkypeDisplayName;
        }

        if (!string.IsNullOrEmpty(from.AgentStatus))
        {
            AgentStatus = from.AgentStatus;
        }

        if (!string.IsNullOrEmpty(from.WindowsUserName))
        {
            WindowsUserName = from.WindowsUserName;
        }
        
        if (!string.IsNullOrEmpty(from.WindowsUserDomain))
        {
            WindowsUserDomain = from.WindowsUserDomain;
        }

        return this;
    }

    /// <summary>
    /// Static text equal to the enum member's name, so it matches GetGroupName() for an instance
    /// whose ClientType is still Agent.
    /// </summary>
    public static string GroupName = SignalRClientTypes.Agent.ToString();
}
