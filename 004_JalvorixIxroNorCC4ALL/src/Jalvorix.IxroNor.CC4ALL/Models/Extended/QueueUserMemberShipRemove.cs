namespace Jalvorix.IxroNor.CC4All.Models.Extended;
/// <summary>
/// Same fields as QueueUserMembershipChange without the role flags.
/// </summary>
public class QueueUserMemberShipRemove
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
}
