using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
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

        private static Dictionary<FieldInfo, object> s_FirstStatics;
        private static List<ICollection> s_EmptyCollections;

        /// <summary>
        /// Gives the game's static state the values a new process starts with, as every test starts the game anew
        /// in this one: plain static values are set back, and the collections that started empty, static ones and
        /// those of the game's singletons, are emptied.
        /// </summary>
        private static void ResetStatics()
        {
            if (s_FirstStatics == null)
            {
                Assembly game = typeof(Launcher).Assembly;
                var statics = game.GetTypes().Where(t => !t.ContainsGenericParameters)
                    .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsLiteral)
                    .Select(f => (field: f, value: f.GetValue(null)))
                    .ToList();
                s_EmptyCollections = statics.Select(f => f.value)
                    .Concat(statics.Select(f => f.value).Where(v => v != null && v.GetType().Assembly == game)
                        .SelectMany(v => v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(f => f.GetValue(v))))
                    .OfType<ICollection>().Where(c => c.Count == 0 && c is IDictionary or IList)
                    .ToList();
                s_FirstStatics = statics
                    .Where(f => !f.field.IsInitOnly && (f.value == null || f.value is string || f.value.GetType().IsValueType || s_EmptyCollections.Contains(f.value)))
                    .ToDictionary(f => f.field, f => f.value);
            }
            foreach (ICollection collection in s_EmptyCollections)
            {
                (collection as IDictionary)?.Clear();
                (collection as IList)?.Clear();
            }
            foreach (KeyValuePair<FieldInfo, object> field in s_FirstStatics)
            {
                field.Key.SetValue(null, field.Value);
            }
        }

        /// <summary>Clears the world and starts the game; a null save starts a new one.</summary>
        public static void Start(string save = null)
        {
            Player.Reset();
            ResetStatics();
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
                if (form != null && Global.LoadingForm == null)
                {
                    return form;
                }
            }
            throw new Xunit.Sdk.XunitException("the main form did not open");
        }

        /// <summary>Runs frames until done, failing after that much game time.</summary>
        public static void RunUntil(Func<bool> done, float seconds)
        {
            for (float t = 0; t < seconds; t += Player.Step)
            {
                Player.Frame();
                if (done())
                {
                    return;
                }
            }
            throw new Xunit.Sdk.XunitException("not reached within " + seconds + " s of game time");
        }

        /// <summary>Runs the game under that culture, as on a phone set to its locale, until the result is disposed.</summary>
        public static IDisposable Culture(string name)
        {
            var restore = new CultureRestore(CultureInfo.CurrentCulture);
            CultureInfo.CurrentCulture = new CultureInfo(name);
            return restore;
        }

        private sealed class CultureRestore : IDisposable
        {
            private readonly CultureInfo culture;

            public CultureRestore(CultureInfo culture)
            {
                this.culture = culture;
            }

            public void Dispose()
            {
                CultureInfo.CurrentCulture = culture;
            }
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
