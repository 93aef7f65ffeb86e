/*
 * Drives a multi-phase boss fight. Init turns a ScriptFoe into an invisible core that ignores
 * bullets, with two orbiting hand cannons that take the hits and pass them to the core's HP. Each
 * frame, MyPreUpdateScript floats the core at an offset from the camera centre. Whenever no action
 * is running, it takes the next integer code from the actions list, turns it into timed scene
 * events through Populate, and refills the list from a per-phase table when it runs dry. The codes
 * are bit sets: one high bit picks a pattern class (move, shoot, charge, hand radius, spin
 * direction, hand angle or spin speed) and lower bits tune it, while 1 to 4 are plain waits. The
 * pattern classes, cannons and bonus scope all write back into shared Boss fields such as
 * desiredX, handradius, handangle, angdir, angspeed, charge and the shared ease timer bt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Entities;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        private sealed partial class BulletTrail
        {
            /// <summary>
            /// Bullet the sparkles gather around; it must be set before Sparkle is called.
            /// </summary>
            public Bullet bu;

            /// <summary>
            /// Each call plays one Shrink particle with the flash animation at the bullet, so the
            /// density of the trail depends on how often the caller invokes it.
            /// </summary>
            public void Sparkle()
            {
                Emitter emitter = Scene.Emit;
                Particle particle = FX.Shrink;
                float[] values = new float[5];
                // The spawn point is the bullet's centre (position plus half size), moved by a
                // random FP.randrange(4u, false) step on each axis. Slots 2 and 3 stay 0 and slot
                // 4 is 15.
                values[0] = bu.x + FP.randrange(4u, false) + bu.halfWidth;
                values[1] = bu.y + FP.randrange(4u, false) + bu.halfHeight;
                values[4] = 15f;
                emitter.play(particle, FP.array<float>(values), FX.FlashAnim, true);
            }
        }

        private sealed partial class Boss
        {
            /// <summary>
            /// The foe this boss drives. Init takes it over, hides its image and hooks its scripts,
            /// and every cannon and pattern scope reaches it through Owner.E.
            /// </summary>
            public ScriptFoe E;
            /// <summary>
            /// Selects the action table in MyPreUpdateScript, 0 to 6. PauseFollowUp moves it from 0
            /// to 1, and DieScript advances it on each later phase change, skipping 3 and 5 on easy
            /// difficulty.
            /// </summary>
            public int Phase;
            /// <summary>
            /// Sign of the player's horizontal offset from the boss, recomputed from centres every
            /// frame. Shot patterns use it as the bullet index when no direction bit is given.
            /// </summary>
            public float dir;
            public float jump;
            /// <summary>
            /// Counts frames while state is "moving". The movement and queue block runs once it
            /// reaches 60 * amnt, which is 0 while amnt is 0, so then that block runs on every
            /// frame.
            /// </summary>
            public float jumpdelay;
            /// <summary>
            /// Also scales the sway of the moving float: 5 + 5 * amnt pixels horizontally and 3 + 3
            /// * amnt vertically.
            /// </summary>
            public float amnt;
            public float movespeed;
            public Player p;
            /// <summary>
            /// Holds "", "moving", "other" or "dying". In "moving", MyPreUpdateScript steers the
            /// boss itself; in "other", TopLeftPattern.Step does; "dying" keeps PhaseChange from
            /// starting the death twice.
            /// </summary>
            public string state;
            /// <summary>
            /// Set true in Init. While it is false, the boss is faded to alpha 128, made
            /// non-collidable and held still.
            /// </summary>
            public bool activated;
            /// <summary>
            /// Makes the one-time start of se happen on the first pre-update only.
            /// </summary>
            public bool started;
            /// <summary>
            /// Shared 0-to-1 progress for whichever easing pattern is running. Each pattern's Start
            /// resets it, so only one easing pattern can use it at a time.
            /// </summary>
            public float bt;
            /// <summary>
            /// Latest core bullet; MyPreUpdateScript pins it to ShotPoint each frame until it is
            /// removed.
            /// </summary>
            public Bullet bu;
            /// <summary>
            /// Centre of the boss's level box in world space, recomputed each frame of the fight.
            /// Core shots spawn here and the core's warning is drawn here.
            /// </summary>
            public Vector2 ShotPoint;
            public Image chargecircle;
            /// <summary>
            /// Nonzero while the core charges a shot: FirstShotPattern and BeamPattern set it to 10
            /// and a core shot sets it back to 0. It decides whether shotcharge decays or goes
            /// through convert.
            /// </summary>
            public int charge;
            public int layer;
            /// <summary>
            /// Warning strength drawn at ShotPoint. With charge at 0, it falls by World.Elapsed per
            /// frame until it reaches 0.
            /// </summary>
            public float shotcharge;
            /// <summary>
            /// percent is 1 - HP/MAXHP and inversepercent is HP/MAXHP. At 9 of 9 HP they are 0 and
            /// 1; at 3 of 9 they are about 0.67 and 0.33.
            /// </summary>
            public float percent;
            public float inversepercent;
            /// <summary>
            /// Offset of the boss centre from the camera's screen centre that the float eases
            /// toward. Patterns write it; MyPreUpdateScript and TopLeftPattern.Step read it.
            /// </summary>
            public float desiredX;
            public float desiredY;
            public float t;
            public float bullett;
            /// <summary>
            /// While moving, deltat changes by tsign per second of World.Elapsed, and tsign flips
            /// sign each time deltat leaves 0..1, so it bounces inside that range.
            /// </summary>
            public float deltat;
            /// <summary>
            /// Falls each frame by twice the camera's horizontal speed plus 3 * inversepercent.
            /// </summary>
            public float angle;
            public float tsign;
            /// <summary>
            /// Found by the name "CAM" on the first pre-update. Boss and hand positions are built
            /// relative to it.
            /// </summary>
            public CameraLock cam;
            public Vector2 campos;
            /// <summary>
            /// Distance of each hand from the boss centre; FromSidesPattern eases it between 32, 64
            /// and 90.
            /// </summary>
            public float handradius;
            /// <summary>
            /// Target hand angle in degrees. It advances by angdir * angspeed each frame and wraps
            /// with %, which keeps the sign, so a backward spin gives values between -360 and 0.
            /// </summary>
            public float handangle;
            public float angdir;
            public float angspeed;
            /// <summary>
            /// One slot per cannon, in the same order as cannons. Each cannon pins the bullet in
            /// its slot to its own centre.
            /// </summary>
            public Bullet[] bullets;
            public ScriptFoe[] cannons;
            public Image body;
            public Image eye;
            public Image iris;
            /// <summary>
            /// State of cannon 0: 1 parks it above the camera and makes it ignore bullets, 2 glides
            /// it back to its orbit, and 0 lets it orbit normally.
            /// </summary>
            public int hidelefthand;
            /// <summary>
            /// Handed out in turn as the n of core shots carrying bit 8192.
            /// </summary>
            public int[] lasernums;
            public int laserindex;
            public Func<int, SceneEvent[]> populate;
            /// <summary>
            /// Code of the action being run, or 0 when the queue may take the next one. DieScript
            /// sets it to -1 for the bonus round.
            /// </summary>
            public int QueuedState;
            /// <summary>
            /// Runs the queued scene events. It is made persistent and started once, on the first
            /// pre-update.
            /// </summary>
            public SceneEventHandler se;
            /// <summary>
            /// Pending action codes, taken from the front one at a time.
            /// </summary>
            public List<int> actions;
            /// <summary>
            /// False during the bonus round. The HP bar then shows 0 and the fight block of
            /// MyPreUpdateScript is skipped.
            /// </summary>
            public bool updatehp;
            /// <summary>
            /// Per-frame movement of the boss. It feeds the xt and yt counters together with a
            /// fixed drift.
            /// </summary>
            public float xdif, ydif;
            public float prevx, prevy;
            public float xt = 0, yt = 0;

            /// <summary>
            /// Builds THE HANDLER on E (the registered HANDLORD hands its foe here after loading the
            /// bullet scripts): two hand cannons that take the damage, the pattern table, and the
            /// update, render and phase hooks.
            /// </summary>
            public void Init(ScriptFoe E)
            {
                this.E = E;
                p = Scene.player;
                // Initial facing: the sign of the player's x against E.x shifted by half the level
                // width. MyPreUpdateScript replaces it with a centre-to-centre sign every frame.
                dir = FP.sign(p.x - E.x + E.levelWidth / 2);
                state = "";
                activated = true;
                updatehp = true;
                E.delay = -1;
                E.layer = -2;
                E.interuptable = true;
                E.ishazard = true;
                // The collision box spans the whole level box, but MyPreUpdateScript sets
                // IGNOREBULLETS on the core during the fight, so hits register on the cannons.
                E.mask = Polygon.Square(E.levelWidth, E.levelHeight);
                E.img.visible = false;
                // Nine points of HP. Cannon hits lower this value directly, and DieScript resets
                // it to MAXHP - Phase on each phase change.
                E.HP = E.MAXHP = E.OLDHP = 9;
                // Local centre of the box; the first frame of the fight replaces it with world
                // coordinates.
                ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
                chargecircle = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
                chargecircle.centerOrigin();
                layer = 1;
                deltat = 0.5f;
                tsign = 0.5f;
                handradius = 64;
                angdir = 1;
                angspeed = 1;
                // Cannon 0 starts parked above the screen. The wide action that opens phase 2
                // brings it back.
                hidelefthand = 1;
                Texture2D atlas = Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas");
                body = new Image(atlas, new Rectangle(160, 384, 96, 96));
                body.centerOrigin();
                eye = new Image(atlas, new Rectangle(128, 448, 32, 32));
                eye.centerOrigin();
                iris = new Image(atlas, new Rectangle(128, 448 + 32, 8, 8));
                iris.centerOrigin();
                lasernums = new int[] { 44, 654, 152, 153, 434, 694, 143, 155, 336, 454, 292, 999, 199 };
                se = new SceneEventHandler();
                populate = Populate;
                actions = new List<int>();
                bullets = new Bullet[2];
                cannons = new ScriptFoe[2];
                // Both cannons start at the boss position and are added to the world as separate
                // entities. Their PreUpdate moves them onto the orbit from the first frame.
                for (int i = 0; i < 2; i++)
                    FP.world.add(cannons[i] = (ScriptFoe)MakeCannon(i, E.x, E.y));
                // The core has no damage or update script of its own. Its per-frame work runs in
                // MyPreUpdateScript, and damage enters through the cannons.
                E.damagedscript = null;
                E.PreUpdateScript = MyPreUpdateScript;
                E.UpdateScript = null;
                E.RenderScript = MyRenderScript;
                // Every HP point lost is a phase (DieScript); at zero HP, once the bonus round is
                // spent or not allowed, the death sequence runs once and ends the level.
                E.PhaseChange = () =>
                {
                    // Example: at HP 0 with CanBonus true and Bonused false, the call goes to
                    // DieScript for the bonus round. Once Bonused is true, the next drop to 0 HP
                    // takes the death branch.
                    if (E.HP <= 0 && !(Global.CanBonus && !Global.Bonused))
                    {
                        if (state == "dying") return;
                        state = "dying";
                        E.canRemove = false;
                        PhaseEnter();
                    }
                    else
                        DieScript();
                };
            }

            /// <summary>
            /// Builds the Cannon scope and its ScriptFoe and returns only the foe. The scope lives
            /// on through the Damaged, PreUpdate and Render delegates stored on that foe.
            /// </summary>
            public Entity MakeCannon(int index, float x, float y)
            {
                var cannon = new Cannon();
                cannon.Owner = this;
                cannon.index = index;
                // An 80 by 32 box centred on the foe's origin; PreUpdate turns it with cangle
                // every frame.
                cannon.mask = Polygon.Square(80, 32, -40, -16);
                cannon.foe = new ScriptFoe(x, y, cannon.mask);
                cannon.foe.label = "manual";
                // Starts 1 % of the way from 270 toward 180.
                cannon.cangle = FP.LerpAngle(270, 180, 0.01f);
                // With offset -1, cannon 0 sits on the opposite side of the boss from cannon 1,
                // whose offset is +1.
                cannon.offset = index == 0 ? -1 : +1;
                cannon.foe.layer = E.layer + 1;
                // The cannon's own HP. Its hits go to Damaged, which lowers the boss's HP.
                cannon.foe.HP = 9;
                cannon._shotcharge = 0;
                cannon.foe.interuptable = true;
                cannon.foe.damagedscript = cannon.Damaged;
                // INDEX.X = 1 lets the hand turn toward handangle. INDEX.Z marks charging, and
                // INDEX.Y holds the firing angle that PreUpdate writes.
                cannon.foe.INDEX.X = 1;
                cannon.foe.PreUpdateScript = cannon.PreUpdate;
                cannon.foe.RenderScript = cannon.Render;
                return cannon.foe;
            }

            public SceneEvent[] Populate(int toreturn)
            {
                // Stays null for codes that match no case, such as 0 or 5.
                SceneEvent[] result = null;
                var pattern = new PatternScope();
                pattern.Owner = this;
                // The full code is kept for the modifier bits before toreturn is narrowed to a
                // single pattern bit.
                pattern.flags = toreturn;
                // Pattern bits are checked in this order, so a code carrying two of them runs only
                // the first: 1048576, 2097152, 8388608, 16777216, 33554432, 67108864 and, last,
                // 4194304. Codes with none of these bits, such as the waits 1 to 4, int.MinValue
                // and 1073741824, pass through unchanged.
                if (hasflag(toreturn, 1048576))
                    toreturn = 1048576;
                else if (hasflag(toreturn, 2097152))
                    toreturn = 2097152;
                else if (hasflag(toreturn, 8388608))
                    toreturn = 8388608;
                else if (hasflag(toreturn, 16777216))
                    toreturn = 16777216;
                else if (hasflag(toreturn, 33554432))
                    toreturn = 33554432;
                else if (hasflag(toreturn, 67108864))
                    toreturn = 67108864;
                else if (hasflag(toreturn, 4194304))
                    toreturn = 4194304;
                // 45 frames. It is the length of the hand-radius, spin-direction and hand-angle
                // events, and their steps pass it to c().
                pattern.basetimer = 45;
                switch (toreturn)
                {
                    // The intro hold: a 60-frame event, then a 1-frame event whose start moves
                    // Phase to 1.
                    case int.MinValue:
                        {
                            var pause = new PauseScope();
                            pause.Pattern = pattern;
                            pause.Owner = this;
                            pause.starty = 0;
                            pause.startx = 0;
                            result = FP.array<SceneEvent>(new SceneEvent[]
                            {
                                Events.EasyEvent(60, pause.Start, () => { }, pattern.PauseEnd, false),
                                Events.EasyEvent(1, pattern.PauseFollowUp, null, null, false)
                            });
                        }
                        break;
                    // Codes 1 to 4 are pauses of 60, 30, 180 and 5 frames between attacks.
                    case 1:
                        result = FP.array<SceneEvent>(new SceneEvent[] { Events.Wait(60) });
                        break;
                    case 2:
                        result = FP.array<SceneEvent>(new SceneEvent[] { Events.Wait(30) });
                        break;
                    case 3:
                        result = FP.array<SceneEvent>(new SceneEvent[] { Events.Wait(180) });
                        break;
                    case 4:
                        result = FP.array<SceneEvent>(new SceneEvent[] { Events.Wait(5) });
                        break;
                    case 1048576:
                        {
                            var topLeft = new TopLeftPattern();
                            topLeft.Pattern = pattern;
                            topLeft.Owner = this;
                            topLeft.starty = 0;
                            topLeft.endy = 0;
                            topLeft.startx = 0;
                            topLeft.endx = 0;
                            // 12288 selects the held bob. Bit 268435456 stretches it from 30 to 60
                            // frames.
                            if (hasflag(pattern.flags, 12288))
                            {
                                result = FP.array<SceneEvent>(new SceneEvent[]
                                {
                                    Events.EasyEvent(hasflag(pattern.flags, 268435456) ? 60 : 30, topLeft.HeldStart, topLeft.HeldStep, null, false)
                                });
                            }
                            else
                            {
                                // A normal move lasts 30 frames, in step with Step's bt rate of 2
                                // per second. With bit 268435456 it lasts 1 frame, and End snaps
                                // the boss to the target.
                                result = FP.array<SceneEvent>(new SceneEvent[]
                                {
                                    Events.EasyEvent(hasflag(pattern.flags, 268435456) ? 1 : hasflag(pattern.flags, 268435456) ? 60 : 30, topLeft.Start, topLeft.Step, topLeft.End, false)
                                });
                            }
                        }
                        break;
                    case 2097152:
                        {
                            var firstShot = new FirstShotPattern();
                            firstShot.Pattern = pattern;
                            firstShot.Owner = this;
                            // A slot stays -1 when its cannon is not picked.
                            firstShot.prequeue = new int[] { -1, -1 };
                            firstShot.cannonfire = false;
                            for (int n = 0; n < 2; n++)
                            {
                                // The + binds tighter than <<, so this tests 1 << (1 + n): bit 2
                                // for cannon 0 and bit 4 for cannon 1. Example: 2101260 sets bits
                                // 4 and 8 but not 2, so only cannon 1 fires.
                                if ((pattern.flags & 1 << 1 + n) != 0)
                                    firstShot.prequeue[n] = 1;
                            }
                            // Charge time before the shot: 45 frames, or 1 frame with bit
                            // 268435456.
                            result = FP.array<SceneEvent>(new SceneEvent[]
                            {
                                Events.EasyEvent(hasflag(pattern.flags, 268435456) ? 1 : hasflag(pattern.flags, 268435456) ? 120 : 45, firstShot.Start, null, firstShot.End, false)
                            });
                        }
                        break;
                    case 4194304:
                        {
                            var beam = new BeamPattern();
                            beam.Pattern = pattern;
                            beam.Owner = this;
                            beam.prequeue = new int[] { -1, -1 };
                            for (int n = 0; n < 2; n++)
                            {
                                // Picks the cannons with the same bits 2 and 4 as the shot
                                // pattern.
                                if ((pattern.flags & 1 << 1 + n) != 0)
                                    beam.prequeue[n] = 1;
                            }
                            // The event has only a 1-frame start. The charge it raises stays until
                            // a later shot pattern's End clears it, or, for the cannons, until
                            // DieScript resets them.
                            result = FP.array<SceneEvent>(new SceneEvent[]
                            {
                                Events.EasyEvent(1, beam.Start, null, null, false)
                            });
                        }
                        break;
                    case 1073741824:
                        result = FP.array<SceneEvent>(new SceneEvent[]
                        {
                            Events.EasyEvent(60, pattern.WideStart, () => { }, pattern.WideEnd, false)
                        });
                        break;
                    case 8388608:
                        {
                            var fromSides = new FromSidesPattern();
                            fromSides.Pattern = pattern;
                            fromSides.Owner = this;
                            fromSides.current = 0;
                            fromSides.next = 0;
                            // 45 frames (basetimer), or 1 frame with bit 268435456. The radial and
                            // scatter events below use the same lengths.
                            result = FP.array<SceneEvent>(new SceneEvent[]
                            {
                                Events.EasyEvent(hasflag(pattern.flags, 268435456) ? 1 : hasflag(pattern.flags, 268435456) ? 180 : pattern.basetimer, fromSides.Start, fromSides.Step, fromSides.End, false)
                            });
                        }
                        break;
                    case 16777216:
                        {
                            var radial = new RadialPattern();
                            radial.Pattern = pattern;
                            radial.Owner = this;
                            radial.current = 0;
                            radial.next = 0;
                            result = FP.array<SceneEvent>(new SceneEvent[]
                            {
                                Events.EasyEvent(hasflag(pattern.flags, 268435456) ? 1 : hasflag(pattern.flags, 268435456) ? 180 : pattern.basetimer, radial.Start, radial.Step, radial.End, false)
                            });
                        }
                        break;
                    case 33554432:
                        {
                            var scatter = new ScatterPattern();
                            scatter.Pattern = pattern;
                            scatter.Owner = this;
                            scatter.current = 0;
                            scatter.next = 0;
                            result = FP.array<SceneEvent>(new SceneEvent[]
                            {
                                Events.EasyEvent(hasflag(pattern.flags, 268435456) ? 1 : hasflag(pattern.flags, 268435456) ? 180 : pattern.basetimer, scatter.Start, scatter.Step, scatter.End, false)
                            });
                        }
                        break;
                    case 67108864:
                        {
                            var spigot = new SpigotPattern();
                            spigot.Pattern = pattern;
                            spigot.Owner = this;
                            spigot.current = 0;
                            spigot.next = 0;
                            result = FP.array<SceneEvent>(new SceneEvent[]
                            {
                                Events.EasyEvent(60, spigot.Start, spigot.Step, spigot.End, false)
                            });
                        }
                        break;
                }
                return result;
            }

            public void PhaseEnter()
            {
                // The death sequence ends running patterns, empties the queue, destroys both
                // cannons and stops the camera. It then schedules EndLevel(1) after DieFunc's
                // result divided by 60.
                EntityScripts.PhaseChange(true, null);
                se.Clear();
                actions.Clear();
                QueuedState = 0;
                // Each cannon's HP is zeroed before it is destroyed.
                for (int i = 0; i < cannons.Length; i++)
                {
                    cannons[i].HP = 0;
                    cannons[i].destroy();
                }
                cam.newspdx = 0;
                Alarm.add(() => EntityScripts.EndLevel(1), EntityScripts.DieFunc(E, (float)E.levelWidth, (float)E.levelHeight, 1, 0, 0, true) / 60);
            }
            public void DieScript()
            {
                // The bonus round runs only on the first zero-HP hit while bonuses are allowed,
                // because Global.Bonused is set at the end of this branch.
                if (E.HP <= 0 && Global.CanBonus && !Global.Bonused)
                {
                    var bonus = new BonusScope();
                    bonus.Owner = this;
                    updatehp = false;
                    // ambientspeed is saved in the scope for Resume and then zeroed below.
                    bonus.old = p.ambientspeed;
                    EntityScripts.initbonus(
                        E,
                        DieFunc(E, (float)E.levelWidth, (float)E.levelHeight, 1, 4, 0, false) / 60, () =>
                        {
                            E.visible = false;
                        }, () =>
                         {

                         }, bonus.Resume
                        );
                    p.ambientspeed = 0;
                    cam.newspdx = 0;
                    charge = 0;
                    // HP 1 and a MAXHP one higher keep the fight going. Since HP is now above 0,
                    // the phase-advance block below also runs in this same call, clearing se and
                    // setting QueuedState to 0.
                    E.HP =1;
                    E.MAXHP += 1;
                    QueuedState = -1;
                    se.Clear();
                    // A 120-frame event that holds the boss still and advances bt by half of
                    // World.Elapsed per frame.
                    se.Add(Events.EasyEvent(120, () => bt = 0, () => {
                        E.spd = Vector2.Zero;
                        bt += World.Elapsed / 2;
                    }, () => {}, false));
                    Global.Bonused = true;
                }
                if (E.HP > 0)
                {
                    
                    // Example: leaving Phase 1 with MAXHP 9 sets HP to 8 and Phase to 2, so each
                    // phase starts one point lower.
                    E.HP = E.MAXHP - Phase;
                    // old is the new Phase value, because an assignment yields the assigned value.
                    // It is taken before the easy-mode skip below, so the switch still sees 3 or 5
                    // when easy moves on to 4 or 6.
                    var old = Phase+=1;
                    EntityScripts.PhaseChange(true, null);

                    actions.Clear();
                    se.Clear();
                    // On easy difficulty, phases 3 and 5 are skipped, and each skip costs one more
                    // HP point.
                    if(Global.difficulty == Difficulty.easy)
                    {
                        if (Phase == 3 || Phase == 5)
                        {
                            E.HP--;
                            Phase++;
                        }
                        
                    }
                    QueuedState = 0;
                    // Drops any charge on both cannons and lets them turn toward handangle again.
                    for(int i = 0; i < cannons.Length; i++)
                    {
                        cannons[i].INDEX.Z = 0;
                        cannons[i].INDEX.X = 1;
                    }
                    state = "moving";
                    // These opening actions run before the new phase's table, which loads only
                    // once actions is empty. Example: case 2 queues 1073741824, the return of
                    // cannon 0, then 1048864, a move with bits 256 and 32 that recentres the boss.
                    switch (old)
                    {
                        case 2:
                            actions.AddRange(FP.array<int>(new[] { 1073741824, 1048864 }));
                            break;
                        case 3:
                            actions.AddRange(FP.array<int>(new[] { 16777216 }));
                            break;
                        case 4:
                            // 285212672 eases angdir to 0 in 1 frame, 8388640 widens the hand
                            // radius to 90, 1048864 recentres the boss, and 33554944, which has
                            // none of bits 16, 64 or 128, turns the hands to 0.
                            actions.AddRange(FP.array<int>(new[] { 285212672, 8388640, 1048864, 33554944 }));
                            break;
                        case 6:
                            // 276824072 sets the hand radius to 32 in 1 frame, 201326592 eases the
                            // spin speed to 2 over 60 frames, and the boss then recentres. angdir
                            // is set to 1 directly.
                            actions.AddRange(FP.array<int>(new[] { 276824072, 201326592, 1048864 }));
                            angdir = 1;
                            break;
                    }
                }
                    

            }
            public void MyPreUpdateScript(Entity _e)
            {
                E.DMGMODIFIER = 0.9f;
                handangle+= angdir*angspeed;
                handangle %= 360;
                // xt and yt drift by fixed steps plus half of this frame's movement on each axis.
                xdif = E.x - prevx;
                xt += .033f + (xdif * 0.5f);
                ydif = E.y - prevy;
                yt += 0.1f+(ydif * 0.5f);
                prevx = E.x; prevy = E.y;
                dir = FP.sign(Scene.player.cX - E.cX);
                // During the bonus round the bar is shown empty while HP keeps its value.
                SetBossHP(updatehp?E.HP:0, Phase, E.MAXHP);
                // The code below reads cam directly, so a CAM entity has to exist from the first
                // frame. Until one is found, campos keeps its old value.
                if (cam == null)
                {
                   cam = FP.GetEntity("CAM") as CameraLock;
                }
                else
                {
                    campos = cam.Position;
                }
                angle -= cam.speed.X*2 + (3*inversepercent);
                E.img.color.A = 225;
                E.collidable = activated;
                percent =FP.lerp(1,0, (float)E.HP / (float)E.MAXHP);
                inversepercent = FP.lerp(0, 1, (float)E.HP / (float)E.MAXHP);
                t += 0.5f;
                bullett++;
                // A second camera point is set at the top edge of the boss, centred horizontally,
                // and CamLerp eases 10 % per frame toward 0.6.
                p.SecondCenter = true;
                Player.SecondCameraPos = E.Position + new Vector2(E.levelWidth / 2,0);
                Player.CamLerp = FP.lerp(Player.CamLerp, 0.6f, 0.1f);
                // The fight block runs only while HP remains, the boss is active and the bonus
                // round is not on.
                if (E.HP > 0 && activated && updatehp)
                {
                        // Below a quarter of MAXHP the boss blinks every floor(10 + 20 *
                        // inversepercent) ticks. Example: at 2 of 9 HP, 10 + 4.44 floors to 14, so
                        // it blinks when Scene.t is a multiple of 14.
                        if (E.HP < E.MAXHP / 4 && Scene.t % Math.Floor(10+ (inversepercent * 20)) == 0  && state != "dying")
                    {
                        E.blink = 2;
                    }
                    ShotPoint = new Vector2(E.x+(E.levelWidth/2), E.y+(E.levelHeight/2)); 
                    if (bu != null && !bu.remove)
                    {
                        bu.x = ShotPoint.X;
                        bu.y = ShotPoint.Y;
                    }
                    // jump becomes 120 when the player's y + 8 is above the boss's top edge. It
                    // then counts down by 1 per frame further below.
                    if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0)
                    {
                                                    jump = 120;
                    }
                    // The core hurts on contact only while layer is -1; Init sets layer to 1.
                    E.ishazard = layer == -1;
                    E.stepmask = CollideType.none;
                        E.IGNOREBULLETS = true;
                    if (jumpdelay >= 60 * amnt)
                    {
                        jumpdelay = 0;
                        // An empty state becomes "moving" on the first pass.
                        if (state == "") state = "moving";
                        if (state == "moving")
                        { 
                            deltat = deltat + (tsign * World.Elapsed);
                            if (deltat > 1 || deltat < 0)  
                                tsign *= -1;
                            // The boss eases 20 % per frame toward the camera x plus half the
                            // screen, minus half its width so that desiredX offsets its centre,
                            // plus a slow cosine sway. The y line mirrors this with a sine.
                            E.x = FP.lerp(E.x, (-E.levelWidth / 2) + cam.x + (Game1.WIDTH / 2) + desiredX + (float)Math.Cos(Scene.t * 0.01) * (5 + (5 * amnt)), 0.2f);
                            E.y = FP.lerp(E.y, (-E.levelHeight / 2) + cam.y + Game1.HEIGHT / 2 + desiredY + (float)Math.Sin(Scene.t*0.01)*(3+(3*amnt)), 0.2f);
                            movespeed = E.spd.X;
                        }
                        // One action at a time: its events are added, followed by a 1-frame event
                        // whose end clears QueuedState so a later frame can take the next code.
                        if (actions.Count > 0 && QueuedState == 0)
                        {
                            if (actions.Count > 0)
                            {
                                QueuedState = actions.First();
                                se.AddList(populate(QueuedState));
                                actions.RemoveAt(0);
                                se.Add(Events.EasyEvent(1, null, null, () =>
                                {
                                    QueuedState = 0;
                                },
                                false
                                ));
                            }
                        }
                        else if (actions.Count == 0 && QueuedState == 0)
                        {
                            // The queue is empty and idle, so the current phase's table is loaded.
                            // Phase 0's table ends with int.MinValue, whose follow-up sets Phase
                            // to 1, so the next refill loads the phase 1 table.
                            switch (Phase)
                            {
                                case 0:
                                    desiredY = cam.bottom;
                                    desiredX = 0;
                                    // 285212672 eases the spin direction to 0 in 1 frame,
                                    // 276824096 sets the radius to 90 and 301990400 sets the hand
                                    // angle to 0. Then come the 60-frame hold and the recentring
                                    // move 1048864.
                                    actions.AddRange(FP.array<int>(new[] {
                                        285212672,
                                        276824096,
                                        301990400,
                                        int.MinValue,
                                        1048864
                                        }));

                                    break;
                                case 1:
                                    // Phase 1 uses only cannon 1, while cannon 0 stays parked.
                                    // 2101260 fires handlord_shot from cannon 1 aimed at the
                                    // player. 1050624 moves the boss to line up with the player's
                                    // height (bit 2048), and 2097164 fires the same shot along the
                                    // cannon's own angle.
                                    actions.AddRange(FP.array<int>(new[] {
                                        1,
                                        2101260,
                                        1,
                                        2101260,
                                        1,
                                        2101260,
                                        1,
                                        1050624,
                                        2097164,
                                        1,
                                        1050624,
                                        2097164,
                                        1,
                                        1050624,
                                        2097164
                    }));
                                    break;
                                case 3:
                                    // 33554448 turns the hands to 90 and 8388624 sets the radius
                                    // to 64. Then 1049600 moves the boss in line with the player's
                                    // x (bit 1024), and 2099206 has both cannons fire
                                    // handlord_swipefast (bits 2, 4 and 2048). Midway, 33554496
                                    // turns the hands to 270 and 8388616 shrinks the radius to 32.
                                    actions.AddRange(FP.array<int>(new[] {1,
                                    33554448,
                                    8388624,
                                    1049600,
                                    2099206,
                                    1,
                                    1049600,
                                    2099206,
                                    1,
                                    1049600,
                                    2099206,
                                    1,
                                    33554496,
                                    8388616,
                                    1049600,
                                    2099206,
                                    1,
                                    1049600,
                                    2099206,
                                    1,
                                    1049600,
                                    2099206,
                                    1}));
                                    break;
                                case 2:
                                    // 2101258 and 2101260 alternate aimed handlord_shot from
                                    // cannon 0 and cannon 1. 2097666 fires handlord_ringcycle from
                                    // cannon 0 along its angle, and 2101316 an aimed
                                    // handlord_pulseblast from cannon 1. 285212688 flips the spin
                                    // direction to -1 and 335544320 slows the spin to 0.5.
                                    actions.AddRange(FP.array<int>(new[] {1,
                                    2101258,
                                    2101260,
                                    2101258,
                                    2101260,
                                    2101258,
                                    2101260,
                                    1,
                                    2097666,
                                    1,
                                    2101316,
                                    1,
                                    2101316,
                                    1,
                                    2101316,
                                    1,
                                    285212688,
                                    335544320,
                                    1,
                                    2097666,
                                    1,
                                    2101316,
                                    1,
                                    2101316,
                                    1,
                                    2101316,
                                    3,
                                    16777216,
                                    33554944}));
                                    break;
                                case (int)4:
                                    // 2097174 and 2097190 fire from both cannons with bullet index
                                    // 45 and 90 (bits 16 and 32). 16777216 | (angdir == 1 ? 16 :
                                    // 8) reverses the spin: with angdir at 1 it carries bit 16 and
                                    // eases angdir to -1, otherwise bit 8 eases it to 1. The
                                    // choice is fixed when the list is built.
                                    actions.AddRange(FP.array<int>(new[] {
                                        1,
                                        2097174,
                                        1,
                                        2097190,
                                        16777224,
                                        1,
                                        2097174,
                                        1,
                                        2097190,
                                        1,
                                        2097174,
                                        1,
                                        2097190,
                                        1,
                                        1,
                                        8388616,
                                        16777216 | (angdir == 1 ? 16 : 8),
                                        2097186,
                                        2097188,
                                        2097186,
                                        2097188,
                                        16777216 | (angdir == 1 ? 16 : 8),
                                        1,
                                        8388640}));
                                    break;
                                case (int)5:
                                    // 4194306 and 4194314 set cannon 0 charging, and 4194308 and
                                    // 4194316 do the same for cannon 1. A charge stays up until a
                                    // later shot code for that cannon fires. For example, 2097410
                                    // fires handlord_raytri from cannon 0 and 2098180 fires
                                    // handlord_swipe from cannon 1.
                                    actions.AddRange(FP.array<int>(new[] {
                                        1,
                                        8388640,
                                        285212672,
                                        33554496,
                                        2,
                                        4194306,
                                        8388624,
                                        16777224,
                                        335544320,
                                        2097410,
                                        2098180,
                                        1,
                                        2098180,
                                        1,
                                        2098180,
                                        1,
                                        1,
                                        4194314,
                                        8388640,
                                        285212672,
                                        33554496,
                                        2,
                                        4194308,
                                        8388624,
                                        16777224,
                                        2097412,
                                        2098178,
                                        1,
                                        2098178,
                                        1,
                                        2098178,
                                        1,
                                        1,
                                        4194316
                                        }));
                                    break;
                                case (int)6:
                                    // 2105344 is a core shot with no cannon bits. The core charges
                                    // for 45 frames and fires "tower_rayarts" with the next
                                    // lasernums entry, spaced by 60-frame (1) and 180-frame (3)
                                    // waits.
                                    actions.AddRange(FP.array<int>(new[] {
                                        2105344,
                                        1,
                                        1,
                                        2105344,
                                        3,
                                        3,
                                        1,
                                        2105344,
                                        1,
                                        1,
                                        2105344,
                                        3,
                                        1,
                                        2105344,
                                        3,
                                        1,
                                        1,
                                        2105344,
                                        3,
                                        3,
                                        3,
                                        2105344,
                                        3,
                                        2105344,
                                        3,
                                        2105344,
                                        3,
                                        2105344,
                                        3,
                                        1,
                                        2105344,
                                        3,
                                        1,
                                        2105344,
                                        3,
                                        3,
                                        3,
                                        3,
                                        3,
                                        1,
                                        2105344,
                                        3,
                                        3,
                                        8388640,
                                        16777216 | (angdir == 1 ? 16 : 8),
                                        8388616
                                        }));
                                    break;
                            }
                        }
                    }
                    if (jump > 0)
                        jump = FP.approach(jump, 0, 1);
                }
                // First pre-update only. The fight block above has already run once this frame, so
                // any actions it queued are in se when the runner starts.
                if(activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 1200;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }
                if (state == "moving")
                {
                    // jumpdelay counts only in "moving", so it pauses while a TopLeft move holds
                    // state at "other".
                    jumpdelay++;
                }
                if (!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }
                // The core's warning decays at 1 per second of World.Elapsed when nothing charges.
                // Otherwise it goes through convert with chargemax.
                if (charge == 0)
                    shotcharge = FP.approach(shotcharge, 0, World.Elapsed);
                else
                    convert(ref shotcharge, chargemax);
            }
            public void MyRenderScript(SpriteBatch T)
            {
                // Only the warning is drawn for the core; its own image is hidden, and the hands
                // draw the body art.
                Scene.ShotWarn(ShotPoint,shotcharge,2,T);
            }

            internal sealed partial class Cannon
            {
                public Boss Owner;
                public Polygon mask;
                public ScriptFoe foe;
                /// <summary>
                /// Current hand angle in degrees, eased toward handangle while INDEX.X is 1. Cannon
                /// 0 sits at cangle + 180.
                /// </summary>
                public float cangle;
                public int offset;
                /// <summary>
                /// Warning strength drawn around the hand, built through convert while INDEX.Z is
                /// nonzero.
                /// </summary>
                public float _shotcharge;
                public int index;

                /// <summary>
                /// Every hit lands on the boss core: doubled on cannon 1 in phase 1, a quarter in
                /// phase 6, and 1.25 times otherwise. Example: a 2-damage hit in phase 3 takes 2.5
                /// HP.
                /// </summary>
                public void Damaged(float dmg)
                {
                    if (Owner.Phase == 1 && index == 1)
                        Owner.E.HP -= dmg * 2;
                    else if (Owner.Phase == 6)
                        Owner.E.HP -= dmg / 4;
                    else
                        Owner.E.HP -= dmg * (5 / 4f);
                    // The core's HP is kept between 0 and 9.
                    Owner.E.HP = FP.clamp(Owner.E.HP, 0, 9);
                }

                /// <summary>
                /// Keeps the hand on its orbit around the boss (cannon 0 is parked above the camera
                /// while hidelefthand is 1 and glides back while it is 2), turns it toward
                /// handangle while aiming, and pins its bullet to it.
                /// </summary>
                public void PreUpdate(Entity __E)
                {
                    // The orbit point is the boss centre plus handradius along cangle (plus 180
                    // for cannon 0), plus a 4-pixel circle driven by Scene.t. The 90 * offset term
                    // keeps the two hands' circles 180 degrees out of phase.
                    if (index == 0 && Owner.hidelefthand != 0)
                    {
                        if (Owner.hidelefthand == 1 && Owner.cam != null)
                            foe.Position = new Vector2(Owner.cam.x + 64, Owner.cam.y - foe.height);
                        // From the parked spot, the hand closes 10 % of the remaining distance to
                        // its orbit point each frame.
                        if (Owner.hidelefthand == 2)
                            foe.Position = FP.lerp(foe.Position, Owner.E.Center + FP.Direction(cangle + (offset == -1 ? 180 : 0), Owner.handradius) + FP.Direction(Scene.t + 90 * offset, 4), 0.1f);
                    }
                    else
                        foe.Position = Owner.E.Center + FP.Direction(cangle + (offset == -1 ? 180 : 0), Owner.handradius) + FP.Direction(Scene.t + 90 * offset, 4);
                    if (foe.INDEX.X == 1)
                        cangle = FP.LerpAngle(cangle, Owner.handangle, 0.1f);
                    // The hit box turns with the hand, a quarter turn off cangle.
                    mask.angle = cangle + 90;
                    if (foe.INDEX.Z == 0)
                        _shotcharge = FP.approach(_shotcharge, 0, World.Elapsed);
                    else
                        convert(ref _shotcharge, chargemax);
                    // For both hands, the firing angle is the reverse of the angle at which the
                    // hand sits from the boss centre.
                    foe.INDEX.Y = cangle + (offset == 1 ? 180 : 0);
                    if (Owner.bullets != null && Owner.bullets[index] != null)
                    {
                        var b = Owner.bullets[index];
                        b.x = foe.cX;
                        b.y = foe.cY;
                        // Aimed shots (index -2) keep the angle taken when they were fired; other
                        // bullets turn with the hand.
                        if (b.index != -2)
                            b.angle = foe.INDEX.Y;
                    }
                    // Uses foe.visible from the previous frame, because visibility is taken from
                    // the boss only on the next line.
                    foe.IGNOREBULLETS = index == 0 && Owner.hidelefthand == 1 || !foe.visible;
                    foe.visible = Owner.E.visible;
                }

                public void Render(SpriteBatch T)
                {
                    // Both hands share one body image, so its shader, position and angle are set
                    // again before each draw.
                    Owner.body.shader = foe.shader;
                    Owner.body.x = foe.cX;
                    Owner.body.y = foe.cY;
                    // Converts degrees to radians and negates them.
                    Owner.body.angle = (cangle + (offset == -1 ? 180 : 0)) * (-MathHelper.Pi / 180f);
                    Owner.body.render(T);
                    // Adds an afterimage on every second tick of Scene.t while the game is not
                    // paused.
                    if (!Scene.PAUSE && Scene.t % 2 == 0)
                        Scene.BackAfterimages.Add(Owner.body, 0.05f, true);
                    Owner.eye.x = foe.x;
                    Owner.eye.y = foe.y;
                    Owner.eye.render(T);
                    var ap = FP.anchorTo(Owner.p.Center, foe.Center, 6);
                    Owner.iris.x = ap.X;
                    Owner.iris.y = ap.Y;
                    Owner.iris.render(T);
                    Scene.ShotWarn(foe.Center, _shotcharge, 1.5f, T);
                    Owner.chargecircle.visible = false;
                }
            }

            /// <summary>
            /// One queued action code. flags keeps the whole code for the modifier bits.
            /// </summary>
            internal sealed class PatternScope
            {
                public Boss Owner;
                public int flags;
                public int basetimer;

                // The intro hold (phase 0) ends with the boss warning, and the frame after it
                // starts phase 1, so phase 0's list is not refilled.
                public void PauseEnd()
                {
                    AddWarn(Owner.se);
                }

                public void PauseFollowUp()
                {
                    Owner.Phase = 1;
                }

                // Opening of phase 2: cannon 0, parked above the screen through phase 1, glides
                // back to its orbit while the warning plays, and orbits normally afterwards.
                public void WideStart()
                {
                    Owner.hidelefthand = 2;
                    AddWarn(Owner.se);
                    Owner.E.IGNOREBULLETS = true;
                }

                public void WideEnd()
                {
                    Owner.hidelefthand = 0;
                }
            }

            internal sealed class PauseScope
            {
                public PatternScope Pattern;
                public Boss Owner;
                public float starty, startx;

                // The hold keeps the boss where phase 0 put it (below the camera) until the rise.
                public void Start()
                {
                    Owner.bt = 0;
                    startx = Owner.desiredX;
                    starty = Owner.desiredY;
                }
            }

            /// <summary>
            /// Moves the boss: bits 12288 give the held bob 32 up (4096) or down, otherwise it
            /// travels to a third of the screen picked by 128/256/512 and 16/32/64, or lines up
            /// with the player (1024, 2048). Bit 268435456 is the slow, snapping variant.
            /// </summary>
            internal sealed class TopLeftPattern
            {
                public PatternScope Pattern;
                public Boss Owner;
                public float starty, endy, startx, endx;

                public void HeldStart()
                {
                    Owner.bt = 0;
                    starty = Owner.desiredY;
                    // Bit 4096 bobs 32 up, otherwise 32 down. HeldStep clamps the end to a third
                    // of the screen height in either direction.
                    endy = hasflag(Pattern.flags, 4096) ? starty - 32 : starty + 32;
                }

                public void HeldStep()
                {
                    Owner.desiredY = FP.lerp(starty, FP.clamp(endy, -(Game1.HEIGHT / 3), Game1.HEIGHT / 3), Owner.bt);
                    // bt climbs at 2 per second, or 1 with bit 268435456, in step with the 30- or
                    // 60-frame events that Populate creates.
                    Owner.bt += World.Elapsed * (hasflag(Pattern.flags, 268435456) ? 1 : 2);
                }

                public void Start()
                {
                    int flags = Pattern.flags;
                    Owner.bt = 0;
                    startx = Owner.desiredX;
                    starty = Owner.desiredY;
                    float xx = Game1.WIDTH / 3;
                    float yy = Game1.HEIGHT / 3;
                    // Example: bit 128 gives endx = -WIDTH/3 and bit 64 gives endy = +HEIGHT/3, a
                    // move toward the lower left of the screen. An axis with none of its bits
                    // keeps its old offset. Only x is clamped to the third.
                    endx = hasflag(flags, 1024) ? Owner.p.x - Owner.cam.x - xx - Owner.E.levelWidth :
                           (flags & 128) != 0 ? -1f * xx :
                           (flags & 512) != 0 ? 1f * xx :
                           (flags & 256) != 0 ? 0 :
                           Owner.desiredX;
                    endy = hasflag(flags, 2048) ? Owner.p.y - Owner.cam.y - yy - Owner.E.levelHeight / 2 :
                           (flags & 16) != 0 ? -1f * yy :
                           (flags & 64) != 0 ? 1f * yy :
                           (flags & 32) != 0 ? 0 :
                           Owner.desiredY;
                    endx = FP.clamp(endx, -xx, xx);
                    // "other" stops MyPreUpdateScript's own float and the jumpdelay count until
                    // End sets "moving" again.
                    Owner.state = "other";
                }

                public void Step()
                {
                    Boss o = Owner;
                    // The same float as in MyPreUpdateScript with a fixed sway of 5 and 3.
                    // backInOut overshoots a little past both ends of the move.
                    o.E.x = FP.lerp(o.E.x, -o.E.levelWidth / 2 + o.cam.x + Game1.WIDTH / 2 + o.desiredX + (float)Math.Cos(Scene.t * 0.01) * 5, 0.2f);
                    o.E.y = FP.lerp(o.E.y, -o.E.levelHeight / 2 + o.cam.y + Game1.HEIGHT / 2 + o.desiredY + (float)Math.Sin(Scene.t * 0.01) * 3, 0.2f);
                    o.desiredX = FP.lerp(startx, endx, Easing.backInOut(o.bt));
                    o.desiredY = FP.lerp(starty, endy, Easing.backInOut(o.bt));
                    o.bt += World.Elapsed * (hasflag(Pattern.flags, 268435456) ? 1 : 2);
                }

                public void End()
                {
                    Boss o = Owner;
                    // In the snapping variant, the target is taken at once and four smoke bursts
                    // are scheduled.
                    if (hasflag(Pattern.flags, 268435456))
                    {
                        o.desiredX = endx;
                        o.desiredY = endy;
                        o.E.x = FP.lerp(o.E.x, -o.E.levelWidth / 2 + o.cam.x + Game1.WIDTH / 2 + o.desiredX + (float)Math.Cos(Scene.t * 0.01) * 5, 1f);
                        o.E.y = FP.lerp(o.E.y, -o.E.levelHeight / 2 + o.cam.y + Game1.HEIGHT / 2 + o.desiredY + (float)Math.Sin(Scene.t * 0.01) * 3, 1f);
                        var m = o.E;
                        int n = 4;
                        while (n-- > 0)
                        {
                            // Inside the loop n is 3, 2, 1, 0, so the bursts get delays of 0.06,
                            // 0.04, 0.02 and 0. Each burst is five particles 72 degrees apart
                            // starting at 90, with the two smoke animations alternating, at a
                            // random spot near the boss centre.
                            Alarm.add(() =>
                            {
                                float rx = FP.randrange(32, false);
                                float ry = FP.randrange(16, false);
                                int k = 5;
                                while (k-- > 0)
                                    Scene.Emit.play(FX.Angular, FP.array(m.x + m.levelWidth / 2 + rx, m.y + m.levelHeight / 2 + ry, 1.5f, 90 + 72f * k, 45f),
                                        k % 2 == 0 ? FX.SmokeSlowAnim : FX.SmokeAnim, true);
                            }, n * 0.02f);
                        }
                    }
                    o.state = "moving";
                }
            }

            /// <summary>
            /// The cannons picked by bits 2 and 4 charge and then fire the kind named by the flags;
            /// with none picked the boss charges and fires from ShotPoint.
            /// </summary>
            internal sealed class FirstShotPattern
            {
                public PatternScope Pattern;
                public Boss Owner;
                public int[] prequeue;
                public bool cannonfire;

                public void Start()
                {
                    for (int n = 0; n < 2; n++)
                    {
                        // Marks each picked cannon as charging; cannonfire records whether any
                        // cannon was picked.
                        if (prequeue[n] == -1 || Owner.cannons[n] == null) continue;
                        cannonfire = true;
                        Owner.cannons[n].INDEX.Z = 1;
                    }
                    if (!cannonfire)
                        Owner.charge = 10;
                }

                public void End()
                {
                    int flags = Pattern.flags;
                    // The first matching bit in this order wins. With none of them, the shot falls
                    // back to "testbullet".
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
                        for (int n = 0; n < 2; n++)
                        {
                            if (prequeue[n] == -1 || Owner.cannons[n] == null) continue;
                            var c = Owner.cannons[n];
                            // Each firing cannon gets a new bullet in its bullets slot, replacing
                            // any earlier one, and the cannon then keeps it pinned to its centre.
                            var b = Owner.bullets[n] = new Bullet(c.x, c.y, null, kind ?? "testbullet");
                            b.parent = c;
                            b.angle = hasflag(flags, 4096) ? FP.angle(c.Center, Owner.p.Center) : c.INDEX.Y;
                            // Bullet index is 45 with bit 16, 90 with bit 32, -2 for aimed shots,
                            // and otherwise the boss's dir.
                            b.index = hasflag(flags, 16) ? 45 : hasflag(flags, 32) ? 90 : hasflag(flags, 4096) ? -2 : (int)Owner.dir;
                            c.INDEX.Z = 0;
                            FP.world.add(b);
                        }
                    }
                    else
                    {
                        // The core shot spawns at ShotPoint. It is "tower_rayarts" when bit 8192
                        // is set and no kind bit matched.
                        FP.world.add(Owner.bu = new Bullet(Owner.ShotPoint.X, Owner.ShotPoint.Y, null, kind ?? (hasflag(flags, 8192) ? "tower_rayarts" : "testbullet")));
                        Owner.bu.PARENT = Owner.E;
                        Owner.bu.index = hasflag(flags, 64) ? 1 : hasflag(flags, 16) ? -1 : (int)Owner.dir;
                        // laserindex keeps counting and % wraps the pick, so the 14th core laser
                        // reuses the first of the 13 entries.
                        if (hasflag(flags, 8192))
                            Owner.bu.n = Owner.lasernums[Owner.laserindex++ % Owner.lasernums.Length];
                        Owner.charge = 0;
                    }
                }
            }

            /// <summary>Raises the charge of the picked cannons, or of the boss when none is picked.</summary>
            internal sealed class BeamPattern
            {
                public PatternScope Pattern;
                public Boss Owner;
                public int[] prequeue;

                public void Start()
                {
                    bool cannonfire = false;
                    for (int n = 0; n < 2; n++)
                    {
                        if (prequeue[n] == -1 || Owner.cannons[n] == null) continue;
                        cannonfire = true;
                        Owner.cannons[n].INDEX.Z = 1;
                    }
                    if (!cannonfire)
                        Owner.charge = 10;
                }
            }

            /// <summary>Hand orbit radius: 90 with bit 32, 64 with bit 16, otherwise 32.</summary>
            internal sealed class FromSidesPattern
            {
                public PatternScope Pattern;
                public Boss Owner;
                public float current, next;

                public void Start()
                {
                    Owner.bt = 0;
                    current = Owner.handradius;
                    next = hasflag(Pattern.flags, 32) ? 90 : hasflag(Pattern.flags, 16) ? 64 : 32;
                }

                public void Step()
                {
                    Owner.handradius = FP.lerp(current, next, Easing.backInOut(Owner.bt));
                    // The rate goes through c() with 45 by default or 180 with bit 268435456,
                    // while the event itself lasts 45 frames or 1 frame.
                    Owner.bt += World.Elapsed * (hasflag(Pattern.flags, 268435456) ? c(180f) : c(Pattern.basetimer));
                }

                public void End()
                {
                    // End writes the exact target whatever value bt reached.
                    Owner.handradius = next;
                }
            }

            /// <summary>Spin direction of the hands: 1 with bit 8, -1 with bit 16, otherwise 0.</summary>
            internal sealed class RadialPattern
            {
                public PatternScope Pattern;
                public Boss Owner;
                public float current, next;

                public void Start()
                {
                    Owner.bt = 0;
                    current = Owner.angdir;
                    // Example: bit 16 eases angdir from 1 to -1, so handangle then falls by
                    // angspeed each frame.
                    next = hasflag(Pattern.flags, 8) ? 1 : hasflag(Pattern.flags, 16) ? -1 : 0;
                }

                public void Step()
                {
                    Owner.angdir = FP.lerp(current, next, Easing.backInOut(Owner.bt));
                    Owner.bt += World.Elapsed * (hasflag(Pattern.flags, 268435456) ? c(180f) : c(Pattern.basetimer));
                }

                public void End()
                {
                    Owner.angdir = next;
                }
            }

            /// <summary>Hand angle: 90 with bit 16, 270 with 64, 180 with 128, otherwise 0.</summary>
            internal sealed class ScatterPattern
            {
                public PatternScope Pattern;
                public Boss Owner;
                public float current, next;

                public void Start()
                {
                    Owner.bt = 0;
                    current = Owner.handangle;
                    // Example: 33554496 carries bit 64, so the hands turn to 270. 33554944 carries
                    // none of 16, 64 or 128, so they turn to 0.
                    next = hasflag(Pattern.flags, 16) ? 90 : hasflag(Pattern.flags, 64) ? 270 : hasflag(Pattern.flags, 128) ? 180 : 0;
                }

                public void Step()
                {
                    // Each step restarts from the angle saved at Start, so other changes to
                    // handangle during the event are overwritten.
                    Owner.handangle = FP.LerpAngle(current, next, Easing.backInOut(Owner.bt));
                    Owner.bt += World.Elapsed * (hasflag(Pattern.flags, 268435456) ? c(180f) : c(Pattern.basetimer));
                }

                public void End()
                {
                    Owner.handangle = next;
                }
            }

            /// <summary>Hand spin speed over one second: 0.5 with bit 268435456, 2 with 134217728, otherwise 1.</summary>
            internal sealed class SpigotPattern
            {
                public PatternScope Pattern;
                public Boss Owner;
                public float current, next;

                public void Start()
                {
                    Owner.bt = 0;
                    current = Owner.angspeed;
                    // Example: 201326592 carries bit 134217728 only, so the spin speeds up to 2
                    // degrees of handangle per frame.
                    next = hasflag(Pattern.flags, 268435456) ? 0.5f : hasflag(Pattern.flags, 134217728) ? 2 : 1;
                }

                public void Step()
                {
                    Owner.angspeed = FP.lerp(current, next, Easing.backInOut(Owner.bt));
                    Owner.bt += World.Elapsed;
                }

                public void End()
                {
                    Owner.angspeed = next;
                }
            }

            /// <summary>End of the bonus round: the boss comes back and the action queue restarts.</summary>
            internal sealed class BonusScope
            {
                public Boss Owner;
                public float old;

                public void Resume()
                {
                    Owner.E.visible = true;
                    Owner.updatehp = true;
                    // Restores the ambient speed that DieScript saved and zeroed. QueuedState 0
                    // lets the queue take its next action.
                    Owner.p.ambientspeed = old;
                    Owner.QueuedState = 0;
                }
            }
        }
    }
}
