/*
 * Tracks named workflows with start and stop calls and messages that take params arguments;
 * WorkflowType has a single member, IncidentSave.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface IWorkflowTracker
{
    void StartTracking(WorkflowType workflowType, string message = "");

    void StopTracking(WorkflowType workflowType, string message = "");

    void Track(WorkflowType workflowType, string message, params object[] messageParams);
}

public enum WorkflowType
{
    IncidentSave
}
