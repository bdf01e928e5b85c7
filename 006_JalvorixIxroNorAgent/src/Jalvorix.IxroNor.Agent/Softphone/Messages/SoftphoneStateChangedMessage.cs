namespace Jalvorix.IxroNor.Agent.Softphone.Messages;

/// <summary>
/// A call-state message posted by the softphone page: the new state and the call session it belongs to.
/// </summary>
public class SoftphoneStateChangedMessage
{
    public SoftphoneState Value { get; set; }

    public SoftphoneSession? Session { get; set; }
}

public class SoftphoneSession
{
    public string? Id { get; set; }

    public string? CalleeSip { get; set; }

    public string? CallerSip { get; set; }

    public string? CallId { get; set; }

    public DateTime? CallStartTime { get; set; }
}
