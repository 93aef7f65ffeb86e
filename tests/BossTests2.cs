using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    [Collection("game")]
    public class BossTests2
    {
        readonly GameFixture game;
        public BossTests2(GameFixture game) { this.game = game; }

        /// <summary>
        /// HOVER HORN: the flyer takes a shot and moves its phase on; its death hands the stage to the bridge
        /// handler (HANDLER, INDEX.W 1), whose death ends the level.
        /// </summary>
        [Fact]
        public void HoverHornTakesShotsChangesPhaseAndHandsOverToTheBridgeThatEndsTheLevel()
        {
            try
            {
                var boss = Fight.Enter(game, "miniboss 3", "FLYER");
                Fight.Entrance(game, boss);
                Fight.Shoot(game, boss, 120);
                int phase = Fight.Phase(boss);
                boss.HP = boss.OLDHP - 1;
                Assert.True(game.Until(() => Fight.Phase(boss) == phase + 1, 10), "the flyer stayed in phase " + phase);
                Global.currenthits = 1;
                boss.HP = 0;
                var handler = FP.world._update.OfType<ScriptFoe>().First(e => e.label == "HANDLER");
                Assert.True(game.Until(() => { Global.HP = 100; return handler.INDEX.W == 1f; }, 400), "the flyer's death never woke the bridge handler");
                Fight.Kill(game, handler);
            }
            finally { Fight.Leave(game); }
        }

        /// <summary>FAIRY BELL: open to shots once its hands hold the ropes (layer -1); phases of one HP (IfDead); death ends the level.</summary>
        [Fact]
        public void FairyBellTakesShotsChangesPhaseAndEndsTheLevel()
        {
            try
            {
                var boss = Fight.Enter(game, "boss 3", "BELL");
                Fight.Entrance(game, boss);
                Fight.Shoot(game, boss, 600);
                int phase = Fight.Phase(boss);
                boss.HP = boss.OLDHP - 1;
                Assert.True(game.Until(() => Fight.Phase(boss) == phase + 1, 10), "the bell stayed in phase " + phase);
                Fight.Kill(game, boss);
            }
            finally { Fight.Leave(game); }
        }

        /// <summary>
        /// MIRROR CREEP: the body ignores shots; its orbiting weak points take them and pass the damage on. A weak
        /// point whose share is spent breaks off; the drum's death ends the level.
        /// </summary>
        [Fact]
        public void MirrorCreepTakesShotsOnItsWeakPointsLosesThemAndEndsTheLevel()
        {
            try
            {
                var boss = Fight.Enter(game, "boss 4", "DRUM");
                var weak = (List<ScriptFoe>)Fight.Field(boss, "weakness");
                Fight.Shoot(game, boss, 120, weak[0]);
                weak[0].HP = 0;
                Assert.True(game.Until(() => weak[0].world == null, 10), "a spent weak point stayed");
                Fight.Kill(game, boss);
            }
            finally { Fight.Leave(game); }
        }

        /// <summary>
        /// A scrolling stage (MIRROR CREEP's CAM loops the level): past the first wrap of the ground the view's edges
        /// still hold the player who stood still on the ground, and the camera keeps to the lock.
        /// </summary>
        [Fact]
        public void AScrollingStageHoldsAStillPlayerOnTheGroundInTheView()
        {
            try
            {
                Fight.Enter(game, "boss 4", "DRUM");
                var cam = (CameraLock)FP.GetEntity("CAM");
                Player p = Scene.player;
                Assert.True(game.Until(() => { Global.HP = 100; return cam.x > 400; }, 400), "the stage did not scroll");
                Assert.True(p.onGround && p.x >= cam.x && p.x <= cam.x + cam.levelWidth, $"the player at {p.x},{p.y} left the view at {cam.x}");
                Assert.InRange(Game1.cam.UnCentered.X, cam.x - 8, cam.x + 8);
            }
            finally { Fight.Leave(game); }
        }

        /// <summary>MURKY's head, over its body, takes the forward shot fired up at it from the ground.</summary>
        [Fact]
        public void MurkysHeadTakesTheShotsFiredUpAtItFromTheGround()
        {
            try
            {
                var boss = Fight.Enter(game, "boss 5", "GIANT");
                var head = ((List<ScriptFoe>)Fight.Field(boss, "weakness"))[0];
                Global.Weapons[0] = Global.Items[0];
                Assert.True(game.Until(() => { Global.HP = 100; return boss.collidable; }, 600), "MURKY never became open to shots");
                float hp = boss.HP;
                game.Hold(Keys.Up, Keys.S);
                Assert.True(game.Until(() => { Global.HP = 100; Scene.player.x = head.cX; return boss.HP < hp; }, 300), "MURKY took no damage");
            }
            finally { Fight.Leave(game); }
        }

        /// <summary>MURKY: the head weak point passes its damage to the giant; phases of one HP (ChangePhase, from the wander of phase 0); death ends the level.</summary>
        [Fact]
        public void MurkyTakesShotsOnItsHeadChangesPhaseAndEndsTheLevel()
        {
            try
            {
                var boss = Fight.Enter(game, "boss 5", "GIANT");
                var weak = (List<ScriptFoe>)Fight.Field(boss, "weakness");
                Fight.Shoot(game, boss, 120, weak[0]);
                int phase = Fight.Phase(boss);
                boss.HP = boss.OLDHP - 1;
                Assert.True(game.Until(() => Fight.Phase(boss) == phase + 1, 10), "MURKY stayed in phase " + phase);
                Fight.Kill(game, boss);
            }
            finally { Fight.Leave(game); }
        }

        /// <summary>A no-hit kill of MURKY plays the encore; the giant stays in the world through it, takes shots after it, and its second kill ends the level.</summary>
        [Fact]
        public void MurkysEncoreKeepsTheGiantAndItsSecondKillEndsTheLevel()
        {
            bool bonused = Global.Bonused;
            try
            {
                var boss = Fight.Enter(game, "boss 5", "GIANT");
                var weak = (List<ScriptFoe>)Fight.Field(boss, "weakness");
                Fight.Shoot(game, boss, 120, weak[0]);
                Global.currenthits = 0;
                Global.Bonused = false;
                boss.HP = 0;
                Assert.True(game.Until(() => { Global.HP = 100; return Global.Bonused; }, 30), "no encore");
                Assert.True(game.Until(() => { Global.HP = 100; return boss.visible && !boss.IGNOREBULLETS; }, 900), "the encore never ended");
                game.Frames(60);
                Assert.Contains(boss, FP.world._update);
                Fight.Shoot(game, boss, 300, weak[0]);
                int ends = 0;
                var proxy = Global.TestEnt.Proxy;
                Global.TestEnt.Proxy = o => { if (System.Convert.ToInt32(o) == 1) ends++; return proxy(o); };
                Fight.Kill(game, boss);
                game.Frames(60);
                Assert.Equal(1, ends);
            }
            finally { Global.Bonused = bonused; Fight.Leave(game); }
        }
    }
}
