/*
 * Runs the server for duplicate logons inside the main window. Form1_Load loads the settings and
 * exceptions, binds a TCP listener whose AcceptClient callback wraps each connection in a
 * ClientManager, and may start a timer that multicasts the listening address. Each Login becomes a
 * ClientLog that CheckDuplicateLogin compares with earlier connected logons before it is listed
 * and written by WriteLogs. Network callbacks pass their work to the UI thread with Invoke, so
 * clientLogs, clients and the list change only there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

using DuplicateLoginManager.Server.Networking;
using DuplicateLoginManager.Shared;
using DuplicateLoginManager.Shared.Networking;
using MySqlConnector;

namespace DuplicateLoginManager.Server
{
	/// <summary>
	/// The main window and the server: lists the clients' logons and acts on duplicate logons.
	/// </summary>
	public partial class Form1 : Form
	{
		/// <summary>
		/// REPLACE deletes any row that shares a unique key with the new one before inserting. So
		/// when uniquehash is such a key, the log-off write overwrites the logon's row rather than
		/// adding a second row.
		/// </summary>
		private const string DefaultSQL = "REPLACE INTO clientlog (uniquehash, username, hostname, ip, loggedin, loggedout, state) " +
			"VALUES (@UniqueHash, @Username, @Hostname, @IP, @LoggedIn, @LoggedOut, @State)";

		/// <summary>
		/// This object is also the property grid's SelectedObject and is read afresh at each logon,
		/// so grid edits take effect at once; Save only writes it to disk.
		/// </summary>
		private MainSettings settings;
		private ExceptionsList exceptions;
		private List<ClientLog> clientLogs = new List<ClientLog>();
		private List<ClientManager> clients = new List<ClientManager>();
		private Socket listener;
		private IPMulticast multicast;
		/// <summary>
		/// Built once in Form1_Load, so later grid edits of the address or port do not change what
		/// is multicast.
		/// </summary>
		private string announcement;
		/// <summary>
		/// One file per start, named by the start time to the second and rewritten whole on each
		/// write.
		/// </summary>
		private string logFile;

		public Form1()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Loads the settings and the exceptions, then starts listening and announcing.
		/// </summary>
		private void Form1_Load(object sender, EventArgs e)
		{
			if (Common.IsAppAlreadyRunning())
			{
				MessageBox.Show("The server is already running.", "Duplicate Login Manager Server");
				this.Close();
				return;
			}

			this.settings = Common.LoadSettings();
			if (this.settings == null)
			{
				this.settings = new MainSettings();
			}
			this.propertyGrid1.SelectedObject = this.settings;
			this.logFile = Application.StartupPath + @"\log-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".xml";

			string exceptionsFile = Application.StartupPath + @"\exceptions.xml";
			this.exceptions = new ExceptionsList();
			if (File.Exists(exceptionsFile))
			{
				this.exceptions = (ExceptionsList)Common.DeserializeObject(typeof(ExceptionsList), File.ReadAllText(exceptionsFile));
			}

			// A failure at any step, such as an unparsable address or a port in use, is shown and
			// Load goes on, so multicast may still start without a listener.
			try
			{
				this.listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				this.listener.Bind(new IPEndPoint(IPAddress.Parse(this.settings.ServerListeningIP), this.settings.ServerPort));
				this.listener.Listen(10);
				this.listener.BeginAccept(new AsyncCallback(this.AcceptClient), null);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error listening on " + this.settings.ServerListeningIP + ":" + this.settings.ServerPort);
			}

			if (this.settings.MulticastEnabled)
			{
				this.announcement = this.settings.ServerListeningIP + ":" + this.settings.ServerPort;
				this.multicast = new IPMulticast();
				this.multicast.JoinMulticastGroup();
				this.broadcastTimer.Interval = this.settings.BroadcastInterval;
				this.broadcastTimer.Start();
			}
		}

		/// <summary>
		/// Stops listening and disconnects the clients.
		/// </summary>
		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The timer stops first so that no tick uses a closed multicast object. Closing the
			// listener ends the pending accept with the ObjectDisposedException that AcceptClient
			// catches.
			this.broadcastTimer.Stop();
			if (this.listener != null)
			{
				this.listener.Close();
			}
			foreach (ClientManager client in this.clients)
			{
				client.Disconnect();
			}
			if (this.multicast != null)
			{
				this.multicast.Close();
			}
		}

		/// <summary>
		/// Makes a ClientManager for the accepted client and waits for the next one.
		/// </summary>
		private void AcceptClient(IAsyncResult ar)
		{
			try
			{
				// Handlers are attached before StartReceiving so that a Login arriving at once is
				// not missed.
				ClientManager client = new ClientManager(this.listener.EndAccept(ar));
				client.CommandReceived += new CommandReceivedEventHandler(this.client_CommandReceived);
				client.Disconnected += new DisconnectedEventHandler(this.client_Disconnected);
				client.StartReceiving();
				// The accept callback runs off the UI thread, so the list is changed on the UI
				// thread, where FormClosing reads it. The next accept starts only after this
				// client is set up.
				this.Invoke(new MethodInvoker(delegate { this.clients.Add(client); }));
				this.listener.BeginAccept(new AsyncCallback(this.AcceptClient), null);
			}
			catch (ObjectDisposedException)
			{
				//The listener was closed
			}
		}

		/// <summary>
		/// A client logged on: list it and act on a duplicate logon.
		/// </summary>
		private void client_CommandReceived(object sender, CommandEventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new CommandReceivedEventHandler(this.client_CommandReceived), sender, e);
				return;
			}
			if (e.Command.CommandType != CommandType.Login)
			{
				return;
			}

			ClientManager client = (ClientManager)sender;
			ClientLog log = new ClientLog(e.Command, (string)e.Command.Data);
			// These copies let client_Disconnected find this log later by UniqueHash.
			client.UniqueHash = log.UniqueHash;
			client.Username = log.Username;
			client.LoggedIn = log.LoggedIn;

			// Called before this log is added and marked Connected, so the search there sees only
			// earlier logons and cannot match this one.
			this.CheckDuplicateLogin(client, log, e.Command.SenderIP);

			log.CurrentState = ClientState.Connected;
			client.State = ClientState.Connected;
			this.clientLogs.Add(log);
			this.RefreshClientList();
			this.WriteLogs(log);
		}

		/// <summary>
		/// A client disconnected: mark its logon logged out.
		/// </summary>
		private void client_Disconnected(object sender, ClientEventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new DisconnectedEventHandler(this.client_Disconnected), sender, e);
				return;
			}

			ClientManager client = (ClientManager)sender;
			// Find returns the first log with this hash; null means no Login arrived on this
			// connection.
			ClientLog log = this.clientLogs.Find(delegate(ClientLog l) { return l.UniqueHash == client.UniqueHash; });
			if (log == null)
			{
				//It never logged on
				return;
			}
			log.UserLoggedOut();
			client.State = ClientState.Disconnected;
			client.LoggedOut = log.LoggedOut;
			this.RefreshClientList();
			this.WriteLogs(log);
		}

		/// <summary>
		/// When the user is already connected elsewhere and not exempt at this address, warns or forces
		/// off the new client, and alerts the server's user as the settings say.
		/// </summary>
		private void CheckDuplicateLogin(ClientManager client, ClientLog log, IPAddress ip)
		{
			if (!this.settings.DupLogins || this.exceptions.IsUserExempt(log.Username, ip))
			{
				return;
			}
			// Matches the first earlier logon of the same name that is still connected. Example:
			// carol logs on at A, then at B; B's client gets the command and A's gets nothing. B's
			// log is still added as Connected, and a third carol again matches A.
			ClientLog other = this.clientLogs.Find(delegate(ClientLog l) { return l.Username == log.Username && l.CurrentState == ClientState.Connected; });
			if (other == null)
			{
				return;
			}

			CommandType type = this.settings.DupLoginForce ? CommandType.ForceLogoff : CommandType.DuplicateLogin;
			client.SendCommand(new Command(type, this.settings.GetClientSettings()));

			string text = log.Username + " is logged on at " + other.Hostname + " and at " + log.Hostname;
			if (this.settings.DupLoginSendNetMsg)
			{
				Process.Start("net", "send " + this.settings.DupLoginSendNetTarget + " \"" + text + "\"");
			}
			if (this.settings.DupLoginAlertServerConsole)
			{
				//Shown after this logon is listed, so the alert does not hold it up
				this.BeginInvoke(new MethodInvoker(delegate { MessageBox.Show(text, "Duplicate login"); }));
			}
		}

		/// <summary>
		/// Writes the logons to the log file and the logon that changed to MySQL, as the settings say.
		/// </summary>
		private void WriteLogs(ClientLog log)
		{
			// The whole list is serialised each time, so after a logon and its log-off the file
			// holds that one logon, now Disconnected.
			if (this.settings.GenerateLogs)
			{
				TextWriter writer = new StreamWriter(this.logFile);
				writer.Write(Common.SerializeObject(typeof(List<ClientLog>), this.clientLogs));
				writer.Close();
			}

			if (this.settings.MysqlEnable)
			{
				try
				{
					MySqlConnectionStringBuilder connection = new MySqlConnectionStringBuilder();
					connection.Server = this.settings.MysqlHost;
					connection.Database = this.settings.MysqlDB;
					connection.UserID = this.settings.MysqlUser;
					connection.Password = this.settings.MysqlPass;
					using (MySqlConnection conn = new MySqlConnection(connection.ConnectionString))
					{
						conn.Open();
						// All seven parameters are bound whichever statement runs, so a custom
						// statement may use any subset of these names.
						MySqlCommand cmd = new MySqlCommand(this.settings.MysqlUseDefault ? DefaultSQL : this.settings.MysqlCustomSQL, conn);
						cmd.Parameters.AddWithValue("@UniqueHash", log.UniqueHash);
						cmd.Parameters.AddWithValue("@Username", log.Username);
						cmd.Parameters.AddWithValue("@Hostname", log.Hostname);
						cmd.Parameters.AddWithValue("@IP", log.IP);
						cmd.Parameters.AddWithValue("@LoggedIn", log.LoggedIn);
						// A logon that is still connected gets NULL, so the row written at logon
						// has no log-off time.
						cmd.Parameters.AddWithValue("@LoggedOut", log.CurrentState == ClientState.Disconnected ? (object)log.LoggedOut : DBNull.Value);
						cmd.Parameters.AddWithValue("@State", log.CurrentState.ToString());
						cmd.ExecuteNonQuery();
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Error writing to MySQL");
				}
			}
		}

		/// <summary>
		/// Shows the logons in the Clients list.
		/// </summary>
		private void RefreshClientList()
		{
			// The list is rebuilt from clientLogs each time, with redrawing held off until it is
			// full. Subitems follow the Designer's column order: username, hostname, IP, logged
			// in, logged out, state.
			this.listView1.BeginUpdate();
			this.listView1.Items.Clear();
			foreach (ClientLog log in this.clientLogs)
			{
				ListViewItem item = new ListViewItem(log.Username);
				item.SubItems.Add(log.Hostname);
				item.SubItems.Add(log.IP);
				item.SubItems.Add(log.LoggedIn.ToString());
				item.SubItems.Add(log.CurrentState == ClientState.Disconnected ? log.LoggedOut.ToString() : "");
				item.SubItems.Add(log.CurrentState.ToString());
				this.listView1.Items.Add(item);
			}
			this.listView1.EndUpdate();
			Common.SortListViewColumns(this.listView1.Columns);
		}

		private void buttonSave_Click(object sender, EventArgs e)
		{
			Common.SaveSettings(this.settings);
		}

		private void broadcastTimer_Tick(object sender, EventArgs e)
		{
			this.multicast.SendMessage(this.announcement);
		}
	}
}
