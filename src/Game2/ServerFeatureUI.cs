/*
 * Draws and drives three overlay panels on the game canvas and turns server messages into their
 * state: a grid main menu, a tabbed benefit list, and a prize wheel with points milestones. Each
 * Request or Open method clears the other two panels' open flags, sets its own open and loading
 * flags, and sends a command through Send. The matching Read method parses the reply into the
 * static lists and clears the loading flag. Update methods do hit tests and scrolling, and Paint
 * methods draw; both recompute the same layout from the canvas size, so their numbers must stay in
 * step. All state is static and shared, so each panel exists once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game2
{
    public static class ServerFeatureUI
    {
        /// <summary>
        /// One prize entry, used both for benefit-row rewards and for wheel slots. The item is
        /// built from a known template, and the icon and quantity copies are what the painters
        /// draw.
        /// </summary>
        private class Reward
        {
            public Item item;
            public short icon;
            public int quantity;
            // A wheel slot's place in the server's list, which a spin result counts in.
            public int index;
            public string name;
            public string info;
            public string content;
        }

        /// <summary>
        /// One claimable row of a benefit tab. received nonzero marks it claimed, and rewardScrollX
        /// is this row's own horizontal offset into its reward strip, in canvas units.
        /// </summary>
        private class Benefit
        {
            public int index;
            public int tab;
            public int need;
            public int current;
            public int received;
            public int rewardScrollX;
            public string name;
            public List<Reward> rewards = new List<Reward>();
        }

        /// <summary>
        /// A tab in the left column. id is the server's id, used to find the same tab again after a
        /// refresh, and rows holds only the rows whose own tab field matched it.
        /// </summary>
        private class BenefitTab
        {
            public int id;
            public string name;
            public string info;
            public List<Benefit> rows = new List<Benefit>();
        }

        /// <summary>
        /// A wheel points threshold. It becomes claimable when spinPoints reaches need and received
        /// is zero. When the template is unknown, item is null, name is a generated label and icon
        /// is -1, so no icon is drawn.
        /// </summary>
        private class Milestone
        {
            public Item item;
            public string info;
            public string content;
            public int index;
            public int need;
            public int received;
            public int quantity;
            public string name;
            public short icon;
        }

        /// <summary>
        /// Parsed server data. Each list is cleared and refilled by its matching message, so an
        /// index into it is only good until the next read.
        /// </summary>
        private static readonly List<BenefitTab> benefitTabs = new List<BenefitTab>();
        private static readonly List<Milestone> milestones = new List<Milestone>();
        private static readonly List<Reward> spinItems = new List<Reward>();
        /// <summary>
        /// spinKeyId stays -1 until a wheel-slot message arrives, and Spin refuses to run while it
        /// is negative. spinPoints is the total compared against each milestone's need.
        /// </summary>
        private static int spinKeyId = -1, spinPoints;
        /// <summary>
        /// spinLoading hides the wheel behind a loading text and blocks Spin. Any ReadSpin clears
        /// it, and RequestSpin or a result timeout sets it again.
        /// </summary>
        private static bool spinOpen, spinLoading;
        private static string spinNotice = "";
        private static int spinMilestoneScroll;
        private static bool spinDragging;
        private static int spinLastY;
        /// <summary>
        /// Row under the current gesture, or -1 when the press did not land on a row.
        /// </summary>
        private static int gestureRow = -1, nativeTouchRow = -1;
        /// <summary>
        /// spinPending runs from sending a spin until its result or a recognised failure notice
        /// arrives. spinAnimating runs while the highlight circles the wheel. Either one greys the
        /// buttons and holds back the reward chat message.
        /// </summary>
        private static bool spinAnimating, spinPending;
        private static int spinPendingKeyId, spinRequestedCount;
        private static long spinRequestedAt;
        /// <summary>
        /// spinTarget is the winning slot's index into spinItems, or -1 when there is none.
        /// spinHighlight is the slot lit during the animation, and spinDelay is the number of
        /// milliseconds between steps.
        /// </summary>
        private static int spinTarget = -1, spinHighlight, spinDelay;
        private static long spinLastStep, spinStartedAt;
        private static string delayedSpinMessage;
        private static int delayedSpinAvatar = -1;
        /// <summary>
        /// Labels and action codes are parallel by index: the tile drawn with label i runs action
        /// code i when tapped, so both arrays need the same length and order.
        /// </summary>
        private static readonly string[] mainMenuLabels = { "Menu Auto", "Túi đồ", "Phúc lợi", "Bảng tin", "Vòng quay", "Sổ sưu tầm", "Khảm ngọc", "Dự đoán" };
        private static readonly int[] mainMenuActions = { 9020, 9004, 9001, 9021, 9010, 9023, 9024, 9025 };
        private static readonly short[] mainMenuItemIds = { 193, 457, 220, 381 };
        private static bool mainMenuOpen;
        /// <summary>
        /// Parallel lists that ReadNews fills together, so an index that is valid in one is valid
        /// in the other.
        /// </summary>
        private static readonly List<string> newsTitles = new List<string>(), newsContents = new List<string>();
        /// <summary>
        /// RequestNews sets this flag and ReadNews clears it, so only a reply to a user request
        /// opens the news list.
        /// </summary>
        private static bool newsRequestedByUser;
        private static bool benefitOpen, benefitLoading;
        private static int selectedBenefitTab, benefitRowOffset;
        private static bool benefitRequestedByUser;
        /// <summary>
        /// gestureMode for the pointer path: 0 none, 1 dragging the tab column, 2 scrolling the
        /// rows vertically, 3 scrolling one row's rewards sideways, 4 a press on a reward strip
        /// whose direction is not yet known. gestureDistance sums the movement of each frame to
        /// tell a tap from a drag.
        /// </summary>
        private static int gestureMode, gestureStartX, gestureStartY, gestureLastX, gestureLastY, gestureDistance;
        private static int gestureStartBenefitScroll, gestureStartTabScroll, gestureStartRewardScroll;
        private static int benefitScrollY, tabScrollY;
        /// <summary>
        /// State for the Android touch path, kept apart from the pointer gesture. nativeTouchMode
        /// uses the same 1 to 4 codes as gestureMode.
        /// </summary>
        private static bool nativeTouchActive, nativeTouchDragged;
        private static int nativeTouchStartX, nativeTouchStartY, nativeTouchMode;
        private static int nativeStartBenefitScroll, nativeStartTabScroll, nativeStartRewardScroll;
        /// <summary>
        /// Reads the first raw touch on Android and scrolls the benefit panel directly. It returns
        /// true while a drag is in progress, and once more on the frame the finger lifts after a
        /// drag. UpdateBenefitUI then skips its pointer handling, so the end of a drag is not taken
        /// as a tap. A touch that never moves more than 5 units returns false throughout, which
        /// leaves the tap to the pointer path.
        /// </summary>
        private static bool UpdateNativeBenefitTouch(int x, int top, int leftW, int listX, int listW, int viewH)
        {
            if (Application.platform != RuntimePlatform.Android) return false;
            if (Input.touchCount <= 0)
            {
                if (nativeTouchActive)
                {
                    bool dragged = nativeTouchDragged;
                    nativeTouchActive = false;
                    nativeTouchDragged = false;
                    nativeTouchMode = 0;
                    nativeTouchRow = -1;
                    if (dragged) { gestureMode = 0; gestureRow = -1; GameCanvas.clearAllPointerEvent(); }
                    return dragged;
                }
                return false;
            }
            Touch touch = Input.GetTouch(0);
            // Unity touch positions count from the bottom-left in device pixels. Flipping y and
            // dividing by zoomLevel gives top-left canvas units, and
            // mGraphics.addYWhenOpenKeyBoard is then added to y.
            int px = (int)(touch.position.x / mGraphics.zoomLevel);
            int py = (int)((Screen.height - touch.position.y) / mGraphics.zoomLevel) + mGraphics.addYWhenOpenKeyBoard;
            // A new touch, or the first frame seen after none was tracked, records the start point
            // and the scroll values to drag from. It also picks the area: the tab column (mode 1),
            // or the row list without its right 68 units (mode 4).
            if (!nativeTouchActive || touch.phase == TouchPhase.Began)
            {
                nativeTouchActive = true;
                nativeTouchDragged = false;
                nativeTouchMode = 0;
                nativeTouchRow = -1;
                nativeTouchStartX = px;
                nativeTouchStartY = py;
                nativeStartBenefitScroll = benefitScrollY;
                nativeStartTabScroll = tabScrollY;
                nativeStartRewardScroll = 0;
                if (px >= x + 10 && px <= x + leftW - 6 && py >= top && py <= top + viewH) nativeTouchMode = 1;
                else if (benefitTabs.Count > 0 && px >= listX && px <= listX + listW - 68 && py >= top && py <= top + viewH)
                {
                    nativeTouchMode = 4;
                    // Rows are 58 units tall, so the row is the content y divided by 58. For
                    // example, a touch 100 below top with benefitScrollY 30 hits row 130 / 58 = 2.
                    nativeTouchRow = (py - top + benefitScrollY) / 58;
                    if (nativeTouchRow >= 0 && nativeTouchRow < benefitTabs[selectedBenefitTab].rows.Count)
                        nativeStartRewardScroll = benefitTabs[selectedBenefitTab].rows[nativeTouchRow].rewardScrollX;
                }
            }
            // Movement is measured from the start point, not from the last frame. Each scroll is
            // set to its start value minus the total delta, so no frame's motion is counted twice.
            int dx = px - nativeTouchStartX;
            int dy = py - nativeTouchStartY;
            // Past 5 units of combined movement the touch becomes a drag. An undecided row press
            // turns into a sideways reward scroll if horizontal motion dominates, and into a
            // vertical row scroll otherwise.
            if (!nativeTouchDragged && Math.Abs(dx) + Math.Abs(dy) > 5)
            {
                nativeTouchDragged = true;
                if (nativeTouchMode == 4) nativeTouchMode = Math.Abs(dx) > Math.Abs(dy) ? 3 : 2;
            }
            if (nativeTouchDragged)
            {
                if (nativeTouchMode == 1)
                {
                    // Scroll range is content height minus view height, floored at 0. For example,
                    // 12 tabs of 35 in a 300-tall view allow 0 to 120.
                    int max = Math.Max(0, benefitTabs.Count * 35 - viewH);
                    tabScrollY = Math.Max(0, Math.Min(max, nativeStartTabScroll - dy));
                }
                else if (nativeTouchMode == 2)
                {
                    int max = Math.Max(0, benefitTabs[selectedBenefitTab].rows.Count * 58 - viewH);
                    benefitScrollY = Math.Max(0, Math.Min(max, nativeStartBenefitScroll - dy));
                }
                else if (nativeTouchMode == 3 && nativeTouchRow >= 0 && nativeTouchRow < benefitTabs[selectedBenefitTab].rows.Count)
                {
                    Benefit row = benefitTabs[selectedBenefitTab].rows[nativeTouchRow];
                    // The reward strip shows listW - 92 units, at least one 38-unit slot. For
                    // example, 6 rewards in a 190-wide window allow scrolling from 0 to 38.
                    int windowW = Math.Max(38, listW - 92);
                    int max = Math.Max(0, row.rewards.Count * 38 - windowW);
                    row.rewardScrollX = Math.Max(0, Math.Min(max, nativeStartRewardScroll - dx));
                }
                // Clearing the pointer gesture and events stops UpdateBenefitUI's pointer path
                // from acting on the same touch as a second drag or a tap.
                gestureMode = 0;
                gestureRow = -1;
                GameCanvas.clearAllPointerEvent();
            }
            return nativeTouchDragged;
        }
        /// <summary>
        /// Hides all three panels and any open reward detail without sending anything to the
        /// server.
        /// </summary>
        public static void ClosePanels()
        {
            mainMenuOpen = false;
            benefitOpen = false;
            spinOpen = false;
            FeaturePanels.CloseRewardDetail();

        }

        /// <summary>
        /// Opens the menu grid after closing the other panels. It also hides the game's own menu
        /// and clears pointer events, so the opening click is not handled again underneath.
        /// </summary>
        public static void OpenMainMenu()
        {
            FeaturePanels.Close();
            benefitOpen = false;
            spinOpen = false;
            mainMenuOpen = true;
            GameCanvas.menu.showMenu = false;
            GameCanvas.clearAllPointerEvent();
            menuSafety.Opened();
            ModUiStyle.PrepareMenuAssets();
        }

        /// <summary>
        /// One shared guard for the main menu. Key routing, world-error reports and painting all go
        /// through this instance.
        /// </summary>
        private static readonly PcMenuSafety menuSafety = new PcMenuSafety();

        /// <summary>
        /// Passes the key together with whether the menu is open and whether a modal input is open,
        /// plus CloseMainMenu as the way to close it. The result is whatever menuSafety returns.
        /// </summary>
        public static bool RouteMainMenuKey(KeyCode key, bool down) =>
            menuSafety.RouteKey(key, down, mainMenuOpen, GameCanvas.IsModalInputOpen(), CloseMainMenu);

        /// <summary>
        /// Besides hiding the menu, clears typed, held and pressed keys and pointer events, so the
        /// input that closed it does not reach the game on the same frame.
        /// </summary>
        public static void CloseMainMenu()
        {
            mainMenuOpen = false;
            GameCanvas.keyAsciiPress = 0;
            GameCanvas.clearKeyHold();
            GameCanvas.clearKeyPressed();
            GameCanvas.clearAllPointerEvent();
        }

        public static void ReportMenuWorldError(Exception error) => menuSafety.ReportWorldError(error);

        /// <summary>
        /// Saves GUI.matrix and GUI.color before painting and restores both in finally, whatever
        /// the painters changed. menuSafety receives the styled painter, a plain fallback that
        /// first restores the saved matrix and sets the colour to white, and CloseMainMenu.
        /// </summary>
        public static void PaintMainMenuSafe(mGraphics g)
        {
            Matrix4x4 matrix = GUI.matrix;
            Color color = GUI.color;
            try
            {
                menuSafety.Paint(
                    () => PaintMainMenu(g),
                    () =>
                    {
                        GUI.matrix = matrix;
                        GUI.color = Color.white;
                        PaintPlainMainMenu(g);
                    },
                    CloseMainMenu);
            }
            finally { GUI.matrix = matrix; GUI.color = color; }
        }

        /// <summary>
        /// Fallback menu drawn with Unity IMGUI boxes. Layout is in canvas units, so every rect is
        /// multiplied by zoomLevel to reach GUI pixels. The grid and close box use the same numbers
        /// as PaintMainMenu and UpdateMainMenu.
        /// </summary>
        private static void PaintPlainMainMenu(mGraphics g)
        {
            GameCanvas.resetTrans(g);
            ModUiStyle.MenuBounds(out int x, out int y, out int w, out int h);
            float z = mGraphics.zoomLevel;
            GUI.Box(new Rect(x * z, y * z, w * z, h * z), "MENU  (X / Esc)");
            GUI.Box(new Rect((x + w - 12) * z, (y - 12) * z, 22 * z, 22 * z), "X");
            // A grid of 4 columns and 2 rows inside 14-unit side margins. For example, w 400 and h
            // 200 give cells 93 by 84, and tile i sits at column i % 4, row i / 4.
            int cw = (w - 28) / 4, ch = (h - 32) / 2;
            for (int i = 0; i < mainMenuLabels.Length; i++)
                GUI.Box(new Rect((x + 14 + (i % 4) * cw) * z, (y + 16 + (i / 4) * ch) * z, (cw - 4) * z, (ch - 4) * z), mainMenuLabels[i]);
        }

        public static bool IsMainMenuOpen() { return mainMenuOpen; }

        public static void UpdateMainMenu()
        {
            // Acts only on the frame the pointer is released, and then clears the pointer events
            // whether or not anything was hit.
            if (!mainMenuOpen || !GameCanvas.isPointerJustRelease) return;
            ModUiStyle.MenuBounds(out int x, out int y, out int w, out int h);
            // The close box straddles the top-right corner and is tested first, so a click there
            // never reaches a tile.
            if (GameCanvas.isPointerClick && GameCanvas.isPointerHoldIn(x + w - 12, y - 12, 22, 22))
            {
                mainMenuOpen = false;
            }
            else if (GameCanvas.isPointerClick)
            {
                int cw = (w - 28) / 4, ch = (h - 32) / 2;
                for (int i = 0; i < mainMenuActions.Length; i++)
                {
                    int bx = x + 14 + (i % 4) * cw, by = y + 16 + (i / 4) * ch;
                    if (GameCanvas.isPointerHoldIn(bx, by, cw, ch))
                    {
                        // The menu closes before the action code is performed, and the loop stops
                        // at the first tile hit.
                        mainMenuOpen = false;
                        ModFunc.GI().perform(mainMenuActions[i], null);
                        break;
                    }
                }
            }
            GameCanvas.clearAllPointerEvent();
        }

        public static void PaintMainMenu(mGraphics g)
        {
            if (!mainMenuOpen) return;
            ModUiStyle.MenuBounds(out int x, out int y, out int w, out int h);
            ModUiStyle.SharedBackdrop(g, x, y, w, h);
            g.setColor(0xd5b66a); g.drawRect(x, y, w, h);
            g.setColor(0x26d4d3); g.drawRect(x + 2, y + 2, w - 4, h - 4);
            g.setColor(0x547b80); g.drawRect(x + 4, y + 4, w - 8, h - 8);
            ModUiStyle.Close(g, x + w - 12, y - 12);
            // Sprite names are matched to tiles by index, like the labels and action codes.
            string[] spriteNames = { "menu_auto", "tui_do",
                "phuc_loi", "bang_tin", "vong_quay",
                "so_suu_tam", "kham_ngoc", "du_doan" };
            int cw = (w - 28) / 4, ch = (h - 32) / 2;
            for (int i = 0; i < mainMenuActions.Length; i++)
            {
                int bx = x + 14 + (i % 4) * cw, by = y + 16 + (i / 4) * ch;
                int cx = bx + cw / 2;
                // Icon size is the smallest of 62, the cell width minus 8 and the cell height
                // minus 6. The label sits 63% of that size plus 5 below the tile top; for example,
                // a 62 icon puts it 44 units down.
                int icon = Math.Min(62, Math.Min(cw - 8, ch - 6));
                int label = icon * 63 / 100;
                ModUiStyle.Icon(g, spriteNames[i], cx - icon / 2, by + 2, icon);
                int textY = by + label + 5;
                mFont.tahoma_7b_white.drawString(g, mainMenuLabels[i], cx, textY, mFont.CENTER);
            }
        }

        /// <summary>
        /// Each request only sends a command, and the replies come back through the Read methods.
        /// Only the news request is marked as made by the user.
        /// </summary>
        public static void RequestNews() { newsRequestedByUser = true; Send(Cmd.NEWS); }
        public static void RequestLaboratory() { }
        public static void RequestCollection() { Send(Cmd.COLLECTION, w => w.writeByte(0)); }
        public static void RequestGemInlay() { Send(Cmd.GEM, w => { w.writeByte(0); w.writeByte(0); }); }

        /// <summary>
        /// Reply format: a status byte that must be 1, an entry count as an unsigned byte, then for
        /// each entry a skipped int, a title and a content string. Both lists are cleared first, so
        /// a reply replaces every entry.
        /// </summary>
        public static void ReadNews(Message msg)
        {
            if (msg.reader().readByte() != 1) return;
            newsTitles.Clear(); newsContents.Clear();
            int count = msg.reader().readUnsignedByte();
            MyVector commands = new MyVector();
            for (int i = 0; i < count; i++)
            {
                msg.reader().readInt();
                string title = msg.reader().readUTF(), content = msg.reader().readUTF();
                newsTitles.Add(title); newsContents.Add(content);
                commands.addElement(new Command(title, ModFunc.GI(), 9030, i));
            }
            // Only open the list when the user just requested it, so a
            // late/redundant reply cannot reopen the menu after the user closed it.
            if (newsRequestedByUser)
            {
                newsRequestedByUser = false;
                FeaturePanels.OpenNews(newsTitles, newsContents);
            }
        }

        /// <summary>
        /// Takes an entry index. An index out of range is ignored instead of throwing.
        /// </summary>
        public static void ShowNews(int index)
        {
            if (index >= 0 && index < newsContents.Count) GameCanvas.startOKDlg(newsTitles[index] + "\n" + newsContents[index]);
        }

        /// <summary>
        /// Shows the benefit panel at once in its loading state and marks the request as made by
        /// the user. ReadBenefitsData then reports the count and does not carry over the previous
        /// tab and scroll.
        /// </summary>
        public static void RequestBenefits()
        {
            FeaturePanels.Close();
            mainMenuOpen = false;
            spinOpen = false;
            benefitRequestedByUser = true;
            benefitOpen = true;
            benefitLoading = true;
            GameScr.info1.addInfo("Đang tải Phúc lợi...", 0);
            Send(Cmd.BENEFIT);
        }

        /// <summary>
        /// Opens the wheel in its loading state and clears the old notice. Spin stays blocked until
        /// ReadSpin clears spinLoading.
        /// </summary>
        public static void RequestSpin()
        {
            FeaturePanels.Close();
            mainMenuOpen = false;
            benefitOpen = false;
            spinOpen = true;
            spinLoading = true;
            spinNotice = "";
            Send(Cmd.SPIN_OPEN);
            // Prevent bag/menu pointer state leaking into the new popup.
            GameCanvas.clearAllPointerEvent();
        }

        /// <summary>
        /// Any exception while parsing clears the loading flag and shows the error text, so the
        /// panel leaves its loading state. The lists may be only partly filled at that point.
        /// </summary>
        public static void ReadBenefits(Message msg)
        {
            try { ReadBenefitsData(msg); }
            catch (Exception error) { benefitLoading = false; GameScr.info1.addInfo("Không đọc được Phúc lợi: " + error.Message, 0); }
        }

        private static void ReadBenefitsData(Message msg)
        {
            // Only a real user request opens the panel; data pushed by the server
            // without a request only refreshes an already open panel.
            if (msg.reader().readByte() != 1) { GameScr.info1.addInfo("Máy chủ trả về Phúc lợi không hợp lệ", 0); return; }
            // requested is true only when the panel is already open and no user request is
            // waiting, which makes this a server refresh of a visible panel. Only then are the
            // selected tab, the tab scroll and the row scroll carried over.
            bool requested = benefitOpen && !benefitRequestedByUser;
            int selectedId = requested && selectedBenefitTab >= 0 && selectedBenefitTab < benefitTabs.Count
                ? benefitTabs[selectedBenefitTab].id : int.MinValue;
            int scrollY = benefitScrollY, tabScroll = tabScrollY;
            // Reward scroll offsets are saved under a tabId:rowIndex key, such as "7:2", and
            // copied back onto the rebuilt row with the same key.
            Dictionary<string, int> previousRewardScroll = new Dictionary<string, int>();
            if (requested)
                foreach (BenefitTab oldTab in benefitTabs)
                    foreach (Benefit oldRow in oldTab.rows)
                        previousRewardScroll[oldTab.id + ":" + oldRow.index] = oldRow.rewardScrollX;
            benefitTabs.Clear();
            int tabCount = msg.reader().readUnsignedByte();
            for (int ti = 0; ti < tabCount; ti++)
            {
                BenefitTab tab = new BenefitTab();
                // Tab layout: name, a skipped int, the tab id, info text, a skipped int and a
                // skipped string, then the row count. Each row holds received, its own tab id, two
                // skipped ints, name, need, a skipped byte, current and a reward count, followed
                // by that many rewards.
                tab.name = msg.reader().readUTF(); msg.reader().readInt();
                int id = msg.reader().readInt(); tab.id = id;
                tab.info = msg.reader().readUTF(); msg.reader().readInt(); msg.reader().readUTF();
                int rowCount = msg.reader().readUnsignedByte();
                for (int i = 0; i < rowCount; i++)
                {
                    int received = msg.reader().readInt(), realTab = msg.reader().readInt();
                    msg.reader().readInt(); msg.reader().readInt();
                    string rowName = msg.reader().readUTF(); int need = msg.reader().readInt(); msg.reader().readByte();
                    int current = msg.reader().readInt(), rewardCount = msg.reader().readInt();
                    // index is the row's place in this tab block as sent, counting rows of other
                    // tabs that are dropped below. ClaimBenefit sends this value back.
                    Benefit row = new Benefit { index = i, tab = id, need = need, current = current, received = received, name = rowName };
                    for (int r = 0; r < rewardCount; r++)
                    {
                        short itemId = msg.reader().readShort();
                        int qty = msg.reader().readInt();
                        string info = msg.reader().readUTF(), content = msg.reader().readUTF();
                        int optionCount = msg.reader().readUnsignedByte();
                        ItemOption[] options = new ItemOption[optionCount];
                        for (int o = 0; o < optionCount; o++)
                        {
                            // Option ids are unsigned bytes. An option whose id has no template in
                            // GameScr's table is left null in the array, and the option count
                            // stays the same.
                            int optionId = msg.reader().readUnsignedByte(), param = msg.reader().readInt();
                            if (GameScr.gI().iOptionTemplates != null && optionId < GameScr.gI().iOptionTemplates.Length && GameScr.gI().iOptionTemplates[optionId] != null)
                                options[o] = new ItemOption(optionId, param);
                        }
                        // A reward with an unknown item template is left out of the row, but its
                        // bytes have already been read.
                        ItemTemplate template = ItemTemplates.get(itemId);
                        if (template != null)
                        {
                            Item item = new Item { template = template, quantity = qty, itemOption = options };
                            row.rewards.Add(new Reward { item = item, icon = template.iconID, quantity = qty, name = template.name, info = info, content = content });
                        }
                    }
                    int scroll;
                    if (previousRewardScroll.TryGetValue(id + ":" + i, out scroll)) row.rewardScrollX = scroll;
                    // A row of another tab is read in full so the next read stays aligned, then
                    // left out.
                    if (realTab == id) tab.rows.Add(row);
                }
                benefitTabs.Add(tab);
            }
            // Selection defaults to the first tab. On a refresh it moves to the tab with the old
            // id, if that tab still exists.
            benefitLoading = false; selectedBenefitTab = 0;
            bool restoredTab = false;
            if (requested)
                for (int i = 0; i < benefitTabs.Count; i++)
                    if (benefitTabs[i].id == selectedId) { selectedBenefitTab = i; restoredTab = true; break; }
            // visibleH equals viewH in the update and paint code (panel height minus 72). Row
            // scroll is kept only when the old tab was found, clamped to the new row count. For
            // example, 5 rows of 58 in a 300 view allow no scroll, so an old 120 becomes 0.
            int visibleH = BenefitHeight() - 72;
            benefitScrollY = restoredTab ? Math.Max(0, Math.Min(scrollY, Math.Max(0, benefitTabs[selectedBenefitTab].rows.Count * 58 - visibleH))) : 0;
            tabScrollY = requested ? Math.Max(0, Math.Min(tabScroll, Math.Max(0, benefitTabs.Count * 35 - visibleH))) : 0;
            benefitRowOffset = benefitScrollY / 58;
            // Only a user request announces the loaded count and opens the panel. The flag is
            // cleared here, so later server pushes count as refreshes.
            if (benefitRequestedByUser)
            {
                GameScr.info1.addInfo("Đã tải " + benefitTabs.Count + " mục Phúc lợi", 0);
                ShowBenefitTabs(); benefitRequestedByUser = false;
            }
        }

        public static void ShowBenefitTabs() { benefitOpen = true; }
        /// <summary>
        /// Selects a tab by its position in benefitTabs. An index out of range is ignored.
        /// </summary>
        public static void ShowBenefitTab(int index)
        {
            if (index < 0 || index >= benefitTabs.Count) return;
            selectedBenefitTab = index; benefitRowOffset = 0; benefitOpen = true;
        }
        public static bool IsBenefitOpen() { return benefitOpen; }

        /// <summary>
        /// Panel size is 82% by 78% of the canvas, never below 320 by 220. For example, an 800x480
        /// canvas gives 656x374. The spin panel uses the same sizes.
        /// </summary>
        private static int BenefitWidth() { return Math.Max(320, GameCanvas.w * 82 / 100); }
        private static int BenefitHeight() { return Math.Max(220, GameCanvas.h * 78 / 100); }

        /// <summary>
        /// Handles one frame of benefit input. A reward detail popup takes all input while it is
        /// shown. The order matters: first the Android touch path, then starting a pointer gesture,
        /// the mouse wheel, dragging, and finally the release. The release either finishes a
        /// gesture or, if none was started, handles plain clicks on the close box, the row arrows
        /// and the claim buttons.
        /// </summary>
        public static void UpdateBenefitUI()
        {
            if (!benefitOpen) return;
            if (FeaturePanels.HasRewardDetail()) { FeaturePanels.UpdateRewardDetail(); return; }
            int bw = BenefitWidth(), bh = BenefitHeight();
            int x = (GameCanvas.w - bw) / 2, y = (GameCanvas.h - bh) / 2;
            // Layout shared with PaintBenefitUI. The tab column is leftW wide (at least 105 or a
            // quarter of the panel). The list starts at listX, to its right. Rows begin 62 below
            // the panel top, in a view bh - 72 tall.
            int leftW = Math.Max(105, bw / 4), listX = x + leftW + 8, listW = bw - leftW - 20;
            int top = y + 62, viewH = bh - 72;
            if (UpdateNativeBenefitTouch(x, top, leftW, listX, listW, viewH)) return;
            // A pointer that was already down when the menu opened is not a tap.
            // Start exclusive gesture tracking on a new press so list scrolling
            // cannot repeatedly receive or over-consume the same touch delta.
            if (GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && !benefitLoading && benefitTabs.Count > 0)
            {
                // Consumes the just-down flag so the same press does not start a new gesture on
                // later frames.
                GameCanvas.isPointerJustDown = false;
                gestureMode = 0; gestureRow = -1; gestureDistance = 0;
                gestureStartX = gestureLastX = GameCanvas.px;
                gestureStartY = gestureLastY = GameCanvas.py;
                gestureStartBenefitScroll = benefitScrollY;
                gestureStartTabScroll = tabScrollY;
                gestureStartRewardScroll = 0;
                // The list hit area stops 68 units short of the right edge. A press on the claim
                // button therefore starts no gesture and falls through to the click handling
                // below.
                if (GameCanvas.isPointerHoldIn(x + 10, top, leftW - 16, viewH)) gestureMode = 1;
                else if (GameCanvas.isPointerHoldIn(listX, top, listW - 68, viewH))
                {
                    int row = (GameCanvas.py - top + benefitScrollY) / 58;
                    // rowY is the press position inside its 58-unit row. The top 19 units hold the
                    // name and scroll the list (mode 2); below them is the reward strip (mode 4,
                    // direction decided later).
                    int rowY = (GameCanvas.py - top + benefitScrollY) % 58;
                    if (row >= 0 && row < benefitTabs[selectedBenefitTab].rows.Count)
                    {
                        gestureRow = row;
                        gestureStartRewardScroll = benefitTabs[selectedBenefitTab].rows[row].rewardScrollX;
                        gestureMode = rowY >= 19 ? 4 : 2;
                    }
                }
            }
            if (GameCanvas.pXYScrollMouse != 0 && !benefitLoading && benefitTabs.Count > 0)
            {
                // Each wheel notch moves 12 units and is consumed. Over the tab column the wheel
                // scrolls the tabs; anywhere else it scrolls the rows.
                int dir = -GameCanvas.pXYScrollMouse * 12;
                if (GameCanvas.pxMouse >= x + 10 && GameCanvas.pxMouse <= x + leftW)
                {
                    int max = Math.Max(0, benefitTabs.Count * 35 - viewH);
                    tabScrollY = Math.Max(0, Math.Min(max, tabScrollY + dir));
                }
                else
                {
                    int max = Math.Max(0, benefitTabs[selectedBenefitTab].rows.Count * 58 - viewH);
                    benefitScrollY = Math.Max(0, Math.Min(max, benefitScrollY + dir));
                }
                GameCanvas.pXYScrollMouse = 0;
            }
            if (GameCanvas.isPointerDown && gestureMode != 0)
            {
                int dx = GameCanvas.px - gestureLastX, dy = GameCanvas.py - gestureLastY;
                int totalX = GameCanvas.px - gestureStartX, totalY = GameCanvas.py - gestureStartY;
                gestureDistance += Math.Abs(dx) + Math.Abs(dy);
                // An undecided strip press commits once total movement passes 8 units: mostly
                // horizontal (or equal) becomes a reward scroll (3), otherwise a list scroll (2).
                // Each scroll is set from its value at press time minus the total movement, so it
                // stays tied to the finger.
                if (gestureMode == 4 && Math.Abs(totalX) + Math.Abs(totalY) > 8)
                    gestureMode = Math.Abs(totalX) >= Math.Abs(totalY) ? 3 : 2;
                if (gestureMode == 1)
                {
                    int max = Math.Max(0, benefitTabs.Count * 35 - viewH);
                    tabScrollY = Math.Max(0, Math.Min(max, gestureStartTabScroll - totalY));
                }
                else if (gestureMode == 2)
                {
                    int max = Math.Max(0, benefitTabs[selectedBenefitTab].rows.Count * 58 - viewH);
                    benefitScrollY = Math.Max(0, Math.Min(max, gestureStartBenefitScroll - totalY));
                }
                else if (gestureMode == 3 && gestureRow >= 0)
                {
                    Benefit row = benefitTabs[selectedBenefitTab].rows[gestureRow];
                    int windowW = Math.Max(38, listW - 92);
                    int max = Math.Max(0, row.rewards.Count * 38 - windowW);
                    row.rewardScrollX = Math.Max(0, Math.Min(max, gestureStartRewardScroll - totalX));
                }
                gestureLastX = GameCanvas.px;
                gestureLastY = GameCanvas.py;
            }
            if (!GameCanvas.isPointerJustRelease) return;
            if (gestureMode != 0)
            {
                // A gesture whose summed movement is at most 8 units counts as a tap. Because
                // gestureDistance adds up each frame's steps, moving away and back still counts as
                // a drag.
                if (gestureDistance <= 8)
                {
                    if (gestureMode == 1)
                    {
                        // A tab tap selects the tab and resets the row scroll. The index is
                        // content y / 35; for example, a tap 80 below top with tabScrollY 20 gives
                        // tab 2.
                        int index = (GameCanvas.py - top + tabScrollY) / 35;
                        if (index >= 0 && index < benefitTabs.Count) { ShowBenefitTab(index); benefitScrollY = 0; }
                    }
                    else if (gestureMode == 3 || gestureMode == 4)
                    {
                        if (gestureRow >= 0)
                        {
                            Benefit row = benefitTabs[selectedBenefitTab].rows[gestureRow];
                            int windowW = Math.Max(38, listW - 92);
                            int max = Math.Max(0, row.rewards.Count * 38 - windowW);
                            int rowTop = top + gestureRow * 58 - benefitScrollY;
                            // The arrow boxes at each end of the strip move the row by half the
                            // window, at least one 38-unit slot, clamped to 0..max.
                            if (GameCanvas.isPointerHoldIn(listX + 1, rowTop + 28, 14, 22)) row.rewardScrollX = Math.Max(0, row.rewardScrollX - Math.Max(38, windowW / 2));
                            else if (GameCanvas.isPointerHoldIn(listX + listW - 80, rowTop + 28, 14, 22)) row.rewardScrollX = Math.Min(max, row.rewardScrollX + Math.Max(38, windowW / 2));
                            else
                            {
                                int rewardY = (GameCanvas.py - top + benefitScrollY) % 58;
                                // A tap on the strip maps to reward (px - (listX + 3) +
                                // rewardScrollX) / 38. For example, a tap 90 right of listX + 3
                                // with scroll 38 gives 128 / 38 = reward 3. A tap in the row's top
                                // 19 units gives -1 and opens nothing.
                                int index = rewardY >= 19 ? (GameCanvas.px - (listX + 3) + row.rewardScrollX) / 38 : -1;
                                if (index >= 0 && index < row.rewards.Count)
                                {
                                    Reward reward = row.rewards[index];
                                    FeaturePanels.ShowRewardDetail(reward.item, reward.info, reward.content);
                                }
                            }
                        }
                    }
                }
                // Ending any gesture, tap or drag, clears the pointer events and returns, so the
                // click code below does not run as well.
                gestureMode = 0; gestureRow = -1;
                GameCanvas.clearAllPointerEvent();
                return;
            }
            // Without a gesture (while loading, with no tabs, or after a press outside the gesture
            // areas), only a completed click is handled. Each row's arrows and claim button are
            // tested, and a claim is sent only for an unclaimed row.
            if (!GameCanvas.isPointerClick) return;
            if (GameCanvas.isPointerHoldIn(x + bw - 31, y + 6, 23, 23)) benefitOpen = false;
            else if (!benefitLoading && benefitTabs.Count > 0 && GameCanvas.py >= top && GameCanvas.py < top + viewH)
            {
                BenefitTab tab = benefitTabs[selectedBenefitTab];
                for (int i = 0; i < tab.rows.Count; i++)
                {
                    int ry = top + i * 58 - benefitScrollY;
                    Benefit row = tab.rows[i];
                    int windowW = Math.Max(38, listW - 92);
                    int max = Math.Max(0, row.rewards.Count * 38 - windowW);
                    if (GameCanvas.isPointerHoldIn(listX + 1, ry + 28, 14, 22)) row.rewardScrollX = Math.Max(0, row.rewardScrollX - Math.Max(38, windowW / 2));
                    else if (GameCanvas.isPointerHoldIn(listX + listW - 80, ry + 28, 14, 22)) row.rewardScrollX = Math.Min(max, row.rewardScrollX + Math.Max(38, windowW / 2));
                    if (row.received == 0 && GameCanvas.isPointerHoldIn(listX + listW - 61, ry + 25, 52, 26)) ClaimBenefit(row.index);
                }
            }
            GameCanvas.clearAllPointerEvent();
        }

        /// <summary>
        /// Draws the benefit panel with the same layout numbers as UpdateBenefitUI, so changing a
        /// size or offset here means changing the matching hit test there. A loading or empty state
        /// stops after the frame and close button.
        /// </summary>
        public static void PaintBenefitUI(mGraphics g)
        {
            if (!benefitOpen) return;
            int bw = BenefitWidth(), bh = BenefitHeight();
            int x = (GameCanvas.w - bw) / 2, y = (GameCanvas.h - bh) / 2;
            g.setColor(0, 0.65f); g.fillRect(0, 0, GameCanvas.w, GameCanvas.h);
            ModUiStyle.SharedBackdrop(g, x, y, bw, bh);
            mFont.tahoma_7b_yellow.drawStringBorder(g, "PHÚC LỢI", x + bw / 2, y + 12, mFont.CENTER, mFont.tahoma_7_grey);
            ModUiStyle.Close(g, x + bw - 31, y + 6);
            if (benefitLoading) { mFont.tahoma_7b_white.drawString(g, "Đang tải dữ liệu từ máy chủ...", x + bw / 2, y + bh / 2, mFont.CENTER); return; }
            if (benefitTabs.Count == 0) { mFont.tahoma_7b_white.drawString(g, "Chưa có dữ liệu Phúc lợi", x + bw / 2, y + bh / 2, mFont.CENTER); return; }
            // Guards against a tab index left over from a larger earlier list.
            if (selectedBenefitTab >= benefitTabs.Count) selectedBenefitTab = 0;
            int leftW = Math.Max(105, bw / 4), top = y + 62, viewH = bh - 72;
            BenefitTab tab = benefitTabs[selectedBenefitTab];
            g.setColor(0x593a16); g.fillRect(x + 8, y + 57, leftW - 12, bh - 65);
            g.setClip(x + 10, top, leftW - 16, viewH);
            for (int i = 0; i < benefitTabs.Count; i++)
            {
                int ry = top + i * 35 - tabScrollY;
                g.setColor(i == selectedBenefitTab ? 0xee9915 : 0xcaba8f); g.fillRect(x + 12, ry, leftW - 20, 31);
                g.setColor(0xad7641); g.drawRect(x + 12, ry, leftW - 20, 31);
                // A long name loses one character at a time until it fits, but never below 3
                // characters for tabs and 4 for rows. ".." is added when anything was cut.
                string title = benefitTabs[i].name;
                while (title.Length > 3 && mFont.tahoma_7b_dark.getWidthExactOf(title) > leftW - 28) title = title.Substring(0, title.Length - 1);
                if (title != benefitTabs[i].name) title = title + "..";
                mFont.tahoma_7b_dark.drawString(g, title, x + 12 + (leftW - 20) / 2, ry + 10, mFont.CENTER);
            }
            g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
            int listX = x + leftW + 8;
            int listW = bw - leftW - 20;
            g.setClip(listX, top, listW, viewH);
            for (int i = 0; i < tab.rows.Count; i++)
            {
                Benefit row = tab.rows[i];
                int ry = top + i * 58 - benefitScrollY;
                // Rows wholly outside the view are skipped. Each row is 54 tall in a 58-unit
                // pitch.
                if (ry + 54 < top || ry > top + viewH) continue;
                g.setColor(0x131c28, (float)0.76); g.fillRect(listX, ry, listW, 54);
                g.setColor(0xd4b369); g.drawRect(listX, ry, listW, 54);
                string name = row.name;
                while (name.Length > 4 && mFont.tahoma_7b_white.getWidthExactOf(name) > listW - 74) name = name.Substring(0, name.Length - 1);
                if (name != row.name) name = name + "..";
                mFont.tahoma_7b_white.drawString(g, name, listX + 6, ry + 3, mFont.LEFT);
                int rwStart = listX + 20, rwWidth = Math.Max(38, listW - 92);
                // The reward strip is clipped to both the row's lower part and the list view, so
                // sideways-scrolled rewards and half-visible rows do not draw outside. The list
                // clip is restored after the strip.
                int clipTop = Math.Max(top, ry + 18), clipBottom = Math.Min(top + viewH, ry + 53);
                if (clipBottom > clipTop) g.setClip(rwStart - 17, clipTop, rwWidth, clipBottom - clipTop);
                for (int rm = 0; rm < row.rewards.Count; rm++)
                {
                    Reward reward = row.rewards[rm];
                    int rwx = rwStart + rm * 38 - row.rewardScrollX;
                    ModUiStyle.InventorySlotBackground(g, rwx - 15, ry + 20, 31, false);
                    SmallImage.drawSmallImage(g, reward.icon, rwx, ry + 35, 0, mGraphics.VCENTER | mGraphics.HCENTER);
                    mFont.tahoma_7b_yellow.drawStringBorder(g, "x" + reward.quantity, rwx, ry + 42, mFont.CENTER, mFont.tahoma_7_grey);
                }
                g.setClip(listX, top, listW, viewH);
                // Each arrow appears only when there is more to scroll in its direction, using the
                // same max as the update code.
                if (row.rewardScrollX > 0)
                    mFont.tahoma_7b_yellow.drawString(g, "<", listX + 7, ry + 34, mFont.CENTER);
                if (row.rewardScrollX < Math.Max(0, row.rewards.Count * 38 - rwWidth))
                    mFont.tahoma_7b_yellow.drawString(g, ">", listX + listW - 73, ry + 34, mFont.CENTER);
                mFont.tahoma_7_white.drawString(g, row.current + "/" + row.need, listX + listW - 36, ry + 4, mFont.CENTER);
                // Once received is nonzero the claim button is drawn greyer with a different
                // label, and clicks on it are ignored.
                g.setColor(row.received != 0 ? 0xc0c0c0 : 0xf2f2f2); g.fillRect(listX + listW - 61, ry + 25, 52, 26);
                g.setColor(0x808080); g.drawRect(listX + listW - 61, ry + 25, 52, 26);
                mFont.tahoma_7b_dark.drawString(g, row.received != 0 ? "Đã nhận" : "Nhận", listX + listW - 35, ry + 33, mFont.CENTER);
            }
            g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
            if (tab.rows.Count == 0) mFont.tahoma_7_white.drawString(g, "Chưa có phần thưởng trong mục này", listX + listW / 2, y + bh / 2, mFont.CENTER);
            FeaturePanels.PaintRewardDetail(g);
        }

        /// <summary>
        /// Sends the row's server index. No local data changes, so the row shows as unclaimed until
        /// new benefit data is read.
        /// </summary>
        public static void ClaimBenefit(int index) { Send(Cmd.BENEFIT_CLAIM, w => w.writeInt(index)); }

        public static bool IsSpinOpen() { return spinOpen; }

        /// <summary>
        /// Totals one item id across the bag by adding the quantity of every matching non-empty
        /// stack. Returns 0 when there is no bag, and uses long so large stacks cannot overflow.
        /// </summary>
        private static long SpinKeyCount(int id)
        {
            long count = 0;
            Item[] bag = Char.myCharz().arrItemBag;
            if (bag == null) return 0;
            foreach (Item item in bag)
                if (item != null && item.template != null && item.template.id == id && item.quantity > 0) count += item.quantity;
            return count;
        }

        /// <summary>
        /// While a spin is pending or animating, a chat message containing the reward text is held
        /// back instead of shown, and true tells the caller it was taken. Only one message is kept;
        /// a later one replaces the earlier. ShowDelayedSpinMessage shows it when the animation
        /// stops, when a result has no winner, or when the wait times out.
        /// </summary>
        public static bool TryDelaySpinMessage(int avatar, string message)
        {
            if (!(spinPending || spinAnimating) || message == null || !message.Contains("Nhận được")) return false;
            delayedSpinAvatar = avatar; delayedSpinMessage = message; return true;
        }

        /// <summary>
        /// Only while a spin is pending, recognises three kinds of failure message by fixed text,
        /// cancels the spin and shows a notice. For missing keys, the notice is rebuilt from the
        /// requested count and the bag count of the key Spin chose. Any other message returns false
        /// so the caller handles it.
        /// </summary>
        public static bool HandleSpinNotice(string message)
        {
            if (!spinPending || message == null) return false;
            bool missingKeys = message.Contains("để quay") && message.Contains("Hiện có");
            if (!missingKeys && !message.Contains("Hành trang cần ít nhất") && !message.Contains("Số lượt quay không hợp lệ")) return false;
            spinPending = false; spinAnimating = false; spinTarget = -1;
            spinNotice = missingKeys
                ? "Bạn không đủ chìa khóa, cần " + spinRequestedCount + " chìa, hiện có: " + SpinKeyCount(spinPendingKeyId) + " chìa."
                : message;
            GameScr.info1.addInfo(spinNotice, 0); return true;
        }

        /// <summary>
        /// Shows the held reward message as a large chat popup under a placeholder Npc that only
        /// carries the saved avatar, with a close command centred near the bottom. The stored
        /// message is then cleared so it shows only once.
        /// </summary>
        private static void ShowDelayedSpinMessage()
        {
            if (string.IsNullOrEmpty(delayedSpinMessage)) return;
            Npc npc = new Npc(-1, 0, 0, 0, 0, 0) { avatar = delayedSpinAvatar };
            ChatPopup.addBigMessage(delayedSpinMessage, 100000, npc);
            ChatPopup.serverChatPopUp.cmdMsg1 = new Command(mResources.CLOSE, ChatPopup.serverChatPopUp, 1001, null) { x = GameCanvas.w / 2 - 35, y = GameCanvas.h - 35 };
            delayedSpinMessage = null; delayedSpinAvatar = -1;
        }

        /// <summary>
        /// Handles one frame of the spin panel: result timeout, detail popup, highlight animation,
        /// milestone scrolling, then click handling on release.
        /// </summary>
        public static void UpdateSpinUI()
        {
            if (!spinOpen) return;
            // If no result arrives within 10 seconds, the pending spin is dropped and the panel
            // returns to loading, which blocks Spin until the next ReadSpin. Any held reward
            // message is shown at this point.
            if (spinPending && mSystem.currentTimeMillis() - spinRequestedAt > 10000)
            {
                spinPending = false; spinLoading = true;
                spinNotice = "Chưa nhận được kết quả. Hãy mở lại vòng quay để kiểm tra trước khi quay tiếp.";
                ShowDelayedSpinMessage();
            }
            if (FeaturePanels.HasRewardDetail()) { FeaturePanels.UpdateRewardDetail(); return; }
            if (spinAnimating)
            {
                long now = mSystem.currentTimeMillis();
                if (now - spinLastStep >= spinDelay)
                {
                    // The highlight moves one slot around the 14-slot ring per step. Steps start
                    // 45 ms apart; after 850 ms each step adds 12 ms, up to 190. With a winner,
                    // the animation stops when the highlight lands on spinTarget after 1.5 s;
                    // without one, it stops after 3.5 s. The held message is shown on the frame it
                    // stops.
                    spinHighlight = (spinHighlight + 1) % 14; spinLastStep = now;
                    if (now - spinStartedAt > 850) spinDelay = Math.Min(190, spinDelay + 12);
                    if (spinTarget >= 0 && now - spinStartedAt > 1500 && spinHighlight == spinTarget) spinAnimating = false;
                    if (spinTarget < 0 && now - spinStartedAt > 3500) spinAnimating = false;
                    if (!spinAnimating) ShowDelayedSpinMessage();
                }
            }
            int bw = BenefitWidth(), bh = BenefitHeight(), x = (GameCanvas.w - bw) / 2, y = (GameCanvas.h - bh) / 2;
            int milestoneW = Math.Max(112, bw * 30 / 100), top = y + 48, milestoneH = bh - 58;
            if (GameCanvas.pXYScrollMouse != 0)
            {
                // Milestone rows are 78 tall under a 22-unit header, so max scroll = count * 78 -
                // (milestoneH - 22), floored at 0. For example, 6 rows in a 300-tall column give
                // 468 - 278 = 190.
                int max = Math.Max(0, milestones.Count * 78 - (milestoneH - 22));
                if (GameCanvas.isMouseFocus(x + 8, top, milestoneW - 12, milestoneH)) spinMilestoneScroll = Math.Max(0, Math.Min(max, spinMilestoneScroll - GameCanvas.pXYScrollMouse * 12));
                GameCanvas.pXYScrollMouse = 0;
            }
            // A drag starts only on a fresh press inside the milestone column. It follows the
            // pointer by the change since the last frame and ends with the release below.
            if (!spinDragging && GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && GameCanvas.isPointerHoldIn(x + 8, top, milestoneW - 12, milestoneH))
            { spinDragging = true; spinLastY = GameCanvas.py; GameCanvas.isPointerJustDown = false; }
            if (spinDragging && GameCanvas.isPointerDown)
            {
                int dy = GameCanvas.py - spinLastY; int max = Math.Max(0, milestones.Count * 78 - (milestoneH - 22));
                spinMilestoneScroll = Math.Max(0, Math.Min(max, spinMilestoneScroll - dy)); spinLastY = GameCanvas.py;
            }
            if (!GameCanvas.isPointerJustRelease) return;
            spinDragging = false;
            // A release that is not a click only ends the drag. Clicks are tested in this order:
            // the close box, the three spin buttons under the wheel centre, milestone icons and
            // claim buttons, then wheel slots.
            if (!GameCanvas.isPointerClick) { GameCanvas.clearAllPointerEvent(); return; }
            if (GameCanvas.isPointerHoldIn(x + bw - 31, y + 6, 23, 23)) spinOpen = false;
            else if (GameCanvas.isPointerHoldIn(x + milestoneW + ((bw - milestoneW) / 2) - 83, top + milestoneH / 2 + 7, 50, 24)) Spin(1);
            else if (GameCanvas.isPointerHoldIn(x + milestoneW + ((bw - milestoneW) / 2) - 25, top + milestoneH / 2 + 7, 50, 24)) Spin(10);
            else if (GameCanvas.isPointerHoldIn(x + milestoneW + ((bw - milestoneW) / 2) + 33, top + milestoneH / 2 + 7, 50, 24)) Spin(100);
            else
            {
                // Only rows that can be on screen are tested: first = (scroll - 78) / 78, and last
                // rounds the bottom up. For example, scroll 100 with a 200 view gives rows 0 to 3.
                // Each hit also requires the pointer to be inside the visible list, so clipped
                // parts of a row cannot be clicked.
                int first = Math.Max(0, (spinMilestoneScroll - 78) / 78), last = Math.Min(milestones.Count, (spinMilestoneScroll + milestoneH - 22 + 77) / 78);
                for (int i = first; i < last; i++)
                {
                    int ry = top + 22 + i * 78 - spinMilestoneScroll;
                    if (GameCanvas.isPointerHoldIn(x + 20, ry + 8, 28, 30) && GameCanvas.isPointerHoldIn(x + 8, top + 22, milestoneW - 12, milestoneH - 22))
                    {
                        Milestone m = milestones[i]; FeaturePanels.ShowRewardDetail(m.item, m.info, m.content); GameCanvas.clearAllPointerEvent(); return;
                    }
                    else if (GameCanvas.isPointerHoldIn(x + 19, ry + 51, milestoneW - 34, 20) && GameCanvas.isPointerHoldIn(x + 8, top + 22, milestoneW - 12, milestoneH - 22) && milestones[i].received == 0)
                        ClaimMilestone(milestones[i].index);
                }
                int ox = x + milestoneW + 8, ow = bw - milestoneW - 20;
                for (int i = 0; i < spinItems.Count && i < 14; i++)
                {
                    int sx, sy;
                    GetSpinSlot(i, ox, top, ow, milestoneH, out sx, out sy);
                    if (GameCanvas.isPointerHoldIn(sx - 15, sy - 16, 30, 36)) { Reward r = spinItems[i]; FeaturePanels.ShowRewardDetail(r.item, r.info, r.content); break; }
                }
            }
            GameCanvas.clearAllPointerEvent();
        }

        /// <summary>
        /// Places 14 wheel slots on the border of a rectangle inset 21 from the sides and 25 from
        /// top and bottom, going clockwise from the top-left. Slots 0-4 run along the top left to
        /// right, 5-6 down the right side at thirds, 7-11 along the bottom right to left, and 12-13
        /// up the left side. Corners belong to slots 0, 4, 7 and 11, so stepping the index by one
        /// walks the ring as the animation expects.
        /// </summary>
        private static void GetSpinSlot(int index, int x, int y, int w, int h, out int sx, out int sy)
        {
            int left = x + 21, right = x + w - 21, top = y + 25, bottom = y + h - 25;
            if (index < 5) { sx = left + index * (right - left) / 4; sy = top; }
            else if (index < 7) { sx = right; sy = top + (index - 4) * (bottom - top) / 3; }
            else if (index < 12) { sx = right - (index - 7) * (right - left) / 4; sy = bottom; }
            else { sx = left; sy = bottom - (index - 11) * (bottom - top) / 3; }
        }

        /// <summary>
        /// Cached wheel background texture, rebuilt only when the width, height or zoom changes.
        /// The old texture is destroyed before a new one is made.
        /// </summary>
        private static Image spinBackdrop; private static int spinBackdropW, spinBackdropH, spinBackdropZoom;
        private static Image SpinBackdrop(int w, int h)
        {
            int zoom = mGraphics.zoomLevel;
            if (spinBackdrop != null && spinBackdropW == w && spinBackdropH == h && spinBackdropZoom == zoom) return spinBackdrop;
            if (spinBackdrop != null) UnityEngine.Object.Destroy(spinBackdrop.texture);
            spinBackdropW = w; spinBackdropH = h; spinBackdropZoom = zoom;
            spinBackdrop = Image.createImage(w * zoom, h * zoom);
            // Pixels are computed at full device resolution (size times zoom), and each pixel
            // centre is converted back to canvas units so the pattern keeps its shape at any zoom.
            Color[] pixels = new Color[w * h * zoom * zoom];
            // Drawn per pixel: a radial gradient from the centre, two thin rings at outer and 0.83
            // of outer, faint lines through the centre, and 16 short gold spokes between 0.86 and
            // 0.98 of outer where sin(8 * angle) is near zero. outer is 42% of the smaller side;
            // for example, 84 for an area 200 high.
            float outer = Math.Min(w, h) * 0.42f;
            for (int row = 0; row < h * zoom; row++)
            {
                for (int col = 0; col < w * zoom; col++)
                {
                    float dx = (col + 0.5f) / zoom - w * 0.5f;
                    float dy = (row + 0.5f) / zoom - h * 0.5f;
                    float distance = Mathf.Sqrt(dx * dx + dy * dy);
                    float shade = Mathf.Clamp01(1f - distance / (outer * 1.4f));
                    Color color = Color.Lerp(new Color(0.025f, 0.045f, 0.09f), new Color(0.16f, 0.09f, 0.28f), shade);
                    if (Mathf.Abs(distance - outer) < 0.7f || Mathf.Abs(distance - outer * 0.83f) < 0.45f)
                        color = new Color(0.48f, 0.34f, 0.15f);
                    if (Mathf.Abs(dx) < 0.5f || Mathf.Abs(dy) < 0.5f)
                        color = Color.Lerp(color, new Color(0.30f, 0.24f, 0.48f), 0.20f);
                    float spoke = Mathf.Abs(Mathf.Sin(Mathf.Atan2(dy, dx) * 8f));
                    if (distance > outer * 0.86f && distance < outer * 0.98f && spoke < 0.04f)
                        color = new Color(0.83f, 0.63f, 0.27f);
                    pixels[row * w * zoom + col] = color;
                }
            }
            spinBackdrop.texture.SetPixels(pixels); Image.setTextureQuality(spinBackdrop.texture);
            spinBackdrop.texture.Apply(); return spinBackdrop;
        }

        /// <summary>
        /// Ornate frame for milestone rows, their icons and wheel slots. It draws two nested boxes,
        /// a rim that is brighter when active, an inner line in the accent colour, an L-shaped mark
        /// in each corner, and short bars at the top and bottom centre.
        /// </summary>
        private static void WheelFrame(mGraphics g, int x, int y, int w, int h, int accent, bool active)
        {
            ModUiStyle.Box(g, x, y, w, h, 0x080d18, 0x4e260d);
            ModUiStyle.Box(g, x + 1, y + 1, w - 2, h - 2, 0x0d192a, 0xb67517);
            g.setColor(active ? 0xffe9a0 : 0xe5b34a); g.drawRect(x + 3, y + 3, w - 6, h - 6);
            g.setColor(accent); g.drawRect(x + 5, y + 5, w - 10, h - 10);
            g.setColor(0xfff0b0);
            for (int corner = 0; corner < 4; corner++)
            {
                // For each corner, hx and vx are +1 or -1, so both arms and the dot point inward
                // from that corner.
                int cx = corner % 2 == 0 ? x + 2 : x + w - 3;
                int cy = corner < 2 ? y + 2 : y + h - 3;
                int hx = corner % 2 == 0 ? 1 : -1, vx = corner < 2 ? 1 : -1;
                g.fillRect(hx > 0 ? cx : cx - 6, cy, 7, 2);
                g.fillRect(cx, vx > 0 ? cy : cy - 6, 2, 7);
                g.fillRect(cx + hx * 3, cy + vx * 3, 2, 2);
            }
            g.setColor(active ? 0xffc541 : 0x8c5719);
            g.fillRect(x + w / 2 - 3, y, 6, 2); g.fillRect(x + w / 2 - 3, y + h - 2, 6, 2);
        }

        /// <summary>
        /// Draws the spin panel with the same layout as UpdateSpinUI. The milestone column is on
        /// the left; the wheel area to its right holds the slots from GetSpinSlot and a centre box
        /// with points, key count, three spin buttons and up to two lines of notice.
        /// </summary>
        public static void PaintSpinUI(mGraphics g)
        {
            if (!spinOpen) return;
            int bw = BenefitWidth(), bh = BenefitHeight(), x = (GameCanvas.w - bw) / 2, y = (GameCanvas.h - bh) / 2;
            int milestoneW = Math.Max(112, bw * 30 / 100), top = y + 48, milestoneH = bh - 58;
            g.setColor(0, (float)0.65); g.fillRect(0, 0, GameCanvas.w, GameCanvas.h);
            ModUiStyle.SharedBackdrop(g, x, y, bw, bh);
            mFont.tahoma_7b_yellow.drawStringBorder(g, "VÒNG QUAY NHÂN PHẨM", x + milestoneW + (bw - milestoneW) / 2, y + 12, mFont.CENTER, mFont.tahoma_7_grey);
            ModUiStyle.Close(g, x + bw - 31, y + 6);
            if (spinLoading) { mFont.tahoma_7b_white.drawString(g, "Đang tải vòng quay...", x + bw / 2, y + bh / 2, mFont.CENTER); return; }
            ModUiStyle.Box(g, x + 10, top, milestoneW - 16, 20, 0x720d0d, 0xffd66a);
            mFont.tahoma_7b_yellow.drawStringBorder(g, "MỐC THƯỞNG", x + milestoneW / 2, top + 5, mFont.CENTER, mFont.tahoma_7_grey);
            g.setClip(x + 9, top + 22, milestoneW - 14, milestoneH - 22);
            int first = Math.Max(0, (spinMilestoneScroll - 78) / 78);
            int last = Math.Min(milestones.Count, (spinMilestoneScroll + milestoneH - 22 + 77) / 78);
            for (int i = first; i < last; i++)
            {
                Milestone m = milestones[i];
                int ry = top + 22 + i * 78 - spinMilestoneScroll;
                // A milestone is done once received is nonzero, and ready when it is not done and
                // spinPoints has reached need. These two flags pick the colours and the button
                // label.
                bool done = m.received != 0, ready = !done && spinPoints >= m.need;
                int rowX = x + 13, rowW = milestoneW - 22;
                int rowAccent = done ? 0x36e7c4 : ready ? 0xffd477 : i % 2 == 0 ? 0x37d4ff : 0xcb7fff;
                WheelFrame(g, rowX, ry + 2, rowW, 72, rowAccent, true);
                g.setColor(i % 2 == 0 ? 0x102a42 : 0x29183e); g.fillRect(rowX + 7, ry + 9, rowW - 14, 32);
                g.setColor(rowAccent); g.fillRect(rowX + 9, ry + 7, rowW - 18, 1);
                g.setColor(rowAccent); g.fillRect(rowX + 1, ry + 3, 2, 70);
                WheelFrame(g, rowX + 7, ry + 9, 26, 27, rowAccent, false);
                if (m.icon >= 0) SmallImage.drawSmallImage(g, m.icon, rowX + 20, ry + 22, 0, mGraphics.VCENTER | mGraphics.HCENTER);
                mFont.tahoma_7b_yellow.drawString(g, NinjaUtil.getMoneys(m.need) + " điểm", rowX + 38, ry + 7, mFont.LEFT);
                mFont.tahoma_7_white.drawString(g, "x" + NinjaUtil.getMoneys(m.quantity), rowX + 38, ry + 21, mFont.LEFT);
                int barW = rowW - 14;
                // The progress fill is spinPoints / need of the bar width, clamped to 0..1, and
                // full when need is not positive. For example, a 100-wide bar with 30 of 120
                // points fills 25.
                int fill = m.need <= 0 ? barW : (int)(barW * Math.Min(1d, Math.Max(0d, (double)spinPoints / m.need)));
                g.setColor(0x080f1d); g.fillRect(rowX + 7, ry + 40, barW, 4);
                g.setColor(0x13bedd); g.fillRect(rowX + 7, ry + 40, fill, 5);
                g.setColor(0x82f3ff); g.fillRect(rowX + 7, ry + 40, fill, 1);
                g.setColor(0x42c2e1); g.drawRect(rowX + 7, ry + 39, barW, 6);
                ModUiStyle.Box(g, x + 19, ry + 51, milestoneW - 34, 20, done ? 0x075637 : ready ? 0x087d50 : 0x143f4b, rowAccent);
                g.setColor(done || ready ? 0x77ffd3 : 0x42d9ea); g.drawRect(x + 21, ry + 53, milestoneW - 38, 16);
                mFont.tahoma_7b_white.drawStringBorder(g, done ? "ĐÃ NHẬN" : ready ? "NHẬN QUÀ" : "Chưa đủ", x + milestoneW / 2, ry + 56, mFont.CENTER, mFont.tahoma_7_grey);
            }
            g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
            int ox = x + milestoneW + 8, ow = bw - milestoneW - 20;
            g.drawImage(SpinBackdrop(ow, milestoneH), ox, top, 0);
            // At most 14 slots are drawn, matching GetSpinSlot's ring.
            for (int i = 0; i < spinItems.Count && i < 14; i++)
            {
                Reward item = spinItems[i]; int sx, sy;
                GetSpinSlot(i, ox, top, ow, milestoneH, out sx, out sy);
                // During the animation the moving highlight is lit. Afterwards the winning slot
                // stays lit until Spin clears spinTarget.
                bool highlight = (spinAnimating && i == spinHighlight) || (!spinAnimating && spinTarget >= 0 && i == spinTarget);
                int[] slotAccent = { 0xf1a32e, 0x53cded, 0xbb65ff };
                WheelFrame(g, sx - 17, sy - 18, 34, 40, highlight ? 0xfff4a0 : slotAccent[i % 3], highlight);
                g.setColor(highlight ? 0xfff4b4 : 0x45587c); g.fillRect(sx - 11, sy - 12, 22, 1);
                if (highlight) { g.setColor(0x67e8e4); g.fillRect(sx - 17, sy - 18, 34, 1); g.fillRect(sx - 17, sy + 21, 34, 1); }
                SmallImage.drawSmallImage(g, item.icon, sx, sy, 0, mGraphics.VCENTER | mGraphics.HCENTER);
                mFont.tahoma_7b_yellow.drawStringBorder(g, "x" + item.quantity, sx, sy + 13, mFont.CENTER, mFont.tahoma_7_grey);
            }
            int cx = ox + ow / 2, cy = top + milestoneH / 2;
            ModUiStyle.Box(g, cx - 91, cy - 31, 182, 66, 0x310c0b, 0xe9b94e);
            mFont.tahoma_7b_yellow.drawStringBorder(g, spinPending ? "ĐANG XÁC NHẬN..." : spinAnimating ? "ĐANG QUAY..." : spinTarget >= 0 ? "ĐÃ TRÚNG" : "VÒNG QUAY NHÂN PHẨM", cx, cy - 23, mFont.CENTER, mFont.tahoma_7_grey);
            // The key count shown is for spinKeyId, not for the fallback key that Spin may pick.
            mFont.tahoma_7b_white.drawString(g, "Điểm: " + spinPoints + "  |  Chìa: " + SpinKeyCount(spinKeyId), cx, cy - 8, mFont.CENTER);
            string[] buttons = { "Quay x1", "Quay x10", "Quay x100" }; int[] bx = { cx - 83, cx - 25, cx + 33 }; int[] bc = { 0x074e86, 0xac6904, 0x8a1111 };
            for (int i = 0; i < 3; i++)
            {
                // The buttons are greyed while a spin is pending or animating, and Spin itself
                // refuses at those times.
                ModUiStyle.Box(g, bx[i], cy + 7, 50, 24, spinAnimating || spinPending ? 0x394359 : bc[i], spinAnimating || spinPending ? 0x607086 : 0xe8c978);
                mFont.tahoma_7b_yellow.drawString(g, buttons[i], bx[i] + 25, cy + 14, mFont.CENTER);
            }
            if (!string.IsNullOrEmpty(spinNotice))
            {
                string[] lines = mFont.tahoma_7.splitFontArray(spinNotice, Math.Max(100, ow - 70));
                for (int i = 0; i < Math.Min(2, lines.Length); i++) mFont.tahoma_7_white.drawStringBorder(g, lines[i], cx, cy + 39 + i * 12, mFont.CENTER, mFont.tahoma_7_grey);
            }
            FeaturePanels.PaintRewardDetail(g);
        }

        /// <summary>
        /// Parses one wheel message, chosen by its first unsigned byte. Type 0 replaces the slot
        /// list and key id, type 1 replaces the points and milestones, and any other value is a
        /// spin result. Every type clears the loading flag.
        /// </summary>
        public static void ReadSpin(Message msg)
        {
            int type = msg.reader().readUnsignedByte();
            if (type == 0)
            {
                msg.reader().readByte();
                // After a skipped byte, spinKeyId is the item id that Spin counts in the bag. The
                // next short is skipped.
                spinKeyId = msg.reader().readShort();
                msg.reader().readShort();
                spinItems.Clear();
                int count = msg.reader().readUnsignedByte();
                for (int i = 0; i < count; i++)
                {
                    msg.reader().readByte();
                    short itemId = msg.reader().readShort();
                    int qty = msg.reader().readInt();
                    string info = msg.reader().readUTF(), content = msg.reader().readUTF();
                    int optionCount = msg.reader().readUnsignedByte();
                    ItemOption[] options = new ItemOption[optionCount];
                    // Unlike the benefit parser, every option here is built without checking the
                    // option template table.
                    for (int o = 0; o < optionCount; o++) options[o] = new ItemOption(msg.reader().readUnsignedByte(), msg.reader().readInt());
                    ItemTemplate template = ItemTemplates.get(itemId);
                    // Slots with an unknown template are dropped, so index holds each kept slot's
                    // place in the server list.
                    if (template != null) spinItems.Add(new Reward { item = new Item { template = template, quantity = qty, itemOption = options }, icon = template.iconID, quantity = qty, name = template.name, info = info, content = content, index = i });
                }
            }
            else if (type == 1)
            {
                spinPoints = msg.reader().readInt();
                milestones.Clear();
                int count = msg.reader().readUnsignedByte();
                for (int i = 0; i < count; i++)
                {
                    // Milestone layout: received, item id, quantity, info, content, a skipped int,
                    // need, then the options. A milestone with an unknown item is still kept as a
                    // row.
                    int received = msg.reader().readInt();
                    short itemId = msg.reader().readShort();
                    int qty = msg.reader().readInt();
                    string info = msg.reader().readUTF(), content = msg.reader().readUTF();
                    msg.reader().readInt();
                    int need = msg.reader().readInt();
                    int optionCount = msg.reader().readUnsignedByte();
                    ItemOption[] options = new ItemOption[optionCount];
                    for (int o = 0; o < optionCount; o++) options[o] = new ItemOption(msg.reader().readUnsignedByte(), msg.reader().readInt());
                    ItemTemplate template = ItemTemplates.get(itemId);
                    milestones.Add(new Milestone { item = template == null ? null : new Item { template = template, quantity = qty, itemOption = options }, info = info, content = content, index = i, need = need, received = received, icon = template == null ? (short)-1 : template.iconID, quantity = qty, name = template == null ? "Item " + itemId : template.name });
                }
            }
            else
            {
                // Any other type is a spin result. The first entry with a nonzero id becomes the
                // winning slot, found among the kept slots by its server place.
                int count = msg.reader().readUnsignedByte(); spinTarget = -1;
                // Every id is read so the whole message is consumed, even after the winner is
                // found. If the winning place belongs to a dropped slot, FindIndex gives -1.
                for (int i = 0; i < count; i++)
                {
                    int id = msg.reader().readInt();
                    if (id != 0 && spinTarget < 0) spinTarget = spinItems.FindIndex(slot => slot.index == i);
                }
            }
            // Only a result that answers a pending spin starts the animation. A result with no
            // nonzero entry ends the pending state without animating and shows a held-back reward
            // message at once.
            if (type == 2 && spinPending)
            {
                spinPending = false;
                if (spinTarget >= 0)
                {
                    spinAnimating = true; spinDelay = 45; spinHighlight = 0;
                    spinStartedAt = spinLastStep = mSystem.currentTimeMillis();
                    // The notice uses the requested count and the current bag count of the key
                    // actually used for this spin.
                    spinNotice = "Đã dùng " + spinRequestedCount + " chìa, còn lại " + SpinKeyCount(spinPendingKeyId) + " chìa.";
                    GameScr.info1.addInfo(spinNotice, 0);
                }
                else ShowDelayedSpinMessage();
            }
            spinLoading = false;
            if (spinOpen) ShowSpinMenu();
        }

        /// <summary>
        /// These three only mark the spin panel open. They send no request and do not clear the
        /// loading state.
        /// </summary>
        public static void ShowSpinMenu() { spinOpen = true; }
        public static void ShowMilestones() { spinOpen = true; }
        public static void ShowSpinItems() { spinOpen = true; }
        /// <summary>
        /// Starts a spin of 1, 10 or 100 keys. Nothing happens while loading, pending or animating,
        /// before a key id is known, or for any other count.
        /// </summary>
        public static void Spin(int count)
        {
            if (spinLoading || spinPending || spinAnimating || spinKeyId < 0 || (count != 1 && count != 10 && count != 100)) return;
            int keyId = spinKeyId; long current = SpinKeyCount(keyId);
            // If the wheel's own key runs short, item id 1778 is used instead when the bag holds
            // enough of it. Otherwise the shortage notice reports the first key's count.
            if (current < count && keyId != 1778 && SpinKeyCount(1778) >= count) { keyId = 1778; current = SpinKeyCount(keyId); }
            // The previous winner and any held message are cleared before the keys are checked, so
            // a refused spin also removes the old highlight.
            spinTarget = -1; delayedSpinMessage = null; delayedSpinAvatar = -1;
            if (current < count)
            {
                spinNotice = "Bạn không đủ chìa khóa, cần " + count + " chìa, hiện có: " + current + " chìa.";
                GameScr.info1.addInfo(spinNotice, 0); return;
            }
            // The timeout in UpdateSpinUI counts from spinRequestedAt. The payload is mode byte 1
            // plus the count; ClaimMilestone sends the same command with mode 0 and a milestone
            // index.
            spinPending = true; spinRequestedCount = count; spinPendingKeyId = keyId; spinRequestedAt = mSystem.currentTimeMillis();
            spinNotice = "Đang xác nhận lượt quay...";
            Send(Cmd.SPIN, w => { w.writeByte(1); w.writeInt(count); });
        }
        public static void ClaimMilestone(int index) { Send(Cmd.SPIN, w => { w.writeByte(0); w.writeInt(index); }); }

        /// <summary>
        /// Builds a message for the command, lets the optional callback write the payload, sends it
        /// through the session, then calls cleanup on it.
        /// </summary>
        private static void Send(int command, Action<myWriter> write = null)
        {
            Message msg = new Message(command);
            if (write != null) write(msg.writer());
            Session_ME.gI().sendMessage(msg);
            msg.cleanup();
        }
    }
}
