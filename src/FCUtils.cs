using UnityEngine;

public static class FCUtils
{
    /// <summary>
    /// Makes a copy of the prefab under parent, keeping the prefab's local position, rotation and
    /// scale.
    /// </summary>
    public static Transform InstantiateAsChild(this Transform prefab, Transform parent)
    {
        Transform t = Object.Instantiate(prefab);
        t.SetParent(parent, false);
        return t;
    }

    /// <summary>
    /// Starts every particle system under go (inactive ones too) again from its first frame.
    /// </summary>
    public static void RewindParticleSystems(GameObject go)
    {
        ParticleSystem[] systems = go.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < systems.Length; i++)
        {
            systems[i].Simulate(0f);
            systems[i].Play();
        }
    }

    /// <summary>
    /// Puts every spine animation under go (inactive ones too) back to its start.
    /// </summary>
    public static void RewindSkeletonAnimations(GameObject go)
    {
        SkeletonAnimation[] animations = go.GetComponentsInChildren<SkeletonAnimation>(true);
        for (int i = 0; i < animations.Length; i++)
        {
            animations[i].Reset();
        }
    }

    public static Vector3 ToVector3(this Vector2 v)
    {
        return new Vector3(v.x, v.y, 0f);
    }
}
