/*
 * Holds the SpriteRenderer of one cell drawn by BoxSpriteRenderer.
 */
using UnityEngine;

public class BoxSpritePart : MonoBehaviour
{
    public SpriteRenderer sprite;
}
