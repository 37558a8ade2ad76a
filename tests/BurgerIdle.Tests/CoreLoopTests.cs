/*
 * Checks the basic earning loop on new saves: a customer gets the open station's burger, pays and
 * leaves; a plate moves at the belt speed; customers walk at the table's pace under a
 * decimal-comma culture; and tapping a line belt speeds it up. It also checks BurgerUtility's coin
 * formulas. These tests wait with GameRun.RunUntil, which throws once its game-time limit passes.
 * The formula tests change static state (BurgerUtility.LobbyFactor, AdEarning and
 * Global.InChallenge) and put it back to 1, 1 and false in finally blocks, because later tests in
 * the same process would see the changed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BurgerIdle.Tests
{
    public class CoreLoopTests
    {
        [Fact]
        public void ACustomerGetsTheUnlockedStationsBurgerPaysForItAndLeaves()
        {
            GameRun.StartToMain();
            var sold = new List<(DRBurger Burger, bool Golden)>();
            // Each checkout event adds its burger and golden flag, so sold[0] is the first burger
            // paid for.
            GameEntry.Event.Subscribe(BurgerCheckOutEvent.EventId, (s, e) => sold.Add((((BurgerCheckOutEvent)e).Burger, ((BurgerCheckOutEvent)e).IsGolden)));

            GameRun.RunUntil(() => sold.Count > 0, 40);

            // Only station 0 is open at a new game: its burger, made on Line1/Left, rode the main belt to the customer.
            Assert.Equal(101, sold[0].Burger.Id);
            BigInteger pay = BurgerUtility.BurgerCoin(sold[0].Burger, sold[0].Golden);
            Assert.Equal(pay, GameEntry.PersistentData.GetScore());
            // A new game starts with 100 coins, so coins minus the first payment is 100. The score
            // equals that payment.
            Assert.Equal(new BigInteger(100), GameEntry.PersistentData.GetCoinCount() - pay);
            Assert.Equal(pay.ToString(), PlayerPrefs.GetString("TotalScore"));
            Assert.Equal(GameEntry.PersistentData.GetCoinCount().ToString(), PlayerPrefs.GetString("CoinCount"));

            // Single also checks that exactly one customer is leaving at this point.
            Customer served = Loaded<Customer>().Single(c => c.GetLeavingFlag());
            int id = served.Id;
            // Waits until the served customer's entity is removed, then the coin text must match
            // the stored count.
            GameRun.RunUntil(() => GameEntry.Entity.GetEntity(id) == null, 30);
            Assert.Equal(GameEntry.PersistentData.GetCoinCount().ToString(), GameObject.Find("coinCntText").GetComponent<Text>().text);
            Assert.Empty(Player.Exceptions);
        }

        /// <summary>The shown entities whose logic is of that type.</summary>
        private static IEnumerable<T> Loaded<T>() => GameEntry.Entity.GetAllLoadedEntities().Select(e => e.Logic).OfType<T>();

        [Fact]
        public void TheMainBeltCarriesAPlateItsSpeedInUnitsPerSecond()
        {
            GameRun.StartToMain();
            Plate plate = null;
            // The predicate stores the match in plate, so the first plate on the main belt is kept
            // for the measurement.
            GameRun.RunUntil(() => (plate = Loaded<Plate>().FirstOrDefault(p => p.MainConveyorFlag)) != null, 40);
            // Up the vertical belt, then along the side belt towards its customer.
            GameRun.RunUntil(() => plate.transform.position.x != 0, 5);
            float x = plate.transform.position.x;

            Player.Run(0.5f);

            // The distance moved in 0.5 s must equal half the belt speed, to 2 decimal places.
            Assert.Equal(BurgerUtility.BurgerConveyorSpeed() * 0.5f, Math.Abs(plate.transform.position.x - x), 2);
        }

        [Fact]
        public void UnderADecimalCommaACustomerWalksAtTheTablesPace()
        {
            // de-DE writes decimals with a comma, which checks that the customer's speed value is
            // still read correctly from the table.
            using (GameRun.Culture("de-DE"))
            {
                GameRun.StartToMain();
                Customer customer = null;
                GameRun.RunUntil(() => (customer = Loaded<Customer>().FirstOrDefault()) != null, 40);
                float x = customer.transform.position.x;
                Player.Run(1f);

                // Customer_Movement is 0.02 a frame: 0.6 in a second.
                Assert.InRange(Math.Abs(customer.transform.position.x - x), 0.5f, 0.61f);
            }
        }

        /// <summary>Seconds from the belt's pieces starting to move until the belt is empty, and until its boost is over.</summary>
        private static (float Making, float Boost) MakeFirstBurger(bool tap)
        {
            GameRun.StartToMain();
            GameObject belt = GameObject.Find("Line1/Left/ConveyorTable/Convoyer");
            LineConveyor line = belt.GetComponent<LineConveyor>();
            // MakingFlag 1 marks the belt's pieces starting to move, which is when timing begins.
            GameRun.RunUntil(() => line.MakingFlag() == 1, 40);
            float start = Time.time;
            if (tap)
            {
                Player.Tap(belt.transform.position);
            }
            // Either 0 or 3 ends the making time. The second wait needs 0, so the returned Boost
            // includes any boost time still running after the belt empties.
            GameRun.RunUntil(() => line.MakingFlag() == 0 || line.MakingFlag() == 3, 10);
            float making = Time.time - start;
            GameRun.RunUntil(() => line.MakingFlag() == 0, 10);
            return (making, Time.time - start);
        }

        [Fact]
        public void TappingALineBeltSpeedsItsMakingUpForTouchSpeedUpSeconds()
        {
            float plain = MakeFirstBurger(false).Making;
            (float making, float boost) = MakeFirstBurger(true);

            // A tapped belt makes the burger in 40% to 60% of the untapped time, that is, about
            // half.
            Assert.InRange(making, plain * 0.4f, plain * 0.6f);
            int touchSpeedUp = int.Parse(GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Touch_SpeedUp").Value);
            // The boost lasts the Touch_SpeedUp parameter in seconds, with up to 0.2 s over for
            // frame steps.
            Assert.InRange(boost, touchSpeedUp, touchSpeedUp + 0.2f);
            Player.Run(0.5f);
            // The same tap also passes the ClickConveyor guide step and counts one speed-up use.
            Assert.True(GuideInstance.Instance.HasPassGuide(GuideStepEnum.ClickConveyor));
            Assert.Equal(new BigInteger(1), AchievementInstance.Instance.GetAchievement(AchievementType.TotalUseSpeedUpCount).Count());
        }

        [Theory]
        [InlineData(0, false, 2, 3, false, 30)] // burger 101 at level 1 costs 5; lobby and ad earning factors multiply
        [InlineData(0, true, 2, 3, false, 60)] // golden pays GoldenBurger (2) times
        [InlineData(2, false, 1, 1, false, 7)] // price factor 1.5 at price level 2: 7.5 is cut to 7
        [InlineData(0, false, 2, 3, true, 5)] // a challenge leaves out the lobby and ad factors
        [InlineData(0, true, 2, 3, true, 10)]
        public void BurgerCoinIsThePriceTimesTheFactors(int priceLevel, bool golden, int lobby, int ad, bool challenge, int expected)
        {
            GameRun.StartToMain();
            GameEntry.PersistentData.SetBurgerPriceLevel(priceLevel);
            try
            {
                BurgerUtility.LobbyFactor = lobby;
                BurgerUtility.AdEarning = ad;
                Global.InChallenge = challenge;

                Assert.Equal(expected, (int)BurgerUtility.BurgerCoin(GameEntry.DataTable.GetDataTable<DRBurger>().GetDataRow(101), golden));
            }
            finally
            {
                BurgerUtility.LobbyFactor = 1;
                BurgerUtility.AdEarning = 1;
                Global.InChallenge = false;
            }
        }

        [Theory]
        [InlineData(0, false, 120)] // SuperBurger 20 of player level 0, times lobby 2 and ad earning 3
        [InlineData(0, true, 20)] // a challenge pays the plain SuperBurger
        [InlineData(99, false, 0)] // no row for the player level pays nothing
        public void AdvBurgerCoinIsThePlayerLevelsSuperBurgerTimesTheFactors(int playerLevel, bool challenge, int expected)
        {
            GameRun.StartToMain();
            GameEntry.PersistentData.SetPlayerLevel(playerLevel);
            try
            {
                BurgerUtility.LobbyFactor = 2;
                BurgerUtility.AdEarning = 3;
                Global.InChallenge = challenge;

                Assert.Equal(expected, (int)BurgerUtility.AdvBurgerCoin());
            }
            finally
            {
                BurgerUtility.LobbyFactor = 1;
                BurgerUtility.AdEarning = 1;
                Global.InChallenge = false;
            }
        }
    }
}
