/*
 * Drives the shared Game from GameFixture through rounds of each single-player mode, using the
 * fixture's key presses, frame steps, Collect and MeetEcho helpers. Enter marks the tutorial as
 * done, sets the unlock number, opens the level info and confirms it, going past the marketing
 * page when one appears, until the instructions show. Play goes on through the countdown to
 * Playing, and Finish collects five crystals and waits for LevelComplete, returning the level
 * time. The tests then check state, saved progress, high scores, replays and achievements. The
 * Game, Progress, HighScores and Achievements outlive a test, so tests set the progress they rely
 * on first.
 */
using System;
using System.Collections;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Echoes.Tests
{
    /// <summary>A round of each single-player mode through the real Game: level info, instructions, countdown, play, its end.</summary>
    [Collection("Game")]
    public class RoundTests
    {
        readonly GameFixture fixture;
        readonly Game game;

        public RoundTests(GameFixture fixture)
        {
            this.fixture = fixture;
            game = fixture.Game;
        }

        /// <summary>After the tutorial: Ok on the level info a link zone shows, past the trial's marketing page, Ok on the
        /// instructions, the countdown.</summary>
        void Play(string level, GameMode mode, int unlockAt)
        {
            Enter(level, mode, unlockAt);
            fixture.Press(Keys.Space);
            Assert.Equal(GameState.CountDown, game.GetState());
            // Until gets 300 as its bound; the countdown has to reach Playing within it or the
            // assertion fails.
            Assert.True(fixture.Until(() => game.GetState() == GameState.Playing, 300));
        }

        void Enter(string level, GameMode mode, int unlockAt)
        {
            ProgressRecord progress = Progress.Instance.GetProgress();
            // Submitted before ShowLevelInfo so the level info is opened with this stage already
            // in place.
            progress.TutorialStage = 4;
            Progress.Instance.SubmitProgress(progress);
            game.SetLevelUnlockNum(unlockAt);
            game.ShowLevelInfo(level, mode, unlockAt);
            fixture.Press(Keys.Space);
            // The branch lets Enter reach Instructions whether or not the marketing page comes up
            // after the level info.
            if (game.GetState() == GameState.Marketing)
            {
                fixture.Frames(61);
                fixture.Press(Keys.Space);
            }
            Assert.Equal(GameState.Instructions, game.GetState());
            Assert.Equal(level, game.GetLevelName());
        }

        [Fact]
        public void ArcadeLevelIsWonByCollectingEveryCrystalAndUnlocksTheNextLevel()
        {
            // Normal progress starts at 0, so finishing Dots is the first completion and overall
            // progress becomes exactly 1.
            Progress.Instance.GetProgress().SetModeProgress(GameMode.Normal, 0);
            Play("Dots", GameMode.Normal, 0);
            // Five collects finish these levels; the replay test also counts 5 collected crystals
            // at the end.
            for (int i = 0; i < 5; i++)
            {
                fixture.Collect();
            }
            Assert.Equal(GameState.Victory, game.GetState());
            Assert.True(fixture.Until(() => game.GetState() == GameState.LevelComplete, 200));
            Assert.Equal(1, Progress.Instance.GetProgress().GetOverallProgress());
            // The unlock is announced as an NA entry for CandyStore level 1.
            Assert.Contains(game.pendingAnouncement, a => a.type == AchievementType.NA && a.mode == GameMode.CandyStore && a.level == 1);
        }

        [Theory]
        [InlineData("Dots", GameMode.Deathwish)]
        [InlineData("Chains", GameMode.ShadowStalker)]
        public void DeathwishAndShadowStalkerLevelsAreWonLikeArcade(string level, GameMode mode)
        {
            // Both modes use unlock number -2 and no wait before collecting.
            Finish(level, mode, -2, 0);
        }

        [Fact]
        public void ShadowStalkerTakesACrystalOnTheFrameAfterTheLast()
        {
            // After the first collect, each pass moves player 0 onto an uncollected crystal whose
            // spawn score has been reached, steps one frame and expects the total to rise by one,
            // to 2 and then 3.
            Play("Chains", GameMode.ShadowStalker, -2);
            fixture.Collect();
            for (int i = 2; i <= 3; i++)
            {
                game.player[0].pos = game.crystalList.Find(c => !c.IsCollected() && c.GetScoreToSpawn() <= game.GetCrystalsCollected()).GetPos();
                fixture.Frames(1);
                Assert.Equal(i, game.GetTotalCrystalsCollected());
            }
        }

        /// <summary>Plays the level to its end after waiting the given frames, as far as the level complete screen.</summary>
        float Finish(string level, GameMode mode, int unlockAt, int wait)
        {
            Play(level, mode, unlockAt);
            fixture.Frames(wait);
            for (int i = 0; i < 5; i++)
            {
                fixture.Collect();
            }
            Assert.True(fixture.Until(() => game.GetState() == GameState.LevelComplete, 200));
            return game.GetLevelTime();
        }

        [Fact]
        public void AFinishedLevelsScoreIsSavedUnderThePlayersNameBestFirst()
        {
            // The second run waits 60 frames before collecting, so its level time is longer and
            // both times are saved for Dots.
            float fast = Finish("Dots", GameMode.Normal, 0, 0);
            float slow = Finish("Dots", GameMode.Normal, 0, 60);

            // A fresh HighScores built through its non-public constructor, not
            // HighScores.Instance, so the check sees what that constructor loads.
            var saved = (HighScores)Activator.CreateInstance(typeof(HighScores), true);
            var scores = saved.GetScoreList(GameMode.Normal, "Dots");
            // Scores are stored as formatted hundredths: a time of 12.34 seconds is looked up as
            // FormatTimeString(1234).
            int fastPos = scores.IndexOf(Game.FormatTimeString(fast * 100));
            int slowPos = scores.IndexOf(Game.FormatTimeString(slow * 100));
            // Passes only when both times are listed and the fast one comes first; a missing entry
            // gives -1 and fails either bound.
            Assert.InRange(fastPos, 0, slowPos - 1);
            Assert.Equal("Player 1", saved.GetNameList(GameMode.Normal, "Dots")[fastPos]);
            Assert.Equal("Player 1", saved.GetNameList(GameMode.Normal, "Dots")[slowPos]);
            // Faster than the shipped jewel par: the record takes the jewel trophy, which the level's link shows.
            Assert.Equal(0, saved.GetTrophyList(GameMode.Normal, "Dots")[fastPos]);
            Assert.Equal(0, Progress.Instance.GetProgress().GetHighestScoreAchieved(0));
        }

        [Fact]
        public void AFirstPlaceRunSavesItsReplayAndReplayPlaysItToTheLevelsEnd()
        {
            // Unlock number 1; highScorePos 0 means this run took first place, which is what saves
            // a replay.
            Finish("Chains", GameMode.Normal, 1, 0);
            Assert.Equal(0, game.highScorePos);
            // Tab on the level complete screen starts the replay of the run just played.
            fixture.Press(Keys.Tab);
            Assert.Equal(GameState.Replay, game.GetState());
            Assert.True(fixture.Until(() => game.GetState() == GameState.LevelComplete, 600));
            Assert.Equal(5, game.GetCrystalsCollected());

            fixture.Press(Keys.Space);
            // Space leaves the level complete screen, and Enter goes back through level info to
            // the instructions, where Tab plays the fastest run.
            Enter("Chains", GameMode.Normal, 1);
            fixture.Press(Keys.Tab);
            Assert.True(game.replayMan.IsReplayingFastest);
            // The best run ends where the level starts again, in the frame that takes the last crystal.
            int most = 0;
            Assert.True(fixture.Until(() =>
            {
                // Tracks the highest count seen on every step Until takes, since the count resets
                // when the level starts again.
                most = Math.Max(most, game.GetCrystalsCollected());
                return game.GetState() == GameState.Instructions;
            }, 600));
            Assert.Equal(4, most);
        }

        [Fact]
        public void ATrophyEarnedInARoundPopsUpAndTheNextStartShowsItInTheCabinet()
        {
            // Starts CoolCat at rank None, the same call AForcedTrophyIsSavedAtOnce uses to undo
            // its forced trophy, so the round's award shows as Bronze.
            Achievements.Instance.ForceAddAchievement(AchievementType.CoolCat, AchievementRank.None);
            Finish("Dots", GameMode.Normal, 0, 0);
            Assert.True(fixture.Until(() => game.PopUpTimer > 0 && game.popUpType == AchievementType.CoolCat, 400));
            Assert.Equal(AchievementRank.Bronze, game.popUpRank);

            // Restart gives a new Game, which fixture.Game now returns; the old game is no longer
            // used.
            fixture.Restart();
            Game next = fixture.Game;
            next.LoadLevel("AchievementMap", GameMode.Overworld);
            fixture.StepOn(z => z.Achievement == AchievementType.CoolCat);
            Assert.Equal(GameState.AchievementInfo, next.GetState());
            Assert.Equal(AchievementRank.Bronze, next.popUpRank);
            // The first Escape leaves the trophy info back to play on the map; the second leaves
            // the map for ModeMap.
            fixture.Press(Keys.Escape);
            Assert.Equal(GameState.Playing, next.GetState());
            fixture.Press(Keys.Escape);
            Assert.Equal("ModeMap", next.GetLevelName());
        }

        [Fact]
        public void AForcedTrophyIsSavedAtOnce()
        {
            Achievements.Instance.SaveData();
            Achievements.Instance.ForceAddAchievement(AchievementType.Champion, AchievementRank.Gold);
            // Each poll builds a fresh Achievements through the non-public constructor, so Gold
            // must come from what it loads within 60 steps.
            Assert.True(fixture.Until(() => ((Achievements)Activator.CreateInstance(typeof(Achievements), true)).GetAchievement(AchievementType.Champion) == AchievementRank.Gold, 60));
            // Puts Champion back to None so later tests do not start with it.
            Achievements.Instance.ForceAddAchievement(AchievementType.Champion, AchievementRank.None);
        }

        [Fact]
        public void AnEchoRecordsOneSnapshotForEachTime()
        {
            Play("Dots", GameMode.Normal, 0);
            var echo = new Echo();
            // The time 2 is given twice; the second snapshot at the same time must not add an
            // entry, so four calls leave 3.
            foreach (int second in new[] { 1, 2, 2, 3 })
            {
                echo.AddSnapshot(TimeSpan.FromSeconds(second), new Vector2(100 * second, 300), 0f, 100 * second);
            }
            // Reads the private snapshotList by reflection; renaming that field breaks this test.
            var snapshots = (IList)typeof(Echo).GetField("snapshotList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(echo);
            Assert.Equal(3, snapshots.Count);
        }

        [Fact]
        public void LosingEveryLifeIsGameOverAndResetRetries()
        {
            Play("Dots", GameMode.Normal, 0);
            // Each pass collects a crystal and then meets an echo; the lives checked before each
            // hit go 3, 2, 1, 0, so the fourth hit ends the game.
            for (int lives = 3; lives >= 0; lives--)
            {
                Assert.Equal(lives, game.player[0].GetLives());
                fixture.Collect();
                fixture.MeetEcho();
            }
            Assert.True(fixture.Until(() => game.GetState() == GameState.GameOver, 2));
            // R on the game over screen retries: back to the countdown with all 3 lives.
            fixture.Press(Keys.R);
            Assert.Equal(GameState.CountDown, game.GetState());
            Assert.Equal(3, game.player[0].GetLives());
        }

        [Fact]
        public void JackpotCyclesItsCrystalsUntilTheMinuteIsUp()
        {
            Play("JCandy", GameMode.CandyStore, 1);
            // The jackpot timer starts at 60 seconds, within 1.
            Assert.Equal(60f, game.candyStoreTimer, 1f);
            for (int i = 0; i < 5; i++)
            {
                fixture.Collect();
            }
            Assert.Equal(5, game.GetTotalCrystalsCollected());
            // Cuts the minute short so the end comes within 300 steps.
            game.candyStoreTimer = 0.1f;
            Assert.True(fixture.Until(() => game.GetState() == GameState.LevelComplete, 300));
        }

        [Fact]
        public void SurvivalEndsWhenItsTimeRunsOut()
        {
            Play("SBach", GameMode.Survival, 2);
            fixture.Collect();
            Assert.True(game.survivalTimer > 11f);
            // Cuts the survival timer short so LevelComplete comes within 30 steps, after which
            // the run must be in the survival score list.
            game.survivalTimer = 0.1f;
            Assert.True(fixture.Until(() => game.GetState() == GameState.LevelComplete, 30));
            Assert.NotEmpty(HighScores.Instance.GetScoreList(GameMode.Survival, "SBach"));
        }

        [Fact]
        public void ClockworkEndsAtTheFirstHit()
        {
            Play("CCrow", GameMode.Hippy, 3);
            fixture.Collect();
            fixture.Collect();
            fixture.MeetEcho();
            Assert.True(fixture.Until(() => game.GetState() == GameState.LevelComplete, 30));
        }

        [Fact]
        public void CooperativeStartsANewRoundThenEndsWhenBothPlayersAreHit()
        {
            Play("Together", GameMode.Cooperative, -1);
            fixture.Collect();
            fixture.Collect();
            // This Collect stops once Instructions shows: three crystals end the first round and
            // lead to a new one.
            fixture.Collect(() => game.GetState() == GameState.Instructions);
            fixture.Press(Keys.Space);
            Assert.True(fixture.Until(() => game.GetState() == GameState.Playing, 300));
            fixture.Collect();
            fixture.Collect();
            fixture.Collect();
            fixture.MeetEcho(1, 0);
            fixture.MeetEcho(2, 1);
            Assert.True(fixture.Until(() => game.GetState() == GameState.GameOver, 2));
        }

        [Fact]
        public void PauseResumesRestartsAndQuitsAfterConfirming()
        {
            Play("Chains", GameMode.Normal, 1);
            // Enter pauses and Space resumes; after a collect, Enter then R restarts the round, so
            // the count goes back to 0.
            fixture.Press(Keys.Enter);
            Assert.Equal(GameState.Pause, game.GetState());
            fixture.Press(Keys.Space);
            Assert.Equal(GameState.Playing, game.GetState());
            fixture.Collect();
            fixture.Press(Keys.Enter);
            fixture.Press(Keys.R);
            Assert.Equal(GameState.CountDown, game.GetState());
            Assert.Equal(0, game.GetTotalCrystalsCollected());
            fixture.Press(Keys.Enter);
            Assert.Equal(GameState.Pause, game.GetState());
            // Escape alone keeps the pause; quitting takes the Space that follows, which lands on
            // the map with its state Playing.
            fixture.Press(Keys.Escape);
            Assert.Equal(GameState.Pause, game.GetState());
            fixture.Press(Keys.Space);
            Assert.True(game.OnMapScreen());
            Assert.Equal(GameState.Playing, game.GetState());
        }
    }
}
