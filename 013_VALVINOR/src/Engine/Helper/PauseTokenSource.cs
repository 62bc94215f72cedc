using System.Threading.Tasks;

namespace VALVINOR.Engine.Helper
{
    /// <summary>
    /// Source of <see cref="PauseToken"/>s. While paused, WaitWhilePausedAsync returns a task that
    /// completes when the source is resumed.
    /// </summary>
    public class PauseTokenSource
    {
        internal static readonly Task s_completedTask = Task.FromResult(true);

        private volatile TaskCompletionSource<bool>? m_paused;

        public bool IsPauseRequested
        {
            get => m_paused != null;
            set
            {
                if (value)
                {
                    Interlocked.CompareExchange(ref m_paused, new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously), null);
                }
                else
                {
                    while (true)
                    {
                        var tcs = m_paused;
                        if (tcs == null) return;
                        if (Interlocked.CompareExchange(ref m_paused, null, tcs) == tcs)
                        {
                            tcs.SetResult(true);
                            break;
                        }
                    }
                }
            }
        }

        public PauseToken Token => new PauseToken(this);

        internal Task WaitWhilePausedAsync()
        {
            var cur = m_paused;
            return cur != null ? cur.Task : s_completedTask;
        }
    }
}
