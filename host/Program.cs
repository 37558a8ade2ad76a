// The Unity player's part: starts the game, runs frames and plays the player's commands read from standard input.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle.Host
{
    public static class Program
    {
        public static void Main()
        {
            Launcher.Start();
            // Runs for 1 before the first command, the same as a "wait 1" line.
            Player.Run(1f);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries drops the empty words that repeated spaces would make, so
                // "tap  1 2" still splits into three words.
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines starting with # are skipped without being echoed.
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }
                // Each command is echoed before its output, so the transcript pairs every command
                // with what it printed.
                Console.WriteLine("> " + line.Trim());
                switch (words[0])
                {
                    case "wait":
                        // Commands other than show and quit read words[1] without checking the
                        // count, so each of them needs its argument.
                        Player.Run(Number(words[1]));
                        break;
                    case "click":
                        // When Click returns false, only a message is printed; a frame still runs
                        // below.
                        if (!Player.Click(words[1]))
                        {
                            Console.WriteLine("no active, interactable button at " + words[1]);
                        }
                        Player.Frame();
                        break;
                    case "tap":
                        // Two numbers give a position with z 0, e.g. "tap 1.5 -2" taps (1.5, -2,
                        // 0); a single word is an object name looked up with GameObject.Find.
                        if (words.Length == 3)
                        {
                            Player.Tap(new Vector3(Number(words[1]), Number(words[2]), 0));
                        }
                        else
                        {
                            GameObject target = GameObject.Find(words[1]);
                            if (target == null)
                            {
                                Console.WriteLine("nothing at " + words[1]);
                                // Leaves the switch before Player.Frame, so a tap on a missing
                                // object runs no frame.
                                break;
                            }
                            Player.Tap(target.transform.position);
                        }
                        Player.Frame();
                        break;
                    case "show":
                        Show(GameObject.Find("Canvas").transform, "");
                        break;
                    case "background":
                        // The cast truncates, so "background 2.7" passes 2.
                        PhoneSdk.SendToBackground((int)Number(words[1]));
                        Player.Frame();
                        break;
                    case "quit":
                        // Returns at once; reaching the end of input instead ends the loop and
                        // calls Quit below.
                        Player.Quit();
                        return;
                    default:
                        Console.WriteLine("unknown command " + words[0]);
                        break;
                }
            }
            Player.Quit();
        }

        private static float Number(string word)
        {
            // The invariant culture reads "0.5" the same in every locale; text that is no number
            // throws FormatException.
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Prints each active object under the canvas, with the state of its Text, Button, Slider and Image.
        /// </summary>
        private static void Show(Transform node, string path)
        {
            foreach (Transform child in node)
            {
                // An inactive object is skipped with its whole subtree, because the recursion
                // below is never reached for it.
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                // Names join with "/", e.g. "Panel/Buy" under Canvas.
                string childPath = path.Length == 0 ? child.name : path + "/" + child.name;
                string state = "";
                Text text = child.GetComponent<Text>();
                if (text != null) state += " text=\"" + text.text + "\"";
                Button button = child.GetComponent<Button>();
                // A button that is not interactable is reported disabled; otherwise
                // Player.CanClick decides between reachable and out of reach.
                if (button != null) state += !button.interactable ? " [button, disabled]" : Player.CanClick(child.gameObject) ? " [button]" : " [button, out of reach]";
                Slider slider = child.GetComponent<Slider>();
                // "0.##" prints at most two decimals, rounded, e.g. 0.256 gives "0.26".
                if (slider != null) state += " slider=" + slider.value.ToString("0.##", CultureInfo.InvariantCulture);
                Image image = child.GetComponent<Image>();
                // Fill is shown only below 1, so full images add nothing to the line.
                if (image != null && image.fillAmount < 1f) state += " fill=" + image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture);
                // Direct children of the canvas are always printed; deeper objects only when they
                // report some state, though their children are still walked.
                if (state.Length > 0 || path.Length == 0)
                {
                    Console.WriteLine(childPath + state);
                }
                Show(child, childPath);
            }
        }
    }
}
