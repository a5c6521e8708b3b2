using UnityEngine;

/// <summary>
/// Marks a promo window's canvas as one that fits itself to the screen. Windows that FullScreenPromo
/// drives carry it (FullScreenPromo requires it); nothing is drawn here, so the fit has nothing to
/// change.
/// </summary>
[RequireComponent(typeof(Canvas))]
public class uGUICanvasAutoScaler : MonoBehaviour
{
}
