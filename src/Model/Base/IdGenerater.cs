/*
 * Hands out increasing ids, seeded from the UTC ticks at startup. Interlocked gives concurrent
 * callers distinct values.
 */
using System;
using System.Threading;

namespace ETModel
{
    public static class IdGenerater
    {
        private static long value = DateTime.UtcNow.Ticks;

        public static long GenerateId() => Interlocked.Increment(ref value);
    }
}
