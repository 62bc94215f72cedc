using System.Collections.ObjectModel;
using ReactiveUI;
using Studio.Helpers;
using Studio.Project;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>
/// The project as the tree panel shows it: its files under their folders, rebuilt from <see cref="Project"/> after
/// each change, and filtered by a text.
/// </summary>
public class ProjectTreeViewModel : ReactiveObject
{
    private ObservableCollection<ProjectTreeItemViewModel> _children = new();
    private string _name = string.Empty;
    private bool _isChanged;
    private string? _savedFilePath;

    public ProjectTreeViewModel(RobotizationProject project, bool isNew = false)
    {
        Project = project;
        _savedFilePath = isNew ? null : project.FilePath;
        project.Namespaces.CollectionChanged += (_, _) => IsChanged = true;
        Rebuild();
    }

    public RobotizationProject Project { get; }

    public string Name { get => _name; private set => this.RaiseAndSetIfChanged(ref _name, value); }

    /// <summary>The project's folder, where the paths in its scripts start.</summary>
    public string DirectoryPath => Project.Directory;

    /// <summary>The project file is to be written (a file was added, removed, renamed or set as main).</summary>
    public bool IsChanged { get => _isChanged; set => this.RaiseAndSetIfChanged(ref _isChanged, value); }

    public ObservableCollection<ProjectTreeItemViewModel> Children { get => _children; private set => this.RaiseAndSetIfChanged(ref _children, value); }

    public IEnumerable<ProjectTreeFileViewModel> Files => Flatten(Children).OfType<ProjectTreeFileViewModel>();

    /// <summary>Builds the tree anew from the project's files, folders first, each level by name.</summary>
    public void Rebuild(string? filter = null)
    {
        Name = Project.Name;
        var root = new ProjectTreeFolderViewModel(string.Empty);
        foreach (var file in Project.Files.OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
        {
            var parts = file.Split('/', '\\');
            var folder = root;
            foreach (var part in parts[..^1])
            {
                folder = folder.Children.OfType<ProjectTreeFolderViewModel>().FirstOrDefault(f => f.Title == part)
                         ?? Add(folder, new ProjectTreeFolderViewModel(part));
            }

            Add(folder, new ProjectTreeFileViewModel(this, file));
        }

        Children = root.Children;
        ApplyFilter(filter);
    }

    /// <summary>Hides the files whose name does not hold <paramref name="filter"/> and the folders left empty.</summary>
    public void ApplyFilter(string? filter)
    {
        foreach (var item in Children)
        {
            item.ApplyFilter(filter?.Trim() ?? string.Empty);
        }
    }

    public void Save()
    {
        Project.Save(_savedFilePath);
        _savedFilePath = Project.FilePath;
        IsChanged = false;
    }

    private static T Add<T>(ProjectTreeFolderViewModel folder, T item) where T : ProjectTreeItemViewModel
    {
        var index = item is ProjectTreeFolderViewModel ? folder.Children.Count(c => c is ProjectTreeFolderViewModel) : folder.Children.Count;
        folder.Children.Insert(index, item);
        return item;
    }

    private static IEnumerable<ProjectTreeItemViewModel> Flatten(IEnumerable<ProjectTreeItemViewModel> items) =>
        items.SelectMany(item => item is ProjectTreeFolderViewModel folder ? Flatten(folder.Children).Prepend(item) : new[] { item });
}

public abstract class ProjectTreeItemViewModel : ReactiveObject
{
    private bool _isExpanded = true;
    private bool _isVisible = true;

    public abstract string Title { get; }

    public bool IsExpanded { get => _isExpanded; set => this.RaiseAndSetIfChanged(ref _isExpanded, value); }

    public bool IsVisible { get => _isVisible; set => this.RaiseAndSetIfChanged(ref _isVisible, value); }

    public abstract bool ApplyFilter(string filter);
}

public class ProjectTreeFolderViewModel : ProjectTreeItemViewModel
{
    public ProjectTreeFolderViewModel(string title)
    {
        Title = title;
    }

    public override string Title { get; }

    public ObservableCollection<ProjectTreeItemViewModel> Children { get; } = new();

    public override bool ApplyFilter(string filter)
    {
        var anyVisible = false;
        foreach (var child in Children)
        {
            anyVisible |= child.ApplyFilter(filter);
        }

        return IsVisible = anyVisible || filter.Length == 0;
    }
}

public class ProjectTreeFileViewModel : ProjectTreeItemViewModel
{
    public ProjectTreeFileViewModel(ProjectTreeViewModel tree, string relativePath)
    {
        Tree = tree;
        RelativePath = relativePath;
    }

    public ProjectTreeViewModel Tree { get; }

    /// <summary>The path relative to the project's folder, as the project file keeps it.</summary>
    public string RelativePath { get; }

    public string FullPath => Tree.Project.GetFullPath(RelativePath);

    public override string Title => Path.GetFileName(RelativePath);

    public bool IsMain => string.Equals(Tree.Project.MainScript, RelativePath, StringComparison.Ordinal);

    public bool IsNotExist => !File.Exists(FullPath);

    public bool IsEvvivioScriptFile => string.Equals(Path.GetExtension(RelativePath), FileExtensions.Evvivio, StringComparison.OrdinalIgnoreCase);

    public override bool ApplyFilter(string filter) =>
        IsVisible = Title.Contains(filter, StringComparison.CurrentCultureIgnoreCase);
}
