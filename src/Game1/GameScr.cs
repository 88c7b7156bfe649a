/*
 * Runs the world screen and the queue of info lines. Update moves the shared character by 3 units
 * a frame while key 4 or 6 is held, or to the x of a click that both began and ended in the world.
 * Paint draws sky, ground from three quarters of the height down, and the character, with loading
 * text while a map loads. InfoMe keeps up to ten waiting lines and shows one at a time.
 */
using System.Collections.Generic;

namespace Game1
{
    /// <summary>The world screen: the player's character on the ground, moved by a click or the arrow keys.</summary>
    public class GameScr
    {
        public static GameScr instance;
        public static InfoMe info1 = new InfoMe();
        public static Image imgNut;
        public static int xC, yC;
        public ItemOptionTemplate[] iOptionTemplates;
        public long lastSingleClick;
        public bool isPointerDowning;

        public static GameScr gI()
        {
            // Made on first use and shared by every caller.
            if (instance == null) instance = new GameScr();
            return instance;
        }

        public static void loadImages() { imgNut = Image.createImage("/mainImage/imgNut.png"); }

        public void update()
        {
            info1.update();
            Char me = Char.myCharz();
            // The character is kept 10 units from each edge, so on a canvas 320 wide cx stays
            // between 10 and 310.
            if (GameCanvas.keyHold[4]) me.cx = System.Math.Max(10, me.cx - 3);
            if (GameCanvas.keyHold[6]) me.cx = System.Math.Min(GameCanvas.w - 10, me.cx + 3);
            // The flag is set only when a press reaches the world. A modal dialog clears pointer
            // events first, so a press on it never sets this flag.
            if (GameCanvas.isPointerJustDown) isPointerDowning = true;
            // Nothing more happens until the release frame; then the flag is always reset.
            if (!GameCanvas.isPointerJustRelease) return;
            // A click that went down in the world walks the character to it.
            if (isPointerDowning && GameCanvas.isPointerClick) { lastSingleClick = mSystem.currentTimeMillis(); me.cx = GameCanvas.px; }
            isPointerDowning = false;
        }

        public void paint(mGraphics g)
        {
            // The ground line is at three quarters of the height: a canvas 240 high gives 180.
            int ground = GameCanvas.h * 3 / 4;
            g.setColor(0x4A7FB5); g.fillRect(0, 0, GameCanvas.w, ground);
            g.setColor(0x5C8A3A); g.fillRect(0, ground, GameCanvas.w, GameCanvas.h - ground);
            Char me = Char.myCharz();
            // A cx of 0 is taken as not yet placed, and the character is put at the screen centre.
            if (me.cx == 0) me.cx = xC;
            me.paintCharBody(g, me.cx, ground, 1, 0, true);
            if (Char.isLoadingMap) mFont.tahoma_7b_white.drawString(g, "Đang tải...", xC, yC, mFont.CENTER);
        }
    }

    /// <summary>Info lines at the top of the screen: each shows for three seconds, oldest first.</summary>
    public class InfoMe
    {
        private readonly Queue<string> infos = new Queue<string>();
        private string current;
        private long shownAt;

        public void addInfo(string text, int type)
        {
            infos.Enqueue(text);
            // At most ten lines wait; an eleventh drops the oldest.
            if (infos.Count > 10) infos.Dequeue();
        }

        public void update()
        {
            // A line stays for 3000 clock units after it appears; after that the next waiting line
            // replaces it, or nothing does.
            if (current != null && mSystem.currentTimeMillis() - shownAt < 3000) return;
            current = infos.Count > 0 ? infos.Dequeue() : null;
            shownAt = mSystem.currentTimeMillis();
        }

        public void paint(mGraphics g)
        {
            if (current == null) return;
            // The backing bar is the text width plus 16, but never wider than the canvas less 10.
            int width = System.Math.Min(GameCanvas.w - 10, mFont.tahoma_7b_white.getWidthExactOf(current) + 16);
            g.setColor(0, .6f); g.fillRect((GameCanvas.w - width) / 2, 4, width, 16);
            mFont.tahoma_7b_white.drawString(g, current, GameCanvas.w / 2, 7, mFont.CENTER);
        }
    }
}
