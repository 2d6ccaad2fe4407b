/*
 * Stores one grid cell of the quadrant map: its row, its column, the id of what occupies it, and
 * an optional WPF rectangle that draws it. Most type checks look up ContentId in Work.Ships and
 * ask the ShipItem they get back. A negative id or a failed lookup counts as empty, false or
 * ContentType.EMPTY. Pixel helpers turn grid positions into canvas coordinates on a grid of 80 by
 * 80 pixel cells. Saving and loading go from ToXML through WriteFile, and from ReadFile through
 * FromXML, after which Set copies the loaded values into this instance.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Shapes;
using System.Xml.Serialization;
using static DorvaLix.ShipItem;
using static DorvaLix.Utility;
using static WpfGameLib.IdLibrary;

namespace DorvaLix
{
   [Serializable]
   public class Sector
   {
      /// <summary>
      /// XmlIgnore keeps the rectangle out of the XML, so only Col, Row and ContentId are saved.
      /// After ReadFile, ImageRect is null, because the deserialized copy went through Reset and
      /// Set copies that null.
      /// </summary>
      [XmlIgnore]
      public Rectangle ImageRect;
      public int Col;
      public int Row;
      /// <summary>
      /// -1 means the cell is empty, and IsEmpty treats any negative value the same way.
      /// </summary>
      public int ContentId;

      public const string ORDER_ELLIPSE = "ORDER_ELLIPSE";
      public const string AIM_ELLIPSE = "AIM_ELLIPSE";
      public const string AIM_ARC = "AIM_ARC";
      //
      // Constructors.
      public Sector()
      {
         // XmlSerializer also builds instances through this constructor, so a new or deserialized
         // Sector starts empty at row 0, col 0.
         Reset();
      }

      /// <summary>
      /// Row comes before column here, although the fields are declared column first, so check the
      /// argument order at call sites.
      /// </summary>
      public Sector(int aRow, int aCol, int aContentId)
      {
         Reset();
         Col = aCol;
         Row = aRow;
         ContentId = aContentId;
      }

      public Sector(Sector aFrom)
      {
         if (aFrom == null)
         {
            Reset();
         }
         else
         {
            Set(aFrom);
         }
      }

      public void Set(Sector aFrom)
      {
         // Rectangle is a reference type, so both sectors then share one rectangle object. A null
         // aFrom throws here, and ReadFile relies on that to report an empty file as a failure.
         ImageRect = aFrom.ImageRect;
         Col = aFrom.Col;
         Row = aFrom.Row;
         ContentId = aFrom.ContentId;
      }

      public void Reset()
      {
         ImageRect = null;
         Col = 0;
         Row = 0;
         ContentId = -1;
      }

      public void AddKeepNames(List<string> keepNames)
      {
         if (this.ImageRect != null)
         {
            // Nothing is added when there is no rectangle, so a caller's list only ever gets names
            // of rectangles that exist.
            keepNames.Add(this.ImageRect.Name);
         }
      }

      public string ToXML()
      {
         string xml;
         try
         {
            XmlSerializer ser = new XmlSerializer(typeof(Sector));
            using (var sww = new Utf8StringWriter())
            {
               ser.Serialize(sww, this);
               xml = sww.ToString();
            }
            return xml;
         }
         catch (Exception e)
         {
            // The error is logged and then wrapped in a new exception, so callers must look at
            // InnerException for the cause.
            logger.Error("ToXML: Exception '" + e + "'");
            throw new Exception("ToXML", e);
         }
      }

      public Sector FromXML(string xml)
      {
         Sector rc = null;

         // Null or empty text returns null and does not throw.
         if (xml != null && xml.Length > 0)
         {
            try
            {
               XmlSerializer ser = new XmlSerializer(typeof(Sector));
               rc = (Sector)ser.Deserialize(new StringReader(xml));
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
            // StreamWriter replaces any existing file. Any exception, including one wrapped by
            // ToXML, is logged at Info and turned into false.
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
            Sector to = FromXML(xml);
            // If the file is empty, FromXML returns null, Set then throws, and the catch below
            // returns false, leaving this sector unchanged.
            Set(to);
         }
         catch (Exception e)
         {
            logger.Info("ReadFile: Got exception '" + e + "'");
            return false;
         }
         return true;
       }

      public override string ToString()
      {
         string irName = (this.ImageRect != null) ? this.ImageRect.Name : "null";
         return "Sector: Row=" + Row + ", Col=" + Col + ", ContentId=" + ContentId + ", IR=" + irName;
      }

      public string ToShortString()
      {
         return "Sector " + Row + "," + Col;
      }

      /// <summary>
      /// Each cell is 80 by 80 pixels, and ColToX and RowToY scale by these sizes.
      /// </summary>
      public const int PixelWidth = 80;
      public const int PixelHeight = 80;

      public Point ToCenterPoint()
      {
         // For example, Row 2 and Col 3 give an upper left corner at (240,160) and a center at
         // (280,200).
         int x = ColToX() + (PixelWidth / 2);
         int y = RowToY() + (PixelHeight / 2);
         return new Point(x, y);
      }
      public Point ToUlPoint()
      {
         int x = ColToX();
         int y = RowToY();
         return new Point(x, y);
      }

      public Point ToPoint()
      {
         // Gives grid coordinates, with X as the column and Y as the row, not pixels.
         return new Point(Col, Row);
      }

      public int ColToX()
      {
         int rc = Col * PixelWidth;
         return rc;
      }

      public int RowToY()
      {
         int rc = Row * PixelHeight;
         return rc;
      }

      public bool IsEmpty()
      {
         bool rc = (ContentId < 0);
         return rc;
      }

      public bool IsEnterprise()
      {
         // Compares the id directly with the Enterprise id and does no lookup in the ship list.
         bool rc = (ContentId == Work.mEnterpriseId);
         return rc;
      }

      public bool IsShip()
      {
         // IsKlingon does a lookup and IsScoutShip does another, so this check can search the ship
         // list more than once.
         bool rc = (IsEnterprise() || IsKlingon() || IsScoutShip());
         return rc;
      }

      public bool IsStar()
      {
         // The same guard pattern is used by the predicates below: a negative id or a missing item
         // answers false.
         if (ContentId < 0)
         {
            return false;
         }
         ShipItem item = Work.Ships.GetId(ContentId);
         if (item == null)
         { // If ContentId says there *SHOULD* be something, but there is not, ...
            return false;
         }
         bool rc = item.IsStar();
         return rc;
      }

      public bool IsKlingon()
      {
         if (ContentId < 0)
         {
            return false;
         }
         ShipItem item = Work.Ships.GetId(ContentId);
         if (item == null)
         { // If ContentId says there *SHOULD* be something, but there is not, ...
            return false;
         }
         bool rc = item.IsKlingon();
         return rc;
      }

      public bool IsStarbase()
      {
         if (ContentId < 0)
         {
            return false;
         }
         ShipItem item = Work.Ships.GetId(ContentId);
         if (item == null)
         { // If ContentId says there *SHOULD* be something, but there is not, ...
            return false;
         }
         bool rc = item.IsStarbase();
         return rc;
      }

      public bool IsPlanet()
      {
         if (ContentId < 0)
         {
            return false;
         }
         ShipItem item = Work.Ships.GetId(ContentId);
         if (item == null)
         { // If ContentId says there *SHOULD* be something, but there is not, ...
            return false;
         }
         bool rc = item.IsPlanet();
         return rc;
      }

      public bool IsAsteroid()
      {
         if (ContentId < 0)
         {
            return false;
         }
         ShipItem item = Work.Ships.GetId(ContentId);
         if (item == null)
         { // If ContentId says there *SHOULD* be something, but there is not, ...
            return false;
         }
         bool rc = item.IsAsteroid();
         return rc;
      }

      public bool IsBlackHole()
      {
         if (ContentId < 0)
         {
            return false;
         }
         ShipItem item = Work.Ships.GetId(ContentId);
         if (item == null)
         { // If ContentId says there *SHOULD* be something, but there is not, ...
            return false;
         }
         bool rc = item.IsBlackHole();
         return rc;
      }

      public bool IsEntWreck()
      {
         if (ContentId < 0)
         {
            return false;
         }
         ShipItem item = Work.Ships.GetId(ContentId);
         if (item == null)
         { // If ContentId says there *SHOULD* be something, but there is not, ...
            return false;
         }
         // Tests only the ENTWRECK type itself, while IsWreck leaves the decision to
         // ShipItem.IsWreck.
         bool rc = (item.TypeValue == ContentType.ENTWRECK);
         return rc;
      }

      public bool IsWreck()
      {
         if (ContentId < 0)
         {
            return false;
         }
         ShipItem item = Work.Ships.GetId(ContentId);
         if (item == null)
         { // If ContentId says there *SHOULD* be something, but there is not, ...
            return false;
         }
         bool rc = item.IsWreck();
         return rc;
      }

      public ContentType GetPlanetType()
      {
         ContentType pt = GetContentType();
         bool isPt = ShipItem.IsPlanetType(pt);
         // Any type that IsPlanetType rejects, including the empty case, comes back as EMPTY.
         return ((isPt) ? pt : ContentType.EMPTY);
      }

      public ContentType GetContentType()
      {
         if (ContentId < 0)
         {
            return ContentType.EMPTY;
         }
         ShipItem item = Work.Ships.GetId(ContentId);
         if (item == null)
         { // If ContentId says there *SHOULD* be something, but there is not, ...
            return ContentType.EMPTY;
         }
         return item.TypeValue;
      }

      public bool HasWreck()
      {
         ContentType type = GetContentType();
         // Checks its own list of six wreck types and does not call ShipItem.IsWreck, so a new
         // wreck type must be added here separately.
         bool rc = (type == ContentType.CMDWRECK || type == ContentType.ENTWRECK || type == ContentType.FRGWRECK
           || type == ContentType.WRECK || type == ContentType.ADWRECK || type == ContentType.PULSEWRECK);
         return rc;
      }

      public bool InVisualRange(Sector loc, bool aIsNebula)
      {
         // Outside a nebula, SR Sensors SUPERB or better see all; else only within two rows and cols
         EquipmentItem sr = Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.SR_SENSORS);
         if (!aIsNebula && sr != null && sr.EquipLevelValue >= EquipmentItem.EquipLevelType.SUPERB)
         {
            return true;
         }

         // Example: this cell at row 5 col 5 and loc at row 3 col 7 give drow 2 and dcol 2, which
         // is visible. Row 2 would give drow 3, which is not. Inside a nebula, and whenever there
         // are no SR sensors, only this distance test applies.
         int drow = Math.Abs(Row - loc.Row);
         int dcol = Math.Abs(Col - loc.Col);
         bool rc = ((drow <= 2) && (dcol <= 2));
         return rc;
      }

      public bool IsSupplyShip()
      {
         ContentType type = GetContentType();
         bool rc = ( type == ContentType.KSUPPLY);
         return rc;
      }

      public bool IsScoutShip()
      {
         ContentType type = GetContentType();
         bool rc = (type == ContentType.FEDSCOUT);
         return rc;
      }

      /// <summary>
      /// One static logger is shared by all Sector instances.
      /// </summary>
      private static Logger logger = LogManager.GetCurrentClassLogger();
   }

}
