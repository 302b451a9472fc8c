/*
 * Uses BoxEntity with the base BoxSpritePart as its part type.
 */
using UnityEngine;
using Miremex;
public class BoxEntityDefault : BoxEntity<BoxSpritePart>
{
}
