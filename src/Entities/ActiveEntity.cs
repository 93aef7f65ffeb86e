/*
 * Lets entities test whether they fall inside the camera view. SuperEntity adds a one-time step on
 * its first update: when the entity has properties, it adds a Textbox built from the first
 * property value to the world and removes it again at once.
 */
using System.Linq;

using NowherePatrol;
using NowherePatrol.Entities;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Poly2Tri;

namespace NowherePatrol.Entities
{
    public class ActiveEntity:Entity
    {
        public ActiveEntity() : base()
        {

        }
        public ActiveEntity(float x, float y) : base(x, y) { }
        /// <summary>
        /// The view rectangle starts at the camera's UnCentered corner and grows by radiusOut on
        /// every side, so radiusOut 16 gives a WIDTH+32 by HEIGHT+32 area.
        /// </summary>
        public bool onCamera(float radiusOut=0)
        {
            return collideRect(x, y, Game1.cam.UnCentered.X - radiusOut, Game1.cam.UnCentered.Y - radiusOut,
                Game1.WIDTH + (radiusOut * 2), Game1.HEIGHT + (radiusOut * 2));
        }
    }
    public class SuperEntity : ActiveEntity
    {
        public Vector2 spd;
        public float DMG = 0.1f;
        private bool init = false;

        public SuperEntity() : base()
        {

        }
        public SuperEntity(float x, float y) : base(x, y) { }
        public override void update()
        {
            base.update();
            // The init flag limits this to the first update, after base.update has already run.
            if (!init)
            {
                if (property.Count > 0)
                {
                    Textbox box;
                    FP.world.add(box=new Textbox(property.First().Value, this));
                    FP.world.remove(box);
                }
                init = true;
            }
        }
    }
}
