/*
 * Smooths a point list into sampled cubic Bézier segments whose control points lie along each
 * point's direction from GetNormal. GetLengths gives cumulative distances along a point list.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Curver
{
	public static void Curve(List<Vector2> source, List<Vector2> dest, float segments, float strength)
	{
		dest.Clear();
		if (segments == 0f)
		{
			return;
		}
		// Only segments from index 1 to Count-3 are curved. Samples use t = 0 up to
		// (segments-1)/segments, so segments=4 gives 0, 0.25, 0.5 and 0.75, and each segment's end
		// is left to the next segment's start.
		for (int i = 1; i < source.Count - 2; i++)
		{
			Vector2 start = source[i];
			Vector2 end = source[(i == source.Count - 1) ? 0 : (i + 1)];
			Vector2 next = source[(i + 2) % source.Count];
			Vector2 startNormal = GetNormal(source, i);
			Vector2 endNormal = GetNormal(source, i + 1);
			Vector2 p = start + startNormal * Vector2.Distance(start, end) * strength / 2f;
			Vector2 p2 = end - endNormal * Vector2.Distance(end, next) * strength / 2f;
			float step = 1f / segments;
			for (int j = 0; j < segments; j++)
			{
				dest.Add(GetPoint(start, p, p2, end, j * step));
			}
		}
	}

	public static Vector2 GetNormal(List<Vector2> source, int id)
	{
		id %= source.Count;
		Vector2 current = source[id % source.Count];
		Vector2 next = source[(id + 1) % source.Count];
		Vector2 previous = source[(id - 1 + source.Count) % source.Count];
		if (id == 0)
		{
			previous = -next;
		}
		// Reduces to next minus previous, normalized. At id 0 previous becomes -next, giving the
		// direction of 2·next.
		return (next - current - (previous - current)).normalized;
	}

	public static Vector2 GetPoint(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
	{
		t = Mathf.Clamp01(t);
		float inverse = 1f - t;
		return inverse * inverse * inverse * p0 + 3f * inverse * inverse * t * p1 + 3f * inverse * t * t * p2 + t * t * t * p3;
	}

	internal static List<float> GetLengths(List<Vector2> points)
	{
		// Running total: points (0,0), (3,4), (3,5) give 0, 5, 6.
		List<float> lengths = new List<float>();
		lengths.Add(0f);
		for (int i = 1; i < points.Count; i++)
		{
			lengths.Add(Vector2.Distance(points[i], points[i - 1]) + lengths[i - 1]);
		}
		return lengths;
	}
}
