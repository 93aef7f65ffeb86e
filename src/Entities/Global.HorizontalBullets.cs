/*
 * Spawns a staggered line of homing bullets that chase the first enemy found when they were fired.
 * The enemy list, aim and track are shared by the whole volley, while every bullet keeps its own
 * delay, speed and heading in its closure. Each bullet backs up during its delay, then turns
 * toward the target a little each tick while easing toward speed 3, and blinks out after a long
 * lifetime.
 */
using System;
using System.Collections.Generic;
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
    public static void SpawnHorizontalBullets(float x, float y, float angle, float speed, int amount
            , bool stoppedbullet)
        {
            // Snapshot taken once at spawn; enemies created later are not targeted.
            List<Entity> l = FP.world._update.FindAll(e => e is Enemy);
            Vector2 aim = Player.direction;
            Vector2 track = Vector2.Zero;
            Bullet[] bullet = new Bullet[amount];
            for (int i = 0; i < amount; i++)
            {
                Animation img = new Animation("Patterns_96X64", 1, 0, 0);
                img.scale = 0.5f;
                img.origin = new Vector2(20, 20);

                // Staggers the volley: with amount 3 the delays are 0, 10 and 20 ticks.
                float spawn = 10 * i;
                float bulletspeed = speed;
                float oldspeed = speed;
                float percentage = 1f;
                float otherAngle = angle * FP.d2r;
                float dcos = (float)Math.Cos(otherAngle);
                float dsin = (float)Math.Sin(otherAngle);
                bool stuck = false;
                int vanishing = 0;
                float spinmagnitude = 1f;
                int of = FP.rand(10);

                bullet[i] = new Bullet(x, y, null, 1, 4, false);
                bullet[i].angle = otherAngle;
                bullet[i].SetEvent(b =>
                {
                    img.x = b.x;
                    img.y = b.y;
                    percentage = bulletspeed / oldspeed;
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
                        // With enemies present every bullet aims at the first one in the snapshot;
                        // otherwise the heading comes from the player's facing captured at spawn.
                        track = l.Count > 0 ? l[0].Center : Player.direction;
                        otherAngle = l.Count > 0 ? FP.angle(b.Center, track) * -0.017453292f
                            : (float)Math.Atan2(aim.Y, aim.X);
                        // Speed eases 2% per tick toward 3, so 10 becomes 9.86; a slower start
                        // rises toward 3 the same way.
                        bulletspeed = MathHelper.Lerp(bulletspeed, 3, 0.02f);
                        if (b.mask == null)
                            b.mask = new Circle(8, -8, -8);
                        b.layer = -6;
                        if (amount == 1)
                            spinmagnitude = FP.lerp(spinmagnitude, 0, 0.1f);
                        // The low 0.075 blend makes bullets curve gradually toward the target
                        // instead of snapping.
                        b.angle = FP.LerpAngle(b.angle * -57.29578f, otherAngle * -57.29578f, 0.075f) * -0.017453292f;
                        dcos = (float)Math.Cos(b.angle);
                        dsin = (float)Math.Sin(b.angle);
                        b.spd.X = dcos * bulletspeed;
                        b.spd.Y = dsin * bulletspeed;
                        b.priority--;
                    }
                    // Becomes an attack five ticks after its delay ends, with no level collision
                    // step.
                    if (spawn <= -5f)
                    {
                        b.type = CollideType.attack;
                        b.ignore = CollideType.jumpthrough;
                        b._step = CollideType.none;
                    }
                    b.maxslopedepth = -1;
                    if (!Scene.timeStop)
                        vanishing++;
                    // Blinking starts at 600 counted ticks and the bullet is destroyed at 900;
                    // paused time is not counted.
                    int maxVanishing = 600;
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
                        img.visible = false;
                    img.visible = true;
                    b.interruptmax = stoppedbullet ? 3 : 10;
                }, bullet[i], delegate(SpriteBatch T)
                {
                    img.shader = (Scene.t + of) % 10 == 0 ? Enemy.flash : null;
                    img.render(T);
                });
            }
        }
    }
}
