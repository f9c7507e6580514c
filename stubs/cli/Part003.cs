// Stand-in for the C++/CLI runtime pieces that Part003's module start-up code names
// (<CrtImplementationDetails>: Progress, LanguageSupport, ThisModule, gcroot<String^>, the native
// start-up state and the default-domain helpers). Plain: the start-up code is never run here.
using System;

namespace d
{
    internal static class Progress
    {
        internal enum State { NotStarted, Started, Completed }
    }

    internal struct LanguageSupport
    {
        internal int root;
    }

    internal class ThisModule
    {
    }
}

internal struct de
{
    internal int handle;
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
    internal static bool adi;
    internal static bool adk;
    internal static bool ado;
    internal static int adl;
    internal static uint ads;
    internal static unsafe delegate*<void>* adt;
    internal static unsafe delegate*<void>* adu;
    private static object moduleCookieObject;

    internal static void _app_exit_callback()
    {
    }

    internal static void _exit_callback()
    {
    }

    internal static bool ajp()
    {
        return false;
    }

    internal static bool ajq()
    {
        return false;
    }

    internal static void ajs()
    {
    }

    internal static unsafe void akg(d.LanguageSupport* a)
    {
    }

    internal static void akj()
    {
    }

    internal static void aku(object o)
    {
        moduleCookieObject = o;
    }

    internal static object akv()
    {
        return moduleCookieObject;
    }

    internal static void akw()
    {
        moduleCookieObject = null;
    }
}
