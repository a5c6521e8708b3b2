/// <summary>
/// Social network in use: none (0) or Facebook (1).
/// </summary>
public enum SocialNetworkType
{
    None,
    Facebook
}
