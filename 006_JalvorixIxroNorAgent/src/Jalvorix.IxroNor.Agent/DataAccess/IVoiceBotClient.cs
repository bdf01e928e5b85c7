/*
 * Looks up a conference id by caller id, sends DTMF digits to a conference participant, and checks
 * whether a conference exists.
 */
namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface IVoiceBotClient
{
    Task<Guid?> GetVoiceBotConferenceIdAsync(string callerId);
    Task SendDtmfToParkerAsync(string conferenceId, string callerId, string accountId, string participantId, string dtmf);
    Task<bool> IsConferenceExistsAsync(string accountId, string conferenceId);
}
