/*
 * Shows the boss-challenge panel in one of three modes passed as an int in userData. Mode 1 is the
 * start or cooldown view, mode 2 is the victory view with a claim button, and mode 3 shows the
 * lose image followed by cooldown. For the chosen challenge record it loads the boss prefab and
 * the reward icons asynchronously, marks the progress slots and names the scene. The start and
 * claim buttons close the form through AnimateClose, which then fires a common event; claiming
 * first stamps the boss time that SetupCDMode counts the cooldown from.
 */
using System;
using System.Linq;
using System.Numerics;
using DG.Tweening;
using GameFramework;
using GameFramework.Resource;
using GameFramework.UI;
using BurgerIdle;
using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle
{
    public class BossForm : UGuiForm
    {
        [SerializeField] private Image StartImage;
        [SerializeField] private Image WaitImage;
        [SerializeField] private Image ClaimImage;

        [SerializeField] private Button CloseButton;
        [SerializeField] private Button StartButton;
        [SerializeField] private Button ClaimButton; 

        [SerializeField] private Text CDText; 
        
        [SerializeField] private GameObject PanelVictory;
        [SerializeField] private GameObject PanelFrame;

        [SerializeField] private GameObject PanelWin;
        [SerializeField] private GameObject ImageLose;
        
        
        [SerializeField] private GameObject PanelBigBoss;
        [SerializeField] private GameObject PanelSmallBoss;
        [SerializeField] private Image BigBossImage;
        [SerializeField] private Image SmallBossImage;
        /// <summary>
        /// Progress slots, indexed in parallel with ImageFinishObjects. OnOpen treats index 5 as
        /// the last slot, so both arrays need at least six entries.
        /// </summary>
        [SerializeField] private GameObject[] ImageOpenObjects;
        [SerializeField] private GameObject[] ImageFinishObjects;

        [SerializeField] private GameObject PanelCoin;
        [SerializeField] private Text CoinText;
        [SerializeField] private GameObject PanelDiamond;
        [SerializeField] private Text DiamondText;
        [SerializeField] private GameObject PanelProperty1;
        [SerializeField] private GameObject PanelProperty2;   
        [SerializeField] private Image ImgProperty1;
        [SerializeField] private Image ImgProperty2;
        [SerializeField] private Text TextProperty1;
        [SerializeField] private Text TextProperty2;

        [SerializeField] private Text SceneNameText;
        [SerializeField] private Text BossNumberText;

        [SerializeField] private GameObject ChallengesClearPanel;
        [SerializeField] private Text NextSceneNameText;
        
        
        /// <summary>
        /// The boss prefab instance currently shown; it is destroyed before each reload and on
        /// close.
        /// </summary>
        GameObject DynBoss;
        
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // userData must be a boxed int; a value other than 1, 2 or 3 skips all of the
            // mode-specific setup below.
            int mode = (int)userData;
            var doTweenAni = GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Shadow_In");
            doTweenAni.DORestartById("Shadow_In");

            var challenge = DRChallenge.CurrentChallenge();
            
            PanelWin.SetActive(false);
            ImageLose.SetActive(false);
            ChallengesClearPanel.SetActive(false);
            if (mode == 1)
            {
                PanelFrame.SetActive(true);
                PanelVictory.SetActive(false);
                
                SetupCDMode();
                
                PanelVictory.SetActive(false);
            }
            else if (mode == 2)
            {
                // Claim mode shows PrevChallenge instead of the current challenge, with only the
                // claim image visible.
                challenge = DRChallenge.PrevChallenge();
                StartImage.gameObject.SetActive(false);
                WaitImage.gameObject.SetActive(false);
                ClaimImage.gameObject.SetActive(true);
                
                PanelWin.SetActive(true);
                PanelFrame.SetActive(false);
                PanelVictory.SetActive(true);
                var doTweenAniVic = PanelVictory.GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Frame_WinIn");
                doTweenAniVic.DORestartById("Frame_WinIn");
            }
            else if(mode == 3)
            {
                ImageLose.SetActive(true);
                PanelWin.SetActive(false);
                
                var doTweenAniLose = ImageLose.GetComponent<DOTweenAnimation>();
                doTweenAniLose.DORestartById("Lose_Zoom");
                
                SetupCDMode();
            }
            
            // When the lookup returns null, the next available challenge is shown instead, and
            // outside claim mode the clear panel replaces the action images. If no challenge is
            // available at all, the form closes and stops setting up.
            bool clear = false;
            if (challenge == null)
            {
                clear = true;
                challenge = DRChallenge.NextAvailableChallenge();
                if (challenge == null)
                {
                    AnimateClose();
                    return;
                }
            }
           
            if (clear&&mode!=2)
            {
                StartImage.gameObject.SetActive(false);
                ClaimImage.gameObject.SetActive(false);
                WaitImage.gameObject.SetActive(false);
                ChallengesClearPanel.SetActive(true);
            }

            // Removes the boss from the previous open before loading another one, so a reopen does
            // not leave two instances under the boss image.
            if (DynBoss != null)
            {
                Destroy(DynBoss);
            }
            if (challenge.FinalBoss)
            {
                PanelBigBoss.SetActive(true);
                PanelSmallBoss.SetActive(false);

                // The boss prefab loads asynchronously, so DynBoss is set only once the callback
                // runs. A boss that comes in after the form closed is destroyed on the next open.
                GameEntry.Resource.LoadAsset(AssetUtility.GetUIItemAssets(challenge.UIPrefab), typeof(GameObject), new LoadAssetCallbacks((assetName, asset, duration, data) =>
                {
                    DynBoss = Instantiate(asset as GameObject, BigBossImage.transform);
                    BigBossImage.GetComponent<DOTweenAnimation>().DOPlayById("Boss_show");
                }));
            }
            else
            {
                PanelBigBoss.SetActive(false);
                PanelSmallBoss.SetActive(true);

                GameEntry.Resource.LoadAsset(AssetUtility.GetUIItemAssets(challenge.UIPrefab), typeof(GameObject), new LoadAssetCallbacks((assetName, asset, duration, data) =>
                {
                    DynBoss = Instantiate(asset as GameObject, SmallBossImage.transform);
                    var doTweenAniSmall = PanelSmallBoss.GetComponentsInChildren<DOTweenAnimation>().FirstOrDefault(p => p.id == "Table_show");
                    doTweenAniSmall.DOPlayById("Table_show");
                }));
            }
            
            // Each reward pair is a type and a value. Coin and diamond each have one panel, so a
            // later reward of the same type overwrites its text. Props fill only the first two
            // slots; a third or later prop is not shown.
            var rewards = challenge.GetRewards();
            var idx = 0;
            PanelCoin.SetActive(false);
            PanelDiamond.SetActive(false);
            PanelProperty1.SetActive(false);
            PanelProperty2.SetActive(false);
            foreach (var reward in rewards)
            {
                if (reward.First == RewardType.Coin) //Coin
                {
                    PanelCoin.SetActive(true);
                    CoinText.text = reward.Second.CustomString();
                }
                else if (reward.First == RewardType.Diamond)
                {
                    PanelDiamond.SetActive(true);
                    DiamondText.text = reward.Second.CustomString();
                }
                else if (reward.First == RewardType.Props)
                {
                    ++idx;
                    if(idx == 1) 
                    {
                        PanelProperty1.SetActive(true);
                        // For props, the pair's second value is the DRChallengeItem row id whose
                        // icon is loaded.
                        var dataItem = GameEntry.DataTable.GetDataTable<DRChallengeItem>().GetDataRow(reward.Second.ToInt());
                        GameEntry.Resource.LoadAsset(AssetUtility.GetUITextureAssets(dataItem.Icon), typeof(Sprite), new LoadAssetCallbacks((assetName, asset, duration, data) =>
                        {
                            ImgProperty1.sprite = asset as Sprite;
                        }));
                    } 
                    if(idx == 2)
                    {     
                        PanelProperty2.SetActive(true);
                        var dataItem = GameEntry.DataTable.GetDataTable<DRChallengeItem>().GetDataRow(reward.Second.ToInt());
                        GameEntry.Resource.LoadAsset(AssetUtility.GetUITextureAssets(dataItem.Icon), typeof(Sprite), new LoadAssetCallbacks((assetName, asset, duration, data) =>
                        {
                            ImgProperty2.sprite = asset as Sprite;
                        }));
                    }    
                }
            }

            var challengesLength = 0;
            // passCount is the number of challenges passed in this set, and challengesLength,
            // filled through the out parameter, is the size of the set.
            var passCount = challenge.CurrentChallengeIndex(out challengesLength);

            //设置关卡情况框架是否打开
            for (int i = 0; i < ImageOpenObjects.Length; ++i)
            {
                // Slot 5 stands for the last challenge, so the slots from challengesLength − 1 up
                // to 4 are hidden. Example: length 4 and passCount 2 give slots 0–1 finished, slot
                // 2 open, slots 3–4 hidden, and slot 5 open.
                if (i >= challengesLength - 1&& (i != 5))
                {
                    ImageOpenObjects[i].SetActive(false);
                    ImageFinishObjects[i].SetActive(false);
                }
                else
                {
                    if (i < passCount)
                    {
                        ImageOpenObjects[i].SetActive(false);
                        ImageFinishObjects[i].SetActive(true);
                    }
                    else
                    {
                        ImageOpenObjects[i].SetActive(true);
                        ImageFinishObjects[i].SetActive(false);
                    }
                }
            }

            // With length 4 and passCount 4 the loop leaves slot 5 open, because 5 < 4 is false.
            // This marks it finished, but only in claim mode.
            if (mode == 2 && passCount == challengesLength)
            {
                ImageOpenObjects[5].SetActive(false);
                ImageFinishObjects[5].SetActive(true);
            }

            if (mode != 2)
            {
                // Zooms the slot to play next: slot 5 when only the last challenge remains (length
                // 4, passCount 3), otherwise slot passCount. Claim mode plays no zoom.
                if (passCount == challengesLength - 1)//找到可以开启的关卡
                {
                    ImageOpenObjects[5].GetComponent<DOTweenAnimation>().DOPlayById("Level_Zoom");
                }
                else
                {
                    ImageOpenObjects[passCount].GetComponent<DOTweenAnimation>().DOPlayById("Level_Zoom");
                }
            }

            CloseButton.onClick.RemoveAllListeners();
            CloseButton.onClick.AddListener(()=>
            {
                AnimateClose();
            });
            
            StartButton.onClick.RemoveAllListeners();
            StartButton.onClick.AddListener(()=> {
                AnimateClose(1);
            });

            ClaimButton.onClick.RemoveAllListeners();
            ClaimButton.onClick.AddListener(()=> {
                // The boss time is stamped before closing; SetupCDMode and CDTimeCo measure the
                // cooldown from it.
                GameEntry.PersistentData.SetPrevBossTime();
                AnimateClose(2);
            });

            // The key is built from the scene id; for example, SceneId 3 gives Scene_Name_Stage3.
            string sceneNameKey = $"Scene_Name_Stage{challenge.SceneId}";
            string sceneName = LocalizeFormatHelper.GetLocalizedString(sceneNameKey);
            if (challenge.FinalBoss)
            {
                SceneNameText.text = LocalizeFormatHelper.GetLocalizedString(challenge.BossName);
                BossNumberText.text = string.Empty;
            }
            else
            {
                SceneNameText.text = sceneName + " - ";
                
                // Claim mode shows passCount and the other modes show passCount + 1; with 2
                // passed, claim shows 2 and the others show 3.
                if(mode == 2)
                {
                    BossNumberText.text = $"{passCount}";
                }
                else
                {
                    BossNumberText.text = $"{passCount + 1}";
                }
            }
            // The clear panel's text gets the scene name even when a final boss title is shown
            // instead.
            NextSceneNameText.text = sceneName;
        }

        /// <summary>
        /// The cooldown length comes from the Challenge_ColdTime parameter, or 300 seconds if that
        /// row is absent. Start is shown once more than cd seconds have passed since the stored
        /// boss time; otherwise Wait is shown and CDTimeCo counts down. Example: cd 300 and a last
        /// time 120 s ago show Wait with 180 s left, "03:00".
        /// </summary>
        private void SetupCDMode()
        {
            DateTime prevBossTime = GameEntry.PersistentData.GetPrevBossTime();
            int cd = 300;
            DRParam config = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p=>p.Name=="Challenge_ColdTime");
            if (config != null) {
                cd = int.Parse(config.Value);
            }
    
            var span = DateTime.Now - prevBossTime;
            if (span.TotalSeconds > cd)
            {
                StartImage.gameObject.SetActive(true);
                WaitImage.gameObject.SetActive(false);
                ClaimImage.gameObject.SetActive(false);
            }
            else
            {
                StartImage.gameObject.SetActive(false);
                WaitImage.gameObject.SetActive(true);
                ClaimImage.gameObject.SetActive(false);
                
                StartCoroutine(CDTimeCo(cd));
            }
        }

        /// <summary>
        /// Recomputes the remaining time from the clock every frame instead of decrementing it, so
        /// the text stays correct whatever the frame length. At the end it hides Wait and shows
        /// Start unless the clear panel is up.
        /// </summary>
        private System.Collections.IEnumerator CDTimeCo(int seconds)
        {
            var diff = (int) (DateTime.Now - GameEntry.PersistentData.GetPrevBossTime()).TotalSeconds;
            diff = seconds - diff;
            while (diff > 0)
            {
                var sMinute = $"{diff / 60:D2}";
                var sSecond = $"{diff % 60:D2}";
                CDText.text = sMinute + ":" + sSecond;
                
                diff = seconds - (int)(DateTime.Now - GameEntry.PersistentData.GetPrevBossTime()).TotalSeconds;
                
                yield return new WaitForEndOfFrame();
            }
            
            WaitImage.gameObject.SetActive(false);
            StartImage.gameObject.SetActive(!ChallengesClearPanel.activeSelf);
        }

        /// <summary>
        /// afterClose 1 fires StartChallenge, and 2 fires ChallengeClaimed and also restarts the
        /// win panel's exit tween. The content exit tween is restarted in every case.
        /// </summary>
        private void AnimateClose(int afterClose = 0)
        {
            var doTweenAni = GetComponentsInChildren<DOTweenAnimation>().FirstOrDefault(p => p.id == "Shadow_Out");
            // The challenge-start or claim event fires after Close, once the shadow-out animation
            // finishes. afterClose 0 only closes.
            doTweenAni.tween.OnComplete(() =>
            {
                // Close runs before the event fires, so handlers run with the form already closed.
                Close();
                if (afterClose == 1) //开始挑战
                {
                    var commonEvent = ReferencePool.Acquire<CommonEvent>();
                    commonEvent.EventType = CommonEventType.StartChallenge;
                    GameEntry.Event.Fire(this, commonEvent);
                }
                else if (afterClose == 2) //领奖
                {
                    var commonEvent = ReferencePool.Acquire<CommonEvent>();
                    commonEvent.EventType = CommonEventType.ChallengeClaimed;
                    GameEntry.Event.Fire(this, commonEvent);
                }
            });
            
            var doTweenContentAni = GetComponentsInChildren<DOTweenAnimation>().FirstOrDefault(p => p.id == "Frame_ContentOut");
            doTweenContentAni.DORestartById("Frame_ContentOut");

            if (afterClose == 2)
            {
                var doTweenWinAni = GetComponentsInChildren<DOTweenAnimation>().FirstOrDefault(p => p.id == "Frame_WinOut");
                doTweenWinAni.DORestartById("Frame_WinOut");
            }
        }
        
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }

        /// <summary>
        /// Passing true also rewinds tweens on inactive children, since panels such as PanelVictory
        /// or ImageLose may be hidden at close time; the boss instance is removed as well.
        /// </summary>
        protected override void OnClose(object userData)
        {
            base.OnClose(userData);
            var doTweenAnis = GetComponentsInChildren<DOTweenAnimation>(true);
            foreach (var doTweenAni in doTweenAnis)
            {
                doTweenAni.DORewind();
            }

            if (DynBoss != null)
            {
                Destroy(DynBoss);
            }
        }
    }
}
