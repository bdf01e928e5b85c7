/*
 * Incident lifecycle and history window; UpdateNotesAsync takes both the new and the old notes
 * plus a sendAlert flag, and returns a bool.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface IIncidentService
{
    void Start();

    void Destroy();

    void ShowHistory();

    Task<bool> UpdateNotesAsync(string notes, string oldNotes, string agentName, long incidentId, bool sendAlert);
}
