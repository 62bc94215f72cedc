/*
 * Drives a panel for uploading a project as a new version of a target project. While the view is
 * active, it shows the target project's id, name and version, and binds the new version,
 * description and actual-version inputs both ways. A busy indicator, status label and cancel
 * button track the info-fetch and upload commands. The validation result sets an error icon's
 * visibility and tooltip. All subscriptions are made inside WhenActivated and tied to the
 * disposable d, so they are released when the view deactivates.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using System.Reactive.Disposables;
using System;
using System.Reactive.Linq;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using AnimatedImage.Avalonia;
using UI.Controls;
using Studio.Localization;

namespace Studio.Views.ProjectScreen.Panels
{
    public partial class ProjectTreeUploadContentView : ReactiveUserControl<ProjectTreeUploadContentViewModel>
    {
        public ProjectTreeUploadContentView()
        {
            this.InitializeComponent();
            this.WhenActivated(d =>
            {
                // The indicator stays busy while either command runs. It clears only once both
                // have finished.
                this.WhenAnyObservable(v => v.ViewModel!.GetProjectInfo.IsExecuting,
                                v => v.ViewModel!.UploadProject.IsExecuting,
                                (isGettingInfo, isUploading) => isGettingInfo || isUploading)
                    .BindTo(this, v => v.busyStatusIndicator.IsBusy)
                    .DisposeWith(d);

                // Loading takes precedence: if both commands report executing, the loading label
                // is shown. When neither runs, the text becomes an empty string.
                this.WhenAnyObservable(v => v.ViewModel!.GetProjectInfo.IsExecuting,
                                v => v.ViewModel!.UploadProject.IsExecuting,
                                (isGettingInfo, isUploading) => isGettingInfo ? UIElements.Controls_MasterUpload_LoadingLabel :
                                                                isUploading ? UIElements.Controls_MasterUpload_UploadingStatusLabel :
                                                                string.Empty)
                    .BindTo(this, v => v.busyStatusTextBlock.Text)
                    .DisposeWith(d);

                this.OneWayBind(this.ViewModel,
                    vm => vm.TargetProjectId,
                    v => v.masterProjectIdTextBlock.Text)
                    .DisposeWith(d);

                this.OneWayBind(this.ViewModel,
                    vm => vm.TargetProjectName,
                    v => v.masterProjectNameTextBlock.Text)
                    .DisposeWith(d);

                // The version is turned into text here, and a null version gives null text.
                this.OneWayBind(this.ViewModel,
                    vm => vm.TargetProjectVersion,
                    v => v.masterProjectVersionTextBlock.Text,
                    version => version?.ToString())
                    .DisposeWith(d);

                // These two-way bindings push typed text into the view model. They also show any
                // value the view model sets.
                this.Bind(this.ViewModel,
                    vm => vm.NewProjectVersionText,
                    v => v.newProjectVersionTextBox.Text)
                    .DisposeWith(d);

                this.Bind(this.ViewModel,
                    vm => vm.NewProjectDescriptionText,
                    v => v.newProjectDescriptionTextBox.Text)
                    .DisposeWith(d);

                this.Bind(this.ViewModel,
                    vm => vm.NewProjectIsActual,
                    v => v.actualVersionCheckBox.IsChecked)
                    .DisposeWith(d);

                // InvalidUploadReason is treated as nullable: the icon is visible exactly when a
                // reason is present.
                this.OneWayBind(this.ViewModel,
                    vm => vm.InvalidUploadReason,
                    v => v.errorIconCanvas.IsVisible,
                    reason => reason.HasValue)
                    .DisposeWith(d);

                // Any reason not listed, including null, maps to null, which clears the tooltip.
                this.WhenAnyValue(v => v.ViewModel.InvalidUploadReason,
                        reason => reason switch
                        {
                            InvalidUploadReason.MinimumVersion => UIElements.Controls_MasterUpload_LowProjectVersionThanMinimum,
                            InvalidUploadReason.LowerThanTargetVersion => UIElements.Controls_MasterUpload_LowProjectVersionThanCurrent,
                            InvalidUploadReason.InvalidVersionFormat => UIElements.Controls_MasterUpload_InvalidVersionFormat,
                            _ => null
                        })
                        .Subscribe(text => ToolTip.SetTip(errorIconCanvas, text))
                        .DisposeWith(d);

                // Each time either command starts, the matching cancel command property is
                // observed. Switch keeps only the most recent of these, so the cancel button
                // targets the operation that started last. It also follows later changes to that
                // property. When execution ends, the bound command is left as it was.
                this.WhenAnyObservable(v => v.ViewModel!.GetProjectInfo.IsExecuting)
                    .Where(isExecuting => isExecuting)
                    .Select(_ => this.WhenAnyValue(v => v.ViewModel.CancelGetInfo))
                    .Merge(this.WhenAnyObservable(v => v.ViewModel!.UploadProject.IsExecuting)
                        .Where(isExecuting => isExecuting)
                        .Select(_ => this.WhenAnyValue(v => v.ViewModel.CancelUpload)))
                    .Switch()
                    .BindTo(this, v => v.busyStatusCancelButton.Command)
                    .DisposeWith(d);

                // BindCommand also makes the button's enabled state follow the command's
                // CanExecute.
                this.BindCommand(this.ViewModel,
                    vm => vm.UploadProject,
                    v => v.uploadProjectButton)
                    .DisposeWith(d);

                this.BindCommand(this.ViewModel,
                    vm => vm.GoBack,
                    v => v.backButton)
                    .DisposeWith(d);
            });
        }
    }
}
