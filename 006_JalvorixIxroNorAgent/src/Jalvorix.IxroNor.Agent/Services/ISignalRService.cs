/*
 * SignalR client contract covering database change subscriptions, a customer config event, a
 * reconnect event and WebRTC call signaling.
 */
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.SignalR;

namespace Jalvorix.IxroNor.Agent.Services;

public interface ISignalRService
{
	/// <summary>
	/// Typed as AsyncEventHandler, so handlers return a Task.
	/// </summary>
	event AsyncEventHandler? OnReconnected;

	public event EventHandler<CustomerConfigChangedEvent>? OnCustomerConfigChangedEvent;

	Task StartAsync();

	Task DestroyAsync();

	/// <summary>
	/// The callback receives the changed entity and a long; T must derive from EntityBase, and
	/// entityName is optional.
	/// </summary>
	Task SubscribeOnDatabaseChangesAsync<T>(EntityOperations operation, Func<T, long, Task> func, string? entityName = null) where T : EntityBase;

	Task UnSubscribeOnDatabaseChangesAsync<T>(EntityOperations operation, string? entityName = null) where T : EntityBase;

	Task RegisterForWebRtcAsync(string participantId);

	Task UnregisterParticipantAsync();

	Task AcceptCallAsync(string callId);

	Task RejectCallAsync(string callId);

	Task EndCallAsync(string callId);

	Task SendOfferAsync(string callId, string offerSdp);

	Task SendAnswerAsync(string callId, string answerSdp);

	/// <summary>
	/// Passes the ICE candidate fields as separate arguments, with the media line index as a
	/// ushort.
	/// </summary>
	Task SendIceCandidateAsync(string callId, string candidate, string sdpMid, ushort sdpMLineIndex, string usernameFragment);
}
