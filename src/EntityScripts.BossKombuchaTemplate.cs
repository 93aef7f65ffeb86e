/*
 * StartBossKombucha builds a boss Script out of closures that all share the locals declared at its
 * top, such as state, Phase, bt, QueuedState, shotcharge, layer and the actions list. populate
 * turns an integer action code into SceneEvent arrays. NextPhase refills actions with such codes
 * for each new phase. Death and FrontFlame configure part entities whose damage is passed on to
 * E.HP. Only the final lambda is returned: run with E_ and scr, it binds E, resets the shared
 * state, finds the camera, sets HP from the script value and attaches the shared charge circle
 * graphic.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Entities;
using Microsoft.Xna.Framework.Graphics;
namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        public static Script StartBossKombucha(float startx, float starty, Converge converge)
        {
            string index = "ERR";
            ScriptFoe E = null;
            int Phase = 0; float dir = 0, jump = 0, jumpdelay = 0, amnt = 0, movespeed = 0; Player p = Player.instance;
            string state = "moving";
            bool activated = false,
            started = false;
            Bullet a = null;
            List<int> actions = new List<int>();
            Vector2 ShotPoint = Vector2.Zero;
            Image chargecircle = Scene.ResourceReinterpret<Image>("circle_charge", 2);
            float bt = 0; Vector2 campos = Vector2.Zero; int charge = 0; int layer = 0; float shotcharge = 0;
            float percent = 0, inversepercent = 0, desiredX = 0, desiredY = 0;
            float xdif = 0, ydif = 0, prevx = 0, prevy = 0, xt = 0, yt = 0;
            int QueuedState = 0;
            SceneEventHandler se = new SceneEventHandler();
            // Maps an action code to events, and codes with no matching case return null. Bit
            // 0x40000000 takes priority over 0x20000000, so a code carrying both is handled by the
            // 0x40000000 case. The small codes 1 to 5 fall through unchanged.
            Func<int, SceneEvent[]> populate = (toreturn) =>
            {
                // The full code is kept in flags so the speed bits and the position bits are still
                // available after toreturn is collapsed to a single case value.
                int flags = toreturn;
                if (hasflag(toreturn, 0x40000000))
                    toreturn = 0x40000000;
                else toreturn = hasflag(toreturn, 0x20000000) ? 0x20000000 : toreturn;
                switch (toreturn)
                {
                    case 5:
                        {
                            // Code 5 uses a duration of 1, and its last delegate calls DieFunc on
                            // E with the level width and height.
                            return FP.array(Events.EasyEvent(1, () =>
                            {
                                PhaseChange(true);
                            }, null, () =>
                            {
                                DieFunc(E, E.levelWidth, E.levelHeight, 1.5f);
                            }));
                        }
                    case 0x20000000:
                        {
                            // The duration is chosen from speed bits: 0x4000000 gives 1, 0x2000000
                            // gives 120, and otherwise it is 45. The codes NextPhase queues,
                            // 0x20010000 and 0x20004000, set neither bit, so they last 45.
                            return FP.array(Events.EasyEvent((hasflag(flags, 0x4000000)) ? 1 : hasflag(flags, 0x2000000) ? 120 : 45, () =>
                            {
                                PhaseChange(true);
                            }, null, () =>
                            {
                                // EndLevel is delayed by DieFunc's return value divided by 60, so
                                // the end of the level waits on the value DieFunc returns.
                                Alarm.add(() => EndLevel(), DieFunc(E, E.levelWidth, E.levelHeight, 1.5f) / 60);
                            }));
                        }
                    case 0x40000000:
                        {
                            // These locals are created on each call to populate and captured by
                            // the delegates below, so every event built here keeps its own start
                            // and end positions.
                            float starty = 0;
                            float endy = 0;
                            float startx = 0;
                            float endx = 0;
                            // Uses the same speed-bit scheme with shorter defaults: 1, 60 or 30.
                            return FP.array(Events.EasyEvent((hasflag(flags, 0x4000000)) ? 1 : hasflag(flags, 0x2000000) ? 60 : 30, () =>
                            {
                                PhaseChange(true);
                                bt = 0;
                                state = "lookattarget";
                                // The positions of E and p are recorded when the first delegate
                                // runs. The whole code, position bits included, is then stored in
                                // the shared QueuedState.
                                starty = E.y;
                                endy = p.y;
                                startx = E.x;
                                endx = p.x;
                                QueuedState = flags;
                            }, () =>
                            { }, () =>
                            {
                                Console.WriteLine("extra");
                                state = "bottomslash";
                            }));
                        }
                    // Codes 1, 2, 3 and 4 are plain waits of 60, 30, 180 and 10 respectively.
                    case 1:
                        {
                            return FP.array(Events.Wait(60));
                        }
                    case 4:
                        {
                            return FP.array(Events.Wait(10));
                        }
                    case 2:
                        {
                            return FP.array(Events.Wait(30));
                        }
                    case 3:
                        {
                            return FP.array(Events.Wait(180));
                        }
                }
                return null;
            };

            float maskbreak = 0;
            // Sets up a part entity that never takes bullets itself and instead forwards its
            // damage to E.
            Action<int, int, Entity> Death = (hp, index, _W) =>
            {
                ScriptFoe W = _W as ScriptFoe;
                W.HP = W.MAXHP = hp;
                W.type = CollideType.hazard;
                W.damagedscript = (dmg) =>
                {
                    // Forwarded damage is capped at the part's HP: with W.HP at 3 and a hit of 5,
                    // E.HP drops by 3. W.HP is not changed by this lambda.
                    E.HP -= (W.HP - dmg >= 0) ? dmg : W.HP;
                };
                W.INDEX.Y = 1;
                // These settings are reapplied on every update, so the part keeps ignoring
                // bullets, stays a non-hazard and follows the shared layer value even if something
                // else changes them.
                W.UpdateScript = (_w) =>
                {
                    W.IGNOREBULLETS = true;
                    W.ishazard = false;
                    W.INDEX.W = layer;
                    W.stepmask = CollideType.none;
                };
                W.RenderScript = (T) =>
                {
                    (W.mask as NowherePatrol.Engine.masks.Circle).render(T);
                    if (W.INDEX.Z > 0)
                    {
                        chargecircle.x = W.x;
                        chargecircle.y = W.y;
                        chargecircle.scale = .75f + FP.choose(.25f, .2f, .15f);
                        // The circle is drawn only on frames where Scene.t + 1 is a multiple of 4
                        // (t = 3, 7, 11 and so on), which makes it flicker. Its scale is picked
                        // each draw from 1.0, 0.95 or 0.9.
                        chargecircle.visible = ((Scene.t + 1) % 4 == 0);
                        chargecircle.render(T);
                    }
                    // chargecircle is one graphic shared by all parts and also added to E, so it
                    // is hidden after each use. The next part that draws it sets its position and
                    // visibility again.
                    chargecircle.visible = false;
                };
            };
            float t = 0;
            ModelGraphic bodymodel = null;
            Image body = null; Spritemap mask = null; Image wing = null; Image mouth = null;
            // Sets up a flame part that forwards 60% of its damage to E and draws a shot warning
            // driven by the shared shotcharge.
            Action<int, int, Entity> FrontFlame = (hp, index, _W) =>
            {

                ScriptFoe W = _W as ScriptFoe;
                W.HP = W.MAXHP = hp;
                W.type = CollideType.hazard;
                W.damagedscript = (dmg) =>
                {
                    if (E.HP > 0)
                    {
                        // E.HP is reduced by 60% of the hit and then clamped to 0..10. For
                        // example, E.HP 8 with dmg 5 gives 5, and any result below 0 becomes 0.
                        E.HP -= dmg * .6f;
                        E.HP = FP.clamp(E.HP, 0, 10);
                    }
                    if (W.HP - dmg <= 0)
                    {
                    }
                };
                W.UpdateScript = (_w) =>
                {
                    // The part only counts as a hazard while INDEX.Z equals 1.
                    W.ishazard = W.INDEX.Z == 1;
                    W.INDEX.W = layer;
                    W.DMG = .3f;
                    W.stepmask = CollideType.none;
                    // While INDEX.Y is 0, shotcharge moves toward 0 by World.Elapsed each update;
                    // otherwise it is passed by reference to convert with chargemax. Because
                    // shotcharge is a shared local, every flame part built here drives and draws
                    // the same value.
                    if (W.INDEX.Y == 0)
                        shotcharge = FP.approach(shotcharge, 0, World.Elapsed);
                    else
                    {
                        convert(ref shotcharge, chargemax);
                    }
                };
                W.RenderScript = (T) =>
                {
                    Scene.ShotWarn(W.Position, shotcharge, 1.5f, T);
                    chargecircle.visible = false;
                };
            };
            // Calls PhaseChange(true) and schedules EndLevel(1f) after DieFunc's return value
            // divided by 60f, which is float division.
            Action EndFight = () =>
            {
                PhaseChange(true);
                Alarm.add(() => EndLevel(1f), DieFunc(E, E.levelWidth, E.levelHeight, 1.5f) / 60f);
            };
            // Advances only while E.HP is above 0. HP is reset to MAXHP minus the old Phase before
            // Phase is incremented: with MAXHP 10 and Phase 1, HP becomes 9 and the phase 2 list
            // is queued.
            Action NextPhase = () =>
            {
                if (E.HP > 0)
                {
                    E.HP = E.MAXHP - Phase;
                    int next = Phase = Phase + 1;
                    PhaseChange(true);
                    // The action list and the scene event handler are emptied and state and
                    // QueuedState are reset, so nothing from the previous phase carries over.
                    actions.Clear();
                    se.Clear();
                    state = "moving";
                    QueuedState = 0;
                    // Phases 1 and 6, and any phase above 9, add no actions. Each 0x40000000 code
                    // ORs a column bit (128, 512 or 256) with a row bit (16, 32 or 64), and
                    // populate preserves these bits in QueuedState.
                    switch (next)
                    {
                        case 2:
                            // The three column picks are made independently, so repeated moves can
                            // land on the same column.
                            actions.AddRange(FP.array(
                                0x40000000 | FP.choose(128, 512, 256) | 32, 0x20010000,
                                0x40000000 | FP.choose(128, 512, 256) | 32, 0x20010000,
                                0x40000000 | FP.choose(128, 512, 256) | 32, 0x20010000,
                                1));
                            break;
                        case 3:
                            actions.AddRange(FP.array(
                                0x40000000 | FP.choose(128, 512, 256) | 32, 0x20004000,
                                1, 1));
                            break;
                        case 4:
                            actions.AddRange(FP.array(
                                0x40000000 | FP.choose(128, 512, 256) | 32, 0x20010000,
                                0x40000000 | FP.choose(128, 512, 256) | 32, 0x20010000,
                                0x40000000 | FP.choose(128, 512, 256) | 32, 0x20010000));
                            break;
                        case 5:
                            // Phase 5 uses a fixed pattern instead of random picks: columns 128
                            // and 512 with row 16, then the same columns with row 64. Each move is
                            // followed by a 45-long 0x20004000 event and a 60 wait.
                            actions.AddRange(FP.array(
                                0x40000000 | 128 | 16, 0x20004000, 1,
                                0x40000000 | 512 | 16, 0x20004000, 1,
                                0x40000000 | 128 | 64, 0x20004000, 1,
                                0x40000000 | 512 | 64, 0x20004000, 1,
                                1));
                            break;
                        case 7:
                        case 8:
                        case 9:
                            actions.AddRange(FP.array(0x40000000 | 512 | 32));
                            break;
                    }
                }
            };
            Action<Bullet> ClearQueue = (bu) =>
            {
                QueuedState = 0;
            };
            float deltat = 0;
            float bullett = 0;
            float angle = 0; float tsign = 0;
            CameraLock cam = null;
            // The returned initializer must run before any of the closures above that dereference
            // E.
            return (E_, scr) =>
            {
                E = E_;
                state = state = "beginning";
                bt = 0f;
                charge = 0; shotcharge = 0;
                cam = findcamera();
                ApplyScriptF(scr, (f) =>
                {
                    // The float given to this callback is truncated to int, so 12.7 becomes 12,
                    // and that value sets both MAXHP and HP.
                    E.MAXHP = E.HP = (int)f;
                });
                E.AddGraphic(chargecircle);
            };
        }
    }
}
