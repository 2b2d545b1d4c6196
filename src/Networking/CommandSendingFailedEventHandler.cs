/*
 * Handler signature for a failed command send, carrying plain EventArgs with no details.
 */
using System;

namespace DuplicateLoginManager.Server.Networking
{
	public delegate void CommandSendingFailedEventHandler(object sender, System.EventArgs e);
}
