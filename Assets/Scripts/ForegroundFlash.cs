/*
 * The same flash as BackgroundFlash, published through its own static instance.
 */
using UnityEngine;

public class ForegroundFlash : BackgroundFlash, ISerializationCallbackReceiver
{
	public new static ForegroundFlash instance;

	public new void OnAfterDeserialize()
	{
		instance = this;
	}
}
