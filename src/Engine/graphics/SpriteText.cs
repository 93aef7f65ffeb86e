/*
 * Turns a markup string into a list of styled glyphs, places them on wrapped lines, and draws them
 * from a bitmap font with per-character effects. The text setter drops the glyph list. layout
 * reparses when that list is gone or the font has changed, and redoes line placement only when
 * maxLineWidth differs from the last run. update then moves the typewriter count w forward, and
 * render draws only the first w glyphs. Delay pauses are recorded in a static list shared by every
 * instance, so each parsed glyph pauses only once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol.Engine.graphics
{
    /// <summary>
    /// Bitmap text with markup and an optional typewriter. Markup: [wave] [wiggle] [rainbow]
    /// [shake] [size=N] [color=name] or [c=name] [font=Name] [delay=seconds], several joined by
    /// commas in one tag, each closed by [/]. The two characters \n break the line. x is the left
    /// edge, the centre or the right edge as alignment says; y is the top.
    /// </summary>
    public class SpriteText : Graphic
    {
        /// <summary>
        /// Delay marks that have already paused a typewriter, so each pauses once.
        /// </summary>
        public static List<object> activatedFunctions = new List<object>();

        /// <summary>
        /// Fonts loaded by createFontFromFile, for [font=Name].
        /// </summary>
        private static Dictionary<string, SuperFont> fonts = new Dictionary<string, SuperFont>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Characters typed per second.
        /// </summary>
        private const float TypeSpeed = 30f;

        /// <summary>
        /// Assigning a different font makes the next layout reparse the whole text.
        /// </summary>
        public SuperFont font;
        public Color color = Color.White;
        public Align alignment = Align.left;
        public bool DropShadow;
        public bool TypeWrite;
        public bool mute;

        /// <summary>
        /// Set by update once every character shows.
        /// </summary>
        public bool end;

        /// <summary>
        /// Words wrap to the next line past this width; 0 never wraps.
        /// </summary>
        public float maxLineWidth;

        /// <summary>
        /// Typewriter progress: how many characters show.
        /// </summary>
        public float w;

        private string _text = "";
        /// <summary>
        /// Seconds left in the current delay pause, counted down by Game1.delta.
        /// </summary>
        private float wait;
        /// <summary>
        /// Null means the text must be parsed again before layout or drawing.
        /// </summary>
        private List<Glyph> glyphs;
        private SuperFont parsedFont;
        /// <summary>
        /// The maxLineWidth that lines were last placed for. The value -1 after a parse forces
        /// placement to run again.
        /// </summary>
        private float laidWidth = -1;
        /// <summary>
        /// Indexed by line number. lineTops holds the running sum of the heights above each line.
        /// </summary>
        private List<float> lineWidths = new List<float>(), lineHeights = new List<float>(), lineTops = new List<float>();
        private static Random shakeRandom = new Random();

        /// <summary>
        /// Each opening tag works on a copy of the current style, so nested tags inherit the outer
        /// effects and [/] restores the outer style by popping it.
        /// </summary>
        private class Style
        {
            public Color? color;
            public bool wave, wiggle, rainbow, shake;
            public float size = 1f;
            public SuperFont font;
            public Style Copy() { return (Style)MemberwiseClone(); }
        }

        /// <summary>
        /// line and gx are filled in by layout. delay is the pause from a delay tag that comes
        /// straight before this character.
        /// </summary>
        private class Glyph
        {
            public char c;
            public Style style;
            public float delay;
            public int line;
            public float gx;
            /// <summary>
            /// Cell size scaled by the tag's size, so [size=2] on an 8-pixel font takes 16 pixels.
            /// </summary>
            public float Width { get { return style.font.glyphWidth * style.size; } }
            public float Height { get { return style.font.glyphHeight * style.size; } }
        }

        public SpriteText()
        {
        }

        public SpriteText(SuperFont font)
        {
            this.font = font;
        }

        public SpriteText(Font font) : this((SuperFont)font)
        {
        }

        /// <summary>
        /// A new text starts the typewriter over.
        /// </summary>
        public string text
        {
            get { return _text; }
            set
            {
                // Null becomes empty. Setting the same text again returns early and does not
                // restart the typewriter.
                value = value ?? "";
                if (value == _text)
                    return;
                _text = value;
                glyphs = null;
                w = 0;
                wait = 0;
                end = false;
            }
        }

        public Vector2 position
        {
            get { return new Vector2(x, y); }
            set { x = value.X; y = value.Y; }
        }

        /// <summary>
        /// width is the widest line rounded up, and height is the sum of all line heights. Both run
        /// layout first.
        /// </summary>
        public int width { get { layout(); return (int)Math.Ceiling(max(lineWidths)); } }
        public int height { get { layout(); return (int)Math.Ceiling(sum(lineHeights)); } }
        public Vector2 textSize { get { return new Vector2(width, height); } }

        public int GetWidth()
        {
            return width;
        }

        /// <summary>
        /// Loads the font "graphics/ui/fonts/name": a texture of 16 by 6 equal cells holding ASCII
        /// 32 to 126 row by row. [font=name] finds it afterwards, in any letter case.
        /// </summary>
        public SuperFont createFontFromFile(string name)
        {
            // The charset holds the 95 characters from space to tilde, so the 96th cell goes
            // unused. Cell size is the texture size divided by 16 and by 6 using integer division.
            // The font is stored in the static table under name, replacing any earlier font with
            // that name.
            Texture2D tex = Game1.Request<Texture2D>("graphics/ui/fonts/" + name);
            string charset = "";
            for (char c = ' '; c <= '~'; c++)
                charset += c;
            SuperFont f = new SuperFont(new Spritemap(tex, tex.Width / 16, tex.Height / 6), charset);
            fonts[name] = f;
            return f;
        }

        private static float max(List<float> l) { float m = 0; foreach (float v in l) m = Math.Max(m, v); return m; }
        private static float sum(List<float> l) { float m = 0; foreach (float v in l) m += v; return m; }

        private void parse()
        {
            // With no font the glyph list stays empty, so nothing is measured or drawn.
            glyphs = new List<Glyph>();
            parsedFont = font;
            laidWidth = -1;
            if (font == null)
                return;
            Stack<Style> stack = new Stack<Style>();
            Style st = new Style { font = font };
            float delay = 0;
            string s = _text;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Carriage returns are dropped, so Windows line endings do not add glyphs.
                if (c == '\r')
                    continue;
                if (c == '\\' && i + 1 < s.Length && s[i + 1] == 'n')
                {
                    c = '\n';
                    i++;
                }
                else if (c == '[')
                {
                    // With no closing bracket the [ is kept as an ordinary character.
                    int close = s.IndexOf(']', i);
                    if (close > i)
                    {
                        string tag = s.Substring(i + 1, close - i - 1);
                        if (tag == "/")
                        {
                            // A [/] with nothing open is removed from the text but changes
                            // nothing.
                            if (stack.Count > 0)
                                st = stack.Pop();
                            i = close;
                            continue;
                        }
                        // applyTag writes into the copy. If any part of the tag fails, the copy is
                        // discarded and the current style stays untouched.
                        Style ns = st.Copy();
                        float d;
                        if (applyTag(tag, ns, out d))
                        {
                            stack.Push(st);
                            st = ns;
                            // The delay belongs to the next character added and is then cleared.
                            // In "[delay=0.5]Hi[/]" the H waits half a second and the i does not.
                            // A delay tag is pushed like any other tag, so it also needs [/].
                            if (d > 0)
                                delay = d;
                            i = close;
                            continue;
                        }
                    }
                }
                glyphs.Add(new Glyph { c = c, style = st, delay = delay });
                delay = 0;
            }
        }

        /// <summary>
        /// False when some part of the tag is not markup, so the brackets show as text.
        /// </summary>
        private static bool applyTag(string tag, Style st, out float delay)
        {
            delay = 0;
            foreach (string part in tag.Split(','))
            {
                string[] kv = part.Split('=');
                // Keys ignore case. A part without = has a null value, which makes size, delay,
                // color and font fail.
                string key = kv[0].Trim().ToLowerInvariant();
                string val = kv.Length > 1 ? kv[1].Trim() : null;
                switch (key)
                {
                    case "wave": st.wave = true; break;
                    case "wiggle": st.wiggle = true; break;
                    case "rainbow": st.rainbow = true; break;
                    case "shake": st.shake = true; break;
                    case "size":
                        // A failed parse leaves size at 0 in the copy, but that copy is thrown
                        // away.
                        if (!float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out st.size)) return false;
                        break;
                    case "delay":
                        if (!float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out delay)) return false;
                        break;
                    case "color":
                    case "c":
                        // Any public static Color property whose name matches, in any case, is
                        // accepted. For example "red" gives Color.Red. The type check turns away
                        // static properties that are not colours.
                        PropertyInfo p = val == null ? null : typeof(Color).GetProperty(val, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                        if (p == null || p.PropertyType != typeof(Color)) return false;
                        st.color = (Color)p.GetValue(null);
                        break;
                    case "font":
                        SuperFont f;
                        // The font must already have been loaded by createFontFromFile.
                        if (val == null || !fonts.TryGetValue(val, out f)) return false;
                        st.font = f;
                        break;
                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Places every glyph on its line, wrapping whole words at maxLineWidth.
        /// </summary>
        private void layout()
        {
            if (glyphs == null || parsedFont != font)
                parse();
            // Placement is kept while the wrap width is unchanged. A new text or font has already
            // reset laidWidth through parse.
            if (laidWidth == maxLineWidth)
                return;
            laidWidth = maxLineWidth;
            lineWidths.Clear();
            lineHeights.Clear();
            lineTops.Clear();
            int line = 0;
            float lx = 0;
            lineWidths.Add(0);
            lineHeights.Add(0);
            int n = glyphs.Count;
            int i = 0;
            while (i < n)
            {
                Glyph g = glyphs[i];
                int j = i + 1;
                // A run of glyphs that are neither spaces nor newlines counts as one word and is
                // measured whole. A space or newline is a group of one glyph.
                if (g.c != ' ' && g.c != '\n')
                {
                    float ww = g.Width;
                    while (j < n && glyphs[j].c != ' ' && glyphs[j].c != '\n')
                        ww += glyphs[j++].Width;
                    if (maxLineWidth > 0 && lx > 0 && lx + ww > maxLineWidth)
                    {
                        line++;
                        lx = 0;
                        lineWidths.Add(0);
                        lineHeights.Add(0);
                    }
                }
                for (int k = i; k < j; k++)
                {
                    Glyph h = glyphs[k];
                    h.line = line;
                    h.gx = lx;
                    lineHeights[line] = Math.Max(lineHeights[line], h.Height);
                    // The newline glyph belongs to the line it ends and adds to that line's
                    // height, then a new line begins at x 0.
                    if (h.c == '\n')
                    {
                        line++;
                        lx = 0;
                        lineWidths.Add(0);
                        lineHeights.Add(0);
                        continue;
                    }
                    lx += h.Width;
                    // Spaces move the pen but do not extend the line width, so trailing spaces do
                    // not shift centred or right-aligned text.
                    if (h.c != ' ')
                        lineWidths[line] = lx;
                }
                i = j;
            }
            // An empty last line, such as the one after a trailing newline, gets the base font's
            // height. Text with no glyphs at all gets height 0.
            if (lineHeights[line] == 0)
                lineHeights[line] = n == 0 ? 0 : font.glyphHeight;
            float top = 0;
            foreach (float lh in lineHeights)
            {
                lineTops.Add(top);
                top += lh;
            }
        }

        /// <summary>
        /// Advances the typewriter; a [delay] pauses it once before its first character.
        /// </summary>
        public override void update()
        {
            base.update();
            layout();
            int n = glyphs.Count;
            if (!TypeWrite)
            {
                // Without the typewriter, every glyph shows at once and end is set on the first
                // update.
                w = n;
                end = true;
                return;
            }
            if (wait > 0)
            {
                // Nothing is typed while a pause is running.
                wait -= Game1.delta;
                return;
            }
            int from = (int)w;
            // At 30 characters per second and a delta of 1/60, w grows by 0.5 per update, so a new
            // character appears every second update.
            float next = Math.Min(n, w + TypeSpeed * Game1.delta);
            // Looks only at glyphs this step would newly reach. The first one with a delay that
            // has not paused yet stops w at its index, so it stays hidden until the wait ends. On
            // the next pass it is already recorded and typing continues.
            for (int k = from; k < (int)Math.Ceiling(next) && k < n; k++)
            {
                Glyph g = glyphs[k];
                if (g.delay > 0 && !activatedFunctions.Contains(g))
                {
                    activatedFunctions.Add(g);
                    wait = g.delay;
                    next = k;
                    break;
                }
            }
            // Max keeps w from moving backward when a pause stops it at the index w is already
            // partway into.
            w = Math.Max(w, next);
            // At most one plink per update, and only when a new whole character appeared and the
            // last one shown is not a space.
            if (!mute && (int)w > from && glyphs[(int)w - 1].c != ' ')
                Sound.plink.Play();
            end = w >= n;
        }

        public override void render(SpriteBatch target)
        {
            base.render(target);
            if (!visible || font == null)
                return;
            layout();
            int shown = TypeWrite ? Math.Min((int)w, glyphs.Count) : glyphs.Count;
            for (int k = 0; k < shown; k++)
            {
                Glyph g = glyphs[k];
                // Spaces, newlines and characters missing from the glyph's font are not drawn, but
                // layout has already given them their width.
                int frame = g.c == ' ' || g.c == '\n' ? -1 : g.style.font.indexOf(g.c);
                if (frame < 0)
                    continue;
                float lw = lineWidths[g.line];
                // Alignment shifts each line by its own width. For a centred 40-pixel line at x
                // 100, the line starts at 80.
                float px = x + g.gx - (alignment == Align.center ? lw / 2 : alignment == Align.right ? lw : 0);
                // Glyphs sit on the bottom of their line. A size-1 glyph 8 pixels high on a line
                // raised to 16 by larger text is drawn 8 pixels below the line top.
                float py = y + lineTops[g.line] + lineHeights[g.line] - g.Height;
                Style st = g.style;
                if (st.wave)
                    py += (float)Math.Sin(Game1.t * 3f + k * 0.6f) * 2f;
                if (st.wiggle)
                    px += (float)Math.Sin(Game1.t * 5f + k * 1.3f);
                if (st.shake)
                {
                    // Each axis jumps by -1, 0 or 1 pixel on every render.
                    px += shakeRandom.Next(3) - 1;
                    py += shakeRandom.Next(3) - 1;
                }
                // Rainbow takes priority over a colour tag. Every glyph uses the alpha of the
                // text's own colour, so fading color.A fades all the text.
                Color c = st.rainbow ? hue(Game1.t * 0.3f + k * 0.08f) : st.color ?? color;
                c.A = color.A;
                Spritemap sheet = st.font.glyphs;
                // The frame is set on the font's shared sheet just before its texture and
                // clippingRect are read for this glyph.
                sheet.frame = frame;
                // Drawn at whole pixels so scaled bitmap glyphs stay sharp.
                Vector2 at = new Vector2((float)Math.Floor(px), (float)Math.Floor(py));
                if (DropShadow)
                    target.Draw(sheet.texture, at + Vector2.One, sheet.clippingRect, new Color((byte)0, (byte)0, (byte)0, color.A), 0f, Vector2.Zero, st.size, SpriteEffects.None, 0f);
                target.Draw(sheet.texture, at, sheet.clippingRect, c, 0f, Vector2.Zero, st.size, SpriteEffects.None, 0f);
            }
        }

        private static Color hue(float h)
        {
            // Wraps h into 0 to 1, negative values included, then into six sectors running red,
            // yellow, green, cyan, blue and magenta. f is the position inside the sector. Example:
            // 0.25 becomes 1.5, which is sector 1 with f 0.5, giving (0.5, 1, 0).
            h = (h % 1f + 1f) % 1f * 6f;
            int i = (int)h;
            float f = h - i, q = 1f - f;
            switch (i)
            {
                case 0: return new Color(1f, f, 0f);
                case 1: return new Color(q, 1f, 0f);
                case 2: return new Color(0f, 1f, f);
                case 3: return new Color(0f, q, 1f);
                case 4: return new Color(f, 0f, 1f);
                default: return new Color(1f, 0f, q);
            }
        }
    }
}
