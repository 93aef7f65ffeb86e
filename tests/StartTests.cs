/*
 * Checks that at start-up FP.world is the same object as Game1.scene, the first room is
 * "cutscenes", and that room's entities include the pair ("intro", "intro").
 */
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
            Assert.Same(Game1.scene, FP.world);
            Assert.Equal("cutscenes", game.FirstRoom);
            Assert.Contains(("intro", "intro"), game.FirstRoomEntities);
        }
    }
}
