using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using NLog;
using WpfGameLib;
using static WpfGameLib.IdLibrary;

namespace DorvaLix
{
    /// <summary>
    /// This implements a simple list of ShipItem,s
    /// which are used by TrekIo to fill in and support the combo box presenting a user selection list.
    /// It carries around the header and does everything except FromXML, ToXML and construction internally.
    /// </summary>
    [Serializable()]
    public class ShipList
    {
        // There is no clone or clone test because the underlyling class is used for FromXML and those must be tested and work.

        public static string CLASS_NAME = (typeof(ShipList)).ToString();
        private static Logger logger = LogManager.GetCurrentClassLogger();            // Set up NLog

        // These definitions must correspond exactly in name and type to both the constructors and the actual storage.
        // NOTE - For Serialize and ReadFile to be successful, all of these fields must have accessors (x and X versions)
        private List<ShipItem> mTheList;   // The actual user selection list
        private int mCurIdx;               // The current selection index or maybe -1 if none
        private string mHeader;            // The header title to present as an identification of this list

        /// <summary>
        /// XmlSerializer reads and writes only public read/write properties, so these three carry
        /// the whole saved state; renaming one changes its element name, and older files then leave
        /// that value at its Reset default.
        /// </summary>
        public List<ShipItem> TheListValue { get => mTheList; set => mTheList = value; }
        public int CurIdxValue { get => mCurIdx; set => mCurIdx = value; }
        public string HeaderValue { get => mHeader; set => mHeader = value; }

        // An accessor to get the list at the given index or null
        [XmlIgnore]
        public ShipItem this[int index]
        {
            get
            {
                // Out-of-range reads give null instead of throwing, the same as GetItem.
                if ((index < 0) || (index >= mTheList.Count))
                {
                    return null;
                }
                return (mTheList[index]);
            }
            set
            {
                // Out-of-range writes are dropped silently; the indexer never grows the list.
                if ((index < 0) || (index >= mTheList.Count))
                {
                    return;
                }
                // Stores the reference given, not a copy, unlike AddItem.
                mTheList[index] = value;
            }
        }

        // Explicit default constructor needed for XmlSerializer
        // Construct an empty item with invalid settings ready for Set to be called.
        public ShipList()
        {
            // XmlSerializer calls this before filling in properties, so any element missing from
            // the XML keeps its Reset value, e.g. CurIdx stays -1.
            Reset();
        }

        // Straightforward constructor that takes one value for each element.
        public ShipList(List<ShipItem> aTheList, int aCurIdx, string aHeader)
        {
            Set(aTheList, aCurIdx, aHeader);
        }

        // Copy constructor that takes an original object and makes a deep copy of it.
        public ShipList(ShipList aItem)
        {      // Copy constructor
            Set(aItem);
        }

        // Reset this instance to an empty/unused value
        public void Reset()
        {
            mTheList = new List<ShipItem>();
            // -1 means no selection; GetCurrentItem returns null for it and for any other index
            // outside the list.
            mCurIdx = -1;
            mHeader = "unused";
        }

        // Set this instance to copies of all of the values passed in
        public void Set(List<ShipItem> aTheList, int aCurIdx, string aHeader)
        {
            // Each item goes through the ShipItem copy constructor, so the caller's list and items
            // are not shared; a null aTheList throws here.
            mTheList = new List<ShipItem>();
            foreach (ShipItem item in aTheList)
            {
                mTheList.Add(new ShipItem(item));
            }
            mCurIdx = aCurIdx;
            mHeader = aHeader;
        }

        // Set this instance to a copy of aFrom.
        public void Set(ShipList aFrom)
        {
            mTheList = new List<ShipItem>(aFrom.mTheList.Count);
            // Reads aFrom's private fields directly; a null aFrom throws here, which ReadFile
            // catches and turns into false.
            foreach (ShipItem item in aFrom.mTheList)
            {
                mTheList.Add(new ShipItem(item));
            }
            mCurIdx = aFrom.mCurIdx;
            mHeader = aFrom.mHeader;
        }

        // BeamToXML requires a AddItem() function so make one now
        public void AddItem(ShipItem item)
        {
            // The copy keeps later changes to the caller's item out of the list.
            ShipItem newItem = new ShipItem(item);  // Make copy before adding to list
            mTheList.Add(newItem);
        }

        // BeamToXML requires a GetCount() function so provide one
        public int GetCount()
        {
            return (mTheList.Count);
        }

        // Return what's in this item list at a given index (with range checking)
        public ShipItem GetItem(int idx)
        {
            if ((idx < 0) || (idx >= mTheList.Count))
            {
                return null;
            }
            return (mTheList[idx]);
        }

        // Remove this item from the list if it is the given index and in range
        public bool RemoveAt(int aIdx)
        {
            if ((aIdx < 0) || (aIdx >= mTheList.Count))
            {
                return false;
            }
            // mCurIdx is not adjusted, so after removing at or before it, it names a different
            // item or lies past the end; GetCurrentItem range-checks it.
            mTheList.RemoveAt(aIdx);
            return true;
        }

        // Allow the setup of a standard 'foreach' iterator on the items in the list (used by HelpToXML)
        public IEnumerator GetEnumerator()
        {
            // Yields the stored items themselves, so changes made through the loop variable reach
            // the list.
            foreach (ShipItem item in mTheList)
            {
                yield return item;
            }
        }

        // Return the index of the first id element that matches the given value
        public int FindId(int aValue)
        {
            // Linear scan; with duplicate ids only the lowest index is returned, and an empty list
            // gives -1.
            for (int cnt = 0; cnt < mTheList.Count; cnt++)
            {
                if (mTheList[cnt].IdValue == aValue)
                {
                    return cnt;
                }
            }
            return (-1);
        }

        // Same as FindId but return a ShipItem instead of index
        public ShipItem GetId(int aValue)
        {
            foreach (ShipItem item in mTheList)
            {
                if (item.IdValue == aValue)
                {
                    return item;
                }
            }
            return null;
        }

        // Return the index of the first Name element that matches the given value
        public int FindName(string aValue)
        {
            for (int cnt = 0; cnt < mTheList.Count; cnt++)
            {
                // String equality is by value and case-sensitive; a null aValue matches only items
                // whose name is null.
                if (mTheList[cnt].NameValue == aValue)
                {
                    return cnt;
                }
            }
            return (-1);
        }

        // Same as FindName but return a ShipItem instead of index
        public ShipItem GetName(string aValue)
        {
            foreach (ShipItem item in mTheList)
            {
                if (item.NameValue == aValue)
                {
                    return item;
                }
            }
            return null;
        }

        // Return the index of the first Type element that matches the given value
        public int FindType(ShipItem.ContentType aValue)
        {
            for (int cnt = 0; cnt < mTheList.Count; cnt++)
            {
                if (mTheList[cnt].TypeValue == aValue)
                {
                    return cnt;
                }
            }
            return (-1);
        }

        // Same as FindType but return a ShipItem instead of index
        public ShipItem GetType(ShipItem.ContentType aValue)
        {
            foreach (ShipItem item in mTheList)
            {
                if (item.TypeValue == aValue)
                {
                    return item;
                }
            }
            return null;
        }

        // Return the index of the first Energy element that matches the given value
        public int FindEnergy(int aValue)
        {
            for (int cnt = 0; cnt < mTheList.Count; cnt++)
            {
                if (mTheList[cnt].EnergyValue == aValue)
                {
                    return cnt;
                }
            }
            return (-1);
        }

        // Same as FindEnergy but return a ShipItem instead of index
        public ShipItem GetEnergy(int aValue)
        {
            foreach (ShipItem item in mTheList)
            {
                if (item.EnergyValue == aValue)
                {
                    return item;
                }
            }
            return null;
        }

        // Return the index of the first Personnel element that matches the given value
        public int FindPersonnel(PersonnelList aValue)
        {
            for (int cnt = 0; cnt < mTheList.Count; cnt++)
            {
                // == compares references (no operator == is defined), so only the very same
                // PersonnelList instance matches; an equal but separate PersonnelList does not.
                if (mTheList[cnt].PersonnelValue == aValue)
                {
                    return cnt;
                }
            }
            return (-1);
        }

        // Same as FindPersonnel but return a ShipItem instead of index
        public ShipItem GetPersonnel(PersonnelList aValue)
        {
            foreach (ShipItem item in mTheList)
            {
                // Reference comparison as in FindPersonnel: only the same PersonnelList instance
                // matches.
                if (item.PersonnelValue == aValue)
                {
                    return item;
                }
            }
            return null;
        }

        // Return the list item currently being pointed at
        public ShipItem GetCurrentItem()
        {
            // Also covers -1 and an index left past the end by RemoveAt.
            if ((mCurIdx < 0) || (mCurIdx >= mTheList.Count))
            {
                return (null);
            }
            return mTheList[mCurIdx];
        }

        // Print a list in such a way as to not hit a null pointer exception no matter what
        public static string ToStringP(ShipList aValue)
        {
            if (aValue == null)
            {
                return ("null");
            }
            return (aValue.ToString());
        }

        // Override the ToString method to view the content and status of this instance on one line (not all inclusive)
        public override string ToString()
        {
            return ("mTheList= " + ((mTheList == null) ? "null" : ("(Cnt=" + mTheList.Count + ")")) +
                    ", mCurIdx=" + mCurIdx + ", mHeader='" + mHeader + "'");
        }

        // Provide a common routine for dumping this item into the log file (no internal CRLFs), called externally
        public void Logit(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
        {
            string tmpStg = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel, tmpStg);
        }

        // Provide a common routine for dumping this item into the log file (with internal CRLFs) called internally
        public string LogitDetailToString(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
        {
            // Skips building the text when aLevel is disabled; Logit then hands the empty string
            // to a level the logger does not write.
            if (!(IdLibrary.WithinLoggerLevel(logger, aLevel)))
            {
                return ("");   // Make sure this message is even wanted before doing all of this work
            }

            StringBuilder sb = new StringBuilder();
            // At THIS_ONLY only the one summary line is produced, with no items and no leading
            // newline.
            if (aDepth == LogDocDepth.THIS_ONLY)
            {
                sb.Append(aIndent + aHeader + " ShipList. CurIdx=" + mCurIdx + ", item count=" + mTheList.Count + ":");
                return (sb.ToString());
            }

            // Leading newline so the multi-line dump starts on a line of its own.
            sb.AppendLine();
            sb.AppendLine(aIndent + aHeader + " ShipList. CurIdx=" + mCurIdx + ", item count=" + mTheList.Count +
                         " (" + aDepth + "):");
            for (int cnt = 0; cnt < mTheList.Count; cnt++)
            {
                string itemStg;
                // Each item is logged one level deeper than the list: LIST_ITEM_CONTENTS gives items
                // LIST_ITEMS and LIST_ITEMS gives THIS_ONLY, while LIST_CONTENTS is passed through
                // unchanged. Any other depth yields "unknown" for every item.
                switch (aDepth)
                {
                    case LogDocDepth.LIST_CONTENTS:
                        itemStg = mTheList[cnt].LogitDetailToString(aLevel, aIndent + "    ", "[" + cnt + "]:", aDepth);
                        break;
                    case LogDocDepth.LIST_ITEM_CONTENTS:
                        itemStg = mTheList[cnt].LogitDetailToString(aLevel, aIndent + "    ", "[" + cnt + "]:", LogDocDepth.LIST_ITEMS);
                        break;
                    case LogDocDepth.LIST_ITEMS:
                        itemStg = mTheList[cnt].LogitDetailToString(aLevel, aIndent + "    ", "[" + cnt + "]:", LogDocDepth.THIS_ONLY);
                        break;
                    default:
                        itemStg = "unknown";
                        break;
                }
                sb.AppendLine(itemStg);
            }
            sb.AppendLine(aIndent + "        mHeader='" + mHeader + "'");
            sb.Append(aIndent + "    End of ShipList");

            return (sb.ToString());
        }

        // Write this instance out as an XML string
        public string ToXML()
        {
            try
            {
                XmlSerializer xml = new XmlSerializer(typeof(ShipList));
                using (var str = new Utf8StringWriter())
                {
                    // Serializes through the public Value properties; the indexer is marked
                    // XmlIgnore and is left out.
                    xml.Serialize(str, this);
                    return (str.ToString());
                }
            }
            catch (Exception ex)
            {
                // The original exception is logged and then wrapped, so callers receive it as the
                // InnerException of a plain Exception.
                logger.Error("ToXML: Exception '" + ex + "'");
                throw new Exception("ToXML", ex);
            }
        }

        // Read a XML string to generate a copy of this class
        public ShipList FromXML(string xml)
        {
            ShipList item = null;
            // Null or empty input returns null without using the serializer; this instance is
            // never changed here, the caller gets a new one.
            if ((xml != null) && (xml.Length > 0))
            {
                try
                {
                    XmlSerializer mySerializer = new XmlSerializer(typeof(ShipList));
                    item = (ShipList)mySerializer.Deserialize(new System.IO.StringReader(xml));
                }
                catch (Exception ex)
                {
                    logger.Error("FromXML: Got exception '" + ex + "'");
                    throw new Exception("FromXML", ex);
                }
            }
            return (item);
        }

        // Write this instance out as an XML string to a file
        public bool WriteFile(string fileName)
        {
            try
            {
                // A relative fileName resolves against the process's current directory; an
                // existing file is overwritten.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileName))
                {
                    sw.Write(ToXML());
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the exception rethrown by ToXML, is logged and reported
                // as false rather than thrown.
                logger.Info("WriteFile: Got exception '" + ex + "'");
                return (false);
            }
            return (true);
        }

        // Set this instance using the XML from a file
        public bool ReadFile(string fileName)
        {
            try
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(fileName);
                string xmlStg = sr.ReadToEnd();
                sr.Close();
                // An empty file makes FromXML return null, and Set then throws on the null, so
                // ReadFile returns false.
                ShipList item = FromXML(xmlStg);
                // Copies every item from the loaded list and replaces the header and current index
                // as well.
                Set(item);
            }
            catch (Exception ex)
            {
                logger.Info("ReadFile: Got exception '" + ex + "'");
                return (false);
            }
            return (true);
        }

        // Define a test generator to create this class, log it, serialize write & read it back, then re-log it.
        // Return true for pass (working) or false for fail.
        // Note that this is used from TrekTest and TrekIo
        public static bool Tester()
        {
            string outFileName = "testShip.xml";
            ShipList fi2, fi2b;
            // Construct two different instances, one normal the other to be changed later.
            try
            {
                logger.Info("");
                // CurIdx 2 with only one item, so fi2 has no current item.
                fi2 = new ShipList(new List<ShipItem>(), 2, "bbb");
                ShipItem fi2Item1 = ShipItem.BuildSample(1);
                fi2.AddItem(fi2Item1);
                logger.Info("Tester:2: 1 item list string=[" + fi2.ToString() + "]");

                // Deep copy, so the items added next leave fi2 at one item while fi2b ends with
                // three.
                fi2b = new ShipList(fi2);
                ShipItem fi2Item2 = ShipItem.BuildSample(2);
                fi2b.AddItem(fi2Item2);
                ShipItem fi2Item3 = ShipItem.BuildSample(3);
                fi2b.AddItem(fi2Item3);
                fi2b.Logit(LogLevel.Info, "", "Tester:3: List2:", LogDocDepth.LIST_CONTENTS);
            }
            catch (Exception ex)
            {
                logger.Error("Tester: Build list section got ex: " + ex);
                return (false);
            }
            try
            {
                fi2b.Logit(LogLevel.Info, "", "Tester:4: created list:", LogDocDepth.LIST_CONTENTS);
                // Expects no sample item to carry id -1.
                int idx = fi2b.FindId(-1);
                if (idx >= 0)
                {
                    logger.Info("Tester: FindId(-1) succeeded, returning false");
                    return (false);
                }
                idx = fi2b.FindId((fi2b[0]).IdValue);
                if (idx < 0)
                {
                    logger.Info("Tester:5: FindId(list2[0].IdValue) failed, returning false");
                    return (false);
                }
                // Removes the first item, leaving fi2b with two items for the file round trip.
                if (!(fi2b.RemoveAt(idx)))
                {
                    logger.Info("Tester:6: list2.RemoveAt(" + idx + ") failed, returning false");
                    return (false);
                }
                fi2b.Logit(LogLevel.Info, "", "Tester: After remove, list2:", LogDocDepth.THIS_ONLY);
            }
            catch (Exception ex)
            {
                logger.Error("Tester: Build list section got ex: " + ex);
                return (false);
            }
            try
            {
                if (!(fi2b.WriteFile(outFileName)))
                {
                    logger.Info("Tester:7: list2 WriteFile(" + outFileName + ") failed, returning false");
                    return (false);
                }
                // Reading into fi2 replaces its single item with fi2b's two, so the log below
                // shows whether the round trip kept them.
                if (!(fi2.ReadFile(outFileName)))
                {
                    logger.Info("Tester:8: ReadFile(" + outFileName + ") failed, returning false");
                    return (false);
                }
                fi2.Logit(LogLevel.Info, "", "Tester:9: Read " + outFileName + ":", LogDocDepth.LIST_CONTENTS);
            }
            catch (Exception ex)
            {
                logger.Error("Tester: Read/Write list section got ex: " + ex);
                return (false);
            }
            return (true);
        }

        // Build a sample instance.
        public static ShipList BuildSample(int aValue)
        {
            ShipItem item;
            // CurIdx 1 points at the second of the three items added below.
            ShipList fi2 = new ShipList(new List<ShipItem>(), 1, "aaa");
            // Values 1 to 3 give three copies of that sample; any other value gives three of
            // sample -1.
            if ((aValue == 1) || (aValue == 2) || (aValue == 3))
            {
                item = ShipItem.BuildSample(aValue);
                fi2.AddItem(item);

                item = ShipItem.BuildSample(aValue);
                fi2.AddItem(item);

                item = ShipItem.BuildSample(aValue);
                fi2.AddItem(item);
            }
            else
            {
                item = ShipItem.BuildSample(-1);
                fi2.AddItem(item);

                item = ShipItem.BuildSample(-1);
                fi2.AddItem(item);

                item = ShipItem.BuildSample(-1);
                fi2.AddItem(item);
            }

            return (fi2);
        }

        // Set this instance's string to a test value for serialization.
        // Return true if this worked ok otherwise false.
        public bool UpdateSample()
        {
            logger.Trace("UpdateSample:1:");
            // Stops at the first item that fails; items before it stay updated.
            foreach (ShipItem item in mTheList)
            {
                if (!(item.UpdateSample()))
                {
                    return (false);
                }
            }

            return (true);
        }

        // Return a pointer to the Enterprise entry in this list or null
        public ShipItem GetEnterprise()
        {
            // No game state or a negative id means no own ship; otherwise this returns the first
            // item with that id, or null if this list does not hold it.
            if ((Utility.Work == null) || (Utility.Work.mEnterpriseId < 0))
            {
                return (null);
            }
            return (GetId(Utility.Work.mEnterpriseId));
        }

        /// <summary>
        /// This routine adds a new ship/player to the list in this instance with the given name, content and type.
        /// It searches in all the right places to find a new id to use that doesn't collide with any other ids.
        /// </summary>
        public ShipItem AddNewShip(string aName, int aEnergy, int aMaxEnergy, PersonnelList aList, EquipmentList aEqList, ShipItem.ContentType aType)
        {
            // Without Utility.Work there is no id source and the ship gets id -1.
            int newId = (Utility.Work == null) ? -1 : Utility.Work.GetNextId();
            // Every name except "Enterprise" gets the id appended, e.g. "Scout" with id 7 becomes
            // "Scout #7", or "Scout #-1" when no id could be taken.
            string newName = ((aName == Utility.ENTERPRISE_NAME) ? aName : (aName + " #" + newId));
            ShipItem ship = new ShipItem(newId, newName, aType, aEnergy, aMaxEnergy, aList, aEqList);
            // The new ship itself is stored, not a copy, so changes made through the returned
            // reference show in the list.
            mTheList.Add(ship);
            return (ship);
        }
    }
}
