using System.Reactive;
using System.Reactive.Linq;
using QLicense;
using ReactiveUI;
using Splat;
using Studio.Interactions;
using VALVINOR.Diagnostic;
using VALVINOR.Engine.Fingerprint;
using VALVINOR.Extensions;

namespace Studio.ViewModels;

/// <summary>
/// The About panel: version, machine id, licence (add, delete) and the log export.
/// </summary>
public class AboutProductViewModel : ReactiveObject
{
    /// <summary>Where the licence file lives: the file QLicense checks when no path is given.</summary>
    public static string LicenseFilePath => Path.Combine(AppContext.BaseDirectory, "license.lic");

    private bool _isShowed;
    private LicenseInfo _licenseInfo;

    public AboutProductViewModel()
    {
        LicenseInfo = Validate.ValidateLicenseByPath(null);
        Guid = ActivationViewModel.GetMachineId();

        CopyGuid = ReactiveCommand.CreateFromObservable(() => SystemInteractions.CopyText.Handle(Guid));
        AddLicense = ReactiveCommand.CreateFromTask(async () =>
        {
            await DialogInteractions.ShowActivationDialog.Handle(new ActivationViewModel());
            LicenseInfo = Validate.ValidateLicenseByPath(null);
        });
        DeleteLicense = ReactiveCommand.CreateFromTask(async () =>
        {
            if (!await ConfirmLicenseDeletion.Handle(Unit.Default))
            {
                return;
            }

            try
            {
                File.Delete(LicenseFilePath);
                LicenseInfo = Validate.ValidateLicenseByPath(null);
                await ShowDeletionResult.Handle((true, string.Empty));
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                await ShowDeletionResult.Handle((false, e.Message));
            }
        });
        UnloadingLogsCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            var path = await ShowSaveFileDialogInteraction.Handle(DiagnosticsCollectionManager.GetUniqueName());
            if (!string.IsNullOrEmpty(path))
            {
                await Task.Run(() => DiagnosticsCollectionManager.CollectDiagnostics(path));
            }
        });
        CloseViewCommand = ReactiveCommand.Create(() => { IsShowed = false; });
    }

    public bool IsShowed { get => _isShowed; set => this.RaiseAndSetIfChanged(ref _isShowed, value); }

    public string ProductVersion => "3.0.30.21418";

    /// <summary>This machine's id, the one a licence is issued for.</summary>
    public string Guid { get; }

    public LicenseInfo LicenseInfo
    {
        get => _licenseInfo;
        private set
        {
            this.RaiseAndSetIfChanged(ref _licenseInfo, value);
            this.RaisePropertyChanged(nameof(CanAddLicense));
            this.RaisePropertyChanged(nameof(CanDeleteLicense));
        }
    }

    public bool CanAddLicense => LicenseInfo.Status != LicenseStatus.Verified;

    /// <summary>A licence file is there (valid or not).</summary>
    public bool CanDeleteLicense => LicenseInfo.Status != LicenseStatus.EmptyFiles;

    public ReactiveCommand<Unit, Unit> CopyGuid { get; }
    public ReactiveCommand<Unit, Unit> AddLicense { get; }
    public ReactiveCommand<Unit, Unit> DeleteLicense { get; }
    public ReactiveCommand<Unit, Unit> UnloadingLogsCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseViewCommand { get; }

    public Interaction<Unit, bool> ConfirmLicenseDeletion { get; } = new();

    public Interaction<(bool success, string message), Unit> ShowDeletionResult { get; } = new();

    /// <summary>Input: the suggested archive path; output: the chosen one, empty when cancelled.</summary>
    public Interaction<string, string> ShowSaveFileDialogInteraction { get; } = new();
}
