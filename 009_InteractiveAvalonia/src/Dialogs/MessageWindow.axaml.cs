/*
 * Shows a message with an OK button and closes on the first click. When TimeoutSeconds is
 * positive, opening starts a countdown on the Avalonia scheduler that rewrites the button caption
 * and closes the window when it completes.
 */
using System;
using System.Reactive.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;

namespace Interactive.Avalonia.Dialogs;

/// <summary>
/// A lightweight message box window, which closes automatically after some time.
/// </summary>
public partial class MessageWindow : Window
{
    public MessageWindow()
    {
        InitializeComponent();

        // Only the first click counts, and the subscription ends once the window closes.
        this.OkButton.GetObservable(Button.ClickEvent)
            .Take(1)
            .TakeUntil(this.GetObservable(WindowClosedEvent))
            .Subscribe(Close);
    }

    public string Message
    {
        get => this.TextField.Text;
        set => this.TextField.Text = value;
    }

    public int TimeoutSeconds { get; set; }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        // Read at open, so set it before showing; zero or negative disables auto-close.
        var sec = this.TimeoutSeconds;
        if (sec > 0)
        {
            // The original caption is kept so each tick shows, for example, "OK (3)".
            var content = this.OkButton.Content;
            var countdown = CustomObservables.Countdown(sec, timeLeft => $"{content} ({timeLeft})", AvaloniaScheduler.Instance)
                .Subscribe(text => this.OkButton.Content = text, () => Close());
            this.Closed += (_, _) => countdown.Dispose();
        }
    }

}
