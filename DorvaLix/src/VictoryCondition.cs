/*
 * Tracks a list of victory objectives, decides the Federation-saving objective from the galaxy
 * map's Klingon count, sums item scores and reports which objectives became completed since an
 * earlier capture. State can be copied item by item, turned to and from XML with XmlSerializer,
 * and written to or read from a file. Reading follows the path file text → FromXML → Set, and Set
 * replaces Items. ReportChanges expects a VictoryCondition captured earlier, such as one made with
 * the copy constructor, and matches its items to the current ones by name. IsObjectivePlanet finds
 * an open objective whose name encodes the Enterprise's current quadrant and a given sector.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using CommonLib;
using static DorvaLix.Utility;
using Quadrant = DorvaLix.Quadrant;
using static WpfGameLib.IdLibrary;

#endregion

namespace DorvaLix
{
    /// <summary>
    /// Set of conditions to achieve for victory
    /// </summary>
    public class VictoryCondition
    {
        /// <summary>
        /// Items are found by comparing their Name with these strings exactly, so an objective only
        /// counts as this condition when its Name matches character for character.
        /// </summary>
        public const string SAVEFEDERATION_CONDITION = "Save the Federation";
        public const string RESCUEPLANET_CONDITION = "Rescue Planet";

        #region Constructors

        public VictoryCondition()
        {
            // An empty list here lets XmlSerializer, which needs this parameterless constructor,
            // fill Items during FromXML.
            Items = new List<VictoryConditionItem>();
        }

        public VictoryCondition(VictoryCondition aFrom)
        {
            // The copy holds new item objects built from each source item, so setting a field such
            // as IsCompleted on an item of one instance leaves the other instance's item object as
            // it was.
            Set(aFrom);
        }

        #endregion Constructors

        #region Fields

        public List<VictoryConditionItem> Items;

        #endregion Fields

        private void Set(VictoryCondition aFrom)
        {
            // aFrom is read before Items is replaced, so a null aFrom leaves the items as they were.
            Items = new List<VictoryConditionItem>(aFrom.Items.Count);

            foreach (VictoryConditionItem item in aFrom.Items)
            {
                Items.Add(new VictoryConditionItem(item));
            }
        }

        /// <summary>
        /// victory condition:  all klingons gone
        /// </summary>
        /// <param name="aMessages"></param>
        /// <returns></returns>
        public TriState VictorySaveFederation(List<ResultLine> aMessages)
        {
            VictoryConditionItem vci = Items.Find(x => x.Name == SAVEFEDERATION_CONDITION);
            // An objective already completed keeps its recorded outcome, and the galaxy map is not
            // checked again. Without the objective nothing is decided.
            if (vci == null || vci.IsCompleted)
            {
                return vci?.IsSuccess ?? TriState.UNDECIDED;
            }
            // Victory needs zero Klingons in the whole galaxy. While any remain, the result stays
            // UNDECIDED and the objective stays open, so the check runs again on later calls.
            if (Work.GalaxyMap.GetKlingonCount() > 0)
            {
                return TriState.UNDECIDED;
            }
            // federation wins
            UpdateObjective(Side.WHITE, vci, Side.WHITE, -1);
            aMessages.Add(new ResultLine("Federation is Saved condition achieved.", ResultBox.CenterState.Left));
            vci.IsSuccess = TriState.SUCCESS;

            return vci.IsSuccess;
        }

        /// <summary>
        /// The outcome is SUCCESS only when the leading side equals the wanted side, otherwise
        /// FAIL. Either way the item becomes completed, which freezes its result for
        /// VictorySaveFederation.
        /// </summary>
        private void UpdateObjective(Side aLeaderSide, VictoryConditionItem vci, Side aDesiredSide, int aScore)
        {
            if (aLeaderSide == aDesiredSide)
            {
                vci.IsSuccess = TriState.SUCCESS;
            }
            else
            {
                vci.IsSuccess = TriState.FAIL;
            }
            vci.IsCompleted = true;
        }

        public int GetObjectiveScore()
        {
            // Adds every item's Score whether or not it is completed. For example, scores 5 and 10
            // give 15, and an empty list gives 0.
            int score = 0;
            foreach (VictoryConditionItem item in Items)
            {
                score += item.Score;
            }

            return score;
        }

        public void TimeOutAll()
        {
            foreach (VictoryConditionItem item in Items)
            {
                item.MarkTimedOut();
            }
        }

        public VictoryConditionItem GetByEventId(EventItem.SpecEvent aEventId)
        {
            // Returns the first item with that event id, or null if there is none.
            return Items.Find(x => x.EventId == aEventId);
        }

        public string ToXML()
        {
            try
            {
                // XmlSerializer writes the public Items field. Any exception is logged and
                // rethrown wrapped with the message "ToXML".
                XmlSerializer serializer = new XmlSerializer(typeof (VictoryCondition));
                using (StringWriter textWriter = new Utf8StringWriter())
                {
                    serializer.Serialize(textWriter, this);
                    return textWriter.ToString();
                }
            }
            catch (Exception e)
            {
                logger.Error($"ToXML: Exception '{e}'");
                throw new Exception("ToXML", e);
            }
        }

        /// <summary>
        /// Does not change this instance. It returns a new object, returns null for null or empty
        /// input, and wraps parse failures in an exception with the message "FromXML".
        /// </summary>
        public VictoryCondition FromXML(string xml)
        {
            VictoryCondition obj = null;
            if (xml != null && xml.Length > 0)
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof (VictoryCondition));
                    TextReader textReader = new StringReader(xml);

                    obj = (VictoryCondition) serializer.Deserialize(textReader);
                }
                catch (Exception e)
                {
                    logger.Error($"FromXML: Got exception '{e}'");
                    throw new Exception("FromXML", e);
                }
            }
            return obj;
        }

        /// <summary>
        /// writes the Victory condition state to a file
        /// </summary>
        /// <returns>true for success; false for failure</returns>
        public bool WriteFile(string fileName)
        {
            // Errors are logged and reported as false instead of being thrown.
            bool ok;
            try
            {
                using (StreamWriter file = new StreamWriter(fileName))
                {
                    file.Write(ToXML());
                }
                ok = true;
            }
            catch (Exception e)
            {
                logger.Info($"WriteFile: Got exception '{e}'");
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// reads the Victory condition state from a file
        /// </summary>
        /// <returns>true for success; false for failure</returns>
        public bool ReadFile(string fileName)
        {
            try
            {
                StreamReader file = new StreamReader(fileName);
                string vicStr = file.ReadToEnd();
                file.Close();
                // An empty file makes FromXML return null, so Set then fails on aFrom.Items and
                // the method returns false with Items unchanged.
                VictoryCondition vc = FromXML(vicStr);
                Set(vc);
            }
            catch (Exception e)
            {
                logger.Info($"ReadFile: Got exception '{e}'");
                return false;
            }
            return true;
        }

        /// <summary>
        /// report conditions that were newly completed
        /// </summary>
        public void ReportChanges(VictoryCondition saveVictory)
        {
            List<ResultLine> msgList = new List<ResultLine>();
            foreach (VictoryConditionItem vci in Items)
            {
                // Items are matched with the earlier capture by Name, and an item absent from that
                // capture is never reported.
                VictoryConditionItem savedVci = saveVictory.Items.Find(x => x.Name == vci.Name);
                // Only the change from not completed to completed counts. An item open in the
                // capture and completed now gives one line, while an item completed in both gives
                // none.
                if (savedVci != null && (!savedVci.IsCompleted && vci.IsCompleted))
                {
                    msgList.Add(new ResultLine(
                        $"Victory Condition   \"{vci.Name}\"  completed for {vci.Score} VP",
                        ResultBox.CenterState.Left));
                }
            }

            // The dialog appears only when at least one objective changed.
            if (msgList.Count > 0)
            {
                ResultBox.Show("Victory Points Scored", msgList);
            }
        }

        /// <summary>
        /// return whether all defined conditions are fulfilled
        /// </summary>
        public bool AllConditionsFulFilled()
        {
            // True when no item is still open, which includes an empty list.
            return (Items.Find(x => !x.IsCompleted) == null);
        }

        /// <summary>
        /// return item for this objective location
        /// </summary>
        public VictoryConditionItem IsObjectivePlanet(int row, int col)
        {
            // The Enterprise quadrant is fetched once and compared against the quadrant part of
            // each item's name.
            Quadrant entQuad = Work.GalaxyMap.GetEnterpriseLocation();
            foreach (VictoryConditionItem item in Items)
            {
                int qrow;
                int qcol;
                int srow;
                int scol;
                // Names that do not parse are skipped. The quadrant part of the name is compared
                // with the Enterprise's quadrant, and the sector part with row and col.
                if (!item.IsCompleted && VictoryConditionItem.ExtractCoordFromString(item.Name, out qrow, out qcol, out srow, out scol) &&
                    qrow == entQuad.Row && qcol == entQuad.Col && srow == row && scol == col)
                {
                    // The first matching item in list order is returned; null means no open
                    // objective at that sector.
                    return item;
                }
            }
            return null;
        }

        #region Private Members

        /// <summary>
        /// One logger is shared by all instances.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion Private Members
    }
}
