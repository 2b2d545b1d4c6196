/*
 * Handler signature for disconnect events, carrying ClientEventArgs from the shared library.
 */
using DuplicateLoginManager.Shared;

namespace DuplicateLoginManager.Server.Networking
{
	public delegate void DisconnectedEventHandler(object sender, ClientEventArgs e);
}
