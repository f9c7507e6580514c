// Stand-in for the C++/CLI runtime helpers that the viewer's code names: the managed atexit list
// (_atexit_m, which runs the registered function when the process ends) and the unwind helper that
// frees a raw block when a constructor throws (___CxxCallUnwindDelDtor).
using System;

internal static unsafe partial class Module1
{
    internal static int _atexit_m(delegate*<void> func)
    {
        IntPtr f = (IntPtr)func;
        AppDomain.CurrentDomain.ProcessExit += (s, e) => ((delegate*<void>)f)();
        return 0;
    }

    internal static void ___CxxCallUnwindDelDtor(delegate*<void*, void> dtor, void* p)
    {
        dtor(p);
    }
}
