/*
 * Fires amount bullets in an even ring around one point, each starting at full speed along its own
 * spoke and slowing quickly. Every bullet keeps its own heading, speed and tick counter in its
 * closure, becomes an attack on its first tick, breaks non-solid breakable blocks on wall hits
 * from the fifth tick, and is gone by its 23rd counted tick.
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
    public static void SpawnSpiralBullets(float x, float y, float dirAngle, float speed, int amount)  
        {
            Bullet[] vert = new Bullet[amount];
            float angle = dirAngle;
            for (int i = 0; i < amount; i++)
            {
                Animation img = new Animation("Patterns_96X64", 1, 0, 0);
                img.scale = 0.5f;
                img.origin = new Vector2(20, 20);
                Image spinimg = (Image)Image.createRect(5, 3, Color.White);
                spinimg.layer = -1;

                float spawn = 0;
                float bulletspeed = speed;
                // Spokes are 360/amount degrees apart from dirAngle: amount 4 with dirAngle 0
                // gives 0, 90, 180 and 270 degrees, then converted to radians.
                float otherAngle = (angle + 360f / amount * i) * FP.d2r;
                float dir = 1;
                bool stuck = false;
                bool fall = false;
                int vanishing = 0;
                float dcos = (float)Math.Cos(otherAngle);
                float dsin = (float)Math.Sin(otherAngle);
                float spinmagnitude = 1f;
                int of = FP.rand(10);

                vert[i] = new Bullet(x, y, null, 1, 0, false);
                vert[i].angle = otherAngle;
                // Launch velocity is set here because spawn starts at 0 and the backing-up branch
                // never runs.
                vert[i].spd.X = bulletspeed * dcos;
                vert[i].spd.Y = bulletspeed * dsin;

                vert[i].maxslopedepth = -1;
                vert[i].SetEvent((b) =>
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
                        // Speed loses 10% per tick, so 8 becomes 7.2 then 6.48.
                        bulletspeed = MathHelper.Lerp(bulletspeed, 0, 0.1f);
                        if (b.mask == null)
                            b.mask = new Circle(8, -8, -8);
                        b.layer = -4;
                        if (amount == 1)
                            spinmagnitude = FP.lerp(spinmagnitude, 0, 0.1f);
                        // b.angle already equals otherAngle, so the blend keeps the sprite
                        // pointing along its spoke.
                        b.angle = FP.lerp(b.angle, otherAngle, 0.575f);
                        dcos = (float)Math.Cos(otherAngle);
                        dsin = (float)Math.Sin(otherAngle);
                        if (!fall)
                        {
                            b.spd.X = dcos * bulletspeed;
                            b.spd.Y = dsin * bulletspeed;
                        }
                        else
                            b.spd.Y = dsin * 5 * dir;
                        b.priority--;
                    }
                    // spawn is -1 after the first tick, so every bullet is an attack from then on.
                    if (spawn <= 0)
                    {
                        b.type = CollideType.attack;
                        b.ignore = CollideType.jumpthrough;
                        b._step = CollideType.level;
                    }
                    b.maxslopedepth = -1;
                    b.horizontalCollide = b.verticalCollide = delegate()
                    {
                        // spawn equals minus the tick count, so hits during the first four ticks
                        // leave the bullet alive.
                        if (spawn <= -5f)
                        {
                            if (b.other is BreakableBlock)
                            {
                                if ((b.other as BreakableBlock).blocktype != BreakableBlock.Solid)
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
                    // Blinks from 15 counted ticks and is destroyed at 22.5, so on the 23rd;
                    // paused time is not counted.
                    int maxVanishing = 15;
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
                    img.visible = true;
                    // Hazard contact wears HP toward 0 by 0.015 per tick, with no interrupt check
                    // here.
                    if (b.touch(CollideType.hazard, b.x, b.y))
                        b.HP = FP.approach(b.HP, 0, 0.015f);
                }, vert[i], delegate(SpriteBatch T)
                {
                    img.shader = (Scene.t + of) % 10 == 0 ? Enemy.flash : null;
                    img.render(T);
                });
            }
        }
    }
}
