/*
 * Records one client's session. The constructor that takes a received Command stamps the login
 * time and stores the username. It hashes the login time text, the username and the sender IP with
 * Common.MakeHash to get the identifier. It resolves a host name by reverse DNS and keeps the IP
 * text when the lookup throws SocketException. UserLoggedOut stamps the logout time and marks the
 * session Disconnected.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

using DuplicateLoginManager.Shared;
using DuplicateLoginManager.Shared.Networking;
using System.Net;
using System.Net.Sockets;

namespace DuplicateLoginManager.Server
{
	public class ClientLog
	{
		private string uniqueHash;
		private string ip;
		private string username;
		private string hostname;
		private DateTime loggedIn;
		private DateTime loggedOut;
		/// <summary>
		/// The parameterless constructor leaves the state at Connected, while the command
		/// constructor replaces it with Connecting.
		/// </summary>
		private ClientState currentState = ClientState.Connected;

		public ClientLog()
		{
		}

		public void UserLoggedOut()
		{
			this.loggedOut = DateTime.Now;
			this.currentState = ClientState.Disconnected;
		}

		public ClientLog(Command cmd, string cusername)
		{
			this.currentState = ClientState.Connecting;
			this.loggedIn = DateTime.Now;
			this.username = cusername;

			//Generate a hash from the time connected, the username and IP address
			this.uniqueHash = Common.MakeHash(this.loggedIn.ToString() + this.username + cmd.SenderIP.ToString());

			// Only SocketException falls back to the IP text; any other lookup exception leaves
			// the constructor.
			try
			{
				IPHostEntry myHost = Dns.GetHostEntry(cmd.SenderIP);
				this.hostname = myHost.HostName;
			}
			catch (SocketException)
			{
				//No reverse DNS entry
				this.hostname = cmd.SenderIP.ToString();
			}

			this.ip = cmd.SenderIP.ToString();
		}

		#region Properties
		
		public string IP
		{
			get { return this.ip;}
			set { this.ip = value;}
		}

		public string UniqueHash
		{
			get { return this.uniqueHash;}
			set { this.uniqueHash = value;}
		}

		public string Username
		{
			get { return this.username;}
			set { this.username = value;}
		}

		public string Hostname
		{
			get { return this.hostname;}
			set { this.hostname = value;}
		}

		public DateTime LoggedIn
		{
			get { return this.loggedIn;}
			set { this.loggedIn = value;}
		}

		public DateTime LoggedOut
		{
			get { return this.loggedOut;}
			set { this.loggedOut = value;}
		}

		public ClientState CurrentState
		{
			get { return this.currentState;}
			set { this.currentState = value;}
		}

		#endregion
	}
}
