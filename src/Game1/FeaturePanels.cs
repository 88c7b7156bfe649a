/*
 * Runs a set of modal overlay panels for the game client: an inventory view, a news reader, a
 * collection book, a gem wheel, an auto-action menu, a dice prediction table, and a shared item
 * detail popup. One static `panel` number picks which view Update and Paint handle, and each Open
 * call resets the shared tab, selection and scroll state. Views that need server data send a
 * command through Send, and the matching Read method fills the static lists that Paint draws from.
 * Update handles input in a fixed order: the detail popup first, then sub-pane scrolling, then the
 * wheel, then drag-to-scroll with a 3-pixel threshold, then a click on release. Paint uses the
 * same bounds helpers as Update, so the areas that are drawn and the areas that take clicks line
 * up.
 */
using System;
using System.Collections.Generic;

namespace Game1
{
    public static class FeaturePanels
    {
        /// <summary>
        /// General-purpose record shared by several lists. Catalog rules use id, type, option and
        /// param. Stored collection items use id, icon, value, name, info and content. Lab
        /// materials use only id and value. Fields a list does not use keep their defaults.
        /// </summary>
        private class Entry
        {
            public int id, type, value, level, option, param;
            public short icon;
            public string name = "";
            public string info = "";
            public string content = "";
        }

        /// <summary>
        /// One laboratory recipe as read by ReadLaboratory. `tab` is the label drawn on the
        /// recipe's row in the left list, and `materials` holds item ids with their required counts
        /// in `value`.
        /// </summary>
        private class LabRecipe
        {
            public int id, reward;
            public string tab = "", name = "", time = "", info = "";
            public List<Entry> materials = new List<Entry>();
        }

        /// <summary>
        /// One level row of a gem, read from five consecutive ints. `level` is zero-based and shown
        /// as "C" plus level+1, while option and param are turned into text by GemOptionText.
        /// </summary>
        private class GemTier
        {
            public int level, item, amount, option, param;
        }

        /// <summary>
        /// A gem on the wheel, with its tier table. `level` is the currently activated tier, and
        /// ReadGem's state update overwrites it by list position.
        /// </summary>
        private class Gem
        {
            public int id;
            /// <summary>
            /// -1 marks a gem with no active tier; PaintGem checks level &gt;= 0 to choose between
            /// the activated and not-activated labels.
            /// </summary>
            public int level = -1;
            public List<GemTier> tiers = new List<GemTier>();
        }

        /// <summary>
        /// `panel` is 0 when nothing is open and otherwise selects the view: 1 inventory, 2 news, 4
        /// collection, 5 gem, 6 auto, 7 prediction. `tab`, `selected` and `scroll` are shared by
        /// every view and reset by Open.
        /// </summary>
        private static int panel, tab, selected, scroll;
        /// <summary>
        /// The item picked in the inventory info pane, together with the array it came from
        /// (`inventoryWhere`: 0 body, 1 bag, 2 box, as in InventorySource) and its index there.
        /// ValidateInventoryItem clears it once that slot no longer holds this same object.
        /// </summary>
        private static Item inventoryItem;
        private static int inventoryWhere, inventoryIndex, inventoryScroll;
        private static int inventoryDragY, inventoryDragStart, inventoryStars;
        private static bool inventoryDragging;
        private static bool inventoryDragged;
        /// <summary>
        /// Parallel lists for the inventory info text: the line at index i is drawn with the font
        /// at index i, so they are filled together by InventoryText and cleared together.
        /// </summary>
        private static readonly List<string> inventoryLines = new List<string>();
        private static readonly List<mFont> inventoryFonts = new List<mFont>();
        /// <summary>
        /// While non-null, the detail popup is showing; Update hands all input to UpdateDetail and
        /// Paint draws the popup on top of the panel.
        /// </summary>
        private static Item detailItem;
        private static string[] detailLines;
        private static int detailScroll;
        /// <summary>
        /// Cache keys for wrapped news text and shortened titles; -1 forces the next call to
        /// rebuild.
        /// </summary>
        private static int newsCachedSelection = -1, newsCachedWidth = -1, newsTitleWidth = -1;
        private static string[] newsLines = new string[0];
        private static readonly List<string> newsShortTitles = new List<string>();
        private static int newsDetailScroll;
        private static bool newsDragging, newsDragged;
        private static int newsDragY, newsDragStart;
        /// <summary>
        /// Labels and the action codes passed to ModFunc.perform are paired by index. The six cells
        /// are laid out as two columns by three rows in UpdateAuto and PaintAuto.
        /// </summary>
        private static readonly string[] autoLabels = { "Bản đồ", "Luyện tập", "Nhặt đồ", "Đệ tử", "BOSS", "Khác" };
        private static readonly int[] autoActions = { 883, 45, 89, 16, 32, 53 };
        /// <summary>
        /// The three dice values from the last state message; they are only drawn when
        /// predictionResult is set and no roll is in progress.
        /// </summary>
        private static readonly int[] predictionDice = new int[3];
        /// <summary>
        /// Past outcomes, oldest first. A value of 0 is shown as "Lớn"/"L" and any other value as
        /// "Nhỏ"/"N".
        /// </summary>
        private static readonly List<int> predictionHistory = new List<int>();
        private static readonly List<string> predictionChat = new List<string>();
        private static string predictionNotice = "";
        private static bool predictionLoading, predictionEnabled, predictionRolling, predictionResult;
        private static int predictionRound, predictionLargePlayers, predictionSmallPlayers;
        /// <summary>
        /// predictionSeconds is the countdown the server reported at time predictionUpdated;
        /// PredictionRemaining counts down locally from that pair. predictionNextRefresh is the
        /// clock time of the next automatic state request.
        /// </summary>
        private static long predictionSeconds, predictionUpdated, predictionLargeTotal, predictionSmallTotal, predictionNextRefresh;
        private static bool predictionGoldSupported;
        /// <summary>
        /// predictionCurrency 1 selects the "Thỏi vàng" tab and 0 the "Xu bạc" tab. The gold and
        /// own-wager fields are only filled when ReadPredictionCurrency accepts the optional
        /// trailing block.
        /// </summary>
        private static int predictionCurrency, predictionGoldLargePlayers, predictionGoldSmallPlayers, predictionSilverRate, predictionGoldRate, predictionPendingRewards;
        private static long predictionGoldLargeTotal, predictionGoldSmallTotal, predictionSilverOwnLarge, predictionSilverOwnSmall, predictionGoldOwnLarge, predictionGoldOwnSmall;
        /// <summary>
        /// Drag state shared by the main scroll view and the detail popup. This works because
        /// Update returns early into UpdateDetail while the popup is open.
        /// </summary>
        private static bool dragging, dragged;
        private static int dragY, dragStart;
        private static readonly List<string> newsTitle = new List<string>();
        private static readonly List<string> newsBody = new List<string>();
        private static readonly List<LabRecipe> recipes = new List<LabRecipe>();
        /// <summary>
        /// Items already placed in the collection, one list per category; the index matches `tab`
        /// and collectionNames.
        /// </summary>
        private static readonly List<Entry>[] collection = { new List<Entry>(), new List<Entry>(), new List<Entry>(), new List<Entry>(), new List<Entry>() };
        private static readonly List<Gem> gems = new List<Gem>();
        /// <summary>
        /// Catalog rules per category from the collection setup message; an item counts as
        /// collectable only if it has a rule here.
        /// </summary>
        private static readonly List<Entry>[] collectionCatalog = { new List<Entry>(), new List<Entry>(), new List<Entry>(), new List<Entry>(), new List<Entry>() };
        private static readonly string[] collectionNames = { "Cải trang", "Phụ kiện", "Pet", "Linh thú", "Thú cưỡi" };
        private static bool collectionActive, gemActive;
        /// <summary>
        /// collectionLoaded becomes true once the catalog has arrived; until then CollectionBag
        /// returns nothing and the grid shows the loading text. collectionInfo switches the left
        /// pane from the item list to the bonus summary.
        /// </summary>
        private static bool collectionLoaded, collectionInfo, collectionDetail, collectionDetailStored;
        private static int collectionLeftScroll, collectionLeftDragY, collectionLeftDragStart, collectionDetailTab, collectionDetailId;
        private static bool collectionLeftDragging, collectionLeftDragged;
        /// <summary>
        /// Wraps the selected news body at the given width and caches the result. It rebuilds only
        /// when the selection or the width changes, so repeated calls each frame reuse one array.
        /// An out-of-range selection yields an empty array.
        /// </summary>
        private static string[] NewsLines(int width)
        {
            if (newsCachedSelection != selected || newsCachedWidth != width)
            {
                newsCachedSelection = selected;
                newsCachedWidth = width;
                newsLines = selected >= 0 && selected < newsBody.Count ? mFont.tahoma_7.splitFontArray(newsBody[selected], width) : new string[0];
            }
            return newsLines;
        }
        /// <summary>
        /// Shortens each news title so it fits `width` in the bold font, removing one character at
        /// a time and adding ".." when anything was cut. The result is cached per width; OpenNews
        /// resets newsTitleWidth so a new list of titles is shortened again.
        /// </summary>
        private static void PrepareNewsTitles(int width)
        {
            if (newsTitleWidth == width)
                return;
            newsTitleWidth = width;
            newsShortTitles.Clear();
            foreach (string title in newsTitle)
            {
                string value = title;
                // The length check stops trimming at three characters, so a very narrow width
                // still leaves a short prefix instead of an empty string.
                while (value.Length > 3 && mFont.tahoma_7b_dark.getWidthExactOf(value) > width)
                    value = value.Substring(0, value.Length - 1);
                newsShortTitles.Add(value == title ? value : value + "..");
            }
        }

        public static bool IsOpen() { return panel != 0; }
        public static void Close() { panel = 0; detailItem = null; dragging = false; GameCanvas.clearAllPointerEvent(); }
        /// <summary>
        /// Closes the other server feature panels first, so only one overlay is active. It then
        /// resets the shared selection and scroll, drops any picked inventory item or detail popup,
        /// and hides the menu so the click that opened the panel is not reused.
        /// </summary>
        private static void Open(int value)
        {
            ServerFeatureUI.ClosePanels();
            panel = value; detailItem = null; inventoryItem = null; inventoryDragging = false; tab = 0; selected = -1; scroll = 0; dragging = false;
            GameCanvas.menu.showMenu = false; GameCanvas.clearAllPointerEvent();
        }
        /// <summary>
        /// Builds a message for `command`, lets the caller write the payload, then sends and cleans
        /// up. The callback runs before Send returns, so lambdas see the variable values at the
        /// moment of the call.
        /// </summary>
        private static void Send(int command, Action<myWriter> write)
        {
            Message message = new Message(command); write(message.writer()); Session_ME.gI().sendMessage(message); message.cleanup();
        }
        public static void OpenInventory() { Open(1); }
        /// <summary>
        /// Clearing all three cache keys makes sure wrapped lines and shortened titles from an
        /// earlier list are not reused for the new one.
        /// </summary>
        public static void OpenNews(List<string> titles, List<string> bodies)
        {
            newsCachedSelection = -1; newsCachedWidth = -1; newsTitleWidth = -1;
            newsTitle.Clear(); newsBody.Clear(); newsTitle.AddRange(titles); newsBody.AddRange(bodies);
            // The selection is set after Open, because Open resets `selected` to -1; with at least
            // one title, the first one is shown right away.
            Open(2); selected = newsTitle.Count > 0 ? 0 : -1; newsDetailScroll = 0; newsDragging = false;
        }
        public static void OpenAuto() { Open(6); }
        public static void RequestLaboratory() { }
        public static void RequestCollection()
        {
            // Marks the catalog as not loaded so the grid shows the loading text. Sub-command 0
            // asks for the catalog, and ReadCollection then requests each category list.
            Open(4); collectionLoaded = false; collectionInfo = false; collectionLeftScroll = 0; collectionLeftDragging = false;
            Send(Cmd.COLLECTION, writer => writer.writeByte(0));
        }
        public static void RequestGem()
        {
            // Preselects the first gem; the request then gets the gem list through ReadGem, which
            // in turn asks for the activation state.
            Open(5); selected = 0; Send(Cmd.GEM, writer => { writer.writeByte(0); writer.writeByte(0); });
        }
        public static void RequestPrediction()
        {
            // Starts in the loading state with the silver tab. The first automatic refresh is
            // scheduled two seconds after this initial request.
            Open(7); predictionCurrency = 0; predictionGoldSupported = false; predictionLoading = true; predictionNextRefresh = mSystem.currentTimeMillis() + 2000;
            Send(Cmd.PREDICTION, writer => writer.writeByte(0));
        }
        /// <summary>
        /// Panels take 86% of the screen width with a floor of 330, e.g. an 800-wide screen gives
        /// 688.
        /// </summary>
        private static int PanelWidth() { return Math.Max(330, GameCanvas.w * 86 / 100); }
        private static int PanelHeight() { return Math.Max(220, GameCanvas.h * 84 / 100); }
        /// <summary>
        /// Prediction uses its own aspect-preserving bounds; every other view is centred at the
        /// shared percentage size.
        /// </summary>
        private static void Bounds(out int x, out int y, out int w, out int h)
        {
            if (panel == 7) { PredictionBounds(out x, out y, out w, out h); return; }
            w = PanelWidth(); h = PanelHeight(); x = (GameCanvas.w - w) / 2; y = (GameCanvas.h - h) / 2;
        }
        private static bool Hit(int x, int y, int w, int h) { return GameCanvas.isPointerHoldIn(x, y, w, h); }
        /// <summary>
        /// Gives the main scrollable viewport for the current view (sx, sy, sw, sh) and `max`, the
        /// largest scroll offset: content height minus viewport height, never below zero. For
        /// example, a 23-slot bag gives (23+4)/5 = 5 rows, so with a 65-pixel step the content is
        /// 325 pixels tall. Views with no scroll area get a zero-size viewport.
        /// </summary>
        private static void ScrollBounds(int x, int y, int w, int h, out int sx, out int sy, out int sw, out int sh, out int max)
        {
            sx = x + 8; sy = y + 40; sw = Math.Max(105, w / 3) - 12; sh = h - 50;
            int count = 0;
            // The item count is rounded up to whole rows of five before multiplying by the row
            // step; the info pane on the left is handled separately by UpdateInventoryInfo.
            if (panel == 1) { sx = x + w / 2 + 4; sy = y + 83; sw = w / 2 - 16; sh = h - 95; count = (((tab == 0 ? Char.myCharz().arrItemBag : Char.myCharz().arrItemBox).Length + 4) / 5 * InventoryStep(w)); }
            else if (panel == 2) count = newsTitle.Count * 32 + 5;
            else if (panel == 3) { sw = Math.Max(110, w / 3) - 12; count = recipes.Count * 31 + 8; }
            else if (panel == 4) { int left = w * 38 / 100; sx = x + left + 4; sy = y + 65; sw = w - left - 14; sh = h - 77; int columns = Math.Max(3, (w - left - 20) / 42); count = ((CollectionBag().Count + columns - 1) / columns) * 45 + 4; }
            else if (panel == 5) { sx = x + w / 2 + 12; sy = y + 92; sw = w / 2 - 36; sh = h - 130; count = GemLines(sw).Length * 14; }
            else if (panel == 7) { sx = x + 48 * w / (int)PredictionDesignW; sy = y + 688 * h / (int)PredictionDesignH; sw = 1515 * w / (int)PredictionDesignW; sh = 109 * h / (int)PredictionDesignH; count = PredictionCachedChat(Math.Max(20, sw * 85 / 100)).Length * PredictionChatStep(h); }
            else { sw = 0; sh = 0; }
            // Content shorter than the viewport gives max 0, which keeps scrolling pinned to the
            // top.
            max = Math.Max(0, count - sh);
        }
        /// <summary>
        /// True when the pointer is inside the current view's scroll viewport; grid clicks are only
        /// accepted inside it, so slots scrolled partly out of view do not react outside the
        /// visible area.
        /// </summary>
        private static bool InScrollView(int x, int y, int w, int h)
        { int sx, sy, sw, sh, max; ScrollBounds(x, y, w, h, out sx, out sy, out sw, out sh, out max); return Hit(sx, sy, sw, sh); }
        /// <summary>
        /// Per-frame input handler for the open view. Order matters: the periodic refresh, then the
        /// detail popup, then panes that claim the input (inventory info, news body, collection
        /// list), then the shared scroll view, then a click dispatched on pointer release.
        /// </summary>
        public static void Update()
        {
            if (panel == 0) return;
            // While the prediction table is open, the state is requested again every 2000 ms, and
            // the next deadline is set before sending.
            if (panel == 7 && mSystem.currentTimeMillis() >= predictionNextRefresh)
            {
                predictionNextRefresh = mSystem.currentTimeMillis() + 2000;
                Send(Cmd.PREDICTION, writer => writer.writeByte(0));
            }
            if (detailItem != null) { UpdateDetail(); return; }
            int x, y, w, h; Bounds(out x, out y, out w, out h);
            if (panel == 1)
            {
                ValidateInventoryItem();
                // The info pane returns true while it owns a drag, which stops the grid below from
                // scrolling or taking clicks at the same time.
                if (UpdateInventoryInfo(x, y, w, h))
                    return;
            }
            if (panel == 2 && UpdateNewsBody(x, y, w, h)) return;
            if (panel == 4 && UpdateCollectionLeft(x, y, w, h)) return;
            int sx, sy, sw, sh, max; ScrollBounds(x, y, w, h, out sx, out sy, out sw, out sh, out max);
            // Clamps the offset in case the content shrank since the last frame, for example after
            // items left the bag.
            scroll = Math.Min(scroll, max);
            // Each wheel notch moves 12 pixels. The wheel value is cleared even when the pointer
            // is outside the viewport, so it is not applied later.
            if (GameCanvas.pXYScrollMouse != 0)
            { if (GameCanvas.isMouseFocus(sx, sy, sw, sh)) scroll = Math.Max(0, Math.Min(max, scroll - GameCanvas.pXYScrollMouse * 12)); GameCanvas.pXYScrollMouse = 0; }
            // A drag can only start with a fresh press inside the viewport. isPointerJustDown is
            // cleared so later checks in this frame do not treat the press as new.
            if (!dragging && GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && Hit(sx,sy,sw,sh))
            { dragging = true; dragged = false; dragY = GameCanvas.py; dragStart = scroll; GameCanvas.isPointerJustDown = false; }
            // A movement of more than 3 pixels turns the press into a drag. The offset is the
            // starting scroll minus the movement, so moving the pointer up scrolls the content
            // down, and the result is clamped to 0..max.
            if (dragging && (GameCanvas.isPointerDown || GameCanvas.isPointerJustRelease)) { int move = GameCanvas.py - dragY; if (Math.Abs(move) > 3) dragged = true; if (dragged) scroll = Math.Max(0, Math.Min(max, dragStart - move)); }
            if (!GameCanvas.isPointerJustRelease) return;
            // A release counts as a click only when no drag passed the threshold, so scrolling a
            // list does not also select the row under the pointer.
            bool click = GameCanvas.isPointerClick && (!dragging || !dragged);
            dragging = false; dragged = false;
            if (!click) { GameCanvas.clearAllPointerEvent(); return; }
            // Tests the close button first. Prediction uses its scaled design coordinates; the
            // other views use the fixed 22-pixel square at the top right.
            if (panel == 7 ? PredictionHit(x, y, w, h, 1568, 22, 64, 64) : Hit(x + w - 30, y + 6, 22, 22)) { panel = 0; GameCanvas.clearAllPointerEvent(); return; }
            if (panel == 1) UpdateInventory(x, y, w, h);
            else if (panel == 2) UpdateNews(x, y, w, h);
            else if (panel == 4) UpdateCollection(x, y, w, h);
            else if (panel == 5) UpdateGem(x, y, w, h);
            else if (panel == 6) UpdateAuto(x, y, w, h);
            else if (panel == 7) UpdatePrediction(x, y, w, h);
            // Clears pointer state after dispatch so the same release is not handled again by game
            // code underneath the overlay.
            GameCanvas.clearAllPointerEvent();
        }
        /// <summary>
        /// Maps the stored location code to an array: 1 is the bag, 0 the equipped body slots, and
        /// any other value the box.
        /// </summary>
        private static Item[] InventorySource(int where)
        {
            Char self = Char.myCharz();
            if (where == 1) return self.arrItemBag;
            if (where == 0) return self.arrItemBody;
            return self.arrItemBox;
        }
        /// <summary>
        /// Drops the picked item if its array is gone, the index is out of range, the slot now
        /// holds a different object, or the quantity has reached zero. This keeps actions from
        /// being sent for a slot whose contents changed.
        /// </summary>
        private static void ValidateInventoryItem()
        {
            if (inventoryItem == null)
                return;
            Item[] items = InventorySource(inventoryWhere);
            if (items == null || inventoryIndex < 0 || inventoryIndex >= items.Length || items[inventoryIndex] != inventoryItem || inventoryItem.quantity <= 0)
            { inventoryItem = null; inventoryDragging = false; }
        }
        /// <summary>
        /// The left half of the inventory panel, shared by the body view, the info pane, and the
        /// hit tests for body slots and buttons.
        /// </summary>
        private static void InventoryInfoBounds(int x, int y, int w, int h, out int sx, out int sy, out int sw, out int sh)
        {
            sx = x + 12; sy = y + 60; sw = w / 2 - 22; sh = h - 72;
        }
        /// <summary>
        /// The auto toggle is offered only for bag items, and only when the item is already in
        /// ModFunc's auto list or can be added to it.
        /// </summary>
        private static bool ShowInventoryAutoItem()
        {
            return inventoryWhere == 1 && inventoryItem != null && (ModFunc.GI().HasAutoItem(inventoryItem) || ModFunc.CanAddAutoItem(inventoryItem));
        }
        /// <summary>
        /// The footer is 48 pixels when a second button row is needed (for a pet or the auto toggle
        /// on bag items), otherwise 28.
        /// </summary>
        private static int InventoryFooter()
        {
            return inventoryWhere == 1 && (Char.myCharz().havePet || ShowInventoryAutoItem()) ? 48 : 28;
        }
        /// <summary>
        /// Wraps the text to `width` and adds each line with the same font; null text adds one
        /// wrapped empty string.
        /// </summary>
        private static void InventoryText(string text, mFont font, int width)
        {
            foreach (string line in font.splitFontArray(text ?? "", width)) { inventoryLines.Add(line); inventoryFonts.Add(font); }
        }
        /// <summary>
        /// Collects options that have a template, reading the itemOption array when present and the
        /// options vector only when the array is null.
        /// </summary>
        private static List<ItemOption> InventoryOptions(Item item)
        {
            List<ItemOption> options = new List<ItemOption>();
            if (item.itemOption != null)
                foreach (ItemOption option in item.itemOption)
                { if (option != null && option.optionTemplate != null) options.Add(option); }
            else if (item.options != null)
                for (int i = 0; i < item.options.size(); i++)
                { ItemOption option = item.options.elementAt(i) as ItemOption; if (option != null && option.optionTemplate != null) options.Add(option); }
            return options;
        }
        /// <summary>
        /// Selects an item and builds its info text: the quantity in red, then each option in
        /// green, then the strength requirement, a divider and the description. Option id 107 is
        /// not listed as text; the largest such param becomes the star count. Option id 102 is left
        /// out. Items without a template are ignored.
        /// </summary>
        private static void SelectInventoryItem(Item item, int where, int index, int width)
        {
            if (item == null || item.template == null)
                return;
            inventoryItem = item;
            inventoryWhere = where;
            inventoryIndex = index;
            inventoryScroll = 0;
            inventoryDragging = false;
            inventoryLines.Clear();
            inventoryFonts.Clear();
            InventoryText("Số lượng: " + NinjaUtil.getMoneys(item.quantity), mFont.tahoma_7b_red, width);
            inventoryStars = 0;
            foreach (ItemOption option in InventoryOptions(item))
            {
                if (option.optionTemplate.id == 107)
                    inventoryStars = Math.Max(inventoryStars, option.param);
                else if (option.optionTemplate.id != 102)
                    InventoryText(option.getOptionString(), mFont.tahoma_7b_green, width);
            }
            // The requirement line is added only for values above 1. It turns red when the
            // requirement is higher than the character's current power.
            if (item.template.strRequire > 1)
                InventoryText("Yêu cầu sức mạnh: " + Res.formatNumber(item.template.strRequire), item.template.strRequire > Char.myCharz().cPower ? mFont.tahoma_7b_red : mFont.tahoma_7b_green, width);
            InventoryText("------", mFont.tahoma_7_grey, width);
            InventoryText(item.template.description, mFont.tahoma_7_grey, width);
        }
        /// <summary>
        /// Scrolls the info text of the picked item. The text area is the info box minus the
        /// 48-pixel header and the footer, so it lines up with PaintInventoryInfo. It returns true
        /// while its own drag is active, so Update does not also scroll the grid; without a picked
        /// item it returns false.
        /// </summary>
        private static bool UpdateInventoryInfo(int x, int y, int w, int h)
        {
            if (inventoryItem == null)
                return false;
            int sx, sy, sw, sh;
            InventoryInfoBounds(x, y, w, h, out sx, out sy, out sw, out sh);
            sy += 48; sh -= 48 + InventoryFooter();
            // Each info line takes 12 pixels, matching the painter.
            int max = Math.Max(0, inventoryLines.Count * 12 - sh);
            inventoryScroll = Math.Min(inventoryScroll, max);
            // Here the wheel value is cleared only when it was used, so a wheel over the grid
            // still reaches the main scroll handling in Update.
            if (GameCanvas.pXYScrollMouse != 0 && GameCanvas.isMouseFocus(sx + 6, sy, sw - 12, sh))
            { inventoryScroll = Math.Max(0, Math.Min(max, inventoryScroll - GameCanvas.pXYScrollMouse * 12)); GameCanvas.pXYScrollMouse = 0; }
            if (!inventoryDragging && GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && Hit(sx + 6, sy, sw - 12, sh))
            { inventoryDragging = true; inventoryDragged = false; inventoryDragY = GameCanvas.py; inventoryDragStart = inventoryScroll; GameCanvas.isPointerJustDown = false; }
            if (!inventoryDragging)
                return false;
            int move = GameCanvas.py - inventoryDragY;
            if (Math.Abs(move) > 3) inventoryDragged = true;
            if (inventoryDragged) inventoryScroll = Math.Max(0, Math.Min(max, inventoryDragStart - move));
            // On release the drag ends and pointer events are cleared, so a drag that ends over a
            // button does not press it.
            if (GameCanvas.isPointerJustRelease) { inventoryDragging = false; GameCanvas.clearAllPointerEvent(); }
            return true;
        }
        /// <summary>
        /// Sends the server request for the picked item and clears the selection first. Body and
        /// box items ignore `action` and send their own single request. Bag items map 0 to equip or
        /// use (equip for body-type items), 1 and 2 to the other two buttons, and 3 to the pet
        /// button when a pet exists.
        /// </summary>
        private static void InventoryAction(int action)
        {
            ValidateInventoryItem();
            // Indexes above 127 are not sent, because the protocol carries the slot as a signed
            // byte.
            if (inventoryItem == null || inventoryIndex > 127) return;
            // The cast cannot wrap: the check above has already rejected values above 127.
            sbyte index = (sbyte)inventoryIndex;
            Item item = inventoryItem;
            int source = inventoryWhere;
            inventoryItem = null; inventoryDragging = false;
            if (source == 0) Service.gI().getItem(5, index);
            else if (source == 2) Service.gI().getItem(0, index);
            else if (action == 0) { if (item.isTypeBody()) Service.gI().getItem(4, index); else Service.gI().useItem(0, 1, index, -1); }
            else if (action == 1) Service.gI().getItem(1, index);
            else if (action == 2) Service.gI().useItem(1, 1, index, -1);
            else if (action == 3 && Char.myCharz().havePet) Service.gI().getItem(6, index);
        }
        /// <summary>
        /// Handles a click in the inventory view: the two tab buttons first, then either the info
        /// pane buttons (when an item is picked) or the equipped slots, then the grid cells.
        /// </summary>
        private static void UpdateInventory(int x, int y, int w, int h)
        {
            if (Hit(x + w / 2 + 12, y + 53, 65, 22)) { tab = 0; selected = -1; scroll = 0; inventoryItem = null; return; }
            if (Hit(x + w / 2 + 82, y + 53, 65, 22)) { tab = 1; selected = -1; scroll = 0; inventoryItem = null; return; }
            int ix, iy, iw, ih;
            InventoryInfoBounds(x, y, w, h, out ix, out iy, out iw, out ih);
            if (inventoryItem != null)
            {
                if (Hit(ix + iw - 26, iy + 4, 22, 22)) { inventoryItem = null; return; }
                // Three buttons share the pane width with 3-pixel gaps, e.g. iw 322 gives
                // (322-18)/3 = 101 pixels each; yy is the first button row at the top of the
                // footer.
                int button = (iw - 18) / 3, yy = iy + ih - InventoryFooter() + 4;
                if (inventoryWhere != 1) { if (Hit(ix + 6, yy, button, 20)) { InventoryAction(0); return; } }
                else
                {
                    // For bag items the button column index is passed directly as the action
                    // number.
                    for (int i = 0; i < 3; i++) if (Hit(ix + 6 + i * (button + 3), yy, button, 20)) { InventoryAction(i); return; }
                    if (Char.myCharz().havePet && Hit(ix + 6, yy + 23, button, 20)) { InventoryAction(3); return; }
                    if (ShowInventoryAutoItem() && Hit(ix + 6 + button + 3, yy + 23, button, 20)) { ModFunc modFunc = ModFunc.GI(); modFunc.AddOrRemoveAutoItem(inventoryItem, !modFunc.HasAutoItem(inventoryItem)); return; }
                }
            }
            else
            {
                Char myChar = Char.myCharz();
                int equipCount = myChar.arrItemBody == null ? 0 : myChar.arrItemBody.Length;
                for (int i = 0; i < equipCount; i++)
                {
                    int sx, sy, size;
                    InventoryBodySlot(x, y, w, h, i, equipCount, out sx, out sy, out size);
                    if (Hit(sx, sy, size, size))
                    { SelectInventoryItem(myChar.arrItemBody[i], 0, i, iw - 14); return; }
                }
            }
            Item[] items = InventorySource(tab == 0 ? 1 : 2);
            if (items == null) return;
            int sx0 = x + w / 2 + 4, sy0 = y + 83, step = InventoryStep(w);
            // Grid cells are only tested inside the scroll viewport; cell i sits in column i%5 and
            // row i/5, shifted up by the scroll offset. The info text is wrapped 14 pixels
            // narrower than the pane to leave room for the scrollbar.
            if (InScrollView(x,y,w,h)) for (int i=0;i<items.Length;i++) if (Hit(sx0 + i%5*step, sy0 + i/5*step-scroll, step-4, step-4)) { selected=i; SelectInventoryItem(items[i], tab == 0 ? 1 : 2, i, iw - 14); break; }
        }
        /// <summary>
        /// Places equipped slot `index` inside the left pane. The first ten slots form two columns
        /// of five along the left and right edges. Any further slots are laid out in centred rows
        /// at the bottom, above the 58-pixel stats strip. Slot size is clamped to 12..27; for a
        /// pane 400 tall, (400-80)/5-2 = 62, which becomes 27.
        /// </summary>
        private static void InventoryBodySlot(int x, int y, int w, int h, int index, int count, out int sx, out int sy, out int slot)
        {
            int ix, iy, iw, ih;
            InventoryInfoBounds(x, y, w, h, out ix, out iy, out iw, out ih);
            slot = Math.Min(27, Math.Max(12, (ih - 58 - 22) / 5 - 2));
            if (index < 10)
            {
                sx = index < 5 ? ix + 6 : ix + iw - slot - 6;
                sy = iy + 22 + (index % 5) * (slot + 2);
                return;
            }
            // Extra rows use the width left between the two side columns. For iw 320 with slot 27:
            // leftSpace = 246 and visible = 246/29 = 8 per row.
            int leftSpace = iw - 2 * slot - 20;
            int visible = Math.Max(1, leftSpace / (slot + 2));
            int remaining = count - 10;
            int lines = (remaining + visible - 1) / visible;
            int bagIndex = index - 10;
            int row = bagIndex / visible;
            int displayedInRow = Math.Min(visible, remaining - row * visible);
            // Each row is centred on its own count. With 3 extra slots, (246-87+2)/2 = 80, so the
            // first one starts at ix+27+10+80 = ix+117, and the next ones follow 29 pixels apart.
            sx = ix + slot + 10 + (leftSpace - displayedInRow * (slot + 2) + 2) / 2 + (bagIndex % visible) * (slot + 2);
            // Rows are stacked upward from the stats strip, so the last row sits directly above it
            // and earlier rows move higher.
            sy = iy + ih - 58 - slot - 4 - (lines - 1 - row) * (slot + 2);
        }
        private static void InventoryActionButton(mGraphics g, string label, int x, int y, int w)
        {
            ModUiStyle.Box(g,x,y,w,20,0x17282d,0x72c7d1);
            mFont.tahoma_7b_white.drawString(g,label,x+w/2,y+5,mFont.CENTER);
        }
        /// <summary>
        /// Draws the picked item's info pane: icon, clipped name, close button, star row, divider,
        /// scrolled text and buttons. Its geometry matches UpdateInventoryInfo and UpdateInventory,
        /// so the drawn buttons and the hit areas match.
        /// </summary>
        private static void PaintInventoryInfo(mGraphics g, int x, int y, int w, int h)
        {
            int sx, sy, sw, sh;
            InventoryInfoBounds(x, y, w, h, out sx, out sy, out sw, out sh);
            ModUiStyle.Box(g,sx,sy,sw,sh,0xffffff,0xffffff);
            SmallImage.drawSmallImage(g,inventoryItem.template.iconID,sx+14,sy+13,0,mGraphics.VCENTER|mGraphics.HCENTER);
            g.setClip(sx+28,sy+5,sw-56,23);
            mFont.tahoma_7b_blue.drawString(g,inventoryItem.template.name,sx+29,sy+12,mFont.LEFT);
            g.setClip(0,0,GameCanvas.w,GameCanvas.h);
            ModUiStyle.Close(g,sx+sw-26,sy+4);
            // At most 30 stars are drawn, 8 pixels apart, wrapping onto more rows of 9 pixels when
            // the pane is narrow.
            int stars = Math.Min(inventoryStars,30), starsPerLine = Math.Max(1,(sw-16)/8);
            for (int i = 0; i < stars; i++) mFont.tahoma_7b_blue.drawString(g,"★",sx+8+i%starsPerLine*8,sy+28+i/starsPerLine*9,mFont.LEFT);
            g.setColor(2105376);
            g.fillRect(sx+6,sy+45,sw-12,1);
            int footer = InventoryFooter(), textY = sy+48, textH = sh-48-footer;
            g.setClip(sx+6,textY,sw-12,textH);
            for (int i = Math.Max(0,inventoryScroll/12); i < Math.Min(inventoryLines.Count,(inventoryScroll+textH+11)/12); i++)
                inventoryFonts[i].drawString(g,inventoryLines[i],sx+7,textY+i*12-inventoryScroll,mFont.LEFT);
            g.setClip(0,0,GameCanvas.w,GameCanvas.h);
            int max = Math.Max(0,inventoryLines.Count*12-textH);
            if (max > 0)
            {
                g.setColor(6710886);
                g.fillRect(sx+sw-5,textY+1,1,textH-2);
                // The scrollbar thumb height is proportional to viewport/content, with a minimum
                // of 8 pixels.
                int barHeight = Math.Max(8,textH*textH/(inventoryLines.Count*12));
                g.setColor(1517613);
                // The thumb moves through the free track length in proportion to scroll/max, so it
                // reaches the bottom exactly at max.
                g.fillRect(sx+sw-6,textY+(textH-barHeight)*inventoryScroll/max,3,barHeight);
            }
            // The buttons are placed at sx+6+i*(button+3), matching the hit tests in
            // UpdateInventory.
            int button = (sw-18)/3, length = sy+sh-footer+4;
            if (inventoryWhere != 1)
            { InventoryActionButton(g,"Lấy ra",sx+6,length,button); return; }
            InventoryActionButton(g,"Dùng",sx+6,length,button);
            InventoryActionButton(g,"Cất vào",sx+9+button,length,button);
            InventoryActionButton(g,"Vứt ra",sx+12+button*2,length,button);
            if (Char.myCharz().havePet) InventoryActionButton(g,"Cho đệ",sx+6,length+23,button);
            if (ShowInventoryAutoItem()) InventoryActionButton(g,ModFunc.GI().HasAutoItem(inventoryItem) ? "Bỏ Auto" : "Thêm Auto",sx+9+button,length+23,button);
        }
        /// <summary>
        /// Title rows are 32 pixels apart starting at y+45; picking one resets the body scroll so
        /// the new article starts at its top.
        /// </summary>
        private static void UpdateNews(int x, int y, int w, int h)
        {
            int left = Math.Max(105, w/3);
            if (InScrollView(x,y,w,h)) for (int i=0;i<newsTitle.Count;i++) if (Hit(x+10,y+45+i*32-scroll,left-16,28)) { selected=i; newsDetailScroll=0; break; }
        }
        /// <summary>
        /// Scrolls the body text of the selected article. The wheel returns true at once so the
        /// title list does not also scroll. A drag inside the body returns true until release, so
        /// Update skips the title list's own scroll and click handling.
        /// </summary>
        private static bool UpdateNewsBody(int x, int y, int w, int h)
        {
            int left = Math.Max(105,w/3), sx=x+left+8, sy=y+62, sw=w-left-22, sh=h-76;
            // The width sw-10 equals w-left-32, the width PaintNews passes, so both calls hit the
            // same NewsLines cache entry instead of wrapping the text twice per frame.
            string[] lines = NewsLines(sw-10);
            // Body lines are 14 pixels tall, the same step PaintNews uses.
            int max = Math.Max(0,lines.Length*14-sh);
            if (GameCanvas.pXYScrollMouse!=0 && GameCanvas.isMouseFocus(sx,sy,sw,sh)) { newsDetailScroll=Math.Max(0,Math.Min(max,newsDetailScroll-GameCanvas.pXYScrollMouse*12)); GameCanvas.pXYScrollMouse=0; return true; }
            if (!newsDragging && GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && Hit(sx,sy,sw,sh))
            { newsDragging=true; newsDragged=false; newsDragY=GameCanvas.py; newsDragStart=newsDetailScroll; GameCanvas.isPointerJustDown=false; }
            if (!newsDragging) return false;
            int move=GameCanvas.py-newsDragY; if (Math.Abs(move)>3) newsDragged=true;
            if (newsDragged) newsDetailScroll=Math.Max(0,Math.Min(max,newsDragStart-move));
            if (GameCanvas.isPointerJustRelease) { newsDragging=false; GameCanvas.clearAllPointerEvent(); }
            return true;
        }
        /// <summary>
        /// Cells use the same 2-by-3 grid as PaintAuto. The panel is closed before perform is
        /// called, so the overlay is gone when the chosen action starts.
        /// </summary>
        private static void UpdateAuto(int x, int y, int w, int h)
        {
            int cw=(w-32)/2, ch=(h-58)/3;
            for (int i=0;i<autoLabels.Length;i++)
                if (Hit(x+12+i%2*cw,y+42+i/2*ch,cw-8,ch-8)) { int action=autoActions[i]; Close(); ModFunc.GI().perform(action, null); return; }
        }
        private static void PaintAuto(mGraphics g, int x, int y, int w, int h)
        {
            int cw=(w-32)/2, ch=(h-58)/3;
            for (int i=0;i<autoLabels.Length;i++) ModUiStyle.Button(g,autoLabels[i],x+12+i%2*cw,y+42+i/2*ch,cw-8,ch-8,true);
        }
        /// <summary>
        /// Whole seconds left: the server's countdown minus whole seconds elapsed since the last
        /// state, floored at zero. For example, 30 seconds reported with 4500 ms elapsed gives 26.
        /// </summary>
        private static long PredictionRemaining() { return Math.Max(0L,predictionSeconds-(mSystem.currentTimeMillis()-predictionUpdated)/1000); }
        /// <summary>
        /// The notice text comes first, followed by each chat message on its own line, all wrapped
        /// together.
        /// </summary>
        private static string[] PredictionChatLines(int width)
        { string text = predictionNotice; foreach (string message in predictionChat) text += "\n" + message; return mFont.tahoma_7.splitFontArray(text, width); }
        /// <summary>
        /// Handles a click on the prediction table. The currency tabs come first, then the four
        /// bottom buttons (history dialog, rules dialog, a request with sub-command 3, and a
        /// refresh with sub-command 0), then the two wager buttons.
        /// </summary>
        private static void UpdatePrediction(int x, int y, int w, int h)
        {
            if (UpdatePredictionCurrencyTabs(x,y,w,h)) return;
            if (PredictionHit(x,y,w,h,35,834,375,85)) { string text="Lịch sử (cũ → mới):"; foreach (int item in predictionHistory) text+=" "+(item==0?"Lớn":"Nhỏ"); GameCanvas.startOKDlg(text); return; }
            if (PredictionHit(x,y,w,h,435,834,385,85)) { GameCanvas.startOKDlg("HƯỚNG DẪN DỰ ĐOÁN\nCộng điểm của 3 viên xúc xắc.\nNHỎ: tổng từ 3 đến 10.\nLỚN: tổng từ 11 đến 18.\nBa số giống nhau vẫn tính theo tổng.\nChọn Đặt Lớn hoặc Đặt Nhỏ, nhập số " + PredictionCurrencyName() + " và xác nhận ở bảng server.\nChỉ đặt khi phiên còn thời gian; đang lắc thì chờ kết quả.\nXúc xắc chạy là animation; số dừng là kết quả server.\nLịch sử: L = Lớn, N = Nhỏ (cũ đến mới)."); return; }
            if (PredictionHit(x,y,w,h,840,834,385,85)) { Send(Cmd.PREDICTION, writer => writer.writeByte(3)); return; }
            if (PredictionHit(x,y,w,h,1245,834,375,85)) { Send(Cmd.PREDICTION, writer => writer.writeByte(0)); return; }
            // The left wager area gives side 1 and the right one side 2; anything else leaves
            // action 0 and returns.
            int action = PredictionHit(x,y,w,h,70,395,475,95) ? 1 : PredictionHit(x,y,w,h,1110,395,480,95) ? 2 : 0;
            if (action == 0) return;
            // Bets are refused while loading, when the server disabled betting, while dice are
            // rolling, or once the local countdown reaches zero.
            if (predictionLoading || !predictionEnabled || predictionRolling || PredictionRemaining()==0) { GameCanvas.startOKDlg("Hiện chưa thể đặt dự đoán. Hãy chờ phiên tiếp theo."); return; }
            // The wager sub-command depends on the active currency tab, see PredictionWagerAction.
            Send(Cmd.PREDICTION, writer => writer.writeByte(PredictionWagerAction(action)));
        }
        /// <summary>
        /// Reads a prediction message. Sub-command 4 replaces the notice line; sub-command 0
        /// replaces the whole table state, in the field order read below; any other value is
        /// ignored.
        /// </summary>
        public static void ReadPrediction(Message msg)
        {
            myReader reader = msg.reader();
            int action = reader.readUnsignedByte();
            // Resetting the cached width forces the chat to wrap again with the new notice.
            if (action == 4) { predictionNotice = reader.readUTF(); predictionChatWidth = -1;
                return; }
            if (action != 0)
                return;
            predictionEnabled = reader.readByte()!=0; predictionSeconds = reader.readLong(); predictionRound = reader.readInt();
            predictionLargePlayers = reader.readInt(); predictionSmallPlayers = reader.readInt();
            predictionLargeTotal = reader.readLong(); predictionSmallTotal = reader.readLong();
            for (int i=0;i<3;i++) predictionDice[i]=reader.readInt();
            predictionRolling=reader.readBoolean(); predictionResult=reader.readBoolean();
            int count=reader.readInt();
            // Each history entry is a 4-byte int, so a count larger than the remaining bytes
            // divided by 4 cannot be valid and is rejected before anything is cleared.
            if (count<0 || count>reader.available()/4) throw new InvalidOperationException("CMD111: invalid history count");
            predictionHistory.Clear(); for (int i=0;i<count;i++) predictionHistory.Add(reader.readInt());
            count=reader.readInt();
            // Each chat string has at least a 2-byte length prefix, which bounds the count by the
            // remaining bytes divided by 2.
            if (count<0 || count>reader.available()/2) throw new InvalidOperationException("CMD111: invalid chat count");
            predictionChat.Clear(); for (int i=0;i<count;i++) predictionChat.Add(reader.readUTF());
            // The optional gold block follows the chat list and is read last.
            ReadPredictionCurrency(reader);
            // The receive time anchors the local countdown, loading ends, and the chat is wrapped
            // again next frame.
            predictionUpdated=mSystem.currentTimeMillis(); predictionLoading=false; predictionChatWidth=-1;
        }
        /// <summary>
        /// Recipe rows are 31 pixels apart. The craft button sends sub-command 2 with slot 0 and
        /// the selected recipe index.
        /// </summary>
        private static void UpdateLab(int x, int y, int w, int h)
        {
            if (InScrollView(x,y,w,h)) for (int i=0;i<recipes.Count;i++) if (Hit(x+10,y+48+i*31-scroll,Math.Max(110,w/3)-16,27)) { selected=i; break; }
            if (selected >= 0 && selected < recipes.Count && Hit(x+w-103,y+h-35,86,24)) { int slot=0; Send(Cmd.LABORATORY, writer => { writer.writeByte(2); writer.writeInt(slot); writer.writeInt(selected); }); }
        }
        /// <summary>
        /// Linear search of the catalog rules for a category; returns null when the id has no rule.
        /// </summary>
        private static Entry CollectionRule(int category, int id)
        { foreach (Entry entry in collectionCatalog[category]) if (entry.id == id) return entry; return null; }
        private static bool CollectionHas(int category, int id)
        { foreach (Entry entry in collection[category]) if (entry.id == id) return true; return false; }
        /// <summary>
        /// Lists bag items for the current tab that have a catalog rule and are not yet in the
        /// collection. Each stack is listed separately, so two stacks of one template give two
        /// cells. The list is empty until the catalog has loaded.
        /// </summary>
        private static List<Item> CollectionBag()
        {
            List<Item> result = new List<Item>();
            Item[] bag = Char.myCharz().arrItemBag;
            if (!collectionLoaded || bag == null) return result;
            foreach (Item item in bag) if (item != null && item.template != null && item.quantity > 0 && CollectionRule(tab,item.template.id)!=null && !CollectionHas(tab,item.template.id)) result.Add(item);
            return result;
        }
        /// <summary>
        /// Describes an item's collection bonus. Without a rule it shows the loading text; with an
        /// unknown or missing option template it shows the raw option number and param.
        /// </summary>
        private static string CollectionBonus(int category, int id)
        {
            Entry rule = CollectionRule(category,id);
            if (rule == null) return "Đang tải chỉ số sưu tầm";
            ItemOptionTemplate[] options = GameScr.gI().iOptionTemplates;
            if (options == null || rule.option < 0 || rule.option >= options.Length || options[rule.option] == null) return "Chỉ số " + rule.option + " +" + rule.param;
            // The option template name has "#" replaced by the param, so a name holding "#" with
            // param 5 shows 5 in that place.
            return NinjaUtil.Replace(options[rule.option].name, "#", rule.param.ToString());
        }
        /// <summary>
        /// Adds up bonus params per option id over all five categories of stored items; for
        /// example, two stored items whose rules both use option 3 with params 10 and 15 give one
        /// line for option 3 with 25. The text begins with the on/off state and is wrapped to
        /// `width`.
        /// </summary>
        private static string[] CollectionSummary(int width)
        {
            Dictionary<int,int> totals = new Dictionary<int,int>();
            for (int category=0; category<5; category++)
                foreach (Entry entry in collection[category])
                { Entry rule=CollectionRule(category,entry.id); if(rule!=null){int value; totals.TryGetValue(rule.option,out value); totals[rule.option]=value+rule.param;} }
            string text = collectionActive ? "Đang cộng chỉ số" : "Đã tắt cộng chỉ số";
            ItemOptionTemplate[] options = GameScr.gI().iOptionTemplates;
            foreach (KeyValuePair<int,int> total in totals)
                text += "\n" + (options != null && total.Key >= 0 && total.Key < options.Length && options[total.Key] != null ? NinjaUtil.Replace(options[total.Key].name, "#", total.Value.ToString()) : "Chỉ số " + total.Key + " +" + total.Value);
            // With no stored item that has a rule, a placeholder line is shown under the state
            // line.
            if (totals.Count == 0) text += "\nChưa có vật phẩm đã gán";
            return mFont.tahoma_7_white.splitFontArray(text,width);
        }
        /// <summary>
        /// Opens the detail popup for a collection item. OpenDetail sets collectionDetail to false,
        /// so the collection flags are set after it; the generic option text is then replaced by
        /// the bonus description and the usage note.
        /// </summary>
        private static void OpenCollectionDetail(int category, int id, bool stored)
        {
            ItemTemplate template = ItemTemplates.get((short)id);
            if (template == null) return;
            // The popup uses a temporary Item with quantity 1, because only the template is known
            // here.
            OpenDetail(new Item{template=template, quantity=1});
            collectionDetail=true; collectionDetailStored=stored; collectionDetailTab=category; collectionDetailId=id;
            int x,y,w,h; DetailBounds(out x,out y,out w,out h);
            detailLines=mFont.tahoma_7.splitFontArray(CollectionBonus(category,id)+"\n\nChỉ có tác dụng khi bỏ vào Rương sưu tầm", w-30);
        }
        /// <summary>
        /// Scrolls the left pane of the collection view: 46 pixels per stored entry, or 14 per
        /// summary line when the info tab is shown. While a drag that began inside the pane is
        /// active, it returns true so Update does not handle the same input again. On a click
        /// release without drag, it opens the detail popup for the entry under the pointer.
        /// </summary>
        private static bool UpdateCollectionLeft(int x, int y, int w, int h)
        {
            int sx=x+10, sy=y+57, sw=w*38/100-22, sh=h-70;
            int count=collectionInfo ? CollectionSummary(sw-8).Length*14 : collection[tab].Count*46;
            int max=Math.Max(0,count-sh);
            collectionLeftScroll=Math.Min(collectionLeftScroll,max);
            if (GameCanvas.pXYScrollMouse!=0 && GameCanvas.isMouseFocus(sx,sy,sw,sh)) { collectionLeftScroll=Math.Max(0,Math.Min(max,collectionLeftScroll-GameCanvas.pXYScrollMouse*12)); GameCanvas.pXYScrollMouse=0; }
            if (!collectionLeftDragging && GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && Hit(sx,sy,sw,sh))
            { collectionLeftDragging=true; collectionLeftDragged=false; collectionLeftDragY=GameCanvas.py; collectionLeftDragStart=collectionLeftScroll; GameCanvas.isPointerJustDown=false; }
            if (collectionLeftDragging && (GameCanvas.isPointerDown || GameCanvas.isPointerJustRelease))
            { int move=GameCanvas.py-collectionLeftDragY; if (Math.Abs(move)>3) collectionLeftDragged=true; if (collectionLeftDragged) collectionLeftScroll=Math.Max(0,Math.Min(max,collectionLeftDragStart-move)); }
            if (!collectionLeftDragging) return false;
            if (GameCanvas.isPointerJustRelease)
            {
                if (GameCanvas.isPointerClick && !collectionLeftDragged && !collectionInfo && Hit(sx,sy,sw,sh))
                { int index=(GameCanvas.py-sy+collectionLeftScroll)/46; if (index>=0 && index<collection[tab].Count) OpenCollectionDetail(tab,collection[tab][index].id,true); }
                collectionLeftDragging=false; collectionLeftDragged=false; GameCanvas.clearAllPointerEvent();
            }
            return true;
        }
        /// <summary>
        /// Handles a click in the collection view: category tabs, the list and info switch, the
        /// on/off toggle, the stored list, then the bag grid.
        /// </summary>
        private static void UpdateCollection(int x, int y, int w, int h)
        {
            int left=w*38/100;
            for (int i = 0; i < 5; i++)
                if (Hit(x + left + 4 + i * ((w - left - 14) / 5), y + 38, (w - left - 14) / 5 - 2, 22)) { tab=i; selected=-1; scroll=0; collectionLeftScroll=0; Send(Cmd.COLLECTION, writer => writer.writeByte(tab+1)); return; }
            int leftBody=left-22;
            if (Hit(x+10,y+32,leftBody/2-2,20)) { collectionInfo=false; collectionLeftScroll=0; return; }
            if (Hit(x+12+leftBody/2,y+32,leftBody/2-2,20)) { collectionInfo=true; collectionLeftScroll=0; return; }
            // The toggle sends the desired state with sub-command 6 and mode 3; collectionActive
            // is not changed here and only changes when ReadCollection reads the setup message
            // again.
            if (Hit(x + w - 104, y + 7, 62, 22)) { bool next=!collectionActive; Send(Cmd.COLLECTION, writer => { writer.writeByte(6); writer.writeByte(3); writer.writeByte(next ? 1 : 0); writer.writeInt(0); }); return; }
            if (!collectionInfo && Hit(x+10,y+57,left-22,h-70)) { int index=(GameCanvas.py-y-57+collectionLeftScroll)/46; if(index>=0 && index<collection[tab].Count) OpenCollectionDetail(tab,collection[tab][index].id,true); return; }
            List<Item> bag = CollectionBag();
            // The grid uses 42-pixel columns (at least 3) and 45-pixel rows, the same as
            // PaintCollection and the content height in ScrollBounds.
            int sx=x+left+6,sy=y+65,step=Math.Max(3,(w-left-20)/42);
            if (InScrollView(x,y,w,h)) for (int i=0;i<bag.Count;i++) if (Hit(sx+i%step*42,sy+i/step*45-scroll,39,42)) { OpenCollectionDetail(tab,bag[i].template.id,false); break; }
        }
        /// <summary>
        /// Up to seven gems are placed evenly on a circle, starting at the top (angle -π/2) and
        /// going clockwise on screen because y grows downward; gem 0 is at (cx, cy-r). A 40-pixel
        /// square around each point takes the click.
        /// </summary>
        private static void UpdateGem(int x, int y, int w, int h)
        {
            int cx,cy,r; GemLayout(x,y,w,h,out cx,out cy,out r);
            for (int i=0;i<gems.Count && i<7;i++)
            { double a=-Math.PI/2+i*Math.PI*2/7; int gx=cx+(int)(Math.Cos(a)*r),gy=cy+(int)(Math.Sin(a)*r); if (Hit(gx-20,gy-20,40,40)) { selected=i; scroll=0; break; } }
            // The upgrade button sends sub-command 3 with the selected gem index, and only when a
            // valid gem is selected.
            if (Hit(x+w-112,y+h-35,94,24) && selected>=0 && selected<gems.Count) Send(Cmd.GEM, writer => { writer.writeByte(3); writer.writeByte(selected); });
            // The on/off state is flipped locally and sent at once; a later ReadGem state message
            // overwrites it with the server's value.
            if (Hit(x+12,y+h-35,48,22)) { gemActive=!gemActive; Send(Cmd.GEM, writer => { writer.writeByte(2); writer.writeByte(gemActive ? 1 : 0); }); }
        }
        /// <summary>
        /// Draws a generic frame: a translucent full-screen dim, a dark panel with a double border
        /// in `color`, a bordered title and an "X" box at the same spot as the close hit test.
        /// </summary>
        private static void Frame(mGraphics g, string title, int x, int y, int w, int h, int color)
        {
            g.fillRect(0,0,GameCanvas.w,GameCanvas.h,0,145); g.setColor(0x0f0f0f); g.fillRect(x,y,w,h); g.setColor(color); g.drawRect(x,y,w,h); g.drawRect(x+2,y+2,w-4,h-4);
            mFont.tahoma_7b_yellow.drawStringBorder(g,title,x+w/2,y+11,mFont.CENTER,mFont.tahoma_7_grey);
            g.setColor(0xffdcbc); g.fillRect(x+w-30,y+6,22,22); mFont.tahoma_7b_dark.drawString(g,"X",x+w-19,y+12,mFont.CENTER);
        }
        private static void Button(mGraphics g, string s, int x, int y, int w, int h, bool active) { ModUiStyle.Button(g,s,x,y,w,h,active); }
        /// <summary>
        /// Draws a 36-pixel item cell whose colours change when active, with the icon centred and a
        /// "x" quantity label when the quantity is positive.
        /// </summary>
        private static void Icon(mGraphics g, short icon, int qty, int x, int y, bool active)
        { g.setColor(active ? 0xfff000 : 0xf2f2f2); g.fillRect(x,y,36,36); g.setColor(active ? 0xffff : 0xad7641); g.drawRect(x,y,36,36); SmallImage.drawSmallImage(g,icon,x+18,y+17,0,mGraphics.VCENTER|mGraphics.HCENTER); if(qty>0)mFont.tahoma_7b_yellow.drawStringBorder(g,"x"+NinjaUtil.getMoneys(qty),x+34,y+24,mFont.RIGHT,mFont.tahoma_7_grey); }
        /// <summary>
        /// Draws the open view. Inventory draws its own frame, prediction uses its texture frame,
        /// and the other views get a dimmed screen, a backdrop and a close button. The view
        /// contents are drawn next, and the detail popup last so it stays on top.
        /// </summary>
        public static void Paint(mGraphics g)
        {
            if (panel == 0) return;
            int x,y,w,h; Bounds(out x,out y,out w,out h);
            if (panel == 4)
            {
                g.setColor(0,0.65f); g.fillRect(0,0,GameCanvas.w,GameCanvas.h);
                ModUiStyle.Background(g,"collection_background",x,y,w,h); ModUiStyle.Close(g,x+w-30,y+6);
            }
            else if (panel == 5)
            {
                g.setColor(0,0.65f); g.fillRect(0,0,GameCanvas.w,GameCanvas.h);
                ModUiStyle.Background(g,"gem_background",x,y,w,h); ModUiStyle.Close(g,x+w-30,y+6);
            }
            else if (panel == 7) PaintPredictionFrame(g,x,y,w,h);
            else if (panel != 1)
            {
                g.setColor(0,0.65f); g.fillRect(0,0,GameCanvas.w,GameCanvas.h);
                ModUiStyle.SharedBackdrop(g,x,y,w,h); ModUiStyle.Close(g,x+w-30,y+6);
                string title = panel == 4 ? "SỔ SƯU TẦM" : (panel == 5 ? "KHẢM NGỌC" : (panel == 6 ? "MENU AUTO" : (panel == 7 ? "DỰ ĐOÁN" : "BẢNG TIN"))); mFont.tahoma_7b_yellow.drawString(g,title,x+w/2,y+12,mFont.CENTER);
            }
            if (panel == 1) PaintInventory(g,x,y,w,h);
            else if (panel == 2) PaintNews(g,x,y,w,h);
            else if (panel == 4) PaintCollection(g,x,y,w,h);
            else if (panel == 5) PaintGem(g,x,y,w,h);
            else if (panel == 6) PaintAuto(g,x,y,w,h);
            else if (panel == 7) PaintPrediction(g,x,y,w,h);
            PaintDetail(g);
        }
        /// <summary>
        /// Draws the inventory: the frame, currency totals, the left pane (character, equipped
        /// slots and stats when nothing is picked, otherwise the item info) and the scrolled bag or
        /// box grid on the right.
        /// </summary>
        private static void PaintInventory(mGraphics g, int x, int y, int w, int h)
        {
            Char self = Char.myCharz(); int sep=w/2, rx=x+12, ry=y+60, rw=sep-22, rh=h-72; bool bodyInfo=inventoryItem==null;
            ModUiStyle.Box(g,x,y,w,h,0xaa6c16,0x342509); ModUiStyle.Box(g,x+4,y+4,w-8,h-8,0xaa6c16,0xe7c36b);
            ModUiStyle.Box(g,x+8,y+50,w-16,h-58,0x786239,0x241c0d);
            ModUiStyle.Close(g,x+w-30,y+6);
            ModUiStyle.Button(g,"Bản thân",x+12,y+10,66,22,true);
            Currency(g,Panel.imgXu,self.xu,x+w*35/100,y+18); Currency(g,Panel.imgLuong,self.luong,x+w*53/100,y+18); Currency(g,Panel.imgLuongKhoa,self.luongKhoa,x+w*70/100,y+18);
            // Totals for three template ids found in the bag, each shown with the label passed
            // next to it.
            InventoryCurrency(g,self.arrItemBag,1568,"Xu vàng",x+w*35/100,y+37);
            InventoryCurrency(g,self.arrItemBag,1567,"Xu bạc",x+w*56/100,y+37);
            InventoryCurrency(g,self.arrItemBag,457,"Thỏi vàng",x+w*77/100,y+37);
            if (bodyInfo)
            {
                ModUiStyle.Box(g,rx,ry,rw,rh,0xcaba8f,0xeadbab); mFont.tahoma_7b_dark.drawString(g,"Power: "+Res.formatNumber(self.cPower),rx+rw/2,ry+5,mFont.CENTER);
                // The slot size uses the same formula as InventoryBodySlot, and bagLines is its
                // count of extra rows, so the character can be lifted above them.
                int bottomH=58, slot=Math.Min(27,Math.Max(12,(rh-bottomH-22)/5-2)), baseY=ry+rh-bottomH-5;
                int equipCount=self.arrItemBody==null?0:self.arrItemBody.Length;
                int visible=Math.Max(1,(rw-2*slot-20)/(slot+2)), remaining=Math.Max(0,equipCount-10), bagLines=(remaining+visible-1)/visible;
                g.setClip(rx+2,ry+22,rw-4,rh-bottomH-25);
                // The character body is raised by the height of the extra slot rows and clipped to
                // the pane, so it does not cover those slots or the stats strip.
                self.paintCharBody(g,rx+rw/2,baseY-8-bagLines*(slot+2),1,0,true);
                g.setClip(0,0,GameCanvas.w,GameCanvas.h);
                for (int i=0;i<equipCount;i++) { int bx,by,size; InventoryBodySlot(x,y,w,h,i,equipCount,out bx,out by,out size); InventorySlot(g,self.arrItemBody[i],bx,by,size,false); }
                int detailY=ry+rh-bottomH; ModUiStyle.Box(g,rx+1,detailY,rw-2,bottomH-1,0xaa6c16,0xeadbab);
                mFont.tahoma_7_white.drawString(g,self.clan!=null?self.clan.name:"Chưa vào bang",rx+6,detailY+5,mFont.LEFT);
                mFont.tahoma_7_yellow.drawString(g,"DEF: "+Res.formatNumber(self.cDefull),rx+6,detailY+18,mFont.LEFT);
                mFont.tahoma_7_yellow.drawString(g,"CRIT: "+self.cCriticalFull.ToString()+"%",rx+6,detailY+31,mFont.LEFT);
                mFont.tahoma_7_yellow.drawString(g,"Né đòn: "+self.tlNeDon.ToString()+"%",rx+6,detailY+44,mFont.LEFT);
                int barX=rx+rw/2, barW=rw/2-6;
                StatBar(g,"HP",self.cHP,self.cHPFull,barX,detailY+5,barW,0xe62816);
                StatBar(g,"MP",self.cMP,self.cMPFull,barX,detailY+23,barW,0x13c5df);
                mFont.tahoma_7_yellow.drawString(g,"DMG: "+Res.formatNumber(self.cDamFull),barX,detailY+42,mFont.LEFT);
            }
            else
                PaintInventoryInfo(g,x,y,w,h);
            ModUiStyle.Button(g,"Túi đồ",x+w/2+12,y+53,65,22,tab==0); ModUiStyle.Button(g,"Rương đồ",x+w/2+82,y+53,65,22,tab==1);
            int sx,sy,sw,sh,max; ScrollBounds(x,y,w,h,out sx,out sy,out sw,out sh,out max);
            ModUiStyle.Box(g,sx-3,sy-3,sw+5,sh+5,0xcaba8f,0xeadbab); g.setClip(sx,sy,sw,sh);
            Item[] items = tab == 0 ? self.arrItemBag : self.arrItemBox;
            int step=InventoryStep(w);
            int first,last;
            // Only the rows near the viewport are drawn; see InventoryVisibleRange.
            InventoryVisibleRange(items.Length,5,step,scroll,sh,out first,out last);
            for (int i = first; i < last; i++)
                InventorySlot(g, items[i], sx+i%5*step, sy+i/5*step-scroll, step-4, i==selected);
            g.setClip(0,0,GameCanvas.w,GameCanvas.h);
        }
        /// <summary>
        /// Gives the item range of the rows that overlap the viewport, with one row of margin above
        /// and extra below. For offset 100, step 40, height 200 and 5 columns: first = (60/40)*5 =
        /// 5 and last = (379/40)*5 = 45, both capped at `total`.
        /// </summary>
        private static void InventoryVisibleRange(int total, int columns, int step, int offset, int height, out int first, out int last)
        {
            first = Math.Min(total, Math.Max(0, (offset - step) / step) * columns);
            last = Math.Min(total, ((offset + height + step * 2 - 1) / step) * columns);
        }
        /// <summary>
        /// The grid fits five columns into the right half of the panel less 16 pixels, with a
        /// minimum step of 24; w 688 gives (344-16)/5 = 65.
        /// </summary>
        private static int InventoryStep(int w) { return Math.Max(24, (w/2-16)/5); }
        /// <summary>
        /// The popup is at most 280 by 210, shrinks to the screen minus 20 on small displays, and
        /// is centred.
        /// </summary>
        private static void DetailBounds(out int x, out int y, out int w, out int h)
        { w=Math.Min(280,GameCanvas.w-20); h=Math.Min(210,GameCanvas.h-20); x=(GameCanvas.w-w)/2; y=(GameCanvas.h-h)/2; }
        /// <summary>
        /// Opens the generic detail popup: quantity, description and every option with a template,
        /// wrapped to the popup width less 30. It clears the collection flag and the drag state, so
        /// any drag from the underlying view does not continue into the popup.
        /// </summary>
        private static void OpenDetail(Item item)
        {
            if (item.template == null)
                return;
            collectionDetail=false;
            detailItem=item; detailScroll=0; dragging=false; dragged=false;
            string text="Số lượng: "+NinjaUtil.getMoneys(item.quantity)+"\n"+item.template.description;
            if (item.itemOption != null)
                foreach (ItemOption option in item.itemOption) { if (option != null && option.optionTemplate != null) text += "\n"+option.getOptionString(); }
            else if (item.options != null)
                for (int i=0;i<item.options.size();i++) { ItemOption option=item.options.elementAt(i) as ItemOption; if (option!=null && option.optionTemplate!=null) text+="\n"+option.getOptionString(); }
            int x,y,w,h; DetailBounds(out x,out y,out w,out h); detailLines=mFont.tahoma_7.splitFontArray(text,w-30);
        }
        /// <summary>
        /// True for a detail popup shown while no panel is open; UpdateRewardDetail and
        /// PaintRewardDetail act only in that case.
        /// </summary>
        public static bool HasRewardDetail() { return panel == 0 && detailItem != null; }
        public static void CloseRewardDetail() { if (panel == 0) detailItem = null; }
        /// <summary>
        /// Shows a detail popup for an item outside the panels. Non-empty `info` replaces the
        /// option list, and `content` is appended unless it is empty or equal to the description.
        /// Pointer events are cleared so the click that opened it does not also close it.
        /// </summary>
        public static void ShowRewardDetail(Item item, string info, string content)
        {
            if (item == null || item.template == null) return;
            OpenDetail(item);
            int x, y, w, h; DetailBounds(out x, out y, out w, out h);
            string text = "Số lượng: " + NinjaUtil.getMoneys(item.quantity) + "\n" + item.template.description;
            if (!string.IsNullOrEmpty(info)) text += "\n" + info;
            else if (item.itemOption != null) { foreach (ItemOption option in item.itemOption) if (option != null && option.optionTemplate != null) text += "\n" + option.getOptionString(); }
            else if (item.options != null) for (int i = 0; i < item.options.size(); i++) { ItemOption option = item.options.elementAt(i) as ItemOption; if (option != null && option.optionTemplate != null) text += "\n" + option.getOptionString(); }
            if (!string.IsNullOrEmpty(content) && content != item.template.description) text += "\n" + content;
            detailLines = mFont.tahoma_7.splitFontArray(text, w - 30);
            GameCanvas.clearAllPointerEvent();
        }
        public static void UpdateRewardDetail()
        {
            if (HasRewardDetail()) UpdateDetail();
        }
        public static void PaintRewardDetail(mGraphics g)
        {
            if (HasRewardDetail()) PaintDetail(g);
        }
        /// <summary>
        /// Scrolls and clicks inside the detail popup. The text viewport is 62 pixels shorter than
        /// the popup, or 94 when the collection button row is shown; lines are 14 pixels. On
        /// release it handles the collection button and the close box.
        /// </summary>
        private static void UpdateDetail()
        {
            int x,y,w,h; DetailBounds(out x,out y,out w,out h);
            int viewportH=h-(collectionDetail ? 94 : 62),max=Math.Max(0,detailLines.Length*14-viewportH);
            if (GameCanvas.pXYScrollMouse!=0)
            { if (GameCanvas.isMouseFocus(x+10,y+48,w-20,viewportH)) detailScroll=Math.Max(0,Math.Min(max,detailScroll-GameCanvas.pXYScrollMouse*12)); GameCanvas.pXYScrollMouse=0; }
            if (!dragging && GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && Hit(x+10,y+48,w-20,viewportH))
            { dragging=true; dragged=false; dragY=GameCanvas.py; dragStart=detailScroll; GameCanvas.isPointerJustDown=false; }
            if (dragging && (GameCanvas.isPointerDown || GameCanvas.isPointerJustRelease))
            { int move=GameCanvas.py-dragY; if (Math.Abs(move)>3) dragged=true; if (dragged) detailScroll=Math.Max(0,Math.Min(max,dragStart-move)); }
            if (GameCanvas.isPointerJustRelease)
            {
                // The collection button checks the action is still valid: a stored item must still
                // be in the list; a bag item must still be present with a rule and not yet stored.
                // Only then is sub-command 6 sent with the stored flag, category and id. The popup
                // closes in either case.
                if (collectionDetail && GameCanvas.isPointerClick && !dragged && Hit(x+w/2-48,y+h-33,96,24))
                {
                    int category=collectionDetailTab,id=collectionDetailId; bool stored=collectionDetailStored;
                    bool canCollect=stored?CollectionHas(category,id):false;
                    if (!stored && Char.myCharz().arrItemBag!=null) foreach (Item item in Char.myCharz().arrItemBag) if (item!=null && item.template!=null && item.template.id==id && item.quantity>0 && CollectionRule(category,id)!=null && !CollectionHas(category,id)) { canCollect=true; break; }
                    if (canCollect) Send(Cmd.COLLECTION, writer => { writer.writeByte(6); writer.writeByte(stored ? 1 : 0); writer.writeByte(category); writer.writeInt(id); });
                    detailItem=null;
                }
                // The close box only reacts to a real click, not to the end of a drag.
                if (GameCanvas.isPointerClick && !dragged && Hit(x+w-28,y+5,22,22)) detailItem=null;
                dragging=false; dragged=false; GameCanvas.clearAllPointerEvent();
            }
        }
        /// <summary>
        /// Draws the popup over a dim layer: the icon, the clipped name, the text clipped to the
        /// same viewport height as UpdateDetail, and, for collection items, one button labelled by
        /// whether the item is stored.
        /// </summary>
        private static void PaintDetail(mGraphics g)
        {
            if (detailItem==null) return;
            int x,y,w,h; DetailBounds(out x,out y,out w,out h);
            g.setColor(0,0.65f); g.fillRect(0,0,GameCanvas.w,GameCanvas.h);
            ModUiStyle.Box(g,x,y,w,h,0xffffff,0xd7a55a); ModUiStyle.Close(g,x+w-28,y+5);
            SmallImage.drawSmallImage(g,detailItem.template.iconID,x+20,y+19,0,mGraphics.VCENTER|mGraphics.HCENTER);
            g.setClip(x+39,y+7,w-70,25);
            mFont.tahoma_7b_blue.drawString(g,detailItem.template.name,x+39,y+14,mFont.LEFT);
            g.setClip(0,0,GameCanvas.w,GameCanvas.h);
            g.setClip(x+10,y+48,w-20,h-(collectionDetail ? 94 : 62));
            for (int i=0;i<detailLines.Length;i++) mFont.tahoma_7_green.drawString(g,detailLines[i],x+13,y+48+i*14-detailScroll,mFont.LEFT);
            g.setClip(0,0,GameCanvas.w,GameCanvas.h);
            if (collectionDetail) Button(g,collectionDetailStored ? "Lấy ra" : "Sử dụng",x+w/2-48,y+h-33,96,24,true);
        }
        /// <summary>
        /// Adds up the quantity of every bag stack with the template id. When none is found, the
        /// icon comes from the template table and the amount shows 0; with no template at all, only
        /// the text is drawn.
        /// </summary>
        private static void InventoryCurrency(mGraphics g, Item[] bag, int id, string label, int x, int y)
        {
            long amount=0; ItemTemplate template=null;
            if (bag != null)
                foreach (Item item in bag)
                    if (item != null && item.template != null && item.template.id == id) { amount += item.quantity; template = item.template; }
            if (template == null) template = ItemTemplates.get((short)id);
            if (template != null) SmallImage.drawSmallImage(g,template.iconID,x-5,y,0,mGraphics.VCENTER|mGraphics.HCENTER);
            mFont.tahoma_7_yellow.drawString(g,label+": "+Res.formatNumber(amount),x+7,y-5,mFont.LEFT);
        }
        private static void Currency(mGraphics g, Image icon, long value, int x, int y)
        { if(icon!=null)g.drawImage(icon,x,y,mGraphics.VCENTER|mGraphics.HCENTER); mFont.tahoma_7b_yellow.drawString(g,Res.formatNumber(value),x+10,y-5,mFont.LEFT); }
        /// <summary>
        /// Fills the bar by value/full as a percentage capped at 100, and zero when full is not
        /// positive; the label shows the full value. For value 50, full 200 and w 100: 25% of 98
        /// gives 24 pixels.
        /// </summary>
        private static void StatBar(mGraphics g, string label, long value, long full, int x, int y, int w, int color)
        { g.setColor(4535064);g.fillRect(x,y,w,12);g.setColor(color);g.fillRect(x+1,y+1,(w-2)*Math.Min(100,(int)(full>0?(double)value/full*100:0))/100,10);mFont.tahoma_7_yellow.drawString(g,label+": "+Res.formatNumber(full),x+2,y,mFont.LEFT); }
        /// <summary>
        /// Tries three quantity formats in turn until one fits the slot less 4 pixels: grouped
        /// money text in bold, plain digits in the regular font, then the formatted number. The
        /// last one is drawn even if it is still too wide.
        /// </summary>
        private static void InventoryQuantity(mGraphics g, int quantity, int x, int y, int size)
        {
            string text=NinjaUtil.getMoneys(quantity);
            mFont font=mFont.tahoma_7b_yellow;
            if (font.getWidthExactOf(text) > size - 4) { font=mFont.tahoma_7_yellow; text=quantity.ToString(); }
            if (font.getWidthExactOf(text) > size - 4) text=Res.formatNumber(quantity);
            font.drawStringBorder(g,text,x+size-2,y+size-12,mFont.RIGHT,mFont.tahoma_7_grey);
        }
        /// <summary>
        /// Draws a slot background and, for an item, its grid background, centred icon and effect;
        /// the quantity label appears only when more than one is stacked.
        /// </summary>
        private static void InventorySlot(mGraphics g, Item item, int x, int y, int size, bool active)
        {
            ModUiStyle.InventorySlotBackground(g,x,y,size,active);
            if(item!=null){ GameCanvas.panel.PaintGridItemBackground(g,item,x,y-3,size,size); SmallImage.drawSmallImage(g,item.template.iconID,x+size/2,y+size/2-3,0,mGraphics.VCENTER|mGraphics.HCENTER); GameCanvas.panel.PaintGridItemEffect(g,item,x,y,size,size); if(item.quantity>1)InventoryQuantity(g,item.quantity,x,y,size); }
        }
        /// <summary>
        /// Draws the news view: title boxes and shortened titles for the visible rows on the left,
        /// and on the right the selected title with its wrapped body scrolled by newsDetailScroll,
        /// or a placeholder when nothing is selected.
        /// </summary>
        private static void PaintNews(mGraphics g, int x, int y, int w, int h)
        {
            int left=Math.Max(105,w/3); ModUiStyle.Box(g,x+8,y+39,left-12,h-48,0x593a16,0xd4b369);
            g.setClip(x+8,y+40,left-12,h-50);
            PrepareNewsTitles(left-28);
            // The visible row range starts one row early and ends at the row covering the bottom
            // edge, so partly shown rows are included; boxes and text are drawn in two passes over
            // the same range.
            for(int i = Math.Max(0, (scroll - 32) / 32); i < Math.Min(newsTitle.Count, (scroll + h - 50 + 31) / 32); i++)
                ModUiStyle.Box(g,x+11,y+45+i*32-scroll,left-18,27,i==selected?0xee9915:0xcaba8f,0xeadbab);
            for(int i = Math.Max(0, (scroll - 32) / 32); i < Math.Min(newsTitle.Count, (scroll + h - 50 + 31) / 32); i++)
            { string title=newsShortTitles[i]; mFont.tahoma_7b_dark.drawString(g,title,x+16,y+52+i*32-scroll,mFont.LEFT); }
            g.setClip(0,0,GameCanvas.w,GameCanvas.h);
            g.setColor(0x0c1520,0.75f); g.fillRect(x+left+4,y+42,w-left-14,h-52);
            if (selected>=0 && selected<newsBody.Count)
            {
                g.setClip(x+left+8,y+44,w-left-22,16);
                mFont.tahoma_7b_white.drawString(g,newsTitle[selected],x+left+13,y+46,mFont.LEFT); g.setClip(x+left+8,y+62,w-left-22,h-76);
                // The width w-left-32 must match the one UpdateNewsBody uses, so both share the
                // NewsLines cache.
                string[] lines=NewsLines(w-left-32);
                for (int i=Math.Max(0,newsDetailScroll/14); i<Math.Min(lines.Length,(newsDetailScroll+h-76+13)/14); i++)
                    mFont.tahoma_7_white.drawString(g,lines[i],x+left+13,y+62+i*14-newsDetailScroll,mFont.LEFT);
                g.setClip(0,0,GameCanvas.w,GameCanvas.h);
            }
            else mFont.tahoma_7b_dark.drawString(g,"Chưa có thông báo",x+left+(w-left)/2,y+h/2,mFont.CENTER);
        }
        /// <summary>
        /// Draws the laboratory view: the recipe list on the left, then the selected recipe's name,
        /// time, info and material list, each material resolved to its template name or "Item" plus
        /// its id.
        /// </summary>
        private static void PaintLab(mGraphics g, int x, int y, int w, int h)
        {
            int left=Math.Max(110,w/3); g.setColor(0x1c5e1a); g.fillRect(x+8,y+39,left-12,h-48); g.setClip(x+8,y+40,left-12,h-50);
            for(int i=0;i<recipes.Count;i++) Button(g,recipes[i].tab,x+12,y+48+i*31-scroll,left-20,27,i==selected);
            g.setClip(0,0,GameCanvas.w,GameCanvas.h);
            if (recipes.Count==0) { mFont.tahoma_7b_white.drawString(g,"Đang tải dữ liệu...",x+w/2,y+h/2,mFont.CENTER); return; }
            // The selection is clamped into range, so -1 shows the first recipe.
            LabRecipe recipe=recipes[Math.Max(0,Math.Min(selected,recipes.Count-1))];
            mFont.tahoma_7b_white.drawString(g,recipe.name,x+left+18,y+52,mFont.LEFT);
            mFont.tahoma_7_white.drawString(g,"Thời gian: "+recipe.time,x+left+18,y+75,mFont.LEFT);
            mFont.tahoma_7_white.drawString(g,recipe.info,x+left+18,y+94,mFont.LEFT);
            mFont.tahoma_7b_yellow.drawString(g,"Nguyên liệu:",x+left+18,y+118,mFont.LEFT);
            for(int i=0;i<recipe.materials.Count;i++){ Entry m=recipe.materials[i]; ItemTemplate t=ItemTemplates.get((short)m.id); mFont.tahoma_7_white.drawString(g,"- "+m.value+" "+(t!=null?t.name:"Item "+m.id),x+left+24,y+137+i*16,mFont.LEFT); }
            Button(g,"Điều chế",x+w-103,y+h-35,86,24,true);
        }
        /// <summary>
        /// Draws the collection view: the list and info buttons, the on/off toggle, five category
        /// tabs, the left pane (summary or stored entries) and the grid of collectable bag items on
        /// the right.
        /// </summary>
        private static void PaintCollection(mGraphics g, int x, int y, int w, int h)
        {
            int left=w*38/100,leftBody=left-22,innerY=y+57,innerH=h-70,innerX=x+10,innerW=leftBody;
            Button(g,"Đã gán",x+10,y+32,leftBody/2-2,20,!collectionInfo);Button(g,"Thông tin",x+12+leftBody/2,y+32,leftBody/2-2,20,collectionInfo);
            Button(g,collectionActive?"ON":"OFF",x+w-104,y+7,62,22,collectionActive);
            int tabX=x+left+4,slotW=(w-left-14)/5;
            for (int i=0;i<5;i++) Button(g,collectionNames[i],tabX+i*slotW,y+38,slotW-2,22,i==tab);
            g.setClip(innerX,innerY,innerW,innerH);
            if (collectionInfo)
            {
                string[] summary=CollectionSummary(leftBody-8);
                for (int i=0;i<summary.Length;i++) mFont.tahoma_7_white.drawString(g,summary[i],x+14,y+59+i*14-collectionLeftScroll,mFont.LEFT);
            }
            else
                for (int i=0;i<collection[tab].Count;i++)
                {
                    Entry entry=collection[tab][i];int yy=y+57+i*46-collectionLeftScroll;
                    ModUiStyle.Box(g,x+12,yy,leftBody-4,43,0xfff2d4,0xe08d58);
                    SmallImage.drawSmallImage(g,entry.icon,x+28,yy+20,0,mGraphics.VCENTER|mGraphics.HCENTER);
                    // The clip is narrowed to the part of this entry's box inside the list
                    // viewport, so text of partly scrolled entries does not spill past it; the
                    // height becomes 0 when the entry is fully outside.
                    g.setClip(x+46,Math.Max(innerY,yy),innerW-40,Math.Max(0,Math.Min(innerY+innerH,yy+43)-Math.Max(innerY,yy)));
                    mFont.tahoma_7b_dark.drawString(g,entry.name,x+47,yy+5,mFont.LEFT);
                    string[] lines=mFont.tahoma_7_green.splitFontArray(CollectionBonus(tab,entry.id),leftBody-40);
                    // Only the first two wrapped bonus lines fit in the 43-pixel entry box.
                    for (int j=0;j<lines.Length && j<2;j++) mFont.tahoma_7_green.drawString(g,lines[j],x+47,yy+19+j*11,mFont.LEFT);
                    g.setClip(innerX,innerY,innerW,innerH);
                }
            if (!collectionInfo && collectionLoaded && collection[tab].Count == 0) mFont.tahoma_7_white.drawString(g, "Chưa có đồ đã gán", x+left/2, y+80, mFont.CENTER);
            g.setClip(0,0,GameCanvas.w,GameCanvas.h);
            int step=Math.Max(3,(w-left-20)/42), sx=x+left+6, sy=y+65; List<Item> bag=CollectionBag();
            g.setClip(x+left+4,y+65,w-left-14,h-77);
            for (int i=0;i<bag.Count;i++) InventorySlot(g,bag[i],sx+i%step*42,sy+i/step*45-scroll,39,false);
            // An empty grid shows "no items" once the catalog has loaded, and the loading text
            // before that.
            if (bag.Count==0) mFont.tahoma_7b_white.drawString(g,collectionLoaded?"Không có vật phẩm":"Đang tải dữ liệu...",x+left+(w-left)/2,y+h/2,mFont.CENTER);
            g.setClip(0,0,GameCanvas.w,GameCanvas.h);
        }
        /// <summary>
        /// Centre and radius of the gem wheel in the left part of the panel. The radius is bounded
        /// by both width and height, with a floor of 24: for w 688 and h 560 it is min(117, 218) =
        /// 117.
        /// </summary>
        private static void GemLayout(int x, int y, int w, int h, out int cx, out int cy, out int radius)
        {
            cx = x+w*30/100; cy=y+h*56/100; radius=Math.Max(24,Math.Min(w/5-20,(h-84)/2-20));
        }
        /// <summary>
        /// Lists the selected gem's tiers as lines of "C" plus level+1 and the option text, wrapped
        /// to `width`. The selection is clamped into range, and an empty gem list gives no lines.
        /// </summary>
        private static string[] GemLines(int width)
        {
            if (gems.Count==0) return new string[0];
            Gem gem = gems[Math.Max(0, Math.Min(selected, gems.Count - 1))];
            string text="";
            foreach (GemTier tier in gem.tiers) text += (text.Length==0?"":"\n")+"C"+(tier.level+1)+": "+GemOptionText(tier);
            return mFont.tahoma_7.splitFontArray(text,width);
        }
        /// <summary>
        /// Turns a tier's option into text in the same way as CollectionBonus, with the raw option
        /// number and param as the fallback.
        /// </summary>
        private static string GemOptionText(GemTier tier)
        {
            ItemOptionTemplate[] options=GameScr.gI().iOptionTemplates;
            if (options != null && tier.option>=0 && tier.option<options.Length && options[tier.option]!=null) return NinjaUtil.Replace(options[tier.option].name,"#",tier.param.ToString());
            return "Chỉ số "+tier.option+" +"+tier.param;
        }
        /// <summary>
        /// Draws the toggle, up to seven gems on the wheel with the selected one outlined, and a
        /// side panel with the selected gem's title, activation state and scrolled tier list.
        /// </summary>
        private static void PaintGem(mGraphics g, int x, int y, int w, int h)
        {
            Button(g,gemActive ? "ON" : "OFF",x+12,y+h-35,48,22,gemActive);
            int cx,cy,r; GemLayout(x,y,w,h,out cx,out cy,out r); g.setClip(x,y,w,h);
            for(int i=0;i<gems.Count && i<7;i++)
            {
                double a=-Math.PI/2+i*Math.PI*2/7; int gx=cx+(int)(Math.Cos(a)*r),gy=cy+(int)(Math.Sin(a)*r);
                ModUiStyle.DragonBall(g,i,gx-20,gy-20,40);
                if (i==selected) { g.setColor(0xffe171);g.drawRect(gx-22,gy-22,44,44); }
                mFont.tahoma_7b_yellow.drawStringBorder(g,"C"+(gems[i].level+1),gx,gy+18,mFont.CENTER,mFont.tahoma_7_grey);
            }
            g.setColor(0x101729,0.82f);g.fillRect(x+w/2,y+42,w/2-12,h-84);g.setColor(0xd5ae5d);g.drawRect(x+w/2,y+42,w/2-12,h-84);
            if (gems.Count>0)
            {
                Gem gem=gems[Math.Max(0,Math.Min(selected,gems.Count-1))];
                // The gem number uses the selection plus one, with -1 treated as 0 so the first
                // gem is named.
                mFont.tahoma_7b_yellow.drawString(g,"Ngọc rồng "+(Math.Max(0,selected)+1)+" Sao",x+w/2+14,y+55,mFont.LEFT);
                mFont.tahoma_7b_white.drawString(g,gem.level>=0?"Đã kích hoạt - Cấp "+(gem.level+1):"Chưa kích hoạt",x+w/2+14,y+78,mFont.LEFT);
                g.setClip(x+w/2+12,y+92,w/2-36,h-130);
                string[] lines=GemLines(w/2-36);
                for(int i=0;i<lines.Length;i++) mFont.tahoma_7_white.drawString(g,lines[i],x+w/2+12,y+92+i*14-scroll,mFont.LEFT);
                g.setClip(0,0,GameCanvas.w,GameCanvas.h);
            }
            Button(g,"Nâng cấp",x+w-112,y+h-35,94,24,gems.Count>0);
        }
        /// <summary>
        /// Reads laboratory data. Sub-command 0 replaces the recipe list, skipping two header bytes
        /// and one byte per recipe, and then asks for sub-command 1. Sub-command 1 reads records of
        /// int, long and string and does not keep them.
        /// </summary>
        public static void ReadLaboratory(Message msg)
        {
            int action=msg.reader().readUnsignedByte();
            if (action==0)
            {
                msg.reader().readByte(); msg.reader().readByte(); int count=msg.reader().readUnsignedByte(); recipes.Clear();
                for(int i=0;i<count;i++)
                {
                    LabRecipe recipe=new LabRecipe{id=msg.reader().readInt(),tab=msg.reader().readUTF(),name=msg.reader().readUTF(),time=msg.reader().readUTF(),reward=msg.reader().readInt(),info=msg.reader().readUTF()}; msg.reader().readByte();
                    int materials=msg.reader().readUnsignedByte(); for(int j=0;j<materials;j++) recipe.materials.Add(new Entry{id=msg.reader().readInt(),value=msg.reader().readInt()}); recipes.Add(recipe);
                }
                Send(Cmd.LABORATORY, writer => writer.writeByte(1)); return;
            }
            if (action==1)
            {
                int count=msg.reader().readUnsignedByte();
                for(int i=0;i<count;i++){msg.reader().readInt();msg.reader().readLong();msg.reader().readUTF();}
            }
        }
        /// <summary>
        /// Reads collection data. Sub-command 0 is the setup message: the on/off state, a count,
        /// five skipped ints, then that many catalog rules; it then requests all five stored lists.
        /// Sub-commands 1..5 replace the stored list of that category.
        /// </summary>
        public static void ReadCollection(Message msg)
        {
            int action=msg.reader().readUnsignedByte();
            if (action==0)
            {
                msg.reader().readByte(); collectionActive=msg.reader().readByte()!=0; int count=msg.reader().readInt();
                for(int i=0;i<5;i++) msg.reader().readInt();
                // Each catalog record takes 12 bytes (int 4, byte 1, short 2, byte 1, int 4), so a
                // count larger than the remaining bytes divided by 12 is rejected before the
                // catalog is cleared.
                if (count<0 || count>msg.reader().available()/12) throw new InvalidOperationException("CMD109: invalid template count");
                foreach (List<Entry> category in collectionCatalog) category.Clear();
                for (int i=0;i<count;i++)
                {
                    msg.reader().readInt(); int category=msg.reader().readUnsignedByte(); short id=msg.reader().readShort(); int option=msg.reader().readUnsignedByte(); int param=msg.reader().readInt();
                    // Records with a category of 5 or more are read to keep the stream aligned and
                    // then dropped.
                    if (category<5) collectionCatalog[category].Add(new Entry{id=id,type=category,option=option,param=param});
                }
                collectionLoaded=true;
                // Send runs the writer callback before returning, so each request carries the
                // category number of its own loop pass.
                for (int category = 1; category <= 5; category++) Send(Cmd.COLLECTION, writer => writer.writeByte(category));
                return;
            }
            if (action>=1 && action<=5)
            {
                List<Entry> target=collection[action-1]; target.Clear();
                int count=msg.reader().readUnsignedByte();
                for(int i=0;i<count;i++)
                {
                    short id=msg.reader().readShort(); int value=msg.reader().readInt(); string info=msg.reader().readUTF(), content=msg.reader().readUTF(); int bonuses=msg.reader().readUnsignedByte();
                    // Per-item bonus pairs are read and discarded; bonuses are shown from the
                    // catalog rules instead.
                    for(int j=0;j<bonuses;j++){msg.reader().readUnsignedByte();msg.reader().readInt();}
                    // The name and icon come from the local item template, falling back to "Item"
                    // plus the id and icon 0 when the template is unknown.
                    ItemTemplate template=ItemTemplates.get(id); target.Add(new Entry{id=id,icon=template!=null?template.iconID:(short)0,value=value,name=template!=null?template.name:"Item "+id,info=info,content=content});
                }
            }
        }
        /// <summary>
        /// Reads gem data. Sub-command 0 rebuilds the gem list with its tiers and then requests
        /// sub-command 1. Sub-command 1 sets the active flag and updates each gem's id and level by
        /// position; entries beyond the current list are read and ignored.
        /// </summary>
        public static void ReadGem(Message msg)
        {
            int action=msg.reader().readUnsignedByte();
            if (action==0)
            {
                msg.reader().readByte(); int count=msg.reader().readUnsignedByte(); gems.Clear();
                for(int i=0;i<count;i++)
                {
                    Gem gem=new Gem{id=msg.reader().readInt()}; int levels=msg.reader().readUnsignedByte();
                    for(int j=0;j<levels;j++) gem.tiers.Add(new GemTier{level=msg.reader().readInt(),item=msg.reader().readInt(),amount=msg.reader().readInt(),option=msg.reader().readInt(),param=msg.reader().readInt()});
                    gems.Add(gem);
                }
                Send(Cmd.GEM, writer => { writer.writeByte(1); writer.writeByte(0); }); return;
            }
            if (action==1)
            {
                gemActive=msg.reader().readByte()!=0; int count=msg.reader().readUnsignedByte();
                for(int i=0;i<count;i++){int id=msg.reader().readInt(),level=msg.reader().readInt();if(i<gems.Count){gems[i].id=id;gems[i].level=level;}}
            }
        }
        private static string PredictionCurrencyName() { return predictionCurrency == 1 ? "Thỏi vàng" : "Xu bạc"; }
        /// <summary>
        /// Gold wagers shift the side by 3, so the left button sends 1 on silver and 4 on gold.
        /// </summary>
        private static int PredictionWagerAction(int side) { return predictionCurrency == 1 ? side + 3 : side; }
        /// <summary>
        /// Reads the optional currency block after the chat list. It needs 68 bytes: two ints, two
        /// longs, two ints, four longs and one int. The values are taken only when all are
        /// non-negative; otherwise gold is marked unsupported and the silver tab is selected again.
        /// </summary>
        private static void ReadPredictionCurrency(myReader reader)
        {
            predictionGoldSupported = false;
            if (reader.available() >= 68)
            {
                int goldLargePlayers = reader.readInt(), goldSmallPlayers = reader.readInt();
                long goldLargeTotal = reader.readLong(), goldSmallTotal = reader.readLong();
                int silverRate = reader.readInt(), goldRate = reader.readInt();
                long silverOwnLarge = reader.readLong(), silverOwnSmall = reader.readLong(), goldOwnLarge = reader.readLong(), goldOwnSmall = reader.readLong();
                int pendingRewards = reader.readInt();
                if (goldLargePlayers >= 0 && goldSmallPlayers >= 0 && goldLargeTotal >= 0 && goldSmallTotal >= 0 && silverRate >= 0 && goldRate >= 0 && silverOwnLarge >= 0 && silverOwnSmall >= 0 && goldOwnLarge >= 0 && goldOwnSmall >= 0 && pendingRewards >= 0)
                {
                    predictionGoldLargePlayers = goldLargePlayers; predictionGoldSmallPlayers = goldSmallPlayers;
                    predictionGoldLargeTotal = goldLargeTotal; predictionGoldSmallTotal = goldSmallTotal;
                    predictionSilverRate = silverRate; predictionGoldRate = goldRate;
                    predictionSilverOwnLarge = silverOwnLarge; predictionSilverOwnSmall = silverOwnSmall;
                    predictionGoldOwnLarge = goldOwnLarge; predictionGoldOwnSmall = goldOwnSmall;
                    predictionPendingRewards = pendingRewards;
                    predictionGoldSupported = true;
                }
            }
            if (!predictionGoldSupported) predictionCurrency = 0;
        }
        /// <summary>
        /// Adds up the bag quantity of the template id tied to the active currency tab; with no bag
        /// it returns 0.
        /// </summary>
        private static long PredictionCurrencyBalance()
        {
            Item[] bag = Char.myCharz().arrItemBag;
            if (bag == null) return 0;
            int id = predictionCurrency == 1 ? 457 : 1567;
            long total = 0;
            foreach (Item item in bag) if (item != null && item.template != null && item.template.id == id && item.quantity > 0) total += item.quantity;
            return total;
        }
        /// <summary>
        /// Handles the two currency tabs in design coordinates. The second tab is selected only
        /// once gold data has arrived and loading is done; otherwise it shows a dialog. Either tab
        /// consumes the click.
        /// </summary>
        private static bool UpdatePredictionCurrencyTabs(int x, int y, int w, int h)
        {
            if (PredictionHit(x,y,w,h,650,217,170,37)) { predictionCurrency = 0; return true; }
            if (!PredictionHit(x,y,w,h,830,217,190,37)) return false;
            if (predictionGoldSupported && !predictionLoading) { predictionCurrency = 1; return true; }
            GameCanvas.startOKDlg("THỎI VÀNG CHƯA SẴN SÀNG\nChưa nhận được dữ liệu cược vàng từ máy chủ. Hãy làm mới hoặc kiểm tra server đã cập nhật.");
            return true;
        }
        /// <summary>
        /// Draws both tabs with Unity GUI textures: a filled box, a 2-pixel bottom line, and a
        /// label that adds a waiting suffix in a smaller size while gold is unavailable.
        /// </summary>
        private static void PaintPredictionCurrencyTabs(mGraphics g, int x, int y, int w, int h)
        {
            for (int i = 0; i < 2; i++)
            {
                float px = i == 0 ? 650 : 830, pw = i == 0 ? 170 : 190;
                bool active = predictionCurrency == i, available = i == 0 || predictionGoldSupported;
                UnityEngine.Rect r = PredictionRect(g,x,y,w,h,px,217,pw,37);
                // GUI.color is global Unity GUI state, so it is saved here and restored after the
                // two tinted draws.
                UnityEngine.Color previous = UnityEngine.GUI.color;
                UnityEngine.GUI.color = PredictionColor(active ? 0x725119 : 0x182237);
                UnityEngine.GUI.DrawTexture(r, UnityEngine.Texture2D.whiteTexture);
                UnityEngine.GUI.color = PredictionColor(active ? 0xffe294 : 0x546078);
                UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(r.x, r.yMax - 2, r.width, 2), UnityEngine.Texture2D.whiteTexture);
                UnityEngine.GUI.color = previous;
                PredictionText(g, i == 0 ? "XU BẠC" : available ? "THỎI VÀNG" : "THỎI VÀNG · CHỜ", x,y,w,h,px,217,pw,37, available ? 24 : 18, active ? 0xfff0b0 : 0x9da8ba);
            }
        }
        /// <summary>
        /// Dims the screen and draws the table skin stretched over the design rectangle. The
        /// texture is loaded once and kept; if it is missing, the shared backdrop is drawn instead.
        /// The title and the close "X" sit at the same design coordinates the close hit test uses.
        /// </summary>
        private static void PaintPredictionFrame(mGraphics g, int x, int y, int w, int h)
        {
            g.setColor(0,0.8f);g.fillRect(0,0,GameCanvas.w,GameCanvas.h);
            if(predictionSkin==null)predictionSkin=UnityEngine.Resources.Load<UnityEngine.Texture2D>("res/x4/mainimage/mod_ui/prediction96_background");
            if(predictionSkin!=null)UnityEngine.GUI.DrawTexture(PredictionRect(g,x,y,w,h,0,0,PredictionDesignW,PredictionDesignH),predictionSkin,UnityEngine.ScaleMode.StretchToFill); else ModUiStyle.SharedBackdrop(g,x,y,w,h);
            PredictionText(g,"DỰ ĐOÁN - BÀN XÚC XẮC",x,y,w,h,485,42,680,76,53,0xffe5a0);
            PredictionText(g,"X",x,y,w,h,1568,22,64,64,51,0xfff3c5);
        }
        private static UnityEngine.GUIStyle predictionTextStyle;
        private static readonly UnityEngine.GUIContent predictionTextContent = new UnityEngine.GUIContent();
        private static UnityEngine.Texture2D predictionSkin, predictionFaces;
        /// <summary>
        /// All prediction positions are given in a 1655 by 950 design space and scaled to the
        /// current bounds.
        /// </summary>
        private const float PredictionDesignW = 1655, PredictionDesignH = 950;
        /// <summary>
        /// Takes 80% of the screen and shrinks one side to keep the design aspect ratio. A 1000 by
        /// 600 screen gives 800 by 480, which height-fits to 800*950/1655 = 459, then centred.
        /// </summary>
        private static void PredictionBounds(out int x,out int y,out int w,out int h)
        {w=Math.Max(1,GameCanvas.w*80/100);h=Math.Max(1,GameCanvas.h*80/100);if(w/PredictionDesignW>h/PredictionDesignH)w=(int)(h*PredictionDesignW/PredictionDesignH);else h=(int)(w*PredictionDesignH/PredictionDesignW);x=(GameCanvas.w-w)/2;y=(GameCanvas.h-h)/2;}
        /// <summary>
        /// Scales a design-space rectangle to panel pixels for hit testing, with each size kept at
        /// least 1 pixel.
        /// </summary>
        private static bool PredictionHit(int x,int y,int w,int h,float px,float py,float pw,float ph){return Hit(x+(int)(px*w/PredictionDesignW),y+(int)(py*h/PredictionDesignH),Math.Max(1,(int)(pw*w/PredictionDesignW)),Math.Max(1,(int)(ph*h/PredictionDesignH)));}
        /// <summary>
        /// Unity GUI draws in screen pixels, so the scaled rectangle also adds the graphics
        /// translation and is multiplied by the zoom level.
        /// </summary>
        private static UnityEngine.Rect PredictionRect(mGraphics g,int x,int y,int w,int h,float px,float py,float pw,float ph){float z=mGraphics.zoomLevel;return new UnityEngine.Rect((x+g.getTranslateX()+px*w/PredictionDesignW)*z,(y+g.getTranslateY()+py*h/PredictionDesignH)*z,pw*w/PredictionDesignW*z,ph*h/PredictionDesignH*z);}
        private static UnityEngine.Color PredictionColor(int rgb){return new UnityEngine.Color(((rgb>>16)&255)/255f,((rgb>>8)&255)/255f,(rgb&255)/255f,1);}
        /// <summary>
        /// Draws scaled text with Unity GUI using one shared style that is reconfigured on every
        /// call. The font size scales with panel width and zoom, with a floor of 10. A dark shadow
        /// is drawn 1 pixel right and 2 down before the coloured text.
        /// </summary>
        private static void PredictionText(mGraphics g,string text,int x,int y,int w,int h,float px,float py,float pw,float ph,int size,int color,bool bold=true,UnityEngine.TextAnchor alignment=UnityEngine.TextAnchor.MiddleCenter)
        {
            if(predictionTextStyle==null)predictionTextStyle=new UnityEngine.GUIStyle();
            predictionTextStyle.font=mFont.tahoma_7b_white.myFont;
            predictionTextStyle.fontSize=Math.Max(10,(int)(size*w/PredictionDesignW*mGraphics.zoomLevel));
            predictionTextStyle.fontStyle=bold?UnityEngine.FontStyle.Bold:UnityEngine.FontStyle.Normal;
            predictionTextStyle.alignment=alignment;predictionTextStyle.clipping=UnityEngine.TextClipping.Clip;predictionTextStyle.wordWrap=false;predictionTextStyle.richText=false;
            predictionTextContent.text=text;
            UnityEngine.Rect r=PredictionRect(g,x,y,w,h,px,py,pw,ph);
            predictionTextStyle.normal.textColor=new UnityEngine.Color(0,0,0,0.9f);
            UnityEngine.Rect shadow=r;shadow.x+=1;shadow.y+=2;UnityEngine.GUI.Label(shadow,predictionTextContent,predictionTextStyle);
            predictionTextStyle.normal.textColor=PredictionColor(color);UnityEngine.GUI.Label(r,predictionTextContent,predictionTextStyle);
        }
        /// <summary>
        /// The width the chat was last wrapped at; -1 forces rewrapping, as set when new chat or
        /// notice text arrives.
        /// </summary>
        private static int predictionChatWidth = -1;
        private static string[] predictionWrappedChat = new string[0];
        /// <summary>
        /// Chat line height is 35 design units scaled to panel height, at least 10 pixels.
        /// </summary>
        private static int PredictionChatStep(int h)
        { return Math.Max(10, 35 * h / (int)PredictionDesignH); }
        private static string[] PredictionCachedChat(int width)
        { if (predictionChatWidth != width) { predictionChatWidth = width; predictionWrappedChat = PredictionChatLines(width); } return predictionWrappedChat; }
        /// <summary>
        /// Draws the live table: a round and countdown header, currency tabs, per-side totals and
        /// player counts, wager buttons greyed out when betting is not possible, three dice, a
        /// result line, the last 16 history chips, an own-balance line when gold data exists,
        /// scrolled chat and the four bottom buttons.
        /// </summary>
        private static void PaintPrediction(mGraphics g, int x, int y, int w, int h)
        {
            long remaining=PredictionRemaining();bool actionable=predictionEnabled&&!predictionRolling&&remaining>0&&!predictionLoading;
            PredictionText(g,predictionLoading?"ĐANG KẾT NỐI...":"PHIÊN #"+predictionRound+"  |  "+(predictionRolling?"ĐANG LẮC":remaining+" GIÂY"),x,y,w,h,620,156,410,54,31,predictionRolling?0x79ff84:0xffdc76);
            PaintPredictionCurrencyTabs(g,x,y,w,h);
            for(int i=0;i<2;i++)
            {
                int px=i==0?205:1180;
                PredictionText(g,i==0?"LỚN":"NHỎ",x,y,w,h,px,195,250,85,74,i==0?0xffe9a6:0xe5f7ff);
                PredictionText(g,Res.formatNumber(predictionCurrency==1?(i==0?predictionGoldLargeTotal:predictionGoldSmallTotal):(i==0?predictionLargeTotal:predictionSmallTotal))+" "+PredictionCurrencyName(),x,y,w,h,px-30,280,310,48,34,0xffee62);
                PredictionText(g,(predictionCurrency==1?(i==0?predictionGoldLargePlayers:predictionGoldSmallPlayers):(i==0?predictionLargePlayers:predictionSmallPlayers))+" người",x,y,w,h,px-30,332,310,40,29,0xe5e8f2,false);
                PredictionText(g,i==0?"ĐẶT LỚN":"ĐẶT NHỎ",x,y,w,h,i==0?80:1125,401,450,80,46,actionable?0xffffff:0x9babc1);
            }
            if(predictionFaces==null)predictionFaces=UnityEngine.Resources.Load<UnityEngine.Texture2D>("res/x4/mainimage/mod_ui/prediction96_dice");
            long frame=mSystem.currentTimeMillis()/110;
            for(int i=0;i<3;i++)
            {
                // While rolling, each die shows a changing face from the 110 ms frame counter with
                // a different multiplier per die; for frame 100 and die 1, (300+3)%6+1 = 4. After
                // a result the server values are shown; otherwise face 0 falls through to "?".
                int face=predictionRolling?(int)((frame*(i*2+1)+i*3)%6)+1:predictionResult?predictionDice[i]:0;
                // While rolling, dice are shifted 7 units up or down, alternating each frame and
                // offset per die.
                int shake=predictionRolling?(frame+i)%2==0?-7:7:0;
                // The face sheet is a 3-by-2 grid. Faces 1..3 use the upper half (v 0.5, since
                // Unity texture coordinates start at the bottom) and 4..6 the lower half; face 5
                // maps to u 1/3, v 0.
                if(face>=1&&face<=6&&predictionFaces!=null)UnityEngine.GUI.DrawTextureWithTexCoords(PredictionRect(g,x,y,w,h,613+i*140,250+shake,150,160),predictionFaces,new UnityEngine.Rect((face-1)%3/3f,face<=3?0.5f:0f,1f/3,0.5f),true);
                else PredictionText(g,"?",x,y,w,h,625+i*140,270,120,130,84,0x83ddff);
            }
            string result=predictionResult&&!predictionRolling?"TỔNG: "+(predictionDice[0]+predictionDice[1]+predictionDice[2]):predictionRolling?"CHỜ KẾT QUẢ":actionable?"CHỌN MỘT CỬA":"CHỜ PHIÊN MỚI";
            PredictionText(g,result,x,y,w,h,655,437,350,50,30,0xffe988);
            PredictionText(g,"LỊCH SỬ GẦN ĐÂY",x,y,w,h,45,546,300,50,29,0xffe293);
            // Only the most recent 16 outcomes are shown, oldest of them on the left.
            int visible=Math.Min(16,predictionHistory.Count);
            for(int i=0;i<visible;i++){int item=predictionHistory[predictionHistory.Count-visible+i];int bx=x+(int)((375+i*74)*w/PredictionDesignW),by=y+(int)(548*h/PredictionDesignH);int bw=Math.Max(7,(int)(57*w/PredictionDesignW)),bh=Math.Max(9,(int)(53*h/PredictionDesignH));ModUiStyle.Box(g,bx,by,bw,bh,item==0?0x8a0a2e:0x074b92,item==0?0xff7391:0x68cfff);PredictionText(g,item==0?"L":"N",x,y,w,h,375+i*74,548,57,53,32,0xffffff);}
            if (predictionGoldSupported)
            {
                long wagered=predictionCurrency==1?predictionGoldOwnLarge+predictionGoldOwnSmall:predictionSilverOwnLarge+predictionSilverOwnSmall;
                string status="Có: "+Res.formatNumber(PredictionCurrencyBalance())+" "+PredictionCurrencyName()+"  |  Đã cược: "+Res.formatNumber(wagered)+"  |  Lãi cơ bản: "+(predictionCurrency==1?predictionGoldRate:predictionSilverRate)+"%";
                if (predictionPendingRewards>0) status+="  |  Quà chờ: "+predictionPendingRewards;
                PredictionText(g,status,x,y,w,h,490,638,1090,36,21,0xffe293,false,UnityEngine.TextAnchor.MiddleRight);
            }
            PredictionText(g,"TRÒ CHUYỆN",x,y,w,h,45,635,350,43,28,0xffe293,true,UnityEngine.TextAnchor.MiddleLeft);
            int sy=y+688*h/(int)PredictionDesignH,sw=1515*w/(int)PredictionDesignW,sh=109*h/(int)PredictionDesignH;
            int chatStep=PredictionChatStep(h);
            string[] lines=PredictionCachedChat(Math.Max(20,sw*85/100));
            // Inside BeginGroup, coordinates are relative to the chat rectangle, so each line
            // passes the negated translation as its origin to cancel what PredictionRect adds.
            UnityEngine.GUI.BeginGroup(PredictionRect(g,x,y,w,h,48,688,1515,109));
            int first=Math.Max(0,scroll/chatStep);
            int last=Math.Min(lines.Length,(scroll+sh+chatStep-1)/chatStep);
            for(int i=first;i<last;i++)
                PredictionText(g,lines[i],-g.getTranslateX(),-g.getTranslateY(),w,h,0,(i*chatStep-scroll)*PredictionDesignH/h,1515,35,24,0xf0f2f7,false,UnityEngine.TextAnchor.MiddleLeft);
            UnityEngine.GUI.EndGroup();
            // The scrollbar appears only when the chat is taller than its area; the 10-pixel thumb
            // moves in proportion to scroll over the scrollable height, with a divisor of at least
            // 1.
            if(lines.Length*chatStep>sh){int bx=x+1590*w/(int)PredictionDesignW,by=sy,bh=sh;g.setColor(0x26344f);g.fillRect(bx,by,3,bh);g.setColor(0x9cb8db);g.fillRect(bx,by+(bh-10)*scroll/Math.Max(1,lines.Length*chatStep-sh),3,10);}
            string[] buttons={"Lịch sử","Thông tin","Chat","Làm mới"};
            for(int i=0;i<4;i++)PredictionText(g,buttons[i],x,y,w,h,55+i*405,849,340,57,34,0xffffff);
        }
    }
}
