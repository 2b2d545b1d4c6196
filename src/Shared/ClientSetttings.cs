using System;

namespace DuplicateLoginManager.Shared
{
	/// <summary>
	/// The settings the server sends a client that logged on twice: what to show and for how long.
	/// </summary>
	[Serializable]
	public class ClientSetttings
	{
		private string title;
		private string message;
		private int timeout;

		public ClientSetttings(string title, string message, int timeout)
		{
			this.title = title;
			this.message = message;
			this.timeout = timeout;
		}

		#region Properties

		public string Title
		{
			get { return this.title;}
		}

		public string Message
		{
			get { return this.message;}
		}

		public int Timeout
		{
			get { return this.timeout;}
		}

		#endregion
	}
}
