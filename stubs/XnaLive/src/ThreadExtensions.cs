// Stand-in for the console-only Thread.SetProcessorAffinity (a scheduling hint; a no-op here).
using System.Threading;

namespace Microsoft.Xna.Framework
{
    public static class ThreadExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads) { }
    }
}
