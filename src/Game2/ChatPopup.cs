/*
 * Shows one server popup at a time: addBigMessage replaces serverChatPopUp, and update and paint
 * act on whatever it holds. Its close command calls back perform with id 1001, and a passed
 * deadline in update also clears it.
 */
namespace Game2
{
	/// <summary>The server's popup: a message with the speaker's avatar, closed by its command or when its time runs out.</summary>
	public class ChatPopup : IActionListener
	{
		public static ChatPopup serverChatPopUp;
		public Command cmdMsg1;
		private Npc c;
		private string chat;
		private long endTime;

		public static ChatPopup addBigMessage(string chat, int howLong, Npc c)
		{
			// howLong is in milliseconds; the controller's 100000 keeps a popup about 100 seconds.
			ChatPopup popup = new ChatPopup { chat = chat, c = c, endTime = mSystem.currentTimeMillis() + howLong };
			popup.cmdMsg1 = new Command(mResources.CLOSE, popup, 1001, null) { x = GameCanvas.w / 2 - 35, y = GameCanvas.h - 35 };
			serverChatPopUp = popup;
			return popup;
		}

		public void perform(int idAction, object p)
		{
			// The identity check keeps an older popup's close from dismissing a newer one.
			if (idAction == 1001 && serverChatPopUp == this) serverChatPopUp = null;
		}

		public static void update()
		{
			ChatPopup popup = serverChatPopUp;
			if (popup == null) return;
			if (mSystem.currentTimeMillis() > popup.endTime) { serverChatPopUp = null; return; }
			// Counts only a release that stayed a click and ended inside the 70 × 24 button.
			if (GameCanvas.isPointerJustRelease && GameCanvas.isPointerClick && GameCanvas.isPointerHoldIn(popup.cmdMsg1.x, popup.cmdMsg1.y, 70, 24))
				popup.cmdMsg1.performAction();
		}

		public static void paint(mGraphics g)
		{
			ChatPopup popup = serverChatPopUp;
			if (popup == null) return;
			int w = System.Math.Min(GameCanvas.w - 20, 260), x = (GameCanvas.w - w) / 2;
			string[] lines = mFont.tahoma_7.splitFontArray(popup.chat, w - 50);
			// Example: 3 lines give 3 × 12 + 16 = 52 units, capped to the screen, with the box
			// ending 6 above the button.
			int h = System.Math.Min(GameCanvas.h - 60, lines.Length * 12 + 16), y = popup.cmdMsg1.y - h - 6;
			ModUiStyle.Box(g, x, y, w, h, 0xFFF6DC, 0x8C5A1E);
			if (popup.c != null && popup.c.avatar >= 0) SmallImage.drawSmallImage(g, popup.c.avatar, x + 20, y + 20, 0, mGraphics.HCENTER | mGraphics.VCENTER);
			// Text past the capped height is cut at the box; lines start at x + 42 to clear the
			// avatar.
			g.setClip(x, y, w, h);
			for (int i = 0; i < lines.Length; i++) mFont.tahoma_7b_dark.drawString(g, lines[i], x + 42, y + 8 + i * 12, mFont.LEFT);
			g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
			ModUiStyle.Button(g, popup.cmdMsg1.caption, popup.cmdMsg1.x, popup.cmdMsg1.y, 70, 24, true);
		}
	}

	public class Npc
	{
		public int npcId, cx, cy, avatar;

		public Npc(int npcId, int status, int cx, int cy, int templateId, int avatar)
		{
			this.npcId = npcId;
			this.cx = cx;
			this.cy = cy;
			this.avatar = avatar;
		}
	}
}
