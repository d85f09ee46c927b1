// Stand-in for Android: Java.Lang.JavaSystem (java.lang.System).
using System;

namespace Java.Lang
{
    public static class JavaSystem
    {
        public static void Gc()
        {
            GC.Collect();
        }

        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
