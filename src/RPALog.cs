using System.Runtime.CompilerServices;

namespace ZalriVel
{
    /// <summary>
    /// Static entry point, so callers log without holding an instance.
    /// </summary>
    public class RPALog
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteLog(string title, string msg)
        {
        }
    }
}
