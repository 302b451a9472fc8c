public partial class SteamScript
{
	/// <summary>
	/// Starts false for every new SteamScript instance.
	/// </summary>
	private bool _initialized = false;
}
