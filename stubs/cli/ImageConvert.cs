// Stand-in for the C++/CLI runtime pieces that ImageConvert's module start-up code names under this part's own
// names (<CrtImplementationDetails>: Progress, LanguageSupport, ThisModule, gcroot<String^>, the start-up
// flags and the default-domain helpers); what ImageConvert and Part003 share stands in stubs/cli/CrtStartup.cs.
// Plain: the start-up code is never run here.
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

internal partial class Module1
{
    internal static bool arh;
    internal static bool arj;
    internal static bool arn;
    internal static int ark;
    internal static uint art;
    internal static unsafe delegate*<void>* aru;
    internal static unsafe delegate*<void>* arv;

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
