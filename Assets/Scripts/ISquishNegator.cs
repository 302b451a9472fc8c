/// <summary>
/// Implementers supply one parameterless NegateSquish callback.
/// </summary>
public interface ISquishNegator
{
    void NegateSquish();
}
