/*
 * Runs three overlay panels (a four-by-two main menu grid, a tabbed benefit list and a spin wheel
 * with reward milestones) and a news list, all kept in static fields shared by every method.
 * Request methods send commands through Send. Read methods parse the server replies into the
 * shared lists, and each panel's Update method handles taps, drags and the mouse wheel against the
 * same layout numbers its Paint method draws with. Opening one panel clears the open flags of the
 * others. A spin runs in three stages: Spin marks a request as pending, a type-2 ReadSpin reply
 * starts the highlight animation, and UpdateSpinUI steps it until it lands. Reward messages that
 * arrive meanwhile are held by TryDelaySpinMessage and shown when the wheel stops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game1 {
    public static class ServerFeatureUI {
        /// <summary>
        /// Rebuilt from scratch on every benefit reply, so selectedBenefitTab and every row index
        /// point into whichever list came last.
        /// </summary>
        static readonly List<BenefitTab> benefitTabs = new List<BenefitTab>();
        static readonly List<Milestone> milestones = new List<Milestone>();
        /// <summary>
        /// Wheel slots in display order. Only the first 14 are drawn or clickable, because
        /// GetSpinSlot has 14 places.
        /// </summary>
        static readonly List<Reward> spinItems = new List<Reward>();
        /// <summary>
        /// spinKeyId stays -1 until a type-0 spin reply arrives, and Spin refuses to run while it
        /// is negative. spinPoints comes from a type-1 reply.
        /// </summary>
        static int spinKeyId = -1, spinMilestoneScroll, spinPoints;
        static bool spinOpen, spinLoading, spinDragging;
        static int spinLastY;
        /// <summary>
        /// spinPending lasts from the spin request until the type-2 result, a recognised refusal
        /// notice or the 10-second timeout. spinAnimating lasts while the highlight walks the
        /// slots.
        /// </summary>
        static bool spinAnimating, spinPending;
        static int spinPendingKeyId;
        static int spinRequestedCount;
        /// <summary>
        /// Millisecond timestamp of the last spin request, compared against 10000 in UpdateSpinUI.
        /// </summary>
        static long spinRequestedAt;
        /// <summary>
        /// spinHighlight is the lit slot, 0 to 13. spinDelay is the number of milliseconds between
        /// highlight steps and grows as the spin slows.
        /// </summary>
        static int spinHighlight, spinDelay;
        static long spinLastStep;
        static long spinStartedAt;
        /// <summary>
        /// delayedSpinMessage holds the last reward message that arrived during a spin, together
        /// with its avatar, until ShowDelayedSpinMessage shows it and clears it.
        /// </summary>
        static string spinNotice = "", delayedSpinMessage;
        /// <summary>
        /// spinTarget indexes spinItems (the display position, not the server slot), and is -1 when
        /// there is no result.
        /// </summary>
        static int spinTarget = -1, delayedSpinAvatar = -1;
        static bool mainMenuOpen;
        /// <summary>
        /// Paired by index with mainMenuActions and with the icon names in PaintMainMenu. The 8
        /// entries fill the 4 columns by 2 rows of the grid.
        /// </summary>
        static readonly string[] mainMenuLabels = new string[] { "Menu Auto", "Túi đồ", "Phúc lợi", "Bảng tin", "Vòng quay", "Sổ sưu tầm", "Khảm ngọc", "Dự đoán" };
        static readonly int[] mainMenuActions = new int[] { 9020, 9004, 9001, 9021, 9010, 9023, 9024, 9025 };
        static readonly short[] mainMenuItemIds = new short[] { 193, 457, 220, 381 };
        static readonly List<string> newsTitles = new List<string>();
        static readonly List<string> newsContents = new List<string>();
        static bool newsRequestedByUser;
        static bool benefitOpen, benefitLoading;
        static int selectedBenefitTab;
        static int benefitRowOffset;
        static bool benefitRequestedByUser;
        /// <summary>
        /// The gesture modes are 0 for none, 1 for dragging the tab column, 2 for scrolling the row
        /// list vertically, 3 for scrolling one row's reward strip sideways, and 4 for a press on a
        /// reward strip whose direction is not yet known. gestureDistance adds up the movement so a
        /// tap can be told from a drag.
        /// </summary>
        static int gestureMode, gestureStartX, gestureStartY, gestureLastX, gestureLastY, gestureRow = -1, gestureDistance;
        static int gestureStartBenefitScroll, gestureStartTabScroll, gestureStartRewardScroll;
        static int benefitScrollY, tabScrollY;
        /// <summary>
        /// Android-only touch tracking that mirrors the gesture fields above. It reads Unity
        /// touches directly and uses the same mode numbers.
        /// </summary>
        static bool nativeTouchActive, nativeTouchDragged;
        static int nativeTouchStartX, nativeTouchStartY, nativeTouchMode, nativeTouchRow = -1;
        static int nativeStartBenefitScroll, nativeStartTabScroll, nativeStartRewardScroll;
        static readonly PcMenuSafety menuSafety = new PcMenuSafety();

        /// <summary>
        /// index holds the slot's position in the server's list. A spin result refers to slots by
        /// that position.
        /// </summary>
        class Reward { public Item item; public short icon; public int quantity, index; public string name, info, content; }
        class Benefit {
            /// <summary>
            /// index is the row's position in the server's list for its tab, and is both the claim
            /// argument and part of the saved scroll key. A nonzero received means the reward has
            /// been claimed. rewardScrollX is the horizontal offset of the reward strip in pixels.
            /// </summary>
            public int index, tab, need, current, received, rewardScrollX;
            public string name;
            public List<Reward> rewards = new List<Reward>();
        }
        class BenefitTab {
            public int id;
            public string name, info;
            public List<Benefit> rows = new List<Benefit>();
        }
        class Milestone {
            public Item item;
            public string info, content;
            public int index, need, received, quantity;
            public string name;
            public short icon;
        }

        /// <summary>
        /// Returns true while a touch drag is in progress and on the release after a drag, which
        /// makes UpdateBenefitUI skip its pointer handling for that frame. Taps without movement
        /// return false, so the pointer path still sees them as clicks. On any other platform it
        /// does nothing and returns false.
        /// </summary>
        static bool UpdateNativeBenefitTouch(int x, int top, int leftW, int listX, int listW, int viewH) {
            if (Application.platform != RuntimePlatform.Android) return false;
            if (Input.touchCount <= 0) {
                // On release, gives back whether the touch had been dragged. A drag's release
                // clears the pointer events so it is not also read as a click.
                if (nativeTouchActive) { bool was = nativeTouchDragged; nativeTouchActive = false; nativeTouchDragged = false; nativeTouchMode = 0; nativeTouchRow = -1; if (was) { gestureMode = 0; gestureRow = -1; GameCanvas.clearAllPointerEvent(); } return was; }
                return false;
            }
            Touch t = Input.GetTouch(0);
            // Unity measures touch y upward from the bottom of the screen. It is flipped to
            // top-down, divided by the zoom level into game units, and shifted by the on-screen
            // keyboard offset.
            int rawX = (int)(t.position.x / mGraphics.zoomLevel);
            int rawY = (int)((Screen.height - t.position.y) / mGraphics.zoomLevel) + mGraphics.addYWhenOpenKeyBoard;
            // A new gesture starts on Began, or on the first touch seen since the last one ended.
            // The scroll values are saved so dragging works from the total displacement.
            if (!nativeTouchActive || t.phase == TouchPhase.Began) {
                nativeTouchActive = true; nativeTouchDragged = false; nativeTouchMode = 0; nativeTouchRow = -1;
                nativeTouchStartX = rawX; nativeTouchStartY = rawY;
                nativeStartBenefitScroll = benefitScrollY; nativeStartTabScroll = tabScrollY; nativeStartRewardScroll = 0;
                if (rawX >= x + 10 && rawX <= x + leftW - 6 && rawY >= top && rawY <= top + viewH) nativeTouchMode = 1;
                else if (benefitTabs.Count > 0 && rawX >= listX && rawX <= listX + listW - 68 && rawY >= top && rawY <= top + viewH) {
                    // Row under the finger: for example, with rawY - top = 100 and benefitScrollY
                    // = 30, 130 / 58 gives row 2. Every row takes 58 pixels.
                    nativeTouchMode = 4; nativeTouchRow = (rawY - top + benefitScrollY) / 58;
                    if (nativeTouchRow >= 0 && nativeTouchRow < benefitTabs[selectedBenefitTab].rows.Count) nativeStartRewardScroll = benefitTabs[selectedBenefitTab].rows[nativeTouchRow].rewardScrollX;
                }
            }
            int dx = rawX - nativeTouchStartX, dy = rawY - nativeTouchStartY;
            // Movement counts as a drag once the horizontal plus vertical travel passes 5 pixels.
            // A row press then becomes a sideways reward-strip scroll (3) if the motion was mostly
            // horizontal, or a list scroll (2) otherwise.
            if (!nativeTouchDragged && Math.Abs(dx) + Math.Abs(dy) > 5) {
                nativeTouchDragged = true;
                if (nativeTouchMode == 4) nativeTouchMode = Math.Abs(dx) > Math.Abs(dy) ? 3 : 2;
            }
            if (nativeTouchDragged) {
                // The tab column scrolls between 0 and content minus view. For example, 10 tabs ×
                // 35 = 350 with viewH 200 allows 0 to 150.
                if (nativeTouchMode == 1) { int m = Math.Max(0, benefitTabs.Count * 35 - viewH); tabScrollY = Math.Max(0, Math.Min(m, nativeStartTabScroll - dy)); }
                else if (nativeTouchMode == 2) { int m = Math.Max(0, benefitTabs[selectedBenefitTab].rows.Count * 58 - viewH); benefitScrollY = Math.Max(0, Math.Min(m, nativeStartBenefitScroll - dy)); }
                else if (nativeTouchMode == 3 && nativeTouchRow >= 0 && nativeTouchRow < benefitTabs[selectedBenefitTab].rows.Count) {
                    // Strip width is listW - 92, never less than one 38-pixel slot. For example, 6
                    // rewards × 38 = 228 in a view of 150 gives a maximum scroll of 78.
                    Benefit b = benefitTabs[selectedBenefitTab].rows[nativeTouchRow]; int viewW = Math.Max(38, listW - 92), m = Math.Max(0, b.rewards.Count * 38 - viewW);
                    b.rewardScrollX = Math.Max(0, Math.Min(m, nativeStartRewardScroll - dx));
                }
                // Clears the ordinary gesture and pointer state on every frame of a drag, so
                // UpdateBenefitUI cannot also act on the same movement.
                gestureMode = 0; gestureRow = -1; GameCanvas.clearAllPointerEvent();
            }
            return nativeTouchDragged;
        }

        /// <summary>
        /// Builds a message for the command, lets the optional callback write its payload, sends it
        /// through the session, then cleans the message up.
        /// </summary>
        static void Send(int command, Action<myWriter> write = null) {
            Message msg = new Message(command);
            if (write != null) write(msg.writer());
            Session_ME.gI().sendMessage(msg);
            msg.cleanup();
        }

        public static void ClosePanels() {
            mainMenuOpen = false;
            benefitOpen = false;
            spinOpen = false;
            FeaturePanels.CloseRewardDetail();
        }

        /// <summary>
        /// Clearing the pointer events keeps the tap that opened the menu from landing on a menu
        /// cell.
        /// </summary>
        public static void OpenMainMenu() {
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
        /// Hands key handling to menuSafety together with the menu's open state, whether a modal
        /// input is open, and CloseMainMenu as the way to close it.
        /// </summary>
        public static bool RouteMainMenuKey(KeyCode key, bool down) {
            return menuSafety.RouteKey(key, down, mainMenuOpen, GameCanvas.IsModalInputOpen(), CloseMainMenu);
        }

        /// <summary>
        /// Clears key and pointer state as well as the flag, so the key or tap that closed the menu
        /// does not pass through to the game.
        /// </summary>
        public static void CloseMainMenu() { mainMenuOpen = false; GameCanvas.keyAsciiPress = 0; GameCanvas.clearKeyHold(); GameCanvas.clearKeyPressed(); GameCanvas.clearAllPointerEvent(); }
        public static void ReportMenuWorldError(Exception error) { menuSafety.ReportWorldError(error); }

        /// <summary>
        /// Gives menuSafety the normal painter, a fallback that resets the GUI matrix and colour
        /// and draws plain boxes, and the close callback. The finally block puts back the GUI
        /// matrix and colour even if painting throws.
        /// </summary>
        public static void PaintMainMenuSafe(mGraphics g) {
            Matrix4x4 oldMatrix = GUI.matrix;
            Color oldColor = GUI.color;
            try {
                menuSafety.Paint(() => PaintMainMenu(g), () => {
                    GUI.matrix = oldMatrix;
                    GUI.color = Color.white;
                    PaintPlainMainMenu(g);
                }, CloseMainMenu);
            } finally {
                GUI.matrix = oldMatrix;
                GUI.color = oldColor;
            }
        }

        /// <summary>
        /// Draws with Unity IMGUI boxes, which use screen pixels, so every game coordinate is
        /// multiplied by the zoom level. The labels and grid are the same as in the normal painter.
        /// </summary>
        static void PaintPlainMainMenu(mGraphics g) {
            GameCanvas.resetTrans(g);
            int x, y, w, h;
            ModUiStyle.MenuBounds(out x, out y, out w, out h);
            float zoom = mGraphics.zoomLevel;
            GUI.Box(new Rect(x * zoom, y * zoom, w * zoom, h * zoom), "MENU  (X / Esc)");
            GUI.Box(new Rect((x + w - 12) * zoom, (y - 12) * zoom, 22 * zoom, 22 * zoom), "X");
            // The same cell formula appears in UpdateMainMenu and PaintMainMenu. For example, with
            // w = 300, each cell is (300 - 28) / 4 = 68 pixels wide. Change all three together.
            int cellW = (w - 28) / 4, cellH = (h - 32) / 2;
            for (int i = 0; i < mainMenuLabels.Length; i++)
                GUI.Box(new Rect((x + 14 + (i % 4) * cellW) * zoom, (y + 16 + (i / 4) * cellH) * zoom,
                    (cellW - 4) * zoom, (cellH - 4) * zoom), mainMenuLabels[i]);
        }

        public static bool IsMainMenuOpen() { return mainMenuOpen; }
        public static void UpdateMainMenu() {
            // Acts only on the frame the pointer is released.
            if (!mainMenuOpen || !GameCanvas.isPointerJustRelease) return;
            int x, y, w, h; ModUiStyle.MenuBounds(out x, out y, out w, out h);
            // The close button is a 22-pixel square centred on the menu's top-right corner.
            if (GameCanvas.isPointerClick && GameCanvas.isPointerHoldIn(x + w - 12, y - 12, 22, 22)) mainMenuOpen = false;
            else if (GameCanvas.isPointerClick) {
                int cellW = (w - 28) / 4, cellH = (h - 32) / 2;
                for (int i = 0; i < mainMenuActions.Length; i++) {
                    // i % 4 gives the column and i / 4 the row, so entries 0 to 3 form the top row
                    // and 4 to 7 the bottom row.
                    int cx = x + 14 + (i % 4) * cellW, cy = y + 16 + (i / 4) * cellH;
                    // The menu is closed before the action runs, so an action that opens another
                    // panel is not left underneath the menu.
                    if (GameCanvas.isPointerHoldIn(cx, cy, cellW, cellH)) { mainMenuOpen = false; ModFunc.GI().perform(mainMenuActions[i], null); break; }
                }
            }
            // Clears the pointer even when nothing was hit, so releases over the menu never reach
            // the game.
            GameCanvas.clearAllPointerEvent();
        }
        public static void PaintMainMenu(mGraphics g) {
            if (!mainMenuOpen) return;
            int x, y, w, h; ModUiStyle.MenuBounds(out x, out y, out w, out h);
            ModUiStyle.SharedBackdrop(g, x, y, w, h);
            g.setColor(0xD5B66A); g.drawRect(x, y, w, h);
            g.setColor(0x26D4D3); g.drawRect(x + 2, y + 2, w - 4, h - 4);
            g.setColor(0x547B80); g.drawRect(x + 4, y + 4, w - 8, h - 8);
            ModUiStyle.Close(g, x + w - 12, y - 12);
            string[] icons = new string[] { "menu_auto", "tui_do", "phuc_loi", "bang_tin", "vong_quay", "so_suu_tam", "kham_ngoc", "du_doan" };
            int cellW = (w - 28) / 4, cellH = (h - 32) / 2;
            for (int i = 0; i < mainMenuActions.Length; i++) {
                int cx = x + 14 + (i % 4) * cellW, cy = y + 16 + (i / 4) * cellH, center = cx + cellW / 2;
                // The icon is capped at 62 pixels and fits inside the cell. The label sits at 63%
                // of the icon size plus 5; for example, an icon of 62 puts the label at cy + 44.
                int icon = Math.Min(62, Math.Min(cellW - 8, cellH - 6));
                int label = icon * 63 / 100; ModUiStyle.Icon(g, icons[i], center - icon / 2, cy + 2, icon);
                int labelY = cy + label + 5;
                mFont.tahoma_7b_white.drawString(g, mainMenuLabels[i], center, labelY, mFont.CENTER);
            }
        }

        /// <summary>
        /// The flag makes the reply open the news panel. A reply that comes without it only
        /// refreshes the stored lists.
        /// </summary>
        public static void RequestNews() { newsRequestedByUser = true; Send(Cmd.NEWS); }
        public static void RequestLaboratory() { }
        public static void RequestCollection() { Send(Cmd.COLLECTION, w => w.writeByte(0)); }
        public static void RequestGemInlay() { Send(Cmd.GEM, w => { w.writeByte(0); w.writeByte(0); }); }

        /// <summary>
        /// The first byte must be 1, or the reply is ignored and the old lists stay. Each entry has
        /// an int that is skipped, then a title and a content string, stored by index into two
        /// parallel lists.
        /// </summary>
        public static void ReadNews(Message msg) {
            if (msg.reader().readByte() != 1) return;
            newsTitles.Clear(); newsContents.Clear();
            int count = msg.reader().readUnsignedByte(); MyVector creator = new MyVector();
            for (int i = 0; i < count; i++) {
                msg.reader().readInt();
                string title = msg.reader().readUTF(), content = msg.reader().readUTF();
                newsTitles.Add(title); newsContents.Add(content);
                creator.addElement(new Command(title, ModFunc.GI(), 9030, i));
            }
            if (newsRequestedByUser) { newsRequestedByUser = false; FeaturePanels.OpenNews(newsTitles, newsContents); }
        }
        /// <summary>
        /// Shows one news entry as an OK dialog. Indexes out of range are ignored.
        /// </summary>
        public static void ShowNews(int index) {
            if (index >= 0 && index < newsContents.Count) GameCanvas.startOKDlg(newsTitles[index] + "\n" + newsContents[index]);
        }
        /// <summary>
        /// Opens the panel straight away in its loading state. benefitRequestedByUser makes the
        /// reply reset the selection and announce the tab count, instead of keeping the previous
        /// view.
        /// </summary>
        public static void RequestBenefits() {
            FeaturePanels.Close(); mainMenuOpen = false; spinOpen = false;
            benefitRequestedByUser = true; benefitOpen = true; benefitLoading = true;
            GameScr.info1.addInfo("Đang tải Phúc lợi...", 0); Send(Cmd.BENEFIT);
        }
        public static void RequestSpin() { FeaturePanels.Close(); mainMenuOpen = false; benefitOpen = false; spinOpen = true; spinLoading = true; spinNotice = ""; Send(Cmd.SPIN_OPEN); GameCanvas.clearAllPointerEvent(); }
        /// <summary>
        /// If parsing throws, loading is switched off so the panel stops showing its loading text,
        /// and the exception message is posted. Tabs read before the failure stay in the list.
        /// </summary>
        public static void ReadBenefits(Message msg) {
            try { ReadBenefitsData(msg); }
            catch (Exception ex) { benefitLoading = false; GameScr.info1.addInfo("Không đọc được Phúc lợi: " + ex.Message, 0); }
        }
        /// <summary>
        /// Rebuilds the tabs from the reply. When the panel is already open and the user did not
        /// ask for the data, it is a refresh, so the selected tab id, both scroll offsets and every
        /// row's strip offset (keyed "tabId:rowIndex") are saved beforehand and put back
        /// afterwards.
        /// </summary>
        static void ReadBenefitsData(Message msg) {
            if (msg.reader().readByte() != 1) { GameScr.info1.addInfo("Máy chủ trả về Phúc lợi không hợp lệ", 0); return; }
            bool reopening = benefitOpen && !benefitRequestedByUser;
            // int.MinValue stands for "no tab to restore".
            int previousTabId = reopening && selectedBenefitTab >= 0 && selectedBenefitTab < benefitTabs.Count ? benefitTabs[selectedBenefitTab].id : int.MinValue, previousBenefitScroll = benefitScrollY, previousTabScroll = tabScrollY;
            Dictionary<string, int> previousRewardScrolls = new Dictionary<string, int>();
            if (reopening) foreach (BenefitTab tab in benefitTabs) foreach (Benefit row in tab.rows) previousRewardScrolls[tab.id + ":" + row.index] = row.rewardScrollX;
            benefitTabs.Clear(); int count = msg.reader().readUnsignedByte();
            for (int i = 0; i < count; i++) {
                BenefitTab tab = new BenefitTab();
                // Tab layout: name, a skipped int, the tab id, info text, then a skipped int and a
                // skipped string before the row count.
                tab.name = msg.reader().readUTF(); msg.reader().readInt(); int tabId = msg.reader().readInt(); tab.id = tabId; tab.info = msg.reader().readUTF();
                msg.reader().readInt(); msg.reader().readUTF();
                int rowCount = msg.reader().readUnsignedByte();
                for (int r = 0; r < rowCount; r++) {
                    int received = msg.reader().readInt(); int realTab = msg.reader().readInt();
                    msg.reader().readInt(); msg.reader().readInt();
                    string rowName = msg.reader().readUTF(); int need = msg.reader().readInt(); msg.reader().readByte(); int current = msg.reader().readInt();
                    // The row index r counts every row the server sends for this tab, including
                    // rows that are dropped below, so a claim sends the server's own position.
                    int itemCount = msg.reader().readInt(); Benefit row = new Benefit { index = r, tab = realTab, need = need, current = current, received = received, name = rowName };
                    for (int j = 0; j < itemCount; j++) {
                        short itemId = msg.reader().readShort(); int qty = msg.reader().readInt(); String info = msg.reader().readUTF(), content = msg.reader().readUTF();
                        int optionCount = msg.reader().readUnsignedByte(); ItemOption[] options = new ItemOption[optionCount];
                        // An option is built only when its id has a loaded option template. Any
                        // other entry in the array is left null.
                        for (int o = 0; o < optionCount; o++) { int optionId = msg.reader().readUnsignedByte(); int param = msg.reader().readInt(); if (GameScr.gI().iOptionTemplates != null && optionId < GameScr.gI().iOptionTemplates.Length && GameScr.gI().iOptionTemplates[optionId] != null) options[o] = new ItemOption(optionId, param); }
                        ItemTemplate template = ItemTemplates.get(itemId);
                        // Rewards whose item id has no template are left out of the row.
                        if (template != null) row.rewards.Add(new Reward { item = new Item { template = template, quantity = qty, itemOption = options }, icon = template.iconID, quantity = qty, name = template.name, info = info, content = content });
                    }
                    int restoredScroll; if (previousRewardScrolls.TryGetValue(tabId + ":" + r, out restoredScroll)) row.rewardScrollX = restoredScroll;
                    // A row of another tab is read in full to keep the reader aligned, then left out.
                    if (realTab == tabId) tab.rows.Add(row);
                }
                benefitTabs.Add(tab);
            }
            // The first tab is selected unless the earlier tab id is found again in the new list.
            benefitLoading = false; selectedBenefitTab = 0; bool tabRestored = false;
            if (reopening) for (int i = 0; i < benefitTabs.Count; i++) if (benefitTabs[i].id == previousTabId) { selectedBenefitTab = i; tabRestored = true; break; }
            // The same view height as viewH = h - 72 in the Update and Paint methods.
            int viewHeight = BenefitHeight() - 72;
            // The list scroll is kept only when the same tab is found, clamped to the new content.
            // For example, a saved 200 with 5 rows (290) in a view of 150 becomes 140. Otherwise
            // it resets to 0.
            benefitScrollY = tabRestored ? Math.Max(0, Math.Min(previousBenefitScroll, Math.Max(0, benefitTabs[selectedBenefitTab].rows.Count * 58 - viewHeight))) : 0;
            tabScrollY = reopening ? Math.Max(0, Math.Min(previousTabScroll, Math.Max(0, benefitTabs.Count * 35 - viewHeight))) : 0;
            benefitRowOffset = benefitScrollY / 58;
            if (benefitRequestedByUser) { GameScr.info1.addInfo("Đã tải " + benefitTabs.Count + " mục Phúc lợi", 0); ShowBenefitTabs(); benefitRequestedByUser = false; }
        }
        /// <summary>
        /// Sets only the open flag.
        /// </summary>
        public static void ShowBenefitTabs() { benefitOpen = true; }
        /// <summary>
        /// Switching tabs resets the row offset. Indexes out of range are ignored.
        /// </summary>
        public static void ShowBenefitTab(int index) { if (index < 0 || index >= benefitTabs.Count) return; selectedBenefitTab = index; benefitRowOffset = 0; benefitOpen = true; }
        public static bool IsBenefitOpen() { return benefitOpen; }
        /// <summary>
        /// The benefit and spin panels both use these sizes: 82% of the canvas width and 78% of its
        /// height, but at least 320 by 220.
        /// </summary>
        static int BenefitWidth() { return Math.Max(320, GameCanvas.w * 82 / 100); }
        static int BenefitHeight() { return Math.Max(220, GameCanvas.h * 78 / 100); }
        /// <summary>
        /// Handles input in order: an open reward detail takes all input, then Android touch,
        /// gesture start, mouse wheel, dragging, and on release either the tap handling or the
        /// plain click path.
        /// </summary>
        public static void UpdateBenefitUI() {
            if (!benefitOpen) return;
            if (FeaturePanels.HasRewardDetail()) {
                FeaturePanels.UpdateRewardDetail();
                return;
            }
            int w = BenefitWidth(), h = BenefitHeight(), px = (GameCanvas.w - w) / 2, py = (GameCanvas.h - h) / 2;
            // Layout values that must match PaintBenefitUI: the tab column is at least 105 wide,
            // the list starts 8 pixels to its right, and the visible area begins 62 pixels below
            // the panel top.
            int leftW = Math.Max(105, w / 4), listX = px + leftW + 8, listW = w - leftW - 20, top = py + 62, viewH = h - 72;
            if (UpdateNativeBenefitTouch(px, top, leftW, listX, listW, viewH)) return;
            if (GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && !benefitLoading && benefitTabs.Count > 0) {
                // Consumes the press so it starts only one gesture.
                GameCanvas.isPointerJustDown = false;
                gestureMode = 0; gestureRow = -1; gestureDistance = 0;
                gestureStartX = gestureLastX = GameCanvas.px; gestureStartY = gestureLastY = GameCanvas.py;
                gestureStartBenefitScroll = benefitScrollY; gestureStartTabScroll = tabScrollY; gestureStartRewardScroll = 0;
                if (GameCanvas.isPointerHoldIn(px + 10, top, leftW - 16, viewH)) gestureMode = 1;
                else if (GameCanvas.isPointerHoldIn(listX, top, listW - 68, viewH)) {
                    // The part of a row below y offset 19 is its reward strip, and a press there
                    // stays undecided (4). For example, 140 from the list top gives row 2 with
                    // offset 24, which is mode 4. A press on the title part scrolls the list.
                    int clickedRow = (GameCanvas.py - top + benefitScrollY) / 58, rowOffset = (GameCanvas.py - top + benefitScrollY) % 58;
                    if (clickedRow >= 0 && clickedRow < benefitTabs[selectedBenefitTab].rows.Count) {
                        gestureRow = clickedRow; gestureStartRewardScroll = benefitTabs[selectedBenefitTab].rows[clickedRow].rewardScrollX;
                        gestureMode = rowOffset >= 19 ? 4 : 2;
                    }
                }
            }
            if (GameCanvas.pXYScrollMouse != 0 && !benefitLoading && benefitTabs.Count > 0) {
                // Each wheel notch scrolls 12 pixels. A pointer inside the tab column scrolls the
                // tabs, and any other position scrolls the rows.
                int wheelDelta = -GameCanvas.pXYScrollMouse * 12;
                if (GameCanvas.pxMouse >= px + 10 && GameCanvas.pxMouse <= px + leftW) { int maxTabScroll = Math.Max(0, benefitTabs.Count * 35 - viewH); tabScrollY = Math.Max(0, Math.Min(maxTabScroll, tabScrollY + wheelDelta)); }
                else { int maxBenefitScroll = Math.Max(0, benefitTabs[selectedBenefitTab].rows.Count * 58 - viewH); benefitScrollY = Math.Max(0, Math.Min(maxBenefitScroll, benefitScrollY + wheelDelta)); }
                GameCanvas.pXYScrollMouse = 0;
            }
            if (GameCanvas.isPointerDown && gestureMode != 0) {
                // The scroll follows the total displacement from the press. The per-frame dx and
                // dy only feed gestureDistance for telling taps from drags.
                int dx = GameCanvas.px - gestureLastX, dy = GameCanvas.py - gestureLastY, totalDx = GameCanvas.px - gestureStartX, totalDy = GameCanvas.py - gestureStartY;
                gestureDistance += Math.Abs(dx) + Math.Abs(dy);
                // An undecided strip press becomes a sideways strip scroll once it has moved more
                // than 8 pixels mostly horizontally, or a list scroll otherwise.
                if (gestureMode == 4 && Math.Abs(totalDx) + Math.Abs(totalDy) > 8) gestureMode = Math.Abs(totalDx) >= Math.Abs(totalDy) ? 3 : 2;
                if (gestureMode == 1) { int max = Math.Max(0, benefitTabs.Count * 35 - viewH); tabScrollY = Math.Max(0, Math.Min(max, gestureStartTabScroll - totalDy)); }
                else if (gestureMode == 2) { int max = Math.Max(0, benefitTabs[selectedBenefitTab].rows.Count * 58 - viewH); benefitScrollY = Math.Max(0, Math.Min(max, gestureStartBenefitScroll - totalDy)); }
                else if (gestureMode == 3 && gestureRow >= 0) {
                    Benefit row = benefitTabs[selectedBenefitTab].rows[gestureRow]; int viewW = Math.Max(38, listW - 92), max = Math.Max(0, row.rewards.Count * 38 - viewW);
                    row.rewardScrollX = Math.Max(0, Math.Min(max, gestureStartRewardScroll - totalDx));
                }
                gestureLastX = GameCanvas.px; gestureLastY = GameCanvas.py;
            }
            if (!GameCanvas.isPointerJustRelease) return;
            if (gestureMode != 0) {
                // A gesture that moved 8 pixels or less in total counts as a tap, judged from the
                // release position.
                if (gestureDistance <= 8) {
                    // Tapped tab index: for example, 80 below the top with tabScrollY 25 gives 105
                    // / 35 = tab 3. The new tab starts scrolled to the top.
                    if (gestureMode == 1) { int clicked = (GameCanvas.py - top + tabScrollY) / 35; if (clicked >= 0 && clicked < benefitTabs.Count) { ShowBenefitTab(clicked); benefitScrollY = 0; } }
                    else if (gestureMode == 3 || gestureMode == 4) {
                        if (gestureRow >= 0) {
                            Benefit row = benefitTabs[selectedBenefitTab].rows[gestureRow]; int viewW = Math.Max(38, listW - 92), max = Math.Max(0, row.rewards.Count * 38 - viewW);
                            int rowY = top + gestureRow * 58 - benefitScrollY;
                            // The arrow hit areas at the two ends of the strip page by half the
                            // strip width, at least one 38-pixel slot.
                            if (GameCanvas.isPointerHoldIn(listX + 1, rowY + 28, 14, 22)) row.rewardScrollX = Math.Max(0, row.rewardScrollX - Math.Max(38, viewW / 2));
                            else if (GameCanvas.isPointerHoldIn(listX + listW - 80, rowY + 28, 14, 22)) row.rewardScrollX = Math.Min(max, row.rewardScrollX + Math.Max(38, viewW / 2));
                            else {
                                // The reward slot is picked only when the tap lies in the strip
                                // band. For example, 80 pixels past listX + 3 with no scroll gives
                                // 80 / 38 = slot 2.
                                int clickedReward = (GameCanvas.py - top + benefitScrollY) % 58 >= 19 ? (GameCanvas.px - (listX + 3) + row.rewardScrollX) / 38 : -1;
                                if (clickedReward >= 0 && clickedReward < row.rewards.Count) { Reward reward = row.rewards[clickedReward]; FeaturePanels.ShowRewardDetail(reward.item, reward.info, reward.content); }
                            }
                        }
                    }
                }
                // Every gesture ends here, so the click path below runs only when no gesture
                // started: while loading, with no tabs, or when the press was outside both areas.
                gestureMode = 0; gestureRow = -1; GameCanvas.clearAllPointerEvent(); return;
            }
            if (!GameCanvas.isPointerClick) return;
            // The close hit area matches the button drawn at px + w - 31.
            if (GameCanvas.isPointerHoldIn(px + w - 31, py + 6, 23, 23)) { benefitOpen = false; }
            else if (!benefitLoading && benefitTabs.Count > 0 && GameCanvas.py >= top && GameCanvas.py < top + viewH) {
                BenefitTab tab = benefitTabs[selectedBenefitTab];
                for (int i = 0; i < tab.rows.Count; i++) {
                    int rowY = top + i * 58 - benefitScrollY;
                    Benefit b = tab.rows[i]; int viewW = Math.Max(38, listW - 92), max = Math.Max(0, b.rewards.Count * 38 - viewW);
                    if (GameCanvas.isPointerHoldIn(listX + 1, rowY + 28, 14, 22)) b.rewardScrollX = Math.Max(0, b.rewardScrollX - Math.Max(38, viewW / 2));
                    else if (GameCanvas.isPointerHoldIn(listX + listW - 80, rowY + 28, 14, 22)) b.rewardScrollX = Math.Min(max, b.rewardScrollX + Math.Max(38, viewW / 2));
                    // The claim hit area matches the painted button, and it is checked only for
                    // rows not yet received.
                    if (b.received == 0 && GameCanvas.isPointerHoldIn(listX + listW - 61, rowY + 25, 52, 26)) ClaimBenefit(b.index);
                }
            }
            GameCanvas.clearAllPointerEvent();
        }

        public static void PaintBenefitUI(mGraphics g) {
            if (!benefitOpen) return;
            int w = BenefitWidth(), h = BenefitHeight(), px = (GameCanvas.w - w) / 2, py = (GameCanvas.h - h) / 2;
            // Darkens the whole screen behind the panel at 65% opacity.
            g.setColor(0, .65f); g.fillRect(0, 0, GameCanvas.w, GameCanvas.h);
            ModUiStyle.SharedBackdrop(g, px, py, w, h);
            mFont.tahoma_7b_yellow.drawStringBorder(g, "PHÚC LỢI", px + w / 2, py + 12, mFont.CENTER, mFont.tahoma_7_grey);
            ModUiStyle.Close(g, px + w - 31, py + 6);
            if (benefitLoading) { mFont.tahoma_7b_white.drawString(g, "Đang tải dữ liệu từ máy chủ...", px + w / 2, py + h / 2, mFont.CENTER); return; }
            if (benefitTabs.Count == 0) { mFont.tahoma_7b_white.drawString(g, "Chưa có dữ liệu Phúc lợi", px + w / 2, py + h / 2, mFont.CENTER); return; }
            // Puts the selection back to 0 if a smaller reply left it out of range.
            if (selectedBenefitTab >= benefitTabs.Count) selectedBenefitTab = 0;

            int leftW = Math.Max(105, w / 4), top = py + 62, viewH = h - 72;
            BenefitTab tab = benefitTabs[selectedBenefitTab];
            g.setColor(0x593A16); g.fillRect(px + 8, py + 57, leftW - 12, h - 65);
            g.setClip(px + 10, top, leftW - 16, viewH);
            for (int i = 0; i < benefitTabs.Count; i++) {
                int cy = top + i * 35 - tabScrollY;
                g.setColor(i == selectedBenefitTab ? 0xEE9915 : 0xCABA8F); g.fillRect(px + 12, cy, leftW - 20, 31);
                g.setColor(0xAD7641); g.drawRect(px + 12, cy, leftW - 20, 31);
                string name = benefitTabs[i].name;
                while (name.Length > 3 && mFont.tahoma_7b_dark.getWidthExactOf(name) > leftW - 28) name = name.Substring(0, name.Length - 1);
                if (name != benefitTabs[i].name) name += "..";
                mFont.tahoma_7b_dark.drawString(g, name, px + 12 + (leftW - 20) / 2, cy + 10, mFont.CENTER);
            }
            g.setClip(0, 0, GameCanvas.w, GameCanvas.h);

            int listX = px + leftW + 8, listW = w - leftW - 20;
            g.setClip(listX, top, listW, viewH);
            for (int i = 0; i < tab.rows.Count; i++) {
                Benefit row = tab.rows[i];
                int cy = top + i * 58 - benefitScrollY;
                // Skips rows that lie entirely outside the visible list.
                if (cy + 54 < top || cy > top + viewH) continue;
                g.setColor(0x131C28, .76f); g.fillRect(listX, cy, listW, 54);
                g.setColor(0xD4B369); g.drawRect(listX, cy, listW, 54);
                string title = row.name;
                while (title.Length > 4 && mFont.tahoma_7b_white.getWidthExactOf(title) > listW - 74) title = title.Substring(0, title.Length - 1);
                if (title != row.name) title += "..";
                mFont.tahoma_7b_white.drawString(g, title, listX + 6, cy + 3, mFont.LEFT);
                int rewardsX = listX + 20, viewW = Math.Max(38, listW - 92);
                // Clips the reward strip to the part that overlaps the list view. When they do not
                // overlap, the clip is left at the list view.
                int clipTop = Math.Max(top, cy + 18), clipBottom = Math.Min(top + viewH, cy + 53);
                if (clipBottom > clipTop) g.setClip(rewardsX - 17, clipTop, viewW, clipBottom - clipTop);
                for (int j = 0; j < row.rewards.Count; j++) {
                    Reward reward = row.rewards[j];
                    // Each reward takes 38 pixels, shifted left by the row's strip offset.
                    int ix = rewardsX + j * 38 - row.rewardScrollX;
                    ModUiStyle.InventorySlotBackground(g, ix - 15, cy + 20, 31, false);
                    SmallImage.drawSmallImage(g, reward.icon, ix, cy + 35, 0, mGraphics.VCENTER | mGraphics.HCENTER);
                    mFont.tahoma_7b_yellow.drawStringBorder(g, "x" + reward.quantity, ix, cy + 42, mFont.CENTER, mFont.tahoma_7_grey);
                }
                g.setClip(listX, top, listW, viewH);
                // The arrows appear only when there is more to scroll that way, using the same
                // maximum as the input code.
                if (row.rewardScrollX > 0) mFont.tahoma_7b_yellow.drawString(g, "<", listX + 7, cy + 34, mFont.CENTER);
                if (row.rewardScrollX < Math.Max(0, row.rewards.Count * 38 - viewW)) mFont.tahoma_7b_yellow.drawString(g, ">", listX + listW - 73, cy + 34, mFont.CENTER);
                mFont.tahoma_7_white.drawString(g, row.current + "/" + row.need, listX + listW - 36, cy + 4, mFont.CENTER);
                g.setColor(row.received != 0 ? 0xC0C0C0 : 0xF2F2F2); g.fillRect(listX + listW - 61, cy + 25, 52, 26);
                g.setColor(0x808080); g.drawRect(listX + listW - 61, cy + 25, 52, 26);
                mFont.tahoma_7b_dark.drawString(g, row.received != 0 ? "Đã nhận" : "Nhận", listX + listW - 35, cy + 33, mFont.CENTER);
            }
            g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
            if (tab.rows.Count == 0) mFont.tahoma_7_white.drawString(g, "Chưa có phần thưởng trong mục này", listX + listW / 2, py + h / 2, mFont.CENTER);
            // Drawn last so the reward detail sits above the panel.
            FeaturePanels.PaintRewardDetail(g);
        }
        /// <summary>
        /// Sends the row's index as the server listed it within its tab.
        /// </summary>
        public static void ClaimBenefit(int index) { Send(Cmd.BENEFIT_CLAIM, w => w.writeInt(index)); }
        public static bool IsSpinOpen() { return spinOpen; }
        /// <summary>
        /// Adds up the quantities of all bag stacks with the given template id, and returns 0 when
        /// the bag is null.
        /// </summary>
        static long SpinKeyCount(int id) {
            long count = 0; Item[] bag = Char.myCharz().arrItemBag;
            if (bag != null) foreach (Item item in bag) if (item != null && item.template != null && item.template.id == id && item.quantity > 0) count += item.quantity;
            return count;
        }
        /// <summary>
        /// While a spin is pending or animating, a message containing "Nhận được" is held back
        /// (only the newest is kept) and true is returned. At any other time, or for any other
        /// text, it returns false and keeps nothing.
        /// </summary>
        public static bool TryDelaySpinMessage(int avatar, string message) {
            if ((!spinPending && !spinAnimating) || message == null || !message.Contains("Nhận được")) return false;
            delayedSpinAvatar = avatar;
            delayedSpinMessage = message;
            return true;
        }
        /// <summary>
        /// Only while a spin is pending, it matches three server notice texts. A match ends the
        /// pending spin without animation. The not-enough-keys text is rewritten using the
        /// requested count and the local key count.
        /// </summary>
        public static bool HandleSpinNotice(string message) {
            if (!spinPending || message == null) return false;
            bool notEnoughKeys = message.Contains("để quay") && message.Contains("Hiện có");
            if (!notEnoughKeys && !message.Contains("Hành trang cần ít nhất") && !message.Contains("Số lượt quay không hợp lệ")) return false;
            spinPending = false; spinAnimating = false; spinTarget = -1;
            spinNotice = notEnoughKeys ? "Bạn không đủ chìa khóa, cần " + spinRequestedCount + " chìa, hiện có: " + SpinKeyCount(spinPendingKeyId) + " chìa." : message;
            GameScr.info1.addInfo(spinNotice, 0);
            return true;
        }
        /// <summary>
        /// Shows the held message through a placeholder NPC carrying the saved avatar, with a Close
        /// command near the bottom centre. It then clears the message so it appears only once.
        /// </summary>
        static void ShowDelayedSpinMessage() {
            if (string.IsNullOrEmpty(delayedSpinMessage)) return;
            Npc npc = new Npc(-1, 0, 0, 0, 0, 0) { avatar = delayedSpinAvatar };
            ChatPopup.addBigMessage(delayedSpinMessage, 100000, npc);
            ChatPopup.serverChatPopUp.cmdMsg1 = new Command(mResources.CLOSE, ChatPopup.serverChatPopUp, 1001, null) { x = GameCanvas.w / 2 - 35, y = GameCanvas.h - 35 };
            delayedSpinMessage = null; delayedSpinAvatar = -1;
        }
        public static void UpdateSpinUI() {
            if (!spinOpen) return;
            // After 10 seconds without a result, the spin stops waiting and the panel goes back to
            // loading, which blocks Spin until the next spin reply clears spinLoading.
            if (spinPending && mSystem.currentTimeMillis() - spinRequestedAt > 10000) {
                spinPending = false; spinLoading = true;
                spinNotice = "Chưa nhận được kết quả. Hãy mở lại vòng quay để kiểm tra trước khi quay tiếp.";
                ShowDelayedSpinMessage();
            }
            if (FeaturePanels.HasRewardDetail()) { FeaturePanels.UpdateRewardDetail(); return; }
            if (spinAnimating) {
                long now = mSystem.currentTimeMillis();
                // Moves the highlight one slot each spinDelay milliseconds. After 850 ms each step
                // adds 12 ms, up to 190, so the spin slows from its starting 45 ms.
                if (now - spinLastStep >= spinDelay) {
                    spinHighlight = (spinHighlight + 1) % 14; spinLastStep = now;
                    if (now - spinStartedAt > 850) spinDelay = Math.Min(190, spinDelay + 12);
                    // Stops on the target slot after at least 1500 ms. With no target, it stops
                    // after 3500 ms wherever the highlight is.
                    if (spinTarget >= 0 && now - spinStartedAt > 1500 && spinHighlight == spinTarget) spinAnimating = false;
                    if (spinTarget < 0 && now - spinStartedAt > 3500) spinAnimating = false;
                    if (!spinAnimating) ShowDelayedSpinMessage();
                }
            }
            int w = BenefitWidth(), h = BenefitHeight(), px = (GameCanvas.w - w) / 2, py = (GameCanvas.h - h) / 2;
            // Layout that must match PaintSpinUI: the milestone column is 30% of the width and at
            // least 112, with content starting 48 below the panel top.
            int left = Math.Max(112, w * 30 / 100), top = py + 48, viewH = h - 58;
            // Milestones are 78 pixels tall under a 22-pixel header. The wheel scrolls them only
            // while the mouse is over that column, and the notch is consumed either way.
            if (GameCanvas.pXYScrollMouse != 0) { int maxScroll = Math.Max(0, milestones.Count * 78 - (viewH - 22)); if (GameCanvas.isMouseFocus(px + 8, top, left - 12, viewH)) spinMilestoneScroll = Math.Max(0, Math.Min(maxScroll, spinMilestoneScroll - GameCanvas.pXYScrollMouse * 12)); GameCanvas.pXYScrollMouse = 0; }
            if (!spinDragging && GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && GameCanvas.isPointerHoldIn(px + 8, top, left - 12, viewH)) { spinDragging = true; spinLastY = GameCanvas.py; GameCanvas.isPointerJustDown = false; }
            // Dragging scrolls by the movement since the last frame, clamped to 0 and the content
            // maximum.
            if (spinDragging && GameCanvas.isPointerDown) { int dy = GameCanvas.py - spinLastY, maxScroll = Math.Max(0, milestones.Count * 78 - (viewH - 22)); spinMilestoneScroll = Math.Max(0, Math.Min(maxScroll, spinMilestoneScroll - dy)); spinLastY = GameCanvas.py; }
            if (!GameCanvas.isPointerJustRelease) return;
            spinDragging = false;
            // A release that is not a click only ends the drag.
            if (!GameCanvas.isPointerClick) { GameCanvas.clearAllPointerEvent(); return; }
            if (GameCanvas.isPointerHoldIn(px + w - 31, py + 6, 23, 23)) spinOpen = false;
            else if (GameCanvas.isPointerHoldIn(px + left + (w - left) / 2 - 83, top + viewH / 2 + 7, 50, 24)) Spin(1);
            else if (GameCanvas.isPointerHoldIn(px + left + (w - left) / 2 - 25, top + viewH / 2 + 7, 50, 24)) Spin(10);
            else if (GameCanvas.isPointerHoldIn(px + left + (w - left) / 2 + 33, top + viewH / 2 + 7, 50, 24)) Spin(100);
            else {
                // Covers only the milestones that can be visible. For example, scroll 200 and
                // viewH 180 check indexes 1 to 4.
                for (int i = Math.Max(0, (spinMilestoneScroll - 78) / 78); i < Math.Min(milestones.Count, (spinMilestoneScroll + viewH - 22 + 77) / 78); i++) {
                    int cy = top + 22 + i * 78 - spinMilestoneScroll;
                    // The second check limits hits to the visible milestone area, so rows scrolled
                    // under the header or below the view cannot be tapped.
                    if (GameCanvas.isPointerHoldIn(px + 20, cy + 8, 28, 30) && GameCanvas.isPointerHoldIn(px + 8, top + 22, left - 12, viewH - 22)) {
                        Milestone milestone = milestones[i]; FeaturePanels.ShowRewardDetail(milestone.item, milestone.info, milestone.content); GameCanvas.clearAllPointerEvent(); return;
                    }
                    // A claim is sent for any milestone not yet received. The points are not
                    // checked here.
                    if (GameCanvas.isPointerHoldIn(px + 19, cy + 51, left - 34, 20) && GameCanvas.isPointerHoldIn(px + 8, top + 22, left - 12, viewH - 22) && milestones[i].received == 0) ClaimMilestone(milestones[i].index);
                }
                int rx = px + left + 8, rw = w - left - 20;
                for (int i = 0; i < spinItems.Count && i < 14; i++) {
                    int sx, sy; GetSpinSlot(i, rx, top, rw, viewH, out sx, out sy);
                    if (GameCanvas.isPointerHoldIn(sx - 15, sy - 16, 30, 36)) { Reward reward = spinItems[i]; FeaturePanels.ShowRewardDetail(reward.item, reward.info, reward.content); break; }
                }
            }
            GameCanvas.clearAllPointerEvent();
        }
        /// <summary>
        /// Places the 14 slots clockwise around the rectangle: 0 to 4 along the top left to right,
        /// 5 and 6 down the right side, 7 to 11 along the bottom right to left, and 12 and 13 up
        /// the left side. Slots 0, 4, 7 and 11 sit on the corners.
        /// </summary>
        static void GetSpinSlot(int index, int x, int y, int w, int h, out int sx, out int sy) {
            int left = x + 21, right = x + w - 21, top = y + 25, bottom = y + h - 25;
            if (index < 5) { sx = left + index * (right - left) / 4; sy = top; }
            else if (index < 7) { sx = right; sy = top + (index - 4) * (bottom - top) / 3; }
            else if (index < 12) { sx = right - (index - 7) * (right - left) / 4; sy = bottom; }
            else { sx = left; sy = bottom - (index - 11) * (bottom - top) / 3; }
        }

        /// <summary>
        /// Cached wheel background, rebuilt only when the size or zoom changes.
        /// </summary>
        static Image spinBackdrop;
        static int spinBackdropW, spinBackdropH, spinBackdropZoom;
        static Image SpinBackdrop(int w, int h) {
            int zoom = mGraphics.zoomLevel;
            if (spinBackdrop != null && spinBackdropW == w && spinBackdropH == h && spinBackdropZoom == zoom) return spinBackdrop;
            // Frees the old texture before a new one replaces it.
            if (spinBackdrop != null) UnityEngine.Object.Destroy(spinBackdrop.texture);
            spinBackdropW = w; spinBackdropH = h; spinBackdropZoom = zoom;
            spinBackdrop = Image.createImage(w * zoom, h * zoom);
            Color[] pixels = new Color[w * h * zoom * zoom];
            // The rings are measured from a radius of 42% of the smaller side, and the gradient
            // fades out at 1.4 times that radius.
            float radius = Mathf.Min(w, h) * 0.42f;
            for (int y = 0; y < h * zoom; y++) for (int x = 0; x < w * zoom; x++) {
                float dx = (x + 0.5f) / zoom - w * 0.5f;
                float dy = (y + 0.5f) / zoom - h * 0.5f;
                float distance = Mathf.Sqrt(dx * dx + dy * dy);
                float t = Mathf.Clamp01(1f - distance / (radius * 1.4f));
                Color color = Color.Lerp(new Color(0.025f, 0.045f, 0.09f), new Color(0.16f, 0.09f, 0.28f), t);
                // Two thin bronze rings are drawn, at the radius and at 83% of it.
                if (Mathf.Abs(distance - radius) < 0.7f || Mathf.Abs(distance - radius * 0.83f) < 0.45f) color = new Color(0.48f, 0.34f, 0.15f);
                if (Mathf.Abs(dx) < 0.5f || Mathf.Abs(dy) < 0.5f) color = Color.Lerp(color, new Color(0.3f, 0.24f, 0.48f), 0.2f);
                // |sin(8θ)| is near zero in 16 directions, which puts 16 short gold ticks between
                // 86% and 98% of the radius.
                float rays = Mathf.Abs(Mathf.Sin(Mathf.Atan2(dy, dx) * 8f));
                if (distance > radius * 0.86f && distance < radius * 0.98f && rays < 0.04f) color = new Color(0.83f, 0.63f, 0.27f);
                pixels[y * w * zoom + x] = color;
            }
            spinBackdrop.texture.SetPixels(pixels); Image.setTextureQuality(spinBackdrop.texture); spinBackdrop.texture.Apply();
            return spinBackdrop;
        }
        /// <summary>
        /// Draws a layered frame with corner brackets and small top and bottom notches. active
        /// brightens the inner border and the notches.
        /// </summary>
        static void WheelFrame(mGraphics g, int x, int y, int w, int h, int accent, bool active) {
            ModUiStyle.Box(g, x, y, w, h, 0x080D18, 0x4E260D);
            ModUiStyle.Box(g, x + 1, y + 1, w - 2, h - 2, 0x0D192A, 0xB67517);
            g.setColor(active ? 0xFFE9A0 : 0xE5B34A); g.drawRect(x + 3, y + 3, w - 6, h - 6);
            g.setColor(accent); g.drawRect(x + 5, y + 5, w - 10, h - 10);
            g.setColor(0xFFF0B0);
            for (int i = 0; i < 4; i++) {
                // i picks the corner: 0 top-left, 1 top-right, 2 bottom-left, 3 bottom-right. sx
                // and sy point the brackets inward.
                int cx = i % 2 == 0 ? x + 2 : x + w - 3, cy = i < 2 ? y + 2 : y + h - 3;
                int sx = i % 2 == 0 ? 1 : -1, sy = i < 2 ? 1 : -1;
                g.fillRect(sx > 0 ? cx : cx - 6, cy, 7, 2); g.fillRect(cx, sy > 0 ? cy : cy - 6, 2, 7);
                g.fillRect(cx + sx * 3, cy + sy * 3, 2, 2);
            }
            g.setColor(active ? 0xFFC541 : 0x8C5719); g.fillRect(x + w / 2 - 3, y, 6, 2); g.fillRect(x + w / 2 - 3, y + h - 2, 6, 2);
        }
        public static void PaintSpinUI(mGraphics g) {
            if (!spinOpen) return;
            int w = BenefitWidth(), h = BenefitHeight(), px = (GameCanvas.w - w) / 2, py = (GameCanvas.h - h) / 2;
            int left = Math.Max(112, w * 30 / 100), top = py + 48, viewH = h - 58;
            g.setColor(0, .65f); g.fillRect(0, 0, GameCanvas.w, GameCanvas.h);
            ModUiStyle.SharedBackdrop(g, px, py, w, h);
            mFont.tahoma_7b_yellow.drawStringBorder(g, "VÒNG QUAY NHÂN PHẨM", px + left + (w - left) / 2, py + 12, mFont.CENTER, mFont.tahoma_7_grey);
            ModUiStyle.Close(g, px + w - 31, py + 6);
            // While loading, only the title, the close button and the loading text are drawn.
            if (spinLoading) { mFont.tahoma_7b_white.drawString(g, "Đang tải vòng quay...", px + w / 2, py + h / 2, mFont.CENTER); return; }

            ModUiStyle.Box(g, px + 10, top, left - 16, 20, 0x720D0D, 0xFFD66A);
            mFont.tahoma_7b_yellow.drawStringBorder(g, "MỐC THƯỞNG", px + left / 2, top + 5, mFont.CENTER, mFont.tahoma_7_grey);
            g.setClip(px + 9, top + 22, left - 14, viewH - 22);
            for (int i = Math.Max(0, (spinMilestoneScroll - 78) / 78); i < Math.Min(milestones.Count, (spinMilestoneScroll + viewH - 22 + 77) / 78); i++) {
                Milestone m = milestones[i]; int cy = top + 22 + i * 78 - spinMilestoneScroll;
                // A milestone can be claimed when it is not yet received and the points reach its
                // need, which sets its accent colour and button text.
                bool done = m.received != 0, claimable = !done && spinPoints >= m.need;
                int mx = px + 13, mw = left - 22;
                int accent = done ? 0x36E7C4 : claimable ? 0xFFD477 : i % 2 == 0 ? 0x37D4FF : 0xCB7FFF;
                WheelFrame(g, mx, cy + 2, mw, 72, accent, true);
                g.setColor(i % 2 == 0 ? 0x102A42 : 0x29183E);
                g.fillRect(mx + 7, cy + 9, mw - 14, 32);
                g.setColor(accent); g.fillRect(mx + 9, cy + 7, mw - 18, 1);
                g.setColor(accent); g.fillRect(mx + 1, cy + 3, 2, 70);
                WheelFrame(g, mx + 7, cy + 9, 26, 27, accent, false);
                if (m.icon >= 0) SmallImage.drawSmallImage(g, m.icon, mx + 20, cy + 22, 0, mGraphics.VCENTER | mGraphics.HCENTER);
                mFont.tahoma_7b_yellow.drawString(g, NinjaUtil.getMoneys(m.need) + " điểm", mx + 38, cy + 7, mFont.LEFT);
                mFont.tahoma_7_white.drawString(g, "x" + NinjaUtil.getMoneys(m.quantity), mx + 38, cy + 21, mFont.LEFT);
                // Progress bar fill: for example, barW 100, 300 points and need 1200 give 25. A
                // need of 0 or less fills the bar.
                int barW = mw - 14, fillW = m.need <= 0 ? barW : (int)(barW * Math.Min(1d, Math.Max(0d, (double)spinPoints / m.need)));
                g.setColor(0x080F1D); g.fillRect(mx + 7, cy + 40, barW, 4);
                g.setColor(0x13BEDD); g.fillRect(mx + 7, cy + 40, fillW, 5);
                g.setColor(0x82F3FF); g.fillRect(mx + 7, cy + 40, fillW, 1);
                g.setColor(0x42C2E1); g.drawRect(mx + 7, cy + 39, barW, 6);
                ModUiStyle.Box(g, px + 19, cy + 51, left - 34, 20, done ? 0x075637 : claimable ? 0x087D50 : 0x143F4B, accent);
                g.setColor(done || claimable ? 0x77FFD3 : 0x42D9EA); g.drawRect(px + 21, cy + 53, left - 38, 16);
                mFont.tahoma_7b_white.drawStringBorder(g, done ? "ĐÃ NHẬN" : claimable ? "NHẬN QUÀ" : "Chưa đủ", px + left / 2, cy + 56, mFont.CENTER, mFont.tahoma_7_grey);
            }
            g.setClip(0, 0, GameCanvas.w, GameCanvas.h);

            int rx = px + left + 8, rw = w - left - 20;
            g.drawImage(SpinBackdrop(rw, viewH), rx, top, 0);

            for (int i = 0; i < spinItems.Count && i < 14; i++) {
                Reward r = spinItems[i];
                int sx, sy; GetSpinSlot(i, rx, top, rw, viewH, out sx, out sy);
                // During animation the moving highlight is lit. Afterwards the won slot stays lit.
                bool hot = spinAnimating ? i == spinHighlight : !spinAnimating && spinTarget >= 0 && i == spinTarget;
                int[] accent = { 0xF1A32E, 0x53CDED, 0xBB65FF };
                WheelFrame(g, sx - 17, sy - 18, 34, 40, hot ? 0xFFF4A0 : accent[i % 3], hot);
                g.setColor(hot ? 0xFFF4B4 : 0x45587C); g.fillRect(sx - 11, sy - 12, 22, 1);
                if (hot) { g.setColor(0x67E8E4); g.fillRect(sx - 17, sy - 18, 34, 1); g.fillRect(sx - 17, sy + 21, 34, 1); }
                SmallImage.drawSmallImage(g, r.icon, sx, sy, 0, mGraphics.VCENTER | mGraphics.HCENTER);
                mFont.tahoma_7b_yellow.drawStringBorder(g, "x" + r.quantity, sx, sy + 13, mFont.CENTER, mFont.tahoma_7_grey);
            }
            int cx = rx + rw / 2, wheelY = top + viewH / 2;
            ModUiStyle.Box(g, cx - 91, wheelY - 31, 182, 66, 0x310C0B, 0xE9B94E);
            mFont.tahoma_7b_yellow.drawStringBorder(g, spinPending ? "ĐANG XÁC NHẬN..." : spinAnimating ? "ĐANG QUAY..." : spinTarget >= 0 ? "ĐÃ TRÚNG" : "VÒNG QUAY NHÂN PHẨM", cx, wheelY - 23, mFont.CENTER, mFont.tahoma_7_grey);
            mFont.tahoma_7b_white.drawString(g, "Điểm: " + spinPoints + "  |  Chìa: " + SpinKeyCount(spinKeyId), cx, wheelY - 8, mFont.CENTER);
            string[] buttons = { "Quay x1", "Quay x10", "Quay x100" };
            int[] positions = { cx - 83, cx - 25, cx + 33 }; int[] colors = { 0x074E86, 0xAC6904, 0x8A1111 };
            for (int i = 0; i < 3; i++) {
                // The buttons are greyed out while a spin is pending or animating, the same states
                // in which Spin refuses to run.
                ModUiStyle.Box(g, positions[i], wheelY + 7, 50, 24, spinAnimating || spinPending ? 0x394359 : colors[i], spinAnimating || spinPending ? 0x607086 : 0xE8C978);
                mFont.tahoma_7b_yellow.drawString(g, buttons[i], positions[i] + 25, wheelY + 14, mFont.CENTER);
            }
            if (!string.IsNullOrEmpty(spinNotice)) {
                // The notice wraps to the wheel width, and at most two lines are shown.
                string[] lines = mFont.tahoma_7.splitFontArray(spinNotice, Math.Max(100, rw - 70));
                for (int i = 0; i < Math.Min(2, lines.Length); i++) mFont.tahoma_7_white.drawStringBorder(g, lines[i], cx, wheelY + 39 + i * 12, mFont.CENTER, mFont.tahoma_7_grey);
            }
            FeaturePanels.PaintRewardDetail(g);
        }
        /// <summary>
        /// The type byte selects what the reply carries: 0 for wheel slots and key id, 1 for points
        /// and milestones, any other value for the result of a spin.
        /// </summary>
        public static void ReadSpin(Message msg) {
            int type = msg.reader().readUnsignedByte();
            if (type == 0) {
                msg.reader().readByte(); spinKeyId = msg.reader().readShort(); msg.reader().readShort(); spinItems.Clear();
                int count = msg.reader().readUnsignedByte();
                for (int i = 0; i < count; i++) {
                    msg.reader().readByte(); short itemId = msg.reader().readShort(); int qty = msg.reader().readInt(); String info = msg.reader().readUTF(), content = msg.reader().readUTF();
                    int optionCount = msg.reader().readUnsignedByte(); ItemOption[] options = new ItemOption[optionCount];
                    // Unlike the benefit reader, options are built without checking the option
                    // templates.
                    for (int o = 0; o < optionCount; o++) { int id = msg.reader().readUnsignedByte(), param = msg.reader().readInt(); options[o] = new ItemOption(id, param); }
                    ItemTemplate template = ItemTemplates.get(itemId);
                    // Slots with no known template are dropped, so later slots move up one place;
                    // index keeps the server's place, which a spin result counts in.
                    if (template != null) spinItems.Add(new Reward { item = new Item { template = template, quantity = qty, itemOption = options }, icon = template.iconID, quantity = qty, name = template.name, info = info, content = content, index = i });
                }
            } else if (type == 1) {
                spinPoints = msg.reader().readInt(); milestones.Clear();
                int count = msg.reader().readUnsignedByte();
                for (int i = 0; i < count; i++) {
                    int received = msg.reader().readInt(); short itemId = msg.reader().readShort(); int qty = msg.reader().readInt();
                    String info = msg.reader().readUTF(), content = msg.reader().readUTF(); msg.reader().readInt(); int need = msg.reader().readInt();
                    int optionCount = msg.reader().readUnsignedByte(); ItemOption[] options = new ItemOption[optionCount];
                    for (int o = 0; o < optionCount; o++) options[o] = new ItemOption(msg.reader().readUnsignedByte(), msg.reader().readInt());
                    ItemTemplate template = ItemTemplates.get(itemId);
                    // A milestone with no known template is still kept, with a null item, an icon
                    // of -1 (the icon is not drawn) and a fallback name, so milestone indexes stay
                    // aligned with the server.
                    milestones.Add(new Milestone { item = template != null ? new Item { template = template, quantity = qty, itemOption = options } : null, info = info, content = content, index = i, need = need, received = received, icon = template != null ? template.iconID : (short)-1, quantity = qty, name = template != null ? template.name : "Item " + itemId });
                }
            } else {
                // Each server slot reports how many times it was received in the last spin. The
                // first slot with a nonzero count becomes the target, at its place on the wheel.
                int count = msg.reader().readUnsignedByte(); spinTarget = -1;
                for (int i = 0; i < count; i++) {
                    int receivedTimes = msg.reader().readInt();
                    // FindIndex gives -1 when that slot was dropped for lacking a template, and
                    // the next nonzero slot is then tried. For example, counts 0, 3, 1 with slot 1
                    // dropped make slot 2 the target.
                    if (receivedTimes != 0 && spinTarget < 0) spinTarget = spinItems.FindIndex(slot => slot.index == i);
                }
            }
            // Only a type-2 reply that arrives while a spin is pending starts the animation. If no
            // slot was won, pending is cleared, nothing animates and a held-back reward message
            // shows at once.
            if (type == 2 && spinPending) {
                spinPending = false;
                // The animation starts at 45 ms per step from slot 0. The notice reports the
                // requested count and the local count of the key that was used.
                if (spinTarget >= 0) { spinAnimating = true; spinDelay = 45; spinHighlight = 0; spinStartedAt = spinLastStep = mSystem.currentTimeMillis(); spinNotice = "Đã dùng " + spinRequestedCount + " chìa, còn lại " + SpinKeyCount(spinPendingKeyId) + " chìa."; GameScr.info1.addInfo(spinNotice, 0); }
                else ShowDelayedSpinMessage();
            }
            // Any spin reply ends loading, including the loading state set by the timeout.
            spinLoading = false;
            if (spinOpen) ShowSpinMenu();
        }
        public static void ShowSpinMenu() { spinOpen = true; }
        public static void ShowMilestones() { spinOpen = true; }
        public static void ShowSpinItems() { spinOpen = true; }
        /// <summary>
        /// Accepts only 1, 10 or 100 spins, and only when no spin is loading, pending or animating
        /// and the key id is known.
        /// </summary>
        public static void Spin(int count) {
            if (spinLoading || spinPending || spinAnimating || spinKeyId < 0 || (count != 1 && count != 10 && count != 100)) return;
            int keyToSend = spinKeyId; long keyCount = SpinKeyCount(keyToSend);
            // When the wheel's key is short but item 1778 covers the count, that item's count is
            // used instead. The chosen id affects only the local counts and notices, since the
            // request carries just mode byte 1 and the count.
            if (keyCount < count && keyToSend != 1778 && SpinKeyCount(1778) >= count) { keyToSend = 1778; keyCount = SpinKeyCount(keyToSend); }
            spinTarget = -1; delayedSpinMessage = null; delayedSpinAvatar = -1;
            // The refusal is local, and no request is sent.
            if (keyCount < count) { spinNotice = "Bạn không đủ chìa khóa, cần " + count + " chìa, hiện có: " + keyCount + " chìa."; GameScr.info1.addInfo(spinNotice, 0); return; }
            spinPending = true; spinRequestedCount = count; spinPendingKeyId = keyToSend; spinRequestedAt = mSystem.currentTimeMillis(); spinNotice = "Đang xác nhận lượt quay...";
            Send(Cmd.SPIN, w => { w.writeByte(1); w.writeInt(count); });
        }
        /// <summary>
        /// Uses the spin command with mode byte 0 and the milestone's server index.
        /// </summary>
        public static void ClaimMilestone(int index) { Send(Cmd.SPIN, w => { w.writeByte(0); w.writeInt(index); }); }
    }
}
