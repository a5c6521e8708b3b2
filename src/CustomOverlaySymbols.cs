using System;

/// <summary>
/// Symbols laid over cells of the board. No machine of this game holds it (the README says why); other
/// mechanics hook ShouldPlaceOverlaySymbols(reel, row) to keep their cells free of overlays.
/// </summary>
public sealed class CustomOverlaySymbols : CustomMechanics
{
    public event Func<int, int, bool> ShouldPlaceOverlaySymbols;
}
