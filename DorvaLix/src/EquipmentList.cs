/*
 * Holds a ship's equipment as a list of EquipmentItem objects plus a selected index, and offers
 * lookups, copying, XML file storage and game actions on that list. Lookups by id, type or level
 * scan the list in order and return the first match. Set and AddItem rebuild each incoming item
 * through the EquipmentItem(EquipmentItem) constructor, while AddOrIncrementItem and the
 * TheListValue setter store objects as given. Starbase repair, promotion, stock changes and the
 * starting complement all find items by type through GetEquipType or List.Find. ReadFile loads
 * through FromXML and then Set, replacing the current contents only after parsing succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Windows.Media;
using NLog;
using WpfGameLib;
using static WpfGameLib.IdLibrary;

namespace DorvaLix
{
    /// <summary>
    /// XmlSerializer writes only the public read/write properties TheListValue and CurIdxValue; the
    /// static fields and the indexer are not part of the XML.
    /// </summary>
    [Serializable()]
    public class EquipmentList
    {
        //
        // Static variables
        //
        public static string CLASS_NAME = typeof(EquipmentList).ToString();
        /// <summary>
        /// One logger is shared by all instances; LogitDetailToString checks its enabled level
        /// before building any text.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        //
        // member data
        //
        private List<EquipmentItem> mTheList;  // List of Equipment.
        /// <summary>
        /// Reset sets this to -1 for no selection, and no method keeps it in range, so readers such
        /// as GetCurrentItem check the bounds themselves.
        /// </summary>
        private int mCurIdx;          // Currently selected item in list.

        //
        // public accessors
        //
        public List<EquipmentItem> TheListValue
        {
            // The getter hands out the live list, so callers can change the contents directly.
            get { return mTheList; }
            // Unlike Set, the setter stores the caller's list itself, not a copy; XmlSerializer
            // also fills the object through this property.
            set { mTheList = value; }
        }
        public int CurIdxValue
        {
            get { return mCurIdx; }
            set { mCurIdx = value; }
        }

        //
        // Indexer,
        //
        [XmlIgnore]
        public EquipmentItem this[int index]
        {
            get
            {
                // An out-of-range index gives null on read, and a write to it is dropped without
                // error, so callers must check for null rather than catch an exception.
                if (index < 0 || index >= mTheList.Count)
                {
                    return null;
                }
                return mTheList[index];
            }
            set
            {
                if (index < 0 || index >= mTheList.Count)
                {
                    return;
                }
                mTheList[index] = value;
            }
        }

        //
        //
        // Constructors
        //
        public EquipmentList()
        {
            // XmlSerializer needs this parameterless constructor; Reset gives it an empty list and
            // index -1 before the XML values are applied.
            Reset();
        }
        public EquipmentList(List<EquipmentItem> aTheList, int aCurIdx)
        {
            // The items are rebuilt, and aCurIdx is stored without checking it against the list
            // size.
            Set(aTheList, aCurIdx);
        }
        public EquipmentList(EquipmentList aItem)
        {
            // Copies another list through Set, so later changes to either list do not change the
            // other's membership.
            Set(aItem);
        }
        //
        //
        //
        public void Reset()
        {
            mTheList = new List<EquipmentItem>();
            mCurIdx = -1;
        }
        //
        //
        //
        public void Set(List<EquipmentItem> aTheList, int aCurIdx)
        {
            // A fresh list is made so the caller's list is never shared; each element is rebuilt
            // rather than stored as the same object.
            mTheList = new List<EquipmentItem>();
            foreach (EquipmentItem item in aTheList)
            {
                mTheList.Add(new EquipmentItem(item));
            }
            // The index is not checked, so a value of 2 with an empty list is kept as 2, and
            // GetCurrentItem then returns null.
            mCurIdx = aCurIdx;
        }
        //
        //
        //
        public void Set(EquipmentList aFrom)
        {
            // Reading aFrom.mTheList first means a null aFrom throws here, before any field of
            // this object is changed.
            mTheList = new List<EquipmentItem>(aFrom.mTheList.Count);
            foreach (EquipmentItem item in aFrom.mTheList)
            {
                mTheList.Add(new EquipmentItem(item));
            }
            mCurIdx = aFrom.mCurIdx;
        }
        //
        //
        //
        public void AddItem(EquipmentItem item)
        {
            // A new EquipmentItem is built from the argument, so the caller's object itself is
            // never placed in the list.
            mTheList.Add(new EquipmentItem(item));
        }
        //
        //
        //
        public int GetCount()
        {
            return mTheList.Count;
        }
        //
        //
        //
        public EquipmentItem GetItem(int idx)
        {
            // Same bounds rule as the indexer getter: null for any index outside 0 to Count-1.
            if (idx < 0 || idx >= mTheList.Count)
            {
                return null;
            }
            return (mTheList[idx]);
        }
        //
        //
        //
        public bool RemoveAt(int aIdx)
        {
            // Elements after aIdx shift down by one; mCurIdx is not adjusted, so it may then refer
            // to a different item or lie past the end.
            if (aIdx < 0 || aIdx >= mTheList.Count)
            {
                return false;
            }
            mTheList.RemoveAt(aIdx);
            return true;
        }
        //
        //
        //
        public System.Collections.IEnumerator GetEnumerator()
        {
            // Yields the live items so foreach works on this class; as with any List<T>, adding or
            // removing items during the loop makes the enumerator throw.
            foreach (var line in mTheList)
            {
                yield return line;
            }
        }
        //
        //
        //
        public int FindId(int aValue)
        {
            // The find methods here return the index of the first match and the get methods the
            // item itself; both scan from index 0, so with duplicate ids, types or levels the
            // earliest entry wins, and no match gives -1 or null.
            for (int idx = 0; idx < mTheList.Count; idx++)
            {
                if (mTheList[idx].IdValue == aValue)
                {
                    return (idx);
                }
            }
            return (-1);
        }
        //
        //
        //
        public EquipmentItem GetId(int aValue)
        {
            foreach (EquipmentItem item in mTheList)
            {
                if (item.IdValue == aValue)
                {
                    return (item);
                }
            }
            return (null);
        }
        //
        //
        //
        public int FindEquipType(EquipmentItem.EquipmentType aValue)
        {
            for (int idx = 0; idx < mTheList.Count; idx++)
            {
                if (mTheList[idx].EquipTypeValue == aValue)
                {
                    return (idx);
                }
            }
            return (-1);
        }
        //
        //
        //
        public EquipmentItem GetEquipType(EquipmentItem.EquipmentType aValue)
        {
            foreach (EquipmentItem item in mTheList)
            {
                if (item.EquipTypeValue == aValue)
                {
                    return (item);
                }
            }
            return (null);
        }
        //
        //
        //
        public int FindLevel(EquipmentItem.EquipLevelType aValue)
        {
            for (int idx = 0; idx < mTheList.Count; idx++)
            {
                if (mTheList[idx].EquipLevelValue == aValue)
                {
                    return (idx);
                }
            }
            return (-1);
        }
        //
        //
        //
        public EquipmentItem GetLevel(EquipmentItem.EquipLevelType aValue)
        {
            foreach (EquipmentItem item in mTheList)
            {
                if (item.EquipLevelValue == aValue)
                {
                    return (item);
                }
            }
            return (null);
        }
        //
        //
        //
        public EquipmentItem GetCurrentItem()
        {
            // With mCurIdx at -1 after Reset, or beyond the end after a removal, this returns null
            // instead of throwing.
            if (mCurIdx < 0 || mCurIdx >= mTheList.Count)
            {
                return (null);
            }
            return (mTheList[mCurIdx]);
        }
        //
        //
        //
        public static string ToStringP(PersonnelList aValue)
        {
            // Static helper that formats a PersonnelList, giving the text "null" for a null
            // argument instead of throwing.
            if (aValue == null)
            {
                return "null";
            }
            return (aValue.ToString());
        }
        //
        //
        //
        public override string ToString()
        {

            // Only the item count is shown, not the items, and a null list prints as "null" rather
            // than throwing.
            return ("mTheList= " + (mTheList == null ? "null" : "(Cnt=" + mTheList.Count + ")") + ", mCurIdx=" + mCurIdx);
        }
        //
        //
        //
        public void Logit(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
        {
            // The string is built even when it will not be emitted, but LogitDetailToString
            // returns an empty string early in that case.
            string s = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel, s);
            return;
        }
        //
        //
        //
        public string LogitDetailToString(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
        {

            // When the logger would drop aLevel, no text is built at all.
            if (!IdLibrary.WithinLoggerLevel(logger, aLevel))
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            string s;

            // THIS_ONLY depth gives the one-line header only. For item lines, LIST_CONTENTS passes
            // LIST_CONTENTS on, LIST_ITEM_CONTENTS logs items at LIST_ITEMS, and LIST_ITEMS logs
            // items at THIS_ONLY. Any other depth prints "unknown" for each item.
            if (aDepth == LogDocDepth.THIS_ONLY)
            {
                sb.Append(aIndent + aHeader + " PersonnelList. CurIdx=" + mCurIdx + ", item count=" + mTheList.Count + ":");
                return (sb.ToString());
            }

            // For list depths the output begins with a line break, so the header and each item,
            // indented four more spaces, sit on their own lines.
            sb.AppendLine();
            sb.AppendLine(aIndent + aHeader + " PersonnelList. CurIdx=" + mCurIdx + ", item count=" + mTheList.Count + " (" + aDepth + "):");
            for (int i = 0; i < mTheList.Count; i++)
            {
                switch (aDepth)
                {
                    case LogDocDepth.LIST_CONTENTS:
                        s = (mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "["+i+"]:", aDepth));
                        break;
                    case LogDocDepth.LIST_ITEM_CONTENTS:
                        s = (mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", LogDocDepth.LIST_ITEMS));
                        break;
                    case LogDocDepth.LIST_ITEMS:
                        s = (mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", LogDocDepth.THIS_ONLY));
                        break;
                    default:
                        s = ("unknown");
                        break;
                }
                sb.AppendLine(s);
            }
            sb.Append(aIndent + "    End of PersonnelList");
            return (sb.ToString());
        }
        //
        //
        //
        public string ToXML()
        {
            try
            {
                // Serializes the whole object through its public properties, giving one XML
                // document containing every item and the selected index.
                XmlSerializer serializer = new XmlSerializer(typeof(EquipmentList));
                StringWriter sw = new Utf8StringWriter();
                serializer.Serialize(sw, this);
                return (sw.ToString());
            }
            catch (Exception ex)
            {
                logger.Error("ToXML: Exception '"+ex+"'");
                // Any serializer failure is logged and rethrown wrapped, with the original
                // exception kept as the inner exception.
                throw new Exception("ToXML", ex);
            }
        }
        //
        //
        //
        public EquipmentList FromXML(string xml)
        {
            // This uses only its argument and never the current object's data; it returns a new
            // instance and leaves this one unchanged.
            EquipmentList t = null;
            // A null or empty string returns null without raising an exception, so callers must
            // handle a null result.
            if (xml != null && xml.Length > 0)
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(EquipmentList));
                    StringReader rdr = new StringReader(xml);
                    t = (EquipmentList)serializer.Deserialize(rdr);
                }
                catch (Exception e)
                {
                    logger.Error("FromXML: Got exception '" + e + "'");
                    throw new Exception("FromXML", e);
                }
            }
            return (t);
        }
        //
        //
        //
        public bool WriteFile(String fileName)
        {
            try
            {
                // StreamWriter creates the file or overwrites an existing one, and disposing it at
                // the end of the block flushes the text.
                using (StreamWriter fs = new StreamWriter(fileName))
                {
                    fs.Write(this.ToXML());
                }
            }
            catch (Exception ex)
            {
                // Failures, including those rethrown by ToXML, are logged at Info level and
                // reported only through the false return.
                logger.Info("WriteFile: Got exception '" + ex + "'");
                return false;
            }
            return true;
        }
        //
        //
        //
        public bool ReadFile(String fileName)
        {
            try
            {
                // The whole file is read into memory before parsing begins.
                StreamReader fs = new StreamReader(fileName);
                string xml = fs.ReadToEnd();
                fs.Close();
                // An empty file makes FromXML return null, and Set then throws on it; the catch
                // below turns that into a false return.
                EquipmentList newThing = FromXML(xml);
                // Set copies the parsed items into this object, so the contents are replaced only
                // after parsing succeeds, and any failure before this leaves the list as it was.
                Set(newThing);
            }
            catch (Exception ex)
            {
                logger.Info("ReadFile: Got exception '" + ex + "'");
                return false;
            }
            return true;
        }
        //
        //
        //
        public static bool Tester()
        {
            // The file name is relative, so the test file is written to the process's current
            // directory.
            string fileName = "testEquipment.xml";
            EquipmentList t1;
            EquipmentList t2;

            try //Build list section
            {
                logger.Info("");
                // Starts with an empty list and index 2, then adds one sample, so the index points
                // past the only item.
                t1 = new EquipmentList(new List<EquipmentItem>(), 2);
                EquipmentItem p11 = EquipmentItem.BuildSample(1);
                t1.AddItem(p11);
                logger.Info("Tester:2: 1 item list string=[" + t1.ToString() + "]");
                // t2 gets copies of t1's item and then two more samples, three items in all,
                // without changing t1.
                t2 = new EquipmentList(t1);
                EquipmentItem p21 = EquipmentItem.BuildSample(2);
                t2.AddItem(p21);
                EquipmentItem p22 = EquipmentItem.BuildSample(3);
                t2.AddItem(p22);
                t2.Logit(LogLevel.Info, "", "Tester:3: List2:", LogDocDepth.LIST_CONTENTS);
            }
            catch (Exception e)
            {
                logger.Error("Tester: Build list section got ex: " + e);
                return (false);
            }

            try //Delete first item section
            {
                t2.Logit(LogLevel.Info, "", "Tester:4: created list:", LogDocDepth.LIST_CONTENTS);
                // No item is expected to have id -1, so a match here counts as a test failure.
                int i = t2.FindId(-1);
                if (i >= 0)
                {
                    logger.Info("Tester: FindId(-1) succeeded, returning false");
                    return false;
                }
                // Looking up the first item's id must return index 0 or an earlier duplicate,
                // which is then removed, leaving two items.
                i = t2.FindId(t2[0].IdValue);
                if (i < 0)
                {
                    logger.Info("Tester:5: FindId(list2[0].IdValue) failed, returning false");
                    return (false);
                }
                if (!t2.RemoveAt(i))
                {
                    logger.Info("Tester:6: list2.RemoveAt(" + i + ") failed, returning false");
                    return false;
                }
                t2.Logit(LogLevel.Info, "", "Tester: After remove, list2:", LogDocDepth.THIS_ONLY);
            }
            catch (Exception e)
            {
                logger.Error("Tester: Build list section got ex: " + e);
                return (false);
            }

            try //Write/read section
            {
                if (!t2.WriteFile(fileName))
                {
                    logger.Info("Tester:7: list2 WriteFile(" + fileName + ") failed, returning false");
                    return (false);
                }
                // Reading back into t1 replaces its single item with the two written from t2,
                // checking the file round trip.
                if (!t1.ReadFile(fileName))
                {
                    logger.Info("Tester:8: ReadFile(" + fileName + ") failed, returning false");
                    return (false);
                }
                t1.Logit(LogLevel.Info, "", "Tester:9: Read " + fileName + ":", LogDocDepth.LIST_CONTENTS);
            }
            catch (Exception e)
            {
                logger.Error("Tester: Read/Write list section got ex: " + e);
                return (false);
            }

            return (true);
        }
        //
        //
        //
        /// <summary>
        /// Generate a sample item
        /// </summary>
        /// <param name="aValue"></param>
        /// <returns></returns>
        public static EquipmentList BuildSample(int aValue)
        {
            // Every sample list has index 1, which selects the second of its three items.
            EquipmentList retList = new EquipmentList(new List<EquipmentItem>(), 1);
            EquipmentItem item;

            // Values 1, 2 and 3 give three items built from that same sample number; any other
            // value, such as 0 or 4, gives three items from sample -1.
            if (aValue == 1 || aValue == 2 || aValue == 3)
            {
                item = EquipmentItem.BuildSample(aValue);
                retList.AddItem(item);
                item = EquipmentItem.BuildSample(aValue);
                retList.AddItem(item);
                item = EquipmentItem.BuildSample(aValue);
                retList.AddItem(item);
            }
            else
            {
                item = EquipmentItem.BuildSample(-1);
                retList.AddItem(item);
                item = EquipmentItem.BuildSample(-1);
                retList.AddItem(item);
                item = EquipmentItem.BuildSample(-1);
                retList.AddItem(item);
            }
            return (retList);
        }
        //
        //
        //
        public bool UpdateSample()
        {
            logger.Trace("UpdateSample:1:");
            // Items are updated in list order, and the first failure stops the loop, so the items
            // before it stay updated.
            foreach (EquipmentItem item in mTheList)
            {
                if (!item.UpdateSample())
                {
                    return false;
                }
            }
            return true;        }
        //
        //
        //
        public bool StarbaseRestoreInoperative(bool aCriticalOnly, Action<string, System.Windows.Media.Brush> aAddMessage)
        {
            bool retIsFixed = false;
            // Types are tried in this fixed order: SR_SENSORS, TORPEDOES, PHASERS, WARP_DRIVE,
            // IMPULSE_DRIVE, SICK_BAY, ADEVICE. With aCriticalOnly the first repair ends the call
            // with true; types outside these seven, such as LR_SENSORS, are never repaired here.
            if (StarbaseFixItem(EquipmentItem.EquipmentType.SR_SENSORS, aAddMessage, ref retIsFixed))
            {
                if (aCriticalOnly)
                {
                    return (true);
                }
            }
            if (StarbaseFixItem(EquipmentItem.EquipmentType.TORPEDOES, aAddMessage, ref retIsFixed))
            {
                if (aCriticalOnly)
                {
                    return (true);
                }
            }
            if (StarbaseFixItem(EquipmentItem.EquipmentType.PHASERS, aAddMessage, ref retIsFixed))
            {
                if (aCriticalOnly)
                {
                    return (true);
                }
            }
            if (StarbaseFixItem(EquipmentItem.EquipmentType.WARP_DRIVE, aAddMessage, ref retIsFixed))
            {
                if (aCriticalOnly)
                {
                    return (true);
                }
            }
            if (StarbaseFixItem(EquipmentItem.EquipmentType.IMPULSE_DRIVE, aAddMessage, ref retIsFixed))
            {
                if (aCriticalOnly)
                {
                    return (true);
                }
            }
            if (StarbaseFixItem(EquipmentItem.EquipmentType.SICK_BAY, aAddMessage, ref retIsFixed))
            {
                if (aCriticalOnly)
                {
                    return (true);
                }
            }
            if (StarbaseFixItem(EquipmentItem.EquipmentType.ADEVICE, aAddMessage, ref retIsFixed))
            {
                if (aCriticalOnly)
                {
                    return (true);
                }
            }
            // Without aCriticalOnly every listed type is tried; retIsFixed, set through the ref
            // argument, tells whether any repair happened.
            return (retIsFixed);
        }
        //
        //
        //
        private bool StarbaseFixItem(EquipmentItem.EquipmentType aEquipType, Action<string,System.Windows.Media.Brush> aAddMessage, ref bool aIsFixed)
        {
            // Only the first item of the given type is considered; a missing type gives false with
            // no message.
            EquipmentItem item = mTheList.Find(x => x.EquipTypeValue == aEquipType);
            if (item != null)
            {
                // The target is the item's maximum level, capped at VETERAN by enum order, so an
                // item whose maximum is above VETERAN is restored only to VETERAN.
                EquipmentItem.EquipLevelType maxLevel = item.EquipMaxLevelValue;
                if (maxLevel > EquipmentItem.EquipLevelType.VETERAN)
                {
                    maxLevel = EquipmentItem.EquipLevelType.VETERAN;
                }
                //A Starbase will always restore any inoperative equipment to the highest possible condition allowed.
                if (item.EquipLevelValue < maxLevel)
                {
                    item.EquipLevelValue = maxLevel;
                    aAddMessage("Starbase restores " + item.NameValue + " to " + EquipmentItem.ToLevelString(item.EquipLevelValue), Brushes.Black);
                    aIsFixed = true;
                    // A repaired item has its repair countdown cleared, and the message goes to
                    // the caller's aAddMessage callback in black.
                    item.TicksToRepair = 0;
                    return (true);  // At least 1 equipment fixed.
                }
            }
            return (false);  // No equipment fixed.
        }
        //
        //
        //
        public void AddOrIncrementItem(EquipmentItem.EquipmentType aEquipType, EquipmentItem.EquipLevelType aLevel, int aMax)
        {
            // Items are matched by type only. An existing item keeps its level and its maximum,
            // aLevel and aMax are ignored, and only its quantity goes up by one.
            EquipmentItem equipItem = GetEquipType(aEquipType);
            if (equipItem != null)
            {
                equipItem.QuantityValue = equipItem.QuantityValue + 1;
            }
            else
            {
                // The id comes from Utility.Work when it is set, and is -1 otherwise. aLevel is
                // used for both the current and the maximum level.
                equipItem = new EquipmentItem(Utility.Work?.GetNextId() ?? -1, aEquipType, aLevel, aLevel, EquipmentItem.ToTypeString(aEquipType), 1, 0, aMax);
                // The newly built item is stored as is, without the extra copy that AddItem makes.
                mTheList.Add(equipItem);
            }
            return;
        }
        //
        //
        //
        public void Decrement(EquipmentItem.EquipmentType aType, int aAmt)
        {

            // Only the first item of this type is changed; when the type is missing nothing
            // happens.
            EquipmentItem item = GetEquipType(aType);
            if (item == null)
            {
                return;
            }
            // The quantity is clamped at zero: quantity 2 with aAmt 5 gives -3, which becomes 0. A
            // negative aAmt raises the quantity instead.
            item.QuantityValue -= aAmt;
            if (item.QuantityValue < 0)
            {
                item.QuantityValue = 0;
            }
            return;
        }
        //
        //
        //
        public EquipmentItem.EquipmentType GetAlienTechCandidate()
        {
            // A draw of 61 or more selects ADEVICE, and any draw of 60 or less selects
            // PULSE_DISRUPTOR.
            if (Utility.rnd.Next(100) > 60)
            {
                return EquipmentItem.EquipmentType.ADEVICE;
            }
            return EquipmentItem.EquipmentType.PULSE_DISRUPTOR;
        }
        //
        //
        //
        public EquipmentItem.EquipmentType GetRandomPromotableCandidate()
        {
            EquipmentItem.EquipmentType equipType;

            // At most ten random draws are made, and a type may be drawn more than once, so a
            // promotable type can still be missed.
            for (int count = 0; count < 10; count++)
            {
                // Values 0 to 5 map to six types and anything else to WARP_DRIVE; ADEVICE and
                // PULSE_DISRUPTOR are never offered.
                switch (Utility.rnd.Next(7))
                {
                    case 0: equipType = EquipmentItem.EquipmentType.TORPEDOES; break;
                    case 1: equipType = EquipmentItem.EquipmentType.PHASERS; break;
                    case 2: equipType = EquipmentItem.EquipmentType.IMPULSE_DRIVE; break;
                    case 3: equipType = EquipmentItem.EquipmentType.SR_SENSORS; break;
                    case 4: equipType = EquipmentItem.EquipmentType.LR_SENSORS; break;
                    case 5: equipType = EquipmentItem.EquipmentType.SICK_BAY; break;
                    default: equipType = EquipmentItem.EquipmentType.WARP_DRIVE; break;
                }

                // The first drawn type whose item reports a next level other than ERROR is
                // returned.
                EquipmentItem equipItem = GetEquipType(equipType);
                EquipmentItem.EquipLevelType newlevel = equipItem.GetNextLevel();
                if (newlevel != EquipmentItem.EquipLevelType.ERROR)
                {
                    return (equipType);
                }
            }
            // ERROR means ten draws found nothing promotable, and callers must treat it as no
            // candidate.
            return (EquipmentItem.EquipmentType.ERROR);
        }
        //
        //
        //
        public string Promote(EquipmentItem.EquipmentType aEquipType)
        {
            // A missing type gives null, which the caller must tell apart from the two message
            // strings.
            EquipmentItem item = GetEquipType(aEquipType);
            if (item == null)
            {
                return null;
            }

            // The level name is captured before the change, so the message reads from the old
            // level to the new one.
            string ret = item.LevelName();
            EquipmentItem.EquipLevelType newLevel = item.GetNextLevel();
            if (newLevel != EquipmentItem.EquipLevelType.ERROR)
            {
                // Raising the maximum along with the current level also raises the target that
                // StarbaseFixItem restores to, up to its VETERAN cap.
                item.EquipLevelValue = newLevel;
                item.EquipMaxLevelValue = newLevel;
                return (ret + " improved to " + EquipmentItem.ToLevelString(item.EquipLevelValue));
            }
            return (ret + " is unimprovable.");
        }
        //
        //
        //
        public static EquipmentList GenerateEnterpriseComplement()
        {
            // Each item's id comes from Utility.Work when it is set, in the order the items are
            // added, and is -1 otherwise; AddItem then stores copies of these objects.
            EquipmentList Complement = new EquipmentList();
            //The Enterprise dock was built with the following equipment all at ORDINARY levels.

            Complement.AddItem(new EquipmentItem(Utility.Work?.GetNextId() ?? -1, EquipmentItem.EquipmentType.LR_SENSORS, EquipmentItem.EquipLevelType.ORDINARY, EquipmentItem.EquipLevelType.ORDINARY,
                "L.R. Sensors", 1, 0, 1));

            Complement.AddItem(new EquipmentItem(Utility.Work?.GetNextId() ?? -1, EquipmentItem.EquipmentType.SR_SENSORS, EquipmentItem.EquipLevelType.ORDINARY, EquipmentItem.EquipLevelType.ORDINARY,
                "S.R. Sensors", 1, 0, 1));

            // Torpedoes start with quantity 5 and last argument 6, while most other items use 1
            // and 1.
            Complement.AddItem(new EquipmentItem(Utility.Work?.GetNextId() ?? -1, EquipmentItem.EquipmentType.TORPEDOES, EquipmentItem.EquipLevelType.ORDINARY, EquipmentItem.EquipLevelType.ORDINARY,
                "Photon Torpedo", 5, 0, 6));

            Complement.AddItem(new EquipmentItem(Utility.Work?.GetNextId() ?? -1, EquipmentItem.EquipmentType.PHASERS, EquipmentItem.EquipLevelType.ORDINARY, EquipmentItem.EquipLevelType.ORDINARY,
                "Phaser Bank", 1, 0, 1));

            Complement.AddItem(new EquipmentItem(Utility.Work?.GetNextId() ?? -1, EquipmentItem.EquipmentType.SICK_BAY, EquipmentItem.EquipLevelType.ORDINARY, EquipmentItem.EquipLevelType.ORDINARY,
                "Sick Bay", 1, 0, 1));

            Complement.AddItem(new EquipmentItem(Utility.Work?.GetNextId() ?? -1, EquipmentItem.EquipmentType.WARP_DRIVE, EquipmentItem.EquipLevelType.ORDINARY, EquipmentItem.EquipLevelType.ORDINARY,
                "Warp Drive", 1, 0, 1));

            Complement.AddItem(new EquipmentItem(Utility.Work?.GetNextId() ?? -1, EquipmentItem.EquipmentType.IMPULSE_DRIVE, EquipmentItem.EquipLevelType.ORDINARY, EquipmentItem.EquipLevelType.ORDINARY,
                EquipmentItem.ToTypeString(EquipmentItem.EquipmentType.IMPULSE_DRIVE), 1, 0, 1));

            // The pulse disruptor's last argument is 10, unlike the 1 used for most other items.
            Complement.AddItem(new EquipmentItem(Utility.Work?.GetNextId() ?? -1, EquipmentItem.EquipmentType.PULSE_DISRUPTOR, EquipmentItem.EquipLevelType.ORDINARY, EquipmentItem.EquipLevelType.ORDINARY,
                EquipmentItem.ToTypeString(EquipmentItem.EquipmentType.PULSE_DISRUPTOR), 1, 0, 10));

            // The list ends with eight items and, from the parameterless constructor, a selected
            // index of -1.
            return (Complement);
        }
    }
}
