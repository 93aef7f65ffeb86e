/*
 * Tests an axis-aligned rectangle placed at (_x, _y) from its parent's position against other
 * masks by overlap on both axes. The constructor registers its collide methods in _check by the
 * other mask's type, and subclasses such as Circle overwrite those entries. update either passes
 * the work to list or writes the box into the parent's origin and size, which other masks'
 * collideMask reads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine.math;

namespace NowherePatrol.Engine.masks
{
    /// <summary>
    /// Axis-aligned rectangle at (_x, _y) from the parent's position, _width by _height.
    /// </summary>
    public class Hitbox : Mask
    {
        public Hitbox() : this(1, 1)
        {
        }

        public Hitbox(int width, int height, int x = 0, int y = 0)
        {
            _width = width;
            _height = height;
            _x = x;
            _y = y;
            _check[typeof(Mask)] = collideMask;
            _check[typeof(Hitbox)] = (Mask mask) => collideHitbox((Hitbox)mask);
        }

        public override bool collideMask(Mask other)
        {
            // The other mask is the parent's bounds, whose left edge is x minus originX. The
            // comparisons are strict, so boxes that only touch do not collide: a box spanning 0 to
            // 10 against one starting at 10 gives 10 > 10, false.
            return parent.x + _x + _width > other.parent.x - other.parent.originX
                && parent.y + _y + _height > other.parent.y - other.parent.originY
                && parent.x + _x < other.parent.x - other.parent.originX + other.parent.width
                && parent.y + _y < other.parent.y - other.parent.originY + other.parent.height;
        }

        public override bool collideHitbox(Hitbox other)
        {
            return parent.x + _x + _width > other.parent.x + other._x
                && parent.y + _y + _height > other.parent.y + other._y
                && parent.x + _x < other.parent.x + other._x + other._width
                && parent.y + _y < other.parent.y + other._y + other._height;
        }

        public override void project(Vector2 axis, Projection projection)
        {
            projectBox(axis, projection, _x, _y, _width, _height);
        }

        public override void update()
        {
            if (list != null)
            {
                list.update();
            }
            else if (parent != null)
            {
                // The origin is the negated offset: a box at (-8, -4) gives origin (8, 4), so
                // parent.x - originX lands on the box's left edge.
                parent.originX = -_x;
                parent.originY = -_y;
                parent.width = _width;
                parent.height = _height;
            }
        }

        public override void render(SpriteBatch spriteBatch)
        {
            Primitives2D.DrawRectangle(spriteBatch, new Rectangle((int)(parent.x + _x), (int)(parent.y + _y), _width, _height), Color.CornflowerBlue);
        }
    }
}
