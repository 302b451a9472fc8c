/*
 * Runs a level-based play session in a Unity scene. It loads the current chapter's level from
 * LevelData into a 40×23 grid of pooled tile renderers and pooled entities, updates the root
 * entities each frame, and moves on to the next level, reloads the current one, or ends the
 * chapter. The static instance is set in Start, and every Miniscript intrinsic registered at load
 * reaches the game through it at call time. Level scripts run one at a time through a coroutine
 * guarded by executingScript. reloadCounter lets delayed script callbacks notice that a Reload
 * happened and drop themselves, while pausing, saving and split tracking go through State.Current
 * and SplitInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LightsOut;
using Miniscript;
using Tangent;
using UnityEngine;
using UnityEngine.Rendering;
using TELMEVIO;

namespace Miremex
{
	/// <summary>
	/// Needs its pools, containers, player, cat, goal, transition and firstFrameBlocker wired in
	/// the scene, because Awake and Start use them without null checks.
	/// </summary>
	public class LevelManager : MonoBehaviour
	{
		/// <summary>
		/// Filled in Awake from tileAssets, keyed by each asset's name. Dictionary.Add throws if
		/// two assets share a name.
		/// </summary>
		public Dictionary<string, TileAsset> tileAssetLookup = new Dictionary<string, TileAsset>();

		/// <summary>
		/// Gem ids picked up in the current level. SaveGems copies them into State and clears the
		/// list, and Reload discards them without saving.
		/// </summary>
		public List<string> gems = new List<string>();

		/// <summary>
		/// Every tile currently spawned. SpawnTile adds to it and Return(TileRenderer) removes from
		/// it, and Next passes it to the tile transition calculation.
		/// </summary>
		private List<TileRenderer> tiles = new List<TileRenderer>();

		/// <summary>
		/// Return(TileRenderer) also removes tiles from here, so Reload drains this list before the
		/// main tile list. It starts with capacity for 200.
		/// </summary>
		internal List<TileRenderer> returningTiles = new List<TileRenderer>(200);

		/// <summary>
		/// Live entities added by SpawnEntity. Script intrinsics, Boom and SetEntityRelations all
		/// scan this list.
		/// </summary>
		internal List<EntityBase> entities = new List<EntityBase>();

		/// <summary>
		/// Rebuilt by SetEntityRelations with only the parentless entities. Update calls
		/// HandleUpdate on these alone.
		/// </summary>
		internal List<EntityBase> rootEntities = new List<EntityBase>();

		internal List<EntityBase> enemies = new List<EntityBase>();

		/// <summary>
		/// Maps a project Entity definition to the pool whose template GameObject has the same
		/// name. Built in InitializeEntityPools.
		/// </summary>
		public Dictionary<Entity, EntityPool> entityPools = new Dictionary<Entity, EntityPool>();

		/// <summary>
		/// Buffer reused for the overlap test at the entrance, so loading a level does not allocate
		/// a new list.
		/// </summary>
		private List<Body> results = new List<Body>();

		private bool _chapterCompleted;

		[NonSerialized]
		internal int quickRestartPoint = -1;

		/// <summary>
		/// Incremented by each Reload. Script intrinsics capture it when they start and drop their
		/// callback if it has changed by the time they finish.
		/// </summary>
		public int reloadCounter;

		public FirstFrameBlocker firstFrameBlocker;

		/// <summary>
		/// Assigned in Start, not Awake. Anything that reads it earlier sees null or the previous
		/// scene's manager.
		/// </summary>
		internal static LevelManager instance;

		/// <summary>
		/// Tile positions must fall within 0..39 on x and 0..22 on y, or the grid writes in
		/// LoadLevel throw.
		/// </summary>
		internal const int mapWidth = 40;

		internal const int mapHeight = 23;

		public List<TileAsset> tileAssets;

		public TilePool tilePool;

		public SpikePool spikePool;

		public BulletPool bulletPoolH;

		public BulletPool bulletPoolV;

		public BulletPool explosiveBulletPool;

		public ExplosionPool explosionPool;

		public BlastRadiusPool blastRadiusPool;

		public BulletImpactPool bulletImpactPool;

		public OrbPool orbPool;

		/// <summary>
		/// Indexed as [x, y]. LoadLevel fills it from tile data and Reload sets every cell back to
		/// null.
		/// </summary>
		internal TileRenderer[,] grid;

		public Goal goal;

		public CatController cat;

		public LightingManager lightingManager;

		public Transform tileContainer;

		public Transform entityContainer;

		public Transform clusterContainer;

		public Transform backContainer;

		public SortingGroup backSorting;

		public SortingGroup clusterSorting;

		public ParticleSystem debrisLoop;

		public ParticleSystem debrisBurst;

		public ForceRenderRate forceRenderRate;

		public Transition transition;

		public Background bg;

		public Player player;

		public Boomer boomer;

		public int levelIndex;

		public int chapterIndex;

		/// <summary>
		/// True while CoExecuteScript holds the single script slot. Other script coroutines wait
		/// for it to become false, and Reload forces it to false.
		/// </summary>
		public bool executingScript;

		/// <summary>
		/// Backing field for skippingScript. It is public, so it can be set without going through
		/// the property.
		/// </summary>
		public bool _skippingScript;

		/// <summary>
		/// Starts in the range [0, cycleLength) when a level loads. After that, Update adds the
		/// frame delta to it without wrapping.
		/// </summary>
		public float cycleTimer;

		public float cycleLength;

		public bool immediateLasers;

		/// <summary>
		/// Built once in Start. LoadLevel may run these after a death-triggered reload.
		/// </summary>
		private Script deathScript1;

		private Script deathScript2;

		/// <summary>
		/// Set to true by LoadLevel and Reload, and to false when Next advances normally.
		/// </summary>
		internal bool firstLevelSinceLoad;

		/// <summary>
		/// Copied from the chapter timer in EndChapter before CompleteChapter runs, and later
		/// passed to the chapter-complete screen.
		/// </summary>
		internal long completionTime;

		private int completionDeaths;

		/// <summary>
		/// Cleared in each unpaused Update after the root entities have been updated.
		/// </summary>
		internal bool electricityStartedThisFrame;

		public Sprite thankyouSprite;

		/// <summary>
		/// Counts frames down in Update. The shatter loop keeps playing while the count is above
		/// zero after decrementing, and stops when it reaches zero.
		/// </summary>
		internal int glassSoundTimer;

		/// <summary>
		/// Keeps PlayGlassSound and StopGlassSound from starting or stopping the loop event again
		/// on every frame.
		/// </summary>
		internal bool glassSoundPlaying;

		/// <summary>
		/// While true, Setpaused does nothing. Reload clears it.
		/// </summary>
		internal bool exiting;

		/// <summary>
		/// Setting it to true also makes paused true, which halts Update until Reload sets it back
		/// to false.
		/// </summary>
		public bool chapterCompleted
		{
			get
			{
				return this._chapterCompleted;
			}
			set
			{
				this._chapterCompleted = value;
				// Only true changes the split mode. Setting false leaves SplitInfo as it is.
				if (value)
				{
					SplitInfo.instance.mode = SplitInfo.Mode.ChapterCompleted;
				}
			}
		}

		/// <summary>
		/// Runs once when the runtime loads, before any scene exists. The delegates do not read
		/// LevelManager.instance until a script calls them, so they work in any scene that has set
		/// the instance.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		public static void RegisterScripts()
		{
			// Sound-start intrinsics do nothing while a script is being skipped. The stop
			// intrinsics are not gated, so a stop still takes effect during a skip.
			Script.Register("meow", delegate(TAC.Context context)
			{
				if (!LevelManager.instance.skippingScript)
				{
					FmodSoundPlayer.meow.start();
				}
			});
			Script.Register("rumbleSound", delegate(TAC.Context context)
			{
				if (!LevelManager.instance.skippingScript)
				{
					FmodSoundPlayer.mineBossRumble.start();
				}
			});
			Script.Register("appleSound", delegate(TAC.Context context)
			{
				if (!LevelManager.instance.skippingScript)
				{
					FmodSoundPlayer.appleBite.start();
				}
			});
			Script.Register("stopAppleSound", delegate(TAC.Context context)
			{
				FmodSoundPlayer.appleBite.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			});
			Script.Register("stopMusic", delegate(TAC.Context context)
			{
				FModMusicPlayer.Stop();
			});
			Script.Register("playDadSnoring", delegate(TAC.Context context)
			{
				if (!LevelManager.instance.skippingScript)
				{
					FmodSoundPlayer.dadSnoring.start();
				}
			});
			Script.Register("stopDadSnoring", delegate(TAC.Context context)
			{
				FmodSoundPlayer.dadSnoring.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			});
			Script.Register("playJosieSnoring", delegate(TAC.Context context)
			{
				if (!LevelManager.instance.skippingScript)
				{
					FmodSoundPlayer.josieSnoring.start();
				}
			});
			Script.Register("stopJosieSnoring", delegate(TAC.Context context)
			{
				FmodSoundPlayer.josieSnoring.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			});
			// Hides the skip widget for the rest of the running script. CoExecuteScript hides it
			// again at the end either way.
			Script.Register("noskip", delegate(TAC.Context context)
			{
				SkipWidget.instance.gameObject.SetActive(false);
			});
			// For each falling block it finds, a player in the railHanging state is put back into
			// the regular state. If the level has no falling blocks, the player state is not
			// touched.
			Script.Register("hideFallingBoxes", delegate(TAC.Context context)
			{
				for (int i = 0; i < LevelManager.instance.entities.Count; i++)
				{
					EntityBase entityBase = LevelManager.instance.entities[i];
					if (entityBase is FallingBlock)
					{
						entityBase.gameObject.SetActive(false);
						for (int j = 0; j < entityBase.children.Count; j++)
						{
							entityBase.children[j].gameObject.SetActive(false);
						}
						if (LevelManager.instance.player.state == LevelManager.instance.player.states.railHanging)
						{
							LevelManager.instance.player.SetState(LevelManager.instance.player.states.regular);
						}
					}
				}
			});
			// Gives Transition a way to call Reload and to hide the clocks without keeping a
			// reference to this class.
			Transition.reloadAction = delegate(bool deathScripts)
			{
				LevelManager.instance.Reload(deathScripts);
			};
			Transition.disableClocksAction = delegate
			{
				if (Clocks.instance != null)
				{
					Clocks.instance.gameObject.SetActive(false);
				}
			};
			// Registered with an empty body, so scripts that call it still run and simply
			// continue.
			Script.Register("demoSpoilersText", delegate(TAC.Context context)
			{
			});
			Script.Register("activateCensor", delegate(TAC.Context context)
			{
				Censor.instance.Activate();
			});
			Script.Register("deactivateCensor", delegate(TAC.Context context)
			{
				Censor.instance.Deactivate();
			});
			// The flag lives in the State buffer, so Reload's ResetBufer and dash rule replace it.
			Script.Register("disableDash", delegate(TAC.Context context)
			{
				State.Current.buffer.dashEnabled = false;
			});
			Script.Register("enableDash", delegate(TAC.Context context)
			{
				State.Current.buffer.dashEnabled = true;
			});
			// The default is 1 second. The reload count is captured so that a delay started before
			// a Reload never resumes the old script. The two lambdas pass the skip and pause state
			// on to DelayManager.
			Script.Register("delay", new Script.Params
			{
				{
					"seconds",
					new ValNumber(1.0)
				}
			}, delegate(TAC.Context context, Script.IntrinsicCallback callback)
			{
				float seconds = context.GetVar("seconds").FloatValue();
				int countCalled = LevelManager.instance.reloadCounter;
				DelayManager.Delay(seconds, delegate
				{
					if (LevelManager.instance == null || LevelManager.instance.reloadCounter != countCalled)
					{
						return;
					}
					callback(null);
				}, () => LevelManager.instance != null && LevelManager.instance.skippingScript, () => LevelManager.instance.paused);
			});
			// While skipping, the callback runs synchronously and the script does not wait a
			// frame.
			Script.Register("waitFrame", delegate(TAC.Context context, Script.IntrinsicCallback callback)
			{
				int countCalled = LevelManager.instance.reloadCounter;
				if (LevelManager.instance.skippingScript)
				{
					callback(null);
				}
				else
				{
					DelayManager.Delay(1, delegate
					{
						if (LevelManager.instance == null || LevelManager.instance.reloadCounter != countCalled)
						{
							return;
						}
						callback(null);
					});
				}
			});
			// Neither argument has a default. The callback is handed to ScriptActor.Say, so the
			// script continues only when that call reports back.
			Script.Register("say", new Script.Params
			{
				{
					"target",
					null
				},
				{
					"key",
					null
				}
			}, delegate(TAC.Context context, Script.IntrinsicCallback callback)
			{
				string target = context.GetVar("target").ToString();
				string key = context.GetVar("key").ToString();
				ScriptActor.Say(target, key, callback);
			});
			Script.Register("bot", new Script.Params
			{
				{
					"key",
					null
				}
			}, delegate(TAC.Context context, Script.IntrinsicCallback callback)
			{
				BotDialog.Say(context.GetVar("key").ToString(), callback);
			});
			// blockOtherControls defaults to true.
			Script.Register("showDashInstructions", new Script.Params
			{
				{
					"blockOtherControls",
					Miniscript.ValNumber.Truth(true)
				}
			}, delegate(TAC.Context context)
			{
				DashInstructions.Show(context.GetVar("blockOtherControls").BoolValue());
			});
			Script.Register("face", new Script.Params
			{
				{
					"target",
					null
				},
				{
					"direction",
					null
				}
			}, delegate(TAC.Context context)
			{
				string target = context.GetVar("target").ToString();
				int direction = context.GetVar("direction").IntValue();
				ScriptActor.Face(target, direction);
			});
			Script.Register("withdraw", new Script.Params
			{
				{
					"target",
					null
				}
			}, delegate(TAC.Context context)
			{
				string target = context.GetVar("target").ToString();
				ScriptActor.Withdraw(target);
			});
			Script.Register("anim", new Script.Params
			{
				{
					"target",
					null
				},
				{
					"key",
					null
				}
			}, delegate(TAC.Context context)
			{
				string target = context.GetVar("target").ToString();
				string key = context.GetVar("key").ToString();
				ScriptActor.Anim(target, key);
			});
			Script.Register("animNext", new Script.Params
			{
				{
					"target",
					null
				},
				{
					"key",
					null
				}
			}, delegate(TAC.Context context)
			{
				string target = context.GetVar("target").ToString();
				string key = context.GetVar("key").ToString();
				ScriptActor.AnimNext(target, key);
			});
			// save defaults to true. Passing 0 moves to the next level without changing the saved
			// level in State.
			Script.Register("nextLevel", new Script.Params
			{
				{
					"save",
					Miniscript.ValNumber.Truth(true)
				}
			}, delegate(TAC.Context context)
			{
				bool save = context.GetVar("save").BoolValue();
				LevelManager.instance.Next(save, false);
			});
			// Clears skipping first, because Next leaves skippingScript alone while a script is
			// executing. reload=true makes Next call Reload instead of running a tile transition.
			Script.Register("nextLevelImmediate", delegate(TAC.Context context)
			{
				LevelManager.instance.skippingScript = false;
				LevelManager.instance.Next(true, true);
			});
			Script.Register("disable", new Script.Params
			{
				{
					"target",
					null
				}
			}, delegate(TAC.Context context)
			{
				ScriptActor.Disable(context.GetVar("target").ToString());
			});
			Script.Register("open", new Script.Params
			{
				{
					"target",
					null
				}
			}, delegate(TAC.Context context)
			{
				ScriptActor.Open(context.GetVar("target").ToString(), false);
			});
			Script.Register("openImmediately", new Script.Params
			{
				{
					"target",
					null
				}
			}, delegate(TAC.Context context)
			{
				ScriptActor.Open(context.GetVar("target").ToString(), true);
			});
			Script.Register("hide", new Script.Params
			{
				{
					"target",
					null
				}
			}, delegate(TAC.Context context)
			{
				ScriptActor.Hide(context.GetVar("target").ToString());
			});
			// Turns off the player's light, body and hair objects together.
			Script.Register("hidePlayer", new Script.Params
			{
				{
					"target",
					null
				}
			}, delegate(TAC.Context context)
			{
				LevelManager.instance.player.lightSource.gameObject.SetActive(false);
				LevelManager.instance.player.gameObject.SetActive(false);
				LevelManager.instance.player.hair.gameObject.SetActive(false);
			});
			Script.Register("show", new Script.Params
			{
				{
					"target",
					null
				}
			}, delegate(TAC.Context context)
			{
				ScriptActor.Show(context.GetVar("target").ToString());
			});
			Script.Register("disappear", new Script.Params
			{
				{
					"target",
					null
				}
			}, delegate(TAC.Context context)
			{
				ScriptActor.Disappear(context.GetVar("target").ToString());
			});
			Script.Register("rumble", new Script.Params
			{
				{
					"amount",
					null
				}
			}, delegate(TAC.Context context)
			{
				float amount = context.GetVar("amount").FloatValue();
				CameraManager.instance.Rumble(0f, amount);
			});
			// Stores a lasting rumble value on the camera, unlike rumble, which calls Rumble once.
			Script.Register("rumbleConstant", new Script.Params
			{
				{
					"amount",
					null
				}
			}, delegate(TAC.Context context)
			{
				float rumbleConstant = context.GetVar("amount").FloatValue();
				CameraManager.instance.rumbleConstant = rumbleConstant;
			});
			Script.Register("rumble", new Script.Params
			{
				{
					"amount",
					null
				}
			}, delegate(TAC.Context context)
			{
				float amount = context.GetVar("amount").FloatValue();
				CameraManager.instance.Rumble(0f, amount);
			});
			Script.Register("showLargeSandWorm", delegate(TAC.Context context, Script.IntrinsicCallback callback)
			{
				LargeSandworm.instance.Show(callback);
			});
			Script.Register("bomberEnter", delegate(TAC.Context context, Script.IntrinsicCallback callback)
			{
				Bomber.instance.Show(callback);
			});
			// Saves the current level as the resume point and commits the gems. Clearing
			// EnterScriptCompleted means a later LoadLevel of this level will not turn skipping on
			// for its script.
			Script.Register("checkpoint", delegate(TAC.Context context)
			{
				State.Current.SetLevel(LevelManager.instance.chapterIndex, LevelManager.instance.levelIndex);
				LevelManager.instance.SaveGems();
				State.Current.EnterScriptCompleted = false;
			});
			Script.Register("catMoveDownstairs", delegate(TAC.Context context)
			{
				ScriptActor.actors["cat"].GetComponent<CatController>().MoveDownstairs();
			});
			Script.Register("moveTo", new Script.Params
			{
				{
					"name",
					null
				},
				{
					"x",
					null
				},
				{
					"y",
					null
				}
			}, delegate(TAC.Context context, Script.IntrinsicCallback callback)
			{
				string key = context.GetVar("name").ToString();
				int x = context.GetVar("x").IntValue();
				int y = context.GetVar("y").IntValue();
				ScriptActor.actors[key].MoveTo(new Vector2Int(x, y), callback);
			});
			// Only the first entity whose entityData.name matches is disabled, and a name with no
			// match does nothing. enableTrigger follows the same rule.
			Script.Register("disableTrigger", new Script.Params
			{
				{
					"name",
					null
				}
			}, delegate(TAC.Context context)
			{
				string triggerName = context.GetVar("name").ToString();
				for (int i = 0; i < LevelManager.instance.entities.Count; i++)
				{
					EntityBase entityBase = LevelManager.instance.entities[i];
					if (entityBase.entityData.name == triggerName)
					{
						entityBase.gameObject.SetActive(false);
						break;
					}
				}
			});
			Script.Register("enableTrigger", new Script.Params
			{
				{
					"name",
					null
				}
			}, delegate(TAC.Context context)
			{
				string triggerName = context.GetVar("name").ToString();
				for (int i = 0; i < LevelManager.instance.entities.Count; i++)
				{
					EntityBase entityBase = LevelManager.instance.entities[i];
					if (entityBase.entityData.name == triggerName)
					{
						entityBase.gameObject.SetActive(true);
						break;
					}
				}
			});
			// While skipping, it completes at once. Otherwise RepeatUntilTrue polls until the
			// player is grounded in the regular state or skipping starts. A Reload ends the
			// polling without calling back.
			Script.Register("waitForPlayerGrounded", delegate(TAC.Context context, Script.IntrinsicCallback callback)
			{
				int countCalled = LevelManager.instance.reloadCounter;
				if (LevelManager.instance.skippingScript)
				{
					callback(null);
				}
				else
				{
					DelayManager.RepeatUntilTrue(delegate
					{
						if (LevelManager.instance == null || LevelManager.instance.reloadCounter != countCalled)
						{
							return true;
						}
						Player player = LevelManager.instance.player;
						if ((player.state == player.states.regular && player.states.regular.grounded) || LevelManager.instance.skippingScript)
						{
							callback(null);
							return true;
						}
						return false;
					});
				}
			});
			// Completes when levelIndex changes, which Next does when it advances. At the last
			// level Next calls EndChapter without changing levelIndex, so this wait is not
			// answered there. A Reload ends the polling silently.
			Script.Register("waitForLevelEnd", delegate(TAC.Context context, Script.IntrinsicCallback callback)
			{
				int countCalled = LevelManager.instance.reloadCounter;
				int waitForLevelIndex = LevelManager.instance.levelIndex;
				DelayManager.RepeatUntilTrue(delegate
				{
					if (LevelManager.instance == null || LevelManager.instance.reloadCounter != countCalled)
					{
						return true;
					}
					if (LevelManager.instance.levelIndex != waitForLevelIndex)
					{
						callback(null);
						return true;
					}
					return false;
				});
			});
			// Same as waitForPlayerGrounded, but it also completes as soon as the player is
			// hanging or climbing.
			Script.Register("waitForPlayerGroundedOrHanging", delegate(TAC.Context context, Script.IntrinsicCallback callback)
			{
				int countCalled = LevelManager.instance.reloadCounter;
				if (LevelManager.instance.skippingScript)
				{
					callback(null);
				}
				else
				{
					DelayManager.RepeatUntilTrue(delegate
					{
						if (LevelManager.instance == null || LevelManager.instance.reloadCounter != countCalled)
						{
							return true;
						}
						Player player = LevelManager.instance.player;
						if ((player.state == player.states.regular && player.states.regular.grounded) || LevelManager.instance.skippingScript)
						{
							callback(null);
							return true;
						}
						if (player.state == player.states.hanging || player.state == player.states.climbing)
						{
							callback(null);
							return true;
						}
						return false;
					});
				}
			});
			Script.Register("acivateChapter2Ending", delegate(TAC.Context context, Script.IntrinsicCallback callback)
			{
				Chapter2Ending.instance.Show(delegate
				{
					callback(null);
				});
			});
			Script.Register("moveCatInPosition", delegate(TAC.Context context)
			{
				LevelManager.instance.MoveCatInPosition();
			});
			Script.Register("hideExit", delegate(TAC.Context context)
			{
				LevelManager.instance.goal.gameObject.SetActive(false);
			});
			Script.Register("hideLasersAndFallingBlocks", delegate(TAC.Context context)
			{
				for (int i = 0; i < LevelManager.instance.entities.Count; i++)
				{
					EntityBase entityBase = LevelManager.instance.entities[i];
					if (entityBase is LaserShooterNew || entityBase is FallingBlock)
					{
						entityBase.gameObject.SetActive(false);
					}
				}
			});
			Script.Register("showLasers", delegate(TAC.Context context)
			{
				if (!LevelManager.instance.skippingScript)
				{
					FmodSoundPlayer.cutsceneLaserAppear.start();
				}
				for (int i = 0; i < LevelManager.instance.entities.Count; i++)
				{
					EntityBase entityBase = LevelManager.instance.entities[i];
					if (entityBase is LaserShooterNew)
					{
						entityBase.gameObject.SetActive(true);
					}
				}
			});
			// Reactivates each falling block at zero scale.
			Script.Register("showFallingBlocks", delegate(TAC.Context context)
			{
				if (!LevelManager.instance.skippingScript)
				{
					FmodSoundPlayer.cutsceneBlockAppear.start();
				}
				for (int i = 0; i < LevelManager.instance.entities.Count; i++)
				{
					EntityBase entityBase = LevelManager.instance.entities[i];
					if (entityBase is FallingBlock)
					{
						entityBase.gameObject.SetActive(true);
						entityBase.transform.localScale = Vector3.zero;
					}
				}
			});
			// zoom only turns zooming on. zoomImmediate also sets zoom to 2 straight away.
			Script.Register("zoom", delegate(TAC.Context context)
			{
				CameraManager.instance.zooming = true;
			});
			Script.Register("zoomImmediate", delegate(TAC.Context context)
			{
				CameraManager.instance.zooming = true;
				CameraManager.instance.zoom = 2f;
			});
			Script.Register("hug", delegate(TAC.Context context, Script.IntrinsicCallback callback)
			{
				Hug.instance.Show(delegate
				{
					callback?.Invoke(null);
				});
			});
			// target sets only the follow target. targetImmediate also moves pos and the camera
			// transform there at z -10.
			Script.Register("target", new Script.Params
			{
				{
					"x",
					null
				},
				{
					"y",
					null
				}
			}, delegate(TAC.Context context)
			{
				CameraManager.instance.follow = true;
				float x = context.GetVar("x").FloatValue();
				float y = context.GetVar("y").FloatValue();
				CameraManager.instance.target = new Vector2(x, y);
			});
			Script.Register("targetImmediate", new Script.Params
			{
				{
					"x",
					null
				},
				{
					"y",
					null
				}
			}, delegate(TAC.Context context)
			{
				CameraManager.instance.follow = true;
				float x = context.GetVar("x").FloatValue();
				float y = context.GetVar("y").FloatValue();
				CameraManager.instance.target = new Vector2(x, y);
				CameraManager.instance.pos = (CameraManager.instance.transform.position = new Vector3(x, y, -10f));
			});
			// When skipping, the camera snaps to a fixed rest position at zoom 1. Otherwise only
			// follow and zooming are turned off, and the camera is left where it is.
			Script.Register("resetCamera", delegate(TAC.Context context)
			{
				CameraManager.instance.follow = false;
				CameraManager.instance.zooming = false;
				if (LevelManager.instance.skippingScript)
				{
					CameraManager.instance.pos = (CameraManager.instance.transform.position = new Vector3(3.12f, 1.76f, -10f));
					CameraManager.instance.zoom = 1f;
				}
			});
			Script.Register("themeTransitionImmediate", delegate(TAC.Context context)
			{
				ThemeManager.instance.CompleteTransition();
			});
			Script.Register("hideCatLight", delegate(TAC.Context context)
			{
				LevelManager.instance.cat.lightSource.gameObject.SetActive(false);
			});
			Script.Register("reviveHead", delegate(TAC.Context context)
			{
				HeadBoss.instance.Revive();
			});
		}

		/// <summary>
		/// Places the cat at the fixed point (7.5, 2) scaled by UnitsInAPixel, minus the same
		/// (0.08, 0.08) offset LoadLevel applies to the cat.
		/// </summary>
		private void MoveCatInPosition()
		{
			this.cat.gameObject.SetActive(true);
			this.cat.SetAnim("Idle");
			this.cat.body.position = new Vector2(7.5f, 2f) * PixelGrid.UnitsInAPixel - new Vector2(0.08f, 0.08f);
		}

		/// <summary>
		/// In easy mode it returns before Clear, so the list keeps its ids until Reload empties it.
		/// Otherwise each gem is added to each of the three State collections where it is missing.
		/// </summary>
		private void SaveGems()
		{
			if (State.Current.EasyMode)
			{
				return;
			}
			bool newPersistentGem = false;
			for (int i = 0; i < this.gems.Count; i++)
			{
				string gem = this.gems[i];
				if (!State.Current.gems.Contains(gem))
				{
					State.Current.gems.Add(gem);
				}
				if (!State.Current.chapter.gems.Contains(gem))
				{
					State.Current.chapter.gems.Add(gem);
				}
				if (!State.Current.chapter.gemsPersistent.Contains(gem))
				{
					State.Current.chapter.gemsPersistent.Add(gem);
					// Only additions to gemsPersistent count as new. A gem already collected in an
					// earlier run updates the other sets but triggers no toast, counter change or
					// achievement check.
					newPersistentGem = true;
				}
			}
			if (newPersistentGem)
			{
				// Example: a chapter with 10 gems, completed once before, with 9 already
				// persistent. Saving the tenth makes the count equal 10, so the Hard Mode toast
				// appears.
				if (State.Current.chapter.timesCompleted > 0 && State.Current.chapter.gemsPersistent.Count == LevelData.chapters[State.Current.ChapterIndex].gems.Count)
				{
					Toast.Show(Translator.Translate(Translator.Group.UI, "hardmode_unlocked_badge", "Hard Mode Unlocked!", null, null));
				}
				// Incremented once per call that adds any new persistent gem. Three new gems saved
				// together add 1.
				State.Current.chapter.newCollectibles++;
				AchievementManager.CheckAchievements(State.Current, this.chapterIndex, true);
			}
			// The collection widget shows whenever the level had gems, even if none were new.
			if (this.gems.Count > 0)
			{
				CubeCollectionWidget.instance.Show();
			}
			this.gems.Clear();
		}

		/// <summary>
		/// Grows the box by dist on every side and calls Impact(strength) on each entity whose box
		/// overlaps it. Example: left 10 and right 20 with dist 5 becomes 5..25. An entity that
		/// owns box and is in entities is hit too.
		/// </summary>
		internal void Boom(Box box, int dist, int strength = 1)
		{
			BoundingBox boundingBox = box.boundingBox;
			boundingBox.left -= dist;
			boundingBox.right += dist;
			boundingBox.bottom -= dist;
			boundingBox.top += dist;
			for (int i = 0; i < this.entities.Count; i++)
			{
				EntityBase entityBase = this.entities[i];
				if (entityBase.box != null)
				{
					BoundingBox boundingBox2 = entityBase.box.boundingBox;
					if (boundingBox.Overlaps(boundingBox2))
					{
						entityBase.Impact(strength);
					}
				}
			}
		}

		/// <summary>
		/// Physics is stepped manually and captureFramerate fixes game time at 1/60 s per frame.
		/// State must be selected, slot 0 if there is none, before CheckAccessibility and
		/// SetSplitInfo read State.Current.
		/// </summary>
		private void Awake()
		{
			this.firstFrameBlocker.gameObject.SetActive(true);
			Physics2D.autoSimulation = false;
			Transition.instance = this.transition;
			Time.captureFramerate = 60;
			Time.timeScale = 1f;
			InputManager.instance.Reset();
			Utilities.frameCount = 0;
			UserSettings.Init();
			if (State.Current == null)
			{
				State.SelectState(0);
			}
			else
			{
				State.Current.ResetBufer();
			}
			LevelManager.CheckAccessibility();
			LevelManager.SetSplitInfo(-1);
			for (int i = 0; i < this.tileAssets.Count; i++)
			{
				TileAsset tileAsset = this.tileAssets[i];
				this.tileAssetLookup.Add(tileAsset.name, tileAsset);
			}
			// Removed again in OnDestroy, so a destroyed manager is not left in the event's list.
			SwitchUtils.FocusChanged += this.SwitchUtils_FocusChanged;
		}

		/// <summary>
		/// Pauses or resumes without playing the pause-menu sound.
		/// </summary>
		private void SteamScript_OnShowOverlay(bool paused)
		{
			this.Setpaused(paused, false);
		}

		/// <summary>
		/// These looped sounds can outlast the scene, so they are stopped here as they are in
		/// Reload.
		/// </summary>
		private void OnDestroy()
		{
			SwitchUtils.FocusChanged -= this.SwitchUtils_FocusChanged;
			FmodSoundPlayer.mineBossRumble.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			FmodSoundPlayer.josieSnoring.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			FmodSoundPlayer.dadSnoring.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			FmodSoundPlayer.appleBite.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			this.StopGlassSound();
		}

		/// <summary>
		/// Passes the inverse of focus, so losing focus reaches OnApplicationPause with true and
		/// regaining it with false.
		/// </summary>
		private void SwitchUtils_FocusChanged(bool focused)
		{
			this.OnApplicationPause(!focused);
		}

		/// <summary>
		/// A negative levelIndex means the level stored in State.Current is reported instead.
		/// </summary>
		private static void SetSplitInfo(int levelIndex = -1)
		{
			SplitInfo.instance.chapter = State.Current.ChapterIndex;
			SplitInfo.instance.level = ((levelIndex >= 0) ? levelIndex : State.Current.LevelIndex);
			SplitInfo.instance.mode = SplitInfo.Mode.Game;
		}

		/// <summary>
		/// Pools, the instance and the entity pools are set up before the grid and LoadLevel, which
		/// all depend on them. The 1000 pooled tiles get their surfaces created up front, not on
		/// first use.
		/// </summary>
		private void Start()
		{
			Teleporter.counter = 0;
			// Miniscript source in which each line is a say call with a speaker and a dialogue
			// key.
			this.deathScript1 = new Script(string.Concat(new string[]
			{
				"\n",
				"\t\t\t\tsay \"",
				"miremex",
				"\", \"",
				"that_was_weird",
				"\"\n",
				"\t\t\t\tsay \"",
				"miremex",
				"\", \"",
				"i_thought_i_died",
				"\"\n",
				"\t\t\t\tsay \"",
				"boomer",
				"\", \"",
				"youre_doing_great_honey",
				"\"\n",
				"\t\t\t"
			}));
			this.deathScript2 = new Script(string.Concat(new string[]
			{
				"\n",
				"\t\t\t\tsay \"",
				"miremex",
				"\", \"",
				"whose_blood_is_this_on_the_walls",
				"\"\n",
				"\t\t\t\tsay \"",
				"boomer",
				"\", \"",
				"nothing_to_worry_about",
				"\"\n",
				"\t\t\t"
			}));
			// Copied from State. If the level index is past the end of the chapter it is clamped
			// to the last level, but State itself keeps the old index.
			this.chapterIndex = State.Current.ChapterIndex;
			this.levelIndex = State.Current.LevelIndex;
			this.tilePool.Init(1000);
			foreach (TileRenderer tileRenderer in this.tilePool.pool)
			{
				tileRenderer.CreateSurfaces();
			}
			this.spikePool.Init(200);
			this.bulletPoolH.Init(10);
			this.bulletPoolV.Init(10);
			this.explosiveBulletPool.Init(3);
			this.bulletImpactPool.Init(20);
			this.explosionPool.Init(50);
			this.blastRadiusPool.Init(50);
			this.orbPool.Init(5);
			Application.runInBackground = UserSettings.runInBackground;
			LevelManager.instance = this;
			Shader.WarmupAllShaders();
			this.InitializeEntityPools();
			this.grid = new TileRenderer[LevelManager.mapWidth, LevelManager.mapHeight];
			if (this.levelIndex >= LevelData.chapters[this.chapterIndex].mode.levels.Count)
			{
				this.levelIndex = LevelData.chapters[this.chapterIndex].mode.levels.Count - 1;
			}
			// In chapter 0, levels 0 to 5 keep whatever dash setting the buffer has. From level 6
			// on, or in a later chapter, dash is forced on.
			if (this.level.chapterIndex > 0 || this.levelIndex > 5)
			{
				State.Current.buffer.dashEnabled = true;
			}
			this.LoadLevel(this.level, false);
			LevelManager.CheckAccessibility();
			// Called once by hand so the cat picks up its load position before the first frame.
			this.cat.Update();
			State.Current.chapter.inProgress = true;
			TransitionUtility.Init();
			FogManager.Init();
			FogManager.instance.Show(this.level);
			PauseMenuLevelSelect.instance.Setup(this.chapterIndex, this.levelIndex);
			// Requests each sector from -5..15 by -5..13 once, which is 21×19 = 399 calls, during
			// Start.
			for (int i = -5; i <= 15; i++)
			{
				for (int j = -5; j <= 13; j++)
				{
					TELMEVIO.Environment.defaultInstance.GetSector(i, j);
				}
			}
		}

		/// <summary>
		/// Any of the six assist flags marks the chapter as having used accessibility. The mark is
		/// never cleared here.
		/// </summary>
		private static void CheckAccessibility()
		{
			if (State.Current.invincibility)
			{
				State.Current.chapter.UsedAccessibility = true;
			}
			if (State.Current.infiniteDashes)
			{
				State.Current.chapter.UsedAccessibility = true;
			}
			if (State.Current.infiniteJumps)
			{
				State.Current.chapter.UsedAccessibility = true;
			}
			if (State.Current.breakGlassByTouching)
			{
				State.Current.chapter.UsedAccessibility = true;
			}
			if (State.Current.higherJumps)
			{
				State.Current.chapter.UsedAccessibility = true;
			}
			if (State.Current.higherDoubleJumps)
			{
				State.Current.chapter.UsedAccessibility = true;
			}
		}

		/// <summary>
		/// Every EntityBase under this object, including inactive ones, becomes a pool template. A
		/// pool is registered only if the project has an entity with the template's name, and a
		/// repeated name makes Add throw.
		/// </summary>
		private void InitializeEntityPools()
		{
			foreach (EntityBase entityBase in base.GetComponentsInChildren<EntityBase>(true))
			{
				EntityPool entityPool = new EntityPool
				{
					template = entityBase
				};
				Entity entityByName = LevelData.project.GetEntityByName(entityBase.name);
				if (entityByName != null)
				{
					this.entityPools.Add(entityByName, entityPool);
				}
				// An empty poolInChapters list means the pool is used in every chapter. A poolSize
				// of 0 means 5, and pools for other chapters start empty, so SpawnEntity prepares
				// their entities on demand.
				if (entityBase.poolInChapters.Count == 0 || entityBase.poolInChapters.Contains(this.chapterIndex))
				{
					entityPool.Init((entityBase.poolSize == 0) ? 5 : entityBase.poolSize);
					for (int j = 0; j < entityPool.pool.Count; j++)
					{
						entityPool.pool[j].Prepare();
					}
				}
				else
				{
					entityPool.Init(0);
				}
			}
		}

		/// <summary>
		/// Expects an empty grid and entity list, as after Start or the clearing in Reload.
		/// </summary>
		private void LoadLevel(Level level, bool showDeathScripts)
		{
			this.firstLevelSinceLoad = true;
			this.cycleLength = level.cycleLength;
			// Example: cycleLength 2 and offset -3. In C#, -3 % 2 is -1, and the loop adds 2 to
			// give 1. A cycle length of 0 or less is raised to 0.5.
			this.cycleLength = Mathf.Max(this.cycleLength, 0.5f);
			this.cycleTimer = level.cycleOffset % this.cycleLength;
			while (this.cycleTimer < 0f)
			{
				this.cycleTimer += this.cycleLength;
			}
			this.immediateLasers = level.immediateLasers;
			this.goal.gameObject.SetActive(false);
			for (int i = 0; i < level.layers.Count; i++)
			{
				Level.Layer layer = level.layers[i];
				for (int j = 0; j < layer.tiles.Count; j++)
				{
					Level.Tile tileData = layer.tiles[j];
					TileRenderer tileRenderer = this.SpawnTile(tileData, TileRenderer.TransitionMode.Immediate, null, Camera.main.transform.position);
					this.grid[tileData.position.x, tileData.position.y] = tileRenderer;
				}
				// Only the first Entrance in each layer places the player. Any direction other
				// than "Left", including a missing one, faces right, and the player crouches if
				// the spawn body overlaps something.
				for (int k = 0; k < layer.entities.Count; k++)
				{
					Level.Entity entity = layer.entities[k];
					if (entity.entityName == "Entrance")
					{
						string direction = entity.GetProperty<string>("Direction");
						this.player.body.position = entity.position * PixelGrid.UnitsInAPixel + new Vector2(-0.08f, -0.39999998f);
						this.player.body.delta = default(Vector2Int);
						if (direction == "Left")
						{
							this.player.direction = -1;
						}
						else
						{
							this.player.direction = 1;
						}
						this.player.ResetHair();
						if (this.player.body.Overlaps(this.results, null))
						{
							this.player.Crouch();
						}
						break;
					}
				}
				// A second pass, so goal and cat placement cannot interfere with the entrance
				// placement. With several Exits, the last one found sets the goal, and Entrance
				// entities are never spawned as pool entities.
				for (int l = 0; l < layer.entities.Count; l++)
				{
					Level.Entity entity = layer.entities[l];
					if (entity.entityName == "Exit")
					{
						this.goal.gameObject.SetActive(true);
						this.goal.entityData = entity;
						this.goal.sprite.enabled = true;
						this.goal.trigger.enabled = true;
						this.goal.trigger.position = entity.position * PixelGrid.UnitsInAPixel - new Vector2(0.08f, 0.08f);
					}
					else if (entity.entityName == "Cat")
					{
						this.cat.gameObject.SetActive(true);
						this.cat.SetAnim(entity.animation);
						this.cat.body.position = entity.position * PixelGrid.UnitsInAPixel - new Vector2(0.08f, 0.08f);
						// An exact float comparison against one specific height, which then moves
						// the cat to a fixed lower y.
						if (this.cat.body.position.y == 1.68f)
						{
							this.cat.body.position = new Vector2(this.cat.body.position.x, 1.63f);
						}
					}
					else if (entity.entityName != "Entrance")
					{
						this.SpawnEntity(entity, Vector2.zero, true);
					}
				}
			}
			// Runs only after every entity is spawned, so each child can find its parent in
			// entities.
			this.SetEntityRelations();
			this.cat.targetPos = this.cat.body.position;
			// Centres the camera on the map. A 40×23 map gives (19.5, 11) multiplied by
			// UnitsInAPixel.
			Vector3 cameraPosition = new Vector3(level.map.Width - 1, level.map.Height - 1) / 2f * PixelGrid.UnitsInAPixel;
			cameraPosition.z = -10f;
			CameraManager.instance.pos = cameraPosition;
			CameraManager.instance.Position();
			// Death scripts need the enter script done or absent, the level's showDeathScripts
			// flag, chapter 0, and a caller passing showDeathScripts=true, as Reload(true) does.
			bool canShowDeathScript = false;
			// An enter script that was already completed is replayed in skipping mode.
			if (State.Current.EnterScriptCompleted && level.script != null)
			{
				this.skippingScript = true;
			}
			if (State.Current.EnterScriptCompleted || level.script == null)
			{
				canShowDeathScript = true;
			}
			if (!level.showDeathScripts)
			{
				canShowDeathScript = false;
			}
			if (level.chapterIndex >= 1)
			{
				canShowDeathScript = false;
			}
			this.UpdateBoomer();
			// EnterScriptCompleted is set only if the player is alive when the script ends, so a
			// death during the script makes it play again after the reload.
			this.ExecuteScript(level.script, delegate
			{
				if (level.script != null)
				{
					if (this.player.state != this.player.states.death)
					{
						State.Current.EnterScriptCompleted = true;
					}
					this.skippingScript = false;
				}
				if (canShowDeathScript && showDeathScripts)
				{
					// deathScript1 plays once after the first death and returns. deathScript2
					// therefore needs script 1 already shown, at least 15 deaths and more than 3
					// blood splatters, and each plays once per State.
					if (State.Current.chapter.deaths > 0 && !State.Current.deathScript1Shown)
					{
						this.skippingScript = false;
						this.ExecuteScript(this.deathScript1, null);
						State.Current.deathScript1Shown = true;
						return;
					}
					if (State.Current.chapter.deaths >= 15 && !State.Current.deathScript2Shown && State.Current.bloodSplatters.Count > 3)
					{
						this.skippingScript = false;
						this.ExecuteScript(this.deathScript2, null);
						State.Current.deathScript2Shown = true;
					}
				}
			});
			this.UpdateBG();
			this.UpdateMusic(level.music, level.musicSection);
			SpecialEffectManager.instance.ActivateEffect((int)level.effect);
		}

		private void UpdateMusic(Level.Music music, Level.Section musicSection)
		{
			FModMusicPlayer.Init();
			FModMusicPlayer.PlaySong((int)music, (int)musicSection);
		}

		public void UpdateBG()
		{
			this.bg.SetBackground(this.level.theme);
		}

		private void UpdateBoomer()
		{
			this.boomer.SetMode(this.level.boomerMode);
		}

		/// <summary>
		/// For every parented entity, SetParent is called with each entity whose data matches the
		/// parent data. An entity whose parent is not found gets no SetParent call and is not a
		/// root. InitCompleted runs on all entities only after parenting is finished.
		/// </summary>
		internal void SetEntityRelations()
		{
			this.rootEntities.Clear();
			for (int i = 0; i < this.entities.Count; i++)
			{
				EntityBase entityBase = this.entities[i];
				if (entityBase.entityData.parent != null)
				{
					for (int j = 0; j < this.entities.Count; j++)
					{
						EntityBase possibleParent = this.entities[j];
						if (possibleParent.entityData == entityBase.entityData.parent)
						{
							entityBase.SetParent(possibleParent);
						}
					}
				}
				else
				{
					entityBase.SetParent(null);
					if (entityBase.updateFirst)
					{
						this.rootEntities.Insert(0, entityBase);
					}
					else
					{
						this.rootEntities.Add(entityBase);
					}
				}
			}
			for (int k = 0; k < this.entities.Count; k++)
			{
				this.entities[k].InitCompleted();
			}
		}

		/// <summary>
		/// The glass-sound countdown runs before the pause check, so it still ends while paused.
		/// Paused frames and credits frames skip the frame counter, the entity updates and quick
		/// restart.
		/// </summary>
		private void Update()
		{
			if (this.glassSoundTimer > 0)
			{
				this.glassSoundTimer--;
				if (this.glassSoundTimer <= 0)
				{
					this.StopGlassSound();
				}
				else
				{
					this.PlayGlassSound();
				}
			}
			LaserShooterNew.CheckSound();
			UserSettings.CheckVSync();
			if (this.paused)
			{
				return;
			}
			if (Credits.instance.visible)
			{
				return;
			}
			Utilities.frameCount++;
			this.cycleTimer += Utilities.deltaTime;
			for (int i = 0; i < this.rootEntities.Count; i++)
			{
				this.rootEntities[i].HandleUpdate(Vector2Int.zero);
			}
			if (MenuManager.DEVBUILD || Application.isEditor)
			{
				if (Input.GetKeyDown(KeyCode.Tab))
				{
					this.RollCredits();
				}
			}
			this.electricityStartedThisFrame = false;
			// If the player is inactive, the level reloads with death scripts. With a restart
			// point set, a running death sequence has its coroutines stopped before the
			// level-select jump, so it does not also reload.
			if (InputManager.instance.inputs[InputAsset.Input.Type.QuickRestart].pressedThisFrame)
			{
				if (this.quickRestartPoint == -1)
				{
					if (this.player.isActiveAndEnabled)
					{
						this.player.Die(PlatformActor.DeathMode.Normal, true);
					}
					else
					{
						this.Reload(true);
					}
				}
				else
				{
					if (this.player.state == this.player.states.death)
					{
						this.player.StopAllCoroutines();
					}
					PauseMenuLevelSelect.instance.cursorAt = this.quickRestartPoint;
					PauseMenuLevelSelect.instance.SelectLevel(true);
				}
			}
		}

		/// <summary>
		/// Update returns early while the credits are visible, and time is frozen.
		/// </summary>
		public void RollCredits()
		{
			FModMusicPlayer.Stop();
			Time.timeScale = 0f;
			this.player.enabled = false;
			Credits.instance.Show();
		}

		private void PlayGlassSound()
		{
			if (this.glassSoundPlaying)
			{
				return;
			}
			FmodSoundPlayer.shatterLoop.start();
			this.glassSoundPlaying = true;
		}

		private void StopGlassSound()
		{
			if (!this.glassSoundPlaying)
			{
				return;
			}
			FmodSoundPlayer.shatterLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			this.glassSoundPlaying = false;
		}

		/// <summary>
		/// The setter only assigns when the value changes, which ends in the same state as a plain
		/// assignment.
		/// </summary>
		public bool skippingScript
		{
			get
			{
				return this._skippingScript;
			}
			set
			{
				if (this._skippingScript != value)
				{
					this._skippingScript = value;
				}
			}
		}

		/// <summary>
		/// Read from LevelData on every access using the current indices, so it follows levelIndex
		/// as soon as it changes. An index out of range throws.
		/// </summary>
		internal Level level
		{
			get
			{
				return LevelData.chapters[this.chapterIndex].mode.levels[this.levelIndex];
			}
		}

		/// <summary>
		/// Derived on each read rather than stored. Setpaused affects it only through the pause
		/// menu's visibility.
		/// </summary>
		public bool paused
		{
			get
			{
				return PauseMenu.instance.visible || this.chapterCompleted || ModalPopup.activePopup != null;
			}
		}

		/// <summary>
		/// The sandworm volume and the glass-sound stop are applied before the guards, so they
		/// happen even when a guard returns early. Pausing saves State to disk, and timeScale flips
		/// between 0 and 1.
		/// </summary>
		public void Setpaused(bool value, bool playSound)
		{
			FmodSoundPlayer.sandwormLoop.setVolume((!value) ? 1 : 0);
			if (!value)
			{
				this.StopGlassSound();
			}
			if (ModalPopup.activePopup != null)
			{
				return;
			}
			if (this.player.state == this.player.states.death && value)
			{
				return;
			}
			if (Transition.instance.visible)
			{
				return;
			}
			if (FlashTransition.instance.visible)
			{
				return;
			}
			if (this.exiting)
			{
				return;
			}
			if (Application.isEditor)
			{
				Debug.Log("Paused:: " + value);
			}
			if (value)
			{
				State.Current.SaveToDisk();
			}
			FmodSoundPlayer.laser.setVolume((!value) ? 1 : 0);
			SplitInfo.instance.mode = ((!value) ? SplitInfo.Mode.Game : SplitInfo.Mode.Paused);
			InputRecorder.instance.TogglePause(value);
			PauseMenu.instance.Toggle(value, playSound);
			Time.timeScale = (!value) ? 1 : 0;
		}

		/// <summary>
		/// Rebuilds the level that State.Current.LevelIndex points to. StopAllCoroutines ends any
		/// script or chapter-complete coroutine, and the reloadCounter increment below makes
		/// pending delay and poll callbacks drop themselves.
		/// </summary>
		internal void Reload(bool showDeathScripts)
		{
			base.StopAllCoroutines();
			FmodSoundPlayer.mineBossRumble.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			FmodSoundPlayer.josieSnoring.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			FmodSoundPlayer.dadSnoring.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			FmodSoundPlayer.appleBite.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			Teleporter.counter = 0;
			Chapter2Ending.instance.gameObject.SetActive(false);
			FmodSoundPlayer.laser.setVolume(1f);
			this.backSorting.enabled = false;
			this.clusterSorting.enabled = false;
			SkipWidget.Hide();
			// Setting this to false also lifts the pause that a completed chapter caused.
			this.chapterCompleted = false;
			State.Current.chapter.inProgress = true;
			this.firstLevelSinceLoad = true;
			this.chapterIndex = State.Current.ChapterIndex;
			this.levelIndex = State.Current.LevelIndex;
			CameraManager.instance.Reset();
			GameTimer.instance.ResetTimers();
			State.Current.buffer.dashEnabled = true;
			this.gems.Clear();
			// Return(TileRenderer) removes the tile from both lists, so index 0 is processed again
			// after each removal until the list is empty.
			for (int i = 0; i < this.returningTiles.Count; i++)
			{
				this.Return(this.returningTiles[i]);
				i--;
			}
			this.returningTiles.Clear();
			for (int j = 0; j < this.tiles.Count; j++)
			{
				this.Return(this.tiles[j]);
				j--;
			}
			this.tiles.Clear();
			for (int k = 0; k < LevelManager.mapWidth; k++)
			{
				for (int l = 0; l < LevelManager.mapHeight; l++)
				{
					this.grid[k, l] = null;
				}
			}
			// This loop relies on EntityBase.Return shrinking entities. Otherwise it would process
			// index 0 forever.
			for (int m = 0; m < this.entities.Count; m++)
			{
				this.entities[m].Return();
				m--;
			}
			// Takes each effect from the end of its static list, returns it to its pool, then
			// removes it, until the list is empty.
			while (Explosion.explosions.Count > 0)
			{
				Explosion explosion = Explosion.explosions[Explosion.explosions.Count - 1];
				this.explosionPool.Return(explosion, true);
				Explosion.explosions.Remove(explosion);
			}
			while (BulletImpact.impacts.Count > 0)
			{
				BulletImpact bulletImpact = BulletImpact.impacts[BulletImpact.impacts.Count - 1];
				this.bulletImpactPool.Return(bulletImpact, true);
				BulletImpact.impacts.Remove(bulletImpact);
			}
			while (Bullet.bullets.Count > 0)
			{
				Bullet bullet = Bullet.bullets[Bullet.bullets.Count - 1];
				bullet.Return();
				Bullet.bullets.Remove(bullet);
			}
			this.reloadCounter++;
			this.executingScript = false;
			ImpactManager.instance.Reset();
			Dialog.instance.gameObject.SetActive(false);
			BotDialog.instance.gameObject.SetActive(false);
			Censor.instance.Deactivate();
			DashInstructions.instance.Hide();
			DashInstructions.instance.hasShown = false;
			// Done after reloadCounter changes, so callbacks from the old scripts are ignored
			// before the level script starts again.
			Script.CleanUpAllScripts();
			this.entities.Clear();
			this.debrisBurst.Clear();
			this.debrisLoop.Clear();
			this.debrisLoop.gameObject.SetActive(false);
			MultiSpriteTrail.instance.Reset();
			this.player.Reset();
			this.cat.Reset();
			State.Current.ResetBufer();
			// ResetBufer above replaces the buffer, so the dash rule from Start is applied again
			// here.
			if (this.level.chapterIndex > 0 || this.levelIndex > 5)
			{
				State.Current.buffer.dashEnabled = true;
			}
			BloodManager.instance.Reset();
			InputRecorder.instance.Reset();
			FogManager.instance.Reset();
			FogManager.instance.Show(this.level);
			this.LoadLevel(this.level, showDeathScripts);
			this.player.hair.Reset();
			LevelManager.CheckAccessibility();
			// Saved after loading, so the reset level state is written to disk.
			State.Current.SaveToDisk();
			PauseMenuLevelSelect.instance.Setup(this.chapterIndex, this.levelIndex);
			LevelManager.SetSplitInfo(-1);
			GC.Collect();
			this.clusterSorting.enabled = true;
			this.backSorting.enabled = true;
			this.forceRenderRate.Reset();
			InputManager.instance.GameReload();
			LevelManager.instance.exiting = false;
		}

		/// <summary>
		/// Does nothing once the player is in the death state. On the last level it calls
		/// EndChapter. With reload=true, Reload loads State's level, so reload without checkpoint
		/// goes back to the saved level.
		/// </summary>
		internal void Next(bool checkpoint = true, bool reload = false)
		{
			Teleporter.counter = 0;
			this.backSorting.enabled = false;
			this.clusterSorting.enabled = false;
			if (this.player.state == this.player.states.death)
			{
				return;
			}
			this.firstLevelSinceLoad = false;
			if (this.levelIndex + 1 >= LevelData.chapters[this.chapterIndex].mode.levels.Count)
			{
				this.EndChapter();
				return;
			}
			Level previousLevel = this.level;
			this.levelIndex++;
			if (checkpoint)
			{
				State.Current.SetLevel(this.chapterIndex, this.levelIndex);
			}
			this.SaveGems();
			// Recomputed here because a normal transition does not go through LoadLevel. Example:
			// offset -3 with length 2 gives 1.
			this.cycleLength = this.level.cycleLength;
			this.cycleLength = Mathf.Max(this.cycleLength, 0.5f);
			this.cycleTimer = this.level.cycleOffset % this.cycleLength;
			while (this.cycleTimer < 0f)
			{
				this.cycleTimer += this.cycleLength;
			}
			this.immediateLasers = this.level.immediateLasers;
			if (reload)
			{
				this.Reload(false);
			}
			else
			{
				// Example: a player 0.3 from the goal uses the goal position as the transition
				// origin, while a player farther than 0.64 uses their own position.
				if (Vector2.Distance(this.goal.transform.position, this.player.transform.position) > 0.64f)
				{
					TransitionUtility.CalculateTileTransitions(previousLevel, this.level, this.tiles, this.player.transform.position);
					TransitionUtility.CalculateEntityTransitions(this.level, this.player.transform.position);
				}
				else
				{
					TransitionUtility.CalculateTileTransitions(previousLevel, this.level, this.tiles, this.goal.transform.position);
					TransitionUtility.CalculateEntityTransitions(this.level, this.goal.transform.position);
				}
				FmodSoundPlayer.transition.start();
				PauseMenuLevelSelect.instance.Setup(this.chapterIndex, this.levelIndex);
			}
			this.player.states.regular.doubleJumped = false;
			this.player.states.regular.dashDelay = 0f;
			// A script that is still running keeps its skip state. Only when no script runs is
			// skipping cleared.
			if (!this.executingScript)
			{
				this.skippingScript = false;
			}
			// With reload=true, the level script is already started by LoadLevel inside Reload.
			if (!reload)
			{
				this.ExecuteScript(this.level.script, delegate
				{
					if (this.level.script != null)
					{
						if (this.player.state != this.player.states.death)
						{
							State.Current.EnterScriptCompleted = true;
						}
						this.skippingScript = false;
					}
				});
			}
			FogManager.instance.Show(this.level);
			this.UpdateBoomer();
			this.UpdateBG();
			this.UpdateMusic(this.level.music, this.level.musicSection);
			SpecialEffectManager.instance.ActivateEffect((int)this.level.effect);
			LevelManager.SetSplitInfo(this.levelIndex);
			this.backSorting.enabled = true;
			this.clusterSorting.enabled = true;
		}

		/// <summary>
		/// Statistics are read before CompleteChapter runs, so the completion screen gets the
		/// values as they stood at the end of the run. New bests count only if the chapter was
		/// completed before.
		/// </summary>
		private void EndChapter()
		{
			this.chapterCompleted = true;
			this.completionTime = State.Current.chapter.timer;
			this.completionDeaths = State.Current.chapter.deaths;
			bool skipped = State.Current.chapter.skippedAhead;
			int currentIndex = State.Current.ChapterIndex;
			bool isNewBestDeaths = State.Current.chapter.timesCompleted > 0 && State.Current.chapter.deaths < State.Current.chapter.fewestDeaths;
			bool isNewBestTime = State.Current.chapter.timesCompleted > 0 && State.Current.chapter.timer < State.Current.chapter.bestTime;
			int prevBestDeaths = State.Current.chapter.fewestDeaths;
			long prevBestTime = State.Current.chapter.bestTime;
			int newCollectibles = State.Current.chapter.newCollectibles;
			bool usedAccessibility = State.Current.chapter.UsedAccessibility;
			this.player.ResetBody();
			this.player.StandUp();
			this.player.SetState(this.player.states.regular);
			this.player.states.regular.velocity.x = 0f;
			this.player.states.regular.extraVelocity.x = 0f;
			this.player.states.regular.modifier = null;
			State.Current.CompleteChapter(State.Current.chapter);
			LevelData.Chapter chapter = LevelData.chapters[this.chapterIndex];
			// Only an ordinary chapter advances State's chapter index and unlocks the chapter
			// State then points to.
			if (chapter.hardModeFor == null && !chapter.needAllGems && !chapter.needsAllChapters && !chapter.lastRealChapter)
			{
				State.Current.ChapterIndex++;
				State.Current.chapter.unlocked = true;
			}
			this.goal.gameObject.SetActive(false);
			base.StartCoroutine(this.CoChapterComplete(currentIndex, isNewBestDeaths, isNewBestTime, prevBestDeaths, prevBestTime, skipped, usedAccessibility, newCollectibles));
		}

		/// <summary>
		/// Each unlock gets a modal alert, and the loop waits frames until it is dismissed, with a
		/// frame before and after. Then the chapter-complete screen is shown. A chapter with
		/// hardModeFor set is titled as Hard Mode, any other as Lost Levels.
		/// </summary>
		private IEnumerator CoChapterComplete(int currentIndex, bool isNewBestDeaths, bool isNewBestTime, int prevBestDeaths, long prevBestTime, bool skipped, bool usedAccessibility, int newCollectibles)
		{
			List<LevelData.Unlock> unlocks = LevelData.CheckUnlocks();
			for (int i = 0; i < unlocks.Count; i++)
			{
				yield return null;
				LevelData.Unlock unlock = unlocks[i];
				string title;
				if (unlock.chapter.hardModeFor != null)
				{
					title = Translator.Translate(Translator.Group.UI, "hard_mode_unlocked_title", "Hard Mode Unlocked", null, null);
				}
				else
				{
					title = Translator.Translate(Translator.Group.UI, "lost_levels_unlocked_title", "Lost Levels Unlocked", null, null);
				}
				string message = Translator.Translate(Translator.Group.UI, "u_unlocked_chapter", "You unlocked &0;", new List<string>
				{
					unlock.chapter.niceNameLong
				}, null);
				ButtonModal.Alert(title, message, unlock.cubes, unlock.cubesTotal, null);
				while (ButtonModal.instance.visible)
				{
					yield return null;
				}
				yield return null;
			}
			ChapterComplete.instance.Show(currentIndex, this.completionDeaths, this.completionTime, isNewBestDeaths, isNewBestTime, prevBestDeaths, prevBestTime, skipped, usedAccessibility, newCollectibles);
			yield break;
		}

		/// <summary>
		/// A null script calls onComplete synchronously, with no frame delay.
		/// </summary>
		public void ExecuteScript(Script script, Action onComplete = null)
		{
			if (script == null)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}
			base.StartCoroutine(this.CoExecuteScript(script, onComplete));
		}

		/// <summary>
		/// Waits until no other script is executing, then takes the slot. A script that stops
		/// inside Run skips the waiting loop, while one that runs on gets one extra frame after it
		/// stops.
		/// </summary>
		private IEnumerator CoExecuteScript(Script script, Action onComplete)
		{
			while (this.executingScript)
			{
				yield return null;
			}
			this.executingScript = true;
			SkipWidget.Show();
			Dialog.instance.hasShowThisScript = false;
			script.Run();
			if (script.running)
			{
				while (script.running)
				{
					yield return null;
				}
				yield return null;
			}
			SkipWidget.Hide();
			this.executingScript = false;
			this.skippingScript = false;
			if (onComplete != null)
			{
				onComplete();
			}
			yield break;
		}

		/// <summary>
		/// The tile's theme comes from the current level, so during Next the new level's theme
		/// applies. The caller stores the result in grid.
		/// </summary>
		internal TileRenderer SpawnTile(Level.Tile tileData, TileRenderer.TransitionMode mode, TileRenderer waitFor, Vector2 referencePosition)
		{
			TileRenderer tileRenderer = this.tilePool.Get(false);
			tileRenderer.transform.parent = base.transform;
			ThemeManager.Theme theme = ThemeManager.instance.GetTheme(this.level.theme);
			tileRenderer.Init(tileData, mode, waitFor, referencePosition, theme.tileShadows, theme.tileDecoration);
			tileRenderer.gameObject.SetActive(true);
			tileRenderer.transform.parent = this.tileContainer;
			tileRenderer.enabled = true;
			this.tiles.Add(tileRenderer);
			return tileRenderer;
		}

		/// <summary>
		/// Removes the tile from both tracking lists, hands it back to the pool, disables it and
		/// parks it at (-1000, -1000).
		/// </summary>
		internal void Return(TileRenderer tile)
		{
			this.returningTiles.Remove(tile);
			this.tilePool.Return(tile, false);
			this.tiles.Remove(tile);
			tile.body.enabled = false;
			tile.enabled = false;
			tile.RemoveSurfaces();
			tile.transform.position = new Vector3(-1000f, -1000f, 0f);
		}

		/// <summary>
		/// The pool is found through entityData.entity, and the dictionary indexer throws if that
		/// entity has no pool.
		/// </summary>
		internal void Return(EntityBase entity)
		{
			entity.SetParent(null);
			this.entityPools[entity.entityData.entity].Return(entity, true);
			this.entities.Remove(entity);
		}

		/// <summary>
		/// Re-runs the pool's Init with the entity's poolSize and destroys this instance instead of
		/// returning it to the pool.
		/// </summary>
		internal void Recreate(EntityBase entity)
		{
			EntityPool entityPool = this.entityPools[entity.entityData.entity];
			entityPool.Init(entity.poolSize);
			this.entities.Remove(entity);
			UnityEngine.Object.Destroy(entity.gameObject);
		}

		/// <summary>
		/// An entity with no pool is skipped, and the editor logs its name. Container order is:
		/// sorted goes to clusters, behindClusters or sortedBack goes to the back, everything else
		/// goes to the entity container. The object is activated before Init.
		/// </summary>
		internal void SpawnEntity(Level.Entity entityInstance, Vector2 referencePosition, bool immediate = false)
		{
			if (this.entityPools.ContainsKey(entityInstance.entity))
			{
				EntityPool entityPool = this.entityPools[entityInstance.entity];
				EntityBase entityBase = entityPool.Get(false);
				if (!entityBase.prepared)
				{
					entityBase.Prepare();
				}
				if (entityBase.sorted)
				{
					entityBase.transform.parent = this.clusterContainer;
				}
				else if (entityInstance.behindClusters || entityBase.sortedBack)
				{
					entityBase.transform.parent = this.backContainer;
				}
				else
				{
					entityBase.transform.parent = this.entityContainer;
				}
				entityBase.gameObject.SetActive(true);
				entityBase.Init(entityInstance, immediate, referencePosition);
				this.entities.Add(entityBase);
			}
			else if (Application.isEditor)
			{
				Debug.Log(entityInstance.entityName + " gnd");
			}
		}

		/// <summary>
		/// Opens the pause menu when the application resumes, unless the game is already paused,
		/// credits are showing, or it is the first frame.
		/// </summary>
		private void OnApplicationPause(bool paused)
		{
			if (Credits.instance.visible)
			{
				return;
			}
			if (!paused && !this.paused && Time.frameCount > 1)
			{
				this.Setpaused(true, false);
			}
		}
	}
}
