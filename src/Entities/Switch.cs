/*
 * A hit-toggled switch. On each update, Check looks for an attack collider, writes !Result, copies
 * that value into the parent and then ignores hits for a while. Render shows frame 0 when Result
 * is true. ProximitySwitch overrides Check and moveImage.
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
    public class Switch : CSwitch
    {
        bool _result = false;
        protected Spritemap img;

        int delay = 0;

        public Switch(float x, float y):base(x,y)
        {
            img = new Spritemap(Game1.Request<Texture2D>("graphics/entity/scene"),new Rectangle(32,0,32,16),16,16,null);
            graphic = img;
        }

        public override void update()
        {
            base.update();
            Check();
        }

        protected virtual void Check()
        {
            if (collide(CollideType.attack,x,y) != null && delay <= 0){
                Result = !Result;
                if (parent != null)
                {
                    CSwitch s = (CSwitch)parent;
                    // The parent's own setter applies its State inversion to this value.
                    s.Result = Result;
                }
                // delay drops by one on every update, this one included, so under constant contact
                // the writes come 15 updates apart; while idle, delay keeps going negative.
                delay = 15;
            }
            delay--;
        }

        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);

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
