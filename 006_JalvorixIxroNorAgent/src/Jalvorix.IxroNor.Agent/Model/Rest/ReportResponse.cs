/*
 * Holds report content as one optional string, without the shared response envelope.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class ReportResponse
{
	public string? Data {get;set;}
}
