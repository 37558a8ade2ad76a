/*
 * Drives the task form through the running game: each test writes PlayerPrefs lines into a fresh
 * save, starts the main scene on it, clicks the top-bar task button and then reads UI text and
 * persistent data. The first test claims a finished player-level task, checks the row refresh,
 * coin payout and guide step, then quits and restarts on the same save to confirm the claim was
 * stored. The second sets the other three listed task types to -1 and claims the special task that
 * is left.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BurgerIdle.Tests
{
    public class TaskTests
    {
        private const string TaskButton = "GameForm/Panel_Top_Data/Panel_ButtonGroup_L/Image_Button_Task/TopButtonTask/TaskButton";
        private const string FirstRow = "TaskForm/Panel_TaskList/Viewport/Content/Item_Task(Clone)";

        /// <summary>A save with these PlayerPrefs lines ("type TAB key TAB value") already in it.</summary>
        private static string Save(params string[] lines)
        {
            string save = GameRun.NewSave();
            // WriteAllLines overwrites the file at that path, so the game reads exactly these
            // lines.
            File.WriteAllLines(save, lines);
            return save;
        }

        private static string Text(string path)
        {
            return GameObject.Find(path).GetComponent<Text>().text;
        }

        private static void OpenTaskForm(string save)
        {
            GameRun.StartToMain(save);
            Player.Run(1f);
            Assert.True(Player.Click(TaskButton));
            Player.Run(1f);
        }

        [Fact]
        public void ClaimingADoneTaskPaysItShowsTheNextAndIsSaved()
        {
            string save = Save("int\tPlayer_Level\t3");
            OpenTaskForm(save);
            // Player level 3 in the save already meets the first player-level task, "level 2", so
            // its row is claimable.
            Assert.Equal(4, GameObject.Find("TaskForm/Panel_TaskList/Viewport/Content").transform.childCount);
            // The guide points at the first row's button.
            Assert.NotNull(GameObject.Find(FirstRow + "/Guide_Hand(Clone)"));
            Assert.Equal("Reach player level 2", Text(FirstRow + "/TaskDescText"));

            Assert.True(Player.Click(FirstRow + "/Image_Button"));
            Player.Run(1f);

            // After the claim the same row is refilled with the next player-level task.
            Assert.Equal("Reach player level 4", Text(FirstRow + "/TaskDescText"));
            // The save has no coin entry, so 150 is what the counter reads after this single
            // claim.
            Assert.Equal("150", Text("GameForm/PanelTop/ImgTopPanel/coinCntText"));
            Assert.True(GuideInstance.Instance.HasPassGuide(GuideStepEnum.PlayerToTask));
            // The next task is not done yet: its button can't be pressed and pays nothing.
            Assert.False(Player.Click(FirstRow + "/Image_Button"));
            // The failed press left the stored coins at 150.
            Assert.Equal("150", GameEntry.PersistentData.GetCoinCount().ToString());

            Assert.True(Player.Click("TaskForm/CloseButton"));
            Player.Run(1f);
            Assert.Null(GameRun.Form<TaskForm>());
            // Replace changes only the last path segment, since no other segment contains
            // "TaskButton"; after closing, no tip sits beside the task button.
            Assert.Null(GameObject.Find(TaskButton.Replace("TaskButton", "TaskTip")));
            Assert.Empty(Player.Exceptions);
            // Quit and restart on the same file, so the checks below read what was persisted
            // rather than state held in memory.
            Player.Quit();

            GameRun.StartToMain(save);
            Assert.Equal("150", GameEntry.PersistentData.GetCoinCount().ToString());
            Assert.Equal(2, GameEntry.PersistentData.GetCurrentTaskId(TaskType.PlayerLevelTask));
        }

        [Fact]
        public void ClaimingTheLastTaskOfATypePaysDiamondsAndEndsTheType()
        {
            // -1 marks a type as finished (the last assert checks it), so only the special task
            // remains to show.
            string save = Save("int\tPlayer_Level\t3", "int\tCurrentTaskId_Type_PlayerLevelTask\t-1",
                "int\tCurrentTaskId_Type_FunctionLevelTask\t-1", "int\tCurrentTaskId_Type_BurgerLevelTask\t-1",
                "int\tCurrentTaskId_Type_SpecialTask\t32", "int\tSuperBurgerShownCount\t1");
            OpenTaskForm(save);
            Assert.Equal("Make 1 super burger run", Text(FirstRow + "/TaskDescText"));
            Assert.True(GameObject.Find(FirstRow + "/DiamondImage").activeSelf);

            Assert.True(Player.Click(FirstRow + "/Image_Button"));
            Player.Run(1f);

            // With every listed type at -1 after the claim, no task row is left.
            Assert.Null(GameObject.Find(FirstRow));
            Assert.Equal(15, GameEntry.PersistentData.GetDiamondCount());
            Assert.Equal("15", Text("GameForm/PanelTop/ImgTopPanel/diamondText"));
            Assert.Equal(-1, GameEntry.PersistentData.GetCurrentTaskId(TaskType.SpecialTask));
        }
    }
}
