namespace EVVIVIO.Recorder;

/// <summary>
/// Creates a new instance of <typeparamref name="T"/> on each call.
/// </summary>
/// <typeparam name="T">The created type.</typeparam>
public interface IAbstractFactory<out T>
{
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    T Create();
}
