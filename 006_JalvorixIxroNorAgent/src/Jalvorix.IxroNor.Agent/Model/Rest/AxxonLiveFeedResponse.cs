/*
 * Response envelope carrying an optional live feed URL.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class AxxonLiveFeedResponse : Response
{
    public string? FeedUrl { get; set; }
}
