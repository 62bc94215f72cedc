namespace Runner.Core.Arguments;

/// <summary>
/// What a view's open-file dialog is asked to show (the view models' ShowFileDialog interaction).
/// </summary>
public class FileDialogArgs
{
    /// <summary>
    /// The file chosen so far.
    /// </summary>
    public string FileName { get; set; }

    public DialogArgsFileType FileType { get; set; }

    public List<OpenFileDialogFilter> Filters { get; } = new();
}

public enum DialogArgsFileType
{
    Image,
    EvvivioProject
}

/// <summary>
/// A named group of file extensions (without the dot).
/// </summary>
public class OpenFileDialogFilter
{
    public string FilterName { get; set; }

    public List<string> Extensions { get; } = new();
}
