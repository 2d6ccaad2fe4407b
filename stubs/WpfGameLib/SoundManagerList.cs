// Replaces the maker's missing WpfGameLib library: SoundManagerList and SoundPair, written from their callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Media;

namespace WpfGameLib
{
    /// <summary>
    /// A sound name and its WAV file, relative to the program's directory.
    /// </summary>
    public class SoundPair
    {
        public SoundPair(string aName, string aFilePath)
        {
            Name = aName;
            FilePath = aFilePath;
        }

        public string Name { get; }
        public string FilePath { get; }
    }

    /// <summary>
    /// Named sounds, each loaded into a SoundPlayer.
    /// </summary>
    public class SoundManagerList
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly Dictionary<string, SoundPlayer> mPlayers = new Dictionary<string, SoundPlayer>();

        /// <summary>
        /// Loads every pair; returns false when any file could not be loaded, with one line per failure in aErrors.
        /// </summary>
        public bool AddSoundPlayerList(List<SoundPair> aPairs, out List<string> aErrors)
        {
            aErrors = new List<string>();
            foreach (SoundPair lPair in aPairs)
            {
                try
                {
                    var lPlayer = new SoundPlayer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, lPair.FilePath));
                    lPlayer.Load();
                    mPlayers[lPair.Name] = lPlayer;
                }
                catch (Exception lEx)
                {
                    aErrors.Add(lPair.Name + " (" + lPair.FilePath + "): " + lEx.Message);
                }
            }
            return aErrors.Count == 0;
        }

        /// <summary>
        /// Starts playing the named sound without waiting; an unknown name is logged and ignored.
        /// </summary>
        public void StartSound(string aName)
        {
            if (mPlayers.TryGetValue(aName, out SoundPlayer lPlayer))
                lPlayer.Play();
            else
                logger.Warn("StartSound: no sound named '" + aName + "'");
        }
    }
}
