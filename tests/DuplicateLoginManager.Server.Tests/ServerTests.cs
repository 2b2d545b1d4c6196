/*
 * Runs a real Form1 on its own STA thread through Server, after writing each test's settings to
 * config.xml for Form1_Load, and drives it over loopback with Client, which logs a user on through
 * ServerManager. Tests poll the Clients list through Invoke with WaitFor until the expected rows
 * appear. They then check what clients received, the saved settings, the multicast announcement,
 * the log file or the MySQL rows. Each test takes a new port from a static counter, and Dispose
 * deletes the config, exceptions and log files after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using DuplicateLoginManager.Server;
using DuplicateLoginManager.Server.Networking;
using DuplicateLoginManager.Shared;
using DuplicateLoginManager.Shared.Networking;
using MySqlConnector;
using Xunit;

//One server window at a time: they share config.xml beside the test host
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DuplicateLoginManager.Server.Tests
{
	/// <summary>
	/// Runs a real Form1 on its own UI thread, as Program.Main does, with the given settings in config.xml.
	/// </summary>
	sealed class Server : IDisposable
	{
		public Form1 Form;
		private Thread thread;

		public Server(MainSettings settings)
		{
			// Written first because Form1_Load reads the settings only once, through LoadSettings.
			Common.SaveSettings(settings);
			ManualResetEvent shown = new ManualResetEvent(false);
			this.thread = new Thread(delegate()
			{
				this.Form = new Form1();
				// Shown follows Load, so once the wait ends the listener has been bound or its
				// error has been shown.
				this.Form.Shown += delegate { shown.Set(); };
				Application.Run(this.Form);
			});
			// Windows Forms needs a single-threaded apartment; as a background thread it cannot
			// keep the test process alive.
			this.thread.SetApartmentState(ApartmentState.STA);
			this.thread.IsBackground = true;
			this.thread.Start();
			Assert.True(shown.WaitOne(20000), "the window did not open");
		}

		/// <summary>The loaded settings, as the Settings tab edits them.</summary>
		public MainSettings Settings
		{
			// Returns the grid's live object, the same one Form1 reads, so setting its properties
			// from a test changes the server's behaviour at the next logon.
			get { return (MainSettings)this.Get(delegate { return ((PropertyGrid)this.Form.Controls.Find("propertyGrid1", true)[0]).SelectedObject; }); }
		}

		/// <summary>The Clients list, a row of cell texts a logon.</summary>
		public List<string[]> Rows
		{
			get
			{
				// Cell texts are copied on the UI thread so that no list view object reaches the
				// test thread. Index 0 is the username, 2 the IP, 4 the log-off time and 5 the
				// state.
				return (List<string[]>)this.Get(delegate
				{
					List<string[]> rows = new List<string[]>();
					foreach (ListViewItem item in ((ListView)this.Form.Controls.Find("listView1", true)[0]).Items)
					{
						string[] cells = new string[item.SubItems.Count];
						for (int i = 0; i < cells.Length; i++) { cells[i] = item.SubItems[i].Text; }
						rows.Add(cells);
					}
					return rows;
				});
			}
		}

		public object Get(Func<object> read)
		{
			return this.Form.Invoke(read);
		}

		public void Dispose()
		{
			// Close must run on the form's thread; it ends Application.Run and so ends the thread,
			// which Join waits for up to 10 seconds.
			this.Form.BeginInvoke(new MethodInvoker(this.Form.Close));
			this.thread.Join(10000);
		}
	}

	/// <summary>
	/// A workstation's end: logs a user on through ServerManager and keeps what the server sends.
	/// </summary>
	sealed class Client
	{
		public ServerManager Manager;
		public List<Command> Received = new List<Command>();

		public Client(int port, string username)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(IPAddress.Loopback, port);
			this.Manager = new ServerManager(socket);
			// Attached before the Login is sent so that no reply goes unseen; the lock covers the
			// event being raised on the manager's own thread.
			this.Manager.CommandReceived += delegate(object sender, CommandEventArgs e) { lock (this.Received) { this.Received.Add(e.Command); } };
			this.Manager.SendCommand(new Command(CommandType.Login, username));
		}
	}

	public class ServerTests : IDisposable
	{
		/// <summary>
		/// Each NewSettings call takes the next port up from 4150, so no two servers in one run
		/// share a port.
		/// </summary>
		private static int nextPort = 4150;
		private static string startup = Application.StartupPath;

		public void Dispose()
		{
			// xUnit disposes this instance after each test, and File.Delete ignores a missing
			// file, so tests that wrote nothing still pass here.
			File.Delete(startup + "/config.xml");
			File.Delete(startup + "/exceptions.xml");
			foreach (string file in Directory.GetFiles(startup, "log-*.xml"))
			{
				File.Delete(file);
			}
		}

		private static MainSettings NewSettings()
		{
			MainSettings settings = new MainSettings();
			settings.ServerListeningIP = "127.0.0.1";
			settings.ServerPort = nextPort++;
			settings.DupLogins = true;
			settings.DupLoginTitle = "Duplicate";
			settings.DupLoginMsg = "Already logged on";
			settings.DupLoginTimeout = 15;
			return settings;
		}

		private static void WaitFor(Func<bool> condition)
		{
			// Checks the condition first, then every 50 ms, and fails with "timed out" once 15
			// seconds have passed.
			DateTime end = DateTime.Now.AddSeconds(15);
			while (!condition())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// Sends a command framed as the managers frame it, in pieces with pauses between, as a slow link may.
		/// </summary>
		private static void SendInPieces(Socket socket, Command cmd)
		{
			MemoryStream data = new MemoryStream();
			new BinaryFormatter().Serialize(data, cmd);
			// The frame is a 4-byte length from BitConverter followed by the BinaryFormatter
			// bytes. Example: a 300-byte payload makes a 304-byte frame, sent as bytes 0 to 1
			// (half the length), then 2 to 19, then 20 to 303. The cuts stay ascending only for
			// payloads over 16 bytes.
			byte[] frame = new byte[data.Length + 4];
			BitConverter.GetBytes((int)data.Length).CopyTo(frame, 0);
			data.ToArray().CopyTo(frame, 4);
			int[] cuts = { 0, 2, 20, frame.Length };
			// NoDelay sends each piece at once, and the pauses let the receiver read the pieces
			// separately.
			socket.NoDelay = true;
			for (int i = 1; i < cuts.Length; i++)
			{
				socket.Send(frame, cuts[i - 1], cuts[i] - cuts[i - 1], SocketFlags.None);
				Thread.Sleep(300);
			}
		}

		/// <summary>
		/// Example: rows alice/Connected and bob/Disconnected join to "alice Connected,bob
		/// Disconnected". That must equal the arguments joined the same way, in logon order.
		/// </summary>
		private static Func<bool> RowsAre(Server server, params string[] usernameStates)
		{
			return delegate
			{
				List<string> rows = new List<string>();
				foreach (string[] row in server.Rows) { rows.Add(row[0] + " " + row[5]); }
				return string.Join(",", rows) == string.Join(",", usernameStates);
			};
		}

		[Fact]
		public void LogonsAreListedAndLogOffsMarked()
		{
			MainSettings settings = NewSettings();
			using (Server server = new Server(settings))
			{
				Client alice = new Client(settings.ServerPort, "alice");
				WaitFor(RowsAre(server, "alice Connected"));
				Client bob = new Client(settings.ServerPort, "bob");
				WaitFor(RowsAre(server, "alice Connected", "bob Connected"));
				Assert.Equal("127.0.0.1", server.Rows[1][2]);
				Assert.Equal("", server.Rows[1][4]);

				bob.Manager.Disconnect();
				WaitFor(RowsAre(server, "alice Connected", "bob Disconnected"));
				Assert.NotEqual("", server.Rows[1][4]);
				Assert.Empty(alice.Received);

				//A logon that arrives in pieces is listed; a frame that is no command drops that client
				Socket slow = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				slow.Connect(IPAddress.Loopback, settings.ServerPort);
				SendInPieces(slow, new Command(CommandType.Login, "slow"));
				WaitFor(RowsAre(server, "alice Connected", "bob Disconnected", "slow Connected"));
				// 4,0,0,0 is the length 4 as BitConverter writes it on a little-endian machine;
				// the four bytes that follow are not a serialised command.
				slow.Send(new byte[] { 4, 0, 0, 0, 1, 2, 3, 4 });
				WaitFor(RowsAre(server, "alice Connected", "bob Disconnected", "slow Disconnected"));
			}
		}

		[Fact]
		public void SaveWritesTheEditedSettings()
		{
			MainSettings settings = NewSettings();
			using (Server server = new Server(settings))
			{
				MainSettings loaded = server.Settings;
				Assert.Equal(settings.ServerPort, loaded.ServerPort);
				loaded.DupLoginTitle = "Edited";
				// PerformClick does nothing on a button that cannot be selected, and Save sits on
				// a tab page that is hidden until that tab is selected.
				server.Get(delegate
				{
					((TabControl)server.Form.Controls.Find("tabControl1", true)[0]).SelectedIndex = 1;
					((Button)server.Form.Controls.Find("buttonSave", true)[0]).PerformClick();
					return null;
				});
				Assert.Equal("Edited", Common.LoadSettings().DupLoginTitle);
			}
		}

		[Fact]
		public void SecondLogonIsWarnedOrForcedOff()
		{
			MainSettings settings = NewSettings();
			using (Server server = new Server(settings))
			{
				Client first = new Client(settings.ServerPort, "carol");
				WaitFor(RowsAre(server, "carol Connected"));
				Client second = new Client(settings.ServerPort, "carol");
				WaitFor(delegate { return second.Received.Count == 1; });
				Assert.Equal(CommandType.DuplicateLogin, second.Received[0].CommandType);
				ClientSetttings sent = (ClientSetttings)second.Received[0].Data;
				Assert.Equal("Duplicate", sent.Title);
				Assert.Equal("Already logged on", sent.Message);
				Assert.Equal(15, sent.Timeout);

				// Set on the live settings, so the third carol is forced off without a restart;
				// the first carol, matched each time, receives nothing.
				server.Settings.DupLoginForce = true;
				Client third = new Client(settings.ServerPort, "carol");
				WaitFor(delegate { return third.Received.Count == 1; });
				Assert.Equal(CommandType.ForceLogoff, third.Received[0].CommandType);
				Assert.Empty(first.Received);
			}
		}

		[Fact]
		public void ClientReadsACommandThatArrivesInPieces()
		{
			// Port 0 takes a free port; here the test plays the server, to check that a client's
			// ServerManager joins a frame sent in pieces.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Client client = new Client(((IPEndPoint)listener.LocalEndpoint).Port, "henry");
			Socket server = listener.AcceptSocket();
			SendInPieces(server, new Command(CommandType.ForceLogoff, new ClientSetttings("Duplicate", "Already logged on", 15)));
			WaitFor(delegate { return client.Received.Count == 1; });
			Assert.Equal("Already logged on", ((ClientSetttings)client.Received[0].Data).Message);
			server.Close();
			listener.Stop();
		}

		[Fact]
		public void ExemptUsersAndDisabledChecksAreLeftAlone()
		{
			ExceptionsList exceptions = new ExceptionsList();
			exceptions.Add(new LoginException());
			exceptions[0].Username = "exempt";
			exceptions[0].Host = "127.0.0.2 127.0.0.1";
			exceptions.Add(new LoginException());
			exceptions[1].Username = "elsewhere";
			exceptions[1].Host = "127.0.0.2";
			File.WriteAllText(startup + "/exceptions.xml", Common.SerializeObject(typeof(ExceptionsList), exceptions));

			MainSettings settings = NewSettings();
			settings.DupLogins = false;
			using (Server server = new Server(settings))
			{
				List<Client> leftAlone = new List<Client>();
				leftAlone.Add(new Client(settings.ServerPort, "dave"));
				WaitFor(RowsAre(server, "dave Connected"));
				leftAlone.Add(new Client(settings.ServerPort, "dave"));
				WaitFor(RowsAre(server, "dave Connected", "dave Connected"));

				server.Settings.DupLogins = true;
				leftAlone.Add(new Client(settings.ServerPort, "exempt"));
				WaitFor(delegate { return server.Rows.Count == 3; });
				leftAlone.Add(new Client(settings.ServerPort, "exempt"));
				leftAlone.Add(new Client(settings.ServerPort, "elsewhere"));
				WaitFor(delegate { return server.Rows.Count == 5; });
				Client warned = new Client(settings.ServerPort, "elsewhere");
				WaitFor(delegate { return warned.Received.Count == 1; });

				foreach (Client client in leftAlone)
				{
					Assert.Empty(client.Received);
				}
			}
		}

		[Fact]
		public void ServerAnnouncesItselfByMulticast()
		{
			IPMulticast announcer = new IPMulticast();
			UdpClient listener = new UdpClient();
			// announcer only supplies the port and group the server multicasts to. ReuseAddress
			// lets this socket share that port, and the timeout makes Receive throw after 10
			// silent seconds.
			listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Client.Bind(new IPEndPoint(IPAddress.Any, announcer.PortNumber));
			listener.JoinMulticastGroup(announcer.MulticastGroup);
			listener.Client.ReceiveTimeout = 10000;

			MainSettings settings = NewSettings();
			settings.MulticastEnabled = true;
			settings.BroadcastInterval = 200;
			using (Server server = new Server(settings))
			{
				IPEndPoint from = null;
				Assert.Equal("127.0.0.1:" + settings.ServerPort, Encoding.ASCII.GetString(listener.Receive(ref from)));
			}
			listener.Close();
		}

		[Fact]
		public void LogFileHoldsLogonsAndLogOffs()
		{
			MainSettings settings = NewSettings();
			settings.GenerateLogs = true;
			using (Server server = new Server(settings))
			{
				Client erin = new Client(settings.ServerPort, "erin");
				WaitFor(RowsAre(server, "erin Connected"));
				erin.Manager.Disconnect();
				WaitFor(RowsAre(server, "erin Disconnected"));
			}
			string[] files = Directory.GetFiles(startup, "log-*.xml");
			Assert.Single(files);
			List<ClientLog> logs = (List<ClientLog>)Common.DeserializeObject(typeof(List<ClientLog>), File.ReadAllText(files[0]));
			Assert.Equal("erin", logs[0].Username);
			Assert.Equal(ClientState.Disconnected, logs[0].CurrentState);
			Assert.True(logs[0].LoggedOut >= logs[0].LoggedIn);
		}

		[Fact]
		public void MysqlGetsEachLogonByDefaultOrCustomSQL()
		{
			MainSettings settings = NewSettings();
			settings.MysqlEnable = true;
			settings.MysqlUseDefault = true;
			settings.MysqlHost = "127.0.0.1";
			settings.MysqlDB = "dlm";
			settings.MysqlUser = "dlm";
			settings.MysqlPass = "dlm";
			// The ticks suffix keeps rows from earlier runs out of the LIKE match. The test needs
			// a MySQL server on this host with the database and account in the settings and a
			// clientlog table.
			string ticks = DateTime.Now.Ticks.ToString();
			using (MySqlConnection conn = new MySqlConnection("Server=127.0.0.1;Database=dlm;User ID=dlm;Password=dlm"))
			using (Server server = new Server(settings))
			{
				conn.Open();
				// Each matching row reads "username state 0" or "username state 1", with 1 when a
				// log-off time is stored; rows are joined in username order.
				MySqlCommand query = new MySqlCommand("SELECT GROUP_CONCAT(CONCAT(username, ' ', state, ' ', loggedout IS NOT NULL) ORDER BY username) FROM clientlog WHERE username LIKE @Username", conn);
				query.Parameters.AddWithValue("@Username", "%" + ticks);

				Client client = new Client(settings.ServerPort, "frank" + ticks);
				WaitFor(RowsAre(server, "frank" + ticks + " Connected"));
				// Rows are read through Invoke, which runs only after the handler that lists the
				// row has also written to MySQL, so the row is already stored by then.
				Assert.Equal("frank" + ticks + " Connected 0", query.ExecuteScalar());
				client.Manager.Disconnect();
				WaitFor(RowsAre(server, "frank" + ticks + " Disconnected"));
				Assert.Equal("frank" + ticks + " Disconnected 1", query.ExecuteScalar());

				server.Settings.MysqlUseDefault = false;
				// The custom statement stores a name with a custom- prefix and no log-off time;
				// that name sorts before frank in the result.
				server.Settings.MysqlCustomSQL = "INSERT INTO clientlog (uniquehash, username, state) VALUES (@UniqueHash, CONCAT('custom-', @Username), @State)";
				new Client(settings.ServerPort, "grace" + ticks);
				WaitFor(delegate { return server.Rows.Count == 2; });
				Assert.Equal("custom-grace" + ticks + " Connected 0,frank" + ticks + " Disconnected 1", query.ExecuteScalar());
			}
		}
	}
}
