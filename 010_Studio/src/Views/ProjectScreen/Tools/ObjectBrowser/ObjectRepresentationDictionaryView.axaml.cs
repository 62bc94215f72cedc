/*
 * Shows the entries of the view model's object in a data grid, with a count label above it. Each
 * row's button opens an object browser window for that row's value. Both bindings are created on
 * activation and disposed when the view deactivates.
 */
using System;
using System.Collections;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using VALVINOR;
using ReactiveUI;
using Studio.Helpers;
using Studio.ViewModels.ProjectScreen.Tools;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Studio.Localization;

namespace Studio.Views.ProjectScreen.Tools.ObjectBrowser;

[ViewContract("ObjectDictionaryRepresentation")]
public partial class ObjectRepresentationDictionaryView : ReactiveUserControl<ObjectRepresentationViewModel>
{
    public ObjectRepresentationDictionaryView()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            // Each change of ObjectToRepresent recomputes the label text; when TryGetCount fails,
            // the label is set to an empty string.
            this.WhenAnyValue(v => v.ViewModel!.ObjectToRepresent)
                .Select(value =>
                {
                    return TryGetCount(value, out var count)
                        ? string.Format(UIElements.ContextDetailWindow_CollectionCount_Format, count)
                        : string.Empty;
                })
                .BindTo(this, v => v.CountTextBlock.Text)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.ObjectToRepresent, v => v.ObjRepresentationDataGrid.ItemsSource)
                .DisposeWith(d);
        });
    }

    public void AuditButton_Click(object sender, RoutedEventArgs args)
    {
        var button = sender as Button;
        // The new window is owned by this view's window and titled with the row value's type
        // representation.
        var sectionDetailWindow = ObjectBrowserWindowCreator.Create(new ObjectExplorerViewModel(button?.DataContext),
            this.GetWindow());
        sectionDetailWindow.Title = button?.DataContext.GetType().Representation();
        sectionDetailWindow.Show(this.GetWindow());
    }

    public void AuditButton_Loaded(object sender, RoutedEventArgs args)
    {
        var button = sender as Button;
        if (button != null)
            button.IsEnabled = button.DataContext is not null && button.DataContext != DBNull.Value;
    }

    /// <summary>
    /// A dictionary reports its Count directly. Any other enumerable is walked in full, so a
    /// three-item list gives 3 and a string counts its characters. Null and non-enumerable values
    /// return false with 0.
    /// </summary>
    private static bool TryGetCount(object? value, out int count)
    {
        if (value is IDictionary dictionary)
        {
            count = dictionary.Count;
            return true;
        }

        if (value is IEnumerable enumerable)
        {
            count = 0;
            foreach (var _ in enumerable)
            {
                count++;
            }
            return true;
        }

        count = 0;
        return false;
    }
}
