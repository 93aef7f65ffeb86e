/*
 * StartNormalBoss builds a boss Script from closures that share one set of locals. bt is the
 * progress value, desiredX and desiredY form the target position MoveTo eases toward, and LeftHand
 * and RightHand are the hand parts that SlamHands and Punch move. MoveTo, SlamHands, Punch and
 * Collapse return SceneEvent arrays made with Events.EasyEvent, so attacks are chains of timed
 * events. The movement events reset bt in their first delegate and advance it in their second.
 * Death and FrontFlame configure part entities, and the returned initializer binds E, picks the
 * cameras and sets HP from the script value.
 */
using System;
using System.Linq;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
using Microsoft.Xna.Framework;
using Steamworks;
using Microsoft.Xna.Framework.Graphics;
using NCalc;
using NowherePatrol.Engine.masks;
namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        public static Script StartNormalBoss(float startx, float starty, Converge converge)
        {
            string index = "0";
            ScriptFoe E = null;
            string state = null;
            float bt = 0f; int charge = 0; float shotcharge = 0;
            float desiredX = 0, desiredY = 0;
            int layer = 0;
            // Both hands start out null and are dereferenced by SlamHands and Punch, so they must
            // be assigned before those events run.
            ScriptFoe LeftHand = null, RightHand = null;
            Image chargecircle = Scene.ResourceReinterpret<Image>("circle_charge", 2);
            Player p = Player.instance;
            CameraLock cam = null;
            CameraLock loopcam = null;
            Vector2 campos = Vector2.Zero;
            // Flag bits choose the target. Bit 1024 aims 64 to the right of the player in
            // camera-relative x. Otherwise 128, 512 or 256, checked in that order, take the x of
            // FP.GetEntity("-1"), ("1") or ("0"). Bits 16, 64 and 32 pick the row.
            Func<int, SceneEvent[]> MoveTo = (flags) =>
            {
                float starty = 0;
                float finaly = 0;
                float startx = 0;
                float finalx = 0;
                // Bit 0x800000 stretches the event to 180 and slows bt to a third of World.Elapsed
                // per update; without it the event lasts 30 and bt grows by twice World.Elapsed.
                // bt therefore reaches 1 after an elapsed total of 3 or 0.5.
                return FP.array(Events.EasyEvent(hasflag(flags, 0x800000) ? 180 : 30, () =>
                {
                    bt = 0;
                    startx = desiredX;
                    starty = desiredY;
                    float spacing = 24f;
                    // Subtracting cam.x turns the player's world x into a camera-relative x.
                    if (hasflag(flags, 1024)) finalx = p.x - cam.x + 64f;
                    else
                    {
                        finalx = hasflag(flags, 128) ? FP.GetEntity("-1").x : hasflag(flags, 512) ? FP.GetEntity("1").x : hasflag(flags, 256) ? FP.GetEntity("0").x : startx;
                    }
                    // Rows are set in steps of a 24-unit spacing from HEIGHT / 2: flag 16 is 42
                    // above (1.75 × 24), 64 is 24 below and 32 is the centre. With no row flag, y
                    // stays at its start. For example, if HEIGHT were 180 the rows would be 48,
                    // 114 and 90.
                    finaly = hasflag(flags, 16) ? -1.75f * spacing + Game1.HEIGHT / 2 : hasflag(flags, 64) ? 1f * spacing + Game1.HEIGHT / 2 : hasflag(flags, 32) ? Game1.HEIGHT / 2 : starty;
                }, () =>
                {
                    desiredX = FP.lerp(startx, finalx, Easing.quadOut(bt));
                    desiredY = FP.lerp(starty, finaly, Easing.quadOut(bt));
                    bt += World.Elapsed * (hasflag(flags, 0x800000) ? 1f / 3 : 2f);
                }, null));
            };
            // Builds two events. First the hands gather to a point 32 above their midpoint, then
            // they drop together to y = maxdepth, where a shockwave and optional projectiles
            // spawn. Bit 0x1000000 halves the gather duration and doubles its speed.
            Func<int, float, SceneEvent[]> SlamHands = (flags, maxdepth) =>
            {
                Vector2 start = Vector2.Zero;
                Vector4 bothstart = Vector4.Zero;
                return FP.array(Events.EasyEvent(hasflag(flags, 0x1000000) ? 30 : 60, () =>
                {
                    LeftHand.INDEX.Z = 1;
                    LeftHand.INDEX.X = 1;
                    RightHand.INDEX.Z = 1;
                    RightHand.INDEX.X = 1;
                    // The Vector4 simply holds both start positions: the left hand in X,Y and the
                    // right hand in W,Z.
                    bothstart.X = LeftHand.Position.X;
                    bothstart.Y = LeftHand.Position.Y;
                    bothstart.W = RightHand.Position.X;
                    bothstart.Z = RightHand.Position.Y;
                    // For example, hands at (100, 80) and (140, 80) give a gather point of (120,
                    // 48).
                    start = (LeftHand.Position + RightHand.Position) / 2 - new Vector2(0, 32);
                    bt = 0;
                }, () =>
                {
                    bt += World.Elapsed * (hasflag(flags, 0x1000000) ? 2 : 1);
                    LeftHand.Position = FP.lerp(new Vector2(bothstart.X, bothstart.Y), start, Easing.quadOut(bt));
                    RightHand.Position = FP.lerp(new Vector2(bothstart.W, bothstart.Z), start, Easing.quadOut(bt));
                }, null),
                Events.EasyEvent(15, () => bt = 0, () =>
                {
                    // bt rises by four times World.Elapsed, so the bounceInOut drop covers its
                    // full range after an elapsed total of 0.25.
                    bt += World.Elapsed * 4;
                    LeftHand.Position = FP.lerp(start, new Vector2(start.X, maxdepth), Easing.bounceInOut(bt));
                    RightHand.Position = FP.lerp(start, new Vector2(start.X, maxdepth), Easing.bounceInOut(bt));
                }, () =>
                {
                    // The shockwave is placed at the slam point and parented to LeftHand.
                    Bullet b = new Bullet(start.X, maxdepth, (Graphic)null, "pillar_shockwave");
                    FP.world.add(b);
                    b.PARENT = LeftHand;
                    b.index = 0;
                    Scene.DoShake = new Vector3(1, 5, chargemax);
                    Sound.impactheavy.Play();
                    // On hard difficulty with flag 16, two alarms with delays 0 and 0.25 spawn
                    // stake pairs 32 and then 64 away on each side, and only inside the world
                    // bounds. Each angle is lerped from 0 or 180 toward 90 plus a random offset,
                    // using factor 1 and then 0.875, so the second pair stays closer to its
                    // starting angle.
                    if (Global.difficulty == Difficulty.hard && hasflag(flags, 16))
                    {
                        for (int d = 0; d < 2; d++)
                        {
                            // d is copied so each alarm closure keeps its own index instead of
                            // sharing the loop variable.
                            int _i = d;
                            Alarm.add(() =>
                            {
                                float right = start.X + 32 + 32 * _i;
                                float left = start.X - 32 - 32 * _i;
                                if (right < FP.world.bounds.Width) SpawnStake(right, maxdepth, FP.LerpAngle(0, 90 + FP.randrange(10u, true), 1 - .125f * _i), "heartflame");
                                if (left > 0) SpawnStake(left, maxdepth, FP.LerpAngle(180, 90 + FP.randrange(10u, true), 1 - .125f * _i), "heartflame");
                            }, _i * .25f);
                        }
                    }
                    // Flag 32 spawns a single pair of "tri" missiles 32 to each side with no
                    // delay, on any difficulty.
                    if (hasflag(flags, 32))
                    {
                        for (int d = 0; d < 1; d++)
                        {
                            int _i = d;
                            Alarm.add(() =>
                            {
                                float right = start.X + 32 + 32 * _i;
                                float left = start.X - 32 - 32 * _i;
                                if (right < FP.world.bounds.Width) SpawnMissile(right, maxdepth, FP.LerpAngle(0, 90 + FP.randrange(10u, true), 1 - .125f * _i), "tri");
                                if (left > 0) SpawnMissile(left, maxdepth, FP.LerpAngle(180, 90 + FP.randrange(10u, true), 1 - .125f * _i), "tri");
                            }, _i * .25f);
                        }
                    }
                    LeftHand.INDEX.Z = 0;
                    RightHand.INDEX.Z = 0;
                }));
            };
            // Punches with one hand: it pulls back 64 along _dir, then drives through to 128 past
            // its start, which is 192 in total, with backOut easing on both legs. Bit 0x1000000
            // shortens the wind-up and speeds it up.
            Func<int, ScriptFoe, SceneEvent[]> Punch = (flags, leftorright) =>
            {
                float _angle = 0;
                Vector2 _dir = Vector2.Zero;
                Vector2 start = Vector2.Zero;
                return FP.array(Events.EasyEvent(hasflag(flags, 0x1000000) ? 30 : 40, () =>
                {
                    leftorright.INDEX.X = 1;
                    start = leftorright.Position;
                    bt = 0;
                    _angle = FP.angle(leftorright.x, leftorright.y, p.x, p.y);
                    // The angle is treated as degrees. Multiplying by -0.017453292 converts it to
                    // radians and negates it, and cos and sin then give the unit vector _dir,
                    // which is fixed at wind-up.
                    _dir = new Vector2((float)Math.Cos(_angle * -0.017453292f), (float)Math.Sin(_angle * -0.017453292f));
                }, () =>
                {
                    bt += World.Elapsed * (hasflag(flags, 0x1000000) ? 2f : 1.5f);
                    leftorright.Position = FP.lerp(start, start - _dir * 64, Easing.backOut(bt));
                }, null),
                Events.EasyEvent(30, () => bt = 0, () =>
                {
                    bt += World.Elapsed * 2;
                    leftorright.Position = FP.lerp(start - _dir * 64, start + _dir * 128, Easing.backOut(bt));
                }, null));
            };
            // Every entity in the update list whose label matches toremove gets a warning at the
            // start. When the 90-long event ends, each one bursts into smoke, overlapping tiles
            // are moved away and the entity is removed.
            Func<string, SceneEvent[]> Collapse = (toremove) =>
            {
                return FP.array(Events.EasyEvent(90, () =>
                {
                    FP.world._update.Where(e => e.label == toremove).ToList().ForEach(m =>
                    {
                        Warn(m.x + m.levelWidth / 2, m.y, 90, 16, true, true, false);
                    });
                }, null, () =>
                {
                    // ToList copies the matches first, so removing each entity inside ForEach does
                    // not change the sequence being walked.
                    FP.world._update.Where(e => e.label == toremove).ToList().ForEach(m =>
                    {
                        int offset = 90;
                        int b = 4;
                        // Schedules four alarms with delays 0.06, 0.04, 0.02 and 0, each with its
                        // own random offset inside the entity.
                        while (b-- > 0)
                        {
                            Alarm.add(() =>
                            {
                                float ox = FP.randrange(32u, false);
                                float oy = FP.randrange(16u, false);
                                int n = 5;
                                // Emits five puffs at angles offset + 72n for n from 4 down to 0
                                // (378, 306, 234, 162 and 90), spaced evenly around a circle. Even
                                // n use SmokeSlowAnim and odd n use SmokeAnim.
                                while (n-- > 0)
                                {
                                    if (n % 2 == 0)
                                        Scene.Emit.play(FX.Angular, FP.array(m.x + m.levelWidth / 2 + ox, m.y + m.levelHeight / 2 + oy, 1.5f, offset + 72f * n, 45f), FX.SmokeSlowAnim, true);
                                    else
                                        Scene.Emit.play(FX.Angular, FP.array(m.x + m.levelWidth / 2 + ox, m.y + m.levelHeight / 2 + oy, 1.5f, offset + 72f * n, 45f), FX.SmokeAnim, true);
                                }
                            }, b * .02f);
                        }
                        // Any tile in a TileContainer not labelled "spikes" whose rectangle
                        // overlaps the entity's is moved to the negative of its own size, which
                        // places it just above and to the left of the origin.
                        foreach (Entity d in FP.world._update)
                        {
                            TileContainer container = d as TileContainer;
                            if (container != null && container.label != "spikes")
                            {
                                for (int k = 0; k < container.tiles.Length; k++)
                                {
                                    TileObject tile = container.tiles[k];
                                    Rectangle tilerect = new Rectangle(tile.X, tile.Y, tile.clipRect.Width, tile.clipRect.Height);
                                    Rectangle area = new Rectangle((int)m.x, (int)m.y, m.width, m.height);
                                    if (tilerect.Intersects(area) || tilerect.Contains(area))
                                    {
                                        tile.X = -tile.clipRect.Width;
                                        tile.Y = -tile.clipRect.Height;
                                    }
                                }
                            }
                        }
                        Sound.impactheavy.Play();
                        FP.world.remove(m);
                    });
                }));
            };
            // Same part setup as Death in StartBossKombucha: damage goes to E, capped at the
            // part's HP, and the part ignores bullets and is never a hazard.
            Action<int, int, Entity> Death = (hp, index, _W) =>
            {
                ScriptFoe W = _W as ScriptFoe;
                W.HP = W.MAXHP = hp;
                W.type = CollideType.hazard;
                W.damagedscript = (dmg) =>
                {
                    // For example, with W.HP 10 a hit of 4 takes 4 from E.HP, while with W.HP 2
                    // the same hit takes only 2.
                    E.HP -= (W.HP - dmg >= 0) ? dmg : W.HP;
                };
                W.INDEX.Y = 1;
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
                        // The circle is visible only when Scene.t + 1 is a multiple of 4, and its
                        // scale is chosen at random from 1.0, 0.95 or 0.9.
                        chargecircle.visible = ((Scene.t + 1) % 4 == 0);
                        chargecircle.render(T);
                    }
                    chargecircle.visible = false;
                };
            };
            // Unlike the flame in StartBossKombucha, each part built here owns its own
            // _shotcharge, so every flame charges and draws its warning independently.
            Action<int, int, Entity> FrontFlame = (hp, index, _W) =>
            {

                ScriptFoe W = _W as ScriptFoe;
                float _shotcharge = 0;
                W.HP = W.MAXHP = hp;
                W.type = CollideType.hazard;
                W.damagedscript = (dmg) =>
                {
                    if (E.HP > 0)
                    {
                        E.HP -= dmg * .6f;
                        // For example, E.HP 2 hit for 5 becomes 2 − 3 = −1, which the clamp raises
                        // to 0.
                        E.HP = FP.clamp(E.HP, 0, 10);
                    }
                    if (W.HP - dmg <= 0)
                    {

                    }
                };
                W.UpdateScript = (_w) =>
                {
                    // Contact damage counts only while INDEX.Z is 1, and DMG is reset to 0.3 on
                    // every update.
                    W.ishazard = W.INDEX.Z == 1;
                    W.INDEX.W = layer;
                    W.DMG = .3f;
                    W.stepmask = CollideType.none;
                    if (W.INDEX.Y == 0)
                        _shotcharge = FP.approach(_shotcharge, 0, World.Elapsed);
                    else
                    {
                        convert(ref _shotcharge, chargemax);
                    }
                };
                W.RenderScript = (T) =>
                {
                    Scene.ShotWarn(W.Position, _shotcharge, 1.5f, T);
                    chargecircle.visible = false;
                };

            };
            return (E_, scr) =>
            {
                E = E_;
                state = "beginning";
                bt = 0f;
                charge = 0; shotcharge = 0;
                cam = findcamera();
                // cam and loopcam are both set by findcamera. With converge.exclusiveconvergence,
                // loopcam is dropped; otherwise its starting position is kept in campos.
                loopcam = findcamera();
                if (converge.exclusiveconvergence) loopcam = null;
                else campos = new Vector2(loopcam.x, loopcam.y);
                ClearScripts();
                ApplyScriptF(scr, (f) =>
                {
                    // index is the local set to "0" above, so the float from the script sets MAXHP
                    // and HP, truncated to int.
                    if (index == "0") E.MAXHP = E.HP = (int)f;
                });
                E.AddGraphic(chargecircle);
            };
        }
    }
}
