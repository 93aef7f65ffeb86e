/*
 * Base for the logic entities. It holds an output tx, an inversion flag State taken from the NOT
 * and ON properties, and t, the time Result was last written. PopulateFamily runs once, on the
 * first update.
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
    public class CSwitch : MovingPlatform, ISwitch
    {
        protected bool tx = false;
        private bool _state = false;

        private bool _added = false;

        public float t = 0; // time switched

        public bool State { get { return _state; } set { _state = value; } }
        /// <summary>
        /// Stores value XOR State and stamps t with Game1.t. With State true, writing true stores
        /// false. The getter returns the stored value as is.
        /// </summary>
        public virtual bool Result { get { return tx; } set { tx = State ? !value : value; t = Game1.t; } }
        
        public CSwitch(float x, float y) : base(x, y)
        {
            type = CollideType.none;
            debugDraw = false;

            DEBUGDRAWOVERRIDE = false;
        }

        public override void added()
        {
            base.added();
            if (property.ContainsKey("NOT") && property["NOT"] == "True")
                State = true;

            if (property.ContainsKey("ON"))
            {
                if (property["ON"] == "True")
                {
                    State = true;
                }
            }
            // tx equal to State is the resting case; Timer, Resetter and Labeler treat Result !=
            // State as triggered.
            tx = State;
        }

        public override void update()
        {
            base.update();
            if (!_added)
            {
                _added = true;
                PopulateFamily();
            }
        }
    }
}
