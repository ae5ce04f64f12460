/*
 * Keeps per-level high-score tables for six game modes, each in its own tracker backed by an XML
 * file, all reached through one lazily created instance. SaveHighScore builds a record from the
 * current game's level, time or score and mode, then submits it. Any trophy the record inherits is
 * fed into saved progress and the SpeedDemon achievement. The list getters read a mode's tracker
 * for one level and return its scores, trophies or names. Shared static flags make only the first
 * read of most modes per session ask the tracker to load from storage. SaveData writes all six
 * trackers back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Server;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace Echoes
{
    public class HighScores
    {
        /// <summary>
        /// Time modes (Normal, Deathwish, Cooperative) use float records, and score modes
        /// (Survival, Hippy, CandyStore) use int records. The two record types order themselves in
        /// opposite directions in CompareTo, and both break ties on uid.
        /// </summary>
        private XBoxScoreTracker<FloatScoreRecord> m_normalScoreTracker;
        private XBoxScoreTracker<IntScoreRecord> m_survivalScoreTracker;
        private XBoxScoreTracker<IntScoreRecord> m_hippyScoreTracker;
        private XBoxScoreTracker<FloatScoreRecord> m_deathwishScoreTracker;
        private XBoxScoreTracker<IntScoreRecord> m_candyStoreScoreTracker;
		private XBoxScoreTracker<FloatScoreRecord> m_cooperativeScoreTracker;

		/// <summary>
		/// Created on first access through Instance and then shared. The private constructor stops
		/// other code from making a second set of trackers.
		/// </summary>
		private static HighScores instance;
		/// <summary>
		/// Uid of the record last submitted by SaveHighScore. It is kept between calls so an update
		/// can resubmit under the same key.
		/// </summary>
		private int m_uid;

		//change to be true when we need to go to the storage device (only once per mode per session)
		static bool loadNormal = true;
		/// <summary>
		/// Deathwish and Cooperative have no flag, so every read of those two passes true.
		/// </summary>
		static bool loadSurvival = true;
		static bool loadHippy = true;
		static bool loadCandyStore = true;
	
		public static HighScores Instance
		{
			get {
				if( instance == null )
					instance = new HighScores();
				return instance;
			}
		}

        /// <summary>
        /// Each tracker gets its own file under HighScores/ plus the same two further arguments,
        /// 100 and false.
        /// </summary>
        private HighScores()
        {
            m_normalScoreTracker = new XBoxScoreTracker<FloatScoreRecord>( "HighScores/NormalMode.xml", 100, false );
			m_survivalScoreTracker = new XBoxScoreTracker<IntScoreRecord>( "HighScores/SurvivalMode.xml", 100, false );
            m_hippyScoreTracker = new XBoxScoreTracker<IntScoreRecord>( "HighScores/HippyMode.xml", 100, false );
			m_deathwishScoreTracker = new XBoxScoreTracker<FloatScoreRecord>( "HighScores/DeathwishMode.xml", 100, false );
			m_candyStoreScoreTracker = new XBoxScoreTracker<IntScoreRecord>( "HighScores/CandyStoreMode.xml", 100, false );
			m_cooperativeScoreTracker = new XBoxScoreTracker<FloatScoreRecord>( "HighScores/CooperativeMode.xml", 100, false );
        }
		
		/// <summary>
		/// Returns what the mode's tracker returns from SubmitScore, or -1 for a mode without a
		/// tracker. When update is false a fresh uid is taken. When update is true the previous
		/// m_uid is reused, so the record carries the same key identifier, since both record types
		/// key on their uid.
		/// </summary>
		public int SaveHighScore(string name, bool update)
		{
			Game game = Game.Instance;	
			int result = -1;
			
			string level = game.GetLevelName();
			
			float time = game.GetLevelTime();		
			int score = game.GetLevelScore();
			
			GameMode mode = game.GetMode();

			// Must run before any record is built, because GetNewUid reads the tracker for the
			// current mode and level.
			if (!update)
				m_uid = GetNewUid();

			// Stays -1 unless the new record displaces an existing one. In that case the new
			// record takes over that record's trophy, and the value is kept here for the progress
			// check below.
			int trophy = -1;
			switch (mode) 
			{
			case GameMode.Normal:
				// Time modes submit the level time, while the score-based cases below submit the
				// level score instead.
				FloatScoreRecord nFSR = new FloatScoreRecord(name, time, level, m_uid);
				FloatScoreRecord nDisplaceRecord = m_normalScoreTracker.FindRecordToDisplace(nFSR);
				if (nDisplaceRecord != null)
					nFSR.Trophy = trophy = nDisplaceRecord.Trophy;
				result = m_normalScoreTracker.SubmitScore(nFSR);
				break;
				
			case GameMode.Survival:
				IntScoreRecord sIntSR = new IntScoreRecord(name, score, level, m_uid);
				IntScoreRecord sDisplaceRecord = m_survivalScoreTracker.FindRecordToDisplace(sIntSR);
				if (sDisplaceRecord != null)
					sIntSR.Trophy = trophy = sDisplaceRecord.Trophy;
				result = m_survivalScoreTracker.SubmitScore(sIntSR);
				break;
				
			case GameMode.Hippy:
				IntScoreRecord hIntSR = new IntScoreRecord(name, score, level, m_uid);
				IntScoreRecord hDisplaceRecord = m_hippyScoreTracker.FindRecordToDisplace(hIntSR);
				if (hDisplaceRecord != null)
					hIntSR.Trophy = trophy = hDisplaceRecord.Trophy;
				result = m_hippyScoreTracker.SubmitScore(hIntSR);
				break;			

			case GameMode.Deathwish:
				FloatScoreRecord dFSR = new FloatScoreRecord(name, time, level, m_uid);
				FloatScoreRecord dDisplaceRecord = m_deathwishScoreTracker.FindRecordToDisplace(dFSR);
				if (dDisplaceRecord != null)
					dFSR.Trophy = trophy = dDisplaceRecord.Trophy;
				result = m_deathwishScoreTracker.SubmitScore(dFSR);
				break;

			case GameMode.CandyStore:
				IntScoreRecord cIntSR = new IntScoreRecord(name, score, level, m_uid);
				IntScoreRecord cDisplaceRecord = m_candyStoreScoreTracker.FindRecordToDisplace(cIntSR);
				if (cDisplaceRecord != null)
					cIntSR.Trophy = trophy = cDisplaceRecord.Trophy;
				result = m_candyStoreScoreTracker.SubmitScore(cIntSR);
				break;			

			case GameMode.Cooperative:
				FloatScoreRecord cFSR = new FloatScoreRecord(name, time, level, m_uid);
				FloatScoreRecord cDisplaceR = m_cooperativeScoreTracker.FindRecordToDisplace(cFSR);
				if (cDisplaceR != null)
					cFSR.Trophy = trophy = cDisplaceR.Trophy;
				result = m_cooperativeScoreTracker.SubmitScore(cFSR);
				break;			

			// Any other mode trips the assertion and leaves both result and trophy at -1.
			default:
				Trace.Assert(false);
				break;
			}

			// Now store trophy in save data if this is a first.
			ProgressRecord prog = Progress.Instance.GetProgress();

			// Picks the progress slot. Normal uses the level's unlock number, while CandyStore,
			// Hippy and Survival share that number offset by 31, so unlock number 2 gives slot 33.
			// Deathwish and Cooperative keep -1 and skip progress entirely.
			int levelUnlockNum = -1;
			if (mode == GameMode.Normal)
				levelUnlockNum = game.currentLevelUnlockNum;
			else if (mode == GameMode.CandyStore || mode == GameMode.Hippy || mode == GameMode.Survival)
				levelUnlockNum = game.currentLevelUnlockNum + 31;

			// Only a slot whose top score is not yet recorded is updated, so a later submission
			// never overwrites it.
			if (levelUnlockNum >= 0 && !prog.GetTopScoreAchieved(levelUnlockNum))
			{
				prog.SetHighestScoreAchieved(levelUnlockNum, trophy);
				// A trophy of 0 counts toward SpeedDemon, but a rank is awarded only at exactly 4,
				// 8, 16 or 32 top scores. For example, the eighth such score gives Silver and the
				// ninth gives nothing new.
				if (trophy == 0)
				{
					int numTopScores = prog.GetNumTopScores();
					if (numTopScores == 4)
						Achievements.Instance.AddAchievement(AchievementType.SpeedDemon, AchievementRank.Bronze);
					else if (numTopScores == 8)
						Achievements.Instance.AddAchievement(AchievementType.SpeedDemon, AchievementRank.Silver);
					else if (numTopScores == 16)
						Achievements.Instance.AddAchievement(AchievementType.SpeedDemon, AchievementRank.Gold);
					else if (numTopScores == 32)
						Achievements.Instance.AddAchievement(AchievementType.SpeedDemon, AchievementRank.JewelEncrusted);
					// The stat is refreshed with the current count on every trophy-0 result, not
					// only when a rank is reached.
					prog.SetAchievementStat(AchievementType.SpeedDemon, numTopScores);
				}
			}

			return result;
		}
		
        /// <summary>
        /// Each entry is the formatted value of one record, in the order the tracker returns them
        /// for that level. A null list from the tracker gives an empty result.
        /// </summary>
        public List<string> GetScoreList(GameMode mode, string level)
        {
		    List<string> scoreList = new List<string>();
			switch (mode) 
			{
			case GameMode.Normal:
				// Passing the flag and then clearing it means only the first read of this mode
				// asks the tracker to load from storage, until ResetReadValues sets the flags
				// again.
				List<FloatScoreRecord> normal = m_normalScoreTracker.GetScores(loadNormal, level);
				loadNormal = false;
				if (normal != null)
				  foreach (FloatScoreRecord item in normal)
						scoreList.Add(Game.FormatTimeString(item.Score * 100));
				break;
			case GameMode.Survival:
				List<IntScoreRecord> survival = m_survivalScoreTracker.GetScores(loadSurvival, level);
				loadSurvival = false;
				if (survival != null)
				  foreach (IntScoreRecord item in survival)
						scoreList.Add(item.Score.ToString());
				break;
			case GameMode.Hippy:
				List<IntScoreRecord> hippy = m_hippyScoreTracker.GetScores(loadHippy, level);
				loadHippy = false;
				if (hippy != null)
				  foreach (IntScoreRecord item in hippy)
						scoreList.Add(item.Score.ToString());
				break;
			case GameMode.Deathwish:
				// Deathwish always asks for a fresh load, as Cooperative does below.
				List<FloatScoreRecord> deathwish = m_deathwishScoreTracker.GetScores(true, level);
				if (deathwish != null)
				  foreach (FloatScoreRecord item in deathwish)
						scoreList.Add(Game.FormatTimeString(item.Score * 100));
				break;
			case GameMode.CandyStore:
				List<IntScoreRecord> candyStore = m_candyStoreScoreTracker.GetScores(loadCandyStore, level);
				loadCandyStore = false;
				if (candyStore != null)
				  foreach (IntScoreRecord item in candyStore)
						scoreList.Add(item.Score.ToString());
				break;
			case GameMode.Cooperative:
                List<FloatScoreRecord> cooperative = m_cooperativeScoreTracker.GetScores(true, level);
				if (cooperative != null)
				  foreach (FloatScoreRecord item in cooperative)
						scoreList.Add(Game.FormatTimeString(item.Score * 100));
				break;
			}
            return scoreList;
		}

        /// <summary>
        /// Walks the same tracker lists as GetScoreList but returns each record's Trophy, which is
        /// -1 for records that never inherited one. The two results line up index for index when
        /// the tracker returns the same list.
        /// </summary>
        public List<int> GetTrophyList(GameMode mode, string level)
        {
			List<int> scoreList = new List<int>();
			switch (mode) 
			{
			case GameMode.Normal:
				List<FloatScoreRecord> normal = m_normalScoreTracker.GetScores(loadNormal, level);
				loadNormal = false;
				if (normal != null)
				  foreach (FloatScoreRecord item in normal)
						scoreList.Add(item.Trophy);
				break;
			case GameMode.Survival:
				List<IntScoreRecord> survival = m_survivalScoreTracker.GetScores(loadSurvival, level);
				loadSurvival = false;
				if (survival != null)
				  foreach (IntScoreRecord item in survival)
						scoreList.Add(item.Trophy);
				break;
			case GameMode.Hippy:
				List<IntScoreRecord> hippy = m_hippyScoreTracker.GetScores(loadHippy, level);
				loadHippy = false;
				if (hippy != null)
				  foreach (IntScoreRecord item in hippy)
						scoreList.Add(item.Trophy);
				break;
			case GameMode.Deathwish:
				List<FloatScoreRecord> deathwish = m_deathwishScoreTracker.GetScores(true, level);
				if (deathwish != null)
				  foreach (FloatScoreRecord item in deathwish)
						scoreList.Add(item.Trophy);
				break;
			case GameMode.CandyStore:
				List<IntScoreRecord> candyStore = m_candyStoreScoreTracker.GetScores(loadCandyStore, level);
				loadCandyStore = false;
				if (candyStore != null)
				  foreach (IntScoreRecord item in candyStore)
						scoreList.Add(item.Trophy);
				break;
			case GameMode.Cooperative:
                List<FloatScoreRecord> cooperative = m_cooperativeScoreTracker.GetScores(true, level);
				if (cooperative != null)
				  foreach (FloatScoreRecord item in cooperative)
						scoreList.Add(item.Trophy);
				break;
			}
            return scoreList;
		}

        /// <summary>
        /// Same traversal again, returning each record's player name for the level.
        /// </summary>
        public List<string> GetNameList(GameMode mode, string level)
        {
		    List<string> scoreList = new List<string>();
			switch (mode) 
			{
			case GameMode.Normal:
				List<FloatScoreRecord> normal = m_normalScoreTracker.GetScores(loadNormal, level);
				loadNormal = false;
				if (normal != null)
				  foreach (FloatScoreRecord item in normal)
						scoreList.Add(item.Name);
				break;
			case GameMode.Survival:
				List<IntScoreRecord> survival = m_survivalScoreTracker.GetScores(loadSurvival, level);
				loadSurvival = false;
				if (survival != null)
				  foreach (IntScoreRecord item in survival)
						scoreList.Add(item.Name);
				break;
			case GameMode.Hippy:
				List<IntScoreRecord> hippy = m_hippyScoreTracker.GetScores(loadHippy, level);
				loadHippy = false;
				if (hippy != null)
				  foreach (IntScoreRecord item in hippy)
						scoreList.Add(item.Name);
				break;
			case GameMode.Deathwish:
				List<FloatScoreRecord> deathwish = m_deathwishScoreTracker.GetScores(true, level);
				if (deathwish != null)
				  foreach (FloatScoreRecord item in deathwish)
						scoreList.Add(item.Name);
				break;
			case GameMode.CandyStore:
				List<IntScoreRecord> candyStore = m_candyStoreScoreTracker.GetScores(loadCandyStore, level);
				loadCandyStore = false;
				if (candyStore != null)
				  foreach (IntScoreRecord item in candyStore)
						scoreList.Add(item.Name);
				break;
			case GameMode.Cooperative:
                List<FloatScoreRecord> cooperative = m_cooperativeScoreTracker.GetScores(true, level);
				if (cooperative != null)
				  foreach (FloatScoreRecord item in cooperative)
						scoreList.Add(item.Name);
				break;
			}
            return scoreList;
		}

		/// <summary>
		/// Returns one more than the largest uid stored for the current mode and level, so stored
		/// uids 0, 3 and 5 give 6. An empty or null list leaves uid at -1 and so returns 0.
		/// </summary>
		public int GetNewUid()
		{
			string level = Game.Instance.GetLevelName();
			List<String> scoreList = new List<String>();

			int uid = -1;
			switch (Game.Instance.GetMode()) 
			{
			case GameMode.Normal:
				// Always requests a load here, then clears the mode's flag because the tracker has
				// now been read.
				List<FloatScoreRecord> normal = m_normalScoreTracker.GetScores(true, level);
				loadNormal = false;
				if (normal != null)
				  foreach (FloatScoreRecord item in normal)
				  {
					if (item.Uid > uid)
						uid = item.Uid;
				  }
				break;
			case GameMode.Survival:
				List<IntScoreRecord> survival = m_survivalScoreTracker.GetScores(true, level);
				loadSurvival = false;
				if (survival != null)
				  foreach (IntScoreRecord item in survival)
				  {
					if (item.Uid > uid)
						uid = item.Uid;
				  }
				break;
			case GameMode.Hippy:
				List<IntScoreRecord> hippy = m_hippyScoreTracker.GetScores(true, level);
				loadHippy = false;
				if (hippy != null)
				  foreach (IntScoreRecord item in hippy)
				  {
					if (item.Uid > uid)
						uid = item.Uid;
				  }
				break;
			case GameMode.Deathwish:
				List<FloatScoreRecord> deathwish = m_deathwishScoreTracker.GetScores(true, level);
				if (deathwish != null)
				  foreach (FloatScoreRecord item in deathwish)
				  {
					if (item.Uid > uid)
						uid = item.Uid;
				  }
				break;
			case GameMode.CandyStore:
				List<IntScoreRecord> candyStore = m_candyStoreScoreTracker.GetScores(true, level);
				loadCandyStore = false;
				if (candyStore != null)
				  foreach (IntScoreRecord item in candyStore)
				  {
					if (item.Uid > uid)
						uid = item.Uid;
				  }
				break;
			case GameMode.Cooperative:
                List<FloatScoreRecord> cooperative = m_cooperativeScoreTracker.GetScores(true, level);
				if (cooperative != null)
				  foreach (FloatScoreRecord item in cooperative)
				  {
					if (item.Uid > uid)
						uid = item.Uid;
				  }
				break;
			default:
				Trace.Assert(false);
				break;
			}

			return uid + 1;
		}

		/// <summary>
		/// Makes the next read of Normal, Survival, Hippy and CandyStore request a load from
		/// storage again.
		/// </summary>
		public void ResetReadValues()
		{
			loadNormal = true;
			loadSurvival = true;
			loadHippy = true;
			loadCandyStore = true;
		}

		/// <summary>
		/// SaveHighScore never calls this itself, so it must be called separately to write the
		/// trackers back.
		/// </summary>
		public void SaveData()
		{
			m_normalScoreTracker.SaveData();
			m_survivalScoreTracker.SaveData();
			m_hippyScoreTracker.SaveData();
			m_deathwishScoreTracker.SaveData();
			m_candyStoreScoreTracker.SaveData();
			m_cooperativeScoreTracker.SaveData();
		}
    }
}
