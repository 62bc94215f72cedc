using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools;

namespace Studio.Views.ProjectScreen.Tools.ObjectBrowser;

/// <summary>The object browser window's content: the value's members, and the value shown by its kind.</summary>
public class ObjectExplorerView : ReactiveUserControl<ObjectExplorerViewModel>
{
    public ObjectExplorerView()
    {
        this.GetObservable(ViewModelProperty).Subscribe(value =>
        {
            if (value is not ObjectExplorerViewModel viewModel)
            {
                return;
            }

            Control representation = viewModel.RepresentationKind switch
            {
                ObjectRepresentationKind.DataTable => new ObjectRepresentationDataTableView { ViewModel = viewModel.Representation },
                ObjectRepresentationKind.Dictionary => new ObjectRepresentationDictionaryView { ViewModel = viewModel.Representation },
                ObjectRepresentationKind.Enumerable => new ObjectRepresentationEnumerableView { ViewModel = viewModel.Representation },
                _ => new ObjectRepresentationTextView { ViewModel = viewModel.Representation },
            };
            Content = new TabControl
            {
                Items =
                {
                    new TabItem { Header = UIElements.ContextDetailWindow_ValueColumnHeader, Content = representation },
                    new TabItem { Header = UIElements.ContextDetailWindow_PropertyColumnHeader, Content = new ObjectPropertyBrowserView { ViewModel = viewModel.PropertyBrowser } },
                },
            };
        });
    }
}
