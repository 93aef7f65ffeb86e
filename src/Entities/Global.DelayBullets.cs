/*
 * Spawns amount bullets at one point that first creep backward against the player's facing, then
 * fly along that facing while slowing, become attacks and fade out. Each bullet owns its state
 * through the loop's closures: a spawn countdown, a decaying speed, and a tick counter driving
 * blinking and removal. The event also reassigns the wall and floor handlers each tick, which stop
 * the bullet and damage non-solid breakable blocks.
 */
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using System;

namespace NowherePatrol.Entities
{
    public partial class Global : Entity
    {
        public static void SpawnDelayBullets(float x, float y, float angle, float speed, float dir, int amount
            , bool stoppedbullet)
        {
            Bullet[] dial = new Bullet[amount];
            for (int i = 0; i < amount; i++)
            {
                Image spinimg = (Image)Image.createRect(5, 3, Color.White);
                spinimg.color = new Color(Color.White, 0x80);
                spinimg.layer = -1;
                Animation img = new Animation("Patterns_96X64", 1, 0, 0);
                img.scale = 0.5f;
                img.origin = new Vector2(20, 20);

                dial[i] = new Bullet(x, y, null, 1, 4, false);
                dial[i].angle = angle * FP.d2r;
                float bulletspeed = speed;
                float oldspeed = speed;
                float percentage = 1f;
                // Only a three-bullet volley gets a random start delay; any other count starts
                // moving on the first tick.
                float spawn = amount == 3 ? FP.IntOrDec() * FP.randrange(5f, 30f) : 0;

                // The player's facing is read once at spawn, so later turns do not steer this
                // volley.
                float otherAngle = (float)Math.Atan2(Player.direction.Y, Player.direction.X);

                float dcos = (float)Math.Cos(otherAngle);
                float dsin = (float)Math.Sin(otherAngle);
                bool stuck = false;
                bool fall = false;
                int vanishing = 0;
                float spinmagnitude = 1f;
                int of = FP.rand(10);

                dial[i].SetEvent(b =>
                {
                    img.x = b.x;
                    img.y = b.y;
                    percentage = bulletspeed / oldspeed;
                    img.angle = b.angle;
                    spawn--;
                    if (spawn > 0)
                    {
                        b.layer = 4;
                        // During the delay the bullet drifts one unit per tick opposite the
                        // facing.
                        b.x -= dcos;
                        b.y -= dsin;
                    }

                    if (spawn <= 0 && !stuck)
                    {
                        // Speed loses 2.5% per tick toward zero, so 10 becomes 9.75 then about
                        // 9.51.
                        bulletspeed = MathHelper.Lerp(bulletspeed, 0, 0.025f);
                        if (b.mask == null)
                            b.mask = new Circle(8, -8, -8);
                        b.layer = -4;
                        if (amount == 1)
                            spinmagnitude = FP.lerp(spinmagnitude, 0, 0.1f);
                        // Blends the heading halfway toward the facing each tick, working in
                        // negated degrees and converting back to radians.
                        b.angle = FP.LerpAngle(b.angle * -57.29578f, otherAngle * -57.29578f, 0.5f) * -0.017453292f;
                        dcos = (float)Math.Cos(b.angle);
                        dsin = (float)Math.Sin(b.angle);
                        if (!fall)
                        {
                            b.spd.X = dcos * bulletspeed;
                            b.spd.Y = dsin * bulletspeed;
                        }
                        else
                            b.spd.Y = dsin * 5 * dir;
                        b.priority--;
                    }

                    // Five ticks after the delay ends the bullet counts as an attack and collides
                    // with level geometry; the wall handler below checks the same threshold.
                    if (spawn <= -5f)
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
                                if ((b.other as BreakableBlock).blocktype != BreakableBlock.Solid)
                                    (b.other as BreakableBlock).gethit(b);
                            }
                            // Stops the bullet at the wall as it is destroyed; Solid breakable
                            // blocks are left untouched.
                            spawn = -4;
                            b.destroy();
                            b.spd.X = 0;
                            b.spd.Y = 0;
                        }
                    };
                    if (!Scene.timeStop)
                        vanishing++;
                    // Ticks count only while time is not stopped: blinking starts at 90 (120 for
                    // stopped bullets) and the bullet is destroyed at 135 (180).
                    int maxVanishing = stoppedbullet ? 120 : 90;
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
                    if (b.touch(CollideType.hazard, b.x, b.y) && b.interrupt)
                        b.HP = FP.approach(b.HP, 0, 0.015f);
                    b.DMG = 0.0035f + (stoppedbullet ? 0.0025f : 0f);
                    b.interruptmax = stoppedbullet ? 3 : 10;
                }, dial[i], delegate(SpriteBatch T)
                {
                    // The random offset staggers the flash shader so bullets in one volley do not
                    // flash on the same tick.
                    img.shader = (Scene.t + of) % 10 == 0 ? Enemy.flash : null;
                    img.render(T);
                });
            }
        }
    }
}
