/*
 * Builds a boss entity out of closures that share local state: Check sets up images, counters and
 * an event handler, then assigns UPDATE and RENDER delegates that read and write the same captured
 * variables. Each active frame, UPDATE advances a phase machine that fills an action list with
 * numeric codes. Only when no action is in flight is the first code turned by populate into scene
 * events and appended to the handler, together with a trailing event that clears QueuedState. The
 * events move the boss through desiredX and desiredY, change the camera scroll, fire lasers or
 * summon a minion kept in CurrentMonster, which the odd phases poll until its HP reaches zero.
 */
using System;
using System.Collections.Generic;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using Microsoft.Xna.Framework;
using System.Linq;
using NowherePatrol.Entities;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol
{
    /// <summary>
    /// Entity Scripts and Cutscenes
    /// </summary>
    public partial class EntityScripts : Script
    {
        /// <summary>
        /// Builds the boss: a phase machine in UPDATE that queues numbered actions, which populate
        /// turns into scene events run one batch at a time.
        /// </summary>
        Entity Check()
        {
            // this.E must be a ScriptFoe: the as-cast yields null otherwise, and E is dereferenced
            // a few lines below. CurrentMonster stays null until a summon action's final delegate
            // runs.
            NowherePatrol.Entities.ScriptFoe E = this.E as ScriptFoe, CurrentMonster = null;
            // Phase starts at 0; the first active frame with an empty action list moves it
            // straight to 6.
            int Phase = 0;
            // dir is recomputed while hovering from which side of the boss the player is on, and
            // feeds both the second camera offset and each laser's index. amnt is reset to 0 every
            // active frame.
            float dir = 1, jump = 0, jumpdelay = 0, amnt = 0, movespeed = 0;
            Player p = null;
            string state = "";
            bool activated = false, started = false;
            // bt is the progress value shared by every eased event: each event's start delegate
            // zeroes it and its tick delegate adds World.Elapsed. The QueuedState gate keeps a
            // single action's events in the handler at a time.
            float bt = 0;

            NowherePatrol.Engine.graphics.Image body = new NowherePatrol.Engine.graphics.Image(Graphics.CharacterTile.Texture, Graphics.CharacterTile.Animations[(int)CheckCharacter.hana]["want"]);
            // The negative X ratio mirrors the sprite, and both ratios stretch one source frame to
            // levelWidth by levelHeight; a 32-pixel-wide frame with levelWidth 64 gives scale X of
            // -2.
            body.scale = new Vector2((float)-E.levelWidth / body.sourceRect.Width, (float)E.levelHeight / body.sourceRect.Height);

            // a holds the most recently fired laser; ShotPoint is the offset from the boss
            // position used for both the bullet spawn and the charge warning.
            Bullet a = null;
            Vector2 ShotPoint = new Vector2(8, 8);

            NowherePatrol.Engine.graphics.Image chargecircle = new NowherePatrol.Engine.graphics.Image(ID["chargecircle"]);
            chargecircle.centerOrigin();

            // charge is set to 60 when a laser or summon starts charging and back to 0 when it
            // fires; RENDER passes it by ref to chargeset each frame.
            int charge = 0;

            // Both ratios are rewritten at the top of every UPDATE and read by the minion render
            // script built below.
            float percent = 0;
            float inversepercent = 0;

            // layer picks the draw layer and scale in UPDATE: 0 gives layer -3 at scale 1, and 1
            // would give layer 2 at scale 0.75.
            int layer = 0;

            // Target offsets relative to the camera; movement events ease these values, and the
            // hover code in UPDATE steers the boss toward them.
            float desiredX = 0, desiredY = 0;

            // t counts frames, plus up to 10 extra per frame below half HP, and drives both the
            // horizontal sway cos(t * 0.005) and the blip rotation.
            float t = 0, bullett = 0;

            // deltat and tsign together form the oscillator for the vertical bob.
            float deltat = 0, tsign = 1;

            var weakness = new List<ScriptFoe>();

            // Every movement reads cam.x, cam.y or cam.speed, so an entity named "CAM" of type
            // CameraLock has to exist when Check runs.
            CameraLock cam = FP.GetEntity("CAM") as CameraLock;


            // Fixed sequence handed to each laser shot as its n value, cycled by laserindex.
            int[] lasernums = new int[] { 5, 25, 38, 7, 9, 50, 23, 16, 48, 3, 34, 22, 30 };
            // Each laser advances laserindex, and the modulo wraps the sequence: the 14th shot
            // uses 13 % 13 = 0 and gets 5 again.
            int laserindex = 0;

            // Receives each action's events; it is marked persistent and started only on the first
            // active frame.
            SceneEventHandler se = new SceneEventHandler();

            // Maps an action code to its events. Codes combine flags; 16 (laser), 32 (summon) and
            // 64 (scroll change) take priority in that order, and the full value stays in flags
            // for the sub-options.
            var populate = new Func<int, SceneEvent[]>(delegate (int toreturn)
            {
                // Codes 11 to 15, 0 and any other unmatched value leave ev null, and that null is
                // what gets returned and passed to se.AddList.
                SceneEvent[] ev = null;
                // flags keeps the whole code because toreturn is overwritten with the chosen case
                // on the next step.
                int flags = toreturn;

                // Example: 2080 is 2048 + 32, so it becomes case 32 and spawns a ROOK; 1040 is
                // 1024 + 16, so it becomes case 16 and fires the tower ray.
                toreturn =
                    hasflag(toreturn, 16) ? 16 :
                    (hasflag(toreturn, 32) ? 32 :
                    (hasflag(toreturn, 64) ? 64 : toreturn));

                // Codes without the 16, 32 or 64 bit select their own case directly; for example 3
                // only waits 60 ticks.
                switch (toreturn)
                {
                    // Scroll change: 4096 ramps the camera from 1.5 to 0, otherwise from 0 up to
                    // 1.5 (with 2048) or 0.5. bt grows at half speed, so the ramp is slower than
                    // the other moves.
                    case 64:
                        ev = new[] {
                            Events.EasyEvent(1, delegate {
                            // The shake happens before the 15-tick wait, so the screen shakes
                            // first and the scroll change starts afterward.
                            Scene.DoShake = new Vector3(4f,4f, chargemax);
                            }),
                            Events.Wait(15),
                            Events.EasyEvent(120, delegate {
                                bt = 0;
                                E.startX = desiredX;
                            }, delegate {
                                // Because of the halved step, bt needs about twice as long to
                                // reach 1 here as in the movement cases.
                                bt += World.Elapsed / 2f;
                                // The player's ambient speed is zeroed on every tick and is only
                                // restored when a scroll bit is set, so a bare 64 leaves it at 0
                                // during the ramp.
                                p.ambientspeed = 0;
                                // Worked values at bt = 0.5: 4160 (4096 + 64) gives 0.75 on its
                                // way down to 0, 2112 (2048 + 64) gives 0.75 on its way up to 1.5,
                                // and plain 64 gives 0.25 toward 0.5.
                                cam.newspdx = hasflag(flags, 4096) ? FP.lerp(1.5f, 0, bt) : FP.lerp(0f, hasflag(flags, 2048) ? 1.5f : 0.5f, bt);
                                // 6144 is 2048 | 4096, so bullets and the player follow the scroll
                                // when either bit is set.
                                if(hasflag(flags, 6144))
                                {
                                    Bullet.ambientspeed = cam.newspdx;
                                    p.ambientspeed = cam.newspdx;
                                }
                                // Level looping is set again on each tick of the ramp.
                                cam.loop = LoopType.Level;
                            }, delegate
                            {
                                // After a slowdown, the ambient speeds are zeroed, since the ramp
                                // leaves them at its last value.
                                if(hasflag(flags, 4096))
                                {
                                    Bullet.ambientspeed = 0;
                                    p.ambientspeed = 0;
                                }
                            }),
                        };
                        break;
                    // Cases 8, 7 and 6 ease desiredX to one quarter, one half or three quarters of
                    // the screen width over 60 ticks.
                    case 8:
                        ev = new[] {
                            Events.EasyEvent(60, delegate {
                                // The start delegate snapshots the current desiredX, so the ease
                                // always begins where the previous move left off.
                                bt = 0;
                                E.startX = desiredX;
                            }, delegate {
                                bt += World.Elapsed;
                                // The boss chases a camera-relative target at up to 10 px per
                                // tick, which is much faster than the hover step in UPDATE, while
                                // desiredX itself eases along a cubeIn curve.
                                E.x = FP.approach(E.x, cam.x + desiredX + (float)Math.Cos(t * 0.005f) * 16 - E.levelWidth/2, 10f);
                                desiredX = FP.lerp(E.startX, Game1.WIDTH / 4, Easing.cubeIn(bt));
                            } ),
                        };
                        break;
                    case 7:
                        ev = new[] {
                            Events.EasyEvent(60, delegate {
                                bt = 0;
                                E.startX = desiredX;
                            }, delegate {
                                bt += World.Elapsed;
                                E.x = FP.approach(E.x, cam.x + desiredX + (float)Math.Cos(t * 0.005f) * 16 - E.levelWidth/2, 10f);
                                desiredX = FP.lerp(E.startX, Game1.WIDTH / 2, Easing.cubeIn(bt));
                            } ),
                        };
                        break;
                    case 6:
                        ev = new[] {
                            Events.EasyEvent(60, delegate {
                                bt = 0;
                                E.startX = desiredX;
                            }, delegate {
                                bt += World.Elapsed;
                                E.x = FP.approach(E.x, cam.x + desiredX + (float)Math.Cos(t * 0.005f) * 16 - E.levelWidth/2, 10f);
                                desiredX = FP.lerp(E.startX, Game1.WIDTH - Game1.WIDTH / 4, Easing.cubeIn(bt));
                            } ),
                        };
                        break;
                    // Cases 1 and 2 step desiredY by 16 up or down, kept within 32 of the screen's
                    // vertical center.
                    case 1:
                        // nextY is computed when populate runs, that is when the action is
                        // dequeued, and not when the ease starts. If desiredY is HEIGHT/2 - 24,
                        // then -40 would be clamped to HEIGHT/2 - 32.
                        float nextY = FP.clamp(desiredY - 16, Game1.HEIGHT / 2 - 32, Game1.HEIGHT / 2 + 32);
                        ev = new[]
                        {
                            Events.Wait(60),
                            Events.EasyEvent(60, delegate {
                                bt = 0;
                                E.startY = desiredY;
                            }, delegate {
                                bt += World.Elapsed;
                                // bounceInOut makes the step overshoot and settle rather than
                                // glide.
                                desiredY = FP.lerp(E.startY, nextY, Easing.bounceInOut(bt));
                            }),
                        };
                        break;
                    case 2:
                        float nextY2 = FP.clamp(desiredY + 16, Game1.HEIGHT / 2 - 32, Game1.HEIGHT / 2 + 32);
                        ev = new[]
                        {
                            Events.Wait(60),
                            Events.EasyEvent(60, delegate {
                                bt = 0;
                                E.startY = desiredY;
                            }, delegate {
                                bt += World.Elapsed;
                                desiredY = FP.lerp(E.startY, nextY2, Easing.bounceInOut(bt));
                            }),
                        };
                        break;
                    // Dash: sets state to "other" so the hover code stops steering, then
                    // accelerates x from -0.1 upward for 60 ticks and returns to "moving".
                    case 9:
                        float startx = desiredX, oldx = desiredX;
                        ev = new[]
                        {
                            Events.Wait(30),
                            Events.EasyEvent(60, delegate {
                                // UPDATE only steers the boss while state is "moving" and only
                                // turns "" into "moving", so "other" freezes the hover for the
                                // rest of the dash.
                                state = "other";
                                bt = 0;
                                E.startX = E.x;
                                startx = desiredX;
                                oldx = desiredX;
                            }),
                            Events.Wait(60),
                            Events.EasyEvent(60, delegate {
                                // The dash recenters the boss vertically before it accelerates.
                                desiredY = Game1.HEIGHT / 2;
                                // If the tick delegate runs once per tick for all 60 ticks, speed
                                // climbs from -0.1 to 0.5, and x moves a net 60 * -0.1 + 0.01 *
                                // 1770 = 11.7 px to the right.
                                E.speed = -0.1f;
                            }, delegate {
                                E.x += E.speed;
                                E.speed += 0.01f;
                            }, delegate {
                                state = "moving";
                            }),
                        };
                        break;
                    // Like 9, but it first rides along with the camera for 60 ticks; the state ""
                    // becomes "moving" again in UPDATE.
                    case 10:
                        float startx2 = desiredX, oldx2 = desiredX;
                        ev = new[]
                        {
                            Events.Wait(30),
                            Events.EasyEvent(60, delegate {
                                // Because hover steering resumes almost at once, the camera ride
                                // and the dash that follow add their x steps on top of the normal
                                // steering.
                                state = "";
                                bt = 0;
                                E.startX = E.x;
                                startx2 = desiredX;
                                oldx2 = desiredX;
                            }),
                            Events.EasyEvent(60, null, delegate {
                                // Adding the camera's speed each tick keeps the boss moving with
                                // the scroll for those 60 ticks.
                                E.x += cam.speed.X;
                            }),
                            Events.EasyEvent(60, delegate {
                                desiredY = Game1.HEIGHT / 2;
                                // This is the same ramp as case 9, but it is stored in spd.X
                                // instead of speed, which gives the same net 11.7 px over 60
                                // ticks.
                                E.spd.X = -0.1f;
                            }, delegate {
                                E.x += E.spd.X;
                                E.spd.X += 0.01f;
                            }, delegate {
                                state = "moving";
                            }),
                        };
                        break;
                    // Cases 3, 4 and 5 are plain pauses of 60, 30 and 180 ticks that space out the
                    // moves in the action lists.
                    case 3:
                        ev = new[]
                        {
                            Events.Wait(60),
                        };
                        break;
                    case 4:
                        ev = new[]
                        {
                            Events.Wait(30),
                        };
                        break;
                    case 5:
                        ev = new[] {
                            Events.Wait(180),
                        };
                        break;
                    // Summon: a 60-tick charge warning, then a minion at the "start" entity, sized
                    // by the monster bit left after removing 32. That minion becomes
                    // CurrentMonster, which the waiting phases poll.
                    case 32:
                        ev = new[] {
                            Events.EasyEvent(60, delegate {
                                // The charge and the warning begin together and last the 60 ticks
                                // of this event; the spawn happens in the end delegate.
                                charge = 60;
                                AddWarn(null);
                            }, null, delegate {
                                Global.WhiteFlash = new Vector2(1f, 0.05f);
                                // An entity named "start" must exist, because the minion spawns at
                                // its position.
                                Vector2 v = FP.GetEntity("start").Position; 
                                var e = new ScriptFoe(v.X, v.Y);
                                charge = 0;
                                // Only the bits left after removing 32 select the monster: 4128 =
                                // 4096 + 32 gives a BELL and 8224 = 8192 + 32 gives a WORM. Any
                                // other remainder adds an unlabeled ScriptFoe.
                                switch (flags & ~32) {
                                    case 1024:
                                        e.label = "KNIGHT";
                                        e.levelWidth = 80;
                                        e.levelHeight = 80;
                                        e.INDEX.W = 1;
                                        break;
                                    case 2048:
                                        e.label = "ROOK";
                                        e.levelWidth = 96;
                                        e.levelHeight = 160;
                                        e.INDEX.W = 1;
                                        // ROOK spawns 32 px higher than the start point.
                                        e.y -= 32;
                                        break;
                                    case 4096:
                                        e.label = "BELL";
                                        e.levelWidth = 64;
                                        e.levelHeight = 64;
                                        // BELL hides the boss's own image; phase 8 shows it again.
                                        E.img.visible = false;
                                        break;
                                    case 8192:
                                        e.INDEX.W = 1;
                                        e.label = "WORM";
                                        e.levelWidth = 32;
                                        e.levelHeight = 32;
                                        break;
                                }
                                // The minion is added to the world before it is stored, and the
                                // polling phases only read CurrentMonster.HP.
                                FP.world.add(e);
                                CurrentMonster = e;
                            }),
                        };
                        break;
                    // Laser: a 60-tick charge, then a bullet at ShotPoint; 1024 picks the tower
                    // ray sprite. UPDATE keeps a pinned to the boss while it lives.
                    case 16:
                        ev = new[] {
                            Events.EasyEvent(60, delegate {
                                charge = 60;
                            }, null, delegate {
                                // The bullet spawns at the same point where RENDER draws the
                                // charge warning.
                                FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, hasflag(flags, 1024) ? "tower_rayarts" : "testbullet"));
                                a.PARENT = E;
                                a.index = (int)dir;
                                // n takes the next value of the lasernums cycle, and index takes
                                // the boss's current facing.
                                a.n = lasernums[laserindex++ % lasernums.Length];
                                charge = 0;
                            }),
                        };
                        break;
                    case 11:
                        break;
                    case 12:
                        break;
                    case 13:
                        break;
                    case 14:
                        break;
                    case 15:
                        break;
                    default:
                        break;
                }

                return ev;
            });

            float jumpdelayghost = 0;

            float prevx = this.E.x;

            bool queuedmove = false;

            List<int> actions = new List<int>();

            var QueuedState = 0;

            // Minion setup: sets HP, makes it a hazard and draws a ring of blips whose count and
            // size follow the boss's HP ratio.
            var build = new Action<int, int, Entity>(delegate (int hp, int size, Entity _W)
            {
                var W = _W as NowherePatrol.Entities.ScriptFoe;
                // HP and MAXHP both start at the given value, so the minion's own full-health
                // ratio is 1.
                W.HP = W.MAXHP = hp;
                W.type = CollideType.hazard;
                W.DEBUGDRAWOVERRIDE = true;
                W.damagedscript = new Action<float>(delegate (float dmg)
                {
                    // Damage to the minion makes the boss blink, not the minion.
                    E.blink = 1;
                });
                W.INDEX.Y = 1;
                W.UpdateScript = new Entity.UPDATE(delegate (Entity _e)
                {
                    NowherePatrol.Entities.ScriptFoe e = _e as NowherePatrol.Entities.ScriptFoe;
                    // The minion's layer is forced to -5 every frame.
                    e.layer = -5;
                });
                W.RenderScript = new Entity.RENDER(delegate (Entity _e, SpriteBatch T, int __layer)
                {
                    // The ring is drawn only during the pass for layer 1.
                    if (__layer == 1)
                    {
                        var v = _e.Position;
                        // The blip count grows from 8 toward 11 as the boss loses HP.
                        _e.spin = FP.approach(_e.spin, 0, 0.0625f * percent);
                        // Rotating the zero vector leaves it at zero, so after the next line v is
                        // simply the minion's position.
                        v = Matrix.Transform(new Vector2(0, 0), Matrix.CreateRotationZ(FP.Angle(_e.spin)));
                        v += _e.Position;
                        NowherePatrol.Engine.graphics.Image blip = new NowherePatrol.Engine.graphics.Image(ID["lightblip"]);
                        blip.color = Color.Magenta;
                        blip.x = v.X;
                        blip.y = v.Y;
                        for (int i = 0; i < percent * 3  + 8; i++)
                        {
                            // Blips are 360 / 32 = 11.25 degrees apart and shifted by t and spin;
                            // with t and spin at 0, blip 4 sits at 45 degrees, which the next line
                            // converts to pi / 4 radians.
                            blip.rotation = (float)(360f / 32f * i + t + _e.spin.X * 0.125);
                            blip.angle = (float)(2 * Math.PI * blip.rotation / 360f);
                            // Both width and origin follow the boss's HP ratio: at full boss HP
                            // they are 5 and 20, and as the boss nears 0 HP the width approaches
                            // MAXHP / 8 (10 for an 80-HP minion). Alpha falls from 64 to 0 along
                            // the same ratio.
                            blip.scale.X = FP.lerp(_e.MAXHP * 0.125f, 5, inversepercent);
                            blip.color.A = (byte)(inversepercent * 64);
                            blip.origin.X = FP.lerp(_e.MAXHP * 0.125f, 5, inversepercent) * 4f;
                            blip.render(T);
                        }
                    }
                });
            });


            UPDATE = new UPDATE(delegate (Entity _e)
            {
                E.collidable = activated;

                // percent goes up from 0 to 1 as HP falls; inversepercent is HP/MAXHP.
                percent = FP.lerp(1, 0, E.HP / (float)E.MAXHP);
                inversepercent = FP.lerp(0, 1, E.HP / (float)E.MAXHP);

                t++;
                bullett++;
                p = Scene.player;
                p.SecondCenter = true;
                // The second camera point sits 32 px behind the boss relative to dir; with dir 1
                // it is 32 px to the left.
                Player.SecondCameraPos = E.Position + new Vector2(-dir * 32, 0);
                // All phase logic, movement and action dequeuing run only while the boss is alive
                // and activated.
                if (E.HP > 0 && activated)
                {
                    // Below a quarter of HP the boss blinks, and less often as inversepercent
                    // grows, except while dying.
                    if (E.HP < E.MAXHP / 4f && Scene.t % Math.Floor(10 + inversepercent * 20) == 0 && state != "dying")
                    {
                        E.blink = 2;
                    }

                    if (E.HP < E.MAXHP / 2f)
                    {
                        // At a quarter HP, percent is lerp(1, 0, 0.25) = 0.75, so t gains 7.5
                        // extra per frame, which speeds up the sway and the blip spin.
                        t += 10 * Math.Min(1, percent);
                    }

                    // Phases: even phases queue a script; odd ones wait for the summoned monster
                    // to die. Order is 0, 6, 7, 8, 9, 10; case 8 jumps straight to the finale, so
                    // phases 2 to 5 are never entered from 0.
                    if (actions.Count == 0)
                    {
                        // Phases advance only when the action list is empty, so each scripted list
                        // finishes dequeuing before the next phase begins.
                        switch (Phase)
                        {
                            case 0:
                                Phase = 6;
                                break;
                            case 2:
                                actions = new List<int> { 9, 3, 2080, 10 };
                                Phase++;
                                break;
                            // CurrentMonster must already be set by a case-32 action in this
                            // phase's list.
                            case 3:
                                // actions empties as soon as its last code is dequeued, so polling
                                // can start while that action still runs. In every list here the
                                // summon code is followed by at least one more action, so
                                // CurrentMonster has already been set when polling starts.
                                if (CurrentMonster.HP <= 0)
                                    Phase++;
                                break;
                            case 6:
                                actions = new List<int> { 3, 9, 64, 3, 4128, 3 };
                                Phase++;
                                break;
                            case 7:
                                if (CurrentMonster.HP <= 0)
                                    Phase++;
                                break;
                            case 4:
                                actions = new List<int> { 3, 9, 2112, 3, 8224, 10 };
                                Phase++;
                                break;
                            case 5:
                                if (CurrentMonster.HP <= 0)
                                    Phase++;
                                break;
                            case 8:
                                E.img.visible = true;
                                actions = new List<int> { 2, 3, 1040, 5, 1040, 5, 5, 5, 1040, 3, 3, 1040, 5, 3, 1040, 5, 3, 3, 1040, 5, 5, 5, 4160, 3, 1, 3 };
                                Phase++;
                                break;
                            case 9:
                                EntityScripts.EndLevel(2f);
                                Phase++;
                                break;
                            // After the level ends, the boss speeds away, easing toward 16 until
                            // it passes 15.
                            case 10:
                                E.spd.X = FP.lerp(E.spd.X, 16, 0.1f);
                                E.collidable = false;
                                if (E.spd.X > 15)
                                    Phase++;
                                break;
                        }
                    }
                    // The laser stays pinned to the boss until it is flagged for removal.
                    if (a != null && !a.remove)
                    {
                        a.x = E.x + ShotPoint.X;
                        a.y = E.y + ShotPoint.Y;
                    }
                    if (FP.sign((Scene.player.y + 8) - E.y) == -1 && jump == 0)
                    {
                        // When the player is above the boss, a 120-frame countdown starts; it only
                        // restarts after it has reached 0.
                        jump = 120;
                    }
                    amnt = 0;
                    E.layer = -3 + 5 * layer;
                    E.img.scale = (layer == 1 ? 0.75f : 1);
                    // Once the camera scrolls faster than 0.5, the player drifts at the camera's
                    // speed.
                    if (cam.speed.X > 0.5f)
                        p.ambientspeed = cam.speed.X;
                    // Every active frame the boss is made harmless to touch and immune to bullets;
                    // the minions carry the hazard.
                    E.ishazard = false;
                    E.IGNOREBULLETS = true;
                    // amnt is always 0 here, so this branch runs every frame.
                    if (jumpdelay >= (60 * amnt))
                    {
                        // Bullets drift with the camera's current speed each frame.
                        Bullet.ambientspeed = cam.speed.X;
                        jumpdelay = 0;
                        if (jumpdelayghost >= (60 * amnt * 2))
                            jumpdelayghost = 0;
                        if (state == "")
                            state = "moving";
                        if (state == "moving")
                        {
                            // deltat bounces between 0 and 1, driving the vertical bob.
                            deltat += tsign * World.Elapsed;
                            // deltat can overshoot 0 or 1 by one step before tsign turns it back.
                            if (deltat > 1 || deltat < 0)
                                tsign *= -1;

                            // Later phases bob and sway less: 2 px instead of 8 vertically and 2
                            // instead of 16 horizontally.
                            if(Phase <= 7)
                            {
                                E.y = FP.lerp(E.y, cam.y + desiredY - 32 + FP.lerp(-8f, 8, Easing.circInOut(deltat)), 0.1f);
                                // The step is at least 0.1 px, or twice the camera speed when that
                                // is larger; at camera speed 1.5 the boss closes up to 3 px per
                                // frame, so it keeps pace with the scroll.
                                E.x = FP.approach(E.x, cam.x + desiredX + (float)Math.Cos(t * 0.005f) * 16 - E.levelWidth / 2, Math.Max(0.1f, cam.speed.X * 2));
                            }
                            else
                            {
                                E.y = FP.lerp(E.y, cam.y + desiredY - 32 + FP.lerp(-2f, 2, Easing.circInOut(deltat)), 0.1f);
                                E.x = FP.approach(E.x, cam.x + desiredX + (float)Math.Cos(t * 0.005f) * 2 - E.levelWidth / 2, Math.Max(0.1f, cam.speed.X * 2));
                            }


                            movespeed = E.spd.X;

                            // dir compares the player's x with the boss's horizontal center, not
                            // its left edge.
                            dir = FP.sign((p.x - (E.x + E.levelWidth / 2f)));
                        }

                        // Only one action is in flight at a time; the trailing one-tick event
                        // resets QueuedState once the action's events have run.
                        if (actions.Count > 0 && QueuedState == 0)
                        {
                            // A nonzero QueuedState blocks further dequeuing until the one-tick
                            // event appended after this action's events sets it back to 0.
                            QueuedState = actions.First();
                            se.AddList(populate(QueuedState));
                            actions.RemoveAt(0);
                            se.Add(Events.EasyEvent(1, null, null, delegate
                            {
                                QueuedState = 0;
                            }));
                        }
                        else
                        {
                            if (actions.Count == 0)
                                actions = new List<int> { };
                        }
                    }
                    if (jump > 0)
                        jump = FP.approach(jump, 0, 1);
                }


                // First active frame: starts the persistent event handler once.
                if (activated && !started)
                {
                    E.collidable = true;
                    // Both delay counters start at 1200, which is 20 seconds at 60 frames per
                    // second.
                    jumpdelay = 20 * 60;
                    jumpdelayghost = 20 * 60;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }

                if(state == "moving")
                {
                    // The delay counters grow only while the boss is hovering.
                    jumpdelay++;
                    jumpdelayghost++;
                }
                

                if (!activated)
                {
                    // An inactive boss is drawn at half alpha (128 of 255), cannot be hit, stays
                    // still and sits on layer -2.
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }

                // prevx records x at the end of UPDATE, and RENDER compares against it to compute
                // the tilt.
                prevx = E.x;
            });

            RENDER = new RENDER(delegate (SpriteBatch T)
            {
                // The charge warning is drawn only while chargeset reports an active charge.
                if (chargeset(ref charge))
                {
                    chargecircle.render(T);
                    // The warning is drawn at the point where the laser will spawn.
                    Scene.ShotWarn(E.Position + ShotPoint, 2f, T);
                }
                body.x = E.cX;
                body.y = E.cY;
                // Tilts the body in proportion to this frame's horizontal movement.
                body.angle = -(E.x - prevx) * (float)Math.PI/-180f;
                // Wrap sampling on slots 0 and 1, together with the mask texture, the distortion
                // and the time value that scrolls with Scene.t * -0.0025, is all set just before
                // the body is drawn.
                Game1.gd.SamplerStates[0] = SamplerState.LinearWrap;
                Game1.gd.SamplerStates[1] = SamplerState.LinearWrap;
                Global.BlackMask.Parameters["MaskTexture"].SetValue(Global.RIFT_TEXTURE);
                Global.BlackMask.Parameters["texdistort"].SetValue(new Vector2(0.32f, 0.532f));
                Global.BlackMask.Parameters["time"].SetValue(new Vector2(0, Scene.t * -0.0025f));
                body.render(T);
            });
            // The returned entity is the same one that every closure above captured as E.
            return this.E;
        }
    }
}
