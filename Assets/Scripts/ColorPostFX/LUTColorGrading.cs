/*
 * Blits the camera image through mat when it is set (pass 1 in linear color space, else pass 0),
 * or copies it unchanged, with both textures point-filtered.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LUTColorGrading : MonoBehaviour
{
    public Material mat;

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        src.filterMode = FilterMode.Point;
        if (dest != null)
        {
            dest.filterMode = FilterMode.Point;
        }
        
        if (mat == null)
        {
            Graphics.Blit(src, dest);
            return;
        }

        Graphics.Blit(src, dest, mat,
            QualitySettings.activeColorSpace == ColorSpace.Linear ? 1 : 0);
    }
}
