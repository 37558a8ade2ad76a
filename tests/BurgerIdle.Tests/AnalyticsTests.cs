using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace BurgerIdle.Tests
{
    public class AnalyticsTests
    {
        /// <summary>
        /// Group 1 is the event name, group 2 the JSON object; the greedy match runs to the last
        /// closing brace before the final parenthesis.
        /// </summary>
        private static readonly Regex Event = new Regex(@"^SDK SendCustomEvent\((\w+), (\{.*\})\)$");

        /// <summary>Runs the test with the SDK stand-in's lines collected.</summary>
        internal static List<string> Collect(Action run)
        {
            var lines = new List<string>();
            Player.Log = line => lines.Add(line);
            try
            {
                // An exception from run still passes out, but only after the finally has restored
                // Player.Log.
                run();
            }
            finally
            {
                Player.Log = line => Console.Out.WriteLine(line);
            }
            return lines;
        }

        [Fact]
        public void TheSdkGetsThePushTextsAtStartAndThePlayTimeEachMinute()
        {
            List<string> lines = Collect(() =>
            {
                GameRun.StartToMain();
                Player.Run(125f);
            });

            Assert.Contains("SDK SetLocalizedPushMessageText(Your free diamonds are ready!||Your restaurant misses you!||"
                            + "Customers are waiting for burgers!||Come back and collect your coins!)", lines);
            Assert.Contains("SDK SendCustomEvent(EnterGame, {\"status\":1})", lines);
            Assert.Contains("SDK SendCustomEvent(playday, {\"coin\":\"100\"})", lines);
            // Keeps only "playtime" events and reads the coin amount, sent as a string, from each
            // JSON payload.
            List<string> playTimes = lines.Select(l => Event.Match(l)).Where(m => m.Success && m.Groups[1].Value == "playtime")
                .Select(m => (string)LitJson.JsonMapper.ToObject(m.Groups[2].Value)["coin"]).ToList();
            // Once at the start, then after one and two minutes, with the coins of that moment.
            Assert.Equal(3, playTimes.Count);
            Assert.Equal("100", playTimes[0]);
            // Coins rise strictly between the reports, so each report carries the amount at its
            // own moment.
            Assert.True(int.Parse(playTimes[2]) > int.Parse(playTimes[1]) && int.Parse(playTimes[1]) > 100);
        }

        [Fact]
        public void EverySendEventReachesTheSdkWithItsNameAndJson()
        {
            GameRun.StartToMain();
            var manager = Global.SDKManager.GetComponent<NORTETECManager>();
            // All values of the enum, so no event type is left untested.
            SDKStatisticsEventType[] types = Enum.GetValues<SDKStatisticsEventType>();
            List<string> lines = Collect(() =>
            {
                foreach (SDKStatisticsEventType type in types) manager.SendEvent(type);
            });

            List<Match> sent = lines.Select(l => Event.Match(l)).Where(m => m.Success).ToList();
            // One line per type and as many distinct names as types: each type reaches the SDK
            // once, under a name of its own, with a payload that parses as a JSON object.
            Assert.Equal(types.Length, sent.Count);
            Assert.Equal(types.Length, sent.Select(m => m.Groups[1].Value).Distinct().Count());
            Assert.All(sent, m => Assert.True(LitJson.JsonMapper.ToObject(m.Groups[2].Value).IsObject));
        }
    }
}
