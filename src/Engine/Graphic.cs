using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol.Engine
{
    /// <summary>
    /// Base of everything an Entity can draw. Position is absolute (world pixels); the owning
    /// entity moves its graphics itself.
    /// </summary>
    public class Graphic
    {
        public bool visible = true;
        /// <summary>
        /// When false, the world skips update() for this graphic.
        /// </summary>
        public bool active = true;
        public int layer = 0;
        public Effect shader;
        public Texture2D texture;

        public virtual float x { get; set; }
        public virtual float y { get; set; }
        public virtual float Scale { get; set; } = 1f;

        public virtual void update()
        {
        }

        public virtual void render(SpriteBatch target)
        {
        }
    }
}
