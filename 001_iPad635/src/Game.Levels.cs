/*
 * Runs the level flow and match rules for the partial Game class. LoadLevel picks the next game
 * state, records progress and calls StartLevel, while ReturnFromLevel chooses which map to load
 * next. LevelComplete and RegisterLevelComplete update progress and achievements, then queue
 * pop-ups that UpdatePopUp shows one at a time from the shared pendingAnouncement list. Other
 * methods answer per-frame questions such as winners, closest player and alive count, or back
 * debug menu handlers that edit progress and trophies directly. The order matters:
 * currentLevelUnlockNum and lastOverworldLevel must be set before LoadLevel and ReturnFromLevel
 * read them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Diagnostics;

namespace Echoes
{
    public partial class Game : Ixrero.IxreroGame
    {
        #region Major Functions
        public int GetNumPlayersToPlay()
        {
            return numPlayers;
        }

        // number of alive players (exluding outro and inactive players)
        public int GetNumAlivePlayers()
        {
            // This local shadows the numPlayers field, so the field is neither read nor changed
            // here.
            int numPlayers = 0;
            // Only the multi-player modes count every player slot; any other mode looks at player
            // 0 alone and returns 0 or 1.
            if ((mode == GameMode.Multiplayer) || (mode == GameMode.Cooperative))
            {
                for (int p = 0; p < GetNumPlayers(); p++)
                {
                    if (!player[p].IsOutOfGame())
                    {
                        numPlayers++;
                    }
                }
            }
            else
            {
                if (!player[0].IsOutOfGame())
                {
                    numPlayers = 1;
                }
            }
            return numPlayers;
        }
        public int GetNumZones()
        {
            return zoneList.Count;
        }
        /// <summary>
        /// Every player except index except has their hat size changed by change. Passing an index
        /// outside the player range, such as -1, affects all players. In TUG_O_WAR each affected
        /// player also loses one point.
        /// </summary>
        public void ChangeHatSize(int change, int except)
        {
            for (int p = 0; p < GetNumPlayers(); p++)
            {
                if (p != except)
                {
                    player[p].ChangeHatSize(change);
                    if (multiplayerType == MultiplayerType.TUG_O_WAR)
                    {
                        player[p].AddScore(-1);
                    }
                }
            }
        }
        public int GetNumWinners()
        {
            int retVal = 0;
            // Returns how many players have met the current match's end condition. A result of 0
            // means the match is still running.
            switch (multiplayerType)
            {
                case MultiplayerType.BOUNTY:
                    {
                        // Bounty only ends when its timer runs out, and only players 0 and 1 are
                        // compared. Equal scores count as two winners and unequal scores as one.
                        if (bountyTimer <= 0)
                        {
                            if (player[0].GetScore() == player[1].GetScore()) retVal = 2;
                            else retVal = 1;
                        }
                        break;
                    }
                case MultiplayerType.TUG_O_WAR:
                    {
                        // The trophy ratio has to be within 0.0001 of either end of the 0 to 1
                        // range, so 0.99995 counts as a finished match and 0.9998 does not.
                        if (currentTrophyRatio <= 0.0001f || currentTrophyRatio >= 0.9999f)
                        {
                            retVal = 1;
                        }
                        break;
                    }
                case MultiplayerType.GAUNTLET:
                case MultiplayerType.HALF_LIFE:
                default:
                    {
                        // Gauntlet, half-life and every other type count each player at or above
                        // GAUNTLET_SCORE_TO_WIN, so two players can both be counted.
                        for (int p = 0; p < GetNumPlayers(); p++)
                        {
                            if (player[p].GetScore() >= GAUNTLET_SCORE_TO_WIN)
                            {
                                retVal++;
                            }
                        }
                        break;
                    }
            }
            return retVal;
        }
        public int GetWinner()
        {
            // -1 means no single winner. In bounty mode that covers a tie between players 0 and 1.
            int retVal = -1;
            switch (multiplayerType)
            {
                case MultiplayerType.BOUNTY:
                    {
                        if (player[0].GetScore() > player[1].GetScore()) retVal = 0;
                        else if (player[0].GetScore() < player[1].GetScore()) retVal = 1;
                        break;
                    }
                case MultiplayerType.TUG_O_WAR:
                    {
                        int p;
                        // Each player at or above the threshold overwrites retVal, so if several
                        // qualify, the one with the highest index is returned.
                        for (p = 0; p < GetNumPlayers(); p++)
                        {
                            if (player[p].GetScore() >= TUG_O_WAR_SCORE_TO_WIN)
                            {
                                retVal = p;
                            }
                        }
                        break;
                    }
                case MultiplayerType.GAUNTLET:
                case MultiplayerType.HALF_LIFE:
                default:
                    {
                        // As in the tug-of-war loop, the last qualifying index wins when more than
                        // one player has reached the score.
                        for (int p = 0; p < GetNumPlayers(); p++)
                        {
                            if (player[p].GetScore() >= GAUNTLET_SCORE_TO_WIN)
                            {
                                retVal = p;
                            }
                        }
                        break;
                    }
            }
            return retVal;
        }
        private void EnterCountDown()
        {
            // StartLevel runs before the state is chosen, so the level is reset whether or not a
            // countdown follows.
            StartLevel();

            // The CrashCourse level skips the countdown and goes straight into play. Every other
            // level starts a timer just under four seconds.
            if (currentLevelName.CompareTo("CrashCourse") != 0)
            {
                gameState = GameState.CountDown;
                CountDownTimer = 3.99f;
            }
            else
            {
                gameState = GameState.Playing;
            }
        }
        public float GetLevelTime()
        {
            return (float)levelTime.TotalSeconds;
        }
        public string GetLevelName()
        {
            return currentLevelName;
        }
        public int GetLevelScore()
        {
            return player[0].GetScore();
        }
        public void LevelComplete()
        {
            // Stop music pitching again
            if (currentSong != null)
            {
                currentSong.SetVariable("MusicPitch", 0);
            }

            // Replays only change state. Progress, achievements, high scores and the veteran
            // counter are updated only for a live finish.
            if (GetState() != GameState.Replay && !isInReplay)
            {
                // Achievements
                if (mode == GameMode.Normal)
                {
                    ProgressRecord progress = Progress.Instance.GetProgress();
                    // Overall progress is raised only when this level is past it. With
                    // currentLevelUnlockNum 5 and overall progress 6 or more, nothing is reported
                    // or saved here.
                    if (progress.GetOverallProgress() < currentLevelUnlockNum + 1)
                    {
                        // Only report the level unlock if we have progressed past our champion level
                        ReportLevelUnlock(currentLevelUnlockNum + 1);
                        progress.SetModeProgress(GameMode.Normal, currentLevelUnlockNum + 1);
                        Progress.Instance.SubmitProgress(progress);
                    }

                    // Champion
                    if (currentLevelUnlockNum == 7)
                    {
                        Achievements.Instance.AddAchievement(AchievementType.Champion, AchievementRank.Bronze);
                    }
                    else if (currentLevelUnlockNum == 15)
                    {
                        Achievements.Instance.AddAchievement(AchievementType.Champion, AchievementRank.Silver);
                    }
                    else if (currentLevelUnlockNum == 23)
                    {
                        Achievements.Instance.AddAchievement(AchievementType.Champion, AchievementRank.Gold);
                    }
                    else if (currentLevelUnlockNum == 31)
                    {
                        Achievements.Instance.AddAchievement(AchievementType.Champion, AchievementRank.JewelEncrusted);
                    }

                    // CoolCat
                    if (player[0].GetLives() >= 9)
                    {
                        Achievements.Instance.AddAchievement(AchievementType.CoolCat, AchievementRank.JewelEncrusted);
                    }
                    else if (player[0].GetLives() >= 7)
                    {
                        Achievements.Instance.AddAchievement(AchievementType.CoolCat, AchievementRank.Gold);
                    }
                    else if (player[0].GetLives() >= 5)
                    {
                        Achievements.Instance.AddAchievement(AchievementType.CoolCat, AchievementRank.Silver);
                    }
                    else if (player[0].GetLives() >= 3)
                    {
                        Achievements.Instance.AddAchievement(AchievementType.CoolCat, AchievementRank.Bronze);
                    }

                    // The raw life count is stored for CoolCat whatever rank was reached, and the
                    // record is submitted a second time to save it.
                    progress.SetAchievementStat(AchievementType.CoolCat, player[0].GetLives());
                    Progress.Instance.SubmitProgress(progress);
                }

                // Now save the high score if we got one
                ProgressRecord progress2 = Progress.Instance.GetProgress();
                // ShadowStalker mode never saves a high score. In other modes a non-negative
                // result is the table position, which sends the game to name entry instead of the
                // plain level-complete screen.
                highScorePos = mode != GameMode.ShadowStalker ? HighScores.Instance.SaveHighScore("", false) : -1;
                if (highScorePos >= 0)
                {
                    controller[primaryPlayer].SetPlayerName(progress2.PlayerName);
                    gameState = GameState.NameInputInit;
                }
                else
                {
                    gameState = GameState.LevelComplete;
                }

                RegisterLevelComplete();
            }
            else
            {
                gameState = GameState.LevelComplete;
            }
            // Runs on every path, replay included, after the state has been set.
            player[0].OnLevelComplete();
        }

        /// <summary>
        /// Returns the distance between the specified position and the closest active player
        /// to that position.
        /// </summary>
        /// <param name="pos">The position to measure from.</param>
        /// <returns>The distance to the closest active player.</returns>
        public float DistanceToClosestPlayer(Vector2 pos)
        {
            // -1 marks "no player seen yet". The first active player always replaces it, and after
            // that only a strictly smaller distance does.
            float rVal = -1.0f;
            for (int p = 0; p < GetNumPlayers(); p++)
            {
                if (!player[p].IsOutOfGame())
                {
                    float dist = (pos - player[p].pos).Length();
                    if (rVal < 0.0f || dist < rVal)
                    {
                        rVal = dist;
                    }
                }
            }
            // If every player is out of the game, rVal is still -1 here, so the assertion fails
            // and -1 is returned.
            Trace.Assert(rVal >= 0);
            return rVal;
        }

        /// <summary>
        /// Gets the player closest to the position specified
        /// </summary>
        /// <param name="pos">The position to check from</param>
        /// <returns>The closest player</returns>
        public int GetClosestPlayer(Vector2 pos)
        {
            // Uses the same -1 sentinel scan as DistanceToClosestPlayer, but returns the index. On
            // equal distances the lower index is kept because the test is strict.
            float distance = -1.0f;
            int rVal = -1;
            for (int p = 0; p < GetNumPlayers(); p++)
            {
                if (!player[p].IsOutOfGame())
                {
                    float d = (pos - player[p].pos).Length();
                    if (distance < 0.0f || d < distance)
                    {
                        distance = d;
                        rVal = p;
                    }
                }
            }
            // An index of -1 reaches callers only when no player is in the game, and the assertion
            // reports it.
            Trace.Assert(rVal >= 0);
            return rVal;
        }
        public void RandomizeCrystalOrder()
        {
            // Crystals with a positive score-to-spawn are shuffled by inserting each one at a
            // random position from 0 to the current count inclusive.
            List<Crystal> rando = new List<Crystal>();
            for (int c = 0; c < crystalList.Count; c++)
            {
                if (crystalList[c].GetScoreToSpawn() > 0)
                {
                    if (rando.Count == 0)
                    {
                        rando.Add(crystalList[c]);
                    }
                    else
                    {
                        rando.Insert(Crystal.random.Next(rando.Count + 1), crystalList[c]);
                    }
                }
            }
            for (int c = 0; c < crystalList.Count; c++)
            {
                // Zero-score crystals are then inserted one by one at the front, so they come
                // before the shuffled ones in reverse of their original order. For example,
                // zero-score A then B followed by shuffled C and D gives B, A, then C and D in
                // some order.
                if (crystalList[c].GetScoreToSpawn() == 0)
                {
                    rando.Insert(0, crystalList[c]);
                }
            }
            crystalList = rando;
            // Each crystal's score-to-spawn is replaced by its new index, so the values become 0,
            // 1, 2 and so on. A zero-score crystal that lands at index 1 now spawns at score 1.
            for (int c = 0; c < crystalList.Count; c++)
            {
                crystalList[c].SetScoreToSpawn(c);
            }
        }

        public void TriggerAchievementPopUp(AchievementType type, AchievementRank rank)
        {
            // Set a new pending achievement
            Announcement announce = new Announcement();
            announce.type = type;
            announce.rank = rank;
            // Achievement announcements go to the front of the queue, so the next one shown skips
            // ahead of any waiting unlock announcements.
            pendingAnouncement.Insert(0, announce);
        }

        public void TriggerLevelUnlockPopUp(GameMode mode, int level)
        {
            Announcement announce = new Announcement();
            // Type NA marks the announcement as a level unlock rather than an achievement. Unlocks
            // are appended, so they show in the order they were reported.
            announce.type = AchievementType.NA;
            announce.mode = mode;
            announce.level = level;
            pendingAnouncement.Add(announce);
        }

        public void TriggerMultiplayerUnlockPopUp(MultiplayerType multi)
        {
            Announcement announce = new Announcement();
            announce.type = AchievementType.NA;
            // Multiplayer unlocks reuse the unlock form, with the Overworld mode and level 0
            // alongside the multiplayer type.
            announce.mode = GameMode.Overworld;
            announce.level = 0;
            announce.multi = multi;
            pendingAnouncement.Add(announce);
        }

        /// <summary>
        /// Call from the level complete callback to report the fact that a
        /// level has been unlocked to the world
        /// </summary>
        /// <param name="currentLevel">the level number just reached</param>
        public void ReportLevelUnlock(int currentLevel)
        {
            // Reaching level n queues one side-mode unlock followed by Normal level n+1, so the
            // side mode pops up first. Level 0 unlocks only Normal 1, level 32 unlocks only Hippy
            // 8, and any other value queues nothing.
            switch (currentLevel)
            {
                case 0:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Normal, 1);
                        break;
                    }
                case 1:
                    {
                        TriggerLevelUnlockPopUp(GameMode.CandyStore, 1);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 2);
                        break;
                    }
                case 2:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Survival, 1);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 3);
                        break;
                    }
                case 3:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Hippy, 1);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 4);
                        break;
                    }
                case 4:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Multiplayer, 1);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 5);
                        break;
                    }
                case 5:
                    {
                        TriggerLevelUnlockPopUp(GameMode.CandyStore, 2);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 6);
                        break;
                    }
                case 6:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Hippy, 2);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 7);
                        break;
                    }
                case 7:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Survival, 2);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 8);
                        break;
                    }
                case 8:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Multiplayer, 2);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 9);
                        break;
                    }
                case 9:
                    {
                        TriggerLevelUnlockPopUp(GameMode.CandyStore, 3);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 10);
                        break;
                    }
                case 10:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Hippy, 3);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 11);
                        break;
                    }
                case 11:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Multiplayer, 3);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 12);
                        break;
                    }
                case 12:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Survival, 3);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 13);
                        break;
                    }
                case 13:
                    {
                        TriggerLevelUnlockPopUp(GameMode.CandyStore, 4);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 14);
                        break;
                    }
                case 14:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Survival, 4);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 15);
                        break;
                    }
                case 15:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Multiplayer, 4);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 16);
                        break;
                    }
                case 16:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Hippy, 4);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 17);
                        break;
                    }
                case 17:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Multiplayer, 5);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 18);
                        break;
                    }
                case 18:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Hippy, 5);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 19);
                        break;
                    }
                case 19:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Survival, 5);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 20);
                        break;
                    }
                case 20:
                    {
                        TriggerLevelUnlockPopUp(GameMode.CandyStore, 5);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 21);
                        break;
                    }
                case 21:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Multiplayer, 6);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 22);
                        break;
                    }
                case 22:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Hippy, 6);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 23);
                        break;
                    }
                case 23:
                    {
                        TriggerLevelUnlockPopUp(GameMode.CandyStore, 6);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 24);
                        break;
                    }
                case 24:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Survival, 6);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 25);
                        break;
                    }
                case 25:
                    {
                        TriggerLevelUnlockPopUp(GameMode.CandyStore, 7);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 26);
                        break;
                    }
                case 26:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Survival, 7);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 27);
                        break;
                    }
                case 27:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Multiplayer, 7);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 28);
                        break;
                    }
                case 28:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Hippy, 7);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 29);
                        break;
                    }
                case 29:
                    {
                        TriggerLevelUnlockPopUp(GameMode.CandyStore, 8);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 30);
                        break;
                    }
                case 30:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Multiplayer, 8);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 31);
                        break;
                    }
                case 31:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Survival, 8);
                        TriggerLevelUnlockPopUp(GameMode.Normal, 32);
                        break;
                    }
                case 32:
                    {
                        TriggerLevelUnlockPopUp(GameMode.Hippy, 8);
                        break;
                    }
            }
        }

        public void UpdatePopUp(GameTime gameTime)
        {
            // While a pop-up is showing, its timer just counts down. A new announcement is taken
            // only on a frame where the timer is already zero or below, so pop-ups appear one
            // after another with at least PopUpMessageTime seconds each.
            if (PopUpTimer > 0)
            {
                PopUpTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                if (pendingAnouncement.Count > 0)
                {
                    PopUpTimer = PopUpMessageTime;
                    // Every field of the front announcement is copied into the display fields
                    // before it is removed, so the draw code reads these fields rather than the
                    // queue.
                    popUpType = pendingAnouncement[0].type;
                    popUpRank = pendingAnouncement[0].rank;
                    popUpUnlockMode = pendingAnouncement[0].mode;
                    popUpUnlockLevel = pendingAnouncement[0].level;
                    popUpUnlockMultiType = pendingAnouncement[0].multi;
                    pendingAnouncement.RemoveAt(0);
                }
            }
        }

        public int GetNumActiveEchoes()
        {
            int count = 0;
            foreach (Echo echo in echoList)
            {
                if (echo.IsActive()) count++;
            }
            return count;
        }
        public int GetNumCrystalsForCoop()
        {
            // With coopRound 0 and two players this gives 3. Each extra round or player adds one
            // crystal.
            return this.coopRound + this.numPlayers + 1;
        }
        //Load level
        public void LoadLevel(string name, GameMode inMode)
        {
            // Loading the ModeMap level clears attemptP2SignIn.
            if (name.CompareTo("ModeMap") == 0)
            {
                attemptP2SignIn = false;
            }

            // Special map load
            if (name.CompareTo("AreaMap") == 0 &&
                currentLevelName.CompareTo("CrashCourse") == 0)
            {
                player[0].pos = new Vector2(128, 282);
            }

            ProgressRecord progress = Progress.Instance.GetProgress();
            // Until the tutorial stage reaches 4, any request for AreaMap loads CrashCourse
            // instead. Every step below, including the progress index, uses that replaced name.
            if (name.CompareTo("AreaMap") == 0 && progress.TutorialStage < 4)
            {
                name = "CrashCourse";
            }

            // The index depends on currentLevelUnlockNum, so SetLevelUnlockNum has to be called
            // before LoadLevel for the right level to be marked as played. A negative index means
            // the level is not tracked.
            int levelIndex = Progress.GetProgressIndex(inMode, currentLevelUnlockNum, name);
            if (levelIndex >= 0)
            {
                progress.SetLevelPlayed(levelIndex);
                Progress.Instance.SubmitProgress(progress);
            }

            // This runs before currentLevelName is overwritten, so it saves the map being left and
            // the player's position there for ReturnFromLevel.
            if (OnMapScreen())
            {
                lastOverworldLevel = currentLevelName;
                lastOverworldPos = player[0].pos;
            }
            mode = inMode;

            level.LoadFromFile("Content/Levels/" + name + ".xml");

            currentLevelName = name;

            inClockworkMap = (currentLevelName.CompareTo("ClockworkMap") == 0);

            // Stays false until some map level has been recorded as the last overworld level.
            ScreenTransition = (lastOverworldLevel != null);
            replaySaveAllowed = false;
            replayFastestAllowed = false;
            // Clearing every player's snapshots stops replay data from the previous level carrying
            // over.
            foreach (Player p in player)
            {
                p.ClearSnapshots();
            }

            profileNameBox.text = null;
            levelNameBox.text = null;

            switch (inMode)
            {
                case GameMode.CandyStore:
                case GameMode.Hippy:
                case GameMode.Survival:
                case GameMode.Multiplayer:
                    // These modes show the level name without its first character, so the name
                    // must have at least one character or Substring throws.
                    levelNameBox.text = name.Substring(1);
                    break;
                case GameMode.Normal:
                    levelNameBox.text = name;
                    // Only Normal mode allows replay saving. Fastest-replay use depends on whether
                    // replayMan loads a replay for this level.
                    replaySaveAllowed = true;
                    replayFastestAllowed = replayMan.LoadReplay();
                    break;
                default:
                    // currentLevelName was set to name above, so this checks the level being
                    // loaded. Only ModeMap shows the cropped player-0 profile name.
                    if (currentLevelName != null &&
                        currentLevelName.CompareTo("ModeMap") == 0)
                    {
                        profileNameBox.text = CropPlayerName(GetPlayerName(0), 250);
                        AdjustProfileBox();
                    }
                    else
                    {
                        profileNameBox.text = null;
                    }
                    break;
            }

            m_credits = null;

            if (mode == GameMode.Credits)
            {
                m_credits = new CreditsScreen();
                gameState = GameState.Credits;
            }
            else if (mode == GameMode.Overworld)
            {
                // A first visit to CrashCourse before tutorial stage 4 resets the stage to 1 and
                // opens the instructions. Other overworld loads start play straight away.
                ProgressRecord p = Progress.Instance.GetProgress();
                if (name.CompareTo("CrashCourse") == 0 && p.TutorialStage < 4)
                {
                    p.TutorialStage = 1;
                    Progress.Instance.SubmitProgress(p);
                    gameState = GameState.Instructions;
                }
                else
                {
                    gameState = GameState.Playing;
                }
            }
            else if (mode == GameMode.Options)
            {
                gameState = GameState.Playing;
            }
            else
            {
                // Every load in the remaining modes increments the counter. In trial mode, every
                // second such load shows the marketing screen for one second instead of the
                // instructions.
                marketingCounter++;
                if (marketingCounter > 0 && (marketingCounter % 2 == 0) && Guide.IsTrialMode)
                {
                    marketingTimer = 1.0f;
                    gameState = GameState.Marketing;

                    // Pick image
                    if (imageCatgory < 0)
                    {
                        imageCatgory = random.Next(2);
                    }
                    else if (imageCatgory == 0)
                    {
                        imageCatgory = 1;
                    }
                    else
                    {
                        imageCatgory = 0;
                    }

                    if (imageCatgory == 0)
                    {
                        // RASKULLS
                        if (raskullsImage < 0)
                        {
                            raskullsImage = random.Next(2);
                        }
                        else if (raskullsImage == 0)
                        {
                            raskullsImage = 1;
                        }
                        else
                        {
                            raskullsImage = 0;
                        }
                    }
                    else
                    {
                        // FRIDAYS
                        if (fridaysImage < 0)
                        {
                            fridaysImage = random.Next(3);
                        }
                        else if (fridaysImage == 0)
                        {
                            fridaysImage = 1;
                        }
                        else if (fridaysImage == 1)
                        {
                            fridaysImage = 2;
                        }
                        else
                        {
                            fridaysImage = 0;
                        }
                    }
                }
                else
                {
                    gameState = GameState.Instructions;
                }
            }
            // StartLevel runs for every mode after the state has been chosen.
            StartLevel();
        }
        public void SetAchievementInfoDisplay(AchievementType type, AchievementRank rank)
        {
            // Reset timer so we don't think pop up is done
            PopUpTimer = 0.0f;
            popUpType = type;
            popUpRank = rank;
            gameState = GameState.AchievementInfo;
        }
        private void ReturnFromLevel()
        {
            // The mode-selection map has no level to return to, so the call does nothing and
            // leaves CountDownTimer unchanged.
            if (mode == GameMode.Overworld && currentLevelName == "ModeMap")
            {
                return;
            }

            CountDownTimer = 0;

            // return
            if (!OnMapScreen())
            {
                LoadLevel(lastOverworldLevel, GameMode.Overworld);
            }
            else
            {
                if ((GetLevelName().CompareTo("Area1Map") == 0)
                    || (GetLevelName().CompareTo("Area2Map") == 0)
                    || (GetLevelName().CompareTo("Area3Map") == 0)
                    || (GetLevelName().CompareTo("Area4Map") == 0)
                    )
                {
                    LoadLevel("AreaMap", GameMode.Overworld);
                }
                else if (GetLevelName().CompareTo("MultiplayerMap") == 0)
                {
                    LoadLevel("NumPlayersMap", GameMode.Overworld);
                }
                else
                {
                    LoadLevel("ModeMap", GameMode.Overworld);
                }
            }
        }
        public void SetNumPlayers(int n)
        {
            if (n != numPlayers)
            {
                // kill any players which are now sitting out
                for (int p = n; p < numPlayers; p++)
                {
                    player[p].MenuKill();
                }
                numPlayers = n;
            }
        }
        public void ShowLevelInfo(string levelName, GameMode levelMode, int unlockAt)
        {
            gameState = GameState.LevelInfo;
            highScorePos = -1;
            pendingLevel = levelName;
            pendingMode = levelMode;
            // Overworld, Credits and Options entries have no unlock level, so they store -1.
            if ((levelMode != GameMode.Overworld) && (levelMode != GameMode.Credits) && (levelMode != GameMode.Options))
            {
                levelUnlock = unlockAt;
            }
            else
            {
                levelUnlock = -1;
            }
            // The level, mode and unlock values are stored first so that UpdateScreenText reads
            // the new ones.
            UpdateScreenText();
        }
        /// <summary>
        /// Unlike ShowLevelInfo, this keeps unlockAt for every mode and leaves highScorePos
        /// unchanged.
        /// </summary>
        public void ShowLockedInfo(string levelName, GameMode levelMode, int unlockAt)
        {
            gameState = GameState.LockedInfo;
            pendingLevel = levelName;
            pendingMode = levelMode;
            levelUnlock = unlockAt;
            UpdateScreenText();
        }
        public GameState GetState()
        {
            return gameState;
        }
        public GameMode GetPendingMode()
        {
            return pendingMode;
        }
        public string GetPendingLevel()
        {
            return pendingLevel;
        }
        public void SetLevelUnlockNum(int num)
        {
            currentLevelUnlockNum = num;
        }
        /// <summary>
        /// A debug handler that marks all Normal levels as unlocked. It sets tutorial stage 5,
        /// which is past the AreaMap redirect threshold of 4, and marks indices 0 through 75 as
        /// seen and played.
        /// </summary>
        public void OnUnlockAllLevels(object sender, EventArgs e)
        {
            ProgressRecord progress = Progress.Instance.GetProgress();
            progress.SetModeProgress(GameMode.Normal, 32);
            progress.TutorialStage = 5;
            for (int i = 0; i < 76; i++)
            {
                progress.SetUnlockSeen(i);
                progress.SetLevelPlayed(i);
            }
            Progress.Instance.SubmitProgress(progress);
        }
        /// <summary>
        /// Sets Normal progress to -1 and tutorial stage 0, so the next AreaMap request goes to
        /// CrashCourse again.
        /// </summary>
        public void OnResetUnlockedLevels(object sender, EventArgs e)
        {
            ProgressRecord progress = Progress.Instance.GetProgress();
            progress.SetModeProgress(GameMode.Normal, -1);
            progress.TutorialStage = 0;
            for (int i = 0; i < 76; i++)
            {
                progress.ResetUnlockSeen(i);
                progress.ResetLevelPlayed(i);
            }
            Progress.Instance.SubmitProgress(progress);
        }
        public void OnCycleTipText(bool forward)
        {
            // Does nothing until all three text boxes exist.
            if (screenBox != null && moreBox != null && bigMoreBox != null)
            {
                screenBox.text = "";
                screenBox.txtColour = txtColour;

                moreBox.text = "";
                bigMoreBox.text = "";

                // Tip 31 uses a smaller text scale than the others.
                if (Game.debugTipIndex != 31)
                {
                    screenBox.scale = 0.9f;
                }
                else
                {
                    screenBox.scale = 0.7f;
                }

                // The tip is shown at the current index, and the index moves afterwards. A forward
                // call shows tip k, then the next call shows tip k+1.
                screenBox.text += Tips[Game.debugTipIndex];
                screenBox.text += "\n\nGet the highest score you can\n";
                screenBox.text += "in 60 seconds.";

                // The index wraps within 0 to 31 in both directions. For example, moving back from
                // 0 gives 31.
                if (forward)
                {
                    Game.debugTipIndex++;
                    if (Game.debugTipIndex >= 32) Game.debugTipIndex = 0;
                }
                else
                {
                    Game.debugTipIndex--;
                    if (Game.debugTipIndex < 0) Game.debugTipIndex = 31;
                }
            }
        }
        /// <summary>
        /// Casts integers 0 to 9 to AchievementType and force-sets each one to rank None. The
        /// bronze, silver, gold and jewel handlers below loop over the same values.
        /// </summary>
        public void OnResetTrophies(object sender, EventArgs e)
        {
            for (int i = 0; i < 10; i++)
            {
                Achievements.Instance.ForceAddAchievement((AchievementType)i, AchievementRank.None);
            }
        }
        public void OnBronzeTrophies(object sender, EventArgs e)
        {
            for (int i = 0; i < 10; i++)
            {
                Achievements.Instance.ForceAddAchievement((AchievementType)i, AchievementRank.Bronze);
            }
        }
        public void OnSilverTrophies(object sender, EventArgs e)
        {
            for (int i = 0; i < 10; i++)
            {
                Achievements.Instance.ForceAddAchievement((AchievementType)i, AchievementRank.Silver);
            }
        }
        public void OnGoldTrophies(object sender, EventArgs e)
        {
            for (int i = 0; i < 10; i++)
            {
                Achievements.Instance.ForceAddAchievement((AchievementType)i, AchievementRank.Gold);
            }
        }
        public void OnJewelTrophies(object sender, EventArgs e)
        {
            for (int i = 0; i < 10; i++)
            {
                Achievements.Instance.ForceAddAchievement((AchievementType)i, AchievementRank.JewelEncrusted);
            }
        }
        /// <summary>
        /// These handlers change only the in-memory multiplayer type. SetMultiplayerMode is the one
        /// that also saves the choice to progress.
        /// </summary>
        public void OnAllGrow(object sender, EventArgs e)
        {
            multiplayerType = MultiplayerType.ALL_GROW;
        }
        public void OnTugOWar(object sender, EventArgs e)
        {
            multiplayerType = MultiplayerType.TUG_O_WAR;
        }
        public void OnGauntlet(object sender, EventArgs e)
        {
            multiplayerType = MultiplayerType.GAUNTLET;
        }
        public void OnGauntletLite(object sender, EventArgs e)
        {
            multiplayerType = MultiplayerType.GAUNTLET_LITE;
        }
        public void OnHalfLife(object sender, EventArgs e)
        {
            multiplayerType = MultiplayerType.HALF_LIFE;
        }
        public MultiplayerType GetMultiplayerMode()
        {
            return multiplayerType;
        }
        public void SetMultiplayerMode(MultiplayerType multiplayerMode)
        {
            multiplayerType = multiplayerMode;
            ProgressRecord progress = Progress.Instance.GetProgress();
            progress.MultiplayerMode = multiplayerMode;
            Progress.Instance.SubmitProgress(progress);
        }
        private void UpdateClockworkMap(GameTime gameTime)
        {
            // Only crystalList[0] is moved, so an empty list is skipped.
            if (crystalList.Count == 0) return;

            Vector2 origin = new Vector2(390, 300);
            float trigger = Instance.controller[primaryPlayer].GetKeyValue(ControllerItem.RightShoulder);
            float trigger2 = Instance.controller[primaryPlayer].GetKeyValue(ControllerItem.LeftShoulder);
            // The right shoulder moves map time forward and the left moves it back, at up to one
            // unit per second. Pressing both fully cancels out.
            float deltaClockworkMapTime = trigger - trigger2;
            clockworkMapTime += deltaClockworkMapTime * (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Map time is clamped to 0 to 8 and then divided by 8 below to give a fraction of the
            // sweep.
            if (clockworkMapTime < 0.0f)
            {
                clockworkMapTime = 0.0f;
            }
            else if (clockworkMapTime > 8.0f)
            {
                clockworkMapTime = 8.0f;
            }
            // The angle goes linearly from 1.288053 at time 0 to 1.288053 - 5.5134954 = -4.2254424
            // at time 8. With sin on X and cos on Y, the crystal travels along an arc of radius
            // 590 around (390, 300).
            float a1 = 1.288053f + -5.5134954f * (clockworkMapTime / 8.0f);
            Vector2 r = new Vector2((float)(Math.Sin(a1) * 590.0f), (float)(Math.Cos(a1) * 590.0f));
            Vector2 crystalPos = origin + r;
            crystalList[0].SetPos(crystalPos);
        }
        private void AdjustNameBox()
        {
            // The background's X position is set from the unscaled text width: the text area's
            // left edge plus the width, minus 280.
            Vector2 textSize = font.MeasureString(levelNameBox.text);
            levelNameBox.bgPosition.X = textArea.Left + (float)textSize.X - 280;
        }
        private void AdjustProfileBox()
        {
            Vector2 textSize = font.MeasureString(profileNameBox.text);
            // Unlike AdjustNameBox, the measured size is multiplied by the box's scale before the
            // same left + width - 280 position is applied.
            textSize *= profileNameBox.scale;
            profileNameBox.bgPosition.X = textArea.Left + (float)textSize.X - 280;
        }
        private void RegisterLevelComplete()
        {
            // Each player's sounds are reset before the veteran count is updated.
            for (int p = 0; p < GetNumPlayers(); p++)
            {
                player[p].ResetSounds();
            }
            // Increment counter for veteran
            ProgressRecord p2 = Progress.Instance.GetProgress();
            // The stored count is incremented once per live level completion. Ranks are granted
            // only when it equals exactly 50, 100, 150 or 200, so later counts add nothing new.
            int levelCounter = p2.GetAchievementStat(AchievementType.Veteran) + 1;
            if (levelCounter == 200)
            {
                Achievements.Instance.AddAchievement(AchievementType.Veteran, AchievementRank.JewelEncrusted);
            }
            else if (levelCounter == 150)
            {
                Achievements.Instance.AddAchievement(AchievementType.Veteran, AchievementRank.Gold);
            }
            else if (levelCounter == 100)
            {
                Achievements.Instance.AddAchievement(AchievementType.Veteran, AchievementRank.Silver);
            }
            else if (levelCounter == 50)
            {
                Achievements.Instance.AddAchievement(AchievementType.Veteran, AchievementRank.Bronze);
            }
            p2.SetAchievementStat(AchievementType.Veteran, levelCounter);
            Progress.Instance.SubmitProgress(p2);
        }
        public void DrawArrow(Vector2 at, float rot)
        {
            // The phase is the fraction of the way through the current ARROW_BOUNCE_INTERVAL, from
            // 0 up to but not including 1. The next line turns it into a triangle wave: 0 gives 1,
            // 0.5 gives 0, and it climbs back toward 1.
            float modulator = ((float)runTime.TotalSeconds % ARROW_BOUNCE_INTERVAL) / ARROW_BOUNCE_INTERVAL; // 1 second period
            modulator = Math.Abs(modulator * 2 - 1);
            Vector2 position = at;
            // The origin is at the arrow's right edge, halfway down. Moving it along X by up to
            // ARROW_BOUNCE_HEIGHT shifts the drawn arrow along its own axis, following the
            // rotation.
            Vector2 origin = new Vector2(arrowTexture.Width, arrowTexture.Height / 2);
            origin.X += ARROW_BOUNCE_HEIGHT * modulator;

            // Each call begins and ends its own batch, so it must not be called while another
            // Begin on spriteBatch is still open.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, SpriteScale);
            spriteBatch.Draw(arrowTexture, position, null, Color.White, rot, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
            spriteBatch.End();
        }
        public void DropCrystal(Vector2 pos)
        {
            // The position is truncated to whole pixels for the new crystal. Each drop also lowers
            // totalCrystalsCollected by one.
            droppedCrystalList.Add(new Crystal((int)pos.X, (int)pos.Y, 0, PowerupType.NoPowerup, true));
            totalCrystalsCollected--;
        }
        #endregion
    }
}
