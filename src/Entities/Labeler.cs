/*
 * Shows its label as text through a SpriteText graphic, drawn only while Result differs from
 * State. added sets Result to !State, so the text starts visible.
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
    public class Labeler : CSwitch, ISwitch
    {
        SpriteText img;
        public Labeler(float x, float y) : base(x,y)
        {
            this.img = new SpriteText(Global.fontPixelEmulator);
            this.addGraphic(img);
            img.x = x;
            img.y = y;

            renderpath = false;
            this.PAUSE = true;
            this.layer = -103;
        }

        public override void added()
        {
            base.added();
            this.Result = !this.State;
            img.text = label;
        }

        public override void render(SpriteBatch spritebatch)
        {
            if (Result != State)
                base.render(spritebatch);

            // The text position is set after drawing, so a moved Labeler's text catches up on the
            // next render.
            img.x = x;
            img.y = y;
        }

    }
}
