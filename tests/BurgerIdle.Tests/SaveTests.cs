/*
 * Checks that the persistent data component keeps coins, score, player level and guide flags
 * across a quit and a restart, caches what it reads from PlayerPrefs, and keeps memory-only keys
 * out of the saved file. The first test drives a whole game through GameRun and Player. The other
 * two build a bare component with DataOver over a save file written as tab-separated type, key and
 * value lines. DataOver resets Player and shuts the framework's GameEntry down before it writes
 * the file and adds the component.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BurgerIdle.Tests
{
    public class SaveTests
    {
        /// <summary>A bare data component over a save file holding these lines, with no game around it.</summary>
        private static PersistentDataComponent DataOver(string prefs)
        {
            Player.Reset();
            UnityGameFramework.Runtime.GameEntry.Shutdown();
            // The prefs text is written as-is to a fresh save path, so DataOver("") starts from an
            // empty file.
            File.WriteAllText(GameRun.NewSave(), prefs);
            return new GameObject("Data").AddComponent<PersistentDataComponent>();
        }

        [Fact]
        public void CoinsScoreLevelAndFlagsSurviveQuitAndANewStart()
        {
            string save = GameRun.NewSave();
            GameRun.StartToMain(save);
            GameRun.RunUntil(() => GameObject.Find("Panel_Level/Image_Button") != null, 120);
            Assert.True(Player.Click("Panel_Level/Image_Button"));
            // Coins and score are captured only after the score rises above zero, so the restart
            // is checked against values that differ from a fresh game's.
            GameRun.RunUntil(() => GameEntry.PersistentData.GetScore() > 0, 60);
            PersistentDataComponent data = GameEntry.PersistentData;
            // Both values are kept as ToString text, the same form the coin label is later
            // compared against.
            string coins = data.GetCoinCount().ToString(), score = data.GetScore().ToString();
            Assert.True(GuideInstance.Instance.HasPassGuide(GuideStepEnum.ClickConveyor));
            Player.Quit();

            GameRun.StartToMain(save);
            data = GameEntry.PersistentData;

            Assert.Equal(coins, data.GetCoinCount().ToString());
            Assert.Equal(score, data.GetScore().ToString());
            Assert.Equal(1, data.GetPlayerLevel());
            Assert.True(GuideInstance.Instance.HasPassGuide(GuideStepEnum.ClickConveyor));
            // One second of running gives the main form time to show the loaded coins and level in
            // its labels.
            Player.Run(1f);
            Assert.Equal(coins, GameObject.Find("coinCntText").GetComponent<Text>().text);
            Assert.Equal("Level 1", GameObject.Find("levelText").GetComponent<Text>().text);
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void ReadsAreCachedSoLaterPlayerPrefsWritesAreNotSeen()
        {
            PersistentDataComponent data = DataOver("int\tStored\t2\n");

            // Stored is saved as int 2, and the test expects GetBoolValue to read it as true.
            Assert.True(data.GetBoolValue("Stored"));
            // The missing key gives the default 5, which the test expects to be cached: a later
            // PlayerPrefs value of 9 and a new default of 7 still give 5.
            Assert.Equal(5, data.GetIntValue("Missing", 5));
            PlayerPrefs.SetInt("Stored", 0);
            PlayerPrefs.SetInt("Missing", 9);

            Assert.True(data.GetBoolValue("Stored"));
            Assert.Equal(5, data.GetIntValue("Missing", 7));
            // A missing string caches nothing, so a later write is seen.
            Assert.Null(data.GetStringValue("Text"));
            PlayerPrefs.SetString("Text", "x");
            Assert.Equal("x", data.GetStringValue("Text"));
        }

        [Fact]
        public void MemoryOnlyKeysAreNeitherWrittenNorSynchronized()
        {
            PersistentDataComponent data = DataOver("");
            // The third argument true marks Session as memory-only, while Kept is set the usual
            // way.
            data.SetIntValue("Session", 3, true);
            data.SetIntValue("Kept", 4);

            // After Synchronize(true), Session is still readable from the component but must not
            // be in the saved file.
            data.Synchronize(true);
            Assert.Equal(3, data.GetIntValue("Session"));
            // Drops the PlayerPrefs in memory: they are read back from the file that Synchronize(true) saved.
            Player.Reset();

            Assert.False(PlayerPrefs.HasKey("Session"));
            Assert.Equal(4, PlayerPrefs.GetInt("Kept"));
        }
    }
}
