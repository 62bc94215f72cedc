/*
 * Shows a picture-valued step property and lets the user edit or pick it. On activation, the view
 * model's value is rendered as a preview image, and the edit and screen-region buttons are wired
 * to their commands. Each button is shown only while its command can execute, and the editor and
 * region-selector interactions are attached. Every binding is disposed on deactivation.
 */
using System.IO;
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.ReactiveUI;
using Images.Core;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels;

[ReactiveUI.ViewContractAttribute("PictureStepPropertyView")]
public partial class PictureStepPropertyView : ReactiveUserControl<StepPropertyValueEditorViewModel>
{
    public PictureStepPropertyView()
    {
        InitializeComponent();

        this.WhenActivated
        (
            d =>
            {
                // bind image preview
                this.OneWayBind(ViewModel, vm => vm.StepPropertyValue.Value, v => v.picturePreview.Source, ConvertValueToImage).DisposeWith(d);

                // bind command
                this.BindCommand(ViewModel, vm => vm.EditProperty, v => v.editPropertyButton).DisposeWith(d);
                // Visibility follows CanExecute, so an unavailable command hides the button
                // instead of just disabling it.
                this.WhenAnyObservable(v => v.ViewModel.EditProperty.CanExecute).BindTo(this, v => v.editPropertyButton.IsVisible).DisposeWith(d);

                // add interactions
                this.BindShowEditorDialogInteraction().DisposeWith(d);

                // bind command
                this.BindCommand(ViewModel, vm => vm.SelectImage, v => v.selectScreenRegionButton).DisposeWith(d);
                this.WhenAnyObservable(v => v.ViewModel.SelectImage.CanExecute).BindTo(this, v => v.selectScreenRegionButton.IsVisible).DisposeWith(d);

                // add interactions
                this.BindShowScreenRegionSelectorInteraction().DisposeWith(d);
            }
        );
    }

    private static IImage? ConvertValueToImage(object? value)
    {
        // A null or non-Picture value returns null, which clears the preview.
        if (value is Picture representation)
        {
            var stream = new MemoryStream();
            representation.Save(stream);
            // Rewinding is needed because Save leaves the position at the end, and Bitmap reads
            // from the current position.
            stream.Position = 0;
            return new Bitmap(stream);
        }

        return null;
    }
}
