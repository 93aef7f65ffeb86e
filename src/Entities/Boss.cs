/*
 * Draws an enemy's HP bar as a screen-fixed HUD. Its frame pieces, its skull and its name are cut
 * from one texture. Every render they are placed relative to the camera so they stay at the bottom
 * centre of the screen. Update copies the name into the text and keeps HP within 0 to MAXHP.
 */
using NowherePatrol.Engine.graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace NowherePatrol.Entities
{
    public class Boss : Enemy
    {
        public Image HPFrame, HPFrameMid, NameFrame, Skull;
        public SpriteText Name;
        public string name = "test";

        public Boss(float x, float y, int HP)
            : base(x, y, HP)
        {
            Texture2D tex = Game1.Request<Texture2D>("graphics/ui/hud/boss_hud_frame");

            HPFrame = new Image(tex, new Rectangle(0, 0, 7, 13));
            // A one-pixel-wide column that render stretches horizontally by HP.
            HPFrameMid = new Image(tex, new Rectangle(6, 0, 1, 13));
            NameFrame = new Image(tex, new Rectangle(8, 0, 8, 8));
            Skull= new Image(tex, new Rectangle(16, 0, 16, 16));
            Name = new SpriteText(Global.fontPixelFraktur);

            layer = -9;

            addGraphic(HPFrame);
            addGraphic(HPFrameMid);
            addGraphic(NameFrame);
            addGraphic(Name);
            addGraphic(Skull);
        }

        public override void render(SpriteBatch spritebatch)
        {
            // Bottom centre of the visible screen, 16 pixels above the bottom edge, found by
            // offsetting from the camera's uncentred corner.
            Vector2 pos = Game1.cam.UnCentered + new Vector2((float)(Game1.WIDTH / 2), (float)(Game1.HEIGHT - 16));
            // The bar starts at pos: the frame's left end just before it, then the middle column
            // stretched over HP pixels; the skull sits left of the frame, the name above it.
            HPFrame.setpos(pos.X - HPFrame.width, pos.Y);
            HPFrameMid.setpos(pos);
            // Because the column is one pixel wide, HP 50 draws a middle section 50 pixels long.
            HPFrameMid.scaleX = HP;
            Skull.setpos(HPFrame.x - Skull.width, pos.Y);
            NameFrame.setpos(HPFrame.x, pos.Y - NameFrame.height);
            Name.x = NameFrame.x + NameFrame.width;
            Name.y = NameFrame.y;

            base.render(spritebatch);
        }

        public override void update()
        {
            base.update();

            Name.text = name;

            HP = MathHelper.Clamp(HP, 0, MAXHP);

            // Holding M lowers HP by one each update.
            if (Input.check(Keys.M))
                HP--;
        }
    }
}
