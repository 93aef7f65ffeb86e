using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Engine.math;

namespace NowherePatrol.Engine
{
    /// <summary>
    /// Collision shape of an entity. The plain Mask is the parent's own box (x - originX,
    /// y - originY, width, height); subclasses add shapes and register a handler per other mask
    /// type in _check.
    /// </summary>
    public class Mask
    {
        public Entity parent;
        /// <summary>
        /// Containing mask, when this one is part of a compound mask; its update() runs instead of
        /// writing the parent's box.
        /// </summary>
        public Mask list;

        /// <summary>Offset from the parent's position, and size.</summary>
        public int _x, _y, _width, _height;

        /// <summary>
        /// Handlers keyed by the runtime type of the other mask. collide() tries this mask's table,
        /// then the other mask's table with the roles swapped.
        /// </summary>
        protected Dictionary<Type, Func<Mask, bool>> _check = new Dictionary<Type, Func<Mask, bool>>();

        public Mask()
        {
            _check[typeof(Mask)] = collideMask;
        }

        public int x { get { return _x; } set { _x = value; if (list != null) list.update(); else if (parent != null) update(); } }
        public int y { get { return _y; } set { _y = value; if (list != null) list.update(); else if (parent != null) update(); } }

        public bool collide(Mask mask)
        {
            Func<Mask, bool> f;
            if (_check.TryGetValue(mask.GetType(), out f)) return f(mask);
            if (mask._check.TryGetValue(GetType(), out f)) return f(this);
            return false;
        }

        /// <summary>Box of the parent against the box of the other mask's parent.</summary>
        public virtual bool collideMask(Mask other)
        {
            return parent.x - parent.originX + parent.width > other.parent.x - other.parent.originX
                && parent.y - parent.originY + parent.height > other.parent.y - other.parent.originY
                && parent.x - parent.originX < other.parent.x - other.parent.originX + other.parent.width
                && parent.y - parent.originY < other.parent.y - other.parent.originY + other.parent.height;
        }

        public virtual bool collideHitbox(Hitbox hitbox)
        {
            return hitbox.collideMask(this);
        }

        /// <summary>
        /// Smallest and largest dot product of the shape's corners with axis, relative to the
        /// parent's position.
        /// </summary>
        public virtual void project(Vector2 axis, Projection projection)
        {
            projectBox(axis, projection, -parent.originX, -parent.originY, parent.width, parent.height);
        }

        protected static void projectBox(Vector2 axis, Projection projection, float left, float top, float w, float h)
        {
            float a = left * axis.X + top * axis.Y;
            float b = (left + w) * axis.X + top * axis.Y;
            float c = left * axis.X + (top + h) * axis.Y;
            float d = (left + w) * axis.X + (top + h) * axis.Y;
            projection.min = Math.Min(Math.Min(a, b), Math.Min(c, d));
            projection.max = Math.Max(Math.Max(a, b), Math.Max(c, d));
        }

        /// <summary>Writes the mask's bounds into the parent's box.</summary>
        public virtual void update()
        {
        }

        public virtual void render(SpriteBatch spriteBatch)
        {
            Primitives2D.DrawRectangle(spriteBatch, new Rectangle((int)(parent.x - parent.originX), (int)(parent.y - parent.originY), parent.width, parent.height), Color.CornflowerBlue);
        }
    }
}
