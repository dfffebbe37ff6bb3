// Stand-in for the Xbox 360-only Thread.SetProcessorAffinity (not in .NET); here a no-op.
namespace System.Threading
{
    public static class ThreadProcessorAffinity
    {
        // The desktop scheduler places threads itself, so the requested hardware threads are ignored.
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads)
        {
        }
    }
}
