/*
 * Drives the main menu: Start finds the start, rank, rate and sound buttons in the FairyGUI panel
 * and attaches their handlers. It also starts Game Center on iPhone, then shows the rate prompt
 * and an ad dialog. Each handler plays a click sound first, and starting the game cancels a
 * pending index dialog notification before loading the Main scene.
 */
using Assets.Scripts.Game;
using engine.Ad;
using engine.utils;
using FairyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Game
{
    public class MenuUI : MonoBehaviour
    {
        public static MenuUI inst;
        
        private GComponent _uiView;

        private GButton startGameBtn;
        private GButton rankBtn;
        private GButton dingBtn;
		private GButton soundBtn;

        // Use this for initialization
        void Awake()
        {
            inst = this;
        }

        void Start()
        {
            _uiView = GetComponent<UIPanel>().ui;
            
            startGameBtn = _uiView.GetChild("startGameBtn").asButton;
            startGameBtn.onClick.Add(StartGame);

            rankBtn = _uiView.GetChild("rankBtn").asButton;
            rankBtn.onClick.Add(ShowRank);

            dingBtn = _uiView.GetChild("dingBtn").asButton;
            dingBtn.onClick.Add(ClickDing);

            soundBtn = _uiView.GetChild("soundBtn").asButton;
            // FGUISoundSwitch is built around the sound button and handles the toggle.
            new engine.utils.FGUISoundSwitch(soundBtn);

            //gameCenter
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                GameCenterManager.GetInstance().Start();
            }

            AppConfig.ShowRateDialog();
			AdManager.ShowOwnerAdDialog("ad_rand_index", null);
        }

        /// <summary>
        /// Sets the combined music and sound flag to the opposite of the button's current selected
        /// state.
        /// </summary>
        private void ClickSound(EventContext context)
        {
            Sounds.inst.PlayOneShotSound("UI","btn_click");
            var selected = !soundBtn.selected;
            Sounds.inst.IsMusicAndSound = selected;
        }

        private void ClickDing(EventContext context)
        {
            Sounds.inst.PlayOneShotSound("UI","btn_click");
            Ding();
        }

        private void ShowRank(EventContext context)
        {
            Sounds.inst.PlayOneShotSound("UI","btn_click");
            GameRole.inst.ShowRank();
        }

        private void Ding()
        {
            // The market: scheme asks the device to open the store page.
            var url = "market://details?id=com.example.colorsuperman.game";
            Application.OpenURL(url);
        }

        private void StartGame(EventContext context)
        {
            Sounds.inst.PlayOneShotSound("UI","btn_click");
            AdUtils.CancelShowIndexOnceDialogNotification();
			SceneManager.LoadScene("Main");
		}
    }
}
