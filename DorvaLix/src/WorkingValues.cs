/*
 * Holds the whole mutable game state (galaxy map, ships, log entries, victory condition, events,
 * turn and date counters, score tallies and shield values) and moves it to and from XML. The copy
 * constructor and Set build each collection by passing the source collection to a new instance's
 * constructor. Loading a file runs ReadFile, then FromXML, then a galaxy resize by mission year,
 * then Set into this instance. Fields marked XmlIgnore are never written, so Set rebuilds
 * Activities when a loaded state arrives without it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using NLog;
using static WpfGameLib.IdLibrary;

namespace DorvaLix
{
	[Serializable]
	public class WorkingValues
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public Galaxy GalaxyMap;				// Current state of the galaxy
		public ShipLogEntryList LogEntries;
		public ShipList Ships;
		public VictoryCondition Victory;
		public EventList Events;
		/// <summary>
		/// These four XmlIgnore fields are skipped by ToXML, so an object produced by FromXML has
		/// them null.
		/// </summary>
		[XmlIgnore] public List<SourceTarget> EnterpriseFiring;
		[XmlIgnore] public SourceTarget EnterpriseTarget;
		[XmlIgnore] public List<SourceTarget> KlingonsFiring;
		[XmlIgnore] public ShipActivityList Activities;

		public int mMaxShieldStrength;
		// Strength at the end of the last turn
		public int mCurShieldStrength;

		/// <summary>
		/// Holds the last id handed out: GetNextId pre-increments, so with mNextId 1 the first call
		/// returns 2.
		/// </summary>
		public int mNextId;
		public int mEnterpriseId;

		public int mTurn;						// Current turn number
		public int mLastTurn;					// Total number of turns in current mission
		public int mStardate;					// (Mission) date
		public int mMissionYear;				// Year of the mission
		public int FrgDestroyed;
		public int BatDestroyed;
		public int CmdDestroyed;
		public int CrewLost;
		public int CrewGained;
		public bool mScoutMessageSent;

		/// <summary>
		/// XmlSerializer in FromXML needs this parameterless constructor; it leaves collections
		/// null and counters zero.
		/// </summary>
		public WorkingValues()
		{
		}


		// Copy constructor
		public WorkingValues(WorkingValues aWv)
		{
			// A null source gets turn, last turn and stardate of -1 from SetInitialValues, unlike
			// the galaxy constructor, which starts the stardate at 34170.
			if (aWv == null)
			{
				SetInitialValues();
			}
			else
			{
				Set(aWv);
			}
		}


		public WorkingValues(Galaxy aGalaxy, int aTurn, int aLastTurn, int aNextId)
		{
			GalaxyMap = aGalaxy;
			mTurn = aTurn;
			mLastTurn = aLastTurn;
			mStardate = 34170;
			mMissionYear = 1;
			Ships = new ShipList();
			LogEntries = new ShipLogEntryList();

			mNextId = aNextId;
			// Every construction path except Set starts the Enterprise id at -1.
			mEnterpriseId = -1;
			Activities = new ShipActivityList();
			Victory = new VictoryCondition();
			Events = new EventList();

			FrgDestroyed = 0;
			BatDestroyed = 0;
			CmdDestroyed = 0;

			CrewLost = 0;
			CrewGained = 0;

			mScoutMessageSent = false;

			mMaxShieldStrength = 0;
			mCurShieldStrength = 0;
		}

		private void SetInitialValues()
		{
			GalaxyMap = new Galaxy();
			mTurn = -1;
			mLastTurn = -1;
			mStardate = -1;
			mMissionYear = 1;
			Ships = new ShipList();
			LogEntries = new ShipLogEntryList();

			mNextId = 1;
			mEnterpriseId = -1;
			Activities = new ShipActivityList();
			Victory = new VictoryCondition();
			Events = new EventList();

			FrgDestroyed = 0;
			BatDestroyed = 0;
			CmdDestroyed = 0;

			CrewLost = 0;
			CrewGained = 0;

			mScoutMessageSent = false;

			mMaxShieldStrength = 0;
			mCurShieldStrength = 0;
		}


		/// <summary>
		/// aFrom must be non-null, since its fields are read directly; EnterpriseFiring,
		/// EnterpriseTarget and KlingonsFiring are left as they were.
		/// </summary>
		public void Set(WorkingValues aFrom)
		{
			GalaxyMap = new Galaxy(aFrom.GalaxyMap);
			mTurn = aFrom.mTurn;
			mLastTurn = aFrom.mLastTurn;
			mStardate = aFrom.mStardate;
			mMissionYear = aFrom.mMissionYear;
			Ships = new ShipList(aFrom.Ships);
			LogEntries = new ShipLogEntryList(aFrom.LogEntries);
			Victory = new VictoryCondition(aFrom.Victory);
			Events = new EventList(aFrom.Events);

			mNextId = aFrom.mNextId;
			mEnterpriseId = aFrom.mEnterpriseId;
			mScoutMessageSent = aFrom.mScoutMessageSent;
			// A state read from XML has no Activities, so a fresh list is built instead of copied.
			if (aFrom.Activities == null)
			{
				Activities = new ShipActivityList();
				Activities.Build();
			}
			else
				Activities = new ShipActivityList(aFrom.Activities);

			FrgDestroyed = aFrom.FrgDestroyed;
			BatDestroyed = aFrom.BatDestroyed;
			CmdDestroyed = aFrom.CmdDestroyed;

			CrewLost = aFrom.CrewLost;
			CrewGained = aFrom.CrewGained;

			mMaxShieldStrength = aFrom.mMaxShieldStrength;
			mCurShieldStrength = aFrom.mCurShieldStrength;
		}


		/// <summary>
		/// Clears only the kill and crew tallies; turn, ids, shields and collections keep their
		/// values.
		/// </summary>
		public void ResetScoreCounts()
		{
			FrgDestroyed = 0;
			BatDestroyed = 0;
			CmdDestroyed = 0;

			CrewLost = 0;
			CrewGained = 0;
		}


		public string ToXML()
		{
			try
			{
				var ser = new XmlSerializer(typeof(WorkingValues));
				using (var sw = new Utf8StringWriter())
				{
					ser.Serialize(sw, this);
					return sw.ToString();
				}
			}
			catch (Exception ex)
			{
				logger.Error("ToXML: Exception '" + ex + "'");
				// Logs and rethrows wrapped, so WriteFile's catch turns a serialization failure
				// into false.
				throw new Exception("ToXML", ex);
			}
		}


		/// <summary>
		/// Returns a new object and leaves this one unchanged; null or empty input yields null
		/// without an exception.
		/// </summary>
		public WorkingValues FromXML(string xml)
		{
			WorkingValues wv = null;

			if (xml != null && xml.Length > 0)
			{
				try
				{
					var ser = new XmlSerializer(typeof(WorkingValues));
					wv = (WorkingValues)ser.Deserialize(new StringReader(xml));
				}
				catch (Exception ex)
				{
					logger.Error("FromXML: Got exception '" + ex + "'");
					throw new Exception("FromXML", ex);
				}
			}
			return wv;
		}


		public bool WriteFile(string fileName)
		{
			try
			{
				using (var sw = new StreamWriter(fileName))
				{
					sw.Write(ToXML());
				}
			}
			catch (Exception ex)
			{
                // Any open, serialize or write failure is logged at Info level and reported as
                // false.
                logger.Info("WriteFile: Got exception '" + ex + "'");
				return false;
			}

			return true;
		}


		public bool ReadFile(string fileName, bool aRandomizeGame)
		{
			try
			{
				var sr = new StreamReader(fileName);
				string strInput = sr.ReadToEnd();
				sr.Close();

				// An empty file makes FromXML return null, so the next line throws, and the catch
				// returns false.
				WorkingValues wv = FromXML(strInput);
				// The galaxy is resized from the loaded mission year before Set copies it into
				// this instance.
				wv.GalaxyMap.SetGalaxySize(wv.mMissionYear);
				Set(wv);

			}
			catch (Exception ex)
			{
                logger.Info("ReadFile: Got exception '" + ex + "'");
				return false;
			}

			return true;
		}


		public int GetNextId()
		{
			return ++mNextId;
		}

	    /// <summary>
	    /// Looks up the Enterprise through Utility.Work rather than this instance's Ships, and
	    /// returns null when no Enterprise is found.
	    /// </summary>
	    public EquipmentItem GetEnterpriseEquipment(EquipmentItem.EquipmentType aEquipType)
	    {
	        // Get the Enterprise and then get the Equipment item
	        ShipItem enterprise = Utility.Work.Ships.GetEnterprise();

	        return (enterprise == null) ? null : enterprise.EquipmentValue.GetEquipType(aEquipType);
	    }


        public PersonnelItem GetEnterprisePersonnel(PersonnelItem.PersType aPersType)
        {
            // Get the Enterprise and then get the Personnel item
            ShipItem enterprise = Utility.Work.Ships.GetEnterprise();

            return (enterprise == null) ? null : enterprise.PersonnelValue.GetPersType(aPersType);
        }


	    /// <summary>
	    /// Delegates to Activities, which a parameterless-constructed or freshly deserialized
	    /// object does not yet have.
	    /// </summary>
	    public double GetShipActivityModifier(ShipItem aShip, ShipItem aTarget, Utility.ShipActivity aActivity)
	    {
	        return Activities.GetShipActivityModifier(aShip, aTarget, aActivity);
	    }
	}
}
