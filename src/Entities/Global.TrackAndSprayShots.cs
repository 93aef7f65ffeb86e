/*
 * Per-frame behaviour for two kinds of shot, held in nested helpers of Global. Ctx moves a shot
 * through three stages: a spawn stage, a flight stage where it slows and turns toward otherAngle,
 * and a timed fade. Dial moves a spray shot that bounces. Each step method gets the Bullet and
 * rewrites its speed, layer, collision and damage every frame. Dial's wall and floor callbacks act
 * on its stored dial Bullet and change the bounce, speed and gravity that sprayStep eases toward.
 */
using System;
using NowherePatrol.Engine;
using NowherePatrol.Engine.masks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using System.IO.Compression;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol.Entities
{
    public partial class Global : Entity
    {
        private sealed partial class Ctx
        {
            /// <summary>
            /// Runs once per frame. spawn drops by 1 on every call and picks the stage: above 0 the
            /// shot is held back, from 0 it flies and slows, and from -5 it collides as an attack.
            /// </summary>
            public void trackStep(Bullet b){
                img.x = b.x;
                img.y = b.y;
                percentage = speed / oldspeed;
                img.angle = b.angle;
                spawn--;
                // While spawn is positive, the shot stays on layer 4 and is stepped back by the
                // stored (dcos, dsin) each frame.
                if (spawn > 0)
                {
                    b.layer = 4;
                    b.x -= dcos;
                    b.y -= dsin;
                }
                if (spawn <= 0 && !stuck)
                {
                    // Speed moves 2.5% of the way to zero each frame, so 10 becomes 9.75. When
                    // stuck is set, this whole block is skipped and speed and heading stay frozen.
                    speed = (float)MathHelper.Lerp(speed, 0, 0.025f);
                    if (b.mask == null) b.mask = new Circle(8, -8, -8);
                    b.layer = -4;
                    if (ctx.amount == 1){spinmagnitude = FP.lerp(spinmagnitude, 0, 0.1f);}
                    // The radian angle becomes sign-flipped degrees for FP.LerpAngle and is
                    // converted back, turning 2.5% toward otherAngle per frame.
                    b.angle = FP.LerpAngle(b.angle * -57.29578f, otherAngle * -57.29578f, 0.025f) * -0.017453292f;
                    dcos = (float)Math.Cos(b.angle);
                    dsin = (float)Math.Sin(b.angle);
                    // With fall set, only vertical speed is rewritten, so horizontal speed keeps
                    // its last value.
                    if (!fall)
                    {
                        b.spd.X = dcos * speed;
                        b.spd.Y = dsin * speed;
                    }
                    else b.spd.Y = dsin * 5 * dir;
                    // priority only drops in this stage, and below it decides whether spinimg or
                    // img is shown.
                    b.priority--;
                }
                // spawn reaches -5 five frames after the flight stage begins.
                if (spawn <= -5)
                {
                    b.type = CollideType.attack;
                    b.ignore = CollideType.jumpthrough;
                    b._step = CollideType.level;
                }
                b.maxslopedepth = -1;
                // The handler is set again every frame. Before spawn reaches -5 it does nothing,
                // so early wall contact neither destroys the shot nor hits blocks.
                b.horizontalCollide = 
                    b.verticalCollide = 
                    delegate 
                    { 
                        if(spawn <= -5)
                        {
                            if(b.other is BreakableBlock) if(((BreakableBlock)b.other).blocktype != 1) ((BreakableBlock)b.other).gethit(b);
                            // Setting spawn to -4 makes any further callback before the next
                            // trackStep skip, so a block is hit once. The next decrement brings
                            // spawn back to -5.
                            spawn = -4;
                            b.destroy();
                            b.spd.X = 0;
                            b.spd.Y = 0;
                        }
                };
                if (!Scene.timeStop) vanishing++;
                int f = 90;
                // From 90 frames the image is shown only when vanishing is a multiple of 3. The
                // shot is destroyed at 135 (90 * 1.5). Scene.timeStop pauses this count.
                if (vanishing >= f)
                {
                    img.visible = vanishing % 3 == 0;
                    if (vanishing >= f*1.5) { b.destroy(); }
                }
                // At priority 1 or less, img replaces the bullet's graphic and uses the same blink
                // rule. Otherwise spinimg follows the shot and turns by -π/2 each frame.
                if (b.priority <= 1){b.graphic = null;img.visible = vanishing < f || vanishing % 3 == 0;}
                else{spinimg.angle += -1.57079633f;spinimg.x = b.x;spinimg.y=b.y;img.visible=false;}
                // Overlapping a hazard while interrupt is set wears HP toward 0 by 0.015 per
                // frame.
                if (b.touch(CollideType.hazard, b.x, b.y) && b.interrupt) b.HP = FP.approach(b.HP, 0, 0.015f);
                // Once it deals attack collision it hurts the foe it overlaps, once every
                // interruptmax frames (interrupted counts down in Bullet.update).
                Enemy e = b.type == CollideType.attack ? b.collide(CollideType.hazard, b.x, b.y) as Enemy : null;
                if (e != null && !e.IGNOREBULLETS && b.interrupted <= 0) { e.GetHit(b); b.interrupted = b.interruptmax; }
                // Damage is set again every frame, and a stopped bullet also gets a 3-frame hit
                // interval.
                if (stoppedbullet) b.interruptmax = 3;
                b.DMG = stoppedbullet ? 1/1000f : 0.0005f;
            }
            public void trackRender(SpriteBatch T){
                // The flash shader is set only when (Scene.t + of) is a multiple of 10, and
                // cleared on other frames.
                img.shader = (Scene.t + of) % 10 == 0 ? Enemy.flash : null;
                img.render(T);
            }        
        }

        /// <summary>
        /// sprayStep runs each frame on the Bullet. The wall and floor callbacks act on the stored
        /// dial Bullet.
        /// </summary>
        private sealed class Dial
        {
            public Vector2 dir;
            public Animation img;
            public float angle, secondangle;
            public float delay, spinspeed;
            public float offsetangle;
            public bool didskip, bounceback;
            public Vector2 defaultspeed;
            public float bounce, basegravity;
            public float bouncecount;
            public Bullet dial;
            public bool duplicate = false;

            public void sprayStep(Bullet b)
            {
                // Up gives 90 degrees and down gives 270; up wins if both are held. The value is
                // then converted to radians and mirrored by Player.direction.X.
                offsetangle = Input.check(Controls.up) ? 90 : Input.check(Controls.down) ? 270 : 0;
                offsetangle *= -0.0174532925f * Player.direction.X;
                delay--;
                // destroy() does not return, so the rest of this step still runs on that frame.
                if (delay <= 0 || bounce <= 0.1f || Math.Abs(defaultspeed.X) <= 0.1f || bouncecount <= 0)
                {
                    b.destroy();
                }
                // Each overlapping Enemy that does not ignore bullets is hit on every frame, with
                // no interrupted cooldown.
                Entity e = b.collide(CollideType.hazard, b.x, b.y);
                if (e != null)
                    if (e is Enemy)
                        if(!(e as Enemy).IGNOREBULLETS)
                            (e as Enemy).GetHit(b);
                b.priority--;
                // Vertical speed moves by up to 0.5 per frame toward basegravity + bounce.
                // Horizontal speed moves by 0.05 toward a quarter of defaultspeed.X.
                b.spd.Y = FP.approach(b.spd.Y, basegravity + bounce, 0.5f);
                b.spd.X = FP.approach(b.spd.X, defaultspeed.X / 4, 0.05f);
                spinspeed = FP.approach(spinspeed, 0, 0.02f);
                // Subtracting the negative factor adds spinspeed, converted to radians, to angle.
                // secondangle turns 1.5 times as fast.
                angle -= spinspeed * -0.0174532925f;
                secondangle -= spinspeed * 1.5f * -0.0174532925f;
                img.scale = 0.75f;
                // scaleY eases 10% toward 0.5 + 0.1·|vy|, so vy 5 targets 1.0. scaleX eases toward
                // 0.75 + 0.25·|vx|.
                img.scaleY = FP.lerp(img.scaleY, 0.5f + Math.Abs(b.spd.Y) * 0.1f, 0.1f);
                img.scaleX = FP.lerp(img.scaleX, 0.75f + Math.Abs(b.spd.X) * 0.25f, 0.1f);
                img.visible = true;
                b.DMG = 4.5f / 1000f;
            }
            public void onWallHit()
            {
                // The image is hidden only until sprayStep shows it again on its next call.
                img.visible = false;
                // The sound is started only when it is not already playing, so fast repeated hits
                // don't stack it.
                if (!Sound.slash.Playing) { Sound.slash.Volume = Sound.VOLUMEVERYLOW; Sound.slash.Play(); }
                dial.spd.X *= -1;
                Scene.Emit.play(FX.HitPuff, FP.array(dial.x+FP.randrange(8), dial.y+FP.randrange(8)), FX.HitPuffAnim);
                img.scaleY = 1;
            }
            /// <summary>
            /// From a starting bounce of 1, the ninth floor hit brings bounce to 0.075 (0.75^9),
            /// and sprayStep then destroys the shot.
            /// </summary>
            public void onFloorHit()
            {
                img.visible = false;
                if (!Sound.slash.Playing) { Sound.slash.Volume = Sound.VOLUMEVERYLOW; Sound.slash.Play(); }
                img.scaleY = 1;
                defaultspeed.X *= 0.8f;
                dial.spd.Y *= -1;
                bounce *= 0.75f;
                bouncecount--;
                // The flag is cleared before Global.spray is called, so one spray spawns at most
                // one extra shot.
                if(duplicate){duplicate = false;Global.spray(FP.array<float>(0, 0, -1, dial.x, dial.y));}
                // On the first floor hit only, horizontal speed is multiplied by 3, or by -3 with
                // bounceback. It is doubled again (x6) when dir.Y is -1.
                if (!didskip)
                {
                    didskip = true;
                    if (bounceback)
                    {
                        dial.spd.X *= -3 * (dir.Y != -1 ? 1 : 2);
                    }
                    else
                    {
                        dial.spd.X *= 3 * (dir.Y != -1 ? 1 : 2);
                    }
                    basegravity *= 1.5f;
                    dial.spd.Y *= 0.7f;
                    dial.HP = 5;
                }
                Scene.Emit.play(FX.HitPuff, FP.array(dial.x + FP.randrange(8), dial.y + FP.randrange(8)), FX.HitPuffAnim);
                Scene.Emit.play(FX.Slash, FP.array(dial.x + FP.randrange(8), dial.y + FP.randrange(8)), FX.SlashAnim);
            }
            public void sprayRender(SpriteBatch T)
            {
                img.angle = (float)Math.Atan2(dial.spd.Y, dial.spd.X);
                img.shader = Outline;
                Outline.Parameters["outlinecolor"].SetValue(Color.White.ToVector4());
                img.render(T);
                // Position is copied after drawing, so each draw uses the position stored by the
                // previous call.
                img.x = dial.x;
                img.y = dial.y;
            }
        }
    }
}
