/*
 * Holds the per-enemy state objects for scripted minions and a rift hazard. Each object keeps the
 * fields its callbacks need and exposes Update, Render and OnDeath methods that the foe or bullet
 * framework calls every frame. A rift shares one RiftState across its pieces: RiftSegment.Spawn
 * builds a RiftPiece and a Bullet whose update and render callbacks are that piece's methods. The
 * crawler, burrow, drift and lock states run a spawn phase while spawned is non-negative, then
 * scroll with the ambient speed and count a die fuse down to self-destruction. On death, most of
 * them add a bullet that runs the script "mob_" plus the foe's label.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Entities;
using Steamworks;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Microsoft.Xna.Framework.Media;
using NCalc;

namespace NowherePatrol {
    public partial class EntityScripts : Script {
        private static string NAME = "";
        private static string PATH = "";
        /// <summary>
        /// Prefix for mob bullet scripts. For a label "x", the spawn phases register
        /// "Content/Scripts/mob_x.bum".
        /// </summary>
        public static string BULLETSCRIPTDIR = "Content/Scripts/";
        /// <summary>
        /// These atlas regions are static, so every crawler shares them. CrawlerState.Render must
        /// therefore set position, flip and shader before each draw rather than rely on earlier
        /// values.
        /// </summary>
        public static Image EYE = new Image(Game1.Request<Texture2D>("graphics/entity/mob/minion_atlas"), new Rectangle(59, 70, 34, 34));
        public static Image TOP = new Image(Game1.Request<Texture2D>("graphics/entity/mob/minion_atlas"), new Rectangle(24, 70, 34, 34));
        public static Image BOTTOM = new Image(Game1.Request<Texture2D>("graphics/entity/mob/minion_atlas"), new Rectangle(24, 105, 34, 18));
        /// <summary>
        /// The 128-pixel strip is cut into 32 by 32 frames, which gives four frames side by side.
        /// </summary>
        public static Spritemap WING = new Spritemap(Game1.Request<Texture2D>("graphics/entity/mob/minion_atlas"), new Rectangle(0, 0, 128, 32), 32, 32);
        /// <summary>
        /// Settings shared by every piece of one rift. The pieces read the scale targets, the
        /// origin px/py, the direction data, size and damage D from here, and they all increment
        /// the same staticX counter.
        /// </summary>
        internal sealed class RiftState {
            public Animation brief;
            public Image rift;
            public float basex = 0;
            public float finalx;
            public float finaly;
            public float px;
            public float py;
            public float ang;
            public float[] angs;
            public float staticX = 0;
            public float size=0;
            public int D=0;
            public Bullet bc;

            /// <summary>
            /// Bullet update callback for the brief image. It drifts with the ambient speed and
            /// bobs up to 2 pixels around startY with scene time. Its scale pulses by up to 5% on
            /// each axis, out of phase, so it squashes and stretches.
            /// </summary>
            public void UpdateBrief(Bullet b) {
                b.x += Bullet.ambientspeed;
                b.y = b.startY + (float)Math.Cos(Scene.t * 0.1f) * 2;
                brief.scaleX = 1 + (float)Math.Cos(b.t * 0.1f) * 0.05f;
                brief.scaleY = 1 + (float)Math.Sin(b.t * 0.1f) * 0.05f;
                brief.frame = 0;
            }

            /// <summary>
            /// Destroys the carrier bullet bc, which must already be assigned.
            /// </summary>
            public void DestroyCarrier() {
                bc.destroy();
            }
        }
        private static Func<float, float> Easer = Easing.linear;
        private static int[] bridgequeue = new int[] { -1, -1, -1, -1, -1, -1 };
        private static Vector3 BridgeForce = Vector3.Zero;
        private static float bridgedelta = -1;
        private static Vector3 BridgeSine = Vector3.Zero;
        private static bool pawndeath = false;
        /// <summary>
        /// One position along a rift. _i is the index that sets both the piece's distance from the
        /// origin and which entry of state.angs it uses.
        /// </summary>
        internal sealed class RiftSegment {
            public RiftState state;
            public int _i;
            /// <summary>
            /// Builds one RiftPiece and its Bullet. The piece draws and times itself through the
            /// bullet's callbacks, so nothing else needs to keep a reference to it.
            /// </summary>
            public void Spawn() {
                float ang;
                EntityScripts.RiftSegment.RiftPiece f = new EntityScripts.RiftSegment.RiftPiece();
                f.segment = this;
                f.state = state;
                // The piece starts at the base width and zero height, so Render grows it in from
                // nothing.
                f.scaleX = state.basex;
                f.scaleY = 0;
                f.angle = state.ang;
                ang = -0f;
                f.t = 0;
                // Random phase offset for the shader time, so neighbouring pieces do not ripple in
                // step.
                f.o = FP.rand(100);
                f.sign = 1f;
                // Degrees to radians, negated. For non-negative _i the index is 0 to 7, and an
                // entry of 90 gives -1.5707964.
                ang = state.angs[_i % 8] * -0.017453292f;
                // At 0 or 180 degrees the piece angle becomes twice state.ang, because it already
                // held state.ang. At 90 or 270 degrees it is 0. Otherwise it is the radian value
                // minus a quarter turn, so 45 degrees gives about -2.356.
                if (ang == -3.1415927f || ang == -0f)
                    f.angle += state.ang;
                else if (ang == -4.712389f || ang == -1.5707964f)
                    f.angle = 0;
                else {
                    f.angle = ang + -1.5707964f;
                }
                f.bul = new Bullet(null, state.px, state.py, f.Update);
                // The collision radius grows with size: size 0 gives 8 and size 1 gives 16. The
                // circle is offset by minus the radius on both axes.
                float radius = 8+8 * state.size;
                f.bul.mask = new Circle((int)radius, -(int)radius, -(int)radius);
                f.bul.label = "NO";
                f.bul.HP = 100;
                // Pushes the piece out along ang by 8 pixels per index, so at 0 degrees _i = 3
                // sits 24 pixels right of px.
                f.bul.x += (float)Math.Cos(ang) * 8 * _i;
                f.bul.y += (float)Math.Sin(ang) * 8 * _i;
                f.bul.RenderScript = f.Render;
                f.bul.interrupt = true;
                f.bul.emit = false;
                Scene.player.hurt = 144;
                FP.world.add(f.bul);
            }
            /// <summary>
            /// Animation state for one piece. t runs a two-stage tween: 0 to 1 grows the height and
            /// 1 to 2 grows the width. sign is +1 while growing and -1 while retracting.
            /// </summary>
            internal sealed class RiftPiece {
                public RiftSegment segment;
                public RiftState state;

                public float scaleX;
                public float scaleY;
                public float angle;
                public float t;
                public float o;
                public float sign;
                public Bullet bul;

                /// <summary>
                /// staticX lives in the shared state and each piece adds 1 per frame. With four
                /// pieces it passes 60 after 16 frames, and from then on every piece scrolls with
                /// the ambient speeds.
                /// </summary>
                public void Update(Bullet b) {
                    state.staticX += 1;
                    if (state.staticX > 60) {
                        b.x += Global.AmbientSpeed;
                        b.y += Global.AmbientSpeedY;
                    }
                    // D is in hundredths, so D = 150 deals 1.5 damage.
                    b.DMG = state.D * 0.01f;
                    b.img = state.rift;
                    // The piece only collides as a bullet while growing; once sign turns -1 its
                    // type is 0.
                    b.type = sign >= 1 ? CollideType.bullet : 0;
                    Global.MPGainer = 0;
                }

                /// <summary>
                /// Render is where t and sign change, so it drives the piece's whole lifetime as
                /// well as its drawing.
                /// </summary>
                public void Render(SpriteBatch T) {
                    // Retracts after 45 + 15 * size bullet frames, for example 60 frames when size
                    // is 1.
                    if (bul.t > 45 + 15 * state.size)
                        sign = -1;
                    // t only drops below zero while retracting, and at that point the bullet is
                    // removed.
                    if (t < 0)
                        bul.destroy();
                    // Stage one: the height bounces out toward finaly. It grows at 32 times the
                    // frame time and shrinks at 3 times.
                    if (t < 1) {
                        scaleY = FP.lerp(0, state.finaly, Easing.bounceOut(t));
                        t += World.Elapsed * (sign==1?32:3)*sign;
                    } else {
                        // Stage two advances at 16 times the frame time while growing and 2 times
                        // while shrinking. Growth is clamped at 2.
                        if (t < 2)
                        {
                            t += World.Elapsed * (sign == 1 ? 16 : 2) * sign;
                        } else
                            t = 2;
                        // A retracting piece at or past 2 is first clamped to exactly 2 and then
                        // nudged below it here. Without this step it would stay pinned at 2.
                        if (sign == -1 && t == 2)
                            t += World.Elapsed * 2 * sign;
                        // The width eases from basex to finalx as t goes from 1 to 2.
                        scaleX = FP.lerp(state.basex, state.finalx, Easing.bounceIn(t - 1));
                    }
                    // At full size both scales jitter each frame by one of 0.1, -0.1 or 0.05,
                    // which makes the rift flicker.
                    if (t >= 2) {
                        scaleX = state.finalx + FP.choose(0.1f, -0.1f, 0.05f);
                        scaleY = state.finaly + FP.choose(0.1f, -0.1f, 0.05f);
                    }
                    // Each piece hides the rift once every 8 frames, offset by its index, so
                    // pieces blink on different frames. state.rift is one shared Image, so every
                    // piece sets its position, scale and angle before drawing it.
                    state.rift.visible = !(((Scene.t + segment._i) % 8) == 0);
                    // The mask shader is sampled with linear wrap during the rift draw, and point
                    // wrap is restored afterward for the sprites drawn next.
                    Game1.gd.SamplerStates[0] = SamplerState.LinearWrap;
                    Game1.gd.SamplerStates[1] = SamplerState.LinearWrap;
                    Global.BlackMask.Parameters["MaskTexture"].SetValue(Global.RIFT_TEXTURE);
                    Global.BlackMask.Parameters["texdistort"].SetValue(new Vector2(1, 1));
                    Global.BlackMask.Parameters["time"].SetValue(new Vector2((Scene.t + o) * 0.05f));
                    state.rift.x = bul.x;
                    state.rift.y = bul.y;
                    state.rift.scaleX = scaleX;
                    state.rift.scaleY = scaleY;
                    state.rift.angle = angle;
                    state.rift.blend = null;
                    state.rift.render(T);
                    Game1.gd.SamplerStates[0] = SamplerState.PointWrap;
                    Game1.gd.SamplerStates[1] = SamplerState.PointWrap;
                }
            }
        }
        /// <summary>
        /// State for a walking minion that lunges along the ground, arms itself when near the
        /// player and fires its mob script when it dies.
        /// </summary>
        private sealed class CrawlerState {
            public ScriptFoe E;
            public float dir;
            public float jump;
            public float jumpdelay;
            public Player p;
            public float spawned;
            public int die;
            public bool dead;
            public Bullet a;
            public bool fire;
            public float xdif;
            public float ydif;
            public float prevx;
            public float prevy;
            public float xt;
            public float yt;
            /// <summary>
            /// Flips the walk direction, which also mirrors the top and eye sprites in Render.
            /// </summary>
            public void Turn() { dir *= -1; }
            /// <summary>
            /// The dead flag makes repeated calls do nothing. The crawler adds its script bullet
            /// whether or not fire is set, and posts a score only when HP has reached zero.
            /// </summary>
            public void OnDeath()
            {
                if (!dead)
                {
                    dead = true;
                    a = new Bullet(E.x + 16, E.y + E.halfHeight, null, "mob_" + E.label);
                    a.parent = E;
                    FP.world.add(a);
                    if (E.HP <= 0)
                        EntityScripts.ScoreNotify(FP.choose(new string[] { "Slaughtered", "Killed", "Blasted" }) + "!", 50000, 0f);
                    E.spd *= 0;
                    E.destroyed = true;
                }
            }
            /// <summary>
            /// xdif is the horizontal change since prevx and is zeroed while the foe is
            /// interrupted. xt and yt accumulate motion for the render ripple.
            /// </summary>
            public void Update(Entity _e) {
                if (E.interupted != 0) {
                    xdif = 0;
                }
                else {
                    xdif = E.x - prevx;
                    xt += xdif;
                    ydif = E.y - prevy;
                    yt += 0.1f + ydif * 0.5f;
                }
                // Spawn phase. spawned must pass through exactly 1 for the mob script to be
                // registered. Because lerp(0, 1, x) is x, y runs from levelHeight away from startY
                // back to startY as spawned falls from 1 to 0.
                if (spawned>=0) {
                    if (spawned == 1)
                        Global.AddScript("mob_" + E.label, "", BULLETSCRIPTDIR + "mob_" + E.label + ".bum");
                    spawned -= World.Elapsed;
                    E.y = E.startY + FP.lerp(0, 1, Easing.quintInOut(spawned)) * E.levelHeight;
                } else {
                    if (E.HP>0) {
                        E.x += Global.AmbientSpeed;
                        if (die == 0) {
                            E.spd.X = FP.approach(E.spd.X, 0, 0.1f);
                            // When the player is above, jump is set to 120 and then counts down by
                            // 1 per frame.
                            if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0) {
                                jump = (120);
                            }
                            var dir2 = 0.25f;
                            // Every 15 grounded frames (60 * 0.25), the crawler lunges at 1.5 in
                            // dir. Since spd.X decays by 0.1 per frame, a lunge dies out in those
                            // same 15 frames.
                            if (E.onGround && jumpdelay >= (60) * dir2) {
                                if (jumpdelay >= (60) * dir2)
                                    jumpdelay = 0;
                                E.spd.X = dir * 1.5f;
                            }
                            jumpdelay++;
                            if (jump > (0))
                                jump = FP.approach(jump, 0, 1);
                        } else
                            E.spd = Vector2.Zero;
                        // Coming within 32 pixels of the player starts a 45-frame fuse; after 44
                        // decrements die reaches 1 and the foe is destroyed.
                        if (die == 0 && FP.distance(E.Center, p.Position) < (32)) {
                            die = 45;
                            E.blink = chargemax;
                        }
                        if (die>0)
                            die--;
                        if (die == 1) {
                            E.destroy();
                            fire = true;
                        }
                    }
                }
            }
            /// <summary>
            /// Draws the body twice through the ripple shader, first gray and then white with its
            /// time shifted by 6. Next it draws a black 32 by 25 box with a purple bar chargemax
            /// wide over it, and finally the top and eye mirrored by -dir.
            /// </summary>
            public void Render(SpriteBatch T) {
                EYE.shader = E.shader;
                BOTTOM.x = E.cX;
                BOTTOM.y = E.y + TOP.height - 4;
                BOTTOM.shader = Global.AngRipple;
                Global.AngRipple.Parameters["dcos"].SetValue(2f);
                Global.AngRipple.Parameters["dsin"].SetValue(0f);
                Global.AngRipple.Parameters["rippleamount"].SetValue(0.01f);
                Global.AngRipple.Parameters["time"].SetValue((float)(xdif + Scene.t * 0.1f));
                BOTTOM.UseTarget = true;
                BOTTOM.color = Color.Gray;
                BOTTOM.render(T);
                BOTTOM.color = Color.White;
                Global.AngRipple.Parameters["time"].SetValue((float)(xdif + Scene.t * 0.1f + 6));
                BOTTOM.render(T);
                Primitives2D.FillRectangle(T, E.Position + new Vector2(1 + E.halfWidth - 16 - 2, 14), new Vector2(32, 25), Color.Black);
                Primitives2D.FillRectangle(T, E.Position + new Vector2(1 + E.halfWidth - 16 - 1, 14), new Vector2(chargemax, 25), new Color(70, 55, 127));
                TOP.x = E.cX;
                TOP.y = E.y;
                TOP.flip((int)(-dir), 1);
                EYE.flip((int)(-dir), 1);
                TOP.render(T);
                EYE.x = TOP.x;
                EYE.y = TOP.y;
                EYE.render(T);
            }
        }
        /// <summary>
        /// State for a minion that bursts out of a surface at levelAngle, shifts one unit every 60
        /// timer frames and arms a fuse when timer runs out.
        /// </summary>
        private sealed class BurrowState {
            public ScriptFoe E;
            public float jump;
            public float jumpdelay;
            public Player p;
            public float spawned;
            public int die;
            public bool dead;
            public Bullet a;
            public bool fire;
            public float timer;
            public Image img;
            public Vector2 spawnvector;
            public void Render(SpriteBatch T) { img.x = E.x; img.y = E.y; img.shader = E.shader; img.render(T); }
            /// <summary>
            /// The script bullet appears only when the label is not "null" and fire is set. fire is
            /// set only by the fuse, so a burrower shot to death fires nothing. The bullet's index
            /// is levelAngle truncated.
            /// </summary>
            public void OnDeath() {
                if (!dead) {
                    dead = true;
                    if ((E.label != "null") && fire) {
                        a = new Bullet(E.x + E.halfWidth, E.y + E.halfHeight, null, "mob_" + E.label);
                        a.parent = E;
                        a.index = (int)E.levelAngle;
                        FP.world.add(a);
                    }
                    if (E.HP <= 0)
                        EntityScripts.ScoreNotify(FP.choose(new string[] { "Slaughtered", "Killed", "Blasted" }) + "!", 20000, 0f);
                    E.spd *= 0;
                    E.destroyed = true;
                }
            }
            public void Update(Entity _e) {
                Vector2 spawnvect;
                float m;
                if (spawned >= 0) {
                    // The mask is rebuilt each spawn frame as a level-sized square. "- 90 + 90 +
                    // 180" nets +180, so levelAngle 0 gives a mask angle of 270, and the image
                    // uses the same angle in negated radians.
                    E.mask = Polygon.Square(E.levelWidth, E.levelHeight, 0, 0, new Vector2(E.levelWidth, E.levelHeight) / 2);
                    img.offset = E.Size / 2;
                    img.angle = (((E.mask as Polygon).angle = E.levelAngle + 90 + 180)) * -0.017453292f;
                        if (spawned == 1 && E.label != "null")
                            Global.AddScript("mob_" + E.label, "", BULLETSCRIPTDIR + "mob_" + E.label + ".bum");
                        spawned -= World.Elapsed;
                    // The offset points along levelAngle + 180 with length levelHeight. Easing
                    // curves map 1 to 1 and 0 to 0, so the foe starts a full levelHeight away and
                    // bounces into StartPosition as spawned reaches 0.
                    spawnvect = FP.Direction(E.levelAngle - 90 + 90 + 180, E.levelHeight);
                        spawnvector = FP.lerp(spawnvect, Vector2.Zero, 1 - Easing.bounceInOut(spawned));
                        E.Position = E.StartPosition + spawnvector;
                }else {
                    if (E.HP > 0) {
                        E.x += Global.AmbientSpeed;
                        if (die == 0) {
                            if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0) {
                                jump = (120);
                            }
                            var dir2 = 0.25f;
                            if (E.onGround && jumpdelay >= (60) * dir2) {
                                if (jumpdelay >= (60) * dir2)
                                    jumpdelay = 0;
                            }
                            jumpdelay++;
                            if (jump > (0))
                                jump = FP.approach(jump, 0, 1);
                        } else
                            E.spd = Vector2.Zero;
                        // timer falls by 1 per frame, so its starting value sets how long the
                        // burrower lives before a 120-frame fuse. Blinking starts at 90.
                        if (timer <= 0 && die == 0) {
                            die = 120;
                            E.blink = 90;
                        }
                        timer--;
                        // When timer lands on a multiple of 60, the foe moves one unit opposite
                        // the direction its spawn offset pointed.
                        if (timer % 60 == 0) {
                            m = E.levelAngle - 90 + 90 + 180;
                            var n = FP.Direction(m, 1);
                            E.Position -= n;
                        }
                        if (die>0)
                            die--;
                        if (die == 1) {
                            fire = true;
                            E.destroy();
                        }
                    }
                }
            }
        }
        #region drift
        /// <summary>
        /// State for a flying minion that steers toward a bobbing point above the player, hovers
        /// over ground and self-destructs near the player.
        /// </summary>
        private sealed class DriftState {
            public ScriptFoe E;
            public float jump;
            public float jumpdelay;
            public Player p;
            public float spawned;
            public int die;
            public bool dead;
            public Bullet a;
            public bool fire;
            public float drift;
            public float xdif;
            public float ydif;
            public float prevx;
            public float prevy;
            public float xt;
            public float yt;
            public Spritemap wing;
            public float angle;
            /// <summary>
            /// Reverses the vertical speed, triples it and applies it at once: spd.Y of 1 becomes
            /// -3 and y moves up by 3.
            /// </summary>
            public void Bounce() {
                E.spd.Y *= -3f;
                E.y += E.spd.Y;
            }
            /// <summary>
            /// Unlike the burrower, the drifter adds its script bullet whenever the label is not
            /// "null", even if fire was never set.
            /// </summary>
            public void OnDeath() {
                if (!dead) {
                    dead = true;
                    if ((E.label != "null")) {
                        a = new Bullet(E.x + E.halfWidth, E.y + E.halfHeight, null, "mob_" + E.label);
                        a.parent = E;
                        FP.world.add(a);
                    }
                    if (E.HP <= 0)
                        EntityScripts.ScoreNotify(FP.choose(new string[] { "Slaughtered", "Killed", "Blasted" }) + "!", 10000, 0f);
                    E.spd *= 0;
                    E.destroyed = true;
                }
            }
            /// <summary>
            /// xt grows by at least 0.125 per frame plus a tenth of the horizontal movement, and yt
            /// by 0.025 plus a tenth of the vertical movement. Render uses both as the wing-flap
            /// phase. A smoke puff is emitted every 8th scene frame unless the game is paused.
            /// </summary>
            public void Update(Entity _e) {
                xdif = E.x - prevx;
                xt += 0.125f + Math.Abs(xdif * 0.1f);
                ydif = E.y - prevy;
                yt += 0.025f + ydif * 0.1f;
                prevx = E.x;
                prevy = E.y;
                if (Scene.t % 8 == 0 && !Scene.PAUSE)
                    Scene.BackEmit.play(FX.Smoke, FP.array(E.x, E.y, 0f, 0f), FX.SmokeAnim, true);
                if (E.HP > 0) {
                    // Spawn phase: the mask is centred and speed eases toward zero by 1% per
                    // frame. spawned falls three times faster than frame time, so this phase is a
                    // third as long as the crawler's.
                    if (spawned >= 0) {
                        E.mask = Polygon.Square(E.levelWidth, E.levelHeight, -E.levelWidth/2, -E.levelHeight/2);
                        E.img.centerOrigin();
                        E.spd = Vector2.Lerp(E.spd, Vector2.Zero, 0.01f);
                            if (E.label != "null" && spawned == 1)
                            Global.AddScript("mob_" + E.label, "", BULLETSCRIPTDIR + "mob_" + E.label + ".bum");
                        spawned -= World.Elapsed * 3;
                    } else {
                        if (E.HP > 0) {
                            E.x += Global.AmbientSpeed;
                            if (spawned <= 0)
                                E.spd = Vector2.Lerp(E.spd, FP.Direction(E.angle = FP.LerpAngle(E.angle, FP.angle(E.Center, p.Center - new Vector2(0, (float)Math.Abs(Math.Cos(Scene.t * 0.25f)) * 32)), 0.04f), (1.5f - drift)), drift);

                            // Ground within 32 pixels below pushes the drifter up by 0.25 per
                            // frame, which keeps it hovering.
                            if (E.touch(CollideType.level, E.x, E.y + 32))
                            {
                                E.spd.Y -=0.25f;
                            }
                            if (die == 0) {
                                if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0) {
                                    jump = (120);
                                }
                                var dir2 = 0.25f;
                                if (E.onGround && jumpdelay >= (60) * dir2) {
                                    if (jumpdelay >= (60) * dir2)
                                        jumpdelay = 0;
                                }
                                jumpdelay++;
                                if (jump > (0))
                                    jump = FP.approach(jump, 0, 1);
                            }
                            // Proximity starts a 180-frame fuse, with blinking starting at 168.
                            if (die == 0 && FP.distance(E.Center, p.Position) < (32)) {
                                die = 180;
                                E.blink = 168;
                            }
                            if (die > 0)
                                die--;
                            if (die == 1) {
                                fire = true;
                                E.destroy();
                            }
                        }
                    }
                }
                // Once boss HP is zero or below, the foe is removed from the world in any state.
                if (Global.BOSSHP<=0) {
                    FP.world.remove(E);
                }
            }
            /// <summary>
            /// Draws two mirrored wings from the centre, then an additive glow from frame 3.
            /// </summary>
            public void Render(SpriteBatch T) {
                wing.shader = E.shader;
                float targetAngle = (((E.mask as Polygon).angle = FP.angle(Vector2.Zero, E.spd)));
                if ((targetAngle < 45 || targetAngle > 315))
                angle = FP.LerpAngle(angle * -57.29578f, targetAngle, 0.5f) * -0.017453292f;
                Vector2 vector = FP.anchorTo(E.Center - (E.Center - p.Center), E.Center, (5));
                int dir = p.cX <= E.cX ? 1 : -1;

                float dir2 = 0;
                wing.setpos(E.Center);
                wing.x -= 2;
                float s = (float)((Math.Cos(xt + yt)));
                float c = (float)((Math.Cos(yt)));
                // s ranges from -1 to 1, so the width flaps between 0 and 1. The wing on the side
                // away from the player is drawn at 75%: with s = 0 and the player to the right,
                // the left wing is 0.375 wide.
                wing.scaleX = 0.5f + s * (0.5f);
                wing.scaleX *= (dir == -1 ? 0.75f : 1f);
                // The two negations leave xdif * 10 degrees in radians. The vertical term is
                // subtracted here and added for the other wing, so vertical motion spreads the
                // wings in opposite directions.
                wing.angle = -(xdif * 10) * -0.017453292f - ydif * 0.1f;
                wing.origin.X = 0;
                wing.origin.Y = 16;
                wing.flip(1, 1);
                wing.blend = null;
                wing.frame = 0;
                wing.scale = 1f;
                // The tint moves toward red over the fuse: white at die 180 and half red at 90.
                if (die > 0)
                wing.color = Color.Lerp(Color.White, Color.Red, 1 -die / (float)(180));
                wing.render(T);
                wing.origin.X = 32;
                wing.setpos(E.Center);
                wing.x -= 2;
                wing.angle = -(xdif * 10) * -0.017453292f + ydif * 0.1f;
                wing.flip(-1, 1);
                wing.scaleX = 0.5f + s * (0.5f);
                wing.scaleX *= (dir == 1 ? 0.75f : 1f);
                wing.render(T);
                wing.scaleX = 1f;
                wing.scale = 1f;
                wing.angle = 0;
                wing.centerOrigin();
                wing.frame = 3;
                wing.blend = PSBlendState.LinearDodge;
                wing.x = E.cX;
                wing.y = E.cY;
                // The glow keeps the current tint but at an alpha of 32.
                wing.color.A = 32;
                wing.render(T);
                // Resets the shared colour, so the next frame starts white even when no fuse is
                // running.
                wing.color = Color.White;
            }
        }
        #endregion
        #region lock
        /// <summary>
        /// Like the drifter, but a locked one circles an anchor point instead of moving freely.
        /// </summary>
        private sealed class LockState {
            public ScriptFoe E;
            public float jump;
            public float jumpdelay;
            public Player p;
            public float spawned;
            public int die;
            public bool dead;
            public Bullet a;
            public bool fire;
            public bool locked;
            public float t;
            public float xdif;
            public float ydif;
            public float prevx;
            public float prevy;
            public float xt;
            public float yt;
            public Spritemap wing;
            public float angle;
            /// <summary>
            /// Fires only after the fuse, placed 16 pixels up and left of centre.
            /// </summary>
            public void OnDeath() {
                if (!dead) {
                    dead = true;
                    if ((E.label != "null") && fire) {
                        a = new Bullet(E.x + E.halfWidth - 16, E.y + E.halfHeight - 16, null, "mob_" + E.label);
                        a.parent = E;
                        FP.world.add(a);
                    }
                    if (E.HP <= 0)
                        EntityScripts.ScoreNotify(FP.choose(new string[] { "Slaughtered", "Killed", "Blasted" }) + "!", 5000, 0f);
                    E.spd *= 0;
                    E.destroyed = true;
                }
            }
            public void Update(Entity _e) {
                xdif = E.x - prevx;
                xt += 0.125f + Math.Abs(xdif * 0.1f);
                ydif = E.y - prevy;
                yt += 0.025f + ydif * 0.1f;
                prevx = E.x;
                prevy = E.y;
                // t counts frames and drives the locked wobble.
                t += 1;
                if (Scene.t % 8 == 0 && !Scene.PAUSE)
                    Scene.BackEmit.play(FX.Smoke, FP.array(E.x, E.y, 0f, 0f), FX.SmokeAnim, true);
                // While alive, the mask and image turn to face the velocity.
                if (E.HP > 0)
                    E.img.angle = (((E.mask as Polygon).angle = FP.angle(Vector2.Zero, E.spd))) * -0.017453292f;
                if (spawned >= 0) {
                    E.mask = Polygon.Square(E.levelWidth, E.levelHeight, -E.levelWidth / 2, -E.levelHeight / 2);
                    E.img.centerOrigin();
                        if (E.label != "null" && spawned == 1)
                        Global.AddScript("mob_" + E.label, "", BULLETSCRIPTDIR + "mob_" + E.label + ".bum");
                    spawned -= World.Elapsed * 3;
                } else {
                    if (E.HP > 0) {
                        // A locked foe's anchor scrolls with the ambient speed, and the foe sits
                        // within ±6 by ±6.5 of it. The two axes use different rates, 0.02 and
                        // 0.01, so the path traces a looping figure rather than a circle.
                        if (locked) {
                            E.StartPosition.X += Global.AmbientSpeed;
                            E.Position = E.StartPosition + new Vector2((float)(Math.Sin(t * 0.02f) * 6), (float)(Math.Cos(t * 0.01f) * 6.5f));
                        }
                        else
                            E.x += Global.AmbientSpeed;
                        if (die == 0) {
                            if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0) {
                                jump = (120);
                            }
                            var dir2 = 0.25f;
                            if (E.onGround && jumpdelay >= (60) * dir2) {
                                if (jumpdelay >= (60) * dir2)
                                    jumpdelay = 0;
                            }
                            jumpdelay++;
                            if (jump > (0))
                                jump = FP.approach(jump, 0, 1);
                        }
                        if (die == 0 && FP.distance(E.Center, p.Position) < (32)) {
                            die = 180;
                        }
                        // Blinking starts on the frame the fuse begins, before the first
                        // decrement.
                        if (die == 180)
                            E.blink = 168;
                        if (die > 0)
                            die--;
                        if (die == 1) {
                            fire = true;
                            E.destroy();
                        }
                    }
                }
                if (Global.BOSSHP <= 0) {
                    FP.world.remove(E);
                }
            }
            /// <summary>
            /// Same wing drawing as the drifter, but with frame 2, an extra swing of up to 0.3
            /// radians from cos(yt) in opposite directions, and a glow at 0.75 scale.
            /// </summary>
            public void Render(SpriteBatch T) {
                wing.shader = E.shader;
                float targetAngle = (((E.mask as Polygon).angle = FP.angle(Vector2.Zero, E.spd)));
                if ((targetAngle < 45 || targetAngle > 315))
                    angle = FP.LerpAngle(angle * -57.29578f, targetAngle, 0.5f) * -0.017453292f;
                Vector2 vector = FP.anchorTo(E.Center - (E.Center - p.Center), E.Center, (5));
                int dir = p.cX <= E.cX ? 1 : -1;


                wing.setpos(E.Center);
                wing.x -= 2;
                float s = (float)((Math.Cos(xt + yt)));
                float c = (float)((Math.Cos(yt)));
                wing.scaleX = 0.5f + s * (0.5f);
                wing.scaleX *= (dir == -1 ? 0.75f : 1f);
                wing.angle = -(xdif * 10) * -0.017453292f - ydif * 0.1f - c * 0.3f;
                wing.origin.X = 0;
                wing.origin.Y = 16;
                wing.flip(1, 1);
                wing.blend = null;
                wing.frame = 2;
                wing.scale = 1f;
                if (die > 0)
                wing.color = Color.Lerp(Color.White, Color.Red, 1 - die/(float)(6 * 100));
                    wing.render(T);
                wing.origin.X = 32;
                wing.setpos(E.Center);
                wing.x -= 2;
                wing.angle = -(xdif * 10) * -0.017453292f + ydif * 0.1f + c * 0.3f;
                wing.flip(-1, 1);
                wing.scaleX = 0.5f + s * (0.5f);
                wing.scaleX *= (dir == 1 ? 0.75f : 1f);
                wing.render(T);
                wing.scaleX = 1f;
                wing.scale = .75f;
                wing.angle = 0;
                wing.centerOrigin();
                wing.frame = 3;
                wing.blend = PSBlendState.LinearDodge;
                wing.x = E.cX;
                wing.y = E.cY;
                wing.color.A = 32;
                wing.render(T);
                wing.color = Color.White;
            }
        }
        #endregion
    }
}
