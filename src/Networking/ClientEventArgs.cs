using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;

using DuplicateLoginManager.Shared;
using DuplicateLoginManager.Shared.Networking;

namespace DuplicateLoginManager.Server.Networking
{
	/// <summary>
	/// Event argument data for when a message is recieved.
	/// </summary>
	public class CommandEventArgs : EventArgs
	{
		private Command command;

		/// <summary>
		/// The command that was received from the client
		/// </summary>
		public Command Command
		{
			get{ return command;}
		}

		/// <summary>
		/// Constructor which sets the command received.
		/// </summary>
		/// <param name="cmd">The command that was received.</param>
		public CommandEventArgs(Command cmd)
		{
			this.command = cmd;
		}
	}
	
	/// <summary>
	/// Event args for when a client disconnects.
	/// </summary>
	public class ClientEventArgs : EventArgs
	{
		/// <summary>
		/// Keeps the socket itself, so IP and Port are read when asked. Disconnected is raised
		/// before the socket is closed, so handlers still get real values.
		/// </summary>
		private System.Net.Sockets.Socket socket;

		#region Properties
		/// <summary>
		/// Once the socket is closed, this gives IPAddress.None instead of throwing.
		/// </summary>
		public IPAddress IP
		{
			//Return the IP address of the socket, if ObjectDisposed then return none.
			get 
			{
				try
				{
					return ((IPEndPoint)this.socket.RemoteEndPoint).Address;
				}
				catch(ObjectDisposedException)
				{
					return IPAddress.None;
				}
			}
		}
		/// <summary>
		/// Gives -1 once the socket is disposed.
		/// </summary>
		public int Port
		{
			get
			{
				try
				{
					return ((System.Net.IPEndPoint)socket.RemoteEndPoint).Port;
				}
				catch(ObjectDisposedException)
				{
					return -1;
				}
			}
		}
		#endregion

		/// <summary>
		/// Constructor which sets the ClientManagerSocket.
		/// </summary>
		/// <param name="clientManagerSocket">The client Descriptor that was being used.</param>
		public ClientEventArgs(Socket clientManagerSocket)
		{
			this.socket = clientManagerSocket;
		}
	}
}
