using UnityEngine;

/// <summary>
/// The stencil mask of a lobby card's animation: neighbouring cards get different stencil ids so
/// that one card's animation is not cut by the next card's mask.
/// </summary>
public class CardMask : MonoBehaviour
{
    public Renderer[] _renderers;

    [HideInInspector]
    public int _uniqueId;

    public void SetUniqueId(int id)
    {
        _uniqueId = id;
        foreach (Renderer r in _renderers)
        {
            Material[] materials = r.sharedMaterials;
            for (int i = 0; i < materials.Length; ++i)
            {
                if (materials[i] != null)
                {
                    materials[i] = new Material(materials[i]);
                    materials[i].SetFloat("_Stencil", id);
                }
            }
            r.sharedMaterials = materials;
        }
    }
}
