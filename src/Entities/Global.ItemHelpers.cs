/*
 * Per-frame behaviour for several of Global's item projectiles. Each nested class holds one
 * projectile's state, and its Update(Bullet) or Render(SpriteBatch) is run against a Bullet;
 * BeamLauncher shows such methods being wrapped in Bullet.Action delegates. The classes coordinate
 * through shared statics: Global.HP, Hammer, CLOCK, c and TimeSlow, Scene.timeStop, Scene.player,
 * and the frame counter Scene.t. Several classes hit enemies the same way: they collide with
 * CollideType.hazard, call GetHit, and then rearm interrupted from interruptmax.
 */
namespace NowherePatrol.Entities
{
    using Engine;
    using Engine.graphics;
    using Engine.masks;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class Global : Entity
    {
        private sealed partial class RiftCastPiece
        {
            internal sealed partial class RiftCastPieceState
            {
                /// <summary>
                /// Draws one rift piece as a two-phase open-then-close animation driven by t. While
                /// t is in [0,1), scaleY bounces up to finaly. While t is in [1,2), scaleX bounces
                /// from basex to finalx. At t = 2 both scales jitter. Once the bullet's age passes
                /// its limit, sign becomes -1, t runs back down, and the bullet is destroyed when t
                /// drops below 0.
                /// </summary>
                public void Render(SpriteBatch T)
                {
                    // The lifetime grows with size. For example, size 2 flips to closing once
                    // bul.t exceeds 45 + 30 = 75.
                    if (bul.t > 45f + 15f * data.size)
                        sign = -1f;
                    // The piece still renders on the frame it is destroyed.
                    if (t < 0f)
                        bul.destroy();
                    if (t < 1f)
                    {
                        scaleY = FP.lerp(0f, data.finaly, Easing.bounceOut(t));
                        // Opening advances t at 32 per unit of World.Elapsed and closing at 3, so
                        // the rift snaps open roughly ten times faster than it folds shut.
                        t += World.Elapsed * (sign == 1f ? 32 : 3) * sign;
                    }
                    else
                    {
                        if (t < 2f)
                            t += World.Elapsed * (sign == 1f ? 16 : 2) * sign;
                        else
                            t = 2f;
                        // With sign -1, t would otherwise stay pinned at 2 by the else branch
                        // above. This nudges t just below 2 so the t < 2 branch takes over the
                        // shrink on the next frame.
                        if (sign == -1f && t == 2f)
                            t += World.Elapsed * 2f * sign;
                        // t - 1 maps the second phase [1,2] onto the easing's [0,1] input.
                        scaleX = FP.lerp(data.basex, data.finalx, Easing.bounceIn(t - 1f));
                    }
                    if (t >= 2f)
                    {
                        // Each frame independently picks one of three offsets for each axis, so a
                        // fully open rift wobbles instead of sitting still.
                        scaleX = data.finalx + FP.choose<float>(new float[] { 0.1f, -0.1f, 0.05f });
                        scaleY = data.finaly + FP.choose<float>(new float[] { 0.1f, -0.1f, 0.05f });
                    }
                    // The rift hides for one frame in every 16. The offset piece._i keeps several
                    // rifts from blinking together.
                    data.rift.visible = (Scene.t + piece._i) % 16 != 0;
                    // The mask shader samples with linear wrap. Both samplers are put back to
                    // point wrap after the rift draws, so the following draws are unaffected.
                    Game1.gd.SamplerStates[0] = SamplerState.LinearWrap;
                    Game1.gd.SamplerStates[1] = SamplerState.LinearWrap;
                    Global.BlackMask.Parameters["MaskTexture"].SetValue(Global.INK_TEXTURE);
                    Global.BlackMask.Parameters["texdistort"].SetValue(new Vector2(0.5f, 0.5f));
                    // The offset o shifts each piece's ink scroll so that pieces do not distort in
                    // lockstep.
                    Global.BlackMask.Parameters["time"].SetValue(new Vector2((Scene.t + o) * 0.025f));
                    data.rift.x = bul.x;
                    data.rift.y = bul.y;
                    // Each piece index shrinks the rift by 0.01 (for example _i = 5 gives 0.05
                    // smaller), and Max stops the scale going negative while it is closing.
                    data.rift.scaleX = System.Math.Max(0f, scaleX - FP.clamp(piece._i * 0.01f, 0f, 1f));
                    data.rift.scaleY = System.Math.Max(0f, scaleY - FP.clamp(piece._i * 0.01f, 0f, 1f));
                    data.rift.angle = angle;
                    data.rift.blend = null;
                    data.rift.render(T);
                    Game1.gd.SamplerStates[0] = SamplerState.PointWrap;
                    Game1.gd.SamplerStates[1] = SamplerState.PointWrap;
                }
            }
        }

        private sealed class PotionDrop
        {
            public Image image;
            public float speed;

            /// <summary>
            /// Makes the drop pulse, bleeds off its drift, and turns into one HP when the player
            /// touches it.
            /// </summary>
            public void Update(Bullet b)
            {
                // The result is |sin(b.t)| * speed * 10 / 25 + speed. With speed 0.5 the scale
                // swings between 0.5 and 0.7.
                image.scale = (float) System.Math.Abs(System.Math.Sin(b.t) * (speed * 10f) / 25d);
                image.scale += speed;
                // Each update moves both velocity components 0.1 toward zero, so a drop launched
                // at 3 stops after 30 updates.
                b.spd.X = FP.approach(b.spd.X, 0f, 0.1f);
                b.spd.Y = FP.approach(b.spd.Y, 0f, 0.1f);
                if (b.collide(CollideType.player, b.x, b.y) != null)
                {
                    // The drop is destroyed in the same update that grants the HP, so it can only
                    // be collected once.
                    Global.HP++;
                    b.destroy();
                }
            }
        }

        private sealed class ShieldOrb
        {
            public Player p;
            public Image image;

            /// <summary>
            /// Circles the player at radius 32, advancing one degree per update, so a full lap
            /// takes 360 updates. Both coordinates approach their target by at most 3 per update,
            /// so the orb trails behind a fast-moving player. The degree-to-radian factor is
            /// negated, which reverses the direction of travel.
            /// </summary>
            public void Update(Bullet b)
            {
                image.angle += 0.05f;
                b.angle++;
                b.x = FP.approach(b.x, p.x + (float) System.Math.Sin(b.angle * -0.017453292f) * 32f, 3f);
                b.y = FP.approach(b.y, p.y + (float) System.Math.Cos(b.angle * -0.017453292f) * 32f, 3f);
            }
        }

        private sealed class ClockItem
        {
            public bool focus;
            public float TimeStopT;
            public float GrayT;
            public Image i;
            public Image hand;
            public Image face;
            public float t;
            public int tickamount;
            public Bullet bullet;
            public float _t;
            public float ts;
            public ShaderArg s;

            public void Update(Bullet b)
            {
                // t counts updates. With tickamount 30, ticks play at t = 0, 30, 60 with pitch
                // alternating 0.25, -0.25, 0.25. If tickamount is 0, the float remainder is NaN
                // and no tick plays.
                if (t % tickamount == 0f)
                {
                    Sound.ticktock.Pitch = t % (tickamount * 2) == 0f ? 0.25f : -0.25f;
                    Sound.ticktock.Play();
                }
                t++;
                i.scaleX = 1f + (float) System.Math.Cos(GrayT) * 0.05f;
                i.scaleY = 1f + (float) System.Math.Sin(GrayT) * 0.05f;
                // The stop timer's share of TimeStopDuration is mapped onto 0–360 degrees and
                // offset by UP. The hand moves halfway to that angle each update. While Global.c
                // is null, the hand keeps its last angle.
                if (Global.c != null)
                    hand.angle = FP.lerp(hand.angle, (FP.lerp(0f, 360f, (float) (Global.c.timer * 60f) / Global.TimeStopDuration) + UP) * -0.017453292f, 0.5f);
                if (focus)
                {
                    // Focus mode clears shootable hazard bullets within 128 of the player. The
                    // matches are copied into a list first, so the destroy calls run after the
                    // LINQ scan over _update has finished.
                    List<Entity> list = FP.world._update.Where(e => e is Bullet && e.type == CollideType.bullethazard &&
                        ((Bullet) e).shootable && e.distanceFrom(Scene.player) < 128f).ToList();
                    for (int index = 0; index < list.Count; index++)
                    {
                        // Each cleared bullet leaves a heal at its own position.
                        EntityScripts.Heal(FP.array(new float[] { list[index].x, list[index].y }));
                        list[index].destroy();
                    }
                }
                hand.update();
                hand.x = b.x;
                hand.y = b.y;
                // The clock eases 10% per update toward a point 20 behind the player's facing and
                // 16 above, bobbing by up to 4 on each axis as GrayT changes.
                b.x = FP.lerp(b.x, Scene.player.x - Player.direction.X * 20f + (float) System.Math.Sin(GrayT * 1f) * 4f, 0.1f);
                b.y = FP.lerp(b.y, Scene.player.y - 16f + (float) System.Math.Cos(GrayT * 1f) * 4f, 0.1f);
                i.visible = true;
                // This runs whenever time is not stopped, or during a stop until t reaches 30
                // updates before TimeStopDuration. Otherwise the else branch eases GrayT toward
                // -0.25, which shrinks the gray radius over those last frames.
                if (t < Global.TimeStopDuration - 30 && Scene.timeStop || !Scene.timeStop)
                {
                    // In focus mode, TimeStopT cycles through [0,4). Otherwise it climbs 0.1 per
                    // update and is clamped at 10.
                    TimeStopT += focus ? 0.05f : 0.1f;
                    if (focus)
                        TimeStopT %= 4f;
                    else
                        TimeStopT = FP.clamp(TimeStopT, 0f, 10f);
                    // Outside focus, TimeStopT passes 2 after 21 updates, and from then on GrayT
                    // grows by 0.08 per update, widening the shader's gray radius.
                    if (TimeStopT > 2f)
                    {
                        if (!focus)
                            GrayT += 0.08f;
                    }
                    if (TimeStopT >= 60f)
                    {
                        b.destroy();
                        Global.CLOCK = null;
                    }
                }
                else
                    GrayT = FP.lerp(GrayT, -0.25f, 0.2f);
                if (b.property.reset == true)
                    b.property.reset = false;
            }

            /// <summary>
            /// _t reaches 1 after 20 renders, and over that span the face scale bounces from 0 to
            /// 2. In focus mode, ts ramps with World.Elapsed and eases Game1.TimeScale from 0.25
            /// back toward 1.
            /// </summary>
            public void Render(SpriteBatch T)
            {
                if (_t < 1f)
                    _t += 0.05f;
                if (ts < 1f)
                    ts += World.Elapsed;
                if (focus)
                    Game1.TimeScale = FP.lerp(0.25f, 1f, ts);
                face.blend = PSBlendState.Screen;
                face.scale = FP.lerp(0f, 2f, Easing.bounceInOut(_t));
                face.x = bullet.x;
                face.y = bullet.y;
            }

            /// <summary>
            /// Sets up the Lighting technique. The time value is sin(TimeStopT * 0.125) + 0.25,
            /// clamped to [0.25, 1]; for TimeStopT = 4 that is about 0.73. centerCoord is the
            /// player's screen position divided by the screen size, giving 0–1 coordinates.
            /// </summary>
            public object ApplyShader(Effect ef)
            {
                ef.CurrentTechnique = ef.Techniques["Lighting"];
                float phase = TimeStopT * 0.5f;
                float floor = 0.25f;
                ef.Parameters["time"].SetValue(MathHelper.Clamp((float) System.Math.Sin(phase * 0.25f) + floor, floor, 1f));
                ef.Parameters["centerCoord"].SetValue((Scene.player.Position - Game1.cam.UnCentered) / new Vector2(Game1.WIDTH, Game1.HEIGHT));
                ef.Parameters["GrayRadius"].SetValue(GrayT);
                return null;
            }

            /// <summary>
            /// Tears down an active time stop. It restores TimeScale, clears TimeSlow and the
            /// hammer, removes the clock's shader argument, ends Scene.timeStop, destroys the clock
            /// bullet, and nulls both the c and CLOCK statics. It also sets the player's hurt to 96
            /// and World.exclude to 1000.
            /// </summary>
            public void Reset()
            {
                Scene.player.hurt = 96f;
                Game1.TimeScale = 1f;
                Global.TimeSlow = false;
                Global.Hammer = null;
                Game1.Shader.Remove(s);
                Scene.timeStop = false;
                bullet.destroy();
                Global.c = null;
                Global.CLOCK = null;
                World.exclude = 1000;
            }
        }

        private sealed class HammerSwing
        {
            public Vector2 dir;
            public float _ldir;
            public Image img;
            public float prevfinx;
            public float prevfiny;
            public float startx;
            public float starty;
            public float life;
            public float angle;
            public float _t;
            public int d;
            public Player p;
            public float prevx;
            public float prevy;
            public float xdif;
            public bool followplayer;
            public bool stuck;
            public float stickfactor;
            public bool phasethrough;
            public float spin;
            public float radx;
            public float rady;
            public float ellipseAngle;
            public float finalx;
            public float finaly;
            public float dmgmodifier;
            public Entity stuckent;
            public Vector2 relative;
            public Bullet bul;
            public float amnt;

            /// <summary>
            /// Drives a hammer in one of two modes. With followplayer set, _t sweeps angle from 0
            /// to LEFT and the hammer traces a rotated ellipse around startx/starty. Without it,
            /// the hammer flies along dir until Stick pins it to the entity it hit. It is destroyed
            /// when _t reaches 1 or life runs out.
            /// </summary>
            public void Update(Bullet b)
            {
                if (followplayer)
                    startx = p.x;
                prevx = b.x;
                prevy = b.y;
                xdif = b.x - prevx;
                // Between 45 and 135 degrees the swing is slow: _t advances 0.015, or 0.008 while
                // shoot is held. Each held update also multiplies dmgmodifier by 1.07, so ten held
                // updates give about 1.97 times the damage.
                int margin = 45;
                // During a time stop, the swing keeps advancing only while priority is positive.
                // priority drops by one each update, so the hammer gets as many moving updates as
                // its starting priority.
                if (b.priority > 0 && Scene.timeStop || !Scene.timeStop)
                {
                    if (angle > margin && angle < 180 - margin)
                    {
                        _t += 0.015f;
                        if (Controls.CheckShoot())
                        {
                            _t -= 0.007f;
                            dmgmodifier *= 1.07f;
                        }
                    }
                    else
                    {
                        spin = FP.lerp(spin, 0f, 0.75f);
                        life--;
                        if (followplayer)
                            _t += 0.04f;
                        else
                            _t += Scene.timeStop ? 0.04f : 0.01f;
                    }
                    // Time slow adds a flat 0.01 per update on top of the phase rate.
                    _t += Global.TimeSlow ? 0.01f : 0f;
                    if (_t > 0.05)
                        b.visible = true;
                    if (_t > 1f)
                        _t = 1f;
                    // quadIn makes the sweep start slowly and accelerate. For example, _t = 0.5
                    // gives a quarter of LEFT, assuming the usual squared ease.
                    angle = FP.lerp(0f, LEFT, Easing.quadIn(_t));
                    // Horizontal throws flip the sprite vertically once the sweep passes UP, so
                    // the head stays on the correct side.
                    if (angle > UP && dir.Y == 0f)
                        img.flip(1, -(int) dir.X);
                }
                else
                    b.visible = true;
                if (_t < 1f)
                {
                    if (followplayer)
                    {
                        // d picks the swing shape. Cases 4 and 6 trace a flat ellipse (radx 96,
                        // plus 48 in time slow and 32 while hovering; rady 4), with 6 mirroring
                        // the direction. Cases 8 and 2 use a squashed lobe shifted by fixed degree
                        // offsets.
                        switch (d)
                        {
                            case 6:
                            case 4:
                                radx = 96 + (Global.TimeSlow ? 48 : 0);
                                rady = 4f;
                                radx += p.hover ? 32 : 0;
                                b.x = (float) System.Math.Sin(angle * (d == 6 ? -1 : 1) * -0.017453292f) * radx;
                                b.y = (float) System.Math.Cos(angle * (d == 6 ? -1 : 1) * -0.017453292f) * rady;
                                break;
                            case 8:
                                radx = 64f;
                                rady = 48 + (Global.TimeSlow ? 32 : 0);
                                rady += p.hover ? 32 : 0;
                                b.x = (float) System.Math.Sin(-(angle + 25f) * _ldir * -0.017453292f) * ((float) System.Math.Cos(-(angle / 2f) * _ldir * -0.017453292f) / 2f) * radx;
                                b.y = (float) System.Math.Cos(-(angle + 50f) * (d == 6 ? -1 : 1) * -0.017453292f) * rady - 32f;
                                break;
                            case 2:
                                radx = 64f;
                                rady = 64f;
                                b.x = (float) System.Math.Sin(-(angle + 25f) * _ldir * -0.017453292f) * ((float) System.Math.Cos(-(angle / 2f) * _ldir * -0.017453292f) / 2f) * radx;
                                b.y = (float) System.Math.Cos((angle - 64f) * (d == 6 ? -1 : 1) * -0.017453292f) * rady;
                                break;
                        }
                        prevfinx = finalx;
                        prevfiny = finaly;
                        // Rotates the local offset by ellipseAngle in radians and then adds the
                        // start point. The previous rotated offset is kept so Render can aim the
                        // sprite along the motion.
                        finalx = b.x * (float) System.Math.Cos(ellipseAngle) - b.y * (float) System.Math.Sin(ellipseAngle);
                        finaly = b.x * (float) System.Math.Sin(ellipseAngle) + b.y * (float) System.Math.Cos(ellipseAngle);
                        b.x = finalx + startx;
                        b.y = finaly + starty;
                    }
                    else if (!stuck)
                    {
                        radx = 32f;
                        rady = 32f;
                        // A thrown hammer's velocity eases 3% per update toward dir * 32.
                        // Phase-through hammers ignore all collision; the others collide with
                        // level and breakable layers.
                        b.spd.X = FP.lerp(b.spd.X, dir.X * 32f, 0.03f);
                        b.spd.Y = FP.lerp(b.spd.Y, dir.Y * 32f, 0.03f);
                        b._step = phasethrough ? CollideType.none : CollideType.level | CollideType.breakable;
                    }
                    else
                    {
                        if (phasethrough)
                            stuck = false;
                        if (!p.hover)
                            b.Position = b.StartPosition + (stuckent.Position - relative);
                        b.layer = -2;
                        b.spd = FP.lerp(b.spd, Vector2.Zero, 0.5f + stickfactor);
                        b._step = CollideType.none;
                    }
                }
                else
                {
                    b.destroy();
                    // The static is cleared only if it still refers to this bullet, so a newer
                    // hammer stays registered.
                    if (Global.Hammer == b)
                        Global.Hammer = null;
                    life--;
                    if (FP.distance(b.x, b.y, p.x, p.y) < 16f)
                    {
                        b.destroy();
                        if (Global.Hammer == b)
                            Global.Hammer = null;
                    }
                }
                if (life <= 0f)
                {
                    b.destroy();
                    if (Global.Hammer == b)
                        Global.Hammer = null;
                }
                b.priority--;
                // A stuck hammer deals damage proportional to its HP. Otherwise damage is 0.00055
                // scaled by the charge multiplier built up while shoot was held.
                b.DMG = stuck ? b.HP * 6e-05f : 0.00055f * dmgmodifier;
                // It hurts the foe it overlaps, once every interruptmax frames (interrupted counts
                // down in Bullet.update).
                Enemy e = b.collide(CollideType.hazard, b.x, b.y) as Enemy;
                if (e != null && !e.IGNOREBULLETS && b.interrupted <= 0)
                {
                    e.GetHit(b);
                    b.interrupted = b.interruptmax;
                }
            }

            /// <summary>
            /// Pins a thrown hammer to the entity it touched by recording both that entity's
            /// position and the hammer's own. Update then moves the hammer by the host's
            /// displacement since this moment. Player-following swings ignore the call.
            /// </summary>
            public void Stick()
            {
                if (!followplayer)
                {
                    relative = bul.other.Position;
                    bul.StartPosition = bul.Position;
                    stuckent = bul.other;
                    stuck = true;
                }
            }

            /// <summary>
            /// The sprite is drawn before its scale, shader and angle are updated, so those changes
            /// show on the next frame. It flashes on every tenth frame. amnt decays by 20% every
            /// fifth frame outside a time stop.
            /// </summary>
            public void Render(SpriteBatch T)
            {
                if (Scene.t % 5 == 0 && !Scene.timeStop)
                    amnt *= 0.8f;
                img.render(T);
                img.scale = 0.8f;
                img.shader = Scene.t % 10 == 0 ? Enemy.flash : null;
                img.angle -= spin * -0.017453292f;
                if (followplayer)
                    img.angle = FP.lerp(img.angle, FP.angle(prevfinx, prevfiny, finalx, finaly) * -0.017453292f, 0.5f) + spin * -0.017453292f;
                else
                    img.angle = FP.angle(0f, 0f, dir.X, dir.Y) * -0.017453292f;
                img.x = bul.x;
                img.y = bul.y;
            }
        }

        /// <summary>
        /// A reference passed to Shard instances. Shard.Update reads amount and stops spinning when
        /// it is 1.
        /// </summary>
        private sealed class ShardCount
        {
            public int amount;
        }

        private sealed class Shard
        {
            public ShardCount count;
            public int i;
            public Animation img;
            public float spawn;
            public float speed;
            public float otherAngle;
            public float dir;
            public bool stuck;
            public int vanishing;
            public float dcos;
            public float dsin;
            public bool fall;
            public Image spinimg;
            public float spinmagnitude;
            public bool stoppedbullet;
            public Bullet bullet;
            public int of;

            /// <summary>
            /// Runs in two phases. For the first spawn updates, the shard slides back along its
            /// stored direction on layer 4. After that it steers toward otherAngle with decaying
            /// speed and collides as an attack. A vanishing counter then ends it: with limit 15 it
            /// blinks from 15 and is destroyed at 23.
            /// </summary>
            public void Update(Bullet b)
            {
                img.x = b.x;
                img.y = b.y;
                img.angle = b.angle;
                spawn--;
                if (spawn > 0f)
                {
                    b.layer = 4;
                    b.x -= dcos;
                    b.y -= dsin;
                }
                if (spawn <= 0f && !stuck)
                {
                    // Shard 1 slows at 10% per update and the others at 20%, so shard 1 travels
                    // farther.
                    speed = MathHelper.Lerp(speed, 0f, i == 1 ? 0.1f : 0.2f);
                    // The mask is only added once spawning ends, so the shard cannot collide while
                    // it slides out.
                    if (b.mask == null)
                        b.mask = new Circle(8, -8, -8);
                    b.layer = -4;
                    if (count.amount == 1)
                        spinmagnitude = FP.lerp(spinmagnitude, 0f, 0.1f);
                    // angle moves 57.5% toward otherAngle each update. otherAngle is in radians,
                    // as its Cos/Sin use shows.
                    b.angle = FP.lerp(b.angle, otherAngle, 0.575f);
                    dcos = (float) System.Math.Cos(otherAngle);
                    dsin = (float) System.Math.Sin(otherAngle);
                    // A falling shard keeps only a vertical speed of 5 * dir * sin(otherAngle).
                    if (!fall)
                    {
                        b.spd.X = dcos * speed;
                        b.spd.Y = dsin * speed;
                    }
                    else
                        b.spd.Y = dsin * 5f * dir;
                    b.priority--;
                }
                if (spawn <= 0f)
                {
                    b.type = CollideType.attack;
                    b.ignore = CollideType.jumpthrough;
                    b._step = CollideType.level;
                }
                b.maxslopedepth = -1;
                // Time stops freeze the vanish countdown, so shards hang in place until time
                // resumes.
                if (!Scene.timeStop)
                    vanishing++;
                int limit = stoppedbullet ? 30 : 15;
                if (vanishing >= limit)
                {
                    img.visible = vanishing % 3 == 0;
                    if (vanishing >= limit * 1.5)
                        b.destroy();
                }
                // priority only drops in the movement branch. Until it reaches 1, the spinning
                // image is shown and img is hidden; after that, the graphic is dropped and img
                // takes over, blinking once it is vanishing.
                if (b.priority <= 1)
                {
                    b.graphic = null;
                    img.visible = vanishing < limit || vanishing % 3 == 0;
                }
                else
                {
                    // Turns the spin image a quarter turn clockwise each update.
                    spinimg.angle += -1.5707964f;
                    spinimg.x = b.x;
                    spinimg.y = b.y;
                    img.visible = false;
                }
                // A shard hurts the foe it overlaps, once every interruptmax frames (interrupted
                // counts down in Bullet.update).
                Enemy e = b.collide(CollideType.hazard, b.x, b.y) as Enemy;
                if (e != null && !e.IGNOREBULLETS && b.interrupted <= 0)
                {
                    e.GetHit(b);
                    b.interrupted = b.interruptmax;
                }
            }

            /// <summary>
            /// Acts only once spawn has reached -5, which is at least five updates after spawning
            /// ends. It hits a breakable block twice unless the block's blocktype is 1, then
            /// destroys and stops the shard. Setting spawn to -4 makes any further Hit calls before
            /// the next Update do nothing.
            /// </summary>
            public void Hit()
            {
                if (spawn <= -5f)
                {
                    BreakableBlock block = bullet.other as BreakableBlock;
                    if (block != null && block.blocktype != 1)
                    {
                        block.gethit(bullet);
                        block.gethit(bullet);
                        block.update();
                    }
                    spawn = -4f;
                    bullet.destroy();
                    bullet.spd.X = 0f;
                    bullet.spd.Y = 0f;
                }
            }

            public void Render(SpriteBatch T)
            {
                // of staggers the flash frame so shards do not all flash together.
                img.shader = (Scene.t + of) % 10 == 0 ? Enemy.flash : null;
                img.render(T);
            }
        }

        private sealed class Familiar
        {
            public Player p;
            public TrailGraphicEntity image;
            public float radius;
            public float speed;
            public bool locked;

            /// <summary>
            /// While locked, the familiar orbits just up-left of the player. Pressing item frees it
            /// to circle the release point, with its radius easing out to 96 while it loses 1/9 HP
            /// per update. It damages any enemy it touches each update unless b.interrupt is set.
            /// </summary>
            public void Update(Bullet b)
            {
                image.x = b.x;
                image.y = b.y;
                b.type = CollideType.rift;
                if (Scene.timeStop)
                    image.priority = b.priority--;
                if (!Scene.timeStop && b.priority <= 0)
                    b.priority = 60;
                if (Controls.PressedItem() && locked)
                {
                    Sound.familiarrelease.ForcePlay = false;
                    Sound.familiarrelease.Play();
                    b.startX = p.x;
                    b.startY = p.y;
                    locked = false;
                    image.stretch = 2;
                }
                if (locked)
                {
                    // The locked orbit is a 32 by 28 ellipse, widened to 40 by 35 in a time stop,
                    // centred 10 left of and 8 above the player. Each coordinate moves at most 8
                    // per update.
                    b.x = FP.approach(b.x, p.x - 10f + (float) System.Math.Sin(b.angle * -0.017453292f) * (Scene.timeStop ? 40f : 32f), 8f);
                    b.y = FP.approach(b.y, p.y - 8f + (float) System.Math.Cos(b.angle * -0.017453292f) * (Scene.timeStop ? 35f : 28f), 8f);
                    // In a time stop, orbit speed scales with the remaining priority: 10 degrees
                    // at 60, easing toward 0 as priority drains.
                    b.angle += Scene.timeStop ? FP.lerp(0f, 10f, b.priority / 60f) : 10f;
                }
                else
                {
                    // After release, speed decays by 1% per update.
                    speed = FP.lerp(speed, 0f, 0.01f);
                    b.angle += speed;
                    radius = FP.lerp(radius, 96f, 0.05f);
                    b.x = FP.approach(b.x, b.startX - 10f + (float) System.Math.Sin(b.angle * -0.017453292f) * radius, 8f);
                    b.y = FP.approach(b.y, b.startY - 8f + (float) System.Math.Cos(b.angle * -0.017453292f) * radius, 8f);
                    b.HP -= 0.11111111f;
                }
                Enemy enemy = b.collide(CollideType.hazard, b.x, b.y) as Enemy;
                if (!b.interrupt && enemy != null && !enemy.IGNOREBULLETS && enemy.HP > 0f)
                {
                    // DMG is set before GetHit so the hit uses the small contact value. The else
                    // branch restores DMG to 1.
                    b.DMG = 0.0005f;
                    enemy.GetHit(b);
                }
                else
                    b.DMG = 1f;
            }
        }

        private sealed partial class BeamLauncher
        {
            public float dir;
            public bool shot;

            /// <summary>
            /// Each update wraps the bullet in a fresh LauncherBullet and applies recoil:
            /// horizontal speed is pushed 0.05 against dir and then eased 25% toward 0. The first
            /// time FP.sign of that speed differs from dir, it builds a beam and sets shot so this
            /// happens only once.
            /// </summary>
            public void Update(Bullet b)
            {
                LauncherBullet e = new LauncherBullet();
                e.b = b;
                e.b.spd.X = FP.lerp(e.b.spd.X - 0.05f * dir, 0f, 0.25f);
                if (!shot && FP.sign(e.b.spd.X) != dir)
                {
                    Beam d = new Beam();
                    d.launcherBullet = e;
                    d.launcher = this;
                    shot = true;
                    // s and s2 cut the same 48x32 strip into 16x32 frames. s2 starts at 5% width,
                    // and s shares its vertical origin. All start with zero height and additive
                    // blending, so the beam grows from nothing.
                    d.s = new Spritemap(Game1.Request<Texture2D>("graphics/entity/items_other"), new Rectangle(0, 64, 48, 32), 16, 32, null);
                    d.s2 = new Spritemap(Game1.Request<Texture2D>("graphics/entity/items_other"), new Rectangle(0, 64, 48, 32), 16, 32, null);
                    d.s2.scaleX = 0.05f;
                    d.s2.origin.Y += d.s2.height / 2f;
                    d.s.origin.Y = d.s2.origin.Y;
                    d.s.blend = d.s2.blend = BlendState.Additive;
                    d.s.scaleY = d.s2.scaleY = 0f;
                    // s3 is cloned after the origin, blend and height are set, so the end cap
                    // inherits them.
                    d.s3 = (Spritemap) d.s.Clone();
                    d.flickerSize = false;
                    d.life = 60;
                    // The updater has no graphic and only ticks the beam's 60-update life.
                    d.updater = new Bullet(e.b.x, e.b.y, null, new Bullet.Action(d.UpdateLife));
                    d.body = new Bullet(e.b.x + 32f * dir, e.b.y, d.s2, new Bullet.Action(d.UpdateBody));
                    d.body.HP = 100f;
                    d.body.type = CollideType.attack;
                    d.end = new Bullet(e.b.x + 40f * dir, e.b.y, d.s3, new Bullet.Action(d.UpdateEnd));
                    // The pieces sit at 16, 32 and 40 along dir from the launcher, and all five
                    // bullets share priority 2.
                    Bullet start = new Bullet(e.b.x + 16f * dir, e.b.y, d.s, new Bullet.Action(d.UpdateStart));
                    e.b.priority = start.priority = d.body.priority = d.end.priority = d.updater.priority = 2;
                    FP.world.add(start);
                    FP.world.add(d.body);
                    FP.world.add(d.end);
                    FP.world.add(d.updater);
                }
            }

            internal sealed class LauncherBullet
            {
                /// <summary>
                /// The launcher bullet, reached by the Beam through launcherBullet.
                /// </summary>
                public Bullet b;
            }

            internal sealed partial class Beam
            {
                public LauncherBullet launcherBullet;
                public BeamLauncher launcher;
                public Spritemap s;
                public Spritemap s2;
                public Spritemap s3;
                public bool flickerSize;
                public int life;
                public Bullet updater;
                public Bullet body;
                public Bullet end;
            }
        }
    }
}
