using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters.Binary;

using DuplicateLoginManager.Shared;
using DuplicateLoginManager.Shared.Networking;

namespace DuplicateLoginManager.Server.Networking
{
	/// <summary>
	/// One client connection on the server side. Commands are framed as a 4-byte length followed by
	/// that many bytes of a serialized command, in both directions.
	/// </summary>
	public class ClientManager
	{
		private string uniqueHash;
		private string username;
		private ClientState _state;
		private DateTime _loggedIn;
		private DateTime _loggedOut;

		//Networking
		private Socket socket;
		private NetworkStream networkStream;
		private BackgroundWorker bwReceiver;

		#region Properties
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
		public string UniqueHash
		{
			get{ return uniqueHash;}
			set{ uniqueHash = value;}
		}
		public string Username
		{
			get{ return username;}
			set{ username = value;}
		}
		public ClientState State
		{
			get{ return _state;}
			set{ _state = value;}
		}
		public DateTime LoggedIn
		{
			get{ return _loggedIn;}
			set{ _loggedIn = value;}
		}
		public DateTime LoggedOut
		{
			get{ return _loggedOut;}
			set{ _loggedOut = value;}
		}
		public int Port
		{
			get
			{
				if(socket != null)
				{
					try
					{
						return ((IPEndPoint)socket.RemoteEndPoint).Port;
					}
					catch(ObjectDisposedException)
					{
						return -1;
					}
				}
				else
				{
					return -1;
				}
			}
		}
		public bool Connected
		{
			get
			{
				if((socket != null) && (socket.Connected == true))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}
		#endregion
		/// <summary>
		/// Lets one sender write at a time, so the header and body of two commands never interleave
		/// on the stream.
		/// </summary>
		private Semaphore semaphore = new Semaphore(1, 1);

		/// <summary>
		/// Creates a new ClientManager
		/// </summary>
		/// <param name="clientSocket">The client that was connected.</param>
		public ClientManager(Socket clientSocket)
		{
			// Receiving does not start here, so nothing is read before the event handlers are
			// attached.
			this.socket = clientSocket;
			this.networkStream = new NetworkStream(this.socket);

			this.bwReceiver = new BackgroundWorker();
			this.bwReceiver.DoWork += new DoWorkEventHandler(StartReceive);
		}

		/// <summary>
		/// Starts receiving; call it once the events are hooked, as the client may have sent its login already.
		/// </summary>
		public void StartReceiving()
		{
			// A second call while the worker is still running throws InvalidOperationException.
			this.bwReceiver.RunWorkerAsync();
		}

		/// <summary>
		/// Background worker that receives commands
		/// </summary>
		private void StartReceive(object sender, DoWorkEventArgs e)
		{
			// Handlers of CommandReceived and Disconnected run on this worker thread, not the UI
			// thread.
			while(this.socket.Connected == true)
			{
				try
				{
					BinaryFormatter formatter = new BinaryFormatter();
					//Only the types of a command may be read from the connection
					formatter.Binder = new CommandBinder();
					//ReadBytes reads on until it has the count asked for, as a command may arrive in pieces
					BinaryReader reader = new BinaryReader(this.networkStream);
					// Zero bytes means the peer closed the connection. One to three bytes make
					// ToInt32 throw, which also ends the loop.
					Byte[] buffer = reader.ReadBytes(4);

					int bytesRead = buffer.Length;

					if (bytesRead == 0)
					{
						break;
					}

					int dataLen = BitConverter.ToInt32(buffer, 0);
					// A body cut short by a close comes back shorter than dataLen; deserializing
					// it fails and ends the loop.
					buffer = reader.ReadBytes(dataLen);
					bytesRead = buffer.Length;
					if (bytesRead == 0)
					{
						break;
					}
					MemoryStream tempMemStream = new MemoryStream(buffer);
					Command cmd = (Command)formatter.Deserialize(tempMemStream);
					// Overwrites whatever SenderIP the client put in the command with the socket's
					// address.
					cmd.SenderIP = this.IP;
					this.OnCommandReceived(new CommandEventArgs(cmd));
				}
				catch (System.IO.IOException)
				{
				}
				catch (Exception)
				{
					//A command that cannot be read leaves the stream out of step: drop the connection
					break;
				}
			}

			// Raised before Disconnect, while the socket's endpoint can still be read.
			this.OnDisconnected(new ClientEventArgs(this.socket));
			this.Disconnect();
		}

		/// <summary>
		/// Event fired when the Sender has completed.
		/// </summary>
		private void bwSender_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			//Check for success or error.
			if ((e.Cancelled == false) && (e.Error == null) && ((bool)e.Result == true))
			{
				this.OnCommandSent(new EventArgs());
			}
			else
			{
				this.OnCommandFailed(new EventArgs());
			}
			//Get rid of the threader (force garbage collection)
			((BackgroundWorker)sender).Dispose();
			//Force a garbage collection since the disposal doesn't
			//always happen when it should
			GC.Collect();
		}
		
		/// <summary>
		/// Event fired when the sender thread has started
		/// </summary>
		private void bwSender_DoWork(object sender, DoWorkEventArgs e)
		{
			// The bool put in e.Result is read by bwSender_RunWorkerCompleted. An exception here
			// arrives there as e.Error.
			Command cmd = (Command)e.Argument;
			e.Result = this.SendCommandToClient(cmd);
		}
		
		/// <summary>
		/// Takes a command and serializes it, then streams it as a byte array to the client
		/// </summary>
		/// <param name="cmd">The command to send</param>
		/// <returns>true if sent sucessfully, false if there was an error</returns>
		private bool SendCommandToClient(Command cmd)
		{
			try
			{
				// Released on both the success path and the failure path, so a failed write does
				// not block later sends.
				this.semaphore.WaitOne();
				
				MemoryStream tempMemStream = new MemoryStream();

				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Serialize(tempMemStream, cmd);

				byte[] cmdData = tempMemStream.ToArray();

				// Length in BitConverter byte order; for example, a 300-byte body gets the header
				// 2C 01 00 00 on a little-endian machine.
				byte[] header = BitConverter.GetBytes(cmdData.Length);
                
				this.networkStream.Write(header, 0, header.Length);
				this.networkStream.Flush();
				this.networkStream.Write(cmdData, 0, cmdData.Length);
				this.networkStream.Flush();

				this.semaphore.Release();

				return true;
			}
			catch
			{
				this.semaphore.Release();
				return false;
			}
		}

		/// <summary>
		/// Sends a command to the client
		/// </summary>
		/// <param name="cmd">The command object, serialized</param>
		public void SendCommand(Command cmd)
		{
			//Make sure we are still connected.
			if ((this.socket != null) && (this.socket.Connected == true))
			{
				//Call the sender to send the command.
				BackgroundWorker bw = new BackgroundWorker();
				bw.DoWork += new DoWorkEventHandler(bwSender_DoWork);
				bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwSender_RunWorkerCompleted);
				// Each send runs on its own worker, so commands may reach the client in an order
				// other than the calls. CommandSent or CommandFailed follows from
				// RunWorkerCompleted.
				bw.RunWorkerAsync(cmd);
			}
			else
			{
				//We are not connected
				this.OnCommandFailed(new EventArgs());
			}
		}

		/// <summary>
		/// Disconnects the user from the server.
		/// </summary>
		public bool Disconnect()
		{
			// Returns false only when shutting down a connected socket throws. A socket that is
			// not connected is just closed.
			if ((this.socket != null) && (this.socket.Connected == true))
			{
				//Disconnect
				try
				{
					socket.Shutdown(SocketShutdown.Both);
					socket.Close();
					return true;
				}
				catch
				{
					return false;
				}
			}
			else
			{
				//Dropped by an error or already closed: release the socket
				if (this.socket != null)
				{
					this.socket.Close();
				}
				return true;
			}
		}
		#region Events

		/// <summary>
		/// Event fired when a command is received from the client.
		/// </summary>
		public event CommandReceivedEventHandler CommandReceived;
		protected virtual void OnCommandReceived(CommandEventArgs e)
		{
			//Check to see if user attached anything to event. If no, then go on.
			if (this.CommandReceived != null)
			{
				//Fire the event
				CommandReceived(this, e);
			}
		}

		/// <summary>
		/// Event fired when the command is streamed to the client without error
		/// </summary>
		public event CommandSentEventHandler CommandSent;
		protected virtual void OnCommandSent(EventArgs e)
		{
			//Check to see if user attached anything to event. If no, then go on.
			if (this.CommandSent != null)
			{
				//Fire the event
				CommandSent(this, e);
			}
		}

		/// <summary>
		/// Event fired when the command could not be sent to the client.
		/// </summary>
		public event CommandSendingFailedEventHandler CommandFailed;
		protected virtual void OnCommandFailed(EventArgs e)
		{
			//Check to see if user attached anything to event. If no, then go on.
			if (this.CommandFailed != null)
			{
				//Fire the event
				CommandFailed(this, e);
			}
		}

		/// <summary>
		/// Event fired when the client has disconnected from the server.
		/// </summary>
		public event DisconnectedEventHandler Disconnected;
		protected virtual void OnDisconnected(ClientEventArgs e)
		{
			//Check to see if user attached anything to event. If no, then go on.
			if (this.Disconnected != null)
			{
				//Fire the event
				Disconnected(this, e);
			}
		}
		#endregion
	}
}
