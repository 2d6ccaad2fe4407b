/*
 * Runs the game's main window: menu handlers start, load, save or abort a game, and a wait-state
 * engine sequences every turn. A turn is a WaitStateWithArgList of steps. HandleWaitState
 * dispatches the first step, WaitPopper marks it completed and calls its handler, and the handler
 * either continues the list at once or hands it to an animation on a board control, which calls
 * HandleWaitState again. Weapon and movement builders assemble these lists. The shared queues
 * Utility.Work.EnterpriseFiring and KlingonsFiring carry shots from the setup steps to the fire
 * steps. New-game setup scales the Klingon count, the time limit, the events and the ship log by
 * mission year.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WpfGameLib;
using CommonLib;
using DorvaLix;
using static DorvaLix.Utility;
using Point = System.Windows.Point;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using Image = System.Windows.Controls.Image;
using Brushes = System.Windows.Media.Brushes;
using NLog;

namespace ClassicTrek
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Class-wide NLog logger; HandleWaitState records every dispatched state through it, and
		/// DestroyTargets logs how many squares it received.
		/// </summary>
		static private Logger logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// A relative path, so the save file is read and written in the process's current working
		/// directory; LoadGameAction and saveGame_Click both use it.
		/// </summary>
		const string SaveFileName = "save.xml";

		#region WaitStateProcessing

		/// <summary>
		/// Entry point of the wait-state engine, passed as a callback to every board control's Init
		/// so an animation can resume a list. Only the first item is read here. The WaitPopper
		/// cases leave its removal to WaitPopper, while the list-building cases start a new list
		/// and the passed one is not continued.
		/// </summary>
		public void HandleWaitState( object aArg )
		{
			// Any argument that is not a WaitStateWithArgList, including null, shows an error and
			// ends the sequence with nothing dispatched.
			WaitStateWithArgList arg = aArg as WaitStateWithArgList;
			if ( arg == null )
			{
				ResultBox.ShowError( "HandleWaitState: invalid arg", null, ResultBox.CenterState.Center );
				return;
			}
			// An empty list is treated as WaitState.END_TURN, which ends processing quietly.
			WaitStateWithArg wa = arg.GetCount() >= 1 ? arg.GetFirstItem() : new WaitStateWithArg( WaitState.END_TURN, null );
			// The current state is stored globally before dispatch, so code running during the
			// handler can read which state is active.
			Utility.mState = wa.CurrentState;
			logger.Info( "HandleWaitState: mState=" + Utility.mState );

			// Cases come in two kinds. WaitPopper cases run one step of the current list. The
			// DETONATE, MOVE, WARP and ENDGAMELIST cases read their arguments and call a builder
			// that starts a fresh list.
			switch ( wa.CurrentState )
			{
				case WaitState.BOOM_CHECK:
					{
						WaitPopper( BoomCheck, arg );
						break;
					}

				case WaitState.PREGAME:
					{
						WaitPopper( PreGame, arg );
						break;
					}

				case WaitState.STARTGAME:
					{
						WaitPopper( StartGame, arg );	
						break;
					}

				// The builder replaces the current list: this item is not moved to completed, and
				// any items after it in arg never run.
				case WaitState.HDETONATEPHASERWEAPONLIST:
					{
						var bc = wa.OtherArg1 as SrScanControl;
						var sourceTargetL = ( wa.OtherArg2 as List<SourceTarget> );
						// A value that is missing or of another boxed type falls back to 1 damage,
						// a NORMAL hit and the weapon named by the case.
						int? damgN = wa.OtherArg3 as int?;
						HitType? hitType = wa.OtherArg4 as HitType?;
						EquipmentItem.EquipmentType? eType = wa.OtherArg5 as EquipmentItem.EquipmentType?;

						HDetonatePhaserWeaponList( bc, sourceTargetL, damgN ?? 1, hitType ?? HitType.NORMAL, eType ?? EquipmentItem.EquipmentType.PHASERS );
						break;
					}

				// Same argument layout as the phaser case, with TORPEDOES as the fallback weapon
				// type.
				case WaitState.HDETONATETORPEDOWEAPONLIST:
					{
						var bc = wa.OtherArg1 as SrScanControl;
						var sourceTargetL = ( wa.OtherArg2 as List<SourceTarget> );

						int? damgN = wa.OtherArg3 as int?;
						HitType? hitType = wa.OtherArg4 as HitType?;
						EquipmentItem.EquipmentType? eType = wa.OtherArg5 as EquipmentItem.EquipmentType?;

						HDetonateTorpedoWeaponList( bc, sourceTargetL, damgN ?? 1, hitType ?? HitType.NORMAL, eType ?? EquipmentItem.EquipmentType.TORPEDOES );
						break;
					}

				// Enemy phaser fire; OtherArg1 to OtherArg5 follow the same board, list, damage,
				// hit type and weapon layout.
				case WaitState.CDETONATEPHASERWEAPONLIST:
					{
						var bc = wa.OtherArg1 as SrScanControl;
						var sourceTargetL = ( wa.OtherArg2 as List<SourceTarget> );

						int? damgN = wa.OtherArg3 as int?;
						HitType? hitType = wa.OtherArg4 as HitType?;
						EquipmentItem.EquipmentType? eType = wa.OtherArg5 as EquipmentItem.EquipmentType?;

						CDetonatePhaserWeaponList( bc, sourceTargetL, damgN ?? 1, hitType ?? HitType.NORMAL, eType ?? EquipmentItem.EquipmentType.PHASERS );
						break;
					}

				// The disruptor builder fires the list entry itself, so the entry's own values
				// reach the detonation.
				case WaitState.CDETONATEDISRUPTORWEAPONLIST:
					{
						var bc = wa.OtherArg1 as SrScanControl;
						var sourceTargetL = ( wa.OtherArg2 as List<SourceTarget> );

						int? damgN = wa.OtherArg3 as int?;
						HitType? hitType = wa.OtherArg4 as HitType?;
						EquipmentItem.EquipmentType? eType = wa.OtherArg5 as EquipmentItem.EquipmentType?;

						CDetonateDisruptorWeaponList( bc, sourceTargetL, damgN ?? 1, hitType ?? HitType.NORMAL, eType ?? EquipmentItem.EquipmentType.DISRUPTOR );
						break;
					}

				// The fallback weapon is GRAVITY; like the disruptor builder, the gravity builder
				// fires the list entry itself.
				case WaitState.CDETONATEGRAVITYLIST:
					{
						var bc = wa.OtherArg1 as SrScanControl;
						var sourceTargetL = ( wa.OtherArg2 as List<SourceTarget> );

						int? damgN = wa.OtherArg3 as int?;
						HitType? hitType = wa.OtherArg4 as HitType?;
						EquipmentItem.EquipmentType? eType = wa.OtherArg5 as EquipmentItem.EquipmentType?;

						CDetonateGravityList( bc, sourceTargetL, damgN ?? 1, hitType ?? HitType.NORMAL, eType ?? EquipmentItem.EquipmentType.GRAVITY );
						break;
					}

				// OtherArg2 must be a non-empty List<Sector>. OtherArg3 is a cost text that may be
				// null, and HMoveShip then logs it as unknown.
				case WaitState.HMOVELIST:
					{
						var bc = wa.OtherArg1 as SrScanControl;
						var gsList = wa.OtherArg2 as List<Sector>;
						string cost = wa.OtherArg3 as string;
						HMoveList( bc, gsList, cost );
						break;
					}

				// Quadrant and sector stay untyped here because HLrWarpList accepts either a
				// single object or a list of them.
				case WaitState.HLRWARPLIST:
					{
						var bc = wa.OtherArg1 as SrScanControl;
						HLrWarpList( bc, wa.OtherArg2, wa.OtherArg3, wa.OtherArg4 as string );
						break;
					}

				case WaitState.HGALWARPLIST:
					{
						var bc = wa.OtherArg1 as SrScanControl;
						HGalWarpList( bc, wa.OtherArg2, wa.OtherArg3, wa.OtherArg4 as string );
						break;
					}

				// Builds and runs the end-of-game list; the current list is not continued.
				case WaitState.ENDGAMELIST:
					{
						EndGameList();
						break;
					}

				case WaitState.FLASHLABEL:
					{
						WaitPopper( FlashLabel, arg );
						break;
					}

				// Player and enemy phaser shots share one handler; only Utility.mState, set above,
				// tells them apart.
				case WaitState.FIREKLINGONPHASERWEAPON:
					{
						WaitPopper( FirePhaserWeapon, arg );
						break;
					}

				case WaitState.FIREPHASERWEAPON:
					{
						WaitPopper( FirePhaserWeapon, arg );
						break;
					}

				// Reached from both the black-hole branch of CDetonatePhaserWeaponList and
				// CDetonateGravityList.
				case WaitState.FIREBLACKHOLEWEAPON:
					{
						WaitPopper( FireGravityWeapon, arg );
						break;
					}

				case WaitState.FIRETORPEDOWEAPON:
					{
						WaitPopper( FireTorpedoWeapon, arg );
						break;
					}
				// Enemy disruptor shots reuse the torpedo animation handler, again told apart only
				// by Utility.mState.
				case WaitState.FIREKLINGONTORPEDOWEAPON:
					{
						WaitPopper( FireTorpedoWeapon, arg );
						break;
					}

				// In every list built in this window it follows a FIRE step holding the same
				// SourceTarget, whose To may already have been adjusted.
				case WaitState.DETONATEWEAPONS:
					{
						WaitPopper( DetonateWeapons, arg );
						break;
					}

				case WaitState.REMOVE_BURST:
					{
						WaitPopper( RemoveBurst, arg );
						break;
					}

				case WaitState.DESTROYTARGETS:
					{
						WaitPopper( DestroyTargets, arg );
						break;
					}

				// KLINGONS_SETUP fills Utility.Work.KlingonsFiring, and KLINGONS_FIRE takes one
				// entry per visit, so a list that should give the enemy a full round puts SETUP
				// before FIRE.
				case WaitState.KLINGONS_SETUP:
					{
						WaitPopper( KlingonsSetup, arg );
						break;
					}

				case WaitState.KLINGONS_FIRE:
					{
						WaitPopper( KlingonsFire, arg );
						break;
					}

				case WaitState.ENTERPRISE_SETUPLIST:
					{
						WaitPopper( EnterpriseSetupList, arg );
						break;
					}

				case WaitState.ENTERPRISE_SETUP:
					{
						WaitPopper( EnterpriseSetup, arg );
						break;
					}

				case WaitState.ENTERPRISE_FIRE:
					{
						WaitPopper( EnterpriseFire, arg );
						break;
					}

				case WaitState.ENDGAME:
					{
						WaitPopper( EndGame, arg );
						break;
					}

				case WaitState.GAMEOVERMESSAGE:
					{
						WaitPopper( GameOverMessage, arg );
						break;
					}

				case WaitState.LOSE_GAMEOVERMESSAGE:
					{
						WaitPopper( LoseGameOverMessage, arg );
						break;
					}

				// Movement runs in two steps: the HMOVE and HWARP states animate, and the
				// HTELEPORT and HTELEWARP states that follow update the sector contents and the
				// board.
				case WaitState.HMOVE_SHIP:
					{
						WaitPopper( HMoveShip, arg );
						break;
					}

				case WaitState.HTELEPORT_SHIP:
					{
						WaitPopper( HTeleportShip, arg );
						break;
					}

				case WaitState.HWARP_SHIP_QUADRANT:
					{
						WaitPopper( HWarpShipQuadrant, arg );
						break;
					}

				case WaitState.HTELEWARP_SHIP_QUADRANT:
					{
						WaitPopper( HTeleWarpShipQuadrant, arg );
						break;
					}

				case WaitState.HWARP_SHIP_GALAXY:
					{
						WaitPopper( HWarpShipGalaxy, arg );
						break;
					}

				case WaitState.RESET_MAIN_SCREEN:
					{
						WaitPopper( ResetMainScreen, arg );
						break;
					}

				// CHECK_VICTORY ends every list built in this window except the end-game list and
				// the BOOM_CHECK list, so events, wins and losses are checked after each action.
				case WaitState.CHECK_VICTORY:
					{
						WaitPopper( CheckVictory, arg );
						break;
					}

				// Terminal state: nothing is dispatched, so the wait-state chain stops here.
				case WaitState.END_TURN:
					break;

				// A state without a case shows an error and also stops the chain.
				default:
					ResultBox.ShowError( "Unidentified Wait state " + wa.CurrentState );
					break;

			}
		}

		/// <summary>
		/// Runs one step of a wait-state list, moving the first item to completed before the
		/// handler runs. A handler returns true when it has taken over the rest of the list,
		/// usually by handing aNextStates to an animation that calls HandleWaitState when it
		/// finishes. Returning false makes this method go on to the next item at once. A handler
		/// that clears aNextStates and returns false ends the sequence, because the empty list then
		/// dispatches as WaitState.END_TURN.
		/// </summary>
		private void WaitPopper( Func<WaitStateWithArg, WaitStateWithArgList, bool> aFunc, WaitStateWithArgList arg )
		{
			// The item is removed before the handler runs, so a handler that forwards aNextStates
			// passes only the steps after itself.
			WaitStateWithArg wa = arg.MoveFirstItemToCompleted();
			if ( wa == null )
			{
				ResultBox.ShowError( aFunc.GetType().Name + ": No current item" );
				return;
			}
			// Continuing synchronously means that consecutive steps returning false run as nested
			// calls on the same stack, until a step returns true or the list empties.
			if ( !aFunc.Invoke( wa, arg ) )
			HandleWaitState( arg ); // next step
		}

		/// <summary>
		/// Shared by CheckVictory's end branch and the Abort Mission menu item.
		/// </summary>
		void EndGameList()
		{
			ShipItem enterprise = Utility.Work.Ships.GetEnterprise();
			// A missing Enterprise, or one with energy below 1 (for example 0), selects the lose
			// message; otherwise the scored Game Over box is shown.
			bool noEnterprise = ( enterprise == null || enterprise.EnergyValue < 1 );
			// FLASHLABEL comes first and hands the rest to the board. ENDGAME then reinitialises
			// the controls, and PREGAME resets the map and ships, so the window is ready for a new
			// game.
			WaitStateWithArgList arg = new WaitStateWithArgList(
				new WaitStateWithArg( WaitState.FLASHLABEL ),
				noEnterprise ? new WaitStateWithArg( WaitState.LOSE_GAMEOVERMESSAGE ) : new WaitStateWithArg( WaitState.GAMEOVERMESSAGE ),
				new WaitStateWithArg( WaitState.ENDGAME ),
				new WaitStateWithArg( WaitState.PREGAME ),
				new WaitStateWithArg( WaitState.END_TURN )
			);
			HandleWaitState( arg );
		}

		/// <summary>
		/// Player sublight move. gameSquareListArg must hold at least one sector, and only the
		/// first is used. HMoveShip animates from the current sector, HTeleportShip commits the new
		/// position, and enemy fire runs before victory is checked.
		/// </summary>
		private void HMoveList( SrScanControl boardUcArg, List<Sector> gameSquareListArg, string aCost )
		{
			// The same null-safe lookup guards every player builder: without an Enterprise
			// location no list is built and nothing further runs.
			if ( Utility.Work.GalaxyMap.GetEnterpriseLocation()?.GetEnterpriseLocation() == null )
			{
				ResultBox.ShowError( "HMoveList: Can't find Enterprise" );
				return;
			}
			// HMOVE_SHIP carries the current Enterprise sector as OtherArg2 and the destination as
			// OtherArg3, the order in which HMoveShip reads them; HTELEPORT_SHIP then needs only
			// the destination.
			WaitStateWithArgList arg = new WaitStateWithArgList(
				new WaitStateWithArg( WaitState.HMOVE_SHIP, boardUcArg, Utility.Work.GalaxyMap.GetEnterpriseLocation().GetEnterpriseLocation(), gameSquareListArg[0], aCost ),
				new WaitStateWithArg( WaitState.HTELEPORT_SHIP, boardUcArg, gameSquareListArg[0] ),
				new WaitStateWithArg( WaitState.KLINGONS_SETUP ),
				new WaitStateWithArg( WaitState.KLINGONS_FIRE, boardUcArg ),  //note: each of these calls sets up a new wait state
				new WaitStateWithArg( WaitState.CHECK_VICTORY )
			);
			HandleWaitState( arg );
		}

		private void HLrWarpList( SrScanControl boardUcArg, object aQuadrantArg, object aSectorArg, string aCost )
		{
			if ( Utility.Work.GalaxyMap.GetEnterpriseLocation()?.GetEnterpriseLocation() == null )
			{
				ResultBox.ShowError( "HLrWarpList: Can't find Enterprise" );
				return;
			}

			// A single Quadrant is taken as it is; otherwise the first element of a non-empty
			// List<Quadrant> is used. Anything else, or an empty list, ends with an error.
			var quadNorm = aQuadrantArg as Quadrant;
			if ( quadNorm == null )
			{
				List<Quadrant> quadL = aQuadrantArg as List<Quadrant>;
				if ( ( quadL != null ) && ( quadL.Count > 0) )
					quadNorm = quadL[ 0 ];
			}
			if ( quadNorm == null )
			{
				ResultBox.ShowError( "HLrWarpList: No quadrant to go to" );
				return;
			}

			// Sectors are resolved the same way as quadrants, single object first and then the
			// first list element.
			var sectorNorm = aSectorArg as Sector;
			if ( sectorNorm == null )
			{
				List<Sector> sectorL = aSectorArg as List<Sector>;
				if ( ( sectorL != null ) && ( sectorL.Count > 0 ) )
					sectorNorm = sectorL[ 0 ];
			}
			if ( sectorNorm == null )
			{
				ResultBox.ShowError( "HLrWarpList: No sector to go to" );
				return;
			}

			WaitStateWithArgList arg;
			// Next(100) yields 0..99, so the values 51..99 (49 chances in 100) give the enemy a
			// setup and firing round on arrival; otherwise the turn goes straight to
			// CHECK_VICTORY.
			if ( Utility.rnd.Next( 100 ) > 50 )
			{
				// Both lists pass the same quadrant and sector to the animation step and to
				// HTELEWARP_SHIP_QUADRANT, which can still move the ship to a random empty sector
				// if the chosen one is occupied.
				arg = new WaitStateWithArgList(
					new WaitStateWithArg( WaitState.HWARP_SHIP_QUADRANT, boardUcArg, quadNorm, sectorNorm, aCost ),
					new WaitStateWithArg( WaitState.HTELEWARP_SHIP_QUADRANT, boardUcArg, quadNorm, sectorNorm ),
					new WaitStateWithArg( WaitState.KLINGONS_SETUP ),
					new WaitStateWithArg( WaitState.KLINGONS_FIRE, boardUcArg ),  //note: each of these calls sets up a new wait state
					new WaitStateWithArg( WaitState.CHECK_VICTORY )
				);
			}
			else
			{
				arg = new WaitStateWithArgList(
					new WaitStateWithArg( WaitState.HWARP_SHIP_QUADRANT, boardUcArg, quadNorm, sectorNorm, aCost ),
					new WaitStateWithArg( WaitState.HTELEWARP_SHIP_QUADRANT, boardUcArg, quadNorm, sectorNorm ),
					new WaitStateWithArg( WaitState.CHECK_VICTORY )
				);
			}
			HandleWaitState( arg );
		}

		/// <summary>
		/// Galaxy-map warp. Unlike HLrWarpList, only a single Quadrant and a single Sector are
		/// accepted. The animation runs through galMap, and the arrival uses the same
		/// HTeleWarpShipQuadrant step.
		/// </summary>
		private void HGalWarpList( SrScanControl boardUcArg, object aQuadrantArg, object aSectorArg, string aCost )
		{
			if (Utility.Work.GalaxyMap.GetEnterpriseLocation()?.GetEnterpriseLocation() == null )
			{
				ResultBox.ShowError( "HGalWarpList: Can't find Enterprise" );
				return;
			}
			Quadrant quadNorm = aQuadrantArg as Quadrant;
			if ( quadNorm == null )
			{
				ResultBox.ShowError( "HGalWarpList: No quadrant to go to" );
				return;
			}
			Sector sectorNorm = aSectorArg as Sector;
			if ( sectorNorm == null )
			{
				ResultBox.ShowError( "HGalWarpList: No sector to go to" );
				return;
			}
			WaitStateWithArgList arg;
			// Same 49-in-100 roll as HLrWarpList decides whether the enemy fires on arrival.
			if ( Utility.rnd.Next( 100 ) > 50 )
			{
				arg = new WaitStateWithArgList(
					new WaitStateWithArg( WaitState.HWARP_SHIP_GALAXY, boardUcArg, quadNorm, sectorNorm, aCost ),
					new WaitStateWithArg( WaitState.HTELEWARP_SHIP_QUADRANT, boardUcArg, quadNorm, sectorNorm ),
					new WaitStateWithArg( WaitState.KLINGONS_SETUP ),
					new WaitStateWithArg( WaitState.KLINGONS_FIRE, boardUcArg ),  //note: each of these calls sets up a new wait state
					new WaitStateWithArg( WaitState.CHECK_VICTORY )
				);
			}
			else
			{
				arg = new WaitStateWithArgList(
					new WaitStateWithArg( WaitState.HWARP_SHIP_GALAXY, boardUcArg, quadNorm, sectorNorm, aCost ),
					new WaitStateWithArg( WaitState.HTELEWARP_SHIP_QUADRANT, boardUcArg, quadNorm, sectorNorm ),
					new WaitStateWithArg( WaitState.CHECK_VICTORY )
				);
			}
			HandleWaitState( arg );
		}
		/// <summary>
		/// Player phaser shot. The SourceTarget is rebuilt from the first entry with the damage,
		/// hit type and weapon type given here. The same st object goes to FirePhaserWeapon and
		/// DetonateWeapons, so a target moved by FirePhaserWeapon is where the detonation plays.
		/// EnterpriseFire then takes the next queued Enterprise shot, if any, before the Klingons
		/// reply.
		/// </summary>
		private void HDetonatePhaserWeaponList( SrScanControl boardUcArg, List<SourceTarget> sourceTargetListArg, int aDmg, HitType aHType, EquipmentItem.EquipmentType aEType )
		{
			if ( Utility.Work.GalaxyMap.GetEnterpriseLocation()?.GetEnterpriseLocation() == null )
			{
				ResultBox.ShowError( "HDetonatePhaserWeaponList: Can't find Enterprise" );
				return;
			}
			// sourceTargetListArg must hold at least one entry; entries after the first are
			// ignored.
			SourceTarget st = new SourceTarget( sourceTargetListArg[ 0 ].From, sourceTargetListArg[ 0 ].To, aHType, aDmg, aEType );
			WaitStateWithArgList arg = new WaitStateWithArgList(
				new WaitStateWithArg( WaitState.FIREPHASERWEAPON, boardUcArg, st ),
				new WaitStateWithArg( WaitState.DETONATEWEAPONS, boardUcArg, st ),
				new WaitStateWithArg( WaitState.DESTROYTARGETS, boardUcArg, new List<Sector>() { st.To } ),
				new WaitStateWithArg( WaitState.ENTERPRISE_FIRE, boardUcArg ),
				new WaitStateWithArg( WaitState.KLINGONS_SETUP ),
				new WaitStateWithArg( WaitState.KLINGONS_FIRE, boardUcArg ),
				new WaitStateWithArg( WaitState.CHECK_VICTORY )
			);
			HandleWaitState( arg );
		}

		/// <summary>
		/// Starts an Enterprise attack from its current sector at the first sector of OtherArg2. A
		/// missing damage defaults to 0, hit type to NORMAL and weapon to Torpedo. Returns true
		/// because the new list now carries the turn; the list it was called from is not resumed.
		/// </summary>
		private bool EnterpriseSetupList( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SrScanControl boardUcArg = wa.OtherArg1 as SrScanControl;
			if ( boardUcArg == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "EnterpriseSetupList: BoardUcArg not set" );
				return false;
			}
			// OtherArg2 must be a non-empty List<Sector>, because only targetL[0] is read.
			List<Sector> targetL = wa.OtherArg2 as List<Sector>;
			int? damgN = wa.OtherArg3 as int?;
			int damg = damgN != null ? damgN.Value : 0;
			HitType? hType = wa.OtherArg4 as HitType?;
			HitType hitType = hType != null ? hType.Value : HitType.NORMAL;
			EquipmentItem.EquipmentType? eType = wa.OtherArg5 as EquipmentItem.EquipmentType?;
			EquipmentItem.EquipmentType equipType = eType != null ? eType.Value : EquipmentItem.EquipmentType.TORPEDOES;

			Sector enterpriseSec = Utility.Work.GalaxyMap.GetEnterpriseLocation()?.GetEnterpriseLocation();
			if ( enterpriseSec == null )
			{
				ResultBox.ShowError( "EnterpriseSetupList: Can't find Enterprise" );
				return false;
			}

			// ENTERPRISE_SETUP takes the SourceTarget as its OtherArg1 rather than a board,
			// because EnterpriseSetup needs no board; the board goes to the steps that animate.
			SourceTarget sourceTarget = new SourceTarget( enterpriseSec, targetL[ 0 ], hitType, damg, equipType );
			WaitStateWithArgList arg = new WaitStateWithArgList(
				new WaitStateWithArg( WaitState.ENTERPRISE_SETUP, sourceTarget ),
				new WaitStateWithArg( WaitState.ENTERPRISE_FIRE, boardUcArg ),
				new WaitStateWithArg( WaitState.KLINGONS_SETUP ),
				new WaitStateWithArg( WaitState.KLINGONS_FIRE, boardUcArg ),
				new WaitStateWithArg( WaitState.CHECK_VICTORY )
			);
			// HandleWaitState runs the new list synchronously up to its first animation before
			// this method returns.
			HandleWaitState( arg );

			return true;
		}

		private void HDetonateTorpedoWeaponList( SrScanControl boardUcArg, List<SourceTarget> sourceTargetListArg,
																								int aDmg, HitType aHType, EquipmentItem.EquipmentType aEType )
		{
			if ( Utility.Work.GalaxyMap.GetEnterpriseLocation()?.GetEnterpriseLocation() == null )
			{
				ResultBox.ShowError( "HDetonateTorpedoWeaponList: Can't find Enterprise" );
				return;
			}
			// As in the phaser list, st is one object shared by the fire and detonate steps, so a
			// target moved in FireTorpedoWeapon is where the torpedo detonates; ENTERPRISE_FIRE
			// then continues any queued Enterprise shots.
			SourceTarget st = new SourceTarget( sourceTargetListArg[ 0 ].From, sourceTargetListArg[ 0 ].To, aHType, aDmg, aEType );
			WaitStateWithArgList arg = new WaitStateWithArgList(
				new WaitStateWithArg( WaitState.FIRETORPEDOWEAPON, boardUcArg, st ),
				new WaitStateWithArg( WaitState.DETONATEWEAPONS, boardUcArg, st ),
				new WaitStateWithArg( WaitState.DESTROYTARGETS, boardUcArg, new List<Sector>() { st.To } ),
				new WaitStateWithArg( WaitState.ENTERPRISE_FIRE, boardUcArg ),
				new WaitStateWithArg( WaitState.KLINGONS_SETUP ),
				new WaitStateWithArg( WaitState.KLINGONS_FIRE, boardUcArg ),
				new WaitStateWithArg( WaitState.CHECK_VICTORY )
			);
			HandleWaitState( arg );
		}

		/// <summary>
		/// Enemy phaser-type shot, whose animation step depends on the shooter. A black hole uses
		/// FIREBLACKHOLEWEAPON (FireGravityWeapon returns false, so detonation follows at once);
		/// a Klingon and anything else (the Federation scout) use FIREKLINGONPHASERWEAPON, so
		/// ShipDamaged knows the shot as part of the enemy round. No KlingonsSetup follows, so
		/// KlingonsFire keeps taking entries from the queue KlingonsSetup already built.
		/// </summary>
		private void CDetonatePhaserWeaponList( SrScanControl boardUcArg, List<SourceTarget> sourceTargetListArg,
																								int aDmg, HitType aHType, EquipmentItem.EquipmentType aEType )
		{
			// from must be non-null because IsBlackHole is called on it; only the target is
			// checked.
			Sector from = sourceTargetListArg[ 0 ].From;
			Sector to = sourceTargetListArg[ 0 ].To;
			if ( to == null )
			{
				ResultBox.ShowError( "CDetonatePhaserWeaponList: Can't find Enterprise" );
				return;
			}
			bool isBlackHole = from.IsBlackHole();
			SourceTarget st = new SourceTarget( from, to, aHType, aDmg, aEType );
			WaitStateWithArg wa;
			if ( isBlackHole )
			{
				wa = new WaitStateWithArg( WaitState.FIREBLACKHOLEWEAPON, boardUcArg, st );
			}
			else
			{
				wa = new WaitStateWithArg( WaitState.FIREKLINGONPHASERWEAPON, boardUcArg, st );
			}
			WaitStateWithArgList arg = new WaitStateWithArgList(
				 wa,
				 new WaitStateWithArg( WaitState.DETONATEWEAPONS, boardUcArg, st ),
				 new WaitStateWithArg( WaitState.DESTROYTARGETS, boardUcArg, new List<Sector>() { st.To } ),  
					new WaitStateWithArg( WaitState.KLINGONS_FIRE, boardUcArg ),
					new WaitStateWithArg( WaitState.CHECK_VICTORY )
			);
			HandleWaitState( arg );
		}

		private void CDetonateDisruptorWeaponList( SrScanControl boardUcArg, List<SourceTarget> sourceTargetListArg,
																								int aDmg, HitType aHType, EquipmentItem.EquipmentType aEType )
		{
			// Only the target is checked here; the entry's own From, damage, hit type and weapon
			// type are used as they are.
			Sector to = sourceTargetListArg[ 0 ].To;
			if ( to == null )
			{
				ResultBox.ShowError( "CDetonateDisruptorWeaponList: Can't find target" );
				return;
			}
			// st is the caller's list entry itself, so FireTorpedoWeapon's change to st.To also
			// changes the entry in sourceTargetListArg.
			SourceTarget st = sourceTargetListArg[0];
			WaitStateWithArg wa = new WaitStateWithArg( WaitState.FIREKLINGONTORPEDOWEAPON, boardUcArg, st );
			WaitStateWithArgList arg = new WaitStateWithArgList(
				 wa,
				 new WaitStateWithArg( WaitState.DETONATEWEAPONS, boardUcArg, st ),
				 new WaitStateWithArg( WaitState.DESTROYTARGETS, boardUcArg, new List<Sector>() { st.To } ),  
					new WaitStateWithArg( WaitState.KLINGONS_FIRE, boardUcArg ),
					new WaitStateWithArg( WaitState.CHECK_VICTORY )
			);
			HandleWaitState( arg );
		}

		/// <summary>
		/// Gravity shot. FireGravityWeapon does nothing and returns false, so the sequence goes
		/// straight to detonation.
		/// </summary>
		private void CDetonateGravityList( SrScanControl boardUcArg, List<SourceTarget> sourceTargetListArg,
																								int aDmg, HitType aHType, EquipmentItem.EquipmentType aEType )
		{
			Sector to = sourceTargetListArg[ 0 ].To;
			if ( to == null )
			{
				ResultBox.ShowError( "CDetonateGravityList: Can't find target" );
				return;
			}
			SourceTarget st = sourceTargetListArg[ 0 ];
			WaitStateWithArg wa = new WaitStateWithArg( WaitState.FIREBLACKHOLEWEAPON, boardUcArg, st );
			WaitStateWithArgList arg = new WaitStateWithArgList(
				 wa,
				 new WaitStateWithArg( WaitState.DETONATEWEAPONS, boardUcArg, st ),
				 new WaitStateWithArg( WaitState.DESTROYTARGETS, boardUcArg, new List<Sector>() { st.To } ),
					new WaitStateWithArg( WaitState.KLINGONS_FIRE, boardUcArg ),
					new WaitStateWithArg( WaitState.CHECK_VICTORY )
			);
			HandleWaitState( arg );
		}

		// below are called by wait states
		private bool BoomCheck( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			return false;
		}

		private bool FlashLabel(WaitStateWithArg wa, WaitStateWithArgList aNextStates)
		{
			// Returns true because AllowDrawComplete on srScan's canvas receives the remaining
			// steps together with HandleWaitState as the callback that continues them.
			WpfGameLib.SpriteAnimatedSequenceImage.AllowDrawComplete( srScan.gc, aNextStates, HandleWaitState );

			return true;
		}

		private bool CheckVictory( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			ShipItem ship = Utility.Work.Ships.GetEnterprise();
			bool noEnterprise = ( ship == null || ship.EnergyValue < 1 );
			List<ResultLine> returnLineL = new List<ResultLine>();
			bool didUpdate;
			// Events run first and may change the map. When they report an update, the short-range
			// board, long-range scan and galaxy map are redrawn before victory is judged.
			Utility.Work.Events.CheckEvents( galMap.gc, returnLineL, this, out didUpdate );
			if ( didUpdate )
			{
				srScan.FillCurrentQuad();
				FillLrGalaxy();
			}
			TriState victoryFlag = Utility.Work.Victory.VictorySaveFederation( returnLineL );
			bool isSuccess = victoryFlag == TriState.SUCCESS;
			bool isFailure = victoryFlag == TriState.FAIL;
			// A decided outcome or a lost Enterprise times out all remaining conditions and starts
			// ENDGAMELIST as a new list; returning true keeps WaitPopper from resuming the old
			// one.
			if ( isSuccess || isFailure || noEnterprise )
			{
				Utility.Work.Victory.TimeOutAll();
				HandleWaitState( new WaitStateWithArgList(
					new WaitStateWithArg( WaitState.ENDGAMELIST )
				)  );
				return true;
			}

			// Messages are shown only when the game goes on. The mission list is refreshed, since
			// events may have changed condition states, and one box lists every message.
			if ( returnLineL.Count > 0 )
			{
				FillMissionLb();

				SoundManager.StartSound( SOUND_BRIDGE );
				string title = "Message from Starfleet Command";
				if ( returnLineL.Count > 1 )
				{
					title = "Messages from Starfleet Command";
				}
				ResultBox.Show( title, returnLineL, null, false );

				// This prefix matches the NEBULA mission text set in SetSpecStrings; when that
				// message comes first, the long-range scan is refilled.
				if ( returnLineL[ 0 ].Text.StartsWith( "Capture/Destroy" ) )
				{
					lrScan.Fill();
				}
			}

			return false;
		}

		private bool ResetMainScreen( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			this.Background = new SolidColorBrush( Colors.BurlyWood ); 
			return false;
		}

		private bool PreGame( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			// StartNewGame also calls ClearPreviousRectangles, so both the end-game path and a new
			// game clear the board's previous rectangles.
			Utility.Work.GalaxyMap.Reset();
			// With no ships, Save knows that no game is in progress.
			Utility.Work.Ships.Reset();
			srScan.ClearPreviousRectangles();
			return false;
		}

		bool StartGame( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			// OtherArg1 must be a Tuple<int,int>. Any other value clears the list, and the chain
			// then ends as END_TURN.
			Tuple<int, int> yearTuple = wa.OtherArg1 as Tuple<int, int>;
			if ( yearTuple == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "StartGame: Invalid arg passed" );
				return false;
			}
			EndRound();

			return false;
		}

		public void EndRound()
		{

		}

		public bool GameOverMessage( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			// Mission year multiplies every score term. In year 2, with Save the Federation won
			// (1000 × 2 = 2000) and 3 frigates destroyed (20 × 2 × 3 = 120), and no other
			// conditions or counts, the final score is 2120.
			int mult = Utility.Work.mMissionYear;

			bool isFedSaved;
			List<ResultLine> missionOnlyL = new List<ResultLine>();
			int missionScore = GetMissionScore( missionOnlyL, mult, out isFedSaved );

			List<ResultLine> shipCrewOnlyL = new List<ResultLine>();
			int shipCrewScore = GetShipCrewScore( shipCrewOnlyL, mult );
			int finalScore = shipCrewScore + missionScore;

			// missions
			List<ResultLine> finalLineL = new List<ResultLine>();
			finalLineL.Add( new ResultLine( "It is stardate " + Utility.GetStardateString() + ".", System.Drawing.Brushes.Blue, ResultBox.CenterState.Center ) );
			finalLineL.Add( new ResultLine( "", ResultBox.CenterState.Left ) );
			if ( isFedSaved )
			{
				SoundManager.StartSound( SOUND_FEDVIC );
				finalLineL.Add( new ResultLine( "*** You have destroyed all the Klingons ***", System.Drawing.Brushes.Green, ResultBox.CenterState.Center ) );
				finalLineL.Add( new ResultLine( "Starfleet commends you.", System.Drawing.Brushes.DarkGreen, ResultBox.CenterState.Center ) );
			}
			else
			{
				SoundManager.StartSound( SOUND_DEFEAT );
				finalLineL.Add( new ResultLine( "*** The mission has been aborted ***", System.Drawing.Brushes.Blue, ResultBox.CenterState.Center ) );
			}
			finalLineL.Add( new ResultLine( "", ResultBox.CenterState.Left ) );
			finalLineL.Add( new ResultLine( "Missions:", ResultBox.CenterState.Left ) );
			finalLineL.AddRange( missionOnlyL );
			finalLineL.Add( new ResultLine( "", ResultBox.CenterState.Left ) );
			finalLineL.Add( new ResultLine( "Ship/Crew Changes:", ResultBox.CenterState.Left ) );
			finalLineL.AddRange(shipCrewOnlyL);
			finalLineL.Add( new ResultLine( "", ResultBox.CenterState.Left ) );
			finalLineL.Add( new ResultLine( "", ResultBox.CenterState.Left ) );
			// A fixed-width font keeps the padded label and value columns from AddScoreLine
			// aligned.
			System.Drawing.Font font = new System.Drawing.Font( "Courier New", 14, System.Drawing.FontStyle.Bold );
			finalLineL.Add( new ResultLine( "Score (Mission Year " + Utility.Work.mMissionYear + ")", System.Drawing.Brushes.DarkBlue, ResultBox.CenterState.Center ) );
			finalLineL.Add( new ResultLine( "", ResultBox.CenterState.Left ) );
			finalLineL.Add( new ResultLine( finalScore.ToString(), System.Drawing.Brushes.DarkBlue, ResultBox.CenterState.Center ) );

			ResultBox resultBox = new ResultBox( "Game Over", false, 1024, 768, font, finalLineL, MessageBoxButtons.OK );
			resultBox.Show();

			return false;
		}

		/// <summary>
		/// Each condition adds Score * mult on success, subtracts it on failure and adds 0 while
		/// unknown. Save the Federation is worth 1000, so in year 3 it moves the total by +3000 or
		/// -3000. isFedSaved depends on the SAVEFEDERATION_CONDITION name used in FedFallEvent.
		/// </summary>
		private int GetMissionScore( List<ResultLine> lineL, int mult, out bool isFedSaved )
		{
			isFedSaved = false;
			int ret = 0;
			foreach ( VictoryConditionItem victoryConditionItem in Utility.Work.Victory.Items )
			{
				if ( victoryConditionItem.Name == VictoryCondition.SAVEFEDERATION_CONDITION )
				{
					isFedSaved = ( victoryConditionItem.IsSuccess == TriState.SUCCESS );
				}
				int conditionScore = 0;
				if ( victoryConditionItem.IsSuccess == TriState.SUCCESS )
				{
					conditionScore = victoryConditionItem.Score * mult;
				}
				else if ( victoryConditionItem.IsSuccess == TriState.FAIL )
				{
					conditionScore = - ( victoryConditionItem.Score * mult );
				}
				ret += conditionScore;
				AddScoreLine( lineL, victoryConditionItem.Name + " = ", conditionScore.ToString() );
			}
			return ret;
		}

		private int GetShipCrewScore( List<ResultLine> lineL, int mult )
		{
			// Destroyed ships score 20, 30 and 50 per ship per mission year for frigates,
			// battlecruisers and commanders. Each crew member lost costs 2 per year and each one
			// gained earns 1. In year 3, 2 frigates and 4 lost crew give 120 − 24 = 96.
			int frgDstrys = Utility.Work.FrgDestroyed;
			int frgScore = 20 * mult * frgDstrys;
			int batDstrys = Utility.Work.BatDestroyed;
			int batScore = 30 * mult * batDstrys;
			int cmdDstrys = Utility.Work.CmdDestroyed;
			int cmdScore = 50 * mult * cmdDstrys;
			int crewLost = Utility.Work.CrewLost;
			int crewLostScore = -( 2 * mult * crewLost );
			int crewGned = Utility.Work.CrewGained;
			int crewGnedScore = ( mult * crewGned );

			// Only nonzero terms get a line. With all counts zero a single "None" line is written,
			// which relies on lineL arriving empty.
			if ( frgScore > 0 )
			{
				AddScoreLine( lineL, frgDstrys + " Frigates destroyed = ", frgScore.ToString() );
			}
			if ( batScore > 0 )
			{
				AddScoreLine( lineL, batDstrys + " Battlecruisers destroyed = ", batScore.ToString() );
			}
			if ( cmdScore > 0 )
			{
				AddScoreLine( lineL, cmdDstrys + " Commanders destroyed = ", cmdScore.ToString() );
			}
			if ( crewLostScore < 0 )
			{
				AddScoreLine( lineL, crewLost + " crew lost = ", crewLostScore.ToString() );
			}
			if ( crewGnedScore > 0 )
			{
				AddScoreLine( lineL, crewGned + " crew gained = ", crewGnedScore.ToString() );
			}
			if ( lineL.Count < 1 )
			{
			AddScoreLine( lineL, "None", "" );
			}
			return frgScore + batScore + cmdScore + crewLostScore + crewGnedScore;
		}

		private void AddScoreLine( List<ResultLine> lineL, string aCol1, string aCol2 )
		{
			// PadRight and PadLeft only widen, so a label under 55 characters and a value under 8
			// give a 64-character row; longer text pushes the value column to the right.
			string paddedLabel = aCol1.PadRight( 55 );
			string paddedValue = aCol2.PadLeft( 8 );
			lineL.Add( new ResultLine( paddedLabel + " " + paddedValue, ResultBox.CenterState.Center ) );
		}

		public bool LoseGameOverMessage( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SoundManager.StartSound( SOUND_DEFEAT );

			List<string> messL = new List<string>();
			messL.Add( "*** The Enterprise has been destroyed ***" );
			messL.Add( "" );
			messL.Add( "The Federation will fall." );
			messL.Add( "" );
			ResultBox.Show( "Game Over", messL, null, false );

			return false;
		}
		private void EndRound2()
		{
			Utility.mState = WaitState.END_TURN;
		}
		private void StartRound()
		{
		}

		private bool EndGame( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			// Resets the ship log to the start prompt and hides the game tabs, leaving only the
			// intro tab until a new game fills the screen again.
			CreateShipsLog( true );
			LoadLogLbFromEntries( shipLogLb );

			HideTabs();
			// The controls are reinitialised with the same callbacks as in Window_Loaded; a change
			// to one set of Init calls must be mirrored in the other.
			srScan.Init( HandleWaitState, this, SetStatusGrid, UpdateInventory, PassTime, AddMessage, FillLrGalaxy, FillShipMove, DisplayShieldStrength, SelectRightSide, command ); 
			lrScan.Init( HandleWaitState, PassTime, AddMessage, SelectRightSide, FillShipMove, srScan );
			shipMove.Init( HandleWaitState, PassTime, SelectRightSide, AddMessage, RepairBtnRtn, DoMovement, DoWarpMovement, srScan );
			shipMoveG.Init( HandleWaitState, PassTime, SelectRightSide,  AddMessage, RepairBtnRtn, DoMovement, DoGalWarpMovement, srScan );
			galMap.Init( HandleWaitState, SelectRightSide, FillShipMove, srScan );
			return false;
		}
		public void FillShipMove()
		{
			shipMove.FillShipMove();
		}

		private bool HMoveShip( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SrScanControl boardArg = wa.OtherArg1 as SrScanControl;
			if ( boardArg == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "HMoveShip: BoardUcArg not set" );
				return false;
			}
			SoundManager.StartSound( SOUND_WARP );
			// OtherArg2 is the sector being left and OtherArg3 the destination. sNew is read
			// without a null check, so HMOVE_SHIP must carry a Sector there.
			Sector sOld = wa.OtherArg2 as Sector;
			Sector sNew = wa.OtherArg3 as Sector;
			string cost = wa.OtherArg4 as string ?? "(unknown)";
			command.AddEntry( "Moving to sector " + sNew.Row + "," + sNew.Col + "   " + cost, Brushes.Black );
			// Returns true because DoShipMovement receives aNextStates, and HTELEPORT_SHIP
			// continues from there.
			boardArg.DoShipMovement( sOld, sNew, aNextStates );
			return true;
		}

		private bool HTeleportShip( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SrScanControl boardArg = wa.OtherArg1 as SrScanControl;
			if ( boardArg == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "HTeleportShip: BoardUcArg not set" );
				return false;
			}
			// The old sector is looked up before the destination is marked, so the Enterprise is
			// still found at its starting sector.
			Quadrant qd = Utility.Work.GalaxyMap.GetEnterpriseLocation();
			Sector sOld = qd?.GetEnterpriseLocation();
			Sector destSec = wa.OtherArg2 as Sector;
			if ( destSec == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "HTeleportShip: destSec not set" );
				return false;
			}
			// The sprite is placed at the destination's canvas coordinates. ContentId then moves
			// from the old sector (set to -1) to the destination (the Enterprise id), and the
			// current quadrant is redrawn.
			boardArg.gc.SetPosition( Utility.mEnterpriseSequenceImage, destSec.ColToX(), destSec.RowToY(), 3 );
			sOld.ContentId = -1;
			destSec.ContentId = Utility.Work.mEnterpriseId;
			boardArg.Fill( qd, HandleWaitState );

			SetStatusGrid();
			return false;
		}

		private bool HWarpShipGalaxy( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SrScanControl boardArg = wa.OtherArg1 as SrScanControl;
			// OtherArg2 must be a Quadrant. It is used only for the log line, while
			// galMap.DoShipWarpMovement receives the rest of the list.
			string cost = wa.OtherArg4 as string ?? "(Unknown)";
			if ( boardArg == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "HWarpShipGalaxy: BoardUcArg not set" );
				return false;
			}

			SoundManager.StartSound( SOUND_WARP );
			Quadrant destQuad = wa.OtherArg2 as Quadrant;
			command.AddEntry( "Moved to quadrant " + destQuad.Row + "," + destQuad.Col + "   " + cost, Brushes.Black );

			galMap.DoShipWarpMovement( aNextStates );

			return true;
		}

		private bool HWarpShipQuadrant( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SrScanControl boardArg = wa.OtherArg1 as SrScanControl;
			string cost = wa.OtherArg4 as string ?? "(Unknown)";
			if ( boardArg == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "HWarpShipQuadrant: BoardUcArg not set" );
				return false;
			}

			SoundManager.StartSound( SOUND_WARP );
			// The warp animation runs on the short-range board here instead of the galaxy map;
			// otherwise this matches HWarpShipGalaxy.
			Quadrant destQuad = wa.OtherArg2 as Quadrant;
			command.AddEntry( "Moved to quadrant " + destQuad.Row + "," + destQuad.Col + "   " + cost, Brushes.Black );

			boardArg.DoShipWarpMovement( aNextStates );
			return true;
		}

		private bool HTeleWarpShipQuadrant( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SrScanControl boardArg = wa.OtherArg1 as SrScanControl;
			if ( boardArg == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "HTeleWarpShipQuadrant: BoardUcArg not set" );
				return false;
			}
			Quadrant qd;
			// The old sector and quadrant are read first, and the board is redrawn for the old
			// quadrant before anything moves.
			Sector sOld = Utility.Work.GalaxyMap.GetEnterpriseSector( out qd );
			SetStatusGrid();
			boardArg.Fill( qd, HandleWaitState );

			Quadrant destQuad = wa.OtherArg2 as Quadrant;
			if ( destQuad == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "HTeleWarpShipQuadrant: destination quadrant not set" );
				return false;
			}
			Sector destSec = wa.OtherArg3 as Sector;
			if ( destSec == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "HTeleWarpShipQuadrant: destination sector not set" );
				return false;
			}
			// An occupied target sector, for example one holding a star, is replaced by a random
			// empty sector in the destination quadrant.
			if ( !destSec.IsEmpty() )
			{
				destSec = destQuad.SelectRandomEmptySector();
			}
			boardArg.gc.FindImage( Utility.mEnterpriseSequenceImage.TaggedName, true );
			boardArg.gc.SetPosition( Utility.mEnterpriseSequenceImage, destSec.ColToX(), destSec.RowToY(), 3 );
			sOld.ContentId = -1;
			destSec.ContentId = Utility.Work.mEnterpriseId;
			if ( destQuad.GetKlingonCount() > 0 )
			{
				SoundManager.StartSound( SOUND_ALERT );
			}

			// After arrival the long-range scan is updated and the board is drawn for the new
			// quadrant. The scans and shields are then refreshed, since DisplayShieldStrength
			// checks whether the new quadrant is a nebula, and the command tab is brought forward.
			Utility.Work.GalaxyMap.DoLrScan();
			boardArg.Fill( destQuad, HandleWaitState );
			FillLrGalaxy();
			DisplayShieldStrength();
			SetCurrentTabName( "tabcommand" );
			return false;
		}

		private bool FirePhaserWeapon( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SrScanControl boardArg = wa.OtherArg1 as SrScanControl;
			if ( boardArg == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "FirePhaserWeapon: BoardUcArg not set" );
				return false;
			}
			SourceTarget st = wa.OtherArg2 as SourceTarget;
			if ( st == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "FirePhaserWeapon: OtherArg is not SourceTarget" );
				return false;
			}

			SoundManager.StartSound( SOUND_PHASER );
			Quadrant qd;
			// Combat takes place in the Enterprise's quadrant, so that quadrant is checked for
			// blocking objects, even for enemy shots.
			Utility.Work.GalaxyMap.GetEnterpriseSector( out qd );
			string err;
			Sector sec = Course.AdjustTargetForBlock( qd, st.From, st.To, null, out err );
			// On failure only an error is shown and aNextStates is not cleared, so WaitPopper goes
			// on to DETONATEWEAPONS with st.To unchanged.
			if ( sec == null )
			{
				ResultBox.ShowError( err ?? "Cannot calculate angle" );
				return false;
			}
			// st.To is replaced by the sector returned from AdjustTargetForBlock. Later steps
			// holding this same object, such as DetonateWeapons, use the adjusted sector.
			st.To = sec;
			// The phaser animation receives aNextStates and resumes it, so this method returns
			// true.
			boardArg.DoFirePhaser( st.From, sec, aNextStates );

			return true;
		}

		private bool FireGravityWeapon( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			return false;
		}

		private bool FireTorpedoWeapon( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SrScanControl boardArg = wa.OtherArg1 as SrScanControl;
			if ( boardArg == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "FireTorpedoWeapon: BoardUcArg not set" );
				return false;
			}
			SourceTarget st = wa.OtherArg2 as SourceTarget;
			if ( st == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "FireTorpedoWeapon: OtherArg is not SourceTarget" );
				return false;
			}
			SoundManager.StartSound( SOUND_TORP );
			Quadrant qd;
			Utility.Work.GalaxyMap.GetEnterpriseSector( out qd );
			string err;
			Sector sec = Course.AdjustTargetForBlock( qd, st.From, st.To, null, out err );
			if ( sec == null )
			{
				ResultBox.ShowError( err ?? "Cannot calculate angle" );
				return false;
			}
			// As with phasers, the shared st gets the adjusted target before the torpedo animation
			// starts, and the animation is also given st.EType.
			st.To = sec;
			boardArg.DoFireTorpedo( st.From, sec, st.EType, aNextStates );

			return true;
		}

		/// <summary>
		/// Builds the queue of Enterprise shots that EnterpriseFire drains. Pulse Disruptor targets every
		/// Klingon in the quadrant at 300 damage each, so three Klingons give three queued shots.
		/// Any other weapon queues only st.
		/// </summary>
		private bool EnterpriseSetup( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			// st is not null-checked, so the ENTERPRISE_SETUP step must carry a SourceTarget.
			SourceTarget st = wa.OtherArg1 as SourceTarget;
			Quadrant qd = Utility.Work.GalaxyMap.GetEnterpriseLocation();
			if ( qd == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "EnterpriseSetup: Enterprise not found" );
				return false;
			}
			// The original shot is kept in EnterpriseTarget even when Pulse Disruptor replaces it
			// with one shot per Klingon.
			Utility.Work.EnterpriseTarget = st;
			if ( st.EType == EquipmentItem.EquipmentType.PULSE_DISRUPTOR )
			{
				List<Sector> targetL = qd.GetAllKlingonLocations();
				Utility.Work.EnterpriseFiring = new List<SourceTarget>();
				foreach ( Sector sec in targetL )
				{
					Utility.Work.EnterpriseFiring.Add( new SourceTarget( st.From, sec, HitType.NORMAL, 300, EquipmentItem.EquipmentType.PULSE_DISRUPTOR ) );
				}
			}
			else
			{
				Utility.Work.EnterpriseFiring = new List<SourceTarget>() { st };
			}
			return false;
		}
		/// <summary>
		/// Fires one queued Enterprise shot per call, and an empty or null queue returns false so
		/// the sequence moves on. The detonate lists end each shot with another EnterpriseFire,
		/// which drains the queue one entry at a time.
		/// </summary>
		private bool EnterpriseFire( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SrScanControl boardArg = wa.OtherArg1 as SrScanControl;
			if ( Utility.Work.EnterpriseFiring == null || Utility.Work.EnterpriseFiring.Count < 1 )
			{
				return false;
			}
			if ( boardArg == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "EnterpriseFire: BoardUcArg not set" );
				return false;
			}
			// The shot is removed before its animation starts, so the next ENTERPRISE_FIRE visit
			// sees the following entry.
			SourceTarget st = Utility.Work.EnterpriseFiring[ 0 ];
			Utility.Work.EnterpriseFiring.RemoveAt( 0 );
			boardArg.DoEnterpriseFire( st.To, aNextStates );

			return true;
		}

		private bool KlingonsSetup( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			Quadrant qd = Utility.Work.GalaxyMap.GetEnterpriseLocation();
			if ( qd == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "KlingonsSetup: Enterprise not found" );
				return false;
			}
			// The new queue replaces any earlier one, and KlingonsFire consumes it one entry per
			// visit.
			Utility.Work.KlingonsFiring = qd.GetAllEnemyFirings();
			return false;
		}
		private bool KlingonsFire( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SrScanControl boardArg = wa.OtherArg1 as SrScanControl;
			// An empty or missing queue returns false, so the list moves on without enemy fire.
			// This check comes before the board check, so a missing board goes unnoticed while the
			// queue is empty.
			if ( Utility.Work.KlingonsFiring == null || Utility.Work.KlingonsFiring.Count < 1 )
			{
				return false;
			}
			if ( boardArg == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "KlingonsFire: BoardUcArg not set" );
				return false;
			}

			SourceTarget st = Utility.Work.KlingonsFiring[0];
			Sector from = Utility.Work.KlingonsFiring[ 0 ].From;
			Sector to = Utility.Work.KlingonsFiring[ 0 ].To;
			// The entry is removed before the checks, so a shot that fails them is dropped rather
			// than retried.
			Utility.Work.KlingonsFiring.RemoveAt( 0 );
			Quadrant qd;
			Utility.Work.GalaxyMap.GetEnterpriseSector( out qd );
			// A shot is fired only when it is in range (the nebula flag of the Enterprise's
			// quadrant is passed to InFiringRange), neither end is a wreck, and the shooter is not
			// a supply ship.
			if ( Utility.InFiringRange( qd.IsNebula, from, to )
						&& !from.IsWreck() && !to.IsWreck() && !from.IsSupplyShip() )
			{
				// Returns true below because DoKlingonsFire receives the rest of the list.
				boardArg.DoKlingonsFire(st,  aNextStates );
			}
			else
			{
				// A skipped shot goes on to the next queued entry; once the queue is empty this
				// returns false and WaitPopper continues aNextStates.
				return KlingonsFire( wa, aNextStates );
			}

			return true;
		}
		
		private bool DetonateWeapons( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SrScanControl boardArg = wa.OtherArg1 as SrScanControl;
			if ( boardArg == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "DetonateWeapons: BoardUcArg not set" );
				return false;
			}
			SourceTarget st = wa.OtherArg2 as SourceTarget;
			if ( st == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "FireTorpedoWeapon: OtherArg is not SourceTarget" );
				return false;
			}

			// A phaser leaves a line and a torpedo an image on the board. The line is checked
			// first, and only one of the two is removed per detonation.
			Line line = boardArg.gc.FindLine( SrScanControl.PHASER_LINE, true );
			if ( line != null )
			{
				boardArg.gc.RemoveLine( line );
			}
			else
			{
				Image image = boardArg.gc.FindImage( SrScanControl.TORPEDO_IMAGE, true );
				if ( image != null )
				{
					boardArg.gc.RemoveImage( image );
				}
			}
			// DoDetonateWeapons gets the possibly adjusted st.To together with the hit type and
			// damage, and takes over the rest of the list.
			boardArg.DoDetonateWeapons(st.To, st.HType, st.Damage, aNextStates );

			return true;
		}

		private bool RemoveBurst( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SrScanControl boardArg = wa.OtherArg1 as SrScanControl;
			if ( boardArg == null )
			{
				aNextStates.Clear();
				ResultBox.ShowError( "CDetonateWeapons: BoardUcArg not set" );
				return false;
			}

			// The status is refreshed before the burst is removed, and returning false lets the
			// list continue at once.
			SetStatusGrid();
			boardArg.DoRemoveBurst();

			return false;
		}

		/// <summary>
		/// Only the first sector is used, so squares must be non-empty. Whatever occupies it
		/// becomes a wreck type. The Enterprise is matched by id before the type checks, a Klingon
		/// becomes a battlecruiser wreck, a black hole, star or asteroid leaves nothing (EMPTY),
		/// and any other ship a frigate wreck.
		/// </summary>
		private bool DestroyTargets( WaitStateWithArg wa, WaitStateWithArgList aNextStates )
		{
			SrScanControl boardArg = wa.OtherArg1 as SrScanControl;
			List<Sector> squares = wa.OtherArg2 as List<Sector>;

			// squares must be non-empty, and boardArg is used without a null check, so
			// DESTROYTARGETS must carry the board in OtherArg1.
			Sector sec = squares[ 0 ];
			ShipItem ship = Utility.Work.Ships.GetId( sec.ContentId );
			if ( ship != null )
			{
				if ( ship.IdValue == Utility.Work.mEnterpriseId )
				{
					ship.TypeValue = ShipItem.ContentType.ENTWRECK;
				}
				else if ( ship.IsBlackHole() )
				{
					ship.TypeValue = ShipItem.ContentType.EMPTY;
				}
				else if ( ship.TypeValue == ShipItem.ContentType.KLINGON )
				{
					ship.TypeValue = ShipItem.ContentType.WRECK;
				}
				else if ( ship.TypeValue == ShipItem.ContentType.KCOMMANDER )
				{
					ship.TypeValue = ShipItem.ContentType.CMDWRECK;
				}
				else if ( ship.IsStar() || ship.IsAsteroid() )
				{
					ship.TypeValue = ShipItem.ContentType.EMPTY;
				}
				else
				{
					ship.TypeValue = ShipItem.ContentType.FRGWRECK;
				}
			}

			boardArg.GetImageFromCanvas( sec.Col, sec.Row );
			string err;
			// The hit sector is redrawn after its ship type changes. A failure shows an error and
			// returns false, which lets the list continue.
			if ( !boardArg.FillSector( sec, true, out err ) )
			{
				ResultBox.ShowError( "DestroyTargets: FillSector returned err: " + err );
				return false;
			}
			FillLrGalaxy();
			// The Enterprise's own sector is redrawn as well, on srScan rather than on boardArg.
			Sector enterpriseSec = Utility.Work.GalaxyMap.GetEnterpriseSector();
			srScan.FillSector( enterpriseSec, true, out err );
			logger.Info( "DestroyTargets: squares.Count=" + squares.Count );

			return false;
		}

		/// <summary>
		/// SetStatusGrid at the end also refills the inventory and mission lists.
		/// </summary>
		public void FillLrGalaxy()
		{
			lrScan.Fill();
			galMap.Fill();
			SetStatusGrid();
		}

		public void UpdateInventory()
		{
			FillLeaderLb();
			FillCrewLb();
			FillEquipmentLb();
			FillMissionLb();
		}

		public void SetStatusGrid()
		{
			quadSec.Content = Utility.Work.GalaxyMap.GetQuadrantName();
			stardateLbl.Content = "Stardate: " + Utility.GetStardateString();
			ShipItem ship = Utility.Work.Ships.GetEnterprise();
			if ( ship != null )
			{
				// The maximum is shown only while the value is below it: 2500 of 3000 shows
				// "Energy: 2500/3000", and a full 3000 shows "Energy: 3000".
				if ( ship.MaxEnergyValue > ship.EnergyValue )
				{
					energyLbl.Content = "Energy: " + ship.EnergyValue + "/" + ship.MaxEnergyValue;
				}
				else
				{
					energyLbl.Content = "Energy: " + ship.EnergyValue;
				}
			}
			else
			{
				energyLbl.Content = "Energy: ????";
			}
			// With no Enterprise the null-conditional yields null, so the torpedo label also falls
			// back to question marks.
			EquipmentItem equip = ship?.EquipmentValue.GetEquipType( EquipmentItem.EquipmentType.TORPEDOES );
			if ( equip != null )
			{
				if ( equip.MaxAllowedValue > equip.QuantityValue )
				{
					torpLbl.Content = "Torps: " + ( equip.QuantityValue + "/" + equip.MaxAllowedValue );
				}
				else
				{
					torpLbl.Content = "Torps: " + ( equip.QuantityValue + "" );
				}
			}
			else
			{
				torpLbl.Content = "Torps: ???";
			}
			FillLeaderLb();
			FillCrewLb();
			FillEquipmentLb();
			FillMissionLb();
		}

		private void RestoreTagFromId( List<Sector> squares )
		{
		}


		#endregion WaitStateProcessing

		public MainWindow()
		{
			InitializeComponent();
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			WindowState = WindowState.Normal;
		}

		private void Window_Loaded( object sender, RoutedEventArgs e )
		{
			Utility.UtilitySetup();
			HideTabs();
			// 'l' selects the long-range side; any character other than 's' hides the move panel
			// and shows the long-range scan.
			SelectRightSide( 'l', ShipMoveControl.ControlArea.NONE, null, null, null, null, false );
			CreateShipsLog( true );
			LoadLogLbFromEntries( shipLogLb );
			Utility.Work.Activities.Build();
			Utility.Work.Activities.FillActivityTab( ActivityGrid );
			// srScan is passed to the other controls, so all of them act on the same short-range
			// board; EndGame repeats these Init calls.
			srScan.Init( HandleWaitState, this, SetStatusGrid, UpdateInventory, PassTime, AddMessage, FillLrGalaxy, FillShipMove, DisplayShieldStrength, SelectRightSide, command );
			lrScan.Init( HandleWaitState, PassTime, AddMessage, SelectRightSide, FillShipMove, srScan );
			shipMove.Init( HandleWaitState, PassTime, SelectRightSide, AddMessage, RepairBtnRtn, DoMovement, DoWarpMovement, srScan );
			shipMoveG.Init( HandleWaitState, PassTime, SelectRightSide, AddMessage, RepairBtnRtn, DoMovement, DoGalWarpMovement, srScan );
			galMap.Init( HandleWaitState, SelectRightSide, FillShipMove, srScan );
		}

		private void HideTabs()
		{
			tabcommand.Visibility = Visibility.Hidden;
			tabinventory.Visibility = Visibility.Hidden;
			tabMissions.Visibility = Visibility.Hidden;
			tabgalaxy.Visibility = Visibility.Hidden;
			tabActivities.Visibility = Visibility.Hidden;
			SetCurrentTabName( "tabintro" );
		}

		public void SelectRightSide( char aSide, ShipMoveControl.ControlArea aArea, Quadrant aQd, Sector aSec, double? aCourse, double? aDistance, bool aIsManual )
		{
			// 's' shows the move panel with the given area, location, course and distance, and
			// hides the long-range scan.
			if ( aSide == 's' )
			{
				shipMove.Visibility = Visibility.Visible;
				shipMove.SetData( aArea, aQd, aSec, aCourse, aDistance, aIsManual );
				lrScan.Visibility = Visibility.Hidden;
				return;
			}
			srScan.ClearAimOverlay();
			shipMove.Visibility = Visibility.Hidden;
			lrScan.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Overload for the galaxy-map move panel. It refills the panel when shown and, unlike the
		/// other overload, leaves lrScan as it is when 's' is given.
		/// </summary>
		public void SelectRightSide( char aSide, ShipMoveGControl.ControlArea aArea, Quadrant aQd, Sector aSec, double? aCourse, double? aDistance )
		{
			if ( aSide == 's' )
			{
				shipMoveG.Visibility = Visibility.Visible;
				shipMoveG.SetData( aArea, aQd, aSec, aCourse, aDistance );
				shipMoveG.FillShipMove();
				return;
			}
			srScan.ClearAimOverlay();
			shipMoveG.Visibility = Visibility.Hidden;
			lrScan.Visibility = Visibility.Visible;
		}

		private void ShowTabs()
		{
			tabcommand.Visibility = Visibility.Visible;
			tabinventory.Visibility = Visibility.Visible;
			tabMissions.Visibility = Visibility.Visible;
			tabgalaxy.Visibility = Visibility.Visible;
			tabActivities.Visibility = Visibility.Visible;
		}

		public void DisplayShieldStrength()
		{
			int percent;
			string state;
			// Inside a nebula the percentage is forced to 0, so the label reads "--- DISABLED ---"
			// while charge remains and "--- OUT ---" when it is 0.
			if ( Utility.Work.GalaxyMap.GetEnterpriseLocation().IsNebula )
			{
				percent = 0;
				state = Utility.Work.mCurShieldStrength > 0 ? "DISABLED" : "OUT";
			}
			else
			{
				// The percentage is truncated to an integer: 1200 of 3000 gives 40, shown as
				// "Shields: 40%" in goldenrod.
				percent = (int)( Utility.Work.mCurShieldStrength * 100.0 / Utility.Work.mMaxShieldStrength );
				state = "OUT";
			}
			shieldLbl.Content = "Shields: " + ( percent > 0 ? percent + "%" : "--- " + state + " ---" );
			// Colour bands: above 70 is green, 36..70 goldenrod, 1..35 red, and 0 dark gray.
			if ( percent > 70 )
			{
				shieldLbl.Foreground = Brushes.Green;
			}
			else if ( percent > 35 )
			{
				shieldLbl.Foreground = Brushes.Goldenrod;
			}
			else if ( percent > 0 )
			{
				shieldLbl.Foreground = Brushes.Red;
			}
			else
			{
				shieldLbl.Foreground = Brushes.DarkGray;
			}
		}

		private void new1Game_Click( object sender, RoutedEventArgs e )
		{
			// Each New Game item passes its mission year, 1 to 5, boxed as an object through the
			// logging wrapper to MenuGameAction.
			WglUtility.Arg1ExceptionLogging( MenuGameAction, 1, "new1Game_Click", "menu game start" );
		}

		private void new2Game_Click( object sender, RoutedEventArgs e )
		{
			WglUtility.Arg1ExceptionLogging( MenuGameAction, 2, "new2Game_Click", "menu game start" );
		}

		private void new3Game_Click( object sender, RoutedEventArgs e )
		{
			WglUtility.Arg1ExceptionLogging( MenuGameAction, 3, "new3Game_Click", "menu game start" );
		}

		private void new4Game_Click( object sender, RoutedEventArgs e )
		{
			WglUtility.Arg1ExceptionLogging( MenuGameAction, 4, "new4Game_Click", "menu game start" );
		}

		private void new5Game_Click( object sender, RoutedEventArgs e )
		{
			WglUtility.Arg1ExceptionLogging( MenuGameAction, 5, "new5Game_Click", "menu game start" );
		}

		private void MenuGameAction( object arg1 )
		{
			// A non-int argument is ignored; otherwise the year is unboxed from the object.
			int? year = arg1 as int?;
			if ( !year.HasValue )
			{
				return;
			}
			StartNewGame( year.Value );
			SetStatusGrid();
		}

		/// <summary>
		/// Year-scaled setup. Klingons of all kinds are 10..24 plus 7 per year (year 1: 17..31,
		/// year 5: 45..59). Starbases are 2..3 plus year/2 with integer division (year 5: 4..5).
		/// The planet count is year + 1, which SetupQuadRandom does not use.
		/// </summary>
		public void StartNewGame( int aYear )
		{
			srScan.ClearPreviousRectangles();
			command.Clear();
			command.AddEntry( "The Federation is under attack.", Brushes.Red );
			int klingonCount = Utility.rnd.Next( 15 ) + 10 + aYear * 7;
			int starbaseCount = Utility.rnd.Next( 2 ) + 2 + aYear / 2;
			int planetCount = aYear + 1;
			Utility.Work.GalaxyMap.Reset();
			// Every game starts at stardate 34170. mMissionYear is set before SetGalaxySize and
			// CreateGameEvents because GetSpecEvents, SetRandomEvents and the ship log read it.
			Utility.Work.mStardate = 34170;
			Utility.Work.mMissionYear = aYear;
			Utility.Work.GalaxyMap.SetGalaxySize( aYear );
			// The time limit is 790 + 9 per year + 0..19, plus 15 in year 4 and 50 in year 5: year
			// 1 gives 799..818, and year 5 gives 885..904.
			int timeLimit = 790 + Utility.Work.mMissionYear * 9 + Utility.rnd.Next( 20 );
			if ( Utility.Work.mMissionYear == 5 )
			{
				timeLimit += 50;
			}
			else if ( Utility.Work.mMissionYear == 4 )
			{
				timeLimit += 15;
			}
			// Quadrants must exist before events are placed, since event locations index
			// GalaxyMap.Quadrants, and the events are placed before SetupQuadRandom fills the rest
			// of the galaxy.
			Utility.Work.GalaxyMap.CreateEmptyQuadrants();
			CreateGameEvents( aYear, timeLimit );
			Utility.Work.GalaxyMap.SetupQuadRandom( klingonCount, starbaseCount, planetCount, aYear );
			// The Enterprise comes from SetupQuadRandom. The maximum shield is half its maximum
			// energy by integer division (3000 gives 1500), and shields start full.
			ShipItem enterprise = Utility.Work.Ships.GetEnterprise();
			Utility.Work.mMaxShieldStrength = enterprise.MaxEnergyValue / 2;
			Utility.Work.mCurShieldStrength = Utility.Work.mMaxShieldStrength;
			DisplayShieldStrength();
			Utility.Work.ResetScoreCounts();
			Utility.Work.mScoutMessageSent = false;
			// The ship log is built after the ships exist, because its promotions and improvements
			// are applied to the Enterprise.
			CreateShipsLog( false );
			LoadLogLbFromEntries( shipLogLb );
			Utility.Work.GalaxyMap.DoLrScan();
			// If a screen area fails to fill, the tabs stay hidden and the alert sound is skipped.
			if ( !FillScreenAreas() )
			{
				return;
			}
			if ( Utility.Work.GalaxyMap.GetEnterpriseLocation().GetKlingonCount() > 0 )
			{
				SoundManager.StartSound( SOUND_ALERT );
			}
		}

		/// <summary>
		/// Events and victory conditions are cleared before the new ones are added. From year 2 a
		/// nebula is placed at least 2 quadrants from every event location. 59 times in 100
		/// (Next(100) &gt; 40) it holds a supply ship carrying alien-device cargo, plus 0..2 extra ships.
		/// </summary>
		private void CreateGameEvents( int aYear, int aTimeLimit )
		{
			// Both lists are emptied first so a new game keeps no events or conditions from the
			// last one; FedFallEvent then adds Save the Federation as condition 0.
			Utility.Work.Events.Reset();
			Utility.Work.Victory.Items.Clear();
			FedFallEvent( aTimeLimit );
			List<Tuple<EventItem.SpecEvent, int>> specL = GetSpecEvents( aTimeLimit );
			SetRandomEvents( specL );
			if ( aYear > 1 )
			{
				int row, col;
				// The nebula keeps the same 2-quadrant spacing, checked against the events added
				// so far.
				GetRandomLocNotNearSpecialEvent( 2, out row, out col );
				Quadrant nebula = Utility.Work.GalaxyMap.GetQuadrant( row, col );
				nebula.IsNebula = true;
				if ( Utility.rnd.Next( 100 ) > 40 )
				{
					nebula.AddShip( ShipItem.ContentType.KSUPPLY, 1 ).EquipmentValue.AddItem( new EquipmentItem( Utility.Work.GetNextId(), EquipmentItem.EquipmentType.AD_CARGO, EquipmentItem.EquipLevelType.ORDINARY, EquipmentItem.EquipLevelType.ORDINARY ) );
				}
				int extraCount = Utility.rnd.Next( 3 );
				if ( extraCount > 0 )
				{
					nebula.AddShip( null, extraCount );
				}
			}
		}

		private void SetRandomEvents( List<Tuple<EventItem.SpecEvent, int>> eventL )
		{
			// Mission start dates begin 10..109 stardates after game start. After each event they
			// step forward by 100 − 3 × year + 0..79, so in year 2 that step is 94..173.
			int stardate = Utility.Work.mStardate + Utility.rnd.Next( 100 ) + 10;
			int row, col;
			string initStr, failStr;
			ShipItem eventShip = null;
			foreach ( Tuple<EventItem.SpecEvent, int> specEvent in eventL )
			{
				// Each location keeps 2 quadrants away from earlier events; since this mission's
				// events are added below, later missions also avoid it.
				GetRandomLocNotNearSpecialEvent( 2, out row, out col );
				Quadrant qd = Utility.Work.GalaxyMap.GetQuadrant( row, col );
				// BLACKHOLE and the planet missions get their event ship from the quadrant setup,
				// while NEBULA, GRAVEYARD and SRESCUE get a new KSUPPLY ship with id 999 at sector
				// 5,5 of qd.
				switch ( specEvent.Item1 )
				{
					case EventItem.SpecEvent.BLACKHOLE:
						qd.SetUpBlackHoleQuad( Utility.Work.mMissionYear, true, out eventShip );
						break;

					case EventItem.SpecEvent.NEBULA:
						qd.SetUpNebulaQuad( Utility.Work.mMissionYear, false );
						eventShip = new LocShipItem( new ShipItem( 999, "Supply ship", ShipItem.ContentType.KSUPPLY, 100, 100, new PersonnelList(), new EquipmentList() ), qd.Row, qd.Col, 5, 5 );
						break;

					case EventItem.SpecEvent.GRAVEYARD:
						qd.SetUpGraveYardQuad( Utility.Work.mMissionYear, false );
						eventShip = new LocShipItem( new ShipItem( 999, "Grave ship", ShipItem.ContentType.KSUPPLY, 100, 100, new PersonnelList(), new EquipmentList() ), qd.Row, qd.Col, 5, 5 );
						break;

					case EventItem.SpecEvent.SRESCUE:
						qd.SetUpSRescueQuad( Utility.Work.mMissionYear, false );
						eventShip = new LocShipItem( new ShipItem( 999, "SRescue ship", ShipItem.ContentType.KSUPPLY, 100, 100, new PersonnelList(), new EquipmentList() ), qd.Row, qd.Col, 5, 5 );
						break;

					default:
						qd.SetUpPlanetEventQuad( Utility.Work.mMissionYear, out eventShip );
						break;
				}
				// A mission planet is recorded at its own sector; the missions without one at 5,5.
				LocShipItem location = qd.GetShipsOfType( eventShip.TypeValue ).Find( x => x.IdValue == eventShip.IdValue ) ?? new LocShipItem( eventShip, row, col, 5, 5 );
				SetSpecStrings( specEvent.Item1, location, out initStr, out failStr );
				// Each mission gets 50..99 stardates before it fails.
				int limit = Utility.rnd.Next( 50 ) + 50;
				AddSpecEvent( location, stardate, limit, initStr, failStr, specEvent.Item1 );
				stardate += 100 - Utility.Work.mMissionYear * 3 + Utility.rnd.Next( 80 );
			}
		}

		private void GetRandomLocNotNearSpecialEvent( int aMinRange, out int aRow, out int aCol )
		{
			// Up to 99 random quadrants are tried; after that 0,0 is returned, whatever its
			// distance from the events.
			for ( int tries = 0; tries < 99; tries++ )
			{
				int row = Utility.rnd.Next( Utility.Work.GalaxyMap.Quadrants.Count );
				int col = Utility.rnd.Next( Utility.Work.GalaxyMap.Quadrants[ 0 ].Count );
				bool isFree = true;
				foreach ( EventItem item in Utility.Work.Events )
				{
					// A quadrant is rejected when both the row and the column differences are
					// below aMinRange; with 2, this excludes the event's own quadrant and its
					// eight neighbours.
					if ( Math.Abs( row - item.SpyValue.QuadRValue ) < aMinRange && Math.Abs( col - item.SpyValue.QuadCValue ) < aMinRange )
					{
						isFree = false;
						break;
					}
				}
				if ( isFree )
				{
					aRow = row;
					aCol = col;
					return;
				}
			}
			aRow = 0;
			aCol = 0;
		}

		private List<Tuple<EventItem.SpecEvent, int>> GetSpecEvents( int aTimeLimit )
		{
			List<Tuple<EventItem.SpecEvent, int>> specL = new List<Tuple<EventItem.SpecEvent, int>>();
			// Each recurring mission gets a random sort key of 0..99. Only the lowest min(year, 4)
			// are kept, so year 1 keeps one mission and year 4 or later keeps all four.
			specL.Add( new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.FOOD, Utility.rnd.Next( 100 ) ) );
			specL.Add( new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.PLAGUE, Utility.rnd.Next( 100 ) ) );
			specL.Add( new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.RIOT, Utility.rnd.Next( 100 ) ) );
			specL.Add( new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.EVAC, Utility.rnd.Next( 100 ) ) );
			specL.Sort( SpecCompare );
			int maxCount = Math.Min( Utility.Work.mMissionYear, 4 );
			while ( specL.Count > maxCount )
			{
				specL.RemoveAt( specL.Count - 1 );
			}
			// The year's unique missions are added with keys of 0..19, 10..29 or 20..39, and the
			// combined list is sorted again, so they usually come early. List.Sort is not stable,
			// so equal keys may come in either order.
			specL.AddRange( GetUniqueEvents( Utility.Work.mMissionYear ) );
			specL.Sort( SpecCompare );
			return specL;
		}

		private List<Tuple<EventItem.SpecEvent, int>> GetUniqueEvents( int aMissionYear )
		{
			List<Tuple<EventItem.SpecEvent, int>> uniqueL = new List<Tuple<EventItem.SpecEvent, int>>();
			// Year 1 adds GRAVEYARD, year 2 GRAVEYARD and SRESCUE, year 3 SRESCUE and NEBULA, year
			// 4 NEBULA and BLACKHOLE, and any other year NEBULA, BLACKHOLE and SRESCUE. Inserting
			// at 0 does not decide their order, since the caller sorts.
			switch ( aMissionYear )
			{
				case 1:
					uniqueL.Insert( 0, new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.GRAVEYARD, Utility.rnd.Next( 20 ) ) );
					break;

				case 2:
					uniqueL.Insert( 0, new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.GRAVEYARD, Utility.rnd.Next( 20 ) ) );
					uniqueL.Insert( 0, new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.SRESCUE, 10 + Utility.rnd.Next( 20 ) ) );
					break;

				case 3:
					uniqueL.Insert( 0, new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.SRESCUE, Utility.rnd.Next( 20 ) ) );
					uniqueL.Insert( 0, new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.NEBULA, 10 + Utility.rnd.Next( 20 ) ) );
					break;

				case 4:
					uniqueL.Insert( 0, new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.NEBULA, Utility.rnd.Next( 20 ) ) );
					uniqueL.Insert( 0, new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.BLACKHOLE, 10 + Utility.rnd.Next( 20 ) ) );
					break;

				default:
					uniqueL.Insert( 0, new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.NEBULA, Utility.rnd.Next( 20 ) ) );
					uniqueL.Insert( 0, new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.BLACKHOLE, 10 + Utility.rnd.Next( 20 ) ) );
					uniqueL.Insert( 0, new Tuple<EventItem.SpecEvent, int>( EventItem.SpecEvent.SRESCUE, 20 + Utility.rnd.Next( 20 ) ) );
					break;
			}
			return uniqueL;
		}

		private void AddSpecEvent( LocShipItem rescuePlanet, int aStardate, int aLimit, string initStr, string failStr, EventItem.SpecEvent aEventId )
		{
			// The start event at aStardate adds the objective, and the fail event at aStardate +
			// aLimit removes it with failStr; with 34250 and a limit of 70, the mission fails at
			// 34320. Both events share the location, the text and the event id.
			EventItem startEvent = new EventItem( EventItem.EType.ADDOBJECTIVE, Side.WHITE, false, aStardate, "rescueplanet", "Click on planet while in orbit.\r\n", aLimit, rescuePlanet, initStr, null, aEventId );
			Utility.Work.Events.AddItem( startEvent );
			EventItem failEvent = new EventItem( EventItem.EType.REMOVE_OBJECTIVE, Side.WHITE, false, aStardate + aLimit, "rescueplanet", failStr, 33, rescuePlanet, initStr, "rescue1", aEventId );
			Utility.Work.Events.AddItem( failEvent );
		}

		private void SetSpecStrings( EventItem.SpecEvent aSpecEvent, LocShipItem rescuePlanet, out string initStr, out string failStr )
		{
			// Planet missions name their sector through CoordString, while NEBULA, GRAVEYARD and
			// SRESCUE use QuadCoordString. RIOT and any other value take the riot text. The NEBULA
			// text begins "Capture/Destroy", which CheckVictory tests.
			switch ( aSpecEvent )
			{
				case EventItem.SpecEvent.FOOD:
					initStr = "Deliver needed food to  " + rescuePlanet.CoordString();
					failStr = "The population died from starvation!";
					break;

				case EventItem.SpecEvent.PLAGUE:
					initStr = "Deliver plague cure to  " + rescuePlanet.CoordString();
					failStr = "The population died from the plague!";
					break;

				case EventItem.SpecEvent.EVAC:
					initStr = "Evacuate failing colony at  " + rescuePlanet.CoordString();
					failStr = "Natural disasters destroyed the colony!";
					break;

				case EventItem.SpecEvent.BLACKHOLE:
					initStr = "Evacuate research base at  " + rescuePlanet.CoordString();
					failStr = "The scientists dropped into the black hole!";
					break;

				case EventItem.SpecEvent.NEBULA:
					initStr = "Capture/Destroy Klingon supply ship at  " + rescuePlanet.QuadCoordString();
					failStr = "The supply ship escaped!";
					break;

				case EventItem.SpecEvent.GRAVEYARD:
					initStr = "Find Federation fleet near  " + rescuePlanet.QuadCoordString();
					failStr = "This mystery will have to wait. We have more pressing matters.";
					break;

				case EventItem.SpecEvent.SRESCUE:
					initStr = "Rescue Federation Scout at  " + rescuePlanet.QuadCoordString();
					failStr = "The Scout ship was lost with all hands.";
					break;

				default:
					initStr = "End the riots at  " + rescuePlanet.CoordString();
					failStr = "Chaos devastated the colony!";
					break;
			}
		}

		private int SpecCompare( Tuple<EventItem.SpecEvent, int> x, Tuple<EventItem.SpecEvent, int> y )
		{
			// Sorts ascending by key; the keys stay below 100, so the subtraction cannot overflow.
			return x.Item2 - y.Item2;
		}

		private void RepairBtnRtn()
		{
			ShipItem enterprise = Utility.Work.Ships.GetEnterprise();
			// With Klingons present, resting costs 1 stardate and uses the combat rest type; in a
			// quadrant with none it costs 10 and uses the peaceful type.
			int klingonCount = Utility.Work.GalaxyMap.GetEnterpriseLocation().GetKlingonCount();
			Utility.Work.mStardate += klingonCount > 0 ? 1 : 10;
			enterprise.Rest( klingonCount > 0 ? ShipItem.RestType.SPACE_COMBAT : ShipItem.RestType.SPACE_PEACE, PassTime, AddMessage );
			// The board and status are redrawn so that changes made by Rest show.
			srScan.FillCurrentQuad();
			List<string> messL = new List<string>();
			command.AddEntryRange( messL, Brushes.Black );
			SetStatusGrid();
		}

		/// <summary>
		/// The name SAVEFEDERATION_CONDITION is matched in GetMissionScore. Warnings fall at 60% and
		/// 80% of the time limit (truncated), and collapse comes at the limit. Starting at 34170
		/// with a limit of 800 gives 34650, 34810 and 34970.
		/// </summary>
		private void FedFallEvent( int aTimeLimit )
		{
			VictoryConditionItem fedItem = new VictoryConditionItem( VictoryCondition.SAVEFEDERATION_CONDITION, TriState.UNDECIDED, false, "aFigureName", Side.WHITE, 1000, "Destroy every Klingon ship in Galaxy.", Utility.Work.mStardate + aTimeLimit, EventItem.SpecEvent.FALL );
			Utility.Work.Victory.Items.Add( fedItem );
			EventItem warnEvent = new EventItem( EventItem.EType.MESSAGE, Side.WHITE, false, Utility.Work.mStardate + (int)( aTimeLimit * 0.6 ), "fedfall", "Federation morale is sagging.", 33, new LocShipItem(), VictoryCondition.SAVEFEDERATION_CONDITION, "rescue2", EventItem.SpecEvent.FALL );
			Utility.Work.Events.AddItem( warnEvent );
			warnEvent = new EventItem( EventItem.EType.MESSAGE, Side.WHITE, false, Utility.Work.mStardate + (int)( aTimeLimit * 0.8 ), "fedfall", "The Federation is teetering on collapse.", 33, new LocShipItem(), VictoryCondition.SAVEFEDERATION_CONDITION, "rescue2", EventItem.SpecEvent.FALL );
			Utility.Work.Events.AddItem( warnEvent );
			EventItem failEvent = new EventItem( EventItem.EType.REMOVE_OBJECTIVE, Side.WHITE, false, Utility.Work.mStardate + aTimeLimit, "fedfall", "The Federation has collapsed from Klingon pressure!", 33, new LocShipItem(), VictoryCondition.SAVEFEDERATION_CONDITION, "rescue2", EventItem.SpecEvent.FALL );
			Utility.Work.Events.AddItem( failEvent );
		}

		private bool FillScreenAreas()
		{
			// The side lists are filled before the quadrant lookup, so they refresh even when a
			// later step fails.
			FillLeaderLb();
			FillCrewLb();
			FillEquipmentLb();
			FillMissionLb();
			Quadrant qd = Utility.Work.GalaxyMap.GetEnterpriseLocation();
			if ( qd == null )
			{
				ResultBox.ShowError( "FillScreenAreas: GetEnterprise() failed" );
				return false;
			}
			// Each control is filled in turn; the first failure shows its error and stops, leaving
			// the tabs hidden.
			if ( !srScan.Fill( qd, null ) )
			{
				ResultBox.ShowError( "FillScreenAreas: srScan.Fill locations failed" );
				return false;
			}
			if ( !lrScan.Fill() )
			{
				ResultBox.ShowError( "FillScreenAreas: lrScan.Fill locations failed" );
				return false;
			}
			if ( !galMap.Fill() )
			{
				ResultBox.ShowError( "FillScreenAreas: galMap.Fill locations failed" );
				return false;
			}
			// Runs only after all three fills succeed, and ShowTabs then reveals the game tabs.
			qd.RemoveUnusedFromCanvas( srScan.gc );
			ShowTabs();
			return true;
		}

		private void CreateShipsLog( bool aShowNew )
		{
			// The log is always rebuilt from empty.
			Utility.Work.LogEntries.Reset();
			if ( aShowNew )
			{
				Utility.Work.LogEntries.AddEntry( "", "Black" );
				Utility.Work.LogEntries.AddEntry( "Click File -> New Game to start.", "Black" );
				return;
			}
			// Every earlier year is logged as a full year and the current one as partial; in year
			// 3, years 1 and 2 are full and year 3 is partial. mMissionYear must be set and the
			// Enterprise must exist first.
			int year = 1;
			for ( ; year < Utility.Work.mMissionYear; year++ )
			{
				ShipLogResults( year, true );
			}
			ShipLogResults( year, false );
			Utility.Work.LogEntries.AddEntry( "", "Black" );
			Utility.Work.LogEntries.AddEntry( "The Klingons have invaded the Federation!", "DarkRed" );
			Utility.Work.LogEntries.AddEntry( "Enterprise recalled for defense. The situation looks grim.", "Black" );
		}

		/// <summary>
		/// A full year records 40..49 planets, three officer promotions, a 50% crew promotion and
		/// two or (80%) three improvements. A partial year records 20..29 planets, one promotion, a
		/// 20% crew promotion, two improvements and, while sensors are below VETERAN, a 49% sensor
		/// upgrade.
		/// </summary>
		private void ShipLogResults( int year, bool aIsFullYear )
		{
			// A blank line separates the years, but none comes before the first.
			if ( Utility.Work.LogEntries.GetCount() > 0 )
			{
				Utility.Work.LogEntries.AddEntry( "", "Black" );
			}
			Utility.Work.LogEntries.AddEntry( "Year " + year, "Blue" );
			int planetCount = ( aIsFullYear ? 40 : 20 ) + Utility.rnd.Next( 10 );
			Utility.Work.LogEntries.AddEntry( planetCount + " planets explored", "Black" );
			if ( aIsFullYear )
			{
				// A full year adds two extra promotions, one random and one for the least
				// promotable person, before the promotion that every year gets.
				LogPromotion( -1 );
				LogPromotion( 1 );
			}
			LogPromotion( -1 );
			ShipItem enterprise = Utility.Work.Ships.GetEnterprise();
			if ( Utility.rnd.Next( 10 ) < ( aIsFullYear ? 5 : 2 ) )
			{
				PersonnelItem crew = enterprise.PersonnelValue.GetPersType( PersonnelItem.PersType.CREW );
				// ERROR from GetNextLevel means there is no higher level, so no promotion is made.
				if ( crew.SubItems[ 0 ].GetNextLevel() != PersonnelItem.PersLevelType.ERROR )
				{
					Utility.Work.LogEntries.AddEntry( crew.SubItems.Promote( PersonnelItem.PersType.CREW ), "DarkGreen" );
				}
			}
			LogImprovement();
			LogImprovement();
			if ( Utility.rnd.Next( 10 ) < 8 && aIsFullYear )
			{
				LogImprovement();
			}
			if ( !aIsFullYear && Utility.Work.GetEnterpriseEquipment( EquipmentItem.EquipmentType.SR_SENSORS ).EquipLevelValue < EquipmentItem.EquipLevelType.VETERAN
				&& Utility.rnd.Next( 100 ) > 50 )
			{
				Utility.Work.LogEntries.AddEntry( enterprise.EquipmentValue.Promote( EquipmentItem.EquipmentType.SR_SENSORS ), "DarkBlue" );
			}
		}

		/// <summary>
		/// Makes up to ten tries, each 60% promotable equipment and 40% alien tech. Alien Device and
		/// Pulse Disruptor are added or incremented as items; any other type is promoted. No candidate after
		/// ten tries logs nothing.
		/// </summary>
		private void LogImprovement()
		{
			EquipmentItem.EquipmentType candidate = EquipmentItem.EquipmentType.ERROR;
			ShipItem enterprise = Utility.Work.Ships.GetEnterprise();
			for ( int tries = 0; tries < 10; tries++ )
			{
				if ( Utility.rnd.Next( 100 ) < 60 )
				{
					candidate = enterprise.EquipmentValue.GetRandomPromotableCandidate();
				}
				else
				{
					candidate = enterprise.EquipmentValue.GetAlienTechCandidate();
				}
				if ( candidate != EquipmentItem.EquipmentType.ERROR )
				{
					break;
				}
			}
			if ( candidate == EquipmentItem.EquipmentType.ERROR )
			{
				return;
			}
			if ( candidate == EquipmentItem.EquipmentType.ADEVICE )
			{
				enterprise.EquipmentValue.AddOrIncrementItem( EquipmentItem.EquipmentType.ADEVICE, EquipmentItem.EquipLevelType.ORDINARY, 99 );
				EquipmentItem equip = enterprise.EquipmentValue.GetEquipType( EquipmentItem.EquipmentType.ADEVICE );
				Utility.Work.LogEntries.AddEntry( "Acquired an " + equip.NameValue, "DarkBlue" );
				return;
			}
			if ( candidate == EquipmentItem.EquipmentType.PULSE_DISRUPTOR )
			{
				enterprise.EquipmentValue.AddOrIncrementItem( EquipmentItem.EquipmentType.PULSE_DISRUPTOR, EquipmentItem.EquipLevelType.ORDINARY, 99 );
				EquipmentItem equip = enterprise.EquipmentValue.GetEquipType( EquipmentItem.EquipmentType.PULSE_DISRUPTOR );
				Utility.Work.LogEntries.AddEntry( "Acquired a " + equip.NameValue, "DarkBlue" );
				return;
			}
			Utility.Work.LogEntries.AddEntry( enterprise.EquipmentValue.Promote( candidate ), "DarkBlue" );
		}

		private void LogPromotion( int aFlag )
		{
			// aFlag -1 picks a random promotable person and any other value the least promotable
			// one; if all ten tries return ERROR, nothing is logged.
			PersonnelItem.PersType candidate = PersonnelItem.PersType.ERROR;
			ShipItem enterprise = Utility.Work.Ships.GetEnterprise();
			for ( int tries = 0; tries < 10; tries++ )
			{
				if ( aFlag == -1 )
				{
					candidate = enterprise.PersonnelValue.GetRandomPromotableCandidate();
				}
				else
				{
					candidate = enterprise.PersonnelValue.GetLeastPromotableCandidate();
				}
				if ( candidate != PersonnelItem.PersType.ERROR )
				{
					break;
				}
			}
			if ( candidate == PersonnelItem.PersType.ERROR )
			{
				return;
			}
			Utility.Work.LogEntries.AddEntry( enterprise.PersonnelValue.Promote( candidate ), "DarkGreen" );
		}

		private void LoadLogLbFromEntries( ListBox aShipLogLb )
		{
			aShipLogLb.Items.Clear();
			foreach ( ShipLogEntryItem entry in Utility.Work.LogEntries )
			{
				// Stored colour names such as "DarkGreen" are turned into brushes by
				// ToSolidColorBrush.
				ListBoxItem item = new ListBoxItem() { Content = entry.ContentValue, Foreground = Utility.ToSolidColorBrush( entry.ForegroundValue ) };
				aShipLogLb.Items.Add( item );
			}
		}

		private void FillCrewLb()
		{
			ShipItem enterprise = Utility.Work.Ships.GetEnterprise();
			// With no Enterprise this returns before clearing, so both lists keep their previous
			// contents.
			if ( enterprise == null )
			{
				return;
			}
			crewLb.Items.Clear();
			crewBonusLb.Items.Clear();
			PersonnelItem crew = enterprise.PersonnelValue.GetPersType( PersonnelItem.PersType.CREW );
			int crewCount = crew.GetCrewCount();
			string title = "Crew (" + crewCount + ")";
			crewLb.Items.Add( PersonnelItem.CreateCrewLbLine( null, title ) );
			foreach ( CrewSummary summary in CrewSummary.CreateCrewSummaryList( enterprise.PersonnelValue ) )
			{
				ListBoxItem item = new ListBoxItem() { Content = summary.ToCondensedString(), Foreground = Utility.ToSolidColorBrush( "Brown" ) };
				crewLb.Items.Add( item );
			}
			crewBonusLb.Items.Add( new ListBoxItem() { Content = "Bonuses (5 best in crew)" } );
			PersonnelList crewL = enterprise.PersonnelValue.GetCrew();
			// Races are collected in first-seen order without duplicates, giving one bonus line
			// per race; a crew of four drawn from two races gives two bonus lines.
			List<PersonnelItem.RaceType> raceL = new List<PersonnelItem.RaceType>();
			foreach ( PersonnelItem pers in crewL )
			{
				if ( !raceL.Contains( pers.RaceValue ) )
				{
					raceL.Add( pers.RaceValue );
				}
			}
			foreach ( PersonnelItem.RaceType race in raceL )
			{
				string bonus = crewL.GetRaceBonusString( race );
				ListBoxItem item = new ListBoxItem() { Content = bonus, Foreground = Utility.ToSolidColorBrush( "Brown" ) };
				crewBonusLb.Items.Add( item );
			}
		}

		private void FillLeaderLb()
		{
			leaderLb.Items.Clear();
			ShipItem enterprise = Utility.Work.Ships.GetEnterprise();
			if ( enterprise == null )
			{
				return;
			}
			leaderLb.Items.Add( PersonnelItem.CreateOfficerLbLine( null, "Leaders" ) );
			foreach ( PersonnelItem pers in enterprise.PersonnelValue )
			{
				// Everyone except the CREW entry is listed as a leader; FillCrewLb summarises the
				// crew.
				if ( pers.PersValue != PersonnelItem.PersType.CREW )
				{
					leaderLb.Items.Add( PersonnelItem.CreateOfficerLbLine( pers, "Leaders" ) );
				}
			}
		}

		private void FillEquipmentLb()
		{
			equipLb.Items.Clear();
			specialLb.Items.Clear();
			ShipItem enterprise = Utility.Work.Ships.GetEnterprise();
			if ( enterprise == null )
			{
				return;
			}
			// Two passes split the equipment into standard items for equipLb and all others for
			// specialLb, each keeping the ship's order.
			foreach ( EquipmentItem equip in enterprise.EquipmentValue )
			{
				if ( EquipmentItem.IsStandardEquipment( equip.EquipTypeValue ) )
				{
					equipLb.Items.Add( EquipmentItem.CreateEquipLbLine( equip, "Equipment" ) );
				}
			}
			foreach ( EquipmentItem equip in enterprise.EquipmentValue )
			{
				if ( !EquipmentItem.IsStandardEquipment( equip.EquipTypeValue ) )
				{
					specialLb.Items.Add( EquipmentItem.CreateEquipLbLine( equip, "Equipment" ) );
				}
			}
		}

		private void FillMissionLb()
		{
			curMissions.Items.Clear();
			// One label per victory condition, in list order. curMissions_SelectionChanged maps a
			// selected index straight back into Victory.Items, so the two orders must match.
			foreach ( VictoryConditionItem item in Utility.Work.Victory.Items )
			{
				Brush brush;
				if ( item.IsSuccess == TriState.FAIL )
				{
					brush = Brushes.Red;
				}
				else if ( item.IsSuccess == TriState.SUCCESS )
				{
					brush = Brushes.Green;
				}
				else
				{
					brush = Brushes.Black;
				}
				Label lbl = new Label() { Content = item.Name, FontSize = 24, FontWeight = FontWeights.DemiBold, FontStyle = FontStyles.Italic, Foreground = brush };
				curMissions.Items.Add( lbl );
			}
			// The first condition is described by default; in a game started here that is Save the
			// Federation, which FedFallEvent adds first.
			curdescLbl.Content = Utility.Work.Victory.Items.Count > 0 ? Utility.Work.Victory.Items[ 0 ].GetDescription() : "";
		}

		private void loadGame_Click( object sender, RoutedEventArgs e )
		{
			WglUtility.Arg1ExceptionLogging( LoadGameAction, 1, "loadGame_Click", "menu game load" );
		}

		private void LoadGameAction( object arg1 )
		{
			// The file must exist in the working directory. A failed read returns before any
			// redraw, so the screen is not refreshed.
			if ( !File.Exists( SaveFileName ) )
			{
				ResultBox.ShowError( "No save file to read in" );
				return;
			}
			if ( !Utility.Work.ReadFile( SaveFileName, false ) )
			{
				ResultBox.ShowError( "LoadGameAction: Read save.xml failed" );
				return;
			}
			// After a successful read, the status, log, shields and every screen area are redrawn
			// from the loaded state.
			SetStatusGrid();
			LoadLogLbFromEntries( shipLogLb );
			DisplayShieldStrength();
			FillScreenAreas();
		}

		private void saveGame_Click( object sender, RoutedEventArgs e )
		{
			if ( Utility.Work.Ships.GetCount() < 1 )
			{
				ResultBox.ShowError( "Your aren't in a game to save yet." );
				return;
			}
			if ( !Utility.Work.WriteFile( SaveFileName ) )
			{
				ResultBox.ShowError( "saveGame_Click: Write save.xml failed" );
				return;
			}
			ResultBox.Show( "Success", "Game saved successfully", null, false, ResultBox.CenterState.Left );
		}

		private void mnuInstructions_Click( object sender, RoutedEventArgs e )
		{
			WglUtility.ButtonActionExceptionLogging( InstructionsAction, "mnuInstructions_Click", "Instructions Menu" );
		}

		private void InstructionsAction()
		{
			// Opens the relative path through the shell's default handler, so the instructions
			// page must be under Web in the working directory.
			System.Diagnostics.Process.Start( "Web\\instructions.htm" );
		}

		private void boomButton_Click( object sender, RoutedEventArgs e )
		{
			// A one-item list: BoomCheck returns false, the list is then empty, and the chain ends
			// as END_TURN.
			WaitStateWithArgList arg = new WaitStateWithArgList( new WaitStateWithArg( WaitState.BOOM_CHECK, null ) );
			HandleWaitState( arg );
		}

		private void about_Click( object sender, RoutedEventArgs e )
		{
			WglUtility.ButtonActionExceptionLogging( AboutAction, "about_Click", "About Menu" );
		}

		private void AboutAction()
		{
			AboutWindow aboutWindow = new AboutWindow();
			aboutWindow.ShowDialog();
		}

		/// <summary>
		/// These three wrappers are handed to the move panels' Init as movement callbacks; the
		/// galaxy panel's warp goes through galMap instead of srScan.
		/// </summary>
		public bool DoMovement( Sector gs )
		{
			return srScan.DoMovement( gs );
		}

		public bool DoWarpMovement( Quadrant gq, Sector gs, int aWarpFactor )
		{
			return srScan.DoWarpMovement( gq, gs, aWarpFactor );
		}

		public bool DoGalWarpMovement( Quadrant gq, Sector gs, int aWarpFactor )
		{
			return galMap.DoLrWarpMovement( gq, gs, aWarpFactor );
		}

		public string GetCurrentTabName()
		{
			return ( tabctrl.SelectedItem as TabItem )?.Name;
		}

		public void SetCurrentTabName( string aName )
		{
			// The tab is looked up by name with FindName; an unknown name leaves the selected tab
			// unchanged.
			TabItem tab = tabctrl.FindName( aName ) as TabItem;
			if ( tab != null )
			{
				tabctrl.SelectedItem = tab;
			}
		}

		public void PassTime( int aStarTick )
		{
			// Trips of more than 10 ticks risk damage in transit. Next(aStarTick) > 10 holds for
			// 11..aStarTick−1, for example 9 chances in 20 on a 20-tick trip, and the damaged part
			// is set WEAK with 5..14 ticks to repair.
			if ( aStarTick > 10 && Utility.rnd.Next( aStarTick ) > 10 )
			{
				EquipmentItem equip = Utility.Work.Ships.GetEnterprise().GetRandomHitEquipment();
				equip.EquipLevelValue = EquipmentItem.EquipLevelType.WEAK;
				equip.TicksToRepair = Utility.rnd.Next( 10 ) + 5;
				AddMessage( equip.NameValue + " damaged during transit.", Brushes.Red );
			}
			// Ticks run one at a time, so shield recharge and miracle points build up per tick.
			for ( int tick = 0; tick < aStarTick; tick++ )
			{
				PassTimeTick();
			}
			// Trips of 10 or more ticks then have a 10% chance of damage on leaving warp, with
			// 3..5 ticks to repair.
			if ( aStarTick >= 10 && Utility.rnd.Next( 100 ) < 10 )
			{
				EquipmentItem equip = Utility.Work.Ships.GetEnterprise().GetRandomHitEquipment();
				equip.EquipLevelValue = EquipmentItem.EquipLevelType.WEAK;
				equip.TicksToRepair = Utility.rnd.Next( 3 ) + 3;
				AddMessage( equip.NameValue + " damaged coming out of warp", Brushes.Red );
			}
			// Shields are redrawn because the ticks recharged them.
			DisplayShieldStrength();
		}

		public void AddMessage( string aMsg, Brush aBrush )
		{
			command.AddEntry( aMsg, aBrush );
		}

		public void PassTimeTick()
		{
			ShipItem enterprise = Utility.Work.Ships.GetEnterprise();
			// Miracle points are added per person, and CheckMiracle runs after each person, so it
			// runs once per personnel entry on every tick.
			foreach ( PersonnelItem pers in enterprise.PersonnelValue )
			{
				pers.AddMiraclePoints();
				Utility.Work.Activities.CheckMiracle( enterprise, AddMessage );
			}
			// Each tick recharges max/200 by integer division, capped at the maximum: a maximum of
			// 1500 adds 7 per tick, and a maximum below 200 adds nothing.
			Utility.Work.mCurShieldStrength += Utility.Work.mMaxShieldStrength / 200;
			if ( Utility.Work.mCurShieldStrength > Utility.Work.mMaxShieldStrength )
			{
				Utility.Work.mCurShieldStrength = Utility.Work.mMaxShieldStrength;
			}
		}

		private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			// Only Yes lets the window close; any other answer cancels the close.
			if ( ResultBox.ShowWarning( "Do you really want to exit the game?", null, ResultBox.CenterState.Center, MessageBoxButtons.YesNo ) == System.Windows.Forms.DialogResult.Yes )
			{
				return;
			}
			e.Cancel = true;
		}

		private void abortMission_Click( object sender, RoutedEventArgs e )
		{
			// Aborting goes straight to the end-game list, which chooses the lose or Game Over
			// message by the Enterprise's energy, as CheckVictory's end path does.
			EndGameList();
		}

		private void curMissions_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			int index = curMissions.SelectedIndex;
			// An index of -1 means nothing is selected.
			if ( index < 0 )
			{
				return;
			}
			VictoryConditionItem item = Utility.Work.Victory.Items[ index ];
			curdescLbl.Content = item?.GetDescription() ?? "Unknown";
		}

		private void tabctrl_GotFocus( object sender, RoutedEventArgs e )
		{
			// GotFocus bubbles, so Source is the element that received focus; both the galaxy tab
			// and the galaxy map inside it update the header.
			TabItem tab = e.Source as TabItem;
			GalMapControl map = e.Source as GalMapControl;
			string tabName = tab?.Name;
			if ( tabName == "tabgalaxy" || map != null )
			{
				// The Enterprise location must exist here, because ToShortString is called on it;
				// a missing Enterprise shows 0 energy.
				Quadrant qd = Utility.Work.GalaxyMap.GetEnterpriseLocation();
				string energy = ( Utility.Work.Ships.GetEnterprise()?.EnergyValue ?? 0 ) + " Energy";
				string stardate = "Stardate: " + Utility.GetStardateString();
				galmapLbl.Content = stardate + "  ---  Galactic Map (Currently in " + qd.ToShortString() + ")  ---  " + energy;
				galMap.EnterControl();
			}
		}
	}
}
