/*
 * Runs the script creation page: while the view is active, it fills the tab control from the view
 * model's tabs and keeps the selected tab in sync both ways. It also wires the create and cancel
 * buttons to their commands and answers the overwrite question and the shared error interaction
 * with message boxes. Every binding and handler is added to the activation disposable, so
 * deactivating the view removes them all, including the handler on the static error interaction.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using MsBox.Avalonia.Enums;
using ReactiveUI;
using Studio.Interactions;
using Studio.Localization;
using Studio.ViewModels.Creation;

namespace Studio.Views.Creation;

public partial class ScriptCreationPageView : ReactiveUserControl<ScriptCreationPageViewModel>
{
    public ScriptCreationPageView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Tabs, v => v.tabControl.ItemsSource)
                .DisposeWith(d);

            // This binding is two-way, so a tab picked in the control updates SelectedTab, and
            // setting SelectedTab in the view model selects that tab.
            this.Bind(ViewModel, vm => vm.SelectedTab, v => v.tabControl.SelectedItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.CreateCommand, v => v.createScriptButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.cancelButton)
                .DisposeWith(d);

            this.BindInteraction(ViewModel, vm => vm.ConfirmOverwriteInteraction, HandleConfirmOverwriteInteraction)
                .DisposeWith(d);

            MessageInteractions.Error.RegisterHandler(HandleErrorInteraction)
                .DisposeWith(d);
        });
    }

    /// <summary>
    /// Yes maps to true and any other button result to false. SubscribeOn runs the message box on
    /// the UI thread.
    /// </summary>
    private IObservable<bool> HandleConfirmOverwriteInteraction(IInteractionContext<Unit, bool> context)
    {
        return Observable.FromAsync(() =>
            {
                return MessageBoxes.ShowAsync(
                    this.GetWindow(),
                    Messages.MessageBox_NewScriptWindow_CreateScript_ScriptExists,
                    string.Empty,
                    ButtonEnum.YesNo,
                    Icon.None);
            })
            .Select(result => result == ButtonResult.Yes)
            .Do(context.SetOutput)
            .SubscribeOn(RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Only I/O and access errors are shown and given an output; any other exception leaves the
    /// output unset, so this handler does not handle it.
    /// </summary>
    private async Task HandleErrorInteraction(IInteractionContext<Exception, Unit> context)
    {
        Exception exception = context.Input;

        if (exception is IOException or UnauthorizedAccessException)
        {
            // I/O errors put the exception message into the format text, while access errors use a
            // fixed text.
            string errorText = exception is IOException
                ? string.Format(Messages.MessageBox_CreateFileError_IO_Format, exception.Message)
                : Messages.MessageBox_CreateFileError_Unauthorized;

            await MessageBoxes.ShowErrorAsync(
                this.GetWindow(),
                errorText,
                Messages.MessageBox_CreateFileError_Caption);

            context.SetOutput(Unit.Default);
        }
    }
}
