/*
 * Models one crew or officer entry as an inventory item. Each entry has a role, a current and a
 * maximum skill level, a race, miracle points and a nested list of further personnel, whose
 * quantities GetCrewCount adds up. The constructors fill an object through Reset or one of the Set
 * overloads. Set(PersonnelItem) is also how ReadFile copies a deserialized item into this one.
 * ToXML and FromXML carry the public properties through XmlSerializer, while WriteFile and
 * ReadFile wrap them in file I/O that reports failure as false. The static converters turn the
 * enums into the display text used by the rank, message and list-box line builders.
 */
using WpfGameLib;
using System;
using System.Xml.Serialization;
using NLog;
using static WpfGameLib.IdLibrary;
using System.IO;
using System.Text;
using System.Windows.Controls;

namespace DorvaLix
{
    [Serializable]
    public class PersonnelItem : InventoryItem
    {
        /// <summary>
        /// Holds the type's full name, "DorvaLix.PersonnelItem". Because it is static,
        /// XmlSerializer leaves it out of the XML.
        /// </summary>
        public static string CLASS_NAME = typeof(PersonnelItem).ToString();

        // ========================================================
        // Data items.
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These private fields reach the XML only through PersValue, PersLevelValue,
        /// PersLevelMaxValue and RaceValue, because XmlSerializer writes public read/write members.
        /// </summary>
        private PersType mPersType;
        private PersLevelType mLevel;
        private PersLevelType mMaxLevel;
        private RaceType mRace = RaceType.HUMAN;

        public enum PersType
        {
            CAPTAIN, SCIENCE, NAVIGATOR, WEAPONS, ENGINEER, DOCTOR, CREW, ERROR
        }
        public PersType PersValue
        {
            get => mPersType;
            set => mPersType = value;
        }

        /// <summary>
        /// Declaration order matters: UNCONSCIOUS through LEGENDARY take 0 to 5 and ERROR is -1.
        /// Relational comparisons, such as the one in CreateOfficerLbLine, therefore treat ERROR as
        /// lower than UNCONSCIOUS.
        /// </summary>
        public enum PersLevelType
        {
            UNCONSCIOUS, WEAK, ORDINARY, VETERAN, SUPERB, LEGENDARY, ERROR = -1
        }
        public PersLevelType PersLevelValue
        {
            get { return mLevel; }
            set { mLevel = value; }
        }
        public PersLevelType PersLevelMaxValue
        {
            get { return mMaxLevel; }
            set { mMaxLevel = value; }
        }
        /// <summary>
        /// Only AddMiraclePoints keeps MiraclePoints at or below MaxMiraclePoints; the setters and
        /// the Set overloads store any value given.
        /// </summary>
        public int MiraclePoints { get; set; }
        public int MaxMiraclePoints { get; set; }
        /// <summary>
        /// Each Set overload builds a new PersonnelList from its argument, so this item never holds
        /// the caller's list object itself.
        /// </summary>
        public PersonnelList SubItems { get; set; }

        public enum RaceType
        {
            HUMAN, VULCAN, ANDORIAN, DENEBIAN, KLINGON, OTHER
        }
        public RaceType RaceValue
        {
            get { return mRace; }
            set { mRace = value; }
        }

        // ========================================================
        public PersonnelItem()
        {
            // Reset gives a default crew member: CREW, ORDINARY as both current and maximum level,
            // HUMAN, zero miracle points and an empty sub-list. XmlSerializer also needs this
            // parameterless constructor to create objects in FromXML.
            Reset();
        }
        public PersonnelItem(int aId, PersType aType, PersLevelType aLevel, PersLevelType aMaxLevel,
                    RaceType aRace, int aMiraclePoints, int aMaxMiraclePoints, PersonnelList aSubItems)
        {
            // Calls Set directly without Reset, so the inherited name, quantity, maximum allowed
            // and inventory type keep whatever InventoryItem gives them on construction.
            Set(aId, aType, aLevel, aMaxLevel, aRace, aMiraclePoints, aMaxMiraclePoints, aSubItems);
        }
        public PersonnelItem(int aId, PersType aType, PersLevelType aLevel, PersLevelType aMaxLevel,
                    RaceType aRace, string aName, int aQuantity, int aInvType, int aMaxAllowed, int aMiraclePoints, int aMaxMiraclePoints, PersonnelList aSubItems)
        {
            Set(aId, aType, aLevel, aMaxLevel, aRace, aName, aQuantity, aInvType, aMaxAllowed, aMiraclePoints, aMaxMiraclePoints, aSubItems);
        }
        public PersonnelItem(PersonnelItem aItem)
        {
            Set(aItem);
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides the base Reset. A call through an
        /// InventoryItem reference runs only the base version and leaves the personnel fields as
        /// they were.
        /// </summary>
        public new void Reset()
        {
            base.Reset();
            mPersType = PersType.CREW;
            mLevel = PersLevelType.ORDINARY;
            mMaxLevel = PersLevelType.ORDINARY;
            mRace = RaceType.HUMAN;
            MiraclePoints = 0;
            MaxMiraclePoints = 0;
            SubItems = new PersonnelList();
        }

        /// <summary>
        /// Sets the id and the personnel fields only; name, quantity, maximum allowed and inventory
        /// type are left untouched.
        /// </summary>
        public void Set(int aId, PersType aType, PersLevelType aLevel, PersLevelType aMaxLevel,
                RaceType aRace, int aMiraclePoints, int aMaxMiraclePoints, PersonnelList aSubItems)
        {
            mId = aId;
            mPersType = aType;
            mLevel = aLevel;
            mMaxLevel = aMaxLevel;
            mRace = aRace;
            MiraclePoints = aMiraclePoints;
            MaxMiraclePoints = aMaxMiraclePoints;
            SubItems = new PersonnelList(aSubItems);
        }

        /// <summary>
        /// Also sets the inherited name, quantity and maximum allowed, and stores aInvType in
        /// mType.
        /// </summary>
        public void Set(int aId, PersType aType, PersLevelType aLevel, PersLevelType aMaxLevel,
            RaceType aRace, string aName, int aQuantity, int aInvType, int aMaxAllowed, int aMiraclePoints, int aMaxMiraclePoints, PersonnelList aSubItems)
        {
            mId = aId;
            mPersType = aType;
            mLevel = aLevel;
            mMaxLevel = aMaxLevel;
            mRace = aRace;
            mName = aName;
            mQuantity = aQuantity;
            mMaxAllowed = aMaxAllowed;
            mType = aInvType;
            MiraclePoints = aMiraclePoints;
            MaxMiraclePoints = aMaxMiraclePoints;
            SubItems = new PersonnelList(aSubItems);
        }

        /// <summary>
        /// Copies this class's fields plus the inherited id, name, quantity, maximum allowed and
        /// type. A null aFrom throws NullReferenceException on the first read, before anything is
        /// changed.
        /// </summary>
        public void Set(PersonnelItem aFrom)
        {
            this.mId = aFrom.mId;
            this.mPersType = aFrom.mPersType;
            this.mLevel = aFrom.mLevel;
            this.mMaxLevel = aFrom.mMaxLevel;
            this.mRace = aFrom.mRace;
            this.mName = aFrom.mName;
            this.mQuantity = aFrom.mQuantity;
            this.mMaxAllowed = aFrom.mMaxAllowed;
            this.mType = aFrom.mType;
            MiraclePoints = aFrom.MiraclePoints;
            MaxMiraclePoints = aFrom.MaxMiraclePoints;
            SubItems = new PersonnelList(aFrom.SubItems);
        }

        public static string ToStringP(PersonnelItem aValue)
        {
            // Null-safe wrapper over ToString for log lines where the item may be absent.
            if (aValue == null)
            {
                return "null";
            }
            return aValue.ToString();
        }

        public override string ToString()
        {
            // Miracle points and SubItems are left out, so two items that differ only there print
            // the same text.
            return "mId=" + mId + ", " +
                "mPersType=" + mPersType + ", " +
                "mLevel=" + mLevel + ", " +
                "mMaxLevel=" + mMaxLevel + ", " +
                "mRace='" + mRace + "', " +
                "Name='" + mName + "', " +
                "Qty=" + mQuantity;
        }

        // ========================================================
        public void Logit(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
        {
            // When the level is not enabled, LogitDetailToString returns an empty string, and that
            // empty text is still passed to logger.Log at the same level.
            string lLogitString = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel, lLogitString);
        }

        public string LogitDetailToString(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
        {
            // Skips building any text when IdLibrary.WithinLoggerLevel returns false for this
            // logger and level.
            if (!IdLibrary.WithinLoggerLevel(logger, aLevel))
            {
                return "";
            }

            StringBuilder lSb = new StringBuilder();

            // THIS_ONLY depth gives a single line with no trailing newline; every other depth gives the
            // multi-line block.
            if (aDepth == LogDocDepth.THIS_ONLY)
            {
                lSb.Append(aIndent + aHeader + " " + ToString());
                return lSb.ToString();
            }

            // Every depth other than THIS_ONLY, including LIST_CONTENTS, gets this header plus the
            // id, type, level and race lines. SubItems are not expanded at any depth.
            lSb.AppendLine(aIndent + aHeader + " PersonnelItem (" + aDepth + "):");

            lSb.AppendLine(aIndent + "    " + "mId=" + mId + ", " +
                "mPersType=" + mPersType + ", " +
                "mLevel=" + mLevel);
            lSb.AppendLine(aIndent + "    " + "mRace='" + mRace + "'");

            lSb.AppendLine(aIndent + "    " + "End of PersonnelItem");
            return lSb.ToString();
        }

        public string ToXML()
        {
            try
            {
                // Any serializer or write failure is logged, then rethrown wrapped in an Exception
                // with the message "ToXML", so the original failure is available as
                // InnerException.
                XmlSerializer lSerializer = new XmlSerializer(typeof(PersonnelItem));
                using (StringWriter lTextWriter = new IdLibrary.Utf8StringWriter())
                {
                    lSerializer.Serialize(lTextWriter, this);
                    return lTextWriter.ToString();
                }
            }
            catch (Exception lEx)
            {
                logger.Error("ToXML: Exception '" + lEx + "'");
                throw new Exception("ToXML", lEx);
            }
        }

        /// <summary>
        /// Neither reads nor changes this instance. It returns a new object built from xml, or null
        /// when xml is null or empty, and malformed XML is logged and rethrown wrapped.
        /// </summary>
        public PersonnelItem FromXML(string xml)
        {
            PersonnelItem lValue = null;
            if ((xml != null) && (xml.Length > 0))
            {
                try
                {
                    XmlSerializer lSerializer = new XmlSerializer(typeof(PersonnelItem));

                    using (TextReader lTextReader = new StringReader(xml))
                    {
                        // Deserialize creates the object through the parameterless constructor, so
                        // the Reset defaults remain for any member missing from the XML.
                        lValue = (PersonnelItem)lSerializer.Deserialize(lTextReader);
                    }
                }
                catch (Exception lEx)
                {
                    logger.Error("FromXML: Got exception '" + lEx + "'");
                    throw new Exception("FromXML", lEx);
                }
            }

            return lValue;
        }

        public bool WriteFile(string fileName)
        {
            try
            {
                // StreamWriter creates or overwrites fileName. Failures here or in ToXML are
                // caught, logged at Info level and reported as false instead of thrown.
                using (StreamWriter lSr = new StreamWriter(fileName))
                {
                    lSr.Write(ToXML());
                }
            }
            catch (Exception lEx)
            {
                logger.Info("WriteFile: Got exception '" + lEx + "'");
                return false;
            }

            return true;
        }

        public bool ReadFile(string fileName)
        {
            try
            {
                // Reads the whole file, deserializes it, then copies the result into this item
                // with Set. An empty file makes FromXML return null; Set then throws before
                // changing anything, and the method returns false.
                StreamReader lSr = new StreamReader(fileName);
                string lReadStr = lSr.ReadToEnd();
                lSr.Close();
                PersonnelItem lPi = FromXML(lReadStr);
                Set(lPi);
            }
            catch (Exception lEx)
            {
                logger.Info("ReadFile: Got exception '" + lEx + "'");
                return false;
            }

            return true;
        }

        // ========================================================
        public static bool Tester()
        {
            // A relative path, so the file is written in the process's current working directory
            // and replaced on every run.
            string lFilePath = "testPersonnel.xml";

            logger.Info("");
            logger.Info("Tester:1:");
            PersonnelItem lPi1, lPi2, lPi3;

            try
            {
                // Builds three items: a default one that later receives the file contents, sample
                // 1, and a copy of sample 1 whose id is then changed to 2, which leaves lPi2 at id
                // 1.
                lPi1 = new PersonnelItem();
                lPi2 = BuildSample(1);
                lPi3 = new PersonnelItem(lPi2);
                lPi3.IdValue = 2;
            }
            catch (Exception lEx)
            {
                logger.Error("Tester: Constructor test got ex: " + lEx);
                return false;
            }

            try
            {
                logger.Info("Tester: ToStringP(fi2)=[" + ToStringP(lPi2) + "]");

                logger.Info("");
                lPi2.Logit(LogLevel.Info, "", "Tester: Logit without indent:", LogDocDepth.LIST_CONTENTS);
                // THIS_ONLY gives the one-line form and LIST_CONTENTS above gives the multi-line
                // block, so both output formats appear in the log.
                lPi3.Logit(LogLevel.Info, "   ", "Tester: Logit with indent:", LogDocDepth.THIS_ONLY);
            }
            catch (Exception lEx)
            {
                logger.Error("Tester: Logit test got ex: " + lEx);
                return false;
            }

            try
            {
                logger.Info("");
                // Save the sample Personnel item.
                if (!lPi2.WriteFile(lFilePath))
                {
                    logger.Info("Tester: WriteFile(" + lFilePath + ") failed, returning false");
                    return false;
                }

                // lPi1 starts as a default item, so after ReadFile its logged values should match
                // sample 1: id 1, CAPTAIN, ORDINARY, HUMAN.
                if (!lPi1.ReadFile(lFilePath))
                {
                    logger.Info("Tester: Read " + lFilePath + " failed, returning false");
                    return false;
                }

                lPi1.Logit(LogLevel.Info, "", "Tester: Read " + lFilePath + ":", LogDocDepth.LIST_CONTENTS);
            }
            catch (Exception lEx)
            {
                logger.Error("Tester: Read/Write test got ex: " + lEx);
                return false;
            }

            logger.Info("Tester: tests completed successfully");
            return true;
        }

        public int GetCrewCount()
        {
            int lCount = 0;

            // Adds up QuantityValue over SubItems, so a sub-entry with quantity 3 counts as three
            // crew. An empty list gives 0.
            foreach (PersonnelItem lP in SubItems)
            {
                lCount += lP.QuantityValue;
            }

            return lCount;
        }

        /// <summary>
        /// Values 1, 2 and 3 build a CAPTAIN/ORDINARY/HUMAN, a CREW/VETERAN/VULCAN and a
        /// DOCTOR/SUPERB/KLINGON item with the matching id. All three share maximum level SUPERB, 5
        /// of 100 miracle points and an empty sub-list, and they use the constructor that leaves
        /// name and quantity unset. Any other value returns a Reset default.
        /// </summary>
        public static PersonnelItem BuildSample(int aValue)
        {
            logger.Info("BuildSample: aValue='" + aValue + "'");

            PersonnelItem.PersType lPersType;
            PersonnelItem.PersLevelType lPersLevel, lPersMaxLevel = PersonnelItem.PersLevelType.SUPERB;
            PersonnelItem.RaceType lRace;
            int lMiraclePoints = 5, lMaxMiraclePoints = 100;
            PersonnelList lSubItems = new PersonnelList();
            PersonnelItem lPi;

            if (aValue == 1)
            {
                int lId = 1;
                lPersType = PersonnelItem.PersType.CAPTAIN;
                lPersLevel = PersonnelItem.PersLevelType.ORDINARY;
                lRace = PersonnelItem.RaceType.HUMAN;
                lPi = new PersonnelItem(lId, lPersType, lPersLevel, lPersMaxLevel, lRace, lMiraclePoints, lMaxMiraclePoints, lSubItems);
            }
            else if (aValue == 2)
            {
                int lId = 2;
                lPersType = PersonnelItem.PersType.CREW;
                lPersLevel = PersonnelItem.PersLevelType.VETERAN;
                lRace = PersonnelItem.RaceType.VULCAN;
                lPi = new PersonnelItem(lId, lPersType, lPersLevel, lPersMaxLevel, lRace, lMiraclePoints, lMaxMiraclePoints, lSubItems);
            }
            else if (aValue == 3)
            {
                int lId = 3;
                lPersType = PersonnelItem.PersType.DOCTOR;
                lPersLevel = PersonnelItem.PersLevelType.SUPERB;
                lRace = PersonnelItem.RaceType.KLINGON;
                lPi = new PersonnelItem(lId, lPersType, lPersLevel, lPersMaxLevel, lRace, lMiraclePoints, lMaxMiraclePoints, lSubItems);
            }
            else
            {
                lPi = new PersonnelItem();
            }
            return lPi;
        }

        public bool UpdateSample()
        {
            logger.Info("UpdateSample:1: mId = 2");
            // Only changes the id, and always reports true.
            mId = 2;
            return true;
        }

        // ========================================================

        public void AddMiraclePoints()
        {
            int lPoints = 0;
            // The race bonus is taken from the crew list of the ship returned by
            // Utility.Work.Ships, not from this item's own race.
            PersonnelList lCrew = Utility.Work.Ships.GetEnterprise().PersonnelValue.GetCrew();

            // Points per level double from WEAK to SUPERB (2, 4, 8, 16), and LEGENDARY gives 24.
            // UNCONSCIOUS and ERROR match no case and stay at 0, so the bonus adds nothing for
            // them.
            switch (mLevel)
            {
                case PersLevelType.WEAK:
                    lPoints = 2;
                    break;
                case PersLevelType.ORDINARY:
                    lPoints = 4;
                    break;
                case PersLevelType.VETERAN:
                    lPoints = 8;
                    break;
                case PersLevelType.SUPERB:
                    lPoints = 16;
                    break;
                case PersLevelType.LEGENDARY:
                    lPoints = 24;
                    break;
            }

            double lBonus = lCrew.GetRaceBonus(RaceType.DENEBIAN);
            // The cast truncates the bonus share. VETERAN with a bonus of 0.25 gives 8 + 2 = 10,
            // while ORDINARY with 0.3 gives 4 + (int)1.2 = 5.
            lPoints = lPoints + (int)(lPoints * lBonus);

            MiraclePoints += lPoints;

            // Caps the total at the maximum. With Reset's default MaxMiraclePoints of 0, the
            // points end at 0 whatever the level.
            if (MiraclePoints > MaxMiraclePoints)
            {
                MiraclePoints = MaxMiraclePoints;
            }
        }

        public string GetRepairMessage(EquipmentItem aEquipItem)
        {
            // RankName returns "Crew" for the CREW type; otherwise it returns the role title plus
            // the name, such as "Navigator <name>".
            string lRepairer = RankName();
            if (lRepairer == "unused")
            {
                lRepairer = "Crew";
            }
            // The result reads "<repairer> repairs <equipment name> to <level text>", using the
            // equipment's current level.
            string lSubString = aEquipItem.NameValue + " to " + EquipmentItem.ToLevelString(aEquipItem.EquipLevelValue);
            return lRepairer + " repairs " + lSubString;
        }

        public string GetHealMessage(PersonnelItem subPi)
        {
            string lHealer = RankName();
            if (lHealer == "unused")
            {
                lHealer = "Crew";
            }
            string lSubString;
            // Only the healed item's name falls back to "Crew" when it is "unused". Its level text
            // comes from its current PersLevelValue, giving for example "Doctor <name> heals Crew
            // to Ordinary".
            string lSubName = subPi.NameValue;
            if (lSubName == "unused")
            {
                lSubName = "Crew";
            }
            lSubString = lSubName + " to " + ToLevelString(subPi.PersLevelValue);
            return lHealer + " heals " + lSubString;
        }

        public string LevelRankName()
        {
            // CREW entries omit the role title. An ordinary crew entry gives "Ordinary <name>",
            // while a veteran science officer gives "Veteran Science Officer <name>".
            if (mPersType == PersType.CREW)
            {
                return ToLevelString(mLevel) + " " + mName;
            }
            else
            {
                return ToLevelString(mLevel) + " " + ToTypeString(mPersType) + " " + mName;
            }
        }

        public string RankName()
        {
            if (mPersType == PersType.CREW)
            {
                return "Crew";
            }
            else
            {
                return ToTypeString(mPersType) + " " + mName;
            }
        }

        public static string ToLevelString(PersLevelType aPersLevel)
        {
            // The default branch covers ERROR and any integer cast to the enum that is not
            // declared in it.
            switch (aPersLevel)
            {
                case PersLevelType.LEGENDARY:
                    return "Legendary";
                case PersLevelType.SUPERB:
                    return "Superb";
                case PersLevelType.VETERAN:
                    return "Veteran";
                case PersLevelType.ORDINARY:
                    return "Ordinary";
                case PersLevelType.WEAK:
                    return "Weak";
                case PersLevelType.UNCONSCIOUS:
                    return "Unconscious";
                default:
                    return "Error";
            }
        }

        /// <summary>
        /// Shortened forms of the same levels, none longer than six characters.
        /// </summary>
        public static string ToCompressedLevelString(PersLevelType aPersLevel)
        {
            switch (aPersLevel)
            {
                case PersLevelType.LEGENDARY:
                    return "Legend";
                case PersLevelType.SUPERB:
                    return "Super";
                case PersLevelType.VETERAN:
                    return "Vet";
                case PersLevelType.ORDINARY:
                    return "Ordin";
                case PersLevelType.WEAK:
                    return "Weak";
                case PersLevelType.UNCONSCIOUS:
                    return "Uncon";
                default:
                    return "Err";
            }
        }

        public static string ToRaceString(RaceType aRace)
        {
            // OTHER has no case of its own and falls to the default, as does any undeclared value.
            switch (aRace)
            {
                case RaceType.ANDORIAN:
                    return "Andorian";
                case RaceType.DENEBIAN:
                    return "Denebian";
                case RaceType.HUMAN:
                    return "Human";
                case RaceType.KLINGON:
                    return "Klingon";
                case RaceType.VULCAN:
                    return "Vulcan";
                default:
                    return "Other";
            }
        }
        public static string ToTypeString(PersType aPersType)
        {
            switch (aPersType)
            {
                case PersType.CAPTAIN:
                    return "Captain";
                case PersType.CREW:
                    return "Crew";
                case PersType.DOCTOR:
                    return "Doctor";
                case PersType.ENGINEER:
                    return "Chief Engineer";
                case PersType.NAVIGATOR:
                    return "Navigator";
                case PersType.SCIENCE:
                    return "Science Officer";
                case PersType.WEAPONS:
                    return "Weaponeer";
                default:
                    return "Error";
            }
        }

        /// <summary>
        /// Returns object because a null item yields aHeader as a plain string, while any other
        /// item yields a ListBoxItem.
        /// </summary>
        public static object CreateOfficerLbLine(PersonnelItem pi, string aHeader)
        {
            if (pi == null)
            {
                return aHeader;
            }
            
            string lLine = pi.LevelRankName();
            // The race is appended only for non-HUMAN entries, as in "Superb Doctor <name>
            // (Klingon)".
            if (pi.RaceValue != RaceType.HUMAN)
            {
                lLine = lLine + " (" + pi.RaceName() + ")";
            }

            ListBoxItem lLbi = new ListBoxItem
            {
                Content = lLine,
                Foreground = Utility.ToSolidColorBrush("DarkGreen")
            };

            // Relies on enum order: a level below WEAK is UNCONSCIOUS or ERROR and shows red.
            // Otherwise a level under the item's own maximum shows dark goldenrod, and one at or
            // above it keeps dark green.
            if (pi.PersLevelValue < PersLevelType.WEAK)
            {
                lLbi.Foreground = Utility.ToSolidColorBrush("Red");
            }
            else if (pi.PersLevelValue < pi.PersLevelMaxValue)
            {
                lLbi.Foreground = Utility.ToSolidColorBrush("DarkGoldenrod");
            }

            return lLbi;
        }

        public static object CreateCrewLbLine(PersonnelItem pi, string aHeader)
        {
            if (pi == null)
            {
                return aHeader;
            }

            // Builds lines such as "3 Veteran Vulcans, Mir=5". The plural "s" is dropped only for
            // quantity 1, so quantity 0 still reads as plural. Crew lines always stay dark green.
            string lLine = pi.mQuantity + " " + pi.RaceLevelName() + (pi.mQuantity != 1 ? "s" : "") + ", Mir=" + pi.MiraclePoints;

            ListBoxItem lLbi = new ListBoxItem
            {
                Content = lLine,
                Foreground = Utility.ToSolidColorBrush("DarkGreen")
            };

            return lLbi;
        }

        public string RaceLevelName()
        {
            return ToLevelString(mLevel) + " " + ToRaceString(mRace);
        }

        public string RaceName()
        {
            return ToRaceString(mRace);
        }

        public PersLevelType GetNextLevel()
        {
            // Only WEAK through SUPERB have a next level. LEGENDARY, UNCONSCIOUS and ERROR all
            // return ERROR, so a caller assigning the result has to check for ERROR first.
            switch (mLevel)
            {
                case PersLevelType.WEAK:
                    return PersLevelType.ORDINARY;
                case PersLevelType.ORDINARY:
                    return PersLevelType.VETERAN;
                case PersLevelType.VETERAN:
                    return PersLevelType.SUPERB;
                case PersLevelType.SUPERB:
                    return PersLevelType.LEGENDARY;
                default:
                    return PersLevelType.ERROR;
            }
        }

        public PersLevelType GetLowerLevel()
        {
            return GetLowerLevel(mLevel);
        }

        public static PersLevelType GetLowerLevel(PersLevelType aLevel)
        {
            // Steps down one level, with UNCONSCIOUS as a floor that maps to itself. Only ERROR or
            // an undeclared value returns ERROR.
            switch (aLevel)
            {
                case PersLevelType.LEGENDARY:
                    return PersLevelType.SUPERB;
                case PersLevelType.SUPERB:
                    return PersLevelType.VETERAN;
                case PersLevelType.VETERAN:
                    return PersLevelType.ORDINARY;
                case PersLevelType.ORDINARY:
                    return PersLevelType.WEAK;
                case PersLevelType.WEAK:
                    return PersLevelType.UNCONSCIOUS;
                case PersLevelType.UNCONSCIOUS:
                    return PersLevelType.UNCONSCIOUS;
                default:
                    return PersLevelType.ERROR;
            }
        }

    } // End of public class PersonnelItem : InventoryItem
} // End of namespace DorvaLix
