/*
 * Exposes the component's initialization state to other scripts as a read-only flag.
 */
using UnityEngine;

public partial class SteamScript : MonoBehaviour
{
	/// <summary>
	/// Getter only, so outside code can read but never set it.
	/// </summary>
	public bool Initialized
	{
		get
		{
			return _initialized;
		}
	}
}
