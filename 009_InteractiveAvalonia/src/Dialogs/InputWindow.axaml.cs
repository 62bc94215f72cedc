/*
 * A modal prompt that collects one line of text, built from Rx pipelines over control events.
 * Enter in the field or OK publishes the field's text, while Escape or Cancel publishes null; the
 * first of these sets InputText and closes the window. When CanUserSelectFile is true, the file
 * button is visible and each click opens a single-file picker whose local path fills the field. A
 * positive TimeoutSeconds, read on opening, counts down on the Cancel button and closes the window
 * when the countdown completes, leaving InputText unset.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using Microsoft.Win32;
using ReactiveUI;
using Avalonia.Interactivity;
using Avalonia.Input;
using System.Reactive;

namespace Interactive.Avalonia.Dialogs;

public partial class InputWindow : Window
{
    private bool _canUserSelectFile;

    public InputWindow()
    {
        InitializeComponent();
        SelectFileButton.Bind(IsVisibleProperty, this.GetObservable(CanUserSelectFileProperty));

        // Switch drops the previous click stream on each property change, and false maps to Never,
        // so clicks are ignored then. StartAsync may finish off the UI thread, hence ObserveOn
        // before touching InputField.
        this.GetObservable(CanUserSelectFileProperty)
            .Where(canSelect => canSelect)
            .Select(e => SelectFileButton.GetObservable(Button.ClickEvent).SelectMany(_ => Observable.StartAsync(() => SelectFileFromDialogAsync())))
            .Merge(this.GetObservable(CanUserSelectFileProperty).Where(canSelect => !canSelect).Select(_ => Observable.Never<string>()))
            .Switch().WhereNotNull().ObserveOn(AvaloniaScheduler.Instance)
            .Subscribe(filePath =>
            {
                InputField.Text = filePath;
            });





        var accepted = Observable.Merge(
            InputField
                .GetObservable(InputElement.KeyDownEvent)
                .Where(e => e.Key == Key.Enter)
                .Select(_ => Unit.Default),
            OkButton
                .GetObservable(Button.ClickEvent)
                .Select(_ => Unit.Default)
            )
            .Select(_ => InputField.Text);
        var cancelled = Observable.Merge(
            this
                .GetObservable(InputElement.KeyDownEvent)
                .Where(e => e.Key == Key.Escape)
                .Select(_ => Unit.Default),
            CancelButton
                .GetObservable(Button.ClickEvent)
                .Select(_ => Unit.Default)
            ).Select(_ => (string?)null);

        // Take(1) keeps only the first accept or cancel, and its completion is what triggers
        // Close.
        Observable
            .Merge(accepted, cancelled)
            .Take(1)
            .Subscribe(text => { InputText = text; }, () => {
                Close();
            });
    }

    public string Message
    {
        get { return MessageTextBlock.Text; }
        set { MessageTextBlock.Text = value; }
    }

    public int TimeoutSeconds { get; set; }

    public bool CanUserSelectFile
    {
        get { return _canUserSelectFile; }
        set { SetAndRaise(CanUserSelectFileProperty, ref _canUserSelectFile, value); }
    }

    /// <summary>
    /// The setter routes through CanUserSelectFile so SetAndRaise notifies the observables
    /// subscribed in the constructor.
    /// </summary>
    public static readonly DirectProperty<InputWindow, bool> CanUserSelectFileProperty =
        AvaloniaProperty.RegisterDirect<InputWindow, bool>(
            nameof(CanUserSelectFile), w => w._canUserSelectFile, (w, v) => w.CanUserSelectFile = v);

    public string InputText { get; private set; }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // Read only once here, so changing TimeoutSeconds after opening has no effect; zero or
        // negative disables the countdown.
        var timeout = TimeoutSeconds;
        if(timeout > 0)
        {
            // Captured before the countdown overwrites it, so a label of "Cancel" becomes "Cancel
            // (5)" when five is left.
            var tmpText = CancelButton.Content;
            var countdown = CustomObservables.Countdown(timeout, timeLeft => $"{tmpText} ({timeLeft})", AvaloniaScheduler.Instance)
                .Subscribe(text => { CancelButton.Content = text; }, () => {
                    Close();
                });
            // Stops the countdown if the window closes some other way first.
            this.Closed += (_, _) => countdown.Dispose();
        }
    }

    private async Task<string?> SelectFileFromDialogAsync()
    {
        var options = new FilePickerOpenOptions()
        {
            AllowMultiple = false
        };
        var files = await StorageProvider.OpenFilePickerAsync(options);
        // A dismissed picker yields an empty list, so FirstOrDefault gives null, which
        // WhereNotNull then discards.
        var file = files.FirstOrDefault();
        return file?.TryGetLocalPath();
    }
}
