using System.Collections.Generic;
using Shared.Contracts.V6.Responses;

namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class CollectionResponse<T> : Response
{
    public IEnumerable<T>? Data { get; set; }
    public List<ItemsGroup<T>>? Groups { get; set; }  
    public long Total { get; set; }
    public long RepositoryVersion { get; set; }
}
