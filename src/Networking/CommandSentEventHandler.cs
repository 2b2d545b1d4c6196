/*
 * Handler signature for a completed command send, carrying plain EventArgs.
 */
using System;

namespace DuplicateLoginManager.Server.Networking
{
	public delegate void CommandSentEventHandler(object sender, System.EventArgs e);
}
