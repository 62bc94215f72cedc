using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;

namespace Studio.Extensions;

internal static class ReactiveBindExtensions
{
    /// <summary>
    /// A two-way binding whose view-to-view-model direction waits until the view's value has rested for
    /// <paramref name="delay"/> (typing reaches the model once, not on each key); the view-model's changes show at once.
    /// </summary>
    public static IReactiveBinding<TView, (object? view, bool isViewModel)> Bind<TViewModel, TView, TVMProp, TVProp>(
        this TView view, TViewModel? viewModel, Expression<Func<TViewModel, TVMProp?>> vmProperty,
        Expression<Func<TView, TVProp>> viewProperty, TimeSpan delay, IScheduler scheduler)
        where TViewModel : class
        where TView : class, IViewFor
    {
        return view.Bind(viewModel, vmProperty, viewProperty,
            view.WhenAnyValue(viewProperty).Skip(1).Throttle(delay, scheduler));
    }
}
