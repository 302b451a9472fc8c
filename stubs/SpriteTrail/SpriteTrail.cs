// Stand-in for the SpriteTrail asset's SpriteTrail component (global namespace), written for this .NET build.
// No trail is drawn; Reset clears the (empty) trail. The engine never calls it by itself.
using UnityEngine;

public class SpriteTrail : MonoBehaviour
{
    public void Reset() { }
}
