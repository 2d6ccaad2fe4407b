/*
 * Models one ship or map object as an id, a name, a ContentType, current and maximum energy, and a
 * PersonnelList and an EquipmentList, and carries the game rules that act on them. An instance
 * starts at the Reset defaults or takes values through Set. The value and copy constructors and
 * ReadFile all go through Set. State round-trips as XML through ToXML and FromXML, and WriteFile
 * and ReadFile store that text in a file. Logit and LogitDetailToString report the state at a
 * chosen LogDocDepth by asking each list entry for its own report. The rest, healing and damage
 * rules read levels from the two lists, draw from the shared Utility.rnd and read Utility.Work for
 * the galaxy map and the activity table.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using static WpfGameLib.IdLibrary;
using NLog;

namespace DorvaLix
{
    /// <summary>
    /// Marked Serializable for runtime serialization. ToXML and FromXML instead use XmlSerializer,
    /// which reads and writes the public read/write properties below.
    /// </summary>
    [Serializable]
    public class ShipItem
    {
        /// <summary>
        /// Holds the full type name, DorvaLix.ShipItem, computed once when the class initializes.
        /// Because it is static, XmlSerializer does not write it.
        /// </summary>
        public static string CLASS_NAME = typeof(ShipItem).ToString();
        /// <summary>
        /// Shared by all instances. GetCurrentClassLogger names it after this class, and
        /// LogitDetailToString checks its level before building any report.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #region Enumerations
        /// <summary>
        /// Says what a map cell or ship holds. IsStar, IsWreck, IsKlingon, IsPlanetType and related
        /// methods group these values, TypeToName gives display names, and Reset uses EMPTY.
        /// </summary>
        public enum ContentType { ENTERPRISE, FEDSCOUT, KLINGON, KFRIGATE, KCOMMANDER, KSUPPLY,
            STAR, BLACKHOLE, BLUESTAR, REDSTAR, WRECK,
            ENTWRECK, FRGWRECK, ADWRECK, PULSEWRECK, CMDWRECK,
            FBASE, COLONY1, PLANET1, ASTEROID1, EXPLORED1, EMPTY}

        /// <summary>
        /// Chooses the branch in Rest. The SB_ values dock through StarbaseDock and the SPACE_
        /// values only recharge energy. The COMBAT variants pass one time unit with smaller loads
        /// instead of three.
        /// </summary>
        public enum RestType { SB_PEACE, SB_COMBAT, SPACE_PEACE, SPACE_COMBAT }

        #endregion

        #region Instance values
        #region - <mId> int Id [default: -1]
        private int mId;
        public int IdValue
        {
            get { return mId; }
            set { mId = value; }
        }
        #endregion
        #region - <mName> String Name [default: "unused"]
        private string mName;
        public string NameValue
        {
            get { return mName; }
            set { mName = value; }
        }
        #endregion
        #region - <mType> ContentType Type [default: EMPTY]
        private ContentType mType;
        public ContentType TypeValue
        {
            get { return mType; }
            set { mType = value; }
        }
        #endregion
        #region - <mEnergy> int Energy [default: -1]
        /// <summary>
        /// Rest and StarbaseDock raise this by at most MaxEnergyValue minus EnergyValue.
        /// </summary>
        private int mEnergy;
        public int EnergyValue
        {
            get { return mEnergy; }
            set { mEnergy = value; }
        }
        #endregion
        #region - <mMaxEnergy> int MaxEnergy [default: -1]
        private int mMaxEnergy;
        public int MaxEnergyValue
        {
            get { return mMaxEnergy; }
            set { mMaxEnergy = value; }
        }
        #endregion
        #region - <PersonnelList> Personnel [default: empty]
        /// <summary>
        /// Assigning through PersonnelValue stores the given list object itself, while Set and the
        /// value constructor wrap the argument in a new PersonnelList.
        /// </summary>
        private PersonnelList mPersonnel;
        public PersonnelList PersonnelValue
        {
            get { return mPersonnel; }
            set { mPersonnel = value; }
        }
        #endregion
        #region - <EquipmentList> Equipment [default: empty]
        /// <summary>
        /// Assigning through EquipmentValue stores the given list object itself, while Set and the
        /// value constructor wrap the argument in a new EquipmentList.
        /// </summary>
        private EquipmentList mEquipment;
        public EquipmentList EquipmentValue
        {
            get { return mEquipment; }
            set { mEquipment = value; }
        }
        #endregion

        #endregion // Instance values
        #region Constructors
        // CRITICAL: NOTE: Set Value and ToString for each instance variable added
        // NOTE NOTE: check uses of Set(x1...xn) after any change!

        /// <summary>
        /// main constructor, set up ShipItem with default values
        /// </summary>
        public ShipItem() {
            // A new default instance starts with non-null empty lists rather than nulls.
            Reset();
        }
        /// <summary>
        /// constructor, set ShipItem to supplied values
        /// </summary>
        public ShipItem(
        int aId,
        string aName,
        ContentType aType,
        int aEnergy,
        int aMaxEnergy,
        PersonnelList aPersonnel,
        EquipmentList aEquipment) {
              // Delegates to Set, so construction and later reassignment build the lists the same
              // way.
              Set(aId,aName,aType,aEnergy,aMaxEnergy,
                  aPersonnel, aEquipment);
        }
        /// <summary>
        /// constructor, set ShipItem to copy of supplied instance
        /// </summary>
        /// <param name="aItem">instance to copy</param>
        public ShipItem(ShipItem aItem) {
            // aItem must not be null, since Set reads its fields directly.
            Set(aItem);
        }

        /// <summary>
        /// reset ShipItem to default values
        /// </summary>
        public void Reset() {
            // BuildSample returns this state for any value other than 1 to 3, and Tester reads a
            // file into an instance that starts here.
            mId = -1;
            mName = "unused";
            mType = ContentType.EMPTY;
            mEnergy = -1;
            mMaxEnergy = -1;
            mPersonnel = new PersonnelList();
            mEquipment = new EquipmentList();
        }
        /// <summary>
        /// set this instance to given values
        /// </summary>
        public void Set(
        int aId,
        string aName,
        ContentType aType,
        int aEnergy,
        int aMaxEnergy,
        PersonnelList aPersonnel,
        EquipmentList aEquipment) {
            // Scalars are assigned as given. The two lists are rebuilt from the arguments, so the
            // instance holds new list objects rather than the caller's.
            mId = aId;
            mName = aName;
            mType = aType;
            mEnergy = aEnergy;
            mMaxEnergy = aMaxEnergy;
            mPersonnel = new PersonnelList(aPersonnel);
            mEquipment = new EquipmentList(aEquipment); 
        }
        /// <summary>
        /// set this instance to copy of supplied instance
        /// </summary>
        public void Set(ShipItem aFrom) {
            // Reads the private fields of aFrom directly. A null aFrom throws
            // NullReferenceException on the first read, before any field here changes.
            mId = aFrom.mId;
            mName = aFrom.mName;
            mType = aFrom.mType;
            mEnergy = aFrom.mEnergy;
            mMaxEnergy = aFrom.mMaxEnergy;
            mPersonnel = new PersonnelList(aFrom.mPersonnel);
            mEquipment = new EquipmentList(aFrom.mEquipment); 
        }
        #endregion

        #region Utility methods

        /// <summary>
        /// return a print-friendly string version of aValue
        /// will print "null" if it is null
        /// </summary>
        /// <param name="aValue">value to print</param>
        public static string ToStringP(ShipItem aValue) {
            // Lets callers log a reference that may be null without a null check of their own.
            return (aValue == null ? "null" : aValue.ToString());
        }

        /// <summary>
        /// Gives the one-line summary used by ToStringP and by THIS_ONLY reports. The lists appear
        /// only as counts.
        /// </summary>
        public override string ToString() {
            return "mId=" + mId + ", mName='" + mName + "', mType=" + mType + ", mEnergy=" + mEnergy
        + ", mPersonnel= " + ( mPersonnel == null ? "null" : "(Cnt=" + mPersonnel.GetCount() + ")" )
        + ", mEquipment= " + ( mEquipment == null ? "null" : "(Cnt=" + mEquipment.GetCount() + ")" );
        }

        /// <summary>
        /// log class at supplied level, with indent and method description prefixed
        /// </summary>
        /// <param name="aLevel">message log level</param>
        /// <param name="aIndent">message indent</param>
        /// <param name="aHeader">string to prefix before actual Logit</param>
        /// <param name="aDepth">depth of detail</param>
        public void Logit(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth) {
            // Logs whatever LogitDetailToString builds. At a level the logger rejects, that text
            // is empty.
            string msg = LogitDetailToString(aLevel,aIndent,aHeader,aDepth);
            logger.Log(aLevel,msg);
        }

        /// <summary>
        /// produce a log-file friendly report of the details of this class at aDepth
        /// </summary>
        /// <param name="aLevel">logging message level</param>
        /// <param name="aIndent">indentation of each line</param>
        /// <param name="aHeader">to start report</param>
        /// <param name="aDepth">level of detail desired</param>
        public string LogitDetailToString(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth) {
            // A report at a level that WithinLoggerLevel rejects is skipped here, before any
            // string building.
            if (!WithinLoggerLevel(logger,aLevel))
                return "";
            StringBuilder buf = new StringBuilder();
            // THIS_ONLY produces a single line with no trailing newline.
            if ( aDepth == LogDocDepth.THIS_ONLY) {
                buf.Append(aIndent + aHeader + " " + ToString());
                return buf.ToString();
            }
            // Deeper reports are multi-line: a header naming the depth, two field lines, a blank
            // line, one section per list, and a closing line.
            buf.AppendLine(aIndent + aHeader + " ShipItem (" + aDepth + "):");
            buf.AppendLine(aIndent + "    mId=" + mId + ", mName='" + mName + "', mType=" + mType );
            buf.AppendLine(aIndent + "    mEnergy=" + mEnergy + ", MaxEnergy=" + mMaxEnergy );
            buf.AppendLine();
            // A null or empty personnel list gets a single line instead of a count header.
            if (mPersonnel == null || mPersonnel.GetCount()<1)
                buf.AppendLine(aIndent + "    mPersonnel is null or empty");
            else {
                buf.AppendLine(aIndent + "    mPersonnel (Count=" + mPersonnel.GetCount() + "):");
                for (int i = 0; i < mPersonnel.GetCount(); i++) {
                    string s;
                    switch (aDepth) {
                        case LogDocDepth.LIST_CONTENTS:
                            // Each entry is indented four more spaces and headed with its index,
                            // such as [0]:. LIST_CONTENTS recurses at full depth.
                            s = mPersonnel[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", aDepth );
                            break;
                        // Item depth is remapped: LIST_ITEM_CONTENTS asks items for LIST_ITEMS, and
                        // LIST_ITEMS asks them for THIS_ONLY. LIST_CONTENTS passes through unchanged.
                        case LogDocDepth.LIST_ITEM_CONTENTS:
                            s = mPersonnel[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", LogDocDepth.LIST_ITEMS);
                            break;
                        case LogDocDepth.LIST_ITEMS:
                            s = mPersonnel[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", LogDocDepth.THIS_ONLY);
                            break;
                        // THIS_ONLY returned earlier, so only an unlisted depth reaches this.
                        default:
                            s = "unknown";
                            break;
                    }
                    buf.AppendLine(s);
                }
            }
            // Unlike the personnel section, equipment always gets a count header, so an empty list
            // prints Count=0 and no entry lines.
            buf.AppendLine(aIndent + "    mEquipment (Count=" + mEquipment.GetCount() + "):");
            for (int i = 0; i < mEquipment.GetCount(); i++) {
                string s;
                switch (aDepth) {
                    case LogDocDepth.LIST_CONTENTS:
                        // Equipment entries get the same depth remapping as personnel.
                        s = mEquipment[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", aDepth );
                        break;
                    case LogDocDepth.LIST_ITEM_CONTENTS:
                        s = mEquipment[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", LogDocDepth.LIST_ITEMS);
                        break;
                    case LogDocDepth.LIST_ITEMS:
                        s = mEquipment[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", LogDocDepth.THIS_ONLY);
                        break;
                    default:
                        s = "unknown";
                        break;
                }
                buf.AppendLine(s);
            }
            buf.AppendLine(aIndent + "    End of ShipItem");
            return buf.ToString();
        }

        public string ToXML() {
            try {
                // XmlSerializer writes the public read/write properties, so IdValue, NameValue,
                // TypeValue, both energies and both lists make up the XML.
                XmlSerializer serializer = new XmlSerializer(typeof(ShipItem));

                // Serializes into a string writer and returns its text. The writer is disposed
                // after the text is read.
                using (StringWriter textWriter = new Utf8StringWriter()) {
                    serializer.Serialize(textWriter,this);
                    return textWriter.ToString();
                }
            } catch (Exception e) { 
               logger.Error("ToXML: Exception '" + e + "'");
                throw new Exception("ToXML",e); 
            }
        }

        /// <summary>
        /// Leaves this instance unchanged and returns a new ShipItem parsed from xml, or null when
        /// xml is null or empty. Parse failures are logged and rethrown, wrapped with the message
        /// FromXML.
        /// </summary>
        public ShipItem FromXML( string xml) {
            ShipItem inst = null;
            if ( xml != null && xml.Length > 0 ) {
                try {
                    XmlSerializer serializer = new XmlSerializer(typeof(ShipItem));
                    inst = (ShipItem) serializer.Deserialize(new StringReader(xml));
                } catch (Exception e) {
                    logger.Error("FromXML: Got exception '" + e + "'");
                    throw new Exception("FromXML",e);
                }
            }
            return inst;
        }

        /// <summary>
        /// Write to supplied file name, complete serialization of this instance
        /// </summary>
        /// <param name="fileName">file name to write</param>
        /// <returns>true if write was okay, false if not</returns>
        public bool WriteFile( string fileName ) {
            try {
                // StreamWriter given a path creates the file or overwrites an existing one. ToXML
                // runs inside the try, so a serialization error also ends in false.
                using (StreamWriter file = new StreamWriter(fileName)) {
                    file.Write(ToXML());
                }
            } catch (Exception e) {
               // Failures are logged at Info, not Error, and reported only through the return
               // value.
               logger.Info("WriteFile: Got exception '" + e + "'");
               return false;
            }
            return true;
        }

        /// <summary>
        /// Read from supplied file name, complete serialization of this instance
        /// </summary>
        /// <param name="fileName">file name to read</param>
        /// <returns>true if read was okay, false if not</returns>
        public bool ReadFile(string fileName) {
            try {
                using (StreamReader file = new StreamReader(fileName)) {
                    // Reads the whole file as one string and parses it. Current values are
                    // replaced only after FromXML returns, so a parse failure leaves them as they
                    // were.
                    string buf = file.ReadToEnd();
                    ShipItem inst = FromXML(buf);
                    // An empty file makes FromXML return null. Set then throws before changing
                    // anything, so the method returns false and this instance keeps its values.
                    Set(inst);
                }
            } catch (Exception e) {
               logger.Info("ReadFile: Got exception '" + e + "'");
               return false;
            }
            return true;
        }

        #endregion // Utility methods
        #region Tester

        /// <summary>
        /// main test harness
        /// </summary>
        public static bool Tester() {
            // The name is relative, so the test file lands in the process's current directory and
            // is overwritten on each run.
            string fileName = "testShip.xml";
            logger.Info(""); logger.Info("Tester:1:");
            ShipItem aInst, bInst, cInst;
            // Runs three stages, each in its own try: construction, logging, then a write and read
            // round trip. The first failure logs and returns false.
            try {
                aInst = new ShipItem();
                bInst = BuildSample(1);
                // cInst is a copy of sample 1 with only its id changed, so its logged line should
                // differ from bInst only in mId.
                cInst = new ShipItem(bInst);
                cInst.IdValue = 2;
            } catch (Exception e) {
               logger.Error("Tester: Constructor test got ex: " + e);
               return false;
            }
            try {
                logger.Info("Tester: ToStringP(fi2)=[" + ToStringP(bInst) + "]");
                logger.Info("");
                bInst.Logit(LogLevel.Info,"","Tester: Logit without indent:",LogDocDepth.LIST_CONTENTS);
                cInst.Logit(LogLevel.Info,"   ", "Tester: Logit with indent:", LogDocDepth.THIS_ONLY);
            } catch (Exception e) {
               logger.Error("Tester: Logit test got ex: " + e);
               return false;
            }
            try {
                logger.Info("");
                // bInst is written, then read into the default aInst. If the XML round trip kept
                // every property, aInst's logged report should match sample 1.
                if (!bInst.WriteFile(fileName)) {
                    logger.Info("Tester: WriteFile("+fileName+") failed, returning false");
                    return false;
                }
                if (! aInst.ReadFile(fileName)) {
                    logger.Info("Tester: Read "+fileName+" failed, returning false");
                    return false;
                }
                aInst.Logit(NLog.LogLevel.Info, "", "Tester: Read "+fileName+":", LogDocDepth.LIST_CONTENTS);
            } catch (Exception e) {
               logger.Error("Tester: Read/Write test got ex: " + e);
               return false;
            }
            logger.Info("Tester: tests completed successfully");
            return true;
        }

        /// <summary>
        /// Build our instance from sample data
        /// </summary>
        /// <param name="aValue">selects sampe data set</param>
        public static ShipItem BuildSample(int aValue) {
            // Only the values 1, 2 and 3 give sample data. Each sets id, energy and max energy to
            // that number, a name of aaa, bbb or ccc, type ENTERPRISE, and lists from the list
            // classes' own samples. Any other value yields a Reset instance.
            logger.Info("BuildSample: aValue='" + aValue + "'");
            ShipItem inst;
            string name ;
            ContentType type = ContentType.ENTERPRISE;
            int energy;
            PersonnelList personnel;
            EquipmentList equipment;
            if (aValue == 1) {
                name = "aaa";
                energy = 1;
                int id = 1;
                // The sample list goes through another list constructor, and the ShipItem
                // constructor wraps it once more via Set.
                personnel = new PersonnelList(PersonnelList.BuildSample(aValue));
                equipment = new EquipmentList(EquipmentList.BuildSample(aValue));
                inst = new ShipItem(id, name,
                                  type, energy, energy, personnel, equipment);
            } else if (aValue == 2) {
                int id = 2;
                name = "bbb";
                energy = 2;
                personnel = new PersonnelList(PersonnelList.BuildSample(aValue));
                equipment = new EquipmentList(EquipmentList.BuildSample(aValue));
                inst = new ShipItem(id, name,
                                  type, energy, energy, personnel, equipment);
            } else if (aValue == 3) {
                int id = 3;
                name = "ccc";
                energy = 3;
                personnel = new PersonnelList(PersonnelList.BuildSample(aValue));
                equipment = new EquipmentList(EquipmentList.BuildSample(aValue));
                inst = new ShipItem(id, name,
                                  type, energy, energy, personnel, equipment);
            } else {
                inst = new ShipItem();
            }
            return inst;
        }

        /// <summary>
        /// set the sample id of our instance of ShipItem to 2
        /// </summary>
        public bool UpdateSample() {
            // Sets the id to 2 on every call and returns true.
            logger.Info("UpdateSample:1: mId = 2");
            mId = 2;
            return true;
        }
        #endregion // Tester
        #region Utility methods

        /// <summary>
        /// Returns whatever GetPersType finds for aType in the personnel list.
        /// </summary>
        public PersonnelItem GetPersonnel(PersonnelItem.PersType aType) {
            return mPersonnel.GetPersType(aType);
        }
        /// <summary>
        /// Both starbase helpers forward to the list classes. aCriticalOnly is passed through as
        /// given, and aAddMessage receives their messages with a colour.
        /// </summary>
        public bool StarbaseRestoreInoperative(bool aCriticalOnly, Action<string, Brush> aAddMessage) {
            return mEquipment.StarbaseRestoreInoperative(aCriticalOnly, aAddMessage);
        }
        public bool StarbaseHealCrew(bool aCriticalOnly, Action<string, Brush> aAddMessage) {
            return mPersonnel.StarbaseHealCrew(aCriticalOnly, aAddMessage);
        }

        /// <summary>
        /// Get equip boost percent
        /// </summary>
        public double GetEquipmentMod(EquipmentItem.EquipmentType aEquipmentType) {
            // The result is a fraction, not a percent: 0.1, 0.2 or 0.4 for VETERAN, SUPERB or
            // LEGENDARY, and 0 otherwise. GetMaxHealingLevel multiplies sums of these by 100.
            double v=0;
            EquipmentItem.EquipLevelType lt;
            EquipmentItem ei = EquipmentValue.GetEquipType(aEquipmentType);
            // Missing equipment counts as ORDINARY. ORDINARY and lower all give 0.
            lt = ei?.EquipLevelValue ?? EquipmentItem.EquipLevelType.ORDINARY;
            switch (lt) {
                case EquipmentItem.EquipLevelType.VETERAN: v = 0.1; break;
                case EquipmentItem.EquipLevelType.SUPERB: v = 0.2; break;
                case EquipmentItem.EquipLevelType.LEGENDARY: v = 0.4; break;
            }
            return v;
        }
        /// <summary>
        /// Does lockon mode work now?
        /// </summary>
        public bool HasLockon(out string aReason) {
            // Reads the quadrant holding the Enterprise from the shared galaxy map. With no
            // quadrant, both counts fall back to 0 and lockon works.
            Quadrant quad = Utility.Work.GalaxyMap.GetEnterpriseLocation();
            int nKlingon = quad?.GetKlingonCount() ?? 0;
            // Three or more Klingons block lockon, so two still allow it. The Klingon check runs
            // first, so its reason is reported when both conditions hold.
            if (nKlingon > 2) {
                aReason = "Klingon Fleet jamming";
                return false;
            }
            int nBlackHoles = quad?.GetBlackHoleCount() ?? 0;
            if (nBlackHoles > 0) {
                aReason = "Black Hole disruption";
                return false;
            }
            // aReason is null only on success and holds a readable cause whenever the result is
            // false.
            aReason = null;
            return true;
        }

        /// <summary>
        /// Get personnel mod perent
        /// </summary>
        public double GetPersonnelMod(PersonnelItem.PersType aPersType) {
            double v=0;
            // CREW takes a separate path: the bonus is the crew sublist's HUMAN race bonus, and a
            // missing personnel or crew list gives 0.
            if (aPersType == PersonnelItem.PersType.CREW) {
                PersonnelList plist = PersonnelValue?.GetCrew();
                return plist?.GetRaceBonus(PersonnelItem.RaceType.HUMAN) ?? 0;
            } else {
                PersonnelItem.PersLevelType lt;
                // Other types use the same level table as GetEquipmentMod. A missing person counts
                // as ORDINARY and so gives 0.
                PersonnelItem pi = PersonnelValue.GetPersType(aPersType);
                lt = pi?.PersLevelValue ?? PersonnelItem.PersLevelType.ORDINARY;
                switch (lt) {
                    case PersonnelItem.PersLevelType.VETERAN: v = 0.1; break;
                    case PersonnelItem.PersLevelType.SUPERB: v = 0.2; break;
                    case PersonnelItem.PersLevelType.LEGENDARY: v = 0.4; break;
                }
                return v;
            }
        }

        public void Rest(RestType aRestType, Action<int> aPassTime, Action<string, Brush> aAddMessage) {
            // Every listed RestType sets passTime. The default branch returns before aPassTime, so
            // an unknown type passes no time.
            int passTime = 0;
            // Looked up for every rest type but used only by the starbase branches.
            EquipmentItem torps = EquipmentValue.GetEquipType(EquipmentItem.EquipmentType.TORPEDOES);
            bool inCombat = ( aRestType == RestType.SB_COMBAT ||
                              aRestType == RestType.SPACE_COMBAT );
            switch (aRestType) {
                // At a starbase in peace, up to 99 torpedoes and 20000 energy load and three time
                // units pass. In combat, the limits are 2 torpedoes and 1000 energy over one unit.
                case RestType.SB_PEACE: StarbaseDock(torps, inCombat,99, 20000, aAddMessage); passTime=3; break;
                case RestType.SB_COMBAT: StarbaseDock(torps, inCombat, 2,  1000, aAddMessage); passTime=1; break;
                case RestType.SPACE_PEACE: passTime=3;
                    // Recharge is capped by free capacity and by 1000. With MaxEnergy 5000 and
                    // Energy 4500, e is 500 and energy reaches 5000. With Energy 3000, e is capped
                    // at 1000 and energy becomes 4000.
                    int e = MaxEnergyValue-EnergyValue; if ( e > 1000 ) e = 1000;
                    aAddMessage("Enterprise recharges "+e+" energy",Brushes.Black);
                    EnergyValue += e;
                    break;
                case RestType.SPACE_COMBAT: passTime=1;
                    // e was declared in the SPACE_PEACE section, and C# switch sections share one
                    // scope, so this case reuses the variable. Combat recharge is capped at 200.
                    e = MaxEnergyValue-EnergyValue; if ( e > 200 ) e = 200;
                    aAddMessage("Enterprise recharges "+e+" energy",Brushes.Black);
                    EnergyValue += e;
                    break;
                default: 
                    logger.Error("Rest: Unidentified RestType "+aRestType);
                    aAddMessage("Rest: Unidentified RestType "+aRestType,Brushes.Red);
                    return;
            }
            aPassTime(passTime);
        }

        /// <summary>
        /// add torp load and energy, 
        /// </summary>
        /// <param name="aMaxTorpsLoad">max torp loaded</param>
        /// <param name="aMaxEnergyLoad">max energy loaded</param>
        private void StarbaseDock(EquipmentItem torps, bool inCombat, int aMaxTorpsLoad, int aMaxEnergyLoad, Action<string, Brush> aAddMessage) {
            // Torpedoes loaded are the free magazine space, capped by aMaxTorpsLoad. MaxAllowed
            // 10, Quantity 3 and a cap of 2 give t = 2; with a cap of 99, the same ship takes 7.
            int t = torps.MaxAllowedValue - torps.QuantityValue;
            if ( t > aMaxTorpsLoad ) t = aMaxTorpsLoad;
            // Energy follows the same rule, with aMaxEnergyLoad as the cap.
            int e = MaxEnergyValue-EnergyValue;
            if ( e > aMaxEnergyLoad ) e = aMaxEnergyLoad;
            EnergyValue += e;
            torps.QuantityValue += t;
            // The word is plural only above one, so loading 0 or 1 both print Torpedo.
            string s1 = t + " " + ( t > 1 ? "Torpedoes" : "Torpedo" );
            string s2 = e + " Energy";
            aAddMessage(s1+", "+s2+" loaded.",Brushes.Black);
            // inCombat becomes the critical-only flag, so combat docking passes true to both
            // repairs and peaceful docking passes false.
            StarbaseRestoreInoperative(inCombat, aAddMessage);         // possibly repair Inoperative Equipment
            StarbaseHealCrew(inCombat, aAddMessage);                   // possibly heal Injured/Contaminated crew
        }

        public PersonnelItem.PersLevelType GetMaxHealingLevel() {
            // The HEAL_CREW activity record names which equipment type and which two personnel
            // types boost healing. The two personnel bonuses count at half weight and the crew
            // bonus at full weight.
            ShipActivityItem activity = Utility.Work.Activities.GetActivity(Utility.ShipActivity.HEAL_CREW);
            double equipBonus = GetEquipmentMod(activity.EquipmentTypeValue);
            double boostPersBonus = GetPersonnelMod(activity.BoostPersonnelTypeValue) /2;
            double boostEquipPersBonus = GetPersonnelMod(activity.BoostEquipPersTypeValue) /2;
            double crewBonus = GetPersonnelMod(PersonnelItem.PersType.CREW);
            // The starting level is the doctor's PersLevelMaxValue, or ORDINARY without a doctor.
            // The roll can raise it by at most one step.
            PersonnelItem doctor = mPersonnel.GetPersType(PersonnelItem.PersType.DOCTOR);
            PersonnelItem.PersLevelType lt = PersonnelItem.PersLevelType.ORDINARY;
            if ( doctor != null ) {
                lt = doctor.PersLevelMaxValue;
            }
            double boost = (equipBonus + boostPersBonus + boostEquipPersBonus + crewBonus) * 100;
            // The summed fractions are scaled to a percentage and compared with a roll of 0 to 99.
            // For example, VETERAN equipment 0.1 plus crew 0.2/2 (boost personnel) plus a LEGENDARY
            // engineer 0.4/2 plus crew 0.2 again gives a boost of 60, which is a 60% chance of one extra
            // level. A boost of 0 never raises the level and a boost of 100 or more always does.
            // The LEGENDARY check keeps lt+1 inside the enum.
            if ( Utility.rnd.Next(100) < boost && lt < PersonnelItem.PersLevelType.LEGENDARY ) {
                lt = lt+1;
            }
            return lt;
        }

        /// <summary>
        /// Picks a uniformly random leader from the qualifying personnel. The result can be passed
        /// to HurtLeader.
        /// </summary>
        public PersonnelItem GetRandomHitLeader() {
            List<PersonnelItem> hitList = new List<PersonnelItem>();
            foreach (PersonnelItem pi in mPersonnel.TheListValue) {
                // CREW and ERROR entries are never picked, and only ORDINARY or higher can be hit.
                // This relies on the PersLevelType enum order. The method returns null when nobody
                // qualifies.
                if (pi.PersValue != PersonnelItem.PersType.CREW && pi.PersValue != PersonnelItem.PersType.ERROR) {
                    if (pi.PersLevelValue >= PersonnelItem.PersLevelType.ORDINARY)
                        hitList.Add(pi);
                }
            }
            if (hitList.Count < 1)
                return null;
            // Next(n) returns 0 to n-1, so with three candidates each has a one in three chance.
            int index = Utility.rnd.Next(hitList.Count);
            return hitList[index];
        }
        /// <summary>
        /// Uses the same selection as GetRandomHitLeader, over the equipment list. The result can
        /// be passed to HurtEquipment.
        /// </summary>
        public EquipmentItem GetRandomHitEquipment() {
            List<EquipmentItem> hitList = new List<EquipmentItem>();
            foreach (EquipmentItem ei in mEquipment.TheListValue) {
                // ERROR entries are never picked, and only ORDINARY or higher can be hit. This
                // relies on the EquipLevelType enum order. The method returns null when nothing
                // qualifies.
                if (ei.EquipTypeValue !=EquipmentItem.EquipmentType.ERROR) {
                    if (ei.EquipLevelValue >= EquipmentItem.EquipLevelType.ORDINARY)
                        hitList.Add(ei);
                }
            }
            if (hitList.Count < 1)
                return null;
            int index = Utility.rnd.Next(hitList.Count);
            return hitList[index];
        }
        public void InflictCasualties(int casualties,bool aInjuryOnly, out string msg) {
            // Forwards to the personnel list, which decides who is hit and writes the report into
            // msg.
            mPersonnel.InflictCasualties( casualties,aInjuryOnly, out msg);
        }

        public void HurtLeader(PersonnelItem leaderHit, out string msg) {
            // GetLowerLevel is applied once unconditionally. Next(100) > 50 holds for 51 to 99, so
            // a second drop happens with a 49% chance.
            PersonnelItem.PersLevelType lt = leaderHit.GetLowerLevel();
            if (Utility.rnd.Next(100) > 50)
                lt = PersonnelItem.GetLowerLevel(lt);
            leaderHit.PersLevelValue = lt;
            msg = leaderHit.RankName()+" hurt, now "+PersonnelItem.ToLevelString(lt);
        }
        public void HurtEquipment(EquipmentItem aEquipmentHit, out string msg) {
            EquipmentItem.EquipLevelType lt = aEquipmentHit.GetLowerLevel();
            aEquipmentHit.EquipLevelValue = lt;
            // Repair time grows by 3 to 12 ticks, since Next(10) yields 0 to 9, and adds to any
            // time already pending. MiracleUsed is cleared on every hit.
            aEquipmentHit.TicksToRepair += (Utility.rnd.Next(10)+3);
            aEquipmentHit.MiracleUsed = false;
            msg = EquipmentItem.ToTypeString(aEquipmentHit.EquipTypeValue) + " damaged, now " + EquipmentItem.ToLevelString(lt);
        }

        /// <summary>
        /// Covers the three star variants. BLACKHOLE is tested separately by IsBlackHole.
        /// </summary>
        public bool IsStar() {
            return TypeValue == ContentType.STAR || TypeValue == ContentType.REDSTAR || TypeValue == ContentType.BLUESTAR;
        }
        public bool IsPlanet() {
            return IsPlanetType(TypeValue);
        }
        public bool IsAsteroid() {
            return IsAsteroidType(TypeValue);
        }
        public bool IsBlackHole() {
            return TypeValue == ContentType.BLACKHOLE;
        }
        public bool IsWreck() {
            // Covers six wreck types, matching every ContentType name that ends in WRECK.
            return TypeValue == ContentType.WRECK
                   || TypeValue == ContentType.FRGWRECK
                   || TypeValue == ContentType.CMDWRECK
                   || TypeValue == ContentType.ENTWRECK
                   || TypeValue == ContentType.ADWRECK
                   || TypeValue == ContentType.PULSEWRECK;
        }
        /// <summary>
        /// The static forms test a ContentType without an instance, and IsPlanet and IsAsteroid
        /// delegate here. EXPLORED1 counts as a planet.
        /// </summary>
        public static bool IsPlanetType(ContentType aType) {
            return aType == ContentType.COLONY1 || aType == ContentType.PLANET1 || aType == ContentType.EXPLORED1;
        }
        public static bool IsAsteroidType(ContentType aType) {
            return aType == ContentType.ASTEROID1 ;
        }
        public bool IsStarbase() {
            return TypeValue == ContentType.FBASE;
        }
        public bool IsKlingon() {
            // All four Klingon kinds count.
            return TypeValue == ContentType.KLINGON
                    || TypeValue == ContentType.KFRIGATE
                    || TypeValue == ContentType.KCOMMANDER
                    || TypeValue == ContentType.KSUPPLY;
        }
        public static string TypeToName(ContentType ct) {
            // Types without a case, such as BLACKHOLE, the wrecks, EXPLORED1 and EMPTY, fall
            // through to the enum name itself, giving for example BLACKHOLE.
            switch (ct) {
                case ContentType.ENTERPRISE: return "Enterprise";
                case ContentType.KLINGON: return "Klingon Battlecruiser";
                case ContentType.KFRIGATE: return "Klingon Frigate";
                case ContentType.KCOMMANDER: return "Klingon Commander";
                case ContentType.KSUPPLY: return "Klingon Supply Ship";
                case ContentType.COLONY1: return "Colony";
                case ContentType.PLANET1: return "Planet";
                case ContentType.ASTEROID1: return "Asteroid";
                case ContentType.REDSTAR: return "Red Giant";
                case ContentType.BLUESTAR: return "Blue Star";
                case ContentType.STAR: return "Star";
                case ContentType.FBASE: return "Federation Starbase";
                case ContentType.FEDSCOUT: return "Federation Scout";
            }
            return ct.ToString();
        }
        #endregion // Utility methods
    } // class ShipItem
} // namespace DorvaLix
