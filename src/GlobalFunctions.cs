/*
 * Static helpers that spawn entities into FP.world around Global.MARKER, mostly placed on a circle
 * of radius 64 around it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;

namespace NowherePatrol
{
    public class GlobalFunctions // not the greatest but it's cool
    {
        public static void test()
        {
            Console.WriteLine("Function called!");
        }

        public static void hurt()
        {
            // Places a Hurt at the marker shifted 16 up and left.
            FP.world.add(new Hurt(Global.MARKER.X - 16, Global.MARKER.Y - 16));
        }

        public static void griz()
        {
            FP.world.add(new Grizz());
        }

        public static void worm()
        {
        }

        public static void danger2()
        {
            var i = 6;
            for (var n = 0; n < i; n++)
            {
                // 360 / 6 = 60, so dummy n sits at -60 * n degrees; -0.017453292 turns degrees
                // into radians with the sign flipped.
                var ln = 360 / i;
                var t = new TestDummy2(Global.MARKER.X + (float) Math.Cos(ln * n * -0.017453292f) * 64f,
                    Global.MARKER.Y + (float) Math.Sin(ln * n * -0.017453292f) * 64f);
                // After adding 22, the velocity angle is 82 * n degrees with speed 5, so n = 1
                // sits at -60 degrees and moves along -82.
                ln += 22;
                t.spd += new Vector2((float) Math.Cos(ln * n * -0.017453292f) * 5, (float) Math.Sin(ln * n * -0.017453292f) * 5);
                FP.world.add(t);
            }
        }

        public static void bullet_test()
        {
            var i = 7;
            for (var n = 0; n < i; n++)
            {
                // 360 / 7 is integer division (51), and the angle below uses ln * n, so bullet n
                // sits at 51 * n * n degrees: n = 2 gives 204.
                var ln = 360 / i * n;
                var image = new Image(Game1.Request<Texture2D>("graphics/entity/buster"),
                    new Rectangle(0, 0, 32, 32));
                image.centerAll();
                FP.world.add(new Bullet(Global.MARKER.X + (float) Math.Cos(ln * n * -0.017453292f) * 64f,
                    Global.MARKER.Y + (float) Math.Sin(ln * n * -0.017453292f) * 64f, image, b =>
                    {
                        // The callback moves the bullet toward the player through FP.approach,
                        // stepping x by .2 and y by .1.
                        b.x = FP.approach(b.x, Scene.player.x, .2f);
                        b.y = FP.approach(b.y, Scene.player.y, .1f);
                    }));
            }
        }
    }
}
