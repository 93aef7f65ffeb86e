using System.Linq;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    [Collection("game")]
    public class BossTests3
    {
        readonly GameFixture game;
        public BossTests3(GameFixture game) { this.game = game; }

        /// <summary>
        /// HOT DOG: the head ignores shots; its body segments (linkList) take them and pass the damage to the
        /// worm; phases of one HP (cap), the entrance (action 5) ending in phase 1; death removes the body and ends the level.
        /// </summary>
        [Fact]
        public void HotDogTakesShotsOnItsBodyChangesPhaseAndEndsTheLevel()
        {
            try
            {
                var boss = Fight.Enter(game, "boss ex1", "WORM");
                Fight.Entrance(game, boss);
                var body = (Entity[])Fight.Field(boss, "linkList");
                Fight.Shoot(game, boss, 120, (ScriptFoe)body[0]);
                int phase = Fight.Phase(boss);
                boss.HP = boss.OLDHP - 1;
                Assert.True(game.Until(() => Fight.Phase(boss) == phase + 1, 10), "HOT DOG stayed in phase " + phase);
                Fight.Kill(game, boss);
                Assert.All(body, b => Assert.Null(b.world));
            }
            finally { Fight.Leave(game); }
        }

        /// <summary>THE HANDLER: its hand cannons take the shots for it; phases of one HP (DieScript); death ends the level.</summary>
        [Fact]
        public void TheHandlerTakesShotsOnItsCannonsChangesPhaseAndEndsTheLevel()
        {
            try
            {
                var boss = Fight.Enter(game, "boss ex3", "HANDLORD");
                Fight.Entrance(game, boss);
                var cannons = (ScriptFoe[])Fight.Field(boss, "cannons");
                Fight.Shoot(game, boss, 120, cannons[0]);
                int phase = Fight.Phase(boss);
                boss.HP = boss.OLDHP - 1;
                Assert.True(game.Until(() => Fight.Phase(boss) == phase + 1, 10), "THE HANDLER stayed in phase " + phase);
                Fight.Kill(game, boss);
            }
            finally { Fight.Leave(game); }
        }

        /// <summary>Finale MURKY: after the cut-in, the body takes shots; phases of one HP; death ends the level.</summary>
        [Fact]
        public void FinaleMurkyTakesShotsChangesPhaseAndEndsTheLevel()
        {
            try
            {
                var boss = Fight.Enter(game, "boss 6", "CORRUPTMURKY");
                Fight.Entrance(game, boss);
                Fight.Shoot(game, boss, 120);
                int phase = Fight.Phase(boss);
                boss.HP = boss.OLDHP - 1;
                Assert.True(game.Until(() => Fight.Phase(boss) == phase + 1, 10), "MURKY stayed in phase " + phase);
                Fight.Kill(game, boss);
            }
            finally { Fight.Leave(game); }
        }
    }
}
