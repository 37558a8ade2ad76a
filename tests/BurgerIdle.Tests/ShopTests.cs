/*
 * Tests of the shop form: diamond purchases, store purchases through the PhoneSdk stub, restore,
 * daily coin and diamond packs, and timed free diamonds. OpenShop writes a save with player level
 * 5, the given diamonds and any extra type, key and value lines, starts the game from it, and
 * opens the shop. s_Save keeps that path so Saved can read a key back. Saved quits the game first,
 * so it comes after every UI check in a test.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BurgerIdle.Tests
{
    public class ShopTests
    {
        private static string s_Save;

        /// <summary>Starts a level-5 game with that many diamonds and the given saved entries, and opens the shop.</summary>
        private static ShopForm OpenShop(int diamonds, params string[] entries)
        {
            s_Save = GameRun.NewSave();
            File.WriteAllLines(s_Save, new[] { "int\tPlayer_Level\t5", "int\tDiamondCount\t" + diamonds }.Concat(entries));
            GameRun.StartToMain(s_Save);
            Assert.True(Player.Click("ShopButton"));
            Player.Run(0.5f);
            return GameRun.Form<ShopForm>();
        }

        /// <summary>The value the game saved under that key, after quitting.</summary>
        private static string Saved(string key)
        {
            Player.Quit();
            // Each line splits on tabs into type, key and value. SingleOrDefault gives null when
            // no line has the key and throws if more than one line does.
            return File.ReadAllLines(s_Save).Select(l => l.Split('\t')).Where(p => p[1] == key).Select(p => p[2]).SingleOrDefault();
        }

        private static string Label(string path)
        {
            return GameObject.Find(path).GetComponent<Text>().text;
        }

        private static bool CanBuy(string item)
        {
            return GameObject.Find(item + "/BuyButton").GetComponent<Button>().interactable;
        }

        [Fact]
        public void ShopOpensFromTheMainFormAndSellsAnEarningBoost()
        {
            // Starting from 60 diamonds, the label reads 40 afterwards, so the earning boost costs
            // 20.
            Assert.NotNull(OpenShop(60));

            Assert.True(Player.Click("Earning1/BuyButton"));
            Player.Run(1f);

            Assert.Equal("40", Label("GameForm/PanelTop/ImgTopPanel/diamondText"));
            Assert.Equal("x2", Label("ImgEarningCont/EarningFacText"));
            // CoinTimes becomes 2, matching the x2 label.
            Assert.Equal(2, BurgerUtility.CoinTimes);
            Assert.Empty(Player.Exceptions);
            // The purchase also saves Guide_9 as 1 and EarningId as 1.
            Assert.Equal("1", Saved("Guide_9"));
            Assert.Equal("1", Saved("EarningId"));
        }

        [Theory]
        [InlineData("Vip", 50, "VipCustomerLevel", "2")]
        [InlineData("SuperBurger", 50, "SuperBurgerLevel", "2")]
        [InlineData("Item3", 10, "Property_3", "1")]
        public void BuyingWithDiamondsSpendsThemAndGrantsTheItem(string item, int cost, string key, string granted)
        {
            // Each item gets exactly its cost in diamonds, so a purchase that works leaves 0.
            OpenShop(cost);

            Assert.True(Player.Click(item + "/BuyButton"));
            Player.Run(1f);

            Assert.Equal("0", Label("GameForm/PanelTop/ImgTopPanel/diamondText"));
            Assert.Empty(Player.Exceptions);
            Assert.Equal(granted, Saved(key));
            Assert.Equal("0", Saved("DiamondCount"));
        }

        [Fact]
        public void TooFewDiamondsGrantNothing()
        {
            // 49 is one short of the Vip price of 50, so nothing is bought and VipCustomerLevel is
            // never written.
            OpenShop(49);

            Assert.True(Player.Click("Vip/BuyButton"));
            Player.Run(1f);

            Assert.Equal("49", Label("ShopForm/DiamondText"));
            Assert.Null(Saved("VipCustomerLevel"));
            Assert.Equal("49", Saved("DiamondCount"));
        }

        [Theory]
        [InlineData("Diamond2", "DiamondCount", "370", null)]
        [InlineData("Lobby", "LobbyBoughtFlag", "1", "ImgLobbyManager")]
        [InlineData("Duty", "DutyBoughtFlag", "1", "ImgDutyManager")]
        [InlineData("NoAd", "NoAdFlag", "1", null)]
        public void AStorePurchaseGrantsItsProductOnlyWhenPaid(string item, string key, string granted, string panel)
        {
            // The first click comes before PhoneSdk.Paid is set and must grant nothing: diamonds
            // stay at 10 and no flag is set.
            OpenShop(10);
            Assert.True(Player.Click(item + "/BuyButton"));
            Player.Run(0.5f);
            Assert.Equal(10, GameEntry.PersistentData.GetDiamondCount());
            Assert.False(GameEntry.PersistentData.GetLobbyFlag() || GameEntry.PersistentData.GetDutyFlag() || GameEntry.PersistentData.NoAdFlag());

            // With Paid true, the same click must grant the product. For Diamond2 the save reaches
            // 370 from 10, a gain of 360.
            PhoneSdk.Paid = true;
            Assert.True(Player.Click(item + "/BuyButton"));
            Player.Run(0.5f);

            // A manager purchase must also show its manager panel. Items with no panel skip this
            // check.
            Assert.True(panel == null || GameObject.Find(panel).activeInHierarchy);
            Assert.Empty(Player.Exceptions);
            Assert.Equal(granted, Saved(key));
        }

        [Fact]
        public void UnderADecimalCommaAStorePriceReadsAsInTheTable()
        {
            // Inside the de-DE culture block, the Lobby price label must read $2,99.
            using (GameRun.Culture("de-DE"))
            {
                OpenShop(10);
                Assert.Equal("$2,99", Label("Lobby/BuyButton/PriceText"));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RestoringGivesBackABoughtManagerOnlyWhenPaid(bool paid)
        {
            OpenShop(0);
            PhoneSdk.Paid = true;
            Assert.True(Player.Click("Duty/BuyButton"));
            Player.Run(0.5f);
            // The duty flag is cleared after the paid purchase, so only the restore can set it
            // again.
            GameEntry.PersistentData.SetDutyFlag(false);

            // Restore sets the flag back only when Paid is true.
            PhoneSdk.Paid = paid;
            Assert.True(Player.Click("RestoreButton"));
            Player.Run(0.5f);

            Assert.Equal(paid, GameEntry.PersistentData.GetDutyFlag());
        }

        [Fact]
        public void ACoinPackIsTakenOnceADay()
        {
            OpenShop(0);

            // CoinHigh adds 12000 coins to the starting 100, making 12100.
            Assert.True(Player.Click("CoinHigh/BuyButton"));
            Player.Run(1f);

            // A second click is refused while CoinLow stays buyable, so the limit holds for each
            // pack.
            Assert.False(Player.Click("CoinHigh/BuyButton"));
            Assert.True(CanBuy("CoinLow"));
            Assert.Equal("12100", Saved("CoinCount"));
            // The pack is saved as count,date: here 1 and today's date as yyyy/MM/dd.
            Assert.Equal("1," + DateTime.Now.ToString("yyyy/MM/dd"), Saved("BuyCoinsTimes_High"));
        }

        [Theory]
        [InlineData(0, 3, false)]
        [InlineData(0, 2, true)]
        [InlineData(1, 3, true)]
        public void ADiamondPackSellsItsTimesADay(int daysAgo, int bought, bool canBuy)
        {
            // BuyDiamondCount_1 is saved as yyyyMMdd,count. Three bought today blocks Diamond1,
            // two today still allows it, and three yesterday allows it because the count belongs
            // to an earlier day.
            OpenShop(0, $"string\tBuyDiamondCount_1\t{DateTime.Now.AddDays(-daysAgo):yyyyMMdd},{bought}");

            Assert.Equal(canBuy, CanBuy("Diamond1"));
        }

        [Fact]
        public void FreeDiamondsAreTakenThenWaitForTheirTimer()
        {
            OpenShop(0);

            // Taking free diamonds raises the label from 0 to 10, disables the button, and saves
            // GotFreeDiamondTimes as 1.
            Assert.True(Player.Click("FreeDiamond/BuyButton"));
            Player.Run(1f);

            Assert.False(CanBuy("FreeDiamond"));
            Assert.Equal("10", Label("GameForm/PanelTop/ImgTopPanel/diamondText"));
            Assert.Equal("1", Saved("GotFreeDiamondTimes"));
        }

        [Theory]
        [InlineData(1, 1, false)]
        [InlineData(9, 1, true)]
        [InlineData(1, 3, false)]
        public void FreeDiamondsComeTimesADaySpreadOverTheDay(int hoursAgo, int taken, bool ready)
        {
            DateTime last = DateTime.Now.AddHours(-hoursAgo);
            // FreeDiamondTime is saved as yyyy-MM-dd HH:mm:ss. One take an hour ago is not ready,
            // one take nine hours ago is ready, and three takes an hour ago are not ready.
            OpenShop(0, $"string\tFreeDiamondTime\t{last:yyyy-MM-dd HH:mm:ss}", $"int\tGotFreeDiamondTimes\t{taken}");

            // If the last take fell on an earlier date, for example an hour ago just after
            // midnight, the test expects the button to be buyable whatever the case says.
            Assert.Equal(ready || last.Date != DateTime.Now.Date, CanBuy("FreeDiamond"));
        }
    }
}
