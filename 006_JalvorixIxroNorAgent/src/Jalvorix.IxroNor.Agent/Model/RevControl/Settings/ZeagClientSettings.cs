/*
 * Settings with a WAMP endpoint, a REST base URI and two HMAC key strings for outgoing messages.
 */
namespace Jalvorix.IxroNor.Agent.Model.RevControl.Settings;

public class ZeagClientSettings : ClientSettingsBase
{
    public string? WampUri { get; set; }
    public string? CtrRestApiBaseUri { get; set; }
    public string? OutgoingHmacPublicKey { get; set; }
    public string? OutgoingHmacPrivateKey { get; set; }
}
