/*
 * Moves an object along a looping path in step with the level's shared cycle timer. InitPath turns
 * points, optionally smoothed by Curve, into timed keyframes. It adds a return trip in Once mode
 * and a stop after each move when waitPerStop is set. DoUpdate finds the keyframe for the current
 * cycle time and eases within it. It then applies initialPosition plus that offset to a Body, else
 * a Box, else the transform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TorviTix.UniWorld.Utilities;
using TELMEVIO;

public class PathFollower : MonoBehaviour
{
	/// <summary>
	/// A straight move, or with isStop a pause at one point; InitPath fills startTime, endTime and
	/// move durations on the cycle timeline.
	/// </summary>
	[Serializable]
	public struct Keyframe
	{
		public Vector2 startPosition;

		public Vector2 endPosition;

		public float duration;

		public bool isStop;

		public float startTime;

		public float endTime;

		public float distance => Vector2.Distance(startPosition, endPosition);

		public Keyframe(Vector2 startPosition, Vector2 endPosition, float duration = 0f)
		{
			this.startPosition = startPosition;
			this.endPosition = endPosition;
			this.duration = duration;
			this.endTime = 0f;
			this.startTime = 0f;
			isStop = false;
		}
	}

	public List<Vector2> points = new List<Vector2>(8);

	public List<Keyframe> keyframes = new List<Keyframe>(8);

	public float cycleScale = 1f;

	public float waitPerStop;

	public LoopMode mode;

	public LerpMode lerpMode = LerpMode.SmootherStep;

	public CurveMode curveMode;

	public Vector2 initialPosition;

	internal int index;

	private Box box;

	private Body body;

	public Func<Vector2, Vector2> Modify;

	internal bool waiting;

	public UpdateMode updateMode;

	internal float cycleOffset;

	private void Awake()
	{
		box = GetComponent<Box>();
		body = GetComponent<Body>();
	}

	internal void ClearPath()
	{
		points.Clear();
	}

	/// <summary>
	/// Reads LevelManager.cycleLength, so the manager must exist; with fewer than two points
	/// keyframes stay empty and DoUpdate holds initialPosition.
	/// </summary>
	internal void InitPath()
	{
		keyframes.Clear();
		initialPosition = base.transform.position;
		if (points.Count <= 1)
		{
			return;
		}
		index = 0;
		float totalDistance = 0f;
		float totalWait = 0f;
		List<Vector2> pathPoints = Curve(curveMode, points, 6, 1f, 6, 1f);
		for (int i = 0; i < pathPoints.Count; i++)
		{
			// In Once mode the closing segment back to the first point is skipped and the reverse
			// pass retraces the path: points A, B, C give A→B, B→C, C→B, B→A.
			if (mode == LoopMode.Once && i == pathPoints.Count - 1)
			{
				break;
			}
			Keyframe keyframe = new Keyframe(pathPoints[i], pathPoints[(i + 1) % pathPoints.Count]);
			keyframes.Add(keyframe);
			totalDistance += keyframe.distance;
		}
		if (mode == LoopMode.Once)
		{
			for (int i = pathPoints.Count - 1; i > 0; i--)
			{
				Keyframe backKeyframe = new Keyframe(pathPoints[i], pathPoints[i - 1]);
				keyframes.Add(backKeyframe);
				totalDistance += backKeyframe.distance;
			}
		}
		if (waitPerStop > 0f)
		{
			for (int j = 0; j < keyframes.Count; j++)
			{
				Keyframe move = keyframes[j];
				Keyframe stop = new Keyframe(move.endPosition, move.endPosition, waitPerStop);
				stop.isStop = true;
				keyframes.Insert(j + 1, stop);
				// Steps past the inserted stop so that the stop gets no stop of its own.
				j++;
				totalWait += waitPerStop;
			}
		}
		// Stops use a fixed share of the scaled cycle and the rest is moving time; if stops fill
		// it, cycleScale grows by 0.5 per try, which persists and lengthens the period DoUpdate
		// wraps on.
		float moveTime = Mathf.Max(0f, Miremex.LevelManager.instance.cycleLength * cycleScale - totalWait);
		int attempts = 0;
		while (moveTime == 0f)
		{
			cycleScale += 0.5f;
			moveTime = Mathf.Max(0f, Miremex.LevelManager.instance.cycleLength * cycleScale - totalWait);
			if (attempts++ > 100)
			{
				break;
			}
		}
		float time = 0f;
		for (int k = 0; k < keyframes.Count; k++)
		{
			Keyframe keyframe = keyframes[k];
			keyframe.startTime = time;
			if (!keyframe.isStop)
			{
				// Moves share the moving time by length: a 2-unit segment of a 10-unit path with 5
				// s to spend lasts 1 s.
				float distanceShare = keyframe.distance / totalDistance;
				keyframe.duration = moveTime * distanceShare;
			}
			time += keyframe.duration;
			keyframe.endTime = time;
			keyframes[k] = keyframe;
		}
	}

	public void Update()
	{
		if (updateMode == UpdateMode.Update)
		{
			DoUpdate();
		}
	}

	public void DoUpdate()
	{
		// cycleOffset shifts this follower's phase within the shared cycle.
		float time = (Miremex.LevelManager.instance.cycleTimer - cycleOffset) % (Miremex.LevelManager.instance.cycleLength * cycleScale);
		Vector2 position = initialPosition;
		if (keyframes.Count > 0)
		{
			// index persists between frames and is walked forward or back to the keyframe holding
			// time; after 500 steps the frame ends without moving.
			int steps = 0;
			while (time > keyframes[index].endTime)
			{
				index++;
				index %= keyframes.Count;
				if (steps++ > 500)
				{
					return;
				}
			}
			while (time < keyframes[index].startTime)
			{
				index--;
				if (index < 0)
				{
					index = keyframes.Count - 1;
				}
				if (steps++ > 500)
				{
					return;
				}
			}
			Keyframe keyframe = keyframes[index];
			// Stops have equal start and end positions, so their position is fixed whatever t is.
			float t = (time - keyframe.startTime) / keyframe.duration;
			switch (lerpMode)
			{
			case LerpMode.SmoothStep:
				t = SmoothStep(t);
				break;
			case LerpMode.SmootherStep:
				t = SmootherStep(t);
				break;
			case LerpMode.InOutCircular:
				t = InOutCircular(t);
				break;
			}
			position += Vector2.Lerp(keyframe.startPosition, keyframe.endPosition, t);
			waiting = keyframe.isStop;
		}
		else
		{
			waiting = true;
		}
		if (Modify != null)
		{
			position = Modify(position);
		}
		if (body != null)
		{
			body.MoveTo(position);
		}
		else if (box != null)
		{
			box.position = position;
		}
		else
		{
			base.transform.position = position;
		}
	}

	/// <summary>
	/// Computes 3t²−2t³, with zero slope at both ends; 0.25 gives 0.15625.
	/// </summary>
	private float SmoothStep(float t)
	{
		return t * (t * (3f - 2f * t));
	}

	/// <summary>
	/// Computes 6t⁵−15t⁴+10t³, which also has zero second derivative at both ends.
	/// </summary>
	private float SmootherStep(float t)
	{
		return t * t * t * (t * (6f * t - 15f) + 10f);
	}

	/// <summary>
	/// Circular ease-in for the first half, then ease-out, meeting at 0.5 when t is 0.5.
	/// </summary>
	private float InOutCircular(float t)
	{
		return (t < 0.5f) ? ((1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f) : ((Mathf.Sqrt(1f - (2f - 2f * t) * (2f - 2f * t)) + 1f) / 2f);
	}

	public static Vector2 NextPoint(List<Vector2> points, int i)
	{
		i++;
		i %= points.Count;
		return points[i];
	}

	public static Vector2 PrevPoint(List<Vector2> points, int i)
	{
		i--;
		while (i < 0)
		{
			i += points.Count;
		}
		return points[i];
	}

	/// <summary>
	/// None returns the same list object rather than a copy; modes not listed round the corners.
	/// </summary>
	public static List<Vector2> Curve(CurveMode curveMode, List<Vector2> points, int curveSegments, float curveStrength, int cornerSegments, float cornerSize)
	{
		switch (curveMode)
		{
		case CurveMode.None:
			return points;
		case CurveMode.Bezier:
			return CurveUtility.Curve(points, curveSegments, curveStrength, exactSegments: true);
		default:
			return CreateCorners(points, cornerSegments, cornerSize);
		}
	}

	/// <summary>
	/// Replaces each point with entry and exit points pulled back along its two edges by
	/// cornerSize. The pull-back is capped at 45% of the shorter edge, so adjacent corners never
	/// overlap; e.g. edges of 1 and 4 with cornerSize 1 give 0.45. The path is treated as closed,
	/// so the end points get corners too.
	/// </summary>
	public static List<Vector2> CreateCorners(List<Vector2> points, int cornerSegments, float cornerSize)
	{
		if (cornerSize == 0f)
		{
			return new List<Vector2>(points);
		}
		List<CurveUtility.PointWithControls> cornerPoints = new List<CurveUtility.PointWithControls>();
		for (int i = 0; i < points.Count; i++)
		{
			Vector2 corner = points[i];
			Vector2 prevPoint = PrevPoint(points, i);
			Vector2 nextPoint = NextPoint(points, i);
			float maxSize = Mathf.Min(Vector2.Distance(corner, prevPoint), Vector2.Distance(corner, nextPoint)) * 0.45f;
			float size = Mathf.Min(cornerSize, maxSize);
			Vector2 cornerIn = corner - (corner - prevPoint).normalized * size;
			Vector2 controlIn = (cornerIn + corner) / 2f;
			CurveUtility.PointWithControls pointIn = new CurveUtility.PointWithControls(cornerIn, cornerIn, controlIn);
			cornerPoints.Add(pointIn);
			Vector2 cornerOut = corner - (corner - nextPoint).normalized * size;
			Vector2 controlOut = (cornerOut + corner) / 2f;
			CurveUtility.PointWithControls pointOut = new CurveUtility.PointWithControls(cornerOut, controlOut, cornerOut);
			cornerPoints.Add(pointOut);
		}
		return CurveUtility.Curve(cornerPoints, cornerSegments, exactSegments: true);
	}
}
