using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* LocalFree(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptHashData(uint p0, byte* p1, uint p2, uint p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern int CryptDestroyHash(uint p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern int CryptDestroyKey(uint p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptGenKey(uint p0, uint p1, uint p2, uint* p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* LocalAlloc(uint p0, uint p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptCreateHash(uint p0, uint p1, uint p2, uint p3, uint* p4);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptEncrypt(uint p0, uint p1, int p2, uint p3, byte* p4, uint* p5, uint p6);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptImportKey(uint p0, byte* p1, uint p2, uint p3, uint p4, uint* p5);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptGenRandom(uint p0, uint p1, byte* p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern uint GetLastError();
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptAcquireContextA(uint* p0, sbyte* p1, sbyte* p2, uint p3, uint p4);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern int CryptReleaseContext(uint p0, uint p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptGetKeyParam(uint p0, uint p1, byte* p2, uint* p3, uint p4);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint FormatMessageA(uint p0, void* p1, uint p2, uint p3, sbyte* p4, uint p5, sbyte** p6);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptSetKeyParam(uint p0, uint p1, byte* p2, uint p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptExportKey(uint p0, uint p1, uint p2, uint p3, byte* p4, uint* p5);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptGetHashParam(uint p0, uint p1, byte* p2, uint* p3, uint p4);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int MessageBoxA(HWND__* p0, sbyte* p1, sbyte* p2, uint p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _stricmp(sbyte* p0, sbyte* p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* malloc(uint p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void free(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* lstrcpyA(sbyte* p0, sbyte* p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void GetSystemTime(_SYSTEMTIME* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fclose(_iobuf* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fseek(_iobuf* p0, int p1, int p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ftell(_iobuf* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint fread(void* p0, uint p1, uint p2, _iobuf* p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void deleteArray(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe _iobuf* fopen(sbyte* p0, sbyte* p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strncpy(sbyte* p0, sbyte* p1, uint p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* newArray(uint p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int lstrlenA(sbyte* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint fwrite(void* p0, uint p1, uint p2, _iobuf* p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* realloc(void* p0, uint p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memmove(void* p0, void* p1, uint p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _unlink(sbyte* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int rename(sbyte* p0, sbyte* p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetFileAttributesA(sbyte* p0, uint p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* lstrcatA(sbyte* p0, sbyte* p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetSystemDirectoryA(sbyte* p0, uint p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint strlen(sbyte* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _strnicmp(sbyte* p0, sbyte* p1, uint p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegCloseKey(HKEY__* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CloseHandle(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* CreateMutexA(_SECURITY_ATTRIBUTES* p0, int p1, sbyte* p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetModuleFileNameA(HINSTANCE__* p0, sbyte* p1, uint p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strrchr(sbyte* p0, int p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int WritePrivateProfileStringA(sbyte* p0, sbyte* p1, sbyte* p2, sbyte* p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void GetLocalTime(_SYSTEMTIME* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetPrivateProfileStringA(sbyte* p0, sbyte* p1, sbyte* p2, sbyte* p3, uint p4, sbyte* p5);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegOpenKeyExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, HKEY__** p4);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegCreateKeyExA(HKEY__* p0, sbyte* p1, uint p2, sbyte* p3, uint p4, uint p5, _SECURITY_ATTRIBUTES* p6, HKEY__** p7, uint* p8);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* fgets(sbyte* p0, int p1, _iobuf* p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint WNetOpenEnumA(uint p0, uint p1, uint p2, _NETRESOURCEA* p3, void** p4);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegEnumKeyExA(HKEY__* p0, uint p1, sbyte* p2, uint* p3, uint* p4, sbyte* p5, uint* p6, _FILETIME* p7);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetPrivateProfileIntA(sbyte* p0, sbyte* p1, int p2, sbyte* p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegQueryValueExA(HKEY__* p0, sbyte* p1, uint* p2, uint* p3, byte* p4, uint* p5);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegSetValueExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, byte* p4, uint p5);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _access(sbyte* p0, int p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint WNetEnumResourceA(void* p0, uint* p1, void* p2, uint* p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetComputerNameA(sbyte* p0, uint* p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint WNetCloseEnum(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint WNetGetUniversalNameA(sbyte* p0, uint p1, void* p2, uint* p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ReadFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int WriteFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int WaitNamedPipeA(sbyte* p0, uint p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* CreateFileA(sbyte* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetFullPathNameA(sbyte* p0, uint p1, sbyte* p2, sbyte** p3);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SHGetFolderPathA(HWND__* p0, int p1, void* p2, uint p3, sbyte* p4);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetLongPathNameA(sbyte* p0, sbyte* p1, uint p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int atoi(sbyte* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* GlobalReAlloc(void* p0, uint p1, uint p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* GlobalFree(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GlobalUnlock(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetRect(tagRECT* p0, int p1, int p2, int p3, int p4);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* GlobalAlloc(uint p0, uint p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int EndDialog(HWND__* p0, int p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint IsDlgButtonChecked(HWND__* p0, int p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* GlobalLock(void* p0);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memset(void* p0, int p1, uint p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memcpy(void* p0, void* p1, uint p2);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* calloc(uint p0, uint p1);
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint p0);
}
