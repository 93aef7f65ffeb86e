/*
 * A relay whose Result is set plainly or, with the Swap property, toggled on every write.
 * NewResult sets its own Result and writes the value to children that aren't Signals. It also
 * pushes NewResult into every gate child, Signals included. Its sprite shows frame 0 when on.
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
    public class Signal : CSwitch, IGate, ISwitch
    {
        private bool _newresult;
        private Spritemap img;

        public bool NewResult { get { return _newresult; } set { _newresult = value;
            Result = value;
            foreach (var e in children)
            {
                CSwitch x = (CSwitch)e;
                if (!(x is Signal))
                    x.Result = value;
                if (x is IGate)
                {
                    ((IGate)x).NewResult = value;
                }
            }
        } }

        public override bool Result { get { return base.Result; } set {
            // With Swap, the written value is ignored and base.Result flips; since State is false
            // after added, tx simply toggles.
            if (swap)
            base.Result = !base.Result;
            else
                base.Result = value;
        } }

        int delay = 0;

        bool swap = false;

        public Signal(float x, float y):base(x,y)
        {
            img = new Spritemap(Game1.Request<Texture2D>("graphics/entity/scene"),new Rectangle(32,0,32,16),16,16,null);
            graphic = img;
        }


        public override void added()
        {
            base.added();
            if (property.ContainsKey("Swap"))
            {
                swap = Boolean.Parse(property["Swap"]);
            }
            // base.added has already copied the ON or NOT State into tx, so such a Signal starts
            // with Result true while State is false.
            State = false;
        }

        public override void update()
        {
            base.update();
        }

        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);

            // Frame 0 for true and 1 for false, from a 32x16 region cut into 16x16 frames.
            int frame = Result ? 0 : 1;

            if (img != null)
            {
                img.frame = frame;
                moveImage();
            }
        }

        protected virtual void moveImage()
        {
            img.x = x;
            img.y = y;
        }
    }
}
