using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;

namespace Game2
{
	/// <summary>
	/// The connection to the game's server. Frames are the command (a byte), the payload length
	/// (a big-endian int) and the payload. A sender thread drains the packet queue and a receiver
	/// thread reads; what arrives is handed to the handler on the game's frame by update().
	/// </summary>
	public class Session_ME
	{
		private static Session_ME instance;
		private readonly MobilePacketQueue<Message> sendQueue = new MobilePacketQueue<Message>(256 * 1024);
		private readonly ConcurrentQueue<Action> received = new ConcurrentQueue<Action>();
		private readonly AutoResetEvent queued = new AutoResetEvent(false);
		private IMessageHandler messageHandler;
		private TcpClient client;
		private volatile bool connected;

		public static Session_ME gI()
		{
			if (instance == null) instance = new Session_ME();
			return instance;
		}

		public void setHandler(IMessageHandler handler) { messageHandler = handler; }

		/// <summary>Connects to "host:port" in the background; the handler hears onConnectOK or onConnectionFail.</summary>
		public void connect(string address)
		{
			int colon = address.LastIndexOf(':');
			string host = address.Substring(0, colon);
			int port = int.Parse(address.Substring(colon + 1));
			new Thread(() =>
			{
				TcpClient socket = new TcpClient();
				try { socket.Connect(host, port); }
				catch (Exception) { socket.Dispose(); received.Enqueue(() => messageHandler.onConnectionFail(true)); return; }
				client = socket; connected = true;
				received.Enqueue(() => messageHandler.onConnectOK(true));
				new Thread(() => sendLoop(socket)) { IsBackground = true, Name = "Game2 sender" }.Start();
				receiveLoop(socket);
			}) { IsBackground = true, Name = "Game2 receiver" }.Start();
		}

		/// <summary>The message may be cleaned up as soon as this returns, so its bytes are taken now.</summary>
		public void sendMessage(Message message)
		{
			byte[] data = message.getData();
			if (sendQueue.Enqueue(new Message(message.command, data), data.Length + 5, () => connected)) queued.Set();
		}

		private void sendLoop(TcpClient socket)
		{
			try
			{
				NetworkStream stream = socket.GetStream();
				while (connected && client == socket)
				{
					Message message;
					if (!sendQueue.TryDequeue(out message)) { queued.WaitOne(100); continue; }
					message.write(stream);
				}
			}
			catch (Exception) { lost(socket); }
		}

		private void receiveLoop(TcpClient socket)
		{
			try
			{
				NetworkStream stream = socket.GetStream();
				while (connected && client == socket)
				{
					Message message = Message.read(stream);
					received.Enqueue(() => messageHandler.onMessage(message));
				}
			}
			catch (Exception) { lost(socket); }
		}

		/// <summary>Only the current connection's loss is told; a closed earlier one is not.</summary>
		private void lost(TcpClient socket)
		{
			lock (this)
			{
				if (!connected || client != socket) return;
				connected = false;
			}
			sendQueue.Clear();
			socket.Close();
			received.Enqueue(() => messageHandler.onDisconnected(true));
		}

		/// <summary>Closes the connection and drops what it sent that the frame has not handled.</summary>
		public void close()
		{
			connected = false;
			sendQueue.Clear();
			Action dropped;
			while (received.TryDequeue(out dropped)) { }
			if (client != null) client.Close();
		}

		/// <summary>Hands what has arrived to the handler, on the calling (frame) thread.</summary>
		public void update()
		{
			Action next;
			while (received.TryDequeue(out next)) next();
		}
	}
}
