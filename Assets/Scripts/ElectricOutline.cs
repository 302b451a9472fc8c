/*
 * Draws a jittering electric border around a rectangle of size cells, 0.16 units each, with one
 * LineRenderer, plus optional diagonal arcs between points on that border. Each Update rebuilds
 * the border points with random offsets scaled by intensity and rotates their order by a wandering
 * shift. It then applies alpha through a reused gradient. Each Diagonal reuses the same point list
 * to choose its two end points. ElectricBlock sets size, alpha and intensity from outside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Miremex;

[ExecuteInEditMode]
public class ElectricOutline : MonoBehaviour
{
    public Vector2Int size;
    public LineRenderer line;
    public float segmentSize;

    private List<Vector2> points = new List<Vector2>();

    /// <summary>
    /// These are keys at gradient times 0 and 1. Their alpha values are overwritten every Update,
    /// while the line's colour keys are kept.
    /// </summary>
    private GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

    [Range(0, 1)]
    public float intensity;

    [Range(0, 1)]
    public float alpha = 0;

    public List<Diagonal> diagonals;

    [Serializable]
    public class Diagonal
    {
        public int index2 = 18;
        public LineRenderer line;
        public int index1;
        [Range(0, 1)]
        public float alpha1;
        [Range(0, 1)]
        public float alpha2;

        public float segmentSize;

        private List<Vector2> points = new List<Vector2>();
        private GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        internal float alpha;

        Gradient gradient;

        public void Update(List<Vector2> points, float intensity)
        {
            // Each end index has a one-in-ten chance per update of drifting by -2 to 2 points, so
            // the arc crawls along the border.
            if(UnityEngine.Random.Range(0, 10) == 0)
            {
                index1 += UnityEngine.Random.Range(-2, 3);
            }

            if(UnityEngine.Random.Range(0, 10) == 0)
            {
                index2 += UnityEngine.Random.Range(-2, 3);
            }

            while (index1 < 0) index1 += points.Count;
            while (index2 < 0) index2 += points.Count;

            // The while loops above bring negative indices into range first, because % keeps the
            // sign of the left operand.
            index1 %= points.Count;
            index2 %= points.Count;

            DrawBetween(points[index1], points[index2], intensity);

            if (gradient == null) gradient = new Gradient();

            alphaKeys[0].alpha = alpha * alpha1;
            alphaKeys[1].alpha = alpha * alpha2;

            gradient.SetKeys(line.colorGradient.colorKeys, alphaKeys);
            line.colorGradient = gradient;
        }

        private void DrawBetween(Vector2 p1, Vector2 p2, float intensity)
        {
            // If the ends lie within about one segment of each other on either axis, the arc is
            // skipped and the line cleared, so no earlier arc stays visible.
            if (Mathf.Abs(p1.x - p2.x) <= segmentSize + (0.01f) || Mathf.Abs(p1.y - p2.y) <= segmentSize + (0.01f))
            {
                line.positionCount = 0;
                return;
            }

            if (segmentSize == 0) return;

            points.Clear();

            float dist = Vector2.Distance(p1, p2);

            if (dist <= Vector2.kEpsilon) return;

            // parts is fractional and the loop runs ceil(parts) times. For example, dist 1 and
            // segmentSize 0.3 give parts 3.33, so points are placed at 0, 0.3, 0.6 and 0.9 along
            // the line, then p2 is appended.
            float parts = dist / segmentSize;
            Vector2 dir = (p2 - p1) / parts;
            Vector2 p = p1;

            for (int i = 0; i < parts; i++)
            {
                // The first point stays exactly on p1 so the arc attaches to the border. Later
                // points are offset by up to 0.66 segment lengths times intensity.
                if (i == 0) points.Add(p);
                else points.Add(p + (Vector2)UnityEngine.Random.insideUnitSphere * (segmentSize * 0.66f * intensity));
                p += dir;
            }
            points.Add(p2);

            line.positionCount = points.Count;

            for (int i = 0; i < points.Count; i++)
            {
                line.SetPosition(i, points[i]);
            }
        }
    }

    public int shift;

    private void OnDrawGizmos()
    {
        if (Application.isPlaying) return;

        Gizmos.color = new Color(1, 1, 1, 0.5f);

        Gizmos.DrawCube(transform.position, new Vector2(size.x * 0.16f, size.y * 0.16f));
    }

    private void Update()
    {
        if (line == null) return;
        if(segmentSize == 0) return;

        // While paused the outline is not rebuilt, so the last drawn shape stays on screen.
        if (LevelManager.instance != null && LevelManager.instance.paused) return;

        points.Clear();

        // The border is inset by 0.04. For example, size 3x2 gives s = (0.44, 0.28), which puts
        // the corners at ±(0.22, 0.14).
        Vector2 s = (Vector2)size * 0.16f - new Vector2(0.04f, 0.04f);

        // The four sides run clockwise from the bottom-left corner. Each side adds its start point
        // but not its end point, so no corner is added twice.
        DrawBetween(new Vector2(-s.x, -s.y) / 2, new Vector2(-s.x, s.y) / 2);
        DrawBetween(new Vector2(-s.x, s.y) / 2, new Vector2(s.x, s.y) / 2);
        DrawBetween(new Vector2(s.x, s.y) / 2, new Vector2(s.x, -s.y) / 2);
        DrawBetween(new Vector2(s.x, -s.y) / 2, new Vector2(-s.x, -s.y) / 2);

        // There is a one-in-six chance per frame to advance the starting point by 1 to 3, which
        // changes which border point the line begins at.
        if(UnityEngine.Random.Range(0, 6) == 0) shift += UnityEngine.Random.Range(1, 4);
        shift %= points.Count;

        line.positionCount = points.Count;

        for (int i = 0; i < points.Count; i++)
        {
            line.SetPosition(i, points[(i + shift) % points.Count]);
        }

        // The gradient is created once and reused; only its alpha keys change between frames.
        if (gradient == null) gradient = new Gradient();

        alphaKeys[0].alpha = alpha;
        alphaKeys[1].alpha = alpha;

        gradient.SetKeys(line.colorGradient.colorKeys, alphaKeys);
        line.colorGradient = gradient;


        for (int i = 0; i < diagonals.Count; i++)
        {
            Diagonal d = diagonals[i];

            // Diagonals take the outline's alpha and then scale it by their own alpha1 and alpha2
            // at each end.
            d.alpha = alpha;

            d.Update(points, intensity);
        }
    }

    Gradient gradient;

    void DrawBetween(Vector2 p1, Vector2 p2)
    {
        float dist = Vector2.Distance(p1, p2);

        if (dist <= Vector2.kEpsilon) return;

        float parts = dist / segmentSize;
        Vector2 dir = (p2 - p1) / parts;
        Vector2 p = p1;

        // Update returns before this point when segmentSize is 0, so parts is finite. Unlike the
        // Diagonal version, this jitters the first point as well.
        for (int i = 0; i < parts; i++)
        {
            points.Add(p + (Vector2)UnityEngine.Random.insideUnitSphere * (segmentSize * 0.66f * intensity));
            p += dir;
        }
    }
}
