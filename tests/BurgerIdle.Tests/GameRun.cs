using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BurgerIdle.Tests
{
    /// <summary>
    /// Starts the game the way the host does, on a save file of the test's own, and runs its frames.
    /// </summary>
    public static class GameRun
    {
        public static string NewSave()
        {
            string path = Path.Combine(Path.GetTempPath(), "burgeridle-" + Guid.NewGuid().ToString("N") + ".txt");
            Environment.SetEnvironmentVariable("BURGERIDLE_PREFS", path);
            return path;
        }

        /// <summary>Clears the world and starts the game; a null save starts a new one.</summary>
        public static void Start(string save = null)
        {
            Player.Reset();
            UnityGameFramework.Runtime.GameEntry.Shutdown();
            Environment.SetEnvironmentVariable("BURGERIDLE_PREFS", save ?? NewSave());
            Launcher.Start();
        }

        /// <summary>Starts the game and runs frames until the main form is up.</summary>
        public static GameForm StartToMain(string save = null)
        {
            Start(save);
            for (int i = 0; i < 300; i++)
            {
                Player.Frame();
                GameForm form = Form<GameForm>();
                if (form != null && Global.LoadingFrom == null)
                {
                    return form;
                }
            }
            throw new Xunit.Sdk.XunitException("the main form did not open");
        }

        /// <summary>The open form of that type, or null.</summary>
        public static T Form<T>() where T : UGuiForm
        {
            GameObject canvas = GameObject.Find("Canvas");
            foreach (T form in canvas.GetComponentsInChildren<T>())
            {
                return form;
            }
            return null;
        }
    }
}
