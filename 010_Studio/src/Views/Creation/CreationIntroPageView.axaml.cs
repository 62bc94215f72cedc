using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.Creation;

namespace Studio.Views.Creation;

public class CreationIntroPageView : ReactiveUserControl<CreationIntroPageViewModel> {
    internal Button createProjectButton;
    internal Button createScriptButton;

    public CreationIntroPageView() {
        InitializeComponent();
        // Bindings are disposed on deactivation, so each activation binds once without stacking
        // handlers.
        this.WhenActivated(d => {
            this.BindCommand(ViewModel, vm => vm.NavigateToProjectPageCommand, v => v.createProjectButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateToScriptPageCommand, v => v.createScriptButton).DisposeWith(d);
        });
    }

    /// <summary>
    /// Lookups use the XAML x:Name strings; renaming either button leaves its field null and
    /// unbound.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true) {
        if (loadXaml) {
            AvaloniaXamlLoader.Load(this);
        }

        this.createProjectButton = this.FindNameScope()?.Find<Button>("createProjectButton");
        this.createScriptButton = this.FindNameScope()?.Find<Button>("createScriptButton");
    }
}
