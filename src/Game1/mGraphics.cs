using UnityEngine;

namespace Game1
{
    /// <summary>
    /// The game's drawing surface. Coordinates are canvas units; each call is drawn through the
    /// engine's IMGUI in screen pixels (canvas units times zoomLevel), after the translation and
    /// clipped to the clip rectangle.
    /// </summary>
    public class mGraphics
    {
        public static int zoomLevel = 1;
        public static int addYWhenOpenKeyBoard;
        public const int HCENTER = 1, VCENTER = 2, LEFT = 4, RIGHT = 8, TOP = 16, BOTTOM = 32;

        private Color color = new Color(0f, 0f, 0f, 1f);
        private int translateX, translateY;
        private int clipX, clipY, clipW = int.MaxValue / 2, clipH = int.MaxValue / 2;

        public static Color toColor(int rgb, float alpha)
        {
            return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, alpha);
        }

        public void translate(int x, int y) { translateX += x; translateY += y; }
        public int getTranslateX() { return translateX; }
        public int getTranslateY() { return translateY; }
        public void setColor(int rgb) { color = toColor(rgb, 1f); }
        public void setColor(int rgb, float alpha) { color = toColor(rgb, alpha); }
        public void setClip(int x, int y, int w, int h) { clipX = x + translateX; clipY = y + translateY; clipW = w; clipH = h; }

        public void fillRect(int x, int y, int w, int h) { drawTexture(Texture2D.whiteTexture, x, y, w, h, color); }
        /// <summary>Fills with its own colour and an alpha of 0–255, leaving the current colour as it was.</summary>
        public void fillRect(int x, int y, int w, int h, int color, int alpha) { drawTexture(Texture2D.whiteTexture, x, y, w, h, toColor(color, alpha / 255f)); }

        public void drawRect(int x, int y, int w, int h)
        {
            fillRect(x, y, w + 1, 1); fillRect(x, y + h, w + 1, 1);
            fillRect(x, y + 1, 1, h - 1); fillRect(x + w, y + 1, 1, h - 1);
        }

        public void drawImage(Image image, int x, int y, int anchor)
        {
            if (image == null) return;
            drawImageScale(image, x, y, image.getWidth(), image.getHeight(), anchor);
        }

        /// <summary>Draws the whole image stretched to w × h, placed by the anchor.</summary>
        public void drawImageScale(Image image, int x, int y, int w, int h, int anchor)
        {
            if (image == null) return;
            if ((anchor & HCENTER) != 0) x -= w / 2; else if ((anchor & RIGHT) != 0) x -= w;
            if ((anchor & VCENTER) != 0) y -= h / 2; else if ((anchor & BOTTOM) != 0) y -= h;
            drawTexture(image.texture, x, y, w, h, Color.white);
        }

        /// <summary>Clips the rectangle, moves the texture coordinates with the clip and draws it zoomed.</summary>
        private void drawTexture(Texture2D texture, float x, float y, float w, float h, Color tint)
        {
            if (w <= 0 || h <= 0) return;
            x += translateX; y += translateY;
            float x0 = Mathf.Max(x, clipX), y0 = Mathf.Max(y, clipY);
            float x1 = Mathf.Min(x + w, (float)clipX + clipW), y1 = Mathf.Min(y + h, (float)clipY + clipH);
            if (x1 <= x0 || y1 <= y0) return;
            float z = zoomLevel;
            Rect screen = new Rect(x0 * z, y0 * z, (x1 - x0) * z, (y1 - y0) * z);
            GUI.color = tint;
            if (x0 == x && y0 == y && x1 == x + w && y1 == y + h) GUI.DrawTexture(screen, texture);
            else GUI.DrawTextureWithTexCoords(screen, texture, new Rect((x0 - x) / w, 1f - (y1 - y) / h, (x1 - x0) / w, (y1 - y0) / h), true);
            GUI.color = Color.white;
        }

        /// <summary>A text label at canvas position, cut at the clip rectangle.</summary>
        public void drawText(string text, int x, int y, int w, int h, GUIStyle style)
        {
            x += translateX; y += translateY;
            if (x + w <= clipX || y + h <= clipY || x >= (long)clipX + clipW || y >= (long)clipY + clipH) return;
            float z = zoomLevel;
            bool inside = x >= clipX && y >= clipY && x + w <= (long)clipX + clipW && y + h <= (long)clipY + clipH;
            if (inside) { GUI.Label(new Rect(x * z, y * z, w * z, h * z), text, style); return; }
            GUI.BeginGroup(new Rect(clipX * z, clipY * z, clipW * z, clipH * z));
            GUI.Label(new Rect((x - clipX) * z, (y - clipY) * z, w * z, h * z), text, style);
            GUI.EndGroup();
        }
    }
}
