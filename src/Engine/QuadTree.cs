/*
 * Sorts entities by hitbox into nested rectangles so collision checks can fetch only the ones that
 * may overlap. insert sends each entity to the deepest child that fully holds its box, and a node
 * splits into four once more than MaxObjects stay with it. retrieve follows the same path with a
 * query box, gathering each visited node's list. clear drops entities and children but keeps
 * bounds.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NowherePatrol.Engine
{
    /// <summary>
    /// Region quadtree over entity hitboxes. Entities that straddle a split, or lie outside the
    /// bounds, stay in the node above.
    /// </summary>
    public class QuadTree
    {
        private const int MaxObjects = 10;
        private const int MaxLevels = 5;

        public Rectangle bounds;
        private readonly int level;
        private readonly List<Entity> objects = new List<Entity>();
        private QuadTree[] nodes;

        public QuadTree(Rectangle bounds) : this(0, bounds)
        {
        }

        private QuadTree(int level, Rectangle bounds)
        {
            this.level = level;
            this.bounds = bounds;
        }

        public void clear()
        {
            objects.Clear();
            nodes = null;
        }

        private void split()
        {
            // Halves round down and the right and bottom children take the remainder: width 101
            // gives a 50-wide child at x and a 51-wide one at x + 50.
            int w = bounds.Width / 2, h = bounds.Height / 2;
            int x = bounds.X, y = bounds.Y;
            nodes = new QuadTree[4];
            // Children are in the order top-right, top-left, bottom-left, bottom-right, and
            // getIndex returns the first one that holds a box.
            nodes[0] = new QuadTree(level + 1, new Rectangle(x + w, y, bounds.Width - w, h));
            nodes[1] = new QuadTree(level + 1, new Rectangle(x, y, w, h));
            nodes[2] = new QuadTree(level + 1, new Rectangle(x, y + h, w, bounds.Height - h));
            nodes[3] = new QuadTree(level + 1, new Rectangle(x + w, y + h, bounds.Width - w, bounds.Height - h));
        }

        private static Rectangle box(Entity e)
        {
            return new Rectangle((int)(e.x - e.originX), (int)(e.y - e.originY), e.width, e.height);
        }

        /// <summary>
        /// Index of the child node that holds r entirely, or -1.
        /// </summary>
        private int getIndex(Rectangle r)
        {
            if (nodes == null) return -1;
            for (int i = 0; i < 4; i++)
                if (nodes[i].bounds.Contains(r)) return i;
            return -1;
        }

        public void insert(Entity e)
        {
            Rectangle r = box(e);
            int index = getIndex(r);
            if (index != -1)
            {
                nodes[index].insert(e);
                return;
            }
            objects.Add(e);
            // A node splits only once, on the 11th object that stays in it, while level is under 5
            // and both sides exceed 1 pixel; after that, straddling objects pile up here without
            // limit.
            if (nodes == null && objects.Count > MaxObjects && level < MaxLevels && bounds.Width > 1 && bounds.Height > 1)
            {
                split();
                // Walks backwards so that RemoveAt does not shift the next object to visit.
                for (int i = objects.Count - 1; i >= 0; i--)
                {
                    int k = getIndex(box(objects[i]));
                    if (k != -1)
                    {
                        nodes[k].insert(objects[i]);
                        objects.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Fills a new list into 'into' with every entity that may overlap e (its own node, the
        /// nodes above, and all nodes below when e straddles a split).
        /// </summary>
        public List<Entity> retrieve(ref List<Entity> into, Entity e)
        {
            // The caller's list is replaced, not appended to, and it includes e itself when e was
            // inserted.
            into = new List<Entity>();
            collect(into, box(e));
            return into;
        }

        private void collect(List<Entity> into, Rectangle r)
        {
            into.AddRange(objects);
            if (nodes == null) return;
            int index = getIndex(r);
            if (index != -1)
                nodes[index].collect(into, r);
            else
                foreach (QuadTree n in nodes)
                    if (n.bounds.Intersects(r)) n.collect(into, r);
        }
    }
}
