/*
 * Runs the in-game HUD: six color slots in a FairyGUI list, a running score and a game-over
 * dialog. Each slot's state is its "status" controller, where 0 means empty and 1 means showing a
 * color. Start wires the list, empties all six slots and asks ColorManager for the first actor.
 * CreateBtn, the public entry point, then fills empty slots with the given colors and, when
 * needed, one color outside them. A click on a filled slot either clears it or, for a wrong color,
 * calls CheckGameOver, which bursts and clears the remaining slots and later shows the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Game;
using engine.Ad;
using engine.utils;
using FairyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Game
{
    public class MainUI : MonoBehaviour
    {
        /// <summary>
        /// Public static handle set in Awake; the last instance to wake replaces any earlier one.
        /// </summary>
        public static MainUI inst;
        

        private GComponent _uiView;
        private GList _btnList;
        /// <summary>
        /// Set to true by the first FirstRandSortColor call and never reset, not even by Replay.
        /// </summary>
        private bool isFirst;
        private GTextField _scoreTxt;
        /// <summary>
        /// Stops the score clock in Update while true; CheckGameOver sets it and Replay clears it.
        /// </summary>
        private bool isGameOver;
        private AudioSource bgAudio;
        private GComponent _gameOverDialog;
        /// <summary>
        /// Seconds accumulated toward the next score tick in Update.
        /// </summary>
        private float stateTime;

        void Awake()
        {
            inst = this;
        }

        // Use this for initialization
        void Start()
        {
            bgAudio = GetComponent<AudioSource>();
            // Music follows the global setting at scene start; Replay only unpauses it when music
            // is on.
            if (Sounds.inst.IsMusic)
            {
                bgAudio.Play();
            }
            else
            {
                bgAudio.Pause();
            }

            _uiView = GetComponent<UIPanel>().ui;
            _btnList = _uiView.GetChild("btnList").asList;
            _btnList.onClickItem.Add(ClickColorBtn);

            _scoreTxt = _uiView.GetChild("scoreTxt").asTextField;
            
            
            
            // The slots must exist before the first actor is created, because CreateActorObj's
            // shuffle reads all six.
            InitBtns();
            
            

            CreateActorObj();
        }

        /// <summary>
        /// Shared buffer returned by both GetNullBtnList and GetExistBtnList; each call clears it,
        /// so a list from one is overwritten by the next call to either.
        /// </summary>
        List<GButton> list = new List<GButton>();
        /// <summary>
        /// Ignores empty slots (status 0). ColorManager checks a filled slot's color against the
        /// current actor. A match empties the slot, and if the actor has nothing left, a kill is
        /// recorded and a new actor is made. A color that does not match ends the game.
        /// </summary>
        private void ClickColorBtn(EventContext context)
        {
            var com = context.data as GButton;
            var controller = com.GetController("status");
            
            if (controller.selectedIndex == 1)
            {
                Sounds.inst.PlayOneShotSound("UI","click");
                
                var graph = com.GetChild("colorBtn").asGraph;
                var isRight = ColorManager.inst.RemoveColorByNowSpriteList(graph.color);
				if (isRight)
                {
					controller.selectedIndex = 0;
					
                    if (!ColorManager.inst.CheckNowSpriteExist())
                    {
                        ColorManager.inst.AddKillObj();
                        CreateActorObj();
                    }
                    
                    
                }
                else
                {
                    //game over;
                    CheckGameOver();
                }
                
                
            }
        }
        /// <summary>
        /// Builds the dialog once, hidden, and reuses it on later game overs. The score is passed
        /// to GameRole before both labels are filled. Then music pauses, the remaining slots burst
        /// and empty, and ColorManager drops its objects.
        /// </summary>
        public void CheckGameOver()
        {
            if (_gameOverDialog == null)
            {
                _gameOverDialog =
                    UIPackage.CreateObject("UI", "GameOverDialog").asCom;
                
                
                InitGameOverDialogEvent();
                

                _gameOverDialog.MakeFullScreen();
                _uiView.AddChild(_gameOverDialog);
                _gameOverDialog.visible = false;
            }


            isGameOver = true;
            GameRole.inst.SetMaxScore(ColorManager.inst.GetScore());
            
            _gameOverDialog.GetChild("scoreTxt").text = ColorManager.inst.GetScore() + string.Empty;
            _gameOverDialog.GetChild("bestScoreTxt").text =
                ColorManager.inst.GetMaxScore() + string.Empty;

            bgAudio.Pause();
            Sounds.inst.PlayOneShotSound("UI","gameover");
            RemoveAllBtn();
            ColorManager.inst.RemoveAllObj();

            // With a repeat count of 1 the callback fires once, one second later, so the ad and
            // the dialog come after the clear effects.
            Timers.inst.Add(1f, 1, (obj) =>
            {
                AdManager.ShowDialog("ad_rand_gameover",null);
                _gameOverDialog.visible = true;
            });
        }

        /// <summary>
        /// Empties every filled slot and plays a clear particle at the slot's center, in the color
        /// it showed.
        /// </summary>
        void RemoveAllBtn()
        {
            var btnList = GetExistBtnList();

            for (var i = 0; i < btnList.Count; i++)
            {
                var btn = btnList[i];
                var colorBtn = btn.GetChild("colorBtn");

                var color = colorBtn.asGraph.color;
                
                // The target position is read after the status change, because switching the
                // controller can move the button.
                btn.GetController("status").selectedIndex = 0;
				var targetPos = _btnList.LocalToGlobal(btn.position);

                // Stage y grows downward and screen y upward, so y is flipped, and the offsets
                // below move from the top-left corner to the center in pixels. Example:
                // stageHeight 1920, button y 1500, height 100 and factor 1 give screen y 1920 −
                // 1500 − 50 = 370.
                targetPos.y = Stage.inst.stageHeight - targetPos.y;
                targetPos.x += _btnList.container.position.x * GRoot.contentScaleFactor;
                targetPos.x += btn.width / 2 * GRoot.contentScaleFactor;
                targetPos.y -= btn.height/2*GRoot.contentScaleFactor;
            
                var worldPos = StageCamera.main.ScreenToWorldPoint(targetPos);
                ColorManager.inst.PlayClearParticle(worldPos,color);
            }
            
            
        }

        /// <summary>
        /// Starts a fresh run from the game-over dialog: the score clock restarts, music resumes if
        /// enabled, ColorManager resets and a new actor is made. RemoveAllBtn has already emptied
        /// the slots.
        /// </summary>
        void Replay()
        {
            
            isGameOver = false;
            if (Sounds.inst.IsMusic)
            {
                bgAudio.UnPause();
            }
            ColorManager.inst.Replay();
            ColorManager.inst.ShowRole();
            _scoreTxt.text = "0";
            CreateActorObj();
        }


        /// <summary>
        /// Called only once, right after the dialog is created, so each handler is attached a
        /// single time.
        /// </summary>
        void InitGameOverDialogEvent()
        {
            _gameOverDialog.GetChild("replayBtn")
                .onClick.Add(() =>
                {
                    
                    Sounds.inst.PlayOneShotSound("UI","btn_click");
                    Replay();
                    _gameOverDialog.visible = false;
					
				});

            _gameOverDialog.GetChild("shareBtn")
                .onClick.Add(() =>
                {
                    Sounds.inst.PlayOneShotSound("UI","btn_click");
                    // The message uses the score at click time, which stays at the final value
                    // while the score clock is stopped.
                    var shareText = "OMG!scored " + ColorManager.inst.GetScore() + " points in #3D Color SuperMan." +
                                    "\n";
                    AppConfig.ShareAppByLang(shareText, shareText, string.Empty);
                });


            _gameOverDialog.GetChild("goBackBtn")
                .onClick.Add(() =>
                {
                    Sounds.inst.PlayOneShotSound("UI","btn_click");
                    // Loading the menu scene replaces this one, HUD included.
                    SceneManager.LoadScene("Menu");
                });
        }

        /// <summary>
        /// Asks ColorManager for a new actor, then shuffles the slot colors, which has effect only
        /// on the first call.
        /// </summary>
        void CreateActorObj()
        {
            ColorManager.inst.CreateActor();
            FirstRandSortColor();
        }

        /// <summary>
        /// Fills the shared buffer with the slots whose status is 0.
        /// </summary>
        List<GButton> GetNullBtnList()
        {
            list.Clear();
            for (int i = 0; i < 6; i++)
            {
                var btn = _btnList.GetChildAt(i).asButton;
                var controller = btn.GetController("status");
                if (controller.selectedIndex == 0)
                {
                    list.Add(btn);
                }
            }

            return list;
        }

        /// <summary>
        /// Fills the shared buffer with the slots whose status is 1.
        /// </summary>
        List<GButton> GetExistBtnList()
        {
            list.Clear();
            for (int i = 0; i < 6; i++)
            {
                var btn = _btnList.GetChildAt(i).asButton;
                var controller = btn.GetController("status");
                if (controller.selectedIndex == 1)
                {
                    list.Add(btn);
                }
            }

            return list;
        }

        /// <summary>
        /// True only when a filled slot shows this exact color; empty slots are skipped even if
        /// their graph still holds an old color.
        /// </summary>
        bool CheckExistColorBtn(Color color)
        {
            var isExist = false;
            for (int i = 0; i < 6; i++)
            {
                var btn = _btnList.GetChildAt(i).asButton;
                var controller = btn.GetController("status");
                if (controller.selectedIndex == 1)
                {
                    var btnColor = btn.GetChild("colorBtn").asGraph;
                    if (btnColor.color == color)
                    {
                        isExist = true;
                        break;
                    }
                }
            }

            return isExist;
        }

        /// <summary>
        /// Colors from the current CreateBtn call that no filled slot shows yet.
        /// </summary>
        List<Color> waitAddColorList = new List<Color>();


        /// <summary>
        /// Each color not yet on a filled slot goes into a random empty slot, then AddErrColor may
        /// add one wrong color. Needs at least as many empty slots as new colors. Example:
        /// yesColors {red, blue}, red already shown, four empty slots: blue lands in one of the
        /// four at random.
        /// </summary>
        public void CreateBtn(Color[] yesColors)
        {
            waitAddColorList.Clear();

            for (int i = 0; i < yesColors.Length; i++)
            {
                var color = yesColors[i];
                var isExist = CheckExistColorBtn(color);
                if (!isExist)
                {
                    waitAddColorList.Add(color);
                }
            }

            // This is the shared buffer; it is used up here, before AddErrColor calls
            // GetExistBtnList and clears it.
            var nullBtnList = GetNullBtnList();

            for (int i = 0; i < waitAddColorList.Count; i++)
            {
                var color = waitAddColorList[i];

                var index = UnityEngine.Random.Range(0, nullBtnList.Count);
                var btn = nullBtnList[index];

                btn.GetController("status").selectedIndex = 1;
                var btnColor = btn.GetChild("colorBtn").asGraph;
                btnColor.color = color;
                // Dropping the used slot keeps two colors from landing in the same one.
                nullBtnList.RemoveAt(index);
            }

            AddErrColor(yesColors);
        }


        /// <summary>
        /// On its first call only, reshuffles the colors already shown among the filled slots;
        /// empty slots stay empty.
        /// </summary>
        void FirstRandSortColor()
        {
            if (isFirst)
            {
                return;
            }

            isFirst = true;
            var nowList = GetNowBtnColors();

            for (var i = 0; i < 6; i++)
            {
                var btn = _btnList.GetChildAt(i).asButton;
                var controller = btn.GetController("status");

                if (controller.selectedIndex == 1)
                {
                    var index = UnityEngine.Random.Range(0, nowList.Count);
                    var color = nowList[index];
                    // Colors are drawn without replacement from a list as long as the count of
                    // filled slots, so each filled slot gets exactly one.
                    nowList.RemoveAt(index);
                    var img = btn.GetChild("colorBtn").asGraph;
                    img.color = color;
                }
            }
        }

        /// <summary>
        /// Returns a new list rather than the shared buffer, because FirstRandSortColor removes
        /// items from it.
        /// </summary>
        List<Color> GetNowBtnColors()
        {
            List<Color> colors = new List<Color>();

            for (int i = 0; i < 6; i++)
            {
                var btn = _btnList.GetChildAt(i).asButton;
                var controller = btn.GetController("status");
                
                if (controller.selectedIndex == 1)
                {
                    var img = btn.GetChild("colorBtn").asGraph;
                    colors.Add(img.color);
                }
                
            }

            return colors;
        }

        /// <summary>
        /// 检查是否存在错误的按钮
        /// </summary>
        /// <param name="yesColors"></param>
        /// <returns></returns>
        bool CheckBtnsErrExists(Color[] yesColors)
        {
            // True as soon as one filled slot shows a color absent from yesColors; with no filled
            // slots the result is false.
            var isErr = false;
            var existBtnList = GetExistBtnList();
            for (int i = 0; i < existBtnList.Count; i++)
            {
                var btn = existBtnList[i];
                var btnColor = btn.GetChild("colorBtn");

                var color = btnColor.asGraph.color;

                var isInSame = false;
                for (int j = 0; j < yesColors.Length; j++)
                {
                    var color2 = yesColors[j];
                    if (color == color2)
                    {
                        isInSame = true;
                        break;
                    }
                }

                if (!isInSame)
                {
                    isErr = true;
                    break;
                }
            }

            return isErr;
        }

        /// <summary>
        /// Makes sure one filled slot shows a color outside yesColors. If one already does, nothing
        /// changes. Otherwise the first colorBtns entry not in yesColors goes into a random empty
        /// slot; if every entry is in yesColors, white is used.
        /// </summary>
        void AddErrColor(Color[] yesColors)
        {
            if (CheckBtnsErrExists(yesColors))
            {
                return;
            }

            var colorBtns = ColorManager.inst.colorBtns;
            Color errColor = Color.white;
            for (int i = 0; i < colorBtns.Length; i++)
            {
                var color = colorBtns[i];
                var isInYes = false;
                for (int j = 0; j < yesColors.Length; j++)
                {
                    var color2 = yesColors[j];
                    if (color == color2)
                    {
                        isInYes = true;
                        break;
                    }
                }

                if (!isInYes)
                {
                    errColor = color;
                    break;
                }
            }

            // FindRandNullBtn picks from all six slots and needs at least one to be empty.
            var firstBtnData = FindRandNullBtn();
            firstBtnData.GetController("status").selectedIndex = 1;

            var btnColor = firstBtnData.GetChild("colorBtn").asGraph;
            btnColor.color = errColor;
        }


        /// <summary>
        /// Its own buffer, so FindRandNullBtn leaves the shared list untouched.
        /// </summary>
        List<GButton> tmpBtnList = new List<GButton>();

        GButton FindRandNullBtn()
        {
            tmpBtnList.Clear();

            for (int i = 0; i < 6; i++)
            {
                var btn = _btnList.GetChildAt(i).asButton;
                var controller = btn.GetController("status");
                if (controller.selectedIndex == 0)
                {
                    tmpBtnList.Add(btn);
                }
            }

            return tmpBtnList[UnityEngine.Random.Range(0, tmpBtnList.Count)];
        }

        /// <summary>
        /// Returns any existing items to the pool and adds six ColorBtnItem buttons, all empty; the
        /// other methods assume exactly six children.
        /// </summary>
        void InitBtns()
        {
            _btnList.RemoveChildrenToPool();


            for (int i = 0; i < 6; i++)
            {
                var btn = _btnList.AddItemFromPool(UIPackage.GetItemURL("UI", "ColorBtnItem")).asCom;
                var controller = btn.GetController("status");
                controller.selectedIndex = 0;
            }
        }
        

        // Update is called once per frame
        void Update()
        {
            
            if (!isGameOver)
            {
				// Adds one point whenever 0.3 seconds accumulate, and any leftover time is dropped
				// on reset. At 60 frames per second a tick takes about 18 frames, or roughly 3
				// points a second.
				stateTime += Time.deltaTime;

				if (stateTime >= 0.3f)
				{
                    ColorManager.inst.SetScore(ColorManager.inst.GetScore()+1);
					stateTime = 0;
				}

                // Refreshed every frame, not only on a tick, so score changes made through
                // ColorManager also show.
                _scoreTxt.text = ColorManager.inst.GetScore() + string.Empty; 
            }
        }

        
        
    }
}
