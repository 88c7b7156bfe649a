/*
 * Runs a set of modal overlay panels: an inventory, a news board, a collection book, a gem ring,
 * an auto-action menu and a dice prediction table, plus a shared item detail popup on top. A
 * single static panel number picks the live view. The Open and Request methods set that number,
 * reset the shared selection, scroll and drag state and, for server-backed views, send a request
 * through Send. The Read methods parse the replies into the static lists that Update and Paint
 * read every frame. Hit areas are not stored: Update rebuilds them from the same Bounds,
 * ScrollBounds and layout helpers that Paint draws with, so the two must change together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game2
{ 
	public static class FeaturePanels
	{
		/// <summary>
		/// General record shared by several parsers, each filling only some fields: recipe
		/// materials use id and value, catalog rules use id, type, option and param, and stored
		/// collection items use id, icon, value, name, info and content.
		/// </summary>
		private class Entry
		{
			public int id;
			public int type;
			public short icon;
			public int value;
			/// <summary>
			/// The string fields start empty rather than null, so paint code can draw them without
			/// null checks.
			/// </summary>
			public string name = "";
			public string info = "";
			public string content = "";
			public int level;
			public int option;
			public int param;
		}

		/// <summary>
		/// One recipe parsed by ReadLaboratory; PaintLab uses its tab string as the list button
		/// label and name, time, info and materials for the right-hand detail.
		/// </summary>
		private class LabRecipe
		{
			public int id;
			public string tab = "";
			public string name = "";
			public string time = "";
			public int reward;
			public string info = "";
			public List<Entry> materials = new List<Entry>();
		}

		/// <summary>
		/// One upgrade step of a gem. Its level is zero-based and is shown as "C" plus level + 1,
		/// and GemOptionText turns option and param into the displayed bonus.
		/// </summary>
		private class GemTier
		{
			public int level;
			public int item;
			public int amount;
			public int option;
			public int param;
		}

		/// <summary>
		/// A level of -1 marks a gem that is not activated yet; PaintGem shows "Chưa kích hoạt" for
		/// any negative level, and ReadGem command 1 overwrites it by position.
		/// </summary>
		private class Gem
		{
			public int id;
			public int level = -1;
			public List<GemTier> tiers = new List<GemTier>();
		}

		/// <summary>
		/// Zero means no panel. Otherwise 1 is inventory, 2 news, 4 collection, 5 gem, 6 auto menu
		/// and 7 prediction, and ScrollBounds and the title chain also lay out a 3 for the recipe
		/// list.
		/// </summary>
		private static int panel;
		/// <summary>
		/// Meaning depends on the panel: for inventory 0 is the bag grid and 1 the box grid, and
		/// for the collection it is the category index 0 to 4 used to index collection,
		/// collectionCatalog and collectionNames.
		/// </summary>
		private static int tab;
		/// <summary>
		/// -1 means nothing is selected; Open resets it, and a few openers set it again afterwards.
		/// </summary>
		private static int selected;
		/// <summary>
		/// Pixel offset of the panel's main scroll view from ScrollBounds; Update clamps it to that
		/// view's max every frame, so shrinking content cannot leave it past the end.
		/// </summary>
		private static int scroll;

		/// <summary>
		/// Item shown in the inventory info pane, with inventoryWhere (0 body, 1 bag, 2 box) and
		/// inventoryIndex locating it. ValidateInventoryItem rechecks the pair each frame.
		/// </summary>
		private static Item inventoryItem;
		private static int inventoryWhere;
		private static int inventoryIndex;
		private static int inventoryScroll;
		private static int inventoryDragY;
		private static int inventoryDragStart;
		private static int inventoryStars;
		private static bool inventoryDragging;
		private static bool inventoryDragged;
		/// <summary>
		/// inventoryLines and inventoryFonts are parallel: InventoryText always adds one entry to
		/// each, so line i is drawn with font i.
		/// </summary>
		private static readonly List<string> inventoryLines = new List<string>();
		private static readonly List<mFont> inventoryFonts = new List<mFont>();

		/// <summary>
		/// When non-null, the detail popup takes over all input in Update and is painted over the
		/// panel.
		/// </summary>
		private static Item detailItem;
		private static string[] detailLines;
		private static int detailScroll;
		/// <summary>
		/// Cache keys for NewsLines; -1 never equals a real selection and width pair, so setting
		/// them to -1 forces the body to be wrapped again.
		/// </summary>
		private static int newsCachedSelection = -1;
		private static int newsCachedWidth = -1;
		private static int newsTitleWidth = -1;
		private static string[] newsLines = new string[0];
		private static readonly List<string> newsShortTitles = new List<string>();
		/// <summary>
		/// autoLabels and autoActions are parallel: the button at index i shows autoLabels[i] and
		/// passes autoActions[i] to ModFunc.perform.
		/// </summary>
		private static readonly string[] autoLabels = new[] { "Bản đồ", "Luyện tập", "Nhặt đồ", "Đệ tử", "BOSS", "Khác" };
		private static readonly int[] autoActions = new[] { 883, 45, 89, 16, 32, 53 };
		/// <summary>
		/// Three dice faces from the last full prediction reply; they are shown only when
		/// predictionResult is set and no roll is running.
		/// </summary>
		private static readonly int[] predictionDice = new int[3];
		/// <summary>
		/// One value per past round, oldest first. 0 is drawn as Lớn and any other value as Nhỏ.
		/// </summary>
		private static readonly List<int> predictionHistory = new List<int>();
		private static readonly List<string> predictionChat = new List<string>();
		private static string predictionNotice = "";
		private static int newsDetailScroll;
		private static bool newsDragging;
		private static bool newsDragged;
		private static int newsDragY;
		private static int newsDragStart;
		private static bool predictionLoading;
		private static bool predictionEnabled;
		private static bool predictionRolling;
		private static bool predictionResult;
		private static int predictionRound;
		private static int predictionLargePlayers;
		private static int predictionSmallPlayers;
		/// <summary>
		/// Seconds left as of the last reply; PredictionRemaining subtracts the time elapsed since
		/// predictionUpdated, so the countdown moves between polls.
		/// </summary>
		private static long predictionSeconds;
		private static long predictionUpdated;
		private static long predictionLargeTotal;
		private static long predictionSmallTotal;
		/// <summary>
		/// Time in milliseconds of the next automatic state poll; Update resends the state request
		/// every 2000 ms while panel 7 is open.
		/// </summary>
		private static long predictionNextRefresh;
		/// <summary>
		/// One drag state shared by the main scroll view and the detail popup. Only one of them
		/// handles input in a given frame, because the popup returns from Update early.
		/// </summary>
		private static bool dragging;
		private static bool dragged;
		private static int dragY;
		private static int dragStart;
		private static readonly List<string> newsTitle = new List<string>();
		private static readonly List<string> newsBody = new List<string>();
		private static readonly List<LabRecipe> recipes = new List<LabRecipe>();
		/// <summary>
		/// Stored items per category, indexed 0 to 4 and replaced by ReadCollection commands 1 to 5
		/// (command minus one).
		/// </summary>
		private static readonly List<Entry>[] collection =
		{
			new List<Entry>(), new List<Entry>(), new List<Entry>(), new List<Entry>(), new List<Entry>()
		};
		private static readonly List<Gem> gems = new List<Gem>();

		/// <summary>
		/// Collectible rules per category, rebuilt by ReadCollection command 0; CollectionRule and
		/// CollectionBag use it to decide which bag items may be stored.
		/// </summary>
		private static readonly List<Entry>[] collectionCatalog =
		{
			new List<Entry>(), new List<Entry>(), new List<Entry>(), new List<Entry>(), new List<Entry>()
		};
		/// <summary>
		/// Tab labels in category order, so index i labels collection[i] and collectionCatalog[i].
		/// </summary>
		private static readonly string[] collectionNames = { "Cải trang", "Phụ kiện", "Pet", "Linh thú", "Thú cưỡi" };
		private static bool collectionActive;
		private static bool gemActive;
		private static bool collectionLoaded;
		/// <summary>
		/// When true the left column shows the CollectionSummary totals instead of the stored item
		/// rows.
		/// </summary>
		private static bool collectionInfo;
		private static bool collectionDetail;
		/// <summary>
		/// True when the detail was opened from a stored row (button "Lấy ra"), false when opened
		/// from a bag item (button "Sử dụng"); UpdateDetail sends this as the first byte after 6.
		/// </summary>
		private static bool collectionDetailStored;
		private static int collectionLeftScroll;
		private static int collectionLeftDragY;
		private static int collectionLeftDragStart;
		private static int collectionDetailTab;
		private static int collectionDetailId;
		private static bool collectionLeftDragging;
		private static bool collectionLeftDragged;
		/// <summary>
		/// Style and content objects are created once and reused by every PredictionText call,
		/// which overwrites their font, size, colour and text each time.
		/// </summary>
		private static GUIStyle predictionTextStyle;
		private static readonly GUIContent predictionTextContent = new GUIContent();
		private static Texture2D predictionSkin;
		private static Texture2D predictionFaces;
		/// <summary>
		/// Width the chat was last wrapped at; -1 forces PredictionCachedChat to rewrap after new
		/// chat data arrives.
		/// </summary>
		private static int predictionChatWidth = -1;
		private static string[] predictionWrappedChat = new string[0];
		/// <summary>
		/// Design size of the prediction artwork. Every prediction coordinate is given in this
		/// space and scaled by w / 1655 and h / 950 into the actual bounds.
		/// </summary>
		private const float PredictionDesignW = 1655f;
		private const float PredictionDesignH = 950f;
		/// <summary>
		/// Wraps the selected news body only when the selection or width changes and otherwise
		/// returns the cached array. Both UpdateNewsBody (sw - 10) and PaintNews pass w - nw - 32,
		/// so the cache is not rebuilt twice per frame. An out-of-range selection yields an empty
		/// array.
		/// </summary>
		private static string[] NewsLines(int width)
		{ if (newsCachedSelection != selected || newsCachedWidth != width) { newsCachedSelection = selected; newsCachedWidth = width; newsLines = selected >= 0 && selected < newsBody.Count ? mFont.tahoma_7.splitFontArray(newsBody[selected], width) : new string[0]; } return newsLines; }
		/// <summary>
		/// Shortens each title one character at a time until it fits the width or drops to 3
		/// characters, and appends ".." when anything was cut. It rebuilds only when the width
		/// changes, which is why OpenNews resets newsTitleWidth to -1 when the titles change.
		/// </summary>
		private static void PrepareNewsTitles(int width)
		{ if (newsTitleWidth == width) return; newsTitleWidth = width; newsShortTitles.Clear(); foreach (var title in newsTitle) { var r = title; while (r.Length > 3 && mFont.tahoma_7b_dark.getWidthExactOf(r) > width) r = r.Substring(0, r.Length - 1); newsShortTitles.Add(r == title ? r : r + ".."); } }

		public static bool IsOpen()
		{
			return panel != 0;
		}

		/// <summary>
		/// Clears the popup and all pointer events as well as the panel, so the click that closed
		/// it is not also handled by the screen underneath.
		/// </summary>
		public static void Close()
		{
			panel = 0;
			detailItem = null;
			dragging = false;
			GameCanvas.clearAllPointerEvent();
		}

		/// <summary>
		/// The fields below are only set when ReadPredictionCurrency finds its optional trailing
		/// block; predictionGoldSupported tells whether they are current.
		/// </summary>
		private static bool predictionGoldSupported;
		private static int predictionCurrency;
		private static int predictionGoldLargePlayers;
		private static int predictionGoldSmallPlayers;
		private static long predictionGoldLargeTotal;
		private static long predictionGoldSmallTotal;
		private static int predictionSilverRate;
		private static int predictionGoldRate;
		private static long predictionSilverOwnLarge;
		private static long predictionSilverOwnSmall;
		private static long predictionGoldOwnLarge;
		private static long predictionGoldOwnSmall;
		private static int predictionPendingRewards;

		/// <summary>
		/// Closes the other feature panels first, then resets every shared per-panel state. Callers
		/// that need a different starting selection must set it after this call, as OpenNews and
		/// RequestGem do.
		/// </summary>
		private static void Open(int value)
		{ ServerFeatureUI.ClosePanels(); panel = value; detailItem = null; inventoryItem = null; inventoryDragging = false; tab = 0; selected = -1; scroll = 0; dragging = false; GameCanvas.menu.showMenu = false; GameCanvas.clearAllPointerEvent(); }

		/// <summary>
		/// The writer callback runs synchronously before the message is sent and cleaned up.
		/// Lambdas that capture fields such as selected or tab therefore write their values at call
		/// time.
		/// </summary>
		private static void Send(int command, Action<myWriter> write)
		{
			var message = new Message(command);
			write(message.writer());
			Session_ME.gI().sendMessage(message);
			message.cleanup();
		}

		public static void OpenInventory()
		{
			Open(1);
		}

		/// <summary>
		/// Invalidates the title and body caches before the lists are replaced. titles and bodies
		/// pair by index. The selection is set after Open, because Open resets it to -1; an empty
		/// list stays at -1 and shows the empty message.
		/// </summary>
		public static void OpenNews(List<string> titles, List<string> bodies)
		{
			newsCachedSelection = -1; newsCachedWidth = -1; newsTitleWidth = -1; newsTitle.Clear(); newsBody.Clear();
			newsTitle.AddRange(titles);
			newsBody.AddRange(bodies);
			Open(2);
			selected = newsTitle.Count > 0 ? 0 : -1;
			newsDetailScroll = 0;
			newsDragging = false;
		}

		public static void OpenAuto()
		{
			Open(6);
		}

		public static void RequestLaboratory()
		{
		}

		/// <summary>
		/// Clears collectionLoaded so both panes show loading text until the command 0 catalog
		/// reply arrives and triggers the per-category requests.
		/// </summary>
		public static void RequestCollection()
		{
			Open(4);
			collectionLoaded = false;
			collectionInfo = false;
			collectionLeftScroll = 0;
			collectionLeftDragging = false;
			Send(Cmd.COLLECTION, w => w.writeByte(0));
		}

		/// <summary>
		/// Selects the first gem so the detail side has a target as soon as the list arrives.
		/// </summary>
		public static void RequestGem()
		{
			Open(5);
			selected = 0;
			Send(Cmd.GEM, w => { w.writeByte(0); w.writeByte(0); });
		}

		/// <summary>
		/// Starts in the silver currency and marks loading, which blocks wagers in UpdatePrediction
		/// until the first command 0 reply. The first automatic poll is 2 s after this request.
		/// </summary>
		public static void RequestPrediction()
		{
			Open(7);
			predictionCurrency = 0;
			predictionGoldSupported = false;
			predictionLoading = true;
			predictionNextRefresh = mSystem.currentTimeMillis() + 2000L;
			Send(Cmd.PREDICTION, w => w.writeByte(0));
		}

		/// <summary>
		/// 86% of the screen width with a 330 px floor; an 800 px wide canvas gives 688.
		/// </summary>
		private static int PanelWidth()
		{
			return Math.Max(330, GameCanvas.w * 86 / 100);
		}

		/// <summary>
		/// 84% of the screen height with a 220 px floor; a 480 px tall canvas gives 403.
		/// </summary>
		private static int PanelHeight()
		{
			return Math.Max(220, GameCanvas.h * 84 / 100);
		}

		/// <summary>
		/// Centres the standard panel on screen. The prediction panel instead uses
		/// PredictionBounds, which keeps the artwork's aspect ratio.
		/// </summary>
		private static void Bounds(out int x, out int y, out int w, out int h)
		{ if (panel == 7) { PredictionBounds(out x, out y, out w, out h); return; } w = PanelWidth(); h = PanelHeight(); x = (GameCanvas.w - w) / 2; y = (GameCanvas.h - h) / 2; }

		private static bool Hit(int x, int y, int w, int h)
		{
			return GameCanvas.isPointerHoldIn(x, y, w, h);
		}

		/// <summary>
		/// Gives the rectangle of the current panel's main scroll view and its maximum scroll.
		/// Update uses it for hit testing and Paint for drawing, so both stay aligned. The default
		/// is a left column taking a third of the width, which the news list uses; max is the
		/// content height minus the view height, never negative.
		/// </summary>
		private static void ScrollBounds(int x, int y, int w, int h, out int sx, out int sy, out int sw, out int sh, out int max)
		{
			sx = x + 8;
			sy = y + 40;
			sw = Math.Max(105, w / 3) - 12;
			sh = h - 50;
			int content = 0;
			if (panel == 1)
			{
				sx = x + w / 2 + 4;
				sy = y + 83;
				sw = w / 2 - 16;
				sh = h - 95;
				// Bag or box items fill rows of five, rounded up, each InventoryStep pixels tall.
				// For example, 23 items at w = 800 give (23 + 4) / 5 = 5 rows of 76 px, so content
				// is 380.
				content = (((tab == 0 ? Char.myCharz().arrItemBag : Char.myCharz().arrItemBox).Length + 4) / 5) * InventoryStep(w);
			}
			else if (panel == 2)
			{
				// Each news title row is 32 px, plus 5 px of padding at the bottom.
				content = newsTitle.Count * 32 + 5;
			}
			else if (panel == 3)
			{
				sw = Math.Max(110, w / 3) - 12;
				content = recipes.Count * 31 + 8;
			}
			else if (panel == 4)
			{
				int left = w * 38 / 100;
				sx = x + left + 4;
				sy = y + 65;
				sw = w - left - 14;
				sh = h - 77;
				// The grid uses 42 px cells with at least 3 columns; the row count rounds up, and
				// each row is 45 px.
				int columns = Math.Max(3, (w - left - 20) / 42);
				content = ((CollectionBag().Count + columns - 1) / columns) * 45 + 4;
			}
			else if (panel == 5)
			{
				sx = x + w / 2 + 12;
				sy = y + 92;
				sw = w / 2 - 36;
				sh = h - 130;
				// The gem detail text uses 14 px per wrapped line, the same step PaintGem draws
				// with.
				content = GemLines(sw).Length * 14;
			}
			else if (panel == 7)
			{
				// The chat strip starts at design (48, 688) and is 1515 by 109 design units,
				// scaled into the current bounds.
				sx = x + (int)(48f * w / PredictionDesignW);
				sy = y + (int)(688f * h / PredictionDesignH);
				sw = (int)(1515f * w / PredictionDesignW);
				sh = (int)(109f * h / PredictionDesignH);
				// Chat is wrapped at 85% of the strip width, at least 20 px, and PaintPrediction
				// uses the same width so the cached wrap is shared.
				content = PredictionCachedChat(Math.Max(20, sw * 85 / 100)).Length * PredictionChatStep(h);
			}
			else
			{
				// Panels without a scroll list, such as the auto menu, get a zero-size area, so
				// Hit never matches and max stays 0.
				sw = 0;
				sh = 0;
			}
			// For example, content 380 in a 308 px view gives a max scroll of 72.
			max = Math.Max(0, content - sh);
		}

		/// <summary>
		/// True when the pointer is inside the main scroll view. Item clicks check this first, so
		/// rows scrolled out of view cannot be hit through the clipped area.
		/// </summary>
		private static bool InScrollView(int x, int y, int w, int h)
		{ int sx, sy, sw, sh; int max; ScrollBounds(x, y, w, h, out sx, out sy, out sw, out sh, out max); return Hit(sx, sy, sw, sh); }

		/// <summary>
		/// Input runs in this order each frame: the prediction poll, the modal detail popup,
		/// panel-specific scroll panes that can consume the frame, the main scroll view, and
		/// finally click dispatch on release. Each earlier stage returns early, so later stages
		/// never see the same pointer events.
		/// </summary>
		public static void Update()
		{
			if (panel == 0)
			{
				return;
			}
			// This poll comes before the detail check, so the prediction state keeps refreshing
			// even while a popup covers the table.
			if (panel == 7 && mSystem.currentTimeMillis() >= predictionNextRefresh) { predictionNextRefresh = mSystem.currentTimeMillis() + 2000L; Send(Cmd.PREDICTION, w => w.writeByte(0)); }
			if (detailItem != null)
			{
				UpdateDetail();
				return;
			}
			int x, y, w, h;
			Bounds(out x, out y, out w, out h);
			if (panel == 1)
			{
				// Revalidates first so an item that was used, moved or emptied drops out before
				// the info pane handles input for it.
				ValidateInventoryItem();
				if (UpdateInventoryInfo(x, y, w, h))
				{
					return;
				}
			}
			if (panel == 2 && UpdateNewsBody(x, y, w, h))
			{
				return;
			}
			if (panel == 4 && UpdateCollectionLeft(x, y, w, h))
			{
				return;
			}
			int sx, sy, sw, sh, max;
			ScrollBounds(x, y, w, h, out sx, out sy, out sw, out sh, out max);
			// Re-clamps after content changes, for example when the bag shrinks while scrolled to
			// the bottom.
			scroll = Math.Min(scroll, max);
			if (GameCanvas.pXYScrollMouse != 0)
			{
				if (GameCanvas.isMouseFocus(sx, sy, sw, sh))
				{
					scroll = Math.Max(0, Math.Min(max, scroll - GameCanvas.pXYScrollMouse * 12));
				}
				// The wheel delta is consumed even when the mouse is outside the view, so it does
				// not carry over into later frames.
				GameCanvas.pXYScrollMouse = 0;
			}
			// A drag starts only on a fresh press inside the view. Clearing isPointerJustDown
			// keeps other handlers in this frame from treating the same press as new.
			if (!dragging && GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && Hit(sx, sy, sw, sh))
			{
				dragging = true;
				dragged = false;
				dragY = GameCanvas.py;
				dragStart = scroll;
				GameCanvas.isPointerJustDown = false;
			}
			if (dragging)
			{
				if (GameCanvas.isPointerDown || GameCanvas.isPointerJustRelease)
				{
					int d = GameCanvas.py - dragY;
					// Movement up to 3 px still counts as a tap. Past that the gesture becomes a
					// drag and can no longer fire a click.
					if (Math.Abs(d) > 3)
					{
						dragged = true;
					}
					if (dragged)
					{
						// Scrolling is relative to where the drag began: moving the pointer 40 px
						// up from a start of 10 gives 50, clamped to 0..max.
						scroll = Math.Max(0, Math.Min(max, dragStart - d));
					}
				}
			}
			if (GameCanvas.isPointerJustRelease)
			{
				// A release is a click only if the platform flagged a click and no drag moved past
				// the threshold. Any other release just clears events, so a scroll gesture never
				// triggers buttons.
				bool click = GameCanvas.isPointerClick && (!dragging || !dragged);
				dragging = false;
				dragged = false;
				if (!click)
				{
					GameCanvas.clearAllPointerEvent();
					return;
				}
				// The prediction close target is the design-space X drawn by PaintPredictionFrame;
				// other panels use a fixed 22 px box at the top right, matching ModUiStyle.Close.
				if (panel == 7 ? PredictionHit(x, y, w, h, 1568f, 22f, 64f, 64f) : Hit(x + w - 30, y + 6, 22, 22))
				{
					panel = 0;
					GameCanvas.clearAllPointerEvent();
					return;
				}
				if (panel == 1)
				{
					UpdateInventory(x, y, w, h);
				}
				else if (panel == 2)
				{
					UpdateNews(x, y, w, h);
				}
				else if (panel == 4)
				{
					UpdateCollection(x, y, w, h);
				}
				else if (panel == 5)
				{
					UpdateGem(x, y, w, h);
				}
				else if (panel == 6)
				{
					UpdateAuto(x, y, w, h);
				}
				else if (panel == 7)
				{
					UpdatePrediction(x, y, w, h);
				}
				// Events are cleared after dispatch so a click handled here does not reach
				// anything drawn underneath.
				GameCanvas.clearAllPointerEvent();
			}
		}

		/// <summary>
		/// 0 maps to equipped body slots, 1 to the bag, and any other value to the box;
		/// UpdateInventory maps tab 0 to 1 and tab 1 to 2.
		/// </summary>
		private static Item[] InventorySource(int where)
		{
			var body = Char.myCharz();
			if (where == 1)
			{
				return body.arrItemBag;
			}
			return where == 0 ? body.arrItemBody : body.arrItemBox;
		}

		/// <summary>
		/// Drops the selection when its slot no longer holds the same object or its quantity is
		/// zero or less. ReferenceEquals compares identity, so a different item that landed at the
		/// same index also counts as a change.
		/// </summary>
		private static void ValidateInventoryItem()
		{
			if (inventoryItem == null)
			{
				return;
			}
			var source = InventorySource(inventoryWhere);
			if (source == null || inventoryIndex < 0 || inventoryIndex >= source.Length || !ReferenceEquals(source[inventoryIndex], inventoryItem) || inventoryItem.quantity <= 0)
			{
				inventoryItem = null;
				inventoryDragging = false;
			}
		}

		/// <summary>
		/// Left half of the inventory panel, used for both the character overview and the selected
		/// item's info card.
		/// </summary>
		private static void InventoryInfoBounds(int x, int y, int w, int h, out int sx, out int sy, out int sw, out int sh)
		{
			sx = x + 12;
			sy = y + 60;
			sw = w / 2 - 22;
			sh = h - 72;
		}

		/// <summary>
		/// The auto-item toggle is offered only for bag items that are already in the auto list or
		/// can be added to it.
		/// </summary>
		private static bool ShowInventoryAutoItem()
		{
			return inventoryWhere == 1 && inventoryItem != null && (ModFunc.GI().HasAutoItem(inventoryItem) || ModFunc.CanAddAutoItem(inventoryItem));
		}

		/// <summary>
		/// Footer height under the info text: 28 px for one row of buttons, or 48 px for a second
		/// row when a bag item can also be given to the pet or toggled for auto.
		/// </summary>
		private static int InventoryFooter()
		{
			return inventoryWhere != 1 || (!Char.myCharz().havePet && !ShowInventoryAutoItem()) ? 28 : 48;
		}

		/// <summary>
		/// Wraps the text at the given width; null becomes an empty string before splitting.
		/// </summary>
		private static void InventoryText(string text, mFont font, int width)
		{ foreach (var line in font.splitFontArray(text ?? "", width)) { inventoryLines.Add(line); inventoryFonts.Add(font); } }

		/// <summary>
		/// Prefers the itemOption array and reads the options vector only when that array is null.
		/// Entries without an option template are skipped in both cases.
		/// </summary>
		private static List<ItemOption> InventoryOptions(Item item)
		{
			var options = new List<ItemOption>();
			if (item.itemOption != null)
			{
				foreach (var option in item.itemOption)
				{ if (option != null && option.optionTemplate != null) options.Add(option); }
			}
			else if (item.options != null)
			{
				for (int i = 0; i < item.options.size(); i++)
				{ var option = item.options.elementAt(i) as ItemOption; if (option != null && option.optionTemplate != null) options.Add(option); }
			}
			return options;
		}

		/// <summary>
		/// Builds the info card's text once, at selection time, rather than each frame. Option
		/// template 107 is not printed; its largest param becomes the star count. Template 102 is
		/// also left out. The strength requirement line turns red when it exceeds the character's
		/// current power.
		/// </summary>
		private static void SelectInventoryItem(Item item, int where, int index, int width)
		{
			if (item?.template == null) return;
			inventoryItem = item;
			inventoryWhere = where;
			inventoryIndex = index;
			inventoryScroll = 0;
			inventoryDragging = false;
			inventoryLines.Clear();
			inventoryFonts.Clear();
			InventoryText("Số lượng: " + NinjaUtil.getMoneys(item.quantity), mFont.tahoma_7b_red, width);
			inventoryStars = 0;
			foreach (var option in InventoryOptions(item))
			{
				if (option.optionTemplate.id == 107) inventoryStars = Math.Max(inventoryStars, option.param);
				else if (option.optionTemplate.id != 102) InventoryText(option.getOptionString(), mFont.tahoma_7b_green, width);
			}
			if (item.template.strRequire > 1)
				InventoryText("Yêu cầu sức mạnh: " + Res.formatNumber(item.template.strRequire), item.template.strRequire > Char.myCharz().cPower ? mFont.tahoma_7b_red : mFont.tahoma_7b_green, width);
			InventoryText("------", mFont.tahoma_7_grey, width);
			InventoryText(item.template.description, mFont.tahoma_7_grey, width);
		}

		/// <summary>
		/// Scroll handling for the info text, which starts 48 px below the card top and ends above
		/// the footer. It returns true only while a drag that began in the text is active, which
		/// makes Update skip its other input for that frame. For example, 30 lines at 12 px in a
		/// 200 px area give a max scroll of 160.
		/// </summary>
		private static bool UpdateInventoryInfo(int x, int y, int w, int h)
		{
			if (inventoryItem == null) return false;
			int sx, sy, sw, sh;
			InventoryInfoBounds(x, y, w, h, out sx, out sy, out sw, out sh);
			sy += 48;
			sh -= 48 + InventoryFooter();
			int max = Math.Max(0, inventoryLines.Count * 12 - sh);
			inventoryScroll = Math.Min(inventoryScroll, max);
			if (GameCanvas.pXYScrollMouse != 0 && GameCanvas.isMouseFocus(sx + 6, sy, sw - 12, sh))
			{
				inventoryScroll = Math.Max(0, Math.Min(max, inventoryScroll - GameCanvas.pXYScrollMouse * 12));
				GameCanvas.pXYScrollMouse = 0;
			}
			if (!inventoryDragging && GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && Hit(sx + 6, sy, sw - 12, sh))
			{ inventoryDragging = true; inventoryDragged = false; inventoryDragY = GameCanvas.py; inventoryDragStart = inventoryScroll; GameCanvas.isPointerJustDown = false; }
			// With no drag active it returns false, so taps on the card's buttons still reach
			// UpdateInventory through Update's click dispatch.
			if (!inventoryDragging) return false;
			int delta = GameCanvas.py - inventoryDragY;
			if (Math.Abs(delta) > 3) inventoryDragged = true;
			if (inventoryDragged) inventoryScroll = Math.Max(0, Math.Min(max, inventoryDragStart - delta));
			// The drag ends and events are cleared on release, and because the method returns
			// true, a release inside the text never becomes a click.
			if (GameCanvas.isPointerJustRelease) { inventoryDragging = false; GameCanvas.clearAllPointerEvent(); }
			return true;
		}

		/// <summary>
		/// Service calls take an sbyte slot, so any index above 127 is refused. The selection is
		/// cleared before the request is sent, which returns the pane to the character overview.
		/// Body and box items only offer taking out. For bag items the action number follows the
		/// button order in PaintInventoryInfo, with 3 being the pet button.
		/// </summary>
		private static void InventoryAction(int action)
		{
			ValidateInventoryItem();
			if (inventoryItem == null || inventoryIndex > sbyte.MaxValue) return;
			sbyte index = (sbyte)inventoryIndex;
			var item = inventoryItem;
			int from = inventoryWhere;
			inventoryItem = null;
			inventoryDragging = false;
			if (from == 0) Service.gI().getItem(5, index);
			else if (from == 2) Service.gI().getItem(0, index);
			else if (action == 0) { if (item.isTypeBody()) Service.gI().getItem(4, index); else Service.gI().useItem(0, 1, index, -1); }
			else if (action == 1) Service.gI().getItem(1, index);
			else if (action == 2) Service.gI().useItem(1, 1, index, -1);
			else if (action == 3 && Char.myCharz().havePet) Service.gI().getItem(6, index);
		}

		/// <summary>
		/// The tab buttons come first and reset the selection. Next are the info card's close and
		/// action buttons, or the body slots when nothing is selected. Last is the bag or box grid,
		/// which only reacts inside the scroll view.
		/// </summary>
		private static void UpdateInventory(int x, int y, int w, int h)
		{
			if (Hit(x + w / 2 + 12, y + 53, 65, 22)) { tab = 0; selected = -1; scroll = 0; inventoryItem = null; return; }
			if (Hit(x + w / 2 + 82, y + 53, 65, 22)) { tab = 1; selected = -1; scroll = 0; inventoryItem = null; return; }
			int infoX, infoY, infoW, infoH;
			InventoryInfoBounds(x, y, w, h, out infoX, out infoY, out infoW, out infoH);
			if (inventoryItem != null)
			{
				if (Hit(infoX + infoW - 26, infoY + 4, 22, 22)) { inventoryItem = null; return; }
				// Three buttons share the card width with 3 px gaps; infoW = 378 gives buttons 120
				// px wide.
				int actionWidth = (infoW - 18) / 3;
				int actionY = infoY + infoH - InventoryFooter() + 4;
				if (inventoryWhere != 1)
				{
					if (Hit(infoX + 6, actionY, actionWidth, 20)) { InventoryAction(0); return; }
				}
				else
				{
					// The second button row holds the pet button on the left and the auto toggle
					// in the middle column, at the same x positions PaintInventoryInfo draws them.
					for (int action = 0; action < 3; action++)
						if (Hit(infoX + 6 + action * (actionWidth + 3), actionY, actionWidth, 20)) { InventoryAction(action); return; }
					if (Char.myCharz().havePet && Hit(infoX + 6, actionY + 23, actionWidth, 20)) { InventoryAction(3); return; }
					// Flips membership: an item already in the auto list is removed, and any other
					// eligible item is added.
					if (ShowInventoryAutoItem() && Hit(infoX + 6 + actionWidth + 3, actionY + 23, actionWidth, 20)) { var mod = ModFunc.GI(); mod.AddOrRemoveAutoItem(inventoryItem, !mod.HasAutoItem(inventoryItem)); return; }
				}
			}
			else
			{
				var body = Char.myCharz();
				int slotCount = body.arrItemBody == null ? 0 : body.arrItemBody.Length;
				for (int slot = 0; slot < slotCount; slot++)
				{ int sx, sy, size; InventoryBodySlot(x, y, w, h, slot, slotCount, out sx, out sy, out size); if (Hit(sx, sy, size, size)) { SelectInventoryItem(body.arrItemBody[slot], 0, slot, infoW - 14); return; } }
			}
			// Grid cells are five to a row, shifted up by scroll, with 4 px gaps inside each
			// InventoryStep cell, matching PaintInventory.
			var source = InventorySource(tab == 0 ? 1 : 2);
			if (source == null) return;
			int gx = x + w / 2 + 4;
			int gy = y + 83;
			int cell = InventoryStep(w);
			if (!InScrollView(x, y, w, h)) return;
			for (int i = 0; i < source.Length; i++)
				if (Hit(gx + (i % 5) * cell, gy + (i / 5) * cell - scroll, cell - 4, cell - 4)) { selected = i; SelectInventoryItem(source[i], tab == 0 ? 1 : 2, i, infoW - 14); return; }
		}

		/// <summary>
		/// Places equipped slots. The first ten run down the left and right edges in two columns of
		/// five; any extra slots form centred rows above the stats box, counted upward from the
		/// bottom. The slot size is clamped to 12..27; for example infoH = 331 gives (331 - 80) / 5
		/// - 2 = 48, clamped to 27. A partial last row is centred using the number of slots it
		/// actually shows.
		/// </summary>
		private static void InventoryBodySlot(int x, int y, int w, int h, int index, int count, out int sx, out int sy, out int slot)
		{
			int infoX, infoY, infoW, infoH;
			InventoryInfoBounds(x, y, w, h, out infoX, out infoY, out infoW, out infoH);
			slot = Math.Min(27, Math.Max(12, (infoH - 80) / 5 - 2));
			if (index < 10)
			{ sx = index < 5 ? infoX + 6 : infoX + infoW - slot - 6; sy = infoY + 22 + (index % 5) * (slot + 2); return; }
			int bodyWidth = infoW - slot * 2 - 20;
			int columns = Math.Max(1, bodyWidth / (slot + 2));
			int rows = (count - 10 + columns - 1) / columns;
			int offset = index - 10;
			int row = offset / columns;
			int shown = Math.Min(columns, count - 10 - row * columns);
			sx = infoX + slot + 10 + (bodyWidth - shown * (slot + 2) + 2) / 2 + (offset % columns) * (slot + 2);
			// Rows are counted from the bottom, so row 0 sits highest and the final row sits just
			// above the stats box.
			sy = infoY + infoH - 58 - slot - 4 - ((rows - 1 - row) * (slot + 2));
		}

		private static void InventoryActionButton(mGraphics g, string label, int x, int y, int w)
		{
			ModUiStyle.Box(g, x, y, w, 20, 0x17282D, 0x72C7D1);
			mFont.tahoma_7b_white.drawString(g, label, x + w / 2, y + 5, mFont.CENTER);
		}

		/// <summary>
		/// Draws the selected item's card: an icon and a clipped name, up to 30 stars wrapped into
		/// 8 px columns, a divider, the scrollable text and the action footer. The text area and
		/// footer are computed the same way as in UpdateInventoryInfo and UpdateInventory.
		/// </summary>
		private static void PaintInventoryInfo(mGraphics g, int x, int y, int w, int h)
		{
			int sx, sy, sw, sh;
			InventoryInfoBounds(x, y, w, h, out sx, out sy, out sw, out sh);
			ModUiStyle.Box(g, sx, sy, sw, sh, 0xFFFFFF, 0xFFFFFF);
			SmallImage.drawSmallImage(g, inventoryItem.template.iconID, sx + 14, sy + 13, 0, mGraphics.VCENTER | mGraphics.HCENTER);
			g.setClip(sx + 28, sy + 5, sw - 56, 23);
			mFont.tahoma_7b_blue.drawString(g, inventoryItem.template.name, sx + 29, sy + 12, mFont.LEFT);
			g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
			ModUiStyle.Close(g, sx + sw - 26, sy + 4);
			int stars = Math.Min(inventoryStars, 30);
			int starColumns = Math.Max(1, (sw - 16) / 8);
			for (int i = 0; i < stars; i++)
				mFont.tahoma_7b_blue.drawString(g, "★", sx + 8 + (i % starColumns) * 8, sy + 28 + (i / starColumns) * 9, mFont.LEFT);
			g.setColor(0x202020);
			g.fillRect(sx + 6, sy + 45, sw - 12, 1);

			int footer = InventoryFooter();
			int textHeight = sh - 48 - footer;
			g.setClip(sx + 6, sy + 48, sw - 12, textHeight);
			// Draws only the lines that can intersect the visible window; the end index rounds up
			// so a partly visible last line is included.
			for (int i = Math.Max(0, inventoryScroll / 12); i < Math.Min(inventoryLines.Count, (inventoryScroll + textHeight + 11) / 12); i++)
				inventoryFonts[i].drawString(g, inventoryLines[i], sx + 7, sy + 48 + i * 12 - inventoryScroll, mFont.LEFT);
			g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
			int max = Math.Max(0, inventoryLines.Count * 12 - textHeight);
			if (max > 0)
			{ g.setColor(0x666666); g.fillRect(sx + sw - 5, sy + 49, 1, textHeight - 2); int thumbH = Math.Max(8, textHeight * textHeight / (inventoryLines.Count * 12)); g.setColor(0x17282D); g.fillRect(sx + sw - 6, sy + 48 + (textHeight - thumbH) * inventoryScroll / max, 3, thumbH); }

			int actionWidth = (sw - 18) / 3;
			int actionY = sy + sh - footer + 4;
			if (inventoryWhere != 1)
				InventoryActionButton(g, "Lấy ra", sx + 6, actionY, actionWidth);
			else
			{
				string[] labels = { "Dùng", "Cất vào", "Vứt ra" };
				for (int i = 0; i < 3; i++) InventoryActionButton(g, labels[i], sx + 6 + i * (actionWidth + 3), actionY, actionWidth);
				if (Char.myCharz().havePet) InventoryActionButton(g, "Cho đệ", sx + 6, actionY + 23, actionWidth);
				if (ShowInventoryAutoItem()) InventoryActionButton(g, ModFunc.GI().HasAutoItem(inventoryItem) ? "Bỏ Auto" : "Thêm Auto", sx + 6 + actionWidth + 3, actionY + 23, actionWidth);
			}
		}

		/// <summary>
		/// Title rows are 32 px apart starting at y + 45, offset by scroll; selecting one resets
		/// the body scroll to the top.
		/// </summary>
		private static void UpdateNews(int x, int y, int w, int h)
		{
			int nw = Math.Max(105, w / 3);
			if (!InScrollView(x, y, w, h)) return;
			for (int i = 0; i < newsTitle.Count; i++)
				if (Hit(x + 10, y + 45 + i * 32 - scroll, nw - 16, 28)) { selected = i; newsDetailScroll = 0; return; }
		}

		/// <summary>
		/// Handles scrolling of the body text to the right of the title list. A wheel step over the
		/// body consumes the whole frame by returning true. A drag returns true until release, at
		/// which point events are cleared, so the body area never produces clicks.
		/// </summary>
		private static bool UpdateNewsBody(int x, int y, int w, int h)
		{
			int nw = Math.Max(105, w / 3);
			int sx = x + nw + 8, sy = y + 62, sw = w - nw - 22, sh = h - 76;
			string[] lines = NewsLines(sw - 10);
			int max = Math.Max(0, lines.Length * 14 - sh);
			if (GameCanvas.pXYScrollMouse != 0 && GameCanvas.isMouseFocus(sx, sy, sw, sh))
			{ newsDetailScroll = Math.Max(0, Math.Min(max, newsDetailScroll - GameCanvas.pXYScrollMouse * 12)); GameCanvas.pXYScrollMouse = 0; return true; }
			if (!newsDragging && GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && Hit(sx, sy, sw, sh))
			{ newsDragging = true; newsDragged = false; newsDragY = GameCanvas.py; newsDragStart = newsDetailScroll; GameCanvas.isPointerJustDown = false; }
			if (!newsDragging) return false;
			int delta = GameCanvas.py - newsDragY;
			if (Math.Abs(delta) > 3) newsDragged = true;
			if (newsDragged) newsDetailScroll = Math.Max(0, Math.Min(max, newsDragStart - delta));
			if (GameCanvas.isPointerJustRelease) { newsDragging = false; GameCanvas.clearAllPointerEvent(); }
			return true;
		}

		/// <summary>
		/// Buttons form a grid of two columns and three rows. The panel is closed before perform
		/// runs, so the chosen action starts with no panel open.
		/// </summary>
		private static void UpdateAuto(int x, int y, int w, int h)
		{
			int itemW = (w - 32) / 2, itemH = (h - 58) / 3;
			for (int i = 0; i < autoLabels.Length; i++)
			{
				if (!Hit(x + 12 + (i % 2) * itemW, y + 42 + (i / 2) * itemH, itemW - 8, itemH - 8)) continue;
				int action = autoActions[i];
				Close();
				ModFunc.GI().perform(action, null);
				break;
			}
		}

		private static void PaintAuto(mGraphics g, int x, int y, int w, int h)
		{
			int itemW = (w - 32) / 2, itemH = (h - 58) / 3;
			for (int i = 0; i < autoLabels.Length; i++)
				ModUiStyle.Button(g, autoLabels[i], x + 12 + (i % 2) * itemW, y + 42 + (i / 2) * itemH, itemW - 8, itemH - 8, true);
		}

		/// <summary>
		/// Server seconds minus whole seconds elapsed since the last reply, never below 0. For
		/// example, 30 s reported and 12.5 s elapsed gives 30 - 12 = 18.
		/// </summary>
		private static long PredictionRemaining() { return System.Math.Max(0L, predictionSeconds - (mSystem.currentTimeMillis() - predictionUpdated) / 1000L); }

		/// <summary>
		/// The notice comes first, then each chat line on its own line, and all of it is wrapped
		/// together.
		/// </summary>
		private static string[] PredictionChatLines(int width)
		{
			var text = predictionNotice;
			foreach (var line in predictionChat) text += "\n" + line;
			return mFont.tahoma_7.splitFontArray(text, width);
		}

		/// <summary>
		/// Checks targets in this order: currency tabs, the four bottom buttons (history dialog,
		/// rules dialog, a chat request with byte 3 and a refresh with byte 0), and then the two
		/// wager areas. The wager areas give action 1 for the left side and 2 for the right side.
		/// </summary>
		private static void UpdatePrediction(int x, int y, int w, int h)
		{
			if (UpdatePredictionCurrencyTabs(x, y, w, h)) return;
			if (PredictionHit(x, y, w, h, 35f, 834f, 375f, 85f)) { string history = "Lịch sử (cũ → mới):"; foreach (var value in predictionHistory) history += " " + (value == 0 ? "Lớn" : "Nhỏ"); GameCanvas.startOKDlg(history); return; }
			if (PredictionHit(x, y, w, h, 435f, 834f, 385f, 85f)) { GameCanvas.startOKDlg("HƯỚNG DẪN DỰ ĐOÁN\nCộng điểm của 3 viên xúc xắc.\nNHỎ: tổng từ 3 đến 10.\nLỚN: tổng từ 11 đến 18.\nBa số giống nhau vẫn tính theo tổng.\nChọn Đặt Lớn hoặc Đặt Nhỏ, nhập số " + PredictionCurrencyName() + " và xác nhận ở bảng server.\nChỉ đặt khi phiên còn thời gian; đang lắc thì chờ kết quả.\nXúc xắc chạy là animation; số dừng là kết quả server.\nLịch sử: L = Lớn, N = Nhỏ (cũ đến mới)."); return; }
			if (PredictionHit(x, y, w, h, 840f, 834f, 385f, 85f)) { Send(Cmd.PREDICTION, writer => writer.writeByte(3)); return; }
			if (PredictionHit(x, y, w, h, 1245f, 834f, 375f, 85f)) { Send(Cmd.PREDICTION, writer => writer.writeByte(0)); return; }
			int action = PredictionHit(x, y, w, h, 70f, 395f, 475f, 95f) ? 1 : PredictionHit(x, y, w, h, 1110f, 395f, 480f, 95f) ? 2 : 0;
			if (action == 0) return;
			// Wagers are refused while loading, disabled, rolling or once the countdown has
			// reached 0, which matches the bet flag in PaintPrediction.
			if (predictionLoading || !predictionEnabled || predictionRolling || PredictionRemaining() == 0L) { GameCanvas.startOKDlg("Hiện chưa thể đặt dự đoán. Hãy chờ phiên tiếp theo."); return; }
			// The side number is sent as is for silver, or shifted by PredictionWagerAction for
			// gold.
			Send(Cmd.PREDICTION, writer => writer.writeByte(PredictionWagerAction(action)));
		}

		/// <summary>
		/// Command 4 only replaces the notice and invalidates the chat wrap. Command 0 carries the
		/// full table state, and other commands are ignored. Counts are checked against the bytes
		/// remaining before reading: each history value takes 4 bytes, and the chat check allows 2
		/// bytes per string. A count that fails throws instead of reading past the end.
		/// predictionUpdated is stamped last, so the countdown runs from when the reply was parsed.
		/// </summary>
		public static void ReadPrediction(Message msg)
		{
			var reader = msg.reader(); int command = reader.readUnsignedByte();
			if (command == 4) { predictionNotice = reader.readUTF(); predictionChatWidth = -1; return; }
			if (command != 0) return;
			predictionEnabled = reader.readByte() != 0; predictionSeconds = reader.readLong(); predictionRound = reader.readInt(); predictionLargePlayers = reader.readInt(); predictionSmallPlayers = reader.readInt(); predictionLargeTotal = reader.readLong(); predictionSmallTotal = reader.readLong();
			for (int i = 0; i < 3; i++) predictionDice[i] = reader.readInt();
			predictionRolling = reader.readBoolean(); predictionResult = reader.readBoolean(); int count = reader.readInt(); if (count < 0 || count > reader.available() / 4) throw new InvalidOperationException("CMD111: invalid history count"); predictionHistory.Clear(); for (int i = 0; i < count; i++) predictionHistory.Add(reader.readInt());
			count = reader.readInt(); if (count < 0 || count > reader.available() / 2) throw new InvalidOperationException("CMD111: invalid chat count"); predictionChat.Clear(); for (int i = 0; i < count; i++) predictionChat.Add(reader.readUTF());
			ReadPredictionCurrency(reader);
			predictionUpdated = mSystem.currentTimeMillis(); predictionLoading = false; predictionChatWidth = -1;
		}

		/// <summary>
		/// A tap on a recipe row selects it. The craft button then sends byte 2, slot 0 and the
		/// selected index; Send runs the lambda at once, so the current selection is written.
		/// </summary>
		private static void UpdateLab(int x, int y, int w, int h)
		{
			if (InScrollView(x, y, w, h))
			{
				for (int i = 0; i < recipes.Count; i++)
				{
					if (Hit(x + 10, y + 48 + i * 31 - scroll, Math.Max(110, w / 3) - 16, 27))
					{
						selected = i;
						break;
					}
				}
			}
			if (selected >= 0 && selected < recipes.Count && Hit(x + w - 103, y + h - 35, 86, 24))
			{
				int slot = 0;
				Send(Cmd.LABORATORY, writer =>
				{
					writer.writeByte(2);
					writer.writeInt(slot);
					writer.writeInt(selected);
				});
			}
		}

		/// <summary>
		/// Linear search of the category's catalog. Null means the item id cannot be collected in
		/// that category.
		/// </summary>
		private static Entry CollectionRule(int category, int id)
		{
			foreach (var entry in collectionCatalog[category]) if (entry.id == id) return entry;
			return null;
		}

		private static bool CollectionHas(int category, int id)
		{
			foreach (var entry in collection[category]) if (entry.id == id) return true;
			return false;
		}

		/// <summary>
		/// Lists bag stacks eligible for the current tab: the catalog is loaded, the quantity is
		/// positive, a catalog rule exists and the item is not already stored. Before the catalog
		/// arrives the list is empty. Several stacks of the same item each appear separately.
		/// </summary>
		private static List<Item> CollectionBag()
		{
			var items = new List<Item>();
			var bag = Char.myCharz().arrItemBag;
			if (!collectionLoaded || bag == null) return items;
			foreach (var item in bag)
				if (item != null && item.template != null && item.quantity > 0 && CollectionRule(tab, item.template.id) != null && !CollectionHas(tab, item.template.id)) items.Add(item);
			return items;
		}

		/// <summary>
		/// The bonus text is the option template name with "#" replaced by the param. Without a
		/// usable template it falls back to a generic line; for example option 5 with param 20
		/// gives "Chỉ số 5 +20".
		/// </summary>
		private static string CollectionBonus(int category, int id)
		{
			var entry = CollectionRule(category, id);
			if (entry == null) return "Đang tải chỉ số sưu tầm";
			var templates = GameScr.gI().iOptionTemplates;
			if (templates == null || entry.option < 0 || entry.option >= templates.Length || templates[entry.option] == null)
				return "Chỉ số " + entry.option + " +" + entry.param;
			return NinjaUtil.Replace(templates[entry.option].name, "#", entry.param.ToString());
		}

		/// <summary>
		/// Adds up the params of all stored entries in all five categories, grouped by option id,
		/// and skips entries with no catalog rule. For example, two entries with option 3 and
		/// params 10 and 15 give one line with 25. The lines follow Dictionary enumeration order,
		/// which the language does not guarantee.
		/// </summary>
		private static string[] CollectionSummary(int width)
		{
			var totals = new Dictionary<int, int>();
			for (int category = 0; category < 5; category++)
				foreach (var entry in collection[category])
				{
					var rule = CollectionRule(category, entry.id);
					if (rule == null) continue;
					int value;
					totals.TryGetValue(rule.option, out value);
					totals[rule.option] = value + rule.param;
				}
			var text = (collectionActive ? "Đang cộng chỉ số" : "Đã tắt cộng chỉ số");
			var templates = GameScr.gI().iOptionTemplates;
			foreach (var total in totals)
				text += "\n" + (templates != null && total.Key >= 0 && total.Key < templates.Length && templates[total.Key] != null ? NinjaUtil.Replace(templates[total.Key].name, "#", total.Value.ToString()) : "Chỉ số " + total.Key + " +" + total.Value);
			if (totals.Count == 0) text += "\nChưa có vật phẩm đã gán";
			return mFont.tahoma_7_white.splitFontArray(text, width);
		}

		/// <summary>
		/// Reuses the generic detail popup with a fresh quantity-1 item. OpenDetail resets
		/// collectionDetail to false, so the collection flags must be set after it. detailLines is
		/// then replaced with the bonus text.
		/// </summary>
		private static void OpenCollectionDetail(int category, int id, bool stored)
		{
			var template = ItemTemplates.get((short)id);
			if (template == null) return;
			OpenDetail(new Item { template = template, quantity = 1 });
			collectionDetail = true;
			collectionDetailStored = stored;
			collectionDetailTab = category;
			collectionDetailId = id;
			int dx, dy, dw, dh;
			DetailBounds(out dx, out dy, out dw, out dh);
			detailLines = mFont.tahoma_7.splitFontArray(CollectionBonus(category, id) + "\n\nChỉ có tác dụng khi bỏ vào Rương sưu tầm", dw - 30);
		}

		/// <summary>
		/// Scroll and tap handling for the left column, whose content height is either the summary
		/// lines at 14 px or the stored rows at 46 px. It returns true only while a drag begun
		/// there is active, which makes Update skip the main view that frame. A tap without
		/// dragging opens the row under the pointer: an offset of 100 px from the list top, scroll
		/// included, gives row 100 / 46 = 2.
		/// </summary>
		private static bool UpdateCollectionLeft(int x, int y, int w, int h)
		{
			int leftX = x + 10, leftY = y + 57, leftW = w * 38 / 100 - 22, leftH = h - 70;
			int content = collectionInfo ? CollectionSummary(leftW - 8).Length * 14 : collection[tab].Count * 46;
			int max = Math.Max(0, content - leftH);
			collectionLeftScroll = Math.Min(collectionLeftScroll, max);
			if (GameCanvas.pXYScrollMouse != 0 && GameCanvas.isMouseFocus(leftX, leftY, leftW, leftH))
			{ collectionLeftScroll = Math.Max(0, Math.Min(max, collectionLeftScroll - GameCanvas.pXYScrollMouse * 12)); GameCanvas.pXYScrollMouse = 0; }
			if (!collectionLeftDragging && GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && Hit(leftX, leftY, leftW, leftH))
			{ collectionLeftDragging = true; collectionLeftDragged = false; collectionLeftDragY = GameCanvas.py; collectionLeftDragStart = collectionLeftScroll; GameCanvas.isPointerJustDown = false; }
			if (collectionLeftDragging)
			{
				if (GameCanvas.isPointerDown || GameCanvas.isPointerJustRelease)
				{ int d = GameCanvas.py - collectionLeftDragY; if (Math.Abs(d) > 3) collectionLeftDragged = true; if (collectionLeftDragged) collectionLeftScroll = Math.Max(0, Math.Min(max, collectionLeftDragStart - d)); }
			}
			if (!collectionLeftDragging) return false;
			if (GameCanvas.isPointerJustRelease)
			{
				if (GameCanvas.isPointerClick && !collectionLeftDragged && !collectionInfo && Hit(leftX, leftY, leftW, leftH))
				{ int selectedEntry = (GameCanvas.py - y - 57 + collectionLeftScroll) / 46; if (selectedEntry >= 0 && selectedEntry < collection[tab].Count) OpenCollectionDetail(tab, collection[tab][selectedEntry].id, true); }
				collectionLeftDragging = false;
				collectionLeftDragged = false;
				GameCanvas.clearAllPointerEvent();
			}
			return true;
		}

		/// <summary>
		/// Category tabs reset both scrolls and request that category's list with tab + 1. The next
		/// two buttons switch the left column between stored rows and totals. The ON/OFF button
		/// only sends the requested state; collectionActive changes when a command 0 reply sets it.
		/// </summary>
		private static void UpdateCollection(int x, int y, int w, int h)
		{
			int left = w * 38 / 100;
			int tabX = x + left + 4;
			int tabW = (w - left - 14) / 5;
			for (int i = 0; i < 5; i++)
			{
				if (!Hit(tabX + i * tabW, y + 38, tabW - 2, 22)) continue;
				tab = i;
				selected = -1;
				scroll = 0;
				collectionLeftScroll = 0;
				Send(Cmd.COLLECTION, writer => writer.writeByte(tab + 1));
				return;
			}
			int leftButtonW = left - 22;
			if (Hit(x + 10, y + 32, leftButtonW / 2 - 2, 20)) { collectionInfo = false; collectionLeftScroll = 0; return; }
			if (Hit(x + 12 + leftButtonW / 2, y + 32, leftButtonW / 2 - 2, 20)) { collectionInfo = true; collectionLeftScroll = 0; return; }
			if (Hit(x + w - 104, y + 7, 62, 22)) { bool next = !collectionActive; Send(Cmd.COLLECTION, writer => { writer.writeByte(6); writer.writeByte(3); writer.writeByte(next ? 1 : 0); writer.writeInt(0); }); return; }
			// A tap on a stored row opens it as stored, so its popup button sends a take-out
			// request.
			if (!collectionInfo && Hit(x + 10, y + 57, left - 22, h - 70))
			{ int entryIndex = (GameCanvas.py - y - 57 + collectionLeftScroll) / 46; if (entryIndex >= 0 && entryIndex < collection[tab].Count) OpenCollectionDetail(tab, collection[tab][entryIndex].id, true); return; }
			var bag = CollectionBag();
			int columns = Math.Max(3, (w - left - 20) / 42);
			int gridX = x + left + 6;
			int gridY = y + 65;
			if (!InScrollView(x, y, w, h)) return;
			// Bag cells are 42 by 45 px, offset by scroll, with the same column count as
			// ScrollBounds and PaintCollection.
			for (int i = 0; i < bag.Count; i++)
			{ if (Hit(gridX + (i % columns) * 42, gridY + (i / columns) * 45 - scroll, 39, 42)) { OpenCollectionDetail(tab, bag[i].template.id, false); return; } }
		}

		/// <summary>
		/// Up to seven gems sit on a circle starting at the top (angle -π/2) and stepping 2π/7
		/// clockwise, so gem 0 is at (cx, cy - radius). The upgrade button sends 3 and the selected
		/// index. The toggle flips gemActive locally and sends 2 with the new state.
		/// </summary>
		private static void UpdateGem(int x, int y, int w, int h)
		{
			int cx, cy, radius;
			GemLayout(x, y, w, h, out cx, out cy, out radius);
			for (int i = 0; i < gems.Count && i < 7; i++)
			{
				double angle = -Math.PI / 2 + i * Math.PI * 2 / 7;
				int bx = cx + (int)(Math.Cos(angle) * radius);
				int by = cy + (int)(Math.Sin(angle) * radius);
				if (Hit(bx - 20, by - 20, 40, 40)) { selected = i; scroll = 0; break; }
			}
			if (Hit(x + w - 112, y + h - 35, 94, 24) && selected >= 0 && selected < gems.Count)
			{
				Send(Cmd.GEM, writer =>
				{
					writer.writeByte(3);
					writer.writeByte(selected);
				});
			}
			if (Hit(x + 12, y + h - 35, 48, 22))
			{ gemActive = !gemActive; Send(Cmd.GEM, writer => { writer.writeByte(2); writer.writeByte(gemActive ? 1 : 0); }); }
		}

		private static void Frame(mGraphics g, string title, int x, int y, int w, int h, int color)
		{
			// Dims the whole screen with black at alpha 145 before drawing the framed box.
			g.fillRect(0, 0, GameCanvas.w, GameCanvas.h, 0, 145);
			g.setColor(0x0F0F0F);
			g.fillRect(x, y, w, h);
			g.setColor(color);
			g.drawRect(x, y, w, h);
			g.drawRect(x + 2, y + 2, w - 4, h - 4);
			mFont.tahoma_7b_yellow.drawStringBorder(g, title, x + w / 2, y + 11, mFont.CENTER, mFont.tahoma_7_grey);
			g.setColor(0xFFDCBC);
			g.fillRect(x + w - 30, y + 6, 22, 22);
			mFont.tahoma_7b_dark.drawString(g, "X", x + w - 19, y + 12, mFont.CENTER);
		}

		private static void Button(mGraphics g, string s, int x, int y, int w, int h, bool active)
		{
			ModUiStyle.Button(g, s, x, y, w, h, active);
		}

		/// <summary>
		/// Draws a 36 px slot; the quantity label appears only for a positive quantity.
		/// </summary>
		private static void Icon(mGraphics g, short icon, int qty, int x, int y, bool active)
		{
			g.setColor(active ? 0xFFF000 : 0xF2F2F2);
			g.fillRect(x, y, 36, 36);
			g.setColor(active ? 0x00FFFF : 0xAD7641);
			g.drawRect(x, y, 36, 36);
			SmallImage.drawSmallImage(g, icon, x + 18, y + 17, 0, mGraphics.VCENTER | mGraphics.HCENTER);
			if (qty > 0)
			{
				mFont.tahoma_7b_yellow.drawStringBorder(g, "x" + NinjaUtil.getMoneys(qty), x + 34, y + 24, mFont.RIGHT, mFont.tahoma_7_grey);
			}
		}

		/// <summary>
		/// Paints the backdrop for the current panel, then its content, and the detail popup last,
		/// so the popup always covers the panel.
		/// </summary>
		public static void Paint(mGraphics g)
		{
			if (panel == 0)
			{
				return;
			}
			int x, y, w, h;
			Bounds(out x, out y, out w, out h);
			if (panel == 4)
			{ g.setColor(0, .65f); g.fillRect(0, 0, GameCanvas.w, GameCanvas.h); ModUiStyle.Background(g, "collection_background", x, y, w, h); ModUiStyle.Close(g, x + w - 30, y + 6); }
			else if (panel == 5)
			{ g.setColor(0, .65f); g.fillRect(0, 0, GameCanvas.w, GameCanvas.h); ModUiStyle.Background(g, "gem_background", x, y, w, h); ModUiStyle.Close(g, x + w - 30, y + 6); }
			else if (panel == 7)
			{ PaintPredictionFrame(g, x, y, w, h); }
			else if (panel != 1)
			{ g.setColor(0, .65f); g.fillRect(0, 0, GameCanvas.w, GameCanvas.h); ModUiStyle.SharedBackdrop(g, x, y, w, h); ModUiStyle.Close(g, x + w - 30, y + 6); string title = panel == 4 ? "SỔ SƯU TẦM" : panel == 5 ? "KHẢM NGỌC" : panel == 6 ? "MENU AUTO" : panel == 7 ? "DỰ ĐOÁN" : "BẢNG TIN"; mFont.tahoma_7b_yellow.drawString(g, title, x + w / 2, y + 12, mFont.CENTER); }
			if (panel == 1)
			{
				PaintInventory(g, x, y, w, h);
			}
			else if (panel == 2)
			{
				PaintNews(g, x, y, w, h);
			}
			else if (panel == 4)
			{
				PaintCollection(g, x, y, w, h);
			}
			else if (panel == 5)
			{
				PaintGem(g, x, y, w, h);
			}
			else if (panel == 6)
			{
				PaintAuto(g, x, y, w, h);
			}
			else if (panel == 7)
			{
				PaintPrediction(g, x, y, w, h);
			}
			PaintDetail(g);
		}

		/// <summary>
		/// Draws the frame, currency lines and either the character overview or the selected item's
		/// card on the left, then the bag or box grid on the right. The body slots use
		/// InventoryBodySlot, so their painted boxes match the hit areas in UpdateInventory.
		/// </summary>
		private static void PaintInventory(mGraphics g, int x, int y, int w, int h)
		{
			var body = Char.myCharz();
			int left = w / 2;
			int ix = x + 12, iy = y + 60, iw = left - 22, ih = h - 72;
			ModUiStyle.Box(g, x, y, w, h, 0xAA6C16, 0x342509); ModUiStyle.Box(g, x + 4, y + 4, w - 8, h - 8, 0xAA6C16, 0xE7C36B);
			ModUiStyle.Box(g, x + 8, y + 50, w - 16, h - 58, 0x786239, 0x241C0D);
			ModUiStyle.Close(g, x + w - 30, y + 6);
			ModUiStyle.Button(g, "Bản thân", x + 12, y + 10, 66, 22, true);
			Currency(g, Panel.imgXu, body.xu, x + w * 35 / 100, y + 18);
			Currency(g, Panel.imgLuong, body.luong, x + w * 53 / 100, y + 18);
			Currency(g, Panel.imgLuongKhoa, body.luongKhoa, x + w * 70 / 100, y + 18);
			InventoryCurrency(g, body.arrItemBag, 1568, "Xu vàng", x + w * 35 / 100, y + 37);
			InventoryCurrency(g, body.arrItemBag, 1567, "Xu bạc", x + w * 56 / 100, y + 37);
			InventoryCurrency(g, body.arrItemBag, 457, "Thỏi vàng", x + w * 77 / 100, y + 37);
			if (inventoryItem == null)
			{
				ModUiStyle.Box(g, ix, iy, iw, ih, 0xCABA8F, 0xEADBAB);
				mFont.tahoma_7b_dark.drawString(g, "Power: " + Res.formatNumber(body.cPower), ix + iw / 2, iy + 5, mFont.CENTER);
				int bagHeight = 58;
				// Same slot-size formula as InventoryBodySlot, since ih - 58 - 22 equals infoH -
				// 80.
				int slot = Math.Min(27, Math.Max(12, (ih - bagHeight - 22) / 5 - 2));
				int baseY = iy + ih - bagHeight - 5;
				int bodyCount = body.arrItemBody == null ? 0 : body.arrItemBody.Length;
				int bodyWidth = iw - slot * 2 - 20;
				int columns = Math.Max(1, bodyWidth / (slot + 2));
				int rows = (Math.Max(0, bodyCount - 10) + columns - 1) / columns;
				g.setClip(ix + 2, iy + 22, iw - 4, ih - bagHeight - 25);
				// The character figure is lifted by one slot row for each row of extra body slots,
				// so it stays above them.
				body.paintCharBody(g, ix + iw / 2, baseY - 8 - rows * (slot + 2), 1, 0, true);
				g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
				for (int index = 0; index < bodyCount; index++)
				{ int sx, sy, size; InventoryBodySlot(x, y, w, h, index, bodyCount, out sx, out sy, out size); InventorySlot(g, body.arrItemBody[index], sx, sy, size, false); }
				int bagY = iy + ih - bagHeight;
				ModUiStyle.Box(g, ix + 1, bagY, iw - 2, bagHeight - 1, 0xAA6C16, 0xEADBAB);
				mFont.tahoma_7_white.drawString(g, body.clan != null ? body.clan.name : "Chưa vào bang", ix + 6, bagY + 5, mFont.LEFT);
				mFont.tahoma_7_yellow.drawString(g, "DEF: " + Res.formatNumber(body.cDefull), ix + 6, bagY + 18, mFont.LEFT);
				mFont.tahoma_7_yellow.drawString(g, "CRIT: " + body.cCriticalFull + "%", ix + 6, bagY + 31, mFont.LEFT);
				mFont.tahoma_7_yellow.drawString(g, "Né đòn: " + body.tlNeDon + "%", ix + 6, bagY + 44, mFont.LEFT);
				int right = ix + iw / 2, half = iw / 2 - 6;
				StatBar(g, "HP", body.cHP, body.cHPFull, right, bagY + 5, half, 0xE62816);
				StatBar(g, "MP", body.cMP, body.cMPFull, right, bagY + 23, half, 0x13C5DF);
				mFont.tahoma_7_yellow.drawString(g, "DMG: " + Res.formatNumber(body.cDamFull), right, bagY + 42, mFont.LEFT);
			}
			else
			{
				PaintInventoryInfo(g, x, y, w, h);
			}
			ModUiStyle.Button(g, "Túi đồ", x + left + 12, y + 53, 65, 22, tab == 0);
			ModUiStyle.Button(g, "Rương đồ", x + left + 82, y + 53, 65, 22, tab == 1);
			int gx, gy, gw, gh, max;
			ScrollBounds(x, y, w, h, out gx, out gy, out gw, out gh, out max);
			ModUiStyle.Box(g, gx - 3, gy - 3, gw + 5, gh + 5, 0xCABA8F, 0xEADBAB);
			g.setClip(gx, gy, gw, gh);
			var items = tab == 0 ? body.arrItemBag : body.arrItemBox;
			int cell = InventoryStep(w);
			int first, last;
			InventoryVisibleRange(items.Length, 5, cell, scroll, gh, out first, out last);
			for (int i = first; i < last; i++)
			{
				InventorySlot(g, items[i], gx + (i % 5) * cell, gy + (i / 5) * cell - scroll, cell - 4, i == selected);
			}
			g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
		}

		/// <summary>
		/// Returns the item index range to draw, starting one row above the scroll offset and
		/// ending one extra row past the view, capped to the total. For example, offset 100, step
		/// 76, height 308 and 5 columns give first 0 and last (100 + 308 + 151) / 76 = 7 rows, so
		/// 35.
		/// </summary>
		private static void InventoryVisibleRange(int total, int columns, int step, int offset, int height, out int first, out int last)
		{
			first = Math.Min(total, Math.Max(0, (offset - step) / step) * columns);
			last = Math.Min(total, (offset + height + step * 2 - 1) / step * columns);
		}

		/// <summary>
		/// A fifth of the right half minus padding, at least 24 px; w = 800 gives (400 - 16) / 5 =
		/// 76.
		/// </summary>
		private static int InventoryStep(int w)
		{
			return Math.Max(24, (w / 2 - 16) / 5);
		}

		/// <summary>
		/// The popup is at most 280 by 210, shrinks to the screen minus 20 on small canvases, and
		/// is centred.
		/// </summary>
		private static void DetailBounds(out int x, out int y, out int w, out int h)
		{
			w = Math.Min(280, GameCanvas.w - 20);
			h = Math.Min(210, GameCanvas.h - 20);
			x = (GameCanvas.w - w) / 2;
			y = (GameCanvas.h - h) / 2;
		}

		/// <summary>
		/// Resets the collection flag and the shared drag state, then builds the default text:
		/// quantity, description and each option line, preferring itemOption over options as
		/// InventoryOptions does.
		/// </summary>
		private static void OpenDetail(Item item)
		{
			if (item.template == null)
			{
				return;
			}
			collectionDetail = false;
			detailItem = item;
			detailScroll = 0;
			dragging = false;
			dragged = false;
			string info = "Số lượng: " + NinjaUtil.getMoneys(item.quantity) + "\n" + item.template.description;
			if (item.itemOption != null)
			{
				foreach (ItemOption option in item.itemOption)
				{
					if (option != null && option.optionTemplate != null)
					{
						info += "\n" + option.getOptionString();
					}
				}
			}
			else if (item.options != null)
			{
				for (int i = 0; i < item.options.size(); i++)
				{
					ItemOption option = item.options.elementAt(i) as ItemOption;
					if (option != null && option.optionTemplate != null)
					{
						info += "\n" + option.getOptionString();
					}
				}
			}
			int x, y, w, h;
			DetailBounds(out x, out y, out w, out h);
			detailLines = mFont.tahoma_7.splitFontArray(info, w - 30);
		}

		/// <summary>
		/// True only when a detail popup is shown with no panel open. This lets code outside the
		/// panels drive the popup through UpdateRewardDetail and PaintRewardDetail.
		/// </summary>
		public static bool HasRewardDetail()
		{
			return panel == 0 && detailItem != null;
		}

		public static void CloseRewardDetail()
		{
			if (panel == 0)
			{
				detailItem = null;
			}
		}

		/// <summary>
		/// Calls OpenDetail for its state resets, then rebuilds the text. A non-empty info replaces
		/// the option lines, and content is appended only when it differs from the description, so
		/// the description is not shown twice.
		/// </summary>
		public static void ShowRewardDetail(Item item, string info, string content)
		{
			if (item == null || item.template == null)
			{
				return;
			}
			OpenDetail(item);
			int x, y, w, h;
			DetailBounds(out x, out y, out w, out h);
			string text = "Số lượng: " + NinjaUtil.getMoneys(item.quantity) + "\n" + item.template.description;
			if (!string.IsNullOrEmpty(info))
			{
				text += "\n" + info;
			}
			else if (item.itemOption != null)
			{
				foreach (ItemOption option in item.itemOption)
				{
					if (option != null && option.optionTemplate != null)
					{
						text += "\n" + option.getOptionString();
					}
				}
			}
			else if (item.options != null)
			{
				for (int i = 0; i < item.options.size(); i++)
				{
					ItemOption option = item.options.elementAt(i) as ItemOption;
					if (option != null && option.optionTemplate != null)
					{
						text += "\n" + option.getOptionString();
					}
				}
			}
			if (!string.IsNullOrEmpty(content) && content != item.template.description)
			{
				text += "\n" + content;
			}
			detailLines = mFont.tahoma_7.splitFontArray(text, w - 30);
			GameCanvas.clearAllPointerEvent();
		}

		public static void UpdateRewardDetail()
		{
			if (HasRewardDetail())
			{
				UpdateDetail();
			}
		}

		public static void PaintRewardDetail(mGraphics g)
		{
			if (HasRewardDetail())
			{
				PaintDetail(g);
			}
		}

		/// <summary>
		/// The view is 94 px shorter than the popup when the collection action button is shown, and
		/// 62 px shorter otherwise. Wheel and drag scrolling work as in the main view, and a
		/// release either fires a button or ends the drag.
		/// </summary>
		private static void UpdateDetail()
		{
			int x, y, w, h;
			DetailBounds(out x, out y, out w, out h);
			int viewHeight = h - (collectionDetail ? 94 : 62);
			int max = Math.Max(0, detailLines.Length * 14 - viewHeight);
			if (GameCanvas.pXYScrollMouse != 0)
			{
				if (GameCanvas.isMouseFocus(x + 10, y + 48, w - 20, viewHeight))
				{
					detailScroll = Math.Max(0, Math.Min(max, detailScroll - GameCanvas.pXYScrollMouse * 12));
				}
				GameCanvas.pXYScrollMouse = 0;
			}
			if (!dragging && GameCanvas.isPointerJustDown && GameCanvas.isPointerDown && Hit(x + 10, y + 48, w - 20, viewHeight))
			{
				dragging = true;
				dragged = false;
				dragY = GameCanvas.py;
				dragStart = detailScroll;
				GameCanvas.isPointerJustDown = false;
			}
			if (dragging)
			{
				if (GameCanvas.isPointerDown || GameCanvas.isPointerJustRelease)
				{
					int d = GameCanvas.py - dragY;
					if (Math.Abs(d) > 3)
					{
						dragged = true;
					}
					if (dragged)
					{
						detailScroll = Math.Max(0, Math.Min(max, dragStart - d));
					}
				}
			}
			if (GameCanvas.isPointerJustRelease)
			{
				if (collectionDetail && GameCanvas.isPointerClick && !dragged && Hit(x + w / 2 - 48, y + h - 33, 96, 24))
				{
					int category = collectionDetailTab;
					int id = collectionDetailId;
					bool stored = collectionDetailStored;
					// A stored entry can be sent only while it is still stored. A bag item can be
					// sent only while an eligible stack is still in the bag, rechecked now because
					// the bag may have changed since the popup opened.
					bool sendable = stored ? CollectionHas(category, id) : false;
					if (!stored && Char.myCharz().arrItemBag != null)
						foreach (var bagItem in Char.myCharz().arrItemBag)
							if (bagItem != null && bagItem.template != null && bagItem.template.id == id && bagItem.quantity > 0 && CollectionRule(category, id) != null && !CollectionHas(category, id)) { sendable = true; break; }
					if (sendable)
						Send(Cmd.COLLECTION, writer =>
						{
							writer.writeByte(6);
							writer.writeByte(stored ? 1 : 0);
							writer.writeByte(category);
							writer.writeInt(id);
						});
					// The popup closes after a button tap whether or not a request was sent.
					detailItem = null;
				}
				if (GameCanvas.isPointerClick && !dragged && Hit(x + w - 28, y + 5, 22, 22))
				{
					detailItem = null;
				}
				dragging = false;
				dragged = false;
				GameCanvas.clearAllPointerEvent();
			}
		}

		private static void PaintDetail(mGraphics g)
		{
			if (detailItem == null)
			{
				return;
			}
			int x, y, w, h;
			DetailBounds(out x, out y, out w, out h);
			g.setColor(0, .65f);
			g.fillRect(0, 0, GameCanvas.w, GameCanvas.h);
			ModUiStyle.Box(g, x, y, w, h, 0xFFFFFF, 0xD7A55A);
			ModUiStyle.Close(g, x + w - 28, y + 5);
			SmallImage.drawSmallImage(g, detailItem.template.iconID, x + 20, y + 19, 0, mGraphics.VCENTER | mGraphics.HCENTER);
			g.setClip(x + 39, y + 7, w - 70, 25);
			mFont.tahoma_7b_blue.drawString(g, detailItem.template.name, x + 39, y + 14, mFont.LEFT);
			g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
			g.setClip(x + 10, y + 48, w - 20, h - (collectionDetail ? 94 : 62));
			// Uses the same 14 px line step and reduced view height as UpdateDetail, so the scroll
			// range matches what is drawn.
			for (int i = 0; i < detailLines.Length; i++) mFont.tahoma_7_green.drawString(g, detailLines[i], x + 13, y + 48 + i * 14 - detailScroll, mFont.LEFT);
			g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
			if (collectionDetail) Button(g, collectionDetailStored ? "Lấy ra" : "Sử dụng", x + w / 2 - 48, y + h - 33, 96, 24, true);
		}

		/// <summary>
		/// Adds up the quantities of every bag stack with the given id. When none are held it still
		/// looks up the template for the icon and shows 0.
		/// </summary>
		private static void InventoryCurrency(mGraphics g, Item[] bag, int id, string label, int x, int y)
		{
			long value = 0;
			ItemTemplate template = null;
			if (bag != null)
			{
				foreach (Item item in bag)
				{
					if (item != null && item.template != null && item.template.id == id)
					{
						value += item.quantity;
						template = item.template;
					}
				}
			}
			if (template == null)
			{
				template = ItemTemplates.get((short)id);
			}
			if (template != null)
			{
				SmallImage.drawSmallImage(g, template.iconID, x - 5, y, 0, mGraphics.VCENTER | mGraphics.HCENTER);
			}
			mFont.tahoma_7_yellow.drawString(g, label + ": " + Res.formatNumber(value), x + 7, y - 5, mFont.LEFT);
		}

		private static void Currency(mGraphics g, Image icon, long value, int x, int y)
		{
			if (icon != null) g.drawImage(icon, x, y, mGraphics.VCENTER | mGraphics.HCENTER);
			mFont.tahoma_7b_yellow.drawString(g, Res.formatNumber(value), x + 10, y - 5, mFont.LEFT);
		}

		private static void StatBar(mGraphics g, string label, long value, long full, int x, int y, int w, int color)
		{
			g.setColor(0x453318);
			g.fillRect(x, y, w, 12);
			g.setColor(color);
			// The fill is value / full as a percentage, capped at 100, and empty when full is 0;
			// 750 of 1000 fills 75% of w - 2. The label shows the full value, not the current one.
			g.fillRect(x + 1, y + 1, (w - 2) * Math.Min(100, (int)(full > 0 ? (double)value / full * 100.0 : 0)) / 100, 10);
			mFont.tahoma_7_yellow.drawString(g, label + ": " + Res.formatNumber(full), x + 2, y, mFont.LEFT);
		}

		/// <summary>
		/// Tries the bold money format first. If that is wider than size - 4 it switches to the
		/// regular font with plain digits, and if that is still too wide it uses Res.formatNumber
		/// in the regular font.
		/// </summary>
		private static void InventoryQuantity(mGraphics g, int quantity, int x, int y, int size)
		{
			string text = NinjaUtil.getMoneys(quantity);
			mFont font = mFont.tahoma_7b_yellow;
			if (font.getWidthExactOf(text) > size - 4)
			{
				font = mFont.tahoma_7_yellow;
				text = quantity.ToString();
			}
			if (font.getWidthExactOf(text) > size - 4)
			{
				text = Res.formatNumber(quantity);
			}
			font.drawStringBorder(g, text, x + size - 2, y + size - 12, mFont.RIGHT, mFont.tahoma_7_grey);
		}

		private static void InventorySlot(mGraphics g, Item item, int x, int y, int size, bool active)
		{
			ModUiStyle.InventorySlotBackground(g, x, y, size, active);
			if (item != null)
			{
				GameCanvas.panel.PaintGridItemBackground(g, item, x, y - 3, size, size);
				SmallImage.drawSmallImage(g, item.template.iconID, x + size / 2, y + size / 2 - 3, 0,
					mGraphics.HCENTER | mGraphics.VCENTER);
				GameCanvas.panel.PaintGridItemEffect(g, item, x, y, size, size);
				if (item.quantity > 1)
				{
					InventoryQuantity(g, item.quantity, x, y, size);
				}
			}
		}

		/// <summary>
		/// Draws only the title rows that can be visible, using the shortened titles. The body on
		/// the right is wrapped by NewsLines at the same width UpdateNewsBody uses, and only the
		/// visible lines are drawn.
		/// </summary>
		private static void PaintNews(mGraphics g, int x, int y, int w, int h)
		{
			int nw = Math.Max(105, w / 3);
			ModUiStyle.Box(g, x + 8, y + 39, nw - 12, h - 48, 0x593A16, 0xD4B369);
			g.setClip(x + 8, y + 40, nw - 12, h - 50);
			PrepareNewsTitles(nw - 28);
			// The row range starts one row above the scroll offset and rounds the end up,
			// mirroring InventoryVisibleRange for 32 px rows.
			for (int i = Math.Max(0, (scroll - 32) / 32); i < Math.Min(newsTitle.Count, (scroll + h - 50 + 31) / 32); i++)
			{
				int rx = x + 11;
				int ry = y + 45 + i * 32 - scroll;
				ModUiStyle.Box(g, rx, ry, nw - 18, 27, i == selected ? 0xEE9915 : 0xCABA8F, 0xEADBAB);
				string title = newsShortTitles[i];
				mFont.tahoma_7b_dark.drawString(g, title, rx + 5, ry + 7, mFont.LEFT);
			}
			g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
			g.setColor(0x0C1520, .75f);
			g.fillRect(x + nw + 4, y + 42, w - nw - 14, h - 52);
			if (selected >= 0 && selected < newsBody.Count)
			{
				g.setClip(x + nw + 8, y + 44, w - nw - 22, 16);
				mFont.tahoma_7b_white.drawString(g, newsTitle[selected], x + nw + 13, y + 46, mFont.LEFT);
				g.setClip(x + nw + 8, y + 62, w - nw - 22, h - 76);
				string[] lines = NewsLines(w - nw - 32);
				for (int i = Math.Max(0, newsDetailScroll / 14); i < Math.Min(lines.Length, (newsDetailScroll + h - 76 + 13) / 14); i++) mFont.tahoma_7_white.drawString(g, lines[i], x + nw + 13, y + 62 + i * 14 - newsDetailScroll, mFont.LEFT);
				g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
			}
			else
			{
				mFont.tahoma_7b_dark.drawString(g, "Chưa có thông báo", x + nw + (w - nw) / 2, y + h / 2, mFont.CENTER);
			}
		}

		private static void PaintLab(mGraphics g, int x, int y, int w, int h)
		{
			int nw = Math.Max(110, w / 3);
			g.setColor(0x1C5E1A);
			g.fillRect(x + 8, y + 39, nw - 12, h - 48);
			g.setClip(x + 8, y + 40, nw - 12, h - 50);
			for (int i = 0; i < recipes.Count; i++)
			{
				Button(g, recipes[i].tab, x + 12, y + 48 + i * 31 - scroll, nw - 20, 27, i == selected);
			}
			g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
			if (recipes.Count == 0)
			{
				mFont.tahoma_7b_white.drawString(g, "Đang tải dữ liệu...", x + w / 2, y + h / 2, mFont.CENTER);
				return;
			}
			// The selection is clamped, so -1 shows the first recipe.
			LabRecipe recipe = recipes[Math.Max(0, Math.Min(selected, recipes.Count - 1))];
			mFont.tahoma_7b_white.drawString(g, recipe.name, x + nw + 18, y + 52, mFont.LEFT);
			mFont.tahoma_7_white.drawString(g, "Thời gian: " + recipe.time, x + nw + 18, y + 75, mFont.LEFT);
			mFont.tahoma_7_white.drawString(g, recipe.info, x + nw + 18, y + 94, mFont.LEFT);
			mFont.tahoma_7b_yellow.drawString(g, "Nguyên liệu:", x + nw + 18, y + 118, mFont.LEFT);
			for (int i = 0; i < recipe.materials.Count; i++)
			{
				Entry material = recipe.materials[i];
				ItemTemplate template = ItemTemplates.get((short)material.id);
				mFont.tahoma_7_white.drawString(g, "- " + material.value + " " + (template != null ? template.name : "Item " + material.id), x + nw + 24, y + 137 + i * 16, mFont.LEFT);
			}
			Button(g, "Điều chế", x + w - 103, y + h - 35, 86, 24, true);
		}

		/// <summary>
		/// Draws the view toggles, ON/OFF and category tabs, then either the totals or the stored
		/// rows on the left, and the eligible bag grid on the right. The grid's clip rectangle
		/// equals the ScrollBounds area for panel 4.
		/// </summary>
		private static void PaintCollection(mGraphics g, int x, int y, int w, int h)
		{
			int left = w * 38 / 100;
			int leftButtonW = left - 22;
			Button(g, "Đã gán", x + 10, y + 32, leftButtonW / 2 - 2, 20, !collectionInfo);
			Button(g, "Thông tin", x + 12 + leftButtonW / 2, y + 32, leftButtonW / 2 - 2, 20, collectionInfo);
			Button(g, collectionActive ? "ON" : "OFF", x + w - 104, y + 7, 62, 22, collectionActive);
			int tabX = x + left + 4;
			int tabW = (w - left - 14) / 5;
			for (int i = 0; i < 5; i++) Button(g, collectionNames[i], tabX + i * tabW, y + 38, tabW - 2, 22, i == tab);
			g.setClip(x + 10, y + 57, leftButtonW, h - 70);
			if (collectionInfo)
			{
				string[] summary = CollectionSummary(leftButtonW - 8);
				for (int i = 0; i < summary.Length; i++) mFont.tahoma_7_white.drawString(g, summary[i], x + 14, y + 59 + i * 14 - collectionLeftScroll, mFont.LEFT);
			}
			else
			{
				for (int i = 0; i < collection[tab].Count; i++)
				{
					Entry entry = collection[tab][i];
					int rowY = y + 57 + i * 46 - collectionLeftScroll;
					ModUiStyle.Box(g, x + 12, rowY, leftButtonW - 4, 43, 0xFFF2D4, 0xE08D58);
					SmallImage.drawSmallImage(g, entry.icon, x + 28, rowY + 20, 0, mGraphics.VCENTER | mGraphics.HCENTER);
					// Each row's text clip is its own rectangle intersected with the list area,
					// with the height floored at 0, so partly scrolled rows cannot draw outside
					// the list.
					g.setClip(x + 46, Math.Max(y + 57, rowY), leftButtonW - 40, Math.Max(0, Math.Min(y + h - 13, rowY + 43) - Math.Max(y + 57, rowY)));
					mFont.tahoma_7b_dark.drawString(g, entry.name, x + 47, rowY + 5, mFont.LEFT);
					string[] lines = mFont.tahoma_7_green.splitFontArray(CollectionBonus(tab, entry.id), leftButtonW - 40);
					// Each row shows at most two wrapped bonus lines at 11 px spacing to fit the
					// 43 px row.
					for (int line = 0; line < lines.Length && line < 2; line++) mFont.tahoma_7_green.drawString(g, lines[line], x + 47, rowY + 19 + line * 11, mFont.LEFT);
					g.setClip(x + 10, y + 57, leftButtonW, h - 70);
				}
				if (collectionLoaded && collection[tab].Count == 0) mFont.tahoma_7_white.drawString(g, "Chưa có đồ đã gán", x + left / 2, y + 80, mFont.CENTER);
			}
			g.setClip(0, 0, GameCanvas.w, GameCanvas.h);

			int columns = Math.Max(3, (w - left - 20) / 42);
			int gridX = x + left + 6;
			int gridY = y + 65;
			var bag = CollectionBag();
			g.setClip(x + left + 4, y + 65, w - left - 14, h - 77);
			for (int i = 0; i < bag.Count; i++) InventorySlot(g, bag[i], gridX + (i % columns) * 42, gridY + (i / columns) * 45 - scroll, 39, false);
			if (bag.Count == 0) mFont.tahoma_7b_white.drawString(g, collectionLoaded ? "Không có vật phẩm" : "Đang tải dữ liệu...", x + left + (w - left) / 2, y + h / 2, mFont.CENTER);
			g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
		}

		/// <summary>
		/// The ring is centred at 30% of the width and 56% of the height. The radius is the smaller
		/// of w / 5 - 20 and half the usable height minus 20, at least 24; w = 688 and h = 403 give
		/// min(117, 139) = 117.
		/// </summary>
		private static void GemLayout(int x, int y, int w, int h, out int cx, out int cy, out int r)
		{
			cx = x + w * 30 / 100;
			cy = y + h * 56 / 100;
			r = Math.Max(24, Math.Min((w / 5) - 20, (h - 84) / 2 - 20));
		}

		/// <summary>
		/// Lists every tier of the clamped selection as "C" plus level + 1 and its bonus text,
		/// wrapped at the given width.
		/// </summary>
		private static string[] GemLines(int width)
		{
			if (gems.Count == 0) return new string[0];
			Gem gem = gems[Math.Max(0, Math.Min(selected, gems.Count - 1))];
			string text = "";
			foreach (GemTier tier in gem.tiers) text += (text.Length == 0 ? "" : "\n") + "C" + (tier.level + 1) + ": " + GemOptionText(tier);
			return mFont.tahoma_7.splitFontArray(text, width);
		}

		/// <summary>
		/// Same template substitution and fallback as CollectionBonus, applied to a gem tier.
		/// </summary>
		private static string GemOptionText(GemTier tier)
		{
			var templates = GameScr.gI().iOptionTemplates;
			return templates != null && tier.option >= 0 && tier.option < templates.Length && templates[tier.option] != null
				? NinjaUtil.Replace(templates[tier.option].name, "#", tier.param.ToString())
				: "Chỉ số " + tier.option + " +" + tier.param;
		}

		private static void PaintGem(mGraphics g, int x, int y, int w, int h)
		{
			Button(g, gemActive ? "ON" : "OFF", x + 12, y + h - 35, 48, 22, gemActive);
			int cx, cy, radius;
			GemLayout(x, y, w, h, out cx, out cy, out radius);
			for (int i = 0; i < gems.Count && i < 7; i++)
			{
				double angle = -Math.PI / 2 + i * Math.PI * 2 / 7;
				int bx = cx + (int)(Math.Cos(angle) * radius);
				int by = cy + (int)(Math.Sin(angle) * radius);
				ModUiStyle.DragonBall(g, i, bx - 20, by - 20, 40);
				if (i == selected)
				{
					g.setColor(0xFFE171);
					g.drawRect(bx - 22, by - 22, 44, 44);
				}
				mFont.tahoma_7b_yellow.drawStringBorder(g, "C" + (gems[i].level + 1), bx, by + 18, mFont.CENTER, mFont.tahoma_7_grey);
			}
			g.setColor(0x101729, .82f);
			g.fillRect(x + w / 2, y + 42, w / 2 - 12, h - 84);
			g.setColor(0xD5AE5D);
			g.drawRect(x + w / 2, y + 42, w / 2 - 12, h - 84);
			if (gems.Count > 0)
			{
				Gem gem = gems[Math.Max(0, Math.Min(selected, gems.Count - 1))];
				// The star number uses selected + 1 with -1 treated as 0, matching the clamped gem
				// whose tiers are shown below.
				mFont.tahoma_7b_yellow.drawString(g, "Ngọc rồng " + (Math.Max(0, selected) + 1) + " Sao", x + w / 2 + 14, y + 55, mFont.LEFT);
				mFont.tahoma_7b_white.drawString(g, gem.level >= 0 ? "Đã kích hoạt - Cấp " + (gem.level + 1) : "Chưa kích hoạt", x + w / 2 + 14, y + 78, mFont.LEFT);
				g.setClip(x + w / 2 + 12, y + 92, w / 2 - 36, h - 130);
				string[] lines = GemLines(w / 2 - 36);
				for (int i = 0; i < lines.Length; i++) mFont.tahoma_7_white.drawString(g, lines[i], x + w / 2 + 12, y + 92 + i * 14 - scroll, mFont.LEFT);
				g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
			}
			Button(g, "Nâng cấp", x + w - 112, y + h - 35, 94, 24, gems.Count > 0);
		}

		/// <summary>
		/// Command 0 skips two header bytes, replaces the recipe list and then asks for follow-up
		/// data with byte 1. Command 1 reads its int, long and string records and discards them.
		/// </summary>
		public static void ReadLaboratory(Message msg)
		{
			int command = msg.reader().readUnsignedByte();
			if (command == 0)
			{
				msg.reader().readByte();
				msg.reader().readByte();
				int count = msg.reader().readUnsignedByte();
				recipes.Clear();
				for (int i = 0; i < count; i++)
				{
					var recipe = new LabRecipe();
					recipe.id = msg.reader().readInt();
					recipe.tab = msg.reader().readUTF();
					recipe.name = msg.reader().readUTF();
					recipe.time = msg.reader().readUTF();
					recipe.reward = msg.reader().readInt();
					recipe.info = msg.reader().readUTF();
					msg.reader().readByte();
					int materials = msg.reader().readUnsignedByte();
					for (int j = 0; j < materials; j++)
					{
						recipe.materials.Add(new Entry
						{
							id = msg.reader().readInt(),
							value = msg.reader().readInt()
						});
					}
					recipes.Add(recipe);
				}
				Send(Cmd.LABORATORY, w => w.writeByte(1));
				return;
			}
			if (command == 1)
			{
				int count = msg.reader().readUnsignedByte();
				for (int i = 0; i < count; i++)
				{
					msg.reader().readInt();
					msg.reader().readLong();
					msg.reader().readUTF();
				}
			}
		}

		/// <summary>
		/// Command 0 reads the active flag, skips five ints and rebuilds the catalog. The count is
		/// checked against the remaining bytes at 12 per record, which is exactly 4 + 1 + 2 + 1 +
		/// 4. Categories of 5 or more are dropped. Commands 1 to 5 replace that category's stored
		/// list and skip each entry's option pairs.
		/// </summary>
		public static void ReadCollection(Message msg)
		{
			int command = msg.reader().readUnsignedByte();
			if (command == 0)
			{
				msg.reader().readByte();
				collectionActive = msg.reader().readByte() != 0;
				int templates = msg.reader().readInt();
				for (int i = 0; i < 5; i++) msg.reader().readInt();
				if (templates < 0 || templates > msg.reader().available() / 12) throw new InvalidOperationException("CMD109: invalid template count");
				foreach (var list in collectionCatalog) list.Clear();
				for (int i = 0; i < templates; i++)
				{
					msg.reader().readInt();
					int category = msg.reader().readUnsignedByte();
					short id = msg.reader().readShort();
					int option = msg.reader().readUnsignedByte();
					int param = msg.reader().readInt();
					// Only in-range categories are stored, because collectionCatalog has five
					// slots.
					if (category < 5) collectionCatalog[category].Add(new Entry { id = id, type = category, option = option, param = param });
				}
				collectionLoaded = true;
				// Send runs its callback immediately, so each request carries its own category
				// number, 1 to 5, and each reply fills collection[command - 1].
				for (int category = 1; category <= 5; category++) Send(Cmd.COLLECTION, w => w.writeByte(category));
				return;
			}
			if (command >= 1 && command <= 5)
			{
				var list = collection[command - 1];
				list.Clear();
				int count = msg.reader().readUnsignedByte();
				for (int i = 0; i < count; i++)
				{
					short id = msg.reader().readShort();
					int value = msg.reader().readInt();
					string info = msg.reader().readUTF();
					string content = msg.reader().readUTF();
					int ignored = msg.reader().readUnsignedByte();
					for (int j = 0; j < ignored; j++) { msg.reader().readUnsignedByte(); msg.reader().readInt(); }
					// When no template is known the row shows "Item " plus the id and icon 0.
					var template = ItemTemplates.get(id);
					list.Add(new Entry
					{
						id = id,
						icon = template != null ? template.iconID : (short)0,
						value = value,
						name = template != null ? template.name : "Item " + id,
						info = info,
						content = content
					});
				}
			}
		}

		/// <summary>
		/// Command 0 replaces the gem list with its tiers and then requests status with bytes 1 and
		/// 0. Command 1 sets the active flag and updates id and level by position. Entries beyond
		/// the current list are ignored, and gems not covered keep their old level.
		/// </summary>
		public static void ReadGem(Message msg)
		{
			int command = msg.reader().readUnsignedByte();
			if (command == 0)
			{
				msg.reader().readByte();
				int count = msg.reader().readUnsignedByte();
				gems.Clear();
				for (int i = 0; i < count; i++)
				{
					var gem = new Gem();
					gem.id = msg.reader().readInt();
					int tiers = msg.reader().readUnsignedByte();
					for (int j = 0; j < tiers; j++)
					{
						gem.tiers.Add(new GemTier
						{
							level = msg.reader().readInt(),
							item = msg.reader().readInt(),
							amount = msg.reader().readInt(),
							option = msg.reader().readInt(),
							param = msg.reader().readInt()
						});
					}
					gems.Add(gem);
				}
				Send(Cmd.GEM, w =>
				{
					w.writeByte(1);
					w.writeByte(0);
				});
				return;
			}
			if (command == 1)
			{
				gemActive = msg.reader().readByte() != 0;
				int count = msg.reader().readUnsignedByte();
				for (int i = 0; i < count; i++)
				{
					int id = msg.reader().readInt();
					int level = msg.reader().readInt();
					if (i < gems.Count)
					{
						gems[i].id = id;
						gems[i].level = level;
					}
				}
			}
		}

		/// <summary>
		/// Currency 1 is gold bars and any other value is silver coins; the same pair of labels
		/// appears in the rules dialog and the totals.
		/// </summary>
		private static string PredictionCurrencyName() { return predictionCurrency == 1 ? "Thỏi vàng" : "Xu bạc"; }
		/// <summary>
		/// Gold wagers add 3, so the left side goes from 1 to 4 and the right side from 2 to 5.
		/// </summary>
		private static int PredictionWagerAction(int side) { return predictionCurrency == 1 ? side + 3 : side; }
		/// <summary>
		/// Reads an optional trailing block of exactly 68 bytes: two ints, two longs, two ints,
		/// four longs and one int. A negative value in any field rejects the whole block. The
		/// supported flag is cleared first on every reply, and without the block the view falls
		/// back to silver.
		/// </summary>
		private static void ReadPredictionCurrency(myReader reader)
		{
			predictionGoldSupported = false;
			if (reader.available() >= 68)
			{
				int silverLarge = reader.readInt(), silverSmall = reader.readInt(); long silverLargeTotal = reader.readLong(), silverSmallTotal = reader.readLong();
				int silverRate = reader.readInt(), goldRate = reader.readInt(); long silverOwnLarge = reader.readLong(), silverOwnSmall = reader.readLong(), goldOwnLarge = reader.readLong(), goldOwnSmall = reader.readLong(); int pending = reader.readInt();
				if (silverLarge >= 0 && silverSmall >= 0 && silverLargeTotal >= 0L && silverSmallTotal >= 0L && silverRate >= 0 && goldRate >= 0 && silverOwnLarge >= 0L && silverOwnSmall >= 0L && goldOwnLarge >= 0L && goldOwnSmall >= 0L && pending >= 0)
				{ predictionGoldLargePlayers = silverLarge; predictionGoldSmallPlayers = silverSmall; predictionGoldLargeTotal = silverLargeTotal; predictionGoldSmallTotal = silverSmallTotal; predictionSilverRate = silverRate; predictionGoldRate = goldRate; predictionSilverOwnLarge = silverOwnLarge; predictionSilverOwnSmall = silverOwnSmall; predictionGoldOwnLarge = goldOwnLarge; predictionGoldOwnSmall = goldOwnSmall; predictionPendingRewards = pending; predictionGoldSupported = true; }
			}
			if (!predictionGoldSupported) predictionCurrency = 0;
		}
		/// <summary>
		/// Adds up the positive bag stacks of the currency's item id, the same ids PaintInventory
		/// labels "Thỏi vàng" and "Xu bạc".
		/// </summary>
		private static long PredictionCurrencyBalance()
		{
			var bag = Char.myCharz().arrItemBag;
			if (bag == null) return 0L;
			int id = predictionCurrency == 1 ? 457 : 1567;
			long total = 0L;
			foreach (var item in bag) if (item != null && item.template != null && item.template.id == id && item.quantity > 0) total += item.quantity;
			return total;
		}
		/// <summary>
		/// The silver tab always switches. The gold tab switches only when gold data was received
		/// and loading has finished; otherwise it opens a dialog. Both tabs consume the tap.
		/// </summary>
		private static bool UpdatePredictionCurrencyTabs(int x, int y, int w, int h)
		{
			if (PredictionHit(x, y, w, h, 650f, 217f, 170f, 37f)) { predictionCurrency = 0; return true; }
			if (!PredictionHit(x, y, w, h, 830f, 217f, 190f, 37f)) return false;
			if (predictionGoldSupported && !predictionLoading) predictionCurrency = 1; else GameCanvas.startOKDlg("THỎI VÀNG CHƯA SẴN SÀNG\nChưa nhận được dữ liệu cược vàng từ máy chủ. Hãy làm mới hoặc kiểm tra server đã cập nhật.");
			return true;
		}
		/// <summary>
		/// Uses Unity IMGUI calls, so the tabs are drawn in GUI space through PredictionRect rather
		/// than through mGraphics.
		/// </summary>
		private static void PaintPredictionCurrencyTabs(mGraphics g, int x, int y, int w, int h)
		{
			for (int tab = 0; tab < 2; tab++)
			{
				float px = tab == 0 ? 650 : 830, width = tab == 0 ? 170 : 190;
				bool active = predictionCurrency == tab;
				bool available = tab == 0 || predictionGoldSupported;
				var r = PredictionRect(g, x, y, w, h, px, 217f, width, 37f);
				var old = GUI.color; GUI.color = PredictionColor(active ? 0x725119 : 0x182237); GUI.DrawTexture(r, Texture2D.whiteTexture); GUI.color = PredictionColor(active ? 0xFFE294 : 0x546078); GUI.DrawTexture(new Rect(r.x, r.yMax - 2, r.width, 2), Texture2D.whiteTexture); GUI.color = old;
				PredictionText(g, tab == 0 ? "XU BẠC" : available ? "THỎI VÀNG" : "THỎI VÀNG · CHỜ", x, y, w, h, px, 217f, width, 37f, available ? 24 : 18, active ? 0xFFF0B0 : 0x9DA8BA, true, TextAnchor.MiddleCenter);
			}
		}

		/// <summary>
		/// Takes 80% of the screen and shrinks one dimension to keep the 1655:950 ratio. On 1280 by
		/// 720, 1024 by 576 becomes 576 * 1655 / 950 = 1003 by 576.
		/// </summary>
		private static void PredictionBounds(out int x, out int y, out int w, out int h)
		{
			w = Math.Max(1, GameCanvas.w * 80 / 100); h = Math.Max(1, GameCanvas.h * 80 / 100);
			if (w / PredictionDesignW > h / PredictionDesignH) w = (int)(h * PredictionDesignW / PredictionDesignH); else h = (int)(w * PredictionDesignH / PredictionDesignW);
			x = (GameCanvas.w - w) / 2; y = (GameCanvas.h - h) / 2;
		}
		/// <summary>
		/// Scales a design-space rectangle into the panel and hit-tests it, keeping each side at
		/// least 1 px.
		/// </summary>
		private static bool PredictionHit(int x, int y, int w, int h, float px, float py, float pw, float ph) { return Hit(x + (int)(px * w / PredictionDesignW), y + (int)(py * h / PredictionDesignH), Math.Max(1, (int)(pw * w / PredictionDesignW)), Math.Max(1, (int)(ph * h / PredictionDesignH))); }
		/// <summary>
		/// Adds the graphics translation and multiplies by mGraphics.zoomLevel, because the GUI
		/// calls that take this Rect are not run through mGraphics scaling.
		/// </summary>
		private static Rect PredictionRect(mGraphics g, int x, int y, int w, int h, float px, float py, float pw, float ph) { float zoom = mGraphics.zoomLevel; return new Rect((x + g.getTranslateX() + px * w / PredictionDesignW) * zoom, (y + g.getTranslateY() + py * h / PredictionDesignH) * zoom, pw * w / PredictionDesignW * zoom, ph * h / PredictionDesignH * zoom); }
		/// <summary>
		/// Unpacks 0xRRGGBB into an opaque Color; 0xFFE720 gives roughly (1, 0.906, 0.125).
		/// </summary>
		private static Color PredictionColor(int rgb) { return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, 1f); }
		/// <summary>
		/// The font size scales with the panel width and zoom, with a floor of 10. Each call draws
		/// a 90% black shadow offset by (1, 2) first, then the coloured text in the same style.
		/// </summary>
		private static void PredictionText(mGraphics g, string text, int x, int y, int w, int h, float px, float py, float pw, float ph, int size, int color, bool bold = true, TextAnchor alignment = TextAnchor.MiddleCenter)
		{ if (predictionTextStyle == null) predictionTextStyle = new GUIStyle(); predictionTextStyle.font = mFont.tahoma_7b_white.myFont; predictionTextStyle.fontSize = Math.Max(10, (int)(size * w / PredictionDesignW * mGraphics.zoomLevel)); predictionTextStyle.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal; predictionTextStyle.alignment = alignment; predictionTextStyle.clipping = TextClipping.Clip; predictionTextStyle.wordWrap = false; predictionTextStyle.richText = false; predictionTextContent.text = text; var r = PredictionRect(g, x, y, w, h, px, py, pw, ph); predictionTextStyle.normal.textColor = new Color(0f, 0f, 0f, .9f); var shadow = r; shadow.x += 1; shadow.y += 2; GUI.Label(shadow, predictionTextContent, predictionTextStyle); predictionTextStyle.normal.textColor = PredictionColor(color); GUI.Label(r, predictionTextContent, predictionTextStyle); }
		/// <summary>
		/// 35 design units per chat line, at least 10 px; h = 576 gives 35 * 576 / 950 = 21.
		/// </summary>
		private static int PredictionChatStep(int h) { return Math.Max(10, (int)(35 * h / PredictionDesignH)); }
		/// <summary>
		/// Rewraps only when the width changes; the parser sets predictionChatWidth to -1 after new
		/// chat data so the next call rebuilds.
		/// </summary>
		private static string[] PredictionCachedChat(int width) { if (predictionChatWidth != width) { predictionChatWidth = width; predictionWrappedChat = PredictionChatLines(width); } return predictionWrappedChat; }
		private static void PaintPredictionFrame(mGraphics g, int x, int y, int w, int h)
		{
			g.setColor(0, .8f); g.fillRect(0, 0, GameCanvas.w, GameCanvas.h);
			// The skin is loaded on first paint. If it cannot be found, the shared backdrop is
			// drawn instead.
			if (predictionSkin == null) predictionSkin = Resources.Load<Texture2D>("res/x4/mainimage/mod_ui/prediction96_background");
			if (predictionSkin != null) GUI.DrawTexture(PredictionRect(g, x, y, w, h, 0, 0, PredictionDesignW, PredictionDesignH), predictionSkin, ScaleMode.StretchToFill, true); else ModUiStyle.SharedBackdrop(g, x, y, w, h);
			PredictionText(g, "DỰ ĐOÁN - BÀN XÚC XẮC", x, y, w, h, 485, 42, 680, 76, 53, 0xFFE720);
			PredictionText(g, "X", x, y, w, h, 1568, 22, 64, 64, 51, 0xFFF545);
		}
		private static void PaintPrediction(mGraphics g, int x, int y, int w, int h)
		{
			// bet uses the same conditions that UpdatePrediction checks before sending a wager, so
			// the grey buttons match refused taps.
			long seconds = PredictionRemaining(); bool bet = predictionEnabled && !predictionRolling && seconds > 0L && !predictionLoading;
			PredictionText(g, predictionLoading ? "ĐANG KẾT NỐI..." : ("PHIÊN #" + predictionRound + "  |  " + (predictionRolling ? "ĐANG LẮC" : seconds + " GIÂY")), x, y, w, h, 620, 156, 410, 54, 31, predictionRolling ? 0x79FF84 : 0xFFDC76);
			PaintPredictionCurrencyTabs(g, x, y, w, h);
			for (int side = 0; side < 2; side++)
			{
				// Design x of this side's column: 205 on the left, 1180 on the right.
				int panel = side == 0 ? 205 : 1180;
				PredictionText(g, side == 0 ? "LỚN" : "NHỎ", x, y, w, h, panel, 195, 250, 85, 74, side == 0 ? 0xFFE9A6 : 0xE5F7FF);
				PredictionText(g, Res.formatNumber(predictionCurrency == 1 ? (side == 0 ? predictionGoldLargeTotal : predictionGoldSmallTotal) : (side == 0 ? predictionLargeTotal : predictionSmallTotal)) + " " + PredictionCurrencyName(), x, y, w, h, panel - 30, 280, 310, 48, 34, 0xFFEE62);
				PredictionText(g, (predictionCurrency == 1 ? (side == 0 ? predictionGoldLargePlayers : predictionGoldSmallPlayers) : (side == 0 ? predictionLargePlayers : predictionSmallPlayers)) + " người", x, y, w, h, panel - 30, 332, 310, 40, 29, 0xE5E8F2, false);
				PredictionText(g, side == 0 ? "ĐẶT LỚN" : "ĐẶT NHỎ", x, y, w, h, side == 0 ? 80 : 1125, 401, 450, 80, 46, bet ? 0xFFFFFF : 0x9BABC1);
			}
			if (predictionFaces == null) predictionFaces = Resources.Load<Texture2D>("res/x4/mainimage/mod_ui/prediction96_dice");
			long frame = mSystem.currentTimeMillis() / 110L;
			for (int i = 0; i < 3; i++)
			{
				// While rolling, each die cycles through faces every 110 ms with its own
				// multiplier and offset. For example, frame 1000 and die 1 give (3000 + 3) % 6 + 1
				// = 4. Once the roll ends the server result is shown, and 0 falls through to "?".
				int face = predictionRolling ? (int)((frame * (i * 2 + 1) + i * 3) % 6) + 1 : predictionResult ? predictionDice[i] : 0;
				int shake = predictionRolling ? (frame + i) % 2 == 0 ? -7 : 7 : 0;
				// The face atlas is three columns by two rows. Faces 1 to 3 use the upper half (v
				// = 0.5, since texture coordinates start at the bottom) and faces 4 to 6 the lower
				// half; face 5 maps to u = 1/3, v = 0.
				if (face >= 1 && face <= 6 && predictionFaces != null) GUI.DrawTextureWithTexCoords(PredictionRect(g, x, y, w, h, 613 + i * 140, 250 + shake, 150, 160), predictionFaces, new Rect((face - 1) % 3 / 3f, face <= 3 ? .5f : 0, 1f / 3f, .5f), true);
				else PredictionText(g, "?", x, y, w, h, 625 + i * 140, 270, 120, 130, 84, 0x83DDFF);
			}
			string phase = predictionResult && !predictionRolling ? ("TỔNG: " + (predictionDice[0] + predictionDice[1] + predictionDice[2])) : predictionRolling ? "CHỜ KẾT QUẢ" : bet ? "CHỌN MỘT CỬA" : "CHỜ PHIÊN MỚI";
			PredictionText(g, phase, x, y, w, h, 655, 437, 350, 50, 30, 0xFFE988);
			PredictionText(g, "LỊCH SỬ GẦN ĐÂY", x, y, w, h, 45, 546, 300, 50, 29, 0xFFE193);
			int visible = Math.Min(16, predictionHistory.Count);
			// Shows the last 16 results at most, oldest on the left, in boxes spaced 74 design
			// units apart starting at x = 375.
			for (int i = 0; i < visible; i++) { int value = predictionHistory[predictionHistory.Count - visible + i]; int bx = x + (int)((375 + i * 74) * w / PredictionDesignW), by = y + (int)(548 * h / PredictionDesignH), bw = Math.Max(7, (int)(57 * w / PredictionDesignW)), bh = Math.Max(9, (int)(53 * h / PredictionDesignH)); ModUiStyle.Box(g, bx, by, bw, bh, value == 0 ? 0x8A0A2E : 0x074B92, value == 0 ? 0xFF7391 : 0x68CFFF); PredictionText(g, value == 0 ? "L" : "N", x, y, w, h, 375 + i * 74, 548, 57, 53, 32, 0xFFFFFF); }
			// The balance comes from the bag, while the wagered amount and rate come from the
			// optional block, so the line is shown only when that block was received.
			if (predictionGoldSupported) { long own = predictionCurrency == 1 ? predictionGoldOwnLarge + predictionGoldOwnSmall : predictionSilverOwnLarge + predictionSilverOwnSmall; PredictionText(g, "Có: " + Res.formatNumber(PredictionCurrencyBalance()) + " " + PredictionCurrencyName() + "  |  Đã cược: " + Res.formatNumber(own) + "  |  Lãi cơ bản: " + (predictionCurrency == 1 ? predictionGoldRate : predictionSilverRate) + "%" + (predictionPendingRewards > 0 ? "  |  Quà chờ: " + predictionPendingRewards : ""), x, y, w, h, 490, 638, 1090, 36, 21, 0xFFE193, false, TextAnchor.MiddleRight); }
			PredictionText(g, "TRÒ CHUYỆN", x, y, w, h, 45, 635, 350, 43, 28, 0xFFE193, true, TextAnchor.MiddleLeft);
			int chatTop = y + (int)(688 * h / PredictionDesignH), chatW = (int)(1515 * w / PredictionDesignW), chatH = (int)(109 * h / PredictionDesignH), step = PredictionChatStep(h);
			var chatLines = PredictionCachedChat(Math.Max(20, chatW * 85 / 100));
			// Inside the GUI group the origin is the chat strip, so passing the negative
			// translation cancels the offset PredictionRect would add. Each y is converted back
			// into design units by * 950 / h, so it lands at i * step - scroll in panel pixels.
			GUI.BeginGroup(PredictionRect(g, x, y, w, h, 48, 688, 1515, 109)); int first = Math.Max(0, scroll / step); int last = Math.Min(chatLines.Length, (scroll + chatH + step - 1) / step); for (int i = first; i < last; i++) PredictionText(g, chatLines[i], -g.getTranslateX(), -g.getTranslateY(), w, h, 0, (i * step - scroll) * PredictionDesignH / h, 1515, 35, 24, 0xF0F2F7, false, TextAnchor.MiddleLeft); GUI.EndGroup();
			// A 10 px thumb moves along the track in proportion to scroll over the overflow
			// height, with the divisor kept at least 1.
			if (chatLines.Length * step > chatH) { int sx = x + (int)(1590 * w / PredictionDesignW), sy = chatTop, sh = chatH; g.setColor(0x26344F); g.fillRect(sx, sy, 3, sh); g.setColor(0x9CB8DB); g.fillRect(sx, sy + (sh - 10) * scroll / Math.Max(1, chatLines.Length * step - chatH), 3, 10); }
			string[] actions = { "Lịch sử", "Thông tin", "Chat", "Làm mới" };
			for (int i = 0; i < 4; i++) PredictionText(g, actions[i], x, y, w, h, 55 + i * 405, 849, 340, 57, 34, 0xFFFFFF);
		}
	}
}
