/*
 * Implements the ship's weapons, movement and repair panel as a WPF user control. A host calls
 * Init to supply callbacks and the short-range scan control. It then calls SetData to choose which
 * tabs are enabled and to store a destination, given either as quadrant and sector or as course
 * and distance. Finally it calls FillShipMove to fill the labels, scroll bars and buttons.
 * Scroll-bar changes rewrite DestDistance and refresh the destination label, move buttons and
 * energy/time labels. Each action button first hides the panel through the select-right-side
 * callback, then hands off to the scan control, the repair callback or a movement callback, all of
 * which act on the shared game state in Work.
 */
namespace ClassicTrek {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using NLog;

    using DorvaLix;

    using WpfGameLib;

    using CommonLib;

    using static DorvaLix.Utility;


    /// <summary>
    /// Interaction logic for ShipMoveControl.xaml
    /// </summary>
    public partial class ShipMoveControl : UserControl {
        #region Private Instance Variables

        /// <summary>
        /// Logger for this class
        /// </summary>
        static private Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Packuri of image file
        /// </summary>
        const string packPathO = "pack://application:,,,/images/lrout.png";

        /// <summary>
        /// Action for handling wait state
        /// </summary>
        private Action<Object> mHandleWaitState = null;

        /// <summary>
        /// Set only by the two-argument Init overload.
        /// </summary>
        private MainWindow mWindow = null;
        /// <summary>
        /// These callbacks are static, so every instance uses whichever set the last eight-argument
        /// Init call supplied; invoking one before that call throws a NullReferenceException.
        /// </summary>
        private static Action<int> mPassTime = null;
        private static Action<string, Brush> mAddMessage = null;
        /// <summary>
        /// Every call in this control passes 'l', ControlArea.NONE, four nulls and IsManual, which
        /// the handlers use to dismiss this panel before acting.
        /// </summary>
        private static Action<Char, ControlArea, Quadrant, Sector, double?, double?, Boolean> mSelectRightSide = null;
        private static Action mRepairBtnRtn = null;
        private static Func<Sector, Boolean> mDoMovement = null;
        private static Func<Quadrant, Sector, int, Boolean> mDoWarpMovement = null;
        private SrScanControl mSrScan = null;

        /// <summary>
        /// Destination state read by the move and fire handlers. SetData fills it, the distance
        /// scroll bar overwrites DestDistance, and SuccessCourseToDestination and
        /// SetMoveBtnsFromAngle can fill DestQuad and DestSec from course and distance.
        /// </summary>
        public Quadrant DestQuad;
        public Sector DestSec;
        public double? DestCourse;
        public double? DestDistance;
        public Boolean IsManual;
        /// <summary>
        /// Reset to NONE by FillShipMove and by Cancel, and set by each fire button before
        /// launching.
        /// </summary>
        public EquipmentItem.EquipmentType ChosenEquipmentType;

        private ControlArea mControlArea = ControlArea.NONE;

        /// <summary>
        /// In SetData, ALL enables all three tabs and NONE enables none.
        /// </summary>
        public enum ControlArea { WEAPON, MOVE, REPAIR, ALL, NONE};

        #endregion Private properties

        /// <summary>
        /// Both scroll bars get their own value-changed handler, the Go-button enabler and the
        /// IsDifferentQuad test, and differ only in the "d" or "s" format tag.
        /// </summary>
        public ShipMoveControl() {
            InitializeComponent();
            this.mSrScan = null;
            this.ChosenEquipmentType = EquipmentItem.EquipmentType.NONE;
            this.distanceScrollBar.Init(this.distancescrollbar_ValueChanged, EnableGoButton, this.IsDifferentQuad, "d", null, null);
            this.spdScrollBar.Init(this.speedscrollbar_ValueChanged, EnableGoButton, this.IsDifferentQuad, "s", null, null);
        }

        /// <summary>
        /// Must run before any button handler, because those handlers invoke the static callbacks
        /// and mSrScan without checking them for null.
        /// </summary>
        public void Init(Action<Object> aHandleWaitState, Action<int> aPassTime, Action<Char, ControlArea, Quadrant, Sector, double?, double?, Boolean> aSelectRightSide, Action<String, Brush> aAddMessage,
                            Action aRepairBtnRtn, Func<Sector, Boolean> aDoMovement, 
                         Func<Quadrant, Sector, int, Boolean>  aDoWarpMovement, SrScanControl aSrScan) {
            this.mHandleWaitState = aHandleWaitState;
            this.mSrScan = aSrScan;
            mPassTime = aPassTime;
            mAddMessage = aAddMessage;
            mSelectRightSide = aSelectRightSide;
            mRepairBtnRtn = aRepairBtnRtn;
            mDoMovement = aDoMovement;
            mDoWarpMovement = aDoWarpMovement;
        }

        /// <summary>
        /// Runs the handler through the exception-logging wrapper, passing the click position
        /// relative to this control as its single argument.
        /// </summary>
        private void Gc_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            WglUtility.Arg1ExceptionLogging(this.LeftButtonUpAction, e.GetPosition(this), "Gc_MouseLeftButtonUp", "Left Mouse Click");
        }
        /// <summary>
        /// Checks run in this order: a missing position, the global IgnoreEvents flag, the quadrant
        /// lookup, and a warp drive at level WEAK or better. Only after all four pass does the warp
        /// start.
        /// </summary>
        private void LeftButtonUpAction(Object arg1) {
            // The as-cast gives null when the argument is not a boxed Point.
            Point? pos = arg1 as Point?;
            if (pos == null) {
                ResultBox.ShowError("LeftButtonUpAction: null argument");
                return;
            }
            if (Utility.IgnoreEvents) {
                return;
            }
            String errmsg;
            Quadrant clquad = this.GetCurrentQuadrantByMouseCoordinate(pos.Value, out errmsg);
            if (clquad == null) {
                // A failed lookup with no message returns silently.
                if (errmsg != null) {
                    ResultBox.ShowError("LeftButtonUpAction: " + errmsg);
                }
                return;
            }
            EquipmentItem equip = Utility.Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.WARP_DRIVE);
            if (equip == null || equip.EquipLevelValue < EquipmentItem.EquipLevelType.WEAK) {
                ResultBox.ShowError("Warp Drive is inoperative.");
                return;
            }
            DoLrWarpMovement(clquad);
        }

        /// <summary>
        /// Tab priority is movement (index 1), then weapons (index 0), then repair (index 2). For
        /// example, ALL selects the movement tab. NONE enables no tab and leaves the selected index
        /// unchanged.
        /// </summary>
        internal void SetData(ControlArea aArea, Quadrant aQd, Sector aSec, double? aCourse, double? aDistance, Boolean aIsManual) {
            mControlArea = aArea;
            this.weaponsTab.IsEnabled = aArea == ControlArea.WEAPON || aArea == ControlArea.ALL;
            this.movementTab.IsEnabled = aArea == ControlArea.MOVE || aArea == ControlArea.ALL;
            this.repairTab.IsEnabled = aArea == ControlArea.REPAIR || aArea == ControlArea.ALL;
            this.IsManual = aIsManual;
            if (this.movementTab.IsEnabled) {
                this.tabControl.SelectedIndex = 1;
            } else if (this.weaponsTab.IsEnabled) {
                this.tabControl.SelectedIndex = 0;
            } else if (this.repairTab.IsEnabled) {
                this.tabControl.SelectedIndex = 2;
            }
            this.DestQuad = aQd;
            this.DestSec = aSec;
            this.DestCourse = aCourse;
            this.DestDistance = aDistance;
            // A course with no distance gets 0.1, so the later code always has both values. For
            // example, course 90 with a null distance is treated as 0.1 at 90.
            if (this.DestCourse != null && this.DestDistance == null) { this.DestDistance = 0.1; }
        }

        private Quadrant GetCurrentQuadrantByMouseCoordinate(Point aPosition, out String errmsg) {
            errmsg = "Position " + aPosition.ToString() + " not found";
            return null;
        }

        /// <summary>
        /// Energy is checked and deducted first. If that check refuses the warp, no wait state is
        /// raised. The arrival sector is always 5,5 of the target quadrant, and the message reports
        /// the energy that was used.
        /// </summary>
        private void DoLrWarpMovement(Quadrant aQu) {
            int consumed;
            if (!CheckDeductEnergyForWarpMovement(Work.GalaxyMap.GetEnterpriseLocation(), aQu, out consumed)) {
                return;
            }
            String msg = "(" + consumed + " energy expended)";
            WaitStateWithArg wa = new WaitStateWithArg(WaitState.HLRWARPLIST, mSrScan, aQu, aQu.GetSector(5, 5), msg, null, null, null, null, null, null);
            mHandleWaitState(new WaitStateWithArgList(wa, null, null, null, null, null, null, null, null, null));
        }

        /// <summary>
        /// Time passes only after the energy check, so a warp refused for lack of energy advances
        /// neither the pass-time callback nor Work.mStardate. Example: distance 2.5 gives 500
        /// energy and 25 time units. With a modifier of 2.0 the cost becomes 250. The ship needs
        /// strictly more energy than the cost, so 250 energy against a cost of 250 is refused.
        /// </summary>
        public static Boolean CheckDeductEnergyForWarpMovement(Quadrant aFrom, Quadrant aTo, out int consumed) {
            double distance = DistanceBetweenPoints(aFrom.Col, aFrom.Row, aTo.Col, aTo.Row);
            consumed = (int)(distance * 200);  //200 energy per LY each warp == 1
            int stardateBoost = (int)(distance * 10);
            ShipItem enterprise = Work.Ships.GetEnterprise();

            double wfactor = Work.GetShipActivityModifier(enterprise, null, ShipActivity.WARP_MOVE);
            // Multiplying by the reciprocal means a modifier above 1 lowers the cost and one below
            // 1 raises it, and the int cast truncates. For example, 500 with a modifier of 0.8
            // becomes 625.
            consumed = (int)(consumed * (1.0 / wfactor));  //use reciprocal
            if (enterprise == null || enterprise.EnergyValue <= consumed) {
                ResultBox.ShowError("Not enough energy for warp engines (" + consumed + ").");
                return false;
            }

            // The boost returned here, which may differ from the distance-based one, is the value
            // that both the pass-time callback and the stardate receive.
            stardateBoost = Work.Activities.CheckWarpMiracle(stardateBoost, mAddMessage);

            mPassTime(stardateBoost);
            Work.mStardate += stardateBoost;  //we need both updates
            enterprise.EnergyValue -= consumed;
            return true;
        }

        /// <summary>
        /// Set up the enter/repair panel and the ship move tab
        /// </summary>
        public void FillShipMove() {
            // The steps run in this order: clear the weapon choice, fill the battle and repair
            // tabs, set the distance thumb, set the speed thumb, then refresh the destination
            // label and the move buttons.
            this.ChosenEquipmentType = EquipmentItem.EquipmentType.NONE;
            ShipItem enterprise = Work.Ships.GetEnterprise();
            // Only used to pick the wording of the repair prompt.
            Int32 klingonCount = Work.GalaxyMap.GetEnterpriseLocation().GetKlingonCount();
            this.FillBattleTab(enterprise);
            this.FillRepairTab(enterprise, klingonCount);
            // The distance is formatted with two decimals and the invariant culture, so 2.5
            // becomes "2.50". A missing distance shows "0.10".
            this.distanceScrollBar.SetThumbValue(this.DestDistance?.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) ?? "0.10");
            Boolean? diffquad;
            // The speed thumb is set only when the destination can be resolved: to the maximum
            // warp when the destination is in another quadrant, and to "0" when it stays in this
            // one. Otherwise the thumb keeps its previous value.
            if ((diffquad = IsDifferentQuad(this.DestCourse, this.DestDistance)) != null) {
                Int32 maxwarp = EquipmentItem.GetMaxWarp(Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.WARP_DRIVE));
                String maxWarpThumb = "0.0" + maxwarp.ToString();
                this.spdScrollBar.SetThumbValue(diffquad.Value ? maxWarpThumb : "0");
            }
            this.FillDestLabel();
            this.SetMoveBtnsFromAngle();
        }

        /// <summary>
        /// Passed to both scroll bars so that they can switch the Go button on and off.
        /// </summary>
        private void EnableGoButton(Boolean aValue) {
            this.moveWarpBtn.IsEnabled = aValue;
        }

        /// <summary>
        /// The scroll value is in hundredths, so 250 sets DestDistance to 2.5. The label and move
        /// buttons are refreshed before the speed check, so they update even when the quadrant test
        /// returns null.
        /// </summary>
        private void distancescrollbar_ValueChanged(Int32 aValue) { 
            this.DestDistance = aValue / 100.0;
            this.FillDestLabel();
            this.SetMoveBtnsFromAngle();
            Double curwarp = this.spdScrollBar.GetThumbValue();
            Boolean? isDiffQuad;
            if ((isDiffQuad = IsDifferentQuad(this.DestCourse, this.DestDistance)) == null) { return; }
            Boolean diffq = isDiffQuad.Value;
            // The speed thumb is reset only when it contradicts the destination: warp 0 for a trip
            // to another quadrant, or a warp above 0 for a trip inside this quadrant. In every
            // other case the scroll bar only updates its values.
            if ((diffq && curwarp == 0.0) || (!diffq && curwarp > 0)) {
                Int32 maxWarp = EquipmentItem.GetMaxWarp(Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.WARP_DRIVE));
                String maxWarpThumb = "0.0" + maxWarp.ToString();
                this.spdScrollBar.SetThumbValue(diffq ? maxWarpThumb : "0");
            } else {
                this.spdScrollBar.UpdateValues(diffq);
            }
        }

        private void speedscrollbar_ValueChanged(Int32 aValue) {
            this.FillTimeEnergyLabels(aValue);
        }

        /// <summary>
        /// Uses 0.1 when no distance is set, and passes the distance times ten to the cost routine.
        /// For example, 2.5 becomes 25, the same tenfold factor the warp energy check uses for
        /// time.
        /// </summary>
        private void FillTimeEnergyLabels(Int32 aWarpFactor) {
            Double distance = this.DestDistance == null ? 0.1 : this.DestDistance.Value;
            Int32 energy;
            Int32 time;
            SrScanControl.BasicEnergyTimeCost(aWarpFactor, distance * 10.0, out energy, out time);
            this.spdScrollBar.SetEnergyTimeLabels(energy, time);
        }

        /// <summary>
        /// Fill in the destination label depending on values of DestQuad, DestSec, DestCourse, DestDistance
        /// </summary>
        private void FillDestLabel() {
            // Priority is quadrant plus sector, then sector alone, then the course angle (only
            // when a distance is also set), and finally "?".
            if (this.DestQuad != null && this.DestSec != null) {
                this.labelmDest.Content = this.DestQuad.ToShortString() + "    " + this.DestSec.ToShortString();
            } else if (this.DestSec != null) {
                this.labelmDest.Content = this.DestSec.ToShortString();
            } else if (this.DestCourse != null && this.DestDistance != null) {
                this.labelmDest.Content = "Angle " + Course.GetDegreeAngleString((Double)this.DestCourse);
            } else {
                this.labelmDest.Content = "?";
            }
        }

        /// <summary>
        /// Fill in the labels on the repair panel
        /// </summary>
        /// <param name="enterprise">Enterprise object</param>
        /// <param name="klingonCount">Number of Klingons in quadrant</param>
        private void FillRepairTab(ShipItem enterprise, Int32 klingonCount) {
            if (enterprise == null) return;
            // When any Klingons are present the repair takes 1 startick; otherwise it takes 3.
            this.labelr1.Content = klingonCount > 0 ? "Conduct battle repairs in space for 1 startick?" : "Conduct repairs in space for 3 starticks?";
        }

        /// <summary>
        /// Fill in the label for the battle control.
        /// </summary>
        /// <param name="enterprise">Enterprise object.</param>
        private void FillBattleTab(ShipItem enterprise) {
            // eqlist is built in the same order as the combo items, so a combo index is also a
            // list index. It is stored in the combo's Tag for otherFireBtn_Click.
            List<EquipmentItem> eqlist = new List<EquipmentItem>();
            this.weaponCb.Items.Clear();
            // Phasers and torpedoes get their own buttons and never enter the combo. Any other
            // weapon is listed only with a quantity of at least 1 and a level of at least
            // WEAK.
            foreach (EquipmentItem equipitem in enterprise.EquipmentValue) {
                if (!equipitem.IsWeapon()) { continue; }
                if (equipitem.EquipTypeValue == EquipmentItem.EquipmentType.PHASERS) {  //just about the only special case for enterprise
                    // Phasers need at least 500 energy and a level of WEAK or better.
                    this.firePhaserBtn.IsEnabled = enterprise.EnergyValue < 500 || equipitem.EquipLevelValue < EquipmentItem.EquipLevelType.WEAK ? false : true;
                    this.firePhaserBtn.Background = this.firePhaserBtn.IsEnabled ? Brushes.Red : Brushes.Gray;
                } else if (equipitem.EquipTypeValue == EquipmentItem.EquipmentType.TORPEDOES) {
                    EquipmentItem inventory = enterprise.EquipmentValue.GetEquipType(EquipmentItem.EquipmentType.TORPEDOES);
                    // When the torpedo lookup returns null, the lifted comparison is false and the
                    // button is disabled.
                    this.fireTorpedoBtn.IsEnabled = inventory?.QuantityValue >= 1 && equipitem.EquipLevelValue >= EquipmentItem.EquipLevelType.WEAK;
                    this.fireTorpedoBtn.Background = this.fireTorpedoBtn.IsEnabled ? Brushes.Red : Brushes.Gray;
                } else if (equipitem.QuantityValue < 1 || equipitem.EquipLevelValue < EquipmentItem.EquipLevelType.WEAK) { //cannot use equipment
                    continue; //skip
                } else { 
                    this.weaponCb.Items.Add(equipitem.NameValue + " (" + equipitem.QuantityValue + ")");
                    eqlist.Add(equipitem);
                }
            }
            this.weaponCb.Tag = eqlist;
            // The generic fire button is enabled only when at least one other weapon made it into
            // the list.
            this.fireOtherBtn.IsEnabled = eqlist.Count < 1 ? false : true;
            this.fireOtherBtn.Background = this.fireOtherBtn.IsEnabled ? Brushes.Red : Brushes.Gray;
            // Selecting the first entry gives the fire handler a valid index as soon as any weapon
            // is listed.
            if (this.weaponCb.Items.Count > 0) { this.weaponCb.SelectedIndex = 0; }
        }

        /// <summary>
        /// Sets only the wait-state handler and the window. It leaves mSrScan and the static
        /// callbacks untouched.
        /// </summary>
        public void Init(Action<Object> aHandleWaitState, MainWindow aWindow) {
            this.mHandleWaitState = aHandleWaitState;
            this.mWindow = aWindow;
        }

        private void otherFireBtn_Click(object sender, RoutedEventArgs e) {
            List<EquipmentItem> equiplist = this.weaponCb.Tag as List<EquipmentItem>;
            // With no selection or no list in the Tag, the choice becomes NONE. The panel is still
            // dismissed, but nothing is launched.
            if (this.weaponCb.SelectedIndex < 0 || equiplist == null) {
                this.ChosenEquipmentType = EquipmentItem.EquipmentType.NONE;
            } else {
                this.ChosenEquipmentType = equiplist[this.weaponCb.SelectedIndex].EquipTypeValue;
            }
            mSelectRightSide('l', ControlArea.NONE, null, null, null, null, this.IsManual);
            if (this.ChosenEquipmentType == EquipmentItem.EquipmentType.NONE) { return; }
            this.mSrScan.DoLaunchWeapon(this.DestSec, this.DestCourse, this.ChosenEquipmentType);
        }

        private void phaserFireBtn_Click(object sender, RoutedEventArgs e) {
            this.ChosenEquipmentType = EquipmentItem.EquipmentType.PHASERS;
            mSelectRightSide('l', ControlArea.NONE, null, null, null, null, this.IsManual);
            this.mSrScan.DoLaunchWeapon(this.DestSec, this.DestCourse, this.ChosenEquipmentType);
        }

        private void torpFireBtn_Click(object sender, RoutedEventArgs e) {
            this.ChosenEquipmentType = EquipmentItem.EquipmentType.TORPEDOES;
            mSelectRightSide('l', ControlArea.NONE, null, null, null, null, this.IsManual);
            this.mSrScan.DoLaunchWeapon(this.DestSec, this.DestCourse, this.ChosenEquipmentType);
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e) {
            this.ChosenEquipmentType = EquipmentItem.EquipmentType.NONE;
            mSelectRightSide('l',  ControlArea.NONE , null, null, null, null, this.IsManual);
        }

        private void repairBtn_Click(object sender, RoutedEventArgs e) {
            mSelectRightSide('l', ControlArea.NONE, null, null, null, null, this.IsManual);
            mRepairBtnRtn();
        }

        /// <summary>
        /// Warp 0 means impulse, and SuccessCourseToDestination treats it that way when it resolves
        /// a course.
        /// </summary>
        private void moveImpulseBtn_Click(object sender, RoutedEventArgs e) {
            this.CheckWarpMove(0);            
        }

        private void warp4Btn_Click(object sender, RoutedEventArgs e) {
            this.CheckWarpMove(4);
        }

        private void warpBtn_Click(object sender, RoutedEventArgs e) {
            // The thumb value is cast to Int32, which truncates toward zero.
            Int32 warpfact = (Int32)this.spdScrollBar.GetThumbValue();
            this.CheckWarpMove(warpfact);
        }

        private void warp6Btn_Click(object sender, RoutedEventArgs e) {
            this.CheckWarpMove(6);
        }

        private void warp8Btn_Click(object sender, RoutedEventArgs e) {
            this.CheckWarpMove(8);
        }

        /// <summary>
        /// Dismisses the panel, resolves the destination, then uses the warp callback for a
        /// different quadrant and the in-quadrant callback otherwise. Wreckage is explored only
        /// when the chosen callback returns true and the destination sector has a wreck. Course
        /// warnings are shown only when IsManual is false.
        /// </summary>
        private void CheckWarpMove(Int32 aWarp) {
            mSelectRightSide('l', ControlArea.NONE, null, null, null, null, this.IsManual);
            Quadrant curQuad = Work.GalaxyMap.GetEnterpriseLocation();
            if (!this.SuccessCourseToDestination(curQuad, aWarp == 0, !this.IsManual)) {
                return;
            }
            if (Quadrant.IsDifferentQuad(curQuad, this.DestQuad)) {
                if (mDoWarpMovement(this.DestQuad, this.DestSec, aWarp) && DestSec.HasWreck()) {
                    this.mSrScan.ExploreWreckage(this.DestSec, "wreckage", "survivor");
                }
            } else {
                if (mDoMovement(this.DestSec)) {
                    if (DestSec.HasWreck()) {
                        this.mSrScan.ExploreWreckage(this.DestSec, "wreckage", "survivor");
                    }
                }
            }
        }

        /// <summary>
        /// Check if there's a destination compatible with the setting.  If not, prompt to reset it.
        /// </summary>
        /// <param name="curQuad">Current quadrant.</param>
        /// <param name="aIsImpulse">True if moving with impulse engines</param>
        /// <param name="aGiveWarning">True to give warnings about the course</param>
        /// <returns>True if destination set, false otherwise (didn't change).</returns>
        private Boolean SuccessCourseToDestination(Quadrant curQuad, Boolean aIsImpulse, Boolean aGiveWarning) {

            // An existing DestSec is used as it is and returns true without a check. Only a
            // sector-less destination is computed from course and distance, and only when both are
            // set.
            if (this.DestSec == null) {
                Quadrant entQuad;
                Sector curSec = Work.GalaxyMap.GetEnterpriseSector(out entQuad);
                if (this.DestCourse == null || this.DestDistance == null) {
                    return false;
                }
                String errmsg;
                Quadrant destq;
                Sector dests;
                Boolean success = Course.SetDestFromCourse(entQuad, curSec, (Double)this.DestCourse, (Double)this.DestDistance, aIsImpulse, aGiveWarning, out destq, out dests, out errmsg);
                if (success == false) {
                    // A failure with a message shows an error. A success that still carries a
                    // message shows it as a warning.
                    if (errmsg != null) {
                        ResultBox.ShowError(errmsg);
                    }
                    return false;
                } else if (errmsg != null) {
                    ResultBox.ShowWarning(errmsg);
                }
                // For example, a distance too short to leave the ship's own quadrant and sector
                // maps back to the current location, so nothing is moved.
                if ((destq.Col == entQuad.Col && destq.Row == entQuad.Row) && (dests.Col == curSec.Col && dests.Row == curSec.Row)) {
                    return false; // so if latest settings result in no change, refuse to do anything
                }
                // Storing the result means later calls take the DestSec branch above and do not
                // recompute it.
                this.DestSec = dests;
                this.DestQuad = destq;
            }
            return true;
        }

        /// <summary>
        /// Work out course and distance to the destination and set the move buttons of the ship move panel.
        /// </summary>
        private void SetMoveBtnsFromAngle() { 
            Boolean? isDiffQuad;
            Quadrant curQuad;
            Sector curSec = Work.GalaxyMap.GetEnterpriseSector(out curQuad);
            Double course;
            Double distance;
            String errmsg;
            // Without both course and distance, the course and distance are derived from DestQuad
            // and DestSec. A sector given alone is assumed to lie in the current quadrant, and
            // DestQuad is written to match.
            if (this.DestCourse == null || this.DestDistance == null) {
                if(this.DestQuad == null && this.DestSec != null) {
                    this.DestQuad = curQuad;
                }
                if(!Course.CalcAngleDistFromDestLoc(curQuad, curSec, this.DestQuad, this.DestSec, out course, out distance, out errmsg)) {
                    this.SetMoveBtns(false, 0.0);
                    ResultBox.ShowError("Unable to calculate course");
                    return;
                }
            } else {
                course = this.DestCourse.Value;
                distance = this.DestDistance.Value;
            }
            // Even when course and distance were just computed from the location, the quadrant
            // test repeats the forward calculation from them.
            if ((isDiffQuad = IsDifferentQuad(course, distance)) == null) {
                this.SetMoveBtns(false, 0.0);
                ResultBox.ShowError("Unable to calculate destination");
                return;
            }
            this.SetMoveBtns(isDiffQuad.Value, distance);
        }

        /// <summary>
        /// Find whether the current Dest settings put it into a new quadrant.
        /// </summary>
        /// <returns>null if cannot find</returns>
        public Boolean? IsDifferentQuad() {
            return IsDifferentQuad(this.DestCourse, this.DestDistance);
        }

        /// <summary>
        /// Returns null when either input is missing, when the forward calculation fails, or when
        /// it yields no quadrant or sector. Otherwise it compares the ship's quadrant with the
        /// resulting one.
        /// </summary>
        public static Boolean? IsDifferentQuad(Double? aDestCourse, Double? aDestDistance) {
            Quadrant quad = null;
            Quadrant destQuad = null;
            Sector destSec = null;
            // When Work is null the null-conditional skips the whole chain, so quad and curSec
            // stay null.
            Sector curSec = Work?.GalaxyMap.GetEnterpriseSector(out quad);
            String err = null;
            if (aDestCourse == null || aDestDistance == null) {
                return null;
            }
            if (!Course.CalcDestLocFromAngleDist(quad, curSec, (Double)aDestCourse, (Double)aDestDistance, out destQuad, out destSec, out err)) {
                return null;
            } else if (destQuad == null || destSec == null) {
                return null;
            }
            return Quadrant.IsDifferentQuad(quad, destQuad);
        }

        /// <summary>
        /// Set the Move Warp and Move Using Impulse buttons depending on whether the destination is in a new quadrant and / or invalid.
        /// </summary>
        /// <param name="aIsDiffQuad">Whether new destination is in different quadrant than enterprise.</param>
        /// <param name="aDistance">Distance to dest or zero if no new destination.</param>
        private void SetMoveBtns(Boolean aIsDiffQuad, Double aDistance) {
            // Distances below 0.01 return early, before any status label is updated.
            if (aDistance < 0.01) {
                this.DisableAll(true, true);
                return;
            }
            EquipmentItem impulseequip = Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.IMPULSE_DRIVE);
            EquipmentItem warpequip = Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.WARP_DRIVE);
            // The maximum warp is shown in the label below, next to the drive's level text.
            Int32 warp = EquipmentItem.GetMaxWarp(warpequip);
            this.wstatusLbl2.Content = EquipmentItem.ToLevelString(warpequip.EquipLevelValue);
            // Below the maximum level the status shows DarkKhaki, or DarkRed if inoperative. At
            // the maximum level it shows black.
            if (warpequip.EquipLevelValue < warpequip.EquipMaxLevelValue) {
                if (warpequip.EquipLevelValue == EquipmentItem.EquipLevelType.INOPERATIVE) {
                    this.wstatusLbl2.Foreground = Brushes.DarkRed;
                } else {
                    this.wstatusLbl2.Foreground = Brushes.DarkKhaki;
                }
            } else { 
                this.wstatusLbl2.Foreground = Brushes.Black;
            }
            this.wstatusLbl3.Content = "Max Warp Factor " + warp;
            this.istatusLbl2.Content = EquipmentItem.ToLevelString(impulseequip.EquipLevelValue);
            if (impulseequip.EquipLevelValue < impulseequip.EquipMaxLevelValue) {
                if (impulseequip.EquipLevelValue == EquipmentItem.EquipLevelType.INOPERATIVE) {
                    this.istatusLbl2.Foreground = Brushes.DarkRed;
                } else {
                    this.istatusLbl2.Foreground = Brushes.DarkKhaki;
                }
            } else {
                this.istatusLbl2.Foreground = Brushes.Black;
            }
            // Impulse is always labelled as usable only inside the current quadrant.
            this.istatusLbl3.Content = "Only in Quadrant";
            ShipItem enterprise = Work.Ships.GetEnterprise();
            if (!aIsDiffQuad) {  //movement inside quadrant
                this.DisableAll(true, true);
            } else {  //movement to another quadrant 
                this.DisableAll(true, true);
            }
        }

        private void DisableAll(Boolean aDisableImpulse, Boolean aDisableWarp) { 
        }
    }
}
