using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol.Engine
{
    /// <summary>
    /// A world object. (x, y) is its position; its hitbox is the box at (x - originX, y - originY)
    /// of width by height, set by setHitbox or by the mask. Lower layers draw later (on top).
    /// </summary>
    public class Entity
    {
        public delegate void CREATE(Entity e);
        public delegate void UPDATE(Entity e);
        public delegate void RENDER(SpriteBatch target);

        #region Position and size

        private float _posX, _posY;
        public virtual float x { get { return _posX; } set { _posX = value; } }
        public virtual float y { get { return _posY; } set { _posY = value; } }

        public int width, height;
        public int originX, originY;

        public float halfWidth { get { return width / 2f; } }
        public float halfHeight { get { return height / 2f; } }

        /// <summary>Centre of the hitbox.</summary>
        public float cX { get { return x - originX + width / 2f; } }
        public float cY { get { return y - originY + height / 2f; } }

        public Vector2 Center
        {
            get { return new Vector2(cX, cY); }
            set { x = value.X + originX - width / 2f; y = value.Y + originY - height / 2f; }
        }

        public Vector2 Position
        {
            get { return new Vector2(x, y); }
            set { x = value.X; y = value.Y; }
        }

        /// <summary>Bottom edge of the hitbox.</summary>
        public float bottom { get { return y - originY + height; } }
        public float right { get { return x - originX + width; } }

        public Vector2 Size
        {
            get { return new Vector2(width, height); }
            set { width = (int)value.X; height = (int)value.Y; }
        }

        /// <summary>Spawn point: the position given to the constructor.</summary>
        public Vector2 StartPosition;
        public float startX { get { return StartPosition.X; } set { StartPosition.X = value; } }
        public float startY { get { return StartPosition.Y; } set { StartPosition.Y = value; } }

        /// <summary>Size and rotation given in the level data.</summary>
        public int levelWidth, levelHeight;
        public float levelAngle;

        /// <summary>
        /// Point where welds attach, and impulses a weld gives to the first and last point. For a
        /// plain entity all three are its position.
        /// </summary>
        public virtual Vector2 WeldVector { get { return Position; } set { Position = value; } }
        public virtual Vector2 FirstImpulse { get { return Vector2.Zero; } set { x += value.X; y += value.Y; } }
        public virtual Vector2 LastImpulse { get { return Vector2.Zero; } set { x += value.X; y += value.Y; } }
        public float WeldAngle;

        #endregion

        #region State

        /// <summary>The world this entity is in or is being added to; null once removed.</summary>
        public World world;
        /// <summary>True while the entity is in its world's update list.</summary>
        public bool _added;

        public int layer = 0;
        /// <summary>While time is stopped only entities with priority above 0 are updated.</summary>
        public int priority = 0;
        public string label = "";
        /// <summary>Initializer key this entity was created with (Scene.GetCreate).</summary>
        public string typelabel;

        public CollideType type = CollideType.none;
        public bool collidable = true;
        public bool solid;
        public bool visible = true;
        public bool active = true;
        public bool destroyed;
        public bool debugDraw;
        public bool DEBUGDRAWOVERRIDE;

        /// <summary>Scratch slots for scripts.</summary>
        public Vector4 INDEX;

        /// <summary>Run by destroy().</summary>
        public Action destroyeffect;

        /// <summary>Collision candidates given by the world's quadtree.</summary>
        public List<Entity> retrieve;

        #endregion

        #region Level data

        public Dictionary<string, string> property = new Dictionary<string, string>();
        public XmlNode Serial;
        public List<EntityLink> LinkContainers = new List<EntityLink>();
        public PathLine Pathline;
        /// <summary>Link passwords: this entity is the child of parentID and the parent of childIDs.</summary>
        public string parentID = "";
        public List<string> childIDs = new List<string>();
        public List<Entity> children = new List<Entity>();
        public Entity parent;

        #endregion

        #region Scripts

        /// <summary>Drawn by render() after the graphics.</summary>
        public RENDER RenderScript;
        /// <summary>Run at the start of update().</summary>
        public UPDATE PreUpdateScript;
        /// <summary>Run by update() after PreUpdateScript.</summary>
        public Action UpdateAction;

        #endregion

        #region Graphics and mask

        public Graphic graphic;
        private readonly List<Graphic> _graphics = new List<Graphic>();

        private Mask _mask;
        private Mask _hitbox;

        /// <summary>
        /// Collision mask; null means the entity's own box. Assigning a mask makes this entity its
        /// parent and lets it set the box.
        /// </summary>
        public Mask mask
        {
            get { return _mask; }
            set
            {
                _mask = value;
                if (value != null)
                {
                    value.parent = this;
                    if (value.list == null) value.update();
                }
            }
        }

        /// <summary>Mask standing for the entity's own box.</summary>
        private Mask HITBOX
        {
            get
            {
                if (_hitbox == null) _hitbox = new Mask { parent = this };
                return _hitbox;
            }
        }

        #endregion

        public Entity() : this(0, 0)
        {
        }

        public Entity(float x, float y) : this(x, y, null, null)
        {
        }

        public Entity(float x, float y, Graphic graphic) : this(x, y, graphic, null)
        {
        }

        public Entity(float x, float y, Graphic graphic, Mask mask)
        {
            this.x = x;
            this.y = y;
            startX = x;
            startY = y;
            this.graphic = graphic;
            if (mask != null) this.mask = mask;
        }

        #region Hooks

        public virtual void added()
        {
        }

        public virtual void removed()
        {
        }

        public virtual void update()
        {
            if (PreUpdateScript != null) PreUpdateScript(this);
            if (UpdateAction != null) UpdateAction();
        }

        /// <summary>Updates the graphic and the added graphics that are active.</summary>
        internal void updateGraphics()
        {
            if (graphic != null && graphic.active) graphic.update();
            for (int i = 0; i < _graphics.Count; i++)
                if (_graphics[i].active) _graphics[i].update();
        }

        public virtual void render(SpriteBatch target)
        {
            if (graphic != null && graphic.visible) graphic.render(target);
            for (int i = 0; i < _graphics.Count; i++)
                if (_graphics[i].visible) _graphics[i].render(target);
            if (RenderScript != null) RenderScript(target);
            if (debugDraw && mask != null) mask.render(target);
        }

        /// <summary>Marks the entity destroyed, runs destroyeffect and removes it from its world.</summary>
        public virtual void destroy()
        {
            destroyed = true;
            if (destroyeffect != null) destroyeffect();
            (world ?? FP.world).remove(this);
        }

        public virtual void moveTo(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>Extra data lines given to the entity; none by default.</summary>
        public virtual void InputMeta(string[] line)
        {
        }

        public virtual void Dispose()
        {
        }

        #endregion

        #region Graphics

        /// <summary>
        /// The first graphic becomes graphic; later ones are kept alongside it and drawn after it.
        /// </summary>
        public Graphic addGraphic(Graphic g)
        {
            if (graphic == null) graphic = g;
            else _graphics.Add(g);
            return g;
        }

        public void setHitbox(int width, int height, int originX = 0, int originY = 0)
        {
            this.width = width;
            this.height = height;
            this.originX = originX;
            this.originY = originY;
        }

        #endregion

        #region Collision

        /// <summary>
        /// e has any of the type flags; CollideType.none asks for any entity at all (Despawner
        /// removes whatever it overlaps).
        /// </summary>
        private static bool matches(Entity e, CollideType type)
        {
            return type == CollideType.none || (e.type & type) != 0;
        }

        private bool boxesOverlap(Entity e)
        {
            return x - originX + width > e.x - e.originX
                && y - originY + height > e.y - e.originY
                && x - originX < e.x - e.originX + e.width
                && y - originY < e.y - e.originY + e.height;
        }

        /// <summary>Overlap test at the current position: boxes first, then masks.</summary>
        private bool overlaps(Entity e)
        {
            if (!boxesOverlap(e)) return false;
            if (_mask == null)
                return e._mask == null || e._mask.collide(HITBOX);
            return _mask.collide(e._mask ?? e.HITBOX);
        }

        /// <summary>
        /// Runs test with the entity moved to (x, y), then puts it back. The position is only
        /// touched when it differs, since some subclasses move other things when it is set.
        /// </summary>
        private T at<T>(float x, float y, Func<T> test)
        {
            float ox = this.x, oy = this.y;
            bool moved = ox != x || oy != y;
            if (moved) { this.x = x; this.y = y; }
            try { return test(); }
            finally { if (moved) { this.x = ox; this.y = oy; } }
        }

        private IEnumerable<Entity> candidates()
        {
            World w = world ?? FP.world;
            return w == null ? Enumerable.Empty<Entity>() : w._update;
        }

        /// <summary>
        /// The collidable entity of the type (any of its flags) overlapping this one at (x, y) that joined the world
        /// last: a part a boss adds over its body (a weak point, a hand) is found before the body.
        /// </summary>
        public Entity collide(CollideType type, float x, float y, Entity exclude = null)
        {
            if (!collidable) return null;
            return at(x, y, () =>
            {
                List<Entity> list = (world ?? FP.world)?._update;
                for (int i = (list?.Count ?? 0) - 1; i >= 0; i--)
                {
                    Entity e = list[i];
                    if (e != this && e != exclude && e.collidable && matches(e, type) && overlaps(e))
                        return e;
                }
                return null;
            });
        }

        public List<Entity> collideList(CollideType type, float x, float y)
        {
            List<Entity> list = new List<Entity>();
            if (!collidable) return list;
            return at(x, y, () =>
            {
                foreach (Entity e in candidates())
                    if (e != this && e.collidable && matches(e, type) && overlaps(e))
                        list.Add(e);
                return list;
            });
        }

        public bool touch(CollideType type, float x, float y)
        {
            return collide(type, x, y) != null;
        }

        /// <summary>Whether this entity at (x, y) overlaps e.</summary>
        public bool collideWith(Entity e, float x, float y)
        {
            if (!collidable || !e.collidable) return false;
            return at(x, y, () => overlaps(e));
        }

        private static Entity _rectEntity;

        /// <summary>Whether this entity at (x, y) overlaps the rectangle.</summary>
        public bool collideRect(float x, float y, float rX, float rY, float rWidth, float rHeight)
        {
            if (x - originX + width >= rX && y - originY + height >= rY
                && x - originX <= rX + rWidth && y - originY <= rY + rHeight)
            {
                if (_mask == null) return true;
                if (_rectEntity == null) _rectEntity = new Entity();
                _rectEntity.x = rX;
                _rectEntity.y = rY;
                _rectEntity.originX = _rectEntity.originY = 0;
                _rectEntity.width = (int)rWidth;
                _rectEntity.height = (int)rHeight;
                return at(x, y, () => _mask.collide(_rectEntity.HITBOX));
            }
            return false;
        }

        /// <summary>Distance between positions, or between the nearest hitbox edges.</summary>
        public float distanceFrom(Entity e, bool useHitboxes = false)
        {
            if (!useHitboxes) return FP.distance(x, y, e.x, e.y);
            float ax = x - originX, ay = y - originY, bx = e.x - e.originX, by = e.y - e.originY;
            float dx = Math.Max(0, Math.Max(bx - (ax + width), ax - (bx + e.width)));
            float dy = Math.Max(0, Math.Max(by - (ay + height), ay - (by + e.height)));
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        #endregion

        #region Family

        /// <summary>
        /// Finds, in the world (live and pending), the entities whose parentID is one of this
        /// entity's childIDs (its children) and the entity that lists this entity's parentID among
        /// its childIDs (its parent). Links made in code (CreateLink, no IDs) are kept.
        /// </summary>
        public void PopulateFamily()
        {
            World w = world ?? FP.world;
            if (w == null) return;
            List<Entity> all = w._update.Concat(w._add).Distinct().ToList();
            if (childIDs.Count > 0) children = all.Where(e => e != this && e.parentID != "" && childIDs.Contains(e.parentID)).ToList();
            if (parentID != "") parent = all.FirstOrDefault(e => e != this && e.childIDs.Contains(parentID));
        }

        public static void CreateLink(Entity parent, IEnumerable<Entity> children)
        {
            foreach (Entity c in children)
                CreateLink(parent, c);
        }

        public static void CreateLink(Entity parent, Entity child)
        {
            if (!parent.children.Contains(child)) parent.children.Add(child);
            child.parent = parent;
        }

        /// <summary>Quadratic Bezier point at t from start to end, pulled toward control.</summary>
        public static Vector2 Bezier(Vector2 start, Vector2 control, Vector2 end, float t)
        {
            float u = 1 - t;
            return u * u * start + 2 * u * t * control + t * t * end;
        }

        #endregion
    }
}
