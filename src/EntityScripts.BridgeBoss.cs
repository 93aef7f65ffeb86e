/*
 * Runs a boss fight in which an invisible controller drives six bridge foes. BridgeBossScript
 * keeps a queue of integer flag words and, at most once per throttle period, turns the front word
 * into scene events through Populate. Values 0 to 3 are pauses; other words pick an action by bit
 * and select bridges 0 to 5 with bits 1 << 4 to 1 << 9. The actions move bridges, start or stop
 * the shared BridgeSine wave, switch eyes, or post the word into a bridge's bridgequeue slot.
 * BridgeScript.Update reads that slot into its own event handler, and BridgeShot fires the bullet
 * that the word's high bits name. Bridges take bullets only while their eye is open, and Phase
 * picks which script of words is queued again whenever the queue runs dry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        private sealed partial class BridgeScript
        {
            /// <summary>
            /// Kills the bridge: it forces HP below zero, schedules four falling smoking particles
            /// over the bridge's area, and then destroys the entity at once. The alarms fire after
            /// destroy and still read m's position and size when they do.
            /// </summary>
            public void Die()
            {
                // A bridge killed while HP is still positive is pushed to -1, so that the HP <= 0
                // checks in Update (eye flicker) and Render (shader drop) treat it as dead.
                if (E.HP > 0f) E.HP = -1f;
                // The particle reads its settings from property, in the order of the seven values
                // passed below: start x and y, speed, start angle in degrees, lifetime, frames to
                // turn fully toward 270, and horizontal speed scale.
                var falltest = new Particle(delegate (Particle pa)
                {
                    // The particle is placed only on its first frame; every later frame moves it
                    // on from there.
                    if (pa.t == 0f)
                    {
                        pa.Position = new Vector2(pa.property[0], pa.property[1]);
                        pa.anim.centerOrigin();
                    }
                    var life = pa.property[4];
                    // turn runs from 0 to 1 over property[5] frames and is capped at 1, after
                    // which the heading stays at 270. With property[5] = 180, at t = 90 the angle
                    // is halfway between the start angle and 270.
                    var turn = pa.t / pa.property[5];
                    var speed = pa.property[2];
                    var angle = FP.LerpAngle(pa.property[3], 270f, Math.Min(1f, turn));
                    // -0.017453292 is -π/180, which turns degrees into radians with the sign
                    // flipped, so 90 moves up the screen and 270 moves down. X is scaled by
                    // property[6] (0.3 below), so particles drift sideways far less than they
                    // fall.
                    pa.Position += new Vector2((float)Math.Cos(angle * -0.017453292f) * speed * pa.property[6], (float)Math.Sin(angle * -0.017453292f) * speed);
                    // Smoke is keyed to the scene clock rather than the particle's own t, so all
                    // live particles puff on the same frames, one frame in four.
                    if (Scene.t % 4 == 0)
                    {
                        Scene.BackEmit.play(FX.Shrink, FP.array(new float[] { pa.Position.X, pa.Position.Y, 0f, 90f, chargemax }), FX.SmokeMediumAnim);
                    }
                    if (pa.t >= life) pa.removed = true;
                });
                // radvar is one variable shared by all four alarm closures. Each even-index alarm
                // moves it by -0.08 plus a random step and clamps it at 0, and every later alarm
                // uses the updated value as its speed base.
                var radvar = 0.5f;
                var m = E;
                var count = 4f;
                var delay = 0.1f;
                for (var f = 0; f < count; f++)
                {
                    // Each particle starts at the bridge's center plus a random offset bounded by
                    // half its width and half its height.
                    var randxo = FP.randrange((uint)(m.levelWidth / 2), false);
                    var randyo = FP.randrange((uint)(m.levelHeight / 2), false);
                    // index copies f because a for-loop variable is a single variable for the
                    // whole loop. The closures run after the loop has ended and would all see f =
                    // 4 without the copy.
                    var index = f;
                    // The alarms are staggered by f * delay, so the four particles appear at 0,
                    // 0.1, 0.2 and 0.3.
                    Alarm.add(new Action(() =>
                        {
                            if (index % 2 == 0) radvar = Math.Max(0f, radvar - 0.08f + FP.rand(100) * 0.01f);
                            Scene.Emit.play(falltest, FP.array(new float[]
                                {
                                    m.x + m.levelWidth / 2 + randxo,
                                    m.y + m.levelHeight / 2 + randyo,
                                    radvar * 3f,
                                    90f + (FP.rand(90) * (index % 2) == 0 ? 1 : -1),
                                    240f,
                                    180f,
                                    0.3f
                                }), FX.FlashRepeatAnim, true);
                        }), f * delay);
                }
                // The entity is destroyed right away, before any of the alarms above has fired.
                E.canRemove = true;
                E.destroy();
            }

            /// <summary>
            /// Per-frame logic for one bridge. It places the bridge on its first run, keeps
            /// collision, eye and bullet immunity in step with activation and HP, drains this slot
            /// of bridgequeue, and moves the shot charge.
            /// </summary>
            public void Update(Entity _e)
            {
                E.layer = -2;
                // On the first update the bridge lines up with bridge "0": slot n sits 54 * n to
                // its right, so slots 0 to 5 span 270 units. The label must parse as an integer,
                // or int.Parse throws.
                if (!_started)
                {
                    _started = true;
                    var slot = int.Parse(E.label);
                    var startX = FP.GetEntity("0").x;
                    E.x = startX + 54 * slot;
                }
                if (bridgedelta == 1f)
                {
                    bridgedelta = -1f;
                }
                // Once set, INDEX.W holds the slot number. This bridge uses it to index
                // bridgequeue, and the boss uses it to offset the wave's phase.
                if (E.INDEX.W == -1f)
                {
                    E.INDEX.W = int.Parse(E.label);
                }
                E.type = CollideType.hazard | CollideType.playeronly;
                E.collidable = activated;
                // inversepercent equals HP / MAXHP and percent is its complement: at 30% HP,
                // inversepercent is 0.3 and percent is 0.7.
                percent = FP.lerp(1f, 0f, E.HP / E.MAXHP);
                inversepercent = FP.lerp(0f, 1f, E.HP / E.MAXHP);
                t++; bullett++;
                if (activated)
                {
                    // Below a quarter HP the bridge blinks every floor(10 + 20 * inversepercent)
                    // scene frames. At 20% HP that is every 14 frames, falling toward 10 as HP
                    // nears 0.
                    if (E.HP < E.MAXHP / 4 && Scene.t % Math.Floor(10 + inversepercent * 20) == 0 && state != "dying")
                    {
                        E.blink = 2;
                    }

                    // bridgequeue is the boss's mailbox to this slot, and -1 means empty. A word
                    // found here is turned into events by this bridge's own populate and the slot
                    // is cleared, so each word runs once. A second word written before this read
                    // replaces the first.
                    if (bridgequeue[(int)E.INDEX.W] != -1)
                    {
                        se.AddList(populate(bridgequeue[(int)E.INDEX.W]));
                        bridgequeue[(int)E.INDEX.W] = -1;
                    }

                    // While the last fired bullet is alive, it is pinned to the shot point so it
                    // moves with the bridge.
                    if (a != null && !a.remove)
                    {
                        a.x = E.x + ShotPoint.X;
                        a.y = E.y + ShotPoint.Y;
                    }

                    // jump is armed to 120 only while the player is above the bridge (player y + 8
                    // less than bridge y) and the previous jump has run out. It then counts down
                    // by 1 per frame further below.
                    if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0)
                    {
                        jump = 120;
                    }
                    // A dead bridge's eye flickers at random between three heights each frame. A
                    // live one eases 10% per frame toward INDEX.Z, so 0 closes it and 1 opens it.
                    if (E.HP <= 0f)
                        eye.scaleY = FP.choose(new[] { 1f, 0.5f, 0.25f });
                    else
                        eye.scaleY = FP.lerp(eye.scaleY, E.INDEX.Z, 0.1f);
                    E.ishazard = layer == -1;
                    E.stepmask = CollideType.none;
                    E.interuptable = true;
                    E.ishazard = false;
                    // Bullets hit the bridge only while its eye target is exactly 1, as set by the
                    // boss's eye switches.
                    E.IGNOREBULLETS = E.INDEX.Z != 1f;
                    // jumpdelay grows only while state is "moving" and resets on reaching 60 *
                    // amnt, so this block runs once per 60 * amnt frames of movement.
                    if (jumpdelay >= 60 * amnt)
                    {
                        jumpdelay = 0;
                        if (jumpdelayghost >= 60 * amnt * 2) jumpdelayghost = 0;
                        if (state == "") state = "moving";
                        if (state == "moving")
                        {
                            deltat += (tsign * (float)World.Elapsed);
                            // deltat bounces between 0 and 1: tsign reverses whenever deltat steps
                            // outside that range.
                            if (deltat > 1 || deltat < 0) tsign *= -1;
                            E.interuptable = true;
                            desiredX = 32f;
                            movespeed = E.spd.X;
                            // dir is the sign of the player's x relative to the bridge's center:
                            // -1, 0 or 1.
                            dir = FP.sign(p.x - (E.x + E.levelWidth / 2f));
                        }
                        // Queued words run one at a time. QueuedState blocks the next word until
                        // the one-frame event added after this word's events clears it in its end
                        // action.
                        if (actions.Count > 0 && QueuedState == 0)
                        {
                            QueuedState = actions.First();
                            se.AddList(populate(QueuedState));
                            actions.RemoveAt(0);
                            se.Add(Events.EasyEvent(1, null, null, new Action(() =>
                                {
                                    QueuedState = 0;
                                }), false));
                        }
                    }
                    if (jump > 0f) jump = FP.approach(jump, 0f, 1f);
                }

                // On the first active frame, collision turns on and both delays are set to 1200,
                // so the first throttle check passes at once whenever amnt is at most 20. The
                // event handler is then made persistent and started.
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

                // An inactive bridge is drawn half transparent, cannot collide, and is held still.
                if (!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }

                // With no charge requested, shotcharge drains toward 0 by the elapsed time.
                // StartCharge sets charge to 1 and Fire resets it to 0.
                if (charge == 0)
                    shotcharge = FP.approach(shotcharge, 0f, (float)World.Elapsed);
                else
                    convert(ref shotcharge, chargemax);
            }

            /// <summary>
            /// Draws the body, then the eye offset 27 in each axis from the entity's position, then
            /// the shot warning sized by shotcharge. The charge circle is also placed at the shot
            /// point, given a random scale from 0.5 up, and made visible on every third scene
            /// frame.
            /// </summary>
            public void Render(SpriteBatch T)
            {
                img.scale = 1f;
                img.x = E.x;
                img.y = E.y;
                img.render(T);
                eye.x = E.x + 27f;
                eye.y = E.y + 27f;
                eye.render(T);
                // The shader is dropped only after img has been drawn, so a dead bridge loses it
                // from the next frame on.
                if (E.HP <= 0f) img.shader = null;
                chargecircle.x = E.x + ShotPoint.X;
                chargecircle.y = E.y + ShotPoint.Y;
                chargecircle.scale = 0.5f + FP.rand(50) * 0.01f;
                chargecircle.visible = Scene.t % 3 == 0;
                Scene.ShotWarn(E.Position + ShotPoint, shotcharge, 1f, T);
            }

            internal sealed class BridgeShot
            {
                public BridgeScript owner;
                public int flags;

                /// <summary>
                /// Adds a bullet at the owner's shot point and stores it in owner.a, so that Update
                /// keeps it pinned there. The name comes from the first matching bit, in the order
                /// 1 &lt;&lt; 24 circle, 1 &lt;&lt; 23 cross, 1 &lt;&lt; 21 horizontal, 1 &lt;&lt;
                /// 20 vertical, 1 &lt;&lt; 22 snake. A word with both 1 &lt;&lt; 24 and 1 &lt;&lt;
                /// 20 therefore fires a circle, and a word with none of these bits fires
                /// testbullet.
                /// </summary>
                public void Fire()
                {
                    FP.world.add(owner.a = new Bullet(owner.E.x + owner.ShotPoint.X, owner.E.y + owner.ShotPoint.Y, null,
                        hasflag(flags, 16777216) ? "bridge_circle"
                        : hasflag(flags, 8388608) ? "bridge_cross"
                        : hasflag(flags, 2097152) ? "bridge_horizontal"
                        : hasflag(flags, 1048576) ? "bridge_vertical"
                        : hasflag(flags, 4194304) ? "bridge_snake"
                        : "testbullet"));
                    owner.a.PARENT = owner.E;
                    // The bullet takes the owner's direction toward the player (-1, 0 or 1), and
                    // the charge ends so that Update drains shotcharge.
                    owner.a.index = (int)owner.dir;
                    owner.charge = 0;
                }

                /// <summary>
                /// A non-zero charge makes Update convert shotcharge toward chargemax each frame
                /// until Fire clears it.
                /// </summary>
                public void StartCharge()
                {
                    owner.charge = 1;
                }
            }
        }

        private sealed partial class BridgeBossScript
        {
            public ScriptFoe E;
            /// <summary>
            /// Selects which script Update queues when actions runs dry. At -1 it waits for INDEX.W
            /// to become 1.
            /// </summary>
            public int Phase;
            public float dir;
            public float jump;
            public float jumpdelay;
            /// <summary>
            /// Throttle multiplier: the queue is checked once per 60 * amnt frames while moving.
            /// </summary>
            public float amnt;
            public float movespeed;
            public Player p;
            /// <summary>
            /// "" is promoted to "moving" on the first throttle pass, and only "moving" lets
            /// jumpdelay grow.
            /// </summary>
            public string state;
            public bool activated;
            public bool started;
            /// <summary>
            /// 0-to-1 progress shared by BridgeMove and BridgeClose, reset in each of their Begin
            /// methods.
            /// </summary>
            public float bt;
            public Bullet a;
            public Vector2 ShotPoint;
            public Image chargecircle;
            public int charge;
            public int layer;
            public float percent;
            public float inversepercent;
            /// <summary>
            /// Bridges 0 to 5, looked up by label. Index i matches bit 1 &lt;&lt; (4 + i) in a flag
            /// word and slot i of bridgequeue.
            /// </summary>
            public Entity[] bridges;
            public float t;
            public float bullett;
            public float deltat;
            public float tsign;
            public Entity centerEnt;
            /// <summary>
            /// Persistent handler that all events built from flag words are added to. It starts on
            /// the first active frame.
            /// </summary>
            public SceneEventHandler se;
            /// <summary>
            /// Turns a flag word into events. Update and Die both go through this delegate.
            /// </summary>
            public Func<int, SceneEvent[]> populate;
            /// <summary>
            /// The word currently running; while it is non-zero, the next queued word waits.
            /// </summary>
            public int QueuedState;
            /// <summary>
            /// Pending flag words, taken from the front one at a time.
            /// </summary>
            public List<int> actions;
            public float jumpdelayghost;

            /// <summary>
            /// Builds the events for one flag word. The full word stays in r.flags, where bits 4 to
            /// 9 select bridges 0 to 5 and higher bits pick eye state or bullet type. Only the
            /// reduced action value below chooses the case, and a value matching no case returns
            /// null.
            /// </summary>
            public SceneEvent[] Populate(int toreturn)
            {
                var r = new BridgeAction();
                r.owner = this;
                r.flags = toreturn;
                var events = (SceneEvent[])null;
                // Priority order: 2048, then 1024, 4096, 65536, then bit 8; any other word is used
                // as it is. For example, 1048576 | 1024 reduces to 1024 and only stops the wave,
                // while 4096 | 64 | 16777216 reduces to 4096.
                toreturn = (toreturn & 2048) != 0 ? 2048 : (toreturn & 1024) != 0 ? 1024 : (toreturn & 4096) != 0 ? 4096 : (toreturn & 65536) != 0 ? 65536 : hasflag(toreturn, 8) ? 8 : toreturn;

                switch (toreturn)
                {
                    // int.MinValue is a sentinel key. It waits one frame, shows a warning for 60
                    // frames, and then runs r.StartWave.
                    case int.MinValue:
                        {
                            events = FP.array(Events.Wait(1), Events.EasyEvent(60, new Action(() =>
                                {
                                    AddWarn(null);
                                }), null, new Action(r.StartWave), false));
                            break;
                        }
                    // Values 0 to 3 are plain pauses between actions: Wait(60), Wait(30),
                    // Wait(180) and Wait(5) in turn.
                    case 0:
                        {
                            events = FP.array(Events.Wait(60));
                            break;
                        }
                    case 1:
                        {
                            events = FP.array(Events.Wait(30));
                            break;
                        }
                    case 2:
                        {
                            events = FP.array(Events.Wait(180));
                            break;
                        }
                    case 3:
                        {
                            events = FP.array(Events.Wait(5));
                            break;
                        }
                    case 8:
                        {
                            // queue the selected bridges
                            var queue = new EyeSwitch();
                            queue.action = r;
                            queue.owner = this;
                            queue.prequeue = new[] { -1, -1, -1, -1, -1, -1 };
                            // Bit 1 << (4 + i) selects bridge i, so 8 | 1 << 6 = 72 selects only
                            // bridge 2. Each selected slot gets the whole word, so the bridge sees
                            // the same eye and bullet bits.
                            for (var i = 0; i < 6; i++)
                            {
                                if ((r.flags & 1 << 4 + i) != 0)
                                {
                                    queue.prequeue[i] = r.flags;
                                }
                            }
                            // The eyes switch in the end action of a one-frame event, not while
                            // Populate builds the events.
                            events = FP.array(Events.EasyEvent(1, null, null, new Action(queue.SwitchEyes), false));
                            break;
                        }
                    case 4096:
                        {
                            var attack = new BridgeAttack();
                            attack.action = r;
                            attack.owner = this;
                            attack.prequeue = new[] { -1, -1, -1, -1, -1, -1 };
                            for (var i = 0; i < 6; i++)
                            {
                                // Bridges with HP at or below zero are not given the attack.
                                if ((r.flags & 1 << 4 + i) != 0
                                    && (bridges[i] as ScriptFoe).HP > 0)
                                {
                                    attack.prequeue[i] = r.flags;
                                    Console.WriteLine(i);
                                }
                            }
                            events = FP.array(Events.EasyEvent(1, null, null, new Action(attack.QueueAttacks), false));
                            break;
                        }
                    case 65536:
                        {
                            // raise or lower the selected bridges
                            var move = new BridgeMove();
                            move.action = r;
                            move.owner = this;
                            move.index = new[] { -1, -1, -1, -1, -1, -1 };
                            move.startY = null;
                            // Bit 8 picks the offset: +16 with it, -24 without it, both measured
                            // from each bridge's spawn height. For example, 66264 = 65536 + 512 +
                            // 128 + 64 + 16 + 8 moves bridges 0, 2, 3 and 5 to startY + 16.
                            move.dist = (r.flags & 8) != 0 ? 16 : -24;
                            for (var i = 0; i < 6; i++)
                            {
                                if ((r.flags & 1 << 4 + i) != 0) move.index[i] = i;
                            }
                            // One event runs over 60 frames, calling move.Begin and move.Step along
                            // the way. startY starts null so the start heights are taken when the
                            // event runs, not when it is built.
                            events = FP.array(Events.EasyEvent(60, new Action(move.Begin), new Action(move.Step), null, false));
                            break;
                        }
                    case 2048:
                        {
                            // bridges close sequence
                            var close = new BridgeClose();
                            close.action = r;
                            close.owner = this;
                            close.startY = null;
                            // The close runs for 90 frames: Begin stops the wave and snapshots
                            // heights, Settle eases every bridge home, and Finish snaps them
                            // exactly and closes all eyes.
                            events = FP.array(Events.EasyEvent(90, new Action(close.Begin), new Action(close.Settle), new Action(close.Finish), false));
                            break;
                        }
                    case 1024:
                        {
                            // Only StopWave runs, as the start action of a one-frame event.
                            events = FP.array(Events.EasyEvent(1, new Action(r.StopWave), null, null, false));
                            break;
                        }
                }
                return events;
            }

            /// <summary>
            /// Looks up the six bridges by labels "0" to "5", plus the camera center. Entries stay
            /// null until those entities carry their labels, which Update checks each frame.
            /// </summary>
            public void Setup()
            {
                bridges = new[] { FP.GetEntity("0"), FP.GetEntity("1"), FP.GetEntity("2"), FP.GetEntity("3"), FP.GetEntity("4"), FP.GetEntity("5") };
                centerEnt = FP.GetEntity("center");
            }

            /// <summary>
            /// Boss death: clears pending events, changes phase, queues a close, and starts DieFunc
            /// over a rect from bridge 0 across the screen width, 48 high. It then queues 24 random
            /// single-bridge eye toggles, each followed by Wait(5).
            /// </summary>
            public void Die()
            {
                se.Clear();
                PhaseChange(true);
                se.AddList(populate(2048));
                E.canRemove = false;
                var toend = DieFunc(E, FP.getRect(bridges[0].x, bridges[0].y, Game1.WIDTH, 48), 1f, true);
                for (var j = 4; j-- > 0;)
                {
                    for (var i = 0; i < 6; i++)
                    {
                        // 1 << 4 + FP.rand(5) shifts by 4 plus a random value, selecting one
                        // bridge. With neither 1 << 26 nor 1 << 27 set, that bridge's eye toggles.
                        se.AddList(populate(8 | 1 << 4 + FP.rand(5)));
                        se.AddList(populate(3));
                    }
                }
                // toend is divided by 60 for Alarm and EndLevel. Every eye is forced shut 0.4
                // before that mark, and without a bonus the level ends 1 after it.
                Alarm.add(new Action(() =>
                    {
                        for (int i = 0; i < bridges.Length; i++)
                        {
                            se.AddList(populate(8 | 1 << 4 + i | 67108864));
                        }
                    }), toend / 60f - 0.4f);
                if (!Global.CanBonus)
                    EndLevel(toend / 60f + 1f);
                else
                {
                    // With a bonus available, initbonus receives toend / 60 and three actions. The
                    // last one removes the boss and spawns a 48 by 48 FLYER foe with INDEX.W 1 at
                    // the boss's position.
                    initbonus(E, toend / 60f, new Action(() =>
                        {
                        }), new Action(() =>
                        {
                        }), new Action(() =>
                            {
                                FP.world.remove(E);
                                var flyer = new ScriptFoe(E.x, E.y)
                                {
                                    label = "FLYER",
                                    levelWidth = 48,
                                    levelHeight = 48
                                };
                                flyer.INDEX.W = 1f;
                                FP.world.add(flyer);
                            }));
                    Global.Bonused = true;
                }
            }

            /// <summary>
            /// Advances one phase while the boss lives. HP is set to MAXHP minus the old phase
            /// (MAXHP 10 and Phase 1 give HP 9 and Phase 2), pending actions are dropped, and the
            /// wave is stopped.
            /// </summary>
            public void NextPhase()
            {
                if (E.HP > 0)
                {
                    E.HP = E.MAXHP - Phase;
                    var newPhase = (Phase += 1);
                    PhaseChange(true);
                    actions.Clear();
                    BridgeSine.X = 0f;
                    // newPhase holds the new phase. Only phase 2 gets a lead-in action; other phases
                    // start with an empty list that Update fills.
                    switch (newPhase)
                    {
                        case 2:
                            {
                                // 1048576 | 1024 reduces to 1024 in Populate, so phase 2 opens by
                                // stopping the wave.
                                actions.Add(1048576 | 1024);
                                break;
                            }
                    }
                }
            }

            /// <summary>
            /// Per-frame boss logic: refreshes bridge lookups, drives the HP bar and camera once
            /// INDEX.W is 1, applies capped damage, and runs the wave. When the throttle passes, it
            /// either feeds the next queued word to the handler or refills actions from the current
            /// Phase.
            /// </summary>
            public void Update(Entity _e)
            {
                // The bridges get their labels on their own first update, which can come after
                // Setup ran; they are looked up again until all are found.
                if (bridges == null || bridges.Contains(null))
                    Setup();
                if (E.INDEX.W == 1f)
                {
                    SetBossHP(E.HP, Phase, E.MAXHP);
                    p.SecondCenter = false;
                    if (centerEnt != null)
                        Player.SecondCameraPos = centerEnt.Position;
                    Player.CamLerp = 0.75f;
                }
                // Damage arrives in INDEX.X. It is capped at 0.0225 per frame and taken from HP,
                // which is held in 0 to 10; INDEX.X 0.05 takes only 0.0225, so HP 10 becomes
                // 9.9775. INDEX.X is then zeroed so the same damage is not applied twice.
                E.INDEX.X = FP.clamp(E.INDEX.X, 0f, 0.0225f);
                if (E.INDEX.X != 0f)
                {
                    E.HP = E.HP - E.INDEX.X;
                    E.HP = FP.clamp(E.HP, 0f, 10f);
                    E.INDEX.X = 0f;
                }
                E.collidable = activated;
                percent = FP.lerp(1f, 0f, E.HP / E.MAXHP);
                inversepercent = FP.lerp(0f, 1f, E.HP / E.MAXHP);
                t++; bullett++;
                if (E.HP > 0 && activated)
                {
                    if (E.HP < E.MAXHP / 4 && Scene.t % Math.Floor(10 + inversepercent * 20) == 0 && state != "dying")
                    {
                        E.blink = 2;
                    }

                    // The boss itself is invisible and ignores bullets; all hits land on the
                    // bridges.
                    E.IGNOREBULLETS = true;
                    E.visible = false;

                    // While the wave runs, each bridge eases 10% per frame toward startY + cos(0.1
                    // * Scene.t + slot + 1) * 16 * BridgeSine.X. Neighbouring bridges are thus one
                    // radian apart in phase, with a swing of up to 16.
                    if (BridgeSine.X != 0f)
                    {
                        BridgeSine.Y = Scene.t * 0.1f;
                        for (var i = 0; i < 6; i++)
                        {
                            var bridge = bridges[i] as ScriptFoe;
                            bridge.y = FP.lerp(bridge.y, bridge.startY + (float)Math.Cos(BridgeSine.Y + (bridge.INDEX.W + 1)) * BridgeSine.Z * BridgeSine.X, 0.1f);
                        }
                    }

                    if (a != null && !a.remove)
                    {
                        a.x = E.x + ShotPoint.X;
                        a.y = E.y + ShotPoint.Y;
                    }

                    if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0)
                    {
                        jump = 120;
                    }
                    E.ishazard = layer == -1;
                    E.type = CollideType.none;
                    E.stepmask = CollideType.none;

                    Player.CamLerp = 0.75f;
                    // Same throttle as the bridges: one pass per 60 * amnt frames of movement.
                    if (jumpdelay >= 60 * amnt)
                    {
                        jumpdelay = 0;
                        if (jumpdelayghost >= 60 * amnt * 2) jumpdelayghost = 0;
                        if (state == "") state = "moving";
                        if (state == "moving")
                        {
                            deltat += (tsign * (float)World.Elapsed);
                            if (deltat > 1 || deltat < 0) tsign *= -1;
                            if (centerEnt == null)
                                centerEnt = FP.GetEntity("center");
                            movespeed = E.spd.X;
                            dir = FP.sign(p.x - (E.x + E.levelWidth / 2f));
                        }
                        if (actions.Count > 0 && QueuedState == 0)
                        {
                            if (actions.Count > 0)
                            {
                                QueuedState = actions.First();
                                se.AddList(populate(QueuedState));
                                actions.RemoveAt(0);
                                se.Add(Events.EasyEvent(1, null, null, new Action(() =>
                                    {
                                        QueuedState = 0;
                                    }), false));

                            }
                        }
                        else if (actions.Count == 0 && QueuedState == 0)
                        {
                            // The list is refilled from Phase only when nothing is queued or
                            // running, so each phase's script repeats until NextPhase changes
                            // Phase and clears it.
                            switch (Phase)
                            {
                                // Phase -1 waits until INDEX.W becomes 1, and phase 0's script is
                                // queued on a later pass.
                                case -1:
                                    {
                                        if (E.INDEX.W == 1f)
                                            Phase = 0;
                                        break;
                                    }
                                case 0:
                                    {
                                        // Phase 0: close and stop, then open each eye in turn (1
                                        // << 27) with Wait(5) between. Next comes the warning and
                                        // wave start (int.MinValue), and then every eye is shut (1
                                        // << 26).
                                        actions.AddRange(FP.array(2048, 1024));
                                        for (int i = 0; i < 6; i++)
                                        {
                                            actions.AddRange(FP.array(8 | 1 << 4 + i | 134217728, 3));
                                        }
                                        actions.AddRange(FP.array(int.MinValue));
                                        for (int i = 0; i < 6; i++)
                                        {
                                            actions.AddRange(FP.array(8 | 1 << 4 + i | 67108864));
                                        }
                                        break;
                                    }
                                case 1:
                                    {
                                        // Phase 1 decodes as follows. First a close, then a move
                                        // of bridges 2 and 3 by -24 (65728 = 65536 + 128 + 64),
                                        // then a toggle of their eyes (200 = 128 + 64 + 8). Bridge
                                        // 2 fires a vertical shot and bridge 3 a horizontal one
                                        // (1052736, 2101376), then Wait(180), then the same with
                                        // the shots swapped. It ends with a close, another toggle,
                                        // and a wave stop.
                                        actions.AddRange(FP.array(2048,
                                                               65728,
                                                               200,
                                                               1052736, 2101376, 2,
                                                               1052800, 2101312, 2,
                                                               2048,
                                                               200,
                                                               1024));
                                        // Each eye toggles in turn, then every bridge fires a
                                        // circle (4096 | bridge bit | 1 << 24), with Wait(60)
                                        // between shots.
                                        for (int i = 0; i < 6; i++)
                                        {
                                            actions.AddRange(FP.array(8 | 1 << 4 + i, 3));
                                        }
                                        actions.Add(1024);
                                        for (int i = 0; i < 6; i++)
                                        {
                                            actions.AddRange(FP.array(4096 | 1 << 4 + i | 16777216, 0));
                                        }
                                        actions.Add(0);
                                        actions.AddRange(FP.array(1024, 0, 1024));
                                        // Counting down with i-- > 0 fires circles from bridges 2,
                                        // 1, 0 and then 5, 4, 3, each followed by Wait(30).
                                        for (int i = 3; i-- > 0;)
                                        {
                                            actions.AddRange(FP.array(4096 | 1 << 4 + i | 16777216, 1));
                                        }
                                        actions.Add(0);
                                        for (int i = 6; i-- > 3;)
                                        {
                                            actions.AddRange(FP.array(4096 | 1 << 4 + i | 16777216, 1));
                                        }
                                        for (int i = 0; i < 6; i++)
                                        {
                                            actions.AddRange(FP.array(8 | 1 << 4 + i, 3));
                                        }
                                        actions.Add(2048);
                                        break;
                                    }
                                case 2:
                                    {
                                        // Phase 2: a close, then every eye shut, then each eye
                                        // opened in turn, followed by a mixed script of moves,
                                        // toggles and shots.
                                        actions.Add(2048);
                                        for (int i = 0; i < 6; i++)
                                        {
                                            actions.AddRange(FP.array(8 | 1 << 4 + i | 67108864));
                                        }
                                        for (int i = 0; i < 6; i++)
                                        {
                                            actions.AddRange(FP.array(8 | 1 << 4 + i | 134217728, 3));
                                        }
                                        // 65824 moves bridges 1 and 4 by -24 (256 + 32, no bit 8);
                                        // 66264 moves bridges 0, 2, 3 and 5 by +16.
                                        actions.AddRange(FP.array(65824, 66264));
                                        // 8392992 = (1 << 23) + 4096 + 256 + 32 is a cross shot
                                        // from bridges 1 and 4, and 2 is a Wait(180).
                                        actions.AddRange(FP.array(8392992, 1053200, 2,
                                                               1052864, 2101536, 2,
                                                               65832, 66256,
                                                               8392976, 2,
                                                               2048,
                                                               8393248, 2,
                                                               2048,
                                                               66072, 65728,
                                                               8392976, 2,
                                                               8393248, 0, 0, 3,
                                                               2101440, 2));
                                        break;
                                    }
                            }
                        }
                    }
                    if (jump > 0f) jump = FP.approach(jump, 0f, 1f);
                }

                // The start-up matches the bridges' own start-up, with both delays at 1200 so the
                // first throttle check passes at once when amnt is at most 20.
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

                if (!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }
            }

            // The flag word of one Populate call. StartWave starts the bridges' wave once the warning is
            // over; StopWave stops it.
            internal sealed class BridgeAction
            {
                public BridgeBossScript owner;
                public int flags;

                public void StartWave()
                {
                    // Sets amplitude factor 1, phase 0 and height 16; Update then drives the phase
                    // from Scene.t.
                    BridgeSine = new Vector3(1f, 0f, 16f);
                }

                public void StopWave()
                {
                    // Zeroing X alone stops the wave, and bridges stay where it left them until a
                    // move or close shifts them.
                    BridgeSine.X = 0f;
                }
            }

            // Bit 8 words: each selected bridge's eye opens (1 << 27), closes (1 << 26) or, with
            // neither, toggles; an open eye (INDEX.Z 1) takes bullets. The word is also queued to
            // the bridge itself.
            internal sealed class EyeSwitch
            {
                public BridgeAction action;
                public BridgeBossScript owner;
                public int[] prequeue;

                /// <summary>
                /// When both 1 &lt;&lt; 27 and 1 &lt;&lt; 26 are set, the eye opens, because 1
                /// &lt;&lt; 27 is tested first; with neither, 1 - INDEX.Z flips 0 and 1. Unselected
                /// slots hold -1 and are skipped, leaving that bridge's mailbox as it was.
                /// </summary>
                public void SwitchEyes()
                {
                    for (int i = 0; i < prequeue.Length; i++)
                    {
                        if (prequeue[i] == -1) continue;
                        Entity bridge = owner.bridges[i];
                        bridge.INDEX.Z = hasflag(prequeue[i], 134217728) ? 1f : hasflag(prequeue[i], 67108864) ? 0f : 1f - bridge.INDEX.Z;
                        bridgequeue[i] = prequeue[i];
                    }
                }
            }

            // Bit 4096 words: each selected, living bridge runs the attack itself (its Populate).
            internal sealed class BridgeAttack
            {
                public BridgeAction action;
                public BridgeBossScript owner;
                public int[] prequeue;

                /// <summary>
                /// Populate filled in only the selected, living bridges; their words are posted to
                /// bridgequeue for each bridge to run on its next update.
                /// </summary>
                public void QueueAttacks()
                {
                    for (int i = 0; i < prequeue.Length; i++)
                    {
                        if (prequeue[i] != -1)
                            bridgequeue[i] = prequeue[i];
                    }
                }
            }

            // Bit 65536 words: the selected bridges move dist from their spawn height over the
            // event.
            internal sealed class BridgeMove
            {
                public BridgeAction action;
                public BridgeBossScript owner;
                public int[] index;
                public float[] startY;
                public float dist;

                /// <summary>
                /// Resets the shared progress and snapshots every bridge's current height, so the
                /// ease starts from where each bridge is now, even mid-wave.
                /// </summary>
                public void Begin()
                {
                    owner.bt = 0f;
                    startY = owner.bridges.Select(br => br.y).ToArray();
                }

                public void Step()
                {
                    // bt rises by World.Elapsed per call, up to 1, and each selected bridge eases
                    // from its snapshot to startY + dist. Because the target is measured from
                    // startY, repeating the same move leaves a bridge where it already is.
                    owner.bt = FP.approach(owner.bt, 1f, World.Elapsed);
                    for (int i = 0; i < index.Length; i++)
                    {
                        if (index[i] == -1) continue;
                        Entity bridge = owner.bridges[index[i]];
                        bridge.y = FP.lerp(startY[index[i]], bridge.startY + dist, Easing.bounceInOut(owner.bt));
                    }
                }
            }

            // Bit 2048: the wave stops and every bridge settles back to its spawn height with its
            // eye closed.
            internal sealed class BridgeClose
            {
                public BridgeAction action;
                public BridgeBossScript owner;
                public float[] startY;

                public void Begin()
                {
                    owner.bt = 0f;
                    // Stopping the wave first keeps Update from pulling bridges toward the wave
                    // while they settle.
                    BridgeSine.X = 0f;
                    startY = owner.bridges.Select(br => br.y).ToArray();
                }

                public void Settle()
                {
                    // bt rises 1.5 times slower than in BridgeMove, matching this event's 90
                    // frames against the move's 60.
                    owner.bt = FP.approach(owner.bt, 1f, World.Elapsed / 1.5f);
                    for (int i = 0; i < owner.bridges.Length; i++)
                        owner.bridges[i].y = FP.lerp(startY[i], owner.bridges[i].startY, Easing.bounceInOut(owner.bt));
                }

                /// <summary>
                /// Snaps heights exactly and closes every eye, whatever value bt reached when the
                /// event ended.
                /// </summary>
                public void Finish()
                {
                    foreach (Entity bridge in owner.bridges)
                    {
                        bridge.y = bridge.startY;
                        bridge.INDEX.Z = 0f;
                    }
                }
            }

            /// <summary>
            /// Only the charge circle is drawn for the boss, and only when chargeset accepts
            /// charge. It flickers on every third scene frame, with a random scale from 0.5 up.
            /// </summary>
            public void Render(SpriteBatch T)
            {
                chargecircle.x = E.x + ShotPoint.X;
                chargecircle.y = E.y + ShotPoint.Y;
                chargecircle.scale = 0.5f + FP.rand(50) * 0.01f;
                chargecircle.visible = Scene.t % 3 == 0;
                if (EntityScripts.chargeset(ref charge))
                    chargecircle.render(T);
            }
        }
    }
}
