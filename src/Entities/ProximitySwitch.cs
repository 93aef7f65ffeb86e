/*
 * A Switch that stays on only while something of a chosen collision type overlaps it, rather than
 * toggling on hits. The Option property names the type. The parent is moved to its triggered case
 * when an overlap starts and back to its resting case when it ends.
 */
using System;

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
    public class ProximitySwitch : Switch
    {
        public ProximitySwitch(float x, float y):base(x,y)
        {
            debugDraw = false;
            type = CollideType.none;
            this.layer = -11;
        }

        protected override void Check()
        {
            // Option must be present. Its lowercased value is parsed as a CollideType name, and
            // the value All makes Check do nothing.
            if (property["Option"] != "All")
            {
                if (collide((CollideType)Enum.Parse(typeof(CollideType),property["Option"].ToLower()),x,y) != null)
                {
                    Result = true;
                    if (parent != null)
                    {
                        CSwitch s = (CSwitch)parent;
                        if (s.Result == s.State)
                            s.Result = !s.State;
                    }
                }else{
                    Result = false;
                    if (parent != null)
                    {
                        CSwitch s = (CSwitch)parent;
                        if (s.Result != s.State)
                            s.Result = s.State;
                    }
                }
            }
        }

        protected override void moveImage()
        {
            // Centres the image over the block's width, 16 px above it, at alpha 64.
            img.x = x + levelWidth/2f;
            img.origin.X = img.width/2;
            img.y = y - 16;
            img.color.A = 64;
        }
    }
}
