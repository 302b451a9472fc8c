/*
 * Holds one light's settings and the vertex, triangle and mesh buffers that LightProjector fills
 * each frame. Initialize registers the light with its LightingManager through the Manager setter,
 * creates a child "Projection" MeshRenderer bound to the mesh, and sets radius from the sprite's
 * bounds. At Start the light detaches from its parent and then follows it by a fixed offset. While
 * on screen, Update makes the sprite's alpha flicker slightly around its starting value and fade
 * in or out with dim. OnDisable removes the light from the manager's list.
 */
using System;
using UnityEngine;

namespace LightsOut
{
    public class LightSource : MonoBehaviour
    {
        #region Serialized
        public float radius;
        public SpriteRenderer mask;
        public SpriteRenderer sprite;
        public MeshRenderer shadow;
        public bool downward;

        [SerializeField] LightingManager _manager;
        #endregion

        #region Properties
        public MeshRenderer projection;
        /// <summary>
        /// Starting capacity for 15 quads; LightProjector grows these arrays.
        /// </summary>
        public Vector3[] verts = new Vector3[60];
        public int[] tris = new int[90];
        public Vector2 position;
        public Color highlightedColor = Color.white;

        float dimAlpha = 1f;
        public bool dim;

        internal bool IsOnScreen()
        {
            var spriteBounds = sprite.bounds;
            var min = spriteBounds.min;
            var max = spriteBounds.max;
            Rect r = new Rect
            {
                min = min,
                max = max
            };

            // Visible width is the orthographic height times the screen aspect; size 5 on 1920 by
            // 1080 gives a 17.8 by 10 area.
            float cameraSizeWidth = Manager.FollowCamera.orthographicSize / Screen.height * Screen.width * 2;
            float cameraSizeHeight = Manager.FollowCamera.orthographicSize * 2f;

            Rect visibleCamera = new Rect
            {
                size = new Vector2(cameraSizeWidth, cameraSizeHeight),
                center = Manager.FollowCamera.transform.position
            };

            return visibleCamera.Overlaps(r);
        }

        float alpha;


        public float flickerSpeed;
        float unstableTimer;

        public Transform follow;
        public Vector2 followOffset;
        /// <summary>
        /// In play mode the light is taken out of the old manager's list before joining the new
        /// one, and joins only while enabled and active. Assigning the same manager therefore moves
        /// it rather than adding a second entry.
        /// </summary>
        public LightingManager Manager
        {
            get
            {
                return _manager;
            }
            set
            {
                if (Application.isPlaying)
                {
                    if (_manager != null)
                    {
                        _manager.RemoveLightSource(this);
                    }
                    if (value != null && enabled && gameObject.activeInHierarchy)
                    {
                        value.AddLightSource(this);
                    }
                }
                _manager = value;
            }
        }

        /// <summary>
        /// Created once by Initialize and shared with the projection's MeshFilter.
        /// </summary>
        public Mesh mesh { get; private set; }
        #endregion

        #region Methods
        private void Awake()
        {
            alpha = sprite.color.a;
            unstableTimer = UnityEngine.Random.Range(0f, 10f);
        }
        void Start()
        {
            Init();
        }

        /// <summary>
        /// Keeps the parent's movement by copying its position each Update, without inheriting its
        /// rotation or scale.
        /// </summary>
        public void Init()
        {
            if (transform.parent != null)
            {
                follow = transform.parent;
                transform.parent = null;
                transform.localScale = Vector2.one;
                followOffset = transform.position - follow.position;
            }
        }

        public void Update()
        {
            if (Manager == null || IsOnScreen())
            {
                // Fading out uses rate 10 and fading in uses rate 2, so dimming is faster than
                // recovering.
                dimAlpha = UnityEngine.Mathf.Lerp(dimAlpha, dim ? 0 : 1, Utilities.deltaTime * (dim ? 10f : 2f));

                unstableTimer += Utilities.deltaTime * UnityEngine.Random.Range(0.8f, 1.2f);
                var newColor = sprite.color;
                // The sine is mapped to 0..1, so alpha swings within ±0.025 of the Awake value
                // before dimAlpha scales it; the jittered timer keeps lights out of step.
                newColor.a = Mathf.Lerp(alpha - 0.025f, alpha + 0.025f, Mathf.Sin(unstableTimer * flickerSpeed) / 2 + 0.5f) * dimAlpha;
                sprite.color = newColor;
            }

            if (follow != null)
            {
                transform.position = (Vector2)follow.position + followOffset;
            }
        }

        private void OnEnable()
        {
            Initialize();

            if (Manager != null)
            {
                gameObject.layer = Manager.BufferLayer.LayerIndex;
                projection.gameObject.layer = Manager.BufferLayer.LayerIndex;
            }
        }

        void OnDisable()
        {
            if (Manager != null)
            {
                Manager.RemoveLightSource(this);
            }
        }

        #region Editor
        void OnValidate()
        {
            // A destroyed Unity object compares equal to null, hence the check inside the
            // callback.
            CallDelayer.Delay(() =>
            {
                if (this != null)
                {
                    Initialize();
                }
            });
        }

        /// <summary>
        /// Uses the largest absolute extent on each axis, taken to world space by the sprite's
        /// transform; bounds of ±1 by ±0.5 at scale 2 give a radius of 2. Without a sprite the
        /// radius is 0.
        /// </summary>
        void GetRadius()
        {
            if (sprite.sprite != null)
            {
                var min = sprite.sprite.bounds.min;
                var max = sprite.sprite.bounds.max;

                Vector2 maxDimension = new Vector2(Mathf.Max(Mathf.Abs(min.x), Mathf.Abs(max.x)), Mathf.Max(Mathf.Abs(min.y), Mathf.Abs(max.y)));

                Vector3 scale = sprite.transform.TransformVector(maxDimension);
                radius = Mathf.Max(scale.x, scale.y);
            }
            else
            {
                radius = 0;
            }
        }

        internal void Initialize()
        {
            // Reassigning the field through the setter registers the light with its manager.
            Manager = _manager;

            if (projection == null)
            {
                projection = new GameObject("Projection").AddComponent<MeshRenderer>();
                projection.gameObject.AddComponent<MeshFilter>();

                projection.transform.parent = transform;
            }

            if (mesh == null)
            {
                mesh = new Mesh();

                mesh.vertices = verts;
                mesh.triangles = tris;
                projection.GetComponent<MeshFilter>().mesh = mesh;
            }

            // Unparenting first lets the local scale be reset to one. The projection then goes to
            // the origin with no rotation, because its mesh holds world positions.
            projection.transform.parent = null;
            projection.transform.localScale = Vector3.one;
            projection.transform.parent = transform;
            projection.transform.position = Vector3.zero;
            projection.transform.eulerAngles = Vector3.zero;

            GetRadius();
        }

        #endregion


        #endregion
    }
}
