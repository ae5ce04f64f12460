using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Ixrero.IO;
using Ixrero;
using Ixrero.GamerServices;

namespace Echoes
{
    public partial class Game : IxreroGame
    {
        #region My Methods
        ///////////////////////////////////////////////////////////////////////////////////////
        // Handle new defined boundrys for the screen adjustment
        ///////////////////////////////////////////////////////////////////////////////////////
        private void UpdateScreenAdjustment(Vector2 newOffset, float newScale)
        {
            TVScreenOffset = newOffset;
            TVScreenScale = newScale;
            float aspectConversion = GraphicsDevice.Viewport.Height / 600.0f;

            Matrix scaleMatrix = Matrix.CreateScale(newScale, newScale, 1);
            Matrix aspectScaleMatrix = Matrix.CreateScale(aspectConversion, aspectConversion, 1.0f);
            float widthDif = GraphicsDevice.Viewport.AspectRatio * 600.0f;
            float heightDif = 600.0f;

            Vector3 centeringMovement = new Vector3((widthDif - (800.0f * newScale)) / 2.0f, (heightDif - (600.0f * newScale)) / 2.0f, 0);
            Vector3 offsetMovement = new Vector3(newOffset.X, newOffset.Y, 0);

            SpriteScale = scaleMatrix * Matrix.CreateTranslation(centeringMovement) * aspectScaleMatrix * Matrix.CreateTranslation(offsetMovement);

            ParticleScale = scaleMatrix * Matrix.CreateTranslation(-centeringMovement) * aspectScaleMatrix * Matrix.CreateTranslation(-offsetMovement);

            if (gameState != GameState.Splash)
            {
                // Write to storage
                SharedOptionsRecord rec = SharedOptions.Instance.GetSharedOptions();
                rec.TVScreenOffset = newOffset;
                rec.TVScreenScale = newScale;
                SharedOptions.Instance.SubmitSharedOptions( rec );
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////
        // Check to see if the selected controller is plugged in
        ///////////////////////////////////////////////////////////////////////////////////////
        public bool IsControllerSignedIn(int controllerNum)
        {
            if (controllerNum == 255)
                return false;

            foreach (SignedInGamer g in Gamer.SignedInGamers)
            {
                if (controllerNum == (int)g.PlayerIndex)
                    return true;
            }

            return false;
        }

        ///////////////////////////////////////////////////////////////////////////////////////
        // Check to see if we have multiple players
        ///////////////////////////////////////////////////////////////////////////////////////
        public bool AreTwoPlayersSignedIn(int controllerNum)
        {
            return (IsControllerSignedIn(primaryPlayer) && IsControllerSignedIn(secondaryPlayer));
        }

        ///////////////////////////////////////////////////////////////////////////////////////
        // selects storage device and loads in the players data
        ///////////////////////////////////////////////////////////////////////////////////////
        public void LoadMemorySelect()
        {
            StorageDeviceHelper.GetStorageDeviceAsync(true, null);
        }

        public void LoadPlayerSaveData()
        {
            Achievements ac = Achievements.Instance; ac.GetHashCode();
            ProgressRecord progress = Progress.Instance.GetProgress();
            keyboardString = progress.PlayerName;
            multiplayerType = progress.MultiplayerMode;

            HighScores hs = HighScores.Instance; hs.GetHashCode();

            TVScreenOffset = SharedOptions.Instance.GetSharedOptions().TVScreenOffset;
            TVScreenScale = SharedOptions.Instance.GetSharedOptions().TVScreenScale;
            UpdateScreenAdjustment(TVScreenOffset, TVScreenScale);
        }
        #endregion

        protected override void HBUpdate(GameTime gameTime)
        {
            base.BaseUpdate(gameTime);

            if (gameState != GameState.Replay && gameState != GameState.Pause)
            {
                isInReplay = false;
            }

            bool checkToShowTrialMarketingScreen;
            ProgressRecord progress;
            int overallPercentage;

            checkToShowTrialMarketingScreen = Guide.IsTrialMode; 

            if (checkToShowTrialMarketingScreen &&
                gameState != GameState.Splash && 
                gameState != GameState.InitSignIn && 
                gameState != GameState.MemorySelect && 
                gameState != GameState.Upsell && 
                IsInScreenTransition() == false)
            {
                progress = Progress.Instance.GetProgress();
                overallPercentage = progress.GetOverallProgress();

                if (gameTime.TotalGameTime.TotalSeconds >= 420)
                {
                    gameState = GameState.Pause;
                    trialOver = true;
                }
                else
                {
                    if (currentLevelName.CompareTo("Area1Map") == 0)
                    {
                        // Check if in trial mode and in area 1 and the player will just use the time waster keyboard
                        if (overallPercentage >= 4)
                        {
                            gameState = GameState.Pause;
                            trialOver = true;
                        }
                    }
                }
            }

            if ((mode == GameMode.Options) && (primaryPlayer >= 0) && (primaryPlayer < 4))
            {
                float deltaX = Instance.controller[primaryPlayer].GetKeyValue(ControllerItem.MoveHoriz2);
                float deltaY = -Instance.controller[primaryPlayer].GetKeyValue(ControllerItem.MoveVert2);
                
                Vector2 newOffset = TVScreenOffset + new Vector2(deltaX * 1.75f, deltaY * 1.75f);
                if (newOffset.X > 100.0f)
                    newOffset.X = 100.0f;
                else if (newOffset.X < -100.0f)
                    newOffset.X = -100.0f;

                if (newOffset.Y > 100.0f)
                    newOffset.Y = 100.0f;
                else if (newOffset.Y < -100.0f)
                    newOffset.Y = -100.0f;

                float newScale = TVScreenScale;
                float scaleUp = Instance.controller[primaryPlayer].GetKeyValue(ControllerItem.RightShoulder);
                float scaleDown = Instance.controller[primaryPlayer].GetKeyValue(ControllerItem.LeftShoulder);
    
                if (scaleUp > 0)
                    newScale += 0.0025f;

                if (scaleDown > 0)
                    newScale -= 0.0025f;

                if (newScale < 0.7f)
                    newScale = 0.7f;
                else if (newScale > 1.0f)
                    newScale = 1.0f;

                if (scaleUp > 0.5f && scaleDown > 0.5f && controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok))
                {
                    bloodCurdlingScreams = !bloodCurdlingScreams;
                    player[0].PlayScream();
                }

                if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Replay))
                {
                    newOffset = new Vector2(DEFAULT_TV_OFFSET_X, DEFAULT_TV_OFFSET_Y);
                    newScale = DEFAULT_TV_SCALE;
                }
                else if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Reset))
                {
                    newOffset = Vector2.Zero;
                    newScale = 1;
                }

                // Moved into shared function so that it could occur else where if needed
                if (((newOffset - TVScreenOffset).LengthSquared() > 0.001f)
                    || (Math.Abs(newScale - TVScreenScale) > 0.001f))
                {
                    UpdateScreenAdjustment(newOffset, newScale);
                }
            }

            if (gameState == GameState.Splash)
            {
                if(splashTimer > 0)
                {
                    splashTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (splashTimer <= 0.0f)
                    {
                        UpdateScreenText();
                    }
                }

                if (splashTimer <= 0)
                {
                    for (int i = 0; i < controller.Count; ++i)
                    {
                        if (controller[i] != null)
                        {
                            controller[i].Update(gameTime);
                            if (controller[i].IsKeyPressed(ControllerItem.Ok))
                            {
                                m_initButtonPress = i;
                                gameState = GameState.InitSignIn;
                                haveUpdatedLoadingText = false;
                                UpdateScreenText();  // Change text
                                break;
                            }
                        }
                    }
                }
            }
            else if (gameState == GameState.InitSignIn)
            {
                if (haveUpdatedLoadingText == false)
                {
                    haveUpdatedLoadingText = true;
                    RealLoadContent(); // This does all of the loading        
                }

                if (IsControllerSignedIn(m_initButtonPress))
                {
                   if (secondaryPlayer == m_initButtonPress)
                   {
                       secondaryPlayer = primaryPlayer;
                       player[1].controllerNum = secondaryPlayer;
                   }

                   primaryPlayer = m_initButtonPress;
                   player[0].controllerNum = primaryPlayer;
                   LoadMemorySelect();
                   gameState = GameState.MemorySelect;
                }
                else if (Guide.IsVisible == false)
                {
                    try
                    {
                        Guide.ShowSignIn(1, false);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (gameState == GameState.MemorySelect)
            {
                LoadPlayerSaveData();
                LoadLevel("ModeMap", GameMode.Overworld);
                gameState = GameState.Playing;
            }
            else
            {
                for (int i = 0; i < GetNumPlayers(); ++i)
                    player[i].UpdatePain(gameTime);

                if (IsInScreenTransition() == true)
                    return;

                for (int i = 0; i < controller.Count; ++i)
                {
                    if (controller[i] != null)
                    {
                        controller[i].Update(gameTime);
                    }
                }

                // Test to see if the selected player is plugged in.
                // If player 1 is selected but not plugged in, then set the pending input screen state.
                if (!IsControllerSignedIn(primaryPlayer))
                {
                    try
                    {
                        Guide.ShowSignIn(1, false);
                    }
                    catch
                    {
                    }
                    return;
                }
                else
                {
                    // In the 2P multiplayer mode, show the menu to pick the player to fill the second player slot.
                    if ((GetNumPlayers() > 1) && (!attemptP2SignIn || !IsControllerSignedIn(primaryPlayer) || !IsControllerSignedIn(secondaryPlayer)))
                    {
                        if (!Guide.IsVisible)
                        {
                            if (!attemptP2SignIn)
                            {
                                attemptP2SignIn = true;
                                Guide.ShowSignIn(2, false);
                                return;
                            }
                            else
                            {
                                LoadLevel("ModeMap", GameMode.Overworld);
                            }
                        }
                        return;
                    }
                }

                if (gameState == GameState.Playing || gameState == GameState.Replay)
                {
                    if (Guide.IsVisible == true)
                    {
                        if ((currentLevelName != "ModeMap") &&
                              (currentLevelName != "AreaMap") &&
                              (currentLevelName != "OptionsMap") &&
                              (currentLevelName != "AchievementMap") &&
                              (currentLevelName != "CrashCourse") &&
                              (currentLevelName != "SurvivalMap") &&
                              (currentLevelName != "JackpotMap") &&
                              (currentLevelName != "ClockworkMap") &&
                              (currentLevelName != "NumPlayersMap") &&
                              (currentLevelName != "MultiplayerMap") &&
                              (currentLevelName != "Area1Map") &&
                              (currentLevelName != "Area2Map") &&
                              (currentLevelName != "Area3Map") &&
                              (currentLevelName != "Area4Map") &&
                              (currentLevelName != "AreaMap"))
                        {
                            gameState = GameState.Pause;
                            return;
                        }
                    }
                }

                

                // When in trial mode don't allow pausing when the trial over state is set
#if XBOX
                if ((Guide.IsTrialMode == false) || (trialOver == false))
                {
                    if (primaryPlayer != 255)
                    {
                        if (controller[primaryPlayer].UsingGamepad == false)
                        {
                            gameState = GameState.Pause;
                            return;
                        }
                    }

                    if (mode == GameMode.Multiplayer)
                    {
                        if (secondaryPlayer != 255)
                        {
                            if (controller[secondaryPlayer].UsingGamepad == false)
                            {
                                gameState = GameState.Pause;
                                return;
                            }
                        }
                    }
                }
#endif

                if (gameState == GameState.Marketing)
                {
                    if (marketingTimer > 0)
                    {
                        marketingTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (marketingTimer <= 0.0f)
                        {
                            UpdateScreenText();
                        }
                    }

                    if (marketingTimer <= 0 && (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok)))
                    {
                        gameState = GameState.Instructions;
                    }

                    return;
                }
                else if (gameState == GameState.ViewMarketing)
                {
                    if(controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok))
                    {
                        ++viewMarketingIndex;
                        if (viewMarketingIndex >= marketingTexture.Count)
                        {
                            viewMarketingIndex = 0;
                        }
                    }
                    else if(controller[primaryPlayer].IsKeyPressed(ControllerItem.Cancel))
                    {
                        gameState = GameState.Playing;
                    }
                    return;
                }
                else if (gameState == GameState.Upsell)
                {
                    if (!Guide.IsTrialMode)
                    {
                        LoadPlayerSaveData();
                        LoadLevel("ModeMap", GameMode.Overworld);
                    }

                    if (marketingTimer > 0)
                    {
                        marketingTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (marketingTimer <= 0.0f)
                        {
                            UpdateScreenText();
                        }
                    }

                    if (marketingTimer <= 0)
                    {
                        for (int i = 0; i < controller.Count; ++i)
                        {
                            if (controller[i].IsKeyPressed(ControllerItem.Ok))
                            {
                                viewUpsellIndex = Math.Min(viewUpsellIndex + 1, upsellTexture.Count);
                                if (viewUpsellIndex < (upsellTexture.Count - 1))
                                {
                                    moreBox.text = "";
                                }
                                if (viewUpsellIndex >= upsellTexture.Count)
                                {
                                    lastOverworldPos = new Vector2(400.0f, 300.0f);      // Default position in area not accessible by trial mode
                                    try
                                    {
                                        Guide.ShowMarketplace((PlayerIndex)i);
                                    }
                                    catch
                                    {
                                        GuideHelper.BeginShowMessageBox(
                                            (PlayerIndex)i,
                                            "Unable to display the marketplace",
                                            "This profile is unable to show the marketplace, please use a different controller or profile to purchase the game.",
                                            new[] { "OK" },
                                            0,
                                            MessageBoxIcon.None, null, null);
                                    }
                                    break;
                                }
                                else
                                {
                                    marketingTimer = 2.0f;
                                    break;
                                }
                            }
                            else if (viewUpsellIndex >= (upsellTexture.Count - 1))
                            {
                                if (controller[i].IsKeyPressed(ControllerItem.Cancel))
                                {
                                    Exit();
                                    break;
                                }
                            }
                        }
                    }
                }

                runTime = gameTime.TotalGameTime;

                if (inClockworkMap)
                    UpdateClockworkMap(gameTime);

                audioEngine.Update();

                switch (gameState)
                {
                    case GameState.Editing:
                        level.Update(gameTime);
                        break;
                    case GameState.Title:
                        if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok))
                        {
                            gameState = GameState.Difficulty;
                        }
                        break;
                    case GameState.Difficulty:
                        UpdateDifficulty(gameTime);
                        break;
                    case GameState.Mode:
                        UpdateMode(gameTime);
                        break;
                    case GameState.NumPlayers:
                        UpdateNumPlayers(gameTime);
                        break;
                    case GameState.Credits:
                        m_credits.Update(gameTime);
                        if (m_credits.m_finished == true)
                        {
                            ReturnFromLevel();
                            break;
                        }

                        UpdatePlaying(gameTime);
                        break;
                    case GameState.Playing:
                        UpdatePlaying(gameTime);
                        break;
                    case GameState.CountDown:
                        UpdateCountDown(gameTime);
                        break;
                    case GameState.Instructions:
                        UpdateInstructions(gameTime);
                        break;
                    case GameState.Pause:
                        UpdatePaused(gameTime);
                        break;
                    case GameState.Replay:
                        UpdateReplaying(gameTime);
                        break;
                    case GameState.GameOver:
                        UpdateGameOver(gameTime);
                        break;
                    case GameState.NameInputInit:
                        UpdateInitNameInput(gameTime);
                        break;
                    case GameState.NameInputCleanup:
                        UpdateCleanupNameInput(gameTime);
                        break;
                    case GameState.NameInput:
                        UpdateNameInput(gameTime);
                        break;
                    case GameState.Victory:
                        UpdateVictory(gameTime);
                        break;
                    case GameState.LevelComplete:
                    case GameState.HighScores:
                        UpdateLevelEnd(gameTime);
                        break;
                    case GameState.LevelSelect:
                        break;
                    case GameState.LevelInfo:
                        UpdateLevelInfo(gameTime);
                        break;
                    case GameState.LockedInfo:
                        UpdateLockedInfo(gameTime);
                        break;
                    case GameState.Achievements:
                        UpdateAchievments(gameTime);
                        break;
                    case GameState.AchievementInfo:
                        UpdateAchievementInfo(gameTime);
                        break;
                    case GameState.GameComplete:
                        UpdateGameComplete(gameTime);
                        break;
                }
            }
        }

        private void UpdateAchievments(GameTime gameTime)
        {
            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok))
            {
                StartLevel();
                gameState = GameState.Instructions;
            }
            
            foreach (Echo e in echoList)
            {
                e.Update(gameTime);
            }
            Particles.Update(gameTime);
            UIParticles.Update(gameTime);
        }

        private void UpdateAchievementInfo(GameTime gameTime)
        {
            UpdatePopUp(gameTime);
            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok) || controller[primaryPlayer].IsKeyPressed(ControllerItem.Cancel))
            {
                gameState = GameState.Playing;
            }

            Particles.Update(gameTime);
            UIParticles.Update(gameTime);
        }

        private void UpdateGameComplete(GameTime gameTime)
        {
            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok))
            {
                Exit();
            }

            foreach (Echo e in echoList)
            {
                e.Update(gameTime);
            }

            Particles.Update(gameTime);
            UIParticles.Update(gameTime);
        }

        private void UpdateLevelInfo(GameTime gameTime)
        {
            levelNameBox.text = pendingLevel;
            switch (pendingMode)
            {
                case GameMode.CandyStore:
                case GameMode.Hippy:
                case GameMode.Survival:
                case GameMode.Multiplayer:
                    levelNameBox.text = levelNameBox.text.Substring(1);
                    break;
            }
            AdjustNameBox();

            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok))
            {
                LoadLevel(pendingLevel, pendingMode);
            }
            else if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Cancel))
            {
                gameState = GameState.Playing;
                levelNameBox.text = null;
            }
            UIParticles.Update(gameTime);
        }

        private void UpdateLockedInfo(GameTime gameTime)
        {
            levelNameBox.text = pendingLevel;
            switch (pendingMode)
            {
                case GameMode.CandyStore:
                case GameMode.Hippy:
                case GameMode.Survival:
                case GameMode.Multiplayer:
                    levelNameBox.text = levelNameBox.text.Substring(1);
                    break;
                case GameMode.Overworld:
                    levelNameBox.text = null;
                    break;
            }

            if (levelNameBox.text != null)
            {
                AdjustNameBox();
            }

            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok) || controller[primaryPlayer].IsKeyPressed(ControllerItem.Cancel))
            {
                gameState = GameState.Playing;
                levelNameBox.text = null;
            }

            UIParticles.Update(gameTime);
        }

        private void UpdateVictory(GameTime gameTime)
        {
            for (int i = 0; i < GetNumPlayers(); ++i)
                player[i].UpdatePain(gameTime);

            victoryTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (victoryTimer <= 0)
            {
                SaveAllData();

                LevelComplete();
            }
        }

        private void UpdateLevelEnd(GameTime gameTime)
        {
            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok) || controller[primaryPlayer].IsKeyPressed(ControllerItem.Cancel))
            {
                ReturnFromLevel();
            }
            else if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Replay))
            {
                if (mode == GameMode.Normal)
                {
                    isInReplay = true;
                    gameState = GameState.Replay;
                    replayMan.StartReplay(false);   // play 'best'
                    StartLevel();
                }
            }
            else if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Reset))
            {
                StartLevel();
                EnterCountDown();
            }

            UpdatePopUp(gameTime);

            for (int i = 0; i < crackList.Count; ++i)
            {
                Crack crack = crackList[i];
                crack.Update(gameTime);
            }

            for (int i = 0; i < flyerList.Count; ++i)
            {
                Flyer flyer = flyerList[i];
                flyer.Update(gameTime);
            }

            for (int i = 0; i < riserList.Count; ++i)
            {
                Riser riser = riserList[i];
                riser.Update(gameTime);
            }

            foreach (Echo e in echoList)
            {
                e.Update(gameTime);
            }
            Particles.Update(gameTime);
            UIParticles.Update(gameTime);
        }

        private void UpdateInitNameInput(GameTime gameTime)
        {
            if (!Guide.IsVisible)        // If guide is visible, the player is already entering a name
            {
                {
                    if (IsControllerSignedIn(primaryPlayer))
                    {
                        gameState = GameState.NameInputCleanup;
                    }
                    else
                    {
                        // Guide to the right sign-in location
                        Guide.ShowSignIn(1, false);
                    }
                }
            }
        }

        private void UpdateCleanupNameInput(GameTime gameTime)
        {
            if (!Guide.IsVisible)        // If guide is visible, the player is already entering a name
            {
                highScoreName = GetPlayerName(0);
                highScorePos = HighScores.Instance.SaveHighScore(highScoreName, true);
                if (highScorePos == 0 && replaySaveAllowed)
                {
                    replayMan.SaveReplay();
                }

                // Save the players name for later retrieval
                ProgressRecord record = Progress.Instance.GetProgress();
                record.PlayerName = highScoreName;
                Progress.Instance.SubmitProgress(record);

                SaveAllData();
                gameState = GameState.LevelComplete;
            }
        }

        private void UpdateNameInput(GameTime gameTime)
        {
                UpdateScreenText();
            foreach (Echo e in echoList)
            {
                e.Update(gameTime);
            }
            Particles.Update(gameTime);
            UIParticles.Update(gameTime);
        }

        private void UpdateGameOver(GameTime gameTime)
        {
            for (int i = 0; i < GetNumPlayers(); ++i)
                player[i].UpdatePain(gameTime);

            for (int i = 0; i < crackList.Count; ++i)
            {
                Crack crack = crackList[i];
                crack.Update(gameTime);
            }

            for (int i = 0; i < flyerList.Count; ++i)
            {
                Flyer flyer = flyerList[i];
                flyer.Update(gameTime);
            }

            for (int i = 0; i < riserList.Count; ++i)
            {
                Riser riser = riserList[i];
                riser.Update(gameTime);
            }

            if (gameOverTimer > 0f)
            {
                gameOverTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (gameOverTimer <= 0f)
                {
                    SaveAllData();
                }
            }

            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Cancel))
            {
                ReturnFromLevel();
                return;
            }
            else if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok))
            {
                if (mode == GameMode.Deathwish)
                {
                    gameState = GameState.Playing;
                    StartLevel();
                }
                else if (mode == GameMode.Multiplayer)
                {
                    EnterCountDown();
                }
                else
                {
                    StartLevel();
                    gameState = GameState.Instructions;
                }
            }
            else if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Reset))
            {
                StartLevel();
                EnterCountDown();
            }

            if (mode != GameMode.Multiplayer)
            {
                foreach (Crystal c in crystalList)
                {
                    c.Update(gameTime);
                }

                foreach (Crystal c in droppedCrystalList)
                {
                    c.Update(gameTime);
                }

                foreach (Echo e in echoList)
                {
                    e.Update(gameTime);
                }
            }

            UpdatePopUp(gameTime);
            Particles.Update(gameTime);
            UIParticles.Update(gameTime);
        }

        private void UpdateInstructions(GameTime gameTime)
        {
            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Cancel))
            {
                ReturnFromLevel();
                return;
            }
            else if (replayFastestAllowed && controller[primaryPlayer].IsKeyPressed(ControllerItem.Replay))
            {
                isInReplay = true;
                gameState = GameState.Replay;
                replayMan.StartReplay(true);   // play 'best gameplay'
                StartLevel();
                return;
            }
            else if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok))
            {
                ProgressRecord progress = Progress.Instance.GetProgress();
                if (progress.TutorialStage < 3)
                {
                    progress.TutorialStage += 1;
                    Progress.Instance.SubmitProgress(progress);
                    UpdateScreenText();  // Change text
                }
                else
                {
                    EnterCountDown();
                }
            }

            Particles.Update(gameTime);
            UIParticles.Update(gameTime);
        }

        private void UpdateCountDown(GameTime gameTime)
        {
            if (!Guide.IsVisible)        // If guide is visible, player is switching profiles
            {
                if ((primaryPlayer < 4) && (!OnMapScreen()))
                {
                    if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Pause))
                    {
                        gameState = GameState.Pause;
                        return;
                    }
                }

                for (int i = 0; i < GetNumPlayers(); ++i)
                    player[i].Update(gameTime, true);

                for (int i = 0; i < pulseRingList.Count; ++i)
                {
                    PulseRing pulseRing = pulseRingList[i];
                    pulseRing.Update(gameTime);
                }

                for (int i = pulseRingList.Count - 1; i >= 0; --i)
                {
                    if (pulseRingList[i].ReadyToClear())
                    {
                        pulseRingList[i].OnClear();
                        pulseRingList.RemoveAt(i);
                    }
                }

                int oldTimer = (int)CountDownTimer;
                CountDownTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                int newTimer = (int)CountDownTimer;
                if (oldTimer != newTimer)
                {
                    if (newTimer == 0)
                    {
                        soundBank.PlayCue("Countdown-final");
                    }
                    else
                    {
                        soundBank.PlayCue("Countdown");
                    }
                }

                if (mode != GameMode.Multiplayer)
                {
                    // detect player input - end the countdown early if there is
                    // some input - easy control over the pace of the game during
                    // countdown
                    Vector2 delta = Vector2.Zero;
                    if (primaryPlayer < 4)
                    {
                        delta.X = Instance.controller[primaryPlayer].GetKeyValue(ControllerItem.MoveHoriz);
                        delta.Y = -Instance.controller[primaryPlayer].GetKeyValue(ControllerItem.MoveVert);
                    }

                    if ((delta.LengthSquared() > 0.01f) && (player[0].GetState() == PlayerState.Playing))
                    {
                        CountDownTimer = 0;
                    }
                }
                if (CountDownTimer <= 0)
                {
                    gameState = GameState.Playing;
                }

                Particles.Update(gameTime);
                UIParticles.Update(gameTime);
            }
        }

        private void UpdateNumPlayers(GameTime gameTime)
        {
            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Cancel))
            {
                ReturnFromLevel();
                return;
            }

            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Up))
            {
                if (numPlayers > 2)
                {
                    numPlayers--;
                }
                else
                {
                    numPlayers = 2;
                }

                StartLevel();
            }

            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Down))
            {
                if (numPlayers < 2)
                {
                    numPlayers++;
                }
                else
                {
                    numPlayers = 2;
                }
                StartLevel();
            }

            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok))
            {
                gameState = GameState.Instructions;
            }

            UpdateScreenText();
        }

        private void UpdateMode(GameTime gameTime)
        {
            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Up))
            {
                if (mode > GameMode.Normal)
                {
                    mode--;
                }
                else
                {
                    mode = GameMode.Multiplayer;
                }
                StartLevel();
            }

            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Down))
            {
                if (mode < GameMode.Multiplayer)
                {
                    mode++;
                }
                else
                {
                    mode = GameMode.Normal;
                }
                StartLevel();
            }

            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok))
            {
                if (mode == GameMode.Deathwish || mode == GameMode.Hippy)
                {
                    difficulty = GameDifficulty.Hard;
                }
                else if (mode == GameMode.ShadowStalker)
                {
                    difficulty = GameDifficulty.Medium;
                }

                if ((mode == GameMode.Multiplayer) || 
                    (mode == GameMode.Cooperative))
                {
                    gameState = GameState.NumPlayers;
                }
                else
                {
                    gameState = GameState.Instructions;
                }

                ClearAllParticles();
            }

            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Cancel))
            {
                ReturnFromLevel();
                return;
            }

            UpdateScreenText();
        }

        private void UpdateDifficulty(GameTime gameTime)
        {
            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Up))
            {
                if ((int)difficulty > (int)GameDifficulty.Easy)
                {
                    difficulty = (GameDifficulty)((int)difficulty - 1);
                }
                else
                {
                    difficulty = GameDifficulty.Hard;
                }
            }

            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Down))
            {
                if ((int)difficulty < ((int)GameDifficulty.Hard))
                {
                    difficulty = (GameDifficulty)((int)difficulty + 1);
                }
                else
                {
                    difficulty = GameDifficulty.Easy;
                }
            }

            if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok))
            {
                gameState = GameState.Mode;
            }

            UpdateScreenText();
        }

        private void UpdatePaused(GameTime gameTime)
        {
            bool usingGamepads = true;

            if (Guide.IsTrialMode && trialOver)
            {
                // When in trial mode don't allow pausing when the trial over state is set
                if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok) ||
                    controller[primaryPlayer].IsKeyPressed(ControllerItem.Cancel) ||
                    controller[primaryPlayer].IsKeyPressed(ControllerItem.Pause))
                {
                    marketingTimer = 2.0f;
                    gameState = GameState.Upsell;
                    return;
                }
            }

#if XBOX
            if (controller[primaryPlayer].UsingGamepad == false)
            {
                usingGamepads = false;
            }
            else if (mode == GameMode.Multiplayer && controller[secondaryPlayer].UsingGamepad == false)
            {
                usingGamepads = false;
            }
#endif

            if (usingGamepads == true)
            {
                if (quitConfirm == false)
                {
                    if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok) ||
                        controller[primaryPlayer].IsKeyPressed(ControllerItem.Pause))
                    {
                        if (currentLevelName.CompareTo("CreditsMap") == 0)
                        {
                            gameState = GameState.Credits;
                        }
                        else if (CountDownTimer > 0)
                        {
                            gameState = GameState.CountDown;
                        }
                        else if (isInReplay)
                        {
                            gameState = GameState.Replay;
                        }
                        else
                        {
                            gameState = GameState.Playing;
                        }
                    }
                    else if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Cancel))
                    {
                        if (isInReplay)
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
                        }
                        else
                        {
                            quitConfirm = true;
                        }
                    }
                    else if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Reset) && !isInReplay)
                    {
                        if (!OnMapScreen())
                        {
                            StartLevel();
                            EnterCountDown();
                        }
                        else if (currentLevelName.CompareTo("CrashCourse") == 0)
                        {
                            StartLevel();
                            ProgressRecord record = Progress.Instance.GetProgress();
                            record.TutorialStage = 1;
                            Progress.Instance.SubmitProgress(record);
                            gameState = GameState.Instructions;
                        }
                    }
                }
                else if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Ok) || controller[primaryPlayer].IsKeyPressed(ControllerItem.Pause))
                {
                    // Confirm exit to menu or exit to Arcade Dash Menu
                    if (OnMapScreen() && currentLevelName.CompareTo("CrashCourse") != 0)
                    {
                        quitConfirm = false;
                        Exit();
                    }
                    else
                    {
                        quitConfirm = false;
                        ReturnFromLevel();
                    }
                }
                else if (controller[primaryPlayer].IsKeyPressed(ControllerItem.Cancel))
                {
                    quitConfirm = false;
                    if (quitFromLinkZone)
                    {
                        quitFromLinkZone = false;
                        gameState = GameState.Playing;
                    }
                }
            }
            UpdateScreenText();
        }
    }
}
