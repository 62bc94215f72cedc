namespace VALVINOR.Enums;

/// <summary>
/// What a file path chooser picks. The parts write the same choice under several names, so the
/// aliases share the value of the member they stand for.
/// </summary>
public enum FileType
{
    File,
    Directory,
    SaveFile,
    OpenFile = File,
    Dir = Directory,
    Folder = Directory,
    file = File,
    directory = Directory
}
