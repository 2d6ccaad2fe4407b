/*
 * Tests what the Enterprise finds when it explores wrecks and scouts. Treasure.Acquire makes a
 * number of rolls and returns separate crew and equipment lists, an energy total and a found flag.
 * AddFoundPeople and AddFoundEquipment then merge those results into the ship and add one message
 * per find. FixedRoll pins the roll where a band or a branch is under test, and a 300-round loop
 * shows that every kind of find turns up.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Content = DorvaLix.ShipItem.ContentType;
using EType = DorvaLix.EquipmentItem.EquipmentType;
using Level = DorvaLix.PersonnelItem.PersLevelType;
using Race = DorvaLix.PersonnelItem.RaceType;

namespace DorvaLix.Tests
{
    public class TreasureTests
    {
        /// <summary>
        /// SrScanControl.ExploreWreckage on an alien wreck: one device whatever the count; a new
        /// type is added, a stack already at its limit stays there and says so.
        /// </summary>
        [Theory]
        [InlineData(Content.ADWRECK, EType.ADEVICE, 1, ", added to inventory.")]
        [InlineData(Content.PULSEWRECK, EType.PULSE_DISRUPTOR, 10, ", but had no room for it (full).")]
        public void ExploringAnAlienWreckFindsOneDevice(Content aWreck, EType aDevice, int aStock, string aReport)
        {
            // The pulse disruptor stock is set to 10 before the roll, so the PULSEWRECK row meets
            // a stack already at its limit. The ADWRECK row adds a type the ship does not yet
            // hold.
            ShipItem lEnt = Game.NewEnterprise();
            lEnt.EquipmentValue.GetEquipType(EType.PULSE_DISRUPTOR).QuantityValue = 10;
            // Three rolls are requested, yet an alien wreck yields exactly one device and 0
            // energy. The single message shows that it brings no people either.
            Treasure.Acquire(aWreck, 3, out PersonnelList lCrew, out EquipmentList lEquip, out int lEnergy, out bool lFound);
            var lMsgs = new List<string>();
            Treasure.AddFoundPeople(lEnt, lMsgs, lCrew, lEnt.PersonnelValue.GetCrew(), "survivor(s)");
            Treasure.AddFoundEquipment(lEnt, lMsgs, lEquip, lEnt.EquipmentValue);

            Assert.True(lFound);
            Assert.Equal(0, lEnergy);
            Assert.Equal(aStock, lEnt.EquipmentValue.GetEquipType(aDevice).QuantityValue);
            Assert.Equal("Found 1 Basic " + EquipmentItem.ToTypeString(aDevice) + aReport, Assert.Single(lMsgs));
        }

        /// <summary>Each find is energy, crew or equipment in the proportions 50/35/15.</summary>
        [Theory]
        [InlineData(49, Treasure.TreasureType.ENERGY)]
        [InlineData(50, Treasure.TreasureType.CREW)]
        [InlineData(84, Treasure.TreasureType.CREW)]
        [InlineData(85, Treasure.TreasureType.EQUIPMENT)]
        public void FindsFollowTheTreasureOdds(int aRoll, Treasure.TreasureType aExpected)
        {
            // The rows fix the band edges: a roll of 49 or less finds energy, 50 through 84 finds
            // crew, and 85 or more finds equipment.
            Utility.rnd = new FixedRoll(aRoll);
            Assert.Equal(aExpected, Treasure.SelectTreasureType(Content.WRECK));
        }

        [Fact]
        public void EachRollFindsEnergyCrewOrEquipment()
        {
            // A year 3 game sets the starting level for any crew found.
            Game.NewEnterprise(3);
            int lSeen = 0;
            for (int i = 0; i < 300; i++)
            {
                Treasure.Acquire(Content.ENTWRECK, 3, out PersonnelList lCrew, out EquipmentList lEquip, out int lEnergy, out bool lFound);
                // Any roll that produces no crew or equipment entry is an energy roll, and each
                // energy roll adds 100 to 599 energy. The found flag is true only when at least
                // one roll gave crew or equipment, so a find of energy alone reports false.
                int lEnergyRolls = 3 - lCrew.GetCount() - lEquip.GetCount();
                Assert.InRange(lEnergy, 100 * lEnergyRolls, 599 * lEnergyRolls);
                Assert.Equal(lEnergyRolls < 3, lFound);
                Assert.All(lEquip.TheListValue, x => Assert.Equal(EType.TORPEDOES, x.EquipTypeValue));
                foreach (PersonnelItem lPi in lCrew)
                {
                    Assert.Equal(PersonnelItem.PersType.CREW, lPi.PersValue);
                    // A human find brings 1 to 3 people, while any other race brings exactly 1.
                    Assert.InRange(lPi.QuantityValue, 1, lPi.RaceValue == Race.HUMAN ? 3 : 1);
                    // Year 3: Ordinary, raised at most two levels.
                    Assert.InRange(lPi.PersLevelValue, Level.ORDINARY, Level.SUPERB);
                }
                // The bits mark which kinds of find have appeared so far: 1 for energy, 2 for crew
                // and 4 for equipment. A final value of 7 means all three kinds turned up during
                // the 300 rounds.
                lSeen |= (lEnergyRolls > 0 ? 1 : 0) | (lCrew.GetCount() > 0 ? 2 : 0) | (lEquip.GetCount() > 0 ? 4 : 0);
            }
            Assert.Equal(7, lSeen);

            // With zero rolls nothing is found, and the found flag is false.
            Treasure.Acquire(Content.ENTWRECK, 0, out PersonnelList lNone, out EquipmentList lNoEquip, out int lNoEnergy, out bool lNothing);
            Assert.False(lNothing);
            Assert.Equal(0, lNone.GetCount() + lNoEquip.GetCount() + lNoEnergy);

            // The equipment of any other wreck is a disruptor.
            Utility.rnd = new FixedRoll();
            // The highest face lands in the equipment band, so a plain wreck's single roll gives
            // exactly one DISRUPTOR.
            Treasure.Acquire(Content.WRECK, 1, out _, out EquipmentList lWreckEquip, out _, out _);
            Assert.Equal(EType.DISRUPTOR, Assert.Single(lWreckEquip.TheListValue).EquipTypeValue);
        }

        /// <summary>
        /// SrScanControl.ExploreScout: the survivors join the crew; two of them are neither human nor
        /// Klingon, whatever the roll.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(99)]
        public void ScoutSurvivorsJoinTheCrew(int aRoll)
        {
            // The crew is reset to 100 ORDINARY humans, so with the 6 officers there are 106
            // aboard before the survivors join.
            ShipItem lEnt = Game.NewEnterprise();
            Game.SetCrew(lEnt, Game.Crew(Race.HUMAN, Level.ORDINARY, 100));
            Utility.rnd = new FixedRoll(aRoll);
            // Whether the roll is 0 or 99, the scout yields 7 entries. The first two are of races
            // other than Human or Klingon, and the other five are human.
            PersonnelList lFrom = Treasure.GetScoutPersonnel();
            Assert.Equal(7, lFrom.GetCount());
            Assert.All(lFrom.TheListValue.Take(2), x => Assert.DoesNotContain(x.RaceValue, new[] { Race.HUMAN, Race.KLINGON }));
            Assert.All(lFrom.TheListValue.Skip(2), x => Assert.Equal(Race.HUMAN, x.RaceValue));
            int lFound = lFrom.TheListValue.Sum(x => x.QuantityValue);
            lFrom.ReshuffleCrew();

            Treasure.AddFoundPeople(lEnt, new List<string>(), lFrom, lEnt.PersonnelValue.GetCrew(), "survivor(s)");

            // Every survivor joins the ship, and CrewGained counts exactly the number found,
            // starting from the fresh Work.
            Assert.Equal(106 + lFound, lEnt.PersonnelValue.GetTotalCrew());
            Assert.Equal(lFound, Utility.Work.CrewGained);
        }

        [Fact]
        public void FoundCrewIsSentAwayOnceTheShipIsFull()
        {
            // The crew is reset to 433 ORDINARY humans, giving 439 aboard together with the 6
            // officers.
            ShipItem lEnt = Game.NewEnterprise();
            // 6 officers and 433 crew: 439 aboard.
            PersonnelList lCrew = Game.SetCrew(lEnt, Game.Crew(Race.HUMAN, Level.ORDINARY, 433));
            var lFound = new PersonnelList();
            lFound.AddItem(Game.Crew(Race.HUMAN, Level.ORDINARY, 3));
            lFound.AddItem(Game.Crew(Race.VULCAN, Level.VETERAN, 1));
            var lMsgs = new List<string>();

            // The three humans join as a whole group, bringing the ship to 442 aboard. The Vulcan
            // is then turned away with a "full" message, and an empty string separates the two
            // messages.
            Treasure.AddFoundPeople(lEnt, lMsgs, lFound, lCrew, "applicant");

            Assert.Equal(new[] { "Found 3 Ordinary Human applicant, who joined your crew.", "",
                "Found 1 applicant, but you had to send them on their way (full)." }, lMsgs);
            // The humans merge into the existing Human ORDINARY group, which grows to 436. No
            // group is added for the Vulcan.
            Assert.Equal(436, Assert.Single(lCrew.TheListValue).QuantityValue);
        }
    }
}
