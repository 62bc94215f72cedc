/*
 * Binds the project-creation form to its view model while the view is active: name and description
 * edit two-way, the buttons run Create and GoBack, and the busy indicator tracks Create.
 */
using System;
using System.Reactive.Disposables;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.Master.Projects.Setup;

namespace Studio.Views.Master.Projects.Setup;

public partial class MasterProjectCreatingView : ReactiveUserControl<MasterProjectCreatingViewModel>
{
    public MasterProjectCreatingView()
    {
        this.InitializeComponent();

        // Each subscription is tied to d so that it is released when the view deactivates.
        this.WhenActivated(d =>
        {
            this.WhenAnyObservable(v => v.ViewModel!.Create.IsExecuting)
                .BindTo(this, v => v.busyStatusIndicator.IsBusy)
                .DisposeWith(d);

            this.Bind(ViewModel!, vm => vm.Name, v => v.nameTextBox.Text)
                .DisposeWith(d);
            this.Bind(ViewModel!, vm => vm.Description, v => v.descriptionTextBox.Text)
                .DisposeWith(d);

            this.BindCommand(ViewModel!, vm => vm.Create, v => v.confirmButton)
                .DisposeWith(d);
            // Each value Create produces closes the hosting window with true.
            this.WhenAnyObservable(v => v.ViewModel!.Create)
                .Subscribe(_ => this.GetWindow().Close(true))
                .DisposeWith(d);

            this.BindCommand(ViewModel!, vm => vm.GoBack, v => v.backButton)
                .DisposeWith(d);
        });
    }
}
