/*
 * Drives the shared Game over the overworld maps that the player walks on. Stepping onto named
 * zones changes the level or opens level info, locked info, credits or marketing, and pressed keys
 * confirm or cancel. Tests set tutorial stage and Normal progress through Progress.Instance first,
 * so the locks see known values. Other tests check comma-culture level loading, that the screen
 * scale and the progress kept outside the trial survive a restart, and that passing the trial time
 * leads to the upsell. All tests share one Game, so most load a known map first instead of relying
 * on where the last test left off.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Echoes.Tests
{
    /// <summary>The menus are maps the player walks on: zones of the level XML lead to maps, level info and locked info.</summary>
    [Collection("Game")]
    public class GameMapTests
    {
        readonly GameFixture fixture;
        readonly Game game;

        /// <summary>
        /// xUnit hands every test of the Game collection the same fixture, so each test here drives
        /// one shared Game instance.
        /// </summary>
        public GameMapTests(GameFixture fixture)
        {
            this.fixture = fixture;
            game = fixture.Game;
        }

        /// <summary>
        /// The zones read their locks from the submitted progress record, so this stores the
        /// tutorial stage and Normal-mode progress through SubmitProgress before a map is loaded.
        /// </summary>
        void SetTutorialStage(int stage, int arcadeProgress)
        {
            ProgressRecord progress = Progress.Instance.GetProgress();
            progress.TutorialStage = stage;
            progress.SetModeProgress(GameMode.Normal, arcadeProgress);
            Progress.Instance.SubmitProgress(progress);
        }

        void StepOn(string zoneName)
        {
            fixture.StepOn(z => z.Name == zoneName);
        }

        [Fact]
        public void FromModeMapAnOpenLevelLinkShowsLevelInfoAndOkLoadsTheLevel()
        {
            SetTutorialStage(4, 0);
            game.LoadLevel("ModeMap", GameMode.Overworld);
            StepOn("AreaMap");
            Assert.Equal("AreaMap", game.GetLevelName());
            StepOn("Area1Map");
            Assert.Equal("Area1Map", game.GetLevelName());
            // With no Normal progress Dots is still open, so stepping on it shows level info
            // rather than locked info.
            StepOn("Dots");
            Assert.Equal(GameState.LevelInfo, game.GetState());

            // Space acts as Ok, and from level info it loads the level in Normal mode.
            fixture.Press(Keys.Space);
            Assert.Equal("Dots", game.GetLevelName());
            Assert.Equal(GameMode.Normal, game.GetMode());
        }

        [Fact]
        public void ALockedLinkShowsLockedInfoWithTheLevelToComplete()
        {
            SetTutorialStage(4, 0);
            game.LoadLevel("Area1Map", GameMode.Overworld);
            // With Normal progress 0, Chains is locked, so stepping on it opens locked info
            // instead of level info.
            StepOn("Chains");
            Assert.Equal(GameState.LockedInfo, game.GetState());
            Assert.Equal(1, game.GetNumUnlockTex(GameMode.Normal, 1));

            // Escape closes the locked info and leaves the player walking on Area1Map.
            fixture.Press(Keys.Escape);
            Assert.Equal(GameState.Playing, game.GetState());
            Assert.Equal("Area1Map", game.GetLevelName());
        }

        [Fact]
        public void ALevelsCollisionPointsLoadTheSameWhereCommasMarkDecimals()
        {
            // A GUID in the name keeps this level file apart from others in the shared temp
            // folder.
            string file = Path.Combine(Path.GetTempPath(), "echoes-level-" + Guid.NewGuid() + ".xml");
            File.WriteAllText(file, "<EchoesLevel><Collision><LineGroup><Point x=\"10.5\" y=\"20.25\" /><Point x=\"30\" y=\"40\" /></LineGroup></Collision></EchoesLevel>");
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Only the load runs under de-DE, and the culture is restored before the parsed
                // points are checked.
                game.level.LoadFromFile(file);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // The first point must keep its fractions exactly as written, 10.5 and 20.25.
            Assert.Equal(new Vector2(10.5f, 20.25f), game.level.lineGroups[0].GetPoint(0));
            // Reloading ModeMap replaces the bare test level, so later tests on the shared Game
            // start from a real map.
            game.LoadLevel("ModeMap", GameMode.Overworld);
        }

        [Fact]
        public void CancelOnAreaMapReturnsToModeMap()
        {
            SetTutorialStage(4, 0);
            game.LoadLevel("AreaMap", GameMode.Overworld);
            Assert.Equal("AreaMap", game.GetLevelName());

            fixture.Press(Keys.Escape);
            Assert.Equal("ModeMap", game.GetLevelName());
        }

        [Fact]
        public void TheTutorialStepsThroughItsStagesAndItsLastCrystalUnlocksArcade()
        {
            // With stage 0 and Normal progress -1, heading for AreaMap loads CrashCourse instead,
            // as checked below.
            SetTutorialStage(0, -1);
            game.LoadLevel("ModeMap", GameMode.Overworld);
            StepOn("AreaMap");
            Assert.Equal("CrashCourse", game.GetLevelName());
            // Stages 1 to 3 each show an instructions screen. Ok raises the stored stage by one,
            // so the level plays after three presses.
            for (int stage = 1; stage <= 3; stage++)
            {
                Assert.Equal(GameState.Instructions, game.GetState());
                Assert.Equal(stage, Progress.Instance.GetProgress().TutorialStage);
                fixture.Press(Keys.Space);
            }
            Assert.Equal(GameState.Playing, game.GetState());

            // ToArray iterates a copy, so the loop does not depend on the list staying unchanged
            // while crystals are collected. Each crystal gets up to 300 frames with the player
            // standing on it.
            foreach (Crystal crystal in game.crystalList.ToArray())
            {
                for (int i = 0; i < 300 && !crystal.IsCollected(); i++)
                {
                    game.player[0].pos = crystal.GetPos();
                    fixture.Frames(1);
                }
            }
            // The last crystal raises the stage to 4 while overall progress stays 0, and AreaMap
            // then loads as itself.
            Assert.Equal(4, Progress.Instance.GetProgress().TutorialStage);
            Assert.Equal(0, Progress.Instance.GetProgress().GetOverallProgress());

            game.LoadLevel("AreaMap", GameMode.Overworld);
            Assert.Equal("AreaMap", game.GetLevelName());
        }

        [Fact]
        public void TheTriggersMoveClockworkMapsCrystalAlongItsArc()
        {
            SetTutorialStage(4, 0);
            game.LoadLevel("ClockworkMap", GameMode.Overworld);
            // One frame runs before the start position is read, so the position comes from the
            // running map.
            fixture.Frames(1);
            Vector2 start = game.crystalList[0].GetPos();

            // A single press of E, one of the triggers, must move the crystal off its start.
            fixture.Press(Keys.E);
            Assert.NotEqual(start, game.crystalList[0].GetPos());
        }

        [Fact]
        public void TheShouldersOnOptionsMapScaleThePictureAndTheNextStartKeepsTheScale()
        {
            game.LoadLevel("ModeMap", GameMode.Overworld);
            StepOn("OptionsMap");
            Assert.Equal(GameMode.Options, game.GetMode());
            // R puts the scale at 1, so the steps below start from a known value rather than the
            // seeded 0.9.
            fixture.Press(Keys.R);
            Assert.Equal(1f, game.TVScreenScale);
            // Twenty frames of Q lower the scale by 0.05, a rate of 0.0025 per frame. Another 200
            // frames would reach 0.45 at that rate but stop at 0.7. Then 40 frames of E raise it
            // by 0.1 to 0.8.
            fixture.Hold(20, Keys.Q);
            Assert.Equal(0.95f, game.TVScreenScale, 3);
            fixture.Hold(200, Keys.Q);
            Assert.Equal(0.7f, game.TVScreenScale, 3);
            fixture.Hold(40, Keys.E);
            Assert.Equal(0.8f, game.TVScreenScale, 3);

            fixture.Press(Keys.Escape);
            Assert.Equal("ModeMap", game.GetLevelName());
            // Restart makes new stores that read what was saved, so 0.8 here shows the scale was
            // written on leaving options and replaced the seeded 0.9.
            fixture.Restart();
            Assert.Equal(0.8f, fixture.Game.TVScreenScale, 3);
        }

        [Fact]
        public void ProgressSurvivesARestartOnlyOutsideTheTrial()
        {
            // Progress is only kept outside the trial, so the trial is turned off here and turned
            // back on in finally.
            Guide.IsTrialMode = false;
            try
            {
                SetTutorialStage(4, 2);
                Progress.Instance.GetProgress().SetModeProgress(GameMode.Survival, 1);
                game.LoadLevel("ModeMap", GameMode.Overworld);
                fixture.Restart();
                Assert.Equal(4, Progress.Instance.GetProgress().TutorialStage);
                Assert.Equal(2, Progress.Instance.GetProgress().GetOverallProgress());
                Assert.Equal(1, Progress.Instance.GetProgress().GetModeProgress(GameMode.Survival));
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
            // With the trial back on, the next start reads tutorial stage 0 rather than the 4
            // saved above.
            fixture.Restart();
            Assert.Equal(0, Progress.Instance.GetProgress().TutorialStage);
        }

        [Fact]
        public void CreditsMapRollsTheCreditsOfCreditsXmlAndStartsThemAgainAtTheirEnd()
        {
            game.LoadLevel("ModeMap", GameMode.Overworld);
            StepOn("CreditsMap");
            Assert.Equal(GameState.Credits, game.GetState());
            // The credits screen and its Credits object sit in private fields, so they are read by
            // reflection.
            object screen = typeof(Game).GetField("m_credits", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            Credits credits = (Credits)screen.GetType().GetField("m_credits", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
            Title first = credits.m_titles[0];
            Assert.Equal("Code", first.Name);
            Assert.Equal("Sam Rivers", first.m_people[0].Name);

            // The first title moves up the screen each frame. Once its Y rises again after its
            // lowest point, the roll has started over. That must happen within 1500 frames while
            // the state stays Credits.
            float start = first.m_Position.Y;
            fixture.Frames(10);
            Assert.True(first.m_Position.Y < start);
            float lowest = start;
            Assert.True(fixture.Until(() =>
            {
                lowest = Math.Min(lowest, first.m_Position.Y);
                return first.m_Position.Y > lowest;
            }, 1500));
            Assert.Equal(GameState.Credits, game.GetState());

            fixture.Press(Keys.Escape);
            Assert.Equal("ModeMap", game.GetLevelName());
        }

        [Fact]
        public void MoreGamesStepsThroughTheMarketingPagesAndTellAFriendReturnsToTheMap()
        {
            game.LoadLevel("ModeMap", GameMode.Overworld);
            // These marketing zones are found by type and number, not by name: number 1 opens the
            // marketing pages, and number 2 leaves the player on ModeMap.
            fixture.StepOn(z => z.Type == Level.ZoneType.PlayerNumZone && z.Number == 1);
            Assert.Equal(GameState.ViewMarketing, game.GetState());
            FieldInfo page = typeof(Game).GetField("viewMarketingIndex", BindingFlags.NonPublic | BindingFlags.Instance);
            int shown = (int)page.GetValue(game);
            for (int i = 1; i <= 5; i++)
            {
                fixture.Press(Keys.Space);
                // The page index wraps modulo 5, so starting from page 3 the presses give 4, 0, 1,
                // 2, 3, and five presses end on the page first shown.
                Assert.Equal((shown + i) % 5, (int)page.GetValue(game));
            }
            fixture.Press(Keys.Escape);
            Assert.Equal(GameState.Playing, game.GetState());
            Assert.Equal("ModeMap", game.GetLevelName());

            fixture.StepOn(z => z.Type == Level.ZoneType.PlayerNumZone && z.Number == 2);
            Assert.Equal(GameState.Playing, game.GetState());
            Assert.Equal("ModeMap", game.GetLevelName());
        }

        [Fact]
        public void PastTheTrialTimeTheGamePausesForTheUpsellAndTheUnpaidMarketplaceKeepsTheTrial()
        {
            game.LoadLevel("ModeMap", GameMode.Overworld);
            // The game reads the trial time from the time it is fed: one update at seven minutes.
            typeof(Microsoft.Xna.Framework.Game).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(game, new object[] { new GameTime(TimeSpan.FromMinutes(7), TimeSpan.FromSeconds(1 / 60.0)) });
            // The next ordinary frame acts on the seven minutes fed above and pauses with the
            // trial-over message.
            fixture.Frames(1);
            Assert.Equal(GameState.Pause, game.GetState());
            Assert.Contains("TRIAL OVER", game.screenBox.text);

            fixture.Press(Keys.Space);
            Assert.Equal(GameState.Upsell, game.GetState());
            for (int page = 0; page < 3; page++)
            {
                // Each page waits two seconds before Ok moves on.
                fixture.Frames(125);
                fixture.Press(Keys.Space);
            }
            // After three pages the buy message shows, yet the state stays Upsell and the trial
            // stays on, because nothing was paid.
            Assert.Contains("Buy Echoes", game.moreBox.text);
            Assert.Equal(GameState.Upsell, game.GetState());
            Assert.True(Guide.IsTrialMode);
            // Restart replaces the Game left in the upsell, so the next test starts from a fresh
            // one.
            fixture.Restart();
        }
    }
}
