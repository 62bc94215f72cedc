namespace ObsaNex.MasterConnection;

/// <summary>
/// An access token for the Master server and its validity window, fetched again by <see cref="RefreshAsync"/>.
/// </summary>
public interface IAccessToken
{
    bool IsInitialized { get; }
    string Value { get; }
    DateTimeOffset ValidFrom { get; }
    DateTimeOffset ValidTo { get; }

    Task RefreshAsync(CancellationToken cancellationToken = default);
    void Deinitialize();
}
