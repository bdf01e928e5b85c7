/*
 * Cache envelope that pairs a list of entities with the application version and a data version;
 * the text and the list start empty rather than null.
 */
using Jalvorix.IxroNor.Common.Models;

namespace Jalvorix.IxroNor.Agent.Model.SignalR;

public class CachedCollectionData<TCollectionEntity>
    where TCollectionEntity : EntityBase
{
    public string AppVersion { get; set; } = string.Empty;
    public long Version { get; set; } 
    public List<TCollectionEntity> Data { get; set; } = [];
}
