using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Studio.ViewModels.Creation;
using System.Reactive.Disposables;

namespace Studio.Views.Creation
{
    public class ProjectTemplateView : ReactiveUserControl<ProjectTemplateViewModel>
    {
        public ProjectTemplateView()
        {
            InitializeComponent(true);

            this.WhenActivated(d =>
            {
                // The binding follows Model, so the text refreshes when Model is replaced or its
                // Name changes.
                this.OneWayBind(ViewModel, vm => vm.Model.Name, v => v.nameTextBlock.Text)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.Model.Description, v => v.descriptionTextBlock.Text)
                    .DisposeWith(d);
            });
        }
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
            nameTextBlock = this.FindNameScope()?.Find<TextBlock>("nameTextBlock");
            descriptionTextBlock = this.FindNameScope()?.Find<TextBlock>("descriptionTextBlock");
        }
        internal TextBlock? nameTextBlock;
        internal TextBlock? descriptionTextBlock;
    }
}
