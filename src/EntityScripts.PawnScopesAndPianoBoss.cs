/*
 * Drives scripted boss behaviour for two fights. The first part holds small helpers for the pawn
 * fight, each tied to an owner PawnFight. Some lifts the owner with an upward push that fades,
 * some emit smoke and flash bursts, and some slide it horizontally along the owner's shared bt
 * timer. PianoBoss turns attack flag masks into SceneEvent sequences, moves a platform bullet that
 * carries and tilts under the player, and draws the body, eye, pupil and light from that platform
 * and the first weak point. CastWeak wires weak-point entities into their hooks, and Die halts the
 * boss and schedules the follow-up after the death effect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Entities;
using static NowherePatrol.Entities.Events;
using static NowherePatrol.Entities.Player;
using static NowherePatrol.Engine.Sound;
using static NowherePatrol.Engine.FP;
using static NowherePatrol.Entities.Global;


//scripts! here we go!
namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        private sealed partial class PawnFight
        {
            internal sealed partial class HoverLift
            {
                /// <summary>
                /// Applies one frame of lift: bt advances first, so the push fades as bt grows,
                /// then the entity is marked airborne and the player's current x is recorded.
                /// </summary>
                public void Lift()
                {
                    // bt belongs to the owner, so every helper that advances it shares one timer;
                    // it should be reset before a new lift starts.
                    owner.bt += Elapsed(15f);
                    // Assuming FP.lerp is linear, the upward push is 1.05 at bt 0 and falls to 0
                    // at bt 1; at bt 0.5 it subtracts 0.525 from spd.Y.
                    owner.E.spd.Y -= FP.lerp(1.05f, 0f, owner.bt);
                    // Clearing onGround each frame keeps the upward speed from being cancelled by
                    // ground handling while the lift runs.
                    owner.E.onGround = false;
                    playerx = owner.p.x;
                }
            }

            /// <summary>
            /// Holds the spawn point xx, yy for one smoke burst; the caller must set both before
            /// Emit.
            /// </summary>
            internal sealed class SlowSmokeBurst
            {
                public PawnFight owner;
                public float xx;
                public float yy;

                public void Emit()
                {
                    // The loop below runs count times, once per unit, so it runs at least once as
                    // long as FP.rand returns a non-negative value.
                    int count = 1 + FP.rand(2u);
                    while (count-- > 0)
                    {
                        // Slow smoke spreads 16 units across and 8 down from xx, yy, with a random
                        // angle from FP.rand(360u).
                        Scene.Emit.play(FX.Angular, FP.array<float>(xx + FP.randrange(16u), yy + FP.randrange(8u), 0.5f, FP.rand(360u), 60f), FX.SmokeSlowAnim, true);
                        // The paired flash uses a wider 32-unit horizontal spread and fixed zero
                        // values where the smoke has 0.5 and a random angle.
                        Scene.Emit.play(FX.Angular, FP.array<float>(xx + FP.randrange(32u), yy + FP.randrange(8u), 0f, 0f, 15f), FX.FlashAnim, true);
                    }
                }
            }

            /// <summary>
            /// Runs the same lift steps as HoverLift.Lift but keeps its own playerx field.
            /// </summary>
            internal sealed class JumpLift
            {
                public PawnFight owner;
                public float playerx;

                public void Lift()
                {
                    owner.bt += Elapsed(15f);
                    owner.E.spd.Y -= FP.lerp(1.05f, 0f, owner.bt);
                    owner.E.onGround = false;
                    playerx = owner.p.x;
                }
            }

            /// <summary>
            /// Same burst shape as SlowSmokeBurst, but with short smoke and a tight flash.
            /// </summary>
            internal sealed class ShortSmokeBurst
            {
                public PawnFight owner;
                public float xx;
                public float yy;

                public void Emit()
                {
                    int count = 1 + FP.rand(2u);
                    while (count-- > 0)
                    {
                        Scene.Emit.play(FX.Angular, FP.array<float>(xx + FP.randrange(16u), yy + FP.randrange(8u), 0.5f, FP.rand(360u), 60f), FX.SmokeShortAnim, true);
                        // The flash stays within 4 by 4 units of xx, yy instead of the 32 by 8
                        // spread used by the slow bursts.
                        Scene.Emit.play(FX.Angular, FP.array<float>(xx + FP.randrange(4u), yy + FP.randrange(4u), 0f, 0f, 15f), FX.FlashAnim, true);
                    }
                }
            }

            /// <summary>
            /// Emits exactly like SlowSmokeBurst; it is a separate type with its own xx, yy and
            /// owner.
            /// </summary>
            internal sealed class SlowSmokeBurst2
            {
                public PawnFight owner;
                public float xx;
                public float yy;

                public void Emit()
                {
                    int count = 1 + FP.rand(2u);
                    while (count-- > 0)
                    {
                        Scene.Emit.play(FX.Angular, FP.array<float>(xx + FP.randrange(16u), yy + FP.randrange(8u), 0.5f, FP.rand(360u), 60f), FX.SmokeSlowAnim, true);
                        Scene.Emit.play(FX.Angular, FP.array<float>(xx + FP.randrange(32u), yy + FP.randrange(8u), 0f, 0f, 15f), FX.FlashAnim, true);
                    }
                }
            }

            /// <summary>
            /// Moves the owner from E.startX to startpos with a bounce curve, dropping dust at its
            /// feet; startpos is the destination, not the origin.
            /// </summary>
            internal sealed class BounceSlide
            {
                public PawnFight owner;
                public float startpos;

                public void Slide()
                {
                    // bt is advanced before it is sampled, so the first frame is already past the
                    // start of the curve.
                    owner.bt += Elapsed(Wait);
                    owner.E.x = FP.lerp(owner.E.startX, startpos, Easing.bounceInOut(owner.bt));
                    // The foot point is the horizontal centre and bottom edge of the entity, from
                    // levelWidth and levelHeight.
                    float footX = owner.E.x + owner.E.levelWidth / 2;
                    float footY = owner.E.y + owner.E.levelHeight;
                    // Dust spawns only on even Scene.t ticks, which halves the particle count.
                    if (Scene.t % 2 == 0)
                        Scene.Emit.play(FX.Angular, FP.array<float>(footX + FP.randrange(16u), footY + FP.randrange(2u), 0.25f, FP.rand(360u), 60f), FX.SmokeAnim, true);
                }
            }

            /// <summary>
            /// Moves the owner in a straight line from E.startX to startpos over bt.
            /// </summary>
            internal sealed class LinearSlide
            {
                public PawnFight owner;
                public float startpos;

                public void Slide()
                {
                    // x is set from bt before bt is advanced, so the position lags one step behind
                    // the timer; at bt 0 the entity sits exactly on startX.
                    owner.E.x = FP.lerp(owner.E.startX, startpos, owner.bt);
                    owner.bt += World.Elapsed;
                    // Zeroing vertical speed each frame holds the entity at its height for the
                    // whole slide.
                    owner.E.spd.Y = 0f;
                }
            }

            /// <summary>
            /// Another copy of the slow smoke and wide flash burst, with its own fields.
            /// </summary>
            internal sealed class SlowSmokeBurst3
            {
                public PawnFight owner;
                public float xx;
                public float yy;

                public void Emit()
                {
                    int count = 1 + FP.rand(2u);
                    while (count-- > 0)
                    {
                        Scene.Emit.play(FX.Angular, FP.array<float>(xx + FP.randrange(16u), yy + FP.randrange(8u), 0.5f, FP.rand(360u), 60f), FX.SmokeSlowAnim, true);
                        Scene.Emit.play(FX.Angular, FP.array<float>(xx + FP.randrange(32u), yy + FP.randrange(8u), 0f, 0f, 15f), FX.FlashAnim, true);
                    }
                }
            }

            /// <summary>
            /// Another copy of the short smoke and tight flash burst.
            /// </summary>
            internal sealed class ShortSmokeBurst2
            {
                public PawnFight owner;
                public float xx;
                public float yy;

                public void Emit()
                {
                    int count = 1 + FP.rand(2u);
                    while (count-- > 0)
                    {
                        Scene.Emit.play(FX.Angular, FP.array<float>(xx + FP.randrange(16u), yy + FP.randrange(8u), 0.5f, FP.rand(360u), 60f), FX.SmokeShortAnim, true);
                        Scene.Emit.play(FX.Angular, FP.array<float>(xx + FP.randrange(4u), yy + FP.randrange(4u), 0f, 0f, 15f), FX.FlashAnim, true);
                    }
                }
            }
        }

        private sealed partial class PianoBoss
        {
            /// <summary>
            /// The boss body; its position and speed steer the platform in UpdatePlatform.
            /// </summary>
            public ScriptFoe E;
            public int Phase;
            public float dir;
            public float jump;
            public float jumpdelay;
            public float amnt;
            public float movespeed;
            public Player p;
            public string state;
            public bool activated;
            public bool started;
            /// <summary>
            /// TurnAround adds 60 to this only while it is zero or more, so a negative value keeps
            /// it from counting turns.
            /// </summary>
            public float cornered;
            /// <summary>
            /// Timer shared with the PianoAction and scope helpers that Populate builds.
            /// </summary>
            public float bt;
            public float grv;
            public Bullet a;
            public int charge;
            public float shotcharge;
            public float percent;
            public float inversepercent;
            public float w;
            public float h;
            public float desiredX;
            /// <summary>
            /// Vertical offset of the platform from the boss top in UpdatePlatform; the up and down
            /// steps in Populate derive their targets from it.
            /// </summary>
            public float desiredY;
            public int s;
            public int spawndir;
            /// <summary>
            /// Weak-point entities; Draw reads index 0 for the eye's shield state and the pupil's
            /// anchor.
            /// </summary>
            public List<ScriptFoe> weakness;
            public CameraLock cam;
            public bool hasplayer;
            public SceneEventHandler se;
            public float walkspeed;
            public Func<int, SceneEvent[]> populate;
            public float t;
            public int QueuedState;
            public float prevx;
            public List<int> actions;
            /// <summary>
            /// Weak point whose position places the eye and light; Die removes it from the world.
            /// </summary>
            public ScriptFoe firstWeakness;
            public bool updatehp;
            /// <summary>
            /// Platform position from before this frame's move, used to carry the player by the
            /// same delta.
            /// </summary>
            public Vector2 prev;
            /// <summary>
            /// Tilt that builds up while the player stands on the platform and relaxes once they
            /// leave.
            /// </summary>
            public float maxrotate;
            public float platdist;
            /// <summary>
            /// True while the player was on the platform last frame; it picks the landing sound and
            /// triggers the speed hand-off when they step off.
            /// </summary>
            public bool hadplayer;
            public Bullet plat;
            public Image img;
            public Image foot;
            public Image eye;
            public Image pupil;
            public Image light;
            public float jumpdelayghost;
            public float walkspeedapproach;
            public float groundy;

            /// <summary>
            /// Reverses horizontal travel and counts the turn in cornered when counting is enabled.
            /// </summary>
            public void TurnAround()
            {
                if (cornered >= 0f)
                    cornered += 60f;
                E.spd.X *= -1f;
            }

            /// <summary>
            /// Creates one PianoAction for this call and returns the event list for the chosen
            /// flag, or null when no case matches (for example 0, 256 or 16384 alone).
            /// </summary>
            public SceneEvent[] Populate(int toreturn)
            {
                PianoAction action = new PianoAction();
                action.owner = this;
                SceneEvent[] events = null;
                // movefactor scales the move cases below: 60 times 3 gives 180 for the left,
                // centre and right moves.
                action.movefactor = 3;
                action.flags = toreturn;
                // Flags 16, 32 and 512 win over every other bit, in that order: flags 16|32 picks
                // 16 and 32|512 picks 32. action.flags keeps the full set, so a case can still test
                // extra bits such as 16384.
                toreturn = hasflag(toreturn, 16) ? 16 : hasflag(toreturn, 32) ? 32 : hasflag(toreturn, 512) ? 512 : toreturn;
                switch (toreturn)
                {
                    // Recentres for 180, waits 60 on a timer, then uses a 1-length event to expose
                    // the weak point.
                    case 1048576://outswing STANDARD
                        CenterMove outswing = new CenterMove();
                        outswing.attack = action;
                        outswing.owner = this;
                        outswing.waiter = 0;
                        events = FP.array<SceneEvent>(
                            EasyEvent(180, action.StartRecenter, outswing.MoveToCenter, action.NextPhase),
                            EasyEvent(60, action.ResetTimer, action.AdvanceTimer, null),
                            EasyEvent(1, null, null, action.ExposeWeakness)
                            );
                        break;
                    // A single 1-length event whose only callback shields the weak point based on
                    // the flags.
                    case 512://swing in STANDARD
                        events = FP.array<SceneEvent>(
                            EasyEvent(1, null, null, action.ShieldWeaknessByFlag)
                            );
                        break;
                    // Rise, drop and slam: the SlamScope keeps oldy and roof across its steps,
                    // both starting at 0, and the crash and slow walk follow on the PianoAction.
                    case 64:
                        SlamScope rise = new SlamScope();
                        rise.events = action;
                        rise.boss = this;
                        rise.oldy = 0f;
                        rise.roof = 0f;
                        events = FP.array<SceneEvent>(
                            EasyEvent(60, rise.Begin, rise.Drop, () => { }),
                            Events.Wait(60),
                            EasyEvent(15, action.ResetCrashTimer, rise.Slam, action.Crash),
                            Events.Wait(60),
                            EasyEvent(60, action.ResetChargeTimer, rise.Recover, action.SlowWalk)
                            );
                        break;
                    // The charge lasts 120 when bit 16384 is also set, otherwise 60; this works
                    // because action.flags still holds the full mask.
                    case 32://spin STANDARD
                        events = FP.array<SceneEvent>(
                            EasyEvent(hasflag(action.flags, 16384) ? 120 : 60, action.StartCharge, action.ConvertCharge, action.FireShot)
                            );
                        break;
                    // A single 1-length event whose callbacks begin the move and spawn the attack.
                    case 16://rush STANDARD
                        events = FP.array<SceneEvent>(
                            EasyEvent(1, action.BeginMove, null, action.SpawnAttack)
                            );
                        break;
                    // A 60-length return to the centre.
                    case 128://skid around STANDARD
                        events = FP.array<SceneEvent>(
                            EasyEvent(60, action.BeginReturn, action.ReturnToCenter, action.EndReturn)
                            );
                        break;
                    // Cases 8, 7 and 6 move left, to the centre and right, each lasting 60 times
                    // movefactor.
                    case 8:
                        events = FP.array<SceneEvent>(
                            EasyEvent(60 * action.movefactor, action.BeginMoveLeft, action.MoveLeft, action.SnapLeft)
                            );
                        break;
                    case 7:
                        events = FP.array<SceneEvent>(
                            EasyEvent(60 * action.movefactor, action.BeginMoveCenter, action.MoveCenter, action.SnapCenter)
                            );
                        break;
                    case 6:
                        events = FP.array<SceneEvent>(
                            EasyEvent(60 * action.movefactor, action.BeginMoveRight, action.MoveRight, action.SnapRight)
                            );
                        break;
                    // Steps up 8 units from desiredY, bounded by 0 and -24; from desiredY -8 the
                    // target is -16.
                    case 1:
                        ZigScope up = new ZigScope();
                        up.events = action;
                        up.boss = this;
                        up.nextY = FP.clamp(desiredY - 8f, 0f, -24f);
                        events = FP.array<SceneEvent>(
                            EasyEvent(15, action.BeginVerticalMove, up.Step, null)
                            );
                        break;
                    // Steps down 8 units from desiredY, with the same bounds as case 1.
                    case 2:
                        ZagScope down = new ZagScope();
                        down.events = action;
                        down.boss = this;
                        down.nextY = FP.clamp(desiredY + 8f, 0f, -24f);
                        events = FP.array<SceneEvent>(
                            EasyEvent(15, action.BeginVerticalReturn, down.Step, null)
                            );
                        break;
                    // Cases 3, 4 and 5 are plain waits of 60, 15 and 180.
                    case 3:
                        //wait
                        events = FP.array<SceneEvent>(Events.Wait(60));
                        break;
                    case 4:
                        events = FP.array<SceneEvent>(Events.Wait(15));
                        break;
                    case 5:
                        events = FP.array<SceneEvent>(Events.Wait(180));
                        break;
                }
                // A null result must be handled by the caller, since unmatched flags leave events
                // unset.
                return events;
            }

            /// <summary>
            /// Runs once per frame for the platform bullet: it places it on the boss, carries or
            /// pushes the player, and sets its tilt.
            /// </summary>
            public void UpdatePlatform(Bullet bul)
            {
                // prev must be stored before the move so that Position minus prev below is this
                // frame's displacement.
                prev = bul.Position;
                bul.x = E.x + E.levelWidth / 2;
                // The platform sits at the boss's horizontal centre, h above its top, shifted by
                // desiredY.
                bul.y = E.y - h + desiredY;
                // When the boss is dead, the platform is destroyed and a white flash is set now
                // and again 0.25 later through Alarm.
                if (!E.alive)
                {
                    bul.destroy();
                    WhiteFlash = new Vector2(1f, 0.25f);
                    Alarm.add(() => WhiteFlash = new Vector2(1f, 0.25f), 0.25f);
                }
                // The current angle is read before any branch changes it, so the free branch eases
                // from last frame's tilt.
                float plang = (bul.mask as Polygon).angle;
                // Fires only on the frame jumpdelay equals the truncated 60*amnt/1.35; with amnt
                // 1.35 that is frame 60. The sound is heavy if the player was riding, soft
                // otherwise.
                if (jumpdelay == (int)(60f * amnt / 1.35f))
                {
                    if (hadplayer)
                        impactheavy.Play();
                    else
                        impactsoft.Play();
                }
                // The player counts as riding when they overlap a point 2 units above the
                // platform; the assignment also updates hasplayer.
                if (hasplayer = (bul.collide(CollideType.player, bul.x, bul.y - 2f) != null))
                {
                    // Moves the player by the platform's own displacement so they ride along
                    // without sliding.
                    p.Position += bul.Position - prev;
                    hadplayer = true;
                    if (jumpdelay == (int)(60f * amnt / 1.35f))
                        Scene.DoShake = new Vector3(0f, 4f, 10f);
                    if (p.onGround)
                    {
                        // With the player 50 units right of centre, the tilt target is 50*0.2*-1 =
                        // -10 and the platdist target is +50; tilt eases 1% per frame, platdist
                        // 10%.
                        maxrotate = FP.lerp(maxrotate, FP.distance(bul.x, bul.y, p.x, bul.y) * 0.2f * sign(bul.x - p.x), 0.01f);
                        platdist = FP.lerp(platdist, FP.distance(bul.x, 0, p.x, 0) * -sign(bul.x - p.x), 0.1f);
                    }
                    (bul.mask as Polygon).angle = maxrotate;
                }
                else
                {
                    // On the frame the player leaves, they get half the boss's horizontal speed,
                    // once, before hadplayer clears.
                    if (hadplayer)
                    {
                        hadplayer = false;
                        p.spd.X += E.spd.X / 2;
                    }
                    int push = 1;
                    // Two passes, with push 1 and then push 0; each pass nudges the player by up
                    // to three steps of the platform's last horizontal move times -push while they
                    // still overlap.
                    for (int i = 2; i-- > 0; push--)
                    {
                        int maxits = 0;
                        while (bul.collide(CollideType.player, bul.x + push * 2, bul.y) != null && maxits < 3)
                        {
                            Scene.player.x += (bul.x - bul.previous.X) * -push;
                            maxits++;
                        }
                    }
                    (bul.mask as Polygon).angle = FP.LerpAngle(plang, (this.E.x - prevx) * chargemax * -0.017453292f, 0.1f);
                    (bul.mask as Polygon).angle = FP.approach(plang, (this.E.x - prevx) * chargemax * -0.017453292f, 1f);
                    // Both values relax 10% per frame toward zero, so the tilt built up while
                    // carrying fades away.
                    maxrotate = FP.lerp(maxrotate, 0, 0.1f);
                    platdist = FP.lerp(platdist, 0, 0.1f);
                }
            }

            /// <summary>
            /// Positions and renders the body, eye and pupil, then sets the light's blend,
            /// visibility and brightness.
            /// </summary>
            public void Draw(SpriteBatch T)
            {
                // The body sprite follows the platform, 34 units above it, so it moves with any
                // carry and tilt.
                img.x = plat.x;
                img.y = plat.y - 34f;

                light.x = firstWeakness.cX;
                light.y = firstWeakness.cY;
                light.scale = 1f;

                // -0.017453292 is the negative of π/180, turning the polygon's angle into the
                // sprite's angle with the opposite sign.
                img.angle = (plat.mask as Polygon).angle * -0.017453292f;

                img.render(T);

                eye.x = firstWeakness.x;
                eye.y = firstWeakness.y;

                // The eye closes toward scale 0 at 20% per frame while weakness[0] ignores
                // bullets, and opens toward 1 otherwise.
                eye.scaleY = FP.lerp(eye.scaleY, weakness[0].IGNOREBULLETS ? 0f : 1f, .2f);
                pupil.scaleY = eye.scaleY;

                eye.render(T);

                // The pupil is pulled from weakness[0] toward the player by up to 10 times
                // eye.scaleY, so a closing eye draws the pupil in.
                Vector2 v = FP.anchorTo(p.Position, weakness[0].Position, 10f*eye.scaleY);
                pupil.x = v.X; pupil.y = v.Y;
                // When HP is zero or less, or updatehp is false, the pupil jitters by a random
                // offset each frame.
                if(E.HP <= 0f || !updatehp)
                {
                    pupil.x += FP.randrange(6u);
                    pupil.y += FP.randrange(6u);
                }
                // Keeps the pupil within the 10-unit band below weakness[0].y.
                pupil.y = FP.clamp(pupil.y, weakness[0].y, weakness[0].y + 10f);

                pupil.render(T);

                light.blend = PSBlendState.Lighten;

                // Light brightness follows HP: 0.35 at full, 0.225 at half and 0.1 at zero.
                float c = .1f + ((E.HP / E.MAXHP) * .25f);
                // The light is hidden while the boss is using the flash shader.
                light.visible = E.shader != Enemy.flash;
                light.color = new Color(c, c, c, 1f);
            }

            /// <summary>
            /// This turns the given entity into a weak point whose HP and MAXHP both start at hp.
            /// It collides as a hazard, but ishazard is false. Damage, update and render go through
            /// the InitScope hooks. The entity must be a ScriptFoe.
            /// </summary>
            public void CastWeak(float hp, int size, Entity _W)
            {
                // InitScope holds the boss and weak point so that its Damaged, Update and Render
                // hooks can reach both; a non-ScriptFoe makes W null and the HP line throws.
                InitScope weak = new InitScope();
                weak.boss = this;
                weak.W = _W as ScriptFoe;
                weak.W.HP = weak.W.MAXHP = hp;
                weak.W.ishazard = false;
                weak.W.type = CollideType.hazard;
                weak.W.damagedscript = weak.Damaged;
                weak.W.layer = -4;
                weak.W.UpdateScript = weak.Update;
                weak.W.RenderScript = weak.Render;
            }

            /// <summary>
            /// Stops the boss and its weak point, clears the event handler, removes the weak point,
            /// and schedules Global.TestEnt.Proxy(1) after the death effect.
            /// </summary>
            public void Die()
            {
                // canRemove is cleared on both entities before the weak point is taken out of the
                // world below.
                this.E.canRemove = false;
                this.firstWeakness.canRemove = false;
                this.E.spd.X = 0f;
                this.movespeed = 0f;
                PhaseChange(true);
                // The handler is cleared before QueuedState is set to -1, so no pending event
                // remains queued.
                this.se.Clear();
                this.QueuedState = -1;
                world.remove(this.firstWeakness);
                // DieFunc runs over a rectangle centred on the platform, from 32 above it to three
                // platform-heights tall; its result divided by 60 is the Alarm delay.
                Alarm.add(() => Global.TestEnt.Proxy(1), DieFunc(E, getRect((plat.x) - plat.width / 2, plat.y - 32, plat.width, plat.height * 3), 1f, true)/60);
            }
        }
    }
}
