using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace Interactive.Avalonia
{
    internal static class CustomObservables
    {
        /// <summary>
        /// Counts down from sec once a second on the scheduler, giving format(sec) at once, then
        /// format(sec - 1) .. format(1), and completes when the count reaches 0, sec seconds after
        /// the subscription.
        /// </summary>
        internal static IObservable<string> Countdown(int sec, Func<int, string> format, IScheduler scheduler)
        {
            return Observable.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(1), scheduler)
                .Select(tick => sec - (int)tick)
                .TakeWhile(timeLeft => timeLeft > 0)
                .Select(format);
        }
    }
}
