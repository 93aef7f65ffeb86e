/*
 * Keeps a list of fading snapshots next to the base graphic. Add wraps an Image in an
 * AfterContainer. Update first fades every container, then removes the ones marked Done. Render
 * draws the base graphic, then each container in list order.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol.Entities
{
    public class AfterImage : Graphic
    {
        public byte speed = 8;
        
        public bool flicker = false;
        
        public List<AfterContainer> AfterImages = new List<AfterContainer>();
        
        /// <summary>
        /// Updates the afterimage.
        /// </summary>
        public override void update()
        {
            base.update();
            int i = 0;
            AfterContainer box;
            // Fading runs as a separate pass first, so a container whose alpha reaches 0 on this
            // tick can be removed in the same update.
            for(; i < AfterImages.Count; i++){
                box = AfterImages[i];
                    box.update();
            }
            i = 0;
            for(; i < AfterImages.Count; i++){
                box = AfterImages[i];
                if(box.Done) AfterImages.Remove(box);
            }
        }
        
        /// <summary>
        /// Renders the afterimage.
        /// </summary>
        /// <param name="spritebatch">Spritebatch to use.</param>
        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);
            for(int i = 0; i < AfterImages.Count; i++){
                AfterContainer box = AfterImages[i];
                    box.render(spritebatch);
            }
        }
        
        /// <summary>
        /// Adds a fading copy of the given image.
        /// </summary>
        public void Add(NowherePatrol.Engine.graphics.Image source, float speed = 0.25f, bool flicker = false)
        {
            // The speed is passed on to AfterContainer, which uses 255 * speed as its alpha step
            // on each world tick. At the default of 0.25 that step is 63.75.
            AfterImages.Add(new AfterContainer(source, speed, flicker));
        }
        
        public void Clear()
        {
            AfterImages.Clear();
        }
        
        public AfterImage()
        {}
    }
}
