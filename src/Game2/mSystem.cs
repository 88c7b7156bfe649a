/*
 * Gives Unix time in milliseconds and turns connection events into Controller flags and a notice
 * or dialog for the player. A failed connection also clears Char.isLoadingMap, which Main.start
 * sets.
 */
using System;

namespace Game2
{
	public class mSystem
	{
		public static long currentTimeMillis() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }

		public static void onConnectOK()
		{
			Controller.isConnectOK = true; Controller.isConnectionFail = Controller.isDisconnected = false;
			GameScr.info1.addInfo("Đã kết nối máy chủ", 0);
		}

		public static void onConnectionFail()
		{
			Controller.isConnectionFail = true; Controller.isConnectOK = false;
			Char.isLoadingMap = false;
			GameCanvas.startOKDlg("Không thể kết nối tới máy chủ. Hãy kiểm tra máy chủ rồi vào lại.");
		}

		public static void onDisconnected()
		{
			Controller.isDisconnected = true; Controller.isConnectOK = false;
			GameCanvas.startOKDlg("Mất kết nối với máy chủ.");
		}
	}
}
