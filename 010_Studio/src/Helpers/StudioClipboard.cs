using Avalonia.Input;
using Avalonia.Input.Platform;

namespace Studio.Helpers;

/// <summary>
/// The clipboard calls the Studio makes. Avalonia 11.3 doesn't let other classes implement its
/// <see cref="IClipboard"/>, so the Linux <see cref="ReplacementClipboard"/> and the window's clipboard
/// (<see cref="TopLevelClipboard"/>) share this one.
/// </summary>
internal interface IStudioClipboard
{
    Task<string?> GetTextAsync();
    Task SetTextAsync(string? text);
    Task ClearAsync();
    Task SetDataObjectAsync(IDataObject data);
    Task<string[]> GetFormatsAsync();
    Task<object?> GetDataAsync(string format);
}

/// <summary>
/// A window's own clipboard.
/// </summary>
internal sealed class TopLevelClipboard(IClipboard clipboard) : IStudioClipboard
{
    public Task<string?> GetTextAsync() => clipboard.GetTextAsync();
    public Task SetTextAsync(string? text) => clipboard.SetTextAsync(text);
    public Task ClearAsync() => clipboard.ClearAsync();
    public Task SetDataObjectAsync(IDataObject data) => clipboard.SetDataObjectAsync(data);
    public Task<string[]> GetFormatsAsync() => clipboard.GetFormatsAsync();
    public Task<object?> GetDataAsync(string format) => clipboard.GetDataAsync(format);
}
