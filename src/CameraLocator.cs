/*
 * Collects scene camera references in one component and exposes it through a static instance set
 * in Awake. Because of ExecuteInEditMode, this also happens in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraLocator : MonoBehaviour
{
  public Camera _bigText;
  public Camera _ui;
  public Camera _symbols;

  // New cameras for 3d underlay.
  public Camera _3DSceneBelow; 
  public Camera _3DSceneAbove;

  public tk2dCamera _reels;
  public tk2dCamera _reelsUnderlay;
  public tk2dCamera _reelsOverlay;

  public tk2dCamera _symbolsTk2d;
  public tk2dCamera _uiTk2d;

  public static CameraLocator instance;

  void Awake()
  {
    instance = this;
  }
}
