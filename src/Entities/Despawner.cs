/*
 * Removes whatever entity overlaps it, found each update by collide on CollideType.none at its own
 * position. The Behavior property chooses between removing the entity from the world outright and
 * calling its destroy. Recursive extends the removal to the entity's parent and children, and to
 * theirs in turn.
 */
using System;
using System.Linq;

using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Engine.masks;
using NowherePatrol.Engine.graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace NowherePatrol.Entities
{
    public class Despawner : CSwitch, ISwitch
    {
        private bool ForceRemove = false;
        private bool Recursive = false;

        public Despawner(float x, float y) : base(x, y)
        {
            renderpath = false;
        }

        public override void added()
        {
            base.added();

            // Starts with Result differing from State, the triggered case in CSwitch terms.
            this.Result = !this.State;

            if (property.ContainsKey("Behavior"))
                ForceRemove = property["Behavior"] == "Remove";
            if (property.ContainsKey("Recursive"))
                Recursive = Boolean.Parse(property["Recursive"]);
        }

        public override void update()
        {
            base.update();
            var e = collide(CollideType.none, x, y);
            if (e != null)
            {
                del(e);
            }
        }

        /// <summary>
        /// Removes e first, then walks to its parent, then to its children. Children already listed
        /// in FP.world._remove are skipped.
        /// </summary>
        public void del(Entity e)
        {
            if (Recursive)
            {
                this.DoRemove(e);
                if (e.parent != null)
                    del(e.parent);
                if (e.children != null && e.children.Count > 0)
                {
                for (int i = 0; i < e.children.Count; i++)
                {
                    if (!FP.world._remove.Contains(e.children[i]))
                        del(e.children[i]);
                }
                }
            }
            else 
            {
                this.DoRemove(e);
            }
        }

        public void DoRemove(Entity e)
        {
            // Behavior = Remove takes the entity out through FP.world.remove; any other value
            // calls the entity's own destroy.
            if (ForceRemove)
                FP.world.remove(e);
            else
                e.destroy();
        }

    }
}
