namespace BR.Master.Templates;

/// <summary>A user template stored on the Master, as the template dialogs list it (by name).</summary>
public interface ITemplateInfo
{
    string Name { get; }
}
