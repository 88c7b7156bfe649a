using System;
using UnityEngine;

namespace Game2
{
	/// <summary>The game's canvas: pointer and key state in canvas units, the OK dialog, and the frame.</summary>
	public class GameCanvas
	{
		public static int w, h;
		public static int px, py, pxMouse, pyMouse, pXYScrollMouse;
		public static bool isPointerDown, isPointerJustDown, isPointerJustRelease, isPointerClick;
		public static int keyAsciiPress;
		public static bool[] keyHold = new bool[30], keyPressed = new bool[30];
		public static Menu menu = new Menu();
		public static Panel panel = new Panel();
		private static readonly mGraphics g = new mGraphics();
		private static string okDialog;
		private static int pxFirst, pyFirst;

		public static void pointerPressed(int x, int y)
		{
			px = pxFirst = x; py = pyFirst = y;
			isPointerDown = isPointerJustDown = true;
			isPointerClick = true;
		}

		public static void pointerDragged(int x, int y)
		{
			px = x; py = y;
			// A move of more than 10 units from the press makes the gesture a drag, not a click.
			if (Math.Abs(x - pxFirst) + Math.Abs(y - pyFirst) > 10) isPointerClick = false;
		}

		public static void pointerReleased(int x, int y)
		{
			px = x; py = y;
			isPointerDown = false;
			isPointerJustRelease = true;
		}

		public static void pointerMouse(int x, int y) { pxMouse = x; pyMouse = y; }

		public static void keyPressedz(int key) { if (key >= 0 && key < keyHold.Length) { keyHold[key] = true; keyPressed[key] = true; } }
		public static void keyReleasedz(int key) { if (key >= 0 && key < keyHold.Length) keyHold[key] = false; }

		public static bool isPointerHoldIn(int x, int y, int w, int h) { return px >= x && px <= x + w && py >= y && py <= y + h; }
		public static bool isMouseFocus(int x, int y, int w, int h) { return pxMouse >= x && pxMouse <= x + w && pyMouse >= y && pyMouse <= y + h; }

		public static void clearAllPointerEvent()
		{
			isPointerClick = isPointerDown = isPointerJustDown = isPointerJustRelease = false;
		}

		public static void clearKeyHold() { Array.Clear(keyHold, 0, keyHold.Length); }
		public static void clearKeyPressed() { Array.Clear(keyPressed, 0, keyPressed.Length); }

		/// <summary>True while the OK dialog or a server popup waits for the player.</summary>
		public static bool IsModalInputOpen() { return okDialog != null || ChatPopup.serverChatPopUp != null; }

		public static void resetTrans(mGraphics g)
		{
			g.translate(-g.getTranslateX(), -g.getTranslateY());
			g.setClip(0, 0, w, h);
		}

		public static void startOKDlg(string info) { okDialog = info; }

		private static void okDialogBounds(out int x, out int y, out int dw, out int dh)
		{
			dw = Math.Min(w - 20, 240); dh = Math.Min(h - 20, 150); x = (w - dw) / 2; y = (h - dh) / 2;
		}

		private static void updateOKDlg()
		{
			if (okDialog == null || !isPointerJustRelease) return;
			int x, y, dw, dh; okDialogBounds(out x, out y, out dw, out dh);
			if (isPointerClick && isPointerHoldIn(x + dw / 2 - 35, y + dh - 32, 70, 24)) okDialog = null;
			clearAllPointerEvent();
		}

		private static void paintOKDlg(mGraphics g)
		{
			if (okDialog == null) return;
			int x, y, dw, dh; okDialogBounds(out x, out y, out dw, out dh);
			g.setColor(0, .5f); g.fillRect(0, 0, w, h);
			ModUiStyle.Box(g, x, y, dw, dh, 0x1E1A14, 0xD5B66A);
			string[] lines = mFont.tahoma_7.splitFontArray(okDialog, dw - 20);
			g.setClip(x, y + 6, dw, dh - 42);
			for (int i = 0; i < lines.Length; i++) mFont.tahoma_7_white.drawString(g, lines[i], x + dw / 2, y + 8 + i * 12, mFont.CENTER);
			g.setClip(0, 0, w, h);
			ModUiStyle.Button(g, "OK", x + dw / 2 - 35, y + dh - 32, 70, 24, true);
		}

		/// <summary>
		/// One frame: the messages that arrived, then a modal dialog, which takes the input alone,
		/// then the open layers from the top down and the world. Pointer and key events last one frame.
		/// </summary>
		public static void update()
		{
			Session_ME.gI().update();
			bool modal = IsModalInputOpen(), down = isPointerDown, click = isPointerClick;
			if (modal) { ChatPopup.update(); updateOKDlg(); clearAllPointerEvent(); pXYScrollMouse = 0; }
			ServerFeatureUI.UpdateMainMenu();
			ServerFeatureUI.UpdateBenefitUI();
			ServerFeatureUI.UpdateSpinUI();
			FeaturePanels.Update();
			// The benefit and spin panels update their own reward detail.
			if (!ServerFeatureUI.IsBenefitOpen() && !ServerFeatureUI.IsSpinOpen()) FeaturePanels.UpdateRewardDetail();
			GameScr.gI().update();
			// A press that a modal holds is still down on the next frame.
			if (modal && IsModalInputOpen()) { isPointerDown = down; isPointerClick = click; }
			isPointerJustDown = isPointerJustRelease = false;
			if (!isPointerDown) isPointerClick = false;
			pXYScrollMouse = 0; keyAsciiPress = 0;
			clearKeyPressed();
		}

		public static void paint()
		{
			GUI.matrix = Matrix4x4.identity;
			resetTrans(g);
			try { GameScr.gI().paint(g); }
			catch (Exception error)
			{
				if (!ServerFeatureUI.IsMainMenuOpen()) throw;
				ServerFeatureUI.ReportMenuWorldError(error);
				resetTrans(g);
			}
			FeaturePanels.Paint(g);
			ServerFeatureUI.PaintBenefitUI(g);
			ServerFeatureUI.PaintSpinUI(g);
			if (!ServerFeatureUI.IsBenefitOpen() && !ServerFeatureUI.IsSpinOpen()) FeaturePanels.PaintRewardDetail(g);
			ServerFeatureUI.PaintMainMenuSafe(g);
			resetTrans(g);
			ChatPopup.paint(g);
			paintOKDlg(g);
			GameScr.info1.paint(g);
			if (GameScr.imgNut != null)
			{
				Rect r = TabSwitchOverlay.ButtonRect(GameScr.xC - 20, GameScr.yC + 17 + mGraphics.addYWhenOpenKeyBoard,
					GameScr.imgNut.getWidth(), GameScr.imgNut.getHeight(), w, h);
				g.drawImage(GameScr.imgNut, (int)r.x, (int)r.y, 0);
			}
		}
	}

	/// <summary>The game's own command menu; the mod layer hides it when it opens a panel.</summary>
	public class Menu
	{
		public bool showMenu;
	}
}
