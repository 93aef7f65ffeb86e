/*
 * Drives three boss controllers nested in EntityScripts: the tower, the throne and the giant
 * MURKY. The tower and the throne share one per-frame loop. UpdateBoss recomputes the HP ratios,
 * and on the first activated frame it starts a persistent SceneEventHandler. Once jumpdelay passes
 * 60*amnt, UpdateBoss dequeues one action id, appends the events Populate builds for it, and then
 * appends a one-frame event that sets QueuedState back to 0 so the next id can follow. jumpdelay
 * only counts while state is "moving", so any event that sets another state holds the queue until
 * something sets "moving" again. The tower's nested helper classes hold the flag-driven move, fire
 * and damage callbacks, and they all share the owner's bt, charge and chargecircle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Entities;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        private sealed partial class TowerState
        {
            /// <summary>
            /// Runs once per frame for the tower. It orbits the weak points around the body, drifts
            /// with the camera, and feeds queued action ids into se.
            /// </summary>
            public void UpdateBoss(Entity _e)
            {
                // campos only refreshes on frames after the camera has been found, so on the frame
                // the CAM entity is first fetched it keeps its previous value.
                if (cam == null) cam = FP.GetEntity("CAM") as CameraLock;
                else
                {
                    campos = cam.Position;
                }

                // Bullets get the camera's previous newspdx before it is reset to 0.5, and the
                // tower then drifts right by that 0.5 each frame.
                Bullet.ambientspeed = cam.newspdx;
                cam.newspdx = 0.5f;
                E.x += cam.newspdx;

                // angle is in degrees. It falls faster the more the camera moves right, plus
                // 3*inversepercent per frame, so at a ratio of 1 that term is 3 degrees a frame.
                angle -= cam.speed.X * 2 + 3 * inversepercent;

                for (int i = 0; i < weakness.Count; i++)
                {
                    ScriptFoe w = weakness[i];
                    // Each point is offset by 360/Count degrees using integer division; with 4
                    // points that gives 0, 90, 180 and 270. Multiplying by -0.017453292 turns
                    // degrees into negated radians.
                    float c = (float)Math.Cos((angle + ((360 / weakness.Count) * i)) * -0.017453292f);
                    // Targets the tower's horizontal centre plus the cosine times half the width
                    // plus 24. FP.approach moves x toward that target with step 9, so the ring
                    // eases in rather than snapping.
                    w.x = FP.approach(w.x, (E.x + E.halfWidth) + (c * (E.levelWidth / 2 + 16 + 8)), 9);

                    // The cosine is taken again with a 1.25 radian phase shift; its sign decides
                    // whether this point sits one layer below or one layer above the body.
                    c = (float)Math.Cos((angle + ((360 / weakness.Count) * i)) * -0.017453292f + 1.25f);
                    w.layer = E.layer - FP.sign(c);
                    // A point one layer above the body ignores bullets, and so does any point with
                    // HP of 999 or more. That is the value given to the replacements that
                    // Weakpoint.OnDamage creates.
                    w.IGNOREBULLETS = E.layer - w.layer == -1 || w.HP >= 999;

                    w.y = E.y + E.levelHeight / 2;
                }

                // Alpha is rewritten every frame; the inactive branch at the end lowers it to 128
                // on the same frame.
                E.img.color.A = (byte)225;
                // The body ignores bullets itself; its HP drops through the weak points' OnDamage
                // callbacks.
                E.IGNOREBULLETS = true;

                E.collidable = activated;

                // Both values blend by HP/MAXHP: percent goes from 1 toward 0 and inversepercent
                // from 0 toward 1, so at 3 of 6 HP the factor is 0.5.
                percent = FP.lerp(1, 0, (float)E.HP / (float)E.MAXHP);
                inversepercent = FP.lerp(0, 1, (float)E.HP / (float)E.MAXHP);

                t++;
                bullett++;

                p.SecondCenter = true;

                if (E.HP > 0 && activated)
                {
                    // Below a quarter of MAXHP the body blinks every floor(10 + inversepercent*20)
                    // frames. For example, inversepercent 0.2 gives every 14th frame. Blinking is
                    // skipped while dying.
                    if (E.HP < E.MAXHP / 4 && (Scene.t % Math.Floor(10 + (inversepercent * 20)) == 0) && state != "dying")
                    {
                        E.blink = 2;
                    }

                    // Keeps the live bullet pinned to the shot point's x and to the camera's
                    // vertical middle.
                    if (a != null && !a.remove)
                    {
                        a.x = E.x + ShotPoint.X;
                        a.y = cam.y + Game1.HEIGHT / 2;
                    }

                    // Arms a 120-frame jump counter when the player is above the body (player y +
                    // 8 less than E.y). The counter falls by 1 per frame further down.
                    if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0)
                    {
                        jump = 120;
                    }

                    E.ishazard = layer == -1;
                    E.stepmask = CollideType.none;
                    // After start, jumpdelay is 1200, so the first pass opens at once whenever
                    // amnt is 20 or less. After that it reopens every 60*amnt counted frames.
                    if (jumpdelay >= 60 * amnt)
                    {
                        jumpdelay = 0;
                        if (jumpdelayghost >= 60 * amnt * 2) jumpdelayghost = 0;

                        if (state == "") state = "moving";
                        if (state == "moving")
                        {
                            // deltat ping-pongs between 0 and 1 at tsign per elapsed unit, and the
                            // sign flips as soon as it steps past either end.
                            deltat += tsign * World.Elapsed;
                            if (deltat > 1 || deltat < 0) tsign *= -1;

                            // Bobs the body up to 4 pixels around startY on a slow cosine of the
                            // scene clock.
                            E.y = E.startY + ((float)Math.Cos(Scene.t * 0.01) * 4);

                            movespeed = E.spd.X;
                            dir = FP.sign(p.x - (E.x + (E.levelWidth / 2f)));
                        }

                        // Only one id is in flight at a time. QueuedState is nonzero from dequeue
                        // until the trailing one-frame event appended after that id's events
                        // clears it.
                        if (actions.Count > 0 && QueuedState == 0)
                        {
                            QueuedState = actions.First();

                            se.AddList(populate(QueuedState));
                            actions.RemoveAt(0);
                            se.Add(Events.EasyEvent(1, null, null, () =>
                            {
                                QueuedState = 0;
                            }));
                        }
                    }

                    if (jump > 0) jump = FP.approach(jump, 0, 1);
                }

                // Runs once, on the first activated frame. It starts se and primes both delay
                // counters so the first action can be taken straight away.
                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 1200;
                    jumpdelayghost = 1200;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }

                // The counters advance only in "moving"; VerticalMove.Begin sets "other", which
                // freezes them until FlagActions.ResetState sets "moving" again.
                if (state == "moving")
                {
                    jumpdelay++;
                    jumpdelayghost++;
                }

                // Inactive bosses are translucent, non-colliding, stopped and sent to layer -2,
                // overriding what this frame set earlier.
                if (!activated)
                {
                    E.img.color.A = (byte)128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }
            }

            /// <summary>
            /// Places the shared charge flash at the shot point with a random scale from 0.5 upward
            /// and makes it visible on every third frame. It draws only when chargeset, which gets
            /// charge by reference, returns true.
            /// </summary>
            public void RenderCharge(SpriteBatch T)
            {
                chargecircle.x = E.x + ShotPoint.X;
                chargecircle.y = E.y + ShotPoint.Y;

                chargecircle.scale = 0.5f + FP.rand(50) * 0.01f;
                chargecircle.visible = (Scene.t % 3 == 0);

                if (chargeset(ref charge)) chargecircle.render(T);
            }

            /// <summary>
            /// Pairs an owner tower with an action's flag bits. Its methods read the bits to pick a
            /// bullet script or a screen-relative x.
            /// </summary>
            internal sealed class FlagActions
            {
                public TowerState owner;
                public int flags;

                public void DoCharge()
                {
                    // Bit 512 selects the "tower_rayarts" script, otherwise "testbullet". The new
                    // bullet is stored in owner.a so UpdateBoss keeps it pinned.
                    FP.world.add(owner.a = new Bullet(owner.E.x + owner.ShotPoint.X, owner.E.y + owner.ShotPoint.Y, null, hasflag(flags, 512) ? "tower_rayarts" : "testbullet"));
                    owner.a.PARENT = owner.E;
                    owner.a.index = (int)owner.dir;
                    // Cycles through lasernums: laserindex 7 gives 7 % 6 = 1, the second entry,
                    // and laserindex then becomes 8.
                    owner.a.n = owner.lasernums[owner.laserindex++ % owner.lasernums.Length];

                    owner.charge = 0;
                }

                public void FireAgain()
                {
                    owner.charge = 60;
                }

                public void MoveToFlagX()
                {
                    if (hasflag(flags, 896))
                    {
                        // Snaps the tower so it is centred on the camera view, then shifts it a
                        // quarter screen left for bit 128 or right for bit 512, and 16 pixels
                        // further left in every case.
                        owner.E.x = owner.campos.X + (Game1.WIDTH / 2) - (owner.E.levelWidth / 2) + (hasflag(flags, 128) ? -Game1.WIDTH / 4 : hasflag(flags, 512) ? Game1.WIDTH / 4 : 0) - 16;
                    }
                }

                public void ResetState()
                {
                    owner.state = "moving";
                    // Bit 32 gives the stronger shake; otherwise the third component is chargemax.
                    if (hasflag(flags, 32)) Scene.DoShake = new Vector3(5, 4, 15);
                    else Scene.DoShake = new Vector3(2, 3, chargemax);
                }
            }

            /// <summary>
            /// Eases the tower's x from where it stood at Begin to a flag-chosen target over the
            /// shared owner.bt clock.
            /// </summary>
            internal sealed class HorizontalMove
            {
                public FlagActions flagActions;
                public TowerState owner;
                public float startx;
                public float endx;

                public void Begin()
                {
                    startx = owner.E.x;
                    // endx is only recomputed when hasflag reports 896; otherwise the previous
                    // endx is reused, which is 0 on first use.
                    if (hasflag(flagActions.flags, 896))
                    {
                        endx = owner.campos.X + (Game1.WIDTH / 2) - (owner.E.levelWidth / 2) + (hasflag(flagActions.flags, 128) ? -Game1.WIDTH / 4 : hasflag(flagActions.flags, 512) ? Game1.WIDTH / 4 : 0) - 16;
                    }
                    // bt is shared with VerticalMove, so resetting it here also restarts any
                    // vertical ease that is still running.
                    owner.bt = 0;
                    Scene.DoShake = new Vector3(0, 2, 180);
                }

                public void Step()
                {
                    // bt reaches 1 once World.Elapsed has summed to 3. backInOut pulls back before
                    // the start and overshoots the end before it settles.
                    owner.bt += World.Elapsed / 3;
                    owner.E.x = FP.lerp(startx, endx, Easing.backInOut(owner.bt));
                }
            }

            /// <summary>
            /// Eases the tower vertically to a target above, below or centred on the camera view.
            /// Bit 16 also emits smoke under the body.
            /// </summary>
            internal sealed class VerticalMove
            {
                public FlagActions flagActions;
                public TowerState owner;
                public float starty;

                public void Begin()
                {
                    // A nonzero desiredY from the previous move is used as the start, so chained
                    // moves begin at the last target rather than the current y.
                    starty = owner.desiredY == 0 ? owner.E.y : owner.desiredY;
                    owner.bt = 0;
                    // Bit 16 takes precedence over 64. With levelHeight 64 and bit 16, desiredY
                    // comes out as campos.Y - 32 - 32 - 12 = campos.Y - 76 after the two
                    // adjustments below.
                    owner.desiredY = hasflag(flagActions.flags, 16) ? owner.campos.Y - owner.E.levelHeight / 2
                        : hasflag(flagActions.flags, 64) ? owner.campos.Y + Game1.HEIGHT + owner.E.levelHeight / 2
                        : owner.campos.Y + Game1.HEIGHT / 2;
                    owner.desiredY -= owner.E.levelHeight / 2;
                    owner.desiredY -= 12;
                    // Leaving "moving" stops jumpdelay from counting, so no further action ids are
                    // dequeued during the move.
                    owner.state = "other";
                    Scene.DoShake = new Vector3(1, 2, 180);
                }

                public void Step()
                {
                    owner.bt += World.Elapsed / 3;
                    // quintIn starts slowly and speeds up sharply, so most of the travel happens
                    // near bt = 1.
                    owner.E.y = FP.lerp(starty, owner.desiredY, Easing.quintIn(owner.bt));

                    float smokeX = owner.E.x + owner.ShotPoint.X;
                    float smokeY = owner.E.y + owner.E.levelHeight;
                    if (hasflag(flagActions.flags, 16))
                    {
                        int n = 3;
                        // Three passes, each able to emit one puff on each side of the shot x. All
                        // three share one random speed per pass.
                        while (n-- > 0)
                        {
                            float speed = FP.rand(50) * 0.05f;
                            // The emit period grows from 1 to 8 frames as bt goes from 0 to 1, so
                            // the smoke thins as the move finishes.
                            if (Scene.t % Math.Floor(FP.lerp(1, 8, owner.bt)) == 0)
                            {
                                Scene.Emit.play(FX.Angular, FP.array(new float[] {
                                    smokeX + FP.rand((uint)owner.E.levelWidth / 2),
                                    smokeY,
                                    2.5f + speed,
                                    270 + FP.randrange(30, false),
                                    60
                                }), FX.SmokeShortAnim, true);
                            }
                            if (Scene.t % Math.Floor(FP.lerp(1, 8, owner.bt)) == 0)
                            {
                                Scene.Emit.play(FX.Angular, FP.array(new float[] {
                                    smokeX - FP.rand((uint)owner.E.levelWidth / 2),
                                    smokeY,
                                    2.5f + speed,
                                    270 + FP.randrange(30, false),
                                    60
                                }), FX.SmokeShortAnim, true);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// A weak point whose hits come off the tower's HP. It keeps bullets off itself every
            /// frame, so damage reaches it only through whatever calls OnDamage.
            /// </summary>
            internal sealed class ArmoredWeakpoint
            {
                public TowerState owner;
                public ScriptFoe W;

                public void OnDamage(float dmg)
                {
                    // Takes off at most the point's remaining HP: with W.HP 2 and dmg 5, the tower
                    // loses 2.
                    owner.E.HP -= W.HP - dmg >= 0 ? dmg : W.HP;
                }

                public void OnUpdate(Entity _w)
                {
                    W.IGNOREBULLETS = true;
                    W.ishazard = false;
                    // The point's INDEX.W is set to the owner's layer field each frame.
                    W.INDEX.W = owner.layer;
                    W.stepmask = CollideType.none;
                }

                public void OnRender(SpriteBatch T)
                {
                    (W.mask as Circle).render(T);
                    // A positive INDEX.Z draws the shared charge flash on the point, visible on
                    // one frame in four and one frame out of step with RenderCharge's rhythm.
                    if (W.INDEX.Z > 0)
                    {
                        owner.chargecircle.x = W.x;
                        owner.chargecircle.y = W.y;
                        owner.chargecircle.scale = 0.75f + FP.choose(new float[] { 0.25f, 0.2f, 0.15f });
                        owner.chargecircle.visible = (Scene.t + 1) % 4 == 0;
                        owner.chargecircle.render(T);
                    }
                    // Leaves the shared flash hidden for whichever renderer uses it next.
                    owner.chargecircle.visible = false;
                }
            }

            /// <summary>
            /// A breakable weak point. Hits come off the tower's HP, and a hit that empties it
            /// swaps in an inert replacement.
            /// </summary>
            internal sealed class Weakpoint
            {
                public TowerState owner;
                public ScriptFoe W;

                public void OnDamage(float dmg)
                {
                    owner.E.HP -= W.HP - dmg >= 0 ? dmg : W.HP;
                    // The test uses the point's HP from before this hit, so a hit exactly equal to
                    // its HP also triggers the swap.
                    if (W.HP - dmg <= 0)
                    {
                        // The replacement starts at the tower's position with a radius-8 circle;
                        // UpdateBoss moves it onto the ring from the next frame.
                        ScriptFoe replacement = new ScriptFoe(owner.E.x, owner.E.y, new Circle(8, -8, -8));
                        replacement.label = "manual";
                        owner.CreateDeadWeakpoint(999, 8, replacement);

                        // Inserting at the same index keeps the slot's angular offset, so the
                        // ring's spacing does not change when a point breaks.
                        int index = owner.weakness.IndexOf(W);
                        owner.weakness.RemoveAt(index);
                        owner.weakness.Insert(index, replacement);
                        FP.world.add(replacement);
                    }
                }

                public void OnUpdate(Entity _w)
                {
                    // Unlike the armored kind, this one does not force IGNOREBULLETS here;
                    // UpdateBoss decides that from its layer and HP.
                    W.INDEX.W = owner.layer;
                    W.stepmask = CollideType.none;
                }

                public void OnRender(SpriteBatch T)
                {
                    (W.mask as Circle).render(T);
                    if (W.INDEX.Z > 0)
                    {
                        owner.chargecircle.x = W.x;
                        owner.chargecircle.y = W.y;
                        owner.chargecircle.scale = 0.75f + FP.choose(new float[] { 0.25f, 0.2f, 0.15f });
                        owner.chargecircle.visible = (Scene.t + 1) % 4 == 0;
                        owner.chargecircle.render(T);
                    }
                    owner.chargecircle.visible = false;
                }
            }
        }

        /// <summary>
        /// Controls the throne boss. It has the same per-frame queue as the tower but a fixed
        /// bullet point and keyboard triggers for patterns.
        /// </summary>
        private sealed class ThroneState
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
            public Image chargecircle;
            public int charge;
            public int layer;
            public float percent;
            public float inversepercent;
            public float t;
            public float bullett;
            public float deltat;
            public float tsign;
            /// <summary>
            /// Set to Populate by whoever builds this state; UpdateBoss calls it to turn an action
            /// id into scene events.
            /// </summary>
            public Func<int, SceneEvent[]> populate;
            public int QueuedState;
            public SceneEventHandler se;
            /// <summary>
            /// Pending action ids, consumed from the front one at a time.
            /// </summary>
            public List<int> actions;
            public float jumpdelayghost;

            public SceneEvent[] Populate(int toreturn)
            {
                SceneEvent[] ToReturn = null;
                int flags = toreturn;

                //the way this works is that if you return an array, it will size the scenevent list accordingly
                toreturn = hasflag(toreturn, 16) ? 16 : toreturn;
                switch (toreturn)
                {
                    case 16:
                        ToReturn = FP.array(new SceneEvent[] {
                            Events.EasyEvent(60, () =>
                            {
                                charge = 60;
                            }, null, () =>
                            {
                                // Bit 128 wins over 32, and 32 over 64. With none of them, the
                                // pattern fires "testbullet".
                                string script = hasflag(flags, 128) ? "throne_firework"
                                    : hasflag(flags, 32) ? "throne_shootingstar"
                                    : hasflag(flags, 64) ? "throne_laserdance"
                                    : "testbullet";
                                // The bullet is stored in a so UpdateBoss keeps it on the shot
                                // point; charge goes back to 0 so the flash stops.
                                FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, script));
                                a.PARENT = E;
                                a.index = (int)dir;
                                charge = 0;
                            }, false)
                        });
                        break;
                    // Ids 1, 2 and 3 are pauses of 60, 30 and 180 frames. Any other id without 16
                    // leaves ToReturn null.
                    case 1:
                        ToReturn = FP.array(new SceneEvent[] {
                            Events.Wait(60)
                        });
                        break;
                    case 2:
                        ToReturn = FP.array(new SceneEvent[] {
                            Events.Wait(30)
                        });
                        break;
                    case 3:
                        ToReturn = FP.array(new SceneEvent[] {
                            Events.Wait(180)
                        });
                        break;
                }

                return ToReturn;
            }

            public void UpdateBoss(Entity _e)
            {
                E.collidable = activated;

                percent = FP.lerp(1, 0, (float)E.HP / (float)E.MAXHP);
                inversepercent = FP.lerp(0, 1, (float)E.HP / (float)E.MAXHP);

                t++;
                bullett++;

                p.SecondCenter = true;

                if (E.HP > 0 && activated)
                {
                    // Points the secondary camera at the throne every frame while it is alive and
                    // active.
                    Player.SecondCameraPos = E.Position;

                    if (E.HP < E.MAXHP / 4 && (Scene.t % Math.Floor(10 + (inversepercent * 20)) == 0) && state != "dying")
                    {
                        E.blink = 2;
                    }

                    if (Input.pressed(Keys.O))
                    {
                        // Pressing O removes every bullet in the update list that lacks the shield
                        // flag, then reloads the four throne scripts from BULLETSCRIPTDIR.
                        Entity[] bullets = FP.world._update.Where(_b => _b is Bullet && !_b.type.HasFlag(CollideType.shield)).ToArray();
                        if (bullets != null && bullets.Length > 0)
                        {
                            FP.world.removeList(bullets);
                        }

                        Global.AddScript("testbullet", "", BULLETSCRIPTDIR + "testbullet.bum", true);
                        Global.AddScript("throne_firework", "", BULLETSCRIPTDIR + "throne_firework.bum", true);
                        Global.AddScript("throne_laserdance", "", BULLETSCRIPTDIR + "throne_laserdance.bum", true);
                        Global.AddScript("throne_shootingstar", "", BULLETSCRIPTDIR + "throne_shootingstar.bum", true);
                    }

                    // +1 when the shot point is right of the player. The dequeue block further
                    // down may overwrite dir from player x minus body centre.
                    dir = FP.sign(E.x + ShotPoint.X - Scene.player.x);

                    if (Input.pressed(Keys.I))
                    {
                        FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "testbullet"));
                        a.PARENT = E;
                        a.index = (int)dir;
                    }

                    // Pressing K replaces the queue with a fixed sequence and clears QueuedState,
                    // so the list starts on the next open pass. Any events already in se still
                    // run.
                    if (Input.pressed(Keys.K))
                    {
                        QueuedState = 0;
                        actions = FP.array(new int[] { 1, 48, 3, 48, 3, 48, 3, 48, 1, 48, 1, 48, 1, 48, 48, 48 }).ToList();
                    }

                    if (a != null && !a.remove)
                    {
                        // Unlike the tower, the live bullet follows the throne's own shot point on
                        // both axes.
                        a.x = E.x + ShotPoint.X;
                        a.y = E.y + ShotPoint.Y;
                    }

                    if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0)
                    {
                        jump = 120;
                    }

                    E.ishazard = layer == -1;
                    E.stepmask = CollideType.none;
                    if (jumpdelay >= 60 * amnt)
                    {
                        jumpdelay = 0;
                        if (jumpdelayghost >= 60 * amnt * 2) jumpdelayghost = 0;

                        if (state == "") state = "moving";
                        if (state == "moving")
                        {
                            deltat += tsign * World.Elapsed;
                            if (deltat > 1 || deltat < 0) tsign *= -1;

                            E.y = E.startY + ((float)Math.Cos(Scene.t * 0.01) * 4);

                            movespeed = E.spd.X;
                            dir = FP.sign(p.x - (E.x + (E.levelWidth / 2f)));
                        }

                        if (actions.Count > 0 && QueuedState == 0)
                        {
                            QueuedState = actions.First();

                            se.AddList(populate(QueuedState));
                            actions.RemoveAt(0);
                            se.Add(Events.EasyEvent(1, null, null, () =>
                            {
                                QueuedState = 0;
                            }));
                        }
                    }

                    E.ishazard = layer == -1;
                    E.stepmask = CollideType.none;
                    // The camera lerp factor is set to 0.75 on every active frame.
                    Player.CamLerp = 0.75f;

                    if (jump > 0) jump = FP.approach(jump, 0, 1);
                }

                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 1200;
                    jumpdelayghost = 1200;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }

                if (state == "moving")
                {
                    jumpdelay++;
                    jumpdelayghost++;
                }

                if (!activated)
                {
                    E.img.color.A = (byte)128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }
            }

            public void RenderCharge(SpriteBatch T)
            {
                chargecircle.x = E.x + ShotPoint.X;
                chargecircle.y = E.y + ShotPoint.Y;

                chargecircle.scale = 0.5f + FP.rand(50) * 0.01f;
                chargecircle.visible = (Scene.t % 3 == 0);

                if (chargeset(ref charge)) chargecircle.render(T);
            }
        }

        private sealed partial class GiantMurkyBoss
        {
            public ScriptFoe E;
            public int Phase;
            public float dir;
            public float jump;
            public float jumpdelay;
            public float amnt;
            public float movespeed;
            public Player p;
            public string state;
            public bool activated;
            public bool started;
            public float bt;
            public Bullet a;
            public Bullet lb;
            public Bullet rb;
            public Vector2 ShotPoint;
            public Vector2 LeftShotPoint;
            public Vector2 RightShotPoint;
            public Rope lefty;
            public Rope righty;
            public Image chargecircle;
            public int charge;
            public int layer;
            public float shotcharge;
            public float percent;
            public float inversepercent;
            public float desiredX;
            public float desiredY;
            public bool visible;
            public int[] lasernums;
            public int laserindex;
            public float t;
            public float bullett;
            public float deltat;
            public float angle;
            public float tsign;
            /// <summary>
            /// Holds the head foe added in Init.
            /// </summary>
            public List<ScriptFoe> weakness;
            public CameraLock cam;
            public Vector2 campos;
            public ScriptFoe LeftHand;
            public ScriptFoe RightHand;
            public SceneEventHandler se;
            public Func<int, SceneEvent[]> populate;
            public int QueuedState;
            public List<int> actions;
            /// <summary>
            /// Radius used for the head circle in Init.
            /// </summary>
            public int weaksize;
            public bool updatehp;
            public Image head;
            public Image arm;
            public Image bodyhalf;
            public Spritemap hand;
            public ModelGraphic face;
            public ScriptFoe headent;
            public Image clothbit;
            public Vector2 facelook;
            public float la;
            public float ra;

            /// <summary>
            /// Builds MURKY on E (the registered GIANT hands its foe here after loading the bullet
            /// scripts): head weak point (SetupHead) that passes its damage to E, the two hands (SetupHand,
            /// contact hazards), the ropes "lefty"/"righty" of the room, the body parts, the
            /// pattern table Populate, and the update, render and phase hooks (ChangePhase per phase, Die at
            /// death, which hands over to the PREMURKY cut-in).
            /// </summary>
            public void Init(ScriptFoe E)
            {
                this.E = E;
                p = Scene.player;
                // Signed against the player's x relative to E.x + levelWidth/2, as the expression
                // groups it.
                dir = FP.sign(p.x - E.x + E.levelWidth / 2);
                state = "";
                activated = true;
                updatehp = true;
                E.delay = -1;
                E.layer = -2;
                E.interuptable = true;
                E.ishazard = true;
                E.mask = Polygon.Square(E.levelWidth, E.levelHeight);
                // MURKY starts with 6 HP, and OLDHP and MAXHP are set to match.
                E.OLDHP = E.MAXHP = E.HP = 6;
                // Shot origin at the centre of E's level box, used as an offset from E.x and E.y.
                ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
                chargecircle = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
                chargecircle.centerOrigin();
                layer = 1;
                desiredX = E.startX + E.levelWidth / 2;
                desiredY = E.startY;
                // deltat starts mid-range and tsign at 0.5 per elapsed unit, matching the
                // ping-pong used in the other bosses' update loops.
                deltat = 0.5f;
                tsign = 0.5f;
                lasernums = new int[] { 44, 654, 152, 153, 434, 694 };
                // The ropes are looked up by label in the current world; if none has that label,
                // the as-casts leave them null.
                lefty = FP.GetEntity("lefty") as Rope;
                righty = FP.GetEntity("righty") as Rope;
                se = new SceneEventHandler();
                populate = Populate;
                actions = new List<int>();
                weaksize = 32;
                weakness = new List<ScriptFoe>();
                // The head is a manual-labelled foe whose circle has radius weaksize and is offset
                // by -weaksize on both axes.
                ScriptFoe w = new ScriptFoe(E.x, E.y, new Circle(weaksize, -weaksize, -weaksize)) { label = "manual" };
                SetupHead(150, 0, w);
                // The head forwards each hit to E only while E still has HP, so hits after death
                // do not push E.HP further down.
                w.damagedscript = dmg => { if (E.HP > 0) E.HP -= dmg; };
                weakness.Add(w);
                FP.world.add(w);
                headent = w;
                // Each hand has a radius-24 circle; SetupHand gets 0 for the left hand and 1 for
                // the right.
                LeftHand = new ScriptFoe(E.x, E.y, new Circle(24, -24, -24)) { label = "manual" };
                RightHand = new ScriptFoe(E.x, E.y, new Circle(24, -24, -24)) { label = "manual" };
                SetupHand(50, 0, LeftHand);
                SetupHand(50, 1, RightHand);
                FP.world.add(LeftHand);
                FP.world.add(RightHand);
                head = new Image(Game1.Request<Texture2D>("graphics/entity/mob/giantmurky"), new Rectangle(0, 128, 128, 96));
                head.centerOrigin();
                arm = new Image(head.texture, new Rectangle(192, 0, 32, 32));
                arm.centerOrigin();
                bodyhalf = new Image(head.texture, new Rectangle(80, 0, 80, 128));
                // Setting the origin's x to its full width anchors the half-body at its right
                // edge; clothbit below uses the same anchoring.
                bodyhalf.origin.X = bodyhalf.width;
                hand = new Spritemap(head.texture, new Rectangle(128, 128, 128, 128), 64, 64);
                hand.centerOrigin();
                face = new ModelGraphic(Game1.Request<Model>("graphics/entity/mob/plane"), Game1.Request<Texture2D>("graphics/entity/mob/murkyface"), null);
                face.scale = 2;
                clothbit = new Image(head.texture, new Rectangle(160, 64, 64, 64));
                clothbit.origin.X = clothbit.width;
                // Writes to a static slot on Bullet, so every bullet that uses slot 0 calls this
                // boss's SpawnTriMissile until something replaces it.
                Bullet.FuncProxy[0] = SpawnTriMissile;
                // E's own damage hook is cleared, so damage to E is left to the head's forwarding
                // hook.
                E.damagedscript = null;
                E.UpdateScript = Update;
                E.RenderScript = Render;
                E.PhaseChange = () =>
                {
                    // At 0 HP MURKY dies unless a bonus is available and not yet taken; in that
                    // case ChangePhase runs instead.
                    if (E.HP <= 0 && !(Global.CanBonus && !Global.Bonused))
                    {
                        // The "dying" guard makes Die run only once however many more phase
                        // changes arrive.
                        if (state == "dying") return;
                        state = "dying";
                        Die();
                    }
                    else
                        ChangePhase();
                };
            }
        }
    }
}
