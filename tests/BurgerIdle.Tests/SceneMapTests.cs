/*
 * UI-driven tests of the scene map: unlocking scene 2 with coins, diamonds or ads, switching to
 * it, taking star-gated treasure boxes, the review prompt and chained tip messages. StartWith
 * saves a game, lets the callback change its persistent data, quits, and starts again from the
 * same save. Each test therefore begins from values that were read back from the file. OpenMap and
 * Click run the game for half a second after each click, so the UI has updated before Text or an
 * assertion reads it. Card2 is the path of the second scene's card in the map form.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BurgerIdle.Tests
{
    public class SceneMapTests
    {
        private const string Card2 = "SwitchSceneForm/Content/Scene2";

        /// <summary>Saves a game with these values, then starts it again to the main form.</summary>
        private static GameForm StartWith(Action<PersistentDataComponent> set)
        {
            string save = GameRun.NewSave();
            GameRun.StartToMain(save);
            set(GameEntry.PersistentData);
            Player.Quit();
            GameForm form = GameRun.StartToMain(save);
            Player.Run(0.5f);
            return form;
        }

        private static void OpenMap()
        {
            Assert.True(Player.Click("SwitchSceneButton"));
            Player.Run(0.5f);
            Assert.NotNull(GameRun.Form<SwitchSceneForm>());
        }

        private static void Click(string path)
        {
            Assert.True(Player.Click(path), path);
            Player.Run(0.5f);
        }

        private static string Text(string path)
        {
            return GameObject.Find(path).GetComponent<Text>().text;
        }

        [Fact]
        public void UnlockASceneByCoinsThenSwitchToIt()
        {
            // Level 6 with 1500 coins. The balance falls to 500 after the unlock, so scene 2 costs
            // 1000 coins.
            StartWith(p => { p.SetPlayerLevel(6); p.SetCoinCount(1500); });
            // The scene 1 upgrade price is kept so the switch can be shown to change it.
            string priceInScene1 = Text("PriceUpgradePriceText");
            OpenMap();
            Assert.True(GuideInstance.Instance.HasPassGuide(GuideStepEnum.PlayerToMap));

            Click(Card2 + "/ImgRightLocked/CoinUnlockCont/UnlockButton");
            Assert.Equal("500", GameEntry.PersistentData.GetCoinCount().ToString());
            Assert.False(GameEntry.PersistentData.GetLevelLockState(2));
            Assert.Equal("500", Text("coinCntText"));
            // The test expects the unlock button to be unclickable once scene 2 is open, so the
            // price cannot be taken twice.
            Assert.False(Player.Click(Card2 + "/ImgRightLocked/CoinUnlockCont/UnlockButton"));

            // Picking the unlocked card closes the map, makes level 2 current and swaps
            // GameBackground1 for GameBackground2.
            Click(Card2 + "/ItemButton");
            Player.Run(1f);
            Assert.Null(GameRun.Form<SwitchSceneForm>());
            Assert.Equal(2, GameEntry.PersistentData.GetCurrentLevel());
            Assert.NotNull(GameObject.Find("GameBackground2"));
            Assert.Null(GameObject.Find("GameBackground1"));
            Assert.NotEqual(priceInScene1, Text("PriceUpgradePriceText"));
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void OpeningTheMapMarksTheScenesThatCanNowBeUnlocked()
        {
            // At player level 5, opening the map is enough to set both the diamond and the ad
            // unlock flags of scene 2.
            StartWith(p => p.SetPlayerLevel(5));
            OpenMap();
            Assert.True(GameEntry.PersistentData.CanUnlockByDiamondFlag(2));
            Assert.True(GameEntry.PersistentData.CanUnlockByAdFlag(2));
        }

        [Fact]
        public void UnlockASceneByDiamonds()
        {
            // 25 diamonds fall to 5, so the diamond unlock of scene 2 costs 20.
            StartWith(p => { p.SetPlayerLevel(5); p.SetDiamondCount(25); });
            OpenMap();

            Click(Card2 + "/ImgRightLocked/DiamondUnlockCont/UnlockButton");
            Assert.Equal(5, GameEntry.PersistentData.GetDiamondCount());
            Assert.Equal("5", Text("diamondText"));
            Assert.False(GameEntry.PersistentData.GetLevelLockState(2));
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void UnlockASceneByWatchingEnoughAds()
        {
            StartWith(p => p.SetPlayerLevel(5));
            OpenMap();
            // The first two ad clicks only move the counter to 1/3 and then 2/3, and scene 2 stays
            // locked.
            for (int i = 1; i <= 2; i++)
            {
                Click(Card2 + "/ImgRightLocked/AdUnlockCont/UnlockButton");
                Assert.Equal(i + "/3", Text(Card2 + "/ImgRightLocked/AdUnlockCont/CountText"));
                Assert.True(GameEntry.PersistentData.GetLevelLockState(2));
            }
            // The third click runs inside AnalyticsTests.Collect, which captures the SDK lines.
            // They must include scene_unlock with the player level, scene 2 and method ad.
            var lines = AnalyticsTests.Collect(() => Click(Card2 + "/ImgRightLocked/AdUnlockCont/UnlockButton"));
            Assert.Contains("SDK SendCustomEvent(scene_unlock, {\"level\":5,\"scene\":2,\"method\":\"ad\"})", lines);
            Assert.False(GameEntry.PersistentData.GetLevelLockState(2));
            Assert.Null(GameObject.Find(Card2 + "/ImgRightLocked"));
            // Diamonds stay at the starting 10, so an ad unlock costs none.
            Assert.Equal("10", GameEntry.PersistentData.GetDiamondCount().ToString());
            Assert.Empty(Player.Exceptions);
        }

        [Theory]
        [InlineData(6, "CoinUnlockCont", "Not enough coins")]
        [InlineData(5, "DiamondUnlockCont", "Not enough diamonds")]
        public void TooFewCoinsOrDiamondsShowTheTipAndUnlockNothing(int level, string cont, string tip)
        {
            // No coins or diamonds are set, so the balances stay at the starting 100 coins and 10
            // diamonds. Each price is above these, so the tip shows and both balances are
            // unchanged.
            StartWith(p => p.SetPlayerLevel(level));
            OpenMap();

            Click(Card2 + "/ImgRightLocked/" + cont + "/UnlockButton");
            Assert.Equal(tip, Text("TipMessageForm/MessageText"));
            Assert.True(GameEntry.PersistentData.GetLevelLockState(2));
            Assert.Equal("100", GameEntry.PersistentData.GetCoinCount().ToString());
            Assert.Equal(10, GameEntry.PersistentData.GetDiamondCount());
        }

        /// <summary>Station burgers of scene 1 at these levels; 10 gives 4 stars, 5 gives 3.</summary>
        private static void Stars(PersistentDataComponent p, params int[] burgerLevels)
        {
            p.SetPlayerLevel(5);
            for (int i = 0; i < burgerLevels.Length; i++)
            {
                // Station i is unlocked and burger 101 + i gets level burgerLevels[i]. For
                // example, burgerLevels[0] sets burger 101 on station 0.
                p.UnlockWorkStation(i, 1);
                p.SetBurgerLevel(101 + i, burgerLevels[i]);
            }
        }

        [Fact]
        public void TakeATreasureBoxOnceTheStarsReachIt()
        {
            // Burgers at levels 10 and 5 give 4 + 3 = 7 of 23 stars, enough for the copper box.
            // The tips dot on the map button shows that a box is ready.
            StartWith(p => Stars(p, 10, 5));
            Assert.NotNull(GameObject.Find("SwitchSceneButton/Image_Tips"));
            OpenMap();
            Assert.Equal("7/23", Text("Scene1/StarCountText"));

            Click("Scene1/CopperBox/CopperBoxButton");
            // The copper box pays 200 coins: the starting 100 plus 200 makes 300. Taking it also
            // hides the tips dot.
            Assert.Equal("300", GameEntry.PersistentData.GetCoinCount().ToString());
            Assert.True(GameEntry.PersistentData.GotBoxReward(1, 1));
            Assert.Null(GameObject.Find("SwitchSceneButton/Image_Tips"));

            Click("SwitchSceneForm/CloseButton");
            OpenMap();
            // After the map is reopened, the copper button no longer responds, CopperBoxOpen shows
            // in its place, and coins stay at 300.
            Assert.False(Player.Click("Scene1/CopperBox/CopperBoxButton"));
            Assert.NotNull(GameObject.Find("Scene1/CopperBoxOpen"));
            Assert.Equal("300", GameEntry.PersistentData.GetCoinCount().ToString());
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void ACardReboundToASceneWithFewerStarsShowsItsBoxesClosed()
        {
            // Scene 1's copper box is already taken and scene 2 is unlocked before the map opens.
            StartWith(p => { Stars(p, 10, 5); p.SetBoxReward(1, 1); p.SetLevelLockState(2, false); });
            OpenMap();
            Assert.NotNull(GameObject.Find("Scene1/CopperBoxOpen"));

            // SetData(2) rebinds the Scene1 card to scene 2. Its 1 of 23 stars is below the copper
            // box, so the card must show the box closed even though scene 1's box was opened.
            GameObject.Find("Scene1").GetComponent<SwitchSceneItem>().SetData(2);
            Assert.Equal("1/23", Text("Scene1/StarCountText"));
            Assert.Null(GameObject.Find("Scene1/CopperBoxOpen"));
            Assert.NotNull(GameObject.Find("Scene1/CopperBox/CopperBoxButton"));
        }

        [Fact]
        public void SilverBoxPaysDiamondsAndGoldenBoxAProp()
        {
            // Five burgers at level 10 and one at level 5 give 5 × 4 + 3 = 23, all 23 stars.
            StartWith(p => Stars(p, 10, 10, 10, 10, 10, 5));
            OpenMap();
            Assert.Equal("23/23", Text("Scene1/StarCountText"));

            Click("Scene1/SilverBox/SilverBoxButton");
            Click("Scene1/GoldenBox/GoldenBoxButton");
            // Diamonds go from 10 to 20, so the silver box pays 10. The golden box gives one
            // GolderBuger prop.
            Assert.Equal(20, GameEntry.PersistentData.GetDiamondCount());
            Assert.Equal("20", Text("diamondText"));
            Assert.Equal(1, GameEntry.PersistentData.GetPropertyCount(PropertyType.GolderBuger));
            Assert.True(GameEntry.PersistentData.GotBoxReward(2, 1));
            Assert.True(GameEntry.PersistentData.GotBoxReward(3, 1));
        }

        [Fact]
        public void ReviewIsAskedAfterTheThirdStationOfScene1()
        {
            // At player level 2, opening the Line2 board data is expected to bring up the review
            // form.
            StartWith(p => p.SetPlayerLevel(2));

            Click("Line2/Left/Board/Board_BG/Canvas/Button_OpenData");
            Player.Run(1f);
            Assert.Equal("Do you enjoy the game? Please rate it!", Text("ReviewForm/QuestionText"));

            // Rating closes the form and sets the review flag.
            Click("ReviewForm/RateButton");
            Assert.Null(GameRun.Form<ReviewForm>());
            Assert.True(GameEntry.PersistentData.GetReviewFlag());
        }

        [Fact]
        public void TipsShowTheGiftDiamondsThenTheNextTipAndCloseThemselves()
        {
            GameRun.StartToMain();
            // A GiftBoughtEvent taken from the reference pool is fired with a null sender, and it
            // queues two tips.
            GameEntry.Event.Fire(null, GameFramework.ReferencePool.Acquire<GiftBoughtEvent>());

            Player.Run(0.5f);
            Assert.Equal("You got 200 diamonds", Text("TipMessageForm/MessageText"));
            // The first tip shows at 0.5 s. By 1.7 s the second tip has replaced it, and by 3.3 s
            // the form has closed itself.
            Player.Run(1.2f);
            Assert.Equal("Ads removed", Text("TipMessageForm/MessageText"));
            Player.Run(1.6f);
            Assert.Null(GameRun.Form<TipMessageForm>());

            // Opening the tip form with a string as its user data shows that string as the
            // message.
            GameEntry.UI.OpenUIForm(UIFormId.TipMessageForm, "Store unavailable");
            Player.Run(0.2f);
            Assert.Equal("Store unavailable", Text("TipMessageForm/MessageText"));
            Assert.Empty(Player.Exceptions);
        }
    }
}
