/*
 * Keeps a caller-owned collection in step with database change notifications received through the
 * SignalR service. The async factories subscribe to created, updated and deleted events for one
 * entity name, then fill the collection either from a JSON cache file or from the supplied load
 * function. Each notification carries a version: one exactly one above the last applied version is
 * applied to the single item, and any other value triggers a full reload. After every change the
 * invalidate callback runs and, when caching is on, the collection is written back to the cache
 * file. Disposing blocks until the three subscriptions are removed.
 */
using System.IO;
using AutoMapper;
using Newtonsoft.Json;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.SignalR;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

/// <summary>
/// Instances come only from the CreateAsync factories, because the constructor is private and
/// registration is async.
/// </summary>
public class SignalrCollectionUpdater<TCollectionEntity> : IDisposable
    where TCollectionEntity : EntityBase
{
    private readonly ISignalRService _signalRService;
    private readonly IRulesClient _rulesClient;
    private readonly IApplicationInfoProvider _appInfoProvider;
    /// <summary>
    /// Collection supplied by the caller and changed in place. Nothing here copies or replaces it.
    /// </summary>
    private ICollection<TCollectionEntity> _source;
    /// <summary>
    /// Version of the last change applied. Each incoming version is compared with it to detect
    /// gaps.
    /// </summary>
    private long _version;
    /// <summary>
    /// Runs after every applied change or reload and receives the version that caused it.
    /// </summary>
    private Func<long, Task> _invalidateCollectionAction;
    private Func<Task<(IEnumerable<TCollectionEntity> entities, long version)>> _loadFunc;
    private readonly IMapper _mapper;
    private string _entityName;
    private readonly string _cacheFilePath;
    private readonly bool _cacheEnabled;

    private SignalrCollectionUpdater(ISignalRService signalRService, IRulesClient rulesClient,
        IApplicationInfoProvider appInfoProvider, IMapper mapper, ICollection<TCollectionEntity> source, Func<Task<(IEnumerable<TCollectionEntity> entities, long version)>> loadFunc,
        Func<long, Task> invalidateCollectionAction, string entityName = null, bool enableCaching = false)
    {
        _signalRService = signalRService;
        _rulesClient = rulesClient;
        _appInfoProvider = appInfoProvider;
        _mapper = mapper;
        _source = source;
        _loadFunc = loadFunc;
        _invalidateCollectionAction = invalidateCollectionAction;
        // Without an explicit name, the type name serves as both the subscription key and the
        // cache file name.
        _entityName = entityName ?? typeof(TCollectionEntity).Name;
        _cacheEnabled = enableCaching;

        if (_cacheEnabled)
        {
            var folder = CacheHelper.GetCollectionsCacheFilePath();

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // One file per entity name. For example, an entity named Order is cached as Order.json
            // in the collections cache folder.
            _cacheFilePath = Path.Combine(folder, _entityName + ".json");
        }
    }

    /// <summary>
    /// Adapts a parameterless callback to the versioned form: the version is discarded and an
    /// already completed task is returned.
    /// </summary>
    public static async Task<SignalrCollectionUpdater<TEntity>> CreateAsync<TEntity>(ISignalRService signalRService, IRulesClient rulesClient,
        IApplicationInfoProvider appInfoProvider, IMapper mapper, ICollection<TEntity> source, Func<Task<(IEnumerable<TEntity> entities, long version)>> loadFunc, Action invalidateCollectionAction,
        string entityName = null, bool enableCaching = false)
        where TEntity : EntityBase
    {
        var updater = new SignalrCollectionUpdater<TEntity>(signalRService, rulesClient, appInfoProvider, mapper, source, loadFunc,
            (version) =>
            {
                invalidateCollectionAction?.Invoke();
                return Task.FromResult<int>(0);
            }, entityName, enableCaching);

        // Subscribes first and then loads, so the returned updater already holds data.
        await updater.RegisterForUpdatesAsync();

        return updater;
    }

    public static async Task<SignalrCollectionUpdater<TEntity>> CreateAsync<TEntity>(ISignalRService signalRService, IRulesClient rulesClient,
        IApplicationInfoProvider appInfoProvider, IMapper mapper, ICollection<TEntity> source, Func<Task<(IEnumerable<TEntity> entities, long version)>> loadFunc, Func<long, Task> invalidateCollectionAction,
        string entityName = null, bool enableCaching = false)
        where TEntity : EntityBase
    {
        var updater = new SignalrCollectionUpdater<TEntity>(signalRService, rulesClient, appInfoProvider, mapper, source, loadFunc, invalidateCollectionAction,
            entityName, enableCaching);

        await updater.RegisterForUpdatesAsync();

        return updater;
    }

    /// <summary>
    /// A cache hit requires two matches: the cached AppVersion must equal the running application's
    /// version, and the cached Version must equal the repository version reported by the rules
    /// client. Any other outcome falls through to a full reload.
    /// </summary>
    private async Task RegisterForUpdatesAsync()
    {
        await RegisterForUpdatesAsync<TCollectionEntity>(_entityName);

        if (_cacheEnabled)
        {
            var cached = await LoadFromCacheAsync();

            if (cached != null && cached.AppVersion == _appInfoProvider.Version)
            {
                var repositoryVersion = await _rulesClient.GetRepositoryVersion(_entityName);

                if (cached.Version == repositoryVersion)
                {
                    _source.Clear();
                    _source.AddRange(cached.Data);
                    _version = cached.Version;
                    // The cached path skips the load function but still notifies listeners, just
                    // as a reload would.
                    _invalidateCollectionAction?.Invoke(_version);
                    return;
                }
            }
        }

        await ReloadCollectionAsync();
    }

    private async Task RegisterForUpdatesAsync<TEntity>(string entityName)
        where TEntity : EntityBase
    {
        // Handlers read and change _source, so it must exist before any notification can arrive.
        if (_source == null)
        {
            throw new ArgumentException("Source should be set before registering for updates");
        }

        await _signalRService.SubscribeOnDatabaseChangesAsync<TEntity>(
            EntityOperations.Created, AddEntity,
            entityName);

        await _signalRService.SubscribeOnDatabaseChangesAsync<TEntity>(
            EntityOperations.Updated, UpdateEntity,
            entityName);

        await _signalRService.SubscribeOnDatabaseChangesAsync<TEntity>(
            EntityOperations.Deleted, DeleteEntity,
            entityName);
    }

    /// <summary>
    /// Handles a created notification. An item already present with the same Id is ignored.
    /// </summary>
    private async Task AddEntity<TSubscriptionEntity>(TSubscriptionEntity entity, long version = 0)
        where TSubscriptionEntity : EntityBase
    {
        if (await FullCollectionUpdateAsync(_version, version))
        {
            return;
        }

        if (_source == null)
        {
            await ReloadCollectionAsync(version);
            return;
        }

        if (_source.Any(GetPredicate(entity)))
        {
            return;
        }

        // When the incoming object is already of the collection's type, the same instance is
        // returned. A different type must be IConvertible, or ChangeType throws
        // InvalidCastException.
        var localCopy = (TCollectionEntity)Convert.ChangeType(entity, typeof(TCollectionEntity));

        // An entity that reports itself inactive is not added, yet the version still advances and
        // listeners are still notified.
        if (!(localCopy is IActiveEntitySupport) || ((IActiveEntitySupport)localCopy).IsActive)
        {
            _source.Add(localCopy);
        }

        _version = version;

        _invalidateCollectionAction?.Invoke(version);

        // A negative version is never written to the cache.
        if (_cacheEnabled && _version >= 0)
        {
            await SaveToCache(_source, _version);
        }
    }

    /// <summary>
    /// Handles an updated notification. If the item is not held locally, the whole collection is
    /// reloaded.
    /// </summary>
    private async Task UpdateEntity<TSubscriptionEntity>(TSubscriptionEntity entity, long version = 0)
        where TSubscriptionEntity : EntityBase
    {
        if (await FullCollectionUpdateAsync(_version, version))
        {
            return;
        }

        if (_source == null)
        {
            _version = version;
            return;
        }

        // SingleOrDefault throws if more than one local item shares the incoming Id.
        var localCopy = _source.SingleOrDefault(GetPredicate(entity));

        if (localCopy == null)
        {
            await ReloadCollectionAsync(version);
            return;
        }

        // Copies the incoming values onto the existing instance, so references held elsewhere to
        // that item see the change.
        _mapper.Map(entity, localCopy);

        // An update that soft-deletes or deactivates an item removes it from the collection.
        if (localCopy is ISafeDeleteEntitySupport { IsDeleted: true } || localCopy is IActiveEntitySupport && !((IActiveEntitySupport)localCopy).IsActive)
        {
            _source.Remove(localCopy);
        }

        _version = version;

        _invalidateCollectionAction?.Invoke(version);

        if (_cacheEnabled && _version >= 0)
        {
            await SaveToCache(_source, _version);
        }
    }

    /// <summary>
    /// Handles a deleted notification. An Id not held locally is ignored and the version does not
    /// advance.
    /// </summary>
    private async Task DeleteEntity<TSubscriptionEntity>(TSubscriptionEntity entity, long version = 0)
        where TSubscriptionEntity : EntityBase
    {
        if (await FullCollectionUpdateAsync(_version, version))
        {
            return;
        }

        var localCopy = _source?.SingleOrDefault(GetPredicate(entity));

        if (localCopy == null)
        {
            return;
        }

        _source?.Remove(localCopy);
        _version = version;

        _invalidateCollectionAction?.Invoke(version);

        if (_cacheEnabled && _version >= 0)
        {
            await SaveToCache(_source, _version);
        }
    }

    /// <summary>
    /// Returns true when a reload replaced incremental handling. For example, with current version
    /// 5, an incoming 6 returns false and is applied by the caller; an incoming 8, 5 or 4 reloads
    /// everything and returns true.
    /// </summary>
    private async Task<bool> FullCollectionUpdateAsync(long version, long newVersion)
    {
        if (newVersion - version == 1)
        {
            return false;
        }

        await ReloadCollectionAsync(newVersion);

        return true;
    }

    /// <summary>
    /// Matches local items by Id, captured once from the incoming entity, so a different instance
    /// of the same record still matches.
    /// </summary>
    private Func<TCollectionEntity, bool> GetPredicate<TSubscriptionEntity>(TSubscriptionEntity entity) 
        where TSubscriptionEntity : EntityBase
    {
        if (typeof(EntityBase).IsAssignableFrom(typeof(TSubscriptionEntity)))
        {
            var id = entity.Id;

            return item => item.Id == id;
        }
        else
        {
            return item => item.Equals(entity);
        }
    }

    /// <summary>
    /// Writes a list snapshot together with the application version, so a cache written by another
    /// build is rejected at startup. Each call overwrites the file.
    /// </summary>
    private async Task SaveToCache(IEnumerable<TCollectionEntity> data, long version)
    {
        var cache = new CachedCollectionData<TCollectionEntity>
        {
            Version = version,
            Data = data.ToList(),
            AppVersion = _appInfoProvider.Version
        };

        var json = JsonConvert.SerializeObject(cache);

        await File.WriteAllTextAsync(_cacheFilePath, json);
    }

    /// <summary>
    /// A missing file, a read error or a parse error returns null, which makes registration fall
    /// back to a full reload.
    /// </summary>
    private async Task<CachedCollectionData<TCollectionEntity>> LoadFromCacheAsync()
    {
        if (!File.Exists(_cacheFilePath))
        {
            return null;
        }

        try
        {
            var data = await File.ReadAllTextAsync(_cacheFilePath);
            // A file holding JSON null deserializes to null, so an empty collection at version 0
            // is returned in its place.
            return JsonConvert.DeserializeObject<CachedCollectionData<TCollectionEntity>>(data) ?? new CachedCollectionData<TCollectionEntity>
            {
                Data = new List<TCollectionEntity>(),
                Version = 0
            };
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Replaces the whole collection with the load function's result; null entities give an empty
    /// collection. _version always comes from the load result. The argument only changes what the
    /// callback receives: a gap event at 8 whose load returns 9 sets _version to 9 but notifies
    /// with 8.
    /// </summary>
    public async Task ReloadCollectionAsync(long? version = null)
    {
        var load = await _loadFunc();
        _source.Clear();
        var entities = load.entities?.ToList() ?? new List<TCollectionEntity>();
        _source.AddRange(entities);

        _version = load.version;

        // Here the cache is written before listeners are notified, while the per-item handlers
        // notify first.
        if (_cacheEnabled && _version >= 0)
        {
            await SaveToCache(entities, _version);
        }

        _invalidateCollectionAction?.Invoke(version ?? _version);
    }

    /// <summary>
    /// Removes the subscriptions registered at startup, using the same entity name.
    /// </summary>
    private async Task UnsubscribeAsync<TEntity>(string entityName)
        where TEntity : EntityBase
    {
        await _signalRService.UnSubscribeOnDatabaseChangesAsync<TEntity>(
            EntityOperations.Created, entityName);

        await _signalRService.UnSubscribeOnDatabaseChangesAsync<TEntity>(
            EntityOperations.Updated, entityName);

        await _signalRService.UnSubscribeOnDatabaseChangesAsync<TEntity>(
            EntityOperations.Deleted, entityName);
    }

    public void Dispose()
    {
        Dispose(true);
    }

    public virtual void Dispose(bool disposing)
    {
        // Blocks the calling thread until the asynchronous unsubscription finishes.
        AsyncHelper.RunSync(async () => { await UnsubscribeAsync<TCollectionEntity>(_entityName); });
    }
}
