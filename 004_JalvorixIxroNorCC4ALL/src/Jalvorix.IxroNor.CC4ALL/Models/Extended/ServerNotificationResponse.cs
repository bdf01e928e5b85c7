/*
 * Pairs an operation name with its request data as an untyped object.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended;
public class ServerNotificationResponse
{
	public string Operation { get; set; }
	public object RequestData { get; set; }
}
