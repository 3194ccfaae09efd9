// Stand-in for the maker's ad service (namespace engine.Ad): no ad is shown; each call logs what was asked.
using System;
using UnityEngine;

namespace engine.Ad
{
    public static class AdManager
    {
        public static void Init(string bannerId, string interstitialId, string rewardVideoId, string nativeId,
            string androidInterstitialId, string androidRewardVideoId, Action callback) => Debug.Log("ad: init");

        public static void ShowOwnerAdDialog(string key, Action callback) => Debug.Log("ad: owner ad dialog " + key);

        public static void ShowDialog(string key, Action callback) => Debug.Log("ad: dialog " + key);
    }

    public static class AdOwnerApp
    {
        public static void SetBmobAdConfig(string masterKey, string restApiKey) => Debug.Log("ad: owner app config");
    }

    public static class AdUtils
    {
        public static void CancelShowIndexOnceDialogNotification() => Debug.Log("ad: cancel index dialog notification");
    }
}
