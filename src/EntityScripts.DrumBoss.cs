/*
 * Scripts boss fights on a scrolling stage. A bell boss's fist sweeps across the screen firing
 * bullets and then eases back to its arm, and its weak point passes half of each hit on to the
 * boss. The drum boss runs a list of action codes: Populate turns each code into scene events
 * (waits, eased moves, charged bullet patterns) that a SceneEventHandler plays in order, while
 * Update circles the weak points around the body and keeps the camera and player moving. The
 * bridge boss turns flagged codes into events in the same way. Per-boss fields such as bt, charge
 * and QueuedState are shared between the per-frame update and the event lambdas.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using static NowherePatrol.Engine.FP;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        // BellBoss: the fist's sweep part (EntityScripts.BellBoss.cs FistScope).
        private sealed partial class BellBoss
        {
            internal sealed partial class FistScope
            {
                /// <summary>
                /// Moves the hand along a straight path set by vec, from (W, Y) to (X, Z), or back
                /// when reversedir is set, with bt as the progress, so bt 0.5 puts the hand halfway
                /// plus the camera offset. A bullet is fired on each tick where bullett is a
                /// multiple of 4. It is parented to the hand, with index -1 for hand 0 and +1 for
                /// hand 1.
                /// </summary>
                public void FireSweep()
                {
                    boss.bt += World.Elapsed;
                    scope.leftorright.x = lerp(scope.reversedir ? vec.W : vec.X, scope.reversedir ? vec.X : vec.W, boss.bt);
                    scope.leftorright.x += boss.cam.x;
                    scope.leftorright.y = lerp(scope.reversedir ? vec.Z : vec.Y, scope.reversedir ? vec.Y : vec.Z, boss.bt);
                    scope.leftorright.y += boss.cam.y;

                    if (boss.bullett % 4f == 0f)
                    {
                        Bullet d = scope.whichhand == 0 ? boss.a : boss.b;
                        FP.world.add(d = new Bullet(scope.leftorright.x, scope.leftorright.y, null, attack));
                        d.PARENT = scope.leftorright;
                        d.index = scope.whichhand * 2 - 1;
                    }
                }

                /// <summary>
                /// Must run before ReturnHand: it restarts bt and records where the sweep left the
                /// hand as the start of the return.
                /// </summary>
                public void BeginReturn()
                {
                    boss.bt = 0;
                    startx = scope.leftorright.x;
                    starty = scope.leftorright.y;
                }

                /// <summary>
                /// Progress grows four times faster than during the sweep and is shaped by cubeOut,
                /// so the hand moves quickly at first and slows as it reaches the weld point of its
                /// arm. No camera offset is added here, unlike FireSweep.
                /// </summary>
                public void ReturnHand()
                {
                    boss.bt += World.Elapsed * 4f;
                    scope.leftorright.x = lerp(startx, scope.whichhand == 0 ? boss.lefty.WeldVector.X : boss.righty.WeldVector.X, Easing.cubeOut(boss.bt));
                    scope.leftorright.y = lerp(starty, scope.whichhand == 0 ? boss.lefty.WeldVector.Y : boss.righty.WeldVector.Y, Easing.cubeOut(boss.bt));
                }
            }

            /// <summary>
            /// Weak point that never dies itself and forwards half of each hit to its owner.
            /// </summary>
            internal sealed class WeakPoint
            {
                public BellBoss Owner;
                public ScriptFoe W;
                public float _shotcharge;

                /// <summary>
                /// HP is reset to 1 so the weak point survives every hit. The owner loses half the
                /// damage, clamped to 0..10, so a hit of 4 takes a full-health boss from 10 to 8.
                /// </summary>
                public void OnDamaged(float dmg)
                {
                    W.HP = 1;
                    Owner.E.HP = clamp(Owner.E.HP - dmg * 0.5f, 0, 10);
                }

                /// <summary>
                /// ishazard and IGNOREBULLETS read INDEX.W before it is overwritten with the
                /// owner's layer, so they follow the previous frame's layer. The point is only
                /// hazardous on layer -1 with INDEX.Y set to 1.
                /// </summary>
                public void Update(Entity _w)
                {
                    W.ishazard = W.INDEX.W == -1 && W.INDEX.Y == 1;
                    W.IGNOREBULLETS = !(W.INDEX.W == -1);
                    W.INDEX.W = Owner.layer;
                    W.stepmask = CollideType.none;

                    // With INDEX.Z at zero the charge decays toward 0. Otherwise it is driven
                    // through convert with chargemax.
                    if (W.INDEX.Z == 0)
                        _shotcharge = approach(_shotcharge, 0, World.Elapsed);
                    else
                        convert(ref _shotcharge, chargemax);
                }

                /// <summary>
                /// Draws the shot warning for the current charge and hides the owner's charge
                /// circle for the frame.
                /// </summary>
                public void Render(SpriteBatch T)
                {
                    Scene.ShotWarn(W.Position, _shotcharge, 1, T);
                    Owner.chargecircle.visible = false;
                }
            }
        }

        /// <summary>
        /// Drum boss. A fixed list of action codes is fed one at a time into a scene-event queue
        /// while the weak points circle the body and the camera scrolls.
        /// </summary>
        private sealed class DrumBoss
        {
            public ScriptFoe E;
            public float dir;
            public float jump;
            public float jumpdelay;
            public float amnt;
            public float movespeed;
            public Player p;
            /// <summary>
            /// "" becomes "moving" on the first gated tick. Movement and the jumpdelay counters
            /// only advance in "moving".
            /// </summary>
            public string state;
            public bool activated;
            public bool started;
            /// <summary>
            /// Shared progress for the eased moves in Populate. Each move's first lambda resets it.
            /// </summary>
            public float bt;

            public Bullet a;

            public Vector2 ShotPoint;

            public Image chargecircle;
            /// <summary>
            /// Set to 60 while a shot charges and to 0 when it fires. Render shows the charge
            /// circle through chargeset on this value.
            /// </summary>
            public int charge;
            public int layer;

            public float percent;
            public float inversepercent;
            public float desiredX;
            public float desiredY;
            public float t;
            /// <summary>
            /// Per-frame counters, incremented once each Update.
            /// </summary>
            public float bullett;
            /// <summary>
            /// deltat ping-pongs between 0 and 1 as tsign flips, giving the side-to-side sway.
            /// angle is the orbit angle of the weak points in degrees.
            /// </summary>
            public float deltat, angle, tsign;

            public List<ScriptFoe> weakness;

            /// <summary>
            /// weakcount is the divisor for the camera-speed ratio. weaksize sets the weak points'
            /// offset and the radius of the circle drawn for a destroyed one.
            /// </summary>
            public int weaksize, weakcount;
            public ScriptFoe firstWeakness, secondWeakness;

            public Func<int, SceneEvent[]> populate;
            /// <summary>
            /// Code currently running in the queue. 0 means idle and lets the next action be
            /// dequeued.
            /// </summary>
            public int QueuedState;
            public SceneEventHandler se;
            /// <summary>
            /// Pending action codes, consumed from the front and refilled with a fixed pattern when
            /// empty.
            /// </summary>
            public List<int> actions;
            public float jumpdelayghost;

            /// <summary>
            /// Maps an action code to scene events and returns null for any other code. Codes 6 to
            /// 8 first wait 60 ticks, then ease desiredX toward the right edge with cubeIn (insets
            /// 72, 172.8 and 288). Codes 1 and 2 step desiredY up or down by 16 with a bounce, kept
            /// within 32 of mid-screen. Codes 3 to 5 only wait 60, 30 or 180. Codes 10 to 14 charge
            /// for 60 ticks and then fire a named bullet script.
            /// </summary>
            public SceneEvent[] Populate(int toreturn)
            {
                SceneEvent[] events = null;

                // In each move below, the first lambda resets bt and captures the start position,
                // and the second advances bt and sets the new position.
                switch (toreturn)
                {
                    case 8:
                        events = array(
                            Events.Wait(60),
                            Events.EasyEvent(180, () => { bt = 0; E.startX = desiredX; },
                            () => { bt += World.Elapsed / 3; desiredX = lerp(E.startX, Game1.WIDTH - 288, Easing.cubeIn(bt)); })
                            );
                        break;
                    case 7:
                        events = array(
                            Events.Wait(60),
                            Events.EasyEvent(120, () => { bt = 0; E.startX = desiredX; },
                            () => { bt += World.Elapsed / 2; desiredX = lerp(E.startX, Game1.WIDTH - 172.8f, Easing.cubeIn(bt)); })
                            );
                        break;
                    case 6:
                        events = array(
                            Events.Wait(60),
                            Events.EasyEvent(180, () => { bt = 0; E.startX = desiredX; },
                            () => { bt += World.Elapsed / 3; desiredX = lerp(E.startX, Game1.WIDTH - 72, Easing.cubeIn(bt)); })
                            );
                        break;
                    case 1:
                        // Clamped to mid-screen ±32, so a boss already at the top limit (mid - 32)
                        // stays there and the move only bounces in place.
                        var nextY = clamp(desiredY - 16, Game1.HEIGHT / 2 - 32, Game1.HEIGHT / 2 + 32);
                        events = array(
                            Events.Wait(60),
                            Events.EasyEvent(60, () => { bt = 0; E.startY = desiredY; },
                            () => { bt += World.Elapsed; desiredY = lerp(E.startY, nextY, Easing.bounceInOut(bt)); })
                            );
                        break;
                    case 2:
                        var nextYDown = clamp(desiredY + 16, Game1.HEIGHT / 2 - 32, Game1.HEIGHT / 2 + 32);
                        events = array(
                            Events.Wait(60),
                            Events.EasyEvent(60, () => { bt = 0; E.startY = desiredY; },
                            () => { bt += World.Elapsed; desiredY = lerp(E.startY, nextYDown, Easing.bounceInOut(bt)); })
                            );
                        break;
                    case 3:
                        events = array(
                            Events.Wait(60)
                            );
                        break;
                    case 4:
                        events = array(
                            Events.Wait(30)
                            );
                        break;
                    case 5:
                        events = array(
                            Events.Wait(180)
                            );
                        break;

                    case 10:
                        events = array(
                            Events.EasyEvent(60, () =>
                            {
                                charge = 60;
                            }, null, () => {
                                // Fires at the current shot point and keeps the bullet in a so
                                // Update can keep it on the shot point. The facing direction goes
                                // in index, and the charge display is cleared.
                                FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "drum_maybe"));
                                a.PARENT = E;
                                a.index = (int)dir;
                                charge = 0;
                            })
                            );
                        break;

                    case 11:
                        events = array(
                            Events.EasyEvent(60, () =>
                            {
                                charge = 60;
                            }, null, () => {
                                FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "drum_spiral"));
                                a.PARENT = E;
                                a.index = (int)dir;
                                charge = 0;
                            })
                            );

                        break;

                    case 12:
                        events = array(
                            Events.EasyEvent(60, () =>
                            {
                                charge = 60;
                            }, null, () => {
                                FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "drum_swipe"));
                                a.PARENT = E;
                                a.index = (int)dir;
                                charge = 0;
                            })
                            );
                        break;

                    case 13:
                        events = array(
                            Events.EasyEvent(60, () =>
                            {
                                charge = 60;
                            }, null, () => {
                                FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "drum_trackwavy"));
                                a.PARENT = E;
                                a.index = (int)dir;
                                charge = 0;
                            })
                            );
                        break;

                    case 14:
                        events = array(
                            Events.EasyEvent(60, () =>
                            {
                                charge = 60;
                            }, null, () => {
                                FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "drum_wavebounce"));
                                a.PARENT = E;
                                a.index = (int)dir;
                                charge = 0;
                            })
                            );
                        break;
                }

                return events;
            }

            /// <summary>
            /// Prepares a weak point. It makes it a hazard with debug drawing, hides both side
            /// walls, and wires damage, update and render scripts to this boss.
            /// </summary>
            public void SetupWeakness(int hp, int index, Entity _W)
            {
                ScriptFoe W = _W as ScriptFoe;
                W.HP = W.MAXHP = hp;
                FP.GetEntity("wall_left").visible = false;
                FP.GetEntity("wall_right").visible = false;
                W.type = CollideType.hazard;
                W.DEBUGDRAWOVERRIDE = true;
                W.damagedscript = (dmg) =>
                {
                    if (W.HP <= 0)
                        W.mask = new Circle(4, -4, -4);

                    // The boss loses the hit, but never more than the weak point's HP. With W.HP 3
                    // and dmg 5, 3 - 5 < 0, so the boss loses 3.
                    E.HP -= W.HP - dmg >= 0 ? dmg : W.HP;
                };
                W.INDEX.Y = 1;
                // Each frame the hazard flags and the boss's layer are set on the weak point
                // again.
                W.UpdateScript = (_w) =>
                {
                    W.DEBUGDRAWOVERRIDE = true;
                    W.debugDraw = true;
                    W.ishazard = true;
                    W.INDEX.W = layer;
                    W.stepmask = CollideType.none;
                };
                W.RenderScript = (T) =>
                {
                    // While the weak point charges, the boss's charge circle is drawn on it at
                    // scale 0.9 to 1.0, flickering on one frame in four. It is hidden afterwards.
                    if (W.INDEX.Z > 0)
                    {
                        chargecircle.x = W.x;
                        chargecircle.y = W.y;
                        chargecircle.scale = 0.75f + choose(new float[] { 0.25f, 0.2f, 0.15f });
                        chargecircle.visible = (Scene.t + 1) % 4 == 0;
                        chargecircle.render(T);
                    }
                    chargecircle.visible = false;
                };
            }

            /// <summary>
            /// Per-frame driver. It handles death and the HP bar, orbits the weak points, runs the
            /// action queue on a timer, keeps the camera and player moving, and handles the
            /// one-time start and the inactive look.
            /// </summary>
            public void Update(Entity _e)
            {
                // The fatal hit runs the death once (DieFunc clears canRemove).
                if (E.HP <= 0 && E.canRemove)
                    Die();
                SetBossHP(E.HP, 0, E.MAXHP);
                E.collidable = activated;

                // percent rises from 0 at full health to 1 when empty, and inversepercent is the
                // remaining health fraction.
                percent = lerp(1f, 0f, (float)E.HP / (float)E.MAXHP);
                inversepercent = lerp(0f, 1f, (float)E.HP / (float)E.MAXHP);
                t++;
                bullett++;

                p.SecondCenter = true;
                // The second camera centre sits 32 units behind the boss's facing direction.
                Player.SecondCameraPos = E.Position + new Vector2(-dir * 32, 0);
                CameraLock cam = FP.GetEntity("CAM") as CameraLock;

                if (E.HP > 0 && activated)
                {
                    float width = E.width;

                    // The orbit turns faster as the camera scrolls faster.
                    angle -= cam.speed.X * 2;

                    for (int i = 0; i < weakness.Count; i++)
                    {
                        ScriptFoe w = weakness[i];

                        // Each point sits at its own angle, spaced by 360 / Count in integer
                        // degrees (3 points gives 120, 7 gives 51). The path is an ellipse 0.8 ×
                        // width wide and 0.7 × width tall. Points glide there at up to 9 units per
                        // frame, and the negative factor reverses the trig direction.
                        w.x = approach(w.x, E.x + E.halfWidth + (float)Math.Cos((angle + 360 / weakness.Count * i) * -0.017453292f) * (width * 0.8f) + (weaksize / 2f + 8f), 9f);
                        w.y = approach(w.y, E.y + E.halfHeight + (float)Math.Sin((angle + 360 / weakness.Count * i) * -0.017453292f) * (width * 0.7f) + (weaksize / 2f), 9f);
                    }

                    // Below a quarter health the boss blinks every floor(10 + inversepercent × 20)
                    // frames. At inversepercent 0.2 that is every 14 frames.
                    if (E.HP < E.MAXHP / 4 && Scene.t % Math.Floor(10 + inversepercent * 20f) == 0 && state != "dying")
                    {
                        E.blink = 2;
                    }

                    if (Input.pressed(Keys.O))
                    {
                        // O clears every bullet except shields and the two stored weak points,
                        // then reloads the bullet scripts from disk.
                        Entity[] bu = FP.world._update.Where((_b) => _b is Bullet && !_b.type.HasFlag(CollideType.shield) && _b != firstWeakness && _b != secondWeakness).ToArray();
                        if (bu != null && bu.Length > 0)
                        {
                            FP.world.removeList(bu);
                        }

                        Global.AddScript("testbullet", "", BULLETSCRIPTDIR + "testbullet.bum", true);
                        Global.AddScript("drum_maybe", "", BULLETSCRIPTDIR + "drum_maybe.bum", true);
                        Global.AddScript("drum_spiral", "", BULLETSCRIPTDIR + "drum_spiral.bum", true);
                        Global.AddScript("drum_swipe", "", BULLETSCRIPTDIR + "drum_swipe.bum", true);
                        Global.AddScript("drum_trackwavy", "", BULLETSCRIPTDIR + "drum_trackwavy.bum", true);
                        Global.AddScript("drum_wavebounce", "", BULLETSCRIPTDIR + "drum_wavebounce.bum", true);
                    }

                    if (Input.pressed(Keys.I))
                    {
                        FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "drum_spiral"));
                        a.PARENT = E;
                        a.index = (int)dir;
                    }

                    // K queues the current code again, with the same reset event as the timed
                    // queue.
                    if (Input.pressed(Keys.K))
                    {
                        se.AddList(populate(QueuedState));
                        se.Add(Events.EasyEvent(1, null, null, () =>
                        {
                            QueuedState = 0x0000;
                        }));
                    }


                    // Keeps the last fired bullet pinned to the shot point as the boss moves.
                    if (a != null && !a.remove)
                    {
                        a.x = E.x + ShotPoint.X;
                        a.y = E.y + ShotPoint.Y;
                    }

                    // When the player is more than 8 units above the boss and no jump is counting,
                    // jump is set to 120. It counts down by 1 per frame below.
                    if (sign(Scene.player.y + 8 - E.y) == -1 && jump == 0)
                    {
                        jump = 120f;
                    }

                    // Camera target speed runs from 1 to 2 with the weak-point count. With
                    // weakcount 4 and 3 points, (3 - 1) / 4 = 0.5, which gives 1.5.
                    cam.newspdx = lerp(1, 2, (float)(weakness.Count - 1) / (float)weakcount);

                    // This reads last frame's camera speed before it is set to 1.5 just below.
                    if (cam.speed.X > 0.5f)
                        p.ambientspeed = cam.speed.X;

                    E.ishazard = layer == -1;
                    E.stepmask = CollideType.none;
                    E.IGNOREBULLETS = !(layer == -1);

                    cam.speed.X = 1.5f;
                    // The boss moves 0.5 faster than the camera.
                    E.spd.X = cam.speed.X + 0.5f;

                    Bullet.ambientspeed = cam.speed.X;


                    // Gate for movement and queueing. jumpdelay only counts up in "moving" and is
                    // reset here, so with amnt 2 the block runs every 120 moving frames. An amnt
                    // of 0 or less makes it run every frame.
                    if (jumpdelay >= 60 * amnt)
                    {

                        jumpdelay = 0;
                        if (jumpdelayghost >= 60 * amnt * 2)
                            jumpdelayghost = 0;


                        if (state == "")
                            state = "moving";

                        if (state == "moving")
                        {
                            deltat += tsign * World.Elapsed;
                            // Flips direction once deltat passes 0 or 1, so the sway keeps
                            // swinging back and forth.
                            if (deltat > 1f || deltat < 0f)
                                tsign *= -1f;

                            // Approaches the camera-relative target plus a -8..16 cubic sway. The
                            // step is twice the camera speed.
                            E.x = approach(E.x, cam.x + desiredX + lerp(-8, 16, Easing.cubeInOut(deltat)) - E.levelWidth / 2, cam.speed.X * 2);
                            desiredX = 32;

                            movespeed = E.spd.X;

                            dir = sign(p.x - (E.x + E.levelWidth / 2f));
                        }

                        // Dequeues the next code only when idle. The 1-tick event added after its
                        // events sets QueuedState back to 0 once they finish, so the following
                        // code waits for the previous one.
                        if (actions.Count > 0 && QueuedState == 0x0000)
                        {
                            QueuedState = actions.First();
                            se.AddList(populate(QueuedState));
                            actions.RemoveAt(0);
                            se.Add(Events.EasyEvent(1, null, null, () =>
                            {
                                QueuedState = 0x0000;
                            }));
                        }
                        else if (actions.Count == 0)
                        {
                            // Refills the attack pattern once the list runs out. The next gated
                            // tick starts popping it again.
                            actions = new List<int>() { 5, 13, 3, 13, 3, 13, 3, 12, 5, 5, 10, 5, 11, 5, 10, 5, 14, 3, 14, 3, 14, 5, 11 };
                        }

                    }

                    if (jump > 0)
                        jump = approach(jump, 0, 1);

                }
                // One-time start. jumpdelay is set past any threshold so the first gated block
                // runs at once, and the event queue is made persistent and started.
                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 1200f;
                    jumpdelayghost = 1200f;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }

                if (state == "moving")
                {
                    jumpdelay++;

                    jumpdelayghost++;
                }

                // Inactive boss: half transparent, not collidable, still, and on layer -2.
                if (!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }
            }


            /// <summary>
            /// The fatal hit (E.PhaseChange once HP is gone): the queue stops, the weak points go
            /// and the death sequence ends the level.
            /// </summary>
            public void Die()
            {
                // The queue is cleared first so that no pending attack or move runs during the
                // death sequence.
                se.Clear();
                PhaseChange(true, null);
                foreach (ScriptFoe w in weakness)
                    if (!w.destroyed) w.destroy();
                // The level proxy call is delayed by DieFunc's result divided by 60.
                Alarm.add(() => Global.TestEnt.Proxy(1), DieFunc(E, E.levelWidth, E.levelHeight, 1f, 0f, 0f, true) / 60f);
            }

            public void Render(SpriteBatch T)
            {
                // Each destroyed weak point leaves a dark red 8-segment circle outline at its last
                // position.
                for (int i = 0; i < weakness.Count; i++)
                {
                    ScriptFoe w = weakness[i];
                    if (w.destroyed)
                    {
                        Primitives2D.DrawCircle(T, w.Position, weaksize, 8, Color.DarkRed);
                    }
                }

                chargecircle.x = E.x + ShotPoint.X;
                chargecircle.y = E.y + ShotPoint.Y;
                // The shot-point charge circle jitters in scale from 0.5 up to about 1.0. It is
                // visible on one frame in three and only drawn when chargeset passes for charge.
                chargecircle.scale = 0.5f + rand(50) * 0.01f;
                chargecircle.visible = Scene.t % 3 == 0;
                if (chargeset(ref charge))
                    chargecircle.render(T);
            }
        }

        // BridgeScript's field and pattern part (EntityScripts.BridgeBoss.cs holds its update, render and BridgeShot).
        private sealed partial class BridgeScript
        {
            public ScriptFoe E;
            public float dir;
            public float jump;
            public float jumpdelay;
            public float amnt;
            public float movespeed;
            public Player p;
            public string state;
            public bool activated;
            public bool started;
            public Bullet a;
            public Vector2 ShotPoint;
            public Image img;
            public Image eye;
            public Image chargecircle;
            public int charge;
            public int layer;
            public float shotcharge;
            public float percent;
            public float inversepercent;
            public float desiredX;
            public float t;
            public float bullett;
            public float deltat;
            public float tsign;
            public Func<int, SceneEvent[]> populate;
            public int QueuedState;
            public SceneEventHandler se;
            public List<int> actions;
            public float jumpdelayghost;
            public ScriptFoe parent;
            public bool _started;

            /// <summary>
            /// Builds a shot that holds the full flags, then reduces the code to one case by
            /// priority: 0x0800, then 0x0400, then 0x1000, then 0x10000. So 0x1001 becomes 0x1000,
            /// a 60-tick charge and fire whose shot still carries 0x1001.
            /// </summary>
            public SceneEvent[] Populate(int toreturn)
            {
                BridgeShot f = new BridgeShot();
                f.owner = this;
                SceneEvent[] events = null;
                f.flags = toreturn;

                toreturn = (toreturn & 0x0800) != 0 ? 0x0800 : (toreturn & 0x0400) != 0 ? 0x0400 : (toreturn & 0x1000) != 0 ? 0x1000 : (toreturn & 0x10000) != 0 ? 0x10000 : toreturn;

                // Only 0x1000 and the plain waits 1, 2 and 3 (60, 30 and 180 ticks) produce
                // events. Every other code returns null.
                switch (toreturn)
                {
                    case 0x1000:
                        events = array(
                            Events.EasyEvent(60, f.StartCharge, null, f.Fire)
                            );
                        break;
                    case 1:
                        events = array(
                            Events.Wait(60)
                            );
                        break;
                    case 2:
                        events = array(
                            Events.Wait(30)
                            );
                        break;
                    case 3:
                        events = array(
                            Events.Wait(180)
                            );
                        break;
                }

                return events;
            }

            /// <summary>
            /// The HANDLER foe is found on first use and kept. While it is alive, each hit's damage
            /// is written into its INDEX.X, replacing the previous value rather than adding to it.
            /// </summary>
            public void OnDamaged(float dmg)
            {
                if (parent == null)
                    parent = FP.GetEntity("HANDLER") as ScriptFoe;

                if (parent.HP > 0)
                    parent.INDEX.X = dmg * 1f;
            }
        }
    }
}
