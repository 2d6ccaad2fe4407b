/*
 * Converts between sector positions and a course (radians) plus a distance (in quadrant widths),
 * and scans straight paths for obstacles. Positions map to galaxy-wide coordinates of sector
 * centres. BlockedByObject walks a course in small steps through CalcDestLocFromAngleDist, and the
 * other public methods use that scan to pick a firing target, shorten a move or reject it.
 * Failures give false or null with a reason in errmsg.
 */
namespace DorvaLix
{
    using System;
    using System.Linq;

    public static class Course
    {
        /// <summary>
        /// Picks the sector a shot ends in. With gs, which is assumed to be in curQuad, it is the
        /// first obstacle on the line, otherwise gs itself. With only a course, it is the first
        /// obstacle, otherwise the last sector before the line leaves the quadrant. A scan of 1.5
        /// quadrant widths is longer than a quadrant's diagonal (about 1.41), so an unblocked
        /// course always reaches the quadrant edge. gs wins over aCourse when both are given.
        /// </summary>
        public static Sector AdjustTargetForBlock(Quadrant curQuad, Sector curSec, Sector gs, double? aCourse, out string errmsg)
        {
            double destCourse, destDistance;
            Sector newTargetSector, lastGoodSector, badSec;
            if (gs != null)
            {
                if (!CalcAngleDistFromDestLoc(curQuad, curSec, curQuad, gs, out destCourse, out destDistance, out errmsg))
                {
                    if (errmsg == null)
                    {
                        errmsg = "Cannot calculate angle";
                    }
                    return null;
                }

                if (BlockedByObject(curQuad, curSec, destCourse, 1.5, out lastGoodSector, out badSec, out errmsg))
                {
                    newTargetSector = badSec;
                }
                else
                {
                    newTargetSector = gs;
                }
            }
            else if (aCourse != null)
            {
                // At the galaxy edge the scan reports a block with badSec set to the last
                // reachable sector, and that sector becomes the target.
                if (BlockedByObject(curQuad, curSec, (double)aCourse, 1.5, out lastGoodSector, out badSec, out errmsg))
                {
                    newTargetSector = badSec;
                }
                else
                {
                    newTargetSector = lastGoodSector;
                }
            }
            else
            {
                errmsg = "Nowhere to fire";
                return null;
            }

            errmsg = null;
            return newTargetSector;
        }

        /// <summary>
        /// Returns true when the move can go ahead, and may rewrite dQuad/dSec to the last free
        /// sector before an obstacle. Impulse moves may not end outside curQuad. Example: an
        /// impulse move three sectors right, with a star two sectors right, returns true with dSec
        /// set to the sector beside the ship.
        /// </summary>
        public static bool CheckCourseBlocked(Quadrant curQuad, Sector curSec, 
            ref Quadrant dQuad, ref Sector dSec, bool aIsImpulse, out string errmsg)
        {
            if ((dQuad.Row != curQuad.Row || dQuad.Col != curQuad.Col) && aIsImpulse)
            {
                errmsg = "You'll need the warp engines to move between quadrants";
                return false;
            }

            double destCourse, destDistance;
            Sector lastGoodSec, badSec;
            if (!CalcAngleDistFromDestLoc(curQuad, curSec, dQuad, dSec, out destCourse, out destDistance, out errmsg))
            {
                return false;
            }

            if (BlockedByObject(curQuad, curSec, destCourse, destDistance, out lastGoodSec, out badSec, out errmsg))
            {
                dQuad = curQuad;
                dSec = lastGoodSec;
                return true;
            }
            else if (badSec != null && aIsImpulse)
            {
                errmsg = "You'll need the warp engines to move between quadrants";
                return false;
            }

            errmsg = null;
            return true;
        }

        /// <summary>
        /// Steps along the course in 0.05 quadrant widths, up to destDistance and at most
        /// Galaxy.RowCount widths. True means the path is stopped: badSec is the first occupied
        /// sector other than the ship's own, or, off the galaxy, the last good sector. False means
        /// the path is clear: badSec is the first sector outside curQuad, or null if destDistance
        /// was reached inside it. lastGoodSec is the last free in-quadrant sector, starting at
        /// curSec.
        /// </summary>
        public static bool BlockedByObject(Quadrant curQuad, Sector curSec, double destCourse
                                            , double destDistance, out Sector lastGoodSec, out Sector badSec, out string errmsg)
        {
            int RowCount = Galaxy.RowCount;
            lastGoodSec = curSec;
            badSec = null;
            errmsg = null;
            // Example: with 10 columns per quadrant a step is half a sector, so a horizontal scan
            // samples every sector at least once.
            for (double d = 0; d < RowCount && d <= destDistance; d += 0.05)
            {
                Quadrant dQuad;
                Sector dSec;
                if (CalcDestLocFromAngleDist(curQuad, curSec, destCourse, d, out dQuad, out dSec, out errmsg))
                {
                    if (dQuad.Row != curQuad.Row || dQuad.Col != curQuad.Col)
                    {
                        badSec = dSec;
                        return false;
                    }
                    else if (dSec.IsStarbase() || dSec.IsPlanet()
                               || dSec.IsAsteroid() || dSec.IsStar()
                               || dSec.IsBlackHole() || dSec.IsShip())
                    {
                        // The ship never counts as blocking itself; any other sector, the
                        // adjacent one included, blocks.
                        if (dSec.Row != curSec.Row || dSec.Col != curSec.Col)
                        {
                            errmsg = "Blocked by " + ShipItem.TypeToName(dSec.GetContentType()) + " at " + dSec.ToShortString();
                            badSec = dSec;
                            return true;
                        }
                    }

                    lastGoodSec = dSec;
                }
                else
                {
                    badSec = lastGoodSec;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Example: Math.PI / 2 gives "90.0".
        /// </summary>
        public static string GetDegreeAngleString(double aRad)
        {
            return Utility.ConvertRadiansToDegrees(aRad).ToString("0.0");
        }

        /// <summary>
        /// With aGiveWarning, any obstacle rejects the move with its "Blocked by" message. Without
        /// it, CheckCourseBlocked instead pulls the destination back to the last free sector.
        /// Either way the impulse rule on leaving the quadrant is applied.
        /// </summary>
        public static bool SetDestFromCourse(Quadrant curQuad, Sector curSec, double aDestCourse, double aDestDistance, bool aIsImpulse, bool aGiveWarning, 
                                             out Quadrant dQuad, out Sector dSec, out string errmsg)
        {
            dQuad = null;
            dSec = null;
            errmsg = null;
            if (!CalcDestLocFromAngleDist(curQuad, curSec, aDestCourse, aDestDistance, out dQuad, out dSec, out errmsg))
            {
                return false;
            }

            Sector lastGoodSec, badSec;
            if (aGiveWarning)
            {
                if (BlockedByObject(curQuad, curSec, aDestCourse, aDestDistance, out lastGoodSec, out badSec, out errmsg))
                {
                    return false;
                }
            }

            if (!CheckCourseBlocked(curQuad, curSec, ref dQuad, ref dSec, aIsImpulse, out errmsg))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Course 0 points along increasing columns and PI/2 along increasing rows, and the
        /// distance comes out in quadrant widths. Example: with 10 columns, going from column 1 to
        /// column 6 of one row gives course 0 and distance 0.5.
        /// </summary>
        public static bool CalcAngleDistFromDestLoc(Quadrant curQuad, Sector curSec, Quadrant dQuad, Sector dSec
            , out double destCourse, out double destDistance, out string errmsg)
        {
            destCourse = 0;
            destDistance = 0;

            double curX, curY;
            if (!GetGalSecCoord(curQuad, curSec, out curX, out curY))
            {
                errmsg = "No from coordinate";
                return false;
            }

            double dX, dY;
            if (!GetGalSecCoord(dQuad, dSec, out dX, out dY))
            {
                errmsg = "No to coordinate";
                return false;
            }

            destCourse = Math.Atan2(dY - curY, dX - curX);
            destDistance = Utility.DistanceBetweenPoints(curX, curY, dX, dY);
            destDistance = destDistance / Quadrant.ColCount;
            errmsg = null;
            return true;
        }

        /// <summary>
        /// Example: with 10 columns per quadrant, quadrant column 2 and sector column 3 give x =
        /// 23.5, the centre of that sector.
        /// </summary>
        public static bool GetGalSecCoord(Quadrant aQuad, Sector aSec, out double aXCoord, out double aYCoord)
        {
            int colCount = Quadrant.ColCount;
            int rowCount = Quadrant.RowCount;
            if (aQuad == null || aSec == null)
            {
                aXCoord = 0;
                aYCoord = 0;
                return false;
            }

            aXCoord = colCount * aQuad.Col + aSec.Col + 0.5;
            aYCoord = rowCount * aQuad.Row + aSec.Row + 0.5;
            return true;
        }

        /// <summary>
        /// Adds the scaled offset to the current sector centre, then splits the point into a
        /// quadrant (by division) and a sector (by remainder). Example: with 10 columns, x 23.5 at
        /// course 0 and distance 0.5 gives 28.5, which is quadrant column 2, sector column 8.
        /// </summary>
        public static bool CalcDestLocFromAngleDist(Quadrant curQuad, Sector curSec, double destCourse, double destDistance
            , out Quadrant dQuad, out Sector dSec, out string errmsg)
        {
            dQuad = null;
            dSec = null;
            int colCount = Galaxy.ColCount;
            int rowCount = Galaxy.RowCount;
            int colSpacing = Quadrant.ColCount;
            int rowSpacing = Quadrant.RowCount;

            double destX = Math.Cos(destCourse) * destDistance * colSpacing;
            double destY = Math.Sin(destCourse) * destDistance * rowSpacing;

            double currX = colSpacing * curQuad.Col + curSec.Col + 0.5;
            double currY = rowSpacing * curQuad.Row + curSec.Row + 0.5;

            destX = currX + destX;
            destY = currY + destY;
            // Bounds are checked first, so the coordinates are non-negative and the int casts
            // below act as floor.
            if (destX < 0 || destX >= colSpacing * colCount || destY < 0 || destY >= rowSpacing * rowCount)
            {
                errmsg = "You would hit the negative energy barrier at edge of galaxy";
                return false;
            }

            dQuad = Utility.Work.GalaxyMap.GetQuadrant((int)(destY / rowSpacing), (int)(destX / colSpacing));
            if (dQuad == null)
            {
                errmsg = "No destination quadrant";
                return false;
            }

            dSec = dQuad.GetSector((int)(destY % rowSpacing), (int)(destX % colSpacing));
            if(dSec == null)
            {
                errmsg = "No destination sector";
                return false;
            }
            errmsg = null;
            return dSec != null;
        }
    }
}
