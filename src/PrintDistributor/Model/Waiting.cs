/*
 * Provides helpers that block the calling thread: a retry loop and a polling wait.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Model
{
    public static class Retryable
    {
        public static void Retry(int attempts, int delayMs, Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception) when (attempt < attempts)
                {
                    Thread.Sleep(delayMs);
                }
            }
        }
    }

    public static class PollingHelper
    {
        public static void Wait(int timeoutMs, int intervalMs, Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            // The condition is tested before any timeout check, so a condition that is already
            // true returns at once.
            while (!condition())
            {
                if (stopwatch.ElapsedMilliseconds > timeoutMs) throw new TimeoutException($"Timed out after {timeoutMs} ms");
                Thread.Sleep(intervalMs);
            }
        }
    }
}
