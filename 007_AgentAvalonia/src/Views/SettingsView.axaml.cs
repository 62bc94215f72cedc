/*
 * Runs a ReactiveUI settings window that manages a SignalR hub connection. On each activation it
 * wires title-bar dragging and the window buttons. It two-way binds the connection URL, agent id
 * and auto-connect flag to the view model. It derives the status dot colour, status text and
 * connect-button label from ConnectionStatus. It points the single connect button at whichever of
 * Connect, CancelConnect or Disconnect can run, and serves the save-file and connection-error
 * interactions. InitializeComponent must fill the control fields before activation, because the
 * bindings dereference them with the null-forgiving operator.
 */
using System;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using Agent.ViewModels;
using Agent.Interactions;
using Agent.Avalonia.Localization;
using Microsoft.AspNetCore.SignalR.Client;
using ReactiveMarbles.ObservableEvents;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Windows.Input;
using MsBox.Avalonia;
using ReactiveUI;

namespace Agent.Avalonia.Views;

public class SettingsView : ReactiveWindow<SettingsViewModel>
{
	/// <summary>
	/// Control references that InitializeComponent fills by name lookup; they remain null until
	/// then.
	/// </summary>
	internal Grid? TitleBar;
	internal Button? MinimizeButton;
	internal Button? CloseButton;

	internal TextBox? ConnectionUrlTextBox;
	internal TextBox? AgentUidTextBox;
	internal CheckBox? AutoConnectCheckBox;

	internal global::Avalonia.Controls.Shapes.Ellipse? ConnectionStatusImage;
	internal TextBlock? ConnectionStatusTextBlock;

	internal Button? UnloadingLogsButton;
	internal Button? ConnectButton;
	
	public SettingsView()
	{
		InitializeComponent();

		// Everything registered in this block is added to d, so it is torn down on deactivation
		// and registered again on the next activation.
		this.WhenActivated(d =>
		{
			this.TitleBar!.Events()
				.PointerPressed
				.Subscribe(e => BeginMoveDrag(e))
				.DisposeWith(d);

			this.MinimizeButton!.Events()
				.Click
				.Subscribe(_ => WindowState = WindowState.Minimized)
				.DisposeWith(d);

			this.CloseButton!.Events()
				.Click
				.Subscribe(_ => Close())
				.DisposeWith(d);

			// True only while Disconnected, so both text boxes are locked during connecting,
			// connected and reconnecting states.
			IObservable<bool> isSettingEditable = this.WhenAnyValue(v => v.ViewModel!.ConnectionStatus )
				.Select(status => status == HubConnectionState.Disconnected);

			this.Bind(ViewModel,
					vm => vm!.ConnectionUrl,
					v => v.ConnectionUrlTextBox!.Text)
				.DisposeWith(d);

			isSettingEditable.BindTo(this, v => v.ConnectionUrlTextBox!.IsEnabled)
				.DisposeWith(d); ;

			// Enter moves focus to the connect button and marks the key as handled, so the text
			// box does not process it itself. It then runs Connect, which InvokeCommand executes
			// only if its CanExecute is true at that moment.
			this.ConnectionUrlTextBox!.Events()
				.KeyDown
				.Where(e => e.Key == Key.Enter)
				.Do(_ => this.ConnectButton!.Focus())
				.Do(e => e.Handled = true)
				.Select(_ => Unit.Default)
				.InvokeCommand(this, v => v.ViewModel!.Connect)
				.DisposeWith(d);

			this.Bind(ViewModel,
					vm => vm!.AgentUid,
					v => v.AgentUidTextBox!.Text)
				.DisposeWith(d);

			isSettingEditable.BindTo(this, v => v.AgentUidTextBox!.IsEnabled)
				.DisposeWith(d);

			this.AgentUidTextBox!.Events()
				.KeyDown
				.Where(e => e.Key == Key.Enter)
				.Do(_ => this.ConnectButton!.Focus())
				.Do(e => e.Handled = true)
				.Select(_ => Unit.Default)
				.InvokeCommand(this, v => v.ViewModel!.Connect)
				.DisposeWith(d);

			this.Bind(ViewModel,
					vm => vm!.AutoConnectOnStartup,
					v => v.AutoConnectCheckBox!.IsChecked)
				.DisposeWith(d);

		   // Covers the four known connection states; any other value throws inside the binding.
		   this.OneWayBind(ViewModel,
					vm => vm!.ConnectionStatus,
					v => v.ConnectionStatusImage!.Fill,
					status => status switch
					{
						HubConnectionState.Connected => Brushes.Green,
						HubConnectionState.Connecting => Brushes.DarkOrange,
						HubConnectionState.Disconnected => Brushes.Red,
						HubConnectionState.Reconnecting => Brushes.DarkOrange,
						_ => throw new ArgumentOutOfRangeException(nameof(status)),
					})
				.DisposeWith(d);

			this.OneWayBind(ViewModel,
					vm => vm!.ConnectionStatus,
					v => v.ConnectionStatusTextBlock!.Text,
					status => status switch
						{
							HubConnectionState.Connected => UI.Settings_Status_ConnectedText,
							HubConnectionState.Connecting => UI.Settings_Status_ConnectingText,
							HubConnectionState.Disconnected => UI.Settings_Status_DisconnectedText,
							HubConnectionState.Reconnecting => UI.Settings_Status_ReconnectingText,
							_ => throw new ArgumentOutOfRangeException(nameof(status)),
						}
				)
				.DisposeWith(d);

			// Reconnecting shows the disconnect label, so the label matches the Disconnect command
			// the button receives in that state.
			this.OneWayBind(ViewModel,
					vm => vm!.ConnectionStatus,
					v => v.ConnectButton!.Content,
					status => status switch
						{
							HubConnectionState.Connected => UI.Settings_ConnectButton_DisconnectText,
							HubConnectionState.Connecting => UI.Settings_ConnectButton_CancelText,
							HubConnectionState.Disconnected => UI.Settings_ConnectButton_ConnectText,
							HubConnectionState.Reconnecting => UI.Settings_ConnectButton_DisconnectText,
							_ => throw new ArgumentOutOfRangeException(nameof(status))
						}
					)
				.DisposeWith(d);

			// Emits the current Connect command each time its CanExecute turns true. False values
			// are dropped, so this stream alone never disables the button.
			IObservable<ReactiveCommand<Unit, Unit>> connectExecutable = this.WhenAnyValue(v => v.ViewModel!.Connect)
				.SelectMany(command => command.CanExecute.Select(canExecute => new { command, canExecute }))
				.Where(x => x.canExecute)
				.Select(x => x.command);

			IObservable<ReactiveCommand<Unit, Unit>> cancelConnectExecutable = this.WhenAnyValue(v => v.ViewModel!.CancelConnect)
				.SelectMany(command => command.CanExecute.Select(canExecute => new { command, canExecute }))
				.Where(x => x.canExecute)
				.Select(x => x.command);

			IObservable<ReactiveCommand<Unit, Unit>> disconnectExecutable = this.WhenAnyValue(v => v.ViewModel!.Disconnect)
				.SelectMany(command => command.CanExecute.Select(canExecute => new { command, canExecute }))
				.Where(x => x.canExecute)
				.Select(x => x.command);

			// A placeholder whose CanExecute is always false; it keeps the button disabled until
			// one of the three real commands becomes executable.
			var doNothingCommand = ReactiveCommand.Create(() => { }, Observable.Return(false));

			// The command that most recently became executable wins. For example, once Connect
			// stops and Disconnect's CanExecute turns true, the button's Command switches to
			// Disconnect.
			connectExecutable.Merge(cancelConnectExecutable)
				.Merge(disconnectExecutable)
				.StartWith(doNothingCommand)
				.BindTo(this, v => v.ConnectButton!.Command)
				.DisposeWith(d);

			this.BindCommand(ViewModel,
					vm => vm!.UnloadLogsCommand,
					v => v.UnloadingLogsButton!)
				.DisposeWith(d);

			this.BindInteraction(ViewModel,
					vm => vm!.ShowSaveFileDialogInteraction,
					ShowSaveFileDialog)
				.DisposeWith(d);

			// Registered on a shared interaction rather than the view model. It shows a warning
			// box, modal to this window, containing the error text, and completes only after OK is
			// pressed, on the main thread scheduler.
			MessageInteractions.ConnectionError.RegisterHandler(context => Observable.StartAsync(async () =>
				{
					var box = MessageBoxManager
						.GetMessageBoxStandard("Agent", context.Input, MsBox.Avalonia.Enums.ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Warning, WindowStartupLocation.CenterOwner);

					await box.ShowWindowDialogAsync(this);

					context.SetOutput(Unit.Default);
				}, RxApp.MainThreadScheduler)
			).DisposeWith(d);
		});
			
	}

	/// <summary>
	/// With loadXaml false, no XAML is loaded and the controls are looked up in whatever content
	/// the window already holds.
	/// </summary>
	public void InitializeComponent(bool loadXaml = true)
	{
		if (loadXaml)
		{
			AvaloniaXamlLoader.Load(this);
		}

		TitleBar = this.FindControl<Grid>("TitleBar");
		MinimizeButton = this.FindControl<Button>("MinimizeButton");
		CloseButton = this.FindControl<Button>("CloseButton");
		ConnectionUrlTextBox = this.FindControl<TextBox>("ConnectionUrlTextBox");
		AgentUidTextBox = this.FindControl<TextBox>("AgentUidTextBox");
		AutoConnectCheckBox = this.FindControl<CheckBox>("AutoConnectCheckBox");
		ConnectionStatusImage = this.FindControl<global::Avalonia.Controls.Shapes.Ellipse>("ConnectionStatusImage");
		ConnectionStatusTextBlock = this.FindControl<TextBlock>("ConnectionStatusTextBlock");
		UnloadingLogsButton = this.FindControl<Button>("UnloadingLogsButton");
		ConnectButton = this.FindControl<Button>("ConnectButton");
	}

	/// <summary>
	/// Splits the suggested path into picker defaults. For example, a path of C:\logs\agent.zip
	/// gives the folder C:\logs, the name agent.zip and the extension .zip. The output is an empty
	/// string when there is no top level or the picker returns no file.
	/// </summary>
	private async Task<IObservable<Unit>> ShowSaveFileDialog(IInteractionContext<string, string> interaction)
	{
		var path = interaction.Input;
		var topLevel = TopLevel.GetTopLevel(this);

		string result = string.Empty;
		if (topLevel != null)
		{
			var defaultDirectory = Path.GetDirectoryName(path);
			var defaultDirFolder = await topLevel.StorageProvider.TryGetFolderFromPathAsync(defaultDirectory!);

			var defaultFilename = Path.GetFileName(path);
			var defaultFileExtension = Path.GetExtension(path);

			FilePickerSaveOptions pickerOptions = new FilePickerSaveOptions()
			{
				SuggestedStartLocation = defaultDirFolder,
				SuggestedFileName = defaultFilename,
				DefaultExtension = defaultFileExtension
			};

			var file = await topLevel.StorageProvider.SaveFilePickerAsync(pickerOptions);

			if (file != null && file.Path != null)
			{
				result = file.Path.LocalPath;
			}
		}

		// The output is set on the main thread scheduler, and the returned observable completes
		// once that is done.
		return Observable.Start(() => interaction.SetOutput(result), RxApp.MainThreadScheduler);
	}
}
