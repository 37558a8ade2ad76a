/*
 * Shows the achievement list in three tabs. On open it wires the tab buttons, loads the row prefab
 * asynchronously and builds the list once that load completes. _InitUI rebuilds the list for the
 * tab in _MenuIndex from the enabled achievement table rows, recolours the tabs and refreshes
 * their badges, and each tab click sets _MenuIndex and calls it again. Each AchievementItem row
 * receives this form, shares its sprite cache through GetSprite and AddSprite, and routes reward
 * effects and currency through the base form. OnClose destroys the rows, unloads cached assets and
 * drops the event subscription taken in OnOpen.
 */
using DG.Tweening;
using GameFramework;
using GameFramework.Event;
using GameFramework.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class AchievementForm : StatusFormBase
    {
        /// <summary>
        /// Shared by all rows, so one asset path is loaded once per open; entries come only from
        /// AddSprite.
        /// </summary>
        private Dictionary<string, Sprite> _AchievementSprites;

        /// <summary>
        /// Row prefab; it stays null until the load started in OnOpen completes.
        /// </summary>
        private GameObject _ItemTemplate;

        /// <summary>
        /// Rows created by the last _InitUI call; they are destroyed before each rebuild and on
        /// close.
        /// </summary>
        private List<GameObject> _ItemList;

        /// <summary>
        /// Selected tab, 1 to 3. It is matched against each table row's AchievementType and used as
        /// an index into _MenuButtons.
        /// </summary>
        private int _MenuIndex = 1;

        /// <summary>
        /// Slot 0 is left null so that tab numbers 1 to 3 index their buttons directly.
        /// </summary>
        private Button[] _MenuButtons;

        [SerializeField]
        private Button BurgerButton;

        [SerializeField]
        private Button ChallengeButton;

        [SerializeField]
        private ScrollRect ContentScrollRect;

        [SerializeField]
        private Button IncomeButton;

        [SerializeField]
        private ParticleSystem ParticleSystem;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // Each open starts on the first tab with empty lists and an empty cache, since OnClose
            // cleared them.
            _MenuIndex = 1;
            _ItemList = new List<GameObject>(8);
            _AchievementSprites = new Dictionary<string, Sprite>();
            _MenuButtons = new Button[4] { null, BurgerButton, IncomeButton, ChallengeButton };
            // Listeners are removed before adding, so reopening the form does not stack duplicate
            // handlers on the same buttons.
            BurgerButton.onClick.RemoveAllListeners();
            BurgerButton.onClick.AddListener(() =>
            {
                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap, null, null);
                // Clicking the tab that is already active only plays the sound and skips the
                // rebuild; the other two tabs follow the same pattern.
                if (_MenuIndex == 1)
                {
                    return;
                }
                _MenuIndex = 1;
                _InitUI();
            });
            IncomeButton.onClick.RemoveAllListeners();
            IncomeButton.onClick.AddListener(() =>
            {
                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap, null, null);
                if (_MenuIndex == 2)
                {
                    return;
                }
                _MenuIndex = 2;
                _InitUI();
            });
            ChallengeButton.onClick.RemoveAllListeners();
            ChallengeButton.onClick.AddListener(() =>
            {
                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap, null, null);
                if (_MenuIndex == 3)
                {
                    return;
                }
                _MenuIndex = 3;
                _InitUI();
            });
            // The first list build happens in this callback, so rows appear only after the prefab
            // has loaded.
            GameEntry.Resource.LoadAsset(AssetUtility.GetUIItemAssets("Item_Achieve"), new LoadAssetCallbacks(delegate (string assetName, object asset, float duration, object data)
            {
                _ItemTemplate = (asset as GameObject);
                _InitUI();
            }));
            // Here, achievement events only update the tab badges; each row subscribes on its own
            // to redraw itself.
            GameEntry.Event.Subscribe(AchievementSystemEvent.EventId, _OnAchievementSystemEvent);
        }

        private void _InitUI()
        {
            // Old rows are destroyed first, so switching tabs never leaves rows of another type in
            // the content.
            foreach (GameObject item in _ItemList)
            {
                Destroy(item);
            }
            _ItemList.Clear();
            // Rows are filtered by isEnable and by the selected tab number, then ordered by Id so
            // the list order is stable. For example, tab 2 shows only enabled rows whose
            // AchievementType is 2.
            List<DRAcheive> achievementList = (from row in GameEntry.DataTable.GetDataTable<DRAcheive>().GetDataRows((DRAcheive row) => row.isEnable && row.AchievementType == _MenuIndex)
                                            orderby row.Id
                                            select row).ToList();
            for (int i = 0; i < achievementList.Count; i++)
            {
                DRAcheive achievement = achievementList[i];
                // Each copy is parented under the scroll view content. SetData then fills it from
                // the table row and links it back to this form.
                GameObject achievementItem = Instantiate(_ItemTemplate, ContentScrollRect.content);
                AchievementItem itemBase = achievementItem.GetComponent<AchievementItem>();
                itemBase.SetData(this, achievement);
                _ItemList.Add(achievementItem);
            }
            // The guide event is taken from the reference pool and fired on every build, tab
            // switches included, not only on first open.
            SendToGuideSystemEvent guideEvent = ReferencePool.Acquire<SendToGuideSystemEvent>();
            guideEvent.Type = GuideEventType.AchievementFormOpen;
            GameEntry.Event.Fire(this, guideEvent);
            // The selected tab gets one fixed colour set and the other tabs get colours parsed
            // from hex strings. Each button needs a child named Image_Color and a Text child.
            for (int j = 1; j <= 3; j++)
            {
                Button menuButton = _MenuButtons[j];
                if (j == _MenuIndex)
                {
                    menuButton.GetComponent<Image>().color = new Color(0.94509804f, 0.41568628f, 0.10980392f, 1f);
                    menuButton.transform.Find("Image_Color").gameObject.GetComponent<Image>().color = new Color(1f, 0.7176471f, 0.105882354f, 1f);
                    menuButton.GetComponentInChildren<Text>().color = Color.white;
                    continue;
                }
                ColorUtility.TryParseHtmlString("#a96421", out Color color);
                menuButton.GetComponent<Image>().color = color;
                ColorUtility.TryParseHtmlString("#dd9f3e", out color);
                menuButton.transform.Find("Image_Color").gameObject.GetComponent<Image>().color = color;
                ColorUtility.TryParseHtmlString("#FFD087", out color);
                menuButton.GetComponentInChildren<Text>().color = color;
            }
            _RefreshButtonTips();
            // A value of 1 puts the scroll view at the top, so each rebuild starts from the first
            // row.
            ContentScrollRect.verticalNormalizedPosition = 1f;
        }

        private void _RefreshButtonTips()
        {
            // Each of the three tabs shows its Image_Tips child when
            // CheckAchievementTypeHasLevelUp returns true for that tab number. This is independent
            // of which tab is currently listed.
            for (int i = 1; i <= 3; i++)
            {
                Button button = _MenuButtons[i];
                bool showTip = AchievementInstance.Instance.CheckAchievementTypeHasLevelUp(i);
                button.transform.Find("Image_Tips").gameObject.SetActive(showTip);
            }
        }

        /// <summary>
        /// Called by a row before it grants diamonds. It passes the row's image as the source and
        /// the Image found under DiamondText as the target.
        /// </summary>
        public void SetDiamondEffectPosition(RectTransform from)
        {
            SetEffectPosition(from, DiamondText.gameObject.GetComponentInChildren<Image>().rectTransform);
        }

        public void SetCoinEffectPosition(RectTransform from)
        {
            // SetEffectPosition takes the target explicitly, so the coin
            // icon is passed here.
            SetEffectPosition(from, CoinText.gameObject.GetComponentInChildren<Image>().rectTransform);
        }

        public void AddDiamond(int diff)
        {
            base.AddDiamond(diff);
        }

        /// <summary>
        /// Coin rewards arrive here as BigInteger, taken from the table's reward counts, and are
        /// passed on with true as the base method's second argument.
        /// </summary>
        public void AddCoins(BigInteger diff)
        {
            base.AddCoins(diff, true);
        }

        /// <summary>
        /// Returns null for a path that is not yet cached, which tells the caller to load it.
        /// </summary>
        public Sprite GetSprite(string path)
        {
            if (!_AchievementSprites.ContainsKey(path))
            {
                return null;
            }
            return _AchievementSprites[path];
        }

        /// <summary>
        /// The first sprite stored for a path is kept. A later sprite for the same path is ignored,
        /// and the caller must unload it itself.
        /// </summary>
        public void AddSprite(string path, Sprite sprite)
        {
            if (!_AchievementSprites.ContainsKey(path))
            {
                _AchievementSprites.Add(path, sprite);
            }
        }

        /// <summary>
        /// Every sprite in the cache and the item template are unloaded on close, so both are
        /// loaded again on the next open.
        /// </summary>
        protected override void OnClose(object userData)
        {
            base.OnClose(userData);
            // This pairs with the Subscribe in OnOpen, so repeated open and close cycles do not
            // accumulate handlers.
            GameEntry.Event.Unsubscribe(AchievementSystemEvent.EventId, _OnAchievementSystemEvent);
            foreach (GameObject item in _ItemList)
            {
                Destroy(item);
            }
            _ItemList.Clear();
            foreach (KeyValuePair<string, Sprite> pair in _AchievementSprites)
            {
                GameEntry.Resource.UnloadAsset(pair.Value);
            }
            _AchievementSprites.Clear();
            if (_ItemTemplate != null)
            {
                GameEntry.Resource.UnloadAsset(_ItemTemplate);
                _ItemTemplate = null;
            }
        }

        private void _OnAchievementSystemEvent(object sender, GameEventArgs e)
        {
            AchievementSystemEvent achievementSystemEvent = e as AchievementSystemEvent;
            // Other event types are ignored. A refresh only updates the tab badges and leaves the
            // rows to redraw themselves.
            if (achievementSystemEvent.Type != AchievementEventType.RefreshAchievement)
            {
                return;
            }
            _RefreshButtonTips();
        }
    }
}
