using UnityEngine;

/// <summary>
/// The symbols every machine has besides its own: the experience star and the tournament symbol.
/// </summary>
public class SymbolCollectionManager : MonoBehaviour
{
    public Symbol _starSymbol;
    public Symbol _tourneySymbol;
}
