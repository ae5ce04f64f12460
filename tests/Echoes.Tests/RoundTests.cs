using System;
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
        static readonly FieldInfo EchoPos = typeof(Echo).GetField("pos", BindingFlags.NonPublic | BindingFlags.Instance);
        readonly GameFixture fixture;
        readonly Game game;

        public RoundTests(GameFixture fixture)
        {
            this.fixture = fixture;
            game = fixture.Game;
        }

        bool Until(Func<bool> done, int frames)
        {
            for (int i = 0; i < frames && !done(); i++)
            {
                fixture.Frames(1);
            }
            return done();
        }

        /// <summary>After the tutorial: Ok on the level info a link zone shows, past the trial's marketing page, Ok on the
        /// instructions, the countdown.</summary>
        void Play(string level, GameMode mode, int unlockAt)
        {
            ProgressRecord progress = Progress.Instance.GetProgress();
            progress.TutorialStage = 4;
            Progress.Instance.SubmitProgress(progress);
            game.SetLevelUnlockNum(unlockAt);
            game.ShowLevelInfo(level, mode, unlockAt);
            fixture.Press(Keys.Space);
            if (game.GetState() == GameState.Marketing)
            {
                fixture.Frames(61);
                fixture.Press(Keys.Space);
            }
            Assert.Equal(GameState.Instructions, game.GetState());
            Assert.Equal(level, game.GetLevelName());
            fixture.Press(Keys.Space);
            Assert.Equal(GameState.CountDown, game.GetState());
            Assert.True(Until(() => game.GetState() == GameState.Playing, 300));
        }

        /// <summary>Walks onto the next crystal that has appeared (until it is collected, or until done).</summary>
        void Collect(Func<bool> done = null)
        {
            int collected = game.GetTotalCrystalsCollected();
            Crystal crystal = game.crystalList.Find(c => !c.IsCollected() && c.GetScoreToSpawn() <= game.GetCrystalsCollected());
            Assert.True(Until(() =>
            {
                Vector2 way = crystal.GetPos() - game.player[0].pos;
                game.player[0].pos += way.Length() > 10 ? Vector2.Normalize(way) * 10 : way;
                return done != null ? done() : game.GetTotalCrystalsCollected() > collected;
            }, 120));
        }

        /// <summary>Stands where an echo is, until it runs into the player.</summary>
        void MeetEcho(int echoNum = -1, int playerNum = 0)
        {
            Echo echo = game.echoList[echoNum < 0 ? game.echoList.Count - 1 : echoNum];
            Assert.True(Until(() =>
            {
                game.player[playerNum].pos = (Vector2)EchoPos.GetValue(echo);
                return echo.GetState() == EchoState.Dead;
            }, 600));
        }

        [Fact]
        public void ArcadeLevelIsWonByCollectingEveryCrystalAndUnlocksTheNextLevel()
        {
            Progress.Instance.GetProgress().SetModeProgress(GameMode.Normal, 0);
            Play("Dots", GameMode.Normal, 0);
            for (int i = 0; i < 5; i++)
            {
                Collect();
            }
            Assert.Equal(GameState.Victory, game.GetState());
            Assert.True(Until(() => game.GetState() == GameState.LevelComplete, 200));
            Assert.Equal(1, Progress.Instance.GetProgress().GetOverallProgress());
            Assert.Contains(game.pendingAnouncement, a => a.type == AchievementType.NA && a.mode == GameMode.CandyStore && a.level == 1);
        }

        [Theory]
        [InlineData("Dots", GameMode.Deathwish)]
        [InlineData("Chains", GameMode.ShadowStalker)]
        public void DeathwishAndShadowStalkerLevelsAreWonLikeArcade(string level, GameMode mode)
        {
            Play(level, mode, -2);
            for (int i = 0; i < 5; i++)
            {
                Collect();
            }
            Assert.True(Until(() => game.GetState() == GameState.LevelComplete, 200));
        }

        [Fact]
        public void LosingEveryLifeIsGameOverAndResetRetries()
        {
            Play("Dots", GameMode.Normal, 0);
            for (int lives = 3; lives >= 0; lives--)
            {
                Assert.Equal(lives, game.player[0].GetLives());
                Collect();
                MeetEcho();
            }
            Assert.True(Until(() => game.GetState() == GameState.GameOver, 2));
            fixture.Press(Keys.R);
            Assert.Equal(GameState.CountDown, game.GetState());
            Assert.Equal(3, game.player[0].GetLives());
        }

        [Fact]
        public void JackpotCyclesItsCrystalsUntilTheMinuteIsUp()
        {
            Play("JCandy", GameMode.CandyStore, 1);
            Assert.Equal(60f, game.candyStoreTimer, 1f);
            for (int i = 0; i < 5; i++)
            {
                Collect();
            }
            Assert.Equal(5, game.GetTotalCrystalsCollected());
            game.candyStoreTimer = 0.1f;
            Assert.True(Until(() => game.GetState() == GameState.LevelComplete, 300));
        }

        [Fact]
        public void SurvivalEndsWhenItsTimeRunsOut()
        {
            Play("SBach", GameMode.Survival, 2);
            Collect();
            Assert.True(game.survivalTimer > 11f);
            game.survivalTimer = 0.1f;
            Assert.True(Until(() => game.GetState() == GameState.LevelComplete, 30));
            Assert.NotEmpty(HighScores.Instance.GetScoreList(GameMode.Survival, "SBach"));
        }

        [Fact]
        public void ClockworkEndsAtTheFirstHit()
        {
            Play("CCrow", GameMode.Hippy, 3);
            Collect();
            Collect();
            MeetEcho();
            Assert.True(Until(() => game.GetState() == GameState.LevelComplete, 30));
        }

        [Fact]
        public void CooperativeStartsANewRoundThenEndsWhenBothPlayersAreHit()
        {
            Play("Together", GameMode.Cooperative, -1);
            Collect();
            Collect();
            Collect(() => game.GetState() == GameState.Instructions);
            fixture.Press(Keys.Space);
            Assert.True(Until(() => game.GetState() == GameState.Playing, 300));
            Collect();
            Collect();
            Collect();
            MeetEcho(1, 0);
            MeetEcho(2, 1);
            Assert.True(Until(() => game.GetState() == GameState.GameOver, 2));
        }

        [Fact]
        public void PauseResumesRestartsAndQuitsAfterConfirming()
        {
            Play("Chains", GameMode.Normal, 1);
            fixture.Press(Keys.Enter);
            Assert.Equal(GameState.Pause, game.GetState());
            fixture.Press(Keys.Space);
            Assert.Equal(GameState.Playing, game.GetState());
            Collect();
            fixture.Press(Keys.Enter);
            fixture.Press(Keys.R);
            Assert.Equal(GameState.CountDown, game.GetState());
            Assert.Equal(0, game.GetTotalCrystalsCollected());
            fixture.Press(Keys.Enter);
            Assert.Equal(GameState.Pause, game.GetState());
            fixture.Press(Keys.Escape);
            Assert.Equal(GameState.Pause, game.GetState());
            fixture.Press(Keys.Space);
            Assert.True(game.OnMapScreen());
            Assert.Equal(GameState.Playing, game.GetState());
        }
    }
}
