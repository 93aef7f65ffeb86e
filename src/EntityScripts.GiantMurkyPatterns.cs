/*
 * Scripts a giant boss made of a body, two hands and a weakness entity. Populate turns one action
 * code into a short list of SceneEvents for the boss's event queue se. SetupHand and SetupHead
 * give the part entities their own update delegates. The flags in an action code are kept whole in
 * flags and the BossAction, while toreturn is narrowed to a single case. ChangePhase refills the
 * actions list for each new phase, and Die removes the parts on two alarms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Microsoft.Xna.Framework.Graphics;
using static NowherePatrol.Engine.FP;
using static NowherePatrol.Entities.Global;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        private sealed partial class GiantMurkyBoss
        {
            // Passes of the wander move (action int.MinValue); the bonus round adds 3 a pass.
            public float VanishTracker;

            /// <summary>Progress of the running event of se, from 0 on its first update to 1 at its end.</summary>
            SceneEvent countevent;
            /// <summary>
            /// Length of countevent as seen on its first count() call; the ratio below measures
            /// elapsed time against it.
            /// </summary>
            float counttime;
            float count()
            {
                // A new running event is detected by reference, so the baseline is taken lazily on
                // the first count() call made while it runs.
                if (se.Current != countevent)
                {
                    countevent = se.Current;
                    // Math.Max(1, …) keeps the divisor above zero for an event whose Time is
                    // already 0 or less.
                    counttime = Math.Max(1, countevent.Time);
                }
                // For an event first seen with Time 60, the result is 0 then, 0.5 at Time 30 and 1
                // at Time 0; the clamp holds it in 0 to 1.
                return 1 - FP.clamp(countevent.Time / counttime, 0, 1);
            }

            /// <summary>A hand floating in place bobs on a slow sine.</summary>
            static void Sincount(ScriptFoe W)
            {
                // Only Y speed is set, so X motion is left to the caller; the sine gives a speed
                // between -0.5 and 0.5.
                W.spd.Y = (float)Math.Sin(Scene.t * 0.05f) * 0.5f;
            }

            /// <summary>A charged hand drops toward the floor.</summary>
            static void Sink(ScriptFoe W)
            {
                // Speed rises by 0.25 a call until it reaches 4, so the full fall speed comes
                // after 16 calls from rest.
                W.spd.Y = FP.approach(W.spd.Y, 4, 0.25f);
            }

            public SceneEvent[] Populate(int toreturn)
            {
                // With flag 2097152 the left hand is used unless its HP is at or below 0, then the
                // right; flag 4194304 mirrors this; with neither flag set, leftorright is null.
                var leftorright = hasflag(toreturn, 2097152) ? (LeftHand.HP <= 0 ? RightHand : LeftHand) : (hasflag(toreturn, 4194304) ? (RightHand.HP <= 0 ? LeftHand : RightHand) : null);
                // The full code is kept before toreturn is narrowed, so the cases below can still
                // test modifier flags such as 16777216 and 8388608.
                var flags = toreturn;
                var act = new BossAction { boss = this, flags = flags, leftorright = leftorright };
                // Only the first matching flag in this order counts: 2048, 1073741824, 8192,
                // 33554432, 16384, then 65536. Codes with none of these flags reach the switch
                // unchanged.
                if (hasflag(toreturn, 2048))
                {
                    toreturn = 2048;
                }
                else if (hasflag(toreturn, 1073741824))
                {
                    toreturn = 1073741824;
                }
                else if (hasflag(toreturn, 8192))
                {
                    toreturn = 8192;
                }
                else if (hasflag(toreturn, 33554432))
                {
                    toreturn = 33554432;
                }
                else if (hasflag(toreturn, 16384))
                {
                    toreturn = 16384;
                }
                else if (hasflag(toreturn, 65536))
                {
                    toreturn = 65536;
                }
                // Plain codes int.MinValue and 0 to 4 have their own cases, and any other value
                // yields null.
                switch (toreturn)
                {
                    default:
                        return null;
                    case int.MinValue:
                        // Wander: after a 15 tick pause, the body moves at speed 5 for 180 ticks,
                        // and bt counts the elapsed time from 0.
                        return new SceneEvent[]
                        {
                            Events.Wait(15),
                            Events.EasyEvent(180,()=>bt = 0,
                            delegate()
                            {
                                state = "moving";
                                // The direction is redrawn on every update: a random value above
                                // 0.66 gives +X, otherwise -X.
                                E.spd = Vector2.UnitX*(FP.random>0.66f?1:-1)*5;
                                bt += World.Elapsed;
                                // Leaving the 96 pixel margin snaps x and reverses the speed; for
                                // example, x = 50 rounds x / WIDTH to 0 and puts the body at WIDTH
                                // / 2.
                                if (E.x < 96 || E.x > Game1.WIDTH - 96)
                                {
                                    E.x = (float)Math.Round(E.x / Game1.WIDTH) * Game1.WIDTH + Game1.WIDTH / 2;
                                    E.spd.X *= -1;
                                }
                            },
                            delegate()
                            {
                                // VanishTracker counts wander passes; after the bonus it is capped
                                // at 30, and each pass also takes 2 from Global.Bonus.
                                if (Global.Bonused)
                                {
                                    VanishTracker += 3;
                                    VanishTracker = FP.clamp(VanishTracker, 0, 30);
                                    Global.Bonus -= 2;
                                }
                                else
                                {
                                    VanishTracker++;
                                }
                                // The shift by half of levelWidth makes the clamp work on the
                                // centre x (kept within 55 to WIDTH - 47), then the result is
                                // converted back to the left edge.
                                E.x = FP.clamp(E.x + E.levelWidth / 2, 55f, Game1.WIDTH - 47) - E.levelWidth / 2;
                            })
                        };
                    case 0:
                        return new SceneEvent[]
                        {
                            Events.EasyEvent(1,()=>
                            {
                                // A single tick that halts horizontal motion and sets the
                                // "stopped" state.
                                state = "stopped";
                                E.spd.X = 0;
                            })
                        };
                    case 1:
                        // Codes 1 to 4 are plain pauses of 60, 30, 180 and 5 ticks.
                        return new SceneEvent[]
                        {
                            Events.Wait(60),
                        };
                    case 2:
                        return new SceneEvent[]
                        {
                            Events.Wait(30),
                        };
                    case 3:
                        return new SceneEvent[]
                        {
                            Events.Wait(180),
                        };
                    case 4:
                        return new SceneEvent[]
                        {
                            Events.Wait(5),
                        };
                    case 65536:
                        // EmitSmoke runs when the tick starts and act.ClearTimer when it ends;
                        // both go through the BossAction made above.
                        return new SceneEvent[]
                        {
                            Events.EasyEvent(1, act.EmitSmoke, null, act.ClearTimer)
                        };
                    case 1073741824:
                        // StartCharge runs at the start and Fire at the end, so the charge lasts
                        // 60 ticks, or 1 tick when flag 16777216 is set.
                        return new SceneEvent[]
                        {
                            Events.EasyEvent(hasflag(flags, 16777216) ? 1 : 60, act.StartCharge, null, act.Fire)
                        };
                    case 33554432:
                        {
                            // maxdepth is read here and not used by the events below.
                            float maxdepth = GetEntity("ground").y;
                            Vector2 start = Vector2.Zero;
                            // start and bothstart are captured by the closures, so the first
                            // event's start step fills them and its update step reads them.
                            Vector4 bothstart = Vector4.Zero;
                            return new SceneEvent[]
                            {
                                Events.EasyEvent(hasflag(flags,16777216)?30:60,()=>
                                {
                                    state = "chargebigexplosive";
                                    // Both hands ease toward Vector4.One from the left hand's
                                    // INDEX, so the right hand's own starting value is not used.
                                    bothstart= LeftHand.INDEX;
                                    start = E.Position;
                                },()=>
                                {

                                    // The shot point moves from the start position to 64 pixels (4
                                    // * 16) above the body, following count() from 0 to 1.
                                    ShotPoint = Vector2.Lerp(start, new Vector2(E.x,E.y-4*16), count());
                                    LeftHand.INDEX = RightHand.INDEX = Vector4.Lerp(bothstart, Vector4.One, count());
                                    E.spd.X = 0;
                                }),
                                  Events.EasyEvent(15,()=>state = "fluctuatebigexplosive",()=>
                                  {

                                      Func<float, Vector4> fluctuate = delegate(float i){
                                          // sin(i * π) is 0 at both ends and 1 at i = 0.5, so the
                                          // INDEX dips to (0.75, 0.8, 0.8, 0.75) halfway through
                                          // the 15 ticks and comes back to One.
                                          return Vector4.Lerp(Vector4.One, new Vector4(0.75f,0.8f,0.8f,0.75f), (float)Math.Sin(i * Math.PI));
                                      };
                                      LeftHand.INDEX = fluctuate(count());
                                      RightHand.INDEX = fluctuate(count());
                                  },()=>LeftHand.INDEX = RightHand.INDEX = Vector4.One),
                                Events.EasyEvent(60, null, null, delegate()
                                {
                                    // The third step does its work only when it ends, so the shot
                                    // comes 60 ticks after the fluctuation ends.
                                    state = "bigexplosive";
                                    Sound.explodebig.Play();
                                    Sound.bossshoot.Play();
                                    // The missile is spawned at ShotPoint as it stood when the
                                    // charge step ended; it bursts with mob_explode.
                                    SpawnMissile(ShotPoint.X, ShotPoint.Y, 0, "explode");
                                })
                            };
                        }
                    case 16384:
                        return new SceneEvent[]
                        {
                            Events.EasyEvent(hasflag(flags, 16777216) ? 1 : 60, () =>
                            {
                                // The shake is set once when the first step starts; the empty
                                // second step only adds a second delay of the same length.
                                Scene.DoShake = new Vector3(4f, 4f, 210f);
                            }, null, null),
                            Events.EasyEvent(hasflag(flags, 16777216) ? 1 : 60, () => { }, null, () => { })
                        };
                    case 8192:
                        // Two empty waits: 60 ticks, or 45 with flag 16777216, then 30 more.
                        return new SceneEvent[]
                        {
                            Events.EasyEvent(hasflag(flags, 16777216) ? 45 : 60, () => { }, () => { }, null),
                            Events.EasyEvent(30, () => { }, () => { }, () => { })
                        };
                    case 2048:
                        // A single empty wait: 30 ticks, or 180 when flag 8388608 is set.
                        return new SceneEvent[]
                        {
                            Events.EasyEvent(hasflag(flags, 8388608) ? 180 : 30, () => { }, () => { }, null)
                        };
                }
            }
            public void SetupHand(int hp, int index, Entity _W)
            {
                // _W must be a ScriptFoe, because every member set below is read through W.
                var W = _W as ScriptFoe;
                W.HP = W.MAXHP = hp;
                W.type = CollideType.hazard;
                W.damagedscript = delegate (float i)
                {

                };
                W.INDEX.Y = 1;
                // While alive, the hand holds its X position and hovers; it takes part in contact
                // only while the player's Global.HP is above 0.
                W.UpdateScript = delegate (Entity _)
                {
                    if (W.HP > 0)
                    {

                        W.spd.X = 0;
                        Sincount(W);
                        if(Global.HP > 0)
                        {
                            // The distance runs from the player's horizontal centre and bottom
                            // edge to the hand's centre, in 32 pixel units, so contact means
                            // within 64 pixels.
                            if (W.HP > 0 && FP.distance(Scene.player.Center.X, Scene.player.y + Scene.player.levelHeight,W.x + W.levelWidth/2,W.y+W.levelHeight/2)/32 <= 2)
                            {
                                // Contact damage grows with the phase: Phase 1 gives 1.0 and Phase
                                // 3 gives 2.0. The hand then dies and is hidden, so it hits only
                                // once.
                                W.DMG = 0.5f + Phase / 2f;
                                Scene.player.getHit(W);
                                W.HP = 0;
                                W.visible = false;
                            }
                        }
                    }else if(W.MAXHP == 192)
                    {
                        W.visible = false;
                    }

                };
                W.RenderScript = delegate (SpriteBatch g)
                {
               
                };
            }
            public void SetupHead(int hp, int index, Entity _W)
            {
                var W = _W as ScriptFoe;
                // HP and MAXHP are both set to 99, whatever value is passed in hp.
                W.HP = W.MAXHP = 99;
                W.type = CollideType.hazard;
                W.interuptable = true;
                W.damagedscript = delegate (float i)
                {

                };
                // Each head closure keeps its own _shotcharge. At 0 or below the head hovers;
                // above 0 it sinks, and _shotcharge sets the contact range in 32 pixel units.
                float _shotcharge = 0f;
                W.UpdateScript = delegate (Entity _)
                {
                 
                 // The boss's shared state string is read on every update, so the events queued by
                 // Populate steer the head through it.
                 switch(state)
                    {
                        case "fluctuate":
                     
                            W.spd.X = 0;
                            Sincount(W);
             
                            break;
                        default:
                            if (_shotcharge <= 0)
                            {
                                W.spd.X = 0;
                                Sincount(W);
                           
                            }else
                            {
                                Sink(W);
                            }
                            break;

                    }
                    // The strict < test means a _shotcharge of 0 never triggers contact.
                    if (W.HP > 0 && FP.distance(Scene.player.Center.X, Scene.player.y, W.Center.X, Scene.player.y + Scene.player.levelHeight + 16) / 32 < _shotcharge)
                    {
                        W.DMG = 0.5f + Phase / 2f;
                        Scene.player.getHit(W);
                        W.HP = 0;
                        visible = false;
                    }

                };
                // The boss's visible value is copied once, at setup; later changes to the boss
                // flag are not carried over to W.
                W.visible = visible;
                W.RenderScript = delegate (SpriteBatch g)
                {

                };
            }
            /// <summary>
            /// Death handler. se.Clear stops all queued events, and the hands and weak point are
            /// removed only after the death animation delay of t/70, when the PREMURKY cut-in
            /// starts; the level ends (results) at the end of the death sequence.
            /// </summary>
            public void Die()
            {
                // canRemove is cleared before the alarms are set, so the body entity stays in the
                // world while they count down.
                E.canRemove = false;
                 E.spd.X = 0;
                PhaseChange(true);
                se.Clear();
                // DieFunc gives the delay basis t. t / 70 is shorter than t / 60 for any positive
                // t, so the parts are removed before Proxy(1) runs; with t = 420 the alarms fall
                // at 6 and 7.
                float t = DieFunc(E, getRect(E.x, E.y, E.levelWidth, E.levelHeight));
                
                Alarm.add(delegate()
                {
                    world.remove(weakness.First());
                    world.remove(LeftHand);
                    world.remove(RightHand);
                    // The PREMURKY foe starts at the body's centre and is given a 48 by 48 size.
                    ScriptFoe e = new ScriptFoe(E.x + E.halfWidth, E.y + E.halfHeight);
                    e.label = "PREMURKY";
                    e.levelWidth = 48;
                    e.levelHeight = 48;
                    world.add(e);
                }, t / 70f);
                Alarm.add(() => Global.TestEnt.Proxy(1), t / 60f);
                
            }
            public void ChangePhase()
            {
                // The bonus round runs once: Bonused is set at the end of this block, so later
                // calls skip it.
                if(E.HP <= 0 && CanBonus && !Bonused)
                {
                    updatehp = false;
                    initbonus(E, DieFunc(E, E.levelWidth, E.levelHeight, 1f, 0f, 0f, false)/60f,()=>
                    {
                       E.visible = false;
                    },delegate()
                    {
                        
                    },()=>
                    {
                        E.visible = true;
                        E.IGNOREBULLETS = false;
                        updatehp = true;
                        QueuedState = 0;
                    });
                    charge = 0;
                    E.IGNOREBULLETS = true;
                    // This block leaves HP at 1 and raises MAXHP by 1, so the HP check below also
                    // passes in the same call.
                    E.HP = 1;
                    E.MAXHP += 1;
                    QueuedState = -1;
                    se.Clear();
                    se.AddList(populate(0));
                    PhaseChange(false);
                    // Both hands' INDEX is reset to zero, undoing the Vector4.One that the charge
                    // case leaves.
                    RightHand.INDEX = LeftHand.INDEX = Vector4.Zero;
                    se.Add(Events.EasyEvent(120, () => bt = 0, () =>
                    {
                        E.spd = Vector2.Zero;
                        bt += World.Elapsed / 2;
                    },()=>{}));
                    Bonused = true;
                }
                if (E.HP > 0)
                {
                    // HP is set from the current Phase before Phase goes up; with MAXHP 100 and
                    // Phase 1, HP becomes 99 and Phase becomes 2.
                    E.HP = E.MAXHP - Phase;
                    Phase = Phase + 1;
                    // The switch reads this copy, taken after the increment, so it picks the list
                    // for the new phase.
                    int japphasej = Phase;
                    PhaseChange(true);
                    // The old action codes and queued events are dropped first, so each phase
                    // starts only with the list added below.
                    actions.Clear();
                    se.Clear();
                    state = "moving";
                    QueuedState = 0;
                    RightHand.INDEX = LeftHand.INDEX = Vector4.Zero;
                    // Each list is a sequence of codes for Populate; a Phase outside 2 to 7 leaves
                    // actions empty.
                    switch (japphasej)
                    {
                        case 2:
                            actions.AddRange(array(
                                0, 2320, 0x4800_0010, 1, 1, 0x4100_0020
                                ));
                            break;
                        case 3:
                            actions.AddRange(array(
                                    0, 2320, 0x4800_0010, 1, 1, 0x4100_0020,
                                    2
                                    ));
                            break;
                        case 4:
                            actions.AddRange(array(
                            0, 0x4800_0010, 1, 1, 0x4100_0020, 0x4000_8010, 1, 0x80_0C00, 1, 0x80_0C00, 1, 0x4100_0020,
0, 2320,
16384
            ));
                            break;
                        case 5:
                            actions.AddRange(array(
                                0, 2320, 0x4800_0010,
                                16512, 0x4100_0020));
                            break;
                        case 6:
                            actions.AddRange(array(0, 2320, 0x4800_0010, 1, 1, 0x4100_0020));
                            break;
                        case 7:
                            actions.AddRange(array(0, 2320));
                            break;
                    }
                }
            }
            public void SpawnTriMissile(Bullet bu)
            {
                // The missile starts at the current ShotPoint and gets a random angle scaled by
                // 360; bu is not read.
                SpawnMissile(ShotPoint.X, ShotPoint.Y, random * 360, "tri");
            }
        }
    }
}
