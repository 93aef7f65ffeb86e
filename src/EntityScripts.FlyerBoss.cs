/*
 * Runs a flying boss fight. On each update the boss advances animation timers, steers the camera
 * and drifts around a "center" entity; when its delay gate opens it takes the next integer action
 * code from a queue and hands the scene events built for that code to a shared event handler.
 * Populate builds those events, and the Pattern and BridgeShift objects it creates keep the full
 * code so their callbacks can read further bits. An empty queue is refilled from a list chosen by
 * Phase. Render draws the boss from separate parts instead of the entity image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
using static NowherePatrol.Entities.Events;
using static NowherePatrol.Engine.FP;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        private sealed partial class FlyerBoss
        {
            public ScriptFoe E;
            /// <summary>
            /// Selects the list that refills the queue: 0 queues only the entrance, EndEntrance
            /// raises it to 1, NextPhase advances it, and a bonus entrance sets it to 4.
            /// </summary>
            public int Phase;
            /// <summary>
            /// In bonus mode the entrance wait is 1 instead of 90, HP starts at 2 of 5, and death
            /// runs a proxy call instead of signalling the handler.
            /// </summary>
            public bool bonus;
            /// <summary>
            /// Sign of the player's offset from the boss centre (-1, 0 or 1); it shifts the camera
            /// point and sets the index of fired bullets.
            /// </summary>
            public float dir;
            /// <summary>
            /// Set to 120 whenever the player is above the boss and it is zero, then counted down
            /// by 1 per update.
            /// </summary>
            public float jump;
            /// <summary>
            /// Counts updates spent in "moving"; the drift and dispatch block runs only once it
            /// reaches 60 * amnt, then restarts at 0.
            /// </summary>
            public float jumpdelay;
            public float amnt;
            public float movespeed;
            public Player p;
            public string state;
            public bool activated;
            public bool started;
            public float bt;
            /// <summary>
            /// Last bullet fired; Update pins it to the shot point until it is removed.
            /// </summary>
            public Bullet shot;
            public Vector2 ShotPoint;
            public Image body;
            public Spritemap hands;
            public Image wing;
            public Image clapper;
            public ModelGraphic face;
            /// <summary>
            /// Set to 15 or 60 by Charge and to 0 by Fire; nonzero switches the hand pose and stops
            /// shotcharge fading.
            /// </summary>
            public int charge;
            public int layer;
            public float shotcharge;
            public float percent;
            public float inversepercent;
            public float desiredX;
            public float desiredY;
            /// <summary>
            /// The array index pairs each bridge with its entry in BridgeShift.startY.
            /// </summary>
            public Entity[] bridges;
            public float t;
            public float bullett;
            public float deltat;
            public float tsign;
            public Entity centerEnt;
            public SceneEventHandler se;
            public Func<int, SceneEvent[]> populate;
            /// <summary>
            /// Code of the action whose events are still queued; 0 lets the dispatcher start the
            /// next one.
            /// </summary>
            public int QueuedState;
            public List<int> actions;
            public float jumpdelayghost;
            /// <summary>
            /// Movement since the previous update; it drives wing speed, body tilt and face
            /// rotation in Render.
            /// </summary>
            public float xdif;
            public float ydif;
            public float prevx;
            public float prevy;
            public float xt;
            public float yt;
            public TileContainer glow;
            public Rope clapperverlet;
            /// <summary>
            /// True while not charging, so the random hand frames are picked once at the start of
            /// each charge.
            /// </summary>
            public bool docharge;
            public int[] randframe;
            public Vector2 handcenter;

            /// <summary>
            /// Builds the scene events for one action code, or returns null when no case matches.
            /// The code is first reduced to a single case: bit 23 wins over bit 20, which wins over
            /// bit 22, and otherwise the whole value is matched. pattern.flags keeps the unreduced
            /// code for the callbacks.
            /// </summary>
            public SceneEvent[] Populate(int toreturn)
            {
                SceneEvent[] returner = null;

                Pattern pattern = new Pattern();
                pattern.boss = this;
                pattern.flags = toreturn;

                // Example: 4194432 has bits 22 and 7 but neither 23 nor 20, so it becomes 1 << 22,
                // and Fire later reads bit 7 (128) to pick the heartshield bullet.
                toreturn = (toreturn & (1 << 23)) != 0 ? (1 << 23) : (toreturn & (1 << 20)) != 0 ? (1 << 20) : (toreturn & (1 << 22)) != 0 ? (1 << 22) : toreturn;

                switch (toreturn)
                {
                    case (1 << 19):
                        {
                            // Both lambdas capture these locals: the start callback records where
                            // the boss is, and the update callback eases away from that point.
                            float starty = 0;
                            float startx = 0;

                            // The entrance waits (1 in bonus mode, 90 otherwise), runs a 120-long
                            // ease toward a point 112 above the centre entity that sets state to
                            // "moving" when it ends, then runs a one-length event that ends the
                            // entrance.
                            returner = array(Wait(bonus ? 1 : 90), EasyEvent(120, () =>
                            {
                                startx = E.x;
                                starty = E.y;
                                bt = 0;
                                desiredX = 0;
                                desiredY = -112;

                                AddWarn(null);

                                if (bonus)
                                {
                                    // Bonus mode jumps straight to Phase 4 with HP 2 of 5;
                                    // EndEntrance then leaves Phase unchanged.
                                    Bullet.THRESHOLD = 90;
                                    Phase = 4;

                                    E.OLDHP = E.HP = 2; E.MAXHP = 5;
                                }

                                // Bullets are ignored until EndEntrance clears this flag.
                                E.IGNOREBULLETS = true;
                            }, () =>
                            {
                                // As bt goes from 0 to 1 the orbit shrinks from 90 to 4 vertically
                                // and from 360 to 4 horizontally, while backOut easing carries the
                                // boss from its start point onto that moving target with a slight
                                // overshoot. Subtracting half of levelWidth centres the boss on
                                // the entity.
                                E.y = lerp(starty, centerEnt.y + desiredY + (float)Math.Cos(t * 0.05f) * lerp(90f, 4f, bt), Easing.backOut(bt));
                                E.x = lerp(startx, centerEnt.x + desiredX + (float)Math.Sin(t * 0.05f) * lerp(360f, 4f, bt) - E.levelWidth / 2, Easing.backOut(bt));

                                // bt reaches 1 once the elapsed time adds up to 2.
                                bt += World.Elapsed / 2;
                            }, pattern.StartMoving, false), EasyEvent(1, pattern.EndEntrance, null, null, false));
                        }
                        break;
                    case (1 << 22):
                        {
                            // A 45-long event: charging starts at its beginning and the shot fires
                            // at its end.
                            returner = array(EasyEvent(45, pattern.Charge, null, pattern.Fire, false));
                        }
                        break;
                    case (1 << 23):
                        {
                            // A new BridgeShift is made for each action; startY stays null until
                            // Begin records the bridge heights.
                            BridgeShift shift = new BridgeShift();
                            shift.pattern = pattern;
                            shift.boss = this;
                            shift.startY = null;

                            returner = array(EasyEvent(90, shift.Begin, shift.Step, shift.Finish, false));
                        }
                        break;
                    case (1 << 20):
                        {
                            SwoopMove reposition = new SwoopMove();
                            reposition.call = pattern;
                            reposition.boss = this;
                            reposition.starty = 0;
                            reposition.startx = 0;

                            // SwoopMove moves the boss for 120, and ResumeMoving then sets state
                            // back to "moving".
                            returner = array(EasyEvent(120, reposition.Start, reposition.Update, pattern.ResumeMoving, false));
                        }
                        break;

                    // Codes 1, 2 and 3 are pauses of 60, 30 and 180 between attacks.
                    case 1:
                        {
                            returner = array(Wait(60));
                        }
                        break;

                    case 2:
                        {
                            returner = array(Wait(30));

                        }
                        break;

                    case 3:
                        {
                            returner = array(Wait(180));

                        }
                        break;
                }



                return returner;
            }

            public void FindBridges()
            {
                // Finds the six bridges by the names "0" to "5", in that order.
                bridges = array(FP.GetEntity("0"), FP.GetEntity("1"), FP.GetEntity("2"), FP.GetEntity("3"), FP.GetEntity("4"), FP.GetEntity("5"));
                centerEnt = FP.GetEntity("center");
            }

            /// <summary>
            /// Clears pending events, keeps the entity from being removed and signals a phase
            /// change. In bonus mode the death effect's return value divided by 60 becomes the
            /// delay before the proxy call. Otherwise the effect plays, and after a delay of 3 the
            /// entity named "HANDLER" gets INDEX.W set to 1.
            /// </summary>
            public void OnDeath()
            {
                se.Clear();
                E.canRemove = false;
                PhaseChange(true, null);

                if (bonus)
                {
                    Alarm.add(() => Global.TestEnt.Proxy(1), DieFunc(E, getRect(E.x, E.y, E.width, E.height), 1f, true) / 60f);
                }
                else
                {
                    DieFunc(E, getRect(E.x, E.y, E.width, E.height), 1f, true);
                    Alarm.add(() => (FP.GetEntity("HANDLER") as ScriptFoe).INDEX.W = 1f, 3f);
                }
            }

            /// <summary>
            /// Does nothing unless HP is positive. Worked case with MAXHP 5 and Phase 2: HP becomes
            /// 3 and next is 3. At RANK -1, HP then drops to 2 and Phase skips to 4, but the switch
            /// still uses next. The list for 3 is therefore loaded once, and later refills in
            /// Update follow Phase 4.
            /// </summary>
            public void NextPhase()
            {
                if (E.HP > 0)
                {
                    E.HP = E.MAXHP - Phase;
                    int next = ++Phase;
                    PhaseChange(true, null);
                    actions.Clear();

                    if (Global.RANK == -1 && Phase == 3)
                    {
                        E.HP--;
                        Phase++;
                    }

                    switch (next)
                    {
                        case 2:
                            // 1057056 has bit 20 (a swoop), 8421696 has bit 23 (a bridge shift),
                            // 4194432 charges and fires heartshield, and 1 and 2 are pauses.
                            actions.AddRange(array(1057056, 8421696, 4194432, 1, 2, 4194432, 1, 2, 4194432, 1));
                            break;
                        case 3:
                            actions.AddRange(array(8405264, 1056840, 4194816, 2, 4194816, 2, 4194816, 2, 4194816, 4194816, 4194816));
                            break;
                    }
                }
            }

            /// <summary>
            /// Refreshes cosmetic timers and the health bar. While the boss is alive and activated,
            /// it also handles the camera, low-health blinking, shot pinning and the gated drift
            /// and dispatch. Start-up of the handler comes last, so the first activated update
            /// still runs the main block with the old jumpdelay.
            /// </summary>
            public void Update(Entity _e)
            {
                // The bridges and centre are looked up on the first step (BridgeShift moves them).
                if (bridges == null)
                    FindBridges();
                E.DMGMODIFIER = 1.33f;
                glow.blend = PSBlendState.LinearDodge;
                // Alpha pulses between 64 and 192.
                glow.Color.A = (byte)(Math.Abs(Math.Cos(Scene.t * 0.025f)) * 128 + 64);

                // When not charging, the warning strength fades toward 0 by Elapsed per update.
                if (charge == 0) shotcharge = approach(shotcharge, 0f, World.Elapsed);
                else convert(ref shotcharge, chargemax);

                xdif = E.x - prevx;
                // The more the boss moves sideways, the faster xt grows; 10 pixels of xdif adds
                // 1.125 instead of 0.125, so the wings flap faster. yt uses signed vertical
                // motion.
                xt += 0.125f + Math.Abs(xdif * 0.1f);
                ydif = E.y - prevy;
                yt += 0.025f + ydif * 0.1f;
                prevx = E.x;
                prevy = E.y;

                SetBossHP(E.HP, Phase, E.MAXHP);
                E.collidable = activated;

                percent = lerp(1f, 0f, E.HP / E.MAXHP);
                inversepercent = lerp(0f, 1f, E.HP / E.MAXHP);

                t++;
                bullett++;

                if (E.HP > 0 && activated)
                {
                    p.SecondCenter = true;
                    Player.CamLerp = 0.5f;
                    // The camera aims halfway between the player and a point 32 behind the boss,
                    // on the side away from dir.
                    Player.SecondCameraPos = (E.Position + new Vector2(-dir * 32f, 0f) + p.Position) / 2f;

                    // Below a quarter of MAXHP, the boss blinks whenever Scene.t is a multiple of
                    // floor(10 + inversepercent * 20), for example every 14 ticks at
                    // inversepercent 0.2. The period shrinks as inversepercent falls. There is no
                    // blinking in the "dying" state.
                    if (E.HP < E.MAXHP / 4f && Scene.t % Math.Floor(10f + inversepercent * 20f) == 0 && state != "dying")
                    {
                        E.blink = 2f;
                    }

                    if (shot != null && !shot.remove)
                    {
                        shot.x = E.x + ShotPoint.X;
                        shot.y = E.y + ShotPoint.Y;
                    }

                    // A negative sign means the point 8 below the player has a smaller y than the
                    // boss.
                    if (sign(Scene.player.y + 8f - E.y) == -1 && jump == 0)
                    {
                        jump = 120;
                    }

                    // Speed is zeroed on every update because the drift below sets the position
                    // directly.
                    E.ishazard = layer == -1;
                    E.stepmask = CollideType.none;
                    // Overrides the 0.5 set above, so 0.25 is the value that takes effect.
                    Player.CamLerp = 0.25f;
                    E.spd = Vector2.Zero;

                    // Since jumpdelay counts only while moving, this block runs once every 60 *
                    // amnt moving updates, for example every 60 when amnt is 1.
                    if (jumpdelay >= 60f * amnt)
                    {
                        jumpdelay = 0;
                        if (jumpdelayghost >= 60f * amnt * 2f) jumpdelayghost = 0;

                        if (state == "") state = "moving";

                        if (state == "moving")
                        {
                            // deltat swings back and forth across 0 to 1, reversing each time it
                            // leaves that range.
                            deltat += tsign * World.Elapsed;
                            if (deltat > 1 || deltat < 0) tsign *= -1;

                            if (centerEnt == null) centerEnt = FP.GetEntity("center");

                            // Moves at most 0.5 per pass toward a point that bobs 8 vertically and
                            // 16 horizontally around the centre plus the desired offset.
                            E.y = approach(E.y, centerEnt.y + desiredY + (float)Math.Cos(t * 0.025) * 8f, 0.5f);
                            E.x = approach(E.x, centerEnt.x + desiredX + (float)Math.Cos(t * 0.01f) * 16f - E.levelWidth / 2, 0.5f);
                            movespeed = E.spd.X;
                            dir = sign(p.x - (E.x + E.levelWidth / 2f));
                        }

                        // Only one action runs at a time. Its code goes into QueuedState, and its
                        // events go into se followed by a one-length event that resets QueuedState
                        // to 0. The next code is taken only after that trailing event ends.
                        if (actions.Count > 0 && QueuedState == 0)
                        {
                            if (actions.Count > 0)
                            {
                                QueuedState = actions.First();
                                se.AddList(populate(QueuedState));
                                actions.RemoveAt(0);
                                se.Add(EasyEvent(1, null, null, () => QueuedState = 0, false));
                            }
                        }
                        else if (actions.Count == 0 && QueuedState == 0)
                        {
                            // Phase 0 queues only the entrance code 524288 (1 << 19).
                            switch (Phase)
                            {
                                case 0:
                                    actions.Add(524288);
                                    break;
                                case 5:
                                    // 4196352 is bit 22 with bit 11: a 45-long event with charge
                                    // 15 that fires nothing, because Fire skips the bullet when
                                    // bit 11 is set.
                                    actions.AddRange(array(
                                        8421696, 1048592, 4195328,
                                        4196352, 4196352, 4196352, 4196352, 4196352, 4196352, 4196352, 4196352, 4196352,
                                        4196352, 4196352, 4196352, 4196352, 4196352, 4196352, 4196352, 4196352, 4196352,
                                        1,
                                        8397072, 1048640, 4198400,
                                        4196352, 4196352, 4196352, 4196352, 4196352, 4196352, 4196352, 4196352,
                                        1048608,
                                        4196352, 4196352, 4196352, 4196352, 4196352, 4196352, 4196352, 4196352, 4196352, 4196352,
                                        1));
                                    break;
                                case 4:
                                    // Runs of 4194816 fire rayclap (bit 9), broken up by pauses,
                                    // swoops and bridge shifts.
                                    actions.AddRange(array(
                                        8388928,
                                        4194816, 4194816, 4194816, 1,
                                        4194816, 4194816, 4194816, 1,
                                        4194816, 4194816, 4194816, 1,
                                        1048608, 8397120,
                                        4194816, 4194816, 4194816, 1,
                                        4194816, 4194816, 4194816, 1,
                                        4194816, 4194816, 4194816, 1,
                                        1048592));
                                    break;
                                case 1:
                                    // choose varies the extra bits of these swoop codes each time
                                    // the list is refilled.
                                    actions.AddRange(array(
                                        1,
                                        4194336, 4194336, 4194336, 2,
                                        1048576 | choose(256, 128, 512) | 8192,
                                        4194336, 4194336, 4194336, 1,
                                        1048576 | choose(128, 512) | 32 | 32768,
                                        4194312, 1,
                                        1056776, 4194368, 1056784, 1,
                                        1056776, 1, 4194368, 3,
                                        1048592,
                                        4194336, 2, 4194336, 2, 4194336, 1,
                                        1048576 | choose(256, 128, 512) | 16 | 8192));
                                    break;
                                case 2:
                                    actions.AddRange(array(
                                        8405184, 1081536, 4194312, 1, 4194306,
                                        1049088, 8405568, 4194312, 1, 4194306,
                                        1048704, 1057040, 8397072,
                                        4194432, 1, 4194432, 1, 4194432, 1));
                                    break;
                                case 3:
                                    actions.AddRange(array(
                                        1057088, 8421696, 4194312, 1,
                                        8397120, 4194560, 3, 3, 3, 1, 1,
                                        1056912, 8421696, 4194308, 3,
                                        1057280, 4194308, 3,
                                        8397072, 4194308, 3, 4194308, 1, 1,
                                        1057088, 4194308, 8388608));
                                    break;
                            }
                        }
                    }

                    if (jump > 0) jump = approach(jump, 0f, 1f);
                }

                // On the first activated update the handler becomes persistent and starts. The
                // gate counters are set to 1200, so the gate is already open for any amnt up to
                // 20.
                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 1200;
                    jumpdelayghost = 1200;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }

                // The counters advance only while moving, so entrances and swoops hold the gate
                // shut.
                if (state == "moving")
                {
                    jumpdelay++;
                    jumpdelayghost++;
                }

                if (!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }

                // The entity's own image is always hidden; Render draws the parts, and the body
                // takes over the entity's shader.
                E.img.visible = false;
                body.shader = E.shader;
            }

            /// <summary>
            /// Draws, in this order, the clapper hanging from a rope, two mirrored wings, the body,
            /// the face turned toward the player, the hands and the shot warning.
            /// </summary>
            public void Render(SpriteBatch T)
            {
                clapperverlet.x = E.Center.X;
                clapperverlet.y = E.Center.Y + 8f;
                clapper.x = clapperverlet.WeldVector.X;
                clapper.y = clapperverlet.WeldVector.Y;

                // The rope tip gets a mass of 2 and is held within 16 on each side of the anchor
                // and up to 32 below it.
                PointMass tip = clapperverlet.pointMasses[1];
                tip.mass = 2f;
                tip.x = clamp(tip.x, clapperverlet.x - 16f, clapperverlet.x + 16f);
                tip.y = clamp(tip.y, clapperverlet.y, clapperverlet.y + 32f);
                clapper.render(T);

                // face.Rotation.Y is set further down, so lean uses the previous render's value
                // and stays within ±4.5.
                float lean = (face.Rotation.Y - 180f) * 0.2f;
                wing.setpos(E.Center + new Vector2(17f + lean, 5f));
                float flap = (float)Math.Cos(xt + yt);
                float tilt = (float)Math.Cos(yt);
                // scaleX swings between 0.25 and 1.25 as the wing flaps.
                wing.scaleX = 0.75f + flap * 0.5f;
                wing.angle = tilt * 0.2f;
                wing.origin.X = 0f;
                wing.flip(1, 1);
                wing.render(T);

                // The same image is drawn again mirrored, with a different origin, to make the
                // opposite wing.
                wing.origin.X = 32f;
                wing.setpos(E.Center - new Vector2(17f - lean, -5f));
                wing.angle = tilt * -0.2f;
                wing.flip(-1, 1);
                wing.render(T);

                body.setpos(E.Position + E.Size / 2f);
                body.render(T);
                // The angle is set after drawing, so it takes effect on the next render; the
                // constant converts degrees to radians, so an xdif of 5 tilts the body by 10
                // degrees.
                body.angle = -xdif * -0.017453292f * 2f;

                Vector3 faceCenter = new Vector3(E.Center - new Vector2(1f), 0f);
                // Half the signed horizontal gap: with the player 40 to the right, look is -20,
                // the face shifts 6 right and Rotation.Y becomes 160.
                float look = distance(E.Center.X, p.x) * sign(E.Center.X - p.x) * 0.5f;
                face.x = faceCenter.X - clamp(look * 0.5f, -6f, 6f);
                face.y = faceCenter.Y + clamp(distance(p.y, E.Center.Y) * sign(p.y - E.Center.Y) * 0.25f, -3f, 3f) + 5f;
                face.Rotation.Y = 180f + clamp(look, -22.5f, 22.5f);
                face.Rotation.X = xdif;
                face.Rotation.Z = -clamp(distance(p.y, E.Center.Y) * sign(p.y - E.Center.Y) * 0.25f, -5f, 5f);
                face.render(T);

                if (charge != 0 && docharge)
                {
                    randframe[0] = choose(0, 1);
                    randframe[1] = choose(0, 2);
                    docharge = false;
                }

                if (charge == 0)
                {
                    docharge = true;
                    // When idle, the hands ease at 0.2 per render toward a resting offset of (18,
                    // 26) on each side.
                    handcenter = lerp(handcenter, new Vector2(18f, 26f), 0.2f);
                    hands.frame = 3;

                    hands.x = E.Center.X + handcenter.X - lean;
                    hands.y = E.Center.Y + handcenter.Y;
                    hands.flip(1, 1);
                    hands.render(T);

                    hands.x = E.Center.X - handcenter.X - lean;
                    hands.y = E.Center.Y + handcenter.Y;
                    hands.flip(-1, 1);
                    hands.render(T);
                }
                else
                {
                    // While charging, the hands close in quickly around the shot point using the
                    // randomly picked frames.
                    handcenter = lerp(handcenter, new Vector2(10f, 4f), 0.5f);

                    hands.x = E.x + ShotPoint.X + handcenter.X;
                    hands.y = E.y + ShotPoint.Y + handcenter.Y;
                    hands.flip(1, 1);
                    hands.frame = randframe[0];
                    hands.render(T);

                    hands.x = E.x + ShotPoint.X - handcenter.X;
                    hands.y = E.y + ShotPoint.Y + handcenter.Y;
                    hands.flip(-1, 1);
                    hands.frame = randframe[1];
                    hands.render(T);
                }

                Scene.ShotWarn(E.Position + ShotPoint, shotcharge, 1.5f, T);
            }

            /// <summary>
            /// Holds the boss and the full action code for the callbacks that Populate wires up;
            /// different event types share some of these methods.
            /// </summary>
            internal sealed class Pattern
            {
                public FlyerBoss boss;
                public int flags;

                public void StartMoving()
                {
                    boss.state = "moving";
                }

                public void EndEntrance()
                {
                    if (!boss.bonus) boss.Phase++;
                    boss.E.IGNOREBULLETS = false;
                }

                /// <summary>
                /// Unless bit 11 is set, spawns a bullet at the shot point. Its name comes from the
                /// first flag that matches, in the order written. index follows dir, except that
                /// bit 10 sets 1 and bit 12 sets -1; bit 12 is checked last, so it wins. charge
                /// returns to 0 either way.
                /// </summary>
                public void Fire()
                {
                    if (!hasflag(flags, 2048))
                    {
                        world.add(boss.shot = new Bullet(boss.E.x + boss.ShotPoint.X, boss.E.y + boss.ShotPoint.Y, (Graphic)null, hasflag(flags, 2) ? "flyer_upshot" :
                            hasflag(flags, 4) ? "flyer_laserfan" :
                            hasflag(flags, 8) ? "flyer_doublespiral" :
                            hasflag(flags, 16) ? "flyer_beamer" :
                            hasflag(flags, 64) ? "flyer_spiralringswim" :
                            hasflag(flags, 128) ? "flyer_heartshield" :
                            hasflag(flags, 256) ? "flyer_rayshow" :
                            hasflag(flags, (1 << 10) + (1 << 12)) ? "flyer_heartknife" :
                            hasflag(flags, 512) ? "flyer_rayclap" :
                            hasflag(flags, 32) ? "flyer_swipe" :
                            "testbullet"));

                        boss.shot.PARENT = boss.E;
                        boss.shot.index = (int)boss.dir;

                        if (hasflag(flags, 1 << 10)) boss.shot.index = 1;
                        if (hasflag(flags, 1 << 12)) boss.shot.index = -1;
                    }

                    boss.charge = 0;
                }

                public void Charge()
                {
                    // With bit 11 set the charge value is 15 instead of 60.
                    boss.charge = hasflag(flags, 1 << 11) ? 15 : 60;
                }

                public void ResumeMoving()
                {
                    boss.state = "moving";
                }
            }

            internal sealed partial class BridgeShift
            {
                public Pattern pattern;
                public FlyerBoss boss;
                /// <summary>
                /// Each bridge's y as recorded at Begin, matched to boss.bridges by index.
                /// </summary>
                public float[] startY;

                public void Begin()
                {
                    startY = boss.bridges.Select(br => br.y).ToArray();

                    bridgedelta = 0;

                    // Bit 4 gives a lift of -48 and bit 6 a lift of 48; bit 4 is checked first.
                    int lift = (pattern.flags & (1 << 4)) != 0 ? -1 : (pattern.flags & (1 << 6)) != 0 ? 1 : 0;
                    // Force X is the centre, moved half a screen width left with bit 7 or right
                    // with bit 9.
                    BridgeForce = new Vector3(boss.centerEnt.x + ((pattern.flags & (1 << 7)) != 0 ? -Game1.WIDTH / 2 : (pattern.flags & (1 << 9)) != 0 ? Game1.WIDTH / 2 : 0), 0, lift * 48);
                    // Easing priority: bit 13 quintIn, then bit 15 bounceInOut, then bit 14
                    // quintInOut, otherwise linear.
                    Easer = (pattern.flags & (1 << 13)) != 0 ? (Func<float, float>)Easing.quintIn : (pattern.flags & (1 << 15)) != 0 ? (Func<float, float>)Easing.bounceInOut : (pattern.flags & (1 << 14)) != 0 ? (Func<float, float>)Easing.quintInOut : (Func<float, float>)Easing.linear;
                }

                public void Step()
                {
                    // Progress reaches 1 after 1.5 units of elapsed time.
                    bridgedelta = approach(bridgedelta, 1, World.Elapsed / 1.5f);
                    for (int i = 0; i < boss.bridges.Length; i++)
                    {
                        Entity b = boss.bridges[i];
                        // Each bridge's share falls linearly with horizontal distance from force
                        // X: almost 1 at force X, just under 0.5 at WIDTH/2 away, and 0 or less
                        // from WIDTH away.
                        float dlta = lerp(1f, 0f, (distance(b.x + (b.levelWidth / 2), 0, BridgeForce.X, 0) + 1) / Game1.WIDTH);
                        // The target is measured from the bridge's own startY, not from the
                        // recorded height, so repeated shifts do not add up.
                        b.y = lerp(startY[i], b.startY + Easer(dlta) * BridgeForce.Z, Easing.bounceInOut(bridgedelta));

                    }
                }
            }
        }
    }

}
