/*
 * Couples its parent with its last child like a spring. On each update, once both are added, it
 * sets equal and opposite impulses along the line between the parent's WeldVector and the child's
 * position. If parent or children is missing, _add is cleared so that PopulateFamily is tried
 * again on the next update.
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
    public class TwinWeld : Weld
    {
        public bool _add = false;

        Vector2 ParentRemainder = new Vector2(0,0);
        Vector2 ParentNew = new Vector2(0,0);
        Vector2 ParentPrev = new Vector2(0,0);
        Vector2 ParentPos = new Vector2(0,0);

        Vector2 ChildRemainder = new Vector2(0,0);
        Vector2 ChildNew = new Vector2(0,0);
        Vector2 ChildPrev = new Vector2(0,0);
        Vector2 ChildPos = new Vector2(0,0);

        public TwinWeld(float x, float y) : base(x,y)
        {
        }

        public override void update()
        {
            base.update();
            if (!_add)
            {
                _add = true;
                PopulateFamily();

                if (parent == null || children == null)
                {
                    _add = false;
                    return;
                }
                ParentPos = ParentPrev = ParentNew = parent.WeldVector;
                ChildPos = ChildPrev = ChildNew = new Vector2(children.Last().x,children.Last().y);

                // Prints two blank lines and the parent's type name to the console when the link
                // is first made.
                Console.WriteLine();
                Console.WriteLine();
                Console.WriteLine(parent.GetType().ToString());
            }

            if (children.Count == 0 || parent == null)
            {
                _add = false;
                return;
            }
            var child = children.Last();

            ChildPrev = ChildPos;
            ChildPos = new Vector2(child.x,child.y);

            ParentPrev = ParentPos;
            ParentPos = parent.WeldVector;

            if (parent._added && child._added)
            {
                Vector2 delta = ChildPos - ParentPos;
                Vector2 z = delta;
                // Normalize is skipped for a zero delta, which leaves z at zero instead of
                // dividing by a zero length.
                if (delta != Vector2.Zero) z.Normalize();

                // The magnitude is 0.01 times the squared distance: delta (30,40) has length 50,
                // so 0.01 x 2500 = 25, giving imp1 = (15,20) and the child (-15,-20).
                Vector2 imp1 = z*delta.LengthSquared()*0.01f;
                Vector2 imp2 = -(z*delta.LengthSquared()*0.01f);

                parent.LastImpulse = imp1;
                child.FirstImpulse = imp2;
            }
        }
    }
}
