// Stand-in for the C++/CLI runtime pieces that Part003's module start-up code names under this part's own
// names (<CrtImplementationDetails>: Progress, LanguageSupport, ThisModule, gcroot<String^>, the start-up
// flags and the default-domain helpers); what ImageConvert and Part003 share stands in stubs/cli/CrtStartup.cs.
// Plain: the start-up code is never run here.
using System;

namespace CrtImplementationDetails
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

internal struct GcrootString
{
    internal int handle;
}

internal partial class Module1
{
    internal static bool perProcessInitialized;
    internal static bool nativeInitialized;
    internal static bool nativeFromCctorInitialized;
    internal static int domainCount;
    internal static uint __exit_list_size;
    internal static unsafe delegate*<void>* __onexitbegin_m;
    internal static unsafe delegate*<void>* __onexitend_m;

    internal static bool hasPerProcess()
    {
        return false;
    }

    internal static bool hasNative()
    {
        return false;
    }

    internal static void ajs()
    {
    }

    internal static unsafe void akg(CrtImplementationDetails.LanguageSupport* a)
    {
    }

    internal static void akj()
    {
    }

    internal static void constructLock(object o)
    {
        moduleCookieObject = o;
    }

    internal static object getLock()
    {
        return moduleCookieObject;
    }

    internal static void destructLock()
    {
        moduleCookieObject = null;
    }
}
