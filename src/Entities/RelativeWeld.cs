/*
 * Carries its children along with the parent. Plain entities keep their starting offset from the
 * parent. MovingPlatform children, together with their path nodes, are shifted by how far the
 * parent's WeldVector moved since the last update. It also sets itself as each child's parent.
 */
using System;
using System.Collections.Generic;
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
    public class RelativeWeld : Weld
    {
        Vector2 parentprev;
        Vector2 parentpos;
        
        List<Vector2> OffsetWeld = null;
        public RelativeWeld(float x, float y) : base(x,y)
        {
        }

        int check = 0;
        public override void update()
        {
            base.update();
            // OffsetWeld only marks that PopulateFamily has run; the first update moves nothing.
            if (OffsetWeld == null)
            {
                OffsetWeld = new List<Vector2>();
                this.PopulateFamily();
            }else{

                foreach(var e in children)
                {
                    int i = children.IndexOf(e);
                    if (!(e is MovingPlatform))
                    {
                        // Parent start (100,50), child start (120,40) and parent now at (110.6,50)
                        // give moveTo(floor 130.6, 40) = (130, 40).
                        e.moveTo((float)Math.Floor(parent.x + (e.startX-parent.startX)),(float)Math.Floor(parent.y + (e.startY-parent.startY)));
                    }else{
                    if (e.Pathline != null)
                    {
                        for (int j = 0; j < e.Pathline.nodes.Length; j++)
                        {
                            e.Pathline.nodes[j] += parent.WeldVector - parentprev; 
                        }
                    }
                    e.x += parent.WeldVector.X - parentprev.X;
                    e.y += parent.WeldVector.Y - parentprev.Y;
                    }
                    e.parent = this;
                }

            }
            // Recorded on every update, the first included, so each delta covers one update.
            parentprev = new Vector2(parent.WeldVector.X,parent.WeldVector.Y);

        }
    }
}
