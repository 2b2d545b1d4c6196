/*
 * Declares the handler signature for command-received events, which carry CommandEventArgs.
 */
namespace DuplicateLoginManager.Server.Networking
{
	public delegate void CommandReceivedEventHandler(object sender, CommandEventArgs e);
}
