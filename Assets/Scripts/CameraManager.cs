/*
 * Drives the main camera in LateUpdate. It eases zoom toward 1 or 2, and eases position toward a
 * fixed home point or a follow target. It adds a decaying shake offset, then copies orthographic
 * size and position to the sync cameras. It also keeps the UI and credits viewports aligned with
 * the main camera, feeds the pixel-perfect ratio to lighting, and applies the current theme's LUT
 * filter. Rumble raises the shake; Reset restores defaults and Position snaps the transform
 * without easing or shake.
 */
using LightsOut;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;
using Miremex;

//just a little camera script. Nothing fancy going on here.
public class CameraManager : MonoBehaviour
{
    public static CameraManager instance;

    public Vector3 pos;
    /// <summary>
    /// Current shake radius in world units; each ApplyRumble call decays it toward rumbleConstant.
    /// </summary>
    public float rumbleIntensity;
    /// <summary>
    /// Horizontal bias, applied as -rumbleDirection on x and decaying toward 0.
    /// </summary>
    private float rumbleDirection;
    public float zoom;
    public List<Camera> syncCams;

    private bool firstFrame = true;
    private Camera cam;
    public PixelPerfectCamera ppc;
    public LightingManager lightingManager;
    /// <summary>
    /// The level rumbleIntensity settles at; a nonzero value gives continuous shake.
    /// </summary>
    internal float rumbleConstant;
    public CameraFilterPack_Lut_TestMode lutEffect;
    public Camera uiCam;
    public Camera creditsCam;
    public Canvas canvas;

    /// <summary>
    /// When true, zoom eases toward 2; otherwise toward 1.
    /// </summary>
    internal bool zooming;

    public bool follow;
    public Vector2 target;

    void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
        lutEffect = GetComponent<CameraFilterPack_Lut_TestMode>();
        transform.position = ApplyRumble(pos);
        for (int i = 0; i < syncCams.Count; i++)
        {
            var c = syncCams[i];
            // Also done here so the synced cameras match before the first LateUpdate.
            c.orthographicSize = cam.orthographicSize;
            c.transform.position = cam.transform.position;
        }

        ppc.stretchFill = UserSettings.scaleMode == UserSettings.ScaleMode.Stretched;

        var rect = cam.rect;
        rect.width += 0.0001f;
        uiCam.rect = rect;
        creditsCam.rect = rect;
    }

    private void Start()
    {
        // The same viewport copy as in Awake runs again here and in every LateUpdate, so the UI
        // and credits cameras keep tracking later changes to the main camera's rect.
        var rect = cam.rect;
        rect.width += 0.0001f;
        uiCam.rect = rect;
        creditsCam.rect = rect;
    }

    void LateUpdate()
    {
        if (firstFrame)
        {
            firstFrame = false;
        }

        if (zooming) {
            // Exponential easing: each frame closes 6·dt of the remaining gap, about 10% per frame
            // at 60 fps. Lerp alone never quite reaches 2, hence the snap at 1.99.
            zoom = Mathf.Lerp(zoom, 2, Utilities.deltaTime * 6);
            if (zoom > 1.99f) {
                zoom = 2;
            }
        } else {
            // Zooming out eases faster (10·dt) and snaps once below 1.01.
            zoom = Mathf.Lerp(zoom, 1, Utilities.deltaTime * 10);
            if (zoom < 1.01f) {
                zoom = 1;
            }
        }

        // The fixed home position, the same value Reset uses. This local shadows the field, so
        // this.pos means the field.
        var pos = new Vector3(3.12f, 1.76f, -10);

        if (follow) {
            // Following eases more slowly and never snaps. Lerping toward a Vector2 target pulls z
            // toward 0, so z is forced back to -10.
            this.pos = Vector3.Lerp(this.pos, target, Utilities.deltaTime * 2);
            this.pos.z = -10;
        } else {
            this.pos = Vector3.Lerp(this.pos, pos, Utilities.deltaTime * 10);
            // Snaps once within 0.02 units, so the lerp doesn't keep taking ever-smaller steps.
            if (Vector2.Distance(this.pos, pos) < 0.02f) {
                this.pos = pos;
            }
        }

        transform.position = ApplyRumble(this.pos);
        // Zoom becomes the transform scale 1/zoom; for example, zoom 2 gives scale 0.5.
        transform.localScale = Vector3.one / zoom;

        for (int i = 0; i < syncCams.Count; i++)
        {
            var c = syncCams[i];
            c.orthographicSize = cam.orthographicSize;
            c.transform.position = cam.transform.position;
        }
        // The UI camera sits at the home position, without shake or follow.
        uiCam.transform.position = pos;
        var rect = cam.rect;
        rect.width += 0.0001f;
        uiCam.rect = rect;
        creditsCam.rect = rect;
        lightingManager.PixelSize = ppc.pixelRatio;
        var theme = ThemeManager.instance.GetTheme(LevelManager.instance.level.theme);
        // A theme with no LUT, or a blend of zero, turns the filter off instead of running it at
        // zero strength.
        if (theme.lut == null || theme.lutAmount == 0) {
            lutEffect.enabled = false;
        } else {
            lutEffect.LutTexture = theme.lut;
            lutEffect.Blend = theme.lutAmount;
            lutEffect.enabled = true;
        }
        ppc.stretchFill = UserSettings.scaleMode == UserSettings.ScaleMode.Stretched;
    }

    public void Reset() {
        rumbleIntensity = 0;
        rumbleConstant = 0;
        zooming = false;
        zoom = 1;
        follow = false;
        pos = new Vector3(3.12f, 1.76f, -10);
    }

    //makes the camera rumble
    public void Rumble(float direction, float intensity = 0.05f)
    {
        // A stronger rumble overrides a weaker one, but a weaker call never shrinks an ongoing
        // shake; the direction is always replaced.
        if (intensity > rumbleIntensity)
        {
            rumbleIntensity = intensity;
        }
        rumbleDirection = direction;
    }

    //offsets a vector by the current rumble
    private Vector3 ApplyRumble(Vector3 v)
    {
        //don't shake if game is paused
        if (Time.timeScale == 0)
            return v;

        // The offset is a random point within a sphere of radius rumbleIntensity, shifted by
        // -rumbleDirection on x; z is dropped so depth never changes.
        Vector3 shake = Random.insideUnitSphere * rumbleIntensity + new Vector3(-rumbleDirection, 0);
        shake.z = 0;
        // Decay uses unscaled time and runs before the setting check, so the shake keeps fading
        // even while camera shake is switched off.
        rumbleIntensity = Mathf.Lerp(rumbleIntensity, rumbleConstant, Time.unscaledDeltaTime * 9);
        rumbleDirection = Mathf.Lerp(rumbleDirection, 0, Time.unscaledDeltaTime * 9);

        if (!UserSettings.cameraShake) {
            return v;
        }

        return v + shake;
    }

    internal void Position() {
        // Snaps straight to pos, without rumble, and moves only the sync cameras' positions, not
        // their sizes.
        transform.position = pos;
        for (int i = 0; i < syncCams.Count; i++)
        {
            syncCams[i].transform.position = cam.transform.position;
        }
    }
}
