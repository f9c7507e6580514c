/*
 * Declares native entry points from Windows system libraries and the C runtime as static externs,
 * and builds small helpers on them for string and path scanning, digit and date parsing,
 * escape-sequence classification, an in-memory dialog template, a status dialog, a byte pipe and
 * module start-up and shutdown. Many helpers treat a record passed by pointer as raw bytes at
 * fixed offsets, for example storeBuffR with buffer, capacity and used size at 0, 4 and 8. Several
 * helpers share the structure at abq, reading and writing its counters and result code at fixed
 * offsets. Start-up goes through initialize, which counts the domain and then calls
 * initializeModule, with cleanup undoing the count on failure; teardown goes through domainUnload
 * or uninitializeDefaultDomain. The dialog template helpers are used in the order inmemdlgOpen,
 * the add calls, inmemdlgGetHandle, then inmemdlgDispose, with lockTemplate and unlockTemplate
 * keeping the GlobalLock state in the record.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

unsafe internal partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address, so native code holding a
    /// pointer to one keeps seeing the live value. domainUnload sets this flag through
    /// Interlocked.Exchange, so only the first unload call for a domain runs its exit callbacks;
    /// resetAppDomainUninitialized puts it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int appDomainUninitialized;
    
    /// <summary>
    /// Progress state that resetVtablesProgress returns to its default value; nothing else in this
    /// class reads or writes it.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State vtablesProgress;
    
    /// <summary>
    /// domainUnload does nothing while this is 0, so a domain that never finished initialising
    /// skips the exit callbacks and the domain count decrement; resetAppDomainInitialized clears
    /// it.
    /// </summary>
    [FixedAddressValueType]
    internal static int appDomainInitialized;
    
    /// <summary>
    /// Cleared by resetIsDefaultDomain; no method in this class sets it to true.
    /// </summary>
    [FixedAddressValueType]
    internal static bool isDefaultDomain;
    
    /// <summary>
    /// The three progress states below are each returned to their default by a matching reset
    /// helper, so a later initialisation starts from the default state.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State nativeProgress;
    
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State perProcessProgress;
    
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State nativeFromCctorProgress;
    
    /// <summary>
    /// Capacity of the per-domain exit list in entries. _initatexit_app_domain sets it to 32 for a
    /// 128-byte block, which gives four bytes per entry, the size of a pointer in a 32-bit process.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    
    /// <summary>
    /// Start of the per-domain exit list, kept in the form _encode_pointer returns, so it has to go
    /// through _decode_pointer before being used as an address.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;
    
    /// <summary>
    /// End of the per-domain exit list, also encoded. _initatexit_app_domain sets it equal to the
    /// start, which marks the list as empty.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;
    
    /// <summary>
    /// getLockHandle turns this value into a GCHandle when it is not null. addLockRef sets it back
    /// to null whenever it has to create a new cookie object.
    /// </summary>
    [FixedAddressValueType]
    internal static void* lockHandle;
    
    /// <summary>
    /// Count of addLockRef calls not yet matched by releaseLockRef. addLockRef resets it to 0
    /// before counting when no cookie exists, so the first call leaves it at 1.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

/// <summary>
/// Unmanaged with no DllImport means the body lives as native code inside this image, not in
/// another library. PreserveSig keeps the native return value as it is.
/// </summary>
[MethodImplAttribute((MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig))]
[SuppressUnmanagedCodeSecurityAttribute()]
public static extern uint _WinMainCRTStartup();

/// <summary>
/// SetLastError=true makes the marshaller save the thread's last Win32 error after the call, for
/// Marshal.GetLastWin32Error. MoveTo calls this with a null last argument, so the previous position
/// is not returned.
/// </summary>
[DllImportAttribute("gdi32.dll", EntryPoint="MoveToEx", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int MoveToEx(HDC__ * p0, int p1, int p2, tagPOINT * p3);

[DllImportAttribute("gdi32.dll", EntryPoint="LineTo", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int LineTo(HDC__ * p0, int p1, int p2);

/// <summary>
/// An ANSI entry point, so the text is a byte string passed as an sbyte pointer, and p2 is its
/// length in bytes.
/// </summary>
[DllImportAttribute("user32.dll", EntryPoint="DrawTextA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int DrawTextA(HDC__ * p0, sbyte * p1, int p2, tagRECT * p3, uint p4);

[DllImportAttribute("gdi32.dll", EntryPoint="CreateFontIndirectA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern HFONT__ * CreateFontIndirectA(tagLOGFONTA * p0);

[DllImportAttribute("gdi32.dll", EntryPoint="DeleteObject", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int DeleteObject(void * p0);

[DllImportAttribute("gdi32.dll", EntryPoint="SelectObject", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void * SelectObject(HDC__ * p0, void * p1);

[DllImportAttribute("user32.dll", EntryPoint="OffsetRect", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int OffsetRect(tagRECT * p0, int p1, int p2);

[DllImportAttribute("user32.dll", EntryPoint="SetRect", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int SetRect(tagRECT * p0, int p1, int p2, int p3, int p4);

[DllImportAttribute("gdi32.dll", EntryPoint="SetMapMode", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int SetMapMode(HDC__ * p0, int p1);

[DllImportAttribute("gdi32.dll", EntryPoint="Rectangle", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int Rectangle(HDC__ * p0, int p1, int p2, int p3, int p4);

[DllImportAttribute("gdi32.dll", EntryPoint="GetTextAlign", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint GetTextAlign(HDC__ * p0);

[DllImportAttribute("gdi32.dll", EntryPoint="SetTextAlign", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint SetTextAlign(HDC__ * p0, uint p1);

[DllImportAttribute("gdi32.dll", EntryPoint="GetStockObject", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void * GetStockObject(int p0);

[DllImportAttribute("gdi32.dll", EntryPoint="ExtTextOutA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int ExtTextOutA(HDC__ * p0, int p1, int p2, uint p3, tagRECT * p4, sbyte * p5, uint p6, int * p7);

/// <summary>
/// C runtime functions are declared Cdecl, where the caller pops the arguments, while the Windows
/// API functions here are declared StdCall; a wrong convention would unbalance the stack on each
/// call.
/// </summary>
[DllImportAttribute("msvcrt.dll", EntryPoint="atoi", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int atoi(sbyte * p0);

/// <summary>
/// The C runtime strchr, bound under the name ali; the strchr helper below forwards to it so
/// callers can use the standard name.
/// </summary>
[DllImportAttribute("msvcrt.dll", EntryPoint="strchr", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern sbyte * ali(sbyte * p0, int p1);

/// <summary>
/// Returns a search handle or -1 and fills p1 with the first match. ffirst passes a pointer 8 bytes
/// into its record as p1 and compares the handle with -1.
/// </summary>
[DllImportAttribute("msvcrt.dll", EntryPoint="_findfirst64i32", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int _findfirst64i32(sbyte * p0, _finddata64i32_t * p1);

[DllImportAttribute("msvcrt.dll", EntryPoint="_findclose", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int _findclose(int p0);

/// <summary>
/// Takes the handle that _findfirst64i32 returned; fnext reads it from offset 0 of its record and
/// returns this call's result unchanged.
/// </summary>
[DllImportAttribute("msvcrt.dll", EntryPoint="_findnext64i32", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int _findnext64i32(int p0, _finddata64i32_t * p1);

[DllImportAttribute("kernel32.dll", EntryPoint="lstrcpyA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern sbyte * lstrcpyA(sbyte * p0, sbyte * p1);

[DllImportAttribute("msvcrt.dll", EntryPoint="fclose", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int fclose(_iobuf * p0);

/// <summary>
/// The C runtime strrchr, bound under the name alj. The strrchr helper and appDataFolder call it to
/// find the last backslash in a path.
/// </summary>
[DllImportAttribute("msvcrt.dll", EntryPoint="strrchr", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern sbyte * alj(sbyte * p0, int p1);

[DllImportAttribute("kernel32.dll", EntryPoint="GetLocalTime", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void GetLocalTime(_SYSTEMTIME * p0);

[DllImportAttribute("kernel32.dll", EntryPoint="GetPrivateProfileStringA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint GetPrivateProfileStringA(sbyte * p0, sbyte * p1, sbyte * p2, sbyte * p3, uint p4, sbyte * p5);

[DllImportAttribute("kernel32.dll", EntryPoint="lstrcmpiA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int lstrcmpiA(sbyte * p0, sbyte * p1);

[DllImportAttribute("kernel32.dll", EntryPoint="lstrcatA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern sbyte * lstrcatA(sbyte * p0, sbyte * p1);

[DllImportAttribute("msvcrt.dll", EntryPoint="fopen", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern _iobuf * fopen(sbyte * p0, sbyte * p1);

[DllImportAttribute("user32.dll", EntryPoint="MessageBoxA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int MessageBoxA(HWND__ * p0, sbyte * p1, sbyte * p2, uint p3);

[DllImportAttribute("kernel32.dll", EntryPoint="GetPrivateProfileIntA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint GetPrivateProfileIntA(sbyte * p0, sbyte * p1, int p2, sbyte * p3);

[DllImportAttribute("msvcrt.dll", EntryPoint="fread", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint fread(void * p0, uint p1, uint p2, _iobuf * p3);

/// <summary>
/// storeBuffInit takes its buffer from this malloc, and storeBuffFree and wincmd_to_argcv_dispose
/// return memory through the free below, so both calls go to the same runtime heap.
/// </summary>
[DllImportAttribute("msvcrt.dll", EntryPoint="malloc", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void * malloc(uint p0);

[DllImportAttribute("msvcrt.dll", EntryPoint="free", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void free(void * p0);

[DllImportAttribute("kernel32.dll", EntryPoint="GetModuleFileNameA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint GetModuleFileNameA(HINSTANCE__ * p0, sbyte * p1, uint p2);

/// <summary>
/// The library handle kept in hPtViewer is released with FreeLibrary by UnlinkFromPtViewer.
/// </summary>
[DllImportAttribute("kernel32.dll", EntryPoint="LoadLibraryA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern HINSTANCE__ * LoadLibraryA(sbyte * p0);

[DllImportAttribute("kernel32.dll", EntryPoint="FreeLibrary", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int FreeLibrary(HINSTANCE__ * p0);

[DllImportAttribute("advapi32.dll", EntryPoint="RegCloseKey", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int RegCloseKey(HKEY__ * p0);

[DllImportAttribute("kernel32.dll", EntryPoint="GlobalFree", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void * GlobalFree(void * p0);

[DllImportAttribute("advapi32.dll", EntryPoint="RegOpenKeyExA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int RegOpenKeyExA(HKEY__ * p0, sbyte * p1, uint p2, uint p3, HKEY__ ** p4);

[DllImportAttribute("advapi32.dll", EntryPoint="RegCreateKeyExA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int RegCreateKeyExA(HKEY__ * p0, sbyte * p1, uint p2, sbyte * p3, uint p4, uint p5, _SECURITY_ATTRIBUTES * p6, HKEY__ ** p7, uint * p8);

/// <summary>
/// inmemdlgOpen calls this twice, once for the 20-byte privR record and once for the template
/// buffer. reserveTemplate later resizes the buffer with GlobalReAlloc.
/// </summary>
[DllImportAttribute("kernel32.dll", EntryPoint="GlobalAlloc", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void *GlobalAlloc(uint p0, uint p1);

[DllImportAttribute("advapi32.dll", EntryPoint="RegQueryValueExA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int RegQueryValueExA(HKEY__ * p0, sbyte * p1, uint * p2, uint * p3, byte * p4, uint * p5);

[DllImportAttribute("advapi32.dll", EntryPoint="RegSetValueExA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int RegSetValueExA(HKEY__ * p0, sbyte * p1, uint p2, uint p3, byte * p4, uint p5);

[DllImportAttribute("kernel32.dll", EntryPoint="lstrlenA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int lstrlenA(sbyte * p0);

[DllImportAttribute("winspool.drv", EntryPoint="EnumPrintersA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int EnumPrintersA(uint p0, sbyte * p1, uint p2, byte * p3, uint p4, uint * p5, uint * p6);

/// <summary>
/// Ends the process through the C runtime, which runs the runtime's exit processing first.
/// </summary>
[DllImportAttribute("msvcrt.dll", EntryPoint="exit", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void exit(int p0);

[DllImportAttribute("gdi32.dll", EntryPoint="SetWindowOrgEx", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int SetWindowOrgEx(HDC__ * p0, int p1, int p2, tagPOINT * p3);

[DllImportAttribute("gdi32.dll", EntryPoint="EndPage", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int EndPage(HDC__ * p0);

[DllImportAttribute("kernel32.dll", EntryPoint="WinExec", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint WinExec(sbyte * p0, uint p1);

[DllImportAttribute("msvcrt.dll", EntryPoint="fseek", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int fseek(_iobuf * p0, int p1, int p2);

[DllImportAttribute("gdi32.dll", EntryPoint="SetViewportOrgEx", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int SetViewportOrgEx(HDC__ * p0, int p1, int p2, tagPOINT * p3);

[DllImportAttribute("msvcrt.dll", EntryPoint="ftell", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int ftell(_iobuf * p0);

[DllImportAttribute("gdi32.dll", EntryPoint="SetWindowExtEx", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int SetWindowExtEx(HDC__ * p0, int p1, int p2, tagSIZE * p3);

[DllImportAttribute("kernel32.dll", EntryPoint="GetProfileStringA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint GetProfileStringA(sbyte * p0, sbyte * p1, sbyte * p2, sbyte * p3, uint p4);

[DllImportAttribute("gdi32.dll", EntryPoint="StartPage", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int StartPage(HDC__ * p0);

[DllImportAttribute("gdi32.dll", EntryPoint="DeleteDC", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int DeleteDC(HDC__ * p0);

[DllImportAttribute("gdi32.dll", EntryPoint="GetDeviceCaps", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int GetDeviceCaps(HDC__ * p0, int p1);

[DllImportAttribute("msvcrt.dll", EntryPoint="isdigit", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int isdigit(int p0);

[DllImportAttribute("gdi32.dll", EntryPoint="CreateDCA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern HDC__ * CreateDCA(sbyte * p0, sbyte * p1, sbyte * p2, _devicemodeA * p3);

[DllImportAttribute("kernel32.dll", EntryPoint="GetLastError", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint GetLastError();

[DllImportAttribute("gdi32.dll", EntryPoint="SetBkMode", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int SetBkMode(HDC__ * p0, int p1);

[DllImportAttribute("msvcrt.dll", EntryPoint="strtok", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern sbyte * strtok(sbyte * p0, sbyte * p1);

[DllImportAttribute("msvcrt.dll", EntryPoint="fgets", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern sbyte * fgets(sbyte * p0, int p1, _iobuf * p2);

[DllImportAttribute("kernel32.dll", EntryPoint="MulDiv", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int MulDiv(int p0, int p1, int p2);

[DllImportAttribute("gdi32.dll", EntryPoint="StartDocA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int StartDocA(HDC__ * p0, _DOCINFOA * p1);

[DllImportAttribute("msvcrt.dll", EntryPoint="remove", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int remove(sbyte * p0);

[DllImportAttribute("winspool.drv", EntryPoint="OpenPrinterA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int OpenPrinterA(sbyte * p0, void ** p1, _PRINTER_DEFAULTSA * p2);

[DllImportAttribute("winspool.drv", EntryPoint="ClosePrinter", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int ClosePrinter(void * p0);

[DllImportAttribute("msvcrt.dll", EntryPoint="strstr", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern sbyte * strstr(sbyte * p0, sbyte * p1);

[DllImportAttribute("winspool.drv", EntryPoint="DocumentPropertiesA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int DocumentPropertiesA(HWND__ * p0, void * p1, sbyte * p2, _devicemodeA * p3, _devicemodeA * p4, uint p5);

[DllImportAttribute("gdi32.dll", EntryPoint="Escape", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int Escape(HDC__ * p0, int p1, int p2, sbyte * p3, void * p4);

[DllImportAttribute("gdi32.dll", EntryPoint="SetViewportExtEx", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int SetViewportExtEx(HDC__ * p0, int p1, int p2, tagSIZE * p3);

[DllImportAttribute("gdi32.dll", EntryPoint="EndDoc", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int EndDoc(HDC__ * p0);

[DllImportAttribute("msvcrt.dll", EntryPoint="_stricmp", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int _stricmp(sbyte * p0, sbyte * p1);

[DllImportAttribute("gdi32.dll", EntryPoint="TextOutA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int TextOutA(HDC__ * p0, int p1, int p2, sbyte * p3, int p4);

[DllImportAttribute("kernel32.dll", EntryPoint="WritePrivateProfileStringA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int WritePrivateProfileStringA(sbyte * p0, sbyte * p1, sbyte * p2, sbyte * p3);

[DllImportAttribute("user32.dll", EntryPoint="DestroyWindow", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int DestroyWindow(HWND__ * p0);

[DllImportAttribute("user32.dll", EntryPoint="GetWindowRect", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int GetWindowRect(HWND__ * p0, tagRECT * p1);

[DllImportAttribute("user32.dll", EntryPoint="SendMessageA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int SendMessageA(HWND__ * p0, uint p1, uint p2, int p3);

[DllImportAttribute("user32.dll", EntryPoint="IsDialogMessageA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int IsDialogMessageA(HWND__ * p0, tagMSG * p1);

[DllImportAttribute("user32.dll", EntryPoint="TranslateMessage", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int TranslateMessage(tagMSG * p0);

[DllImportAttribute("user32.dll", EntryPoint="InvalidateRect", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int InvalidateRect(HWND__ * p0, tagRECT * p1, int p2);

[DllImportAttribute("user32.dll", EntryPoint="PeekMessageA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int PeekMessageA(tagMSG* p0, HWND__ * p1, uint p2, uint p3, uint p4);

[DllImportAttribute("user32.dll", EntryPoint="GetDlgItem", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern HWND__ * GetDlgItem(HWND__ * p0, int p1);
[DllImportAttribute("user32.dll", EntryPoint="ShowWindow", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int ShowWindow(HWND__ * p0, int p1);

[DllImportAttribute("user32.dll", EntryPoint="DispatchMessageA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int DispatchMessageA(tagMSG * p0);

[DllImportAttribute("user32.dll", EntryPoint="GetSystemMetrics", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int GetSystemMetrics(int p0);

[DllImportAttribute("user32.dll", EntryPoint="IsWindowVisible", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int IsWindowVisible(HWND__ * p0);
[DllImportAttribute("user32.dll", EntryPoint="SetDlgItemTextA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int SetDlgItemTextA(HWND__ * p0, int p1, sbyte * p2);

[DllImportAttribute("user32.dll", EntryPoint="MoveWindow", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int MoveWindow(HWND__ * p0, int p1, int p2, int p3, int p4, int p5);

[DllImportAttribute("gdi32.dll", EntryPoint="CreateSolidBrush", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern HBRUSH__ * CreateSolidBrush(uint p0);

[DllImportAttribute("shell32.dll", EntryPoint="SHGetFolderPathA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int SHGetFolderPathA(HWND__ * p0, int p1, void * p2, uint p3, sbyte * p4);

[DllImportAttribute("kernel32.dll", EntryPoint="GetLongPathNameA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint GetLongPathNameA(sbyte * p0, sbyte * p1, uint p2);

[DllImportAttribute("mpr.dll", EntryPoint="WNetOpenEnumA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint WNetOpenEnumA(uint p0, uint p1, uint p2, _NETRESOURCEA * p3, void ** p4);

[DllImportAttribute("mpr.dll", EntryPoint="WNetEnumResourceA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint WNetEnumResourceA(void * p0, uint * p1, void * p2, uint * p3);

[DllImportAttribute("msvcrt.dll", EntryPoint="_strnicmp", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int _strnicmp(sbyte * p0, sbyte * p1, uint p2);

[DllImportAttribute("kernel32.dll", EntryPoint="GetComputerNameA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int GetComputerNameA(sbyte * p0, uint * p1);

[DllImportAttribute("mpr.dll", EntryPoint="WNetCloseEnum", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint WNetCloseEnum(void * p0);

[DllImportAttribute("kernel32.dll", EntryPoint="CloseHandle", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int CloseHandle(void * p0);

[DllImportAttribute("kernel32.dll", EntryPoint="CreateMutexA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void * CreateMutexA(_SECURITY_ATTRIBUTES * p0, int p1, sbyte * p2);

[DllImportAttribute("msvcrt.dll", EntryPoint="_unlink", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int _unlink(sbyte * p0);

[DllImportAttribute("msvcrt.dll", EntryPoint="fwrite", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint fwrite(void * p0, uint p1, uint p2, _iobuf * p3);

[DllImportAttribute("advapi32.dll", EntryPoint="RegEnumKeyExA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int RegEnumKeyExA(HKEY__ * p0, uint p1, sbyte * p2, uint * p3, uint * p4, sbyte * p5, uint * p6, _FILETIME * p7);

[DllImportAttribute("msvcrt.dll", EntryPoint="_access", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int _access(sbyte * p0, int p1);

[DllImportAttribute("mpr.dll", EntryPoint="WNetGetUniversalNameA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint WNetGetUniversalNameA(sbyte * p0, uint p1, void * p2, uint * p3);

[DllImportAttribute("kernel32.dll", EntryPoint="ReadFile", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int ReadFile(void * p0, void * p1, uint p2, uint * p3, _OVERLAPPED * p4);

[DllImportAttribute("kernel32.dll", EntryPoint="WriteFile", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int WriteFile(void * p0, void * p1, uint p2, uint * p3, _OVERLAPPED * p4);

[DllImportAttribute("kernel32.dll", EntryPoint="WaitNamedPipeA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int WaitNamedPipeA(sbyte * p0, uint p1);

[DllImportAttribute("kernel32.dll", EntryPoint="CreateFileA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void * CreateFileA(sbyte * p0, uint p1, uint p2, _SECURITY_ATTRIBUTES * p3, uint p4, uint p5, void * p6);

[DllImportAttribute("kernel32.dll", EntryPoint="GetFullPathNameA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint GetFullPathNameA(sbyte * p0, uint p1, sbyte * p2, sbyte ** p3);

[DllImportAttribute("kernel32.dll", EntryPoint="LocalFree", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void *LocalFree(void * p0);

[DllImportAttribute("advapi32.dll", EntryPoint="FreeSid", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void * FreeSid(void * p0);

[DllImportAttribute("kernel32.dll", EntryPoint="LocalAlloc", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void *LocalAlloc(uint p0, uint p1);

[DllImportAttribute("advapi32.dll", EntryPoint="AllocateAndInitializeSid", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int AllocateAndInitializeSid(_SID_IDENTIFIER_AUTHORITY * p0, byte p1, uint p2, uint p3, uint p4, uint p5, uint p6, uint p7, uint p8, uint p9, void ** p10);

[DllImportAttribute("advapi32.dll", EntryPoint="SetSecurityDescriptorDacl", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int SetSecurityDescriptorDacl(void * p0, int p1, _ACL * p2, int p3);

[DllImportAttribute("advapi32.dll", EntryPoint="InitializeSecurityDescriptor", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int InitializeSecurityDescriptor(void * p0, uint p1);

[DllImportAttribute("advapi32.dll", EntryPoint="SetEntriesInAclA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint SetEntriesInAclA(uint p0, _EXPLICIT_ACCESS_A * p1, _ACL * p2, _ACL** p3);

[DllImportAttribute("kernel32.dll", EntryPoint="GlobalReAlloc", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void *GlobalReAlloc(void * p0, uint p1, uint p2);

[DllImportAttribute("kernel32.dll", EntryPoint="GlobalUnlock", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int GlobalUnlock(void * p0);

/// <summary>
/// inmemdlgOpen uses this to write the title as UTF-16 into the dialog template, passing the byte
/// count from lstrlenA as the input length.
/// </summary>
[DllImportAttribute("kernel32.dll", EntryPoint="MultiByteToWideChar", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int MultiByteToWideChar(uint p0, uint p1, sbyte * p2, int p3, char * p4, int p5);

[DllImportAttribute("user32.dll", EntryPoint="EndDialog", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int EndDialog(HWND__ * p0, int p1);

[DllImportAttribute("user32.dll", EntryPoint="IsDlgButtonChecked", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern uint IsDlgButtonChecked(HWND__ * p0, int p1);

/// <summary>
/// lockTemplate calls this only when no locked pointer is cached at offset 4 of the privR record,
/// so repeated lockTemplate calls do not raise the lock count further.
/// </summary>
[DllImportAttribute("kernel32.dll", EntryPoint="GlobalLock", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void * GlobalLock(void * p0);
[MethodImplAttribute(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurityAttribute()]
public static extern void* _getFiberPtrId();

[DllImportAttribute("msvcrt.dll", EntryPoint="_amsg_exit", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void _amsg_exit(int p0);

[MethodImplAttribute((MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig))]
[SuppressUnmanagedCodeSecurityAttribute()]
public static extern void __security_init_cookie();

[DllImportAttribute("kernel32.dll", EntryPoint="Sleep", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void Sleep(uint p0);

/// <summary>
/// Two overloads bind to the same native export: one with and one without an inner exception.
/// initialize passes the message held in its GC handle together with the caught exception, or null.
/// </summary>
[DllImportAttribute("msvcm90.dll", EntryPoint="ThrowModuleLoadException", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void ThrowModuleLoadException(string p0, System.Exception p1);

[DllImportAttribute("msvcm90.dll", EntryPoint="ThrowModuleLoadException", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void ThrowModuleLoadException(string p0);

[DllImportAttribute("msvcm90.dll", EntryPoint="DoDllLanguageSupportValidation", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void DoDllLanguageSupportValidation();

/// <summary>
/// cleanup uses this when undoing a failed start-up throws again, passing the first failure and the
/// new one together.
/// </summary>
[DllImportAttribute("msvcm90.dll", EntryPoint="ThrowNestedModuleLoadException", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void ThrowNestedModuleLoadException(System.Exception p0, System.Exception p1);

/// <summary>
/// registerUnload passes an EventHandler bound to domainUnload, so the handler runs when the module
/// is torn down.
/// </summary>
[DllImportAttribute("msvcm90.dll", EntryPoint="RegisterModuleUninitializer", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void RegisterModuleUninitializer(System.EventHandler p0);

[DllImportAttribute("msvcrt.dll", EntryPoint="_cexit", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void _cexit();

/// <summary>
/// The exit-list pointers are kept encoded. _encode_pointer turns an address into its stored form,
/// and _decode_pointer below turns it back into the address.
/// </summary>
[DllImportAttribute("msvcrt.dll", EntryPoint="_encode_pointer", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void * _encode_pointer (void * p0);

[DllImportAttribute("msvcrt.dll", EntryPoint="_decode_pointer", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void * _decode_pointer (void * p0);

[DllImportAttribute("msvcrt.dll", EntryPoint="_encoded_null", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void * _encoded_null ();

[DllImportAttribute("msvcrt.dll", EntryPoint="__FrameUnwindFilter", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS * p0);

    /// <summary>
    /// Keeps the MoveTo(hdc, x, y) call shape by passing null for the previous point. The return
    /// value of MoveToEx is dropped.
    /// </summary>
    internal static unsafe void MoveTo(HDC__* hDC, int x, int y)
    {
        Module1.MoveToEx(hDC, x, y, null);
    }
    
    /// <summary>
    /// Returns a pointer to the first _Ch in _Str, or null if there is none. With _Ch equal to 0
    /// the C function returns a pointer to the terminator.
    /// </summary>
    internal static unsafe sbyte* strchr(sbyte* _Str, int _Ch)
    {
        return Module1.ali(_Str, _Ch);
    }
    
    /// <summary>
    /// Adds 55511 to the key and truncates the sum to 16 bits before storing it in ed. For example,
    /// 10000 gives 65511, and 20000 gives 75511 - 65536 = 9975.
    /// </summary>
    internal static void startEncrypt(ushort wKey)
    {
        Module1.ed = ((ushort)((wKey + 55511)));
        return;
    }

    /// <summary>
    /// Walks s to its terminator to get the length n10, then folds the length and the low five bits
    /// of six characters (the first three and the last three) into one number. Each step multiplies
    /// by 8 and adds the next value, and the sum is masked to 21 bits (2097151 = 2^21 - 1). Indexes
    /// 1, 2 and n10 - 3 are read, so the string needs at least three characters. For "ABCDEF", n10
    /// is 6 and the parts are 6, 1, 2, 3, 4, 5, 6, which give 1615662; that is below 2^21, so the
    /// mask leaves it unchanged.
    /// </summary>
    internal static unsafe uint deriveFontUnlockCode(sbyte* s)
    {
        int n10;
        sbyte* pc4 = s;
        sbyte n17 = *(sbyte*)s;
        if (n17 != 0)
        {
            do
            {
                pc4 = ((sbyte*)(pc4 + 1));
            }
            while (*(sbyte*)pc4 != 0);
        }
        n10 = (((int)(pc4) - (int)(s)));
        return (uint)((((((n10 * 8 + (n17 & 31)) * 8 + (s[1] & 31)) * 8 + (s[2] & 31)) * 8 + (s[n10 - 3] & 31)) * 8 + (s[n10 - 2] & 31)) * 8 + (s[n10 - 1] & 31) & 2097151);
    }
    
    /// <summary>
    /// Copies exactly n characters from *ppSrc to pDst, and each one has to be an ASCII digit (48
    /// to 57). On the first non-digit it returns 0 with *ppSrc unchanged and pDst holding the
    /// digits copied so far, with no terminator. On success pDst is terminated and *ppSrc moves
    /// past the n digits. With n = 0 it writes an empty string and returns 1.
    /// </summary>
    internal static unsafe int copyDigits(sbyte** ppSrc, sbyte* pDst, int n)
    {
        sbyte* pc7 = *(sbyte**)ppSrc;
        while (n != 0)
        {
            n = n - 1;
            sbyte n3 = *(sbyte*)pc7;
            if (n3 < 48 || 57 < n3)
            {
                return 0;
            }
            *(sbyte*)pDst = n3;
            pDst = ((sbyte*)(pDst + 1));
            pc7 = ((sbyte*)(pc7 + 1));
        }
        *(sbyte*)pDst = 0;
        *(sbyte**)ppSrc = pc7;
        return 1;
    }
    
    /// <summary>
    /// Subtracting 528, which is 48 * 11, removes the ASCII '0' offset from both digits at once:
    /// "42" gives 50 + 52 * 10 - 528 = 42. Neither character is checked, so callers pass two
    /// digits.
    /// </summary>
    internal static unsafe int parseTwoDigits(sbyte* p)
    {
        return (*(sbyte*)((p + 1)) + (*(sbyte*)p * 10)) - 528;
    }
    
    /// <summary>
    /// Returns 0 only for a string ending in exactly three digits, with a '-' (45) just before them
    /// that is not the first character, and a value under 800. Digits are read right to left with a
    /// growing scale, so value is the number as written. "AB-123" gives 0. "AB-812", "-123" (the
    /// '-' is at position 0), "AB-1234" (four digits) and "" all give 1.
    /// </summary>
    internal static unsafe int checkNumericSuffix(sbyte* p)
    {
        int length = 0;
        while (p[length] != 0)
        {
            length = length + 1;
        }
        int pos = length - 1;
        int value = 0;
        int scale = 1;
        int count = 0;
        if (pos >= 0)
        {
            while (pos >= 0)
            {
                sbyte c = p[pos];
                if (c < 48 || c > 57)
                {
                    break;
                }
                value = (c - 48) * scale + value;
                scale = scale * 10;
                pos = pos - 1;
                count = count + 1;
            }
            if (count == 3 && pos > 0 && p[pos] == 45 && value < 800)
            {
                return 0;
            }
        }
        return 1;
    }
    
    /// <summary>
    /// Stores seed in eh, its low 16 bits in ef, and clears eg. Because eg starts at 0,
    /// crcGenFromStreamFinish called straight after this skips aed and returns the seed as it was
    /// given.
    /// </summary>
    internal static void crcGenFromStreamInit(uint seed)
    {
        Module1.eh = seed;
        Module1.ef = ((ushort)(seed));
        Module1.eg = 0;
        return;
    }
    
    /// <summary>
    /// aed runs only when eg is above 0. Then eh is written out through rval, reinterpreted as int.
    /// Call crcGenFromStreamInit first, because eg and eh keep whatever an earlier run left in
    /// them.
    /// </summary>
    internal static unsafe void crcGenFromStreamFinish(uint* rval)
    {
        if (Module1.eg > 0)
        {
            Module1.aed();
        }
        *(int*)rval = (int)Module1.eh;
        return;
    }
    
    /// <summary>
    /// Returns 1 on failure and 0 on success; fnext also gives 0 on success but -1 on failure (as
    /// _findnext64i32 does). The find handle is stored at +0 and the find data at +8. The pointer
    /// at +304 is refreshed to pR+44 after every find.
    /// </summary>
    internal static unsafe int ffirst(sbyte* wpath, filefindRec* pR)
    {
        int hFind = Module1._findfirst64i32((wpath), (_finddata64i32_t*)((byte*)pR + 8));
        *(int*)pR = hFind;
        *(int*)((byte*)pR + 304) = (int)((byte*)pR + 44);
        return -1 == hFind ? 1 : 0;
    }
    
    internal static unsafe int fnext(filefindRec* pR)
    {
        *(int*)((byte*)pR + 304) = (int)((byte*)pR + 44);
        // Uses the handle that ffirst stored at offset 0, so this is meaningful only after ffirst
        // returned 0. The pointer at +304 is refreshed before the call, as in ffirst.
        return Module1._findnext64i32(*(int*)pR, (_finddata64i32_t*)((byte*)pR + 8));
    }
    
    internal static unsafe void fdone(filefindRec* pR)
    {
        // Closes the handle kept at offset 0. Call it once when enumeration ends, after which the
        // record's handle is no longer usable.
        Module1._findclose(*(int*)pR);
        return;
    }
    
    /// <summary>
    /// Returns a pointer to the last _Ch in _Str, or null if there is none; the returned pointer
    /// points into the same buffer.
    /// </summary>
    internal static unsafe sbyte* strrchr(sbyte* _Str, int _Ch)
    {
        return Module1.alj(_Str, _Ch);
    }
    
    /// <summary>
    /// Maps the plain Win32 name onto the ANSI entry point and passes all six arguments unchanged,
    /// including the buffer size in characters.
    /// </summary>
    internal static unsafe uint GetPrivateProfileString(sbyte* lpAppName, sbyte* lpKeyName, sbyte* lpDefault, sbyte* lpReturnedString, uint nSize, sbyte* lpFileName)
    {
        return Module1.GetPrivateProfileStringA(lpAppName, lpKeyName, lpDefault, lpReturnedString, nSize, lpFileName);
    }
    
    internal static unsafe int MessageBox(HWND__* hWnd, sbyte* lpText, sbyte* lpCaption, uint uType)
    {
        return Module1.MessageBoxA(hWnd, lpText, lpCaption, uType);
    }
    
    /// <summary>
    /// Forwards the four pointers unchanged to netnameGetNameCPP and adds nothing of its own;
    /// results come back through pszOut and rbNet.
    /// </summary>
    internal static unsafe void netnameGetName(sbyte* pszExe, sbyte* pszIn, sbyte* pszOut, int* rbNet)
    {
        Module1.netnameGetNameCPP(pszExe, pszIn, pszOut, rbNet);
        return;
    }
    
    /// <summary>
    /// storeBuffR layout: a 32-bit buffer pointer at +0, capacity at +4 and bytes used at +8. The
    /// pointer is written before the null check, so after a failed malloc a later storeBuffFree
    /// sees 0 and skips free. Capacity and used size are set only on success, which returns 1.
    /// </summary>
    internal static unsafe int storeBuffInit(storeBuffR* pS, int nbytes)
    {
        void* pBuf = Module1.malloc(((uint)(nbytes)));
        *(int*)pS = (int)pBuf;
        if (null == pBuf)
        {
            return 0;
        }
        *(int*)((byte*)pS + 4) = nbytes;
        *(int*)((byte*)pS + 8) = 0;
        return 1;
    }
    
    /// <summary>
    /// Frees the buffer only when the stored pointer is non-zero, then zeroes all three fields. A
    /// second call therefore finds 0 and does not call free again.
    /// </summary>
    internal static unsafe void storeBuffFree(storeBuffR* pS)
    {
        uint pBuf = ((uint)(*(int*)pS));
        if (0u != pBuf)
        {
            Module1.free((void*)pBuf);
            *(int*)pS = 0;
        }
        *(int*)((byte*)pS + 4) = 0;
        *(int*)((byte*)pS + 8) = 0;
        return;
    }
    
    /// <summary>
    /// Room is judged against the capacity at +4 using the used count at +8, and filling the buffer
    /// exactly is allowed. With capacity 100 and 90 used, nbytes 10 gives 100, which is not above
    /// 100, so the result is 1; nbytes 11 gives 0.
    /// </summary>
    internal static unsafe int storeBuffHasRoom(storeBuffR* pS, int nbytes)
    {
        int hasRoom;
        if ((*(int*)((byte*)pS + 8) + nbytes) > *(int*)((byte*)pS + 4))
        {
            hasRoom = 0;
        }
        else
        {
            hasRoom = 1;
        }
        return hasRoom;
    }
    
    /// <summary>
    /// Has the (context, data, length) shape of a write callback: param has to point to a
    /// storeBuffR, and the result of storeBuffWrite is returned unchanged.
    /// </summary>
    internal static unsafe int storeBuffWriteProc(void* param, void* pbuff, int nbytes)
    {
        return Module1.storeBuffWrite((storeBuffR*)(param), pbuff, nbytes);
    }
    
    /// <summary>
    /// A null rErr is allowed, and then nothing is written. It returns 0 in every case, so a caller
    /// can return its result directly as a failure value.
    /// </summary>
    internal static unsafe int setError(int* rErr, int errval)
    {
        if (null != rErr)
        {
            *rErr = errval;
        }
        return 0;
    }
    
    /// <summary>
    /// Classifies one escape sequence of nb bytes and writes the kind to *rtype. Input that does
    /// not start with ESC (27), or whose nb is 0 or 1024 or more, gives type 6. Sequences ending in
    /// a byte outside 'A' to 'Z' return 0. All other inputs return 1, and *rlen is written only for
    /// types 1 and 2.
    /// </summary>
    internal static unsafe int escParse(byte* p, int nb, int* rtype, int* rlen)
    {
        if (nb > 0 && 27 == *p && nb < 1024)
        {
            // ESC followed by '=' (61) or '9' (57) is a complete two-byte sequence of type 0. A
            // two-byte sequence with any other second byte goes on to the general parse below.
            if (2 == nb)
            {
                byte second = p[1];
                if (61 == second || 57 == second)
                {
                    *rtype = 0;
                    return 1;
                }
            }
            else if (4 == nb && 38 == p[1] && 100 == p[2] && 64 == p[3])
            {
                *rtype = 0;
                return 1;
            }
            byte last = p[nb - 1];
            if (last < 65 || last > 90)
            {
                return 0;
            }
            *rtype = 0;
            sbyte command = 0;
            sbyte paramChar = 0;
            sbyte groupChar = 0;
            int inFraction = 0;
            int value = 0;
            // The last byte is taken as the command. In the bytes between, the first character
            // that is not a digit, '.', '+' or '-' becomes paramChar, the second becomes
            // groupChar, and a later lowercase letter restarts the number, so value holds only the
            // last group's digits. Digits after a '.' are ignored, and signs are skipped.
            for (int i = 1; i < nb; i++)
            {
                if (i == nb - 1)
                {
                    command = (sbyte)p[i];
                    continue;
                }
                byte c = p[i];
                bool digit = c >= 48 && c <= 57;
                if (!digit && 46 != c && 43 != c && 45 != c)
                {
                    if (0 == paramChar)
                    {
                        paramChar = (sbyte)c;
                    }
                    else if (0 == groupChar)
                    {
                        groupChar = (sbyte)c;
                    }
                    else if (c >= 97 && c <= 122)
                    {
                        inFraction = 0;
                        value = 0;
                    }
                    continue;
                }
                if (46 == c)
                {
                    inFraction = 1;
                }
                else if (digit && 0 == inFraction)
                {
                    value = c + value * 10 - 48;
                }
            }
            // Traced: ESC '*' 'b' '1' '2' 'W' gives paramChar '*', groupChar 'b', value 12 and
            // command 'W', so *rlen is 12 and *rtype is 2. ESC '&' 'p' '5' 'X' gives *rlen 5 and
            // *rtype 1. ESC '%' '-' '1' '2' '3' '4' '5' 'X' gives type 3, and ESC 'E' gives type
            // 5. Any other sequence keeps type 0.
            if (87 == command || (88 == command && 38 == paramChar && 112 == groupChar))
            {
                *rlen = value;
                *rtype = (42 == paramChar && 98 == groupChar) ? 2 : 1;
            }
            else if (37 == paramChar)
            {
                if (88 == command)
                {
                    if (12345 == value)
                    {
                        *rtype = 3;
                    }
                }
                else if (66 == command)
                {
                    *rtype = 4;
                }
            }
            else if (0 == paramChar && 69 == command)
            {
                *rtype = 5;
            }
            return 1;
        }
        *rtype = 6;
        return 1;
    }
    
    /// <summary>
    /// Zeroes the two ints at +0 and +4 of the record; nothing else in it is touched.
    /// </summary>
    internal static unsafe void pmodeReset(pmodeR* pmode)
    {
        *(int*)pmode = 0;
        *(int*)((byte*)pmode + 4) = 0;
        return;
    }
    
    /// <summary>
    /// 0 and 65535 are both replaced by 31416 before mixing. The rotation count is 7, plus 2 when
    /// bit 4 is set, 1 when bit 5 is set and 4 when bit 2 is set, so it lies between 7 and 14 and
    /// the zero test never skips the loop. The 16-bit value is rotated left that many times and
    /// XORed with the input after replacement. For 1, the count is 7, the rotated value is 128 and
    /// the result is 129.
    /// </summary>
    internal static ushort rotateKey(ushort valin)
    {
        if (65535 == valin)
        {
            valin = ((ushort)(31416));
        }
        if (0 == valin)
        {
            valin = ((ushort)(31416));
        }
        int n2 = ((int)(valin >> 3)) & 2;
        int n6 = ((int)(valin >> 5)) & 1;
        int n3 = (((n6 + n2) + (valin & 4)) + 7);
        ushort n4 = valin;
        if (0 != n3)
        {
            int n5;
            do
            {
                n5 = ((int)(n4 >> 15));
                n4 = (ushort)((n4 << 1) | n5);
                n3 = n3 - 1;
            }
            while (0 != n3);
        }
        return (ushort)(n4 ^ valin);
    }
    
    /// <summary>
    /// Looks up an exported function by name in the loaded module hD. GetProcAddress returns null
    /// when the name is not exported, and so does this method.
    /// </summary>
    internal static unsafe void* getFunction(HINSTANCE__* hD, sbyte* pszFxnName)
    {
        return GetProcAddress(hD, pszFxnName);
    }
    
    /// <summary>
    /// Always delegates with a null path.
    /// </summary>
    internal static int LinkToPtCnvrt()
    {
        return Module1.LinkToPtViewerWithPath(null);
    }
    
    internal static unsafe void* offsetDib(void* hDib, int xoset, int yoset)
    {
        return null;
    }
    
    /// <summary>
    /// The handle is nulled after FreeLibrary, so a second call does not release the library again.
    /// The 32 fields below are set to null whether or not a library was loaded.
    /// </summary>
    internal static unsafe void UnlinkFromPtViewer()
    {
        if ((Module1.hPtViewer != null))
        {
            FreeLibrary(Module1.hPtViewer);
            Module1.hPtViewer = null;
        }
        Module1.pd = null;
        Module1.qf = null;
        Module1.pl = null;
        Module1.pb = null;
        Module1.pf = null;
        Module1.pj = null;
        Module1.py = null;
        Module1.qh = null;
        Module1.pw = null;
        Module1.pc = null;
        Module1.ph = null;
        Module1.pi = null;
        Module1.po = null;
        Module1.ql = null;
        Module1.pe = null;
        Module1.pq = null;
        Module1.qi = null;
        Module1.qj = null;
        Module1.px = null;
        Module1.pk = null;
        Module1.pr = null;
        Module1.pn = null;
        Module1.qa = null;
        Module1.qg = null;
        Module1.qc = null;
        Module1.qd = null;
        Module1.pz = null;
        Module1.pm = null;
        Module1.pu = null;
        Module1.qe = null;
        Module1.pt = null;
        Module1.qb = null;
        return;
    }
    
    internal static void ignoreValue(int dummy)
    {
        return;
    }
    
    internal static unsafe void* loadNamedData(sbyte* szName)
    {
        return null;
    }
    
    internal static unsafe void moveData(void* hData, int i1, int i2)
    {
        return;
    }
    
    internal static unsafe void* findNamedData(sbyte* szName)
    {
        return null;
    }
    
    /// <summary>
    /// Subtracting 65 and comparing the result as unsigned checks both ends of 'A' to 'Z' in one
    /// test, because values below 'A' wrap to a huge number. 'Q' (81) gives 16, which is 25 or
    /// less, so OR-ing 32 yields 'q'. '@' (64) gives -1, which wraps, so it is returned unchanged,
    /// as are negative sbyte values.
    /// </summary>
    internal static sbyte toLowerAscii(sbyte cc)
    {
        int n5;
        long n6 = ((long)(cc)) + -65;
        if (25 >= (ulong)n6)
        {
            n5 = ((int)(cc | 32));
        }
        else
        {
            n5 = ((int)(cc));
        }
        return ((sbyte)(n5));
    }
    
    /// <summary>
    /// Succeeds when pstart is a case-insensitive prefix of the string at *pp, and then moves *pp
    /// past the matched part. If the input ends before the prefix does, the check after the loop
    /// returns 0. *pp changes only on success, and an empty prefix matches without moving. For
    /// example, *pp at "PageSize=4" with prefix "pagesize" returns 1 and leaves *pp at "=4".
    /// </summary>
    internal static unsafe int matchPrefixNoCase(sbyte** pp, sbyte* pstart)
    {
        sbyte* p;
        p = *(sbyte**)pp;
        sbyte c = *(sbyte*)p;
        while (c != 0)
        {
            sbyte cPrefix = *(sbyte*)pstart;
            if (cPrefix == 0)
            {
                break;
            }
            if (Module1.toLowerAscii(c) != Module1.toLowerAscii(cPrefix))
            {
                return 0;
            }
            p = ((sbyte*)(p + 1));
            pstart = ((sbyte*)(pstart + 1));
            c = *(sbyte*)p;
        }
        if (*(sbyte*)pstart != 0)
        {
            return 0;
        }
        *(sbyte**)pp = p;
        return 1;
    }
    
    /// <summary>
    /// Maps selector 2 to 5 and selector 3 to 8; every other value, including ones outside the
    /// enum, maps to 1.
    /// </summary>
    internal static int pageSelToCode(ePageSel psel)
    {
        int n4;
        if (psel != (ePageSel)2)
        {
            int n3;
            if (psel == (ePageSel)3)
            {
                n3 = 8;
            }
            else
            {
                n3 = 1;
            }
            n4 = n3;
        }
        else
        {
            n4 = 5;
        }
        return n4;
    }
    
    /// <summary>
    /// Passes a null driver, the device name in pszPrinterName and the mode in pPrinterDevMode, so
    /// both statics have to be set before the call. Like CreateDCA, it returns null when the DC
    /// cannot be made.
    /// </summary>
    internal static unsafe HDC__* GetPrinterDC32()
    {
        return CreateDCA(null, Module1.pszPrinterName, null, Module1.pPrinterDevMode);
    }
    
    /// <summary>
    /// The job's DC is kept at offset 4. EndDoc runs before DeleteDC because it needs the DC to
    /// exist. The field is then zeroed, so a second endJob does nothing.
    /// </summary>
    internal static unsafe void endJob(pjob_rec* pJob)
    {
        HDC__* hdc = *(HDC__**)((byte*)pJob + 4);
        if (null != hdc)
        {
            EndDoc(hdc);
            DeleteDC(*(HDC__**)((byte*)pJob + 4));
            *(int*)((byte*)pJob + 4) = 0;
        }
        return;
    }
    
    /// <summary>
    /// Skips only spaces (32), not tabs, then expects '{' (123). On success *ppszStr points just
    /// past the brace. On failure it keeps its old value, so the caller can try another form from
    /// the same place.
    /// </summary>
    internal static unsafe short skipOpenBrace(sbyte** ppszStr)
    {
        sbyte* p = *(sbyte**)ppszStr;
        sbyte c = *(sbyte*)p;
        if (c != 0)
        {
            while (32 == c)
            {
                p = ((sbyte*)(p + 1));
                c = *(sbyte*)p;
                if (c == 0)
                {
                    break;
                }
            }
        }
        if (123 != *(sbyte*)p)
        {
            return 0;
        }
        *(sbyte**)ppszStr = (sbyte*)(p + 1);
        return 1;
    }
    
    /// <summary>
    /// Same steps as skipOpenBrace, but the expected character is '}' (125). Together with
    /// parseNumber they can read " { 12 } ": skipOpenBrace leaves " 12 } ", parseNumber gives 12
    /// and leaves " } ", and this method consumes the brace.
    /// </summary>
    internal static unsafe short skipCloseBrace(sbyte** ppszStr)
    {
        sbyte* p = *(sbyte**)ppszStr;
        sbyte c = *(sbyte*)p;
        if (c != 0)
        {
            while (32 == c)
            {
                p = ((sbyte*)(p + 1));
                c = *(sbyte*)p;
                if (c == 0)
                {
                    break;
                }
            }
        }
        if (125 != *(sbyte*)p)
        {
            return 0;
        }
        *(sbyte**)ppszStr = (sbyte*)(p + 1);
        return 1;
    }
    
    /// <summary>
    /// Skips spaces, then reads unsigned decimal digits; there is no sign handling, so "-5" fails.
    /// The pointer and *rNum are written only when at least one digit was read. " 42}" gives 42 and
    /// leaves the pointer at "}".
    /// </summary>
    internal static unsafe short parseNumber(sbyte** ppszStr, int* rNum)
    {
        sbyte* p = *(sbyte**)ppszStr;
        sbyte cDigit;
        sbyte c = *(sbyte*)p;
        if (c != 0)
        {
            while (32 == c)
            {
                p = ((sbyte*)(p + 1));
                c = *(sbyte*)p;
                if (c == 0)
                {
                    break;
                }
            }
        }
        int ndigits;
        int num = 0;
        ndigits = 0;
        cDigit = *(sbyte*)p;
        if (cDigit >= (sbyte)48)
        {
            while (cDigit <= (sbyte)57)
            {
                num = cDigit + (num * 10) - 48;
                p = ((sbyte*)(p + 1));
                ndigits = ndigits + 1;
                cDigit = *(sbyte*)p;
                if (cDigit < 48)
                {
                    break;
                }
            }
        }
        if (0 == ndigits)
        {
            return 0;
        }
        *(sbyte**)ppszStr = p;
        *(int*)rNum = num;
        return 1;
    }
    
    /// <summary>
    /// Only the first message is kept; later calls are ignored until pszFirstMessage is cleared.
    /// </summary>
    internal static unsafe void setFirstMessage(sbyte* msg)
    {
        // The caller's pointer is kept as it is, not copied, so the text it points to has to stay
        // valid for as long as pszFirstMessage can be read.
        if (0 == (nint)Module1.pszFirstMessage)
        {
            Module1.pszFirstMessage = msg;
        }
        return;
    }
    
    /// <summary>
    /// Returns 1 regardless of what pclDeinitLibrary does.
    /// </summary>
    internal static short TermInstance()
    {
        PclEngine.pclDeinitLibrary();
        return 1;
    }
    
    /// <summary>
    /// An empty path becomes ".\" (46, 92). Any other path gets a '\' appended unless it already
    /// ends in ':', '\' or '/'. The buffer needs two spare bytes for the separator and terminator.
    /// "C:\tmp" becomes "C:\tmp\", while "C:" and "tmp/" are left as they are.
    /// </summary>
    internal static unsafe void assureDirSeparator(sbyte* p)
    {
        if (0 == *(sbyte*)p)
        {
            *(sbyte*)p = ((sbyte)(46));
            *(sbyte*)(p + 1) = ((sbyte)(92));
            *(sbyte*)(p + 2) = 0;
            return;
        }
        sbyte last = 0;
        while (*(sbyte*)p != 0)
        {
            last = *(sbyte*)p;
            p = ((sbyte*)(p + 1));
        }
        if (last == 58 || last == 92 || last == 47)
        {
            return;
        }
        *(sbyte*)p = ((sbyte)(92));
        *(sbyte*)(p + 1) = 0;
    }
    
    /// <summary>
    /// Null is accepted and skipped. Anything else has to come from the C runtime malloc, because
    /// it is released with the matching free.
    /// </summary>
    internal static unsafe void wincmd_to_argcv_dispose(sbyte* p)
    {
        if (null != p)
        {
            Module1.free(p);
        }
        return;
    }
    
    /// <summary>
    /// Nulls hStatusDlg after destroying the window, so later statFrac calls find no dialog and
    /// send nothing, and a second statClose does nothing.
    /// </summary>
    internal static unsafe void statClose()
    {
        if (null != Module1.hStatusDlg)
        {
            DestroyWindow(Module1.hStatusDlg);
            Module1.hStatusDlg = null;
        }
        return;
    }
    
    /// <summary>
    /// Copies the current value of we into *r_Abort; nothing is reset here, so each later poll sees
    /// the same value until we changes.
    /// </summary>
    internal static unsafe void statPoll(int* r_Abort)
    {
        *(int*)r_Abort = Module1.we;
        return;
    }
    
    /// <summary>
    /// Percent sent to the status dialog. fmax &lt;= 0, or fnow &gt;= fmax, reports 100. Worked
    /// example: 3 of 12 gives 25. Message 2048 is WM_USER + 0x400. DoPeeks keeps the dialog
    /// responsive during long jobs.
    /// </summary>
    internal static unsafe void statFrac(int fnow, int fmax)
    {
        // Nothing is sent when bQuiet is non-zero or no dialog is open, and DoPeeks is skipped as
        // well, so no pending messages are handled in that case.
        if (Module1.bQuiet == 0 && null != Module1.hStatusDlg)
        {
            int percent;
            if (fmax > 0 && fmax > fnow)
            {
                percent = ((fnow * 100) / fmax);
            }
            else
            {
                percent = 100;
            }
            SendMessageA(Module1.hStatusDlg, 2048, 4, percent);
            DoPeeks();
        }
        return;
    }
    
    /// <summary>
    /// bAsUser equal to 0 picks the common file name and any other value picks the per-user one.
    /// The length returned by the chosen call is passed through unchanged.
    /// </summary>
    internal static unsafe uint appdataGetDataPathFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize, int bAsUser)
    {
        uint len;
        if (0 == bAsUser)
        {
            len = Module1.appdataGetCommonFileName(hModule, lpFilename, nSize);
        }
        else
        {
            len = Module1.appdataGetUserFileName(hModule, lpFilename, nSize);
        }
        return len;
    }
    
    /// <summary>
    /// Returns the constant 1, so appdataGetAppDataFileName takes the per-user branch on every
    /// call.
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
    /// For a path starting with two backslashes, copies "\\" and the server name up to the next '\'
    /// or the end into pszDst. It returns 1 when at least one name character was copied. n6 is the
    /// distance between the two buffers, so pc4 + n6 is the matching position in pszDst.
    /// "\\srv\share\f.txt" gives "\\srv". "\\\x" writes "\\" and returns 0, and "\\" alone returns
    /// 0 without writing.
    /// </summary>
    internal static unsafe int uncServerName(sbyte* pszDst, sbyte* pszSrc)
    {
        if (92 == *(sbyte*)pszSrc)
        {
            if (92 == *(sbyte*)((pszSrc + 1)))
            {
                sbyte* pc4;
                int n12;
                sbyte n7;
                sbyte n8;
                sbyte* pc6;
                pc6 = ((sbyte*)(pszSrc + 2));
                n8 = *(sbyte*)pc6;
                if (n8 != 0)
                {
                    *(sbyte*)pszDst = ((sbyte)(92));
                    *(sbyte*)((pszDst + 1)) = ((sbyte)(*(sbyte*)((pszSrc + 1))));
                    n12 = 2;
                    sbyte n9 = *(sbyte*)pc6;
                    if (n9 != 0)
                    {
                        n7 = n9;
                        pc4 = pc6;
                        int n6 = (((int)(pszDst) - (int)(pszSrc)));
                        while (92 != (int)((sbyte)(n7)))
                        {
                            *(sbyte*)(n6 + pc4) = ((sbyte)(n7));
                            n12 = n12 + 1;
                            pc4 = ((sbyte*)(pc4 + 1));
                            sbyte n10 = *(sbyte*)pc4;
                            n7 = n10;
                            if (n10 == 0)
                            {
                                break;
                            }
                        }
                    }
                    *(sbyte*)((n12 + pszDst)) = 0;
                    if (n12 > 2)
                    {
                        return 1;
                    }
                }
            }
        }
        return 0;
    }
    
    /// <summary>
    /// Forwards every argument and adds the fixed trailing arguments 0, 1 and 0 for
    /// rcsvcGetValidRuncodeVers.
    /// </summary>
    internal static unsafe int rcsvcGetValidRuncode(sbyte* pszIniPath, sbyte* pszBaseKey, sbyte* pszProd, sbyte* pszSuppressKey, int* rResult, int* rOpts, int* rSerial, sbyte** rpszCompany)
    {
        return Module1.rcsvcGetValidRuncodeVers(pszIniPath, pszBaseKey, pszProd, pszSuppressKey, rResult, rOpts, rSerial, rpszCompany, 0, 1, 0);
    }
    
    /// <summary>
    /// Runs the quiet test and calls rcsvcInformFail only when it returns 0. The 0 or 1 result is
    /// returned either way.
    /// </summary>
    internal static unsafe int rcsvcStdTest(sbyte* pszBaseKey, sbyte* pszProd, int* rOpts)
    {
        if (0 == Module1.rcsvcStdTestQuiet(pszBaseKey, pszProd, rOpts))
        {
            Module1.rcsvcInformFail();
            return 0;
        }
        return 1;
    }
    
    internal static unsafe void rcsvcPgLimPageDone()
    {
        // Adds one to the page counter at offset 976 of the abq structure. rcsvcPgLimJobDone reads
        // and clears that counter.
        int* pc = (int*)((nint)Module1.abq + 976);
        *(int*)pc = *(int*)pc + 1;
    }
    
    internal static unsafe void rcsvcPgLimJobDone()
    {
        // Reports the count and resets it only when the int at offset 936 is non-zero. Otherwise
        // the counter is left alone and keeps growing across jobs.
        if (0 != *(int*)((nint)Module1.abq + 936))
        {
            Module1.rcsvcReportJobPages(((uint)(*(int*)((nint)Module1.abq + 976))));
            *(int*)((nint)Module1.abq + 976) = 0;
        }
        return;
    }
    
    /// <summary>
    /// Follows exactly the same steps as uncServerName: "\\" and the name up to the next backslash
    /// are copied, and the result is 1 only when the name is not empty.
    /// </summary>
    internal static unsafe int uncHostName(sbyte* pszDst, sbyte* pszSrc)
    {
        if (92 == *(sbyte*)pszSrc)
        {
            if (92 == *(sbyte*)((pszSrc + 1)))
            {
                sbyte* pc4;
                int n12;
                sbyte n7;
                sbyte n8;
                sbyte* pc6;
                pc6 = ((sbyte*)(pszSrc + 2));
                n8 = *(sbyte*)pc6;
                if (n8 != 0)
                {
                    *(sbyte*)pszDst = ((sbyte)(92));
                    *(sbyte*)((pszDst + 1)) = ((sbyte)(*(sbyte*)((pszSrc + 1))));
                    n12 = 2;
                    sbyte n9 = *(sbyte*)pc6;
                    if (n9 != 0)
                    {
                        n7 = n9;
                        pc4 = pc6;
                        int n6 = (((int)(pszDst) - (int)(pszSrc)));
                        while (92 != (int)((sbyte)(n7)))
                        {
                            *(sbyte*)(n6 + pc4) = ((sbyte)(n7));
                            n12 = n12 + 1;
                            pc4 = ((sbyte*)(pc4 + 1));
                            sbyte n10 = *(sbyte*)pc4;
                            n7 = n10;
                            if (n10 == 0)
                            {
                                break;
                            }
                        }
                    }
                    *(sbyte*)((n12 + pszDst)) = 0;
                    if (n12 > 2)
                    {
                        return 1;
                    }
                }
            }
        }
        return 0;
    }
    
    internal static int testLocalPipe()
    {
        return Module1.rcrmTestLocalPipe();
    }
    
    /// <summary>
    /// An empty string counts as relative. A leading '\' or a ':' in the second position counts as
    /// absolute, so "C:x" returns 0 and "sub\f" returns 1. '/' is not treated as a root here.
    /// </summary>
    internal static unsafe int isRelativePath(sbyte* ppath)
    {
        sbyte n6 = *(sbyte*)ppath;
        if (0 != n6)
        {
            if (92 == n6 || 58 == *(sbyte*)((ppath + 1)))
            {
                return 0;
            }
        }
        return 1;
    }
    
    /// <summary>
    /// Returns a pointer just past the last ':' or '\', or the input itself when there is neither;
    /// '/' is not a separator here. The result points into the same buffer, so "C:\dir\a.txt" gives
    /// "a.txt".
    /// </summary>
    internal static unsafe sbyte* fileNamePart(sbyte* ppath)
    {
        sbyte* pc2 = ppath;
        while (0 != *(sbyte*)ppath)
        {
            sbyte n6 = *(sbyte*)ppath;
            if (58 == n6 || 92 == n6)
            {
                pc2 = ((sbyte*)(ppath + 1));
            }
            ppath = ((sbyte*)(ppath + 1));
        }
        return pc2;
    }
    
    /// <summary>
    /// Tracks the last '.' after the last ':' or '\', and returns the text after it only when that
    /// text is exactly three characters long. "a.txt" gives "txt". "a.html", "a.tar.gz" and
    /// "dir.x\file" give null, the last because the separator clears the dot found earlier.
    /// </summary>
    internal static unsafe sbyte* extensionPart(sbyte* ppath)
    {
        sbyte* pc6 = null;
        sbyte* pc4 = ppath;
        while (0 != *(sbyte*)pc4)
        {
            sbyte n7 = *(sbyte*)pc4;
            if (58 == n7 || 92 == n7)
            {
                pc6 = null;
            }
            else if (46 == n7)
            {
                pc6 = ((sbyte*)(pc4 + 1));
            }
            pc4 = ((sbyte*)(pc4 + 1));
        }
        if (null != pc6)
        {
            sbyte* end = pc6;
            while (0 != *(sbyte*)end)
            {
                end = ((sbyte*)(end + 1));
            }
            if (3 == (end - pc6))
            {
                return pc6;
            }
        }
        return null;
    }
    
    /// <summary>
    /// A day index counts 31 slots per month and 372 per year from 1980. The remainder r is month0
    /// * 31 + day0, and r + (r / 31) * 69 turns it into month0 * 100 + day0. Subtracting year / 100
    /// before multiplying by 100 and adding year leaves only year % 100, so the result reads as
    /// MMDDYY. Index 0 gives (0 - 19 + 101) * 100 + 1980 = 10180.
    /// </summary>
    internal static uint dayIndexToDateNum(uint ad)
    {
        uint years = ad / 372;
        int year = ((int)(years)) + 1980;
        ad = ad - years * 372;
        return (ad + (ad / 31 * 69 - (uint)(year / 100)) + 101) * 100 + (uint)year;
    }
    
    /// <summary>
    /// Splits MMDDYY: two-digit years of 70 or above go to the 1900s and below 70 to the 2000s. The
    /// unsigned tests accept months 1 to 12 and days 1 to 31 for every month, and years from 1980.
    /// 10180 gives index 0, and a two-digit year of 75 is rejected as 1975. Round trips through
    /// dayIndexToDateNum hold for years 1980 to 2069.
    /// </summary>
    internal static unsafe int dateNumToDayIndex(uint num, uint* rad)
    {
        uint month = num / 10000;
        int n13 = ((int)(month)) - 1;
        num = num - month * 10000;
        uint day = num / 100;
        int n10 = ((int)(day)) - 1;
        int n12 = ((int)(num)) - ((int)(day)) * 100;
        int n11;
        if (n12 >= 70)
        {
            n11 = 1900;
        }
        else
        {
            n11 = 2000;
        }
        n12 = n11 + n12;
        if ((uint)n13 <= 11u && (uint)n10 <= 30u && n12 >= 1980)
        {
            *(int*)rad = ((((n12 - 1980) * 12) + n13) * 31 + n10);
            return 1;
        }
        return 0;
    }
    
    /// <summary>
    /// An empty string returns 0 with *rval set to 0 and neither counter touched. Otherwise *ppar
    /// is counted and the leading digits are read, which must be exactly ndigs digits followed by
    /// ':'. The value is stored in *rval only when aih also returns non-zero. The two failure paths
    /// call ahc with 8 or 2 and count *pinv. With ndigs 4, "1234:..." reaches aih with value 1234,
    /// while "123:" takes the 2 branch.
    /// </summary>
    internal static unsafe int parseCodeField(sbyte* s, int ndigs, int clpar, int* pinv, int* ppar, uint* rval)
    {
        int n12;
        *(int*)rval = 0;
        int n13;
        if (0 == *(sbyte*)s)
        {
            return 0;
        }
        sbyte n14;
        uint n6;
        n13 = 1;
        *(int*)ppar = *(int*)ppar + 1;
        n12 = 0;
        n6 = 0;
        sbyte n15 = *(sbyte*)s;
        if (n15 >= 48)
        {
            n14 = n15;
            while (n14 <= 57)
            {
                n6 = ((uint)n14) + n6 * 10 - 48;
                n12 = n12 + 1;
                n14 = *(sbyte*)(n12 + s);
                if (n14 < 48) break;
            }
        }
        if ((n12 == ndigs) && (0x3a == *(sbyte*)(n12 + s)))
        {
            if (0 == Module1.aih(s, 0))
            {
                Module1.ahc(clpar, 8);
                *(int*)pinv = *(int*)pinv + 1;
                n13 = 0;
            }
            else
            {
                *(int*)rval = ((int)n6);
            }
        }
        else
        {
            Module1.ahc(clpar, 2);
            *(int*)pinv = *(int*)pinv + 1;
            n13 = 0;
        }
        return n13;
    }
    
    /// <summary>
    /// The section name is the string at offset 832 of the abq structure, and the file path comes
    /// from abi, so both have to be set before this is called.
    /// </summary>
    internal static unsafe void writeIniValue(sbyte* pszKey, sbyte* pszValue)
    {
        WritePrivateProfileStringA(((sbyte*)((nint)Module1.abq + 832)), pszKey, pszValue, ((sbyte*)(Module1.abi)));
        return;
    }
    
    internal static unsafe int reloadParams()
    {
        // ahk runs on the paramR at offset 908 before ahi, and only ahi's result is returned.
        Module1.ahk((paramR*)((nint)Module1.abq + 908));
        return Module1.ahi((paramR*)((nint)Module1.abq + 908));
    }
    
    /// <summary>
    /// Applies only to records whose first int is 2; other records return 0. The checks run in
    /// order and stop at the first failure, which returns 1 after ahc and setResult. The three
    /// checks are: the value at +4 against the int at offset 964 of abq (result 11), then +8 and
    /// +12 against ad_today (result 12). All comparisons are unsigned.
    /// </summary>
    internal static unsafe int checkParamLimits(paramR* pp, int cls, uint ad_today)
    {
        if (2 != *(int*)pp)
        {
            return 0;
        }
        if ((uint)(*(int*)((byte*)pp + 4)) > (uint)(*(int*)((nint)Module1.abq + 964)))
        {
            Module1.ahc(cls, 3);
            Module1.setResult(11);
            return 1;
        }
        if ((uint)(*(int*)((byte*)pp + 8)) > ad_today)
        {
            Module1.ahc(cls + 1, 7);
            Module1.setResult(12);
            return 1;
        }
        if ((uint)(*(int*)((byte*)pp + 12)) > ad_today)
        {
            Module1.ahc(cls + 2, 7);
            Module1.setResult(12);
            return 1;
        }
        return 0;
    }
    
    /// <summary>
    /// Returns the larger of a and b. When they differ it clears *rZeroIfDiff and calls ahc. It
    /// never sets the flag to non-zero, so a caller comparing several pairs starts it at non-zero
    /// and checks it once at the end.
    /// </summary>
    internal static unsafe uint maxCompare(uint a, uint b, int par, int* rZeroIfDiff)
    {
        if (a != b)
        {
            *(int*)rZeroIfDiff = 0;
            Module1.ahc(par + 40, 4);
        }
        uint n6;
        if (a < b)
        {
            n6 = b;
        }
        else
        {
            n6 = a;
        }
        return n6;
    }
    
    /// <summary>
    /// Unlike assureDirSeparator, an empty string stays empty and only '\' and ':' count as an
    /// ending, so "dir/" becomes "dir/\". Two spare bytes are needed after the terminator position.
    /// </summary>
    internal static unsafe void assureBackslash(sbyte* p)
    {
        int n4;
        n4 = 0;
        sbyte n7 = *(sbyte*)p;
        if (n7 != 0)
        {
            sbyte n3;
            do
            {
                n3 = ((sbyte)(n7));
                n4 = n4 + 1;
                p = ((sbyte*)(p + 1));
                n7 = *(sbyte*)p;
            }
            while (n7 != 0);
            if (0 != n4)
            {
                if (0x5c != (int)((sbyte)(n3)))
                {
                    if ((sbyte)((sbyte)(n3)) != 58)
                    {
                        *(sbyte*)p = ((sbyte)(92));
                        *(sbyte*)((p + 1)) = 0;
                    }
                }
            }
        }
        return;
    }
    
    /// <summary>
    /// 736592 is 1980 * 372 + 32, so the formula is (year - 1980) * 372 + (month - 1) * 31 + (day -
    /// 1), the same index that dateNumToDayIndex builds. Year 1980, month 1, day 1 gives 0. The
    /// ushort result holds indexes up to 65535.
    /// </summary>
    internal static ushort dayIndexFromDate(int year, int month, int day)
    {
        return (ushort)(day + (year * 12 + month) * 31 - 736592);
    }
    
    /// <summary>
    /// Stores res at offset 896 of abq. When the int at 936 is non-zero and the one at 1012 is 0,
    /// it also calls ahc(60, 9) and passes ago()'s result to ahd. It returns 0 in every case.
    /// </summary>
    internal static unsafe int setResult(int res)
    {
        *(int*)((nint)Module1.abq + 896) = res;
        if ((*(int*)((nint)Module1.abq + 936) != 0) && (*(int*)((nint)Module1.abq + 1012) == 0))
        {
            Module1.ahc(60, 9);
            Module1.ahd(Module1.ago());
        }
        return 0;
    }
    
    /// <summary>
    /// Keeps the folder of the app data file name, including its trailing backslash:
    /// "D:\data\app.ini" becomes "D:\data\". A name with no backslash is emptied.
    /// </summary>
    internal static unsafe void appDataFolder(sbyte* rpath, int len)
    {
        Module1.appdataGetAppDataFileName((null), rpath, ((uint)(len)));
        sbyte* pc2 = Module1.alj(rpath, 92);
        if (null != pc2)
        {
            *(sbyte*)((pc2 + 1)) = 0;
        }
        else
        {
            *(sbyte*)rpath = 0;
        }
        return;
    }
    
    /// <summary>
    /// Reads at most nd digits and succeeds only if exactly nd were read; the character after them
    /// is not checked, so "12345" with nd 3 gives 123. *rval is left untouched on failure.
    /// </summary>
    internal static unsafe int parseFixedDigits(sbyte* p, int nd, int* rval)
    {
        int n4 = 0;
        int n5 = 0;
        sbyte n6;
        n6 = *(sbyte*)p;
        if (n6 >= 48)
        {
            while (n6 <= (sbyte)57 && n4 < nd)
            {
                n4 = n4 + 1;
                n5 = n6 + (n5 * 10) - 48;
                p = ((sbyte*)(p + 1));
                n6 = *(sbyte*)p;
                if (n6 < 48)
                {
                    break;
                }
            }
        }
        if (nd != n4)
        {
            return 0;
        }
        *(int*)rval = n5;
        return 1;
    }
    
    /// <summary>
    /// Moves *ps forward by nd only when parseFixedDigits succeeds, so a failed attempt leaves the
    /// position where it was.
    /// </summary>
    internal static unsafe int takeFixedDigits(sbyte** ps, int nd, int* rval)
    {
        int n4 = Module1.parseFixedDigits(*ps, nd, rval);
        if (0 != n4)
        {
            *ps = *ps + nd;
        }
        return n4;
    }
    
    /// <summary>
    /// The counter at offset 944 of abq allows three failures: the first three calls raise it to 1,
    /// 2 and 3 and return 1. Any later call returns 0 and sets result 15, and the counter stays at
    /// 3. tcode is stored at offset 948 and aim runs whether or not the limit was reached.
    /// </summary>
    internal static unsafe int noteFailure(int tcode)
    {
        Module1.ahc(80, tcode);
        int n4;
        rcodeCtxR* p1 = (rcodeCtxR*)((nint)Module1.abq + 944);
        uint n3 = ((uint)(*(int*)p1));
        if (3 > n3)
        {
            n4 = 1;
            *(int*)p1 = ((int)(n3 + 1));
        }
        else
        {
            n4 = 0;
            Module1.setResult(15);
        }
        *(int*)((nint)Module1.abq + 948) = tcode;
        Module1.aim();
        return n4;
    }
    
    /// <summary>
    /// Runs only while acb is 0 or more. It clears abx, sends byte 22 and then acb as two bytes,
    /// and calls aiy. Setting acb to -1 afterwards makes a second cancel do nothing.
    /// </summary>
    internal static void rcrmJobCancel()
    {
        if (Module1.acb >= 0)
        {
            Module1.abx = 0;
            Module1.aja((byte)22);
            Module1.sendWord(Module1.acb);
            Module1.aiy(Module1.abx, 1);
            Module1.acb = -1;
        }
        return;
    }
    
    /// <summary>
    /// ach uses -1 to mean no handle. Resetting it to -1 after CloseHandle makes a repeated close
    /// do nothing.
    /// </summary>
    internal static unsafe void closePipe()
    {
        if (!((nint)Module1.ach == -1))
        {
            CloseHandle(Module1.ach);
            Module1.ach = (void*)(-1);
        }
        return;
    }
    
    /// <summary>
    /// Each byte of the string is sent through aja, followed by one 0 byte as a terminator, so an
    /// empty string sends just that 0.
    /// </summary>
    internal static unsafe void sendString(sbyte* pszStr)
    {
        for (sbyte n3 = *(sbyte *)pszStr; n3 != 0; n3 = *(sbyte *)pszStr)
        {
            Module1.aja((byte)n3);
            pszStr = (sbyte *) pszStr + 1;
        }
        Module1.aja(0);
    }
    
    /// <summary>
    /// Sends the low 16 bits of val high byte first; 0x1234 goes out as 0x12 then 0x34, and
    /// readWord puts the two bytes back together the same way.
    /// </summary>
    internal static void sendWord(int val)
    {
        Module1.aja((byte)(val >> 8));
        Module1.aja((byte)val);
    }
    
    internal static unsafe int readWord(byte* ps)
    {
        return (((int)(*(byte*)ps)) << 8) | ((int)(*(byte*)((ps + 1))));
    }
    
    /// <summary>
    /// Reads four bytes most significant first: 00 00 01 02 gives 258.
    /// </summary>
    internal static unsafe int readLong(byte* ps)
    {
        return ((((((int)(*(byte*)ps) << 8) | ((int)(*(byte*)((ps + 1))))) << 8) | ((int)(*(byte*)((ps + 2))))) << 8) | ((int)(*(byte*)((ps + 3))));
    }
    
    /// <summary>
    /// Forwards with a last argument of 0 and returns the result of PtRegCreateKeyExA unchanged.
    /// </summary>
    internal static unsafe int PtRegCreateKeyA(HKEY__* hKey, sbyte* pKey, HKEY__** rKey)
    {
        return PtRegCreateKeyExA(hKey, pKey, rKey, 0);
    }
    
    /// <summary>
    /// sa_accR layout: the values at +0 and +4 are released with FreeSid, and those at +8 and +12
    /// with LocalFree, each only when non-zero. The fields are not cleared, and the method returns
    /// null in every case.
    /// </summary>
    internal static unsafe void* freeSecurity(sa_accR* psacc)
    {
        void* n3 = (void*)(uint)(*(int*)psacc);
        if (null != n3)
        {
            Module1.FreeSid(n3);
        }
        void* n5 = (void*)(uint)(*(int*)((byte*)psacc + 4));
        if (null != n5)
        {
            Module1.FreeSid(n5);
        }
        void* n6 = (void*)(uint)(*(int*)((byte*)psacc + 8));
        if (null != n6)
        {
            Module1.LocalFree(n6);
        }
        void* n10 = (void*)(uint)(*(int*)((byte*)psacc + 12));
        if (null != n10)
        {
            Module1.LocalFree(n10);
        }
        return null;
    }
    
    internal static unsafe void* inmemdlgOpen(tagRECT* pR, sbyte* pszTitle)
    {
        // privR layout: +0 the template memory handle, +4 the cached locked pointer, +8 the
        // capacity, +12 the bytes used (rounded up to 4), and +16 the header size before rounding.
        privR* pv5 = (privR*)GlobalAlloc(64, 20);
        if ((pv5 != null))
        {
            int* rect = (int*)pR;
            int n8 = Module1.lstrlenA(pszTitle);
            // Header bytes are 24 plus two per title character. The title "Print" gives 34, the
            // used size is rounded up to 36, and the buffer capacity becomes 36 + 1024 = 1060.
            int n11 = (n8 * 2) + 24;
            *(int*)((byte*)pv5 + 12) = n11;
            *(int*)((byte*)pv5 + 16) = n11;
            int n6 = n11 % 4;
            if (0 != n6)
            {
                *(int*)((byte*)pv5 + 12) = (n11 - n6) + 4;
            }
            int n5 = *(int*)((byte*)pv5 + 12) + 1024;
            *(int*)((byte*)pv5 + 8) = n5;
            void* n3 = GlobalAlloc(66, (uint)n5);
            *(int*)pv5 = (int)n3;
            if (null != n3)
            {
                DLGTEMPLATE* pd = ((DLGTEMPLATE*)(Module1.lockTemplate(pv5)));
                byte* pb = (byte*)pd;
                *(int*)(pb + 4) = 0;
                *(int*)pb = unchecked((int)0x90C80880);
                *(short*)(pb + 8) = 0;
                *(short*)(pb + 10) = (short)Module1.toDialogUnits(rect[0]);
                *(short*)(pb + 12) = (short)Module1.toDialogUnits(rect[1]);
                *(short*)(pb + 14) = (short)Module1.toDialogUnits(rect[2] - rect[0]);
                *(short*)(pb + 16) = (short)Module1.toDialogUnits(rect[3] - rect[1]);
                byte* pn4 = pb + 18;
                *(short*)pn4 = 0;
                *(short*)(pn4 + 2) = 0;
                Module1.MultiByteToWideChar(0, 1, pszTitle, n8, ((char*)(pn4 + 4)), 1024);
            }
            else
            {
                // When the template buffer cannot be allocated, the record is freed too and the
                // method returns null. unlockTemplate accepts that null.
                GlobalFree(pv5);
                pv5 = null;
            }
        }
        // The template is returned unlocked; inmemdlgGetHandle locks it again when the caller
        // needs the pointer.
        Module1.unlockTemplate(pv5);
        return (void*)(pv5);
    }
    
    /// <summary>
    /// Unlocks first, then frees the template block found at offset 0, then the record itself.
    /// After this the handle must not be used again.
    /// </summary>
    internal static unsafe void inmemdlgDispose(void* pHandle)
    {
        if ((null != pHandle))
        {
            Module1.unlockTemplate((privR*)(pHandle));
            GlobalFree((void*)(uint)(*(int*)pHandle));
            GlobalFree(pHandle);
        }
        return;
    }
    
    internal static unsafe void* inmemdlgGetHandle(void* pHandle)
    {
        // Returns the locked template pointer, cached at offset 4 of the record. It stays locked
        // until unlockTemplate or inmemdlgDispose runs.
        return Module1.lockTemplate((privR*)(pHandle));
    }
    
    internal static unsafe int inmemdlgAddButton(void* pHandle, tagRECT* pR, sbyte* pszTitle, int id)
    {
        // The three add helpers differ only in the arguments passed to ajl: buttons and check
        // boxes pass 128 with 0 or 3, and statics pass 130 with id -1.
        return Module1.ajl(pHandle, pR, pszTitle, id, 128, 0);
    }
    
    internal static unsafe int inmemdlgAddCheckBox(void* pHandle, tagRECT* pR, sbyte* pszTitle, int id)
    {
        return Module1.ajl(pHandle, pR, pszTitle, id, 128, 3);
    }
    
    internal static unsafe int inmemdlgAddStatic(void* pHandle, tagRECT* pR, sbyte* pszTitle)
    {
        return Module1.ajl(pHandle, pR, pszTitle, -1, 130, 0);
    }
    
    internal static unsafe void* lockTemplate(privR* pv)
    {
        if (null == pv)
        {
            return null;
        }
        // GlobalLock is called only when no pointer is cached, so lockTemplate and unlockTemplate
        // pair one lock with one unlock however often lockTemplate is called.
        if (0 == *(int*)((byte*)pv + 4))
        {
            *(int*)((byte*)pv + 4) = ((int)(GlobalLock((void*)(uint)(*(int*)pv))));
        }
        return ((void*)(uint)(*(int*)((byte*)pv + 4)));
    }
    
    internal static unsafe void unlockTemplate(privR* pv)
    {
        if (null != pv)
        {
            if (0 != *(int*)((byte*)pv + 4))
            {
                GlobalUnlock((void*)(uint)(*(int*)pv));
                *(int*)((byte*)pv + 4) = 0;
            }
        }
        return;
    }
    
    /// <summary>
    /// Hands out nneed bytes at the current used offset and advances it. If the reservation would
    /// pass the capacity, the block is unlocked and resized to used + nneed + 1024. For example,
    /// capacity 1060, used 36 and nneed 40 gives a pointer at base + 36 and used becomes 76. A
    /// failed resize returns null and leaves the old block and sizes in place. After a resize,
    /// pointers from an earlier lock may no longer be valid.
    /// </summary>
    internal static unsafe void* reserveTemplate(privR* pv, int nneed)
    {
        if (null == pv)
        {
            return null;
        }
        sbyte* pc2;
        if (*(int*)((byte*)pv + 12) + nneed > *(int*)((byte*)pv + 8))
        {
            Module1.unlockTemplate(pv);
            void* pv4;
            int n5 = nneed + *(int*)((byte*)pv + 12) + 1024;
            pv4 = GlobalReAlloc((void*)(uint)(*(int*)pv), ((uint)(n5)), 66);
            if (null == pv4)
            {
                return null;
            }
            *(int*)((byte*)pv + 8) = n5;
            *(int*)pv = ((int)(pv4));
        }
        pc2 = ((sbyte*)(Module1.lockTemplate(pv)));
        if (null != pc2)
        {
            int n6 = *(int*)((byte*)pv + 12);
            pc2 = ((sbyte*)(n6 + (sbyte*)pc2));
            *(int*)((byte*)pv + 12) = n6 + nneed;
        }
        return ((void*)(pc2));
    }
    
    internal static int toDialogUnits(int dim)
    {
        // Shifting left one bit and dividing by four halves the value, rounding toward zero: 7
        // gives 3 and -7 gives -3.
        return (((int)(dim << 1))) / 4;
    }
    
    /// <summary>
    /// Message 272 returns 1. Message 273 with wParam 1 ends the dialog with 1 when control 3 is
    /// unchecked and with 2 when it is checked. wParam 2 ends it with 0, and wParam 3 is handled
    /// without closing. Any other value returns 0.
    /// </summary>
    internal static unsafe int checkDlgProc(HWND__* hDlg, uint message, uint wParam, int lParam)
    {
        switch (message)
        {
            case 272:
                return 1;
            case 273:
                switch (wParam)
                {
                    case 1:
                        EndDialog(hDlg, 0u == IsDlgButtonChecked(hDlg, 3) ? 1 : 2);
                        return 1;
                    case 2:
                        EndDialog(hDlg, 0);
                        return 1;
                    case 3:
                        return 1;
                }
                return 0;
        }
        return 0;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool isNativeLoadSafe()
    {
        // Returns true when the dllmain reason is unset (all bits set) or the vcclrit reason is
        // set. Otherwise it returns true only when the dllmain reason is neither 0 nor 1.
        if (uint.MaxValue == Module1.__native_dllmain_reason)
        {
            return true;
        }
        if (uint.MaxValue != Module1.__native_vcclrit_reason)
        {
            return true;
        }
        return Module1.__native_dllmain_reason != 1u && Module1.__native_dllmain_reason != 0u;
    }
    
    internal static unsafe int keepAliveCallback(void* cookie)
    {
        GC.KeepAlive(2147483647);
        return 0;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool isInitPending()
    {
        // True while a per-process part exists but is not yet initialised, or a native part exists
        // that is not initialised and whose startup state is still the zero value.
        return (Module1.hasPerProcess() && !Module1.defaultInitializedPerProcess) || (Module1.hasNative() && !Module1.defaultInitializedNative && 0 == (int)Module1.__native_startup_state);
    }
    
    /// <summary>
    /// Each reset helper below sets one of the fixed-address statics back to 0, false or its
    /// default value.
    /// </summary>
    internal static void resetAppDomainInitialized()
    {
        Module1.appDomainInitialized = 0;
        return;
    }
    
    internal static void resetAppDomainUninitialized()
    {
        Module1.appDomainUninitialized = 0;
        return;
    }
    
    internal static void resetIsDefaultDomain()
    {
        Module1.isDefaultDomain = false;
        return;
    }
    
    internal static void resetPerProcessProgress()
    {
        Module1.perProcessProgress = default(CrtImplementationDetails.Progress.State);
        return;
    }
    
    internal static void resetNativeProgress()
    {
        Module1.nativeProgress = default(CrtImplementationDetails.Progress.State);
        return;
    }
    
    internal static void resetNativeFromCctorProgress()
    {
        Module1.nativeFromCctorProgress = default(CrtImplementationDetails.Progress.State);
        return;
    }
    
    internal static void resetVtablesProgress()
    {
        Module1.vtablesProgress = default(CrtImplementationDetails.Progress.State);
        return;
    }
    
    internal static unsafe void initializeDefaultDomain(CrtImplementationDetails.LanguageSupport* a)
    {
        // The message is stored in the handle before the step runs, so if defaultDomainInitialize
        // throws, a catch that reads the handle, as initialize does, reports this text.
        Module1.handleSet(((GcrootString*)(a)), "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        Module1.defaultDomainInitialize();
        return;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static unsafe void registerUnload(CrtImplementationDetails.LanguageSupport* a)
    {
        // Replaces the failure text before registering, so a failure here is reported with this
        // message instead of the one set earlier.
        Module1.handleSet(((GcrootString*)(a)), "The C++ module failed to load during registration for the unload events.\n");
        System.EventHandler n2;
        n2 = new System.EventHandler(Module1.domainUnload);
        Module1.RegisterModuleUninitializer(n2);
        return;
    }
    
    internal static void uninitializeAppDomain()
    {
        Module1._app_exit_callback();
        return;
    }
    
    /// <summary>
    /// _cexit and the startup-state reset run only when initializedNativeFromCctor is set, so native
    /// termination is not repeated. The flags are cleared so a later initialisation starts fresh.
    /// </summary>
    internal static unsafe int uninitializeDefaultDomain(void* cookie)
    {
        Module1._exit_callback();
        Module1.defaultInitializedPerProcess = false;
        if (Module1.initializedNativeFromCctor)
        {
            Module1._cexit();
            Module1.__native_startup_state = default(__enative_startup_state);
            Module1.initializedNativeFromCctor = false;
        }
        Module1.defaultInitializedNative = false;
        return 0;
    }

    [ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Runtime.ConstrainedExecution.PrePrepareMethodAttribute()]
    internal static void domainUnload(object source, EventArgs arguments)
    {
        // Interlocked.Exchange lets only the first unload of an initialised domain run the exit
        // callbacks. Only the domain that brings domainCount to zero runs defaultDomainUninitialize.
        if (0 != Module1.appDomainInitialized && Interlocked.Exchange(ref Module1.appDomainUninitialized, 1) == 0)
        {
            bool lastDomain = Interlocked.Decrement(ref Module1.domainCount) == 0;
            // The domain's exit callbacks run before defaultDomainUninitialize, so per-domain
            // teardown comes first when this is the last domain.
            Module1._app_exit_callback();
            if (lastDomain)
            {
                Module1.defaultDomainUninitialize();
            }
        }
        return;
    }

    [ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static unsafe void cleanup(CrtImplementationDetails.LanguageSupport* a, Exception innerException)
    {
        try
        {
            // Undoes the increment that initialize made, and runs default-domain teardown only
            // when the count reaches zero. A throw here is wrapped together with the original
            // failure; the bare catch covers throws that are not System.Exception.
            bool lastDomain = Interlocked.Decrement(ref Module1.domainCount) == 0;
            Module1.uninitializeAppDomain();
            if (lastDomain)
            {
                Module1.defaultDomainUninitialize();
            }
        }
        catch (System.Exception ex)
        {
            Module1.ThrowNestedModuleLoadException(innerException, ex);
        }
        catch
        {
            Module1.ThrowNestedModuleLoadException(innerException, null);
        }
    }

    [ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static unsafe void initialize(CrtImplementationDetails.LanguageSupport* a)
    {
        bool n9 = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Module1.handleSet(((GcrootString*)(a)), "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment and n9 = true sit in a finally inside a constrained region, so an
            // asynchronous abort cannot fall between them. cleanup then decrements only when the
            // increment really happened.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref Module1.domainCount);
                n9 = true;
            }
            // initializeModule runs with "The C++ module failed to load.\n" already in the handle,
            // and later steps may replace it. Whatever text is there when an exception arrives is
            // passed to ThrowModuleLoadException.
            Module1.initializeModule(a);
        }
        catch (System.Exception ex)
        {
            if (n9)
            {
                Module1.cleanup(a, ex);
            }
            Module1.ThrowModuleLoadException(Module1.handleGet(((GcrootString*)(a))), ex);
        }
        catch
        {
            if (n9)
            {
                Module1.cleanup(a, null);
            }
            Module1.ThrowModuleLoadException(Module1.handleGet(((GcrootString*)(a))), null);
        }
    }
    
    internal static unsafe CrtImplementationDetails.LanguageSupport* construct(CrtImplementationDetails.LanguageSupport* a)
    {
        // Puts a new GC handle in the first four bytes of the LanguageSupport block. dispose frees
        // it, so the two are paired once per object.
        Module1.handleAlloc((GcrootString*)(a));
        return a;
    }
    
    internal static unsafe void dispose(CrtImplementationDetails.LanguageSupport* a)
    {
        Module1.handleFree((GcrootString*)(a));
        return;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static unsafe GcrootString* handleAlloc(GcrootString* a)
    {
        // Allocates a normal handle with no target, and the address is kept as a 32-bit int.
        // handleSet fills the target in later.
        System.IntPtr intPtr = (System.IntPtr)GCHandle.Alloc(null);
        *(int*)a = intPtr.ToInt32();
        return a;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static unsafe void handleFree(GcrootString* a)
    {
        // Frees the handle and zeroes the stored int, so the block no longer refers to a freed
        // handle.
        GCHandle gCHandle = (GCHandle)new System.IntPtr(*(int*)a);
        gCHandle.Free();
        *(int*)a = 0;
        return;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static unsafe GcrootString* handleSet(GcrootString* a, string t)
    {
        GCHandle gCHandle = (GCHandle)new System.IntPtr(*(int*)a);
        gCHandle.Target = t;
        return a;
    }
    
    internal static unsafe string handleGet(GcrootString* a)
    {
        GCHandle gCHandle = (GCHandle)new System.IntPtr(*(int*)a);
        // The cast to string holds because handleSet is the only writer and it stores strings; a
        // handle never set returns null.
        return (string)gCHandle.Target;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static unsafe System.ValueType getLockHandle()
    {
        // Returns the GCHandle boxed as a ValueType, or null when lockHandle is null.
        if (null != Module1.lockHandle)
        {
            System.IntPtr intPtr = new System.IntPtr(Module1.lockHandle);
            return GCHandle.FromIntPtr(intPtr);
        }
        return null;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static bool isLockCreated()
    {
        return Module1.getModuleCookieObject() != null;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static unsafe void addLockRef()
    {
        // Creates the cookie object only when none exists, resetting the count to 0 first; the
        // increment then makes the first call leave the count at 1.
        if (!Module1.isLockCreated())
        {
            object cookie = new object();
            Module1.lockHandle = null;
            Module1.setModuleCookieObject(cookie);
            Module1.lockRefCount = 0;
        }
        Module1.lockRefCount = Module1.lockRefCount + 1;
        return;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static bool initLock()
    {
        // Returns whether the cookie exists after adding a reference. The _initatexit helpers need
        // that result before they allocate.
        Module1.addLockRef();
        return Module1.isLockCreated();
    }

    /// <summary>
    /// clearModuleCookieObject runs when the count drops to zero.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static void releaseLockRef()
    {
        Module1.lockRefCount = Module1.lockRefCount - 1;
        if (Module1.lockRefCount == 0)
        {
            Module1.clearModuleCookieObject();
        }
        return;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static unsafe int _initatexit_m()
    {
        int n4 = 0;
        if (Module1.initLock())
        {
            // 128 bytes hold 32 four-byte entries. The start is stored encoded, and setting end
            // equal to start marks the list as empty. The result is 1 only when the lock exists.
            System.IntPtr value = Marshal.AllocHGlobal(128);
            Module1.__onexitbegin_m = ((delegate *<void>*) Module1._encode_pointer(value.ToPointer()));
            Module1.__onexitend_m = Module1.__onexitbegin_m;
            Module1.__exit_list_size = 32u;
            n4 = 1;
        }
        return n4;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static unsafe int _initatexit_app_domain()
    {
        if (Module1.initLock())
        {
            // Same allocation as _initatexit_m, but for the per-domain list. It returns 1 even
            // when the lock could not be created and nothing was allocated.
            System.IntPtr value = Marshal.AllocHGlobal(128);
            Module1.__onexitbegin_app_domain = ((delegate *<void>*) Module1._encode_pointer(value.ToPointer()));
            Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
            Module1.__exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static System.ModuleHandle currentModuleHandle()
    {
        // Takes the module that defines ThisModule, so tokens are resolved against this assembly's
        // own module.
        return (typeof(CrtImplementationDetails.ThisModule)).Module.ModuleHandle;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static unsafe delegate*<void*> resolveMethod(delegate*<void*> methodToken)
    {
        System.ModuleHandle moduleHandle = Module1.currentModuleHandle();
        // The pointer value is treated as a method metadata token: it is resolved in the current
        // module, and the runtime entry pointer of that method is returned as a function pointer.
        System.RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
        System.IntPtr intPtr = runtimeMethodHandle.GetFunctionPointer();
        return ((delegate*<void*>)(intPtr.ToPointer()));
    }
}
