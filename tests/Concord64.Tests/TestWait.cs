using System;
using System.Diagnostics;
using System.Threading;

namespace Concord64.Tests
{
    internal static class TestWait
    {
        /// <summary>
        /// Polls until the condition holds or the time is up; returns the last result.
        /// </summary>
        public static bool Until(Func<bool> condition, int timeoutMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
