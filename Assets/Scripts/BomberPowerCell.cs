/*
 * Makes a stretchable hit zone on a bomber that the player damages by dashing into it. Each frame
 * it decides whether the player is dashing, checks contact against a slightly enlarged box,
 * bounces the player and calls the bomber's Hit, then animates with the frame set that matches the
 * bomber's hp. SetSize stretches the sprite and body to a given height and re-registers the body.
 * Squish negation is passed straight on to the bomber.
 */
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class BomberPowerCell : MonoBehaviour, ISquishNegator
{
	public Body body;
	public SpriteRenderer sprite;
	public Bomber bomber;
	public SpriteRenderer hitSprite;

	public List<Sprite> framesNormal;
	public List<Sprite> framesDamaged;
	public List<Sprite> framesVeryDamaged;
	/// <summary>
	/// Contact counts if the player was dashing this frame or the previous one, so a dash that ends
	/// on the touching frame still lands.
	/// </summary>
	bool dashing;
	bool prevDashing;
	internal void SetSize(float size)
	{
		Vector2 bounds = sprite.size;
		bounds.y = size;
		sprite.size = bounds;

		bounds.x = body.size.x;
		body.size = bounds;
		hitSprite.size = bounds;

		// Shifts the body down by half its height, so a size of 2 gives an offset of (0, -1).
		body.offset = new Vector2(0, -size / 2);
		// A height of zero disables the body, and IsPlayerTouching then always returns false.
		body.enabled = size != 0;
		body.Register();
	}

	private bool IsPlayerTouching(int enlarge)
	{
		if (!dashing && !prevDashing)
			return false;
		if (!body.enabled)
			return false;
		BoundingBox playerBB = Miremex.LevelManager.instance.player.body.boundingBox;
		BoundingBox cellBounds = body.boundingBox;
		// The box grows by enlarge on every side; Update passes 1, so the player only needs to
		// come within one unit.
		cellBounds.left -= enlarge;
		cellBounds.right += enlarge;
		cellBounds.bottom -= enlarge;
		cellBounds.top += enlarge;
		return playerBB.Touches(cellBounds);
	}

	float animTimer;
	private void OnEnable()
	{
		animTimer = 0;
	}
	private void Update()
	{
		if (bomber.state == Bomber.BomberState.Dying || bomber.state == Bomber.BomberState.Dead)
			return;
		Miremex.Player player = Miremex.LevelManager.instance.player;
		// The player counts as dashing only in the regular state, with either the dash modifier or
		// more than 0.05 of horizontal extra velocity.
		dashing = player.state == player.states.regular && (player.states.regular.modifier == player.states.regular.modifiers.dash || Mathf.Abs(player.states.regular.extraVelocity.x) > 0.05f);
		if (this.IsPlayerTouching(1))
		{
			// The player is put back into the regular state with the barrelBounce modifier before
			// the bomber takes the hit.
			Miremex.LevelManager.instance.player.SetState(Miremex.LevelManager.instance.player.states.regular);
			Miremex.LevelManager.instance.player.states.regular.ActivateModifier(Miremex.LevelManager.instance.player.states.regular.modifiers.barrelBounce);
			bomber.Hit();
		}
		prevDashing = dashing;
		// Easy mode always shows the normal frames, whatever the hp.
		if (State.Current.EasyMode)
		{
			this.Animate(framesNormal);
			return;
		}
		switch (bomber.hp)
		{
			case 3:
				this.Animate(framesNormal);
				break;
			case 2:
				this.Animate(framesDamaged);
				break;
			case 1:
				this.Animate(framesVeryDamaged);
				break;
			// For an hp outside 1 to 3, the sprite is left as it is and the animation timer does
			// not advance.
			default:
				break;
		}
	}

	private void Animate(List<Sprite> frames)
	{
		// Runs at 15 frames per second and wraps: at animTimer 0.5 the index is 7, which becomes 3
		// for a four-frame list.
		int index = Mathf.FloorToInt(animTimer * 15);
		index = index % frames.Count;
		sprite.sprite = frames[index];
		animTimer += Utilities.deltaTime;
	}

	public void NegateSquish()
	{
		bomber.NegateSquish();
	}
}
