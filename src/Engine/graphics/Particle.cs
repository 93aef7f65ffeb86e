using Microsoft.Xna.Framework;

namespace NowherePatrol.Engine.graphics
{
    /// <summary>
    /// A particle type, and (copied by Emitter.play) one live particle. The update delegate runs
    /// once per emitter update with t counting those updates from 0, until it sets removed.
    /// </summary>
    public class Particle
    {
        /// <summary>
        /// Updates since the particle was emitted; 0 on its first update.
        /// </summary>
        public float t;

        /// <summary>
        /// The emitter's args laid over the type's defaults.
        /// </summary>
        public float[] property;
        public float[] defaults;

        public Vector2 Position, StartPosition;
        public float Scale = 1f;

        /// <summary>
        /// Rotation in degrees, y up like FP.angle.
        /// </summary>
        public float Angle;
        public Color Color = Color.White;

        /// <summary>
        /// The sheet drawn; a live particle has its own copy, sized to the played animation's
        /// frames.
        /// </summary>
        public Spritemap anim;

        /// <summary>
        /// The animation a live particle plays on anim.
        /// </summary>
        public Animation animation;
        public bool removed;
        public Emitter.particleDelegate update;

        public Particle(Emitter.particleDelegate update)
        {
            this.update = update;
        }

        public Particle(float[] defaults, Spritemap sheet, Emitter.particleDelegate update, Animation anim = null)
        {
            this.defaults = defaults;
            this.anim = sheet;
            this.update = update;
            this.animation = anim;
        }

        internal Particle copy()
        {
            return (Particle)MemberwiseClone();
        }

        public void Move(float x, float y)
        {
            Position = new Vector2(x, y);
        }

        public void MoveBy(float x, float y)
        {
            Position += new Vector2(x, y);
        }

        /// <summary>
        /// Moves the particle and its start point.
        /// </summary>
        public void MoveAll(float x, float y)
        {
            Position = StartPosition = new Vector2(x, y);
        }
    }
}
