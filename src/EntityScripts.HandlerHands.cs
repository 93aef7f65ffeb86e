/*
 * Drives the boss's hand cannons and the scripted steps that move, aim and fire them. CreateHand
 * builds each hand as a ScriptFoe whose closures keep it orbiting the boss at handradius, turn it
 * toward handangle while aiming is on, show a charge warning while INDEX.Z is set, and carry its
 * current bullet along. The other methods queue SceneEvents on se that tween the shared fields
 * handradius, handangle, angspeed, angdir, desiredX and desiredY, or set the hands' INDEX values
 * and spawn bullets, each choosing its behaviour from bits in an int flags word. Several tweens
 * share the bt field and reset it in their start action, so two running at once would disturb each
 * other. PopulateHands, NextPhase and Die cover the first phase's packed actions, advancing a
 * phase and death.
 */
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Entities;
using System;
using System.Collections.Generic;

namespace NowherePatrol
{
    public partial class EntityScripts
    {
        private sealed partial class Boss
        {
        // Rate of the hand blends below: c(basetimer) finishes them in 45 frames.
        public int basetimer = 45;

        /// <summary>
        /// Builds one hand. The locals mask, cangle, offset and _shotcharge are captured by the
        /// closures below, so each hand keeps its own copy of them for its whole life.
        /// </summary>
        Entity CreateHand(int index, float x, float y)
        {
            Polygon mask;
            // The mask is kept in a local so the update script can rotate the hitbox every frame.
            var ca = new ScriptFoe(x, y, mask: mask = Polygon.Square(64, 32, -32, -16))
            {
                label = "manual",
            };
            

            // Starts one percent of the way from 270 toward 180 degrees, so a hand that never aims
            // keeps nearly 270.
            float cangle = FP.LerpAngle(270, 180, 0.01f);

            // Only index 1 gets +1. Index 0 and any other index get -1, which adds 180 degrees to
            // the placement angle and shifts the wobble phase.
            int offset = index == 1 ? 1 : -1;
            
            // Drawn one layer above the boss body.
            ca.layer = E.layer + 1;

            // Indices up to 2 get 64/48 (about 1.33) HP, and higher indices get 72/48 (1.5).
            ca.HP = index <= 2 ? 64 / 48f : 72 / 48f;
            float _shotcharge = 0;

            ca.interuptable = true;
            // Only index 0 reacts. While no state is queued, any damage of any amount queues state
            // 2 and destroys that hand outright. Other hands do nothing here.
            ca.damagedscript = (amt) =>
            {
                if (!ca.QueuedState.HasValue && index == 0)
                {
                    ca.QueuedState = 2;
                    ca.HP = 0;
                    ca.destroy();
                }
            };
            // Runs each update. It places the hand, turns it, handles the charge, moves its bullet
            // and sets whether bullets hit it.
            ca.PreUpdateScript = (__E) =>
            {
                // hidelefthand only affects index 0. At 1 the hand is parked one hand-height above
                // the camera's top edge, at 2 it glides back, and other nonzero values leave it
                // where it is. The orbit point is the boss center plus handradius along the
                // placement angle, plus a radius-4 circle driven by Scene.t whose phase differs by
                // 180 degrees between sides.
                if (index == 0 && hidelefthand != 0)
                {
                    if (hidelefthand == 1)
                        ca.Position = new Vector2(cam.x + 64,
                           cam.y - ca.height);

                    // Covers 10% of the remaining distance per update toward the same orbit point
                    // the normal branch snaps to.
                    if (hidelefthand == 2)
                        ca.Position = FP.lerp(ca.Position, E.Center + FP.Direction(cangle + (offset == -1? 180 : 0), handradius) + FP.Direction(Scene.t + 90 * offset, 4), 0.1f);
                }
                else
                    ca.Position = E.Center + FP.Direction(cangle + (offset == -1? 180 : 0), handradius) + FP.Direction(Scene.t + 90 * offset, 4);
                

                // Aiming is on only while INDEX.X is 1. The angle then closes 10% of its gap to
                // handangle each update; otherwise it holds.
                if (ca.INDEX.X == 1)
                    cangle = FP.LerpAngle(cangle, handangle, 0.1f);

                
                // The hitbox turns with the hand, kept 90 degrees ahead of cangle.
                mask.angle = cangle + 90;
                // INDEX.Z works as the charge switch. At 0 the warning charge drains toward zero
                // by World.Elapsed per update; otherwise convert works on it with chargemax.
                if (ca.INDEX.Z == 0)
                    _shotcharge = FP.approach(_shotcharge, 0, World.Elapsed);
                else
                    convert(ref _shotcharge, chargemax);
                // INDEX.Y is the firing angle. For either side it is 180 degrees from the angle
                // used to place the hand, because the +180 goes to the opposite offset here.
                ca.INDEX.Y = cangle + (offset == 1 ? 180 : 0);
                // The hand's current bullet is kept at the hand's center each update. Index -2
                // marks a bullet aimed at the player when fired, and its angle is left unchanged.
                if (bullets != null && bullets[index] != null)
                {
                    var b = bullets[index];
                    b.x = ca.cX;
                    b.y = ca.cY;
                    if (b.index != -2)
                        b.angle = ca.INDEX.Y;
                }

                // && binds before ||. The hand ignores bullets while the left hand is parked, or
                // while it was hidden on the previous update, because visible is copied from the
                // boss only after this test.
                if (index == 0 && hidelefthand == 1 || (!ca.visible))
                    ca.IGNOREBULLETS = true;
                else
                    ca.IGNOREBULLETS = false;

                // Visibility follows the boss, so hiding the boss hides the hands at once and
                // makes them ignore bullets one update later.
                ca.visible = E.visible;

            };
            // body, eye and iris are sprites shared by every hand, so each of their properties is
            // set again before this hand draws.
            ca.RenderScript = (T) =>
           {
               body.shader = ca.shader;
               body.x = ca.cX;
               body.y = ca.cY;
               // Converts degrees to radians and negates the result. It uses the same angle that
               // places the hand.
               body.angle = (cangle + (offset == -1 ? 180 : 0)) * (-MathHelper.Pi / 180f);
               body.render(T);

               // Leaves an afterimage every second frame, and none while the game is paused.
               if (!Scene.PAUSE && Scene.t % 2 == 0)
                   Scene.BackAfterimages.Add(body, 0.05f, true);

               eye.x = ca.x;
               eye.y = ca.y;
               eye.render(T);

               // The iris is placed by FP.anchorTo with the player's center, the hand's center and
               // 6, so it shifts as the player moves while the eye stays at the hand's x,y.
               var ap = FP.anchorTo(p.Center, ca.Center, 6);
               iris.x = ap.X;
               iris.y = ap.Y;
               iris.render(T);

               // Draws the warning for this hand's current charge. The boss's charge circle stays
               // hidden while the hands draw.
               Scene.ShotWarn(ca.Center, _shotcharge, 1.5f, T);
               chargecircle.visible = false;
           };



            return ca;
        }
        #region Phase1 Stuff
        /// <summary>
        /// Turns one packed action value into the events that carry it out, or returns null when no
        /// case matches. Bits 20, 21 and 22 pick the action in that priority, and the whole value
        /// stays in flags as options. 1&lt;&lt;23 and the wait codes 1 to 4 match only when the
        /// value equals them exactly.
        /// </summary>
        public SceneEvent[] PopulateHands(int toreturn)
        {
            SceneEvent[] ctoreturn = null;
            int flags = toreturn;
            // Example: 1<<21 | 1<<20 resolves to 1<<20, while 1<<23 | 16 keeps its raw value and
            // matches no case.
            toreturn =
                hasflag(toreturn, 1 << 20) ? 1 << 20 :
                hasflag(toreturn, 1 << 21) ? 1 << 21 :
                hasflag(toreturn, 1 << 22) ? 1 << 22 :
                toreturn;
            switch (toreturn)
            {
                // Aim, then fire. The cannon bits pick cannons: the start action turns their
                // aiming on, and the end action fires one bullet from each.
                case 1 << 21:
                    {
                        int i = 0;
                        // Bits 1 to 5 are read, but only slots 0 and 1 (values 2 and 4) are
                        // checked below. Values 8, 16 and 32 also act as bullet options.
                        int[] prequeue = new int[] { -1, -1, -1, -1, -1 };
                        var cannonfire = false;
                        while (i < 5)
                        {
                            if ((flags & (1 << (1 + i))) != 0)
                                prequeue[i] = 1;

                            i++;
                        }
                        // Length is 1 with bit 26 set, else 120 with bit 25, else 45.
                        ctoreturn = FP.array(Events.EasyEvent(hasflag(flags, 67108864) ? 1: hasflag(flags, 33554432)? 120: 45,
                            () =>
                        {
                            int n = 0;
                            while (n < 2)
                            {
                                if (prequeue[n] == -1)
                                {
                                    n++;
                                    continue;
                                }
                                var c = cannons[n];
                                c.INDEX.X = 1;
                                n++;
                            }

                        }, null, () =>
                        {

                            int n = 0;
                            while (n < 2)
                            {
                                if (prequeue[n] == -1)
                                {
                                    n++;
                                    continue;
                                }
                                var c = cannons[n];
                                // The first flag test that passes, in the order written, picks the
                                // pattern, with testbullet as the fallback. The bullet goes into
                                // slot bullets[n], which the hand with index n moves along each
                                // update. Option 4096 aims at the player and marks index -2;
                                // otherwise 16 gives 45, 32 gives 90, else dir.
                                bullets[n] = new Bullet(c.x, c.y, null, hasflag(flags, 48) ? "handlord_heartcross" :
                            hasflag(flags, 64) ? "handlord_pulseblast" :
                            hasflag(flags, 128) ? "handlord_rayreflect" :
                            hasflag(flags, 256) ? "handlord_raytri" :
                            hasflag(flags, 512) ? "handlord_ringcycle" :
                            hasflag(flags, 8) ? "handlord_shot" :
                                              hasflag(flags, 1024) ? "handlord_swipe" :
                                              hasflag(flags, 2048) ? "handlord_swipefast" :
                                              "testbullet")
                                {
                                    PARENT = c,
                                    angle = hasflag(flags, 4096) ? FP.angle(c.Center, p.Center) : c.INDEX.Y,
                                    index = hasflag(flags, 16) ? 45 :
                                    hasflag(flags, 32)? 90 :
                                    hasflag(flags, 4096)? -2 :
                                    (int)dir,
                                };
                                // Stops this cannon's charge, so its warning drains away.
                                c.INDEX.Z = 0;

                                FP.world.add(bullets[n]);
                                n++;
                            }
                        }, false));
                    }
                    break;

                // Only starts charging. Selected cannons get INDEX.Z = 1, and when no cannon bit
                // is set, the boss's own charge is set to 10 instead.
                case 1 << 22:
                    {
                        int i = 0;
                        int[] prequeue = new int[] { -1, -1, -1, -1, -1 };
                        while (i < 5)
                        {
                            if ((flags & 1 << 1 + i) != 0)
                            {
                                prequeue[i] = 1;
                                Console.WriteLine(prequeue[i]);
                            }
                            i++;
                        }
                        ctoreturn = FP.array(Events.EasyEvent(1, () =>
                        {
                            var cannonfire = false;
                            var n = 0;
                            while (n < 2)
                            {
                                if (prequeue[n] == -1)
                                {
                                    n++;
                                    continue;
                                }
                                cannonfire = true;
                                var c = cannons[n];
                                c.INDEX.Z = 1;
                                n++;
                            }
                            if(!cannonfire)
                            charge = 10;

                        }, null, null, false));
                    }
                    break;

                // Over a length of 180, the hand radius closes World.Elapsed * 3 of its remaining
                // gap each update. The target is 90 with value 32, 64 with value 16, else 32, so
                // the change slows as it nears the target.
                case 1 << 23:
                    {
                        float start = 0;


                        ctoreturn = FP.array(Events.EasyEvent(180, () =>
                        {
                            start = handradius;
                        }, () =>
                        {
                            handradius = FP.lerp(handradius,
                            hasflag(flags, 32) ? 90 :
                            hasflag(flags, 16) ? 64 :
                            32,
                            World.Elapsed * 3);
                        }, null, false));
                    }
                    break;
                // Ends the phase. With the 4096 + 8192 option, the start calls PhaseChange(false)
                // and every update throws two smoke bursts near the boss center at 45 and 90
                // degrees, with no end action. Otherwise PhaseChange(false) runs at the start and
                // on every update, and the end action moves to the next phase.
                case 1 << 20:
                    {
                        var starty = 0f;
                        var endy = 0f;
                        var startx = 0f;
                        var endx = 0f;
                        System.Action move = null;
                        System.Action wait = null;
                        // Length is 180 with bit 25 set, else 30.
                        if (hasflag(flags, 4096 + 8192))
                        {
                            ctoreturn = FP.array(Events.EasyEvent(hasflag(flags, 33554432) ? 180 : 30,
                                move ?? (move = () =>
                                {
                                    PhaseChange(false);
                                }),
                                wait ?? (wait = () =>
                                {
                                    var offset = 0;
                                    for (int i = 0; i < 2; i++)
                                    {
                                        Scene.Emit.play(FX.Angular,
                                            FP.array(E.x + E.levelWidth / 2 + FP.randrange(32, false),
                                            E.y + E.levelHeight / 2 + FP.randrange(16, false),
                                            1.5f,
                                            offset = offset + 45,
                                            45f),
                                            FX.SmokeAnim, true);
                                    }
                                }),
                              null, false));
                        }
                        else
                            ctoreturn = FP.array(Events.EasyEvent(hasflag(flags, 67108864) ? 1 : hasflag(flags, 33554432) ? 180 : 30,
                                () =>
                                {

                                    PhaseChange(false);

                                },
                            () =>
                            {

                                PhaseChange(false);
                            },
                          () =>
                          {

                              // Queued phase 1 events are cleared before the next phase starts, so
                              // none of them run into it.
                              se.Clear();

                              NextPhase();
                          }, false));

                    }
                    break;
                // Codes 1 to 4 are plain waits: 1 gives 60, 2 gives 30, 3 gives 180 and 4 gives 5.
                case 2:
                    ctoreturn = FP.array(Events.Wait(30));
                    break;
                case 4:
                    ctoreturn = FP.array(Events.Wait(5));
                    break;
                case 1:
                    ctoreturn = FP.array(Events.Wait(60));
                    break;
                case 3:
                    ctoreturn = FP.array(Events.Wait(180));
                    break;

            }

                return ctoreturn;
        }

        /// <summary>
        /// Destroys every cannon and drops pending actions and queued state. It calls DieFunc right
        /// away, because it is an argument, and schedules EndLevel after DieFunc's result divided
        /// by 60.
        /// </summary>
        void Die()
        {
            for (int i = 0; i < cannons.Length; i++)
                cannons[i].destroy();

            PhaseChange(true);
            actions.Clear();
            QueuedState = 0;
            Alarm.add(() => EndLevel(1f), DieFunc(E, E.levelWidth, E.levelHeight, 1f, 0f, 0f, true) / 60f);
        }

        /// <summary>
        /// Acts only while the boss still has HP. HP is set to MAXHP minus the phase being left:
        /// for example, MAXHP 3 leaving phase 1 gives HP 2 and Phase 2. The action queue is then
        /// replaced with that phase's list, and any phase other than 2 or 3 gets an empty queue.
        /// </summary>
        void NextPhase()
        {
            if (E.HP > 0)
            {
                E.HP = E.MAXHP - Phase;
                Phase++;
                PhaseChange(true);
                actions.Clear();
                switch (Phase)
                {
                    case 2:
                        // Read as a PopulateHands code: 1<<20 (1048576) with bit 25 and options
                        // 128 and 16.
                        actions.AddRange(FP.array(1048576 + 33554432 + 128 + 16));
                        break;
                    case 3:
                        // In order: the 1<<23 radius step, a 1<<20 step with options 512 and 32,
                        // two waits of 60, 1<<21 with 32768, and a wait of 180.
                        actions.AddRange(FP.array(8388608, 1048576 + 33554432 + 512 + 32, 1, 1, 2097152 + 32768, 3));
                        break;
                }
            }
        }
        
        /// <summary>
        /// Queues a two-part move of the boss and appends action code 2. After a wait of 30,
        /// desiredY shifts 32 lower with 4096 (else 32 higher). Then desiredX and desiredY ease
        /// toward a target taken from the flags while the boss body chases them.
        /// </summary>
        void SwapSanta(int flags)
        {
            float starty = 0;
            float endy = 0;
            float startx = 0;
            float endx = 0;
            SceneEvent[] events = new SceneEvent[]
            {
                Events.Wait(30),
                EasyEvent(1, () =>
                {
                    bt = 0;
                    starty = desiredY;
                    endy = hasflag(flags, 4096) ? starty - 32 : starty + 32;
                }, () =>
                {
                    // The target is clamped to a third of the screen height either way. bt grows
                    // at World.Elapsed, doubled unless bit 28 is set.
                    desiredY = FP.lerp(starty, FP.clamp(endy, -(Game1.HEIGHT / 3), Game1.HEIGHT / 3), bt);
                    bt += World.Elapsed * (hasflag(flags, 268435456) ? 1 : 2);
                }),
                EasyEvent(1, () =>
                {
                    bt = 0;
                    startx = desiredX;
                    starty = desiredY;
                    // xx and yy are a third of the screen's width and height, used as offsets and
                    // as limits.
                    float xx = Game1.WIDTH / 3;
                    float yy = Game1.HEIGHT / 3;
                    // For the X target, 1024 aims at the player relative to the camera; otherwise
                    // 128 gives -xx, 512 gives +xx, 256 gives 0, and no option keeps the current
                    // value. Only endx is clamped to ±xx.
                    endx = hasflag(flags, 1024) ? p.x - cam.x - xx - E.levelWidth :
                           (flags & 128) != 0 ? -1f * xx :
                           (flags & 512) != 0 ? 1f * xx :
                           (flags & 256) != 0 ? 0 :
                           desiredX;
                    // For the Y target, 2048 aims at the player; otherwise 16 gives -yy, 64 gives
                    // +yy, 32 gives 0, and no option keeps it. This value is not clamped.
                    endy = hasflag(flags, 2048) ? p.y - cam.y - yy - E.levelHeight / 2 :
                           (flags & 16) != 0 ? -1f * yy :
                           (flags & 64) != 0 ? 1f * yy :
                           (flags & 32) != 0 ? 0 :
                           desiredY;
                    endx = FP.clamp(endx, -xx, xx);
                    state = "other";
                },
                () =>
                {
                    // The boss moves 20% per update toward the camera-centered point offset by
                    // desiredX and desiredY, plus a slow sway of 5 horizontally and 3 vertically.
                    E.x = FP.lerp(E.x, -E.levelWidth / 2 + cam.x + Game1.WIDTH / 2 + desiredX + (float)Math.Cos(Scene.t * 0.01) * 5, 0.2f);
                    E.y = FP.lerp(E.y, -E.levelHeight / 2 + cam.y + Game1.HEIGHT / 2 + desiredY + (float)Math.Sin(Scene.t * 0.01) * 3, 0.2f);

                    // backInOut overshoots at both ends, so desiredX and desiredY briefly leave
                    // the range between start and end.
                    desiredX = FP.lerp(startx, endx, Easing.backInOut(bt));
                    desiredY = FP.lerp(starty, endy, Easing.backInOut(bt));

                    bt += World.Elapsed * (hasflag(flags, 268435456) ? 1 : 2);
                },
                () =>
                {
                    // With bit 28 the move ends by snapping both desired values and the boss onto
                    // the target. Four bursts then fire with delays of 0.06, 0.04, 0.02 and 0.
                    // Each emits five puffs 72 degrees apart starting at 90, alternating slow and
                    // normal smoke.
                    if (hasflag(flags, 268435456))
                    {
                        desiredX = endx;
                        desiredY = endy;
                        E.x = FP.lerp(E.x, -E.levelWidth / 2 + cam.x + Game1.WIDTH / 2 + desiredX + (float)Math.Cos(Scene.t * 0.01) * 5, 1f);
                        E.y = FP.lerp(E.y, -E.levelHeight / 2 + cam.y + Game1.HEIGHT / 2 + desiredY + (float)Math.Sin(Scene.t * 0.01) * 3, 1f);

                        var m = E;
                        int offset = 90;
                        System.Action burst = null;
                        int n = 4;
                        while (n-- > 0)
                        {
                            // The burst delegate is built once and added four times. The random
                            // offset is drawn inside it, so each burst lands at a different spot.
                            Alarm.add(burst ?? (burst = () =>
                            {
                                float rx = FP.randrange(32, false);
                                float ry = FP.randrange(16, false);
                                int k = 5;
                                while (k-- > 0)
                                {
                                    Scene.Emit.play(FX.Angular,
                                        FP.array(m.x + m.levelWidth / 2 + rx,
                                        m.y + m.levelHeight / 2 + ry,
                                        1.5f,
                                        offset + 72f * k,
                                        45f),
                                        k % 2 == 0 ? FX.SmokeSlowAnim : FX.SmokeAnim, true);
                                }
                            }), n * 0.02f);
                        }
                    }
                    state = "moving";
                })

            };
            actions.Add(2);
            se.AddList(events);
        }
        #endregion
        /// <summary>
        /// The first event sets hidelefthand to 2, so the left hand glides back into orbit; it also
        /// raises the warning and makes the boss body ignore bullets. The next event's update
        /// clears hidelefthand, so the hand snaps to its orbit again.
        /// </summary>
        void HideHands(int flags)
        {
            SceneEvent[] events = new SceneEvent[]
            {
                EasyEvent(1,()=>
                {
                    hidelefthand = 2;
                    AddWarn();
                    
                    E.IGNOREBULLETS = true;
                }),

                EasyEvent(1, () => { }, () =>
                {
                    hidelefthand = 0;
                })
                };
            se.AddList(events);
        }

        /// <summary>
        /// Tweens handradius with backInOut to 90 (value 32), 64 (value 16) or 32. Bit 28 swaps the
        /// rate c(basetimer) for c(180f), and the end action sets the exact target.
        /// </summary>
        void HandRadius(int flags)
        {
            float current = 0;
            float next = 0;

            se.Add(EasyEvent(1, () =>
            {
                bt = 0;
                current = handradius;
                next = hasflag(flags, 32) ? 90 :
                       hasflag(flags, 16) ? 64 :
                       32;
            }, () =>
            {
                handradius = FP.lerp(current, next, Easing.backInOut(bt));
                bt += World.Elapsed *
                (hasflag(flags, 268435456) ? c(180f) : c(basetimer));
            },
            () =>
            {
                handradius = next;
            }));
        }

        /// <summary>
        /// Tweens handangle, the angle that aiming hands chase, to 90 (16), 270 (64), 180 (128) or
        /// otherwise 0. The same rate rule applies, and the end action sets the exact angle.
        /// </summary>
        void CannonAngles(int flags)
        {
            float current = 0;
            float next = 0;

            SceneEvent[] events = new SceneEvent[]
            {
                EasyEvent(1, ()=>
                {
                    bt = 0;
                    current = handangle;
                    next = hasflag(flags, 16) ? 90 :
                           hasflag(flags, 64) ? 270 :
                           hasflag(flags, 128) ? 180 :
                           hasflag(flags, 512) ? 0 :
                           0;
                }, () =>
                {
                   
                    handangle = FP.LerpAngle(current, next, Easing.backInOut(bt));
                    bt += World.Elapsed *
                    (hasflag(flags, 268435456) ? c(180f) : c(basetimer));
                }, () =>
                {
                    handangle = next;
                })

            };

            se.AddList(events);
        }

        /// <summary>
        /// Here bit 28 chooses the target speed rather than the rate: 0.5, or 2 with bit 27, else
        /// 1. bt advances by World.Elapsed alone, with no c() scaling.
        /// </summary>
        void CannonAngspeed(int flags)
        {
            float current = 0;
            float next = 0;

            se.Add(EasyEvent(1, () =>
            {
                bt = 0;
                current = angspeed;
                next = hasflag(flags, 268435456) ? 0.5f :
                       hasflag(flags, 134217728) ? 2 :
                       1;
            }, () =>
            {
                angspeed = FP.lerp(current, next, Easing.backInOut(bt));
                bt += World.Elapsed;
            },
            () =>
            {
                angspeed = next;
            }));
        }

        /// <summary>
        /// angdir goes to 1 with value 8, to -1 with 16, else to 0. It passes through in-between
        /// values during the tween, and backInOut can push it briefly past either end.
        /// </summary>
        void HandDir(int flags)
        {
            float current = 0;
            float next = 0;

            se.Add(EasyEvent(1, () =>
            {
                bt = 0;
                current = angdir;
                next = hasflag(flags, 8) ? 1 :
                       hasflag(flags, 16) ? -1 :
                       0;
            }, () =>
            {
                angdir = FP.lerp(current, next, Easing.backInOut(bt));
                bt += World.Elapsed *
                 (hasflag(flags, 268435456) ? c(180f) : c(basetimer));
            },
            () =>
            {
                angdir = next;
            }));
            
        }

        /// <summary>
        /// Sets INDEX.X on cannon 0 (value 2) and/or cannon 1 (value 4). It is 1 when option 8 is
        /// set, which turns aiming toward handangle on in the hand's update, and 0 otherwise.
        /// </summary>
        void CannonAim(int flags)
        {
            int[] prequeue = new int[] { -1, -1, -1, -1, -1 };
            for (int i = 0; i < 5; i++)
            {
                if ((flags & 1 << 1 + i) != 0)
                    prequeue[i] = 1;
            }

            se.Add(EasyEvent(1, () =>
            {
                int n = 0;
                while (n < 2)
                {
                    if (prequeue[n] != -1)
                    {
                        var c = cannons[n];
                        c.INDEX.X = hasflag(flags, 8) ? 1 : 0;
                    }
                    n++;
                }
            }));
        }

        /// <summary>
        /// Charges and fires in a single event. The start arms the selected cannons, and the end
        /// fires from each of them; with no cannon bit set, the boss fires from ShotPoint instead.
        /// cannonfire is captured by both actions, so the end sees what the start decided.
        /// </summary>
        void CannonFire(int flags)
        {
            int[] prequeue = new int[] { -1, -1, -1, -1, -1 };
            bool cannonfire = false;
            for (int i = 0; i < 5; i++)
            {
                if ((flags & 1 << 1 + i) != 0)
                    prequeue[i] = 1;
            }

            se.Add(EasyEvent(1, () =>
            {
                int n = 0;
                while (n < 2)
                {
                    if (prequeue[n] != -1)
                    {
                        cannonfire = true;
                        var c = cannons[n];
                        c.INDEX.Z = 1;
                    }
                    n++;
                }
                // With no cannon picked, the boss's charge is set to 10, and it is reset to 0 when
                // the boss fires below.
                if (!cannonfire)
                    charge = 10;
            }, null, () =>
            {
                string kind = hasflag(flags, 48) ? "handlord_heartcross" :
                              hasflag(flags, 64) ? "handlord_pulseblast" :
                              hasflag(flags, 128) ? "handlord_rayreflect" :
                              hasflag(flags, 256) ? "handlord_raytri" :
                              hasflag(flags, 512) ? "handlord_ringcycle" :
                              hasflag(flags, 8) ? "handlord_shot" :
                              hasflag(flags, 1024) ? "handlord_swipe" :
                              hasflag(flags, 2048) ? "handlord_swipefast" :
                              null;

                if (cannonfire)
                {
                    int n = 0;
                    while (n < 2)
                    {
                        if (prequeue[n] != -1)
                        {
                            var c = cannons[n];
                            // Goes into bullets[n], the slot the hand with index n keeps at its
                            // center. The angle and index rules are the same as in PopulateHands.
                            var b = bullets[n] = new Bullet(c.x, c.y, null, kind ?? "testbullet");
                            b.parent = c;
                            b.angle = hasflag(flags, 4096) ? FP.angle(c.Center, p.Center) : c.INDEX.Y;
                            b.index = hasflag(flags, 16) ? 45 :
                                      hasflag(flags, 32) ? 90 :
                                      hasflag(flags, 4096) ? -2 :
                                      (int)dir;
                            c.INDEX.Z = 0;
                            FP.world.add(b);
                        }
                        n++;
                    }
                }
                else
                {
                    bu = new Bullet(ShotPoint.X, ShotPoint.Y, null,
                        kind ?? (hasflag(flags, 8192) ? "tower_rayarts" : "testbullet"));
                    FP.world.add(bu);
                    bu.PARENT = E;
                    // The direction index comes from dir, is overridden to -1 by 16 and then to 1
                    // by 64, so 64 wins when both are set.
                    bu.index = (int)dir;
                    if (hasflag(flags, 16))
                        bu.index = -1;
                    if (hasflag(flags, 64))
                        bu.index = 1;
                    // Takes the next value from lasernums in turn, wrapping by modulo, and
                    // advances laserindex by one per shot.
                    if (hasflag(flags, 8192))
                        bu.n = lasernums[laserindex++ % lasernums.Length];
                    charge = 0;
                }
            }));
        }
    }
    }
}
