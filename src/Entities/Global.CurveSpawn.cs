/*
 * Spawns a fan of bouncing bullets, each placed on a 15-pixel arc around the spawn point and
 * holding its own captured state for speed, damage, size and bounce counts. Every tick the
 * bullet's event rebuilds its velocity from a heading, hits enemies it overlaps, and reflects off
 * the camera's visible edges through the horizontalCollide and verticalCollide delegates assigned
 * below. Each bounce raises speed and shrinks damage and draw scale, and the bullet ends after 600
 * ticks or once its bounce budget runs out.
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
        private static void SpawnCurveSpawn(float x, float y, float speed, float dir, int amount, bool stoppedbullet)
        {
            const float radius = 15f;
            const float angleStart = -3 / 2f * FP.PI;
            const float eAngle = FP.PI * 1.4f;

            for (int i = 0; i < amount; i++)
            {
                // Spreads the bullets over 1.4π radians from -1.5π; with amount 3 the step is
                // 0.7π, giving -1.5π, -0.8π and -0.1π, and the first lands 15 pixels below the
                // centre since sin(-1.5π) is 1.
                float calc = eAngle / (amount - 1) * i + angleStart;
                float offsetx = (float)(Math.Cos(calc) * radius);
                float offsety = (float)(Math.Sin(calc) * radius);

                Animation img = new Animation("Patterns_96X64", 1, 0, 0);
                img.scale = 0.5f;
                img.origin = new Vector2(15.5f, 12);
                img.shader = Enemy.flash;

                // Declared inside the loop, so each bullet's lambdas capture their own copies and
                // one bullet's bounces never change another's.
                float angle = calc;
                float secondangle = calc;
                float delay = 600;
                float spinspeed = 0.75f * (FP.TAU / 360f);
                float offsetangle = 0;
                float dirangle = calc;
                float bulletspeed = speed;
                float bounce = 1f;
                float bouncecount = 5;
                float dcos = (float)(Math.Cos(dirangle));
                float dsin = (float)(Math.Sin(dirangle));
                float bounced = 0;
                float bouncey = 0;
                float bouncescale = 0.5f;
                float dmgscale = 1f;
                Camera cam = Game1.cam;

                Bullet dial = new Bullet(x + offsetx, y + offsety, null, 2, 1, false);

                dial.SetEvent(b =>
                {
                    offsetangle = Input.check(Controls.up) ? 90 : Input.check(Controls.down) ? 270 : 0;
                    offsetangle *= -0.017453292f * Player.direction.X;
                    delay--;
                    // bouncecount reaches 0 after five bounces of either kind, before bounce, cut
                    // only on vertical hits, can fall to 0.1; the rest of the tick still runs
                    // after destroy.
                    if (delay <= 0 || bounce <= 0.1f || bouncecount <= 0)
                        b.destroy();

                    Entity e = b.collide(CollideType.hazard, b.x, b.y);
                    if (e != null && e is Enemy && !(e as Enemy).IGNOREBULLETS)
                    {
                        (e as Enemy).GetHit(b);
                    }

                    b.priority--;
                    dcos = (float)(Math.Cos(dirangle));
                    dsin = (float)(Math.Sin(dirangle));
                    // Velocity is rebuilt from dirangle and bulletspeed each tick, so the bounce
                    // code steers the bullet by changing those two values.
                    b.spd.X = dcos * bulletspeed;
                    b.spd.Y = dsin * bulletspeed;
                    spinspeed = FP.approach(spinspeed, 0, 0.02f);
                    b.onGround = false;
                    if (b.x >= Game1.cam.UnCentered.X + Game1.WIDTH || b.x <= Game1.cam.UnCentered.X)
                        b.horizontalCollide();
                    if (b.y >= Game1.cam.UnCentered.Y + LEFT || b.y <= Game1.cam.UnCentered.Y)
                        b.verticalCollide();
                    // Bounce cooldowns only count down while the bullet is more than 32 pixels
                    // inside the edges, so a bullet lingering at a wall cannot bounce again at
                    // once.
                    if (b.x <= Game1.cam.UnCentered.X + Game1.WIDTH - 32 && b.x >= Game1.cam.UnCentered.X + 32)
                        bounced = FP.approach(bounced, 0, 1);
                    if (b.y <= Game1.cam.UnCentered.Y + LEFT - 32 && b.y >= Game1.cam.UnCentered.Y + 32)
                        bouncey = FP.approach(bouncey, 0, 1);
                    while (b.x > Game1.cam.UnCentered.X + Game1.WIDTH || b.x < Game1.cam.UnCentered.X)
                    {
                        // Pushes the bullet back inside one pixel per pass: past the right edge f
                        // is 1, giving negative spd.X and x minus 1; past the left edge f is -1,
                        // the reverse. dirangle is refreshed so the next tick keeps the
                        // reflection.
                        int f = -FP.sign(Game1.cam.UnCentered.X - b.x);
                        b.spd.X = (float)Math.Abs(b.spd.X) * -f;
                        dirangle = (float)Math.Atan2(b.spd.Y, b.spd.X);
                        b.x -= f;
                    }
                    while (b.y > Game1.cam.UnCentered.Y + LEFT || b.y < Game1.cam.UnCentered.Y)
                    {
                        int f = -FP.sign(Game1.cam.UnCentered.Y - b.y);
                        b.spd.Y = (float)Math.Abs(b.spd.Y) * -f;
                        dirangle = (float)Math.Atan2(b.spd.Y, b.spd.X);
                        b.y -= f;
                    }
                    b._step = CollideType.none;
            
                    // At bulletspeed 16 the origin X is 20; each horizontal bounce adds 3 to speed
                    // and so 6 to the origin.
                    img.origin.X = 20 + (bulletspeed - 16f) * 2f;
                    angle -= spinspeed * -0.017453292f;
                    secondangle -= spinspeed * 1.5f * -0.017453292f;
                    // After one horizontal and one vertical bounce dmgscale is 0.72, giving
                    // 0.00252, plus 0.002 when stoppedbullet.
                    b.DMG = 0.0035f * dmgscale + (stoppedbullet ? 0.002f : 0f);
                    Entity h = b.collide(CollideType.hazard, b.x, b.y);
                    if (h != null && h is Enemy && (h as Enemy).ishazard)
                        b.HP = FP.approach(b.HP, 0, 0.15f);
                }, dial, delegate(SpriteBatch T)
                {
                    // The image is drawn before its position and scale are copied from the bullet,
                    // so each frame shows values set during the previous draw.
                    img.angle = (float)Math.Atan2(dial.spd.Y, dial.spd.X);
                    img.render(T);
                    img.x = dial.x;
                    img.y = dial.y;
                    img.scale = bouncescale;
                });

                dial.horizontalCollide = delegate()
                {
                    if (bounced <= 0)
                    {
                        dmgscale *= 0.9f;
                        bouncescale *= 0.7f;
                        bulletspeed += 3f;
                        float abs = Math.Abs(dial.spd.X);
                        int side;
                        // The new direction depends on which half of the view the bullet is in,
                        // not on its velocity; the bullet then steps back by one tick of movement.
                        if (dial.x > cam.UnCentered.X + Game1.HALFWIDTH)
                            side = -1;
                        else
                            side = 1;
                        dirangle = (float)Math.Atan2(dial.spd.Y, abs * side);
                        Scene.Emit.play(FX.HitPuff, FP.array<float>(new float[] {
                            dial.x + FP.randrange(8), dial.y + FP.randrange(8) }), FX.HitPuffAnim, true);
                        bounced = 10;
                        bouncecount--;
                        dial.x -= dial.spd.X;
                    }
                };

                dial.verticalCollide = delegate()
                {
                    if (bouncey <= 0)
                    {
                        // Vertical bounces cut damage more (0.8) and also reduce bounce, but add
                        // less speed and shrink the image less than horizontal ones.
                        dmgscale *= 0.8f;
                        bouncescale *= 0.85f;
                        bulletspeed++;
                        bounce *= 0.75f;
                        bouncecount--;
                        float abs = Math.Abs(dial.spd.Y);
                        int side;
                        if (dial.y > cam.UnCentered.Y + UP)
                            side = -1;
                        else
                            side = 1;
                        dirangle = (float)Math.Atan2(abs * side, dial.spd.X);
                        dial.y -= dial.spd.Y;
                        bouncey = 10;
                    }
                    // These effects play on every call, including calls ignored by the cooldown.
                    Scene.Emit.play(FX.HitPuff, FP.array<float>(new float[] {
                        dial.x + FP.randrange(8), dial.y + FP.randrange(8) }), FX.HitPuffAnim, true);
                    Scene.Emit.play(FX.Slash, FP.array<float>(new float[] {
                        dial.x + FP.randrange(8), dial.y + FP.randrange(8) }), FX.SlashAnim, true);
                };

                dial.type = CollideType.none;
            }
        }
    }
}
