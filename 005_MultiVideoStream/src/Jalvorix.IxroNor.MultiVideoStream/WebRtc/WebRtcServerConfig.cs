namespace Jalvorix.IxroNor.MultiVideoStream.WebRtc;

/// <summary>
/// The WebRTC settings the IxroNor back-end hands out (WebRtc/Settings).
/// </summary>
public class WebRtcServerConfig
{
    public bool Enabled { get; set; }

    public bool UseRelayTransport { get; set; }

    public IceServerSettings StunServer { get; set; } = new();

    public IceServerSettings TurnServer { get; set; } = new();

    /// <summary>
    /// A <see cref="WebRtc.VideoStreamDirection"/> value.
    /// </summary>
    public int VideoStreamDirection { get; set; }

    public string? FirstExternalStunServer { get; set; }

    public string? SecondExternalStunServer { get; set; }
}
