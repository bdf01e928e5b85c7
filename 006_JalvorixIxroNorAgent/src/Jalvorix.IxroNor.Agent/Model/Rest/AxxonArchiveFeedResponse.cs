/*
 * Response envelope carrying an optional archive feed URL.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class AxxonArchiveFeedResponse : Response
{
    public string? FeedUrl { get; set; }
}
