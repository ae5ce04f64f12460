/*
 * Keeps head-to-head multiplayer results, such as games played and wins for each side, for a pair
 * of named players on a level in a given mode. A record's group combines the mode, the level and
 * both names in sorted order, so the same two players share one group whichever seat each takes.
 * The MultiplayerStats singleton wraps a score tracker built with
 * "HighScores/MultiplayerStats.xml". GetMultiplayerStats finds the stored record for the current
 * player one and player two, or builds a zeroed one. Callers change the record, pass it to
 * SubmitMultiplayerStats, and call SaveData.
 */
using System;
using System.Collections.Generic;

using Ixrero;
using Microsoft.Xna.Framework;
using Server;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Echoes
{
    public class MultiplayerStatsRecord : XBaseScoreRecord
    {
        protected string m_multiplayerMode;
        protected string m_level;
        protected string m_yellowName;
        protected string m_redName;
        protected string m_groupName;
        protected int m_numGames;
        protected int m_yellowWins;
        protected int m_redWins;

        public MultiplayerStatsRecord()
        {
            // The default record uses mode "Default", level "None" and empty names, and its group
            // name is built from those values.
            m_multiplayerMode = "Default";
            m_level = "None";
            m_yellowName = "";
            m_redName = "";
            m_numGames = 0;
            m_yellowWins = 0;
            m_redWins = 0;
            // The group name is computed only here. Changing mode, level or names later through
            // the setters leaves m_groupName as it was.
            m_groupName = MultiplayerStats.ConstructGroupName(m_multiplayerMode, m_level, m_yellowName, m_redName);
        }
    
        public MultiplayerStatsRecord(string mode, string level, string yellowName, string redName, int numGames, int yellowWins, int redWins)
        {
            m_multiplayerMode = mode;
            m_level = level;
            m_yellowName = yellowName;
            m_redName = redName;
            m_numGames = numGames;
            m_yellowWins = yellowWins;
            m_redWins = redWins;
            m_groupName = MultiplayerStats.ConstructGroupName(m_multiplayerMode, m_level, m_yellowName, m_redName);
        }

		public string MultiplayerMode
		{
			get { return m_multiplayerMode; }
			set { m_multiplayerMode = value; }
		}
	
        public string Level
		{
			get { return m_level; }
			set { m_level = value; }
		}

		public string YellowName
		{
			get { return m_yellowName; }
			set { m_yellowName = value; }
		}

		public string RedName
		{
			get { return m_redName; }
			set { m_redName = value; }
		}

		public int NumGames
		{
			get { return m_numGames; }
			set { m_numGames = value; }
		}

		public int YellowWins
		{
			get { return m_yellowWins; }
			set { m_yellowWins = value; }
		}

		public int RedWins
		{
			get { return m_redWins; }
			set { m_redWins = value; }
		}

		public override int CompareTo(object other)
        {
            // Returns 1 for any other record, so no record ranks equal to or below another. The
            // order in the tracker therefore never depends on these stats.
            return 1;
        }

        public override string GetKeyIdentifier()
        {
            // Within a group, records are keyed by level name.
            return m_level;
        }

        public override string GetGroupIdentifier()
        {
            return m_groupName;
        }
    }

    public class MultiplayerStats
    {
        XBoxScoreTracker<MultiplayerStatsRecord> m_statsTracker;
        private static MultiplayerStats instance;

        public static MultiplayerStats Instance
        {
            get
            {
                // Created on the first access to Instance, and that one tracker is shared by every
                // caller afterwards.
                if (instance == null)
                {
                    instance = new MultiplayerStats();
                }

                return instance;
            }
        }

        private MultiplayerStats()
        {
            m_statsTracker = new XBoxScoreTracker<MultiplayerStatsRecord>("HighScores/MultiplayerStats.xml", 1, false);
        }

        public void SubmitMultiplayerStats(MultiplayerStatsRecord stats)
        {
            m_statsTracker.SubmitScore(stats);
        }

        public MultiplayerStatsRecord GetMultiplayerStats(string mode, string level)
        {
            // Player one is stored as the yellow side and player two as the red side, matching the
            // constructor's argument order used below.
            string yellowName = Game.Instance.GetPlayerName((int)PlayerIndex.One);
            string redName = Game.Instance.GetPlayerName((int)PlayerIndex.Two);
            string groupName = ConstructGroupName(mode, level, yellowName, redName);
            List<MultiplayerStatsRecord> scoreList = m_statsTracker.GetScores(true, groupName);

            // GetScores may return null, which is handled here the same way as finding no match.
            if (scoreList != null)
            {
                foreach (MultiplayerStatsRecord record in scoreList)
                {
                    // Returns the first record in the group whose level compares equal to the
                    // requested one.
                    if (record.Level.CompareTo(level) == 0)
                    {
                        return record;
                    }
                }
            }

            // The fallback has zero games and wins and is not submitted here, so it persists only
            // once a caller submits it.
            return new MultiplayerStatsRecord(mode, level, yellowName, redName, 0, 0, 0);
        }
        public void SaveData()
        {
            m_statsTracker.SaveData();
        }

        /// <summary>
        /// Concatenates mode, level and the two names, putting first the name that sorts lower. For
        /// example, "Duel", "L1", "Bob", "Amy" gives "DuelL1AmyBob", and so does "Amy", "Bob".
        /// Equal names take the else branch with the same result.
        /// </summary>
        public static string ConstructGroupName(string mode, String level, String name1, String name2)
        {
            if (name1.CompareTo(name2) < 0)
            {
                return mode + level + name1 + name2;
            }
            else
            {
                return mode + level + name2 + name1;
            }
        }

        public static bool OrderIsFlipped(String name1, string name2)
        {
            // Returns true exactly when ConstructGroupName would place name2 before name1, and
            // equal names count as flipped.
            if (name1.CompareTo(name2) < 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

    }
}
