using System;
using NowherePatrol.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine.graphics;
using System.Collections.Generic;
using NowherePatrol.Entities;

namespace NowherePatrol
{
    public partial class EntityScripts : NowherePatrol.Engine.Script
    {
        private sealed partial class CrusherBoss
        {
            internal sealed partial class CenterMove
            {
                public void MoveToCenter()
                {
                    // At a third of Elapsed per frame, bt takes about three seconds of
                    // World.Elapsed to reach 1; the warning fires once, halfway.
                    blr.bt += World.Elapsed / 3f;
                    // Setting waiter to 1 stops AddWarn from firing again on later frames.
                    if (blr.bt > 0.5f && waiter == 0)
                    {
                        waiter = 1;
                        AddWarn(null);
                    }
                    blr.desiredX = FP.lerp(blr.E.startX, Game1.WIDTH / 2 + 32, blr.bt);
                    blr.desiredY = FP.lerp(blr.E.startY, 0f, blr.bt);
                    // Walk speed slows from 4 to 2 as the boss nears the center.
                    blr.walkspeed = FP.lerp(4f, 2f, blr.bt);
                }
            }

            internal sealed class SlamScope
            {
                public EventScope events;
                public CrusherBoss boss;
                public float oldy;
                public float roof;

                public void Begin()
                {
                    boss.walkspeed = 4f;
                    oldy = boss.desiredY;
                    boss.bt = 0f;
                    // The roof target is set relative to the current y and height once, at the
                    // start, so later steps all aim at the same point.
                    roof = 16f - boss.E.y + boss.h + 54f;
                }

                public void Drop()
                {
                    boss.bt += World.Elapsed;
                    // The drop dips 24 units before the slam so the slam starts lower.
                    boss.desiredY = FP.lerp(oldy, oldy + 24f, Easing.quadOut(boss.bt));
                }

                public void Slam()
                {
                    // At four times Elapsed the slam takes a quarter of the drop's time.
                    boss.bt += World.Elapsed * 4f;
                    boss.desiredY = FP.lerp(oldy + 24f, roof, Easing.quadOut(boss.bt));
                    // A player touching the ceiling zone, y at most 32, during the slam is killed
                    // outright.
                    if (boss.hasplayer && boss.p.y <= 32f)
                    {
                        Global.HP = 0f;
                    }
                }

                public void Recover()
                {
                    boss.bt += World.Elapsed;
                    // backInOut overshoots at both ends, so the boss briefly passes oldy and roof.
                    boss.desiredY = FP.lerp(roof, oldy, Easing.backInOut(boss.bt));
                }
            }

            internal sealed class ZigScope
            {
                public EventScope events;
                public CrusherBoss boss;
                public float nextY;

                public void Step()
                {
                    boss.bt += World.Elapsed * 4f;
                    boss.desiredY = FP.lerp(boss.E.startY, nextY, Easing.bounceInOut(boss.bt));
                }
            }

            internal sealed class ZagScope
            {
                public EventScope events;
                public CrusherBoss boss;
                public float nextY;

                public void Step()
                {
                    boss.bt += World.Elapsed * 4f;
                    boss.desiredY = FP.lerp(boss.E.startY, nextY, Easing.bounceInOut(boss.bt));
                }
            }

            internal sealed class InitScope
            {
                public CrusherBoss boss;
                public ScriptFoe W;

                public void Damaged(float dmg)
                {
                    // The upper bound is the current HP, so a negative dmg cannot heal; HP never
                    // goes below 0.
                    boss.E.HP = FP.clamp(boss.E.HP - dmg, 0f, boss.E.HP);
                }

                public void Update(Entity _w)
                {
                    W.ishazard = false;
                    W.INDEX.X = _w.x;
                    W.INDEX.Y = _w.y;
                    W.stepmask = CollideType.none;
                    W.interuptable = true;
                    // In phase 0 the entity ignores bullets.
                    if (boss.Phase == 0) W.IGNOREBULLETS = true;
                    // Shot charge drains only while INDEX.Z is 0, by Elapsed per frame, and stops
                    // at 0.
                    if (W.INDEX.Z == 0)
                        boss.shotcharge = FP.approach(boss.shotcharge, 0f, World.Elapsed);
                }

                public void Render(SpriteBatch T)
                {
                    Scene.ShotWarn(new Vector2(W.INDEX.X, W.INDEX.Y), boss.shotcharge, 1.25f, T);
                }
            }
        }

        private sealed partial class BellBoss
        {
            public ScriptFoe E;
            public float dir;
            public float jump;
            public float jumpdelay;
            public float amnt;
            public float movespeed;
            public Player p;
            public int Phase;
            public string state;
            public bool activated;
            public bool started;
            public float bt;
            public Bullet a;
            public Bullet b;
            public Bullet c;
            public Vector2 ShotPoint;
            public Image chargecircle;
            public int charge;
            public int layer;
            public float shotcharge;
            public float percent, inversepercent;
            public float desiredX;
            public float desiredY;
            public float t;
            public float bullett;
            public float deltat;
            public float tsign;
            public List<ScriptFoe> weakness;
            public Vector4[] UpDownPoints;
            public Vector4[] LeftRightPoints;
            public ScriptFoe firstWeakness;
            public ScriptFoe secondWeakness;
            public Rope lefty;
            public Rope righty;
            public CameraLock cam;
            public bool updatehp;
            public Func<int, SceneEvent[]> populate;
            public int QueuedState;
            public SceneEventHandler se;
            public List<int> actions;
            public float jumpdelayghost;
            public float xdif;
            public float ydif;
            public float prevx;
            public float prevy;
            public float xt;
            public float yt;
            public Image light;
            public Spritemap body;
            public Image back;
            public Texture2D yaranaika;
            public Texture2D yaranaika2;
            public Image link;
            public Image wing;
            public Spritemap hand;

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
                // A flags word carrying bit 1<<20 collapses to exactly 1<<20, so the final-step
                // case wins over every other bit; the original bits stay in events.flags for the
                // duration test there.
                toreturn = hasflag(toreturn, 1 << 20) ? 1 << 20 : toreturn;
                // Bits 16 or 32 select a fist strike; bit 8192 selects the fist start/end pair.
                // int.MinValue has bit 8192 clear, so the explicit exclusion never changes the
                // result, but it keeps the alarm case reachable if bit tests are edited.
                if ((toreturn & 16) != 0 || (toreturn & 32) != 0
                    || ((toreturn & 8192) != 0 && toreturn != int.MinValue)
                    )
                {
                    // Bit 1024 picks the first weakness, 2048 the second, and neither picks one at
                    // random. If both are set, 1024 wins.
                    events.leftorright = (toreturn & 1024) != 0 ? firstWeakness : (toreturn & 2048) != 0 ? secondWeakness : FP.choose(firstWeakness, secondWeakness);
                    // Only bit 1024 gives hand 0; 2048 and the random choice both give hand 1, so
                    // a random pick of firstWeakness still reports hand 1.
                    events.whichhand = (toreturn & 1024) != 0 ? 0 : 1;
                    // Bit 64 gives point index 0, bit 128 index 1, otherwise index 2, so both
                    // point arrays need at least three entries.
                    arrayIndex = (toreturn & 64) != 0 ? 0 : (toreturn & 128) != 0 ? 1 : 2;
                    // Bit 16 uses the up/down point table; 32 alone uses the left/right table.
                    // With both set, 16 wins.
                    arrayIndex2 = (toreturn & 16) != 0 ? 0 : 1;
                    events.reversedir = (toreturn & 512) != 0;
                    // Here the flags are reduced to a case label: 8192 keeps the fist start/end
                    // pair, anything else becomes case 11, the warn/charge/strike sequence. For
                    // example 16|64 becomes 11 with UpDownPoints[0].
                    toreturn = (toreturn & 8192) != 0 ? 8192 : 11;
                }
                events.movemulti = 1;
                // Movement events last 60 frames times movemulti; with movemulti fixed at 1 that
                // is 60.
                int movelen = 60 * events.movemulti;
                // An unlisted value such as 0 or 12 matches no case and returns null, so callers
                // must handle a null sequence.
                switch (toreturn)
                {
                    case int.MinValue:
                        var alarms = new AlarmScope();
                        alarms.scope = events;
                        alarms.boss = this;
                        alarms.oldx = desiredX;
                        alarms.startx = desiredX;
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
                        // Rising moves 16 units up but is clamped to the band from HEIGHT/2-64 to
                        // HEIGHT/2+32, so repeated rises stop at the top of the band.
                        rise.nextY = FP.clamp(desiredY - 16f, Game1.HEIGHT / 2 - 64, Game1.HEIGHT / 2 + 32);
                        returner = FP.array(
                            Events.EasyEvent(60, events.RiseStart, rise.Step, null, false));
                        break;
                    case 2:
                        var sink = new SinkScope();
                        sink.scope = events;
                        sink.boss = this;
                        // Sinking uses the same band as rising, so rise and sink only trade places
                        // inside it.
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
                        fist.vec = arrayIndex2 == 0 ? UpDownPoints[arrayIndex] : LeftRightPoints[arrayIndex];
                        // The attack name is crossed with the table: the up/down points pair with
                        // "bell_leftright" and the left/right points with "bell_updown".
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
                        // A negative layer replaces the four-step attach sequence with a one-frame
                        // skip event.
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
                        // 1680 frames is 28 seconds at 60 frames per second.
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

            public void init(int hp, int size, Entity _W)
            {
                var scope = new InitScope();
                scope.boss = this;
                // This assumes _W is a ScriptFoe; any other entity makes W null, and the next line
                // throws.
                scope.W = _W as ScriptFoe;
                // HP and MAXHP start equal, so a phase change that sets HP to MAXHP - Phase begins
                // full and falls by one per phase.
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

            public void Cleanup()
            {
                firstWeakness.destroy();
                secondWeakness.destroy();
                se.Stop();
            }

            public void Finish()
            {
                se.Clear();
                // The delay divides DieFunc's result by 60, turning a frame count into seconds for
                // the alarm.
                Alarm.add(() => Global.TestEnt.Proxy.Invoke(1), DieFunc(E, FP.getRect(E.x, E.y, E.levelWidth, E.levelHeight), 1f, true) / 60f);
            }

            public void IfDead()
            {
                // The bonus round runs at most once per game, since Bonused is set at the end of
                // this block and blocks it afterwards.
                if (E.HP <= 0 && Global.CanBonus && !Global.Bonused)
                {
                    updatehp = false;
                    initbonus(E, DieFunc(E, E.levelWidth, E.levelHeight, 1f, 4f, 0f, false) / 60f, delegate
                    {
                        E.visible = false;
                    }, delegate
                    {
                        // Each step eases a tenth of the remaining gap toward HEIGHT/2-64 rather
                        // than moving linearly.
                        desiredY = FP.lerp(desiredY, Game1.HEIGHT / 2 - 64, 0.1f);
                    }, delegate
                    {
                        E.visible = true;
                        E.IGNOREBULLETS = false;
                        updatehp = true;
                        QueuedState = 0;
                        // -999 restores camera movement that the bonus start froze by setting
                        // newspdx to 0 below.
                        cam.newspdx = -999f;
                    });
                    cam.newspdx = 0f;
                    charge = 0;
                    E.IGNOREBULLETS = true;
                    // HP is forced to 1 so the phase block below still runs in this same call.
                    // MAXHP grows by one so MAXHP - Phase stays one higher than before.
                    E.HP = 1;
                    E.MAXHP += 1;
                    // -1 holds the state queue until the bonus end handler puts it back to 0.
                    QueuedState = -1;
                    actions.Clear();
                    se.Clear();
                    // A 120-frame hold with bt rising at half speed takes bt from 0 to about 1,
                    // with the body held still.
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
                // This runs both for a normal hit and right after the bonus setup, because that
                // setup leaves HP at 1.
                if (E.HP > 0)
                {
                    // HP is set from MAXHP before Phase increments. For example MAXHP 10 at Phase
                    // 0 gives HP 10, then 9 at the next phase.
                    E.HP = E.MAXHP - Phase;
                    ++Phase;
                    // The phase change runs a fiftieth of a second later, after the queues below
                    // are cleared.
                    Alarm.add(delegate
                    {
                        PhaseChange(true, null);
                    }, 1 / 50f);
                    QueuedState = 0;
                    state = "moving";
                    se.Clear();
                    actions.Clear();
                    // Only bullets a and b are removed here; c is left in the world.
                    if (a != null)
                        FP.world.remove(a);
                    if (b != null)
                        FP.world.remove(b);
                    // Both weaknesses go back to Z 0 and Y 1, the same values init gives its own
                    // entity, so charge decay starts again.
                    firstWeakness.INDEX.Z = secondWeakness.INDEX.Z = 0;
                    firstWeakness.INDEX.Y = secondWeakness.INDEX.Y = 1;
                    charge = 0;
                    // Each new phase begins with action 13 (attach) and then 14 (snipe).
                    actions.AddRange(FP.array(13, 14));
                }
            }
        }
    }
}
