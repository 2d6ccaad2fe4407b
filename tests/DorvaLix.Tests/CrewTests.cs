/*
 * Tests how the Enterprise's officers and crew take hits, casualties and promotions. Each test
 * starts from Game.NewEnterprise, which replaces the shared Utility.Work and Utility.rnd. Where
 * one roll decides the outcome, Utility.rnd becomes a FixedRoll showing face 0 or its highest
 * face. Random choices are checked by drawing 20 or 50 times and asserting that every result falls
 * in the allowed set.
 */
using System.Collections.Generic;
using Xunit;
using Level = DorvaLix.PersonnelItem.PersLevelType;
using PType = DorvaLix.PersonnelItem.PersType;
using Race = DorvaLix.PersonnelItem.RaceType;

namespace DorvaLix.Tests
{
    public class CrewTests
    {
        [Fact]
        public void HitsHurtOnlyOfficersAtOrdinaryOrAbove()
        {
            // The CREW entry is made LEGENDARY, the captain UNCONSCIOUS and every other officer
            // WEAK, so no officer is ORDINARY or above. The null result also shows that a
            // high-level CREW entry is never chosen as a hit leader.
            ShipItem lEnt = Game.NewEnterprise();
            foreach (PersonnelItem lPi in lEnt.PersonnelValue)
            {
                lPi.PersLevelValue = lPi.PersValue == PType.CREW ? Level.LEGENDARY
                    : lPi.PersValue == PType.CAPTAIN ? Level.UNCONSCIOUS : Level.WEAK;
            }
            Assert.Null(lEnt.GetRandomHitLeader());

            // Once the doctor is the only officer at ORDINARY or above, every one of the 20 draws
            // must return that same object.
            PersonnelItem lDoctor = lEnt.GetPersonnel(PType.DOCTOR);
            lDoctor.PersLevelValue = Level.ORDINARY;
            for (int i = 0; i < 20; i++)
            {
                Assert.Same(lDoctor, lEnt.GetRandomHitLeader());
            }

            // A hurt leader drops one level, two on a high roll.
            lDoctor.PersLevelValue = Level.LEGENDARY;
            // With face 0 the doctor drops one level, from LEGENDARY to SUPERB. With the highest
            // face the drop is two levels, from SUPERB past VETERAN to ORDINARY.
            Utility.rnd = new FixedRoll(0);
            lEnt.HurtLeader(lDoctor, out string lMsg);
            Assert.Equal("Doctor McCoy hurt, now Superb", lMsg);
            Utility.rnd = new FixedRoll();
            lEnt.HurtLeader(lDoctor, out lMsg);
            Assert.Equal("Doctor McCoy hurt, now Ordinary", lMsg);
            Assert.Equal(Level.ORDINARY, lDoctor.PersLevelValue);
        }

        [Fact]
        public void CasualtiesFallOnTheCrewOnly()
        {
            ShipItem lEnt = Game.NewEnterprise();
            // SetCrew leaves a single group of 5 ORDINARY Vulcans. The returned list is the ship's
            // own crew list, so the asserts below see each change.
            PersonnelList lCrew = Game.SetCrew(lEnt, Game.Crew(Race.VULCAN, Level.ORDINARY, 5));

            // A hit of 50 or less only injures, even on the roll that kills in a heavy attack.
            Utility.rnd = new FixedRoll();
            lEnt.InflictCasualties(1, true, out string lMsg);
            Assert.Equal("1 injured from attack", lMsg);
            // The injured member moves out of the ORDINARY group into an UNCONSCIOUS group, giving
            // 4 + 1. No one dies, so CrewLost stays 0.
            Assert.Equal(4, lCrew.GetLevel(Level.ORDINARY).QuantityValue);
            Assert.Equal(1, lCrew.GetLevel(Level.UNCONSCIOUS).QuantityValue);
            Assert.Equal(0, Utility.Work.CrewLost);

            // A heavy attack larger than the crew kills all of it, each death counted once.
            lEnt.InflictCasualties(200, false, out lMsg);
            // All 5 die, and CrewLost counts each of them exactly once. GetTotalCrew then returns
            // 6, so it also counts the officers, who take no casualties.
            Assert.StartsWith("5 dead", lMsg);
            Assert.Equal(0, lCrew.GetCount());
            Assert.Equal(5, Utility.Work.CrewLost);
            Assert.Equal(6, lEnt.PersonnelValue.GetTotalCrew());
        }

        [Fact]
        public void OnlyPromotableOfficersArePromoted()
        {
            // Every officer is LEGENDARY except the unconscious captain, so no officer qualifies
            // and the draw returns ERROR. Promote refuses the doctor with a message rather than
            // raising his level.
            PersonnelList lPers = Game.NewEnterprise().PersonnelValue;
            foreach (PersonnelItem lPi in lPers)
            {
                lPi.PersLevelValue = Level.LEGENDARY;
            }
            lPers.GetPersType(PType.CAPTAIN).PersLevelValue = Level.UNCONSCIOUS;
            Assert.Equal(PType.ERROR, lPers.GetRandomPromotableCandidate());
            Assert.Equal("Legendary Doctor McCoy is unpromotable.", lPers.Promote(PType.DOCTOR));

            // With WEAPONS and ENGINEER at VETERAN, 50 draws must include WEAPONS at least once.
            // They may return ERROR, but never a LEGENDARY officer.
            lPers.GetPersType(PType.CAPTAIN).PersLevelValue = Level.LEGENDARY;
            lPers.GetPersType(PType.WEAPONS).PersLevelValue = Level.VETERAN;
            lPers.GetPersType(PType.ENGINEER).PersLevelValue = Level.VETERAN;
            var lPicked = new HashSet<PType>();
            for (int i = 0; i < 50; i++)
            {
                lPicked.Add(lPers.GetRandomPromotableCandidate());
            }
            Assert.Contains(PType.WEAPONS, lPicked);
            Assert.Subset(new HashSet<PType> { PType.WEAPONS, PType.ENGINEER, PType.ERROR }, lPicked);
            // The least promoted officer; the first in rank order on a tie.
            Assert.Equal(PType.WEAPONS, lPers.GetLeastPromotableCandidate());

            // The promotion raises WEAPONS from VETERAN to SUPERB, and it raises PersLevelMaxValue
            // along with the level.
            Assert.Equal("Veteran Weaponeer Checkov promoted to Superb", lPers.Promote(PType.WEAPONS));
            Assert.Equal(Level.SUPERB, lPers.GetPersType(PType.WEAPONS).PersLevelMaxValue);
        }
    }
}
