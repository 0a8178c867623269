using System.Collections.Concurrent;

namespace vBot.Core.Objects.Spawn;

/// <summary>
/// The entities the server has spawned around the player, by unique id: added on spawn, moved by
/// movement packets, removed on despawn and cleared when the game session ends.
/// </summary>
public static class SpawnManager
{
    private static readonly ConcurrentDictionary<uint, SpawnedEntity> _entities = new();

    public static int Count => _entities.Count;

    public static void Add(SpawnedEntity entity) => _entities[entity.UniqueId] = entity;

    public static bool Remove(uint uniqueId) => _entities.TryRemove(uniqueId, out _);

    public static void Clear() => _entities.Clear();

    public static bool TryGetEntity<T>(uint uniqueId, out T entity) where T : SpawnedEntity
    {
        entity = _entities.TryGetValue(uniqueId, out var found) ? found as T : null;
        return entity != null;
    }

    public static bool TryGetEntity(uint uniqueId, out SpawnedEntity entity) => TryGetEntity<SpawnedEntity>(uniqueId, out entity);

    public static bool TryGetEntity<T>(Func<T, bool> filter, out T entity) where T : SpawnedEntity
    {
        entity = _entities.Values.OfType<T>().FirstOrDefault(filter);
        return entity != null;
    }

    public static T GetEntity<T>(uint uniqueId) where T : SpawnedEntity => TryGetEntity<T>(uniqueId, out var entity) ? entity : null;

    /// <summary>False when no entity of the type (matching the filter) is spawned.</summary>
    public static bool TryGetEntities<T>(out List<T> entities) where T : SpawnedEntity => TryGetEntities<T>(null, out entities);

    public static bool TryGetEntities<T>(Func<T, bool> filter, out List<T> entities) where T : SpawnedEntity
    {
        var all = _entities.Values.OfType<T>();
        entities = (filter == null ? all : all.Where(filter)).ToList();
        return entities.Count > 0;
    }

    public static bool Any<T>(Func<T, bool> filter) where T : SpawnedEntity => _entities.Values.OfType<T>().Any(filter);

    public static bool Any(Func<SpawnedEntity, bool> filter) => _entities.Values.Any(filter);
}
