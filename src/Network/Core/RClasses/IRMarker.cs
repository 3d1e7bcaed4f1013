namespace Network.Core.RClasses
{
	/// <summary>
	/// Marks the remote-object proxies (REntityBase).
	/// </summary>
	public interface IRMarker
	{
	}
}
