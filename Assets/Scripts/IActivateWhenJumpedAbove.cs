/// <summary>
/// Implementers supply one parameterless JumpedAbove callback.
/// </summary>
public interface IActivateWhenJumpedAbove
{
    void JumpedAbove();
}
