/// <summary>
/// Social actions: send, ask for, invite or free gift.
/// </summary>
public enum SocialNetworkActionType
{
    Send,
    Askfor,
    Invite,
    FreeGift
}
