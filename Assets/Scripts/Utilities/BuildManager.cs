/*
 * Central build settings asset, loaded lazily from Resources under the name BuildManager and
 * cached statically. Named presets bundle platform, store and packaging options, batches group
 * presets by name, and the two index fields pick the active preset and batch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;



	[CreateAssetMenu]
	public class BuildManager : ScriptableObject{

		public enum Platform{
			Mac,
			Windows,
			Linux,
			Switch,
			PS4,
			XboxOne
		}

		public enum Store{
			Other,
			Steam,
			GOG,
			Itch,
			Humble,
			GameJolt,
			VoxPop,
			MacAppStore,
			Eshop,
			GRound
		}

		private static BuildManager _instance;

		public bool devBuild;
		public List<string> scenes;
		public string buildLocation;
		/// <summary>
		/// Keeps values saved under the earlier field name icon when existing assets are loaded.
		/// </summary>
		[FormerlySerializedAs("icon")]
		public Texture2D iconLocation;

		public List<Preset> presets = new List<Preset>();

		[HideInInspector]
		public int presetIndex = 0;

		[HideInInspector]
		public int lastAppliedPreset = -1;

		private void OnEnable(){

		}

		public List<Batch> batches = new List<Batch>();

		[HideInInspector]
		public int batchIndex = 0;

		public static BuildManager instance{
			get{
				if(_instance == null){
					_instance = Resources.Load<BuildManager>("BuildManager");
				}

				return _instance;
			}
		}

		public Preset activePreset{
			get{
				// Indexes the list directly, so an empty list or an out-of-range presetIndex
				// throws ArgumentOutOfRangeException.
				return presets[presetIndex];
			}
		}

		public Batch batch{
			get{
				return batches[batchIndex];
			}
		}

		[Serializable]
		public class Preset{
			public string name;
			public Platform platform;
			public Store store;
			public bool demoVersion;
			public bool openThroughSteam;
			public bool macCodeSigning;
			public bool macAppStoreValidation;
			public string bundleIdentifier;
			public string gameName;
			public Texture2D icon;
		}

		[Serializable]
		public class Batch{
			public string name;
			/// <summary>
			/// Refers to presets by name rather than by index.
			/// </summary>
			public List<string> presetNames;
		}
	}
