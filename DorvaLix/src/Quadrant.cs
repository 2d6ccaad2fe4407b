/*
 * Models one 10 by 10 grid of Sectors, each holding a ship id in ContentId or -1 when empty, and
 * fills, queries and edits it for the game. The SetUp...Quad methods pick random counts and call
 * SetupQuadrant, which creates each object through Utility.Work.Ships.AddNewShip and drops its id
 * into a random empty sector; PlaceKlingons does the same for enemy ships with year-based types,
 * shields and crew. Queries scan the grid, and GetAdjacentSectors supplies the rings used by the
 * black hole, scout and research base logic. ToXML, FromXML and the file methods save and load the
 * public fields, with Set rebuilding this quadrant's sectors from a loaded one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using NLog;
using WpfGameLib;
using static WpfGameLib.IdLibrary;

namespace DorvaLix {
	[Serializable]
	public class Quadrant {
		public const int RowCount = 10;
		public const int ColCount = 10;
		/// <summary>
		/// Kept out of the XML, and neither Reset nor Set touches it, so a handler given to Init
		/// survives ReadFile.
		/// </summary>
		[XmlIgnore]
		private Action<object> mHandleWaitState;

		// only need to save values
		public List<List<Sector>> Sectors;
		/// <summary>
		/// Row and Col give this quadrant's galaxy position; Reset sets both to -1 until a
		/// constructor, SetupQuadrant, Set or deserialization assigns them.
		/// </summary>
		public int Col;
		public int Row;
		public bool IsExplored;
		public bool IsNebula;

		/// <summary>
		/// XmlSerializer builds through this constructor; it leaves Sectors an empty list with no
		/// grid, so indexing Sectors throws until deserialization or Set fills it.
		/// </summary>
		public Quadrant () {
			Reset ();
		}

		/// <summary>
		/// This is the only constructor that builds the 10 by 10 grid itself; every sector starts
		/// with ContentId -1, meaning empty.
		/// </summary>
		public Quadrant (int aRow, int aCol, bool aIsNebula) {
			Reset ();
			CreateEmptySectors ();
			Col = aCol;
			Row = aRow;
			IsNebula = aIsNebula;
		}

		/// <summary>
		/// Set does its own Reset, so this copy starts from the same clean state as the other
		/// constructors.
		/// </summary>
		public Quadrant (Quadrant aFrom) {
			Set (aFrom);
		}

		public void Init (Action<object> aHandleWaitState) {
			mHandleWaitState = aHandleWaitState;
		}

		public void Reset () {
			Sectors = new List<List<Sector>> ();
			Col = -1;
			Row = -1;
			IsExplored = false;
			IsNebula = false;
		}

		/// <summary>
		/// Appends ColCount lists of RowCount sectors to whatever Sectors already holds, so callers
		/// must Reset first to end up with exactly 10 by 10.
		/// </summary>
		private void CreateEmptySectors () {
			int x, y;
			for (x = 0; x < ColCount; x++) {
				List<Sector> tL = new List<Sector> ();
				for (y = 0; y < RowCount; y++) {
					tL.Add (new Sector (x, y, -1));
				}
				Sectors.Add (tL);
			}
		}

		/// <summary>
		/// Replaces this quadrant's state with aFrom's, building a new Sector from each of aFrom's
		/// cells so the two quadrants never share Sector objects. aFrom must hold a full 10 by 10
		/// grid.
		/// </summary>
		public void Set (Quadrant aFrom) {
			int x, y;
			// aFrom is read before the reset, so a null aFrom throws with this quadrant unchanged.
			int tdRow = aFrom.Row;
			Reset ();
			CreateEmptySectors ();
			Row = tdRow;
			Col = aFrom.Col;
			IsExplored = aFrom.IsExplored;
			IsNebula = aFrom.IsNebula;
			for (x = 0; x < ColCount; x++) {
				for (y = 0; y < RowCount; y++) {
					Sectors [x] [y] = new Sector (aFrom.Sectors [x] [y]);
				}
			}
		}

		/// <summary>
		/// Checks the 3 by 3 block centred on (aRow, aCol), the centre cell included, skipping
		/// cells off the grid, and reports whether any holds aShipId. At a corner such as (0,0)
		/// only 4 cells are checked.
		/// </summary>
		public bool EnterpriseNextTo (int aShipId, int aRow, int aCol) {
			for (int tdRow = aRow - 1; tdRow <= aRow + 1; tdRow++) {
				for (int tdCol = aCol - 1; tdCol <= aCol + 1; tdCol++) {
					if ((tdRow >= 0) && (tdRow < RowCount) && (tdCol >= 0) && (tdCol < ColCount)
						&& (Sectors [tdRow] [tdCol].ContentId == aShipId)) {
						return true; // we are done, this is all we need to know
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Sets the position, then adds objects in a fixed order: starbase, black hole, stars,
		/// asteroids, then enemy ships. The black hole is limited to the inner 6 by 6 area. A null
		/// AddNewShip result places -1, which leaves the chosen sector empty. Returns the supply
		/// ship from PlaceKlingons, or null.
		/// </summary>
		public ShipItem SetupQuadrant (int aRow, int aCol, int aNumStars, int aNumAsteroids, int aNumKlingons, bool aIsEnterprise,
			bool aIsStarbase, bool aIsBlackHole, int aYear) {
			// set row and col
			Row = aRow;
			Col = aCol;

			if (aIsStarbase) {
				ShipItem tdSB = Utility.Work.Ships.AddNewShip ("Starbase", 10000, 10000, new PersonnelList (),
					new EquipmentList (), ShipItem.ContentType.FBASE);
				PlaceItemRandom (tdSB?.IdValue ?? -1, false);
			}

			if (aIsBlackHole) {
				ShipItem tdBh = Utility.Work.Ships.AddNewShip ("BlackHole", 10000, 3000, new PersonnelList (),
					new EquipmentList (), ShipItem.ContentType.BLACKHOLE);
				PlaceItemRandom (tdBh?.IdValue ?? -1, true);
			}

			// The star at loop index 1 becomes REDSTAR and the one at index 4 BLUESTAR; 5 stars
			// run STAR, REDSTAR, STAR, STAR, BLUESTAR, and fewer than 2 stars are all plain.
			for (int x = 0; x < aNumStars; x++) {
				ShipItem.ContentType tt = ShipItem.ContentType.STAR;
				if (x == 1) {
					tt = ShipItem.ContentType.REDSTAR;
				} else if (x == 4) {
					tt = ShipItem.ContentType.BLUESTAR;
				}
				ShipItem tdStar = Utility.Work.Ships.AddNewShip ("Star", 1500, 1500, new PersonnelList (), new EquipmentList (), tt);
				PlaceItemRandom (tdStar?.IdValue ?? -1, false);
			}

			for (int x = 0; x < aNumAsteroids; x++) {
				ShipItem.ContentType tt = ShipItem.ContentType.ASTEROID1;
				ShipItem tdAsteroid = Utility.Work.Ships.AddNewShip ("Asteroid", 100, 100, new PersonnelList (), new EquipmentList (), tt);
				PlaceItemRandom (tdAsteroid?.IdValue ?? -1, false);
			}
			return PlaceKlingons (null, aNumKlingons, aYear);
		}

		/// <summary>
		/// Counts occupied sectors, those with ContentId 0 or more, whatever their type.
		/// </summary>
		internal int GetObjectCount () {
			int x, y;
			int tCount = 0;
			for (x = 0; x < Sectors.Count; x++) {
				List<Sector> tL = Sectors [x];
				for (y = 0; y < tL.Count; y++) {
					if (tL [y].ContentId >= 0) {
						tCount++;
					}
				}
			}
			return tCount;
		}

		internal bool IsBlackHole () {
			int x, y;
			for (x = 0; x < Sectors.Count; x++) {
				List<Sector> tL = Sectors [x];
				for (y = 0; y < tL.Count; y++) {
					if (tL [y].IsBlackHole ()) {
						return true;
					}
				}
			}
			return false;
		}

		internal bool HasEntWreck () {
			int x, y;
			for (x = 0; x < Sectors.Count; x++) {
				List<Sector> tL = Sectors [x];
				for (y = 0; y < tL.Count; y++) {
					if (tL [y].IsEntWreck ()) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Builds a black hole quadrant at the current Row and Col with 0 to 3 stars, 0 or 1
		/// asteroid and 2 enemy ships; eventPl stays null unless aAddMissionPlanet is true.
		/// </summary>
		public void SetUpBlackHoleQuad (int aYear, bool aAddMissionPlanet, out ShipItem eventPl) {
			eventPl = null;
			int tNumStars = Utility.rnd.Next (4); // 0 -3 stars
			int tNumKlingons = 2;
			int tNumAsteroids = Utility.rnd.Next (2); // 0 or 1

			SetupQuadrant (Row, Col, tNumStars, tNumAsteroids, tNumKlingons, false, false, true, aYear);

			// take 1 random sector two away from the black hole and put a planet there for this mission
			// Only an empty sector is taken, so nothing placed above is overwritten.
			List<Sector> tL = GetAdjacentSectors (GetBholeLocation (), false, true).FindAll (x => x.IsEmpty ());
			// The sector is drawn even when no planet is added, so the random sequence advances
			// either way. Because the black hole sits at indices 2 to 7, its distance-2 ring of 16
			// sectors lies wholly inside the grid.
			Sector tdS = tL [Utility.rnd.Next (tL.Count)];
			if (aAddMissionPlanet) {
				ShipItem.ContentType tdPlanet = ShipItem.ContentType.PLANET1;
				eventPl = Utility.Work.Ships.AddNewShip ("Colony", 12000, 12000, new PersonnelList (), new EquipmentList (), tdPlanet);
				tdS.ContentId = eventPl.IdValue;
			}
		}

		public void SetUpSRescueQuad (int aYear, bool aAddShips) {
			int tNumStars = Utility.rnd.Next (4) + 1;	// 1-4 stars
			int tNumKlingons = aAddShips?2:0;
			// Integer division scales asteroids with the year: year 1 adds none, years 2 and 3 add
			// 1, years 4 and 5 add 2, on top of 0 to 2 random ones.
			int tNumAsteroids = Utility.rnd.Next (3) + (aYear / 2);
			SetupQuadrant (Row, Col, tNumStars, tNumAsteroids, tNumKlingons, false, false, false, aYear);
		}

		/// <summary>
		/// Uses the same counts as SetUpSRescueQuad: 1 to 4 stars, 2 enemy ships only when
		/// aAddShips, and year-scaled asteroids.
		/// </summary>
		public void SetUpGraveYardQuad (int aYear, bool aAddShips) {
			int tNumStars = Utility.rnd.Next (4) + 1;   // 1-4 stars
			int tNumKlingons = aAddShips?2:0;
			int tNumAsteroids = Utility.rnd.Next(3) + (aYear / 2);
			SetupQuadrant (Row, Col, tNumStars, tNumAsteroids, tNumKlingons, false, false, false, aYear);
		}

		public void SetUpNebulaQuad (int aYear, bool aAddShips) {
			int tNumStars = Utility.rnd.Next (3) + 1;   // 1-3 stars
			int tNumKlingons = aAddShips?2:0;
			int tNumAsteroids = Utility.rnd.Next(3) + (aYear / 2);
			SetupQuadrant (Row, Col, tNumStars, tNumAsteroids, tNumKlingons, false, false, false, aYear);
			// Set after SetupQuadrant, which does not touch IsNebula.
			IsNebula = true;
		}

		/// <summary>
		/// Fills the quadrant with 2 to 5 stars and 0 to 3 enemy ships, then puts a new colony
		/// planet into a random empty sector and hands it back through eventPl.
		/// </summary>
		public void SetUpPlanetEventQuad (int aYear, out ShipItem eventPl) {
			int tNumStars = Utility.rnd.Next (4) + 2;	// 2-5
			int tNumKlingons = Utility.rnd.Next (4);	// 0-3
			int tNumAsteroids = Utility.rnd.Next(3) + (aYear / 2);
			SetupQuadrant (Row, Col, tNumStars, tNumAsteroids, tNumKlingons, false, false, false, aYear);

			// replace one empty space with a planet
			Sector tS = SelectRandomEmptySector ();
			ShipItem.ContentType tt = ShipItem.ContentType.PLANET1;
			eventPl = Utility.Work.Ships.AddNewShip ("Colony", 12000, 12000, new PersonnelList (), new EquipmentList (), tt);
			tS.ContentId = eventPl.IdValue;
		}

		/// <summary>
		/// Creates aNumKlingons ships and places each in a random empty sector anywhere in the
		/// grid. A null aContentType picks types by aYear, otherwise every ship gets that type;
		/// crew level follows Utility.Work.mMissionYear instead of aYear. Returns the last KSUPPLY
		/// ship made, or null when none.
		/// </summary>
		public ShipItem PlaceKlingons (ShipItem.ContentType? aContentType, int aNumKlingons, int aYear) {
			ShipItem tdSup = null;
			for (int x = 0; x < aNumKlingons; x++) {
				ShipItem.ContentType tt;
				if (aContentType == null) {
					// Choose Klingon ship types based on year
					switch (aYear) {
						case 1: // first entry of a larger group is a commander
							tt = (x == 0 && aNumKlingons > 2) ? ShipItem.ContentType.KCOMMANDER : ShipItem.ContentType.KFRIGATE;
							break;
						case 2: // first entry is a warship - add commanders
							tt = (x == 0 || aNumKlingons == 1)
								? ShipItem.ContentType.KFRIGATE
								: ShipItem.ContentType.KCOMMANDER;
							break;
						case 4: // first entry is a supply ship - add commander
							tt = (x == 0 && aNumKlingons > 2)
								? ShipItem.ContentType.KSUPPLY
								: ShipItem.ContentType.KCOMMANDER;
							break;
						case 5: // first entry is never a supply ship - assume commander
							tt = (x == 0 || aNumKlingons == 1)
								? ShipItem.ContentType.KCOMMANDER
								: ShipItem.ContentType.KSUPPLY;
							break;
						default:
							tt = ShipItem.ContentType.KLINGON;
							break;
					}
				} else {
					tt = (ShipItem.ContentType)aContentType;
				}

			// Base shields are 400 plus 200 per year, e.g. 1200 in year 4; KSUPPLY keeps 3/8 of
			// that (450), KFRIGATE 2/3 (800), KCOMMANDER and FEDSCOUT double it (2400). KCOMMANDER
			// carries 2 disruptors, KSUPPLY, KFRIGATE and FEDSCOUT none, and any other type 1.
			int tShields = 400 + (100 * aYear * 2);
			int tNumDisr = 1;
			if (tt == ShipItem.ContentType.KSUPPLY) {
				tShields = (int)(tShields * 3 / 8.0);
				tNumDisr = 0;
			} else if (tt == ShipItem.ContentType.KFRIGATE) {
				tShields = (int)(tShields * 2 / 3.0);
				tNumDisr = 0;
			} else if (tt == ShipItem.ContentType.KCOMMANDER) {
				tShields = tShields * 2;
				tNumDisr = 2;
			} else if (tt == ShipItem.ContentType.FEDSCOUT) {
				tShields = tShields * 2;
				tNumDisr = 0;
			}
			
			PersonnelList tPl = new PersonnelList ();
			PersonnelItem tpPers;
			PersonnelItem.PersLevelType tLvl;
			// Next(100) returns 0 to 99, so "> 70" holds for 29 values, "> 20" for 79 and "> 50"
			// for 49: year 5 gives LEGENDARY about 29% of the time, year 3 VETERAN about 79%, year
			// 2 VETERAN 49%.
			switch (Utility.Work.mMissionYear) {
				case 5: // mostly SUPERB, low chance LEGENDARY
					tLvl = Utility.rnd.Next (100) > 70
						? PersonnelItem.PersLevelType.LEGENDARY
						: PersonnelItem.PersLevelType.SUPERB;
					break;
				case 4: // mostly VETERAN, low chance SUPERB
					tLvl = Utility.rnd.Next (100) > 70
						? PersonnelItem.PersLevelType.SUPERB
						: PersonnelItem.PersLevelType.VETERAN;
					break;
				case 3: // mostly VETERAN, low chance ORDINARY
					tLvl = Utility.rnd.Next (100) > 20
						? PersonnelItem.PersLevelType.VETERAN
						: PersonnelItem.PersLevelType.ORDINARY;
					break;
				case 2: // even chance VETERAN or ORDINARY
					tLvl = Utility.rnd.Next (100) > 50
						? PersonnelItem.PersLevelType.VETERAN
						: PersonnelItem.PersLevelType.ORDINARY;
					break;
				default:
					tLvl = PersonnelItem.PersLevelType.ORDINARY;
					break;
			}
			// Each ship gets one crew entry holding one nested crew entry, both at the chosen
			// level and each with its own id from GetNextId.
			tpPers = new PersonnelItem (Utility.Work.GetNextId (), PersonnelItem.PersType.CREW,
				tLvl, tLvl, PersonnelItem.RaceType.KLINGON, "Crew", 40,
				0, 40, 0, 0, new PersonnelList ());
			tPl.TheListValue.Add (tpPers);
			tpPers.SubItems.AddItem (new PersonnelItem (Utility.Work.GetNextId (),
				PersonnelItem.PersType.CREW, tLvl, tLvl,
				PersonnelItem.RaceType.KLINGON, "Crew", 40, 0, 40, 0, 0, new PersonnelList ()));

			EquipmentList tEl = new EquipmentList ();
			// The disruptor entry is added only for types that carry disruptors, with its quantity
			// set to the count chosen above.
			if (tNumDisr > 0) {
				EquipmentItem tpEq = new EquipmentItem (998, EquipmentItem.EquipmentType.DISRUPTOR,
					EquipmentItem.EquipLevelType.VETERAN, EquipmentItem.EquipLevelType.VETERAN);
				tpEq.QuantityValue = tNumDisr;

				tEl.AddItem (tpEq);
			}

			// Every ship made here is named Klingon, whatever type was passed in.
			ShipItem tSh = Utility.Work.Ships.AddNewShip ("Klingon", tShields, tShields, tPl, tEl, tt);
			if (tt == ShipItem.ContentType.KSUPPLY) {
				tdSup = tSh;
			}
			PlaceItemRandom (tSh?.IdValue ?? -1, false);
		}
		return tdSup;
	}

		public string ToShortString () {
			return "Quadrant " + Row + "," + Col;
		}

		/// <summary>
		/// Collects every sector with ContentId -1 and stores aContentId in one picked by
		/// Utility.SecureRnd. With aAwayFromEdge only indices 2 to 7 in both directions qualify, a
		/// 6 by 6 area of 36 sectors. At least one empty candidate must exist, since the pick
		/// indexes the candidate list.
		/// </summary>
		public void PlaceItemRandom (int aContentId, bool aAwayFromEdge) {
			List<Sector> tL = new List<Sector> ();
			int x, tIndex;
			for (x = 0; x < Sectors.Count; x++) {
				// should we process this row
				if ((!aAwayFromEdge) || ((x >= 2) && (x < (Sectors.Count - 2)))) {
					int y;
					List<Sector> tL2 = Sectors [x];
					for (y = 0; y < tL2.Count; y++) {
						// should we process this col
						if ((!aAwayFromEdge) || ((y >= 2) && (y < (tL2.Count - 2)))) {
							// if it's empty add it to the list
							Sector tS = tL2 [y];
							if (tS.ContentId == -1) {
								tL.Add (tS);
							}
						}
					}
				}
			}
			tIndex = Utility.SecureRnd (tL.Count);
			tL [tIndex].ContentId = aContentId;
		}

		/// <summary>
		/// Builds the list of child names to keep, starting with the two fixed names and adding
		/// what each sector contributes, then has the canvas drop every other child.
		/// </summary>
		public void RemoveUnusedFromCanvas (RectCanvas aCanvas) {
			List<string> tLNames = new List<string> { "background", "id1" };
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					ssq.AddKeepNames (tLNames);
				}
			}
			aCanvas.RemoveUnusedChildren (tLNames);
		}

		#region Load & Save

		/// <summary>
		/// Serializes the public fields, every sector included, into an XML string; any failure is
		/// logged and rethrown wrapped in an Exception with the message ToXML.
		/// </summary>
		public string ToXML () {
			try {
				XmlSerializer xsQuad = new XmlSerializer (typeof (Quadrant));
				using (StringWriter tS = new Utf8StringWriter ()) {
					xsQuad.Serialize (tS, this);
					return tS.ToString ();
				}
			} catch (Exception e) {
				logger.Error ("ToXML: Exception '" + e + "'");
				throw new Exception ("ToXML", e);
			}
		}

		/// <summary>
		/// Returns a new Quadrant and leaves this one untouched; null or empty text gives null,
		/// while malformed XML is logged and rethrown.
		/// </summary>
		public Quadrant FromXML (string xml) {
			Quadrant tdQ = null;
			if ((xml != null) && (xml.Length > 0)) {
				try {
					XmlSerializer xsQuad = new XmlSerializer (typeof (Quadrant));
					tdQ = (Quadrant)xsQuad.Deserialize (new StringReader (xml));
				} catch (Exception e) {
					logger.Error ("FromXML: Got exception '" + e + "'");
					throw new Exception ("FromXML", e);
				}
			}
			return tdQ;
		}

		/// <summary>
		/// Writes the ToXML text to fileName, replacing an existing file; any failure,
		/// serialization included, is logged and reported as false.
		/// </summary>
		public bool WriteFile (string fileName) {
			try {
				using (StreamWriter writer = new StreamWriter (fileName)) {
					writer.Write (ToXML ());
				}
			} catch (Exception e) {
				logger.Info ("WriteFile: Got exception '" + e + "'");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Loads fileName into this quadrant through FromXML and Set, so the current Sector objects
		/// are replaced; any failure is logged and reported as false.
		/// </summary>
		public bool ReadFile (string fileName) {
			try {
				StreamReader reader = new StreamReader (fileName);
				string tXml = reader.ReadToEnd ();
				reader.Close ();
				Quadrant tQ = FromXML (tXml);
				// An empty file makes FromXML return null, and Set then throws before changing
				// anything, so ReadFile returns false.
				Set (tQ);
			} catch (Exception e) {
				logger.Info ("ReadFile: Got exception '" + e + "'");
				return false;
			}
			return true;
		}

		#endregion

		#region Get Sector Info from Mouse Click

		/// <summary>
		/// Converts a pixel position to a sector by integer division by the sector size, X giving
		/// the column and Y the row. A null point or one past the grid gives null and leaves
		/// aOffset null.
		/// </summary>
		public Sector GetSectorByMouseCoordinate (Point? aPt, out Point? aOffset) {
			aOffset = null;
			if (aPt == null) {
				return null;
			}
			Point tPt = (Point)aPt;
			int tCol = (int)(tPt.X / Sector.PixelWidth);
			int tRow = (int)(tPt.Y / Sector.PixelHeight);
			if ((tCol < 0) || (tCol >= ColCount) || (tRow < 0) || (tRow >= RowCount)) {
				return null;
			}
			aOffset = GetClickRelativeLocInSector (tPt);
			return Sectors [tRow] [tCol];
		}

		/// <summary>
		/// Gives the click position relative to the sector centre: the remainder inside the sector
		/// minus half its size, so a click at the centre gives (0,0) and one at the top-left corner
		/// gives minus half the width and height.
		/// </summary>
		public Point GetClickRelativeLocInSector (Point aPt) {
			int tInSectorX = (int)(aPt.X % Sector.PixelWidth);
			int tInSectorY = (int)(aPt.Y % Sector.PixelHeight);
			int x = tInSectorX - Sector.PixelWidth / 2;
			int y = tInSectorY - Sector.PixelHeight / 2;
			return new Point (x, y);
		}

		#endregion

		#region Get Object Locations

		/// <summary>
		/// A negative mEnterpriseId means there is no ship to find, so the scan is skipped.
		/// </summary>
		public Sector GetEnterpriseLocation () {
			if (Utility.Work.mEnterpriseId < 0) {
				return null;
			}

			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.ContentId == Utility.Work.mEnterpriseId) {
						return ssq;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Matches on the sectors' own Row and Col values instead of indexing, so coordinates off
		/// the grid give null.
		/// </summary>
		public Sector GetSector (int aRow, int aCol) {
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if ((ssq.Row == aRow) && (ssq.Col == aCol)) {
						return ssq;
					}
				}
			}
			return null;
		}

		public List<Sector> GetAllKlingonLocations () {
			List<Sector> tl = new List<Sector> ();
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.IsKlingon ()) {
						tl.Add (ssq);
					}
				}
			}
			return tl;
		}

		/// <summary>
		/// Returns the first black hole in scan order; SetUpBlackHoleQuad, MoveResearchBase and
		/// RemoveResearchBase pass the result to GetAdjacentSectors, which yields an empty list for
		/// null.
		/// </summary>
		public Sector GetBholeLocation () {
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.IsBlackHole ()) {
						return ssq;
					}
				}
			}
			return null;
		}

		public Sector GetFedScoutLocation () {
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.IsScoutShip ()) {
						return ssq;
					}
				}
			}
			return null;
		}
		#endregion

		#region Get Count Functions

		public int GetStarCount () {
			int ret = 0;
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.IsStar ()) {
						ret++;
					}
				}
			}
			return ret;
		}

		public int GetKlingonCount () {
			int ret = 0;
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.IsKlingon ()) {
						ret++;
					}
				}
			}
			return ret;
		}

		public int GetStarbaseCount () {
			int ret = 0;
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.IsStarbase ()) {
						ret++;
					}
				}
			}
			return ret;
		}

		public int GetPlanetCount () {
			int ret = 0;
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.IsPlanet ()) {
						ret++;
					}
				}
			}
			return ret;
		}

		public int GetBlackHoleCount () {
			int ret = 0;
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.IsBlackHole ()) {
						ret++;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Reports the type of the first planet found, or EMPTY when the quadrant has none.
		/// </summary>
		public ShipItem.ContentType GetPlanetType () {
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.IsPlanet ()) {
						return ssq.GetPlanetType ();
					}
				}
			}
			return ShipItem.ContentType.EMPTY;
		}
		#endregion

		/// <summary>
		/// Returns a LocShipItem for every sector of the given type whose id is still found in
		/// Utility.Work.Ships, tagged with this quadrant's Row and Col and the sector's own
		/// position.
		/// </summary>
		public List<LocShipItem> GetShipsOfType (ShipItem.ContentType aContentType) {
			List<LocShipItem> tShips = new List<LocShipItem> ();
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.GetContentType () == aContentType) {
						ShipItem tI = Utility.Work.Ships.GetId (ssq.ContentId);
						if (tI != null) {
							LocShipItem tL = new LocShipItem (tI, Row, Col, ssq.Row, ssq.Col);
							tShips.Add (tL);
						}
					}
				}
			}
			return tShips;
		}

		/// <summary>
		/// Picks uniformly among sectors reporting IsEmpty, using Utility.rnd; the grid must have
		/// at least one empty sector.
		/// </summary>
		public Sector SelectRandomEmptySector () {
			List<Sector> tL = new List<Sector> ();
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.IsEmpty ()) {
						tL.Add (ssq);
					}
				}
			}
			return tL [Utility.rnd.Next (tL.Count)];
		}

		/// <summary>
		/// Compares positions, not references; a null on either side counts as the same quadrant
		/// and gives false.
		/// </summary>
		public static bool IsDifferentQuad (Quadrant curQuad, Quadrant dQuad) {
			if ((curQuad == null) || (dQuad == null)) {
				return false;
			}
			return (curQuad.Row != dQuad.Row) || (curQuad.Col != dQuad.Col);
		}

		/// <summary>
		/// Builds this round's enemy shots in order: black hole gravity hits, at most one scout
		/// shot, then one entry per enemy ship aimed at the sector the galaxy map reports for the
		/// player ship. Those last entries carry MISS, 0 and ERROR, so only their source and target
		/// are set here.
		/// </summary>
		public List<SourceTarget> GetAllEnemyFirings () {
			List<SourceTarget> stList = BlackHoleTargets ();
			List<SourceTarget> sctList = ScoutTargets ();
			if (sctList.Count > 0) {
				stList.AddRange (sctList);
			}
			List<Sector> klingonLocs = GetAllKlingonLocations ();
			Sector entLoc = Utility.Work.GalaxyMap.GetEnterpriseSector ();
			foreach (Sector klLoc in klingonLocs) {
				stList.Add (new SourceTarget (klLoc, entLoc,
					Utility.HitType.MISS, 0, EquipmentItem.EquipmentType.ERROR));
			}

			return stList;
		}

		/// <summary>
		/// Every occupied non-wreck sector within two of the black hole takes a NORMAL hit of 300
		/// from GRAVITY; the ContentId &gt; 0 check skips empty sectors (-1) and id 0.
		/// </summary>
		private List<SourceTarget> BlackHoleTargets () {
			Sector bhLoc = GetBholeLocation ();
			List<SourceTarget> ret = new List<SourceTarget> ();
			if (bhLoc == null) {
				return ret;
			}
			List<Sector> tList = GetAdjacentSectors (bhLoc, true, true);
			foreach (Sector dSec in tList) {
				if ((dSec.ContentId > 0) && !dSec.IsWreck ()) {
					ret.Add (new SourceTarget (bhLoc, dSec, Utility.HitType.NORMAL, 300,
						EquipmentItem.EquipmentType.GRAVITY));
				}
			}

			return ret;
		}

		/// <summary>
		/// Only the first enemy in GetAdjacentSectors order, which runs row by row from the
		/// top-left, is targeted, with a 150 phaser hit.
		/// </summary>
		private List<SourceTarget> ScoutTargets () {
			Sector scLoc = GetFedScoutLocation ();
			List<SourceTarget> ret = new List<SourceTarget> ();
			if (scLoc == null) {
				return ret;
			}
			List<Sector> tList = GetAdjacentSectors (scLoc, true, true);
			foreach (Sector dSec in tList) {
				if (dSec.IsKlingon ()) {
					ret.Add (new SourceTarget (scLoc, dSec, Utility.HitType.NORMAL, 150,
						EquipmentItem.EquipmentType.PHASERS));
					return ret; // only one target
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns the sectors around centerS within a 5 by 5 window clipped to the grid, row by
		/// row. aShowRange1 keeps the 8 at distance 1 and aShowRange2 the 16 at distance 2; the
		/// centre is never included. With both true an inner centre yields 24 and the corner (0,0)
		/// yields 8; with both false the list is empty.
		/// </summary>
		public List<Sector> GetAdjacentSectors (Sector centerS, bool aShowRange1, bool aShowRange2) {
			List<Sector> lRet = new List<Sector> ();
			if (centerS == null) {
				return lRet;
			}

			int tdCenterRow = centerS.Row;
			int tdCenterCol = centerS.Col;

			// for simplicity we are always using a 5x5 drawing area
			for (int row = tdCenterRow - 2; row <= tdCenterRow + 2; row++) {
				if (row < 0 || row >= Sectors.Count) {
					continue; // row is off quadrant, skip
				}
				if ((!aShowRange2) && ((row == (tdCenterRow - 2)) || (row == (tdCenterRow + 2)))) {
					continue; // don't show outer ring
				}
				for (int col = tdCenterCol - 2; col <= tdCenterCol + 2; col++) {
					if (col < 0 || col >= Sectors [0].Count) {
						continue; // col is off quadrant, skip
					}
					if ((!aShowRange2) && ((col == (tdCenterCol - 2)) || (col == (tdCenterCol + 2)))) {
						continue; // don't show outer ring
					}
					if ((!aShowRange1) && (Math.Abs (row - tdCenterRow) <= 1) && (Math.Abs (col - tdCenterCol) <= 1)) {
						continue; // don't show before last ring
					}
					// Needed when aShowRange1 is true, since only the distance-1 filter above
					// would otherwise drop the centre.
					if (row == tdCenterRow && col == tdCenterCol) {
						continue; // this is the ship not an adjacent sector
					}
					// show it
					lRet.Add (Sectors [row] [col]);
				}
			}
			return lRet;
		}

		/// <summary>
		/// Moves the research base from the given sector to a random empty sector touching the
		/// black hole, then rewrites both mission records to the new location. If the victory
		/// condition named by ei.TextValue or an open evacuation event is missing, it logs and
		/// changes nothing.
		/// </summary>
		public void MoveResearchBase (int aSecRow, int aSecCol, EventItem ei) {
			VictoryConditionItem vci =
				Utility.Work.Victory.Items.Find (x => x.Name == ei.TextValue);
			if (vci == null) {
				logger.Error ("Cannot find victory condition for research base. Keeping same");
				return;
			}
			EventItem evacEvent = Utility.Work.Events.TheListValue.FindAll (x => !x.CompletedValue
				&& x.ETypeValue == EventItem.EType.REMOVE_OBJECTIVE)
				.Find (x => x.TextValue.StartsWith ("Evacuate research base"));
			if (evacEvent == null) {
				logger.Error ("Cannot find fulfillment condition for research base. Keeping same");
				return;
			}

			List<Sector> lSec = GetAdjacentSectors (GetBholeLocation (), true, false);
			// The base id is read before any change; the new sector is filled before the old one
			// is cleared, and the old one, being occupied, is filtered out even if it touches the
			// black hole.
			int tdBaseId = Sectors [aSecRow] [aSecCol].ContentId;
			// cleanup any non-empty sectors in the list
			for (int i = lSec.Count - 1; i >= 0; i--) {
				if (!lSec [i].IsEmpty ()) {
					lSec.RemoveAt (i);
				}
			}
			Sector tsOut = lSec [Utility.rnd.Next (lSec.Count)];
			tsOut.ContentId = tdBaseId;
			Sectors [aSecRow] [aSecCol].ContentId = -1;

			ei.SpyValue.AddCoordinates (Row, Col, tsOut.Row, tsOut.Col);
			evacEvent.SpyValue.AddCoordinates (Row, Col, tsOut.Row, tsOut.Col);
			// The victory condition's name is rewritten to carry the new quadrant and sector
			// coordinates.
			vci.Name = "Evacuate research base at " +
				" Quad " + Row + "," + Col + "; Sec " + tsOut.Row + "," + tsOut.Col;
		}

		/// <summary>
		/// Clears every planet among the 8 sectors touching the black hole; only the sector's
		/// ContentId changes and the ship record stays in Utility.Work.Ships. Without a black hole
		/// nothing is removed.
		/// </summary>
		internal void RemoveResearchBase () {
			List<Sector> lSec = GetAdjacentSectors (GetBholeLocation (), true, false);
			foreach (Sector sec in lSec) {
				if (sec.IsPlanet ()) {
					sec.ContentId = -1;
				}
			}
		}

		internal Sector GetPlanetLocation () {
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.IsPlanet ()) {
						return ssq;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Clears the sector only; the ship record itself stays in Utility.Work.Ships.
		/// </summary>
		internal void RemoveSupplyShip () {
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.IsSupplyShip ()) {
						ssq.ContentId = -1;
						// Only the first supply ship in the quadrant is cleared.
						return;
					}
				}
			}
		}

		/// <summary>
		/// A scout whose ship record exists is retyped to ENTWRECK and stays in its sector; one
		/// without a record is cleared from the sector. Each break leaves only the inner loop, so
		/// the scan goes on through later rows.
		/// </summary>
		internal void RemoveScoutShip () {
			foreach (List<Sector> lsq in Sectors) {
				foreach (Sector ssq in lsq) {
					if (ssq.IsScoutShip ()) {
						ShipItem tdShip = Utility.Work.Ships.GetId (ssq.ContentId);
						if (tdShip != null) {
							tdShip.TypeValue = ShipItem.ContentType.ENTWRECK;
							break; // found it
						}
						ssq.ContentId = -1;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Adds ships through PlaceKlingons using the current mission year; a null aShipType gives
		/// the year-based mix.
		/// </summary>
		public ShipItem AddShip (ShipItem.ContentType? aShipType, int aQuantity) {
			return PlaceKlingons (aShipType, aQuantity, Utility.Work.mMissionYear);
		}

		/// <summary>
		/// Shared NLog logger for the XML, file and research base methods.
		/// </summary>
		private static Logger logger = LogManager.GetCurrentClassLogger ();
	}
}
