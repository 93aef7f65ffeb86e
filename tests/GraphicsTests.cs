using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>Sprites, text and particles as the game builds them (Global's fonts, FX's particle types).</summary>
    [Collection("game")]
    public class GraphicsTests
    {
        readonly GameFixture game;
        public GraphicsTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// Frames are cut row by row inside the sheet rectangle; a non-looping animation calls the
        /// map's callback once, when it passes its last frame, and holds that frame.
        /// </summary>
        [Fact]
        public void SpritemapCutsFramesFromItsSheetAndCallsBackAtTheEnd()
        {
            Texture2D tex = new Texture2D(Game1.gd, 128, 64);
            int calls = 0;
            var map = new Spritemap(tex, new Rectangle(16, 8, 96, 48), 32, 16, () => calls++);
            Assert.Equal(new Rectangle(16, 8, 32, 16), map.clippingRect);
            map.frame = 4;
            Assert.Equal(new Rectangle(48, 24, 32, 16), map.clippingRect);
            map.frame = 8;
            Assert.Equal(new Rectangle(80, 40, 32, 16), map.clippingRect);

            Animation once = map.add("once", new[] { 5, 6, 7 }, 60, false);
            once.STATIC_DELTA = true;
            map.play("once");
            Assert.Equal(new Rectangle(80, 24, 32, 16), map.clippingRect);
            map.update();
            map.update();
            Assert.Equal(0, calls);
            Assert.Equal(7, map.frame);
            map.update();
            map.update();
            Assert.Equal(1, calls);
            Assert.True(once.complete);
            Assert.Equal(new Rectangle(48, 40, 32, 16), map.clippingRect);
        }

        /// <summary>Draws the text into a blank target and returns its pixels (200 by 40).</summary>
        static Color[] Draw(SpriteText text)
        {
            var target = new RenderTarget2D(Game1.gd, 200, 40);
            var batch = new SpriteBatch(Game1.gd);
            Game1.gd.SetRenderTarget(target);
            Game1.gd.Clear(Color.Transparent);
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp);
            text.render(batch);
            batch.End();
            Game1.gd.SetRenderTarget(null);
            var pixels = new Color[200 * 40];
            target.GetData(pixels);
            return pixels;
        }

        /// <summary>Leftmost and rightmost drawn columns.</summary>
        static (int, int) Span(Color[] pixels)
        {
            int min = int.MaxValue, max = -1;
            for (int i = 0; i < pixels.Length; i++)
                if (pixels[i].A > 0) { min = Math.Min(min, i % 200); max = Math.Max(max, i % 200); }
            return (min, max);
        }

        /// <summary>
        /// Whole words wrap past maxLineWidth, the two characters \n break the line, and x is the
        /// left edge, the centre or the right edge as the alignment says.
        /// </summary>
        [Fact]
        public void SpriteTextWrapsWordsAndAlignsToX()
        {
            var text = new SpriteText(Global.fontSys) { text = "aaaa bbbb cccc" };
            Assert.Equal(new Vector2(112, 8), text.textSize);
            text.maxLineWidth = 80;
            Assert.Equal(new Vector2(72, 16), text.textSize);
            text.text = "ab\\ncde";
            Assert.Equal(new Vector2(24, 16), text.textSize);

            text.maxLineWidth = 0;
            text.text = "abc";
            text.x = 100;
            text.alignment = Align.left;
            Assert.Equal((100, 123), Span(Draw(text)));
            text.alignment = Align.center;
            Assert.Equal((88, 111), Span(Draw(text)));
            text.alignment = Align.right;
            Assert.Equal((76, 99), Span(Draw(text)));
        }

        /// <summary>
        /// Tags (several joined by commas) style the text up to their [/]; a bracket that is not
        /// markup stays text.
        /// </summary>
        [Fact]
        public void SpriteTextParsesItsMarkup()
        {
            var text = new SpriteText(Global.fontSys) { text = "a[color=red,size=2]b[/]c" };
            Assert.Equal(new Vector2(32, 16), text.textSize);
            Color[] pixels = Draw(text);
            Color plain = pixels[12 * 200 + 4], styled = pixels[12 * 200 + 12], after = pixels[12 * 200 + 28];
            Assert.True(styled.R > 0 && styled.G == 0 && styled.B == 0, "red: " + styled);
            Assert.Equal(plain, after);
            Assert.True(after.G > 0, "c is drawn plain: " + after);

            text.text = "[nope]x";
            Assert.Equal(new Vector2(56, 8), text.textSize);
        }

        /// <summary>
        /// A played particle gets the args over its type's defaults and its update delegate once
        /// per emitter update with t counting from 0, until the delegate removes it; nothing runs
        /// while Emitter.PAUSE is set (Scene pauses particles so).
        /// </summary>
        [Fact]
        public void EmitterParticlesLiveUntilTheirUpdateRemovesThem()
        {
            var seen = new List<float>();
            var positions = new List<Vector2>();
            Particle live = null;
            var smoke = new Particle(new float[] { 0, 0, 0, 0 }, FX.Smoke.anim, p =>
            {
                live = p;
                seen.Add(p.t);
                FX.Smoke.update(p);
                positions.Add(p.Position);
            });
            var emitter = new Emitter();
            emitter.play(smoke, new float[] { 10, 20, 2 }, FX.SmokeAnim, true);
            try
            {
                Emitter.PAUSE = true;
                emitter.update();
                Assert.Empty(seen);
            }
            finally { Emitter.PAUSE = false; }

            for (int i = 0; i < 40; i++) emitter.update();
            Assert.Equal(31, seen.Count);
            Assert.Equal(0, seen[0]);
            Assert.Equal(30, seen[30]);
            Assert.Equal(new[] { 10f, 20f, 2f, 0f }, live.property);
            Assert.Equal(new Vector2(12, 20), positions[0]);
            Assert.True(live.removed);
        }
    }
}
