/*
 * Runs the main burger-shop scene as a game entity. On show it adds conveyor and workstation
 * components to scene objects found by hierarchy path, subscribes to gameplay events, and starts
 * coroutines that spawn customers, or a boss and task customers during a challenge. When a
 * workstation goes idle, a burger and its unlocked materials are pushed onto that station's line
 * conveyor. Finished plates are retried onto the vertical main conveyor every frame and then
 * handed to the person stored in m_Persons under the plate's seat index, where seat 3 holds the
 * boss or a VIP. OnShow must run before any public method, because it builds the lists and
 * dictionaries they index, and OnHide undoes what OnShow set up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameFramework;
using GameFramework.ObjectPool;
using UnityGameFramework.Runtime;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GameFramework.Event;

namespace BurgerIdle
{
    /// <summary>
    /// Entity logic that owns the scene's nine conveyors, six workstations and the seated persons,
    /// and connects them through events and per-frame polling.
    /// </summary>
    public class GameBackground : Entity
    {
        #region Format setting for language change
        /// <summary>
        /// These are localization keys, not display text. InitWorkStation and ChangeLanguage pass
        /// them to LocalizeFormatHelper to build the locked and open board captions.
        /// </summary>
        private string WorkTableLockedFormat = "WorkTable_Locked";
        private string WorkTableOpenFormat = "WorkTable_Open";

        /// <summary>
        /// Per-show state is rebuilt by ResetData each time OnShow runs, and the star table is
        /// built in OnInit, so nothing is set up here.
        /// </summary>
        public GameBackground()
        {
        }
        #endregion

        #region parent component
        /// <summary>
        /// The vertical main conveyor takes plates from the workstations. InitConveyor aims it at
        /// the left horizontal conveyor's y position. Plates for seats below 3 then go to the left
        /// conveyor and plates for seats above 3 go to the right one.
        /// </summary>
        MainConveyor m_VerticalConvoyer;
        MainConveyor m_HorLeftConvoyer;
        MainConveyor m_HorRightConvoyer;
        /// <summary>
        /// These six line conveyors are index-aligned with m_WorkStations, so index i in both lists
        /// is the same kitchen line (0 Line1 Left, 1 Line1 Right, up to 5 Line3 Right).
        /// OnResGotEnd, OnWorkStationIdle and OnUpdate all depend on this alignment.
        /// </summary>
        List<LineConveyor> m_LineConvoyers;
        List<WorkStation> m_WorkStations;
        #endregion

        #region Properties
        /// <summary>
        /// Holds a workstation and its plate after the station has asked to queue but the vertical
        /// conveyor has not yet accepted the plate. OnUpdate retries each entry every frame and
        /// calls BurgerOut once the plate is accepted.
        /// </summary>
        private List<Pair<WorkStation, Plate>> m_plateList;
        /// <summary>
        /// Reusable burger-clear effect instances. ShowBurgerOutEffect grows this pool on demand
        /// and OnHide destroys every entry.
        /// </summary>
        private List<GameObject> particleList;
        /// <summary>
        /// Touch effects shown inside UI forms, re-parented to the form that was hit. Entries
        /// destroyed elsewhere are skipped when the pool is scanned.
        /// </summary>
        private List<GameObject> touchParticleList;
        /// <summary>
        /// Touch effects placed in the world at z 0 when the touch did not land inside a UI form.
        /// </summary>
        private List<GameObject> touchSceneParticleList;
        /// <summary>
        /// Spawn counter for the non-challenge customer loop. The value -1 makes the very first
        /// spawn happen with no wait, and the loop runs until the counter reaches 4.
        /// </summary>
        private int customerFlag;
        /// <summary>
        /// Persons keyed by seat index 0 to 6. Ordinary customers use seats 0, 1, 2, 4, 5 and 6,
        /// and seat 3 is reserved for the boss or a VIP. Because Dictionary.Add throws on a
        /// duplicate key, each seat holds at most one person.
        /// </summary>
        private Dictionary<int, Person> m_Persons;
        /// <summary>
        /// Board buttons for workstations 1 to 5 only; station 0's button is never added. Because
        /// of this, the click handler adds 1 to a button's position in this list to get its
        /// workstation index.
        /// </summary>
        private List<Button> buttonList;
        /// <summary>
        /// For each workstation index, stores the id of the burger-prefab row currently shown on
        /// the board and the GameObject created from it. UpdateBoardBurgerAtIndex compares the id
        /// so it rebuilds the model only when the prefab row changes.
        /// </summary>
        private Dictionary<int, Pair<int, GameObject>> boardBurgerList;
        /// <summary>
        /// Last MakingFlag value seen for each line conveyor index, so OnUpdate can start or stop
        /// workstation animations only when the value changes.
        /// </summary>
        private Dictionary<int, int> MakingFlags;

        /// <summary>
        /// Keyed by workstation index and created for every workstation in OnShow.
        /// ShowAdvanceBurger sets First on unlocked stations, and OnWorkStationIdle counts Second
        /// up to AdvBurgerCount, then clears both.
        /// </summary>
        private Dictionary<int, Pair<bool, int>> AdvBurgerFlags;  //first: presented or not, second: counter
        /// <summary>
        /// Quota per workstation, taken from Global.AdvBurgerWanted(). A run ends in
        /// OnPlateGotTarget once advBurgerCounter reaches AdvBurgerCount times
        /// unlockedWorkstationCnt; for example, a quota of 3 with 4 unlocked stations ends after 12
        /// deliveries.
        /// </summary>
        private int AdvBurgerCount;             //How many advance burgers 
        /// <summary>
        /// Minimum number of seconds since Global.IntAdShowTime before a non-level-up interstitial
        /// may show. OnShow sets it to 60 and replaces it only when the parameter row exists.
        /// </summary>
        private int IntAdInterval = 0;         //how long between two interstitial ad shows

        /// <summary>
        /// A value of 0 means a VIP customer's burger count comes from its own
        /// DRCustomer.BurgerCount row instead of from the VIP level.
        /// </summary>
        private int VipLevelupBurgerCnt = 0;          //How many vip burgers when vip level up

        /// <summary>
        /// Scene row for the current level. Its Id filters burger rows and is the scene key for
        /// every workstation unlock lookup.
        /// </summary>
        private DRScene mScene;

        /// <summary>
        /// Number of workstations still making advance burgers in the current run. When it reaches
        /// 0, cachedAdvBurger is cleared so the next run picks a new burger.
        /// </summary>
        private int advBurgerWorkStationCounter;
        /// <summary>
        /// The one advance burger row that every station shares during a run. It is picked at
        /// random by the first station that goes idle with its advance flag set.
        /// </summary>
        private DRBurger cachedAdvBurger;
        /// <summary>
        /// Unlocked workstation count captured when an advance-burger run starts. Only
        /// ShowAdvanceBurger sets it, and ResetData zeroes it.
        /// </summary>
        private int unlockedWorkstationCnt;
        /// <summary>
        /// Handle to the challenge timer coroutine. OnBossShow starts it and EndChallenge stops it.
        /// </summary>
        private Coroutine challengeCor;
        /// <summary>
        /// Handle to the customer-spawning coroutine. The coroutine replaces this handle when it
        /// restarts itself, and OnHide stops whatever handle is current.
        /// </summary>
        private Coroutine customerCor;

        /// <summary>
        /// Pool of VIP burger plates made in advance. It is created only in StartChallenge, so it
        /// stays null outside a challenge, which is why OnHide checks for null before using it.
        /// </summary>
        private List<Plate> VipBurgerPlates;

        /// <summary>
        /// Serial id of the most recently requested VIP plate. OnPlateShown adds a shown plate to
        /// the pool only when the plate's id matches this value.
        /// </summary>
        private int PlateId;

        /// <summary>
        /// Effects created by EndChallenge on a win. They are assigned only when their asynchronous
        /// load completes, and OnHide destroys any that exist.
        /// </summary>
        GameObject GameEndEffect = null;
        GameObject GameEndLineEffect = null;

        /// <summary>
        /// Number of advance-burger plates delivered in the current run. It is reset when the run
        /// ends or when ShowAdvanceBurger starts a new run.
        /// </summary>
        private int advBurgerCounter = 0;

        /// <summary>
        /// Maps the index of the highest unlocked inner material to a star sprite name. The table
        /// has five keys, 0 to 4, so UpdateBoardBurgerAtIndex can only look up indexes in that
        /// range.
        /// </summary>
        private Dictionary<int, string> LevelStarImageNames;
        #endregion Properties

        #region FSM
        /// <summary>
        /// Runs once per entity instance, unlike OnShow, so this fixed star table is built here
        /// rather than each time the entity is shown.
        /// </summary>
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            LevelStarImageNames = new Dictionary<int, string>();
            LevelStarImageNames.Add(0, "S_image_one_star");
            LevelStarImageNames.Add(1, "S_image_two_star");
            LevelStarImageNames.Add(2, "S_image_three_star");
            LevelStarImageNames.Add(3, "S_image_four_star");
            LevelStarImageNames.Add(4, "S_image_five_star");
        }

        /// <summary>
        /// The order of calls matters here. ResetData must run before anything that uses its
        /// collections; InitConveyor must run before InitWorkStation; and AdvBurgerFlags and the
        /// VIP and board updates need m_WorkStations to exist. A challenge is started before the
        /// handlers are subscribed, but its timer waits for the BossShown event.
        /// </summary>
        protected override void OnShow(object userData)
        {
            base.OnShow(userData);

            // Replaces buttonList, m_Persons, the effect pools and the other per-show collections
            // with new empty ones. InitWorkStation and OnAttached write into these, so this call
            // must come first.
            ResetData();

            // OnBossShow reads StartChallenge from this data later to decide whether to start the
            // challenge timer.
            mData = (GameBackgroundData)userData;

            if (mData.StartChallenge)
            {
                StartChallenge();
            }

            // Tells other listeners that the background entity is shown and ready.
            CommonEvent args = ReferencePool.Acquire<CommonEvent>();
            args.EventType = CommonEventType.BackgroundReady;
            GameEntry.Event.Fire(this, args);

            // Each Subscribe here has a matching Unsubscribe in OnHide. A handler added or removed
            // in one place must be changed in the other as well.
            GameEntry.Event.Subscribe(WorkStationIdleEvent.EventId, OnWorkStationIdle);
            GameEntry.Event.Subscribe(HRGotEndPoint.EventId, OnResGotEnd);
            GameEntry.Event.Subscribe(WantQueueEvent.EventId, OnWantQueue);
            GameEntry.Event.Subscribe(CustomerReadyEvent.EventId, OnCustomerReady);
            GameEntry.Event.Subscribe(PlateGotTargetEvent.EventId, OnPlateGotTarget);
            GameEntry.Event.Subscribe(BurgerUpgradeEvent.EventId, OnBoardBurgerChanged);
            GameEntry.Event.Subscribe(PlateShownEvent.EventId, OnPlateShown);

            GameEntry.Event.Subscribe(BossShowEvent.EventId, OnBossShow);
            GameEntry.Event.Subscribe(CustomerAnimationEvent.EventId, OnCustomerAnimation);

            // InitConveyor fills m_LineConvoyers, and InitWorkStation then copies the first
            // worktable's sprite size into every line conveyor, so this order cannot be swapped.
            InitConveyor();
            InitWorkStation();

            // Resets the global coin multiplier to 1 for this showing.
            BurgerUtility.CoinTimes = 1;

            // Adds one entry per workstation, each with no advance burger and a count of 0.
            // OnWorkStationIdle and ShowAdvanceBurger index this dictionary by workstation
            // position.
            AdvBurgerFlags = new Dictionary<int, Pair<bool, int>>(6);
            for(int i = 0; i < m_WorkStations.Count; i++)
            {
                AdvBurgerFlags[i] = new Pair<bool, int>(false, 0);
            }

            // The handle is kept so the coroutine can replace itself and so OnHide can stop it.
            customerCor = StartCoroutine(StartProductCustomer());

            UpdateVipBurgerCnt();
            UpdateWorkstationBoard();

            UpdateAdvBurgerCount();

            // Starts the interstitial timer when the scene is shown, so a time-based ad cannot
            // appear until IntAdInterval seconds have passed.
            Global.IntAdShowTime = DateTime.Now;
            DRParam param = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow((p) => { return p.Name == "Advertisement_Interstitial"; });
            IntAdInterval = 60;
            if (param != null)
            {
                // int.Parse throws FormatException if the table value is not an integer.
                IntAdInterval = int.Parse(param.Value);
            }

            // Reports play time every 60 seconds. No handle to this coroutine is kept.
            StartCoroutine(StartPlayTimeSend());

            // Every loaded entity whose logic is a Flag or a HamBurgResourceBase is hidden when
            // the background is shown.
            var objs = GameEntry.Entity.GetAllLoadedEntities();
            foreach (var o in objs)
            {
                if (o.Logic is Flag)
                {
                    GameEntry.Entity.HideEntity(o.Id);
                }
                if (o.Logic is HamBurgResourceBase)
                {
                    GameEntry.Entity.HideEntity(o.Id);
                }
            }
        }

        /// <summary>
        /// Stops the challenge timer, freezes the boss, and plays the win or lose animation. The
        /// callback runs 2 seconds later in both cases. On a win it also loads the end effects
        /// asynchronously, loads the line effect only for a final boss, and restarts the Boss_Win
        /// tween on the back image.
        /// </summary>
        public void EndChallenge(bool suc, Action callback)
        {
            if (challengeCor != null)
            {
                StopCoroutine(challengeCor);
            }

            // Expects the boss at seat 3, where OnAttached puts it. The cast requires that entry
            // to be a Boss.
            Boss boss = (Boss)m_Persons.FirstOrDefault(p => p.Key == 3).Value;
            boss.Stop();
            if (suc)
            {
                boss.PlayWinAnimation();
                StartCoroutine(DelayCo(2.0f, callback));
                // The load finishes asynchronously, so GameEndEffect may still be null when the
                // callback fires. OnHide destroys the effect only if the load has completed.
                GameEntry.Resource.LoadAsset(AssetUtility.GetEffectAssets("P_GameEnd"), typeof(GameObject), new GameFramework.Resource.LoadAssetCallbacks(
                    (assetName, asset, duration, userData) =>
                    {
                        GameEndEffect = Instantiate((GameObject)asset, transform);
                    }
                    ));
                if (boss.GetChallenge().FinalBoss)
                {
                    GameEntry.Resource.LoadAsset(AssetUtility.GetEffectAssets("P_GameEnd_Line"), typeof(GameObject), new GameFramework.Resource.LoadAssetCallbacks(
                        (assetName, asset, duration, userData) =>
                        {
                            GameEndLineEffect = Instantiate((GameObject)asset, transform);
                        }
                        ));
                }

                //Win image animation
                GameObject backImage = GameObject.Find("Background/BackImage");
                // Looks up the back image's tweens by their id string. The object is found with a
                // global path here, while OnHide and OnCustomerAnimation search relative to this
                // entity's transform.
                var animations = backImage.GetComponents<DOTweenAnimation>();
                var winAnim = animations.FirstOrDefault(p => p.id == "Boss_Win");
                // DORestartById rewinds and replays every tween on this object whose id is
                // Boss_Win.
                winAnim.DORestartById("Boss_Win");
            }
            else
            {
                boss.PlayLoseAnimation();
                StartCoroutine(DelayCo(2.0f, callback));
            }
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, so the delay grows if Time.timeScale is lowered.
        /// </summary>
        IEnumerator DelayCo(float duration, Action callback)
        {
            yield return new WaitForSeconds(duration);
            callback();
        }

        /// <summary>
        /// Clears the per-customer task counts, starts making VIP plates in advance, announces the
        /// total challenge time, and opens the boss intro form for a final boss. The countdown
        /// itself does not start here; it starts in OnBossShow when the boss is shown.
        /// </summary>
        void StartChallenge()
        {
            Global.TaskProductCnt.Clear();

            // The capacity of 15 matches the cap that ProductVipBurgerCo keeps the pool under.
            VipBurgerPlates = new List<Plate>(15);
            StartCoroutine(ProductVipBurgerCo());

            {
                // TimeInit sends the full challenge length in seconds as its ExtraData.
                int seconds = DRChallenge.CurrentChallenge().ChallengeTime;
                BossChallengeEvent args = ReferencePool.Acquire<BossChallengeEvent>();
                args.EventType = ChallengeEventType.TimeInit;
                args.ExtraData = seconds;
                GameEntry.Event.Fire(this, args);
            }

            {
                DRChallenge challenge = DRChallenge.CurrentChallenge();
                if (challenge.FinalBoss)
                {
                    GameEntry.UI.OpenUIForm(UIFormId.BossShowForm);
                }
            }
        }

        /// <summary>
        /// Adds Time.deltaTime each frame and fires a TimeTick whose data is the pair (elapsed,
        /// total). After the loop it fires a final tick with elapsed clamped to the total, then
        /// ChallengeOver. For example, with 60 seconds the loop may exit at 60.02 elapsed, and the
        /// last tick reports (60, 60).
        /// </summary>
        IEnumerator ChallengeCo()
        {
            int seconds = DRChallenge.CurrentChallenge().ChallengeTime;
            float time = 0.0f;
            while (time < seconds)
            {
                time += Time.deltaTime;

                BossChallengeEvent args = ReferencePool.Acquire<BossChallengeEvent>();
                args.EventType = ChallengeEventType.TimeTick;
                args.ExtraData = new Pair<float, int>(time, seconds);
                GameEntry.Event.Fire(this, args);

                // Waiting for the end of the frame gives one tick per rendered frame.
                yield return new WaitForEndOfFrame();
            }

            {
                BossChallengeEvent args = ReferencePool.Acquire<BossChallengeEvent>();
                args.EventType = ChallengeEventType.TimeTick;
                args.ExtraData = new Pair<float, int>(seconds, seconds);
                GameEntry.Event.Fire(this, args);

                CommonEvent comEv = ReferencePool.Acquire<CommonEvent>();
                comEv.EventType = CommonEventType.ChallengeOver;
                GameEntry.Event.Fire(this, comEv);
            }
        }

        /// <summary>
        /// Applies a challenge item. Speed-up making affects every line conveyor, the golden burger
        /// affects only unlocked stations, and the VIP burger and conveyor speed-up run as timed
        /// coroutines.
        /// </summary>
        public void UseProperty(PropertyType type)
        {
            if (type == PropertyType.SpeedUpMaking)
            {
                foreach (var lineConvoyer in m_LineConvoyers)
                {
                    lineConvoyer.SpeedUp(true);
                }
            }
            else if (type == PropertyType.GolderBuger)
            {
                // ResetData looks up mScene with this same level id, so this check matches the
                // mScene.Id checks used elsewhere.
                int levelId = GameEntry.PersistentData.GetCurrentLevel();
                for (int i = 0; i < m_WorkStations.Count; ++i)
                {
                    if (GameEntry.PersistentData.WorkStationIsUnlock(i, levelId))
                    {
                        m_WorkStations[i].UseGoldenProperty();
                    }
                }
            }
            else if (type == PropertyType.VIPBurger)
            {
                StartCoroutine(TakeVipBurgerToConveyorCo());
            }
            else if (type == PropertyType.SpeedUpConveyor)
            {
                StartCoroutine(ConveyorSpeedCo());
            }
        }

        /// <summary>
        /// Puts the three main conveyors into their VIP-shown state with no customer row for
        /// item.Effect seconds, then calls VipLeave on each of them.
        /// </summary>
        IEnumerator ConveyorSpeedCo()
        {
            DRChallengeItem item = GameEntry.DataTable.GetDataTable<DRChallengeItem>().GetDataRow(p => p.Type == PropertyType.SpeedUpConveyor);
            m_HorLeftConvoyer.VipShown(null);
            m_HorRightConvoyer.VipShown(null);
            m_VerticalConvoyer.VipShown(null);
            yield return new WaitForSeconds(item.Effect);
            m_HorLeftConvoyer.VipLeave();
            m_HorRightConvoyer.VipLeave();
            m_VerticalConvoyer.VipLeave();
        }

        /// <summary>
        /// VIP levels 0 and 1 give a count of 0. From level 2 upward the count is the Quantity of
        /// the VIP table row whose id is the level. The result is stored for OnCustomerReady and
        /// pushed to every workstation.
        /// </summary>
        public void UpdateVipBurgerCnt()
        {
            int vipLevel = GameEntry.PersistentData.GetVipLevel();
            if (vipLevel > 1)
            {
                DRVipLevel drLv = GameEntry.DataTable.GetDataTable<DRVipLevel>().GetDataRow(vipLevel);
                VipLevelupBurgerCnt = drLv.Quantity;
            }
            else
            {
                VipLevelupBurgerCnt = 0;
            }

            foreach (var ws in m_WorkStations)
            {
                ws.UpdateVipLevelupBurgerCnt(VipLevelupBurgerCnt);
            }
        }

        public void UpdateAdvBurgerCount()
        {
            // Refreshes the per-station advance quota. The run-end test in OnPlateGotTarget uses
            // this value directly.
            AdvBurgerCount = Global.AdvBurgerWanted();
        }

        /// <summary>
        /// Sets the per-show state back to its starting values: counters, the scene row, fresh
        /// collections, cleared end-effect references, the boss-animation flag and the burger-form
        /// flag.
        /// </summary>
        private void ResetData()
        {
            // A value of -1 makes the first non-challenge spawn wait 0 seconds.
            customerFlag = -1;
            advBurgerWorkStationCounter = 0;
            unlockedWorkstationCnt = 0;
            int levelId = GameEntry.PersistentData.GetCurrentLevel();

            mScene = GameEntry.DataTable.GetDataTable<DRScene>().GetDataRow(levelId);

            buttonList = new List<Button>(6);
            particleList = new List<GameObject>(10);
            touchParticleList = new List<GameObject>(5);
            touchSceneParticleList = new List<GameObject>(5);
            boardBurgerList = new Dictionary<int, Pair<int, GameObject>>(6);
            MakingFlags = new Dictionary<int, int>(6);

            m_Persons = new Dictionary<int, Person>();
            m_plateList = new List<Pair<WorkStation, Plate>>(20);

            GameEndEffect = null;
            GameEndLineEffect = null;

            // The challenge spawner waits on this flag for a final boss until OnBossShow reports
            // that the intro animation has finished.
            bossAnimationPlayed = false;

            // While this flag is true, clicks on workstation boards are ignored.
            Global.BurgerFormOpened = false;
        }

        /// <summary>
        /// Reuses the first pooled particle system that is emitting or stopped, moves it to the
        /// plate and plays it. The test accepts a system that is still emitting, so a playing
        /// effect can be moved and restarted. If nothing matches, a new instance is loaded and
        /// added to the pool.
        /// </summary>
        void ShowBurgerOutEffect(Plate plate)
        {
            GameObject foundGo = null;
            foreach (var p in particleList)
            {
                ParticleSystem ps = p.GetComponent<ParticleSystem>();
                if (ps.isEmitting || ps.isStopped)
                {
                    foundGo = p;
                    p.transform.position = plate.transform.position;
                    ps.Play();
                    break;
                }
            }
            if (foundGo == null)
            {
                // Until this load completes, another call finds no free instance and starts its
                // own load, so the pool can grow by several objects.
                GameEntry.Resource.LoadAsset(AssetUtility.GetEffectAssets("P_BurgerClear"), new GameFramework.Resource.LoadAssetCallbacks(
                    (assetName, asset, duration, userData) =>
                    {
                        GameObject go = asset as GameObject;
                        GameObject newObj = Instantiate(go);
                        particleList.Add(newObj);
                        newObj.transform.position = plate.transform.position;
                        ParticleSystem ps = newObj.GetComponent<ParticleSystem>();
                        ps.Play();
                    }));
            }
        }

        /// <summary>
        /// Walks up from go's parent and returns the first ancestor that has a UGuiForm component,
        /// or null if the root is reached first. For example, for a Button under a Panel under a
        /// Form it returns the Form. go itself is never returned, even if it has a UGuiForm.
        /// </summary>
        GameObject GetRootUIForm(GameObject go)
        {
            GameObject retObj = null;
            for (GameObject tmp = go; tmp.transform.parent != null; tmp = tmp.transform.parent.gameObject)
            {
                if (tmp.transform.parent.GetComponent<UGuiForm>() != null)
                {
                    retObj = tmp.transform.parent.gameObject;
                    break;
                }
            }
            return retObj;
        }

        //Show touch effect
        void ShowTouchEffect(Vector2 pos, GameObject uiParent)
        {
            // If the clicked object lies inside a UGuiForm, a UI touch effect is played under that
            // form at the screen position. Otherwise, including when nothing was hit, a world
            // effect is played at ScreenToWorldPoint(pos) with z set to 0.
            GameObject foundGo = null;
            bool useScene = false;
            if (uiParent != null)
            {
                GameObject root = GetRootUIForm(uiParent);
                if (root != null)
                {
                    foreach (var p in touchParticleList)
                    {
                        // Unity's overloaded equality makes destroyed objects compare equal to
                        // null, so entries destroyed elsewhere are skipped.
                        if (p == null)
                        {
                            continue;
                        }

                        ParticleSystem ps = p.GetComponent<ParticleSystem>();
                        if (ps == null)
                        {
                            continue;
                        }

                        if (ps.isStopped)
                        {
                            foundGo = p;
                            foundGo.transform.SetParent(root.transform);
                            p.transform.position = pos;
                            ps.Play();
                            break;
                        }
                    }

                    // List.Remove deletes only the first matching entry, so at most one dead entry
                    // is dropped per call.
                    touchParticleList.Remove(null);

                    if (foundGo == null)
                    {
                        // The loaded instance is parented to the same form and placed at the same
                        // screen position as a reused one would be.
                        GameEntry.Resource.LoadAsset(AssetUtility.GetEffectAssets("P_Touch"), new GameFramework.Resource.LoadAssetCallbacks(
                            (assetName, asset, duration, userData) =>
                            {
                                GameObject go = asset as GameObject;
                                GameObject newObj = Instantiate(go);
                                touchParticleList.Add(newObj);
                                newObj.transform.SetParent(root.transform);
                                newObj.transform.position = pos;
                                ParticleSystem ps = newObj.GetComponent<ParticleSystem>();
                                ps.Play();
                            }));
                    }
                }
                else
                {
                    useScene = true;
                }
            }
            else
            {
                useScene = true;
            }

            if(useScene)
            {
                //Show in world
                Vector3 worldPos3D = Camera.main.ScreenToWorldPoint(pos);

                // Unlike the UI pool, this pool reuses only fully stopped systems and does not
                // check for dead entries.
                foreach (var p in touchSceneParticleList)
                {
                    ParticleSystem ps = p.GetComponent<ParticleSystem>();
                    if (ps.isStopped)
                    {
                        foundGo = p;
                        p.transform.position = new Vector3(worldPos3D.x, worldPos3D.y, 0);
                        ps.Play();
                        break;
                    }
                }
                if (foundGo == null)
                {
                    GameEntry.Resource.LoadAsset(AssetUtility.GetEffectAssets("P_Touch_Scene"), new GameFramework.Resource.LoadAssetCallbacks(
                        (assetName, asset, duration, userData) =>
                        {
                            GameObject go = asset as GameObject;
                            GameObject newObj = Instantiate(go);
                            touchSceneParticleList.Add(newObj);
                            newObj.transform.position = new Vector3(worldPos3D.x, worldPos3D.y, 0);
                            ParticleSystem ps = newObj.GetComponent<ParticleSystem>();
                            ps.Play();
                        }));
                }
            }
        }

        /// <summary>
        /// Starts an advance-burger run. It zeroes the counters, flags every unlocked station with
        /// a count of 0, clears the flag on locked stations, and tells the three main conveyors
        /// that the run has started. For example, with stations 0 to 2 unlocked both counters
        /// become 3, and flags 3 to 5 are false.
        /// </summary>
        public void ShowAdvanceBurger()
        {
            advBurgerWorkStationCounter = 0;
            unlockedWorkstationCnt = 0;
            advBurgerCounter = 0;
            for (int i = 0; i < m_WorkStations.Count; ++i)
            {
                Pair<bool, int> advBurger = AdvBurgerFlags[i];
                bool unlocked = GameEntry.PersistentData.WorkStationIsUnlock(i, mScene.Id);
                if (unlocked)
                {
                    ++advBurgerWorkStationCounter;
                    ++unlockedWorkstationCnt;
                    advBurger.First = true;
                }
                else
                {
                    advBurger.First = false;
                }
                advBurger.Second = 0;
                AdvBurgerFlags[i] = advBurger;
            }

            m_VerticalConvoyer.StartAdvBurger();
            m_HorLeftConvoyer.StartAdvBurger();
            m_HorRightConvoyer.StartAdvBurger();
        }

        /// <summary>
        /// Makes row.Effect attempts, 0.5 seconds apart, to queue the front VIP plate. An attempt
        /// uses up a try even when the pool is empty or the conveyor refuses the plate. For
        /// example, Effect 5 gives at most 5 plates over about 2.5 seconds.
        /// </summary>
        IEnumerator TakeVipBurgerToConveyorCo()
        {
            DRChallengeItem row = GameEntry.DataTable.GetDataTable<DRChallengeItem>().GetDataRow(p => p.Type == PropertyType.VIPBurger);
            for (int i = 0; i < row.Effect; ++i)
            {
                // The && short-circuits, so QueuePlate is never called when the pool is empty. A
                // plate leaves the pool only after the conveyor accepts it.
                if (VipBurgerPlates.Count > 0 && m_VerticalConvoyer.QueuePlate(VipBurgerPlates[0], true))
                {
                    VipBurgerPlates.RemoveAt(0);
                }

                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Runs until stopped and requests at most one plate per 0.5 seconds while the pool holds
        /// fewer than 15. A requested plate counts toward the cap only after OnPlateShown adds it.
        /// </summary>
        IEnumerator ProductVipBurgerCo()
        {
            while(true)
            {
                if (VipBurgerPlates.Count < 15)
                {
                    GenerateVipBurger();
                }
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Requests a VIP plate entity with customer index 3, so OnPlateGotTarget later delivers it
        /// to seat 3. The plate joins VipBurgerPlates only when its PlateShownEvent arrives.
        /// </summary>
        private void GenerateVipBurger()
        {
            // Overwriting PlateId means OnPlateShown accepts only a plate whose id equals the
            // latest request.
            this.PlateId = GameEntry.Entity.GenerateSerialId();
            PlateData plateData = new PlateData(this.PlateId, Constant.EntityData.Plate, 0, false);
            plateData.IsVip = true;
            plateData.CustomerIndex = 3;
            plateData.Position = new Vector3(0, -10, 1);
            GameEntry.Entity.ShowPlate(plateData);
        }

        /// <summary>
        /// The sender is the plate. A matching plate joins the pool, gets the scene's advance
        /// burger row (the first row GetDataRow matches), and loads the model named by scene id;
        /// for example, scene 2 loads Boss_SuperBurger_2.
        /// </summary>
        private void OnPlateShown(object sender, GameEventArgs e)
        {
            Plate plate = sender as Plate;
            if (plate != null && plate.Id == PlateId)
            {
                VipBurgerPlates.Add(plate);
                DRBurger burger = GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRow(
                    s => s.IsAdvBurger == 1 && s.SceneId == mScene.Id);
                plate.Burger = burger;

                plate.LoadVipBurger(string.Format("Boss_SuperBurger_{0}", mScene.Id));
            }
        }

        /// <summary>
        /// Event type 0 routes a plate by its seat index: below 3 to the left horizontal conveyor,
        /// 3 straight to the seat-3 person, above 3 to the right conveyor. Type 1 delivers a plate
        /// for seats 0 to 6 to the person there and always hides it. After either type, the
        /// advance-burger run-end test runs.
        /// </summary>
        private void OnPlateGotTarget(object sender, GameEventArgs e)
        {
            PlateGotTargetEvent ev = (PlateGotTargetEvent)e;
            if (ev.EventType == 0)
            {
                int index = ev.Plate.GetCustomerIndex();
                if (index < 3)
                {
                    m_HorLeftConvoyer.PutPlateToHorConveyor(ev.Plate);
                }
                else if (index == 3)
                {
                    // A seat-3 plate is delivered here instead of travelling on a horizontal
                    // conveyor, so its effect and hiding happen immediately.
                    ShowBurgerOutEffect(ev.Plate);

                    GameEntry.Entity.HideEntity(ev.Plate.Id);

                    Person person = null;
                    int personIndex = 0;
                    // During a challenge the plate goes to the first boss found in m_Persons.
                    // Otherwise it goes to the person at seat 3, and the indexer throws
                    // KeyNotFoundException if that seat is empty.
                    if (Global.InChallenge)
                    {
                        foreach (var p in m_Persons)
                        {
                            if (p.Value.IsBoss())
                            {
                                person = p.Value;
                                personIndex = p.Key;
                                break;
                            }
                        }
                    }
                    else
                    {
                        person = m_Persons[ev.Plate.GetCustomerIndex()];
                        personIndex = ev.Plate.GetCustomerIndex();
                    }

                    if (person != null)
                    {
                        person.GotAnBurger(ev.Plate.Burger, ev.Plate.IsGolden);

                        if (ev.Plate.Burger.IsAdvBurger == 1)
                        {
                            advBurgerCounter += 1;
                        }

                        BurgerCheckOutEvent burgerCheckOut = ReferencePool.Acquire<BurgerCheckOutEvent>();
                        burgerCheckOut.IsGolden = ev.Plate.IsGolden;
                        burgerCheckOut.Burger = ev.Plate.Burger;
                        GameEntry.Event.Fire(this, burgerCheckOut);

                        // A boss never leaves during a challenge, however many burgers it has
                        // received.
                        if (person.GotEnough() && !Global.InChallenge)
                        {
                            CustomerLeave(person);
                            m_Persons.Remove(personIndex);
                        }
                    }
                }
                else if (index > 3)
                {
                    m_HorRightConvoyer.PutPlateToHorConveyor(ev.Plate);
                }
            }
            else if (ev.EventType == 1)
            {
                int index = ev.Plate.GetCustomerIndex();
                // Plates for seats outside 0 to 6 skip delivery, but they are still hidden below.
                if (index >= 0 && index < 7)
                {
                    ShowBurgerOutEffect(ev.Plate);

                    // The indexer requires a person at the plate's seat and throws
                    // KeyNotFoundException if there is none.
                    Person person = m_Persons[ev.Plate.GetCustomerIndex()];

                    BurgerCheckOutEvent burgerCheckOut = ReferencePool.Acquire<BurgerCheckOutEvent>();
                    burgerCheckOut.IsGolden = ev.Plate.IsGolden;
                    burgerCheckOut.Burger = ev.Plate.Burger;
                    GameEntry.Event.Fire(this, burgerCheckOut);

                    person.GotAnBurger(ev.Plate.Burger, ev.Plate.IsGolden);

                    if (ev.Plate.Burger.IsAdvBurger == 1)
                    {
                        advBurgerCounter += 1;
                    }

                    if (person.GotEnough())
                    {
                        CustomerLeave(m_Persons[ev.Plate.GetCustomerIndex()]);
                        m_Persons.Remove(ev.Plate.GetCustomerIndex());
                    }
                }
                // Every type-1 plate is hidden, whether or not it was delivered.
                GameEntry.Entity.HideEntity(ev.Plate.Id);
            }

            // The advBurgerCounter > 0 guard keeps a zero target from ending runs on every event.
            // For example, with a quota of 2 and 3 unlocked stations, the 6th advance-burger
            // delivery resets the counter and tells the three main conveyors the run is over.
            if (advBurgerCounter > 0 && advBurgerCounter >= (AdvBurgerCount * unlockedWorkstationCnt))
            {
                advBurgerCounter = 0;
                m_HorLeftConvoyer.AdvBurgerEnd();
                m_HorRightConvoyer.AdvBurgerEnd();
                m_VerticalConvoyer.AdvBurgerEnd();
            }
        }

        /// <summary>
        /// Recounts unlocked stations from persisted data on every call, unlike
        /// unlockedWorkstationCnt, which is a snapshot taken at the start of a run.
        /// </summary>
        private int UnlockedWorkStationCount()
        {
            int cnt = 0;
            for (int i = 0; i < m_WorkStations.Count; i++)
            {
                bool unlocked = GameEntry.PersistentData.WorkStationIsUnlock(i, mScene.Id);
                if (unlocked)
                {
                    cnt++;
                }
            }
            return cnt;
        }

        public void UpdateMainConveyorSpeed()
        {
            m_VerticalConvoyer.UpdateSpeedAndGap();
            m_HorLeftConvoyer.UpdateSpeedAndGap();
            m_HorRightConvoyer.UpdateSpeedAndGap();
        }

        /// <summary>
        /// Searches from index 1 for the first station that can be unlocked and switches its board
        /// to the open state (status 0). Station 0 is never considered. Only one station changes
        /// per call, and because the search starts at 1, the &gt; 0 test is the same as a match
        /// having been found.
        /// </summary>
        public void UpgradePlayerLevel()
        {
            int canUnlockedWsIndex = -1;
            for (int i = 1; i < m_WorkStations.Count; ++i)
            {
                if (GameEntry.PersistentData.WorkStationCanUnlock(i, mScene.Id))
                {
                    canUnlockedWsIndex = i;
                    break;
                }
            }

            if (canUnlockedWsIndex > 0)
            {
                UpdateWorkstationStatus(canUnlockedWsIndex, 0);
            }
        }

        /// <summary>
        /// Acts only on Customer instances, so a boss passed here is ignored. The customer is only
        /// marked as leaving; OnCustomerReady hides the entity later, when the customer reports
        /// ready with its leaving flag set.
        /// </summary>
        void CustomerLeave(Person person)
        {
            if (person is Customer)
            {
                if(Global.InChallenge)
                {
                    // Keeps the global count of real common challenge customers in step as each
                    // one leaves.
                    Global.TaskCommonUserRealCnt--;
                }
                Customer customer = (Customer)person;
                customer.SetLeavingFlag();

                AchievementSystemEvent args = ReferencePool.Acquire<AchievementSystemEvent>();
                args.Type = AchievementEventType.CustomerLeave;
                args.Data = person;
                GameEntry.Event.Fire(this, args);
            }
        }

        /// <summary>
        /// Puts attached persons into m_Persons by seat. A Boss goes to seat 3; a VIP customer goes
        /// to seat 3 with target position 4.5; any other customer goes to its CustomerIndex. Add
        /// throws on a duplicate key, so the seat must be free before the attach.
        /// </summary>
        protected override void OnAttached(EntityLogic childEntity, Transform parentTransform, object userData)
        {
            base.OnAttached(childEntity, parentTransform, userData);
            if (childEntity is Boss)
            {
                Boss boss = (Boss)childEntity;
                m_Persons.Add(3, boss);
            }
            else
            {
                // The direct cast means any attached child that is not a Boss must be a Customer.
                Customer customer = (Customer)childEntity;

                if (customer.IsVip)
                {
                    customer.SetTargetPosition(4.5f);
                    m_Persons.Add(3, customer);
                }
                else
                {
                    m_Persons.Add(customer.CustomerIndex, customer);    
                }
                customer.GoSeat();
            }
        }

        /// <summary>
        /// Picks a random free ordinary seat and a short or tall model with even odds. During a
        /// challenge it also picks a task and returns without spawning if none is found. For
        /// example, with persons at seats 0, 3 and 5, the free list is {1, 2, 4, 6}.
        /// </summary>
        void ShowCustomer(DRChallenge challenge)
        {
            int[] seatIdxes = { 0, 1, 2, 4, 5, 6 };
            List<int> indexList = new List<int>(seatIdxes);
            for (int i = 0; i < m_Persons.Count; i++)
            {
                // Removing key 3 has no effect, since 3 is never in the seat list.
                indexList.Remove(m_Persons.Keys.ElementAt(i));
            }
            // The integer Random.Range excludes its maximum, so the pick stays inside the list.
            // Callers check NoRoomForCommonCustomer first; with no free seat the list would be
            // empty and indexing it would throw.
            int randomIdxAt = UnityEngine.Random.Range(0, indexList.Count);
            int seatIndex = indexList[randomIdxAt];

            // Random 0-1
            DRCustomer commonCustomer = GameEntry.DataTable.GetDataTable<DRCustomer>().GetDataRows(p => p.IsVip == false).FirstOrDefault();
            float rand = UnityEngine.Random.Range(0.0f, 1.0f);

            DRChallengeTask task = null;
            if (challenge != null)
            {
                List<int> unlockedWorkstationIDs = new List<int>(6);
                List<int> productableStar = new List<int>(6);
                // Burger rows are used here in table order, not sorted by Id, and burger i is
                // paired with workstation i for the unlock check.
                DRBurger[] burgers = GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRows(p => p.SceneId == mScene.Id && p.IsAdvBurger == 0);
                for (int i = 0; i < burgers.Length; ++i)
                {
                    if (GameEntry.PersistentData.WorkStationIsUnlock(i, mScene.Id))
                    {
                        unlockedWorkstationIDs.Add(burgers[i].Id);
                    }
                    // The star list includes every regular burger of the scene, locked or not,
                    // while the id list holds only burgers whose station is unlocked.
                    productableStar.Add(burgers[i].BurgerStar());
                }
                task = DRChallengeTask.Pick(challenge.Id, productableStar, unlockedWorkstationIDs);
                if (task == null) return;
            }

            // Both branches build the same data and differ only in the entity type: short below
            // 0.5, tall otherwise.
            if (rand < 0.5f)
            {
                CustomerData customerData = new CustomerData(GameEntry.Entity.GenerateSerialId(),
                    Constant.EntityData.ShortCustomer, this.Id, false, commonCustomer.Id, seatIndex);
                customerData.ChallengeTask = challenge == null ? null : task;
                GameEntry.Entity.ShowCustomer(customerData);
            }
            else
            {
                CustomerData customerData = new CustomerData(GameEntry.Entity.GenerateSerialId(),
                    Constant.EntityData.TallCustomer, this.Id, false, commonCustomer.Id, seatIndex);
                customerData.ChallengeTask = challenge == null ? null : task;
                GameEntry.Entity.ShowCustomer(customerData);
            }
        }

        /// <summary>
        /// Picks a random VIP row whose ShowFlag is at most the scene id, shows it at seat 3, and
        /// marks the row as shown. The float Random.Range can return 1.0, so the index is clamped;
        /// for example, with 3 rows, 0.7 gives 2 and 1.0 gives 3, which is clamped to 2. At least
        /// one row must match.
        /// </summary>
        public void ShowVipCustomer()
        {
            int currentSceneId = mScene.Id;
            float rand = UnityEngine.Random.Range(0.0f, 1.0f);
            DRCustomer[] customers = GameEntry.DataTable.GetDataTable<DRCustomer>().GetDataRows(p => p.IsVip == true && p.ShowFlag <= currentSceneId);
            int index = (int)(rand * customers.Length);
            if (index == customers.Length)
            {
                index--;
            }

            int resTypeId = customers[index].EntityId;

            // Looks the row up again by EntityId. If several rows share an EntityId, this returns
            // the first of them rather than customers[index].
            DRCustomer customer = GameEntry.DataTable.GetDataTable<DRCustomer>().GetDataRow(p => p.EntityId == resTypeId);
            GameEntry.Entity.ShowCustomer(new CustomerData(GameEntry.Entity.GenerateSerialId(),
                resTypeId, this.Id, true, customer.Id, 3));

            if (!GameEntry.PersistentData.VipShown(customer.Id))
            {
                GameEntry.PersistentData.SetVipShown(customer.Id);
            }
        }

        /// <summary>
        /// Returns true when no ordinary seat is free. A person at seat 3 does not take an ordinary
        /// seat, so reaching max with key 3 present still leaves room.
        /// </summary>
        bool NoRoomForCommonCustomer()
        {
            // For example, with a max of 4: 4 persons including seat 3 gives false, 4 persons
            // without seat 3 gives true, and 5 persons gives true.
            int max = BurgerUtility.MaxCustomerNumber();
            if (m_Persons.Count > max)
            {
                return true;
            }
            else if (m_Persons.Count == max)
            {
                if (m_Persons.Keys.Contains(3))
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a play-time event every 60 seconds, for as long as the coroutine runs.
        /// </summary>
        IEnumerator StartPlayTimeSend()
        {
            while (true)
            {
                yield return new WaitForSeconds(60);
                Global.SendPlayTimeEvent();
            }
        }

        /// <summary>
        /// In a challenge it waits for a final boss's intro, shows the boss, waits a random delay,
        /// and then adds task customers at random intervals while seats are free. Otherwise the
        /// first pass makes 5 spawn attempts (flag -1 through 3, the first without waiting) and
        /// each later pass makes 4, after which the coroutine starts a fresh copy of itself.
        /// </summary>
        IEnumerator StartProductCustomer()
        {
            if (Global.InChallenge)
            {
                DRChallenge challenge = DRChallenge.CurrentChallenge();

                while (!bossAnimationPlayed && challenge.FinalBoss)
                {
                    yield return new WaitForEndOfFrame();
                }
                if (challenge != null)
                {
                    GameEntry.Entity.ShowBoss(new BossData(GameEntry.Entity.GenerateSerialId(), challenge.PrefabId, this.Id, challenge));
                    yield return new WaitForEndOfFrame();
                }

                if (challenge.SubRoleCount > 0)
                {
                    DRParam param = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Challenge_CustomeShow");
                    string[] times = param.Value.Split(',');
                    // The parameter value is "min,max" in seconds. The integer Random.Range
                    // excludes max, so "10,20" gives 10 to 19 seconds.
                    int seconds = UnityEngine.Random.Range(int.Parse(times[0]), int.Parse(times[1]));
                    yield return new WaitForSeconds(seconds);

                    // The global count is increased after every ShowCustomer call made while a
                    // seat is free, including calls where ShowCustomer found no task and returned
                    // without spawning.
                    while (challenge.SubRoleCount > Global.ChallengeCommonUserCnt)
                    {
                        bool noRoom = NoRoomForCommonCustomer();
                        if (!noRoom)
                        {
                            ShowCustomer(challenge);
                            ++Global.ChallengeCommonUserCnt;
                        }
                        // SubTargetDuration uses the same "min,max" format, with max excluded, for
                        // the wait between customers.
                        times = challenge.SubTargetDuration.Split(',');
                        seconds = UnityEngine.Random.Range(int.Parse(times[0]), int.Parse(times[1]));
                        yield return new WaitForSeconds(seconds);
                    }
                }
            }
            else
            {
                while (customerFlag < 4)
                {
                    float ratio = BurgerUtility.CustomerRatio();
                    // For example, a ratio of 2 gives 30 seconds between spawn attempts.
                    float second = 60 / ratio;
                    yield return new WaitForSeconds(customerFlag == -1 ? 0 : second);

                    bool noRoom = NoRoomForCommonCustomer();
                    if (!noRoom)
                    {
                        ShowCustomer(null);
                    }

                    ++customerFlag;
                }

                // The next copy starts at 0 rather than -1, so every spawn after the first pass
                // waits the full interval.
                customerFlag = 0;
                if (customerCor != null)
                {
                    StopCoroutine(customerCor);
                }
                customerCor = StartCoroutine(StartProductCustomer());
            }
        }

        /// <summary>
        /// Every frame it retries queued plates onto the vertical conveyor, keeps each
        /// workstation's animation in step with its line conveyor's making flag, and shows a touch
        /// effect for a new tap or click.
        /// </summary>
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // sometimes the plate can't present in conveyor because of the top conveyor could be busy.
            List<Pair<WorkStation, Plate>> NeedRemove = new List<Pair<WorkStation, Plate>>(m_plateList.Count);
            // Accepted pairs are collected in a separate list first, because removing from
            // m_plateList inside this foreach would throw InvalidOperationException.
            foreach (var pair in m_plateList)
            {
                bool queued = m_VerticalConvoyer.QueuePlate(pair.Second);
                if (queued)
                {
                    NeedRemove.Add(pair);
                }
            }

            foreach (var pair in NeedRemove)
            {
                if (m_plateList.Contains(pair))
                {
                    m_plateList.Remove(pair);
                }
                // BurgerOut is called only after the vertical conveyor has accepted the plate, so
                // the station is released exactly once for each accepted plate.
                pair.First.BurgerOut();
            }


            // Animations of workstation	
            foreach (var convoyer in m_LineConvoyers)
            {
                // The line conveyor's position in its list doubles as the workstation index, which
                // relies on the alignment set up in InitConveyor and InitWorkStation.
                int index = m_LineConvoyers.IndexOf(convoyer);
                if (!GameEntry.PersistentData.WorkStationIsUnlock(index, mScene.Id))
                {
                    continue;
                }

                // Only changes trigger an animation. Flag 0 after any positive value stops making.
                // Flag 1 after 0 or 2 starts making with false. Flag 2 after 0, 1 or 3 starts
                // making with true. Flag 3 after 2 goes to click idle with false, and after 0 or 1
                // with true.
                int flag = convoyer.MakingFlag();
                if (MakingFlags.ContainsKey(index))
                {
                    int preflag = MakingFlags[index];
                    if (flag == 0)
                    {
                        if (preflag > 0)
                        {
                            m_WorkStations[index].StopMakingAnimation();
                        }
                    }
                    else if (flag == 1)
                    {
                        if (preflag == 0 || preflag == 2)
                        {
                            m_WorkStations[index].StartMakingAnimation(false);
                        }
                    }
                    else if (flag == 2)
                    {
                        if (preflag == 1 || preflag == 0 || preflag == 3)
                        {
                            m_WorkStations[index].StartMakingAnimation(true);
                        }
                    }
                    else if (flag == 3)
                    {
                        if (preflag == 2)
                        {
                            m_WorkStations[index].ToClickIdle(false);
                        }
                        else if (preflag != 3)
                        {
                            m_WorkStations[index].ToClickIdle(true);
                        }
                    }
                    MakingFlags[index] = flag;
                }
                else
                {
                    // On the first sighting, 1 and 2 start making, 0 plays the chef idle, and 3 is
                    // only recorded.
                    if (flag == 1)
                    {
                        m_WorkStations[index].StartMakingAnimation(false);
                    }
                    else if (flag == 2)
                    {
                        m_WorkStations[index].StartMakingAnimation(true);
                    }
                    else if (flag == 0)
                    {
                        m_WorkStations[index].ChefIdleAnimation();
                    }
                    MakingFlags[index] = flag;
                }
            }

            // Touch/Click detection for ui form & scene
            if (Input.touchSupported)
            {
                // Only the first touch, and only in its Began phase, produces an effect, so a held
                // finger fires once.
                if (Input.touches.Length > 0)
                {
                    if (Input.touches[0].phase == TouchPhase.Began)
                    {
                        // Whatever Global.ClickObject returns for the point is passed on; a null
                        // result takes the world-effect path in ShowTouchEffect.
                        GameObject found = Global.ClickObject(Input.GetTouch(0).position);
                        ShowTouchEffect(Input.touches[0].position, found);
                    }
                }
            }
            else
            {
                // Without touch support, only a left mouse button press counts.
                if (Input.GetMouseButtonDown(0))
                {
                    GameObject found = Global.ClickObject(Input.mousePosition);
                    ShowTouchEffect(Input.mousePosition, found);
                }
            }
        }

        /// <summary>
        /// When a boss is ready, every unlocked station starts work for seat 3. For a customer, a
        /// leaving one is cleaned up and hidden; otherwise its wanted count is set and unlocked
        /// stations start work for its seat. During a challenge a staying customer needs a task,
        /// and its task product count is reset to 0.
        /// </summary>
        void OnCustomerReady(object sender, GameEventArgs e)
        {
            if (sender is Boss)
            {
                for (int i = 0; i < m_WorkStations.Count; ++i)
                {
                    if (GameEntry.PersistentData.WorkStationIsUnlock(i, mScene.Id))
                    {
                        m_WorkStations[i].StartNext(3, sender as Person);
                    }
                }
            }
            else
            {
                Customer customer = (Customer)sender;

                if (Global.InChallenge && !customer.GetLeavingFlag())
                {
                    if (customer.GetChallengeTask() == null)
                    {
                        // During a challenge, a staying customer with no task is ignored entirely,
                        // so no station starts work for it.
                        return;
                    }
                    if (Global.TaskProductCnt.ContainsKey(customer))
                    {
                        Global.TaskProductCnt[customer] = 0;
                    }
                    else
                    {
                        Global.TaskProductCnt.Add(customer, 0);
                    }
                }

                if (customer.GetLeavingFlag())
                {
                    // A departing VIP returns every line conveyor and all three main conveyors
                    // from their VIP state.
                    if (customer.IsVip)
                    {
                        foreach (var lineConvoyer in m_LineConvoyers)
                        {
                            lineConvoyer.VipLeave();
                        }
                        m_VerticalConvoyer.VipLeave();
                        m_HorLeftConvoyer.VipLeave();
                        m_HorRightConvoyer.VipLeave();
                    }

                    if (GameEntry.Entity.IsValidEntity(customer.Entity))
                    {
                        GameEntry.Entity.HideEntity(customer.Id);
                    }
                }
                else
                {
                    // An ordinary customer wants one burger per unlocked station. A VIP's count is
                    // multiplied by its own BurgerCount when VipLevelupBurgerCnt is 0, or by that
                    // count otherwise; for example, 4 stations and a VIP count of 3 gives 12.
                    customer.WantBurgerCount = UnlockedWorkStationCount();
                    if (customer.IsVip)
                    {
                        if (VipLevelupBurgerCnt == 0)
                        {
                            customer.WantBurgerCount = UnlockedWorkStationCount() * customer.DRCustomer.BurgerCount;
                        }
                        else
                        {
                            customer.WantBurgerCount = UnlockedWorkStationCount() * VipLevelupBurgerCnt;
                        }

                        foreach (var lineConvoyer in m_LineConvoyers)
                        {
                            lineConvoyer.VipShown(customer.DRCustomer);
                        }
                        foreach (var ws in m_WorkStations)
                        {
                            ws.VipShown(customer.DRCustomer);
                        }

                        m_VerticalConvoyer.VipShown(customer.DRCustomer);
                        m_HorLeftConvoyer.VipShown(customer.DRCustomer);
                        m_HorRightConvoyer.VipShown(customer.DRCustomer);
                    }

                    for (int i = 0; i < m_WorkStations.Count; ++i)
                    {
                        if (GameEntry.PersistentData.WorkStationIsUnlock(i, mScene.Id))
                        {
                            m_WorkStations[i].StartNext(customer.CustomerIndex, customer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tears down in this order: workstation components, VIP plates, effects, the customer
        /// coroutine, persons, board burger models, conveyor components, event handlers, and
        /// finally the back-image tweens. Conveyors and workstations are components added to scene
        /// objects, so destroying them removes only the components, and the next OnShow adds fresh
        /// ones.
        /// </summary>
        protected override void OnHide(object userData)
        {
            base.OnHide(userData);

            foreach (var station in m_WorkStations)
            {
                station.OnHide();
                // Destroy on a component removes just that component and leaves the worktable
                // GameObject in place.
                Destroy(station);
            }
            m_WorkStations.Clear();

            if (VipBurgerPlates != null)
            {
                foreach (var p in VipBurgerPlates)
                {
                    // Plates that are no longer available are skipped, so they are not hidden
                    // twice.
                    if (p.Available)
                    {
                        GameEntry.Entity.HideEntity(p.Id);
                    }
                }
                VipBurgerPlates.Clear();
            }

            if (GameEndEffect != null)
            {
                Destroy(GameEndEffect);
            }

            if (GameEndLineEffect != null)
            {
                Destroy(GameEndLineEffect);
            }

            foreach (var p in particleList)
            {
                Destroy(p);
            }

            foreach (var p in touchParticleList)
            {
                Destroy(p);
            }

            foreach (var p in touchSceneParticleList)
            {
                Destroy(p);
            }

            if (customerCor != null)
            {
                StopCoroutine(customerCor);
            }

            // Each person is hidden only if the entity manager still knows its id.
            foreach (KeyValuePair<int, Person> entry in m_Persons)
            {
                if (GameEntry.Entity.GetEntity(entry.Value.Id) != null)
                {
                    GameEntry.Entity.HideEntity(entry.Value.Id);
                }
            }
            m_Persons.Clear();

            foreach (var tmp in boardBurgerList)
            {
                Destroy(tmp.Value.Second);
            }

            foreach (var convoyer in m_LineConvoyers)
            {
                Destroy(convoyer);
            }
            m_LineConvoyers.Clear();
            Destroy(m_VerticalConvoyer);
            Destroy(m_HorLeftConvoyer);
            Destroy(m_HorRightConvoyer);

            GameEntry.Event.Unsubscribe(WorkStationIdleEvent.EventId, OnWorkStationIdle);
            GameEntry.Event.Unsubscribe(HRGotEndPoint.EventId, OnResGotEnd);
            GameEntry.Event.Unsubscribe(WantQueueEvent.EventId, OnWantQueue);
            GameEntry.Event.Unsubscribe(CustomerReadyEvent.EventId, OnCustomerReady);
            GameEntry.Event.Unsubscribe(PlateGotTargetEvent.EventId, OnPlateGotTarget);
            GameEntry.Event.Unsubscribe(BurgerUpgradeEvent.EventId, OnBoardBurgerChanged);
            GameEntry.Event.Unsubscribe(PlateShownEvent.EventId, OnPlateShown);

            GameEntry.Event.Unsubscribe(BossShowEvent.EventId, OnBossShow);
            GameEntry.Event.Unsubscribe(CustomerAnimationEvent.EventId, OnCustomerAnimation);

            // Rewinding puts every back-image tween, such as Boss_In and Boss_Win, back to its
            // start state for the next showing.
            GameObject backImage = transform.Find("Background/BackImage").gameObject;
            DOTweenAnimation[] backAnimations = backImage.GetComponents<DOTweenAnimation>();
            foreach (DOTweenAnimation tween in backAnimations)
            {
                tween.DORewind();
            }
        }

        /// <summary>
        /// The sender is a line conveyor. Its list position picks the matching workstation, and the
        /// arriving resource type is added to that station's current plate, if it has one.
        /// </summary>
        private void OnResGotEnd(object sender, GameEventArgs e)
        {
            LineConveyor convoyer = sender as LineConveyor;
            int index = m_LineConvoyers.IndexOf(convoyer);
            if (index < m_WorkStations.Count)
            {
                WorkStation station = m_WorkStations[index];
                HRGotEndPoint args = (HRGotEndPoint)e;
                if (station.GetCurPlate() != null)
                {
                    station.GetCurPlate().AddResource(args.ResTypeId);
                }
            }
        }

        /// <summary>
        /// Records the station together with the plate it holds at this moment. OnUpdate keeps
        /// retrying until the vertical conveyor accepts that plate.
        /// </summary>
        private void OnWantQueue(object sender, GameEventArgs e)
        {
            WorkStation workstation = sender as WorkStation;
            m_plateList.Add(new Pair<WorkStation, Plate>(workstation, workstation.GetCurPlate()));
        }

        /// <summary>
        /// Chooses a burger for an idle unlocked station: the shared advance burger if the station
        /// is flagged, otherwise its own regular burger (the index-th by Id). Only materials whose
        /// Level is at most the burger's level are queued, each with a new serial id. For example,
        /// at level 3, materials of levels 1, 2 and 4 give two resources.
        /// </summary>
        private void OnWorkStationIdle(object sender, GameEventArgs e)
        {
            WorkStation station = (WorkStation)sender;

            int index = m_WorkStations.IndexOf(station);

            if (index < 0)
            {
                return;
            }

            bool unlocked = GameEntry.PersistentData.WorkStationIsUnlock(index, mScene.Id);
            if (unlocked)
            {
                LineConveyor convoyer = m_LineConvoyers[index];
                int sceneId = this.mScene.Id;
                DRBurger burger;
                Pair<bool, int> advBurger = AdvBurgerFlags[index];
                // A flagged station makes the cached advance burger and counts up to
                // AdvBurgerCount before leaving the run. For example, with a quota of 2 and 3
                // flagged stations, the counter falls from 3 to 0 after six of these calls, and
                // the cache is then cleared.
                if (advBurger.First)
                {
                    if (cachedAdvBurger == null)
                    {
                        DRBurger[] burgers = GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRows(p => p.IsAdvBurger == 1 && p.SceneId == mScene.Id);
                        float rand = UnityEngine.Random.Range(0.0f, 1.0f);
                        int pickIndex = (int)(rand * burgers.Length);
                        // The float Random.Range includes 1.0, which would index one past the end,
                        // so that case is clamped to the last row.
                        if (pickIndex == burgers.Length)
                        {
                            --pickIndex;
                        }
                        burger = burgers[pickIndex];
                        cachedAdvBurger = burger;

                        if (!GameEntry.PersistentData.AdvBurgerShown(burger.Id))
                        {
                            GameEntry.PersistentData.SetAdvBurgerShown(burger.Id);
                        }
                    }

                    burger = cachedAdvBurger;

                    ++advBurger.Second;
                    if (advBurger.Second >= AdvBurgerCount)
                    {
                        advBurger.First = false;
                        advBurger.Second = 0;
                        --advBurgerWorkStationCounter;
                    }
                    AdvBurgerFlags[index] = advBurger;

                    if (advBurgerWorkStationCounter == 0)
                    {
                        cachedAdvBurger = null;
                    }
                }
                else
                {
                    var burgers = from p in GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRows(p => p.SceneId == sceneId && p.IsAdvBurger == 0) orderby p.Id select p;
                    // A station whose index has no regular burger row gets nothing and stays idle.
                    if (index >= burgers.Count())
                    {
                        return;
                    }
                    burger = burgers.ElementAt(index);
                }

                int burgerLevel = GameEntry.PersistentData.GetBurgerLevel(burger.Id);
                // The plate is given its burger before its resources arrive through OnResGotEnd.
                station.GetCurPlate().Burger = burger;
                List<Pair<int, int>> reslist = new List<Pair<int, int>>(burger.MaterailIds.Length);
                foreach (var id in burger.MaterailIds)
                {
                    DRMaterail material = GameEntry.DataTable.GetDataTable<DRMaterail>().GetDataRow(
                        p => p.Id == id);
                    // Material ids with no table row are skipped.
                    if (material == null)
                    {
                        continue;
                    }
                    if (material.Level <= burgerLevel)
                    {
                        reslist.Add(new Pair<int, int>(GameEntry.Entity.GenerateSerialId(), material.Id));
                    }
                }

                // The making time passed to the conveyor depends on the burger's current level.
                convoyer.PrePutResource(reslist, burger.GetMakingTimeByBurgerLevel(burgerLevel));
            }
        }

        /// <summary>
        /// Sends the enter-game statistic through the SDK manager at most once, guarded by a global
        /// flag that outlives this entity.
        /// </summary>
        public void StartGame()
        {
            if (!Global.GameStartEventSent)
            {
                Global.GameStartEventSent = true;

                NORTETECManager sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                sdkManager.EnterGame.status = 1;
                sdkManager.SendEvent(SDKStatisticsEventType.EnterGame);
            }
        }

        /// <summary>
        /// Finds the nine conveyor objects by hierarchy path and adds a component to each;
        /// GameObject.Find returns only active objects. The vertical conveyor's target keeps only
        /// the left horizontal conveyor's y, with x and z set to 0. The line conveyors alternate
        /// direction, each with its own speed.
        /// </summary>
        void InitConveyor()
        {
            GameObject vergo = GameObject.Find("MainConvoyer/Convoyer_Vertical_Main");
            GameObject leftRawConvoyGo = GameObject.Find("TopSell/ConveyorTable_Left/Convoyer_Horizontal_Left/Convoyer_Horizontal_Left_Main");
            GameObject rightRawConvoyGo = GameObject.Find("TopSell/ConveyorTable_Left/Convoyer_Horizontal_Right/Convoyer_Horizontal_Right_Main");
            GameObject lineOneLeft = GameObject.Find("Line1/Left/ConveyorTable/Convoyer");
            GameObject lineOneRight = GameObject.Find("Line1/Right/ConveyorTable/Convoyer");
            GameObject lineTwoLeft = GameObject.Find("Line2/Left/ConveyorTable/Convoyer");
            GameObject lineTwoRight = GameObject.Find("Line2/Right/ConveyorTable/Convoyer");
            GameObject lineThreeLeft = GameObject.Find("Line3/Left/ConveyorTable/Convoyer");
            GameObject lineThreeRight = GameObject.Find("Line3/Right/ConveyorTable/Convoyer");

            // OnHide destroys these components, so every showing adds new ones to the same scene
            // objects.
            vergo.AddComponent<MainConveyor>();
            m_VerticalConvoyer = vergo.GetComponent<MainConveyor>();
            m_VerticalConvoyer.Direction = ConveyorDirection.DownToUp;
            m_VerticalConvoyer.SetTargetPosition(new Vector3(0, leftRawConvoyGo.transform.position.y, 0));

            leftRawConvoyGo.AddComponent<MainConveyor>();
            m_HorLeftConvoyer = leftRawConvoyGo.GetComponent<MainConveyor>();
            m_HorLeftConvoyer.Direction = ConveyorDirection.RightToLeft;

            rightRawConvoyGo.AddComponent<MainConveyor>();
            m_HorRightConvoyer = rightRawConvoyGo.GetComponent<MainConveyor>();
            m_HorRightConvoyer.Direction = ConveyorDirection.LeftToRight;

            m_LineConvoyers = new List<LineConveyor>(6);
            lineOneLeft.AddComponent<LineConveyor>();
            LineConveyor oneLeftConveyor = lineOneLeft.GetComponent<LineConveyor>();
            oneLeftConveyor.Direction = ConveyorDirection.LeftToRight;
            oneLeftConveyor.Speed = 0.6f;

            lineOneRight.AddComponent<LineConveyor>();
            LineConveyor oneRightConveyor = lineOneRight.GetComponent<LineConveyor>();
            oneRightConveyor.Direction = ConveyorDirection.RightToLeft;
            oneRightConveyor.Speed = 0.5f;


            lineTwoLeft.AddComponent<LineConveyor>();
            LineConveyor twoLeftConveyor = lineTwoLeft.GetComponent<LineConveyor>();
            twoLeftConveyor.Direction = ConveyorDirection.LeftToRight;
            twoLeftConveyor.Speed = 0.55f;

            lineTwoRight.AddComponent<LineConveyor>();
            LineConveyor twoRightConveyor = lineTwoRight.GetComponent<LineConveyor>();
            twoRightConveyor.Direction = ConveyorDirection.RightToLeft;
            twoRightConveyor.Speed = 0.56f;


            lineThreeLeft.AddComponent<LineConveyor>();
            LineConveyor threeLeftConveyor = lineThreeLeft.GetComponent<LineConveyor>();
            threeLeftConveyor.Direction = ConveyorDirection.LeftToRight;
            threeLeftConveyor.Speed = 0.57f;

            lineThreeRight.AddComponent<LineConveyor>();
            LineConveyor threeRightConveyor = lineThreeRight.GetComponent<LineConveyor>();
            threeRightConveyor.Direction = ConveyorDirection.RightToLeft;
            threeRightConveyor.Speed = 0.48f;

            // The order of these Adds defines the index mapping that InitWorkStation repeats for
            // the worktables.
            m_LineConvoyers.Add(oneLeftConveyor);
            m_LineConvoyers.Add(oneRightConveyor);
            m_LineConvoyers.Add(twoLeftConveyor);
            m_LineConvoyers.Add(twoRightConveyor);
            m_LineConvoyers.Add(threeLeftConveyor);
            m_LineConvoyers.Add(threeRightConveyor);
        }

        /// <summary>
        /// Finds where the upgraded burger sits among the scene's regular burgers in Id order and
        /// refreshes that station's board. If the id is not found, index stays 0 and station 0's
        /// board is refreshed.
        /// </summary>
        void OnBoardBurgerChanged(object sender, GameEventArgs e)
        {
            BurgerUpgradeEvent info = (BurgerUpgradeEvent)e;
            int sceneId = mScene.Id;
            var burgers = from p in GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRows(p => p.SceneId == sceneId && p.IsAdvBurger == 0) orderby p.Id select p;
            int index = 0;
            // The LINQ query is deferred, so Count() and ElementAt run it again on every loop
            // pass.
            for (int i = 0; i < burgers.Count(); ++i)
            {
                if (info.BurgerId == burgers.ElementAt(i).Id)
                {
                    index = i;
                    break;
                }
            }
            UpdateBoardBurgerAtIndex(index);
        }

        /// <summary>
        /// For an unlocked station it sets three things: a star sprite for the highest unlocked
        /// inner material, an "LV" level caption, and the burger model for the highest prefab level
        /// reached. For example, inner material levels [1, 3, 5, 7, 9] at level 6 give index 2 and
        /// the three-star sprite.
        /// </summary>
        void UpdateBoardBurgerAtIndex(int index)
        {
            int sceneId = mScene.Id;
            bool unlocked = GameEntry.PersistentData.WorkStationIsUnlock(index, mScene.Id);
            if(unlocked)
            {
                var burgers = from p in GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRows(p => p.SceneId == sceneId && p.IsAdvBurger == 0) orderby p.Id select p;
                DRBurger burger = burgers.ElementAt(index);
                int level = GameEntry.PersistentData.GetBurgerLevel(burger.Id);
                var innerMaterials = burger.GetInnerMaterials();
                int maxAvailableIndex = 0;
                // If no inner material's level is reached, maxAvailableIndex stays 0 and the
                // one-star sprite is used.
                for (int i = innerMaterials.Count - 1; i >= 0; --i)
                {
                    if (innerMaterials[i].Level <= level)
                    {
                        maxAvailableIndex = i;
                        break;
                    }
                }

                SpriteRenderer levelStarImage = m_WorkStations[index].transform.parent.Find("Board/Board_BG/Unlock/Board_Lable").GetComponent<SpriteRenderer>();
                // The sprite is assigned when the asynchronous load completes, not during this
                // call.
                GameEntry.Resource.LoadAsset(AssetUtility.GetSceneTextureAssets(LevelStarImageNames[maxAvailableIndex]), typeof(Sprite), new GameFramework.Resource.LoadAssetCallbacks(
                    (assetName, asset, duration, userData) =>
                    {
                        Sprite sprite = asset as Sprite;
                        levelStarImage.sprite = sprite;
                    }));

                string text = string.Format("LV{0}", level);
                TextMesh levelText = m_WorkStations[index].transform.parent.Find("Board/Board_BG/Unlock/Text_level").GetComponent<TextMesh>();
                levelText.text = text;

                DRBurgerPrefab pb = null;
                // Rows are sorted by Level descending, so the first one at or below the burger
                // level is the highest reached. For example, prefab levels 1, 5 and 10 at level 7
                // pick the level-5 row.
                var array = from p in GameEntry.DataTable.GetDataTable<DRBurgerPrefab>().GetDataRows(p => p.BurgerId == burger.Id) orderby p.Level descending select p;
                foreach (var item in array)
                {
                    if (item.Level <= level)
                    {
                        pb = item;
                        break;
                    }
                }
                if (pb != null)
                {
                    bool create = false;
                    // A new model is built only when the station has none yet or its prefab row id
                    // differs from the one shown.
                    if (boardBurgerList.ContainsKey(index))
                    {
                        if (boardBurgerList[index].First != pb.Id)
                        {
                            create = true;
                        }
                    }
                    else
                    {
                        create = true;
                    }
                    if (create)
                    {
                        Transform cont = m_WorkStations[index].transform.parent.Find("Board/Board_BG/Unlock/Image_Burger");
                        // The old model is destroyed right away, but the new one is recorded only
                        // when its load completes, so the index has no entry while the load is
                        // pending.
                        DestroyDynamicBurger(index);
                        GameEntry.Resource.LoadAsset(AssetUtility.GetUIBurgerAssets(pb.Prefab), new GameFramework.Resource.LoadAssetCallbacks(
                            (assetName, asset, duration, userData) =>
                            {
                                GameObject go = asset as GameObject;
                                GameObject newObj = Instantiate(go, cont);
                                newObj.transform.localScale = new Vector3(0.01f, 0.01f, 1);

                                Pair<int, GameObject> pair = new Pair<int, GameObject>(pb.Id, newObj);
                                boardBurgerList[index] = pair;
                            }));
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the locked and open captions on every board, station 0 included. The locked
        /// caption is filled in with the player level that the station's regular burger needs.
        /// </summary>
        public void ChangeLanguage()
        {
            for (int i = 0; i < m_WorkStations.Count; ++i)
            {
                var lockedText = m_WorkStations[i].transform.parent.Find("Board/Board_BG/Locked/Text").GetComponent<TextMesh>();
                string lockedFormat = LocalizeFormatHelper.GetLocalizedString(WorkTableLockedFormat);
                int currentSceneId = mScene.Id;
                var sceneBurgers = from p1 in GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRows(p => p.SceneId == currentSceneId && p.IsAdvBurger == 0) orderby p1.Id select p1;
                if (i < sceneBurgers.Count())
                {
                    var burger = sceneBurgers.ElementAt(i);
                    lockedText.text = LocalizeFormatHelper.FormatValue(lockedFormat, burger.NeedPlayerLevel);
                }

                var openText = m_WorkStations[i].transform.parent.Find("Board/Board_BG/Open/Text").GetComponent<TextMesh>();
                openText.text = LocalizeFormatHelper.GetLocalizedString(WorkTableOpenFormat);
            }
        }

        /// <summary>
        /// Refreshes the board of every station; UpdateBoardBurgerAtIndex skips locked ones.
        /// </summary>
        void UpdateBoardBurger()
        {
            for (int i = 0; i < m_WorkStations.Count; ++i)
            {
                UpdateBoardBurgerAtIndex(i);
            }
        }

        /// <summary>
        /// Does nothing if no model is recorded for the index.
        /// </summary>
        void DestroyDynamicBurger(int index)
        {
            if (!boardBurgerList.ContainsKey(index))
            {
                return;
            }

            Destroy(boardBurgerList[index].Second);
            boardBurgerList.Remove(index);
        }

        /// <summary>
        /// Adds a WorkStation component to each of the six worktables in the same path order as the
        /// line conveyors, and gives station i the i-th regular burger by Id. It then sets each
        /// board's state, captions and click handler, and finally draws the board burgers.
        /// </summary>
        void InitWorkStation()
        {
            //Workstation ready done, need to unlock specific ones
            m_WorkStations = new List<WorkStation>(6);

            // Sorting by Id makes burger i belong to station i. Six rows are needed, or burgers[i]
            // throws ArgumentOutOfRangeException.
            List<DRBurger> burgers = (from p in GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRows(
                p => p.SceneId == mScene.Id && p.IsAdvBurger == 0) select p).OrderBy(p => p.Id).ToList();

            GameObject ws1 = GameObject.Find("Line1/Left/WorkTable");
            {
                // The first worktable's sprite size is copied to all six line conveyors, so every
                // station is treated as that size.
                SpriteRenderer spriteRenderer = ws1.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    foreach (var convoyer in m_LineConvoyers)
                    {
                        convoyer.WorkStationWidth = spriteRenderer.size.x;
                        convoyer.WorkStationHeight = spriteRenderer.size.y;
                    }
                }
            }


            ws1.AddComponent<WorkStation>();
            WorkStation ws = ws1.GetComponent<WorkStation>();
            ws.SetBurger(burgers[0]);
            m_WorkStations.Add(ws);

            GameObject ws2 = GameObject.Find("Line1/Right/WorkTable");
            ws2.AddComponent<WorkStation>();
            ws = ws2.GetComponent<WorkStation>();
            ws.SetBurger(burgers[1]);
            m_WorkStations.Add(ws);

            GameObject ws3 = GameObject.Find("Line2/Left/WorkTable");
            ws3.AddComponent<WorkStation>();
            ws = ws3.GetComponent<WorkStation>();
            ws.SetBurger(burgers[2]);
            m_WorkStations.Add(ws);

            GameObject ws4 = GameObject.Find("Line2/Right/WorkTable");
            ws4.AddComponent<WorkStation>();
            ws = ws4.GetComponent<WorkStation>();
            ws.SetBurger(burgers[3]);
            m_WorkStations.Add(ws);

            GameObject ws5 = GameObject.Find("Line3/Left/WorkTable");
            ws5.AddComponent<WorkStation>();
            ws = ws5.GetComponent<WorkStation>();
            ws.SetBurger(burgers[4]);
            m_WorkStations.Add(ws);

            GameObject ws6 = GameObject.Find("Line3/Right/WorkTable");
            ws6.AddComponent<WorkStation>();
            ws = ws6.GetComponent<WorkStation>();
            ws.SetBurger(burgers[5]);
            m_WorkStations.Add(ws);

            for (int i = 0; i < m_WorkStations.Count; i++)
            {
                bool unlocked = GameEntry.PersistentData.WorkStationIsUnlock(i, mScene.Id);

                Button btn = m_WorkStations[i].transform.parent.Find("Board/Board_BG/Canvas/Button_OpenData").GetComponent<Button>();
                // Station 0 always gets the unlocked start, with the chef playing in. Its board
                // state and captions are not set here, and its button is not added to buttonList.
                if (i == 0)
                {
                    InitWorkstationUnlockedStatus(0);
                }
                if (i > 0)
                {
                    if (!unlocked)
                    {
                        bool canUnlock = GameEntry.PersistentData.WorkStationCanUnlock(i, mScene.Id);
                        if (canUnlock)
                        {
                            // Status 0 shows the open board (can unlock), -1 shows the locked
                            // board, and 1 shows the unlocked board.
                            UpdateWorkstationStatus(i, 0);
                        }
                        else
                        {
                            UpdateWorkstationStatus(i, -1);
                        }
                    }
                    else
                    {
                        InitWorkstationUnlockedStatus(i);
                        UpdateWorkstationStatus(i, 1);
                    }

                    var lockedText = m_WorkStations[i].transform.parent.Find("Board/Board_BG/Locked/Text").GetComponent<TextMesh>();
                    string lockedFormat = LocalizeFormatHelper.GetLocalizedString(WorkTableLockedFormat);
                    int currentSceneId = mScene.Id;
                    var sceneBurgers = from p in GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRows(p => p.SceneId == currentSceneId && p.IsAdvBurger == 0) orderby p.Id select p;
                    if (i < sceneBurgers.Count())
                    {
                        DRBurger burger = sceneBurgers.ElementAt(i);
                        lockedText.text = LocalizeFormatHelper.FormatValue(lockedFormat, burger.NeedPlayerLevel);
                    }

                    var openText = m_WorkStations[i].transform.parent.Find("Board/Board_BG/Open/Text").GetComponent<TextMesh>();
                    openText.text = LocalizeFormatHelper.GetLocalizedString(WorkTableOpenFormat);

                    // This makes a button's position in buttonList equal to its station index
                    // minus 1.
                    buttonList.Add(btn);
                }

                // The buttons belong to scene objects that OnHide does not destroy, so listeners
                // left from an earlier showing are cleared before one is added.
                btn.onClick.RemoveAllListeners();
                // The tap sound plays on every click, even when the click is then ignored because
                // a challenge is running or the burger form is open.
                btn.onClick.AddListener(() =>
                {
                    GameEntry.Sound.PlaySound(Constant.Sound.ButtonTap, null, null);
                    if (Global.InChallenge || Global.BurgerFormOpened)
                    {
                        return;
                    }

                    // For example, station 2's button sits at list position 1, which gives index
                    // 2. Station 0's button is not in the list, so IndexOf returns -1, which also
                    // gives 0.
                    int index = (buttonList.IndexOf(btn) + 1);
                    int currentSceneId = mScene.Id;
                    var sceneBurgers = from p in GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRows(p => p.SceneId == currentSceneId && p.IsAdvBurger == 0) orderby p.Id select p;
                    DRBurger burger = sceneBurgers.ElementAt(index);
                    bool stationUnlocked = GameEntry.PersistentData.WorkStationIsUnlock(index, currentSceneId);
                    if (!stationUnlocked)
                    {
                        bool canUnlock = GameEntry.PersistentData.WorkStationCanUnlock(index, currentSceneId);
                        // If the station can be unlocked, the closed cover's WorkTable_In tween
                        // plays now. The real unlock, which sets the board, persists the unlock,
                        // refreshes the board and fires the events, waits for the chef tween to
                        // complete.
                        if (canUnlock)
                        {
                            //Unlock this work station
                            WorkStation station = m_WorkStations[index];
                            GameObject closed = station.transform.Find("S_WorkTableClosed_BG").gameObject;
                            DOTweenAnimation closedAnimations = closed.GetComponent<DOTweenAnimation>();
                            closedAnimations.DOPlayById("WorkTable_In");
                            GameEntry.Sound.PlaySound(Constant.Sound.WorkStationUnlock, null, null);
                            GameObject chief = station.transform.Find("Chief").gameObject;
                            DOTweenAnimation chiefAnimation = chief.GetComponent<DOTweenAnimation>();
                            // DOTween's OnComplete replaces the tween's existing completion
                            // callback, so only the latest handler set on the chef tween runs.
                            chiefAnimation.tween.OnComplete(() =>
                            {
                                UpdateWorkstationStatus(index, 1);
                                GameEntry.PersistentData.UnlockWorkStation(index, currentSceneId);
                                UpdateBoardBurgerAtIndex(index);

                                CommonEvent newStarEvent = ReferencePool.Acquire<CommonEvent>();
                                newStarEvent.EventType = CommonEventType.GotNewStar;
                                GameEntry.Event.Fire(this, newStarEvent);

                                if (!GameEntry.PersistentData.GetReviewFlag())
                                {
                                    // The review form opens after station 2 is unlocked in scene
                                    // 1, 3 or 5, as long as the review flag is not set.
                                    if (currentSceneId == 1 || currentSceneId == 3 || currentSceneId == 5)
                                    {
                                        if (index == 2)
                                        {
                                            GameEntry.UI.OpenUIForm(UIFormId.ReviewForm);
                                        }
                                    }
                                }

                                // Reports the unlocked burger's id to the statistics SDK.
                                NORTETECManager sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                                sdkManager.BurgerUnlockObj.type = burger.Id;
                                sdkManager.SendEvent(SDKStatisticsEventType.BurgerUnlock);

                                //Guide system
                                SendToGuideSystemEvent gEvent = ReferencePool.Acquire<SendToGuideSystemEvent>();
                                gEvent.Type = GuideEventType.OpenWorkStation;
                                GameEntry.Event.Fire(this, gEvent);

                                //Achivement
                                AchievementSystemEvent aEvent = ReferencePool.Acquire<AchievementSystemEvent>();
                                aEvent.Type = AchievementEventType.OpenWorkStation;
                                GameEntry.Event.Fire(this, aEvent);
                            });
                        }
                        else
                        {
                            //Show unlock burger form
                            GameEntry.UI.OpenUIForm(UIFormId.BurgerForm, new Pair<DRBurger, int>(burger, index));
                        }
                    }
                    else
                    {
                        //Burger upgrade form
                        GameEntry.UI.OpenUIForm(UIFormId.BurgerForm, new Pair<DRBurger, int>(burger, index));
                    }
                });
            }

            UpdateBoardBurger();
        }
        
        /// <summary>
        /// On each unlocked station's board, shows the level-up tip when the coins cover the cost
        /// of the next level, the burger is below its max level, and no challenge is running.
        /// </summary>
        public void UpdateWorkstationBoard()
        {
            for (int i = 0; i < m_WorkStations.Count; i++)
            {
                bool unlocked = GameEntry.PersistentData.WorkStationIsUnlock(i, mScene.Id);
                if (!unlocked)
                {
                    continue;
                }
                int currentSceneId = mScene.Id;
                var burgers = from p in GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRows(p => p.SceneId == currentSceneId && p.IsAdvBurger == 0) orderby p.Id select p;
                DRBurger burger = burgers.ElementAt(i);
                int burgerLevel = GameEntry.PersistentData.GetBurgerLevel(burger.Id);
                BigInteger totalCoin = GameEntry.PersistentData.GetCoinCount();

                //Upgrade props
                BigInteger needed = burger.UpgradeCost[burgerLevel - 1];
                WorkStation ws = m_WorkStations[i];
                GameObject levelup = ws.transform.parent.Find("Board/Tips_LevelUp").gameObject;
                if (needed <= totalCoin && burgerLevel < burger.MaxLevel && !Global.InChallenge)
                {
                    levelup.SetActive(true);
                }
                else
                {
                    levelup.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Plays the chef's Chef_In tween. The closed cover is hidden only for stations above 0.
        /// </summary>
        void InitWorkstationUnlockedStatus(int workstationIndex)
        {
            //Play the brush animation
            WorkStation ws = m_WorkStations[workstationIndex];
            GameObject chief = ws.transform.Find("Chief").gameObject;
            DOTweenAnimation chiefAnimations = chief.GetComponent<DOTweenAnimation>();
            chiefAnimations.DOPlayById("Chief_In");

            if (workstationIndex > 0)
            {
                //Hide the lock thing .. X.X
                GameObject closed = ws.transform.Find("S_WorkTableClosed_BG").gameObject;
                closed.SetActive(false);
            }
        }

        //-1 lock, 0 open, 1 unlocked
        void UpdateWorkstationStatus(int workstationIndex, int status)
        {
            // Only the upper bound is checked, so the index must be below the number of
            // workstations.
            if (workstationIndex >= m_WorkStations.Count)
            {
                throw new Exception("Invalid workstation index");
            }

            WorkStation ws = m_WorkStations[workstationIndex];
            Transform locked = ws.transform.parent.Find("Board/Board_BG/Locked");
            Transform unlocked = ws.transform.parent.Find("Board/Board_BG/Unlock");
            Transform open = ws.transform.parent.Find("Board/Board_BG/Open");
            // Exactly one of the three board groups stays active: Unlock for a positive status,
            // Locked for a negative one, Open for 0.
            if (status > 0)
            {
                unlocked.gameObject.SetActive(true);
                open.gameObject.SetActive(false);
                locked.gameObject.SetActive(false);
            }
            else if (status < 0)
            {
                locked.gameObject.SetActive(true);
                unlocked.gameObject.SetActive(false);
                open.gameObject.SetActive(false);
            }
            else
            {
                locked.gameObject.SetActive(false);
                unlocked.gameObject.SetActive(false);
                open.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Skipped if the player has the no-ad flag or their level is at or below the limit, which
        /// defaults to 3. A level-up always shows an ad; other triggers need more than
        /// IntAdInterval seconds since the last one. For example, with an interval of 60, a burger
        /// upgrade 45 seconds after an ad shows nothing.
        /// </summary>
        public void ShowInterstitialAd(bool isLevelup, int trigger)
        {
            if( GameEntry.PersistentData.NoAdFlag())
            {
                return;
            }

            int limit = 3;
            DRParam param = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Advertisement_level");
            if (param != null)
            {
                limit = int.Parse(param.Value);
            }

            // For example, with a limit of 3, levels 1 to 3 never see interstitials and level 4
            // onward can.
            if(GameEntry.PersistentData.GetPlayerLevel() <= limit)
            {
                return;
            }

            NORTETECManager sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
            bool adShow = false;
            if (isLevelup)
            {
                sdkManager.ShowIntAd();

                adShow = true;
                // Both paths reset the timer, so a level-up ad also delays the next time-based
                // one.
                Global.IntAdShowTime = DateTime.Now;
            }
            else if((DateTime.Now - Global.IntAdShowTime).TotalSeconds > IntAdInterval)
            {
                sdkManager.ShowIntAd();

                adShow = true;
                Global.IntAdShowTime = DateTime.Now;
            }

            if(adShow)
            {
                // Trigger 0 is player level-up, 1 is burger level-up, and any other value is scene
                // upgrade.
                if (trigger == 0)
                {
                    sdkManager.IntAdSource.source = "levelup";
                }
                else if (trigger == 1)
                {
                    sdkManager.IntAdSource.source = "burgerLevelup";
                }
                else
                {
                    sdkManager.IntAdSource.source = "sceneUpgrade";
                }
                sdkManager.SendEvent(SDKStatisticsEventType.InterstAd);
            }
        }

        public WorkStation GetWorkStation(int index)
        {
            // The index must be 0 to 5; anything else throws ArgumentOutOfRangeException.
            return m_WorkStations[index];
        }

        public int ConveyorCount()
        {
            // Nine conveyors: the vertical one, two horizontal ones and six line conveyors,
            // matching InitConveyor.
            return 9;
        }

        /// <summary>
        /// ResetData clears this and OnBossShow sets it. The final-boss spawning path waits on it.
        /// </summary>
        bool bossAnimationPlayed = false;
        /// <summary>
        /// BossAnimationCompleted releases the final-boss spawn wait. BossShown starts the
        /// challenge timer, but only if this object is active and the show data asked for a
        /// challenge.
        /// </summary>
        private void OnBossShow(object sender, GameEventArgs args)
        {
            BossShowEvent bossShow = (BossShowEvent)args;
            if (bossShow.EventType == BossShowType.BossAnimationCompleted)
            {
                //show boss animation complete
                bossAnimationPlayed = true;
            }
            else if(bossShow.EventType == BossShowType.BossShown)
            {
                //Boss start animation
                if (gameObject.activeSelf && mData.StartChallenge)
                {
                    challengeCor = StartCoroutine(ChallengeCo());
                }
            }
        }

        /// <summary>
        /// Set in OnShow from the userData passed to it.
        /// </summary>
        private GameBackgroundData mData = null;
        /// <summary>
        /// When a boss plays its In animation, this plays the Boss_In tween on the back image. For
        /// a final boss, Boss_Thunder is chained after Boss_In.
        /// </summary>
        private void OnCustomerAnimation(object sender, GameEventArgs args)
        {
            CustomerAnimationEvent aniEvent = (CustomerAnimationEvent)args;
            if (aniEvent.Type == CustomerAnimationEvent.AnimationType.In)
            {
                //Boss animation
                if (aniEvent.Customer.IsBoss())
                {
                    Boss boss = aniEvent.Customer as Boss;
                    DRChallenge challenge = boss.GetChallenge();

                    GameObject backImage = transform.Find("Background/BackImage").gameObject;
                    DOTweenAnimation[] animations = backImage.GetComponents<DOTweenAnimation>();
                    var bossIn = animations.FirstOrDefault(p => p.id == "Boss_In");
                    // The completion callback is attached before DOPlayById, so it is in place
                    // when Boss_In finishes. It replaces any earlier callback on that tween.
                    bossIn.tween.OnComplete(() =>
                    {
                        if (challenge.FinalBoss)
                        {
                            var thunder = animations.FirstOrDefault(p => p.id == "Boss_Thunder");
                            thunder.DOPlayById("Boss_Thunder");
                        }
                    });
                    bossIn.DOPlayById("Boss_In");
                }
            }
        }
        #endregion
    }
}
