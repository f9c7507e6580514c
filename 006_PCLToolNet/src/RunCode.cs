// The run-code helpers' missing leaves. The run-code service itself is not part of the program (its
// state block bgz is never set up here), so nothing here makes or accepts a code.
internal static unsafe partial class Module1
{
    /// <summary>Records the class and code of a failed run-code check (last one kept at +952).</summary>
    internal static void cov(int cls, int code)
    {
        if (null != bgz)
        {
            *(int*)((nint)bgz + 952) = (cls << 16) | (code & 0xFFFF);
        }
    }

    /// <summary>The result code of the run-code checks (+896).</summary>
    internal static int cpi(int res)
    {
        if (null != bgz)
        {
            *(int*)((nint)bgz + 896) = res;
        }
        return 0;
    }

    /// <summary>A numeric field is valid when it is digits up to its ':' and not all zeros.</summary>
    internal static int cpp(sbyte* s, int flags)
    {
        int nonZero = 0;
        for (; *s >= 48 && *s <= 57; s++)
        {
            nonZero |= *s - 48;
        }
        return (58 == *s && 0 != nonZero) ? 1 : 0;
    }

    /// <summary>Keeping the run-code state is the run-code service's; nothing is written here.</summary>
    internal static void cps()
    {
    }

    /// <summary>No run-code monitor job runs in the program (bgu stays 0).</summary>
    internal static void rcrmJobCancel()
    {
        bgu = 0;
    }

    /// <summary>The file the app-data path is derived from: the module's own file.</summary>
    internal static uint coa(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        return GetModuleFileNameA(hModule, lpFilename, nSize);
    }

    /// <summary>The network name of a path: a UNC path is its own; a local one is kept; rbNet tells which.</summary>
    internal static void netnameGetNameCPP(sbyte* pszExe, sbyte* pszIn, sbyte* pszOut, int* rbNet)
    {
        sbyte* server = stackalloc sbyte[260];
        int n = lstrlenA(pszIn);
        memmove(pszOut, pszIn, (uint)n + 1u);
        *rbNet = (n < 260 && 0 != ExtractUncServerName(server, pszIn)) ? 1 : 0;
    }

    /// <summary>Creates (or opens) the key; bEveryone asks for access by all users, which the
    /// registry stand-in does not keep.</summary>
    internal static int PtRegCreateKeyEx(HKEY__* hKey, sbyte* pKey, HKEY__** rKey, int bEveryone)
    {
        uint disposition;
        return RegCreateKeyExA(hKey, pKey, 0U, null, 0U, 0xF003FU, null, rKey, &disposition);
    }

    [System.Runtime.InteropServices.DllImport("kernel32.dll"), System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern uint GetModuleFileNameA(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize);
    [System.Runtime.InteropServices.DllImport("advapi32.dll"), System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int RegCreateKeyExA(HKEY__* hKey, sbyte* lpSubKey, uint Reserved, sbyte* lpClass, uint dwOptions, uint samDesired, _SECURITY_ATTRIBUTES* lpSecurityAttributes, HKEY__** phkResult, uint* lpdwDisposition);
}
