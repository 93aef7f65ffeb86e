/*
 * Tests that play the game through the shared GameFixture, which runs one Game1 for the whole
 * "game" collection, so every test meets whatever static state (Global, Scene, held keys) earlier
 * tests left behind. Each test first enters a room with Enter, which waits for a standing player,
 * then holds or presses keys frame by frame and checks the player, Global and Scene fields that
 * result. Private Textbox fields, and the state objects behind script delegates, are read by
 * reflection. Any test that changes shared settings (held keys, weapon, mode, pause) puts them
 * back in a finally block, so a failure does not carry them into the next test.
 */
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
    /// Playing a stage by keys: the player (Player.update), the weapon's auto-fire (Global.Weapons[0]), the
    /// evade, death and the room reload (Scene.Reset), pause (Scene.update), an Npc's dialogue (Textbox) and
    /// bullet scripts (Global.AddScript, BulletScript). The tutorial room is quiet for its first seconds, so the
    /// movement tests run there.
    /// </summary>
    [Collection("game")]
    public class PlayTests
    {
        readonly GameFixture game;
        public PlayTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// Textbox's private queue of dialogue lines; Text reads it to see which lines the box is
        /// showing.
        /// </summary>
        static readonly FieldInfo que = typeof(Textbox).GetField("que", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// Set once a choice is on screen; the dialogue test reads on until this is non-null.
        /// </summary>
        static readonly FieldInfo choices = typeof(Textbox).GetField("choiceGraphics", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// The box's current line position; the star lesson test waits for it to reach 1.
        /// </summary>
        static readonly FieldInfo index = typeof(Textbox).GetField("index", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// Joins the queued lines with "|"; a null queue gives "", so StartsWith and Contains
        /// checks fail instead of throwing.
        /// </summary>
        static string Text(Textbox t) => string.Join("|", (string[])que.GetValue(t) ?? new string[0]);

        /// <summary>
        /// Loads the room through Goto and asserts that it loaded, then waits up to 60 frames for
        /// the new room's player to land, so every test starts from a standing player.
        /// </summary>
        Player Enter(string room = "tutorial")
        {
            Assert.True(game.Goto(room));
            Player p = Scene.player;
            Assert.True(game.Until(() => p.onGround, 60));
            return p;
        }

        [Fact]
        public void JumpRisesThenOneAirJumpAndTheLandingPutsThePlayerBackOnTheGround()
        {
            Player p = Enter();
            // The ground height, compared again after the landing.
            float floor = p.y;
            try
            {
                // Press holds A for 3 frames and releases it for 2, so by now the jump has started
                // and the player is rising.
                game.Press(Keys.A);
                Assert.False(p.onGround);
                Assert.True(p.spd.Y < 0);
                Assert.True(game.Until(() => p.spd.Y > 0, 60));      // falling
                game.Press(Keys.A);                                   // the air jump
                Assert.True(p.spd.Y < 0);
                Assert.True(game.Until(() => p.spd.Y > 0, 60));
                // With the one air jump spent, this press must not lift the player again: vertical
                // speed stays downward.
                game.Press(Keys.A);                                   // no third jump
                Assert.True(p.spd.Y > 0);
                Assert.True(game.Until(() => p.onGround, 120));
                // The landing must put the player back at exactly the starting height, with
                // vertical speed zeroed.
                Assert.Equal(floor, p.y);
                Assert.Equal(0, p.spd.Y);
            }
            finally { game.Hold(); }
        }

        [Fact]
        public void DownAndJumpDropsThroughTheOneWayPlatformWhichAJumpLandsOn()
        {
            Player p = Enter();
            float floor = p.y;
            try
            {
                p.x = 430;                                            // under the tutorial's one-way platform (384..480, y 112)
                game.Frames(2);
                game.Press(Keys.A);
                Assert.True(game.Until(() => p.onGround, 90));
                // A y above 112 means the player is standing on top of the platform, not on the
                // floor below it.
                Assert.True(p.y < 112, "the jump did not land on the platform");
                // Down and Jump held together for two frames, then released, is the drop input.
                game.Hold(Keys.Down, Keys.A);
                game.Frames(2);
                game.Hold();
                Assert.True(game.Until(() => p.onGround && p.y == floor, 90), "Down+Jump did not drop through");
                p.x = 12;                                             // walking left ends at the room's wall
                game.Hold(Keys.Left);
                game.Frames(40);
                // The wall keeps x from going negative while Left stays held for 40 frames.
                Assert.True(p.x >= 0 && p.onGround);
            }
            finally { game.Hold(); }
        }

        [Fact]
        public void HoldingShootFiresAtTheWeaponsFrameRateAndTheShotHurtsAFoe()
        {
            int weapon = Global.WeaponIndex;
            try
            {
                Global.WeaponIndex = 0;                               // Forward Shot: frame 7
                Player p = Enter();
                // Face right so the shots travel toward the foe placed on that side.
                Player.direction.X = 1;
                // A foe with HP 1, 24 px ahead and 40 px up, with a 64 by 80 hitbox that covers
                // the shots' path; any damage leaves HP below 1.
                var foe = new Enemy(p.x + 24, p.y - 40, 1f);
                foe.setHitbox(64, 80, 0, 0);
                FP.world.add(foe);
                // Snapshot of the bullets already in the scene, so only shots fired from now on
                // are counted.
                var seen = Game1.scene._update.OfType<Bullet>().ToList();
                var shots = new System.Collections.Generic.List<int>();
                game.Hold(Keys.S);
                // Each frame the bullet list is compared with the previous frame's list; the frame
                // index is recorded whenever a bullet appears that was not there before. With a
                // rate of 7, shots on frames 2, 9, 16, 23, 30 and 37 give at least 5 entries.
                for (int i = 0; i < 40; i++)
                {
                    game.Frames(1);
                    var now = Game1.scene._update.OfType<Bullet>().ToList();
                    if (now.Except(seen).Any()) shots.Add(i);
                    seen = now;
                }
                game.Hold();
                Assert.True(shots.Count >= 5, "shots: " + string.Join(",", shots));
                // Every gap between consecutive shot frames must equal the weapon's frame rate.
                // For example, 9 - 2 = 7.
                Assert.All(shots.Zip(shots.Skip(1), (a, b) => b - a), d => Assert.Equal(Global.Weapons[0].frame, d));
                Assert.True(foe.HP < 1f, "the shot did not hurt the foe");
                game.Frames(20);
                // Twenty frames after Shoot is released, no attack bullet missing from the last
                // snapshot may exist, so firing stopped with the key.
                Assert.DoesNotContain(Game1.scene._update.OfType<Bullet>(), b => !seen.Contains(b) && b.type == CollideType.attack);
            }
            finally { game.Hold(); Global.WeaponIndex = weapon; }
        }

        /// <summary>Holds Shoot with weapon Items[index] next to a foe of HP 1 for the given frames; gives the foe.</summary>
        Enemy ShootAtAFoe(int index, int frames, Action<int> eachFrame = null)
        {
            // The finally block runs before the caller gets the foe back, so the keys are already
            // released and the weapon restored when the caller asserts.
            int weapon = Global.WeaponIndex;
            try
            {
                Global.WeaponIndex = index;
                Player p = Enter();
                Player.direction.X = 1;
                var foe = new Enemy(p.x + 24, p.y - 40, 1f);
                foe.setHitbox(64, 80, 0, 0);
                FP.world.add(foe);
                game.Hold(Keys.S);
                // eachFrame gets the frame index after each frame, so callers can sample state
                // while Shoot is held.
                for (int i = 0; i < frames; i++) { game.Frames(1); eachFrame?.Invoke(i); }
                return foe;
            }
            finally { game.Hold(); Global.WeaponIndex = weapon; }
        }

        [Fact]
        public void TheSpreadShotsScrewsHurtAFoe()
        {
            Enemy foe = ShootAtAFoe(2, 30);
            Assert.True(foe.HP < 1f, "the screws did not hurt the foe");
        }

        [Fact]
        public void TheStargunsStarHurtsAFoeWhileItFlies()
        {
            Enemy foe = ShootAtAFoe(6, 30);
            Assert.True(foe.HP < 1f, "the star did not hurt the foe");
        }

        [Fact]
        public void TheBoomerangsHammerSwingsHurtsAFoeAndEndsSoTheNextThrowComes()
        {
            var hammers = new System.Collections.Generic.HashSet<Bullet>();
            // Collects each distinct object held in Global.Hammer over 150 frames; the set ignores
            // the same hammer seen on several frames.
            Enemy foe = ShootAtAFoe(4, 150, i => { if (Global.Hammer != null) hammers.Add(Global.Hammer); });
            Assert.True(foe.HP < 1f, "the hammer did not hurt the foe");
            // Two or more hammers show a throw that ended and a new one that followed; all but one
            // must be destroyed or out of the world.
            Assert.True(hammers.Count >= 2, "no second throw: " + hammers.Count);
            Assert.All(hammers.Take(hammers.Count - 1), h => Assert.True(h.destroyed || h.world == null));
        }

        [Fact]
        public void EvadeDashesAndIsRefusedUntilItsCooldownRunsOut()
        {
            Player p = Enter();
            try
            {
                float x = p.x;
                // D is evade. Press keeps it held for 3 frames, long enough for the dash to move
                // the player more than 8 px.
                game.Press(Keys.D);
                Assert.True(p.evading);
                Assert.True(Math.Abs(p.x - x) > 8);
                Assert.True(game.Until(() => !p.evading, 30));
                // A positive canevade is the cooldown still running after the dash.
                Assert.True(p.canevade > 0);
                x = p.x;
                game.Press(Keys.D);                                   // still cooling down
                Assert.False(p.evading);
                // After waiting out the cooldown, the same input is accepted again.
                Assert.True(game.Until(() => p.canevade <= 0, 60));
                game.Press(Keys.D);
                Assert.True(p.evading);
            }
            finally { game.Hold(); }
        }

        [Fact]
        public void TheHUDCountsTheScoreUpRunsTheClockAndShowsTheComboAndGrazeNotices()
        {
            // The boss room is used because there the clock runs (see the check below).
            Enter("boss 1");
            int clock = Global.current;
            Global.AddScore(1000);
            game.Frames(1);
            Assert.InRange(Global.SCORE, 1, 999);                    // a tenth of what is pending each frame
            Assert.True(game.Until(() => Global.SCORE >= 990, 120));
            Assert.True(Global.current > clock);                      // control on, player alive, boss alive
            // A 15 hit combo with its timer running shows the "15 Hits" notice on the next frame.
            Global.COMBO = 15;
            Global.COMBOTIMER = 180;
            game.Frames(1);
            Assert.Contains(Global.notifqueue, n => n.Text == "15 Hits");
            Global.COMBOTIMER = 0;                                    // the timer ran out: the combo is cashed in
            game.Frames(2);
            Assert.Equal(0, Global.COMBO);
            Assert.Contains(Global.notifqueue, n => n.Text.Contains("15 Hit Combo!"));
            // A graze count of 30 turns into a "Graze!" notice within a frame and resets the count
            // to 0.
            Global.GRAZE = 30;
            game.Frames(1);
            Assert.Contains(Global.notifqueue, n => n.Text == "Graze!");
            Assert.Equal(0, Global.GRAZE);
        }

        [Fact]
        public void HPAtZeroStartsTheDeathAndTheRoomReloadsWithHPScoreAndClockReset()
        {
            Player p = Enter("boss 1");
            Global.SCORE = 1234;
            Global.current = 5000;
            int respawns = Global.respawns;
            Global.HP = 0;
            // Two frames after HP reaches 0, the player is in its death state and control is taken
            // away.
            game.Frames(2);
            Assert.True(p.death);
            Assert.NotEqual(ControlState.enabled, Global.ENABLE);
            // The reload builds a new Player, so a different non-null instance shows that the room
            // has reloaded.
            Assert.True(game.Until(() => Scene.player != p && Scene.player != null, 300), "the room never reloaded");
            Assert.Equal("boss 1", Scene.LevelRoomName);
            Assert.Equal(respawns + 1, Global.respawns);
            Assert.Equal(Global.MAXHP, Global.HP);
            Assert.Equal(0, Global.SCORE);
            // The clock restarts with the reload; the bound of 100 leaves room for the frames run
            // since then.
            Assert.True(Global.current < 100);
            Assert.Equal(1f, Game1.TimeScale);
        }

        [Fact]
        public void PauseIsRefusedInTheMenusAndOpensTheMenuWithSkipInTheTutorial()
        {
            // The mode is restored in finally and PAUSE cleared, so no later test starts paused or
            // in Endurance.
            var mode = Global.Mode;
            try
            {
                // In the main menu, pressing P must neither pause the game nor switch to the pause
                // menu.
                Global.MenuIndex = MenuState.main;
                Assert.True(game.Goto("menus"));
                game.Press(Keys.P);
                Assert.False(Scene.PAUSE);
                Assert.NotEqual(MenuState.pause, Global.MenuIndex);

                Global.Mode = GameMode.Endurance;
                Enter();
                game.Press(Keys.P);
                Assert.True(Scene.PAUSE);
                Assert.Equal(new[] { "Continue", "Skip", "Retry", "View Screen", "Options", "Exit" }, Button.Current.children.Select(c => c.label));
                // Scene.t does not advance while paused, which shows the world stands still.
                int t = Scene.t;
                game.Frames(10);
                Assert.Equal(t, Scene.t);                             // the world stands still
                game.Press(Keys.P);
                Assert.False(Scene.PAUSE);
            }
            finally { game.Hold(); Global.Mode = mode; Scene.PAUSE = false; }
        }

        [Fact]
        public void SpaceNextToTheNpcOpensItsDialogueJumpReadsOnAndTheChoiceLeadsToItsBranch()
        {
            Player p = Enter();
            try
            {
                // The tutorial is expected to hold exactly one Npc; Single throws otherwise.
                var npc = Game1.scene._update.OfType<Npc>().Single();
                // Standing 6 px right of the npc puts the player in reach for Space.
                p.x = npc.x + 6;
                game.Frames(2);
                game.Press(Keys.Space);
                Textbox box = Game1.scene._update.OfType<Textbox>().Single(t => t.parent == npc);
                Assert.Equal(ControlState.disabled, Global.ENABLE);
                Assert.StartsWith("Hoo!", Text(box));
                float x = p.x;
                game.Hold(Keys.Right);
                game.Frames(10);
                game.Hold();
                Assert.Equal(x, p.x);                                 // no control while it is open
                // Up to 8 rounds of waiting 40 frames for the text and pressing A to read on,
                // until the choice appears.
                for (int i = 0; i < 8 && choices.GetValue(box) == null; i++) { game.Frames(40); game.Press(Keys.A); }
                Assert.NotNull(choices.GetValue(box));
                game.Press(Keys.A);                                   // the middle choice of two: "I am ready"
                Assert.Equal("Then off you go!", Text(box));
                // Up to 4 more rounds of reading on, until the box has left the world (world is
                // null).
                for (int i = 0; i < 4 && box.world != null; i++) { game.Frames(40); game.Press(Keys.A); }
                Assert.Null(box.world);
                Assert.Equal(ControlState.enabled, Global.ENABLE);
            }
            finally { game.Hold(); }
        }

        [Fact]
        public void ABadBulletScriptLineIsShownInATextboxAndTheGameRunsOn()
        {
            Enter();
            // The finally block below removes the script from Global.scripts by name, so no later
            // test loads it.
            Global.AddScript("playtest_bad", "set speed = 1\nwobble 5\ndestroy", "", true);
            try
            {
                game.Frames(2);
                Textbox box = Game1.scene._update.OfType<Textbox>().Single(t => Text(t).Contains("Invalid Instruction on line 1"));
                game.Frames(30);
                // Thirty frames later, the error box is still in the current world and the game
                // has kept running; it is then destroyed by hand.
                Assert.Same(box.world, FP.world);
                box.destroy();
                game.Frames(1);
            }
            finally { Global.scripts.RemoveAll(s => s.name == "playtest_bad"); }
        }

        /// <summary>Enters the tutorial and starts its star lesson ("Kill it and get the star."); gives the star foe.</summary>
        ScriptFoe StarFoe(out LiteEntity tutorial)
        {
            Enter();
            tutorial = (LiteEntity)FP.GetEntity("tutorial");
            // The tutorial entity's Update delegate targets the lesson state object, which holds a
            // GetBox delegate.
            object lesson = tutorial.Update.Target;               // LiteScripts.TutorialLesson, started by TUTORIAL
            var getBox = (Delegate)lesson.GetType().GetField("GetBox").GetValue(lesson);
            ((Action)getBox.DynamicInvoke(5))();
            ScriptFoe foe = null;
            var children = tutorial.children;
            // Waits up to 120 frames for an initialized ScriptFoe among the tutorial's children.
            Assert.True(game.Until(() => (foe = children.OfType<ScriptFoe>().FirstOrDefault()) != null && foe.INITIALIZED, 120));
            return foe;
        }

        [Fact]
        public void TheTutorialsStarFoeDropsAStarAndBurstsWhenShotDownAndTheLessonReadsOn()
        {
            ScriptFoe foe = StarFoe(out _);
            Textbox box = Game1.scene._update.OfType<Textbox>().Single(t => Text(t).StartsWith("Kill it"));
            var before = Game1.scene._update.OfType<Bullet>().ToList();
            foe.HP = 0;
            // A star drop is recognized among the new bullets by the type name of its render
            // script's target, StarDrop.
            Assert.True(game.Until(() => Game1.scene._update.OfType<Bullet>().Except(before)
                .Any(b => b.RenderScript?.Target?.GetType().Name == "StarDrop"), 120), "no star dropped");
            Assert.True(Global.scripts.Any(s => s.name == "mob_densestar"), "its burst script is not loaded");
            Assert.True(game.Until(() => (int)index.GetValue(box) == 1, 60), "the lesson did not read on to the special");
        }

        /// <summary>Touching the star foe costs one hit: its contact waits out the player's grace time.</summary>
        [Fact]
        public void TouchingTheTutorialsStarFoeCostsOneHit()
        {
            ScriptFoe foe = StarFoe(out _);
            Player p = Scene.player;
            Global.HP = Global.MAXHP;
            int hits = Global.currenthits;
            // For ten frames the player is put on the foe's position; the hit count must rise by
            // exactly one.
            for (int i = 0; i < 10; i++)
            {
                p.x = foe.x;
                p.y = foe.y;
                game.Frames(1);
            }
            Assert.Equal(hits + 1, Global.currenthits);
        }

        /// <summary>A stage's song loops: it still plays past its length (the placeholder tracks last 0.1 s).</summary>
        [Fact]
        public void AStagesSongStillPlaysAfterItsLength()
        {
            Enter("miniboss 1");
            // Without audio there is no song to check, so the test ends here.
            if (!Game1.UseAudio) return;
            var song = MusicSound.CurrentSong;
            Assert.Same(MusicSound.songs[1].sound, song);
            // Half a second of real time passes the placeholder track's length before the state is
            // read.
            System.Threading.Thread.Sleep(500);
            game.Frames(2);
            Assert.Equal(Microsoft.Xna.Framework.Audio.SoundState.Playing, song.State);
        }

        /// <summary>A sound that fails to play stops and disposes every sound, and the set is built again once.</summary>
        [Fact]
        public void AFailedSoundDisposesEverySoundAndTheSetIsBuiltAgain()
        {
            if (!Game1.UseAudio) return;
            SoundArg[] old = Sound.sounds;
            // Disposing the jump instance makes its Play fail. After that, every sound in the old
            // array must be disposed and Sound.sounds must be a new array of live instances.
            Sound.jump.sound.Dispose();                              // Play throws on a disposed instance
            Sound.jump.Play();
            Assert.All(old, s => Assert.True(s.sound.IsDisposed));
            Assert.NotSame(old, Sound.sounds);
            Assert.All(Sound.sounds, s => Assert.False(s.sound.IsDisposed));
        }
    }
}
