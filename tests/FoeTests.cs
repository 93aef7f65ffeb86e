using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>
    /// The minor foes, each spawned once as the bosses spawn them (EntityScripts.SpawnMarcher/SpawnStake/SpawnMissile/
    /// SpawnBalloon/SpawnMagnet add a ScriptFoe labelled "name$script", which runs the registered script) or, for the
    /// room-placed ones, as a ScriptFoe/LiteEntity with the registered label, in the tutorial room (floor at y 144).
    /// </summary>
    [Collection("game")]
    public class FoeTests
    {
        readonly GameFixture game;
        public FoeTests(GameFixture game) { this.game = game; }

        Player Enter()
        {
            Assert.True(game.Goto("tutorial"));
            return Scene.player;
        }

        /// <summary>Runs frames with a boss alive (BOSSHP, the flyers leave without one) and the player kept alive.</summary>
        bool Until(Func<bool> cond, int max) => game.Until(() => { Global.BOSSHP = 1; Global.HP = 100; return cond(); }, max);

        static bool Burst(string script) => FP.world._update.OfType<Bullet>().Any(b => b.Script == "mob_" + script);

        /// <summary>MARCHER: rises out of the floor, steps toward the player, and near it lights a fuse and bursts into its mob_ script.</summary>
        [Fact]
        public void MarcherRisesWalksToThePlayerAndBurstsNearIt()
        {
            try
            {
                var p = Enter();
                var m = EntityScripts.SpawnMarcher(p.x + 128, 136, 0, "starbomb");
                Assert.True(Until(() => m.INITIALIZED, 5));
                game.Frames(2);
                Assert.True(m.y > m.startY + 4, "the marcher did not start in the floor");
                Assert.True(Until(() => Math.Abs(m.y - m.startY) < 1, 90), "the marcher never rose");
                float x0 = m.x;
                Assert.True(Until(() => m.x < x0 - 8, 180), "the marcher never walked toward the player");
                Assert.False(Burst("starbomb"));
                p.x = m.cX - p.halfWidth;
                p.y = m.y;
                Assert.True(Until(() => Burst("starbomb"), 90), "the marcher never burst near the player");
                Assert.True(m.destroyed);
            }
            finally { game.Goto("tutorial"); }
        }

        /// <summary>STAKE: burrows out along its angle to where it was spawned, waits out its timer, then bursts into its script aimed by its angle.</summary>
        [Fact]
        public void StakeBurrowsOutWaitsAndBursts()
        {
            try
            {
                var p = Enter();
                var s = EntityScripts.SpawnStake(p.x + 160, 144, 90, "heartflame");
                Assert.True(Until(() => s.INITIALIZED, 5));
                game.Frames(2);
                Assert.NotEqual(s.StartPosition, s.Position);
                Assert.True(Until(() => Vector2.Distance(s.Position, s.StartPosition) < 1, 90), "the stake never came out");
                Assert.True(Until(() => Burst("heartflame"), 500), "the stake never burst");
                Assert.Equal(90, FP.world._update.OfType<Bullet>().First(b => b.Script == "mob_heartflame").index);
            }
            finally { game.Goto("tutorial"); }
        }

        /// <summary>
        /// MISSILE homes on the player and bursts on a fuse once near it; BALLOON (unlocked) holds its place and bursts at
        /// the end of its lifetime; both leave at once when the boss is down.
        /// </summary>
        [Fact]
        public void FlyersHomeOrWaitThenBurstAndLeaveWithTheBoss()
        {
            try
            {
                var p = Enter();
                var m = EntityScripts.SpawnMissile(p.x + 150, p.y - 40, 180, "explode");
                var b = EntityScripts.SpawnBalloon(p.x + 100, p.y - 60, "tri");
                Assert.True(Until(() => m.INITIALIZED && b.INITIALIZED, 5));
                Vector2 bpos = b.Position;
                Assert.True(Until(() => Vector2.Distance(m.Center, p.Position) < 32, 300), "the missile never reached the player");
                Assert.True(Until(() => Burst("explode"), 200), "the missile never burst");
                Assert.Equal(bpos, b.Position);
                Assert.True(Until(() => Burst("tri"), 600), "the balloon never burst");

                var m2 = EntityScripts.SpawnMissile(p.x + 150, p.y - 40, 180, "explode");
                Assert.True(Until(() => m2.INITIALIZED, 5));
                Global.BOSSHP = 0;
                game.Frames(2);
                Assert.Null(m2.world);
            }
            finally { game.Goto("tutorial"); }
        }

        /// <summary>MAGNET: hurts the player it touches; shot down, it flashes, bursts into its script (loaded by the missile spawned with it, as in HOT DOG's SpawnHazards) and leaves.</summary>
        [Fact]
        public void MagnetHurtsOnContactAndBurstsWhenShotDown()
        {
            try
            {
                var p = Enter();
                Global.AddScript("mob_explode", "", EntityScripts.BULLETSCRIPTDIR + "mob_explode.bum");
                int hits = Global.currenthits;
                var m = EntityScripts.SpawnMagnet(p.cX, p.cY, "explode");
                Assert.True(Until(() => m.INITIALIZED, 5));
                Assert.True(game.Until(() => { m.x = p.x; m.y = p.y; return Global.currenthits > hits; }, 30), "the magnet never hurt the player");
                m.x = p.x + 120;
                m.HP = 0;
                Assert.True(Until(() => Burst("explode"), 10), "the magnet never burst");
                Assert.True(Until(() => m.world == null, 10), "the spent magnet stayed");
            }
            finally { game.Goto("tutorial"); }
        }

        /// <summary>The piano's parts: PIANOLASER is an unseen, unhittable anchor with its ring script loaded; PIANOMINION has no mask.</summary>
        [Fact]
        public void PianoPartsStartUnseenAndUnhittable()
        {
            try
            {
                Enter();
                var laser = new ScriptFoe(160, 128) { label = "PIANOLASER" };
                var minion = new ScriptFoe(200, 128) { label = "PIANOMINION" };
                FP.world.add(laser);
                FP.world.add(minion);
                Assert.True(Until(() => laser.INITIALIZED && minion.INITIALIZED, 5));
                game.Frames(30);
                Assert.False(laser.visible);
                Assert.True(laser.IGNOREBULLETS);
                Assert.Contains(Global.scripts, s => s.name == "piano_floorring");
                Assert.Null(minion.mask);
            }
            finally { game.Goto("tutorial"); }
        }

        /// <summary>BREAKTILES: parks every tile under it off the room and leaves.</summary>
        [Fact]
        public void BreakTilesClearsTheTilesUnderIt()
        {
            try
            {
                Enter();
                var floor = FP.world._update.OfType<TileContainer>().SelectMany(c => c.tiles).First(t => t.Y == 144);
                var b = new LiteEntity(8, 150) { label = "BREAKTILES", width = 16, height = 16 };
                FP.world.add(b);
                Assert.True(game.Until(() => b.world == null, 5), "BREAKTILES stayed");
                Assert.Equal(-floor.clipRect.Width, floor.X);
                Assert.Equal(-floor.clipRect.Height, floor.Y);
            }
            finally { game.Goto("tutorial"); }
        }

        /// <summary>SPAWNER (first character): the door fades in holding the player, opens and gives control back, then closes once the player moves, and leaves.</summary>
        [Fact]
        public void SpawnerDoorHoldsThePlayerThenLetsGoAndCloses()
        {
            int character = Global.CharacterIndex;
            try
            {
                Enter();
                Global.CharacterIndex = 0;
                var s = new LiteEntity(0, 0) { label = "SPAWNER" };
                FP.world.add(s);
                Assert.True(game.Until(() => Global.ENABLE == ControlState.disabled && !Player.spawned, 60), "the door never held the player");
                Assert.True(game.Until(() => Global.ENABLE == ControlState.enabled && Player.spawned, 200), "the door never let the player go");
                game.Hold(Keys.Right);
                Assert.True(game.Until(() => s.world == null, 200), "the door never closed");
            }
            finally
            {
                game.Hold();
                Global.CharacterIndex = character;
                Global.ENABLE = ControlState.enabled;
                Player.spawned = true;
                game.Goto("tutorial");
            }
        }
    }
}
