/*
 * Renders the lighting layer into an offscreen texture and shows the result as a sprite over the
 * scene. A lazily created orthographic camera draws only the manager's buffer layer into a 640 by
 * 360 RenderTexture, which is also published to shaders as the global texture "_LightingBuffer".
 * Initialize rebuilds the textures and sprite as needed and reapplies the manager's layer, sorting
 * and filter settings; it runs at Start and again whenever the screen size changes. Each
 * LateUpdate then asks LightProjector to rebuild every light's shadow mesh and rescales the sprite
 * to the camera's view.
 */
using System;
using UnityEngine;

namespace LightsOut
{
    public class Buffer : MonoBehaviour
    {
        #region Properties
        /// <summary>
        /// Filled on first access from this object's Camera, or a new one is added; orthographic is
        /// set only when the cache was empty.
        /// </summary>
        Camera _camera;
        public Camera Camera
        {
            get
            {
                if (_camera == null)
                {
                    _camera = GetComponent<Camera>();
                    if (_camera == null)
                    {
                        _camera = gameObject.AddComponent<Camera>();
                    }
                    _camera.orthographic = true;
                }
                return _camera;
            }
        }
        LightingManager _manager;
        public LightingManager Manager
        {
            get
            {
                if (_manager == null)
                {
                    _manager = GetComponentInParent<LightingManager>();
                }
                return _manager;
            }
        }
        /// <summary>
        /// Fixed at 640 by 360; the manager's own Resolution is not read here.
        /// </summary>
        public Vector2Int Resolution
        {
            get
            {
                return new Vector2Int(640, 360);
            }
        }

        public FilterMode FilterMode
        {
            get
            {
                if (Manager != null)
                {
                    return Manager.FilterMode;
                }
                return FilterMode.Bilinear;
            }
        }

        public SpriteRenderer lightbufferSprite;
        #endregion

        #region Internal Properties
        RenderTexture _renderTexture;
        Texture2D _texture;
        Sprite _sprite;

        #endregion

        #region Methods
        /// <summary>
        /// Destroy is deferred and is not allowed in edit mode, so DestroyImmediate is used outside
        /// play mode.
        /// </summary>
        public void HandleDestroy(UnityEngine.Object obj)
        {
            if (Application.isPlaying)
            {
                UnityEngine.Object.Destroy(obj);
            }
            else
            {
                UnityEngine.Object.DestroyImmediate(obj);
            }
        }
        public void Initialize()
        {
            // Resolution never changes, so in practice this branch runs only when the texture is
            // missing.
            if (_renderTexture == null || _renderTexture.width != Resolution.x || _renderTexture.height != Resolution.y)
            {
                if (_renderTexture != null)
                {
                    // The camera is detached first so it never targets a texture that is being
                    // destroyed.
                    Camera.targetTexture = null;
                    HandleDestroy(_renderTexture);
                }
                _renderTexture = new RenderTexture(Resolution.x, Resolution.y, 24);
                Shader.SetGlobalTexture("_LightingBuffer", _renderTexture);
            }
            if (_texture == null || _texture.width != Resolution.x || _texture.height != Resolution.y)
            {
                if (_texture != null)
                {
                    HandleDestroy(_texture);
                }
                if (_sprite != null)
                {
                    HandleDestroy(_sprite);
                }

                _texture = new Texture2D(Resolution.x, Resolution.y, TextureFormat.RGB24, false);

                // Full-texture rect with a centred pivot at 100 pixels per unit, so the unscaled
                // sprite is 6.4 by 3.6 units.
                _sprite = Sprite.Create(_texture, new Rect(Vector2.zero, new Vector2(Resolution.x, Resolution.y)), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
            }

            lightbufferSprite.transform.parent = transform;
            lightbufferSprite.sprite = _sprite;
            lightbufferSprite.gameObject.layer = Manager.ResultLayer.LayerIndex;
            lightbufferSprite.sortingLayerID = Manager.SortingLayer;
            lightbufferSprite.sortingOrder = Manager.SortingOrder;
            // The result sprite is visible only in play mode.
            lightbufferSprite.gameObject.SetActive(Application.isPlaying);

            _renderTexture.filterMode = _texture.filterMode = FilterMode;

            Camera.targetTexture = _renderTexture;
            Camera.cullingMask = Manager.BufferLayer.Mask;
        }

        public Vector2Int prevScreenSize;
        /// <summary>
        /// Rounds x and y to the nearest multiple of grid and leaves z unchanged; 1.26 with grid
        /// 0.5 gives 1.5.
        /// </summary>
        Vector3 Snap(Vector3 v, float grid)
        {
            v.x = Mathf.Round(v.x / grid) * grid;
            v.y = Mathf.Round(v.y / grid) * grid;
            return v;
        }

        /// <summary>
        /// The screen-size check runs before projection so the buffer is rebuilt before lights are
        /// drawn into it.
        /// </summary>
        void LateUpdate()
        {
            var newSize = new Vector2Int(LightingManager.ScreenWidth, LightingManager.ScreenHeight);
            if (newSize != prevScreenSize)
            {
                Initialize();
                prevScreenSize = newSize;
            }

            LightProjector.ProjectLights(Manager);

            // At 100 pixels per unit the sprite is height/100 units tall, so this scale makes it
            // twice orthographicSize; for size 5 the scale is 1000/360, about 2.78, giving 3.6 ×
            // 2.78 = 10 units.
            float scalingFactor = (Camera.orthographicSize * 200) / _texture.height;
            lightbufferSprite.transform.localScale = Vector2.one * scalingFactor;
        }

        private void Start()
        {
            Initialize();
        }
        #endregion
    }
}
