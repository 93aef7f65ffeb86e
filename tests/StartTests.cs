using System.Linq;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    [Collection("game")]
    public class StartTests
    {
        readonly GameFixture game;
        public StartTests(GameFixture game) { this.game = game; }

        [Fact]
        public void TheProgramStartsInRoomCutscenesAndRunsItsIntro()
        {
            game.Frames(30);
            Assert.Same(Game1.scene, FP.world);
            var intro = Game1.scene._update.OfType<LiteEntity>().FirstOrDefault(e => e.label == "intro");
            Assert.NotNull(intro);
            Assert.Equal("intro", intro.typelabel);
        }
    }
}
