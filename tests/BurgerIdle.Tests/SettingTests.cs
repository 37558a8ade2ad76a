/*
 * Checks that picking German and muting sound in the settings form take effect at once, reach
 * labels and forms opened earlier, and survive a restart from the same save. The check marks are
 * read through Shown, since inactive objects cannot be found by path.
 */
using GameFramework.Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BurgerIdle.Tests
{
    public class SettingTests
    {
        private const string BurgerBoard = "GameBackground1/Line1/Left/Board/Board_BG/Canvas/Button_OpenData";

        private static string Text(string path)
        {
            return GameObject.Find(path).GetComponent<Text>().text;
        }

        /// <summary>Whether the object at that path in the settings form is active (GameObject.Find skips inactive ones).</summary>
        private static bool Shown(string path)
        {
            return GameRun.Form<SettingForm>().transform.Find(path).gameObject.activeSelf;
        }

        [Fact]
        public void SwitchingToGermanAndMutingSoundLastAfterARestart()
        {
            string save = GameRun.NewSave();
            GameRun.StartToMain(save);
            Player.Run(1f);
            // An English instance of the burger form is kept closed when the language changes.
            Assert.True(Player.Click(BurgerBoard));
            Player.Run(1f);
            Assert.True(Player.Click("BurgerForm/Panel_Frame/CloseButton"));
            Player.Run(1f);
            Assert.True(Player.Click("GameForm/PanelTop/ImgTopPanel/SettingButton"));
            Player.Run(1f);
            // A new save starts in English.
            Assert.True(Shown("LangList/English/ImgCheck"));

            // German and the sound button are clicked with no run in between. One second later the
            // form must show both changes.
            Assert.True(Player.Click("SettingForm/LangList/German"));
            Assert.True(Player.Click("SettingForm/SoundButton"));
            Player.Run(1f);

            Assert.False(Shown("LangList/English/ImgCheck"));
            Assert.True(Shown("LangList/German/ImgCheck"));
            Assert.True(Shown("SoundButton/Off"));
            // Only the Sound group is muted, and Music stays on.
            Assert.True(GameEntry.Sound.GetSoundGroup("Sound").Mute);
            Assert.False(GameEntry.Sound.GetSoundGroup("Music").Mute);
            Assert.True(Player.Click("SettingForm/CloseButton"));
            Player.Run(1f);
            // St.1 and Stufe 0 are the German labels the main form must show after the settings
            // form closes.
            Assert.Equal("St.1", Text("GameForm/PanelBottom/Panel_Price/Close_Image/Image_lock/Text"));
            Assert.Equal("Stufe 0", Text("GameForm/Panel_Top_Data/Panel_Level/levelText"));
            // The burger form that was first opened in English must now show St.1 as well.
            Assert.True(Player.Click(BurgerBoard));
            Player.Run(1f);
            Assert.Equal("St.1", Text("BurgerForm/Panel_Frame/LevelText"));
            Assert.Empty(Player.Exceptions);
            Player.Quit();

            // After the restart, the language and the mute state come only from the save.
            GameRun.StartToMain(save);
            Assert.Equal(Language.German, GameEntry.Localization.Language);
            Assert.Equal("Stufe 0", Text("GameForm/Panel_Top_Data/Panel_Level/levelText"));
            Assert.True(GameEntry.Sound.GetSoundGroup("Sound").Mute);
        }
    }
}
