// Stand-in for the maker's framework, namespace engine.utils (written from its callers in src/): no store,
// share sheet or sound device here, so rating and sharing log a line and sounds play nothing.
using System;
using System.Globalization;
using engine.utils.bmob.utils;
using FairyGUI;
using UnityEngine;

namespace engine.utils
{
    public static class Lang
    {
        static string language = "en";

        public static string GetLanguage() => language;

        /// <summary>Chinese ("cn") when the system's culture is, else English ("en").</summary>
        public static void AutoSetSystemLanguage() =>
            language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh" ? "cn" : "en";
    }

    public static class AppConfig
    {
        public static string appBundleId, iosAppId;

        public static void SetAppID(string bundleId, string appleAppId)
        {
            appBundleId = bundleId;
            iosAppId = appleAppId;
        }

        public static void ShowRateDialog() => Debug.Log("rate dialog: no store prompt here");

        public static void ShareAppByLang(string cnText, string enText, string url) =>
            Debug.Log("share: " + (Lang.GetLanguage() == "cn" ? cnText : enText) + url);
    }

    public static class G
    {
        public static string GetPhoneName() => Environment.MachineName;

        /// <summary>Made once and kept in PlayerPrefs.</summary>
        public static string GetPhoneDeviceId()
        {
            var id = PlayerPrefs.GetString("device_id", string.Empty);
            if (id.Length == 0)
            {
                id = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString("device_id", id);
            }
            return id;
        }
    }

    public class Sounds
    {
        public static readonly Sounds inst = new Sounds();

        /// <summary>Music and sound on or off, kept in PlayerPrefs; on by default.</summary>
        public bool IsMusicAndSound
        {
            get => PlayerPrefs.GetInt("music_and_sound", 1) == 1;
            set => PlayerPrefs.SetInt("music_and_sound", value ? 1 : 0);
        }

        public bool IsMusic => IsMusicAndSound;

        public void PlayOneShotSound(string pkg, string name)
        {
        }
    }

    /// <summary>Shows Sounds' state on the button (selected: sound on) and flips both on each click.</summary>
    public class FGUISoundSwitch
    {
        public FGUISoundSwitch(GButton button)
        {
            button.selected = Sounds.inst.IsMusicAndSound;
            button.onClick.Add(() => button.selected = Sounds.inst.IsMusicAndSound = !Sounds.inst.IsMusicAndSound);
        }
    }

    public static class BmobConfig
    {
        public static void Init() => Param.inst.Load();
    }
}
