using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Echoes.Tests
{
    /// <summary>Duel through the real Game: the second player signs in on the multiplayer maps, the duel type is chosen
    /// on MultiplayerSelectMap, and a round on MultiplayerMap's first level is played to its winner.</summary>
    [Collection("Game")]
    public class MultiplayerTests
    {
        readonly GameFixture fixture;
        readonly Game game;

        public MultiplayerTests(GameFixture fixture)
        {
            this.fixture = fixture;
            game = fixture.Game;
        }

        /// <summary>The duel levels are past the trial's lock: this run turns the trial off by its own call, and has
        /// played Arcade far enough for the first duel level. Walks the way in, up to the round.</summary>
        void Duel(MultiplayerType type)
        {
            // Each test puts this back to true in its finally block, because every test in the
            // collection shares one game.
            Guide.IsTrialMode = false;
            ProgressRecord progress = Progress.Instance.GetProgress();
            // Tutorial stage 4 counts the tutorial as done, and Normal progress 4 is the Arcade
            // progress the first duel level needs.
            progress.TutorialStage = 4;
            progress.SetModeProgress(GameMode.Normal, 4);
            Progress.Instance.SubmitProgress(progress);
            game.LoadLevel("ModeMap", GameMode.Overworld);
            fixture.StepOn(z => z.Name == "NumPlayersMap");
            // Stepping on NumPlayersMap signs the second player in, under the default name.
            Assert.Equal("Player 2", game.GetPlayerName(1));
            fixture.StepOn(z => z.Name == "MultiplayerSelectMap");
            fixture.StepOn(z => z.MultiplayerMode == type && z.Type == Level.ZoneType.MultiplayerModeZone);
            Assert.Equal(type, Progress.Instance.GetProgress().MultiplayerMode);
            // Escape leaves the select map once the type is chosen. The progress record checked
            // above keeps the type.
            fixture.Press(Keys.Escape);
            fixture.StepOn(z => z.Name == "NumPlayersMap");
            fixture.StepOn(z => z.Name == "MultiplayerMap");
            fixture.StepOn(z => z.Name == "MMandelbrot");
            Assert.Equal(GameState.LevelInfo, game.GetState());
            fixture.Press(Keys.Space);
            Assert.Equal(GameState.Instructions, game.GetState());
            fixture.Press(Keys.Space);
            Assert.True(fixture.Until(() => game.GetState() == GameState.Playing, 300));
        }

        /// <summary>Whether the round's game-over screen names the first player as the winner.</summary>
        bool FirstPlayerWins()
        {
            // This is false if game over does not come within the limit, so a stalled round fails
            // the test instead of hanging it.
            return fixture.Until(() => game.GetState() == GameState.GameOver, 600) && game.screenBox.text.Contains("Player 1 WINS!!!");
        }

        [Fact]
        public void ABountyRoundEndsWithTheMostCrystalsWinningAndTheWinIsKept()
        {
            try
            {
                Duel(MultiplayerType.BOUNTY);
                // Reading the stats first lets the test check for a rise of one, whatever earlier
                // runs saved.
                MultiplayerStatsRecord before = MultiplayerStats.Instance.GetMultiplayerStats("Bounty", "MMandelbrot");
                int games = before.NumGames, wins = before.YellowWins;
                for (int i = 0; i < 3; i++)
                {
                    fixture.Collect();
                }
                // The score read next must be settled: no flyers are left and the first player is
                // back in play.
                Assert.True(fixture.Until(() => game.flyerList.Count == 0 && game.player[0].GetState() == PlayerState.Playing, 300));
                int score = game.player[0].GetScore();

                // A death in Bounty drops a crystal, which the other player takes while the first steps off it.
                fixture.MeetEcho(game.echoList.FindIndex(e => e.IsActive()), 0);
                Assert.Equal(score - 1, game.player[0].GetScore());
                Assert.True(fixture.Until(() =>
                {
                    // Each frame the first player is held 100 units below the crystal, so only the
                    // second player touches it.
                    game.player[0].pos = game.droppedCrystalList[0].GetPos() + new Vector2(0, 100);
                    game.player[1].pos = game.droppedCrystalList[0].GetPos();
                    return game.player[1].GetScore() == 1;
                }, 120));

                // This cuts the round short while the first player leads 2 to 1 (3 collected, less
                // 1 dropped).
                game.bountyTimer = 0.1f;
                Assert.True(FirstPlayerWins());
                // These frames give the save time to finish before it is read back.
                fixture.Frames(90);
                // A fresh instance made through the non-public constructor reads what was saved,
                // not the Instance in memory.
                var saved = (MultiplayerStats)Activator.CreateInstance(typeof(MultiplayerStats), true);
                MultiplayerStatsRecord after = saved.GetMultiplayerStats("Bounty", "MMandelbrot");
                Assert.Equal(games + 1, after.NumGames);
                Assert.Equal(wins + 1, after.YellowWins);

                fixture.Press(Keys.Space);
                Assert.Equal(GameState.CountDown, game.GetState());
                // Space starts the round again with the bounty timer back at 60.
                Assert.Equal(60f, game.bountyTimer);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void ATugOWarRoundIsWonByPullingTheRopeToOneSide()
        {
            try
            {
                Duel(MultiplayerType.TUG_O_WAR);
                // Each crystal one player takes pulls the other's score down by one.
                for (int i = 0; i < 10 && game.GetState() == GameState.Playing; i++)
                {
                    int taken = game.GetTotalCrystalsCollected();
                    // Each Collect waits until the total rises or the round ends, so the loop
                    // stops at the winning pull.
                    fixture.Collect(() => game.GetTotalCrystalsCollected() > taken || game.GetState() != GameState.Playing);
                }
                // The two scores always cancel out.
                Assert.Equal(-game.player[0].GetScore(), game.player[1].GetScore());
                Assert.True(FirstPlayerWins());
                // Escape from game over goes back to the multiplayer map.
                fixture.Press(Keys.Escape);
                Assert.Equal("MultiplayerMap", game.GetLevelName());
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }
    }
}
