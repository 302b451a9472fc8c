/*
 * Serializable wrapper for one layer index; Mask is the matching single bit (layer 8 gives 256),
 * and Set ignores indexes outside 0..31.
 */
using System;
using UnityEngine;


[Serializable]
public class SingleUnityLayer
{
    #region Properties
    [SerializeField] int m_LayerIndex = 0;
    public int LayerIndex { get { return m_LayerIndex; } }
    public int Mask { get { return 1 << m_LayerIndex; } }
    #endregion


    #region Methods
    public void Set(int _layerIndex)
    {
        if (_layerIndex >= 0 && _layerIndex < 32)
        {
            m_LayerIndex = _layerIndex;
        }
    }
    #endregion
}
