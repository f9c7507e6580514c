// Stand-in for the C++/CLI runtime types that Part003's module start-up code lays out for this part
// (<CrtImplementationDetails>: Progress, LanguageSupport, ThisModule, and gcroot<String^>); the start-up
// state and helpers that ImageConvert and Part003 share stand in stubs/cli/CrtStartup.cs.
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
