using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    // The thread-storage slot that holds each thread's CPtv, and whether it is allocated.
    internal static uint su;

    internal static int sv;

    [DllImport("msvcrt.dll", EntryPoint = "sprintf", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int sprintf(sbyte* p0, sbyte* p1, int p2);
}
