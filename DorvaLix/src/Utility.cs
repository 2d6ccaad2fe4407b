/*
 * Holds the game-wide shared state and small helpers: enums for turn states, sides, hit results
 * and ship actions, plus static fields for working values, sounds and sprite images. UtilitySetup
 * fills those fields and must run before OneTimeMessage or GetStardateString(), because they read
 * mSavedMessages and Work. Each call to UtilitySetup replaces Work, the message list and every
 * sprite. Sounds are built only on the first successful pass. The remaining methods are stateless
 * helpers for random rolls, string truncation, stardate text, colour parsing, distances and firing
 * range, plus a window-centring extension.
 */
using CommonLib;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;
using WpfGameLib;
using System.Windows.Controls;

namespace DorvaLix
{
    public static class Utility
    {
        /// <summary>
        /// Root of the WPF pack URI for images compiled into the application's resources.
        /// </summary>
        public const string PackImagesPath = "pack://application:,,,/images";

        public enum HitType { MISS, GLANCE, NORMAL, HEAVY, CRITICAL };
        /// <summary>
        /// Statuses that are indepedent of the time steps.
        /// UNDECIDED means nothing to do with.
        /// SUCCESS/FAIL always take the transient as outcome of some action.
        /// </summary>
        public enum TriState { FAIL = -1, UNDECIDED = 0, SUCCESS = 1 };
        public enum ShipActivity { IMPULSE_MOVE, WARP_MOVE, DODGE_FIRE, FIRE_PHASERS, FIRE_TORPEDOES, FIRE_ALIENDEVICE, FIRE_DISRUPTORS,
            FIRE_PULSE_DISRUPTOR, FIRE_BLACKHOLEWEAPON, HEAL_CREW, FIX_THINGS, ERROR };
        public enum Side { WHITE, BLACK, UNKNOWN };
        /// <summary>
        /// mState holds the current value of this enum.
        /// </summary>
        public enum WaitState
        {
            BOOM_CHECK,
            PREGAME,
            ENDGAMELIST,
            ENDGAME,
            RESET_MAIN_SCREEN,
            STARTGAME,
            HDETONATEPHASERWEAPONLIST,
            HDETONATETORPEDOWEAPONLIST,
            FIREPHASERWEAPON,
            FIREKLINGONPHASERWEAPON,
            FIREBLACKHOLEWEAPON,
            FIRETORPEDOWEAPON,
            FIREKLINGONTORPEDOWEAPON,
            CDETONATEPHASERWEAPONLIST,
            CDETONATEDISRUPTORWEAPONLIST,
            CDETONATEGRAVITYLIST,
            ENTERPRISE_SETUPLIST,
            ENTERPRISE_SETUP,
            ENTERPRISE_FIRE,
            KLINGONS_SETUP,
            KLINGONS_FIRE,
            REMOVE_BURST,
            DETONATEWEAPONS,
            DESTROYTARGETS,
            CHECK_VICTORY,
            HMOVELIST,
            HMOVE_SHIP,
            HTELEPORT_SHIP,
            HLRWARPLIST,
            HWARP_SHIP_QUADRANT,
            HTELEWARP_SHIP_QUADRANT,
            HGALWARPLIST,
            HWARP_SHIP_GALAXY,
            END_TURN,
            START_TURN,
            GAMEOVERMESSAGE,
            LOSE_GAMEOVERMESSAGE,
            FLASHLABEL,
            END_CHECKS,
            UNKNOWN
        };

        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Guards sound creation so that later UtilitySetup calls keep the existing SoundManager
        /// instead of building another one.
        /// </summary>
        private static bool mSoundsCreated = false;

        /// <summary>
        /// Shared pseudo-random generator used by RollExpanded; SecureRnd draws from provider
        /// instead.
        /// </summary>
        public static Random rnd = new Random();

        public static SoundManagerList SoundManager;
        public static bool IgnoreEvents = false;
        /// <summary>
        /// Replaced with a fresh WorkingValues on every UtilitySetup call; GetStardateString and
        /// VictoryConditionItem read its stardate, galaxy map and ships.
        /// </summary>
        public static WorkingValues Work;
        public static WaitState mState;
        /// <summary>
        /// Texts already shown by OneTimeMessage; it is recreated in UtilitySetup, so a message can
        /// appear again after setup runs again.
        /// </summary>
        public static List<string> mSavedMessages;
        public static System.Drawing.Font MessageFont = new System.Drawing.Font("Arial", 16, System.Drawing.FontStyle.Bold);
        /// <summary>
        /// Sprite images below stay null until UtilitySetup assigns them.
        /// </summary>
        public static SpriteAnimatedSequenceImage mExplosionSequenceImage;
        public static SpriteAnimatedSequenceImage mAirburstSequenceImage;
        public static SpriteAnimatedSequenceImage mStarbackImage;
        public static SpriteAnimatedSequenceImage mNebulaImage;
        public static SpriteAnimatedSequenceImage mEnterpriseSequenceImage;
        public static SpriteAnimatedSequenceImage mFedScoutSequenceImage;
        public static SpriteAnimatedSequenceImage mStarSequenceImage;
        public static SpriteAnimatedSequenceImage mBlackHoleSequenceImage;
        public static SpriteAnimatedSequenceImage mRedStarSequenceImage;
        public static SpriteAnimatedSequenceImage mRedTorpSequenceImage;
        public static SpriteAnimatedSequenceImage mBlueStarSequenceImage;
        public static SpriteAnimatedSequenceImage mKlingonSequenceImage;
        public static SpriteAnimatedSequenceImage mSupplySequenceImage;
        public static SpriteAnimatedSequenceImage mFrigateSequenceImage;
        public static SpriteAnimatedSequenceImage mBattleSequenceImage;
        public static SpriteAnimatedSequenceImage mKlWreckImage;
        public static SpriteAnimatedSequenceImage mFrgWreckImage;
        public static SpriteAnimatedSequenceImage mBatWreckImage;
        public static SpriteAnimatedSequenceImage mEnWreckImage;
        public static SpriteAnimatedSequenceImage mAdWreckImage;
        public static SpriteAnimatedSequenceImage mPulseWreckImage;
        public static SpriteAnimatedSequenceImage mDotImage;
        public static SpriteAnimatedSequenceImage mQuesImage;
        public static SpriteAnimatedSequenceImage mExplored1Image;
        public static SpriteAnimatedSequenceImage mPlanet1Image;
        public static SpriteAnimatedSequenceImage mAsteroid1Image;
        public static SpriteAnimatedSequenceImage mStarbaseSequenceImage;
        public static SpriteAnimatedSequenceImage mYellowTorpSequenceImage;
        public static SpriteAnimatedSequenceImage mColony1SequenceImage;

        /// <summary>
        /// BullZLevel and LocationZLevel share level 2.
        /// </summary>
        public const int TeamBackZLevel = 1;
        public const int BullZLevel = 2;
        public const int LocationZLevel = 2;
        public const int SpyZLevel = 3;

        /// <summary>
        /// These keys are registered with SoundManager in UtilitySetup; SOUND_EXPL also serves as
        /// the explosion sprite's name.
        /// </summary>
        public const string SOUND_SNEAK = "sneak2";
        public const string SOUND_ALERT = "alert1";
        public const string SOUND_BRIDGE = "bridge";
        public const string SOUND_EXPL = "expl";
        public const string SOUND_TORP = "torp2";
        public const string SOUND_PHASER = "tos_phaser";
        public const string SOUND_WARP = "warp";
        public const string SOUND_FEDVIC = "fedfullvic";
        public const string SOUND_ZZZT = "zzzt";
        public const string SOUND_DEFEAT = "defeat";
        public const string ENTERPRISE_NAME = "Enterprise";
        public const bool ShowMiraclePts = false;  // Hide Miracle points, not be let people know that.

        /// <summary>
        /// Shared cryptographic generator read by SecureRnd.
        /// </summary>
        static RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();

        /// <summary>
        /// Resets Work and the message list, registers the sounds once, then rebuilds every sprite.
        /// Any exception is caught and shown through ResultBox. The assignments that ran before it
        /// keep their new values, while later fields keep whatever they held before, which is null
        /// on the first call.
        /// </summary>
        public static void UtilitySetup()
        {
            try
            {
                Work = new WorkingValues(null);
                mSavedMessages = new List<string>();

                if (!mSoundsCreated)
                {
                    SoundManager = new SoundManagerList();
                    // AddSoundPlayerList returns false and fills outErrs when a sound cannot be
                    // registered; the errors are only shown, and setup continues.
                    if (!SoundManager.AddSoundPlayerList(
                        new List<SoundPair> {
                            { new SoundPair(SOUND_SNEAK, "Sounds/sneak2.wav") },
                            { new SoundPair(SOUND_ALERT, "Sounds/alert1.wav") },
                            { new SoundPair(SOUND_BRIDGE, "Sounds/bridge.wav") },
                            { new SoundPair(SOUND_EXPL, "Sounds/expl.wav") },
                            { new SoundPair(SOUND_TORP, "Sounds/torp2.wav") },
                            { new SoundPair(SOUND_PHASER, "Sounds/tos_phaser.wav") },
                            { new SoundPair(SOUND_WARP, "Sounds/warp.wav") },
                            { new SoundPair(SOUND_FEDVIC, "Sounds/fedfullvic.wav") },
                            { new SoundPair(SOUND_ZZZT, "Sounds/zzzt.wav") },
                            { new SoundPair(SOUND_DEFEAT, "Sounds/defeat.wav") }},
                        out List<string> outErrs))
                    {
                        // Both strings go in at index 0, so the header ends up first, then a blank
                        // line, then the original errors.
                        outErrs.Insert(0, ""); outErrs.Insert(0, "AddSoundPlayerList got errs: ");
                        ResultBox.ShowError(outErrs);
                    }
                    // Set even when errors were reported, so failed sounds are not retried on
                    // later setups.
                    mSoundsCreated = true;
                }

                // NOTE: These must all stay constant and the same in a play session.
                // NOTE: The animation sheet image rows/columns order matches these settings.
                mEnterpriseSequenceImage = new SpriteAnimatedSequenceImage("Images/entSheet.png", "Images/enterprise1.png", "enter",
                    2, 8, new TimeSpan(0, 0, 0, 2), 150, -1, false);
                mFedScoutSequenceImage = new SpriteAnimatedSequenceImage("Images/fsctSheet.png", "Images/fsct.png", "enter",
                    2, 8, new TimeSpan(0, 0, 0, 2), 150, -1, false);
                mKlingonSequenceImage = new SpriteAnimatedSequenceImage("Images/klgSheet.png", "Images/klingon1.png", "klingon",
                    2, 8, new TimeSpan(0, 0, 0, 2), 150, -1, true);
                mSupplySequenceImage = new SpriteAnimatedSequenceImage("Images/supplySheet.png", "Images/klingon1.png", "klingon",
                    2, 8, new TimeSpan(0, 0, 0, 2), 150, -1, true);
                mFrigateSequenceImage = new SpriteAnimatedSequenceImage("Images/frgSheet.png", "Images/frg1.png", "kfrigate",
                    2, 8, new TimeSpan(0, 0, 0, 2), 150, -1, true);
                mBattleSequenceImage = new SpriteAnimatedSequenceImage("Images/batSheet.png", "Images/bat1.png", "kbattle",
                    2, 8, new TimeSpan(0, 0, 0, 2), 150, -1, true);
                mStarbaseSequenceImage = new SpriteAnimatedSequenceImage("Images/fbaseSheet.png", "Images/fbase1.png", "starbase",
                    2, 8, new TimeSpan(0, 0, 0, 2), 150, -1, true);
                mStarSequenceImage = new SpriteAnimatedSequenceImage("Images/starSheet.png", "Images/star1.png", "yellow",
                    2, 8, new TimeSpan(0, 0, 0, 2), 150, -1, true);
                mBlackHoleSequenceImage = new SpriteAnimatedSequenceImage("Images/bholeSheet.png", "Images/bhole1.png", "bhole",
                    2, 4, new TimeSpan(0, 0, 0, 2), 300, -1, false);
                mRedStarSequenceImage = new SpriteAnimatedSequenceImage("Images/redStarSheet.png", "Images/redStar1.png", "red",
                    2, 8, new TimeSpan(0, 0, 0, 2), 150, -1, true);
                mRedTorpSequenceImage = new SpriteAnimatedSequenceImage("Images/redTorpSheet.png", "Images/redStar1.png", "redTorp",
                    2, 8, new TimeSpan(0, 0, 0, 2), 150, -1, true);
                mYellowTorpSequenceImage = new SpriteAnimatedSequenceImage("Images/yellowTorpSheet.png", "Images/star1.png", "yellowTorp",
                    2, 8, new TimeSpan(0, 0, 0, 2), 150, -1, true);
                mBlueStarSequenceImage = new SpriteAnimatedSequenceImage("Images/blueStarSheet.png", "Images/blueStar1.png", "blue",
                    2, 8, new TimeSpan(0, 0, 0, 2), 150, -1, true);
                mExplosionSequenceImage = new SpriteAnimatedSequenceImage("Images/explSheet.png", "Images/Kicon.png", SOUND_EXPL,
                    4, 8, new TimeSpan(0, 0, 0, 2, 200), 100, 0, false);
                mAirburstSequenceImage = new SpriteAnimatedSequenceImage("Images/airburstSheet.png", "Images/Kicon.png", "airl",
                    2, 8, new TimeSpan(0, 0, 0, 2, 200), 100, 0, false);
                mColony1SequenceImage = new SpriteAnimatedSequenceImage("Images/colony1Sheet.png", "Images/colony1.png", "airl",
                    2, 8, new TimeSpan(0, 0, 0, 6), 450, -1, false);
                // Still images use the two-argument form: one file and a label, here "seqimg" or
                // "expimg".
                mEnWreckImage = new WpfGameLib.SpriteAnimatedSequenceImage("Images/enwreck.png", "seqimg");
                mAdWreckImage = new WpfGameLib.SpriteAnimatedSequenceImage("Images/adwreck.png", "seqimg");
                mPulseWreckImage = new WpfGameLib.SpriteAnimatedSequenceImage("Images/pulsewreck.png", "seqimg");
                mKlWreckImage = new WpfGameLib.SpriteAnimatedSequenceImage("Images/klwreck.png", "seqimg");
                mFrgWreckImage = new WpfGameLib.SpriteAnimatedSequenceImage("Images/frg1wreck.png", "seqimg");
                mBatWreckImage = new WpfGameLib.SpriteAnimatedSequenceImage("Images/batwreck.png", "seqimg");
                mQuesImage = new WpfGameLib.SpriteAnimatedSequenceImage("Images/ques.png", "seqimg");
                mDotImage = new WpfGameLib.SpriteAnimatedSequenceImage("Images/cross.png", "seqimg");
                mStarbackImage = new WpfGameLib.SpriteAnimatedSequenceImage("Images/starback2.png", "seqimg");
                mNebulaImage = new WpfGameLib.SpriteAnimatedSequenceImage("Images/rosetteneb.png", "seqimg");
                mExplored1Image = new WpfGameLib.SpriteAnimatedSequenceImage("Images/explored1.png", "expimg");
                mPlanet1Image = new WpfGameLib.SpriteAnimatedSequenceImage("Images/planet1.png", "expimg");
                mAsteroid1Image = new WpfGameLib.SpriteAnimatedSequenceImage("Images/asteroid.png", "expimg");
            }
            catch (Exception outerr)
            {
                // The exception text is shown to the user and setup returns normally, so callers
                // cannot tell that some fields may be unset.
                ResultBox.ShowError("Utility: got ex: " + outerr);
            }
        }

        /// <summary>
        /// Returns a value from 0 to aMax - 1: four random bytes are read as a uint and reduced
        /// modulo aMax. For example, with aMax 6, 4000000000 % 6 gives 4. The cast to int cannot
        /// overflow because the remainder is below aMax. Any aMax under 1 returns 0 without drawing
        /// bytes.
        /// </summary>
        public static int SecureRnd(int aMax)
        {
            if (aMax < 1)
                return 0;

            var box = new byte[4];
            provider.GetBytes(box);
            return (int)(BitConverter.ToUInt32(box, 0) % aMax);
        }

        /// <summary>
        /// Keeps the first aLen - 3 characters and appends "...", so the result is exactly aLen
        /// long. For example, "abcdefghij" with aLen 8 gives "abcde...". When the text is longer,
        /// aLen must be at least 3, or Substring throws.
        /// </summary>
        public static string ShortString(string aValue, int aLen = 50)
        {
            if (aValue == null)
                return "<null>";

            if (aValue.Length <= aLen)
                return aValue;

            return $"{aValue.Substring(0, aLen - 3)}...";
        }

        /// <summary>
        /// Mirror of ShortString that keeps the tail. For "abcdefghij" with aLen 8, the start index
        /// is 10 - 8 + 3 = 5, giving "...fghij". The same aLen of at least 3 applies.
        /// </summary>
        public static string ShortEndString(string aValue, int aLen = 50)
        {
            if (aValue == null)
                return "<null>";

            if (aValue.Length <= aLen)
                return aValue;

            return $"...{aValue.Substring(aValue.Length - aLen + 3, aLen - 3)}";
        }

        /// <summary>
        /// The minimum is tested first, so if aMinValue exceeds aMaxValue, a low value yields
        /// aMinValue and a high value yields aMaxValue.
        /// </summary>
        public static int Clamp(int aValue, int aMinValue, int aMaxValue)
        {
            if (aValue < aMinValue)
                return aMinValue;
            if (aValue > aMaxValue)
                return aMaxValue;
            return aValue;
        }

        /// <summary>
        /// Matches on exact text through a linear search of the list; throws if UtilitySetup has
        /// not yet created mSavedMessages.
        /// </summary>
        public static void OneTimeMessage(string aMessage)
        {
            if (mSavedMessages.Contains(aMessage))
                return;

            mSavedMessages.Add(aMessage);
            ResultBox.ShowWarning(aMessage);
        }

        /// <summary>
        /// Draws from 0 to aCount*100 - 1 and divides by 100, so each result from 0 to aCount - 1
        /// has 100 equal outcomes. For example, aCount 6 with a draw of 457 gives 4. With aCount 0,
        /// Next(0) returns 0 and Clamp returns the minimum 0. A negative aCount makes Random.Next
        /// throw.
        /// </summary>
        public static int RollExpanded(int aCount)
        {
            return Clamp(rnd.Next(aCount * 100) / 100, 0, aCount - 1);  // expand free digits for greater chance.
        }

        /// <summary>
        /// aTicks 3=0.3
        /// </summary>
        public static double TicksToStardates(int aTicks)
        {
            return aTicks / 10.0;
        }

        /// <summary>
        /// Work.mStardate counts tenths, so 1234 is shown as "123.4"; Work must be set by
        /// UtilitySetup first.
        /// </summary>
        public static string GetStardateString()
        {
            return $"{Work.mStardate / 10}.{Work.mStardate % 10}";
        }

        /// <summary>
        /// Same tenths format for a given value; for example, 15 gives "1.5".
        /// </summary>
        public static string GetStardateString(int aStardate)
        {
            return $"{aStardate / 10}.{aStardate % 10}";
        }

        public static double ConvertRadiansToDegrees(double radians)
        {
            // 180/pi = 57.29577951308232
            return 180 / Math.PI * radians;
        }

        /// <summary>
        /// ColorConverter accepts names such as "Red" or hex such as "#FF0000". Any failure,
        /// including an unknown name or null, returns the shared Brushes.Black.
        /// </summary>
        public static SolidColorBrush ToSolidColorBrush(string aColorName)
        {
            try
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(aColorName));
            }
            catch (Exception)
            {
                return Brushes.Black;
            }
        }

        /// <summary>
        /// Wraps the coordinates in Points so that both overloads share one calculation.
        /// </summary>
        public static double DistanceBetweenPoints(double aX1, double aY1, double aX2, double aY2)
        {
            Point p1 = new Point(aX1, aY1);
            Point p2 = new Point(aX2, aY2);

            return DistanceBetweenPoints(p1, p2);
        }

        /// <summary>
        /// Euclidean length of the difference vector; for example, (0,0) to (3,4) gives 5.
        /// </summary>
        public static double DistanceBetweenPoints(Point aP1, Point aP2)
        {
            return Point.Subtract(aP2, aP1).Length;
        }

        /// <summary>
        /// With aShortOnly false, every target is in range. Otherwise, both the column and row gaps
        /// must be at most 2, which is a 5x5 square centred on the shooter. For example, from row
        /// 1, col 1 to row 3, col 0, dx is 1 and dy is 2, so it is in range; to row 4, col 1, dy is
        /// 3, so it is out of range.
        /// </summary>
        public static bool InFiringRange(bool aShortOnly, Sector from, Sector to)
        {
            if (!aShortOnly) return true;
            int dx = Math.Abs(to.Col - from.Col);
            int dy = Math.Abs(to.Row - from.Row);
            return (dx <= 2 && dy <= 2);
        }
    } // Utility.

    public static class WindowExtensions
    {
        /// <summary>
        /// Centres the window in SystemParameters.WorkArea, the screen minus docked bars, adding
        /// the work area's Left and Top offset. For example, a width of 1920 with a window of 800
        /// gives Left 560. While m_firstTime is true, an explicit Width or Height (not NaN, so not
        /// Auto) is used in place of ActualWidth or ActualHeight, which can still be zero before
        /// layout.
        /// </summary>
        public static void CenterInScreen(this Window window)
        {
            double windowwidth = window.ActualWidth;
            double windowheight = window.ActualHeight;

            if (m_firstTime)
            {
                if (!Double.IsNaN(window.Width))
                    windowwidth = window.Width;

                if (!Double.IsNaN(window.Height))
                    windowheight = window.Height;
            }

            window.Left = ((SystemParameters.WorkArea.Width - windowwidth) / 2) + SystemParameters.WorkArea.Left;
            window.Top = ((SystemParameters.WorkArea.Height - windowheight) / 2) + SystemParameters.WorkArea.Top;
        }
        /// <summary>
        /// Static, so the flag is shared by every window this extension is called on.
        /// </summary>
        static bool m_firstTime = true;
    }
} // DorvaLix.
