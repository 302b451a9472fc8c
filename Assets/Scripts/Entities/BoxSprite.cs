using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class BoxSprite : ScriptableObject
{
    // 3 x 3 slices, top row first: corners, edges and centre
    public List<Sprite> sprites;

    /// <summary>
    /// A one-row box takes top-row slices. Size (4,3) with position (3,0) gives index 8.
    /// </summary>
    internal Sprite GetSprite(Vector2Int position, Vector2Int size)
    {
        int column = position.x == 0 ? 0 : (position.x == size.x - 1 ? 2 : 1);
        int row = position.y == size.y - 1 ? 0 : (position.y == 0 ? 2 : 1);
        return sprites[row * 3 + column];
    }
}
