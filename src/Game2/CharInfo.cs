namespace Game2
{
	/// <summary>Another player's character as the server shows it.</summary>
	public class CharInfo
	{
		public Item[] arrItemBody = new Item[0];
	}

	/// <summary>The stats that the inventory shows for the player's character.</summary>
	public class InventoryStatSummary
	{
		/// <summary>Clears the shown stats, so a lost connection shows none until the character arrives again.</summary>
		public static void Reset()
		{
			Char c = Char.myCharz();
			c.cHP = c.cHPFull = c.cMP = c.cMPFull = c.cDamFull = c.cDefull = 0;
			c.cCriticalFull = c.tlNeDon = 0;
		}
	}

	/// <summary>A trace of the shop's message faults, kept in a log file under the persistent data path.</summary>
	public class NpcShopTrace
	{
		public static void Record(string text)
		{
			string path = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "npc-shop-trace.log");
			System.IO.Directory.CreateDirectory(UnityEngine.Application.persistentDataPath);
			System.IO.File.AppendAllText(path, System.DateTime.Now.ToString("s") + " " + text + System.Environment.NewLine);
		}
	}
}
