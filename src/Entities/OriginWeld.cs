/*
 * Pins all its children to the parent's WeldVector on every update, after calling PopulateFamily
 * once on the first update.
 */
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
    public class OriginWeld : Weld
    {
        public bool _add = false;
        public OriginWeld(float x, float y) : base(x,y)
        {
        }

        public override void update()
        {
            base.update();
            if (!_add)
            {
                _add = true;

                this.PopulateFamily();
            }

            // parent is dereferenced for each child, and child positions are overwritten each
            // update, so any movement of the children themselves is discarded.
            foreach (var e in children)
            {
                e.x = parent.WeldVector.X;
                e.y = parent.WeldVector.Y;
            }
        }
    }
}
