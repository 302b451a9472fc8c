// Stand-in for the Camera Filter Pack image effects (global namespace), written for this .NET build.
// The filters hold the values the game sets; nothing is rendered.
// (CameraFilterPack_Lut_TestModeDuplicate is project code and is not here.)
using UnityEngine;

public class CameraFilterPack_Lut_TestMode : MonoBehaviour
{
    public Texture2D LutTexture;
    public float Blend = 1f;
}

public class CameraFilterPack_3D_Anomaly : MonoBehaviour
{
    public float Intensity;
}

public class CameraFilterPack_Distortion_Dissipation : MonoBehaviour
{
    public float Dissipation;
}

public class CameraFilterPack_FX_DigitalMatrixDistortion : MonoBehaviour
{
    public float Distortion;
}
