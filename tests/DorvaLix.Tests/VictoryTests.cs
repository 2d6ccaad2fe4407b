/*
 * Checks the bookkeeping behind missions: how a mission's description reports its state, how
 * timing out settles open conditions by side, how the save-Federation check decides and announces
 * only once, how a mission name carries a planet's coordinates, and how a planet stays on mission
 * until both of its events are done. Most tests build their own objects, but the Federation test
 * resets the game and uses the shared Utility.Work.Victory.
 */
using System;
using System.Collections.Generic;
using CommonLib;
using Xunit;
using Side = DorvaLix.Utility.Side;
using Tri = DorvaLix.Utility.TriState;

namespace DorvaLix.Tests
{
    public class VictoryTests
    {
        /// <summary>As MainWindow.FedFallEvent adds it.</summary>
        private static VictoryConditionItem FedItem()
        {
            // The 34970 deadline shows up as "Stardate 3497.0" in the description checked below.
            return new VictoryConditionItem(VictoryCondition.SAVEFEDERATION_CONDITION, Tri.UNDECIDED, false, "aFigureName",
                Side.WHITE, 1000, "Destroy every Klingon ship in Galaxy.", 34970, EventItem.SpecEvent.FALL);
        }

        /// <summary>MainWindow's missions list shows the selected item's description.</summary>
        [Fact]
        public void MissionsListDescribesTheMissionAndItsOutcome()
        {
            VictoryConditionItem lItem = FedItem();
            string lNl = Environment.NewLine;
            // The description is the mission text, then the deadline line, then a blank line, then
            // the status line.
            string lHead = "Destroy every Klingon ship in Galaxy." + lNl + "Must be completed by Stardate 3497.0." + lNl + lNl;

            Assert.Equal(lHead + "Mission in progress." + lNl, lItem.GetDescription());
            // Timing out this undecided WHITE item changes its status from in progress to failed.
            lItem.MarkTimedOut();
            Assert.Equal(lHead + "Mission Failed!" + lNl, lItem.GetDescription());
        }

        /// <summary>
        /// After TimeOutAll, each item counts as completed. An undecided WHITE item fails, an
        /// undecided BLACK item succeeds, and an UNKNOWN item stays undecided. An item that was
        /// already completed keeps its earlier outcome.
        /// </summary>
        [Theory]
        [InlineData(Side.WHITE, false, Tri.UNDECIDED, Tri.FAIL)]
        [InlineData(Side.BLACK, false, Tri.UNDECIDED, Tri.SUCCESS)]
        [InlineData(Side.UNKNOWN, false, Tri.UNDECIDED, Tri.UNDECIDED)]
        [InlineData(Side.WHITE, true, Tri.SUCCESS, Tri.SUCCESS)]
        public void TimeOutSettlesOpenConditionsBySide(Side aSide, bool aCompleted, Tri aBefore, Tri aAfter)
        {
            var lVictory = new VictoryCondition();
            lVictory.Items.Add(new VictoryConditionItem("Rescue", aBefore, aCompleted, "", aSide, 100, "", 0, EventItem.SpecEvent.FOOD));

            lVictory.TimeOutAll();

            Assert.True(lVictory.Items[0].IsCompleted);
            Assert.Equal(aAfter, lVictory.Items[0].IsSuccess);
        }

        [Fact]
        public void FederationIsSavedOnceNoKlingonIsLeft()
        {
            // Starts a fresh game so the shared victory state is known; the SUCCESS check below
            // relies on no Klingon being left in it.
            Game.NewEnterprise();
            VictoryCondition lVictory = Utility.Work.Victory;
            var lLines = new List<ResultLine>();
            // Without the objective nothing is decided yet.
            Assert.Equal(Tri.UNDECIDED, lVictory.VictorySaveFederation(lLines));
            lVictory.Items.Add(FedItem());

            Assert.Equal(Tri.SUCCESS, lVictory.VictorySaveFederation(lLines));
            Assert.True(lVictory.Items[0].IsCompleted);
            // A success adds exactly one result line.
            Assert.Equal("Federation is Saved condition achieved.", Assert.Single(lLines).Text);

            // A settled condition keeps its outcome and is not announced again.
            lVictory.Items[0].IsSuccess = Tri.FAIL;
            // Once an item is completed, the check returns its stored outcome, even one set by
            // hand, and adds no further line.
            Assert.Equal(Tri.FAIL, lVictory.VictorySaveFederation(lLines));
            Assert.Single(lLines);
        }

        /// <summary>
        /// A planet mission's name ends in LocShipItem.CoordString (MainWindow.SetSpecStrings);
        /// IsObjectivePlanet and EmptyPlanet read the location back from it.
        /// </summary>
        [Fact]
        public void MissionNameCarriesThePlanetLocation()
        {
            // The numbers come back in the same order: quadrant row and column, then sector row
            // and column.
            var lPlanet = new LocShipItem(new ShipItem(), 3, 4, 5, 6);

            Assert.True(VictoryConditionItem.ExtractCoordFromString("Deliver needed food to  " + lPlanet.CoordString(),
                out int lQr, out int lQc, out int lSr, out int lSc));
            Assert.Equal(new[] { 3, 4, 5, 6 }, new[] { lQr, lQc, lSr, lSc });
            // QuadCoordString holds only the quadrant, so the four values can't be read back and
            // extraction fails.
            Assert.False(VictoryConditionItem.ExtractCoordFromString("Rescue Federation Scout at  " + lPlanet.QuadCoordString(),
                out lQr, out lQc, out lSr, out lSc));
        }

        /// <summary>
        /// SrScanControl.ExplorePlanet sends the landing party away while a mission event of the
        /// planet is open (MainWindow.AddSpecEvent adds a start and a fail event).
        /// </summary>
        [Fact]
        public void APlanetIsOnMissionUntilBothItsEventsAreDone()
        {
            var lEvents = new EventList();
            var lPlanet = new LocShipItem(new ShipItem(), 2, 3, 5, 5);
            // The start event and the fail event both point to the same planet object, so either
            // one can keep it on mission.
            lEvents.AddItem(new EventItem(EventItem.EType.ADDOBJECTIVE, Side.WHITE, false, 34200, "rescueplanet", "Click", 60, lPlanet, "Deliver", null, EventItem.SpecEvent.FOOD));
            lEvents.AddItem(new EventItem(EventItem.EType.REMOVE_OBJECTIVE, Side.WHITE, false, 34260, "rescueplanet", "Starved", 33, lPlanet, "Deliver", "rescue1", EventItem.SpecEvent.FOOD));

            Assert.True(lEvents.IsUncompletedEventPlanet(2, 3, 5, 5));
            // Swapping the quadrant row and column gives a different location, so it doesn't
            // match.
            Assert.False(lEvents.IsUncompletedEventPlanet(3, 2, 5, 5));
            lEvents[0].CompletedValue = true;
            // With only the start event done, the open fail event still keeps the planet on
            // mission.
            Assert.True(lEvents.IsUncompletedEventPlanet(2, 3, 5, 5));
            lEvents[1].CompletedValue = true;
            Assert.False(lEvents.IsUncompletedEventPlanet(2, 3, 5, 5));
        }
    }
}
