namespace EVVIVIO.Recorder;

/// <inheritdoc cref="IAbstractFactory{T}" />
public sealed class AbstractFactory<T> : IAbstractFactory<T>
{
    private readonly Func<T> _factory;

    /// <summary>
    /// Initializes a new instance of the <see cref="AbstractFactory{T}"/> class.
    /// </summary>
    /// <param name="factory">The factory.</param>
    /// <exception cref="System.ArgumentNullException">factory.</exception>
    public AbstractFactory(Func<T> factory)
    {
        // A null delegate fails at construction instead of on the first Create call.
        ArgumentNullException.ThrowIfNull(factory);
        _factory = factory;
    }

    /// <inheritdoc/>
    public T Create() => _factory.Invoke();
}
