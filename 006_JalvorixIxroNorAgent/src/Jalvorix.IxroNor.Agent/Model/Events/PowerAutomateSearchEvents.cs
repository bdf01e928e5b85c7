using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events;

/// <summary>
/// event for requesting a PowerAutomate search
/// </summary>
public class PowerAutomateSearchRequestEvent : PubSubEvent<PowerAutomateSearchRequest>
{
}

/// <summary>
/// event for receiving PowerAutomate search results
/// </summary>
public class PowerAutomateSearchCompletedEvent : PubSubEvent<PowerAutomateSearchResult>
{
}

/// <summary>
/// Represents a request to PowerAutomate for searching
/// </summary>
public class PowerAutomateSearchRequest
{
    /// <summary>
    /// Request and result both carry a CallbackId, so a result can be matched to its request.
    /// </summary>
    public string CallbackId { get; set; }
    public string Code { get; set; }
    public string SearchText { get; set; }
}

/// <summary>
/// Represents the result of a PowerAutomate search
/// </summary>
public class PowerAutomateSearchResult
{
    public string CallbackId { get; set; }
    public string Data { get; set; }
    /// <summary>
    /// When IsError is true, ErrorMessage holds the error text.
    /// </summary>
    public bool IsError { get; set; }
    public string ErrorMessage { get; set; }
}
