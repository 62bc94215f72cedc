/*
 * Shows the view model's property list in a data grid and handles the view model's request to
 * browse one property by opening an owned object-browser window over that property's value. Both
 * bindings are set up on activation and disposed on deactivation.
 */
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using VALVINOR;
using Studio;
using Studio.Data.Converters;
using Studio.Data.Templates;
using Studio.Helpers;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Extensions;
using ReactiveUI;
using Studio.Localization;

namespace Studio.Views.ProjectScreen.Tools.ObjectBrowser;

public partial class ObjectPropertyBrowserView : ReactiveUserControl<ObjectPropertyBrowserViewModel>
{

    public ObjectPropertyBrowserView()
    {
        InitializeComponent();

      
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Properties, v => v.PropertiesDataGrid.ItemsSource)
                .DisposeWith(d);

            // The handler runs via Observable.Start on RxApp.MainThreadScheduler because it
            // creates and shows a window, which must happen on the UI thread.
            this.BindInteraction(ViewModel,
                    vm => vm.ShowObjectBrowser,
                    context =>
                        Observable.Start(() =>
                        {
                            var property = context.Input;
                            var window = ObjectBrowserWindowCreator.Create
                            (
                                new ObjectExplorerViewModel(property.Value),
                                this.GetWindow()
                            );


                            window.Title = $"{property.Name} ({property.Type.Representation()})";
                            // Show with an owner opens the window non-modally.
                            window.Show(this.GetWindow());
                            // Setting the output completes the interaction, so the view model's
                            // awaited Handle call returns and continues.
                            context.SetOutput(Unit.Default);
                        }, RxApp.MainThreadScheduler))
                .DisposeWith(d);
        });
    }

    
}
