/*
 * Groups crew by race and tallies each race's headcount at six skill levels, then renders a group
 * as one short line. CreateCrewSummaryList takes the sub-items of every CREW entry and merges each
 * into the summary whose race matches, creating a new one when none does. The list therefore holds
 * one summary per race, in order of first appearance. Each summary keeps its own PersonnelItem per
 * level, built with the copy constructor, and adds quantities into it.
 */
namespace DorvaLix
{
    using System.Collections.Generic;
    using System.Text;

    public class CrewSummary
    {
        /// <summary>
        /// One slot per level, null until that level is seen. All filled slots are expected to
        /// share one race, which GetRace reads from the first filled slot.
        /// </summary>
        private PersonnelItem mLegendary;
        private PersonnelItem mSuperb;
        private PersonnelItem mVeteran;
        private PersonnelItem mOrdinary;
        private PersonnelItem mWeak;
        private PersonnelItem mUnconscious;

        public CrewSummary()
        {
            mLegendary = null;
            mSuperb = null;
            mVeteran = null;
            mOrdinary = null;
            mWeak = null;
            mUnconscious = null;
        }

        /// <summary>
        /// Each non-null argument is stored as a new PersonnelItem built from it, so later quantity
        /// additions go to that new object.
        /// </summary>
        public CrewSummary(PersonnelItem aLegendary, PersonnelItem aSuperb, PersonnelItem aVeteran,
                           PersonnelItem aOrdinary, PersonnelItem aWeak, PersonnelItem aUnconscious)
        {
            mLegendary = aLegendary != null ? new PersonnelItem(aLegendary) : null;
            mSuperb = aSuperb != null ? new PersonnelItem(aSuperb) : null;
            mVeteran = aVeteran != null ? new PersonnelItem(aVeteran) : null;
            mOrdinary = aOrdinary != null ? new PersonnelItem(aOrdinary) : null;
            mWeak = aWeak != null ? new PersonnelItem(aWeak) : null;
            mUnconscious = aUnconscious != null ? new PersonnelItem(aUnconscious) : null;
        }

        /// <summary>
        /// Lists each level with a positive quantity, highest first, as quantity and level joined
        /// by ", ", then appends the race name of the last listed item plus "s". Levels after the
        /// third listed use the compressed level string. Returns "unk" when no level has a positive
        /// quantity.
        /// </summary>
        public string ToCondensedString()
        {
            int numCrewTypes = 0;
            string strLevel;
            StringBuilder sb = new StringBuilder();
            PersonnelItem lastListed = null;
            List<PersonnelItem> items = new List<PersonnelItem>();
            items.Add(mLegendary);
            items.Add(mSuperb);
            items.Add(mVeteran);
            items.Add(mOrdinary);
            items.Add(mWeak);
            items.Add(mUnconscious);
            foreach(PersonnelItem pi in items)
            {
                if (pi != null && pi.QuantityValue > 0)
                {
                    // Example: positive quantities at legendary, veteran, weak and unconscious
                    // give full names for the first three and a compressed name for the fourth.
                    if (numCrewTypes >= 3)
                    {
                        strLevel = PersonnelItem.ToCompressedLevelString(pi.PersLevelValue);
                    }
                    else
                    {
                        strLevel = PersonnelItem.ToLevelString(pi.PersLevelValue);
                    }
                    lastListed = pi;
                    if (sb.Length > 0)
                    {
                        sb.Append(", " + pi.QuantityValue + " " + strLevel);
                    }
                    else
                    {
                        sb.Append(pi.QuantityValue + " " + strLevel);
                    }
                    numCrewTypes++;
                }
            }

            if(lastListed == null)
            {
                return "unk";
            }

            // The race is taken from the last listed item only, which relies on every slot holding
            // the same race.
            sb.Append(" " + lastListed.RaceName() + "s");
            return sb.ToString();
        }

        /// <summary>
        /// Only CREW entries contribute, and only through their SubItems; other personnel types are
        /// skipped. An empty list gives an empty result.
        /// </summary>
        public static List<CrewSummary> CreateCrewSummaryList(PersonnelList aList)
        {
            List<CrewSummary> summary = new List<CrewSummary>();
            foreach (PersonnelItem pi in aList)
            {
                if (pi.PersValue == PersonnelItem.PersType.CREW)
                {
                    // Each sub-item is merged by race, so sub-items of several CREW entries with
                    // the same race and level add up in one slot.
                    foreach(PersonnelItem crewSub in pi.SubItems)
                    {
                        AddOrIncrement(summary, crewSub);
                    }
                }
            }

            return summary;
        }

        /// <summary>
        /// Searches linearly by race, so each merge costs up to the number of races already seen. A
        /// new summary gets the item in the slot for its level. Any level not named in the switch,
        /// UNCONSCIOUS included, goes to the unconscious slot.
        /// </summary>
        private static void AddOrIncrement(List<CrewSummary> summary, PersonnelItem pi)
        {
            foreach (CrewSummary cs in summary)
            {
                if (cs.GetRace() == pi.RaceValue)
                {
                    cs.AddIncrement(pi);
                    return;
                }
            }

            switch (pi.PersLevelValue)
            {
                case PersonnelItem.PersLevelType.LEGENDARY:
                    summary.Add(new CrewSummary(pi, null, null, null, null, null));
                    break;
                case PersonnelItem.PersLevelType.SUPERB:
                    summary.Add(new CrewSummary(null, pi, null, null, null, null));
                    break;
                case PersonnelItem.PersLevelType.VETERAN:
                    summary.Add(new CrewSummary(null, null, pi, null, null, null));
                    break;
                case PersonnelItem.PersLevelType.ORDINARY:
                    summary.Add(new CrewSummary(null, null, null, pi, null, null));
                    break;
                case PersonnelItem.PersLevelType.WEAK:
                    summary.Add(new CrewSummary(null, null, null, null, pi, null));
                    break;
                default:
                    summary.Add(new CrewSummary(null, null, null, null, null, pi));
                    break;
            }
        }

        /// <summary>
        /// Adds the quantity to the matching level, or copies the item into an empty slot. Levels
        /// not listed here are ignored, unlike in AddOrIncrement.
        /// </summary>
        public void AddIncrement(PersonnelItem pi)
        {
            switch (pi.PersLevelValue)
            {
                case PersonnelItem.PersLevelType.LEGENDARY:
                    if (mLegendary != null)
                    {
                        mLegendary.QuantityValue += pi.QuantityValue;
                    }
                    else
                    {
                        mLegendary = new PersonnelItem(pi);
                    }
                    break;
                case PersonnelItem.PersLevelType.SUPERB:
                    if (mSuperb != null)
                    {
                        mSuperb.QuantityValue += pi.QuantityValue;
                    }
                    else
                    {
                        mSuperb = new PersonnelItem(pi);
                    }
                    break;
                case PersonnelItem.PersLevelType.VETERAN:
                    if (mVeteran != null)
                    {
                        mVeteran.QuantityValue += pi.QuantityValue;
                    }
                    else
                    {
                        mVeteran = new PersonnelItem(pi);
                    }
                    break;
                case PersonnelItem.PersLevelType.ORDINARY:
                    if (mOrdinary != null)
                    {
                        mOrdinary.QuantityValue += pi.QuantityValue;
                    }
                    else
                    {
                        mOrdinary = new PersonnelItem(pi);
                    }
                    break;
                case PersonnelItem.PersLevelType.WEAK:
                    if (mWeak != null)
                    {
                        mWeak.QuantityValue += pi.QuantityValue;
                    }
                    else
                    {
                        mWeak = new PersonnelItem(pi);
                    }
                    break;
                case PersonnelItem.PersLevelType.UNCONSCIOUS:
                    if (mUnconscious != null)
                    {
                        mUnconscious.QuantityValue += pi.QuantityValue;
                    }
                    else
                    {
                        mUnconscious = new PersonnelItem(pi);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the race of the first filled slot, from legendary down. A summary with no filled
        /// slots, as built by the parameterless constructor, reports HUMAN.
        /// </summary>
        public PersonnelItem.RaceType GetRace()
        {
            if (mLegendary != null)
            {
                return mLegendary.RaceValue;
            }

            if (mSuperb != null)
            {
                return mSuperb.RaceValue;
            }

            if (mVeteran != null)
            {
                return mVeteran.RaceValue;
            }

            if (mOrdinary != null)
            {
                return mOrdinary.RaceValue;
            }

            if (mWeak != null)
            {
                return mWeak.RaceValue;
            }

            if (mUnconscious != null)
            {
                return mUnconscious.RaceValue;
            }

            return PersonnelItem.RaceType.HUMAN;
        }
    }
}
