using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol
{
    /// <summary>
    /// Photoshop-style blend modes done with fixed-function blending. Every mode keeps the
    /// destination alpha, so drawing onto an empty (transparent) area adds nothing for the darkening
    /// modes and only colour for the lightening ones.
    /// </summary>
    public static class PSBlendState
    {
        /// <summary>max(src, dst) per channel.</summary>
        public static BlendState Lighten = Make("Lighten", BlendFunction.Max, Blend.One, Blend.One);

        /// <summary>min(src, dst) per channel. Min ignores alpha, so transparent black texels darken too.</summary>
        public static BlendState Darken = Make("Darken", BlendFunction.Min, Blend.One, Blend.One);

        /// <summary>dst + src * srcAlpha (additive).</summary>
        public static BlendState LinearDodge = Make("LinearDodge", BlendFunction.Add, Blend.SourceAlpha, Blend.One);

        /// <summary>src * dst, with transparent texels leaving dst as it is.</summary>
        public static BlendState Multiply = Make("Multiply", BlendFunction.Add, Blend.DestinationColor, Blend.InverseSourceAlpha);

        /// <summary>1 - (1 - src)(1 - dst) = src * (1 - dst) + dst.</summary>
        public static BlendState Screen = Make("Screen", BlendFunction.Add, Blend.InverseDestinationColor, Blend.One);

        /// <summary>
        /// src + dst - 1 needs a constant that fixed-function blending lacks; the nearest darkening
        /// mode, multiply, stands in for it.
        /// </summary>
        public static BlendState LinearBurn = Make("LinearBurn", BlendFunction.Add, Blend.DestinationColor, Blend.InverseSourceAlpha);

        private static BlendState Make(string name, BlendFunction function, Blend source, Blend destination)
        {
            return new BlendState
            {
                Name = name,
                ColorBlendFunction = function,
                ColorSourceBlend = source,
                ColorDestinationBlend = destination,
                AlphaBlendFunction = BlendFunction.Add,
                AlphaSourceBlend = Blend.Zero,
                AlphaDestinationBlend = Blend.One
            };
        }
    }
}
