namespace NowherePatrol.Engine.graphics
{
    /// <summary>
    /// A fixed-cell bitmap font: the glyph of charset[k] is frame k of glyphs.
    /// </summary>
    public class SuperFont
    {
        public Spritemap glyphs;
        public string charset;

        public SuperFont(Spritemap glyphs, string charset)
        {
            this.glyphs = glyphs;
            this.charset = charset;
        }

        public int glyphWidth { get { return glyphs.width; } }
        public int glyphHeight { get { return glyphs.height; } }

        /// <summary>
        /// The frame of c, trying the other letter case when c itself is missing; -1 if neither
        /// is in the charset.
        /// </summary>
        public int indexOf(char c)
        {
            int i = charset.IndexOf(c);
            if (i < 0)
                i = charset.IndexOf(char.IsUpper(c) ? char.ToLowerInvariant(c) : char.ToUpperInvariant(c));
            return i;
        }
    }

    public class Font : SuperFont
    {
        public Font(Spritemap glyphs, string charset) : base(glyphs, charset)
        {
        }
    }
}
