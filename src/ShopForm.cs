/*
 * Builds the shop list from the data tables and the saved player data, and rebuilds it after every
 * change. OnOpen wires the close and restore buttons, subscribes to the store's purchase and
 * restore events and loads the row template asynchronously; its load callback makes the first
 * Refresh call. Diamond costs go through Spend, store products through BuyProduct, and the store's
 * answer comes back in OnBoughtEvent or OnRestoreEvent, which grant the goods and refresh.
 * OnUpdate keeps the free diamond row's countdown current, and OnClose drops both subscriptions.
 */
using GameFramework;
using GameFramework.Event;
using GameFramework.Resource;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle
{
    /// <summary>
    /// The shop. Diamond packs, no-ads and the managers are bought through the store and granted
    /// when it reports the purchase; the boosts, levels and challenge items cost diamonds; the coin
    /// packs are taken once a day each and the free diamonds on their timer.
    /// </summary>
    public class ShopForm : StatusFormBase
    {
        /// <summary>
        /// Diamond pack n (DRDiamond Id) is sold as the n-th of these products.
        /// </summary>
        private static readonly string[] DiamondPIds =
        {
            Constant.ProductId.Diamond1PId, Constant.ProductId.Diamond2PId,
            Constant.ProductId.Diamond3PId, Constant.ProductId.Diamond4PId,
        };

        [SerializeField]
        private Button CloseButton;

        [SerializeField]
        private Button RestoreButton;

        [SerializeField]
        private Transform Content;

        /// <summary>
        /// Taken from the SDK object in OnOpen. Spend, BuyProduct and OnBoughtEvent use it for
        /// store calls and statistics.
        /// </summary>
        private NORTETECManager m_Manager;

        /// <summary>
        /// Stays null until the asset load callback sets it, and that callback is what first calls
        /// Refresh.
        /// </summary>
        private GameObject m_ItemTemplate;

        /// <summary>
        /// Every row Refresh creates, kept so the next Refresh can destroy them all before it
        /// builds the list again; without it the rows would pile up.
        /// </summary>
        private readonly List<GameObject> m_Items = new List<GameObject>();

        /// <summary>
        /// Null until the first Refresh, which is why OnUpdate checks it.
        /// </summary>
        private ShopItem m_FreeItem;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            m_Manager = Global.SDKManager.GetComponent<NORTETECManager>();
            CloseButton.onClick.RemoveAllListeners();
            CloseButton.onClick.AddListener(Close);
            RestoreButton.onClick.RemoveAllListeners();
            RestoreButton.onClick.AddListener(m_Manager.RestoreProducts);
            GameEntry.Event.Subscribe(ProductBoughtArgs.EventId, OnBoughtEvent);
            GameEntry.Event.Subscribe(ProductRestoreArgs.EventId, OnRestoreEvent);
            // The template loads asynchronously, so the list stays empty until this callback runs.
            GameEntry.Resource.LoadAsset(AssetUtility.GetUIItemAssets("Item_Shop"), new LoadAssetCallbacks(delegate (string assetName, object asset, float duration, object userData)
            {
                m_ItemTemplate = (GameObject)asset;
                Refresh();
            }));

            // Tells the guide system the shop has opened.
            SendToGuideSystemEvent guideEvent = ReferencePool.Acquire<SendToGuideSystemEvent>();
            guideEvent.Type = GuideEventType.ShopFormOpen;
            GameEntry.Event.Fire(this, guideEvent);
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            if (m_FreeItem != null)
            {
                // Evaluated every frame, so the countdown ticks and the row turns claimable
                // without reopening the shop.
                UpdateFreeItem();
            }
        }

        protected override void OnClose(object userData)
        {
            base.OnClose(userData);
            GameEntry.Event.Unsubscribe(ProductBoughtArgs.EventId, OnBoughtEvent);
            GameEntry.Event.Unsubscribe(ProductRestoreArgs.EventId, OnRestoreEvent);
        }

        private void Refresh()
        {
            // Unity's Destroy takes effect at the end of the frame, so old and new rows can exist
            // together for that frame.
            foreach (GameObject item in m_Items)
            {
                Destroy(item);
            }
            m_Items.Clear();
            var data = GameEntry.PersistentData;

            // The free diamond row is created first, so it stays at the top of Content.
            m_FreeItem = NewItem("FreeDiamond");
            UpdateFreeItem();

            // Only Flag 0 rows are paid packs; the Flag 1 row is the free diamonds.
            foreach (DRDiamond row in GameEntry.DataTable.GetDataTable<DRDiamond>().GetDataRows(p => p.Flag == 0))
            {
                // A row's Id picks its product, so row Ids must lie in 1 to 4: Id 3 gives
                // Diamond3PId.
                string pid = DiamondPIds[row.Id - 1];
                // Compares the saved purchase count with the row's limit: with Times 1 and one
                // purchase made, the row reads sold out and its button is disabled.
                bool canBuy = data.GetBuyDiamondTimes(row.Id) < row.Times;
                string name = Localize("Shop_Diamonds", row.Base);
                // The bonus text is added only when the row gives extra diamonds, using the row's
                // own label key formatted with Free.
                if (row.Free > 0)
                {
                    name += " " + Localize(row.FreeLabel, row.Free);
                }
                NewItem("Diamond" + row.Id).SetData(name, canBuy ? Price(pid) : Localize("Shop_Sold_Out"), canBuy, () => BuyProduct(pid));
            }

            StoreItem("NoAd", "Shop_NoAd", Constant.ProductId.NoAdPid, data.NoAdFlag());
            StoreItem("Lobby", "Shop_Manager_Lobby", Constant.ProductId.LobbyPId, data.GetLobbyFlag());
            StoreItem("Duty", "Shop_Manager_Duty", Constant.ProductId.DutyPId, data.GetDutyFlag());

            DRCoin coin = GameEntry.DataTable.GetDataTable<DRCoin>().GetDataRow(data.GetPlayerLevel());
            CoinItem("CoinLow", coin.Lower, false);
            CoinItem("CoinHigh", coin.Higher, true);

            foreach (DREarning row in GameEntry.DataTable.GetDataTable<DREarning>().GetAllDataRows())
            {
                // Earning rows are always enabled; Spend checks the balance only when the button
                // is clicked.
                NewItem("Earning" + row.Id).SetData(Localize("Shop_Earning", row.Multiple, row.Time), row.DiamondCost.ToString(), true, () =>
                {
                    if (Spend(row.DiamondCost, "earning" + row.Id))
                    {
                        GameEntry.PersistentData.SetEarningData(row.Id);
                        FireCommonEvent(CommonEventType.TmpEarningBought);
                        Refresh();
                    }
                });
            }

            // NextLevel gives null at the top level. LevelItem then shows the max and disables the
            // button, so the zero quantity and cost below are never shown and vip is never null
            // inside the callback.
            DRVipLevel vip = GameEntry.DataTable.GetDataTable<DRVipLevel>().GetDataRow(data.GetVipLevel()).NextLevel();
            LevelItem("Vip", "Shop_Vip", vip?.Quantity ?? 0, vip?.Cost ?? 0, vip != null, () =>
            {
                GameEntry.PersistentData.SetVipLevel(vip.Id);
                FireCommonEvent(CommonEventType.VipLevelUp);
            });
            DRSuperBurgerLevel superBurger = GameEntry.DataTable.GetDataTable<DRSuperBurgerLevel>().GetDataRow(data.GetSuperBurgerLevel()).NextLevel();
            LevelItem("SuperBurger", "Shop_SuperBurger", superBurger?.Quantity ?? 0, superBurger?.Cost ?? 0, superBurger != null, () =>
            {
                GameEntry.PersistentData.SetSuperBurgerLevel(superBurger.Id);
                FireCommonEvent(CommonEventType.SuperBurgerLevelUp);
            });

            foreach (DRChallengeItem row in GameEntry.DataTable.GetDataTable<DRChallengeItem>().GetAllDataRows())
            {
                NewItem("Item" + row.Id).SetData(Localize(row.Name) + ": " + Localize(row.Desc), row.Cost.ToString(), true, () =>
                {
                    if (Spend(row.Cost, "item" + row.Id))
                    {
                        // Adds one to the stock of the row's power-up type, for example from 2 to
                        // 3.
                        GameEntry.PersistentData.SetPropertyCount(row.Type, GameEntry.PersistentData.GetPropertyCount(row.Type) + 1);
                        Refresh();
                    }
                });
            }
        }

        private ShopItem NewItem(string name)
        {
            // Rows are created under Content in call order, which sets their order on screen.
            GameObject item = Instantiate(m_ItemTemplate, Content);
            item.name = name;
            m_Items.Add(item);
            return item.GetComponent<ShopItem>();
        }

        private void StoreItem(string name, string key, string pid, bool owned)
        {
            // An owned product shows the owned label instead of a price, and its button is
            // disabled.
            NewItem(name).SetData(Localize(key), owned ? Localize("Shop_Owned") : Price(pid), !owned, () => BuyProduct(pid));
        }

        private void CoinItem(string name, BigInteger coins, bool high)
        {
            // The bool keeps separate counts for the low and high packs; each can be taken only
            // while its count is 0.
            bool canTake = GameEntry.PersistentData.GetBuyCoinsTimes(high) < 1;
            NewItem(name).SetData(Localize("Shop_Coins", coins.CustomString()), canTake ? Localize("Shop_Free") : Localize("Shop_Sold_Out"), canTake, () =>
            {
                GameEntry.PersistentData.BuyCoins(high);
                AddCoins(coins, true);
                Refresh();
            });
        }

        /// <summary>
        /// Sells the next level of a row chain at that row's Cost; the last level shows as the max.
        /// </summary>
        private void LevelItem(string name, string key, int quantity, int cost, bool hasNext, Action levelUp)
        {
            // At the max level the price stays empty and the button is disabled.
            NewItem(name).SetData(hasNext ? Localize(key, quantity) : Localize("Shop_Max"), hasNext ? cost.ToString() : string.Empty, hasNext, () =>
            {
                // The row name also serves as the statistics goods label, for example "Vip".
                if (Spend(cost, name))
                {
                    levelUp();
                    Refresh();
                }
            });
        }

        /// <summary>
        /// The free diamonds are the Diamond row with Flag 1: Base diamonds, Times a day, spread
        /// evenly over the day; the count starts again on a new day.
        /// </summary>
        private void UpdateFreeItem()
        {
            DRDiamond row = GameEntry.DataTable.GetDataTable<DRDiamond>().GetDataRow(p => p.Flag == 1);
            TimeSpan wait = FreeDiamondWait(row);
            bool ready = wait <= TimeSpan.Zero;
            // A wait turned into a DateTime formats as a clock: a wait of 1 h 5 min 3 s shows
            // "01:05:03". The waits from FreeDiamondWait stay under a day.
            m_FreeItem.SetData(Localize("Shop_Free_Diamonds", row.Base), ready ? Localize("Shop_Free") : new DateTime(wait.Ticks).ToString("HH:mm:ss"), ready, () =>
            {
                var data = GameEntry.PersistentData;
                // The count starts again when the last claim was on an earlier day: a last claim
                // yesterday with a count of 3 saves 1.
                int times = data.GetFreeDiamondTime().Date == DateTime.Now.Date ? data.GotFreeDiamondTimes() : 0;
                data.SetGotFreeDiamondTimes(times + 1);
                // Saves the claim time that FreeDiamondWait reads back as the last claim.
                data.SetFreeDiamondTime();
                AddDiamond(row.Base);
                // The push interval is a day in seconds divided by Times, in integer division:
                // Times 4 gives 21600 seconds.
                m_Manager.SetupFreePushTask(24 * 3600 / row.Times);
                Refresh();
            });
        }

        /// <summary>
        /// Returns zero or less when a claim is allowed, otherwise the time left.
        /// </summary>
        private static TimeSpan FreeDiamondWait(DRDiamond row)
        {
            var data = GameEntry.PersistentData;
            DateTime last = data.GetFreeDiamondTime();
            // No claim yet today, so it is ready now.
            if (last.Date != DateTime.Now.Date)
            {
                return TimeSpan.Zero;
            }
            // Today's quota is used up, so the wait runs to midnight.
            if (data.GotFreeDiamondTimes() >= row.Times)
            {
                return DateTime.Today.AddDays(1) - DateTime.Now;
            }
            // The next claim opens 24 / Times hours after the last one: with Times 4 and a claim
            // at 09:00, it opens at 15:00, leaving 1 h 30 min at 13:30.
            return last.AddHours(24.0 / row.Times) - DateTime.Now;
        }

        /// <summary>
        /// Takes the diamonds if there are enough; otherwise shows the tip and takes nothing.
        /// </summary>
        private bool Spend(int cost, string goods)
        {
            // The balance and level are read first because both branches report them to
            // statistics.
            int diamonds = GameEntry.PersistentData.GetDiamondCount();
            int level = GameEntry.PersistentData.GetCurrentLevel();
            if (diamonds < cost)
            {
                m_Manager.DiamondTry.goods = goods;
                m_Manager.DiamondTry.level = level;
                m_Manager.DiamondTry.diamond = diamonds;
                m_Manager.SendEvent(SDKStatisticsEventType.DiamondTry);
                GameEntry.UI.OpenUIForm(UIFormId.TipMessageForm, "Tips_NotEnoughDiamonds");
                return false;
            }
            // A negative diff makes AddDiamond count the label down and skip the gain sound.
            AddDiamond(-cost);
            m_Manager.DiamondSuccess.goods = goods;
            m_Manager.DiamondSuccess.level = level;
            // On success the statistics record the cost, while DiamondTry records the balance.
            m_Manager.DiamondSuccess.diamond = cost;
            m_Manager.SendEvent(SDKStatisticsEventType.DiamondSuccess);
            return true;
        }

        private void BuyProduct(string pid)
        {
            // Nothing is granted here; the result arrives later through ProductBoughtArgs.
            m_Manager.BuyProduct(pid);
            m_Manager.IAPTry.goods = pid;
            m_Manager.SendEvent(SDKStatisticsEventType.IAPTry);
        }

        private void OnBoughtEvent(object sender, GameEventArgs e)
        {
            var ne = (ProductBoughtArgs)e;
            // On failure the event data is shown as the tip text.
            if (!ne.Success)
            {
                GameEntry.UI.OpenUIForm(UIFormId.TipMessageForm, ne.EventData);
                return;
            }
            string pid = JsonUtility.FromJson<PurchaseData>(ne.EventData).productId;
            // IndexOf gives -1 for any product that is not a diamond pack, so pack becomes 0.
            // Diamond2PId gives index 1, so pack 2.
            int pack = Array.IndexOf(DiamondPIds, pid) + 1;
            if (pack > 0)
            {
                DRDiamond row = GameEntry.DataTable.GetDataTable<DRDiamond>().GetDataRow(pack);
                // Raises the count that canBuy compares with Times, then credits Base plus Free:
                // Base 100 and Free 20 gives 120.
                GameEntry.PersistentData.SetBuyDiamondTimes(pack, GameEntry.PersistentData.GetBuyDiamondTimes(pack) + 1);
                AddDiamond(row.Base + row.Free);
                // Only diamond packs are consumed, so they can be bought again; the other products
                // stay owned through their saved flags.
                m_Manager.ConsumePurchase(ne.EventData);
            }
            else if (!GrantOwned(pid))
            {
                return;
            }
            m_Manager.IAPSuccess.goods = pid;
            m_Manager.SendEvent(SDKStatisticsEventType.IAPSuccess);
            // Each successful store purchase adds one to the recharge achievement.
            AchievementInstance.Instance._AddAchievementCount(AchievementType.TotalRechargeCount, (BigInteger)1L);
            Refresh();
        }

        /// <summary>
        /// The store gives back earlier purchases; NORTETECManager has already set their flags.
        /// </summary>
        private void OnRestoreEvent(object sender, GameEventArgs e)
        {
            // The result is ignored, and Refresh then shows the restored products as owned.
            GrantOwned(((ProductRestoreArgs)e).ProductId);
            Refresh();
        }

        /// <summary>
        /// Returns true only for the three owned products; their flags are saved and the game is
        /// told.
        /// </summary>
        private bool GrantOwned(string pid)
        {
            switch (pid)
            {
                case Constant.ProductId.NoAdPid:
                    GameEntry.PersistentData.SetNoAdFlag(true);
                    GameEntry.UI.OpenUIForm(UIFormId.TipMessageForm, "Shop_Tips_RemoveAD");
                    return true;
                case Constant.ProductId.LobbyPId:
                    GameEntry.PersistentData.SetLobbyFlag(true);
                    FireCommonEvent(CommonEventType.LobbyManagerBought);
                    return true;
                case Constant.ProductId.DutyPId:
                    GameEntry.PersistentData.SetDutyFlag(true);
                    FireCommonEvent(CommonEventType.DutyManagerBought);
                    return true;
            }
            return false;
        }

        private static string Price(string pid)
        {
            DRIAP iap = GameEntry.DataTable.GetDataTable<DRIAP>().GetDataRow(p => p.ProductId == pid);
            // Formats the DRIAP price with a dollar sign and two decimals: 4.99 shows "$4.99".
            return string.Format("${0:F2}", iap.Price);
        }

        private static string Localize(string key, params object[] args)
        {
            // Fills the localized template with the arguments, for example "Shop_Diamonds" with a
            // row's Base.
            return string.Format(LocalizeFormatHelper.GetLocalizedString(key), args);
        }
    }
}
