/*
 * Declares the C runtime and Win32 entry points as members of the shared partial Module1, so every
 * part that imports it calls them unqualified. Strings are zero-terminated ANSI bytes, matching
 * the A-suffixed Win32 functions. Pointers and sizes are raw native values, with most sizes as
 * 32-bit uint. SetLastError lets a caller read the Win32 error with Marshal.GetLastWin32Error
 * right after a call.
 */
#pragma warning disable
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    /// <summary>
    /// The msvcrt imports use Cdecl; the Win32 imports keep the default calling convention.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int _fileno(_iobuf* stream);

    /// <summary>
    /// nint keeps the find handle pointer-sized.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int _findclose(nint handle);

    /// <summary>
    /// origin 0, 1 or 2 seeks from the start, the current position or the end. The result is the
    /// new 64-bit position, or -1 on failure.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern long _lseeki64(int fd, long offset, int origin);

    /// <summary>
    /// Case-insensitive compare returning less than, equal to or greater than 0.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int _stricmp(sbyte* first, sbyte* second);

    /// <summary>
    /// Compares at most count characters.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int _strnicmp(sbyte* first, sbyte* second, uint count);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern long _telli64(int fd);

    /// <summary>
    /// Returns 0 when the file was removed and -1 otherwise.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int _unlink(sbyte* fileName);

    /// <summary>
    /// argList is a va_list pointer. At most count characters are written, and when the text does
    /// not fit, the result is -1.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int _vsnprintf(sbyte* buffer, uint count, sbyte* format, sbyte* argList);

    /// <summary>
    /// Ends the process and does not return.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void exit(int status);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int fclose(_iobuf* stream);

    /// <summary>
    /// Returns null when the file cannot be opened, which pclwOpen checks.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern _iobuf* fopen(sbyte* fileName, sbyte* mode);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int fflush(_iobuf* stream);

    /// <summary>
    /// Reads at most count-1 characters, stopping after a newline, and returns null at end of file
    /// or on error.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* fgets(sbyte* buffer, int count, _iobuf* stream);

    /// <summary>
    /// Returns the number of complete items read; with a size of 1, that is bytes.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint fread(void* buffer, uint size, uint count, _iobuf* stream);

    /// <summary>
    /// The offset is 32-bit; larger positions need _lseeki64 on the _fileno descriptor.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int fseek(_iobuf* stream, int offset, int origin);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int ftell(_iobuf* stream);

    /// <summary>
    /// pclwWriteBytes passes a size of 1 and treats any count other than n as a failed write.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint fwrite(void* buffer, uint size, uint count, _iobuf* stream);

    /// <summary>
    /// Returns null when the block cannot be allocated. Blocks from malloc and realloc are released
    /// with free.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* malloc(uint size);

    /// <summary>
    /// On failure, returns null and leaves the old block in place.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* realloc(void* block, uint size);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void free(void* block);

    /// <summary>
    /// Source and destination must not overlap.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* memcpy(void* destination, void* source, uint count);

    /// <summary>
    /// Only the low byte of value is stored.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* memset(void* destination, int value, uint count);

    /// <summary>
    /// Copies up to and including the terminator, with no length limit.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strcpy(sbyte* destination, sbyte* source);

    /// <summary>
    /// Leaves the copy unterminated when source has count or more characters.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strncpy(sbyte* destination, sbyte* source, uint count);

    /// <summary>
    /// Length excluding the terminator.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint strlen(sbyte* text);

    /// <summary>
    /// Bound to strrchr: returns the last ch in text, or null if ch does not occur.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "strrchr", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* hxv(sbyte* text, int ch);

    /// <summary>
    /// Bound to strstr: returns the first occurrence of pattern in text, or null.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "strstr", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* hxw(sbyte* text, sbyte* pattern);

    [DllImport("msvcrt.dll", EntryPoint = "??2@YAPAXI@Z", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* @new(uint size);

    [DllImport("msvcrt.dll", EntryPoint = "??3@YAXPAX@Z", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void delete(void* block);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int CloseHandle(_HANDLE* handle);

    /// <summary>
    /// Returns INVALID_HANDLE_VALUE (-1), not null, on failure.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern _HANDLE* CreateFileA(sbyte* fileName, uint desiredAccess, uint shareMode, _SECURITY_ATTRIBUTES* attributes, uint creationDisposition, uint flagsAndAttributes, void* templateFile);

    [DllImport("gdi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int DeleteDC(HDC__* hdc);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int DeleteFileA(sbyte* fileName);

    [DllImport("gdi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int DeleteObject(void* obj);

    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int DestroyWindow(HWND__* hWnd);

    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int DispatchMessageA(tagMSG* msg);

    /// <summary>
    /// Returns whether the window was disabled before the call, not success.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int EnableWindow(HWND__* hWnd, int enable);

    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int EndDialog(HWND__* hDlg, int result);

    /// <summary>
    /// Every Enter must be matched by a Leave on the same thread.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void EnterCriticalSection(_RTL_CRITICAL_SECTION* section);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int FreeLibrary(HINSTANCE__* module);

    /// <summary>
    /// Returns null on success.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* FreeSid(nuint sid);

    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern HWND__* GetDlgItem(HWND__* hDlg, int id);

    /// <summary>
    /// Returns the number of bytes stored in buffer.
    /// </summary>
    [DllImport("gdi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int GetObjectA(void* obj, int count, void* buffer);

    /// <summary>
    /// Returns the number of scan lines copied.
    /// </summary>
    [DllImport("gdi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int GetDIBits(HDC__* hdc, void* hbm, uint start, uint lines, void* bits, tagBITMAPINFO* bmi, uint usage);

    /// <summary>
    /// Returns defaultValue when the key is missing.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint GetPrivateProfileIntA(sbyte* appName, sbyte* keyName, int defaultValue, sbyte* fileName);

    /// <summary>
    /// The result is truncated to size characters, and the count copied is returned.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint GetPrivateProfileStringA(sbyte* appName, sbyte* keyName, sbyte* defaultValue, sbyte* returned, uint size, sbyte* fileName);

    /// <summary>
    /// Returns null when procName is not exported by the module.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* GetProcAddress(HINSTANCE__* module, sbyte* procName);

    /// <summary>
    /// Milliseconds since system start, wrapping to 0 after about 49.7 days.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint GetTickCount();

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalAlloc(uint flags, uint bytes);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalFree(void* hMem);

    /// <summary>
    /// Each Lock is paired with an Unlock before the block is freed or reallocated.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalLock(void* hMem);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalReAlloc(void* hMem, uint bytes, uint flags);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int GlobalUnlock(void* hMem);

    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint IsDlgButtonChecked(HWND__* hDlg, int id);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void LeaveCriticalSection(_RTL_CRITICAL_SECTION* section);

    /// <summary>
    /// Each successful load is paired with FreeLibrary.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern HINSTANCE__* LoadLibraryA(sbyte* fileName);

    /// <summary>
    /// Returns null on success.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* LocalFree(nuint hMem);

    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int MessageBoxA(HWND__* hWnd, sbyte* text, sbyte* caption, uint type);

    /// <summary>
    /// A cchWideChar of 0 returns the size needed; a cbMultiByte of -1 converts through the
    /// terminator.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int MultiByteToWideChar(uint codePage, uint flags, sbyte* multiByte, int cbMultiByte, char* wideChar, int cchWideChar);

    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int SendMessageA(HWND__* hWnd, uint msg, uint wParam, int lParam);

    [DllImport("gdi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int TextOutA(HDC__* hdc, int x, int y, sbyte* text, int count);

    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int WinHelpA(HWND__* hWnd, sbyte* helpFile, uint command, uint data);

    /// <summary>
    /// A null value deletes the key, and a null key deletes the section.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int WritePrivateProfileStringA(sbyte* appName, sbyte* keyName, sbyte* value, sbyte* fileName);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* lstrcpyA(sbyte* destination, sbyte* source);

    /// <summary>
    /// Returns 0 for a null pointer.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int lstrlenA(sbyte* text);

    /// <summary>
    /// remove 1 takes the message off the queue; the result is nonzero when a message was found.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int PeekMessageA(tagMSG* msg, HWND__* hWnd, uint filterMin, uint filterMax, uint remove);

    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int TranslateMessage(tagMSG* msg);

    /* winnt.h inlines: shifts of a 64-bit value by 0..31 bits */
    public static ulong Int64ShllMod32(ulong value, uint shift)
    {
        // Shift counts are taken modulo 32, so a shift of 33 acts as 1: 1 shifted by 33 gives 2.
        return value << (int)(shift & 31);
    }

    public static ulong Int64ShrlMod32(ulong value, uint shift)
    {
        // The same masking applies: 0x100 shifted right by 36 acts as a shift of 4 and gives 0x10.
        return value >> (int)(shift & 31);
    }
}
