namespace Jalvorix.IxroNor.CC4All.Models.Extended
{
    /// <summary>
    ///     A call waiting in one of the agent's queues (V1 <see cref="WaitingMediaByAgentItem"/>, V2 <see cref="Waiting"/>).
    /// </summary>
    public interface IWaitingCallItem
    {
    }
}
