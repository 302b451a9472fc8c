/*
 * Registers named scene objects in a static registry keyed by lowercased name, so script commands
 * can make them speak, face, animate, show, hide, disappear, open, withdraw or walk. Static
 * commands look the actor up by name, and most throw on unknown names. MoveTo stores a pixel
 * target and callback, and Update walks the actor there horizontally, invoking the callback on
 * arrival. A level reload cancels the walk, and script skipping snaps the actor to the target.
 * Disabling through commands re-registers the actor, so it can still be found later.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TELMEVIO;
using Miremex;

public class ScriptActor : MonoBehaviour
{
	public static Dictionary<string, ScriptActor> actors = new Dictionary<string, ScriptActor>();

	public string actorName;

	public Vector2 dialogOffset;

	private PlatformActor platformActor;
	private PlatformActorAnimator platformActorAnimator;
	private Animator animator;
	/// <summary>
	/// The key this actor was registered under, or null. Only the first actor with a given name is
	/// registered.
	/// </summary>
	private string addedAs;
	private Script.IntrinsicCallback moveCallback;
	private Vector2Int maxV2 = new Vector2Int(int.MaxValue, int.MaxValue);
	/// <summary>
	/// maxV2 serves as the "no move in progress" value.
	/// </summary>
	private Vector2Int target = new Vector2Int(int.MaxValue, int.MaxValue);
	private float walkSpeed;
	private int moveReloadCounter;

	void Awake()
	{
		platformActor = GetComponent<PlatformActor>();
		if (platformActor != null)
		{
			platformActorAnimator = GetComponent<PlatformActorAnimator>();
		}
		animator = GetComponent<Animator>();
	}

	internal void OnEnable()
	{
		if (actorName == addedAs)
		{
			return;
		}
		Init(actorName);
	}

	internal void Unregister()
	{
		if (!string.IsNullOrEmpty(addedAs))
		{
			// Removes only the key this actor added, so a name owned by another actor is left
			// alone.
			actors.Remove(addedAs);
			addedAs = null;
		}
	}

	void OnDisable()
	{
		Unregister();
	}

	void OnDestroy()
	{
		Unregister();
		if (Disappearing != null)
		{
			foreach(var handler in Disappearing.GetInvocationList())
			{
				Disappearing -= (Action)handler;
			}
		}
	}

	public void Init(string name)
	{
		Unregister();
		actorName = name;

		if (!string.IsNullOrEmpty(actorName))
		{
			var lower = actorName.ToLower();
			if (!actors.ContainsKey(lower))
			{
				addedAs = lower;
				actors.Add(addedAs, this);
			}
		}
	}

	internal static void Say(string target, string key, Script.IntrinsicCallback callback)
	{
		target = target.ToLower();
		if (!actors.ContainsKey(target))
		{
			// Logs the name and returns without invoking the callback.
			Debug.LogError(target);
			return;
		}
		Dialog.Say(actors[target], key, callback);
	}

	internal static void Face(string target, int direction)
	{
		actors[target.ToLower()].platformActor.SetDirection(direction);
	}

	internal static void Anim(string target, string key)
	{
		var actor = actors[target.ToLower()];
		// A PlatformActorAnimator takes precedence and returns early; otherwise a DadStanding
		// state is set and the Animator restarts the state from time 0.
		var platformAnimator = actor.GetComponent<PlatformActorAnimator>();
		if (platformAnimator != null)
		{
			platformAnimator.forceAnim = key;
			platformAnimator.forceAnimNext = "";
			return;
		}

		var dad = actor.GetComponent<DadStanding>();
		if (dad != null)
		{
			dad.anim = key;
		}

		actor.animator.Play(key, -1, 0);
	}

	internal static void AnimNext(string target, string key)
	{
		var platformAnimator = actors[target.ToLower()].gameObject.GetComponent<PlatformActorAnimator>();
		if (platformAnimator != null)
		{
			platformAnimator.forceAnimNext = key;
		}
	}

	internal static void Disable(string target)
	{
		var actor = actors[target.ToLower()];
		actor.gameObject.SetActive(false);
		// SetActive(false) triggers OnDisable, which unregisters. Calling OnEnable re-adds the
		// inactive actor so later Enable or Show can find it.
		actor.OnEnable();
	}

	internal static void Enable(string target)
	{
		actors[target.ToLower()].gameObject.SetActive(true);
	}

	internal static void Hide(string target)
	{
		var lower = target.ToLower();
		if (!actors.ContainsKey(lower))
		{
			Debug.LogError(target);
			return;
		}

		var actor = actors[lower];
		actor.gameObject.SetActive(false);
		actor.OnEnable();

		// Child entities are deactivated too.
		var actorEntity = actor.GetComponent<EntityBase>();
		if (actorEntity != null)
		{
			for (int i = 0; i < actorEntity.children.Count; i++)
			{
				actorEntity.children[i].gameObject.SetActive(false);
			}
		}
	}

	internal static void Show(string target)
	{
		var actor = actors[target.ToLower()];
		actor.gameObject.SetActive(true);

		// Wake up components with state
		var spider = actor.GetComponent<SmallSpider>();
		if (spider != null)
		{
			spider.ShowFromScript();
		}

		var unicorn = actor.GetComponent<Unicorn>();
		if (unicorn != null)
		{
			unicorn.ShowFromScript();
		}

		var dad = actor.GetComponent<DadGlitch>();
		if (dad != null)
		{
			dad.ShowFromScript();
		}
	}

	// Sometimes disable is not enough
	public event Action Disappearing;
	internal static void Disappear(string target)
	{
		var actor = actors[target.ToLower()];
		actor.Disapper();
	}

	void Disapper()
	{
		// Handlers take over the disappearance. With none, or while skipping, the actor is
		// deactivated and stays registered.
		if (!LevelManager.instance.skippingScript && Disappearing != null)
		{
			Disappearing();
		}
		else
		{
			gameObject.SetActive(false);
			OnEnable();
		}
	}

	internal static void Open(string target, bool immediately)
	{
		actors[target.ToLower()].GetComponent<Hatch>().Open(immediately);
	}

	internal static void Withdraw(string target)
	{
		// Worms never withdraw in easy mode.
		if (!State.Current.EasyMode)
		{
			var worm = actors[target.ToLower()].GetComponent<Sandworm>();
			if (worm != null)
			{
				worm.Withdraw();
			}
		}
	}


	void Update()
	{
		if (target != maxV2)
		{
			// A reload after MoveTo cancels the walk without invoking the callback.
			if (moveReloadCounter != LevelManager.instance.reloadCounter)
			{
				target = maxV2;
			}
			else
			{
				var pos = target;
				var body = platformActor.body;
				if (LevelManager.instance.skippingScript)
				{
					body.pixelPosition = pos;
					target = maxV2;

					if (platformActorAnimator)
					{
						platformActorAnimator.forceAnim = null;
						platformActorAnimator.states.idle.Reset();
					}

					moveCallback?.Invoke(null);
				}
				else
				{
					// Pixel coordinates times 0.01 give world units, so a target at 250 pixels is
					// 2.5.
					var targetPosition = (Vector2)pos * 0.01f;
					var currentPosition = body.position;

					int direction = targetPosition.x >= currentPosition.x ? 1 : -1;
					// Speed ramps up by 0.01 per frame, scaled by timeScale, toward the actor's
					// walk speed. Only x is moved, and y is left to the body.
					walkSpeed = Utilities.Approach(walkSpeed, platformActor.walkSpeed, 0.01f * Time.timeScale);
					currentPosition.x = Utilities.Approach(currentPosition.x, targetPosition.x, walkSpeed * Time.timeScale);
					body.position = currentPosition;

					platformActor.SetDirection(direction);

					if (platformActorAnimator)
					{
						if (platformActor.states.regular.grounded)
						{
							platformActorAnimator.forceAnim = "MiremexRun";
						}
						else
						{
							platformActorAnimator.forceAnim = "MiremexFall";
						}
					}

					// Arrival is tested in pixel x, and y is not compared.
					if (body.pixelPosition.x == pos.x)
					{
						if (platformActorAnimator)
						{
							platformActorAnimator.forceAnim = null;
							platformActorAnimator.states.idle.Reset();
						}
						target = maxV2;

						moveCallback?.Invoke(null);
					}
				}
			}
		}
		else
		{
			walkSpeed = 0;
		}
	}

	internal void MoveTo(Vector2Int target, Script.IntrinsicCallback callback)
	{
		// When skipping or already at the target x, the full pixel position, including y, is set
		// at once and the callback runs.
		if (LevelManager.instance.skippingScript || platformActor.body.pixelPosition.x == target.x)
		{
			platformActor.body.pixelPosition = target;
			if (callback != null)
			{
				callback(null);
			}
			this.target = maxV2;
			return;
		}

		moveReloadCounter = LevelManager.instance.reloadCounter;
		this.target = target;
		this.moveCallback = callback;
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;
		// Marks the dialog anchor point, the position plus dialogOffset.
		Gizmos.DrawSphere(transform.position + (Vector3)dialogOffset, 0.02f);
	}
}
