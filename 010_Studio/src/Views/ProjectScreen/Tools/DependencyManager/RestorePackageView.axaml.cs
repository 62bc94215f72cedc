/*
 * Window code-behind that binds a loading message and load and close buttons to its view model
 * while active, and closes itself when the view model raises its close interaction.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Tools.DependencyManager;
using Studio.Localization;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Studio.Views.ProjectScreen.Tools.DependencyManager;

public partial class RestorePackageView : ReactiveWindow<RestorePackageViewModel>
{
	public RestorePackageView()
	{
		InitializeComponent();
		// Bindings are tied to activation and disposed through d on deactivation.
		this.WhenActivated(d =>
		{
			this.Bind(ViewModel, vm => vm.LoadingMessage, v => v.tbLoadingMessage.Text).DisposeWith(d);
			this.BindCommand(ViewModel, vm => vm.LoadCommand, v => v.btnLoad).DisposeWith(d);
			this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.btnClose).DisposeWith(d);
			this.BindInteraction(ViewModel, vm => vm.CloseWindowInteraction, CloseWindowHandler)
				.DisposeWith(d);
		});

		Title = UIElements.RestorePackageWindow_Title;
	}

	private IObservable<Unit> CloseWindowHandler(IInteractionContext<Unit, Unit> context)
	{
		// Close runs on the main-thread scheduler because window calls belong on the UI thread;
		// setting output then completes the interaction for the view model.
		return Observable.Start(() =>
		{
			Close();
			context.SetOutput(Unit.Default);
		}, RxApp.MainThreadScheduler);
	}
}
