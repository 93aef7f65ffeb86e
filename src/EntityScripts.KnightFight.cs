/*
 * Runs the knight miniboss fight. KNIGHT hands E to a new KnightFight, whose Init sets up the
 * blade Bullet, the front-hand layer and the event handler se, and then hooks E's update, render
 * and phase-change slots. Each Update moves the knight in grounded hops. When QueuedState is 0, it
 * takes the next code from actions and has Populate turn it into a timed SceneEvent sequence. A
 * hit that ends a phase goes through NextPhase, which either spends the one-time bonus revive or
 * moves Phase on and reseeds actions. The blade's position and spin are driven each step by
 * PartAngle through the shared shield_state string and the ret counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using NowherePatrol.Engine.graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine.masks;
namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        // The knight's update/pattern part; its render and attack steps are the other part of
        // the same closure (EntityScripts.KnightFightMoves.cs).
        /// <summary>KNIFEHOOF (miniboss 1): the fight runs in KnightFight.</summary>
        public static void KNIGHT(Entity _E)
        {
            // The instance is not stored here; it stays reachable through the delegates that Init
            // gives to E and to the blade.
            new KnightFight().Init((ScriptFoe)_E);
        }

        private sealed partial class KnightFight
        {
            public ScriptFoe E;
            public Player p;
            /// <summary>
            /// Starts at 1 in Init and is raised by NextPhase. It picks the action lists, the chase
            /// distance and the 0.75 damage modifier in phase 3.
            /// </summary>
            public int Phase;
            public float dir = 1f;
            /// <summary>
            /// "" turns into "moving" at the first grounded hop check. NextPhase sets "other" for
            /// the bonus, and the enable delegate puts "moving" back.
            /// </summary>
            public string state = "";
            /// <summary>
            /// When updatehp is false, the boss bar is drawn as 0 of 1.
            /// </summary>
            public bool activated, started, updatehp;
            /// <summary>
            /// jumpdelay counts up only while state is "moving" and resets when a hop fires. Once
            /// cornered reaches 60, it queues a move and drops to -30 as a cooldown. grv is the
            /// gravity step and is zeroed during the bonus.
            /// </summary>
            public float bt, t, jump, jumpdelay, cornered, grv = 0.25f, movedampen = 1f;
            /// <summary>
            /// percent goes from 0 at full HP to 1 at no HP, and inversepercent is the reverse.
            /// Both are refreshed each Update.
            /// </summary>
            public float xdif, ydif, prevx, prevy, xt, yt, percent, inversepercent;
            /// <summary>
            /// pPrev and pdif hold the per-step position change. spawnoffset is subtracted from the
            /// blade's x every step. ShieldOffset shifts the held blade and is zeroed on "locked
            /// angreset".
            /// </summary>
            public Vector2 pPrev, pdif, spawnoffset, ShotPoint, ShieldOffset;
            public Bullet a, blade;
            public GraphicEntity frontlayer;
            public Image chargecircle, head, legFront, legBack, swordgraphic, handFront, handBack;
            public float headang, spawnalpha, legoffset, shieldangle, shotcharge;
            /// <summary>
            /// While charge is 0, shotcharge decays toward 0 by World.Elapsed each Update. The
            /// kill-plane sequence sets it to 2.
            /// </summary>
            public int charge;
            /// <summary>
            /// One of "locked", "spin locked", "locked angreset", "spin shot" or "spin return",
            /// read by PartAngle.
            /// </summary>
            public string shield_state;
            /// <summary>
            /// Plays the sequences Populate builds. Update starts it, as persistent, on the first
            /// activated step.
            /// </summary>
            public SceneEventHandler se;
            public Func<int, SceneEvent[]> populate;
            /// <summary>
            /// 0 lets Update take the next action, and -1 blocks it during the bonus. After each
            /// queued action, a one-tick event sets it back to 0.
            /// </summary>
            public int QueuedState;
            /// <summary>
            /// Action codes waiting to run, taken from the front. Codes combine flags, for example
            /// 12 or 2112.
            /// </summary>
            public List<int> actions;
            public Action enable;

            // A puff of dust and smoke at E's centre plus offset.
            internal sealed class DustGuy
            {
                /// <summary>
                /// The puff count is 2 + FP.rand(3u). Each puff is jittered by randrange 16 on x
                /// and 8 on y. The object does its work in the constructor and is never kept.
                /// </summary>
                public DustGuy(Entity E, Vector2 offset = default)
                {
                    int n = 2 + FP.rand(3u);
                    while (n-- > 0)
                        Scene.Emit.play(FX.Angular, FP.array<float>(E.cX + offset.X + FP.randrange(16u), E.cY + offset.Y + FP.randrange(8u), 0.5f, FP.rand(360u), 60f), FX.SmokeSlowAnim, true);
                }
            }

            // The lightning strike: a flash and a shake, once.
            internal sealed class OpenedLighting : Entity
            {
                /// <summary>
                /// Removes itself inside added, so the flash and shake fire once per add.
                /// </summary>
                public override void added()
                {
                    Global.WhiteFlash = new Vector2(1f, 0.1f);
                    Scene.DoShake = new Vector3(4f, 4f, 15f);
                    FP.world.remove(this);
                }
            }


            // nowhere patrol boss script
            public SceneEvent[] Populate(int toreturn)
            {
                SceneEvent[] add = null;
                // Keeps the raw code, because toreturn is overwritten below and the move and
                // bullet-hell cases still read bits 64, 2048 and 4096 from flags.
                var flags = toreturn;
                // Bit 4 wins over bit 64; any other code must match a case exactly. For example,
                // 12 reaches the move case, while 2112 and 4160 reach case 64 with their bullet
                // bits intact in flags.
                toreturn = hasflag(toreturn, 4) ? 4 : (hasflag(toreturn, 64) ? 64 : toreturn);
                switch (toreturn)
                {
                    #region MOVE

                    case 4:
                        // The x positions of the "left" and "right" markers act as the arena edges
                        // for this move.
                        var left = FP.GetEntity("left").x;
                        var right = FP.GetEntity("right").x;
                        var dest = 0f;
                        var _dir = this.dir;
                        add = FP.array(Events.EasyEvent(45, () =>
                        {
                            // After the opening event, flags is cut down to 64 or 0, so the later
                            // speed check sees only the bullet-hell bit.
                            flags = hasflag(flags, 64) ? 64 : 0;
                            _dir = dir;
                        })
                        ,
                        Events.EasyEvent(15, () =>
                        {
                            dir = E.x > dest ? 1f : -1f;
                        }, () =>
                        {
                            // The speed is 2 when bit 64 is set and 3.5 otherwise, so a plain 12
                            // dashes at 3.5.
                            E.spd.X = dir * (hasflag(flags, 64) ? 2f : 3.5f);
                        }, () =>
                         {
                             // Reverses the speed when the knight is at or past the edge it is
                             // heading toward.
                             if ((E.x >= right && dir == 1) || (E.x <= left && dir == -1))
                                 E.spd.X *= -1;
                         }
                        )
                        ,
                        Events.EasyEvent(60, () =>
                        {
                            // Stops at the edge; otherwise it eases the speed toward dir*4 by 1
                            // per call.
                            if ((E.x >= right && dir == 1) || (E.x <= left && dir == -1))
                                E.spd.X *= 0f;
                            else
                            {
                                E.spd.X = FP.approach(E.spd.X, dir * 4f, 1f);
                            }
                        }, () =>
                        {
                        }, () =>
                        {
                        }
                        )
                        ,
                        Events.EasyEvent(15, null, () =>
                        {
                            // A coin flip between a high jump (-6, jump sound) and a low hop (-4,
                            // dash sound). Negative Y is upward, because Update pulls spd.Y toward
                            // +8.
                            if (FP.CHANCE(0.5f))
                            {
                                E.spd.Y = -6f;
                                Sound.jump.Play();
                            }
                            else
                            {
                                E.spd.Y = -4f;
                                Sound.dash.Play();
                            }
                        }
                         , () =>
                         {
                         }
                        )
                        ,
                        Events.Wait(30)
                        );
                        break;

                    #endregion MOVE

                    // Phase 2 opens with this sequence and phase 3 also queues it. Its events
                    // carry only durations and hold the queue for their total length. While
                    // QueuedState is 8192, PartAngle leaves the blade's type alone.
                    case 8192:
                        add = FP.array(
                            Events.EasyEvent(1, () =>
                            {
                            })
                            ,
                            Events.Wait(15)
                            ,
                            Events.EasyEvent(10, () =>
                            {
                            }, () =>
                            {
                            })
                            ,
                            Events.Wait(30)
                            ,
                            Events.EasyEvent(30, () =>
                            {
                            }, () =>
                            {
                            }, () =>
                            {
                            })
                        );
                        break;

                    case 16:
                        add = FP.array(
                            Events.Wait(30)
                            ,
                            Events.EasyEvent(60, () =>
                            {
                            }, () =>
                            {
                            }, () =>
                            {
                            })
                        );
                        break;

                    #region COYOTE

                    // Short pauses (1: 60, 2: 30, 3: 180) that space out the attacks in the action
                    // lists.
                    case 1:
                        add = FP.array(
                            Events.Wait(60));
                        break;

                    #endregion COYOTE
                    #region SCOOP
                    case 2:
                        add = FP.array(Events.Wait(30));
                        break;
                    #endregion
                    #region CREEP
                    case 3:
                        add = FP.array(Events.Wait(180));
                        break;
                    #endregion CREEP
                    #region LIGHTNING STRIKE SPAWNER
                    case 512:
                        add = FP.array(
                            Events.EasyEvent(1, null, null, () =>
                            {
                                // OpenedLighting flashes and shakes once and then removes itself.
                                FP.world.add(new OpenedLighting());
                            })
                        );
                        break;

                    #endregion LIGHTNING STRIKE SPAWNER
                    #region BULLET HELL

                    case 64:

                        // angle, ox and oy are declared in this case but are in scope for the
                        // whole switch, which is why cases 128, 256 and 1024 assign them again
                        // before their lambdas capture them.
                        var angle = 45f;
                        var ox = -16f;
                        var oy = -60f;

                        var dd = dir;
                        var shotangle = 0f;
                        var flagged = inversepercent;
                        // The windup and the shot are KnightAttack's steps (EntityScripts.KnightFightMoves.cs); the flags pick
                        // the bullet (2048 knight_spam, 4096 knight_raytrack, else knight_slash).
                        var slash = new KnightAttack { Owner = this, flags = flags };

                        add = FP.array(
                            Events.EasyEvent(15, () =>
                            {
                            }, () =>
                            {
                                // Summon dust at offset (-16, -60) from E's centre, with the
                                // summon sound.
                                new DustGuy(E, new Vector2(ox, oy));
                                Sound.familiarsummon.Play();
                            }

                            ,
                            () =>
                            {
                            }
                            )
                            ,
                            Events.EasyEvent(45, null, () =>
                            {
                            })
                            ,
                            Events.EasyEvent(10, () =>
                            {
                                // Hides E and then shows it again with dust at the same offset, as
                                // a blink before the windup.
                                E.visible = false;
                            }, () =>
                            {
                                E.visible = true;
                                new DustGuy(E, new Vector2(ox, oy));
                            }

                            ,
                            () =>
                            {
                            }
                            )
                            ,
                            Events.EasyEvent(60 +
                                (hasflag(flags, 2048) ? 160 : (hasflag(flags, 4096) ? 120 : 0)), slash.SlashWindupReset, slash.SlashWindupStep)
                            ,
                            Events.EasyEvent(1, slash.FireSlash)
                        );
                        break;

                    #endregion BULLET HELL
                    #region DOUBLE HITCANS

                    case 128:
                        // These reuse the variables declared in case 64. Each Populate call gets
                        // its own copies, so earlier sequences keep their values.
                        angle = 60f;
                        ox = -16f;
                        oy = -60f;

                        dd = dir;
                        shotangle = 0f;

                        add = FP.array(Events.EasyEvent(30, () =>
                        {
                            // Vanishes for 30 and then reappears with dust. The same blink is
                            // repeated after a wait.
                            E.visible = false;
                        }

                        )
                        ,
                        Events.EasyEvent(30, () =>
                        {
                            E.visible = true;
                            new DustGuy(E, new Vector2(ox, oy));
                        }, () =>
                        {
                        }, () =>
                        {
                        }
                        )
                        ,
                        Events.Wait(30)
                        ,
                        Events.EasyEvent(10, () =>
                        {
                            E.visible = false;
                        }, () =>
                        {
                            E.visible = true;
                            new DustGuy(E, new Vector2(ox, oy));
                        }
                         , () =>
                         {
                         }
                        )
                        );
                        break;

                    #endregion DOUBLE HITCANS
                    #region SPECIAL ATTACK

                    case 256:
                        angle = 80f;
                        ox = -32f;
                        oy = -60f;

                        dd = dir;
                        shotangle = 0f;

                        add = FP.array(Events.EasyEvent(30, () =>
                        {
                            E.visible = false;
                        }

                        )
                        ,
                        Events.EasyEvent(30, () =>
                        {
                            E.visible = true;
                            new DustGuy(E, new Vector2(ox, oy));
                        }, () =>
                        {
                        }, () =>
                        {
                        }

                        )
                        ,
                        Events.Wait(15),
                        Events.EasyEvent(5, () =>
                        {
                            E.visible = false;
                        }, () =>
                        {
                            new DustGuy(E, new Vector2(E.cX - ox, E.y));
                            E.visible = true;
                        }

                        ,
                        () =>
                        {
                        }
                        )
                        ,
                        Events.EasyEvent(15, () =>
                        {
                            E.visible = false;
                        }, () =>
                        {
                            E.visible = true;
                            new DustGuy(E);
                        }
                         , null
                        )
                        ,
                        Events.EasyEvent(10, null, null, () =>
                        {
                        })
                        );
                        break;

                    #endregion SPECIAL ATTACK
                    #region FOCUS BEAM

                    case 1024:
                        angle = 110f;
                        ox = -48f;
                        oy = -60f;

                        dd = dir;
                        shotangle = 0f;

                        add = FP.array(Events.Wait(15),
                        Events.EasyEvent(30, () =>
                        {
                            E.visible = false;
                        }

                        )
                        ,
                        Events.EasyEvent(30, () =>
                        {
                            E.visible = true;
                            new DustGuy(E, new Vector2(E.cX, E.y));
                        }, () =>
                        {
                        }, () =>
                        {
                        }
                        )
                        ,
                        Events.Wait(15)
                        ,
                        Events.EasyEvent(4, () =>
                        {
                            E.visible = false;
                        }, () =>
                        {
                            E.visible = true;
                            new DustGuy(E, new Vector2(E.cX, E.y));
                        }
                         , null
                        )
                        ,
                        Events.Wait(10)
                        ,
                        Events.EasyEvent(60, () =>
                        {
                        }

                        ,
                        null
                        ,
                        () =>
                        {
                            E.visible = false;
                        }
                        )
                        ,
                        Events.EasyEvent(15, () =>
                        {
                        }

                        ,
                        () =>
                        {
                            new DustGuy(E);
                            E.visible = true;
                        }
                        )
                        ,
                        Events.EasyEvent(10, null, null, () =>
                        {
                        })
                        );
                        break;

                    #endregion FOCUS BEAM
                    #region KILL PLANE
                    case 32:
                        // The "start" marker sets where the knight is placed, 16 above the
                        // marker's y.
                        var startpos = FP.GetEntity("start").x;
                        var starty = FP.GetEntity("start").y - 16;
                        add = FP.array(
                            Events.EasyEvent(30, () =>
                        {
                            // Warps E to the start point, then hides it until the next event.
                            E.Position = new Vector2(startpos, starty);
                        }, () =>
                        {
                            E.visible = false;
                        })
                        ,
                        Events.EasyEvent(
                            90,
                            () =>
                            {
                                // Each step checks HP > 0, so a knight that died during the
                                // sequence does not reappear or rearm.
                                if (E.HP > 0)
                                {
                                    new DustGuy(E, new Vector2(40, 60));
                                    new DustGuy(E, new Vector2(24, 60));
                                    // The blade's angle is 0 when facing left and 180 otherwise.
                                    // The front layer and the blade then follow E's visibility.
                                    blade.angle = dir < 0 ? 0 : 180;
                                    E.visible = true;
                                    frontlayer.visible = E.visible;
                                    blade.visible = E.visible;
                                }
                            }, () =>
                            {
                            })
                        ,
                        Events.EasyEvent(
                            30, () =>
                            {
                                // A nonzero charge stops Update from draining shotcharge.
                                if (E.HP > 0)
                                    charge = 2;
                            }, () =>
                            {
                            }

                        ,
                        () =>
                        {
                            if (E.HP > 0)
                            {
                                // The stun is cleared only at the end of the
                                // sequence, while the boss is alive. enable() then hands control
                                // back to normal behaviour.
                                E.interupted = 0f;
                                enable();
                            }
                        }
                        )
                        ,
                        Events.EasyEvent(45, null, () =>
                        {
                        }

                        ,
                        () =>
                        {
                        }
                            )
                    );
                        break;

                    #endregion KILL PLANE
                }
                // Null when no case matched.
                return add;
            }

            public void Cleanup()
            {
                // Called only from PhaseChange, once HP is at or below 0 and canRemove is still
                // set.
                blade.destroy();
                frontlayer.destroy();
            }

            public void OnDeath()
            {
                // Drops whatever sequence was queued, so no attack keeps running after the death.
                se.Clear();
                PhaseChange(false, null);
                var _e = FP.GetEntity("midpoint");
                E.StartPosition = E.Position;
                se.Add(Events.EasyEvent(120, () =>
                {
                }, () =>
                {
                }, () =>
                {
                }));
                E.spd.X = 0f;
                E.spd.Y = 0f;
                // DieFunc's result, divided by 60, becomes the Alarm delay before Proxy.Invoke(1)
                // runs.
                Alarm.add(() => Global.TestEnt.Proxy.Invoke(1), DieFunc(E, E.levelWidth, E.levelHeight, 1f, 4f, 0f, true) / 60f);
            }

            public void NextPhase()
            {
                // The one-time bonus revive is taken only if the bonus is allowed and not yet
                // used. Global.Bonused, set below, stops it from running a second time.
                if (E.HP <= 0f && Global.CanBonus && !Global.Bonused)
                {
                    updatehp = false;
                    state = "other";
                    // "locked angreset" pulls the blade back to the knight's side and makes it
                    // harmless.
                    shield_state = "locked angreset";
                    blade.ishazard = false;
                    // Gravity is saved and zeroed for the bonus; the last initbonus callback
                    // restores it.
                    var _grv = grv;
                    grv = 0f;
                    initbonus(E, DieFunc(E, E.levelWidth, E.levelHeight, 1f, 4f, 0f, false) / 60f, () =>
                    {
                        E.visible = frontlayer.visible = blade.visible = blade.ishazard = false;
                    }, () =>
                    {
                    }, () =>
                    {
                        // The final callback restores visibility, hazard, bullet hits, the HP bar
                        // and gravity, and sets QueuedState to 0 so actions resume.
                        E.visible = frontlayer.visible = blade.visible = blade.ishazard = true;
                        E.IGNOREBULLETS = false;
                        updatehp = true;
                        grv = _grv;
                        QueuedState = 0;
                    });
                    E.IGNOREBULLETS = true;
                    // HP 1 with MAXHP raised by one keeps the knight alive. QueuedState -1 stops
                    // Update from taking new actions.
                    E.HP = 1f;
                    E.MAXHP++;
                    QueuedState = -1;
                    se.Clear();
                    var _e = FP.GetEntity("midpoint");
                    E.StartPosition = E.Position;
                    se.Add(Events.EasyEvent(120, () =>
                    {
                        bt = 0f;
                    }, () =>
                    {
                    }, () =>
                    {
                    }));
                    Global.Bonused = true;
                }
                // Since the bonus branch leaves HP at 1, this block also runs in the same call.
                if (E.HP > 0f)
                {
                    QueuedState = 0;
                    // Uses Phase before the increment. With MAXHP 3, phase 1 becomes HP 2 and
                    // phase 2, and phase 2 becomes HP 1 and phase 3, so each phase is one HP of
                    // the bar.
                    E.HP = E.MAXHP - Phase;
                    var next = ++Phase;
                    PhaseChange(true, null);
                    // Leftover actions are dropped so that the new phase opens with its own list:
                    // 8192 in phase 2, and 1 then 2112 in phase 3.
                    actions.Clear();
                    switch (next)
                    {
                        case 2:
                            actions.AddRange(FP.array(8192));
                            break;
                        case 3:
                            actions.AddRange(FP.array(1, 2112));
                            break;
                    }
                }
            }

            public void Update(Entity _e)
            {
                // The knight takes 75% damage in phase 3.
                E.DMGMODIFIER = Phase == 3 ? 0.75f : 1f;
                xdif = E.x - prevx;
                // xt grows by 0.125 plus 0.3 times the horizontal move. yt grows by 0.025 plus
                // 0.25 times the vertical move, so yt can shrink while the knight rises.
                xt += 0.125f + Math.Abs(xdif * 0.3f);
                ydif = E.y - prevy;
                yt += 0.025f + ydif * 0.25f;
                prevx = E.x;
                prevy = E.y;
                if (updatehp)
                    SetBossHP(E.HP, Phase, E.MAXHP);
                else
                    SetBossHP(0f, 1f, 1f);
                pdif = E.Position - pPrev;
                pPrev = E.Position;
                E.collidable = activated;
                // Example: at HP 1 of 3, percent is about 0.67 and inversepercent about 0.33.
                percent = FP.lerp(1f, 0f, E.HP / E.MAXHP);
                inversepercent = FP.lerp(0f, 1f, E.HP / E.MAXHP);
                t++;
                p.SecondCenter = true;
                // Puts the knight in the player's second camera target.
                Player.SecondCameraPos = E.Position;
                Player.CamLerp = 0.6f;
                if (E.HP > 0f && activated)
                {
                    // 1 + floor(2*percent) gives 1 at full HP, 2 at HP 1 of 3 and 3 at 0. The tick
                    // test inside does not change during the loop, so all of them emit on the same
                    // tick.
                    var smokes = 1 + (int)Math.Floor(2f * percent);
                    while (smokes-- > 0)
                    {
                        // Smoke appears only below half HP, every floor(5 + 5*inversepercent)
                        // ticks; at HP 1 of 3 that is every 6 ticks.
                        if (E.visible && E.HP < E.MAXHP / 2f && Scene.t % Math.Floor(5f + inversepercent * 5f) == 0 && state != "dying")
                        {
                            Scene.Emit.play(FX.Angular, FP.array<float>(
                                E.x + E.levelWidth / 2 + FP.randrange((uint)(E.levelWidth / 4f), false),
                                E.y,
                                1.25f + FP.randrange(25u, false) * 0.01f,
                                90 - FP.randrange(22u, false),
                                60f), FX.SmokeMediumAnim, true);
                        }
                    }
                    // Blinks below a quarter of HP, every floor(10 + 20*inversepercent) ticks.
                    if (E.HP < E.MAXHP / 4f && Scene.t % Math.Floor(10f + inversepercent * 20f) == 0 && state != "dying")
                    {
                        E.blink = 2f;
                    }
                    if (cornered >= 60f && cornered > -1f)
                    {
                        cornered = -30f;
                        // Queues the move sequence directly, outside the actions list. The -30
                        // means 90 more counts are needed before it can happen again.
                        se.AddList(populate(4));
                    }
                    // Falling speed moves toward a cap of 8 by grv each step, and horizontal speed
                    // bleeds off by 0.1.
                    if (!E.onGround)
                        E.spd.Y = FP.approach(E.spd.Y, 8f, grv);
                    E.spd.X = FP.approach(E.spd.X, 0f, 0.1f);
                    // When the player is higher than the knight (player.y + 8 < E.y) and jump is
                    // idle, jump is set to 120. It counts down by 1 at the end of the active
                    // block.
                    if (FP.sign(Scene.player.y + 8f - E.y) == -1 && jump == 0f)
                    {
                        jump = 120f;
                    }
                    // Both hop movement and action dequeuing run only on the ground, once
                    // jumpdelay has reached chargemax.
                    if (E.onGround && jumpdelay >= chargemax)
                    {
                        jumpdelay = 0f;
                        if (state == "")
                            state = "moving";
                        // Chasing is off in phase 0 and while the kill plane is queued.
                        if (state == "moving" && Phase > 0 && QueuedState != 32)
                        {
                            // Only horizontal distance counts.
                            var distance = FP.distance(E.cX, 0f, p.cX, 0f);
                            Sound.impactsoft.Play();
                            // Keeps a preferred distance of 100, or 80 in phase 2. For example, in
                            // phase 1 at distance 60 it backs off at 2*movedampen, at 150 it
                            // closes in at 2.5*movedampen, and at exactly 100 it drifts back at
                            // 0.5*movedampen.
                            E.spd.X = distance < (Phase != 2 ? 100 : 80)
                                ? -FP.sign(p.cX - E.cX) * (2f * movedampen)
                                : distance > (Phase != 2 ? 100 : 80)
                                    ? FP.sign(p.cX - E.cX) * 2.5f * movedampen
                                    : -FP.sign(p.cX - E.cX) * 0.5f * movedampen;
                            // Beyond 128 the dampening goes to 1 and then 0.7. Between 120 and 128
                            // it keeps shrinking by 0.7 per hop down to 0.25. Within 120, while
                            // cornered is below 60, the next lines set it back to 1 and add a
                            // small hop of 2 or 3.
                            if (distance > 128f)
                                movedampen = 1f;
                            movedampen = Math.Max(0.25f, movedampen * 0.7f);
                            if (distance <= 120f && cornered < 60f)
                            {
                                movedampen = 1f;
                                E.spd.Y = -FP.choose(2, 3);
                            }
                            // Faces the player, measured from the knight's horizontal centre.
                            dir = FP.sign(p.x - (E.x + E.levelWidth / 2f));
                        }
                        // Only when no action is running. The one-tick reset event is added after
                        // the action's events, so QueuedState stays nonzero until they have been
                        // queued through.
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
                        else if (actions.Count == 0 && QueuedState == 0)
                        {
                            switch (Phase)
                            {
                                case 1:
                                    actions.AddRange(FP.array(1, 256, 1, 256, 2, 256, 1, 128, 3, 1, 128));
                                    break;
                                case 2:
                                    actions.AddRange(FP.array(1, 12, 64, 128, 3, 1, 12, 128, 3, 1, 64, 1, 64));
                                    break;
                                case 3:
                                    actions.AddRange(FP.array(1024, 1024, 1024, 8192, 12, 4160, 8192));
                                    break;
                            }
                        }
                    }
                    if (jump > 0f)
                        jump = FP.approach(jump, 0f, 1f);
                }
                // Runs once: it starts se as persistent and sets jumpdelay to 120 rather than 0.
                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 120f;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }
                // jumpdelay grows only in "moving", so setting state to "other" during the bonus
                // stops the hops.
                if (state == "moving")
                {
                    jumpdelay++;
                }
                // An inactive knight is drawn at half alpha, has no collision and is held still.
                if (!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                }
                if (charge == 0)
                    shotcharge = FP.approach(shotcharge, 0f, World.Elapsed);
            }

            /// <summary>
            /// ret is the step counter shared by PartAngle's blade states. ground is the "ground"
            /// marker's y, where BladeTrail puts its dust.
            /// </summary>
            public float ret, ground;

            /// <summary>
            /// Sets the knight up on E (the KNIGHT entry): its bullet scripts, its parts, the blade it holds, the event
            /// handler, and E's update, render and phase hooks. Three phases, one HP each.
            /// </summary>
            public void Init(ScriptFoe e)
            {
                E = e;
                p = Scene.player;
                Phase = 1;
                activated = updatehp = true;
                // Faces the player, defaulting to -1 when the player is exactly at the centre.
                dir = FP.sign(p.x - (E.x + E.levelWidth / 2f));
                if (dir == 0f) dir = -1f;
                E.stepmask = CollideType.level | CollideType.ground;
                E.delay = -1;
                E.layer = -3;
                E.interuptable = true;
                E.ishazard = false;
                // The hitbox is the level-sized square from E's origin, and ShotPoint is its
                // centre.
                E.mask = Polygon.Square(E.levelWidth, E.levelHeight, 0, 0);
                E.OLDHP = E.MAXHP = E.HP = 3f;
                ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
                ground = FP.GetEntity("ground").y;
                spawnalpha = 1f;
                shield_state = "locked";
                // Registers the five knight bullet scripts from BULLETSCRIPTDIR by name with the
                // .bum extension.
                foreach (string s in new[] { "knight_shockwave", "knight_slash", "knight_spam", "knight_raytrack", "knight_rayquake" })
                    Global.AddScript(s, "", BULLETSCRIPTDIR + s + ".bum", true);

                // The knight's parts are cut from fixed regions of one atlas and centred, so that
                // rotation and flipping happen around their middles.
                Texture2D atlas = Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas");
                head = new Image(atlas, new Rectangle(0, 0, 64, 48));
                legFront = new Image(atlas, new Rectangle(64, 0, 16, 32));
                legBack = new Image(atlas, new Rectangle(80, 0, 16, 32));
                handFront = new Image(atlas, new Rectangle(96, 0, 32, 16));
                handBack = new Image(atlas, new Rectangle(96, 16, 32, 16));
                swordgraphic = new Image(atlas, new Rectangle(128, 0, 64, 16));
                foreach (Image i in new[] { head, legFront, legBack, handFront, handBack, swordgraphic })
                    i.centerOrigin();
                chargecircle = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
                chargecircle.centerOrigin();

                // The blade starts at the shot point, and PartAngle is given to the Bullet as its
                // step.
                blade = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, PartAngle);
                blade.type = CollideType.hazard;
                // A 48 by 8 box centred on the blade; PartAngle rotates it each step.
                blade.mask = Polygon.Square(48, 8, -24, -4);
                blade.PARENT = E;
                blade.RenderScript = RenderBlade;
                FP.world.add(blade);
                // Draws the front hand one layer above the blade so that the hand covers the hilt.
                frontlayer = new GraphicEntity(handFront, 0, blade.layer + 1);
                FP.world.add(frontlayer);

                se = new SceneEventHandler();
                actions = new List<int>();
                populate = Populate;
                enable = () => state = "moving";
                // The base image is hidden; the knight is drawn by Render instead.
                E.img.visible = false;
                E.UpdateScript = Update;
                E.RenderScript = Render;
                // NextPhase moves on while HP is left; the fatal hit runs the death once (DieFunc
                // clears canRemove).
                E.PhaseChange = () =>
                {
                    NextPhase();
                    if (E.HP <= 0f && E.canRemove)
                    {
                        Cleanup();
                        OnDeath();
                    }
                };
            }

            /// <summary>
            /// The blade's step: shield_state "locked" holds it at the knight's side, "spin shot"
            /// lets a thrown blade slow down and spin, "spin return" flies it back to the shot
            /// point and "locked angreset" settles its angle before it locks again.
            /// </summary>
            public void PartAngle(Bullet b)
            {
                // xoff and yoff pull the held position slightly back toward the knight.
                b.label = "NO";
                float xoff = 12f * dir;
                float yoff = 4f;
                // A blade that is a hazard also blocks as a shield. Otherwise it reverts to a
                // plain hazard, except during 8192, when its type is left unchanged.
                if (b.ishazard)
                    b.type = CollideType.hazard | CollideType.shield;
                else if (QueuedState != 8192)
                    b.type = CollideType.hazard;
                if (shield_state == "locked" || shield_state == "spin locked" || shield_state == "locked angreset")
                {
                    // Moves 25% of the way per step toward a point 64 plus ShieldOffset.X out on
                    // the facing side.
                    b.x = FP.lerp(b.x, E.x + E.levelWidth / 2f + dir * (64f + ShieldOffset.X) - xoff, 0.25f);
                    b.y = FP.lerp(b.y, E.y + E.levelHeight / 2 + ShieldOffset.Y - yoff, 0.25f);
                }
                // "spin locked" spins the blade 35 degrees per step while it stays held.
                if (shield_state == "spin locked")
                    shieldangle -= 35;
                if (shield_state == "locked angreset")
                {
                    b.ishazard = false;
                    ShieldOffset = Vector2.Zero;
                    // Keeps 30% of the angle each step. After 5 steps it emits a ring of 5 puffs
                    // at 0, 72, 144, 216 and 288 degrees, locks, and zeroes the angle.
                    shieldangle = FP.lerp(0, shieldangle, 0.3f);
                    b.spd = Vector2.Zero;
                    if (++ret >= 5)
                    {
                        int i = 5;
                        while (i-- > 0)
                            Scene.Emit.play(FX.Angular, FP.array(b.x, b.y, 2.25f, 72 * i, 60), FX.SmokeAnim, true);
                        ret = 0;
                        shield_state = "locked";
                        shieldangle = 0;
                    }
                }
                if (shield_state == "spin shot")
                {
                    // A thrown blade loses 5% of its speed each step while spinning 25 degrees per
                    // step.
                    b.spd = FP.lerp(b.spd, Vector2.Zero, 0.05f);
                    shieldangle -= 25;
                    ret++;
                    // At step 60 it shows a warning line from the blade toward the shot point; at
                    // 120 it starts flying back.
                    if (ret == 60)
                        Warn(b.x, b.y, FP.angle(b.x, b.y, E.x + ShotPoint.X, E.y + ShotPoint.Y), 48, true, true, false);
                    if (ret >= 120)
                    {
                        ret = 0;
                        shield_state = "spin return";
                        Sound.slash.Play();
                    }
                    BladeTrail(b);
                }
                if (shield_state == "spin return")
                {
                    float f = 7;
                    // Each axis heads toward the shot point at ±7, blended in at 20% per step, so
                    // the blade homes in diagonally until it is within 16.
                    b.spd = FP.lerp(b.spd, new Vector2(b.x > E.x + ShotPoint.X ? -f : f, b.y > E.y + ShotPoint.Y ? -f : f), 0.2f);
                    shieldangle -= 25;
                    ret++;
                    BladeTrail(b);
                    if (FP.distance(b.x, b.y, E.x + ShotPoint.X, E.y + ShotPoint.Y) < 16f)
                    {
                        b.ishazard = false;
                        ret = 0;
                        shield_state = "locked angreset";
                        Sound.slash.Play();
                    }
                }
                // The offset is subtracted every step, whatever the state.
                b.x -= spawnoffset.X;
                (b.mask as Polygon).angle = (45f + shieldangle) * dir;
            }

            // Smoke along the ground under a flying blade and slash sparks, every other frame.
            void BladeTrail(Bullet b)
            {
                // Runs only on even ticks.
                if (Scene.t % 2 != 0) return;
                // Dust puffs 8 to either side at ground height appear only while the blade is not
                // overlapping level geometry; the slash spark appears either way.
                if (b.collide(CollideType.level, b.x, b.y) == null)
                {
                    Scene.Emit.play(FX.Angular, FP.array(b.x - 8, ground, 0.25f, FP.rand(360), 60f), FX.SmokeSlowAnim, true);
                    Scene.Emit.play(FX.Angular, FP.array(b.x + 8, ground, 0.25f, FP.rand(360), 60f), FX.SmokeSlowAnim, true);
                }
                Scene.Emit.play(FX.Slash, FP.array(b.x + FP.randrange(32), b.y + FP.randrange(32)), FX.SlashAnim, true);
            }

            public void RenderBlade(SpriteBatch T)
            {
                // shieldangle is in degrees; it is turned into negative radians and mirrored by
                // dir, matching the mask angle PartAngle sets.
                swordgraphic.angle = shieldangle * dir * (-MathHelper.Pi / 180f);
                // Flips horizontally against dir so that the sprite faces the same way as the
                // knight.
                swordgraphic.flip(-(int)dir, 1);
                swordgraphic.x = blade.x;
                swordgraphic.y = blade.y;
                swordgraphic.render(T);
            }
        }
    }
}
