/*
 * Records game-scope input presses and releases by frame number, saves them as JSON, and replays a
 * loaded recording by pressing and releasing the same inputs on the same frames. Outside the
 * editor, both modes need debug mode. Awake applies a playback recording's saved state, and Start
 * captures the current State into a new recording with a timestamped file path. Update counts
 * frames and then either replays matching events or appends new ones. The recording is written to
 * disk on destroy, on application pause, on F1 and on Reset, which then starts a new recording
 * from frame zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

//##############################################################
public class InputRecorder : MonoBehaviour, ISerializationCallbackReceiver
{
	public static InputRecorder instance;

	[Serializable]
	public class Event
	{
		public InputAsset.Input.Type input;
		public EventType type;
		public int frame;
	}

	[Serializable]
	public class Recording
	{
		public int buildNumber;
		public bool quickSkip;
		public int chapterID;
		public int levelID;
		public int deaths;
		public string state;
		public List<Event> events = new List<Event>();
	}

	public static Recording playback;

	Recording recording;
	string folder;
	public int frameCount;

	//=============================================================
	public void OnBeforeSerialize()
	{
	}

	//=============================================================
	public void OnAfterDeserialize()
	{
		// Assigns the static instance whenever Unity deserializes this component.
		instance = this;
	}

	//=============================================================
	void Awake()
	{
		// Outside the editor, recording and playback need debug mode; otherwise any pending
		// playback is dropped.
		if(!UserSettings.debugMode && !Application.isEditor)
		{
			playback = null;
			return;
		}

		if(playback != null)
		{
			// Restores the state captured when the recording began, with saving disabled so a
			// replay does not overwrite save data.
			State state = JsonUtility.FromJson<State>(playback.state);
			state.disableSaving = true;
			State.SelectState(state);
		}
	}

	//=============================================================
	void Start()
	{
		if(!UserSettings.debugMode)
			return;

		if(playback != null)
			return;

		if(!UserSettings.recordInput)
			return;

		recording = new Recording()
			{
				buildNumber = BuildNumberAsset.instance.buildNumber,
				quickSkip = UserSettings.quickSkip,
				chapterID = State.Current.ChapterIndex,
				levelID = State.Current.LevelIndex,
				deaths = State.Current.chapter.deaths,
				state = JsonUtility.ToJson(State.Current)
			};

		folder = Path.Combine(Application.persistentDataPath, "playback", "self");
		if(!Directory.Exists(folder))
			Directory.CreateDirectory(folder);
		if(Application.isEditor)
			Debug.Log(folder);

		DateTime now = DateTime.Now;
		// The name is the date, the time to the second and four fractional-second digits, so names
		// sort in time order.
		string filename = now.ToString("yyyy-MM-dd HH-mm-ss ffff") + ".recording";
		filePath = Path.Combine(folder, filename);
	}

	string filePath;
	int playbackIndex;

	//=============================================================
	void Update()
	{
		// Counting happens before any early return, so the first Update is frame 1 in both
		// recording and playback, and recorded frame numbers line up with replayed ones.
		frameCount += 1;

		if(!UserSettings.debugMode && !Application.isEditor)
		{
			playback = null;
			return;
		}

		if(playback != null)
		{
			// Scanning resumes at the last matched event and does not stop at later frames, so
			// every remaining event is compared on each frame.
			for(int i = playbackIndex; i < playback.events.Count; i += 1)
			{
				Event e = playback.events[i];

				if(frameCount != e.frame)
					continue;

				playbackIndex = i;

				switch(e.type)
				{
				// Pause and resume events are stored, but replaying them has no effect.
				case EventType.Paused:
					break;

				case EventType.Resumed:
					break;

				case InputRecorder.EventType.Pressed:
					InputManager.instance.inputs[e.input].Press();
					break;

				case InputRecorder.EventType.Released:
					InputManager.instance.inputs[e.input].Release();
					break;
				}
			}
			return;
		}

		if(!UserSettings.recordInput)
			return;

		if(recording == null)
			return;

		foreach(var kvp in InputManager.instance.inputs)
		{
			// Only Game-scope inputs are recorded.
			if(kvp.Value.scope != InputAsset.Input.Scope.Game)
				continue;

			// A press and a release in the same frame produce two events, with the press first.
			if(kvp.Value.pressedThisFrame)
				recording.events.Add(new Event()
					{
						frame = frameCount,
						input = kvp.Value.type,
						type = EventType.Pressed
					});

			if(kvp.Value.releasedThisFrame)
				recording.events.Add(new Event()
					{
						frame = frameCount,
						input = kvp.Value.type,
						type = EventType.Released
					});
		}

		// F1 saves the recording so far and writes an empty .bugmarker file with a timestamped
		// name beside it.
		if(Input.GetKeyDown(KeyCode.F1))
		{
			WriteFile();
			DateTime now = DateTime.Now;
			string filename = now.ToString("yyyy-MM-dd HH-mm-ss ffff") + ".bugmarker";
			File.WriteAllText(Path.Combine(folder, filename), "");
		}
	}

	//=============================================================
	void OnDestroy()
	{
		if(playback != null)
		{
			// Ending playback selects state 0 and clears the static playback, so the next instance
			// records normally.
			State.SelectState(0);
			playback = null;
			return;
		}

		if(!UserSettings.recordInput)
			return;

		if(recording == null)
			return;

		WriteFile();
	}

	//=============================================================
	void WriteFile()
	{
		if(playback != null)
			return;

		if(!UserSettings.recordInput)
			return;

		if(recording == null)
			return;

		string data = JsonUtility.ToJson(recording);
		// The whole recording is rewritten each time, so the file always holds every event up to
		// the latest write.
		File.WriteAllText(filePath, data);
	}

	//=============================================================
	public enum EventType
	{
		Pressed,
		Released,
		Paused,
		Resumed
	}

	//=============================================================
	public void TogglePause(bool paused)
	{
		if(playback != null)
			return;
		if(!UserSettings.recordInput)
			return;
		if(recording == null)
			return;

		// Pause events are not tied to any input, so they carry None.
		recording.events.Add(new Event()
			{
				frame = frameCount,
				type = paused ? EventType.Paused : EventType.Resumed,
				input = InputAsset.Input.Type.None
			});
	}
	//=============================================================
	void OnApplicationPause(bool pause)
	{
		if(playback != null)
			return;
		
		if(!UserSettings.recordInput)
			return;

		if(recording == null)
			return;

		// The file is written only when the application pauses, not when it resumes.
		if(pause)
			WriteFile();
	}

	//=============================================================
	public void Reset()
	{
		if(!UserSettings.recordInput)
			return;

		if(recording == null)
			return;

		// Flushes the old recording to its own file before the path changes; frameCount then
		// restarts, so the new recording's events begin at frame 1.
		WriteFile();

		DateTime now = DateTime.Now;
		string filename = now.ToString("yyyy-MM-dd HH-mm-ss ffff") + ".recording";
		filePath = Path.Combine(folder, filename);

		frameCount = 0;

		recording = new Recording()
			{
				buildNumber = BuildNumberAsset.instance.buildNumber,
				quickSkip = UserSettings.quickSkip,
				chapterID = State.Current.ChapterIndex,
				levelID = State.Current.LevelIndex,
				deaths = State.Current.chapter.deaths,
				state = JsonUtility.ToJson(State.Current),
			};
	}
}
