using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol.Engine
{
    /// <summary>
    /// Holds the entities. add/remove are queued and applied by updateLists; update runs every
    /// live entity; render draws them by layer (higher first) into the render targets that Game1
    /// composites.
    /// </summary>
    public class World
    {
        /// <summary>Frame time in seconds, as passed to update.</summary>
        public static float Elapsed;

        /// <summary>
        /// Layer that is drawn into its own target (1), which post effects can exclude; 1000 means
        /// no layer.
        /// </summary>
        public static int exclude = 1000;

        /// <summary>
        /// Targets in draw order: 0 layers behind exclude, 1 the exclude layer, 2 layers in front
        /// of it, 3 overlay layers (-998 and below) and everything drawn after base.render, which
        /// Game1 draws without post effects.
        /// </summary>
        public static RenderTarget2D[] renderTargets;
        /// <summary>The target being drawn into.</summary>
        public static RenderTarget2D current;

        /// <summary>Layers at or below this are overlays (scanlines, fader, HUD).</summary>
        private const int OverlayLayer = -998;

        public List<Entity> _update = new List<Entity>();
        public List<Entity> _add = new List<Entity>();
        public List<Entity> _remove = new List<Entity>();

        public QuadTree QuadTree;
        /// <summary>Level rectangle in pixels.</summary>
        public Rectangle bounds;
        /// <summary>The batch passed to the last render.</summary>
        public SpriteBatch spritebatch;
        /// <summary>True on frames where a fixed 60 Hz step has elapsed (Game1.TICK).</summary>
        public bool TICK;

        private bool begun = false;

        public World()
        {
            QuadTree = new QuadTree(bounds);
        }

        /// <summary>Whether the shared batch is open.</summary>
        public bool began { get { return Game1.began; } }

        public void beginBatch(DepthStencilState depth = null, Effect effect = null, BlendState blend = null)
        {
            Game1.beginBatch(depth, effect, blend);
        }

        public void endbatch()
        {
            Game1.endbatch();
        }

        /// <summary>Called once when the world starts (by the first update), and again by resets.</summary>
        public virtual void begin()
        {
            begun = true;
        }

        public virtual void update(float elapsed)
        {
            Elapsed = elapsed;
            TICK = Game1.TICK;
            if (!begun) begin();
            for (int i = 0; i < _update.Count; i++)
            {
                Entity e = _update[i];
                // An entity that destroy() has queued to leave is not updated again.
                if (e.active && !(e.destroyed && _remove.Contains(e))) e.update();
                e.updateGraphics();
            }
        }

        public virtual void render(SpriteBatch spritebatch, Matrix viewmatrix)
        {
            this.spritebatch = spritebatch;
            GraphicsDevice gd = spritebatch.GraphicsDevice;
            if (renderTargets == null)
            {
                renderTargets = new RenderTarget2D[4];
                for (int i = 0; i < renderTargets.Length; i++)
                    renderTargets[i] = new RenderTarget2D(gd, Game1.WIDTH, Game1.HEIGHT, false, SurfaceFormat.Color,
                        DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);
            }
            // OrderByDescending is stable, so within a layer earlier-added entities draw first.
            List<Entity> order = _update.Where(e => e.visible).OrderByDescending(e => e.layer).ToList();
            for (int t = 0; t < renderTargets.Length; t++)
            {
                current = renderTargets[t];
                gd.SetRenderTarget(current);
                gd.Clear(Color.Transparent);
                beginBatch();
                foreach (Entity e in order)
                    if (target(e.layer) == t) e.render(spritebatch);
                if (began) endbatch();
            }
        }

        private static int target(int layer)
        {
            if (layer <= OverlayLayer) return 3;
            if (layer > exclude) return 0;
            return layer == exclude ? 1 : 2;
        }

        #region Lists

        /// <summary>Queues e to join at the next updateLists; null is ignored.</summary>
        public Entity add(Entity e)
        {
            if (e == null) return null;
            if (e.world == this && (e._added || _add.Contains(e)))
            {
                _remove.Remove(e);
                return e;
            }
            e.world = this;
            _add.Add(e);
            return e;
        }

        /// <summary>Queues e to leave at the next updateLists (or drops it if it has not joined yet).</summary>
        public Entity remove(Entity e)
        {
            if (e == null || e.world != this) return e;
            if (_add.Remove(e))
            {
                if (!e._added) e.world = null;
                return e;
            }
            if (!_remove.Contains(e)) _remove.Add(e);
            return e;
        }

        public void removeList(IEnumerable<Entity> list)
        {
            foreach (Entity e in list) remove(e);
        }

        /// <summary>
        /// Takes every entity but those in keep out of the world at once (removed() runs for the
        /// live ones) and returns them.
        /// </summary>
        public List<Entity> removeAll(Entity[] keep)
        {
            HashSet<Entity> kept = new HashSet<Entity>(keep.Where(k => k != null));
            List<Entity> gone = _update.Where(e => !kept.Contains(e)).ToList();
            List<Entity> pending = _add.Where(e => !kept.Contains(e)).ToList();
            _update.RemoveAll(e => !kept.Contains(e));
            _add.RemoveAll(e => !kept.Contains(e));
            _remove.Clear();
            foreach (Entity e in gone)
            {
                e.removed();
                e._added = false;
                e.world = null;
            }
            foreach (Entity e in pending) e.world = null;
            gone.AddRange(pending);
            return gone;
        }

        /// <summary>
        /// Applies queued removals, then additions. Entities added by an added() hook join in the
        /// same call.
        /// </summary>
        public void updateLists()
        {
            if (_remove.Count > 0)
            {
                List<Entity> leaving = new List<Entity>(_remove);
                _remove.Clear();
                HashSet<Entity> set = new HashSet<Entity>(leaving);
                _update.RemoveAll(e => set.Contains(e));
                foreach (Entity e in leaving)
                {
                    e._added = false;
                    e.removed();
                    if (!e._added && !_add.Contains(e)) e.world = null;
                }
            }
            while (_add.Count > 0)
            {
                List<Entity> joining = new List<Entity>(_add);
                _add.Clear();
                foreach (Entity e in joining)
                {
                    if (e._added) continue;
                    _update.Add(e);
                    e._added = true;
                    e.added();
                }
            }
        }

        #endregion
    }
}
