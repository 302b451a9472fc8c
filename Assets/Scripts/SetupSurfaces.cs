/*
 * On Start, registers each pair of transforms as a static surface on the manager, using their
 * localPosition values as endpoints.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetupSurfaces : MonoBehaviour
{
    #region Properties
    public LightsOut.LightingManager manager;
    [System.Serializable]
    public struct Surface
    {
        public Transform t1, t2;
    }
    public List<Surface> surfaces = new List<Surface>();
    #endregion

    #region Methods
    private void Start()
    {
        foreach (var surface in surfaces)
        {
            manager.AddSurface(surface.t1.localPosition, surface.t2.localPosition, false);
        }
    }
    #endregion
}
