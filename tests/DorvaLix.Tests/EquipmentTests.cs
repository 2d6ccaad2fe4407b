/*
 * Tests the equipment level ladder, the top warp each warp-drive level allows, and how hits damage
 * equipment. It also covers improving equipment and the modifiers that officers, crew, equipment
 * and an enemy ship add to a ship activity. Each test builds a fresh Enterprise through
 * Game.NewEnterprise and changes levels directly before calling the rule.
 */
using System.Collections.Generic;
using Xunit;
using EType = DorvaLix.EquipmentItem.EquipmentType;
using Level = DorvaLix.EquipmentItem.EquipLevelType;
using PLevel = DorvaLix.PersonnelItem.PersLevelType;
using Race = DorvaLix.PersonnelItem.RaceType;

namespace DorvaLix.Tests
{
    public class EquipmentTests
    {
        /// <summary>
        /// Each row gives a level, its lower level, its next level and its top warp. The lower
        /// level skips WEAK, so ORDINARY drops straight to INOPERATIVE. WEAK has neither a lower
        /// nor a next level and gives ERROR both ways. INOPERATIVE cannot drop further and climbs
        /// to ORDINARY. Top warp falls from 8 at LEGENDARY to 4 at WEAK and is 0 when inoperative.
        /// </summary>
        [Theory]
        [InlineData(Level.LEGENDARY, Level.SUPERB, Level.ERROR, 8)]
        [InlineData(Level.SUPERB, Level.VETERAN, Level.LEGENDARY, 7)]
        [InlineData(Level.VETERAN, Level.ORDINARY, Level.SUPERB, 6)]
        [InlineData(Level.ORDINARY, Level.INOPERATIVE, Level.VETERAN, 5)]
        [InlineData(Level.WEAK, Level.ERROR, Level.ERROR, 4)]
        [InlineData(Level.INOPERATIVE, Level.INOPERATIVE, Level.ORDINARY, 0)]
        public void LevelsStepOverWeakAndSetTheMaxWarp(Level aLevel, Level aLower, Level aNext, int aWarp)
        {
            var lItem = new EquipmentItem(1, EType.WARP_DRIVE, aLevel, Level.LEGENDARY);
            Assert.Equal(aLower, lItem.GetLowerLevel());
            Assert.Equal(aNext, lItem.GetNextLevel());
            Assert.Equal(aWarp, EquipmentItem.GetMaxWarp(lItem));
            if (aLevel == Level.INOPERATIVE)
            {
                // No warp drive at all gives warp 0 as well.
                Assert.Equal(0, EquipmentItem.GetMaxWarp(null));
            }
        }

        [Fact]
        public void HitsDamageOnlyEquipmentAtOrdinaryOrAbove()
        {
            // Phasers are set INOPERATIVE and everything else WEAK, so no item is ORDINARY or
            // above and GetRandomHitEquipment finds nothing.
            ShipItem lEnt = Game.NewEnterprise();
            foreach (EquipmentItem lItem in lEnt.EquipmentValue)
            {
                lItem.EquipLevelValue = lItem.EquipTypeValue == EType.PHASERS ? Level.INOPERATIVE : Level.WEAK;
            }
            Assert.Null(lEnt.GetRandomHitEquipment());

            EquipmentItem lWarp = lEnt.EquipmentValue.GetEquipType(EType.WARP_DRIVE);
            // The warp drive gets a nonzero repair time and a used miracle so that the hit below
            // can be seen adding to the time and clearing the flag.
            lWarp.EquipLevelValue = Level.VETERAN;
            lWarp.TicksToRepair = 4;
            lWarp.MiracleUsed = true;
            for (int i = 0; i < 20; i++)
            {
                Assert.Same(lWarp, lEnt.GetRandomHitEquipment());
            }

            // With an unfixed roll the warp drive still drops exactly one level, from VETERAN to
            // ORDINARY, which the message names "Basic". The hit adds 3 to 12 ticks to the
            // existing 4 and clears MiracleUsed.
            lEnt.HurtEquipment(lWarp, out string lMsg);
            Assert.Equal("Warp Drive damaged, now Basic", lMsg);
            Assert.Equal(Level.ORDINARY, lWarp.EquipLevelValue);
            Assert.InRange(lWarp.TicksToRepair, 4 + 3, 4 + 12);
            Assert.False(lWarp.MiracleUsed);
        }

        [Fact]
        public void OnlyImprovableEquipmentIsPromoted()
        {
            // With every item LEGENDARY nothing can be improved, so the draw returns ERROR and
            // Promote answers with a refusal message.
            EquipmentList lList = Game.NewEnterprise().EquipmentValue;
            foreach (EquipmentItem lItem in lList)
            {
                lItem.EquipLevelValue = Level.LEGENDARY;
            }
            Assert.Equal(EType.ERROR, lList.GetRandomPromotableCandidate());
            Assert.EndsWith(" is unimprovable.", lList.Promote(EType.WARP_DRIVE));

            // Only the phasers are below LEGENDARY, so 50 draws may give PHASERS or ERROR and must
            // give PHASERS at least once.
            lList.GetEquipType(EType.PHASERS).EquipLevelValue = Level.VETERAN;
            var lPicked = new HashSet<EType>();
            for (int i = 0; i < 50; i++)
            {
                lPicked.Add(lList.GetRandomPromotableCandidate());
            }
            Assert.Contains(EType.PHASERS, lPicked);
            Assert.Subset(new HashSet<EType> { EType.PHASERS, EType.ERROR }, lPicked);

            // Improving raises the phasers from VETERAN ("Intermediate") to SUPERB ("Advanced")
            // and lifts EquipMaxLevelValue to match.
            Assert.Equal("Intermediate Phaser Bank improved to Advanced", lList.Promote(EType.PHASERS));
            Assert.Equal(Level.SUPERB, lList.GetEquipType(EType.PHASERS).EquipMaxLevelValue);
        }

        /// <summary>Warp cost and weapon damage scale with the activity's modifier.</summary>
        [Fact]
        public void ActivityModifiersAddOfficersCrewAndTargetDodge()
        {
            // The default complement adds 5 * 0.10 / 3 ≈ 0.1667 to the base of 1, so WARP_MOVE
            // gives about 1.1667. The asserts compare to 6 decimal places.
            ShipItem lEnt = Game.NewEnterprise();
            double lCrew = 5 * 0.10 / 3;
            Assert.Equal(1 + lCrew, Utility.Work.GetShipActivityModifier(lEnt, null, Utility.ShipActivity.WARP_MOVE), 6);

            // A LEGENDARY navigator adds 0.4 and a SUPERB warp drive adds 0.2. The crew term stays
            // at lCrew even with 400 ORDINARY humans aboard, and each of the two VETERAN Denebians
            // adds 0.15. The total is about 2.0667.
            lEnt.GetPersonnel(PersonnelItem.PersType.NAVIGATOR).PersLevelValue = PLevel.LEGENDARY;
            lEnt.EquipmentValue.GetEquipType(EType.WARP_DRIVE).EquipLevelValue = Level.SUPERB;
            Game.SetCrew(lEnt, Game.Crew(Race.HUMAN, PLevel.ORDINARY, 400), Game.Crew(Race.DENEBIAN, PLevel.VETERAN, 2));
            Assert.Equal(1 + 0.4 + 0.2 + lCrew + 2 * 0.15, Utility.Work.GetShipActivityModifier(lEnt, null, Utility.ShipActivity.WARP_MOVE), 6);

            // The target is a Klingon ship whose only officer is a LEGENDARY navigator and which
            // has no equipment. The FIRE_PHASERS total works out to 1 + 0.05 + 0.1667 − 0.2 ≈
            // 1.0167.
            var lKlingonCrew = new PersonnelList();
            lKlingonCrew.AddItem(new PersonnelItem(1, PersonnelItem.PersType.NAVIGATOR, PLevel.LEGENDARY, PLevel.LEGENDARY, Race.KLINGON, 0, 0, new PersonnelList()));
            var lKlingon = new ShipItem(2, "Klingon", ShipItem.ContentType.KLINGON, 500, 500, lKlingonCrew, new EquipmentList());
            // Spock (Veteran) boosts phasers by 0.1 / 2; the Klingon navigator dodges 0.4 / 2.
            Assert.Equal(1 + 0.05 + lCrew - 0.2, Utility.Work.GetShipActivityModifier(lEnt, lKlingon, Utility.ShipActivity.FIRE_PHASERS), 6);
        }
    }
}
