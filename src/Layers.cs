using UnityEngine;

/// <summary>
/// The project's layer names, and the layer numbers that code puts into GameObject.layer.
/// </summary>
public static class Layers
{
    public const string symbols = "Symbols";
    public const string reelsOverlay = "ReelsOverlay";
    public const string reels3D = "Reels3D";
    public const string scene3D = "Scene3D";
    public const string offScreenSymbols = "OffScreenSymbols";

    public static readonly int uiLayerMask = LayerMask.NameToLayer("UI");
    public static readonly int reelsLayerMask = LayerMask.NameToLayer("Reels");
    public static readonly int symbolsLayerMask = LayerMask.NameToLayer(symbols);
}
