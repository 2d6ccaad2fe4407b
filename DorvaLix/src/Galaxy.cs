/*
 * Holds the grid of quadrants that forms the game map. It fills the grid with random content,
 * reveals quadrants around the Enterprise on a long-range scan, and saves or loads the grid as
 * XML. The grid size comes from the static RowCount and ColCount, which SetGalaxySize sets from
 * the year and which every instance shares. SetupQuadRandom indexes the grid, so
 * CreateEmptyQuadrants must first build it at the current size. Starbases and the Enterprise are
 * created in the ship list under Utility.Work and placed in quadrants by id, and lookups scan the
 * grid row by row and return the first match.
 */
using CommonLib;
using NLog;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using static WpfGameLib.IdLibrary;

namespace DorvaLix
{
    [Serializable]
    public class Galaxy
    {
        /// <summary>
        /// Static, so SetGalaxySize changes the size for every Galaxy and for IsOutsideGalaxy.
        /// XmlSerializer writes no static field, so a saved file does not record the size, and
        /// loading it relies on the current values.
        /// </summary>
        public static int RowCount = 10;
        public static int ColCount = 10;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Stored by Init. Set and the copy constructor do not copy it, so a copy-constructed
        /// galaxy has no callback until Init is called.
        /// </summary>
        [XmlIgnore]
        private Action<object> mHandleWaitState;

        // RowCount rows by ColCount columns (8x8 up to 10x10, see SetGalaxySize)
        public List<List<Quadrant>> Quadrants; // format [row][column]

        /// <summary>
        /// Starts with an empty grid, not a null one.
        /// </summary>
        public Galaxy() { Reset(); }

        public Galaxy(Galaxy aFrom)
        {
            // Set resets and rebuilds the grid, so Quadrants needs no value before this call.
            Set(aFrom);
        }

        public void Init(Action<object> aHandleWaitState)
        {
            mHandleWaitState = aHandleWaitState;
        }

        public void Reset()
        {
            Quadrants = new List<List<Quadrant>>();
        }

        /// <summary>
        /// Rows are appended to Quadrants itself. The grid has exactly RowCount rows of ColCount
        /// cells only when Reset ran just before; a second call without Reset adds more rows.
        /// </summary>
        public void CreateEmptyQuadrants()
        {
            List<List<Quadrant>> lQuadrants = new List<List<Quadrant>>();

            for (int r = 0; r < RowCount; r++)
            {
                List<Quadrant> lNewList = new List<Quadrant>();
                for (int c = 0; c < ColCount; c++)
                {
                    // Each quadrant stores its own row and column, which GetQuadrant searches on.
                    lNewList.Add(new Quadrant(r, c, false));
                }

                Quadrants.Add(lNewList);
            }
        }
        public void Set(Galaxy aFrom)
        {
            // aFrom is read before the reset, so a null aFrom throws with this galaxy unchanged.
            List<List<Quadrant>> lFromQuadrants = aFrom.Quadrants;
            // Capturing the source list before Reset also lets Set(this) copy from the old grid
            // rather than from the new empty one.
            Reset();
            CreateEmptyQuadrants();

            // Sizes come from the current static counts, not from the source. A source grid
            // smaller than RowCount by ColCount throws partway through and leaves this grid partly
            // copied.
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColCount; c++)
                {
                    // Each cell is a new Quadrant built from the source cell, so the two galaxies
                    // do not share Quadrant objects.
                    Quadrants[r][c] = new Quadrant(lFromQuadrants[r][c]);
                }
            }
        }

        /// <summary>
        /// Builds text such as "Quadrant 3,4 *** Sector 2,7" from the Enterprise's position. When
        /// the sector lookup fails it returns only "Sector Unknown", without the quadrant part.
        /// </summary>
        public string GetQuadrantName()
        {
            Quadrant lQu = GetEnterpriseLocation();
            if (lQu == null)
            {
                return "Quadrant Unknown";
            }

            string lQuadNameStr = "Quadrant " + lQu?.Row + "," + lQu?.Col;

            Sector lSc = lQu.GetEnterpriseLocation();
            if (lSc == null)
            {
                return "Sector Unknown";
            }

            string lSectorNameStr = "Sector " + lSc?.Row + "," + lSc?.Col;

            return lQuadNameStr + " *** " + lSectorNameStr;
        }

        /// <summary>
        /// Works in passes over the built grid: stars and asteroids in every non-event quadrant,
        /// then Klingons, then starbases, and last the Enterprise. Event quadrants are not set up
        /// here.
        /// </summary>
        public void SetupQuadRandom(int aNumKlingons, int aNumStarbases, int aNumPlanets, int aYear)
        {
            int lKlCountInGalaxy = aNumKlingons;
            int lStarbaseCountInGalaxy = aNumStarbases;
            // Fill each quadrant with random content
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColCount; c++)
                {
                    if (!Utility.Work.Events.IsEventQuadrant(r, c))
                    {
                        Quadrant lQu = Quadrants[r][c];

                        // 0 to 7 stars.
                        int lStarsQuad = Utility.rnd.Next(8);
                        // Random.Next(n) returns 0..n-1. With 3 stars in year 2 the bound is 6,
                        // giving 0..5 asteroids. A bound of 0 or less is forced to 0 because Next
                        // throws on a negative argument.
                        int lAsteroidsQuad = 7 - lStarsQuad + aYear;
                        if (lAsteroidsQuad > 0)
                        {
                            lAsteroidsQuad = Utility.rnd.Next(lAsteroidsQuad);
                        }
                        else
                        {
                            lAsteroidsQuad = 0;
                        }
                        int lKlingonsQuad = 0;
                        // Every quadrant starts with no Klingons and all three flags false; the
                        // Klingon pass below adds them.
                        lQu.SetupQuadrant(r, c, lStarsQuad, lAsteroidsQuad, lKlingonsQuad, false, false, false, aYear);
                    }
                }
            }

            // move enough Klingons to quadrant to fill the galaxy
            while (lKlCountInGalaxy > 0)
            {
                GetRandomNonEventQuadrant(out int lR, out int lC );
                Quadrant lQu = Quadrants[lR][lC];
                // Only a quadrant still without Klingons gets a roll, so each receives at most one
                // batch. A roll of 0 leaves it empty and able to be drawn again, and the loop runs
                // until the whole count is placed.
                if (lQu.GetKlingonCount() <= 0)
                {
                    int lNumKlQuad = RollKlingonsInQuad(ref lKlCountInGalaxy);
                    lQu.PlaceKlingons(null, lNumKlQuad, aYear);
                }
            }

            // Move enough starbases to the quadrants to fill the galaxy
            while (lStarbaseCountInGalaxy > 0)
            {
                GetRandomNonEventQuadrant(out int lR, out int lC );
                Quadrant lQu = Quadrants[lR][lC];
                // A starbase needs a quadrant with none of its own, no starbase in any of the up
                // to eight neighbours, and no black hole or nebula. The loop keeps drawing until
                // every starbase is placed.
                if (lQu.GetStarbaseCount() < 1 && NoAdjacentStarbases(lR, lC) && !(lQu.IsBlackHole()|lQu.IsNebula))
                {
                    // Each starbase is a new ship in the shared list, and only its id goes into
                    // the quadrant.
                    ShipItem lSh = Utility.Work.Ships.AddNewShip("Starbase", 1000, 1000, new PersonnelList(), new EquipmentList(), ShipItem.ContentType.FBASE);
                    
                    lQu.PlaceItemRandom(lSh.IdValue, false);
                    lStarbaseCountInGalaxy--;
                }
            }

            // Put Enterprise in a random quadrant
            GetRandomNonEventQuadrant(out int lEntRow, out int lEntCol );
            Quadrant lEntQu = Quadrants[lEntRow][lEntCol];
            // Power grows with the year. In year 2 the base is 5500, so the values passed are
            // (int)(5500 * 0.9) = 4950 and 5500.
            int lShipBasePower = 4500 + aYear * 500;
            ShipItem lEnterprise = Utility.Work.Ships.AddNewShip(Utility.ENTERPRISE_NAME, (int)(lShipBasePower * 0.9), lShipBasePower, PersonnelList.GenerateEnterpriseComplement(), EquipmentList.GenerateEnterpriseComplement(), ShipItem.ContentType.ENTERPRISE);
            Utility.Work.mEnterpriseId = lEnterprise.IdValue;
            lEntQu.PlaceItemRandom(lEnterprise.IdValue, false);
            lEntQu.IsExplored = true;
        }

        /// <summary>
        /// Draws up to 99 random cells, using the actual list sizes, and returns the first that is
        /// not an event quadrant. If every draw hits an event quadrant, it falls back to 0,0
        /// without checking that cell.
        /// </summary>
        private void GetRandomNonEventQuadrant(out int aRow, out int aCol)
        {
            for (int i = 0; i < 99; i++)
            {
                aRow = Utility.rnd.Next(Quadrants.Count);
                aCol = Utility.rnd.Next(Quadrants[0].Count);
                if (!Utility.Work.Events.IsEventQuadrant(aRow, aCol))
                {
                    return;
                }
            }
            aRow = 0;
            aCol = 0;
        }

        /// <summary>
        /// Places numPl minus aMissionPlanets colonies, then aMissionPlanets mission planets. Each
        /// goes in a random quadrant with no starbase and no planet or black hole in its 3 by 3
        /// neighbourhood; event quadrants are not excluded. A negative colony count skips the first
        /// loop.
        /// </summary>
        private void SetupPlanets(int numPl, int aMissionPlanets)
        {
            int lRow, lCol;

            int numColonies = numPl - aMissionPlanets;
            int numMissionPlanet = aMissionPlanets;
            while (numColonies > 0)
            {
                lRow = Utility.rnd.Next(Quadrants.Count);
                lCol = Utility.rnd.Next(Quadrants[0].Count);
                Quadrant lQu = Quadrants[lRow][lCol];
                if (lQu.GetStarbaseCount() < 1 && NoAdjacentPlanets(lRow, lCol))
                {
                    ShipItem.ContentType lContentType = ShipItem.ContentType.COLONY1;
                    ShipItem lSh = Utility.Work.Ships.AddNewShip("Colony", 2000, 2000, new PersonnelList(), new EquipmentList(), lContentType);
                    lQu.PlaceItemRandom(lSh.IdValue, false);
                    numColonies--;
                }
            }
            while (numMissionPlanet > 0)
            {
                lRow = Utility.rnd.Next(Quadrants.Count);
                lCol = Utility.rnd.Next(Quadrants[0].Count);
                Quadrant lQu = Quadrants[lRow][lCol];
                if (lQu.GetStarbaseCount() < 1 && NoAdjacentPlanets(lRow, lCol))
                {
                    ShipItem.ContentType lContentType = ShipItem.ContentType.PLANET1;
                    ShipItem lSh = Utility.Work.Ships.AddNewShip("Colony", 2000, 2000, new PersonnelList(), new EquipmentList(), lContentType);
                    lQu.PlaceItemRandom(lSh.IdValue, false);
                    numMissionPlanet--;
                }
            }

        }
        /// <summary>
        /// Maps years 1 to 5 onto sizes from 8 by 8 up to 10 by 10, growing one dimension per year;
        /// any other year, including 0, gives 8 by 8. Only the static counts change, so the grid
        /// must be rebuilt with Reset and CreateEmptyQuadrants to match.
        /// </summary>
        public void SetGalaxySize(int aYear)
        {
            switch (aYear)
            {
                case 5:
                    RowCount = 10;
                    ColCount = 10;
                    break;
                case 4:
                    RowCount = 9;
                    ColCount = 10;
                    break;
                case 3:
                    RowCount = 9;
                    ColCount = 9;
                    break;
                case 2:
                    RowCount = 8;
                    ColCount = 9;
                    break;
                case 1:
                default:
                    RowCount = 8;
                    ColCount = 8;
                    break;
            }
        }

        /// <summary>
        /// Collects matching ships from every cell in order, so the list is sorted by row and then
        /// by column.
        /// </summary>
        public List<LocShipItem> GetShipsOfType(ShipItem.ContentType aContentType)
        {
            List<LocShipItem> lList = new List<LocShipItem>();

            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColCount; c++)
                {
                    List<LocShipItem> lShipList = Quadrants[r][c].GetShipsOfType(aContentType);
                    if (lShipList.Count > 0)
                    {
                        lList.AddRange(lShipList);
                    }
                }
            }
            return lList;
        }

        /// <summary>
        /// Checks the 3 by 3 block centred on the cell, including the cell itself, and skips
        /// positions off the grid. At corner 0,0 only four cells are checked.
        /// </summary>
        private bool NoAdjacentStarbases(int aR, int aC)
        {
            for (int r = aR - 1; r <= aR + 1; r++)
            {
                for (int c = aC - 1; c <= aC + 1; c++)
                {
                    if ((r >= 0) && (r < RowCount)
                            && (c >= 0) && (c < ColCount))
                    {
                        if (Quadrants[r][c].GetStarbaseCount() > 0)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same neighbourhood as NoAdjacentStarbases, but a cell blocks when its planet
        /// count plus its black hole count is above 0.
        /// </summary>
        private bool NoAdjacentPlanets(int aR, int aC)
        {
            // Black holes count as planets here

            for (int r = aR - 1; r <= aR + 1; r++)
            {
                for (int c = aC - 1; c <= aC + 1; c++)
                {
                    if ((r >= 0) && (r < RowCount)
                            && (c >= 0) && (c < ColCount))
                    {
                        if ((Quadrants[r][c].GetPlanetCount()
                                        + Quadrants[r][c].GetBlackHoleCount()) > 0)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Next(6) gives 0 to 5; after subtracting 2 and clamping at 0, half the rolls give 0, and
        /// 1, 2 and 3 each come up one time in six. The result is capped at the remaining count,
        /// which is then reduced by it. With 2 left and a roll of 3, it returns 2 and the count
        /// becomes 0.
        /// </summary>
        private int RollKlingonsInQuad(ref int numKl)
        {
            int lKlingonsQuad = Utility.rnd.Next(6);
            lKlingonsQuad -= 2;
            if (lKlingonsQuad < 0)
            {
                lKlingonsQuad = 0;
            }

            if (lKlingonsQuad > numKl)
            {
                lKlingonsQuad = numKl;
            }

            numKl = numKl - lKlingonsQuad;
            return lKlingonsQuad;
        }

        /// <summary>
        /// Builds a fixed layout: stars 2 + r/2 and Klingons 2 + c/2 with integer division, one
        /// asteroid and year 3. At row 5, column 9 that gives 4 stars and 6 Klingons.
        /// </summary>
        private void SetupQuadFixed()
        {
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColCount; c++)
                {
                    Quadrant lQu = Quadrants[r][c];
                    int lStarsQuad = 2 + r / 2;
                    int lKlingonsQuad = 2 + c / 2;
                    int lAsteroidsQuad = 1;
                    lQu.SetupQuadrant(r, c, lStarsQuad, lAsteroidsQuad, lKlingonsQuad, false, true, false, 3);
                }
            }
        }

        /// <summary>
        /// Uses the static counts, so the result follows the last SetGalaxySize call rather than
        /// any instance's list sizes.
        /// </summary>
        public static bool IsOutsideGalaxy(int r, int c)
        {
            return (c < 0 || c >= ColCount || r < 0 || r >= RowCount);
        }

        /// <summary>
        /// Marks quadrants within two rows and columns of the Enterprise as explored, clipped at
        /// the grid edges and gated by sensor levels. It only ever sets IsExplored to true, and
        /// does nothing when the Enterprise's quadrant, its ship or either sensor is missing.
        /// </summary>
        public void DoLrScan()
        {
            Quadrant lEnterQu = GetEnterpriseLocation();
            if (lEnterQu == null || Utility.Work.Ships.GetEnterprise() == null)
            {
                return;
            }

            EquipmentItem lEqLrScan = Utility.Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.LR_SENSORS);
            EquipmentItem lEqSrScan = Utility.Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.SR_SENSORS);
            if (lEqLrScan == null || lEqSrScan == null)
            {
                return;
            }

            for (int dR = -2; dR <= 2; dR++)
            {
                int lR = lEnterQu.Row + dR;
                if ((lR >= 0) && (lR < RowCount))
                {
                    for (int dC = -2; dC <= 2; dC++)
                    {
                        int lC = lEnterQu.Col + dC;
                        if ((lC >= 0) && (lC < ColCount))
                        {
                            // The outer-ring test must come first, because an offset such as (2,1)
                            // also passes the inner-ring test when one coordinate is 1.
                            if (IsOuterRing(dR, dC))
                            {
                                // Outer-ring corners are never revealed, and no outer-ring cell is
                                // revealed below long-range level SUPERB. At level SUPERB only the
                                // straight-line cells (2,0), (0,2), (-2,0) and (0,-2) are
                                // revealed; level LEGENDARY adds the rest.
                                if (dR == -2 && dC == -2 || dR == -2 && dC == 2
                                        || dR == 2 && dC == -2 || dR == 2 && dC == 2
                                        || lEqLrScan.EquipLevelValue < EquipmentItem.EquipLevelType.SUPERB)
                                {
                                    continue;
                                }
                                if (dR == 0 || dC == 0 || lEqLrScan.EquipLevelValue >= EquipmentItem.EquipLevelType.LEGENDARY)
                                {
                                    Quadrants[lR][lC].IsExplored = true;
                                }
                            }
                            else if (IsInnerRing(dR, dC))
                            {
                                // Inner ring: edge neighbours need long-range level ORDINARY, and
                                // diagonal neighbours need level VETERAN.
                                if (lEqLrScan.EquipLevelValue < EquipmentItem.EquipLevelType.ORDINARY)
                                {
                                    continue;
                                }
                                else if (((dR == -1 && dC == -1) || (dR == -1 && dC == 1)
                                        || (dR == 1 && dC == -1) || (dR == 1 && dC == 1)) && lEqLrScan.EquipLevelValue < EquipmentItem.EquipLevelType.VETERAN)
                                {
                                    continue;
                                }
                                else
                                {
                                    Quadrants[lR][lC].IsExplored = true;
                                }
                            }
                            else
                            {
                                // The Enterprise's own quadrant is revealed when either sensor is
                                // at level ORDINARY or more.
                                if ((lEqSrScan == null || lEqSrScan.EquipLevelValue < EquipmentItem.EquipLevelType.ORDINARY)
                                        && (lEqLrScan == null || lEqLrScan.EquipLevelValue < EquipmentItem.EquipLevelType.ORDINARY))
                                {
                                    continue;
                                }
                                else
                                {
                                    Quadrants[lR][lC].IsExplored = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes offsets from the Enterprise, not grid positions, and is true when either offset is
        /// plus or minus 2.
        /// </summary>
        private bool IsOuterRing(int r, int c)
        {
            return (r == -2 || c == -2 || r == 2 || c == 2);
        }

        /// <summary>
        /// Meaningful only after IsOuterRing is false; it is then true for the eight cells around
        /// the centre.
        /// </summary>
        private bool IsInnerRing(int r, int c)
        {
            return (r == -1 || c == -1 || r == 1 || c == 1);
        }

        /// <summary>
        /// XmlSerializer writes the public Quadrants field; static fields and the private callback
        /// are not written. Any failure is logged and rethrown wrapped in a new Exception.
        /// </summary>
        public String ToXML()
        {
            try
            {
                XmlSerializer lSerializer;
                lSerializer = new XmlSerializer(typeof(Galaxy));

                using (var sw = new Utf8StringWriter())
                {
                    lSerializer.Serialize(sw, this);
                    return sw.ToString();
                }
            }
            catch (Exception e)
            {
                logger.Error("ToXML: Exception '" + e + "'");
                throw new Exception("ToXML", e);
            }
        }

        /// <summary>
        /// Returns a new Galaxy and leaves this one unchanged. Null or empty text gives null, and a
        /// parse failure is logged and rethrown wrapped.
        /// </summary>
        public Galaxy FromXML(String xml)
        {
            Galaxy lGalaxy = null;

            if (xml != null && xml.Length > 0)
            {
                try
                {
                    XmlSerializer lSerializer;
                    lSerializer = new XmlSerializer(typeof(Galaxy));

                    System.IO.StringReader lReader = new System.IO.StringReader(xml);
                    lGalaxy = (Galaxy)lSerializer.Deserialize(lReader);
                }
                catch (Exception e)
                {
                    logger.Error("FromXML: Got exception '" + e + "'");
                    throw new Exception("FromXML", e);
                }
            }

            return lGalaxy;
        }

        /** Save the state of this object to a file given by fileName.
         * @param fileName File name to use for read/write.
         * @return True if save was successful.
         * @return False if save failed; the error has been logged.
         */
        public Boolean WriteFile(String fileName)
        {
            try
            {
                using (System.IO.StreamWriter lSaveFile = new System.IO.StreamWriter(fileName))
                {
                    lSaveFile.Write(ToXML());
                }
            }
            catch (Exception e)
            {
                // Errors thrown by ToXML also land here, so WriteFile does not throw for them.
                logger.Info("WriteFile: Got exception '" + e + "'");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces this grid with the one in the file through Set, and returns false after logging
        /// at Info level on any failure.
        /// </summary>
        public Boolean ReadFile(String fileName)
        {
            try
            {
                System.IO.StreamReader lFile = new System.IO.StreamReader(fileName);
                String text = lFile.ReadToEnd();
                lFile.Close();

                // FromXML returns null for empty text, and Set then throws before changing
                // anything, so an empty file also returns false. A parse failure leaves the current
                // quadrants untouched, but a failure later inside Set leaves them reset or partly
                // copied.
                Galaxy lNewGalaxy = FromXML(text);
                Set(lNewGalaxy);
            }
            catch (Exception e)
            {
                logger.Info("ReadFile: Got exception '" + e + "'");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the first quadrant, scanning row by row, whose own lookup finds the Enterprise,
        /// or null if none does.
        /// </summary>
        public Quadrant GetEnterpriseLocation()
        {
            foreach (List<Quadrant> lQuadRowList in Quadrants)
            {
                foreach (Quadrant lQu in lQuadRowList)
                {
                    if (lQu.GetEnterpriseLocation() != null)
                    {
                        return lQu;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on each quadrant's stored Row and Col rather than indexing, so a position off
        /// the grid gives null instead of throwing.
        /// </summary>
        public Quadrant GetQuadrant(int aRow, int aCol)
        {
            foreach (List<Quadrant> lQuadRowList in Quadrants)
            {
                foreach (Quadrant lQu in lQuadRowList)
                {
                    if (lQu.Row == aRow && lQu.Col == aCol)
                    {
                        return lQu;
                    }
                }
            }
            return null;
        }

        public Sector GetEnterpriseSector()
        {
            return GetEnterpriseSector(out _);
        }

        /// <summary>
        /// Returns the Enterprise's sector and, through aQu, its quadrant; both are null when no
        /// quadrant holds it.
        /// </summary>
        public Sector GetEnterpriseSector(out Quadrant aQu)
        {
            foreach (List<Quadrant> lQuadRowList in Quadrants)
            {
                foreach (Quadrant lQu in lQuadRowList)
                {
                    Sector lSc = lQu.GetEnterpriseLocation();
                    if (lSc != null)
                    {
                        aQu = lQu;
                        return lSc;
                    }
                }
            }
            aQu = null;
            return null;
        }

        /// <summary>
        /// Sums every quadrant in the lists, event quadrants included.
        /// </summary>
        public int GetKlingonCount()
        {
            int lCount = 0;
            foreach (List<Quadrant> lQuadRowList in Quadrants)
            {
                foreach (Quadrant lQu in lQuadRowList)
                {
                    lCount += lQu.GetKlingonCount();
                }
            }

            return lCount;
        }
    }
}
