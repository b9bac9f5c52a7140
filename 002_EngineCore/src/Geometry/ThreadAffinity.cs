using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Geometry
{
    /// <summary>
    /// Stands in for the Xbox-only Thread.SetProcessorAffinity: pins the calling thread to the given processors,
    /// numbered modulo this machine's processor count. Other threads and other systems are left to the scheduler.
    /// </summary>
    public static class ThreadAffinity
    {
        public static void SetProcessorAffinity(this Thread thread, int[] processors)
        {
            if (thread != Thread.CurrentThread)
                return;

            ulong mask = 0;
            int count = Math.Min(Environment.ProcessorCount, 64);
            for (int i = 0; i < processors.Length; i++)
                mask |= 1ul << (processors[i] % count);

            if (OperatingSystem.IsLinux())
                sched_setaffinity(0, (IntPtr)sizeof(ulong), ref mask);
            else if (OperatingSystem.IsWindows())
                SetThreadAffinityMask(GetCurrentThread(), (UIntPtr)mask);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int sched_setaffinity(int pid, IntPtr size, ref ulong mask);

        [DllImport("kernel32")]
        private static extern IntPtr GetCurrentThread();

        [DllImport("kernel32")]
        private static extern UIntPtr SetThreadAffinityMask(IntPtr thread, UIntPtr mask);
    }
}
