using System;
using System.Net;
using System.Runtime.Serialization;

namespace DuplicateLoginManager.Shared.Networking
{
	/// <summary>
	/// What a command asks of the side that receives it.
	/// </summary>
	public enum CommandType
	{
		/// <summary>Client to server: a user logged on; Data is the user name.</summary>
		Login,
		/// <summary>Server to client: show the ClientSetttings in Data.</summary>
		DuplicateLogin,
		/// <summary>Server to client: show the ClientSetttings in Data, then log the user off.</summary>
		ForceLogoff
	}

	/// <summary>
	/// A command sent between the server and a client.
	/// </summary>
	[Serializable]
	public class Command
	{
		private CommandType commandType;
		private object data;
		private IPAddress senderIP;
		private string senderName;

		public Command(CommandType commandType, object data)
		{
			this.commandType = commandType;
			this.data = data;
		}

		#region Properties

		public CommandType CommandType
		{
			get { return this.commandType;}
		}

		public object Data
		{
			get { return this.data;}
		}

		public IPAddress SenderIP
		{
			get { return this.senderIP;}
			set { this.senderIP = value;}
		}

		public string SenderName
		{
			get { return this.senderName;}
			set { this.senderName = value;}
		}

		#endregion
	}

	/// <summary>
	/// Lets a BinaryFormatter build only the types that a command is made of, so that data read from a
	/// connection cannot construct any other object.
	/// </summary>
	public class CommandBinder : SerializationBinder
	{
		private static Type[] allowed = { typeof(Command), typeof(CommandType), typeof(ClientSetttings), typeof(IPAddress) };

		public override Type BindToType(string assemblyName, string typeName)
		{
			foreach (Type type in allowed)
			{
				if (type.FullName == typeName)
				{
					return type;
				}
			}
			throw new SerializationException("A command may not hold a " + typeName);
		}
	}
}
