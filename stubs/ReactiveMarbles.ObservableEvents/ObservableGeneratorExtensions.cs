// Stand-in for the code that ReactiveMarbles.ObservableEvents' source generator (not served) writes: the
// Events() of the Avalonia controls that the Agent's settings window observes, each event as an observable.
using System;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace ReactiveMarbles.ObservableEvents;

public static class ObservableGeneratorExtensions
{
    public static RxInputElementEvents Events(this InputElement item) => new(item);

    public static RxButtonEvents Events(this Button item) => new(item);
}

/// <summary>The events of an input element; each subscription adds a handler and its disposal removes it.</summary>
public class RxInputElementEvents(InputElement data)
{
    public IObservable<PointerPressedEventArgs> PointerPressed => Observable.FromEventPattern<PointerPressedEventArgs>(
        h => data.PointerPressed += h, h => data.PointerPressed -= h).Select(e => e.EventArgs);

    public IObservable<KeyEventArgs> KeyDown => Observable.FromEventPattern<KeyEventArgs>(
        h => data.KeyDown += h, h => data.KeyDown -= h).Select(e => e.EventArgs);
}

public class RxButtonEvents(Button data) : RxInputElementEvents(data)
{
    public IObservable<RoutedEventArgs> Click => Observable.FromEventPattern<RoutedEventArgs>(
        h => data.Click += h, h => data.Click -= h).Select(e => e.EventArgs);
}
