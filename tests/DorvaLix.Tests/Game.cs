using System;
using Xunit;

// The rules share the statics Utility.Work and Utility.rnd, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorvaLix.Tests
{
    /// <summary>A die that always shows the same face, or the highest one the roll allows.</summary>
    internal class FixedRoll : Random
    {
        private readonly int mFace;

        public FixedRoll(int aFace = int.MaxValue)
        {
            mFace = aFace;
        }

        public override int Next(int aMax)
        {
            return Math.Min(mFace, aMax - 1);
        }
    }

    internal static class Game
    {
        /// <summary>Fresh game state with the Enterprise as Galaxy.SetupQuadRandom adds it.</summary>
        public static ShipItem NewEnterprise(int aYear = 1)
        {
            Utility.rnd = new Random();
            Utility.Work = new WorkingValues(null);
            Utility.Work.mMissionYear = aYear;
            Utility.Work.mStardate = 34170;
            Utility.Work.Activities.Build();
            int lPower = 4500 + aYear * 500;
            ShipItem lEnt = Utility.Work.Ships.AddNewShip("Enterprise", (int)(lPower * 0.9), lPower,
                PersonnelList.GenerateEnterpriseComplement(), EquipmentList.GenerateEnterpriseComplement(),
                ShipItem.ContentType.ENTERPRISE);
            Utility.Work.mEnterpriseId = lEnt.IdValue;
            return lEnt;
        }

        public static PersonnelItem Crew(PersonnelItem.RaceType aRace, PersonnelItem.PersLevelType aLevel, int aCount)
        {
            return new PersonnelItem(0, PersonnelItem.PersType.CREW, aLevel, aLevel, aRace, "Crew", aCount, 0, aCount, 0, 0, new PersonnelList());
        }

        /// <summary>Replaces the crew groups (the CREW entry's sub-items) of aShip.</summary>
        public static PersonnelList SetCrew(ShipItem aShip, params PersonnelItem[] aGroups)
        {
            PersonnelList lCrew = aShip.PersonnelValue.GetCrew();
            lCrew.Reset();
            foreach (PersonnelItem lGroup in aGroups)
            {
                lCrew.AddItem(lGroup);
            }
            return lCrew;
        }
    }
}
