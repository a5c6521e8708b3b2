/// <summary>
/// An expanding wild, which the pay table tells of in a machine that holds it. No machine of this game
/// does (the README says why).
/// </summary>
public sealed class ExpandingSymbols : CustomMechanics
{
}
