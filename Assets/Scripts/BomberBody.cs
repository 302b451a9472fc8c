/*
 * A Body subtype with no members of its own. Bullet uses its type to skip impact effects.
 */
using UnityEngine;

public class BomberBody : TELMEVIO.Body
{
}
