/*
 * Freezes time for a number of frames by setting timeScale to 0, using a singleton created on
 * first access that persists across scenes.
 */
using UnityEngine;
using Miremex;

public class TimeManager : MonoBehaviour
{
	static TimeManager _instance;
	public static TimeManager instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("TimeManager");
				_instance = go.AddComponent<TimeManager>();
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}

	int frames;

	public static void FreezeTime(int frames)
	{
		// One extra frame covers the LateUpdate decrement in the calling frame. FreezeTime(2)
		// restores time after the third LateUpdate.
		instance.frames = frames + 1;
		Time.timeScale = 0;
	}

	void LateUpdate()
	{
		if (frames > 0)
		{
			frames--;
			// Time is not restored while the game is paused.
			if (frames == 0 && !LevelManager.instance.paused)
			{
				Time.timeScale = 1;
			}
		}
	}

}
