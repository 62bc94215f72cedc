using Runner.Core.Contacts.Tasks;

namespace Runner.Core.Services;

/// <summary>
/// The Runner's work on stored task contacts that the edit dialogs ask for (from Splat's locator).
/// </summary>
public interface IContactService
{
    /// <summary>
    /// The task keeps the project it had before the last download.
    /// </summary>
    bool HasRollback(MasterTaskContact contact);

    /// <summary>
    /// The Master version of that previous project.
    /// </summary>
    string GetRollbackVersion(MasterTaskContact contact);

    /// <summary>
    /// The task is stored and its Master connection still exists.
    /// </summary>
    bool VerifyContact(MasterTaskContact contact);

    /// <summary>
    /// Puts the previous project back in place of the current one.
    /// </summary>
    Task RollbackProjectAsync(MasterTaskContact contact);
}
