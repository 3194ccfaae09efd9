/*
 * Boot script: Awake sets the UI font and debug flags, applies the system language, registers ad
 * and Bmob settings, then loads the Menu scene, so all of this is in place before any menu code
 * runs.
 */
using UnityEngine;

using FairyGUI;
using engine;
using engine.utils;
using engine.Ad;
using UnityEngine.SceneManagement;

using Assets.Scripts.Game;

public class InitGameEngine : MonoBehaviour
{
    public void Awake()
    {
        InitGameConfig();

        AdConfigInit();

        BmobConfig.Init();

        SceneManager.LoadScene("Menu");
    }


    /**
     * 初始化游戏的相关配置
     */
    private void InitGameConfig()
    {
        // Comma-separated list of font names given to FairyGUI as its default font.
        UIConfig.defaultFont = "Droid Sans Fallback,LTHYSZK,Helvetica-Bold,Microsoft YaHei,SimHei";

        LG.Debug = false;

        engine.GameEngine.ShowFPS(false);

        if (LG.Debug)
        {
            LG.i("CurrLanguage:" + Lang.GetLanguage());
        }

        // Runs after the debug log above, so that log shows the language in effect before the
        // switch.
        Lang.AutoSetSystemLanguage();
    }


    private void AdConfigInit()
    {
        string bannerAdUnitId = "YOUR_ADMOB_BANNER_AD_UNIT_ID";
        string interstitialAdUnitId = "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID";
        string rewardVideoAdUnitId = "YOUR_ADMOB_REWARD_VIDEO_AD_UNIT_ID";
        string nativeAdUnitId = "YOUR_ADMOB_NATIVE_AD_UNIT_ID";
        AppConfig.SetAppID("YOUR_APP_BUNDLE_ID", "YOUR_IOS_APP_ID");
        // Besides the four unit ids, AdManager gets separate Android interstitial and reward video
        // ids and a null final argument.
        AdManager.Init(bannerAdUnitId,interstitialAdUnitId,rewardVideoAdUnitId,nativeAdUnitId,"YOUR_ANDROID_INTERSTITIAL_ID","YOUR_ANDROID_REWARD_VIDEO_ID",null);
        AdOwnerApp.SetBmobAdConfig("YOUR_BMOB_MASTER_KEY", "YOUR_BMOB_REST_API_KEY");
    }
}
