namespace Game1
{
    /// <summary>The game's item panel: currency images and how an item's grid cell is dressed.</summary>
    public class Panel
    {
        public static Image imgXu, imgLuong, imgLuongKhoa;

        public static void loadImages()
        {
            imgXu = Image.createImage("/mainImage/imgXu.png");
            imgLuong = Image.createImage("/mainImage/imgLuong.png");
            imgLuongKhoa = Image.createImage("/mainImage/imgLuongKhoa.png");
        }

        /// <summary>An item with options gets a tinted cell.</summary>
        public void PaintGridItemBackground(mGraphics g, Item item, int x, int y, int w, int h)
        {
            if (item.itemOption == null || item.itemOption.Length == 0) return;
            g.setColor(0x3A6EA5, .35f); g.fillRect(x + 1, y + 1, w - 2, h - 2);
        }

        /// <summary>An item's stars (option 107) are shown in its cell's corner.</summary>
        public void PaintGridItemEffect(mGraphics g, Item item, int x, int y, int w, int h)
        {
            if (item.itemOption == null) return;
            foreach (ItemOption option in item.itemOption)
                if (option != null && option.optionTemplate != null && option.optionTemplate.id == 107 && option.param > 0)
                    mFont.tahoma_7b_yellow.drawString(g, option.param + "★", x + 2, y + 1, mFont.LEFT);
        }
    }
}
