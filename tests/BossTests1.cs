using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>
    /// A boss fight as the stage room runs it: the room's ScriptFoe starts its registered script, the player's
    /// shot takes HP off it, its phase moves on at the threshold, and its death ends the level (LEVELEND).
    /// </summary>
    static class Fight
    {
        /// <summary>Enters the room with the bounce shot as main weapon and waits for the boss's script to start.</summary>
        public static ScriptFoe Enter(GameFixture game, string room, string label)
        {
            weapon = Global.WeaponIndex;
            Global.WeaponIndex = 5;
            Assert.True(game.Goto(room));
            ScriptFoe boss = null;
            Assert.True(game.Until(() => (boss = FP.world._update.OfType<ScriptFoe>().FirstOrDefault(e => e.label == label && e.INITIALIZED)) != null, 30),
                label + " never started");
            return boss;
        }

        /// <summary>The player stands on the boss's centre and holds Shoot until a shot has taken HP off it.</summary>
        public static void Shoot(GameFixture game, ScriptFoe boss, int frames = 120, ScriptFoe target = null)
        {
            target = target ?? boss;
            Assert.True(game.Until(() => { Global.HP = 100; return !target.IGNOREBULLETS && target.collidable; }, frames), boss.label + " never became open to shots");
            float hp = boss.HP;
            Player p = Scene.player;
            game.Hold(Keys.S);
            bool hit = game.Until(() =>
            {
                p.x = target.cX;
                p.y = target.cY;
                p.spd = Microsoft.Xna.Framework.Vector2.Zero;
                Global.HP = 100;
                return boss.HP < hp;
            }, frames);
            game.Hold();
            Assert.True(hit, boss.label + " took no damage from the player's shot");
            game.Frames(1);
            Assert.True(Global.BOSSHPRAW < hp, "the boss bar did not drop");
        }

        /// <summary>The fight's phase: the int field Phase of the closure behind the boss's update.</summary>
        public static int Phase(ScriptFoe boss) => Convert.ToInt32(Field(boss, "Phase"));

        /// <summary>Waits for the boss's entrance to end: its fight reaches phase 1.</summary>
        public static void Entrance(GameFixture game, ScriptFoe boss, int frames = 600)
        {
            Assert.True(game.Until(() => { Global.HP = 100; return Phase(boss) >= 1; }, frames), boss.label + "'s entrance never ended");
        }

        /// <summary>A field of the closure behind the boss's update.</summary>
        public static object Field(ScriptFoe boss, string field)
        {
            object o = boss.UpdateScript.Target;
            return o.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Brings HP to 0 and waits for the death sequence to end the level.</summary>
        public static void Kill(GameFixture game, ScriptFoe boss, int frames = 600)
        {
            Global.currenthits = 1;
            boss.HP = 0;
            Assert.True(game.Until(() => { Global.HP = 100; return FP.world._update.Any(e => e.label == "manualLEVELEND"); }, frames),
                boss.label + "'s death never ended the level");
        }

        static int weapon;

        /// <summary>Lets go of the keys, puts back the weapon and the time scale and leaves for "tutorial".</summary>
        public static void Leave(GameFixture game)
        {
            game.Hold();
            Global.WeaponIndex = weapon;
            Game1.TimeScale = 1f;
            game.Goto("tutorial");
        }
    }

    [Collection("game")]
    public class BossTests1
    {
        readonly GameFixture game;
        public BossTests1(GameFixture game) { this.game = game; }

        /// <summary>
        /// The fight of a boss whose phases are one HP each (its PhaseChange hook runs on a change of one HP and
        /// sets HP = MAXHP - Phase): shot, one HP off moves the phase on at once, death ends the level.
        /// </summary>
        void OneHpPhases(string room, string label, int fires = 0)
        {
            try
            {
                var boss = Fight.Enter(game, room, label);
                Fight.Entrance(game, boss);
                if (fires > 0)
                    Assert.True(game.Until(() => { Global.HP = 100; return FP.world._update.OfType<Bullet>().Any(b => b.PARENT == boss && !b.remove); }, fires),
                        label + " fired no bullet of its patterns");
                Fight.Shoot(game, boss);
                int phase = Fight.Phase(boss);
                boss.HP = boss.OLDHP - 1;
                Assert.True(game.Until(() => Fight.Phase(boss) == phase + 1, 10), label + " stayed in phase " + phase);
                Fight.Kill(game, boss);
            }
            finally { Fight.Leave(game); }
        }

        [Fact]
        public void KnifehoofTakesShotsChangesPhaseAndEndsTheLevel() => OneHpPhases("miniboss 1", "KNIGHT");

        /// <summary>A death through DieFunc ends the level once: one Proxy(1), one win, one record.</summary>
        [Fact]
        public void KnifehoofsDeathEndsTheLevelOnce()
        {
            try
            {
                Global.Mode = GameMode.LevelSelect;
                Global.CurrentLevelIndex = 1;
                var boss = Fight.Enter(game, "miniboss 1", "KNIGHT");
                Fight.Entrance(game, boss);
                Level level = Global.Current;
                int records = level.Record.Count, wins = level.wins, ends = 0;
                var proxy = Global.TestEnt.Proxy;
                Global.TestEnt.Proxy = o => { if (Convert.ToInt32(o) == 1) ends++; return proxy(o); };
                Fight.Kill(game, boss);
                Assert.True(game.Until(() => { Global.HP = 100; return level.Record.Count > records; }, 1200));
                game.Frames(60);
                Assert.Equal(1, ends);
                Assert.Equal(wins + 1, level.wins);
                Assert.Equal(records + 1, level.Record.Count);
            }
            finally { Fight.Leave(game); }
        }

        /// <summary>A no-hit kill plays the encore, which ends with the knight back and open to shots; its second kill ends the level.</summary>
        [Fact]
        public void KnifehoofsEncoreEndsAndItsSecondKillEndsTheLevel()
        {
            bool bonused = Global.Bonused;
            try
            {
                var boss = Fight.Enter(game, "miniboss 1", "KNIGHT");
                Fight.Entrance(game, boss);
                Global.currenthits = 0;
                Global.Bonused = false;
                boss.HP = 0;
                Assert.True(game.Until(() => { Global.HP = 100; return Global.Bonused; }, 30), "no encore");
                Assert.True(game.Until(() => { Global.HP = 100; return boss.visible && !boss.IGNOREBULLETS; }, 900), "the encore never ended");
                Fight.Kill(game, boss);
            }
            finally { Global.Bonused = bonused; Fight.Leave(game); }
        }

        /// <summary>The knight's near and far leg swap with its facing, and both mirror with it.</summary>
        [Fact]
        public void KnifehoofsLegsMirrorTogetherWithItsFacing()
        {
            try
            {
                var boss = Fight.Enter(game, "miniboss 1", "KNIGHT");
                Fight.Entrance(game, boss);
                object fight = boss.UpdateScript.Target;
                foreach (float dir in new[] { 1f, -1f })
                {
                    fight.GetType().GetField("dir").SetValue(fight, dir);
                    game.Frames(1);
                    Assert.Equal(((NowherePatrol.Engine.graphics.Image)Fight.Field(boss, "legBack")).effect, ((NowherePatrol.Engine.graphics.Image)Fight.Field(boss, "legFront")).effect);
                }
            }
            finally { Fight.Leave(game); }
        }

        [Fact]
        public void GigaRookTakesShotsChangesPhaseAndEndsTheLevel() => OneHpPhases("boss 1", "PILLAR");

        [Fact]
        public void KettleklopsFiresTakesShotsChangesPhaseAndEndsTheLevel() => OneHpPhases("miniboss 2", "KETTLE", 240);

        /// <summary>The pawn's second phase starts at half HP, when it next picks an action on the ground.</summary>
        [Fact]
        public void FurnaceMimicTakesShotsChangesPhaseAtHalfHpAndEndsTheLevel()
        {
            try
            {
                var boss = Fight.Enter(game, "boss 2", "PAWN");
                Fight.Entrance(game, boss);
                Fight.Shoot(game, boss, 600);
                int phase = Fight.Phase(boss);
                Assert.Equal(1, phase);
                boss.HP = 0.5f;
                Assert.True(game.Until(() => { Global.HP = 100; return Fight.Phase(boss) == 2; }, 600), "the pawn stayed in phase 1");
                Fight.Kill(game, boss);
            }
            finally { Fight.Leave(game); }
        }
    }
}
