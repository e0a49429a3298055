// Stand-in for the XNA Content Pipeline's font processor: rasterises Debian's DejaVu Sans with
// StbTrueTypeSharp, ASCII 32-126 at one size, into the SpriteFont format MonoGame reads.
using System;
using System.IO;
using StbTrueTypeSharp;

namespace ContentBuilder
{
    static class FontWriter
    {
        #region Fields

        private const string FONT_FILE = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
        private const int FIRST_CHAR = 32;
        private const int CHAR_COUNT = 95;
        private const char DEFAULT_CHAR = '?';

        private static byte[] mTtf;

        #endregion

        #region Writing

        /// <summary>
        /// Size is the font's pixel height (ascent to descent), which is also its line spacing.
        /// </summary>
        public static unsafe void Write(string path, int size)
        {
            if (mTtf == null)
            {
                mTtf = File.ReadAllBytes(FONT_FILE);
            }

            // Bake into an atlas, growing it until every glyph fits.
            int width = 128;
            int height = 128;
            byte[] coverage;
            StbTrueType.stbtt_bakedchar[] chars = new StbTrueType.stbtt_bakedchar[CHAR_COUNT];
            while (true)
            {
                coverage = new byte[width * height];
                int fitted;
                fixed (byte* ttf = mTtf)
                fixed (byte* pixels = coverage)
                fixed (StbTrueType.stbtt_bakedchar* baked = chars)
                {
                    // Negative: only that many glyphs fitted.
                    fitted = StbTrueType.stbtt_BakeFontBitmap(ttf, 0, size, pixels, width, height, FIRST_CHAR, CHAR_COUNT, baked);
                }
                if (fitted > 0)
                {
                    break;
                }
                if (width == height)
                {
                    width *= 2;
                }
                else
                {
                    height *= 2;
                }
            }

            int ascent;
            int descent;
            int lineGap;
            StbTrueType.stbtt_fontinfo info = StbTrueType.CreateFont(mTtf, 0);
            StbTrueType.stbtt_GetFontVMetrics(info, &ascent, &descent, &lineGap);
            // The size is scaled here as a pixel height, while the XNA font processor reads a font
            // description's size in points.
            float scale = StbTrueType.stbtt_ScaleForPixelHeight(info, size);
            int baseline = (int)Math.Round(ascent * scale);
            int lineSpacing = (int)Math.Round((ascent - descent + lineGap) * scale);

            // White glyphs, alpha = coverage, premultiplied.
            byte[] rgba = new byte[width * height * 4];
            for (int i = 0; i < coverage.Length; i++)
            {
                rgba[i * 4] = rgba[i * 4 + 1] = rgba[i * 4 + 2] = rgba[i * 4 + 3] = coverage[i];
            }

            Xnb.Save(path, new[]
            {
                Xnb.SpriteFontReader,
                Xnb.Texture2DReader,
                Xnb.ListReader("Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework"),
                Xnb.RectangleReader,
                Xnb.ListReader("System.Char, mscorlib"),
                Xnb.CharReader,
                Xnb.ListReader("Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework"),
                Xnb.Vector3Reader,
            }, 0, writer =>
            {
                writer.Write7BitEncodedInt(1);
                writer.Write7BitEncodedInt(2);
                Xnb.WriteTexture(writer, width, height, rgba);

                // Glyph bounds in the atlas.
                writer.Write7BitEncodedInt(3);
                writer.Write(CHAR_COUNT);
                foreach (StbTrueType.stbtt_bakedchar c in chars)
                {
                    writer.Write((int)c.x0);
                    writer.Write((int)c.y0);
                    writer.Write(c.x1 - c.x0);
                    writer.Write(c.y1 - c.y0);
                }

                // Cropping: where the glyph sits in its line (top offset from the line's top).
                writer.Write7BitEncodedInt(3);
                writer.Write(CHAR_COUNT);
                foreach (StbTrueType.stbtt_bakedchar c in chars)
                {
                    writer.Write(0);
                    writer.Write(baseline + (int)Math.Round(c.yoff));
                    writer.Write(c.x1 - c.x0);
                    writer.Write(c.y1 - c.y0);
                }

                writer.Write7BitEncodedInt(5);
                writer.Write(CHAR_COUNT);
                // The character list is always 32 to 126 here; the XNA processor takes it from the
                // description's CharacterRegions.
                for (int i = 0; i < CHAR_COUNT; i++)
                {
                    writer.Write((byte)(FIRST_CHAR + i));
                }

                writer.Write(lineSpacing);
                // Spacing is always written as 0 here, whatever the description asks; the XNA
                // processor writes the description's Spacing.
                writer.Write(0f);

                // Kerning: left bearing, glyph width, right bearing (together the advance).
                writer.Write7BitEncodedInt(7);
                writer.Write(CHAR_COUNT);
                foreach (StbTrueType.stbtt_bakedchar c in chars)
                {
                    float glyphWidth = c.x1 - c.x0;
                    writer.Write(c.xoff);
                    writer.Write(glyphWidth);
                    writer.Write(c.xadvance - c.xoff - glyphWidth);
                }

                // The default character is always '?' here; the XNA processor writes one only when
                // the description names a DefaultCharacter, and otherwise leaves it null, so
                // drawing a character the font lacks throws.
                writer.Write(true);
                writer.Write((byte)DEFAULT_CHAR);
            });
        }

        #endregion
    }
}
