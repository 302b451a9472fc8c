/*
 * Serializable concrete Pool<Impact>, so ImpactManager can expose it as an Inspector field.
 */
using UnityEngine;

[System.Serializable]
public class ImpactPool : Pool<Impact>
{
}
