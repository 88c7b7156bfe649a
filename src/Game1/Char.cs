/*
 * Keeps the player's character as one shared instance whose fields the server's character message
 * fills in, and draws it as a plain figure of filled rectangles; Clan holds only a name.
 */
namespace Game1
{
    public class Char
    {
        private static Char myChar;
        /// <summary>True from connecting until the character has arrived.</summary>
        public static bool isLoadingMap;
        public string cName = "";
        public Item[] arrItemBody = new Item[0], arrItemBag = new Item[0], arrItemBox = new Item[0];
        public bool havePet;
        public long cPower, xu;
        public int luong, luongKhoa;
        public Clan clan;
        public long cHP, cHPFull, cMP, cMPFull, cDamFull, cDefull;
        public int cCriticalFull, tlNeDon;
        public int cx;

        /// <summary>
        /// The instance is made on the first call, and every later caller gets that same object, so
        /// the message reader and the world screen see the same fields.
        /// </summary>
        public static Char myCharz()
        {
            if (myChar == null) myChar = new Char();
            return myChar;
        }

        /// <summary>The character standing with its feet at (x, y), facing dir (1 right, -1 left); flag shows its name.</summary>
        public void paintCharBody(mGraphics g, int x, int y, int dir, int frame, bool flag)
        {
            // Legs sit at x - 6 and x + 1. The left leg is one unit shorter on odd frames, so
            // alternating frame numbers give a stepping look.
            g.setColor(0x2B2B2B); g.fillRect(x - 6, y - 12, 5, 12 - frame % 2); g.fillRect(x + 1, y - 12, 5, 12);
            g.setColor(0x2F6BD1); g.fillRect(x - 7, y - 26, 14, 14);
            g.setColor(0xF1C27D); g.fillRect(x - 5, y - 36, 10, 10);
            // The eye is one unit wide, at x + 2 when facing right and at x - 3 otherwise, so dir
            // only moves this dot.
            g.setColor(0x000000); g.fillRect(x + (dir > 0 ? 2 : -3), y - 33, 1, 2);
            // The name is drawn 48 units above the feet, and only when flag is set and the name
            // isn't empty.
            if (flag && cName.Length > 0) mFont.tahoma_7b_white.drawStringBorder(g, cName, x, y - 48, mFont.CENTER, mFont.tahoma_7_grey);
        }
    }

    public class Clan
    {
        public string name;
    }
}
