/*
 * Hangs its children on a physics Chain. On the first update it builds a Chain at the parent's
 * position, with one link size per child, and adds it to the world. On every update after that, it
 * moves the children onto the chain's point masses, pulls the chain's anchor toward the parent's
 * WeldVector and turns the parent to face the first child. When none of the children has been
 * added, the chain and the weld remove themselves.
 */
using System;
using System.Collections.Generic;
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
    public class ChainWeld : Weld
    {
        public Chain chain;
        public bool closeAnchor = true;
        public bool closeLinks = true;

        private float sizepercentage = 0.15f;
        private bool _added = false;

        List<float> sizes = new List<float>();

        public ChainWeld()
        {
        }

        public ChainWeld(float sizePercentage)
        {
            sizepercentage = sizePercentage;
            // This form also leaves the anchor loose: ten link sizes instead of a twentieth of
            // one.
            closeAnchor = false;
        }
        
        public ChainWeld(float x, float y) : base(x,y)
        {
        }

        public override void update()
        {
            base.update();

            int segments = 1;

            if (!_added)
            {
                _added = true;

                this.PopulateFamily();

                foreach (var e in children)
                {
                    Entity c = e;
                    // Link size is the square root of the child's area times sizepercentage; a
                    // 32x8 child gives 16 x 0.15 = 2.4.
                    sizes.Add((float)Math.Sqrt(c.width * c.height) * sizepercentage);
                }
                chain = new Chain(parent.x, parent.y, sizes, segments);

                FP.world.add(chain);
            }
            else
            {
                chain.visible = this.visible;
            }

            int j = 0;
            int jj = 0;

            for (int i = 0; i < children.Count; i++)
            {
                var e = children[i];
                // Children not yet added are skipped and counted in jj. With closeLinks they also
                // shift later children back by j, so the added ones take consecutive point masses:
                // for A (not added), B, C, B uses pointMasses[1] and C uses pointMasses[2].
                if (!e._added)
                {
                    jj++;
                    if (closeLinks)
                        j++;
                        continue;
                }
                i -= j;

                e.x = chain.pointMasses[(i * segments) + 1].x;
                e.y = chain.pointMasses[(i * segments) + 1].y;
                e.WeldAngle = chain.pointMasses[(i * segments) + 1].constraints.First().Angle;

                i += j;
            }

            // An empty children list also meets this test.
            if (jj == children.Count)
            {
                FP.world.remove(chain);
                FP.world.remove(this);
                return;
            }

            var anchor = new Vector2(chain.x, chain.y);
            // The third argument is 5% of the first link size with closeAnchor and ten times that
            // size otherwise: 0.12 or 24 for a 2.4 link.
            FP.anchorTo(ref anchor, parent.WeldVector, closeAnchor ? sizes.First() * 0.05f : sizes.First() * 10f);
            chain.x = anchor.X;
            chain.y = anchor.Y;

            parent.WeldAngle = FP.angle(children.First().x, children.First().y, parent.WeldVector.X, parent.WeldVector.Y);
        }
    }
}
