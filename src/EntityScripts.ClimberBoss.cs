/*
 * Drives two scripted bosses. A FlyerBoss bridge shift snaps every bridge to its final height, and
 * SwoopMove glides the FlyerBoss from where it stood to a flag-chosen offset around the centre
 * entity. ClimberBoss runs its fight from BossScript, called once per tick. Each time its movement
 * timer fills, it follows the centre entity, checks phase thresholds and takes the next action
 * code from a queue. PopulateScene_Jumper turns that code into scene events that move the boss,
 * fire bullets or change camera speed, and a final one-tick event clears QueuedState so the next
 * action waits. MakeAWarn ties weak-point foes to the boss's position and health.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
namespace NowherePatrol
{
    public partial class EntityScripts : Engine.Script
    {
        // FlyerBoss's scopes (EntityScripts.FlyerBoss.cs) under other names: this part of BridgeShift is
        // its Finish, SwoopMove is the reposition step and its call is the Pattern.
        private sealed partial class FlyerBoss
        {
            internal sealed partial class BridgeShift
            {
                /// <summary>
                /// Setting bridgedelta to 1 before the loop evaluates the bounce easing at its end
                /// point, so each bridge lands at its target height instead of partway along the
                /// bounce.
                /// </summary>
                public void Finish()
                {
                    bridgedelta = 1f;
                    for (int b = 0; b < boss.bridges.Length; b++)
                    {
                        Entity bridge = boss.bridges[b];
                        // Falloff shrinks linearly with the horizontal distance from the bridge's
                        // centre to BridgeForce.X, measured in screen widths. A bridge centred
                        // right on the force gets (0+1)/WIDTH, so almost 1; one WIDTH-1 away gets
                        // 0.
                        float falloff = FP.lerp(1, 0, (FP.distance(bridge.x + bridge.levelWidth / 2, 0, BridgeForce.X, 0) + 1) / Game1.WIDTH);
                        // The target height is the bridge's own startY plus the eased falloff
                        // times BridgeForce.Z. Bridges nearer the force therefore move by more of
                        // Z.
                        bridge.y = FP.lerp(startY[b], bridge.startY + Easer(falloff) * BridgeForce.Z, Easing.bounceInOut(bridgedelta));
                    }
                }
            }
            /// <summary>
            /// Eases the FlyerBoss from its position at Start toward centerEnt plus
            /// desiredX/desiredY. Start must run before Update, because it records the origin and
            /// resets boss.bt.
            /// </summary>
            internal sealed class SwoopMove
            {
                public Pattern call;
                public FlyerBoss boss;
                public float starty;
                public float startx;
                public void Start()
                {
                    boss.bt = 0;
                    startx = boss.E.x;
                    starty = boss.E.y;
                    var w = 100;
                    var h = 64;
                    // Flag 8 aims at the player: the offset becomes the player's position relative
                    // to centerEnt, lifted 32 above them.
                    if(hasflag(call.flags,8))
                    {
                        boss.desiredX = boss.p.x - boss.centerEnt.x;
                        boss.desiredY = boss.p.y - boss.centerEnt.y;
                        boss.desiredY -= 32;
                    }
                    // Within each chain the first matching flag wins: 128 sends X to -100, 512 to
                    // +100 and 256 to 0. With none of these set, the earlier value is kept.
                    if(hasflag(call.flags,128|512|256)) boss.desiredX = hasflag(call.flags,128)?-1*w:hasflag(call.flags,512)?1*w:hasflag(call.flags,256)?0:boss.desiredX;
                    // Flag 16 lifts the target to -112 (1.75 × 64) and 64 drops it to +64. Flag 32
                    // centres it at 0, or at -64 while the boss is in Phase 1.
                    if(hasflag(call.flags,16|64|32)) boss.desiredY = hasflag(call.flags,16)?-1.75f*h:hasflag(call.flags,64)?1*h:hasflag(call.flags,32)?boss.Phase==1?-64:0:boss.desiredY;
                    boss.state = "other";
                    // The easing curve is chosen the same way, with 8192 tested before 16384 and
                    // 32768, and linear as the fallback.
                    Easer = hasflag(call.flags,8192)?Easing.backInOut:hasflag(call.flags,16384)?Easing.cubeIn:hasflag(call.flags,32768)?Easing.cubeOut:(Func<float,float>)Easing.linear;
                }
                public void Update()
                {
                    // The cosine terms add a small idle sway to the target: up to 8 vertically and
                    // 16 horizontally, driven by boss.t. The boss keeps bobbing even after the
                    // ease has finished.
                    boss.E.y = FP.lerp(starty, boss.centerEnt.y + boss.desiredY + (float)Math.Cos(boss.t * 0.025) * 8,Easer(boss.bt));
                    boss.E.x = FP.lerp(startx,boss.centerEnt.x + boss.desiredX + (float)Math.Cos(boss.t * 0.01f) * 16 - boss.E.levelWidth/2,Easer(boss.bt));
                    // bt advances by half of World.Elapsed per update, so this swoop reaches the
                    // end of its curve at half the rate of an ease advanced by World.Elapsed
                    // alone.
                    boss.bt+=World.Elapsed / 2;
                }
            }
        }
        private sealed partial class ClimberBoss
        {
            public ScriptFoe E;
            /// <summary>
            /// Phase 0 is the intro. Phases 1 to 4 each have their own action list in BossScript,
            /// chosen when the queue runs empty.
            /// </summary>
            public int Phase;
            public float dir;
            /// <summary>
            /// Countdown set to 120 when the player is above the boss. It drops by 1 each active
            /// tick until it reaches 0.
            /// </summary>
            public float jump;
            /// <summary>
            /// Counts ticks spent in the "moving" state. Once it reaches 60*amnt, BossScript runs
            /// its movement and action-dispatch block and resets the counter to 0.
            /// </summary>
            public float jumpdelay;
            public float amnt;
            public float movespeed;
            public Player p;
            /// <summary>
            /// "moving" lets the boss follow centerEnt and lets the timers run. "other" marks a
            /// scripted reposition and pauses them. The damage hook also tests for "dying".
            /// </summary>
            public string state;
            public bool activated;
            public bool started;
            /// <summary>
            /// Shared ease progress. Each scene event resets it at its start and advances it in its
            /// update.
            /// </summary>
            public float bt;
            public Bullet a;
            public Vector2 ShotPoint;
            public Image chargecircle;
            public int charge;
            public int layer;
            /// <summary>
            /// Fraction of health lost: 0 at full HP, 1 at none. inversepercent is the remaining
            /// fraction.
            /// </summary>
            public float percent;
            public float inversepercent;
            /// <summary>
            /// Offsets from centerEnt that the boss drifts toward while "moving". Scene events
            /// write them.
            /// </summary>
            public float desiredX;
            public float desiredY;
            /// <summary>
            /// Ticks since the script began. It drives the cosine sway.
            /// </summary>
            public float t;
            public float bullett;
            /// <summary>
            /// Ping-pongs between 0 and 1 at World.Elapsed per gated tick; tsign flips its
            /// direction at each end.
            /// </summary>
            public float deltat;
            public float tsign;
            public List<ScriptFoe> weakness;
            public Entity centerEnt;
            public ScriptFoe firstWeakness;
            public ScriptFoe secondWeakness;
            public CameraLock cam;
            public SceneEventHandler se;
            public Func<int, SceneEvent[]> populate;
            /// <summary>
            /// Nonzero while the events of a dequeued action are still running. Dispatch waits
            /// until it returns to 0.
            /// </summary>
            public int QueuedState;
            /// <summary>
            /// Queue of action codes. The low bits pick the move and higher bits pick its variant;
            /// PopulateScene_Jumper decodes each one.
            /// </summary>
            public List<int> actions;
            public float jumpdelayghost;

            /// <summary>
            /// Builds the scene events for one action code. For example, 1280 is 1024|256: it
            /// resolves to the 1024 reposition with flags 1280, so desiredX becomes 0 and desiredY
            /// is left alone.
            /// </summary>
            public SceneEvent[] PopulateScene_Jumper(int toreturn)
            {
                var flags = toreturn;
                // Reduces a combined code to its main action by precedence (2048, 1024, 4096,
                // 131072, 65536, 262144). The full code stays in flags so the variant bits can
                // still be read. Any code without a matching case returns null.
                toreturn = hasflag(flags, 2048) ? 2048 : hasflag(flags, 1024) ? 1024 : hasflag(flags, 4096) ? 4096 : hasflag(flags, 131072) ? 131072 : hasflag(flags, 65536) ? 65536 : hasflag(flags, 262144) ? 262144 : toreturn;
                switch (toreturn)
                {
                    // Intro, queued only in phase 0. Three shaking steps pull desiredY toward half
                    // the screen height, advancing bt by 4/3 of World.Elapsed.
                    case int.MinValue:
                    {
                        var starty = 0f;
                        var duration = 15;
                        var adjust = 1.3333334f;
                        // starty and the bt reset happen only in the first step, so all three
                        // steps ease from the same origin. The last step snaps desiredY, adds the
                        // warning and raises Phase to 1.
                        return FP.array(new SceneEvent[] { Events.Wait((60)),
                            Events.EasyEvent(duration, () => { Scene.DoShake = new Vector3(4, 4, 15); starty = desiredY; bt = 0; }, () => { bt += World.Elapsed * adjust; desiredY = FP.lerp(starty, Game1.HEIGHT / 2, bt); }, null),
                            Events.Wait((15)),
                            Events.EasyEvent(duration, () => { Scene.DoShake = new Vector3(4, 4, 15); }, () => { bt += World.Elapsed * adjust; desiredY = FP.lerp(starty, Game1.HEIGHT / 2, bt); }, null),
                            Events.Wait((15)),
                            Events.EasyEvent(duration, () => { Scene.DoShake = new Vector3(4, 4, 15); }, () => { bt += World.Elapsed * adjust; desiredY = FP.lerp(starty, Game1.HEIGHT / 2, bt); }, () => { AddWarn(se); Phase++; desiredY = Game1.HEIGHT / 2; })});
                    }
                    // Cases 1 to 3 are plain pauses of 60, 30 and 180.
                    case 1:
                        return FP.array(new SceneEvent[] { Events.Wait((60))});
                    case 2:
                        return FP.array(new SceneEvent[] { Events.Wait((30))});
                    case 3:
                        return FP.array(new SceneEvent[] { Events.Wait((180)) });
                    // Leans toward the player: gotox is the player's distance from the camera
                    // centre, captured at the start.
                    case 4:
                    {
                        var gotox = 0f;
                        return FP.array(new SceneEvent[] {
                            Events.EasyEvent(30, ()=>{
                                bt = 0;
                                gotox = p.x - (cam.x + cam.levelWidth / 2);
                            }, ()=>{
                                bt += World.Elapsed * 2;
                                // Each update lerps from the current desiredX rather than a fixed
                                // origin, so the approach compounds. The clamp keeps the offset
                                // within ±80.
                                desiredX = FP.clamp(FP.lerp(desiredX, gotox, Easing.quadOut(bt)), -80, 80);
                            }, null),
                        });
                    }
                    // A larger reposition than SwoopMove: a third of the screen width sideways and
                    // half its height vertically. The state is "other" during the move and
                    // "moving" once it ends.
                    case 1024:
                    {
                        var starty = 0f;
                        var startx = 0f;
                        return FP.array(new SceneEvent[] {
                        Events.EasyEvent(30, ()=>{
                            bt = 0; startx = E.x; starty = E.y;
                            float w = Game1.WIDTH/3;
                            var h = Game1.HEIGHT/2;
                            desiredX = hasflag(flags,128)?-1*w:hasflag(flags,512)?1*w:hasflag(flags,256)?0:desiredX;
                            desiredY = hasflag(flags,16)?-1*h:hasflag(flags,64)?1*h:hasflag(flags,32)?0:desiredY;
                            state = "other";
                            Easer = hasflag(flags,8192)?Easing.backInOut:hasflag(flags,16384)?Easing.cubeIn:hasflag(flags,32768)?Easing.cubeOut:(Func<float,float>)Easing.linear;
                        }, ()=>{
                            // The Y target includes cam.y and the X target does not, so vertically
                            // the boss keeps its place on a scrolling screen.
                            E.y = FP.lerp(starty, cam.y + (centerEnt.y - E.levelHeight / 2) + desiredY + (float)Math.Cos(t * 0.025) * 2,Easer(bt));
                            E.x = FP.lerp(startx,centerEnt.x + desiredX + (float)Math.Cos(t * 0.01f) * 2 - E.levelWidth/2,Easer(bt));
                            bt += World.Elapsed*2;
                        }, ()=>state = "moving"),
                    });
                    }
                    // Fire action. Setting charge to 60 starts the charge warning drawn in
                    // PostRenderScript. After 15 ticks (flag 1048576) or 60, a bullet spawns at
                    // the shot point.
                    case 4096:
                        return FP.array(new SceneEvent[] {
                            Events.EasyEvent(hasflag(flags,1048576)?15:60, ()=>charge = 60, null, ()=>{
                                // The bullet pattern name comes from the first matching flag among
                                // 32, 16, 128, 64, 512 and 256. With none of them set, it is
                                // "testbullet".
                                FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y,null,hasflag(flags,32)?"climber_basicspiral":hasflag(flags,16)?"climber_barrier":hasflag(flags,128)?"climber_spiralbomb":hasflag(flags,64)?"climber_heartring":hasflag(flags,512)?"climber_laserswipe":hasflag(flags,256)?"climber_shot":"testbullet"));
                                // The bullet is kept in a so BossScript can pin it to the shot
                                // point. Its index takes the current facing, and charge is
                                // cleared.
                                a.PARENT = E;a.index = (int)dir; charge = 0;}),
                        });
                    // Camera stop-and-reverse: it shakes, saves the current vertical speed and
                    // halts it, waits 45, then restarts at the saved magnitude.
                    case 131072:
                    {
                        float newdir = 0;
                        float oldspeed = 0;
                        return FP.array(new SceneEvent[] {
                            Events.EasyEvent(60, ()=>{
                                Scene.DoShake = new Vector3(4, 4, (float)chargemax);
                            }, null, ()=>
                            {
                                oldspeed = cam.speed.Y;
                                cam.newspdy = 0;
                            }),
                            Events.Wait(45),
                            Events.EasyEvent(1, ()=>{
                                bt = 0;
                                // Flag 16 gives direction -1 and 128 gives +1; otherwise 0 leaves
                                // the camera stopped. Example: saved speed -2 with flag 128
                                // restarts at +2.
                                newdir = hasflag(flags,16)?-1:hasflag(flags,128)?1:0;
                            }, null, ()=>{cam.newspdy = Math.Abs(oldspeed) * newdir;}),
                        });
                    }
                    // Eases the camera's vertical speed over 60 toward 1 (flag 16), 0.5 (flag 128)
                    // or 0.
                    case 65536:
                    {
                        float startspd = 0;
                        float newspd = 0;
                        return FP.array(new SceneEvent[] {
                            Events.EasyEvent(60,()=>{
                                bt = 0;
                                startspd = cam.speed.Y;
                                newspd = hasflag(flags,16)?1: hasflag(flags,128)? 0.5f:0;
                                // The new speed takes the sign of the current one, so direction is
                                // kept. Example: -3 with flag 128 eases toward -0.5. A stopped
                                // camera counts as positive.
                                newspd *= startspd != 0?FP.sign(startspd):1;
                            },()=>
                            {
                                bt+=World.Elapsed;
                                cam.newspdy = FP.lerp(startspd, newspd,bt);
                            }, null),
                        });
                    }
                    // Nudges desiredY by 16, upward with flag 16 and otherwise downward, clamped
                    // to ±64.
                    case 262144:
                    {
                        var starty = 0f;
                        var dif = 0f;
                        return FP.array(
                            new SceneEvent[] {
                            Events.EasyEvent(15, ()=>{
                                bt = 0;
                                starty = desiredY;
                                dif = FP.clamp(starty + (hasflag(flags,16)?-16:16),-64,64);
                                Easer = hasflag(flags,8192)?Easing.cubeInOut:hasflag(flags,16384)?Easing.cubeIn:hasflag(flags,32768)?Easing.cubeOut:(Func<float,float>)Easing.linear;
                            }, ()=>{
                                bt += World.Elapsed * 4;
                                desiredY = FP.lerp(starty, dif, Easer(bt));
                            }, null)
                            }
                        );
                    }
                    default: return null;
                }
            }
            /// <summary>
            /// Configures a weak-point foe. Its UpdateScript pins it beside the boss, offset by
            /// wdir, and flips its frame to match the boss's facing.
            /// </summary>
            public void MakeAWarn(float hp, int wdir, Entity _W)
            {
                var W = _W as ScriptFoe;
                W.HP = W.MAXHP = hp;
                W.ishazard = true;
                W.type = CollideType.hazard;
                W.DEBUGDRAWOVERRIDE = true;
                // While the boss is dying or not yet activated, the received amount f is added
                // back to HP.
                W.damagedscript = (f) =>
                {
                    if((state == "dying") || !activated)
                        W.HP += f;
                };
                W.UpdateScript = (_e) =>
                {
                    E.blink = this.E.blink;
                    // The offset from the shot point grows with percent. As the boss loses health,
                    // the weak point drifts farther from the boss's origin.
                    W.x = E.x + ((ShotPoint.X+wdir*12)*(percent+0.2f))-W.levelWidth/2;
                    W.y = E.y + ((ShotPoint.Y-12)*(percent+0.5f))-W.levelHeight/2;
                    W.spd = Vector2.Zero;
                    // A facing of ±1 picks frame 1 or 0 directly. With no facing, the frame turns
                    // toward the player's side of the camera centre.
                    if(dir == 1)
                        W.index = 1;
                    else if(dir == -1)
                        W.index = 0;
                    else if(FP.sign(Scene.player.x - (Game1.cam.UnCentered.X + Game1.WIDTH / 2)) == -1)
                        W.index = 0;
                    else
                        W.index = 1;
                    W.layer = E.layer;
                };
                // Once past half health, the weak point flickers to half alpha every sixth scene
                // tick.
                W.RenderScript = (T2) =>
                {
                    (W as ScriptFoe).img.color.A = (byte)((Scene.t%6==0 && percent > 0.5f)?128:255);
                }; 
            }
            /// <summary>
            /// Caches the centre entity that all movement targets are measured from.
            /// </summary>
            public void MakeABoss()
            {
                centerEnt = FP.GetEntity("center");
            }
            /// <summary>
            /// Ends the fight: replaces all pending events with the camera-stop action. Its code
            /// has no direction flag, so the camera stays halted.
            /// </summary>
            public void BossKillCommand()
            {
                PhaseChange(true);
                se.Clear();
                se.AddList(populate(131072));
                se.Start();
                E.canRemove = false;
                // The delay is the DieFunc result divided by 60, plus 1. The boss is marked
                // non-removable until then.
                Alarm.add(()=>Global.TestEnt.Proxy(1),DieFunc(E,FP.getRect(E.x,E.y,E.levelWidth,96),1,true)/60+1);
            }
            /// <summary>
            /// Per-tick boss logic. Movement and action dispatch run only on ticks where jumpdelay
            /// has reached 60*amnt.
            /// </summary>
            public void BossScript(Entity _e)
            {
                // Bullets inherit the camera's vertical speed.
                Bullet.ambientspeedy = cam.speed.Y;
                // The health bar eases by up to 0.1 per tick toward HP minus (4 - Phase). Example:
                // HP 2.5 in phase 3 gives a target of 1.5.
                Global.BOSSHP = FP.approach(Global.BOSSHP, (E.HP - (4-Phase)), 0.1f);
                // INDEX.X carries incoming damage. Clamping it caps the loss at 0.05 HP per tick
                // before it is applied and cleared.
                E.INDEX.X = FP.clamp(E.INDEX.X, 0, 0.05f);
                if(E.INDEX.X != 0)
                {
                    E.HP -= E.INDEX.X;
                    E.HP = FP.clamp(E.HP, 0, E.MAXHP);
                    E.INDEX.X = 0;
                } 
                
                // The two weak points are parked at fixed screen positions, 64 from the left and
                // 80 from the right, at the camera's top.
                firstWeakness.x = cam.x + 80 - 16;
                secondWeakness.x = cam.x - 80 + Game1.WIDTH;
                firstWeakness.y = cam.y;
                secondWeakness.y = cam.y;
                E.collidable = activated;
                if(Scene.t%5 == 0)
                    Scene.BackAfterimages.Add((E.img),0.07f,true);
                // Example: HP 3 of 4 gives percent 0.25 and inversepercent 0.75.
                percent = FP.lerp(1,0,(float)E.HP/(float)E.MAXHP);
                inversepercent = FP.lerp(0,1,(float)E.HP/(float)E.MAXHP);
                t++;
                bullett++;
                p.SecondCenter = true;
                if(E.HP > 0 && activated)
                {
                    Player.SecondCameraPos = E.Position + new Vector2(-(dir*32),0);
                    // Below a quarter health the boss blinks. The period is floor(10 +
                    // inversepercent*20), so HP 0.5 of 4 blinks every 12 ticks.
                    if(E.HP < E.MAXHP/4 && Scene.t % Math.Floor(10+(inversepercent*20)) == 0 && state != "dying")
                    {
                        E.blink = 2;
                    }
                    if(a != null && !a.remove)
                    {
                        a.x = E.x + ShotPoint.X;
                        a.y = E.y + ShotPoint.Y;
                    }
                    // Starts the 120-tick jump countdown when the player is above the boss and no
                    // countdown is already running.
                    if(FP.sign(Scene.player.y+8 - E.y) == -1 && jump == 0)
                    {
                        jump = 2 * 60;
                    }
                    E.ishazard = layer == -1;
                    E.stepmask = CollideType.none;
                    Player.CamLerp = 0.4f;
                    // jumpdelay grows only in the "moving" state, so scripted moves in "other"
                    // pause the timer.
                    if(jumpdelay >= 60*amnt)
                    {
                        jumpdelay = 0;
                        if(jumpdelayghost >= (60*amnt*2))
                            jumpdelayghost = 0;
                        if(state == "")
                            state = "moving";
                        if(state == "moving")
                        {
                            // deltat can step slightly past 0 or 1 before the sign flips back.
                            deltat += tsign*World.Elapsed;
                            if(deltat > 1 || deltat < 0)
                                tsign *= -1;
                            if(centerEnt == null)
                                centerEnt = FP.GetEntity("center");
                            // Moves halfway to the target on each gated tick, not every frame,
                            // which gives a stepped motion. dir then faces the player.
                            E.y = FP.lerp(E.y, cam.y + (centerEnt.y - E.levelHeight / 2) + desiredY + (float)Math.Cos(t * 0.025) * 2,0.5f);
                            E.x = FP.lerp(E.x,centerEnt.x + desiredX + (float)Math.Cos(t * 0.01f) * 2 - E.levelWidth/2,0.5f);
                            movespeed = E.spd.X;
                            dir = FP.sign(p.x - (E.x + E.levelWidth/2f));
                        }
                        // A new action is dequeued only when none is running. The phase checks run
                        // first so a threshold can replace the queue.
                        if(actions.Count > 0 && QueuedState == 0)
                        {
                            //Phase Changes
                            if(PhaseChange(E,3,2,Phase))
                            {
                                // Each threshold resets HP to its exact value and replaces the
                                // queue with a camera-speed reset and a recentre (1280) before the
                                // new phase starts.
                                E.HP = 3;
                                actions.Clear();
                                actions.Add(65536);
                                actions.Add(1280);
                                charge = 0;
                                PhaseChange(true);
                                Phase = 2;
                            }
                            if(PhaseChange(E,2,3,Phase))
                            {
                                E.HP = 2;
                                actions.Clear();
                                actions.Add(65536);
                                actions.Add(1280);
                                charge = 0;
                                PhaseChange(true);
                                Phase = 3;
                            }
                            if(PhaseChange(E,1,4,Phase))
                            {
                                E.HP = 1;
                                actions.Clear();
                                actions.Add(65536);
                                actions.Add(1280);
                                charge = 0;
                                PhaseChange(true);
                                Phase = 4;
                            }
                            // The trailing one-tick event runs after the action's events and
                            // clears QueuedState, unblocking the next dequeue.
                            if(actions.Count > 0)
                            {
                                QueuedState = actions.First();
                                se.AddList(populate(QueuedState));
                                actions.RemoveAt(0);
                                se.Add(Events.EasyEvent(1,null,null,()=>
                                {
                                    QueuedState = 0;
                                }));
                            }
                        }else
                            if(actions.Count == 0 && QueuedState == 0)
                            {
                                // Refills an empty queue with the current phase's list. It is
                                // dispatched on a later gated tick.
                                switch(Phase)
                                {
                                    case 0: actions.AddRange(FP.array(int.MinValue));break;
                                    case 1: actions.AddRange(FP.array(4,4096|1048576|256,1,4,4096|1048576|256,1,4,4096|1048576|256,1,1280,
                                        4096|32,3,3,
                                        4096|32,3,3,
                                        1,4096|128,3,1,3,
                                        65536));break;
                                    case 2: actions.AddRange(FP.array(131072|128,65536|128,1,4096|16,3,2,4,4096|256,1,4,4096|256,1,4,4096|256,1,1280,
                                        1,4096|16,3,2,4,4096|1048576|256,1,4,4096|1048576|256,1,4,4096|1048576|256,1,1280,
                                        131072|16,65536,3));break;
                                    case 3: actions.AddRange(FP.array(4096|64,3,4096|64,3,4096|128,3,3,
                                        131072|128,65536|128,4096|64,3,4096|64,3,4096|128,3,3,
                                        65536));break;
                                    // Phase 4 repeats the laser swipe with 1-tick pauses.
                                    case 4: actions.AddRange(FP.array(4096|512,1,4096|512,1,4096|512,1,4096|512,1));break;
                                }
                            }
                    }
                    // The jump countdown runs only while the boss is alive and active.
                    if(jump > 0)
                        jump = FP.approach(jump, 0,1);
                }
                // First active tick: sets both timers to 60*20, so the gated block fires on the
                // next tick when amnt is at most 20. It also starts the event handler as
                // persistent.
                if(activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 60*20;
                    jumpdelayghost = 60*20;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }
                if(state == "moving")
                {
                    jumpdelay++;
                    jumpdelayghost++;
                }
                // Before activation the boss is drawn as a translucent, non-colliding figure on
                // layer -2.
                if(!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }
            }
            /// <summary>
            /// Keeps the charge circle on the shot point with a random scale. It is shown only
            /// every third tick, which makes it flicker.
            /// </summary>
            public void PostRenderScript(SpriteBatch T)
            {
                chargecircle.x = E.x + ShotPoint.X;
                chargecircle.y = E.y + ShotPoint.Y;
                chargecircle.scale = 0.5f + (FP.rand(50u) * 0.01f);
                chargecircle.visible = Scene.t % 3 == 0;
                // chargeset works on charge by reference, and the shot warning is drawn on each
                // call where it returns true.
                if(chargeset(ref charge))
                    Scene.ShotWarn(E.Position+ShotPoint,T);
            }
        }
    }
}
