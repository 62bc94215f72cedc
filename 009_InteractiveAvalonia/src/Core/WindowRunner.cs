using System;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Interactive.Avalonia.Dialogs;

namespace Interactive.Avalonia.Core
{
    /// <summary>
    /// Responsible for creating windows and keeping track of them. Tedious logic ahead.
    /// </summary>
    internal static class WindowRunner
    {
        static WindowRunner()
        {
            // Reuse a host application if it already has a lifetime; otherwise run a private one
            // on a background thread so it never keeps the process alive.
            var isAppRunning = Application.Current?.ApplicationLifetime is not null;
            if (!isAppRunning)
            {
                var appThread = new Thread(() =>
                {
                    AppBuilder.Configure<FakeApp>()
                        .UsePlatformDetect()
                        .Start(StartAppCallback, Array.Empty<string>());
                });
                appThread.IsBackground = true;
                appThread.Name = "Fake Avalonia App Thread (Activities.Interactive)";
                appThread.Start();
            }

            _appStartEvent = new ManualResetEventSlim(isAppRunning);
        }

        private static readonly ManualResetEventSlim _appStartEvent;

        /// <summary>
        /// Show a window. Return only when it has closed. Basically a dummy TaskCompletionSource wrapper.
        /// </summary>
        internal static Task ShowWindowAsync<T>(Func<T> windowFactory, CancellationToken cancellationToken = default)
            where T : Window
        {
            return ShowWindowAsync(windowFactory, _ => (object?) null, cancellationToken);
        }

        /// <summary>
        /// Show a window. Return a value to return the Task and show it with a selector lambda. Where the magic happens.
        /// </summary>
        internal static Task<TResult> ShowWindowAsync<TWindow, TResult>(Func<TWindow> windowFactory,
            Func<TWindow, TResult?> resultSelector, CancellationToken cancellationToken = default)
            where TWindow : Window
        {
            // Blocks until the UI application has started; throws if the token is cancelled first.
            _appStartEvent.Wait(cancellationToken);

            var tcs = new TaskCompletionSource<TResult?>();

            void BuildWindow()
            {
                try
                {
                    var window = windowFactory();

                    //take care of the cancellation
                    var cancellation = cancellationToken.Register(() =>
                        AvaloniaScheduler.Instance.Schedule(() => window.Close()));

                    window.Closed += WindowOnClosed;

                    void WindowOnClosed(object? sender, EventArgs e) //cleanup (forget/dispose) of the window and cancellation
                    {
                        window.Closed -= WindowOnClosed;
                        // Detaching here stops a later cancel from closing a window that is
                        // already closed.
                        cancellation.Dispose();

                        tcs.TrySetResult(resultSelector(window));
                    }

                    window.Show();
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
            }

            // The window must be built and shown on the UI thread; failures there fault the task.
            AvaloniaScheduler.Instance.Schedule(BuildWindow);

            return tcs.Task;
        }

        /// <summary>
        /// A callback to run when the Avalonia app loads.
        /// </summary>
        internal static void StartAppCallback(Application app, string[] args)
        {
            _appStartEvent.Set();
            // Blocks this thread for the life of the app.
            app.Run(CancellationToken.None);
        }
    }
}
