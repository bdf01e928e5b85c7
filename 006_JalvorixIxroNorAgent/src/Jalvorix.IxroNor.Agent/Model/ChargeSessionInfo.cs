/*
 * Holds only a charge session's identifier, kept as a string.
 */
namespace Jalvorix.IxroNor.Agent.Model
{
    public class ChargeSessionInfo
    {
        public string ChargeSessionID { get; set; }
    }
}
