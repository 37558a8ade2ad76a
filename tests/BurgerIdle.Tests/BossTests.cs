/*
 * Drives boss challenges end to end through the game's UI. Each test writes a prefs save, starts
 * the game on it, clicks UI paths and advances game time with Player.Run, then checks forms,
 * object activity, PlayerPrefs and PersistentData. Save builds a level 3 player whose last boss
 * attempt is far in the past, so the boss button offers a start. StartChallenge chains that save
 * with the boss and start buttons and confirms Global.InChallenge. The local RunUntil polls in 0.1
 * s steps and returns the outcome instead of throwing, so callers assert on it. The last tests
 * call DRChallenge and DRChallengeTask directly rather than through the UI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BurgerIdle.Tests
{
    public class BossTests
    {
        /// <summary>
        /// BossButton opens BossForm from the main form. Bottom and TopData are prefixes for the
        /// boss panel's power-up buttons and its name, target and timer texts. They are joined to
        /// child names by concatenation, so they keep their trailing slash.
        /// </summary>
        private const string BossButton = "GameForm/Panel_Top_Data/Panel_ButtonGroup_TotalR/Image_Button_Boss/BossButton";
        private const string Bottom = "GameForm/PanelBoss/Panel_Bottom/";
        private const string TopData = "GameForm/PanelBoss/Panel_Top_Data/";

        /// <summary>A level 3 player whose last boss attempt is long past, plus the given prefs lines.</summary>
        private static string Save(string extra)
        {
            string path = GameRun.NewSave();
            // Each prefs line is "type", "key" and "value" separated by tabs and ended by a
            // newline. The extra lines use the same format and are appended after the level and
            // BossTime lines.
            File.WriteAllText(path, "int\tPlayer_Level\t3\nstring\tBossTime\t2020-01-01 00:00:00\n" + extra);
            return path;
        }

        /// <summary>
        /// The seconds argument is the game time run after pressing start and before InChallenge is
        /// checked; AFinalBossComesInAfterItsIntro passes 0.5 so the intro form is still open. The
        /// 1 s runs let the main form and then BossForm open before their buttons are clicked.
        /// </summary>
        private static void StartChallenge(string extra, float seconds = 3f)
        {
            GameRun.StartToMain(Save(extra));
            Player.Run(1f);
            Assert.True(Player.Click(BossButton));
            Player.Run(1f);
            Assert.True(Player.Click("BossForm/Content/StartImage/StartButton"));
            Player.Run(seconds);
            Assert.True(Global.InChallenge);
        }

        private static bool RunUntil(Func<bool> done, float seconds)
        {
            // The condition is checked before each 0.1 s step, and once more after the loop ends.
            // A condition that turns true on the last step still returns true; for example, 30 s
            // allows about 300 steps.
            for (float t = 0; t < seconds && !done(); t += 0.1f)
            {
                Player.Run(0.1f);
            }
            return done();
        }

        private static bool Active(string path)
        {
            // GameObject.Find only returns active objects, so a missing object and an inactive one
            // both give false here.
            GameObject go = GameObject.Find(path);
            return go != null && go.activeInHierarchy;
        }

        private static string Text(string path)
        {
            // Throws rather than returning null when the path is not found or has no Text
            // component, so the test fails at that line.
            return GameObject.Find(path).GetComponent<Text>().text;
        }

        [Fact]
        public void WinningAChallengePaysTheRewardsAndStartsTheCooldown()
        {
            // One Property_3 item lets the VIP burger button fire. Spending it is why Property_3
            // reads 0 at the end, while Property_1 reads 1 from the rewards.
            StartChallenge("int\tProperty_3\t1\n");
            Assert.Equal("Burger Street - 1", Text(TopData + "BossNameText"));
            Assert.Equal("60", Text(TopData + "Panel/BossValueText"));

            // A VIP burger (60 at level 3) meets the first boss's target.
            Assert.True(Player.Click(Bottom + "VIPBurgerButton"));
            bool taskCustomer = false;
            Assert.True(RunUntil(() =>
            {
                // The |= keeps a challenge-task customer seen at any poll, even if that customer
                // has gone before BossForm reopens.
                taskCustomer |= GameObject.Find("GameBackground1").GetComponentsInChildren<Customer>().Any(c => c.GetChallengeTask() != null);
                return GameRun.Form<BossForm>() != null;
            }, 30f));
            Assert.True(taskCustomer);
            // On a win, the last beaten boss of scene 1 goes from 0 to 1; a loss leaves it at 0
            // (see RunningOutOfTimeLosesTheChallenge).
            Assert.Equal(1, GameEntry.PersistentData.GetPrevBossId(1));
            Assert.True(Active("BossForm/Content/PanelVictory"));

            var coins = GameEntry.PersistentData.GetCoinCount();
            int diamonds = GameEntry.PersistentData.GetDiamondCount();
            Assert.True(Player.Click("BossForm/Content/ClaimImage/ClaimButton"));
            Player.Run(3f);

            Assert.False(Global.InChallenge);
            Assert.False(Active("GameForm/PanelBoss"));
            // The coin check uses >= because burgers sold during the 3 s after claiming also add
            // coins. Diamonds are read from PlayerPrefs and must match exactly: 5 more than
            // before.
            Assert.True(GameEntry.PersistentData.GetCoinCount() >= coins + (BigInteger)200);
            Assert.Equal(diamonds + 5, PlayerPrefs.GetInt("DiamondCount"));
            Assert.Equal(1, PlayerPrefs.GetInt("Property_1"));
            Assert.Equal(0, PlayerPrefs.GetInt("Property_3"));
            // Claiming rewrites BossTime to the current time, which starts the cooldown checked
            // below.
            Assert.True((DateTime.Now - DateTime.Parse(PlayerPrefs.GetString("BossTime"))).TotalMinutes < 1);

            // The next boss waits for the cooldown.
            Assert.True(Player.Click(BossButton));
            Player.Run(1f);
            Assert.True(Active("BossForm/Content/WaitImage"));
            Assert.False(Active("BossForm/Content/StartImage"));
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void RunningOutOfTimeLosesTheChallenge()
        {
            // This run reuses burger pieces of served plates on the belts.
            UnityEngine.Random.InitState(2);
            // With no items, nothing served meets the target, so the wait lasts until the timer
            // runs out and BossForm reopens with the loss panel.
            StartChallenge("");
            Assert.True(RunUntil(() => GameRun.Form<BossForm>() != null, 65f));

            Assert.True(Active("BossForm/Content/ImageLose"));
            Assert.Equal(0, GameEntry.PersistentData.GetPrevBossId(1));
            Assert.False(Global.InChallenge);
            // A loss also stamps the boss time, so the cooldown starts after losing too.
            Assert.True((DateTime.Now - GameEntry.PersistentData.GetPrevBossTime()).TotalMinutes < 1);
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void AFinalBossComesInAfterItsIntro()
        {
            // Scene_1_Boss 1 means the first boss of scene 1 is beaten, making the next challenge
            // the scene's last, which per the theory below is index 1 of 2. The 0.5 s run catches
            // BossShowForm while it is still open.
            StartChallenge("int\tScene_1_Boss\t1\n", 0.5f);
            Assert.NotNull(GameRun.Form<BossShowForm>());
            Assert.Equal("Burger King Kong", Text("BossShowForm/TxtBossName"));
            // The big boss is not in the scene during the intro; it appears under GameBackground1
            // only after the intro closes plus 1.5 s.
            Assert.Null(GameObject.Find("BigBoss(Clone)"));

            Assert.True(RunUntil(() => GameRun.Form<BossShowForm>() == null, 3f));
            Player.Run(1.5f);
            Assert.NotNull(GameObject.Find("GameBackground1").GetComponentInChildren<Boss>());
            Assert.Equal("Burger King Kong", Text(TopData + "BossNameText"));
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void AFinalBossRetriedAfterALossShowsOneBossInItsIntro()
        {
            StartChallenge("int\tScene_1_Boss\t1\n");
            Assert.True(Player.Click(TopData + "PauseButton"));
            Player.Run(1f);
            // Quitting from the pause form ends the challenge as a loss. CloseButton then
            // dismisses the result form.
            Assert.True(Player.Click("PauseForm/Frame/QuiteButton"));
            Assert.True(RunUntil(() => GameRun.Form<BossForm>() != null, 5f));
            Assert.True(Player.Click("BossForm/CloseButton"));
            Player.Run(1f);

            // The cooldown after the loss has passed.
            GameEntry.PersistentData.SetStringValue("BossTime", "2020-01-01 00:00:00");
            Assert.True(Player.Click(BossButton));
            Player.Run(1f);
            Assert.True(Player.Click("BossForm/Content/StartImage/StartButton"));
            Player.Run(0.5f);
            // After the retry, each intro container holds exactly one child, so the first
            // attempt's intro leaves nothing behind.
            Assert.Equal(1, GameObject.Find("BossShowForm/BossShadeContainer").transform.childCount);
            Assert.Equal(1, GameObject.Find("BossShowForm/BossContainer").transform.childCount);
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void APowerUpSpendsAnItemRunsForItsEffectAndCoolsDown()
        {
            // Two golden-burger items show as "2" on the button's count text.
            StartChallenge("int\tProperty_2\t2\n");
            Assert.Equal("2", Text(Bottom + "GoldBurgerButton/GBToolPanel/Text"));
            // UsingGoldenProperty is a private instance field, read by reflection from the first
            // WorkStation under GameBackground1.
            FieldInfo golden = typeof(WorkStation).GetField("UsingGoldenProperty", BindingFlags.Instance | BindingFlags.NonPublic);
            WorkStation station = GameObject.Find("GameBackground1").GetComponentInChildren<WorkStation>();

            Assert.True(Player.Click(Bottom + "GoldBurgerButton"));
            Player.Run(0.5f);
            Assert.Equal(1, PlayerPrefs.GetInt("Property_2"));
            Assert.True((bool)golden.GetValue(station));
            Assert.True(Active(Bottom + "GoldBurgerButton/GBCDPanel"));

            // At 10.5 s after the click the golden effect is over but the cooldown panel is still
            // shown. By 30.5 s the panel hides, and the count still reads 1, so only the first
            // click spent an item.
            Player.Run(10f);
            Assert.False((bool)golden.GetValue(station));
            Assert.True(Active(Bottom + "GoldBurgerButton/GBCDPanel"));

            Player.Run(20f);
            Assert.False(Active(Bottom + "GoldBurgerButton/GBCDPanel"));
            Assert.Equal("1", Text(Bottom + "GoldBurgerButton/GBToolPanel/Text"));
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void PauseStopsTheClockAndQuitEndsTheChallengeAsALoss()
        {
            StartChallenge("");
            Assert.True(Player.Click(TopData + "PauseButton"));
            Player.Run(1f);
            string frozen = Text(TopData + "BossTimeText");
            // Pausing sets Time.timeScale to 0, so 3 s of frames leave the boss timer text
            // unchanged; resuming restores 1 and the timer moves again.
            Assert.Equal(0f, Time.timeScale);
            Player.Run(3f);
            Assert.Equal(frozen, Text(TopData + "BossTimeText"));

            Assert.True(Player.Click("PauseForm/Frame/ResumeButton"));
            Player.Run(1f);
            Assert.Equal(1f, Time.timeScale);
            Assert.NotEqual(frozen, Text(TopData + "BossTimeText"));

            Assert.True(Player.Click(TopData + "PauseButton"));
            Player.Run(1f);
            Assert.True(Player.Click("PauseForm/Frame/QuiteButton"));
            Assert.True(RunUntil(() => GameRun.Form<BossForm>() != null, 5f));

            // Quitting from the pause form puts timeScale back to 1 before the loss is shown.
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Active("BossForm/Content/ImageLose"));
            Assert.Equal(0, GameEntry.PersistentData.GetPrevBossId(1));
            Assert.False(Global.InChallenge);
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void TheAllClearPanelGoesWhenTheNextSceneHasAChallenge()
        {
            // Scene_1_Boss 2 marks both scene 1 bosses beaten. SetPrevBossTime stamps the current
            // time, so a cooldown is running when BossForm opens on the all-clear panel.
            GameRun.StartToMain(Save("int\tPlayer_Level\t5\nint\tScene_1_Boss\t2\nint\tLevel_2\t0\n"));
            GameEntry.PersistentData.SetPrevBossTime();
            Player.Run(1f);
            Assert.True(Player.Click(BossButton));
            Player.Run(1f);
            Assert.True(Active("BossForm/Content/ChallengesClearPanel"));

            // The cooldown runs out while the all-clear form is open: it still offers no start.
            GameEntry.PersistentData.SetStringValue("BossTime", "2020-01-01 00:00:00");
            // A refresh while the form is open must not bring back the start button once the
            // cooldown has expired.
            Player.Run(0.5f);
            Assert.False(Active("BossForm/Content/StartImage"));
            Assert.True(Player.Click("BossForm/CloseButton"));
            Player.Run(0.5f);

            // Scene 2 still has challenges, so after switching to it the boss button offers a
            // start and the all-clear panel is gone.
            Assert.True(Player.Click("SwitchSceneButton"));
            Player.Run(0.5f);
            Assert.True(Player.Click("SwitchSceneForm/Content/Scene2/ItemButton"));
            Player.Run(1.5f);
            Assert.True(Player.Click(BossButton));
            Player.Run(1f);
            Assert.True(Active("BossForm/Content/StartImage"));
            Assert.False(Active("BossForm/Content/ChallengesClearPanel"));
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void TheCollectionListsBeatenAndUnbeatenBossesPerScene()
        {
            // With both scene 1 bosses beaten, scene 1 lists its big and small boss items plainly.
            // Scene 2 shows the _Block and _Shade variants, and its name sits behind
            // Image_Name_Block.
            GameRun.StartToMain(Save("int\tScene_1_Boss\t2\n"));
            Player.Run(1f);
            Assert.True(Player.Click("GameForm/Panel_Top_Data/BtnCollection"));
            Player.Run(1f);

            const string Scenes = "CollectionForm/Scenes/";
            Assert.True(Active(Scenes + "Scene1/BigBoss/Item_BigBoss(Clone)"));
            Assert.True(Active(Scenes + "Scene1/Image_Name"));
            Assert.True(Active(Scenes + "Scene1/SmallBosses1/Boss1/Item_Boss(Clone)"));
            Assert.True(Active(Scenes + "Scene2/BigBoss/Item_BigBoss_Block(Clone)"));
            Assert.True(Active(Scenes + "Scene2/Image_Name_Block"));
            Assert.False(Active(Scenes + "Scene2/Image_Name"));
            Assert.True(Active(Scenes + "Scene2/SmallBosses2/Boss1/Item_Boss_Shade(Clone)"));

            Assert.True(Player.Click("CollectionForm/CloseButton"));
            Player.Run(0.5f);
            Assert.Null(GameRun.Form<CollectionForm>());
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void TheCollectionIsHiddenUntilABossIsBeaten()
        {
            // With no boss beaten, BtnCollection is inactive, so Active returns false.
            GameRun.StartToMain(Save(""));
            Player.Run(1f);
            Assert.False(Active("GameForm/Panel_Top_Data/BtnCollection"));
        }

        [Theory]
        [InlineData(0, 0, 1, 1, 1, 0)]
        [InlineData(1, 0, 1, 2, 2, 1)]
        [InlineData(2, 0, 1, 0, 3, 0)]
        [InlineData(2, 4, 2, 0, 0, 0)]
        public void TheChallengeIsTheNextUnbeatenBossOfTheScene(int scene1Boss, int scene2Boss, int level, int current, int next, int index)
        {
            // Rows traced: scene 1 at 0 with level 1 gives current and next 1, index 0. Scene 1 at
            // 1 gives 2, index 1 of 2. Scene 1 at 2 leaves no current challenge, and the next
            // available one is 3. Scene 2 at 4 with level 2 gives none at all.
            GameRun.StartToMain(Save(""));
            GameEntry.PersistentData.SetPrevBossId(scene1Boss, 1);
            GameEntry.PersistentData.SetPrevBossId(scene2Boss, 2);
            GameEntry.PersistentData.SetCurrentLevel(level);

            // The ?.Id ?? 0 maps a null row to 0, so a row can expect "no challenge" as 0.
            Assert.Equal(current, DRChallenge.CurrentChallenge()?.Id ?? 0);
            Assert.Equal(next, DRChallenge.NextAvailableChallenge()?.Id ?? 0);
            if (current != 0)
            {
                Assert.Equal(index, DRChallenge.CurrentChallenge().CurrentChallengeIndex(out int total));
                Assert.Equal(2, total);
            }
        }

        [Fact]
        public void AChallengeListsItsRewards()
        {
            GameRun.StartToMain(Save(""));
            // Each reward is a pair: First holds the kind name and Second the amount, read with
            // ToInt. The expected list also fixes their order.
            var rewards = GameEntry.DataTable.GetDataTable<DRChallenge>().GetDataRow(2).GetRewards();

            Assert.Equal(new[] { "Coin 500", "Diamond 10", "Props 2", "Props 3" }, rewards.Select(r => r.First + " " + r.Second.ToInt()));
        }

        [Theory]
        [InlineData("101", "2", "11,12,13")]
        [InlineData("101", "", "11,12")]
        [InlineData("", "2", "13")]
        [InlineData("201", "3", "")]
        public void ATaskIsPickedFromThoseTheStationsCanMake(string burgerIds, string stars, string expected)
        {
            GameRun.StartToMain(Save(""));
            UnityEngine.Random.InitState(7);
            // RemoveEmptyEntries turns "" into an empty list instead of a parse failure.
            List<int> Ids(string list) => list.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();

            var picked = new SortedSet<int>();
            // 300 picks with a fixed seed collect every task id Pick can return for scene 1 with
            // these stars and burgers. By these rows, 11 and 12 come with burger 101 and 13 with
            // star 2.
            for (int i = 0; i < 300; i++)
            {
                picked.Add(DRChallengeTask.Pick(1, Ids(stars), Ids(burgerIds))?.Id ?? 0);
            }

            // A null pick is recorded as 0, so an expected "" means Pick never found a task.
            Assert.Equal(expected == "" ? new List<int> { 0 } : Ids(expected), picked.ToList());
        }
    }
}
