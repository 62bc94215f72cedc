namespace Studio.Helpers;

/// <summary>The Studio's file kinds: a script, and the project file that lists a folder's scripts and files.</summary>
public static class FileExtensions
{
    public const string Evvivio = ".evvivio";

    public const string Evdador = ".evdador";
}
