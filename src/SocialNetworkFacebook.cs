/*
 * Wraps the Facebook SDK for log-in, app activation on resume, purchase logging and screen
 * rotation. Login initializes the SDK first when needed, then allows portrait rotation while the
 * log-in screen is up; OnLogin turns it off again and copies the SDK's log-in state into
 * _loggedIn, which OnResumeFromPause also refreshes.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

/// <summary>
/// The game's front to the Facebook SDK: log-in, app activation on resume, purchase events, and
/// the portrait rotation that Facebook's and the store's screens need.
/// </summary>
public static class SocialNetworkFacebook
{
    private static readonly string[] READ_PERMISSIONS = { "public_profile", "email", "user_friends" };

    public static bool _loggedIn;

    public static void Login(string refer)
    {
        if (!FB.IsInitialized)
        {
            // The completion callback calls Login again with the same refer, so log-in starts only
            // after initialization.
            FB.Init(() => Login(refer));
            return;
        }

        FC.Debug.Log("SocialNetworkFacebook.Login from " + refer);
        SetPortraitEnabled();
        FB.LogInWithReadPermissions(READ_PERMISSIONS, OnLogin);
    }

    private static void OnLogin(ILoginResult result)
    {
        // Rotation is turned off on every outcome: cancelled, failed or successful.
        SetPortraitDisabled();
        // Read from the SDK, not from the result object.
        _loggedIn = FB.IsLoggedIn;

        if (result.Cancelled)
        {
            FC.Debug.Log("SocialNetworkFacebook: log-in cancelled");
        }
        else if (!string.IsNullOrEmpty(result.Error))
        {
            FC.Debug.LogWarning("SocialNetworkFacebook: log-in failed: " + result.Error);
        }
    }

    public static void OnResumeFromPause()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        _loggedIn = FB.IsLoggedIn;
    }

    public static void LogPurchase(TrackingEvent e)
    {
        if (!FB.IsInitialized)
        {
            return;
        }

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters[AppEventParameterName.ContentID] = e.sku;
        // e.usd is narrowed to float; the SKU goes along as the content ID.
        FB.LogPurchase((float)e.usd, "USD", parameters);
    }

    public static void SetPortraitEnabled()
    {
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
    }

    public static void SetPortraitDisabled()
    {
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
    }
}
