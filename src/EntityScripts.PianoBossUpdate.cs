/*
 * Runs a walking boss fight in several phases, with a one-time bonus sequence and procedurally
 * drawn legs. OnHit moves the boss to its next phase and queues that phase's action codes.
 * OnUpdate clamps the player into view and steers the body toward desiredX in timed steps. On each
 * step it pulls the next code from actions into the event list se through populate, and refills
 * actions by Phase when the list is empty. PianoAction's callbacks work on fields they share with
 * the owner: bt is a progress timer, and desiredX and desiredY are the target the steps chase.
 * OnRender animates the legs from jumpdelayghost and movespeed.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Linq;
using Poly2Tri;
using NowherePatrol.Entities;
using System;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        private sealed partial class PianoBoss
        {
            /// <summary>
            /// Handles a hit that should end the current phase. If HP has run out and the bonus is
            /// still available, it first starts the bonus sequence. It then sets HP to 1, so the
            /// phase-advance block below also runs in the same call.
            /// </summary>
            public void OnHit()
            {
                if (E.HP <= 0f && Global.CanBonus && !Global.Bonused)
                {
                    updatehp = false;
                    // The bonus rectangle is centred on plat.x, starts 32 above plat.y, is one
                    // platform wide and three platform heights tall. The DieFunc result divided by
                    // 60 becomes the bonus time.
                    float bonusTime = DieFunc(firstWeakness, FP.getRect(plat.x - plat.width / 2, plat.y - 32f, plat.width, plat.height * 3), 1f, false) / 60f;
                    // The first callback hides the weakness, the body and the platform. The last
                    // one restores them, makes the weakness take bullets again, resumes HP updates
                    // and resets camera speed and ambient bullet speed.
                    initbonus(firstWeakness, bonusTime,
                        () =>
                        {
                            firstWeakness.visible = false;
                            E.visible = false;
                            plat.visible = false;
                        },
                        () => { },
                        () =>
                        {
                            E.visible = true;
                            firstWeakness.visible = plat.visible = true;
                            firstWeakness.IGNOREBULLETS = false;
                            updatehp = true;
                            QueuedState = 0;
                            cam.newspdx = -999f;
                            Bullet.ambientspeed = 0.5f;
                        });
                    // A QueuedState of -1 stops OnUpdate's main behaviour block until the
                    // restoring callback sets it back to 0.
                    QueuedState = -1;
                    charge = 0;
                    firstWeakness.IGNOREBULLETS = true;
                    // Raising MAXHP by one while HP is 1 keeps the HP bar formula below (MAXHP -
                    // Phase) in step with the extra phase the bonus adds.
                    E.HP = 1f;
                    E.MAXHP++;
                    se.Clear();
                    se.AddList(populate(128));
                    // One callback of this 120-long event zeroes bt and another adds half of
                    // World.Elapsed to it each time it runs.
                    se.Add(Events.EasyEvent(120, () => bt = 0f, () => bt += World.Elapsed / 2f, () => { }, false));
                    Global.Bonused = true;
                }
                if (E.HP > 0f)
                {
                    // HP is rebuilt from the phase count rather than from damage. With MAXHP 6 and
                    // Phase 2, for example, HP becomes 4. The weakness mirrors that HP.
                    E.HP = E.MAXHP - Phase;
                    weakness[0].HP = E.HP;
                    weakness[0].INDEX.Z = 0f;
                    // nextPhase captures the value before the rank -1 skip below. In that case the
                    // phase-4 opening list is still queued even though Phase becomes 5 and HP
                    // drops one more.
                    int nextPhase = ++Phase;
                    if (Phase == 4 && Global.RANK == -1f)
                    {
                        Phase++;
                        E.HP--;
                    }
                    // PhaseChange runs on a short alarm and not inline. Clearing se and the queue
                    // leaves the new phase starting from an empty action list plus the opening
                    // codes picked below.
                    Alarm.add(() => PhaseChange(true, (Entity)null), 0.01f);
                    se.Clear();
                    QueuedState = 0;
                    state = "moving";
                    actions.Clear();
                    switch (nextPhase)
                    {
                        case 2:
                            // The opening sequence of phase 2 is longer only when RANK is exactly
                            // 1.
                            if (Global.RANK != 1f)
                                actions.AddRange(FP.array<int>(new int[] { 128 }));
                            else
                                actions.AddRange(FP.array<int>(new int[] { 2560, 1040, 1040, 128 }));
                            break;
                        case 3:
                            actions.AddRange(FP.array<int>(new int[] { 128, 1, 1, 1 }));
                            break;
                        case 4:
                            actions.AddRange(FP.array<int>(new int[] { 2560, 129 }));
                            break;
                        case 5:
                            actions.AddRange(FP.array<int>(new int[] { 128, 2560, 8208, 8208, 8208, 5, 5 }));
                            break;
                    }
                }
            }

            /// <summary>
            /// Updates the boss once per frame. The main block runs only while HP is above zero,
            /// the boss is activated and no bonus is in progress (QueuedState -1).
            /// </summary>
            public void OnUpdate(Entity entity)
            {
                E.DMGMODIFIER = Phase == 3 ? 1.5f : 1f;
                // Walk speed follows the phase, capped at 5: Phase 3 gives 3 and Phase 5 gives 5.
                // It is left alone while codes 8, 7, 6 or 128 are queued, or while HP updates are
                // paused.
                if (Phase != 0 && !FP.anyof<int>(QueuedState, new int[] { 8, 7, 6, 128 }) && updatehp)
                    walkspeed = Math.Min(5, Phase);
                // The camera is looked up by its "CAM" label on the first frame that finds it.
                // Ambient bullet speed follows its horizontal speed only once it is found.
                if (cam == null)
                    cam = FP.GetEntity("CAM") as CameraLock;
                else
                    Bullet.ambientspeed = cam.speed.X;
                // While updatehp is false (during the bonus) the bar shows zero HP but keeps the
                // phase and maximum.
                if (updatehp)
                    SetBossHP(E.HP, Phase, E.MAXHP);
                else
                    SetBossHP(0f, Phase, E.MAXHP);
                // The post-decrement loop runs the body for index 1 and then 0. It pins both
                // weakness entries 38 pixels above the platform at its x.
                int index = 2;
                while (index-- > 0)
                {
                    weakness[index].x = plat.x;
                    weakness[index].y = plat.y - 32f - 6f;
                    weakness[index].debugDraw = true;
                }
                E.collidable = activated;
                // percent is the fraction of HP lost and inversepercent the fraction left. HP 2 of
                // 8 gives 0.75 and 0.25.
                percent = FP.lerp(1f, 0f, (float)E.HP / E.MAXHP);
                inversepercent = FP.lerp(0f, 1f, (float)E.HP / E.MAXHP);
                t++;
                p.SecondCenter = true;
                Player.SecondCameraPos = E.Position + new Vector2(-dir * 32f, 0f);
                if (E.HP > 0f && activated && QueuedState != -1)
                {
                    if (p.moved)
                    {
                        // Pulls the player back into the 320 by 180 camera window in 16-pixel
                        // horizontal and 24-pixel vertical steps. The sign term makes each step
                        // move toward the window: a player left of it gets step -1 and so moves
                        // right.
                        while (p.x > Game1.cam.UnCentered.X + 320f || p.x < Game1.cam.UnCentered.X)
                        {
                            int step = -FP.sign(Game1.cam.UnCentered.X - p.x);
                            p.x -= 16 * step;
                        }
                        while (p.y > Game1.cam.UnCentered.Y + 180f || p.y < Game1.cam.UnCentered.Y)
                        {
                            int step = -FP.sign(Game1.cam.UnCentered.Y - p.y);
                            p.y -= 24 * step;
                        }
                    }
                    // The loop runs 1 to 3 times (percent 0 gives 1, 0.5 gives 2, 1 gives 3).
                    // Below half HP each pass emits smoke only on frames where Scene.t divides by
                    // floor(5 + inversepercent*5), for example every 7th frame at inversepercent
                    // 0.4.
                    int puffs = 1 + (int)Math.Floor(2f * percent);
                    while (puffs-- > 0)
                    {
                        if (E.HP < E.MAXHP / 2f && Scene.t % Math.Floor(5f + inversepercent * 5f) == 0d && state != "dying" && updatehp)
                        {
                            Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { plat.x + FP.randrange((uint)(w / 2f), false), plat.y - 64f, 1.25f + FP.randrange(25u, false) * 0.01f, 90 - FP.randrange(22u, false), 60f }), FX.SmokeMediumAnim, true);
                        }
                    }
                    // Below a quarter HP the body blinks every floor(10 + inversepercent*20)
                    // frames, so it blinks more often as HP falls.
                    if (E.HP < E.MAXHP / 4f && Scene.t % Math.Floor(10f + inversepercent * 20f) == 0d && state != "dying")
                    {
                        E.blink = 2f;
                    }
                    if (E.HP < E.MAXHP / 2f)
                    {
                        // Below half HP the local timer t runs faster, by up to 10 extra per frame
                        // as percent approaches 1.
                        t += 10f * Math.Min(1f, percent);
                    }
                    // Keeps the most recent shot attached to the first weakness while that bullet
                    // still exists.
                    if (a != null && !a.remove)
                    {
                        a.x = weakness[0].x;
                        a.y = weakness[0].y;
                    }
                    weakness[0].interuptable = true;
                    if (!E.onGround)
                        E.spd.Y = FP.approach(E.spd.Y, 8f, grv);
                    E.spd.X = FP.approach(E.spd.X, 0f, 0.1f);
                    // The jump countdown is set to 120 when the player is above the boss. It is
                    // set only from zero, and the end of this block counts it down by 1 per frame.
                    if (FP.sign(Scene.player.y + 8f - E.y) == -1 && jump == 0f)
                    {
                        jump = 120f;
                    }
                    // The body itself ignores bullets and is not a hazard; bullet exposure is
                    // toggled on the weakness entries instead.
                    E.IGNOREBULLETS = true;
                    E.ishazard = false;
                    E.type = CollideType.reactor;
                    E.img.visible = false;
                    dir = FP.sign(p.x - (E.x + E.levelWidth / 2f));
                    // A step happens when jumpdelay, which grows by walkspeed each moving frame,
                    // reaches 60*amnt. With amnt 1 and walkspeed 4 that is every 15 frames.
                    // jumpdelayghost wraps at twice that threshold and drives the leg cycle in
                    // OnRender.
                    if (E.onGround && jumpdelay >= 60f * amnt)
                    {
                        jumpdelay = 0f;
                        if (jumpdelayghost >= 60f * amnt * 2f)
                            jumpdelayghost = 0f;
                        if (state == "")
                            state = "moving";
                        float targetX = desiredX;
                        float distance = FP.distance(E.x + E.levelWidth / 2, E.y, cam.x + targetX, E.y);
                        // The step speed grows with distance and is biased by maxrotate. At
                        // distance 100, sign 1 and maxrotate 0 it is 5. The distance is measured
                        // from the body centre, but the sign comes from E.x.
                        E.spd.X = (FP.sign(cam.x + targetX - E.x) + maxrotate * -0.05f) * distance * 0.05f;
                        movespeed = E.spd.X;
                        // Dequeues one code only when nothing is queued. The trailing one-length
                        // event sets QueuedState back to 0 after the code's populated events,
                        // which lets a later step dequeue the next code.
                        if (actions.Count > 0 && QueuedState == 0)
                        {
                            QueuedState = actions.First();
                            se.AddList(populate(QueuedState));
                            actions.RemoveAt(0);
                            se.Add(Events.EasyEvent(1, null, null, () => QueuedState = 0, false));
                        }
                        else if (actions.Count == 0 && QueuedState == 0)
                        {
                            // An empty list is refilled with the current phase's loop. Phase 5
                            // ends on a random pick of 6, 8 or 7 each time it refills.
                            switch (Phase)
                            {
                                case 0:
                                    actions.AddRange(FP.array<int>(new int[] { 1048576 }));
                                    break;
                                case 1:
                                    if (Global.RANK != 1f)
                                        actions.AddRange(FP.array<int>(new int[] { 1, 1056, 1056, 3, 3, 1056, 1056, 1, 3, 2080, 3, 2080, 6, 2080, 128 }));
                                    else
                                        actions.AddRange(FP.array<int>(new int[] { 1, 1056, 1056, 3, 3, 1056, 1056, 1, 3, 2080, 3, 2080, 6, 1040, 1040, 4, 1040, 1040, 128 }));
                                    break;
                                case 2:
                                    actions.AddRange(FP.array<int>(new int[] { 2064, 3, 32800, 3, 3, 3, 32800, 3, 3, 5, 32800, 5, 32800 }));
                                    break;
                                case 3:
                                    actions.AddRange(FP.array<int>(new int[] { 4128, 5, 3, 3, 1040, 1, 4128, 5, 3, 3, 1040, 1, 4128, 5, 1040, 1040, 5, 5, 3, 2, 2, 4, 2 }));
                                    break;
                                case 4:
                                    actions.AddRange(FP.array<int>(new int[] { 6, 64, 3, 64, 8, 64, 3, 64 }));
                                    break;
                                case 5:
                                    actions.AddRange(FP.array<int>(new int[]
                                    {
                                        1536, 1, 2560, 3, 262176, 8, 262176, 7, 262176, 6,
                                        262176, 3, 2, 5, 3, 131104, 3, 8, 131104, 5,
                                        262176, 7, 262176, 6, 262176, 5, 3, 131104, 5, 128,
                                        131104, 4112, 4112, 4112, 5, FP.choose<int>(new int[] { 6, 8, 7 }), 131104
                                    }));
                                    break;
                            }
                        }
                    }
                    if (jump > 0f)
                        jump = FP.approach(jump, 0f, 1f);
                }
                // Runs once on activation. Presetting both delays to 1200 makes the first step
                // check pass at once whenever 60*amnt is at most 1200, and se is started as
                // persistent.
                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 1200f;
                    jumpdelayghost = 1200f;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }
                if (state == "moving" && updatehp)
                {
                    jumpdelay += walkspeed;
                    jumpdelayghost += walkspeed;
                }
                // An inactive boss is drawn at half alpha on layer -2, cannot collide and does not
                // move.
                if (!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }
                prevx = E.x;
            }

            /// <summary>
            /// Draws two legs, each as two foot sprites half a cycle apart. Both are timed by
            /// jumpdelayghost over a cycle of 120*amnt frames. With amnt 1 and jumpdelayghost 30,
            /// step 0 is a quarter of the way into the cycle.
            /// </summary>
            public void OnRender(SpriteBatch T)
            {
                int leg = 2;
                while (leg-- > 0)
                {
                    float cycle = 60f * amnt * 2f;
                    float spacing = w;
                    // Stride is eased 30% toward eight times the current step speed. This line
                    // sits in the leg loop, so it is applied twice per render.
                    float stride = walkspeedapproach = FP.lerp(walkspeedapproach, Math.Abs(movespeed * 8f), 0.3f);
                    float liftOffset = -5f * amnt;
                    float swingOffset = 0f;
                    for (int step = 0; step < 2; step++)
                    {
                        float stepOffset = step * 60f * amnt;
                        float hipShift = step == 0 ? 16f : 32f;
                        // The cycle position is eased with cubeOut and mapped onto -π..π. The lift
                        // phase trails the swing phase by 5*amnt frames, so the foot rises
                        // slightly out of step with its swing.
                        float swingPhase = FP.lerp(-MathHelper.Pi, MathHelper.Pi, Easing.cubeOut(FP.lerp(0f, 1f, FP.mod(jumpdelayghost + stepOffset + swingOffset, cycle) / cycle)));
                        float liftPhase = FP.lerp(-MathHelper.Pi, MathHelper.Pi, Easing.cubeOut(FP.lerp(0f, 1f, FP.mod(jumpdelayghost + stepOffset + liftOffset, cycle) / cycle)));
                        float swing = (float)Math.Sin(swingPhase) * stride;
                        float lift = (float)Math.Cos(liftPhase) * stride;
                        Vector2 hip = new Vector2(E.x, plat.y + 16f) - new Vector2(w / 2f + 4f, h);
                        // The foot sits 16 to 32 pixels below the hip row, depending on lift, and
                        // swings horizontally by the sine of its phase.
                        Vector2 footPos = hip + new Vector2(swing, E.y - hip.Y + MathHelper.Clamp(32f - lift, 16f, 32f));
                        hip.X += leg * spacing + hipShift;
                        footPos.X += leg * spacing + 16f;
                        float midX = FP.lerp(firstWeakness.x, footPos.X, 0.5f);
                        foot.x = midX;
                        foot.y = hip.Y;
                        // The sprite sits midway between the weakness and the foot, turned toward
                        // a point a quarter of the way back from the foot. The factor -0.017453292
                        // converts degrees to radians and flips the direction.
                        foot.angle = (FP.angle(midX, firstWeakness.y, FP.lerp(footPos.X, firstWeakness.x, 0.25f), footPos.Y) + 90f) * -0.017453292f;
                        // The vertical scale stretches by one unit per 16 pixels of hip-to-foot
                        // drop. It is capped so the sprite cannot reach past groundy.
                        foot.scaleY = FP.clamp(1f + (footPos.Y - 14f - (hip.Y - 4f)) / 16f, 0f, (groundy - hip.Y) / 16f);
                        foot.render(T);
                    }
                }
            }

            /// <summary>
            /// Holds the callbacks for one action, with flags and movefactor that change its
            /// behaviour. Most callbacks edit the owner's bt, desiredX, desiredY and weakness
            /// exposure, which OnUpdate then acts on.
            /// </summary>
            internal sealed class PianoAction
            {
                public EntityScripts.PianoBoss owner;
                public int movefactor;
                public int flags;

                public void StartRecenter()
                {
                    owner.bt = 0f;
                    // Snaps the body to the camera-relative target and records the current target
                    // as the start point for the next interpolation.
                    owner.E.x = owner.cam.x + owner.desiredX;
                    owner.E.startX = owner.desiredX;
                    owner.E.startY = owner.desiredY;
                }

                public void NextPhase()
                {
                    owner.Phase++;
                }

                public void ResetTimer()
                {
                    owner.bt = 0f;
                }

                public void AdvanceTimer()
                {
                    owner.bt += World.Elapsed * 1f;
                }

                public void ExposeWeakness()
                {
                    owner.weakness[0].IGNOREBULLETS = false;
                }

                public void ShieldWeaknessByFlag()
                {
                    // The weakness ignores bullets exactly when flag 1024 is set and is exposed
                    // otherwise.
                    owner.weakness[0].IGNOREBULLETS = hasflag(flags, 1024);
                }

                public void ResetCrashTimer()
                {
                    owner.bt = 0f;
                }

                public void Crash()
                {
                    Sound.impactheavy.Play();
                    FP.world.add(new Bullet(owner.E.x + 16f, 16f, (Graphic)null, "piano_crash"));
                    // The shake uses chargemax as its third component.
                    Scene.DoShake = new Vector3(3f, 4f, chargemax);
                }

                public void ResetChargeTimer()
                {
                    owner.bt = 0f;
                }

                public void SlowWalk()
                {
                    owner.walkspeed = 2f;
                }

                public void StartCharge()
                {
                    owner.bt = 0f;
                    owner.weakness.First().INDEX.Z = 1f;
                    // With flag 16384 a warning appears below the body in both horizontal
                    // directions, 0 and 180 degrees.
                    if (hasflag(flags, 16384))
                    {
                        Warn(owner.E.x, owner.E.y + 32f, 0f, 16f, false, false, false);
                        Warn(owner.E.x, owner.E.y + 32f, 180f, 16f, false, false, false);
                    }
                }

                public void ConvertCharge()
                {
                    convert(ref owner.shotcharge, chargemax);
                }

                public void FireShot()
                {
                    ShotSmoke smoke = new ShotSmoke();
                    smoke.attack = this;
                    smoke.owner = owner;
                    owner.bt = 0f;
                    smoke.wek = owner.weakness[0];
                    smoke.wek.INDEX.Z = 0f;
                    // The first matching flag in this chain wins. Flags holding both 4096 and 2048
                    // give piano_tripleflange, and no listed flag gives testbullet.
                    string pattern = hasflag(flags, 1024) ? "piano_halfcircle"
                        : hasflag(flags, 4096) ? "piano_tripleflange"
                        : hasflag(flags, 2048) ? "piano_undershot"
                        : hasflag(flags, 8192) ? "piano_waveswipe"
                        : hasflag(flags, 16384) ? "piano_floorring"
                        : hasflag(flags, 32768) ? "piano_hearttrack"
                        : hasflag(flags, 131072) ? "piano_heartswim"
                        : hasflag(flags, 65536) ? "piano_rayring"
                        : hasflag(flags, 262144) ? "piano_knifesmoke"
                        : "testbullet";
                    // The shot spawns at the weakness, is parented to it, takes the facing
                    // direction as its index, and is kept in owner.a so OnUpdate can keep it
                    // attached.
                    FP.world.add(owner.a = new Bullet(smoke.wek.INDEX.X, smoke.wek.INDEX.Y, (Graphic)null, pattern));
                    owner.a.PARENT = smoke.wek;
                    owner.a.index = (int)owner.dir;
                    // Schedules 2 to 4 smoke puffs. With 3 puffs the loop sees 2, 1, 0, giving
                    // delays of 0.3, 0.2 and 0.1. Each puff reads the weakness position when it
                    // fires.
                    int puffs = 2 + FP.rand(3u);
                    while (puffs-- > 0)
                    {
                        Alarm.add(new Action(smoke.EmitSmoke), 0.1f + puffs * 0.1f);
                    }
                }

                public void SpawnAttack()
                {
                    float x = owner.E.x;
                    float y = owner.E.y;
                    Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { x + FP.randrange(16u, false), y + FP.randrange(8u, false), 0.5f, FP.rand(360u), 60f }), FX.SmokeShortAnim, true);
                    owner.s *= -1;
                    ScriptFoe weak = owner.weakness[0];
                    // Unlike FireShot these flag checks are independent, so one action can spawn
                    // several kinds of foe. Marchers alternate sides of the screen centre because
                    // spawndir flips each time.
                    if (hasflag(flags, 1024))
                    {
                        SpawnMarcher(owner.cam.x + Game1.HALFWIDTH + Game1.HALFWIDTH / 1.25f * owner.spawndir, owner.E.y + owner.E.levelHeight - 48f, 0f, "tri");
                        owner.spawndir *= -1;
                    }
                    if (hasflag(flags, 8192))
                    {
                        SpawnMissile(weak.INDEX.X, weak.INDEX.Y, FP.choose<float>(new float[] { 180f, 0f }), "tri");
                    }
                    if (hasflag(flags, 4096))
                    {
                        SpawnMagnet(weak.INDEX.X, weak.INDEX.Y, "tri");
                    }
                    if (hasflag(flags, 2048))
                    {
                        // Two lasers face 180 and 0 degrees. In phase 2 they start 32 pixels
                        // outside the "R" and "L" entities and 64 lower. Otherwise they start 14
                        // above the weakness.
                        ScriptFoe laser = new ScriptFoe(owner.Phase == 2 ? FP.GetEntity("R").x + 32f : weak.INDEX.X, owner.Phase == 2 ? weak.INDEX.Y - 14f + 64f : weak.INDEX.Y - 14f);
                        laser.label = "PIANOLASER";
                        laser.levelWidth = 32;
                        laser.levelHeight = 32;
                        laser.INDEX.X = 180f;
                        owner.E.INDEX.Y = owner.Phase;
                        laser.parent = owner.weakness[0];
                        FP.world.add(laser);
                        laser = new ScriptFoe(owner.Phase == 2 ? FP.GetEntity("L").x - 32f : weak.INDEX.X, owner.Phase == 2 ? weak.INDEX.Y - 14f + 64f : weak.INDEX.Y - 14f);
                        laser.label = "PIANOLASER";
                        laser.levelWidth = 32;
                        laser.levelHeight = 32;
                        laser.INDEX.X = 0f;
                        owner.E.INDEX.Y = owner.Phase;
                        laser.parent = owner.weakness[0];
                        FP.world.add(laser);
                    }
                }

                public void BeginMove()
                {
                    owner.bt = 0f;
                    owner.E.startX = owner.desiredX;
                }

                public void BeginReturn()
                {
                    // The weakness is shielded while the body returns and is exposed again by
                    // EndReturn.
                    owner.weakness[0].IGNOREBULLETS = true;
                    owner.bt = 0f;
                    owner.E.startX = owner.desiredX;
                    owner.E.startY = owner.desiredY;
                }

                public void ReturnToCenter()
                {
                    owner.walkspeed = 4f;
                    owner.bt += World.Elapsed;
                    // Here bt advances by the whole World.Elapsed, unlike the side moves that
                    // divide by movefactor, while desiredY also eases to 0.
                    owner.desiredX = FP.lerp(owner.E.startX, Game1.WIDTH / 2 + 32, owner.bt);
                    owner.desiredY = FP.lerp(owner.E.startY, 0f, owner.bt);
                }

                public void EndReturn()
                {
                    owner.weakness[0].IGNOREBULLETS = false;
                }

                public void BeginMoveLeft()
                {
                    owner.bt = 0f;
                    owner.E.startX = owner.desiredX;
                }

                public void MoveLeft()
                {
                    owner.walkspeed = 4f;
                    // A larger movefactor slows the move: with movefactor 2 bt grows half as fast.
                    // For a width of 300 the left target is 150 - 100 + 32 = 82.
                    owner.bt += World.Elapsed / movefactor;
                    owner.desiredX = FP.lerp(owner.E.startX, Game1.WIDTH / 2 - Game1.WIDTH / 3 + 32, owner.bt);
                }

                public void SnapLeft()
                {
                    owner.desiredX = Game1.WIDTH / 2 - Game1.WIDTH / 3 + 32;
                }

                public void BeginMoveCenter()
                {
                    owner.bt = 0f;
                    owner.E.startX = owner.desiredX;
                }

                public void MoveCenter()
                {
                    owner.walkspeed = 4f;
                    owner.bt += World.Elapsed / movefactor;
                    // For a width of 300 the centre target is 182. The Snap methods jump straight
                    // to these targets without interpolation.
                    owner.desiredX = FP.lerp(owner.E.startX, Game1.WIDTH / 2 + 32, owner.bt);
                }

                public void SnapCenter()
                {
                    owner.desiredX = Game1.WIDTH / 2 + 32;
                }

                public void BeginMoveRight()
                {
                    owner.bt = 0f;
                    owner.E.startX = owner.desiredX;
                }

                public void MoveRight()
                {
                    owner.walkspeed = 4f;
                    owner.bt += World.Elapsed / movefactor;
                    // For a width of 300 the right target is 282.
                    owner.desiredX = FP.lerp(owner.E.startX, Game1.WIDTH / 2 + Game1.WIDTH / 3 + 32, owner.bt);
                }

                public void SnapRight()
                {
                    owner.desiredX = Game1.WIDTH / 2 + Game1.WIDTH / 3 + 32;
                }

                /// <summary>
                /// The vertical begin methods only reset bt and record desiredY as the start for a
                /// later vertical interpolation.
                /// </summary>
                public void BeginVerticalMove()
                {
                    owner.bt = 0f;
                    owner.E.startY = owner.desiredY;
                }

                public void BeginVerticalReturn()
                {
                    owner.bt = 0f;
                    owner.E.startY = owner.desiredY;
                }

                /// <summary>
                /// Bundles the action, owner and weakness so each delayed puff scheduled by
                /// FireShot can read the weakness position when it runs.
                /// </summary>
                internal sealed class ShotSmoke
                {
                    public EntityScripts.PianoBoss.PianoAction attack;
                    public EntityScripts.PianoBoss owner;
                    public ScriptFoe wek;

                    public void EmitSmoke()
                    {
                        float x = wek.INDEX.X;
                        float y = wek.INDEX.Y;
                        // Each call emits one or two pairs of a spreading smoke puff and a small
                        // flash around the weakness.
                        int count = 1 + FP.rand(2u);
                        while (count-- > 0)
                        {
                            Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { x + FP.randrange(16u, false), y + FP.randrange(8u, false), 0.5f, FP.rand(360u), 60f }), FX.SmokeShortAnim, true);
                            Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { x + FP.randrange(4u, false), y + FP.randrange(4u, false), 0f, 0f, 15f }), FX.FlashAnim, true);
                        }
                    }
                }
            }

            internal sealed partial class OutswingScope
            {
                public EntityScripts.PianoBoss.PianoAction attack;
                public EntityScripts.PianoBoss owner;
                public int waiter;
            }
        }
    }
}
