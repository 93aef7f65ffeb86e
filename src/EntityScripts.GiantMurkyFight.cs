/*
 * Runs a multi-phase boss each frame. Update places two arm chains, two hands and a list of
 * ScriptFoe parts around the main entity E, and steers the camera. While the boss is alive and
 * activated, Update also refills a queue of integer action codes for the current Phase and hands
 * the front code to populate, whose result is added to the event sequence se. Render hides E.img
 * and draws the body, head, face, arm segments and hands itself, using ShotPoint and the hand
 * positions that Update computed. BossAction holds the callbacks those events run: they change the
 * boss's shared fields (bt, charge, Phase, hand INDEX components) and spawn bullets whose type is
 * picked from bits of flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NCalc;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Steamworks;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        private sealed partial class GiantMurkyBoss
        {
            /// <summary>
            /// Per-frame logic: layout and camera work always run, combat logic only while alive
            /// and activated, and the inactive look and shot-charge decay come last so they
            /// override earlier values.
            /// </summary>
            public void Update(Entity entity)
            {
                // Reports HP to the boss bar before anything else this frame; while updatehp is
                // false the bar shows 0 instead of E.HP.
                SetBossHP(updatehp ? E.HP : 0f, Phase, E.MAXHP);
                // The camera is looked up by name until found. On the frame it is found, campos is
                // not yet copied; that happens from the next frame on.
                if (cam == null)
                    cam = FP.GetEntity("CAM") as CameraLock;
                else
                    campos = cam.Position;

                // inversepercent is recomputed further down, so this uses last frame's value. At
                // full HP with a still camera, angle drops by 3 per frame.
                angle -= cam.speed.X * 2f + 3f * inversepercent;
                // The chains stay hidden because Render stamps the arm sprite at each of their
                // point masses instead.
                lefty.visible = righty.visible = false;

                // The chain anchors mirror each other about E.x + halfWidth. Example: levelWidth
                // 100, scale 1 gives halfWidth 50, lefty.x = E.x + 20.5 and righty.x = E.x + 79.5.
                float halfWidth = E.levelWidth / 2 * E.img.scale;
                float quarterHeight = E.levelHeight / 4 * E.img.scale;
                lefty.x = E.x + halfWidth / 4f + 8f;
                lefty.y = E.y + quarterHeight + 8f;
                righty.x = E.x + halfWidth * 2f - halfWidth / 4f - 8f;
                righty.y = E.y + quarterHeight + 8f;
                lefty.layer = righty.layer = E.layer - 1;
                LeftHand.layer = RightHand.layer = E.layer - 1;

                // Indexes righty with the same counter, so righty must have at least as many point
                // masses as lefty.
                for (int f = 0; f < lefty.pointMasses.Count; f++)
                {
                    // Every point mass drifts 0.3 along y each frame, so the chains sag between
                    // the anchors and the welded hands.
                    lefty.pointMasses[f].y += 0.3f;
                    righty.pointMasses[f].y += 0.3f;
                    float sway = 3f;
                    // Hands follow their idle targets three times faster while the boss is moving.
                    float rate = state != "moving" ? 0.03f : 0.09f;
                    // This runs once per point mass, so the lerp compounds. With 5 masses and
                    // factor 0.1, a hand covers 1 - 0.9^5 ≈ 41% of the gap per frame.
                    if (charge > 0)
                    {
                        // While charging, both hands close in on ShotPoint, 24 units to either
                        // side and 8 units further along y.
                        LeftHand.Position = FP.lerp(LeftHand.Position, ShotPoint - new Vector2(24f, -8f), 0.1f);
                        RightHand.Position = FP.lerp(RightHand.Position, ShotPoint + new Vector2(24f, 8f), 0.1f);
                    }
                    else
                    {
                        // Idle sway applies only while INDEX.X is 0; otherwise the hand's position
                        // is left to other code. The left hand swings ±9 around E.x and bobs by 5%
                        // of a quarter level height, using sine.
                        if (LeftHand.INDEX.X == 0f)
                            LeftHand.Position = FP.lerp(LeftHand.Position, new Vector2(E.x + (float)Math.Cos(t * 0.02) * (sway * 3f), E.y + E.levelHeight / 4 * (float)Math.Sin(t * 0.03) * 0.05f + E.levelHeight / 4), rate);
                        // The right hand mirrors the left from E's right edge with a smaller swing
                        // (±7.5), and uses cosine for its bob so the two hands are out of step.
                        if (RightHand.INDEX.X == 0f)
                            RightHand.Position = FP.lerp(RightHand.Position, new Vector2(E.x + E.levelWidth - (float)Math.Cos(t * 0.02) * (sway * 2.5f), E.y + E.levelHeight / 4 * (float)Math.Cos(t * 0.03) * 0.05f + E.levelHeight / 4), rate);
                    }
                }

                // Each tracked part moves at most 9 units per frame toward E's horizontal centre
                // and near its top, plus a slow drift of ±3 in x and ±4 in y driven by Scene.t.
                for (int f = 0; f < weakness.Count; f++)
                {
                    ScriptFoe weak = weakness[f];
                    float offsetX = (float)Math.Cos(Scene.t * 0.005f) * 3f;
                    float offsetY = (float)Math.Sin(Scene.t * 0.01f) * 4f;
                    weak.x = FP.approach(weak.x, E.x + E.halfWidth + offsetX, 9f);
                    weak.layer = E.layer - 1;
                    weak.y = FP.approach(weak.y, E.y + offsetY + 4f, 9f);
                }

                // Set every frame and overwritten to 128 further down while the boss is not
                // activated.
                E.img.color.A = 225;
                E.IGNOREBULLETS = true;
                E.collidable = activated;
                // percent rises from 0 at full HP to 1 at zero HP, and inversepercent is the HP
                // fraction. Example: 300 of 1000 HP gives percent 0.7 and inversepercent 0.3.
                percent = FP.lerp(1f, 0f, (float)E.HP / (float)E.MAXHP);
                inversepercent = FP.lerp(0f, 1f, (float)E.HP / (float)E.MAXHP);
                // t drives the idle hand sway. Both counters advance even while the boss is
                // inactive.
                t++;
                bullett++;
                p.SecondCenter = true;
                // The second camera target sits at the horizontal centre of E's top edge.
                Player.SecondCameraPos = E.Position + new Vector2(E.levelWidth / 2, 0f);
                // If any hand is grabbing (INDEX.Z) or charging (INDEX.Y), CamLerp eases toward
                // 0.5; otherwise toward 0.4, at 10% per frame.
                if (LeftHand.INDEX.Z + LeftHand.INDEX.Y + RightHand.INDEX.Z + RightHand.INDEX.Y >= 1f)
                    Player.CamLerp = FP.lerp(Player.CamLerp, 0.5f, 0.1f);
                else
                    Player.CamLerp = FP.lerp(Player.CamLerp, 0.4f, 0.1f);

                // Combat logic needs HP left, activation and updatehp all at once.
                if (E.HP > 0f && activated && updatehp)
                {
                    // Below a quarter HP, the boss blinks every floor(10 + inversepercent*20)
                    // frames, except while dying. Example: at 20% HP the period is floor(14) = 14
                    // frames, and it shortens toward 10 as HP runs out.
                    if (E.HP < E.MAXHP / 4f && Scene.t % Math.Floor(10f + inversepercent * 20f) == 0d && state != "dying")
                        E.blink = 2f;

                    // ShotPoint is E's horizontal centre, at the middle of the first tracked part
                    // (its y plus weaksize/2). First() throws if the list is empty, so at least
                    // one part must exist here.
                    ShotPoint = new Vector2(E.x + E.levelWidth / 2, weakness.First().y + weaksize / 2);
                    LeftShotPoint = new Vector2(LeftHand.x, LeftHand.y);
                    RightShotPoint = new Vector2(RightHand.x, RightHand.y);
                    // Live bullets stay pinned to their origin points until they are flagged for
                    // removal. Fire stores them in a, lb and rb.
                    if (a != null && !a.remove)
                    {
                        a.x = ShotPoint.X;
                        a.y = ShotPoint.Y;
                    }
                    if (lb != null && !lb.remove)
                    {
                        lb.x = LeftShotPoint.X;
                        lb.y = LeftShotPoint.Y;
                    }
                    if (rb != null && !rb.remove)
                    {
                        rb.x = RightShotPoint.X;
                        rb.y = RightShotPoint.Y;
                    }

                    // When the player's y + 8 is below E.y and jump is 0, jump is set to 120.
                    // Because it counts down by 1 per frame at the end of this block, this can
                    // re-arm at most every 120 frames.
                    if (FP.sign(Scene.player.y + 8f - E.y) == -1 && jump == 0f)
                        jump = 120f;

                    // Compares the unqualified layer field, not E.layer.
                    E.ishazard = layer == -1;
                    E.stepmask = CollideType.none;

                    // jumpdelay only grows while state is "moving", and activation sets it to
                    // 1200. The first pass therefore comes on the frame after activation if
                    // 60*amnt ≤ 1200; after that it comes every 60*amnt moving frames.
                    if (jumpdelay >= 60f * amnt)
                    {
                        jumpdelay = 0f;
                        if (state == "")
                            state = "moving";
                        if (state == "moving")
                        {
                            // deltat ping-pongs between 0 and 1: the sign flips once it steps past
                            // either end, so it can overshoot by up to one Elapsed step.
                            deltat += tsign * World.Elapsed;
                            if (deltat > 1f || deltat < 0f)
                                tsign *= -1f;
                            // Snaps E so that desiredX is its horizontal centre, with a ±4 bob on
                            // y.
                            E.x = desiredX - E.levelWidth / 2;
                            E.y = desiredY + 2f + (float)Math.Cos(Scene.t * 0.01) * 4f;
                            movespeed = E.spd.X;
                            // The sign of the player's offset from E's centre. Fire later uses it
                            // as the central bullet's index.
                            dir = FP.sign(p.x - (E.x + E.levelWidth / 2f));
                        }

                        // Only one code is taken per pass, and only while QueuedState is 0. The
                        // extra event added after populate's events clears QueuedState, so no new
                        // code is taken before that callback runs.
                        if (actions.Count > 0 && QueuedState == 0)
                        {
                            QueuedState = actions.First();
                            se.AddList(populate(QueuedState));
                            actions.RemoveAt(0);
                            se.Add(Events.EasyEvent(1, null, null, () => { QueuedState = 0; }, false));
                        }
                        else if (actions.Count == 0 && QueuedState == 0)
                        {
                            // A Phase outside 0–7 adds nothing, which leaves the queue empty.
                            // NextPhase is what moves Phase on.
                            switch (Phase)
                            {
                                case 0:
                                    actions.AddRange(FP.array<int>(new int[] { int.MinValue }));
                                    break;
                                case 1:
                                    actions.AddRange(FP.array<int>(new int[]
                                    {
                                        3072, 2105344, 2, 3072, 3072, 4202496, 3072, 3072, 3072, 33554448,
                                        2, 3072, 33554432, 1075904512, 3072, 1078001664, 3072, 1073807376, 2, 1090519072,
                                        3072, 1, 1073807376, 2, 3072, 1090584592, 2, 3072, 1090584592, 1,
                                        1090519072, 3072, 2105344, 3072, 3072, 3072, 20979712, 3072, 33554432, 3072,
                                        33554432, 3072, 33554432, 3072, 3072, 3072, 33554448
                                    }));
                                    break;
                                case 2:
                                    actions.AddRange(FP.array<int>(new int[]
                                    {
                                        3072, 2112, 1073872912, 1, 8391680, 1090519072, 2064, 1073742864, 1, 1, 1090519072,
                                        3072, 2112, 1073872912, 1, 8391680, 1090519072, 2064, 1073742864, 1, 1, 1090519072,
                                        3072, 2112, 1073872912, 1, 8391680, 1090519072, 2064, 1073742864, 1, 1, 1090519072,
                                        2176,
                                        1092616240, 1077936192, 1092616256, 8390912,
                                        1092616240, 1077936192, 1092616256, 8391168,
                                        1092616240, 1077936192, 1092616256, 8390912,
                                        1092616240, 1077936192, 1092616256, 8390784,
                                        3072, 33554448
                                    }));
                                    // THRESHOLD is static on Bullet, so this affects every bullet.
                                    // No other case here resets it, so it keeps this value after
                                    // phase 2.
                                    Bullet.THRESHOLD = 180;
                                    break;
                                case 3:
                                    actions.AddRange(FP.array<int>(new int[]
                                    {
                                        65696, 1, 1, 1142947840, 2, 3072, 1145044992, 2, 3072,
                                        66080, 1, 1, 1142947840, 2, 3072, 1145044992, 2, 3072,
                                        1, 1142947840, 3072, 1145044992, 3072, 1142947840, 3072, 1145044992, 3072,
                                        1, 1073742096, 3, 1, 1090519072,
                                        3072, 1092616240, 1145044992, 1159725056, 1,
                                        3072, 1092616240, 1145044992, 1159725056, 1,
                                        3072, 1092616240, 1145044992, 1159725056, 1
                                    }));
                                    break;
                                case 4:
                                    actions.AddRange(FP.array<int>(new int[]
                                    {
                                        1074003984, 1, 1073745920, 1073745920, 1073745920, 1, 1, 1090519072, 2560,
                                        1074003984, 1, 1073745920, 1073745920, 1073745920, 1, 1, 1090519072, 2176,
                                        1074003984, 1, 1073745920, 1073745920, 1073745920, 1, 1, 1090519072, 3072,
                                        2, 1074266128, 2, 1090519072, 8390912
                                    }));
                                    break;
                                case 5:
                                    actions.AddRange(FP.array<int>(new int[]
                                    {
                                        1073742352, 1, 1073742352, 1, 1073742352, 1, 1, 3, 1090519072,
                                        1092616240, 1077936256, 1092616320, 1, 1,
                                        1073742352, 2, 1073742352, 2, 1073742352, 2, 3, 1090519072,
                                        1092616240, 1077936256, 1092616320, 1, 1,
                                        1092616240, 1077936256, 1092616320, 1,
                                        1092616240, 1077936256, 1092616320, 1, 3,
                                        2176, 1074266112, 1, 2560, 1074266112, 1, 2304, 1
                                    }));
                                    break;
                                case 6:
                                    actions.AddRange(FP.array<int>(new int[]
                                    {
                                        1074790416, 3, 3, 3, 3, 3, 1090519072, 1,
                                        2112, 3072, 2105344, 3072, 3072, 3072, 4202496, 2320
                                    }));
                                    break;
                                case 7:
                                    actions.AddRange(FP.array<int>(new int[]
                                    {
                                        2,
                                        1092616240, 1077936256, 1092616320, 1,
                                        1092616240, 1077936256, 1092616320, 1,
                                        1092616240, 1077936256, 1092616320, 1,
                                        1092616240, 1077936256, 1092616320, 2,
                                        1092616240, 1077936256, 1092616320, 2,
                                        1092616240, 1077936256, 1092616320, 2,
                                        1073742080, 1, 1, 1073742080, 1, 1, 1073742080, 1, 3,
                                        2176, 1073742336, 1, 1, 8391168, 1073742336, 1, 1, 8390784,
                                        2176, 33554464, 3, 2560, 33554464, 3, 2320, 3
                                    }));
                                    break;
                            }
                        }
                    }

                    // Countdown for the trigger that re-arms jump.
                    if (jump > 0f)
                        jump = FP.approach(jump, 0f, 1f);
                }

                // One-time start on the first activated frame. started keeps this from running
                // again, and se is made persistent before it starts.
                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 1200f;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }
                if (state == "moving")
                    jumpdelay++;
                // While inactive, the boss is half-transparent, cannot collide, is held still and
                // is moved to layer -2. This runs after the activation block, so it also wins over
                // the collidable value set above.
                if (!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }

                // With no charge, shotcharge decays to 0 by Elapsed per frame. Otherwise it goes
                // to convert by reference with chargemax. Render passes it to ShotWarn.
                if (charge == 0)
                    shotcharge = FP.approach(shotcharge, 0f, World.Elapsed);
                else
                    convert(ref shotcharge, chargemax);
            }

            /// <summary>
            /// Draws the boss piece by piece from a few shared sprites, moving and re-rendering
            /// each one. E.img is hidden so only these pieces show.
            /// </summary>
            public void Render(SpriteBatch batch)
            {
                E.img.visible = false;
                // Half the horizontal gap between ShotPoint and the player, positive when the
                // player is to the left.
                float lookX = FP.distance(ShotPoint.X, p.x) * FP.sign(ShotPoint.X - p.x) * 0.5f;
                float breathe = (float)Math.Cos(Scene.t * 0.05f) * 4f;

                // The body is one half-sprite drawn twice: unflipped at E.cX, then mirrored and
                // shifted by its width. Each time, a cloth piece is drawn first so the body half
                // covers it.
                bodyhalf.x = E.cX + breathe * 0.1f;
                bodyhalf.y = E.y - 12f;
                bodyhalf.flip(1, 1);
                clothbit.x = bodyhalf.x - bodyhalf.width + 28f - breathe * 0.3f;
                clothbit.y = bodyhalf.y + bodyhalf.height - clothbit.height;
                clothbit.flip(1, 1);
                clothbit.render(batch);
                bodyhalf.render(batch);

                // Breathing moves this half and its cloth with signs opposite to the first pair,
                // so the two sides sway apart and together.
                bodyhalf.flip(-1, 1);
                bodyhalf.x += bodyhalf.width - breathe * 0.2f;
                clothbit.flip(-1, 1);
                clothbit.x = bodyhalf.x - bodyhalf.width + clothbit.width + 56f + breathe * 0.3f;
                clothbit.y = bodyhalf.y + bodyhalf.height - clothbit.height;
                clothbit.render(batch);
                bodyhalf.render(batch);

                head.x = ShotPoint.X;
                head.y = ShotPoint.Y - 16f;
                // Head and face take headent's shader, so they show the same effect as headent.
                head.shader = face.shader = headent.shader;
                head.render(batch);

                Vector3 faceOrigin = new Vector3(ShotPoint - new Vector2(1f), 0f);
                // During time stop the face offset freezes. Otherwise it eases 10% per frame
                // toward a clamped target: ±4 in x and ±3 in y, minus 12.
                if (!Scene.timeStop)
                {
                    // Example: player 20 units right of ShotPoint gives lookX = -10 and a target
                    // of -clamp(-5, -4, 4) = 4, so the face shifts 4 units toward the player.
                    facelook.X = FP.lerp(facelook.X, -FP.clamp(lookX * 0.5f, -4f, 4f), 0.1f);
                    facelook.Y = FP.lerp(facelook.Y, FP.clamp(FP.distance(p.y, ShotPoint.Y) * FP.sign(p.y - ShotPoint.Y) * 0.25f, -3f, 3f) - 12f, 0.1f);
                }
                face.x = faceOrigin.X + facelook.X;
                face.y = faceOrigin.Y + facelook.Y;
                // Turns the face about Y from 180 by lookX clamped to ±11.25. In the example above
                // it eases toward 170.
                face.Rotation.Y = FP.lerp(face.Rotation.Y, 180f + FP.clamp(lookX, -11.25f, 11.25f), 0.2f);
                face.Position.Z = 1000f;
                face.render(batch);

                // The arm sprite is stamped once per point mass of each chain, so the arm is drawn
                // as a row of segments.
                for (int f = 0; f < lefty.pointMasses.Count; f++)
                {
                    PointMass left = lefty.pointMasses[f];
                    PointMass right = righty.pointMasses[f];
                    arm.x = left.x;
                    arm.y = left.y;
                    arm.render(batch);
                    arm.x = right.x;
                    arm.y = right.y;
                    arm.render(batch);
                }
                // Anchors each chain's weld point to the hand position that Update computed this
                // frame.
                lefty.WeldVector = LeftHand.Position;
                righty.WeldVector = RightHand.Position;

                // Frame 3 while charging, 1 while grabbing, 2 when the hand is neither charging
                // (Y) nor under other control (X), else 0. Frame 0 with X clear, or any charge,
                // adds randrange(2u, true) jitter.
                hand.frame = charge != 0 ? 3 : LeftHand.INDEX.Z != 0f ? 1 : (LeftHand.INDEX.Y == 0f && LeftHand.INDEX.X == 0f) ? 2 : 0;
                bool shake = (hand.frame == 0 && LeftHand.INDEX.X == 0f) || charge != 0;
                hand.x = LeftHand.x + (shake ? FP.randrange(2u, true) : 0);
                hand.y = LeftHand.y + (shake ? FP.randrange(2u, true) : 0);
                if (!Scene.timeStop)
                {
                    // On frame 2 the hand rocks by cos(t*0.025)*5 degrees, stored negated in
                    // radians (0.017453292 = π/180). Otherwise la is converted back to degrees
                    // (57.29578 = 180/π) and eased 20% toward 0.
                    if (hand.frame == 2)
                        la = (float)Math.Cos(Scene.t * 0.025f) * 5f * -0.017453292f;
                    else
                        la = FP.LerpAngle(la * -57.29578f, 0f, 0.2f) * -0.017453292f;
                }
                hand.angle = la;
                hand.flip(-1, 1);
                hand.shader = LeftHand.shader;
                hand.render(batch);

                hand.frame = charge != 0 ? 3 : RightHand.INDEX.Z != 0f ? 1 : (RightHand.INDEX.Y == 0f && RightHand.INDEX.X == 0f) ? 2 : 0;
                shake = (hand.frame == 0 && RightHand.INDEX.X == 0f) || charge != 0;
                hand.x = RightHand.x + (shake ? FP.randrange(2u, true) : 0);
                hand.y = RightHand.y + (shake ? FP.randrange(2u, true) : 0);
                if (!Scene.timeStop)
                {
                    // Negated compared with the left hand, so the two hands rock as mirror images.
                    if (hand.frame == 2)
                        ra = -((float)Math.Cos(Scene.t * 0.025f) * 5f) * -0.017453292f;
                    else
                        ra = FP.LerpAngle(ra * -57.29578f, 0f, 0.2f) * -0.017453292f;
                }
                hand.angle = ra;
                hand.flip(1, 1);
                hand.shader = RightHand.shader;
                hand.render(batch);

                // Draws the shot warning at ShotPoint, driven by shotcharge.
                Scene.ShotWarn(ShotPoint, shotcharge, 1.5f, batch);
            }

            /// <summary>
            /// Callbacks for scheduled events. leftorright picks a hand; null means the central
            /// ShotPoint. flags selects options by bit.
            /// </summary>
            internal sealed class BossAction
            {
                public GiantMurkyBoss boss;
                public ScriptFoe leftorright;
                public int flags;

                /// <summary>
                /// Resets the shared timer bt and adds a warning with a null argument.
                /// </summary>
                public void ResetTimerAndWarn()
                {
                    boss.bt = 0f;
                    AddWarn(null);
                }

                public void Descend()
                {
                    // bt grows by Elapsed*c(180f) per call, and E.y eases with quintInOut from 270
                    // at bt 0 to startY at bt 1.
                    boss.bt += World.Elapsed * c(180f);
                    boss.E.y = FP.lerp(270f, boss.E.startY, Easing.quintInOut(boss.bt));
                }

                public void NextPhase()
                {
                    // The new Phase takes effect when Update next finds the action queue empty and
                    // refills it.
                    boss.Phase++;
                }

                /// <summary>
                /// Clears X and Z on both hands, which returns them to idle sway, and ends the
                /// central charge. INDEX.Y is left as it is.
                /// </summary>
                public void ReleaseHandsAndCharge()
                {
                    boss.LeftHand.INDEX.Z = 0f;
                    boss.LeftHand.INDEX.X = 0f;
                    boss.RightHand.INDEX.Z = 0f;
                    boss.RightHand.INDEX.X = 0f;
                    boss.charge = 0;
                }

                public void EmitSmoke()
                {
                    float x = boss.E.x;
                    float y = boss.E.y;
                    // One smoke puff at a random offset from E's top-left corner.
                    Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { x + FP.randrange(16u, false), y + FP.randrange(8u, false), 0.5f, FP.rand(360u), 60f }), FX.SmokeShortAnim, true);
                    if (hasflag(flags, 32))
                    {
                        // If flags 128, 256 and 512 are all set, 128 wins. The marcher spawns 128
                        // units left of, at, or right of entity "0", 48 units above the ground
                        // entity.
                        float side = hasflag(flags, 128) ? -1 : hasflag(flags, 256) ? 0 : hasflag(flags, 512) ? 1 : 0;
                        SpawnMarcher(FP.GetEntity("0").x + 128f * side, FP.GetEntity("ground").y - 48f, 0f, "starbomb");
                    }
                }

                public void ClearTimer()
                {
                    boss.bt = 0f;
                }

                /// <summary>
                /// Spawns from a hand when leftorright is set, otherwise from ShotPoint. Flag 32
                /// skips the spawn but keeps the cleanup, and flag 16 keeps the charge state
                /// afterwards.
                /// </summary>
                public void Fire()
                {
                    if (leftorright != null)
                    {
                        if (!hasflag(flags, 32))
                        {
                            // Flag 2097152 picks the left shot point and index -1; without it, the
                            // right point and index 1. This holds whichever hand leftorright is.
                            Vector2 origin = hasflag(flags, 2097152) ? boss.LeftShotPoint : boss.RightShotPoint;
                            // The first matching bit in this order sets the bullet type, and lower
                            // bits are ignored. With no match it is "testbullet".
                            Bullet bullet = new Bullet(origin.X, origin.Y, (Graphic)null,
                                hasflag(flags, 262144) ? "giant_laser" :
                                hasflag(flags, 524288) ? "giant_emberfog" :
                                hasflag(flags, 131072) ? "giant_puke" :
                                hasflag(flags, 65536) ? "giant_tripleshot" :
                                hasflag(flags, 4096) ? "giant_shot" :
                                hasflag(flags, 1048576) ? "giant_rain" :
                                hasflag(flags, 32768) ? "giant_pulsebounce" :
                                hasflag(flags, 512) ? "climber_laserswipe" :
                                hasflag(flags, 67108864) ? "murky_starbranch" :
                                hasflag(flags, 256) ? "giant_raywipe" :
                                hasflag(flags, 128) ? "giant_rayclock" :
                                hasflag(flags, 64) ? "giant_cluster" :
                                hasflag(flags, 1024) ? "giant_knifecircle" :
                                "testbullet");
                            FP.world.add(bullet);
                            bullet.PARENT = leftorright;
                            bullet.index = hasflag(flags, 2097152) ? -1 : 1;
                            // n is 10 with flag 268435456, else 1. Flag 128 then replaces it with
                            // one of the five listed values, chosen at random.
                            bullet.n = hasflag(flags, 268435456) ? 10 : 1;
                            if (hasflag(flags, 128))
                                bullet.n = FP.choose<float>(new float[] { 90f, -90f, 45f, 22.5f, 270f });
                            // Stored so that Update keeps the bullet on that hand's shot point.
                            if (leftorright == boss.LeftHand)
                                boss.lb = bullet;
                            else
                                boss.rb = bullet;
                        }
                        // Clearing Y ends the hand's charge, which the hand frame choice and
                        // CamLerp read.
                        if (!hasflag(flags, 16))
                            leftorright.INDEX.Y = 0f;
                    }
                    else
                    {
                        if (!hasflag(flags, 32))
                        {
                            // Same type chain as for hands, plus three central-only types. The
                            // bullet is parented to E and indexed by the boss's facing, dir.
                            FP.world.add(boss.a = new Bullet(boss.ShotPoint.X, boss.ShotPoint.Y, (Graphic)null,
                                hasflag(flags, 262144) ? "giant_laser" :
                                hasflag(flags, 524288) ? "giant_emberfog" :
                                hasflag(flags, 131072) ? "giant_puke" :
                                hasflag(flags, 65536) ? "giant_tripleshot" :
                                hasflag(flags, 4096) ? "giant_shot" :
                                hasflag(flags, 1048576) ? "giant_rain" :
                                hasflag(flags, 32768) ? "giant_pulsebounce" :
                                hasflag(flags, 512) ? "climber_laserswipe" :
                                hasflag(flags, 67108864) ? "murky_starbranch" :
                                hasflag(flags, 134217728) ? "giant_phasechange" :
                                hasflag(flags, 268435456) ? "murky_starbranch" :
                                hasflag(flags, 256) ? "giant_raywipe" :
                                hasflag(flags, 128) ? "giant_rayclock" :
                                hasflag(flags, 64) ? "giant_cluster" :
                                hasflag(flags, 1024) ? "giant_knifecircle" :
                                hasflag(flags, 536870912) ? "tower_rayarts" :
                                "testbullet"));
                            boss.a.PARENT = boss.E;
                            boss.a.index = (int)boss.dir;
                            boss.a.n = hasflag(flags, 268435456) ? 10 : 1;
                            // Cycles through lasernums. With length 3 the values used are entries
                            // 0, 1, 2, 0… The array must be non-empty or the modulo throws.
                            if (hasflag(flags, 536870912))
                                boss.a.n = boss.lasernums[boss.laserindex++ % boss.lasernums.Length];
                        }
                    }
                    // Runs for hand shots too, so a hand shot also ends any central charge unless
                    // flag 16 is set.
                    if (!hasflag(flags, 16))
                        boss.charge = 0;
                }

                /// <summary>
                /// A hand's charge is tracked in INDEX.Y, and the central charge in boss.charge.
                /// Update reads both.
                /// </summary>
                public void StartCharge()
                {
                    if (leftorright != null)
                        leftorright.INDEX.Y = 1f;
                    else
                        boss.charge = 1;
                }

                public void ResetTimer()
                {
                    boss.bt = 0f;
                }

                /// <summary>
                /// Like ReleaseHandsAndCharge but leaves the central charge running.
                /// </summary>
                public void ReleaseHands()
                {
                    boss.LeftHand.INDEX.Z = 0f;
                    boss.LeftHand.INDEX.X = 0f;
                    boss.RightHand.INDEX.Z = 0f;
                    boss.RightHand.INDEX.X = 0f;
                }

                /// <summary>
                /// Dereferences leftorright, so it must be set. Z = 1 marks the hand as grabbing
                /// for the hand frame and CamLerp.
                /// </summary>
                public void StartGrab()
                {
                    boss.bt = 0f;
                    leftorright.INDEX.Z = 1f;
                }

                /// <summary>
                /// Clearing X as well hands the hand back to idle sway in Update.
                /// </summary>
                public void EndGrab()
                {
                    leftorright.INDEX.Z = 0f;
                    leftorright.INDEX.X = 0f;
                }
            }

            internal sealed partial class BigExplosiveScope
            {
                /// <summary>
                /// Carries an action, its boss, start positions and a depth value; the class has no
                /// behaviour of its own.
                /// </summary>
                public BossAction action;
                public GiantMurkyBoss boss;
                public float maxdepth;
                public Vector2 start;
                public Vector4 bothstart;
            }
        }
    }
}
