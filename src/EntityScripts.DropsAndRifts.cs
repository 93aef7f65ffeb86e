/*
 * Script objects whose Update and Render methods run for bullets and script foes: collectible
 * drops, a keyboard-driven test foe, score notifications, a floating label and two kinds of rift.
 * Update receives the entity each step and handles pull, pickup, expiry and damping, while Render
 * reads a stored field and draws. The drops share the global consumable and upgrade images, and
 * the rifts of one spawner share one RiftData image. Because of that sharing, each Render sets
 * position, frame, scale or blend before drawing, and several put scale or blend back afterwards.
 * Rift spawners pass the rift's Update to the new bullet's constructor, set its RenderScript, and
 * share a drift counter among all rifts they create.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        /// <summary>
        /// Spawns twinkle particles around a pickup on a frame schedule shared by several drops.
        /// The first burst fires when t is a multiple of period, the second when t + 2 is a
        /// multiple of 6. With period 4, t = 4 hits both, t = 8 only the first and t = 10 only the
        /// second. Both tests use exact float modulo, so t has to land exactly on a multiple to
        /// match.
        /// </summary>
        private static void EmitPickupSparkles(float x, float y, float t, float period)
        {
            if (t % period == 0f)
            {
                // Random offset within FP.randrange(4) by FP.randrange(8), with the third value
                // picked from 1 or 2; the second burst below uses wider offsets and a fixed 2.
                Scene.Emit.play(FX.Shrink, FP.array<float>(new float[] { x + FP.randrange(4u, false), y + FP.randrange(8u, false), FP.choose<int>(new int[] { 1, 2 }), 90f, 45f }), FX.WarningSmallAnim, true);
            }
            if ((t + 2f) % 6f == 0f)
            {
                Scene.Emit.play(FX.Shrink, FP.array<float>(new float[] { x + FP.randrange(10u, false), y + FP.randrange(16u, false), 2f, 90f, 45f }), FX.TinyFlashAnim, true);
            }
        }

        private sealed partial class BigStarDrop
        {
            public NowherePatrol.Entities.Bullet bul;
            /// <summary>
            /// Lifetime in bullet frames; it also drives the blink schedule in Render.
            /// </summary>
            public int die;

            /// <summary>
            /// Draws through the shared Global.consumable image at frame 0 and scale 1.5, then sets
            /// scale back to 1 because the other drops reuse the same image.
            /// </summary>
            public void Render(SpriteBatch T)
            {
                EmitPickupSparkles(bul.x, bul.y, bul.t, 4f);
                NowherePatrol.Entities.Global.consumable.x = bul.x;
                NowherePatrol.Entities.Global.consumable.y = bul.y;
                NowherePatrol.Entities.Global.consumable.frame = 0;
                NowherePatrol.Entities.Global.consumable.scale = 1.5f;
                // Blink spacing grows from 1 to 10 frames across the lifetime. With die 300 the
                // drop draws every frame up to t 200 (die / 1.5); at t 240, visible is
                // floor(lerp(1, 10, 0.8)) = 8, so it shows only on frames divisible by 8.
                int visible = (int)System.Math.Floor(FP.lerp(1f, 10f, bul.t / die));
                if (bul.t <= die / 1.5f || bul.t % visible == 0f) NowherePatrol.Entities.Global.consumable.render(T);
                NowherePatrol.Entities.Global.consumable.scale = 1f;
            }
        }

        /// <summary>
        /// Star pickup that pulls toward the player from a distance and grants one MP point.
        /// </summary>
        private sealed class StarDrop
        {
            public NowherePatrol.Entities.Player p;
            public int die;
            public NowherePatrol.Entities.Bullet bul;

            public void Update(NowherePatrol.Entities.Bullet b)
            {
                // Within 128 px the drop moves 20% of the remaining gap toward the player each
                // update, so a 100 px gap becomes 80, then 64.
                if (FP.distance(b.x, b.y, p.x, p.y) < 128f)
                {
                    b.Position = FP.lerp(b.Position, p.Position, 0.2f);
                }
                // Pickup is checked before expiry, so touching the player on the last frame still
                // collects. The expiry branch clears b.emit before destroying, which the pickup
                // branch does not.
                if (b.collide(CollideType.player, b.x, b.y) != null)
                {
                    NowherePatrol.Entities.Global.MP++;
                    EntityScripts.Notify("[color=blue]Star[/]+");
                    Sound.itemget.Play();
                    b.destroy();
                }
                else if (b.t > die)
                {
                    b.emit = false;
                    b.destroy();
                }
                // Velocity keeps 70% of itself each update, so 10 becomes 7, then 4.9.
                b.spd = FP.lerp(b.spd, Vector2.Zero, 0.3f);
                EmitPickupSparkles(b.x, b.y, b.t, 3f);
            }

            public void Render(SpriteBatch T)
            {
                NowherePatrol.Entities.Global.consumable.x = bul.x;
                NowherePatrol.Entities.Global.consumable.y = bul.y;
                NowherePatrol.Entities.Global.consumable.frame = 1;
                // Pulses scale between 1 and about 1.33 via |cos(t * 0.025)| / 3; the line after
                // the draw resets it to 1 so later users of the shared image are not left
                // enlarged.
                NowherePatrol.Entities.Global.consumable.scale = 1f + System.Math.Abs((float)System.Math.Cos(bul.t * 0.025f) / 3f);
                int visible = (int)System.Math.Floor(FP.lerp(1f, 10f, bul.t / die));
                if (bul.t <= die / 1.5f || bul.t % visible == 0f) NowherePatrol.Entities.Global.consumable.render(T);
                NowherePatrol.Entities.Global.consumable.scale = 1f;
            }
        }

        /// <summary>
        /// Drop that adds 0.01 to Global.HP, with a 32 px pull radius and a 10% step instead of the
        /// star's 128 px and 20%.
        /// </summary>
        private sealed class HealthDrop
        {
            public NowherePatrol.Entities.Player p;
            public int die;
            public NowherePatrol.Entities.Bullet bul;

            public void Update(NowherePatrol.Entities.Bullet b)
            {
                if (FP.distance(b.x, b.y, p.x, p.y) < 32f)
                {
                    b.Position = FP.lerp(b.Position, p.Position, 0.1f);
                }
                if (b.collide(CollideType.player, b.x, b.y) != null)
                {
                    NowherePatrol.Entities.Global.HP += 0.01f;
                    EntityScripts.Notify("[color=pink]HP[/]+");
                    Sound.itemget.Play();
                    b.destroy();
                }
                else if (b.t > die)
                {
                    b.emit = false;
                    b.destroy();
                }
                b.spd = FP.lerp(b.spd, Vector2.Zero, 0.3f);
            }

            /// <summary>
            /// Sets frame 2 but not the scale, so it draws at whatever scale Global.consumable
            /// holds; the other drops leave it at 1 after their own renders.
            /// </summary>
            public void Render(SpriteBatch T)
            {
                NowherePatrol.Entities.Global.consumable.x = bul.x;
                NowherePatrol.Entities.Global.consumable.y = bul.y;
                NowherePatrol.Entities.Global.consumable.frame = 2;
                int visible = (int)System.Math.Floor(FP.lerp(1f, 10f, bul.t / die));
                if (bul.t <= die / 1.5f || bul.t % visible == 0f) NowherePatrol.Entities.Global.consumable.render(T);
                NowherePatrol.Entities.Global.consumable.scale = 1f;
            }
        }

        /// <summary>
        /// Drop drawn with Global.upgrade using its item's frame; on pickup it posts a notification
        /// and is destroyed.
        /// </summary>
        private sealed class MaxHealthDrop
        {
            public NowherePatrol.Entities.Item item;
            public NowherePatrol.Entities.Player p;
            public int die;
            public NowherePatrol.Entities.Bullet bul;

            public void Update(NowherePatrol.Entities.Bullet b)
            {
                if (FP.distance(b.x, b.y, p.x, p.y) < 32f)
                {
                    b.Position = FP.lerp(b.Position, p.Position, 0.1f);
                }
                // Adds cos(t * 0.05) * 0.01 to y each update, a bob of at most 0.01 px per frame
                // on top of the pull toward the player.
                b.y += (float)System.Math.Cos(b.t * 0.05) * 0.01f;
                if (b.collide(CollideType.player, b.x, b.y) != null)
                {
                    EntityScripts.Notify("[color=pink]Max HP[/]+");
                    b.destroy();
                }
                else if (b.t > die)
                {
                    b.emit = false;
                    b.destroy();
                }
                b.spd = FP.lerp(b.spd, Vector2.Zero, 0.3f);
            }

            public void Render(SpriteBatch T)
            {
                EmitPickupSparkles(bul.x, bul.y, bul.t, 4f);
                // Placed 12 px up and left of the bullet position; no scale is set here.
                NowherePatrol.Entities.Global.upgrade.x = bul.x - 12f;
                NowherePatrol.Entities.Global.upgrade.y = bul.y - 12f;
                NowherePatrol.Entities.Global.upgrade.frame = item.frame;
                int visible = (int)System.Math.Floor(FP.lerp(1f, 10f, bul.t / die));
                if (bul.t <= die / 1.5f || bul.t % visible == 0f) NowherePatrol.Entities.Global.upgrade.render(T);
            }
        }

        /// <summary>
        /// Same motion and drawing as MaxHealthDrop, but collecting it also adds one MP and appends
        /// the item object to Global.FOOD.
        /// </summary>
        private sealed class DangerItemDrop
        {
            public NowherePatrol.Entities.Item item;
            public NowherePatrol.Entities.Player p;
            public int die;
            public NowherePatrol.Entities.Bullet bul;

            public void Update(NowherePatrol.Entities.Bullet b)
            {
                if (FP.distance(b.x, b.y, p.x, p.y) < 32f)
                {
                    b.Position = FP.lerp(b.Position, p.Position, 0.1f);
                }
                b.y += (float)System.Math.Cos(b.t * 0.05) * 0.01f;
                if (b.collide(CollideType.player, b.x, b.y) != null)
                {
                    NowherePatrol.Entities.Global.MP++;
                    NowherePatrol.Entities.Global.FOOD.Add(item);
                    EntityScripts.Notify("[color=orange,shake]Danger[/]+");
                    b.destroy();
                }
                else if (b.t > die)
                {
                    b.emit = false;
                    b.destroy();
                }
                b.spd = FP.lerp(b.spd, Vector2.Zero, 0.3f);
            }

            public void Render(SpriteBatch T)
            {
                EmitPickupSparkles(bul.x, bul.y, bul.t, 4f);
                NowherePatrol.Entities.Global.upgrade.x = bul.x - 12f;
                NowherePatrol.Entities.Global.upgrade.y = bul.y - 12f;
                NowherePatrol.Entities.Global.upgrade.frame = item.frame;
                int visible = (int)System.Math.Floor(FP.lerp(1f, 10f, bul.t / die));
                if (bul.t <= die / 1.5f || bul.t % visible == 0f) NowherePatrol.Entities.Global.upgrade.render(T);
            }
        }

        /// <summary>
        /// Script for a test foe driven mostly by debug keys while it is activated and alive.
        /// Update also performs a one-time start when activated first holds, and keeps the foe
        /// faded and inert while it does not.
        /// </summary>
        private sealed class TestFoeScript
        {
            public NowherePatrol.Entities.ScriptFoe E;
            public float dir;
            public float jump;
            public float jumpdelay;
            public string state;
            public bool activated;
            public bool started;
            public NowherePatrol.Entities.Bullet testBullet;
            public Vector2 ShotPoint;
            public Image chargecircle;
            public int layer;
            public float percent;
            public float inversepercent;
            public float t;
            public float bullett;
            public SceneEventHandler se;
            public float jumpdelayghost;
            public SpriteText test;

            /// <summary>
            /// Queues a call to Global.TestEnt.Proxy with argument 1 on Alarm. The delay is
            /// DieFunc's result for this foe and a level-sized rectangle at its position, divided
            /// by 60.
            /// </summary>
            public void ScheduleProxy()
            {
                Alarm.add(() => NowherePatrol.Entities.Global.TestEnt.Proxy.Invoke(1), EntityScripts.DieFunc(E, FP.getRect(E.x, E.y, E.levelWidth, E.levelHeight), 1f, true) / 60f);
            }

            public void Update(Entity _e)
            {
                // Set on every update, so BOSSHP stays at 1 while this script runs, whatever the
                // foe's HP.
                NowherePatrol.Entities.Global.BOSSHP = 1f;
                E.collidable = activated;
                // percent is 1 minus the HP ratio and inversepercent is the ratio itself: at 25 of
                // 100 HP they are 0.75 and 0.25.
                percent = FP.lerp(1f, 0f, E.HP / (float)E.MAXHP);
                inversepercent = FP.lerp(0f, 1f, E.HP / (float)E.MAXHP);
                t++;
                bullett++;
                if (E.HP > 0f && activated)
                {
                    // Below a quarter of max HP the foe blinks every floor(10 + inversepercent *
                    // 20) scene frames, so the period shortens as HP drops: 14 at 20 of 100 HP,
                    // approaching 10 near 0. This is skipped while state is "dying".
                    if (E.HP < E.MAXHP / 4f && Scene.t % System.Math.Floor(10f + inversepercent * 20f) == 0d && state != "dying")
                    {
                        E.blink = 2f;
                    }
                    if (Input.pressed(Microsoft.Xna.Framework.Input.Keys.O))
                    {
                        // O removes every updating Bullet that is not shield-typed, then reloads
                        // the testbullet script; the length check skips removeList when nothing
                        // matched.
                        Entity[] bullets = FP.world._update.Where(_b => _b is NowherePatrol.Entities.Bullet && !_b.type.HasFlag(CollideType.shield)).ToArray();
                        if (bullets != null && bullets.Length > 0)
                        {
                            FP.world.removeList(bullets);
                        }
                        NowherePatrol.Entities.Global.AddScript("testbullet", "", EntityScripts.BULLETSCRIPTDIR + "testbullet.bum", true);
                    }
                    dir = FP.sign(E.x + ShotPoint.X - Scene.player.x);
                    float size;
                    NowherePatrol.Entities.BreakableBlock block;
                    if (Input.pressed(Microsoft.Xna.Framework.Input.Keys.Y))
                    {
                        size = 32f;
                        // Y and U place a 32 px breakable block, type 1 or 2, at the mouse
                        // position snapped down to the grid: a mouse x of 70 becomes floor(70 /
                        // 32) * 32 = 64.
                        block = new NowherePatrol.Entities.BreakableBlock((float)System.Math.Floor(Scene.MousePos.X / size) * size, (float)System.Math.Floor(Scene.MousePos.Y / size) * size);
                        block.levelWidth = (int)size;
                        block.levelHeight = (int)size;
                        block.blocktype = 1;
                        EntityScripts.add(block);
                    }
                    if (Input.pressed(Microsoft.Xna.Framework.Input.Keys.U))
                    {
                        size = 32f;
                        block = new NowherePatrol.Entities.BreakableBlock((float)System.Math.Floor(Scene.MousePos.X / size) * size, (float)System.Math.Floor(Scene.MousePos.Y / size) * size);
                        block.levelWidth = (int)size;
                        block.levelHeight = (int)size;
                        block.blocktype = 2;
                        EntityScripts.add(block);
                    }
                    if (Input.pressed(Microsoft.Xna.Framework.Input.Keys.I))
                    {
                        FP.world.add(testBullet = new NowherePatrol.Entities.Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, (Graphic)null, "testbullet"));
                        testBullet.PARENT = E;
                        testBullet.index = (int)dir;
                    }
                    if (Input.pressed(Microsoft.Xna.Framework.Input.Keys.K))
                    {
                        NowherePatrol.Entities.Button.Current = null;
                        NowherePatrol.Entities.Global.Notifs.Enqueue("test");
                        NowherePatrol.Entities.Global.Notifs.Enqueue("poop\\npoop\\npoop");
                        NowherePatrol.Entities.Global.Notifs.Enqueue("test2");
                    }
                    if (Input.pressed(Microsoft.Xna.Framework.Input.Keys.J))
                    {
                        // J plants three stakes at the ground entity's y, stepping left: i = 0 at
                        // E.x, i = 1 about 64 to 72 px left, i = 2 about 128 to 144 px left. Each
                        // angle is LerpAngle halfway from 90 toward a random 40 to 140.
                        for (int i = 0; i < 3; i++)
                        {
                            EntityScripts.SpawnStake(E.x - i * (FP.random * 8f + 64f), FP.GetEntity("ground").y, FP.LerpAngle(90f, 40f + FP.random * 100f, 0.5f), "null");
                        }
                    }
                    if (Input.pressed(Microsoft.Xna.Framework.Input.Keys.L))
                    {
                        for (int i = 0; i < 1; i++)
                        {
                            // L spawns one 32x16 ScriptFoe labeled MISSILE at the foe's centre;
                            // the loop runs once.
                            NowherePatrol.Entities.ScriptFoe missile = new NowherePatrol.Entities.ScriptFoe(E.cX, E.cY);
                            missile.label = "MISSILE";
                            missile.levelWidth = 32;
                            missile.levelHeight = 16;
                            FP.world.add(missile);
                        }
                    }
                    if (testBullet != null && !testBullet.remove)
                    {
                        testBullet.x = E.x + ShotPoint.X;
                        testBullet.y = E.y + ShotPoint.Y;
                    }
                    // The foe counts as a hazard only on layer -1; while active, the step mask is
                    // cleared and the camera lerp is forced to 0.5 on every update.
                    E.ishazard = layer == -1;
                    E.stepmask = CollideType.none;
                    NowherePatrol.Entities.Player.CamLerp = 0.5f;
                    // jump counts down by 1 per update and stops at 0.
                    if (jump > 0f) jump = FP.approach(jump, 0f, 1f);
                }
                // Runs on the first update in which activated is true: it seeds both jump delays
                // to 1200 and starts the scene event handler as persistent, and started keeps it
                // from repeating.
                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 1200f;
                    jumpdelayghost = 1200f;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }
                // While moving, both delay counters grow by one per update; nothing in this method
                // resets them.
                if (state == "moving")
                {
                    jumpdelay++;
                    jumpdelayghost++;
                }
                // An inactive foe gets alpha 128 of 255, no collision, no movement and layer -2.
                if (!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }
            }

            public void Render(SpriteBatch T)
            {
                // Centres the text over the foe: E.x plus half the level width (integer division)
                // minus half the text width, 13 px above E.y.
                test.x = E.x + E.levelWidth / 2 - test.width / 2;
                test.y = E.y - 13f;
                chargecircle.x = E.x + ShotPoint.X;
                chargecircle.y = E.y + ShotPoint.Y;
                // The charge circle sits at the shot point, its scale jitters by rand(50)
                // hundredths above 0.5, and it shows only on scene frames divisible by 3.
                chargecircle.scale = 0.5f + FP.rand(50u) * 0.01f;
                chargecircle.visible = Scene.t % 3 == 0;
            }
        }

        #region notifications
        /// <summary>
        /// Drives one Notification entry: slides it into its stacked slot, fades it, adds its score
        /// to Global.PRESCORE once after a delay, and removes it from Global.notifqueue when its
        /// time runs out.
        /// </summary>
        sealed class ScoreNotification
        {
            public string scorestring;
            public float die, t, _t;
            public Vector2 cam;
            public float textx;
            public float texty;
            public NowherePatrol.Entities.Notification n;
            public float offset;
            public int score;
            public float delayboost;

            internal void Update(Entity b)
            {
                // _t counts update calls and times the fades; t is the normalized lifetime and
                // reaches 1 after die units of World.Elapsed.
                _t++;
                cam = Game1.cam.UnCentered;
                textx = cam.X + Game1.WIDTH - 16;
                texty = cam.Y + 64 - 5;
                // a is the accumulated elapsed time (t * die) capped at 1, so the slide-in
                // finishes after one unit whatever die is. With die 3 the entry is fully in a
                // third of the way through its life and destroyed when t reaches 1.
                float a = System.Math.Min(1, t * die);
                // An offset of -1 marks a fresh entry, which snaps to its slot (index * 10)
                // instead of easing from -1. After that it eases 20% per update toward the slot,
                // so the entry glides when its index changes.
                if (offset == -1) offset = n.index * 10;
                offset = NowherePatrol.Engine.FP.lerp(offset, n.index * 10, 0.2f);
                // offsety starts 32 px below the slot and eases up with quintOut(a).
                n.offsety = NowherePatrol.Engine.FP.lerp(32 + offset, offset, NowherePatrol.Engine.Easing.quintOut(a));
                t += NowherePatrol.Engine.World.Elapsed / die;
                // t is advanced just above, so the entry is destroyed and removed from the queue
                // on the update that pushes t to 1.
                if (t >= 1)
                {
                    b.destroy();
                    NowherePatrol.Entities.Global.notifqueue.Remove(n);
                }
                // Alpha follows a for the first 60 updates, then moves 2.5% of the way to 0 per
                // update.
                if (_t < 60) n.alpha = a;
                else
                {
                    n.alpha = NowherePatrol.Engine.FP.lerp(n.alpha, 0, 0.025f);
                }
            }

            internal void Render(SpriteBatch T)
            {
                n.visible = _t > 12;
                // After 60 + delayboost * 15 updates (90 with delayboost 2) the score is added to
                // PRESCORE. Zeroing score afterwards makes later renders add nothing, and the text
                // switches to scorestring only when there was a score.
                if (_t >= 60 + delayboost * 15)
                {
                    NowherePatrol.Entities.Global.PRESCORE += score;
                    if (score != 0) n.Text = scorestring;
                    score = 0;
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Floating text that rises from 24 to 48 px above the player over die units of elapsed
        /// time, then destroys its bullet.
        /// </summary>
        sealed class MagnetLabel
        {
            public NowherePatrol.Engine.graphics.SpriteText s;
            public NowherePatrol.Entities.Player p;
            public float die, t;
            public NowherePatrol.Entities.Bullet bul;

            internal void Update(NowherePatrol.Entities.Bullet b)
            {
                // Both endpoints are recomputed from the player's current position each update, so
                // the label tracks the player while quadOut(t) eases it upward.
                b.Position = NowherePatrol.Engine.FP.lerp(p.Position - new Microsoft.Xna.Framework.Vector2(0, 24), new Microsoft.Xna.Framework.Vector2(p.Position.X, p.Position.Y - 48), NowherePatrol.Engine.Easing.quadOut(t));
                t += NowherePatrol.Engine.World.Elapsed / die;
                if (t >= 1f)
                {
                    b.emit = false;
                    b.destroy();
                }
                // A lerp factor of 1 zeroes the speed outright, leaving position entirely to the
                // easing above.
                b.spd = NowherePatrol.Engine.FP.lerp(b.spd, Microsoft.Xna.Framework.Vector2.Zero, 1);
            }

            internal void Render(SpriteBatch T)
            {
                s.x = bul.x;
                s.y = bul.y;
                // Blink spacing uses the normalized t, from 1 to 10 frames, while the
                // unconditional draw window is the first 60 bullet frames.
                int visible = (int)System.Math.Floor(NowherePatrol.Engine.FP.lerp(1, 10, t));
                if (bul.t <= 60 || bul.t % visible == 0) s.render(T);
            }
        }

        /// <summary>
        /// Parameters shared by all rifts of one spawner: the single Image they all draw, the start
        /// and final width, the final height, the spawn point and the angles.
        /// </summary>
        sealed class RiftData
        {
            public NowherePatrol.Engine.graphics.Image rift;
            public float basex;
            public float finalx;
            public float finaly;
            public float px;
            public float py;
            public float ang;

            /// <summary>
            /// Read by RiftRingSpawner at _i % 4, so it needs four entries once _i reaches 3.
            /// </summary>
            public float[] angs;
        }

        /// <summary>
        /// Every RiftBullet holding this timer increments staticX in its Update, so drift starts
        /// sooner with more rifts: three live rifts pass 60 after about 20 frames.
        /// </summary>
        sealed class RiftTimer
        {
            public float staticX;
        }

        /// <summary>
        /// Creates RiftBullets around a shared RiftData and RiftTimer; _i sets each rift's vertical
        /// offset and flicker phase, and SpawnRift reads it without advancing it.
        /// </summary>
        sealed class RiftSpawner
        {
            public RiftTimer timer;
            public RiftData data;
            public float _i;

            internal sealed class RiftBullet
            {
                public RiftSpawner spawner;
                public RiftTimer timer;
                public RiftData data;
                public float scaleX;
                public float scaleY;
                public float angle;
                public float t;
                public float o;
                public float sign;
                public NowherePatrol.Entities.Bullet bul;

                internal void Update(NowherePatrol.Entities.Bullet b)
                {
                    timer.staticX++;
                    // Drift with the ambient speed starts once the shared counter passes 60.
                    if (timer.staticX > 60)
                    {
                        b.x += NowherePatrol.Entities.Global.AmbientSpeed;
                        b.y += NowherePatrol.Entities.Global.AmbientSpeedY;
                    }
                    b.img = data.rift;
                    // Each hit adds 0.075 to Global.Absorbed, and 1 or more converts to 0.1 HP and
                    // resets; starting from 0, that takes 14 hits, since 13 give 0.975.
                    if (b.IsHit)
                    {
                        NowherePatrol.Entities.Global.Absorbed += 0.075f;
                    }

                    if (NowherePatrol.Entities.Global.Absorbed >= 1f)
                    {
                        NowherePatrol.Entities.Global.HP += 0.1f;
                        NowherePatrol.Entities.Global.Absorbed = 0;
                    }

                    // Collides as special only when fully open in height (t >= 1) and not closing.
                    b.type = sign >= 1 && t >= 1 ? NowherePatrol.Engine.CollideType.special : NowherePatrol.Engine.CollideType.none;
                }

                internal void Render(SpriteBatch T)
                {
                    // After 60 bullet frames sign flips to -1 and t runs back down. The t < 0
                    // check comes before t changes, and the rest of this Render still runs after
                    // destroy is called.
                    if (bul.t > 60) sign = -1;
                    if (t < 0)
                    {
                        bul.destroy();
                    }

                    // Phase 0 to 1 is the height: scaleY bounces from 0 to finaly, with t rising
                    // at 4 per elapsed unit while opening and falling at 3 while closing.
                    if (t < 1)
                    {
                        scaleY = FP.lerp(0,data.finaly,Easing.bounceOut(t));
                        t += World.Elapsed * (sign == 1 ? 4 : 3) * sign;
                    }

                    else
                    {
                        // Phase 1 to 2 is the width: opening rate 8, closing rate 2, with t
                        // clamped to 2 at the top.
                        if (t < 2) t += World.Elapsed * (sign == 1 ? 8 : 2) * sign;
                        else t = 2;

                        // When closing from exactly 2, this step moves t below 2; without it the
                        // clamp above would hold t at 2 for good.
                        if (sign == -1 && t == 2) t += World.Elapsed * 2 * sign;

                        scaleX = FP.lerp(data.basex,data.finalx,Easing.bounceIn(t-1));
                    }

                    // Fully open, each axis jitters by one of +0.1, -0.1 or +0.05 every frame,
                    // overriding the eased width.
                    if (t >= 2)
                    {
                        scaleX = data.finalx + FP.choose(0.1f,-0.1f,0.05f);
                        scaleY = data.finaly + FP.choose(0.1f,-0.1f,0.05f);
                    }

                    // Hidden one frame in four, with the phase shifted by the spawner's current
                    // _i.
                    data.rift.visible = !((Scene.t + spawner._i) % 4 == 0);

                    NowherePatrol.Entities.Global.BlackMask.Parameters["MaskTexture"].SetValue(NowherePatrol.Entities.Global.RIFT_TEXTURE);
                    // Time is offset by this rift's random o, so rifts from one spawner feed the
                    // shader different values.
                    NowherePatrol.Entities.Global.BlackMask.Parameters["time"].SetValue((Scene.t + o) * 0.001f);

                    data.rift.x = bul.x;
                    data.rift.y = bul.y;
                    data.rift.scaleX = scaleX;
                    data.rift.scaleY = scaleY;
                    data.rift.angle = angle;

                    // Drawn twice: once with multiply blending, then with the blend cleared to
                    // null, which also leaves the shared image unblended for its next user.
                    data.rift.blend = PSBlendState.Multiply;
                    data.rift.render(T);
                    data.rift.blend = null;
                    data.rift.render(T);
                }
            }

            /// <summary>
            /// Builds a RiftBullet, passes its Update to the bullet's constructor, sets its Render
            /// as RenderScript and adds the bullet to the world. Each call also sets the player's
            /// evadeblink to 60 and hurt to 96.
            /// </summary>
            public void SpawnRift()
            {
                RiftBullet rift = new RiftBullet();
                rift.spawner = this;
                rift.timer = timer;
                rift.data = data;
                rift.scaleX = data.basex;
                rift.scaleY = 0;
                rift.angle = 0.3926991f;
                rift.t = 0;
                rift.o = FP.rand(100);
                rift.sign = 1;
                // The vertical offset alternates sides and grows with _i: 0 for 0, +8 for 1, -16
                // for 2, +24 for 3.
                rift.bul = new NowherePatrol.Entities.Bullet((NowherePatrol.Engine.graphics.Animation)null, data.px, data.py + (_i % 2 == 0 ? -1 : 1) * 8 * _i, rift.Update);

                // HP 999 and a radius-24 circle mask offset by -24,-24; interrupt is off here,
                // while the ring variant turns it on.
                rift.bul.HP = 999;
                rift.bul.mask = new NowherePatrol.Engine.masks.Circle(24, -24, -24);
                rift.bul.DMG = 1;

                rift.bul.RenderScript = rift.Render;
                rift.bul.interrupt = false;
                rift.bul.emit = false;
                Scene.player.evadeblink = 60;
                Scene.player.hurt = 96;
                NowherePatrol.Engine.FP.world.add(rift.bul);
            }
        }

        /// <summary>
        /// Shared by ring rifts: staticX is the drift counter as in RiftTimer, size sets the mask
        /// radius and D sets damage.
        /// </summary>
        sealed class RiftRingState
        {
            public float staticX;
            public float size;
            public int D;
        }

        sealed partial class RiftRingSpawner
        {
            public RiftRingState state;
            public RiftData data;
            public int _i;

            internal sealed partial class RiftRingBullet
            {
                public RiftRingSpawner spawner;
                public RiftRingState state;
                public RiftData data;
                public float scaleX;
                public float scaleY;
                public float angle;
                public float t;
                public float o;
                public float sign;
                public NowherePatrol.Entities.Bullet bul;

                internal void Update(NowherePatrol.Entities.Bullet b)
                {
                    state.staticX++;
                    if (state.staticX > 60)
                    {
                        b.x += NowherePatrol.Entities.Global.AmbientSpeed;
                        b.y += NowherePatrol.Entities.Global.AmbientSpeedY;
                    }

                    // Damage follows state.D on every update, so D 50 gives 0.5, and a change to D
                    // reaches existing rifts on their next update.
                    b.DMG = state.D * 0.01f;

                    b.img = data.rift;
                    // Unlike RiftBullet, this is a damaging bullet from spawn until it starts
                    // closing.
                    b.type = sign >= 1 ? NowherePatrol.Engine.CollideType.bullet : NowherePatrol.Engine.CollideType.none;
                    // Global.MPGainer is held at 0 on every update while any ring rift lives.
                    NowherePatrol.Entities.Global.MPGainer = 0;
                }

                internal void Render(SpriteBatch T)
                {
                    // Same open and close as RiftBullet: the height bounces open, the width
                    // stretches, and after 60 frames it runs back down and is destroyed.
                    if (bul.t > 60) sign = -1;
                    // There is no fully-open jitter stage here, so at t 2 the width stays at the
                    // eased final value.
                    if (t < 0) bul.destroy();
                    if (t < 1)
                    {
                        scaleY = FP.lerp(0, data.finaly, Easing.bounceOut(t));
                        t += World.Elapsed * (sign == 1 ? 4 : 3) * sign;
                    }
                    else
                    {
                        if (t < 2) t += World.Elapsed * (sign == 1 ? 8 : 2) * sign;
                        else t = 2;
                        if (sign == -1 && t == 2) t += World.Elapsed * 2 * sign;
                        scaleX = FP.lerp(data.basex, data.finalx, Easing.bounceIn(t - 1));
                    }
                    data.rift.visible = !((Scene.t + spawner._i) % 4 == 0);
                    NowherePatrol.Entities.Global.BlackMask.Parameters["MaskTexture"].SetValue(NowherePatrol.Entities.Global.RIFT_TEXTURE);
                    NowherePatrol.Entities.Global.BlackMask.Parameters["time"].SetValue((Scene.t + o) * 0.001f);
                    data.rift.x = bul.x;
                    data.rift.y = bul.y;
                    data.rift.scaleX = scaleX;
                    data.rift.scaleY = scaleY;
                    data.rift.angle = angle;
                    data.rift.blend = PSBlendState.Multiply;
                    data.rift.render(T);
                    data.rift.blend = null;
                    data.rift.render(T);
                }
            }

            /// <summary>
            /// Places ring rift _i 8 px per index from the spawn point along a direction from
            /// data.angs, and sizes its mask from state.size.
            /// </summary>
            public void SpawnRift()
            {
                RiftRingBullet rift = new RiftRingBullet();
                rift.spawner = this;
                rift.state = state;
                rift.data = data;
                rift.scaleX = data.basex;
                rift.scaleY = 0;
                rift.angle = data.ang;
                float a = 0;
                rift.t = 0;
                rift.o = FP.rand(100);
                rift.sign = 1;
                // a is the angs entry times -0.017453292. When a equals 0 or -3.1415927f, the rift
                // keeps data.ang and adds it again, giving twice data.ang; any other value lays it
                // flat at angle 0.
                a = data.angs[_i % 4] * -0.017453292f;
                if (a == -3.1415927f || a == 0f) rift.angle += data.ang;
                else rift.angle = 0f;
                rift.bul = new NowherePatrol.Entities.Bullet((NowherePatrol.Engine.graphics.Animation)null, data.px, data.py, rift.Update);
                // Mask radius is 8 + 8 * size, offset by the negative radius: size 1 gives 16 and
                // -16,-16.
                var amt = 8 + 8 * state.size;
                rift.bul.mask = new NowherePatrol.Engine.masks.Circle((int)(amt), -(int)amt, -(int)amt);
                rift.bul.HP = 100;
                // Offset along (cos a, sin a) by 8 * _i: an angs entry of 0 with _i 3 moves the
                // bullet 24 px right and 0 down.
                rift.bul.x += (float)System.Math.Cos(a) * 8 * _i;
                rift.bul.y += (float)System.Math.Sin(a) * 8 * _i;
                rift.bul.RenderScript = rift.Render;
                rift.bul.interrupt = true;
                rift.bul.emit = false;
                Scene.player.evadeblink = 60;
                Scene.player.hurt = 96;
                NowherePatrol.Engine.FP.world.add(rift.bul);
            }
        }
    }
}
