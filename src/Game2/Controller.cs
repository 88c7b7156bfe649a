/*
 * Controller is a lazily created singleton message handler. It records the connection outcome in
 * static flags and passes connect, fail and disconnect events on to mSystem, resetting
 * InventoryStatSummary on failure or disconnect. It also fills in an equipped item of the
 * character being viewed from an incoming message.
 */
using System;
using UnityEngine;

namespace Game2
{
	public partial class Controller : IMessageHandler
	{
		protected static Controller me;

		public Message messWait;

		public static bool isConnectOK;

		public static bool isConnectionFail;

		public static bool isDisconnected;

		public static bool isMain;

		public static bool isStopReadMessage;

		/// <summary>
		/// Creates the instance on the first call and returns that same instance afterwards.
		/// </summary>
		public static Controller gI()
		{
			if (Controller.me == null)
			{
				Controller.me = new Controller();
			}
			return Controller.me;
		}

		public void onConnectOK(bool isMain)
		{
			Controller.isMain = isMain;
			mSystem.onConnectOK();
		}

		public void onConnectionFail(bool isMain)
		{
			InventoryStatSummary.Reset();
			Controller.isMain = isMain;
			mSystem.onConnectionFail();
		}

		public void onDisconnected(bool isMain)
		{
			InventoryStatSummary.Reset();
			Controller.isMain = isMain;
			mSystem.onDisconnected();
		}

		public void requestItemPlayer(Message msg)
		{
			try
			{
				int index = msg.reader().readUnsignedByte();
				// An index outside arrItemBody throws into the outer catch, which logs it.
				Item item = GameScr.currentCharViewInfo.arrItemBody[index];
				item.saleCoinLock = msg.reader().readInt();
				item.sys = msg.reader().readByte();
				item.options = new MyVector();
				try
				{
					// The loop has no exit condition; it ends only when a read throws, and the
					// empty catch keeps every option read before that.
					for (;;)
					{
						item.options.addElement(new ItemOption(msg.reader().readUnsignedByte(), msg.reader().readUnsignedShort()));
					}
				}
				catch (Exception)
				{
				}
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogError("[NRO-CONTROLLER] cmd=" + msg.command + " error=" + ex);
				// Only commands -44 and 32 are also recorded in NpcShopTrace.
				if (msg.command == -44 || msg.command == 32)
				{
					NpcShopTrace.Record("error cmd=" + msg.command + " " + ex);
				}
			}
		}
	}
}
