/*
 * A point marker for collisions: a one-pixel circle mask with CollideType.reactor, with debugDraw
 * turned off after the first render.
 */
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Engine.masks;
using NowherePatrol.Engine.graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace NowherePatrol.Entities
{
    public class Path : Entity
    {
        public Path(float x, float y) : base(x, y)
        {
            mask = new Circle(1, -1, -1);
            type = CollideType.reactor;
        }

        private static int mod(int x, int m)
        {
            // A remainder that is never negative: mod(-1, 4) = (-1 + 4) % 4 = 3.
            return (x % m + m) % m;
        }

        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);
            debugDraw = false;
        }
    }
}
