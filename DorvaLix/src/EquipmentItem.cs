/*
 * Models one piece of ship equipment as an inventory item with a type, a current level, a maximum
 * level, a repair countdown and a flag named MiracleUsed. Constructors and the Set overloads fill
 * these fields. Callers use the level helpers to show, step and judge levels: GetMaxWarp,
 * GetNextLevel, GetLowerLevel and the list box builder all compare levels by their numeric enum
 * order. ToXML, FromXML, WriteFile and ReadFile round-trip an item through XmlSerializer. Tester
 * exercises construction, logging and a file write and read-back using BuildSample.
 */
using System;
using System.IO;
using System.Windows.Controls;
using NLog;
using static WpfGameLib.IdLibrary;
using WpfGameLib;
using System.Xml.Serialization;

namespace DorvaLix
{
    [Serializable()]
    public class EquipmentItem : InventoryItem
    {
        /// <summary>
        /// Static, so XmlSerializer leaves it out of the XML.
        /// </summary>
        public static string CLASS_NAME = typeof(EquipmentItem).ToString();
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Numeric order matters, because callers compare levels with &lt; and &gt;=. INOPERATIVE
        /// is 0 and LEGENDARY is 5, and ERROR is -1, so ERROR sorts below every real level.
        /// </summary>
        public enum EquipLevelType
        {
            INOPERATIVE,
            WEAK,
            ORDINARY,
            VETERAN,
            SUPERB,
            LEGENDARY,
            ERROR = -1
        } ;

        /// <summary>
        /// Not every member has a display name or a role. GRAVITY, AD_CARGO and PULSE_CARGO fall to
        /// "Error" in ToTypeString, and IsWeapon and IsStandardEquipment both leave them out.
        /// </summary>
        public enum EquipmentType
        {
            TORPEDOES,
            PHASERS,
            ADEVICE,
            DISRUPTOR,
            GRAVITY,
            PULSE_DISRUPTOR,
            IMPULSE_DRIVE,
            SR_SENSORS,
            LR_SENSORS,
            WARP_DRIVE,
            SICK_BAY,
            AD_CARGO,
            PULSE_CARGO,
            NONE,
            ERROR = -1
        };

        private EquipmentType mEquipType;
        private EquipLevelType mEquipLevel;
        private EquipLevelType mEquipMaxLevel;

        public EquipmentType EquipTypeValue
        {
            get { return mEquipType; }
            set { mEquipType = value; }
        }
        public EquipLevelType EquipLevelValue
        {
            get { return mEquipLevel; }
            set { mEquipLevel = value; }
        }
        public EquipLevelType EquipMaxLevelValue
        {
            get { return mEquipMaxLevel; }
            set { mEquipMaxLevel = value; }
        }

        public int TicksToRepair { get; set; }
        public bool MiracleUsed { get; set; }

        /// <summary>
        /// Default items are ORDINARY long-range sensors with no repair pending, and these are also
        /// what BuildSample returns for unknown sample numbers.
        /// </summary>
        public EquipmentItem() => Reset();

        /// <summary>
        /// Goes straight to Set, not through Reset. Name, quantity, max allowed and inventory type
        /// keep whatever the base class initialised.
        /// </summary>
        public EquipmentItem(int aId, EquipmentType aType, EquipLevelType aLevel, EquipLevelType aMaxLevel)
            => Set(aId, aType, aLevel, aMaxLevel, 0);

        public EquipmentItem(int aId, EquipmentType aType, EquipLevelType aLevel, EquipLevelType aMaxLevel,
            string aName, int aQuantity, int aInvType, int aMaxAllowed)
            => Set(aId, aType, aLevel, aMaxLevel, aName, aQuantity, aInvType, aMaxAllowed, 0);

        /// <summary>
        /// Copy constructor. Unlike the other Set overloads, it carries over MiracleUsed.
        /// </summary>
        public EquipmentItem(EquipmentItem aItem) => Set(aItem);

        /// <summary>
        /// Declared with new, so it hides the base Reset instead of overriding it. A call made
        /// through an InventoryItem reference runs only the base version and leaves the equipment
        /// fields alone.
        /// </summary>
        public new void Reset()
        {
            base.Reset();
            TicksToRepair = 0;
            mEquipType = EquipmentType.LR_SENSORS;
            mEquipLevel = EquipLevelType.ORDINARY;
            mEquipMaxLevel = EquipLevelType.ORDINARY;
            MiracleUsed = false;
        }

        /// <summary>
        /// Sets only the equipment fields and the id; the other inventory fields are left as they
        /// are. MiracleUsed is always cleared.
        /// </summary>
        public void Set(int aId, EquipmentType aType, EquipLevelType aLevel, EquipLevelType aMaxLevel, int aTicksToRepair)
        {
            mId = aId;
            mEquipType = aType;
            mEquipLevel = aLevel;
            mEquipMaxLevel = aMaxLevel;
            TicksToRepair = aTicksToRepair;
            MiracleUsed = false;
        }

        /// <summary>
        /// Full initialiser. aInvType goes to the base mType field, which is separate from the
        /// equipment type. MiracleUsed is cleared here as well.
        /// </summary>
        public void Set(int aId, EquipmentType aType, EquipLevelType aLevel, EquipLevelType aMaxLevel,
                string aName, int aQuantity, int aInvType, int aMaxAllowed, int aTicksToRepair)
        {
            mId = aId;
            mEquipType = aType;
            mEquipLevel = aLevel;
            mEquipMaxLevel = aMaxLevel;
            mName = aName;
            mQuantity = aQuantity;
            mMaxAllowed = aMaxAllowed;
            mType = aInvType;
            TicksToRepair = aTicksToRepair;
            MiracleUsed = false;
        }

        /// <summary>
        /// Field-by-field copy, including MiracleUsed. A null aFrom throws NullReferenceException.
        /// </summary>
        public void Set(EquipmentItem aFrom)
        {
            mId = aFrom.mId;
            mEquipType = aFrom.mEquipType;
            mEquipLevel = aFrom.mEquipLevel;
            mEquipMaxLevel = aFrom.mEquipMaxLevel;
            mName = aFrom.mName;
            mQuantity = aFrom.mQuantity;
            mMaxAllowed = aFrom.mMaxAllowed;
            mType = aFrom.mType;
            TicksToRepair = aFrom.TicksToRepair;
            MiracleUsed = aFrom.MiracleUsed;
        }

        public static string ToStringP(PersonnelItem aValue) => aValue?.ToString() ?? "null";

        /// <summary>
        /// Leaves out TicksToRepair, MiracleUsed, the max allowed count and the inventory type.
        /// </summary>
        public override string ToString() => ("mId=" + mId + ", mEquipType=" + mEquipType + ", mLevel=" + mEquipLevel + ", mMaxLevel=" + mEquipMaxLevel + ", Name='" + mName + "', Qty=" + mQuantity);

        /// <summary>
        /// NLog drops the entry when aLevel is not enabled. If LogitDetailToString already returned
        /// an empty string, nothing visible is written.
        /// </summary>
        public void Logit(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
        {
            string theText = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);

            logger.Log(aLevel, theText);
        }

        public string LogitDetailToString(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
        {
            // Returns an empty string whenever IdLibrary.WithinLoggerLevel rejects aLevel, so
            // callers can build text without checking the level first.
            if (!IdLibrary.WithinLoggerLevel(logger, aLevel)) return ("");

            var theDoc = new System.Text.StringBuilder();

            // THIS_ONLY produces a single line built from ToString. Every other depth produces the
            // multi-line block below.
            if (aDepth == LogDocDepth.THIS_ONLY)
            {
                theDoc.Append(aIndent + aHeader + " " + ToString());
                return (theDoc.ToString());
            }

            // The multi-line form prints only the id, the equipment type and the current level.
            // The max level, quantity and repair ticks do not appear at any depth except through
            // ToString in the THIS_ONLY line.
            theDoc.AppendLine($"{aIndent}{aHeader} PersonnelItem ({aDepth}):");
            theDoc.AppendLine($"{aIndent}    mId={mId}, mPersType={mEquipType}, mLevel={mEquipLevel}");

            theDoc.AppendLine(aIndent + "    End of PersonnelItem");

            return (theDoc.ToString());
        }

        /// <summary>
        /// XmlSerializer writes public read/write properties and public instance fields. Any
        /// failure is logged at Error and rethrown wrapped in an Exception with message "ToXML".
        /// </summary>
        public string ToXML()
        {
            try
            {
                var theSerializer = new XmlSerializer(typeof(EquipmentItem));
                using (var theWriter = new IdLibrary.Utf8StringWriter())
                {
                    theSerializer.Serialize(theWriter, this);
                    return theWriter.ToString();
                }
            }
            catch (Exception theException)
            {
                logger.Error("ToXML: Exception '" + theException + "'");
                throw new Exception("ToXML", theException);
            }
        }

        /// <summary>
        /// Does not change this instance; it returns a new item. A null or empty string returns
        /// null without throwing. Malformed XML is logged and rethrown wrapped as "FromXML".
        /// </summary>
        public EquipmentItem FromXML(string xml)
        {
            EquipmentItem theReturn = null;

            if ((xml != null) && (xml.Length > 0))
            {
                try
                {
                    var theSerializer = new XmlSerializer(typeof(EquipmentItem));
                    theReturn = (EquipmentItem)theSerializer.Deserialize(new StringReader(xml));
                }
                catch (Exception theException)
                {
                    logger.Error("FromXML: Got exception '" + theException + "'");
                    throw new Exception("FromXML", theException);
                }
            }

            return (theReturn);
        }

        /// <summary>
        /// StreamWriter opened with only a path overwrites an existing file. All exceptions,
        /// including those from ToXML, are logged at Info and turned into false.
        /// </summary>
        public bool WriteFile(string fileName)
        {
            try
            {
                using (var theWriter = new System.IO.StreamWriter(fileName))
                {
                    theWriter.Write(ToXML());
                }
            }
            catch (Exception theException)
            {
                logger.Info("WriteFile: Got exception '" + theException + "'");
                return false;
            }

            return (true);
        }

        /// <summary>
        /// Reads the whole file and parses it, and only then copies into this instance, so a
        /// failure before Set leaves the item unchanged. An empty file makes FromXML return null,
        /// Set then throws on it, and the catch returns false.
        /// </summary>
        public bool ReadFile(string fileName)
        {
            try
            {
                var theReader = new System.IO.StreamReader(fileName);
                string theFile = theReader.ReadToEnd();

                theReader.Close();

                var theTemp = FromXML(theFile);

                Set(theTemp);
            }
            catch (Exception theException)
            {
                logger.Info("ReadFile: Got exception '" + theException + "'");
                return false;
            }

            return (true);
        }

        /// <summary>
        /// Runs three stages: construct, log, and file round-trip. Each stage returns false at its
        /// first exception or failed write or read. The test file is a relative path, so it lands
        /// in the current working directory.
        /// </summary>
        public static bool Tester()
        {
            const string theTestFile = "testEquipment.xml";

            logger.Info("");

            logger.Info("Tester:1:");
            EquipmentItem theRead, theFI, theFI2;

            try
            {
                theRead = new EquipmentItem();
                theFI = EquipmentItem.BuildSample(1);
                theFI2 = new EquipmentItem(theFI);
                // Gives the copy a different id so the two log lines can be told apart.
                theFI2.IdValue = 2;
            }
            catch (Exception theException)
            {
                logger.Error("Tester: Constructor test got ex: " + theException);
                return (false);
            }

            try
            {
                logger.Info("Tester: ToStringP(fi2)=[" + InventoryItem.ToStringP(theFI) + "]");

                logger.Info("");
                theFI.Logit(LogLevel.Info, "", "Tester: Logit without indent:", LogDocDepth.LIST_CONTENTS);
                theFI2.Logit(LogLevel.Info, "   ", "Tester: Logit with indent:", LogDocDepth.THIS_ONLY);
            }
            catch (Exception theException)
            {
                logger.Error("Tester: Logit test got ex: " + theException);
                return (false);
            }

            try
            {
                logger.Info("");
                if (!theFI.WriteFile(theTestFile))
                {
                    logger.Info("Tester: WriteFile(" + theTestFile + ") failed, returning false");
                    return false;
                }
                // Reads into the default-built item, so a successful load visibly replaces
                // LR_SENSORS/ORDINARY with the sample's WARP_DRIVE/ORDINARY values.
                if (!theRead.ReadFile(theTestFile))
                {
                    logger.Info("Tester: Read " + theTestFile + " failed, returning false");
                    return false;
                }

                theRead.Logit(LogLevel.Info, "", "Tester: Read " + theTestFile + ":", LogDocDepth.LIST_CONTENTS);
            }
            catch (Exception theException)
            {
                logger.Error("Tester: Read/Write test got ex: " + theException);
                return (false);
            }

            logger.Info("Tester: tests completed successfully");

            return (true);
        }

        /// <summary>
        /// Samples 1 to 3 share a max level of SUPERB and differ in id, type and level. For
        /// example, 2 gives id 2, TORPEDOES at VETERAN. Any other value gives a default item.
        /// </summary>
        public static EquipmentItem BuildSample(int aValue)
        {
            logger.Info("BuildSample: aValue='" + aValue + "'");
            EquipmentItem theReturn;

            var theMax = EquipLevelType.SUPERB;

            if (aValue == 1)
            {
                int theId = 1;
                var theType = EquipmentType.WARP_DRIVE;
                var theLevel = EquipLevelType.ORDINARY;
                theReturn = new EquipmentItem(theId, theType, theLevel, theMax);
            }
            else if (aValue == 2)
            {
                int theId = 2;
                var theType = EquipmentType.TORPEDOES;
                var theLevel = EquipLevelType.VETERAN;
                theReturn = new EquipmentItem(theId, theType, theLevel, theMax);
            }
            else if (aValue == 3)
            {
                int theId = 3;
                var theType = EquipmentType.SR_SENSORS;
                var theLevel = EquipLevelType.SUPERB;
                theReturn = new EquipmentItem(theId, theType, theLevel, theMax);
            }
            else
            {
                theReturn = new EquipmentItem();
            }

            return (theReturn);
        }

        /// <summary>
        /// Only changes the id to 2; it always returns true.
        /// </summary>
        public bool UpdateSample()
        {
            logger.Info("UpdateSample:1: mId = 2");

            mId = 2;

            return (true);
        }

        /// <summary>
        /// Seven types count as standard: torpedoes, phasers, impulse drive, both sensor types,
        /// warp drive and sick bay. Alien device, disruptors, gravity and the cargo types do not.
        /// </summary>
        public static bool IsStandardEquipment(EquipmentType aEType)
        {
            return (aEType == EquipmentType.TORPEDOES || aEType == EquipmentType.PHASERS || aEType == EquipmentType.IMPULSE_DRIVE || aEType == EquipmentType.SR_SENSORS || aEType == EquipmentType.WARP_DRIVE || aEType == EquipmentType.SICK_BAY || aEType == EquipmentType.LR_SENSORS);

        }

        /// <summary>
        /// Joins the level and type display names. For example, VETERAN TORPEDOES gives
        /// "Intermediate Photon Torpedo".
        /// </summary>
        public string LevelName() => ToLevelString(mEquipLevel) + " " + ToTypeString(EquipTypeValue);

        /// <summary>
        /// ERROR, or any value outside the declared members, yields "Error".
        /// </summary>
        public static string ToLevelString(EquipLevelType aEquipLevel)
        {
            switch (aEquipLevel)
            {
                case EquipLevelType.LEGENDARY: return "Top-Line";
                case EquipLevelType.SUPERB: return "Advanced";
                case EquipLevelType.VETERAN: return "Intermediate";
                case EquipLevelType.ORDINARY: return "Basic";
                case EquipLevelType.WEAK: return "Damaged";
                case EquipLevelType.INOPERATIVE: return "Inoperative";
            }
            return "Error";
        }

        public static string ToTypeString(EquipmentType aEquipmentType)
        {
            switch (aEquipmentType)
            {
                case EquipmentType.ADEVICE: return "Alien Device";
                case EquipmentType.IMPULSE_DRIVE: return "Impulse Drive";
                case EquipmentType.LR_SENSORS: return "L.R. Sensors";
                case EquipmentType.SR_SENSORS: return "S.R. Sensors";
                case EquipmentType.PHASERS: return "Phaser Bank";
                case EquipmentType.TORPEDOES: return "Photon Torpedo";
                case EquipmentType.WARP_DRIVE: return "Warp Drive";
                case EquipmentType.SICK_BAY: return "Sick Bay";
                case EquipmentType.DISRUPTOR: return "Disruptor Bolt";
                case EquipmentType.PULSE_DISRUPTOR: return "Pulse Disruptor";
                case EquipmentType.NONE: return "None";
            }
            return "Error";
        }

        /// <summary>
        /// Returns the header string itself when aItem is null, otherwise a ListBoxItem, which is
        /// why the return type is object.
        /// </summary>
        public static object CreateEquipLbLine(EquipmentItem aItem, string aHeader)
        {
            if (aItem == null)
            {
                return (aHeader);
            }

            string theEntry;

            // Shows a count out of the maximum only while the item is below its allowed maximum.
            // For example, quantity 2 of 4 basic warp drives gives "2/4 Basic Warp Drives". A
            // quantity of 1 at its maximum shows just the level name, and 3 of 3 gives "3 Basic
            // Warp Drives".
            if (aItem.MaxAllowedValue > aItem.mQuantity)
            {
                theEntry = aItem.mQuantity + "/" + aItem.MaxAllowedValue + " " + aItem.LevelName() + ((aItem.mQuantity != 1) ? "s" : "");
            }
            else if (aItem.mQuantity == 1)
            {
                theEntry = aItem.LevelName();
            }
            else
            {
                theEntry = aItem.mQuantity + " " + aItem.LevelName() + ((aItem.mQuantity != 1) ? "s" : "");
            }
            
            // The repair note needs both a level below max and a positive tick count. An item at
            // its max level never shows it, whatever TicksToRepair holds.
            if (aItem.mEquipMaxLevel > aItem.mEquipLevel && aItem.TicksToRepair > 0)
            {
                theEntry += " [" + aItem.TicksToRepair + " starticks to repair]";
            }

            var theLbLine = new ListBoxItem
            {
                Content = theEntry,
                Foreground = Utility.ToSolidColorBrush("DarkBlue")
            };
            // Red covers INOPERATIVE and ERROR, since both sort below WEAK. DarkGoldenrod marks
            // any other item below its max level. Everything else keeps DarkBlue.
            if (aItem.EquipLevelValue < EquipLevelType.WEAK)
            {
                theLbLine.Foreground = Utility.ToSolidColorBrush("Red");
            }
            else if (aItem.EquipLevelValue < aItem.EquipMaxLevelValue)
            {
                theLbLine.Foreground = Utility.ToSolidColorBrush("DarkGoldenrod");
            }

            return (theLbLine);
        }

        /// <summary>
        /// Maps level to a warp limit: WEAK 4, ORDINARY 5, VETERAN 6, SUPERB 7, LEGENDARY 8. A
        /// missing engine, INOPERATIVE or ERROR gives 0. The checks go from the top level down, so
        /// each &gt;= test catches exactly one level.
        /// </summary>
        public static int GetMaxWarp(EquipmentItem warpEng)
        {
            if (warpEng == null || warpEng.EquipLevelValue < EquipLevelType.WEAK) return 0;
            if (warpEng.EquipLevelValue >= EquipLevelType.LEGENDARY)
            {
                return (8);
            }
            if (warpEng.EquipLevelValue >= EquipLevelType.SUPERB)
            {
                return (7);
            }
            if (warpEng.EquipLevelValue >= EquipLevelType.VETERAN)
            {
                return (6);
            }
            if (warpEng.EquipLevelValue >= EquipLevelType.ORDINARY)
            {
                return (5);
            }
            if (warpEng.EquipLevelValue >= EquipLevelType.WEAK)
            {
                return (4);
            }

            return (0);
        }

        /// <summary>
        /// Five types count as weapons, including the alien device. GRAVITY is not among them.
        /// </summary>
        public bool IsWeapon()
        {
            return (mEquipType == EquipmentType.ADEVICE || mEquipType == EquipmentType.PHASERS || mEquipType == EquipmentType.TORPEDOES || mEquipType == EquipmentType.DISRUPTOR || mEquipType == EquipmentType.PULSE_DISRUPTOR);
        }

        /// <summary>
        /// From INOPERATIVE it jumps straight to ORDINARY, passing over WEAK. WEAK, LEGENDARY and
        /// ERROR have no next level and return ERROR.
        /// </summary>
        public EquipLevelType GetNextLevel()
        {
            switch (mEquipLevel)
            {
                case EquipLevelType.INOPERATIVE:
                    return EquipLevelType.ORDINARY;
                case EquipLevelType.ORDINARY:
                    return EquipLevelType.VETERAN;
                case EquipLevelType.VETERAN:
                    return EquipLevelType.SUPERB;
                case EquipLevelType.SUPERB:
                    return EquipLevelType.LEGENDARY;
            }
            return EquipLevelType.ERROR;
        }

        /// <summary>
        /// ORDINARY drops to INOPERATIVE, passing over WEAK, and INOPERATIVE stays where it is.
        /// WEAK and ERROR return ERROR.
        /// </summary>
        public EquipLevelType GetLowerLevel()
        {
            switch (mEquipLevel)
            {
                case EquipLevelType.LEGENDARY:
                    return EquipLevelType.SUPERB;
                case EquipLevelType.SUPERB:
                    return EquipLevelType.VETERAN;
                case EquipLevelType.VETERAN:
                    return EquipLevelType.ORDINARY;
                case EquipLevelType.ORDINARY:
                    return EquipLevelType.INOPERATIVE;
                case EquipLevelType.INOPERATIVE:
                    return EquipLevelType.INOPERATIVE;
            }
            return EquipLevelType.ERROR;
        }
    }
}
