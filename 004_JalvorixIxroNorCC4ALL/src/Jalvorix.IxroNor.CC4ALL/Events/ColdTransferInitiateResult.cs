using Prism.Events;

namespace Jalvorix.IxroNor.CC4All.Events
{
    /// <summary>
    /// Cold transfer token, IsValid
    /// </summary>
    public class ColdTransferInitiateResult : PubSubEvent<(string token, bool isValid)>
    {
       
    }
}
