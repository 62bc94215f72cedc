/*
 * Avalonia view that, while active, binds its edit button to the view model's EditProperty command
 * and hooks up the editor dialog interaction.
 */
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using VALVINOR.Core.Attributes;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract(nameof(ButtonStepPropertyView))]
[PropertyView(new[] { "ExpressionArguments", "DictionarySettings" })]
public partial class ButtonStepPropertyView : ReactiveUserControl<StepPropertyValueEditorViewModel>
{
    public ButtonStepPropertyView()
    {
        InitializeComponent();

        // Bindings are added to d so that deactivation disposes them, and reactivation does not
        // stack duplicate bindings.
        this.WhenActivated(d =>
        {
            this.BindCommand(ViewModel,
                    vm => vm.EditProperty,
                    v => v.EditButton)
                .DisposeWith(d);

            this.BindShowEditorDialogInteraction()
                .DisposeWith(d);
        });
    }
}
