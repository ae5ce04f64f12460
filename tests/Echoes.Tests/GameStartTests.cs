/*
 * Checks what the shared fixture recorded right after starting: the game plays ModeMap with the
 * primary player signed in and the 0.9 scale seeded in SharedOptions.xml.
 */
using Xunit;

namespace Echoes.Tests
{
    [Collection("Game")]
    public class GameStartTests
    {
        readonly GameFixture fixture;

        public GameStartTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void OkOnTheSplashSignsInLoadsTheSaveDataAndReachesModeMap()
        {
            Assert.Equal(GameState.Playing, fixture.StartState);
            Assert.Equal("ModeMap", fixture.StartLevel);
            Assert.True(fixture.StartPlayerSignedIn);
            Assert.Equal(0.9f, fixture.StartTVScreenScale);
        }
    }
}
