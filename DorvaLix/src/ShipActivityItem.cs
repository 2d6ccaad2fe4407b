/*
 * Describes one ship activity: the activity itself, the equipment it uses, the personnel type that
 * runs it, and two personnel types that boost it. GetEquipPersModifiers turns these into a
 * multiplier for a ship. It starts at 1.0 and adds the ship's equipment and personnel modifiers,
 * plus a racial bonus chosen by mapping the activity to a race. The class also provides XML save
 * and load, logging helpers, text labels for activities and races, and a static Tester. Tester
 * builds samples with BuildSample, logs them, and checks a save and load round trip through a
 * file.
 */
using NLog;
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using static DorvaLix.EquipmentItem;
using static DorvaLix.PersonnelItem;
using static DorvaLix.Utility;
using static WpfGameLib.IdLibrary;

namespace DorvaLix
{
   [Serializable]
   public class ShipActivityItem
   {
      // Class constants
      public static string CLASS_NAME = typeof(ShipActivityItem).ToString();
      //
      private ShipActivity mActivity;
      /// <summary>
      /// Reset sets all five fields to their ERROR values.
      /// </summary>
      private EquipmentType mEquipmentType;
      private PersType mBoostEquipPersType;
      private PersType mPersonnelType;
      private PersType mBoostPersonnelType;

      /// <summary>
      /// XmlSerializer writes public read/write properties, so these properties, not the private
      /// fields, decide what goes into the XML.
      /// </summary>
      public ShipActivity ActivityValue
      {
         get { return mActivity; }
         set { mActivity = value; }
      }
      public EquipmentType EquipmentTypeValue
      {
         get { return mEquipmentType; }
         set { mEquipmentType = value; }
      }
      public PersType BoostEquipPersTypeValue
      {
         get { return mBoostEquipPersType; }
         set { mBoostEquipPersType = value; }
      }
      public PersType PersonnelTypeValue
      {
         get { return mPersonnelType; }
         set { mPersonnelType = value; }
      }
      public PersType BoostPersonnelTypeValue
      {
         get { return mBoostPersonnelType; }
         set { mBoostPersonnelType = value; }
      }

      public ShipActivityItem()
      {
         // XmlSerializer needs this parameterless constructor. It leaves every value at ERROR
         // until the values are set.
         Reset();
      }

      /// <summary>
      /// Three of the arguments are PersType values, so mixing up their order still compiles. The
      /// order is equipment boost, then personnel, then personnel boost.
      /// </summary>
      public ShipActivityItem(ShipActivity aActivity, EquipmentType aEquipmentType, PersType aBoostEquipPersType,
        PersType aPersonnelType, PersType aBoostPersonnelType)
      {
         Set(aActivity, aEquipmentType, aBoostEquipPersType, aPersonnelType, aBoostPersonnelType);
      }

      public ShipActivityItem(ShipActivityItem aItem)
      {
         // A null argument throws inside Set, because Set reads aFrom's fields directly.
         Set(aItem);
      }

      public void Reset()
      {
         mActivity = ShipActivity.ERROR;
         mEquipmentType = EquipmentType.ERROR;
         mBoostEquipPersType = PersType.ERROR;
         mPersonnelType = PersType.ERROR;
         mBoostPersonnelType = PersType.ERROR;
      }

      public void Set(ShipActivity aActivity, EquipmentType aEquipmentType, PersType aBoostEquipPersType,
        PersType aPersonnelType, PersType aBoostPersonnelType)
      {
         mActivity = aActivity;
         mEquipmentType = aEquipmentType;
         mBoostEquipPersType = aBoostEquipPersType;
         mPersonnelType = aPersonnelType;
         mBoostPersonnelType = aBoostPersonnelType;
      }

      public void Set(ShipActivityItem aFrom)
      {
         mActivity = aFrom.mActivity;
         mEquipmentType = aFrom.mEquipmentType;
         mBoostEquipPersType = aFrom.mBoostEquipPersType;
         mPersonnelType = aFrom.mPersonnelType;
         mBoostPersonnelType = aFrom.mBoostPersonnelType;
      }

      public static string ToStringP(ShipActivityItem aValue)
      {
         // Unlike calling ToString on the value, this handles a null reference and returns "null".
         if (aValue == null)
         {
            return "null";
         }
         return aValue.ToString();
      }

      public override string ToString()
      {
         return "mActivity=" + mActivity + ", mEquipmentType=" + mEquipmentType
           + ", mBoostEquipPersType=" + mBoostEquipPersType + ", mPersonnelType=" + mPersonnelType
           + ", mBoostPersonnelType=" + mBoostPersonnelType;
      }
      public void Logit(NLog.LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
      {
         string rc = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
         // Logs the finished text at the same level that was used to decide whether to build it.
         logger.Log(aLevel, rc);
      }

      /// <summary>
      /// Builds nothing and returns an empty string when aLevel is disabled for this logger. THIS_ONLY
      /// gives one line with no newline. Any other depth gives several lines, each ending in a
      /// newline.
      /// </summary>
      public string LogitDetailToString(NLog.LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
      {
         if (!WithinLoggerLevel(logger, aLevel))
         {
            return "";
         }
         StringBuilder rc = new StringBuilder();
         if (aDepth == LogDocDepth.THIS_ONLY)
         {
            // THIS_ONLY reuses ToString, so the output is the header followed by all five values
            // on one line.
            rc.Append(aIndent + aHeader + " " + ToString());
            return rc.ToString();
         }
         // Every other depth, such as LIST_CONTENTS, gets a header line that names the depth, two
         // lines of values and an end marker.
         rc.AppendLine(aIndent + aHeader + " ShipActivityItem (" + aDepth + "):");
         rc.AppendLine(aIndent + "    mActivity=" + mActivity + ", mEquipmentType=" + mEquipmentType + ", mBoostEquipPersType=" + mBoostEquipPersType);
         rc.AppendLine(aIndent + "    mPersonnelType=" + mPersonnelType + ", mBoostPersonnelType=" + mBoostPersonnelType);
         rc.AppendLine(aIndent + "    End of ShipActivityItem");
         return rc.ToString();
      }



      //
      // Serialization items

      public string ToXML()
      {
         string xml;
         try
         {
            // Errors are handled as in Sector.ToXML: logged, then rethrown wrapped, with the cause
            // kept as the inner exception.
            XmlSerializer ser = new XmlSerializer(typeof(ShipActivityItem));
            using (var sww = new Utf8StringWriter())
            {
              ser.Serialize(sww, this);
               xml = sww.ToString();
            }
            return xml;
         }
         catch (Exception e)
         {
            logger.Error("ToXML: Exception '" + e + "'");
            throw new Exception("ToXML", e);
         }
      }

      public ShipActivityItem FromXML(string xml)
      {
         ShipActivityItem rc = null;

         // Null or empty text gives null rather than an exception.
         if (xml != null && xml.Length > 0)
         {
            try
            {
               XmlSerializer ser = new XmlSerializer(typeof(ShipActivityItem));
               rc = (ShipActivityItem)ser.Deserialize(new StringReader(xml));
            }
            catch (Exception e)
            {
               logger.Error("FromXML: Got exception '" + e + "'");
               throw new Exception("FromXML", e);
            }
         }
         return rc;
      }

      public bool WriteFile(string fileName)
      {
         try
         {
            // Any existing file is overwritten, and a failure is reported only as false plus an
            // Info log entry.
            using (StreamWriter sw = new StreamWriter(fileName))
            {
               sw.Write(ToXML());
            }
         }
         catch (Exception e)
         {
            logger.Info("WriteFile: Got exception '" + e + "'");
            return false;
         }
         return true;
      }

      public bool ReadFile(string fileName)
      {
         try
         {
            StreamReader sr = new StreamReader(fileName);
            string xml = sr.ReadToEnd();
            sr.Close();
            ShipActivityItem to = FromXML(xml);
            // Empty file content makes FromXML return null, and Set(null) then throws. The catch
            // turns that into false and leaves this item unchanged.
            Set(to);

         }
         catch (Exception e)
         {
            logger.Info("ReadFile: Got exception '" + e + "'");
            return false;
         }
         return true;
      }


      /// <summary>
      /// Runs three stages: constructors, logging, and a file round trip. It returns false at the
      /// first stage that fails and true only when all three pass. The file testShipActivity.xml is
      /// written as a relative path, so it lands in the current working directory.
      /// </summary>
      public static bool Tester()
      {
         string fileName = "testShipActivity.xml";
         //
         // Test constructors
         //
         logger.Info("");
         logger.Info("Tester:1:");
         ShipActivityItem actIt1, fi2, fi3;
         try
         {
            actIt1 = new ShipActivityItem();
            fi2 = BuildSample(1);
            fi3 = new ShipActivityItem(fi2);
            // fi3 starts as a copy of sample 1, and only its activity is changed, so its logged
            // output can be compared with fi2's.
            fi3.ActivityValue = ShipActivity.FIRE_TORPEDOES;
         }
         catch (Exception exCon)
         {
            logger.Error("Tester: Constructor test got ex: " + exCon);
            return false;
         }
         try
         {
            logger.Info("Tester: ToStringP(fi2)=[" + ToStringP(fi2) + "]");
            logger.Info("");
            fi2.Logit(LogLevel.Info, "", "Tester: Logit without indent:", LogDocDepth.LIST_CONTENTS);
            fi3.Logit(LogLevel.Info, "   ", "Tester: Logit with indent:", LogDocDepth.THIS_ONLY);
         }
         catch (Exception exCon)
         {
            logger.Error("Tester: Logit test got ex: " + exCon);
            return false;
         }
         //
         // Test reading and writing
         //
         try
         {
            logger.Info("");
            if (!fi2.WriteFile(fileName))
            {
               logger.Info("Tester: WriteFile(" + fileName + ") failed, returning false");
               return false;
            }
            // actIt1 starts with all values at ERROR, so after a successful read its logged
            // contents should match sample 1 as written by fi2.
            if (!actIt1.ReadFile(fileName))
            {
               logger.Info("Tester: Read " + fileName + " failed, returning false");
               return false;
            }
            actIt1.Logit(LogLevel.Info, "", "Tester: Read " + fileName + ":", LogDocDepth.LIST_CONTENTS);
         }
         catch (Exception exCon)
         {
            logger.Error("Tester: Read/Write test got ex: " + exCon);
            return false;
         }
         //
         logger.Info("Tester: tests completed successfully");
         return true;
      }

      public static ShipActivityItem BuildSample(int aValue)
      {
         logger.Info("BuildSample: aValue='" + aValue + "'");
         // Sample 1 is HEAL_CREW with ADEVICE, SCIENCE as the equipment boost, SCIENCE as the
         // operator and CAPTAIN as the personnel boost. Samples 2 and 3 follow the same pattern
         // for torpedoes and impulse movement.
         if (aValue == 1)
         {
            ShipActivity aActivityValue = ShipActivity.HEAL_CREW;
            EquipmentType aEquipmentType = EquipmentType.ADEVICE;
            PersType aBoostEquipPersType = PersType.SCIENCE;
            PersType aPersonnelType = PersType.SCIENCE;
            PersType aBoostPersonnelType = PersType.CAPTAIN;
            return new ShipActivityItem(aActivityValue, aEquipmentType, aBoostEquipPersType, aPersonnelType, aBoostPersonnelType);
         }
         if (aValue == 2)
         {
            ShipActivity aActivityValue = ShipActivity.FIRE_TORPEDOES;
            EquipmentType aEquipmentType = EquipmentType.TORPEDOES;
            PersType aBoostEquipPersType = PersType.ENGINEER;
            PersType aPersonnelType = PersType.WEAPONS;
            PersType aBoostPersonnelType = PersType.CAPTAIN;
            return new ShipActivityItem(aActivityValue, aEquipmentType, aBoostEquipPersType, aPersonnelType, aBoostPersonnelType);
         }
         if (aValue == 3)
         {
            ShipActivity aActivityValue = ShipActivity.IMPULSE_MOVE;
            EquipmentType aEquipmentType = EquipmentType.WARP_DRIVE;
            PersType aBoostEquipPersType = PersType.ENGINEER;
            PersType aPersonnelType = PersType.NAVIGATOR;
            PersType aBoostPersonnelType = PersType.CAPTAIN;
            return new ShipActivityItem(aActivityValue, aEquipmentType, aBoostEquipPersType, aPersonnelType, aBoostPersonnelType);
         }
         // Any value other than 1, 2 or 3 gives an item with every value at ERROR.
         return new ShipActivityItem();
      }

      //
      // For testing in the wpf tester
      //
      public bool UpdateSample()
      {
         logger.Info("UpdateSample:1: mActivity = 2");
         // Sets the activity to IMPULSE_MOVE and reports true without checking anything.
         mActivity = ShipActivity.IMPULSE_MOVE;
         return true;
      }

      public double GetEquipPersModifiers(ShipItem aShip)
      {
         if (aShip == null)
         {
            // A null ship falls back to the Enterprise. If that is missing too, the method returns
            // a neutral 1.0.
            aShip = Work.Ships.GetEnterprise();
         }
         if (aShip == null)
         {
            return 1.0;
         }
         double equipBoost = aShip.GetEquipmentMod(mEquipmentType);
         double persBoost = aShip.GetPersonnelMod(mPersonnelType);
         // The two boost personnel types count at half their modifier, while CREW is added in full
         // for every activity.
         double boostPersBoost = aShip.GetPersonnelMod(mBoostPersonnelType) / 2.0;
         double boostEquipPersBoost = aShip.GetPersonnelMod(mBoostEquipPersType) / 2.0;
         double crewBoost = aShip.GetPersonnelMod(PersType.CREW);

         PersonnelList crewL = aShip.PersonnelValue.GetCrew();
         double racialBonus = this.GetRacialBonusForActivity(ActivityValue, crewL);
         // Example: equipment 0.2, personnel 0.1, personnel boost 0.2 halved to 0.1, equipment
         // boost 0.1 halved to 0.05, crew 0.05 and racial 0.1 give 1.0+0.2+0.1+0.1+0.05+0.05+0.1 =
         // 1.6.
         return 1.0 + equipBoost + persBoost + boostPersBoost + boostEquipPersBoost + crewBoost + racialBonus;
      }

      public double GetRacialBonusForActivity(ShipActivity aSa, PersonnelList aPersonnelL)
      {
         // A null or empty crew list adds no racial bonus and skips the race lookup.
         if (aPersonnelL == null || aPersonnelL.GetCount() < 1)
         {
            return 0.0;
         }

         RaceType race = GetRaceForActivity(aSa);
         // The race depends only on the activity passed in, which GetEquipPersModifiers supplies
         // as this item's own ActivityValue.
         return aPersonnelL.GetRaceBonus(race);
      }

      public static string RaceAreaString(RaceType aRace)
      {
         // The labels describe the activity groups used in GetRaceForActivity, so update them
         // together when that mapping changes.
         switch (aRace)
         {
            case RaceType.KLINGON: return "Fire normal weapons";
            case RaceType.VULCAN: return "Fire exotic weapons";
            case RaceType.ANDORIAN: return "Fix things, heal crew";
            case RaceType.DENEBIAN: return "Warp Drive, miracle points";
            default: return "General";
         }
      }

      private RaceType GetRaceForActivity(ShipActivity aSa)
      {
         // Phaser, torpedo and disruptor fire map to KLINGON, exotic weapons to VULCAN, healing
         // and repair to ANDORIAN, and warp moves to DENEBIAN.
         switch (aSa)
         {
            case ShipActivity.FIRE_PHASERS:
            case ShipActivity.FIRE_TORPEDOES:
            case ShipActivity.FIRE_DISRUPTORS:
               return RaceType.KLINGON;
            case ShipActivity.FIRE_ALIENDEVICE:
            case ShipActivity.FIRE_PULSE_DISRUPTOR:
               return RaceType.VULCAN;
            case ShipActivity.HEAL_CREW:
            case ShipActivity.FIX_THINGS:
               return RaceType.ANDORIAN;
            case ShipActivity.WARP_MOVE:
               return RaceType.DENEBIAN;
         }
         // Activities without a case above, such as IMPULSE_MOVE or DODGE_FIRE, get
         // RaceType.OTHER.
         return RaceType.OTHER;
      }
      public static string ToActivityString(ShipActivity aActivityValue)
      {
         // Activities without a case here, such as FIRE_DISRUPTORS and FIRE_PULSE_DISRUPTOR,
         // return "Unknown activity".
         switch(aActivityValue)
         {
            case ShipActivity.FIRE_ALIENDEVICE: return "Activate alien device";
            case ShipActivity.FIRE_PHASERS: return "Fire phasers";
            case ShipActivity.FIRE_TORPEDOES: return "Fire torpedoes";
            case ShipActivity.IMPULSE_MOVE: return "In quadrant movement";
            case ShipActivity.WARP_MOVE: return "Move between quadrants";
            case ShipActivity.DODGE_FIRE: return "Dodge Enemy Fire";
            case ShipActivity.HEAL_CREW: return "Heal people";
            case ShipActivity.FIX_THINGS: return "Fix things";
            default: return "Unknown activity";
         }
      }


      /// <summary>
      /// One static logger serves all instances and also the static Tester and BuildSample.
      /// </summary>
      private static Logger logger = LogManager.GetCurrentClassLogger();

   }
}
