/*
 * Carries a call's information and a flag marking it as new.
 */
using Jalvorix.IxroNor.Common.Models;

namespace Jalvorix.IxroNor.Agent.Model.Events
{
    public class CallStateChangedEventArgs
    {
        public ICallInfo CallInfo { get; set; }
        public bool IsNewCall { get; set; }
    }
}
