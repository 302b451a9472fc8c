/*
 * Draws a strip of hair as a mesh that trails a target sprite renderer. Each sprite can have its
 * own rest pose, a list of point positions and rotations in SpriteSettings. Every LateUpdate,
 * Follow moves the chain of points toward the pose of the sprite now shown, root first, and keeps
 * each segment near its rest length; Render then turns the points into left and right edges,
 * smooths them with Curver and rebuilds the mesh shared by the main and four shadow filters. Init
 * must run before either, which Start and Reset ensure, and it rewrites the stored poses into
 * world space once. In edit mode, OnDrawGizmos previews the mesh and records a pose for any new
 * sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using Miremex;

public class HairRenderer : MonoBehaviour {

    [System.Serializable]
    public struct Transformation {

        /// <summary>
        /// One point's stored pose: position and z rotation in degrees.
        /// </summary>
        public Vector2 position;
        public float rotation;

        public Transformation(Vector2 position, float rotation) {
            this.position = position;
            this.rotation = rotation;
        }

    }

    [System.Serializable]
    public class SpriteSettings {

        public Sprite sprite;

        public List<Transformation> transformations;

    }

    [System.Serializable]
    public class Point {

        /// <summary>
        /// Full width of the strip at this point.
        /// </summary>
        public float width;

        public new Transform transform;

        internal void Follow(Transformation target) {

        }
    }

    /// <summary>
    /// GetSpriteSettings returns the first entry whose sprite matches, and Reset falls back to the
    /// first entry, so the list must not be empty.
    /// </summary>
    public List<SpriteSettings> spriteSettings;

    public Sprite carriedPlaceholder;

    public List<Point> points;
    public List<Transformation> targetTransformations;

    /// <summary>
    /// Scratch transform, moved and turned to each point in Render so local edge offsets can be
    /// converted to world positions.
    /// </summary>
    public Transform helper;

    public Mesh mesh;

    public Transform target;

    SpriteRenderer spriteRenderer;

    /// <summary>
    /// Raw edge points from Render, smoothed by Curver into the curved lists below.
    /// </summary>
    List<Vector2> pointsLeft = new List<Vector2>();
    List<Vector2> pointsRight = new List<Vector2>();

    List<Vector2> curvedLeft = new List<Vector2>();
    List<Vector2> curvedRight = new List<Vector2>();

    public float curveStrength = 0.5f;
    /// <summary>
    /// Passed to Curver together with curveStrength for each edge.
    /// </summary>
    public float curvePoints = 20;

    /// <summary>
    /// Arrays handed to the mesh; reallocated only when a length changes.
    /// </summary>
    Vector3[] verts;
    int[] tris;
    Color[] colors;
    Vector2[] uvs;

    List<Vector3> vertList = new List<Vector3>();
    List<int> triList = new List<int>();
    List<Color> colorList = new List<Color>();
    List<Vector2> uvList = new List<Vector2>();

    public Color color = Color.white;

    public MeshFilter meshFilter;
    public MeshFilter meshFilterShadow1;
    public MeshFilter meshFilterShadow2;
    public MeshFilter meshFilterShadow3;
    public MeshFilter meshFilterShadow4;
    public int sortingOrder;

    MeshRenderer meshRenderer;

    /// <summary>
    /// Linear search by sprite. With create set and no match, appends an entry that records each
    /// point's current local position and local z rotation, so the new pose is whatever layout the
    /// points have now; otherwise a missing sprite returns null.
    /// </summary>
    public SpriteSettings GetSpriteSettings(Sprite sprite, bool create = false) {

        for (int i = 0; i < spriteSettings.Count; i++) {

            SpriteSettings settings = spriteSettings[i];
            if (settings.sprite == sprite) return settings;

        }

        if (create) {

            List<Transformation> transformations = new List<Transformation>();

            for (int i = 0; i < points.Count; i++) {

                transformations.Add(new Transformation(points[i].transform.localPosition, points[i].transform.localEulerAngles.z));

            }

            SpriteSettings newSettings = new SpriteSettings() {

                sprite = sprite,
                transformations = transformations

            };

            spriteSettings.Add(newSettings);
            return newSettings;

        }

        return null;

    }

    /// <summary>
    /// While true, LateUpdate turns the mesh renderers off.
    /// </summary>
    internal bool hidden;

    /// <summary>
    /// Vertex and index counts from the last mesh upload, compared in GenerateMesh.
    /// </summary>
    int prevVertLength;
    int prevTriLength;

    public AnimationCurve lerpCurve;

    #region Rendering
    public void Render() {

        pointsLeft.Clear();
        pointsRight.Clear();

        for (int i = 0; i < points.Count; i++) {

            Point point = points[i];

            Vector3 pos = point.transform.position;

            Point prevPoint = i == 0 ? null : points[i - 1];
            Point nextPoint = i == points.Count - 1 ? null : points[i + 1];
            // The helper is placed at the point and turned to the chain's direction, so its local
            // x runs across the strip; posA and posB lie half a width to either side.
            helper.position = pos;
            helper.eulerAngles = new Vector3(0, 0, GetRotation(point, prevPoint, nextPoint));

            Vector3 posA = helper.transform.TransformPoint(new Vector2(-point.width / 2, 0));
            Vector3 posB = helper.transform.TransformPoint(new Vector2(point.width / 2, 0));

            // The first point also gets a cap half a width along the helper's local -y, added to
            // both edges, and the last point one along +y; each cap comes before that point's side
            // point.
            if (i == 0) {

                pointsLeft.Add(helper.transform.TransformPoint(new Vector2(0, -point.width / 2)));
                pointsRight.Add(helper.transform.TransformPoint(new Vector2(0, -point.width / 2)));

            }

            if (i == points.Count - 1) {

                pointsLeft.Add(helper.transform.TransformPoint(new Vector2(0, point.width / 2)));
                pointsRight.Add(helper.transform.TransformPoint(new Vector2(0, point.width / 2)));

            }

            pointsLeft.Add(posB);
            pointsRight.Add(posA);

        }

        // Trace: before these lines pointsRight starts [cap, posA of point 0, ...] and pointsLeft
        // [cap, posB of point 0, ...]. The first insert puts posA of point 0 at the front of
        // pointsLeft, which moves posB of point 0 to index 2, and the second insert puts that at
        // the front of pointsRight. Each edge thus starts on the other side, crosses the cap and
        // runs down its own side, and both lists keep equal length.
        pointsLeft.Insert(0, pointsRight[1]);
        pointsRight.Insert(0, pointsLeft[2]);

        Curver.Curve(pointsLeft, curvedLeft, curvePoints, curveStrength);
        Curver.Curve(pointsRight, curvedRight, curvePoints, curveStrength);

        // GenerateMesh requires Curver to give both edges the same nonzero count.
        GenerateMesh(curvedLeft, curvedRight);

    }

    /// <summary>
    /// Builds a triangle strip: row k holds the left vertex at index 2k and the right at 2k+1.
    /// </summary>
    void GenerateMesh(List<Vector2> curvedLeft, List<Vector2> curvedRight) {

        vertList.Clear();
        triList.Clear();
        colorList.Clear();
        uvList.Clear();

        if (curvedLeft.Count != curvedRight.Count || curvedLeft.Count == 0) {
            throw new System.Exception("Curved have different lengths");
        }

        int index = 0;

        vertList.Add(curvedLeft[0]);
        vertList.Add(curvedRight[0]);
        colorList.Add(color);
        colorList.Add(color);
        uvList.Add(new Vector2(0, 1));
        uvList.Add(new Vector2(1, 1));

        for (int i = 1; i < curvedLeft.Count; i++) {

            vertList.Add(curvedLeft[i]);
            vertList.Add(curvedRight[i]);

            // Triangles (0,1,3) and (0,3,2), offset by index, cover the quad between the previous
            // row and this one.
            triList.Add(index + 0);
            triList.Add(index + 1);
            triList.Add(index + 3);
            triList.Add(index + 0);
            triList.Add(index + 3);
            triList.Add(index + 2);
            colorList.Add(color);
            colorList.Add(color);
            // v runs from 1 at the first row to 0 at the last; with 5 rows it steps 1, 0.75, 0.5,
            // 0.25, 0, while u is 0 on the left edge and 1 on the right.
            uvList.Add(new Vector2(0, 1 - i * (1f / (curvedLeft.Count - 1))));
            uvList.Add(new Vector2(1, 1 - i * (1f / (curvedLeft.Count - 1))));

            index += 2;

        }

        // When the counts change the mesh is cleared first, since Unity reports an error if fewer
        // vertices are set while existing triangles still index beyond them.
        if (vertList.Count != prevVertLength || triList.Count != prevTriLength) {

            mesh.Clear();
            prevVertLength = vertList.Count;
            prevTriLength = triList.Count;

        }

        if (verts == null || verts.Length != vertList.Count) verts = new Vector3[vertList.Count];
        if (tris == null || tris.Length != triList.Count) tris = new int[triList.Count];
        if (uvs == null || uvs.Length != uvList.Count) uvs = new Vector2[uvList.Count];
        if (colors == null || colors.Length != colorList.Count) colors = new Color[colorList.Count];

        for (int i = 0; i < verts.Length; i++) verts[i] = vertList[i];
        for (int i = 0; i < tris.Length; i++) tris[i] = triList[i];
        for (int i = 0; i < uvs.Length; i++) uvs[i] = uvList[i];
        for (int i = 0; i < colors.Length; i++) colors[i] = colorList[i];

        mesh.vertices = verts;
        mesh.triangles = tris;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.uv = uvs;
        mesh.colors = colors;

    }

    void DrawPoints(List<Vector2> points, Color c) {

        Gizmos.color = c;

        for (int i = 0; i < points.Count; i++) {

            Gizmos.DrawSphere(points[i], 0.0025f);

        }

    }
    #endregion

    #region Transforming
    /// <summary>
    /// For an end point, the angle of the one segment it touches; for an inner point, the middle of
    /// both segment angles, taken by LerpAngle so 350 and 10 give 360 rather than 180. Both
    /// segments are measured pointing toward the previous point, so their angles agree in sense.
    /// </summary>
    float GetRotation(Point point, Point prevPoint, Point nextPoint) {

        float prev = 0;
        float next = 0;

        if (prevPoint != null) {

            prev = GetRotation(point.transform.position, prevPoint.transform.position);
            if (nextPoint == null) return prev;

        }

        if (nextPoint != null) {

            next = GetRotation(nextPoint.transform.position, point.transform.position);
            if (prevPoint == null) return next;

        }

        return Mathf.LerpAngle(prev, next, 0.5f);

    }

    /// <summary>
    /// Degrees of the direction from pos1 to pos2 plus 90: straight down gives 0 (atan2(-1, 0) is
    /// -90), straight up gives 180.
    /// </summary>
    float GetRotation(Vector2 pos1, Vector2 pos2) {

        return (Mathf.Atan2(pos2.y - pos1.y, pos2.x - pos1.x)) * 180 / Mathf.PI + 90;

    }

    void Start() {

        // Init is guarded, so the call inside Reset does nothing here.
        Init(true);
        Reset();

    }

    /// <summary>
    /// Snaps the chain to the rest pose of the current sprite, or of the first entry when it has
    /// none, placed at the target's position and mirrored in x when the target's x scale is not
    /// positive; also clears the carried counter and sets the color to white. The pose needs an
    /// entry for every point.
    /// </summary>
    public void Reset() {

        Init(true);

        carriedTimer = 0;

        SpriteSettings settings = GetSpriteSettings(spriteRenderer.sprite);

        color = Color.white;

        if (settings == null) settings = spriteSettings[0];

        for (int i = 0; i < points.Count; i++) {

            Transform point = points[i].transform;
            point.parent = transform;

            Transformation trans = settings.transformations[i];
            if (target.localScale.x > 0) {

                point.position = trans.position + (Vector2)target.transform.position;

            } else {

                point.position = new Vector2(-trans.position.x, trans.position.y) + (Vector2)target.transform.position;

            }
            
        }

    }

    void LateUpdate() {

        Follow();
        Render();

        // The mesh should show only while not hidden and the target has a sprite; renderers change
        // only when that differs from the main renderer's state, and hiding also snaps the chain
        // back to rest.
        if (meshRenderer.enabled != (!hidden && spriteRenderer.sprite != null)) {

            if (!hidden && spriteRenderer.sprite != null) {

                meshRenderer.enabled = true;
                meshFilterShadow1.GetComponent<MeshRenderer>().enabled = true;
                meshFilterShadow2.GetComponent<MeshRenderer>().enabled = true;
                meshFilterShadow3.GetComponent<MeshRenderer>().enabled = true;
                meshFilterShadow4.GetComponent<MeshRenderer>().enabled = true;

            } else {

                Reset();

                meshRenderer.enabled = false;
                meshFilterShadow1.GetComponent<MeshRenderer>().enabled = false;
                meshFilterShadow2.GetComponent<MeshRenderer>().enabled = false;
                meshFilterShadow3.GetComponent<MeshRenderer>().enabled = false;
                meshFilterShadow4.GetComponent<MeshRenderer>().enabled = false;


            }

        }

    }

    /// <summary>
    /// Edit mode only: builds the mesh from the points as they stand and makes sure the current
    /// sprite has an entry, recorded from the points' current layout.
    /// </summary>
    private void OnDrawGizmos() {

        if (Application.isPlaying) return;

        if (!Application.isPlaying) {

            Init(false);
            Render();

        }

        GetSpriteSettings(spriteRenderer.sprite, true);

    }

    void DrawPoints(List<Point> points, Color c) {

        List<Vector2> posList = new List<Vector2>();

        for (int i = 0; i < points.Count; i++) {

            Point p = points[i];
            posList.Add(p.transform.position);

        }

        DrawPoints(posList, c);

    }

    int carriedTimer;

    bool initialized;

    void Follow() {

        SpriteSettings settings = GetSpriteSettings(spriteRenderer.sprite);

        // A sprite with no entry leaves the points where they are this frame.
        if (settings == null) return;

        // +1 or -1; Mathf.Sign returns 1 for 0.
        float scale = Mathf.Sign(target.localScale.x);

        Player player = LevelManager.instance.player;
        bool carried = false;

        // Carried needs one of these states and a vertical delta of -1 or less.
        if (player.state == player.states.regular && player.states.regular.grounded) carried = true;
        if (player.state == player.states.hanging) carried = true;
        if (player.state == player.states.climbing) carried = true;
        if (player.state == player.states.railHanging) carried = true;

        if (player.body.delta.y > -1) carried = false;

        // Carried takes effect only from the third consecutive qualifying frame: the counter reads
        // 0 and then 1 on the first two, and any other frame resets it.
        if (carried) {

            if (carriedTimer < 2) carried = false;
            carriedTimer++;

        } else carriedTimer = 0;

        List<Transformation> transformations = settings.transformations;

        for (int i = 0; i < points.Count; i++) {

            Transform point = points[i].transform;
            Transformation settingsTrans = transformations[i];

            // The root always snaps (lerp 1). Other points ease at Utilities.deltaTime times 30
            // down to times 18 as lerpCurve goes from 0 to 1 along the chain, doubled to 60 and 40
            // while carried; with deltaTime 0.02 and a curve value of 0 that is 0.6, or 1.2
            // clamped to 1 when carried.
            float lerp = i == 0 ? 1f : Mathf.Lerp(Utilities.deltaTime * 30f, Utilities.deltaTime * 18f, lerpCurve.Evaluate(i / (points.Count - 1f)));
            if (carried) lerp = i == 0 ? 1f : Mathf.Lerp(Utilities.deltaTime * 60f, Utilities.deltaTime * 40f, lerpCurve.Evaluate(i / (points.Count - 1f)));
            lerp = Mathf.Clamp01(lerp);

            Vector2 pos = settingsTrans.position;

            if (i > 0) {

                Vector2 a = transformations[i - 1].position;
                Vector2 b = settingsTrans.position;
                Vector2 targetOffset = (b - a);
                targetOffset.x *= scale;

                // Goal: the previous point's current position plus the rest-pose segment, mirrored
                // in x, so each point trails the one before it rather than a fixed spot.
                pos = (Vector2)points[i - 1].transform.position - (Vector2)target.transform.position + targetOffset;

                Vector3 prevPointPos = points[i - 1].transform.position;

                point.position = Utilities.PartialCircularLerp(point.position, pos + (Vector2)target.transform.position, (Vector2)prevPointPos, lerp, 0.5f);

            } else {

                // Root: rest position mirrored by the scale sign, relative to the target.
                pos.x *= scale;
                point.position = pos + (Vector2)target.transform.position;

            }
            
        }

        // Runs root outward after every point has moved, so a corrected point is used when
        // checking the next. Each segment stays between 0.95 and 1.08 of its rest length; a rest
        // length of 0.1 allows 0.095 to 0.108.
        for (int i = 1; i < points.Count; i++) {

            float distance = Vector2.Distance(settings.transformations[i].position, settings.transformations[i - 1].position);
            float distanceMax = distance * 1.08f;
            float distanceMin = distance * 0.95f;
            float realDistance = Vector2.Distance(points[i].transform.position, points[i - 1].transform.position);

            if (realDistance > distanceMax) {

                Vector3 dir = (points[i].transform.position - points[i - 1].transform.position).normalized;
                points[i].transform.position = points[i - 1].transform.position + dir * distanceMax;

            }

            // If the two points coincide, normalized gives zero and the point lands on its
            // predecessor.
            if (realDistance < distanceMin) {

                Vector3 dir = (points[i].transform.position - points[i - 1].transform.position).normalized;
                points[i].transform.position = points[i - 1].transform.position + dir * distanceMin;

            }

        }        

    }

    /// <summary>
    /// Reused by GetCarriedTransformations, so each call overwrites the list the previous call
    /// returned.
    /// </summary>
    List<Transformation> carriedTransformations = new List<Transformation>();

    /// <summary>
    /// Takes the placeholder pose, shifted so its first entry sits on transformations[0], and
    /// passes each later entry, with its counterpart and the previous counterpart in
    /// transformations, through PartialCircularLerp with weight v. transformations needs at least
    /// as many entries as the placeholder pose.
    /// </summary>
    List<Transformation> GetCarriedTransformations(List<Transformation> transformations, float v) {

        carriedTransformations.Clear();

        Vector2 offset = Vector2.zero;

        for (int i = 0; i < placeholderSpriteSetings.transformations.Count; i++) {

            Transformation transformation = placeholderSpriteSetings.transformations[i];

            if (i == 0) {

                offset = transformations[0].position - transformation.position;
                transformation.position = transformations[0].position;
                
            } else {
                
                transformation.position -= offset;
                transformation.position = Utilities.PartialCircularLerp(transformation.position, transformations[i].position, transformations[i - 1].position, v, 1f);

            }

            carriedTransformations.Add(transformation);

        }

        return carriedTransformations;

    }

    /// <summary>
    /// Runs once per instance; later calls return at once, whatever playing is.
    /// </summary>
    void Init(bool playing) {

        if (initialized) return;
        initialized = true;

        spriteRenderer = target.GetComponent<SpriteRenderer>();

        if (helper == null) {

            helper = new GameObject("HairHelper").transform;
            helper.parent = transform;

        }

        if (meshFilter == null) meshFilter = GetComponent<MeshFilter>();

        if (meshRenderer == null) meshRenderer = GetComponent<MeshRenderer>();

        // One mesh is shared by the main filter and the four shadow filters, so each rebuild
        // updates all five.
        if (mesh == null) {

            mesh = new Mesh();

            meshFilter.sharedMesh = mesh;
            meshFilterShadow1.sharedMesh = mesh;
            meshFilterShadow2.sharedMesh = mesh;
            meshFilterShadow3.sharedMesh = mesh;
            meshFilterShadow4.sharedMesh = mesh;

        }

        // Shadows sort one step behind the main mesh.
        meshRenderer.sortingOrder = sortingOrder;
        meshFilterShadow1.GetComponent<MeshRenderer>().sortingOrder = sortingOrder - 1;
        meshFilterShadow2.GetComponent<MeshRenderer>().sortingOrder = sortingOrder - 1;
        meshFilterShadow3.GetComponent<MeshRenderer>().sortingOrder = sortingOrder - 1;
        meshFilterShadow4.GetComponent<MeshRenderer>().sortingOrder = sortingOrder - 1;

        for (int i = 0; i < points.Count; i++) {

            // A missing point transform is created, named by its index.
            if (points[i].transform == null) points[i].transform = new GameObject("Point " + i).transform;

        }

        // Each stored pose is converted: point j gets the stored local position and rotation under
        // its current parent, and the resulting world position and z rotation replace the stored
        // values. No pose may have more entries than there are points. Points and helper are then
        // parented to this object.
        if (playing) {

            int settingsIndex = 0;

            for (int i = 0; i < spriteSettings.Count; i++) {

                SpriteSettings settings = spriteSettings[i];

                for (int j = 0; j < settings.transformations.Count; j++) {

                    Transformation transformation = settings.transformations[j];
                    points[j].transform.localPosition = transformation.position;
                    points[j].transform.localEulerAngles = new Vector3(0, 0, transformation.rotation);
                    transformation.position = points[j].transform.position;
                    transformation.rotation = points[j].transform.eulerAngles.z;
                    settings.transformations[j] = transformation;

                }

                settingsIndex++;

            }

            helper.transform.parent = transform;

            for (int i = 0; i < points.Count; i++) {

                points[i].transform.parent = transform;

            }

        }

        // Makes sure the placeholder sprite has a pose, recording one from the current point
        // layout if it has none.
        placeholderSpriteSetings = GetSpriteSettings(carriedPlaceholder, true);

    }

    public SpriteSettings placeholderSpriteSetings;

    private void OnValidate() {

        transform.position = transform.position + new Vector3(1, 0, 0);
        transform.position = transform.position - new Vector3(1, 0, 0);

    }

    #endregion

}
