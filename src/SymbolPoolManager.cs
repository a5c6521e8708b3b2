using System.Collections.Generic;

/// <summary>
/// One pool of symbol animations per prefab, so the reels reuse them as symbols cycle instead of
/// making new ones.
/// </summary>
public static class SymbolPoolManager
{
    private static readonly List<SymbolPool> _pools = new List<SymbolPool>();
    private static readonly Dictionary<SymbolAnimation, SymbolPool> _poolsByPrefab = new Dictionary<SymbolAnimation, SymbolPool>();

    public static SymbolAnimation GetFromPool(SymbolAnimation prefab)
    {
        SymbolPool pool;
        if (!_poolsByPrefab.TryGetValue(prefab, out pool))
        {
            pool = new SymbolPool(_pools.Count);
            pool.CreatePool(prefab);
            _pools.Add(pool);
            _poolsByPrefab.Add(prefab, pool);
        }
        return pool.GetFromPool();
    }

    /// <summary>
    /// An animation that no pool holds (any more) is destroyed instead.
    /// </summary>
    public static void ReturnToPool(SymbolAnimation animation)
    {
        if (animation == null)
        {
            return;
        }

        if (animation._poolIndex >= 0 && animation._poolIndex < _pools.Count)
        {
            _pools[animation._poolIndex].ReturnToPool(animation);
        }
        else
        {
            UnityEngine.Object.Destroy(animation.gameObject);
        }
    }

    public static void DestroyPools()
    {
        for (int i = 0; i < _pools.Count; i++)
        {
            _pools[i].DestroyPool();
        }
        _pools.Clear();
        _poolsByPrefab.Clear();
    }
}
