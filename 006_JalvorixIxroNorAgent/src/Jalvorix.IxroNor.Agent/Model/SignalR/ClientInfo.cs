/*
 * Base record of a real-time client connection: its type, connection id, connection time and
 * machine details. GetGroupName and ToString build text from these fields. CopyNonEmptyFields
 * merges a newer snapshot into this one field by field.
 */
using System;

namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public class ClientInfo
{
    /// <summary>
    /// Only derived classes can set it; when left unset it holds the enum's default (0) member.
    /// </summary>
    public SignalRClientTypes ClientType { get; protected set; }
    public string? ConnectionId { get; set; }
    public DateTime ConnectionTime { get; set; }
    public string? ComputerName { get; set; }
    public string? OSVersion { get; set; }
    public string? IpAddress { get; set; }
    public string? Architecture { get; set; }


    /// <summary>
    /// Returns the enum member's name, for example "Agent".
    /// </summary>
    public string GetGroupName()
    { 
        return ClientType.ToString();
    }

    /// <summary>
    /// Copies ConnectionTime unless it is DateTime.MinValue (the unset default), and copies
    /// ComputerName, OSVersion and IpAddress unless null or empty. ConnectionId, Architecture and
    /// ClientType are never copied. Returns this.
    /// </summary>
    public virtual ClientInfo CopyNonEmptyFields(ClientInfo from)
    {
        if (from.ConnectionTime != DateTime.MinValue)
        {
            ConnectionTime = from.ConnectionTime;
        }

        if (!string.IsNullOrEmpty(from.ComputerName))
        {
            ComputerName = from.ComputerName;
        }

        if (!string.IsNullOrEmpty(from.OSVersion))
        {
            OSVersion = from.OSVersion;
        }

        if (!string.IsNullOrEmpty(from.IpAddress))
        {
            IpAddress = from.IpAddress;
        }

        return this;
    }

    public override string ToString()
    {
        // Null fields print as empty, so a client with id c1 and no IP gives "Id: c1, Ip: , Group:
        // Agent".
        return $"Id: {ConnectionId}, Ip: {IpAddress}, Group: {GetGroupName()}";
    }
}
