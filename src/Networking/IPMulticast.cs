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
		private Socket s;
		private IPAddress _multicastGroup = IPAddress.Parse("224.5.6.7");
		private int _multicastTTL = 1;
		private int _portNumber = 4044;

		public bool IsConnected
		{
			get { return s.Connected; }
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
				s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

				s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

				// Set the Time To Live (TTL) to 1 so that packet traffic doesn't go beyond the local network segment

				s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, _multicastTTL);

				// Bind the socket to the local endpoint and listen for incoming connections

				IPEndPoint localEndpoint = new IPEndPoint(IPAddress.Any, _portNumber);
				s.Bind(localEndpoint);

				// Join the IP multicast group

				MulticastOption mcastOption = new MulticastOption(_multicastGroup);
				s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mcastOption);

				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public void SendMessage(string msg)
		{
			SendMessage(Encoding.ASCII.GetBytes(msg));
		}

		public void SendMessage(byte[] msg)
		{
			// Define the destination for the packet bind directly to the multicast address and port number
			IPEndPoint remoteEndpoint = new IPEndPoint(MulticastGroup, PortNumber);
			s.BeginSendTo(msg, 0, msg.Length, SocketFlags.None, remoteEndpoint, new AsyncCallback(SendCallBack), s);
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
			s.Close();
		}
	}
}
