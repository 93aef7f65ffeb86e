using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol.Engine.graphics
{
    /// <summary>
    /// An Image cut into a grid of equal frames, row by row inside sheetOffset, with named
    /// animations.
    /// </summary>
    public class Spritemap : Image
    {
        public delegate void callbackFunction();

        /// <summary>
        /// The part of the texture the frames are cut from.
        /// </summary>
        public Rectangle sheetOffset;

        /// <summary>
        /// Called when an animation added to this map ends or wraps.
        /// </summary>
        public callbackFunction callback;

        /// <summary>
        /// When set, render draws around the frame's centre.
        /// </summary>
        public bool Center;

        public Animation current;
        private Dictionary<string, Animation> _anims = new Dictionary<string, Animation>();
        private int _frame;

        /// <summary>
        /// A frame size of 0 takes the whole sheet as one frame.
        /// </summary>
        public Spritemap(Texture2D texture, Rectangle sheetRect, int frameWidth, int frameHeight, callbackFunction callback = null) : base(texture)
        {
            sheetOffset = sheetRect;
            width = frameWidth > 0 ? frameWidth : sheetRect.Width;
            height = frameHeight > 0 ? frameHeight : sheetRect.Height;
            this.callback = callback;
            frame = 0;
        }

        public Spritemap(Texture2D texture, int frameWidth, int frameHeight, callbackFunction callback = null)
            : this(texture, texture == null ? Rectangle.Empty : texture.Bounds, frameWidth, frameHeight, callback)
        {
        }

        /// <summary>
        /// Setting the frame moves clippingRect to that cell; -1 hides the sprite.
        /// </summary>
        public int frame { get { return _frame; } set { _frame = value; updateClip(); } }

        public float alpha { get { return color.A / 255f; } set { color.A = (byte)MathHelper.Clamp(value * 255f, 0, 255); } }

        private void updateClip()
        {
            if (width <= 0 || height <= 0 || sheetOffset.Width < width || _frame < 0)
                return;
            int columns = sheetOffset.Width / width;
            clippingRect = new Rectangle(sheetOffset.X + _frame % columns * width, sheetOffset.Y + _frame / columns * height, width, height);
            if (!Sprite && texture != null)
                ReMap();
        }

        public Animation add(string name, int[] frames, float frameRate = 0, bool loop = true, int loopAt = -1)
        {
            // loopAt -1 would leave the animation one step on index -1 after each wrap.
            Animation a = new Animation(name, frames, frameRate, loop, this, callback, loopAt < 0 ? 0 : loopAt);
            // Animation cuts its frames from SheetOffset in cells of clip's size.
            a.SheetOffset = sheetOffset;
            a.clip = new Rectangle(0, 0, width, height);
            a.width = width;
            a.height = height;
            _anims[name] = a;
            return a;
        }

        public void play(string name, bool reset = false, bool reverse = false)
        {
            Animation a;
            if (name != null && _anims.TryGetValue(name, out a))
                playAnimation(a, reset, reverse);
        }

        /// <summary>
        /// Playing the animation that already plays does nothing unless reset is set.
        /// </summary>
        public void playAnimation(Animation anim, bool reset = false, bool reverse = false)
        {
            if (anim == null || (!reset && current == anim))
                return;
            current = anim;
            anim.reverse = reverse;
            anim.complete = false;
            anim._timer = 0;
            anim._index = reverse ? anim.frameCount - 1 : 0;
            anim.frame = anim.frames[anim._index];
            frame = anim.frame;
        }

        public void flip(int x)
        {
            flip(x, 1);
        }

        public override void update()
        {
            base.update();
            if (current != null)
            {
                current.PlayOwn();
                frame = current.frame;
            }
        }

        public override void render(SpriteBatch target)
        {
            updateClip();
            if (_frame < 0)
                return;
            if (Center)
                origin = new Vector2(width / 2, height / 2);
            base.render(target);
        }

        /// <summary>
        /// Shallow copy: the clone shares the texture and the animation table.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
