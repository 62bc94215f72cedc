/*
 * Shows a project template's name and description, bound one way from the view model's Model into
 * two text blocks while the view is active; the bindings are disposed on deactivation.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Studio.ViewModels.Creation;
using System.Reactive.Disposables;

namespace Studio.Views.Creation
{
    public partial class ProjectTemplateView : ReactiveUserControl<ProjectTemplateViewModel>
    {
        public ProjectTemplateView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Model.Name, v => v.nameTextBlock.Text)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.Model.Description, v => v.descriptionTextBlock.Text)
                    .DisposeWith(d);
            });
        }
    }
}
