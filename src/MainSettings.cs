/*
 * Holds the server's configuration in private fields behind plain get/set properties. The options
 * cover the listening address, duplicate-login handling, logging and MySQL connection settings. No
 * property checks or changes its value, so whatever a loader assigns is exactly what later readers
 * see. GetClientSettings is the only method with logic. It copies the duplicate-login title,
 * message and timeout into a new ClientSetttings, so it should be called after those properties
 * are filled in.
 */
using DuplicateLoginManager.Shared;



namespace DuplicateLoginManager.Server
{
	#region class MainSettings
	public class MainSettings
	{
		/// <summary>
		/// Explicit false matches the language default, so multicast stays off unless
		/// MulticastEnabled is set.
		/// </summary>
		private bool _multicastEnabled = false;
		private string serverListeningIP;
		private int serverPort;
		/// <summary>
		/// This is the only numeric field with a non-zero start: BroadcastInterval reads 1000 until
		/// a caller assigns another value.
		/// </summary>
		private int broadcastInterval = 1000;
		private bool _enableDupLogins;
		private string dupLoginTitle;
		private string dupLoginMsg;
		/// <summary>
		/// Starts at 0, and GetClientSettings passes that 0 on if DupLoginTimeout was never set.
		/// </summary>
		private int dupLoginTimeout;
		private bool dupLoginForce;
		private bool dupLoginAlertServerConsole = false;
		private bool dupLoginSendNetMsg = false;
		private string dupLoginSendNetTarget;
		private bool generateLogs;

		/// <summary>
		/// The MySQL options default to false and null, and nothing here opens a connection or
		/// checks that host, user or database are present.
		/// </summary>
		private bool mysqlEnable;
		private string mysqlHost;
		private string mysqlUser;
		private string mysqlPass;
		private string mysqlDB;
		private bool mysqlUseDefault;
		private string mysqlCustomSQL;


		
		/// <summary>
		/// The constructor is empty, so every field keeps its initializer or language default until
		/// its property is assigned.
		/// </summary>
		public MainSettings()
		{
		}

		/// <summary>
		/// Reads the three fields at call time, so a title or message that was never set is passed
		/// as null.
		/// </summary>
		public ClientSetttings GetClientSettings()
		{
			return new ClientSetttings(
				this.dupLoginTitle,
				this.dupLoginMsg,
				this.dupLoginTimeout
				);
		}




		#region prop MulticastEnabled[bool]
		public bool MulticastEnabled
		{
			get
			{
				return _multicastEnabled;
			}
			set
			{
				_multicastEnabled = value;
			}
		}
		#endregion

		#region prop ServerListeningIP[string]
		public string ServerListeningIP
		{
			get
			{
				return this.serverListeningIP;
			}
			set
			{
				this.serverListeningIP = value;
			}
		}
		#endregion

		#region prop ServerPort[int]
		/// <summary>
		/// Any int is accepted, including values outside the valid TCP port range, and the port
		/// starts at 0.
		/// </summary>
		public int ServerPort
		{
			get
			{
				return this.serverPort;
			}
			set
			{
				this.serverPort = value;
			}
		}
		#endregion

		#region prop BroadcastInterval[int]
		/// <summary>
		/// Stored as given, with no check that rejects zero or negative intervals.
		/// </summary>
		public int BroadcastInterval
		{
			get
			{
				return this.broadcastInterval;
			}
			set
			{
				this.broadcastInterval = value;
			}
		}
		#endregion

		#region prop DupLogins[bool]
		/// <summary>
		/// Backed by _enableDupLogins, which starts false.
		/// </summary>
		public bool DupLogins
		{
			get
			{
				return this._enableDupLogins;
			}
			set
			{
				this._enableDupLogins = value;
			}
		}
		#endregion

		#region prop DupLoginTitle[string]
		public string DupLoginTitle
		{
			get
			{
				return this.dupLoginTitle;
			}
			set
			{
				this.dupLoginTitle = value;
			}
		}
		#endregion

		#region prop DupLoginMsg[string]
		public string DupLoginMsg
		{
			get
			{
				return this.dupLoginMsg;
			}
			set
			{
				this.dupLoginMsg = value;
			}
		}
		#endregion

		#region prop DupLoginTimeout[int]
		public int DupLoginTimeout
		{
			get
			{
				return this.dupLoginTimeout;
			}
			set
			{
				this.dupLoginTimeout = value;
			}
		}
		#endregion

		#region prop DupLoginForce[bool]
		public bool DupLoginForce
		{
			get
			{
				return this.dupLoginForce;
			}
			set
			{
				this.dupLoginForce = value;
			}
		}
		#endregion

		#region prop DupLoginAlertServerConsole[bool]
		public bool DupLoginAlertServerConsole
		{
			get
			{
				return this.dupLoginAlertServerConsole;
			}
			set
			{
				this.dupLoginAlertServerConsole = value;
			}
		}
		#endregion

		#region prop DupLoginSendNetMsg[bool]
		public bool DupLoginSendNetMsg
		{
			get
			{
				return this.dupLoginSendNetMsg;
			}
			set
			{
				this.dupLoginSendNetMsg = value;
			}
		}
		#endregion

		

		#region prop DupLoginSendNetTarget[string]
		/// <summary>
		/// Stays null until assigned, even when DupLoginSendNetMsg is true, because the setters do
		/// not tie the two together.
		/// </summary>
		public string DupLoginSendNetTarget
		{
			get
			{
				return this.dupLoginSendNetTarget;
			}
			set
			{
				this.dupLoginSendNetTarget = value;
			}
		}
		#endregion

		#region prop GenerateLogs[bool]
		public bool GenerateLogs
		{
			get
			{
				return this.generateLogs;
			}
			set
			{
				this.generateLogs = value;
			}
		}
		#endregion




		#region prop MysqlEnable[bool]
		public bool MysqlEnable
		{
			get
			{
				return this.mysqlEnable;
			}
			set
			{
				this.mysqlEnable = value;
			}
		}
		#endregion

		#region prop MysqlDB[string]
		public string MysqlDB
		{
			get
			{
				return this.mysqlDB;
			}
			set
			{
				this.mysqlDB = value;
			}
		}
		#endregion

		#region prop MysqlPass[string]
		public string MysqlPass
		{
			get
			{
				return this.mysqlPass;
			}
			set
			{
				this.mysqlPass = value;
			}
		}
		#endregion

		#region prop MysqlUser[string]
		public string MysqlUser
		{
			get
			{
				return this.mysqlUser;
			}
			set
			{
				this.mysqlUser = value;
			}
		}
		#endregion

		#region prop MysqlHost[string]
		public string MysqlHost
		{
			get
			{
				return this.mysqlHost;
			}
			set
			{
				this.mysqlHost = value;
			}
		}
		#endregion

		#region MysqlUseDefault[bool]
		public bool MysqlUseDefault
		{
			get
			{
				return this.mysqlUseDefault;
			}
			set
			{
				this.mysqlUseDefault = value;
			}
		}
		#endregion

		#region prop MysqlCustomSQL[string]
		public string MysqlCustomSQL
		{
			get
			{
				return this.mysqlCustomSQL;
			}
			set
			{
				this.mysqlCustomSQL = value;
			}
		}
		#endregion

	}
	#endregion

}
