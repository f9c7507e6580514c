// Stand-in for the C++/CLI runtime start-up state that ImageConvert's and Part003's module start-up code
// names alike (<CrtImplementationDetails>: the native start-up state, the DLL-main and vcclrit reasons,
// the start-up flags, the exit list and callbacks, the default-domain helpers, the module cookie). Compiled
// into both; each part's own types stand in stubs/cli/<Part>.cs. Plain: the start-up code is never run here.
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

    internal static bool defaultInitializedPerProcess;
    internal static bool defaultInitializedNative;
    internal static bool initializedNativeFromCctor;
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

    internal static void defaultDomainInitialize()
    {
    }

    internal static unsafe void initializeModule(CrtImplementationDetails.LanguageSupport* a)
    {
    }

    internal static void defaultDomainUninitialize()
    {
    }

    internal static void setModuleCookieObject(object o)
    {
        moduleCookieObject = o;
    }

    internal static object getModuleCookieObject()
    {
        return moduleCookieObject;
    }

    internal static void clearModuleCookieObject()
    {
        moduleCookieObject = null;
    }

    internal static void _app_exit_callback()
    {
    }

    internal static void _exit_callback()
    {
    }
}
