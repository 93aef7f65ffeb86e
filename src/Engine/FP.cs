using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NowherePatrol.Engine
{
    /// <summary>
    /// Static helpers: the current world, maths and the single seeded random generator. Angles are
    /// in degrees with y pointing up (0 = right, 90 = up the screen).
    /// </summary>
    public static class FP
    {
        public delegate void Callback();

        public static World world;

        /// <summary>Screen size in pixels, set by Game1.</summary>
        public static int width, height;

        public const float PI = (float)Math.PI;
        public const float TAU = (float)(Math.PI * 2);
        public const float d2r = (float)(Math.PI / 180);
        public const float Deg2Rad = (float)(Math.PI / 180);
        private const float r2d = (float)(180 / Math.PI);

        /// <summary>
        /// Seed of _random. A replay stores it and reseeds _random with it, so every random
        /// draw must come from _random.
        /// </summary>
        public static int randseed = Environment.TickCount;
        public static Random _random = new Random(randseed);

        #region Random

        /// <summary>Float in [0, 1).</summary>
        public static float random
        {
            get { return (float)_random.NextDouble(); }
        }

        /// <summary>Int in [0, max); 0 when max is 0 or less.</summary>
        public static int rand(int max)
        {
            return max <= 0 ? 0 : _random.Next(max);
        }

        public static int rand(uint max)
        {
            return rand((int)max);
        }

        /// <summary>Float in [-max, max).</summary>
        public static float randrange(float max)
        {
            return (random * 2 - 1) * max;
        }

        /// <summary>Float in [min, max).</summary>
        public static float randrange(float min, float max)
        {
            return min + random * (max - min);
        }

        /// <summary>
        /// Whole number: in [-range, range] when signed, otherwise in [0, range).
        /// </summary>
        public static float randrange(uint range, bool signed = true)
        {
            return signed ? _random.Next(-(int)range, (int)range + 1) : rand((int)range);
        }

        /// <summary>True with probability p (0..1).</summary>
        public static bool CHANCE(float p)
        {
            return random < p;
        }

        /// <summary>Either 1 (a whole number) or 0.1 (a decimal), with even odds.</summary>
        public static float IntOrDec()
        {
            return _random.Next(2) == 0 ? 1f : 0.1f;
        }

        public static T choose<T>(params T[] items)
        {
            return items[_random.Next(items.Length)];
        }

        #endregion

        #region Collections

        public static T[] array<T>(params T[] items)
        {
            return items;
        }

        public static bool anyof<T>(T value, T[] set)
        {
            return Array.IndexOf(set, value) >= 0;
        }

        /// <summary>
        /// First entity whose label matches, among the live ones and then those still waiting to
        /// be added; null if none.
        /// </summary>
        public static Entity GetEntity(string label)
        {
            if (world == null) return null;
            foreach (Entity e in world._update)
                if (e.label == label) return e;
            foreach (Entity e in world._add)
                if (e.label == label) return e;
            return null;
        }

        #endregion

        #region Maths

        public static float approach(float value, float target, float step)
        {
            return value < target ? Math.Min(value + step, target) : Math.Max(value - step, target);
        }

        /// <summary>Moves value toward target by at most step along the line between them.</summary>
        public static Vector2 approach(Vector2 value, Vector2 target, float step)
        {
            Vector2 d = target - value;
            float len = d.Length();
            if (len <= step || len == 0) return target;
            return value + d / len * step;
        }

        /// <summary>Turns angle toward target the short way round, by at most step degrees.</summary>
        public static void approachAngle(ref float angle, float target, float step)
        {
            angle += clamp(AngleDelta(angle, target), -step, step);
        }

        public static float lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        public static Vector2 lerp(Vector2 a, Vector2 b, float t)
        {
            return a + (b - a) * t;
        }

        public static Color lerp(Color a, Color b, float t)
        {
            return Color.Lerp(a, b, t);
        }

        /// <summary>Signed difference from a to b in degrees, in [-180, 180).</summary>
        public static float AngleDelta(float a, float b)
        {
            float d = (b - a) % 360f;
            if (d < -180f) d += 360f;
            else if (d >= 180f) d -= 360f;
            return d;
        }

        /// <summary>Interpolates between two angles in degrees the short way round.</summary>
        public static float LerpAngle(float a, float b, float t)
        {
            return a + AngleDelta(a, b) * t;
        }

        /// <summary>Clamps value into the range of min and max, whichever way round they are given.</summary>
        public static float clamp(float value, float min, float max)
        {
            if (max < min) { float m = min; min = max; max = m; }
            return value < min ? min : (value > max ? max : value);
        }

        public static int sign(float value)
        {
            return value < 0 ? -1 : (value > 0 ? 1 : 0);
        }

        /// <summary>Modulo whose result takes the sign of b (so -1 mod 14 is 13).</summary>
        public static int mod(int a, int b)
        {
            return ((a % b) + b) % b;
        }

        public static float mod(float a, float b)
        {
            return ((a % b) + b) % b;
        }

        public static float distance(float x1, float y1, float x2 = 0, float y2 = 0)
        {
            return (float)Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
        }

        public static float distance(Vector2 a, Vector2 b)
        {
            return Vector2.Distance(a, b);
        }

        public static float distanceSquared(float x1, float y1, float x2, float y2)
        {
            return (x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1);
        }

        /// <summary>Angle in degrees, [0, 360), from point 1 to point 2, with y up.</summary>
        public static float angle(float x1, float y1, float x2, float y2)
        {
            float a = (float)Math.Atan2(y1 - y2, x2 - x1) * r2d;
            return a < 0 ? a + 360f : a;
        }

        public static float angle(Vector2 a, Vector2 b)
        {
            return angle(a.X, a.Y, b.X, b.Y);
        }

        /// <summary>Vector of the given length pointing at angle (degrees, y up).</summary>
        public static Vector2 Direction(float angle, float length)
        {
            return new Vector2((float)Math.Cos(angle * d2r) * length, -(float)Math.Sin(angle * d2r) * length);
        }

        /// <summary>Point on an ellipse around (cx, cy) at angle (degrees, y up).</summary>
        public static void EllipsePoint(float angle, float rx, float ry, float cx, float cy, out float x, out float y)
        {
            x = cx + (float)Math.Cos(angle * d2r) * rx;
            y = cy - (float)Math.Sin(angle * d2r) * ry;
        }

        /// <summary>target, pulled back to within distance of anchor.</summary>
        public static Vector2 anchorTo(Vector2 target, Vector2 anchor, float distance)
        {
            Vector2 d = target - anchor;
            float len = d.Length();
            if (len > distance && len > 0) return anchor + d / len * distance;
            return target;
        }

        public static void anchorTo(ref Vector2 obj, Vector2 anchor, float distance)
        {
            obj = anchorTo(obj, anchor, distance);
        }

        public static Rectangle getRect(float x, float y, float w, float h)
        {
            return new Rectangle((int)x, (int)y, (int)w, (int)h);
        }

        /// <summary>Hue in degrees (wrapped), saturation and value in 0..1; returns RGB in 0..1.</summary>
        public static Vector3 HSVtoRGB(float h, float s, float v)
        {
            h = mod(h, 360f) / 60f;
            int i = (int)Math.Floor(h) % 6;
            float f = h - (float)Math.Floor(h);
            float p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            switch (i)
            {
                case 0: return new Vector3(v, t, p);
                case 1: return new Vector3(q, v, p);
                case 2: return new Vector3(p, v, t);
                case 3: return new Vector3(p, q, v);
                case 4: return new Vector3(t, p, v);
                default: return new Vector3(v, p, q);
            }
        }

        #endregion
    }
}
