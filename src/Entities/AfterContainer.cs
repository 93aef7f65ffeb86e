using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol.Entities
{
    /// <summary>
    /// One fading copy of a sprite, taken from its state at the moment it is made.
    /// </summary>
    public class AfterContainer
    {
        public bool Done = false;
        public bool Flicker = false;
        public float speed = 0.25f;
        /// <summary>
        /// Shared by all instances and built only from the first source; later copies do not change
        /// it.
        /// </summary>
        public static NowherePatrol.Engine.graphics.Image baser;
        
        public Texture2D texture;
        
        /// <summary>
        /// Width of the displayed Spritemap region.
        /// </summary>
        public int width;
        
        /// <summary>
        /// Height of the displayed Spritemap region.
        /// </summary>
        public int height;
        
        /// <summary>
        /// Clipping rect for the render region of the current spritemap frame.
        /// </summary>
        public Rectangle clippingRect;
        
        /// <summary>
        /// Origin rect, used for rendering.
        /// </summary>
        public Rectangle rect = new Rectangle();
        
        /// <summary>
        /// Drawing offset.
        /// </summary>
        public Vector2 offset = new Vector2();
        
        public Vector2 size = new Vector2();
        
        /// <summary>
        /// Color to draw the Image in.
        /// </summary>
        public Color color = Color.White;
        
        /// <summary>
        /// Angle to draw the Image in degrees.
        /// </summary>
        public float angle = 0.0f;
        
        /// <summary>
        /// Origin to draw the Image from, also controls the axis of rotation
        /// </summary>
        public Vector2 origin = new Vector2();
        
        /// <summary>
        /// If the image should be flipped when drawn.
        /// </summary>
        public SpriteEffects effect = SpriteEffects.None;
        
        public BlendState blend = null;
        
        /// <summary>
        /// Scale factor. Default is 1.
        /// </summary>
        public float scale = 1.0f;
        
        /// <summary>
        /// X scale factor. Default is 1.
        /// </summary>
        public float scaleX = 1.0f;
        
        /// <summary>
        /// Y scale factor. Default is 1.
        /// </summary>
        public float scaleY = 1.0f;
        
        /// <summary>
        /// If the image should render.
        /// </summary>
        public bool visible = true;
        
        /// <summary>
        /// X coordinate.
        /// </summary>
        public float x = 0;
        
        /// <summary>
        /// Y coordinate.
        /// </summary>
        public float y = 0;
        
        /// <summary>
        /// Copies position, frame region and transform, but not color or offset, so every copy
        /// starts fully opaque in white with no offset.
        /// </summary>
        public AfterContainer(NowherePatrol.Engine.graphics.Image mapCopy, float speed = 0.25f, bool flicker = false)
        {
            if(baser == null)
            {
                baser = new Engine.graphics.Image(mapCopy.texture, mapCopy.clippingRect);
            }
            
            texture = mapCopy.texture;
            x = mapCopy.x;
            y = mapCopy.y;
            this.speed = speed;
            
            width = mapCopy.width;
            height = mapCopy.height;
            Flicker = flicker;
            texture = mapCopy.texture;
            // Rectangle is a struct, so this is a copy; render resizes it without touching the
            // source.
            rect = mapCopy.rect;
            clippingRect = mapCopy.clippingRect;
            origin = mapCopy.origin;
            effect = mapCopy.effect;
            angle = mapCopy.angle;
            scale = mapCopy.scale;
            scaleX = mapCopy.scaleX;
            scaleY = mapCopy.scaleY;
        }
        
        public AfterContainer(NowherePatrol.Engine.graphics.Spritemap mapCopy, float speed = 0.25f, bool flicker = false)
        {
            if(baser == null)
            {
                baser = new Engine.graphics.Image(mapCopy.texture, mapCopy.clippingRect);
            }
            
            texture = mapCopy.texture;
            x = mapCopy.x;
            y = mapCopy.y;
            this.speed = speed;
            
            width = mapCopy.width;
            height = mapCopy.height;
            Flicker = flicker;
            texture = mapCopy.texture;
            rect = mapCopy.rect;
            clippingRect = mapCopy.clippingRect;
            origin = mapCopy.origin;
            effect = mapCopy.effect;
            angle = mapCopy.angle;
            scale = mapCopy.scale;
            scaleX = mapCopy.scaleX;
            scaleY = mapCopy.scaleY;
        }
        
        /// <summary>
        /// Updates the afterimage.
        /// </summary>
        public void update()
        {
            // Lowers alpha by 255 * speed per tick: at 0.25 it goes 255, 191, 127, 63, 0, so the
            // copy is done after four ticks.
            if(FP.world.TICK) color.A = (byte)FP.approach(color.A, 0, 255 * speed);

            if (color.A <= 0) {
                Done = true;
            }
            
            if(Flicker)
            {
                // The float sum must hit a multiple of 4 exactly, so with fractional x or y the
                // copy may stay hidden from then on.
                visible = (Scene.t + x + y) % 4 == 0;
            }
        }
        
        /// <summary>
        /// Renders the afterimage.
        /// </summary>
        /// <param name="spritebatch">Spritebatch to use.</param>
        public void render(SpriteBatch spritebatch)
        {
            if (visible)
            {
                // Size is width times both scale factors: 16 px with scaleX 2 and scale 1.5 draws
                // 48 px wide.
                rect.Width = (int)((float)width * scaleX * scale);
                rect.Height = (int)((float)height * scaleY * scale);
                Rectangle grr = new Rectangle((int)(x + offset.X), (int)(y + offset.Y), rect.Width, rect.Height);
                // angle goes straight to SpriteBatch.Draw, which takes radians.
                spritebatch.Draw(
                    texture, grr, clippingRect,
                    color, angle, origin, effect, 0
                );
            }
        }
    }
}
