// Stand-ins for the Android plug-ins: the Facebook sign-in, the web view and billing. Sign-in asks
// the Facebook stand-in for the token of the stand-in user named by a setting; billing never pays.
using System;
using UnityEngine;

public static class FacebookAndroid
{
    /// <summary>The stand-in Facebook user this client signs in as (setting); none: sign-in fails.</summary>
    public static string User;
    static string sessionToken;

    public static void init(string appId) { Debug.Log("[facebook] init " + appId); }

    public static void showLoginDialog(string[] permissions)
    {
        if (string.IsNullOrEmpty(User))
        {
            Host.When(() => true, () => FacebookAndroidManager.Fail("no Facebook user is signed in on this device"));
            return;
        }
        WWW login = new WWW("https://graph.facebook.com/login?user=" + User);
        Host.When(() => login.isDone, () =>
        {
            if (string.IsNullOrEmpty(login.error) && login.text.Length > 0)
            {
                sessionToken = login.text;
                FacebookAndroidManager.Succeed();
            }
            else FacebookAndroidManager.Fail(login.error ?? "no token");
        });
    }

    public static string getSessionToken() { return sessionToken; }
}

public static class FacebookAndroidManager
{
    public static event Action authDidSucceedEvent;
    public static event Action<string> authDidFailEvent;

    internal static void Succeed() { if (authDidSucceedEvent != null) authDidSucceedEvent(); }
    internal static void Fail(string error) { Debug.Log("[facebook] sign-in failed: " + error); if (authDidFailEvent != null) authDidFailEvent(error); }
}

public static class EtceteraAndroid
{
    public static void showWebView(string title, string url) { Host.Out.WriteLine("[web view] " + title + ": " + url); }
}

/// <summary>Every purchase answers unpaid; only a test's own call to PayNextPurchaseForTest pays the next one.</summary>
public static class BillingAndroid
{
    public static event Action<string> purchaseSucceededEvent;
    public static event Action<string, string> purchaseFailedEvent;
    static bool payNext;

    public static void PayNextPurchaseForTest() { payNext = true; }

    public static void purchaseProduct(string productId)
    {
        bool paid = payNext;
        payNext = false;
        Host.When(() => true, () =>
        {
            if (paid) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(productId); }
            else if (purchaseFailedEvent != null) purchaseFailedEvent(productId, "The purchase was not paid.");
        });
    }
}
