/*
 * An entity whose per-frame behaviour comes from the Update and Render delegates, which a scene
 * initializer attaches. Until an initializer matching its label is found, update returns early and
 * retries on each frame, so neither base.update nor Update runs. Labels that equal event, are
 * empty, or contain manual skip the lookup.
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
    public class LiteEntity : Entity
    {
        public const string MANUAL = "manual";
        public delegate void UPDATE(Object o);
        public delegate void RENDER (SpriteBatch TARGET);

        public Func<object,object> Proxy;

        public UPDATE Update;
        public RENDER Render;

        public float[] vars = new float[1];

        public bool INITIALIZED = false;
        /// <summary>
        /// Marks an entity that outlives room resets (Scene.Reset keeps it out of removeAll).
        /// </summary>
        public bool Persistent = false;

        public LiteEntity() : base()
        {
        }

        public LiteEntity(float x, float y) : base(x, y)
        {
        }

        public override void update()
        {
            if (!INITIALIZED && label != "event" && !label.Contains(MANUAL) && label != "")
            {

                 // The text after the first $ names the initializer; without a $, the lowercased
                 // label is used. The key is then uppercased: door$Spring looks up SPRING and
                 // leaves label as door, while Crate looks up CRATE and keeps its label.
                 var initlabel = label.Contains("$") ? label.Split('$')[1] : label.ToLower();

                if (Scene.Initializers != null && Scene.Initializers.ContainsKey(initlabel.ToUpper()))
                {
                    this.typelabel = initlabel;
                    Scene.GetCreate(this,initlabel);
                    this.label = label.Split('$')[0];
                    this.INITIALIZED = true;
                }
                else
                {
                    return;
                }
            }
            base.update();
             
            // Update receives null as its argument.
            if (Update!= null)
                Update(null);
        }

        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);
            if (Render!= null)
                Render(spritebatch);
        }
    }
}
