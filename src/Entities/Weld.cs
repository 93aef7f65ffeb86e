/*
 * Base entity for the weld types, which act on their parent's WeldVector and their children; it
 * adds nothing to Entity.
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
    public class Weld : Entity
    {
        public Weld(float x, float y) : base(x,y)
        {
        }
        
        /// <summary>
        /// The parameterless form used by ChainWeld's constructors that take no position.
        /// </summary>
        public Weld() : base()
        {
        }

        public override void added()
        {
            base.added();
        }
    }
}
