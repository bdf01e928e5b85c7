/*
 * Declares one method that creates and shows an accepted-call window from a location and a call.
 */
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;

namespace Jalvorix.IxroNor.Agent.View;

public interface IWindowFactory
{
    public void CreateAndShowAcceptedCallWindow(ResolvedLocationEventArgs resolvedLocationEventArgs, Call call);
}
