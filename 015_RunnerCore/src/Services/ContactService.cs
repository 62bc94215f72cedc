using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Repositories;
using Runner.Core.Contacts.Tasks;

namespace Runner.Core.Services;

/// <summary>
/// <see cref="IContactService"/> over the file store: a Master task's project lies in its Project folder, and
/// the project it replaced, with that version, in its Rollback folder.
/// </summary>
public class ContactService : IContactService
{
    private readonly FileContactRepository _repository;

    public ContactService(FileContactRepository repository)
    {
        _repository = repository;
    }

    /// <inheritdoc/>
    public bool HasRollback(MasterTaskContact contact)
        => !string.IsNullOrEmpty(contact.RollbackProjectFilename) && File.Exists(contact.RollbackProjectFilename);

    /// <inheritdoc/>
    public string GetRollbackVersion(MasterTaskContact contact) => contact.RollbackProjectVersion;

    /// <inheritdoc/>
    public bool VerifyContact(MasterTaskContact contact)
        => _repository.Contacts.Contains(contact)
           && _repository.Contacts.Any(x => x is MasterConnectionContact && x.Guid == contact.MasterConnectionGuid);

    /// <summary>
    /// Stores a project downloaded from the Master as the task's project. The project it replaces, if any,
    /// becomes the rollback copy.
    /// </summary>
    public async Task UpdateProjectAsync(MasterTaskContact contact, MasterTaskInfo info)
    {
        contact.BuildPaths();
        var paths = (MasterTaskContactPaths)contact.Paths;
        if (File.Exists(contact.ProjectFilename))
        {
            Directory.CreateDirectory(paths.RollbackDirectory);
            contact.RollbackProjectFilename = Path.Combine(paths.RollbackDirectory, Path.GetFileName(contact.ProjectFilename));
            contact.RollbackProjectVersion = contact.Version;
            File.Move(contact.ProjectFilename, contact.RollbackProjectFilename, true);
        }

        Directory.CreateDirectory(paths.ProjectDirectory);
        contact.ProjectFilename = Path.Combine(paths.ProjectDirectory, info.ProjectName);
        await File.WriteAllBytesAsync(contact.ProjectFilename, info.Project);
        contact.MasterConnectionGuid = info.MasterConnectionContactId;
        contact.StoredMasterConnectionName = info.MasterConnectionName;
        contact.StoredMasterProjectId = info.ProjectId;
        contact.StoredMasterProjectName = info.ProjectName;
        contact.Version = info.ActualVersion;
        contact.DownloadDateTime = info.DownloadDateTime;
        _repository.Save(contact);
    }

    /// <inheritdoc/>
    public Task RollbackProjectAsync(MasterTaskContact contact)
    {
        File.Move(contact.RollbackProjectFilename, contact.ProjectFilename, true);
        contact.Version = contact.RollbackProjectVersion;
        contact.RollbackProjectFilename = null;
        contact.RollbackProjectVersion = null;
        _repository.Save(contact);
        return Task.CompletedTask;
    }
}
