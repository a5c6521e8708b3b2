using UnityEngine;

/// <summary>
/// Draws an animation only inside the mask with its id: the id goes to the stencil of every
/// renderer under it.
/// </summary>
public class MaskedAnimation : MonoBehaviour
{
    [HideInInspector]
    public int _maskId;

    public void SetMaskId(int id)
    {
        _maskId = id;
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            if (r.sharedMaterial != null)
            {
                r.sharedMaterial.SetFloat("_Stencil", id);
            }
        }
    }
}
