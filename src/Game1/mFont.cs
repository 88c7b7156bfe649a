/*
 * Draws text in fixed colours and weights over one engine font, measuring every character as a
 * fixed width (5 units, or 6 when bold) rather than by its glyph. drawString uses that width to
 * move the start for centre or right alignment, then hands mGraphics a label of that width and a
 * height of 10. splitFontArray wraps with the same width, so its lines fit the box that drawString
 * draws them in.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game1
{
    /// <summary>The game's bitmap-style fonts: a colour and weight over one engine font, each character a fixed width.</summary>
    public class mFont
    {
        public const int LEFT = 0, RIGHT = 1, CENTER = 2;
        private const int Height = 10;

        public static mFont tahoma_7 = new mFont(0x000000, false), tahoma_7_white = new mFont(0xFFFFFF, false),
            tahoma_7_yellow = new mFont(0xFFFF00, false), tahoma_7_green = new mFont(0x00FF00, false), tahoma_7_grey = new mFont(0x333333, false),
            tahoma_7b_white = new mFont(0xFFFFFF, true), tahoma_7b_yellow = new mFont(0xFFFF00, true), tahoma_7b_dark = new mFont(0x402000, true),
            tahoma_7b_blue = new mFont(0x0066CC, true), tahoma_7b_green = new mFont(0x00CC00, true), tahoma_7b_red = new mFont(0xFF0000, true);

        public Font myFont = new Font();
        private readonly bool bold;
        private readonly GUIStyle style;

        public mFont(int color, bool bold)
        {
            this.bold = bold;
            // Overflow lets a glyph wider than its fixed-width share still show instead of being
            // cut at the label's edge.
            style = new GUIStyle { font = myFont, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal, clipping = TextClipping.Overflow };
            style.normal.textColor = mGraphics.toColor(color, 1f);
        }

        /// <summary>
        /// An estimate, not a measurement: "abc" is 15 units plain and 18 bold, whatever its
        /// letters.
        /// </summary>
        public int getWidthExactOf(string text) { return text.Length * (bold ? 6 : 5); }

        public void drawString(mGraphics g, string text, int x, int y, int align)
        {
            int w = getWidthExactOf(text);
            // Example: "abcd" plain is 20 wide, so at x = 100 centred text starts at 90 and
            // right-aligned text at 80.
            if (align == CENTER) x -= w / 2; else if (align == RIGHT) x -= w;
            // drawText scales the rectangle by zoomLevel but not the style, so the font size is
            // scaled here to match.
            style.fontSize = 8 * mGraphics.zoomLevel;
            g.drawText(text, x, y, w, Height, style);
        }

        /// <summary>The border font's copy one unit down and right, then the text.</summary>
        public void drawStringBorder(mGraphics g, string text, int x, int y, int align, mFont border)
        {
            border.drawString(g, text, x + 1, y + 1, align);
            drawString(g, text, x, y, align);
        }

        /// <summary>Wraps at spaces to fit the width, keeps the text's own line breaks, and cuts a word longer than a line.</summary>
        public string[] splitFontArray(string text, int width)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in text.Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string next = line.Length == 0 ? word : line + " " + word;
                    if (getWidthExactOf(next) <= width) { line = next; continue; }
                    if (line.Length > 0) lines.Add(line);
                    line = word;
                    // A word too long for a line is cut into pieces of as many characters as fit;
                    // with width 20 plain, "abcdefghij" gives "abcd", "efgh" and leaves "ij". A
                    // width under one character still cuts one per line.
                    while (line.Length > 1 && getWidthExactOf(line) > width)
                    {
                        int fit = System.Math.Max(1, width / (bold ? 6 : 5));
                        lines.Add(line.Substring(0, fit)); line = line.Substring(fit);
                    }
                }
                // Each paragraph's last line is added even when empty, so blank lines in the text
                // survive.
                lines.Add(line);
            }
            return lines.ToArray();
        }
    }
}
