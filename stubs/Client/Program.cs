// Stand-in for the workstation client program: Client.exe HOST PORT USERNAME logs USERNAME on to the
// server through the project's ServerManager, prints each command the server sends, and disconnects
// at a line or at the end of standard input.
using System;
using System.Net.Sockets;

using DuplicateLoginManager.Server.Networking;
using DuplicateLoginManager.Shared;
using DuplicateLoginManager.Shared.Networking;

namespace DuplicateLoginManager.Client
{
	static class Program
	{
		static void Main(string[] args)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(args[0], int.Parse(args[1]));
			ServerManager server = new ServerManager(socket);
			server.CommandReceived += delegate(object sender, CommandEventArgs e)
			{
				ClientSetttings settings = (ClientSetttings)e.Command.Data;
				Console.WriteLine("{0}: {1}: {2} ({3} s)", e.Command.CommandType, settings.Title, settings.Message, settings.Timeout);
			};
			server.SendCommand(new Command(CommandType.Login, args[2]));
			Console.WriteLine("Logged on as {0}; press Enter to log off.", args[2]);
			Console.ReadLine();
			server.Disconnect();
		}
	}
}
