using System;
using UnityEngine;

/// <summary>
/// Invites a friend to the game by e-mail or by text message, with a link to the store.
/// </summary>
public static class InviteFriends
{
    private const string SUBJECT = "Play " + GameConsts.PRODUCT_NAME + " with me!";

    private static string Body
    {
        get { return "I'm playing " + GameConsts.PRODUCT_NAME + ". Get it here: https://play.google.com/store/apps/details?id=" + GameConsts.BUNDLE_ID; }
    }

    public static void EmailFriendButtonPressed()
    {
        SocialNetworkFacebook.SetPortraitEnabled();
        EtceteraAndroid.showEmailComposer(string.Empty, SUBJECT, Body, false);
    }

    public static void TextFriendButtonPressed()
    {
        Application.OpenURL("sms:?body=" + Uri.EscapeDataString(Body));
    }
}
