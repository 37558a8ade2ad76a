/*
 * Exercises achievements end to end: each test starts the game through GameRun.StartToMain, drives
 * it with Player.Click on named UI objects and Player.Run for a number of seconds, then checks
 * stored achievement data and the texts shown. SaveAtLevel writes a prefs file in the stub
 * PlayerPrefs format, so a test can begin at a chosen player level. Saved reads an achievement
 * back from persistent data rather than from the live AchievementInstance. Claims are made either
 * by clicking the form's claim button or by calling UpdateAchievement directly.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BurgerIdle.Tests
{
    public class AchievementTests
    {
        private const string TipPath = "Panel_Top_Data/Panel_ButtonGroup_L/Image_Button_Achieve/TopButtonAchievement/AchievementTipsImage";

        /// <summary>
        /// Overwrites the file at the returned path with one line in the stub's tab-separated type,
        /// key, value format, so only the player level is set; level 5 gives "int", "Player_Level",
        /// "5".
        /// </summary>
        private static string SaveAtLevel(int level)
        {
            string save = GameRun.NewSave();
            File.WriteAllText(save, "int\tPlayer_Level\t" + level + "\n");
            return save;
        }

        /// <summary>
        /// Decodes the stored JSON with LitJson, so asserts check what was persisted, not only what
        /// the game holds in memory.
        /// </summary>
        private static Achievement Saved(AchievementType type)
        {
            return LitJson.JsonMapper.ToObject<Achievement>(GameEntry.PersistentData.GetAchievementData(type));
        }

        [Fact]
        public void PlayCountsProgressAndAReachedLevelIsClaimedForItsDiamonds()
        {
            var sdk = new List<string>();
            Player.Log = line => sdk.Add(line);
            try
            {
                GameForm gameForm = GameRun.StartToMain(SaveAtLevel(5));
                Player.Run(30f);
                Assert.True(Saved(AchievementType.TotalBurgerCount).Count() > 0);
                Assert.True(Saved(AchievementType.TotalGetCoinCount).Count() > 0);
                // The first login of the day reaches the login achievement's first level.
                Assert.True(gameForm.transform.Find(TipPath).gameObject.activeSelf);

                Assert.True(Player.Click("AchievementButton"));
                Player.Run(0.5f);
                Assert.True(Player.Click("AchievementForm/IncomeButton"));
                Player.Run(0.5f);
                Assert.True(Player.Click("AchievementUnLockButton"));
                Player.Run(1f);

                // The claim is expected to lift the login achievement to level 1 and pay 15
                // diamonds, shown in the form here and in the top panel after closing.
                Assert.Equal(15, GameEntry.PersistentData.GetDiamondCount());
                Assert.Equal("15", GameObject.Find("AchievementForm/DiamondText").GetComponent<Text>().text);
                Assert.Equal(1, Saved(AchievementType.TotalLoginDayCount).level);
                Assert.True(Player.Click("AchievementForm/CloseButton"));
                Player.Run(0.5f);
                Assert.Null(GameRun.Form<AchievementForm>());
                // With nothing left to claim, the tip marker is hidden again once the form closes.
                Assert.False(gameForm.transform.Find(TipPath).gameObject.activeSelf);
                Assert.Equal("15", GameObject.Find("GameForm/PanelTop/ImgTopPanel/diamondText").GetComponent<Text>().text);
                // The event's level is 5, the player level from the save, while the achievement's
                // own level is 1.
                Assert.Contains("SDK SendCustomEvent(achivement, {\"type\":206,\"level\":5})", sdk);
                // Any exception raised during the simulated frames is collected here, so an empty
                // list means the run threw none.
                Assert.Empty(Player.Exceptions);
            }
            finally
            {
                Player.Log = line => System.Console.Out.WriteLine(line);
            }
        }

        [Fact]
        public void EachClaimPaysTheRewardOfTheLevelItClaims()
        {
            GameRun.StartToMain(SaveAtLevel(5));
            // Adds 150 to the burger count directly, without play, which reaches the first two
            // levels.
            AchievementInstance.Instance._AddAchievementCount(AchievementType.TotalBurgerCount, 150);
            Player.Click("AchievementButton");
            Player.Run(0.5f);

            // Successive claims pay different amounts, 100 and then 1000, so each pays its own
            // level's reward and not the first level's twice.
            Assert.Equal("100", ClaimFirst().ToString());
            Assert.Equal("1000", ClaimFirst().ToString());
            // 150 burgers stay short of the third target, 1000.
            Assert.False(Player.Click("AchievementUnLockButton"));
            // The slider shows the count over the next target, shortened by CustomString, so 1000
            // reads "1K".
            Assert.Equal("150 / 1K", GameObject.Find("Item_Achieve(Clone)/AchievementSlider/AchievementSliderText").GetComponent<Text>().text);
            Assert.Equal(2, Saved(AchievementType.TotalBurgerCount).level);
        }

        [Fact]
        public void ALevelReachedWhileTheFormIsOpenShowsItsTrophyAndReward()
        {
            GameRun.StartToMain(SaveAtLevel(5));
            Player.Click("AchievementButton");
            Player.Run(0.5f);
            // The count is added only after the form is open, so the visible row has to refresh
            // itself; Run gives it frames to do so.
            AchievementInstance.Instance._AddAchievementCount(AchievementType.TotalBurgerCount, 150);
            Player.Run(0.5f);

            Transform row = GameObject.Find("Item_Achieve(Clone)").transform;
            Assert.Equal("100", row.Find("AchievementUnLockAnimation/AchievementUnLockTransform/AchievementRewardUnLockText").GetComponent<Text>().text);
            Assert.NotNull(row.Find("AchievementUnLockAnimation/AchievementUnLockTransform/AchievementUnLockImage").GetComponent<Image>().sprite);
        }

        [Fact]
        public void ARowAddedToTheTableAfterTheLastSaveStartsFromZero()
        {
            // A save from before the table's last row was added.
            string save = SaveAtLevel(5);
            // Writes an entry at level 0 for every type from 1 up to but not including
            // TotalPassAllAchievementCount, named by the enum's text, so that type alone has
            // nothing stored.
            for (int i = 1; i < (int)AchievementType.TotalPassAllAchievementCount; i++)
            {
                File.AppendAllText(save, "string\t" + (AchievementType)i + "\t{\"id\":" + i + ",\"level\":0,\"val\":\"0\"}\n");
            }
            GameRun.StartToMain(save);
            Assert.True(Player.Click("AchievementButton"));
            Player.Run(0.5f);
            // Opening the tab builds its rows; the form staying open with no exceptions shows the
            // missing entry was handled.
            Assert.True(Player.Click("AchievementForm/ChallengeButton"));
            Player.Run(0.5f);

            Assert.NotNull(GameRun.Form<AchievementForm>());
            // The count is kept as a string, so a fresh entry reads "0".
            Assert.Equal("0", AchievementInstance.Instance.GetAchievement(AchievementType.TotalPassAllAchievementCount).val);
            Assert.Empty(Player.Exceptions);
        }

        /// <summary>Claims the first claimable row shown and returns the coins it paid.</summary>
        private static BigInteger ClaimFirst()
        {
            // Coins are measured before Player.Run, so income earned during the following second
            // is not counted as part of the claim.
            BigInteger before = GameEntry.PersistentData.GetCoinCount();
            Assert.True(Player.Click("AchievementUnLockButton"));
            BigInteger paid = GameEntry.PersistentData.GetCoinCount() - before;
            Player.Run(1f);
            return paid;
        }

        /// <summary>
        /// Each pair sits on either side of a target; 1000 burgers reaches the third target
        /// exactly, so a count equal to a target counts as reached.
        /// </summary>
        [Theory]
        [InlineData(AchievementType.TotalBurgerCount, 9, 0)]
        [InlineData(AchievementType.TotalBurgerCount, 1000, 3)]
        [InlineData(AchievementType.TotalGermanFlagClickCount, 4, 0)]
        [InlineData(AchievementType.TotalGermanFlagClickCount, 9, 1)]
        [InlineData(AchievementType.TotalPassGuideCount, 13, 0)]
        [InlineData(AchievementType.TotalPassGuideCount, 14, 1)]
        public void LevelsReachedByCountCanEachBeClaimedOnce(AchievementType type, int count, int levels)
        {
            // Started without a prepared save, so every count begins at zero.
            GameRun.StartToMain();
            AchievementInstance.Instance._AddAchievementCount(type, count);

            int claims = 0;
            // UpdateAchievement returns true for each level it claims, so looping until false
            // counts the claimable levels; a level must not be claimed twice.
            while (AchievementInstance.Instance.UpdateAchievement(type))
            {
                claims++;
            }

            Assert.Equal(levels, claims);
            Assert.Equal(levels, Saved(type).level);
            // After every reached level is claimed, no new level may still be flagged.
            Assert.False(AchievementInstance.Instance.GetAchievementHasNewLevel(type));
        }
    }
}
