/*
 * Builds an in-memory level from a Tangent map. The constructor wraps each map layer in a Layer,
 * which wraps its tiles and entities and then links entities to their parents by ID. Map
 * properties are read into an enter script, cycle timing and enum settings, and missing values
 * fall back to Automatic or None, which LevelData.LoadProject later resolves from neighbouring
 * levels. Tile and entity positions are computed on read from their stored position plus the
 * level's offset, and a child entity also adds its parent's position.
 */
using System;
using System.Collections.Generic;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

using Tangent;

public class Level
{
	/// <summary>
	/// Automatic is -1 so the real themes start at 0; LoadProject replaces Automatic with the theme
	/// of the previous level in global order.
	/// </summary>
	public enum Theme
	{
		Automatic = -1,
		Home,
		Chapter1,
		Chapter2,
		Chapter3,
		Chapter4,
		Chapter5,
		Chapter6,
		PowerRoom,
		Chapter6B,
		Hard1,
		Hard2,
		Hard3,
		Hard4,
		Hard5,
		Hard6,
		Hard6B,
		Boss,
		HomeNight
	}

	public enum BoomerMode
	{
		Automatic,
		Idle,
		Typing,
		Body,
		Gone,
		Ending
	}

	public enum Music
	{
		/// <summary>
		/// Automatic and None sit below zero so real songs start at 0. Automatic inherits the
		/// previous level's music in LoadProject, while None is an explicit choice that is kept.
		/// </summary>
		Automatic = -2,
		None = -1,
		Menu,
		Song1,
		Song2,
		Song2Boss,
		Song3,
		Song4,
		Song4Boss,
		Song5,
		Song6,
		DangerLoop,
		SafetyLoop,
		Song3Boss,
		Song6B
	}

	public enum Section
	{
		/// <summary>
		/// Automatic takes the previous level's section in LoadProject, or Section0 when the music
		/// has just changed.
		/// </summary>
		Automatic = -1,
		Section0,
		Section1,
		Section2,
		Section3,
		Section4,
		Section5,
		Section6,
		Section7,
		Section8,
		Section9,
		Full
	}

	public enum Effect
	{
		None = -1,
		Glitch1,
		Glitch2,
		Glitch3
	}

	public Map map;
	public Vector2Int position;
	public int globalIndex;
	EntityInstance entrance;
	EntityInstance exit;
	public Vector2Int offset;

	public RectInt bounds;

	public List<Layer> layers = new List<Layer>();

	public Script script;
	public float cycleLength;
	public float cycleOffset;
	[NonSerialized]
	public int fogAmount;
	[NonSerialized]
	public Mesh fogMesh;

	public Theme theme;
	public BoomerMode boomerMode;
	public Music music;
	public Section musicSection;
	public bool showDeathScripts;
	public bool immediateLasers;
	public Effect effect;

	public bool hasCollectible;
	public string collectibleID;
	public int chapterIndex;
	/// <summary>
	/// Valid only once LoadProject has filled LevelData.chapters and set chapterIndex. For
	/// easy-mode chapters that index is redirected to the chapter they are easy mode for.
	/// </summary>
	public LevelData.Chapter chapter => LevelData.chapters[chapterIndex];

	internal string name;
	public string symLink;

	public Level(string name, Map map, Vector2Int pos)
	{
		this.name = name;
		this.map = map;
		position = pos;

		foreach (var layer in this.map.Layers)
		{
			layers.Add(new Layer(this, layer));
		}

		// An OnEnter value that is blank or only whitespace leaves script null.
		var scriptText = this.map.GetProperty<string>("OnEnter", null).Trim();
		if (scriptText != "")
			script = new Script(scriptText);

		cycleLength = this.map.GetProperty<float>("CycleLength", 0);
		cycleOffset = this.map.GetProperty<float>("CycleOffset", 0);

		symLink = this.map.GetProperty<string>("SymLink", null);

		{
			// A missing or empty property becomes the Automatic name, so Enum.Parse returns
			// Automatic. A value that names no member makes Enum.Parse throw, which stops the
			// whole constructor.
			var attr = this.map.GetProperty<string>("BoomerMode", null);
			if (string.IsNullOrEmpty(attr))
				attr = nameof(BoomerMode.Automatic);
			boomerMode = (BoomerMode)Enum.Parse(typeof(BoomerMode), attr);
		}

		{
			var attr = this.map.GetProperty<string>("Theme", null);
			if (string.IsNullOrEmpty(attr))
				attr = nameof(Theme.Automatic);
			theme = (Theme)Enum.Parse(typeof(Theme), attr);
		}

		{
			var attr = this.map.GetProperty<string>("Music", null);
			if (string.IsNullOrEmpty(attr))
				attr = nameof(Music.Automatic);
			music = (Music)Enum.Parse(typeof(Music), attr);
		}

		{
			var attr = this.map.GetProperty<string>("MusicSection", null);
			if (string.IsNullOrEmpty(attr))
				attr = nameof(Section.Automatic);
			musicSection = (Section)Enum.Parse(typeof(Section), attr);
		}

		showDeathScripts = this.map.GetProperty<bool>("DeathScripts", true);
		immediateLasers = this.map.GetProperty<bool>("ImmediateLasers", false);

		{
			// Effect passes None as the default and also maps an empty string to None, so both
			// cases give no effect.
			var attr = this.map.GetProperty<string>("Effect", nameof(Effect.None));
			if (string.IsNullOrEmpty(attr))
				attr = nameof(Effect.None);
			effect = (Effect)Enum.Parse(typeof(Effect), attr);
		}
	}

	public class Layer
	{
		public Level level;
		public Layer(Level level, Tangent.Layer layer)
		{
			this.level = level;
			this.layer = layer;

			foreach (var tile in layer.Tiles)
			{
				tiles.Add(new Tile(this, tile));
			}

			foreach (var entity in layer.Entities)
			{
				// An entity with this definition ID marks the level as holding a collectible and
				// stores that instance's ID. If several match, the last one read wins.
				if (entity.Entity.ID == "2iQa8SquesO")
				{
					level.hasCollectible = true;
					level.collectibleID = entity.ID;
				}
				entities.Add(new Entity(this, entity));
			}

			// Parenting
			foreach (var entity in entities)
			{
				// Parents are linked only after every entity of the layer exists, so a parent may
				// come later in the list. The search is linear and stops at the first matching ID;
				// an ID found nowhere in this layer leaves parent null.
				if (!string.IsNullOrEmpty(entity.original.Parent))
				{
					var parentID = entity.original.Parent;
					foreach (var entity2 in entities)
					{
						if (entity2.original.ID == parentID)
						{
							entity.parent = entity2;
							entity2.children.Add(entity);
							break;
						}
					}
				}
			}
		}

		public Tangent.Layer layer;

		public List<Tile> tiles = new List<Tile>();
		public List<Entity> entities = new List<Entity>();
	}

	public class Tile
	{
		public Layer layer;
		public Level level;
		TileInstance original;

		Vector2Int pos;

		/// <summary>
		/// The level offset is added on every read, so changing level.offset moves all tiles
		/// without rebuilding them.
		/// </summary>
		public Vector2Int position => new Vector2Int() { x = (pos.x + level.offset.x), y = (pos.y + level.offset.y) };
		public Tangent.Tile tile;
		public string tileName;
		public int index;

		public Tile(Layer layer, TileInstance original)
		{
			this.layer = layer;
			this.level = layer.level;

			this.original = original;
			this.pos = this.original.Position;
			tile = this.original.Tile;
			tileName = this.original.TileName;
			index = this.original.Index;
		}

		/// <summary>
		/// Creates a tile at a bare position with no source instance, so tile, tileName and index
		/// keep their defaults.
		/// </summary>
		public Tile(Layer layer, Vector2Int pos)
		{
			this.layer = layer;
			this.level = layer.level;
			this.pos = pos;
		}
	}

	public class Entity
	{
		Layer layer;
		Level level;
		public EntityInstance original;

		/// <summary>
		/// Recursive, so each ancestor adds level.offset again. For example, pos (1,2), offset
		/// (10,0) and a parentless parent at (3,0) give a parent position of (13,0) and a child
		/// position of (1,2)+(10,0)+(13,0) = (24,2).
		/// </summary>
		public Vector2 position
		{
			get
			{
				if (parent != null)
					return pos + (Vector2)level.offset + parent.position;
				return pos + (Vector2)level.offset;
			}
		}

		Vector2 pos;
		public Vector2Int size => original.Size;
		public T GetProperty<T>(string key)
		{
			return original.GetProperty<T>(key);
		}

		public T GetProperty<T>(string key, T defaultValue)
		{
			return original.GetProperty<T>(key, defaultValue);
		}

		public Tangent.Entity entity;
		public string name;
		public string entityName;

		public Script script;

		// Path
		public List<Vector2> path = new List<Vector2>(); // includes starting point
		public bool autoSkip;
		public LoopMode loopMode;
		public CurveMode curveMode;
		public float cycleScale;
		public float waitPerStop;
		public bool onlyOnRespawn;
		public int persistence;
		public bool reloadLevel;

		public Entity parent;
		public List<Entity> children = new List<Entity>();

		public enum Requirements
		{
			None,
			Grounded,
			Hanging,
			GroundedOrHanging,
			GoingUp,
			GoingDown,
			ZIGZAG_DownRight,
			ZIGZAG_DownLeft
		}

		public bool fragile;
		public bool lowerBounce;
		public bool behindClusters;
		public bool disableInput;
		public bool explosives;
		public bool addBlocker;
		public bool slightlySlower;
		public string animation;
		public Requirements requirements;

		public Entity(Layer layer, EntityInstance original)
		{
			this.layer = layer;
			this.level = layer.level;
			this.original = original;
			this.name = original.Name;
			this.entityName = original.EntityName;
			this.pos = original.Position;
			entity = original.Entity;

			// OnTrigger takes precedence, and OnKill is read only when OnTrigger is absent. If
			// both are missing, script stays null.
			var script = original.GetProperty<string>("OnTrigger");
			if (script != null)
				this.script = new Script(script);
			else
			{
				script = original.GetProperty<string>("OnKill");
				if (script != null)
					this.script = new Script(script);
			}

			// The map's path points are appended after the zero entry as given, so N stops produce
			// N+1 entries.
			path.Add(Vector2.zero);
			foreach (var point in original.Path)
			{
				path.Add(point);
			}

			autoSkip = original.GetProperty<bool>("AutoSkip", true);
			// Both modes are stored as member names with PingPong and Straight as defaults. A name
			// that matches no member makes Enum.Parse throw.
			loopMode = (LoopMode)Enum.Parse(typeof(LoopMode), original.GetProperty<string>("LoopMode", nameof(LoopMode.PingPong)));
			curveMode = (CurveMode)Enum.Parse(typeof(CurveMode), original.GetProperty<string>("CurveMode", nameof(CurveMode.Straight)));
			cycleScale = original.GetProperty<float>("CycleScale", 1);
			waitPerStop = original.GetProperty<float>("WaitPerStop", 0.2f);
			persistence = original.GetProperty<int>("Persistence", 0);
			onlyOnRespawn = original.GetProperty<bool>("OnlyOnRespawn", false);
			addBlocker = original.GetProperty<bool>("AddBlocker", false);
			reloadLevel = original.GetProperty<bool>("ReloadLevel", false);
			fragile = original.GetProperty<bool>("Fragile", false);
			lowerBounce = original.GetProperty<bool>("LowerBounce", false);
			behindClusters = original.GetProperty<bool>("BehindClusters", false);
			disableInput = original.GetProperty<bool>("DisableInput", false);
			animation = original.GetProperty<string>("Animation", null);
			requirements = (Requirements)Enum.Parse(typeof(Requirements), original.GetProperty<string>("Requirements", nameof(Requirements.None)));
			explosives = original.GetProperty<bool>("Explosives", false);
			slightlySlower = original.GetProperty<bool>("SlightySlower", false);
        }
	}
}
