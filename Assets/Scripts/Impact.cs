/*
 * Pooled impact effect. Init places it, turns it toward the struck side, scales both particle
 * shapes by size × 0.01 and toggles debris. After 8 seconds of Utilities.deltaTime it returns
 * itself to ImpactManager's pool, and disabling or destroying it drops it from the manager's list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Impact : MonoBehaviour
{
    float timer;
    public ParticleSystem particles1;
    public ParticleSystem particles2;
    public GameObject debris;
    internal void Init(Vector2 pos, ImpactManager.Side side, int size, bool debris)
    {
        transform.position = pos;
        gameObject.SetActive(true);
        timer = 0;
        // Bottom is unrotated; the other sides turn it 180 or ±90 degrees about z.
        switch (side)
        {
            case ImpactManager.Side.Top:
                transform.eulerAngles = new Vector3(0, 0, 180);
                break;
            case ImpactManager.Side.Bottom:
                transform.eulerAngles = new Vector3(0, 0, 0);
                break;
            case ImpactManager.Side.Left:
                transform.eulerAngles = new Vector3(0, 0, -90);
                break;
            case ImpactManager.Side.Right:
                transform.eulerAngles = new Vector3(0, 0, 90);
                break;
        }
        SetShapeSize(size, particles1);
        // Integer division: size 5 gives radius 2, i.e. 0.02 units.
        SetRadius(size / 2, particles2);
        this.debris.SetActive(debris);
    }

    private void SetShapeSize(int size, ParticleSystem particles)
    {
        var shape = particles.shape;
        var scale = shape.scale;
        scale.x = (size * 0.01f);
        shape.scale = scale;
    }

    private void SetRadius(int radius, ParticleSystem particles)
    {
        var shape = particles.shape;
        shape.radius = (radius * 0.01f);
    }

    void Update()
    {
        timer += Utilities.deltaTime;
        // Init resets timer, so a reused impact gets the full 8 seconds.
        if (timer >= 8)
        {
            ImpactManager.instance.impactPool.Return(this);
        }
    }

    private void OnDisable()
    {
        ImpactManager.instance.impacts.Remove(this);
    }

    private void OnDestroy()
    {
        ImpactManager.instance.impacts.Remove(this);
    }
}
