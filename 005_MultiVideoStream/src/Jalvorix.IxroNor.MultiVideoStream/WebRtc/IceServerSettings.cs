namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

/// <summary>
/// A STUN or TURN server: host, and the credentials a TURN server asks for.
/// </summary>
public class IceServerSettings
{
    public string Url { get; set; } = string.Empty;

    public string? Username { get; set; }

    public string? Credential { get; set; }
}
