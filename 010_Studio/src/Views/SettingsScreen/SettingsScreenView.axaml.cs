/*
 * Settings screen view that, whenever a view model is assigned, gives it four extension presenter
 * controls and installs a command that opens a project file from a Uri. The command shows a loader
 * overlay, opens the project on a worker task, then either publishes it to the current project
 * service or posts a fatal toast, and finally hides the overlay.
 */
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Avalonia.Threading;
using ReactiveUI;
using Splat;
using EVVIVIO.Recorder.ReactiveUi.Controls;
using Studio.ViewModels.SettingsScreen;
using System;
using System.Threading.Tasks;
using Studio.Core.Logic;
using Studio.Interfaces.SettingsScreen;
using Studio.Service;
using UI;
using UI.Controls;
using UI.Controls.Widgets;
using Project = Studio.Core.Logic.Project;

namespace Studio.Views.SettingsScreen
{
    public partial class SettingsScreenView : ReactiveUserControl<SettingsScreenViewModel>
    {
        public SettingsScreenView()
        {
            InitializeComponent();

            // Fires on every ViewModel change, so a replacement view model is also wired; null
            // values are skipped.
            this.WhenAnyValue(x => x.ViewModel)
                .Subscribe(viewModel =>
                {
                    if (viewModel is not null)
                    {
                        viewModel.GoogleExtensionElementPresenter = GoogleExtensionPresenter;
                        viewModel.MozillaExtensionElementPresenter = MozillaExtensionPresenter;
                        viewModel.YandexExtensionElementPresenter = YandexExtensionPresenter;
                        viewModel.SeleniumExtensionElementPresenter = SeleniumExtensionPresenter;

                        viewModel.FindProjectCommand = ReactiveCommand.CreateFromTask<Uri>(async uri =>
                        {
                            // Returning before the overlay is shown keeps a null Uri from leaving
                            // the loader visible.
                            if (uri is null)
                                return;

                            this.FindControl<LoaderOverlayControl>("LoaderControlElement").IsShowed = true;

                            // The task is created cold and started explicitly so that OpenProject
                            // runs off the UI thread.
                            var task = new Task(() =>
                            {
                                Project project;

                                try
                                {
                                    project = ProjectManager.OpenProject(uri.LocalPath);
                                }
                                catch (Exception e)
                                {
                                    // Posted to the UI thread because this code runs on the worker
                                    // thread and touches controls.
                                    Dispatcher.UIThread.Post(() => this.FindControl<OverlayHolder>("holder").ShowToast(viewModel.Services.Translator.GetString("NotEvvivioStudioFileOrCorrupted") + "\n\n" +
                                        e.Message, default, ToastCaptionType.FATAL, TopLevel.GetTopLevel(this)));

                                    // Skips publishing, so the current project stays unchanged
                                    // when opening fails.
                                    return;
                                }

                                // OnNext is called from the worker thread, not the UI thread.
                                viewModel.Services.CurrentProjectService.Project.OnNext(project);
                            });

                            task.Start();

                            await task;
                            
                            // Reached in both outcomes, because the exception is caught inside the
                            // task.
                            this.FindControl<LoaderOverlayControl>("LoaderControlElement").IsShowed = false;
                        });
                    }
                });
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
