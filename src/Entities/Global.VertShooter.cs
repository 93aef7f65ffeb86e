/*
 * Spawns one large bullet, returned to the caller, that starts inert, slides back against dir
 * along the given angle while slowing, then acts as an attack that fades out quickly. A faint
 * 20×20 white square is attached as an extra graphic, and the draw delegate lays a glow under the
 * animated image at the bullet's position. stoppedbullet doubles both the slowdown rate and the
 * lifetime.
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
    public static Bullet SpawnVertShooter(float x, float y, float angle, float speed, float dir, int amount
        , bool stoppedbullet)
    {
        Animation img = new Animation("Patterns_96X64", 3, 0, 0);
        Bullet vert = new Bullet(x, y, null, 0, 0, false)
        {
            angle = angle * FP.d2r,
            collidable = true,
            type = CollideType.none,
            _step = CollideType.none,
            layer = -5,
        };
        img.Animate = false;
    
        // Hitbox is 40 tall and 40 times img.scaleX wide, centred on the bullet.
        vert.mask = Polygon.Square(img.scaleX * 40, 40, img.scaleX * -20, -20);
        Image spinimg = (Image)Image.createRect(20, 20, Color.White);
        // 255/4 is 63 in integer division, about a quarter opacity.
        spinimg.color.A = 255 / 4;
        spinimg.layer = -6;
        img.origin = new Vector2(20, 20);
        img.shader = Enemy.flash;
        // Since spawn starts at 0, the first event tick replaces this with motion along +angle at
        // the decaying speed.
        vert.spd.X = speed * (float)Math.Cos(vert.angle) * -dir;
        vert.spd.Y = speed * (float)Math.Sin(vert.angle) * -dir;

        float spawn = 0;
        float otherAngle = vert.angle;
        float dcos = (float)Math.Cos(otherAngle);
        float dsin = (float)Math.Sin(otherAngle);
        bool stuck = false;
        bool fall = false;
        int vanishing = 0;
        float spinmagnitude = 1f;
    
        vert.maxslopedepth = -1;
        // Empty until the first tick installs the real handlers.
        vert.horizontalCollide = vert.verticalCollide = delegate()
        {
        };
        int of = FP.rand(10);
        vert.SetEvent(b =>
        {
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
                // Stopped bullets lose 20% speed per tick instead of 10%: from 10, 8 versus 9
                // after one tick.
                speed = MathHelper.Lerp(speed, 0, stoppedbullet ? 0.2f : 0.1f);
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
            if (spawn <= 0)
            {
                b.type = CollideType.attack;
                b.ignore = CollideType.jumpthrough;
                b._step = CollideType.level;
            }
    
            b.maxslopedepth = -1;
    
            b.horizontalCollide = b.verticalCollide = delegate()
            {
                // From the fifth tick a wall hit damages a non-solid breakable block and destroys
                // the bullet.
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
            // Blinking starts at 15 counted ticks (30 when stopped) and the bullet is destroyed at
            // 22.5 (45), so on tick 23 or 45.
            int maxVanishing = stoppedbullet ? 30 : 15;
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
            if (b.touch(CollideType.hazard, b.x, b.y))
                b.HP = FP.approach(b.HP, 0, 0.015f);
            b.collide(CollideType.hazard, b.x, b.y);
        },
        vert, delegate(SpriteBatch T)
        {
            // The glow is drawn first, with a lighten blend at alpha 16, so the image renders over
            // it.
            glow.x = vert.x;
            glow.y = vert.y;
            glow.blend = PSBlendState.Lighten;
            glow.color.A = 16;
            glow.render(T);
            // Position is copied before rendering here, so the image matches the bullet on the
            // same frame.
            img.shader = (Scene.t + of) % 10 == 0 ? Enemy.flash : null;
            img.x = vert.x;
            img.y = vert.y;
            img.render(T);
        });
        vert.addGraphic(spinimg);
        return vert;
    }
    }
}
