// Stand-in for Spine's Unity renderer (SkeletonRenderer, SkeletonDataAsset): the view of a skeleton, holding
// its data asset and the render settings that are set; nothing is drawn.
using System;
using Spine;
using UnityEngine;

public class SkeletonRenderer : MonoBehaviour
{
    public SkeletonDataAsset skeletonDataAsset;
    [NonSerialized] public Skeleton skeleton;

    public bool useMaskMaterial;
    public bool runOnRenderMaskedObjectCallback;
    public bool overrideVertexColor;
    public Color vertexColor = Color.white;

    /// <summary>
    /// The skeleton's data; a renderer without a data asset has placeholder data.
    /// </summary>
    protected SkeletonData GetSkeletonData()
    {
        return skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData() : new SkeletonData(null);
    }
}

/// <summary>
/// The asset that holds a skeleton's JSON export; without one the data is a placeholder.
/// </summary>
public class SkeletonDataAsset : ScriptableObject
{
    public TextAsset skeletonJSON;
    [NonSerialized] SkeletonData _data;

    public SkeletonData GetSkeletonData()
    {
        if (_data == null)
        {
            _data = new SkeletonData(skeletonJSON != null ? skeletonJSON.text : null);
        }
        return _data;
    }
}
