/*
 * Plays camera animations through Animator triggers and runs one pending completion callback when
 * CameraTransitionComplete is called back.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class CameraAnimator : MonoBehaviour
{
  public static CameraAnimator instance;

  System.Action OnCameraTransistionComplete;

  Animator _anim;

  void Awake()
  {
    // A second instance logs an error but still takes over the static reference.
    if (instance != null)
    {
      Debug.LogError("CameraAnimator Error: multiple instances");
    }

    instance = this;
    _anim = GetComponent<Animator>();
  }

  public void CameraTransitionComplete()
  {
    if (OnCameraTransistionComplete != null)
    {
      System.Action callback = OnCameraTransistionComplete;
      // Cleared before invoking, so a repeated animation event does not call it again.
      OnCameraTransistionComplete = null;
      callback.Invoke();
    }
  }

  public void Animate(string animTrigger, System.Action onComplete = null)
  {
    // A new Animate call replaces any pending callback, so the earlier one never runs; passing no
    // callback clears it.
    OnCameraTransistionComplete = onComplete;
    _anim.SetTrigger(animTrigger);
  }

  public void SetAnimatorActive(bool active)
  {
    _anim.enabled = active;
  }
}
