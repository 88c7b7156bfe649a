/*
 * Current UTC time in Unix milliseconds, the clock for timers.
 */
using System;

namespace Game1
{
    public class mSystem
    {
        public static long currentTimeMillis() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
    }
}
