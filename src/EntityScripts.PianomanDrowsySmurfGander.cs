/*
 * Per-frame behaviour for four scripted actors, each kept in its own nested state class that holds
 * a ScriptFoe E and the fields its methods share between calls. Pianoman and Drowsy use a spawned
 * field: while it is zero or more, the first call does one-time setup and sets it to -1, and later
 * calls run the normal behaviour. Smurf bobs and patrols across the camera view and bursts when
 * the player lingers nearby. Gander's methods are cutscene steps that share one progress value t:
 * a step such as Land, Jump or Swoop resets t to 0, and the step that follows advances it each
 * frame to drive a lerp or eased movement. End queues a timed chain of events on se that finishes
 * with a level change.
 */
namespace NowherePatrol
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using NowherePatrol.Engine;
    using NowherePatrol.Engine.graphics;
    using NowherePatrol.Engine.masks;
    using NowherePatrol.Entities;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class EntityScripts : Script
    {
        #region Pianoman
        private sealed class PianomanState
        {
            public ScriptFoe E;
            /// <summary>
            /// Set to 120 when the player's y plus 8 is less than E.y, then counted down by 1 per
            /// call; it is only re-armed once it reaches 0.
            /// </summary>
            public float jump;
            /// <summary>
            /// Counts calls, and is reset to 0 only when E is on the ground and the count has
            /// reached the jump wait.
            /// </summary>
            public float jumpdelay;
            public float spawned;
            public Bullet a;

            /// <summary>
            /// The first call spawns the floor-ring bullet at E's centre, parented to E, and
            /// returns at once. Each later call zeroes the ring's speed so it stays in place, then
            /// handles movement only while E has HP left.
            /// </summary>
            public void Pianoman(Entity _e)
            {
                if (spawned >= 0)
                {
                    a = new Bullet(E.x + E.halfWidth, E.y + E.halfHeight, null, "piano_floorring");
                    a.parent = E;
                    a.n = E.INDEX.X;
                    FP.world.add(a);
                    spawned = -1;
                    return;
                }
                // This runs before the HP check, so the ring is held in place even after E's HP
                // reaches 0.
                a.spd = Vector2.Zero;
                if (E.HP <= 0)
                    return;
                // Horizontal speed decays toward 0 by 0.1 per call.
                E.spd.X = FP.approach(E.spd.X, 0, 0.1f);
                if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0)
                    jump = 120;
                // Multiplied by 60 below, a wait of 0.5 gives a threshold of 30 counts of
                // jumpdelay.
                float jumpwait = 0.5f; //SECONDS 
                if (E.onGround && jumpdelay >= 60 * jumpwait)
                    if (jumpdelay >= 60 * jumpwait)
                        jumpdelay = 0;

                jumpdelay++;
                if (jump > 0)
                    jump = FP.approach(jump, 0, 1);
            }
        }
        #endregion

        #region Drowsy
        private sealed class DrowsyState
        {
            public ScriptFoe E;
            public float jumpdelay;
            public Player p;
            public float spawned;
            public Bullet a;
            /// <summary>
            /// Guards OnDeath so its body runs at most once.
            /// </summary>
            public bool dead;
            public int die;
            /// <summary>
            /// Set only by the proximity countdown in Drowsy, just before E.destroy(), and it
            /// decides whether OnDeath spawns the pattern bullet.
            /// </summary>
            public bool fire;
            /// <summary>
            /// Phase offset added to Scene.t, so Drowsies that share a scene swing around the
            /// player out of step.
            /// </summary>
            public float offset;
            /// <summary>
            /// xdif and ydif are E's movement since the previous Drowsy call, and they feed both
            /// the wing phase and the wing tilt.
            /// </summary>
            public float xdif;
            public float ydif;
            public float prevx;
            public float prevy;
            /// <summary>
            /// xt and yt accumulate the wing-flap phase, which DROWSY_EFFECT reads as cos(xt + yt).
            /// </summary>
            public float xt;
            public float yt;
            public Spritemap wing;
            public float angle;

            /// <summary>
            /// Spawns a "mob_" + label bullet at E's position only when the label is not "null" and
            /// fire is set. It then stops E, and when INDEX.W is 1 it flags the parent LiteEntity
            /// by writing 1 to vars[0].
            /// </summary>
            public void OnDeath()
            {
                if (!dead)
                {
                    dead = true;
                    if (E.label != "null" && fire)
                    {
                        a = new Bullet(E.x, E.y, null, "mob_" + E.label);
                        a.parent = E;
                        a.n = E.INDEX.X;
                        FP.world.add(a);
                    }
                    E.spd *= 0;
                    if (E.INDEX.W == 1)
                        (E.parent as LiteEntity).vars[0] = 1;
                }
            }

            public void Drowsy(Entity _e)
            {
                xdif = E.x - prevx;
                // The flap phase rises by at least 0.125 per call and faster when E moves
                // sideways. For example, a 10 px horizontal move adds 0.125 + 1 = 1.125.
                xt += 0.125f + Math.Abs(xdif * 0.1f);
                ydif = E.y - prevy;
                // Vertical movement is signed here, so rising slows the flap and falling speeds it
                // up.
                yt += 0.025f + ydif * 0.1f;
                prevx = E.x;
                prevy = E.y;
                // Speed is applied before the spawn check, so knockback still moves E on the setup
                // call.
                E.Position += E.spd;
                if (spawned >= 0)
                {
                    // Registers the bullet script file that OnDeath later uses as "mob_" + label.
                    if (E.label != "null") Global.AddScript("mob_" + E.label, "", EntityScripts.BULLETSCRIPTDIR + "mob_" + E.label + ".bum", false);

                    spawned = -1;
                }
                else
                {
                    E.x += Global.AmbientSpeed;
                    if (E.HP > 0)
                    {
                        if (die == 0 && E.spd == Vector2.Zero)
                        {
                            // jumpdelay reaches 0 once every 60 decrements. On that call it is
                            // reset to 60 and the chase is skipped, so E pauses for one frame in
                            // every 60.
                            if (jumpdelay <= 0)
                            {
                                jumpdelay = 60;
                            }
                            else
                            {
                                // Moves 0.25% of the way toward a point that swings up to 128 px
                                // left and right of the player. At 400 px away that is a step of 1
                                // px.
                                E.Position = FP.lerp(E.Position, p.Center + new Vector2((float)(Math.Cos((Scene.t + offset) * 0.05f) * 128), 0), 0.0025f);
                                E.img.angle = FP.angle(p.x, p.y, E.x, E.y) * -FP.Deg2Rad;
                            }
                        }
                        else
                        {
                            // While E has knockback speed, or is counting down to burst, the speed
                            // is bled toward zero by 1 per call instead of chasing the player.
                            E.spd = FP.approach(E.spd, Vector2.Zero, 1);
                        }
                        Entity hazard = E.collide(CollideType.hazard, E.x, E.y);
                        if (hazard != null && hazard.label != "ROOK")
                        {
                            // Pushes E 1% of the way away from any hazard it overlaps, except one
                            // labelled ROOK.
                            E.Position -= new Vector2(hazard.x - E.x, hazard.y - E.y) * 0.01f;
                        }

                        jumpdelay--;
                        if (die == 0 && FP.distance(E.Position, p.Position) < 32)
                        {
                            // Inside 32 px the countdown starts. Because the decrement follows in
                            // the same call, die hits 1 on the 14th call and E is destroyed with
                            // fire set.
                            die = 15;
                            E.blink = chargemax;
                        }
                        if (die > 0)
                            die--;
                        if (die == 1)
                        {
                            fire = true;
                            E.destroy();
                        }
                    }
                }

                // Once the boss HP is gone, E is removed whatever its state.
                if (Global.BOSSHP <= 0) FP.world.remove(E);
            }

            public void DROWSY_EFFECT(SpriteBatch T)
            {
                wing.shader = E.shader;
                ((Polygon)E.mask).angle = FP.angle(Vector2.Zero, E.spd);
                float cAngle = ((Polygon)E.mask).angle;
                // The stored angle is only eased, halfway per call, while the heading is within 45
                // degrees of 0; -57.29578 converts the stored radians back to degrees.
                if (cAngle < 45 || cAngle > 315)
                    angle = (FP.LerpAngle(angle * -57.29578f, cAngle, 0.5f) * -FP.Deg2Rad);
                // dir is 1 when the player is left of E or level with it. The wing on the side
                // away from the player is then drawn at 75% width.
                int dir = p.cX <= E.cX ? 1 : -1;
                wing.setpos(E.Center);
                wing.x -= 2;
                float xf = (float)(Math.Cos(xt + yt));
                // Width swings between 0 and 1 with the flap phase. For example, xf = 0 gives 0.5,
                // and 0.375 on the shrunken side.
                wing.scaleX = 0.5f + xf * 0.5f;
                wing.scaleX *= dir == -1 ? 0.75f : 1.0f;
                wing.angle = -xdif * 10 * -FP.Deg2Rad - ydif * 0.1f;
                // The first wing pivots on its left edge at mid-height (origin 0,16), and the
                // second below pivots at x 32, so the two mirror around E's centre.
                wing.origin.X = 0;
                wing.origin.Y = 16;
                wing.flip(1);
                wing.blend = null;
                wing.frame = 1;
                wing.scale = 1f;
                wing.render(T);

                wing.origin.X = 32;
                wing.setpos(E.Center);
                wing.x -= 2;
                wing.angle = -xdif * 10 * -FP.Deg2Rad + ydif * 0.1f;
                wing.flip(-1);
                wing.scaleX = 0.5f + xf * 0.5f;
                wing.scaleX *= dir == 1 ? 0.75f : 1.0f;
                wing.render(T);
                // The Spritemap is kept between calls, so scale, angle, origin and alpha are
                // restored after each pass.
                wing.scaleX = 1f;
                wing.scale = 1f;
                wing.angle = 0;
                wing.centerOrigin();
                wing.frame = 3;
                // The last pass draws frame 3 as a faint additive glow at alpha 32 over E's
                // centre.
                wing.blend = PSBlendState.LinearDodge;
                wing.x = E.cX;
                wing.y = E.cY;
                wing.color.A = 32;
                wing.render(T);
                wing.color.A = 255;
            }
        }
        #endregion

        #region Smurf
        private sealed class SmurfState
        {
            public float deltat;
            public float tsign;
            public ScriptFoe E;
            public int dir;
            public float dopuff;
            public Player p;

            public void Smurf(Entity _e)
            {
                // deltat ping-pongs between 0 and 1. It can overshoot by one step before tsign
                // flips, and if tsign is 0 the bob never moves.
                deltat += tsign * World.Elapsed;
                if (deltat > 1 || deltat < 0)
                    tsign *= -1;

                E.x += dir;
                // Adds the camera's horizontal speed, so the patrol keeps pace with a scrolling
                // view.
                E.x += (FP.GetEntity("CAM") as CameraLock).speed.X;
                E.stepmask = CollideType.none;
                E.ignore = CollideType.level;
                // Bobs 16 px in total, from 8 above startY to 8 below.
                E.y = E.startY + FP.lerp(-8, 8, Easing.circInOut(deltat));
                // dir flips once E is a full width past the camera's left edge while moving left,
                // or past the right edge while moving right. This only works as a reversal when
                // dir is ±1.
                if (((E.x < FP.GetEntity("CAM").x - E.width) && dir == -1) || ((E.x > FP.GetEntity("CAM").x + FP.width) && dir == 1))
                    dir *= -1;
                // This check runs before the growth step below, so the burst happens on the call
                // after scale reaches 1.5 with the player still within 64 px.
                if (E.img.scale >= 1.5f && FP.distance(E.x + E.levelWidth / 2, E.y + E.levelHeight / 2, p.x, p.y) < 64)
                {
                    // The player is pushed 2.5 px away from E on the x axis on each such call.
                    Scene.player.x += (FP.sign(Scene.player.x - E.x) * 2.5f);
                    if (E.HP > 0)
                    {
                        int i = 5;
                        while (i-- > 0) Scene.Emit.play(FX.Angular, FP.array(E.x, E.y, 3, 72 * i, 45), FX.SmokeSlowAnim, true);
                        E.HP = 0;
                    }
                }
                if (E.HP > 0 && FP.distance(E.x + E.levelWidth / 2, E.y + E.levelHeight / 2, p.x, p.y) < 64)
                {
                    // dopuff only grows while the player is near and is not reset here, so the
                    // swelling resumes where it stopped.
                    dopuff += World.Elapsed;
                    E.img.scale = FP.lerp(1, 1.5f, Easing.bounceInOut(dopuff));
                }
            }
        }
        #endregion

        #region Gander
        private sealed partial class GanderState
        {
            /// <summary>
            /// Shared progress for the current step. Each setup step resets it, and eased lerps
            /// read it in the 0 to 1 range.
            /// </summary>
            public float t;
            public float _t;
            public ScriptFoe E;
            public int dir;
            public Player p;
            public Vector2 spawnpos;
            public Entity k2;
            public Entity k1;
            public int index;
            public bool doemit1;
            public bool doemit2;
            public bool doemit3;
            /// <summary>
            /// Event queue for the cutscene. Impact unpauses it, and End appends the closing
            /// sequence to it.
            /// </summary>
            public SceneEventHandler se;
            public Spritemap img;
            public Spritemap drowsy;
            public bool rendermurky;
            public Image body;
            public Spritemap mask;
            public Image wing;
            public Image mouth;
            public ModelGraphic bodymodel;
            public float xdif;
            public float ydif;
            public float prevx;
            public float prevy;
            public float xt;
            public float yt;
            public Image spotlight;
            /// <summary>
            /// Counts End's spotlight frames, and is not reset in this class.
            /// </summary>
            public float vt;
            public int pausecheck;
            public string toremove;
            public bool badend;
            public bool trackplayer;
            public float particlet;
            public Entity campos;

            public void Prep()
            {
                t = 0;
            }

            public void Enter()
            {
                // FADEVOLUME fades from 1 to 0 as t goes from 0 to 1, and clamping holds it at 0
                // afterwards.
                t += World.Elapsed * c(chargemax);
                Global.FADEVOLUME = FP.lerp(1, 0, FP.clamp(t, 0, 1));
                img.frame = 1;
                Scene.BackAfterimages.Add(img, 0.15f, false);
                // Every 5 ticks dir is negated and applied as the flip, so dir must start at ±1
                // for the sprite to turn back and forth.
                if (Scene.t % 5 == 0)
                    img.flip(dir *= -1);
                // Flies from the start position to spawnpos.X at y -32, above the top of the view.
                E.Position = FP.lerp(E.StartPosition, new Vector2(spawnpos.X, -32), t);
            }

            public void Activate()
            {
                E.x = FP.GetEntity("k1").x;
                Global.FADEVOLUME = 1;
                MusicSound.Stop();
            }

            public void Land()
            {
                t = 0;
                E.StartPosition = E.Position;
            }

            public void Landing()
            {
                if (Scene.t % 5 == 0)
                {
                    img.flip(dir *= -1, -1);
                }
                if (t > 0.75f)
                {
                    img.flip(1);
                    img.frame = 2;
                }
                else
                    Scene.BackAfterimages.Add(img, 0.15f, false);
                t += World.Elapsed * c(60);
                // bounceOut reaches the ground target and rebounds before settling, 24 px above
                // the "ground" entity at k1's x.
                E.Position = FP.lerp(E.StartPosition, new Vector2(k1.x, FP.GetEntity("ground").y - 24), Easing.bounceOut(t));
                // The Playing check keeps the impact sound from restarting over itself while E is
                // low.
                if (!Sound.impactsoft.Playing && E.Position.Y >= FP.GetEntity("ground").y - E.halfHeight - 8)
                    Sound.impactsoft.Play();
            }

            public void Impact()
            {
                EndLevel(1);
                Console.WriteLine("Pause");
                se.SetPause(false);
                // Sets pausecheck to 120 right after se is unpaused.
                pausecheck = 120;
            }

            public void StepFront()
            {
                img.frame = 3;
            }

            public void StepBack()
            {
                img.frame = 0;
                Sound.footstep.Play();
            }

            public void Run()
            {
                if (Scene.t % 15 == 0)
                {
                    Sound.footstep.Play();
                    // Every 15 ticks a footstep plays and the facing alternates through dir.
                    img.flip(dir *= -1);
                }
                img.frame = 0;
            }

            public void RunRight()
            {
                img.flip(-1);
            }

            public void PrepJump()
            {
                img.frame = 3;
            }

            public void Jump()
            {
                t = 0;
                E.StartPosition = E.Position;
                Sound.jump.Play();
            }

            public void Larp()
            {
                // Holds the player in its idle pose, one frame past the current character's
                // offset, while the jump plays.
                p.img.frame = Global.CurChar.Offset + 1;
                p.state = Act.idle;
                img.frame = 4;
                t += World.Elapsed * c(120);
                // backOut overshoots k1's position slightly before settling on it.
                E.Position = FP.lerp(E.StartPosition, k1.Position, Easing.backOut(t));
            }

            public void Jumped()
            {
                doemit3 = true;
            }

            public void EnterDreamscape()
            {
                t = 0;
            }

            public void DreamSlide()
            {
                t += World.Elapsed;
                if (Scene.t % 5 == 0)
                {
                    Sound.twinkle.Play();
                }
            }

            public void DreamSlideOver()
            {
                Global.WhiteFlash = new Vector2(1, 0.025f);
                Scene.DoShake = new Vector3(3, 3, 900);
                doemit3 = false;
                doemit1 = true;
                rendermurky = true;
                img.visible = false;
            }

            public void Swoop()
            {
                t = _t = 0;
                E.StartPosition = E.Position;
                Sound.dash.Play();
            }

            public void Swooping()
            {
                if (!Sound.flight.Playing)
                    Sound.flight.Play();
                // Volume falls linearly with distance: full at 0 px, 0.5 at 160 px and silent from
                // 320 px on.
                Sound.flight.Volume = 1 - FP.clamp(FP.distance(p.Position, E.Position) / 320, 0, 1);
                t += World.Elapsed * 2;
                // index and t are passed by reference along k1's path at 2 units of t per second
                // of elapsed time, so Tween can update them between calls.
                E.Position = PathLine.Tween(ref k1.Pathline, ref index, ref t, PathOption.None);
            }

            public void Terror()
            {
                trackplayer = true;
            }

            public void LightUpTheNight()
            {
                // Each updated entity labelled toremove gets two warnings, 32 px in from its left
                // and right ends.
                FP.world._update.Where(e => e.label == toremove).ToList().ForEach(m =>
                {
                    EntityScripts.Warn(m.x + m.levelWidth - 32, m.y, 90, 16, true, true, false);
                    EntityScripts.Warn(m.x + 32, m.y, 90, 16, true, true, false);
                });
            }

            public void NoWayOut()
            {
                // The query is turned into a list before SealOff runs on each matching entity.
                List<Entity> tt = FP.world._update.Where(e => e.label == toremove).ToList();
                tt.ForEach(SealOff);
            }

            public void SendTheKeyHome()
            {
                t = 0;
                p.StartPosition = p.Position;
            }

            public void Warping1()
            {
                t += World.Elapsed * c(60);
                // Pulls the player to the first node of k2's path with quintOut, spinning two full
                // turns as t goes from 0 to 1.
                p.Position = FP.lerp(p.StartPosition, k2.Pathline.nodes[0], Easing.quintOut(t));
                p.img.angle = t * 360 * 2 * -FP.Deg2Rad;
            }

            public void Sayonara()
            {
                t = 0;
                p.StartPosition = p.Position;
            }

            public void Warping2()
            {
                t += World.Elapsed * c(90);
                // Drops the player 128 px below its start with quintIn, with the same two-turn
                // spin.
                p.Position = FP.lerp(p.StartPosition, p.StartPosition + new Vector2(0, 128), Easing.quintIn(t));
                p.img.angle = t * 360 * 2 * -FP.Deg2Rad;
            }

            public void End()
            {
                // The normal ending queues a staged sequence on se: Drowsy's arrival, its strike,
                // the player's flight along k2's path, a camera drift, control reset and the menu.
                // The bad ending only waits 120 before changing level.
                if (!badend)
                {
                    se.AddList(Events.Wait(60), Events.EasyEvent(300, () =>
                    {
                        t = 0;
                        // Drowsy starts above the view, 64 px left of the player.
                        spawnpos.X = drowsy.x = p.x - 64;
                        spawnpos.Y = drowsy.y = -32;
                    }, () =>
                    {
                        spotlight.x = drowsy.x;
                        spotlight.y = 0;
                        vt++;
                        if (vt < 60)
                        {
                            // For the first 60 frames the spotlight is hidden whenever vt is a
                            // multiple of 5, which makes it flicker. After that it stays on.
                            spotlight.visible = vt % 5 == 0 ? false : true;
                        }
                        else
                            spotlight.visible = true;
                        // cos of t times 3600 degrees gives ten turns as t runs from 0 to 1. The
                        // sign sets the flip and the absolute value the width, which makes Drowsy
                        // spin.
                        float xf = (float)Math.Cos(t * 360f * 10 * -FP.Deg2Rad);
                        t += World.Elapsed * c(300);
                        drowsy.frame = 1;
                        drowsy.flip(FP.sign(xf));
                        drowsy.scaleX = Math.Abs(xf);
                        drowsy.x = spawnpos.X;
                        // quadIn descends slowly at first and ends 16 px above the player.
                        drowsy.y = FP.lerp(spawnpos.Y, p.y - 16, Easing.quadIn(t));
                    }), Events.Wait(60), Events.EasyEvent(60, () =>
                    {
                        t = 0;
                        spawnpos.X = drowsy.x;
                        spawnpos.Y = drowsy.y;
                        Scene.Emit.play(FX.Slash, FP.array(drowsy.x, drowsy.y), FX.StrangeMatterAnim);
                        Sound.impactheavy.Play();
                    }, () =>
                    {
                        t += World.Elapsed * c(60);
                        drowsy.frame = 2;
                        drowsy.flip(1);
                        // backIn and backInOut pull back briefly before lunging onto the player.
                        drowsy.x = FP.lerp(spawnpos.X, p.x, Easing.backIn(t));
                        drowsy.y = FP.lerp(spawnpos.Y, p.y, Easing.backInOut(t));
                    }, () =>
                    {
                        // A 48x48 LiteEntity labelled DROWSY is placed at Gander's centre when the
                        // strike ends.
                        LiteEntity e = new LiteEntity(E.x + E.halfWidth, E.y + E.halfHeight);
                        e.label = "DROWSY";
                        e.levelWidth = 48;
                        e.levelHeight = 48;
                        FP.world.add(e);
                        drowsy.visible = false;
                        Global.WhiteFlash = new Vector2(1, 0.025f);
                        Scene.DoShake = new Vector3(3, 3, 60);
                    }), Events.EasyEvent(120, () =>
                    {
                        t = 0;
                        spawnpos = p.Position;
                        p.hover = true;
                        doemit2 = true;
                    }, () =>
                    {
                        if (!Sound.flight.Playing)
                            Sound.flight.Play();
                        Sound.flight.Volume = 1 - FP.clamp(FP.distance(p.Position, spawnpos) / 320, 0, 1);
                        t += World.Elapsed * c(120);
                        // The player, now hovering, eases from where it stood to the first node of
                        // k2's path.
                        p.Position = FP.lerp(spawnpos, k2.Pathline.nodes[0], Easing.backInOut(t));
                    }), Events.EasyEvent((k2.Pathline.nodes.Length - 1) * 60 / 2, () =>
                    {
                        t = _t = 0;
                        spawnpos = p.Position;

                        index = 0;
                    }, () =>
                    {

                        if (!Sound.flight.Playing)
                            Sound.flight.Play();
                        Sound.flight.Volume = 1 - FP.clamp(FP.distance(p.Position, spawnpos) / 320, 0, 1);
                        _t++;
                        t += World.Elapsed * 2;
                        // _t counts calls in this stage, and on the 100th a cutscene camera toggle
                        // is queued ahead of the remaining events.
                        if (_t == 100)
                            se.AddListBefore(Events.ToggleCam(CameraState.Cutscene));
                        p.Position = PathLine.Tween(ref k2.Pathline, ref index, ref t, PathOption.None);
                    }), Events.EasyEvent(60, null, () =>
                    {
                        // Drifts the camera right by 0.1 px per tick, 6 px over the 60 ticks.
                        Game1.cam.Pos = new Vector2(Game1.cam.Pos.X + 0.1f, Game1.cam.Pos.Y);
                    }), Events.ToggleControls(ControlState.defaultstate), Events.EasyEvent(60, null, null, () =>
                    {
                        // Both mode branches go to the menus level at level select, and HP is
                        // refilled to its maximum.
                        if (Global.Mode == GameMode.LevelSelect)
                        {
                            Global.MenuIndex = MenuState.levelselect;
                            Scene.GotoLevel("menus");
                        }
                        else
                        {
                            Global.MenuIndex = MenuState.levelselect;
                            Scene.GotoLevel("menus");
                        }
                        Global.HP = Global.MAXHP;
                    }));
                }
                else
                {
                    se.AddList(Events.EasyEvent(120, null, null, () =>
                     {
                         // In level select mode the bad ending returns to the menus. Otherwise it
                         // goes to the cutscenes level with no menu index.
                         if (Global.Mode == GameMode.LevelSelect)
                         {
                             Global.MenuIndex = MenuState.levelselect;
                             Scene.GotoLevel("menus");
                         }
                         else
                         {
                             Global.MenuIndex = MenuState.none;
                             Scene.GotoLevel("cutscenes");
                         }
                     }));
                }
            }
        }
        #endregion

    }
}
