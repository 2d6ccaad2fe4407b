/*
 * Keeps an ordered list of personnel entries plus a current index, and adds copying, lookup,
 * logging, XML file storage and game rules on top of it. An entry of type CREW holds a nested
 * PersonnelList of crew groups in SubItems. Healing, casualties and head counts go down into that
 * nested list, while other entries are treated as single people. Crew groups stay merged by race,
 * level and type: InflictCasualties and ReshuffleCrew split them into one-person copies with
 * CrewToIndividuals, change those, then rebuild merged groups with IndividualsToCrew. Set, AddItem
 * and the copy constructor store clones, but the indexer and the lookups return the stored objects
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Linq;

using NLog;

using static WpfGameLib.IdLibrary;

namespace DorvaLix
{
    /// <summary>
    /// XmlSerializer writes and reads the public read/write properties TheListValue and
    /// CurIdxValue, so those two properties are the saved state; the static CLASS_NAME is not
    /// serialized.
    /// </summary>
    [Serializable]
    public class PersonnelList
    {
        /// <summary>
        /// Full type name including the DorvaLix namespace.
        /// </summary>
        public static string CLASS_NAME = typeof(PersonnelList).ToString ();

        // Usually referred to as M-S:
        // https://en.wikipedia.org/wiki/Model%E2%80%93view%E2%80%93controller
        // Saved part of Model:
        private List<PersonnelItem> mTheList = null ;
        /// <summary>
        /// -1 means no current item. RemoveAt and AddItem do not adjust this index, so after edits
        /// it can point past the end or at a different entry; GetCurrentItem range-checks it
        /// instead.
        /// </summary>
        private int mCurIdx = -1;

        // Public part of Model (M-S):
        public List<PersonnelItem> TheListValue { get { return mTheList; } set { mTheList = value; } }
        /// <summary>
        /// Any int is accepted here; the range is only checked where the index is read.
        /// </summary>
        public int CurIdxValue   { get { return mCurIdx; } set { mCurIdx = value; } }

        /// <summary>
        /// Out-of-range reads return null instead of throwing, and out-of-range writes are silently
        /// ignored; the getter hands back the stored item, so changing it changes this list.
        /// </summary>
        [XmlIgnore]
        public PersonnelItem this[int index]
        {
            get
            {
                if ((index < 0) || (index >= mTheList.Count)) return null;
                return mTheList[index];
            }
            set
            {
                if ((index < 0) || (index >= mTheList.Count)) return ;
                mTheList[index] = value;
            }
        }

        /// <summary>
        /// One static logger is shared by every instance; WithinLoggerLevel tests it before log
        /// text is built.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The parameterless constructor is the one XmlSerializer uses, and Reset gives it a valid
        /// empty list so Count works before any items are set.
        /// </summary>
        public PersonnelList()
        {
            Reset();
        }

        /// <summary>
        /// The items are cloned one by one, so later changes to the caller's list or items do not
        /// reach this object; a null list throws in the foreach.
        /// </summary>
        public PersonnelList(List<PersonnelItem> aTheList, int aCurIdx)
        {
            Set(aTheList, aCurIdx);
        }

        public PersonnelList(PersonnelList aItem)
        {
            Set(aItem);
        }

        /// <summary>
        /// Reset replaces the list object rather than clearing it, so a list reference taken
        /// earlier through TheListValue keeps its old contents.
        /// </summary>
        public void Reset()
        {
            mTheList = new List<PersonnelItem>();
            mCurIdx = -1;
        }


        /// <summary>
        /// A new list is built on every call, so the source list and its items are never shared
        /// with this instance.
        /// </summary>
        public void Set(List<PersonnelItem> aTheList, int aCurIdx)
        {
            mTheList = new List<PersonnelItem>();
            foreach (PersonnelItem ri in aTheList)
            {
                mTheList.Add(new PersonnelItem(ri));
            }

            mCurIdx = aCurIdx;
        }

        /// <summary>
        /// The list is pre-sized to the source count, then filled with clones from the source's
        /// private field; a null source, or a source with a null list, throws.
        /// </summary>
        public void Set(PersonnelList aFrom)
        {
            mTheList = new List<PersonnelItem>(aFrom.mTheList.Count);
            foreach (PersonnelItem ri in aFrom.mTheList)
            {
                mTheList.Add(new PersonnelItem(ri));
            }

            mCurIdx = aFrom.mCurIdx;
        }

        /// <summary>
        /// A clone is stored, so changing the caller's item later does not affect the list.
        /// </summary>
        public void AddItem(PersonnelItem item)
        {
            mTheList.Add(new PersonnelItem (item));
        }

        public int GetCount()
        {
            return (mTheList.Count);
        }

        public PersonnelItem GetItem(int idx)
        {
            if ((idx < 0) || (idx >= mTheList.Count)) return null;
            return mTheList[idx];
        }

        /// <summary>
        /// Returns false instead of throwing when the index is out of range; mCurIdx is not shifted
        /// when an item before it is removed.
        /// </summary>
        public bool RemoveAt(int aIdx)
        {
            if ((aIdx < 0) || (aIdx >= mTheList.Count)) return false;
            mTheList.RemoveAt(aIdx);
            return true;
        }

        // Example of how to write an IEnumerator and get "foreach" knowledge.
        // Usage:
        // foreach (PersonnelItem ri in myPersonnelList) { code }
        public IEnumerator GetEnumerator()
        {
            // This is the non-generic IEnumerator, so items come out as object and foreach casts
            // each one to the loop variable's type; adding or removing entries during the loop
            // makes the List enumerator throw InvalidOperationException.
            foreach (object ri in mTheList)
            {
                yield return ri;
            }
        }

        /// <summary>
        /// Linear scan that returns the first match, so when Ids repeat (as in BuildSample's
        /// default case) only the lowest index is found.
        /// </summary>
        public int FindId(int aValue)
        {
            for (int i = 0; i < mTheList.Count; i++) { if (mTheList[i].IdValue == aValue) { return i; } }
            return -1;  // not found
        }

        /// <summary>
        /// Returns the stored object, not a copy, or null when no entry matches.
        /// </summary>
        public PersonnelItem GetId(int aValue)
        {
            foreach (PersonnelItem ri in mTheList) { if (ri.IdValue == aValue) { return ri; } }
            return null;
        }

        /// <summary>
        /// Same first-match scan as FindId, keyed on the personnel type.
        /// </summary>
        public int FindPersType(PersonnelItem.PersType aValue)
        {
            for (int i = 0; i < mTheList.Count; i++) { if (mTheList[i].PersValue == aValue) { return i; } }
            return -1;  // not found
        }

        public PersonnelItem GetPersType(PersonnelItem.PersType aValue)
        {
            foreach (PersonnelItem ri in mTheList) { if (ri.PersValue == aValue) { return ri; } }
            return null;
        }

        /// <summary>
        /// Returns only the first entry at this level; GetRaceBonus relies on that, so a second
        /// entry of the same race and level is never counted.
        /// </summary>
        public int FindLevel(PersonnelItem.PersLevelType aValue)
        {
            for (int i = 0; i < mTheList.Count; i++) { if (mTheList[i].PersLevelValue == aValue) { return i; } }
            return -1;  // not found
        }

        public PersonnelItem GetLevel(PersonnelItem.PersLevelType aValue)
        {
            foreach (PersonnelItem ri in mTheList) { if (ri.PersLevelValue == aValue) { return ri; } }
            return null;
        }

        public int FindRace(PersonnelItem.RaceType aValue)
        {
            for (int i = 0; i < mTheList.Count; i++) { if (mTheList[i].RaceValue == aValue) { return i; } }
            return -1;  // not found
        }

        public PersonnelItem GetRace(PersonnelItem.RaceType aValue)
        {
            foreach (PersonnelItem ri in mTheList) { if (ri.RaceValue == aValue) { return ri; } }
            return null;
        }

        /// <summary>
        /// The result is a new list of clones (AddItem copies each one) with current index -1;
        /// top-level entries of the race are included whatever their type.
        /// </summary>
        public PersonnelList GetAllRace(PersonnelItem.RaceType aValue)
        {
            PersonnelList theReturn = new PersonnelList();
            foreach (PersonnelItem ri in mTheList) { if (ri.RaceValue == aValue) { theReturn.AddItem(ri); } }
            return theReturn;
        }

        /// <summary>
        /// Gives null for -1 or any stale index beyond the end.
        /// </summary>
        public PersonnelItem GetCurrentItem()
        {
            if ((mCurIdx < 0) || (mCurIdx >= mTheList.Count)) { return null; }
            return mTheList[mCurIdx];
        }

        /// <summary>
        /// A static null-safe wrapper, so callers can log a list reference that may be null.
        /// </summary>
        public static string ToStringP(PersonnelList aValue)
        {
            if (aValue == null) { return "null"; }
            return aValue.ToString();
        }

        public override string ToString()
        {
            return "mTheList= " + (mTheList == null ? "null" : ("(Cnt=" + mTheList.Count + ")")) + ", mCurIdx=" + mCurIdx;
        }

        public void Logit(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
        {
            string what = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            PersonnelList.logger.Log(aLevel, what);
        }

        /// <summary>
        /// Returns an empty string early when the level is filtered out, so no text is built for
        /// discarded messages. THIS_ONLY gives one line with no trailing newline. Otherwise each
        /// item is formatted four spaces deeper: LIST_CONTENTS passes its own depth on,
        /// LIST_ITEM_CONTENTS passes LIST_ITEMS, and LIST_ITEMS passes THIS_ONLY. Any other depth
        /// prints "unknown" for every item.
        /// </summary>
        public string LogitDetailToString(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
        {
            if (!WithinLoggerLevel(PersonnelList.logger, aLevel)) { return ""; }
            StringBuilder what = new StringBuilder();
            if (aDepth == LogDocDepth.THIS_ONLY)
            {
                what.Append(aIndent + aHeader + " PersonnelList. CurIdx=" + mCurIdx + ", item count=" + mTheList.Count + ":");
                return what.ToString();
            }

            what.AppendLine();
            what.AppendLine(aIndent + aHeader + " PersonnelList. CurIdx=" + mCurIdx + ", item count=" + mTheList.Count + " (" + aDepth + "):");

            for (int i = 0; i < mTheList.Count; i++)
            {
                string theDetail;
                switch (aDepth)
                {
                    case LogDocDepth.LIST_CONTENTS:
                        theDetail = mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", aDepth);
                        break;
                    case LogDocDepth.LIST_ITEM_CONTENTS:
                        theDetail = mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", LogDocDepth.LIST_ITEMS);
                        break;
                    case LogDocDepth.LIST_ITEMS:
                        theDetail = mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", LogDocDepth.THIS_ONLY);
                        break;
                    default:
                        theDetail = "unknown";
                        break;
                }

                what.AppendLine(theDetail);
            }
            what.Append(aIndent + "    End of PersonnelList");
            return what.ToString();
        }

        /// <summary>
        /// Any serializer failure is logged and rethrown as a new Exception with the message ToXML
        /// and the original as InnerException, so callers must catch it; WriteFile does.
        /// </summary>
        public string ToXML()
        {
            try
            {
                XmlSerializer writer = new XmlSerializer(typeof(PersonnelList));
                using (var sww = new Utf8StringWriter())
                {
                    writer.Serialize(sww, this);
                    return sww.ToString();
                }
            }
            catch (Exception ex)
            {
                logger.Error("ToXML: Exception '" + ex + "'");
                throw new Exception("ToXML", ex);
            }
        }

        /// <summary>
        /// The result is a new object and this instance is not changed. A null or empty string
        /// returns null without parsing. DTDs are rejected and no external resources are resolved
        /// while reading.
        /// </summary>
        public PersonnelList FromXML(string xml)
        {
            PersonnelList retValue = null;
            if ((xml != null) && (xml.Length > 0))
            {
                try
                {
                    XmlSerializer theXml = new XmlSerializer(typeof(PersonnelList));
                    // DtdProcessing.Prohibit makes a document that contains a DOCTYPE throw, which
                    // ends up in the catch below.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
                    {
                        retValue = (PersonnelList)theXml.Deserialize(reader);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("FromXML: Got exception '" + ex + "'");
                    throw new Exception("FromXML", ex);
                }
            }
            return retValue;
        }

        /// <summary>
        /// StreamWriter creates or overwrites the file. Failures from ToXML or file I/O are logged
        /// at Info and reported as false, not thrown.
        /// </summary>
        public bool WriteFile(string fileName)
        {
            try
            {
                using (StreamWriter sr = new StreamWriter(fileName))
                {
                    sr.Write(this.ToXML());
                }
            }
            catch (Exception ex)
            {
                logger.Info("WriteFile: Got exception '" + ex + "'");
                return false;
            }
            return true;
        }

        /// <summary>
        /// This instance is only replaced after the text is fully read and parsed, so a bad file
        /// leaves it unchanged. For an empty file FromXML returns null, Set(null) then throws, and
        /// the result is false.
        /// </summary>
        public bool ReadFile(string fileName)
        {
            try
            {
                StreamReader sr = new StreamReader(fileName);
                string allText = sr.ReadToEnd();
                // The reader is closed by hand rather than with using, so if ReadToEnd throws it
                // is left to the finalizer.
                sr.Close();

                PersonnelList readIn = this.FromXML(allText);
                this.Set(readIn);
            }
            catch (Exception ex)
            {
                logger.Info("ReadFile: Got exception '" + ex + "'");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Self-test that returns false at the first failed check. It builds two lists, looks up
        /// and removes an item by Id, writes list2 to a file in the working directory, then reads
        /// it back into list1, which replaces list1's contents.
        /// </summary>
        public static bool Tester()
        {
            string tempFile = "testPersonnel.xml";


            PersonnelList list1;
            PersonnelList list2;

            PersonnelItem item1;
            PersonnelItem item2;

            PersonnelItem item3;

            try
            {
                PersonnelList.logger.Info("");
                // The current index 2 is given while the list is still empty; nothing checks it
                // against the count.
                list1 = new PersonnelList(new List<PersonnelItem>(), 2);

                item1 = PersonnelItem.BuildSample(1);
                list1.AddItem(item1);

                PersonnelList.logger.Info("Tester:2: 1 item list string=[" + list1.ToString() + "]");


                // The copy constructor clones items, so adding to list2 below leaves list1 with
                // one item.
                list2 = new PersonnelList(list1);

                item2 = PersonnelItem.BuildSample(2);
                list2.AddItem(item2);

                item3 = PersonnelItem.BuildSample(3);
                list2.AddItem(item3);

                list2.Logit(LogLevel.Info, "", "Tester:3: List2:", LogDocDepth.LIST_CONTENTS);
            }
            catch (Exception ex)
            {
                PersonnelList.logger.Error("Tester: Build list section got ex: " + ex);
                return false;
            }

            try
            {
                list2.Logit(LogLevel.Info, "", "Tester:4: created list:", LogDocDepth.LIST_CONTENTS);

                // The sample items are expected not to use -1 as an Id, so finding it counts as a
                // failure.
                int idx2 = list2.FindId(-1);
                if (idx2 >= 0)
                {
                    PersonnelList.logger.Info("Tester: FindId(-1) succeeded, returning false");
                    return false;
                }

                // list2[0] is the item copied from list1, so its Id must be found at index 0.
                idx2 = list2.FindId(list2[0].IdValue);
                if (idx2 < 0)
                {
                    PersonnelList.logger.Info("Tester:5: FindId(list2[0].IdValue) failed, returning false");
                    return false;
                }


                if (list2.RemoveAt(idx2) != true)
                {
                    PersonnelList.logger.Info("Tester:6: list2.RemoveAt(" + idx2 + ") failed, returning false");
                    return false;
                }
                list2.Logit(LogLevel.Info, "", "Tester: After remove, list2:", LogDocDepth.THIS_ONLY);
            }
            catch (Exception ex)
            {
                PersonnelList.logger.Error("Tester: Build list section got ex: " + ex);
                return false;
            }

            try
            {
                if (list2.WriteFile(tempFile) != true)
                {
                    PersonnelList.logger.Info("Tester:7: list2 WriteFile(" + tempFile + ") failed, returning false");
                    return false;
                }

                // ReadFile overwrites list1 (one item, index 2) with the saved list2 (two items,
                // index 2).
                if (list1.ReadFile(tempFile) != true)
                {
                    PersonnelList.logger.Info("Tester:8: ReadFile(" + tempFile + ") failed, returning false");
                    return false;
                }
                list1.Logit(LogLevel.Info, "", "Tester:9: Read " + tempFile + ":", LogDocDepth.LIST_CONTENTS);
            }
            catch (Exception ex)
            {
                PersonnelList.logger.Error("Tester: Read/Write list section got ex: " + ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inputs 1, 2 and 3 give three items built from the same sample number, and any other
        /// value gives three default samples; the current index is always 1.
        /// </summary>
        public static PersonnelList BuildSample(int aValue)
        {
            PersonnelList theList = new PersonnelList(new List<PersonnelItem>(), 1);
            PersonnelItem theItem;
            if ((aValue == 1) || (aValue == 2) || (aValue == 3))
            {
                theItem = PersonnelItem.BuildSample(aValue);
                theList.AddItem(theItem);
                theItem = PersonnelItem.BuildSample(aValue);
                theList.AddItem(theItem);
                theItem = PersonnelItem.BuildSample(aValue);
                theList.AddItem(theItem);
            }
            else
            {
                // Three default items, all with the same Id -1
                theItem = PersonnelItem.BuildSample(-1);
                theList.AddItem(theItem);
                theItem = PersonnelItem.BuildSample(-1);
                theList.AddItem(theItem);
                theItem = PersonnelItem.BuildSample(-1);
                theList.AddItem(theItem);
            }

            return theList;
        }


        /// <summary>
        /// Stops at the first item whose update fails, so the items before it keep their changes.
        /// </summary>
        public bool UpdateSample()
        {
            PersonnelList.logger.Trace("UpdateSample:1:");
            foreach (PersonnelItem ri in mTheList)
            {
                if (ri.UpdateSample() == false) { return false; }
            }
            return true;
        }

        /// <summary>
        /// The cast truncates toward zero; for example, a bonus of 0.3167 becomes 31, giving "+31%
        /// " followed by the race's area text.
        /// </summary>
        public string GetRaceBonusString(PersonnelItem.RaceType aRace)
        {
            string area = ShipActivityItem.RaceAreaString(aRace);
            double val = GetRaceBonus(aRace);
            int intVal = ((int)(val * 100));
            return "+" + intVal + "% " + area;
        }


        /// <summary>
        /// Sums the best five crew members of one race by level, weighted 0.25, 0.20, 0.15 and 0.10
        /// from LEGENDARY down.
        /// </summary>
        public double GetRaceBonus(PersonnelItem.RaceType aRace)
        {
            // At most five people count toward the bonus; the slots go first to the highest level,
            // then down.
            int slotsLeft = 5;

            // Only top-level entries of this race are considered, and each level contributes at
            // most its first entry. Example: LEGENDARY quantity 2 and VETERAN quantity 4 use 2
            // slots, then 3 more VETERAN; the bonus is 2*0.25 + 3*0.15 = 0.95, and for HUMAN
            // 0.95/3 = 0.3167.
            PersonnelList raceList = GetAllRace(aRace);
            PersonnelList bonusList = new PersonnelList();

            AddToBonusList(raceList, bonusList, PersonnelItem.PersLevelType.LEGENDARY, ref slotsLeft);
            AddToBonusList(raceList, bonusList, PersonnelItem.PersLevelType.SUPERB, ref slotsLeft);
            AddToBonusList(raceList, bonusList, PersonnelItem.PersLevelType.VETERAN, ref slotsLeft);
            AddToBonusList(raceList, bonusList, PersonnelItem.PersLevelType.ORDINARY, ref slotsLeft);

            double bonus = 0;
            foreach (PersonnelItem ri in bonusList)
            {
                // Levels outside these four add nothing, even though they can occupy no slots
                // anyway, because AddToBonusList is only called for these four.
                switch (ri.PersLevelValue)
                {
                    case PersonnelItem.PersLevelType.LEGENDARY: bonus = bonus + (ri.QuantityValue * 0.25); break;
                    case PersonnelItem.PersLevelType.SUPERB: bonus = bonus + (ri.QuantityValue * 0.20); break;
                    case PersonnelItem.PersLevelType.VETERAN: bonus = bonus + (ri.QuantityValue * 0.15); break;
                    case PersonnelItem.PersLevelType.ORDINARY: bonus = bonus + (ri.QuantityValue * 0.10); break;
                }
            }

            // Race scaling is applied after the sum, with HUMAN divided by 3, KLINGON by 2, and
            // every other race unscaled.
            if (aRace == PersonnelItem.RaceType.HUMAN) { bonus = bonus / 3; }
            else if (aRace == PersonnelItem.RaceType.KLINGON) { bonus = bonus / 2; }

            return bonus;
        }

        /// <summary>
        /// The entry is cloned before its quantity is capped, so the source entry keeps its real
        /// quantity. With 3 slots left and quantity 4, the copy gets 3 and slots drop to 0; with
        /// quantity 2, slots drop to 1.
        /// </summary>
        private static void AddToBonusList (PersonnelList pl, PersonnelList bonusL, PersonnelItem.PersLevelType aLevel, ref int topRemain)
        {
            PersonnelItem ri = pl.GetLevel(aLevel);
            if ((ri != null) && (ri.QuantityValue > 0) && (topRemain > 0))
            {
                PersonnelItem dup = new PersonnelItem(ri);
                if (ri.QuantityValue >= topRemain)
                {
                    dup.QuantityValue = topRemain;
                    topRemain = 0;
                }
                else
                {
                    topRemain = topRemain - dup.QuantityValue;
                }

                bonusL.TheListValue.Add(dup);
            }
        }

        /// <summary>
        /// Uses only the first CREW entry and returns its nested list itself, so callers edit the
        /// real crew groups; null is returned, with an error logged, when there is no CREW entry.
        /// </summary>
        public PersonnelList GetCrew()
        {
            PersonnelItem crew = mTheList.Find(x => x.PersValue == PersonnelItem.PersType.CREW);
            if (crew == null)
            {
                PersonnelList.logger.Error("GetCrew: found no crew");
                return null;
            }

            return crew.SubItems;
        }

        /// <summary>
        /// CREW entries heal their nested groups and non-CREW entries heal themselves, each only
        /// when below its maximum level. With aCriticalOnly, a single officer heal returns at once,
        /// while a crew list stops after its first healed group but later entries are still
        /// checked.
        /// </summary>
        public bool StarbaseHealCrew(bool aCriticalOnly, Action<string, Brush> aAddMessage)
        {
            bool retValue = false;
            foreach (PersonnelItem ri in mTheList)
            {
                if (ri.PersValue == PersonnelItem.PersType.CREW)
                {
                    PersonnelList cSubItems = ri.SubItems;
                    bool someHealing = false;
                    foreach (PersonnelItem rj in cSubItems)
                    {
                        if (rj.PersLevelValue < rj.PersLevelMaxValue)
                        {
                            bool healed = StarbaseHealItem(rj, aAddMessage);
                            if (healed) { someHealing = true; }
                            if (healed && aCriticalOnly) break;
                        }
                    }
                    if (someHealing)
                    {
                        // The healed group may now have the same race and level as another group,
                        // so the nested list is rebuilt to merge them; this runs after the inner
                        // loop ends, so the list is not changed while it is being enumerated.
                        cSubItems.ReshuffleCrew();
                        retValue = true;
                    }
                }
                else if (ri.PersLevelValue < ri.PersLevelMaxValue)
                {
                    bool healed = StarbaseHealItem(ri, aAddMessage);
                    if (healed) { retValue = true; }
                    if (healed && aCriticalOnly) { return true; }
                }
            }

            return retValue;
        }

        /// <summary>
        /// The target is the item's own maximum capped at VETERAN, and only the current level is
        /// changed. For example, max LEGENDARY and current ORDINARY becomes VETERAN; max ORDINARY
        /// and current ORDINARY returns false with no message.
        /// </summary>
        private bool StarbaseHealItem(PersonnelItem pi, Action<string, Brush> aAddMessage)
        {
            // Only healed to Vet
            PersonnelItem.PersLevelType maxTarget = pi.PersLevelMaxValue;
            if (maxTarget > PersonnelItem.PersLevelType.VETERAN) { maxTarget = PersonnelItem.PersLevelType.VETERAN; }
            if (maxTarget <= pi.PersLevelValue) { return false; }

            if (pi.PersValue != PersonnelItem.PersType.CREW)
            {
                aAddMessage("Starbase restores " + pi.RankName() + " to " + PersonnelItem.ToLevelString(maxTarget), Brushes.Black);
            }
            else
            {
                aAddMessage("Starbase restores " + pi.QuantityValue + " " + pi.RaceLevelName() + " to "  + PersonnelItem.ToLevelString(maxTarget), Brushes.Black);
            }
            
            pi.PersLevelValue = maxTarget;

            return true;
        }

        /// <summary>
        /// Non-CREW entries count by their own quantity. A CREW entry's own quantity is ignored and
        /// its nested groups' quantities are summed instead.
        /// </summary>
        public int GetTotalCrew()
        {
            int count = 0;
            foreach (PersonnelItem ri in mTheList)
            {
                if (ri.PersValue != PersonnelItem.PersType.CREW)
                {
                    count = count + ri.QuantityValue;
                }
                else
                {
                    foreach (PersonnelItem rj in ri.SubItems) { count = count + rj.QuantityValue; }
                }
            }
            return count;
        }

        /// <summary>
        /// Each casualty picks a random individual. Anyone below ORDINARY dies. Otherwise, unless
        /// aInjuryOnly is set, Next(100) &gt; 40 (41 to 99, i.e. 59 of 100 values) means death;
        /// everyone else is injured to UNCONSCIOUS. The loop ends early once nobody is left.
        /// </summary>
        public void InflictCasualties(int casualties, bool aInjuryOnly, out string msg)
        {
            PersonnelList crewMembers  = GetCrew();
            // A list with no CREW entry has nobody to hit, so no casualties are reported.
            if (crewMembers == null) { msg = null; return; }
            List<PersonnelItem> indivList = crewMembers.CrewToIndividuals();
            int died = 0, injured = 0;
            for (int i = 0; i < casualties; i++)
            {
                if (indivList.Count == 0) { break; }
                PersonnelItem ci = indivList[Utility.rnd.Next(indivList.Count)];
                // && binds tighter than ||, so this reads level-below-ORDINARY OR (not-injury-only
                // AND roll-above-40).
                if ((ci.PersLevelValue < PersonnelItem.PersLevelType.ORDINARY) || (aInjuryOnly != true) && (Utility.rnd.Next(100) > 40))
                {
                    died++;
                    // A global loss counter is incremented for each death, in addition to the
                    // count used for the message.
                    Utility.Work.CrewLost++;
                    indivList.Remove(ci);
                }
                else
                {
                    injured++;
                    ci.PersLevelValue = PersonnelItem.PersLevelType.UNCONSCIOUS;
                }
            }

            // Survivors, including those just injured, are merged back into groups keyed by race,
            // level and type. Example output: "2 dead, 3 injured from attack"; msg stays null when
            // nobody was hit.
            crewMembers.IndividualsToCrew(indivList);
            StringBuilder sb = new StringBuilder();
            if (died > 0) { sb.Append(died + " dead"); }
            if (injured > 0) { sb.Append((sb.Length > 0 ? ", " : "") + injured +" injured"); }
            msg = sb.Length > 0 ? sb.ToString() + " from attack" : null;
        }

        /// <summary>
        /// Splitting and rebuilding merges groups that have come to share race, level and type, and
        /// drops groups whose quantity is zero or less.
        /// </summary>
        public void ReshuffleCrew()
        {
            List<PersonnelItem> indivList = CrewToIndividuals();
            IndividualsToCrew(indivList);
        }

        /// <summary>
        /// Each group of quantity N becomes N clones of quantity 1; for example, groups of 2 and 3
        /// give five individuals. A quantity of zero or less gives none.
        /// </summary>
        private List<PersonnelItem> CrewToIndividuals()
        {
            List<PersonnelItem> indivList = new List<PersonnelItem>();
            foreach (PersonnelItem ri in mTheList)
            {
                for (int i = 0; i < ri.QuantityValue; i++)
                {
                    PersonnelItem indi = new PersonnelItem(ri);
                    indi.QuantityValue = 1;
                    indivList.Add(indi);
                }
            }

            return indivList;
        }

        /// <summary>
        /// Reset also sets the current index to -1 and drops any entry not fed back in;
        /// AddOrIncrementPersonnel refuses non-CREW items, so only CREW-typed individuals survive.
        /// </summary>
        private void IndividualsToCrew(List<PersonnelItem> aIndividuals)
        {
            Reset();
            foreach (PersonnelItem ri in aIndividuals)
            {
                AddOrIncrementPersonnel(ri);
            }
        }

        internal void RemoveCrewEntries()
        {
            // The loop runs from the end so that RemoveAt does not shift entries that have not yet
            // been checked.
            for (int i= mTheList.Count - 1; i >= 0; i--)
            {
                if (mTheList[i].PersValue == PersonnelItem.PersType.CREW)
                {
                    mTheList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Maximum level is not part of the match, so a merged group keeps the first group's
        /// maximum level and other fields and only grows in quantity. A new group is stored as a
        /// clone.
        /// </summary>
        public void AddOrIncrementPersonnel (PersonnelItem pi)
        {
            if (pi.PersValue != PersonnelItem.PersType.CREW)
            {
                PersonnelList.logger.Error("AddOrIncrementPersonnel: Can only add crew");
                return;
            }
            PersonnelItem at = TheListValue.Find(x => (x.RaceValue == pi.RaceValue && x.PersLevelValue == pi.PersLevelValue
                                                        && x.PersValue == pi.PersValue));
            if (at != null)
            {
                at.QuantityValue += pi.QuantityValue;
            }
            else
            {
                mTheList.Add(new PersonnelItem (pi));
            }
        }

        /// <summary>
        /// Up to ten random draws over six officer roles, returning the first one whose officer can
        /// still be promoted, or ERROR if all ten fail. Each of these roles is expected to have an
        /// entry, because the lookup result is used without a null check.
        /// </summary>
        public PersonnelItem.PersType GetRandomPromotableCandidate()
        {
            for (int t = 0; t < 10; t++)
            {
                PersonnelItem.PersType persType;
                switch (Utility.rnd.Next(6))
                {
                    case 0: persType = PersonnelItem.PersType.CAPTAIN; break;
                    case 1: persType = PersonnelItem.PersType.SCIENCE; break;
                    case 2: persType = PersonnelItem.PersType.NAVIGATOR; break;
                    case 3: persType = PersonnelItem.PersType.WEAPONS; break;
                    case 4: persType = PersonnelItem.PersType.ENGINEER; break;
                    default: persType = PersonnelItem.PersType.DOCTOR; break;
                }
                PersonnelItem officer = GetPersType(persType);
                PersonnelItem.PersLevelType nextLevel = officer.GetNextLevel();
                if (nextLevel != PersonnelItem.PersLevelType.ERROR)
                {
                    return persType;
                }
            }
            return PersonnelItem.PersType.ERROR;
        }

        /// <summary>
        /// Picks the officer at the lowest level. Because the comparison is strict, ties go to the
        /// type that comes first in enum order, and the first officer seen is always taken while
        /// theLevel is still ERROR. An entry is expected for every type except CREW and ERROR.
        /// </summary>
        public PersonnelItem.PersType GetLeastPromotableCandidate()
        {
            PersonnelItem.PersLevelType theLevel = PersonnelItem.PersLevelType.ERROR;
            PersonnelItem.PersType theType = PersonnelItem.PersType.ERROR;

            foreach (PersonnelItem.PersType persType in System.Enum.GetValues(typeof(PersonnelItem.PersType)))
            {
                if (persType == PersonnelItem.PersType.CREW) { continue; }
                if (persType == PersonnelItem.PersType.ERROR) { continue; }
                PersonnelItem officer = GetPersType(persType);
                if (officer.PersLevelValue < theLevel || theLevel == PersonnelItem.PersLevelType.ERROR)
                {
                    theType = persType;
                    theLevel = officer.PersLevelValue;
                }
            }
            return theType;
        }

        /// <summary>
        /// The name text is taken before the level changes, and both the current and the maximum
        /// level are raised, so a later starbase heal aims at the new maximum, capped at VETERAN.
        /// Returns null for a missing officer.
        /// </summary>
        public string Promote(PersonnelItem.PersType aPersType)
        {
            PersonnelItem officer = GetPersType(aPersType);
            if (officer == null) { return null; }
            string msg = officer.LevelRankName();
            PersonnelItem.PersLevelType nextLevel = officer.GetNextLevel();
            if (nextLevel != PersonnelItem.PersLevelType.ERROR)
            {
                officer.PersLevelValue = nextLevel;
                officer.PersLevelMaxValue = nextLevel;
                return msg + " promoted to " + PersonnelItem.ToLevelString(officer.PersLevelValue);
            }
            return msg + " is unpromotable.";
        }

        public static PersonnelList GenerateEnterpriseComplement()
        {

            PersonnelList personnel = new PersonnelList();
            // Each Id is the count before adding plus one, so entries get Ids 1 to 7 in the order
            // they are added.
            personnel.AddItem(new PersonnelItem(personnel.GetCount() + 1, PersonnelItem.PersType.CAPTAIN, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.RaceType.HUMAN, "Kirk", 1, 0, 1, Utility.rnd.Next(50), ShipActivityList.MAX_LEADER_MIRACLE_POINTS, new PersonnelList()));
            personnel.AddItem(new PersonnelItem(personnel.GetCount() + 1, PersonnelItem.PersType.SCIENCE, PersonnelItem.PersLevelType.VETERAN, PersonnelItem.PersLevelType.VETERAN, PersonnelItem.RaceType.VULCAN, "Spock", 1, 0, 1, Utility.rnd.Next(50), ShipActivityList.MAX_LEADER_MIRACLE_POINTS, new PersonnelList()));
            personnel.AddItem(new PersonnelItem(personnel.GetCount() + 1, PersonnelItem.PersType.NAVIGATOR, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.RaceType.HUMAN, "Sulu", 1, 0, 1, Utility.rnd.Next(50), ShipActivityList.MAX_LEADER_MIRACLE_POINTS, new PersonnelList()));
            personnel.AddItem(new PersonnelItem(personnel.GetCount() + 1, PersonnelItem.PersType.WEAPONS, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.RaceType.HUMAN, "Checkov", 1, 0, 1, Utility.rnd.Next(50), ShipActivityList.MAX_LEADER_MIRACLE_POINTS, new PersonnelList()));
            personnel.AddItem(new PersonnelItem(personnel.GetCount() + 1, PersonnelItem.PersType.DOCTOR, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.RaceType.HUMAN, "McCoy", 1, 0, 1, Utility.rnd.Next(50), ShipActivityList.MAX_LEADER_MIRACLE_POINTS, new PersonnelList()));
            personnel.AddItem(new PersonnelItem(personnel.GetCount() + 1, PersonnelItem.PersType.ENGINEER, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.RaceType.HUMAN, "Scott", 1, 0, 1, Utility.rnd.Next(50), ShipActivityList.MAX_LEADER_MIRACLE_POINTS, new PersonnelList()));

            // The crew groups go into a separate list that becomes the nested SubItems of the CREW
            // entry below; it is added directly, so no clone is made.
            PersonnelList crewGroups = new PersonnelList();
            PersonnelItem crewGroup = new PersonnelItem(999, PersonnelItem.PersType.CREW, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.RaceType.HUMAN, "Crew", 424, 0, 424, 0, 0, new PersonnelList());
            crewGroups.TheListValue.Add(crewGroup);

            personnel.AddItem(new PersonnelItem(personnel.GetCount() + 1, PersonnelItem.PersType.CREW, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.PersLevelType.ORDINARY, PersonnelItem.RaceType.HUMAN, "Crew", 0, 0, 
                440, Utility.rnd.Next(50), 1800, crewGroups));
            return personnel;
        }


    }
}
