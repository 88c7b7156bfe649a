/*
 * Draws the mod layer's boxes, buttons, icons, backgrounds and slots, each from a named sprite in
 * Resources when one loads, or as a plain box otherwise. Each sprite is loaded on first use and
 * cached by name, and a miss is cached too, so a missing sprite is only looked up once. Sprite
 * images have no size of their own, so every draw gives its size explicitly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game1
{
    /// <summary>The mod layer's look: sprites from Assets/Resources/res/x4/mainimage/mod_ui when present, else plain boxes.</summary>
    public class ModUiStyle
    {
        /// <summary>
        /// PrepareMenuAssets loads these names ahead of time, so the first menu paint doesn't have
        /// to load them.
        /// </summary>
        private static readonly string[] menuSprites = { "menu_auto", "tui_do", "phuc_loi", "bang_tin", "vong_quay", "so_suu_tam", "kham_ngoc", "du_doan", "shared_background", "close" };
        private static readonly Dictionary<string, Image> sprites = new Dictionary<string, Image>();

        private static Image Sprite(string name)
        {
            Image image;
            if (sprites.TryGetValue(name, out image)) return image;
            Texture2D texture = Resources.Load<Texture2D>("res/x4/mainimage/mod_ui/" + name);
            // Only the texture is set, so the Image's width and height stay 0, and callers draw it
            // through drawImageScale with a size.
            if (texture != null) { Image.setTextureQuality(texture); image = new Image { texture = texture }; }
            // A null result is cached too, so a missing sprite isn't searched for again on every
            // frame.
            sprites[name] = image;
            return image;
        }

        public static void PrepareMenuAssets() { foreach (string name in menuSprites) Sprite(name); }

        public static void MenuBounds(out int x, out int y, out int w, out int h)
        {
            // The menu is at most 340 × 170 and centred. A 320 × 240 canvas gives 296 × 170 at
            // (12, 35).
            w = System.Math.Min(GameCanvas.w - 24, 340); h = System.Math.Min(GameCanvas.h - 40, 170);
            x = (GameCanvas.w - w) / 2; y = (GameCanvas.h - h) / 2;
        }

        public static void Box(mGraphics g, int x, int y, int w, int h, int fill, int border)
        {
            g.setColor(fill); g.fillRect(x, y, w, h);
            g.setColor(border); g.drawRect(x, y, w, h);
        }

        public static void Button(mGraphics g, string label, int x, int y, int w, int h, bool active)
        {
            Box(g, x, y, w, h, active ? 0xB8741A : 0x4A3B26, active ? 0xFFE08A : 0x8C7A58);
            // The label is drawn (h - 10) / 2 below the top, which is 7 for a button 24 high.
            mFont.tahoma_7b_white.drawString(g, label, x + w / 2, y + (h - 10) / 2, mFont.CENTER);
        }

        public static void Close(mGraphics g, int x, int y)
        {
            Image sprite = Sprite("close");
            if (sprite != null) { g.drawImageScale(sprite, x, y, 22, 22, 0); return; }
            Box(g, x, y, 22, 22, 0xA32020, 0xFFDCBC);
            mFont.tahoma_7b_white.drawString(g, "X", x + 11, y + 6, mFont.CENTER);
        }

        public static void Background(mGraphics g, string name, int x, int y, int w, int h)
        {
            Image sprite = Sprite(name);
            // Without the named sprite, this falls back to the shared background sprite, and then
            // to a plain box.
            if (sprite != null) g.drawImageScale(sprite, x, y, w, h, 0); else SharedBackdrop(g, x, y, w, h);
        }

        public static void SharedBackdrop(mGraphics g, int x, int y, int w, int h)
        {
            Image sprite = Sprite("shared_background");
            if (sprite != null) g.drawImageScale(sprite, x, y, w, h, 0); else Box(g, x, y, w, h, 0x1A1410, 0xD5B66A);
        }

        public static void Icon(mGraphics g, string name, int x, int y, int size)
        {
            Image sprite = Sprite(name);
            if (sprite != null) g.drawImageScale(sprite, x, y, size, size, 0); else Box(g, x, y, size, size, 0x2A3B4C, 0xD5B66A);
        }

        /// <summary>The gem with index + 1 stars.</summary>
        public static void DragonBall(mGraphics g, int index, int x, int y, int size)
        {
            // Index 0 loads dragon_ball_1, and the fallback box shows 1★.
            Image sprite = Sprite("dragon_ball_" + (index + 1));
            if (sprite != null) { g.drawImageScale(sprite, x, y, size, size, 0); return; }
            Box(g, x, y, size, size, 0xF08A1C, 0xFFD36B);
            mFont.tahoma_7b_red.drawString(g, (index + 1) + "★", x + size / 2, y + size / 2 - 5, mFont.CENTER);
        }

        public static void InventorySlotBackground(mGraphics g, int x, int y, int size, bool active)
        {
            // The active slot uses the slot_active sprite, or brighter colours for the box.
            Image sprite = Sprite(active ? "slot_active" : "slot");
            if (sprite != null) g.drawImageScale(sprite, x, y, size, size, 0); else Box(g, x, y, size, size, active ? 0x8C6A2A : 0x2B2418, active ? 0xFFE171 : 0x7A6848);
        }
    }
}
