using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    // The thread-storage slot that holds each thread's CPtv, and whether it is allocated.
    internal static uint tlsIndex;

    internal static int tlsAllocated;

    // Taken while the slot is allocated, so that threads starting at once share one slot.
    internal static readonly object tlsLock = new object();

    [DllImport("msvcrt.dll", EntryPoint = "sprintf", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int sprintf(sbyte* p0, sbyte* p1, int p2);
}
