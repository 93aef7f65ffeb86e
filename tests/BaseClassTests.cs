using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Engine.masks;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>The game's base classes in room "tutorial" (a player on a polygon ground).</summary>
    [Collection("game")]
    public class BaseClassTests
    {
        readonly GameFixture game;
        public BaseClassTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// The bounce shot (Global.spray, weapon 5, fired by holding Shoot) hits whatever hazard
        /// Enemy it overlaps: the enemy loses the bullet's damage, flashes, and is destroyed once
        /// its HP is gone.
        /// </summary>
        [Fact]
        public void AnEnemyShotByThePlayerTakesDamageAndDies()
        {
            int weapon = Global.WeaponIndex;
            try
            {
                Global.WeaponIndex = 5;
                Assert.True(game.Goto("tutorial"));
                Player p = Scene.player;
                // Above the player on both sides, so the throw meets it whichever way the player faces.
                var foe = new Enemy(p.x, p.y, 0.02f);
                foe.setHitbox(96, 64, 48, 80);
                FP.world.add(foe);
                game.Hold(Keys.S);
                Assert.True(game.Until(() => foe.HP < 0.02f, 120), "the bounce shot never hit");
                Assert.True(foe.blink > 0);
                Assert.Same(FP.world, foe.world);
                Assert.True(game.Until(() => foe.world == null, 120), "the enemy never died");
                Assert.True(foe.destroyed);
                Assert.True(foe.HP <= 0);
            }
            finally
            {
                game.Hold();
                Global.WeaponIndex = weapon;
                game.Goto("tutorial");
            }
        }

        /// <summary>
        /// step moves by spd a pixel at a time (keeping fractions for later steps), stops flush
        /// against a solid of the given type on each axis, calls horizontal/vertical (which stop
        /// that axis) and sets onGround when standing on the room's ground.
        /// </summary>
        [Fact]
        public void ASolidEntityStepsUpToSolidsAndLands()
        {
            Assert.True(game.Goto("tutorial"));
            var wall = new Entity(200, 0, null, new Hitbox(16, 144)) { type = CollideType.level };
            var body = new SolidEntity(150, 100);
            body.setHitbox(16, 16);
            FP.world.add(wall);
            FP.world.add(body);
            game.Frames(1);

            body.spd = new Vector2(0.5f, 0);
            body.step(CollideType.level);
            body.step(CollideType.level);
            Assert.Equal(151, body.x);
            Assert.False(body.onGround);

            body.spd = new Vector2(5, 4);
            for (int i = 0; i < 20; i++) body.step(CollideType.level);
            Assert.Equal(184, body.x);
            Assert.Equal(128, body.y);
            Assert.Equal(Vector2.Zero, body.spd);
            Assert.True(body.onGround);
            Assert.IsType<Ground>(body.other);

            FP.world.remove(wall);
            FP.world.remove(body);
            game.Frames(1);
        }

        /// <summary>
        /// A bullet built from a registered script name runs that .bum script: bell_spiral creates
        /// a pellet every 3 frames, each turned 17 degrees from the last and moving at the speed its
        /// label sets, then destroys itself. An unregistered name gives a bullet that just leaves.
        /// </summary>
        [Fact]
        public void ABulletFromAScriptNameRunsItsScript()
        {
            Assert.True(game.Goto("tutorial"));
            Global.AddScript("bell_spiral", "", EntityScripts.BULLETSCRIPTDIR + "bell_spiral.bum");
            Player p = Scene.player;
            var spiral = new Bullet(p.x + 100, p.y - 40, null, "bell_spiral");
            var nothing = new Bullet(p.x, p.y, null, "no_such_script");
            FP.world.add(spiral);
            FP.world.add(nothing);
            Func<List<Bullet>> made = () => FP.world._update.OfType<Bullet>().Where(b => b.PARENT == spiral).ToList();
            Assert.True(game.Until(() => made().Count >= 4, 60), "no pellets");

            Assert.Null(nothing.world);
            List<Bullet> pellets = made().Take(3).ToList();
            for (int i = 1; i < pellets.Count; i++)
                Assert.Equal(17f, FP.mod(pellets[i].angle - pellets[i - 1].angle, 360f), 3);
            Assert.All(pellets, b => Assert.Equal(1.5f, b.speed));
            Assert.All(pellets, b => Assert.Equal(1, b.btype));
            Assert.True(pellets[0].x != spiral.x || pellets[0].y != spiral.y, "the first pellet did not move");
            Assert.True(game.Until(() => spiral.world == null, 200), "the script never reached destroy");

            // A kind set by an expression that gives a fraction type is still a kind.
            Global.AddScript("playtest_kind", "set type = 6 / 2\npause");
            var kind = new Bullet(p.x + 100, p.y - 40, null, "playtest_kind");
            FP.world.add(kind);
            game.Frames(2);
            Assert.Equal(3, kind.btype);
            Global.scripts.RemoveAll(s => s.name == "playtest_kind");
            game.Goto("tutorial");
        }

        /// <summary>
        /// A gate's NewResult (OrGate here; Signal, Resetter, SubtleOrGate and Timer the same) is
        /// set on every child switch, and passed on as NewResult to the children that are gates: a
        /// plain switch child takes the value, and a Signal with Swap, which flips on each write,
        /// flips once.
        /// </summary>
        [Fact]
        public void GatesPassNewResultOnToPlainSwitchesAndFlipASwapSignalOnce()
        {
            Assert.True(game.Goto("tutorial"));
            foreach (CSwitch gate in new CSwitch[] { new OrGate(0, 0), new Signal(0, 0) })
            {
                var plain = new CSwitch(0, 0);
                var swap = new Signal(0, 0);
                swap.property["Swap"] = "True";
                FP.world.add(gate);
                FP.world.add(plain);
                FP.world.add(swap);
                game.Frames(1);
                Entity.CreateLink(gate, new Entity[] { plain, swap });
                ((IGate)gate).NewResult = true;
                Assert.True(plain.Result, gate.GetType().Name);
                Assert.True(swap.Result, gate.GetType().Name);
            }
            game.Goto("tutorial");
        }
    }
}
