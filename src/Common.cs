using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace DuplicateLoginManager.Server
{
	/// <summary>
	/// Holds static helpers only; no instance of this struct carries data.
	/// </summary>
	public struct Common
	{
		/// <summary>
		/// Serializes the Object to an XML file.
		/// </summary>
		/// <returns>True or false if it worked</returns>
		public static bool SaveSettings(MainSettings settings)
		{
			try
			{
				// Overwrites config.xml beside the executable. Any failure is shown in a message
				// box and becomes false instead of an exception.
				TextWriter writer = new StreamWriter(Application.StartupPath + @"\config.xml");
				string serialstr = Common.SerializeObject(typeof(MainSettings), settings);
				writer.Write(serialstr);
				writer.Close();
				return true;
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, "Error saving config.xml");
				return false;
			}
		}

		/// <summary>
		/// Loads the config.xml into the Common.Settings object deserialized.
		/// </summary>
		/// <returns></returns>
		public static MainSettings LoadSettings()
		{
			try
			{
				// A missing or unreadable file returns null after a message box, so callers must
				// handle null.
				TextReader reader = new StreamReader(Application.StartupPath + @"\config.xml");
				string serialstr = reader.ReadToEnd();
				reader.Close();
				MainSettings settings = (MainSettings)Common.DeserializeObject(typeof(MainSettings), serialstr);

				return settings;
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, "Error loading config.xml");
				return null;
			}
		}
	
		/// <summary>
		/// Escapes an SQL server string and returns a SQL syntax string.
		/// </summary>
		public static string EscapeString(string str)
		{
			// Backslashes are doubled before quotes are escaped. In the other order, the backslash
			// put before each quote would be doubled too. Example: a'b\ becomes a\'b\\.
			string outstr = str.Replace(@"\", @"\\");
			outstr = outstr.Replace("'", @"\'");

			return outstr;
		}

		/// <summary>
		/// Returns true or false if the host is turned on
		/// </summary>
		public static bool CheckHostAlive(string host, int timeout)
		{
			// Sends one echo with a 32-byte payload and DontFragment set. Any status but Success,
			// including TimedOut, gives false.
			Ping ping = new Ping();
			PingOptions options = new PingOptions();
			options.DontFragment = true;
			byte[] databuff = System.Text.Encoding.ASCII.GetBytes("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
			PingReply reply = ping.Send(host, timeout, databuff, options);

			if (reply.Status == IPStatus.Success)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true or false if the host is turned on - 100ms default time out.
		/// </summary>
		public static bool CheckHostAlive(string host)
		{
			// Replies slower than 100 ms count as not alive.
			return Common.CheckHostAlive(host, 100);
		}

		/// <summary>
		/// Takes a list of columns from a listView and best fits them to the content.
		/// </summary>
		/// <param name="cols"></param>
		public static void SortListViewColumns(System.Windows.Forms.ListView.ColumnHeaderCollection cols)
		{
			int headerWidth;
			int bestWidth;

			// Each column ends at the wider of its content and header widths. The last AutoResize
			// is needed because the second measurement left the header width in place.
			foreach (ColumnHeader col in cols)
			{
				//Autosize it to the content and get it's width
				col.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				bestWidth = col.Width;
				//Autosize it to the header and get it's width
				col.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
				headerWidth = col.Width;

				//If the column content is bigger: autosize it to the content, else make it the size of the header
				if (bestWidth > headerWidth)
				{
					col.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				}
				else
				{
					col.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
				}
			}

		}

		/// <summary>
		/// Converts a UTF8 encoded byte array to a string.
		/// </summary>
		public static string UTF8ByteArrayToString(byte[] characters)
		{
			// A byte order mark at the start of the bytes is kept as the character U+FEFF, not
			// stripped.
			UTF8Encoding encoding = new UTF8Encoding();
			String pXmlString = encoding.GetString(characters);
			return pXmlString;
		}

		/// <summary>
		/// Converts a string to a UTF8 encoded byte array.
		/// </summary>
		public static byte[] StringToUTF8ByteArray(string pXmlString)
		{
			UTF8Encoding encoding = new UTF8Encoding();
			byte[] byteArray = encoding.GetBytes(pXmlString);
			return byteArray;
		}
		
		/// <summary>
		/// Used to make a hash from the time connected, socket port and client name (for example)
		/// </summary>
		public static string MakeHash(string input)
		{
			//Convert string to byte[]
			System.Text.ASCIIEncoding asen = new System.Text.ASCIIEncoding();
			// ASCII turns every non-ASCII character into '?', so such inputs can hash alike. MD5
			// yields 16 bytes, which Base64 writes as 24 characters ending in "==".
			byte [] ba = asen.GetBytes(input);

			//Get the hash and convert it to a MD5 string.
			byte[] OutputBytes = (new System.Security.Cryptography.MD5CryptoServiceProvider()).ComputeHash(ba);
			return System.Convert.ToBase64String(OutputBytes);
		}

		/// <summary>
		/// Checks to see if the app is already running.
		/// </summary>
		/// <returns></returns>
		public static bool IsAppAlreadyRunning()
		{
			// Matches by process name only, so another program with the same executable name
			// counts as this app running.
			System.Diagnostics.Process currentRunningProcess = System.Diagnostics.Process.GetCurrentProcess();
			bool alreadyRunning = false;
			System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();

			foreach (System.Diagnostics.Process process in processes)
			{
				if ((currentRunningProcess.Id != process.Id) && (currentRunningProcess.ProcessName == process.ProcessName))
				{
					alreadyRunning = true;
				}
			}

			currentRunningProcess.Close();

			return alreadyRunning;
		}

		/// <summary>
		/// Serializes an object specified to xml and returns it.
		/// </summary>
		/// <param name="objType"></param>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static string SerializeObject(System.Type objType, object obj)
		{
			//Serialize object to a text string.
			string outputString = null;

			//Save our object data in the memory stream
			MemoryStream memStream = new MemoryStream();

			XmlSerializer serializer = new XmlSerializer(objType);

			// With Encoding.UTF8 the writer emits a byte order mark first, so the returned string
			// starts with U+FEFF.
			XmlTextWriter textWriter = new XmlTextWriter(memStream, Encoding.UTF8);

			serializer.Serialize(textWriter, obj);

			outputString = UTF8ByteArrayToString(memStream.ToArray());
			return outputString;
		}

		/// <summary>
		/// Deserializes an xml string to a specified object type.
		/// </summary>
		/// <param name="objType"></param>
		/// <param name="pXmlizedString"></param>
		/// <returns></returns>
		public static object DeserializeObject(System.Type objType, string pXmlizedString)
		{
			// Drops one leading character that isn't '<', such as that U+FEFF. An empty string
			// throws IndexOutOfRangeException.
			if (pXmlizedString[0] != '<')
			{
				pXmlizedString = pXmlizedString.Remove(0, 1);
			}
			XmlSerializer xs = new XmlSerializer(objType);
			MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
			return xs.Deserialize(memoryStream);
		}

	}
}
