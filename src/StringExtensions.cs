/*
 * Extension helpers for listing the set flags of an enum value, measuring the straight-line
 * distance between two points, reading pixels from a texture or a row-major color array, and
 * drawing a string through the single shared text object in Scene.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace NowherePatrol
{
    public static class StringExtensions
    {
        /// <summary>
        /// Yields each defined value whose bits are all set in input. A zero-valued member is
        /// always yielded, because every value has its zero flag set.
        /// </summary>
        public static IEnumerable<Enum> GetFlags(this Enum input)
        {
            foreach (Enum value in Enum.GetValues(input.GetType()))
                if (input.HasFlag(value))
                    yield return value;
        }
        public static double Distance(this Vector2 source, Vector2 target)
        {
            Vector2 difference = new Vector2(source.X - target.X, source.Y - target.Y);

            // For example, (0,0) to (3,4) gives sqrt(9 + 16) = 5.
            double distance = Math.Sqrt(Math.Pow(difference.X, 2) + Math.Pow(difference.Y, 2));
            return distance;
        }

        public static Color GetPixel(this Color[] colors, int x, int y, int width)
        {
            // Row-major order: x 3, y 2 in a 10-wide image reads index 23.
            return colors[x + (y * width)];
        }

        public static Color[] GetPixels(this Texture2D texture)
        {
            var data = new Color[texture.Width * texture.Height];
            texture.GetData(data);
            return data;
        }

        /// <summary>
        /// Empty strings draw nothing, and nothing is drawn while Scene.TEXT is null. The one
        /// shared text object gets new text and a new position on each call.
        /// </summary>
        public static void Render(this string _s, SpriteBatch sb, float x, float y)
        {
            if (Scene.TEXT != null && _s != string.Empty)
            {
                Scene.TEXT.text = _s;
                Scene.TEXT.x = x;
                Scene.TEXT.y = y;
                Scene.TEXT.render(sb);
                Scene.TEXT.update();
            }
        }
    }

}
