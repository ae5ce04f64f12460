/*
 * Stores one player's progress and wraps it in a singleton backed by an XBoxScoreTracker. Each
 * ProgressRecord list fills itself with default entries the first time an accessor finds it empty
 * or short. Every record has the same key and group, so the tracker holds at most one. Progress
 * hands that record out through GetProgress and writes it back through SubmitProgress and
 * SaveData. GetProgressIndex maps a mode and level to an index into the per-level lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Server;

namespace Echoes
{
	public class ProgressRecord : XBaseScoreRecord
	{
		protected string m_playerName;					//Which profile name dose this progress save belong to
		protected int m_tutorialStage;					//Are we still reading tutorial dialogs
		protected MultiplayerType m_multiplayerMode;	//Which multiplayer mode was last played
		protected List<int> m_modeProgress;				//How many levels have been unlocked in each mode
		protected List<bool> m_unlockSeen;				//Have we seen the unlock text for that level (so flowers dont repeat a sequence)
		protected List<bool> m_levelPlayed;				//Has the level been played
		protected List<int> m_highestScoreAchieved;		//What difference in moves from the par have we achieved for each level (0 = perfect)
		protected List<bool> m_secretCollected;			//Secret seed statues found in standard mode
		protected List<int> m_achievementStat;			//Achievement stats

		public ProgressRecord()
		{
			m_playerName = "";
			m_tutorialStage = 0;
			m_multiplayerMode = MultiplayerType.BOUNTY;

			m_modeProgress = new List<int>();
			m_unlockSeen = new List<bool>();
			m_levelPlayed = new List<bool>();
			m_highestScoreAchieved = new List<int>();
			m_secretCollected = new List<bool>();
			m_achievementStat = new List<int>();
		}

		public string PlayerName { get { return m_playerName; } set { m_playerName = value; } }
		public int TutorialStage { get { return m_tutorialStage; } set { m_tutorialStage = value; } }
		public MultiplayerType MultiplayerMode { get { return m_multiplayerMode; } set { m_multiplayerMode = value; } }

		public List<int> ModeProgress { get { return m_modeProgress; } set { m_modeProgress = value; } }
		public List<bool> UnlockSeen { get { return m_unlockSeen; } set { m_unlockSeen = value; } }
		public List<bool> LevelPlayed { get { return m_levelPlayed; } set { m_levelPlayed = value; } }
		public List<int> HighestScoreAchieved { get { return m_highestScoreAchieved; } set { m_highestScoreAchieved = value; } }
		public List<bool> SecretCollected { get { return m_secretCollected; } set { m_secretCollected = value; } }
		public List<int> AchievementStat { get { return m_achievementStat; } set { m_achievementStat = value; } }

		/// <summary>
		/// Indices 0-31 are normal levels and 32-63 other modes' levels, while 64-73 are overworld
		/// maps and 74 and 75 are credits and options, which together make 76 enterable slots.
		/// </summary>
		public const int NUM_NORMAL_LEVELS = 32;
		public const int NUM_LEVELS = NUM_NORMAL_LEVELS * 2;
		public const int NUM_ENTERABLES = 76;
		public const int NUM_SECRETS = 4;

		public int GetOverallProgress()
		{
			return GetModeProgress(GameMode.Normal);
		}

		public int GetModeProgress(GameMode m)
		{
			// An empty list gets six -1 entries, one for each mode value from 0 through 5.
			if(m_modeProgress.Count == 0)
				InitProgress();

			// Modes above 5 have no slot and read 0, while modes in range that were never set read
			// -1.
			if((int)m <= 5)
				return m_modeProgress[(int)m];
			else
				return 0;
		}

		public void SetModeProgress(GameMode m, int l)
		{
			if(m_modeProgress.Count == 0)
				InitProgress();

			// Writes for modes above 5 are dropped.
			if((int)m <= 5)
				m_modeProgress[(int)m] = l;
		}

		public bool GetUnlockSeen(int index)
		{
			// A list shorter than NUM_ENTERABLES gets 76 false entries appended, so 10 existing
			// entries become 86, with the original ten kept at indices 0-9.
			if(m_unlockSeen.Count < NUM_ENTERABLES)
				InitUnlockSeen();

			return m_unlockSeen[index];
		}

		public void SetUnlockSeen(int index)
		{
			if(m_unlockSeen.Count < NUM_ENTERABLES)
				InitUnlockSeen();

			m_unlockSeen[index] = true;
		}

		public void ResetUnlockSeen(int index)
		{
			if(m_unlockSeen.Count < NUM_ENTERABLES)
				InitUnlockSeen();

			m_unlockSeen[index] = false;
		}

		public bool GetLevelPlayed(int index)
		{
			if (m_levelPlayed.Count < NUM_ENTERABLES)
				InitLevelPlayed();

			return m_levelPlayed[index];
		}

		public void SetLevelPlayed(int index)
		{
			if (m_levelPlayed.Count < NUM_ENTERABLES)
				InitLevelPlayed();

			m_levelPlayed[index] = true;
		}

		public void ResetLevelPlayed(int index)
		{
			if (m_levelPlayed.Count < NUM_ENTERABLES)
				InitLevelPlayed();

			m_levelPlayed[index] = false;
		}

		public bool GetTopScoreAchieved(int index)
		{
			if (m_highestScoreAchieved.Count == 0)
				InitHighestScoreAchieved();

			// A top score means a par difference of exactly 0, so an unset level holding -1 does
			// not count.
			return m_highestScoreAchieved[index] == 0;
		}

		public int GetHighestScoreAchieved(int index)
		{
			if (m_highestScoreAchieved.Count == 0)
				InitHighestScoreAchieved();

			return m_highestScoreAchieved[index];
		}

		public void SetHighestScoreAchieved(int index, int trophy)
		{
			if (m_highestScoreAchieved.Count == 0)
				InitHighestScoreAchieved();

			// -1 marks no result yet, so the first submission is always stored. After that, only a
			// smaller non-negative value replaces it: with 3 stored, submitting 1 stores 1, while
			// submitting 5 or -1 keeps 3.
			if (m_highestScoreAchieved[index] == -1 || (trophy != -1 && trophy < m_highestScoreAchieved[index]))
				m_highestScoreAchieved[index] = trophy;
		}

		public int GetNumTopScores()
		{
			if (m_highestScoreAchieved.Count == 0)
				InitHighestScoreAchieved();

			int score = 0;
			// Only the 32 normal levels are counted, and indices 32-63 are skipped.
			for(int i = 0; i < NUM_NORMAL_LEVELS; ++i)
			{
				if(m_highestScoreAchieved[i] == 0)
					score++;
			}
			return score;
		}

		public bool GetSecretCollected(int secret)
		{
			if (m_secretCollected.Count == 0)
				InitSecretCollected();

			return m_secretCollected[secret];
		}

		public void SetSecretCollected(int secret)
		{
			if (m_secretCollected.Count == 0)
				InitSecretCollected();

			m_secretCollected[secret] = true;
		}

		public int GetAchievementStat(AchievementType type)
		{
			if (m_achievementStat.Count == 0)
				InitAchievementStat();

			return m_achievementStat[(int)type];
		}

		public void SetAchievementStat(AchievementType type, int value)
		{
			if (m_achievementStat.Count == 0)
				InitAchievementStat();

			// Stats only rise, so an equal or lower value leaves the stored one unchanged.
			if (value > m_achievementStat[(int)type])
				m_achievementStat[(int)type] = value;
		}

		public override int CompareTo(object other)
		{
			// Returning 1 makes SubmitScore treat each new record as better than the stored one
			// with the same key, so every submission replaces it.
			return 1;
		}

		private void InitProgress()
		{
			for (int i = 0; i <= 5; ++i)
				m_modeProgress.Add(-1);
		}

		private void InitUnlockSeen()
		{
			for (int i = 0; i < NUM_ENTERABLES; ++i)
				m_unlockSeen.Add(false);
		}

		private void InitLevelPlayed()
		{
			for (int i = 0; i < NUM_ENTERABLES; ++i)
				m_levelPlayed.Add(false);
		}

		private void InitHighestScoreAchieved()
		{
			for (int i = 0; i < NUM_LEVELS; ++i)
				m_highestScoreAchieved.Add(-1);
		}

		private void InitSecretCollected()
		{
			for (int i = 0; i < NUM_SECRETS; ++i)
				m_secretCollected.Add(false);
		}

		private void InitAchievementStat()
		{
			// One zeroed slot for each AchievementType value below NUM_TROPHIES.
			for (int i = 0; i < (int)AchievementType.NUM_TROPHIES; ++i)
				m_achievementStat.Add(0);
		}

		public override string GetKeyIdentifier()
		{
			// The constant key makes every ProgressRecord count as the same entry, so submissions
			// replace rather than add.
			return "Key";
		}

		public override string GetGroupIdentifier()
		{
			return "Progress";
		}
	}

	public class Progress
	{
		private XBoxScoreTracker<ProgressRecord> m_progressTracker;

		private static Progress instance;
		public static Progress Instance
		{
			get
			{
				if(instance == null)
					instance = new Progress();
				return instance;
			}
		}

		private Progress()
		{
			// The path uses player 0's name at the moment the singleton is first built, and it
			// stays fixed after that.
			string path = "Players/" + Game.Instance.GetPlayerName(0) + "/Progress.xml";
			// At most one record per group is kept, which matches the single Key/Progress record.
			m_progressTracker = new XBoxScoreTracker<ProgressRecord>(path, 1, true);
			
			// In trial mode this overwrites the stored progress with a fresh record and saves it,
			// each time the singleton is built.
			HackToClearBuggedTrialData();
		}

		public void SubmitProgress(ProgressRecord record)
		{
			m_progressTracker.SubmitScore(record);
		}

		public ProgressRecord GetProgress()
		{
			// The list is the tracker's own, so the record returned is the stored object, and it
			// is written out only after SubmitProgress sets the tracker's save flag.
			List<ProgressRecord> progRecord = m_progressTracker.GetScores(true, "Progress");

			// With no stored group, each call returns a new default record that is not kept unless
			// it is submitted.
			if(progRecord == null || progRecord.Count == 0)
				return new ProgressRecord();
			else
				return progRecord[0];
		}

		public void SaveData()
		{
			// In trial mode nothing is written and the pending save flag stays set.
			if(!Guide.IsTrialMode)
			{
				m_progressTracker.SaveData();
			}
		}

		public void HackToClearBuggedTrialData()
		{
			if(Guide.IsTrialMode)
			{
				m_progressTracker.ForceSubmitScore(new ProgressRecord());
				m_progressTracker.SaveData();
			}
		}

		public static int GetProgressIndex(GameMode mode, int unlockNum, string levelName)
		{
			switch(mode)
			{
				
				// For example, Normal with unlockNum 5 gives 5, Survival with unlockNum 5 gives
				// 37, and "Area2Map" gives 66.
				case GameMode.Normal:
					return unlockNum;
					
				case GameMode.CandyStore:
				case GameMode.Hippy:
				case GameMode.Survival:
				case GameMode.Multiplayer:
					return unlockNum + ProgressRecord.NUM_NORMAL_LEVELS;
				case GameMode.Overworld:
					switch(levelName)
					{
						case "AreaMap":
						return ProgressRecord.NUM_LEVELS;
						case "Area1Map":
						return ProgressRecord.NUM_LEVELS + 1;
						case "Area2Map":
						return ProgressRecord.NUM_LEVELS + 2;
						case "Area3Map":
						return ProgressRecord.NUM_LEVELS + 3;
						case "Area4Map":
						return ProgressRecord.NUM_LEVELS + 4;
						case "JackpotMap":
						return ProgressRecord.NUM_LEVELS + 5;
						case "SurvivalMap":
						return ProgressRecord.NUM_LEVELS + 6;
						case "ClockworkMap":
						return ProgressRecord.NUM_LEVELS + 7;
						case "NumPlayersMap":
						return ProgressRecord.NUM_LEVELS + 8;
						case "AchievementMap":
						return ProgressRecord.NUM_LEVELS + 9;
					}
				// An unlisted map name falls out of the inner switch and returns -1, as any
				// unhandled mode does.
				break;
				case GameMode.Credits:
					return 74;
				case GameMode.Options:
					return 75;
			}
			return -1;
		}
	}
}
