using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;

namespace NowherePatrol.Entities
{
    /// <summary>
    /// The weapon state that no other part of Global declares: the lost field parts of Ctx (the homing
    /// shot of trackbullet/trackbullet2), RiftCastPiece/RiftCastPiece.RiftCastPieceState (a rift piece) and BeamLauncher.Beam (a beam), and the helpers of
    /// PadLock, Ricochet and bonusbullet.
    /// </summary>
    public partial class Global : Entity
    {
        private sealed partial class Ctx
        {
            public Ctx ctx;
            public int amount;
            public Animation img;
            public Image spinimg;
            public int spawn, vanishing, of;
            public float speed, oldspeed, percentage, dcos, dsin, spinmagnitude, otherAngle, dir;
            public bool stuck, fall, stoppedbullet;
        }

        /// <summary>A rift segment; _i is its place in the chain.</summary>
        private sealed partial class RiftCastPiece
        {
            public int _i;

            internal sealed partial class RiftCastPieceState
            {
                public RiftCast data;
                public RiftCastPiece piece;
                public Bullet bul;
                public float sign, t, scaleX, scaleY, angle, o;
            }

            /// <summary>
            /// Opens piece number i of a rift: it leaves the cast point 8 pixels per index along
            /// angs[i], hurts foes while opening, and is drawn by RiftCastPieceState.Render until it closes.
            /// </summary>
            public static void Open(RiftCast data, int i, Func<bool> drift)
            {
                RiftCastPieceState f = new RiftCastPieceState { data = data, piece = new RiftCastPiece { _i = i }, sign = 1, o = FP.rand(100), scaleX = data.basex, angle = data.ang };
                float ang = data.angs[i % data.angs.Length] * -0.017453292f;
                // As in RiftSegment.Spawn: sideways arms tilt by ang twice, upright arms stand
                // straight, and the others turn the rift across their direction.
                if (ang == -3.1415927f || ang == -0f) f.angle += data.ang;
                else if (ang == -4.712389f || ang == -1.5707964f) f.angle = 0;
                else f.angle = ang + -1.5707964f;
                f.bul = new Bullet(null, data.px + (float)Math.Cos(ang) * 8 * i, data.py + (float)Math.Sin(ang) * 8 * i, b =>
                {
                    if (drift()) { b.x += Global.AmbientSpeed; b.y += Global.AmbientSpeedY; }
                    b.type = f.sign >= 1 ? CollideType.attack : CollideType.none;
                    b.DMG = 0.001f + 0.001f * data.size;
                });
                int radius = (int)(8 + 8 * data.size);
                f.bul.mask = new Circle(radius, -radius, -radius);
                f.bul.HP = 100;
                f.bul.interrupt = true;
                f.bul.emit = false;
                f.bul.RenderScript = f.Render;
                FP.world.add(f.bul);
            }
        }

        /// <summary>PadLock's cast: the floating brief and the rift shape shared by its pieces.</summary>
        private sealed class RiftCast
        {
            public Animation brief;
            public Image rift;
            public float basex, finalx, finaly, px, py, ang, size;
            public float[] angs;

            public void RiftUpdate(Bullet b)
            {
                b.x += Bullet.ambientspeed;
                // The brief bobs 2 pixels and breathes by 5 percent while it floats.
                b.y = b.startY + (float)Math.Cos(Scene.t * 0.1f) * 2;
                brief.scaleX = 1 + (float)Math.Cos(b.t * 0.1f) * 0.05f;
                brief.scaleY = 1 + (float)Math.Sin(b.t * 0.1f) * 0.05f;
            }

            public void BeamUpdate(Bullet b)
            {
                RiftUpdate(b);
            }
        }

        /// <summary>A tap of PadLock: one rift of 32 pieces, the brief closes after 1.5 s.</summary>
        private sealed class RiftShot
        {
            public RiftCast data;
            public Bullet bullet;
            public float staticX;

            public void Close()
            {
                bullet.destroy();
            }
        }

        private sealed class RiftShard
        {
            public RiftShot shot;
            public RiftCast data;
            public int index;

            public void Spawn()
            {
                // After 60 piece updates the rift starts to drift with the scenery.
                RiftCastPiece.Open(data, index, () => ++shot.staticX > 60);
            }
        }

        /// <summary>A focused PadLock: 40 pieces, sized by the MP spent.</summary>
        private sealed class RiftBeam
        {
            public RiftCast data;
            public Bullet bullet;
            public float staticX, size;
            public float level;

            public void Close()
            {
                bullet.destroy();
            }
        }

        private sealed class BeamShard
        {
            public RiftBeam beam;
            public RiftCast data;
            public int index;

            public void Spawn()
            {
                data.size = beam.size;
                RiftCastPiece.Open(data, index, () => ++beam.staticX > 60);
            }
        }

        /// <summary>The outer scope of bonusbullet: the target and the aim.</summary>
        private sealed class BonusVolley
        {
            public Vector2 track;
            public List<Entity> l;
            public int amount;
            public Vector2 a;
        }

        /// <summary>A bonus sparkle: launched in a random direction, it bends toward otherAngle.</summary>
        private sealed class BonusSparkle
        {
            public BonusVolley volley;
            public Animation img;
            public int spawn, vanishing, of;
            public float speed, oldspeed, percentage, otherAngle, dcos, dsin, spinmagnitude;
            public bool stuck, stoppedbullet;

            public void Update(Bullet b)
            {
                img.x = b.x;
                img.y = b.y;
                spawn--;
                float a = FP.LerpAngle((float)Math.Atan2(dsin, dcos) * -57.29578f, otherAngle * -57.29578f, spawn > -10 ? 0.02f : 0.15f) * -0.017453292f;
                dcos = (float)Math.Cos(a);
                dsin = (float)Math.Sin(a);
                speed = FP.approach(speed, oldspeed * 2, 0.2f);
                b.spd.X = dcos * speed;
                b.spd.Y = dsin * speed;
                b.angle = a;
                if (b.mask == null) b.mask = new Circle(4, -4, -4);
                b.type = CollideType.attack;
                if (!Scene.timeStop) vanishing++;
                img.visible = vanishing < 60 || vanishing % 3 == 0;
                if (vanishing >= 90) b.destroy();
            }

            public void Render(SpriteBatch T)
            {
                img.shader = (Scene.t + of) % 10 == 0 ? Enemy.flash : null;
                img.render(T);
            }
        }

        /// <summary>
        /// A ricochet shot: flies along dirangle, turns back off walls, floors and ceilings, and
        /// ends when its bounces or its delay run out.
        /// </summary>
        private sealed class RicochetShot
        {
            public Animation img;
            public float angle, secondangle, delay, spinspeed, offsetangle, dirangle, speed;
            public float bounce, bouncecount, bounced, bouncey, bouncescale, dmgscale;
            public bool stoppedbullet;
            public Bullet dial;
            public Camera cam;

            public void Update(Bullet b)
            {
                delay--;
                if (delay <= 0 || bouncecount <= 0) b.destroy();
                b._step = CollideType.level;
                b.spd.X = (float)Math.Cos(dirangle) * speed;
                b.spd.Y = (float)Math.Sin(dirangle) * speed;
                angle -= spinspeed * -0.0174532925f;
                // Each bounce squashes the sprite, which then springs back.
                bouncescale = FP.lerp(bouncescale, 1, 0.2f);
                b.DMG = 0.0005f * dmgscale;
                // It hurts the foe it overlaps, once every interruptmax frames (interrupted counts
                // down in Bullet.update).
                Enemy e = b.collide(CollideType.hazard, b.x, b.y) as Enemy;
                if (e != null && !e.IGNOREBULLETS && b.interrupted <= 0)
                {
                    e.GetHit(b);
                    b.interrupted = b.interruptmax;
                }
                b.priority--;
            }

            private void Bounced()
            {
                bounced++;
                bouncecount--;
                bouncescale = 0.5f;
                // Every bounce makes the next hit stronger.
                dmgscale *= 1.25f;
                Sound.plink.Play();
                Scene.Emit.play(FX.HitPuff, FP.array(dial.x + FP.randrange(8), dial.y + FP.randrange(8)), FX.HitPuffAnim);
            }

            public void BounceOffWall()
            {
                dirangle = MathHelper.Pi - dirangle;
                Bounced();
            }

            public void BounceOffFloorOrCeiling()
            {
                dirangle = -dirangle;
                Bounced();
            }

            public void Render(SpriteBatch T)
            {
                img.x = dial.x;
                img.y = dial.y;
                img.angle = angle;
                img.scaleY = bouncescale;
                img.shader = stoppedbullet && Scene.t % 10 == 0 ? Enemy.flash : null;
                img.render(T);
            }
        }

        private sealed partial class BeamLauncher
        {
            internal sealed partial class Beam
            {
                /// <summary>The beam's life: it opens, holds, then closes and removes the launcher.</summary>
                public void UpdateLife(Bullet b)
                {
                    life--;
                    flickerSize = !flickerSize;
                    float h = life > 10 ? 1f + (flickerSize ? 0.1f : 0) : life / 10f;
                    s.scaleY = s2.scaleY = s3.scaleY = FP.lerp(s.scaleY, h, 0.3f);
                    if (life <= 0)
                    {
                        launcherBullet.b.destroy();
                        b.destroy();
                    }
                }

                /// <summary>The body stretches out to 12 cells and hurts what it covers.</summary>
                public void UpdateBody(Bullet b)
                {
                    s2.scaleX = FP.approach(s2.scaleX, 12f, 1f);
                    b.x = launcherBullet.b.x + 32f * launcher.dir;
                    b.y = launcherBullet.b.y;
                    int w = (int)(16 * s2.scaleX), h = (int)(32 * s2.scaleY);
                    b.mask = Polygon.Square(Math.Max(w, 1), Math.Max(h, 1), launcher.dir < 0 ? -w : 0, -h / 2);
                    b.DMG = 0.0005f;
                    if (life <= 0) b.destroy();
                }

                public void UpdateEnd(Bullet b)
                {
                    b.x = body.x + 16 * s2.scaleX * launcher.dir;
                    b.y = body.y;
                    if (life <= 0) b.destroy();
                }

                public void UpdateStart(Bullet b)
                {
                    b.x = launcherBullet.b.x + 16f * launcher.dir;
                    b.y = launcherBullet.b.y;
                    if (life <= 0) b.destroy();
                }
            }
        }
    }
}
