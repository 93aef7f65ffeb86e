/*
 * Draws filled and outlined rectangles, lines and polygon circles inside a SpriteBatch that the
 * caller has already begun. Every shape is made by scaling and rotating one shared 1x1 white
 * texture, tinted by the draw colour, either directly or through DrawLine.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol.Engine
{
    /// <summary>
    /// Solid shapes drawn into an open SpriteBatch by stretching a 1x1 white texture.
    /// </summary>
    public static class Primitives2D
    {
        private static Texture2D pixel;

        /// <summary>
        /// Created on first use from the device of whichever batch asks first, then reused by every
        /// later call.
        /// </summary>
        private static Texture2D Pixel(SpriteBatch spriteBatch)
        {
            if (pixel == null)
            {
                pixel = new Texture2D(spriteBatch.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
                pixel.SetData(new[] { Color.White });
            }
            return pixel;
        }

        public static void FillRectangle(SpriteBatch spriteBatch, Rectangle rect, Color color)
        {
            spriteBatch.Draw(Pixel(spriteBatch), rect, color);
        }

        public static void FillRectangle(SpriteBatch spriteBatch, Vector2 location, Vector2 size, Color color)
        {
            // Because the texture is 1x1, the scale vector is the rectangle's size in pixels.
            spriteBatch.Draw(Pixel(spriteBatch), location, null, color, 0f, Vector2.Zero, size, SpriteEffects.None, 0f);
        }

        public static void DrawRectangle(SpriteBatch spriteBatch, Rectangle rect, Color color, float thickness = 1f)
        {
            // Top, left, bottom and right edges; vertical lines are rotated 90 degrees, so their
            // thickness runs to the left of x + 1.
            DrawLine(spriteBatch, new Vector2(rect.X, rect.Y), new Vector2(rect.Right, rect.Y), color, thickness);
            // With thickness 1 this edge covers column rect.X from rect.Y through rect.Bottom
            // inclusive, and running it to Bottom + thickness fills the bottom-left corner.
            DrawLine(spriteBatch, new Vector2(rect.X + 1f, rect.Y), new Vector2(rect.X + 1f, rect.Bottom + thickness), color, thickness);
            DrawLine(spriteBatch, new Vector2(rect.X, rect.Bottom), new Vector2(rect.Right, rect.Bottom), color, thickness);
            DrawLine(spriteBatch, new Vector2(rect.Right + 1f, rect.Y), new Vector2(rect.Right + 1f, rect.Bottom + thickness), color, thickness);
        }

        public static void DrawRectangle(SpriteBatch spriteBatch, Vector2 location, Vector2 size, Color color, float thickness = 1f)
        {
            // Location and size are truncated toward zero to whole pixels.
            DrawRectangle(spriteBatch, new Rectangle((int)location.X, (int)location.Y, (int)size.X, (int)size.Y), color, thickness);
        }

        public static void DrawLine(SpriteBatch spriteBatch, Vector2 point1, Vector2 point2, Color color, float thickness = 1f)
        {
            float distance = Vector2.Distance(point1, point2);
            float angle = (float)Math.Atan2(point2.Y - point1.Y, point2.X - point1.X);
            // The pixel is stretched to the segment's length along x and to thickness along y,
            // then rotated about point1 with origin zero. The thickness therefore lies on one side
            // of the segment, below it for a left-to-right line. Equal points give length 0 and
            // show nothing.
            spriteBatch.Draw(Pixel(spriteBatch), point1, null, color, angle, Vector2.Zero, new Vector2(distance, thickness), SpriteEffects.None, 0f);
        }

        public static void DrawCircle(SpriteBatch spriteBatch, Vector2 center, float radius, int sides, Color color, float thickness = 1f)
        {
            // A regular polygon with the given number of sides, starting at angle 0.
            double step = Math.PI * 2 / sides;
            // Sides of 0 or less skip the loop and draw nothing. Since step times sides is a full
            // turn, the last point lands back on the first and closes the outline. For example, 4
            // sides and radius 10 put corners at (10,0), (0,10), (-10,0) and (0,-10) from the
            // centre, with the second below the centre because y grows downward.
            Vector2 prev = center + new Vector2(radius, 0);
            for (int i = 1; i <= sides; i++)
            {
                Vector2 next = center + new Vector2((float)Math.Cos(step * i) * radius, (float)Math.Sin(step * i) * radius);
                DrawLine(spriteBatch, prev, next, color, thickness);
                prev = next;
            }
        }
    }
}
