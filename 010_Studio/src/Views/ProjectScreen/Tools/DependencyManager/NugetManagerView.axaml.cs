/*
 * Code-behind for the package manager window: it wires the view model's package list, search text,
 * selection, version, loading state and commands to the named controls while the window is active.
 * It also answers the view model's interactions with popups, a license-confirmation dialog, focus
 * changes and version selection. The mode combo box and the list's scroll position feed back into
 * the view model by running its SelectSearch, SelectInstalled and NextPage commands. Every binding
 * is tied to the activation disposable, so it is released when the window deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.ReactiveUI;
using Avalonia.Utilities;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Tools.DependencyManager;
using MsBox.Avalonia.Enums;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Reactive.Disposables;
using Avalonia.Input;
using System.Collections.Generic;

namespace Studio.Views.ProjectScreen.Tools.DependencyManager;

public partial class NugetManagerView : ReactiveWindow<NugetManagerViewModel>
{
    public NugetManagerView()
    {
        InitializeComponent();

        // Bindings are made here rather than in the constructor because ViewModel is only
        // available once the window activates.
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.NugetManagerModels, v => v.NugetList.ItemsSource)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.Search, v => v.SearchTextBox.Text)
                .DisposeWith(d);

            // Two-way, so a click in the list updates SelectedNugetModel and a selection set by
            // the view model highlights the row.
            this.Bind(ViewModel, vm => vm.SelectedNugetModel, v => v.NugetList.SelectedItem)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SelectedVersion, v => v.cmbVersions.SelectedItem)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.IsSelectedPackageInstalled, v => v.grInstalled.IsVisible)
                .DisposeWith(d);

            // The mode switch is disabled while IsLoading is true, so a mode change cannot start
            // while a load is still running.
            this.OneWayBind(ViewModel,
                    vm => vm.IsLoading,
                    v => v.cmbSelect.IsEnabled,
                    value => !value)
                .DisposeWith(d);

            // Maps the view model's mode flag onto one of the two combo items; that item change
            // then reaches ChangeSelectView through the subscription below.
            this.OneWayBind(ViewModel,
                    vm => vm.InstalledMode,
                    v => v.cmbSelect.SelectedItem,
                    isInstalledMode => isInstalledMode ? cmbSelectInstall : cmbSelectSearch)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.CanInstallPackage, v => v.btnInstall.IsVisible)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.CanUpdatePackage, v => v.btnUpdate.IsVisible)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.IsLoading, v => v.busyStatusIndicator.IsBusy)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.LoadingMessage, v => v.busyIndicatorTextBlock.Text)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.CanRetrySearch, v => v.btnRetrySearch.IsVisible)
                .DisposeWith(d);

            this.BindInteraction(ViewModel, vm => vm.ShowErrorInteraction, ShowErrorHandler)
                .DisposeWith(d);

            this.BindInteraction(ViewModel, vm => vm.ConfirmLicensesInteraction, ShowConfirmLicenseWindowHandler)
                .DisposeWith(d);

            this.BindInteraction(ViewModel, vm => vm.SelectVersionInteraction, SelectVersionIndexHandler)
                .DisposeWith(d);

            this.BindInteraction(ViewModel, vm => vm.ErrorDuplicateInstallInteraction, ErrorDuplicateInstallHandler)
                .DisposeWith(d);

            this.BindInteraction(ViewModel, vm => vm.SetSearchFocusInteraction, SetSearchFocusHandler)
                .DisposeWith(d);

            // Install and Update run the same DownloadPackage command; only their visibility
            // differs, driven by CanInstallPackage and CanUpdatePackage.
            this.BindCommand(ViewModel, vm => vm.DownloadPackage, v => v.btnInstall)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.DownloadPackage, v => v.btnUpdate)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.RemovePackage, v => v.btnRemovePackage)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.RetrySearch, v => v.btnRetrySearch)
                .DisposeWith(d);

            // DistinctUntilChanged keeps a re-selection of the current mode, including one pushed
            // back by the InstalledMode binding, from reloading the list a second time.
            this.WhenAnyValue(x => x.cmbSelect.SelectedItem)
                .WhereNotNull()
                .DistinctUntilChanged()
                .Subscribe(x =>
                {
                    ChangeSelectView();
                })
                .DisposeWith(d);

            // Every vertical scroll change is checked for reaching the bottom, which is what loads
            // the next page of results.
            this.WhenAnyValue(x => x.NugetList.Scroll.Offset)
                .WhereNotNull()
                .Subscribe(offset => NugetListScrollChanged(offset.Y))
                .DisposeWith(d);

            BindSelectedDependency(d);
        });

        Title = Localization.UIElements.NugetManagerWindow_Title;
    }

    /// <summary>
    /// One-way bindings for the details pane of the selected package; the activation disposable is
    /// passed in so these bindings share its lifetime.
    /// </summary>
    private void BindSelectedDependency(CompositeDisposable d)
    {
        this.OneWayBind(ViewModel,
                vm => vm.Title,
                v => v.tbTitle.Text)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.Description,
                v => v.tbDescription.Text)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.CurrentVersion,
                v => v.tbVersion.Text)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.Authors,
                v => v.tbAuthors.Text)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.License,
                v => v.tbLicense.Text)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.Tags,
                v => v.tbTags.Text)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.InstalledVersion,
                v => v.tbInstalledVersion.Text)
            .DisposeWith(d);

        // Null URIs become an empty string, so the hyperlink never receives null.
        this.OneWayBind(ViewModel,
                vm => vm.LicenseUrl,
                v => v.linkLicense.Url,
                (uri) => uri?.ToString() ?? string.Empty)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.ProjectUrl,
                v => v.linkProject.Url,
                (uri) => uri?.ToString() ?? string.Empty)
            .DisposeWith(d);

        // Shows the project URL itself as the link text, with no converter applied.
        this.OneWayBind(ViewModel,
                vm => vm.ProjectUrl,
                v => v.linkProject.Text
                )
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.Versions,
                v => v.cmbVersions.ItemsSource)
            .DisposeWith(d);

        // The whole "( view license )" fragment is hidden when the package has no license URL.
        this.OneWayBind(ViewModel,
                vm => vm.LicenseUrl,
                v => v.tbLink.IsVisible,
                (uri) => uri != null)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.PackageDependencies,
                v => v.DependenciesTree.ItemsSource
            )
            .DisposeWith(d);
    }

    /// <summary>
    /// Runs on the UI thread because focusing a control must happen there; setting Unit as output
    /// completes the interaction for the caller.
    /// </summary>
    private IObservable<Unit> SetSearchFocusHandler(IInteractionContext<System.Reactive.Unit, System.Reactive.Unit> context)
    {
        return Observable.Start(() =>
            {
                SearchTextBox.Focus();
                context.SetOutput(System.Reactive.Unit.Default);
            },
            RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Asks a yes/no warning question about installing an already installed package; only a Yes
    /// answer returns true.
    /// </summary>
    private IObservable<Unit> ErrorDuplicateInstallHandler(IInteractionContext<System.Reactive.Unit, bool> context)
    {
        return Observable.StartAsync(async () =>
            {
                var response = await MessageBoxes.ShowPopupAsync(VisualExtensions.GetWindow(this), Localization.UIElements.DependencyManager_Dependency_AlreadyInstall_Message, Localization.UIElements.DependencyManager_Dependency_AlreadyInstall_Title, ButtonEnum.YesNo, MsBox.Avalonia.Enums.Icon.Warning);
                context.SetOutput(response == ButtonResult.Yes);
            },
            RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Fire-and-forget: the returned observable is not kept, and Observable.StartAsync starts the
    /// work right away on the main thread scheduler.
    /// </summary>
    private void ChangeSelectView()
    {
        Observable.StartAsync(async () =>
            {
                // The selection can be cleared, or the view model detached, between the event and
                // the scheduled run.
                if (cmbSelect.SelectedItem == null || ViewModel == null)
                    return;

                if (cmbSelect.SelectedItem == cmbSelectSearch)
                    await ViewModel.SelectSearch.Execute();

                if (cmbSelect.SelectedItem == cmbSelectInstall)
                    await ViewModel.SelectInstalled.Execute();
            },
            RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Asks for the next page only when the visible bottom edge meets the content bottom. For
    /// example, offset 400 plus viewport height 600 gives 1000, which matches an extent of 1000 and
    /// runs NextPage.
    /// </summary>
    private void NugetListScrollChanged(double offsetY)
    {
        if (NugetList.Scroll == null || ViewModel == null)
            return;

        var scrollBottom = offsetY + NugetList.Scroll.Viewport.Height;

        // Execute() is cold, so Subscribe() is required to actually run the command.
        if (MathUtilities.GreaterThanOrClose(scrollBottom, NugetList.Scroll.Extent.Height))
            ViewModel.NextPage.Execute().Subscribe();
    }

    /// <summary>
    /// Shows an error popup with the title and message sent by the view model, and completes with
    /// Unit once the user closes it.
    /// </summary>
    private IObservable<Unit> ShowErrorHandler(IInteractionContext<(string Title, string Message), Unit> context)
    {
        return Observable.StartAsync(async () =>
            {
                await MessageBoxes.ShowPopupAsync(this, context.Input.Message, context.Input.Title, ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Error);
                context.SetOutput(Unit.Default);
            },
            RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Opens the license list as a modal dialog owned by this window and returns whether the user
    /// confirmed it.
    /// </summary>
    private IObservable<Unit> ShowConfirmLicenseWindowHandler(IInteractionContext<List<NugetLicenseConfirmModel>, bool> context)
    {
        return Observable.StartAsync(async () =>
            {
                var viewModel = new NugetLicenseConfirmViewModel()
                {
                    LicenseConfirmModels = context.Input!
                };

                var win = new NugetLicenseConfirmView
                {
                    ViewModel = viewModel
                };

                await win.ShowDialog(VisualExtensions.GetWindow(this));
                // IsConfirmed is read only after ShowDialog has returned, so it holds the user's
                // final choice.
                context.SetOutput(viewModel.IsConfirmed);
            },
            RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Selects the requested version string in the version combo box and returns the version that
    /// actually ended up selected.
    /// </summary>
    private IObservable<Unit> SelectVersionIndexHandler(IInteractionContext<string, string> context)
    {
        return Observable.Start(() =>
            {
                // Index 0 is the fallback when the input is empty or no item matches, so the first
                // listed version gets selected.
                var index = 0;
                if (string.IsNullOrEmpty(context.Input))
                    cmbVersions.SelectedIndex = index;
                else
                {
                    // Compares against OriginalVersion, the string as written by the feed. For
                    // example, with items "1.0.0" and "2.0.0", an input of "2.0.0" selects index
                    // 1, while "3.0" matches nothing and stays at 0.
                    for (int i = 0; i < cmbVersions.Items.Count; i++)
                    {
                        if (cmbVersions.Items[i] is not NuGet.Protocol.Core.Types.VersionInfo version)
                            continue;

                        if (version.Version.OriginalVersion != context.Input)
                            continue;

                        index = i;
                        break;
                    }

                    cmbVersions.SelectedIndex = index;
                }

                var result = string.Empty;

                // With an empty list the output stays an empty string, even though SelectedIndex
                // was set to 0.
                if (cmbVersions is not null && cmbVersions.Items is not null && cmbVersions.Items.Count > 0)
                {
                    var item = cmbVersions.Items[index] as NuGet.Protocol.Core.Types.VersionInfo;
                    // Yields null when the item at that index is not a VersionInfo, so callers may
                    // receive null as well as an empty string.
                    result = item?.Version.OriginalVersion;
                }

                context.SetOutput(result);
            },
            RxApp.MainThreadScheduler);
    }
}
