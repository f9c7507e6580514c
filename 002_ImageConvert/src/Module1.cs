using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// Set to 1 by domainUnload through Interlocked.Exchange so that a domain's unload work runs at
    /// most once; resetDomainUninitialized sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int domainUninitialized;

    /// <summary>
    /// Progress marker that resetInitializedVtables clears; like the other Progress.State fields
    /// here it records how far module start-up got.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State initializedVtables;

    /// <summary>
    /// Cleared by resetIsDefaultDomain.
    /// </summary>
    [FixedAddressValueType]
    internal static bool isDefaultDomain;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State initializedNative;

    /// <summary>
    /// domainUnload does nothing while this is 0; resetDomainInitialized clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int domainInitialized;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State initializedPerProcess;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State initializedPerAppDomain;

    /// <summary>
    /// Set to 32 by _initatexit_app_domain: 32 slots in a 128-byte block, which is 4 bytes per
    /// entry.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Start of the per-domain exit list, stored in encoded form via _encode_pointer; while the end
    /// pointer equals this value the list is empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// A GCHandle kept as a raw pointer; moduleCookieHandle turns it back into a handle and treats
    /// null as no cookie.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* moduleCookie;

    /// <summary>
    /// Reference count for the module cookie: addModuleCookie raises it and releaseModuleCookie
    /// lowers it, clearing the cookie object when it reaches 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int moduleCookieCount;

    /// <summary>
    /// Unbounded ANSI copy; dupString sizes its destination as the source length plus one before
    /// calling it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe sbyte* lstrcpyA(sbyte* p0, sbyte* p1);

    /// <summary>
    /// Allocator bound to msvcrt through a decorated entry point; pmCConstruct and dupString get
    /// their memory from it and delete releases pmC objects.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", EntryPoint = "??2@YAPAXI@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* @new(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("shell32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int SHGetFolderPathA(HWND__* p0, int p1, void* p2, uint p3, sbyte* p4);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint GetModuleFileNameA(HINSTANCE__* p0, sbyte* p1, uint p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int mbstowcs_s(uint* p0, char* p1, uint p2, sbyte* p3, uint p4);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint GetPrivateProfileStringA(sbyte* p0, sbyte* p1, sbyte* p2, sbyte* p3, uint p4,
        sbyte* p5);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", EntryPoint = "??3@YAXPAX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void delete(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint GetLongPathNameA(sbyte* p0, sbyte* p1, uint p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int lstrcmpiA(sbyte* p0, sbyte* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint GetPrivateProfileIntA(sbyte* p0, sbyte* p1, int p2, sbyte* p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe sbyte* strcpy(sbyte* p0, sbyte* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint strlen(sbyte* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* malloc(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void free(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int lstrlenA(sbyte* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int lstrcmpA(sbyte* p0, sbyte* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int _strnicmp(sbyte* p0, sbyte* p1, uint p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int fclose(_iobuf* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* memset(void* p0, int p1, uint p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe _iobuf* fopen(sbyte* p0, sbyte* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int MessageBoxA(HWND__* p0, sbyte* p1, sbyte* p2, uint p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern unsafe HWND__* HtmlHelpA(HWND__* p0, sbyte* p1, uint p2, uint p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe sbyte* strcat(sbyte* p0, sbyte* p1);

    /// <summary>
    /// Bound to strrchr under another name; the strrchr wrapper, appDataDir and rcAppDataDir use it
    /// to find the last backslash.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", EntryPoint = "strrchr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe sbyte* biz(sbyte* p0, int p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void GetLocalTime(_SYSTEMTIME* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int WinHelpA(HWND__* p0, sbyte* p1, uint p2, uint p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe sbyte* lstrcatA(sbyte* p0, sbyte* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int strcpy_s(sbyte* p0, uint p1, sbyte* p2);

    /// <summary>
    /// Another name for msvcrt free; newBuffer below is likewise another name for malloc, so memory
    /// from one must go back through the other.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void deleteBuffer(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* newBuffer(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe long _time64(long* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe tm* _localtime64(long* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int _unlink(sbyte* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe sbyte* asctime(tm* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint fread(void* p0, uint p1, uint p2, _iobuf* p3);

    /// <summary>
    /// Reads from a 32-bit file handle and returns the byte count read; the TIFF readers treat a
    /// count below the request as an error in some paths and ignore it in others.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint _lread(int p0, void* p1, uint p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void* GlobalHandle(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void* GlobalFree(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int GlobalUnlock(void* p0);

    /// <summary>
    /// Blocks from here are locked with GlobalLock, and several callers later recover the handle
    /// from the locked pointer with GlobalHandle to unlock and free it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void* GlobalAlloc(uint p0, uint p1);

    /// <summary>
    /// The TIFF code stores small error numbers directly as the slot value under TlsIndex instead
    /// of as a pointer to data.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int TlsSetValue(uint p0, void* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int _lclose(int p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void* GlobalLock(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    /// <summary>
    /// Origin 0 seeks from the file start and origin 1 from the current position; readPlanarRow and
    /// readTagArray use origin 1 with offset 0 to save the position and restore it afterwards.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int _llseek(int p0, int p1, int p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int OpenFile(sbyte* p0, _OFSTRUCT* p1, uint p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint GetTempPathA(uint p0, sbyte* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint fwrite(void* p0, uint p1, uint p2, _iobuf* p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint GlobalSize(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int _stricmp(sbyte* p0, sbyte* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe HINSTANCE__* LoadLibraryA(sbyte* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int FreeLibrary(HINSTANCE__* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* memcpy(void* p0, void* p1, uint p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe sbyte* _getcwd(sbyte* p0, int p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int WritePrivateProfileStringA(sbyte* p0, sbyte* p1, sbyte* p2, sbyte* p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int _mkdir(sbyte* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("advapi32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int RegCloseKey(HKEY__* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int CloseHandle(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int fseek(_iobuf* p0, int p1, int p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void* CreateMutexA(_SECURITY_ATTRIBUTES* p0, int p1, sbyte* p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern uint GetLastError();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("advapi32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int RegOpenKeyExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, HKEY__** p4);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe sbyte* fgets(sbyte* p0, int p1, _iobuf* p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("mpr.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint WNetOpenEnumA(uint p0, uint p1, uint p2, _NETRESOURCEA* p3, void** p4);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("advapi32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int RegEnumKeyExA(HKEY__* p0, uint p1, sbyte* p2, uint* p3, uint* p4, sbyte* p5,
        uint* p6, _FILETIME* p7);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("advapi32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int RegQueryValueExA(HKEY__* p0, sbyte* p1, uint* p2, uint* p3, byte* p4, uint* p5);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("advapi32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int RegSetValueExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, byte* p4, uint p5);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int _access(sbyte* p0, int p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("mpr.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint WNetEnumResourceA(void* p0, uint* p1, void* p2, uint* p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int GetComputerNameA(sbyte* p0, uint* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("mpr.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint WNetCloseEnum(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("mpr.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint WNetGetUniversalNameA(sbyte* p0, uint p1, void* p2, uint* p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int ReadFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int WriteFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int WaitNamedPipeA(sbyte* p0, uint p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void* CreateFileA(sbyte* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4,
        uint p5, void* p6);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint GetFullPathNameA(sbyte* p0, uint p1, sbyte* p2, sbyte** p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void* LocalFree(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("advapi32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void* FreeSid(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void* LocalAlloc(uint p0, uint p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("advapi32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int AllocateAndInitializeSid(_SID_IDENTIFIER_AUTHORITY* p0, byte p1, uint p2, uint p3,
        uint p4, uint p5, uint p6, uint p7, uint p8, uint p9, void** p10);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("advapi32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int RegCreateKeyExA(HKEY__* p0, sbyte* p1, uint p2, sbyte* p3, uint p4, uint p5,
        _SECURITY_ATTRIBUTES* p6, HKEY__** p7, uint* p8);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("advapi32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int SetSecurityDescriptorDacl(void* p0, int p1, _ACL* p2, int p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("advapi32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int InitializeSecurityDescriptor(void* p0, uint p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("advapi32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint SetEntriesInAclA(uint p0, _EXPLICIT_ACCESS_A* p1, _ACL* p2, _ACL** p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int atoi(sbyte* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void* GlobalReAlloc(void* p0, uint p1, uint p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int SetRect(tagRECT* p0, int p1, int p2, int p3, int p4);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int EndDialog(HWND__* p0, int p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint IsDlgButtonChecked(HWND__* p0, int p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void exit(int p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe _iobuf* __iob_func();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe sbyte* getenv(sbyte* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe sbyte* strncpy(sbyte* p0, sbyte* p1, uint p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe _iobuf* tmpfile();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern unsafe void* _getFiberPtrId();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void _amsg_exit(int p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void __security_init_cookie();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void Sleep(uint p0);

    /// <summary>
    /// This overload and the next are used by initialize to raise a load failure carrying the
    /// message held in the LanguageSupport root.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcm90.dll", EntryPoint = "ThrowModuleLoadException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ThrowModuleLoadException(string p0, Exception p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcm90.dll", EntryPoint = "ThrowModuleLoadException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ThrowModuleLoadException(string p0);

    /// <summary>
    /// The nested form is used by cleanup when undoing a failed start-up throws in turn, so that
    /// both exceptions are reported.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcm90.dll", EntryPoint = "ThrowNestedModuleLoadException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ThrowNestedModuleLoadException();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcm90.dll", EntryPoint = "ThrowNestedModuleLoadException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ThrowNestedModuleLoadException(Exception p0, Exception p1);

    /// <summary>
    /// initializeUninitializer passes domainUnload here so it runs when the domain unloads.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcm90.dll", EntryPoint = "RegisterModuleUninitializer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void RegisterModuleUninitializer(EventHandler p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void _cexit();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    /// <summary>
    /// _initatexit_m and _initatexit_app_domain store their exit-list pointers only in this encoded
    /// form.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* _encode_pointer(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* _decode_pointer(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* _encoded_null();

    /// <summary>
    /// Passes straight through to the ANSI API, which returns nDefault when the key is missing.
    /// </summary>
    internal static unsafe uint GetPrivateProfileInt(sbyte* lpAppName, sbyte* lpKeyName, int nDefault, sbyte* lpFileName)
    {
        return GetPrivateProfileIntA(lpAppName, lpKeyName, nDefault, lpFileName);
    }

    internal static unsafe uint GetPrivateProfileString(sbyte* lpAppName, sbyte* lpKeyName, sbyte* lpDefault,
        sbyte* lpReturnedString, uint nSize, sbyte* lpFileName)
    {
        return GetPrivateProfileStringA(lpAppName, lpKeyName, lpDefault, lpReturnedString, nSize, lpFileName);
    }

    /// <summary>
    /// Fixes the last two arguments of appdataDataPathFromExePathEx at 1 and 0.
    /// </summary>
    internal static unsafe uint appdataDataPathFromExePath(sbyte* lpOutDataDir, uint nSize, sbyte* lpInExeDir)
    {
        return appdataDataPathFromExePathEx(lpOutDataDir, nSize, lpInExeDir, 1, 0);
    }

    /// <summary>
    /// A non-zero bAsUser picks the per-user file name and zero picks the common one.
    /// </summary>
    internal static unsafe uint appdataGetDataPathFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize,
        int bAsUser)
    {
        uint result;
        if (bAsUser != 0)
            result = appdataUserFileName(hModule, lpFilename, nSize);
        else
            result = appdataCommonFileName(hModule, lpFilename, nSize);
        return result;
    }

    /// <summary>
    /// Always 1, so appdataGetAppDataFileName always takes the per-user branch.
    /// </summary>
    internal static int appdataDataPathAsUser()
    {
        return 1;
    }

    internal static unsafe uint appdataGetAppDataFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        return appdataGetDataPathFileName(hModule, lpFilename, nSize, appdataDataPathAsUser());
    }

    /// <summary>
    /// Lays out an empty macro table: a signature at offset 0 that pathmacroAdd and
    /// pathmacroDispose check, the element array at +4, count 0 at +8 and capacity 16 at +12. The
    /// size guard requests uint.MaxValue bytes if elemSize*16 could overflow 32 bits; with elemSize
    /// fixed at 12 it always asks for 192 bytes.
    /// </summary>
    internal static unsafe pmC* pmCConstruct(pmC* a)
    {
        *(int*)a = 313249076;
        *(int*)((int)a + 12) = 16;
        var elemSize = 12u;
        uint bytes;
        if (elemSize <= 268435455u)
            bytes = elemSize * 16u;
        else
            bytes = uint.MaxValue;
        var elems = (pm_elem_t*)@new(bytes);
        *(int*)((int)a + 4) = (int)elems;
        *(int*)((int)a + 8) = 0;
        return a;
    }

    /// <summary>
    /// Copies a C string into a new buffer of length+1 bytes so the terminator fits; the copy must
    /// be released with delete.
    /// </summary>
    internal static unsafe sbyte* dupString(sbyte* p)
    {
        var copy = (sbyte*)@new((uint)(lstrlenA(p) + 1));
        lstrcpyA(copy, p);
        return copy;
    }

    /// <summary>
    /// Truncates the string in place at its last backslash, so "C:\a\b.tif" becomes "C:\a". With no
    /// backslash the saved position stays at the first character and the whole string becomes
    /// empty. Returns the same pointer it was given.
    /// </summary>
    internal static unsafe sbyte* stripFileName(sbyte* pszPathFile)
    {
        var lastSlash = pszPathFile;
        for (var p = pszPathFile; *p != 0; p++)
            if (92 == *p) lastSlash = p;

        *lastSlash = 0;
        return pszPathFile;
    }

    /// <summary>
    /// Accepts the context only when it is non-null and begins with the signature pmCConstruct
    /// writes; returns 1 after adding and 0 for anything else, with 0 passed as pmCAdd's last
    /// argument.
    /// </summary>
    internal static unsafe int pathmacroAdd(void* Ctx, sbyte* pszName, sbyte* pszMeans)
    {
        if (Ctx != null && *(int*)Ctx == 313249076)
        {
            pmCAdd((pmC*)Ctx, pszName, pszMeans, 0);
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Uses the same signature test as pathmacroAdd; flag 1 makes pmCDelete destruct the table and
    /// then free its memory.
    /// </summary>
    internal static unsafe int pathmacroDispose(void* Ctx)
    {
        if (Ctx != null && *(int*)Ctx == 313249076)
        {
            var ctx = (pmC*)Ctx;
            if (ctx != null) pmCDelete(ctx, 1u);

            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Always destructs; bit 0 of b decides whether the object memory is also released with delete,
    /// and the original pointer is returned either way.
    /// </summary>
    internal static unsafe void* pmCDelete(pmC* a, uint b)
    {
        pmCDestruct(a);
        if ((b & 1U) != 0U) delete(a);

        return a;
    }

    /// <summary>
    /// Recognises a reference of the form "($NAME)" where NAME is one or more letters, digits or
    /// underscores. The name is terminated in place for the lookup and the ')' is restored
    /// afterwards, so the buffer must be writable. On a match *pps is left on the ')' rather than
    /// past it and 1 is returned even when the lookup fails, in which case *ppx is null. "($)" or a
    /// missing ')' returns 0 and changes neither pointer.
    /// </summary>
    internal static unsafe int pathmacroParseRef(pmC* pC, sbyte** pps, sbyte** ppx)
    {
        var p = *pps;
        var found = '(' == p[0] && '$' == p[1] ? 1 : 0;
        if (found != 0)
        {
            p += 2;
            var len = 0;
            var end = p;
            while (('A' <= *end && 'Z' >= *end) || ('a' <= *end && 'z' >= *end) ||
                   ('0' <= *end && '9' >= *end) || 95 == *end)
            {
                len++;
                end++;
            }

            found = 0 < len && ')' == *end ? 1 : 0;
            if (found != 0)
            {
                var saved = *end;
                *end = 0;
                if (0 == pmCLookup(pC, p, ppx)) *ppx = null;

                *end = saved;
                *pps = end;
            }
        }

        return found;
    }

    internal static unsafe int MessageBox(HWND__* hWnd, sbyte* lpText, sbyte* lpCaption, uint uType)
    {
        return MessageBoxA(hWnd, lpText, lpCaption, uType);
    }

    /// <summary>
    /// Stores both offsets in shared statics that the conversion reads later; nothing is validated
    /// here.
    /// </summary>
    internal static void imgcvtSetSrcOffsets(int offsetX100, int offsetY100)
    {
        cvtOffsetX100 = offsetX100;
        cvtOffsetY100 = offsetY100;
    }

    /// <summary>
    /// The output setter is only called when the input setter succeeds, so a failed input type
    /// leaves the output type unchanged; 1 means both were accepted.
    /// </summary>
    internal static int imgcvtSetConvertTypes(int intype, int outtype)
    {
        int num;
        if (imgcvtSetInputType(intype) != 0 && imgcvtSetOutputType(outtype) != 0)
            num = 1;
        else
            num = 0;

        return num;
    }

    /// <summary>
    /// Resets the four conversion statics to 0; no memory is released here.
    /// </summary>
    internal static unsafe void imgcvtQuit()
    {
        cvtInitDone = 0;
        cvtDocOpen = 0;
        cvtInType = 0;
        cvtOutType = 0;
    }

    /// <summary>
    /// Stores id in hg first; returns 1 when hf is already non-zero or asm() returns non-zero, and
    /// 0 otherwise.
    /// </summary>
    internal static int imgcvtSetId(int id)
    {
        hg = id;
        int num;
        if (hf == 0 && asm() == 0)
            num = 0;
        else
            num = 1;

        var result = num;
        return result;
    }

    /// <summary>
    /// Calls asm() only while hf is zero, then copies the version text into pd, limited by nmax.
    /// </summary>
    internal static unsafe void imgcvtGetVersion(sbyte* pd, int nmax)
    {
        if (hf == 0) asm();

        rcsvcGetLastVersion(pd, nmax);
    }

    /// <summary>
    /// Only keys 1 and 2 are stored (in go and gp); any other key is ignored.
    /// </summary>
    internal static void imgcvtSetPreference(int iPref, int iValue)
    {
        switch (iPref)
        {
            case 1:
                go = iValue;
                break;
            case 2:
                gp = iValue;
                break;
        }
    }

    /// <summary>
    /// Mirror of imgcvtSetPreference; unknown keys read as 0.
    /// </summary>
    internal static int imgcvtGetPreference(int iPref)
    {
        var result = 0;
        switch (iPref)
        {
            case 1:
                result = go;
                break;
            case 2:
                result = gp;
                break;
        }

        return result;
    }

    /// <summary>
    /// Accepts a value and stores nothing.
    /// </summary>
    internal static unsafe void imgcvtSetStringPref(int iPref, sbyte* pszValue)
    {
    }

    /// <summary>
    /// Always produces an empty string and returns 0; pszDest must be writable for one byte.
    /// </summary>
    internal static unsafe int imgcvtGetStringPref(int iPref, sbyte* pszDest, int nMax)
    {
        *pszDest = 0;
        return 0;
    }

    internal static unsafe sbyte* strrchr(sbyte* _Str, int _Ch)
    {
        return biz(_Str, _Ch);
    }

    /// <summary>
    /// Shows an ownerless message box with the message as text and the header as caption unless
    /// netnameErrorsSilent reports that errors are silenced.
    /// </summary>
    internal static unsafe void netnameReportError(sbyte* pMsg, sbyte* pHdr)
    {
        if (netnameErrorsSilent() != 0)
            return;

        MessageBox(null, pMsg, pHdr, 0U);
    }

    internal static unsafe void netnameGetName(sbyte* pszExe, sbyte* pszIn, sbyte* pszOut, int* rbNet)
    {
        netnameGetNameCPP(pszExe, pszIn, pszOut, rbNet);
    }

    /// <summary>
    /// Maps an old help id to a new one by its distance from 1003: 1003 gives 1001, 1004 gives 1020
    /// and 1062 gives 1002. Ids at distances with no case, such as 1006, map to 0, and distances 36
    /// and 44 both map to 1026.
    /// </summary>
    internal static int htmlhelpXlate(int oldid)
    {
        var num = 0;
        switch (oldid - 1003)
        {
            case 0:
                num = 1001;
                break;
            case 1:
                num = 1020;
                break;
            case 2:
                num = 1021;
                break;
            case 4:
                num = 1019;
                break;
            case 5:
                num = 1024;
                break;
            case 6:
                num = 1023;
                break;
            case 8:
                num = 1017;
                break;
            case 9:
                num = 1018;
                break;
            case 13:
                num = 1014;
                break;
            case 14:
                num = 1006;
                break;
            case 15:
                num = 1009;
                break;
            case 16:
                num = 1012;
                break;
            case 17:
                num = 1010;
                break;
            case 19:
                num = 1015;
                break;
            case 20:
                num = 1016;
                break;
            case 22:
                num = 1025;
                break;
            case 36:
                num = 1026;
                break;
            case 44:
                num = 1026;
                break;
            case 46:
                num = 1008;
                break;
            case 47:
                num = 1011;
                break;
            case 49:
                num = 1013;
                break;
            case 50:
                num = 1022;
                break;
            case 57:
                num = 1005;
                break;
            case 58:
                num = 1003;
                break;
            case 59:
                num = 1002;
                break;
        }

        return num;
    }

    /// <summary>
    /// Sends command 2 with no window or file only while winHelpOpen is set, then clears the flag
    /// so a second call does nothing.
    /// </summary>
    internal static unsafe void htmlhelpUtilClose()
    {
        if (0 == winHelpOpen) return;

        WinHelpA(null, null, 2U, 0U);
        winHelpOpen = 0;
    }

    /// <summary>
    /// Marshals the managed string into a temporary ANSI block, copies it into pd with the bounded
    /// strcpy_s using nmax as the destination size, and frees the block; a null string leaves pd
    /// empty. Returns pd.
    /// </summary>
    internal static unsafe sbyte* copyStringToAnsi(sbyte* pd, string pS, int nmax)
    {
        if (pS is not null)
        {
            var intPtr = Marshal.StringToHGlobalAnsi(pS);
            var ansi = (sbyte*)intPtr.ToPointer();
            strcpy_s(pd, (uint)nmax, ansi);
            Marshal.FreeHGlobal(intPtr);
        }
        else
        {
            *pd = 0;
        }

        return pd;
    }

    /// <summary>
    /// Forward to the 64-bit time routine; time below is its partner.
    /// </summary>
    internal static unsafe tm* localtime(long* _Time)
    {
        return _localtime64(_Time);
    }

    internal static unsafe long time(long* _Time)
    {
        return _time64(_Time);
    }

    /// <summary>
    /// Calls asu on the log options unless the value at +4 is 0 or 3.
    /// </summary>
    internal static unsafe void r2rPrepLog(logOptsR* plog)
    {
        if (0 != *(int*)((int)plog + 4) && 3 != *(int*)((int)plog + 4)) asu(plog);
    }

    /// <summary>
    /// Returns 1 when both resolutions lie within res minus 2% up to res itself; values above res
    /// never match. With res 300 the tolerance is 6, so 294..300 match and 301 does not; with res
    /// 40 the tolerance is 0 and only an exact match counts.
    /// </summary>
    internal static int resolutionNear(int resx, int resy, int res)
    {
        var tolerance = res * 2 / 100;
        if (resx <= res && resx + tolerance >= res && resy <= res && resy + tolerance >= res)
            return 1;

        return 0;
    }

    /// <summary>
    /// Produces the page width and height in 1/7200-inch units. A paper code of 0 at +808 counts as
    /// 2. Codes 6 and 7 scale pixel sizes (+852, +856) by their resolutions (+836, +840): 2550
    /// pixels at 300 dpi gives 61200, and code 7 adds 1800 to each side. Other codes that
    /// paperinfoListed rejects fall back to 2, and the lookup result is multiplied by 24, which
    /// makes the lookup units 1/300 inch.
    /// </summary>
    internal static unsafe void getPageSize7200(imgWritePageInfoR* ppg, int* rwidth_7200, int* rheight_7200)
    {
        int paper;
        if (0 == *(int*)((int)ppg + 808))
            paper = 2;
        else
            paper = *(int*)((int)ppg + 808);

        switch (paper)
        {
            case 6:
                *rwidth_7200 = *(int*)((int)ppg + 852) * 7200 / *(int*)((int)ppg + 836);
                *rheight_7200 = *(int*)((int)ppg + 856) * 7200 / *(int*)((int)ppg + 840);
                break;
            case 7:
                *rwidth_7200 = *(int*)((int)ppg + 852) * 7200 / *(int*)((int)ppg + 836) + 1800;
                *rheight_7200 = *(int*)((int)ppg + 856) * 7200 / *(int*)((int)ppg + 840) + 1800;
                break;
            default:
                if (paperinfoListed(paper) == 0) paper = 2;

                paperinfoLookup(paper, 0, 0, null, null, rwidth_7200, rheight_7200);
                *rwidth_7200 *= 24;
                *rheight_7200 *= 24;
                break;
        }
    }

    /// <summary>
    /// Writes the computed size straight into the page info at +812 (width) and +816 (height).
    /// </summary>
    internal static unsafe void setPageSize7200(jobR* pJob, imgWritePageInfoR* ppg)
    {
        getPageSize7200(ppg, (int*)((int)ppg + 812), (int*)((int)ppg + 816));
    }

    /// <summary>
    /// Ink level from one RGB pixel, weighted 30/59/11 on bytes 0, 1 and 2 after inversion: white
    /// gives 0, black gives 255 and (255,0,0) gives 76.
    /// </summary>
    internal static unsafe int inkFromRgb(byte* prgb)
    {
        return ((255 - *prgb) * 30 + (255 - prgb[1]) * 59 + (255 - prgb[2]) * 11) / 100;
    }

    /// <summary>
    /// Converts a row of 3-byte pixels to 1-byte ink values in place in the job row buffer at +16;
    /// the write position moves one byte per pixel and the read position three, so writes never
    /// reach bytes still to be read. The pixel count comes from +16 of the page info.
    /// </summary>
    internal static unsafe void rgbRowToGray(jobR* pJob, imgWritePageInfoR* ppg)
    {
        var count = *(int*)((int)ppg + 16);
        var src = (byte*)*(int*)((int)pJob + 16);
        var dst = (byte*)*(int*)((int)pJob + 16);
        while (count-- != 0)
        {
            *dst = (byte)inkFromRgb(src);
            src += 3;
            dst++;
        }
    }

    /// <summary>
    /// Exchanges bytes 0 and 2 of every 3-byte pixel in place; the pixel count is taken from +16 of
    /// the page info.
    /// </summary>
    internal static unsafe void swapRedBlue(jobR* pJob, imgWritePageInfoR* ppg)
    {
        var p = (byte*)*(int*)((int)pJob + 16);
        var count = *(int*)((int)ppg + 16);
        while (count-- != 0)
        {
            var b = *p;
            *p = p[2];
            p[2] = b;
            p += 3;
        }
    }

    /// <summary>
    /// Error-diffusion dither of one row of ink bytes (+16 of the job) into packed 1-bit output
    /// (+20), using an error row (+24) that must hold one byte per output pixel and persist between
    /// rows. Each source byte feeds dim output pixels through the i/dim index, and bits are packed
    /// most significant first.
    /// </summary>
    internal static unsafe void ditherRow(jobR* pJob, imgWritePageInfoR* ppg, int dim)
    {
        var src = (byte*)*(int*)((int)pJob + 16);
        var dst = (byte*)*(int*)((int)pJob + 20);
        var err = (byte*)*(int*)((int)pJob + 24);
        var width = *(int*)((int)ppg + 844);
        var below = 0;
        var forward = 0;
        byte mask = 128;
        byte bits = 0;
        int i;
        for (i = 0; i < width; i++)
        {
            // Value 300 sets the bit and leaves 45, which becomes 35 after the bias step; forward
            // is then 13, carried to the next pixel, and below is 9, kept for the next row.
            var value = src[i / dim] + err[i] + forward;
            if (value >= 255)
            {
                value -= 255;
                bits |= mask;
            }

            // The 10 is removed from any value of at least 10, whether or not a bit was set.
            if (value >= 10) value -= 10;

            // Three-eighths of the remainder goes to the next pixel on this row; the error-row
            // entry gets that same share plus the previous pixel's leftover, and the new leftover
            // is what remains after two shares.
            forward = value * 3 >> 3;
            err[i] = (byte)(forward + below);
            below = value - forward * 2;
            mask >>= 1;
            if (0 == mask)
            {
                dst[i >> 3] = bits;
                bits = 0;
                mask = 128;
            }
        }

        // A final byte holding fewer than 8 bits is stored with its unused low bits left at 0.
        if (i % 8 != 0) dst[i >> 3] = bits;
    }

    /// <summary>
    /// Maps a colour type to bits per pixel: 0 and 1 give 1, 2 gives 8, 3 and 4 give 24 and 5 takes
    /// cbits as given. Unknown types return 0 and leave *rbpp untouched.
    /// </summary>
    internal static unsafe int bitsPerPixel(int ctype, int cbits, int* rbpp)
    {
        switch (ctype)
        {
            case 0:
                *rbpp = 1;
                return 1;
            case 1:
                *rbpp = 1;
                return 1;
            case 2:
                *rbpp = 8;
                return 1;
            case 3:
                *rbpp = 24;
                return 1;
            case 4:
                *rbpp = 24;
                return 1;
            case 5:
                *rbpp = cbits;
                return 1;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Drops leading pixels from a packed row: the bit count is the pixel count at +832 times the
    /// bits per pixel at +872. Whole bytes are skipped by advancing the pointer, and any remaining
    /// 1..7 bits are removed by shifting every byte left and pulling the top bits of the next byte
    /// in, with zeros entering the last byte. Ten 1-bit pixels skip 1 byte and shift by 2. The
    /// length is reduced only by the whole bytes skipped.
    /// </summary>
    internal static unsafe void clipRowLeft(imgWritePageInfoR* ppg, byte** pp, int* pn)
    {
        var count = *pn;
        var bitOffset = *(int*)((int)ppg + 832) * *(int*)((int)ppg + 872);
        var skipBytes = bitOffset / 8;
        bitOffset %= 8;
        var remain = count - skipBytes;
        var start = *pp + skipBytes;
        if (bitOffset != 0)
        {
            var p = start;
            var left = remain;
            var current = *start;
            var rightShift = 8 - bitOffset;
            while (left-- != 0)
            {
                var next = left != 0 ? p[1] : (byte)0;
                *p = (byte)(current << bitOffset | next >> rightShift);
                current = next;
                p++;
            }
        }

        *pn = remain;
        *pp = start;
    }

    /// <summary>
    /// Spreads the page's share of overall progress over its lines: page pg of npages covers
    /// pg*100/npages up to the next page's start, and the last page ends at 100. For page 1 of 4
    /// with 1000 lines the span is 25..50, giving 40 lines per percent (never below 1), a span of
    /// 25 at +20 and 4000 at +24. +8 is reset to -1 and the lines-per-step value is returned.
    /// </summary>
    internal static unsafe int progressSetup(progR* pprog, int pg, int npages, int lines)
    {
        *(int*)((int)pprog + 8) = -1;
        *(int*)((int)pprog + 16) = pg * 100 / npages;
        int endPercent;
        if (pg + 1 < npages)
            endPercent = (pg + 1) * 100 / npages;
        else
            endPercent = 100;

        int linesPerStep;
        if (endPercent > *(int*)((int)pprog + 16))
            linesPerStep = lines / (endPercent - *(int*)((int)pprog + 16));
        else
            linesPerStep = lines;

        *(int*)((int)pprog + 12) = linesPerStep;
        if (*(int*)((int)pprog + 12) < 1) *(int*)((int)pprog + 12) = 1;

        *(int*)((int)pprog + 20) = endPercent - *(int*)((int)pprog + 16);
        *(int*)((int)pprog + 24) = *(int*)((int)pprog + 12) * 100;
        return *(int*)((int)pprog + 12);
    }

    /// <summary>
    /// Places an image of length imglen in a destination of length dlen with margin dmarg,
    /// reporting how much to cut from the start and end. A positive os lengthens the image and
    /// shifts the final position; a negative os cuts that much from the start. Returns 1 when the
    /// position moved or anything is cut.
    /// </summary>
    internal static unsafe int do_dest_fit(int* pdpos, int dlen, int dmarg, int imglen, int bremmgn,
        int* pskipbefore,
        int* pskipafter, int os)
    {
        var pos = *pdpos;
        var skipBefore = 0;
        var skipAfter = 0;
        var shift = 0;
        if (os > 0)
        {
            shift = os;
            imglen += os;
        }
        else if (os < 0)
        {
            skipBefore -= os;
            imglen += os;
        }

        if (pos < dmarg) pos = dmarg;

        // Example: dlen 1000, dmarg 50, imglen 950, pos 0. The position is first raised to 50,
        // which overflows; max(fitEnd 0, centred 25) gives 25, which is inside the margin, so 25
        // is cut from the start and pos returns to 50. The overflow check then finds 25 more,
        // which is cut from the end, leaving 900 visible.
        if (pos + imglen > dlen - dmarg)
        {
            var fitEnd = dlen - dmarg - imglen;
            var centered = (dlen - imglen) / 2;
            pos = fitEnd > centered ? fitEnd : centered;
            if (pos < 0) pos = 0;

            // Only when bremmgn is 0 is the part in the left margin cut; otherwise the image may
            // run into the margin.
            if (pos < dmarg && 0 == bremmgn)
            {
                skipBefore += dmarg - pos;
                pos = dmarg;
            }

            var over = pos - skipBefore + imglen - (dlen - dmarg);
            if (over > 0)
            {
                // When margins may be covered, the right margin absorbs up to dmarg of the
                // overflow before anything is cut.
                if (0 != bremmgn) over -= dmarg;

                if (over > 0) skipAfter = over;
            }
        }

        pos += shift;
        var changed = pos == *pdpos && skipBefore == 0 && skipAfter == 0 ? 0 : 1;
        *pskipbefore = skipBefore;
        *pskipafter = skipAfter;
        *pdpos = pos;
        return changed;
    }

    /// <summary>
    /// Keeps perrbuf in a static so later failures can report into it; when opening fails, the
    /// result of tiffrdFail is returned.
    /// </summary>
    internal static unsafe int tiffrdOpen(sbyte* pszSrcImg, int* rnpages, int dcbits, void** rpContext, sbyte* perrbuf)
    {
        tiffrdErrBuf = perrbuf;
        if (0 == tiffreadOpenDoc(pszSrcImg, rnpages)) return tiffrdFail();

        return 1;
    }

    /// <summary>
    /// Reads the next row through the open TIFF reader; a failure is turned into tiffrdFail's
    /// result.
    /// </summary>
    internal static unsafe int tiffrdGetRow(void* pContext, byte* pbuf, int mxbytes)
    {
        if (0 == tiffreadGetRow(pbuf, mxbytes)) return tiffrdFail();

        return 1;
    }

    /// <summary>
    /// Closes the reader and drops the stored error-buffer pointer.
    /// </summary>
    internal static unsafe void tiffrdClose(void* pContext)
    {
        tiffreadClose();
        tiffrdErrBuf = null;
    }

    /// <summary>
    /// Moves an open image to page nPage. Returns 8 with error 4 in TLS if the handle won't lock,
    /// and 16 with error 15 for a page outside 0..count-1 (count at +156). Only when the page
    /// differs from the current one (+184) is the directory reread into the struct at +12; then
    /// setRow(0) rewinds to the first row. The LZW context at +188 is always closed and reopened,
    /// even on failure.
    /// </summary>
    internal static unsafe int imgSetPage(void* hImage, int nPage)
    {
        var fs = (tagFileStruct*)GlobalLock(hImage);
        if (fs == null)
        {
            TlsSetValue(TlsIndex, (void*)4);
            return 8;
        }

        int result;
        if (nPage >= 0 && (uint)nPage < (uint)*(int*)((int)fs + 156))
        {
            result = 1;
            if (*(int*)((int)fs + 184) != nPage)
            {
                *(int*)((int)fs + 184) = nPage;
                var dir = (int)fs + 12;
                result = SeekToPage(*(int*)((int)fs + 4), *(int*)((int)fs + 8), nPage, (ushort*)dir);
                if (result == 1)
                    result = ReadTiffHead(*(int*)((int)fs + 4), (tagTiffStruct*)dir, *(int*)((int)fs + 8));
            }

            if (result == 1) result = setRow(fs, 0U);
        }
        else
        {
            TlsSetValue(TlsIndex, (void*)15);
            result = 16;
        }

        LZWCloseContext((tagLZWCONTEXT*)*(int*)((int)fs + 188));
        *(int*)((int)fs + 188) = (int)LZWOpenContext(9, 1, *(int*)((int)fs + 20), *(int*)((int)fs + 144), 1);
        GlobalUnlock(hImage);
        return result;
    }

    /// <summary>
    /// Closes the file unless its handle is -1, frees each global block that is non-zero (buffer at
    /// 0, strip offsets +44, strip counts +56, colour map +112) and the LZW context, then unlocks
    /// and frees the image handle itself, which is invalid afterwards.
    /// </summary>
    internal static unsafe int IMDLclose_image(void* hFile)
    {
        var fs = (tagFileStruct*)GlobalLock(hFile);
        if (fs == null)
        {
            TlsSetValue(TlsIndex, (void*)4);
            return 8;
        }

        var file = *(int*)((int)fs + 4);
        if (file != -1) _lclose(file);

        var buffer = *(int*)fs;
        if (0 != buffer) GlobalFree((void*)buffer);

        var stripOffsets = *(int*)((int)fs + 44);
        if (0 != stripOffsets) GlobalFree((void*)stripOffsets);

        var stripCounts = *(int*)((int)fs + 56);
        if (0 != stripCounts) GlobalFree((void*)stripCounts);

        var colorMap = *(int*)((int)fs + 112);
        if (0 != colorMap) GlobalFree((void*)colorMap);

        LZWCloseContext((tagLZWCONTEXT*)*(int*)((int)fs + 188));
        GlobalUnlock(hFile);
        GlobalFree(hFile);
        return 1;
    }

    /// <summary>
    /// Locks the image handle for the duration of setRow; a handle that won't lock gives 8 with
    /// error 4 in TLS.
    /// </summary>
    internal static unsafe int IMDLset_row(void* hFile, uint row)
    {
        var fs = (tagFileStruct*)GlobalLock(hFile);
        if (fs == null)
        {
            TlsSetValue(TlsIndex, (void*)4);
            return 8;
        }

        var result = setRow(fs, row);
        GlobalUnlock(hFile);
        return result;
    }

    /// <summary>
    /// Positions the reader at an arbitrary row. It finds the strip holding the row, seeks to that
    /// strip, resets the bit and byte buffers, then skips the rows that lie before it inside the
    /// strip. The row reached is recorded at +180 for readPlanarRow.
    /// </summary>
    internal static unsafe int setRow(tagFileStruct* fs, uint row)
    {
        var strip = 0;
        // The strip index is computed only when there is more than one strip; with rowsPerStrip
        // 64, row 200 lies in strip 3 with 8 rows to skip.
        if ((uint)*(int*)((int)fs + 36) > 1U)
        {
            var rowsPerStrip = (uint)*(int*)((int)fs + 48);
            if (row >= rowsPerStrip) strip = (int)(row / rowsPerStrip);
        }

        var offset = stripOffset((uint)strip, fs);
        *(int*)((int)fs + 200) = 0;
        *(int*)((int)fs + 196) = 0;
        // The read position at +212 is set to the buffer size at +216, so the next wgetword or
        // wgetu refills the buffer from the new file position first.
        initBBuf(fs, *(int*)((int)fs + 20));
        *(int*)((int)fs + 212) = *(int*)((int)fs + 216);
        _llseek(*(int*)((int)fs + 4), offset, 0);
        var skip = (int)(row % (uint)*(int*)((int)fs + 48));
        if (skip != 0)
        {
            // Compression 1 has a fixed row size, so skipped rows are passed over by seeking
            // rowBytes*skip; other compressions must decode each skipped row.
            if (1 == *(int*)((int)fs + 32))
            {
                _llseek(*(int*)((int)fs + 4), *(int*)((int)fs + 144) * skip, 1);
            }
            else
            {
                // Scratch row is rowBytes+3 bytes; it is freed on both the error path and the
                // success path through GlobalHandle of the locked pointer.
                var buf = (byte*)GlobalLock(GlobalAlloc(8258U, (uint)(*(int*)((int)fs + 144) + 3)));
                if (buf == null)
                {
                    TlsSetValue(TlsIndex, (void*)3);
                    return 6;
                }

                do
                {
                    skip--;
                    var rc = readRow(fs, buf);
                    if (rc != 1)
                    {
                        GlobalUnlock(GlobalHandle(buf));
                        GlobalFree(GlobalHandle(buf));
                        return rc;
                    }
                } while (skip != 0);

                GlobalUnlock(GlobalHandle(buf));
                GlobalFree(GlobalHandle(buf));
            }
        }

        *(int*)((int)fs + 180) = (int)row;
        return 1;
    }

    /// <summary>
    /// Fills buf with len bytes of the current row, starting at byte start. When +176 equals bits
    /// times samples (+128 times +28) and len covers the whole row (+192), the row is decoded
    /// straight into buf; otherwise it is decoded into scratch first.
    /// </summary>
    internal static unsafe int readRowPart(tagFileStruct* fs, byte* buf, byte* scratch, uint start, uint len)
    {
        int rc;
        int repack;
        if (*(int*)((int)fs + 176) != *(int*)((int)fs + 128) * *(int*)((int)fs + 28))
        {
            repack = 1;
        }
        else
        {
            repack = 0;
            if ((int)len >= *(int*)((int)fs + 192))
            {
                rc = readRow(fs, buf);
                return rc == 1 ? 1 : rc;
            }
        }

        rc = readRow(fs, scratch);
        if (rc != 1) return rc;

        // Repack case for +176 == 4 with 2-bit samples: each source byte of four 2-bit pixels
        // becomes two bytes holding two pixels each in 4-bit nibbles. Source 0xE4 (pixels 3,2,1,0)
        // yields 0x32 and 0x10. This branch reads len/2 bytes from the row start and does not
        // apply start.
        if (0 != repack && 4 == *(int*)((int)fs + 176) && 2 == *(int*)((int)fs + 28))
        {
            var pairs = (int)len / 2;
            for (var n = pairs; n > 0; n--)
            {
                var b = *scratch;
                *buf = (byte)(((b & 48) >> 2 | (b & 195)) >> 2);
                buf++;
                *buf = (byte)((b << 2 & 48) | (b & 3));
                buf++;
                scratch++;
            }
        }
        else
        {
            memmove(buf, scratch + start, len);
        }

        return 1;
    }

    /// <summary>
    /// Decodes one row into scratch according to the compression value at +32, then inverts it when
    /// needed. A short raw read returns 3 with error 2 in TLS; any unrecognised compression decodes
    /// nothing and returns 1.
    /// </summary>
    internal static unsafe int readRow(tagFileStruct* fs, byte* scratch)
    {
        var rc = 1;
        var invert = 0;
        var compression = (uint)*(int*)((int)fs + 32);
        switch (compression)
        {
            case 1U:
            {
                // Planar data (value 2 at +132) is gathered plane by plane through readPlanarRow.
                if (2 == *(int*)((int)fs + 132))
                {
                    readPlanarRow(fs, scratch);
                    break;
                }

                var rowBytes = (uint)*(int*)((int)fs + 144);
                if (_lread(*(int*)((int)fs + 4), scratch, rowBytes) != rowBytes)
                {
                    TlsSetValue(TlsIndex, (void*)2);
                    return 3;
                }

                // For raw and LZW data a value below 2 at +172 starts invert at 1, and the step
                // after the switch adds 1 more when +172 is 1. So 0 inverts and 1 cancels the
                // inversion, whereas for the CCITT cases, which start at 0, a value of 1 inverts.
                if ((uint)*(int*)((int)fs + 172) < 2U)
                    invert = 1;
                else if (2 == *(int*)((int)fs + 60))
                    swapRgbTriplets(scratch, (int)rowBytes, *(int*)((int)fs + 128) * *(int*)((int)fs + 28));
                break;
            }
            case 2U:
            {
                // Discards the bits left over from the previous byte so that this row's decoding
                // starts on a byte boundary: with 13 bits pending, 5 are shifted out of the
                // accumulator at +196 and the count at +200 drops to 8.
                var bitCount = *(int*)((int)fs + 200);
                var extra = bitCount % 8;
                if (0 != extra)
                {
                    *(int*)((int)fs + 196) = *(int*)((int)fs + 196) << extra;
                    *(int*)((int)fs + 200) = bitCount - extra;
                }

                if (1 == *(int*)((int)fs + 60)) *(int*)((int)fs + 60) = 0;

                rc = unCCITT1D(fs, scratch, *(int*)((int)fs + 20));
                break;
            }
            case 3U:
                if (1 == *(int*)((int)fs + 60)) *(int*)((int)fs + 60) = 0;

                rc = unCCITT1D(fs, scratch, *(int*)((int)fs + 20));
                break;
            case 4U:
                if (1 == *(int*)((int)fs + 60)) *(int*)((int)fs + 60) = 0;

                rc = unCCITT2D(fs, scratch, *(int*)((int)fs + 20));
                break;
            case 5U:
            {
                rc = LZWDecodeRow(fs, (sbyte*)scratch, (tagLZWCONTEXT*)*(int*)((int)fs + 188));
                if ((uint)*(int*)((int)fs + 172) < 2U)
                    invert = 1;
                else if (2 == *(int*)((int)fs + 60))
                    swapRgbTriplets(scratch, *(int*)((int)fs + 144), *(int*)((int)fs + 128) * *(int*)((int)fs + 28));

                // With value 2 at +168, each byte has the byte one pixel earlier added to it (3
                // bytes earlier for 24-bit data, else 1), starting after the first pixel. Step 1
                // turns 10,5,250 into 10,15,9, with the sum wrapping at 256.
                if (2 != *(int*)((int)fs + 168)) break;

                var p = scratch + 1;
                var count = *(int*)((int)fs + 144) - 1;
                var step = 1;
                if (*(int*)((int)fs + 28) == 24)
                {
                    p += 2;
                    count -= 2;
                    step = 3;
                }

                while (0 != count)
                {
                    count--;
                    *p = (byte)(p[-step] + *p);
                    p++;
                }

                break;
            }
            case 32773U:
                rc = unPackBits(fs, scratch, *(int*)((int)fs + 144));
                if (1 == rc && *(int*)((int)fs + 60) == 2)
                    swapRgbTriplets(scratch, *(int*)((int)fs + 144), *(int*)((int)fs + 128) * *(int*)((int)fs + 28));
                break;
        }

        if (1 == *(int*)((int)fs + 172)) invert++;

        // Inversion is a bitwise NOT over the full row length at +144.
        if ((invert & 1) != 0)
        {
            var p = scratch;
            var count = *(int*)((int)fs + 144);
            while (0 != count)
            {
                count--;
                *p = (byte)~*p;
                p++;
            }
        }

        return rc;
    }

    /// <summary>
    /// Fills the colour table that follows the 40-byte header, choosing by the colour count at +32
    /// of the header, and always returns 0. Two colours give black then white. For 16 and 256
    /// colours the TIFF colour map (three runs of mapSize 32-bit entries: red, green, blue) is used
    /// when present, keeping the high byte of each 16-bit value and writing blue first; otherwise a
    /// grey ramp is built. Any other count leaves the table untouched.
    /// </summary>
    internal static unsafe int buildPalette(tagBITMAPINFO* lpbi, tagFileStruct* fs)
    {
        // 2 << (bits-1) is 2 to the power of the bits per sample: 4 bits give 16 entries.
        var mapSize = (int)(ushort)(2U << *(int*)((int)fs + 28) - 1);
        var colors = (uint)*(int*)((int)lpbi + 32);
        var rgb = (byte*)lpbi + 40;
        var colorMap = *(int*)((int)fs + 112);
        switch (colors)
        {
            case 2U:
                *(int*)rgb = 0;
                *(int*)(rgb + 4) = 16777215;
                break;
            case 16U:
                // The 16-colour map is used only when +60 is 3; without it the ramp steps by 16
                // (0, 16, ..., 240).
                if (0 != colorMap && 3 == *(int*)((int)fs + 60))
                {
                    var map = (int*)GlobalLock((void*)colorMap);
                    for (var i = 0; i < mapSize; i++)
                    {
                        rgb[i * 4 + 2] = (byte)(map[i] / 256);
                        rgb[i * 4 + 1] = (byte)(map[mapSize + i] / 256);
                        rgb[i * 4] = (byte)(map[mapSize * 2 + i] / 256);
                    }

                    GlobalUnlock((void*)*(int*)((int)fs + 112));
                }
                else
                {
                    for (var i = 15; i >= 0; i--)
                    {
                        var gray = (byte)(i << 4);
                        rgb[i * 4] = gray;
                        rgb[i * 4 + 1] = gray;
                        rgb[i * 4 + 2] = gray;
                    }
                }

                break;
            case 256U:
                if (0 != colorMap)
                {
                    var map = (int*)GlobalLock((void*)colorMap);
                    for (var i = 0; i < 256; i++)
                    {
                        rgb[i * 4 + 2] = (byte)(map[i] / 256);
                        rgb[i * 4 + 1] = (byte)(map[256 + i] / 256);
                        rgb[i * 4] = (byte)(map[512 + i] / 256);
                    }

                    GlobalUnlock((void*)*(int*)((int)fs + 112));
                }
                else
                {
                    for (var i = 255; i >= 0; i--)
                    {
                        var gray = (byte)i;
                        rgb[i * 4] = gray;
                        rgb[i * 4 + 1] = gray;
                        rgb[i * 4 + 2] = gray;
                    }
                }

                break;
        }

        return 0;
    }

    /// <summary>
    /// Returns the absolute file offset of a strip: strip offsets (+44 table, or the single value
    /// at +40) plus the base at +8. Planar images have three sets of strips, so the table count is
    /// tripled; an index past the table falls back to entry 0.
    /// </summary>
    internal static unsafe int stripOffset(uint strip, tagFileStruct* fs)
    {
        var strips = (uint)*(int*)((int)fs + 36);
        var count = strips > 1U ? strips : 1U;
        if (2 == *(int*)((int)fs + 132)) count *= 3U;

        int offset;
        if (count > 1U)
        {
            var table = (int*)GlobalLock((void*)*(int*)((int)fs + 44));
            if (strip < count)
                offset = table[strip];
            else
                offset = *table;

            GlobalUnlock((void*)*(int*)((int)fs + 44));
        }
        else
        {
            offset = *(int*)((int)fs + 40);
        }

        return *(int*)((int)fs + 8) + offset;
    }

    /// <summary>
    /// Reads a big-endian 16-bit value from the file buffer at +220, refilling all +216 bytes when
    /// the position has reached the end and reversing bit order when +84 is 2. The position is
    /// advanced before the read and the +218 offset cancels this, so a position of 0 reads bytes
    /// 220 and 221 with the first as the high byte.
    /// </summary>
    internal static unsafe uint wgetword(tagFileStruct* fs)
    {
        var size = *(int*)((int)fs + 216);
        if (*(int*)((int)fs + 212) >= size)
        {
            _lread(*(int*)((int)fs + 4), (byte*)fs + 220, (uint)size);
            *(int*)((int)fs + 212) = 0;
            if (2 == *(int*)((int)fs + 84)) reverseBufferBits(fs);
        }

        *(int*)((int)fs + 212) = *(int*)((int)fs + 212) + 2;
        var pos = *(int*)((int)fs + 212);
        return (uint)*((byte*)fs + pos + 218) << 8 | *((byte*)fs + pos + 219);
    }

    /// <summary>
    /// Same buffering as wgetword but takes 4 bytes and returns them in memory order, so the LZW
    /// code readers rearrange bytes themselves; refill reads are not checked for length.
    /// </summary>
    internal static unsafe uint wgetu(void* cData)
    {
        var size = *(int*)((int)cData + 216);
        if (*(int*)((int)cData + 212) >= size)
        {
            _lread(*(int*)((int)cData + 4), (byte*)cData + 220, (uint)size);
            *(int*)((int)cData + 212) = 0;
            if (2 == *(int*)((int)cData + 84)) reverseBufferBits((tagFileStruct*)cData);
        }

        *(int*)((int)cData + 212) = *(int*)((int)cData + 212) + 4;
        var pos = *(int*)((int)cData + 212);
        return (uint)*(int*)((byte*)cData + pos + 216);
    }

    /// <summary>
    /// Swaps bytes 0 and 2 of each 3-byte group only for 24-bit data; the group count rounds up, so
    /// nLen 7 handles three groups.
    /// </summary>
    internal static unsafe void swapRgbTriplets(byte* lpBuf, int nLen, int nBits)
    {
        if (24 == nBits && 0 < nLen)
        {
            var count = (uint)(nLen - 1) / 3U + 1U;
            do
            {
                var b = *lpBuf;
                *lpBuf = lpBuf[2];
                lpBuf[2] = b;
                lpBuf += 3;
                count -= 1U;
            } while (count > 0U);
        }
    }

    /// <summary>
    /// Builds one interleaved row from planar data: for the row at +180 it reads plane = rowBytes/3
    /// bytes from the matching strip of each of the three planes, then restores the file position
    /// so sequential reading is undisturbed. Plane i's strip index is strips*i + strip, and within
    /// the strip the row starts at rowInStrip times the width at +20.
    /// </summary>
    internal static unsafe int readPlanarRow(tagFileStruct* fs, byte* lpBuf)
    {
        var rowsPerStrip = (uint)*(int*)((int)fs + 48);
        var row = (uint)*(int*)((int)fs + 180);
        var strip = (int)(row / rowsPerStrip);
        var buf = (byte*)GlobalLock(GlobalAlloc(8258U, (uint)*(int*)((int)fs + 144)));
        if (buf == null)
        {
            TlsSetValue(TlsIndex, (void*)3);
            return 6;
        }

        var plane = (int)((uint)*(int*)((int)fs + 144) / 3U);
        var rowInStrip = (int)(row % rowsPerStrip);
        var file = *(int*)((int)fs + 4);
        var savedPos = _llseek(file, 0, 1);
        var strips = *(int*)((int)fs + 36);
        for (var i = 0; i < 3; i++)
        {
            var offset = stripOffset((uint)(strips * i + strip), fs);
            _llseek(file, rowInStrip * *(int*)((int)fs + 20) + offset, 0);
            _lread(file, buf + plane * i, (uint)plane);
        }

        _llseek(file, savedPos, 0);
        var src = buf;
        // Interleaving reverses plane order: the first plane lands in byte 2 of every pixel and
        // the third in byte 0.
        for (var channel = 2; channel >= 0; channel--)
        {
            var dst = lpBuf + channel;
            for (var n = plane; n != 0; n--)
            {
                *dst = *src;
                src++;
                dst += 3;
            }
        }

        GlobalUnlock(GlobalHandle(buf));
        GlobalFree(GlobalHandle(buf));
        return 1;
    }

    /// <summary>
    /// Decodes one PackBits row of count bytes. A control byte n below 0 repeats the next byte 1-n
    /// times, and n from 0 upwards copies n+1 literal bytes; so -3,0xAA gives four 0xAA and 2,a,b,c
    /// gives a,b,c. Output stops at count bytes and the source position is saved at +212.
    /// </summary>
    internal static unsafe int unPackBits(tagFileStruct* fs, byte* buf, int count)
    {
        var size = *(int*)((int)fs + 216);
        var left = size - *(int*)((int)fs + 212);
        // Keeps at least twice the row length buffered: unread bytes move to the front and the
        // rest of the buffer is refilled from the file, so a run never crosses the buffer end.
        if (left <= count << 1)
        {
            *(int*)((int)fs + 212) = left;
            if (left > 0)
                memmove((byte*)fs + 220, (byte*)fs + (size - left) + 220, (uint)left);

            var have = *(int*)((int)fs + 212);
            _lread(*(int*)((int)fs + 4), (byte*)fs + have + 220, (uint)(*(int*)((int)fs + 216) - have));
            *(int*)((int)fs + 212) = 0;
        }

        var src = (sbyte*)fs + *(int*)((int)fs + 212) + 220;
        // Each output byte is XORed with 255 when +60 is 0, which inverts the data while it is
        // decoded.
        var xor = (byte)(*(int*)((int)fs + 60) != 0 ? 0 : 255);
        var room = count;
        do
        {
            int n = *src;
            src++;
            if (n < 0)
            {
                count += n;
                var value = (byte)(*src ^ xor);
                src++;
                do
                {
                    if (room > 0)
                    {
                        *buf = value;
                        buf++;
                        room--;
                    }

                    n++;
                } while (n <= 0);
            }
            else
            {
                count -= n;
                do
                {
                    if (room > 0)
                    {
                        *buf = (byte)(*src ^ xor);
                        buf++;
                        room--;
                    }

                    src++;
                    n--;
                } while (n >= 0);
            }

            count--;
        } while (0 < count);

        *(int*)((int)fs + 212) = (int)((byte*)src - (byte*)fs - 220);
        // Count falls by the bytes each run produces, so ending below 0 means the runs covered
        // more than the row; that returns 10, while the extra bytes are read but not stored.
        return count < 0 ? 10 : 1;
    }

    /// <summary>
    /// Converts pels per metre to dpi with rounding, using 39.37 inches per metre scaled by 100;
    /// 11811 gives 300.
    /// </summary>
    internal static int dpiFromPelsPerMeter(int pelspermeter)
    {
        return (pelspermeter * 100 + 1968) / 3937;
    }

    internal static unsafe int tiffreadLastError(sbyte** rstr)
    {
        return tiffreadGetLastError(rstr);
    }

    /// <summary>
    /// Puts an LZW context in its start state: with code size 9 at +24, the clear code is 256 (+8),
    /// the end code 257 (+12), the first limit 512 (+52) and the mask 511 (+68). The bit
    /// accumulator, its count, the pending byte count at +40 and the flags at +56 and +60 are
    /// zeroed.
    /// </summary>
    internal static unsafe int LZWResetContext(tagLZWCONTEXT* lpLZW)
    {
        *(int*)((int)lpLZW + 16) = 0;
        *(int*)((int)lpLZW + 20) = 0;
        *(int*)((int)lpLZW + 40) = 0;
        var codeSize = *(int*)((int)lpLZW + 24);
        *(int*)((int)lpLZW + 28) = codeSize;
        var clearCode = 1 << codeSize - 1;
        *(int*)((int)lpLZW + 8) = clearCode;
        *(int*)((int)lpLZW + 12) = clearCode + 1;
        var limit = clearCode * 2;
        *(int*)((int)lpLZW + 52) = limit;
        *(int*)((int)lpLZW + 68) = limit - 1;
        *(int*)((int)lpLZW + 60) = 0;
        *(int*)((int)lpLZW + 56) = 0;
        return 0;
    }

    /// <summary>
    /// The context pointer must be one obtained from GlobalLock, since its handle is recovered from
    /// it before unlocking and freeing.
    /// </summary>
    internal static unsafe int LZWCloseContext(tagLZWCONTEXT* lpLZW)
    {
        GlobalUnlock(GlobalHandle(lpLZW));
        GlobalFree(GlobalHandle(lpLZW));
        return 0;
    }

    /// <summary>
    /// Expands a code into its byte string, written backwards from offset 4171 of the context using
    /// the prefix table at +8268 (4 bytes per code) and the suffix bytes at +4172. With bFlag the
    /// string starts one slot earlier and slot 4171 receives its first byte, so the result is the
    /// old string followed by its own first byte. Up to nMax bytes are copied out and the rest
    /// counted at +40.
    /// </summary>
    internal static unsafe int LZWOutputString(tagLZWCONTEXT* pLZW, sbyte* lpOutBuf, int nMax, int bFlag)
    {
        var p = (sbyte*)pLZW - bFlag + 4171;
        int code;
        if (0 != bFlag)
            code = *(int*)((int)pLZW + 56);
        else
            code = *(int*)((int)pLZW + 44);

        // Codes up to (1 << (size-1)) - 1, 255 for size 9, are plain bytes and end the walk.
        var maxLiteral = (1 << *(int*)((int)pLZW + 24) - 1) - 1;
        if (code > maxLiteral)
        {
            var floor = (sbyte*)pLZW + 76;
            do
            {
                if (p < floor) break;

                // A prefix not strictly smaller than its code would loop, so 0 is returned; the
                // walk also stops at offset 76 of the context.
                var prefix = *(int*)((byte*)pLZW + code * 4 + 8268);
                if (code <= prefix) return 0;

                *p = (sbyte)*((byte*)pLZW + code + 4172);
                p--;
                code = prefix;
            } while (code > maxLiteral);
        }

        *p = (sbyte)code;
        if (0 != bFlag) *((sbyte*)pLZW + 4171) = (sbyte)code;

        var length = (int)((sbyte*)pLZW - p + 4172);
        var copied = nMax < length ? nMax : length;
        memmove(lpOutBuf, p, (uint)copied);
        *(int*)((int)pLZW + 40) = nMax >= length ? 0 : length - nMax;
        return copied;
    }

    /// <summary>
    /// Restores the starting code width and limits after a clear code and sets the next free code
    /// (+48) to end code + 1, 258 for 9-bit codes.
    /// </summary>
    internal static unsafe int LZWClearTable(tagLZWCONTEXT* pLZW)
    {
        *(int*)((int)pLZW + 28) = *(int*)((int)pLZW + 24);
        *(int*)((int)pLZW + 36) = 0;
        var limit = *(int*)((int)pLZW + 8) * 2;
        *(int*)((int)pLZW + 52) = limit;
        *(int*)((int)pLZW + 68) = limit - 1;
        *(int*)((int)pLZW + 48) = *(int*)((int)pLZW + 12) + 1;
        return 0;
    }

    /// <summary>
    /// Most-significant-first code reader. A pending code flagged at +60 is returned once from +44;
    /// otherwise the top width bits of the 32-bit accumulator at +16 form the code and the bit
    /// count at +20 drops by width.
    /// </summary>
    internal static unsafe uint LZWGetCodeMsb(tagLZWCONTEXT* pLZW, void* lpData)
    {
        if (0 != *(int*)((int)pLZW + 60))
        {
            *(int*)((int)pLZW + 60) = 0;
            return (uint)*(int*)((int)pLZW + 44);
        }

        var width = (uint)*(int*)((int)pLZW + 28);
        var bits = (uint)*(int*)((int)pLZW + 16);
        var code = bits >> 32 - (int)width;
        *(int*)((int)pLZW + 20) = *(int*)((int)pLZW + 20) - (int)width;
        if (*(int*)((int)pLZW + 20) < 0)
        {
            // When the count goes negative, 4 new bytes are read and fully byte-reversed so the
            // first file byte is most significant. The missing bits come from the top of that
            // word: width 9 with 4 bits left gives -5, so 5 bits are taken and 27 remain.
            var raw = wgetu(lpData);
            var word = raw << 8 | raw >> 24;
            var rotated = word;
            word = ((rotated << 16) | (rotated >> 16)) & 4278255360U | word & 16711935U;
            var avail = *(int*)((int)pLZW + 20);
            *(int*)((int)pLZW + 16) = (int)word << -avail;
            var rest = avail + 32;
            *(int*)((int)pLZW + 20) = rest;
            code |= word >> rest;
        }
        else
        {
            *(int*)((int)pLZW + 16) = (int)bits << (int)width;
        }

        return code;
    }

    /// <summary>
    /// Least-significant-first code reader using the mask at +68. When too few bits remain, the
    /// next word supplies the high part: with 3 bits left and width 9, the code is those 3 bits
    /// plus the low 6 of the word, and 26 bits stay in the accumulator.
    /// </summary>
    internal static unsafe uint LZWGetCodeLsb(tagLZWCONTEXT* pLZW, void* lpData)
    {
        if (0 != *(int*)((int)pLZW + 60))
        {
            *(int*)((int)pLZW + 60) = 0;
            return (uint)*(int*)((int)pLZW + 44);
        }

        var avail = *(int*)((int)pLZW + 20);
        var width = *(int*)((int)pLZW + 28);
        int code;
        if (avail >= width)
        {
            var bits = (uint)*(int*)((int)pLZW + 16);
            code = *(int*)((int)pLZW + 68) & (int)bits;
            *(int*)((int)pLZW + 16) = (int)(bits >> width);
            *(int*)((int)pLZW + 20) = avail - width;
        }
        else
        {
            var word = wgetu(lpData);
            avail = *(int*)((int)pLZW + 20);
            code = ((int)word << avail | *(int*)((int)pLZW + 16)) & *(int*)((int)pLZW + 68);
            width = *(int*)((int)pLZW + 28);
            *(int*)((int)pLZW + 16) = (int)(word >> width - avail);
            *(int*)((int)pLZW + 20) = avail - width + 32;
        }

        return (uint)code;
    }

    /// <summary>
    /// Writes fixed starting values into the TIFF description before directory entries override
    /// them, for example 300 at +76 and +84, 100 at +8 and +12, and -1 at +36; always returns 1.
    /// </summary>
    internal static unsafe int tiffSetDefaults(tagTiffStruct* ImageData)
    {
        *(int*)((int)ImageData + 4) = 1;
        *(int*)((int)ImageData + 8) = 100;
        *(int*)((int)ImageData + 12) = 100;
        *(int*)((int)ImageData + 16) = 1;
        *(int*)((int)ImageData + 20) = 1;
        *(int*)((int)ImageData + 24) = 1;
        *(int*)((int)ImageData + 36) = -1;
        *(int*)((int)ImageData + 48) = 0;
        *(int*)((int)ImageData + 160) = 0;
        *(int*)((int)ImageData + 52) = 0;
        *(int*)((int)ImageData + 56) = 1;
        *(short*)((int)ImageData + 60) = 1;
        *(int*)((int)ImageData + 72) = 1;
        *(int*)((int)ImageData + 76) = 300;
        *(int*)((int)ImageData + 80) = 1;
        *(int*)((int)ImageData + 84) = 300;
        *(int*)((int)ImageData + 88) = 1;
        *(int*)((int)ImageData + 112) = 1;
        *(int*)((int)ImageData + 116) = 1;
        *(int*)((int)ImageData + 120) = 1;
        *(int*)((int)ImageData + 92) = 0;
        *(int*)((int)ImageData + 96) = 0;
        *(int*)((int)ImageData + 128) = 2;
        *(int*)((int)ImageData + 108) = 2;
        *(int*)((int)ImageData + 132) = 1;
        *(int*)((int)ImageData + 136) = 2;
        *(int*)((int)ImageData + 140) = 0;
        *(int*)((int)ImageData + 148) = 0;
        *(int*)((int)ImageData + 152) = 0;
        *(int*)((int)ImageData + 100) = 0;
        return 1;
    }

    /// <summary>
    /// Reads the 12-byte directory entry at *offset and advances the offset by 12 on success; a
    /// short read returns 3 with error 2 in TLS. When order is 19789, the tag, type and count are
    /// byte-swapped.
    /// </summary>
    internal static unsafe int readDirEntry(int fHand, int* offset, tagDirStruct* ds, int order)
    {
        _llseek(fHand, *offset, 0);
        if (_lread(fHand, ds, 12U) != 12U)
        {
            TlsSetValue(TlsIndex, (void*)2);
            return 3;
        }

        if (order == 19789)
        {
            var tag = *(ushort*)ds;
            *(ushort*)ds = (ushort)(tag >> 8 | tag << 8);
            var type = *(ushort*)((int)ds + 2);
            type = (ushort)(type >> 8 | type << 8);
            *(ushort*)((int)ds + 2) = type;
            var raw = (uint)*(int*)((int)ds + 4);
            var count = (raw & 16711680U | raw >> 16) >> 8 | (raw << 16 | raw & 65280U) << 8;
            *(int*)((int)ds + 4) = (int)count;
            // The value field is swapped as a 16-bit value in its first two bytes when it holds a
            // single type-3 item, and as one 32-bit value otherwise.
            if (type == 3 && count == 1U)
            {
                var value = *(ushort*)((int)ds + 8);
                *(ushort*)((int)ds + 8) = (ushort)(value << 8 | value >> 8);
            }
            else
            {
                var value = (uint)*(int*)((int)ds + 8);
                *(int*)((int)ds + 8) = (int)((value & 16711680U | value >> 16) >> 8 | (value << 16 | value & 65280U) << 8);
            }
        }

        *offset += 12;
        return 1;
    }

    /// <summary>
    /// Loads a tag's value array into a new global block and returns the unlocked handle, or null
    /// when allocation or the read fails. Space is always 4 bytes per item, but only 2 bytes per
    /// item are read unless size is 4; size 3 then widens them to 32 bits. The file position is
    /// restored after a successful read.
    /// </summary>
    internal static unsafe void* readTagArray(int fHand, int offset, uint num, int order, int size)
    {
        var allocBytes = num << 2;
        uint readBytes;
        if (4 == size)
            readBytes = allocBytes;
        else
            readBytes = allocBytes >> 1;

        var handle = GlobalAlloc(8258U, allocBytes);
        if (handle == null) return null;

        var buf = (sbyte*)GlobalLock(handle);
        var savedPos = _llseek(fHand, 0, 1);
        _llseek(fHand, offset, 0);
        if (_lread(fHand, buf, readBytes) != readBytes)
        {
            GlobalUnlock(handle);
            GlobalFree(handle);
            return null;
        }

        _llseek(fHand, savedPos, 0);
        if (19789 == order)
        {
            if (4 == size)
                swapLongs(buf, num);
            else
                swapShorts(buf, num);
        }

        if (3 == size) widenShorts((uint*)buf, num);

        GlobalUnlock(handle);
        return handle;
    }

    /// <summary>
    /// Widens 16-bit items to 32-bit in place by working from the end backwards, so each 4-byte
    /// write only covers 2-byte items already moved; item k moves from bytes 2k..2k+1 to 4k..4k+3.
    /// </summary>
    internal static unsafe void widenShorts(uint* lptr, uint elements)
    {
        var src = (ushort*)lptr + elements;
        var dst = lptr + elements;
        while (0U != elements)
        {
            elements -= 1U;
            src--;
            dst--;
            *dst = *src;
        }
    }

    /// <summary>
    /// Reverses the two bytes of each 16-bit item in place.
    /// </summary>
    internal static unsafe void swapShorts(void* buf, uint count)
    {
        var p = (ushort*)buf;
        while (0U != count)
        {
            count -= 1U;
            var value = *p;
            *p = (ushort)(value << 8 | value >> 8);
            p++;
        }
    }

    /// <summary>
    /// Reverses the four bytes of each 32-bit item in place: 0x11223344 becomes 0x44332211.
    /// </summary>
    internal static unsafe void swapLongs(void* buf, uint count)
    {
        var p = (uint*)buf;
        while (0U != count)
        {
            count -= 1U;
            var value = *p;
            *p = (value & 16711680U | value >> 16) >> 8 | (value << 16 | value & 65280U) << 8;
            p++;
        }
    }

    /// <summary>
    /// Writes the pixel count twice into the two ints just past the file buffer (at 220 plus the
    /// buffer size) and clears +208, giving a fresh start to the run-length state kept there.
    /// </summary>
    internal static unsafe void initBBuf(tagFileStruct* fs, int nPix)
    {
        var ptr = (int*)((byte*)fs + *(int*)((int)fs + 216) + 220);
        ptr[1] = nPix;
        *ptr = nPix;
        *(int*)((int)fs + 208) = 0;
    }

    /// <summary>
    /// Sets the destination depth, then opens the overlay for rows of ceil(pixbits*width/8) bytes:
    /// 2550 pixels at 1 bit give 319.
    /// </summary>
    internal static void imgolayStartPage(int pixbits, int bMonoBlk1, int pixwidth, int rows, int xres, int yres)
    {
        ovdibSetPixBits(pixbits);
        ovdibOpen((pixbits * pixwidth + 7) / 8, bMonoBlk1, xres, yres);
    }

    /// <summary>
    /// Merges the overlay into a single destination row at index rowinx.
    /// </summary>
    internal static unsafe void imgolayMergeRow(byte* pbuf, int nbytes, int rowinx)
    {
        ovdibMerge(pbuf, rowinx, 1);
    }

    internal static void imgolayEndPage()
    {
        ovdibClose();
    }

    /// <summary>
    /// Releases the demo overlay resources.
    /// </summary>
    internal static void imgolayQuit()
    {
        quitDemoOverlay();
    }

    /// <summary>
    /// Detaches the overlay from the writer before removing the temporary TIFF (when a name is set)
    /// and freeing the DIB, and clears both statics so repeated calls do nothing.
    /// </summary>
    internal static unsafe void quitDemoOverlay()
    {
        pclSetOverlayG4TiffName(0, 0);
        if (demoOverlayTiffName != null && 0 != *demoOverlayTiffName)
        {
            _unlink(demoOverlayTiffName);
        }

        demoOverlayTiffName = null;
        pclSetOverlayDib(null, 0, 0);
        if (demoOverlayDib == null) return;

        GlobalFree(demoOverlayDib);
        demoOverlayDib = null;
    }

    /// <summary>
    /// Installs a DIB as the overlay and returns the previously installed handle, which the caller
    /// still owns; while mv is non-zero nothing changes and null is returned. The overlay starts at
    /// 300 dpi in both directions with the given offset, and ovDibOk is set only when the header
    /// passes every check.
    /// </summary>
    internal static unsafe void* pclSetOverlayDib(void* hDib, int xoset, int yoset)
    {
        if (0 != mv)
        {
            return null;
        }

        var previous = ovDib;
        ovDibOk = 0;
        ovDib = hDib;
        ovDestRowBytes = 0;
        ovDibX = xoset;
        ovDibY = yoset;
        ovDibXRes = 300;
        ovDibYRes = 300;
        if (hDib == null) return previous;

        // The global block size is kept so that a block too small for all of its rows can be
        // rejected.
        var dibSize = (int)GlobalSize(hDib);
        var header = (tagBITMAPINFOHEADER*)GlobalLock(hDib);
        var colors = *(int*)((int)header + 32);
        if (0 == colors)
        {
            colors = 2;
        }

        var width = *(int*)((int)header + 4);
        ovDibWidth = width;
        // Rows are ceil(width/8) bytes and stored rows are padded to 4 bytes: a width of 100 gives
        // 13 bytes and a stride of 16.
        ovDibRowBytes = (width + 7) / 8;
        ovDibStride = ovDibRowBytes;
        var pad = ovDibRowBytes % 4;
        if (0 != pad)
        {
            ovDibStride = ovDibRowBytes - pad + 4;
        }

        ovDibHeight = *(int*)((int)header + 8);
        var headerSize = *(int*)header;
        // Pixel data starts after the header and 4 bytes per colour table entry: 40 + 2*4 = 48 for
        // a two-colour table, and a colour count of 0 is taken as 2.
        ovDibBitsOffset = colors * 4 + headerSize;
        // When the first byte of colour entry 0 is zero, 0 bits are ink and an empty byte is 255;
        // otherwise 1 bits are ink and an empty byte is 0.
        ovDibOnesInk = *((sbyte*)header + headerSize) == 0 ? 0 : 1;
        ovDibBlankByte = (byte)(ovDibOnesInk == 0 ? 255 : 0);
        // Accepts only one plane at 1 bit, value 0 at header offset 16, more than one row, and a
        // block holding every row.
        if (1 == *(ushort*)((int)header + 12) && 1 == *(ushort*)((int)header + 14) && 0 == *(int*)((int)header + 16) &&
            1 < ovDibHeight && dibSize >= ovDibHeight * ovDibStride + ovDibBitsOffset)
            ovDibOk = 1;

        GlobalUnlock(hDib);
        return previous;
    }

    /// <summary>
    /// The overlay is usable only when installed, validated and md is 0.
    /// </summary>
    internal static unsafe int ovdibHasDib()
    {
        int result;
        if (ovDib != null && 0 != ovDibOk && 0 == md)
            result = 1;
        else
            result = 0;

        return result;
    }

    /// <summary>
    /// Depths below 2 are stored as 0.
    /// </summary>
    internal static void ovdibSetPixBits(int pixbits)
    {
        int num;
        if (2 <= pixbits)
            num = pixbits;
        else
            num = 0;

        ovDestPixBits = num;
    }

    /// <summary>
    /// Works out clipping and scaling between the overlay at ovDibXRes/ovDibYRes and a destination
    /// row of destwidth bytes at dxres/dyres; returns 0 when there is no usable overlay or a
    /// resolution is zero. Must follow pclSetOverlayDib and precede ovdibMerge.
    /// </summary>
    internal static int ovdibOpen(int destwidth, int bBlack1, int dxres, int dyres)
    {
        if (ovdibHasDib() == 0) return 0;

        ovDestRowBytes = destwidth;
        ovDestBlack1 = 0 == bBlack1 ? 0 : 1;
        ovDestXRes = dxres;
        ovDestYRes = dyres;
        if (0 == dxres || 0 == dyres) return 0;

        // The pixel offset is rounded to whole bytes: X 12 gives 2 bytes. A negative result skips
        // that many source bytes instead of moving the destination.
        var byteOffset = (ovDibX + 4) / 8;
        if (byteOffset >= 0)
        {
            ovSrcSkipBytes = 0;
            ovSrcBytes = ovDibRowBytes;
            ovDestOffset = byteOffset * dxres / ovDibXRes;
        }
        else
        {
            ovSrcSkipBytes = -byteOffset;
            ovSrcBytes = ovSrcSkipBytes >= ovDibRowBytes ? 0 : ovDibRowBytes - ovSrcSkipBytes;
            ovDestOffset = 0;
        }

        // Source bytes are scaled by the resolution ratio and then clipped to what fits after the
        // offset in the destination row.
        ovDestBytes = ovSrcBytes * dxres / ovDibXRes;
        if (ovDestBytes + ovDestOffset > destwidth)
        {
            ovDestBytes = ovDestOffset >= destwidth ? 0 : destwidth - ovDestOffset;
        }

        // Y of 0 or less takes the skip branch, which with 0 leaves nothing skipped and starts at
        // destination row 0.
        if (ovDibY > 0)
        {
            ovSrcSkipRows = 0;
            ovSrcRows = ovDibHeight;
            ovDestFirstRow = ovDibY * dyres / ovDibYRes;
        }
        else
        {
            ovSrcSkipRows = -ovDibY;
            ovSrcRows = ovSrcSkipRows >= ovDibHeight ? 0 : ovDibHeight - ovSrcSkipRows;
            ovDestFirstRow = 0;
        }

        // When the width is not a multiple of 8, the padding bits of the last byte are masked:
        // width 100 leaves 4 pixels, so the padding is 0x0F, filled with the empty value, and the
        // kept mask becomes 0xF0.
        if (ovDibWidth / 8 < ovDibRowBytes)
        {
            ovDibLastMask = unchecked((byte)((1U << 8 - ovDibWidth % 8) - 1U));
            ovDibLastFill = (byte)(0 != ovDibOnesInk ? 0 : ovDibLastMask);
            ovDibLastMask = unchecked((byte)(~ovDibLastMask));
        }
        else
        {
            ovDibLastMask = 0;
        }

        return 1;
    }

    /// <summary>
    /// Starts a most-significant-bit-first writer into p with room for mx bytes; after each full
    /// byte the byte count is written to *pI.
    /// </summary>
    internal static unsafe void bitWriterInit(int mx, byte* p, int* pI)
    {
        bitWriterByte = 0;
        bitWriterBit = 128;
        bitWriterMax = mx;
        bitWriterOut = p;
        bitWriterCountOut = pI;
        bitWriterAcc = 0;
        bitWriterCount = 0;
    }

    /// <summary>
    /// Stores one bit and emits the byte once 8 bits are collected; capacity is checked by
    /// bitWriterRun, not here.
    /// </summary>
    internal static unsafe void bitWriterPut(int bSet)
    {
        if (0 != bSet)
        {
            bitWriterByte |= bitWriterBit;
        }

        bitWriterBit >>= 1;
        if (0 == bitWriterBit)
        {
            bitWriterBit = 128;
            *bitWriterOut = bitWriterByte;
            bitWriterOut++;
            bitWriterByte = 0;
            bitWriterCount++;
            *bitWriterCountOut = bitWriterCount;
        }
    }

    /// <summary>
    /// Resamples bits from overlay to destination resolution with a running balance: destination
    /// 600 over overlay 300 emits two bits per call, while destination 150 emits one bit on every
    /// second call.
    /// </summary>
    internal static void bitWriterScaled(int bSet)
    {
        bitWriterAcc -= ovDestXRes;
        while (bitWriterAcc < 0)
        {
            bitWriterPut(bSet);
            bitWriterAcc += ovDibXRes;
        }
    }

    /// <summary>
    /// Writes n overlay pixels of one value, stopping once the output holds its maximum byte count.
    /// </summary>
    internal static void bitWriterRun(int bSet, int n)
    {
        while (0 != n)
        {
            n--;
            if (bitWriterCount >= bitWriterMax) break;

            bitWriterScaled(bSet);
        }
    }

    /// <summary>
    /// At capacity the count is clamped to the maximum; otherwise a partial byte is padded with the
    /// empty value, 1 when zero bits are ink.
    /// </summary>
    internal static unsafe void bitWriterFlush()
    {
        if (bitWriterCount >= bitWriterMax)
        {
            bitWriterCount = bitWriterMax;
            *bitWriterCountOut = bitWriterMax;
        }
        else
        {
            while (128 != bitWriterBit)
            {
                bitWriterPut(0 == ovDibOnesInk ? 1 : 0);
            }
        }
    }

    /// <summary>
    /// Returns 1 when all ovSrcBytes bytes equal the empty byte, letting ovdibMerge skip rows with
    /// no ink.
    /// </summary>
    internal static unsafe int rowIsBlank(byte* s)
    {
        var count = ovSrcBytes;
        while (0 != count)
        {
            count--;
            if (ovDibBlankByte != *s) return 0;

            s++;
        }

        return 1;
    }

    /// <summary>
    /// Merges the overlay into h destination rows starting at row y of the buffer p, where rows are
    /// ovDestRowBytes apart. It scales the destination rows to overlay rows and passes each
    /// non-empty overlay row to ovdibMergeRow at the horizontal offset worked out by ovdibOpen.
    /// </summary>
    internal static unsafe void ovdibMerge(void* p, int y, int h)
    {
        if (ovdibHasDib() == 0 || 0 >= ovSrcBytes || 0 >= ovDestBytes) return;

        var skipRows = 0;
        var rows = h;
        // Rows above the overlay's first destination row are skipped: with y 0, h 1 and a first
        // row of 10 nothing is left and the call returns.
        if (y < ovDestFirstRow)
        {
            skipRows = ovDestFirstRow - y;
            rows = ovDestFirstRow >= y + h ? 0 : y - ovDestFirstRow + h;
            y = ovDestFirstRow;
        }

        if (rows <= 0) return;

        // First overlay row used, scaled from destination to overlay resolution and shifted past
        // any rows cut off at the top.
        var srcRow = (y - ovDestFirstRow) * ovDibYRes / ovDestYRes + ovSrcSkipRows;
        if (srcRow >= ovDibHeight) return;

        var dib = (byte*)GlobalLock(ovDib);
        var dst = (byte*)p + ovDestRowBytes * skipRows + ovDestOffset;
        // DIB rows are stored bottom-up, so top-down row r is at (height-1-r)*stride; the pointer
        // starts one stride above that and the first pass of the loop steps back onto it.
        var src = dib + (ovDibHeight - srcRow) * ovDibStride + ovSrcSkipBytes + ovDibBitsOffset;
        var acc = 0;
        // Each destination row subtracts the overlay resolution and steps source rows while the
        // balance is negative: at 600 dpi destination from 300 dpi, every source row serves two
        // destination rows.
        for (var n = rows; n > 0; n--)
        {
            acc -= ovDibYRes;
            while (acc < 0)
            {
                src -= ovDibStride;
                acc += ovDestYRes;
                srcRow++;
            }

            if (srcRow <= ovDibHeight)
            {
                // The padding bits of the last source byte are overwritten in the locked DIB
                // itself so they never read as ink.
                if (0 != ovDibLastMask)
                {
                    var last = src + (ovDibRowBytes - ovSrcSkipBytes) - 1;
                    *last = (byte)(*last & ovDibLastMask | ovDibLastFill);
                }

                if (0 == rowIsBlank(src)) ovdibMergeRow(dst, src);
            }

            dst += ovDestRowBytes;
        }

        GlobalUnlock(ovDib);
    }

    /// <summary>
    /// Nothing to release; the overlay state stays in place until the next pclSetOverlayDib or
    /// ovdibOpen.
    /// </summary>
    internal static void ovdibClose()
    {
    }

    /// <summary>
    /// Releases the loaded module if any and zeroes pf and the other link fields;
    /// VerifyLinkPtViewer calls LinkToPtViewer again whenever pf is zero.
    /// </summary>
    internal static unsafe void UnlinkFromPtViewer()
    {
        if (ptViewerModule != null)
        {
            FreeLibrary(ptViewerModule);
            ptViewerModule = null;
        }

        pf = 0;
        qi = 0;
        po = 0;
        pb = 0;
        pi = 0;
        pl = 0;
        qb = 0;
        qk = 0;
        pz = 0;
        pe = 0;
        pj = 0;
        pk = 0;
        pt = 0;
        qo = 0;
        ph = 0;
        pu = 0;
        ql = 0;
        qm = 0;
        qa = 0;
        pm = 0;
        pw = 0;
        pr = 0;
        qd = 0;
        qj = 0;
        qf = 0;
        qg = 0;
        qc = 0;
        pq = 0;
        py = 0;
        qh = 0;
        px = 0;
        qe = 0;
    }

    internal static int VerifyLinkPtViewer()
    {
        int result;
        if (pf == 0 && LinkToPtViewer() == 0)
            result = 0;
        else
            result = 1;

        return result;
    }

    /// <summary>
    /// Placeholder entry points: the setters ignore their arguments and the lookups always return
    /// null.
    /// </summary>
    internal static void stubSetInt(int dummy)
    {
    }

    internal static unsafe void* stubFindByName(sbyte* szName)
    {
        return null;
    }

    internal static unsafe void stubSetData(void* hData, int i1, int i2)
    {
    }

    internal static unsafe void* stubLoadByName(sbyte* szName)
    {
        return null;
    }

    /// <summary>
    /// Stores the id in the shared pclMacroId.
    /// </summary>
    internal static void set_pcl_macro_id(int id)
    {
        pclMacroId = id;
    }

    /// <summary>
    /// Accepts only colour types 1 and 3, which bitsPerPixel maps to 1 and 24 bits.
    /// </summary>
    internal static int pclwCanWrite(int ctype)
    {
        if (ctype != 1 && ctype != 3)
            return 0;

        return 1;
    }

    /// <summary>
    /// Always returns 1 and leaves the resolution outputs untouched.
    /// </summary>
    internal static unsafe int pclwGetResolution(int ctype, imgWritePageInfoR* pInfo, int* rxdpi, int* rydpi)
    {
        return 1;
    }

    /// <summary>
    /// Locates pixel inx in a packed row of cbits-bit pixels: byte index, bit shift within the
    /// byte, and whole bytes per pixel, which is 0 below 8 bits. A mask is produced only below 8
    /// bits and when rmask is non-null. For 2 bits and inx 4: bit 8, byte 1, shift 0, mask 0xC0.
    /// </summary>
    internal static unsafe void bitPosition(int cbits, int inx, int* rbyteinx, int* rshift, byte* rmask, int* rnbytes)
    {
        var bitIndex = cbits * inx;
        *rbyteinx = bitIndex / 8;
        *rnbytes = cbits / 8;
        var shift = bitIndex % 8;
        *rshift = shift;
        if (cbits < 8 && rmask != null) *rmask = unchecked((byte)(255 << 8 - cbits >> shift));
    }

    /// <summary>
    /// Always reports success.
    /// </summary>
    internal static unsafe int pclwEndPage(void* pContext)
    {
        return 1;
    }

    /// <summary>
    /// Closing is entirely the context release below.
    /// </summary>
    internal static unsafe void pclwClose(void* pContext)
    {
        pclwFreeContext(pContext);
    }

    /// <summary>
    /// Closes the output file at +4 and frees the buffers at +72 and +156, and those at +64 and +68
    /// only when +76 is non-zero; each field is zeroed before the context itself is freed. A null
    /// context does nothing.
    /// </summary>
    internal static unsafe void pclwFreeContext(void* pContext)
    {
        var ctx = (int)pContext;
        if (pContext == null) return;

        if (0 != *(int*)(ctx + 4)) fclose((_iobuf*)*(int*)(ctx + 4));

        if (0 != *(int*)(ctx + 76))
        {
            if (0 != *(int*)(ctx + 64))
            {
                free((void*)*(int*)(ctx + 64));
                *(int*)(ctx + 64) = 0;
            }

            if (0 != *(int*)(ctx + 68))
            {
                free((void*)*(int*)(ctx + 68));
                *(int*)(ctx + 68) = 0;
            }
        }

        if (0 != *(int*)(ctx + 72))
        {
            free((void*)*(int*)(ctx + 72));
            *(int*)(ctx + 72) = 0;
        }

        if (0 != *(int*)(ctx + 156))
        {
            free((void*)*(int*)(ctx + 156));
            *(int*)(ctx + 156) = 0;
        }

        free(pContext);
    }

    /// <summary>
    /// Offset that keeps content in place after nccw quarter turns counter-clockwise. The count is
    /// reduced to 0..3, so -1 acts as 3 and 5 as 1; 1 gives (-dw, 0), 2 gives (-dw, -dh) and 3
    /// gives (0, -dh).
    /// </summary>
    internal static unsafe void rotationOffset(int nccw, int dw, int dh, int* rdx, int* rdy)
    {
        var dx = 0;
        var dy = 0;
        nccw %= 4;
        if (nccw < 0) nccw += 4;

        switch (nccw)
        {
            case 1:
                dx = -dw;
                break;
            case 2:
                dx = -dw;
                dy = -dh;
                break;
            case 3:
                dy = -dh;
                break;
        }

        *rdx = dx;
        *rdy = dy;
    }

    /// <summary>
    /// Copies the message into the error buffer held at +24 when the context, the buffer and a
    /// non-empty message are all present; always returns 0.
    /// </summary>
    internal static unsafe int pclwSetError(ctxR* p, sbyte* pmsg)
    {
        if (null != p && 0 != *(int*)((int)p + 24) && null != pmsg && 0 != *pmsg)
        {
            strcpy((sbyte*)*(int*)((int)p + 24), pmsg);
        }

        return 0;
    }

    /// <summary>
    /// Writes the string's bytes without its terminator.
    /// </summary>
    internal static unsafe int pclwWriteString(ctxR* p, sbyte* pmsg)
    {
        return pclwWriteBytes(p, pmsg, (int)strlen(pmsg));
    }

    /// <summary>
    /// Encodes bytes as (extra repeats, value) pairs with at most 255 extra repeats, so one pair
    /// covers 1..256 bytes; "AAAB" gives (2,A),(0,B), 4 bytes. A null pd only measures. With a
    /// non-zero nmeet, encoding stops with 0 once the output reaches nmeet bytes, and *rnneed is
    /// set only on success.
    /// </summary>
    internal static unsafe int rleEncode(byte* ps, int nb, byte* pd, int nmeet, int* rnneed)
    {
        var total = 0;
        while (0 != nb)
        {
            var value = *ps;
            ps++;
            nb--;
            var run = 0;
            while (0 != nb && *ps == value && run < 255)
            {
                nb--;
                ps++;
                run++;
            }

            total += 2;
            if (pd != null)
            {
                *pd = (byte)run;
                pd++;
                *pd = value;
                pd++;
            }

            if (0 != nmeet && total >= nmeet) return 0;
        }

        *rnneed = total;
        return 1;
    }

    /// <summary>
    /// PackBits encoder, measuring only when pd is null and stopping with 0 at nmeet like
    /// rleEncode. Runs of 2..128 equal bytes are written as 257-run and the value; other bytes go
    /// in literal groups of up to 128 with run-1 in front. A literal group ends just before three
    /// equal bytes, so "AABCDDD" gives (255,A), (1,B,C), (254,D): 7 bytes.
    /// </summary>
    internal static unsafe int packBitsEncode(byte* ps, int nb, byte* pd, int nmeet, int* rnneed)
    {
        var total = 0;
        while (0 != nb)
        {
            int run;
            if (1 < nb && *ps == ps[1])
            {
                var value = *ps;
                nb -= 2;
                ps += 2;
                run = 2;
                while (run < 128 && 0 != nb && *ps == value)
                {
                    nb--;
                    ps++;
                    run++;
                }

                total += 2;
                if (pd != null)
                {
                    *pd = (byte)(257 - run);
                    pd++;
                    *pd = value;
                    pd++;
                }
            }
            else
            {
                var start = ps;
                nb--;
                ps++;
                run = 1;
                while (run < 128 && 0 != nb && (3 > nb || *ps != ps[1] || *ps != ps[2]))
                {
                    run++;
                    nb--;
                    ps++;
                }

                total += run + 1;
                if (pd != null)
                {
                    *pd = (byte)(run - 1);
                    pd++;
                    memcpy(pd, start, (uint)run);
                    pd += run;
                }
            }

            if (0 != nmeet && total >= nmeet) return 0;
        }

        *rnneed = total;
        return 1;
    }

    /// <summary>
    /// Encodes a row against the previous row pc: equal bytes are skipped and each changed run of
    /// up to 8 bytes is written as a command byte, (length-1)&lt;&lt;5 plus its distance from the
    /// end of the previous change capped at 31, then the new bytes. Distances of 31 or more carry
    /// on in extra bytes: 40 adds 9, and 300 adds 255 then 14. Unchanged bytes at the end cost
    /// nothing.
    /// </summary>
    internal static unsafe int deltaRowEncode(byte* ps, int nb, byte* pc, byte* pd, int nmeet, int* rnneed)
    {
        var total = 0;
        var pos = 0;
        var lastPos = 0;
        while (0 != nb)
        {
            while (0 != nb && *ps == *pc)
            {
                nb--;
                ps++;
                pc++;
                pos++;
            }

            if (0 != nb)
            {
                var start = ps;
                ps++;
                pc++;
                nb--;
                var length = 1;
                while (0 != nb && length < 8 && *ps != *pc)
                {
                    length++;
                    nb--;
                    pc++;
                    ps++;
                }

                var offset = pos - lastPos;
                total++;
                if (pd != null)
                {
                    *pd = (byte)((length - 1 << 5) + (30 < offset ? 31 : offset));
                    pd++;
                }

                if (30 < offset)
                {
                    offset -= 31;
                    while (255 <= offset)
                    {
                        offset -= 255;
                        total++;
                        if (pd != null)
                        {
                            *pd = 255;
                            pd++;
                        }
                    }

                    total++;
                    if (pd != null)
                    {
                        *pd = (byte)offset;
                        pd++;
                    }
                }

                total += length;
                pos += length;
                lastPos = pos;
                if (pd != null)
                {
                    memcpy(pd, start, (uint)length);
                    pd += length;
                }
            }

            if (0 != nmeet && total >= nmeet) return 0;
        }

        *rnneed = total;
        return 1;
    }

    /// <summary>
    /// Stores the block size at +120 and keeps the limit at +124 nine bytes below it.
    /// </summary>
    internal static unsafe void setBlockSize(ctxR* pCtx, int blksize)
    {
        *(int*)((int)pCtx + 120) = blksize;
        updateBlockLimit(pCtx);
    }

    internal static unsafe void updateBlockLimit(ctxR* pCtx)
    {
        *(int*)((int)pCtx + 124) = *(int*)((int)pCtx + 120) - 9;
    }

    /// <summary>
    /// Accepts only colour types 0 and 3.
    /// </summary>
    internal static int pdfwCanWrite(int ctype)
    {
        if (0 != ctype && 3 != ctype)
            return 0;

        return 1;
    }

    /// <summary>
    /// Always returns 1 and leaves the resolution outputs untouched.
    /// </summary>
    internal static unsafe int pdfwGetResolution(int ctype, imgWritePageInfoR* pInfo, int* rxdpi, int* rydpi)
    {
        return 1;
    }

    internal static unsafe int pdfwEndPage(void* pContext)
    {
        return 1;
    }

    /// <summary>
    /// Ends the document through pdfwCloseDoc; the context argument plays no part.
    /// </summary>
    internal static unsafe void pdfwClose(void* pContext)
    {
        pdfwCloseDoc();
    }

    internal static unsafe void pdfwFreeContext(void* pContext)
    {
    }

    /// <summary>
    /// Copies the message, terminator included, into the memory at p, which is taken as a plain
    /// character buffer; always returns 0.
    /// </summary>
    internal static unsafe int pdfwSetError(void* p, sbyte* pmsg)
    {
        if (null != p && null != pmsg && 0 != *pmsg)
        {
            var dst = (sbyte*)p;
            var src = pmsg;
            sbyte c;
            do
            {
                c = *src;
                *dst = c;
                src++;
                dst++;
            } while (0 != c);
        }

        return 0;
    }

    /// <summary>
    /// Converts pixels to points, rounding up: 301 pixels at 300 dpi is 72.24 points and gives 73.
    /// </summary>
    internal static int pixToPoints(int pix, int res)
    {
        return (res + pix * 72 - 1) / res;
    }

    /// <summary>
    /// Returns a pointer to the string's terminator after adding a backslash, unless the string is
    /// empty or already ends in '\' or ':'. "C:\dir" becomes "C:\dir\" while "C:" stays as it is;
    /// the buffer needs room for one more character.
    /// </summary>
    internal static unsafe sbyte* appendBackslashEnd(sbyte* p)
    {
        var count = 0;
        var c = *p;
        if (0 != c)
        {
            sbyte last;
            do
            {
                last = c;
                count++;
                p++;
                c = *p;
            } while (0 != c);

            if (0 != count && 92 != last && 58 != last)
            {
                *p = 92;
                p++;
                *p = 0;
            }
        }

        return p;
    }

    /// <summary>
    /// Reduces the per-user data file name to its directory, keeping the last backslash; a name
    /// without one leaves an empty string.
    /// </summary>
    internal static unsafe void appDataDir(sbyte* rpath, int len)
    {
        appdataGetAppDataFileName(null, rpath, (uint)len);
        var slash = biz(rpath, 92);
        if (slash != null)
            slash[1] = 0;
        else
            *rpath = 0;
    }

    /// <summary>
    /// Calls the versioned check with the extra arguments fixed at 0, 1, 0.
    /// </summary>
    internal static unsafe int rcsvcGetValidRuncode(sbyte* pszIniPath, sbyte* pszBaseKey, sbyte* pszProd,
        sbyte* pszSuppressKey, int* rResult, int* rOpts, int* rSerial, sbyte** rpszCompany)
    {
        var result =
            rcsvcGetValidRuncodeVers(pszIniPath, pszBaseKey, pszProd, pszSuppressKey, rResult, rOpts, rSerial,
                rpszCompany, 0, 1, 0);
        return result;
    }

    /// <summary>
    /// Runs the silent check and reports through rcsvcInformFail only on failure.
    /// </summary>
    internal static unsafe int rcsvcStdTest(sbyte* pszBaseKey, sbyte* pszProd, int* rOpts)
    {
        if (rcsvcStdTestQuiet(pszBaseKey, pszProd, rOpts) == 0)
        {
            rcsvcInformFail();
            return 0;
        }

        return 1;
    }

    /// <summary>
    /// The page limit works through the adj block: +936 says whether pages are limited, and +976
    /// counts pages done in the current job.
    /// </summary>
    internal static unsafe int rcsvcPgLimited()
    {
        return *(int*)((int)adj + 936);
    }

    internal static unsafe void rcsvcPgLimPageDone()
    {
        (*(int*)((int)adj + 976))++;
    }

    /// <summary>
    /// When pages are limited, the job's page count is reported and reset for the next job.
    /// </summary>
    internal static unsafe void rcsvcPgLimJobDone()
    {
        if (*(int*)((int)adj + 936) != 0)
        {
            rcsvcReportJobPages((uint)*(int*)((int)adj + 976));
            *(int*)((int)adj + 976) = 0;
        }
    }

    /// <summary>
    /// Copies the "\\server" part of a UNC path into pszDst: "\\srv\share" gives "\\srv" and 1. A
    /// path with nothing after the two backslashes returns 0 without writing, and one whose server
    /// name is empty writes "\\" and returns 0.
    /// </summary>
    internal static unsafe int getUncServer(sbyte* pszDst, sbyte* pszSrc)
    {
        if (92 == *pszSrc && 92 == pszSrc[1])
        {
            var src = pszSrc + 2;
            if (0 != *src)
            {
                *pszDst = 92;
                pszDst[1] = pszSrc[1];
                var length = 2;
                while (0 != *src && 92 != *src)
                {
                    pszDst[length] = *src;
                    length++;
                    src++;
                }

                pszDst[length] = 0;
                return 2 < length ? 1 : 0;
            }
        }

        return 0;
    }

    internal static int rcrmLocalPipeOk()
    {
        return rcrmTestLocalPipe();
    }

    /// <summary>
    /// A path counts as absolute when it starts with '\' or its second character is ':', so "C:x"
    /// is absolute and an empty string is relative.
    /// </summary>
    internal static unsafe int pathIsRelative(sbyte* ppath)
    {
        var c = *ppath;
        if (0 != c && (92 == c || 58 == ppath[1]))
            return 0;

        return 1;
    }

    /// <summary>
    /// Returns the part after the last ':' or '\': "C:\a\b.tif" gives "b.tif" and "C:x" gives "x".
    /// </summary>
    internal static unsafe sbyte* pathFileName(sbyte* ppath)
    {
        var name = ppath;
        for (var p = ppath; *p != 0; p++)
            if (58 == *p || 92 == *p) name = p + 1;

        return name;
    }

    /// <summary>
    /// Returns the extension only when it has exactly three characters after the last dot in the
    /// last path component: "a.tif" gives "tif" and "a.tiff" gives null. A separator after the dot
    /// clears it, so "d.abc\f" has no extension.
    /// </summary>
    internal static unsafe sbyte* pathExtension3(sbyte* ppath)
    {
        sbyte* ext = null;
        for (var p = ppath; *p != 0; p++)
        {
            if (58 != *p && 92 != *p)
            {
                if (46 == *p) ext = p + 1;
            }
            else
            {
                ext = null;
            }
        }

        if (ext != null)
        {
            var end = ext;
            while (0 != *end) end++;

            if (end - ext == 3) return ext;
        }

        return null;
    }

    /// <summary>
    /// Converts a day count (372 per year of 12 months of 31 days, counting from 1980) to an MMDDYY
    /// number. The month and day terms combine to month*100 + day, with 1 added to each, and
    /// subtracting year/100 before the final *100 + year leaves only the last two year digits; 0
    /// gives 10180, that is 01/01/80.
    /// </summary>
    internal static uint adToMmddyy(uint ad)
    {
        var years = ad / 372U;
        var year = (int)(years + 1980U);
        ad -= years * 372U;
        return (ad + (ad / 31U * 69U - (uint)(year / 100)) + 101U) * 100U + (uint)year;
    }

    /// <summary>
    /// Reverse of adToMmddyy: two-digit years below 70 are 2000s and the rest 1900s. Months above
    /// 12, days above 31 and years before 1980 return 0; 10180 gives 0 and 123199 gives 7439.
    /// </summary>
    internal static unsafe int mmddyyToAd(uint num, uint* rad)
    {
        var months = num / 10000U;
        var month = (int)months - 1;
        num -= months * 10000U;
        var days = num / 100U;
        var day = (int)days - 1;
        var year = (int)num - (int)days * 100;
        year += year >= 70 ? 1900 : 2000;
        if ((uint)month <= 11U && (uint)day <= 30U && year >= 1980)
        {
            *rad = (uint)(((year - 1980) * 12 + month) * 31 + day);
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Reads one field that must be exactly ndigs decimal digits followed by ':' and then pass azn.
    /// A failure calls ayi with code 2 for a bad shape or 8 when azn rejects it, and counts it in
    /// *pinv. *ppar counts every non-empty field, and an empty string returns 0 without touching
    /// either counter.
    /// </summary>
    internal static unsafe int parseRuncodeField(sbyte* s, int ndigs, int clpar, int* pinv, int* ppar, uint* rval)
    {
        *rval = 0;
        if (0 == *s) return 0;

        var ok = 1;
        *ppar = *ppar + 1;
        var count = 0;
        uint value = 0;
        while (s[count] >= 48 && s[count] <= 57)
        {
            value = (uint)s[count] + value * 10 - 48U;
            count++;
        }

        if (count == ndigs && 58 == s[count])
        {
            if (0 == azn(s, 0))
            {
                ayi(clpar, 8);
                *pinv = *pinv + 1;
                ok = 0;
            }
            else
            {
                *rval = value;
            }
        }
        else
        {
            ayi(clpar, 2);
            *pinv = *pinv + 1;
            ok = 0;
        }

        return ok;
    }

    /// <summary>
    /// Writes the key under the section name held at adj+832 into the file named by ada.
    /// </summary>
    internal static unsafe void rcWriteIni(sbyte* pszKey, sbyte* pszValue)
    {
        WritePrivateProfileStringA((sbyte*)((int)adj + 832), pszKey, pszValue, (sbyte*)ada);
    }

    /// <summary>
    /// Runs ayq and then ayo on the parameter block at adj+908, returning ayo's result.
    /// </summary>
    internal static unsafe int rcCheckParams()
    {
        ayq((paramR*)((int)adj + 908));
        return ayo((paramR*)((int)adj + 908));
    }

    /// <summary>
    /// Applies only to parameter blocks whose first field is 2, returning 1 at the first failing
    /// test. A value at +4 above the limit at adj+964 sets result 11, and a value at +8 or +12
    /// later than today sets result 12; each case also calls ayi with its own class number.
    /// </summary>
    internal static unsafe int rcCheckDates(paramR* pp, int cls, uint ad_today)
    {
        if (2 != *(int*)pp)
        {
            return 0;
        }

        if ((uint)*(int*)((int)pp + 4) > (uint)*(int*)((int)adj + 964))
        {
            ayi(cls, 3);
            rcSetResult(11);
            return 1;
        }

        if ((uint)*(int*)((int)pp + 8) > ad_today)
        {
            ayi(cls + 1, 7);
            rcSetResult(12);
            return 1;
        }

        if ((uint)*(int*)((int)pp + 12) > ad_today)
        {
            ayi(cls + 2, 7);
            rcSetResult(12);
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Returns the larger value; when the two differ it clears *rZeroIfDiff and calls ayi(par+40,
    /// 4), and it never sets the flag back.
    /// </summary>
    internal static unsafe uint rcMax(uint a, uint b, int par, int* rZeroIfDiff)
    {
        if (a != b)
        {
            *rZeroIfDiff = 0;
            ayi(par + 40, 4);
        }

        return a >= b ? a : b;
    }

    /// <summary>
    /// Same rule as appendBackslashEnd, but returns nothing.
    /// </summary>
    internal static unsafe void assureBackslash(sbyte* p)
    {
        var count = 0;
        var c = *p;
        if (0 != c)
        {
            sbyte last;
            do
            {
                last = c;
                count++;
                p++;
                c = *p;
            } while (0 != c);

            if (0 != count && 92 != last && 58 != last)
            {
                *p = 92;
                p[1] = 0;
            }
        }
    }

    /// <summary>
    /// Counts days in the same 372-day year as adToMmddyy with month and day starting at 1, so
    /// 1980, 1, 1 gives 0; the result wraps at 16 bits.
    /// </summary>
    internal static ushort adFromDate(int year, int month, int day)
    {
        return unchecked((ushort)(day + (year * 12 + month) * 31 - 736592));
    }

    /// <summary>
    /// Stores the result code at adj+896; while pages are limited it also calls ayi(60, 9) and
    /// ayj(axu()). Always returns 0.
    /// </summary>
    internal static unsafe int rcSetResult(int res)
    {
        *(int*)((int)adj + 896) = res;
        if (*(int*)((int)adj + 936) != 0)
        {
            ayi(60, 9);
            ayj(axu());
        }

        return 0;
    }

    /// <summary>
    /// Same reduction as appDataDir: directory with its trailing backslash, or empty.
    /// </summary>
    internal static unsafe void rcAppDataDir(sbyte* rpath, int len)
    {
        appdataGetAppDataFileName(null, rpath, (uint)len);
        var slash = biz(rpath, 92);
        if (slash != null)
            slash[1] = 0;
        else
            *rpath = 0;
    }

    /// <summary>
    /// Requires exactly nd leading digits and reads no further: "12345" with nd 2 gives 12. Fewer
    /// digits return 0 and leave *rval unchanged.
    /// </summary>
    internal static unsafe int parseDigits(sbyte* p, int nd, int* rval)
    {
        var count = 0;
        var value = 0;
        while (count < nd && *p >= 48 && *p <= 57)
        {
            count++;
            value = *p + value * 10 - 48;
            p++;
        }

        if (count != nd)
        {
            return 0;
        }

        *rval = value;
        return 1;
    }

    /// <summary>
    /// Advances the caller's pointer by nd only when parseDigits succeeds.
    /// </summary>
    internal static unsafe int takeDigits(sbyte** ps, int nd, int* rval)
    {
        var result = parseDigits(*ps, nd, rval);
        if (0 != result) *ps += nd;

        return result;
    }

    /// <summary>
    /// Records the code through ayi(80, tcode) and keeps it at adj+948. The counter at adj+944 lets
    /// the first three occurrences return 1; from the fourth on, the result is set to 15 and 0
    /// returned. azs() runs every time.
    /// </summary>
    internal static unsafe int rcTamper(int tcode)
    {
        ayi(80, tcode);
        int result;
        var count = (uint*)((int)adj + 944);
        if (*count < 3U)
        {
            result = 1;
            *count = *count + 1U;
        }
        else
        {
            result = 0;
            rcSetResult(15);
        }

        *(int*)((int)adj + 948) = tcode;
        azs();
        return result;
    }

    /// <summary>
    /// Acts only while adu is 0 or more: sends byte 22 and adu as a word, calls bae(adq, 1), then
    /// sets adu to -1 so a repeated cancel does nothing.
    /// </summary>
    internal static unsafe void rcrmJobCancel()
    {
        if (0 <= adu)
        {
            adq = 0;
            putByte(rcRunCode, 22);
            rcrmSendWord(adu);
            bae(adq, 1);
            adu = -1;
        }
    }

    /// <summary>
    /// -1 marks the pipe as closed, so closing twice calls CloseHandle only once.
    /// </summary>
    internal static unsafe void rcrmClosePipe()
    {
        if ((nint)aea != -1)
        {
            CloseHandle(aea);
            aea = (void*)-1;
        }
    }

    /// <summary>
    /// Sends each byte of the string and then a 0 byte as terminator.
    /// </summary>
    internal static unsafe void rcrmSendString(sbyte* pszStr)
    {
        while (0 != *pszStr)
        {
            putByte(rcRunCode, (byte)*pszStr);
            pszStr++;
        }

        putByte(rcRunCode, 0);
    }

    /// <summary>
    /// High byte first: 0x1234 goes out as 0x12, 0x34.
    /// </summary>
    internal static unsafe void rcrmSendWord(int val)
    {
        putByte(rcRunCode, unchecked((byte)(val >> 8)));
        putByte(rcRunCode, unchecked((byte)val));
    }

    /// <summary>
    /// Big-endian reads: bytes 01 02 read as 0x0102, and 01 02 03 04 through readBe32 as
    /// 0x01020304.
    /// </summary>
    internal static unsafe int readBe16(byte* ps)
    {
        return *ps << 8 | ps[1];
    }

    internal static unsafe int readBe32(byte* ps)
    {
        return ((*ps << 8 | ps[1]) << 8 | ps[2]) << 8 | ps[3];
    }

    /// <summary>
    /// Passes 0 as the last argument of PtRegCreateKeyExA.
    /// </summary>
    internal static unsafe int PtRegCreateKeyA(HKEY__* hKey, sbyte* pKey, HKEY__** rKey)
    {
        var result = PtRegCreateKeyExA(hKey, pKey, rKey, 0);
        return result;
    }

    /// <summary>
    /// Frees the two SIDs at 0 and +4 with FreeSid and the ACL and descriptor at +8 and +12 with
    /// LocalFree, skipping zero fields; the fields are not cleared and null is always returned.
    /// </summary>
    internal static unsafe void* freeSecurityAttrs(sa_accR* psacc)
    {
        var everyoneSid = *(int*)psacc;
        if (0 != everyoneSid)
        {
            FreeSid((void*)everyoneSid);
        }

        var adminSid = *(int*)((int)psacc + 4);
        if (0 != adminSid)
        {
            FreeSid((void*)adminSid);
        }

        var acl = *(int*)((int)psacc + 8);
        if (0 != acl)
        {
            LocalFree((void*)acl);
        }

        var descriptor = *(int*)((int)psacc + 12);
        if (0 != descriptor)
        {
            LocalFree((void*)descriptor);
        }

        return null;
    }

    /// <summary>
    /// Seeds aee from the key plus a fixed constant, wrapping at 16 bits.
    /// </summary>
    internal static void startEncrypt(ushort wKey)
    {
        aee = unchecked((ushort)(wKey + 55511U));
    }

    /// <summary>
    /// Packs the string's length and the low five bits of its first three and last three characters
    /// into a number kept to 21 bits; the string needs at least three characters.
    /// </summary>
    internal static unsafe uint deriveFontUnlockCode(sbyte* s)
    {
        var end = s;
        var first = *s;
        if (0 != first)
        {
            do
            {
                end++;
            } while (0 != *end);
        }

        var len = (int)(end - s);
        return (uint)((((((len * 8 + (first & 31)) * 8 + (s[1] & 31)) * 8 + (s[2] & 31)) * 8 +
                         (s[len - 3] & 31)) * 8 + (s[len - 2] & 31)) * 8 + (s[len - 1] & 31) & 2097151);
    }

    /// <summary>
    /// Copies exactly n digits and terminates the copy; at a non-digit it returns 0 with *ppSrc
    /// unchanged, though digits already copied stay in pDst.
    /// </summary>
    internal static unsafe int copyDigits(sbyte** ppSrc, sbyte* pDst, int n)
    {
        var src = *ppSrc;
        while (0 != n)
        {
            n--;
            var c = *src;
            if (48 > c || 57 < c) return 0;

            *pDst = c;
            pDst++;
            src++;
        }

        *pDst = 0;
        *ppSrc = src;
        return 1;
    }

    /// <summary>
    /// Two decimal digits as a number: 528 is '0'*10 + '0', so "42" gives 42; nothing is validated.
    /// </summary>
    internal static unsafe int twoDigits(sbyte* p)
    {
        return p[1] + *p * 10 - 528;
    }

    /// <summary>
    /// Returns 0 only when the string ends in exactly three digits worth less than 800, preceded by
    /// '-' that isn't the first character: "AB-123" gives 0, while "AB-900", "AB-1234" and "-123"
    /// give 1.
    /// </summary>
    internal static unsafe int checkSerialSuffix(sbyte* p)
    {
        var length = 0;
        if (0 != *p)
            do
            {
                length++;
            } while (0 != p[length]);

        var digits = 0;
        var value = 0;
        var scale = 1;
        var pos = length - 1;
        if (0 <= pos)
        {
            do
            {
                var c = p[pos];
                if (48 > c || 57 < c) break;

                value = (c - 48) * scale + value;
                scale *= 10;
                pos--;
                digits++;
            } while (0 <= pos);

            if (3 == digits && 0 < pos && 45 == p[pos] && 800 > value) return 0;
        }

        return 1;
    }

    /// <summary>
    /// Sets aei to the full seed and aeg to its low 16 bits and clears the pending count aeh.
    /// </summary>
    internal static void crcGenFromStreamInit(uint seed)
    {
        aei = seed;
        aeg = (ushort)seed;
        aeh = 0;
    }

    /// <summary>
    /// Flushes pending bytes when aeh is positive before handing out aei.
    /// </summary>
    internal static unsafe void crcGenFromStreamFinish(uint* rval)
    {
        if (0 < aeh) checksumFlush(rcRunCode);

        *rval = aei;
    }

    /// <summary>
    /// Starts a dialog template in movable memory: a 20-byte control block records the block handle
    /// at 0, the locked pointer at +4, the capacity at +8, the used size at +12 and the unrounded
    /// header size at +16. Returns null when either allocation fails.
    /// </summary>
    internal static unsafe void* inmemdlgOpen(tagRECT* pR, sbyte* pszTitle)
    {
        var priv = (privR*)GlobalAlloc(64U, 20U);
        if (priv != null)
        {
            var titleLen = lstrlenA(pszTitle);
            // 18 header bytes, two zero words and a wide terminator make 24, plus two bytes per
            // title character; the used size is rounded up to a multiple of 4 for the controls
            // that follow, and the capacity adds 1024 spare bytes.
            var headerSize = titleLen * 2 + 24;
            *(int*)((int)priv + 12) = headerSize;
            *(int*)((int)priv + 16) = headerSize;
            var pad = headerSize % 4;
            if (0 != pad) *(int*)((int)priv + 12) = headerSize - pad + 4;

            var capacity = *(int*)((int)priv + 12) + 1024;
            *(int*)((int)priv + 8) = capacity;
            var memory = GlobalAlloc(66U, (uint)capacity);
            *(int*)priv = (int)memory;
            if (memory != null)
            {
                // Writes the style, zero extended style, zero controls and the rectangle converted
                // by pixToDlgUnits (left, top, width, height), then the two zero words and the
                // title converted to wide characters.
                var template = (DLGTEMPLATE*)lockDialog(priv);
                *(int*)((int)template + 4) = 0;
                *(int*)template = -1865938816;
                *(short*)((int)template + 8) = 0;
                *(short*)((int)template + 10) = (short)pixToDlgUnits(*(int*)pR);
                *(short*)((int)template + 12) = (short)pixToDlgUnits(*(int*)((int)pR + 4));
                *(short*)((int)template + 14) = (short)pixToDlgUnits(*(int*)((int)pR + 8) - *(int*)pR);
                *(short*)((int)template + 16) = (short)pixToDlgUnits(*(int*)((int)pR + 12) - *(int*)((int)pR + 4));
                var text = (ushort*)((int)template + 18);
                text[0] = 0;
                text[1] = 0;
                MultiByteToWideChar(0U, 1U, pszTitle, titleLen, (char*)(text + 2), 1024);
            }
            else
            {
                GlobalFree(priv);
                priv = null;
            }
        }

        unlockDialog(priv);
        return priv;
    }

    /// <summary>
    /// Unlocks the template before freeing its memory, then frees the control block.
    /// </summary>
    internal static unsafe void inmemdlgDispose(void* pHandle)
    {
        if (pHandle != null)
        {
            unlockDialog((privR*)pHandle);
            GlobalFree((void*)*(int*)pHandle);
            GlobalFree(pHandle);
        }
    }

    /// <summary>
    /// Returns the locked template; it stays locked until unlockDialog or inmemdlgDispose.
    /// </summary>
    internal static unsafe void* inmemdlgGetHandle(void* pHandle)
    {
        return lockDialog((privR*)pHandle);
    }

    /// <summary>
    /// Button, check box and static text all go through baw with class 128 or 130 and style 0 or 3;
    /// static text gets id -1.
    /// </summary>
    internal static unsafe int inmemdlgAddButton(void* pHandle, tagRECT* pR, sbyte* pszTitle, int id)
    {
        return baw(pHandle, pR, pszTitle, id, 128, 0);
    }

    internal static unsafe int inmemdlgAddCheckBox(void* pHandle, tagRECT* pR, sbyte* pszTitle, int id)
    {
        return baw(pHandle, pR, pszTitle, id, 128, 3);
    }

    internal static unsafe int inmemdlgAddStatic(void* pHandle, tagRECT* pR, sbyte* pszTitle)
    {
        return baw(pHandle, pR, pszTitle, -1, 130, 0);
    }

    /// <summary>
    /// Locks at most once and keeps the pointer at +4, so repeated calls don't stack locks.
    /// </summary>
    internal static unsafe void* lockDialog(privR* pv)
    {
        if (pv == null)
        {
            return null;
        }

        if (0 == *(int*)((int)pv + 4)) *(int*)((int)pv + 4) = (int)GlobalLock((void*)*(int*)pv);

        return (void*)*(int*)((int)pv + 4);
    }

    /// <summary>
    /// Unlocks only when a locked pointer is held, then forgets it.
    /// </summary>
    internal static unsafe void unlockDialog(privR* pv)
    {
        if (null != pv && 0 != *(int*)((int)pv + 4))
        {
            GlobalUnlock((void*)*(int*)pv);
            *(int*)((int)pv + 4) = 0;
        }
    }

    /// <summary>
    /// Reserves nneed bytes at the end of the template and returns where they start. With 100 used,
    /// 40 needed and 1124 available, it returns base+100 and used becomes 140. When space is short
    /// the block grows by nneed plus 1024; the cached pointer is dropped first because the address
    /// may change, and null is returned if growing fails.
    /// </summary>
    internal static unsafe void* reserveDialog(privR* pv, int nneed)
    {
        if (pv == null)
        {
            return null;
        }

        if (*(int*)((int)pv + 12) + nneed > *(int*)((int)pv + 8))
        {
            unlockDialog(pv);
            var capacity = nneed + *(int*)((int)pv + 12) + 1024;
            var memory = GlobalReAlloc((void*)*(int*)pv, (uint)capacity, 66U);
            if (memory == null)
            {
                return null;
            }

            *(int*)((int)pv + 8) = capacity;
            *(int*)pv = (int)memory;
        }

        var p = (sbyte*)lockDialog(pv);
        if (p != null)
        {
            var used = *(int*)((int)pv + 12);
            p += used;
            *(int*)((int)pv + 12) = used + nneed;
        }

        return p;
    }

    /// <summary>
    /// Halves the value: 200 gives 100.
    /// </summary>
    internal static int pixToDlgUnits(int dim)
    {
        return (dim << 1) / 4;
    }

    /// <summary>
    /// Dialog procedure for the built templates: message 272 returns 1. For message 273, command 1
    /// ends the dialog with 2 when control 3 is checked and 1 otherwise, command 2 ends it with 0,
    /// and command 3 is accepted without action.
    /// </summary>
    internal static unsafe int dialogProc(HWND__* hDlg, uint message, uint wParam, int lParam)
    {
        switch (message)
        {
            case 272U:
                return 1;
            case 273U:
                switch (wParam)
                {
                    case 1U:
                        EndDialog(hDlg, 0U == IsDlgButtonChecked(hDlg, 3) ? 1 : 2);
                        return 1;
                    case 2U:
                        EndDialog(hDlg, 0);
                        return 1;
                    case 3U:
                        return 1;
                    default:
                        return 0;
                }
            default:
                return 0;
        }
    }

    internal static unsafe void jpeg_destroy_decompress(jpeg_decompress_struct* cinfo)
    {
        jpeg_destroy((jpeg_common_struct*)cinfo);
    }

    /// <summary>
    /// The source manager at cinfo+24 keeps the next-byte pointer at 0 and the bytes left at +4.
    /// Whole buffers are discarded and refilled until the rest of the skip fits, then the pointer
    /// moves on: 25 bytes with 10 buffered discards those 10 and skips 15 in the next buffer.
    /// </summary>
    internal static unsafe void skip_input_data(jpeg_decompress_struct* cinfo, int num_bytes)
    {
        var src = *(int*)((int)cinfo + 24);
        if (0 < num_bytes)
        {
            while (num_bytes > *(int*)(src + 4))
            {
                num_bytes -= *(int*)(src + 4);
                SourceFillBuffer(cinfo);
            }

            *(int*)src = *(int*)src + num_bytes;
            *(int*)(src + 4) = *(int*)(src + 4) - num_bytes;
        }
    }

    internal static unsafe void term_source(jpeg_decompress_struct* cinfo)
    {
    }

    /// <summary>
    /// Division rounding up: 7 and 4 give 2; jround_up rounds up to a multiple, so 7 and 4 give 8.
    /// </summary>
    internal static int jdiv_round_up(int a, int b)
    {
        return (b + a - 1) / b;
    }

    internal static int jround_up(int a, int b)
    {
        a = b + a - 1;
        return a - a % b;
    }

    /// <summary>
    /// Resets the counter at +148 and starts a fresh iMCU row.
    /// </summary>
    internal static unsafe void start_input_pass(jpeg_decompress_struct* cinfo)
    {
        *(int*)((int)cinfo + 148) = 0;
        CoefStartIMCURow(cinfo);
    }

    /// <summary>
    /// Picks the smoothing decoder only when coef+16 is set, cinfo+80 asks for it and
    /// CoefSmoothingOk agrees; +156 is reset for the pass.
    /// </summary>
    internal static unsafe void start_output_pass(jpeg_decompress_struct* cinfo)
    {
        var coef = *(int*)((int)cinfo + 428);
        if (0 != *(int*)(coef + 16))
        {
            if (0 != *(int*)((int)cinfo + 80) && 0 != CoefSmoothingOk(cinfo))
                *(int*)(coef + 12) = CoefDecompressSmoothData;
            else
                *(int*)(coef + 12) = CoefDecompressData;
        }

        *(int*)((int)cinfo + 156) = 0;
    }

    internal static unsafe int dummy_consume_data(jpeg_decompress_struct* cinfo)
    {
        return 0;
    }

    /// <summary>
    /// Copies cinfo+312 and +116 into the upsampler at +92 and +96 as starting counters for the
    /// pass.
    /// </summary>
    internal static unsafe void start_pass_upsample(jpeg_decompress_struct* cinfo)
    {
        var upsample = *(int*)((int)cinfo + 452);
        *(int*)(upsample + 92) = *(int*)((int)cinfo + 312);
        *(int*)(upsample + 96) = *(int*)((int)cinfo + 116);
    }

    /// <summary>
    /// Full-size components need no work, so the output row pointers are the input rows themselves.
    /// </summary>
    internal static unsafe void fullsize_upsample(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data,
        byte*** output_data_ptr)
    {
        *output_data_ptr = input_data;
    }

    internal static unsafe void noop_upsample(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data,
        byte*** output_data_ptr)
    {
        *output_data_ptr = null;
    }

    /// <summary>
    /// Doubles each sample across the row width at cinfo+112: A B C becomes A A B B C C.
    /// </summary>
    internal static unsafe void h2v1_upsample(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data,
        byte*** output_data_ptr)
    {
        var output_data = *output_data_ptr;
        for (var inrow = 0; inrow < *(int*)((int)cinfo + 312); inrow++)
        {
            var inptr = input_data[inrow];
            var outptr = output_data[inrow];
            var outend = outptr + *(int*)((int)cinfo + 112);
            while (outptr < outend)
            {
                var invalue = *inptr;
                inptr++;
                *outptr = invalue;
                outptr++;
                *outptr = invalue;
                outptr++;
            }
        }
    }

    /// <summary>
    /// Doubles horizontally, then copies each output row to the next one, so one input row fills
    /// two output rows.
    /// </summary>
    internal static unsafe void h2v2_upsample(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data,
        byte*** output_data_ptr)
    {
        var output_data = *output_data_ptr;
        var inrow = 0;
        for (var outrow = 0; outrow < *(int*)((int)cinfo + 312); outrow += 2)
        {
            var inptr = input_data[inrow];
            var outptr = output_data[outrow];
            var outend = outptr + *(int*)((int)cinfo + 112);
            while (outptr < outend)
            {
                var invalue = *inptr;
                inptr++;
                *outptr = invalue;
                outptr++;
                *outptr = invalue;
                outptr++;
            }

            jcopy_sample_rows(output_data, outrow, output_data, outrow + 1, 1, (uint)*(int*)((int)cinfo + 112));
            inrow++;
        }
    }

    /// <summary>
    /// Triangle filter doubling width: each output is three quarters of the nearer input plus one
    /// quarter of the neighbour, with rounding terms alternating 1 and 2. The first and last
    /// outputs copy the edge inputs, so 0,100 gives 0,25,75,100. Columns = width at compptr+40, two
    /// of them handled as edges.
    /// </summary>
    internal static unsafe void h2v1_fancy_upsample(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data,
        byte*** output_data_ptr)
    {
        var output_data = *output_data_ptr;
        for (var inrow = 0; inrow < *(int*)((int)cinfo + 312); inrow++)
        {
            var inptr = input_data[inrow];
            var outptr = output_data[inrow];
            int invalue = *inptr;
            inptr++;
            *outptr = (byte)invalue;
            outptr++;
            *outptr = (byte)(*inptr + invalue * 3 + 2 >> 2);
            outptr++;
            for (var colctr = (uint)(*(int*)((int)compptr + 40) - 2); colctr > 0U; colctr--)
            {
                invalue = *inptr * 3;
                inptr++;
                *outptr = (byte)(invalue + inptr[-2] + 1 >> 2);
                outptr++;
                *outptr = (byte)(invalue + *inptr + 2 >> 2);
                outptr++;
            }

            invalue = *inptr;
            *outptr = (byte)(invalue * 3 + inptr[-1] + 1 >> 2);
            outptr[1] = (byte)invalue;
        }
    }

    /// <summary>
    /// Doubles both ways: each output row mixes its input row 3:1 with the row above (first pass)
    /// or below (second pass), then mixes columns 3:1, for a total weight of 16; bias terms
    /// alternate 8 and 7. Input rows before and after the current one must exist. A flat area of 10
    /// stays 10.
    /// </summary>
    internal static unsafe void h2v2_fancy_upsample(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data,
        byte*** output_data_ptr)
    {
        var output_data = *output_data_ptr;
        var outrow = 0;
        for (var inrow = 0; outrow < *(int*)((int)cinfo + 312); inrow++)
        {
            for (var v = 0; v < 2; v++)
            {
                var inptr0 = input_data[inrow];
                var inptr1 = v == 0 ? input_data[inrow - 1] : input_data[inrow + 1];
                var outptr = output_data[outrow];
                outrow++;
                var thiscolsum = *inptr0 * 3 + *inptr1;
                inptr1++;
                inptr0++;
                var nextcolsum = *inptr0 * 3 + *inptr1;
                inptr1++;
                inptr0++;
                *outptr = (byte)(thiscolsum * 4 + 8 >> 4);
                outptr++;
                *outptr = (byte)(nextcolsum + thiscolsum * 3 + 7 >> 4);
                outptr++;
                var lastcolsum = thiscolsum;
                thiscolsum = nextcolsum;
                for (var colctr = (uint)(*(int*)((int)compptr + 40) - 2); colctr > 0U; colctr--)
                {
                    nextcolsum = *inptr0 * 3 + *inptr1;
                    inptr1++;
                    inptr0++;
                    var weighted = thiscolsum * 3;
                    *outptr = (byte)(lastcolsum + weighted + 8 >> 4);
                    outptr++;
                    *outptr = (byte)(nextcolsum + weighted + 7 >> 4);
                    outptr++;
                    lastcolsum = thiscolsum;
                    thiscolsum = nextcolsum;
                }

                *outptr = (byte)(lastcolsum + thiscolsum * 3 + 8 >> 4);
                outptr[1] = (byte)(thiscolsum * 4 + 7 >> 4);
            }
        }
    }

    /// <summary>
    /// Fills table inx (1024 bytes, 256 ints) at cconvert+8 with startval*fix, startval*fix + fix,
    /// and so on in steps of fix.
    /// </summary>
    internal static unsafe void build_ycc_table(my_jetready_deconverter* cconvert, int inx, int startval, int fix)
    {
        var table = (int*)(inx * 1024 + *(int*)((int)cconvert + 8));
        var value = startval * fix;
        for (var i = 256U; i > 0U; i--)
        {
            *table = value;
            value += fix;
            table++;
        }
    }

    /// <summary>
    /// Grey output needs no conversion, so num_rows rows of the width at cinfo+112 are copied.
    /// </summary>
    internal static unsafe void grayscale_convert(jpeg_decompress_struct* cinfo, byte*** input_buf, uint input_row, byte** output_buf,
        int num_rows)
    {
        jcopy_sample_rows(*input_buf, (int)input_row, output_buf, 0, num_rows,
            (uint)*(int*)((int)cinfo + 112));
    }

    internal static unsafe void start_pass_dcolor(jpeg_decompress_struct* cinfo)
    {
    }

    /// <summary>
    /// Resets the merged upsampler's state at +36 and sets +44 from cinfo+116.
    /// </summary>
    internal static unsafe void start_pass_merged_upsample(jpeg_decompress_struct* cinfo)
    {
        var upsample = *(int*)((int)cinfo + 452);
        *(int*)(upsample + 36) = 0;
        *(int*)(upsample + 44) = *(int*)((int)cinfo + 116);
    }

    /// <summary>
    /// Boxes are 32 bytes: six int bounds, the volume at +24 and the colour count at +28. Returns
    /// the box with the most colours among those with positive volume, or null if none has volume.
    /// </summary>
    internal static unsafe box* find_biggest_color_pop(box* boxlist, int numboxes)
    {
        box* which = null;
        var maxc = 0;
        var p = (byte*)boxlist;
        for (var i = numboxes; i > 0; i--, p += 32)
        {
            var colorcount = *(int*)(p + 28);
            if (colorcount > maxc && 0 < *(int*)(p + 24))
            {
                which = (box*)p;
                maxc = colorcount;
            }
        }

        return which;
    }

    /// <summary>
    /// Returns the box with the largest volume, or null when all volumes are 0.
    /// </summary>
    internal static unsafe box* find_biggest_volume(box* boxlist, int numboxes)
    {
        box* which = null;
        var maxv = 0;
        var p = (byte*)boxlist;
        for (var i = numboxes; i > 0; i--, p += 32)
        {
            var volume = *(int*)(p + 24);
            if (volume > maxv)
            {
                which = (box*)p;
                maxv = volume;
            }
        }

        return which;
    }

    /// <summary>
    /// Splits boxes until there are desired_colors or nothing can be split. Splits are appended
    /// after the existing boxes, so boxlist must hold desired_colors entries.
    /// </summary>
    internal static unsafe int median_cut(jpeg_decompress_struct* cinfo, box* boxlist, int numboxes, int desired_colors)
    {
        if (numboxes < desired_colors)
        {
            // While the box count is at most half the target, the most populous box is split;
            // after that the largest volume.
            var counter = numboxes << 1;
            var b2 = (byte*)boxlist + numboxes * 32;
            do
            {
                byte* b1;
                if (counter <= desired_colors)
                    b1 = (byte*)find_biggest_color_pop(boxlist, numboxes);
                else
                    b1 = (byte*)find_biggest_volume(boxlist, numboxes);

                if (b1 == null) break;

                *(int*)b2 = *(int*)b1;
                *(int*)(b2 + 4) = *(int*)(b1 + 4);
                *(int*)(b2 + 8) = *(int*)(b1 + 8);
                *(int*)(b2 + 12) = *(int*)(b1 + 12);
                *(int*)(b2 + 16) = *(int*)(b1 + 16);
                *(int*)(b2 + 20) = *(int*)(b1 + 20);
                var c0min = *(int*)b1;
                var c0max = *(int*)(b1 + 4);
                var c1min = *(int*)(b1 + 8);
                var c1max = *(int*)(b1 + 12);
                var c2min = *(int*)(b1 + 16);
                var c2max = *(int*)(b1 + 20);
                // Axis lengths are weighted 16, 12 and 8 before comparison; axis 0 wins only when
                // strictly longer than axis 1, and axis 2 only when strictly longer than both.
                var c0 = (c0max - c0min) * 16;
                var c2 = c2max - c2min << 3;
                var cmax = (c1max - c1min) * 12;
                var n = 1;
                if (c0 > cmax)
                {
                    cmax = c0;
                    n = 0;
                }

                if (c2 > cmax) n = 2;

                int lb;
                // The split is at the midpoint: range 0..7 leaves 0..3 in the old box and 4..7 in
                // the new one, and both then have their bounds and counts recomputed.
                switch (n)
                {
                    case 0:
                        lb = (c0min + c0max) / 2;
                        *(int*)(b1 + 4) = lb;
                        *(int*)b2 = lb + 1;
                        break;
                    case 1:
                        lb = (c1min + c1max) / 2;
                        *(int*)(b1 + 12) = lb;
                        *(int*)(b2 + 8) = lb + 1;
                        break;
                    default:
                        lb = (c2min + c2max) / 2;
                        *(int*)(b1 + 20) = lb;
                        *(int*)(b2 + 16) = lb + 1;
                        break;
                }

                UpdateBox(cinfo, (box*)b1);
                UpdateBox(cinfo, (box*)b2);
                numboxes++;
                counter += 2;
                b2 += 32;
            } while (numboxes < desired_colors);
        }

        return numboxes;
    }

    /// <summary>
    /// Copies the colour count from the quantizer into cinfo+136, selects the colours and sets the
    /// quantizer flag at +28.
    /// </summary>
    internal static unsafe void finish_pass1(jpeg_decompress_struct* cinfo)
    {
        var cquantize = *(int*)((int)cinfo + 460);
        *(int*)((int)cinfo + 136) = *(int*)(cquantize + 16);
        SelectColors(cinfo, *(int*)(cquantize + 20));
        *(int*)(cquantize + 28) = 1;
    }

    internal static unsafe void finish_pass2(jpeg_decompress_struct* cinfo)
    {
    }

    /// <summary>
    /// Maps step j of maxj to 0..255 with rounding: j 1 of 4 gives 64.
    /// </summary>
    internal static unsafe int output_value(jpeg_decompress_struct* cinfo, int ci, int j, int maxj)
    {
        return (j * 255 + maxj / 2) / maxj;
    }

    /// <summary>
    /// Input boundary halfway between steps j and j+1: j 1 of 4 gives 96.
    /// </summary>
    internal static unsafe int largest_input_value(jpeg_decompress_struct* cinfo, int ci, int j, int maxj)
    {
        return (maxj + j * 510 + 255) / (maxj << 1);
    }

    /// <summary>
    /// Components with the same colour count share one dither table; a new table is made only when
    /// no earlier component has that count.
    /// </summary>
    internal static unsafe void create_odither_tables(jpeg_decompress_struct* cinfo)
    {
        var cquantize = *(int*)((int)cinfo + 460);
        for (var i = 0; i < *(int*)((int)cinfo + 120); i++)
        {
            var nci = *(int*)(cquantize + 32 + i * 4);
            var odither = 0;
            for (var j = 0; j < i; j++)
            {
                if (nci == *(int*)(cquantize + 32 + j * 4))
                {
                    odither = *(int*)(cquantize + 52 + j * 4);
                    break;
                }
            }

            if (odither == 0) odither = (int)MakeOrderedDitherArray(cinfo, nci);

            *(int*)(cquantize + 52 + i * 4) = odither;
        }
    }

    internal static unsafe void finish_pass_1_quant(jpeg_decompress_struct* cinfo)
    {
    }

    /// <summary>
    /// Clears the state at cinfo+216, +144 and +416 and the marker reader's fields so the next read
    /// starts fresh.
    /// </summary>
    internal static unsafe void reset_marker_reader(jpeg_decompress_struct* cinfo)
    {
        var marker = *(int*)((int)cinfo + 440);
        *(int*)((int)cinfo + 216) = 0;
        *(int*)((int)cinfo + 144) = 0;
        *(int*)((int)cinfo + 416) = 0;
        *(int*)(marker + 12) = 0;
        *(int*)(marker + 16) = 0;
        *(int*)(marker + 24) = 0;
        *(int*)(marker + 164) = 0;
    }

    /// <summary>
    /// Allocates every virtual array not yet realised, sample arrays from the list at mem+68 and
    /// block arrays from mem+72 at 128 bytes per block. If the memory available covers every array
    /// in full, all rows stay in memory. Otherwise each array holds some number of access units of
    /// rows and larger ones get a backing store.
    /// </summary>
    internal static unsafe void realize_virt_arrays(jpeg_common_struct* cinfo)
    {
        var mem = *(int*)((int)cinfo + 4);
        var space_per_minheight = 0;
        var maximum_space = 0;
        for (var sptr = *(int*)(mem + 68); sptr != 0; sptr = *(int*)(sptr + 44))
        {
            if (0 == *(int*)sptr)
            {
                var samplesperrow = *(int*)(sptr + 8);
                space_per_minheight = *(int*)(sptr + 12) * samplesperrow + space_per_minheight;
                maximum_space = *(int*)(sptr + 4) * samplesperrow + maximum_space;
            }
        }

        for (var bptr = *(int*)(mem + 72); bptr != 0; bptr = *(int*)(bptr + 44))
        {
            if (0 == *(int*)bptr)
            {
                var blocksperrow = *(int*)(bptr + 8);
                space_per_minheight = *(int*)(bptr + 12) * blocksperrow * 128 + space_per_minheight;
                maximum_space = *(int*)(bptr + 4) * blocksperrow * 128 + maximum_space;
            }
        }

        // Nothing to allocate when there are no unrealised arrays.
        if (space_per_minheight <= 0) return;

        var avail_mem = jpeg_mem_available(cinfo, space_per_minheight, maximum_space, *(int*)(mem + 76));
        int max_minheights;
        // With 10000 bytes available and 3000 needed per access unit, three units fit; an array of
        // 100 rows accessed 16 at a time needs 7, so it holds 48 rows in memory and the rest in a
        // backing store.
        if (avail_mem >= maximum_space)
        {
            max_minheights = 1000000000;
        }
        else
        {
            max_minheights = avail_mem / space_per_minheight;
            if (max_minheights <= 0) max_minheights = 1;
        }

        for (var sptr = *(int*)(mem + 68); sptr != 0; sptr = *(int*)(sptr + 44))
        {
            if (0 == *(int*)sptr)
            {
                var rows = (uint)*(int*)(sptr + 4);
                var maxaccess = (uint)*(int*)(sptr + 12);
                // (rows-1)/maxaccess+1 is the number of access units needed to hold every row.
                if ((int)((rows - 1U) / maxaccess + 1U) <= max_minheights)
                {
                    *(int*)(sptr + 16) = (int)rows;
                }
                else
                {
                    *(int*)(sptr + 16) = (int)maxaccess * max_minheights;
                    jpeg_open_backing_store(cinfo, (backing_store_struct*)(sptr + 48), *(int*)(sptr + 8) * (int)rows);
                    *(int*)(sptr + 40) = 1;
                }

                *(int*)sptr = (int)AllocSarray(cinfo, 1, (uint)*(int*)(sptr + 8), (uint)*(int*)(sptr + 16));
                *(int*)(sptr + 20) = *(int*)(mem + 80);
                *(int*)(sptr + 24) = 0;
                *(int*)(sptr + 28) = 0;
                *(int*)(sptr + 36) = 0;
            }
        }

        for (var bptr = *(int*)(mem + 72); bptr != 0; bptr = *(int*)(bptr + 44))
        {
            if (0 == *(int*)bptr)
            {
                var rows = (uint)*(int*)(bptr + 4);
                var maxaccess = (uint)*(int*)(bptr + 12);
                if ((int)((rows - 1U) / maxaccess + 1U) <= max_minheights)
                {
                    *(int*)(bptr + 16) = (int)rows;
                }
                else
                {
                    *(int*)(bptr + 16) = (int)maxaccess * max_minheights;
                    jpeg_open_backing_store(cinfo, (backing_store_struct*)(bptr + 48),
                        *(int*)(bptr + 8) * (int)rows * 128);
                    *(int*)(bptr + 40) = 1;
                }

                *(int*)bptr = (int)AllocBarray(cinfo, 1, (uint)*(int*)(bptr + 8), (uint)*(int*)(bptr + 16));
                *(int*)(bptr + 20) = *(int*)(mem + 80);
                *(int*)(bptr + 24) = 0;
                *(int*)(bptr + 28) = 0;
                *(int*)(bptr + 36) = 0;
            }
        }
    }

    /// <summary>
    /// Frees pool 1 and then pool 0, then the 84-byte manager block, clearing the pointer before
    /// the memory-system teardown.
    /// </summary>
    internal static unsafe void self_destruct(jpeg_common_struct* cinfo)
    {
        var pool = 1;
        do
        {
            FreePool(cinfo, pool);
            pool--;
        } while (0 <= pool);

        jpeg_free_small(cinfo, (void*)*(int*)((int)cinfo + 4), 84U);
        *(int*)((int)cinfo + 4) = 0;
        jpeg_mem_term(cinfo);
    }

    /// <summary>
    /// Small and large requests both use malloc and free; the size argument plays no part in
    /// freeing.
    /// </summary>
    internal static unsafe void* jpeg_get_small(jpeg_common_struct* cinfo, uint sizeofobject)
    {
        return malloc(sizeofobject);
    }

    internal static unsafe void jpeg_free_small(jpeg_common_struct* cinfo, void* @object, uint sizeofobject)
    {
        free(@object);
    }

    internal static unsafe void* jpeg_get_large(jpeg_common_struct* cinfo, uint sizeofobject)
    {
        return malloc(sizeofobject);
    }

    internal static unsafe void jpeg_free_large(jpeg_common_struct* cinfo, void* @object, uint sizeofobject)
    {
        free(@object);
    }

    /// <summary>
    /// The backing file pointer is held at +12 of the info.
    /// </summary>
    internal static unsafe void close_backing_store(jpeg_common_struct* cinfo, backing_store_struct* info)
    {
        fclose((_iobuf*)*(int*)((int)info + 12));
    }

    /// <summary>
    /// Always reports 1000000.
    /// </summary>
    internal static unsafe int jpeg_mem_init(jpeg_common_struct* cinfo)
    {
        return 1000000;
    }

    internal static unsafe void jpeg_mem_term(jpeg_common_struct* cinfo)
    {
    }

    /// <summary>
    /// Accepts every colour type except 4.
    /// </summary>
    internal static int jpgwCanWrite(int ctype)
    {
        if (4 == ctype)
            return 0;

        return 1;
    }

    internal static unsafe int jpgwGetResolution(int ctype, imgWritePageInfoR* pInfo, int* rxdpi, int* rydpi)
    {
        return 1;
    }

    /// <summary>
    /// Ends the shared package; the context argument plays no part.
    /// </summary>
    internal static unsafe void xpswEndDoc(void* pContext)
    {
        xpswEndPackage(xpswPackage);
    }

    /// <summary>
    /// Releases the package and clears it so a second close does nothing.
    /// </summary>
    internal static unsafe void xpswClose(void* pContext)
    {
        if (xpswPackage != null)
        {
            xpswQuit(xpswPackage);
            xpswPackage = null;
        }
    }

    /// <summary>
    /// Copies the message, terminator included, into the memory at p; always returns 0.
    /// </summary>
    internal static unsafe int xpswSetError(void* p, sbyte* pmsg)
    {
        if (p != null && pmsg != null && 0 != *pmsg)
        {
            var dst = (sbyte*)p;
            var src = pmsg;
            sbyte c;
            do
            {
                c = *src;
                *dst = c;
                src++;
                dst++;
            } while (0 != c);
        }

        return 0;
    }

    /// <summary>
    /// Returns false only when __native_dllmain_reason is 0 or 1 and __native_vcclrit_reason is
    /// still uint.MaxValue; uint.MaxValue in __native_dllmain_reason returns true at once.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool isSafeForManagedCode()
    {
        if (__native_dllmain_reason == uint.MaxValue) return true;

        if (__native_vcclrit_reason != uint.MaxValue) return true;

        return __native_dllmain_reason != 1U && __native_dllmain_reason != 0U;
    }

    /// <summary>
    /// Callback that does nothing but return 0.
    /// </summary>
    internal static unsafe int domainCallbackNoop(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True while per-process start-up is needed and not yet done, or native start-up is needed,
    /// not done and its startup state is still 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool needsInitialization()
    {
        return (hasPerProcess() && !defaultInitializedPerProcess) ||
               (hasNative() && !defaultInitializedNative && (int)__native_startup_state == 0);
    }

    internal static void resetDomainInitialized()
    {
        domainInitialized = 0;
    }

    internal static void resetDomainUninitialized()
    {
        domainUninitialized = 0;
    }

    internal static void resetIsDefaultDomain()
    {
        isDefaultDomain = false;
    }

    internal static void resetInitializedPerProcess()
    {
        initializedPerProcess = 0;
    }

    internal static void resetInitializedNative()
    {
        initializedNative = 0;
    }

    internal static void resetInitializedPerAppDomain()
    {
        initializedPerAppDomain = 0;
    }

    internal static void resetInitializedVtables()
    {
        initializedVtables = 0;
    }

    /// <summary>
    /// Sets the failure message first so an exception from the initialization that follows reports
    /// this stage.
    /// </summary>
    internal static unsafe void initializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* a)
    {
        gcrootAssign((GcrootString*)a, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        defaultDomainInitialize();
    }

    /// <summary>
    /// Sets the stage message, then registers domainUnload with the unload hook.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void initializeUninitializer(CrtImplementationDetails.LanguageSupport* a)
    {
        gcrootAssign((GcrootString*)a, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new EventHandler(domainUnload));
    }

    internal static void callAppExit()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the exit callbacks and clears the default-initialization flags; only when native
    /// start-up began from the type initializer are _cexit called and the startup state and flag
    /// reset. Always returns 0.
    /// </summary>
    internal static unsafe int processExit(void* cookie)
    {
        _exit_callback();
        defaultInitializedPerProcess = false;
        if (initializedNativeFromCctor)
        {
            _cexit();
            __native_startup_state = (__enative_startup_state)0;
            initializedNativeFromCctor = false;
        }

        defaultInitializedNative = false;
        return 0;
    }

    /// <summary>
    /// Runs at most once per domain through the exchange on domainUninitialized; the domain that
    /// brings domainCount to 0 also uninitializes the default domain after the exit callbacks.
    /// </summary>
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void domainUnload(object source, EventArgs arguments)
    {
        if (0 != domainInitialized && 0 == Interlocked.Exchange(ref domainUninitialized, 1))
        {
            var last = 0 == Interlocked.Decrement(ref domainCount);
            _app_exit_callback();
            if (last) defaultDomainUninitialize();
        }
    }

    /// <summary>
    /// Undoes the count taken by initialize; an exception while undoing is raised as a nested load
    /// exception carrying both errors.
    /// </summary>
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void cleanup(CrtImplementationDetails.LanguageSupport* a, Exception innerException)
    {
        try
        {
            var last = 0 == Interlocked.Decrement(ref domainCount);
            callAppExit();
            if (last) defaultDomainUninitialize();
        }
        catch (Exception innerException2)
        {
            ThrowNestedModuleLoadException(innerException, innerException2);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Counts the domain inside a finally block of a constrained region so that the increment and
    /// the flag saying it happened can't be separated. On any failure the count is undone only if
    /// it was taken, and a load exception is thrown with whatever stage message the root holds at
    /// that moment.
    /// </summary>
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void initialize(CrtImplementationDetails.LanguageSupport* a)
    {
        var counted = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            gcrootAssign((GcrootString*)a, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref domainCount);
                counted = true;
            }

            initializeModule(a);
        }
        catch (Exception innerException)
        {
            if (counted) cleanup(a, innerException);

            ThrowModuleLoadException(gcrootGet((GcrootString*)a), innerException);
        }
        catch
        {
            if (counted) cleanup(a, null);

            ThrowModuleLoadException(gcrootGet((GcrootString*)a), (Exception)null);
        }
    }

    /// <summary>
    /// The LanguageSupport block starts with the string root, so it is set up and released through
    /// the root helpers.
    /// </summary>
    internal static unsafe CrtImplementationDetails.LanguageSupport* languageSupportInit(
        CrtImplementationDetails.LanguageSupport* a)
    {
        gcrootInit((GcrootString*)a);
        return a;
    }

    internal static unsafe void languageSupportDispose(CrtImplementationDetails.LanguageSupport* a)
    {
        gcrootDispose((GcrootString*)a);
    }

    /// <summary>
    /// Stores a new GCHandle with a null target as a raw pointer in the first pointer-sized slot;
    /// gcrootDispose must free it.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe GcrootString* gcrootInit(GcrootString* a)
    {
        var address = (IntPtr)GCHandle.Alloc(null);
        *(void**)a = address.ToPointer();
        return a;
    }

    /// <summary>
    /// Frees the handle and nulls the slot, so the root can't be used again afterwards.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void gcrootDispose(GcrootString* a)
    {
        var value = new IntPtr(*(void**)a);
        var handle = (GCHandle)value;
        handle.Free();
        *(void**)a = null;
    }

    /// <summary>
    /// Replaces the target string while keeping the same handle; gcrootGet reads it back.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe GcrootString* gcrootAssign(GcrootString* a, string t)
    {
        var value = new IntPtr(*(void**)a);
        var handle = (GCHandle)value;
        handle.Target = t;
        return a;
    }

    internal static unsafe string gcrootGet(GcrootString* a)
    {
        var value = new IntPtr(*(void**)a);
        var handle = (GCHandle)value;
        return (string)handle.Target;
    }

    /// <summary>
    /// Returns the cookie as a boxed GCHandle, or null when no cookie pointer is held.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe ValueType moduleCookieHandle()
    {
        if (null != moduleCookie)
        {
            var value = new IntPtr(moduleCookie);
            return (ValueType)GCHandle.FromIntPtr(value);
        }

        return null;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool hasModuleCookie()
    {
        return getModuleCookieObject() != null;
    }

    /// <summary>
    /// The first call creates the cookie object and resets the count, so after one call the count
    /// is 1 and each later call adds 1.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void addModuleCookie()
    {
        if (!hasModuleCookie())
        {
            var o = new object();
            moduleCookie = null;
            setModuleCookieObject(o);
            moduleCookieCount = 0;
        }

        moduleCookieCount = moduleCookieCount + 1;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ensureModuleCookie()
    {
        addModuleCookie();
        return hasModuleCookie();
    }

    /// <summary>
    /// The cookie object is cleared only when the count returns to exactly 0.
    /// </summary>
    [DebuggerStepThrough]
    internal static void releaseModuleCookie()
    {
        moduleCookieCount = moduleCookieCount - 1;
        if (0 == moduleCookieCount) clearModuleCookieObject();
    }

    /// <summary>
    /// Creates an empty process exit list of 32 entries in 128 bytes, begin equal to end, with the
    /// pointer stored encoded; returns 0 without a list when the cookie can't be set up.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        var result = 0;
        if (ensureModuleCookie())
        {
            var intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32U;
            result = 1;
        }

        return result;
    }

    /// <summary>
    /// Same setup for the per-domain list, but returns 1 even when no cookie is available.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        if (ensureModuleCookie())
        {
            var intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32U;
        }

        return 1;
    }

    /// <summary>
    /// Handle of the module that holds ThisModule.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle getModuleHandle()
    {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Takes the pointer value as a metadata method token, resolves it in this module and returns
    /// the method's native entry point.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> resolveFunction(delegate*<void*> methodToken)
    {
        var moduleHandle = getModuleHandle();
        var runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
        var functionPointer = runtimeMethodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
