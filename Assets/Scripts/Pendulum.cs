/*
 * Swings a lantern chain and draws it as a ribbon mesh. Each LateUpdate, the root pivot oscillates
 * between startAngle and endAngle on a sine of fTimer while both limits decay back to straight
 * down (-90 degrees). The segment pivots follow the root with lag, and Render rebuilds the strip
 * mesh from the segment points. Init lays out the segments and hangs the lantern on the last
 * point, Move kicks the swing, and Start must create the mesh before the first render.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;

public class Pendulum : MonoBehaviour
{
    public Transform pivot;
    /// <summary>
    /// Time since the last Move or Init; at 0 the sine puts the swing at startAngle.
    /// </summary>
    private float fTimer;
    public float speed = 0.5f;
    internal float startAngle = -90f;
    internal float endAngle = -90f;

    /// <summary>
    /// Zeroed by Move and eased toward 2, so a fresh swing is barely damped at first.
    /// </summary>
    private float decel;

    public List<Transform> pivots;
    public List<Transform> points;

    private List<Vector2> pointsLeft = new List<Vector2>();
    private List<Vector2> pointsRight = new List<Vector2>();

    public float segmentLength;
    public int segments;
    public float width = .5f;

    public SpriteRenderer lantern;

    private Vector3[] verts;
    private int[] tris;
    private Color[] colors;
    private Vector2[] uvs;

    private List<Vector3> vertList = new List<Vector3>();
    private List<int> triList = new List<int>();
    private List<Color> colorList = new List<Color>();
    private List<Vector2> uvList = new List<Vector2>();

    public MeshFilter meshFilter;
    public MeshRenderer meshRenderer;
    private Mesh mesh;

    public float alpha = 1f;
    public int sortingOrder;

    public SpriteRenderer glow;
    private float glowAlpha;

    private int prevVertLength;
    private int prevTriLength;

    /// <summary>
    /// Every pivot sits at its parent's origin, so point i lies segmentLength × i out along its own
    /// pivot's angle, and the chain's curve comes from the pivots' differing angles. segments must
    /// be at least 1, because the lantern goes on the last point.
    /// </summary>
    internal void Init(int segments)
    {
        this.segments = segments;
        for (int i = 0; i < segments; i++)
        {
            Transform pivot, point;

            if (i < pivots.Count)
            {
                pivot = pivots[i];
                point = points[i];
            }
            else
            {
                pivot = new GameObject("Pivot").transform;
                pivot.parent = transform;
                point = new GameObject("Point").transform;
                point.parent = pivot;

                pivots.Add(pivot);
                points.Add(point);
            }

            pivot.localPosition = Vector2.zero;
            point.localPosition = new Vector3(segmentLength * i, 0);
            pivot.localEulerAngles = new Vector3(0, 0, -90);
        }

        this.pivot.eulerAngles = new Vector3(0f, 0f, -90f);

        lantern.transform.parent = points[segments - 1];
        lantern.transform.localPosition = Vector2.zero;

        speed = 0f;
        startAngle = -90f;
        endAngle = -90f;
        fTimer = 0f;
        decel = 0;
    }

    void Start()
    {
        pivot.eulerAngles = new Vector3(0f, 0f, -90f);

        mesh = new Mesh();
        meshFilter.sharedMesh = mesh;
        meshRenderer.sortingOrder = sortingOrder;


        // Stored so GenerateMesh scales the authored glow alpha rather than compounding it.
        glowAlpha = glow.color.a;
    }

    void LateUpdate()
    {
        DoPendulum();
        Render();

        // Hangs the lantern at 90 degrees to the last point, then normalises world z and snaps it
        // to 0 within 10 degrees; e.g. 355 becomes -5 and then 0, while 200 becomes -160.
        lantern.transform.localEulerAngles = new Vector3(0, 0, 90);
        Vector3 euler = lantern.transform.eulerAngles;
        if (euler.z > 180) euler.z -= 360;
        if (euler.z < -180) euler.z += 360;
        if (Mathf.Abs(euler.z) < 10f) euler.z = 0f;
        lantern.transform.eulerAngles = euler;
    }

    private void DoPendulum()
    {
        decel = Mathf.Lerp(decel, 2f, Utilities.deltaTime / 2f);
        speed = Mathf.Lerp(speed, 4f, Utilities.deltaTime / 4f);
        startAngle = Mathf.Lerp(startAngle, -90, Utilities.deltaTime * decel);
        endAngle = Mathf.Lerp(endAngle, -90, Utilities.deltaTime * decel);
        // Only startAngle is tested; once it is near -90, both limits snap there and the swing
        // ends.
        if (Mathf.Abs(startAngle + 90f) < 10f)
        {
            startAngle = endAngle = -90f;
        }

        // t goes 0 → 1 → 0 with a period of 2π / speed in fTimer, about 1.57 at speed 4.
        float t = (Mathf.Sin((fTimer * speed) - (Mathf.PI / 2)) + 1) / 2;
        float target = Mathf.Lerp(startAngle, endAngle, t);
        this.pivot.eulerAngles = new Vector3(0, 0, Mathf.LerpAngle(this.pivot.eulerAngles.z, target, Utilities.deltaTime * 8f));
        fTimer += Utilities.deltaTime;

        bool left = Input.GetMouseButtonDown(0);
        bool right = Input.GetMouseButtonDown(1);

        for (int i = 0; i < segments; i++)
        {
            Transform p = pivots[i];
            // Segment i targets (1 + i / segments) / 2 of the root's deviation from -90; with 4
            // segments, segment 0 gets half and segment 3 gets seven eighths. Segments ease at
            // half the root's rate.
            float segmentTarget = this.pivot.eulerAngles.z;
            segmentTarget = Mathf.LerpAngle(-90, segmentTarget, i / (float)segments);
            segmentTarget = Mathf.LerpAngle(this.pivot.eulerAngles.z, segmentTarget, 0.5f);
            p.eulerAngles = new Vector3(0, 0, Mathf.LerpAngle(p.eulerAngles.z, segmentTarget, Utilities.deltaTime * 4f));
        }
    }

    /// <summary>
    /// Widens the limits for a push of strength |v|, treated as at most 1 because Lerp clamps.
    /// Positive v opens startAngle toward 0 and endAngle toward -180, negative v the reverse, and
    /// Max/Min never narrow a swing in progress; e.g. v = 0.5 from rest gives -45 and -135.
    /// Resetting fTimer and decel restarts the swing from startAngle, and speed rises to at least 4
    /// to 6.
    /// </summary>
    public void Move(float v)
    {
        if (v > 0)
        {
            startAngle = Mathf.Max(startAngle, Mathf.Lerp(-90, 0, Mathf.Abs(v)));
            endAngle = Mathf.Min(endAngle, Mathf.Lerp(-90, -180, Mathf.Abs(v)));
        }
        else
        {
            startAngle = Mathf.Min(startAngle, Mathf.Lerp(-90, -180, Mathf.Abs(v)));
            endAngle = Mathf.Max(endAngle, Mathf.Lerp(-90, 0, Mathf.Abs(v)));
        }
        fTimer = 0;
        decel = 0f;
        speed = Mathf.Max(speed, Mathf.Lerp(4f, 6f, Mathf.Abs(v)));
    }

    void Render()
    {
        pointsLeft.Clear();
        pointsRight.Clear();

        for (int i = 0; i < segments; i++)
        {
            Transform p = points[i];
            // Edges lie width/2 either side along each point's local y and are converted into this
            // object's local space for the mesh.
            Vector2 left = p.transform.TransformPoint(new Vector2(0, -width / 2));
            Vector2 right = p.transform.TransformPoint(new Vector2(0, +width / 2));
            left = transform.InverseTransformPoint(left);
            right = transform.InverseTransformPoint(right);
            pointsLeft.Add(left);
            pointsRight.Add(right);
        }

        DrawPoints(pointsLeft, Color.blue);
        DrawPoints(pointsRight, Color.red);

        GenerateMesh(pointsLeft, pointsRight);
    }

    void DrawPoints(List<Vector2> points, Color c)
    {
        Gizmos.color = c;
        for (int i = 1; i < points.Count; i++)
        {
            Vector2 a = points[i];
            Vector2 b = points[i - 1];
            Debug.DrawLine(a, b, c);
        }
    }

    /// <summary>
    /// Builds a strip in which vertices alternate left and right per point, and each consecutive
    /// pair of points adds triangles (index, index+1, index+3) and (index, index+3, index+2); 3
    /// points give 6 vertices and 12 indices. V runs 1, 0, -1, giving one texture span per segment.
    /// </summary>
    private void GenerateMesh(List<Vector2> curvedLeft, List<Vector2> curvedRight)
    {
        vertList.Clear();
        triList.Clear();
        colorList.Clear();
        uvList.Clear();

        if (curvedLeft.Count != curvedRight.Count || curvedLeft.Count == 0)
        {
            throw new System.Exception("Curved have different lengths");
        }

        int index = 0;

        vertList.Add(curvedLeft[0]);
        vertList.Add(curvedRight[0]);
        colorList.Add(new Color(1, 1, 1, alpha));
        colorList.Add(new Color(1, 1, 1, alpha));
        uvList.Add(new Vector2(0, 1));
        uvList.Add(new Vector2(1, 1));

        for (int i = 1; i < curvedLeft.Count; i++)
        {
            vertList.Add(curvedLeft[i]);
            vertList.Add(curvedRight[i]);
            triList.Add(index);
            triList.Add(index + 1);
            triList.Add(index + 3);
            triList.Add(index);
            triList.Add(index + 3);
            triList.Add(index + 2);

            colorList.Add(new Color(1, 1, 1, alpha));
            colorList.Add(new Color(1, 1, 1, alpha));
            uvList.Add(new Vector2(0, 1 - i));
            uvList.Add(new Vector2(1, 1 - i));
            index += 2;
        }

        // Clearing on a size change stops the old triangles from indexing past a shorter vertex
        // array when new vertices are assigned.
        if (vertList.Count != prevVertLength || triList.Count != prevTriLength)
        {
            mesh.Clear();
            prevVertLength = vertList.Count;
            prevTriLength = triList.Count;
        }

        if (verts == null || verts.Length != vertList.Count)
        {
            verts = new Vector3[vertList.Count];
        }
        if (tris == null || tris.Length != triList.Count)
        {
            tris = new int[triList.Count];
        }
        if (uvs == null || uvs.Length != uvList.Count)
        {
            uvs = new Vector2[uvList.Count];
        }
        if (colors == null || colors.Length != colorList.Count)
        {
            colors = new Color[colorList.Count];
        }

        for (int i = 0; i < verts.Length; i++)
        {
            verts[i] = vertList[i];
        }
        for (int i = 0; i < tris.Length; i++)
        {
            tris[i] = triList[i];
        }
        for (int i = 0; i < uvs.Length; i++)
        {
            uvs[i] = uvList[i];
        }
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = colorList[i];
        }
        
        mesh.vertices = verts;
        mesh.triangles = tris;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        mesh.uv = uvs;
        mesh.colors = colors;

        lantern.color = new Color(1, 1, 1, alpha);

        // The glow's base alpha is scaled by alpha, so it fades together with the ribbon and the
        // lantern.
        Color c = glow.color;
        c.a = glowAlpha * alpha;
        glow.color = c;
    }
}
