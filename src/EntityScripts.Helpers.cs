using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;

namespace NowherePatrol
{
    /// <summary>
    /// The outer helpers every boss and foe script calls: boss HP bar, death and bonus sequences,
    /// level end, notices, warnings, pickups and the spawners of the registered small foes.
    /// </summary>
    public partial class EntityScripts : Script
    {
        #region timing

        /// <summary>Frame counts used as SceneEvent lengths (60 frames a second).</summary>
        public const int WaitShorter = 15, WaitShort = 30, Wait = 60, WaitLong = 120;

        /// <summary>Frames to a rate per second; see LiteScripts.c.</summary>
        public static float c(float frames)
        {
            return LiteScripts.c(frames);
        }

        /// <summary>The step that takes a 0..1 timer to 1 in the given number of frames.</summary>
        public static float Elapsed(float frames)
        {
            return World.Elapsed * c(frames);
        }

        public static SceneEvent EasyEvent(int time = 0, Action start = null, Action update = null, Action end = null, bool delta = false)
        {
            return Events.EasyEvent(time, start, update, end, delta);
        }

        #endregion

        #region boss state

        /// <summary>
        /// Sets the boss bar: BOSSHP is the 0..1 fraction the HUD draws, BOSSHPRAW and MAXBOSSHP
        /// the raw values. Bosses keep HP = MAXHP - Phase, so the fraction already spans all phases.
        /// </summary>
        public static void SetBossHP(float hp, float phase, float maxhp)
        {
            Global.BOSSHPRAW = hp;
            Global.MAXBOSSHP = maxhp;
            Global.BOSSHP = maxhp > 0 ? FP.clamp(hp / maxhp, 0f, 1f) : 0f;
        }

        /// <summary>
        /// True while the fight is still before the given phase and E's HP has fallen to hp: the
        /// caller then moves the fight to that phase.
        /// </summary>
        public static bool PhaseChange(Enemy E, float hp, int phase, int current)
        {
            return current < phase && E.HP <= hp;
        }

        /// <summary>Ends the level (the stage's LEVELEND, Global.TestEnt.Proxy(1)) after delay seconds.</summary>
        public static void EndLevel(float delay = 0f)
        {
            Alarm.add(() => Global.TestEnt.Proxy(1), delay);
        }

        /// <summary>
        /// Death sequence over the rectangle area (slow motion, smoke hits, then a burst; the entity
        /// is removed at the end when remove is set). Returns its length in frames.
        /// </summary>
        public static float DieFunc(Enemy E, Rectangle area, float multiplier = 1f, bool remove = true)
        {
            return DieFunc(E, area.Width, area.Height, multiplier, area.X - E.x, area.Y - E.y, remove);
        }

        /// <summary>Death sequence over a w × h area at E's position offset by (ox, oy); returns frames.</summary>
        public static float DieFunc(Enemy E, float w, float h, float multiplier = 1f, float ox = 0f, float oy = 0f, bool remove = true)
        {
            int firstamnt = 15;
            float firstamntdist = 0.125f;
            var d = new DieScope
            {
                E = E,
                ox = ox,
                oy = oy,
                w2 = w / 2f,
                h2 = h / 2f,
                multiplier = multiplier,
                secamnt = (int)Math.Max(1, firstamnt * multiplier),
                secamntdist = 0.125f,
                falltest = FX.Shrink,
                remove = remove
            };
            if (remove)
                E.canRemove = false;
            Alarm.add(() => Game1.TimeScale = 0.5f, 0.33f);
            // firstamnt - 2 smoke hits at random points of the area, 0.125 s apart.
            for (int j = firstamnt - 2; j-- > 0;)
            {
                int _j = j;
                Alarm.add(() =>
                {
                    float rx = E.x + ox + FP.rand((uint)Math.Max(1, w));
                    float ry = E.y + oy + FP.rand((uint)Math.Max(1, h));
                    for (int i = 3; i-- > 0;)
                    {
                        float fs = 90 + _j * 45 + 120 * i;
                        Scene.Emit.play(FX.AngleTwist, FP.array(rx, ry, 0.5f, 0.5f, fs, fs + 90, 60), FX.SmokeMediumAnim, false);
                    }
                    Sound.impactheavy.Play();
                    E.blink = 15;
                }, 0.33f + _j * firstamntdist);
            }
            float burst = 0.33f + firstamnt * firstamntdist;
            Alarm.add(d.EndCircleIn_Yes, burst);
            Alarm.add(d.EndCircleIn_No, burst + 1f);
            return (burst + 1f) * 60f;
        }

        private sealed partial class DieScope
        {
            public Enemy E;
            public float ox, oy, w2, h2, multiplier, secamntdist;
            public int secamnt;
            public Particle falltest;
            public bool remove;
        }

        /// <summary>
        /// The bonus round (encore): after seconds (the death sequence) start runs, then update runs
        /// every frame of the intermission, then end brings the boss back with the Encore notice.
        /// </summary>
        public static void initbonus(Entity E, float seconds, Action start, Action update = null, Action end = null)
        {
            Global.PAUSECOMBOTIMER = true;
            var se = new SceneEventHandler();
            se.AddList(Events.Wait((int)(seconds * 60)));
            se.AddList(BonusTransition(E, 120, start, end, update));
            se.Start();
        }

        /// <summary>
        /// Queues timed actions on se: a float sets how many seconds the next action runs (every
        /// frame); an action with no float before it runs once.
        /// </summary>
        static void TimedActions(SceneEventHandler se, object[] list)
        {
            float d = 0;
            foreach (object o in list)
            {
                if (o is float f)
                {
                    d = f;
                    continue;
                }
                se.Add(d > 0 ? Events.EasyEvent((int)(d * 60), null, (Action)o) : Events.EasyEvent(1, (Action)o));
                d = 0;
            }
        }

        /// <summary>Runs the events one after another on a handler of their own.</summary>
        static void RunEvents(params SceneEvent[] list)
        {
            var h = new SceneEventHandler();
            h.AddList(list);
            h.Start();
        }

        #endregion

        #region notices and warnings

        /// <summary>
        /// A notice in the HUD's list; the score is added (and the text changes to show it) once the
        /// notice has been up for 60 + 15 * delay frames.
        /// </summary>
        public static void ScoreNotify(string text, int score = 0, float delay = 0f)
        {
            var s = new ScoreNotification
            {
                scorestring = text + " " + (score > 0 ? "+" : "") + score,
                die = 3f + delay,
                n = new Notification(text, 0, 0) { alpha = 0 },
                offset = -1,
                score = score,
                delayboost = delay
            };
            Global.notifqueue.Add(s.n);
            var le = new LiteEntity { label = LiteEntity.MANUAL };
            le.Update = o => s.Update(le);
            le.Render = s.Render;
            FP.world.add(le);
        }

        /// <summary>A short label (markup) that rises above the player and blinks out.</summary>
        public static void Notify(string markup)
        {
            var m = new MagnetLabel { s = new SpriteText(Global.fontPixelEmulator), p = Scene.player, die = 1.5f };
            m.s.text = markup;
            m.s.alignment = Align.center;
            m.bul = new Bullet(m.p.x, m.p.y - 24, null, m.Update) { type = CollideType.none };
            m.bul.RenderScript = m.Render;
            FP.world.add(m.bul);
        }

        /// <summary>
        /// A big warning sign at the centre of the view. With a handler, the sign runs as its next
        /// event (the queued attack waits for it); without, it shows at once.
        /// </summary>
        public static void AddWarn(SceneEventHandler se = null)
        {
            Action show = () =>
            {
                Vector2 v = Game1.cam.UnCentered;
                Warn(v.X + Game1.WIDTH / 2, v.Y + Game1.HEIGHT / 2, 0, 60, true, false, false);
                Sound.bossshootminor.Play();
            };
            if (se == null)
                show();
            else
                se.AddListBefore(Events.EasyEvent(30, show));
        }

        #endregion

        #region pickups

        /// <summary>A star (MP) drop at xy; returns its bullet.</summary>
        public static Bullet Energy(float[] xy)
        {
            var s = new StarDrop { p = Scene.player, die = 600 };
            s.bul = new Bullet(xy[0], xy[1], null, s.Update) { type = CollideType.none };
            s.bul.RenderScript = s.Render;
            FP.world.add(s.bul);
            return s.bul;
        }

        /// <summary>A health drop at xy; returns its bullet.</summary>
        public static Bullet Heal(float[] xy)
        {
            var s = new HealthDrop { p = Scene.player, die = 600 };
            s.bul = new Bullet(xy[0], xy[1], null, s.Update) { type = CollideType.none };
            s.bul.RenderScript = s.Render;
            FP.world.add(s.bul);
            return s.bul;
        }

        public static void SmallPoof(float x, float y)
        {
            for (int i = 6; i-- > 0;)
                Scene.Emit.play(FX.Shrink, FP.array(x, y, 1f, 60f * i, 30f), FX.SmokeMediumAnim, true);
        }

        /// <summary>Takes an entity labelled for removal out of the room with a puff of smoke.</summary>
        static void SealOff(Entity m)
        {
            SmallPoof(m.cX, m.cY);
            FP.world.remove(m);
        }

        #endregion

        #region small foes

        /// <summary>
        /// Adds a ScriptFoe centred on (x, y) labelled "name$script": ScriptFoe.update runs the
        /// registered script (MISSILE, STAKE ...) and keeps name as its label. levelAngle carries
        /// the launch angle.
        /// </summary>
        static ScriptFoe SpawnFoe(string script, float x, float y, float angle, string name)
        {
            var f = new ScriptFoe(x - 8, y - 8) { label = name + "$" + script, levelWidth = 16, levelHeight = 16, levelAngle = angle };
            FP.world.add(f);
            return f;
        }

        public static ScriptFoe SpawnMissile(float x, float y, float angle, string name)
        {
            return SpawnFoe("missile", x, y, angle, name);
        }

        public static ScriptFoe SpawnStake(float x, float y, float angle, string name)
        {
            return SpawnFoe("stake", x, y, angle, name);
        }

        public static ScriptFoe SpawnMarcher(float x, float y, float angle, string name)
        {
            return SpawnFoe("marcher", x, y, angle, name);
        }

        public static ScriptFoe SpawnMagnet(float x, float y, string name)
        {
            return SpawnFoe("magnet", x, y, 0, name);
        }

        public static ScriptFoe SpawnBalloon(float x, float y, string name)
        {
            return SpawnFoe("balloon", x, y, 0, name);
        }

        #endregion

        /// <summary>
        /// A smoke trail the small foes keep beside them: while emits is set it puffs smoke at
        /// origin each frame, toward direction ± directionRange degrees (originZ, the draw depth, is kept).
        /// </summary>
        private sealed class SmokeTrail : Entity
        {
            public bool emits;
            public float direction, directionRange, originZ;
            public Vector2 origin;

            public override void update()
            {
                base.update();
                if (emits)
                    Scene.Emit.play(FX.Angular, FP.array(origin.X, origin.Y, 0.5f, direction + FP.randrange(directionRange), 30f), FX.SmokeMediumAnim, true);
            }
        }

        #region screen fades

        /// <summary>One fade of a screen tint: channel 'r' red, 'v' dark, 'c' white; from/to in percent.</summary>
        private sealed class HSVFade
        {
            public Color color;
            public float from, to;

            public static HSVFade TRANSITION_ONE(char channel, int from, int to)
            {
                return new HSVFade { color = channel == 'r' ? Color.Red : channel == 'v' ? Color.Black : Color.White, from = from / 100f, to = to / 100f };
            }
        }

        /// <summary>Runs a fade over the view for the given seconds, then calls done and leaves.</summary>
        private sealed class Transition : Entity
        {
            float seconds, t;
            HSVFade fade;
            Action done;

            public Transition(float seconds, HSVFade fade, Action done) : base(0, 0)
            {
                this.seconds = seconds;
                this.fade = fade;
                this.done = done;
                layer = -20;
            }

            public override void update()
            {
                base.update();
                t += World.Elapsed / seconds;
                if (t < 1f)
                    return;
                if (done != null)
                    done();
                FP.world.remove(this);
            }

            public override void render(SpriteBatch target)
            {
                base.render(target);
                Primitives2D.FillRectangle(target, Game1.cam.UnCentered, new Vector2(Game1.WIDTH, Game1.HEIGHT), new Color(fade.color, FP.lerp(fade.from, fade.to, Math.Min(t, 1f))));
            }
        }

        #endregion
    }
}
