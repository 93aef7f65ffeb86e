/*
 * Drives a segmented flying boss and a second boss state object, all inside EntityScripts. Each
 * frame WormBoss4Scope.Update syncs the boss HP bar and camera scroll, makes the body hover, keeps
 * bullets pinned to the head and tail segments, and pulls integer actions from a queue that is
 * refilled per Phase. Each action is handed to populate, whose SceneEvents go to the shared
 * SceneEventHandler se. The nested Entrance, Move and Attack scopes are used as event callbacks:
 * they move desiredX/desiredY, which Update then follows, and they charge and fire shots from a
 * segment. TowerState turns flag integers into scene events the same way and attaches update,
 * render and damage scripts to weak points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
using Poly2Tri;
using Steamworks;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        
        #region Boss_Bossapede

        private sealed partial class WormBoss4Scope
        {
            /// <summary>
            /// Runs once per frame. Several steps depend on state set earlier in the same call: cam
            /// is used by the movement block, and started and jumpdelay gate the action queue.
            /// </summary>
            public void Update(Entity _e)
            {
                backwing.visible = E.visible;
                // While updatehp is false the bar is still refreshed with Phase and MAXHP, but it
                // shows 0 HP.
                if (updatehp) { SetBossHP(E.HP, Phase, E.MAXHP); } else { SetBossHP(0, Phase, E.MAXHP); }

                // Until the fight starts (updatehp false) or after the boss reaches 0 HP, the body
                // is pushed sideways by the camera's current newspdx each frame.
                if (!updatehp || E.HP <= 0) E.x += cam.newspdx;

                if (cam == null)
                {
                    cam = FP.GetEntity("CAM") as CameraLock;
                    cam.newspdx = 0;
                    p.ambientspeed = cam.newspdx;
                    Bullet.ambientspeed = cam.newspdx;
                }
                else
                {
                    // Player.spawned picks the target speed of 1.5 or 0.5 for the camera scroll.
                    // The result is copied to the player and to the static Bullet.ambientspeed, so
                    // both share the camera's value.
                    cam.newspdx = FP.approach(cam.newspdx, Player.spawned ? 1.5f : 0.5f, 0.01f);
                    p.ambientspeed = cam.newspdx;
                    Bullet.ambientspeed = cam.newspdx;
                    campos = cam.Position;
                }

                xdif = E.x - prevx;
                // The wing phases grow by a fixed base plus 10% of each frame's movement, so the
                // wings in RenderBack and RenderFront flap faster while the body moves. xt uses
                // the absolute x change, but yt uses the signed y change, so rising and falling
                // push it opposite ways.
                xt += 0.125f + Math.Abs(xdif * 0.1f);

                ydif = E.y - prevy;
                yt += 0.025f + ydif * 0.1f;

                E.collidable = activated;
                // percent and inversepercent both come from the HP fraction, with opposite
                // endpoints.
                percent = FP.lerp(1, 0, (float)E.HP / E.MAXHP);
                inversepercent = FP.lerp(0, 1, (float)E.HP / E.MAXHP);
                t+= 1;
                bullett+= 1;
                p.SecondCenter = true;
                E.img.visible = false;
                
                E.IGNOREBULLETS = true;
                if (E.HP > 0 && activated)
                {
                    if (E.HP < E.MAXHP / 4)
                    {
                        // Below a quarter of MAXHP the boss blinks every floor(10 + inversepercent
                        // * 20) frames. For example, that is every 10 frames when inversepercent
                        // is 0 and every 30 when it is 1. It never blinks once state is "dying".
                        if (Scene.t % Math.Floor(10 + inversepercent * 20) == 0 && state != "dying")
                        {
                            E.blink = 2;
                        }
                    }

                    // Bullets a, bfront and bback are re-pinned to their segment every frame until
                    // removed. INDEX.Z holds the segment angle that SegmentScope.UpdateSegment
                    // copies from its sprite.
                    if (a != null && !a.remove)
                    {
                        a.x = linkList.First().x;
                        a.y = linkList.First().y;
                    }

                    if (bfront != null && !bfront.remove)
                    {
                       
                        var tt = linkList.First() as ScriptFoe;
                        // bfront sits 24 px ahead along the head's angle horizontally and 16 px
                        // vertically, raised 6 px. This is further out than the 16 px spawn point
                        // used by FireShot.
                        bfront.x = tt.x + (float)Math.Cos(tt.INDEX.Z) * 16*1.5f;
                        bfront.y = tt.y + (float)Math.Sin(tt.INDEX.Z) * 16 - 6;
                    }

                    if (bback != null && !bback.remove)
                    {
                       
                        var tt = linkList.Last() as ScriptFoe;
                        // bback sits 24 px behind the tail segment along its angle on both axes.
                        bback.x = tt.x - (float)Math.Cos(tt.INDEX.Z) * 16 * 1.5f;
                        bback.y = tt.y - (float)Math.Sin(tt.INDEX.Z) * 16 * 1.5f;
                    }

                    // When FP.sign gives -1 for player.y + 8 - E.y and jump is idle, jump is armed
                    // at 120. It counts down further below and must reach 0 before it can be armed
                    // again.
                    if ((float) FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0)
                    {
                        jump = 120;
                    }

                    // The body only counts as a hazard on layer -1. Its step mask is cleared every
                    // frame.
                    E.ishazard = layer == -1;
                    E.stepmask = CollideType.none;

                    // The block runs when jumpdelay reaches 60 * amnt. Start-up sets jumpdelay to
                    // 1200, so the first check passes whenever amnt is 20 or less. After that the
                    // counter is reset to 0 and climbs by 1 per frame only while state is
                    // "moving".
                    if (jumpdelay >= 60f * amnt)
                    {
                        jumpdelay = 0;

                        if (jumpdelayghost >= 60f * amnt * 2)
                            jumpdelayghost = 0;
                        if (state == "")
                            state = "moving";
                        if (state == "moving")
                        {
                            // deltat bounces between 0 and 1: once a step leaves that range, tsign
                            // flips. For example, 0.98 + 0.03 gives 1.01, and the next steps go
                            // down.
                            deltat += tsign * World.Elapsed;
                            if (deltat > 1 || deltat < 0)
                                tsign *= -1;
                            // desiredX is relative to the camera, so the body keeps up with the
                            // scroll. desiredY is used as an absolute position.
                            E.x = FP.lerp(E.x, cam.x + desiredX, 0.5f);
                          
                            // After Global.HP drops to 0 or below, the body is pulled toward y =
                            // -180 with factor 0.025. Otherwise it bobs 16 px around desiredY with
                            // cos(t * 0.05), which repeats about every 126 frames.
                            E.y = Global.HP <= 0 ? FP.lerp(E.y, -180, 0.025f) : desiredY + (float)Math.Cos(t * 0.05f) * 16;

                            // The loop walks i from linkList.Length - 1 down to 0 and nudges
                            // pointMasses[i + 1]. Mass 0 is never touched, so the chain needs at
                            // least Length + 1 masses.
                            if (chain.chain != null)
                                for (int i = linkList.Length; i-- > 0;)
                                {
                                    chain.chain.pointMasses[i + 1].y += (float) Math.Cos((t + i) * 0.05f) * 0.13f;
                                }

                            movespeed = E.spd.X;
                            // dir is the sign of the player's x relative to the horizontal middle
                            // of the body (x + levelWidth / 2).
                            dir = FP.sign(p.x - (E.x + E.levelWidth/2));
                        }

                        // QueuedState 0 means no action is in flight. The front action's events
                        // are queued, then a 1-frame event clears QueuedState, so the next action
                        // is taken only after se reaches that event.
                        if (actions.Count > 0 && QueuedState == 0)
                        {
                            QueuedState = actions.First();
                            se.AddList(populate(QueuedState));
                            actions.RemoveAt(0);
                            se.Add(Events.EasyEvent(1, null, null, () => { QueuedState = 0; }));
                        }
                        else if (actions.Count == 0 && QueuedState == 0)
                        {

                            // The queue is refilled only when it is empty and idle. The list is
                            // chosen by Phase, so a Phase change takes effect after the current
                            // list runs out. A Phase above 3 adds nothing.
                            switch (Phase)
                            {
                                case 0:
                                    actions.AddRange(FP.array(5));
                                    break;
                                case 1:
                                    actions.AddRange(FP.array(
                                        4231168, 1, 4231168, 2, 4231168, 2304, 4722688, 3,
                                        2176, 4231168, 1, 4231168, 4722688, 2, 4231168, 4231168,
                                        4722688, 2, 3072, 12288, 1, 3072, 12288, 1,
                                        3072, 12288, 3, 2576, 1));
                                    break;
                                case 2:
                                    actions.AddRange(FP.array(
                                        2336, 4263936, 1, 8523776, 2064, 1, 4263936, 1,
                                        8523776, 2560, 10384, 1052672, 1, 1, 1052672, 1,
                                        1, 1052672, 3, 1, 528384, 1, 2560, 9441280,
                                        1, 1, 9441280, 1, 1, 9441280, 3, 2,
                                        8916992, 1, 2304, 1052672, 1, 1, 9441280, 1,
                                        1, 1052672, 1, 1, 2, 9441280, 1052672, 1,
                                        1, 2, 9441280, 1052672, 1, 1, 2, 9441280,
                                        3, 2, 20480, 1, 1, 528384, 1));
                                    break;
                                case 3:
                                    actions.AddRange(FP.array(
                                        2064, 1, 67129344, 1, 33574912, 1, 2176, 67129344,
                                        1, 33574912, 1, 2304, 134238208, 1, 33574912, 1,
                                        2560, 67129344, 1, 1, 268455936, 1, 2112, 134238208,
                                        1, 2304));
                                    break;
                            }
                        }
                    }


                    if (jump > 0)
                        jump = FP.approach(jump, 0, 1f);
                }

                // Runs once, on the first activated frame. It makes the body collidable, preloads
                // both delay counters so the first action gate opens at once, and starts se as
                // persistent.
                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 60f* 20;
                    jumpdelayghost = 60f * 20;
                    started = true;
                    se.Persistent = true;
                    se.Start();

                }


                if (state == "moving")
                {
                    jumpdelay+= 1;
                    jumpdelayghost+= 1;
                }

                // An inactive boss is drawn at half alpha (128 of 255), cannot be hit, has its
                // speed zeroed and is moved to layer -2 every frame.
                if (!activated)
                {
                  E.img.color.A=128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }
            }

            /// <summary>
            /// One shared wing image is reused for both back wings. Color, position, scale and
            /// angle must all be set before each render call, or the second wing would inherit the
            /// first one's values.
            /// </summary>
            public void RenderBack(SpriteBatch T)
            {
                scaler = (float)Math.Cos(xt + yt);
                scalery = (float)Math.Cos(yt);
                // Each wing is centred between two neighbouring links. The back pair sits 8 px
                // higher than the front pair drawn in RenderFront and is tinted DeepPink.
                var mid = (linkList[1].Center - new Vector2(16, wingoff + 8) + linkList[2].Center) / 2;
                wing.color = Color.DeepPink;
                wing.x = mid.X;
                wing.y = mid.Y;
                // 0.25 + |sin| * 0.75 keeps the wing's width between 0.25 and 1. The angle stays
                // within ±0.25 radians.
                wing.scaleX = 0.25f + (float)Math.Abs(Math.Sin(xdif * 0.1f)) * 0.75f;
                wing.angle = (float)Math.Sin(ydif * 0.05f) * 0.25f;
                wing.render(T);

                mid = (linkList[0].Center - new Vector2(-4, wingoff + 8) + linkList[1].Center) / 2;
                wing.x = mid.X;
                wing.y = mid.Y;
                wing.scaleX = 0.25f + (float)Math.Abs(Math.Cos(xdif * 0.1f)) * 0.75f;
                wing.angle = (float)Math.Cos(ydif * 0.05f) * 0.25f;
                wing.render(T);
            }

            /// <summary>
            /// Draws the white front wings with sin and cos swapped relative to the back pair, so
            /// the two layers flap out of step. It then draws the charge circle at ShotPoint.
            /// </summary>
            public void RenderFront(SpriteBatch T)
            {
                var mid = (linkList[1].Center - new Vector2(16, wingoff) + linkList[2].Center) / 2;
                wing.color = Color.White;
                wing.x = mid.X;
                wing.y = mid.Y;
                wing.scaleX = 0.25f + (float)Math.Abs(Math.Cos(xdif * 0.1f)) * 0.75f;
                wing.angle = (float)Math.Sin(ydif * 0.05f) * 0.25f;
                wing.render(T);

                mid = (linkList[0].Center - new Vector2(-4, wingoff) + linkList[1].Center) / 2;
                wing.x = mid.X;
                wing.y = mid.Y;
                wing.scaleX = 0.25f + (float)Math.Abs(Math.Sin(xdif * 0.1f)) * 0.75f;
                wing.angle = (float)Math.Cos(ydif * 0.05f) * 0.25f;
                wing.render(T);

                chargecircle.x = E.x + ShotPoint.X;
                chargecircle.y = E.y + ShotPoint.Y;
                // The charge circle shows only on every third frame, and only when chargeset
                // accepts charge.
                chargecircle.scale = 0.5f + FP.rand(50u) * 0.01f;
                chargecircle.visible = Scene.t % 3 == 0;
                if (chargeset(ref charge))
                    chargecircle.render(T);
            }

            /// <summary>
            /// Per-segment script state. index 0 is the head, which chooses where RenderSegment
            /// puts its shot warning.
            /// </summary>
            internal sealed class SegmentScope
            {
                public WormBoss4Scope boss;
                public ScriptFoe _b;
                public Spritemap anim;
                public float shotcharge;
                public int index;

                /// <summary>
                /// Damage to any segment comes off the shared boss HP, which is kept between 0 and
                /// 10. For example, HP 3 hit for 5 gives -2, clamped to 0.
                /// </summary>
                public void Damaged(float dmg)
                {
                    boss.E.HP -= dmg * 1f;
                    boss.E.HP = FP.clamp(boss.E.HP, 0, 10);
                }

                public void UpdateSegment(Entity b)
                {
                    // INDEX.Z takes the sprite angle before this frame's update, so readers such
                    // as Update and FireShot see the value from the previous frame.
                    _b.INDEX.Z = anim.angle;
                    anim.x = b.x;
                    anim.y = b.y;
                    anim.shader = _b.shader;
                    // The sprite only turns while WeldAngle is within 22.5 degrees of 0. The angle
                    // is converted to radians with its sign flipped: 0.017453292 is pi/180, so 10
                    // degrees becomes about -0.1745.
                    if (b.WeldAngle < 22.5f || b.WeldAngle > 337.5f)
                        anim.angle = b.WeldAngle * -0.017453292f;
                    b.debugDraw = true;
                    if (anim.frame != 0)
                        anim.Scale = 1;
                    // INDEX.X 1 (set by ChargeShot) builds shotcharge up through convert. INDEX.X
                    // 0 (set by FireShot) makes it decay by World.Elapsed per update.
                    if (_b.INDEX.X == 0)
                        shotcharge = FP.approach(shotcharge, 0, World.Elapsed);
                    else
                        convert(ref shotcharge, chargemax);
                    _b.visible = boss.E.visible;
                    _b.IGNOREBULLETS = boss.ignorebul;
                }

                public void RenderSegment(SpriteBatch T)
                {
                    var b = _b;
                    // The head warns at the same point where FireShot spawns bfront. Every other
                    // segment warns at the rear point where bback spawns.
                    Scene.ShotWarn(index == 0
                            ? new Vector2(b.x + (float)Math.Cos(b.INDEX.Z) * 16, b.y + (float)Math.Sin(b.INDEX.Z) * 16 - 6)
                            : new Vector2(b.x - (float)Math.Cos(b.INDEX.Z) * 16, b.y - (float)Math.Sin(b.INDEX.Z) * 16),
                        shotcharge, 1, T);
                }
            }

            /// <summary>
            /// Callbacks for one queued action. flags holds the action's bits and chooses the
            /// bullet, the segment and the bullet's n.
            /// </summary>
            internal sealed class AttackScope
            {
                public WormBoss4Scope boss;
                public int flags;

                public void NextPhase()
                {
                    // Phase is read when the action queue next empties, so the new attack list
                    // starts after the current one.
                    boss.Phase++;
                }

                public void SpawnHazards()
                {
                    if (hasflag(flags, 16))
                    {
                        // Both hazards spawn at the second link.
                        SpawnMissile(boss.linkList[1].x, boss.linkList[1].y, FP.random * 360, "explode");
                    }
                    if (hasflag(flags, 32))
                    {
                        SpawnMagnet(boss.linkList[1].x, boss.linkList[1].y, "explode");
                    }
                }

                public void FireShot()
                {
                    // The checks run in order, so the first matching bit wins. If none match,
                    // "testbullet" is used.
                    string bulletname = hasflag(flags, 32768) ? "worm_shot"
                        : hasflag(flags, 8192) ? "worm_bombard"
                        : hasflag(flags, 16384) ? "worm_heartbite"
                        : hasflag(flags, 65536) ? "worm_bounceleft"
                        : hasflag(flags, 131072) ? "worm_bounceright"
                        : hasflag(flags, 262144) ? "worm_firework"
                        : hasflag(flags, 524288) ? "worm_sprayshot"
                        : hasflag(flags, 1048576) ? "piano_rayring"
                        : "testbullet";
                    // Bit 8388608 fires from the tail into bback. Otherwise the shot comes from
                    // the head into bfront. Update keeps the stored bullet pinned to that segment
                    // afterwards.
                    var segment = hasflag(flags, 8388608)
                        ? (ScriptFoe)boss.linkList.Last()
                        : (ScriptFoe)boss.linkList.First();
                    Bullet shot;
                    if (hasflag(flags, 8388608))
                    {
                        boss.bback = new Bullet(segment.x - (float)Math.Cos(segment.INDEX.Z) * 16,
                            segment.y - (float)Math.Sin(segment.INDEX.Z) * 16, (Graphic)null, bulletname);
                        FP.world.add(boss.bback);
                        shot = boss.bback;
                        boss.bback.PARENT = segment;
                        boss.bback.index = (int)boss.dir;
                    }
                    else
                    {
                        boss.bfront = new Bullet(segment.x + (float)Math.Cos(segment.INDEX.Z) * 16,
                            segment.y + (float)Math.Sin(segment.INDEX.Z) * 16 - 6, (Graphic)null, bulletname);
                        FP.world.add(boss.bfront);
                        shot = boss.bfront;
                        boss.bfront.PARENT = segment;
                        boss.bfront.index = (int)boss.dir;
                    }

                    if (hasflag(flags, 16384) && !hasflag(flags, 503316480))
                        shot.n = 0.95f;
                    // If none of these four bits is set, n keeps its earlier value.
                    shot.n = hasflag(flags, 268435456) ? 0.5f
                        : hasflag(flags, 134217728) ? 0.75f
                        : hasflag(flags, 33554432) ? 0.95f
                        : hasflag(flags, 67108864) ? 0.99f
                        : shot.n;
                    // Ends the charge so the segment's shotcharge starts decaying in
                    // UpdateSegment.
                    segment.INDEX.X = 0;
                }

                public void ChargeShot()
                {
                    var segment = hasflag(flags, 8388608)
                        ? (ScriptFoe)boss.linkList.Last()
                        : (ScriptFoe)boss.linkList.First();
                    // Starts the charge that UpdateSegment builds in shotcharge. FireShot has to
                    // pick the same segment, which it does by testing the same bit.
                    segment.INDEX.X = 1;
                }
            }

            internal sealed class EntranceScope
            {
                public AttackScope attack;
                public WormBoss4Scope boss;
                public float starty;
                public float finaly;
                public float startx;
                public float finalx;

                /// <summary>
                /// Places the boss 300 px left of the camera and sets the target to camera-relative
                /// x plus an absolute y. The target y is HEIGHT/2 - 42 (-1.75 * 24).
                /// </summary>
                public void Begin()
                {
                    boss.bt = 0;
                    startx = -300;
                    starty = boss.desiredY;
                    float spacingx = 64;
                    float spacingy = 24;
                    boss.E.x = boss.cam.x + startx;
                    // With bit 1024 the target x is 64 px right of the player, measured from the
                    // camera. Otherwise it is WIDTH/2 + 128.
                    if (hasflag(attack.flags, 1024))
                        finalx = boss.p.x - boss.cam.x + 64;
                    else
                        finalx = 2 * spacingx + Game1.WIDTH / 2;
                    finaly = -1.75f * spacingy + Game1.HEIGHT / 2;
                    AddWarn(null);
                }

                public void Step()
                {
                    // bt starts at 0 and grows by World.Elapsed / 3 each step. Both axes use the
                    // same quadOut curve of bt.
                    boss.desiredX = FP.lerp(startx, finalx, Easing.quadOut(boss.bt));
                    boss.desiredY = FP.lerp(starty, finaly, Easing.quadOut(boss.bt));
                    boss.bt += World.Elapsed / 3;
                }
            }

            internal sealed class MoveScope
            {
                public AttackScope attack;
                public WormBoss4Scope boss;
                public float starty;
                public float finaly;
                public float startx;
                public float finalx;

                /// <summary>
                /// Moves from the current desired position. For x, the bits are checked in priority
                /// order 1024, 128, 512, 256; if none is set, x stays put. For y, the order is 16,
                /// 64, 32.
                /// </summary>
                public void Begin()
                {
                    boss.bt = 0;
                    startx = boss.desiredX;
                    starty = boss.desiredY;
                    float spacingx = 64;
                    float spacingy = 24;
                    if (hasflag(attack.flags, 1024))
                        finalx = boss.p.x - boss.cam.x + 64;
                    else
                        finalx = hasflag(attack.flags, 128) ? -1 * spacingx + Game1.WIDTH / 2 + 32
                            : hasflag(attack.flags, 512) ? 2 * spacingx + Game1.WIDTH / 2
                            : hasflag(attack.flags, 256) ? Game1.WIDTH / 2 + 64
                            : startx;
                    finaly = hasflag(attack.flags, 16) ? -1.75f * spacingy + Game1.HEIGHT / 2
                        : hasflag(attack.flags, 64) ? 1 * spacingy + Game1.HEIGHT / 2
                        : hasflag(attack.flags, 32) ? Game1.HEIGHT / 2
                        : starty;
                    // Every target x, even the player-based one from bit 1024, is clamped to
                    // WIDTH/2 - 32 through WIDTH/2 + 128.
                    finalx = FP.clamp(finalx, -1 * spacingx + Game1.WIDTH / 2 + 32, 2 * spacingx + Game1.WIDTH / 2);
                }

                public void Step()
                {
                    // x uses backInOut and y uses backOut on the same bt. bt grows by a quarter of
                    // Elapsed with bit 8192, otherwise by half.
                    boss.desiredX = FP.lerp(startx, finalx, Easing.backInOut(boss.bt));
                    boss.desiredY = FP.lerp(starty, finaly, Easing.backOut(boss.bt));
                    boss.bt += World.Elapsed / (hasflag(attack.flags, 8192) ? 4 : 2);
                }
            }
        }

        private sealed partial class TowerState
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
            public float bt;
            public Bullet a;
            public Vector2 ShotPoint;
            public Image chargecircle;
            public int charge;
            public int layer;
            public float percent;
            public float inversepercent;
            public float desiredY;
            public int[] lasernums;
            public int laserindex;
            public float t;
            public float bullett;
            public float deltat;
            public float angle;
            public float tsign;
            public List<ScriptFoe> weakness;
            public CameraLock cam;
            public Vector2 campos;
            /// <summary>
            /// Has the same signature as Populate.
            /// </summary>
            public Func<int, SceneEvent[]> populate;
            public int QueuedState;
            public SceneEventHandler se;
            public List<int> actions;
            public float jumpdelayghost;
            public Action<int, int, Entity> CreateDeadWeakpoint;

            /// <summary>
            /// Builds the events for one action value. The full value stays in scope.flags for the
            /// callbacks, while the switch key is reduced: bit 2048 wins over 4096, and otherwise
            /// the raw value must match a case. Any unmatched value returns null.
            /// </summary>
            public SceneEvent[] Populate(int toreturn)
            {
                SceneEvent[] returnevents = null;
                var scope = new FlagActions();
                scope.owner = this;
                scope.flags = toreturn;

                // For example, 2048 | 128 switches on 2048, but scope.flags keeps the 128 bit that
                // MoveToFlagX and the move scopes read.
                toreturn = hasflag(toreturn, 2048)
                    ? 2048
                    : hasflag(toreturn, 4096)
                        ? 4096
                        : toreturn;
                switch (toreturn)
                {
                    case 4096:
                        returnevents = FP.array(Events.EasyEvent(60, scope.FireAgain, null, scope.DoCharge));
                        break;
                    case 2048:
                        // When a 2048 action has any of the 128, 256 or 512 bits set the body
                        // slides to that spot over 180 frames when 8388608 is also set, or jumps
                        // there in one frame. Without those bits it makes a 180-frame vertical
                        // move and then goes back to "moving".
                        if (hasflag(scope.flags, 896))
                        {
                            if (hasflag(scope.flags, 8388608))
                            {
                                var spawn = new HorizontalMove();
                                spawn.flagActions = scope;
                                spawn.owner = this;
                                spawn.startx = 0;
                                spawn.endx = 0;
                                returnevents = FP.array(Events.EasyEvent(180, spawn.Begin, spawn.Step, null));
                            }
                            else
                                returnevents = FP.array(Events.EasyEvent(1, scope.MoveToFlagX, null, null));
                        }
                        else
                        {
                            var laser = new VerticalMove();
                            laser.flagActions = scope;
                            laser.owner = this;
                            laser.starty = 0;
                            returnevents = FP.array(Events.EasyEvent(180, laser.Begin, laser.Step, scope.ResetState));
                        }

                        break;
                    case 1:
                        // Plain waits: 1 gives 60 frames, 2 gives 30, 3 gives 180 and 4 gives 5.
                        returnevents = FP.array(Events.Wait(60));
                        break;
                    case 4:
                        returnevents = FP.array(Events.Wait(5));
                        break;
                    case 2:
                        returnevents = FP.array(Events.Wait(30));
                        break;
                    case 3:
                        returnevents = FP.array(Events.Wait(60*3));
                        break;
                }
                return returnevents;
            }

            /// <summary>
            /// Uses _W as a ScriptFoe right after the cast, so callers must pass one. It sets both
            /// HP and MAXHP to hp and routes damage, update and render through a new Weakpoint
            /// scope tied to this state.
            /// </summary>
            public void CreateWeakpoint(int hp, int index, Entity _W)
            {
                var scope = new Weakpoint();
                scope.owner = this;
                scope.W = _W as ScriptFoe;
                scope.W.HP = scope.W.MAXHP = hp;
                scope.W.type = CollideType.hazard;
                scope.W.damagedscript = scope.OnDamage;
                scope.W.INDEX.Y = 1;
                scope.W.UpdateScript = scope.OnUpdate;
                scope.W.RenderScript = scope.OnRender;
            }

            /// <summary>
            /// Same wiring as CreateWeakpoint, except that the scripts come from an
            /// ArmoredWeakpoint scope.
            /// </summary>
            public void CreateDeadWeakpointScript(int hp, int index, Entity _W)
            {
                var scope = new ArmoredWeakpoint();
                scope.owner = this;
                scope.W = _W as ScriptFoe;
                scope.W.HP = scope.W.MAXHP = hp;
                scope.W.type = CollideType.hazard;
                scope.W.damagedscript = scope.OnDamage;
                scope.W.INDEX.Y = 1;
                scope.W.UpdateScript = scope.OnUpdate;
                scope.W.RenderScript = scope.OnRender;
            }
        }

        #endregion
    }
}
