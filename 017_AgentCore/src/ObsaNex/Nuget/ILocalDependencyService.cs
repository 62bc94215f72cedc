namespace ObsaNex.Nuget
{
    /// <summary>
    /// Optional service that fetches and loads the packages a script project depends on; the
    /// robot uses it when the program registers one in Splat.
    /// </summary>
    public interface ILocalDependencyService
    {
        Task DownloadAndInitializationFromProjectAsync(string scriptPath);
    }
}
