/*
 * Keeps an ordered table of ShipActivityItem entries and a current index, and uses the table to
 * settle combat, travel, healing and repair. Each entry ties a ship activity to the equipment and
 * personnel types that drive it. Build fills the fixed table, and GetActivity is the lookup that
 * the game methods go through. The miracle methods fetch the regular and boost person for an
 * activity from Utility.Work and spend their MiraclePoints when they hold strictly more than the
 * cost. They then change a hit level, travel distance, crew level or equipment level and report
 * each outcome through the aAddMessage callback. The rest of the code copies, logs, saves to XML
 * and files, fills a WPF grid and self-tests the list.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using IdLibrary = WpfGameLib.IdLibrary;
using CommonLib;

namespace DorvaLix {
    // Holds information for all ship activity.
    [Serializable]
    public class ShipActivityList {
        /// <summary>
        /// Point costs taken from a person's MiraclePoints when a miracle below fires. Each of
        /// those checks needs strictly more points than the cost, so a person holding exactly 630
        /// cannot pay 630.
        /// </summary>
        public const int FIX_MIRACLE_COST = 630;
        public const int HEAL_MIRACLE_COST = 630;
        public const int INCREASEHIT_MIRACLE_COST = 630;
        public const int DODGEFIRE_MIRACLE_COST = 630;
        public const int WARP_MIRACLE_COST = 630;
        public const int WARPFIX_MIRACLE_COST = 50;
        public const int MAX_LEADER_MIRACLE_POINTS = 1800;

        /// <summary>
        /// Order matters: FindActivity and GetActivity return the first match, and FillActivityTab
        /// shows items in this order.
        /// </summary>
        private List<ShipActivityItem> mTheList;
        /// <summary>
        /// Index of the current item, -1 after Reset meaning none. Nothing here keeps it in range,
        /// so GetCurrentItem checks bounds on each call.
        /// </summary>
        private int mCurIdx;

        /// <summary>
        /// XmlSerializer writes and reads these public properties, so together they carry the whole
        /// saved state. The setter stores the given list itself with no copy, unlike Set.
        /// </summary>
        public List<ShipActivityItem> TheListValue { get { return mTheList; } set { mTheList = value; } }
        public int CurIdxValue { get { return mCurIdx; } set { mCurIdx = value; } }

        // Returns null if index is out of range.
        [XmlIgnore]
        public ShipActivityItem this[int index] {
            get { return (index < 0 || index >= mTheList.Count) ? null : mTheList[index]; }
            // Writes out of range are ignored without error; the indexer cannot grow the list,
            // which is what AddItem is for.
            set { if (index >= 0 && index < mTheList.Count) mTheList[index] = value; }
        }

        // --------- ShipActivityList constructors ----------
        public ShipActivityList() { Reset(); }
        /// <summary>
        /// Builds a new list of new item objects through the ShipActivityItem copy constructor, so
        /// later changes to the caller's list do not affect this one. aCurIdx is stored unchecked.
        /// </summary>
        public ShipActivityList(List<ShipActivityItem> aTheList, int aCurIdx) { Set(aTheList, aCurIdx); }
        /// <summary>
        /// Copy constructor; see Set(ShipActivityList).
        /// </summary>
        public ShipActivityList(ShipActivityList aItem) { Set(aItem); }
        // --------- ShipActivityList constructors ----------

        // ---------------------------- ShipActivityList generic methods ---------------------------
        public void Reset() {
            // Used by the default constructor and by Build, so both start from an empty list with
            // no current item.
            mTheList = new List<ShipActivityItem>();
            mCurIdx = -1;
        }
        public void Set(List<ShipActivityItem> aTheList, int aCurIdx) {
            // A fresh list is built each time, so the caller's list object is never shared. A null
            // aTheList throws in the foreach.
            mTheList = new List<ShipActivityItem>();
            foreach (ShipActivityItem si in aTheList) {
                mTheList.Add(new ShipActivityItem(si));
            }
            mCurIdx = aCurIdx;
        }
        public void Set(ShipActivityList aFrom) {
            // Pre-sized to the source count. Reading aFrom.mTheList directly means a null aFrom
            // throws NullReferenceException, which ReadFile catches and reports as false.
            mTheList = new List<ShipActivityItem>(aFrom.mTheList.Count);
            foreach (ShipActivityItem si in aFrom.mTheList) {
                mTheList.Add(new ShipActivityItem(si));
            }
            mCurIdx = aFrom.mCurIdx;
        }
        // ---------------------------- ShipActivityList methods for lists ---------------------------
        // Add to the LAST position in the ShipActivityList.
        public void AddItem(ShipActivityItem item) {
            mTheList.Add(new ShipActivityItem(item)); // Deep copy
        }
        public int GetCount() { return mTheList.Count; }
        // Returns null if idx is negative or >= count
        public ShipActivityItem GetItem(int idx) {
            if (idx < 0 || idx >= mTheList.Count) return null;
            return mTheList[idx];
        }
        // Removes requested index.  Returns false if index is out of range.
        public bool RemoveAt(int aIdx) {
            if (aIdx < 0 || aIdx >= mTheList.Count) return false;
            // Later items shift down by one and mCurIdx is not adjusted, so it may now name a
            // different item or lie past the end.
            mTheList.RemoveAt(aIdx);
            return true;
        }
        /// <summary>
        /// Lets foreach run over a ShipActivityList directly. Items come back typed as object, and
        /// changing the list during the loop makes the List enumerator throw.
        /// </summary>
        public IEnumerator GetEnumerator() {
            foreach (object it in mTheList) {
                yield return it;
            }
        }
        /// <summary>
        /// Exact match on ActivityValue, first match wins, -1 when absent. Unlike GetActivity it
        /// does not map the disruptor activities, so on the Build table
        /// FindActivity(FIRE_DISRUPTORS) gives -1 while GetActivity finds the FIRE_ALIENDEVICE
        /// entry.
        /// </summary>
        public int FindActivity(Utility.ShipActivity aValue) {
            for (int i = 0; i < mTheList.Count; i++) {
                if (mTheList[i].ActivityValue == aValue) return i;
            }
            return -1;
        }
        public ShipActivityItem GetActivity(Utility.ShipActivity aValue) {
            Utility.ShipActivity aActivity = aValue;
            // Both disruptor activities share the FIRE_ALIENDEVICE entry, so lookups need no
            // separate entries for them.
            if (aValue == Utility.ShipActivity.FIRE_DISRUPTORS || aValue == Utility.ShipActivity.FIRE_PULSE_DISRUPTOR) {
                aActivity = Utility.ShipActivity.FIRE_ALIENDEVICE;
            }
            foreach (ShipActivityItem it in mTheList) {
                if (it.ActivityValue == aActivity) return it;
            }
            // Null when nothing matches. GetShipActivityModifier and AttemptIncreaseHit handle
            // null. The other miracle methods read the result directly, so their activity must be
            // in the list.
            return null;
        }
        public ShipActivityItem GetCurrentItem() {
            // Same bounds test as GetItem, so the default index of -1 gives null.
            if (mCurIdx < 0 || mCurIdx >= mTheList.Count) return null;
            return mTheList[mCurIdx];
        }
        static public string ToStringP(ShipActivityList aValue) {
            // Null-safe wrapper for logging a reference that may be null.
            return aValue == null ? "null" : aValue.ToString();
        }

        // ------------------------- generic calls strings, xml, file, logging ---------------------
        public override string ToString() {
            // Short form with only the item count; LogitDetailToString gives per-item detail.
            return "mTheList= " + (mTheList == null ? "null" : "(Cnt=" + mTheList.Count + ")")
                   + ", mCurIdx=" + mCurIdx;
        }
        public void Logit(LogLevel aLevel, string aIndent, string aHeader, IdLibrary.LogDocDepth aDepth) {
            // The text is empty when the level is filtered out, so little work is done before
            // NLog's own level check.
            string tmp = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel, tmp);
        }
        /// <summary>
        /// Returns "" when aLevel is filtered out, which saves building the text. THIS_ONLY gives a
        /// one-line summary. Otherwise each item is logged at a set depth: LIST_CONTENTS passes
        /// LIST_CONTENTS, LIST_ITEM_CONTENTS passes LIST_ITEMS, LIST_ITEMS passes THIS_ONLY.
        /// </summary>
        public string LogitDetailToString(LogLevel aLevel, string aIndent, string aHeader, IdLibrary.LogDocDepth aDepth) {
            if (!IdLibrary.WithinLoggerLevel(logger, aLevel)) return "";
            StringBuilder sb = new StringBuilder();
            if (aDepth == IdLibrary.LogDocDepth.THIS_ONLY) {
                sb.Append(aIndent + aHeader + " ShipActivityList. CurIdx=" + mCurIdx + ", item count=" + mTheList.Count + ":");
                return sb.ToString();
            }
            // The detailed form starts with a line break so the block begins on its own log line.
            // Each item is indented four more spaces, with its index as header, for example
            // "[0]:".
            sb.AppendLine();
            sb.AppendLine(aIndent + aHeader + " ShipActivityList. CurIdx=" + mCurIdx + ", item count=" + mTheList.Count + " (" + aDepth + "):");
            for (int i=0; i<mTheList.Count; i++) {
                string lstr;
                switch (aDepth) {
                    case IdLibrary.LogDocDepth.LIST_CONTENTS:
                        lstr = mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", aDepth);
                        break;
                    case IdLibrary.LogDocDepth.LIST_ITEM_CONTENTS:
                        lstr = mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", IdLibrary.LogDocDepth.LIST_ITEMS);
                        break;
                    case IdLibrary.LogDocDepth.LIST_ITEMS:
                        lstr = mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", IdLibrary.LogDocDepth.THIS_ONLY);
                        break;
                    default:
                        // An unrecognised depth writes the word unknown for every item instead of
                        // throwing.
                        lstr = "unknown";
                        break;
                }
                sb.AppendLine(lstr);
            }
            sb.Append(aIndent + "    End of ShipActivityList");
            return sb.ToString();
        }

        public string ToXML() {
            try {
                // Serializes through the public properties, so the XmlIgnore indexer is left out.
                XmlSerializer serializer = new XmlSerializer(typeof(ShipActivityList));
                using (StringWriter sw = new IdLibrary.Utf8StringWriter()) {
                    serializer.Serialize(sw, this);
                    return sw.ToString();
                }
            } catch (Exception ex) {
                // The failure is logged at Error and rethrown wrapped, with the method name as
                // message and the cause as InnerException.
                logger.Error("ToXML: Exception '" + ex + "'");
                throw new Exception("ToXML", ex);
            }
        }
        /// <summary>
        /// Reads no state of this instance. It returns a new list, or null for null or empty input,
        /// and wraps parse failures the same way as ToXML.
        /// </summary>
        public ShipActivityList FromXML(string xml) {
            ShipActivityList theList = null;
            if (xml != null && xml.Length > 0) {
                try {
                    XmlSerializer serializer = new XmlSerializer(typeof(ShipActivityList));
                    theList = (ShipActivityList)serializer.Deserialize(new StringReader(xml));
                } catch (Exception ex) {
                    logger.Error("FromXML: Got exception '" + ex + "'");
                    throw new Exception("FromXML", ex);
                }
            }
            return theList;
        }
        public bool WriteFile(string fileName) {
            try {
                // StreamWriter creates or overwrites the file. Any failure from ToXML or the file
                // is caught, logged at Info and reported as false.
                using (StreamWriter outfile = new StreamWriter(fileName)) {
                    outfile.Write(ToXML());
                }
            } catch (Exception ex) {
                logger.Info("WriteFile: Got exception '" + ex + "'");
                return false;
            }
            return true;
        }
        public bool ReadFile(string fileName) {
            try {
                // Reads the whole file as one string before parsing.
                StreamReader infile = new StreamReader(fileName);
                String tmp = infile.ReadToEnd();
                infile.Close();
                // FromXML returns a separate list, and Set copies its items and index into this
                // object. An empty file yields null, Set then throws, and the method returns
                // false.
                ShipActivityList alist = FromXML(tmp);
                Set(alist);
            } catch (Exception ex) {
                logger.Info("ReadFile: Got exception '" + ex + "'");
                return false;
            }
            return true;
        }
        // -------------------------- ShipActivityList tester -------------------
        public static string CLASS_NAME = typeof(ShipActivityList).ToString();
        /// <summary>
        /// One NLog logger shared by all instances, named after this class.
        /// </summary>
        static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Self-test of copying, search, removal and a file round trip. Each failing step logs and
        /// returns false, and the result is true only when all steps pass. It writes
        /// testShipActivity.xml in the current directory.
        /// </summary>
        public static bool Tester() {
            string fileName = "testShipActivity.xml";
            ShipActivityItem ei1;
            ShipActivityItem ei2;
            ShipActivityItem ei3;
            ShipActivityList list2;
            ShipActivityList list3;
            int idx;

            try {
                logger.Info("");
                // list2 starts empty with index 2, which is out of range but unchecked; after
                // AddItem it holds one item.
                list2 = new ShipActivityList(new List<ShipActivityItem>(), 2);
                ei1 = ShipActivityItem.BuildSample(1);
                list2.AddItem(ei1);
                logger.Info("Tester:2: 1 item list string=[" + list2.ToString() + "]");
                // list3 is a copy of list2, so the next two items go into list3 only, giving it
                // three items.
                list3 = new ShipActivityList(list2);
                ei2 = ShipActivityItem.BuildSample(2);
                list3.AddItem(ei2);
                ei3 = ShipActivityItem.BuildSample(3);
                list3.AddItem(ei3);
                list3.Logit(LogLevel.Info, "", "Tester:3: List2:", IdLibrary.LogDocDepth.LIST_CONTENTS);
            } catch (Exception ex) {
                logger.Error("Tester: Build list section got ex: " + ex);
                return false;
            }

            try {
                list3.Logit(LogLevel.Info, "", "Tester:4: created list:", IdLibrary.LogDocDepth.LIST_CONTENTS);
            
                // Finding FIRE_TORPEDOES counts as failure, so the test expects none of the sample
                // items built above to hold that activity.
                idx = list3.FindActivity(Utility.ShipActivity.FIRE_TORPEDOES);
                if (idx >= 0) {
                    logger.Info("Tester: FindActivity(-1) succeeded, returning false");
                    return false;
                }
                // Searching for the first item's own activity must give index 0, since the first
                // match is that item. Removing it leaves two items.
                idx = list3.FindActivity(list3[0].ActivityValue);
                if (idx < 0) {
                    logger.Info("Tester:5: FindActivity(list2[0].ActivityValue) failed, returning false");
                    return false;
                }
                if (!list3.RemoveAt(idx)) {
                    logger.Info("Tester:6: list2.RemoveAt("+idx+") failed, returning false");
                    return false;
                }
                list3.Logit(LogLevel.Info, "", "Tester: After remove, list2:", IdLibrary.LogDocDepth.THIS_ONLY);
            } catch (Exception ex) {
                logger.Error("Tester: Build list section got ex: " + ex);
                return false;
            }

            try {
                // Round trip: list3 goes to disk, then ReadFile replaces list2's single item and
                // index with the two items and the index of 2 read back.
                if (!list3.WriteFile(fileName)) {
                    logger.Info("Tester:7: list2 WriteFile(" + fileName + ") failed, returning false");
                    return false;
                }
                if (!list2.ReadFile(fileName)) {
                    logger.Info("Tester:8: ReadFile(" + fileName + ") failed, returning false");
                    return false;
                }
                list2.Logit(LogLevel.Info, "", "Tester:9: Read " + fileName + ":", IdLibrary.LogDocDepth.LIST_CONTENTS);
            } catch (Exception ex) {
                logger.Error("Tester: Read/Write list section got ex: " + ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Three items from the same sample number: 1, 2 or 3 select that sample, and any other
        /// value uses sample -1. The current index is set to 1, the second item.
        /// </summary>
        public static ShipActivityList BuildSample(int aValue) {
            ShipActivityItem item;
            ShipActivityList alist = new ShipActivityList(new List<ShipActivityItem>(), 1);
            if (aValue == 1 || aValue == 2 || aValue == 3) {
                item = ShipActivityItem.BuildSample(aValue);
                alist.AddItem(item);
                item = ShipActivityItem.BuildSample(aValue);
                alist.AddItem(item);
                item = ShipActivityItem.BuildSample(aValue);
                alist.AddItem(item);
            } else {
                item = ShipActivityItem.BuildSample(-1);
                alist.AddItem(item);
                item = ShipActivityItem.BuildSample(-1);
                alist.AddItem(item);
                item = ShipActivityItem.BuildSample(-1);
                alist.AddItem(item);
            }
            return alist;
        }

        public bool UpdateSample() {
            logger.Trace("UpdateSample:1:");
            foreach (ShipActivityItem it in mTheList) {
                // Stops at the first item whose UpdateSample returns false. Earlier items are
                // already updated and later ones are left as they were.
                if (!it.UpdateSample()) return false;
            }
            return true;
        }

        /// <summary>
        /// Calls Reset first, so calling Build again replaces the whole table. It adds eight
        /// entries, one per activity, each pairing an activity with one equipment type and three
        /// personnel types. DODGE_FIRE uses the impulse drive like IMPULSE_MOVE, and FIX_THINGS
        /// needs no equipment.
        /// </summary>
        public void Build() {
            Reset();
            mTheList.Add(new ShipActivityItem(Utility.ShipActivity.FIRE_ALIENDEVICE, EquipmentItem.EquipmentType.ADEVICE, PersonnelItem.PersType.ENGINEER, PersonnelItem.PersType.SCIENCE, PersonnelItem.PersType.DOCTOR));
            mTheList.Add(new ShipActivityItem(Utility.ShipActivity.FIRE_PHASERS, EquipmentItem.EquipmentType.PHASERS, PersonnelItem.PersType.ENGINEER, PersonnelItem.PersType.WEAPONS, PersonnelItem.PersType.SCIENCE));
            mTheList.Add(new ShipActivityItem(Utility.ShipActivity.FIRE_TORPEDOES, EquipmentItem.EquipmentType.TORPEDOES, PersonnelItem.PersType.ENGINEER, PersonnelItem.PersType.WEAPONS, PersonnelItem.PersType.SCIENCE));
            mTheList.Add(new ShipActivityItem(Utility.ShipActivity.IMPULSE_MOVE, EquipmentItem.EquipmentType.IMPULSE_DRIVE, PersonnelItem.PersType.ENGINEER, PersonnelItem.PersType.NAVIGATOR, PersonnelItem.PersType.ENGINEER));
            mTheList.Add(new ShipActivityItem(Utility.ShipActivity.WARP_MOVE, EquipmentItem.EquipmentType.WARP_DRIVE, PersonnelItem.PersType.ENGINEER, PersonnelItem.PersType.NAVIGATOR, PersonnelItem.PersType.CAPTAIN));
            mTheList.Add(new ShipActivityItem(Utility.ShipActivity.DODGE_FIRE, EquipmentItem.EquipmentType.IMPULSE_DRIVE, PersonnelItem.PersType.ENGINEER, PersonnelItem.PersType.NAVIGATOR, PersonnelItem.PersType.CAPTAIN));
            mTheList.Add(new ShipActivityItem(Utility.ShipActivity.HEAL_CREW, EquipmentItem.EquipmentType.SICK_BAY, PersonnelItem.PersType.ENGINEER, PersonnelItem.PersType.DOCTOR, PersonnelItem.PersType.CREW));
            mTheList.Add(new ShipActivityItem(Utility.ShipActivity.FIX_THINGS, EquipmentItem.EquipmentType.NONE, PersonnelItem.PersType.SCIENCE, PersonnelItem.PersType.ENGINEER, PersonnelItem.PersType.SCIENCE));
        }

        public void FillActivityTab(Grid aActivityGrid) {
            for (int i = 0; i < GetCount(); i++) {
                // Items go in rows from 2 on, one row per item, so the grid needs at least count +
                // 2 row definitions, which is ten for Build's eight entries. On a short grid the
                // rows already filled stay, an error box is shown and the rest are skipped.
                if (i+2 >= aActivityGrid.RowDefinitions.Count) {
                    ResultBox.ShowError("Not enough rows in activity tab");
                    return;
                }
                ShipActivityItem si = mTheList[i];
                // Columns 1 to 4 take the activity, personnel type, boost personnel type and
                // equipment type. Column 0 and rows 0 and 1 are not touched here.
                AddEntry(aActivityGrid, ShipActivityItem.ToActivityString(si.ActivityValue),      i + 2, 1, Brushes.Purple);
                AddEntry(aActivityGrid, PersonnelItem.ToTypeString(si.PersonnelTypeValue),        i + 2, 2, Brushes.DarkGreen);
                AddEntry(aActivityGrid, PersonnelItem.ToTypeString(si.BoostPersonnelTypeValue),   i + 2, 3, Brushes.DarkGreen);
                AddEntry(aActivityGrid, EquipmentItem.ToTypeString(si.EquipmentTypeValue), i + 2, 4, Brushes.DarkBlue);
            }
        }
        /// <summary>
        /// Adds one bold 24-point label to the given cell. Each call adds a new child and nothing
        /// clears earlier ones.
        /// </summary>
        private void AddEntry(Grid aActivityGrid, string aValue, int aRow, int aCol, Brush aBrush) {
            TextBlock tb = new TextBlock();
            tb.Text = aValue;
            tb.FontSize = 24;
            tb.FontWeight = System.Windows.FontWeights.Bold;
            tb.Foreground = aBrush;
            tb.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            tb.Margin = new System.Windows.Thickness(5, 0, 0, 5);
            Grid.SetRow(tb, aRow);
            Grid.SetColumn(tb, aCol);
            aActivityGrid.Children.Add(tb);
        }

        /// <summary>
        /// Returns a multiplier for how well aShip performs aActivity, built from its equipment and
        /// personnel through the activity's entry. For phaser and torpedo fire it also subtracts
        /// half of the target's dodge modifier above 1. Example: attacker 1.3 and target dodge 1.4
        /// give 1.3 - 0.4 / 2 = 1.1.
        /// </summary>
        public double GetShipActivityModifier(ShipItem aShip, ShipItem aTarget, Utility.ShipActivity aActivity) {
            ShipActivityItem si = GetActivity(aActivity);
            if (si == null) {
                logger.Error("SAL.GetShipActivityModifier: Unknown Activity Type " + aActivity);
                // An unknown activity gives the neutral multiplier 1 after logging an error.
                return 1;
            }
            double mult = si.GetEquipPersModifiers(aShip);

            if (aActivity == Utility.ShipActivity.FIRE_PHASERS || aActivity == Utility.ShipActivity.FIRE_TORPEDOES) {
                double tmp;
                ShipActivityItem tsai = GetActivity(Utility.ShipActivity.DODGE_FIRE);
                if (tsai == null) {
                    // Without a DODGE_FIRE entry, the target's dodging has no effect.
                    tmp = 0;
                } else {
                    tmp = tsai.GetEquipPersModifiers(aTarget) - 1;
                }
                // A target dodge modifier below 1 makes tmp negative and so raises the attacker's
                // multiplier.
                mult -= tmp / 2;
            }

            return mult;
        }

        /// <summary>
        /// Lets the DODGE_FIRE regular and boost person each lower an incoming hit by one HitType
        /// step. Each must be at least WEAK, hold more than 630 points and see the hit still above
        /// GLANCE. The boost person goes first, so the regular check sees the lowered hit. Example:
        /// a hit one step above GLANCE is lowered to GLANCE by the boost person, and the regular
        /// person keeps his points.
        /// </summary>
        public Utility.HitType AttemptDodgeHit(Utility.HitType aHType, Action<string, Brush> aAddMessage) {
            ShipActivityItem si = GetActivity(Utility.ShipActivity.DODGE_FIRE);
            // Both people are looked up in Utility.Work by personnel type. Either may be null,
            // which counts as no miracle.
            PersonnelItem rpi = Utility.Work.GetEnterprisePersonnel(si.PersonnelTypeValue);
            PersonnelItem bpi = Utility.Work.GetEnterprisePersonnel(si.BoostPersonnelTypeValue);
            Utility.HitType theHit = aHType;
            bool boostDidMiracle = bpi != null && bpi.PersLevelValue >= PersonnelItem.PersLevelType.WEAK && bpi.MiraclePoints > DODGEFIRE_MIRACLE_COST && theHit > Utility.HitType.GLANCE;
            if (boostDidMiracle) {
                theHit--;
                bpi.MiraclePoints -= DODGEFIRE_MIRACLE_COST;
            }
            bool regDidMiracle = rpi != null && rpi.PersLevelValue >= PersonnelItem.PersLevelType.WEAK && rpi.MiraclePoints > DODGEFIRE_MIRACLE_COST && theHit > Utility.HitType.GLANCE;
            if (regDidMiracle) {
                theHit--;
                rpi.MiraclePoints -= DODGEFIRE_MIRACLE_COST;
            }
            // Non-short-circuit & on two bools already computed simply means both. The joint
            // message names the boost person first.
            if (regDidMiracle & boostDidMiracle) {
                aAddMessage(DodgeFireMessage(bpi, rpi), Brushes.Green);
            } else if (regDidMiracle) {
                aAddMessage(DodgeFireMessage(rpi), Brushes.Green);
            } else if (boostDidMiracle) {
                aAddMessage(DodgeFireMessage(bpi), Brushes.Green);
            }
            return theHit;
        }

        /// <summary>
        /// Builds the text for a dodge miracle. Two names give a joint line and two nulls give a
        /// generic one. Otherwise captains and navigators get one of two lines, since Next(100)
        /// &gt; 70 holds for 29 of the 100 values. Other people get their type name.
        /// </summary>
        private string DodgeFireMessage(PersonnelItem pri, PersonnelItem sec = null) {
            string name = pri?.NameValue;
            string name2 = sec?.NameValue;
            if (name != null && name2 != null) {
                return name + " and " + name2 + " pull a tricky maneuver to reduce the hit.";
            } else if (name == null && name2 == null) {
                return "Unknown person reduces the hit.";
            } else {
                PersonnelItem.PersType pt = pri.PersValue;
                switch (pt) {
                    case PersonnelItem.PersType.CAPTAIN:
                        if (Utility.rnd.Next(100) > 70) {
                            return pri.RankName() + " bellows orders.";
                        } else {
                            return pri.RankName() + " orders evasive action.";
                        }
                    case PersonnelItem.PersType.NAVIGATOR:
                        if (Utility.rnd.Next(100) > 70) {
                            return pri.RankName() + " spins the ship, reducing the hit.";
                        } else {
                            return pri.RankName() + " does a last moment maneuver to reduce the hit.";
                        }
                    default:
                        return pri.PersValue + " reduces the hit.";
                }
            }
        }
        /// <summary>
        /// Counterpart of AttemptDodgeHit for attacks: the regular and boost person for aActivity
        /// may raise the outgoing hit. Against a KSUPPLY target the cost is halved, and a regular
        /// miracle sets the hit to GLANCE instead. Example on a normal target: with both people
        /// able, a hit one step below HEAVY rises once for the boost person. It rises once more for
        /// the regular person if it is still below CRITICAL.
        /// </summary>
        public Utility.HitType AttemptIncreaseHit(Utility.HitType aHType, Utility.ShipActivity aActivity, Action<string, Brush> aAddMessage, ShipItem aTgtShip) {
            ShipActivityItem si = GetActivity(aActivity);
            // Unlike the other miracle methods, this one tolerates a missing entry: both people
            // become null, and the hit comes back unchanged with no message.
            PersonnelItem rpi = si == null ? null : Utility.Work.GetEnterprisePersonnel(si.PersonnelTypeValue);
            PersonnelItem bpi = si == null ? null : Utility.Work.GetEnterprisePersonnel(si.BoostPersonnelTypeValue);
            Utility.HitType theHit = aHType;
            int miraclecost = INCREASEHIT_MIRACLE_COST;
            bool tgtIsKSupply = false;
            if (aTgtShip != null && aTgtShip.TypeValue == ShipItem.ContentType.KSUPPLY) {
                tgtIsKSupply = true;
                // Integer halving: 630 becomes 315.
                miraclecost /= 2;
            }
            // The boost person goes first, can raise the hit only while it is below HEAVY, and
            // changes nothing for a KSUPPLY target. boostDidMiracle can still be true for that target, so
            // it still picks which message is shown.
            bool boostDidMiracle = bpi != null && bpi.PersLevelValue >= PersonnelItem.PersLevelType.WEAK && bpi.MiraclePoints > miraclecost && theHit < Utility.HitType.HEAVY;
            if (boostDidMiracle && !tgtIsKSupply) {
                theHit++;
                bpi.MiraclePoints -= miraclecost;
            }
            // This is checked after the boost step, so it sees the hit already raised. The
            // non-KSUPPLY cap is CRITICAL, one level past the boost cap.
            bool regDidMiracle = rpi != null && rpi.PersLevelValue >= PersonnelItem.PersLevelType.WEAK && rpi.MiraclePoints > miraclecost && (!tgtIsKSupply && theHit < Utility.HitType.CRITICAL || tgtIsKSupply);
            if (regDidMiracle) {
                if (tgtIsKSupply) {
                    // On a KSUPPLY target the regular miracle replaces the hit with GLANCE
                    // whatever it was. If the actor is the weapons officer, the message reads as a
                    // disabling shot.
                    theHit = Utility.HitType.GLANCE;
                } else {
                    theHit++;
                }
                rpi.MiraclePoints -= miraclecost;
            }
            if (regDidMiracle & boostDidMiracle) {
                aAddMessage(IncreaseHitMessage(tgtIsKSupply, bpi, rpi), Brushes.Green);
            } else if (regDidMiracle) {
                aAddMessage(IncreaseHitMessage(tgtIsKSupply, rpi), Brushes.Green);
            } else if (boostDidMiracle) {
                aAddMessage(IncreaseHitMessage(tgtIsKSupply, bpi), Brushes.Green);
            }
            return theHit;
        }
        /// <summary>
        /// Builds the text for an increase miracle. disableTgt changes only the weapons officer's
        /// text, to the disabling-shot line. The other branches follow the same pattern as
        /// DodgeFireMessage.
        /// </summary>
        private string IncreaseHitMessage(bool disableTgt, PersonnelItem pri, PersonnelItem sec = null) {
            string name = pri?.NameValue;
            string name2 = sec?.NameValue;
            if (name != null && name2 != null) {
                return name + " and " + name2 + " do a brilliant tactic to increase the hit.";
            } else if (name == null && name2 == null) {
                return "Unknown person increases the hit.";
            } else { 
                PersonnelItem.PersType pt = pri.PersValue;
                switch (pt) {
                    case PersonnelItem.PersType.WEAPONS:
                        if (disableTgt) {
                            return pri.RankName() + " fires a disabling shot into target's engines.";
                        } else if (Utility.rnd.Next(100) > 70) {
                            return pri.RankName() + " leads the target perfectly for increased damage.";
                        } else {
                            return pri.RankName() + " precisely aims for an increased hit.";
                        }
                    case PersonnelItem.PersType.SCIENCE:
                        if (Utility.rnd.Next(100) > 70) {
                            return pri.RankName() + " places the shot between shield boundaries.";
                        } else {
                            return pri.RankName() + " logically deduces the enemy's weakness.";
                        }
                    case PersonnelItem.PersType.DOCTOR:
                        if (Utility.rnd.Next(100) > 70) {
                            return pri.RankName() + " does something illogical.";
                        } else {
                            return pri.RankName() + " applies his biology knowledge.";
                        }
                    default:
                        return pri.PersValue + " increases the hit.";
                }
            }
        }

        // Returns dist, reduced if there was a miracle.
        public int CheckWarpMiracle(int dist, Action<string, Brush> aAddMessage) {
            // Needs a WARP_MOVE entry. Unlike the dodge and heal checks, no personnel level is
            // tested here, only points.
            ShipActivityItem si = GetActivity(Utility.ShipActivity.WARP_MOVE);
            PersonnelItem rpi = Utility.Work.GetEnterprisePersonnel(si.PersonnelTypeValue);
            PersonnelItem bpi = Utility.Work.GetEnterprisePersonnel(si.BoostPersonnelTypeValue);
            int bdisc = 0;
            int rdisc = 0;
            // Each person with more than 630 points spends them for a 20 percent cut, so the total
            // is 0, 20 or 40.
            if (rpi != null && rpi.MiraclePoints > WARP_MIRACLE_COST) {
                rdisc = 20;
                rpi.MiraclePoints -= WARP_MIRACLE_COST;
            }
            if (bpi != null && bpi.MiraclePoints > WARP_MIRACLE_COST) {
                bdisc = 20;
                bpi.MiraclePoints -= WARP_MIRACLE_COST;
            }
            int totaldiscount = rdisc + bdisc;
            // With no miracle, dist comes back unchanged and no message is sent.
            if (totaldiscount < 1) return dist;
            if (bdisc > 0 && rdisc > 0) {
                aAddMessage(EnhanceWarpMessage(totaldiscount, bpi, rpi), Brushes.Green);
            } else if (bdisc > 0) {
                aAddMessage(EnhanceWarpMessage(totaldiscount, bpi), Brushes.Green);
            } else {
                aAddMessage(EnhanceWarpMessage(totaldiscount, rpi), Brushes.Green);
            }
            // The floating-point result is cut toward zero. Examples: dist 100 with both people
            // gives 100 - 40 = 60, and dist 7 with one person gives 7 - 1.4 = 5.6, returned as 5.
            return (int)(dist - ((dist * totaldiscount) / 100.0));
        }

        /// <summary>
        /// Builds the travel text with the percent. Personnel types without a case get a fixed
        /// default line.
        /// </summary>
        private string EnhanceWarpMessage(int totaldiscount, PersonnelItem pri, PersonnelItem sec = null) {
            string name = pri?.NameValue;
            string name2 = sec?.NameValue;
            if (name != null && name2 != null) {
                return name + " and " + name2 + " working together cut " + totaldiscount + "% off travel time.";
            } else if (name == null && name2 == null) {
                return "Unknown person cuts " + totaldiscount + "% off travel time.";
            } else {
                PersonnelItem.PersType pt = pri.PersValue;
                switch (pt) {
                    case PersonnelItem.PersType.NAVIGATOR:
                        if (Utility.rnd.Next(100) > 70) {
                            return pri.RankName() + "'s precise piloting cuts " + totaldiscount + "% off travel time.";
                        } else {
                            return pri.RankName() + "'s skill at navigation cuts " + totaldiscount + "% off travel time.";
                        }
                    case PersonnelItem.PersType.ENGINEER:
                        if (Utility.rnd.Next(100) > 70) {
                            return pri.RankName() + " twiddles knobs to cut " + totaldiscount + "% off travel time.";
                        } else {
                            return pri.RankName() + " tunes the warp drive to cut " + totaldiscount + "% off travel time.";
                        }
                    case PersonnelItem.PersType.CAPTAIN:
                        if (Utility.rnd.Next(100) > 70) {
                            return pri.RankName() + " acts decisively to cut " + totaldiscount + "% off travel time.";
                        } else {
                            return pri.RankName() + " uses his experience to cut " + totaldiscount + "% off travel time.";
                        }
                    default:
                        return "Default person cuts " + totaldiscount + "% off travel time.";
                }
            }
        }

        /// <summary>
        /// Runs the medical miracle, then the engineering one, for one turn, using the personnel
        /// and equipment of the given ship.
        /// </summary>
        public void CheckMiracle(ShipItem enterprise, Action<string, Brush> aAddMessage) {
            CheckMedicalMiracle(enterprise.PersonnelValue, aAddMessage);
            CheckEngineeringMiracle(enterprise.EquipmentValue, aAddMessage);
        }

        /// <summary>
        /// The cost is cut by half the crew's racial bonus for HEAL_CREW, clamped to between 10 and
        /// 90 percent off. Example: a bonus of 0.5 gives 25 percent, so 630 - 157 = 473, and a
        /// bonus of 0 still takes 10 percent, giving 567. With no crew list the cost stays 630. The
        /// boost person heals before the regular one, and both pay the same cost.
        /// </summary>
        public void CheckMedicalMiracle(PersonnelList aList, Action<string, Brush> aAddMessage) {
            ShipActivityItem si = GetActivity(Utility.ShipActivity.HEAL_CREW);

            PersonnelItem rpi = Utility.Work.GetEnterprisePersonnel(si.PersonnelTypeValue);
            PersonnelItem bpi = Utility.Work.GetEnterprisePersonnel(si.BoostPersonnelTypeValue);
            PersonnelList shipCrew = aList.GetCrew();
            int regMirCost = HEAL_MIRACLE_COST;
            if (shipCrew != null) {
                double pct = si.GetRacialBonusForActivity(Utility.ShipActivity.HEAL_CREW, shipCrew) / 2.0;
                if (pct < .1) pct = .1;
                if (pct > .9) pct = .9;
                regMirCost -= (int)(regMirCost * pct);
            }
            int boostMirCost = regMirCost;

            DoHealing(bpi, boostMirCost, aList, aAddMessage);
            DoHealing(rpi, regMirCost, aList, aAddMessage);
        }

        /// <summary>
        /// Anyone above UNCONSCIOUS gives one free heal and then, only with more points than the cost, one
        /// paid heal. extra is computed before the free heal, and the free heal spends no points.
        /// </summary>
        private void DoHealing(PersonnelItem healer, int mirCost, PersonnelList aList, Action<string, Brush> aAddMessage) {
            bool canAct = healer != null && healer.PersLevelValue > PersonnelItem.PersLevelType.UNCONSCIOUS;
            bool extra = canAct && healer.MiraclePoints > mirCost;
            if (canAct) {
                HealOneGroup(healer, aList, -1, aAddMessage);
                if (extra) HealOneGroup(healer, aList, mirCost, aAddMessage);
            }
        }
        private void HealOneGroup(PersonnelItem aPi, PersonnelList aList, int aMirCost, Action<string, Brush> aAddMessage) {
            // Walks the list in order. A CREW entry is not healed itself, but its SubItems are.
            // The walk stops after the first person healed, so one call heals at most one person.
            foreach (PersonnelItem sii in aList) {
                if (sii.PersValue == PersonnelItem.PersType.CREW) {
                    foreach (PersonnelItem ssi in sii.SubItems) {
                        if (CheckOneGroup(aPi, ssi, aMirCost, aAddMessage)) return;
                    }
                } else {
                    if (CheckOneGroup(aPi, sii, aMirCost, aAddMessage)) return;
                }
            }
        }
        /// <summary>
        /// People already at their max level are skipped. A free heal (cost &lt; 0) only lifts
        /// someone from UNCONSCIOUS to WEAK. A paid heal lifts anyone below max straight to max and charges
        /// the healer.
        /// </summary>
        private bool CheckOneGroup(PersonnelItem aPi, PersonnelItem pi, int aMirCost, Action<string, Brush> aAddMessage) {
            if (pi.PersLevelMaxValue <= pi.PersLevelValue) return false;
            if (aMirCost < 0) {
                if (pi.PersLevelValue == PersonnelItem.PersLevelType.UNCONSCIOUS) {
                    pi.PersLevelValue = PersonnelItem.PersLevelType.WEAK;
                    aAddMessage(aPi.GetHealMessage(pi), Brushes.Black);
                    return true;
                }
            } else {
                aPi.MiraclePoints -= aMirCost;
                pi.PersLevelValue = pi.PersLevelMaxValue;
                aAddMessage("Rushing, " + aPi.GetHealMessage(pi), Brushes.Green);
                return true;
            }
            // False lets HealOneGroup move on, for example when a free heal finds someone WEAK who
            // is below max.
            return false;
        }

        /// <summary>
        /// Same cost formula as CheckMedicalMiracle, for FIX_THINGS. The crew is taken from
        /// Utility.Work.Ships.GetEnterprise() rather than from the list passed in. Here the regular
        /// person repairs before the boost person.
        /// </summary>
        public void CheckEngineeringMiracle(EquipmentList aList, Action<string, Brush> aAddMessage) {
            ShipActivityItem si = GetActivity(Utility.ShipActivity.FIX_THINGS);
            PersonnelItem rpi = Utility.Work.GetEnterprisePersonnel(si.PersonnelTypeValue);
            PersonnelItem bpi = Utility.Work.GetEnterprisePersonnel(si.BoostPersonnelTypeValue);
            PersonnelList shipCrew = Utility.Work.Ships.GetEnterprise().PersonnelValue.GetCrew();
            int regMirCost = FIX_MIRACLE_COST;
            if (shipCrew != null) {
                double pct = si.GetRacialBonusForActivity(Utility.ShipActivity.FIX_THINGS, shipCrew) / 2.0;
                if (pct < .1) pct = .1;
                if (pct > .9) pct = .9;
                regMirCost -= (int)(regMirCost * pct);
            }
            int boostMirCost = regMirCost;

            DoRepair(rpi, regMirCost, aList, aAddMessage);
            DoRepair(bpi, boostMirCost, aList, aAddMessage);
        }

        /// <summary>
        /// Same pattern as DoHealing: a free pass, then a paid pass only if the repairer held more
        /// points than the cost before starting.
        /// </summary>
        private void DoRepair(PersonnelItem repairer, int mirCost, EquipmentList aList, Action<string, Brush> aAddMessage) {
            bool canAct = repairer != null && repairer.PersLevelValue > PersonnelItem.PersLevelType.UNCONSCIOUS;
            bool extra = canAct && repairer.MiraclePoints > mirCost;
            if (canAct) {
                FixOneSystem(repairer, aList, -1, aAddMessage);
                if (extra) FixOneSystem(repairer, aList, mirCost, aAddMessage);
            }
        }
        private void FixOneSystem(PersonnelItem aPi, EquipmentList aList, int aMirCost, Action<string, Brush> aAddMessage) {
            // Works on the first item that needs work and then returns, so each pass touches at
            // most one system.
            foreach (EquipmentItem eit in aList) {
                // A free pass repairs only up to ORDINARY, unless a miracle was used on the item
                // before, in which case it repairs to max. A paid pass always aims at max.
                EquipmentItem.EquipLevelType targetLevel = aMirCost >= 0 || eit.MiracleUsed ? eit.EquipMaxLevelValue : EquipmentItem.EquipLevelType.ORDINARY;
                if (targetLevel > eit.EquipLevelValue) {
                    // A free pass needs ticks left to count down, so it passes over an item below
                    // ORDINARY with zero ticks. A paid pass also takes an item below max that has
                    // no ticks.
                    if (eit.TicksToRepair > 0 || (eit.EquipLevelValue < eit.EquipMaxLevelValue && aMirCost >= 0)) {
                        if (aMirCost < 0) {
                            // Free pass: one tick of work.
                            eit.TicksToRepair--;
                        } else {
                            eit.MiracleUsed = true;
                            targetLevel = eit.EquipMaxLevelValue;
                            aPi.MiraclePoints -= aMirCost;
                            // Paid pass: three ticks at once, never below zero. Example: 5 ticks
                            // become 2, so the item is not yet fixed; 2 ticks become 0, so it is
                            // fixed now.
                            eit.TicksToRepair -= 3;
                            if (eit.TicksToRepair < 0) eit.TicksToRepair = 0;
                        }
                        if (eit.TicksToRepair == 0) {
                            // Done: the level jumps straight to the target. A paid pass has set
                            // MiracleUsed, so later free passes on this item also aim at max.
                            eit.EquipLevelValue = targetLevel;
                            if (aMirCost > 0) {
                                aAddMessage("Rushing, " + aPi.GetRepairMessage(eit), Brushes.Green);
                            } else {
                                aAddMessage(aPi.GetRepairMessage(eit), Brushes.Green);
                            }
                        } else {
                            string repairer = aPi.RankName();
                            // A RankName of unused is shown as Crew.
                            if (repairer == "unused") repairer = "Crew";
                            // Unfinished free work sends no message; only a paid pass reports
                            // progress.
                            if (aMirCost > 0) {
                                aAddMessage(repairer + " rushes repairs on " + eit.NameValue, Brushes.Black);
                            }
                        }
                        return;
                    }
                }
            }
        }
    }
}
