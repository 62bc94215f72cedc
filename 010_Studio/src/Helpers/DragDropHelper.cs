/*
 * Works out where a dragged item would land. It hit-tests the pointer inside a container and lets
 * a selector map the element hit to the visual that defines the zones. It then classifies the
 * pointer's height within that visual as before, inside or after, plus a separate middle flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Studio.DragDrop;

namespace Studio.Helpers;

internal static class DragDropHelper
{
    internal static DropInfo GetDropInfo(InputElement relativeTo, DragEventArgs e)
    {
        return GetDropInfo(relativeTo, e, x => x);
    }

    internal static DropInfo GetDropInfo(InputElement relativeTo, DragEventArgs e, Func<InputElement, Visual> selector)
    {
        var position = e.GetPosition(relativeTo);
        // If nothing is hit, or the hit is not an InputElement, a default DropInfo with a null
        // target is returned.
        if (relativeTo.InputHitTest(position) is not InputElement dropTarget)
        {
            return new DropInfo();
        }

        if (selector(dropTarget) is not { } target)
        {
            return new DropInfo();
        }

        var isDirectlyOver = position.IsDirectlyOverElement(target, relativeTo);

        bool hasExpandableResult;
        Size size;

        // For a tree item only its header height counts, so expanded children below it do not
        // stretch the zones. Inside is possible only when the item has children and is expanded.
        if (target is TreeViewItem item)
        {
            hasExpandableResult = item.ItemCount > 0 && item.IsExpanded;
            size = item.GetHeaderSize();
        }
        else
        {
            hasExpandableResult = false;
            size = (target as Layoutable)?.DesiredSize ?? default;
        }

        var dragPosition = e.GetPosition(target).Y;
        var itemHeight = size.Height;
        var quarter = itemHeight * 0.25;
        var threeQuater = itemHeight * 0.75;

        var dropPosition = DropPosition.None;

        // With a height of 20: y 4 gives Before and y 8 gives Before|Middle. Y 12 gives
        // Inside|Middle on an expanded item with children, otherwise After|Middle. Y 15 gives
        // Inside without Middle and y 16 gives After. A zero height leaves only Before at y ≤ 0
        // and After above that.
        if (dragPosition <= itemHeight / 2)
        {
            dropPosition = DropPosition.Before;
        }
        else if (hasExpandableResult && dragPosition >= quarter && dragPosition <= threeQuater)
        {
            dropPosition = DropPosition.Inside;
        }
        else
        {
            dropPosition = DropPosition.After;
        }

        if (dragPosition > quarter && dragPosition < threeQuater)
        {
            dropPosition |= DropPosition.Middle;
        }

        // DropTarget is the element that was hit-tested, not the selector's result.
        return new DropInfo(dropTarget, dropPosition, isDirectlyOver);
    }
}

internal readonly struct DropInfo
{
    internal DropInfo(IInputElement? dropTarget, DropPosition position, bool isDirectlyOver)
    {
        DropTarget = dropTarget;
        Position = position;
        IsDirectlyOver = isDirectlyOver;
    }

    public IInputElement? DropTarget { get; }

    public DropPosition Position { get; }

    public bool IsDirectlyOver { get; }
}
