using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DuplicateLoginManager.Server.Networking
{
	/// <summary>
	/// Used to discover servers on the network
	/// </summary>
	public class IPMulticast
	{
		private Socket socket;
		/// <summary>
		/// The group, TTL and port are read when JoinMulticastGroup runs, so set them before
		/// calling it. The group and port are read again on every send.
		/// </summary>
		private IPAddress _multicastGroup = IPAddress.Parse("224.5.6.7");
		private int _multicastTTL = 1;
		private int _portNumber = 4044;

		public bool IsConnected
		{
			// Throws NullReferenceException if JoinMulticastGroup was never called.
			get { return socket.Connected; }
		}

		public int PortNumber
		{
			set{ _portNumber = value;}
			get{ return _portNumber;}
		}

		public int MulticastTTL
		{
			set{ _multicastTTL = value;}
			get{ return _multicastTTL;}
		}

		public IPAddress MulticastGroup
		{
			set{ _multicastGroup = value;}
			get{ return _multicastGroup;}
		}

		public bool JoinMulticastGroup()
		{
			try
			{
				// Initialize an instance of a Socket object
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

				// Set before Bind so more than one socket on the machine can bind the same port.
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

				// Set the Time To Live (TTL) to 1 so that packet traffic doesn't go beyond the local network segment

				socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, _multicastTTL);

				// Bind the socket to the local endpoint and listen for incoming connections

				IPEndPoint localEndpoint = new IPEndPoint(IPAddress.Any, _portNumber);
				socket.Bind(localEndpoint);

				// Join the IP multicast group

				MulticastOption mcastOption = new MulticastOption(_multicastGroup);
				socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mcastOption);

				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public void SendMessage(string msg)
		{
			// ASCII turns each non-ASCII character into '?'.
			SendMessage(Encoding.ASCII.GetBytes(msg));
		}

		public void SendMessage(byte[] msg)
		{
			// Define the destination for the packet bind directly to the multicast address and port number
			IPEndPoint remoteEndpoint = new IPEndPoint(MulticastGroup, PortNumber);
			// Returns before the datagram is sent. JoinMulticastGroup must have succeeded first,
			// or the socket is null.
			socket.BeginSendTo(msg, 0, msg.Length, SocketFlags.None, remoteEndpoint, new AsyncCallback(SendCallBack), socket);
		}

		private void SendCallBack(IAsyncResult ar)
		{
			Socket tmpClient = (Socket)ar.AsyncState;
			try
			{
				tmpClient.EndSendTo(ar);
			}
			catch (SocketException)
			{
				//This announcement is lost, e.g. the network is unreachable; the next one is sent as usual
			}
		}

		public void Close()
		{
			socket.Close();
		}
	}
}
