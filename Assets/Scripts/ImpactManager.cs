/*
 * Singleton that spawns impact effects. Both Impact overloads turn a pixel-grid position into
 * world space, take an Impact from the pool, initialise it and track it in impacts. instance is
 * set on deserialization, Awake fills the pool with 10, and Reset returns every tracked impact.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class ImpactManager : MonoBehaviour, ISerializationCallbackReceiver
{
    public enum Side
    {
        Top,
        Bottom,
        Left,
        Right
    }

    public static ImpactManager instance;
    public ImpactPool impactPool;
    internal List<Impact> impacts = new List<Impact>();

    void Awake()
    {
        impactPool.Init(10);
    }

    public void Impact(Body body, Side side, bool debris = false)
    {
        // Only the coordinate normal to the side moves onto the bounding-box edge; size is the box
        // extent along that side, e.g. the width for Top and Bottom.
        Vector2Int boxPos = body.pixelPosition;
        int size = 0;
        switch (side)
        {
            case Side.Top:
                boxPos.y = body.boundingBox.GetEdge(Axes.Vertical, 1);
                size = body.boundingBox.size.x;
                break;
            case Side.Bottom:
                boxPos.y = body.boundingBox.GetEdge(Axes.Vertical, -1);
                size = body.boundingBox.size.x;
                break;
            case Side.Left:
                boxPos.x = body.boundingBox.GetEdge(Axes.Horizontal, -1);
                size = body.boundingBox.size.y;
                break;
            case Side.Right:
                boxPos.x = body.boundingBox.GetEdge(Axes.Horizontal, 1);
                size = body.boundingBox.size.y;
                break;
        }
        Vector2 pos = body.environment.FromPixelGrid(boxPos);
        Impact impact = impactPool.Get();
        impact.Init(pos, side, size, debris);
        impacts.Add(impact);
    }

    public void Impact(Vector2Int pixelPos, Side side, int size, bool debris = false)
    {
        // Uses the default environment rather than a body's own.
        Vector2 pos = TELMEVIO.Environment.defaultInstance.FromPixelGrid(pixelPos);
        
        Impact impact = impactPool.Get();
        impact.Init(pos, side, size, debris);
        impacts.Add(impact);
    }

    public void OnBeforeSerialize(){}

    public void OnAfterDeserialize()
    {
        instance = this;
    }

    public void Reset()
    {
        // Works from the end; Remove does nothing if Impact.OnDisable already dropped the entry,
        // and the count check ends the loop either way.
        while (impacts.Count > 0)
        {
            Impact impact = impacts[impacts.Count - 1];
            impactPool.Return(impact);
            impacts.Remove(impact);
        }
    }
}
