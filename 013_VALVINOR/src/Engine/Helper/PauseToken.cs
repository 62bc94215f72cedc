/*
 * Read-only view of a PauseTokenSource. A default token has no source, never reports a pause and
 * completes at once. Otherwise, waiting is delegated to the source.
 */
using System.Threading.Tasks;

namespace VALVINOR.Engine.Helper
{
    public struct PauseToken
    {
        private readonly PauseTokenSource m_source;
        internal PauseToken(PauseTokenSource source)
        {
            m_source = source;
        }

        public bool IsPausedRequested => m_source != null && m_source.IsPauseRequested;

        public Task WaitWhilePausedAsync()
        {
            return !IsPausedRequested
                ? PauseTokenSource.s_completedTask
                : m_source.WaitWhilePausedAsync();
        }
    }
}
