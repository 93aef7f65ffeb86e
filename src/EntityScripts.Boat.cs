/*
 * Behaviour scripts for a multi-phase boat boss and several smaller foes and pickups. BoatBoss
 * holds the state they share: BossUpdate runs each frame and handles minion spawns, its drift
 * relative to the camera lock, and an action queue that feeds event lists into a
 * SceneEventHandler. The nested event classes (fire, aim, camera shift, move) change that shared
 * state, such as bt, desiredX/desiredY, charge and bullets, and the INDEX vector of each cannon.
 * CannonScript reads these values each frame. The remaining classes script falling, dropping and
 * wobbling foes, a chain of linked sprites, bullet sparkles and a life pickup that pulls toward
 * the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using NowherePatrol.Engine;
using X = NowherePatrol.Engine.masks.Polygon;
using P = NowherePatrol.Engine.FP;
using I = NowherePatrol.Engine.graphics.Image;
using Spritemap = NowherePatrol.Engine.graphics.Spritemap;
using World = NowherePatrol.Engine.World;
using Draw = Microsoft.Xna.Framework.Graphics.SpriteBatch;
using Mouse = Microsoft.Xna.Framework.Input.Mouse;

using NowherePatrol.Entities;

namespace NowherePatrol
{
    public partial class EntityScripts : NowherePatrol.Engine.Script
    {
        private sealed partial class BoatBoss
        {
            /// <summary>
            /// The boss entity itself; HP, position and collision are all read and written through
            /// it.
            /// </summary>
            public ScriptFoe E;
            public int Phase;
            /// <summary>
            /// jumpdelay counts frames while the state is "moving" and opens the movement and queue
            /// block once it reaches 60 * amnt.
            /// </summary>
            public float dir, jump, jumpdelay, amnt, movespeed;
            public Player p;
            public string state;
            public bool activated, started;
            /// <summary>
            /// One shared progress counter for event steps; each Begin method resets it to 0, so
            /// two events stepping at the same time would advance the same value.
            /// </summary>
            public float bt;
            public Bullet a;
            public Vector2 ShotPoint;
            public I chargecircle;
            public int charge;
            public int layer;
            public float shotcharge;
            /// <summary>
            /// percent grows from 0 to 1 as HP drains, and inversepercent falls from 1 to 0; deltat
            /// bounces between 0 and 1 in the direction given by tsign.
            /// </summary>
            public float percent, inversepercent, desiredX, desiredY, t, bullett, deltat, angle, tsign;
            public CameraLock cam;
            public Vector2 campos;
            /// <summary>
            /// 0 means no action is in flight; otherwise it holds the action code whose events are
            /// still running in se.
            /// </summary>
            public int QueuedState;
            public SceneEventHandler se;
            public Func<int, SceneEvent[]> populate;
            /// <summary>
            /// Action codes taken from the front and turned into event lists by populate.
            /// </summary>
            public List<int> actions;
            public float xdif, ydif, prevx, prevy, xt, yt;
            /// <summary>
            /// spawnt counts frames between spawns (-1 turns the counter off); spawnoffset flips
            /// sign each spawn, and 0 triggers the opening burst.
            /// </summary>
            public int spawnt, spawnoffset;
            public Action<float, float> spawnfunc;
            /// <summary>
            /// Offsets from the boss position, indexed by CannonScript.index.
            /// </summary>
            public Vector2[] offsets;
            /// <summary>
            /// cannons and bullets are parallel arrays; the event loops read slots 0 to 4, so both
            /// need at least five entries.
            /// </summary>
            public ScriptFoe[] cannons;
            public Bullet[] bullets;
            public I body, img;
            public Spritemap canonimg;

            public void BossUpdate(Entity _e)
            {
                // Bullets hurt the boss directly only in phase 3; in other phases damage reaches
                // it through CannonDamage.
                E.IGNOREBULLETS = !(Phase == 3);
                xdif = (E.x - prevx);
                // xt and yt add a base rate plus half of this frame's movement; moving 4 px right
                // adds 0.033 + 2 to xt.
                xt += 0.033f + xdif * 0.5f;
                ydif = (E.y - prevy);
                yt += 0.1f + ydif * 0.5f;
                prevx = E.x;
                prevy = E.y;
                // Sign of the player's horizontal offset; Fire later uses it as the direction
                // index of the boss's own bullet.
                dir = FP.sign(Scene.player.cX - E.cX);
                SetBossHP(E.HP, Phase, 3);
                // The camera lock is looked up lazily; campos is copied only on frames after the
                // lookup has already succeeded.
                if (cam == null)
                {
                    cam = FP.GetEntity("CAM") as CameraLock;
                }
                else
                    campos = cam.Position;
                // inversepercent here still holds last frame's value, because it is recomputed a
                // few lines below.
                angle -= cam.speed.X * 2f + 3 * inversepercent;
                E.img.color.A = 225;
                E.collidable = activated;
                // With HP 75 of 100 the ratio is 0.75, so percent is 0.25 and inversepercent is
                // 0.75.
                percent = FP.lerp(1, 0, (float)E.HP / E.MAXHP);
                inversepercent = FP.lerp(0, 1, (float)E.HP / E.MAXHP);
                t+=0.5f;
                bullett++;
                p.SecondCenter = true;
                // Static state shared with other code: bullets drift with the camera's x speed,
                // and the player camera eases toward the boss centre.
                Bullet.ambientspeed = cam.speed.X;
                Player.SecondCameraPos = E.Center;
                Player.CamLerp = 0.35f;
                if (E.HP > 0 && activated)
                {
                    if (spawnt != -1)
                        spawnt++ ;
                    // Every 160 active frames one minion spawns at the camera's right edge,
                    // alternating above and below a base line; phase 3 uses bottom - 70 ± 30,
                    // other phases bottom - 32 ± 8.
                    if (spawnt != -1 && spawnt % (160) == 0 && cam != null)
                    {

                        // The assignment inside the call flips spawnoffset before its use, so a
                        // value of 1 yields bottom - 40 outside phase 3.
                        if (spawnoffset != 0)
                            spawnfunc(cam.right, cam.bottom -(Phase == 3 ? 70 : 32) + ((Phase == 3 ? 30 : 8) * (spawnoffset = spawnoffset * -1))); 
                    }

                    // Opening burst on the first active frame: eight minions 80 px apart leftward
                    // from the right edge, at alternating heights. Eight flips leave spawnoffset
                    // at -1, and the line after the loop makes it 1.
                    if(spawnoffset == 0)
                    {
                        spawnoffset = -1;
                        spawnt = 0;
                        for(int i = 0; i < 8; i++)
                        spawnfunc(cam.right - (80 * i), cam.bottom - 32 + (8 * (spawnoffset = spawnoffset * -1)));
                        spawnoffset *= -1;
                    }

                    // In the last quarter of HP the boss blinks every floor(10 + inversepercent *
                    // 20) frames, which is every 14 frames at 20% HP. It does not blink while
                    // dying.
                    if (E.HP < E.MAXHP / 4f && Scene.t % Math.Floor(10 + (inversepercent * 20)) == 0 && state != "dying")
                    {

                        E.blink = 2;
                    }
                    // Fixed muzzle point on the hull; a held main bullet is dragged along with it
                    // each frame.
                    ShotPoint = new Vector2(E.x + 56, E.y + 140);
                    if (a != null && !a.remove)
                    {
                        a.x = ShotPoint.X;
                        a.y = ShotPoint.Y;
                    }
                    // When the player's y + 8 is above the boss's y, jump is armed to 120; it
                    // counts down by 1 per frame further below.
                    if (FP.sign((Scene.player.y + 8) - E.y) == -1 && jump == 0)
                    {
                        jump = 120;
                    }        
                    E.ishazard = layer == -1;
                    E.stepmask = CollideType.none;
            
                    // jumpdelay only increases while the state is "moving", so this block runs
                    // once every 60 * amnt moving frames; if amnt is 0 it runs every frame.
                    if (jumpdelay >= 60*amnt)
                    {
                        jumpdelay = 0;
                        if (state == "")
                            state = "moving";
                        if (state == "moving")
                        {
                            // deltat overshoots the 0..1 range by one step before tsign flips and
                            // sends it back.
                            deltat += tsign * NowherePatrol.Engine.World.Elapsed;
                            if (deltat > 1.0f || deltat < 0.0f)
                                tsign *= -1.0f;
                            // The target is the camera-relative anchor plus desiredX and a slow
                            // cosine sway whose width grows with amnt; each pass eases 20% of the
                            // remaining distance.
                            E.x = P.lerp(E.x, -E.levelWidth / 2 + cam.x + Game1.WIDTH / 2 + desiredX + (float)Math.Cos(Scene.t * 0.01) * (5f+5f*amnt), 0.2f);
                            E.y = P.lerp(E.y, -E.levelHeight / 2 + cam.y + Game1.HEIGHT / 2 + desiredY + (float)Math.Sin(Scene.t * 0.01) * (8f + 3f * amnt), 0.2f);
                            movespeed = E.spd.X;
                        }

                        // The next action goes to se only when nothing is in flight. A trailing
                        // EasyEvent clears QueuedState, so the following action waits until the
                        // handler reaches the end of the current list.
                        if (actions.Count > 0 && QueuedState == 0)
                        {

                            if (actions.Count > 0)
                            {
                                QueuedState = actions.First();
                                se.AddList(populate(QueuedState));
                                actions.RemoveAt(0);
                                se.Add(Events.EasyEvent(1, null, null, () => {QueuedState = 0;} , false));
                            }

                        }
                        else
                        {

                            // When the queue drains it is refilled by phase. Phase 0 loads one
                            // entry and moves to phase 1, while phases 1 to 3 reload their own
                            // list; no other phase change is made here.
                            if (actions.Count == 0 && QueuedState == 0)
                            {
                                switch (Phase)
                                {
                                    case 0: actions.AddRange(P.array(0b10000100000000001000010000)); Phase = 1; break;
                                    case 1: actions.AddRange(P.array(1, 0b10000000000000010000010, 2, 0b10000000000000001000010, 0b01000000000010000000010, 0b10000000000000010001000, 2, 0b10000000000000001001000, 0b01000000000010000001000, 0b10000000000000000000100, 2, 0b10000000000000001000100, 0b01000000000010000000100)); break;
                                    case 2: actions.AddRange(P.array(1, 0b10000000000000010010000, 1, 0b10000000000000001010000, 0b01000000000010000010000, 0b10000000000000010100000, 1, 0b10000000000000001100000, 0b01000000000010000100000, 0b10000000000000010010000, 1, 1, 0b10000000000000001010000, 0b10000000000000010100000, 0b01000000001000000010000, 1, 0b10000000000000001100000, 0b10000000000000010010000, 0b01000000001000000100000, 1, 0b10000000000000001010000, 0b10000000000000010100000, 0b01000000001000000010000, 1, 0b10000000000000001100000, 0b01000000001000000100000, 1, 1)); break;
                                    case 3: actions.AddRange(P.array(1, 0b10000100000000100000000000, 0b00100000000100000000000, 0b01000000100000000000000, 3, 3, 1, 0b01000000010000000000000, 1, 0b00100000000100000000000, 0b00100000000100000000000, 1, 0b01000000100000000000000, 3, 3, 1, 1, 0b00100000000100000000000, 0b00100000000100000000000, 1, 0b01000000100000000000000, 3, 3, 1, 0b10000100000000000000100000, 0b01000001000000000000000, 3, 3, 0b01000000010000000000000, 1, 1, 0b01000001000000000000000, 3, 3, 0b01000000010000000000000, 1, 1)); break;
                                }
                            }
                        }
                    }
                    if (jump > 0)
                        jump = P.approach(jump, 0, 1);
                }
                // Runs once on activation. Setting jumpdelay to 1200 lets the first gate pass at
                // once when 60 * amnt is 1200 or less, and the event handler is made persistent
                // and started.
                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 1200;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }
                if (state == "moving")
                {
                    jumpdelay++;
                }
                // While inactive the boss is drawn half transparent, cannot be hit, stands still
                // and sits on layer -2.
                if (!activated){
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }
                // With charge at 0 the warning decays by elapsed time; Charge sets charge to 10
                // and Fire resets it to 0.
                if (charge == 0)
                    shotcharge = NowherePatrol.Engine.FP.approach(shotcharge, 0, NowherePatrol.Engine.World.Elapsed);
                else
                    convert(ref shotcharge, chargemax);
            }

            /// <summary>
            /// Draws the hull image in place of the entity's own graphic, using the boss shader,
            /// then the shot warning at ShotPoint scaled by shotcharge.
            /// </summary>
            public void BossRender(SpriteBatch T)
            {
                body.x = E.x;
                body.y = E.y;
                body.shader = E.shader;
                body.render(T);
                Scene.ShotWarn(ShotPoint, shotcharge, 2, T);
            }

            /// <summary>
            /// Each cannon uses its ScriptFoe INDEX vector as storage: X turns aiming on, Y
            /// publishes the angle, Z turns charging on and W marks the cannon broken.
            /// </summary>
            internal sealed class CannonScript
            {
                public BoatBoss boss;
                public X mask;
                public ScriptFoe ca;
                public float cangle;
                public float _shotcharge;
                public int index;

                /// <summary>
                /// Cannon hits are taken straight off the boss's HP.
                /// </summary>
                public void CannonDamage(float dmg)
                {
                    boss.E.HP -= dmg;
                }

                public void CannonUpdate(Entity __E)
                {
                    // Cannons with index 3 or higher are shielded outside phase 2 while HP is
                    // above 1, and their aiming and charging are switched off.
                    if (index >= 3 && boss.Phase != 2 && ca.HP > 1)
                    {
                        ca.IGNOREBULLETS = true;
                        ca.INDEX.X = 0;
                        ca.INDEX.Z = 0;
                    }
                    else if (index >= 3 && boss.Phase == 2 && ca.HP > 1)
                    {
                        ca.IGNOREBULLETS = false;
                    }
                    // At HP 1 or less a cannon becomes immune and is marked broken; Fire then
                    // gives it the broken shot and CannonRender shows frame 1.
                    if (ca.HP <= 1 && !ca.IGNOREBULLETS)
                    {
                        ca.IGNOREBULLETS = true;
                        ca.INDEX.W = 1;
                    }
                    // Cannons ride on the boss at a fixed offset and are repositioned every frame.
                    ca.Position = boss.E.Position + boss.offsets[index];
                    if (ca.INDEX.X == 1)
                        cangle = NowherePatrol.Engine.FP.LerpAngle(cangle, NowherePatrol.Engine.FP.angle(ca.Center, boss.p.Center), 0.05f);
                    mask.angle = cangle;
                    if (ca.INDEX.Z == 0)
                        _shotcharge = NowherePatrol.Engine.FP.approach(_shotcharge, 0, NowherePatrol.Engine.World.Elapsed);
                    else
                        convert(ref _shotcharge, chargemax);
                    ca.INDEX.Y = cangle;
                    // A bullet stored in this cannon's slot is held at the cannon centre for as
                    // long as the slot keeps it.
                    if (boss.bullets[index] != null)
                    {
                        Bullet b = boss.bullets[index];
                        b.x = ca.cX;
                        b.y = ca.cY;
                    }
                }

                public void CannonRender(SpriteBatch T)
                {
                    boss.canonimg.x = ca.x;
                    boss.canonimg.y = ca.y;
                    // The factor is -π/180; it turns degrees into radians with the sign flipped.
                    boss.canonimg.angle = cangle * -0.017453292f;
                    if (ca.HP <= 1f)
                        boss.canonimg.frame = 1;
                    else
                        boss.canonimg.frame = 0;
                    boss.canonimg.render(T);
                    Scene.ShotWarn(ca.Center, _shotcharge, 1, T);
                    // The charge circle is hidden on every cannon render.
                    boss.chargecircle.visible = false;
                }
            }

            /// <summary>
            /// A reference holder for one action's flag word, shared by the events built for it.
            /// </summary>
            internal sealed class FlagSet
            {
                public int flags;
            }

            internal sealed class FireEvent
            {
                public FlagSet flagSet;
                public BoatBoss boss;
                public int[] prequeue;
                public bool cannonfire;

                /// <summary>
                /// Charge must run first: it sets cannonfire when any slot is active, and that
                /// choice decides between the cannon volley and the boss's main shot.
                /// </summary>
                public void Fire()
                {
                    if (cannonfire)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            // A prequeue value of -1 leaves that cannon out of the volley.
                            if (prequeue[i] == -1) continue;
                            ScriptFoe c = boss.cannons[i];
                            // Bullet type priority: a broken cannon first, then flags 1024, 2048
                            // and 4096 in that order, with testbullet as the fallback.
                            boss.bullets[i] = new Bullet(c.x, c.y, null, c.INDEX.W == 1 ? "boat_brokenshot" : hasflag(flagSet.flags, 1024) ? "boat_shot" : hasflag(flagSet.flags, 2048) ? "boat_circleshot" : hasflag(flagSet.flags, 4096) ? "boat_rayshot" : "testbullet");
                            var b = boss.bullets[i];
                            b.parent = c;
                            b.angle = c.INDEX.Y;
                            c.INDEX.Z = 0;
                            FP.world.add(b);
                        }
                    }
                    else
                    {
                        // The main shot's type is picked by flags 8192, 16384 or 32768 in that
                        // order; the bullet is stored in a so that BossUpdate can hold it at
                        // ShotPoint.
                        FP.world.add(boss.a = new Bullet(boss.ShotPoint.X, boss.ShotPoint.Y, null, hasflag(flagSet.flags, 8192) ? "boat_blast" : hasflag(flagSet.flags, 16384) ? "boat_bigbeam" : hasflag(flagSet.flags, 32768) ? "boat_sharpspray" : "testbullet"));
                        boss.a.PARENT = boss.E;
                        boss.a.index = (int)boss.dir;
                        // Flag 16 forces direction -1 and flag 64 forces 1; if both are set, 64
                        // wins because it is checked last.
                        if (hasflag(flagSet.flags, 16)) boss.a.index = -1;
                        if (hasflag(flagSet.flags, 64)) boss.a.index = 1;
                        // Clearing charge lets shotcharge decay in BossUpdate.
                        boss.charge = 0;

                    }
                }

                /// <summary>
                /// Each active slot gets charging turned on; when no slot is active the boss's own
                /// charge is raised to 10 instead.
                /// </summary>
                public void Charge()
                {
                    for (int i = 0; i < 5; i++)
                    {
                        if (prequeue[i] == -1) continue;
                        cannonfire = true;
                        ScriptFoe c = boss.cannons[i];
                        c.INDEX.Z = 1;
                    }
                    if (!cannonfire)
                        boss.charge = 10;
                }
            }

            internal sealed class AimEvent
            {
                public FlagSet flagSet;
                public BoatBoss boss;
                public int[] prequeue;

                /// <summary>
                /// For every active slot, flag 64 turns aiming off and its absence turns it on.
                /// </summary>
                public void Aim()
                {
                    for (int i = 0; i < 5; i++)
                    {
                        if (prequeue[i] == -1) continue;
                        ScriptFoe c = boss.cannons[i];
                        c.INDEX.X = ((hasflag(flagSet.flags, 64) ? 0 : 1));
                    }
                }
            }

            internal sealed class CameraShiftEvent
            {
                public FlagSet flagSet;
                public BoatBoss boss;
                public float start;

                /// <summary>
                /// Must run before Step so that start holds the camera height the shift eases away
                /// from.
                /// </summary>
                public void Begin()
                {
                    start = boss.cam.y;
                    boss.bt = 0;
                }

                public void Step()
                {
                    // The camera moves down 64 px as bt rises, and the boss follows the same
                    // camera-relative target that the moving state uses.
                    boss.cam.y = P.lerp(start, start + 64, boss.bt);
                    boss.bt += World.Elapsed * c(180);
                    boss.E.x = P.lerp(boss.E.x, -boss.E.levelWidth / 2 + boss.cam.x + Game1.WIDTH / 2 + boss.desiredX + (float)Math.Cos(Scene.t * 0.01) * (5f + 5f * boss.amnt), 0.2f);
                    boss.E.y = P.lerp(boss.E.y, -boss.E.levelHeight / 2 + boss.cam.y + Game1.HEIGHT / 2 + boss.desiredY + (float)Math.Sin(Scene.t * 0.01) * (8f + 3f * boss.amnt), 0.2f);
                }
            }

            internal sealed class MoveEvent
            {
                public FlagSet flagSet;
                public BoatBoss boss;
                public float starty;
                public float endy;
                public float startx;
                public float endx;

                /// <summary>
                /// The bob target is 32 px from the current desiredY, upward when flag 4096 is set
                /// and downward otherwise.
                /// </summary>
                public void BeginBob()
                {
                    boss.bt = 0;
                    starty = boss.desiredY;
                    endy = (hasflag(flagSet.flags, 4096)) ? (starty - 32) : (starty + 32);
                }

                public void StepBob()
                {
                    // The end point is clamped to ±HEIGHT / 3 around the anchor on every step.
                    boss.desiredY = P.lerp(starty, P.clamp(endy, -Game1.HEIGHT / 3, Game1.HEIGHT / 3), boss.bt);
                    // Without flag 33554432, bt rises 2 per unit of Elapsed, so it reaches 1 once
                    // Elapsed totals 0.5.
                    boss.bt += World.Elapsed * (hasflag(flagSet.flags, 33554432) ? c(180) : 2);
                }

                /// <summary>
                /// Edge distances widen in phase 3 to 1.2 × WIDTH across and 0.5 × HEIGHT down;
                /// other phases use WIDTH / 3 and 0.9 × HEIGHT.
                /// </summary>
                public void BeginMove()
                {
                    boss.bt = 0;
                    startx = boss.desiredX;
                    starty = boss.desiredY;
                    float edgex = (boss.Phase == 3 ? Game1.WIDTH * 1.2f : Game1.WIDTH / 3);
                    float edgey = (boss.Phase == 3 ? Game1.HEIGHT * 0.5f : Game1.HEIGHT * 0.9f);
                    // x priority: 1024 targets the player relative to the camera, then 128 for the
                    // negative edge, 512 for the positive edge and 256 for centre. With none of
                    // them, x stays where it is.
                    endx = ((hasflag(flagSet.flags, 1024)) ? (boss.p.x - boss.cam.x - edgex - boss.E.levelWidth) : (((flagSet.flags & 128) != 0) ? (-1) * edgex : (((flagSet.flags & 512) != 0) ? (1) * edgex : ((flagSet.flags & 256) != 0) ? 0 : (boss.desiredX))));
                    // y priority: 2048 targets the player, then 16 for the negative edge, 64 for
                    // the positive edge and 32 for centre. With none of them, y stays where it is.
                    endy = ((hasflag(flagSet.flags, 2048)) ? (boss.p.y - boss.cam.y - edgey) : (((flagSet.flags & 16) != 0) ? (-1) * edgey : (((flagSet.flags & 64) != 0) ? (1) * edgey : ((flagSet.flags & 32) != 0) ? 0 : (boss.desiredY))));
                    // Leaving the "moving" state stops jumpdelay and the moving branch in
                    // BossUpdate until EndMove restores it.
                    boss.state = "other";
                }

                public void StepMove()
                {
                    // The boss follows its target with a fixed sway of 5 and 8, not the
                    // amnt-scaled sway used elsewhere.
                    boss.E.x = P.lerp(boss.E.x, -boss.E.levelWidth / 2 + boss.cam.x + Game1.WIDTH / 2 + boss.desiredX + (float)Math.Cos(Scene.t * 0.01) * (5f), 0.2f);
                    boss.E.y = P.lerp(boss.E.y, -boss.E.levelHeight / 2 + boss.cam.y + Game1.HEIGHT / 2 + boss.desiredY + (float)Math.Sin(Scene.t * 0.01) * (8f), 0.2f);
                    // backInOut eases the move and can overshoot slightly past startx and endx
                    // around the ends.
                    boss.desiredX = P.lerp(startx, endx, Easing.backInOut(boss.bt));
                    boss.desiredY = P.lerp(starty, endy, Easing.backInOut(boss.bt));
                    boss.bt += World.Elapsed * (hasflag(flagSet.flags, 33554432) ? c(180) : 2);

                }

                public void EndMove()
                {
                    // With flag 67108864 the move snaps: a lerp factor of 1 puts the boss exactly
                    // on its end target, followed by smoke bursts.
                    if (hasflag(flagSet.flags, 67108864))
                    {
                        boss.desiredX = endx;
                        boss.desiredY = endy;
                        boss.E.x = P.lerp(boss.E.x, -boss.E.levelWidth / 2 + boss.cam.x + Game1.WIDTH / 2 + boss.desiredX + (float)Math.Cos(Scene.t * 0.01) * (5f), 1);
                        boss.E.y = P.lerp(boss.E.y, -boss.E.levelHeight / 2 + boss.cam.y + Game1.HEIGHT / 2 + boss.desiredY + (float)Math.Sin(Scene.t * 0.01) * (8f), 1);
                        ScriptFoe b = boss.E;
                        int offset = 90;
                        int i = 4;
                        // i runs 3, 2, 1, 0, giving bursts delayed by 0.06, 0.04, 0.02 and 0. Each
                        // delay is computed when the alarm is added.
                        while (i-->0)
                        {
                            Alarm.add(() => {
                                float rx = P.randrange(32, false);
                                float ry = P.randrange(16, false);
                                int i2 = 5;
                                // Five puffs at 90, 162, 234, 306 and 378 degrees; even counts (4,
                                // 2, 0) use slow smoke and odd counts use regular smoke.
                                while (i2-->0)
                                    if (i2 % 2 == 0)
                                        Scene.Emit.play(FX.Angular, P.array(b.x + b.levelWidth / 2 + (rx), b.y + b.levelHeight / 2 + (ry), 1.5f, offset + 72f * i2, 45f), FX.SmokeSlowAnim, true);
                                    else
                                        Scene.Emit.play(FX.Angular, P.array(b.x + b.levelWidth / 2 + (rx), b.y + b.levelHeight / 2 + (ry), 1.5f, offset + 72f * i2, 45f), FX.SmokeAnim, true);
                            }, i * 0.02f);
                        }
                    }
                    // Always returns to "moving", which resumes the jumpdelay gate.
                    boss.state = "moving";
                }
            }

            internal sealed class BlockGlow
            {
                public BoatBoss boss;
                public BreakableBlock bl;
                public float _t;

                public void Update(Entity __E)
                {
                    _t++;
                }

                public void Render(SpriteBatch T)
                {
                    boss.img.x = bl.x;
                    boss.img.y = bl.y;
                    // The scale pulses between 1.025 and 1.075, with one cycle about every 628
                    // frames.
                    boss.img.scale = 1.05f + (float)Math.Cos(_t* 0.01f) * 0.025F;
                    boss.img.render(T);
                }
            }
        }

        private sealed class BurstScript
        {
            public Bullet bu;

            public void Sparkle()
            {
                // One flash particle at the bullet's centre, jittered by P.randrange(4) on each
                // axis.
                Scene.Emit.play(FX.Shrink, P.array(bu.x + P.randrange(4, false) + bu.halfWidth, bu.y + P.randrange(4, false) + bu.halfHeight, 0f, 0f, 15f), FX.FlashAnim, true);
            }
        }

        private sealed class LinkChain
        {
            public Texture2D tex;
            public int amount;
            public Entity[] linkList;
            public int layer;
            public ScriptFoe E;
            public float t;
            public Entity _E;

            public void AddLink(int index)
            {
                // A 128×128 sheet cut into 64×64 cells. The last link uses frame 3, the first
                // frame 1 and the rest frame 0; with amount 1, index 0 counts as last and gets
                // frame 3.
                Spritemap anim = new Spritemap(tex, new Rectangle(0, 0, 128, 128), 64, 64);
                anim.centerOrigin();
                if (index == amount - 1)
                {
                    anim.frame = (3);
                }
                else if (index == 0)
                {
                    anim.frame = (1);

                }
                else
                    anim.frame = (0);
                ScriptFoe _b = new ScriptFoe(_E.x, _E.y, X.Square(64, 64, -32, -32));
                _b.graphic = anim;
                _b.label = "manual";
                // Each frame the sprite copies the link's position and its WeldAngle, converted
                // from degrees to radians with the sign flipped.
                _b.UpdateScript = ((Entity b) => {
                    anim.x = b.x;
                    anim.y = b.y;
                    anim.shader = _b.shader;
                    anim.angle = b.WeldAngle * -0.017453292f;
                    b.debugDraw = true;
                });
                // Post-increment gives every new link the next layer number up.
                _b.layer = layer++;
                FP.world.add(_b);
                linkList[index] = _b;
            }

            /// <summary>
            /// Pins the entity to the mouse position and hides its graphic.
            /// </summary>
            public void FollowMouse(Entity __E)
            {
                t++;
                E.x = Scene.MousePos.X;
                E.y = Scene.MousePos.Y;
                E.graphic = null;
            }
        }

        private sealed class FallingFoe
        {
            public int num;
            public float velo;
            public bool move;
            public float domove;
            public ScriptFoe E;
            public float gravity;

            /// <summary>
            /// A hit stops the foe dead if E.b is set, then raises velo to 2 and flags it to move.
            /// </summary>
            public void OnHurt(float dmg)
            {
                if (E.b != null)
                {
                    E.spd = Vector2.Zero;
                }
                velo = 2;
                move = true;
            }

            public void OnUpdate(Entity __E)
            {
                if (E.onGround)
                {
                    domove++;
                    // After 60 grounded frames with velo at 0, no horizontal speed and a parent,
                    // the counter resets and move is cleared.
                    if (domove >= 60 && velo == 0 && E.spd.X == 0 && E.parent != null)
                    {
                        domove = 0;
                        if (move)
                        {
                            move = false;
                        }
                    }
                }
                else
                {
                    domove = 0;
                    num = (1 + FP.rand(3));
                    // Falling speed approaches velo * 2 when velo is above 1, otherwise 2, at the
                    // gravity rate, while horizontal speed damps by 0.2 per frame.
                    E.spd.Y = FP.approach(E.spd.Y, velo > 1 ? velo * 2 : 2, gravity);
                    E.spd.X = FP.approach(E.spd.X, 0, 0.2f);
                }
            }

            public void OnHitWall()
            {
                // Walls bounce the foe back at 75% speed.
                E.spd.X = -E.spd.X * 0.75f;
            }
        }

        private sealed class DroppingFoe
        {
            public int num;
            public float velo;
            public bool move;
            public float domove;
            public ScriptFoe E;

            public void OnHurt(float dmg)
            {
                if (E.b != null)
                {
                    // A hit passes on 10% of E.b's velocity.
                    E.spd = E.b.spd * 0.1f;
                }
                velo = 2;
                move = true;
            }

            public void OnUpdate(Entity __E)
            {
                if (E.onGround)
                {
                    E.spd.X = FP.approach(E.spd.X, 0, 0.05f);
                    domove++;
                    // Once settled for 60 frames, the parent is unpaused and paused again after 60
                    // * num frames. num is picked on each airborne frame as 1 plus FP.rand(3).
                    if (domove >= 60 && velo == 0 && E.spd.X == 0 && E.parent != null)
                    {
                        domove = 0;
                        ScriptFoe p = E.parent as ScriptFoe;
                        if (move)
                        {
                            p.PAUSE = false;
                            Alarm.addFromFrames(() => { p.PAUSE = true; Console.WriteLine(num * 60); }, 60 * num);
                            move = false;
                        }
                    }
                }
                else
                {
                    domove = 0;
                    num = 1 + FP.rand(3);
                    // Falling speed approaches 10, or velo * 10 when velo is above 1, changing by
                    // 0.1 per frame.
                    E.spd.Y = FP.approach(E.spd.Y, velo > 1 ? velo * 10 : 10, 0.1f);
                    E.spd.X = FP.approach(E.spd.X, 0, 0.01f);
                }
            }

            public void OnHitWall()
            {
                E.spd.X = -E.spd.X * 0.75f;
            }

            public void OnHitFloor()
            {
       
                // Each floor hit bounces at 70% while velo lasts, and velo drops 0.3 per bounce;
                // from 2 that is about seven bounces.
                if (velo > 0)
                {
                    E.spd.Y = -E.spd.Y * 0.7f;
                    velo = FP.approach(velo, 0, 0.3f);
                }
            }
        }

        private sealed class WobbleFoe
        {
            public float t;
            public ScriptFoe E;

            /// <summary>
            /// Adds a sine step to x (amplitude 1) and a cosine step to y (amplitude 3) every
            /// frame. Over one period of about 63 frames these steps roughly cancel, so the foe
            /// loops in place rather than drifting.
            /// </summary>
            public void OnUpdate(Entity __E)
            {
                t++;
                E.x += (float)Math.Sin(t * 0.1f);
                E.y += (float)Math.Cos(t * 0.1f) * 3;
            }
        }

        private sealed partial class LifeDrop
        {
            public Player p;
            public int die;
            public Bullet bul;

            public void PickupUpdate(Bullet b)
            {
                // Within 32 px the pickup moves 10% of the remaining gap toward the player each
                // frame.
                if (FP.distance(b.x, b.y, p.x, p.y) < 32)
                {
                    b.Position = FP.lerp(b.Position, p.Position, 0.1f);
                }
                b.y += (float)Math.Cos(b.t * 0.05) * 0.01f;
                // Touching the player adds a life and shows a notice; otherwise the pickup is
                // removed once b.t passes die, with its emission turned off first.
                if (b.collide(CollideType.player, b.x, b.y) != null)
                {
                    Global.LIVES++;
                    Notify("[color=green]Life[/]+");
                    b.destroy();
                }
                else if (b.t > die)
                {
                    b.emit = false;
                    b.destroy();
                }
                // Speed is damped 30% toward zero every frame.
                b.spd = FP.lerp(b.spd, Vector2.Zero, 0.3f);
            }
        }
    }
}
