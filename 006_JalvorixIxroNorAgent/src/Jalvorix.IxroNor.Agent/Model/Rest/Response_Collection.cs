/*
 * Envelope for list results: a flat Data sequence, an optional Groups tree, a Total count and a
 * repository version.
 */
using System.Collections.Generic;

namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class CollectionResponse<T> : Response
{
    public IEnumerable<T>? Data { get; set; }
    public List<ItemsGroup<T>>? Groups { get; set; }  
    /// <summary>
    /// Total is independent of Data; nothing here keeps it equal to the number of items.
    /// </summary>
    public long Total { get; set; }
    /// <summary>
    /// GetCallCentersResponse exposes this same value as Version.
    /// </summary>
    public long RepositoryVersion { get; set; }
}
