/*
 * Shows a 192×192 image centred across the top of the camera view. It starts invisible, and each
 * update fades it in while its scale and height wobble with Game1.t.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Timers;

using NowherePatrol.Engine;
using NowherePatrol;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol.Entities
{
    public class Grizz : Entity
    {
        /// <summary>
        /// Static, so each new Grizz replaces the one image that every instance shares.
        /// </summary>
        public static Image img;
        public Grizz()
        {

            img = new Image(Game1.Request<Texture2D>("graphics\\joke"), new Rectangle(0,0,192,192));
            img.x = Game1.cam.UnCentered.X+Game1.WIDTH/2 - img.width/2;
            img.y = Game1.cam.UnCentered.Y-24;
            layer = -1000;
            img.color.A = 0;
            System.Console.WriteLine("GRIZZ");
            img.centerAll();
        }

        public override void update()
        {
            base.update();
            img.color.A = (byte)FP.lerp(img.color.A, 255, 0.2f);
            // Cos and Sin divided by 50 keep each scale axis between 0.98 and 1.02.
            img.scaleX = 1 + (float)Math.Cos(Game1.t)/50;
            img.scaleY = 1 + (float)Math.Sin(Game1.t)/50;
            img.y = Game1.cam.UnCentered.Y-0 + (float)Math.Cos(Game1.t);
        }
    }

}
