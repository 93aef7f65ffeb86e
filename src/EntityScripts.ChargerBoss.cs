/*
 * Runs a multi-phase boss through a per-frame Think method and a queue of scripted scene events.
 * Once the boss has spent 60 * amnt frames in the "moving" state with no action in progress, Think
 * takes the next integer action code from actions, refilling the list from the current Phase when
 * it is empty, and hands the events that the populate delegate builds for it to the scene event
 * handler se. Populate turns such codes into event arrays. Those events share bt,
 * desiredX/desiredY, state and Phase with Think: most switch state away from "moving" and back,
 * and the entrance ends by advancing Phase. Phase_Next and Phase_4 handle phase changes driven by
 * health and the death sequence.
 */
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
using System;
using System.Collections.Generic;
using System.Linq;


namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        #region Part 3_Scripts
        /// <summary>
        /// Holds all the boss's per-fight state; the lambdas built in Populate capture the
        /// instance, so they read and write these same fields while se plays them.
        /// </summary>
        class ChargerBoss
        {
            public ScriptFoe E;
            /// <summary>
            /// Selects which action list Think refills with: 0 is the entrance, and 1 to 3 are
            /// combat loops; other values add nothing.
            /// </summary>
            public int Phase;
            public float dir;
            /// <summary>
            /// Counts down by one each active frame; Think sets it to 120 when the player is above
            /// the boss and it has reached zero.
            /// </summary>
            public float jump;
            /// <summary>
            /// Frames spent in the "moving" state since the last scheduling pass; Think only
            /// dispatches a new action once it reaches 60 * amnt.
            /// </summary>
            public float jumpdelay;
            public float amnt;
            public float movespeed;
            public Player p;
            public string state;
            public bool activated;
            public bool started;
            /// <summary>
            /// Shared progress value for the current movement event; events reset it to 0 and add
            /// World.Elapsed each step to drive FP.lerp.
            /// </summary>
            public float bt;
            public Bullet bullet;
            public Vector2 ShotPoint;
            public Image body;
            /// <summary>
            /// 1 while a charged shot is building, 0 otherwise; at 0, Think lets shotcharge decay
            /// toward zero.
            /// </summary>
            public int charge;
            public int layer;
            public float shotcharge;
            public float percent;
            public float inversepercent;
            public float maxwidth;
            public float desiredX;
            public float desiredY;
            public float t;
            public float bullett;
            public float deltat;
            public float tsign;
            public CameraLock cam;
            public SceneEventHandler se;
            /// <summary>
            /// Think calls this with each dequeued action code to get the events to append to se.
            /// </summary>
            public Func<int, SceneEvent[]> populate;
            /// <summary>
            /// Nonzero while a dequeued action's events are still in the queue; a trailing
            /// one-frame event sets it back to 0, which blocks further dispatch until then.
            /// </summary>
            public int QueuedState;
            /// <summary>
            /// Pending action codes, consumed from the front; Phase_Next clears it so the next
            /// phase's list replaces the old one.
            /// </summary>
            public List<int> actions;
            public float jumpdelayghost;
            public float xdif;
            public float ydif;
            public float prevx;
            public float prevy;

            /// <summary>
            /// Builds the event sequence for one action code, or returns null for a code with no
            /// case.
            /// </summary>
            public SceneEvent[] Populate(int toreturn)
            {
                SceneEvent[] retret = null;
                int flags = toreturn;
                // Picks one case when several bits are set, with 0x800 first, then 0x400, then
                // 0x400000. For example, 0x400 | 0x8 | 0x2000 becomes 0x400. Codes such as
                // 0x100000, 1 or 2 pass through unchanged, and flags keeps the original bits for
                // the 0x400 case.
                toreturn = (toreturn & 0x800) != 0 ? 0x800 : (toreturn & 0x400) != 0 ? 0x400 : (toreturn & 0x400000) != 0 ? 0x400000 : toreturn;
                switch (toreturn)
                {
                    // Entrance: slides the boss to a point 112 above the camera centre while it
                    // cannot be hit, then advances Phase.
                    case 0x100000:
                        float startyU = 0;
                        float startxU = 0;
                        retret = new SceneEvent[]
                        {
                            Events.EasyEvent(120, () =>
                            {
                                startxU = E.x;
                                startyU = E.y;
                                bt = 0;
                                desiredX = 0;
                                desiredY = -112;
                                AddWarn(null);
                                E.IGNOREBULLETS = true;
                            }, () => 
                            {
                                // The wobble amplitude shrinks from 90 (and 360 on x) to 4 as bt
                                // grows, and the backOut easing makes the boss overshoot slightly
                                // before it settles.
                                E.y = FP.lerp(startyU, cam.cY + desiredY + ((float)Math.Cos(t * 0.05f) * FP.lerp(90, 4, bt)), Easing.backOut(bt));
                                E.x = FP.lerp(startxU, cam.cX + desiredX + ((float)Math.Sin(t * 0.05f) * FP.lerp(360, 4, bt)) - (E.levelWidth / 2), Easing.backOut(bt));
                                bt += World.Elapsed / 2;
                            }, () => { state = "moving"; }, false),
                            Events.EasyEvent(1, () => { Phase++; E.IGNOREBULLETS = false; }, null, null, false),
                        };
                        break;
                    // Dash: the boss charges off the side of the screen it is nearer to in four
                    // shaking bursts, then reappears past the opposite edge and pushes back in
                    // toward maxwidth on that side.
                    case 0x800000:
                        int dirDir = 0;
                        float starterx = 0;
                        float steptime = 1;
                        retret = new SceneEvent[]
                        {
                            Events.EasyEvent(15, () => 
                            {
                                starterx = E.x;
                                // The boss leaves toward its own half: a centre right of the
                                // camera centre gives +1, so the target is one camera width to the
                                // right.
                                dirDir = E.cX >= cam.cX ? 1 : -1;
                                state = "other";
                                bt = 0;
                                Scene.DoShake = new Vector3(2, 3, chargemax);
                            }, () =>
                            {
                                bt += World.Elapsed;
                                E.x = FP.lerp(starterx, cam.cX + cam.width * dirDir, bt);
                            }, null, false),
                            Events.Wait(15),
                            Events.EasyEvent(15, () => 
                            { Scene.DoShake = new Vector3(2, 3, chargemax); }, () => 
                            {
                                bt += World.Elapsed / steptime;
                                E.x = FP.lerp(starterx, cam.cX + cam.width * dirDir, bt);
                            }, null, false),
                            Events.Wait(15),
                            Events.EasyEvent(15, () => { Scene.DoShake = new Vector3(2, 3, chargemax); }, () => 
                            {
                                bt += World.Elapsed / steptime;
                                E.x = FP.lerp(starterx, cam.cX + cam.width * dirDir, bt);
                            }, null, false),
                            Events.Wait(15),
                            Events.EasyEvent(15, () => { Scene.DoShake = new Vector3(2, 3, chargemax); }, () =>
                            {
                                bt += World.Elapsed / steptime;
                                E.x = FP.lerp(starterx, cam.cX + cam.width * dirDir, bt);
                            }, null, false),
                            Events.Wait(30),
                            Events.EasyEvent(15, () =>
                            {
                                // The boss flips to the side it has not yet visited and snaps just
                                // off that edge. Starting the lerp from that point makes the
                                // return pass enter from off-screen.
                                dirDir *= -1;
                                E.x = cam.cX + cam.width * dirDir;
                                starterx = E.x;
                                Scene.DoShake = new Vector3(2, 3, chargemax);
                                // After the flip, dirDir == 1 makes the boss come to rest maxwidth
                                // right of the camera centre, and -1 makes it rest maxwidth left.
                                desiredX = dirDir == 1 ? maxwidth * 1 : maxwidth * -1;
                                bt = 0;
                            }, () =>
                            {
                                bt += World.Elapsed / steptime;
                                E.x = FP.lerp(starterx, cam.cX + desiredX - E.levelWidth / 2, bt);
                            }, null, false),
                            Events.Wait(15),
                            Events.EasyEvent(15, () =>
                            { Scene.DoShake = new Vector3(2, 3, chargemax); }, () =>
                            {
                                bt += World.Elapsed / steptime;
                                E.x = FP.lerp(starterx, cam.cX + desiredX - E.levelWidth / 2, bt);
                            }, null, false),
                            Events.Wait(15),
                            Events.EasyEvent(15, () =>
                            { Scene.DoShake = new Vector3(2, 3, chargemax); }, () =>
                            {
                                bt += World.Elapsed / steptime;
                                E.x = FP.lerp(starterx, cam.cX + desiredX - E.levelWidth / 2, bt);
                            }, null, false),
                            Events.Wait(15),
                            Events.EasyEvent(15, () =>
                            { Scene.DoShake = new Vector3(2, 4, chargemax); }, () =>
                            {
                                bt += World.Elapsed / steptime;
                                E.x = FP.lerp(starterx, cam.cX + desiredX - E.levelWidth / 2, bt);
                            }, () => { state = "moving"; }, false),
                        };
                        break;
                    // Four invulnerable shake bursts, each one chargemax + 1 frames long followed
                    // by a 15-frame pause, then Phase advances and bullets hit again.
                    case 0x200000:
                        var events = new List<SceneEvent>();
                        for (int i = 0; i < 4; i++)
                        {
                            events.AddRange(new SceneEvent[]
                            {
                                Events.EasyEvent((int)chargemax + 1,
                                () =>
                                {
                                    E.IGNOREBULLETS = true;
                                    Scene.DoShake = new Vector3(2, 3, 45);
                                },
                                () => { },
                                () => { state = "moving"; }, false),
                                Events.Wait(15),
                            });
                        }
                        events.Add(Events.EasyEvent(1, () => { Phase++; E.IGNOREBULLETS = false; }, null, null, false));
                        retret = events.ToArray();
                        break;
                    // Charged shot: for 45 frames charge is 1 and shotcharge is passed to convert
                    // with chargemax; then a bullet spawns at ShotPoint, facing the sign in dir.
                    case 0x400000:
                        retret = new SceneEvent[]
                        {
                            Events.EasyEvent(45, () =>
                            {
                                charge = 1;
                            }, () =>
                            {
                                convert(ref shotcharge, chargemax);
                            }, () =>
                            {
                                FP.world.add(bullet = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "testbullet"));
                                // Think keeps this bullet pinned to E plus ShotPoint for as long
                                // as its remove flag is false.
                                bullet.PARENT = E;
                                bullet.index = (int)dir;
                                charge = 0;
                            }, false),
                        };
                        break;
                    // Move to a target picked by the flag bits. For example, 0x400 | 0x200 puts
                    // desiredX at +maxwidth, and 0x400 | 0x8 aims at the player's offset from the
                    // camera centre.
                    case 0x400:
                        float startxT = 0; float startyT = 0;
                        retret = new SceneEvent[]
                        {
                            Events.EasyEvent(15, () => 
                            {
                                bt = 0;
                                startxT = E.x;
                                startyT = E.y;
                                var centery = 64f;
                                // Bit 0x8 runs first, so any horizontal or vertical bits set
                                // alongside it override the player-based target on their axis.
                                if (hasflag(flags, 0x8))
                                {
                                    desiredX = p.x - cam.cX;
                                    desiredY = p.y - cam.cY;
                                }
                                if (hasflag(flags, 0x380)) 
                                    desiredX = (flags & 0x80) != 0 ? -1 * maxwidth : (flags & 0x200) != 0 ? 1 * maxwidth : (flags & 0x100) != 0 ? 0 : desiredX;
                                if (hasflag(flags, 0x70)) 
                                    desiredY = (flags & 0x10) != 0 ? -1.75f * centery : (flags & 0x40) != 0 ? 1 * centery : (flags & 0x20) != 0 ? 0 : desiredY; 
                                state = "other";
                                // Bits 0x2000, 0x4000 and 0x8000 choose backInOut, cubeIn or
                                // cubeOut, in that order of precedence; otherwise linear is used.
                                Easer = (flags & 0x2000) != 0 ? new Func<float, float>(Easing.backInOut) : (flags & 0x4000) != 0 ? Easing.cubeIn : (flags & 0x8000) != 0 ? Easing.cubeOut : new Func<float, float>(Easing.linear);
                                // On top of its own movement, the action queues a shake and three
                                // shake-and-move bursts, each followed by 15 frames of waiting,
                                // that keep pushing the boss toward the same desiredX.
                                se.AddListBefore(new SceneEvent[]
                                {
                                    Events.EasyEvent(1, () => { Scene.DoShake = new Vector3(2, 3, chargemax); }, null, null, false),
                                });
                                for (int i = 0; i < 3; i++)
                                {
                                    se.AddListBefore(new SceneEvent[]
                                    {
                                        Events.EasyEvent(15, () => { Scene.DoShake = new Vector3(2, 3, chargemax); }, () => 
                                        {
                                            bt += World.Elapsed;
                                            E.x = FP.lerp(startxT, cam.cX + desiredX - E.levelWidth / 2, bt);
                                        }, null, false),
                                        Events.Wait(15),
                                    });
                                }
                            }, () =>
                            {
                                E.x = FP.lerp(startxT, cam.cX + desiredX - E.levelWidth / 2, bt);
                                bt += World.Elapsed;
                            }, () => { state = "moving"; }, false),
                        };
                        break;
                    // Codes 1, 2 and 3 are plain pauses of 60, 30 and 180 frames that sit between
                    // attacks in the phase lists.
                    case 1:
                        retret = new SceneEvent[] { Events.Wait(60) };
                        break;
                    case 2:
                        retret = new SceneEvent[] { Events.Wait(30) };
                        break;
                    case 3:
                        retret = new SceneEvent[] { Events.Wait(180) };
                        break;
                }
                return retret;
            }

            public void Phase_4()
            {
                se.Clear();
                E.canRemove = false;
                PhaseChange(false, null);
                // The death sequence's length in frames, over 60, is when the level ends.
                Alarm.add(() => Global.TestEnt.Proxy(1), DieFunc(E, FP.getRect(E.x, E.y, E.width, E.height), 1, true) / 60f);
            }

            /// <summary>
            /// Applies only while the boss is alive. Health is set to MAXHP - Phase before Phase
            /// increments; for example, MAXHP 4 at Phase 1 gives HP 3 and Phase 2.
            /// </summary>
            public void Phase_Next()
            {
                if (E.HP > 0)
                {
                    E.HP = E.MAXHP - Phase;
                    Phase++;
                    PhaseChange(true, null);
                    // Emptying the list makes the next scheduling pass in Think fill it from the
                    // new phase.
                    actions.Clear();
                }
            }

            /// <summary>
            /// Runs once per frame with the boss entity. It updates the health display and camera
            /// focus, schedules the next action when the boss is idle, and keeps visuals and the
            /// charge value in step.
            /// </summary>
            public void Think(Entity _e)
            {
                // Movement since the previous frame, measured against prevx/prevy, which are
                // stored at the end of this method.
                xdif = E.x - prevx;
                ydif = E.y - prevy;
                SetBossHP(E.HP, Phase, 3);
                E.collidable = activated;
                // percent is the share of health lost and inversepercent the share left; for
                // example, HP 20 of 100 gives 0.8 and 0.2.
                percent = FP.lerp(1, 0, (float)E.HP / (float)E.MAXHP);
                inversepercent = FP.lerp(0, 1, (float)E.HP / (float)E.MAXHP);
                t++;
                bullett++;
                // Begin BossLogicPoint
                if (E.HP > 0 && activated)
                {
                    p.SecondCenter = true;
                    Player.CamLerp = 0.6f;
                    Player.SecondCameraPos = E.Center;
                    // Below a quarter of max health (integer division), the boss blinks every
                    // floor(10 + inversepercent * 20) scene ticks. At 20% health that is every 14
                    // ticks, so lower health blinks more often.
                    if (E.HP < E.MAXHP / 4 && Scene.t % Math.Floor(10 + inversepercent * 20) == 0 && state != "dying")
                    {
                        E.blink = 2;
                    }
                    if (bullet != null && !bullet.remove)
                    {
                        bullet.x = E.x + ShotPoint.X;
                        bullet.y = E.y + ShotPoint.Y;
                    }
                    // A negative sign means the player's y + 8 is less than the boss's y.
                    if (FP.sign(Scene.player.y + 8 - (E.y)) == -1 && jump == 0) { jump = 120; }
                    E.ishazard = layer == -1;
                    E.stepmask = (CollideType.none);
                    // Gate for all scheduling below. With amnt 0.5, the boss must spend 30 frames
                    // in "moving" between actions.
                    if (jumpdelay >= 60 * amnt)
                    {
                        jumpdelay = 0;
                        if (jumpdelayghost >= 60 * amnt * 2) { jumpdelayghost = 0; }

                        if (state == "") state = "moving";
                        if (state == "moving")
                        {
                            // deltat bounces between about 0 and 1: tsign flips each time the
                            // value crosses either bound.
                            deltat += tsign * World.Elapsed;
                            if (deltat > 1 || deltat < 0) { tsign *= -1; }

                            // The camera lock is looked up by name on first use and then reused.
                            if (cam == null) { cam = FP.GetEntity("CAM") as CameraLock; }
                            // In "moving", the boss sinks 0.5 per step toward the bottom of the
                            // camera view and eases halfway to its horizontal target each pass.
                            E.y = FP.approach(E.y, (cam.y + cam.height) - E.height, 0.5f);
                            E.x = FP.lerp(E.x, cam.cX + desiredX - E.levelWidth / 2, 0.5f);
                            movespeed = E.spd.X;

                            // dir is the side the player is on relative to the boss's centre, and
                            // it becomes the index of the next shot.
                            dir = FP.sign(p.x - (E.x + (E.levelWidth / 2f)));
                        }
                        // Only one action runs at a time. It is taken from the front, its events
                        // are appended, and a final one-frame event clears QueuedState to allow
                        // the next one.
                        if (actions.Count > 0 && QueuedState == 0)
                        {
                            if (actions.Count > 0)
                            {
                                QueuedState = actions.First();
                                se.AddList(populate(QueuedState));
                                actions.RemoveAt(0);
                                se.Add(Events.EasyEvent(1, null, null, () => { QueuedState = 0; }, false));
                            }
                        }
                        else if (actions.Count == 0 && QueuedState == 0)
                        {
                            switch (Phase)
                            {
                                // Phase 0 is the entrance; phases 1 to 3 loop their own list of
                                // moves (0x400 | target bits), dashes and charged shots.
                                case 0: actions.Add(0x100000); break;
                                case 1: actions.AddRange(new[] { 0x400 | 0x8, 0x400000, 1, 0x400 | 0x200, 0x400000, 2, 0x400 | 0x80, 0x400000, 1 }); break;
                                case 2: actions.AddRange(new[] { 0x800000, 2, 0x400 | 0x8 | 0x2000, 0x400000, 0x400000, 1 }); break;
                                case 3: actions.AddRange(new[] { 0x800000, 0x400000, 2, 0x800000, 0x400 | 0x8 | 0x4000, 0x400000, 0x400000, 0x400000, 2 }); break;
                            }
                        }
                    }

                    if (jump > 0) jump = FP.approach(jump, 0, 1);
                }
                // End BossLogicPoint
                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 60 * 20;
                    jumpdelayghost = 60 * 20;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }
                if (state == "moving")
                {
                    jumpdelay++;
                    jumpdelayghost++;
                }
                // An inactive boss is drawn at half alpha, cannot be hit and stays still.
                if (!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                }
                E.layer = 2;
                prevx = E.x;
                prevy = E.y;
                body.shader = E.shader;
                // When not charging, shotcharge runs back toward zero by World.Elapsed per frame.
                if (charge == 0)
                    shotcharge = FP.approach(shotcharge, 0, World.Elapsed);
            }
        }
        #endregion Part 3_Scripts

    }
}
