/*
 * A per-actor threat test plus a spike-jump-sound flag.
 */
using TELMEVIO;

public interface IThreat
{
    bool IsThreatTo(PlatformActor actor);
    bool PlaySpikeJumpSound();
}
