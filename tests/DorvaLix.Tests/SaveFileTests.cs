/*
 * Tests saving and loading the whole game state. One test fills Utility.Work with values that
 * differ from a new game, writes them to a temp file with WriteFile and reads them back with
 * FromXML. It then compares ships, crew, equipment, log, victory conditions, events and scalar
 * fields one by one. The other test checks that an empty file, a string that is not a save, and a
 * path that cannot be written are all reported rather than loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using EType = DorvaLix.EquipmentItem.EquipmentType;
using Level = DorvaLix.PersonnelItem.PersLevelType;
using Race = DorvaLix.PersonnelItem.RaceType;
using Tri = DorvaLix.Utility.TriState;

namespace DorvaLix.Tests
{
    public class SaveFileTests
    {
        /// <summary>Save Game writes Work to a file (WriteFile); Load Game parses it with FromXML.</summary>
        [Fact]
        public void SaveFileKeepsEveryList()
        {
            // Year 2 is used so that mMissionYear comes back as a value a new game would not have
            // by default.
            ShipItem lEnt = Game.NewEnterprise(2);
            WorkingValues lWork = Utility.Work;
            // Each value set below differs from the generated complement, so a field dropped on
            // save would show up as a mismatch after loading.
            Game.SetCrew(lEnt, Game.Crew(Race.HUMAN, Level.ORDINARY, 300), Game.Crew(Race.VULCAN, Level.UNCONSCIOUS, 2));
            lEnt.GetPersonnel(PersonnelItem.PersType.SCIENCE).MiraclePoints = 77;
            EquipmentItem lWarp = lEnt.EquipmentValue.GetEquipType(EType.WARP_DRIVE);
            lWarp.EquipLevelValue = EquipmentItem.EquipLevelType.WEAK;
            lWarp.TicksToRepair = 7;
            lWarp.MiracleUsed = true;
            lWork.LogEntries.AddEntry("Year 1", "Blue");
            lWork.LogEntries.AddEntry("42 planets explored", "Black");
            lWork.Victory.Items.Add(new VictoryConditionItem("Cure Quad 2,3; Sec 5,5", Tri.FAIL, true, "rescueplanet",
                Utility.Side.WHITE, 200, "Click", 34260, EventItem.SpecEvent.PLAGUE));
            lWork.Events.AddItem(new EventItem(EventItem.EType.REMOVE_OBJECTIVE, Utility.Side.WHITE, true, 34260, "rescueplanet", "Died",
                33, new LocShipItem(new ShipItem(), 2, 3, 5, 5), "Cure", "rescue1", EventItem.SpecEvent.PLAGUE));
            lWork.CrewLost = 4;
            lWork.mCurShieldStrength = 1234;
            // Path.GetTempFileName creates an empty file that WriteFile then overwrites. The file
            // is deleted once its text has been read.
            string lFile = Path.GetTempFileName();

            Assert.True(lWork.WriteFile(lFile));
            WorkingValues lBack = lWork.FromXML(File.ReadAllText(lFile));
            File.Delete(lFile);

            // The loaded Enterprise is found through the loaded mEnterpriseId, so that id and the
            // ship's own id must both survive the round trip.
            ShipItem lShip = lBack.Ships.GetId(lBack.mEnterpriseId);
            Assert.Equal(lEnt.EnergyValue, lShip.EnergyValue);
            PersonnelList lCrew = lShip.PersonnelValue.GetCrew();
            Assert.Equal(300, lCrew.GetRace(Race.HUMAN).QuantityValue);
            Assert.Equal(Level.UNCONSCIOUS, lCrew.GetRace(Race.VULCAN).PersLevelValue);
            Assert.Equal(77, lShip.GetPersonnel(PersonnelItem.PersType.SCIENCE).MiraclePoints);
            EquipmentItem lWarpBack = lShip.EquipmentValue.GetEquipType(EType.WARP_DRIVE);
            // The warp drive's max level was never changed here and reads back as ORDINARY. Its
            // damaged level, repair ticks and miracle flag must return exactly as set.
            Assert.Equal((EquipmentItem.EquipLevelType.WEAK, EquipmentItem.EquipLevelType.ORDINARY, 7, true),
                (lWarpBack.EquipLevelValue, lWarpBack.EquipMaxLevelValue, lWarpBack.TicksToRepair, lWarpBack.MiracleUsed));

            // The log entries must come back in the order they were added, together with their
            // foreground colour.
            Assert.Equal(new[] { "Year 1", "42 planets explored" }, lBack.LogEntries.TheListValue.ConvertAll(x => x.ContentValue));
            Assert.Equal("Blue", lBack.LogEntries[0].ForegroundValue);

            // Only the victory condition's name, state, completion, score, finish stardate and
            // event id are compared. Its other constructor arguments are not checked.
            VictoryConditionItem lItem = Assert.Single(lBack.Victory.Items);
            Assert.Equal(("Cure Quad 2,3; Sec 5,5", Tri.FAIL, true, 200, 34260, EventItem.SpecEvent.PLAGUE),
                (lItem.Name, lItem.IsSuccess, lItem.IsCompleted, lItem.Score, lItem.FinishStardate, lItem.EventId));
            // The event's location comes back through SpyValue, and its quadrant row and column
            // must still be 2 and 3.
            EventItem lEvent = Assert.Single(lBack.Events.TheListValue);
            Assert.Equal((EventItem.EType.REMOVE_OBJECTIVE, true, 34260, "Died", 2, 3),
                (lEvent.ETypeValue, lEvent.CompletedValue, lEvent.TurnValue, lEvent.StringArg2Value, lEvent.SpyValue.QuadRValue, lEvent.SpyValue.QuadCValue));

            // The saved mNextId must equal the value the writing instance holds when the load
            // finishes.
            Assert.Equal((2, 34170, 4, 1234, lWork.mNextId),
                (lBack.mMissionYear, lBack.mStardate, lBack.CrewLost, lBack.mCurShieldStrength, lBack.mNextId));
        }

        /// <summary>
        /// Load Game finds no game in an empty file and refuses one that is not a save; Save Game
        /// reports a file it cannot write. A list, quadrant or galaxy read from an empty file keeps
        /// what it held.
        /// </summary>
        [Fact]
        public void LoadAndSaveFailOnABadFile()
        {
            // The log gets one entry, the quadrant gets Row 3, and the galaxy holds only that
            // quadrant. Each of these is a marker that must survive a failed read.
            Game.NewEnterprise();
            Utility.Work.LogEntries.AddEntry("Year 1", "Blue");
            var lQuad = new Quadrant { Row = 3 };
            var lGalaxy = new Galaxy();
            lGalaxy.Quadrants.Add(new List<Quadrant> { lQuad });
            string lEmpty = Path.GetTempFileName();

            // ReadFile on an empty file returns false for all three types. The asserts after the
            // delete show that each object keeps what it held before.
            Assert.False(Utility.Work.LogEntries.ReadFile(lEmpty));
            Assert.False(lQuad.ReadFile(lEmpty));
            Assert.False(lGalaxy.ReadFile(lEmpty));
            File.Delete(lEmpty);
            Assert.Single(Utility.Work.LogEntries.TheListValue);
            Assert.Equal(3, lQuad.Row);
            Assert.Same(lQuad, Assert.Single(Assert.Single(lGalaxy.Quadrants)));
            // An empty string yields null rather than an exception. Text that is not a save throws
            // a plain Exception whose message is "FromXML".
            Assert.Null(Utility.Work.FromXML(""));
            Assert.Equal("FromXML", Assert.Throws<Exception>(() => Utility.Work.FromXML("not a save file")).Message);
            // The Guid gives a directory name that does not exist, so the write fails and
            // WriteFile returns false instead of throwing.
            Assert.False(Utility.Work.WriteFile(Path.Combine(Path.GetTempPath(), "dorvalix-" + Guid.NewGuid(), "save.xml")));
        }
    }
}
