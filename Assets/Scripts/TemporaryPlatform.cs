/*
 * Declares no members of its own, so it behaves exactly as BoxEntity2.
 */
using UnityEngine;

public class TemporaryPlatform : BoxEntity2
{

}
