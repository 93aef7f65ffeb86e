/*
 * Test entity that shows a textured 3D model and keeps the graphic on the entity's position. While
 * held, NumPad1 and NumPad9 move the model along Z, and B toggles perspective.
 */
using Microsoft.Xna.Framework;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace NowherePatrol.Entities
{
    public class PerspectiveTest : Entity
    {
        ModelGraphic img;
        public PerspectiveTest(float x, float y)
            : base(x, y)
        {
            graphic = img = new ModelGraphic(Game1.Request<Model>("sthlax_worm"), Game1.Request<Texture2D>("tgadlk_tree"), null);
            setHitbox(64, 64);
            this.layer = 9999;
        }
        public override void update()
        {
            base.update();
            img.x = x;
            img.y = y;
            if (Input.check(Keys.NumPad1))
                img.Position.Z -= 1;
            if (Input.check(Keys.NumPad9))
                img.Position.Z += 1;
            if (Input.pressed(Keys.B))
                img.Perspective = !img.Perspective;

            // Scale is set back to 3 on every update, which overrides any other change to it.
            img.scale = 3;
        }
    }
}
