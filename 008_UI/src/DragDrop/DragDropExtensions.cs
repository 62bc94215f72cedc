using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace UI.DragDrop;

public static class DragDropExtensions
{
    /// <summary>Pointer travel, in device-independent pixels, that turns a press into a drag.</summary>
    private const double DragThreshold = 4;

    /// <summary>
    /// The presses on the control that become drags: each press is handed on once the pointer
    /// has moved <see cref="DragThreshold"/> away from it before it is released. A plain click
    /// gives nothing.
    /// </summary>
    public static IObservable<PointerPressedEventArgs> GetDraggingPressObservable(this Control control, RoutingStrategies routes)
    {
        var moves = control.GetObservable(InputElement.PointerMovedEvent, routes);
        var releases = control.GetObservable(InputElement.PointerReleasedEvent, routes);

        return control.GetObservable(InputElement.PointerPressedEvent, routes)
            .Select(press =>
            {
                var start = press.GetPosition(control);
                return moves
                    .Where(move => Point.Distance(move.GetPosition(control), start) >= DragThreshold)
                    .TakeUntil(releases)
                    .Take(1)
                    .Select(_ => press);
            })
            .Switch();
    }
}
