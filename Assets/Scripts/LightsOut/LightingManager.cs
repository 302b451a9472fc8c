/*
 * Holds the lighting state shared by the buffer, the lights and the projector. Static surfaces are
 * bucketed into a grid of Areas keyed by floor(point / AreaSize), so a light only looks at the
 * cells near it. Dynamic surfaces sit in one flat list that is checked against every light. Lights
 * add and remove themselves from lightSources. The render settings apply to the Buffer child:
 * changing the filter mode, result layer, sorting layer or order calls Buffer.Initialize. In the
 * editor, screen size is read from the Game view by reflection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static System.Math;

namespace LightsOut
{
    public class LightingManager : MonoBehaviour
    {
        #region Internal Properties
        internal void ClearAreas()
        {
            areas.Clear();   
        }

        /// <summary>
        /// The returned object shares this manager's dictionary and list rather than copying them.
        /// </summary>
        public InternalData GetInternalData()
        {
            return new InternalData
            {
                areas = areas,
                dynamicSurfaces = dynamicSurfaces
            };
        }

        public void SetInernalData(InternalData data)
        {
            areas = data.areas;
            dynamicSurfaces = data.dynamicSurfaces;
        }

        #region Screen Info
        static System.Type gameViewType;
        static System.Reflection.MethodInfo GetSizeOfMainGameView;

        /// <summary>
        /// Calls the editor's non-public static GameView.GetSizeOfMainGameView by reflection,
        /// caching the type and method after the first call.
        /// </summary>
        public static Vector2 GetMainGameViewSize()
        {
            if (gameViewType == null)
            {
                gameViewType = System.Type.GetType("UnityEditor.GameView,UnityEditor");
            }

            if (GetSizeOfMainGameView == null)
            {
                GetSizeOfMainGameView = gameViewType.GetMethod("GetSizeOfMainGameView", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            }

            return (Vector2)GetSizeOfMainGameView.Invoke(null, null);
        }

        public static int ScreenHeight
        {
            get
            {
                // The reflection path is used only in the editor, where it gives the Game view's
                // size.
                if (Application.isEditor)
                {
                    return (int)GetMainGameViewSize().y;
                }
                return Screen.height;
            }
        }

        public static int ScreenWidth
        {
            get
            {
                if (Application.isEditor)
                {
                    return (int)GetMainGameViewSize().x;
                }
                return Screen.width;
            }
        }
        #endregion
        #endregion

        #region Serialized
        #region Geometry Settings
        [Header("Geometry Settings")] [SerializeField] float _areaSize = 1f;
        #endregion

        #region Buffer Settings
        [Space]
        [Header("Buffer Settings")]
        [SerializeField]
        Camera _followCamera;

        [SerializeField] SingleUnityLayer _bufferLayer;
        [SerializeField] FilterMode _filterMode;
        /// <summary>
        /// Range limits the inspector value to 1..20.
        /// </summary>
        [Range(1, 20)]
        [SerializeField] int _pixelSize = 1;
        Buffer _buffer;
        #endregion

        #region Final Render Settings
        [Space]
        [Header("Final Render Settings")]
        [SerializeField]
        Shader _shader;

        [SerializeField] Color _darknessColor;
        [SerializeField] Color _lightnessColor;
        [SerializeField] SingleUnityLayer _resultLayer;

        [SortingLayer]
        [SerializeField] int _sortingLayer;

        [Range(short.MinValue, short.MaxValue)]
        [SerializeField] int _sortingOrder;
        #endregion

        #endregion

        #region Properties
        #region Geometry Settings
        public float AreaSize { get => _areaSize; set => _areaSize = value; }
        #endregion

        #region Buffer Settings
        public Camera FollowCamera
        {
            get
            {
                if (_followCamera == null)
                {
                    _followCamera = Camera.main;
                }

                return _followCamera;
            }
        }

        public SingleUnityLayer BufferLayer
        {
            get
            {
                return _bufferLayer;
            }
            set
            {
                _bufferLayer = value;

                foreach (var light in lightSources)
                {
                    light.gameObject.layer = value.LayerIndex;
                }
            }
        }

        public int PixelSize
        {
            get
            {
                return _pixelSize;
            }
            set
            {
                _pixelSize = value;
            }
        }
        public Vector2Int Resolution
        {
            get
            {
                // Integer division per axis; 1920 by 1080 at pixel size 3 gives 640 by 360.
                return new Vector2Int(ScreenWidth / _pixelSize, ScreenHeight / _pixelSize);
            }
        }

        public FilterMode FilterMode
        {
            get => _filterMode; set
            {
                // The buffer is rebuilt only when the mode actually changes.
                if (_filterMode != value)
                {
                    _filterMode = value;

                    if (Buffer != null)
                    {
                        Buffer.Initialize();
                    }
                }
            }
        }

        public Buffer Buffer
        {
            get
            {
                if (_buffer == null)
                {
                    _buffer = GetComponentInChildren<Buffer>();
                }
                return _buffer;
            }
        }
        #endregion

        #region Final Render Settings
        public Shader Shader { get => _shader; set => _shader = value; }
        public Color DarknessColoder { get => _darknessColor; set => _darknessColor = value; }
        public Color LightnessColor { get => _lightnessColor; set => _lightnessColor = value; }
        public SingleUnityLayer ResultLayer
        {
            get => _resultLayer;
            set
            {
                _resultLayer = value;
                // Buffer.Initialize copies these values onto the result sprite, so each setter
                // reruns it.
                Buffer.Initialize();
            }
        }

        public int SortingLayer
        {
            get => _sortingLayer;
            set
            {
                _sortingLayer = value;
                Buffer.Initialize();
            }
        }

        public int SortingOrder
        {
            get => _sortingOrder;
            set
            {
                _sortingOrder = value;
                Buffer.Initialize();
            }
        }

        #endregion

        #endregion

        #region Internals
        /// <summary>
        /// Grid cells that own static surfaces, created on demand when surfaces are registered.
        /// </summary>
        internal Dictionary<Vector2Int, Area> areas = new Dictionary<Vector2Int, Area>();
        internal List<Surface> dynamicSurfaces = new List<Surface>(256);
        internal List<LightSource> lightSources = new List<LightSource>(16);
        #endregion

        #region Surfaces
        public class Surface
        {
            public Vector2 P1;
            public Vector2 P2;
            public bool IsDynamic;

            /// <summary>
            /// Compared with LightProjector.handledCounter so a surface is projected once per
            /// light.
            /// </summary>
            internal int handleCounter;
            /// <summary>
            /// Disabled surfaces are skipped by the projector but stay registered.
            /// </summary>
            internal bool enabled = true;

            public Surface(Vector2 p1, Vector2 p2, bool isDynamic)
            {
                P1 = p1;
                P2 = p2;
                IsDynamic = isDynamic;
            }
        }
        #endregion

        #region Areas
        public class Area
        {
            #region Properties
            public Vector2Int Position { get; private set; }
            public bool highlighted;
            public Color highlightColor;

            public List<Surface> Surfaces = new List<Surface>();
            #endregion

            public Area(Vector2Int position)
            {
                Position = position;
            }

            public int X => Position.x;
            public int Y => Position.y;

            /// <summary>
            /// RegisterSurface can reach the same cell several times, so repeat adds of the same
            /// instance are ignored.
            /// </summary>
            public void AddSurface(Surface surface)
            {
                if (Surfaces.Contains(surface))
                {
                    return;
                }
                Surfaces.Add(surface);
            }
        }
        #endregion

        #region Methods
        #region Surfaces
        public Surface AddSurface(Vector2 p1, Vector2 p2, bool isDynamic)
        {
            Surface surface = new Surface(p1, p2, isDynamic);
            RegisterSurface(surface);
            return surface;
        }

        public void AddSurface(Surface surface)
        {
            RegisterSurface(surface);
        }

        public void RemoveSurface(Surface surface)
        {
            if (surface.IsDynamic)
            {
                dynamicSurfaces.Remove(surface);
            }
            else
            {
                Debug.LogError("TODO");
            }
        }

        /// <summary>
        /// Dynamic surfaces only go into the flat list. Static ones are walked across the grid and
        /// added to every cell the segment actually crosses.
        /// </summary>
        void RegisterSurface(Surface surface)
        {
            #region Static
            if (surface.IsDynamic)
            {
                dynamicSurfaces.Add(surface);
                return;
            }
            // Four Bresenham walks run between the endpoint cells, shifted by 0 or AreaSize on
            // each axis, so neighbouring cells get tested too. For AreaSize 1 and a segment from
            // (0.5,0.5) to (2.5,1.5), the unshifted walk visits (0,0), (1,0), (2,1) and misses
            // (1,1). The walk shifted by (1,0) visits (-1,0), (0,0), (1,1).
            for (float i = 0; i < 2; i++)
                for (float j = 0; j < 2; j++)
                {
                    var start = GetAreaForPoint(surface.P1 - new Vector2(AreaSize * i, AreaSize * j), true);
                    var end = GetAreaForPoint(surface.P2 - new Vector2(AreaSize * i, AreaSize * j), true);

                    int x0 = start.X;
                    int y0 = start.Y;
                    int x1 = end.X; ;
                    int y1 = end.Y; ;
                    int dx = Abs(x1 - x0), sx = x0 < x1 ? 1 : -1;
                    int dy = Abs(y1 - y0), sy = y0 < y1 ? 1 : -1;
                    // Standard integer Bresenham error term: half the larger span, negative when y
                    // dominates.
                    int err = (dx > dy ? dx : -dy) / 2;
                    while (true)
                    {
                        {
                            var rect = new Rect(x0 * AreaSize, y0 * AreaSize, AreaSize, AreaSize);

                            // The walk only proposes cells; each is kept only if the real segment
                            // meets its rectangle.
                            if (LineIntersectsRect(surface.P1, surface.P2, rect))
                            {
                                var area = GetAreaAt(x0, y0, true);
                                area.AddSurface(surface);
                            }
                        }

                        if (x0 == x1 && y0 == y1) break;
                        var e2 = err;
                        if (e2 > -dx) { err -= dy; x0 += sx; }
                        if (e2 < dy) { err += dx; y0 += sy; }
                    }
                }
            #endregion
        }

        /// <summary>
        /// First rejects when the bounding boxes do not overlap. Then it accepts if the segment's x
        /// or y span lies strictly inside the rect. Otherwise it evaluates the line at the rect's
        /// left and right edges.
        /// </summary>
        public static bool LineIntersectsRect(Vector2 a, Vector2 b, Rect r)
        {
            double minX = Min(a.x, b.x);
            double maxX = Max(a.x, b.x);
            double minY = Min(a.y, b.y);
            double maxY = Max(a.y, b.y);
            if (r.xMin > maxX || r.xMax < minX) return false;
            if (r.yMin > maxY || r.yMax < minY) return false;

            if (r.xMin < minX && maxX < r.xMax) return true;
            if (r.yMin < minY && maxY < r.yMax) return true;

            // Line through a and b as y(x); the segment misses the rect only if both edge heights
            // are above it or both below it.
            Func<float, float> f = x => a.y - (x - a.x) * ((a.y - b.y) / (b.x - a.x));
            var y = f(r.xMin);
            var y2 = f(r.xMax);

            if (r.yMax < y && r.yMax < y2) return false;
            if (r.yMin > y && r.yMin > y2) return false;
            return true;
        }
        #endregion

        internal void AddLightSource(LightSource lightSource)
        {
            lightSources.Add(lightSource);
        }
        internal void RemoveLightSource(LightSource lightSource)
        {
            lightSources.Remove(lightSource);
        }

        #region Area

        public Area GetAreaForPoint(Vector2 point, bool create)
        {
            var position = GetGridPosition(point);
            return GetAreaAt(position, create);
        }

        /// <summary>
        /// Floors toward negative infinity, so AreaSize 0.5 maps (-0.2, 1.3) to (-1, 2).
        /// </summary>
        public Vector2Int GetGridPosition(Vector2 point)
        {
            var x = Mathf.FloorToInt(point.x / _areaSize);
            var y = Mathf.FloorToInt(point.y / _areaSize);
            return new Vector2Int(x, y);
        }
        public Area GetAreaAt(int x, int y, bool create)
            => GetAreaAt(new Vector2Int(x, y), create);

        /// <summary>
        /// With create false a missing cell returns null; with create true a new Area is stored
        /// under that key.
        /// </summary>
        public Area GetAreaAt(Vector2Int pos, bool create)
        {
            Area res = null;
            if (!areas.TryGetValue(pos, out res))
            {
                if (create)
                {
                    res = new Area(pos);
                    areas.Add(pos, res);

                }
                else
                {
                    return null;
                }
            }

            return res;
        }

        #endregion

        #region Editor
        void OnDrawGizmos()
        {
        }


        void OnValidate()
        {
            // An empty camera reference is filled from Camera.main.
            if (_followCamera == null)
            {
                _followCamera = Camera.main;
            }

            CallDelayer.Delay(() =>
            {
                if (this != null)
                {
                    if (Buffer != null)
                    {
                        Buffer.Initialize();
                    }
                }
            });
        }
        #endregion
        #endregion
        /// <summary>
        /// Holds the cell dictionary and dynamic surface list that GetInternalData and
        /// SetInernalData pass around.
        /// </summary>
        public class InternalData
        {
            public InternalData()
            {

            }

            internal Dictionary<Vector2Int, Area> areas = new Dictionary<Vector2Int, Area>();
            internal List<Surface> dynamicSurfaces = new List<Surface>();
        }
    }

    public static class CallDelayer
    {
        public static void Delay(System.Action function)
        {

        }
    }
}
