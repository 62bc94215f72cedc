/*
 * Turns F2 presses with no modifiers that reach the window returned by GetWindow, directly or by
 * bubbling, into Unit signals. Each press is marked handled, so handlers later in the route skip
 * it.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Studio.Extensions;

internal static class ContentControlExtensions
{
    public static IObservable<Unit> GetStepTitleFocusObservable(this ContentControl control)
    {
        return control.GetWindow().GetObservable(global::Avalonia.Input.InputElement.KeyDownEvent, global::Avalonia.Interactivity.RoutingStrategies.Direct | global::Avalonia.Interactivity.RoutingStrategies.Bubble)
               .Where(x => x.Key == Key.F2 && x.KeyModifiers == KeyModifiers.None)
               .Do(e => e.Handled = true)
               .Select(_ => Unit.Default);
    }
}
