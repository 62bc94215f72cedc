/*
 * Lets a Variable's type be picked from a combo box filled with the shared available types. While
 * the view is active, the view model's Type and the selected item stay in two-way sync. Picking
 * the new-item placeholder opens a modal type browser. When it closes, the combo box selects the
 * created type, adding it as a user type if it is not listed yet, or goes back to the item chosen
 * before.
 */
#nullable enable
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Data;
using VALVINOR.Logic.Params;
using ReactiveUI;
using UI.Assistive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Studio.ViewModels.ProjectScreen.Panels;
using UI.ViewModels.TypeBrowser;
using Studio.Views.TypeBrowser;

namespace Studio.Views.ProjectScreen.Panels
{
    [ViewContract("ScriptVariableTypeView")]
    public partial class ScriptVariableTypeView: ReactiveUserControl<Variable>
    {
        public ScriptVariableTypeView()
        {
            InitializeComponent();

            TypesComboBox.ItemsSource = TypesManager.AvailableTypes;

            this.WhenActivated(d =>
            {
                this.Bind(ViewModel,
                    vm => vm.Type,
                    v => v.TypesComboBox.SelectedItem,
                    type =>
                    {
                        // Maps the view model's type to the first list entry with a matching Type;
                        // if none matches, the combo box gets null.
                        return TypesManager.AvailableTypes.FirstOrDefault(typeItem => typeItem.Type == type);
                    },
                    item =>
                    {
                        // Any selected item that is not a TypeItem writes null back to the view
                        // model's Type.
                        if (item is TypeItem typeItem)
                        {
                            return typeItem.Type;
                        }
                        return null;
                    }).DisposeWith(d);

                // Holds the selection the placeholder replaced, so a dialog closed without a new
                // type can restore it.
                object? lastSelectedItem = null;

                // Fires only when the placeholder replaces an existing selection, so picking it
                // from an empty combo box opens no browser.
                TypesComboBox.GetObservable(ComboBox.SelectionChangedEvent)
                    .Where(e => e.AddedItems.Count > 0 
                                && e.RemovedItems.Count > 0
                                && e.AddedItems[0] == TypesManager.Placeholders.NewItem)
                    .Do(e => lastSelectedItem = e.RemovedItems[0])
                    .Do(e => e.Handled = true)
                    .Select(_ => new TypeBrowserViewModel(UserVariablesPanelViewModel.AllTypes))
                    .Select(viewModel =>
                        new TypeBrowserWindow()
                        {
                            ViewModel = viewModel
                        }
                        .ShowDialog(this.GetWindow())
                        .ToObservable()
                        .Select(_ => viewModel))
                    .Switch()
                    .Delay(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
                    .Select(viewModel => {
                        if (viewModel.CreatedType != null)
                        {
                            var item = TypesManager.FindType(viewModel.CreatedType);
                            if (item == null)
                            {
                                item = TypesManager.AddUserType(viewModel.CreatedType);
                            }
                            return item;
                        }
                        // No type was created, so the earlier selection comes back and undoes the
                        // placeholder pick.
                        return lastSelectedItem;
                    })
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .BindTo(this, v => v.TypesComboBox.SelectedItem)
                    .DisposeWith(d);               
            });
        }
    }
}
