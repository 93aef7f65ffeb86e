using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine.math;

namespace NowherePatrol.Engine.masks
{
    /// <summary>
    /// Circle whose top-left bounding corner is at (x, y) from the parent's position, so its
    /// centre is at (_x, _y) = (x + radius, y + radius). new Circle(r, -r, -r) is centred on the
    /// parent's position.
    /// </summary>
    public class Circle : Hitbox
    {
        private int _radius;

        /// <summary>Setting it resizes the parent's box around the same centre.</summary>
        public int radius { get { return _radius; } set { _radius = value; if (list != null) list.update(); else if (parent != null) update(); } }

        public Circle(int radius, int x = 0, int y = 0) : base(radius * 2, radius * 2, x + radius, y + radius)
        {
            this.radius = radius;
            _check[typeof(Mask)] = collideMask;
            _check[typeof(Hitbox)] = (Mask mask) => collideHitbox((Hitbox)mask);
            _check[typeof(Circle)] = (Mask mask) => collideCircle((Circle)mask);
        }

        /// <summary>Circle against a rectangle: nearest point of the rectangle within the radius.</summary>
        private bool collideRect(float left, float top, float w, float h)
        {
            float cx = parent.x + _x, cy = parent.y + _y;
            float nx = Math.Max(left, Math.Min(cx, left + w));
            float ny = Math.Max(top, Math.Min(cy, top + h));
            return (cx - nx) * (cx - nx) + (cy - ny) * (cy - ny) < radius * radius;
        }

        public override bool collideMask(Mask other)
        {
            return collideRect(other.parent.x - other.parent.originX, other.parent.y - other.parent.originY, other.parent.width, other.parent.height);
        }

        public override bool collideHitbox(Hitbox other)
        {
            return collideRect(other.parent.x + other._x, other.parent.y + other._y, other._width, other._height);
        }

        private bool collideCircle(Circle other)
        {
            float dx = parent.x + _x - other.parent.x - other._x;
            float dy = parent.y + _y - other.parent.y - other._y;
            float r = radius + other.radius;
            return dx * dx + dy * dy < r * r;
        }

        public override void project(Vector2 axis, Projection projection)
        {
            float dot = _x * axis.X + _y * axis.Y;
            projection.min = dot - radius;
            projection.max = dot + radius;
        }

        public override void update()
        {
            if (list != null)
            {
                list.update();
            }
            else if (parent != null)
            {
                parent.originX = radius - _x;
                parent.originY = radius - _y;
                parent.width = parent.height = radius * 2;
            }
        }

        public override void render(SpriteBatch spriteBatch)
        {
            Primitives2D.DrawCircle(spriteBatch, new Vector2(parent.x + _x, parent.y + _y), radius, 16, Color.CornflowerBlue);
        }
    }
}
