using System.Reactive;
using ReactiveUI;
using Studio.Assistive;

namespace Studio.ViewModels.ProjectScreen.Tools.DependencyManager;

/// <summary>The licences an install asks to accept: accept or decline closes the window with <see cref="IsConfirmed"/> set.</summary>
public class NugetLicenseConfirmViewModel : ReactiveObject
{
    public NugetLicenseConfirmViewModel()
    {
        AcceptCommand = ReactiveCommand.CreateFromObservable(() =>
        {
            IsConfirmed = true;
            return CloseWindowInteraction.Handle(Unit.Default);
        });
        DeclineCommand = ReactiveCommand.CreateFromObservable(() =>
        {
            IsConfirmed = false;
            return CloseWindowInteraction.Handle(Unit.Default);
        });
        OpenLinkLicenseCommand = ReactiveCommand.Create<string?>(url =>
        {
            if (!string.IsNullOrEmpty(url))
            {
                KnowledgeBaseManager.OpenInBrowser(url);
            }
        });
    }

    public List<NugetLicenseConfirmModel> LicenseConfirmModels { get; set; } = new();

    public bool IsConfirmed { get; private set; }

    public ReactiveCommand<Unit, Unit> AcceptCommand { get; }
    public ReactiveCommand<Unit, Unit> DeclineCommand { get; }
    public ReactiveCommand<string?, Unit> OpenLinkLicenseCommand { get; }
    public Interaction<Unit, Unit> CloseWindowInteraction { get; } = new();
}
