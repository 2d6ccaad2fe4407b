/*
 * Holds a record of one hit (source and target sector, damage, hit type, equipment type) and a
 * static helper that turns a looted sector into energy, equipment and rescued crew. Treasure fills
 * a weighted table once, and Acquire draws from it via SelectTreasureType as many times as
 * GetCountBySectorType suggests for that sector, except for two wreck kinds that yield one fixed
 * device. AddFoundPeople and AddFoundEquipment then merge the haul into the ship's lists and write
 * player messages. New items take ids from Utility.Work.GetNextId, and every rescued group is
 * added to Utility.Work.CrewGained when it is created.
 */
namespace DorvaLix
{
    /// <summary>
    /// Carries one hit with its damage and type tags; every property stays settable after
    /// construction.
    /// </summary>
    public class SourceTarget
    {
        public Sector From { get; set; }
        public Sector To { get; set; }
        public int Damage { get; set; }
        public Utility.HitType HType { get; set; }
        public EquipmentItem.EquipmentType EType { get; set; }

        public SourceTarget(Sector aFrom, Sector aTo, Utility.HitType aHType,
            int aDamage, EquipmentItem.EquipmentType aEType)
        {
            From = aFrom;
            To = aTo;
            HType = aHType;
            Damage = aDamage;
            EType = aEType;
        }

        public override string ToString()
        {
            // Missing sectors print as "null" instead of throwing, so a half-filled record can
            // still be logged.
            return "From=[" + (From?.ToShortString() ?? "null") + "]"
                + ", To=[" + (To?.ToShortString() ?? "null") + "]"
                + ", Damage=" + Damage
                + ", HType=" + HType
                + ", EType=" + EType;
        }

    }

    public static class Treasure
    {
        /// <summary>
        /// Weighted loot table filled by the static constructor; SelectTreasureType walks it in
        /// list order, so the order decides which type owns which range of the draw.
        /// </summary>
        private static System.Collections.Generic.List<TreasureEntry> mTreasures;

        public enum TreasureType
        {
            ENERGY,
            CREW,
            EQUIPMENT
        }

        /// <summary>
        /// Runs once before any member of Treasure is used, so mTreasures is never null when
        /// SelectTreasureType or Acquire reads it.
        /// </summary>
        static Treasure()
        {
            BuildTreasureList(ShipItem.ContentType.WRECK);
        }

        /// <summary>
        /// Replaces the whole list on each call; the three weights sum to 100, so each Roll reads
        /// as a percent chance.
        /// </summary>
        private static void BuildTreasureList(ShipItem.ContentType aConType)
        {
            mTreasures = new System.Collections.Generic.List<TreasureEntry>()
            {
                new TreasureEntry(50, TreasureType.ENERGY),
                new TreasureEntry(35, TreasureType.CREW),
                new TreasureEntry(15, TreasureType.EQUIPMENT)
            };
        }

        /// <summary>
        /// Weighted draw: each entry's chance is its Roll divided by the sum of all Rolls.
        /// </summary>
        public static TreasureType SelectTreasureType(ShipItem.ContentType aConType)
        {
            int tot = 0;

            foreach (var tt in mTreasures)
            {
                tot += tt.Roll;
            }

            // Draws r in 0..tot-1, so with 50/35/15 (tot 100) the loop below picks ENERGY for r
            // 0..49, CREW for 50..84 and EQUIPMENT for 85..99.
            int r = Utility.rnd.Next(tot);

            foreach (var tt in mTreasures)
            {
                // Subtracts each weight in turn, and the first entry that takes r below zero wins;
                // r=60 gives 60-50=10, then 10-35=-25, so CREW.
                r -= tt.Roll;

                if (r < 0)
                {
                    return tt.TType;
                }
            }

            // Reached only when no entry brought r below zero, which the loop above rules out
            // while tot is positive.
            return mTreasures[mTreasures.Count - 1].TType;
        }

        /// <summary>
        /// Pairs a relative weight with the loot type it stands for.
        /// </summary>
        public class TreasureEntry
        {
            public int Roll { get; set; }

            public TreasureType TType
            {
                get;
                set;
            }

            public TreasureEntry(int aRoll, TreasureType aType)
            {
                Roll = aRoll;
                TType = aType;
            }

            public override string ToString()
            {
                return "Roll=" + Roll + ", TType=" + TType;
            }
        }

        /// <summary>
        /// Every out value is set first, so each path returns defined results; treasureCnt of zero
        /// or less leaves everything empty and isFound false.
        /// </summary>
        public static void Acquire(ShipItem.ContentType aConType, int treasureCnt,
            out PersonnelList foundPeople, out EquipmentList foundEquip,
            out int energyFound, out bool isFound)
        {
            energyFound = 0;
            foundPeople = new PersonnelList();
            foundEquip = new EquipmentList();
            isFound = false;

            // These two wreck kinds ignore treasureCnt and the weighted table and always yield one
            // specific device.
            if (aConType == ShipItem.ContentType.ADWRECK)
            {
                EquipmentItem newEquip = new EquipmentItem(
                    Utility.Work.GetNextId(),
                    EquipmentItem.EquipmentType.ADEVICE,
                    EquipmentItem.EquipLevelType.ORDINARY,
                    EquipmentItem.EquipLevelType.ORDINARY,
                    EquipmentItem.ToTypeString(EquipmentItem.EquipmentType.ADEVICE),
                    1, 0, 99);

                foundEquip.AddItem(newEquip);
                isFound = true;
            }
            else if (aConType == ShipItem.ContentType.PULSEWRECK)
            {
                EquipmentItem newEquip = new EquipmentItem(
                    Utility.Work.GetNextId(),
                    EquipmentItem.EquipmentType.PULSE_DISRUPTOR,
                    EquipmentItem.EquipLevelType.ORDINARY,
                    EquipmentItem.EquipLevelType.ORDINARY,
                    EquipmentItem.ToTypeString(EquipmentItem.EquipmentType.PULSE_DISRUPTOR),
                    1, 0, 99);

                foundEquip.AddItem(newEquip);
                isFound = true;
            }
            else
            {
                // One weighted draw per treasure; energy only adds to energyFound and does not set
                // isFound, so a haul of pure energy reports isFound as false.
                for (int i = 0; i < treasureCnt; i++)
                {
                    var tt = SelectTreasureType(aConType);

                    switch (tt)
                    {
                        case TreasureType.ENERGY:
                            // Next(500) gives 0..499, so each energy draw adds 100..599.
                            energyFound += Utility.rnd.Next(500) + 100;
                            break;

                        case TreasureType.EQUIPMENT:
                            EquipmentItem newEquip = GetFoundEquipment(aConType);
                            foundEquip.AddItem(newEquip);
                            isFound = true;
                            break;

                        // CREW is the only other type, so it lands here.
                        default:
                            // UNDECIDED lets the race roll reach every race, Klingon and human
                            // included.
                            var rescuedPers = GetRescuedPersonnel(Utility.TriState.UNDECIDED);
                            foundPeople.AddItem(rescuedPers);
                            isFound = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// ENTWRECK yields torpedoes and every other type yields disruptors; the id falls back to
        /// -1 when Utility.Work is null.
        /// </summary>
        private static EquipmentItem GetFoundEquipment(ShipItem.ContentType aConType)
        {
            int r = Utility.rnd.Next(100);

            EquipmentItem eq;

            if (aConType == ShipItem.ContentType.ENTWRECK)
            {
                eq = new EquipmentItem(Utility.Work?.GetNextId() ?? -1,
                    EquipmentItem.EquipmentType.TORPEDOES,
                    EquipmentItem.EquipLevelType.ORDINARY,
                    EquipmentItem.EquipLevelType.ORDINARY,
                    EquipmentItem.ToTypeString(EquipmentItem.EquipmentType.TORPEDOES),
                    1, 0, 6);
            }
            else
            {
                eq = new EquipmentItem(Utility.Work?.GetNextId() ?? -1,
                    EquipmentItem.EquipmentType.DISRUPTOR,
                    EquipmentItem.EquipLevelType.ORDINARY,
                    EquipmentItem.EquipLevelType.ORDINARY,
                    EquipmentItem.ToTypeString(EquipmentItem.EquipmentType.DISRUPTOR),
                    1, 0, 10);
            }

            return eq;
        }

        /// <summary>
        /// Builds a fixed party of seven groups: two SUCCESS rolls, which never give human or
        /// Klingon, and five FAIL rolls, which are always human; each call also adds to CrewGained.
        /// </summary>
        public static PersonnelList GetScoutPersonnel()
        {
            PersonnelList retval = new PersonnelList();

            retval.AddItem(GetRescuedPersonnel(Utility.TriState.SUCCESS));
            retval.AddItem(GetRescuedPersonnel(Utility.TriState.SUCCESS));

            retval.AddItem(GetRescuedPersonnel(Utility.TriState.FAIL));
            retval.AddItem(GetRescuedPersonnel(Utility.TriState.FAIL));
            retval.AddItem(GetRescuedPersonnel(Utility.TriState.FAIL));
            retval.AddItem(GetRescuedPersonnel(Utility.TriState.FAIL));
            retval.AddItem(GetRescuedPersonnel(Utility.TriState.FAIL));

            return retval;
        }

        /// <summary>
        /// Race by r in 0..99 unless FAIL forces HUMAN: 0..13 Klingon (Vulcan under SUCCESS),
        /// 14..28 Vulcan, 29..42 Denebian, 43..66 Andorian, 67..99 human (Denebian under SUCCESS).
        /// </summary>
        private static PersonnelItem GetRescuedPersonnel(
            Utility.TriState aNotHumanOrKlingon)
        {
            int r = Utility.rnd.Next(100);
            PersonnelItem.RaceType rt;

            if (aNotHumanOrKlingon == Utility.TriState.FAIL)
            {
                rt = PersonnelItem.RaceType.HUMAN;
            }
            else if (r < 14)
            {
                if (aNotHumanOrKlingon == Utility.TriState.SUCCESS)
                {
                    rt = PersonnelItem.RaceType.VULCAN;
                }
                else
                {
                    rt = PersonnelItem.RaceType.KLINGON;
                }
            }
            else if (r < 29)
            {
                rt = PersonnelItem.RaceType.VULCAN;
            }
            else if (r < 43)
            {
                rt = PersonnelItem.RaceType.DENEBIAN;
            }
            else if (r < 67)
            {
                rt = PersonnelItem.RaceType.ANDORIAN;
            }
            else
            {
                if (aNotHumanOrKlingon == Utility.TriState.SUCCESS)
                {
                    rt = PersonnelItem.RaceType.DENEBIAN;
                }
                else
                {
                    rt = PersonnelItem.RaceType.HUMAN;
                }
            }

            // Humans come in groups of 1 to 3, other races singly.
            int cnt = (rt== PersonnelItem.RaceType.HUMAN ? Utility.rnd.Next(3) + 1 : 1);

            var lt = PersonnelItem.PersLevelType.ORDINARY;

            // Fresh draw for the level roll, independent of the race roll.
            r = Utility.rnd.Next(100);

            int v = 0;
            PersonnelItem.PersLevelType plt = PersonnelItem.PersLevelType.ORDINARY;

            // Mission year sets the base level plt and a bonus v; years outside 2..5 fall to
            // ORDINARY with no bonus.
            switch (Utility.Work.mMissionYear)
            {
                case 5: plt = PersonnelItem.PersLevelType.VETERAN; v = 10; break;
                case 4: plt = PersonnelItem.PersLevelType.VETERAN; v = 0; break;
                case 3: plt = PersonnelItem.PersLevelType.ORDINARY; v = 20; break;
                case 2: plt = PersonnelItem.PersLevelType.ORDINARY; v = 10; break;
                default:
                    plt = PersonnelItem.PersLevelType.ORDINARY; v = 0;
                    break;
            }

            // Humans get a further +20, so they rise in level more often.
            if (rt == PersonnelItem.RaceType.HUMAN) v = v + 20;

            // Level goes up two steps above plt when r+v passes 100 and one step past 70; in year
            // 3 a human has v=40, so r=65 gives 105 and plt+2, while with v=0 r tops out at 99, so
            // only +1 is reachable, for r 71..99.
            if (r + v > 100)
            {
                lt = plt + 2;
            }
            else if (r + v > 70)
            {
                lt = plt + 1;
            }

            PersonnelItem pi = new PersonnelItem(Utility.Work?.GetNextId() ?? -1,
                PersonnelItem.PersType.CREW, lt, lt,
                rt, 0, 0, new PersonnelList());

            pi.QuantityValue = cnt;

            // Counted at creation, before AddFoundPeople decides whether the group joins or is
            // turned away.
            Utility.Work.CrewGained += cnt;

            return pi;
        }

        /// <summary>
        /// Number of treasure draws for a sector's content; types not listed give 0, which makes
        /// Acquire find nothing.
        /// </summary>
        public static int GetCountBySectorType(Sector gs)
        {
            ShipItem.ContentType ct = gs.GetContentType();
            int cnt = 0;

            switch (ct)
            {
                case ShipItem.ContentType.ENTWRECK: cnt = 3; break;
                case ShipItem.ContentType.CMDWRECK: cnt = 3; break;
                case ShipItem.ContentType.WRECK: cnt = 2; break;
                case ShipItem.ContentType.FRGWRECK: cnt = 1; break;

                case ShipItem.ContentType.COLONY1: cnt = 2; break;
                case ShipItem.ContentType.PLANET1: cnt = 1; break;

                case ShipItem.ContentType.ADWRECK: cnt = 1; break;
                case ShipItem.ContentType.PULSEWRECK: cnt = 1; break;

                default: cnt = 0; break;
            }

            return cnt;
        }

        /// <summary>
        /// Each found group either joins subPl or is turned away, with one message per group.
        /// </summary>
        public static void AddFoundPeople(ShipItem enterprise,
            System.Collections.Generic.List<string> messages,
            PersonnelList foundPeople, PersonnelList subPl, string aTerm)
        {
            foreach (PersonnelItem pp in foundPeople)
            {
                // A blank line separates this entry from any earlier message already in the list.
                if (messages.Count > 0)
                {
                    messages.Add("");
                }

                // The check reads the ship's total before adding and does not count the incoming
                // group, so a group accepted just under 440 can take the total past it.
                if (enterprise.PersonnelValue.GetTotalCrew() > 440)
                {
                    messages.Add("Found " + pp.QuantityValue + " " + aTerm
                        + ", but you had to send them on their way (full).");
                }
                else
                {
                    messages.Add("Found " + pp.QuantityValue + " " + pp.RaceLevelName() + " " + aTerm
                        + ", who joined your crew.");

                    // Merges into subPl by whatever matching AddOrIncrementPersonnel applies,
                    // rather than always appending.
                    subPl.AddOrIncrementPersonnel(pp);
                }
            }
        }

        /// <summary>
        /// Merges found items into aCurrent by equipment type, capping an existing stack at its
        /// MaxAllowedValue.
        /// </summary>
        public static void AddFoundEquipment(ShipItem enterprise,
            System.Collections.Generic.List<string> messages,
            EquipmentList foundEquipment, EquipmentList aCurrent)
        {
            foreach (EquipmentItem ee in foundEquipment)
            {
                if (messages.Count > 0)
                {
                    messages.Add("");
                }

                var found = aCurrent.GetEquipType(ee.EquipTypeValue);
                int fqty = ee.QuantityValue;

                if (found != null)
                {
                    // Clamps to the room left; holding 8 of a max of 10 and finding 5 gives fqty=2
                    // and a full stack of 10.
                    if (fqty + found.QuantityValue > found.MaxAllowedValue)
                    {
                        fqty = found.MaxAllowedValue - found.QuantityValue;
                    }

                    // A full or overfull stack makes fqty zero or negative, and the stack is left
                    // unchanged.
                    if (fqty > 0) found.QuantityValue += fqty;
                }
                else
                {
                    // With no stack of that type yet, the found item itself joins the list
                    // uncapped, and fqty keeps its full quantity for the message.
                    aCurrent.AddItem(ee);
                }

                // Reports the amount actually added; a stack already full takes none.
                if (fqty > 0)
                    messages.Add("Found " + fqty + " " + ee.LevelName() + ", added to inventory.");
                else
                    messages.Add("Found " + ee.QuantityValue + " " + ee.LevelName() + ", but had no room for it (full).");
            }
        }
    }
}
