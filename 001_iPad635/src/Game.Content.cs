#region File Description
//-----------------------------------------------------------------------------
// Game.Content.cs
//
// This is the master file that contains most of the game's functionality.  This
// class contains all the game's entities, draws them and updates the game state 
// as necessary.
//-----------------------------------------------------------------------------
#endregion
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

#if WINDOWS_PHONE
using System.Windows;
#else
#endif
#endregion

namespace Echoes
{
    public partial class Game : Ixrero.IxreroGame
    {


        protected void RealLoadContent()
        {
            Tips.Add("Tip: Hold <Ok> to move slowly.");
            Tips.Add("Tip: Trouble getting top scores?\n" +
                     "Perhaps you're overthinking things.\n" +
                     "Play fast and trust your instincts.");
            Tips.Add("Tip: Echoes are slow creatures.\n" +
                     "If you find yourself cornered,\n" +
                     "run past quickly and you may\n" +
                     "survive brushing against one.");
            Tips.Add("Tip: Try not to stand still in a\n" +
                     "tight corridor.  You'll just end\n" +
                     "up blocked by that echo later.");
            Tips.Add("Tip: Sometimes you can save time\n" +
                     "by sacrificing a life, but choose\n" +
                     "wisely because you're trading\n" +
                     "away your safety net.");
            Tips.Add("Tip: Press <Replay> on the level complete\n" +
                     "screen to view a replay of your run.");
            Tips.Add("Tip: Press <Replay> on the level start\n" +
                     "screen to view a replay of the\n" +
                     "current fastest run.");
            Tips.Add("Tip: Trouble getting past a level?\n" +
                     "Perhaps you're rushing things.\n" +
                     "Slow down, consider your strategy.\n"  +
                     "You can always try for a high\n" +
                     "score later.");
            Tips.Add("Tip: Be decisive.  In Jackpot Mode,\n" +
                     "hesitating can end up costing more\n" +
                     "than the mistake you were afraid\n" +
                     "to make.");
            Tips.Add("Tip: Cut your losses.  If you must\n" +
                     "wait too long to reach a crystal,\n" +
                     "you're better off taking the hit\n" +
                     "and rebuilding your jackpot bonus.");
            Tips.Add("Tip: Before you start, consider your\n" +
                     "game plan.  Manage the level space\n" +
                     "as efficiently as possible.");
            Tips.Add("Tip: Don't give up because your time\n" +
                     "is almost out.  The Low Time Bonus\n" +
                     "Multiplier gives you the chance to\n" +
                     "go out in glory.");
            Tips.Add("Tip: To increase your chance of a\n" +
                     "long chain, try not to kill any\n" +
                     "echoes until there are lots on\n" +
                     "screen at once.");
            Tips.Add("Tip: If there aren't many echoes on\n" +
                     "screen, try to line them up for a\n" +
                     "Screen Clear Bonus.");
            Tips.Add("Tip: The time bonus from crystals\n" +
                     "gradually diminishes, so at the\n" +
                     "start of the level, grab them\n" +
                     "as fast as you can.");
            Tips.Add("Tip: Relax.  There's no need to jump\n" +
                     "out of your skin every time you hit\n" +
                     "an echo...");
            Tips.Add("Tip: Take your time.  In this mode\n" +
                     "you can think about things for\n" +
                     "as long as you want.");
            Tips.Add("Tip: The shoulder buttons are\n" +
                     "analogue.  A lighter press will\n" +
                     "move the echoes more slowly.");
            Tips.Add("Tip: For a tense, skill-based\n" +
                     "challenge, try Gauntlet Mode.");
            Tips.Add("Tip: For a hectic battle of\n" +
                     "see-sawing odds, try Tug-O-War\n" +
                     "Mode.");
            Tips.Add("Tip: For a race that balances wits\n" +
                     "and speed, try Bounty Mode.");
            Tips.Add("Tip: Make life harder for your\n" +
                     "oponent by pushing them into\n" +
                     "harm's way.");
            Tips.Add("Tip: In a well matched duel,\n" +
                     "powerups make all the difference.");
            Tips.Add("Tip: When you have a moment,\n" +
                     "return to the main screen to\n" +
                     "check out the bonus modes\n" +
                     "you have unlocked.");
            Tips.Add("Tip: Every trophy comes in Bronze,\n" +
                     "Silver, Gold and Ixrero ranks.\n" +
                     "Can you get every trophy up to\n" +
                     "the highest rank?");
            Tips.Add("Tip: You can enter your trophy\n" +
                     "cabinet from the main screen.\n" +
                     "Move onto a trophy to see what\n" +
                     "you need to win the next rank.");
            Tips.Add("If you like Echoes, why not\n" +
                     "check out the Ixrero\n" +
                     "website:\n" +
                     "\n" +
                     "       www.studio.example");
            Tips.Add("If you love Echoes, please\n" +
                     "tell your friends.");
            Tips.Add("RASKULLS IS COMING...");
            Tips.Add("Tip: Stop slouching!\n" +
                     "You'll damage your back.");
            Tips.Add("Tip: Echoes is good practice for\n" +
                     "real life.  Go to a shopping centre\n" +
                     "and observe how skillfully you\n" +
                     "now weave through the crowd.");
            Tips.Add("There once was a school girl named Charlie,\n" +
                     "Who had a seizure while studying Dali,\n" +
                     "She slipped into the Heart,\n" +
                     "Of a world made of Art,\n" +
                     "Which she thought was totally Gnarly.");

            // Adjust horizontal alignment for wider resolutions.
            float extendedHorizArea = GraphicsDevice.Viewport.AspectRatio * 600f;
            int hHorizDelta = (int)((extendedHorizArea - 800f) / 2);

            textArea = new Rectangle(defaultTextArea.X - hHorizDelta, defaultTextArea.Y, defaultTextArea.Width + hHorizDelta * 2, defaultTextArea.Height);
            textBGArea = new Rectangle(defaultTextBGArea.X - hHorizDelta, defaultTextBGArea.Y, defaultTextBGArea.Width + hHorizDelta * 2, defaultTextBGArea.Height);

            ScreenEffects = new ScreenEffectManager(GraphicsDevice);
            ScreenTransitionEffects = new ScreenTransitionEffectManager(GraphicsDevice);

            replayMan = new ReplayManager();

            HUDbottom = Content.Load<Texture2D>("Textures\\HUD_Corner_Others");
            HUDtop = Content.Load<Texture2D>("Textures\\HUD_Corner_TopLeft");
            HUDtime = Content.Load<Texture2D>("Textures\\HUD_Corner_Time");
            HUDhelp = Content.Load<Texture2D>("Textures\\HUD_HelpBox_Med");
            HUDoptions = Content.Load<Texture2D>("Textures\\HUD_HelpBox_Opt");
            HUDspaceLarge = Content.Load<Texture2D>("Textures\\HUD_Spacebar_Large");
            HudPopUp = Content.Load<Texture2D>("Textures\\HUD_PopUpBox");

            levelNameBox = new TextBox();
            levelNameBox.font = font;
            levelNameBox.imgFont = imgFont;
            levelNameBox.maxSize.Y = 35f;
            levelNameBox.text = null;
            levelNameBox.position = new Vector2(textArea.Left - 10, textArea.Top);
            levelNameBox.bgPosition = new Vector2(textBGArea.Left, textBGArea.Top);
            levelNameBox.txtColour = txtColour;
            levelNameBox.bkgColour = bkgColour;
            levelNameBox.bgTexture = HUDtop;

            profileNameBox = new TextBox();
            profileNameBox.font = font;
            profileNameBox.imgFont = imgFont;
            profileNameBox.maxSize.Y = 35f;
            profileNameBox.text = null;
            profileNameBox.scale = 0.9f;
            profileNameBox.alignment = TextBox.Alignment.Bottom | TextBox.Alignment.Left;
            profileNameBox.position = new Vector2(textArea.Left - 10, textArea.Bottom);
            profileNameBox.bgPosition = new Vector2(textBGArea.Left, textBGArea.Bottom);
            profileNameBox.txtColour = txtColour;
            profileNameBox.bkgColour = bkgColour;
            profileNameBox.bgTexture = HUDtop;
            profileNameBox.effect = SpriteEffects.FlipVertically;
            profileNameBox.bgFlip = true;

            scoreBox = new TextBox();
            scoreBox.font = font;
            scoreBox.imgFont = imgFont;
            scoreBox.maxSize.Y = 35f;
            scoreBox.alignment = TextBox.Alignment.Top | TextBox.Alignment.Right;
            scoreBox.position = new Vector2(textArea.Right + 10, textArea.Top);
            scoreBox.bgPosition = new Vector2(textBGArea.Right, textBGArea.Top);
            scoreBox.txtColour = txtColour;
            scoreBox.bkgColour = bkgColour;
            scoreBox.bgTexture = HUDbottom;
            scoreBox.effect = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
            scoreBox.bgFlip = true;

            timeBox = new TextBox();
            timeBox.font = font;
            timeBox.imgFont = imgFont;
            timeBox.minSize.X = 124f;
            timeBox.maxSize.Y = 35f;
            timeBox.alignment = TextBox.Alignment.Bottom | TextBox.Alignment.Left;
            timeBox.position = new Vector2(textArea.Left - 10, textArea.Bottom);
            timeBox.bgPosition = new Vector2(textBGArea.Left, textBGArea.Bottom);
            timeBox.txtColour = txtColour;
            timeBox.bkgColour = bkgColour;
            timeBox.bgTexture = HUDtime;

            screenBox = new TextBox();
            screenBox.font = font;
            screenBox.imgFont = imgFont;
            screenBox.minSize.X = 600f;
            screenBox.minSize.Y = 300f;
            screenBox.alignment = TextBox.Alignment.CenterH | TextBox.Alignment.CenterV;

            screenPos = new Vector2(textArea.Left + (textArea.Right - textArea.Left) / 2, textArea.Top + (textArea.Bottom - textArea.Top) / 2);
            optionsPos = new Vector2(screenPos.X + 90f, screenPos.Y);
            screenBox.position = screenPos;
            screenBGPos = new Vector2(textBGArea.Left + (textBGArea.Right - textBGArea.Left) / 2, textBGArea.Top + (textBGArea.Bottom - textBGArea.Top) / 2);
            optionsBGPos = new Vector2(screenBGPos.X + 90f, screenBGPos.Y);
            screenBox.bgPosition = screenBGPos;
            screenBox.txtColour = txtColour;
            screenBox.bkgColour = bkgColour;
            screenBox.bgTexture = HUDhelp;

            bigMoreBox = new TextBox();
            bigMoreBox.font = font;
            bigMoreBox.imgFont = imgFont;
            bigMoreBox.minSize.X = 400f;
            bigMoreBox.minSize.Y = 35f;
            bigMoreBox.alignment = TextBox.Alignment.CenterH | TextBox.Alignment.Bottom;
            bigMoreBox.position = moreBoxDefaultPos;
            bigMoreBox.bgPosition = new Vector2(textBGArea.Left + (textBGArea.Right - textBGArea.Left) / 2, textArea.Bottom);
            bigMoreBox.txtColour = txtColour;
            bigMoreBox.bkgColour = bkgColour;
            bigMoreBox.bgTexture = HUDspaceLarge;

            lifeBox = new TextBox();
            lifeBox.font = font;
            lifeBox.imgFont = imgFont;
            lifeBox.text = "";
            lifeBox.minSize.X = 124f;
            lifeBox.minSize.Y = 35f;
            lifeBox.alignment = TextBox.Alignment.Bottom | TextBox.Alignment.Right;
            lifeBox.position = new Vector2(textArea.Right + 10, textArea.Bottom);
            lifeBox.bgPosition = new Vector2(textBGArea.Right, textBGArea.Bottom);
            lifeBox.txtColour = txtColour;
            lifeBox.bkgColour = bkgColour;
            lifeBox.bgTexture = HUDbottom;
            lifeBox.effect = SpriteEffects.FlipHorizontally;
            lifeBox.bgFlip = true;

            winBox = new TextBox();
            winBox.font = font;
            winBox.imgFont = imgFont;
            winBox.text = "";
            winBox.minSize.X = 124f;
            winBox.minSize.Y = 35f;
            winBox.alignment = TextBox.Alignment.CenterH | TextBox.Alignment.Bottom;
            winBox.position = new Vector2(textArea.Right, textArea.Bottom);
            winBox.txtColour = txtColour;
            winBox.bkgColour = bkgColour;
            winBox.bgTexture = HUDbottom;

            lifeTexture = Content.Load<Texture2D>("Textures\\Life");

            gameOverTexture = Content.Load<Texture2D>("Textures\\GameOver");
            levelCompleteTexture = Content.Load<Texture2D>("Textures\\Complete");
            titleTexture = Content.Load<Texture2D>("Textures\\Title");

            separatorTexture = Content.Load<Texture2D>("Textures\\HUD_Highscore_Bar");
            arrowTexture = Content.Load<Texture2D>("Textures\\HUD_Arrow");
            trophyTexture = Content.Load<Texture2D>("Textures\\JewellTrophy");

            ropeTexture = Content.Load<Texture2D>("Textures\\Rope");

            replayTexture = Content.Load<Texture2D>("Textures\\HUD_Replay");

            blackTexture = Content.Load<Texture2D>("Textures\\black");

			uiTimerTexture = Content.Load<Texture2D>("Textures\\UITime");
			uiCrystalTexture = Content.Load<Texture2D>("Textures\\UICrystal");
            uiJackpotTexture = Content.Load<Texture2D>("Textures\\UIJackpot");
			uiSurvivalTexture = Content.Load<Texture2D>("Textures\\UISurvival");

            uiClockworkTexture = Content.Load<Texture2D>("Textures\\UIClockwork");

            winTexture = new List<Texture2D>();
            winTexture.Add(Content.Load<Texture2D>("Textures\\PlayerHatYellow"));
            winTexture.Add(Content.Load<Texture2D>("Textures\\PlayerHatRed"));
            winTexture.Add(Content.Load<Texture2D>("Textures\\PlayerHatGreen"));
            winTexture.Add(Content.Load<Texture2D>("Textures\\PlayerHatPurple"));

            instructionTexture = new List<Texture2D>();
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\Crystal6"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\EchoHat"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\Life"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\PU_PulseRing"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\PU_Extralife"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\SafeZone_Sml"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\PU_CrystalMagnet"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\PU_TimeFreeze"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\PU_PlayerGhost"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\PU_Shrink"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\Crystal_PulseRing"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\Crystal_ExtraLife"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\Crystal_Magnet"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\Crystal_Time"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\Crystal_Blades"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\Crystal_Shrink"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\PU_Secret"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\Crystal_Secret"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\Tracker"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\FreshTrail"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\TutorialTrail"));
            instructionTexture.Add(Content.Load<Texture2D>("Textures\\PlayerHat"));

            countdownTexture = new List<Texture2D>();
            countdownTexture.Add(Content.Load<Texture2D>("Textures\\Countdown_1"));
            countdownTexture.Add(Content.Load<Texture2D>("Textures\\Countdown_2"));
            countdownTexture.Add(Content.Load<Texture2D>("Textures\\Countdown_3"));
            
            marketingTexture = new List<Texture2D>();
            marketingTexture.Add(Content.Load<Texture2D>("Textures\\Marketing\\HBF_Blastoff"));
            marketingTexture.Add(Content.Load<Texture2D>("Textures\\Marketing\\HBF_Thrusts"));
            marketingTexture.Add(Content.Load<Texture2D>("Textures\\Marketing\\HBF_Zombies"));
            marketingTexture.Add(Content.Load<Texture2D>("Textures\\Marketing\\Raskulls01"));
            marketingTexture.Add(Content.Load<Texture2D>("Textures\\Marketing\\Raskulls02"));

            upsellTexture = new List<Texture2D>();
            upsellTexture.Add(Content.Load<Texture2D>("Textures\\Marketing\\LeafSell"));
            upsellTexture.Add(Content.Load<Texture2D>("Textures\\Marketing\\ShipSell"));
            upsellTexture.Add(Content.Load<Texture2D>("Textures\\Marketing\\CheeseSell"));            

			miniTextures = new List<Texture2D>();
            for (int i = 0; i < 32; i++)
            {
				miniTextures.Add(Content.Load<Texture2D>("Textures\\Minis\\MiniA" + (i + 1).ToString()));
            }
            for (int i = 0; i < 8; i++)
            {
				miniTextures.Add(Content.Load<Texture2D>("Textures\\Minis\\MiniJ" + (i + 1).ToString()));
            }
            for (int i = 0; i < 8; i++)
            {
				miniTextures.Add(Content.Load<Texture2D>("Textures\\Minis\\MiniS" + (i + 1).ToString()));
            }
            for (int i = 0; i < 8; i++)
            {
				miniTextures.Add(Content.Load<Texture2D>("Textures\\Minis\\MiniC" + (i + 1).ToString()));
            }
            for (int i = 0; i < 8; i++)
            {
                miniTextures.Add(Content.Load<Texture2D>("Textures\\Minis\\MiniM" + (i + 1).ToString()));
            }

            lockTexture = Content.Load<Texture2D>("Textures\\Lock");
            trialLockTexture = Content.Load<Texture2D>("Textures\\TrialLock");

            level.LoadContent();
            for (int iPlayer = 0; iPlayer < player.Count; iPlayer++)
            {
                player[iPlayer].LoadContent();
            }
            Crystal.LoadContent();
            Echo.LoadContent();
            PulseRing.LoadContent();
            Crack.LoadContent();
            Flyer.LoadContent();
            Achievements.LoadContent();
            Zone.LoadContent();
            SafeZone.LoadContent();
            level.Init();
            if (player.Count > 0)
                player[0].Init(400f, 300f, true, primaryPlayer);
            if (player.Count > 1)
                player[1].Init(400f, 300f, true, secondaryPlayer);
        }

        protected override void UnloadContent()
        {
            if (HUDbottom != null)
                HUDbottom.Dispose();

            if (HUDtime != null)
                HUDtime.Dispose();

            if (HUDtop != null)
                HUDtop.Dispose();

            if (HUDhelp != null)
                HUDhelp.Dispose();

            if (HUDspace != null)
                HUDspace.Dispose();

            level.UnloadContent();
            for (int iPlayer = 0; iPlayer < player.Count; iPlayer++)
            {
                player[iPlayer].UnloadContent();
            }
            Crystal.UnloadContent();
            Echo.UnloadContent();
            PulseRing.UnloadContent();
            Crack.UnloadContent();
            Flyer.UnloadContent();
            Achievements.UnloadContent();
            SafeZone.UnloadContent();
            Zone.UnloadContent();

            
        }
        public void StartProgresser(string filename)
        {
            gameState = GameState.LevelSelect;
            progress = new LevelProgresser(filename);
            currentLevel = 0;
            level.LoadFromFile("Content\\Levels\\" + progress.Levels[currentLevel].File);
            levelNameBox.text = progress.Levels[currentLevel].Name;
            StartLevel();
        }

        public bool OnMapScreen()
        {
            return ((mode == GameMode.Overworld) || (mode == GameMode.Credits) || (mode == GameMode.Options));
        }

        public void ClearAllParticles()
        {
            TimeSpan clear = new TimeSpan(0, 0, 5);
            Particles.Update(new GameTime(clear, clear));
            UIParticles.Update(new GameTime(clear, clear));
            Particles.ClearParticles();
            UIParticles.ClearParticles();
        }

        public void StartLevel()
        {
            ClearAllParticles();
            replayMan.ClearSnapshots();
            // Player ghost powerup - none active by default.
            GhostedPlayer = 255;

            // Time freeze powerup - none active by default.
            FreezeTimer = 0f;
            UnfrozenPlayer = 0;

            // Player visible always
            PopUpTimer = 0f;

            // Reset win screen bounce.
            trophyBounceTimer = 0f;

            crystalsCollected = 0;
            totalCrystalsCollected = 0;
            totalCrystalsSpawned = 0;
            // This will be updated properly once we know the win conditions, therefore initialised to a reasonable middling value.
            currentTrophyRatio = 0.5f;

            // Build the straightened trails.
            TrailGroup = new TrailGroup();

            // Clockmap time is cumulative.
            clockworkMapTime = 0;

            if ((gameState != GameState.Instructions) && (gameState != GameState.Playing) && (gameState != GameState.Credits) && (gameState != GameState.GameOver))
            {
                coopRound = 0;
            }

            SaveAllData();
            totalCrystalCount = 0;
            crystalList.Clear();
            droppedCrystalList.Clear();

            ProgressRecord p = Progress.Instance.GetProgress();
            foreach (Level.CrystalMarker cm in level.crystalMarkers)
            {
                crystalList.Add(new Crystal((int)cm.position.X, (int)cm.position.Y, cm.CreateAfter, cm.Power, false));
                if (crystalList[crystalList.Count - 1].GetPowerupType() == PowerupType.Secret)
                {
                    int crystalNum = -1;
                    if (currentLevelName.CompareTo("CreditsMap") == 0)
                        crystalNum = 0;
                    if (currentLevelName.CompareTo("MMandelbrot") == 0)
                        crystalNum = 1;
                    if (currentLevelName.CompareTo("ClockworkMap") == 0)
                        crystalNum = 2;
                    if (crystalNum >= 0 && !p.GetSecretCollected(crystalNum))
                        crystalList[crystalList.Count - 1].SetSecretCrystalNumber(crystalNum);
                    else if (crystalNum == 0)
                        crystalList[crystalList.Count - 1].SetPowerupType(PowerupType.MultiRing);
                    else
                        crystalList.RemoveAt(crystalList.Count - 1);
                }
                else
                {
                    totalCrystalCount++;
                }
                
            }

            zoneList.Clear();
            foreach (Level.ZoneMarker zm in level.zoneMarkers)
            {
                switch (zm.Type)
                {
                    case Level.ZoneType.LinkZone:
                        zoneList.Add(new LinkZone(zm.Position, zm.Radius, zm.Name, zm.Mode, zm.Number));
                        break;
                    case Level.ZoneType.AchievementZone:
                        zoneList.Add(new AchievementZone(zm.Position, zm.Radius, zm.Achievement));
                        break;
                    case Level.ZoneType.PlayerNumZone:
                        zoneList.Add(new PlayerNumZone(zm.Position, zm.Radius, zm.Number));
                        break;
                    case Level.ZoneType.MultiplayerModeZone:
                        zoneList.Add(new MultiplayerModeZone(zm.Position, zm.Radius, zm.MultiplayerMode));
                        break;
                    case Level.ZoneType.SafeZone:
                    default:
                        zoneList.Add(new SafeZone(zm.Position, zm.Radius));
                        break;
                }
            }

            echoList.Clear();
            pulseRingList.Clear();
            crackList.Clear();
            flyerList.Clear();
            riserList.Clear();
            

            
            // Enable/disable extra players.

            if (mode == GameMode.Multiplayer || mode == GameMode.Cooperative)
            {
                if (level.playerMarkers.Count > 1)
                {
                    player[0].Init(level.playerMarkers[1].position, true, primaryPlayer);
                }
                if (level.playerMarkers.Count > 2)
                {
                    player[1].Init(level.playerMarkers[2].position, true, secondaryPlayer);
                }
            }
            else if (!OnMapScreen())
            {
                if (level.playerMarkers.Count > 0)
                {
                    player[0].Init(level.playerMarkers[0].position, true, primaryPlayer);
                }
            }
            else
            {
                player[0].Reset();
                player[1].Reset();
                player[0].pos = lastOverworldPos;

                for (int iPlayer = 0; iPlayer < GetNumPlayers(); iPlayer++)
                {
                    if (!player[iPlayer].IsOutOfGame())
                    {
                        for (int iZone = 0; iZone < GetNumZones(); iZone++)
                        {
                            // subtle tweak to the beef on the HitTest here.  This next line makes the hit dimensions of the player about the same as the hit area of the zones.  We had reports that these were too fuzzy.
                            float playerRadius = 21f * player[iPlayer].GetPlayerScale() * player[iPlayer].GetHatScale();
                            float zoneRadius = zoneList[iZone].GetRadius();

                            if (TestCollision(player[iPlayer].pos, playerRadius, zoneList[iZone].GetPos(), zoneRadius))
                            {
                                if (zoneList[iZone].GetType() == typeof(LinkZone))
                                {
                                    ((LinkZone)zoneList[iZone]).active = true;
                                }
                            }
                        }
                    }
                }

            }

            levelTime = TimeSpan.Zero;
            totalLevelTime = TimeSpan.Zero;
            echoLevelTime = TimeSpan.Zero;

            if (mode == GameMode.Survival)
            {
                survivalTimer = BASE_SURVIVAL_TIME;
            }
            if (mode == GameMode.CandyStore)
            {
                candyStoreTimer = BASE_CANDY_STORE_TIME;
            }
            if (mode == GameMode.Multiplayer && multiplayerType == MultiplayerType.BOUNTY)
            {
                bountyTimer = BASE_BOUNTY_TIME;
            }

            if (mode == GameMode.Overworld)
            {
                if ((currentSong == null) || (currentLevelName.CompareTo("ModeMap") != 0))
                {
                    String song = GetSongForMode(currentLevelName);
                    if (song != null)
                    {
                        if (currentSong != null && currentSong.Name != song)
                        {
                            if (currentSong.IsPlaying)
                                currentSong.Stop(AudioStopOptions.AsAuthored);
                            currentSong = null;
                        }
                        if (currentSong == null)
                        {
                            currentSong = soundBank.GetCue(song);
                            currentSong.Play();
                        }
                    }
                }
            }
            // only override the song speed when going into a new level - that way the Fever song plays at main speed on the level complete screen
            if (currentSong != null)
            {
                currentSong.SetVariable("MusicPitch", 0f);
            }
        }

        private String GetSongForMode(string levelName)
        {
            if (levelName == null)
                return "Trance song";
            switch(levelName)
            {
                case "ModeMap":
                case "AreaMap":
                    return "Trance song";
                case "SurvivalMap":
                    return "Bach fugue";
                case "JackpotMap":
                case "ClockworkMap":
                    return "Funky club song";
                case "NumPlayersMap":
                case "MultiplayerMap":
                    return "Multiplayer";
                default:
                    return null;
            }
        }

        public void GameOver ()
        { 
            if (currentSong != null)
            {
                currentSong.SetVariable("MusicPitch", 0f);
            }

            gameState = GameState.GameOver;
            gameOverTimer = GAME_OVER_TIME;

            if (mode != GameMode.Multiplayer)
            {
                foreach (Echo echo in echoList)
                {
                    echo.OnGameOver();
                }
                for (int iPlayer = 0; iPlayer < GetNumPlayers(); iPlayer++)
                    player[iPlayer].OnGameOver();
            }
            switch (mode)
            {
                case GameMode.CandyStore:
                case GameMode.Hippy:
                case GameMode.Survival:
                    LevelComplete();
                    break;
                default:
                    break;
            }
        }
    }
}
