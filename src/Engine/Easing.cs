/*
 * Each curve is a pure function of t with no shared state. The piecewise in-out forms run an in
 * curve over the first half and a mirrored out curve over the second, each scaled to half height
 * so they meet at 0.5. Several of them rewrite t inside the expression with --t or a compound
 * assignment. C# evaluates left to right, so later factors see the new value.
 */
using System;

namespace NowherePatrol.Engine
{
    /// <summary>
    /// Easing curves: each maps t in 0..1 to an eased value, 0 at t = 0 and 1 at t = 1 (back and
    /// bounce curves overshoot in between).
    /// </summary>
    public static class Easing
    {
        private const float PI = (float)Math.PI;
        private const float PI2 = (float)(Math.PI / 2);
        /// <summary>
        /// These are the breakpoints and centres of bounceOut's four parabolas, all fractions of
        /// 2.75.
        /// </summary>
        private const float B1 = 1f / 2.75f;
        private const float B2 = 2f / 2.75f;
        private const float B3 = 1.5f / 2.75f;
        private const float B4 = 2.5f / 2.75f;
        private const float B5 = 2.25f / 2.75f;
        private const float B6 = 2.625f / 2.75f;

        public static float linear(float t) { return t; }

        public static float quadIn(float t) { return t * t; }
        public static float quadOut(float t) { return -t * (t - 2); }
        public static float quadInOut(float t) { return t <= .5f ? t * t * 2 : 1 - (--t) * t * 2; }

        public static float cubeIn(float t) { return t * t * t; }
        /// <summary>
        /// --t makes every factor t - 1, so this is 1 + (t - 1)³. At t = 0.5 it gives 1 - 0.125 =
        /// 0.875.
        /// </summary>
        public static float cubeOut(float t) { return 1 + (--t) * t * t; }
        public static float cubeInOut(float t) { return t <= .5f ? t * t * t * 4 : 1 + (--t) * t * t * 4; }

        public static float quartIn(float t) { return t * t * t * t; }
        public static float quartOut(float t) { return 1 - (--t) * t * t * t; }

        public static float quintIn(float t) { return t * t * t * t * t; }
        public static float quintOut(float t) { return (t = t - 1) * t * t * t * t + 1; }
        public static float quintInOut(float t)
        {
            return ((t *= 2) < 1) ? (t * t * t * t * t) / 2 : ((t -= 2) * t * t * t * t + 2) / 2;
        }

        public static float sineInOut(float t) { return -(float)Math.Cos(PI * t) / 2 + .5f; }

        public static float circOut(float t) { return (float)Math.Sqrt(1 - (t - 1) * (t - 1)); }
        public static float circInOut(float t)
        {
            return t <= .5f ? ((float)Math.Sqrt(1 - t * t * 4) - 1) / -2 : ((float)Math.Sqrt(1 - (t * 2 - 2) * (t * 2 - 2)) + 1) / 2;
        }

        /// <summary>
        /// The second constant is the first plus one, so at t = 1 the bracket is 1 and the curve
        /// ends at 1. For small t the bracket is negative, which gives the dip below 0.
        /// </summary>
        public static float backIn(float t) { return t * t * (2.70158f * t - 1.70158f); }
        public static float backOut(float t) { return 1 - (--t) * (t) * (-2.70158f * t - 1.70158f); }
        public static float backInOut(float t)
        {
            t *= 2;
            if (t < 1) return t * t * (2.70158f * t - 1.70158f) / 2;
            // t-- maps the second half onto 0..1, and the --t below is the same step backOut
            // takes. So this half is backOut(2t - 1) / 2 + .5.
            t--;
            return (1 - (--t) * (t) * (-2.70158f * t - 1.70158f)) / 2 + .5f;
        }

        public static float bounceIn(float t)
        {
            return 1 - bounceOut(1 - t);
        }

        public static float bounceOut(float t)
        {
            // 7.5625 is 2.75 squared, so the first parabola reaches 1 at t = B1. Each later
            // parabola is shifted to its centre and lifted. At t = 1 the last one gives 0.015625 +
            // .984375 = 1.
            if (t < B1) return 7.5625f * t * t;
            if (t < B2) return 7.5625f * (t - B3) * (t - B3) + .75f;
            if (t < B4) return 7.5625f * (t - B5) * (t - B5) + .9375f;
            return 7.5625f * (t - B6) * (t - B6) + .984375f;
        }

        public static float bounceInOut(float t)
        {
            // The first half is bounceIn(2t) / 2 and the second half is bounceOut(2t - 1) / 2 +
            // .5. Both halves meet at 0.5.
            return t < .5f ? (1 - bounceOut(1 - t * 2)) / 2 : bounceOut(t * 2 - 1) / 2 + .5f;
        }
    }
}
