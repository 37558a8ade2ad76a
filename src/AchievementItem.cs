/*
 * Drives one row of the achievement list. SetData binds the row to a table row and its parent
 * form, and _RefreshAllUI draws progress, trophy and reward from the player's current level in
 * that achievement. The claim button advances the level through AchievementInstance, pays the
 * reward for the claimed level through the form and redraws the row. The row also redraws when a
 * RefreshAchievement event names its achievement type. Images are filled through _LoadResToImage,
 * which uses the form's sprite cache so each path is loaded once while the form stays open.
 */
using DG.Tweening;
using GameFramework.Event;
using GameFramework.Resource;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class AchievementItem : MonoBehaviour
    {
        /// <summary>
        /// Table row giving targets, reward counts and icons, all indexed by the current level.
        /// </summary>
        private DRAcheive _AchievementTable;

        /// <summary>
        /// Runtime achievement key, resolved in SetData from the table row's type and subtype.
        /// </summary>
        private AchievementType _AchievementType;

        /// <summary>
        /// Form that owns the sprite cache and pays rewards; it is set in SetData before any
        /// refresh.
        /// </summary>
        private AchievementForm _Parent;

        [SerializeField]
        private DOTweenAnimation AchievementCompleteAnimation;

        [SerializeField]
        private Text AchievemenText;

        [SerializeField]
        private Image AchievementImage;

        [SerializeField]
        private Image AchievementLockImage;

        [SerializeField]
        private Transform AchievementLockTransform;

        [SerializeField]
        private Image AchievementMaxImage;

        [SerializeField]
        private Transform AchievementMaxTransform;

        [SerializeField]
        private Text AchievementRewardLockText;

        [SerializeField]
        private Text AchievementRewardUnLockText;

        [SerializeField]
        private Slider AchievementSlider;

        [SerializeField]
        private Text AchievementSliderText;

        [SerializeField]
        private DOTweenAnimation AchievementUnLockAnimation;

        [SerializeField]
        private Button AchievementUnLockButton;

        [SerializeField]
        private Image AchievementUnLockImage;

        [SerializeField]
        private Transform AchievementUnLockTransform;

        [SerializeField]
        private Image RewardIcon;

        // -------------------------------------------------------------------------
        // Unity Methods.
        // -------------------------------------------------------------------------
        private void Start()
        {
            // The handler reads _AchievementTable and _AchievementType. Start runs after SetData,
            // which the form calls right after Instantiate.
            AchievementUnLockButton.onClick.RemoveAllListeners();
            AchievementUnLockButton.onClick.AddListener(() =>
            {
                AchievementUnLockAnimation.DOPlay();
                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap, null, null);
                Achievement achievement = AchievementInstance.Instance.GetAchievement(_AchievementType);
                // The reward is read before UpdateAchievement, so it belongs to the level being
                // claimed. For example, a claim at level 2 pays AchievementRewardCounts[2].
                BigInteger reward = _AchievementTable.AchievementRewardCounts[achievement.level];
                // The reward, the effect and the redraw happen only when the update reports
                // success.
                if (AchievementInstance.Instance.UpdateAchievement(_AchievementType))
                {
                    if (_AchievementTable.AchievementRewardType == TaskRewardType.Coin)
                    {
                        _Parent.SetCoinEffectPosition(AchievementLockImage.rectTransform);
                        _Parent.AddCoins(reward);
                    }
                    else
                    {
                        _Parent.SetDiamondEffectPosition(AchievementLockImage.rectTransform);
                        // Diamond rewards pass through the BigInteger's string form into an int,
                        // so a count beyond int range makes int.Parse throw.
                        _Parent.AddDiamond(int.Parse(reward.ToString()));
                    }
                    // A level equal to the number of targets is the completed state. With five
                    // targets, levels 0 to 4 each have a target and level 5 is complete.
                    if (achievement.level == _AchievementTable.AchievementTargets.Length)
                    {
                        AchievementCompleteAnimation.DOPlay();
                    }
                    // Passing isInit as true also reloads the icon and the description.
                    _RefreshAllUI(true);
                }
                // The statistics event is sent on every click, whether or not the update
                // succeeded. It carries the row Id and the player level.
                NORTETECManager sdkManager = Global.SDKManager.GetComponent<NORTETECManager>();
                sdkManager.Achievement.type = _AchievementTable.Id;
                sdkManager.Achievement.level = GameEntry.PersistentData.GetPlayerLevel();
                sdkManager.SendEvent(SDKStatisticsEventType.Achivement);
            });
            // The subscription is taken once in Start and dropped in OnDisable.
            GameEntry.Event.Subscribe(AchievementSystemEvent.EventId, _OnAchievementSystemEvent);
        }

        private void OnDisable()
        {
            GameEntry.Event.Unsubscribe(AchievementSystemEvent.EventId, _OnAchievementSystemEvent);
        }

        // -------------------------------------------------------------------------
        // Public Methods.
        // -------------------------------------------------------------------------
        public void SetData(AchievementForm parent, DRAcheive achievement)
        {
            _Parent = parent;
            _AchievementTable = achievement;
            // All later lookups use this key, not the table ids.
            _AchievementType = AchievementInstance.Instance.GetAchievementByTableId(_AchievementTable.AchievementType, _AchievementTable.AchievementSubType);
            // A full first draw, including the icon and the localized description.
            _RefreshAllUI(true);
        }

        private void _OnAchievementSystemEvent(object sender, GameEventArgs e)
        {
            AchievementSystemEvent achievementSystemEvent = e as AchievementSystemEvent;
            if (achievementSystemEvent.Type != AchievementEventType.RefreshAchievement)
            {
                return;
            }
            // Data carries the AchievementType that changed; rows of other types ignore the event.
            AchievementType dataType = (AchievementType)achievementSystemEvent.Data;
            if (dataType == _AchievementType)
            {
                // The default arguments make this a light refresh that does not reload the icon or
                // the description.
                _RefreshAllUI();
            }
        }

        /// <summary>
        /// With isInit false and isButtonClick false, the refresh updates only progress and panel
        /// visibility, and the trophy image and reward text of a claimable level.
        /// </summary>
        private void _RefreshAllUI(bool isInit = false, bool isButtonClick = false)
        {
            Achievement achievement = AchievementInstance.Instance.GetAchievement(_AchievementType);
            if (isInit)
            {
                _LoadResToImage(AchievementImage, AssetUtility.GetUITextureAssets(_AchievementTable.AchievementIcon));
                AchievemenText.text = LocalizeFormatHelper.GetLocalizedString(_AchievementTable.AchievementDes);
            }
            // At this level no target remains at index level, so the max branch avoids indexing
            // the arrays by level.
            bool isMax = achievement.level == _AchievementTable.AchievementTargets.Length;
            bool showUnlock = AchievementInstance.Instance.GetAchievementHasNewLevel(_AchievementType);
            if (isMax)
            {
                // Once the row is at max, a plain refresh leaves it as last drawn.
                if (!isInit && !isButtonClick)
                {
                    return;
                }
                AchievementMaxTransform.gameObject.SetActive(true);
                AchievementLockTransform.gameObject.SetActive(false);
                AchievementUnLockAnimation.gameObject.SetActive(false);
                _LoadResToImage(AchievementMaxImage, AssetUtility.GetUITextureAssets(_AchievementTable.AchievementCompleteIcon));
                AchievementSlider.value = 1f;
                AchievementSliderText.text = LocalizeFormatHelper.GetLocalizedString("Achieve_Complete");
            }
            else
            {
                // Target type 1 shows a running count against the target. Other types show 0 or 1
                // against the target, depending on showUnlock.
                if (_AchievementTable.AchievementTargetType == 1)
                {
                    // When a level can be claimed, the numerator shows the target itself instead
                    // of the count. For example, a target of 100 with a count of 40 shows "40 /
                    // 100", while a claimable level shows "100 / 100".
                    AchievementSliderText.text = $"{((showUnlock) ? _AchievementTable.AchievementTargets[achievement.level].CustomString() : achievement.Count().CustomString())} / {_AchievementTable.AchievementTargets[achievement.level].CustomString()}";
                    // The slider is set to 1 once the count reaches the target. Below that, the
                    // value comes from DivideFloatLessOne of count and target.
                    AchievementSlider.value = ((achievement.Count() >= _AchievementTable.AchievementTargets[achievement.level]) ? 1f : achievement.Count().DivideFloatLessOne(_AchievementTable.AchievementTargets[achievement.level]));
                }
                else
                {
                    AchievementSliderText.text = $"{((showUnlock) ? 1 : 0)} / {_AchievementTable.AchievementTargets[achievement.level].CustomString()}";
                    AchievementSlider.value = ((showUnlock) ? 1 : 0);
                }
                AchievementMaxTransform.gameObject.SetActive(false);
                // showUnlock alone decides whether the lock panel or the unlock button is shown.
                AchievementLockTransform.gameObject.SetActive(!showUnlock);
                AchievementUnLockAnimation.gameObject.SetActive(showUnlock);
                // The trophy and reward text are set only on full draws or when a level can be
                // claimed. Plain progress updates of a locked level skip reloading them.
                if (isInit || isButtonClick || showUnlock)
                {
                    if (showUnlock)
                    {
                        _LoadResToImage(AchievementUnLockImage, AssetUtility.GetUITextureAssets(_AchievementTable.TrophyIcons[achievement.level]));
                        AchievementRewardUnLockText.text = _AchievementTable.AchievementRewardCounts[achievement.level].CustomString();
                    }
                    else
                    {
                        AchievementRewardLockText.text = _AchievementTable.AchievementRewardCounts[achievement.level].CustomString();
                        _LoadResToImage(AchievementLockImage, AssetUtility.GetUITextureAssets(_AchievementTable.TrophyIcons[achievement.level]));
                    }
                }
            }
        }

        private void _LoadResToImage(Image image, string path)
        {
            // A cached sprite is applied at once. Otherwise the image keeps its current sprite
            // until the load completes.
            Sprite sprite = _Parent.GetSprite(path);
            if (sprite != null)
            {
                image.sprite = sprite;
            }
            else
            {
                GameEntry.Resource.LoadAsset(path, typeof(Sprite), new LoadAssetCallbacks(delegate (string assetName, object asset, float duration, object userData)
                {
                    // Unity's == null is also true for a destroyed Image. Hidden or destroyed
                    // images are skipped. The sprite is cached, so the form unloads it on close,
                    // unless the row is gone or the path is cached already; then it is unloaded now.
                    if (!(image == null) && image.gameObject.activeInHierarchy)
                    {
                        image.sprite = (asset as Sprite);
                    }
                    if (!(image == null) && _Parent.GetSprite(path) == null)
                    {
                        _Parent.AddSprite(path, asset as Sprite);
                    }
                    else
                    {
                        GameEntry.Resource.UnloadAsset(asset);
                    }
                }));
            }
        }
    }
}
