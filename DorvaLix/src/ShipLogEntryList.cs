using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using NLog;
using static WpfGameLib.IdLibrary;

namespace DorvaLix {
    /// <summary>
    /// This is a list of class ShipLogEntryItem that has methods to
    /// Reset/Set, AddItem, and others.
    /// </summary>
    [Serializable]
    public class ShipLogEntryList {
        public static string CLASS_NAME = typeof(ShipLogEntryList).ToString();
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #region Class member variables

        private List<ShipLogEntryItem> mTheList;
        private int mCurIdx;

        /// <summary>
        /// The getter hands out the live list, so changes made through it skip the copying done by
        /// AddItem and Set. The setter keeps the caller's list as is, and null is accepted here;
        /// GetCount, FindContent and similar calls then throw.
        /// </summary>
        public List<ShipLogEntryItem> TheListValue {
          get { return mTheList; }
          set { mTheList = value; }
        }

        public int CurIdxValue {
          get { return mCurIdx; }
          set { mCurIdx = value; }
        }

        /// <summary>
        /// This allows us to use list2[idx], where list2 is a 
        /// ShipLogEntryList. This is NOT serialized for XML.
        /// </summary>
        /// <param name="index">Index where 0 <= index < TheList.count</param>
        /// <returns>Item or null if index is invalid in check above.</returns>
        [XmlIgnore]
        public ShipLogEntryItem this[int index] {
          get {
            // we could have done assert, but that stops everything.  This way
            // allows caller to plow ahead with a null.
            if (index >= 0 && index < mTheList.Count) {
              return mTheList[index];
            } else {
              return null;
            }
          }
          set {
            // we could have done assert, but that stops everything.  This way
            // allows caller to plow ahead.
            if (index >= 0 && index < mTheList.Count)
              mTheList[index] = value;
          }
        }

        #endregion Class member variables

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ShipLogEntryList() {
          Reset();
        }

        /// <summary>
        /// Initialize with existing members.
        /// </summary>
        public ShipLogEntryList(List<ShipLogEntryItem> aTheList, int aCurIdx) {
          Set(aTheList, aCurIdx);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="aItem">Object to copy</param>
        public ShipLogEntryList(ShipLogEntryList aItem) {
          Set(aItem);
        }

        #endregion Constructors

        #region Data-centric methods

        /// <summary>
        /// Reset the object.
        /// </summary>
        public void Reset() {
          mTheList = new List<ShipLogEntryItem>();
          // -1 means no current item, so GetCurrentItem returns null.
          mCurIdx = -1;
        }

        /// <summary>
        /// Set new values
        /// </summary>
        public void Set(List<ShipLogEntryItem> aTheList, int aCurIdx) {
          // Each item is copied with the ShipLogEntryItem copy constructor, so later changes to
          // the caller's items do not reach this list. A null aTheList throws before CurIdx is
          // set.
          mTheList = new List<ShipLogEntryItem>();
          foreach (ShipLogEntryItem s in aTheList) {
            mTheList.Add(new ShipLogEntryItem(s));
          }
          mCurIdx = aCurIdx;
        }

        /// <summary>
        /// Set new values
        /// </summary>
        public void Set(ShipLogEntryList aFrom) {
          // This reads aFrom's field directly, so a null aFrom throws a NullReferenceException
          // before mTheList is replaced, and the list keeps its entries.
          mTheList = new List<ShipLogEntryItem>(aFrom.mTheList.Count);
          foreach (ShipLogEntryItem s in aFrom.mTheList) {
            mTheList.Add(new ShipLogEntryItem(s));
          }
          mCurIdx = aFrom.mCurIdx;
        }

        /// <summary>
        /// Adds an item to our list.  Makes a copy before adding.
        /// </summary>
        /// <param name="item">Item to add to list</param>
        public void AddItem(ShipLogEntryItem item) {
          // The copy means the caller can reuse or change item afterwards. CurIdx is not moved.
          ShipLogEntryItem cpyItem = new ShipLogEntryItem(item);
          mTheList.Add(cpyItem);
        }

        /// <summary>
        /// Returns the number of entries in the list.
        /// </summary>
        /// <returns>Number of entries currently in the list.</returns>
        public int GetCount() {
          return mTheList.Count;
        }

        /// <summary>
        /// Returns an item in our list.  Caller should use GetCount()
        /// first to limit the index to a max.count-1 to avoid 
        /// exceptions!!
        /// </summary>
        /// <param name="idx">Index of the item to retrieve</param>
        /// <returns></returns>
        public ShipLogEntryItem GetItem(int idx) {
          if (idx < 0 || idx >= mTheList.Count) {
            return null;
          }
          return mTheList[idx];
        }

        /// <summary>
        /// Removes the index'd item from the item list.
        /// NOTE this will NOT update CurIdxValue!
        /// </summary>
        /// <param name="aIdx">Index 0..count-1</param>
        /// <returns>true=removal succeeded, false=index invalid</returns>
        public bool RemoveAt(int aIdx) {
          if (aIdx < 0 || aIdx >= mTheList.Count) {
            return false;
          }
          // CurIdx is not shifted. With CurIdx 2, removing index 0 makes GetCurrentItem return the
          // item that was at index 3, and removing the last item can leave CurIdx pointing past
          // the end.
          mTheList.RemoveAt(aIdx);
          return true;
        }

        /// <summary>
        /// This enables one to loop through like:
        /// ShipLogEntryList itemList;  // already setup
        /// foreach (ShipLogEntryItem ei in itemList) {
        ///   // do something
        /// }
        /// </summary>
        /// <returns>An instance of the next item in the list</returns>
        public System.Collections.IEnumerator GetEnumerator() {
          // This yields the stored items, not copies. Adding or removing entries while a foreach
          // is running makes the List enumerator throw.
          foreach (object ei in mTheList) {
            yield return ei;
          }
        }

        /// <summary>
        /// Search for the entry that matches up the specific content.  
        /// </summary>
        /// <param name="aValue">Content to match exactly.</param>
        /// <returns>Index of entry that matches if succeeds or -1 if 
        /// no exact match.</returns>
        public int FindContent(string aValue) {
          for (int i = 0; i < mTheList.Count; i++) {
            // String == is an ordinal, case-sensitive compare, and a null aValue matches a null
            // ContentValue. With duplicates, the lowest index wins.
            if (mTheList[i].ContentValue == aValue) {
              return i;
            }
          }

          return -1;
        }

        /// <summary>
        /// Search for the entry that matches up the specific content.  
        /// </summary>
        /// <param name="aValue">Content to match exactly.</param>
        /// <returns>entry that matches if succeeds or null 
        /// if no exact match.</returns>
        public ShipLogEntryItem GetContent(string aValue) {
          // This returns the stored item itself, so edits to it change the list.
          foreach (ShipLogEntryItem s in mTheList) {
            if (s.ContentValue == aValue) {
              return s;
            }
          }
          return null;
        }

        /// <summary>
        /// Search for the entry that matches up the specific color.  
        /// </summary>
        /// <param name="aValue">Foreground to match exactly.</param>
        /// <returns>Index of entry that matches if succeeds or -1 if 
        /// no exact match.</returns>
        public int FindForeground(string aValue) {
          for (int i = 0; i < mTheList.Count; i++) {
            if (mTheList[i].ForegroundValue == aValue) {
              return i;
            }
          }

          return -1;
        }

        /// <summary>
        /// Search for the entry that matches up the specific color.  
        /// </summary>
        /// <param name="aValue">Foreground to match exactly.</param>
        /// <returns>entry that matches if succeeds or null 
        /// if no exact match.</returns>
        public ShipLogEntryItem GetForeground(string aValue) {
          foreach (ShipLogEntryItem s in mTheList) {
            if (s.ForegroundValue == aValue) {
              return s;
            }
          }
          return null;
        }

        /// <summary>
        /// Returns the current use item in this list or null 
        /// if none found.
        /// </summary>
        /// <returns>null (not found) or entry at current use
        /// index.</returns>
        public ShipLogEntryItem GetCurrentItem() {
          // This also catches a CurIdx left stale by RemoveAt or by the CurIdxValue setter, which
          // has no range check.
          if (mCurIdx < 0 || mCurIdx >= mTheList.Count) {
            return null;
          }

          return mTheList[mCurIdx];
        }

        /// <summary>
        /// Because aValue may be null, we need this convenience method.
        /// ToString() can't be called if it's null.
        /// </summary>
        /// <param name="aValue">NULL or class to convert to string.</param>
        /// <returns>aValue.ToString() or &quot;null&quot;.</returns>
        public static string ToStringP(ShipLogEntryList aValue) {
          if (aValue == null) {
            return "null";
          }

          return aValue.ToString();
        }

        /// <summary>
        /// Create a brief string representation of the class.
        /// </summary>
        /// <returns>A string showing cur count.</returns>
        override public string ToString() {
          // mTheList can be null after the TheListValue setter is used, so it is tested here.
          return "mTheList= " + ((mTheList == null) ? "null" : "(Cnt=" + mTheList.Count + ")")
              + ", mCurIdx=" + mCurIdx;
        }

        /// <summary>
        /// This outputs enough information for debugging, but does not 
        /// include inherited information to prevent large outputs from 
        /// those.
        /// </summary>
        /// <param name="aLevel">This is the log level for this message.</param>
        /// <param name="aIndent">This would be a tab, several blanks, etc.</param>
        /// <param name="aHeader">This is heading to add to the log line
        /// or &quot; &quot;.</param>
        /// <param name="aDepth">Describes the verbosity level.</param>
        public void Logit(LogLevel aLevel, string aIndent, string aHeader,
            LogDocDepth aDepth) {
          string msg = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
          logger.Log(aLevel, msg);
        }

        /// <summary>
        /// This outputs enough information for debugging, but does not 
        /// include inherited information to prevent large outputs from 
        /// those.
        /// This does not do any NLog output.  It simply returns a string 
        /// that if needed, could be passed to NLog.
        /// This method also checks the log level against the current log
        /// levels and will not output if it's not conforming or aren't that
        /// level.
        /// </summary>
        /// <param name="aLevel">This is the log level for this message.</param>
        /// <param name="aIndent">This would be a tab, several blanks, etc.</param>
        /// <param name="aHeader">This is heading to add to the log line
        /// or &quot; &quot;.</param>
        /// <param name="aDepth">Describes the verbosity level.</param>
        /// <returns>A Line that can be passed as a NLog message or an empty string</returns>
        public string LogitDetailToString(LogLevel aLevel, string aIndent, string aHeader,
            LogDocDepth aDepth) {

          // When this check fails, the item walk below is skipped and Logit passes on an empty
          // string.
          if (!WithinLoggerLevel(logger, aLevel)) {
            return "";
          }

          StringBuilder sb = new StringBuilder();

          // THIS_ONLY gives a single header line with no items and no trailing newline.
          if (aDepth == LogDocDepth.THIS_ONLY) {
            sb.Append(aIndent + aHeader + " ShipLogEntryList. CurIdx=" + mCurIdx
                + ", item count=" + mTheList.Count + ":");
            return sb.ToString();
          }
          sb.AppendLine();

          sb.AppendLine(aIndent + aHeader + " ShipLogEntryList. CurIdx=" + mCurIdx
              + ", item count=" + mTheList.Count + " (" + aDepth + "):");

          for (int i = 0; i < mTheList.Count; i++) {
            string addString;
            // Each depth hands the items one level less: LIST_CONTENTS stays LIST_CONTENTS,
            // LIST_ITEM_CONTENTS becomes LIST_ITEMS, and LIST_ITEMS becomes THIS_ONLY. THIS_ONLY has
            // already returned above, so any other value logs "unknown" for every item.
            switch (aDepth) {
              case LogDocDepth.LIST_CONTENTS:
                // Child lines are indented four more spaces than the list header and tagged with
                // their index, for example "[0]:".
                addString = mTheList[i].LogitDetailToString(aLevel, aIndent + "    ",
                    "[" + i + "]:", aDepth);
                break;
              case LogDocDepth.LIST_ITEM_CONTENTS:
                addString = mTheList[i].LogitDetailToString(aLevel, aIndent + "    ",
                    "[" + i + "]:", LogDocDepth.LIST_ITEMS);
                break;
              case LogDocDepth.LIST_ITEMS:
                // we need to break out the line formatting here.
                addString = mTheList[i].LogitDetailToString(aLevel, aIndent + "    ",
                    "[" + i + "]:", LogDocDepth.THIS_ONLY);
                break;
              default:
                addString = "unknown";
                break;
            }
            sb.AppendLine(addString);
          }

          // Item lines end with a newline, but this closing line does not, so the caller controls
          // what follows.
          sb.Append(aIndent + "    End of ShipLogEntryList");
          return sb.ToString();
        }


        #endregion Data-centric methods

        #region Format-centric methods

        /// <summary>
        /// Write this class as XML-format to the string and return it.
        /// </summary>
        /// <returns>An XML-formatted version of this class</returns>
        public string ToXML() {
          // it would be nice if we did not have to copy this format 
          // statement down into lower-level objects.  However, each
          // level will have different attributes for itself.
          try {
            // The public read/write properties TheListValue and CurIdxValue are what get written.
            // The indexer is excluded by XmlIgnore.
            XmlSerializer ser = new XmlSerializer(typeof(ShipLogEntryList));
            using (StringWriter writer = new Utf8StringWriter()) {
              ser.Serialize(writer, this);
              return writer.ToString();
            }
          } catch (Exception Ex) {
            logger.Error("ToXML: Exception '" + Ex + "'");
            // rethrow knowing Log got info.
            throw new Exception("ToXML", Ex);
          }
        }

        /// <summary>
        /// Do the deserialization of an XML input stream.
        /// </summary>
        /// <param name="xml">The XML stream to read from.</param>
        /// <returns>The read information</returns>
        public ShipLogEntryList FromXML(string xml) {
          // Null or empty input returns null without throwing. This object is never changed here;
          // the caller gets a new instance.
          ShipLogEntryList rtn = null;
          if (xml != null && xml.Length > 0) {
            // we MAY have something to do. Go ahead and do it and throw
            // exceptions on any error.
            try {
              XmlSerializer ser = new XmlSerializer(typeof(ShipLogEntryList));
              rtn = (ShipLogEntryList)(ser.Deserialize(new StringReader(xml)));
            } catch (Exception Ex) {
              logger.Error("FromXML: Got exception '" + Ex + "'");
              // rethrow knowing Log got info.
              throw new Exception("FromXML", Ex);
            }
          }
          return rtn;
        }

        /// <summary>
        /// This serializes this class to an XML file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>true=file was completely written</returns>
        public bool WriteFile(string fileName) {
          try {
            // An existing file is overwritten. Leaving the using block flushes and closes the
            // writer, so the text is not complete on disk until then.
            using (StreamWriter outputFile = new StreamWriter(fileName)) {
              outputFile.Write(ToXML());
            }
          } catch (Exception Ex) {
            // Any failure is logged at Info and reported only through the false return.
            logger.Info("WriteFile: Got exception '" + Ex + "'");
            return false;
          }
          return true;
        }

        /// <summary>
        /// This reads this class from an XML file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>true=file was completely read</returns>
        public bool ReadFile(string fileName) {
          try {
            StreamReader rdr = new StreamReader(fileName);
            string xmlText = rdr.ReadToEnd();
            rdr.Close();
            ShipLogEntryList readList = FromXML(xmlText);
            // An empty file makes FromXML return null, and Set then throws on it before changing
            // anything, so this returns false. Otherwise Set copies each read item into this list
            // and takes the read CurIdx.
            Set(readList);
          } catch (Exception Ex) {
            logger.Info("ReadFile: Got exception '" + Ex + "'");
            return false;
          }
          return true;
        }

        /// <summary>
        /// Write/Read a couple.
        /// </summary>
        /// <returns></returns>
        public static bool Tester() {
          // This is a relative path, so it lands in the current working directory and is
          // overwritten on each run.
          string testOutputFile = "testShipLogEntry.xml";
          ShipLogEntryList list1, list2;
          int index;
          try {
            logger.Info("");

            // CurIdx is 2 while the list holds one item, so GetCurrentItem returns null for list1.
            list1 = new ShipLogEntryList(new List<ShipLogEntryItem>(), 2);
            ShipLogEntryItem item1 = ShipLogEntryItem.BuildSample(1);
            list1.AddItem(item1);
            logger.Info("Tester:2: 1 item list string=[" +
                list1.ToString() + "]");

            // The copy keeps list1 at one item while list2 grows to three.
            list2 = new ShipLogEntryList(list1);
            ShipLogEntryItem item2 = ShipLogEntryItem.BuildSample(2);
            list2.AddItem(item2);

            ShipLogEntryItem item3 = ShipLogEntryItem.BuildSample(3);
            list2.AddItem(item3);

            list2.Logit(LogLevel.Info, "",
                "Tester:3: List2:", 
                LogDocDepth.LIST_CONTENTS);
          } catch (Exception Ex) {
            logger.Error("Tester: Build list section got ex: " + Ex);
            return false;
          }

          try {
            list2.Logit(LogLevel.Info, "",
                    "Tester:4: created list:", LogDocDepth.LIST_CONTENTS);

            // This step passes only if no sample item has "unused" as its content.
            index = list2.FindContent("unused");
            if (index >= 0) {
              // this wasn't setup to return a good value!
              logger.Info("Tester: FindContent(unused) succeeded, returning false");
              return false;
            }

            // Item 0's own content is looked up, so the first match is index 0, and removing it
            // leaves list2 with two items.
            index = list2.FindContent(list2[0].ContentValue);
            if (index < 0) {
              logger.Info("Tester:5: FindContent(list2[0].ContentValue) failed, returning false");
              return false;
            }

            if (!list2.RemoveAt(index)) {
              logger.Info("Tester:6: list2.RemoveAt(" + index 
                  + ") failed, returning false");
              return false;
            }
            list2.Logit(LogLevel.Info, "",
                "Tester: After remove, list2:", LogDocDepth.THIS_ONLY);

          } catch (Exception Ex) {
            logger.Error("Tester: Build list section got ex: " + Ex);
            return false;
          }

          try {
            // if we get here, we should write list2, read into list
            // and then list should equal list2
            if (!list2.WriteFile(testOutputFile)) {
              logger.Info("Tester:7: list2 WriteFile(" + testOutputFile + ") failed, returning false");
              return false;
            }

            // list1 is overwritten with what list2 wrote: two items, with CurIdx 2 carried over
            // from the copy.
            if (!list1.ReadFile(testOutputFile)) {
              logger.Info("Tester:8: ReadFile(" + testOutputFile + ") failed, returning false");
              return false;
            }

            list1.Logit(LogLevel.Info, "",
                "Tester:9: Read " + testOutputFile + ":", LogDocDepth.LIST_CONTENTS);

          } catch (Exception Ex) {
            logger.Error("Tester: Read/Write list section got ex: " + Ex);
            return false;
          }

          return true;
        }

        /// <summary>
        /// Construct a sample list.
        /// </summary>
        /// <param name="aValue">1..3=sample of that value, otherwise three
        /// placeholder entries</param>
        /// <returns>Created sample</returns>
        public static ShipLogEntryList BuildSample(int aValue) {
          ShipLogEntryItem item;
          // CurIdx 1 marks the second of the three entries added below as current.
          ShipLogEntryList list = new ShipLogEntryList(
              new List<ShipLogEntryItem>(), 1);

          // they all build the same list.
          if (aValue == 1 || aValue == 2 || aValue == 3) {

            // All three items come from the same sample number, so content searches return index 0
            // for any of them.
            item = ShipLogEntryItem.BuildSample(aValue);
            list.AddItem(item);
            item = ShipLogEntryItem.BuildSample(aValue);
            list.AddItem(item);
            item = ShipLogEntryItem.BuildSample(aValue);
            list.AddItem(item);
          } else {
            // need three bogus entries for editing testing.
            item = ShipLogEntryItem.BuildSample(-1);
            list.AddItem(item);
            item = ShipLogEntryItem.BuildSample(-1);
            list.AddItem(item);
            item = ShipLogEntryItem.BuildSample(-1);
            list.AddItem(item);
          }
          return list;
        }

        /// <summary>
        /// This method will update the list so the values are timely
        /// and self-consistent.
        /// </summary>
        /// <returns></returns>
        public bool UpdateSample() {
          logger.Trace("UpdateSample:1:");

          // we won't care if some overlap another...just loop thru all
          foreach (ShipLogEntryItem item in mTheList) {
            // The loop stops at the first failure. Items already updated stay updated.
            if (!item.UpdateSample()) {
              return false;
            }
          }
          return true;
        }

        /// <summary>
        /// Adds an entry based on content and color name.
        /// </summary>
        /// <param name="aContent">Should not be null</param>
        /// <param name="aColorName"></param>
        public void AddEntry(string aContent, string aColorName) {
          // The new item is stored directly and CurIdx is left unchanged.
          mTheList.Add(new ShipLogEntryItem(aContent, aColorName));
        }
        #endregion Format-centric methods
    } // end class ShipLogEntryList
} // end namespace DorvaLix
