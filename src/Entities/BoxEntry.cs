/*
 * Shows one dialogue box for a speaker, with the text on the left or right side of a bar. update
 * counts frames and starts advancing the text only after 15 of them. render eases the box toward
 * the bar's Y, fades the box in, draws it as two overlapping rectangles, then places and draws the
 * text and sets up the speaker's name label.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol.Entities
{
    public class BoxEntry
    {
        public SpriteText Text;
        public SpriteText Name;
        private Color c;

        public Identity Person;

        public bool Left = true;

        float y = 0f;
        float x = 0f;

        int delay = 0;

        public BoxEntry(Identity Person, SpriteText Text, bool Left = true)
        {
            this.Person = Person;
            this.Text = Text;
            this.Left = Left;

            // Starts two thirds of the way down the view; render then eases it toward barY.
            y = Game1.cam.UnCentered.Y + Game1.HEIGHT / 3 * 2;
            Name = new SpriteText(Global.fontPixelEmulator);
            c = Color.Black;
            c.A = 0;
        } 

        public void update()
        {
            delay++;
            if (delay > 15)
                Text.update();
        }

        public void render(SpriteBatch T, float barX, float barY)
        {
            int margin = 8;

            // Moves 30% of the remaining distance on each render, so y 200 toward barY 100 goes to
            // 170, then 149.
            y = FP.lerp(y, barY, .3F);
            int width = (int)Text.maxLineWidth + margin * 2;
            int height = (int)Text.height + 24;

            // The box is drawn at half of c.A as it was before this render's fade step, and c.A
            // starts at 0, so the first frame draws a fully transparent box.
            Color col = new Color(c, c.A / 2);
            c.A = (byte)FP.lerp(c.A, 255, .2F);

            // barX is taken as the box centre for the left side; the right side instead uses a
            // 160-pixel span from the shifted barX.
            barX -= width / 2;

            // One rectangle is inset 1 px vertically and the other 1 px horizontally, so together
            // they cover everything except the four corner pixels.
            Primitives2D.FillRectangle(T, new Rectangle((int)(Left ? barX : barX + 160 - width - 4), (int)(y) + 1 + 3, width, height - 2), col);
            Primitives2D.FillRectangle(T, new Rectangle((int)(Left ? barX + 1 : barX + 160 + 1 - width - 4), (int)(y) + 3, width - 2, height), col);

            Text.x = (Left ? barX + margin : barX + 160 - width + margin - 4);
            // This is set after the width is measured, so a full line measured on a later render
            // gives a box of 240 + 16 = 256 pixels.
            Text.maxLineWidth = 256 - margin * 2;
            Text.y = y + margin / 2 + 3;
            Text.TypeWrite = true;
            Text.DropShadow = false;
            Text.render(T);

            SpriteText Name = this.Name;
            Name.DropShadow = true;
            Name.text = (Person.Name);
            Name.x = (Left ? barX + 1 : barX + 1 + (160 - Name.width - 5));
            Name.TypeWrite = false;
            Name.y = (int)(y) - 7 - 4 + 2;
        }
    }
}
