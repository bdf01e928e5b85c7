namespace Jalvorix.IxroNor.CC4All.Models.Extended;
/// <summary>
/// Mirrors the QueueExtended flags and adds IsQueueAssigned. All flags default to false when left
/// unset.
/// </summary>
public class QueueUserMembershipChange
{
	/// <summary>
	/// Gets or sets the user ids.
	/// </summary>
	/// <value>
	/// The user ids.
	/// </value>
	public List<string> UserIds { get; set; }
	/// <summary>
	/// Gets or sets the tenant id.
	/// </summary>
	/// <value>
	/// The tenant id.
	/// </value>
	public string TenantId { get; set; }

	/// <summary>
	/// Gets or sets the queue ref.
	/// </summary>
	/// <value>
	/// The queue ref.
	/// </value>
	public string QueueRef { get; set; }

	/// <summary>
	/// Gets or sets the name of the queue.
	/// </summary>
	/// <value>
	/// The name of the queue.
	/// </value>
	public string QueueName { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this instance is attached.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance is attached; otherwise, <c>false</c>.
	/// </value>
	public bool IsAttached { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this instance can join.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance can join; otherwise, <c>false</c>.
	/// </value>
	public bool CanJoin { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this instance is supervisor.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance is supervisor; otherwise, <c>false</c>.
	/// </value>
	public bool IsSupervisor { get; set; }


	/// <summary>
	/// Defaults to false when the sender omits it.
	/// </summary>
	public bool IsOperator { get; set; }

	/// <summary>
	/// Not part of QueueExtended, so it must be set on its own when built from one.
	/// </summary>
	public bool IsQueueAssigned { get; set; }
}
