/*
 * Keeps an ordered list of scheduled game events with a current-position index, searches it by
 * field, saves and loads it as XML, and each turn fires the events that have come due. CheckEvents
 * walks the list, skips completed items and items whose turn is still ahead of
 * Utility.Work.mStardate, and sends each due item by its EType to a handler. The handlers add or
 * time out victory objectives in Utility.Work.Victory, place or remove ships in GalaxyMap
 * quadrants, and collect message lines. An add-objective item directly followed by a
 * remove-objective item is treated as a pair, and the second supplies the first one's deadline.
 * After the pass, two story checks compare the Enterprise's quadrant with the GRAVEYARD and
 * SRESCUE remove items to show dialogue and change a deadline or completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Xml.Serialization;
using CommonLib;
using WpfGameLib;
using MessageBox = System.Windows.Forms.MessageBox;
using NLog;
using Brushes = System.Drawing.Brushes;
using System.Text;

namespace DorvaLix
{
    /// <summary>
    /// XmlSerializer writes and reads the two public read/write properties, TheListValue and
    /// CurIdxValue. On reading it first builds the object through the parameterless constructor and
    /// then fills it through their setters.
    /// </summary>
    [Serializable()]
    public class EventList
    {
        /// <summary>
        /// Holds the full type name of this class as a string.
        /// </summary>
        public static String CLASS_NAME = typeof(EventList).ToString();

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Order matters: CheckEvents pairs an add-objective item only with the item right after
        /// it, and every Find/Get search returns the first match in this order.
        /// </summary>
        private List<EventItem> mTheList;
        /// <summary>
        /// After Reset this is -1, meaning no current item. Nothing checks it when assigned, so
        /// GetCurrentItem bounds-checks it on every read.
        /// </summary>
        private int mCurIdx;

        #region Public (like C#) access methods for properties
        /// <summary>
        /// Unlike Set, this setter stores the caller's list itself rather than a copy, so later
        /// changes through either reference are seen by both.
        /// </summary>
        public List<EventItem> TheListValue
        {
            get { return mTheList; }
            set { mTheList = value; }
        }
        public int CurIdxValue
        {
            get { return mCurIdx; }
            set { mCurIdx = value; }
        }
        /// <summary>
        /// Reading an out-of-range index returns null instead of throwing. Writing one is silently
        /// ignored, so this indexer can replace items but never append.
        /// </summary>
        [XmlIgnore()]
        public EventItem this[int index]
        {
            get
            {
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
        #endregion

        /// <summary>
        /// Starts with an empty list and mCurIdx of -1. XmlSerializer needs this constructor to
        /// create an instance before filling its properties.
        /// </summary>
        public EventList()
        {
            Reset();
        }

        public EventList(List<EventItem> aTheList, int aCurIdx)
        {
            Set(aTheList, aCurIdx);
        }

        /// <summary>
        /// The list container is new, but the EventItem objects are shared with aItem, so editing
        /// an item through one list shows in the other.
        /// </summary>
        public EventList(EventList aItem)
        {
            Set(aItem);
        }

        public void Reset()
        {
            mTheList = new List<EventItem>();
            mCurIdx = -1;
        }

        /// <summary>
        /// The List constructor copies the element references, so later adds or removes on aTheList
        /// don't reach this list, but edits to the items do. A null aTheList makes that constructor
        /// throw ArgumentNullException, and aCurIdx is stored unchecked.
        /// </summary>
        public void Set(List<EventItem> aTheList, int aCurIdx)
        {
            mTheList = new List<EventItem>(aTheList);
            mCurIdx = aCurIdx;
        }

        public void Set(EventList aFrom)
        {
            mTheList = new List<EventItem>(aFrom.mTheList);
            mCurIdx = aFrom.mCurIdx;
        }

        /// <summary>
        /// Stores a copy made by EventItem's copy constructor, so later changes to the caller's
        /// item are not seen here and the same item can be added again as a separate entry.
        /// </summary>
        public void AddItem(EventItem item)
        {
            EventItem cItem = new EventItem(item);
            mTheList.Add(cItem);
        }
        public int GetCount()
        {
            return mTheList.Count;
        }
        /// <summary>
        /// Same bounds rule as the indexer getter: null for any index outside 0..Count-1.
        /// </summary>
        public EventItem GetItem(int idx)
        {
            if (idx < 0 || idx >= mTheList.Count) { return null; }
            return mTheList[idx];
        }

        /// <summary>
        /// Returns false and leaves the list alone for an out-of-range index. mCurIdx is not
        /// adjusted, so GetCurrentItem afterwards returns whatever item now sits at that position,
        /// or null if it is past the end.
        /// </summary>
        public bool RemoveAt(int aIdx)
        {
            if (aIdx < 0 || aIdx >= mTheList.Count) { return false; }
            mTheList.RemoveAt(aIdx);
            return true;
        }

        /// <summary>
        /// Lets foreach run over an EventList directly, yielding items as object from the live
        /// list. Adding or removing items while that foreach runs makes the List enumerator throw
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (object i in mTheList)
            {
                yield return i;
            }
        }

        #region Find and Get methods
        /// <summary>
        /// Each Find method returns the index of the first match or -1, and each Get method returns
        /// that item or null. Both event id and type are needed here because one SpecEvent can have
        /// both an ADDOBJECTIVE and a REMOVE_OBJECTIVE item.
        /// </summary>
        public int FindTypeStatus(EventItem.SpecEvent aEventId, EventItem.EType aEType)
        {
            for (int i = 0; i < mTheList.Count; i++)
            {
                EventItem cItem = mTheList[i];
                if (cItem.ETypeValue == aEType
                && cItem.EventId == aEventId)
                {
                    return i;
                }
            }
            return -1;
        }

        public EventItem GetTypeStatus(EventItem.SpecEvent aEventId, EventItem.EType aEType)
        {
            foreach (EventItem cItem in mTheList)
            {
                if (cItem.ETypeValue == aEType
                && cItem.EventId == aEventId)
                {
                    return cItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on type alone, so with several objectives the first item of that type in list
        /// order wins.
        /// </summary>
        public int FindEType(EventItem.EType aValue)
        {
            for (int i = 0; i < mTheList.Count; i++)
            {
                EventItem cItem = mTheList[i];
                if (cItem.ETypeValue == aValue)
                {
                    return i;
                }
            }
            return -1;
        }
        public EventItem GetEType(EventItem.EType aValue)
        {
            foreach (EventItem cItem in mTheList)
            {
                if (cItem.ETypeValue == aValue)
                {
                    return cItem;
                }
            }
            return null;
        }

        public int FindESide(Utility.Side aValue)
        {
            for (int i = 0; i < mTheList.Count; i++)
            {
                EventItem cItem = mTheList[i];
                if (cItem.ESideValue == aValue)
                {
                    return i;
                }
            }
            return -1;
        }
        public EventItem GetESide(Utility.Side aValue)
        {
            foreach (EventItem cItem in mTheList)
            {
                if (cItem.ESideValue == aValue)
                {
                    return cItem;
                }
            }
            return null;
        }

        /// <summary>
        /// FindCompleted(false) gives the position of the first event not yet fired.
        /// </summary>
        public int FindCompleted(bool aValue)
        {
            for (int i = 0; i < mTheList.Count; i++)
            {
                EventItem cItem = mTheList[i];
                if (cItem.CompletedValue == aValue)
                {
                    return i;
                }
            }
            return -1;
        }
        public EventItem GetCompleted(bool aValue)
        {
            foreach (EventItem cItem in mTheList)
            {
                if (cItem.CompletedValue == aValue)
                {
                    return cItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares TurnValue for exact equality, not for being due: an item for turn 40 is not
        /// found by FindTurn(41).
        /// </summary>
        public int FindTurn(int aValue)
        {
            for (int i = 0; i < mTheList.Count; i++)
            {
                EventItem cItem = mTheList[i];
                if (cItem.TurnValue == aValue)
                {
                    return i;
                }
            }
            return -1;
        }
        public EventItem GetTurn(int aValue)
        {
            foreach (EventItem cItem in mTheList)
            {
                if (cItem.TurnValue == aValue)
                {
                    return cItem;
                }
            }
            return null;
        }

        /// <summary>
        /// String == compares by value, and a null argument matches an item whose StringArg1Value
        /// is null.
        /// </summary>
        public int FindStringArg1(String aValue)
        {
            for (int i = 0; i < mTheList.Count; i++)
            {
                EventItem cItem = mTheList[i];
                if (cItem.StringArg1Value == aValue)
                {
                    return i;
                }
            }
            return -1;
        }
        public EventItem GetStringArg1(String aValue)
        {
            foreach (EventItem cItem in mTheList)
            {
                if (cItem.StringArg1Value == aValue)
                {
                    return cItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Same value comparison as the StringArg1 search, applied to TextValue.
        /// </summary>
        public int FindText(String aValue)
        {
            for (int i = 0; i < mTheList.Count; i++)
            {
                EventItem cItem = mTheList[i];
                if (cItem.TextValue == aValue)
                {
                    return i;
                }
            }
            return -1;
        }
        public EventItem GetText(String aValue)
        {
            foreach (EventItem cItem in mTheList)
            {
                if (cItem.TextValue == aValue)
                {
                    return cItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for the -1 set by Reset and for any index left past the end after removals.
        /// </summary>
        public EventItem GetCurrentItem()
        {
            if (mCurIdx < 0 || mCurIdx >= mTheList.Count)
            {
                return null;
            }
            return mTheList[mCurIdx];
        }
        #endregion

        /// <summary>
        /// Null-safe wrapper for logging, giving the text "null" when there is no list object.
        /// </summary>
        public static String ToStringP(EventList aValue)
        {
            return aValue == null  ? "null" : aValue.ToString();
        }

        /// <summary>
        /// Reports only the item count, not the items. The null check covers a list cleared through
        /// the TheListValue setter.
        /// </summary>
        public override String ToString()
        {
            return "mTheList= " + (mTheList == null ? "null" : "(Cnt=" + mTheList.Count + ")")
                + ", mCurIdx=" + mCurIdx;
        }

        /// <summary>
        /// Builds the text through LogitDetailToString and writes it to this class's logger at the
        /// same level.
        /// </summary>
        public void Logit(NLog.LogLevel aLevel, String aIndent, String aHeader, IdLibrary.LogDocDepth aDepth)
        {
            String cStr = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel, cStr);
        }

        /// <summary>
        /// Returns an empty string early when IdLibrary.WithinLoggerLevel rejects the level, so no
        /// text is built. THIS_ONLY gives a single header line. Any other depth gives the header,
        /// then each item's own detail indented four more spaces under an "[i]:" label with the
        /// same depth passed on, then an end line. With two items and an empty indent, the labels
        /// come out as "    [0]:" and "    [1]:".
        /// </summary>
        public String LogitDetailToString(NLog.LogLevel aLevel, String aIndent, String aHeader, IdLibrary.LogDocDepth aDepth)
        {
            if (!IdLibrary.WithinLoggerLevel(logger, aLevel))
            {
                return "";
            }
            StringBuilder cBuf = new StringBuilder();
            if (aDepth == IdLibrary.LogDocDepth.THIS_ONLY)
            {
                cBuf.Append(aIndent + aHeader + " EventList. CurIdx=" + mCurIdx + ", item count=" + mTheList.Count + ":");
                return cBuf.ToString();
            }
            cBuf.AppendLine();
            cBuf.AppendLine(aIndent + aHeader + " EventList. CurIdx=" + mCurIdx + ", item count=" + mTheList.Count + " (" + aDepth + "):");

            for (int i = 0; i < mTheList.Count; i++)
            {
                cBuf.AppendLine(mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", aDepth));
            }
            cBuf.Append(aIndent + "    End of EventList");
            return cBuf.ToString();
        }

        #region Serialize/Deserialize members and methods
        /// <summary>
        /// Any serializer or writer failure is logged at Error and rethrown wrapped in an Exception
        /// whose message is "ToXML", with the original as InnerException.
        /// </summary>
        public String ToXML()
        {
            try
            {
                XmlSerializer xmlser = new XmlSerializer(typeof(EventList));
                using (StringWriter sw = new IdLibrary.Utf8StringWriter())
                {
                    xmlser.Serialize(sw, this);
                    return sw.ToString();
                }
            }
            catch (Exception ee)
            {
                logger.Error("ToXML: Exception '" + ee + "'");
                throw new Exception("ToXML", ee);
            }
        }
        /// <summary>
        /// Leaves this object unchanged and returns a new EventList, or null for null or empty
        /// input. ReadFile is what copies a parsed result into this object. Parse failures are
        /// logged and rethrown wrapped, with the original as InnerException.
        /// </summary>
        public EventList FromXML(String xml)
        {
            EventList cParsedXml = null;
            if (xml != null && xml.Length > 0)
            {
                try
                {
                    XmlSerializer xmlSer = new XmlSerializer(typeof(EventList));
                    cParsedXml = (EventList)xmlSer.Deserialize(new StringReader(xml));
                }
                catch (Exception ee)
                {
                    logger.Error("FromXML: Got exception '" + ee + "'");
                    throw new Exception("FromXML", ee);
                }
            }
            return cParsedXml;
        }

        //  This is the method that actually writes the file.
        public bool WriteFile(String fileName)
        {
            bool rtnValue;
            // StreamWriter replaces any existing file. Every exception, including the wrapped one
            // from ToXML, is logged at Info and turned into a false return.
            try
            {
                using (StreamWriter writer = new StreamWriter(fileName))
                {
                    writer.Write(ToXML());
                }
                rtnValue = true;
            }
            catch (Exception e)
            {
                logger.Info("WriteFile: Got exception '" + e + "'");
                rtnValue = false;
            }
            return rtnValue;
        }

        public bool ReadFile(String fileName)
        {
            bool rtnValue;
            // The file is read whole and parsed before Set, so on any failure this list and its
            // index stay as they were. An empty file makes FromXML return null, Set then throws on
            // it, and the catch returns false.
            try
            {
                StreamReader reader = new StreamReader(fileName);
                String sXML = reader.ReadToEnd();
                reader.Close();
                EventList cTempResult = FromXML(sXML);
                Set(cTempResult);
                rtnValue = true;
            }
            catch (Exception e)
            {
                logger.Info("ReadFile: Got exception '" + e + "'");
                rtnValue = false;
            }
            return rtnValue;
        }
        #endregion

        /// <summary>
        /// Matches any item in that quadrant, completed or not. Items without a Spy location are
        /// skipped.
        /// </summary>
        public bool IsEventQuadrant(int aQuadR, int aQuadC)
        {
            foreach (EventItem cItem in mTheList)
            {
                if (cItem.SpyValue != null
                && cItem.SpyValue.QuadRValue == aQuadR
                && cItem.SpyValue.QuadCValue == aQuadC)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Unlike IsEventQuadrant, only pending items count, and both quadrant and sector
        /// coordinates must match.
        /// </summary>
        public bool IsUncompletedEventPlanet(int aQuadR, int aQuadC, int aSecR, int aSecC)
        {
            foreach (EventItem cItem in mTheList)
            {
                if ( (!cItem.CompletedValue)
                && cItem.SpyValue != null
                && cItem.SpyValue.QuadRValue == aQuadR
                && cItem.SpyValue.QuadCValue == aQuadC
                && cItem.SpyValue.SecRValue == aSecR
                && cItem.SpyValue.SecCValue == aSecC)
                {
                    return true;
                }
            }
            return false;
        }

        #region Event Methods
        /// <summary>
        /// Called once per turn. aMessages collects short summary lines for the caller to show.
        /// Each event that produces detail lines gets its own Mission Log dialog during the pass.
        /// updateDisplay comes back true if any handler changed the map.
        /// </summary>
        public void CheckEvents(RectCanvas aCanvas, List<ResultLine> aMessages, Window aWindow, out bool updateDisplay)
        {
            // The count is read once, so any item appended during the pass is first looked at on
            // the next call.
            int cMax = mTheList.Count;
            updateDisplay = false;
            for (int i = 0; i < cMax; i++)
            {
                EventItem cItem = mTheList[i];
                if (cItem.CompletedValue) { continue; }
                // An item is due once the stardate reaches its turn. With TurnValue 50, stardate
                // 49 skips it and stardate 50 or later fires it.
                if (Utility.Work.mStardate < cItem.TurnValue) { continue; }
                EventItem cRemoveItem = null;
                // Passing the following REMOVE_OBJECTIVE item lets HandleAddObjectiveEvent take
                // its turn as the deadline. Only the immediate neighbour is checked, so a remove
                // item placed anywhere else is not paired.
                if (cItem.ETypeValue == EventItem.EType.ADDOBJECTIVE
                && mTheList.Count > (i + 1)
                && mTheList[i + 1].ETypeValue == EventItem.EType.REMOVE_OBJECTIVE)
                {
                    cRemoveItem = mTheList[i + 1];
                }
                List<ResultLine> cDetails;
                bool cLocalUpdate;
                // Every branch of ProcessGameEvent returns true, so each due item is marked
                // completed in the same pass it first becomes due and never fires twice.
                bool cOk = ProcessGameEvent(cItem, cRemoveItem, out cDetails, aCanvas, aWindow, aMessages, Utility.Work.mTurn, out cLocalUpdate);
                if (cOk)
                {
                    cItem.CompletedValue = true;
                    if (cLocalUpdate) { updateDisplay = true; }
                    if (cDetails.Count > 0)
                    {
                        ResultBox.Show(("Mission Log"), (cDetails), null, false, MessageBoxButtons.OK, Utility.MessageFont);
                    }
                }
            }
            List<ResultLine> msgs;
            // Runs after the loop, so a GRAVEYARD remove item that came due in this call has
            // already timed out and is marked completed, which stops this block. It fires only
            // while the search objective is started but not yet ended.
            EventItem addGrave = GetTypeStatus(EventItem.SpecEvent.GRAVEYARD, EventItem.EType.ADDOBJECTIVE);
            EventItem rmGrave = GetTypeStatus(EventItem.SpecEvent.GRAVEYARD, EventItem.EType.REMOVE_OBJECTIVE);
            if (rmGrave != null && addGrave.CompletedValue && !rmGrave.CompletedValue)
            {
                // The sweep happens only when the Enterprise is in the quadrant stored on the
                // remove item, which is checked again on each call.
                Quadrant cQuad = Utility.Work.GalaxyMap.GetEnterpriseLocation();
                if (cQuad.Row == rmGrave.SpyValue.QuadRValue
                && cQuad.Col == rmGrave.SpyValue.QuadCValue)
                {
                    msgs = new List<ResultLine>();
                    msgs.Add(new ResultLine("Enterprise Bridge: Stardate " + Utility.GetStardateString(), ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("Spock: Completing sensor sweep of the quadrant. Wreckage of multiple Federation starships identified.", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("       Heavy residue of Pulse Disruptors as well as phasers and torpedoes of both sides.", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("       I'm also picking up what was heavy jamming. I believe I can formulate a theory of what happened.", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("       A major Klingon fleet attacked Starfleet at the exercise. Heavy jamming resulted in the loss of", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("       automatic control. Manually going into Warp Drive is tricky even for our experienced crew.", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("       Retreat was not an option.", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("       Fighting back went poorly as well. Multiple Klingon ships fired Pulse Disruptors simultaneously at", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("       multiple targets. The few survivors were finished off by conventional means.", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("       The Klingons then spread out to conquer the Federation, which is where we came in.", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("       Jim, this wasn't a battle. This was a slaughter. If we had been here,", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("       we would have been destroyed too.", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("The Bridge descends into stunned silence.", ResultBox.CenterState.Left));
                    ResultBox.Show("Mission Log", msgs, null, false, MessageBoxButtons.OK, Utility.MessageFont);
                    // Marking the remove item completed makes the loop skip it from now on. The
                    // victory item is set to success, so RemoveObjective never times this
                    // objective out.
                    CompleteEvent(rmGrave);
                }
            }

            #region SRESCUE
            EventItem addSRescue = GetTypeStatus(EventItem.SpecEvent.SRESCUE, EventItem.EType.ADDOBJECTIVE);
            EventItem rmSRescue = GetTypeStatus(EventItem.SpecEvent.SRESCUE, EventItem.EType.REMOVE_OBJECTIVE);
            // Same started-but-not-ended test as the GRAVEYARD block, using the SRESCUE item pair.
            if (rmSRescue != null && addSRescue.CompletedValue && !rmSRescue.CompletedValue)
            {
                Quadrant cQuad = Utility.Work.GalaxyMap.GetEnterpriseLocation();
                if (cQuad.Row == rmSRescue.SpyValue.QuadRValue
                && cQuad.Col == rmSRescue.SpyValue.QuadCValue
                && !Utility.Work.mScoutMessageSent)
                {
                    // The new deadline is ten stardates out, but it can only shorten the existing
                    // one. At stardate 200 with a due turn of 230 it becomes 210, while a due turn
                    // of 205 stays 205.
                    int nDate = Utility.Work.mStardate + 10;
                    if (nDate < rmSRescue.TurnValue) { rmSRescue.TurnValue = nDate; }
                    // This call also writes the due turn into the victory item's FinishStardate, so
                    // the objective list shows the same deadline as the remove event.
                    Utility.Work.Events.SetEventCompletionDate(EventItem.SpecEvent.SRESCUE, rmSRescue.TurnValue);
                    // Stardates left for the dialogue: 210 - 200 gives 10 in the example above.
                    int cTurns = rmSRescue.TurnValue - Utility.Work.mStardate;
                    Utility.Work.mScoutMessageSent = true;
                    msgs = new List<ResultLine>();
                    msgs.Add(new ResultLine("Enterprise Bridge: Stardate " + Utility.GetStardateString(), ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("Spock: The Klingons have cornered the Federation Scout and are firing on it.", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("Scotty: Aye, they're being pummelled, all right... Captain, their anti-matter reactor just went critical!", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("        It will last maybe " + cTurns + " starticks, and then BOOM, up she goes. No stopping it.", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("Spock: If we can get close to the Scout, we can beam the crew off coordinating a momentary gap in their shields.", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("       I will work with the transporter room. But as Mr. Scott points out, time is of the essence.", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("", ResultBox.CenterState.Left));
                    msgs.Add(new ResultLine("The Bridge crew hurriedly makes ready.", ResultBox.CenterState.Left));
                    ResultBox.Show("Mission Log", msgs, null, false, MessageBoxButtons.OK, Utility.MessageFont);
                }
            }
            #endregion
        }

        /// <summary>
        /// Acts on the list in Utility.Work.Events rather than necessarily this instance. If either
        /// the remove item or the matching victory item is missing it changes nothing, so the two
        /// deadlines are always updated together.
        /// </summary>
        private void SetEventCompletionDate(EventItem.SpecEvent aSpecEvent, int aStardate)
        {
            EventItem eRemove = Utility.Work.Events.GetTypeStatus(aSpecEvent, EventItem.EType.REMOVE_OBJECTIVE);
            if (eRemove == null) { return; }
            VictoryConditionItem cVictoryItem = Utility.Work.Victory.Items.Find(x => (x.EventId == aSpecEvent));
            if (cVictoryItem == null) { return; }
            eRemove.TurnValue = aStardate;
            cVictoryItem.FinishStardate = aStardate;
        }

        /// <summary>
        /// Sets the item completed and, when a victory item with the same event id exists, records
        /// it as completed with SUCCESS.
        /// </summary>
        private void CompleteEvent(EventItem aEvent)
        {
            aEvent.CompletedValue = true;
            VictoryConditionItem cVictoryItem = Utility.Work.Victory.Items.Find(x => (x.EventId == aEvent.EventId));
            if (cVictoryItem != null)
            {
                cVictoryItem.IsCompleted = true;
                cVictoryItem.IsSuccess = Utility.TriState.SUCCESS;
            }
        }

        /// <summary>
        /// Dispatches on EType. details and updateDisplay are assigned defaults first so every path
        /// leaves them set, including the branches whose handler doesn't produce them.
        /// </summary>
        private bool ProcessGameEvent(EventItem ei, EventItem removeEi, out List<ResultLine> details,
            RectCanvas aCanvas, Window aWindow, List<ResultLine> aSummaryMsgs, int aCurTurn, out bool updateDisplay)
        {
            updateDisplay = false;
            details = new List<ResultLine>();
            switch (ei.ETypeValue)
            {
                case EventItem.EType.ADDOBJECTIVE:
                    return HandleAddObjectiveEvent(ei, removeEi, out details, aCanvas, aSummaryMsgs, out updateDisplay);

                case EventItem.EType.ADDUNIT:
                    return HandleAddUnitEvent(ei, aCanvas, aSummaryMsgs);

                case EventItem.EType.REMOVE_OBJECTIVE:
                    bool cOk = RemoveObjective(ei, aCanvas, aSummaryMsgs, out details, out updateDisplay);
                    if (!cOk) { return true; }
                    return true;

                case EventItem.EType.MESSAGE:
                    // A MESSAGE item only adds its StringArg2Value text in blue to the turn
                    // summary.
                    aSummaryMsgs.Add(new ResultLine(ei.StringArg2Value, Brushes.Blue));
                    return true;
            }
            // An unknown type shows an error but still returns true, so the item is completed and
            // the error is not repeated each turn.
            ResultBox.ShowError("ProcessGameEvent: Type " + ei.ETypeValue + " unrecognized");
            return true;
        }

        /// <summary>
        /// Called when a remove item comes due. It returns true only when it timed out an objective
        /// or handled GRAVEYARD.
        /// </summary>
        private bool RemoveObjective(EventItem ei, RectCanvas aCanvas, 
            List<ResultLine> aSummaryMsgs, out List <ResultLine> aDetails, out bool updateDisplay)
        {
            updateDisplay = false;
            aDetails = new List<ResultLine>();
            VictoryConditionItem cVic = Utility.Work.Victory.Items.Find(x => (x.EventId == ei.EventId));
            // Does nothing when no victory item has this event id or it is already completed, such
            // as a GRAVEYARD objective finished through CompleteEvent.
            if (cVic == null || cVic.IsCompleted) { return false; }
            // A successful objective is left alone and produces no message. Anything else is
            // marked timed out.
            if (cVic.IsSuccess != Utility.TriState.SUCCESS)
            {
                cVic.MarkTimedOut();
                // For "rescueplanet" objectives the unit placed by the matching add event is taken
                // off the map, chosen by event id.
                if (cVic.FigureName == "rescueplanet")
                {
                    if (cVic.EventId == EventItem.SpecEvent.BLACKHOLE)
                    {
                        Utility.Work.GalaxyMap.GetQuadrant(ei.SpyValue.QuadRValue, ei.SpyValue.QuadCValue).RemoveResearchBase();
                    }
                    else if (cVic.EventId == EventItem.SpecEvent.NEBULA)
                    {
                        Utility.Work.GalaxyMap.GetQuadrant(ei.SpyValue.QuadRValue, ei.SpyValue.QuadCValue).RemoveSupplyShip();
                    }
                    else if (cVic.EventId == EventItem.SpecEvent.SRESCUE)
                    {
                        Utility.Work.GalaxyMap.GetQuadrant(ei.SpyValue.QuadRValue, ei.SpyValue.QuadCValue).RemoveScoutShip();
                    }
                    else if (cVic.EventId == EventItem.SpecEvent.GRAVEYARD)
                    {
                        // GRAVEYARD returns right after filling the log lines, so it adds no
                        // summary line and doesn't request a redraw. CheckEvents shows the lines
                        // because the list is not empty.
                        aDetails.Add(new ResultLine("Captain's Personal Log: Stardate " + Utility.GetStardateString(), ResultBox.CenterState.Left));
                        aDetails.Add(new ResultLine("", ResultBox.CenterState.Left));
                        aDetails.Add(new ResultLine("I have reached the frustrating conclusion I must call off the search", ResultBox.CenterState.Left));
                        aDetails.Add(new ResultLine("to find out what happened to our missing starships.", ResultBox.CenterState.Left));
                        aDetails.Add(new ResultLine("", ResultBox.CenterState.Left));
                        aDetails.Add(new ResultLine("There are simply too many other pressing matters.", ResultBox.CenterState.Left));
                        return true;
                    }
                    else
                    {
                        // Other rescueplanet objectives clear their planet through the victory
                        // item instead of a quadrant call.
                        cVic.EmptyPlanet();
                    }
                    updateDisplay = true;
                }
                // Every timed-out objective except GRAVEYARD adds its StringArg2Value text to the
                // summary in dark red.
                aSummaryMsgs.Add(new ResultLine(ei.StringArg2Value, Brushes.DarkRed));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Registers a new victory objective for the event and then sets up the map for the event
        /// ids that need it.
        /// </summary>
        private bool HandleAddObjectiveEvent (EventItem ei, EventItem removeEi, out List<ResultLine> details, 
            RectCanvas aCanvas, List<ResultLine> aSummaryMsgs, out bool updateDisplay)
        {
            // With a paired remove item its turn is the deadline. Otherwise the deadline is
            // IntArg2Value stardates from now: stardate 120 with IntArg2Value 30 gives 150.
            int eDue = (removeEi != null) ? removeEi.TurnValue : ei.IntArg2Value + Utility.Work.mStardate;
            String eDescription = ei.StringArg2Value;
            String eFigureName = ei.StringArg1Value;
            updateDisplay = false;
            // The objective takes its title from TextValue, its figure from StringArg1Value and
            // its description from StringArg2Value. It starts UNDECIDED, and the due stardate
            // fills both deadline arguments.
            VictoryConditionItem item = new VictoryConditionItem(ei.TextValue, Utility.TriState.UNDECIDED, false, eFigureName,
                ei.ESideValue, eDue, eDescription, eDue, ei.EventId);
            // The score grows with the mission year: year 3 gives 300.
            item.Score = 100 * Utility.Work.mMissionYear;
            Utility.Work.Victory.Items.Add(item);
            details = new List <ResultLine>();
            LocShipItem loc = ei.SpyValue;
            if (ei.EventId == EventItem.SpecEvent.BLACKHOLE)
            {
                Quadrant cQuad = Utility.Work.GalaxyMap.GetQuadrant(loc.QuadRValue, loc.QuadCValue);
                Sector cSec = cQuad.GetPlanetLocation();
                if (cSec != null)
                {
                    cQuad.MoveResearchBase(cSec.Row, cSec.Col, ei);
                }
                updateDisplay = true;
            }
            else if (ei.EventId == EventItem.SpecEvent.NEBULA)
            {
                Quadrant cQuad = Utility.Work.GalaxyMap.GetQuadrant(loc.QuadRValue, loc.QuadCValue);
                // After the AddShip(null, 1) call, a KSUPPLY ship carrying one ordinary AD_CARGO
                // equipment item is added. Its id comes from GetNextId.
                cQuad.AddShip(null, 1);
                ShipItem s1 = cQuad.AddShip(ShipItem.ContentType.KSUPPLY, 1);
                s1.EquipmentValue.AddItem(new EquipmentItem(Utility.Work.GetNextId(),
                    EquipmentItem.EquipmentType.AD_CARGO, EquipmentItem.EquipLevelType.ORDINARY, EquipmentItem.EquipLevelType.ORDINARY));
                updateDisplay = true;
            }
            else if (ei.EventId == EventItem.SpecEvent.SRESCUE)
            {
                    Quadrant cQuad = Utility.Work.GalaxyMap.GetQuadrant(loc.QuadRValue, loc.QuadCValue);
                    // Adds the AddShip(null, 3) group and one FEDSCOUT to the scout's quadrant.
                    cQuad.AddShip(null, 3);
                    cQuad.AddShip(ShipItem.ContentType.FEDSCOUT, 1);
                    updateDisplay = true;
            }
            else if (ei.EventId == EventItem.SpecEvent.GRAVEYARD)
            {
                Quadrant cQuad = Utility.Work.GalaxyMap.GetQuadrant(loc.QuadRValue, loc.QuadCValue);
                // The ENTWRECK count is Next(4) + 2, so a roll of 1 gives 3 wrecks. One WRECK and
                // one FRGWRECK are added as well.
                cQuad.AddShip(ShipItem.ContentType.ENTWRECK, Utility.rnd.Next(4) + 2);
                cQuad.AddShip(ShipItem.ContentType.WRECK, 1);
                cQuad.AddShip(ShipItem.ContentType.FRGWRECK, 1);
                updateDisplay = true;
                details.Add(new ResultLine("Captain's Personal Log: Stardate " + Utility.GetStardateString(), ResultBox.CenterState.Left));
                details.Add(new ResultLine("", ResultBox.CenterState.Left));
                details.Add(new ResultLine("Starfleet Command ordered us back to help against the Klingon invasion.", ResultBox.CenterState.Left));
                details.Add(new ResultLine("", ResultBox.CenterState.Left));
                details.Add(new ResultLine("But where is the rest of Starfleet? We seem to be the only ship fighting back.", ResultBox.CenterState.Left));
                details.Add(new ResultLine("Likewise, why so little communication with Command? Just general messages.", ResultBox.CenterState.Left));
                details.Add(new ResultLine("", ResultBox.CenterState.Left));
                details.Add(new ResultLine("Spock says the last we knew, Starfleet went to some kind of combined exercise", ResultBox.CenterState.Left));
                details.Add(new ResultLine("near Quadrant " + ei.SpyValue.QuadRValue + "," + ei.SpyValue.QuadCValue + ". I must find out what happened.", ResultBox.CenterState.Left));
                details.Add(new ResultLine("", ResultBox.CenterState.Left));
                details.Add(new ResultLine("I ... MUST ... FIND ... OUT." , ResultBox.CenterState.Left));
                // Returns early, so GRAVEYARD adds no green summary line. Its log lines reach the
                // player through the detail dialog in CheckEvents.
                return true;
            }
            // All other added objectives announce their TextValue title in green in the turn
            // summary.
            aSummaryMsgs.Add(new ResultLine(ei.TextValue, Brushes.Green));
            return true;
        }

        /// <summary>
        /// Reads a row from StringArg1Value and a column from StringArg2Value, then reports the
        /// event's text in the summary.
        /// </summary>
        private bool HandleAddUnitEvent(EventItem ei, RectCanvas aCanvas, List<ResultLine> aSummaryMsgs)
        {
            int row, col;
            Utility.Side side = ei.ESideValue;
            EventItem.EType eventType = ei.ETypeValue;
            // Both values must be whole integers. "12" parses, but "" or "a" does not, and if the
            // row fails the column is never parsed.
            if (!int.TryParse(ei.StringArg1Value, out row) || !int.TryParse(ei.StringArg2Value, out col))
            {
                aSummaryMsgs.Add(new ResultLine("Invalid coordinate for reinforcement Type '" + eventType + "', skipping",
                    System.Drawing.Brushes.DarkRed));
                // Returning true completes the item, so a bad coordinate is reported once and
                // never retried.
                return true;
            }
            aSummaryMsgs.Add(new ResultLine(ei.TextValue));
            // The log gives the turn as mTurn + 1.
            logger.Info("HandleRandomSpyEvent: Added '" + ei.TextValue + "' on turn " + (Utility.Work.mTurn + 1));
            return true;
        }

        #endregion
    }
}
