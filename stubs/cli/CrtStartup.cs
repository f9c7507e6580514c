// Stand-in for the C++/CLI runtime start-up state that ImageConvert's and Part003's module start-up code
// names alike (<CrtImplementationDetails>: the native start-up state, the DLL-main and vcclrit reasons,
// the exit callbacks, the module cookie). Compiled into both; each part's own names stand in
// stubs/cli/<Part>.cs. Plain: the start-up code is never run here.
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
    private static object moduleCookieObject;

    internal static void _app_exit_callback()
    {
    }

    internal static void _exit_callback()
    {
    }
}
