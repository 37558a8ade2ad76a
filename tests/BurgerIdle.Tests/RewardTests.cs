/*
 * Tests offline earnings, the income boost, the right-side ad bonus, interstitial pacing and the
 * fresh gift. The constructor redirects Player.Log into the sdk list, and Dispose restores it and
 * resets BurgerUtility.AdEarning. xUnit builds a new instance for each test, so Calls counts only
 * that test's "SDK method(" lines. PhoneSdk.SendToBackground sends the game away for the given
 * seconds; on return it shows the offline or fresh-gift flow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Numeric = System.Numerics.BigInteger;

namespace BurgerIdle.Tests
{
    /// <summary>Offline earnings, the income boost, rewarded and interstitial ads, and the fresh gift.</summary>
    public class RewardTests : IDisposable
    {
        /// <summary>
        /// The format of the time strings kept in prefs. Formatting with it drops fractions of a
        /// second.
        /// </summary>
        private const string Stamp = "yyyy-MM-dd HH:mm:ss";
        private readonly List<string> sdk = new List<string>();
        /// <summary>
        /// Holds the previous Player.Log so Dispose can put it back.
        /// </summary>
        private readonly Action<string> log = Player.Log;

        public RewardTests()
        {
            Player.Log = line => sdk.Add(line);
        }

        public void Dispose()
        {
            Player.Log = log;
            BurgerUtility.AdEarning = 1;
        }

        // A save file holding the given "type key value" entries.
        private static string Save(params string[] entries)
        {
            string path = GameRun.NewSave();
            // Split(' ', 3) keeps any spaces inside the value. Empty entries are dropped so an
            // InlineData extra of "" adds no line.
            File.WriteAllLines(path, entries.Where(e => e != "").Select(e => string.Join("\t", e.Split(' ', 3))));
            return path;
        }

        private static Numeric Coins()
        {
            return GameEntry.PersistentData.GetCoinCount();
        }

        private static List<Numeric> Sales()
        {
            var sales = new List<Numeric>();
            // The list keeps growing after the call returns, so it holds every sale from then on.
            GameEntry.Event.Subscribe(BurgerOutEvent.EventId, (s, e) => sales.Add(((BurgerOutEvent)e).AddedCoin));
            return sales;
        }

        private int Calls(string method)
        {
            return sdk.Count(l => l.StartsWith("SDK " + method + "("));
        }

        [Theory]
        [InlineData("CloseButton", 1)]
        [InlineData("AdButton", 3)]
        public void BackFromTheBackgroundTheOfflineFormPaysTheCoins(string button, int times)
        {
            GameRun.StartToMain(Save("int Player_Level 1"));
            PhoneSdk.SendToBackground(1800);
            Player.Run(1f);
            // At level 1, 1800 s away shows 50 coins. AdButton pays three times that; CloseButton
            // pays it once.
            Assert.Equal("50", GameObject.Find("OfflineForm/RewardText").GetComponent<Text>().text);

            List<Numeric> sales = Sales();
            Numeric before = Coins();
            Assert.True(Player.Click("OfflineForm/" + button));
            Player.Run(0.5f);

            // Coins earned by sales during the 0.5 s are added back, so the check is exact.
            Assert.Equal(before + 50 * times + sales.Aggregate(Numeric.Zero, (a, b) => a + b), Coins());
            Assert.Null(GameRun.Form<OfflineForm>());
            Assert.False(Global.OfflineFormShown);
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void ASecondTapOnCloseWhileTheOfflineFormClosesPaysNoMore()
        {
            GameRun.StartToMain(Save("int Player_Level 1"));
            PhoneSdk.SendToBackground(1800);
            Player.Run(1f);
            Numeric before = Coins();
            Assert.True(Player.Click("OfflineForm/CloseButton"));
            // The second click's result is not asserted; only the coin total matters, and it rises
            // by 50 just once.
            Player.Click("OfflineForm/CloseButton");

            Assert.Equal(before + 50, Coins());
            Assert.Empty(Player.Exceptions);
        }

        // The cap is Offline_Reward minutes; the bought duty manager and a boost running when the player left multiply.
        [Theory]
        [InlineData(1800, 1, "", 50)]
        [InlineData(60, 1, "", 0)]
        [InlineData(99999, 1, "", 100)]
        [InlineData(1800, 0, "", 0)]
        [InlineData(1800, 2, "int DutyBoughtFlag 1", 200)]
        [InlineData(1800, 1, "int EarningId 2", 250)]
        public void OfflineCoinsAreCappedAndMultiplied(int seconds, int level, string extra, int coins)
        {
            GameRun.StartToMain(Save("int Player_Level " + level, extra));
            // Setting EarningSetTime to now makes a saved EarningId count as a boost still
            // running. Rows: 60 s pays nothing, 99999 s reaches the cap of 100, level 0 pays
            // nothing, the duty manager at level 2 gives 200, and EarningId 2 gives 250.
            PlayerPrefs.SetString("EarningSetTime", DateTime.Now.ToString(Stamp));

            Assert.Equal(coins, (Numeric)BurgerUtility.GetOfflineRewardCoinCount(seconds));
        }

        [Fact]
        public void TheBoostIsFreeOnceThenTakesAnAdAndDoublesIncome()
        {
            GameRun.StartToMain(Save("int Player_Level 4"));
            DRBurger burger = GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRow(101);
            // With no boost running, the coin for burger 101 is just its price.
            Assert.Equal((Numeric)burger.BurgerPrice(), BurgerUtility.BurgerCoin(burger, false));
            Assert.True(Player.Click("GameForm/Panel_Top_Data/Panel_ButtonGroup_TotalR/Panel_ButtonGroup_R/Image_Button_Income/TopButtonIncome/Panel_AdEarning/AdEarningButton"));
            Player.Run(0.5f);
            const string ad = "AdEarningForm/Panel_Frame/Image_Button_AD/Button/AdButton";

            // The first press is free: no reward video, 1800 s of boost, and the coin doubles. The
            // second press plays a video and adds 1800 s more, to about 3600.
            Player.Click(ad);
            Player.Run(0.5f);
            Assert.Equal(0, Calls("ShowRewardVideo"));
            Assert.Equal(1800, PlayerPrefs.GetInt("AdEarningDuration"));
            Assert.Equal(2 * (Numeric)burger.BurgerPrice(), BurgerUtility.BurgerCoin(burger, false));

            Player.Click(ad);
            Player.Run(0.5f);
            Assert.Equal(1, Calls("ShowRewardVideo"));
            Assert.InRange(PlayerPrefs.GetInt("AdEarningDuration"), 3598, 3600);
            Assert.Equal("x2", GameObject.Find("GameForm/PanelTop/ImgTopPanel/ImgEarningCont/EarningFacText").GetComponent<Text>().text);
            Assert.Empty(Player.Exceptions);
        }

        // A running boost is extended up to the cap; a run-out one starts again from the added time.
        [Theory]
        [InlineData(-1, 0, 1800)]
        [InlineData(100, 1800, 3500)]
        [InlineData(100, 7000, 7200)]
        [InlineData(2000, 1800, 1800)]
        public void TheBoostIsCappedAndRestartsOnceRunOut(int secondsAgo, int duration, int expected)
        {
            GameRun.StartToMain(Save("int Player_Level 4", "int AdEarningDuration " + duration));
            // A negative secondsAgo leaves no set time, so the duration starts at 1800. Rows: 100
            // s ago with 1800 leaves 1700 plus 1800 = 3500; 100 s ago with 7000 gives 8700, capped
            // at 7200; 2000 s ago with 1800 has run out, so it restarts at 1800.
            if (secondsAgo >= 0)
            {
                PlayerPrefs.SetString("AdEarningSetTime", DateTime.Now.AddSeconds(-secondsAgo).ToString(Stamp));
            }

            GameEntry.PersistentData.SetAdEarning(1800, 7200);

            // The lower bound of expected - 1 allows for a second ticking over between setting and
            // reading.
            Assert.InRange(PlayerPrefs.GetInt("AdEarningDuration"), expected - 1, expected);
        }

        [Fact]
        public void IncomeFallsBackWhenTheBoostRunsOut()
        {
            // The set time is 1797 s ago, so 3 s of the 1800 s boost remain and AdEarning reads 2.
            DateTime set = DateTime.Now.AddSeconds(-1797);
            GameRun.StartToMain(Save("int Player_Level 4", "string AdEarningSetTime " + set.ToString(Stamp), "int AdEarningDuration 1800"));
            Player.Run(0.2f);
            Assert.Equal(2, BurgerUtility.AdEarning);

            // The boost follows the real clock, so the test sleeps until 1801 s after the set
            // time. The set time is re-parsed through Stamp to match its saved precision, and 2.2
            // s of frames follow before AdEarning must drop to 1.
            Thread.Sleep(DateTime.Parse(set.ToString(Stamp)).AddSeconds(1801) - DateTime.Now);
            Player.Run(2.2f);

            Assert.Equal(1, BurgerUtility.AdEarning);
        }

        [Fact]
        public void TheRightAdBringsAVipOrASuperBurgerRun()
        {
            GameRun.StartToMain(Save("int Player_Level 4"));
            // A fixed seed makes the offers repeat. The loop continues until at least one VIP
            // offer and one super-burger offer have been taken.
            UnityEngine.Random.InitState(7);
            List<Numeric> sales = Sales();
            int vips = 0, runs = 0;
            while (vips == 0 || runs == 0)
            {
                GameRun.RunUntil(() => GameObject.Find("GameForm/TopBonus/RightAdCont/RightAdButton") != null, 70f);
                bool isVip = GameObject.Find("GameForm/TopBonus/RightAdCont/ImgVipBonus") != null;
                Player.Click("GameForm/TopBonus/RightAdCont/RightAdButton");
                Player.Run(0.5f);
                if (isVip)
                {
                    Assert.Equal(++vips, GameEntry.PersistentData.GetVipShownCount());
                    Customer customer = GameObject.Find("GameBackground1").GetComponentsInChildren<Customer>().First(c => c.IsVip);
                    Assert.True(GameEntry.PersistentData.VipShown(customer.DRCustomer.Id));
                }
                else
                {
                    Assert.Equal(++runs, GameEntry.PersistentData.GetSuperBurgerShownCnt());
                    // Waits until a sale pays exactly AdvBurgerCoin, which marks a burger from the
                    // super-burger run.
                    GameRun.RunUntil(() => sales.Contains(BurgerUtility.AdvBurgerCoin()), 30f);
                    Assert.True(GameEntry.PersistentData.AdvBurgerShown(1));
                }
            }
            Assert.Empty(Player.Exceptions);
        }

        // Always at a level-up past Advertisement_level, else once Advertisement_Interstitial seconds passed; never with NoAdFlag.
        [Fact]
        public void InterstitialsArePacedAndNeverShownWithoutAds()
        {
            // 100000 coins make the upgrades affordable. The first upgrade shows no interstitial.
            GameRun.StartToMain(Save("int Player_Level 4", "string CoinCount 100000", "string TotalScore 500"));
            const string bottom = "GameForm/PanelBottom/Panel_";
            Player.Click(bottom + "Price/PriceButtonCont/PriceUpgradeButton");
            Player.Run(0.2f);
            Assert.Equal(0, Calls("ShowInterstitialAD"));

            // Moving the last interstitial 61 s back lets the next upgrade show one. A level-up
            // shows one without that wait.
            Global.IntAdShowTime = DateTime.Now.AddSeconds(-61);
            Player.Click(bottom + "Speed/SpeedButtonCont/SpeedUpgradeButton");
            Player.Run(0.2f);
            Assert.Equal(1, Calls("ShowInterstitialAD"));

            Player.Click("GameForm/Panel_Top_Data/Panel_Level/Image_Button");
            Player.Run(0.5f);
            Player.Click("LevelUpForm/CloseButton");
            Player.Run(0.5f);
            Assert.Equal(2, Calls("ShowInterstitialAD"));

            // With NoAdFlag set, neither the paced upgrade nor the burger form shows an
            // interstitial, so the count stays at 2.
            GameEntry.PersistentData.SetNoAdFlag(true);
            Global.IntAdShowTime = DateTime.Now.AddSeconds(-61);
            Player.Click(bottom + "Customer/CustomerButtonCont/CustomerButton");
            Player.Click("GameBackground1/Line1/Left/Board/Board_BG/Canvas/Button_OpenData");
            Player.Run(0.5f);
            Player.Click("BurgerForm/Panel_Frame/CloseButton");
            Player.Run(0.5f);
            Assert.Equal(2, Calls("ShowInterstitialAD"));
            Assert.Empty(Player.Exceptions);
        }

        // The table's dotted ratio and price read the same on a phone set to a decimal-comma locale.
        [Fact]
        public void UnderADecimalCommaTheFreshGiftKeepsItsOddsAndPrice()
        {
            using (GameRun.Culture("de-DE"))
            {
                GameRun.StartToMain(Save("int Player_Level 3"));
                UnityEngine.Random.InitState(2);
                int returns = 0;
                // Each pass sends the game away for 30 s; under seed 2 the gift must appear after
                // 2 to 9 returns.
                for (; returns < 10 && GameRun.Form<FreshGift>() == null; returns++)
                {
                    PhoneSdk.SendToBackground(30);
                    Player.Run(1.5f);
                }
                Assert.InRange(returns, 2, 9);
                // The price is shown with a decimal comma, as in "$4,99", matching the culture.
                Assert.Equal("$4,99", GameObject.Find("FreshGift/BuyButton/Text").GetComponent<Text>().text);
            }
        }

        // Nothing earned offline leads to the fresh gift; the billing stand-in pays only when told to.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheFreshGiftIsGrantedOnlyWhenPaid(bool paid)
        {
            GameRun.StartToMain(Save("int Player_Level 3"));
            UnityEngine.Random.InitState(1);
            for (int i = 0; i < 10 && GameRun.Form<FreshGift>() == null; i++)
            {
                PhoneSdk.SendToBackground(30);
                Player.Run(1.5f);
            }
            Assert.Null(GameRun.Form<OfflineForm>());
            Assert.Equal("$4.99", GameObject.Find("FreshGift/BuyButton/Text").GetComponent<Text>().text);

            // PhoneSdk.Paid decides whether the purchase succeeds. BuyProduct is called once
            // either way.
            PhoneSdk.Paid = paid;
            Assert.True(Player.Click("FreshGift/BuyButton"));
            Player.Run(0.5f);

            Assert.Equal(1, Calls("BuyProduct"));
            // The base diamond count is 10, and a paid gift adds 200. Only a paid gift also sets
            // NoAdFlag and the gift flag and closes the form.
            Assert.Equal(paid ? 210 : 10, GameEntry.PersistentData.GetDiamondCount());
            Assert.Equal(paid, GameEntry.PersistentData.NoAdFlag());
            Assert.Equal(paid, GameEntry.PersistentData.GetNewPlayerGiftFlag());
            Assert.Equal(paid, GameRun.Form<FreshGift>() == null);
            Assert.Empty(Player.Exceptions);
        }
    }
}
