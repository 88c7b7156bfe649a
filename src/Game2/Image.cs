using UnityEngine;

namespace Game2
{
	public class Image
	{
		public Texture2D texture;
		/// <summary>Size in canvas units.</summary>
		private int w, h;

		public int getWidth() { return w; }
		public int getHeight() { return h; }

		/// <summary>A blank image of w × h pixels, drawn at w / zoom × h / zoom canvas units.</summary>
		public static Image createImage(int w, int h)
		{
			Texture2D texture = new Texture2D(w, h);
			setTextureQuality(texture);
			return new Image { texture = texture, w = w / mGraphics.zoomLevel, h = h / mGraphics.zoomLevel };
		}

		/// <summary>
		/// A release image from the x4 art set (through MurimReleaseAssets), drawn at a quarter of
		/// its pixel size; null when the file is missing.
		/// </summary>
		public static Image createImage(string filename)
		{
			byte[] data = MurimReleaseAssets.Load("x4" + filename);
			if (data == null) return null;
			Texture2D texture = new Texture2D(2, 2);
			if (!texture.LoadImage(data)) return null;
			setTextureQuality(texture);
			return new Image { texture = texture, w = System.Math.Max(1, texture.width / 4), h = System.Math.Max(1, texture.height / 4) };
		}

		public static void setTextureQuality(Texture2D texture)
		{
			texture.filterMode = FilterMode.Point;
			texture.wrapMode = TextureWrapMode.Clamp;
		}
	}
}
