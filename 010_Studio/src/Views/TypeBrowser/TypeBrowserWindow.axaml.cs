/*
 * Gives a modal window for picking a type, tying its list, search box, generic-parameter list and
 * OK button to a TypeBrowserViewModel while the window is active. Choosing a generic definition
 * makes the view model ask, through an interaction, for one more browser per type parameter; each
 * is stacked as a child dialog over this one. The window closes when CreateType emits or Escape is
 * pressed.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using UI.ViewModels.TypeBrowser;

namespace Studio.Views.TypeBrowser;

public partial class TypeBrowserWindow : ReactiveWindow<TypeBrowserViewModel>
{
    public TypeBrowserWindow()
    {
        InitializeComponent();
        // Everything added to d is released on deactivation, so bindings and subscriptions do not
        // outlive the window.
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Types, v => v.TypesListBox.ItemsSource)
                .DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SelectedType, v => v.TypesListBox.SelectedItem)
                .DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SearchQuery, v => v.SearchTextBox.Text)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.GenericTypes, v => v.ItemsControl.ItemsSource)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.IsGenericTypeDefinition, v => v.TypeInfoPanel.IsVisible)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.CreateType, v => v.OkButton)
                .DisposeWith(d);

            // Any value CreateType produces closes the window, so the result must already be
            // stored on the view model.
            this.WhenAnyObservable(v => v.ViewModel!.CreateType)
                .Subscribe(_ => Close())
                        .DisposeWith(d);

            this.GetObservable(KeyDownEvent)
                .Where(e => e.Key == Key.Escape)
                .Do(e => e.Handled = true)
                .Subscribe(_ => Close())
                .DisposeWith(d);

            this.BindInteraction(ViewModel!, vm => vm.ShowGenericTypeBrowser, context =>
            {
                // The work is started on the UI thread, since it creates and shows a window.
                return Observable.FromAsync(async () =>
                        {
                            var typeBrowser = new TypeBrowserWindow
                            {
                                ViewModel = context.Input,
                                WindowStartupLocation = WindowStartupLocation.Manual,
                            };
                            // Offsets the child 40 pixels down and right so it does not hide its
                            // parent.
                            typeBrowser.Position = new PixelPoint(Position.X + 40, Position.Y + 40);

                            var name = ViewModel!.SelectedType.Name;
                            // A name like "Dictionary`2" becomes "Dictionary" for the title.
                            var index = name.IndexOf('`');
                            if (index > -1)
                                name = name.Substring(0, index);

                            typeBrowser.Title = string.Format(UIElements.TypeBrowser_WindowTitle_GenericFormat, context.Input.GenericParameterName, name);
                            // Awaiting keeps the interaction open until the nested dialog closes,
                            // so the caller resumes only then.
                            await typeBrowser.ShowDialog(this);

                            context.SetOutput(Unit.Default);
                        })
                        .SubscribeOn(RxApp.MainThreadScheduler);
            })
            .DisposeWith(d);
        });
    }
}
