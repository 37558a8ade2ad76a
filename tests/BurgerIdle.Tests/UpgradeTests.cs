/*
 * Exercises the main scene's upgrade paths end to end: each test writes "type key value" entries
 * into a fresh save, starts the game on it, clicks boards, buttons and forms, then compares UI
 * text, PlayerPrefs keys and BurgerUtility formula values. Coins are read as BigInteger and
 * narrowed to int so they compare with plain numbers. The theory cases push each bottom upgrade
 * against too few coins and against its top level. The level-up tests either wait for score to
 * build up through play or seed TotalScore so the level button shows at once.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BurgerIdle.Tests
{
    /// <summary>Stations, burger levels, the bottom upgrades and the player's level-up.</summary>
    public class UpgradeTests
    {
        private const string Board = "GameBackground1/Line1/{0}/Board/Board_BG/Canvas/Button_OpenData";
        private const string LevelUpButton = "BurgerForm/Panel_Frame/Image_Button_Levelup/Button/ButtonLevelUp";

        // A save file holding the given "type key value" entries.
        private static string Save(params string[] entries)
        {
            string path = GameRun.NewSave();
            // Spaces become tabs, so a key or value written here cannot itself contain a space.
            File.WriteAllLines(path, entries.Select(e => e.Replace(' ', '\t')));
            return path;
        }

        private static string Text(string path)
        {
            return GameObject.Find(path).GetComponent<Text>().text;
        }

        private static int Coins()
        {
            // The explicit BigInteger-to-int conversion throws OverflowException beyond int range;
            // the coin amounts used here stay well inside it.
            return (int)(System.Numerics.BigInteger)GameEntry.PersistentData.GetCoinCount();
        }

        [Fact]
        public void AStationUnlocksAtItsLevelAndThenMakesBurgers()
        {
            GameRun.StartToMain(Save("int Player_Level 1"));
            WorkStation station = GameObject.Find("GameBackground1/Line1/Right/WorkTable").GetComponent<WorkStation>();
            Assert.False(GameEntry.PersistentData.WorkStationIsUnlock(1, 1));

            Assert.True(Player.Click(string.Format(Board, "Right")));
            Player.Run(1f);

            // Level 1 meets the right station's unlock level, so one board click stores status 1
            // for station 1 of scene 1 without opening BurgerForm.
            Assert.Equal(1, PlayerPrefs.GetInt("WorkStationStatus1_SceneId1"));
            Assert.Null(GameRun.Form<BurgerForm>());
            // Waits up to 30 seconds for the first plate, showing the unlocked station actually
            // produces.
            GameRun.RunUntil(() => station.GetCurPlate() != null, 30f);
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void BurgerFormLevelsTheBurgerUpWithCoinsAndPages()
        {
            GameRun.StartToMain(Save("int Player_Level 1", "string CoinCount 10"));
            Player.Click(string.Format(Board, "Left"));
            Player.Run(0.5f);
            Assert.Equal("Classic Burger", Text("BurgerForm/Panel_Frame/BurgerNameText"));
            Assert.Equal("5", Text("BurgerForm/Panel_Frame/PriceText"));

            // Trace: 10 coins and one level-up leave 0, so this level costs 10; the price text
            // goes from 5 to 6.
            Assert.True(Player.Click(LevelUpButton));
            Assert.Equal(2, GameEntry.PersistentData.GetBurgerLevel(101));
            Assert.Equal(0, Coins());
            Assert.Equal("6", Text("BurgerForm/Panel_Frame/PriceText"));
            Assert.Equal("LV2", Text("BurgerForm/Panel_Frame/LevelText"));

            // With 0 coins this press leaves the level at 2 and the no-coin button appears.
            Player.Click(LevelUpButton);
            Assert.Equal(2, GameEntry.PersistentData.GetBurgerLevel(101));
            Assert.NotNull(GameObject.Find("BurgerForm/Panel_Frame/DisableButtonCont/NoCoinButton"));

            Assert.True(Player.Click("BurgerForm/Panel_Frame/NextBurgerButton"));
            Assert.Equal("Breakfast Burger", Text("BurgerForm/Panel_Frame/BurgerNameText"));
            Assert.True(Player.Click("BurgerForm/Panel_Frame/CloseButton"));
            Player.Run(0.5f);
            Assert.Null(GameRun.Form<BurgerForm>());
            Assert.Equal(2, PlayerPrefs.GetInt("Burger101_Level"));
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void BottomUpgradesCostCoinsAndChangeTheFormula()
        {
            GameRun.StartToMain(Save("int Player_Level 1", "string CoinCount 1000"));
            // Baselines taken before any upgrade, because the speed and gap checks are relative to
            // them.
            float speed = BurgerUtility.BurgerConveyorSpeed(), gap = BurgerUtility.BurgerGap();

            Assert.True(Player.Click("GameForm/PanelBottom/Panel_Price/PriceButtonCont/PriceUpgradeButton"));
            Assert.True(Player.Click("GameForm/PanelBottom/Panel_Speed/SpeedButtonCont/SpeedUpgradeButton"));
            Assert.True(Player.Click("GameForm/PanelBottom/Panel_Customer/CustomerButtonCont/CustomerButton"));

            // The three single-level upgrades cost 90 together: 1000 - 90 = 910.
            Assert.Equal(910, Coins());
            Assert.Equal(1, PlayerPrefs.GetInt("UpgradePriceLevel_1"));
            Assert.Equal(1, PlayerPrefs.GetInt("UpgradeSpeedLevel_1"));
            Assert.Equal(1, PlayerPrefs.GetInt("CustomerUpgradeLevel_1"));
            Assert.Equal(1.2f, BurgerUtility.BurgerPriceFactor(), 3);
            Assert.Equal(0.12f, BurgerUtility.GoldenBurgerRatio(), 3);
            Assert.Equal(speed * 1.2f, BurgerUtility.BurgerConveyorSpeed(), 3);
            Assert.Equal(gap * 0.9f, BurgerUtility.BurgerGap(), 3);
            // One customer upgrade gives a ratio of 8 and at most 4 customers.
            Assert.Equal(8f, BurgerUtility.CustomerRatio(), 3);
            Assert.Equal(4, BurgerUtility.MaxCustomerNumber());
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void UnderADecimalCommaThePriceAndSpeedUpgradesKeepTheirFactors()
        {
            // Under de-DE the factor text must read "x1,2": the factor stays 1.2 and only its
            // printed form uses a comma.
            using (GameRun.Culture("de-DE"))
            {
                GameRun.StartToMain(Save("int Player_Level 1", "string CoinCount 1000"));
                Assert.True(Player.Click("GameForm/PanelBottom/Panel_Price/PriceButtonCont/PriceUpgradeButton"));

                Assert.Equal("x1,2", Text("GameForm/PanelBottom/Panel_Price/PriceButtonCont/BurgerPriceFactorText"));
                Assert.Equal("Golden 12%", Text("GameForm/PanelBottom/Panel_Price/PriceButtonCont/GoldenBurgerFactorText"));
                Assert.True(Player.Click("GameForm/PanelBottom/Panel_Speed/SpeedButtonCont/SpeedUpgradeButton"));
                Assert.Equal("x1,2", Text("GameForm/PanelBottom/Panel_Speed/SpeedButtonCont/SpeedFactorText"));
            }
        }

        // Too few coins or no next level: the click changes nothing; at the last level the max panel shows.
        [Theory]
        [InlineData("Price/PriceButtonCont/PriceUpgradeButton", "UpgradePriceLevel_1", 0, 29)]
        [InlineData("Speed/SpeedButtonCont/SpeedUpgradeButton", "UpgradeSpeedLevel_1", 1, 99)]
        [InlineData("Customer/CustomerButtonCont/CustomerButton", "CustomerUpgradeLevel_1", 2, 299)]
        [InlineData("Price/PriceButtonCont/PriceUpgradeButton", "UpgradePriceLevel_1", 3, 5000)]
        [InlineData("Speed/SpeedButtonCont/SpeedUpgradeButton", "UpgradeSpeedLevel_1", 3, 5000)]
        [InlineData("Customer/CustomerButtonCont/CustomerButton", "CustomerUpgradeLevel_1", 3, 5000)]
        public void AnUpgradeNeedsItsPriceAndANextLevel(string button, string key, int level, int coins)
        {
            GameRun.StartToMain(Save("int Player_Level 1", "int " + key + " " + level, "string CoinCount " + coins));
            Button upgrade = GameObject.Find("GameForm/PanelBottom/Panel_" + button).GetComponent<Button>();

            // onClick is invoked directly, so the handler runs even when the button is not
            // interactable, and the asserts below show the handler itself changes nothing.
            upgrade.onClick.Invoke();

            // In the 29, 99 and 299 coin cases the button must end up disabled; at level 3
            // interactable is not checked.
            Assert.False(level < 3 && upgrade.interactable);

            Assert.Equal(level, PlayerPrefs.GetInt(key));
            Assert.Equal(coins, Coins());
            // Split takes the first segment, e.g. "Price", to build Panel_Price/Panel_Max.
            string panel = "GameForm/PanelBottom/Panel_" + button.Split('/')[0] + "/Panel_Max";
            // The max panel exists only in the level-3 cases.
            Assert.Equal(level == 3, GameObject.Find(panel) != null);
        }

        [Fact]
        public void ABurgerAtItsMaxLevelShowsTheMaxPanel()
        {
            // Burger 101 at level 10 shows the max panel even with 100000 coins, so 10 is its top
            // level.
            GameRun.StartToMain(Save("int Player_Level 1", "int Burger101_Level 10", "string CoinCount 100000"));
            Player.Click(string.Format(Board, "Left"));
            Player.Run(0.5f);

            Assert.NotNull(GameObject.Find("BurgerForm/Panel_Frame/MaxPanel"));
            Assert.Null(GameObject.Find("BurgerForm/Panel_Frame/DisableButtonCont"));
            Assert.Equal("Max level", Text("BurgerForm/Panel_Frame/LevelNextInfoText"));
            Assert.Empty(Player.Exceptions);
        }

        [Theory]
        [InlineData("CloseButton", 1)]
        [InlineData("AdButton", 3)]
        public void TheScoreBringsTheLevelButtonAndLevelUpPaysTheReward(string button, int times)
        {
            // No save is passed, so the score must be earned by play before the level button
            // appears.
            GameRun.StartToMain();
            const string levelButton = "GameForm/Panel_Top_Data/Panel_Level/Image_Button";
            Assert.Null(GameObject.Find(levelButton));
            // Polls for up to 120 seconds; once the button shows, the score is at least 20.
            GameRun.RunUntil(() => GameObject.Find(levelButton) != null, 120f);
            Assert.True((System.Numerics.BigInteger)GameEntry.PersistentData.GetScore() >= 20);

            Player.Click(levelButton);
            Player.Run(0.5f);
            Assert.Equal("LV1", Text("LevelUpForm/NewLevel"));
            Assert.True(GameEntry.PersistentData.WorkStationCanUnlock(1, 1));
            int sales = 0;
            // Burgers keep selling during the 0.5 s run below; summing each AddedCoin lets the
            // final check isolate the level-up reward.
            GameEntry.Event.Subscribe(BurgerOutEvent.EventId, (s, e) => sales += (int)(System.Numerics.BigInteger)((BurgerOutEvent)e).AddedCoin);
            int before = Coins();
            Player.Click("LevelUpForm/" + button);
            Player.Run(0.5f);

            // Close pays 20 once and AdButton 20 three times, i.e. 60, with sales added on top.
            Assert.Equal(before + 20 * times + sales, Coins());
            Assert.Null(GameRun.Form<LevelUpForm>());
            Assert.Equal(1, PlayerPrefs.GetInt("Player_Level"));
            Assert.Null(GameObject.Find(levelButton));
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void ASecondTapOnCloseWhileTheLevelUpFormClosesPaysNoMore()
        {
            // TotalScore 500 makes the level button available at once, with no waiting.
            GameRun.StartToMain(Save("string TotalScore 500"));
            Assert.True(Player.Click("GameForm/Panel_Top_Data/Panel_Level/Image_Button"));
            Player.Run(0.5f);
            int before = Coins();
            Assert.True(Player.Click("LevelUpForm/CloseButton"));
            // The second tap comes with no Run in between, while the form is closing; its result
            // is not asserted because the button may already be unusable.
            Player.Click("LevelUpForm/CloseButton");

            // Only one reward of 20 is counted.
            Assert.Equal(before + 20, Coins());
            Assert.Empty(Player.Exceptions);
        }
    }
}
