/*
 * Connects the dependency window's controls to its view model when the window activates, and every
 * binding goes into the activation's disposable set `d`. The package list's selection is bound
 * both ways to `SelectedDependency`. The detail text blocks and the version combobox's item source
 * are one-way projections of that selection. The download and update commands drive their buttons.
 * Four interactions let the view model ask the view to reset the version index, reselect a
 * package, or show warning popups and hand back the answer.
 */
using System;
using System.Buffers.Text;
using System.Collections;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using MsBox.Avalonia;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Tools.DependencyManager;

namespace Studio.Views.ProjectScreen.Tools.DependencyManager;

public partial class DependencyManagerView : ReactiveWindow<DependencyManagerViewModel>
{
    public DependencyManagerView()
    {
        InitializeComponent();
        
        // Bindings made here are disposed when the window deactivates, so each activation starts
        // with one fresh set rather than stacking duplicates.
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel,
                    vm => vm.Dependencies,
                    v => v.DependenciesListBox.ItemsSource)
                .DisposeWith(d);
            
            InitializeSelectDependency(d);
            
            this.Bind(ViewModel,
                    vm => vm.SelectedVersion,
                    v => v.cmbVersionSelected.SelectedItem)
                .DisposeWith(d);
            
            this.Bind(ViewModel,
                    vm => vm.StatusText,
                    v => v.tbStatusText.Text)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel,
                    vm => vm.DownloadDependencyFromMaster,
                    v => v.btnDownload)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel,
                    vm => vm.UpdateDependencyListFromMaster,
                    v => v.btnUpdate)
                .DisposeWith(d);
            
            this.BindInteraction(ViewModel,
                    vm => vm.UpdateSelectIndex,
                    SelectIndexVersionComboboxHandler)
                .DisposeWith(d);
            
            this.BindInteraction(ViewModel,
                    vm => vm.RefreshSelectInteraction,
                    RefreshSelectHandler)
                .DisposeWith(d);
            
            this.BindInteraction(ViewModel,
                    vm => vm.ErrorDuplicateInstallInteraction,
                    ErrorDuplicateInstallHandler)
                .DisposeWith(d);
            
            this.BindInteraction(ViewModel,
                    vm => vm.ErrorMaterStorageInteraction,
                    ErrorMaterStorageHandler)
                .DisposeWith(d);

            //При добавлении элементов в Combobox - выбирается первый
            this.WhenAnyValue(x => x.cmbVersionSelected.ItemsSource)
                .WhereNotNull()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    // Index 0 always exists here, because a null selection projects a one-item
                    // list holding an empty string rather than an empty list.
                    cmbVersionSelected.SelectedIndex = 0;
                })
                .DisposeWith(d);
        });

        // A tunnelling handler reaches the press before the button processes it, so the window
        // closes as soon as the pointer goes down.
        btnClose.AddHandler(PointerPressedEvent, (_, _) => { Close(); }, RoutingStrategies.Tunnel);

        // This runs after `InitializeComponent`, so the localized text replaces the `Title`
        // written in the markup.
        Title = Localization.UIElements.Controls_ProjectTree_DependencyManagerButton;
    }

    /// <summary>
    /// Each projection maps a null selection to an empty value, so clearing the list selection
    /// blanks every detail field instead of throwing.
    /// </summary>
    private void InitializeSelectDependency(CompositeDisposable d)
    {
        // The binding is two-way: a click in the list sets `SelectedDependency`, and a value set
        // by the view model moves the list highlight.
        this.Bind(ViewModel,
                vm => vm.SelectedDependency,
                v => v.DependenciesListBox.SelectedItem)
            .DisposeWith(d);

        //Имя
        this.OneWayBind(ViewModel,
                vm => vm.SelectedDependency,
                v => v.tbNameSelected.Text,
                value => value == null? string.Empty : value.Name)
            .DisposeWith(d);

        //Описание
        this.OneWayBind(ViewModel,
                vm => vm.SelectedDependency,
                v => v.tbDescrSelected.Text,
                value => value == null? string.Empty : value.Description)
            .DisposeWith(d);

        //Создатель
        this.OneWayBind(ViewModel,
                vm => vm.SelectedDependency,
                v => v.tbAuthorSelected.Text,
                value => value == null? string.Empty : value.Author)
            .DisposeWith(d);

        //Текущая версия
        this.OneWayBind(ViewModel,
                vm => vm.SelectedDependency,
                v => v.tbCurrentVersionSelected.Text,
                value => value == null? string.Empty : value.CurrentVersion)
            .DisposeWith(d);

        //Компания
        this.OneWayBind(ViewModel,
                vm => vm.SelectedDependency,
                v => v.tbCompanySelected.Text,
                value => value == null? string.Empty : value.Company)
            .DisposeWith(d);

        //Источник списка
        this.OneWayBind(ViewModel,
                vm => vm.SelectedDependency,
                v => v.cmbVersionSelected.ItemsSource,
                value => value == null? new List<string>{string.Empty} : value.Versions as IEnumerable)
            .DisposeWith(d);
    }
    
    /// <summary>
    /// Shows an OK-only warning on the UI thread and completes with `Unit` after it closes. In
    /// ReactiveUI, a handler that never calls `SetOutput` counts as not handling the interaction.
    /// </summary>
    private System.IObservable<Unit> ErrorMaterStorageHandler(
        IInteractionContext<Unit, Unit> context)
    {
        return Observable.StartAsync(async () =>
        {
            await MessageBoxes.ShowPopupAsync(
                    this.GetWindow(),
                    Localization.UIElements.DependencyManager_Dependency_NotFound_Message,
                    Localization.UIElements.DependencyManager_Dependency_NotFound_Title,
                    MsBox.Avalonia.Enums.ButtonEnum.Ok,
                    MsBox.Avalonia.Enums.Icon.Warning);
            
            context.SetOutput(Unit.Default);
            
        },RxApp.MainThreadScheduler);
    }
    /// <summary>
    /// Answers the view model's duplicate-install question. The output is true only for Yes, and No
    /// or any other result gives false.
    /// </summary>
    private System.IObservable<Unit> ErrorDuplicateInstallHandler(
        IInteractionContext<Unit, bool> context)
    {
        return Observable.StartAsync(async () =>
        {
            var result = await MessageBoxes.ShowPopupAsync(
                this.GetWindow(),
                Localization.UIElements.DependencyManager_Dependency_AlreadyInstall_Message,
                Localization.UIElements.DependencyManager_Dependency_AlreadyInstall_Title,
                MsBox.Avalonia.Enums.ButtonEnum.YesNo,
                MsBox.Avalonia.Enums.Icon.Warning);
                    
            context.SetOutput(result == MsBox.Avalonia.Enums.ButtonResult.Yes);
            
        },RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Lets the view model put the version combobox back on its first entry on demand. This covers
    /// cases where the item source reference did not change, so the `ItemsSource` watcher would not
    /// fire.
    /// </summary>
    private System.IObservable<Unit> SelectIndexVersionComboboxHandler(
        IInteractionContext<Unit, Unit> context)
    {
        return Observable.Start(() =>
        {
            cmbVersionSelected.SelectedIndex = 0;
            context.SetOutput(Unit.Default);
        },RxApp.MainThreadScheduler);
    }
    
    private System.IObservable<Unit> RefreshSelectHandler(
        IInteractionContext<DependencyManagerModel, Unit> context)
    {
        return Observable.Start(() =>
        {
            // Clearing first makes the next assignment a real change even when `context.Input` is
            // already selected. That forces the two-way binding and all the detail projections to
            // re-run, for example to show a reloaded package's new versions.
            DependenciesListBox.SelectedItem = null;
            DependenciesListBox.SelectedItem = context.Input;

            context.SetOutput(Unit.Default);

        }, RxApp.MainThreadScheduler);
    }
}
