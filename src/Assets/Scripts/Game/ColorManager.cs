/*
 * Runs the colour-matching round. CreateActor picks a random shape prefab, which is cached per
 * type, draws distinct colours from colorBtns, paints the shape's child sprites and passes the
 * colours to MainUI to build buttons. RemoveColorByNowSpriteList then hides every sprite of a
 * given colour with a particle burst, and hides the shape once no sprite is left. AddKillObj
 * raises the score and the shared speed that GroundMove reads. GameRole keeps the player's
 * identity and best score in PlayerPrefs, mirrors them to a Bmob GameScore row and chooses which
 * leaderboard to show.
 */
using System;
using System.Collections.Generic;


using FairyGUI;
using UnityEngine;
using engine;
using Assets.Scripts.Game.Rank;
using engine.utils.bmob.utils;

namespace Assets.Scripts.Game
{
    public class ColorManager : MonoBehaviour
    {

        /// <summary>
        /// Cached in Awake; GetObjActor parents every new shape clone under it.
        /// </summary>
        [HideInInspector]
        public Transform _transform;

        /// <summary>
        /// Scroll rate shared with GroundMove. AddKillObj raises it by 0.1 per clear up to 5, and
        /// Replay restores the value captured in Start.
        /// </summary>
        public float speed = 2.0f;


        /// <summary>
        /// Singleton set in Awake; GroundMove reads speed through it every frame.
        /// </summary>
        public static ColorManager inst;

        /// <summary>
        /// Palette that RandColor draws from without repetition.
        /// </summary>
        public UnityEngine.Color[] colorBtns;

        /// <summary>
        /// DelBgColor compares list entries against this renderer's colour.
        /// </summary>
        public UnityEngine.SpriteRenderer _topSpriteRenderer;

        public UnityEngine.SpriteRenderer _downSpriteRenderer;

        /// <summary>
        /// Its position is where RemoveAllObj plays the black burst before hiding it; ShowRole
        /// turns it back on.
        /// </summary>
        public Transform roleTransform;



        /// <summary>
        /// Reused buffer: GetColorList refills it on each call and RandColor removes from it, so
        /// its contents only hold during one RandColor call.
        /// </summary>
        private List<UnityEngine.Color> colorList = new List<UnityEngine.Color>();
        /// <summary>
        /// Sprite and collider pairs of the current shape that are not cleared yet; an empty list
        /// means the shape is finished.
        /// </summary>
        private List<ChildSprite> nowSpriteList = new List<ChildSprite>();
        /// <summary>
        /// One instance per prefab type from 1 to 20, created on first use and reused after that.
        /// </summary>
        private Dictionary<int, ObjActor> objActorMap = new Dictionary<int, ObjActor>();

        private int _score;

        private float initSpeed;

        /// <summary>
        /// Colour count of the current shape, written by GetColorCnt; AddKillObj scores from it.
        /// </summary>
        private int colorCnt;

        /// <summary>
        /// Clears since the last Replay; reaching 5, 10, 15 or 20 triggers addColorCnt.
        /// </summary>
        private int killObjsCnt;

        private ObjActor nowObjActor;

        /// <summary>
        /// Pairs a child renderer with the collider at the same index in ObjActor.collids, so the
        /// collider's bounds can locate the sprite when it is cleared.
        /// </summary>
        struct ChildSprite
        {
            public SpriteRenderer spriteRenderer;
            public PolygonCollider2D collider;
        }

        private void Awake()
        {
            // Set in Awake because Unity runs every Awake before any Start, so other components
            // can use inst from their own Start.
            inst = this;
            _transform = this.transform;
        }

        private void Start()
        {
            // speed can be set in the Inspector, so its value here is kept as the baseline that
            // Replay returns to.
            initSpeed = speed;
        }


        public void ShowRole()
        {
            roleTransform.gameObject.SetActive(true);
        }


        public void RemoveAllObj()
        {
            // Maps the role's world position to screen space with the main camera, then back into
            // StageCamera's world space, so the particle shows at the same screen spot.
            var bezierPos = StageCamera.main.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(roleTransform.position));
            PlayClearParticle(bezierPos, UnityEngine.Color.black);

            roleTransform.gameObject.SetActive(false);

            int cnt = nowSpriteList.Count - 1;
            // Walks backwards so RemoveAt does not shift entries still to be visited.
            for (int i = cnt; i >= 0; i--)
            {
                SpriteRenderer sr = nowSpriteList[i].spriteRenderer;
                UnityEngine.Color color = sr.color;
                var pos = nowSpriteList[i].collider.bounds.center;
                var vec3 = StageCamera.main.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(pos));
                nowSpriteList.RemoveAt(i);
                sr.gameObject.SetActive(false);
                PlayClearParticle(vec3, color);
            }
            // nowSpriteList is always empty here after the loop, so the shape is hidden whenever
            // one exists.
            if (nowSpriteList.Count == 0 && nowObjActor != null)
            {
                nowObjActor._gameObject.SetActive(false);
            }
        }

        private List<UnityEngine.Color> GetColorList()
        {
            // Clearing first makes each call start from the full palette and undoes the removals
            // made by the previous RandColor.
            colorList.Clear();


            int len = colorBtns.Length;

            for (int i = 0; i < len; i++)
            {
                colorList.Add(colorBtns[i]);
            }
            return colorList;
        }

        public int GetColorCnt()
        {
            // Integer Random.Range excludes the maximum, which gives 1 to 5. The field is written
            // too, so AddKillObj scores this count.
            colorCnt = UnityEngine.Random.Range(1, 6);

            return colorCnt;
        }

        public bool CheckNowSpriteExist()
        {
            // True while any sprite of the current shape is still uncleared.
            return nowSpriteList.Count > 0;
        }


        /**
         * 播放移除的粒子
         */
        public void PlayClearParticle(Vector3 pos, UnityEngine.Color color)
        {
            // Takes an object from the pool; its ParticleAutoFreePools component receives the
            // colour and starts playing.
            GameObject particle = ParticleManager.inst.ClearParticlePool.Obtain();
            particle.transform.position = pos;
            ParticleAutoFreePools pf = particle.GetComponent<ParticleAutoFreePools>();
            pf.SetColorPlay(color);
        }


        /**
         * 按颜色移除已有的图片
         */
        public bool RemoveColorByNowSpriteList(UnityEngine.Color color)
        {
            // Becomes true if at least one sprite matched; the result is false when the colour is
            // not on the shape.
            bool isEnter = false;

            int cnt = nowSpriteList.Count - 1;
            for (int i = cnt; i >= 0; i--)
            {
                SpriteRenderer sr = nowSpriteList[i].spriteRenderer;
                UnityEngine.Color c = sr.color;
                if (c == color)
                {
                    isEnter = true;
                    // The centre is read before SetActive(false), because Unity reports empty
                    // bounds for a collider on an inactive object.
                    var pos = nowSpriteList[i].collider.bounds.center;
                    nowSpriteList.RemoveAt(i);
                    sr.gameObject.SetActive(false);

                    var vec3 = StageCamera.main.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(pos));
                    PlayClearParticle(vec3, color);
                }
            }

            // Once the last sprite is gone the whole shape is hidden; the instance stays in
            // objActorMap so it can be reused.
            if (nowSpriteList.Count == 0 && nowObjActor != null)
            {
                nowObjActor._gameObject.SetActive(false);
            }

            return isEnter;
        }


        /// <summary>
        /// On the first request for a type, loads "Prefabs/Obj" + type from Resources, instantiates
        /// it under _transform and caches it. For example, type 7 loads Prefabs/Obj7 once and later
        /// calls return the same instance. Active runs on every call.
        /// </summary>
        private ObjActor GetObjActor(int type)
        {
            ObjActor objActor = null;
            if (!objActorMap.TryGetValue(type, out objActor))
            {
                var go = Resources.Load<GameObject>("Prefabs/Obj" + type);
                var cloneGo = GameObject.Instantiate(go, _transform);
                objActor = cloneGo.GetComponent<ObjActor>();

                objActorMap[type] = objActor;
            }
            objActor.Active();
            return objActor;
        }

        /**
         * 生成Actor
         */
        public void CreateActor()
        {
            // This local hides the field, but GetColorCnt also writes the field, so AddKillObj
            // later scores this same count.
            int colorCnt = GetColorCnt();

            // Range(1, 21) gives prefab types 1 to 20.
            int type = UnityEngine.Random.Range(1, 21);

            UnityEngine.Color[] cs = RandColor(colorCnt);

            nowObjActor = GetObjActor(type);
            // Only x is reset, so a reused instance keeps its earlier y and z.
            Vector3 pos = nowObjActor._transform.position;
            pos.x = 10.5f;
            nowObjActor._transform.position = pos;


            var childSprites = nowObjActor.childSpriteRenderer;
            nowSpriteList.Clear();
            // Index i is read from both childSpriteRenderer and collids, so collids needs at least
            // as many entries.
            for (int i = 0; i < childSprites.Length; i++)
            {
                var sp = new ChildSprite();
                sp.spriteRenderer = childSprites[i];
                sp.collider = nowObjActor.collids[i];

                nowSpriteList.Add(sp);
            }

            // Example with 4 colours and 3 sprites: the sprites get cs[0] to cs[2], and cs[3]
            // appears only as a button.
            if (cs.Length >= nowSpriteList.Count)       //颜色数 >= 精灵数
            {
                for (int i = 0; i < nowSpriteList.Count; i++)
                {
                    SpriteRenderer sr = nowSpriteList[i].spriteRenderer;
                    sr.color = cs[i];
                }
            }
            else        //颜色数 < 精灵数
            {
                // Example with 2 colours and 5 sprites: sprites 0 and 1 get cs[0] and cs[1], so
                // each colour is on at least one sprite, and sprites 2 to 4 each get a random one
                // of the two.
                for (int i = 0; i < cs.Length; i++)
                {
                    var childSpr = nowSpriteList[i].spriteRenderer;
                    childSpr.color = cs[i];

                }

                for (int i = cs.Length; i < nowSpriteList.Count; i++)
                {
                    nowSpriteList[i].spriteRenderer.color = cs[UnityEngine.Random.Range(0, cs.Length)];
                }
            }

            // Buttons are built from all of cs, including colours that the first branch left off
            // the sprites.
            MainUI.inst.CreateBtn(cs);

        }

        /// <summary>
        /// Picks colorLen colours without repetition, because each pick is removed from the working
        /// list. For example, with 6 palette colours and colorLen 3, the loop exits when p reaches
        /// 3. If the palette is shorter than colorLen, the unfilled res slots keep Color's default
        /// value.
        /// </summary>
        private UnityEngine.Color[] RandColor(int colorLen)
        {
            List<UnityEngine.Color> colors = GetColorList();

            UnityEngine.Color[] res = new UnityEngine.Color[colorLen];
            int p = 0;
            for (int i = colors.Count - 1; i >= 0; i--)
            {
                if (p == colorLen)
                {
                    break;
                }
                // The range shrinks as picked colours are removed, so the index always stays
                // valid.
                int index = UnityEngine.Random.Range(0, colors.Count);
                UnityEngine.Color c = colors[index];
                res[p] = c;
                colors.RemoveAt(index);
                p++;
            }
            return res;
        }

        /// <summary>
        /// Removes at most one entry equal to the top renderer's colour, scanning from the end, so
        /// other duplicates stay in the list.
        /// </summary>
        private void DelBgColor(List<UnityEngine.Color> list)
        {
            UnityEngine.Color color = _topSpriteRenderer.color;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                UnityEngine.Color c = list[i];
                if (color == c)
                {
                    list.RemoveAt(i);

                    break;
                }
            }
        }


        public void SetScore(int s)
        {
            _score = s;
        }

        public int GetScore()
        {
            return _score;
        }

        /// <summary>
        /// This runs once per cleared shape. Kills 5, 10, 15 and 20 each add a colour, but the
        /// clear scores the colours the cleared shape had.
        /// </summary>
        public void AddKillObj()
        {
            // Captured before addColorCnt can change the field.
            int clearedColorCnt = colorCnt;
            killObjsCnt++;

            switch (killObjsCnt)
            {
                case 5:
                    addColorCnt();
                    break;
                case 10:
                    addColorCnt();
                    break;
                case 15:
                    addColorCnt();
                    break;
                case 20:
                    addColorCnt();
                    break;
                default:
                    break;
            }
            // Example: a start speed of 2 reaches the cap of 5 after 30 clears.
            speed += 0.1f;
            if (speed >= 5)
            {
                speed = 5;
            }

            // A clear is worth 10 per colour. A count outside 1 to 5 adds nothing.
            switch (clearedColorCnt)
            {
                case 1:
                    _score += 10;
                    break;
                case 2:
                    _score += 20;
                    break;
                case 3:
                    _score += 30;
                    break;
                case 4:
                    _score += 40;
                    break;
                case 5:
                    _score += 50;
                    break;
                default:
                    break;
            }
        }

        public void Replay()
        {
            // Resets the round counters and speed; the best score stored by GameRole is left as it
            // is.
            _score = 0;
            colorCnt = 0;
            killObjsCnt = 0;
            speed = initSpeed;

            if (LG.Debug)
            {
                Debug.Log("speed:" + speed);
            }
        }


        private void addColorCnt()
        {
            colorCnt++;
            // Capped at 5 because AddKillObj only scores counts from 1 to 5.
            if (colorCnt > 5)
            {
                colorCnt = 5;
            }
        }

        public int GetMaxScore()
        {
            // The best score comes from PlayerPrefs through GameRole, not from _score.
            return GameRole.inst.GetMaxScore();
        }

    }


    /// <summary>
    /// Singleton whose private constructor runs InitUser when the static inst field is initialised.
    /// </summary>
    public class GameRole
    {


        /// <summary>
        /// Created lazily by ShowAndroidRank and reused for later shows.
        /// </summary>
        private RankDialog _rankDialog;




        private GameRole()
        {
            InitUser();
        }

        public static GameRole inst = new GameRole();

        /**
         * 初始化用户，如果不存在则创建，否则就取存储在本地的Account
         */
        void InitUser()
        {
            string objectId = GetObjectId();
            // An empty objectId means no GameScore row has been stored for this device yet.
            if (string.IsNullOrEmpty(objectId))     //首次打开游戏需要创建一个用户
            {

                Dictionary<String, object> map = GetOwnerUser();
                string json = MiniJSON.Json.Serialize(map);
                // The insert is deferred with CallLater and runs as a coroutine on Timers.inst.
                // Until its callback stores owner_objectId, GetObjectId still returns an empty
                // string.
                Timers.inst.CallLater((param) =>
                {
                    Timers.inst.StartCoroutine(engine.utils.bmob.utils.BmobUtils.Insert("GameScore", json, (rs) =>
                    {
                        // Saving the returned objectId makes later Update calls target this row
                        // instead of inserting again.
                        objectId = Convert.ToString(rs["objectId"]);
                        PlayerPrefs.SetString("owner_objectId", objectId);

                        if (LG.Debug)
                        {
                            LG.i("初始化用户objectId:" + objectId);
                        }


                    }));
                });
            }
        }

        public void SetOwnerUserName(string username)
        {
            // Saved locally first, then sent to the Bmob row; the callback ignores the response.
            PlayerPrefs.SetString("owner_username", username);
            Dictionary<String, object> m = new Dictionary<String, object>();
            m["username"] = username;

            string objectId = GetObjectId();
            string json = MiniJSON.Json.Serialize(m);
            Timers.inst.StartCoroutine(engine.utils.bmob.utils.BmobUtils.Update("GameScore", objectId, json, (txt, err) =>
            {

            }));
        }

        /**
         * 获知当前用户
         */
        private Dictionary<String, object> GetOwnerUser()
        {
            // Builds the row from the device id, the stored best score and the user name; the int
            // score becomes a float in this map.
            Dictionary<String, object> map = new Dictionary<String, object>();
            string imei = engine.utils.G.GetPhoneDeviceId();
            float score = GetMaxScore();
            string uname = GetOwnerUserName();


            map["imei"] = imei;
            map["score"] = score;
            map["username"] = uname;
            return map;
        }

        public string GetOwnerUserName()
        {

            // Falls back to the phone name and writes it back, so the name stays fixed after the
            // first call.
            string uname = PlayerPrefs.GetString("owner_username", engine.utils.G.GetPhoneName());
            PlayerPrefs.SetString("owner_username", uname);
            return uname;
        }

        public int GetMaxScore()
        {
            return PlayerPrefs.GetInt("MaxScore", 0);
        }

        public void SetMaxScore(int score)
        {
            var maxScore = GetMaxScore();
            // Uses >= so an equal score is saved and submitted again. Example: with 120 stored,
            // 120 submits and 119 does nothing.
            if (score >= maxScore)
            {
                PlayerPrefs.SetInt("MaxScore", score);
                SubmitScore();
            }
        }

        /**
         * 提交最高分数
         */
        private void SubmitScore()
        {
            Dictionary<String, object> m = GetOwnerUser();
            // Overwrites the float score from GetOwnerUser with the int stored in PlayerPrefs.
            m["score"] = GetMaxScore();

            var objectId = GetObjectId();
            string json = MiniJSON.Json.Serialize(m);

            // On iPhone the best score also goes to Game Center leaderboard "s"; the Bmob update
            // below runs on every platform.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                int maxScore = GetMaxScore();
                if (LG.Debug)
                {
                    Debug.Log("SubmitScore maxScore:" + maxScore);
                }
                GameCenterManager.GetInstance().ReportScore("s", maxScore);
            }

            Timers.inst.StartCoroutine(engine.utils.bmob.utils.BmobUtils.Update("GameScore", objectId, json, (txt, err) =>
            {

            }));
        }

        public string GetObjectId()
        {
            return PlayerPrefs.GetString("owner_objectId", string.Empty);    //应用程序获取objectId:存储类Id
        }


        public void ShowRank()
        {
            if (LG.Debug)
            {
                Debug.Log("ShowRank........");
            }
            // Android and the Windows editor always use the in-game dialog. Elsewhere, a
            // successful Game Center login shows its leaderboard. Otherwise iPhone calls Start,
            // and the dialog opens only when the "isIosRank" parameter is true.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
            {
                ShowAndroidRank();
                return;
            }

            if (GameCenterManager.GetInstance().isLoginSuccess)
            {
                GameCenterManager.GetInstance().ShowLeaderboard();
                return;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                GameCenterManager.GetInstance().Start();
            }
      
            if(engine.utils.bmob.utils.Param.inst.isTrueOrFalse("isIosRank"))
            {
                ShowAndroidRank();
            }
        }

        public bool IsRankDialogShowing()
        {
            if (_rankDialog == null)
            {
                return false;
            }
            return _rankDialog.isShowing;
        }

        public void HideAndroidRank()
        {
            if (_rankDialog != null)
            {
                _rankDialog.Hide();
            }
        }

        private void ShowAndroidRank()
        {
            // Created on first show and kept, so IsRankDialogShowing and HideAndroidRank act on
            // the same dialog.
            if (_rankDialog == null)
            {
                _rankDialog = new RankDialog();
            }

            _rankDialog.Show();
        }
    }
}
