/*
 * Fires a single bullet along a fixed shallow angle of π/20, starting about 64 units out on the
 * dir side and launched back against dir. amount adds no bullets: when it is 3 it sets a random
 * start delay and a start height of -40, and when it is 1 it decays spin. The bullet starts inert,
 * then becomes a slowing attack that is destroyed on wall hits after its arming delay and fades
 * out by its 53rd counted tick.
 */
using System;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;

namespace NowherePatrol.Entities
{
    public partial class Global : Entity
    {
    public static void SpawnSineBullet(float x, float y, float angle, float speed, float dir, int amount
            , bool stoppedbullet)
        {
            Image spinimg = (Image)Image.createRect(5, 3, Color.White);
            spinimg.layer = -1;

            Animation img = new Animation("Patterns_96X64", 1, 0, 0);
            img.scale = 0.5f;
            img.angle = angle * FP.d2r;
            img.origin = new Vector2(20, 20);
            img.updateframe(1);

            // With amount 3 the delay is random between 10 and 60 ticks; otherwise there is none.
            float spawn = amount == 3 ? FP.randrange(10f, 60f) : 0;

            // π/20 is 9 degrees, so cos is about 0.988 and sin about 0.156.
            float otherAngle = (FP.PI / 20);

            float dcos = (float)(Math.Cos(otherAngle));
            float dsin = (float)(Math.Sin(otherAngle));

            bool stuck = false;
            bool fall = false;
            int vanishing = 0;
            float spinmagnitude = 1f;
            int of = FP.rand(10);

            Bullet vert = new Bullet(x + dcos * 64 * dir + dcos, (amount == 3 ? -40 : y) + dsin * 64 * dir + dsin, null, 1, 4, false);
            vert.angle = angle * FP.d2r;
            img.Animate = false;

            // Hitbox is 64 tall and 80 times img.scaleX wide, centred on the bullet.
            vert.mask = Polygon.Square(img.scaleX * 80, 64, img.scaleX * -40, -32);

            // Once the delay ends the active branch replaces this with motion along +π/20 at the
            // decaying speed, whatever dir is.
            vert.spd.X = speed * dcos * -dir;
            vert.spd.Y = speed * dsin * -dir;

            vert.maxslopedepth = -1;
            // Empty handlers, so hits before the first tick do nothing.
            vert.horizontalCollide = vert.verticalCollide = delegate()
            {
            };
            vert.SetEvent((b) =>
            {
                img.x = b.x;
                img.y = b.y;
                img.angle = b.angle;
                spawn--;
                if (spawn > 0)
                {
                    b.layer = 4;
                    b.x -= dcos;
                    b.y -= dsin;
                }
                if (spawn <= 0 && !stuck)
                {
                    // The speed parameter itself decays 5% per tick toward zero.
                    speed = (float)Microsoft.Xna.Framework.MathHelper.Lerp(speed, 0, 0.05f);
                    if (b.mask == null)
                        b.mask = new Circle(8, -8, -8);
                    b.layer = -4;
                    if (amount == 1)
                        spinmagnitude = FP.lerp(spinmagnitude, 0, 0.1f);
                    b.angle = FP.lerp(b.angle, otherAngle, 0.575f);
                    dcos = (float)Math.Cos(otherAngle);
                    dsin = (float)Math.Sin(otherAngle);
                    if (!fall)
                    {
                        b.spd.X = dcos * speed;
                        b.spd.Y = dsin * speed;
                    }
                    else
                        b.spd.Y = dsin * 5 * dir;
                    b.priority--;
                }

                // Becomes an attack as soon as the delay ends, but the wall handler only destroys
                // it from five ticks later.
                if (spawn <= 0)
                {
                    b.type = CollideType.attack;
                    b.ignore = CollideType.jumpthrough;
                    b._step = CollideType.level;
                }
                b.maxslopedepth = -1;

                b.horizontalCollide = b.verticalCollide = delegate()
                {
                    if (spawn <= -5f)
                    {
                        if (b.other is BreakableBlock)
                        {
                            if (!(b.other as BreakableBlock).blocktype.Equals(BreakableBlock.Solid))
                                (b.other as BreakableBlock).gethit(b);
                        }

                        spawn = -4;
                        b.destroy();
                        b.spd.X = 0;
                        b.spd.Y = 0;
                    }
                };
                if (!Scene.timeStop)
                    vanishing++;
                // Blinks from 35 counted ticks and is destroyed at 52.5, so on the 53rd.
                int maxVanishing = 35;
                if (vanishing >= maxVanishing)
                {
                    img.visible = vanishing % 3 == 0;
                    if (vanishing >= maxVanishing * 1.5)
                        b.destroy();
                }
                
                if (b.priority <= 1)
                {
                    b.graphic = null;
                    img.visible = true;
                }
                else
                {
                    spinimg.angle += -MathHelper.PiOver2;
                    spinimg.x = b.x;
                    spinimg.y = b.y;
                    img.visible = false;
                }
                // Reapplies the blink after the priority branch has forced the image visible.
                if (vanishing >= maxVanishing && vanishing % 3 != 0)
                    img.visible = false;
                if (b.touch(CollideType.hazard, b.x, b.y) && b.interrupt)
                    b.HP = FP.approach(b.HP, 0, 0.015f);
                if (stoppedbullet)
                    b.interruptmax = 3;
                b.DMG = stoppedbullet ? 0.001f : 0.0005f;
            }, vert, delegate(SpriteBatch T)
            {
                img.shader = (Scene.t + of) % 10 == 0 ? Enemy.flash : null;
                img.render(T);
            });

            // Set after SetEvent so the bullet stays inert until its event first sets its type.
            vert.type = CollideType.none;
            vert._step = CollideType.none;
        }
    }
}
