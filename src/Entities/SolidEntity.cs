using System;
using System.Linq;
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;

namespace NowherePatrol.Entities
{
    /// <summary>
    /// Body that moves by spd one pixel at a time, x first and then y, against entities of the
    /// type given to step. Base of Enemy and Bullet. It is a SuperEntity, which gives it spd, DMG
    /// and onCamera: Player.getHit and Water take Enemies and Bullets as SuperEntities.
    /// </summary>
    public class SolidEntity : SuperEntity
    {
        /// <summary>
        /// True while the body touches something solid right below it; set by step when it moves
        /// against a type, left alone by step(CollideType.none).
        /// </summary>
        public bool onGround = false;

        /// <summary>
        /// Whether touching this body hurts the player (Player.update reads it on hazards).
        /// </summary>
        public bool ishazard = true;

        /// <summary>
        /// Types that step passes through even when they match the type it moves against.
        /// </summary>
        public CollideType ignore = CollideType.none;

        /// <summary>
        /// How many pixels step may lift the body to climb a slope before a sideways contact counts
        /// as a wall; 0 or less never climbs.
        /// </summary>
        public int maxslopedepth = 0;

        /// <summary>
        /// The entity met by the last contact, set before horizontal or vertical runs.
        /// </summary>
        public Entity other = null;

        /// <summary>
        /// The hitbox as a rectangle in world space.
        /// </summary>
        public Rectangle ScreenBounds
        {
            get { return new Rectangle((int)(x - originX), (int)(y - originY), width, height); }
        }

        // Sub-pixel remainder kept between steps, so slow speeds still move over several frames.
        private Vector2 counter = Vector2.Zero;

        public SolidEntity() : base()
        {
        }

        public SolidEntity(float x, float y) : base(x, y)
        {
        }

        /// <summary>
        /// Called when a sideways move is blocked; stops the horizontal speed.
        /// </summary>
        protected virtual void horizontal()
        {
            spd.X = 0;
        }

        /// <summary>
        /// Called when a vertical move is blocked; stops the vertical speed.
        /// </summary>
        protected virtual void vertical()
        {
            spd.Y = 0;
        }

        /// <summary>
        /// First solid of the given type at (px, py), skipping entities whose type has an ignore
        /// flag.
        /// </summary>
        private Entity solidAt(CollideType how, float px, float py)
        {
            if (ignore == CollideType.none)
                return collide(how, px, py);
            return collideList(how, px, py).FirstOrDefault(e => (e.type & ignore) == 0);
        }

        /// <summary>
        /// Moves by spd. With CollideType.none the move is free; otherwise the body stops at the
        /// first solid of that type on each axis and horizontal or vertical is called.
        /// </summary>
        public void step(CollideType how)
        {
            if (how == CollideType.none)
            {
                x += spd.X;
                y += spd.Y;
                return;
            }

            counter += spd;
            int h = (int)Math.Round(counter.X);
            int v = (int)Math.Round(counter.Y);
            counter.X -= h;
            counter.Y -= v;

            int sx = Math.Sign(h);
            for (; h != 0; h -= sx)
            {
                Entity e = solidAt(how, x + sx, y);
                if (e != null)
                {
                    // Looks for a free spot up to maxslopedepth pixels higher.
                    int lift = 1;
                    while (lift <= maxslopedepth && solidAt(how, x + sx, y - lift) != null)
                        lift++;
                    if (lift > maxslopedepth)
                    {
                        other = e;
                        counter.X = 0;
                        horizontal();
                        break;
                    }
                    y -= lift;
                }
                x += sx;
            }

            int sy = Math.Sign(v);
            for (; v != 0; v -= sy)
            {
                Entity e = solidAt(how, x, y + sy);
                if (e != null)
                {
                    other = e;
                    counter.Y = 0;
                    vertical();
                    break;
                }
                y += sy;
            }

            onGround = solidAt(how, x, y + 1) != null;
        }
    }
}
