/*
 * Reads a whole file into memory, deleting it from disk once the stream closes, then sends those
 * bytes over a TCP connection to the endpoint given at construction. A single 0xFF byte follows
 * the data before the connection is dropped. Send(string) feeds Send(byte[]), which handles
 * connect, transfer and disconnect each time, and Close releases the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
namespace CastConsole
{
	internal class ChannelInfo
	{
		public ChannelInfo()
		{
		}
	}
	internal class AviSender
	{
		private const int multicastTTL = 16;
		Socket socket = null;
		IPEndPoint endPoint = null;

		public AviSender(IPEndPoint destination)
		{
			if (destination == null)
				throw new ArgumentNullException("destination");

			this.endPoint = destination;
			this.socket = new Socket(this.endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

			if (this.endPoint.AddressFamily == AddressFamily.InterNetwork)
			{
			}
			else
			{
				if (this.endPoint.AddressFamily == AddressFamily.InterNetworkV6)
				{
				}
			}
		}
		public void Send(String fileName)
		{
			byte[] data = null;
			// FileOptions.DeleteOnClose removes the file when the using block disposes the stream,
			// so each file can be sent only once.
			using (FileStream fd = new FileStream(fileName,FileMode.Open,
				FileAccess.Read, FileShare.Read, 8, FileOptions.DeleteOnClose | FileOptions.SequentialScan))
			{
				data = new byte[fd.Length];
				fd.Read(data, 0, data.Length);
			}

			this.Send(data);
		}
		public void Send(byte[] data)
		{
			// Connect must come before the sends, and Disconnect(true) afterwards lets the same
			// socket connect again on the next Send call.
			this.socket.Connect(endPoint);
			this.socket.SendTo(data, SocketFlags.None, this.endPoint);

			Byte[] endMarker;
			endMarker = new byte[] {0xFF};
			this.socket.SendTo(endMarker, 0, endMarker.Length, SocketFlags.None, this.endPoint);

			this.socket.Disconnect(true);
		}
		public void Close()
		{
			if (this.socket != null)
				this.socket.Close();
		}

		private SocketState GetSocketState()
		{
			SocketState state = new SocketState();
			state.workSocket = this.socket;
			return state;
		}
	}
}
