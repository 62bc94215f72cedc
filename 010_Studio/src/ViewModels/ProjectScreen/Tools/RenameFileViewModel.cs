using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.Helpers;

namespace Studio.ViewModels.ProjectScreen.Tools;

/// <summary>Renames a file in its folder: a new name that is a valid file name and not taken moves the file.</summary>
public class RenameFileViewModel : ReactiveObject
{
    private string _newFileName;

    public RenameFileViewModel(string path)
    {
        Path = path;
        _newFileName = FileToRename;
        Rename = ReactiveCommand.Create(() =>
        {
            File.Move(Path, NewPath);
            return NewPath;
        }, this.WhenAnyValue(x => x.NewFileName).Select(IsValidName));
    }

    public string Path { get; }

    public string FileToRename => System.IO.Path.GetFileName(Path);

    public bool IsScript => string.Equals(System.IO.Path.GetExtension(Path), FileExtensions.Evvivio, StringComparison.OrdinalIgnoreCase);

    public string NewFileName { get => _newFileName; set => this.RaiseAndSetIfChanged(ref _newFileName, value); }

    public string NewPath => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path)!, NewFileName);

    /// <summary>Moves the file; emits its new path.</summary>
    public ReactiveCommand<Unit, string> Rename { get; }

    private bool IsValidName(string name) =>
        !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0
        && name != FileToRename && !File.Exists(NewPath);
}
