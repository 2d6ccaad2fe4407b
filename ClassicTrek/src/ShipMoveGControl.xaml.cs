/*
 * Drives the ship-movement panel. It holds a destination, either as quadrant and sector or as
 * course and distance. It keeps the speed bar at zero (impulse) for moves inside the current
 * quadrant and at maximum warp for moves to another, and shows what a move would cost in energy
 * and time. SetData and FillShipMove load the destination, and FillShipMove turns a
 * quadrant-and-sector target into course and distance before the speed bar enables Go. Go hands
 * the right side back to the long-range scan, resolves a course-only target into a sector, calls
 * the warp or in-quadrant movement delegate and explores any wreckage there. The movement, time
 * and message delegates are static, so Init must run before any move or warp charge, and the
 * latest Init sets them for every instance.
 */
using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using NLog;

using DorvaLix;
using CommonLib;
using WpfGameLib;

using Point = System.Windows.Point;

using static DorvaLix.Utility;

namespace ClassicTrek
{
    public partial class ShipMoveGControl : UserControl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private const string packPathO = @"pack://application:,,,/images/lrout.png";

        /// <summary>
        /// Receives wait-state objects built by this panel, such as the warp wait state made in
        /// DoLrWarpMovement.
        /// </summary>
        private Action<Object> mHandleWaitState;
        private MainWindow      mWindow; // not **required** but a convenience, inits once and has things within easily need to be aware of.



        /// <summary>
        /// Static, so one value is shared by all instances; CheckDeductEnergyForWarpMovement calls
        /// it to advance the game clock.
        /// </summary>
        static private Action<Int32> mPassTime;

        /// <summary>
        /// Passed to the warp-miracle check so that check can post messages.
        /// </summary>
        static private Action<String, Brush> mAddMessage;

        static private Action<Char, ControlArea, Quadrant, Sector, Double?, Double?> mSelectRightSide;
        // The side is 's' to show this panel or 'l' to return to the long-range scan, followed by
        // the control area, the destination quadrant and sector, and the course and distance.
        static private Action mRepairBtnRtn;
        /// <summary>
        /// In-quadrant move to a sector; a true result lets CheckWarpMove go on to explore
        /// wreckage.
        /// </summary>
        static private Func<Sector, Boolean>           mDoMovement;
        /// <summary>
        /// Move to another quadrant at a given warp factor; a true result likewise leads to the
        /// wreckage check.
        /// </summary>
        static private Func<Quadrant, Sector ,Int32, Boolean>   mDoWarpMovement;

        /// <summary>
        /// Null until Init supplies it, and used for exploring wreckage at the arrival sector.
        /// </summary>
        private SrScanControl mSrScan;

        private Action mFillShipMove;

        /// <summary>
        /// Destination state. SetData sets it, SuccessCourseToDestination fills in quadrant and
        /// sector from course and distance, and SetMoveBtnsFromAngle recomputes course and distance
        /// from quadrant and sector.
        /// </summary>
        public Quadrant DestQuad;
        public Sector   DestSec;
        public Double?  DestCourse;
        public Double?  DestDistance;

        public EquipmentItem.EquipmentType ChosenEquipmentType;

        public enum ControlArea {WEAPON = 0, MOVE, REPAIR, ALL, NONE}
        private ControlArea mControlArea;

        public ShipMoveGControl()
        {
            InitializeComponent();

            mSrScan = null;
            ChosenEquipmentType = EquipmentItem.EquipmentType.NONE;

            // Registers the speed-bar callbacks: a value change refreshes the cost labels, the bar
            // can enable or disable Go, and it can ask whether the destination is in another
            // quadrant.
            spdScrollBar.Init(speedscrollbar_ValueChanged, EnableGoButton, IsDifferentQuad, "s", null, null);
        }

        /// <summary>
        /// Stores all callbacks. The static ones are shared by every instance, so each call
        /// replaces them for all panels.
        /// </summary>
        public void Init(Action<Object> aHandleWaitState,
                  Action<Int32> aPassTime,
                  Action<Char, ControlArea, Quadrant, Sector, Double?, Double?> aSelectRightSide,
                  Action<String,Brush> aAddMessage,
                  Action aRepairBtnRtn,
                  Func<Sector,Boolean> aDoMovement,
                  Func<Quadrant,Sector,Int32,Boolean> aDoWarpMovement,
                  SrScanControl aSrScan)
        {
            mHandleWaitState = aHandleWaitState;

            mSrScan = aSrScan;

            mPassTime = aPassTime;

            mAddMessage = aAddMessage;

            mSelectRightSide = aSelectRightSide;

            mRepairBtnRtn = aRepairBtnRtn;

            mDoMovement = aDoMovement;
            mDoWarpMovement = aDoWarpMovement;
        }


        private void speedscrollbar_ValueChanged(Int32 aValue)
        {
            FillTimeEnergyLabels(aValue);
        }

        private void FillTimeEnergyLabels(Int32 aWarpFactor)
        {
            // With no distance set, the cost is shown for 0.1. The distance is scaled by ten
            // before pricing, so a distance of 0.5 is priced as 5.
            Double distance = (DestDistance.HasValue) ? DestDistance.Value : 0.1d;

            SrScanControl.BasicEnergyTimeCost(aWarpFactor, distance*10, out int energy, out int time);

            spdScrollBar.SetEnergyTimeLabels(energy, time);
        }

        private void EnableGoButton(Boolean aValue)
        {
            moveWarpBtn.IsEnabled = aValue;
        }

        public Boolean? IsDifferentQuad()
        {
            return ShipMoveControl.IsDifferentQuad(DestCourse, DestDistance);
        }


        internal void SetData(ControlArea aArea, Quadrant aQd, Sector aSec, Double? aCourse, Double? aDistance)
        {
            mControlArea = aArea;
            DestQuad = aQd;
            DestSec = aSec;
            DestCourse = aCourse;
            DestDistance = aDistance;

            // A course without a distance gets 0.1, so the quadrant check and the cost labels have
            // a value to use.
            if (DestCourse.HasValue && (DestDistance.HasValue == false))
            {    // warp move will fail if no distance...
                DestDistance = 0.1;
            }


            Double thumb = spdScrollBar.GetThumbValue();

            Boolean? isDifferentQuadrant = ShipMoveControl.IsDifferentQuad(DestCourse, DestDistance);
            // Null means the quadrant question could not be answered, so the speed bar keeps its
            // current setting.
            if (isDifferentQuadrant == null)
            {
                return;
            }

            Boolean isDiffQuad = isDifferentQuadrant.Value;

            // The speed bar is corrected only when it disagrees with the destination. A zero speed
            // for another quadrant jumps to maximum warp, and a positive speed inside the quadrant
            // drops to zero. Otherwise the bar refreshes its own values.
            if ((isDiffQuad && thumb==0) || (isDiffQuad==false && thumb>0))
            {
                Int32 max = EquipmentItem.GetMaxWarp(Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.WARP_DRIVE));
                // The thumb text is "0.0" followed by the maximum warp, so a maximum of 8 gives
                // "0.08".
                String maxWarpThumb = "0.0" + max.ToString();

                spdScrollBar.SetThumbValue((isDiffQuad) ? maxWarpThumb : "0");

            }
            else
            {
                spdScrollBar.UpdateValues(isDiffQuad);
            }
        }

        private void DoLrWarpMovement(Quadrant aQu)
        {
            Quadrant enterpriseLocation = Work.GalaxyMap.GetEnterpriseLocation();

            // Nothing is charged or queued unless the energy check passes.
            if (CheckDeductEnergyForWarpMovement(enterpriseLocation, aQu, out Int32 consumed) == false) return;


            // Arrival is placed at sector (5,5) of the target quadrant, and the energy spent is
            // carried as the message text.
            WaitStateWithArg warpedState = new WaitStateWithArg(WaitState.HGALWARPLIST, mSrScan, aQu, aQu.GetSector(5, 5), "(" + consumed + " energy expended)");

            mHandleWaitState(new WaitStateWithArgList(warpedState));
        }

        /// <summary>
        /// Charges a warp jump between two quadrants. Energy is 200 per quadrant of straight-line
        /// distance and time is 10 ticks per quadrant, both truncated to whole numbers; e.g. a
        /// diagonal hop of 1.414 costs 282 energy and 14 ticks. Returns false with energy and time
        /// unchanged when the ship is missing or short of energy.
        /// </summary>
        public static Boolean CheckDeductEnergyForWarpMovement(Quadrant aFrom, Quadrant aTo, out Int32 consumed)
        {
            Double distance = DorvaLix.Utility.DistanceBetweenPoints(aFrom.Col, aFrom.Row, aTo.Col, aTo.Row);


            consumed = (Int32)(distance * 200);

            // Truncated, so a distance of 0.09 adds no time.
            Int32 stardateBoost = (Int32)(distance * 10);
            ShipItem enterprise = Work.Ships.GetEnterprise();

            Double factor = Work.GetShipActivityModifier(enterprise, null, Utility.ShipActivity.WARP_MOVE);

            // The activity modifier divides the cost. With a factor of 2, a 282 cost becomes 141;
            // a factor below 1 raises the cost.
            consumed = (Int32)(consumed * (1 / factor));

            // Energy must be strictly greater than the cost, so a ship with exactly 282 energy
            // cannot make a 282 jump.
            if ((enterprise == null) || (enterprise.EnergyValue <= consumed))
            {
                ResultBox.ShowError("Not enough energy for warp engines (" + consumed + ").");
                return false;
            }

            // Miracle Worker?
            stardateBoost = Work.Activities.CheckWarpMiracle(stardateBoost, mAddMessage);


            // Time passes only after the miracle check may have changed the boost. The same amount
            // is passed to the clock callback and added to the stardate.
            mPassTime(stardateBoost);
            Work.mStardate += stardateBoost;

            enterprise.EnergyValue -= consumed;
            return true;
        }


        public void FillShipMove()
        {
            // Each refresh clears any equipment picked earlier.
            ChosenEquipmentType = EquipmentItem.EquipmentType.NONE;

            ShipItem e = Work.Ships.GetEnterprise();
            Int32 kc = Work.GalaxyMap.GetEnterpriseLocation().GetKlingonCount();

            // Unlike SetData, this sets the thumb on every refresh whenever the quadrant question
            // has an answer, whatever the current speed is.
            Boolean? isDifferentQuadrant = ShipMoveControl.IsDifferentQuad(DestCourse, DestDistance);
            if (isDifferentQuadrant != null)
            {
                Int32 max = EquipmentItem.GetMaxWarp(Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.WARP_DRIVE));
                String maxWarpThumb = "0.0" + max.ToString();

                spdScrollBar.SetThumbValue((isDifferentQuadrant.Value) ? maxWarpThumb : "0");
            }

            // Shows the stored distance first. SetMoveBtnsFromAngle may overwrite it with a
            // recomputed one.
            distanceLbl.Content = DestDistance?.ToString("0.00") ?? "0.00";


            FillDestLabel();

            SetMoveBtnsFromAngle();
        }


        private void FillDestLabel()
        {
            // Label priority is quadrant with sector, then sector alone, then course with
            // distance, and "?" when none of these is set.
            if ((DestQuad != null) && (DestSec != null))
            {
                labelmDest.Content = DestQuad.ToShortString();
                labelmDestSec.Content = DestSec.ToShortString();
            }
            else if (DestSec != null)
            {
                labelmDest.Content = DestSec.ToShortString();
            }
            else if (DestCourse.HasValue && DestDistance.HasValue)
            {
                labelmDest.Content = "Angle " + Course.GetDegreeAngleString(DestCourse.Value) + ", Distance " + DestDistance.Value.ToString("0.00");
            }
            else
            {
                labelmDest.Content = "?";
            }
        }


        #region Right Side
        //        R I G H T  S I D E
        public void Init(Action<Object> aHandleWaitState,
           Action<Char, ShipMoveControl.ControlArea, Quadrant, Sector, Double?, Double?> aSelectRightSide,
           Action aFillShipMove,
           MainWindow aWindow)
        {
            mHandleWaitState = aHandleWaitState;

            mWindow = aWindow;
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling drops the equipment choice and returns the right side to the long-range
            // scan with no destination.
            ChosenEquipmentType = EquipmentItem.EquipmentType.NONE;

            mSelectRightSide('l', ControlArea.NONE, null, null, null, null);
        }

        private void warpBtn_Click(object sender, RoutedEventArgs e)
        {
            // The thumb value is cast to a whole warp factor, dropping any fraction; zero means
            // impulse.
            Int32 warpFactor = (Int32)spdScrollBar.GetThumbValue();

            CheckWarpMove(warpFactor);
        }

        private void CheckWarpMove(Int32 aWarp)
        {
            // The right side goes back to the long-range scan before the move is tried, even when
            // the move is then refused.
            mSelectRightSide('l', ControlArea.NONE, null, null, null, null);

            var curQuad = (Work.GalaxyMap.GetEnterpriseLocation());

            if (SuccessCourseToDestination(curQuad, (aWarp == 0)) == false)
            {
                return;
            }

            // Another quadrant goes through the warp delegate with the chosen factor; the same
            // quadrant goes through the in-quadrant move. Wreckage is explored only after a move
            // that returned true.
            if (Quadrant.IsDifferentQuad(curQuad, DestQuad))
            {

                if (mDoWarpMovement(DestQuad, DestSec, aWarp))
                {
                    if (DestSec.HasWreck())
                    {
                        mSrScan.ExploreWreckage(DestSec, "wreckage", "survivor");
                    }
                }
            }
            else if (mDoMovement(DestSec))
            {
                if (DestSec.HasWreck())
                {
                    mSrScan.ExploreWreckage(DestSec, "wreckage", "survivor");
                }
            }
        }

        /// <summary>
        /// With a sector already set, returns true at once. With only course and distance, it
        /// computes the end point and stores it in DestSec and DestQuad so CheckWarpMove can use
        /// it.
        /// </summary>
        private Boolean SuccessCourseToDestination(Quadrant curQuad, Boolean aIsImpulse)
        {
            if (DestSec == null)
            {
                // only course/distance
                Sector endLoc;
                Quadrant endQu;
                String error;

                // Overwrites the curQuad argument with the ship's current quadrant.
                Sector entSec = Work.GalaxyMap.GetEnterpriseSector(out curQuad);

                if ((DestCourse.HasValue == false) || (DestDistance.HasValue == false))
                {
                    error = "Course or distance not set";
                    return false;
                }


                if (Course.SetDestFromCourse(curQuad, entSec, DestCourse.Value, DestDistance.Value, aIsImpulse, true, 
                                             out endQu, out endLoc, out error) == false)
                {
                    // On failure an error is shown only when one was given. On success a non-null
                    // error is shown as a warning and the move goes ahead.
                    if (error != null) ResultBox.ShowError(error);

                    return false;
                }

                if (error != null) ResultBox.ShowWarning(error);


                // destination is the same as the current location
                if ((endLoc.Row == entSec.Row) && (endLoc.Col == entSec.Col) && (endQu.Row == curQuad.Row) && (endQu.Col == curQuad.Col))
                {
                    return false;
                }

                // Saves the computed end point as the destination, replacing the course-only form.
                DestSec = endLoc;
                DestQuad = endQu;
            }
            return true;
        }

        /// <summary>
        /// Needs both quadrant and sector. It recomputes course and distance from the ship's
        /// current position, refuses when an object blocks the path, then lets SetMoveBtns decide
        /// on Go.
        /// </summary>
        private void SetMoveBtnsFromAngle()
        {
            Quadrant    curQuad;
            Sector      curSec = Work.GalaxyMap.GetEnterpriseSector(out curQuad);

            String err = null;

            if ((DestQuad == null) || (DestSec == null))
            {
                SetMoveBtns(false, 0.0);

                return;
            }


            Double toDestAngle;
            Double toDestDistance;

            // A failed calculation disables Go and shows the error, or a default text when none
            // was given.
            if (!Course.CalcAngleDistFromDestLoc(curQuad,curSec, DestQuad,DestSec, out toDestAngle, out toDestDistance, out err))
            {
                SetMoveBtns(false, 0.0);

                ResultBox.ShowError(err ?? "Unable to calculate destination");

                return;
            }

            Sector blockCurrSec;
            Sector blockHitSec;

            if (Course.BlockedByObject(curQuad, curSec, toDestAngle, toDestDistance, out blockCurrSec, out blockHitSec, out err))
            {
                SetMoveBtns(false, 0.0);

                ResultBox.ShowError(err ?? "Unable to calculate destination");

                return;
            }

            // The recomputed values replace any course and distance from SetData, so the cost
            // labels use the true distance.
            DestCourse = toDestAngle;
            DestDistance = toDestDistance;
            distanceLbl.Content = toDestDistance.ToString("0.00");

            SetMoveBtns(Quadrant.IsDifferentQuad(curQuad,DestQuad), DestDistance.Value);

        }

        private void SetMoveBtns(Boolean aIsDiffQuad, Double aDistance)
        {
            // A distance under 0.01 means the ship is already there, so Go stays disabled.
            if (aDistance < 0.01)
            {
                DisableAll();
                return;
            }


            ShipItem        ent   = Work.Ships.GetEnterprise();
            EquipmentItem   impulse = Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.IMPULSE_DRIVE);
            EquipmentItem   warp  = Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.WARP_DRIVE);
            Int32           max   = EquipmentItem.GetMaxWarp(warp);

            // Without a navigation lock a jump to another quadrant keeps the Go button disabled and
            // the reason is shown.
            if (aIsDiffQuad && ent.HasLockon(out String error) == false)
            {
                DisableAll();
                ResultBox.ShowWarning("Galactic Navigation unavailable due to: " + error);
                return;
            }

            // Otherwise the speed bar sets Go for its current speed: impulse within the
            // quadrant, warp to another one.
            spdScrollBar.UpdateValues(aIsDiffQuad);
        }

        private void DisableAll()
        {
            moveWarpBtn.IsEnabled = false;
        }

        /// <summary>
        /// Shows energy and stardate cost only while the move button is enabled and clears both
        /// labels otherwise. Distance is scaled by ten, as in FillTimeEnergyLabels, and time is
        /// converted from ticks to stardates with one decimal.
        /// </summary>
        public static void WarpHelp(Int32 aWarpFactor, Button aMoveWarpBtn, Double aDistance, Label aHelpwLbl1, Label aHelpwLbl2)
        {
            if (aMoveWarpBtn.IsEnabled == true)
            {
                SrScanControl.BasicEnergyTimeCost(aWarpFactor, aDistance*10, out int e, out int t);

                aHelpwLbl1.Content = e + " Energy";
                aHelpwLbl2.Content = DorvaLix.Utility.TicksToStardates(t).ToString("0.0") + " Stardates";
            }
            else
            {
                aHelpwLbl1.Content = "";
                aHelpwLbl2.Content = "";
            }
        }
        #endregion Right Side

    }
}
