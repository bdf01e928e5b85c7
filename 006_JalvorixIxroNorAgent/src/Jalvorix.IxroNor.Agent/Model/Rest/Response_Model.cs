/*
 * Generic envelope that adds an optional Data sequence of T; unlike CollectionResponse, it has no
 * groups or totals.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class Response<T> : Response
{
    public IEnumerable<T>? Data { get; set; }
}
