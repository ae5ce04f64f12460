#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

using Ixrero;
#endregion

namespace Echoes
{
    public partial class Game : IxreroGame
    {
        private void UpdateEntities(GameTime gameTime)
        {
            // some times we'll "freeze" the player (usually for a few seconds)
            TimeSpan transitionTime = new TimeSpan();
            GameTime unfrozenGameTime;

            // we'll "lerp" the time up or down over a few frames, but also elude to that in the audio
            transitionTime = new TimeSpan((long)(gameTime.ElapsedGameTime.Ticks * freezeAmount));
            unfrozenGameTime = new GameTime(gameTime.TotalGameTime, gameTime.ElapsedGameTime);
            GameTime transitionGameTime = new GameTime(gameTime.TotalGameTime, transitionTime);
            gameTime = transitionGameTime;

            foreach (Echo e in echoList)
            {
                e.Update(gameTime);
            }

            gameTime = unfrozenGameTime;

            for (int i = 0; i < GetNumPlayers(); i++)
            {
                if (Game.Instance.UnfrozenPlayer == i)
                {
                    gameTime = unfrozenGameTime;
                }
                else
                {
                    gameTime = transitionGameTime;
                }

                player[i].Update(gameTime, false);
            }
            gameTime = transitionGameTime;

            for (int i = 0; i < crystalList.Count; i++)
            {
                crystalList[i].Update(gameTime);
            }
            
            for (int i = crystalList.Count - 1; i >= 0; i--)
            {
                if (crystalList[i].PendingDelete())
                {
                    crystalList.RemoveAt(i);
                }
            }

            for (int i = 0; i < droppedCrystalList.Count; i++)
            {
                droppedCrystalList[i].Update(gameTime);
            }

            for (int i = droppedCrystalList.Count - 1; i >= 0; i--)
            {
                if (droppedCrystalList[i].PendingDelete())
                {
                    droppedCrystalList.RemoveAt(i);
                }
            }

            gameTime = unfrozenGameTime;

            foreach (Zone e in zoneList)
            {
                e.Update(gameTime);
            }

            foreach (PulseRing e in pulseRingList)
            {
                e.Update(gameTime);
            }

            foreach (Crack e in crackList)
            {
                e.Update(gameTime);
            }
            for (int i = crackList.Count - 1; i >= 0; i--)
            {
                if (crackList[i].ReadyToClear())
                {
                    crackList.RemoveAt(i);
                }
            }

            foreach (Flyer f in flyerList)
            {
                f.Update(gameTime);
            }
            for (int i = flyerList.Count - 1; i >= 0; i--)
            {
                if (flyerList[i].ReadyToClear())
                {
                    flyerList.RemoveAt(i);
                }
            }

            foreach (Riser r in riserList)
            {
                r.Update(gameTime);
            }
            for (int i = riserList.Count - 1; i >= 0; i--)
            {
                if (riserList[i].ReadyToClear())
                {
                    riserList.RemoveAt(i);
                }
            }
        }

        private void UpdateDebugButtons(GameTime gameTime)
        {
            if (mode == GameMode.Overworld && primaryPlayer < 4 && controller[primaryPlayer].IsKeyDown(ControllerItem.LeftShoulder))
            {
                if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok))
                {
                    OnUnlockAllLevels(null, null);
                }
                else if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Cancel))
                {
                    OnResetUnlockedLevels(null, null);
                }
            }
        }

        public string CropPlayerName(string name, int maxWidth)
        {
            float width = font.MeasureString(name).X;
            int charsCut = 0;
            while (width > maxWidth)
            {
                charsCut++;
                width = font.MeasureString(name.Substring(0, name.Length - charsCut)).X;
            }
            if (charsCut == 0)
            {
                return name;
            }
            else
            {
                return name.Substring(0, name.Length - charsCut) + "...";
            }
        }

        public string GetPlayerName(int playerNum)
        {
            if (playerNum == 0 && Gamer.SignedInGamers[(PlayerIndex)primaryPlayer] != null)
            {
                return Gamer.SignedInGamers[(PlayerIndex)primaryPlayer].Gamertag;
            }
            else if (playerNum == 1 && Gamer.SignedInGamers[(PlayerIndex)secondaryPlayer] != null)
            {
                return Gamer.SignedInGamers[(PlayerIndex)secondaryPlayer].Gamertag;
            }
            else
            {
                return "Challenger";
            }
        }

        private void UpdatePlaying(GameTime gameTime)
        {
            if (!Guide.IsVisible)
            {
                // Yes this is contrived, but there's some smart compiler bollocks going on and
                // without this check the "else" below gets called when the guide is opened
                // even though its status isn't updated until we exit this method.
                // I solemnly swear that once the 360 & PC are gone we won't be dealing with
                // code like this. Ever.

                if( primaryPlayer < 4 )
                {
                    if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Pause))
                    {
                        gameState = GameState.Pause;
                        return;
                    }
                    else if ( OnMapScreen() && controller[primaryPlayer].IsKeyPressed( ControllerItem.Cancel ) )
                    {
                        ReturnFromLevel();
                        return;
                    }
                }

                if (player[0].GetState() != PlayerState.Spawning)
                {
                    totalLevelTime += gameTime.ElapsedGameTime;
                }
                echoLevelTime += gameTime.ElapsedGameTime;

                // if no controller input has been made for a while, show movement tip...
                if (mode == GameMode.Overworld && Progress.Instance.GetProgress().TutorialStage == 0)
                {
                    if( primaryPlayer < 4 && controller[primaryPlayer].GetTimeSinceLastMovement() > 10f)
                    {
                        moreBox.text = "Use <MovementString> to move";
                    }
                    else
                    {
                        moreBox.text = null;
                    }
                }


                level.Update(gameTime);

                UpdateEntities(gameTime);

                Particles.Update(gameTime);
                UIParticles.Update(gameTime);

                for (int i = pulseRingList.Count - 1; i >= 0; --i)
                {
                    if (pulseRingList[i].ReadyToClear())
                    {
                        pulseRingList[i].OnClear();
                        pulseRingList.RemoveAt(i);
                    }
                }


                if (FreezeTimer <= 0)
                {
                    if (currentSong != null && currentSong.GetVariable("MusicPitch") != 0)
                    {
                        currentSong.SetVariable("MusicPitch", 0);
                    }

                    freezeAmount = MathHelper.Clamp(freezeAmount + FREEZE_ADJUST, 0f, 1f);

                    levelTime += gameTime.ElapsedGameTime;

                    if (mode == GameMode.Survival)
                    {
                        survivalTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                        if (survivalTimer <= 0)
                        {
                            GameOver();
                        }
                    }
                    else if (mode == GameMode.CandyStore)
                    {
                        candyStoreTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                        if (candyStoreTimer <= 0)
                        {
                            GameOver();
                        }
                    }
                    else if (mode == GameMode.Multiplayer && multiplayerType == MultiplayerType.BOUNTY)
                    {
                        bountyTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                }
                else
                {
                    freezeAmount = MathHelper.Clamp(freezeAmount - FREEZE_ADJUST, 0f, 1f);

                    float pitch = 1f;
                    if (FreezeTimer < 0.5f)
                    {
                        pitch = (FreezeTimer / 0.5f);
                    }
                    else if (FreezeTimer >= 2.5f)
                    {
                        pitch = (3 - FreezeTimer) / 0.5f;
                    }

                    if (currentSong != null)
                    {
                        currentSong.SetVariable("MusicPitch", pitch * 100);
                    }

                    if (freezeAmount <= 0)
                    {
                        FreezeTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                }

                UpdatePopUp(gameTime);

                if (trophyBounceTimer > 0)
                {
                    trophyBounceTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                }

                if (mode == GameMode.Multiplayer)
                {
                    if(GetNumWinners() > 0)
                    {                        
                        string multiplayerModeName = GetMultiplayerModeString(multiplayerType);
                        // Log the winning X times.
                        MultiplayerStatsRecord record = MultiplayerStats.Instance.GetMultiplayerStats(multiplayerModeName, currentLevelName);
                        record.NumGames += 1;

                        int winnerNum = GetWinner();
                        string player0Name = GetPlayerName(0);
                        string player1Name = GetPlayerName(1);
                        bool orderIsFlipped = MultiplayerStats.OrderIsFlipped(player0Name, player1Name);

                        if (winnerNum == 0)
                        {
                            if (orderIsFlipped)
                            {
                                record.RedWins += 1;
                            }
                            else
                            {
                                record.YellowWins += 1;
                            }
                        }
                        else if (winnerNum == 1)
                        {
                            if (orderIsFlipped)
                            {
                                record.YellowWins += 1;
                            }
                            else
                            {
                                record.RedWins += 1;
                            }
                        }                        

                        // Submit the stats!
                        MultiplayerStats.Instance.SubmitMultiplayerStats(record);

                        GameOver();
                        RegisterLevelComplete();
                    }
                }
                else if (mode == GameMode.Cooperative)
                {
                    if (GetNumAlivePlayers() == 0)
                    {
                        GameOver();
                        RegisterLevelComplete();
                    }
                }
                else if (player[0].GetLives() < 0)
                {
                    GameOver();
                }

                if (mode == GameMode.Multiplayer && multiplayerType == MultiplayerType.TUG_O_WAR)
                {
                    UpdateTrophyPos(gameTime);
                }


                //lets cycle the crystals if all are collected.
                if (crystalsCollected >= totalCrystalCount)
                {
                    switch (mode)
                    {
                        case GameMode.CandyStore:
                        case GameMode.Hippy:
                        case GameMode.Survival:
                        case GameMode.Multiplayer:
                            // secret crystals don't cycle
                            crystalsCollected = 0;
                            foreach (Crystal c in crystalList)
                            {
                                if (c.GetPowerupType() != PowerupType.Secret)
                                {
                                    c.Reset();
                                }
                            }
                            return;

                        case GameMode.Overworld:
                        case GameMode.Credits:
                        case GameMode.Options:
                            return;

                        default:
                            if (player[0].GetScore() >= totalCrystalCount)
                            {
                                gameState = GameState.Victory;
                                victoryTimer = VICTORY_TIME;
                            }
                            return;
                    }
                }

                if (mode == GameMode.Cooperative && crystalsCollected >= GetNumCrystalsForCoop())
                {
                    coopRound++;
                    StartLevel();
                    gameState = GameState.Instructions;
                }
            }
        }

        private void UpdateReplaying(GameTime gameTime)
        {
            if ( controller[primaryPlayer].IsKeyPressed( ControllerItem.Cancel ) )
            {
                // If we were viewing a "best time", just return without registering
                // any new levels complete.
                if( replayMan.IsReplayingFastest )
                {
                    gameState = GameState.Instructions;
                    StartLevel();
                    return;
                }
                else
                {
                    LevelComplete();
                    return;
                }                
            }
            else if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Pause))
            {
                gameState = GameState.Pause;
                return;
            }


            if (player[0].GetState() != PlayerState.Spawning)
            {
                totalLevelTime += gameTime.ElapsedGameTime;
            }
            echoLevelTime += gameTime.ElapsedGameTime;


            level.Update(gameTime);

            UpdateEntities(gameTime);

            Particles.Update(gameTime);
            UIParticles.Update(gameTime);

            for (int i = pulseRingList.Count - 1; i >= 0; --i)
            {
                if (pulseRingList[i].ReadyToClear())
                {
                    pulseRingList[i].OnClear();
                    pulseRingList.RemoveAt(i);
                }
            }

            if( player[0].GetState() != PlayerState.Spawning )
            {
                if (FreezeTimer <= 0)
                {
                    if (currentSong != null && currentSong.GetVariable("MusicPitch") != 0)
                    {
                        currentSong.SetVariable("MusicPitch", 0);
                    }

                    freezeAmount = MathHelper.Clamp(freezeAmount + FREEZE_ADJUST, 0f, 1f);

                    levelTime += gameTime.ElapsedGameTime;

                    if (mode == GameMode.Survival)
                    {
                        survivalTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                        if (survivalTimer <= 0)
                        {
                            GameOver();
                        }
                    }
                    else if (mode == GameMode.CandyStore)
                    {
                        candyStoreTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                        if (candyStoreTimer <= 0)
                        {
                            GameOver();
                        }
                    }
                    else if (mode == GameMode.Multiplayer && multiplayerType == MultiplayerType.BOUNTY)
                    {
                        bountyTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                }
                else
                {
                    freezeAmount = MathHelper.Clamp(freezeAmount - FREEZE_ADJUST, 0f, 1f);

                    float pitch = 1f;
                    if (FreezeTimer < 0.5f)
                    {
                        pitch = (FreezeTimer / 0.5f);
                    }
                    else if (FreezeTimer >= 2.5f)
                    {
                        pitch = (3 - FreezeTimer) / 0.5f;
                    }

                    if (currentSong != null)
                    {
                        currentSong.SetVariable("MusicPitch", pitch * 100);
                    }

                    if (freezeAmount <= 0)
                    {
                        FreezeTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                }
            }

            UpdatePopUp(gameTime);

            if (player[0].GetLives() < 0)
            {
                if (replayMan.IsReplayingFastest)
                {
                    gameState = GameState.Instructions;
                    StartLevel();
                }
                else
                {
                    GameOver();
                }
                levelTime -= gameTime.ElapsedGameTime;
            }
            else if (crystalsCollected >= totalCrystalCount)
            {
                if (replayMan.IsReplayingFastest)
                {
                    gameState = GameState.Instructions;
                    StartLevel();
                }
                else
                {
                    LevelComplete();
                }
                levelTime -= gameTime.ElapsedGameTime;
            }
        }

        public string GetMultiplayerModeString(MultiplayerType type)
        {
            switch (type)
            {
                case MultiplayerType.BOUNTY:
                    return "Bounty";
                case MultiplayerType.TUG_O_WAR:
                    return "Tug-O-War";
                case MultiplayerType.GAUNTLET:
                    return "Gauntlet";
                default:
                    return "";
            }
        }

        private static void NameEntryCallback(IAsyncResult result)
        {
            if (result != null && result.IsCompleted)
            {
                keyboardString = Guide.EndShowKeyboardInput(result);
                Instance.gameState = GameState.NameInputCleanup;
            }
        }

        private void UpdateScreenText()
        {
            if (moreBox != null)
            {
                if (gameState == GameState.Splash)
                {
                    moreBox.bgTexture = HUDspace;
                    moreBox.scale = 1f;
                    moreBox.position = moreBoxDefaultPos;
                    moreBox.text = "Press <Ok> to Start";
                    return;
                }
                else if (gameState == GameState.InitSignIn || gameState == GameState.MemorySelect)
                {
                    moreBox.bgTexture = HUDspace;
                    moreBox.scale = 1f;
                    moreBox.position = moreBoxDefaultPos;
                    moreBox.text = "Loading...";
                    return;
                }
            }

            if (screenBox != null && moreBox != null && bigMoreBox != null)
            {
                screenBox.text = "";
                screenBox.txtColour = txtColour;
                screenBox.position = screenPos;
                screenBox.bgPosition = screenBGPos;
                screenBox.bgTexture = HUDhelp;

                moreBox.text = "";
                moreBox.bgTexture = HUDspace;

                bigMoreBox.text = "";

                screenBox.scale = 1f;
                moreBox.scale = 0.8f;

                moreBox.position = moreBoxDefaultPos;
                bigMoreBox.position = moreBoxDefaultPos;

                switch (gameState)
                {
                    case GameState.Title:
                        screenBox.text = "Code - Sam Rivers\n";
                        screenBox.text += "         Jo Marsh\n";
                        screenBox.text += "Design - Jo Marsh\n";
                        screenBox.text += "Art - Kim Lane\n\n";
                        screenBox.text += "This game was made in 5 days\n";
                        screenBox.text += "(okay, and some lunch times too)";
                        moreBox.text = "Press <Ok> to Continue";
                        break;

                    case GameState.Difficulty:
                        screenBox.text = "Choose a difficulty:         \n\n";

                        if (difficulty == GameDifficulty.Easy)
                            screenBox.text += "   *HARD*\n";
                        else
                            screenBox.text += "  Hard\n";

                        if (difficulty == GameDifficulty.Medium)
                            screenBox.text += "   *I LIKE PAIN*\n";
                        else
                            screenBox.text += "  I Like Pain\n";

                        if (difficulty == GameDifficulty.Hard)
                            screenBox.text += "   *I HAVE A DEATHWISH*\n";
                        else
                            screenBox.text += "  I Have a Death Wish\n";

                        moreBox.text = "Press <Ok> to Continue";
                        break;

                    case GameState.NumPlayers:
                        screenBox.text = "How many players:         \n\n";
                        for( int i = 2; i <= 2; i++ )
                        {
                            if (numPlayers == i)
                                screenBox.text += "   *" + i.ToString() + "*\n";
                            else
                                screenBox.text += "  " + i.ToString() + "\n";
                        }
                        if( numPlayers > 2 )
                        {
                            moreBox.position.Y -= 64;
                        }
                        moreBox.text = "Press <Ok> to Continue";
                        break;

                    case GameState.LevelSelect:
                        screenBox.text = "";
                        if (levelIndex == 0)
                            screenBox.text += "   *TRAINING*\n";
                        else
                            screenBox.text += "  Training\n";
                        if (levelIndex == 1)
                            screenBox.text += "   *BASEMENT*\n";
                        else
                            screenBox.text += "  Basement\n";
                        if (levelIndex == 2)
                            screenBox.text += "   *BRIDGES*\n";
                        else
                            screenBox.text += "  Bridges\n";
                        if (levelIndex == 3)
                            screenBox.text += "   *CROSSROADS*\n";
                        else
                            screenBox.text += "  Crossroads\n";
                        if (levelIndex == 4)
                            screenBox.text += "   *ARENA*\n";
                        else
                            screenBox.text += "  Arena\n";
                        if (levelIndex == 5)
                            screenBox.text += "   *BLUEPRINT*\n";
                        else
                            screenBox.text += "  Blueprint\n";
                        if (levelIndex == 6)
                            screenBox.text += "   *UNION*\n";
                        else
                            screenBox.text += "  Union\n";
                        if (levelIndex == 7)
                            screenBox.text += "   *STAR*\n";
                        else
                            screenBox.text += "  Star\n";
                        if (levelIndex == 8)
                            screenBox.text += "   *EYE*\n";
                        else
                            screenBox.text += "  Eye\n";
                        if (levelIndex == 9)
                            screenBox.text += "   *CITY*";
                        else
                            screenBox.text += "  City";
                        moreBox.text = "Press <Ok> to Continue";
                        break;

                    case GameState.Mode:
                        screenBox.text = "Choose a mode:         \n\n";

                        if (mode == GameMode.Normal)
                            screenBox.text += "   *NORMAL*\n";
                        else
                            screenBox.text += "  Normal\n";

                        if (mode == GameMode.Survival)
                            screenBox.text += "   *SURVIVAL*\n";
                        else
                            screenBox.text += "  Survival\n";

                        if (mode == GameMode.Hippy)
                            screenBox.text += "   *HIPPY*\n";
                        else
                            screenBox.text += "  Hippy\n";

                        if (mode == GameMode.Deathwish)
                            screenBox.text += "   *DEATHWISH*\n";
                        else
                            screenBox.text += "  Deathwish\n";

                        if (mode == GameMode.CandyStore)
                            screenBox.text += "   *CANDY STORE*\n";
                        else
                            screenBox.text += "  Candy Store\n";

                        if (mode == GameMode.Cooperative)
                            screenBox.text += "   *COOPERATIVE*\n";
                        else
                            screenBox.text += "  Cooperative\n";

                        if (mode == GameMode.Multiplayer)
                            screenBox.text += "   *MULTIPLAYER*\n";
                        else
                            screenBox.text += "  Multiplayer\n";

                        moreBox.text = "Press <Ok> to Continue";
                        break;

                    case GameState.Instructions:
                        screenBox.text = GetInstructionText();
                        if (mode == GameMode.Multiplayer && numPlayers > 2)
                        {
                            moreBox.position.Y -= 64;
                        }   
                        if (replayFastestAllowed)
                        {
                            moreBox.text = "<Ok> Play <Cancel> Exit <Replay> View Best";                            
                        }
                        else
                        {
                            moreBox.text = "<Ok> Play   <Cancel> Exit";
                        }
                        break;

                    case GameState.GameOver:
                        if (mode == GameMode.Multiplayer)
                        {
                            moreBox.text = "<Ok> Play Again   <Cancel> Exit";

                            screenBox.text = "\n\n";

                            int winnerNum = GetWinner();
                            string winnerStr = "";
                            if (winnerNum == 0)
                            {
                                winnerStr = GetPlayerName(0);
                                screenBox.text += winnerStr + " WINS!!!";
                                screenBox.txtColour = new Color( (byte)231, (byte)212, (byte)85 );
                            }
                            else if (winnerNum == 1)
                            {
                                winnerStr = GetPlayerName(1);
                                screenBox.text += winnerStr + " WINS!!!";
                                screenBox.txtColour = new Color( (byte)252, (byte)141, (byte)116 );
                            }
                            else
                            {
                                screenBox.text += "THE GAME IS A DRAW!";
                            }
                        }
                        else
                        {
                            moreBox.text = "<Ok> Try Again   <Cancel> Exit";
                        }
                        break;

                    case GameState.LevelComplete:
                        switch (mode)
                        {
                            default:
                                screenBox.text += "High Scores:\n";
                                break;
                            case GameMode.Normal:
                            case GameMode.Deathwish:
                                screenBox.text += "Fastest Times:\n";
                                break;
                        }

                        screenBox.text += "\n\n" +
                            "\n\n" +
                            "\n\n" +
                            "\n";
                        if (mode == GameMode.Normal)
                        {
                            moreBox.text = "<Ok> Exit <Reset> Again <Replay> View Run";
                        }
                        else
                        {
                            moreBox.text = "<Ok> Exit   <Reset> Again";
                        }
                        break;

                    case GameState.HighScores:
                        switch (mode)
                        {
                            default:
                                screenBox.text += "High Scores:\n";
                                break;
                            case GameMode.Normal:
                            case GameMode.Deathwish:
                                screenBox.text += "Fastest Times:\n";
                                break;
                        }
                        screenBox.text += "\n\n" +
                            "\n\n" +
                            "\n\n" +
                            "\n";
                        moreBox.text = "Press <Ok> to Advance";
                        break;

                    case GameState.LevelInfo:
                        switch (pendingMode)
                        {
                            default:
                                screenBox.text += "High Scores:\n";
                                break;
                            case GameMode.Multiplayer:
                                screenBox.text += "\n";
                                break;
                            case GameMode.Normal:
                            case GameMode.Deathwish:
                                screenBox.text += "Fastest Times:\n";
                                break;
                        }

                        screenBox.text += "\n\n" +
                            "\n\n" +
                            "\n\n" +
                            "\n";
                        moreBox.text = "<Ok> Enter   <Cancel> Back";
                        break;

                    case GameState.LockedInfo:
                        int unlockTex = GetNumUnlockTex( pendingMode, levelUnlock );
                        if( unlockTex == 2 )
                        {
                            screenBox.text = "       LOCKED!\n\n" +
                            "\n" +
                            "To Unlock, complete 1 of:\n\n";
                        }
                        else if( unlockTex == 1 )
                        {
                            screenBox.text = "    LOCKED!\n\n" +
                            "\n" +
                            "To Unlock, complete:\n\n";
                        }
                        else if( unlockTex == -1 )
                        {
                            if( pendingMode == GameMode.Normal )
                            {
                                screenBox.text = "      LOCKED!\n\n" +
                                "\n" +
                                "This level unavailable in\nthe trial\n";
                            }
                            else
                            {
                                if( pendingLevel[ 0 ] == 'A' )
                                {
                                    screenBox.text = "      LOCKED!\n\n" +
                                    "\n" +
                                    "This area unavailable in\nthe trial\n";
                                }
                                else
                                {
                                    screenBox.text = "      LOCKED!\n\n" +
                                    "\n" +
                                    "This mode unavailable in\nthe trial\n";
                                }
                            }
                        }
                        else
                        {
                            screenBox.text = "      LOCKED!\n\n" +
                            "\n" +
                            "To Unlock, complete the\ntutorial\n";
                        }
                        moreBox.text = "<Ok> Back";
                        break;

                    case GameState.Achievements:
                        screenBox.text = "Your trophy cabinet:\n\n" +
                            "\n\n" +
                            "\n\n" +
                            "\n\n" +
                            "\n";
                        moreBox.text = "Press <Ok> to Advance";
                        break;

                    case GameState.AchievementInfo:
                        screenBox.text = Achievements.Instance.GetInfo(popUpType, popUpRank);
                        if (popUpType == AchievementType.TreasureSeeker)
                            screenBox.scale = 0.8f;
                        else
                            screenBox.scale = 0.9f;
                        moreBox.text = "<Ok> or <Cancel> to Close";
                        break;

                    case GameState.GameComplete:
                        screenBox.text = "Congratulations - You Beat The Demo!" +
                            "\n\n" +
                            "In the full version, you'll get:\n";
                        screenBox.text += " * Power ups to pwn your echoes\n" +
                            "   (Stop Time, Shrink, Echo Shield, etc.)\n";
                        screenBox.text += " * Level Elements to keep it fresh\n" +
                            "   (Moving Blocks, Gravity Points, etc.)\n";
                        screenBox.text += " * Echo team-work puzzle elements\n" +
                            "   (Laser Triggers, Weight Triggers,\n" +
                            "    Homing Sentries, etc.)";
                        moreBox.text = "Press <Ok> to Quit";
                        break;

                    case GameState.Pause:
                        if( Guide.IsTrialMode && trialOver )
                        {
                            screenBox.text = "           TRIAL OVER\n\nPurchase the game to unlock\ntonnes of extra features!";
                            moreBox.text = "<Ok> Next";
                            moreBox.scale = 1f;
                        }
                        else
                        {
#if XBOX
                            if( primaryPlayer <= 3 && primaryPlayer >= 0 && controller[ primaryPlayer ].UsingGamepad == false )
                            {
                                screenBox.text = "Primary Controller has been\nDisconnected.";
                                moreBox.text = "";
                            }
                            else if (mode == GameMode.Multiplayer && controller[secondaryPlayer].UsingGamepad == false)
                            {
                                screenBox.text = "Secondary Controller has been\nDisconnected.";
                                moreBox.text = "";
                            }
                            else
#endif
                            if( !quitConfirm )
                            {
                                screenBox.text = "Game Paused";
                                if( OnMapScreen() && currentLevelName.CompareTo( "CrashCourse") != 0 )
                                {
                                    moreBox.text = "<Ok> Resume <Cancel> Quit";
                                }
                                else if( isInReplay == true )
                                {
                                    moreBox.text = "<Ok> Resume <Cancel> Stop";
                                }
                                else
                                {
                                    moreBox.text = "<Ok> Resume <Cancel> Exit <Reset> Reset";
                                }
                            }
                            else
                            {
                                if( OnMapScreen() )
                                {
                                    if( currentLevelName.CompareTo( "CrashCourse" ) == 0 )
                                        screenBox.text = "Really Exit?";
                                    else
                                        screenBox.text = "Really Quit?";
                                }
                                else
                                {
                                    screenBox.text = "Really Exit?\n\nThis run will be lost.";
                                }
                                moreBox.text = "<Ok> Yes   <Cancel> No";
                            }
                        }
                        break;

                    case GameState.Marketing:
                        moreBox.bgTexture = HUDspace;
                        moreBox.position = moreBoxDefaultPos;
                        moreBox.scale = 1f;
                        moreBox.text = "Press <Ok> to Continue";
                        break;

                    case GameState.ViewMarketing:
                        moreBox.bgTexture = HUDspace;
                        moreBox.position = moreBoxDefaultPos;
                        moreBox.scale = 1f;
                        moreBox.text = "<Ok> Next  <Cancel> Back";
                        break;

                    case GameState.Upsell:
                        moreBox.bgTexture = HUDspace;
                        moreBox.position = moreBoxDefaultPos;
                        moreBox.scale = 1f;
                        switch( viewUpsellIndex )
                        {
                            case 0:
                            case 1:
                                moreBox.text = "<Ok> Next";
                                break;
                            case 2:
                                moreBox.text = "<Ok> Buy Echoes  <Cancel> Quit";
                                break;
                        }
                        break;

                    default:

                        if (mode == GameMode.Options)
                        {
                            screenBox.text = "Use <MovementString2> to centre the screen.\n\n" +
                                    "Use <LeftShoulder> and <RightShoulder> to zoom in and\nout." + 
                                    "\n\n" +
                                    " <Replay> Default Settings\n" +
                                    " <Reset> Pixel Perfect";
                            screenBox.position = optionsPos;
                            screenBox.bgPosition = optionsBGPos;
                            screenBox.bgTexture = HUDoptions;
                            screenBox.scale = 0.9f;
                            moreBox.text = null;
                            bigMoreBox.text = null;
                        }
                        else
                        {
                            screenBox.text = null;
                            moreBox.text = null;
                            bigMoreBox.text = null;
                        }
                        break;

                }
            }
        }
    }
}
