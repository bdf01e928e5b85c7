/*
 * Base envelope for the responses here: a Success flag plus an optional message, error code,
 * request name, trace id and application error code.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class Response
{
    /// <summary>
    /// A body without this field reads as false.
    /// </summary>
    public bool Success { get; set; }

    public string? Message { get; set; }

    public string? ErrorCode { get; set; }

    public string? RequestName { get; set; }

    public string? TraceId { get; set; }

    public string? AppErrorCode { get; set; }
}
