/*
 * Forwards squish negation to the linked Bomber, which explodes immediately.
 */
using UnityEngine;

public class BomberLidNegator : MonoBehaviour, ISquishNegator
{
    public Bomber bomber;

    public void NegateSquish()
    {
        bomber.NegateSquish();
    }
}
