using System.Collections.Generic;
using UnityEngine;

namespace Game1
{
    /// <summary>Item and avatar icons, loaded on first use and kept with the time they were last drawn.</summary>
    public class SmallImage
    {
        private class Icon
        {
            public Image image;
            public float lastUsed;
        }

        private static readonly Dictionary<int, Icon> icons = new Dictionary<int, Icon>();

        public static void drawSmallImage(mGraphics g, int id, int x, int y, int transform, int anchor)
        {
            Icon icon;
            if (!icons.TryGetValue(id, out icon))
            {
                // A missing icon is remembered as null, so the disk is not asked again every frame.
                icon = new Icon { image = Image.createImage("/icon/" + id + ".png") };
                icons[id] = icon;
            }
            icon.lastUsed = Time.realtimeSinceStartup;
            g.drawImage(icon.image, x, y, anchor);
        }

        /// <summary>Releases the icons not drawn for more than maxIdleSeconds; returns how many images were released.</summary>
        public static int TrimMobileIconCache(float maxIdleSeconds)
        {
            int released = 0;
            foreach (KeyValuePair<int, Icon> entry in new List<KeyValuePair<int, Icon>>(icons))
            {
                if (Time.realtimeSinceStartup - entry.Value.lastUsed <= maxIdleSeconds) continue;
                icons.Remove(entry.Key);
                if (entry.Value.image == null) continue;
                Object.Destroy(entry.Value.image.texture);
                released++;
            }
            return released;
        }
    }
}
