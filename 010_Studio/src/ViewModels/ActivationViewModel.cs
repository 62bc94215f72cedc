using System.Reactive;
using System.Reactive.Linq;
using QLicense;
using ReactiveUI;
using Splat;
using Studio.Assistive;
using Studio.Interactions;
using VALVINOR.Engine.Fingerprint;

namespace Studio.ViewModels;

/// <summary>
/// The activation window: shows this machine's id and installs a chosen licence file.
/// </summary>
public class ActivationViewModel : ReactiveObject
{
    private string _licenseFilePath;

    public ActivationViewModel()
    {
        UID = GetMachineId();
        CopyUidCommand = ReactiveCommand.CreateFromObservable(() => SystemInteractions.CopyText.Handle(UID));
        ChooseFileCommand = ReactiveCommand.CreateFromObservable(() =>
            ShowFileDialogInteraction.Handle(Unit.Default).Do(path => LicenseFilePath = path).Select(_ => Unit.Default));
        OpenKnowledgeBaseCommand = ReactiveCommand.Create(KnowledgeBaseManager.OpenActivationInstructionsPage);
        ActivateCommand = ReactiveCommand.Create(Activate);
    }

    /// <summary>The machine id from the engine's fingerprint.</summary>
    public string UID { get; }

    public string LicenseFilePath { get => _licenseFilePath; set => this.RaiseAndSetIfChanged(ref _licenseFilePath, value); }

    public ReactiveCommand<Unit, Unit> CopyUidCommand { get; }
    public ReactiveCommand<Unit, Unit> ChooseFileCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenKnowledgeBaseCommand { get; }

    /// <summary>Copies the chosen file to the licence place; the licence check decides whether it is valid.</summary>
    public ReactiveCommand<Unit, LicenseInfo> ActivateCommand { get; }

    /// <summary>The view asks for the licence file; null when cancelled.</summary>
    public Interaction<Unit, string?> ShowFileDialogInteraction { get; } = new();

    internal static string GetMachineId()
    {
        var fingerprint = Locator.Current.GetService<ISystemFingerprint>();
        if (fingerprint is null)
        {
            return string.Empty;
        }

        fingerprint.GetInfo();
        return fingerprint.GetHashString();
    }

    private LicenseInfo Activate()
    {
        if (!string.IsNullOrEmpty(LicenseFilePath))
        {
            File.Copy(LicenseFilePath, AboutProductViewModel.LicenseFilePath, overwrite: true);
        }

        return Validate.ValidateLicenseByPath(null);
    }
}
