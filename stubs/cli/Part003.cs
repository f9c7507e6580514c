// Stand-in for the C++/CLI runtime pieces that Part003's module start-up code names under this part's own
// names (<CrtImplementationDetails>: Progress, LanguageSupport, ThisModule, gcroot<String^>, the start-up
// flags and the default-domain helpers); what ImageConvert and Part003 share stands in stubs/cli/CrtStartup.cs.
// Plain: the start-up code is never run here.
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

internal partial class Module1
{
    internal static bool adi;
    internal static bool adk;
    internal static bool ado;
    internal static int adl;
    internal static uint ads;
    internal static unsafe delegate*<void>* adt;
    internal static unsafe delegate*<void>* adu;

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
