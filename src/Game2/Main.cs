/*
 * Loads Game2's item templates, option table and images, sizes the canvas and starts connecting to
 * the stored server address or a local default. Update resizes before each canvas update, so a
 * changed screen size applies on the next frame.
 */
using UnityEngine;

namespace Game2
{
	/// <summary>The game: its data, its canvas and its connection.</summary>
	public class Main
	{
		public static Main main;
		public static bool started;

		public void start()
		{
			foreach (ItemTemplate template in ItemTemplate.load("data/game2/items")) ItemTemplates.add(template);
			GameScr.gI().iOptionTemplates = ItemOptionTemplate.load("data/game2/options");
			GameScr.loadImages();
			Panel.loadImages();
			resize();
			Char.isLoadingMap = true;
			Session_ME.gI().setHandler(Controller.gI());
			Session_ME.gI().connect(ReleaseCacheStore.GetString("game2.server", "127.0.0.1:14442"));
			main = this;
			started = true;
		}

		/// <summary>The canvas is the screen divided by the zoom.</summary>
		private void resize()
		{
			// Integer division: 1080 pixels at zoom 2 give w = 540 and xC = 270.
			GameCanvas.w = Screen.width / mGraphics.zoomLevel;
			GameCanvas.h = Screen.height / mGraphics.zoomLevel;
			GameScr.xC = GameCanvas.w / 2;
			GameScr.yC = GameCanvas.h / 2;
		}

		public void update()
		{
			resize();
			GameCanvas.update();
		}

		public void paint() { GameCanvas.paint(); }
	}
}
