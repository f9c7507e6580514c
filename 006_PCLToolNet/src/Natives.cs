// The Win32 and C runtime functions the viewer's code calls, with their real DLLs. The code keeps
// handles and pointers in 32-bit ints (a 32-bit habit); the overloads taking int/uint hand them on as
// the handle they hold (the heap stand-in's blocks lie below 2 GiB).
using System.Runtime.InteropServices;
using System.Security;

internal static unsafe partial class Module1
{
    // GDI
    [DllImport("gdi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern HENHMETAFILE__* CloseEnhMetaFile(HDC__* hdc);
    /// <summary>
    /// Every import here carries SuppressUnmanagedCodeSecurity, which skips the security stack walk
    /// the runtime may make on each native call. DeleteEnhMetaFile releases the handle that
    /// CloseEnhMetaFile returns.
    /// </summary>
    [DllImport("gdi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int DeleteEnhMetaFile(HENHMETAFILE__* hemf);
    [DllImport("gdi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int DeleteMetaFile(void* hmf);
    /// <summary>
    /// DeleteObject fails for an object still selected into a DC, so the old object has to be
    /// selected back first.
    /// </summary>
    [DllImport("gdi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int DeleteObject(void* ho);
    /// <summary>
    /// Draws exactly c bytes of ANSI text, so lpString needs no terminator. A non-null lpDx gives
    /// each character's advance.
    /// </summary>
    [DllImport("gdi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int ExtTextOutA(HDC__* hdc, int x, int y, uint options, tagRECT* lprect, sbyte* lpString, uint c, int* lpDx);
    /// <summary>
    /// SetROP2 returns the mode it replaces, so a caller can restore it after drawing.
    /// </summary>
    [DllImport("gdi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int GetROP2(HDC__* hdc);
    [DllImport("gdi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern void* GetStockObject(int i);
    [DllImport("gdi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int Rectangle(HDC__* hdc, int left, int top, int right, int bottom);
    /// <summary>
    /// Returns the object it replaces, which should be selected back when drawing is done.
    /// </summary>
    [DllImport("gdi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern void* SelectObject(HDC__* hdc, void* h);
    /// <summary>
    /// SetDCBrushColor and SetDCPenColor only affect drawing while the DC brush or DC pen stock
    /// object is selected; each returns the previous color.
    /// </summary>
    [DllImport("gdi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern uint SetDCBrushColor(HDC__* hdc, uint color);
    [DllImport("gdi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern uint SetDCPenColor(HDC__* hdc, uint color);
    [DllImport("gdi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int SetROP2(HDC__* hdc, int rop2);

    /// <summary>
    /// Overloads for handles kept in 32-bit ints: the value is cast to the pointer type and passed
    /// on unchanged.
    /// </summary>
    internal static int DeleteMetaFile(uint hmf) { return DeleteMetaFile((void*)hmf); }
    internal static int DeleteObject(uint ho) { return DeleteObject((void*)ho); }
    /// <summary>
    /// A 0 for lprect or lpDx becomes a null pointer, meaning no clip or opaque rectangle and
    /// default character spacing.
    /// </summary>
    internal static int ExtTextOutA(HDC__* hdc, int x, int y, uint options, int lprect, sbyte* lpString, uint c, int lpDx)
    {
        return ExtTextOutA(hdc, x, y, options, (tagRECT*)lprect, lpString, c, (int*)lpDx);
    }

    // USER
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int CheckDlgButton(HWND__* hDlg, int nIDButton, uint uCheck);
    /// <summary>
    /// Returns a modeless dialog at once. dwInitParam reaches the dialog procedure with its init
    /// message, and lpDialogFunc must stay callable for as long as the dialog exists.
    /// </summary>
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern HWND__* CreateDialogParamA(HINSTANCE__* hInstance, sbyte* lpTemplateName, HWND__* hWndParent, void* lpDialogFunc, int dwInitParam);
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int EnableWindow(HWND__* hWnd, int bEnable);
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int EndDialog(HWND__* hDlg, int nResult);
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern HDC__* GetDC(HWND__* hWnd);
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern HWND__* GetDlgItem(HWND__* hDlg, int nIDDlgItem);
    /// <summary>
    /// Returns 0 on failure, so the flag written through lpTranslated is the only way to tell bad
    /// text from a real 0. A nonzero bSigned allows a leading minus.
    /// </summary>
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern uint GetDlgItemInt(HWND__* hDlg, int nIDDlgItem, int* lpTranslated, int bSigned);
    /// <summary>
    /// The length from GetWindowTextLengthA excludes the terminator while nMaxCount includes it, so
    /// the buffer needs length + 1 bytes.
    /// </summary>
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int GetWindowTextA(HWND__* hWnd, sbyte* lpString, int nMaxCount);
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int GetWindowTextLengthA(HWND__* hWnd);
    /// <summary>
    /// A null lpRect invalidates the whole client area.
    /// </summary>
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int InvalidateRect(HWND__* hWnd, tagRECT* lpRect, int bErase);
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern uint IsDlgButtonChecked(HWND__* hDlg, int nIDButton);
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern HMENU__* LoadMenuIndirectA(void* lpMenuTemplate);
    /// <summary>
    /// PostMessageA queues the message and returns at once; SendMessageA waits for the window
    /// procedure and returns its result.
    /// </summary>
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int PostMessageA(HWND__* hWnd, uint Msg, uint wParam, int lParam);
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int SendMessageA(HWND__* hWnd, uint Msg, uint wParam, int lParam);
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int SetDlgItemInt(HWND__* hDlg, int nIDDlgItem, uint uValue, int bSigned);
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int SetDlgItemTextA(HWND__* hDlg, int nIDDlgItem, sbyte* lpString);
    /// <summary>
    /// wsprintfA takes a variable argument list, so it must be bound as cdecl, where the caller
    /// pops the arguments. This binding passes exactly one int, so its format can hold only one
    /// int-sized conversion.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "wsprintfA", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    internal static extern int wsprintfA(sbyte* lpOut, sbyte* lpFmt, int arg);

    internal static int EnableWindow(int hWnd, int bEnable) { return EnableWindow((HWND__*)hWnd, bEnable); }
    internal static HDC__* GetDC(int hWnd) { return GetDC((HWND__*)hWnd); }
    internal static int PostMessageA(int hWnd, uint Msg, uint wParam, int lParam) { return PostMessageA((HWND__*)hWnd, Msg, wParam, lParam); }
    internal static int SendMessageA(int hWnd, uint Msg, uint wParam, int lParam) { return SendMessageA((HWND__*)hWnd, Msg, wParam, lParam); }

    // KERNEL
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern uint GetPrivateProfileStringA(sbyte* lpAppName, sbyte* lpKeyName, sbyte* lpDefault, sbyte* lpReturnedString, uint nSize, sbyte* lpFileName);
    /// <summary>
    /// Returns the number of characters copied, not counting the terminator. lpDefault is copied
    /// when the key is absent.
    /// </summary>
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern void* GetProcAddress(HINSTANCE__* hModule, sbyte* lpProcName);
    /// <summary>
    /// A movable block's handle must be locked with GlobalLock to get a pointer. GlobalHandle maps
    /// a locked pointer back to its handle, so code that keeps only the pointer can still unlock
    /// and free the block.
    /// </summary>
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern void* GlobalAlloc(uint uFlags, uint dwBytes);
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern void* GlobalFree(void* hMem);
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern void* GlobalHandle(void* pMem);
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern void* GlobalLock(void* hMem);
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern void* GlobalReAlloc(void* hMem, uint dwBytes, uint uFlags);
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int GlobalUnlock(void* hMem);
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern void* LocalFree(void* hMem);
    /// <summary>
    /// A cbMultiByte of -1 converts through the terminator, and a cchWideChar of 0 only returns the
    /// size needed.
    /// </summary>
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int MultiByteToWideChar(uint CodePage, uint dwFlags, sbyte* lpMultiByteStr, int cbMultiByte, char* lpWideCharStr, int cchWideChar);
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int lstrlenA(sbyte* lpString);
    /// <summary>
    /// These work on int handles. _lopen returns -1 on failure, and _llseek takes origin 0, 1 or 2
    /// for start, current position or end. _lread returns the bytes read, 0 at end of file and
    /// 0xFFFFFFFF on error.
    /// </summary>
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int _lclose(int hFile);
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int _llseek(int hFile, int lOffset, int iOrigin);
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int _lopen(sbyte* lpPathName, int iReadWrite);
    [DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern uint _lread(int hFile, void* lpBuffer, uint uBytes);

    /// <summary>
    /// The pointer value kept in an int or uint is cast back to void* and forwarded.
    /// </summary>
    internal static void* GlobalFree(uint hMem) { return GlobalFree((void*)hMem); }
    internal static void* GlobalHandle(int pMem) { return GlobalHandle((void*)pMem); }
    internal static void* GlobalLock(uint hMem) { return GlobalLock((void*)hMem); }
    internal static int GlobalUnlock(int hMem) { return GlobalUnlock((void*)hMem); }
    internal static void* LocalFree(uint hMem) { return LocalFree((void*)hMem); }

    // ADVAPI
    [DllImport("advapi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern void* FreeSid(void* pSid);

    internal static void* FreeSid(uint pSid) { return FreeSid((void*)pSid); }

    // C runtime and C++ operators
    [DllImport("msvcrt.dll", EntryPoint = "??2@YAPAXI@Z", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    internal static extern void* @new(uint size);
    [DllImport("msvcrt.dll", EntryPoint = "??3@YAXPAX@Z", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* p);
    /// <summary>
    /// fseek returns 0 on success and ftell returns -1 on failure.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    internal static extern int fclose(_iobuf* stream);
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    internal static extern int fseek(_iobuf* stream, int offset, int origin);
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    internal static extern int ftell(_iobuf* stream);
    /// <summary>
    /// memmove copies correctly across overlapping ranges, which unPackBits needs when it slides
    /// its unread bytes to the front.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    internal static extern void* memmove(void* dest, void* src, uint count);
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    internal static extern int sprintf(sbyte* buffer, sbyte* format, int arg);
    /// <summary>
    /// The managed name stricmp binds to the _stricmp export, which compares without regard to case
    /// and returns a negative, zero or positive int.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "_stricmp", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    internal static extern int stricmp(sbyte* string1, sbyte* string2);
    /// <summary>
    /// Returns the last occurrence of c in str, or null if there is none.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* strrchr(sbyte* str, int c);

    /// <summary>
    /// Overloads that turn a stored uint back into the typed pointer.
    /// </summary>
    internal static void delete(uint p) { delete((void*)p); }
    internal static int fclose(uint stream) { return fclose((_iobuf*)stream); }
    internal static int fseek(uint stream, int offset, int origin) { return fseek((_iobuf*)stream, offset, origin); }
    internal static int ftell(uint stream) { return ftell((_iobuf*)stream); }
}
