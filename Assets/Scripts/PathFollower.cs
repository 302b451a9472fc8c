using System;
using System.Collections.Generic;
using UnityEngine;
using TorviTix.UniWorld.Utilities;
using TELMEVIO;

public class PathFollower : MonoBehaviour
{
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

	internal void InitPath()
	{
		keyframes.Clear();
		initialPosition = base.transform.position;
		if (points.Count <= 1)
		{
			return;
		}
		index = 0;
		float num = 0f;
		float num2 = 0f;
		List<Vector2> list = Curve(curveMode, points, 6, 1f, 6, 1f);
		for (int i = 0; i < list.Count; i++)
		{
			if (mode == LoopMode.Once && i == list.Count - 1)
			{
				break;
			}
			Keyframe keyframe = new Keyframe(list[i], list[(i + 1) % list.Count]);
			keyframes.Add(keyframe);
			num += keyframe.distance;
		}
		if (mode == LoopMode.Once)
		{
			for (int num3 = list.Count - 1; num3 > 0; num3--)
			{
				Keyframe keyframe2 = new Keyframe(list[num3], list[num3 - 1]);
				keyframes.Add(keyframe2);
				num += keyframe2.distance;
			}
		}
		if (waitPerStop > 0f)
		{
			for (int j = 0; j < keyframes.Count; j++)
			{
				Keyframe item = keyframes[j];
				Keyframe item2 = new Keyframe(item.endPosition, item.endPosition, waitPerStop);
				item2.isStop = true;
				keyframes.Insert(j + 1, item2);
				j++;
				num2 += waitPerStop;
			}
		}
		float num4 = Mathf.Max(0f, Miremex.LevelManager.instance.cycleLength * cycleScale - num2);
		int num5 = 0;
		while (num4 == 0f)
		{
			cycleScale += 0.5f;
			num4 = Mathf.Max(0f, Miremex.LevelManager.instance.cycleLength * cycleScale - num2);
			if (num5++ > 100)
			{
				break;
			}
		}
		float num6 = 0f;
		for (int k = 0; k < keyframes.Count; k++)
		{
			Keyframe value = keyframes[k];
			value.startTime = num6;
			if (!value.isStop)
			{
				float num7 = value.distance / num;
				value.duration = num4 * num7;
			}
			num6 += value.duration;
			value.endTime = num6;
			keyframes[k] = value;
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
		float num = (Miremex.LevelManager.instance.cycleTimer - cycleOffset) % (Miremex.LevelManager.instance.cycleLength * cycleScale);
		Vector2 vector = initialPosition;
		if (keyframes.Count > 0)
		{
			int num2 = 0;
			while (num > keyframes[index].endTime)
			{
				index++;
				index %= keyframes.Count;
				if (num2++ > 500)
				{
					return;
				}
			}
			while (num < keyframes[index].startTime)
			{
				index--;
				if (index < 0)
				{
					index = keyframes.Count - 1;
				}
				if (num2++ > 500)
				{
					return;
				}
			}
			Keyframe keyframe = keyframes[index];
			float num3 = (num - keyframe.startTime) / keyframe.duration;
			switch (lerpMode)
			{
			case LerpMode.SmoothStep:
				num3 = SmoothStep(num3);
				break;
			case LerpMode.SmootherStep:
				num3 = SmootherStep(num3);
				break;
			case LerpMode.InOutCircular:
				num3 = InOutCircular(num3);
				break;
			}
			vector += Vector2.Lerp(keyframe.startPosition, keyframe.endPosition, num3);
			waiting = keyframe.isStop;
		}
		else
		{
			waiting = true;
		}
		if (Modify != null)
		{
			vector = Modify(vector);
		}
		if ((UnityEngine.Object)body != (UnityEngine.Object)null)
		{
			body.MoveTo(vector);
		}
		else if ((UnityEngine.Object)box != (UnityEngine.Object)null)
		{
			box.position = vector;
		}
		else
		{
			base.transform.position = vector;
		}
	}

	private float SmoothStep(float t)
	{
		return t * (t * (3f - 2f * t));
	}

	private float SmootherStep(float t)
	{
		return t * t * t * (t * (6f * t - 15f) + 10f);
	}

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

	public static List<Vector2> CreateCorners(List<Vector2> points, int cornerSegments, float cornerSize)
	{
		if (cornerSize == 0f)
		{
			return new List<Vector2>(points);
		}
		List<CurveUtility.PointWithControls> list = new List<CurveUtility.PointWithControls>();
		for (int i = 0; i < points.Count; i++)
		{
			Vector2 vector = points[i];
			Vector2 prevPoint = PrevPoint(points, i);
			Vector2 nextPoint = NextPoint(points, i);
			float d = Mathf.Min(Vector2.Distance(vector, prevPoint), Vector2.Distance(vector, nextPoint)) * 0.45f;
			float d2 = Mathf.Min(cornerSize, d);
			Vector2 vector2 = vector - (vector - prevPoint).normalized * d2;
			Vector2 vector3 = (vector2 + vector) / 2f;
			CurveUtility.PointWithControls item = new CurveUtility.PointWithControls(vector2, vector2, vector3);
			list.Add(item);
			Vector2 vector4 = vector - (vector - nextPoint).normalized * d2;
			Vector2 vector5 = (vector4 + vector) / 2f;
			CurveUtility.PointWithControls item2 = new CurveUtility.PointWithControls(vector4, vector5, vector4);
			list.Add(item2);
		}
		return CurveUtility.Curve(list, cornerSegments, exactSegments: true);
	}
}
