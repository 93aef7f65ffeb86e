using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;

namespace NowherePatrol.Entities
{
    /// <summary>
    /// Entity that travels along its Pathline, taking time frames per segment, and carries what
    /// it moves into. Base of CameraLock, BreakableBlock and every switch and gate. It is a
    /// SuperEntity so that Player.getHit takes it (BreakableBlock) and it has DMG.
    /// </summary>
    public class MovingPlatform : SuperEntity
    {
        /// <summary>
        /// Movement of the last frame: the path step, or the scroll a subclass sets (CameraLock).
        /// </summary>
        public Vector2 speed = Vector2.Zero;

        /// <summary>
        /// True: the path moves the platform relative to where it was placed (the start node maps
        /// to its start position). False: its top-left follows the path nodes themselves.
        /// </summary>
        public bool offset = true;

        /// <summary>
        /// Frames taken for each path segment.
        /// </summary>
        public float time = 60;

        /// <summary>
        /// The world this platform was added to.
        /// </summary>
        public World _world;

        /// <summary>
        /// Draws the path while debugDraw is on.
        /// </summary>
        public bool renderpath = true;

        /// <summary>
        /// Holds the platform where it is on its path.
        /// </summary>
        public bool PAUSE = false;

        /// <summary>
        /// Set once the platform has gone over its whole path one time.
        /// </summary>
        public bool done = false;

        private int pathindex = 0;
        private float patht = 0;
        private int segments = 0;

        public MovingPlatform() : base()
        {
        }

        public MovingPlatform(float x, float y) : base(x, y)
        {
        }

        /// <summary>
        /// Starts or stops the path movement.
        /// </summary>
        public void pause()
        {
            PAUSE = !PAUSE;
        }

        public override void added()
        {
            base.added();
            _world = FP.world;
            if (Pathline != null)
                pathindex = Pathline.start;
        }

        public override void update()
        {
            base.update();
            if (Pathline != null && !PAUSE && Pathline.nodes.Length > 1)
            {
                Vector2 before = Position;
                int index = pathindex;
                Vector2 start = Pathline.nodes[Pathline.start];
                patht += World.Elapsed * 60f / Math.Max(time, 1);
                Vector2 point = PathLine.Tween(ref Pathline, ref pathindex, ref patht);
                if (pathindex != index && ++segments >= Pathline.nodes.Length - (Pathline.closed ? 0 : 1))
                    done = true;
                Position = offset ? point - start + StartPosition : point;
                speed = Position - before;
            }
            MoveCollided();
        }

        /// <summary>
        /// Moves the player along when it stands on the platform or the platform ran into it.
        /// </summary>
        protected virtual void MoveCollided()
        {
            if (speed == Vector2.Zero)
                return;
            Entity rider = collide(CollideType.player, x - speed.X, y - speed.Y - 1) ?? collide(CollideType.player, x, y);
            if (rider != null)
            {
                rider.x += speed.X;
                rider.y += speed.Y;
            }
        }

        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);
            if (renderpath && debugDraw && Pathline != null)
                for (int i = 0; i + 1 < Pathline.nodes.Length; i++)
                    Primitives2D.DrawLine(spritebatch, Pathline.nodes[i], Pathline.nodes[i + 1], Color.Yellow);
        }
    }
}
