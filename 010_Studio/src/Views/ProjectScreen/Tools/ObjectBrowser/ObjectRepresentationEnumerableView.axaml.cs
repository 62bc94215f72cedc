/*
 * Shows a collection's items as a read-only grid with a count line and opens a detail window for
 * any item on demand. On activation the bound object is cast to IEnumerable and copied into an
 * array that feeds both the count text and the grid. Each row's button takes its item as
 * DataContext. Loading the button disables it for missing items. Clicking it builds an explorer
 * view model and a window titled after the item's type.
 */
using Avalonia.ReactiveUI;
using Avalonia.Controls;
using Avalonia.Interactivity;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Tools;
using VALVINOR;
using Studio.Localization;
using Studio.Helpers;
using System;
using System.Collections;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Studio.Views.ProjectScreen.Tools.ObjectBrowser;

[ViewContract("ObjectEnumerableRepresentation")]
public partial class ObjectRepresentationEnumerableView : ReactiveUserControl<ObjectRepresentationViewModel>
{
    public ObjectRepresentationEnumerableView()
    {
       InitializeComponent();

       this.WhenActivated(d =>
       {
            var items = this.WhenAnyValue(v => v.ViewModel!.ObjectToRepresent)
                                 .Cast<IEnumerable>()
                                 .Select(enumerable => enumerable.Cast<object>().Select(item => item ?? DBNull.Value).ToArray())
                                 .Replay(1)
                                 .RefCount();
            items.Select(array => string.Format(UIElements.ContextDetailWindow_CollectionCount_Format, array.Length)).BindTo(this, v => v.CountTextBlock.Text).DisposeWith(d);
            items.BindTo(this, v => v.ObjRepresentationDataGrid.ItemsSource).DisposeWith(d);
       });
    }
    public void AuditButton_Click(object sender, RoutedEventArgs args)
    {
        var button = sender as Button;
        var viewModel = new ObjectExplorerViewModel(button?.DataContext!);
        var window = ObjectBrowserWindowCreator.Create(viewModel, this.GetWindow());
        window.Title = button is null ? default : button.DataContext?.GetType().Representation();
        window.Show(this.GetWindow());
    }
    public void AuditButton_Loaded(object sender, RoutedEventArgs args)
    {
        if(sender is Button button)
        {
            var dataContext = button.DataContext;
            button.IsEnabled = dataContext is not null && dataContext is not DBNull;
        }
    }
}
