/*
 * A block that is solid (CollideType.level) while Result is true and passable otherwise. It tiles
 * a 16x16 sprite over its level size, using frame 0 when solid. The Spritemap is drawn by hand
 * because it isn't set as the graphic.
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
    public class SwitchBlock : CSwitch, ISwitch
    {
        Spritemap img;

        bool _result = false;
        bool _state = false;

        public SwitchBlock(float x, float y) : base(x,y)
        {
            img = new Spritemap(Game1.Request<Texture2D>("graphics/entity/scene"),new Rectangle(0,0,32,16),16,16,null);
            layer = -13;
            debugDraw = false;
            
        }

        public override void update()
        {
            base.update();
            // The collision type follows Result on every update.
            if (Result)
                type = CollideType.level;
            else
                type = CollideType.none;
        }

        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);
            int frame = Result ? 0 : 1;
            // One tile per 16 px: a 48x32 block draws 3 columns by 2 rows.
            for (int i = 0; i < levelHeight/16;i++){
            for (int j = 0; j < levelWidth/16;j++){

                img.frame = frame;
                img.x = (x + 16*j);
                img.y = (y + 16*i);
                img.render(spritebatch);
            }}
        }
    }
}
