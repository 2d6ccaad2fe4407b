/*
 * Draws a three-by-three long-range scan of the quadrants around the Enterprise on the canvas gc
 * and turns clicks on it into automatic course settings. Fill walks the nine neighbours of the
 * Enterprise's quadrant, and for each one FillEntry builds a 250 by 170 cell through CreateLrCell
 * and CreateCellGrid, naming it with BuildQuadRectName so that the quadrant's row and column can
 * be recovered later. The mouse handlers map a point back to a cell by hit-testing gc's rectangles
 * and parsing their names with ExtractRcFromName. A move only refreshes the tooltip, while a left
 * click plots a course to the middle of the chosen quadrant and hands it on through the callbacks
 * stored by Init, so Init must run before the first click.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WpfGameLib;
using NLog;
using System.Windows;
using System.Windows.Media.Animation;
using DorvaLix;
using System.Windows.Input;
using System.Text.RegularExpressions;
using CommonLib;

namespace ClassicTrek
{
    public partial class LrScanControl : UserControl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Background pictures for a cell: one for a position outside the galaxy, one for an
        /// ordinary quadrant and one for the quadrant holding the Enterprise.
        /// </summary>
        const string packPathO = "pack://application:,,,/images/lrout.png";
        const string packPathQ = "pack://application:,,,/images/lrquadrant.png";
        const string packPathCur = "pack://application:,,,/images/curlrquad.png";

        /// <summary>
        /// Cell names have the form prefix, column, underscore, row, underscore, then anything. An
        /// "n" in front of a number marks it as negative, which gives these four "outside"
        /// patterns. Each pattern has a 300 ms match timeout, and the Regex class throws
        /// RegexMatchTimeoutException when that is exceeded.
        /// </summary>
        private static Regex reQuad = new Regex(@"quad(?<col>\d+)_(?<row>\d+)_.*",
            RegexOptions.None, TimeSpan.FromMilliseconds(300));
        private static Regex reOutNN = new Regex(@"outsiden(?<col>\d+)_n(?<row>\d+)_.*",
            RegexOptions.None, TimeSpan.FromMilliseconds(300));
        private static Regex reOutPN = new Regex(@"outside(?<col>\d+)_n(?<row>\d+)_.*",
            RegexOptions.None, TimeSpan.FromMilliseconds(300));
        private static Regex reOutNP = new Regex(@"outsiden(?<col>\d+)_(?<row>\d+)_.*",
            RegexOptions.None, TimeSpan.FromMilliseconds(300));
        private static Regex reOutPP = new Regex(@"outside(?<col>\d+)_(?<row>\d+)_.*",
            RegexOptions.None, TimeSpan.FromMilliseconds(300));

        private Action<Object> mHandleWaitState;
        /// <summary>
        /// Static, so each call to Init on any instance replaces the value for every LrScanControl.
        /// </summary>
        private static Action<int> mPassTime;
        private static Action<String, Brush> mAddMessage;
        private SrScanControl mSrScan;
        /// <summary>
        /// Receives the computed course angle and distance on a left click; it is invoked without a
        /// null check, so Init must have set it first.
        /// </summary>
        private Action<char, ShipMoveControl.ControlArea, Quadrant, Sector, double?, double?, bool> mSelectRightSide;
        /// <summary>
        /// Called right after mSelectRightSide so the ship move panel is refreshed with the newly
        /// selected course.
        /// </summary>
        private Action mFillShipMove;
        public LrScanControl()
        {
            InitializeComponent();
            // Both handlers are attached to the canvas, but the positions they report are taken
            // relative to this control and converted to canvas coordinates later.
            gc.MouseLeftButtonUp += Gc_MouseLeftButtonUp;
            gc.MouseMove += Gc_MouseMove;
            mSrScan = null;
        }

        public void Init(Action<Object> aHandleWaitState, Action<int> aPassTime, Action<String, Brush> aAddMessage,
            Action<char, ShipMoveControl.ControlArea, Quadrant, Sector, double?, double?, bool> aSelectRightSide,
        Action aFillShipMove, SrScanControl aSrScan)
        {
            mHandleWaitState = aHandleWaitState;
            mSrScan = aSrScan;
            mPassTime = aPassTime;
            mAddMessage = aAddMessage;
            mSelectRightSide = aSelectRightSide;
            mFillShipMove = aFillShipMove;
        }

        private void Gc_MouseMove(object sender, MouseEventArgs e)
        {
            // The point is passed as an object to MouseMoveAction through
            // WglUtility.Arg1ExceptionLogging, together with the handler and action labels.
            WglUtility.Arg1ExceptionLogging(MouseMoveAction, e.GetPosition(this), "Gc_MouseMove", "Mouse Move");
        }

        private void MouseMoveAction(Object arg1)
        {
            Point? position = arg1 as Point?;
            // Null also covers an argument that is not a Point, because the "as Point?" cast
            // yields null for it.
            if ((position == null) || Utility.IgnoreEvents) {     // don't respond to mouse move until we're ready
                return;
            }
            String errmsg;
            // The returned quadrant is not used; the call is made for its side effect of setting
            // the tooltip on the rectangle under the mouse.
            Quadrant curQuad = GetCurrentQuadrantByMouseCoordinate(position.Value, out errmsg);
        }

        private void Gc_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(LeftButtonUpAction, e.GetPosition(this), "Gc_MouseLeftButtonUp", "Left Mouse Click");
        }

        private void LeftButtonUpAction(Object arg1)
        {
            Point? position = arg1 as Point?;
            if (position == null)
            {
                ResultBox.ShowError("LeftButtonUpAction: null argument");
                return;
            }

            if (Utility.IgnoreEvents)
                return;

            String errmsg;
            // A null result means either the point lies on no named cell (errmsg set) or the cell
            // lies outside the galaxy (errmsg null); the branch below tells the two apart.
            Quadrant thequad = GetCurrentQuadrantByMouseCoordinate(position.Value, out errmsg);
            // the course to sector 5,5 of the clicked quadrant is plotted
            Sector thesec = thequad?.GetSector(5, 5); 

            // The null-conditional on the previous line lets thesec be computed before this check
            // without failing on a null quadrant.
            if (thequad == null)
            {
                if (errmsg != null)
                    ResultBox.ShowError("LeftButtonUpAction: " + errmsg);
                else
                    ResultBox.ShowWarning("This location is outside the galaxy");
                return;
            }

                String reason;
                ShipItem ent = Utility.Work.Ships.GetEnterprise();
                // Automatic navigation needs a lock-on; the reason text from HasLockon is shown to
                // the player as given.
                if (!ent.HasLockon(out reason))
                {
                    ResultBox.ShowWarning("Automatic Navigation unavailable due to: " + reason);
                    return;
                }
            Quadrant entquad;
            Sector entsec = Utility.Work.GalaxyMap.GetEnterpriseSector(out entquad);

            double fangle, fdist;

            // The course runs from the Enterprise's current sector to sector (5,5) of the clicked
            // quadrant, producing an angle and a distance.
            if (!Course.CalcAngleDistFromDestLoc(entquad, entsec, thequad, thesec, out fangle, out fdist, out errmsg))
            {
                ResultBox.ShowError("Cannot calculate course to destination");
                return;
            }

            // The right side is switched with the computed angle and distance first, and only then
            // is the ship move view filled, so it shows the new course.
            mSelectRightSide('s', ShipMoveControl.ControlArea.ALL, null, null, fangle, fdist, false);
            mFillShipMove();
        }

        Quadrant GetCurrentQuadrantByMouseCoordinate(Point aPosition, out String errmsg)
        {
            // Gets the mouse point's cell and, as a side effect, sets that cell rectangle's
            // tooltip. The point arrives relative to this control, so it is shifted by gc's offset
            // to canvas coordinates. Children are scanned in order and the first rectangle that
            // contains the point and has a parsable name wins. Rectangles whose names do not parse
            // are skipped, and if none qualifies errmsg gives the position. For a hit outside the
            // galaxy the result is null with errmsg null.
            Image img = (gc.Parent as LrScanControl).Content as Image;
            int rr, cc;

            // convert mouse coordinates to gc coordinates
            Vector offset = VisualTreeHelper.GetOffset(gc);
            // Example: gc offset (10, 20) and a mouse point (260, 40) give canvas point (250, 20),
            // which falls in the second cell of the top row.
            Point gcpos = new Point(aPosition.X - offset.X, aPosition.Y - offset.Y);

            foreach (var child in gc.Children)
            {
                var rect = child as Rectangle;
                if (rect != null)
                {
                    if (IsInRectangle(rect, gcpos))
                    {
                        if (ExtractRcFromName(rect.Name, out rr, out cc))
                        {
                            rect.ToolTip = GetQuadrantToolTip(rr, cc);
                            double imgh = gc.ActualWidth;
                            double imgw = gc.ActualHeight;
                            errmsg = null;
                            if (Galaxy.IsOutsideGalaxy(rr, cc))
                                return null;
                            // Quadrants is indexed by row first, then column, matching the order
                            // parsed from the name.
                            return Utility.Work.GalaxyMap.Quadrants[rr][cc];
                        }

                    }
                }
            }
 
            errmsg = "Position " + aPosition + " not found";
            return null;
        }

        ToolTip GetQuadrantToolTip(int r, int c)
        {
            String s;
            ToolTip ret;
            // The column bound is taken from the first row, so every row is expected to have the
            // same length.
            if (r < 0 || r >= Utility.Work.GalaxyMap.Quadrants.Count || c < 0 || c >= Utility.Work.GalaxyMap.Quadrants[0].Count)
            {
                s = "Quadrant R" + r + ",C" + c + " - outside Galaxy";
                ret = new ToolTip { Name = BuildQuadRectName(null, r, c), FontWeight = FontWeights.Bold };
                ret.Content = s;
                return ret;
            }

            Quadrant q = Utility.Work.GalaxyMap.Quadrants[r][c];
            s = "Quadrant R" + r + ",C" + c;

            if (q == null)
            {
                ret = new ToolTip { Name = "quad" + r + "_" + c, FontWeight = FontWeights.Bold };
                ret.Content = s + " - Unknown";
                return ret;
            }

            int klgcount = q.GetKlingonCount();
            int starcount = q.GetStarCount();
            if (starcount > 0)
                s += "   " + starcount + " stars";
            if (klgcount > 0)
                s += "   " + klgcount + " Klingons";

            ret = new ToolTip { Name = "quad" + r + "_" + c, FontWeight = FontWeights.Bold };
            ret.Content = s;
            return ret;
        }

        public static bool IsInRectangle(Rectangle rect, Point aPosition)
        {
            double x, y;

            RectCanvas.GetPosition(rect, out x, out y);
            if (aPosition.X >= x && aPosition.X < (x + rect.Width) &&
                aPosition.Y >= y && aPosition.Y < (y + rect.Height))
                return true;
            return false;
        }

        public static bool ExtractRcFromName(String taggedName, out int r, out int c)
        {
            r = -1; c = -1;
            Match match = reQuad.Match(taggedName);
            if (match.Success)
            {
                if (!Int32.TryParse(match.Groups[2].Value, out r))
                    return false;
                if (!Int32.TryParse(match.Groups[1].Value, out c))
                    return false;
                return true;
            }

            // Both numbers carry the "n" prefix here, so both are negated after parsing.
            match = reOutNN.Match(taggedName);
            if (match.Success)
            {
                if (!Int32.TryParse(match.Groups[2].Value, out r))
                    return false;
                r *= -1;
                if (!Int32.TryParse(match.Groups[1].Value, out c))
                    return false;
                c *= -1;
                return true;
            }

            // Only the column carries the "n" prefix, so only c is negated.
            match = reOutNP.Match(taggedName);
            if (match.Success)
            {
                if (!Int32.TryParse(match.Groups[2].Value, out r))
                    return false;
                if (!Int32.TryParse(match.Groups[1].Value, out c))
                    return false;
                c *= -1;
                return true;
            }

            // Only the row carries the "n" prefix, so only r is negated.
            match = reOutPN.Match(taggedName);
            if (match.Success)
            {
                if (!Int32.TryParse(match.Groups[2].Value, out r))
                    return false;
                r *= -1;
                if (!Int32.TryParse(match.Groups[1].Value, out c))
                    return false;
                return true;
            }

            match = reOutPP.Match(taggedName);
            if (match.Success)
            {
                if (!Int32.TryParse(match.Groups[2].Value, out r))
                    return false;
                if (!Int32.TryParse(match.Groups[1].Value, out c))
                    return false;
                return true;
            }
            return false;
        }

        public Image GetImageFromCanvas(int aCol, int aRow)
        {
            // Looks up a canvas image named "sec<col>_<row>"; the column comes first in the name.
            String imgname = "sec" + aCol + "_" + aRow;
            return gc.FindImage(imgname, true);
        }

        public void ClearPreviousRectangles()
        {
            // Walks backwards so RemoveAt does not shift the indices of children still to be
            // visited. The rectangle named "background" is kept, and non-rectangle children are
            // left alone.
            for (int ix = gc.Children.Count - 1; ix >= 0; ix--)
            {
                Rectangle rect = gc.Children[ix] as Rectangle;
                if (rect != null && (rect.Name != "background"))
                    gc.Children.RemoveAt(ix);
            }
        }

        public bool Fill()
        {
            String errmsg = null;

            gc.Children.Clear();
            Quadrant entQuad = Utility.Work.GalaxyMap.GetEnterpriseLocation();
            int x = 0, y = 0;
            for (int row = entQuad.Row - 1; row <= entQuad.Row + 1; row++)
            {
                x = 0;
                for (int col = entQuad.Col - 1; col <= entQuad.Col + 1; col++)
                {
                    Point pos = GetPosition(x, y);
                    // Example: with the Enterprise at row 0, column 4, the top row of the block is
                    // row -1 and its three cells are drawn as outside entries named "outside3_n1",
                    // "outside4_n1" and "outside5_n1".
                    if (Galaxy.IsOutsideGalaxy(row, col))
                    {
                        if (!FillEntry(null, row, col, pos, out errmsg))
                        {
                            ResultBox.ShowError("LrScan.Fill: can't fill outside galaxy entry");
                        }
                    }
                    else
                    {
                        if (!FillEntry(Utility.Work.GalaxyMap.Quadrants[row][col], row, col, pos, out errmsg))
                        {
                            ResultBox.ShowError("LrScan.Fill: can't fill quad r=" + row +", c=" + col);
                        }
                    }

                    x++;
                }
                y++;
            }

            return true;
        }

        public bool FillEntry(Quadrant aQuad, int aQuadRow, int aQuadCol, Point aUpperLeft, out String errmsg)
        {
            errmsg = null;
            String imgname = BuildQuadRectName(aQuad, aQuadRow, aQuadCol);

            gc.RemoveImageByName(imgname);

            SpriteAnimatedSequenceImage sai = CreateLrCell(aQuad, aQuadRow, aQuadCol, out errmsg);
            return sai.AddAnimationToCanvas(gc, sai.Name, aUpperLeft.X, aUpperLeft.Y, 3, out errmsg);
        }

        private String BuildQuadRectName(Quadrant aQuad, int aQuadRow, int aQuadCol)
        {
            String scol = (aQuadCol >= 0) ? aQuadCol.ToString() : "n" + Math.Abs(aQuadCol);
            String srow = (aQuadRow >= 0) ? aQuadRow.ToString() : "n" + Math.Abs(aQuadRow);
            return ((aQuad != null) ? "quad" : "outside") + scol + "_" + srow;
        }

        private Point GetPosition(int lrc, int lrr)
        {
            // Cells are 250 wide and 170 high, so block index (2, 1) lands at (500, 170), matching
            // the size of the grid built in CreateLrCell.
            return new Point(lrc * 250, lrr * 170);
        }

        private SpriteAnimatedSequenceImage CreateLrCell(Quadrant aQuad, int aQuadRow, int aQuadCol, out string errmsg)
        {
            errmsg = null;
            String imgname = BuildQuadRectName(aQuad, aQuadRow, aQuadCol);
            Grid gr = new Grid { Height = 170, Width = 250, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Top };

            CreateStatRowsColumns(gr);

            // The outside picture is the default and is replaced whenever a quadrant is given.
            Rectangle backrect = RectCanvas.CreateImageRectangle(packPathO, packPathO, "back");
            if (aQuad != null)
            {
                if (aQuad.GetEnterpriseLocation() != null)
                    backrect = RectCanvas.CreateImageRectangle(packPathCur, packPathCur, "back");
                else
                    backrect = RectCanvas.CreateImageRectangle(packPathQ, packPathQ, "back");
            }

            gr.Children.Add(backrect);
            Grid.SetRowSpan(backrect, 5);
            Grid.SetRow(backrect, 0);

            // make the width always 5, even the column is 5 wide
            Grid.SetColumnSpan(backrect, 5);
            Grid.SetColumn(backrect, 0);

            if (aQuad == null)
            {
                String crossPath = "pack://application:,,,/images/cross.png";
                Rectangle cr = RectCanvas.CreateImageRectangle(crossPath, crossPath, "cross");
                Rectangle cr1 = RectCanvas.CreateImageRectangle(crossPath, crossPath, "cross1");
                Rectangle cr2 = RectCanvas.CreateImageRectangle(crossPath, crossPath, "cross2");
                Rectangle cr3 = RectCanvas.CreateImageRectangle(crossPath, crossPath, "cross3");
                Add4SectionsToGrid(gr, cr, cr1, cr2, cr3);
            }
            else
            {
                CreateCellGrid(aQuad, gr);
            }
            return new SpriteAnimatedSequenceImage(RectCanvas.CreateImageRectangle(gr, imgname, imgname));
        }

        private void Add4SectionsToGrid(Grid gr, Rectangle cr, Rectangle cr1, Rectangle cr2, Rectangle cr3)
        {
            if (cr != null)
            {
                gr.Children.Add(cr);
                Grid.SetRow(cr, 1);
                Grid.SetColumn(cr, 1);
            }
            if (cr1 != null)
            {
                gr.Children.Add(cr1);
                Grid.SetRow(cr1, 1);
                Grid.SetColumn(cr1, 3);
            }
            if (cr2 != null)
            {
                gr.Children.Add(cr2);
                Grid.SetRow(cr2, 2);
                Grid.SetColumn(cr2, 1);
            }
            if (cr3 != null)
            {
                gr.Children.Add(cr3);
                Grid.SetRow(cr3, 2);
                Grid.SetColumn(cr3, 3);
            }
        }

        private void CreateSampleCellGrid(Grid gr)
        {
            Rectangle cr1 = RectCanvas.CreateImageRectangle("pack://application:,,,/images/star1.png", "pack://application:,,,/images/star1.png", "star");
            gr.Children.Add(cr1);
            Grid.SetRow(cr1, 0);
            Grid.SetColumn(cr1, 0);

            Rectangle cr2 = RectCanvas.CreateImageRectangle("pack://application:,,,/images/klingon1.png", "pack://application:,,,/images/klingon1.png", "klg");
            gr.Children.Add(cr2);
            Grid.SetRow(cr2, 0);
            Grid.SetColumn(cr2, 1);

            Rectangle cr3 = RectCanvas.CreateImageRectangle("pack://application:,,,/images/enterprise1.png", "pack://application:,,,/images/enterprise1.png", "ent");
            gr.Children.Add(cr3);
            Grid.SetRow(cr3, 1);
            Grid.SetColumn(cr3, 1);
        }

        private void CreateCellGrid(Quadrant aQuad, Grid gr)
        {
            String dot = "pack://application:,,,/images/dot.png";

            if (!aQuad.IsExplored)
            {
                AddGridLbl("?", gr, 1, 1, 32);
                AddGridLbl("?", gr, 1, 3, 32);
                AddGridLbl("?", gr, 2, 1, 32);
                AddGridLbl("?", gr, 2, 3, 32);
                return;
            }

            Rectangle cr;
            if (aQuad.GetEnterpriseLocation() != null)
                cr = RectCanvas.CreateImageRectangle("pack://application:,,,/images/enterprise1.png", "pack://application:,,,/images/enterprise1.png", "ent");
            else
                cr = RectCanvas.CreateImageRectangle(dot, dot, "dot");
            // Black holes are counted together with stars for the number shown in the top-right
            // slot.
            int starcount = aQuad.GetStarCount() + aQuad.GetBlackHoleCount();
            Rectangle cr1;
            if (starcount > 0)
            {
                Label lbl = new Label();
                lbl.Content = starcount.ToString();
                lbl.Foreground = Brushes.Green;
                lbl.FontSize = 32;
                lbl.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                lbl.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                gr.Children.Add(lbl);
                Grid.SetRow(lbl, 1);
                Grid.SetColumn(lbl, 3);
                Panel.SetZIndex(lbl, 5);

                String starPath;
                // Black holes take priority over a nebula when choosing the picture, and a nebula
                // over a plain star.
                if (aQuad.GetBlackHoleCount() > 0)
                {
                    starPath = "pack://application:,,,/images/holeS1.png";
                }
                else if (aQuad.IsNebula)
                {
                    starPath = "pack://application:,,,/images/neb1.png";
                }
                else
                {
                    starPath = "pack://application:,,,/images/star1.png";
                }
                cr1 = RectCanvas.CreateImageRectangle(starPath, starPath, "star");
            }
            else if(aQuad.IsNebula)
            {
                cr1 = RectCanvas.CreateImageRectangle("pack://application:,,,/images/nebdot.png", "pack://application:,,,/images/nebdot.png", "nebdot1");
            }
            else
                cr1 = RectCanvas.CreateImageRectangle(dot, dot, "dot1");

            // Klingons take the bottom-left slot, with a red count over the Klingon picture.
            int klgcount = aQuad.GetKlingonCount();
            Rectangle cr2;
            if (klgcount > 0)
            {
                Label lbl = new Label();
                lbl.Content = klgcount.ToString();
                lbl.Foreground = Brushes.Red;
                lbl.FontSize = 32;
                lbl.HorizontalContentAlignment = HorizontalAlignment.Center;
                lbl.VerticalContentAlignment = VerticalAlignment.Center;
                gr.Children.Add(lbl);
                Grid.SetRow(lbl, 2);
                Grid.SetColumn(lbl, 1);
                Panel.SetZIndex(lbl, 5);
                cr2 = RectCanvas.CreateImageRectangle("pack://application:,,,/images/klingon1.png", "pack://application:,,,/images/klingon1.png", "klingon");
            }
            else
                cr2 = RectCanvas.CreateImageRectangle(dot, dot, "dot2");

            int starbasecount = aQuad.GetStarbaseCount();
            ShipItem.ContentType planetType = aQuad.GetPlanetType();
            Rectangle cr3;
            // A starbase takes the bottom-right slot ahead of any planet. Planet types other than
            // PLANET1 and COLONY1 use the explored picture.
            if (starbasecount > 0)
            {
                cr3 = RectCanvas.CreateImageRectangle("pack://application:,,,/images/fbase1.png", "pack://application:,,,/images/fbase1.png", "starbase");
            }
            else if (ShipItem.IsPlanetType(planetType))
            {
                String picpath;
                if (planetType == ShipItem.ContentType.PLANET1)
                    picpath = "pack://application:,,,/images/planet1.png";
                else if (planetType == ShipItem.ContentType.COLONY1)
                    picpath = "pack://application:,,,/images/colony1.png";
                else
                    picpath = "pack://application:,,,/images/explored1.png";
                cr3 = RectCanvas.CreateImageRectangle(picpath, picpath, "planet");
            }
            else
                cr3 = RectCanvas.CreateImageRectangle(dot, dot, "dot3");
            Add4SectionsToGrid(gr, cr, cr1, cr2, cr3);
        }

        public static void AddGridLbl(String aValue, Grid gr, int r, int c, int aFontSize)
        {
            Label lbl = new Label();
            lbl.Content = aValue;
            lbl.Foreground = Brushes.Green;
            lbl.FontSize = aFontSize;
            lbl.HorizontalContentAlignment = HorizontalAlignment.Center;
            lbl.VerticalContentAlignment = VerticalAlignment.Center;
            gr.Children.Add(lbl);
            Grid.SetRow(lbl, r);
            Grid.SetColumn(lbl, c);
            Panel.SetZIndex(lbl, 5);
        }

        private static void CreateStatRowsColumns(Grid gr)
        {
            RowDefinition rd0 = new RowDefinition();
            rd0.Height = new GridLength(5);
            RowDefinition rd1 = new RowDefinition();
            rd1.Height = new GridLength(80);
            RowDefinition rd2 = new RowDefinition();
            rd2.Height = new GridLength(80);
            RowDefinition rd3 = new RowDefinition();
            rd3.Height = new GridLength(5);
            ColumnDefinition cd0 = new ColumnDefinition();
            cd0.Width = new GridLength(30);
            ColumnDefinition cd1 = new ColumnDefinition();
            cd1.Width = new GridLength(80);
            ColumnDefinition cd2 = new ColumnDefinition();
            cd2.Width = new GridLength(30);
            ColumnDefinition cd3 = new ColumnDefinition();
            cd3.Width = new GridLength(80);
            ColumnDefinition cd4 = new ColumnDefinition();
            cd4.Width = new GridLength(30);

            gr.RowDefinitions.Add(rd0);
            gr.RowDefinitions.Add(rd1);
            gr.RowDefinitions.Add(rd2);
            gr.RowDefinitions.Add(rd3);

            gr.ColumnDefinitions.Add(cd0);
            gr.ColumnDefinitions.Add(cd1);
            gr.ColumnDefinitions.Add(cd2);
            gr.ColumnDefinitions.Add(cd3);
            gr.ColumnDefinitions.Add(cd4);
        }

    }
}
