using System.Runtime.InteropServices;
using System.Security;

// The Windows API and C runtime functions the part calls.
internal unsafe partial class Module1
{
    [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* LocalFree(void* p0);
    [DllImport("advapi32.dll", EntryPoint = "CryptHashData", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptHashData(uint p0, byte* p1, uint p2, uint p3);
    [DllImport("advapi32.dll", EntryPoint = "CryptDestroyHash", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern int CryptDestroyHash(uint p0);
    [DllImport("advapi32.dll", EntryPoint = "CryptDestroyKey", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern int CryptDestroyKey(uint p0);
    [DllImport("advapi32.dll", EntryPoint = "CryptGenKey", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptGenKey(uint p0, uint p1, uint p2, uint* p3);
    [DllImport("kernel32.dll", EntryPoint = "LocalAlloc", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* LocalAlloc(uint p0, uint p1);
    [DllImport("advapi32.dll", EntryPoint = "CryptCreateHash", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptCreateHash(uint p0, uint p1, uint p2, uint p3, uint* p4);
    [DllImport("advapi32.dll", EntryPoint = "CryptEncrypt", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptEncrypt(uint p0, uint p1, int p2, uint p3, byte* p4, uint* p5, uint p6);
    [DllImport("advapi32.dll", EntryPoint = "CryptImportKey", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptImportKey(uint p0, byte* p1, uint p2, uint p3, uint p4, uint* p5);
    [DllImport("advapi32.dll", EntryPoint = "CryptGenRandom", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptGenRandom(uint p0, uint p1, byte* p2);
    [DllImport("kernel32.dll", EntryPoint = "GetLastError", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern uint GetLastError();
    [DllImport("advapi32.dll", EntryPoint = "CryptAcquireContextA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptAcquireContextA(uint* p0, sbyte* p1, sbyte* p2, uint p3, uint p4);
    [DllImport("advapi32.dll", EntryPoint = "CryptReleaseContext", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern int CryptReleaseContext(uint p0, uint p1);
    [DllImport("advapi32.dll", EntryPoint = "CryptGetKeyParam", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptGetKeyParam(uint p0, uint p1, byte* p2, uint* p3, uint p4);
    [DllImport("kernel32.dll", EntryPoint = "FormatMessageA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint FormatMessageA(uint p0, void* p1, uint p2, uint p3, sbyte* p4, uint p5, sbyte** p6);
    [DllImport("advapi32.dll", EntryPoint = "CryptSetKeyParam", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptSetKeyParam(uint p0, uint p1, byte* p2, uint p3);
    [DllImport("advapi32.dll", EntryPoint = "CryptExportKey", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptExportKey(uint p0, uint p1, uint p2, uint p3, byte* p4, uint* p5);
    [DllImport("advapi32.dll", EntryPoint = "CryptGetHashParam", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CryptGetHashParam(uint p0, uint p1, byte* p2, uint* p3, uint p4);
    [DllImport("msvcrt.dll", EntryPoint = "??2@YAPAXI@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint p0);
    [DllImport("msvcrt.dll", EntryPoint = "??3@YAXPAX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* p0);
    [DllImport("user32.dll", EntryPoint = "MessageBoxA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int MessageBoxA(HWND__* p0, sbyte* p1, sbyte* p2, uint p3);
    [DllImport("msvcrt.dll", EntryPoint = "_stricmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _stricmp(sbyte* p0, sbyte* p1);
    [DllImport("msvcrt.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* malloc(uint p0);
    [DllImport("msvcrt.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void free(void* p0);
    [DllImport("kernel32.dll", EntryPoint = "lstrcpyA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* lstrcpyA(sbyte* p0, sbyte* p1);
    [DllImport("kernel32.dll", EntryPoint = "GetSystemTime", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void GetSystemTime(_SYSTEMTIME* p0);
    [DllImport("msvcrt.dll", EntryPoint = "fclose", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fclose(_iobuf* p0);
    [DllImport("msvcrt.dll", EntryPoint = "fseek", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fseek(_iobuf* p0, int p1, int p2);
    [DllImport("msvcrt.dll", EntryPoint = "ftell", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ftell(_iobuf* p0);
    [DllImport("msvcrt.dll", EntryPoint = "fread", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint fread(void* p0, uint p1, uint p2, _iobuf* p3);
    [DllImport("msvcrt.dll", EntryPoint = "??_V@YAXPAX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void deleteArray(void* p0);
    [DllImport("msvcrt.dll", EntryPoint = "fopen", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe _iobuf* fopen(sbyte* p0, sbyte* p1);
    [DllImport("msvcrt.dll", EntryPoint = "strncpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strncpy(sbyte* p0, sbyte* p1, uint p2);
    [DllImport("msvcrt.dll", EntryPoint = "??_U@YAPAXI@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* newArray(uint p0);
    [DllImport("kernel32.dll", EntryPoint = "lstrlenA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int lstrlenA(sbyte* p0);
    [DllImport("msvcrt.dll", EntryPoint = "fwrite", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint fwrite(void* p0, uint p1, uint p2, _iobuf* p3);
    [DllImport("msvcrt.dll", EntryPoint = "realloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* realloc(void* p0, uint p1);
    [DllImport("msvcrt.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memmove(void* p0, void* p1, uint p2);
    [DllImport("msvcrt.dll", EntryPoint = "_unlink", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _unlink(sbyte* p0);
    [DllImport("msvcrt.dll", EntryPoint = "rename", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int rename(sbyte* p0, sbyte* p1);
    [DllImport("kernel32.dll", EntryPoint = "SetFileAttributesA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetFileAttributesA(sbyte* p0, uint p1);
    [DllImport("kernel32.dll", EntryPoint = "lstrcatA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* lstrcatA(sbyte* p0, sbyte* p1);
    [DllImport("kernel32.dll", EntryPoint = "GetSystemDirectoryA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetSystemDirectoryA(sbyte* p0, uint p1);
    [DllImport("msvcrt.dll", EntryPoint = "strlen", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint strlen(sbyte* p0);
    [DllImport("msvcrt.dll", EntryPoint = "_strnicmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _strnicmp(sbyte* p0, sbyte* p1, uint p2);
    [DllImport("advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegCloseKey(HKEY__* p0);
    [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CloseHandle(void* p0);
    [DllImport("kernel32.dll", EntryPoint = "CreateMutexA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* CreateMutexA(_SECURITY_ATTRIBUTES* p0, int p1, sbyte* p2);
    [DllImport("kernel32.dll", EntryPoint = "GetModuleFileNameA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetModuleFileNameA(HINSTANCE__* p0, sbyte* p1, uint p2);
    [DllImport("msvcrt.dll", EntryPoint = "strrchr", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strrchr(sbyte* p0, int p1);
    [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileStringA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int WritePrivateProfileStringA(sbyte* p0, sbyte* p1, sbyte* p2, sbyte* p3);
    [DllImport("kernel32.dll", EntryPoint = "GetLocalTime", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void GetLocalTime(_SYSTEMTIME* p0);
    [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetPrivateProfileStringA(sbyte* p0, sbyte* p1, sbyte* p2, sbyte* p3, uint p4, sbyte* p5);
    [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyExA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegOpenKeyExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, HKEY__** p4);
    [DllImport("advapi32.dll", EntryPoint = "RegCreateKeyExA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegCreateKeyExA(HKEY__* p0, sbyte* p1, uint p2, sbyte* p3, uint p4, uint p5, _SECURITY_ATTRIBUTES* p6, HKEY__** p7, uint* p8);
    [DllImport("msvcrt.dll", EntryPoint = "fgets", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* fgets(sbyte* p0, int p1, _iobuf* p2);
    [DllImport("mpr.dll", EntryPoint = "WNetOpenEnumA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint WNetOpenEnumA(uint p0, uint p1, uint p2, _NETRESOURCEA* p3, void** p4);
    [DllImport("advapi32.dll", EntryPoint = "RegEnumKeyExA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegEnumKeyExA(HKEY__* p0, uint p1, sbyte* p2, uint* p3, uint* p4, sbyte* p5, uint* p6, _FILETIME* p7);
    [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileIntA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetPrivateProfileIntA(sbyte* p0, sbyte* p1, int p2, sbyte* p3);
    [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegQueryValueExA(HKEY__* p0, sbyte* p1, uint* p2, uint* p3, byte* p4, uint* p5);
    [DllImport("advapi32.dll", EntryPoint = "RegSetValueExA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegSetValueExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, byte* p4, uint p5);
    [DllImport("msvcrt.dll", EntryPoint = "_access", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _access(sbyte* p0, int p1);
    [DllImport("mpr.dll", EntryPoint = "WNetEnumResourceA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint WNetEnumResourceA(void* p0, uint* p1, void* p2, uint* p3);
    [DllImport("kernel32.dll", EntryPoint = "GetComputerNameA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetComputerNameA(sbyte* p0, uint* p1);
    [DllImport("mpr.dll", EntryPoint = "WNetCloseEnum", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint WNetCloseEnum(void* p0);
    [DllImport("mpr.dll", EntryPoint = "WNetGetUniversalNameA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint WNetGetUniversalNameA(sbyte* p0, uint p1, void* p2, uint* p3);
    [DllImport("kernel32.dll", EntryPoint = "ReadFile", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ReadFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);
    [DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int WriteFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);
    [DllImport("kernel32.dll", EntryPoint = "WaitNamedPipeA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int WaitNamedPipeA(sbyte* p0, uint p1);
    [DllImport("kernel32.dll", EntryPoint = "CreateFileA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* CreateFileA(sbyte* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);
    [DllImport("kernel32.dll", EntryPoint = "GetFullPathNameA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetFullPathNameA(sbyte* p0, uint p1, sbyte* p2, sbyte** p3);
    [DllImport("shell32.dll", EntryPoint = "SHGetFolderPathA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SHGetFolderPathA(HWND__* p0, int p1, void* p2, uint p3, sbyte* p4);
    [DllImport("kernel32.dll", EntryPoint = "GetLongPathNameA", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetLongPathNameA(sbyte* p0, sbyte* p1, uint p2);
    [DllImport("msvcrt.dll", EntryPoint = "atoi", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int atoi(sbyte* p0);
    [DllImport("kernel32.dll", EntryPoint = "GlobalReAlloc", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* GlobalReAlloc(void* p0, uint p1, uint p2);
    [DllImport("kernel32.dll", EntryPoint = "GlobalFree", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* GlobalFree(void* p0);
    [DllImport("kernel32.dll", EntryPoint = "GlobalUnlock", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GlobalUnlock(void* p0);
    [DllImport("kernel32.dll", EntryPoint = "MultiByteToWideChar", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);
    [DllImport("user32.dll", EntryPoint = "SetRect", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetRect(tagRECT* p0, int p1, int p2, int p3, int p4);
    [DllImport("kernel32.dll", EntryPoint = "GlobalAlloc", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* GlobalAlloc(uint p0, uint p1);
    [DllImport("user32.dll", EntryPoint = "EndDialog", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int EndDialog(HWND__* p0, int p1);
    [DllImport("user32.dll", EntryPoint = "IsDlgButtonChecked", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint IsDlgButtonChecked(HWND__* p0, int p1);
    [DllImport("kernel32.dll", EntryPoint = "GlobalLock", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* GlobalLock(void* p0);
    [DllImport("msvcrt.dll", EntryPoint = "memset", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memset(void* p0, int p1, uint p2);
    [DllImport("msvcrt.dll", EntryPoint = "memcpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memcpy(void* p0, void* p1, uint p2);
    [DllImport("msvcrt.dll", EntryPoint = "calloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* calloc(uint p0, uint p1);
    [DllImport("kernel32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint p0);
}
