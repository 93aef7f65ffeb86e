/*
 * Holds the state and step callbacks for two boss fights, a shielded rook and a pawn. ShieldedRook
 * keeps shared mutable fields: the timer bt, facing dir, the state string, charge, warnpos and the
 * shield entity. Its nested helpers ChargeSmoke, AttackScope, ShieldRecoil, StepMove, SlideMove
 * and RushMove read and write those fields through their owner reference. Movement helpers reset
 * bt in a Begin or Finish step, then advance it on each Update and lerp E.x from startX or
 * startpos toward a target; their Mark methods copy bt into newbase so the altwalkt countdown
 * restarts for each step. AttackScope's flags choose the bullet script names and whether a shot
 * leaves from the shield or from the body. PAWN creates a PawnFight, whose Init wires the foe's
 * update, render and phase-change hooks.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using graph = NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        private sealed partial class ShieldedRook
        {
            /// <summary>
            /// The foe entity whose x, startX, centre and size every helper below reads or moves.
            /// </summary>
            public ScriptFoe E;
            public Player p;
            /// <summary>
            /// Picks the starbomb pattern in SpawnStarbombs; above 1 it also makes FireShot and
            /// StepMove.Begin re-aim dir at the player.
            /// </summary>
            public int Phase;
            /// <summary>
            /// Facing as a sign value; turning multiplies it by -1, and bullets receive it cast to
            /// int as their index.
            /// </summary>
            public float dir = 1f;
            /// <summary>
            /// Written as "moving" or "other" by the AttackScope setters and by RushMove.Begin.
            /// </summary>
            public string state;
            /// <summary>
            /// bt is the one progress timer shared by all helpers; each of them resets it, so only
            /// one movement should drive it at a time.
            /// </summary>
            public float bt, jumpdelay, shoottimer, shotcharge, shieldangle;
            /// <summary>
            /// ResetWalk and RestoreShield put this back to -1; the step updates overwrite it with
            /// a countdown from 1.
            /// </summary>
            public float altwalkt = -1f;
            /// <summary>
            /// charge is 1 after PrepareCharge and 0 after any shot or crash; warnpos is 0, 1 or 2
            /// depending on where the shot leaves from.
            /// </summary>
            public int charge, warnpos;
            /// <summary>
            /// a keeps the last body shot and spoutbullet the last shot fired from the shield.
            /// </summary>
            public Bullet a, spoutbullet;
            /// <summary>
            /// ShotPoint is the muzzle offset from E's top-left corner; ShieldRecoil eases
            /// ShieldOffset back to zero.
            /// </summary>
            public Vector2 ShotPoint, ShieldOffset;
            public ScriptFoe shield;
            /// <summary>
            /// Together with flag 32768, these two decide in FireShot whether the shot comes from
            /// the shield or from the body.
            /// </summary>
            public bool shielddead, shieldflicker;

            internal sealed partial class ChargeSmoke
            {
                public ShieldedRook owner;
                /// <summary>
                /// Call counter; it sets both how often smoke is emitted and the fourth value
                /// passed with each puff.
                /// </summary>
                public float et;

                public void EmitChargeFast()
                {
                    // Counting before the test means the first emission happens on the third call
                    // (et 3, then 6, 9, ...).
                    et++;
                    Vector2 pos = owner.shield.Position;
                    if (et % 3f == 0f)
                    {
                        // The three puffs differ only by 120 in et before the ×5 scaling: et 3
                        // gives 15, 615 and 1215.
                        Scene.Emit.play(FX.Shrink, FP.array<float>(new float[] { pos.X, pos.Y, 5f, et * 5f, chargemax }), FX.SmokeMediumAnim);
                        Scene.Emit.play(FX.Shrink, FP.array<float>(new float[] { pos.X, pos.Y, 5f, (et + 120f) * 5f, chargemax }), FX.SmokeMediumAnim);
                        Scene.Emit.play(FX.Shrink, FP.array<float>(new float[] { pos.X, pos.Y, 5f, (et + 240f) * 5f, chargemax }), FX.SmokeMediumAnim);
                    }
                    // Holding both timers at zero on every call keeps them from counting while the
                    // charge lasts, so they start over from zero once it ends.
                    owner.jumpdelay = 0f;
                    owner.shoottimer = 0f;
                }

                /// <summary>
                /// Slower version of the same three-puff pattern, emitting on every seventh call
                /// instead of every third, and zeroing the timers before counting.
                /// </summary>
                public void EmitChargeSlow()
                {
                    owner.jumpdelay = 0f;
                    owner.shoottimer = 0f;
                    et++;
                    Vector2 pos = owner.shield.Position;
                    if (et % 7f == 0f)
                    {
                        Scene.Emit.play(FX.Shrink, FP.array<float>(new float[] { pos.X, pos.Y, 5f, et * 5f, chargemax }), FX.SmokeMediumAnim);
                        Scene.Emit.play(FX.Shrink, FP.array<float>(new float[] { pos.X, pos.Y, 5f, (et + 120f) * 5f, chargemax }), FX.SmokeMediumAnim);
                        Scene.Emit.play(FX.Shrink, FP.array<float>(new float[] { pos.X, pos.Y, 5f, (et + 240f) * 5f, chargemax }), FX.SmokeMediumAnim);
                    }
                }
            }

            /// <summary>
            /// Callbacks for the steps of one rook attack; they share owner and the flags bits 512,
            /// 2048 and 32768, which are tested with hasflag.
            /// </summary>
            internal sealed class AttackScope
            {
                public ShieldedRook owner;
                public int flags;

                public void SpawnStarbombs()
                {
                    float x = owner.E.x;
                    float y = owner.E.y;
                    Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { x + FP.randrange(16u, false), y + FP.randrange(8u, false), 0.5f, FP.rand(360u), 60f }), FX.SmokeShortAnim, true);
                    // Phases 1 and 2 spawn one magnet, phase 3 spawns two missiles at random
                    // angles, and any other phase spawns only the smoke.
                    switch (owner.Phase)
                    {
                        case 1:
                        case 2:
                            SpawnMagnet(owner.E.cX, owner.E.cY, "starbomb");
                            break;
                        case 3:
                            SpawnMissile(owner.E.cX, owner.E.cY, FP.random * 360f, "starbomb");
                            SpawnMissile(owner.E.cX, owner.E.cY, FP.random * 360f, "starbomb");
                            break;
                    }
                }

                public void ResetTimer()
                {
                    owner.bt = 0f;
                }

                public void TurnAround()
                {
                    // Rebasing startX makes later lerps start from the current spot rather than
                    // from the old origin.
                    owner.dir *= -1f;
                    owner.bt = 0f;
                    owner.E.startX = owner.E.x;
                }

                public void AdvanceTimer()
                {
                    owner.bt += World.Elapsed;
                }

                public void SetMovingA()
                {
                    owner.state = "moving";
                }

                public void PrepareCharge()
                {
                    // Only a living shield with flag 32768 re-aims; for example, with the player
                    // to the right and the right wall 100 units away (under 160), dir flips to -1
                    // so the rook faces away from that wall.
                    if (hasflag(flags, 32768) && !owner.shielddead)
                    {
                        owner.dir = FP.sign(owner.p.cX - owner.E.cX);
                        if (owner.dir == 1f && FP.distance(owner.E.cX, FP.GetEntity("right").cX) < 160f || owner.dir == -1f && FP.distance(owner.E.cX, FP.GetEntity("left").cX) < 160f)
                            owner.dir *= -1f;
                        owner.warnpos = 1;
                    }
                    else
                    {
                        owner.warnpos = 0;
                    }
                    owner.charge = 1;
                }

                public void ConvertCharge()
                {
                    convert(ref owner.shotcharge, chargemax);
                }

                public void FireShot()
                {
                    // && binds tighter than ||, so a flickering shield fires from the shield
                    // whatever the flags say.
                    if (hasflag(flags, 32768) && !owner.shielddead || owner.shieldflicker)
                    {
                        // Flag 512 takes precedence over 2048; with neither set, the bomb ember
                        // script is used.
                        owner.spoutbullet = new Bullet(owner.shield.x, owner.shield.y, (Graphic)null, hasflag(flags, 512) ? "rook_knifering" : hasflag(flags, 2048) ? "rook_spoutpour" : "rook_bombember");
                        FP.world.add(owner.spoutbullet);
                        owner.spoutbullet.PARENT = owner.shield;
                        // The bullet receives the facing as its index, as every bullet spawned
                        // here does.
                        owner.spoutbullet.index = (int)owner.dir;
                        owner.warnpos = 1;
                        owner.charge = 0;
                        // Returning early here means shield shots get no muzzle smoke and never
                        // touch owner.a.
                        return;
                    }

                    ShotSmoke smoke = new ShotSmoke();
                    smoke.scope = this;
                    smoke.owner = owner;
                    // With the shield flag but a dead shield, the shot leaves 48 units ahead of
                    // ShotPoint and 16 below it; with dir -1 it appears 48 to the left.
                    if (hasflag(flags, 32768) && owner.shielddead)
                    {
                        if (owner.Phase > 1)
                            owner.dir = FP.sign(owner.p.cX - owner.E.cX);
                        Bullet bullet = new Bullet(owner.E.x + owner.ShotPoint.X + 48f * owner.dir, owner.E.y + owner.ShotPoint.Y + 16f, (Graphic)null, hasflag(flags, 512) ? "rook_knifering" : hasflag(flags, 2048) ? "rook_shot" : "rook_bombember");
                        FP.world.add(bullet);
                        bullet.PARENT = owner.E;
                        bullet.index = (int)owner.dir;
                        owner.warnpos = 2;
                    }
                    else
                    {
                        // Without the shield flag, the plain body shot goes straight from
                        // ShotPoint and is kept in owner.a.
                        owner.warnpos = 0;
                        owner.a = new Bullet(owner.E.x + owner.ShotPoint.X, owner.E.y + owner.ShotPoint.Y, (Graphic)null, hasflag(flags, 512) ? "rook_knifering" : hasflag(flags, 2048) ? "finale_emberring" : "rook_bombember");
                        FP.world.add(owner.a);
                        owner.a.PARENT = owner.E;
                        owner.a.index = (int)owner.dir;
                    }
                    owner.charge = 0;
                    smoke.xx = owner.E.x + owner.ShotPoint.X;
                    smoke.yy = owner.E.y + owner.ShotPoint.Y;
                    // One smoke object is scheduled several times, so every puff uses the xx and
                    // yy fixed just above.
                    Action puff = smoke.Emit;
                    // The count is decremented before each use, so 3 puffs get delays of 0.3, 0.2
                    // and 0.1.
                    int puffs = 2 + FP.rand(3u);
                    while (puffs-- > 0)
                    {
                        Alarm.add(puff, 0.1f + puffs * 0.1f);
                    }
                }

                public void ClearTimer()
                {
                    owner.bt = 0f;
                }

                public void SetMovingB()
                {
                    owner.state = "moving";
                }

                /// <summary>
                /// Re-adds the shield entity to the world and turns the walk countdown off.
                /// </summary>
                public void RestoreShield()
                {
                    owner.altwalkt = -1f;
                    owner.state = "moving";
                    FP.world.add(owner.shield);
                }

                public void ResetTimerAtPosition()
                {
                    owner.bt = 0f;
                    owner.E.startX = owner.E.x;
                }

                public void ResetWalk()
                {
                    owner.altwalkt = -1f;
                }

                public void Crash()
                {
                    CrashSmoke smoke = new CrashSmoke();
                    smoke.scope = this;
                    smoke.owner = owner;
                    Sound.impactheavy.Play();
                    Scene.DoShake = new Vector3(5f, 3f, 45f);
                    // Facing left, the crash lands at E.x; facing right, it lands at E.x plus
                    // twice ShotPoint.X. For example, ShotPoint.X 24 puts it 48 ahead.
                    smoke.xx = owner.E.x + owner.ShotPoint.X * 2f * (owner.dir == 1f ? 1 : 0);
                    smoke.yy = owner.E.y;
                    Bullet bullet = new Bullet(smoke.xx, owner.E.y + owner.ShotPoint.Y, (Graphic)null, "rook_crash");
                    FP.world.add(bullet);
                    bullet.PARENT = owner.E;
                    bullet.index = (int)owner.dir;
                    owner.charge = 0;
                    Action puff = smoke.Emit;
                    // Crashes schedule one more puff than shots do, timed with the same descending
                    // 0.1 steps.
                    int puffs = 3 + FP.rand(3u);
                    while (puffs-- > 0)
                    {
                        Alarm.add(puff, 0.1f + puffs * 0.1f);
                    }
                }

                public void SetMovingC()
                {
                    owner.state = "moving";
                }

                /// <summary>
                /// The SetOther methods write "other", the same value RushMove.Begin sets; the
                /// SetMoving methods write "moving".
                /// </summary>
                public void SetOtherA()
                {
                    owner.state = "other";
                }

                public void SetMovingD()
                {
                    owner.state = "moving";
                }

                public void SetOtherB()
                {
                    owner.state = "other";
                }

                public void SetMovingE()
                {
                    owner.state = "moving";
                }

                public void SetOtherC()
                {
                    owner.state = "other";
                }

                public void SetMovingF()
                {
                    owner.state = "moving";
                }

                /// <summary>
                /// Muzzle smoke; FireShot builds one instance per shot and schedules it several
                /// times.
                /// </summary>
                internal sealed class ShotSmoke
                {
                    public AttackScope scope;
                    public ShieldedRook owner;
                    public float xx;
                    public float yy;

                    public void Emit()
                    {
                        // Each call emits one smoke and one flash per pass, 1 plus FP.rand(2u)
                        // times.
                        int count = 1 + FP.rand(2u);
                        while (count-- > 0)
                        {
                            // Smoke spreads up to 16 by 8 around the point, while the flash below
                            // stays within 4 by 4.
                            Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { xx + FP.randrange(16u, false), yy + FP.randrange(8u, false), 0.5f, FP.rand(360u), 60f }), FX.SmokeShortAnim, true);
                            Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { xx + FP.randrange(4u, false), yy + FP.randrange(4u, false), 0f, 0f, 15f }), FX.FlashAnim, true);
                        }
                    }
                }

                internal sealed class CrashSmoke
                {
                    public AttackScope scope;
                    public ShieldedRook owner;
                    public float xx;
                    public float yy;

                    public void Emit()
                    {
                        int count = 1 + FP.rand(2u);
                        while (count-- > 0)
                        {
                            // The vertical spread covers the foe's full levelHeight from E.y, so
                            // crash smoke rises along the rook's whole height.
                            Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { xx + FP.randrange(3u, false), yy + FP.rand((uint)owner.E.levelHeight), 0.5f, FP.rand(360u), 60f }), FX.SmokeShortAnim, true);
                            Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { xx + FP.randrange(3u, false), yy + FP.rand((uint)owner.E.levelHeight), 0f, 0f, 15f }), FX.FlashAnim, true);
                        }
                    }
                }
            }

            internal sealed class ShieldRecoil
            {
                public AttackScope scope;
                public ShieldedRook owner;
                public float angle;
                public float ox;
                public float oy;

                public void Update()
                {
                    // Doubling the step makes bt reach 1 in half the Elapsed total that
                    // AdvanceTimer would need.
                    owner.bt += World.Elapsed * 2f;
                    // Offset and angle ease from their starting values ox, oy and angle to zero
                    // along bounceOut, reaching zero when bt reaches 1.
                    owner.ShieldOffset.X = FP.lerp(ox, 0f, Easing.bounceOut(owner.bt));
                    owner.ShieldOffset.Y = FP.lerp(oy, 0f, Easing.bounceOut(owner.bt));
                    owner.shieldangle = FP.lerp(angle, 0f, Easing.bounceOut(owner.bt));
                }
            }

            internal sealed class StepMove
            {
                public AttackScope scope;
                public ShieldedRook owner;
                public float startpos;
                public float steps;
                public float secs;
                public float newbase;

                /// <summary>
                /// Resets the timer and step base, rebases startX at the current x and, after phase
                /// 1, turns toward the player.
                /// </summary>
                public void Begin()
                {
                    owner.bt = 0f;
                    newbase = 0f;
                    AddWarn(null);
                    owner.E.startX = owner.E.x;
                    if (owner.Phase > 1)
                        owner.dir = FP.sign(owner.p.cX - owner.E.cX);
                }

                public void MarkStep()
                {
                    newbase = owner.bt;
                }

                public void Update()
                {
                    // Dividing by secs makes bt reach 1 after secs of Elapsed, and at that point x
                    // arrives at startpos.
                    owner.bt += World.Elapsed / secs;
                    owner.E.x = FP.lerp(owner.E.startX, startpos, owner.bt);
                    // The denominator equals the bt gained over 60·secs/steps updates, so altwalkt
                    // falls from 1 to 0 over that many updates after MarkStep; for example, secs 1
                    // and steps 4 gives 15 updates per step.
                    owner.altwalkt = 1f - (owner.bt - newbase) / (World.Elapsed / secs * (60f * secs / steps));
                }
            }

            internal sealed class SlideMove
            {
                public AttackScope scope;
                public ShieldedRook owner;
                public float startpos;

                public void Update()
                {
                    // Zeroing speed every update means only the lerp below moves the foe during
                    // the slide.
                    owner.E.spd = Vector2.Zero;
                    owner.bt += World.Elapsed;
                    // bt advances unscaled here and the slide follows bounceInOut from startX to
                    // startpos.
                    owner.E.x = FP.lerp(owner.E.startX, startpos, Easing.bounceInOut(owner.bt));
                    float x = owner.E.x + owner.E.levelWidth / 2;
                    float y = owner.E.y + owner.E.levelHeight;
                    // Dust rises from the bottom centre on every other scene tick.
                    if (Scene.t % 2 == 0)
                        Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { x + FP.randrange(16u, false), y + FP.randrange(2u, false), 0.25f, FP.rand(360u), 60f }), FX.SmokeAnim, true);
                }
            }

            internal sealed class RushMove
            {
                public AttackScope scope;
                public ShieldedRook owner;
                public float rushpos;
                public float startpos;
                public float steps;
                public float secs;
                public float newbase;

                public void Begin()
                {
                    owner.state = "other";
                    owner.bt = 0f;
                    newbase = 0f;
                    // If the wall ahead is closer than 64 units, the rush turns around before
                    // choosing its target.
                    if (owner.dir == 1f && FP.distance(owner.E.cX, FP.GetEntity("right").cX) < 64f || owner.dir == -1f && FP.distance(owner.E.cX, FP.GetEntity("left").cX) < 64f)
                        owner.dir *= -1f;
                    // Target: the left wall's x, or, going right, the right wall's x minus the
                    // foe's width plus 16.
                    rushpos = owner.dir == 1f ? FP.GetEntity("right").x - owner.E.levelWidth + 16f : FP.GetEntity("left").x;
                    owner.E.startX = owner.E.x;
                    startpos = owner.E.x;
                }

                public void MarkBackStep()
                {
                    newbase = owner.bt;
                }

                public void UpdateBackStep()
                {
                    owner.bt += World.Elapsed / secs;
                    // Back step of 32 units against the facing, paced like StepMove with a fixed 3
                    // steps.
                    owner.E.x = FP.lerp(startpos, startpos - 32f * owner.dir, owner.bt);
                    owner.altwalkt = 1f - (owner.bt - newbase) / (World.Elapsed / secs * (60f * secs / 3f));
                }

                /// <summary>
                /// Rebases both startX and startpos at the current x so the rush lerp starts from
                /// where the back step ended.
                /// </summary>
                public void BeginRush()
                {
                    newbase = 0f;
                    owner.E.startX = owner.E.x;
                    startpos = owner.E.x;
                    owner.bt = 0f;
                }

                public void MarkRushStep()
                {
                    newbase = owner.bt;
                }

                public void UpdateRush()
                {
                    owner.bt += World.Elapsed / secs;
                    // Lerps from startpos to the rushpos chosen in Begin, paced by secs and steps
                    // like StepMove.
                    owner.E.x = FP.lerp(startpos, rushpos, owner.bt);
                    owner.altwalkt = 1f - (owner.bt - newbase) / (World.Elapsed / secs * (60f * secs / steps));
                }

                /// <summary>
                /// Clears the timer and rebases at the final x so the next movement starts from
                /// here.
                /// </summary>
                public void Finish()
                {
                    owner.bt = 0f;
                    owner.E.startX = owner.E.x;
                    startpos = owner.E.x;
                }
            }
        }

        /// <summary>FURNACE MIMIC (boss 2): the pawn; the fight runs in PawnFight.</summary>
        public static void PAWN(Entity _E)
        {
            new PawnFight().Init((ScriptFoe)_E);
        }

        private sealed partial class PawnFight
        {
            /// <summary>
            /// Sets the pawn up on E: its bullet scripts, charge circle and event handler, and
            /// E's update (Update), render (Render) and phase hooks. Phase 2 starts at half HP (Update);
            /// the death sequence ends the level.
            /// </summary>
            public void Init(ScriptFoe e)
            {
                E = e;
                p = Scene.player;
                // Faces the player, measured from the foe's horizontal centre.
                dir = FP.sign(p.x - (E.x + E.levelWidth / 2f));
                state = "";
                activated = true;
                grv = 0.25f;
                // Update starts an action once jumpdelay has reached 30 and nothing lowers it there.
                jumpdelay = 120f;
                E.stepmask = CollideType.level | CollideType.ground;
                E.delay = -1;
                E.layer = -3;
                E.interuptable = true;
                E.ishazard = false;
                E.mask = NowherePatrol.Engine.masks.Polygon.Square(E.levelWidth, E.levelHeight, 0, 0);
                // All three HP values start at 1.
                E.OLDHP = E.MAXHP = E.HP = 1f;
                // Muzzle at the horizontal centre, a quarter of the way down the body.
                ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 4);
                // Each name is loaded from BULLETSCRIPTDIR plus the name plus ".bum".
                foreach (string s in new[] { "testbullet", "pawn_shot", "pawn_jumpshot", "pawn_jumpshotburst" })
                    Global.AddScript(s, "", BULLETSCRIPTDIR + s + ".bum", true);
                // Uses a 64 by 64 region of the fx1 texture, centred so it draws around its
                // midpoint.
                chargecircle = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
                chargecircle.centerOrigin();
                se = new SceneEventHandler();
                actions = new List<int>();
                populate = Populate;
                // Runs the fight logic first, so the boss HP bar shows the values left after this
                // frame's changes.
                E.UpdateScript = _e =>
                {
                    Update(_e);
                    SetBossHP(E.HP, Phase, E.MAXHP);
                };
                E.RenderScript = Render;
                E.PhaseChange = () =>
                {
                    // Runs only when HP is spent and the entity can be removed; it clears the
                    // scene events first.
                    if (E.HP <= 0f && E.canRemove)
                    {
                        se.Clear();
                        PhaseChange(true, null);
                        // DieFunc's return value is divided by 60 to become the Alarm delay before
                        // Proxy(1) runs.
                        Alarm.add(() => Global.TestEnt.Proxy(1), DieFunc(E, E.levelWidth, E.levelHeight, 1f, 0f, 0f, true) / 60f);
                    }
                };
            }

            public ScriptFoe E;
            public float dir;
            public float jump;
            public float jumpdelay;
            public Player p;
            public string state;
            public bool activated;
            public float bt;
            public float grv;
            /// <summary>
            /// Starts empty in Init.
            /// </summary>
            public List<int> actions;
            public int QueuedState;
            public Bullet a;
            public Vector2 ShotPoint;
            public Image chargecircle;
            public int charge;
            public int Phase;
            /// <summary>
            /// Init sets this to Populate.
            /// </summary>
            public Func<int, SceneEvent[]> populate;
            public float t;
            /// <summary>
            /// Cleared on death before the final phase change.
            /// </summary>
            public SceneEventHandler se;

            /// <summary>
            /// Reverses facing without touching any timers or positions.
            /// </summary>
            public void FlipDirection()
            {
                dir *= -1f;
            }
        }
    }
}
