/*
 * Collects snapshots of bodies, each pairing a body with its bounding box at the moment of
 * recording, a color and an optional message, and exposes the most recently deserialized Recorder
 * through a static field.
 */
using System.Collections.Generic;
using UnityEngine;

public class Recorder : MonoBehaviour, ISerializationCallbackReceiver
{
    [System.Serializable]
    public class BodyState
    {
        public TELMEVIO.Body body;
        public TELMEVIO.BoundingBox boundingBox;
        public string message;
        public Color color;
    }

    public static Recorder instance;
    public List<BodyState> states;

    public void Record(TELMEVIO.Body body, Color color, string message = null)
    {
        states.Add(new BodyState() { body = body, boundingBox = body.boundingBox, message = message, color = color });
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        instance = this;
    }
}
