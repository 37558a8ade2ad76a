/*
 * Checks the tutorial guide against saves by looking for hands (Guide_Hand(Clone) objects under
 * the main form) and for which "Guide_" + n bools are true in PersistentData. The first test plays
 * a new save past the belt step, quits and restarts on the same file to check that passed steps
 * persist. The theory starts from a save holding only Player_Level and checks which steps its
 * first run marks as passed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BurgerIdle.Tests
{
    public class GuideTests
    {
        private static readonly int[] Steps = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14 };

        private static List<Transform> Hands(GameForm form)
        {
            return form.GetComponentsInChildren<Transform>().Where(t => t.name == "Guide_Hand(Clone)").ToList();
        }

        private static Vector3 Station(int index)
        {
            // Casts the current procedure to ProcedureMain to reach the work station. The cast
            // throws if another procedure is running.
            return ((ProcedureMain)UnityGameFramework.Runtime.GameEntry.GetComponent<UnityGameFramework.Runtime.ProcedureComponent>().CurrentProcedure)
                .GetGameBackground().GetWorkStation(index).transform.position;
        }

        private static int[] Passed()
        {
            return Steps.Where(s => GameEntry.PersistentData.GetBoolValue("Guide_" + s)).ToArray();
        }

        [Fact]
        public void ANewSaveLeadsFromTheBeltToTheBurgerAndKeepsEachStepPassed()
        {
            string save = GameRun.NewSave();
            GameForm form = GameRun.StartToMain(save);
            Player.Run(0.5f);

            // Guide_9 exists while no step is passed, so the guide writes its keys as false on a
            // new save.
            Assert.True(GameEntry.PersistentData.HasKey("Guide_9"));
            Assert.Empty(Passed());
            Transform hand = Assert.Single(Hands(form));
            Assert.Equal(Station(0), hand.position);

            Player.Tap(GameObject.Find("Line1/Left/ConveyorTable/Convoyer").transform.position);
            Player.Run(0.5f);
            Assert.Equal(new[] { 1 }, Passed());
            Assert.Empty(Hands(form));

            // The first burger sold points at the station's burger to level it up.
            for (int i = 0; i < 60 && Hands(form).Count == 0; i++) Player.Run(1f);
            // The hand for levelling up the burger sits at a fixed offset of (-190, 150) from
            // station 0.
            Assert.Equal(Station(0) + new Vector3(-190, 150), Assert.Single(Hands(form)).position);

            // Once the score reaches level 1 the level button shows, and a hand points at it.
            Vector3 levelButton = form.transform.Find("Panel_Top_Data/Panel_Level/Image_Button").position;
            // Runs whole seconds, up to 120, until a second hand appears at the level button.
            for (int i = 0; i < 120 && Hands(form).Count < 2; i++) Player.Run(1f);
            Assert.Contains(Hands(form), h => h.position.Equals(levelButton));
            Assert.Equal(new[] { 1 }, Passed());

            Player.Quit();
            // Restarting on the same save file keeps step 1 passed. Only the level-button hand
            // returns.
            form = GameRun.StartToMain(save);
            Player.Run(0.5f);
            // The belt step stays passed: the only hand is the one at the level button, still waiting.
            Assert.Equal(new[] { 1 }, Passed());
            Assert.Equal(levelButton, Assert.Single(Hands(form)).position);
            Assert.Empty(Player.Exceptions);
        }

        [Theory]
        [InlineData(0, false, new int[0])]
        [InlineData(1, false, new[] { 2, 10 })]
        [InlineData(3, false, new[] { 2, 3, 4, 10 })]
        [InlineData(4, false, new[] { 2, 3, 4, 5, 10, 11 })]
        [InlineData(5, false, new[] { 2, 3, 4, 5, 6, 7, 10, 11, 12 })]
        [InlineData(6, false, new[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 })]
        // A save that already has the guide's steps is not its first run: nothing is skipped.
        [InlineData(6, true, new int[0])]
        public void OnItsFirstRunTheGuideSkipsTheStepsTheSavedLevelHasPassed(int level, bool guideSaved, int[] passed)
        {
            string save = GameRun.NewSave();
            // When guideSaved is true, the save already holds Guide_1, so even level 6 skips
            // nothing.
            File.WriteAllText(save, "int\tPlayer_Level\t" + level + "\n" + (guideSaved ? "int\tGuide_1\t0\n" : ""));
            GameRun.StartToMain(save);

            Assert.Equal(passed, Passed());
        }
    }
}
