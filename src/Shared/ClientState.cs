namespace DuplicateLoginManager.Shared
{
	/// <summary>
	/// The state of a client's connection to the server.
	/// </summary>
	public enum ClientState
	{
		Connecting,
		Connected,
		Disconnected
	}
}
