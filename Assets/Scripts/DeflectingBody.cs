/*
 * Body subtype holding a direction for each axis and a Deflector reference.
 */
using TELMEVIO;

public class DeflectingBody : Body
{
    public int horizontalDirection;
    public int verticalDirection;

    public Deflector deflector;
}
