namespace Game2
{
	/// <summary>The game's item requests.</summary>
	public class Service
	{
		private static Service instance;

		public static Service gI()
		{
			if (instance == null) instance = new Service();
			return instance;
		}

		/// <summary>Moves an item: 0 box to bag, 1 bag to box, 4 bag to body, 5 body to bag, 6 bag to pet.</summary>
		public void getItem(sbyte type, sbyte index)
		{
			Message message = new Message(Cmd.GET_ITEM);
			message.writer().writeByte(type);
			message.writer().writeByte(index);
			Session_ME.gI().sendMessage(message);
			message.cleanup();
		}

		/// <summary>Uses (type 0) or drops (type 1) the item at index of where (1 the bag).</summary>
		public void useItem(sbyte type, sbyte where, sbyte index, short template)
		{
			Message message = new Message(Cmd.USE_ITEM);
			message.writer().writeByte(type);
			message.writer().writeByte(where);
			message.writer().writeByte(index);
			message.writer().writeShort(template);
			Session_ME.gI().sendMessage(message);
			message.cleanup();
		}
	}
}
