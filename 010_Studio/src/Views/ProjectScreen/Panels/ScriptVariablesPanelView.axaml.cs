/*
 * Shows the script variables in a data grid bound to the view model and keeps the selected
 * variable in sync both ways. While the context is disabled, the view swaps to its secondary
 * content. The rename menu item runs the view model's rename command, and the rename interaction
 * is answered by a modal dialog whose boolean result goes back to the view model. All bindings end
 * when the view deactivates.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.ViewModels.ProjectScreen.Panels;
using UI.Controls;
using System.Reactive.Disposables;
using Studio.Views.ProjectScreen.Tools;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace Studio.Views.ProjectScreen.Panels;
public partial class ScriptVariablesPanelView : ReactiveUserControl<VariablesPanelViewModel>
{
	public ScriptVariablesPanelView()
	{
		InitializeComponent();
		this.WhenActivated(registerClosures =>
		{
            this.OneWayBind(
                ViewModel,
                vm => vm.Variables,
                v => v.variablesDataGrid.ItemsSource)
                .DisposeWith(registerClosures);

            // Re-runs layout whenever the count changes, not only when the collection instance
            // itself is replaced.
            this.WhenAnyValue(x => x.ViewModel.Variables.Count)
                .Subscribe(_ =>
                {
                    variablesDataGrid.UpdateLayout();
                }).DisposeWith(registerClosures);

            this.OneWayBind(ViewModel,
                vm => vm.IsContextDisabled,
                v => v.toggleableViewHostContent.IsSecondaryContentActive)
                .DisposeWith(registerClosures);

            this.Bind(
                ViewModel,
                vm => vm.SelectedVariable,
                v => v.variablesDataGrid.SelectedItem)
                .DisposeWith(registerClosures);

            this.BindCommand(
                ViewModel,
                vm => vm.RenameVariableCommand,
                v => v.renameMenuItem)
                .DisposeWith(registerClosures);

			this.BindInteraction(
				ViewModel,
				vm => vm.ShowVariableRenameDialog,
				RenameVariableDialogHandler)
				.DisposeWith(registerClosures);
        });
    }

	/// <summary>
	/// Builds a centred, owned modal window around a RenameVariableView for the interaction's
	/// input, and completes once the dialog's result is set as the interaction output.
	/// </summary>
	private IObservable<Unit> RenameVariableDialogHandler(IInteractionContext<RenameVariableViewModel, bool> interaction)
	{
		return Observable.FromAsync(async () =>
		{
			var window = new Window()
			{
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				Content = new RenameVariableView
				{
					ViewModel = interaction.Input
				},
				ShowInTaskbar = false,
				MinWidth = 550,
				MinHeight = 200,
				Title = UIElements.RenameVariableView_Title,
				SizeToContent = SizeToContent.WidthAndHeight,
			};

			var result = await window.ShowDialog<bool>(this.GetWindow());
			interaction.SetOutput(result);
		}, RxApp.MainThreadScheduler);
	}
}
