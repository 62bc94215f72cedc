/*
 * Lists the view model's DefaultNamespaces in the namespacesDefault control through a one-way
 * binding that is made each time the view activates.
 */
using Avalonia;
using Avalonia.ReactiveUI;
using ReactiveUI;
using System.Reactive.Disposables;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels.Namespaces
{
    [ViewContract("DefaultScriptNamespacesPanelView")]
    public partial class DefaultScriptNamespacesPanelView : ReactiveUserControl<NamespacesPanelViewModel>
    {
        public DefaultScriptNamespacesPanelView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // The binding only flows from view model to view, and DisposeWith(d) removes it
                // when the view deactivates.
                this.OneWayBind(ViewModel, vm => vm.DefaultNamespaces, v => v.namespacesDefault.ItemsSource)
                    .DisposeWith(d);
            });
        }
    }
}
