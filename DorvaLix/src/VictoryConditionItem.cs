/*
 * Represents one mission goal with a name, the side it belongs to, a deadline in stardate tenths
 * and a three-way outcome. MarkTimedOut settles an unfinished goal by its side, and GetDescription
 * renders the description, deadline and outcome as text. EmptyPlanet parses quadrant and sector
 * coordinates out of Name with ExtractCoordFromString, then changes the ship found in that sector
 * of Utility.Work into EXPLORED1. That means Utility.UtilitySetup must already have filled Work.
 */
using NLog;
using System.Diagnostics.Contracts;
using System.Text;


namespace DorvaLix
{
    public class VictoryConditionItem
    {
        public const string TARGETPARIS = "Paris";


        #region prop
        public string Name { get; set; }
        /// <summary>
        /// Stays UNDECIDED until settled; GetDescription reports UNDECIDED as "Mission in
        /// progress."
        /// </summary>
        public Utility.TriState IsSuccess { get; set; }
        public string FigureName { get; set; }
        public bool IsCompleted { get; set; }
        public EventItem.SpecEvent EventId { get; set; }
        /// <summary>
        /// Measured in tenths like Work.mStardate; 1234 is displayed as Stardate 123.4.
        /// </summary>
        public int FinishStardate { get; set; }
        public Utility.Side SideValue { get; set; }
        public int Score { get; set; }
        public string Description { get; set; }

        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        #endregion prop

        #region cons

        /// <summary>
        /// EventId defaults to RIOT, and SideValue defaults to UNKNOWN.
        /// </summary>
        public VictoryConditionItem ()
        {
            Name = "";
            IsSuccess = Utility.TriState.UNDECIDED;
            IsCompleted = false;
            FigureName = "";
            SideValue = Utility.Side.UNKNOWN;
            EventId = EventItem.SpecEvent.RIOT;
            Score = 0;
            Description = "";
            FinishStardate = 0;
        }

        public VictoryConditionItem(string aName, Utility.TriState aIsSuccess, bool aIsCompleted, string aFigureName,
            Utility.Side aSide, int aScore, string aDescription, int aFinishStardate, EventItem.SpecEvent aEventId)
        {
            Name = aName;
            IsSuccess = aIsSuccess;
            IsCompleted = aIsCompleted;
            FigureName = aFigureName;
            SideValue = aSide;
            Score = aScore;
            EventId = aEventId;
            Description = aDescription;
            FinishStardate = aFinishStardate;
        }

        /// <summary>
        /// Copies each property value; every property is a string, bool, int or enum.
        /// </summary>
        public VictoryConditionItem(VictoryConditionItem aFrom)
        {
            Name = aFrom.Name;
            IsSuccess = aFrom.IsSuccess;
            IsCompleted = aFrom.IsCompleted;
            FigureName = aFrom.FigureName;
            SideValue = aFrom.SideValue;
            Score = aFrom.Score;
            EventId = aFrom.EventId;
            Description = aFrom.Description;
            FinishStardate = aFrom.FinishStardate;
        }
        #endregion cons // Standard constructors.

        #region methods

        /// <summary>
        /// Only an unfinished item changes. A WHITE goal fails and a BLACK goal succeeds. An
        /// UNKNOWN side becomes completed but stays UNDECIDED.
        /// </summary>
        public void MarkTimedOut()
        {
            if (IsCompleted)
                return;

            IsCompleted = true;
            switch (SideValue)
            {
                case Utility.Side.WHITE:
                    IsSuccess = Utility.TriState.FAIL;
                    break;
                case Utility.Side.BLACK:
                    IsSuccess = Utility.TriState.SUCCESS;
                    break;
                default:
                    IsSuccess = Utility.TriState.UNDECIDED;
                    break;
            }
        }

        /// <summary>
        /// Describe the current state of this victory condition
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            StringBuilder sb = new StringBuilder();

            // For FinishStardate 1234 and a SUCCESS outcome, the text is the description, "Must be
            // completed by Stardate 123.4.", a blank line, then "Mission Succeeded!".
            sb.AppendLine(Description);
            sb.AppendLine($"Must be completed by Stardate {Utility.GetStardateString(FinishStardate)}.");
            sb.AppendLine();

            switch (IsSuccess)
            {
                case Utility.TriState.FAIL:
                    sb.AppendLine("Mission Failed!");
                    break;
                case Utility.TriState.SUCCESS:
                    sb.AppendLine("Mission Succeeded!");
                    break;
                default:
                    sb.AppendLine("Mission in progress.");
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// A parse failure or a null quadrant or sector is logged and ends the method. If the
        /// sector's ContentId matches no ship, nothing changes.
        /// </summary>
        public void EmptyPlanet()
        {
            if (!ExtractCoordFromString(Name, out int qr, out int qc, out int sr, out int sc))
            {
                logger.Error($"EmptyPlanet: Could not extract coord from '{Name}'");
                return;
            }
            Quadrant quad = Utility.Work.GalaxyMap.Quadrants[qr][qc];
            if (quad == null)
            {
                logger.Error($"EmptyPlanet: Could not find quadrant {qr},{qc}");
                return;
            }
            Sector sec = quad.Sectors[sr][sc];
            if (sec == null)
            {
                logger.Error($"EmptyPlanet: Could not find sector {sr},{sc}");
                return;
            }
            ShipItem ship = Utility.Work.Ships.GetId(sec.ContentId);
            if (ship != null)
                ship.TypeValue = ShipItem.ContentType.EXPLORED1;
        }

        /// <summary>
        /// Expects text such as "... Quad 3,4;Sec 5,6". All four outputs stay -1 unless parsing
        /// succeeds. A null aName throws, and so does a pair with no comma, because parts[1] is
        /// read.
        /// </summary>
        public static bool ExtractCoordFromString(string aName, out int qr, out int qc, out int sr, out int sc)
        {
            qr = -1;
            qc = -1;
            sr = -1;
            sc = -1;

            int ind = aName.IndexOf("Quad ");
            if (ind < 0)
                return false;
            // Skips the five characters of "Quad " and splits on ';'. For example, "Paris Quad
            // 3,4;Sec 5,6" yields "3,4" and "Sec 5,6".
            string[] parts = aName.Substring(ind + 5).Split(';');
            if (parts.Length < 2)
                return false;
            string quadPart = parts[0];
            string secPart = parts[1];

            parts = quadPart.Split(',');
            // int.TryParse allows surrounding whitespace, so "3, 4" still parses.
            if (int.TryParse(parts[0], out int quadRow))
                qr = quadRow;
            else
                return false;
            // Outputs are written one at a time, so a later failure leaves earlier ones set. For
            // example, "Quad 3,x;Sec 5,6" returns false with qr 3.
            if (int.TryParse(parts[1], out int quadCol))
                qc = quadCol;
            else
                return false;
            ind = secPart.IndexOf("Sec ");
            if (ind < 0)
                return false;
            // This skips four characters from the start of secPart, not from the position where "Sec
            // " was found, so "Sec " has to begin that segment.
            parts = secPart.Substring(4).Split(',');
            if (int.TryParse(parts[0], out int secRow))
                sr = secRow;
            else
                return false;
            if (int.TryParse(parts[1], out int secCol))
                sc = secCol;
            else
                return false;

            // True only after all four numbers are parsed.
            return true;
        }
        #endregion methods
    } // VictoryConditionItem.
} // DorvaLix.
