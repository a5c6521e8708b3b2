/*
 * A tappable item on the bonus board. When the object is clicked, Unity's OnMouseDown passes the
 * item to the callback given to SetOnClick, and SetTargetVisible shows or hides its marker.
 */
using UnityEngine;

public class SonicBonusItem : MonoBehaviour
{
    public SpriteRenderer _target;
    public Transform _spriteT;

    private System.Action<SonicBonusItem> _onClick;

    public void SetOnClick(System.Action<SonicBonusItem> onClick)
    {
        _onClick = onClick;
    }

    private void OnMouseDown()
    {
        if(_onClick != null)
        {
            _onClick(this);
        }
    }

    public void SetTargetVisible(bool visible)
    {
        if(_target != null)
        {
            _target.gameObject.SetActive(visible);
        }
    }
}
