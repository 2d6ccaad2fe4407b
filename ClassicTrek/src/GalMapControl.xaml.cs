/*
 * Draws the galaxy map on the gc canvas and turns mouse activity on it into navigation input. Fill
 * lays out one 140x90 cell per quadrant, each built as a grid with four symbol slots, and places
 * it by row and column. Hovering finds the cell rectangle under the pointer and attaches a tooltip
 * with star and Klingon counts. A left click turns the clicked quadrant into a course angle and
 * distance from the Enterprise and hands them to the right-side selector callback. Init must
 * supply the callbacks and the short-range scan control first, because the mouse and warp paths
 * call them without null checks.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using WpfGameLib;
using static WpfGameLib.SpriteAnimatedProperty;

using DorvaLix;
using static DorvaLix.ShipItem;
using CommonLib;

using static DorvaLix.Utility;
using System.Windows.Media.Animation;
using NLog;

namespace ClassicTrek
{
    /// <summary>
    /// Interaction logic for GalMapControl.xaml
    /// </summary>
    public partial class GalMapControl : UserControl
    {
        /// <summary>
        /// Wires the mouse handlers to the gc canvas, but the callbacks stay unset until Init runs,
        /// so mouse events arriving before Init reach null delegates.
        /// </summary>
        public GalMapControl()
        {
            InitializeComponent();
            this.gc.MouseLeftButtonUp += Gc_MouseLeftButtonUp;
            this.gc.MouseMove += Gc_MouseMove;
            // DoLrWarpMovement dereferences mSrScan with the null-forgiving operator, so calling
            // it before Init throws a NullReferenceException.
            mSrScan = null;
        }

        // Init() must be called before this class can do its job
        public void Init(
                Action<object> aHandleWaitState,
                Action<char, ShipMoveGControl.ControlArea, Quadrant, Sector, double?, double?> aSelectRightSide,
                Action aFillShipMove,
                SrScanControl aSrScan)
        {
            mHandleWaitState = aHandleWaitState;
            mSrScan = aSrScan;
            mSelectRightSide = aSelectRightSide;
            mFillShipMove = aFillShipMove;
        }

        public void EnterControl()
        {
            // Asks the selector for the full ship-move area with no destination, angle or
            // distance, so nothing is preset until the user clicks a quadrant.
            mSelectRightSide('s', ShipMoveGControl.ControlArea.ALL, null, null, null, null);
        }

        private void Gc_MouseMove(object sender, MouseEventArgs e)
        {
            // The position is taken relative to this user control and then hit-tested against the
            // rectangles in gc, and any exception in MouseMoveAction goes through the shared
            // logging wrapper.
            WglUtility.Arg1ExceptionLogging(MouseMoveAction, e.GetPosition(this), "Gc_MouseMove", "Mouse Move");
        }
        private void MouseMoveAction(object arg1)
        {
            Point? p = arg1 as Point?;
            if (p == null || DorvaLix.Utility.IgnoreEvents) return;
            string? errmsg;
            // The returned quadrant is discarded, and the call is made only for its side effect of
            // attaching a fresh tooltip to the hovered rectangle.
            GetCurrentQuadrantByMouseCoordinate(p.Value, out errmsg);
            return;
        }

        // return the Quadrant within the gc Canvas the mouse is hovering over
        private Quadrant GetCurrentQuadrantByMouseCoordinate(Point aPosition, out string? errmsg)
        {
            // Scans gc children in order, and the first Rectangle that contains the point and
            // whose name yields a row and column wins. Children that are not rectangles, or whose
            // names do not parse, are skipped. When nothing matches, the result is null and errmsg
            // carries the position.
            int lrr, lrc;

            // find the quadrant the mouse is over
            foreach (object o in gc.Children)
            {
                Rectangle? r = o as Rectangle;
                if (r != null && LrScanControl.IsInRectangle(r, aPosition))
                {
                    if (LrScanControl.ExtractRcFromName(r.Name, out lrr, out lrc))
                    {
                        r.ToolTip = GetQuadrantToolTip(lrr, lrc);
                        errmsg = null;
                        // The map entry itself can be null for a cell outside the galaxy, and then
                        // errmsg is still null. LeftButtonUpAction relies on that difference to
                        // show a warning instead of an error.
                        return Utility.Work!.GalaxyMap.Quadrants[lrr][lrc];
                    }
                }
            }
            errmsg = "Position " + aPosition + " not found";
            return null;
        }

        /// <summary>
        /// Builds the hover text from the live quadrant counts and leaves out zero counts. For row
        /// 2, column 3 with 4 stars and 1 Klingon it reads "Quadrant R2,C3   4 stars   1 Klingons",
        /// and with neither it is just "Quadrant R2,C3". A null map entry yields "... - Unknown".
        /// </summary>
        private ToolTip GetQuadrantToolTip(int r, int c)
        {
            Quadrant? q = DorvaLix.Utility.Work!.GalaxyMap.Quadrants[r][c];
            string s = "Quadrant R" + r + ",C" + c;
            ToolTip t = new ToolTip() { Name = "quad" + r + "_" + c, FontWeight = FontWeights.Bold };
            if (q == null)
            {
                t.Content = s + " - Unknown";
                return t;
            }

            int klingons = q.GetKlingonCount();
            int stars = q.GetStarCount();
            if (stars > 0) s = s + "   " + stars + " stars";
            if (klingons > 0) s = s + "   " + klingons + " Klingons";
            t.Content = s;
            return t;
        }

        private void Gc_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(LeftButtonUpAction, e.GetPosition(this), "Gc_MouseLeftButtonUp", "Left Mouse Click");
        }
        private void LeftButtonUpAction(object arg1)
        {
            Point? p = arg1 as Point?;
            // Unlike the mouse-move path, a missing position here is reported to the user rather
            // than ignored.
            if (p == null)
            {
                ResultBox.ShowError("LeftButtonUpAction: null argument");
                return;
            }

            if (DorvaLix.Utility.IgnoreEvents) return;

            string? errmsg;
            Quadrant? destQuad = GetCurrentQuadrantByMouseCoordinate(p.Value, out errmsg);
            // Every click targets the fixed sector (5,5) of the chosen quadrant, so the course
            // always aims at that sector and not at the exact click point.
            Sector? destSec = destQuad?.GetSector(5, 5);
            // A null quadrant with an error message means no cell was hit, while a null quadrant
            // with no message means the hit cell has no map entry. The first shows an error and
            // the second shows an outside-the-galaxy warning.
            if (destQuad == null)
            {
                if (errmsg != null) 
                    ResultBox.ShowError("LeftButtonUpAction: " + errmsg);
                else
                    ResultBox.ShowWarning("This location is outside the galaxy");
                return;
            }
            Quadrant? srcQuad;
            // Assumes the Enterprise is always on the map, because both results are passed on with
            // the null-forgiving operator.
            Sector? srcSec = Utility.Work!.GalaxyMap.GetEnterpriseSector(out srcQuad);
            if (!Course.CalcAngleDistFromDestLoc(srcQuad!, srcSec!, destQuad, destSec!, out double angle, out double distance, out errmsg))
            {
                ResultBox.ShowError("Cannot calculate course to destination");
                return;
            }
            // Unlike EnterControl, this passes the destination together with its computed angle
            // and distance, so the ship-move side opens already filled for this course.
            mSelectRightSide('s', ShipMoveGControl.ControlArea.ALL, destQuad, destSec, angle, distance);
            return;
        }

        /// <summary>
        /// The destination quadrant and sector are passed by ref to the energy check, which may
        /// replace them, and the possibly changed values are what get queued. If the check fails,
        /// nothing is queued and false is returned.
        /// </summary>
        public bool DoLrWarpMovement(Quadrant aQu, Sector aSec, int aWarpFactor)
        {
            double distance;
            int energy;
            Quadrant? srcQuad;
            Sector? srcSec = Utility.Work!.GalaxyMap.GetEnterpriseSector(out srcQuad);
            if (!mSrScan!.CheckDeductEnergyForWarpMovement(srcQuad!, srcSec!, ref aQu, ref aSec, aWarpFactor, out energy))
            {
                return false;
            }

            // start the warp movement from the beginning
            string energyMsg = "(" + energy + " energy expended)";
            WaitStateWithArg warpState = new WaitStateWithArg(WaitState.HGALWARPLIST, mSrScan, aQu, aSec, energyMsg, null, null, null, null, null, null);
            // The warp runs through the wait-state handler, not directly. This method only queues
            // the HGALWARPLIST state with the expended energy text.
            mHandleWaitState(new WaitStateWithArgList(warpState, null, null, null, null, null, null, null, null, null));
            // True only means the warp state was queued and the energy was deducted, not that the
            // movement has happened.
            return true;
        }

        internal void DoShipWarpMovement(WaitStateWithArgList aNextStates)
        {
            // Removes every child, map cells included, so the galaxy map must be drawn again with
            // Fill after the animation.
            gc.Clear();

            string? errmsg;
            SpriteAnimatedSequenceImage backImage = new SpriteAnimatedSequenceImage("Images/warpfield.png", "backimg");
            backImage.AddAnimationToCanvas(gc, "warpback", 0, 0, 0, out errmsg);

            Point begPoint, endPoint;
            double lastAnimSecs = 0.2;
            // The list is given the wait-state handler and the caller's next states, so the states
            // that follow are handed over with the animation instead of being run here.
            SpriteAnimatedSequenceList saseList = new SpriteAnimatedSequenceList(mHandleWaitState, aNextStates);
            // Draws four 3-pixel coloured lines. Each is a vector placed at an offset: yellow
            // (0,0)→(200,200) at (50,50), light blue (200,200)→(0,0) at (550,550), red
            // (0,0)→(-200,200) at (550,50), and purple (0,0)→(200,-200) at (50,550).
            for (int i = 0; i < 4; i++)
            {
                int x, y;
                Brush lncol;
                switch (i)
                {
                    case 0:
                        x = 50; y = 50; lncol = Brushes.Yellow;
                        begPoint = new Point(00, 00); endPoint = new Point(200, 200);
                        break;
                    case 1:
                        x = 550; y = 550; lncol = Brushes.LightBlue;
                        begPoint = new Point(200, 200); endPoint = new Point(0, 0);
                        break;
                    case 2:
                        x = 550; y = 50; lncol = Brushes.Red;
                        begPoint = new Point(00, 00); endPoint = new Point(-200, 200);
                        break;
                    default:
                        x = 50; y = 550; lncol = Brushes.Purple;
                        begPoint = new Point(00, 00); endPoint = new Point(200, -200);
                        break;
                }
                Line l = RectCanvas.CreateLine("line" + i, begPoint, endPoint, lncol, 3);
                SpriteAnimatedSequenceImage ssi = new SpriteAnimatedSequenceImage(l);
                ssi.AddAnimationToCanvas(gc, ssi.Name, x, y, null, out errmsg);
                // Animates the line's opacity in 200 ms steps. FillBehavior.Stop makes WPF drop
                // the animated value when the animation ends, so each line returns to its base
                // opacity.
                ssi.AddDoubleAnimation(1, 0.5, new TimeSpan(0, 0, 0, 0, 200), true, 10, UIElement.OpacityProperty, FillBehavior.Stop);
                saseList.AddToItems(ssi);
            }
            // Starts only after all four lines are in the list, so they all begin together.
            saseList.BeginDoubleAnimations(gc);

            return;
        }


        /// <summary>
        /// Looks up a child image by the name "gal{col}_{row}", so column 2, row 5 searches for
        /// "gal2_5".
        /// </summary>
        public System.Windows.Controls.Image? GetImageFromCanvas(int aCol, int aRow)
        {
            string name = "gal" + aCol + "_" + aRow;
            return gc.FindImage(name, true);
        }

        public void ClearPreviousRectangles()
        {
            // Walks backwards so that RemoveAt does not shift the indices still to be visited.
            // Only Rectangle children are removed, and one named "background" is kept.
            for (int i = gc.Children.Count - 1; i >= 0; i--)
            {
                Rectangle? r = gc.Children[i] as Rectangle;
                if (r != null && r.Name != "background")
                    gc.Children.RemoveAt(i);
            }
        }

        public bool Fill()
        {
            string? errmsg = null;
            // Removes every child, including any background, before the full rebuild.
            gc.Children.Clear();
            Utility.Work!.GalaxyMap.GetEnterpriseLocation();
            int lrc, lrr;
            int x = 0, y = 0;
            for (lrr = 0; lrr < Galaxy.RowCount; lrr++)
            {
                x = 0;
                for (lrc = 0; lrc < Galaxy.ColCount; lrc++)
                {
                    // The cell's pixel origin comes from its column (x) and row (y). For row 2,
                    // column 3 it is (3*140, 2*90) = (420, 180).
                    Point p = GetPosition(x, y);
                    // A failed cell is reported and the loop goes on with the next one. Fill
                    // returns true either way.
                    if (!FillEntry(Utility.Work!.GalaxyMap.Quadrants[lrr][lrc], p, out errmsg))
                        ResultBox.ShowError("GalMap.Fill: can't fill quad c=" + lrc + ", r=" + lrr);
                    x = x + 1;
                }
                y = y + 1;
            }

            return true;
        }

        // fill one galaxy map cell in gc with 4 images inside it
        public bool FillEntry(Quadrant? aQuad, Point aUpperLeft, out string? errmsg)
        {
            errmsg = null;
            // Cells are named "quad{Col}_{Row}", or "outside" for a null quadrant. Any existing
            // image with that name is removed first, so redrawing one quadrant replaces its cell
            // instead of stacking another copy on top.
            string cellName = aQuad != null ? "quad" + aQuad.Col + "_" + aQuad.Row : "outside";
            gc.RemoveImageByName(cellName);
            SpriteAnimatedSequenceImage newCell = CreateGalCell(aQuad, out errmsg);
            return newCell.AddAnimationToCanvas(gc, newCell.Name, aUpperLeft.X, aUpperLeft.Y, 3, out errmsg);
        }

        private Point GetPosition(int lrc, int lrr)
        {
            // Matches the 140x90 cell grid built in CreateGalCell, so neighbouring cells tile with
            // no gap or overlap.
            int columnWidth = 140; int rowHeight = 90;
            return new Point(lrc * columnWidth, lrr * rowHeight);
        }

        private SpriteAnimatedSequenceImage CreateGalCell(Quadrant? aQuad, out string? errmsg)
        {
            errmsg = null;
            string cellName = aQuad!= null ? "quad" + aQuad.Col + "_" + aQuad.Row : "outside";

            // Fixed 140x90 size with top-left alignment, so the cell fills exactly the area
            // GetPosition assigns to it.
            Grid gr = new Grid() { Height = 90, Width = 140, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            CreateStatRowsColumns(gr);

            // Starts with the outside-galaxy background and replaces it for a real quadrant, using
            // the highlighted image when the Enterprise is in that quadrant.
            Rectangle rect = RectCanvas.CreateImageRectangle(packPathO, packPathO, "back");
            if (aQuad != null)
            {
                string quadPath;
                if (aQuad.GetEnterpriseLocation() != null)
                    quadPath = packPathCur;
                else
                    quadPath = packPathQ;
                rect = RectCanvas.CreateImageRectangle(quadPath, quadPath, "back");
            }
            gr.Children.Add(rect);
            // Spans all four rows and five columns, so the background sits behind the whole cell
            // and the symbol slots draw over it.
            Grid.SetRowSpan(rect, 4);
            Grid.SetRow(rect, 0);
            Grid.SetColumnSpan(rect, 5);
            Grid.SetColumn(rect, 0);

            if (aQuad == null)
            {
                // outside galaxy
                string xcross = "pack://application:,,,/images/cross.png";
                Rectangle xr = RectCanvas.CreateImageRectangle(xcross, xcross, "cross");
                Rectangle xr1 = RectCanvas.CreateImageRectangle(xcross, xcross, "cross1");
                Rectangle xr2 = RectCanvas.CreateImageRectangle(xcross, xcross, "cross2");
                Rectangle xr3 = RectCanvas.CreateImageRectangle(xcross, xcross, "cross3");
                Add4SectionsToGrid(gr, xr, xr1, xr2, xr3);
            }
            else
            {
                CreateCellGrid(aQuad, gr);
            }

            // Wraps the finished grid in a rectangle named after the cell, which is the name
            // FillEntry removes when the cell is redrawn.
            return new SpriteAnimatedSequenceImage(RectCanvas.CreateImageRectangle(gr, cellName, cellName));
        }

        /// <summary>
        /// Places up to four symbols in the 40-pixel tracks from CreateStatRowsColumns (rows 1–2,
        /// columns 1 and 3). The narrow tracks between them act as margins, and a null argument
        /// leaves its slot empty.
        /// </summary>
        private void Add4SectionsToGrid(Grid gr, Rectangle cr, Rectangle cr1, Rectangle cr2, Rectangle cr3)
        {
            // enterprise or dot
            if (cr != null)
            {
                gr.Children.Add(cr);
                Grid.SetRow(cr, 1);
                Grid.SetColumn(cr, 1);
            }

            // star/nebula or dot
            if (cr1 != null)
            {
                gr.Children.Add(cr1);
                Grid.SetRow(cr1, 1);
                Grid.SetColumn(cr1, 3);
            }

            // klingon or dot
            if (cr2 != null)
            {
                gr.Children.Add(cr2);
                Grid.SetRow(cr2, 2);
                Grid.SetColumn(cr2, 1);
            }

            // base or planet
            if (cr3 != null)
            {
                gr.Children.Add(cr3);
                Grid.SetRow(cr3, 2);
                Grid.SetColumn(cr3, 3);
            }
        }

        private void CreateSampleCellGrid(Grid gr)
        {
            // Puts star, Klingon and Enterprise images at fixed grid positions (0,0), (0,1) and
            // (1,1) without looking at any quadrant data.
            string starPath = "pack://application:,,,/images/starhalf.png";
            Rectangle cr = RectCanvas.CreateImageRectangle(starPath, starPath, "star");
            gr.Children.Add(cr);
            Grid.SetRow(cr, 0);
            Grid.SetColumn(cr, 0);

            string klingonPath = "pack://application:,,,/images/klinghalf.png";
            Rectangle cr1 = RectCanvas.CreateImageRectangle(klingonPath, klingonPath, "klg");
            gr.Children.Add(cr1);
            Grid.SetRow(cr1, 0);
            Grid.SetColumn(cr1, 1);

            string enterprisePath = "pack://application:,,,/images/enterhalf.png";
            Rectangle cr2 = RectCanvas.CreateImageRectangle(enterprisePath, enterprisePath, "ent");
            gr.Children.Add(cr2);
            Grid.SetRow(cr2, 1);
            Grid.SetColumn(cr2, 1);
        }

        private void CreateCellGrid(Quadrant aQuad, Grid gr)
        {
            string dotPath = "pack://application:,,,/images/dothalf.png";
            Rectangle cr, cr1, cr2, cr3;

            // An unexplored quadrant shows a "?" in each of the four slots and no images, so its
            // contents stay hidden.
            if (!aQuad.IsExplored)
            {
                // Not Explored, put "?" in 4 places (top left, top right, bottom left, bottom right)
                LrScanControl.AddGridLbl("?", gr, 1, 1, 22);
                LrScanControl.AddGridLbl("?", gr, 1, 3, 22);
                LrScanControl.AddGridLbl("?", gr, 2, 1, 22);
                LrScanControl.AddGridLbl("?", gr, 2, 3, 22);
                return;
            }

            // (0) Enterprise? If so, upper left "Enterprise"
            if (aQuad.GetEnterpriseLocation() != null)
            {
                string enterprisePath = "pack://application:,,,/images/enterhalf.png";
                cr = RectCanvas.CreateImageRectangle(enterprisePath, enterprisePath, "ent");
            }
            else
                cr = RectCanvas.CreateImageRectangle(dotPath, dotPath, "dot");

            // (1) Stars? If so, upper right count
            int stars = aQuad.GetStarCount() + aQuad.GetBlackHoleCount();
            if (stars > 0)
            {
                Label starlbl = new Label()
                {
                    Content = stars.ToString(),
                    Foreground = Brushes.Green,
                    FontSize = 24,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                gr.Children.Add(starlbl);
                Grid.SetRow(starlbl, 1);
                Grid.SetColumn(starlbl, 3);
                // Canvas.ZIndexProperty is the same attached property as Panel.ZIndex, so it also
                // works inside a Grid and keeps the count above the image added later in the same
                // slot.
                Canvas.SetZIndex(starlbl, 5);
                string starPath;
                // Picks the image by priority: any black hole first, then nebula, then plain star.
                if (aQuad.GetBlackHoleCount() > 0)
                    starPath = "pack://application:,,,/images/holehalf.png";
                else if (aQuad.IsNebula)
                    starPath = "pack://application:,,,/images/nebhalf.png";
                else
                    starPath = "pack://application:,,,/images/starhalf.png";
                cr1 = RectCanvas.CreateImageRectangle(starPath, starPath, "star");
            }
            else
            if (aQuad.IsNebula)
            {
                string nebulaPath = "pack://application:,,,/images/nebdothalf.png";
                cr1 = RectCanvas.CreateImageRectangle(nebulaPath, nebulaPath, "nebdot1");
            }

            else
                cr1 = RectCanvas.CreateImageRectangle(dotPath, dotPath, "dot1");

            // (2) Klingons? If so, lower left count
            int klingons = aQuad.GetKlingonCount();
            if (klingons > 0)
            {
                Label klingonlbl = new Label()
                {
                    Content = klingons.ToString(),
                    Foreground = Brushes.Red,
                    FontSize = 22,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                gr.Children.Add(klingonlbl);
                Grid.SetRow(klingonlbl, 2);
                Grid.SetColumn(klingonlbl, 1);
                Canvas.SetZIndex(klingonlbl, 5);
                string klingonPath = "pack://application:,,,/images/klinghalf.png";
                cr2 = RectCanvas.CreateImageRectangle(klingonPath, klingonPath, "klingon");
            }

            else
            {
                cr2 = RectCanvas.CreateImageRectangle(dotPath, dotPath, "dot2");
            }

            // (3) Bases or Planets? If so, lower right image
            int sbases = aQuad.GetStarbaseCount();
            ContentType planet = aQuad.GetPlanetType();
            // A starbase takes the slot before any planet, so a quadrant with both shows only the
            // base.
            if (sbases > 0)
            {
                string basePath = "pack://application:,,,/images/fbasehalf.png";
                cr3 = RectCanvas.CreateImageRectangle(basePath, basePath, "starbase");
            }
            else if (ShipItem.IsPlanetType(planet))
            {
                string planetPath;
                switch (planet)
                {
                    case ContentType.COLONY1:
                        planetPath = "pack://application:,,,/images/halfcolony1.png";
                        break;
                    case ContentType.PLANET1:
                        planetPath = "pack://application:,,,/images/halfplanet1.png";
                        break;
                    // Every planet type other than COLONY1 and PLANET1 shares the third image.
                    default:
                        planetPath = "pack://application:,,,/images/halfexplored1.png";
                        break;
                }
                cr3 = RectCanvas.CreateImageRectangle(planetPath, planetPath, "colony");
            }
            else
            {
                cr3 = RectCanvas.CreateImageRectangle(dotPath, dotPath, "dot3");
            }

            Add4SectionsToGrid(gr, cr, cr1, cr2, cr3);
        }

        private static void CreateStatRowsColumns(Grid gr)
        {
            // The rows add up to 2+40+40+3 = 85 px, and the columns add up to 20+40+20+40+20 = 140
            // px, which matches the cell width.
            RowDefinition rd0 = new RowDefinition(); rd0.Height = new GridLength(2);
            RowDefinition rd1 = new RowDefinition(); rd1.Height = new GridLength(40);
            RowDefinition rd2 = new RowDefinition(); rd2.Height = new GridLength(40);
            RowDefinition rd3 = new RowDefinition(); rd3.Height = new GridLength(3);

            ColumnDefinition cd0 = new ColumnDefinition(); cd0.Width = new GridLength(20);
            ColumnDefinition cd1 = new ColumnDefinition(); cd1.Width = new GridLength(40);
            ColumnDefinition cd2 = new ColumnDefinition(); cd2.Width = new GridLength(20);
            ColumnDefinition cd3 = new ColumnDefinition(); cd3.Width = new GridLength(40);
            ColumnDefinition cd4 = new ColumnDefinition(); cd4.Width = new GridLength(20);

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
        /// <summary>
        /// These equal the 40-pixel slot tracks of the cell grid.
        /// </summary>
        public const int PixelWidth = 40;
        public const int PixelHeight = 40;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Backgrounds for cells outside the galaxy, for ordinary quadrants, and for the quadrant
        /// holding the Enterprise.
        /// </summary>
        private const string packPathO = "pack://application:,,,/images/lrout.png";
        private const string packPathQ = "pack://application:,,,/images/galquadrant.png";
        private const string packPathCur = "pack://application:,,,/images/curgalquad.png";

        /// <summary>
        /// Set only by Init, and called without null checks.
        /// </summary>
        private Action<object> mHandleWaitState;
        private SrScanControl mSrScan;
        /// <summary>
        /// Receives a mode character, the control area, the destination quadrant and sector, and an
        /// optional angle and distance. The click path fills them all in, while EnterControl passes
        /// nulls.
        /// </summary>
        private Action<char, ShipMoveGControl.ControlArea, Quadrant, Sector, double?, double?> mSelectRightSide;
        private Action mFillShipMove;

    }
}
