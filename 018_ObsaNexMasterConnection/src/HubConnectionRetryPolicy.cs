/*
 * A reconnect policy with a fixed delay between attempts, which stops retrying once the elapsed
 * reconnect time exceeds a limit.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;

namespace ObsaNex.MasterConnection
{
    internal sealed class HubConnectionRetryPolicy : IRetryPolicy
    {
        private readonly TimeSpan _retryDelay;
        private readonly TimeSpan _maxElapsedTime;

        internal HubConnectionRetryPolicy(TimeSpan retryDelay, TimeSpan maxElapsedTime)
        {
            _retryDelay = retryDelay;
            _maxElapsedTime = maxElapsedTime;
        }

        public TimeSpan? NextRetryDelay(RetryContext retryContext)
        {
            // Returning null ends reconnection; with a 30 s limit, an attempt at 31 s elapsed gets
            // null.
            if (retryContext.ElapsedTime > _maxElapsedTime)
            {
                return null;
            }

            return _retryDelay;
        }
    }
}
