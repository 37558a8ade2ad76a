/*
 * Tests the startup procedures. A normal start reaches ProcedureMain with scene 1 and the main
 * form, and the preload loads the tables and config. With editor resource mode off, the version is
 * logged before preloading, and a missing table holds the game in ProcedurePreload.
 * CurrentProcedure casts the framework ProcedureComponent's running procedure to ProcedureBase.
 */
using System.IO;
using UnityEngine;
using UnityGameFramework.Runtime;
using Xunit;

namespace BurgerIdle.Tests
{
    public class StartTests
    {
        private static ProcedureBase CurrentProcedure()
        {
            return (ProcedureBase)UnityGameFramework.Runtime.GameEntry.GetComponent<ProcedureComponent>().CurrentProcedure;
        }

        [Fact]
        public void StartShowsTheSavedSceneAndTheMainForm()
        {
            GameRun.StartToMain();
            Player.Run(1f);

            Assert.IsType<ProcedureMain>(CurrentProcedure());
            Assert.NotNull(GameObject.Find("GameBackground1"));
            Assert.Null(GameRun.Form<LoadingForm>());
            // A fresh save shows 100 coins.
            Assert.Equal("100", GameObject.Find("coinCntText").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void PreloadLoadsEveryTableThenMovesOn()
        {
            GameRun.Start();
            Player.Run(2f);

            Assert.IsType<ProcedureMain>(CurrentProcedure());
            // The preload must leave two DRScene rows and a Scene.Main config of 1.
            Assert.Equal(2, BurgerIdle.GameEntry.DataTable.GetDataTable<DRScene>().Count);
            Assert.Equal(1, BurgerIdle.GameEntry.Config.GetInt("Scene.Main"));
        }

        [Fact]
        public void OutsideEditorResourceModeTheVersionIsCheckedBeforeThePreload()
        {
            var lines = new System.Collections.Generic.List<string>();
            // Player.Log is swapped for a list and put back in finally, so later tests keep the
            // old logger even if the run throws.
            System.Action<string> log = Player.Log;
            Player.Log = lines.Add;
            try
            {
                GameRun.Start();
                // Editor resource mode is turned off after Start but before any run, so the
                // version check logs 1.0.0 before the preload.
                UnityGameFramework.Runtime.GameEntry.GetComponent<BaseComponent>().EditorResourceMode = false;
                Player.Run(2f);
            }
            finally
            {
                Player.Log = log;
            }

            Assert.Contains("Game version '1.0.0'.", lines);
            Assert.IsType<ProcedureMain>(CurrentProcedure());
        }

        [Fact]
        public void PreloadKeepsWaitingWhenATableFailsToLoad()
        {
            // Treasure.txt is renamed aside and moved back in finally, so the table returns even
            // when an assertion fails.
            string table = Path.Combine(System.AppContext.BaseDirectory, "Assets/GameMain/DataTables/Treasure.txt");
            File.Move(table, table + ".hidden");
            try
            {
                GameRun.Start();
                Player.Run(2f);

                // After two seconds the game must still be in ProcedurePreload, waiting on the
                // missing table.
                Assert.IsType<ProcedurePreload>(CurrentProcedure());
            }
            finally
            {
                File.Move(table + ".hidden", table);
            }
        }
    }
}
