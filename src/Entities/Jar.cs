/*
 * An enemy built with 900 passed to the base, drawn as the 64×64 frame at (0, 32) of the first mob
 * sheet, centred on its spawn point on layer -5.
 */
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;

namespace NowherePatrol.Entities {
    public class Jar : Enemy {
        protected Image img;
        public Jar(float x, float y) : base(x, y, 900) {
            img = new Image(Game1.Request<Microsoft.Xna.Framework.Graphics.Texture2D>("graphics/entity/mob/mob_sheet_1"), new Rectangle(0, 32, 64, 64));
            graphic = img;
            img.x = x;
            img.y = y;
            img.centerAll();
            debugDraw = false;
            layer = -5;
        }
    }
}
