/*
 * Loads the project once into static lists of chapters and levels, derives per-level metadata and
 * gem totals, and decides chapter unlocks against the current save State. The static constructor
 * and an editor-only runtime hook both call LoadProject, which returns early once project is set.
 * LoadProject reads each set as a chapter, resolves symlinks to levels loaded earlier, sorts
 * levels by x position and links hard and easy chapter pairs. It then fills Automatic theme, music
 * and section values from the previous level in global order. CheckUnlocks uses those links and
 * gem counts to flip unlocked flags, saving when any change.
 */
using Tangent;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class LevelData
{
	static LevelData()
	{
		LoadProject();
	}

	/// <summary>
	/// Only the first six chapters have their gems counted in LoadProject, and lastRealChapter is
	/// true for index 5.
	/// </summary>
	public static int realChapterCount => 6;

	/// <summary>
	/// Calling this method first runs the static constructor, so LoadProject here returns early
	/// whenever project is already set.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	public static void RuntimeInit()
	{
		if (Application.isEditor)
		{
			LoadProject();
		}
	}

	public class Chapter
	{
		public Chapter hardModeFor;
		public Chapter easyModeFor;
		public Chapter hardChapter;
		public Chapter easyChapter;

		/// <summary>
		/// In easy mode this returns the easy counterpart if one exists. Otherwise an easy chapter
		/// maps back to the chapter it is easy mode for, and any other chapter returns itself.
		/// </summary>
		public Chapter mode
		{
			get
			{
				if (State.Current.EasyMode)
				{
					if (easyChapter != null)
					{
						return easyChapter;
					}
					else
					{
						return this;
					}
				}
				else
				{
					if (easyModeFor != null)
					{
						return easyModeFor;
					}
					else
					{
						return this;
					}
				}
			}
		}

		public string lowerName;
		public string unlockAchievementID;
		public string flawlessAchievementID;
		public string allCubesAchievementID;

		public readonly string chapterName;
		public string niceName;
		public string niceNameLong;
		public readonly string code;
		public readonly int index;
		public readonly Set set;

		public bool lastRealChapter => index == LevelData.realChapterCount - 1;

		public List<Level> levels = new List<Level>();

		public List<string> gems = new List<string>();

		public readonly bool needAllGems;
		public readonly bool needsAllChapters;

		public Chapter(string chapterName, Set set, int index)
		{
			this.chapterName = chapterName;
			this.lowerName = chapterName.ToLower();
			unlockAchievementID = lowerName;
			flawlessAchievementID = lowerName + "_flawless";
			allCubesAchievementID = lowerName + "_all_cubes";
			// Indexes 0 to 6 give "1" to "7", while index 7 gives "1b" and index 8 gives "2b".
			code = index <= 6 ? (index + 1).ToString() : (index - 6) + "b";
			SetNames();
			this.index = index;
			this.set = set;
			this.needAllGems = set.GetProperty<bool>("NeedAllGems", false);
			this.needsAllChapters = set.GetProperty<bool>("NeedsAllChapters", false);
			// The static event keeps a reference to every chapter, so display names are recomputed
			// whenever the language changes.
			Translator.ChangeLanguage += Translator_ChangeLanguage;
		}

		private void Translator_ChangeLanguage(Translator.Language obj)
		{
			SetNames();
		}

		private void SetNames()
		{
			this.niceName = Translator.TranslateUI(chapterName, chapterName, null);
			this.niceNameLong = Translator.TranslateUI(chapterName + "_long", chapterName, null);
		}
	}

	public static List<Chapter> chapters = new List<Chapter>();
	public static Project project;

	public static int gemCount;

	public struct Unlock
	{
		public Chapter chapter;
		public int cubes;
		public int cubesTotal;

		public Unlock(Chapter chapter, int cubes, int cubesTotal)
		{
			this.chapter = chapter;
			this.cubes = cubes;
			this.cubesTotal = cubesTotal;
		}
	}

	/// <summary>
	/// Three unlock rules exist. A hard chapter follows its base chapter, a needAllGems chapter
	/// needs every gem plus every ordinary chapter unlocked, and a needsAllChapters chapter needs
	/// every ordinary chapter completed. The results are returned for display.
	/// </summary>
	public static List<Unlock> CheckUnlocks()
	{
		var res = new List<Unlock>();

		if (State.Current == null)
			return res;

		// No unlocks are granted while easy mode is on, and easy chapters themselves are skipped
		// below.
		if (State.Current.EasyMode)
			return res; // don't
		for (int chapterIdx = 0; chapterIdx < chapters.Count; chapterIdx++)
		{
			var chapter = chapters[chapterIdx];
			if (chapter.easyModeFor != null)
				continue;
			// State.Current.chapters is indexed in parallel with chapters, so both lists must have
			// the same order and length.
			var state = State.Current.chapters[chapterIdx];

			if (state.unlocked)
				continue;

			if (chapter.hardModeFor != null)
			{
				var completionState = State.Current.chapters[chapter.hardModeFor.index];
				// Example: a base chapter with 5 gems, completed once with 5 persistent gems,
				// unlocks its hard chapter and reports 5/5. A base chapter with no gems can never
				// unlock its hard chapter.
				if (completionState.timesCompleted > 0 && completionState.gemsPersistent.Count >= chapter.hardModeFor.gems.Count && chapter.hardModeFor.gems.Count > 0)
				{
					state.unlocked = true;
					res.Add(new Unlock(chapter, completionState.gemsPersistent.Count, chapter.hardModeFor.gems.Count));
				}
				continue;
			}

			if (chapter.needAllGems)
			{
				if (State.Current.gems.Count >= gemCount)
				{
					bool allButThisAreCompleted = true;
					for (int i = 0; i < chapters.Count; i++)
					{
						// An ordinary chapter is one with no gem or all-chapters requirement that
						// is neither a hard nor an easy variant.
						if (!chapters[i].needAllGems && !chapters[i].needsAllChapters && chapters[i].hardModeFor == null && chapters[i].easyModeFor == null)
						{
							if (!State.Current.chapters[i].unlocked)
							{
								allButThisAreCompleted = false;
								break;
							}
						}
					}

					if (allButThisAreCompleted)
					{
						state.unlocked = true;
						res.Add(new Unlock(chapter, State.Current.gems.Count, gemCount));
					}
				}
				continue;
			}

			if (chapter.needsAllChapters)
			{
				bool allButThisAreCompleted = true;
				for (int i = 0; i < chapters.Count; i++)
				{
					if (!chapters[i].needAllGems && !chapters[i].needsAllChapters && chapters[i].hardModeFor == null && chapters[i].easyModeFor == null)
					{
						if (State.Current.chapters[i].timesCompleted == 0)
						{
							allButThisAreCompleted = false;
							break;
						}
					}
				}

				if (allButThisAreCompleted)
				{
					state.unlocked = true;
					// A needsAllChapters unlock reports 0/0 because it involves no gem count.
					res.Add(new Unlock(chapter, 0, 0));
				}
				continue;
			}
		}
		// Saves only when at least one unlock changed state.
		if (res.Count > 0)
		{
			State.Current.SaveToDisk();
		}
		return res;
	}

	public static void LoadProject()
	{
		if (project != null)
			return;
		project = Project.Load("SidekickChapter1");
		var levelList = new List<Level>();
		var levelDict = new Dictionary<string, Level>();

		int chapterIdx = 0;

		int levelIdx = 0;

		// Chapter indexes follow the order of GetSetNames, and State and realChapterCount rely on
		// that order.
		var chapters = project.GetSetNames();

		int symLinkedLevelCount = 0;

		foreach (var chapterName_with_ext in chapters)
		{
			string chapterName = Path.GetFileNameWithoutExtension(chapterName_with_ext);

			var set = project.GetSet(chapterName);
			var mapNames = set.GetMapNames();

			var chapterMaps = new List<Level>();

			LevelData.chapters.Add(new Chapter(chapterName, set, chapterIdx));

			int mapsInChapter = 0;

			foreach (var mapName in mapNames)
			{
				var map = project.LoadMap(chapterName, mapName);

				var pos = set.GetMapPosition(mapName);

				// Maps placed at y 100 or higher are dropped entirely: they are not counted,
				// linked or indexed.
				if (pos.y >= 100)
					continue;

				var level = new Level(mapName, map, pos);

				level.chapterIndex = chapterIdx; // before symlinking since that would be overwritten

				if (!string.IsNullOrEmpty(level.symLink))
				{
					// Only levels already loaded and not themselves symlinks can be found. The
					// replacement is rebuilt from the linked map and name but keeps this map's
					// position. If the target is missing, the level is kept as loaded.
					if (levelDict.TryGetValue(level.symLink, out var linkedLevel))
					{
						level = new Level(linkedLevel.name, linkedLevel.map, pos);
						level.chapterIndex = chapterIdx;
					}
					else
					{
						Debug.LogWarning("Symlink not found : " + level.symLink);
					}
					symLinkedLevelCount++;
				}
				else
				{
					mapsInChapter++;
					// Dictionary.Add throws if two non-symlinked maps share a name, even across
					// different chapters.
					levelDict.Add(level.name, level);
				}

				chapterMaps.Add(level);
			}

			// Levels are ordered left to right by map x position. List.Sort is not stable, so
			// levels with equal x may end up in any order.
			chapterMaps.Sort((map1, map2) => map1.position.x.CompareTo(map2.position.x));

			foreach (var map in chapterMaps)
			{
				// globalIndex runs consecutively across chapters in the same order levels are
				// appended to levelList.
				map.globalIndex = levelIdx;
				levelList.Add(map);
				LevelData.chapters[chapterIdx].levels.Add(map);
				levelIdx++;
			}

			if (Application.isEditor)
				Debug.Log($"Chapter {chapterIdx + 1}: {mapsInChapter}");
			chapterIdx++;
		}
		// Links are resolved only after all chapters exist, so a set may name a chapter that
		// appears later.
		foreach (var chapter in LevelData.chapters)
		{
			var hardModeForName = chapter.set.GetProperty<string>("HardModeFor", "");

			if (!string.IsNullOrEmpty(hardModeForName))
			{
				foreach (var chapter2 in LevelData.chapters)
				{
					if (chapter2.chapterName == hardModeForName)
					{
						chapter.hardModeFor = chapter2;
						chapter2.hardChapter = chapter;
						break;
					}
				}
			}
			{
				var easyModeForName = chapter.set.GetProperty<string>("EasyModeFor", "");

				if (!string.IsNullOrEmpty(easyModeForName))
				{
					foreach (var chapter2 in LevelData.chapters)
					{
						if (chapter2.chapterName == easyModeForName)
						{
							chapter.easyModeFor = chapter2;
							chapter2.easyChapter = chapter;
							// Easy levels take the normal chapter's index, so Level.chapter and
							// the boomer rule below treat them as that chapter.
							foreach (var level in chapter.levels)
							{
								level.chapterIndex = chapter2.index;
							}
							break;
						}
					}
					continue;
				}
			}
		}

		if (Application.isEditor)
		{
			Debug.Log("Levels: " + levelDict.Count);
			Debug.Log("SymLinked: " + symLinkedLevelCount);
		}

		// These seeds apply to any Automatic values that come before the first explicit one.
		Level.Music currentMusicMetadata = Level.Music.Menu;
		Level.Section currentSectionMetadata = Level.Section.Section0;
		Level.Theme currentThemeMetadata = Level.Theme.Chapter1;

		foreach (var level in levelList)
		{
			if (level.theme == Level.Theme.Automatic)
				level.theme = currentThemeMetadata;
			else
				currentThemeMetadata = level.theme;

			if (level.boomerMode == Level.BoomerMode.Automatic)
			{
				if (level.chapterIndex == 0 || level.chapterIndex == 1 || level.chapterIndex == 13 || level.chapterIndex == 14)
					level.boomerMode = Level.BoomerMode.Idle;
				else
					level.boomerMode = Level.BoomerMode.Gone;
			}

			if (level.music == Level.Music.Automatic)
				level.music = currentMusicMetadata;
			else
			{
				// A change of song resets the section. For example, level A is Song1 Section2,
				// level B is all Automatic and becomes Song1 Section2, and level C is Song2 with
				// an Automatic section and becomes Section0.
				if (currentMusicMetadata != level.music)
					currentSectionMetadata = Level.Section.Section0;
				currentMusicMetadata = level.music;
			}

			if (level.musicSection == Level.Section.Automatic)
				level.musicSection = currentSectionMetadata;
			else
				currentSectionMetadata = level.musicSection;
		}


		// Only the first realChapterCount chapters contribute gems, which fixes gemCount used by
		// the needAllGems rule.
		for (int chapterIx = 0; chapterIx < LevelData.realChapterCount; chapterIx++)
		{
			var chapter = LevelData.chapters[chapterIx];
			foreach (var map in chapter.levels)
			{
				foreach (var layer in map.layers)
				{
					foreach (var entity in layer.entities)
					{
						if (entity.entityName == "Gem")
						{
							chapter.gems.Add(entity.original.ID);
							LevelData.gemCount++;
						}
					}
				}
			}
		}
	}
}
