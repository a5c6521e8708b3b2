/// <summary>
/// Reel symbol identities: None, seven low and seven mid symbols, then special high symbols, with
/// END_ENUM after the last.
/// </summary>
public enum SymbolValue
{
    None,
    Low1,
    Low2,
    Low3,
    Low4,
    Low5,
    Low6,
    Low7,
    Mid1,
    Mid2,
    Mid3,
    Mid4,
    Mid5,
    Mid6,
    Mid7,
    Hi_Wild,
    Hi_Bonus,
    Hi_Scatter,
    Xp_Star,
    Hi_Expanding_Scatter,
    Hi_Expanding_Wild,
    Hi_Special1,
    Tournament_Symbol,
    Jackpot_Symbol,
    Hi_Special2,
    Hi_Special3,
    Hi_Special4,
    END_ENUM
}
