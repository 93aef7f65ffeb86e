/*
 * Scripts two bosses' moves and attacks as small scope objects whose methods become the start,
 * step and end hooks of scene events. For BellBoss, BossEvents turns one integer action code into
 * an event array. The low bits pick the move, 1024/2048 the hand, 64/128/16/512 the sweep and the
 * high bits a bullet script. Update takes codes from actions, passes each to populate, plays the
 * result on se and refills the queue by Phase. Most scopes ease desiredX/desiredY or a hand's
 * position against the shared clock bt, and Update's hover then pulls the entity toward cam plus
 * desiredX/Y. The hands are ScriptFoe entities set up by init and welded to the two ropes while
 * INDEX.Y is 1; their damage goes to the boss, and IfDead runs the bonus round, the phase changes
 * and the death.
 */
using System;
using NowherePatrol.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine.graphics;
using System.Collections.Generic;
using System.Linq;
using NowherePatrol.Entities;

namespace NowherePatrol
{
    public partial class EntityScripts : NowherePatrol.Engine.Script
    {
        // The piano boss's scopes (PianoBoss, EntityScripts.PawnScopesAndPianoBoss.cs), kept under their readable names:
        // CenterMove is the outswing step, SlamScope the rise, ZigScope/ZagScope the up/down
        // steps and InitScope the weak point's hooks; their events scope is PianoBoss's PianoAction.
        private sealed partial class PianoBoss
        {
            internal sealed partial class CenterMove
            {
                public PianoAction attack;
                public PianoBoss owner;
                /// <summary>
                /// 0 until the warning has been added, then 1, so AddWarn runs at most once per
                /// scope.
                /// </summary>
                public int waiter;

                /// <summary>
                /// Per-frame step: bt grows by a third of Elapsed, so this glide takes three times
                /// as long as a step adding Elapsed whole. As bt goes from 0 to 1, desiredX/Y lerp
                /// from the entity's start point to (WIDTH/2 + 32, 0) and walkspeed drops from 4 to
                /// 2.
                /// </summary>
                public void MoveToCenter()
                {
                    owner.bt += World.Elapsed / 3f;
                    // Past the halfway point the warning is added once; the waiter check keeps
                    // later frames from adding it again.
                    if (owner.bt > 0.5f && waiter == 0)
                    {
                        waiter = 1;
                        AddWarn(null);
                    }
                    owner.desiredX = FP.lerp(owner.E.startX, Game1.WIDTH / 2 + 32, owner.bt);
                    owner.desiredY = FP.lerp(owner.E.startY, 0f, owner.bt);
                    owner.walkspeed = FP.lerp(4f, 2f, owner.bt);
                }
            }

            internal sealed class SlamScope
            {
                public PianoAction events;
                public PianoBoss boss;
                public float oldy;
                public float roof;

                /// <summary>
                /// Only Begin zeroes bt. Drop, Slam and Recover each ease against bt as they find
                /// it and do not reset it themselves.
                /// </summary>
                public void Begin()
                {
                    boss.walkspeed = 4f;
                    oldy = boss.desiredY;
                    boss.bt = 0f;
                    // roof is fixed here from E.y and the boss's h, so later motion of E does not
                    // move the slam target.
                    roof = 16f - boss.E.y + boss.h + 54f;
                }

                public void Drop()
                {
                    boss.bt += World.Elapsed;
                    // desiredY dips 24 past oldy with quadOut, fast at first and slowing at the
                    // end.
                    boss.desiredY = FP.lerp(oldy, oldy + 24f, Easing.quadOut(boss.bt));
                }

                public void Slam()
                {
                    // Four times Drop's rate, so from the same bt this curve finishes in a quarter
                    // of the time.
                    boss.bt += World.Elapsed * 4f;
                    boss.desiredY = FP.lerp(oldy + 24f, roof, Easing.quadOut(boss.bt));
                    // The kill applies only while hasplayer is set and the player's y is 32 or
                    // less; players further down are not touched here.
                    if (boss.hasplayer && boss.p.y <= 32f)
                    {
                        Global.HP = 0f;
                    }
                }

                public void Recover()
                {
                    boss.bt += World.Elapsed;
                    // backInOut overshoots at both ends, so desiredY briefly passes roof and then
                    // oldy on the way back.
                    boss.desiredY = FP.lerp(roof, oldy, Easing.backInOut(boss.bt));
                }
            }

            internal sealed class ZigScope
            {
                public PianoAction events;
                public PianoBoss boss;
                public float nextY;

                public void Step()
                {
                    // Bounces desiredY from the entity's startY to nextY at four times Elapsed per
                    // frame; ZagScope runs the same body with its own nextY.
                    boss.bt += World.Elapsed * 4f;
                    boss.desiredY = FP.lerp(boss.E.startY, nextY, Easing.bounceInOut(boss.bt));
                }
            }

            internal sealed class ZagScope
            {
                public PianoAction events;
                public PianoBoss boss;
                public float nextY;

                public void Step()
                {
                    boss.bt += World.Elapsed * 4f;
                    boss.desiredY = FP.lerp(boss.E.startY, nextY, Easing.bounceInOut(boss.bt));
                }
            }

            internal sealed class InitScope
            {
                public PianoBoss boss;
                public ScriptFoe W;

                public void Damaged(float dmg)
                {
                    // Damage is clamped to [0, current HP], so HP can only fall. For example, HP
                    // 10 with dmg 3 gives 7, dmg 15 gives 0, and dmg -5 gives 15, which is clamped
                    // back to 10.
                    boss.E.HP = FP.clamp(boss.E.HP - dmg, 0f, boss.E.HP);
                }

                /// <summary>
                /// Runs every frame. It copies the entity's position into INDEX.X/Y for Render and
                /// keeps the weak point unsolid and harmless. In phase 0 it sets IGNOREBULLETS,
                /// which nothing here clears.
                /// </summary>
                public void Update(Entity _w)
                {
                    W.ishazard = false;
                    W.INDEX.X = _w.x;
                    W.INDEX.Y = _w.y;
                    W.stepmask = CollideType.none;
                    W.interuptable = true;
                    if (boss.Phase == 0) W.IGNOREBULLETS = true;
                    // While INDEX.Z is 0 the boss's shotcharge drains toward 0 by Elapsed per
                    // frame; a nonzero INDEX.Z leaves it as it stands.
                    if (W.INDEX.Z == 0)
                        boss.shotcharge = FP.approach(boss.shotcharge, 0f, World.Elapsed);
                }

                public void Render(SpriteBatch T)
                {
                    // The warning sits at the position Update stored and is sized by the boss's
                    // shotcharge.
                    Scene.ShotWarn(new Vector2(W.INDEX.X, W.INDEX.Y), boss.shotcharge, 1.25f, T);
                }
            }
        }

        private sealed partial class BellBoss
        {
            /// <summary>
            /// The boss entity; its HP, position, layer and shader feed every other part of the
            /// script.
            /// </summary>
            public ScriptFoe E;
            public float dir;
            /// <summary>
            /// Set to 120 when the player is above the boss, then counted down by 1 on each active
            /// frame.
            /// </summary>
            public float jump;
            public float jumpdelay;
            public float amnt;
            public float movespeed;
            public Player p;
            /// <summary>
            /// -1 queues the snipe and alarms, 0 idles until AlarmsEnd raises it, and 1 to 5 pick
            /// Update's action lists; IfDead raises it by one on each non-fatal phase hit.
            /// </summary>
            public int Phase;
            /// <summary>
            /// "moving" lets Update run the hover and speeds the rope welds. "fist" stops the
            /// hover, an empty string is turned into "moving", and "dying" suppresses the low-HP
            /// blink.
            /// </summary>
            public string state;
            public bool activated;
            public bool started;
            /// <summary>
            /// Shared easing clock: start hooks zero it and step hooks add to it, so only one
            /// running curve can use it at a time.
            /// </summary>
            public float bt;
            /// <summary>
            /// Update keeps each of these bullets attached while it is not removed: a to
            /// firstWeakness, b to secondWeakness and c to the shot point.
            /// </summary>
            public Bullet a;
            public Bullet b;
            public Bullet c;
            /// <summary>
            /// Offset from E's position where the spiral and the final shot are fired and the
            /// boss's charge warning is drawn.
            /// </summary>
            public Vector2 ShotPoint;
            public Image chargecircle;
            /// <summary>
            /// Nonzero makes Update build shotcharge through convert toward chargemax; zero lets it
            /// drain by Elapsed per frame.
            /// </summary>
            public int charge;
            /// <summary>
            /// -1 once the hands have attached: E then sits on entity layer -2 and takes bullets.
            /// Otherwise E uses layer 3, drawn at scale 0.75 when this is 1.
            /// </summary>
            public int layer;
            public float shotcharge;
            /// <summary>
            /// percent runs from 0 at full HP to 1 at none, and inversepercent the other way; for
            /// example, 30 of 120 HP gives 0.75 and 0.25.
            /// </summary>
            public float percent, inversepercent;
            /// <summary>
            /// Targets relative to cam. The hover moves E toward cam plus these, with the x target
            /// naming the boss's horizontal centre.
            /// </summary>
            public float desiredX;
            public float desiredY;
            public float t;
            public float bullett;
            /// <summary>
            /// deltat bounces between 0 and 1 by tsign times Elapsed, feeding the hover's ±8 bob;
            /// tsign flips sign whenever deltat leaves that range.
            /// </summary>
            public float deltat;
            public float tsign;
            public List<ScriptFoe> weakness;
            /// <summary>
            /// Each array is indexed 0 to 2 by a code's 64 and 128 bits; bit 16 picks UpDownPoints
            /// and its absence LeftRightPoints.
            /// </summary>
            public Vector4[] UpDownPoints;
            public Vector4[] LeftRightPoints;
            /// <summary>
            /// Bit 1024 names the first hand and 2048 the second. While INDEX.Y is 1, Update welds
            /// the first to lefty and the second to righty.
            /// </summary>
            public ScriptFoe firstWeakness;
            public ScriptFoe secondWeakness;
            public Rope lefty;
            public Rope righty;
            /// <summary>
            /// If unset, it is looked up by the name "CAM" on the first active frame.
            /// </summary>
            public CameraLock cam;
            /// <summary>
            /// False during the bonus round: the boss bar is fed 0 and Update's whole active block
            /// is skipped.
            /// </summary>
            public bool updatehp;
            /// <summary>
            /// Called with each code taken from actions; the events it returns are added to se.
            /// </summary>
            public Func<int, SceneEvent[]> populate;
            /// <summary>
            /// -1 freezes the queue and the hover, 0 lets the next code start, and any other value
            /// is the code now playing.
            /// </summary>
            public int QueuedState;
            public SceneEventHandler se;
            /// <summary>
            /// Queue of BossEvents codes, consumed from the front and refilled from Phase once
            /// empty.
            /// </summary>
            public List<int> actions;
            public float jumpdelayghost;
            /// <summary>
            /// Per-frame motion of E; xt and yt grow from it and drive the wings and the back
            /// texture's scroll.
            /// </summary>
            public float xdif;
            public float ydif;
            public float prevx;
            public float prevy;
            public float xt;
            public float yt;
            public Image light;
            public Spritemap body;
            public Image back;
            /// <summary>
            /// Mask textures for back: the first while E blinks, the second otherwise.
            /// </summary>
            public Texture2D yaranaika;
            public Texture2D yaranaika2;
            public Image link;
            public Image wing;
            public Spritemap hand;

            // Shared state of one BossEvents call: the steps of the movement cases ease desiredX/Y
            // from where they stood to a target over the event's time.
            internal sealed class EventScope
            {
                public BellBoss boss;
                /// <summary>
                /// The raw code as passed to BossEvents, kept after toreturn is collapsed, so
                /// Script() and the 48 test still see its high and low bits.
                /// </summary>
                public int flags;
                public ScriptFoe leftorright;
                /// <summary>
                /// Divides bt's growth in MoveStep; BossEvents scales movelen by the same factor.
                /// </summary>
                public int movemulti;
                public bool reversedir;
                /// <summary>
                /// 0 for the first hand and 1 otherwise; FistEnd turns it into bullet index -1 or
                /// 1.
                /// </summary>
                public int whichhand;
                public float startx, starty, nextx, nexty;

                /// <summary>
                /// Starts an eased move from the desired point as it stands when the event begins,
                /// not when BossEvents built the scope.
                /// </summary>
                public void MoveTo(float x, float y)
                {
                    boss.bt = 0f;
                    boss.state = "moving";
                    startx = boss.desiredX;
                    starty = boss.desiredY;
                    nextx = x;
                    nexty = y;
                }

                public void MoveStep()
                {
                    boss.bt += World.Elapsed / movemulti;
                    // bt is clamped before easing, so steps after bt reaches 1 hold the target.
                    boss.desiredX = FP.lerp(startx, nextx, Easing.quadInOut(FP.clamp(boss.bt, 0f, 1f)));
                    boss.desiredY = FP.lerp(starty, nexty, Easing.quadInOut(FP.clamp(boss.bt, 0f, 1f)));
                }

                /// <summary>
                /// These only restart the clock; RiseScope.Step supplies the curve.
                /// </summary>
                public void RiseStart() { boss.bt = 0f; boss.state = "moving"; }
                public void SinkStart() { boss.bt = 0f; boss.state = "moving"; }
                // Crossing mirrors the boss to the other half of the screen.
                public void CrossStart() { MoveTo(Game1.WIDTH - boss.desiredX, boss.desiredY); }
                public void CrossStep() { MoveStep(); }
                /// <summary>
                /// The opposite quarter: a desiredX left of centre goes to 0.75 WIDTH, otherwise to
                /// 0.25 WIDTH, at height HEIGHT/2 - 64.
                /// </summary>
                public void CornerStart() { MoveTo(boss.desiredX < Game1.WIDTH / 2 ? Game1.WIDTH * 0.75f : Game1.WIDTH * 0.25f, Game1.HEIGHT / 2 - 64); }
                public void CornerStep() { MoveStep(); }
                public void PillarTwoStart() { MoveTo(Game1.WIDTH / 2, Game1.HEIGHT / 2 + 32); }
                public void PillarTwoStep() { MoveStep(); }
                // Sniping moves over the player and fires the spiral when it arrives.
                public void SnipeStart() { MoveTo(FP.clamp(boss.p.x, Game1.WIDTH * 0.25f, Game1.WIDTH * 0.75f), boss.desiredY); }
                public void SnipeStep()
                {
                    MoveStep();
                    // The a == null test lets only one spiral out per snipe; End later clears a.
                    if (boss.bt >= 1f && boss.a == null)
                        FP.world.add(boss.a = new Bullet(boss.E.x + boss.ShotPoint.X, boss.E.y + boss.ShotPoint.Y, null, "bell_spiral"));
                }
                public void AlarmsHold() { boss.E.spd = Vector2.Zero; }
                /// <summary>
                /// Pulls desiredX 5% of the way toward the player's x on each frame of the hold.
                /// </summary>
                public void ChaseHold() { boss.desiredX = FP.lerp(boss.desiredX, boss.p.x, 0.05f); }
                public void AttachHold() { boss.E.spd = Vector2.Zero; }
                // The intro's alarms end the idle phase: the boss attaches its hands next.
                public void AlarmsEnd()
                {
                    End();
                    // A phase of 1 or more is left alone, so only a run from phase 0 or below
                    // raises it and queues the attach.
                    if (boss.Phase <= 0)
                    {
                        boss.Phase = 1;
                        boss.actions.Add(13);
                    }
                }
                public void SlideEnd() { End(); }
                public void ChaseEnd() { End(); }
                public void AttachEnd() { boss.layer = -1; End(); }
                // Attaching puts the boss on layer -1, where it and its hands take bullets; a boss
                // already there skips it.
                public void AttachSkip() { End(); }
                /// <summary>
                /// Shared tail: restarts bt, forgets bullet a and returns to "moving" so Update
                /// resumes the hover.
                /// </summary>
                public void End()
                {
                    boss.bt = 0f;
                    boss.a = null;
                    boss.state = "moving";
                }
                // The bullet script a flags word names in its high bits (none: null).
                public string Script(string none = null)
                {
                    // Bits are tested from 2 << 21 upward and the first match wins. For example,
                    // 5242880 = (1 << 20) + (2 << 21) names "bell_flameloop".
                    return hasflag(flags, 2 << 21) ? "bell_flameloop" : hasflag(flags, 2 << 22) ? "bell_balloonspawn" : hasflag(flags, 2 << 23) ? "bell_heartwave"
                        : hasflag(flags, 2 << 24) ? "bell_knifejuggle" : hasflag(flags, 2 << 25) ? "bell_knifeswirl" : hasflag(flags, 2 << 26) ? "bell_knifetrack"
                        : hasflag(flags, 2 << 27) ? "bell_trackerflame" : hasflag(flags, 2 << 28) ? "bell_spiral" : none;
                }
                // INDEX.Z 1 holds the hand's charge, INDEX.Y 0 frees it from its rope.
                public void FistChargeStart() { boss.bt = 0f; boss.charge = 0; leftorright.INDEX.Z = 1; }
                public void FistStrikeEnd() { leftorright.INDEX.Z = 0; leftorright.INDEX.Y = 1; End(); }
                // 8192: the chosen hand charges, then fires the script of the high bits, if any.
                public void FistStart()
                {
                    boss.state = "fist";
                    // With no script named, the hand does not charge and FistEnd fires nothing, so
                    // the event only waits.
                    if (leftorright != null && Script() != null) leftorright.INDEX.Z = 1;
                }
                public void FistEnd()
                {
                    if (leftorright != null && Script() != null)
                    {
                        leftorright.INDEX.Z = 0;
                        Bullet d;
                        // The bullet starts at the hand with the hand as PARENT; the index is -1
                        // for whichhand 0 and 1 for whichhand 1.
                        FP.world.add(d = new Bullet(leftorright.x, leftorright.y, null, Script()));
                        d.PARENT = leftorright;
                        d.index = whichhand * 2 - 1;
                    }
                    End();
                }
                // 1 << 20: the boss charges, then fires the script of the high bits from its shot
                // point.
                public void FinalStep() { boss.bt = 0f; boss.charge = 1; }
                /// <summary>
                /// With no high bit set, the default "testbullet" is fired. index carries dir, the
                /// sign toward the player, and charge 0 lets shotcharge drain afterward.
                /// </summary>
                public void FinalEnd()
                {
                    FP.world.add(boss.c = new Bullet(boss.E.x + boss.ShotPoint.X, boss.E.y + boss.ShotPoint.Y, null, Script("testbullet")));
                    boss.c.PARENT = boss.E;
                    boss.c.index = (int)boss.dir;
                    boss.charge = 0;
                    End();
                }
            }

            // Two-leg moves (cases int.MinValue, 9, 10, 13): out to one side, then back to startx.
            internal class TwoLegScope
            {
                public EventScope scope;
                public BellBoss boss;
                /// <summary>
                /// oldx is where the current leg starts; startx, set by BossEvents to desiredX when
                /// the code was built, is where the second leg returns.
                /// </summary>
                public float oldx;
                public float startx;
                public float side;

                public void FirstStart()
                {
                    boss.bt = 0f;
                    oldx = boss.desiredX;
                    // The far quarter: from 0.3 WIDTH, which is left of centre, the boss goes to
                    // 0.75 WIDTH.
                    side = oldx < Game1.WIDTH / 2 ? Game1.WIDTH * 0.75f : Game1.WIDTH * 0.25f;
                }
                public void FirstStep()
                {
                    boss.bt += World.Elapsed;
                    boss.desiredX = FP.lerp(oldx, side, Easing.quadInOut(FP.clamp(boss.bt, 0f, 1f)));
                }
                public void SecondStart()
                {
                    boss.bt = 0f;
                    // Re-snapshots, so the return starts wherever the hold left desiredX
                    // (ChaseHold moves it).
                    oldx = boss.desiredX;
                }
                public void SecondStep()
                {
                    boss.bt += World.Elapsed;
                    boss.desiredX = FP.lerp(oldx, startx, Easing.quadInOut(FP.clamp(boss.bt, 0f, 1f)));
                }
            }
            /// <summary>
            /// These subclasses add nothing; they only give each code its own scope type.
            /// </summary>
            internal sealed class AlarmScope : TwoLegScope { }
            internal sealed class SlideScope : TwoLegScope { }
            internal sealed class ChaseScope : TwoLegScope { }
            internal sealed class AttachScope : TwoLegScope { }

            internal class RiseScope
            {
                public EventScope scope;
                public BellBoss boss;
                public float nextY;
                /// <summary>
                /// NaN means the start height is not yet taken: the first Step reads desiredY when
                /// the event plays, not when the scope was built.
                /// </summary>
                float oldy = float.NaN;

                public void Step()
                {
                    if (float.IsNaN(oldy)) oldy = boss.desiredY;
                    boss.bt += World.Elapsed;
                    boss.desiredY = FP.lerp(oldy, nextY, Easing.quadInOut(FP.clamp(boss.bt, 0f, 1f)));
                }
            }
            internal sealed class SinkScope : RiseScope { }

            // A fist strike: the hand (scope.leftorright) flies to the start of vec (X, Y), charges,
            // then sweeps to its end (W, Z) firing attack (FireSweep, .19); reversedir swaps the
            // ends. The points are relative to the camera.
            internal sealed partial class FistScope
            {
                public EventScope scope;
                public BellBoss boss;
                public Vector4 vec;
                public string attack;
                public float startx;
                public float starty;

                public void WarnStart()
                {
                    boss.bt = 0f;
                    boss.state = "fist";
                    // INDEX.Y 0 unwelds the hand, so Update stops pinning it to its rope while it
                    // flies to the sweep start.
                    scope.leftorright.INDEX.Y = 0;
                    startx = scope.leftorright.x;
                    starty = scope.leftorright.y;
                    float x0 = scope.reversedir ? vec.W : vec.X, y0 = scope.reversedir ? vec.Z : vec.Y;
                    float x1 = scope.reversedir ? vec.X : vec.W, y1 = scope.reversedir ? vec.Y : vec.Z;
                    // The warning is drawn at the sweep start, facing along the sweep toward its
                    // end, with both points offset by the camera.
                    Warn(boss.cam.x + x0, boss.cam.y + y0, FP.angle(x0, y0, x1, y1), 32f, true, true, false);
                }
                public void WarnStep()
                {
                    // Twice Elapsed per frame over the 30-frame event; with quadOut the hand
                    // covers most of the way early and slows into the start point.
                    boss.bt += World.Elapsed * 2f;
                    float e = Easing.quadOut(FP.clamp(boss.bt, 0f, 1f));
                    scope.leftorright.x = FP.lerp(startx, boss.cam.x + (scope.reversedir ? vec.W : vec.X), e);
                    scope.leftorright.y = FP.lerp(starty, boss.cam.y + (scope.reversedir ? vec.Z : vec.Y), e);
                }
                public void ChargeStep()
                {
                    // Set on every frame of the charge, so the hand's InitScope keeps building its
                    // warning.
                    scope.leftorright.INDEX.Z = 1;
                }
                public void StrikeStart()
                {
                    boss.bt = 0f;
                    // Clearing INDEX.Z lets the hand's warning drain as the strike begins.
                    scope.leftorright.INDEX.Z = 0;
                    Sound.slash.Play();
                }
                // The strike lasts 15 frames, so bt gets three more Elapsed on top of FireSweep's
                // one and the sweep ends with the event.
                public void StrikeStep()
                {
                    boss.bt += World.Elapsed * 3f;
                    FireSweep();
                }
            }

            // A hand's hooks (init): its hits go to the boss; it takes bullets once the boss has
            // attached (layer -1), never in phase 0, and shows its charge while INDEX.Z is set.
            internal sealed class InitScope
            {
                public BellBoss boss;
                public ScriptFoe W;
                /// <summary>
                /// The hand's own charge level, kept apart from the boss's shotcharge.
                /// </summary>
                public float _shotcharge;

                public void Damaged(float dmg)
                {
                    // Same clamp as the boss: for example, HP 10 with dmg 15 ends at 0, and
                    // negative damage cannot raise HP.
                    boss.E.HP = FP.clamp(boss.E.HP - dmg, 0f, boss.E.HP);
                }

                public void Update(Entity _w)
                {
                    W.ishazard = false;
                    W.stepmask = CollideType.none;
                    W.interuptable = true;
                    // A hand takes bullets only outside phase 0 and at layer -1. Its collide type
                    // follows, so a hand that ignores bullets also collides with nothing.
                    W.IGNOREBULLETS = boss.Phase == 0 || boss.layer != -1;
                    W.type = W.IGNOREBULLETS ? CollideType.none : CollideType.hazard;
                    if (W.INDEX.Z == 0)
                        _shotcharge = FP.approach(_shotcharge, 0f, World.Elapsed);
                    else
                        convert(ref _shotcharge, chargemax);
                }

                public void Render(SpriteBatch T)
                {
                    Scene.ShotWarn(W.Position, _shotcharge, 1.25f, T);
                }
            }

            /// <summary>
            /// Builds the events for one action code and returns null for a code that matches no
            /// case. The pieces stay linked: scopes share events and this boss, so hooks run later
            /// act on the live state.
            /// </summary>
            public SceneEvent[] BossEvents(int toreturn)
            {
                var events = new EventScope();
                events.boss = this;
                SceneEvent[] returner = null;
                events.leftorright = null;
                int arrayIndex = -1;
                int arrayIndex2 = -1;
                events.whichhand = -1;
                events.reversedir = false;
                events.flags = toreturn;
                // Any code with 1 << 20 set becomes the final shot, whatever else it carries; its
                // other bits survive only in events.flags.
                toreturn = hasflag(toreturn, 1 << 20) ? 1 << 20 : toreturn;
                // Bits 16 or 32 mark a fist sweep and 8192 a hand shot; int.MinValue is kept out
                // so the alarm code reaches its own case.
                if ((toreturn & 16) != 0 || (toreturn & 32) != 0
                    || ((toreturn & 8192) != 0 && toreturn != int.MinValue)
                    )
                {
                    // 1024 picks the first hand, else 2048 the second, else a random one;
                    // whichhand is 0 only when 1024 is set.
                    events.leftorright = (toreturn & 1024) != 0 ? firstWeakness : (toreturn & 2048) != 0 ? secondWeakness : FP.choose(firstWeakness, secondWeakness);
                    events.whichhand = (toreturn & 1024) != 0 ? 0 : 1;
                    // For example, 1120 = 1024 + 64 + 32 gives the first hand, arrayIndex 0 and
                    // arrayIndex2 1 (no 16): LeftRightPoints[0] with "bell_updown", not reversed.
                    arrayIndex = (toreturn & 64) != 0 ? 0 : (toreturn & 128) != 0 ? 1 : 2;
                    arrayIndex2 = (toreturn & 16) != 0 ? 0 : 1;
                    events.reversedir = (toreturn & 512) != 0;
                    // 8192 wins over 16/32, so 9232 = 8192 + 1024 + 16 becomes a first-hand shot,
                    // with 16 left in flags for the 48 test.
                    toreturn = (toreturn & 8192) != 0 ? 8192 : 11;
                }
                events.movemulti = 1;
                int movelen = 60 * events.movemulti;
                // A code matching no case, such as 0 or 12, leaves returner null.
                switch (toreturn)
                {
                    case int.MinValue:
                        var alarms = new AlarmScope();
                        alarms.scope = events;
                        alarms.boss = this;
                        alarms.oldx = desiredX;
                        alarms.startx = desiredX;
                        // Wait 30, swing out for 60, hold still for 60, then swing back for 60;
                        // AlarmsEnd runs at the end of the return.
                        returner = FP.array(
                            Events.Wait(30),
                            Events.EasyEvent(60, alarms.FirstStart, alarms.FirstStep, null, false),
                            Events.EasyEvent(60, null, events.AlarmsHold, null, false),
                            Events.EasyEvent(60, alarms.SecondStart, alarms.SecondStep, events.AlarmsEnd, false));
                        break;
                    case 1:
                        var rise = new RiseScope();
                        rise.scope = events;
                        rise.boss = this;
                        // 16 above the current height, clamped to HEIGHT/2 - 64 through HEIGHT/2 +
                        // 32, so repeated rises stop at the top of that band.
                        rise.nextY = FP.clamp(desiredY - 16f, Game1.HEIGHT / 2 - 64, Game1.HEIGHT / 2 + 32);
                        returner = FP.array(
                            Events.EasyEvent(60, events.RiseStart, rise.Step, null, false));
                        break;
                    case 2:
                        var sink = new SinkScope();
                        sink.scope = events;
                        sink.boss = this;
                        // Same band as the rise, 16 lower, so repeated sinks stop at HEIGHT/2 +
                        // 32.
                        sink.nextY = FP.clamp(desiredY + 16f, Game1.HEIGHT / 2 - 64, Game1.HEIGHT / 2 + 32);
                        returner = FP.array(
                            Events.EasyEvent(60, events.SinkStart, sink.Step, null, false));
                        break;
                    case 3:
                        returner = FP.array(Events.Wait(60));
                        break;
                    case 4:
                        returner = FP.array(Events.Wait(30));
                        break;
                    case 5:
                        returner = FP.array(Events.Wait(180));
                        break;
                    case 6:
                        returner = FP.array(
                            Events.EasyEvent(movelen, events.CrossStart, events.CrossStep, null, false));
                        break;
                    case 7:
                        returner = FP.array(
                            Events.EasyEvent(movelen, events.CornerStart, events.CornerStep, null, false));
                        break;
                    case 8:
                        returner = FP.array(
                            Events.EasyEvent(movelen, events.PillarTwoStart, events.PillarTwoStep, null, false));
                        break;
                    case 9:
                        var slide = new SlideScope();
                        slide.scope = events;
                        slide.boss = this;
                        slide.oldx = desiredX;
                        slide.startx = desiredX;
                        returner = FP.array(
                            Events.Wait(30),
                            Events.EasyEvent(60, slide.FirstStart, slide.FirstStep, null, false),
                            Events.Wait(60),
                            Events.EasyEvent(60, slide.SecondStart, slide.SecondStep, events.SlideEnd, false));
                        break;
                    case 10:
                        var chase = new ChaseScope();
                        chase.scope = events;
                        chase.boss = this;
                        chase.oldx = desiredX;
                        chase.startx = desiredX;
                        returner = FP.array(
                            Events.Wait(30),
                            Events.EasyEvent(60, chase.FirstStart, chase.FirstStep, null, false),
                            Events.EasyEvent(60, null, events.ChaseHold, null, false),
                            Events.EasyEvent(60, chase.SecondStart, chase.SecondStep, events.ChaseEnd, false));
                        break;
                    case 11:
                        var fist = new FistScope();
                        fist.scope = events;
                        fist.boss = this;
                        // Bit 16 (arrayIndex2 0) picks UpDownPoints; arrayIndex comes from bits 64
                        // and 128, with 2 when neither is set.
                        fist.vec = arrayIndex2 == 0 ? UpDownPoints[arrayIndex] : LeftRightPoints[arrayIndex];
                        fist.attack = arrayIndex2 == 0 ? "bell_leftright" : "bell_updown";
                        fist.startx = 0f;
                        fist.starty = 0f;
                        returner = FP.array(
                            Events.EasyEvent(30, fist.WarnStart, fist.WarnStep, null, false),
                            Events.EasyEvent(60, events.FistChargeStart, fist.ChargeStep, null, false),
                            Events.EasyEvent(15, fist.StrikeStart, fist.StrikeStep, events.FistStrikeEnd, false));
                        break;
                    case 13:
                        var attach = new AttachScope();
                        attach.scope = events;
                        attach.boss = this;
                        attach.oldx = desiredX;
                        attach.startx = desiredX;
                        // The attach runs only while the boss is not yet on layer -1; otherwise a
                        // one-frame event just calls End.
                        if (layer >= 0)
                        {
                            returner = FP.array(
                                Events.Wait(30),
                                Events.EasyEvent(60, attach.FirstStart, attach.FirstStep, null, false),
                                Events.EasyEvent(60, null, events.AttachHold, null, false),
                                Events.EasyEvent(60, attach.SecondStart, attach.SecondStep, events.AttachEnd, false));
                        }
                        else
                        {
                            returner = FP.array(
                                Events.EasyEvent(1, events.AttachSkip, null, null, false));
                        }
                        break;
                    case 14:
                        returner = FP.array(
                            Events.EasyEvent(movelen, events.SnipeStart, events.SnipeStep, null, false));
                        break;
                    case 15:
                        returner = FP.array(Events.Wait(1680));
                        break;
                    case 1 << 20:
                        returner = FP.array(
                            Events.EasyEvent(hasflag(events.flags, 48) ? 1 : 60, events.FinalStep, delegate
                            {
                            }, events.FinalEnd, false));
                        break;
                    case 8192:
                        returner = FP.array(
                            Events.EasyEvent(hasflag(events.flags, 48) ? 1 : 60, events.FistStart, null, events.FistEnd, false));
                        break;
                }
                return returner;
            }

            // The boss step, run as E.UpdateScript: ropes and hands, hover, the action queue by
            // phase (BossEvents codes), the charge warning and the glow.
            public void Update(Entity _e)
            {
                // DMGMODIFIER is 1 in phase 5 and 1.5 in every other phase.
                E.DMGMODIFIER = Phase == 5 ? 1f : 1.5f;
                if (updatehp) SetBossHP(E.HP, Phase, E.MAXHP);
                else SetBossHP(0, Phase, E.MAXHP);
                xdif = E.x - prevx;
                // xt always advances and faster when E moves sideways: a 2-pixel step adds 0.125 +
                // 0.6 = 0.725. yt's term keeps its sign, so rising slows it.
                xt += 0.125f + (float)Math.Abs(xdif * 0.3f);
                ydif = E.y - prevy;
                yt += 0.025f + ydif * 0.25f;
                prevx = E.x;
                prevy = E.y;
                Global.AmbientSpeed = cam.speed.X;
                // Counts i down from 1 to 0, so weakness needs at least two entries.
                for (int i = 2; i-- > 0;)
                {
                    weakness[i].debugDraw = true;
                }
                // Only welded hands (INDEX.Y 1) follow their rope's weld point; a freed hand keeps
                // the position FistScope gives it.
                if (firstWeakness.INDEX.Y == 1)
                    firstWeakness.Position = lefty.WeldVector;
                if (secondWeakness.INDEX.Y == 1)
                    secondWeakness.Position = righty.WeldVector;
                // Half the boss's size at its current scale; the rope anchors sit at E.x and E.x +
                // 2xx, both at E.y + yy.
                float xx = (E.levelWidth / 2) * E.img.scale;
                float yy = (E.levelHeight / 2) * E.img.scale;
                lefty.x = FP.lerp(lefty.x, E.x, 0.5f);
                lefty.y = FP.lerp(lefty.y, E.y + (yy), 0.5f);
                righty.x = FP.lerp(righty.x, (E.x + (xx) * 2), 0.5f);
                righty.y = FP.lerp(righty.y, E.y + (yy), 0.5f);
                lefty.layer = righty.layer = E.layer - 1;
                // The loop runs over lefty's point masses and indexes righty with the same i. Each
                // pass sags both ropes by 0.3 and pulls both weld points toward a slow orbit
                // around the boss.
                for (int i = 0; i < lefty.pointMasses.Count; ++i)
                {
                    lefty.pointMasses[i].y += 0.3f;
                    righty.pointMasses[i].y += 0.3f;
                    float dist = 0.05f;
                    // Welds follow three times faster while moving than during a fist or other
                    // state.
                    float speed = state != "moving" ? 0.003f : 0.009f;
                    lefty.WeldVector = FP.lerp(lefty.WeldVector, new Vector2(E.x + (E.levelWidth / 2) * (float)Math.Cos(t * 0.02) * dist, (E.y + (E.levelHeight / 2) * (float)Math.Sin(t * 0.02) * dist)), speed);
                    righty.WeldVector = FP.lerp(righty.WeldVector, new Vector2(E.x + E.levelWidth * E.img.scale + (E.levelWidth) * (float)Math.Sin(t * 0.02) * dist, (E.y + (E.levelHeight / 2) * (float)Math.Cos(t * 0.02) * dist)), speed);
                }
                E.collidable = activated;
                percent = FP.lerp(1, 0, (float)E.HP / (float)E.MAXHP);
                inversepercent = FP.lerp(0, 1, (float)E.HP / (float)E.MAXHP);
                t++;
                bullett++;
                p.SecondCenter = true;
                // The second camera target sits 32 behind the boss, on the side away from the
                // player.
                Player.SecondCameraPos = E.Position + new Vector2(-dir * 32, 0);
                if (E.HP > 0 && activated && updatehp)
                {
                    // Below a quarter of max HP, the blink period is floor(10 + inversepercent *
                    // 20): at inversepercent 0.2 the boss blinks every 14 ticks.
                    if (E.HP < E.MAXHP / 4 && Scene.t % Math.Floor(10 + inversepercent * 20) == 0 && state != "dying")
                    {
                        E.blink = 2;
                    }

                    if (a != null && !a.remove)
                    {
                        a.x = firstWeakness.x;
                        a.y = firstWeakness.y;
                    }
                    if (b != null && !b.remove)
                    {
                        b.x = secondWeakness.x;
                        b.y = secondWeakness.y;
                    }
                    if (c != null && !c.remove)
                    {
                        c.x = E.x + ShotPoint.X;
                        c.y = E.y + ShotPoint.Y;
                    }
                    if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0) jump = 120;
                    amnt = 0;
                    // Attached bosses drop to entity layer -2 and take bullets; others stay on
                    // layer 3 and ignore them.
                    E.layer = layer == -1 ? -2 : 3;
                    E.img.scale = layer == 1 ? 0.75f : 1f;
                    if (cam == null)
                        cam = FP.GetEntity("CAM") as CameraLock;
                    Bullet.ambientspeed = cam.speed.X;
                    cam.newspdx = 0.5f;
                    p.ambientspeed = 0;
                    cam.loop = LoopType.Level;
                    E.ishazard = false;
                    E.IGNOREBULLETS = !(layer == -1);
                    // QueuedState -1, set in the bonus round, halts both the hover and the queue.
                    if (QueuedState != -1)
                    {
                        jumpdelay = 0;
                        if (jumpdelayghost >= 60 * amnt * 2)
                            jumpdelayghost = 0;
                        if (state == "") state = "moving";
                        if (state == "moving")
                        {
                            deltat += tsign * World.Elapsed;
                            if (deltat > 1 || deltat < 0) tsign *= -1;
                            // Each frame E.y closes 10% of the gap to cam.y + desiredY - 32,
                            // offset by the ±8 bob.
                            E.y = FP.lerp(E.y, (cam.y + desiredY - 32 + FP.lerp(-8, 8, Easing.circInOut(deltat))), 0.1f);
                            // E.x steps toward the target, swayed by up to 16, at no more than
                            // twice the camera's x speed per frame, offset by half the width so
                            // desiredX names the centre.
                            E.x = FP.approach(E.x, (cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16) - E.levelWidth / 2, (cam.speed.X) * 2);
                            movespeed = E.spd.X;
                            dir = FP.sign(p.x - (E.x + E.levelWidth / 2));
                        }

                        // Only one code plays at a time: QueuedState holds it until the one-frame
                        // event added after its events sets it back to 0.
                        if (actions.Count > 0 && QueuedState == 0)
                        {
                            int act = actions.First();
                            QueuedState = act;
                            se.AddList(populate(QueuedState));
                            actions.RemoveAt(0);
                            se.Add(Events.EasyEvent(1, null, null, () => { QueuedState = 0; }));
                        }
                        else
                            if (actions.Count == 0)
                            switch (Phase)
                            {
                                // Phase goes to 0, which adds nothing. AlarmsEnd later sets phase
                                // 1 and queues the attach.
                                case -1: //phase transition
                                    actions = new List<int> { 14, int.MinValue };
                                    Phase++;
                                    break;
                                case 0:
                                    break;
                                case 1:

                                    // For example, 67119104 = (2 << 25) + 8192 + 2048 makes the
                                    // second hand charge for 60 and fire "bell_knifeswirl".
                                    actions = new List<int> { 7, 1, 9216, 10240, 5,
                                                                3, 8, 9248, 67119104, 67118096,
                                                                3, 1, 6, 9248, 67119104, 67118096,
                                                                3, 2, 7, 1, 2106368,
                                                                3, 2107392, 5, 9248, 67119104, 67118096, 3, 9248, 2107392, 2106384,
                                                                5,
                                                                14};
                                    break;
                                case 2:
                                    // 5242880 = (1 << 20) + (2 << 21) is a final shot of
                                    // "bell_flameloop"; 16787456 = (2 << 23) + 8192 + 2048 makes
                                    // the second hand fire "bell_heartwave".
                                    actions = new List<int> {
                                        5242880, 5, 9248, 16787456, 16786448, 3,
                                        5242880, 5, 9248, 16787456, 16786448, 3,
                                        5242880, 5, 9248, 16787456, 16786448, 3,
                                        1, 1,
                                        2106368, 3, 2107392, 5, 9248, 67119104, 67118096, 3, 9248, 16787456, 16786448, 3,
                                        14,
                                     FP.choose(8, 6)
                                    };
                                    break;
                                case 3:
                                    // These codes carry 16 or 32 without 8192, so each is a fist
                                    // sweep; 1120, for example, sweeps the first hand over
                                    // LeftRightPoints[0].
                                    actions = new List<int>
                                    {
                                        1, 1120, 1680, 1312, 2128, 2720, 2320, 8, 1, 2, 6, 7,
                                        2192, 1184, 2192, 1104, 2832, 1104, 2832, 3,
                                        14, 9248, 67119104, 67118096, 3, 9248, 16787456, 16786448, 5
                                    };
                                    break;
                                case 4:
                                    // 536881152 = (2 << 28) + 8192 + 2048 makes the second hand
                                    // fire "bell_spiral".
                                    actions = new List<int> {
                                        9248, 536881152, 536880144, 3,
                                        1073751040, 3,
                                        1073752064,
                                        5,
                                        9248, 16787456, 16786448, 3,
                                        1073752064, 3, 1073751040,5,
                                        9248, 16787456, 16786448, 3,
                                        9248, 1073752064, 1073751056, 5,
                                        1,
                                         FP.choose(8, 6),
                                         2,
                                         1073751040, 3, 1073752064,5,
                                         9248, 16787456, 16786448, 3,
                                         1073752064, 3, 1073751040,5,
                                         1, 14

                                    };
                                    break;
                                case 5:
                                    actions = new List<int>
                                    {
                                        9248, 10272,
                                        1, 1, 1,
                                        33563664, 33564688,
                                        15, 4
                                    };
                                    break;
                            }
                    }
                    if (jump > 0)
                        jump = FP.approach(jump, 0, 1);
                }
                // One-time start on the first activated frame: the event handler is made
                // persistent and started.
                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 1200;
                    jumpdelayghost = 1200;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }
                if (state == "moving")
                {
                    jumpdelay++;
                    jumpdelayghost++;
                }
                // An inactive boss is drawn half transparent, cannot be hit and is parked on layer
                // -2.
                if (!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }
                if (charge == 0) shotcharge = FP.approach(shotcharge, 0, World.Elapsed);
                else
                    convert(ref shotcharge, chargemax);
                light.blend = PSBlendState.Lighten;
                // Light goes from 1 at full HP toward 0.75 as HP falls, and is hidden while E
                // shows the flash shader.
                float brightness = 0.75f + (E.HP / E.MAXHP) * 0.25f;
                light.visible = !(E.shader == Enemy.flash);
                light.color = new Color(brightness, brightness, brightness, 1);
            }

            public void Render(SpriteBatch T)
            {
                light.x = E.cX;
                light.y = E.cY;
                light.scale = 0.5f;
                light.render(T);
                // The wings are drawn as a mirrored pair about E's centre. Their stretch is 0.75 +
                // cos(xt + yt) * 0.5, between 0.25 and 1.25, and they sway by ±0.1 on cos(yt).
                Vector2 hips = FP.anchorTo(E.Center - (E.Center - p.Center), E.Center, 5);
                int wingOffset = 0;
                var easedCharge = Easing.bounceInOut(shotcharge);
                float dist = E.Center.X - hips.X;
                wing.setpos(E.Center + new Vector2((8 + wingOffset * 5), 0));
                wing.x -= 2;
                var wingStretch = (float)Math.Cos((double)(xt + yt));
                var wingSway = (float)Math.Cos((double)yt);
                wing.scaleX = 0.75f + wingStretch * 0.5f;
                wing.angle = wingSway * 0.1f;
                wing.origin.X = 0;
                wing.flip(-1, 1);
                wing.render(T);
                wing.origin.X = 64;
                wing.setpos(E.Center - new Vector2((4 - wingOffset * 5), 0));
                wing.x -= 2;
                wing.angle = wingSway * -0.1f;
                wing.flip(1, 1);
                wing.scaleX = 0.75f + wingStretch * 0.5f;
                wing.render(T);

                back.x = E.cX;
                back.y = E.cY;
                back.angle = body.angle;
                back.shader = Global.BlackMask;
                // The mask texture and its scroll are set before back is drawn; time moves the
                // texture with xt and yt.
                Global.BlackMask.Parameters["MaskTexture"].SetValue((Texture)(E.blink != 0 ? yaranaika : yaranaika2 ));
                Global.BlackMask.Parameters["texdistort"].SetValue(new Vector2(0.15f, 0.15f));
                Global.BlackMask.Parameters["time"].SetValue(new Vector2(-xt * 0.1f, yt * 0.1f));
                back.render(T);
                body.x = E.cX;
                body.y = E.cY;
                body.frame = 0;
                body.color = Color.White;
                body.render(T);
                // Frame 1 is laid over frame 0 with alpha 1 - HP/MAXHP, so it shows more as HP
                // falls.
                body.frame = 1;
                body.color = new Color(Color.White, (1 - E.HP / E.MAXHP));
                body.render(T);
                // The new angle is set after drawing, so body and back use it on the next frame.
                body.angle = (float)Math.Cos((double)(Scene.t * 0.01f)) * 0.05f;
                foreach (PointMass h in lefty.pointMasses)
                {
                    link.x = h.x;
                    link.y = h.y;
                    link.flip(-1, 1);
                    link.render(T);
                }
                foreach (PointMass h in righty.pointMasses)
                {
                    link.x = h.x;
                    link.y = h.y;
                    link.flip(1, 1);
                    link.render(T);
                }
                hand.frame = Global.CharacterIndex;
                hand.x = firstWeakness.x;
                hand.y = firstWeakness.y;
                hand.flip(-1, 1);
                // The angle of the rope's last segment, plus 90 and ±20 degrees, is turned to
                // radians and negated.
                hand.angle = (FP.angle(righty.pointMasses.Last().current, righty.pointMasses[righty.pointMasses.Count - 2].current) + 90 + 20) * -0.017453292f;
                hand.render(T);
                hand.x = secondWeakness.x;
                hand.y = secondWeakness.y;
                hand.flip(1, 1);
                hand.angle = (FP.angle(lefty.pointMasses.Last().current, lefty.pointMasses[lefty.pointMasses.Count - 2].current) + 90 - 20) * -0.017453292f;
                hand.render(T);
                // The shared shader is copied after drawing, so the flash shows on the next frame.
                wing.shader = body.shader = hand.shader = E.shader;
                Scene.ShotWarn(E.Position + ShotPoint, shotcharge, 1.5f, T);
            }

            /// <summary>
            /// Sets up one hand: HP and MAXHP become hp and INDEX.Y 1 welds it to its rope. Damage
            /// and the per-frame hooks go through a new InitScope tied to this boss.
            /// </summary>
            public void init(int hp, int size, Entity _W)
            {
                var scope = new InitScope();
                scope.boss = this;
                scope.W = _W as ScriptFoe;
                scope.W.HP = scope.W.MAXHP = hp;
                FP.GetEntity("wall_left").visible = false;
                FP.GetEntity("wall_right").visible = false;
                scope.W.type = CollideType.none;
                scope.W.damagedscript = scope.Damaged;
                scope.W.INDEX.Y = 1f;
                scope.W.interuptable = true;
                scope._shotcharge = 0f;
                scope.W.UpdateScript = scope.Update;
                scope.W.RenderScript = scope.Render;
            }

            /// <summary>
            /// Removes both hands and stops the event handler.
            /// </summary>
            public void Cleanup()
            {
                firstWeakness.destroy();
                secondWeakness.destroy();
                se.Stop();
            }

            /// <summary>
            /// Clears the pending events and schedules Proxy.Invoke(1), delayed by DieFunc's result
            /// divided by 60.
            /// </summary>
            public void Finish()
            {
                se.Clear();
                Alarm.add(() => Global.TestEnt.Proxy.Invoke(1), DieFunc(E, FP.getRect(E.x, E.y, E.levelWidth, E.levelHeight), 1f, true) / 60f);
            }

            // E.PhaseChange: the bonus round or the next phase, and on the fatal hit the death
            // (once: Finish's DieFunc clears canRemove).
            public void IfDead()
            {
                // The first fatal hit while a bonus is allowed starts the bonus round instead of
                // death. Global.Bonused keeps this from running twice.
                if (E.HP <= 0 && Global.CanBonus && !Global.Bonused)
                {
                    updatehp = false;
                    initbonus(E, DieFunc(E, E.levelWidth, E.levelHeight, 1f, 4f, 0f, false) / 60f, delegate
                    {
                        E.visible = false;
                    }, delegate
                    {
                        desiredY = FP.lerp(desiredY, Game1.HEIGHT / 2 - 64, 0.1f);
                    }, delegate
                    {
                        E.visible = true;
                        E.IGNOREBULLETS = false;
                        updatehp = true;
                        QueuedState = 0;
                        cam.newspdx = -999f;
                    });
                    cam.newspdx = 0f;
                    charge = 0;
                    E.IGNOREBULLETS = true;
                    // HP is left at 1, so the phase-change block below also runs in this same
                    // call.
                    E.HP = 1;
                    E.MAXHP += 1;
                    QueuedState = -1;
                    actions.Clear();
                    se.Clear();
                    se.Add(Events.EasyEvent(120, delegate
                    {
                        bt = 0f;
                    }, delegate
                    {
                        E.spd = Vector2.Zero;
                        bt += World.Elapsed / 2f;
                    }, delegate
                    {
                    }, false));
                    Global.Bonused = true;
                }
                if (E.HP > 0)
                {
                    // HP is reset to MAXHP minus the old phase: with MAXHP 6 and Phase 2, HP
                    // becomes 4 and Phase 3.
                    E.HP = E.MAXHP - Phase;
                    ++Phase;
                    Alarm.add(delegate
                    {
                        PhaseChange(true, null);
                    }, 1 / 50f);
                    QueuedState = 0;
                    state = "moving";
                    se.Clear();
                    actions.Clear();
                    if (a != null)
                        FP.world.remove(a);
                    if (b != null)
                        FP.world.remove(b);
                    firstWeakness.INDEX.Z = secondWeakness.INDEX.Z = 0;
                    // Both hands stop charging and are welded back to their ropes before the
                    // attach and snipe are queued.
                    firstWeakness.INDEX.Y = secondWeakness.INDEX.Y = 1;
                    charge = 0;
                    actions.AddRange(FP.array(13, 14));
                }
                if (E.HP <= 0 && E.canRemove)
                {
                    Cleanup();
                    Finish();
                }
            }
        }
    }
}
