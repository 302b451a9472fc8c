/*
 * Draws an arm from this entity's position to a target transform as three sprites: a straight run
 * from the start, a 45-degree diagonal, and a straight run into the end. It also places caps at
 * both ends, joints at the two bends and a rotated mask over the diagonal. Init clears the target,
 * so the next LateUpdate adopts the first child entity as the target and reparents all children
 * here. After that, LateUpdate rebuilds the whole layout every frame from the two positions alone.
 */
using UnityEngine;
using Miremex;
using UnityEngine.Rendering;
public class ArmRenderer : EntityBase
{
	public Transform target;
	public SpriteRenderer armStart;
	public SpriteRenderer armEnd;
	public SpriteRenderer armDiagonal;
	public Transform joint1;
	public Transform joint2;
	public Transform spriteMask;
	public Transform endCap;
	public Transform startCap;
	private SortingGroup sortingGroup;

	public override void Prepare()
    {
		base.Prepare();
		sortingGroup = GetComponent<SortingGroup>();

	}

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		// Cleared so the next LateUpdate picks a target again from the current children.
		this.target = null;
		this.sortingGroup.enabled = true;
	}

	public void LateUpdate()
	{
		// Target adoption runs only while the target is null; with no children, nothing is laid
		// out this frame.
		if (this.target == null)
		{
			if (this.children.Count == 0)
			{
				return;
			}
			this.target = this.children[0].transform;
			int i = 0;
			int count = this.children.Count;
			while (i < count)
			{
				Component child = this.children[i];
				// For a child that is not yet parented here, the sorting group is switched off
				// around the move and then back on, so it is enabled again with that child inside
				// it.
				if(child.transform.parent != transform)
                {
					sortingGroup.enabled = false;
                }
				child.transform.parent = base.transform;
				child.transform.SetAsFirstSibling();
				sortingGroup.enabled = true;
				i++;
			}
		}
		Vector2 start = base.transform.position;
		Vector2 end = this.target.position;
		Vector2 delta = end - start;
		// The absolute extents decide which axis gets the straight runs; the diagonal always
		// covers the smaller extent on both axes, so it stays at 45 degrees.
		delta.x = Mathf.Abs(delta.x);
		delta.y = Mathf.Abs(delta.y);
		Vector2 bendStart;
		Vector2 bendEnd;
		if (delta.x > delta.y)
		{
			int direction = (start.x < end.x) ? 1 : -1;
			// Each straight run is half of the leftover horizontal distance. Example: start (0,0)
			// and end (1,0.4) give dx 1 and dy 0.4, so each run is 0.3 long. bendStart is (0.3,0),
			// bendEnd is (0.7,0.4), armStart is centred at (0.15,0), and the diagonal is 0.4 by
			// 0.4.
			bendStart = new Vector2(start.x + (delta.x - delta.y) / 2f * direction, start.y);
			bendEnd = new Vector2(end.x - (delta.x - delta.y) / 2f * direction, end.y);
			this.armStart.transform.position = (start + bendStart) / 2f;
			this.armStart.size = new Vector2(Vector2.Distance(start, bendStart), 0.08f);
			this.armStart.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			this.armEnd.transform.position = (bendEnd + end) / 2f;
			this.armEnd.size = new Vector2(Vector2.Distance(bendEnd, end), 0.08f);
			this.armEnd.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			this.armDiagonal.transform.position = bendStart;
			// The diagonal is sized by the signed bend difference, so one component goes negative
			// when the arm runs down-right or up-left; the branches below handle those two cases.
			this.armDiagonal.size = new Vector2((bendEnd - bendStart).x, (bendEnd - bendStart).y);
			if (start.x < end.x)
			{
				if (end.y < start.y)
				{
					this.spriteMask.localEulerAngles = new Vector3(0f, 0f, 45f);
					// For a down-right run, the sprite is moved right by the diagonal's width and
					// mirrored with a negative y scale and both flips, and the mask tilts to +45
					// instead of -45.
					this.armDiagonal.transform.position = this.armDiagonal.transform.position + new Vector3(delta.y, 0f);
					this.armDiagonal.transform.localScale = new Vector3(1f, -1f, 1f);
					this.armDiagonal.flipX = (this.armDiagonal.flipY = true);
				}
				else
				{
					this.spriteMask.localEulerAngles = new Vector3(0f, 0f, -45f);
					this.armDiagonal.transform.localScale = Vector3.one;
					this.armDiagonal.flipX = (this.armDiagonal.flipY = false);
				}
			}
			else if (end.y > start.y)
			{
				this.spriteMask.localEulerAngles = new Vector3(0f, 0f, 45f);
				this.armDiagonal.transform.position = this.armDiagonal.transform.position - new Vector3(delta.y, 0f);
				this.armDiagonal.transform.localScale = new Vector3(1f, -1f, 1f);
				this.armDiagonal.flipX = (this.armDiagonal.flipY = true);
			}
			else
			{
				this.spriteMask.localEulerAngles = new Vector3(0f, 0f, -45f);
				this.armDiagonal.transform.localScale = Vector3.one;
				this.armDiagonal.flipX = (this.armDiagonal.flipY = false);
			}
		}
		else
		{
			int direction = (start.y < end.y) ? 1 : -1;
			// Mirrors the horizontal case with the axes swapped: the straight runs are vertical,
			// rotated 90 degrees, and each is half of dy minus dx.
			bendStart = new Vector2(start.x, start.y + (delta.y - delta.x) / 2f * direction);
			bendEnd = new Vector2(end.x, end.y - (delta.y - delta.x) / 2f * direction);
			this.armStart.transform.position = (start + bendStart) / 2f;
			this.armStart.size = new Vector2(Vector2.Distance(start, bendStart), 0.08f);
			this.armStart.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
			this.armEnd.transform.position = (bendEnd + end) / 2f;
			this.armEnd.size = new Vector2(Vector2.Distance(bendEnd, end), 0.08f);
			this.armEnd.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
			this.armDiagonal.transform.position = bendStart;
			this.armDiagonal.size = new Vector2((bendEnd - bendStart).x, (bendEnd - bendStart).y);
			if (start.x < end.x)
			{
				if (end.y < start.y)
				{
					this.spriteMask.localEulerAngles = new Vector3(0f, 0f, 45f);
					this.armDiagonal.transform.position = this.armDiagonal.transform.position + new Vector3(delta.x, 0f);
					this.armDiagonal.transform.localScale = new Vector3(1f, -1f, 1f);
					this.armDiagonal.flipX = (this.armDiagonal.flipY = true);
				}
				else
				{
					this.spriteMask.localEulerAngles = new Vector3(0f, 0f, -45f);
					this.armDiagonal.transform.localScale = Vector3.one;
					this.armDiagonal.flipX = (this.armDiagonal.flipY = false);
				}
			}
			else if (end.y > start.y)
			{
				this.spriteMask.localEulerAngles = new Vector3(0f, 0f, 45f);
				this.armDiagonal.transform.position = this.armDiagonal.transform.position - new Vector3(delta.x, 0f);
				this.armDiagonal.transform.localScale = new Vector3(1f, -1f, 1f);
				this.armDiagonal.flipX = (this.armDiagonal.flipY = true);
			}
			else
			{
				this.spriteMask.localEulerAngles = new Vector3(0f, 0f, -45f);
				this.armDiagonal.transform.localScale = Vector3.one;
				this.armDiagonal.flipX = (this.armDiagonal.flipY = false);
			}
		}
		this.endCap.position = end;
		this.startCap.position = start;
		// The mask sits at the diagonal's midpoint, 0.1 wide and as long as the diagonal, so its
		// ±45-degree rotation lines it up over the diagonal.
		this.spriteMask.position = (bendStart + bendEnd) / 2f;
		this.spriteMask.localScale = new Vector3(0.1f, Vector2.Distance(bendStart, bendEnd), 1f);
		this.joint1.position = bendStart;
		this.joint2.position = bendEnd;
	}

	internal override void Return()
	{
		base.Return();
		this.sortingGroup.enabled = false;
	}
}
