/*
 * Minimizes a window and then, following Owner links, each window that owns it. Disposing the
 * returned handle restores the whole chain.
 */
using System;
using System.Reactive.Disposables;
using Avalonia.Controls;

namespace Studio.Extensions;

public static class WindowExtensions
{
    public static IDisposable HideHierarchy(this Window window)
    {
        // Only the starting window's state is captured, and disposal applies it to every owner
        // too. A maximized owner of a normal window therefore comes back normal.
        var state = window.WindowState;

        static void HideTopLevel(Window window)
        {
            window.WindowState = WindowState.Minimized;

            if (window.Owner is Window owner)
            {
                HideTopLevel(owner);
            }
        }

        static void ShowTopLevel(Window window, WindowState state)
        {
            window.WindowState = state;

            if (window.Owner is Window owner)
            {
                ShowTopLevel(owner, state);
            }
        }

        HideTopLevel(window);
        return Disposable.Create(() => ShowTopLevel(window, state));
    }
}
