/*
 * Lets the user pick a parameter's type in a combo box that is bound two-way to the view model's
 * Type. Choosing the new-item placeholder over an existing selection opens a modal type browser.
 * Afterwards it selects the type the browser created, adding it as a user type if it is unknown,
 * or restores the item selected before.
 */
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.Views.TypeBrowser;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using UI.Assistive;
using UI.ViewModels.TypeBrowser;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using System.Reactive.Disposables;
using VALVINOR.Logic;


namespace Studio.Views.ProjectScreen.Panels;
[ViewContract("ScriptParameterTypeView")]
public partial class ScriptParameterTypeView : ReactiveUserControl<Parameter>
{
	public ScriptParameterTypeView()
	{
		InitializeComponent();

		TypesComboBox.ItemsSource = TypesManager.AvailableTypes;
		this.WhenActivated(registerClosures =>
		{
			// A type with no matching list item selects nothing, and a selected item that is not a
			// TypeItem writes null to the model.
			this.Bind(
				ViewModel,
				model => model.Type,
				view => view.TypesComboBox.SelectedItem,
				type => TypesManager.AvailableTypes.FirstOrDefault(ti => ti.Type == type),
				item => (item as TypeItem)?.Type)
			.DisposeWith(registerClosures);

			object? lastSelectedItem = null;

			// Fires only when the placeholder replaces an existing selection, so the removed item
			// can be kept for restoring.
			TypesComboBox.GetObservable(SelectingItemsControl.SelectionChangedEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble) // Select the placeholder 
				.Where(e => e.AddedItems.Count > 0 && e.RemovedItems.Count > 0 && e.AddedItems[0] == TypesManager.Placeholders.NewItem)
				.Do(e => lastSelectedItem = e.RemovedItems[0])
				.Do(args => args.Handled = true)
				.Select(_ => new TypeBrowserViewModel(ScriptParametersPanelViewModel.AllTypes))
				.Select(viewModel =>
					new TypeBrowserWindow { ViewModel = viewModel }
						.ShowDialog(this.GetWindow())
						.ToObservable()
						.Select(_ => viewModel)
				)
				.Switch()
				.Delay(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
				.Select(viewModel =>
				{
					// With no created type, the combo box goes back to the item that was selected
					// before the placeholder.
					if (viewModel.CreatedType is not null)
					{

						// create the user type, if does not exist yet
						var userType = TypesManager.FindType(viewModel.CreatedType);
						userType ??= TypesManager.AddUserType(viewModel.CreatedType);
						return userType;
					}
					return lastSelectedItem;
				})
				.ObserveOn(RxApp.MainThreadScheduler)
				.BindTo(
					target: this,
					property: view => view.TypesComboBox.SelectedItem
				).DisposeWith(registerClosures);

		});
	}
}
