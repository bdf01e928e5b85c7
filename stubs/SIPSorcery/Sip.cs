// Stand-in for the SIPSorcery package, namespace SIPSorcery.SIP: a SIP URI read leniently and its host looked up.
using System.Net;
using System.Net.Sockets;

namespace SIPSorcery.SIP;

public class SIPURI
{
    public string Scheme { get; private set; } = "sip";

    public string? User { get; private set; }

    public string Host { get; private set; } = string.Empty;

    /// <summary>Reads "host", "host:port", "user@host" with or without a "sip:"/"sips:" scheme.</summary>
    public static SIPURI ParseSIPURIRelaxed(string uri)
    {
        var text = uri.Trim();
        var uriInfo = new SIPURI();
        var colon = text.IndexOf(':');
        if (colon > 0 && (text[..colon] == "sip" || text[..colon] == "sips"))
        {
            uriInfo.Scheme = text[..colon];
            text = text[(colon + 1)..];
        }

        var at = text.IndexOf('@');
        if (at >= 0)
        {
            uriInfo.User = text[..at];
            text = text[(at + 1)..];
        }

        uriInfo.Host = text;
        return uriInfo;
    }

    public override string ToString() => User is null ? $"{Scheme}:{Host}" : $"{Scheme}:{User}@{Host}";
}

public class SIPEndPoint
{
    public SIPEndPoint(IPAddress address, int port)
    {
        Address = address;
        Port = port;
    }

    public IPAddress Address { get; }

    public int Port { get; }
}

public static class SIPDns
{
    private const int DefaultSipPort = 5060;

    /// <summary>Resolves the URI's host (an address literal needs no look-up); null when it cannot be found.</summary>
    public static async Task<SIPEndPoint?> ResolveAsync(SIPURI uri, bool preferIPv6, CancellationToken ct)
    {
        var host = uri.Host;
        var port = DefaultSipPort;
        var colon = host.LastIndexOf(':');
        if (colon > 0 && !host.EndsWith(']') && host.IndexOf(':') == colon && int.TryParse(host[(colon + 1)..], out var parsedPort))
        {
            port = parsedPort;
            host = host[..colon];
        }

        if (IPAddress.TryParse(host.Trim('[', ']'), out var address))
        {
            return new SIPEndPoint(address, port);
        }

        try
        {
            var addresses = await Dns.GetHostAddressesAsync(host, ct);
            var family = preferIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
            var chosen = addresses.FirstOrDefault(a => a.AddressFamily == family) ?? addresses.FirstOrDefault();
            return chosen is null ? null : new SIPEndPoint(chosen, port);
        }
        catch (SocketException)
        {
            return null;
        }
    }
}
