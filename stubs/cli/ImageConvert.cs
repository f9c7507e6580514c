// Stand-in for the C++/CLI runtime pieces that ImageConvert's module start-up code names
// (<CrtImplementationDetails>: Progress, LanguageSupport, ThisModule, gcroot<String^>, the native
// start-up state and the default-domain helpers). Plain: the start-up code is never run here.
using System;

namespace e
{
    internal static class Progress
    {
        internal enum State { NotStarted, Started, Completed }
    }

    internal struct LanguageSupport
    {
        internal IntPtr root;
    }

    internal class ThisModule
    {
    }
}

internal struct fp
{
    internal IntPtr handle;
}

internal enum __enative_startup_state
{
    __uninitialized,
    __initializing,
    __initialized
}

internal partial class Module1
{
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static uint __native_vcclrit_reason = uint.MaxValue;
    internal static __enative_startup_state __native_startup_state;
    internal static bool arh;
    internal static bool arj;
    internal static bool arn;
    internal static int ark;
    internal static uint art;
    internal static unsafe delegate*<void>* aru;
    internal static unsafe delegate*<void>* arv;
    private static object moduleCookieObject;

    internal static void _app_exit_callback()
    {
    }

    internal static void _exit_callback()
    {
    }

    internal static bool bhe()
    {
        return false;
    }

    internal static bool bhf()
    {
        return false;
    }

    internal static void bhh()
    {
    }

    internal static unsafe void bhv(e.LanguageSupport* a)
    {
    }

    internal static void bhy()
    {
    }

    internal static void bij(object o)
    {
        moduleCookieObject = o;
    }

    internal static object bik()
    {
        return moduleCookieObject;
    }

    internal static void bil()
    {
        moduleCookieObject = null;
    }
}
