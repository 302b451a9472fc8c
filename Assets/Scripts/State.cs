using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using System.IO;

// ReSharper disable once CheckNamespace
[Serializable]
public class State {
	public const string savePrefix = "slot_";
	public const string extension = ".miremex";
	public static List<State> states;
	private static State _current;
	public int buildNumber;
	public int lastBloodIndex;
	[SerializeField] private int chapterIndex;
	[SerializeField] private bool enterScriptCompleted;
	public int deaths;
	public bool deathScript1Shown;
	public bool deathScript2Shown;
	public long totalTime;
	public int highestLevel;
	[NonSerialized] public bool error;
	[NonSerialized] public bool disableSaving;
	public bool shownLevelSelectDeathPopup;

	public bool usedAccessibility;
	public bool usedInvincibility;
	public bool usedInfiniteDashes;
	public bool usedHigherJumps;
	public bool usedHigherDoubleJumps;
	public bool usedInfiniteJumps;
	public bool usedBreakGlassByTouching;

	public bool invincibility;
	public bool infiniteDashes;
	public bool higherJumps;
	public bool higherDoubleJumps;
	public bool infiniteJumps;
	public bool breakGlassByTouching;
	

	public int catPettedCounter;
	public bool lostLevelsSub10;

	public static bool EasyModeEnabled => true;

	[RuntimeInitializeOnLoadMethod]
	public static void LoadStates() {
		if (states.Count == 0) {
			for (int i = 0; i < 4; i++) {
				State state = new State(i, false);
				states.Add(state);
			}

			if (EasyModeEnabled) {
				State state = new State(4, true);
				states.Add(state);
			}
		}
	}

	static State() {
		states = new List<State>();
		LoadStates();
		UnityEngine.Object.DontDestroyOnLoad(
			new GameObject("StateHelper").AddComponent<State.Helper>().gameObject);
		SceneManager.activeSceneChanged += SceneChanged;
	}

	private static void SceneChanged(Scene scene1, Scene scene2) {
		if (Current != null)
			Current.SaveToDisk(); // Save between levels
	}

	public static State SelectState(int index) {
		Current = states[index];
		Current.error = false;
		if (Current.empty) {
			Current.empty = false;
			Current.SaveToDisk(); // Make a save file for this slot immediately
		}

		return Current;
	}

	public static State SelectState(State state) {
		Current = state;

		if (Current.empty) {
			Current.empty = false;
			Current.SaveToDisk(); // Make a save file for this slot immediately
		}

		return Current;
	}

	public bool EasyMode { get; private set; }
	public int Index { get; private set; }

	public static State Current {
		get => _current;
		private set {
			_current = value;
			SplitInfo.instance.saveSlot = value.Index;
			SplitInfo.instance.chapter = value.ChapterIndex;
			SplitInfo.instance.level = value.LevelIndex;
		}
	}

	public List<Chapter> chapters = new List<Chapter>();
	public List<BloodSplatter> bloodSplatters = new List<BloodSplatter>();
	public bool empty = true;
	public List<string> gems = new List<string>();
	public List<int> catPetLocations = new List<int>();

	private State(int index, bool easyMode) {
		EasyMode = easyMode;
		Index = index;
		if (VirtualDisk.HasFile(GetPath(index))) {
			try {
				JsonUtility.FromJsonOverwrite(VirtualDisk.LoadFile(GetPath(index)), this);
				error = false;
			} catch (Exception e) {
				Debug.LogError(e);
				error = true;
			}
		}

		buildNumber = BuildNumberAsset.instance.buildNumber;

		while (chapters.Count < LevelData.chapters.Count - 6)
			chapters.Add(new Chapter());
		while (chapters.Count > LevelData.chapters.Count - 6)
			chapters.RemoveAt(chapters.Count - 1);

		// Sync gems
		for (int i = 0; i < chapters.Count; i++) {
			Chapter chapter = chapters[i];

			foreach (string gem in LevelData.chapters[i].gems)
				if (gems.Contains(gem) && !chapter.gemsPersistent.Contains(gem))
					chapter.gemsPersistent.Add(gem);
		}

		chapters[0].unlocked = true;

		for (int i = 0; i < chapters.Count; i++) {
			chapters[i].id = i;
			chapters[i].buffer.Reset(chapters[i]);
		}

	}

	private void ClearChapterStats(int index) {
		if (index >= chapters.Count)
			return;
		if (Application.isEditor) Debug.Log("Clearing some data " + index);

		chapters[index].flawless = false;
		chapters[index].timesCompleted = 0;
		chapters[index].bestTime = 0;
		chapters[index].fewestDeaths = 0;
		chapters[index].firstTime = 0;
		chapters[index].firstDeaths = 0;
		chapters[index].latestDeaths = 0;
		chapters[index].latestTime = 0;
		chapters[index].totalDeaths = chapter.deaths;
		chapters[index].totalTime = chapter.timer;
	}

	public void ClearChapter(Chapter chapter) {
		chapter.Clear(this);
	}

	public void CompleteChapter(Chapter chapter) {
		chapter.Complete(this);
	}

	public Chapter chapter => chapters[chapterIndex];

	public void SetLevel(int chapterID, int levelID) {
		EnterScriptCompleted = false;
		if (chapterIndex != chapterID) {
			if (chapterID > chapterIndex) chapter.Complete(this);

			chapterIndex = chapterID;
			chapter.unlocked = true;
		}

		chapter.LevelIndex = levelID;
		CopyBuffer();

		int globalIndex = LevelData.chapters[chapterID].levels[levelID].globalIndex;
		if (globalIndex > highestLevel) highestLevel = globalIndex;
	}

	public void RecordDeath() {
		deaths++;
		chapter.deaths++;
		chapter.totalDeaths++;
	}

	public int LevelIndex => chapter.LevelIndex;

	public int ChapterIndex {
		get => chapterIndex;
		set => chapterIndex = value;
	}

	private void CopyBuffer() {
		chapter.CopyBuffer();
	}

	public Chapter.Buffer buffer => chapter.buffer;

	public bool EnterScriptCompleted {
		get => enterScriptCompleted;
		set => enterScriptCompleted = value;
	}

	[Serializable]
	public class Chapter {
		public bool flawless;
		public int id;
		public bool unlocked;
		[SerializeField] private int levelIndex;
		[SerializeField] private int highestLevel;
		public long timer;
		public long lastSelected;
		public int deaths;
		public int timesCompleted;
		public bool inProgress;
		public long bestTime;
		public int fewestDeaths;
		public long firstTime;
		public int firstDeaths;
		public long latestTime;
		public int latestDeaths;
		public long totalTime;
		public int totalDeaths;
		public bool skippedAhead;
		public int newCollectibles;

		public int LevelIndex {
			get => levelIndex;
			set {
				if (value > highestLevel) highestLevel = value;
				levelIndex = value;
			}
		}

		public int HighestLevel {
			get => highestLevel;
			set => highestLevel = value;
		}

		[NonSerialized] public List<string> gemsPersistent = new List<string>();
		public List<string> gems = new List<string>();
		public Buffer buffer = new Buffer();
		[SerializeField] public bool dashEnabled = true;
		public List<string> triggers = new List<string>();

		[SerializeField] private bool usedAccessibility;

		public bool UsedAccessibility {
			get => usedAccessibility;
			set {
				if (value == usedAccessibility) return;
				if (Application.isEditor) Debug.Log("Set used accessibility :: <color=cyan>" + value + "</color>");
				usedAccessibility = value;
			}
		}

		public void CopyBuffer() {
			dashEnabled = buffer.dashEnabled;
		}

		public void ResetBuffer() {
			buffer.Reset(this);
		}

		public void Complete(State state) {
			timesCompleted++;
			if (timer < bestTime && !skippedAhead || timesCompleted == 1) bestTime = timer;
			if (deaths < fewestDeaths && !skippedAhead || timesCompleted == 1) fewestDeaths = deaths;
			if (timesCompleted == 1) firstTime = timer;
			if (timesCompleted == 1) firstDeaths = deaths;

			if (!skippedAhead) {
				latestTime = timer;
				latestDeaths = deaths;
				if (deaths == 0 && !usedAccessibility)
					flawless = true;
			}

			if (!skippedAhead || Application.isEditor) {
				if (deaths < 10 && !usedAccessibility && id == 6 && !state.EasyMode)
					state.lostLevelsSub10 = true;
			}

			Clear(state);
		}

		public void Clear(State state) {
			ResetBuffer();
			levelIndex = 0;
			highestLevel = 0;
			dashEnabled = true;
			inProgress = false;
			timer = 0;
			deaths = 0;
			skippedAhead = false;
			usedAccessibility = false;
			newCollectibles = 0;
			triggers.Clear();
			gems.Clear();

			if (id == 0) {
				state.deathScript1Shown = false;
				state.deathScript2Shown = false;
			}
		}

		public class Buffer {
			public bool dashEnabled;

			public void Reset(Chapter chapter) {
				dashEnabled = chapter.dashEnabled;
			}
		}
	}


	public class Helper : MonoBehaviour {
		private void OnApplicationPause(bool paused) {
			if (paused && Current != null) Current.SaveToDisk();
		}

		private void OnApplicationFocus(bool focus) {
			if (UserSettings.runInBackground && !focus && Current != null) Current.SaveToDisk();
		}

#if !UNITY_EDITOR
		private void OnApplicationQuit() {
			if (Current != null) Current.SaveToDisk();
		}
#endif
	}

	public void SaveToDisk() {
		if (disableSaving) return;
		if (!error) {
			VirtualDisk.SaveFile(GetPath(Index), JsonUtility.ToJson(this));
			PlayerPrefs.Save();
		}
	}

	public static string GetPath(int index) {
		if (index == 4)
			return $"easy_mode_{index - 4}{extension}";
		return savePrefix + index + extension;
	}

	public static void Clear(int index) {
		VirtualDisk.Delete(GetPath(index));
		states[index] = new State(index, index == 4);
		if (Current != null && Current.Index == index) Current = states[index];
	}

	public void ResetBufer() {
		chapter.ResetBuffer();
	}

	public static class VirtualDisk {
		public static string LoadFile(string name) {
			return File.ReadAllText(Path.Combine(Application.persistentDataPath, name));
		}

		public static void SaveFile(string name, string value) {
			string path = Path.Combine(Application.persistentDataPath, name);
			string tempPath = path + "_temp";

			try {
				File.WriteAllText(tempPath, value);
				if (File.Exists(path)) {
					//move old file to backup folder
					string dir = Path.Combine(Application.persistentDataPath, "backups");
					if (!Directory.Exists(dir))
						Directory.CreateDirectory(dir);
					string backupPath = Path.Combine(dir,
						DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-FFFFFFF") + "_" + name);
					if (File.Exists(backupPath))
						File.Delete(backupPath);
					File.Move(path, backupPath);
				}

				File.Move(tempPath, path);
			} catch (Exception e) {
				Debug.LogError(e);
			}
		}

		public static bool HasFile(string name) {
			string path = Path.Combine(Application.persistentDataPath, name);

			if (File.Exists(path))
				return true;

			try {
				string tempPath = path + "_temp";
				if (File.Exists(tempPath)) {
					File.Move(tempPath, path);
					return File.Exists(path);
				}
			} catch (Exception e) {
				Debug.LogError(e);
			}

			return false;
		}

		public static void Delete(string name) {
			File.Delete(Path.Combine(Application.persistentDataPath, name));
		}
	}

	[Serializable]
	public class BloodSplatter {
		public Vector2 position;
		public int index;
		public float fade;
		public float rotation;
	}

	public void AddBloodSplatter(Vector2 position) {
		if (position.y < 0)
			return;

		for (int i = 0; i < bloodSplatters.Count; i++) {
			BloodSplatter splatter = bloodSplatters[i];

			if (Vector2.Distance(position, splatter.position) < 0.16f) {
				splatter.fade += 0.35f;
			}
			else if (Vector2.Distance(position, splatter.position) < 0.48f) {
				splatter.fade += 0.25f;
			}
			else {
				splatter.fade += 0.15f;
			}

			if (splatter.fade >= 0.75f) {
				bloodSplatters.RemoveAt(i);
				i--;
			}
		}

		bloodSplatters.Add(new BloodSplatter() {
			position = position,
			index = ++lastBloodIndex,
			fade = 0.15f,
			rotation = UnityEngine.Random.Range(0f, 359f)
		});
	}
}
