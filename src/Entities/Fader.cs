/*
 * Draws a full-view black rectangle whose alpha moves toward 255 (fade to black) or 0 (fade in) on
 * each render. Once the target alpha is reached, it waits out the delay, counted down by
 * World.Elapsed, then calls the callback and removes itself from FP.world. When volume is set, it
 * also drives Global.FADEVOLUME from the alpha. All the work happens in render, so the fade
 * advances only while the entity is drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol.Entities
{
    public class Fader : Entity
    {
        bool inOut;
        float time;
        Color c;
        float delay = 0;
        float alpha;
        Func<object> callback;
        bool volume = false;

        public Fader(bool FadeToBlack, Func<object> callback, float time = 30, float delay = 0, bool volume = false)
        {
            c = new Color(Color.Black, 1);
            inOut = FadeToBlack;

            this.callback = callback;
            this.time = time;
            this.layer = -999;

            // Starts opaque for a fade-in and transparent for a fade to black.
            if (!FadeToBlack)
                c.A = 255;
            else
                c.A = 0;
            alpha = c.A;
            this.delay = delay;

            this.volume = volume;
        }
        public override void update()
        {
            base.update();
        }
        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);

            float r;

            r = inOut == false ? 1 : -1;

            // Each render moves alpha by 255/time, so the default 30 takes about 30 renders; the
            // step is accumulated as a float and cast to byte for drawing.
            if (inOut) alpha = MathHelper.Clamp(alpha + 255 / time, 0, 255);
            else alpha = MathHelper.Clamp(alpha - 255 / time, 0, 255);
            c.A = (byte)alpha;

            // The end check runs on every render once the target is reached; with a delay, each
            // render subtracts World.Elapsed, and the callback fires on the first render after it
            // reaches 0 or below.
            if (c.A == (inOut?255:0))
            {
                if (delay <= 0f)
                {
                    if(callback != null)
                        callback.Invoke();
                    FP.world.remove(this);
                }
                if (delay > 0)
                    delay -= World.Elapsed;
            }

            // Volume follows the inverse of the opacity, going from 1 down to 0 during a fade to
            // black.
            if (volume)
                Global.FADEVOLUME = 1 - c.A / 255f;

            // Covers the view from the camera's top-left corner, one pixel wider than Game1.WIDTH.
            Primitives2D.FillRectangle(spritebatch, new Rectangle((int)Game1.cam.UnCentered.X, (int)Game1.cam.UnCentered.Y, Game1.WIDTH + 1, Game1.HEIGHT), c);
        }
    }
}
