/*
 * Draws the short-range scan of the quadrant that holds the Enterprise and turns left clicks on it
 * into game actions: setting a course, moving, opening the weapon panel, docking, and searching
 * planets, scouts and wrecks. Init must run first, since every action reports through the
 * callbacks it stores. Most actions do not finish at once. They build a WaitStateWithArg, hand it
 * to mHandleWaitState, and the wait-state handler later calls back into the public Do methods such
 * as DoShipMovement, DoFirePhaser, DoFireTorpedo and DoDetonateWeapons. Each animation carries the
 * next state list as its ending. Game data lives in Utility.Work. Sprites and shapes on gc are
 * found again by name: "sec" plus row and column, AIM_ARC, ORDER_ELLIPSE, AIM_ELLIPSE, and the
 * weapon sprite names.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using CommonLib;
using ClassicTrek;
using NLog;
using DorvaLix;
using static DorvaLix.Utility;
using Point = System.Windows.Point;
using WpfGameLib;

namespace ClassicTrek
{
   // Interaction logic for SrScanControl.xaml
   public partial class SrScanControl : UserControl
   {
      /// <summary>
      /// Static, so every instance shares the last heading set by UpdateArc.
      /// </summary>
      private static double mAngleRad = 0.0;

      /// <summary>
      /// Receives every WaitStateWithArgList this control queues. It is also given to each sprite's
      /// SetEnding, so the end of an animation calls it with the list that continues the turn.
      /// </summary>
      private Action<Object> mHandleWaitState;
      private MainWindow mWindow;

      /// <summary>
      /// Command log that damage, casualty and destruction messages go to through AddEntry,
      /// coloured dark red for the Enterprise and black, red or blue otherwise.
      /// </summary>
      private CommandControl mCommand;
      /// <summary>
      /// Names handed to the weapon line and sprites. The phaser line is later found on gc and
      /// removed through the TaggedName of the sprite built from it.
      /// </summary>
      public const string PHASER_LINE = "phaserLine";
      public const string TORPEDO_IMAGE = "torpedoImage";
      public const string AIRBURST_IMAGE = "airburstImage";
      /// <summary>
      /// Each field holds only the most recent sprite of its kind and is replaced by every new
      /// shot, so DoDetonateWeapons and DoRemoveBurst act on the latest phaser line and burst only.
      /// </summary>
      private SpriteAnimatedSequenceImage mPhaserLine = null;
      private SpriteAnimatedSequenceImage mTorpedo = null;
      private SpriteAnimatedSequenceImage mAirburst = null;

      /// <summary>
      /// Callbacks stored by Init, used to refresh other panels after a change to the game state.
      /// mPassTime receives the number of ticks an action costs.
      /// </summary>
      private Action mSetStatusGrid;
      private Action mUpdateInventory;
      private Action mFillLrGalaxy;
      private Action mFillShipMove;
      private Action<int> mPassTime;
      private Action<string, Brush> mAddMessage;
      /// <summary>
      /// Arguments as used here: a mode character ('s' in every call), the panel area to open, a
      /// quadrant and a sector target, two optional doubles, and a flag. HandleEntClick passes the
      /// stored heading and 0.1 as the doubles, the same half-width in radians that UpdateArc
      /// draws.
      /// </summary>
      private Action<char, ShipMoveControl.ControlArea, Quadrant, Sector, double?, double?, bool> mSelectRightSide;
      private Action mDisplayShieldStrength;

      /// <summary>
      /// Rebuilt each time FillSector draws the Enterprise sector, so it always refers to the
      /// latest aim ellipse.
      /// </summary>
      private Ellipse mAimEllipse;

      public SrScanControl()
      {
         // Only a left-button release is listened for; presses, moves and right clicks reach
         // nothing in this control.
         InitializeComponent();
         this.gc.MouseLeftButtonUp += Gc_MouseLeftButtonUp;
      }

      // ====================================================================================
      public void Init(
         Action<Object> aHandleWaitState,
         MainWindow aWindow,
         Action aSetStatusGrid,
         Action aUpdateInventory,
         Action<int> aPassTime,
         Action<string, Brush> aAddMessage,
         Action aFillLrGalaxy,
         Action aFillShipMove,
         Action aDisplayShieldStrength,
         Action<char, ShipMoveControl.ControlArea, Quadrant, Sector, double?, double?, bool> aSelectRightSide,
         CommandControl aCommand)
      {
         // Must run before the control handles any click, since these callbacks are called without
         // null checks.
         mHandleWaitState = aHandleWaitState;
         mWindow = aWindow;
         mSetStatusGrid = aSetStatusGrid;
         mUpdateInventory = aUpdateInventory;
         mPassTime = aPassTime;
         mCommand = aCommand;
         mAddMessage = aAddMessage;
         mFillLrGalaxy = aFillLrGalaxy;
         mFillShipMove = aFillShipMove;
         mSelectRightSide = aSelectRightSide;
         mDisplayShieldStrength = aDisplayShieldStrength;
      }

      // ====================================================================================
      private void Gc_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
      {
         // The position is taken relative to this control and passed in boxed as a single object,
         // which LeftButtonUpAction unboxes back into a Point.
         WglUtility.Arg1ExceptionLogging( LeftButtonUpAction, e.GetPosition( this ), "Gc_MouseLeftButtonUp", "Left Mouse Click" );
      }

      // ====================================================================================
      private void LeftButtonUpAction( object arg1 )
      {
         // `as Point?` yields a value only for a boxed Point; any other argument, or null, leaves
         // pt null.
         Point? pt = arg1 as Point?;
         if ( pt == null )
         {
            ResultBox.ShowError( "LeftButtonUpAction: null argument" );
            return;
         }

         // Checked after argument validation, so a bad argument is still reported while events are
         // ignored.
         if ( Utility.IgnoreEvents )
            return;

         string errmsg;
         Point? offset;
         var gs = GetCurrentSectorByMouseCoordinate( pt.Value, out offset, out errmsg );
         if ( gs == null )
         {
            // A null errmsg means the point fell in no sector; that is ignored without a message.
            if ( errmsg != null )
               ResultBox.ShowError( "LeftButtonUpAction: " + errmsg );
            return;
         }

         // The Enterprise's sector, ship and quadrant are read once here, and every branch below
         // uses these same references.
         var enterSec = Utility.Work.GalaxyMap.GetEnterpriseSector();
         var ct = gs.GetContentType();
         var enter = Utility.Work.Ships.GetEnterprise();
         var enterQuad = Utility.Work.GalaxyMap.GetEnterpriseLocation();

         // Starbases are exempt from the range check, so a base can be clicked from anywhere in
         // the quadrant; the docking branch still demands adjacency.
         if ( !enterSec.InVisualRange( gs, enterQuad.IsNebula ) && ct != ShipItem.ContentType.FBASE )
         {
            ResultBox.Show( "Search Result", "Out of visual range" );
            return;
         }

         string reason;
         var haslockon = enter.HasLockon( out reason );
         // Without a lockon, only a click on the Enterprise itself or on a sector whose IsPlanet
         // holds gets past this check; everything else stops with the reason HasLockon gave.
         if ( !haslockon && ct != ShipItem.ContentType.ENTERPRISE && !gs.IsPlanet() )
         {
            ResultBox.ShowWarning( "Automatic systems unavailable due to: " + reason );
            return;
         }

         switch ( ct )
         {
            case ShipItem.ContentType.ENTERPRISE:
               HandleEntClick( pt.Value, enterSec );
               break;
            // Enemy ships and asteroids open the weapon area of the right-hand panel with the
            // clicked sector as target, and the ship-move panel is refreshed. No weapon is
            // launched from this method.
            case ShipItem.ContentType.KLINGON:
            case ShipItem.ContentType.KFRIGATE:
            case ShipItem.ContentType.KCOMMANDER:
            case ShipItem.ContentType.KSUPPLY:
            case ShipItem.ContentType.ASTEROID1:
               // - attempt to fire
               mSelectRightSide( 's', ShipMoveControl.ControlArea.WEAPON, null, gs, null, null, false );
               mFillShipMove();
               break;
            case ShipItem.ContentType.EMPTY:
               // - attempt to move: if lockon issue, do auto, otherwise ring up the scroll table
               if ( !haslockon )
               {
                  mSelectRightSide( 's', ShipMoveControl.ControlArea.MOVE, null, gs, null, null, true );
                  return;
               }
               else
               {
                  // DoMovement queues the move only after the drive, course, blocking and energy
                  // checks pass; its result is not needed here.
                  DoMovement( gs );
               }
               break;
            // Wrecks of every kind are treated alike: the ship moves onto them first, and they are
            // searched only if DoMovement accepted the move.
            case ShipItem.ContentType.WRECK:
            case ShipItem.ContentType.ENTWRECK:
            case ShipItem.ContentType.FRGWRECK:
            case ShipItem.ContentType.CMDWRECK:
            case ShipItem.ContentType.ADWRECK:
            case ShipItem.ContentType.PULSEWRECK:
               if ( !enter.HasLockon( out reason ) )
               {
                  mSelectRightSide( 's', ShipMoveControl.ControlArea.MOVE, null, gs, null, null, false );
                  return;
               }
               else
               {
                  // Wreckage is searched only when the move was accepted.
                  if ( DoMovement( gs ) )
                     ExploreWreckage( gs, "wreckage", "survivor" );
               }
               break;
            case ShipItem.ContentType.FBASE:
               // Adjacency is judged by the quadrant from the Enterprise id and the base's row and
               // column; a base one sector away in any direction allows docking.
               if ( enterQuad.EnterpriseNextTo( Utility.Work.mEnterpriseId, gs.Row, gs.Col ) )
               {
                  // Docking with Klingons present is an emergency rest and restores half the max
                  // shield (integer division: 250 gives 125). Otherwise it is a normal rest with
                  // full shields. IncrementShields caps at max.
                  if ( enterQuad.GetKlingonCount() > 0 )
                  {
                     enter.Rest( ShipItem.RestType.SB_COMBAT, mPassTime, mAddMessage );
                     IncrementShields( Utility.Work.mMaxShieldStrength / 2 );
                  }
                  else
                  {
                     enter.Rest( ShipItem.RestType.SB_PEACE, mPassTime, mAddMessage );
                     IncrementShields( Utility.Work.mMaxShieldStrength );
                  }

                  // After resting, the shield display, the quadrant drawing and the status grid
                  // are refreshed in that order before the docking notice is shown.
                  mDisplayShieldStrength();
                  FillCurrentQuad();
                  mSetStatusGrid();
                  ResultBox.Show( "Docking Order", "Docked with Starbase. Details in command window" );
               }
               else
                  ResultBox.Show( "Docking Order", "You must be adjacent to Starbase to dock." );
               break;
            case ShipItem.ContentType.COLONY1:
            case ShipItem.ContentType.PLANET1:
            case ShipItem.ContentType.EXPLORED1:
               // Colonies, unexplored and explored planets all go through ExplorePlanet, which
               // runs its own adjacency and Klingon checks.
               ExplorePlanet( enterQuad, gs );
               break;
            case ShipItem.ContentType.FEDSCOUT:
               ExploreScout( enterQuad, gs );
               break;
            case ShipItem.ContentType.STAR:
            case ShipItem.ContentType.REDSTAR:
            case ShipItem.ContentType.BLUESTAR:
               // Stars are refused outright; no move or search is attempted.
               ResultBox.ShowError( "You cannot move to an occupied sector." );
               break;
            // Content types with no case here, such as a black hole, ignore the click.
            default:
               break;
         }
      }

      /// <summary>
      /// Adds to the current shield and caps at max only; damage is passed in as a negative amount.
      /// </summary>
      private void IncrementShields( int aAmt )
      {
         // GetShieldDamage never returns more than the current strength, so the negative call from
         // DoDetonateWeapons cannot take the shields below zero.
         Utility.Work.mCurShieldStrength += aAmt;
         if ( Utility.Work.mCurShieldStrength > Utility.Work.mMaxShieldStrength )
            Utility.Work.mCurShieldStrength = Utility.Work.mMaxShieldStrength;
      }

      // ====================================================================================
      private void HandleEntClick( Point pt, Sector enterSec )
      {
         // diff is the distance in pixels between the click and the centre of the Enterprise
         // sector; it decides below whether a click confirms the course or re-aims.
         var cpt = enterSec.ToCenterPoint();
         var diff = Utility.DistanceBetweenPoints( pt.X, pt.Y, cpt.X, cpt.Y );
         // UpdateArc adds the order ellipse, so finding it means a heading was already set by an
         // earlier click.
         if ( gc.FindShape( Sector.ORDER_ELLIPSE, true ) == null )
         {
            // - enterprise is stationary, draw arc
            mAngleRad = UpdateArc( pt, enterSec );
         }
         else
         {
            // The order dot has a radius of 10, so a click within 10 pixels of the centre counts
            // as pressing it. Example: a click 25 pixels away redraws the arc and stores the new
            // heading instead of acting on the old one.
            if ( diff > 10 )
            {
               // - set new course
               mAngleRad = UpdateArc( pt, enterSec );
            }
            else
            {
               var enterShp = Utility.Work.Ships.GetEnterprise();
               var enterQuad = Utility.Work.GalaxyMap.GetEnterpriseLocation();
               var numKlng = enterQuad.GetKlingonCount();
               List<string> parms = new List<string>();

               // - executed an order, ORDER ellispe draggable
               mSelectRightSide( 's', ShipMoveControl.ControlArea.ALL, null, null, mAngleRad, 0.1, true );
               mFillShipMove();
            }
         }
      }

      // ====================================================================================
      private double UpdateArc( Point pt, Sector enterSec )
      {
         // aimRadius is 39, half of the 78 pixel aim ellipse drawn in FillSector.
         int aimRadius = 78 / 2;
         // o is the centre of the Enterprise sector, the pivot of both the arc and the order dot.
         Point o = enterSec.ToCenterPoint();
         // Screen y grows downward, so Atan2 gives 0 for a click to the right and π/2 for a click
         // straight below the centre; the result lies between -π and π.
         double angle = Math.Atan2( pt.Y - o.Y, pt.X - o.X );

         // A gold dot of radius 10 at the sector centre marks that a course is set; HandleEntClick
         // looks for it by name.
         Shape shp = CreateEllipse( Sector.ORDER_ELLIPSE, o,
            10,
            Brushes.Gold,
            Brushes.Black, 
            1 );
         // Each shape is removed by name before it is added, so repeated clicks leave only one.
         gc.RemoveShapeByName( Sector.ORDER_ELLIPSE );
         gc.Children.Add( shp );
         Panel.SetZIndex( shp, 12 );

         // The arc covers the heading plus and minus 0.1 radians, about 11.5 degrees in all, at
         // radius 32 with an 18 pixel stroke, so it sits inside the 39 pixel aim ring.
         Arc arc = new Arc()
         {
            Name = Sector.AIM_ARC,
            Center = o,
            StartAngle = angle - 0.1,
            EndAngle = angle + 0.1,
            Stroke = Brushes.Gold,
            StrokeThickness = 18,
            SmallAngle = true,
            Radius = aimRadius - 7
         };

         gc.RemoveShapeByName( Sector.AIM_ARC );
         gc.Children.Add( arc );
         Panel.SetZIndex( arc, 12 );

         // The caller stores this value in the static mAngleRad, which the next confirming click
         // hands to the right-hand panel.
         return angle;
      }

      // ====================================================================================
      private void ExploreScout( Quadrant qu, Sector gs )
      {
         // Beaming needs the Enterprise next to the scout; otherwise the scout stays and nothing
         // changes.
         if ( !qu.EnterpriseNextTo( Utility.Work.mEnterpriseId, gs.Row, gs.Col ) )
         {
            ResultBox.Show( "Transporter Order", "You must be adjacent to the ship to beam over." );
            return;
         }

         // Only a SRESCUE victory event turns the visit into a completed mission; without one the
         // scout is still removed below, with no message.
         var evt = Utility.Work.Victory.GetByEventId( EventItem.SpecEvent.SRESCUE );

         if ( evt != null )
         {
            // - found ship to complete mission!!!
            Utility.SoundManager.StartSound( Utility.SOUND_BRIDGE );
            List<string> msglst = new List<string>();
            // The scout's personnel are reshuffled and then merged into the Enterprise crew;
            // AddFoundPeople also writes the report lines into msglst.
            PersonnelList from = Treasure.GetScoutPersonnel();
            from.ReshuffleCrew();
            string term = "survivor(s)";
            var enter = Utility.Work.Ships.GetEnterprise();
            var crew = enter.PersonnelValue.GetCrew();
            Treasure.AddFoundPeople( enter, msglst, from, crew, term );
            // Two inserts at index 0 put the header first, then a blank line, then the crew lines.
            msglst.Insert( 0, "" );
            msglst.Insert( 0, "We have accomplished our mission here!\r\n" );

            ResultBox.Show( "Transporter Order", msglst );

            evt.IsCompleted = true;
            evt.IsSuccess = TriState.SUCCESS;
         }

         // Setting ContentId to -1 takes the scout off the map whether or not an event was found,
         // and both the quadrant and the long-range view are redrawn to show it.
         gs.ContentId = -1;
         FillCurrentQuad();
         mFillLrGalaxy();
      }

      // ====================================================================================
      private void ExplorePlanet( Quadrant qu, Sector gs )
      {
         // Set only when this planet is a victory objective; it decides below whether the sector
         // is cleared.
         bool missionComplete = false;

         if ( !qu.EnterpriseNextTo( Utility.Work.mEnterpriseId, gs.Row, gs.Col ) )
         {
            ResultBox.Show( "Transporter Order", "You must be adjacent to the planet to beam down." );
            return;
         }
         if ( qu.GetKlingonCount() > 0 )
         {
            ResultBox.Show( "Transporter Order", "You cannot beam down while Klingons are in the quadrant." );
            return;
         }

         // Three outcomes: a planet tied to an open event but not a victory objective turns the
         // party away; a victory objective completes the mission and is then searched; any other
         // planet is simply searched.
         var onMission = Utility.Work.Events.IsUncompletedEventPlanet( qu.Row, qu.Col, gs.Row, gs.Col );
         var victoryCondEvent = Utility.Work.Victory.IsObjectivePlanet( gs.Row, gs.Col );
         if ( onMission && victoryCondEvent == null )
         {
            ResultBox.ShowWarning( "Go away. Come back when you are needed!" );
            return;
         }
         else if ( victoryCondEvent != null )
         {
            // - found planet to complete mission!!!
            missionComplete = true;
            Utility.SoundManager.StartSound( Utility.SOUND_BRIDGE );
            ResultBox.Show( "Transporter Order", "We have accomplished our mission here!" );
            victoryCondEvent.IsCompleted = true;
            victoryCondEvent.IsSuccess = TriState.SUCCESS;
         }

         // The planet is searched with the wreck logic, with "applicant" as the word for people
         // found.
         ExploreWreckage( gs, "planet", "applicant" );
         // The ship record behind the sector becomes EXPLORED1, so the planet is drawn as explored
         // from now on; clicking it again still leads here.
         var shp = Utility.Work.Ships.GetId( gs.ContentId );
         shp.TypeValue = ShipItem.ContentType.EXPLORED1;

         // - if black hole present and mission success, mark space as explored
         if ( qu.GetBlackHoleCount() > 0 && missionComplete )
         {
            gs.ContentId = -1;
         }

         FillCurrentQuad();
         mFillLrGalaxy();
      }

      // ====================================================================================
      public void ExploreWreckage( Sector gs, string aTitle, string aTerm )
      {
         EquipmentList eql;
         // The number of finds depends on the sector type, and Acquire returns the crew,
         // equipment, energy and a found flag in one call.
         int count = Treasure.GetCountBySectorType( gs );
         Treasure.Acquire( gs.GetContentType(), count, out PersonnelList crew, out eql, out int energy, out bool found );
         var enter = Utility.Work.Ships.GetEnterprise();
         var enCrew = enter.PersonnelValue.GetCrew();

         // Energy found is cut to the room left in the tank. Example: max 3000, current 2800,
         // found 500 gives 200 transferred; a full ship gets 0.
         int maxadd = enter.MaxEnergyValue - enter.EnergyValue;
         if ( energy > maxadd )
            energy = maxadd;   // - don't make max energy

         // Energy alone counts as a find, so a search that yields only energy still produces a
         // report.
         if ( energy > 0 )
            found = true;

         if ( !found )
         {
            ResultBox.Show( "Search Result", $"You examine the {aTitle}, but find nothing." );
            return;
         }

         // Both helpers append their report lines to ret, people first and then equipment.
         List<string> ret = new List<string>();
         Treasure.AddFoundPeople( enter, ret, crew, enCrew, aTerm );
         Treasure.AddFoundEquipment( enter, ret, eql, enter.EquipmentValue );
         if ( energy > 0 )
         {
            // A blank line separates the energy line only when other lines come before it.
            if ( ret.Count > 0 )
               ret.Add( "" );
            ret.Add( $"Transferred {energy} energy to our ship." );
            enter.EnergyValue += energy;
         }

         // The inventory panel is refreshed before the report appears, so it already shows the
         // finds.
         mUpdateInventory();

         // A failure while showing the report is caught so play continues with a short notice;
         // items and energy already transferred stay.
         try
         {
            ResultBox.Show( "Search Result", ret );
         }
         catch ( Exception )
         {
            ResultBox.Show( "Aborted Search Result", "The landing party encountered a problem and had to abort." );
         }
      }

      // ====================================================================================
      public bool DoMovement( Sector gs )
      {
         var impulseDrive = Utility.Work.GetEnterpriseEquipment( EquipmentItem.EquipmentType.IMPULSE_DRIVE );
         // A drive missing from the ship, or below WEAK, blocks impulse moves; the click then has
         // no other effect.
         if ( impulseDrive == null || impulseDrive.EquipLevelValue < EquipmentItem.EquipLevelType.WEAK )
         {
            ResultBox.ShowError( "Impulse Drive is inoperative." );
            return false;
         }

         // Both ends of the course lie in the Enterprise's own quadrant, so impulse moves never
         // leave it.
         var fromSec = Utility.Work.GalaxyMap.GetEnterpriseSector( out var fromQuad );
         if ( !Course.CalcAngleDistFromDestLoc( fromQuad, fromSec, fromQuad, gs, out double wantAng, out double wantDist, out string errmsg ))
         {
            ResultBox.ShowError( "Cannot calculate course to destination" );
            return false;
         }

         // Any object on the straight path refuses the move; the two sectors it reports are
         // discarded.
         if ( Course.BlockedByObject( fromQuad, fromSec, wantAng, wantDist, out Sector _, out Sector _, out errmsg ) )
         {
            ResultBox.ShowError( errmsg ?? "Blocked by object" );
            return false;
         }

            // - make sure there is enough energy before we even start
         var entsec = Utility.Work.GalaxyMap.GetEnterpriseSector( out var qufrom );
         // This step already charges time and energy, so nothing after it can refuse the move.
         if ( !CheckDeductEnergyForImpulseMovement( entsec, gs, out int energyConsumed ) )
            return false;

         // HMOVELIST carries the single target sector and the energy text to the wait-state
         // handler.
         WaitState ws = WaitState.HMOVELIST;
         string wndText = "(" + energyConsumed + " energy expended)";
         var sl1 = new List<Sector>() { gs };
         // The arc, order dot and aim ring are removed before moving, since they were drawn at the
         // old position.
         ClearAimOverlay( gc, true );
         WaitStateWithArg nws = new WaitStateWithArg( ws, this, sl1, //sector
                                                      wndText, null, null, null, null, null, null, null );

         // True means the move was queued, not that it has happened yet.
         mHandleWaitState( new WaitStateWithArgList( nws ) );
         return true;
      }

      // ====================================================================================
      public bool DoWarpMovement( Quadrant gq, Sector gs, int aWarpFactor )
      {
         // Warp needs the warp drive at WEAK or better, just as impulse needs the impulse drive.
         var warpDrive = Utility.Work.GetEnterpriseEquipment( EquipmentItem.EquipmentType.WARP_DRIVE );
         if ( warpDrive == null || warpDrive.EquipLevelValue < EquipmentItem.EquipLevelType.WEAK )
         {
            ResultBox.ShowError( "Warp Drive is inoperative." );
            return false;
         }

         // vFromQuad and entSec are the Enterprise's current position, the start of the jump.
         var entSec = Utility.Work.GalaxyMap.GetEnterpriseSector( out var vFromQuad );
         ClearAimOverlay( gc, true );

         // - allow the change if warp breakdown
         if ( !CheckDeductEnergyForWarpMovement( vFromQuad, entSec, ref gq, ref gs, aWarpFactor, out int vEnergyConsumed ) )
            return false;

         WaitState ws = WaitState.HLRWARPLIST;
         string vWndText = $"({vEnergyConsumed} energy expended)";
         // gq and gs here are the values after the energy check, which may have moved them to the
         // breakdown quadrant.
         var sl1 = new List<Quadrant>() { gq };
         WaitStateWithArg nws = new WaitStateWithArg( ws, this, sl1, gs,
                                                      vWndText, null, null, null, null, null, null );

         // As with impulse, true means the jump was queued; time and energy were already charged.
         mHandleWaitState( new WaitStateWithArgList( nws ) );

         return true;
      }

      // ====================================================================================
      private bool CheckForBreakdown( int aWarpFactor, EquipmentItem warpDrive, PersonnelItem aEngr,
                                      List<Quadrant> passThroughL, out Quadrant breakQuad, out string errmsg )
      {
         // - break by klingons
         const int KLINGON_BASE_PERCENT = 20;
         const int KLINGON_PERCENT_INCREMENT = 10;
         int maxpercent;
         string klErrmsg = null;
         string warpErrMsg = null;
         Quadrant klbreakQ = null;
         Quadrant warpBreakQ = null;
         // 999 marks "no failure"; any index on the path is smaller.
         int klingonFail = 999, warpFail = 999;

         // Returns true with the quadrant and message of the first breakdown on the path, or false
         // with both outputs null. The Klingon scan and the warp strain scan each roll their own
         // dice per crossed quadrant.
         breakQuad = null;
         errmsg = null;

         // - only check for breakdower up to and not including last quad
         for ( int i = 1; i < passThroughL.Count - 1; i++ )
         {
            // Index 0 is the starting quadrant, so a jump to the next quadrant, a list of two,
            // crosses nothing that can stop it.
            var item = passThroughL[ i ];
            var numKlingon = item.GetKlingonCount();
            int chance = Utility.rnd.Next( 100 );
            // Per crossed quadrant holding Klingons, a roll of 0..99 is compared inclusively
            // against 20 plus 10 per Klingon. Two Klingons therefore catch the ship on 41 rolls in
            // 100. The first quadrant that catches it ends the scan.
            maxpercent = KLINGON_BASE_PERCENT + KLINGON_PERCENT_INCREMENT * numKlingon;

            if ( numKlingon > 0 && chance <= maxpercent )
            {
               klbreakQ = item;
               klingonFail = i;
               klErrmsg = "The Enterprise has been grabbed by a Klingon\r\n" +
                           " tractor beam as it passed by the enemy.\r\n\r\n" +
                           $"We were forced to drop out of warp early\r\nin {klbreakQ.ToShortString()}";
               break;
            }
         }

         // An engineer below WEAK can never save the drive.
         bool fMiracleFailed = false;
         if ( aEngr.PersLevelValue < PersonnelItem.PersLevelType.WEAK )
            fMiracleFailed = true;

         // The strain scan runs over the same crossed quadrants, independently of the Klingon
         // result, so both kinds of breakdown can be found on one jump.
         for ( int i = 1; i < passThroughL.Count - 1; i++ )
         {
            var item = passThroughL[ i ];
            // The drive's rated maximum is read on each pass; a drive at WEAK has whatever maximum
            // GetMaxWarp gives it.
            int maxwarp = EquipmentItem.GetMaxWarp( warpDrive );
            int chance = Utility.rnd.Next( 100 );
            // Overstrain risk is 10 points per warp factor above the drive's maximum, rolled once
            // per crossed quadrant. Example: factor 9 on a drive rated 7 fails on rolls 0..20, 21
            // in 100. At or below the rated maximum the drive never fails.
            int warpOverPercent = ( aWarpFactor - maxwarp ) * 10;

            if ( aWarpFactor > maxwarp && chance <= warpOverPercent )
            {
               // The engineer absorbs at most one failure per jump. It takes more than 50 miracle
               // points and costs 50; setting the flag blocks a second save on the same jump.
               if ( aEngr.MiraclePoints > ShipActivityList.WARPFIX_MIRACLE_COST && !fMiracleFailed )
               {
                  mAddMessage( "Scotty prevented engines from breaking down at " + item.ToShortString(), Brushes.Goldenrod );
                  aEngr.MiraclePoints -= ShipActivityList.WARPFIX_MIRACLE_COST;
                  fMiracleFailed = true;
               }
               else
               {
                  warpBreakQ = item;
                  warpFail = i;
                  warpErrMsg = "The warp engines failed due to the strain of high warp.\r\n\r\n" +
                               $"We were forced to drop out of warp early\r\nin {warpBreakQ.ToShortString()}";
                  break;
               }
            }
         }

         // - if both break, select the lesser
         if ( klingonFail < 999 && klingonFail <= warpFail )
         {
            // The earlier index wins. Example: a Klingon stop at index 3 and a warp failure at
            // index 2 give the warp failure; a tie goes to the Klingons.
            breakQuad = klbreakQ;
            errmsg = klErrmsg;
            return true;
         }

         if ( warpFail < 999 )
         {
            breakQuad = warpBreakQ;
            errmsg = warpErrMsg;
            return true;
         }

         return false;
      }

      // ====================================================================================
      public static List<Quadrant> QuadrantsPassedThrough( Quadrant aFromQuad, Sector aFromSec, Quadrant aToQuad, Sector aToSec )
      {
         // Returns the quadrants a straight course passes through, in the order entered and
         // starting with the origin, or null if no course can be worked out.
         var q = new List<Quadrant>();

         if ( !Course.CalcAngleDistFromDestLoc( aFromQuad, aFromSec, aToQuad, aToSec, out double angle, out double distance,
                                               out string errmsg ) )
            return null;

         // The origin is added first, which is why CheckForBreakdown starts its scans at index 1.
         q.Add( aFromQuad );
         // The course is sampled every 0.05 distance units, about twenty samples per unit, fine
         // enough that a quadrant crossed at a corner is usually caught; samples whose location
         // cannot be worked out are skipped.
         for ( double testDist = 0.0; testDist <= distance; testDist += 0.05 )
         {
            if ( Course.CalcDestLocFromAngleDist( aFromQuad, aFromSec, angle, testDist, out Quadrant qu,
                                                  out Sector sec, out errmsg ) )
            {
               // Many samples land in the same quadrant; Contains keeps first-entry order without
               // duplicates.
               if ( !q.Contains( qu ) )
                  q.Add( qu );
            }
         }

         return q;
      }

      // ====================================================================================
      public bool CheckDeductEnergyForWarpMovement( Quadrant aFrom, Sector aFromSec, ref Quadrant aTo, ref Sector aToSec, int aWarpFactor, out int consumed )
      {
         // The path is taken from the original destination, before any breakdown shortens it.
         var passedThrough = QuadrantsPassedThrough( aFrom, aFromSec, aTo, aToSec );
         var warpDrive = Utility.Work.GetEnterpriseEquipment( EquipmentItem.EquipmentType.WARP_DRIVE );
         var engr = Utility.Work.GetEnterprisePersonnel( PersonnelItem.PersType.ENGINEER );

         // On a breakdown, the destination (passed by ref) becomes sector 5,5 of the quadrant
         // where the ship dropped out, and the warp drive is marked damaged. Cost and time below
         // are then worked out for the shortened trip, and the caller queues that new destination.
         if ( CheckForBreakdown( aWarpFactor, warpDrive, engr, passedThrough,
                                 out Quadrant breakQuad, out string errmsg ) )
         {
            // The ref parameters are overwritten here, so the caller's quadrant and sector now
            // name the drop-out point.
            aTo = breakQuad;
            aToSec = breakQuad.GetSector( 5, 5 );
            warpDrive.EquipLevelValue = EquipmentItem.EquipLevelType.WEAK;
            this.mAddMessage( "Warp engines damaged by abruptly coming out of warp at Quad " + breakQuad.ToShortString(), Brushes.Red );
            ResultBox.ShowWarning( errmsg );
         }

         // - calculate required warp engine energy
         if ( !WarpNormalCost( aFrom, aFromSec, aTo, aToSec, aWarpFactor, out int _, 
                               out int energyConsume, out int ticks, out errmsg ) )
         {
            ResultBox.ShowError( "Unable to calculate warp engine cost." );
            consumed = energyConsume;
            return false;
         }

         var enter = Utility.Work.Ships.GetEnterprise();
         // As with impulse, energy must strictly exceed the cost. The drive damage set above is
         // kept even when this refuses the jump.
         if ( enter == null || enter.EnergyValue <= energyConsume )
         {
            ResultBox.ShowError( $"Not enough energy for warp engines ({energyConsume})." );
            consumed = energyConsume;
            return false;
         }

         // - apply the warp miracle (navigator/captain), which may shorten the time
         ticks = Utility.Work.Activities.CheckWarpMiracle( ticks, mAddMessage );

         // Time passes only once energy is confirmed; a refused jump costs no time, though a
         // breakdown found above still holds.
         mPassTime( ticks );
         Utility.Work.mStardate += ticks;
         enter.EnergyValue -= energyConsume;
         consumed = energyConsume;
         return true;
      }

      // ====================================================================================
      public static bool WarpNormalCost( Quadrant aFrom, Sector aFromSec, Quadrant aTo, Sector aToSec, int aWarpFactor,
                                         out int secDist, out int aEnergyConsumed, out int aTicks, out string errmsg )
      {
         aEnergyConsumed = 0;
         aTicks = 0;
         secDist = 0;

         // Both ends are turned into galaxy-wide sector coordinates, so distance is measured
         // across quadrant borders. Either end failing returns false with zero cost.
         if ( !Course.GetGalSecCoord( aFrom, aFromSec, out double xf, out double yf ) )
         {
            errmsg = "No from coordinate";
            return false;
         }

         if ( !Course.GetGalSecCoord( aTo, aToSec, out double xt, out double yt ) )
         {
            errmsg = "No to coordinate";
            return false;
         }

         var dist = Utility.DistanceBetweenPoints( xf, yf, xt, yt );
         // secDist is the distance truncated to whole sectors; the cost itself uses the unrounded
         // value.
         secDist = (int)dist;
         BasicEnergyTimeCost( aWarpFactor, dist, out aEnergyConsumed, out aTicks );

         errmsg = null;
         return true;
      }

      // ====================================================================================
      public static void BasicEnergyTimeCost( int aWarpFactor, double distance, out int aEnergyConsumed, out int aTicks )
      {
         // Cost and time both grow with distance. Higher warp factors carry a higher fixed minimum
         // but need fewer ticks per unit: 0.9 at factor 2, falling to 0.1 at factor 9.
         var enter = Utility.Work.Ships.GetEnterprise();
         double modifier;
         int minimum = 0;

         // I have redone this algorithm to match my own sensibilities by converting a warp
         // speed to a set cost, then scaling down penalizing waste of partial warp distances
         // such a ~4.8, for example.

         
         switch ( aWarpFactor )
         {
            case 9:
               modifier = Utility.Work.GetShipActivityModifier( enter, null, Utility.ShipActivity.WARP_MOVE );
               minimum = 1200;  // (9.0+)
               // Example: factor 9 over 20 sector units costs 1200 + 200 = 1400 energy and
               // (int)2.0 = 2 ticks.
               aEnergyConsumed = minimum + (int)(10 * distance);
               aTicks = (int)(distance * 0.10);
               break;
            case 8:
               modifier = Utility.Work.GetShipActivityModifier( enter, null, Utility.ShipActivity.WARP_MOVE );
               minimum = 800;   // (7.0-8.99)
               aEnergyConsumed = minimum + (int)(10 * distance);
               aTicks = (int)(distance * 0.20);
               break;
            case 7:
               modifier = Utility.Work.GetShipActivityModifier( enter, null, Utility.ShipActivity.WARP_MOVE );
               minimum = 600;   // (6.0 - 6.99)
               aEnergyConsumed = minimum + (int)(10 * distance);
               aTicks = (int)(distance * 0.33);
               break;
            // Example: factor 6 over 10 units costs 400 + 50 = 450 energy and (int)5.0 = 5 ticks
            // before the modifier.
            case 6:
               modifier = Utility.Work.GetShipActivityModifier( enter, null, Utility.ShipActivity.WARP_MOVE );
               minimum = 400;   // (5.0 - 5.99)
               aEnergyConsumed = minimum + (int)(5 * distance);
               aTicks = (int)(distance * 0.5);
               break;
            case 5:
               modifier = Utility.Work.GetShipActivityModifier( enter, null, Utility.ShipActivity.WARP_MOVE );
               minimum = 300;   // (4.0 - 4.99)
               aEnergyConsumed = minimum + (int)(5 * distance);
               aTicks = (int)(distance * 0.67);
               break;
            case 4:
               modifier = Utility.Work.GetShipActivityModifier( enter, null, Utility.ShipActivity.WARP_MOVE );
               minimum = 200;   // (3.0 - 3.99)
               aEnergyConsumed = minimum + (int)(2 * distance);
               aTicks = (int)(distance * 0.80);
               break;
            case 2:
               modifier = Utility.Work.GetShipActivityModifier( enter, null, Utility.ShipActivity.WARP_MOVE );
               minimum = 100;   // (2.0 - 2.99)
               aEnergyConsumed = minimum + (int)(2 * distance);
               aTicks = (int)(distance * 0.9);
               break;
            // Factors 0, 1 and 3, and any other value without a case, fall here and are priced as
            // impulse with the IMPULSE_MOVE modifier.
            default:
               modifier = Utility.Work.GetShipActivityModifier( enter, null, Utility.ShipActivity.IMPULSE_MOVE );
               // Adding 0.5 before truncation rounds to the nearest whole unit. Example: 4.6 units
               // cost 5 energy and 4 ticks.
               aEnergyConsumed = (int)(1 * distance+0.5);
               aTicks = (int)(distance * 1);
               break;
         }

         // A modifier above 1 lowers the cost and one below 1 raises it. Example: 1400 at modifier
         // 1.25 is 1120. The result is truncated.
         aEnergyConsumed = (int)( aEnergyConsumed * ( 1.0 / modifier ) );
      }

      // ====================================================================================
      public bool CheckDeductEnergyForImpulseMovement( Sector aFrom, Sector aTo, out int consumed )
      {
         // Distance takes the column as x and the row as y within the quadrant. Example: from
         // column 1 row 1 to column 4 row 5 is 5, which costs (int)5.5 = 5 energy and 5 ticks.
         var dist = Utility.DistanceBetweenPoints( aFrom.Col, aFrom.Row, aTo.Col, aTo.Row );
         var enter = Utility.Work.Ships.GetEnterprise();

         // Factor 0 selects the default branch of BasicEnergyTimeCost, so impulse moves use the
         // IMPULSE_MOVE modifier.
         BasicEnergyTimeCost( 0, dist, out int energyConsume, out int ticks );

         // Energy must exceed the cost, so a ship holding exactly the cost is refused and never
         // drops to zero by moving.
         if ( enter == null || enter.EnergyValue <= energyConsume )
         {
            ResultBox.ShowError( $"Not enough energy for impulse engines ({energyConsume})." );
            consumed = energyConsume;
            return false;
         }

         // Time and energy are charged here, before the move is queued, so the cost is already
         // paid when the animation starts.
         Utility.Work.mStardate += ticks;
         mPassTime(ticks);
         enter.EnergyValue -= energyConsume;
         consumed = energyConsume;
         return true;
      }

      // ====================================================================================
      internal void DoShipMovement( Sector fromSec, Sector sec, WaitStateWithArgList aNextStates )
      {
         // The Enterprise image is found by the tagged name of the shared Enterprise sprite, and
         // this same image is animated below.
         Image im = this.gc.FindImage( Utility.mEnterpriseSequenceImage.TaggedName, true );

         // Left and top are animated side by side over 800 ms. With FillBehavior.Stop both
         // properties return to their base values when the animation ends, so the new position
         // shows only once the sector images are redrawn.
         Utility.mEnterpriseSequenceImage.AddDoubleAnimation( fromSec.ColToX(), sec.ColToX(), new TimeSpan( 0, 0, 0, 0, 800 ),
                                                              false, 1, Canvas.LeftProperty, FillBehavior.Stop );
         Utility.mEnterpriseSequenceImage.AddDoubleAnimation( fromSec.RowToY(), sec.RowToY(), new TimeSpan( 0, 0, 0, 0, 800 ),
                                                              false, 1, Canvas.TopProperty, FillBehavior.Stop );
         // The ending is set before the animations start, so the next states run when the movement
         // finishes.
         Utility.mEnterpriseSequenceImage.SetEnding( mHandleWaitState, aNextStates );
         Utility.mEnterpriseSequenceImage.BeginKeyFrameAnimation( im );
         Utility.mEnterpriseSequenceImage.BeginDoubleAnimation( im );
      }

      // ====================================================================================
      internal void DoShipWarpMovement( WaitStateWithArgList aNextStates )
      {
         // The scan is wiped completely, and the quadrant has to be drawn again with Fill after
         // the jump.
         gc.Clear();

         // The warp field picture goes in first at 0,0, under the lines added next.
         SpriteAnimatedSequenceImage warpback = new SpriteAnimatedSequenceImage( "Images/warpfield.png", "backimg" );
         warpback.AddAnimationToCanvas( this.gc, "warpback", 0, 0, 0, out string _ );

         // The list receives the wait-state handler and the next states, which the line animations
         // lead on to.
         SpriteAnimatedSequenceList warpLines = new SpriteAnimatedSequenceList( mHandleWaitState, aNextStates );

         // Four lines are built, one per corner, placed at offsets of 50 or 550 on each axis and
         // pointing inward, in yellow, light blue, red and purple.
         for ( int i = 0; i < 4; i++ )
         {
            int xplus, yplus;
            Brush hilite;
            Point uStart, uEnd;

            switch ( i )
            {
               case 0:
                  xplus = 50; yplus = 50;
                  hilite = Brushes.Yellow;
                  uStart = new Point( 0, 0 );
                  uEnd = new Point( 200, 200 );
                  break;

               case 1:
                  xplus = 550; yplus = 550;
                  hilite = Brushes.LightBlue;
                  uStart = new Point( 200, 200 );
                  uEnd = new Point( 0, 0 );
                  break;

               case 2:
                  xplus = 550; yplus = 50;
                  hilite = Brushes.Red;
                  uStart = new Point( 0, 0 );
                  uEnd = new Point( -200, 200 );
                  break;

               // Default shares case 3.
               default:
               case 3:
                  xplus = 50; yplus = 550;
                  hilite = Brushes.Purple;
                  uStart = new Point( 0, 0 );
                  uEnd = new Point( 200, -200 );
                  break;
            }

            Line line = RectCanvas.CreateLine( "line" + i, uStart, uEnd, hilite, 3 );
            var sprtAniSeq = new SpriteAnimatedSequenceImage( line );
            sprtAniSeq.AddAnimationToCanvas( gc, sprtAniSeq.Name, xplus, yplus, null, out string _ );
            // Each line pulses between full and half opacity every 200 ms with auto-reverse,
            // repeated 10 times.
            sprtAniSeq.AddDoubleAnimation( 1.0, 0.5,
                                           new TimeSpan( 0, 0, 0, 0, 200 ),
                                           true, 10, System.Windows.Controls.Image.OpacityProperty, FillBehavior.Stop );

            warpLines.AddToItems( sprtAniSeq, SpriteAnimatedProperty.AnimStates.EXECUTING );
         }

         // All four line animations are started together on gc.
         warpLines.BeginDoubleAnimations( gc );
      }

      // ====================================================================================
      private Sector GetCurrentSectorByMouseCoordinate( Point aPosition, out Point? aOffset, out string errmsg )
      {
         // The lookup is made in the Enterprise's quadrant only; a click always refers to the
         // quadrant on screen.
         Quadrant enterQuad = Utility.Work.GalaxyMap.GetEnterpriseLocation();
         aOffset = null;
         if ( enterQuad == null )
         {
            errmsg = "Cannot GetEnterprise()";
            return null;
         }

         errmsg = null;
         // A null sector with a null errmsg is what LeftButtonUpAction treats as a click outside
         // any sector.
         return enterQuad.GetSectorByMouseCoordinate( aPosition, out aOffset );
      }

      // ====================================================================================
      public void DoLaunchWeapon( Sector gs, double? aCourse, EquipmentItem.EquipmentType aChoice )
      {
         WaitState wstate;
         WaitStateWithArg nextState;
         int damage;
         Utility.HitType htype = Utility.HitType.NORMAL;
         Point fromPt, toPt;
         double totalMod;
         // The target sector and damage are settled here at launch and carried in the queued
         // state; later steps only animate and apply them.
         var enter = Utility.Work.Ships.GetEnterprise();

         if ( enter == null )
         {
            ResultBox.ShowError( "DoLaunchWeapon: enterprise not found" );
            return;
         }

         // - is blocked by a planet
         Sector blockedSec = null;
         // fromPt is the Enterprise sector's point and serves as the start of the shot and of the
         // range measurement.
         var enterSec = Utility.Work.GalaxyMap.GetEnterpriseSector( out var enterQuad );
         fromPt = enterSec.ToPoint();

         // AdjustTargetForBlock returns the sector the shot actually reaches, which may be an
         // object in front of the one aimed at; from here on blockedSec replaces gs as the target.
         if ( ( blockedSec = Course.AdjustTargetForBlock( enterQuad, enterSec, gs, aCourse, out string err ) ) == null )
         {
            ResultBox.ShowError( err ?? "Cannot calculate angle" );
            return;
         }

         // Each launch advances the stardate and game time by one tick, whichever weapon is
         // chosen.
         Utility.Work.mStardate += 1;
         mPassTime( 1 );
         toPt = blockedSec.ToPoint();
         // shp is the ship at the reached sector, or null if there is none; a non-Klingon ship is
         // cleared to null below.
         var shp = Utility.Work.Ships.GetId( blockedSec.ContentId );
         // Modifiers take the target into account only when it is Klingon.
         if ( shp != null )
         {
            if ( !shp.IsKlingon() )
               // - don't do damage modification if the target is not klingon (i.e. is a base or planet)
               shp = null;
         }

         switch ( aChoice )
         {
            // Base damage per weapon: phasers 300, torpedoes 600, pulse disruptor 300, disruptor
            // 300 and alien device 1600. Phasers cost 150 ship energy; the others each use one
            // unit of their own stock.
            case EquipmentItem.EquipmentType.PHASERS:
               wstate = WaitState.ENTERPRISE_SETUPLIST;
               enter.EnergyValue -= 150;
               totalMod = Utility.Work.GetShipActivityModifier( enter, shp, Utility.ShipActivity.FIRE_PHASERS );
               damage = GetWeaponDamage( fromPt, toPt, shp, 300, Utility.ShipActivity.FIRE_PHASERS, out htype, totalMod );
               mSetStatusGrid();
               break;

            case EquipmentItem.EquipmentType.TORPEDOES:
               wstate = WaitState.ENTERPRISE_SETUPLIST;
               enter.EquipmentValue.Decrement( EquipmentItem.EquipmentType.TORPEDOES, 1 );
               totalMod = Utility.Work.GetShipActivityModifier( enter, shp, Utility.ShipActivity.FIRE_TORPEDOES );
               damage = GetWeaponDamage( fromPt, toPt, shp, 600, Utility.ShipActivity.FIRE_TORPEDOES, out htype, totalMod );
               mSetStatusGrid();
               break;

            case EquipmentItem.EquipmentType.PULSE_DISRUPTOR:
               wstate = WaitState.ENTERPRISE_SETUPLIST;
               enter.EquipmentValue.Decrement( EquipmentItem.EquipmentType.PULSE_DISRUPTOR, 1 );
               totalMod = Utility.Work.GetShipActivityModifier( enter, shp, Utility.ShipActivity.FIRE_PULSE_DISRUPTOR );
               damage = GetWeaponDamage( fromPt, toPt, shp, 300, Utility.ShipActivity.FIRE_PULSE_DISRUPTOR, out htype, totalMod );
               mSetStatusGrid();
               break;

            case EquipmentItem.EquipmentType.DISRUPTOR:
               wstate = WaitState.ENTERPRISE_SETUPLIST;
               enter.EquipmentValue.Decrement( EquipmentItem.EquipmentType.DISRUPTOR, 1 );
               totalMod = Utility.Work.GetShipActivityModifier( enter, shp, Utility.ShipActivity.FIRE_DISRUPTORS );
               // The disruptor and the alien device use the Enterprise point for both ends, so the
               // distance is 0 and the hit score keeps the full 110.
               damage = GetWeaponDamage( fromPt, fromPt, shp, 300, Utility.ShipActivity.FIRE_DISRUPTORS, out htype, totalMod );
               mSetStatusGrid();
               break;

            // The alien device has the highest base damage and, like the disruptor, is rolled at
            // zero range.
            case EquipmentItem.EquipmentType.ADEVICE:
               wstate = WaitState.ENTERPRISE_SETUPLIST;
               enter.EquipmentValue.Decrement( EquipmentItem.EquipmentType.ADEVICE, 1 );
               totalMod = Utility.Work.GetShipActivityModifier( enter, shp, Utility.ShipActivity.FIRE_ALIENDEVICE );
               damage = GetWeaponDamage( fromPt, fromPt, shp, 1600, Utility.ShipActivity.FIRE_ALIENDEVICE, out htype, totalMod );
               mSetStatusGrid();
               break;

            default:
               ResultBox.ShowError( $"DoLaunchWeapon: Unidentified weapon '{aChoice}'" );
               return;
         }
         // The state list carries the reached sector, not the one clicked.
         var l = new List<Sector>() { blockedSec };

         // damage, hit type and weapon type travel in the state's arguments to the later firing
         // and detonation steps.
         nextState = new WaitStateWithArg( wstate, this, l, damage, htype, aChoice, null, null, null, null, null );

         mHandleWaitState( new WaitStateWithArgList( nextState ) );
      }

      // ====================================================================================
      public int GetWeaponDamage( Point fromPt, Point toPt, ShipItem aTgtShip, int aBaseDamage, Utility.ShipActivity aActivity, out Utility.HitType aHType, double aTotalMod )
      {
         // HIT_FACTOR is the hit-score loss per unit of range, RANGE_FACTOR the size of the random
         // roll, and CRIT_MODIFIER the weight of the activity modifier.
         const int HIT_FACTOR = 20;
         const int RANGE_FACTOR = 160;
         const int CRIT_MODIFIER = 40;

         var diff = Utility.DistanceBetweenPoints( fromPt, toPt );
         // Hit score is 110, minus 20 per whole unit of distance (truncated before multiplying),
         // plus a random 0..159, plus 40 times the modifier. Example: distance 2.7 with modifier
         // 1.0 gives 110 - 40 + r + 40, so 110..269. Above 200 is HEAVY, above 100 NORMAL, 50..100
         // GLANCE, below 50 MISS.
         var chance = ( 110 - (int)diff * HIT_FACTOR + Utility.rnd.Next( RANGE_FACTOR ) ) + (int)( aTotalMod * CRIT_MODIFIER );
         aHType = Utility.HitType.MISS;

         if ( chance > 200 )
            aHType = Utility.HitType.HEAVY;
         else if ( chance > 100 )
            aHType = Utility.HitType.NORMAL;
         else if ( chance >= 50 )
            aHType = Utility.HitType.GLANCE;

         // - evasive or improved aiming only if we're pointed at enterprise
         var damage = (int)( aBaseDamage * aTotalMod );

         var enterSec = Utility.Work.GalaxyMap.GetEnterpriseSector( out var enterQuad );
         var fromEnterprise = enterSec.Col == fromPt.X && enterSec.Row == fromPt.Y;
         var toEnterprise = enterSec.Col == toPt.X && enterSec.Row == toPt.Y;

         // Aim improvement is tried only when the shot starts at the Enterprise sector, and a
         // dodge only when it ends there; any other shot keeps the rolled type. The roll itself
         // never gives CRITICAL, so that value can only come from these two calls.
         var finalhtype = fromEnterprise ? Utility.Work.Activities.AttemptIncreaseHit( aHType, aActivity, mAddMessage, aTgtShip ) :
                          toEnterprise ? Utility.Work.Activities.AttemptDodgeHit( aHType, mAddMessage ) : aHType;

         int totaldamage;
         // The base damage is multiplied by the modifier and truncated before the hit type scales
         // it. Example: a torpedo's 600 at modifier 1.1 is 660, so a HEAVY hit deals 1320, a
         // GLANCE 330 and a CRITICAL 1980.
         switch ( finalhtype )
         {
            case Utility.HitType.CRITICAL:
               totaldamage = damage * 3;
               break;
            case Utility.HitType.HEAVY:
               totaldamage = damage * 2;
               break;
            case Utility.HitType.NORMAL:
               totaldamage = damage;
               break;
            case Utility.HitType.GLANCE:
               totaldamage = damage / 2;
               break;
            default:
            case Utility.HitType.MISS:
               totaldamage = 0;
               break;
         }

         // The final type, after any aim or dodge attempt, is what the caller receives, so the
         // message and effects match the damage.
         aHType = finalhtype;
         return totaldamage;
      }

      // ====================================================================================
      public void DoEnterpriseFire( Sector gs, WaitStateWithArgList aNextStates )
      {
         WaitState wstate;
         WaitStateWithArg nextState;
         Sector enSec = Utility.Work.GalaxyMap.GetEnterpriseSector();
         // EnterpriseTarget holds the weapon type, damage and hit type worked out earlier; this
         // method replays them rather than rolling again.
         var enterTarget = Utility.Work.EnterpriseTarget;

         // The single source-target pair runs from the Enterprise sector to gs. The numbers stored
         // in it are not the ones queued; the queued state takes EnterpriseTarget's values.
         var l = new List<SourceTarget>() { new SourceTarget( enSec, gs, Utility.HitType.NORMAL, 300, EquipmentItem.EquipmentType.PHASERS ) };

         var a = enSec.ToPoint();
         var b = gs.ToPoint();

         var klship = Utility.Work.Ships.GetId( gs.ContentId );
         var enterShp = Utility.Work.Ships.GetEnterprise();

         var eType = enterTarget.EType;
         var damage = enterTarget.Damage;
         var htype = enterTarget.HType;

         // Phasers lead to the phaser detonation state. Torpedoes, the alien device and both
         // disruptors share the torpedo state, so they animate as a projectile.
         switch ( eType )
         {
            case EquipmentItem.EquipmentType.PHASERS:
               wstate = WaitState.HDETONATEPHASERWEAPONLIST;
               break;

            case EquipmentItem.EquipmentType.TORPEDOES:
            case EquipmentItem.EquipmentType.ADEVICE:
            case EquipmentItem.EquipmentType.DISRUPTOR:
            case EquipmentItem.EquipmentType.PULSE_DISRUPTOR:
               wstate = WaitState.HDETONATETORPEDOWEAPONLIST;
               break;

            default:
               ResultBox.ShowError( $"DoEnterpriseFire: Unknown equip '{eType}'" );
               return;
         }

         nextState = new WaitStateWithArg( wstate, this, l, damage, htype, eType, null, null, null, null, null );
         mHandleWaitState( new WaitStateWithArgList( nextState ) );
      }

      // ====================================================================================
      public void DoBlackHoleFire( Sector gs, WaitStateWithArgList aNextStates )
      {
         WaitState wstate;
         WaitStateWithArg nextState;
         var l = new List<Sector>() { gs };
         int damage;
         Utility.HitType htype = Utility.HitType.NORMAL;
         Point fromPt, toPt;
         // Only the quadrant is needed; the black hole's location in it is the firing sector.
         Utility.Work.GalaxyMap.GetEnterpriseSector( out var enterQuad );
         var sec = enterQuad.GetBholeLocation();
         fromPt = sec.ToPoint();
         toPt = gs.ToPoint();

         var shp = Utility.Work.Ships.GetId( sec.ContentId );
         var amode = Utility.ShipActivity.FIRE_PHASERS;
         var totalMod = 1.0;

         // The black hole fires in phaser mode, so its base damage takes the phaser branch of
         // GetKlingonBaseDamage: 300 unless its ship type is a commander or frigate, then scaled
         // by race bonus, year and energy.
         var baseDamage = GetKlingonBaseDamage( amode, shp, out EquipmentItem.EquipmentType eType, out wstate, Utility.Work.mMissionYear );
         var tempKlingon = new ShipItem( 123, "temp", ShipItem.ContentType.KLINGON, 100, 100, new PersonnelList(), new EquipmentList() );
         // The modifier is fixed at 1.0, so range and the random roll alone set the hit type.
         damage = GetWeaponDamage( fromPt, toPt, tempKlingon, baseDamage, amode, out htype, totalMod );

         // The state list holds only the target sector; the source is not carried on.
         nextState = new WaitStateWithArg( wstate, this, l, damage, htype, eType, null, null, null, null, null );
         mHandleWaitState( new WaitStateWithArgList( nextState ) );
      }

      // ====================================================================================
      public void DoKlingonsFire( SourceTarget aSt, WaitStateWithArgList aNextStates )
      {
         WaitState wstate;
         WaitStateWithArg nextState;
         var l = new List<SourceTarget>() { aSt };
         int damage;
         Utility.HitType htype = Utility.HitType.NORMAL;
         Point fromPt, toPt;
         Utility.Work.GalaxyMap.GetEnterpriseSector( out var quad );
         fromPt = aSt.From.ToPoint();
         toPt = aSt.To.ToPoint();

         // The firing ship is taken from the source sector's ContentId and is assumed present; the
         // target may be any ship, including the Enterprise.
         var fromShp = Utility.Work.Ships.GetId( aSt.From.ContentId );
         var toShp = Utility.Work.Ships.GetId( aSt.To.ContentId );
         var enterShp = Utility.Work.Ships.GetEnterprise();

         // Each shot uses up one disruptor charge while any remain; after that the ship falls back
         // to phasers.
         var disruptor = fromShp.EquipmentValue.GetEquipType( EquipmentItem.EquipmentType.DISRUPTOR );
         var amode = Utility.ShipActivity.FIRE_PHASERS;
         if ( disruptor?.QuantityValue > 0 )
         {
            amode = Utility.ShipActivity.FIRE_DISRUPTORS;
            disruptor.QuantityValue--;
         }

         // A black-hole source always switches to the gravity weapon, whatever was chosen above.
         if ( fromShp.IsBlackHole() )
            amode = Utility.ShipActivity.FIRE_BLACKHOLEWEAPON;

         var totalMod = 1.0;

         // The activity modifier applies only to shots at the Enterprise; shots at other ships use
         // 1.0.
         if ( toShp == enterShp )
            totalMod = Utility.Work.GetShipActivityModifier( fromShp, enterShp, amode );

         // Base damage, weapon type and next state all come from the firing mode and the firer's
         // ship type.
         var baseDamage = GetKlingonBaseDamage( amode, fromShp, out EquipmentItem.EquipmentType eType, out wstate, Utility.Work.mMissionYear );

         damage = GetWeaponDamage( fromPt, toPt, toShp, baseDamage, amode, out htype, totalMod );
         // Results are written back onto aSt so later steps read the same damage and hit type.
         l[ 0 ].EType = eType;
         l[ 0 ].Damage = damage;
         l[ 0 ].HType = htype;

         nextState = new WaitStateWithArg( wstate, this, l, damage, htype, eType, null, null, null, null, null );
         mHandleWaitState( new WaitStateWithArgList( nextState ) );
      }

      // ====================================================================================
      private int GetKlingonBaseDamage( Utility.ShipActivity sa, ShipItem firingKlingon, out EquipmentItem.EquipmentType eType, out WaitState launchCommand, int aYear )
      {
         double total;
         // Base values: disruptors 500 for a commander, 300 for a frigate and 400 otherwise;
         // gravity 300; phasers 400, 200 and 300 for the same three cases.
         if ( sa == Utility.ShipActivity.FIRE_DISRUPTORS )
         {
            eType = EquipmentItem.EquipmentType.DISRUPTOR;
            launchCommand = WaitState.CDETONATEDISRUPTORWEAPONLIST;

            switch ( firingKlingon.TypeValue )
            {
               case ShipItem.ContentType.KCOMMANDER:
                  total = 500;
                  break;
               case ShipItem.ContentType.KFRIGATE:
                  total = 300;
                  break;
               default:
                  total = 400;
                  break;
            }
         }
         else if ( sa == Utility.ShipActivity.FIRE_BLACKHOLEWEAPON )
         {
            // The gravity weapon's base does not depend on the firer's ship type.
            eType = EquipmentItem.EquipmentType.GRAVITY;
            launchCommand = WaitState.CDETONATEGRAVITYLIST;
            total = 300;
         }
         else
         {
            eType = EquipmentItem.EquipmentType.PHASERS;
            launchCommand = WaitState.CDETONATEPHASERWEAPONLIST;

            switch ( firingKlingon.TypeValue )
            {
               case ShipItem.ContentType.KCOMMANDER:
                  total = 400;
                  break;
               case ShipItem.ContentType.KFRIGATE:
                  total = 200;
                  break;

               default:
                  total = 300;
                  break;
            }
         }

         // A ship with no crew list gets no bonus.
         double raceBonus = firingKlingon.PersonnelValue.GetCrew()?
                                    .GetRaceBonus( PersonnelItem.RaceType.KLINGON ) ?? 0;
         // Example: a battlecruiser's 300 phaser base with a 0.1 race bonus gains 30, making 330;
         // year 3 raises it to 429; at half energy the result is (int)214.5 = 214.
         total += (int)( total * raceBonus );

         // Years outside 2..5 are not scaled.
         switch ( aYear )
         {
            case 2:
               total *= 1.2; break;
            case 3:
               total *= 1.3; break;
            case 4:
               total *= 1.4; break;
            case 5:
               total *= 1.5; break;
         }

         // A weakened firer hits proportionally softer; at full energy the figure is unchanged.
         return (int)( total * firingKlingon.EnergyValue / firingKlingon.MaxEnergyValue );
      }

      // ====================================================================================
      public void DoDetonateWeapons( Sector aTargetSec, Utility.HitType aHitType, int aDamage, WaitStateWithArgList aNextStates )
      {
         // removeimagelist and imagelist are built but not filled in this method.
         var imagelist = new List<Tuple<Image, string>>();
         var removeimagelist = new List<Image>();
         var secList = new List<Sector>();

         // The content type is read before any damage is applied, so a destroyed target is still
         // reported under its original type.
         ShipItem.ContentType ct = aTargetSec.GetContentType();
         string msg;
         int appliedDamage;
         Image image1;

         if ( ct == ShipItem.ContentType.ENTERPRISE )
         {
            // - get shieldDamage
            var shieldDamage = GetShieldDamage( aDamage );
            // This is the absorbed amount as a share of max shield, used only in the message. It
            // is 0 when nothing was absorbed.
            var shieldPercent = (int)( shieldDamage * 100.0 / Utility.Work.mMaxShieldStrength );
            // Example: max shield 1000 absorbing 250 gives a message of 25%, and the shields drop
            // by 250.
            IncrementShields( -shieldDamage );
            // Example: a 400 hit with 250 absorbed leaves 150 for the hull.
            appliedDamage = aDamage - shieldDamage;
            if ( appliedDamage < 0 )
               appliedDamage = 0;
            mDisplayShieldStrength();
            if ( shieldPercent > 0 )
               msg = ct + " Shields down " + shieldPercent + "%, " + ToHitString( aHitType, appliedDamage );
            else
               msg = ct + " " + ToHitString( aHitType, appliedDamage );
         }
         else
         {
            // Ships other than the Enterprise have no shields here and take the full damage.
            appliedDamage = aDamage;
            msg = ShipItem.TypeToName( ct ) + " at sector " + aTargetSec.Row + "," +
                  aTargetSec.Col + " " + ToHitString( aHitType, appliedDamage );
         }

         // The sector image is looked up now, while it still exists; ShipDestroyed plays the
         // explosion on it.
         image1 = GetImageFromCanvas( aTargetSec.Row, aTargetSec.Col );

         // The phaser line comes off the canvas before the target lookup, so it does not stay
         // drawn on any later branch.
         if ( mPhaserLine != null )
         {
            this.gc.RemoveLineByName( mPhaserLine.TaggedName );
         }

         // - apply damage
         var tgt = Utility.Work.Ships.GetId( aTargetSec.ContentId );
         if ( tgt == null )
         {
            // A shot into empty space still hands the list on, so the turn goes on.
            mHandleWaitState( aNextStates );
            return;
         }

         // A miss arrives with damage 0 from GetWeaponDamage, so subtracting here changes nothing
         // on a miss.
         tgt.EnergyValue -= appliedDamage;

         // The first queued state receives this control and the target sector as its arguments.
         WaitStateWithArg nextArg = aNextStates.GetFirstItem();
         // These arguments go onto the list as received; on the damaged path ShipDamaged then
         // swaps in a new list.
         secList.Add( aTargetSec );
         nextArg.OtherArg2 = secList;
         nextArg.OtherArg1 = this;

         // The three paths hand the turn on in different ways: the explosion animation, the burst
         // animation, or at once on a miss.
         if ( aHitType != Utility.HitType.MISS )
         {
            // Destruction is checked only on a hit; a MISS carries no damage anyway.
            if ( tgt.EnergyValue < 1 )
            {
               // - ship destroyed
               ShipDestroyed( ct, msg, image1, aNextStates );
            }
            else
            {
               // ShipDamaged replaces aNextStates through ref, and ShowBurst below must receive
               // the replaced list, so this call stays first.
               ShipDamaged( ref aNextStates, aTargetSec, true );

               mCommand.AddEntry( msg, ( ct == ShipItem.ContentType.ENTERPRISE ) ? Brushes.DarkRed : Brushes.Black );

               if ( ct == ShipItem.ContentType.ENTERPRISE )
               {
                  CheckCrewLoss( aHitType, appliedDamage, tgt );
               }
               else    // - other ships
               {
                  // ShipDamaged has already turned a supply ship's sector into a wreck, so it is
                  // redrawn at once.
                  if ( tgt.TypeValue == ShipItem.ContentType.KSUPPLY )
                     FillSector( aTargetSec, true, out string _ );
               }

               // The burst's animation ending carries the rebuilt list, which starts with
               // REMOVE_BURST to take the burst away.
               ShowBurst( aTargetSec, aNextStates );
            }
         }
         else
         {
            // A miss rebuilds the list without REMOVE_BURST, since no burst is shown.
            ShipDamaged( ref aNextStates, aTargetSec, false );

            mCommand.AddEntry( msg, ( ct == ShipItem.ContentType.ENTERPRISE ) ? Brushes.DarkRed : Brushes.Black );

            // No animation plays on a miss, so the next states start at once.
            mHandleWaitState( aNextStates );
         }
      }

      // ====================================================================================
      private int GetShieldDamage( int aDamage )
      {
         // Only the Enterprise has shields, so the Enterprise's own quadrant decides the nebula
         // rule.
         var qu = Utility.Work.GalaxyMap.GetEnterpriseLocation();

         // Empty shields, or being inside a nebula, means nothing is absorbed and the hull takes
         // the whole hit.
         if ( Utility.Work.mCurShieldStrength < 1 || qu.IsNebula )
            return 0;

         // - get shieldDamage
         var shieldPercent = (int)( Utility.Work.mCurShieldStrength * 100.0 / Utility.Work.mMaxShieldStrength );
         // Weaker shields absorb a larger share than their fill level. Example: 200 of 1000 is
         // 20%, raised by 35 to 55%; a 400 hit then gives 220, which is cut to the 200 held. Above
         // 70% the fill level is used as it is: at 80%, 80% is absorbed.
         if ( shieldPercent < 10 )
            shieldPercent += 50;
         else if ( shieldPercent < 30 )
            shieldPercent += 35;
         else if ( shieldPercent < 50 )
            shieldPercent += 20;
         else if ( shieldPercent < 70 )
            shieldPercent += 10;

         // The lower bound of 10 means any hit on raised shields costs at least 10 shield points,
         // even a smaller one. The caller floors hull damage at 0 for that case. The shields never
         // absorb more than they hold; the rest of the hit reaches the hull.
         int shieldDamage = Math.Min( Utility.Clamp( (int)( aDamage * shieldPercent / 100.0 ), 10, Utility.Work.mMaxShieldStrength ), Utility.Work.mCurShieldStrength );
         // The result is at most the current strength and, when the shields hold at least 10, at
         // least 10.
         return shieldDamage;
      }

      // ====================================================================================
      private void CheckCrewLoss( Utility.HitType aHitType, int aDamage, ShipItem aShip )
      {
         // - after enterprise hit
         const int RNG_MAX = 15;

         // Below half of maximum energy the Enterprise counts as weakened, which adds 2 to the
         // range of the casualty roll.
         bool lowEnergy = aShip.EnergyValue < aShip.MaxEnergyValue / 2;
         int maxchance = 0;
         if ( lowEnergy )
            maxchance += 2;
         // The points add up into the range of the roll. Example: a heavy hit of 250 on a weakened
         // ship gives 2 + 6 + 4 = 12, so rndres falls between -1 and 10.
         if ( aHitType >= Utility.HitType.HEAVY )
            maxchance += 6;
         if ( aDamage > 200 )
            maxchance += 4;
         else if ( aHitType >= Utility.HitType.GLANCE )
            maxchance += 7;

         // With no points, rndres is -1 and no casualty, leader or equipment harm can follow.
         var rndres = ( maxchance > 0 ? Utility.rnd.Next( maxchance ) : 0 ) - 1;

         string msg;
         PersonnelItem injPers = null;
         // The leader and the equipment are each hurt when a 0..14 roll is below rndres, so with
         // rndres 0 or -1 neither can happen.
         if ( Utility.rnd.Next( RNG_MAX ) < rndres )
            injPers = aShip.GetRandomHitLeader();

         EquipmentItem injEqu = null;
         if ( Utility.rnd.Next( RNG_MAX ) < rndres )
            injEqu = aShip.GetRandomHitEquipment();

         // Hits of 50 or less only cause casualties; larger hits can also hurt a leader or
         // equipment.
         bool injuryOnly = aDamage <= 50;
         // rndres is passed as the number of casualties, so a roll of 1 or more always costs crew.
         if ( rndres > 0 )
         {
            aShip.InflictCasualties( rndres, injuryOnly, out msg );
            if ( msg != null )
               mCommand.AddEntry( msg, Brushes.DarkRed );
         }
         if ( injPers != null && !injuryOnly )
         {
            // Only leader injuries are counted in CrewLost here.
            Utility.Work.CrewLost++;
            // Each leader injury adds 1 to CrewLost, whatever HurtLeader reports.
            aShip.HurtLeader( injPers, out msg );
            if ( msg != null )
               mCommand.AddEntry( msg, Brushes.Red );
         }
         if ( injEqu != null && !injuryOnly )
         {
            // The message is shown only if HurtEquipment returns one; the sensor check below runs
            // either way.
            aShip.HurtEquipment( injEqu, out msg );
            if ( injEqu.EquipTypeValue == EquipmentItem.EquipmentType.SR_SENSORS )
            {
               // SR sensors damaged below level 2 change what the quadrant shows, so it is
               // redrawn.
               if ( injEqu.EquipLevelValue < EquipmentItem.EquipLevelType.ORDINARY )
                  FillCurrentQuad();
            }
            if ( msg != null )
               mCommand.AddEntry( msg, Brushes.DarkRed );
         }
      }

      private void ShowBurst( Sector aTargetSec, WaitStateWithArgList aNextStates )
      {
         // A new burst sprite replaces mAirburst on every hit, so a second hit before REMOVE_BURST
         // leaves the first burst on gc.
         mAirburst = new SpriteAnimatedSequenceImage( "Images/airburstSheet.png", "Images/star1.png",
                                                      AIRBURST_IMAGE, 2, 8, new System.TimeSpan( 0, 0, 0, 0, 500 ), 50, 1, true );
         // The burst sits 10 pixels into the sector; its end continues with aNextStates.
         mAirburst.AddAnimationToCanvas( gc, mAirburst.Name, aTargetSec.ColToX() + 10, aTargetSec.RowToY() + 10, 3, out string _ );
         mAirburst.SetEnding( mHandleWaitState, aNextStates );
         var im = this.gc.FindImage( mAirburst.Name, true );
         mAirburst.BeginKeyFrameAnimation( im );
      }

      // ====================================================================================
      /// <param name="aRemoveBurst">true after a hit on a surviving target (plays zzzt and queues
      /// REMOVE_BURST); false after a miss</param>
      private void ShipDamaged( ref WaitStateWithArgList aNextStates, Sector aTargetSec, bool aRemoveBurst )
      {
         // The zap sound plays only for a hit on a surviving target.
         if ( aRemoveBurst )
            Utility.SoundManager.StartSound( Utility.SOUND_ZZZT );

         // Enemy shots are spotted by looking through the states already completed in this list
         // for a Klingon or black-hole firing state.
         var klingonShotState = aNextStates.CompletedItems.Find( x => x.CurrentState == WaitState.FIREKLINGONPHASERWEAPON ||
                                                     x.CurrentState == WaitState.FIREKLINGONTORPEDOWEAPON );
         var blackHoleShotState = aNextStates.CompletedItems.Find( x => x.CurrentState == WaitState.FIREBLACKHOLEWEAPON );
         bool isKlingonShot = klingonShotState != null;
         bool isBlackHoleShot = blackHoleShotState != null;

         // Any call with a supply-ship target, hit or miss, ends the ship here and puts a wreck in
         // its place.
         if ( aTargetSec.IsSupplyShip() )
         {
            int wreckId = Utility.Work?.GetNextId() ?? -1;

            ResultBox.Show( "They surrendered!", "The supply ship has been disabled, ejected it's cargo,\r\nand self-destructed shortly after ship was abandoned." );
            
            ShipItem wreck;
            // The wreck type shows the cargo: ADWRECK if the supply ship carried AD_CARGO,
            // PULSEWRECK otherwise. Searching that wreck later depends on this type.
            if ( Utility.Work.Ships.GetId( aTargetSec.ContentId ).EquipmentValue.GetEquipType( EquipmentItem.EquipmentType.AD_CARGO ) != null )
               wreck = new ShipItem( wreckId, "Supply Wreck", ShipItem.ContentType.ADWRECK, 100, 100, new PersonnelList(), new EquipmentList() );
            else
               wreck = new ShipItem( wreckId, "Supply Wreck", ShipItem.ContentType.PULSEWRECK, 100, 100, new PersonnelList(), new EquipmentList() );

            // The wreck is added to the ship list and the sector points at its id, so
            // GetContentType for the sector now returns the wreck type.
            Utility.Work.Ships.AddItem( wreck );
            aTargetSec.ContentId = wreck.IdValue;
            mFillLrGalaxy();
            // Disabling the supply ship counts as capture for the nebula mission.
            CompleteNebulaEvent( true );
         }

         // The follow-up list is rebuilt. After an enemy shot (a Klingon phaser or disruptor, or the
         // black hole's gravity), ENTERPRISE_FIRE and KLINGONS_SETUP are left out, so the queued
         // enemy shots go on without being set up again. aRemoveBurst adds REMOVE_BURST in front.
         if ( isKlingonShot || isBlackHoleShot )
         {
            if ( aRemoveBurst )
            {
               aNextStates = new WaitStateWithArgList(
                  new WaitStateWithArg( WaitState.REMOVE_BURST, this, aTargetSec ),
                  new WaitStateWithArg( WaitState.KLINGONS_FIRE, this ),
                  new WaitStateWithArg( WaitState.CHECK_VICTORY ) );
            }
            else
            {
               aNextStates = new WaitStateWithArgList(
                  new WaitStateWithArg( WaitState.KLINGONS_FIRE, this ),
                  new WaitStateWithArg( WaitState.CHECK_VICTORY ) );
            }
         }
         else
         {
            if ( aRemoveBurst )
            {
               aNextStates = new WaitStateWithArgList(
                  new WaitStateWithArg( WaitState.REMOVE_BURST, this, aTargetSec ),
                  new WaitStateWithArg( WaitState.ENTERPRISE_FIRE, this ),
                  new WaitStateWithArg( WaitState.KLINGONS_SETUP ),
                  new WaitStateWithArg( WaitState.KLINGONS_FIRE, this ),
                  new WaitStateWithArg( WaitState.CHECK_VICTORY ) );
            }
            else
            {
               aNextStates = new WaitStateWithArgList(
                  new WaitStateWithArg( WaitState.ENTERPRISE_FIRE, this ),
                  new WaitStateWithArg( WaitState.KLINGONS_SETUP ),
                  new WaitStateWithArg( WaitState.KLINGONS_FIRE, this ),
                  new WaitStateWithArg( WaitState.CHECK_VICTORY ) );
            }
         }
      }

      // ====================================================================================
      private void ShipDestroyed( ShipItem.ContentType ct, string msg, Image image1,
                                  WaitStateWithArgList aNextStates )
      {
         // The title comes from the type read before damage, so the message names what was
         // destroyed.
         string title = ShipItem.TypeToName( ct );
         msg += "   *** " + title + " destroyed ***";

         switch ( ct )
         {
            case ShipItem.ContentType.BLACKHOLE:
               // - move to center
               Canvas.SetLeft( image1, Canvas.GetLeft( image1 ) + 200 );
               Canvas.SetTop( image1, Canvas.GetTop( image1 ) + 200 );
               // The research evacuation countdown gains 5000 ticks when a black hole is
               // destroyed.
               DelayEventCompletion( "Evacuate research", 5000 );
               break;
            case ShipItem.ContentType.KSUPPLY:
               var qc = Utility.Work.GalaxyMap.GetEnterpriseLocation();
               // Destroying a supply ship completes the mission only when the Enterprise's
               // quadrant is an event quadrant; CompleteNebulaEvent then does its own lookup.
               if ( Utility.Work.Events.IsEventQuadrant( qc.Row, qc.Col ) )
               {
                  CompleteNebulaEvent( false );
               }
               break;

            case ShipItem.ContentType.KLINGON:
            case ShipItem.ContentType.WRECK:
               // Klingon (battlecruiser) kills count in BatDestroyed and commander kills in
               // CmdDestroyed; wrecks count under their ship type.
               Utility.Work.BatDestroyed++;
               break;
            case ShipItem.ContentType.KFRIGATE:
            case ShipItem.ContentType.FRGWRECK:
               Utility.Work.FrgDestroyed++;
               break;
            case ShipItem.ContentType.KCOMMANDER:
            case ShipItem.ContentType.CMDWRECK:
               Utility.Work.CmdDestroyed++;
               break;
         }

         // Destruction messages are blue unless the Enterprise itself was lost.
         mCommand.AddEntry( msg, ( ct == ShipItem.ContentType.ENTERPRISE ) ? Brushes.DarkRed : Brushes.Blue );

         Utility.SoundManager.StartSound( Utility.SOUND_EXPL );
         // The explosion sprite is shared through Utility and is given this list as its ending
         // before it starts.
         Utility.mExplosionSequenceImage.SetEnding( mHandleWaitState, aNextStates );
         Utility.mExplosionSequenceImage.BeginKeyFrameAnimation( image1 );
      }

      /// <summary>
      /// This function will add the Ticks to an active mission with a turn countdown
      /// </summary>
      private void DelayEventCompletion( string aDesc, int aTicks )
      {
         // Events are matched by text prefix. The event's turn limit and the victory item's finish
         // stardate move by the same amount, and if either is missing nothing changes.
         var removeEvents = Utility.Work.Events.TheListValue.FindAll( x => x.ETypeValue == EventItem.EType.REMOVE_OBJECTIVE );
         var evt = removeEvents.Find( x => x.TextValue.StartsWith( aDesc ) );
         if ( evt == null )
            return;
         var victoryItem = Utility.Work.Victory.Items.Find( x => x.Name.StartsWith( aDesc ) );
         if ( victoryItem == null )
            return;

         // Example: a turn limit of 2000 becomes 7000, and the victory item's finish stardate
         // moves by the same 5000.
         evt.TurnValue += aTicks;
         victoryItem.FinishStardate += aTicks;
      }

      // ====================================================================================
      private void CompleteNebulaEvent( bool aCaptured )
      {
         // The event and victory item are found by the "Capture/Destroy" prefix; without both
         // there is no message and no completion. aCaptured only picks the message, and both
         // outcomes count as success.
         const string DESC1 = "Capture/Destroy";
         var removeEvents = Utility.Work.Events.TheListValue.FindAll( x => x.ETypeValue == EventItem.EType.REMOVE_OBJECTIVE );
         var evt = removeEvents.Find( x => x.TextValue.StartsWith( DESC1 ) );

         if ( evt == null )
            return;
         var victoryItem = Utility.Work.Victory.Items.Find( x => x.Name.StartsWith( DESC1 ) );
         if ( victoryItem == null )
            return;

         // The event found above only confirms that the mission exists; only the victory item is
         // marked here.
         Utility.SoundManager.StartSound( Utility.SOUND_BRIDGE );
         if ( aCaptured )
            ResultBox.Show( "Supply ship captured", "We have accomplished our mission here!\r\n" );
         else
            ResultBox.Show( "Supply ship destroyed", "We have accomplished our mission here.\r\n\r\n(wish we could have captured it)" );

         // Success is recorded on the victory item whether the ship was captured or destroyed.
         victoryItem.IsCompleted = true;
         victoryItem.IsSuccess = TriState.SUCCESS;
      }

      // ====================================================================================
      public string ToHitString( Utility.HitType aHitType, int aDamage )
      {
         // The default covers NORMAL.
         switch ( aHitType )
         {
            // These fragments follow the target's name in the messages built by DoDetonateWeapons.
            case Utility.HitType.MISS:
               return "evaded the shot";
            case Utility.HitType.GLANCE:
               return "glancing hit for " + aDamage + " damage";
            case Utility.HitType.HEAVY:
               return "heavy hit for " + aDamage + " damage";
            case Utility.HitType.CRITICAL:
               return "critical hit for " + aDamage + " damage";
            default:
               return "hit for " + aDamage + " damage";
         }
      }

      // ====================================================================================
      public void DoRemoveBurst()
      {
         // ShowBurst must have run first; mAirburst is null until then.
         this.gc.RemoveImageByName( mAirburst.TaggedName );
      }

      // ====================================================================================
      public void DoFireTorpedo( Sector aFireSector, Sector aTargetSector, EquipmentItem.EquipmentType aEType, WaitStateWithArgList aNextStates )
      {
         // - animate the torpedo
         if ( aEType == EquipmentItem.EquipmentType.DISRUPTOR || aEType == EquipmentItem.EquipmentType.PULSE_DISRUPTOR )
         {
            // Both disruptor types use the red torpedo sheet, torpedoes the yellow one, and
            // anything else, such as the alien device, the red star sheet.
            this.mTorpedo = new SpriteAnimatedSequenceImage( "Images/redTorpSheet.png", "Images/redStar1.png",
                                                              TORPEDO_IMAGE, 2, 8, new System.TimeSpan( 0, 0, 0, 1 ), 150, -1, true );
         }
         else if ( aEType == EquipmentItem.EquipmentType.TORPEDOES )
         {
            this.mTorpedo = new SpriteAnimatedSequenceImage( "Images/yellowTorpSheet.png", "Images/star1.png",
                                                              TORPEDO_IMAGE, 2, 8, new System.TimeSpan( 0, 0, 0, 1 ), 150, -1, true );
         }
         else
         {
            this.mTorpedo = new SpriteAnimatedSequenceImage( "Images/redStarSheet.png", "Images/star1.png",
                                                              TORPEDO_IMAGE, 2, 8, new System.TimeSpan( 0, 0, 0, 1 ), 150, -1, true );
         }
         // Upper-left points are used so that the sprite's corner lines up with the sector cells.
         Point fromPoint = aFireSector.ToUlPoint();
         Point toPoint = aTargetSector.ToUlPoint();
         // Placed at 0,0, then moved by the animation from the upper-left of the firing sector to
         // that of the target over 800 ms, above the sector sprites (z 1 to 5).
         mTorpedo.AddAnimationToCanvas( gc, mTorpedo.Name, 0, 0, 6, out string errmsg );
         Image im = this.gc.FindImage( this.mTorpedo.Name, true );
         this.mTorpedo.AddDoubleAnimation( fromPoint.X, toPoint.X, new System.TimeSpan( 0, 0, 0, 0, 800 ), false, 1,
                                           Canvas.LeftProperty, FillBehavior.Stop );
         this.mTorpedo.AddDoubleAnimation( fromPoint.Y, toPoint.Y, new System.TimeSpan( 0, 0, 0, 0, 800 ), false, 1,
                                           Canvas.TopProperty, FillBehavior.Stop );
         // The ending is set before the animations begin, so the next states, which include
         // detonation, follow the flight.
         mTorpedo.SetEnding( mHandleWaitState, aNextStates );
         this.mTorpedo.BeginKeyFrameAnimation( im );
         this.mTorpedo.BeginDoubleAnimation( im );
      }

      // ====================================================================================
      public void DoFirePhaser( Sector aFireSector, Sector aTargetSector, WaitStateWithArgList aNextStates )
      {
         // - draw the line
         Brush color;
         // Yellow when the Enterprise fires, red for anyone else.
         if ( aFireSector.ContentId == Utility.Work.mEnterpriseId )
            color = Brushes.Yellow;
         else
            color = Brushes.Red;

         // The line runs between the two sector centres and is named PHASER_LINE.
         var line = DrawLineToTarget( aFireSector, PHASER_LINE, aTargetSector, color );

         // The sprite wraps the line so that it can be animated and later removed through
         // mPhaserLine.
         mPhaserLine = new SpriteAnimatedSequenceImage( line );
         mPhaserLine.AddAnimationToCanvas( gc, mPhaserLine.Name, 0, 0, null, out string _ );
         // Blinks every 100 ms with auto-reverse, 6 times; the line stays drawn until
         // DoDetonateWeapons removes it by name.
         mPhaserLine.AddDoubleAnimation( 1.0, 0.5,
                                         new TimeSpan( 0, 0, 0, 0, 100 ),
                                         true, 6, System.Windows.Controls.Image.OpacityProperty, FillBehavior.Stop );
         mPhaserLine.SetEnding( mHandleWaitState, aNextStates );
         // The pulse is applied to the line found on gc by the sprite's name, and its ending
         // continues the turn.
         mPhaserLine.BeginDoubleAnimation( gc.FindLine( mPhaserLine.Name, true ) );
      }

      // ====================================================================================
      private Line DrawLineToTarget( Sector aFireSector, string aName, Sector aTargetSector, Brush aColor )
      {
         // Centre points are used, unlike the torpedo's upper-left points, so the beam joins the
         // middles of the two sectors.
         Point fromPoint = aFireSector.ToCenterPoint();
         Point toPoint = aTargetSector.ToCenterPoint();
         // Above the sector sprites (z 1 to 5), as the torpedo is.
         if ( !gc.AddLineAbsolute( aName, fromPoint, toPoint, aColor, 3, 6, null, null, out string errmsg, out Line l ) )
         {
            // On failure the error is logged and null is returned; no message box is shown.
            logger.Error( "DrawLineToTarget: got err: " + errmsg );
            return null;
         }

         return l;
      }

      // ====================================================================================
      public Image GetImageFromCanvas( int aRow, int aCol )
      {
         // This name format must match the one FillSector gives each sector image.
         string id = "sec" + aRow + "_" + aCol;
         return gc.FindImage( id, true );
      }

      // ====================================================================================
      public void ClearPreviousRectangles()
      {
         // Walks backwards so RemoveAt does not shift unvisited children; the background rectangle
         // is kept.
         for ( int i = gc.Children.Count - 1; i >= 0; i-- )
         {
            // Only Rectangle children are considered; images, lines and paths stay.
            var s = gc.Children[ i ] as Rectangle;
            if ( s != null && s.Name != "background" )
               this.gc.Children.RemoveAt( i );
         }
      }

      // ====================================================================================
      public void FillCurrentQuad()
      {
         // The quadrant is redrawn from the Enterprise's current location and with this control's
         // wait-state handler.
         var enterSec = Utility.Work.GalaxyMap.GetEnterpriseSector( out var enterQuad );
         Fill( enterQuad, mHandleWaitState );
      }

      // ====================================================================================
      public bool Fill( Quadrant aQuad, Action<Object> aHandleWaitState )
      {
         string errmsg = null;
         // The quadrant is initialised with the handler before drawing starts.
         aQuad.Init( aHandleWaitState );

         var ent = Utility.Work.GalaxyMap.GetEnterpriseSector();

         // - draw starback
         bool added;
         // Inside a nebula the nebula layer is added over the starfield, both under the name
         // "background", and added holds the result of the last call.
         if ( aQuad.IsNebula )
         {
            added = Utility.mStarbackImage.AddAnimationToCanvas( this.gc, "background", -10, -10, null, out errmsg );
            added = Utility.mNebulaImage.AddAnimationToCanvas( this.gc, "background", -10, -10, null, out errmsg );
         }
         else
         {
            added = Utility.mStarbackImage.AddAnimationToCanvas( this.gc, "background", -10, -10, null, out errmsg );
         }

         if ( !added )
         {
            ResultBox.ShowError( "Fill: AddAnimationToCanvas(starback) returned err: " + errmsg );
            return false;
         }

         // Each sector is drawn visible or hidden by its distance from the Enterprise; the first
         // failure stops the loop and leaves the quadrant partly drawn.
         foreach ( var row in aQuad.Sectors )
         {
            foreach ( var sec in row )
            {
               bool vis = ent.InVisualRange( sec, aQuad.IsNebula );
               if ( !FillSector( sec, vis, out errmsg ) )
               {
                  ResultBox.ShowError( "Fill: AddAnimationToCanvas returned err: " + errmsg );
                  return false;
               }
            }
         }

         return true;
      }

      // ====================================================================================
      public bool FillSector( Sector loc, bool aInVisualRange, out string errmsg )
      {
         errmsg = null;
         // The image name encodes the row and column so that GetImageFromCanvas and this method
         // can find it again.
         string name = "sec" + loc.Row + "_" + loc.Col;
         bool added = true;
         // The old image is removed first, so redrawing a sector replaces it instead of stacking a
         // second one.
         this.gc.RemoveImageByName( name );

         SpriteAnimatedSequenceImage sq;

         // add visual effects
         ShipItem.ContentType c = loc.GetContentType();
         // Hidden sectors show the question sprite, except starbases, which are always drawn,
         // matching the click rule in LeftButtonUpAction.
         if ( !aInVisualRange && c != ShipItem.ContentType.FBASE )
         {
            sq = Utility.mQuesImage;
            added = sq.AddAnimationToCanvas( this.gc, name, loc.ColToX(), loc.RowToY(), null, out errmsg );
            return added;
         }

         // delay is 2 unless the switch sets it: 5 for the Enterprise and the scout, 4 for Klingon
         // ships and starbases, 1 for a black hole. Stars, planets, wrecks and the empty dot keep
         // 2.
         int? delay = 2;
         switch ( c )
         {
            case ShipItem.ContentType.ENTERPRISE:
               sq = Utility.mEnterpriseSequenceImage;
               delay = 5;
               break;
            case ShipItem.ContentType.FEDSCOUT:
               sq = Utility.mFedScoutSequenceImage;
               delay = 5;
               break;
            case ShipItem.ContentType.KLINGON:
               sq = Utility.mKlingonSequenceImage;
               delay = 4;
               break;
            case ShipItem.ContentType.KSUPPLY:
               sq = Utility.mSupplySequenceImage;
               delay = 4;
               break;
            case ShipItem.ContentType.KFRIGATE:
               sq = Utility.mFrigateSequenceImage;
               delay = 4;
               break;
            case ShipItem.ContentType.KCOMMANDER:
               sq = Utility.mBattleSequenceImage;
               delay = 4;
               break;
            case ShipItem.ContentType.FBASE:
               sq = Utility.mStarbaseSequenceImage;
               delay = 4;
               break;
            case ShipItem.ContentType.BLACKHOLE:
               sq = Utility.mBlackHoleSequenceImage;
               delay = 1;
               break;
            case ShipItem.ContentType.STAR:
               sq = Utility.mStarSequenceImage;
               break;
            case ShipItem.ContentType.REDSTAR:
               sq = Utility.mRedStarSequenceImage;
               break;
            case ShipItem.ContentType.BLUESTAR:
               sq = Utility.mBlueStarSequenceImage;
               break;
            case ShipItem.ContentType.COLONY1:
               sq = Utility.mColony1SequenceImage;
               break;
            case ShipItem.ContentType.PLANET1:
               sq = Utility.mPlanet1Image;
               break;
            case ShipItem.ContentType.ASTEROID1:
               sq = Utility.mAsteroid1Image;
               break;
            case ShipItem.ContentType.EXPLORED1:
               sq = Utility.mExplored1Image;
               break;
            case ShipItem.ContentType.WRECK:
               sq = Utility.mKlWreckImage;
               break;
            case ShipItem.ContentType.CMDWRECK:
               sq = Utility.mBatWreckImage;
               break;
            case ShipItem.ContentType.FRGWRECK:
               sq = Utility.mFrgWreckImage;
               break;
            case ShipItem.ContentType.ENTWRECK:
               sq = Utility.mEnWreckImage;
               break;
            case ShipItem.ContentType.ADWRECK:
               sq = Utility.mAdWreckImage;
               break;
            case ShipItem.ContentType.PULSEWRECK:
               sq = Utility.mPulseWreckImage;
               break;
            case ShipItem.ContentType.EMPTY:
               sq = Utility.mDotImage;
               break;
            default:
               // An unknown content type stops the fill with an error and draws nothing for this
               // sector.
               ResultBox.ShowError( "Fill: Unknown Content: " + c );
               return false;
         }

         // The black-hole image is drawn 200 pixels up and left; ShipDestroyed reverses that
         // shift.
         if ( c == ShipItem.ContentType.BLACKHOLE )
            added = sq.AddAnimationToCanvas( this.gc, name, loc.ColToX() - 200, loc.RowToY() - 200, delay, out errmsg );
         else
            added = sq.AddAnimationToCanvas( this.gc, name, loc.ColToX(), loc.RowToY(), delay, out errmsg );

         if ( c == ShipItem.ContentType.ENTERPRISE )
         {
            int size = 78;
            int halfSize = size / 2;
            // o is the sector centre; the 78 pixel aim ellipse is placed at o minus 39 so it is
            // centred there. It is green with lockon and red without.
            Point o = new Point( loc.ColToX() + 40, loc.RowToY() + 40 );

            string reason;

            // The colour is taken at draw time, so a change in lockon shows only after the sector
            // is redrawn.
            if ( Utility.Work.Ships.GetEnterprise().HasLockon( out reason ) )
            {
               this.mAimEllipse = new Ellipse()
               {
                  Name = Sector.AIM_ELLIPSE,
                  Width = size,
                  Height = size,
                  Stroke = Brushes.Green,
                  StrokeThickness = 6.0
               };
            }
            else
            {
               this.mAimEllipse = new Ellipse()
               {
                  Name = Sector.AIM_ELLIPSE,
                  Width = size,
                  Height = size,
                  Stroke = Brushes.Red,
                  StrokeThickness = 6.0
               };
            }

            // Old aim shapes go first so only one aim ellipse is on the canvas.
            ClearAimOverlay( this.gc, true );
            gc.Children.Add( mAimEllipse );
            Panel.SetZIndex( mAimEllipse, 12 );
            Canvas.SetLeft( mAimEllipse, o.X - halfSize );
            Canvas.SetTop( mAimEllipse, o.Y - halfSize );
         }

         return added;
      }

      /// <summary>
      /// Leaves the aim ellipse in place; only the arc and the order ellipse go.
      /// </summary>
      public void ClearAimOverlay()
      {
         ClearAimOverlay( gc, false );
      }

      private void ClearAimOverlay( RectCanvas aGc, bool aIncludeAimEllipse )
      {
         // The arc and the order dot go on every call; AIM_ELLIPSE is removed only when asked for.
         aGc.RemoveShapeByName( Sector.AIM_ARC );
         aGc.RemoveShapeByName( Sector.ORDER_ELLIPSE );
         if ( aIncludeAimEllipse )
         {
            aGc.RemoveShapeByName( Sector.AIM_ELLIPSE );
            aGc.RemoveShapeByName( Sector.AIM_ELLIPSE );
            aGc.RemoveShapeByName( Sector.AIM_ELLIPSE );
         }
      }

      // ====================================================================================
      private Shape CreateEllipse( string aName, Point aCenter, double aRadius, Brush aFill, Brush aStroke, double aStrokeThickness )
      {
         // The geometry is centred on aCenter in gc coordinates, so the Path needs no Canvas
         // offsets.
         EllipseGeometry geometry = new EllipseGeometry();
         geometry.Center = aCenter;
         geometry.RadiusX = aRadius;
         geometry.RadiusY = aRadius;

         Shape s = new System.Windows.Shapes.Path()
         {
            Fill = aFill,
            Stroke = Brushes.Black,
            StrokeThickness = 1,

            Data = geometry,
            Name = aName
         };

         return s;
      }

      // ====================================================================================
      private void CreateArcSegment( RectCanvas gc )
      {
         // Create a PathFigure and add properties that are valid for all stroke
         // definitions, then create an ArcSegment to add to the path. 
         var myPathFigure = new PathFigure();
         // Builds a fixed yellow arc from (100, 200) to (200, 100) with radius 200, swept
         // clockwise, and adds it unnamed to the canvas passed in; the parameter named gc hides
         // the field of the same name.
         myPathFigure.StartPoint = new Point( 100, 200 );

         var arcSegment = new ArcSegment();
         arcSegment.Point = new Point( 200, 100 );
         arcSegment.Size = new Size( 200, 200 );
         arcSegment.IsLargeArc = false;
         arcSegment.SweepDirection = System.Windows.Media.SweepDirection.Clockwise;
         arcSegment.RotationAngle = 0.0; // If rotationAngle not specified, default is 0.0

         PathSegmentCollection myPathSegmentCollection = new PathSegmentCollection();
         myPathSegmentCollection.Add( arcSegment );
         myPathFigure.Segments = myPathSegmentCollection;

         PathFigureCollection myPathFigureCollection = new PathFigureCollection();
         myPathFigureCollection.Add( myPathFigure );

         PathGeometry myPathGeometry = new PathGeometry();
         myPathGeometry.Figures = myPathFigureCollection;

         var s = new System.Windows.Shapes.Path();
         s.Stroke = new SolidColorBrush( System.Windows.Media.Colors.Yellow );
         s.StrokeThickness = 3.0;
         s.Data = myPathGeometry;
         gc.Children.Add( s );
      }

      /// <summary>
      /// Class logger from NLog, used by DrawLineToTarget to record line failures.
      /// </summary>
      private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

   }
}
