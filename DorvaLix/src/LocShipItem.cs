/*
 * Extends a ship item with four grid coordinates (quadrant row and column, then sector row and
 * column) and carries them through copying, text formatting, logging and XML persistence. The
 * default constructor sets the coordinates to -1. Set or AddCoordinates fill them, and the base
 * class handles the remaining fields. ToXML and FromXML run XmlSerializer over the whole object.
 * WriteFile and ReadFile wrap them with file I/O, logging any exception and returning false.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using NLog;
using static WpfGameLib.IdLibrary;

namespace DorvaLix
{
  //=======================================================================================
  // A ShipItem together with the quadrant and sector where it can be found in a given galaxy.
  [Serializable]
  public class LocShipItem : ShipItem
  {
    public static string CLASS_NAME = typeof(LocShipItem).ToString();

    private static Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Quadrant row and column, then sector row and column inside that quadrant; Reset puts -1 in
    /// all four to mark an unplaced item.
    /// </summary>
    private int mQuadR;
    private int mQuadC;
    private int mSecR;
    private int mSecC;

    public int QuadRValue { get => mQuadR; set => mQuadR = value; }
    public int QuadCValue { get => mQuadC; set => mQuadC = value; }
    public int SecRValue { get => mSecR; set => mSecR = value; }
    public int SecCValue { get => mSecC; set => mSecC = value; }

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create instances in FromXML.
    /// </summary>
    public LocShipItem() : base()
    {
      Reset();
    }

    /// <summary>
    /// No coordinates are passed and Reset is not called, so the four fields keep the int default
    /// 0, not -1.
    /// </summary>
    public LocShipItem(int aId, string aName, ShipItem.ContentType aType,
      int aEnergy, int aMaxEnergy,
      PersonnelList aPersonnel, EquipmentList aEquipment) : base()
    {
      Set(aId, aName, aType, aEnergy, aMaxEnergy, aPersonnel, aEquipment);
    }

    public LocShipItem(LocShipItem aItem)
    {
      Set(aItem);
    }

    /// <summary>
    /// Only the base part of the given item is copied before the coordinates are attached.
    /// </summary>
    public LocShipItem(ShipItem aItem, int aQuadR, int aQuadC, int aSecR, int aSecC)
    {
      base.Set(aItem);
      AddCoordinates(aQuadR, aQuadC, aSecR, aSecC);
    }

    public void Reset()
    {
      mQuadR = -1;
      mQuadC = -1;
      mSecR = -1;
      mSecC = -1;
      base.Reset();
    }

    /// <summary>
    /// Coordinates are stored first; the remaining fields go through the seven-argument Set
    /// inherited from ShipItem.
    /// </summary>
    public void Set(int aId, string aName, ShipItem.ContentType aType,
      int aEnergy, int aMaxEnergy,
      PersonnelList aPersonnel, EquipmentList aEquipment,
      int aQuadR, int aQuadC, int aSecR, int aSecC)
    {
      mQuadR = aQuadR;
      mQuadC = aQuadC;
      mSecR = aSecR;
      mSecC = aSecC;
      Set(aId, aName, aType, aEnergy, aMaxEnergy, aPersonnel, aEquipment);
    }

    public void Set(LocShipItem aFrom)
    {
      mQuadR = aFrom.mQuadR;
      mQuadC = aFrom.mQuadC;
      mSecR = aFrom.mSecR;
      mSecC = aFrom.mSecC;
      // Set compoments
      base.Set(aFrom);
    }

    /// <summary>
    /// Null-tolerant form for building log text, e.g. ToStringP(null) gives "null".
    /// </summary>
    public static string ToStringP(LocShipItem aValue)
    {
      return (aValue == null) ? "null" : aValue.ToString();
    } 

    public override string ToString()
    {
      return $"mQuadR={mQuadR}, mQuadC={mQuadC}, mSecR={mSecR}, mSecC={mSecC}"
        + $", IdValue= {IdValue}"
        + $", Name='{(NameValue == null ? "null" : NameValue)}'";
    }

    public void Logit(NLog.LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
    {
      string s = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
      logger.Log(aLevel, s);
    }

    /// <summary>
    /// Returns an empty string when the logger would drop aLevel, so no text is built. THIS_ONLY
    /// yields one unterminated line; any other depth yields a three-line block ending in a newline.
    /// </summary>
    public string LogitDetailToString(NLog.LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
    {
      // Guard return if we're not showing this logging
      if (!WithinLoggerLevel(logger, aLevel)) return "";

      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      if (aDepth == LogDocDepth.THIS_ONLY)
      {
        sb.Append(aIndent + aHeader + " " + ToString());
      }
      else
      {
        sb.AppendLine($"{aIndent}{aHeader} ShipItem ({aDepth}):");
        sb.AppendLine($"{aIndent}    mQuadR={mQuadR}, mQuadC={mQuadC}, mSecR={mSecR}, mSecC={mSecC}"
          + $", IdValue={IdValue}");
        sb.AppendLine($"{aIndent}    End of ShipItem");
      }
      return sb.ToString();
    }

    public string CoordString()
    {
      return $"Quad {mQuadR},{mQuadC}; Sec {mSecR},{mSecC}" ;
    }

    public string QuadCoordString()
    {
      return $"Quad {mQuadR},{mQuadC}";
    }

    public string ToXML()
    {
      try
      {
        // XmlSerializer writes public read/write properties, so the coordinates appear through the
        // four Value properties, not the private fields.
        XmlSerializer ser = new XmlSerializer(typeof(LocShipItem));
        using (StringWriter wtr = new Utf8StringWriter())
        {
          ser.Serialize(wtr, this);
          return wtr.ToString();
        }
      }
      catch (Exception ex)
      {
        logger.Error($"ToXML: Exception '{ex}'");
        // The wrapped rethrow reaches WriteFile's catch, which turns it into a false result.
        throw new Exception($"ToXML", ex);
      }
    }

    /// <returns>LocShipItem if successful, null if not</returns>
    public LocShipItem FromXML(string xml)
    {
      // Guard if no xml
      LocShipItem newItem = null;
      if (xml == null || xml.Length == 0) return newItem;

      try
      {
        XmlSerializer ser = new XmlSerializer(typeof(LocShipItem));
        newItem = (LocShipItem)ser.Deserialize(new StringReader(xml));
      }
      catch (Exception ex)
      {
        logger.Error($"FromXML: Got exception '{ex}'");
        throw new Exception($"FromXML", ex);
      }
      return newItem;
    }

    public bool WriteFile(string fileName)
    {
      try
      {
        using (StreamWriter sw = new StreamWriter(fileName))
        {
          sw.Write(ToXML());
        }
      }
      catch (Exception ex)
      {
        logger.Info($"WriteFile: Got exception '{ex}'");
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
        // The file is read whole, deserialized into a new item and then copied over this object's
        // coordinates and base fields.
        LocShipItem newItem = FromXML(xml);
        Set(newItem);
      }
      catch (Exception ex)
      {
        logger.Info($"ReadFile: Got exception '{ex}'");
        return false;
      }
      return true;
    }

    /// <summary>
    /// Changes only the coordinates; the base fields stay as they are.
    /// </summary>
    public void AddCoordinates(int aQuadR, int aQuadC, int aSecR, int aSecC)
    {
      mQuadR = aQuadR;
      mQuadC = aQuadC;
      mSecR = aSecR;
      mSecC = aSecC;
    }

  }
}
