/*
 * Implements an image-viewing layer in unsafe code over Win32 GDI, Win32 global memory and the C
 * runtime, with readers for several raster formats and helper routines for a JPEG decoder. Callers
 * go through the vp functions, which fetch a per-thread CPtv from thread-local storage, building
 * it and its CImgMan on first use, and forward to the Ptv functions. The Ptv functions lock a
 * global-memory image block, check its leading type tag and dispatch to metafile or bitmap
 * routines. The format handlers (Tif, Bmp, Pcx, Jpg) keep their state in global blocks that are
 * locked for each call, and they report failures through field 4 of their handler object.
 * Structures are reached by fixed byte offsets and every pointer is stored in a 4-byte int, so the
 * layouts assume a 32-bit process.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    /// <summary>
    /// Binds the C runtime's operator new. PtvConstruct and GetThreadPtv allocate their objects
    /// with it and release them only through the matching delete binding, never through free or
    /// GlobalFree.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "??2@YAPAXI@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* @new(uint p0);

    [DllImport("gdi32.dll", EntryPoint = "SetWindowOrgEx", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetWindowOrgEx(HDC__* p0, int p1, int p2, tagPOINT* p3);

    [DllImport("msvcrt.dll", EntryPoint = "strupr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strupr(sbyte* p0);

    [DllImport("gdi32.dll", EntryPoint = "SetGraphicsMode", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetGraphicsMode(HDC__* p0, int p1);

    [DllImport("gdi32.dll", EntryPoint = "SetViewportOrgEx", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetViewportOrgEx(HDC__* p0, int p1, int p2, tagPOINT* p3);

    [DllImport("gdi32.dll", EntryPoint = "DeleteEnhMetaFile", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int DeleteEnhMetaFile(HENHMETAFILE__* p0);

    [DllImport("gdi32.dll", EntryPoint = "LPtoDP", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int LPtoDP(HDC__* p0, tagPOINT* p1, int p2);

    [DllImport("gdi32.dll", EntryPoint = "SetWindowExtEx", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetWindowExtEx(HDC__* p0, int p1, int p2, tagSIZE* p3);

    [DllImport("gdi32.dll", EntryPoint = "GetWindowExtEx", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int GetWindowExtEx(HDC__* p0, tagSIZE* p1);

    [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int GetDeviceCaps(HDC__* p0, int p1);

    /// <summary>
    /// Frees a global block by its handle. Callers that hold only a locked pointer first recover
    /// the handle with GlobalHandle, as LZWCloseContext and EndDIBScale do.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GlobalFree", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalFree(void* p0);

    [DllImport("user32.dll", EntryPoint = "GetClientRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int GetClientRect(HWND__* p0, tagRECT* p1);

    [DllImport("msvcrt.dll", EntryPoint = "??3@YAXPAX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void delete(void* p0);

    [DllImport("user32.dll", EntryPoint = "SetScrollRange", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetScrollRange(HWND__* p0, int p1, int p2, int p3, int p4);

    /// <summary>
    /// Each GlobalLock in this class is paired with one GlobalUnlock in the same method. The
    /// exception is PtvLockImage, which leaves a successful lock for PtvUnlockImage to release.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GlobalUnlock", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int GlobalUnlock(void* p0);

    [DllImport("gdi32.dll", EntryPoint = "SelectObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* SelectObject(HDC__* p0, void* p1);

    [DllImport("user32.dll", EntryPoint = "GetDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HDC__* GetDC(HWND__* p0);

    [DllImport("gdi32.dll", EntryPoint = "GetWorldTransform", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int GetWorldTransform(HDC__* p0, tagXFORM* p1);

    [DllImport("user32.dll", EntryPoint = "InflateRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int InflateRect(tagRECT* p0, int p1, int p2);

    [DllImport("user32.dll", EntryPoint = "OffsetRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int OffsetRect(tagRECT* p0, int p1, int p2);

    [DllImport("gdi32.dll", EntryPoint = "PlayEnhMetaFile", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int PlayEnhMetaFile(HDC__* p0, HENHMETAFILE__* p1, tagRECT* p2);

    [DllImport("user32.dll", EntryPoint = "MessageBoxA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int MessageBoxA(HWND__* p0, sbyte* p1, sbyte* p2, uint p3);

    [DllImport("gdi32.dll", EntryPoint = "SetMapMode", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetMapMode(HDC__* p0, int p1);

    [DllImport("gdi32.dll", EntryPoint = "Rectangle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int Rectangle(HDC__* p0, int p1, int p2, int p3, int p4);

    [DllImport("gdi32.dll", EntryPoint = "DeleteMetaFile", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int DeleteMetaFile(HMETAFILE__* p0);

    [DllImport("user32.dll", EntryPoint = "SetScrollPos", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetScrollPos(HWND__* p0, int p1, int p2, int p3);

    [DllImport("user32.dll", EntryPoint = "ReleaseDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ReleaseDC(HWND__* p0, HDC__* p1);

    [DllImport("gdi32.dll", EntryPoint = "SaveDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SaveDC(HDC__* p0);

    /// <summary>
    /// Sizes are 32-bit. Every allocation in this class uses the flag value 8258 and locks the
    /// block straight away.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GlobalAlloc", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalAlloc(uint p0, uint p1);

    [DllImport("user32.dll", EntryPoint = "ScrollWindow", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ScrollWindow(HWND__* p0, int p1, int p2, tagRECT* p3, tagRECT* p4);

    [DllImport("msvcrt.dll", EntryPoint = "strstr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strstr(sbyte* p0, sbyte* p1);

    [DllImport("gdi32.dll", EntryPoint = "SetStretchBltMode", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetStretchBltMode(HDC__* p0, int p1);

    /// <summary>
    /// Returns null on failure. The format handlers turn that into error 4 in their handler object
    /// and return 8.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GlobalLock", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalLock(void* p0);

    [DllImport("gdi32.dll", EntryPoint = "SetWorldTransform", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetWorldTransform(HDC__* p0, tagXFORM* p1);

    [DllImport("gdi32.dll", EntryPoint = "SetViewportExtEx", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetViewportExtEx(HDC__* p0, int p1, int p2, tagSIZE* p3);

    [DllImport("user32.dll", EntryPoint = "UpdateWindow", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int UpdateWindow(HWND__* p0);

    [DllImport("gdi32.dll", EntryPoint = "GetStockObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* GetStockObject(int p0);

    [DllImport("user32.dll", EntryPoint = "GetScrollPos", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int GetScrollPos(HWND__* p0, int p1);

    [DllImport("user32.dll", EntryPoint = "CopyRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int CopyRect(tagRECT* p0, tagRECT* p1);

    [DllImport("gdi32.dll", EntryPoint = "RestoreDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int RestoreDC(HDC__* p0, int p1);

    [DllImport("kernel32.dll", EntryPoint = "GetTempPathA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetTempPathA(uint p0, sbyte* p1);

    [DllImport("msvcrt.dll", EntryPoint = "fclose", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int fclose(_iobuf* p0);

    [DllImport("msvcrt.dll", EntryPoint = "fseek", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int fseek(_iobuf* p0, int p1, int p2);

    [DllImport("msvcrt.dll", EntryPoint = "ftell", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ftell(_iobuf* p0);

    [DllImport("gdi32.dll", EntryPoint = "GetEnhMetaFileA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HENHMETAFILE__* GetEnhMetaFileA(sbyte* p0);

    [DllImport("msvcrt.dll", EntryPoint = "fwrite", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint fwrite(void* p0, uint p1, uint p2, _iobuf* p3);

    [DllImport("msvcrt.dll", EntryPoint = "unlink", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int unlink(sbyte* p0);

    [DllImport("kernel32.dll", EntryPoint = "GetTempFileNameA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetTempFileNameA(sbyte* p0, sbyte* p1, uint p2, sbyte* p3);

    [DllImport("gdi32.dll", EntryPoint = "CopyEnhMetaFileA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HENHMETAFILE__* CopyEnhMetaFileA(HENHMETAFILE__* p0, sbyte* p1);

    [DllImport("gdi32.dll", EntryPoint = "GetEnhMetaFileHeader", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetEnhMetaFileHeader(HENHMETAFILE__* p0, uint p1, tagENHMETAHEADER* p2);

    [DllImport("msvcrt.dll", EntryPoint = "fread", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint fread(void* p0, uint p1, uint p2, _iobuf* p3);

    [DllImport("msvcrt.dll", EntryPoint = "fopen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern _iobuf* fopen(sbyte* p0, sbyte* p1);

    [DllImport("kernel32.dll", EntryPoint = "MulDiv", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int MulDiv(int p0, int p1, int p2);

    [DllImport("gdi32.dll", EntryPoint = "CopyEnhMetaFileW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HENHMETAFILE__* CopyEnhMetaFileW(HENHMETAFILE__* p0, char* p1);

    [DllImport("kernel32.dll", EntryPoint = "GlobalSize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GlobalSize(void* p0);

    [DllImport("kernel32.dll", EntryPoint = "GlobalReAlloc", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalReAlloc(void* p0, uint p1, uint p2);

    [DllImport("gdi32.dll", EntryPoint = "PlayMetaFile", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int PlayMetaFile(HDC__* p0, HMETAFILE__* p1);

    [DllImport("gdi32.dll", EntryPoint = "SetMetaFileBitsEx", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HMETAFILE__* SetMetaFileBitsEx(uint p0, byte* p1);

    [DllImport("gdi32.dll", EntryPoint = "DeleteDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int DeleteDC(HDC__* p0);

    [DllImport("kernel32.dll", EntryPoint = "GetLastError", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetLastError();

    [DllImport("gdi32.dll", EntryPoint = "DeleteObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int DeleteObject(void* p0);

    [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HDC__* CreateCompatibleDC(HDC__* p0);

    [DllImport("gdi32.dll", EntryPoint = "SelectPalette", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HPALETTE__* SelectPalette(HDC__* p0, HPALETTE__* p1, int p2);

    /// <summary>
    /// The _l* file functions take the int handle stored at offset 4 of the Tif, Bmp and Pcx file
    /// structures. A value of -1 in that slot marks a closed file.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "_lclose", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int _lclose(int p0);

    /// <summary>
    /// Returns uint.MaxValue on failure, which wgetc and PcxReadRun test for. Other callers compare
    /// the count read with the count requested.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "_lread", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint _lread(int p0, void* p1, uint p2);

    /// <summary>
    /// Maps a locked pointer back to its block handle. This lets blocks kept only as pointers
    /// (scratch rows, LZW contexts, palettes, scale buffers) be unlocked and freed.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GlobalHandle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalHandle(void* p0);

    [DllImport("msvcrt.dll", EntryPoint = "strrchr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strrchr(sbyte* p0, int p1);

    [DllImport("gdi32.dll", EntryPoint = "StretchBlt", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int StretchBlt(HDC__* p0, int p1, int p2, int p3, int p4, HDC__* p5, int p6, int p7, int p8, int p9, uint p10);

    [DllImport("kernel32.dll", EntryPoint = "lstrcmpiA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int lstrcmpiA(sbyte* p0, sbyte* p1);

    [DllImport("msvcrt.dll", EntryPoint = "strncpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strncpy(sbyte* p0, sbyte* p1, uint p2);

    [DllImport("user32.dll", EntryPoint = "SetRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetRect(tagRECT* p0, int p1, int p2, int p3, int p4);

    [DllImport("gdi32.dll", EntryPoint = "StretchDIBits", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int StretchDIBits(HDC__* p0, int p1, int p2, int p3, int p4, int p5, int p6, int p7, int p8, void* p9, tagBITMAPINFO* p10, uint p11, uint p12);

    [DllImport("gdi32.dll", EntryPoint = "GetClipBox", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int GetClipBox(HDC__* p0, tagRECT* p1);

    /// <summary>
    /// Used where source and destination may overlap, such as sliding the unread tail of the
    /// PackBits staging buffer to its start.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* memmove(void* p0, void* p1, uint p2);

    /// <summary>
    /// Origin 0 seeks from the start of the file and origin 1 from the current position. A call
    /// with offset 0 and origin 1 reads back the current position before a temporary seek.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "_llseek", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int _llseek(int p0, int p1, int p2);

    [DllImport("kernel32.dll", EntryPoint = "OpenFile", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int OpenFile(sbyte* p0, _OFSTRUCT* p1, uint p2);

    [DllImport("gdi32.dll", EntryPoint = "IntersectClipRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int IntersectClipRect(HDC__* p0, int p1, int p2, int p3, int p4);

    [DllImport("user32.dll", EntryPoint = "IntersectRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int IntersectRect(tagRECT* p0, tagRECT* p1, tagRECT* p2);

    [DllImport("kernel32.dll", EntryPoint = "lstrcpyA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* lstrcpyA(sbyte* p0, sbyte* p1);

    [DllImport("kernel32.dll", EntryPoint = "lstrcpynA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* lstrcpynA(sbyte* p0, sbyte* p1, int p2);

    [DllImport("kernel32.dll", EntryPoint = "lstrlenA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int lstrlenA(sbyte* p0);

    [DllImport("msvcrt.dll", EntryPoint = "memset", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* memset(void* p0, int p1, uint p2);

    /// <summary>
    /// Used only where the regions are distinct rows or block rows.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "memcpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* memcpy(void* p0, void* p1, uint p2);

    [DllImport("msvcrt.dll", EntryPoint = "exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void exit(int p0);

    [DllImport("msvcrt.dll", EntryPoint = "__iob_func", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern _iobuf* __iob_func();

    [DllImport("msvcrt.dll", EntryPoint = "getenv", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* getenv(sbyte* p0);

    [DllImport("msvcrt.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* malloc(uint p0);

    [DllImport("msvcrt.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void free(void* p0);

    [DllImport("msvcrt.dll", EntryPoint = "tmpfile", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern _iobuf* tmpfile();

    [DllImport("kernel32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint p0);

    /// <summary>
    /// Returns uint.MaxValue when no slot is free, which mtdllPutLocal treats as failure.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "TlsAlloc", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint TlsAlloc();

    [DllImport("kernel32.dll", EntryPoint = "TlsSetValue", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int TlsSetValue(uint p0, void* p1);

    /// <summary>
    /// Yields null for a thread that never stored a value, which makes GetThreadPtv build a new
    /// CPtv for that thread.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "TlsGetValue", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* TlsGetValue(uint p0);

    /// <summary>
    /// Forwards to the ANSI MessageBoxA, so callers can pass byte strings unchanged.
    /// </summary>
    internal static int MessageBox(HWND__* hWnd, sbyte* lpText, sbyte* lpCaption, uint uType)
    {
        return MessageBoxA(hWnd, lpText, lpCaption, uType);
    }

    /// <summary>
    /// Swaps the rectangle's width and height while keeping its left-top corner. It reads the RECT
    /// fields left (0), top (4), right (8) and bottom (12), whatever the local names suggest. For
    /// (10,20,40,30), the width 30 and height 10 produce (10,20,20,50).
    /// </summary>
    internal static void RotateRect(tagRECT* rcRect)
    {
        // headTop holds the left edge and headLeft holds the width. Both are captured before right
        // is overwritten, because the bottom update still needs the old width.
        int headTop = *(int*)((byte*)rcRect);
        int headLeft = *(int*)((byte*)rcRect + 8) - headTop;
        int headBottom = *(int*)((byte*)rcRect + 4);
        *(int*)((byte*)rcRect + 8) = *(int*)((byte*)rcRect + 12) - headBottom + headTop;
        *(int*)((byte*)rcRect + 12) = headBottom + headLeft;
    }

    /// <summary>
    /// Accepts format codes 1 to 4 and rejects all others. The CPtv is not consulted.
    /// </summary>
    internal static int PtvIsFormatSupported(CPtv* ptv, int iFormat)
    {
        // Subtracting 1 maps codes 1 to 4 onto cases 0 to 3, so 0, negative codes and larger codes
        // all fall to default.
        switch (iFormat - 1)
        {
        case 0:
            return 1;
        case 1:
            return 1;
        case 2:
            return 1;
        case 3:
            return 1;
        default:
            return 0;
        }
    }

    /// <summary>
    /// Locks an image block and returns it only when its first four bytes hold one of the four type
    /// tags that PtvShowImage knows. A matching block stays locked and must be released with
    /// PtvUnlockImage. A mismatch is unlocked here and yields null.
    /// </summary>
    internal static vpImageData* PtvLockImage(CPtv* ptv, void* hData)
    {
        if (hData == null)
        {
            return null;
        }
        vpImageData* data = (vpImageData*)GlobalLock(hData);
        if (data == null)
        {
            return null;
        }
        // The tag is the block's first uint. Any other value means the handle is not an image
        // block of this layer.
        uint type = *(uint*)data;
        switch (type)
        {
        // PtvShowImage and PtvCloseImage route the first three tags to the metafile routines and
        // the fourth to the bitmap routines.
        case 1296450643u:
        case 1162232915u:
        case 1111835972u:
        case 1112360019u:
            break;
        default:
            GlobalUnlock(hData);
            data = null;
            break;
        }
        return data;
    }

    /// <summary>
    /// Releases one lock taken by PtvLockImage. The CPtv argument is unused.
    /// </summary>
    internal static void PtvUnlockImage(CPtv* ptv, void* hData)
    {
        GlobalUnlock(hData);
    }

    /// <summary>
    /// Reads the type tag without validating it, taking and releasing its own lock. Returns 0 when
    /// the lock fails, and no dispatcher treats 0 as a known type.
    /// </summary>
    internal static uint PtvGetImageType(CPtv* ptv, void* hData)
    {
        uint* data = (uint*)GlobalLock(hData);
        if (data == null)
        {
            return 0u;
        }
        uint result = *data;
        GlobalUnlock(hData);
        return result;
    }

    /// <summary>
    /// Dispatches by tag: the three metafile tags go to PtvShowMetafile and the remaining known tag
    /// goes to PtvShowBitmap. Null or unknown handles return 0 without drawing.
    /// </summary>
    internal static int PtvShowImage(CPtv* ptv, HWND__* hWnd, HDC__* hDC, void* hData, tagRECT rcSize, int bKeepAspect, int bBorder)
    {
        if (hData == null)
        {
            return 0;
        }
        switch (PtvGetImageType(ptv, hData))
        {
        case 1296450643u:
        case 1162232915u:
        case 1111835972u:
            return PtvShowMetafile(ptv, hWnd, hDC, hData, rcSize, bKeepAspect, bBorder);
        case 1112360019u:
            return PtvShowBitmap(ptv, hWnd, hDC, hData, rcSize, bKeepAspect, bBorder);
        default:
            return 0;
        }
    }

    /// <summary>
    /// Picks the close routine by the same tag split as PtvShowImage, so the block is released by
    /// the routine that matches its kind. A null or unknown handle returns 0 and the block is left
    /// untouched.
    /// </summary>
    internal static int PtvCloseImage(CPtv* ptv, void* hData)
    {
        if (hData == null)
        {
            return 0;
        }
        switch (PtvGetImageType(ptv, hData))
        {
        case 1296450643u:
        case 1162232915u:
        case 1111835972u:
            return PtvCloseMetafile(ptv, hData);
        case 1112360019u:
            return PtvCloseBitmap(ptv, hData);
        default:
            return 0;
        }
    }

    /// <summary>
    /// Fills pRect and the two resolution values from the image block's 16-bit fields at 320 to
    /// 330, swapping the x and y roles when PtvIsLandscape says the image is landscape. Returns 1
    /// on success, and 0 for a null handle or a failed lock.
    /// </summary>
    internal static int PtvGetImageSize(CPtv* ptv, void* hData, HWND__* hWnd, tagRECT* pRect, ushort* wHorzRes, ushort* wVertRes)
    {
        if (hData == null)
        {
            return 0;
        }
        int result = 0;
        // Locks directly rather than through PtvLockImage, so no tag check is made here.
        // PtvIsLandscape then takes and drops a second lock on the same block, which the lock
        // count allows.
        vpImageData* data = (vpImageData*)GlobalLock(hData);
        if (data != null)
        {
            // Landscape needs a window; with a null hWnd the stored orientation is used as is. In
            // the rotated case left and top come from 326 and 324, right and bottom from 330 and
            // 328, and the horizontal resolution from 322 instead of 320.
            if (hWnd != null && PtvIsLandscape(ptv, hData, hWnd) != 0)
            {
                *(int*)((byte*)pRect) = *(ushort*)((byte*)data + 326);
                *(int*)((byte*)pRect + 4) = *(ushort*)((byte*)data + 324);
                *(int*)((byte*)pRect + 8) = *(ushort*)((byte*)data + 330);
                *(int*)((byte*)pRect + 12) = *(ushort*)((byte*)data + 328);
                *wHorzRes = *(ushort*)((byte*)data + 322);
                *wVertRes = *(ushort*)((byte*)data + 320);
            }
            else
            {
                *(int*)((byte*)pRect) = *(ushort*)((byte*)data + 324);
                *(int*)((byte*)pRect + 4) = *(ushort*)((byte*)data + 326);
                *(int*)((byte*)pRect + 8) = *(ushort*)((byte*)data + 328);
                *(int*)((byte*)pRect + 12) = *(ushort*)((byte*)data + 330);
                *wHorzRes = *(ushort*)((byte*)data + 320);
                *wVertRes = *(ushort*)((byte*)data + 322);
            }
            result = 1;
        }
        GlobalUnlock(hData);
        return result;
    }

    /// <summary>
    /// Reports 1 only for a metafile-tagged block whose fields 340 and 336 are both nonzero, and
    /// only when a window is given. Bitmap-tagged blocks never count as landscape here.
    /// </summary>
    internal static int PtvIsLandscape(CPtv* ptv, void* hData, HWND__* hWnd)
    {
        if (hData == null)
        {
            return 0;
        }
        vpImageData* data = PtvLockImage(ptv, hData);
        if (data == null)
        {
            return 0;
        }
        uint type = *(uint*)data;
        int result = 0;
        if (type == 1296450643u || type == 1162232915u || type == 1111835972u)
        {
            // Field 340 is set by PtvEnableLandscapeRot and field 336 is set elsewhere. Both must
            // be nonzero before PtvGetImageSize swaps axes.
            if (*(int*)((byte*)data + 340) != 0 && *(int*)((byte*)data + 336) != 0 && hWnd != null)
            {
                result = 1;
            }
        }
        PtvUnlockImage(ptv, hData);
        return result;
    }

    /// <summary>
    /// Sets field 340 of a valid image block to 1, which is one of the two flags PtvIsLandscape
    /// requires. Returns 0 if the handle is null or the block has no known tag.
    /// </summary>
    internal static int PtvEnableLandscapeRot(CPtv* ptv, void* hData)
    {
        if (hData == null)
        {
            return 0;
        }
        vpImageData* data = PtvLockImage(ptv, hData);
        if (data == null)
        {
            return 0;
        }
        *(int*)((byte*)data + 340) = 1;
        PtvUnlockImage(ptv, hData);
        return 1;
    }

    /// <summary>
    /// Stores the zoom percentage at field 316 and applies the same value to the overlay image
    /// whose handle is kept at field 396, so both layers scale together. The recursion follows the
    /// overlay chain until a block has no overlay. A value of 100 leaves coordinates unscaled in
    /// PtvImageToClient.
    /// </summary>
    internal static int PtvZoomImage(CPtv* ptv, void* hData, int iPercentage)
    {
        if (hData == null)
        {
            return 0;
        }
        vpImageData* data = PtvLockImage(ptv, hData);
        if (data == null)
        {
            return 0;
        }
        *(int*)((byte*)data + 316) = iPercentage;
        // The overlay handle is read as a 4-byte value, and zero means there is no overlay.
        uint overlay = *(uint*)((byte*)data + 396);
        if (overlay != 0)
        {
            // The nested call's result is ignored, so an overlay that fails to lock does not stop
            // the base image from being zoomed.
            PtvZoomImage(ptv, (void*)overlay, iPercentage);
        }
        PtvUnlockImage(ptv, hData);
        return 1;
    }

    /// <summary>
    /// Forwards to SetWorldTransform and discards the result, so on failure the DC keeps its
    /// previous transform.
    /// </summary>
    internal static void ApplyWorldTransform(HDC__* hDC, tagXFORM* prwas)
    {
        SetWorldTransform(hDC, prwas);
    }

    /// <summary>
    /// Returns the page count stored at field 308, or 0 for a null or untagged handle.
    /// </summary>
    internal static int PtvGetNumPages(CPtv* ptv, void* hData)
    {
        if (hData == null)
        {
            return 0;
        }
        vpImageData* data = PtvLockImage(ptv, hData);
        if (data == null)
        {
            return 0;
        }
        int result = *(int*)((byte*)data + 308);
        PtvUnlockImage(ptv, hData);
        return result;
    }

    /// <summary>
    /// Returns the current page number stored at field 312. The value 0 is returned both on failure
    /// and for a stored page of 0.
    /// </summary>
    internal static int PtvGetPageNum(CPtv* ptv, void* hData)
    {
        if (hData == null)
        {
            return 0;
        }
        vpImageData* data = PtvLockImage(ptv, hData);
        if (data == null)
        {
            return 0;
        }
        int result = *(int*)((byte*)data + 312);
        PtvUnlockImage(ptv, hData);
        return result;
    }

    /// <summary>
    /// Positions the overlay image attached to hData. Field 408 of the overlay becomes 1 only when
    /// both offsets are non-negative, so a negative value on either axis turns the offset off,
    /// while both numbers are still stored at 412 and 416.
    /// </summary>
    internal static void PtvSetOverlayOffset(CPtv* ptv, void* hData, int iOffsetX, int iOffsetY)
    {
        if (hData != null)
        {
            vpImageData* data = PtvLockImage(ptv, hData);
            if (data != null)
            {
                // An absent overlay gives a zero handle, which PtvLockImage rejects, so nothing is
                // written in that case.
                void* hOverlay = (void*)*(int*)((byte*)data + 396);
                vpImageData* overlay = PtvLockImage(ptv, hOverlay);
                if (overlay != null)
                {
                    *(int*)((byte*)overlay + 408) = (iOffsetX >= 0 && iOffsetY >= 0) ? 1 : 0;
                    *(int*)((byte*)overlay + 412) = iOffsetX;
                    *(int*)((byte*)overlay + 416) = iOffsetY;
                    // The overlay is unlocked before the base block, releasing the locks in the
                    // reverse order they were taken.
                    PtvUnlockImage(ptv, hOverlay);
                }
                PtvUnlockImage(ptv, hData);
            }
        }
    }

    /// <summary>
    /// Returns 1 only when the angle is a multiple of 90, the block carries the tag that
    /// PtvShowImage sends to PtvShowBitmap, and field 348 is zero. For example, 180 passes the
    /// angle test and 45 fails it; negative multiples such as -90 also pass.
    /// </summary>
    internal static int PtvCanRotateImage(CPtv* ptv, void* hData, int iAngle)
    {
        // iAngle - iAngle / 90 * 90 is the remainder of iAngle divided by 90, using C#'s
        // truncating division.
        if (iAngle - iAngle / 90 * 90 == 0 && hData != null)
        {
            vpImageData* data = PtvLockImage(ptv, hData);
            if (data == null)
            {
                return 0;
            }
            int result = (*(int*)data == 1112360019 && *(int*)((byte*)data + 348) == 0) ? 1 : 0;
            PtvUnlockImage(ptv, hData);
            return result;
        }
        return 0;
    }

    /// <summary>
    /// Converts a client-area rectangle to image units in three steps. First, device pixels become
    /// iUnits using the DC's capability values 88 for x and 90 for y. Next, the zoom at field 316
    /// is removed. Last, the scroll position, scaled by the resolution at 320 and 322, is added.
    /// Example: x = 96 with capability 96 and iUnits 1000 gives 1000; zoom 200 gives 500; scroll
    /// position 10 at resolution 100 adds 100, for 600. Each step truncates.
    /// </summary>
    internal static void PtvClientToImage(CPtv* ptv, void* hData, HDC__* hDC, HWND__* hWnd, tagRECT* pDst, tagRECT* pSrc, short iUnits)
    {
        vpImageData* img = PtvLockImage(ptv, hData);
        if (img == null)
        {
            return;
        }
        // pSrc is copied first so that pDst can be transformed in place, which also lets pDst and
        // pSrc be the same rectangle.
        CopyRect(pDst, pSrc);
        *(int*)((byte*)pDst) = (int)iUnits * *(int*)((byte*)pDst) / GetDeviceCaps(hDC, 88);
        *(int*)((byte*)pDst + 4) = (int)iUnits * *(int*)((byte*)pDst + 4) / GetDeviceCaps(hDC, 90);
        *(int*)((byte*)pDst + 8) = (int)iUnits * *(int*)((byte*)pDst + 8) / GetDeviceCaps(hDC, 88);
        // bottom is kept in a local and reused in the zoom step below; it equals the value just
        // stored.
        int bottom = (int)iUnits * *(int*)((byte*)pDst + 12) / GetDeviceCaps(hDC, 90);
        *(int*)((byte*)pDst + 12) = bottom;
        *(int*)((byte*)pDst) = *(int*)((byte*)pDst) * 100 / *(int*)((byte*)img + 316);
        *(int*)((byte*)pDst + 4) = *(int*)((byte*)pDst + 4) * 100 / *(int*)((byte*)img + 316);
        *(int*)((byte*)pDst + 8) = *(int*)((byte*)pDst + 8) * 100 / *(int*)((byte*)img + 316);
        *(int*)((byte*)pDst + 12) = bottom * 100 / *(int*)((byte*)img + 316);
        // Scroll positions are in resolution units. Multiplying by iUnits before dividing keeps
        // precision: 10 * 1000 / 100 = 100. The zoom and resolution fields must be nonzero here,
        // because both are used as divisors.
        int dx = GetScrollPos(hWnd, 0) * (int)iUnits / *(ushort*)((byte*)img + 320);
        int dy = GetScrollPos(hWnd, 1) * (int)iUnits / *(ushort*)((byte*)img + 322);
        OffsetRect(pDst, dx, dy);
        PtvUnlockImage(ptv, hData);
    }

    /// <summary>
    /// Reverses PtvClientToImage by applying its steps in the opposite order: subtract the scaled
    /// scroll offset, apply the zoom, then convert iUnits back to device pixels. Tracing that
    /// example back: 600 - 100 = 500, then 500 * 200 / 100 = 1000, then 1000 * 96 / 1000 = 96.
    /// </summary>
    internal static void PtvImageToClient(CPtv* ptv, void* hData, HDC__* hDC, HWND__* hWnd, tagRECT* pDst, tagRECT* pSrc, short iUnits)
    {
        vpImageData* img = PtvLockImage(ptv, hData);
        if (img == null)
        {
            return;
        }
        CopyRect(pDst, pSrc);
        int dx = GetScrollPos(hWnd, 0) * (int)iUnits / *(ushort*)((byte*)img + 320);
        int dy = GetScrollPos(hWnd, 1) * (int)iUnits / *(ushort*)((byte*)img + 322);
        // The offset is removed before zooming because PtvClientToImage added it after un-zooming.
        // Reversing the order keeps the two functions inverse, apart from truncation.
        OffsetRect(pDst, -dx, -dy);
        *(int*)((byte*)pDst) = *(int*)((byte*)img + 316) * *(int*)((byte*)pDst) / 100;
        *(int*)((byte*)pDst + 4) = *(int*)((byte*)img + 316) * *(int*)((byte*)pDst + 4) / 100;
        *(int*)((byte*)pDst + 8) = *(int*)((byte*)img + 316) * *(int*)((byte*)pDst + 8) / 100;
        *(int*)((byte*)pDst + 12) = *(int*)((byte*)img + 316) * *(int*)((byte*)pDst + 12) / 100;
        *(int*)((byte*)pDst) = GetDeviceCaps(hDC, 88) * *(int*)((byte*)pDst) / (int)iUnits;
        *(int*)((byte*)pDst + 4) = GetDeviceCaps(hDC, 90) * *(int*)((byte*)pDst + 4) / (int)iUnits;
        *(int*)((byte*)pDst + 8) = GetDeviceCaps(hDC, 88) * *(int*)((byte*)pDst + 8) / (int)iUnits;
        *(int*)((byte*)pDst + 12) = GetDeviceCaps(hDC, 90) * *(int*)((byte*)pDst + 12) / (int)iUnits;
        PtvUnlockImage(ptv, hData);
    }

    /// <summary>
    /// Loads the named file through the CPtv's image manager, the CImgMan pointer in its first
    /// field set by PtvConstruct, and returns what ImgManGetDib produces. The image itself is
    /// closed before returning. Null comes back when the open fails.
    /// </summary>
    internal static void* PtvGetDibHandle(CPtv* ptv, sbyte* szName)
    {
        CImgMan* man = (CImgMan*)*(int*)ptv;
        void* image = ImgManOpen(man, szName, null);
        if (image == null)
        {
            return null;
        }
        void* result = ImgManGetDib(man, image, 1, null);
        ImgManClose(man, image);
        return result;
    }

    /// <summary>
    /// Accepts styles 0, 1 and 2. The cast to uint turns negative values into large ones, so they
    /// are rejected along with the rest and the stored style stays unchanged.
    /// </summary>
    internal static void PtvSetBMViewStyle(CPtv* ptv, ePTVBMStyle style)
    {
        if ((uint)style <= 2u)
        {
            *(int*)((byte*)ptv + 4) = (int)style;
        }
    }

    /// <summary>
    /// Initialises a CPtv in memory supplied by the caller: the style field at 4 is set to 0 and
    /// field 0 is set to a new 216-byte CImgMan. If ImgManConstruct throws, the finally block
    /// returns the raw memory with delete and the exception propagates. If the allocation returned
    /// null, field 0 becomes 0.
    /// </summary>
    internal static CPtv* PtvConstruct(CPtv* ptv)
    {
        *(int*)((byte*)ptv + 4) = 0;
        CImgMan* mem = (CImgMan*)@new(216u);
        bool constructed = false;
        CImgMan* man;
        try
        {
            // constructed is set only after the constructor returns, which lets the finally block
            // tell a normal exit from an exception.
            man = mem != null ? ImgManConstruct(mem) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(mem);
            }
        }
        *(int*)ptv = (int)man;
        return ptv;
    }

    /// <summary>
    /// Searches downward for the first page of a numbered file sequence. sprintf writes each page
    /// number into pnum, which must lie inside the szName buffer because only szName is tested. It
    /// returns one more than the first missing page below frompage, or 1 if every page down to 1
    /// exists. Example: frompage 5, pages 4 and 3 present, page 2 missing gives 3. pnum is left
    /// holding the last number tried.
    /// </summary>
    internal static int FindFirstPage(sbyte* szName, sbyte* szFmt, sbyte* pnum, int frompage)
    {
        for (int page = frompage - 1; page > 0; page--)
        {
            sprintf(pnum, szFmt, page);
            if (FileExists(szName) == 0)
            {
                return page + 1;
            }
        }
        return 1;
    }

    /// <summary>
    /// Searches upward from frompage + 1 and returns the last page that exists; if frompage + 1 is
    /// missing the result is frompage. Example: frompage 5, pages 6 and 7 present, page 8 missing
    /// gives 7. The page &gt; 0 test ends the loop if the counter wraps past int.MaxValue.
    /// </summary>
    internal static int FindLastPage(sbyte* szName, sbyte* szFmt, sbyte* pnum, int frompage)
    {
        int page = frompage + 1;
        while (page > 0)
        {
            sprintf(pnum, szFmt, page);
            if (FileExists(szName) == 0)
            {
                break;
            }
            page++;
        }
        return page - 1;
    }

    /// <summary>
    /// Constructs an ImageIO by zeroing its fields, so a new object reports closed through
    /// ImageIOIsOpen.
    /// </summary>
    internal static ImageIO* ImageIOConstruct(ImageIO* io)
    {
        ImageIOReset(io);
        return io;
    }

    /// <summary>
    /// Releases what the object owns: the stdio file at field 0 and the global memory block at
    /// field 4. Then it clears all fields. ImageIOOpenMemory sets only the pointer fields, so a
    /// buffer supplied by the caller is never freed here.
    /// </summary>
    internal static void ImageIOClose(ImageIO* io)
    {
        uint file = *(uint*)io;
        if (file != 0)
        {
            fclose((_iobuf*)file);
        }
        uint memory = *(uint*)((byte*)io + 4);
        if (memory != 0)
        {
            GlobalFree((void*)memory);
        }
        ImageIOReset(io);
    }

    /// <summary>
    /// Zeroes fields 0 to 20: the file, the owned memory handle, the buffer base, the cursor, the
    /// size and field 20. Field 24 is not touched here; ImageIOOpenMemory clears it separately.
    /// </summary>
    internal static void ImageIOReset(ImageIO* io)
    {
        *(int*)((byte*)io) = 0;
        *(int*)((byte*)io + 4) = 0;
        *(int*)((byte*)io + 8) = 0;
        *(int*)((byte*)io + 12) = 0;
        *(int*)((byte*)io + 16) = 0;
        *(int*)((byte*)io + 20) = 0;
    }

    /// <summary>
    /// Turns the object into a memory stream over the caller's buffer: base and cursor both point
    /// at buffer, and size records its length. Nothing is copied, so the caller owns the buffer and
    /// must keep it alive while the stream is in use. A file still held at field 0 takes priority
    /// in ImageIOSeek and ImageIOTell, so it must be closed first.
    /// </summary>
    internal static int ImageIOOpenMemory(ImageIO* io, byte* buffer, int size)
    {
        *(int*)((byte*)io + 24) = 0;
        *(int*)((byte*)io + 12) = (int)buffer;
        *(int*)((byte*)io + 8) = (int)buffer;
        *(int*)((byte*)io + 16) = size;
        return 1;
    }

    /// <summary>
    /// Closes only the stdio file and clears field 0, leaving any memory stream fields intact.
    /// Always returns 1.
    /// </summary>
    internal static int ImageIOCloseFile(ImageIO* io)
    {
        uint file = *(uint*)io;
        if (file != 0)
        {
            fclose((_iobuf*)file);
            *(int*)io = 0;
        }
        return 1;
    }

    /// <summary>
    /// The stream counts as open when there is either a file at field 0 or a memory base at field
    /// 8.
    /// </summary>
    internal static int ImageIOIsOpen(ImageIO* io)
    {
        return (*(int*)io == 0 && *(int*)((byte*)io + 8) == 0) ? 0 : 1;
    }

    /// <summary>
    /// Seeks the file when one is open and returns 1 only if fseek succeeds. For memory streams,
    /// iDir 0, 1 and 2 set the cursor relative to the start, the current position and the end.
    /// Example: base 1000, size 50 and seek(-10, 2) put the cursor at 1040. Other iDir values leave
    /// the cursor alone. The cursor is not clamped to the buffer, and the memory branch always
    /// returns 1.
    /// </summary>
    internal static int ImageIOSeek(ImageIO* io, int lOffset, int iDir)
    {
        uint file = *(uint*)io;
        if (file != 0)
        {
            return (fseek((_iobuf*)file, lOffset, iDir) == 0) ? 1 : 0;
        }
        switch (iDir)
        {
        case 0:
            *(int*)((byte*)io + 12) = *(int*)((byte*)io + 8) + lOffset;
            break;
        case 1:
            *(int*)((byte*)io + 12) += lOffset;
            break;
        case 2:
            *(int*)((byte*)io + 12) = *(int*)((byte*)io + 16) + *(int*)((byte*)io + 8) + lOffset;
            break;
        }
        return 1;
    }

    /// <summary>
    /// Reports ftell for files, or cursor minus base for memory streams. After seek(-10, 2) on a
    /// 50-byte buffer, that gives 40.
    /// </summary>
    internal static int ImageIOTell(ImageIO* io)
    {
        uint file = *(uint*)io;
        if (file != 0)
        {
            return ftell((_iobuf*)file);
        }
        return *(int*)((byte*)io + 12) - *(int*)((byte*)io + 8);
    }

    /// <summary>
    /// The generic Dil entries ignore their arguments and return fixed codes. DilSetExt reports 1.
    /// </summary>
    internal static int DilSetExt(CImgDil* dil, void* hFile, byte* ext)
    {
        return 1;
    }

    /// <summary>
    /// Always reports 0, and hFile is never written.
    /// </summary>
    internal static int DilOpen(CImgDil* dil, sbyte* name, void** hFile, int flags, int width, int height)
    {
        return 0;
    }

    internal static int DilClose(CImgDil* dil, void* hFile)
    {
        return 0;
    }

    internal static int DilGetHandle(CImgDil* dil, void* hFile, void** lpHand)
    {
        return 0;
    }

    internal static int DilReopen(CImgDil* dil, void* hFile, int fHand)
    {
        return 0;
    }

    internal static int DilCloseFile(CImgDil* dil, void* hFile)
    {
        return 0;
    }

    internal static int DilReadRows(CImgDil* dil, void* hFile, byte* buffer, uint start, uint count, uint width, tagSTATUS* status)
    {
        return 0;
    }

    internal static int DilSeekRow(CImgDil* dil, void* hFile, uint row)
    {
        return 0;
    }

    internal static int DilGetMetafile(CImgDil* dil, void* hFile, HMETAFILE__** hMeta, tagRECT* rect)
    {
        return 0;
    }

    internal static int DilGetInfo(CImgDil* dil, void* hFile, tagINTERNALINFO* info)
    {
        return 0;
    }

    /// <summary>
    /// Returns 5, unlike the other generic entries, which return 0.
    /// </summary>
    internal static int DilRender(CImgDil* dil, void* hFile, HDC__* hDC, tagRECT* dst, tagRECT* src)
    {
        return 5;
    }

    internal static int DilRenderDirect(CImgDil* dil, void* hFile, HDC__* hDC, tagRECT* dst, tagRECT* src)
    {
        return 0;
    }

    internal static int DilVerify(CImgDil* dil, byte* lpVerfBuf, int fHand)
    {
        return 0;
    }

    internal static int DilSetPage(CImgDil* dil, void* hFile, int page)
    {
        return 0;
    }

    internal static int DilGetPage(CImgDil* dil, void* hFile, int* page)
    {
        return 0;
    }

    internal static int DilVerifyExt(CImgDil* dil, byte* ext, int fHand)
    {
        return 0;
    }

    /// <summary>
    /// Returns the fixed type code 9.
    /// </summary>
    internal static int DilGetType(CImgDil* dil)
    {
        return 9;
    }

    /// <summary>
    /// Both rendering capability queries answer 0.
    /// </summary>
    internal static int DilCanRender(CImgDil* dil)
    {
        return 0;
    }

    internal static int DilCanRenderDirect(CImgDil* dil)
    {
        return 0;
    }

    /// <summary>
    /// The image manager keeps its last status at field 8. ImgManResetStatus sets it to 1, the
    /// value the ImgMan functions treat as success.
    /// </summary>
    internal static int ImgManGetStatus(CImgMan* man)
    {
        return *(int*)((byte*)man + 8);
    }

    internal static void ImgManSetStatus(CImgMan* man, int newstatus)
    {
        *(int*)((byte*)man + 8) = newstatus;
    }

    internal static void ImgManResetStatus(CImgMan* man)
    {
        *(int*)((byte*)man + 8) = 1;
    }

    /// <summary>
    /// Copies the page count at field 76 of the image's info block into pageCount and sets the
    /// status to 1. When ImgManLockInfo fails, it returns 0 and leaves both the count and the
    /// status unchanged.
    /// </summary>
    internal static int ImgManGetPageCount(CImgMan* man, void* hImage, int* pageCount)
    {
        tagINTERNALINFO* info = ImgManLockInfo(man, hImage);
        if (info == null)
        {
            return 0;
        }
        *pageCount = *(int*)((byte*)info + 76);
        GlobalUnlock(hImage);
        *(int*)((byte*)man + 8) = 1;
        return 1;
    }

    /// <summary>
    /// Switches a multi-page image to page, which is 0-based and must be below the count at field
    /// 76. The handler is reopened, the page is selected, the old page's caches are freed, the info
    /// block is reloaded, and the file is closed again. The new page is recorded at field 80
    /// whenever the reopen succeeded. Out-of-range pages raise error 16 through ImgManSetError. The
    /// final status is stored at field 8 and returned.
    /// </summary>
    internal static int ImgManSetPage(CImgMan* man, void* hImage, int page)
    {
        tagINTERNALINFO* info = ImgManLockInfo(man, hImage);
        if (info == null)
        {
            return 0;
        }
        int status;
        if (page >= 0 && page < *(int*)((byte*)info + 76))
        {
            // Fields 24 and 20 are passed together to every ImgManDil call. Field 24 holds -1 once
            // ImgManClose has released it.
            status = ImgManDilReopen(man, *(int*)((byte*)info + 24), *(int*)((byte*)info + 20), *(int*)((byte*)info + 60));
            if (status == 1)
            {
                status = ImgManDilSetPage(man, *(int*)((byte*)info + 24), *(int*)((byte*)info + 20), page);
                if (status == 1)
                {
                    // Cached renderings belong to the previous page, so they are dropped before
                    // the info block is refilled for the new page.
                    ImgManFreeCache(man, hImage, 1, 1, 1);
                    ImgManDilGetInfo(man, *(int*)((byte*)info + 24), *(int*)((byte*)info + 20), info);
                }
                // The file is closed whether or not SetPage succeeded, so the handler is not left
                // open between calls.
                ImgManDilCloseFile(man, *(int*)((byte*)info + 24), *(int*)((byte*)info + 20));
                *(int*)((byte*)info + 80) = page;
            }
        }
        else
        {
            ImgManSetError(man, 0, 16, *(int*)((byte*)info + 24), *(int*)((byte*)info + 20), 200);
            status = 16;
        }
        GlobalUnlock(hImage);
        *(int*)((byte*)man + 8) = status;
        return status;
    }

    /// <summary>
    /// Opens by name alone; this is ImgManOpenImage with its two extra source arguments set to
    /// null.
    /// </summary>
    internal static void* ImgManOpen(CImgMan* man, sbyte* name, sbyte* options)
    {
        return ImgManOpenImage(man, name, null, null, options);
    }

    /// <summary>
    /// Tears down an image. It closes the handler file if field 24 is not -1 and marks it -1,
    /// deletes the GDI bitmap at 32, frees the DIB block at 28 and the bits block reached from the
    /// pointer at 4, and deletes the metafile at 36. Then it unlocks and frees the image handle.
    /// Returns 1 only if the manager's status is 1.
    /// </summary>
    internal static int ImgManClose(CImgMan* man, void* hImage)
    {
        tagINTERNALINFO* info = ImgManLockInfo(man, hImage);
        if (info == null)
        {
            return 0;
        }
        int handle = *(int*)((byte*)info + 24);
        if (handle != -1)
        {
            ImgManDilClose(man, handle, *(int*)((byte*)info + 20));
            *(int*)((byte*)info + 24) = -1;
        }
        uint hBitmap = *(uint*)((byte*)info + 32);
        if (hBitmap != 0)
        {
            DeleteObject((void*)hBitmap);
        }
        // The bits are held as a locked pointer, so their handle is recovered with GlobalHandle
        // before anything is freed.
        void* hBits = GlobalHandle((void*)(*(int*)((byte*)info + 4)));
        uint hDib = *(uint*)((byte*)info + 28);
        if (hDib != 0)
        {
            GlobalFree((void*)hDib);
        }
        // When the bits block is the same block as the DIB at field 28, it was already freed
        // above, so it is skipped here to avoid freeing it twice.
        if ((int)hBits != *(int*)((byte*)info + 28))
        {
            GlobalUnlock(hBits);
            GlobalFree(hBits);
        }
        uint hMeta = *(uint*)((byte*)info + 36);
        if (hMeta != 0)
        {
            DeleteMetaFile((HMETAFILE__*)hMeta);
        }
        GlobalUnlock(hImage);
        GlobalFree(hImage);
        return (*(int*)((byte*)man + 8) == 1) ? 1 : 0;
    }

    /// <summary>
    /// Stores the flags at field 56 of the info block. Returns 0 if the image cannot be locked.
    /// </summary>
    internal static int ImgManSetFlags(CImgMan* man, void* hImage, uint flags)
    {
        tagINTERNALINFO* info = ImgManLockInfo(man, hImage);
        if (info == null)
        {
            return 0;
        }
        *(int*)((byte*)info + 56) = (int)flags;
        GlobalUnlock(hImage);
        return 1;
    }

    /// <summary>
    /// Both render entry points forward to ImgManRenderRect and differ only in the flag value: 0
    /// here and 32 in ImgManRenderExtended.
    /// </summary>
    internal static void* ImgManRender(CImgMan* man, void* hImage, tagRECT* rect, int mode)
    {
        return ImgManRenderRect(man, hImage, rect, 0u, mode);
    }

    internal static void* ImgManRenderExtended(CImgMan* man, void* hImage, tagRECT* rect, int mode)
    {
        return ImgManRenderRect(man, hImage, rect, 32u, mode);
    }

    /// <summary>
    /// Returns the BITMAPINFO pointer kept at field 4 and, if size is not null, its byte size from
    /// field 8. The info block is unlocked before returning, but the returned pointer addresses the
    /// separate bits block. That block stays valid until ImgManClose frees it.
    /// </summary>
    internal static tagBITMAPINFO* ImgManGetBitmapInfo(CImgMan* man, void* hImage, int* size)
    {
        tagINTERNALINFO* info = ImgManLockInfo(man, hImage);
        if (info == null)
        {
            return null;
        }
        if (size != null)
        {
            *size = *(int*)((byte*)info + 8);
        }
        GlobalUnlock(hImage);
        return (tagBITMAPINFO*)*(int*)((byte*)info + 4);
    }

    /// <summary>
    /// Copies the text after the last occurrence of character code 46 in file, including its
    /// terminator, into extBuf. With no such character, extBuf becomes an empty string. No length
    /// is checked, so extBuf must be able to hold the whole suffix.
    /// </summary>
    internal static void GetFileExtension(byte* extBuf, sbyte* @file)
    {
        sbyte* dot = strrchr(@file, 46);
        if (dot != null)
        {
            sbyte* src = dot + 1;
            sbyte* dst = (sbyte*)extBuf;
            sbyte ch;
            do
            {
                ch = *src;
                *dst = ch;
                src++;
                dst++;
            }
            while (ch != 0);
        }
        else
        {
            *(sbyte*)extBuf = 0;
        }
    }

    /// <summary>
    /// Rotates a 4-bit-per-pixel image by the angle in percent (90, 180 or 270) from lpInBits into
    /// lpOutBits; any other angle writes nothing. Width and Height are the output dimensions, and
    /// the source row width in pixels comes from the header's width field at offset 4. Pixels are
    /// ORed into the destination, so lpOutBits must be zeroed beforehand.
    /// </summary>
    internal static byte* Rotate4Bit(tagBITMAPINFOHEADER* lpbi, byte* lpInBits, byte* lpOutBits, uint Width, uint Height, int percent)
    {
        // Output rows are padded to 4 bytes. For Width 5, 20 bits round up to 32, which gives a
        // stride of 4 bytes.
        int outStride = ((int)Width * 4 + 31) >> 5 << 2;
        int srcBits = *(int*)((byte*)lpbi + 4) * 4;
        // inPad is the padding at the end of each source row: the aligned row size minus the bytes
        // actually used. For a source width of 5 that is 4 - 3 = 1.
        uint inPad = (uint)(((srcBits + 31) / 32 << 2) - (srcBits + 7) / 8);
        if (percent == 90 || percent == 270)
        {
            // With an odd Height, each source row ends in a half-used byte. The loop reads that
            // byte's high nibble without advancing, so inPad grows by one to step over it.
            uint oddHeight = Height & 1u;
            if (oddHeight != 0u)
            {
                inPad++;
            }
            byte highNibble;
            uint column;
            int step;
            // Each source row becomes one output column. Even columns sit in the high nibble of
            // their byte and odd columns in the low nibble, so highNibble starts at 4 when the
            // first column written is even and flips after every row.
            if (percent == 90)
            {
                // For 90, the first column is Width - 1, which is even exactly when Width is odd.
                // (Width << 2) & 4 gives 4 in that case and 0 otherwise.
                highNibble = (byte)(((uint)(byte)Width << 2) & 4u);
                column = Width - 1u;
                step = -1;
            }
            else
            {
                highNibble = 4;
                // For 270, the first source row fills column 0 from the bottom row upward, so
                // writing starts at the last output row and the stride is negated.
                lpOutBits = lpOutBits + (int)(Height - 1u) * outStride;
                outStride = -outStride;
                column = 0u;
                step = 1;
            }
            int rows = (int)Width - 1;
            if (rows >= 0)
            {
                // Each source byte holds two consecutive pixels, which land in two consecutive
                // output rows of the same column.
                uint pairs = Height >> 1;
                do
                {
                    byte* dst = lpOutBits + (int)(column >> 1);
                    int count = (int)pairs;
                    if (highNibble != 0)
                    {
                        count--;
                        if (count >= 0)
                        {
                            do
                            {
                                // The high nibble is already in place. value << 4 moves the low
                                // nibble up, and the byte cast drops the bits shifted past 8.
                                uint value = *lpInBits;
                                lpInBits++;
                                *dst = (byte)((value & 240u) | *dst);
                                dst += outStride;
                                *dst = (byte)((value << 4) | *dst);
                                dst += outStride;
                                count--;
                            }
                            while (count >= 0);
                        }
                        if (oddHeight != 0u)
                        {
                            *dst = (byte)((*lpInBits & 240) | *dst);
                        }
                    }
                    else
                    {
                        count--;
                        if (count >= 0)
                        {
                            do
                            {
                                // For an odd column both source nibbles must end up in the low
                                // half, so the first is shifted down and the second is masked.
                                byte value = *lpInBits;
                                lpInBits++;
                                *dst = (byte)(*dst | (value >> 4));
                                dst += outStride;
                                *dst = (byte)((value & 15) | *dst);
                                dst += outStride;
                                count--;
                            }
                            while (count >= 0);
                        }
                        if (oddHeight != 0u)
                        {
                            *dst = (byte)(*dst | (*lpInBits >> 4));
                        }
                    }
                    // After each row the source pointer skips the row padding, the nibble slot
                    // alternates, and the column moves by step: -1 for 90 and +1 for 270.
                    lpInBits += (int)inPad;
                    highNibble = (byte)(highNibble ^ 4u);
                    column = (uint)step + column;
                    rows--;
                }
                while (rows >= 0);
            }
        }
        else if (percent == 180)
        {
            // For 180, each source row is written backward into the mirrored output row, starting
            // at the byte that holds the last pixel of the last row.
            byte* dst = lpOutBits + (int)(Width - 1u >> 1) + (int)(Height - 1u) * outStride;
            // rowStep moves dst from where a row finished to the byte holding the last pixel of
            // the previous output row. Example: Width 5 and stride 4 give 3 - 4 = -1, minus one
            // more for the odd width, so -2. After a row dst sits at byte 0, and -2 lands on byte
            // 2 of the row above, which holds pixel 4.
            int rowStep = (((int)Width * 4 + 7) >> 3) - outStride;
            uint oddWidth = Width & 1u;
            if (oddWidth != 0u)
            {
                rowStep--;
            }
            int rows = (int)Height - 1;
            if (rows >= 0)
            {
                uint pairs = Width >> 1;
                do
                {
                    int count = (int)pairs;
                    // With an odd width, pixel i ends at column Width-1-i, which has the opposite
                    // parity, so each source byte is split across two output bytes. Its high
                    // nibble stays high in the current byte, and its low nibble becomes the low
                    // nibble of the byte before.
                    if (oddWidth != 0u)
                    {
                        count--;
                        if (count >= 0)
                        {
                            do
                            {
                                uint value = *lpInBits;
                                lpInBits++;
                                *dst = (byte)((value & 240u) | *dst);
                                dst--;
                                *dst = (byte)((value & 15u) | *dst);
                                count--;
                            }
                            while (count >= 0);
                        }
                        *dst = (byte)((*lpInBits & 240) | *dst);
                        // The last pixel of an odd row is alone in its source byte, so that byte
                        // is consumed here and inPad needs no adjustment.
                        lpInBits++;
                    }
                    else
                    {
                        count--;
                        if (count >= 0)
                        {
                            do
                            {
                                // With an even width, whole bytes map to whole bytes with their
                                // two pixels exchanged; for example, 0x12 becomes 0x21.
                                byte value = *lpInBits;
                                lpInBits++;
                                *dst = (byte)((byte)(value << 4) | (value >> 4));
                                dst--;
                                count--;
                            }
                            while (count >= 0);
                        }
                    }
                    dst += rowStep;
                    lpInBits += (int)inPad;
                    rows--;
                }
                while (rows >= 0);
            }
        }
        return lpOutBits;
    }

    /// <summary>
    /// Rotates an 8-bit image by copying one byte per pixel. Width and Height are the output
    /// dimensions, and inPad steps over each source row's alignment padding, computed from the
    /// header width at offset 4. Angles other than 90, 180 and 270 leave the output untouched.
    /// Pixels are stored rather than ORed, so the output needs no clearing.
    /// </summary>
    internal static byte* Rotate8Bit(tagBITMAPINFOHEADER* lpbi, byte* lpInBits, byte* lpOutBits, uint Width, uint Height, int percent)
    {
        int outStride = ((int)Width * 8 + 31) >> 5 << 2;
        int srcWidth = *(int*)((byte*)lpbi + 4);
        // Example: a source width of 10 is stored in 12 bytes, so inPad is 2.
        uint inPad = (uint)(((srcWidth * 8 + 31) / 32 << 2) - srcWidth);
        // outPad is the padding at the end of each output row. Only the 180 case uses it, to step
        // to the previous row.
        uint outPad = (uint)outStride - Width;
        if (percent == 90)
        {
            byte* src = lpInBits;
            // For 90, source row i fills output column Width-1-i from top to bottom. Width is
            // decremented first, so it holds the index of the column being written.
            while (Width != 0u)
            {
                Width--;
                byte* dst = lpOutBits + (int)Width;
                for (int count = (int)Height; count != 0; count--)
                {
                    *dst = *src;
                    src++;
                    dst += outStride;
                }
                src += (int)inPad;
            }
        }
        else if (percent == 180)
        {
            byte* src = lpInBits;
            // For 180, writing starts at the last pixel of the last output row and moves backward,
            // so each source row is mirrored into the opposite row.
            byte* dst = lpOutBits + (int)(Height - 1u) * outStride + (int)Width - 1;
            while (Height != 0u)
            {
                Height--;
                for (int count = (int)Width; count != 0; count--)
                {
                    *dst = *src;
                    dst--;
                    src++;
                }
                // After Width bytes, dst sits on the last padding byte of the row above.
                // Subtracting outPad lands it on that row's last pixel.
                dst -= (int)outPad;
                src += (int)inPad;
            }
        }
        else if (percent == 270)
        {
            // For 270, source row i fills output column i, written from the bottom row upward.
            byte* src = lpInBits;
            byte* lastRow = lpOutBits + (int)(Height - 1u) * outStride;
            for (int column = 0; column < (int)Width; column++)
            {
                byte* dst = lastRow + column;
                for (int count = (int)Height; count != 0; count--)
                {
                    *dst = *src;
                    src++;
                    dst -= outStride;
                }
                src += (int)inPad;
            }
        }
        return lpOutBits;
    }

    /// <summary>
    /// Rotates a 24-bit image the same way as Rotate8Bit, but moves three bytes per pixel and keeps
    /// their order. inPad is computed from the header width at offset 4, and outPad from the output
    /// width.
    /// </summary>
    internal static byte* Rotate24Bit(tagBITMAPINFOHEADER* lpbi, byte* lpInBits, byte* lpOutBits, uint Width, uint Height, int percent)
    {
        uint rowBits = Width * 24u;
        int outStride = ((int)rowBits + 31) >> 5 << 2;
        int srcBits = *(int*)((byte*)lpbi + 4) * 24;
        // Example: a source width of 5 uses 15 bytes of a 16-byte row, so inPad is 1.
        uint inPad = (uint)(((srcBits + 31) / 32 << 2) - srcBits / 8);
        uint outPad = (uint)outStride - (rowBits >> 3);
        if (percent == 90)
        {
            byte* src = lpInBits;
            // Each pixel copy advances dst by two bytes before the row step, so the stride is
            // reduced by 2 to land on the same column in the next row.
            outStride -= 2;
            // column is a byte offset. For Width 4 it takes the values 9, 6, 3 and 0, so the first
            // source row fills the rightmost pixel column.
            int column = (int)Width * 3;
            while (column > 0)
            {
                column -= 3;
                byte* dst = lpOutBits + column;
                for (int count = (int)Height; count != 0; count--)
                {
                    *dst = *src;
                    dst++;
                    src++;
                    *dst = *src;
                    dst++;
                    src++;
                    *dst = *src;
                    src++;
                    dst += outStride;
                }
                src += (int)inPad;
            }
        }
        else if (percent == 180)
        {
            byte* src = lpInBits;
            // For 180, dst starts at the last byte of the last pixel in the last row. Each pixel's
            // three bytes are written from that end backward, so pixel order is reversed but the
            // byte order inside each pixel is kept.
            byte* dst = lpOutBits + (int)(Height - 1u) * outStride + (int)(Width * 3u) - 1;
            for (int rows = (int)Height; rows != 0; rows--)
            {
                for (int count = (int)Width; count > 0; count--)
                {
                    byte blue = *src;
                    src++;
                    byte green = *src;
                    src++;
                    *dst = *src;
                    dst--;
                    src++;
                    *dst = green;
                    dst--;
                    *dst = blue;
                    dst--;
                }
                // Same row-to-row step as the 8-bit 180 case: outPad skips the previous row's
                // padding.
                dst -= (int)outPad;
                src += (int)inPad;
            }
        }
        else if (percent == 270)
        {
            byte* src = lpInBits;
            // For 270, the first source row fills pixel column 0 from the bottom row upward.
            byte* column = lpOutBits + (int)(Height - 1u) * outStride;
            // dst has already moved two bytes forward inside the pixel, so the upward step is the
            // stride plus 2.
            outStride += 2;
            if (0 < (int)Width)
            {
                uint columns = Width;
                do
                {
                    byte* dst = column;
                    if (0 < (int)Height)
                    {
                        uint rows = Height;
                        do
                        {
                            *dst = *src;
                            dst++;
                            src++;
                            *dst = *src;
                            dst++;
                            src++;
                            *dst = *src;
                            src++;
                            dst -= outStride;
                            rows--;
                        }
                        while (rows > 0u);
                    }
                    column += 3;
                    src += (int)inPad;
                    columns--;
                }
                while (columns > 0u);
            }
        }
        return lpOutBits;
    }

    /// <summary>
    /// The JPEG handler entries keep their state in a tagJpgFileStruct global block that is locked
    /// for each call. On a failed lock, each sets error 4 in field 4 of the handler object and
    /// returns 8. JpgSetExt accepts any extension and returns 1.
    /// </summary>
    internal static int JpgSetExt(CJpgDil* dil, void* hFile, byte* ext)
    {
        return 1;
    }

    /// <summary>
    /// Finishes and destroys the decompressor embedded at offset 48, closes the stdio file at 652
    /// and frees the buffer at 0, clearing each slot. Then it frees the state block itself, after
    /// which hFile must not be used.
    /// </summary>
    internal static int JpgClose(CJpgDil* dil, void* hFile)
    {
        tagJpgFileStruct* js = (tagJpgFileStruct*)GlobalLock(hFile);
        if (js == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        jpeg_decompress_struct* cinfo = (jpeg_decompress_struct*)((byte*)js + 48);
        // Finishing comes before destroying, because jpeg_destroy_decompress releases the working
        // memory that finishing still uses.
        jpeg_finish_decompress(cinfo);
        jpeg_destroy_decompress(cinfo);
        uint file = *(uint*)((byte*)js + 652);
        if (0 != file)
        {
            fclose((_iobuf*)file);
            *(int*)((byte*)js + 652) = 0;
        }
        uint buffer = *(uint*)js;
        if (0 != buffer)
        {
            GlobalFree((void*)buffer);
            *(int*)js = 0;
        }
        GlobalUnlock(hFile);
        GlobalFree(hFile);
        return 1;
    }

    /// <summary>
    /// Returns, through lpHand, the handle kept in the state's first field, which is the same
    /// buffer that JpgClose frees.
    /// </summary>
    internal static int JpgGetHandle(CJpgDil* dil, void* hFile, void** lpHand)
    {
        tagJpgFileStruct* js = (tagJpgFileStruct*)GlobalLock(hFile);
        if (js == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        *(int*)lpHand = *(int*)js;
        GlobalUnlock(hFile);
        return 1;
    }

    /// <summary>
    /// Rewinds the row position at field 40 to 0. fHand is ignored.
    /// </summary>
    internal static int JpgReopen(CJpgDil* dil, void* hFile, int fHand)
    {
        tagJpgFileStruct* js = (tagJpgFileStruct*)GlobalLock(hFile);
        if (js == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        *(int*)((byte*)js + 40) = 0;
        GlobalUnlock(hFile);
        return 1;
    }

    /// <summary>
    /// Nothing is released here; the stdio file stays open until JpgClose.
    /// </summary>
    internal static int JpgCloseFile(CJpgDil* dil, void* hFile)
    {
        return 1;
    }

    /// <summary>
    /// Sets the row position at field 40 to row, clamped to the height at field 8; for example,
    /// height 100 and row 150 store 100. No decoding happens here.
    /// </summary>
    internal static int JpgSeekRow(CJpgDil* dil, void* hFile, uint row)
    {
        tagJpgFileStruct* js = (tagJpgFileStruct*)GlobalLock(hFile);
        if (js == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        uint height = *(uint*)((byte*)js + 8);
        uint value;
        if (row > height)
        {
            value = height;
        }
        else
        {
            value = row;
        }
        *(int*)((byte*)js + 40) = (int)value;
        GlobalUnlock(hFile);
        return 1;
    }

    /// <summary>
    /// The TIFF handler entries work on a tagFileStruct block. Field 4 is the file handle (-1 when
    /// closed), field 8 is the offset added to every strip offset, the embedded structure at 12 is
    /// filled by TifReadDirectory, field 32 selects the decoder in TifDecodeRow, and field 176 is
    /// the current row. TifInit has nothing to set up.
    /// </summary>
    internal static int TifInit(CTifDil* dil)
    {
        return 1;
    }

    /// <summary>
    /// Accepts data whose first two bytes, read as a ushort, equal 19789 or 18761. The value 19789
    /// is the one that makes TifReadDirEntry and TifReadArray swap byte order.
    /// </summary>
    internal static int TifVerify(CTifDil* dil, byte* lpVerfBuf, int fHand)
    {
        ushort order = *(ushort*)lpVerfBuf;
        return (order == 19789 || order == 18761) ? 1 : 0;
    }

    /// <summary>
    /// Selects page (0-based) when it is below the count at field 156. It stores the page at 180,
    /// seeks to that page's directory, reads the directory into the structure at 12 and rewinds the
    /// row at 176 to 0. Out-of-range pages set error 15 and return status 16.
    /// </summary>
    internal static int TifSetPage(CTifDil* dil, void* hFile, int page)
    {
        tagFileStruct* fs = (tagFileStruct*)GlobalLock(hFile);
        if (fs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int status;
        if (page >= 0 && (uint)page < *(uint*)((byte*)fs + 156))
        {
            *(int*)((byte*)fs + 180) = page;
            status = TifSeekDirectory(dil, *(int*)((byte*)fs + 4), *(int*)((byte*)fs + 8), page, (ushort*)((byte*)fs + 12));
            if (status == 1)
            {
                status = TifReadDirectory(dil, *(int*)((byte*)fs + 4), (tagTiffStruct*)((byte*)fs + 12), *(int*)((byte*)fs + 8));
            }
            *(int*)((byte*)fs + 176) = 0;
        }
        else
        {
            *(int*)((byte*)dil + 4) = 15;
            status = 16;
        }
        // When field 32 is 5, the LZW context at 184 is closed and opened again with the sizes at
        // fields 20 and 144, so no code table carries over from the previous page. This runs even
        // when the page was rejected.
        if (5 == *(int*)((byte*)fs + 32))
        {
            LZWCloseContext((tagLZWCONTEXT*)*(int*)((byte*)fs + 184));
            *(int*)((byte*)fs + 184) = (int)LZWOpenContext(9, 1, *(int*)((byte*)fs + 20), *(int*)((byte*)fs + 144), 1);
        }
        GlobalUnlock(hFile);
        return status;
    }

    /// <summary>
    /// Returns the current page from field 180.
    /// </summary>
    internal static int TifGetPage(CTifDil* dil, void* hFile, int* page)
    {
        tagFileStruct* fs = (tagFileStruct*)GlobalLock(hFile);
        if (fs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        *page = *(int*)((byte*)fs + 180);
        GlobalUnlock(hFile);
        return 1;
    }

    internal static int TifSetExt(CTifDil* dil, void* hFile, byte* ext)
    {
        return 1;
    }

    /// <summary>
    /// Frees everything the file state owns. It closes the file unless the handle is -1, frees the
    /// buffer at 0, the strip offset array at 44 and the color map at 112, and closes the LZW
    /// context when field 32 is 5. Then it frees the state block.
    /// </summary>
    internal static int TifClose(CTifDil* dil, void* hFile)
    {
        tagFileStruct* fs = (tagFileStruct*)GlobalLock(hFile);
        if (fs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int file = *(int*)((byte*)fs + 4);
        if (file != -1)
        {
            _lclose(file);
        }
        uint buffer = *(uint*)fs;
        if (buffer != 0)
        {
            GlobalFree((void*)buffer);
        }
        uint offsets = *(uint*)((byte*)fs + 44);
        if (offsets != 0)
        {
            GlobalFree((void*)offsets);
        }
        uint colorMap = *(uint*)((byte*)fs + 112);
        if (colorMap != 0)
        {
            GlobalFree((void*)colorMap);
        }
        if (5 == *(int*)((byte*)fs + 32))
        {
            LZWCloseContext((tagLZWCONTEXT*)*(int*)((byte*)fs + 184));
            *(int*)((byte*)fs + 184) = 0;
        }
        GlobalUnlock(hFile);
        GlobalFree(hFile);
        return 1;
    }

    internal static int TifGetHandle(CTifDil* dil, void* hFile, void** lpHand)
    {
        tagFileStruct* fs = (tagFileStruct*)GlobalLock(hFile);
        if (fs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        *(int*)lpHand = *(int*)fs;
        GlobalUnlock(hFile);
        return 1;
    }

    /// <summary>
    /// Closes only the file and marks the handle -1, so TifClose will not close it a second time.
    /// The state block and buffers stay allocated for a later reopen.
    /// </summary>
    internal static int TifCloseFile(CTifDil* dil, void* hFile)
    {
        tagFileStruct* fs = (tagFileStruct*)GlobalLock(hFile);
        if (fs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int file = *(int*)((byte*)fs + 4);
        if (file != -1)
        {
            _lclose(file);
            *(int*)((byte*)fs + 4) = -1;
        }
        GlobalUnlock(hFile);
        return 1;
    }

    /// <summary>
    /// Locks the state and delegates to TifSeekRowLocked, which can also be called directly when
    /// the block is already locked.
    /// </summary>
    internal static int TifSeekRow(CTifDil* dil, void* hFile, uint row)
    {
        tagFileStruct* fs = (tagFileStruct*)GlobalLock(hFile);
        if (fs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int result = TifSeekRowLocked(dil, fs, row);
        GlobalUnlock(hFile);
        return result;
    }

    /// <summary>
    /// Positions the decoder at row. It finds the strip that holds the row, resets the bit reader
    /// and the PackBits staging state, and seeks the file to the strip start. It then skips the
    /// rows before row inside the strip: by seeking when field 32 is 1, or otherwise by decoding
    /// and discarding them. Example: 16 rows per strip and row 40 give strip 2 and 8 rows to skip.
    /// </summary>
    internal static int TifSeekRowLocked(CTifDil* dil, tagFileStruct* fs, uint row)
    {
        uint strip = 0u;
        // With a single strip every row lies in strip 0. The division only applies when field 36
        // counts more than one strip.
        if ((uint)(*(int*)((byte*)fs + 36)) > 1u)
        {
            uint rowsPerStrip = *(uint*)((byte*)fs + 48);
            if (row >= rowsPerStrip)
            {
                strip = row / rowsPerStrip;
            }
        }
        int offset = TifStripOffset(strip, fs);
        *(int*)((byte*)fs + 196) = 0;
        *(int*)((byte*)fs + 192) = 0;
        // Setting the read position at 208 equal to the buffer size at 212 marks the staging
        // buffer empty, so the next unPackBits call refills it from the new file position.
        initBBuf(fs, *(int*)((byte*)fs + 20));
        *(int*)((byte*)fs + 208) = *(int*)((byte*)fs + 212);
        // The seek must follow the state resets, because any buffered bytes belong to the old
        // position.
        _llseek(*(int*)((byte*)fs + 4), offset, 0);
        int skip = (int)(row % *(uint*)((byte*)fs + 48));
        if (*(int*)((byte*)fs + 32) == 1)
        {
            // Uncompressed rows have a fixed size, held at field 144, so the skip is a single
            // relative seek of 144 × skip bytes.
            _llseek(*(int*)((byte*)fs + 4), *(int*)((byte*)fs + 144) * skip, 1);
        }
        else
        {
            // The scratch row has 3 spare bytes because the decoders invert in 4-byte groups and
            // swap in 3-byte groups, both of which can run past the row size.
            byte* scratch = (byte*)GlobalLock(GlobalAlloc(8258u, (uint)(*(int*)((byte*)fs + 144) + 3)));
            if (scratch == null)
            {
                *(int*)((byte*)dil + 4) = 3;
                return 6;
            }
            while (skip != 0)
            {
                skip--;
                int status = TifDecodeRow(dil, fs, scratch);
                // A decoding failure frees the scratch row and returns that status; field 176
                // keeps its previous row.
                if (status != 1)
                {
                    GlobalUnlock(GlobalHandle(scratch));
                    GlobalFree(GlobalHandle(scratch));
                    return status;
                }
            }
            GlobalUnlock(GlobalHandle(scratch));
            GlobalFree(GlobalHandle(scratch));
        }
        *(uint*)((byte*)fs + 176) = row;
        return 1;
    }

    /// <summary>
    /// Decodes one row and delivers len bytes from byte start. If the stored bits per pixel at
    /// field 172 differ from samples × bits (fields 128 and 28), the row is decoded into scratch
    /// and converted. Otherwise a request for at least the full row length at field 188 decodes
    /// straight into buf, and a shorter request decodes into scratch and copies the requested
    /// slice.
    /// </summary>
    internal static int TifReadRow(CTifDil* dil, tagFileStruct* fs, byte* buf, byte* scratch, uint start, uint len)
    {
        int convert;
        if (*(int*)((byte*)fs + 172) != *(int*)((byte*)fs + 128) * *(int*)((byte*)fs + 28))
        {
            convert = 1;
        }
        else
        {
            convert = 0;
            if ((int)len >= *(int*)((byte*)fs + 188))
            {
                return TifDecodeRow(dil, fs, buf);
            }
        }
        int status = TifDecodeRow(dil, fs, scratch);
        if (status != 1)
        {
            return status;
        }
        // The only conversion performed is 2-bit to 4-bit. Each scratch byte holding four 2-bit
        // pixels becomes two output bytes with one pixel per nibble; for example, 0xE4 (pixels 3,
        // 2, 1, 0) becomes 0x32 and 0x10. start is not applied in this branch.
        if (convert != 0 && *(int*)((byte*)fs + 172) == 4 && *(int*)((byte*)fs + 28) == 2)
        {
            int count = (int)len / 2;
            for (uint remaining = (uint)count; (int)remaining > 0; remaining--)
            {
                byte first = *scratch;
                *buf = (byte)((((first & 48) >> 2) | (first & 195)) >> 2);
                buf++;
                byte second = *scratch;
                *buf = (byte)(((second << 2) & 48) | (second & 3));
                buf++;
                scratch++;
            }
        }
        else
        {
            // Any other conversion case falls through to this plain copy.
            memmove(buf, scratch + start, len);
        }
        return 1;
    }

    /// <summary>
    /// Decodes the next row into scratch with the decoder picked by field 32. It then applies
    /// photometric fixes from field 60: 0 inverts every bit, and 2 reverses each 3-byte pixel
    /// through SwapRedBlue. Returns 1 on success, or the decoder's status.
    /// </summary>
    internal static int TifDecodeRow(CTifDil* dil, tagFileStruct* fs, byte* scratch)
    {
        int result = 1;
        switch (*(uint*)((byte*)fs + 32))
        {
        case 1u:
        {
            // Planar data (field 132 equal to 2) is gathered from three separate strips. The
            // result is then 1 only when field 60 is 2, and 0 otherwise.
            if (*(int*)((byte*)fs + 132) == 2)
            {
                TifReadPlanarRow(dil, fs, scratch);
                return (*(int*)((byte*)fs + 60) == 2) ? result : 0;
            }
            uint size = *(uint*)((byte*)fs + 144);
            // A short read sets error 2 in the handler and returns 3.
            if (_lread(*(int*)((byte*)fs + 4), scratch, size) != size)
            {
                *(int*)((byte*)dil + 4) = 2;
                return 3;
            }
            uint photometric = *(uint*)((byte*)fs + 60);
            if (photometric == 0u)
            {
                uint* words = (uint*)scratch;
                // Inverts in 4-byte words, rounding the row size up. For example, 10 bytes take 3
                // words and touch 12 bytes, which the spare bytes in the scratch row allow.
                for (uint count = (size + 3) >> 2; count != 0; count--)
                {
                    *words = ~*words;
                    words++;
                }
            }
            else if (photometric == 2u)
            {
                SwapRedBlue(scratch, (int)size, *(int*)((byte*)fs + 128) * *(int*)((byte*)fs + 28));
            }
            break;
        }
        case 2u:
        {
            // Before each row, this decoder drops the bits left over from a partly used byte, so
            // every row begins on a byte boundary of the input. Example: 11 pending bits leave 3
            // extra; the buffer at 192 is shifted left by 3 and the count at 196 becomes 8.
            int bitPos = *(int*)((byte*)fs + 196);
            int extra = bitPos % 8;
            if (extra != 0)
            {
                *(int*)((byte*)fs + 192) <<= extra;
                *(int*)((byte*)fs + 196) = bitPos - extra;
            }
            // The photometric value 1 is rewritten to 0 in the state itself, so the change holds
            // for later rows. The next two cases do the same.
            if (*(int*)((byte*)fs + 60) == 1)
            {
                *(int*)((byte*)fs + 60) = 0;
            }
            result = unCCITTG3(fs, scratch, *(int*)((byte*)fs + 20));
            break;
        }
        case 3u:
            if (*(int*)((byte*)fs + 60) == 1)
            {
                *(int*)((byte*)fs + 60) = 0;
            }
            return unCCITTG3(fs, scratch, *(int*)((byte*)fs + 20));
        case 4u:
            if (*(int*)((byte*)fs + 60) == 1)
            {
                *(int*)((byte*)fs + 60) = 0;
            }
            return unCCITT2D(fs, scratch, *(int*)((byte*)fs + 20));
        case 5u:
        {
            // LZW rows get the same photometric fixes as uncompressed rows. Then, when field 168
            // is 2, each byte has the byte one pixel earlier added back to it.
            result = LZWDecodeRow(fs, scratch, (tagLZWCONTEXT*)*(int*)((byte*)fs + 184));
            uint photometric = *(uint*)((byte*)fs + 60);
            if (photometric == 0u)
            {
                uint* words = (uint*)scratch;
                for (int count = (int)((uint)(*(int*)((byte*)fs + 144) + 3) >> 2); count != 0; count--)
                {
                    *words = ~*words;
                    words++;
                }
            }
            else if (photometric == 2u)
            {
                SwapRedBlue(scratch, *(int*)((byte*)fs + 144), *(int*)((byte*)fs + 128) * *(int*)((byte*)fs + 28));
            }
            if (*(int*)((byte*)fs + 168) != 2)
            {
                break;
            }
            // The first pixel has no predecessor and is left as is. For 24-bit rows the
            // predecessor is 3 bytes back, so the bytes 10,20,30,5,5,5 become 10,20,30,15,25,35;
            // otherwise it is the previous byte. Sums wrap modulo 256.
            byte* sample = scratch + 1;
            int count2 = *(int*)((byte*)fs + 144) - 1;
            if (*(int*)((byte*)fs + 128) * *(int*)((byte*)fs + 28) == 24)
            {
                sample += 2;
                count2 -= 2;
                while (count2 != 0)
                {
                    count2--;
                    *sample = (byte)(sample[-3] + *sample);
                    sample++;
                }
                break;
            }
            while (count2 != 0)
            {
                count2--;
                *sample = (byte)(sample[-1] + *sample);
                sample++;
            }
            break;
        }
        case 32773u:
            // PackBits output gets only the 24-bit swap here, because unPackBits already inverts
            // for photometric 0.
            result = unPackBits(fs, scratch, *(int*)((byte*)fs + 144));
            if (1 == result && *(int*)((byte*)fs + 60) == 2)
            {
                SwapRedBlue(scratch, *(int*)((byte*)fs + 144), *(int*)((byte*)fs + 128) * *(int*)((byte*)fs + 28));
            }
            break;
        }
        return result;
    }

    /// <summary>
    /// Writes the color table of a DIB whose header is at lpbi. The table starts at byte 40, and
    /// each entry holds blue, green, red and a spare byte. The color count at header offset 32
    /// selects the case. colors = 2 &lt;&lt; (bits - 1), which is 16 for 4 bits. Always returns 0.
    /// </summary>
    internal static int TifBuildPalette(tagBITMAPINFO* lpbi, tagFileStruct* fs)
    {
        ushort colors = (ushort)(2u << (*(int*)((byte*)fs + 28) - 1));
        switch ((uint)(*(int*)((byte*)lpbi + 32)))
        {
        // Two colors: entry 0 is all zero, and entry 1 has its three color bytes set to 255.
        case 2u:
            *(int*)((byte*)lpbi + 40) = 0;
            *(int*)((byte*)lpbi + 44) = 16777215;
            break;
        case 16u:
        {
            uint hMap = *(uint*)((byte*)fs + 112);
            // A stored color map is used only with photometric 3. It holds colors int values for
            // red, then green, then blue, and each is divided by 256 to keep the high byte of a
            // 16-bit component. entry starts at the green byte, so entry[1] is red and entry[-1]
            // is blue.
            if (hMap != 0u && *(int*)((byte*)fs + 60) == 3)
            {
                int* map = (int*)GlobalLock((void*)hMap);
                int count = colors;
                if (0 < count)
                {
                    int* blue = map + count * 2;
                    byte* entry = (byte*)lpbi + 41;
                    int* green = map + count;
                    for (int index = 0; index < count; index++)
                    {
                        entry[1] = (byte)(map[index] / 256);
                        entry[0] = (byte)(*green / 256);
                        entry[-1] = (byte)(*blue / 256);
                        green++;
                        entry += 4;
                        blue++;
                    }
                }
                GlobalUnlock((void*)hMap);
                break;
            }
            // Without a map, entries 15 down to 0 get the gray level level × 16 in all three color
            // bytes, so entry 15 is 240. gray starts 4 bytes past the last entry's green byte
            // because it is decremented before each write.
            int level = 16;
            byte* gray = (byte*)lpbi + 105;
            do
            {
                level--;
                gray -= 4;
                byte value = (byte)(level << 4);
                gray[-1] = value;
                gray[0] = value;
                gray[1] = value;
            }
            while (level != 0);
            break;
        }
        case 256u:
        {
            // The 256-color map is used whenever it is present, without the photometric check of
            // the 16-color case. The channels are 1024 bytes (256 ints) apart, so red is 2048
            // bytes and green 1024 bytes before the blue pointer.
            uint hMap = *(uint*)((byte*)fs + 112);
            if (hMap != 0u)
            {
                int* blue = (int*)((byte*)GlobalLock((void*)hMap) + 2048);
                byte* entry = (byte*)lpbi + 41;
                for (uint count = 256u; count > 0u; count--)
                {
                    entry[1] = (byte)(*(int*)((byte*)blue - 2048) / 256);
                    entry[0] = (byte)(*(int*)((byte*)blue - 1024) / 256);
                    entry[-1] = (byte)(*blue / 256);
                    entry += 4;
                    blue++;
                }
                GlobalUnlock((void*)hMap);
                break;
            }
            // The default is a linear gray ramp, with entry n getting level n.
            int level = 256;
            byte* gray = (byte*)lpbi + 1065;
            do
            {
                level--;
                gray -= 4;
                byte value = (byte)level;
                gray[-1] = value;
                gray[0] = value;
                gray[1] = value;
            }
            while (level != 0);
            break;
        }
        }
        return 0;
    }

    /// <summary>
    /// Returns the file position of strip: the strip's offset plus the offset at field 8. Planar
    /// images have three times as many strips, one set per color plane. With several strips the
    /// offsets come from the array at 44; an index past the end falls back to the first entry, and
    /// a missing array returns 0 without adding field 8. With one strip the offset is the single
    /// value at field 40.
    /// </summary>
    internal static int TifStripOffset(uint strip, tagFileStruct* fs)
    {
        uint stripsPerPlane = *(uint*)((byte*)fs + 36);
        uint strips = (stripsPerPlane > 1u) ? stripsPerPlane : 1u;
        uint total = strips;
        if (*(int*)((byte*)fs + 132) == 2)
        {
            total = strips * 3u;
        }
        int offset;
        if (total > 1u)
        {
            uint hOffsets = *(uint*)((byte*)fs + 44);
            if (hOffsets == 0u)
            {
                return 0;
            }
            int* offsets = (int*)GlobalLock((void*)hOffsets);
            offset = (strip < total) ? offsets[strip] : *offsets;
            GlobalUnlock((void*)*(int*)((byte*)fs + 44));
        }
        else
        {
            offset = *(int*)((byte*)fs + 40);
        }
        return *(int*)((byte*)fs + 8) + offset;
    }

    /// <summary>
    /// Reverses each 3-byte pixel by exchanging bytes 0 and 2, but only for 24 bits per pixel and a
    /// positive length. The group count rounds up: nLen 7 gives 3 groups and touches bytes 6 to 8,
    /// so the buffer must extend past nLen.
    /// </summary>
    internal static void SwapRedBlue(byte* lpBuf, int nLen, int nBits)
    {
        if (nBits != 24 || nLen <= 0)
        {
            return;
        }
        uint count = (uint)(nLen - 1) / 3u + 1;
        do
        {
            byte first = *lpBuf;
            *lpBuf = lpBuf[2];
            lpBuf[2] = first;
            lpBuf = lpBuf + 3;
            count--;
        }
        while (count > 0);
    }

    /// <summary>
    /// Builds one interleaved row from planar data. It reads the current row from three plane
    /// strips, where plane p is strip + p × stripsPerPlane, and weaves them together. The file
    /// position is saved and restored so that sequential row reads are not disturbed. Returns 1, or
    /// 6 with error 3 when the work buffer cannot be allocated.
    /// </summary>
    internal static int TifReadPlanarRow(CTifDil* dil, tagFileStruct* fs, byte* lpBuf)
    {
        int strip = (int)(*(uint*)((byte*)fs + 176) / *(uint*)((byte*)fs + 48));
        byte* planes = (byte*)GlobalLock(GlobalAlloc(8258u, *(uint*)((byte*)fs + 144)));
        if (planes == null)
        {
            *(int*)((byte*)dil + 4) = 3;
            return 6;
        }
        // Field 144 is the interleaved row size, so one plane is a third of it.
        int planeSize = (int)(*(uint*)((byte*)fs + 144) / 3u);
        int rowInStrip = (int)(*(uint*)((byte*)fs + 176) % *(uint*)((byte*)fs + 48));
        int savedPos = _llseek(*(int*)((byte*)fs + 4), 0, 1);
        int offset = TifStripOffset((uint)strip, fs);
        // Each plane row starts at its strip offset plus rowInStrip times field 20.
        _llseek(*(int*)((byte*)fs + 4), *(int*)((byte*)fs + 20) * rowInStrip + offset, 0);
        _lread(*(int*)((byte*)fs + 4), planes, (uint)planeSize);
        offset = TifStripOffset((uint)(*(int*)((byte*)fs + 36) + strip), fs);
        _llseek(*(int*)((byte*)fs + 4), *(int*)((byte*)fs + 20) * rowInStrip + offset, 0);
        _lread(*(int*)((byte*)fs + 4), planes + planeSize, (uint)planeSize);
        offset = TifStripOffset((uint)(*(int*)((byte*)fs + 36) * 2 + strip), fs);
        _llseek(*(int*)((byte*)fs + 4), *(int*)((byte*)fs + 20) * rowInStrip + offset, 0);
        _lread(*(int*)((byte*)fs + 4), planes + planeSize * 2, (uint)planeSize);
        _llseek(*(int*)((byte*)fs + 4), savedPos, 0);
        byte* src = planes;
        // The first plane is written to byte 2 of each pixel and the last plane to byte 0, so the
        // planes are stored in reverse order within each 3-byte pixel.
        int channel = 3;
        do
        {
            channel--;
            byte* dst = lpBuf + channel;
            for (int count = planeSize; count != 0; count--)
            {
                *dst = *src;
                src++;
                dst += 3;
            }
        }
        while (channel != 0);
        GlobalUnlock(GlobalHandle(planes));
        GlobalFree(GlobalHandle(planes));
        return 1;
    }

    /// <summary>
    /// Decodes PackBits data into buf until count bytes are produced. Input comes through a staging
    /// buffer inside the file state at offset 216, whose size is at 212 and read position at 208.
    /// The buffer is refilled from the file when no more than 2 × count unread bytes remain. A
    /// negative control byte n repeats the next byte 1 - n times, and a non-negative n copies the
    /// next n + 1 bytes.
    /// </summary>
    internal static int unPackBits(tagFileStruct* fs, byte* buf, int count)
    {
        int bufferSize = *(int*)((byte*)fs + 212);
        int remaining = bufferSize - *(int*)((byte*)fs + 208);
        // The unread tail is slid to the start of the buffer and the rest is refilled from the
        // file, so a row's input does not straddle a refill. On the first call after
        // TifSeekRowLocked nothing remains, so the whole buffer is read.
        if (remaining <= count << 1)
        {
            *(int*)((byte*)fs + 208) = remaining;
            if (remaining > 0)
            {
                memmove((byte*)fs + 216, (byte*)fs + (bufferSize - remaining) + 216, (uint)remaining);
            }
            int filled = *(int*)((byte*)fs + 208);
            _lread(*(int*)((byte*)fs + 4), (byte*)fs + filled + 216, (uint)(*(int*)((byte*)fs + 212) - filled));
            *(int*)((byte*)fs + 208) = 0;
        }
        byte* src = (byte*)fs + *(int*)((byte*)fs + 208) + 216;
        byte* srcEnd = (byte*)fs + bufferSize + 216;
        byte* end = buf + count;
        // mask is 255 when photometric (field 60) is 0, and 0 otherwise, so every output byte is
        // inverted for photometric 0.
        int invert = -1;
        if (*(int*)((byte*)fs + 60) != 0)
        {
            invert = ~invert;
        }
        byte mask = (byte)invert;
        do
        {
            int control = (sbyte)*src;
            src++;
            if (control < 0)
            {
                // Example: control -2 (0xFE) followed by 0x41 writes 0x41 ^ mask three times and
                // takes 3 from count: 2 here and 1 at the loop end.
                count = control + count;
                byte value = (byte)(((src < srcEnd) ? *src : (byte)0) ^ mask);
                src++;
                do
                {
                    // Writes beyond end are dropped, so a run that overshoots the row does not
                    // overflow buf; the overshoot shows up as a negative count.
                    if (buf < end)
                    {
                        *buf = value;
                        buf++;
                    }
                    control++;
                }
                while (control <= 0);
            }
            else
            {
                // A literal run of control + 1 bytes: control is taken here and 1 more at the loop
                // end.
                count -= control;
                do
                {
                    if (buf < end && src < srcEnd)
                    {
                        *buf = (byte)(*src ^ mask);
                        buf++;
                    }
                    src++;
                    control--;
                }
                while (control >= 0);
            }
            count--;
        }
        while (count > 0 && src < srcEnd);
        // The number of bytes consumed becomes the new read position, so the next row continues
        // from there.
        int used = (int)(src - (byte*)fs - 216);
        *(int*)((byte*)fs + 208) = used;
        // Returns 0 if the read ran past the buffer or the row was not filled, 10 if a run
        // overshot the row, and 1 when the row came out exactly.
        if (used > *(int*)((byte*)fs + 212) || count > 0)
        {
            return 0;
        }
        return (count < 0) ? 10 : 1;
    }

    /// <summary>
    /// Accepts data whose first two bytes match two fixed values. fHand is not read.
    /// </summary>
    internal static int BmpVerify(CBmpDil* dil, byte* lpVerfBuf, int fHand)
    {
        return (*lpVerfBuf == 66 && lpVerfBuf[1] == 77) ? 1 : 0;
    }

    internal static int BmpSetExt(CBmpDil* dil, void* hFile, byte* ext)
    {
        return 1;
    }

    /// <summary>
    /// The BMP handler state keeps a buffer at field 0 and the file handle at field 4, and it
    /// treats only positive handles as open. This closes the file and frees both the buffer and the
    /// state block.
    /// </summary>
    internal static int BmpClose(CBmpDil* dil, void* hFile)
    {
        tagBmpFileStruct* bs = (tagBmpFileStruct*)GlobalLock(hFile);
        if (bs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int file = *(int*)((byte*)bs + 4);
        if (file > 0)
        {
            _lclose(file);
        }
        uint buffer = *(uint*)bs;
        if (buffer != 0)
        {
            GlobalFree((void*)buffer);
        }
        GlobalUnlock(hFile);
        GlobalFree(hFile);
        return 1;
    }

    internal static int BmpGetHandle(CBmpDil* dil, void* hFile, void** lpHand)
    {
        tagBmpFileStruct* bs = (tagBmpFileStruct*)GlobalLock(hFile);
        if (bs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        *(int*)lpHand = *(int*)bs;
        GlobalUnlock(hFile);
        return 1;
    }

    /// <summary>
    /// Closes the file if the handle is positive and stores -1, which the positive test then skips.
    /// </summary>
    internal static int BmpCloseFile(CBmpDil* dil, void* hFile)
    {
        tagBmpFileStruct* bs = (tagBmpFileStruct*)GlobalLock(hFile);
        if (bs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int file = *(int*)((byte*)bs + 4);
        if (file > 0)
        {
            _lclose(file);
            *(int*)((byte*)bs + 4) = -1;
        }
        GlobalUnlock(hFile);
        return 1;
    }

    /// <summary>
    /// Returns the next byte from a 1024-byte read buffer at offset 38 of the BMP state, or -1 at
    /// the end of data or on a read error. Field 1064 is the read position and 1068 the number of
    /// valid bytes. A position of 1024 or more triggers a refill, so the position must start there.
    /// After a short final read, the position reaches the valid count first, and every later call
    /// returns -1 without reading again.
    /// </summary>
    internal static int wgetc(tagBmpFileStruct* fs)
    {
        if (*(int*)((byte*)fs + 1064) >= 1024)
        {
            uint read = _lread(*(int*)((byte*)fs + 4), (byte*)fs + 38, 1024u);
            *(int*)((byte*)fs + 1068) = (int)read;
            // _lread reports failure as uint.MaxValue. The count is stored before this test, so
            // field 1068 then holds -1.
            if (read == uint.MaxValue)
            {
                return -1;
            }
            *(int*)((byte*)fs + 1064) = 0;
        }
        int position = *(int*)((byte*)fs + 1064);
        if (position >= *(int*)((byte*)fs + 1068))
        {
            return -1;
        }
        byte value = *((byte*)fs + position + 38);
        *(int*)((byte*)fs + 1064) = position + 1;
        return value;
    }

    /// <summary>
    /// Decodes one row of 4-bit run-length data into lpBuf. A pair (count, value) with count &gt; 0
    /// repeats the two nibbles of value alternately. Count 0 is an escape: value 0 or 1 ends the
    /// row and 2 skips two offset bytes, all returning 1; a larger value starts an absolute run of
    /// that many pixels. Pixels past the width at field 8 are dropped. Output is ORed, so lpBuf
    /// must be zeroed. Returns 0 when the input runs out.
    /// </summary>
    internal static int ReadRLE4Row(tagBmpFileStruct* fs, byte* lpBuf)
    {
        byte* dst = lpBuf;
        int pixel = 0;
        int width = *(int*)((byte*)fs + 8);
        sbyte dstShift = 4;
        while (true)
        {
            int count = wgetc(fs);
            int value = wgetc(fs);
            if (count < 0 || value < 0)
            {
                return 0;
            }
            uint bits = (uint)value;
            if (count != 0)
            {
                sbyte srcShift = 4;
                do
                {
                    count--;
                    // dst moves to the next byte before every even pixel except the first, which
                    // keeps two pixels per byte.
                    if (pixel != 0 && pixel % 2 == 0)
                    {
                        dst++;
                    }
                    if (pixel < width)
                    {
                        *dst = (byte)((((value >> srcShift) & 15) << dstShift) | *dst);
                    }
                    // dstShift alternates between the high and low nibble of the output byte,
                    // independently of the source nibble.
                    dstShift = (sbyte)((dstShift == 0) ? 4 : 0);
                    srcShift = (sbyte)((srcShift == 0) ? 4 : 0);
                    pixel++;
                }
                while (count != 0);
                continue;
            }
            if (value == 0 || value == 1)
            {
                return 1;
            }
            if (value == 2)
            {
                // The two bytes after escape 2 are consumed, but their offsets are not applied.
                wgetc(fs);
                wgetc(fs);
                return 1;
            }
            int left = value;
            // Absolute runs are padded to an even byte count. value pixels use (value + 1) / 2
            // bytes, and one pad byte follows when that number is odd; for example, 5 pixels take
            // 3 bytes plus 1 pad byte.
            bool pad = (value + 1) / 2 % 2 != 0;
            sbyte shift = 4;
            do
            {
                left--;
                // A new source byte is read for every high-nibble pixel, which is every second
                // pixel.
                if (shift != 0)
                {
                    bits = (uint)wgetc(fs);
                }
                if (pixel != 0 && pixel % 2 == 0)
                {
                    dst++;
                }
                if (pixel < width)
                {
                    *dst = (byte)((((bits >> shift) & 15) << dstShift) | *dst);
                }
                dstShift = (sbyte)((dstShift == 0) ? 4 : 0);
                shift = (sbyte)((shift == 0) ? 4 : 0);
                pixel++;
            }
            while (left != 0);
            if (pad)
            {
                wgetc(fs);
            }
        }
    }

    /// <summary>
    /// The PCX handler entries follow the same lock and error conventions as the other handlers.
    /// PcxInit has nothing to set up.
    /// </summary>
    internal static int PcxInit(CPcxDil* dil)
    {
        return 1;
    }

    /// <summary>
    /// Accepts data whose first byte is 10 and third byte is 1, or whose first four bytes read as
    /// the int 987654321.
    /// </summary>
    internal static int PcxVerify(CPcxDil* dil, byte* lpVerfBuf, int fHand)
    {
        if ((*(sbyte*)lpVerfBuf != 10 || lpVerfBuf[2] != 1) && *(int*)lpVerfBuf != 987654321)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Returns the page stored at field 36.
    /// </summary>
    internal static int PcxGetPage(CPcxDil* dil, void* hFile, int* page)
    {
        tagPcxFileStruct* ps = (tagPcxFileStruct*)GlobalLock(hFile);
        if (ps == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        *page = *(int*)((byte*)ps + 36);
        GlobalUnlock(hFile);
        return 1;
    }

    internal static int PcxSetExt(CPcxDil* dil, void* hFile, byte* ext)
    {
        return 1;
    }

    /// <summary>
    /// Closes a positive file handle, frees the buffer at 0 and the palette at 20, then frees the
    /// state block. The palette is held as a locked pointer, so its handle is recovered with
    /// GlobalHandle for both the unlock and the free.
    /// </summary>
    internal static int PcxClose(CPcxDil* dil, void* hFile)
    {
        tagPcxFileStruct* ps = (tagPcxFileStruct*)GlobalLock(hFile);
        if (ps == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int file = *(int*)((byte*)ps + 4);
        if (file > 0)
        {
            _lclose(file);
        }
        uint buffer = *(uint*)ps;
        if (buffer != 0)
        {
            GlobalFree((void*)buffer);
        }
        uint palette = *(uint*)((byte*)ps + 20);
        if (palette != 0)
        {
            GlobalUnlock(GlobalHandle((void*)palette));
            GlobalFree(GlobalHandle((void*)(*(int*)((byte*)ps + 20))));
        }
        GlobalUnlock(hFile);
        GlobalFree(hFile);
        return 1;
    }

    internal static int PcxGetHandle(CPcxDil* dil, void* hFile, void** lpHand)
    {
        tagPcxFileStruct* ps = (tagPcxFileStruct*)GlobalLock(hFile);
        if (ps == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        *(int*)lpHand = *(int*)ps;
        GlobalUnlock(hFile);
        return 1;
    }

    /// <summary>
    /// Closes only the file and stores -1; the buffers stay with the state until PcxClose.
    /// </summary>
    internal static int PcxCloseFile(CPcxDil* dil, void* hFile)
    {
        tagPcxFileStruct* ps = (tagPcxFileStruct*)GlobalLock(hFile);
        if (ps == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int file = *(int*)((byte*)ps + 4);
        if (file > 0)
        {
            _lclose(file);
            *(int*)((byte*)ps + 4) = -1;
        }
        GlobalUnlock(hFile);
        return 1;
    }

    /// <summary>
    /// Reads one run from the 512-byte PCX read buffer at offset 184, whose read position is at 176
    /// and byte count at 180. A byte with both top bits set gives a run length in its low 6 bits,
    /// and the next byte is the value; any other byte is a single value. Example: 0xC5 then 0x7F
    /// yields 5 copies of 0x7F. Returns the length, or -1 on a read error.
    /// </summary>
    internal static int PcxReadRun(tagPcxFileStruct* fs, byte* pbyt)
    {
        uint position = *(uint*)((byte*)fs + 176);
        byte value;
        // On a refill the first byte is returned at once and the position is set to 1.
        if (position >= 512)
        {
            uint read = _lread(*(int*)((byte*)fs + 4), (byte*)fs + 184, 512u);
            *(int*)((byte*)fs + 180) = (int)read;
            if (read == uint.MaxValue)
            {
                return -1;
            }
            *(int*)((byte*)fs + 176) = 1;
            value = *((byte*)fs + 184);
        }
        else
        {
            value = *((byte*)fs + (int)position + 184);
            *(int*)((byte*)fs + 176) = (int)(position + 1);
        }
        int runLength = 1;
        if ((value & 0xC0) == 192)
        {
            // A run byte can be the last one in the buffer, so reading its value byte may need a
            // refill of its own.
            runLength = value & 0x3F;
            position = *(uint*)((byte*)fs + 176);
            if (position >= 512)
            {
                uint read = _lread(*(int*)((byte*)fs + 4), (byte*)fs + 184, 512u);
                *(int*)((byte*)fs + 180) = (int)read;
                if (read == uint.MaxValue)
                {
                    return -1;
                }
                *(int*)((byte*)fs + 176) = 1;
                value = *((byte*)fs + 184);
            }
            else
            {
                value = *((byte*)fs + (int)position + 184);
                *(int*)((byte*)fs + 176) = (int)(position + 1);
            }
        }
        *pbyt = value;
        return runLength;
    }

    /// <summary>
    /// Frees a scaling context: first the work buffer at 32, which is held as a locked pointer and
    /// freed through GlobalHandle, then the context block itself. Always returns 0.
    /// </summary>
    internal static int EndDIBScale(void* hScale)
    {
        tagScaleInfo* scale = (tagScaleInfo*)GlobalLock(hScale);
        uint buffer = *(uint*)((byte*)scale + 32);
        if (buffer != 0)
        {
            GlobalUnlock(GlobalHandle((void*)buffer));
            GlobalFree(GlobalHandle((void*)(*(int*)((byte*)scale + 32))));
        }
        GlobalUnlock(hScale);
        GlobalFree(hScale);
        return 0;
    }

    /// <summary>
    /// Scales one 1-bit row by running the op table at offset 40 of the scale info. Each output bit
    /// reads one op byte and its operands, then tests source bits, and the bit is set only when all
    /// tested bits are set. There are (width + 7) / 8 output bytes for the width at field 12, and
    /// the table needs 8 ops per output byte, padding bits included. An unknown op sets nothing and
    /// advances nothing.
    /// </summary>
    internal static int ScaleRowAnd(byte* hpInBuf, byte* hpOutBuf, tagScaleInfo* lpScale)
    {
        byte* code = (byte*)lpScale + 40;
        uint outIndex = 0u;
        // (width + 7) & -8 is positive for any width of at least 1. For example, width 10 gives
        // 16, which means 2 output bytes.
        if (0u < (uint)((*(int*)((byte*)lpScale + 12) + 7) & -8))
        {
            do
            {
                byte bits = 0;
                for (uint bit = 8u; bit > 0u; bit--)
                {
                    // bits shifts left before each op, so the first op fills the most significant
                    // bit.
                    bits = (byte)(bits << 1);
                    int op = *code;
                    code++;
                    op--;
                    switch (op)
                    {
                    // Op 1 tests a mask in the current byte without advancing.
                    case 0:
                    {
                        byte mask = *code;
                        code++;
                        if ((byte)(*hpInBuf & mask) == mask)
                        {
                            bits++;
                        }
                        break;
                    }
                    // Op 2 tests a mask and then moves to the next byte.
                    case 1:
                    {
                        byte mask = *code;
                        code++;
                        if ((byte)(*hpInBuf & mask) == mask)
                        {
                            bits++;
                        }
                        hpInBuf++;
                        break;
                    }
                    // Op 3 handles bits that straddle two bytes: the first mask and, if it
                    // matches, a second mask in the next byte must both hold. Two mask bytes are
                    // consumed either way, so the table stays aligned. hpInBuf moves one byte.
                    case 2:
                    {
                        byte mask = *code;
                        code++;
                        if ((byte)(*hpInBuf & mask) == mask)
                        {
                            mask = *code;
                            code++;
                            if ((byte)(hpInBuf[1] & mask) == mask)
                            {
                                bits++;
                            }
                        }
                        else
                        {
                            code++;
                        }
                        hpInBuf++;
                        break;
                    }
                    // Op 4 requires the masked current byte and the whole next byte to be set,
                    // then advances two bytes.
                    case 3:
                    {
                        byte mask = *code;
                        code++;
                        if ((byte)(*hpInBuf & mask) == mask && hpInBuf[1] == 255)
                        {
                            bits++;
                        }
                        hpInBuf += 2;
                        break;
                    }
                    // Op 5 reads a mask, a span and a last mask, and tests the current byte and
                    // the byte at span + 1. hpInBuf advances span + 1. The third operand is
                    // skipped when the first test fails.
                    case 4:
                    {
                        byte mask = *code;
                        code++;
                        int span = *code;
                        code++;
                        if ((byte)(*hpInBuf & mask) == mask)
                        {
                            mask = *code;
                            code++;
                            if ((byte)(bits & 1) == 0 && (byte)(hpInBuf[span + 1] & mask) == mask)
                            {
                                bits++;
                            }
                        }
                        else
                        {
                            code++;
                        }
                        hpInBuf += span + 1;
                        break;
                    }
                    // Op 6 reads a mask and a span, and tests the current byte under the mask plus
                    // the next span bytes, which must all be 255. hpInBuf advances span.
                    case 5:
                    {
                        byte mask = *code;
                        code++;
                        int span = *code;
                        code++;
                        if ((byte)(*hpInBuf & mask) == mask)
                        {
                            bool allSet = true;
                            for (int index = 1; index <= span; index++)
                            {
                                if (hpInBuf[index] != 255)
                                {
                                    allSet = false;
                                    break;
                                }
                            }
                            if (allSet)
                            {
                                bits++;
                            }
                        }
                        hpInBuf += span;
                        break;
                    }
                    }
                }
                *hpOutBuf = bits;
                hpOutBuf++;
                outIndex++;
            }
            while (outIndex < (uint)(*(int*)((byte*)lpScale + 12) + 7) >> 3);
        }
        return 0;
    }

    /// <summary>
    /// OR variant of ScaleRowAnd that uses the same op table: an output bit is set when any tested
    /// source bit is set.
    /// </summary>
    internal static int ScaleRowOr(byte* hpInBuf, byte* hpOutBuf, tagScaleInfo* lpScale)
    {
        byte* code = (byte*)lpScale + 40;
        uint outIndex = 0u;
        if (0u < (uint)((*(int*)((byte*)lpScale + 12) + 7) & -8))
        {
            do
            {
                byte bits = 0;
                for (uint bit = 8u; bit > 0u; bit--)
                {
                    bits = (byte)(bits << 1);
                    int op = *code;
                    code++;
                    op--;
                    switch (op)
                    {
                    case 0:
                    {
                        byte mask = *code;
                        code++;
                        if ((byte)(*hpInBuf & mask) != 0)
                        {
                            bits++;
                        }
                        break;
                    }
                    case 1:
                    {
                        byte mask = *code;
                        code++;
                        if ((byte)(*hpInBuf & mask) != 0)
                        {
                            bits++;
                        }
                        hpInBuf++;
                        break;
                    }
                    case 2:
                    {
                        byte mask = *code;
                        code++;
                        // If the first byte already sets the bit, the second mask is skipped but
                        // still consumed, which keeps the table aligned.
                        if ((byte)(*hpInBuf & mask) == 0)
                        {
                            mask = *code;
                            code++;
                            if ((byte)(hpInBuf[1] & mask) != 0)
                            {
                                bits++;
                            }
                        }
                        else
                        {
                            code++;
                            bits++;
                        }
                        hpInBuf++;
                        break;
                    }
                    case 3:
                    {
                        byte mask = *code;
                        code++;
                        if ((byte)(*hpInBuf & mask) == 0)
                        {
                            if (hpInBuf[1] != 0)
                            {
                                bits++;
                            }
                        }
                        else
                        {
                            bits++;
                        }
                        hpInBuf += 2;
                        break;
                    }
                    case 4:
                    {
                        byte mask = *code;
                        code++;
                        int span = *code;
                        code++;
                        // In this variant, op 5 also sets the bit if any whole byte between the
                        // two ends is nonzero.
                        if ((byte)(*hpInBuf & mask) == 0)
                        {
                            for (int index = 1; index <= span; index++)
                            {
                                if (hpInBuf[index] != 0)
                                {
                                    bits++;
                                    break;
                                }
                            }
                            mask = *code;
                            code++;
                            // The bits & 1 test prevents a second increment of a bit already set,
                            // which would carry into the neighbouring output bit.
                            if ((byte)(bits & 1) == 0 && (byte)(hpInBuf[span + 1] & mask) != 0)
                            {
                                bits++;
                            }
                        }
                        else
                        {
                            code++;
                            bits++;
                        }
                        hpInBuf += span + 1;
                        break;
                    }
                    case 5:
                    {
                        byte mask = *code;
                        code++;
                        int span = *code;
                        code++;
                        if ((byte)(*hpInBuf & mask) == 0)
                        {
                            for (int index = 1; index <= span; index++)
                            {
                                if (hpInBuf[index] != 0)
                                {
                                    bits++;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            bits++;
                        }
                        hpInBuf += span;
                        break;
                    }
                    }
                }
                *hpOutBuf = bits;
                hpOutBuf++;
                outIndex++;
            }
            while (outIndex < (uint)(*(int*)((byte*)lpScale + 12) + 7) >> 3);
        }
        return 0;
    }

    /// <summary>
    /// Copies the pixels inside lpRect, inclusive on all sides, out of a DIB with 1, 4, 8 or 24
    /// bits per pixel into a tightly sized destination with its own 4-byte aligned stride. Row 0 is
    /// at hpSrcBuf, and later rows lie at lower addresses in both buffers, so the pointers move
    /// down one stride per row. Other bit depths copy nothing. Always returns 0.
    /// </summary>
    internal static int ExtractDIB(tagBITMAPINFOHEADER* lpbiSrc, byte* hpSrcBuf, byte* hpDstBuf, tagRECT* lpRect)
    {
        ushort bitCount = *(ushort*)((byte*)lpbiSrc + 14);
        // Strides are rounded up to 4 bytes. For example, width 10 at 4 bits is 40 bits, which are
        // stored in 8 bytes.
        int srcStride = (*(int*)((byte*)lpbiSrc + 4) * bitCount + 31) / 32 << 2;
        int right = *(int*)((byte*)lpRect + 8);
        int left = *(int*)lpRect;
        int width = right - left + 1;
        int dstStride = (bitCount * width + 31) / 32 << 2;
        int top = *(int*)((byte*)lpRect + 4);
        hpSrcBuf = hpSrcBuf - top * srcStride;
        int rows = *(int*)((byte*)lpRect + 12) - top + 1;
        switch (bitCount)
        {
        case 1:
        {
            hpSrcBuf = hpSrcBuf + left / 8;
            // When the left edge is not byte aligned, each destination byte combines the tail of
            // one source byte with the head of the next. Example for left 3: byte = src[0] << 3 |
            // src[1] >> 5.
            int shift = left % 8;
            if (shift != 0)
            {
                int backShift = 8 - shift;
                // lastByte is the index of the last destination byte written. The loop is
                // inclusive and reads one source byte beyond it.
                int lastByte = width / 8 + ((right % 8 + shift > 7) ? 1 : 0);
                for (; rows != 0; rows--)
                {
                    byte* src = hpSrcBuf;
                    for (int index = 0; index <= lastByte; index++)
                    {
                        hpDstBuf[index] = (byte)((byte)(*src << shift) | (src[1] >> backShift));
                        src++;
                    }
                    hpDstBuf = hpDstBuf - dstStride;
                    hpSrcBuf = hpSrcBuf - srcStride;
                }
            }
            else
            {
                int byteCount = width / 8 + ((width % 8 == 0) ? 0 : 1);
                for (; rows != 0; rows--)
                {
                    memmove(hpDstBuf, hpSrcBuf, (uint)byteCount);
                    hpDstBuf = hpDstBuf - dstStride;
                    hpSrcBuf = hpSrcBuf - srcStride;
                }
            }
            break;
        }
        case 4:
        {
            hpSrcBuf = hpSrcBuf + left / 2;
            // An odd left edge starts in the middle of a byte, so each destination byte takes the
            // low nibble of one source byte and the high nibble of the next.
            int odd = left & 1;
            if (odd != 0)
            {
                int byteCount = (right & 1) + (odd + (right - left + 1) / 2);
                for (; rows != 0; rows--)
                {
                    byte* src = hpSrcBuf;
                    for (int index = 0; index < byteCount; index++)
                    {
                        hpDstBuf[index] = (byte)((byte)(*src << 4) | (src[1] >> 4));
                        src++;
                    }
                    hpDstBuf = hpDstBuf - dstStride;
                    hpSrcBuf = hpSrcBuf - srcStride;
                }
            }
            else
            {
                int byteCount = (right - left + 1) / 2 + (right & 1);
                for (; rows != 0; rows--)
                {
                    memmove(hpDstBuf, hpSrcBuf, (uint)byteCount);
                    hpDstBuf = hpDstBuf - dstStride;
                    hpSrcBuf = hpSrcBuf - srcStride;
                }
            }
            break;
        }
        case 8:
        case 24:
        {
            int offset = left;
            int byteCount = width;
            // 24-bit pixels take 3 bytes, so both the start offset and the copy length triple.
            if (bitCount == 24)
            {
                offset *= 3;
                byteCount *= 3;
            }
            hpSrcBuf = hpSrcBuf + offset;
            for (; rows != 0; rows--)
            {
                memmove(hpDstBuf, hpSrcBuf, (uint)byteCount);
                hpDstBuf = hpDstBuf - dstStride;
                hpSrcBuf = hpSrcBuf - srcStride;
            }
            break;
        }
        }
        return 0;
    }

    /// <summary>
    /// Resets an LZW context. It clears the bit buffer (16), the bit count (20) and the pending
    /// output (40), restores the code size at 28 from the initial size at 24, and sets fields 8 and
    /// 12 to 1 &lt;&lt; (size - 1) and one more. Field 52 becomes twice field 8, and field 68 one
    /// less than that. Example for initial size 9: 256, 257, 512 and 511. A null context is
    /// ignored.
    /// </summary>
    internal static int LZWResetContext(tagLZWCONTEXT* lpLZW)
    {
        if (lpLZW != null)
        {
            *(int*)((byte*)lpLZW + 16) = 0;
            *(int*)((byte*)lpLZW + 20) = 0;
            *(int*)((byte*)lpLZW + 40) = 0;
            int codeSize = *(int*)((byte*)lpLZW + 24);
            *(int*)((byte*)lpLZW + 28) = codeSize;
            int clearCode = 1 << (codeSize - 1);
            *(int*)((byte*)lpLZW + 8) = clearCode;
            *(int*)((byte*)lpLZW + 12) = clearCode + 1;
            int nextLimit = clearCode * 2;
            *(int*)((byte*)lpLZW + 52) = nextLimit;
            *(int*)((byte*)lpLZW + 68) = nextLimit - 1;
            *(int*)((byte*)lpLZW + 60) = 0;
            *(int*)((byte*)lpLZW + 56) = 0;
        }
        return 0;
    }

    /// <summary>
    /// The context lives in a locked global block, so it is unlocked and freed through
    /// GlobalHandle. A null context is allowed.
    /// </summary>
    internal static int LZWCloseContext(tagLZWCONTEXT* lpLZW)
    {
        if (lpLZW != null)
        {
            GlobalUnlock(GlobalHandle(lpLZW));
            GlobalFree(GlobalHandle(lpLZW));
        }
        return 0;
    }

    /// <summary>
    /// Expands an LZW code into bytes, copies up to nMax of them into lpOutBuf and returns the
    /// count copied. The string is built backward from offset 4171 by following the prefix table
    /// (ints at 8268) and writing suffix bytes (from 4172) until a code at or below rootMax
    /// remains. With bFlag set the code comes from field 56, and the start shifts back one so the
    /// string's first byte can be appended at 4171; otherwise the code comes from field 44. Field
    /// 40 records how many bytes did not fit.
    /// </summary>
    internal static int LZWWriteString(tagLZWCONTEXT* pLZW, byte* lpOutBuf, int nMax, int bFlag)
    {
        byte* dst = (byte*)pLZW - bFlag + 4171;
        int code = (bFlag != 0) ? *(int*)((byte*)pLZW + 56) : *(int*)((byte*)pLZW + 44);
        int current = code;
        int rootMax = (1 << (*(int*)((byte*)pLZW + 24) - 1)) - 1;
        // Example with bFlag 0: code 300, whose prefix is 65 and suffix 66, writes 66 at 4171 and
        // 65 at 4170, giving a 2-byte string.
        if (code > rootMax)
        {
            byte* limit = (byte*)pLZW + 76;
            do
            {
                // The walk stops at offset 76, so a long chain cannot write below the stack area.
                if (dst < limit)
                {
                    break;
                }
                int prefix = *(int*)((byte*)pLZW + current * 4 + 8268);
                // A valid chain always moves to a smaller code. A prefix that is not smaller means
                // the table is corrupt, so 0 is returned instead of looping.
                if (current <= prefix)
                {
                    return 0;
                }
                *dst = *((byte*)pLZW + current + 4172);
                dst--;
                current = prefix;
            }
            while (current > rootMax);
        }
        byte first = (byte)current;
        *dst = first;
        if (bFlag != 0)
        {
            *((byte*)pLZW + 4171) = first;
        }
        int length = (int)((byte*)pLZW + 4172 - dst);
        int copied = (nMax < length) ? nMax : length;
        memmove(lpOutBuf, dst, (uint)copied);
        *(int*)((byte*)pLZW + 40) = (nMax >= length) ? 0 : length - nMax;
        return copied;
    }

    /// <summary>
    /// Returns the next code from a bit stream read most significant bit first. If field 60 flags a
    /// pushed-back code, that code (field 44) is returned again and the flag is cleared. Otherwise
    /// the top codeSize bits of the 32-bit buffer at 16 are taken, and the bit count at 20 is
    /// reduced by codeSize.
    /// </summary>
    internal static uint LZWGetCodeMSB(tagLZWCONTEXT* pLZW, void* lpData)
    {
        if (*(int*)((byte*)pLZW + 60) != 0)
        {
            *(int*)((byte*)pLZW + 60) = 0;
            return *(uint*)((byte*)pLZW + 44);
        }
        uint codeSize = *(uint*)((byte*)pLZW + 28);
        uint buffer = *(uint*)((byte*)pLZW + 16);
        uint code = buffer >> (32 - (int)codeSize);
        *(int*)((byte*)pLZW + 20) -= (int)codeSize;
        // When the count goes negative, the code was short of bits. A new 32-bit word is read and
        // its bytes reversed (0x11223344 becomes 0x44332211) so the first stream byte is most
        // significant, and its top bits complete the code. Example: 5 bits left with size 9 give a
        // count of -4; the word's top 4 bits fill the code, and the buffer keeps the remaining 28.
        if (*(int*)((byte*)pLZW + 20) < 0)
        {
            uint raw = wgetu(lpData);
            uint rotated = raw << 8 | raw >> 24;
            uint swapped = ((rotated << 16 | rotated >> 16) & 4278255360u) | (rotated & 16711935u);
            int bitsLeft = *(int*)((byte*)pLZW + 20);
            *(int*)((byte*)pLZW + 16) = (int)swapped << -bitsLeft;
            int available = bitsLeft + 32;
            *(int*)((byte*)pLZW + 20) = available;
            code |= swapped >> available;
        }
        else
        {
            *(int*)((byte*)pLZW + 16) = (int)buffer << (int)codeSize;
        }
        return code;
    }

    /// <summary>
    /// Counterpart for bit streams read least significant bit first: codes come from the low end of
    /// the buffer and are masked with field 68. When fewer than codeSize bits remain, the new word
    /// supplies the high part. Example: 3 bits left with size 9 take 3 bits from the buffer and 6
    /// from the word; the word is kept shifted right by 6, with 26 bits valid.
    /// </summary>
    internal static uint LZWGetCodeLSB(tagLZWCONTEXT* pLZW, void* lpData)
    {
        if (*(int*)((byte*)pLZW + 60) != 0)
        {
            *(int*)((byte*)pLZW + 60) = 0;
            return *(uint*)((byte*)pLZW + 44);
        }
        int bits = *(int*)((byte*)pLZW + 20);
        int codeSize = *(int*)((byte*)pLZW + 28);
        int code;
        if (bits >= codeSize)
        {
            uint buffer = *(uint*)((byte*)pLZW + 16);
            code = *(int*)((byte*)pLZW + 68) & (int)buffer;
            *(int*)((byte*)pLZW + 16) = (int)(buffer >> codeSize);
            *(int*)((byte*)pLZW + 20) = bits - codeSize;
        }
        else
        {
            // The new word is used as read, without the byte reversal of the MSB version.
            uint raw = wgetu(lpData);
            bits = *(int*)((byte*)pLZW + 20);
            code = ((int)raw << bits | *(int*)((byte*)pLZW + 16)) & *(int*)((byte*)pLZW + 68);
            codeSize = *(int*)((byte*)pLZW + 28);
            *(int*)((byte*)pLZW + 16) = (int)(raw >> (codeSize - bits));
            *(int*)((byte*)pLZW + 20) = bits - codeSize + 32;
        }
        return (uint)code;
    }

    /// <summary>
    /// Fills a directory structure with starting values before its entries are read, so fields
    /// without a matching entry keep these values. Most fields get 1 or 0; fields 8 and 12 get 100,
    /// fields 76 and 84 get 300, fields 108, 128 and 136 get 2, the 16-bit field at 60 gets 1 and
    /// field 36 gets -1. Returns 1.
    /// </summary>
    internal static int TifSetDefaults(tagTiffStruct* ImageData)
    {
        *(int*)((byte*)ImageData + 4) = 1;
        *(int*)((byte*)ImageData + 8) = 100;
        *(int*)((byte*)ImageData + 12) = 100;
        *(int*)((byte*)ImageData + 16) = 1;
        *(int*)((byte*)ImageData + 20) = 1;
        *(int*)((byte*)ImageData + 24) = 1;
        *(int*)((byte*)ImageData + 36) = -1;
        *(int*)((byte*)ImageData + 48) = 0;
        *(int*)((byte*)ImageData + 52) = 0;
        *(int*)((byte*)ImageData + 56) = 1;
        *(short*)((byte*)ImageData + 60) = 1;
        *(int*)((byte*)ImageData + 72) = 1;
        *(int*)((byte*)ImageData + 76) = 300;
        *(int*)((byte*)ImageData + 80) = 1;
        *(int*)((byte*)ImageData + 84) = 300;
        *(int*)((byte*)ImageData + 88) = 1;
        *(int*)((byte*)ImageData + 112) = 1;
        *(int*)((byte*)ImageData + 116) = 1;
        *(int*)((byte*)ImageData + 120) = 1;
        *(int*)((byte*)ImageData + 92) = 0;
        *(int*)((byte*)ImageData + 96) = 0;
        *(int*)((byte*)ImageData + 128) = 2;
        *(int*)((byte*)ImageData + 108) = 2;
        *(int*)((byte*)ImageData + 132) = 1;
        *(int*)((byte*)ImageData + 136) = 2;
        *(int*)((byte*)ImageData + 140) = 0;
        *(int*)((byte*)ImageData + 148) = 0;
        *(int*)((byte*)ImageData + 152) = 0;
        *(int*)((byte*)ImageData + 100) = 0;
        return 1;
    }

    /// <summary>
    /// Reads the 12-byte directory entry at *offset into ds and advances *offset by 12. For byte
    /// order 19789, each field is byte-reversed in place: tag and type as 16-bit values, count as
    /// 32-bit, and the value slot as 16-bit when the type is 3 with a count of 1, or as 32-bit
    /// otherwise. A short read sets error 2 and returns 3, leaving the offset unchanged.
    /// </summary>
    internal static int TifReadDirEntry(CTifDil* dil, int fHand, int* offset, tagDirStruct* ds, int order)
    {
        _llseek(fHand, *offset, 0);
        if (_lread(fHand, ds, 12u) != 12u)
        {
            *(int*)((byte*)dil + 4) = 2;
            return 3;
        }
        if (order == 19789)
        {
            ushort tag = *(ushort*)ds;
            *(ushort*)ds = (ushort)((ushort)(tag << 8) | (tag >> 8));
            ushort type = *(ushort*)((byte*)ds + 2);
            short swappedType = (short)((ushort)(type << 8) | (type >> 8));
            *(short*)((byte*)ds + 2) = swappedType;
            uint count = *(uint*)((byte*)ds + 4);
            // This expression reverses the four bytes; for example, 0x11223344 becomes 0x44332211.
            uint swappedCount = ((count & 0xFF0000u) | count >> 16) >> 8 | ((count << 16) | (count & 0xFF00u)) << 8;
            *(uint*)((byte*)ds + 4) = swappedCount;
            // A single type-3 value sits in the first two bytes of the slot, so only those two
            // bytes are swapped; a 32-bit reversal would move the value to the other half.
            if (swappedType == 3 && swappedCount == 1u)
            {
                ushort shortValue = *(ushort*)((byte*)ds + 8);
                *(ushort*)((byte*)ds + 8) = (ushort)((ushort)(shortValue << 8) | (shortValue >> 8));
            }
            else
            {
                uint value = *(uint*)((byte*)ds + 8);
                *(uint*)((byte*)ds + 8) = ((value & 0xFF0000u) | value >> 16) >> 8 | ((value << 16) | (value & 0xFF00u)) << 8;
            }
        }
        *offset = *offset + 12;
        return 1;
    }

    /// <summary>
    /// Reads num array elements from offset into a new global block and returns the block's handle
    /// unlocked, or null on failure. size 4 reads 4-byte values; other sizes read 2-byte values,
    /// and size 3 then widens them to 4 bytes. The file position is restored after a successful
    /// read.
    /// </summary>
    internal static void* TifReadArray(int fHand, int offset, uint num, int order, int size)
    {
        // A num above uint.MaxValue >> 2 would overflow num << 2, so it is rejected.
        if (num > (uint.MaxValue >> 2))
        {
            return null;
        }
        uint allocSize = num << 2;
        uint readSize;
        if (size == 4)
        {
            readSize = allocSize;
        }
        else
        {
            readSize = allocSize >> 1;
        }
        void* handle = GlobalAlloc(8258u, allocSize);
        if (handle == null)
        {
            return null;
        }
        sbyte* buffer = (sbyte*)GlobalLock(handle);
        int savedPos = _llseek(fHand, 0, 1);
        _llseek(fHand, offset, 0);
        if (_lread(fHand, buffer, readSize) != readSize)
        {
            GlobalUnlock(handle);
            GlobalFree(handle);
            return null;
        }
        _llseek(fHand, savedPos, 0);
        // Byte reversal happens before widening, while the values still have their on-disk width.
        if (order == 19789)
        {
            if (size == 4)
            {
                SwapLongs(buffer, num);
            }
            else
            {
                SwapShorts(buffer, num);
            }
        }
        if (size == 3)
        {
            ExpandShortsToLongs((uint*)buffer, num);
        }
        GlobalUnlock(handle);
        return handle;
    }

    /// <summary>
    /// Widens elements 16-bit values at the start of the buffer to 32-bit values in place. It works
    /// from the end backward, so no short is overwritten before it is read. With 2 elements, the
    /// short at bytes 2-3 moves to bytes 4-7 first, then the short at bytes 0-1 moves to bytes 0-3.
    /// </summary>
    internal static void ExpandShortsToLongs(uint* lptr, uint elements)
    {
        ushort* src = (ushort*)((byte*)lptr + elements * 2u);
        uint* dst = (uint*)((byte*)lptr + elements * 4u);
        while (elements != 0u)
        {
            elements--;
            src--;
            dst--;
            *dst = *src;
        }
    }

    /// <summary>
    /// Reverses the two bytes of each of count 16-bit values in place.
    /// </summary>
    internal static void SwapShorts(void* buf, uint count)
    {
        ushort* value = (ushort*)buf;
        while (count != 0u)
        {
            count--;
            ushort current = *value;
            *value = (ushort)((ushort)(current << 8) | (current >> 8));
            value++;
        }
    }

    /// <summary>
    /// Reverses the four bytes of each of count 32-bit values in place, using the same expression
    /// as TifReadDirEntry.
    /// </summary>
    internal static void SwapLongs(void* buf, uint count)
    {
        uint* value = (uint*)buf;
        while (count != 0u)
        {
            count--;
            uint current = *value;
            *value = ((current & 0xFF0000u) | current >> 16) >> 8 | ((current << 16) | (current & 0xFF00u)) << 8;
            value++;
        }
    }

    /// <summary>
    /// Stores nPix in the two ints just past the PackBits staging buffer, whose size is at field
    /// 212, and clears field 204. TifSeekRowLocked calls it on every seek.
    /// </summary>
    internal static void initBBuf(tagFileStruct* fs, int nPix)
    {
        int* bits = (int*)((byte*)fs + *(int*)((byte*)fs + 212) + 216);
        bits[1] = nPix;
        *bits = nPix;
        *(int*)((byte*)fs + 204) = 0;
    }

    /// <summary>
    /// Decompressor teardown delegates to jpeg_destroy, which takes the leading part of the struct
    /// that both kinds of codec object share.
    /// </summary>
    internal static void jpeg_destroy_decompress(jpeg_decompress_struct* cinfo)
    {
        jpeg_destroy((jpeg_common_struct*)cinfo);
    }

    internal static void jpeg_abort_decompress(jpeg_decompress_struct* cinfo)
    {
        jpeg_abort((jpeg_common_struct*)cinfo);
    }

    /// <summary>
    /// Sets field 36 of the source manager, whose pointer is at cinfo offset 24, to 1 when decoding
    /// starts.
    /// </summary>
    internal static void SourceInit(jpeg_decompress_struct* cinfo)
    {
        my_source_mgr* src = *(my_source_mgr**)((byte*)cinfo + 24);
        *(int*)((byte*)src + 36) = 1;
    }

    /// <summary>
    /// Skips num_bytes of input. Whole buffers are discarded and refilled until the remainder fits
    /// in the bytes left (field 4), and then the read pointer at field 0 advances. Example:
    /// skipping 5000 with 1000 buffered and a 4096-byte refill leaves 96 bytes. Zero or negative
    /// counts do nothing. Each refill must make data available, or the loop never ends.
    /// </summary>
    internal static void SourceSkip(jpeg_decompress_struct* cinfo, int num_bytes)
    {
        my_source_mgr* src = *(my_source_mgr**)((byte*)cinfo + 24);
        if (num_bytes <= 0)
        {
            return;
        }
        while (num_bytes > *(int*)((byte*)src + 4))
        {
            num_bytes -= *(int*)((byte*)src + 4);
            SourceFillBuffer(cinfo);
        }
        *(int*)src += num_bytes;
        *(int*)((byte*)src + 4) -= num_bytes;
    }

    internal static void SourceTerm(jpeg_decompress_struct* cinfo)
    {
    }

    /// <summary>
    /// Integer division rounded up; for example, 10 and 8 give 2. value must be non-negative and
    /// divisor positive.
    /// </summary>
    internal static int jdiv_round_up(int value, int divisor)
    {
        int result = (value + divisor - 1) / divisor;
        return result;
    }

    /// <summary>
    /// Rounds value up to a multiple of divisor; for example, 10 and 8 give 16.
    /// </summary>
    internal static int jround_up(int value, int divisor)
    {
        value += divisor - 1;
        int result = value - value % divisor;
        return result;
    }

    /// <summary>
    /// Copies num_rows rows of num_cols bytes between two arrays of row pointers, starting at the
    /// given row indexes. The pointers are read as 4-byte ints. memcpy requires that the rows do
    /// not overlap; copying one row onto a different row of the same array, as the upsamplers do,
    /// meets that requirement.
    /// </summary>
    internal static void jcopy_sample_rows(byte** input_array, int source_row, byte** output_array, int dest_row, int num_rows, uint num_cols)
    {
        input_array = (byte**)((byte*)input_array + source_row * 4);
        output_array = (byte**)((byte*)output_array + dest_row * 4);
        for (int row = num_rows; row > 0; row--)
        {
            byte* src = (byte*)*(int*)input_array;
            input_array = (byte**)((byte*)input_array + 4);
            byte* dst = (byte*)*(int*)output_array;
            output_array = (byte**)((byte*)output_array + 4);
            memcpy(dst, src, num_cols);
        }
    }

    /// <summary>
    /// Each block is 128 bytes, so num_blocks × 128 bytes are copied.
    /// </summary>
    internal static void jcopy_block_row(JBLOCK* input_row, JBLOCK* output_row, uint num_blocks)
    {
        memcpy(output_row, input_row, num_blocks * 128u);
    }

    internal static void jzero_far(void* target, uint bytestozero)
    {
        memset(target, 0, bytestozero);
    }

    /// <summary>
    /// Clears the counter at field 148 and prepares the first row group through CoefStartIMCURow.
    /// </summary>
    internal static void CoefStartInputPass(jpeg_decompress_struct* cinfo)
    {
        *(int*)((byte*)cinfo + 148) = 0;
        CoefStartIMCURow(cinfo);
    }

    /// <summary>
    /// When coefficient controller field 16 is nonzero, picks its output routine. The smoothing
    /// variant is used if cinfo field 80 is set and CoefSmoothingOk approves; otherwise the plain
    /// one is used. The counter at field 156 restarts at 0 on every pass.
    /// </summary>
    internal static void CoefStartOutputPass(jpeg_decompress_struct* cinfo)
    {
        my_coef_controller_c* coef = *(my_coef_controller_c**)((byte*)cinfo + 428);
        if (*(int*)((byte*)coef + 16) != 0)
        {
            if (*(int*)((byte*)cinfo + 80) != 0 && CoefSmoothingOk(cinfo) != 0)
            {
                *(int*)((byte*)coef + 12) = CoefDecompressSmoothData;
            }
            else
            {
                *(int*)((byte*)coef + 12) = CoefDecompressData;
            }
        }
        *(int*)((byte*)cinfo + 156) = 0;
    }

    /// <summary>
    /// Returns 0 on every call.
    /// </summary>
    internal static int CoefNoConsume(jpeg_decompress_struct* cinfo)
    {
        int result = 0;
        return result;
    }

    /// <summary>
    /// Copies cinfo fields 312 and 116 into the upsampler's fields 92 and 96 at the start of each
    /// pass.
    /// </summary>
    internal static void UpsampleStartPass(jpeg_decompress_struct* cinfo)
    {
        my_upsampler* upsample = *(my_upsampler**)((byte*)cinfo + 452);
        *(int*)((byte*)upsample + 92) = *(int*)((byte*)cinfo + 312);
        *(int*)((byte*)upsample + 96) = *(int*)((byte*)cinfo + 116);
    }

    /// <summary>
    /// Full-size components need no work, so the output row array is simply the input array.
    /// </summary>
    internal static void UpsampleFullsize(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data, byte*** output_data_ptr)
    {
        *(int*)output_data_ptr = (int)input_data;
    }

    /// <summary>
    /// Sets the output row array to null, so the component yields no rows.
    /// </summary>
    internal static void UpsampleNoop(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data, byte*** output_data_ptr)
    {
        *(int*)output_data_ptr = 0;
    }

    /// <summary>
    /// Replicates each sample hExpand times across and each row vExpand times down. The factors for
    /// the component, whose index is at compptr offset 4, are read from byte tables at 140 and 150
    /// of the upsampler. Example with h 3 and v 2: sample 7 becomes 7,7,7 and the row is copied to
    /// the next row. Whole groups are written, so rows can be filled up to hExpand - 1 bytes past
    /// the width at cinfo 112.
    /// </summary>
    internal static void UpsampleInteger(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data, byte*** output_data_ptr)
    {
        my_upsampler* upsample = *(my_upsampler**)((byte*)cinfo + 452);
        byte** output_data = (byte**)*(int*)output_data_ptr;
        int hExpand = *((byte*)upsample + 140 + *(int*)((byte*)compptr + 4));
        int vExpand = *((byte*)upsample + 150 + *(int*)((byte*)compptr + 4));
        int inRow = 0;
        for (int outRow = 0; outRow < *(int*)((byte*)cinfo + 312); outRow += vExpand)
        {
            byte* src = (byte*)*(int*)((byte*)input_data + inRow * 4);
            byte* dst = (byte*)*(int*)((byte*)output_data + outRow * 4);
            byte* end = dst + *(int*)((byte*)cinfo + 112);
            while (dst < end)
            {
                byte value = *src;
                src++;
                for (int count = hExpand; count > 0; count--)
                {
                    *dst = value;
                    dst++;
                }
            }
            // The extra rows are copies of the first, made once it is complete.
            if (vExpand > 1)
            {
                jcopy_sample_rows(output_data, outRow, output_data, outRow + 1, vExpand - 1, (uint)(*(int*)((byte*)cinfo + 112)));
            }
            inRow++;
        }
    }

    /// <summary>
    /// Doubles every sample across, so 5, 9 becomes 5, 5, 9, 9, for each of the rows counted at
    /// cinfo 312.
    /// </summary>
    internal static void UpsampleH2V1(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data, byte*** output_data_ptr)
    {
        byte** output_data = (byte**)*(int*)output_data_ptr;
        for (int row = 0; row < *(int*)((byte*)cinfo + 312); row++)
        {
            byte* src = (byte*)*(int*)((byte*)input_data + row * 4);
            byte* dst = (byte*)*(int*)((byte*)output_data + row * 4);
            byte* end = dst + *(int*)((byte*)cinfo + 112);
            while (dst < end)
            {
                byte value = *src;
                src++;
                *dst = value;
                dst++;
                *dst = value;
                dst++;
            }
        }
    }

    /// <summary>
    /// Doubles samples across and then copies each output row to the row below, using one input row
    /// for every two output rows.
    /// </summary>
    internal static void UpsampleH2V2(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data, byte*** output_data_ptr)
    {
        byte** output_data = (byte**)*(int*)output_data_ptr;
        int inRow = 0;
        for (int outRow = 0; outRow < *(int*)((byte*)cinfo + 312); outRow += 2)
        {
            byte* src = (byte*)*(int*)((byte*)input_data + inRow * 4);
            byte* dst = (byte*)*(int*)((byte*)output_data + outRow * 4);
            byte* end = dst + *(int*)((byte*)cinfo + 112);
            while (dst < end)
            {
                byte value = *src;
                src++;
                *dst = value;
                dst++;
                *dst = value;
                dst++;
            }
            jcopy_sample_rows(output_data, outRow, output_data, outRow + 1, 1, (uint)(*(int*)((byte*)cinfo + 112)));
            inRow++;
        }
    }

    /// <summary>
    /// Doubles the width with a triangle filter: each output sample is 3/4 of its nearest input
    /// plus 1/4 of the next input outward, with rounding biases alternating between 1 and 2. The
    /// end samples are copied unchanged. Example: inputs 100, 200 give 100, 125, 175, 200. At least
    /// 2 input samples are needed, because the width at compptr 40 minus 2 is cast to uint.
    /// </summary>
    internal static void UpsampleH2V1Fancy(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data, byte*** output_data_ptr)
    {
        byte** output_data = (byte**)*(int*)output_data_ptr;
        for (int row = 0; row < *(int*)((byte*)cinfo + 312); row++)
        {
            byte* src = (byte*)*(int*)((byte*)input_data + row * 4);
            byte* dst = (byte*)*(int*)((byte*)output_data + row * 4);
            int value = *src;
            src++;
            *dst = (byte)value;
            dst++;
            *dst = (byte)((value * 3 + *src + 2) >> 2);
            dst++;
            for (uint count = (uint)(*(int*)((byte*)compptr + 40) - 2); count > 0u; count--)
            {
                value = *src * 3;
                src++;
                *dst = (byte)((value + src[-2] + 1) >> 2);
                dst++;
                *dst = (byte)((value + *src + 2) >> 2);
                dst++;
            }
            value = *src;
            *dst = (byte)((value * 3 + src[-1] + 1) >> 2);
            dst++;
            *dst = (byte)value;
            dst++;
        }
    }

    /// <summary>
    /// Doubles width and height with the same 3:1 weighting in both directions. Each input row
    /// produces two output rows, the first blended with the row above and the second with the row
    /// below, so the input needs one context row on each side. thisSum is 3 × nearer row + farther
    /// row; outputs are (3 × thisSum + neighbouring sum + 8 or 7) / 16, and the edge columns use 4
    /// × thisSum. A flat area of 100 gives sums of 400 and outputs of 100.
    /// </summary>
    internal static void UpsampleH2V2Fancy(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data, byte*** output_data_ptr)
    {
        byte** output_data = (byte**)*(int*)output_data_ptr;
        int outRow = 0;
        int inRow = 0;
        while (outRow < *(int*)((byte*)cinfo + 312))
        {
            for (int pass = 0; pass < 2; pass++)
            {
                byte* src0 = (byte*)*(int*)((byte*)input_data + inRow * 4);
                byte* src1;
                if (pass == 0)
                {
                    src1 = (byte*)*(int*)((byte*)input_data + (inRow - 1) * 4);
                }
                else
                {
                    src1 = (byte*)*(int*)((byte*)input_data + (inRow + 1) * 4);
                }
                byte* dst = (byte*)*(int*)((byte*)output_data + outRow * 4);
                outRow++;
                int thisSum = *src0 * 3 + *src1;
                src1++;
                src0++;
                int nextSum = *src0 * 3 + *src1;
                src1++;
                src0++;
                *dst = (byte)((thisSum * 4 + 8) >> 4);
                dst++;
                *dst = (byte)((thisSum * 3 + nextSum + 7) >> 4);
                dst++;
                int lastSum = thisSum;
                thisSum = nextSum;
                for (uint count = (uint)(*(int*)((byte*)compptr + 40) - 2); count > 0u; count--)
                {
                    nextSum = *src0 * 3 + *src1;
                    src1++;
                    src0++;
                    *dst = (byte)((thisSum * 3 + lastSum + 8) >> 4);
                    dst++;
                    *dst = (byte)((thisSum * 3 + nextSum + 7) >> 4);
                    dst++;
                    lastSum = thisSum;
                    thisSum = nextSum;
                }
                *dst = (byte)((thisSum * 3 + lastSum + 8) >> 4);
                dst++;
                *dst = (byte)((thisSum * 4 + 7) >> 4);
                dst++;
            }
            inRow++;
        }
    }

    /// <summary>
    /// Fills row inx of the int table at cconvert offset 8 with fix × value for 256 consecutive
    /// values starting at startval. Example with startval -128 and fix 2: -256, -254, up to 254.
    /// </summary>
    internal static void BuildScaledTable(my_jetready_deconverter* cconvert, int inx, int startval, int fix)
    {
        int value = startval;
        int* entry = (int*)((byte*)*(int*)((byte*)cconvert + 8) + inx * 256 * 4);
        for (int index = 0; index <= 255; index++)
        {
            *entry = fix * value;
            value++;
            entry++;
        }
    }

    /// <summary>
    /// Grayscale output is the first component's rows copied unchanged.
    /// </summary>
    internal static void ConvertGrayscale(jpeg_decompress_struct* cinfo, byte*** input_buf, uint input_row, byte** output_buf, int num_rows)
    {
        jcopy_sample_rows((byte**)*(int*)input_buf, (int)input_row, output_buf, 0, num_rows, (uint)(*(int*)((byte*)cinfo + 112)));
    }

    internal static void ColorStartPass(jpeg_decompress_struct* cinfo)
    {
    }

    /// <summary>
    /// Resets field 36 of the merged upsampler and loads its field 44 from cinfo field 116.
    /// </summary>
    internal static void MergedStartPass(jpeg_decompress_struct* cinfo)
    {
        my_upsampler_a* upsample = *(my_upsampler_a**)((byte*)cinfo + 452);
        *(int*)((byte*)upsample + 36) = 0;
        *(int*)((byte*)upsample + 44) = *(int*)((byte*)cinfo + 116);
    }

    /// <summary>
    /// Counts colors for the first quantizer pass. Each 3-byte pixel indexes the histogram by
    /// component 0 &gt;&gt; 3, component 1 &gt;&gt; 2 and component 2 &gt;&gt; 3, a 32 × 64 × 32
    /// grid of 16-bit cells; for example, (200, 100, 50) lands in cell (25, 25, 6). Counts
    /// saturate: an increment that wraps to 0 is undone, so a full cell stays at 65535.
    /// </summary>
    internal static void HistogramPass(jpeg_decompress_struct* cinfo, byte** input_buf, byte** output_buf, int num_rows)
    {
        my_cquantizer_a* cquantize = *(my_cquantizer_a**)((byte*)cinfo + 460);
        hist1d** histogram = (hist1d**)*(int*)((byte*)cquantize + 24);
        uint width = (uint)(*(int*)((byte*)cinfo + 112));
        for (int row = 0; row < num_rows; row++)
        {
            byte* src = (byte*)*(int*)((byte*)input_buf + row * 4);
            for (uint col = width; col > 0u; col--)
            {
                ushort* cell = (ushort*)((byte*)*(int*)((byte*)histogram + (*src >> 3) * 4) + (src[1] >> 2) * 64 + (src[2] >> 3) * 2);
                *cell = (ushort)(*cell + 1);
                if (*cell == 0)
                {
                    *cell = (ushort)(*cell - 1);
                }
                src += 3;
            }
        }
    }

    /// <summary>
    /// Among boxes with nonzero volume (field 24), returns the one with the most colors (field 28),
    /// keeping the first on ties, or null if none qualifies. Boxes are 32 bytes apart.
    /// </summary>
    internal static box* FindBiggestColorPop(box* boxlist, int numboxes)
    {
        int maxCount = 0;
        box* which = null;
        box* current = boxlist;
        for (int index = 0; index < numboxes; index++)
        {
            if (*(int*)((byte*)current + 28) > maxCount && *(int*)((byte*)current + 24) > 0)
            {
                which = current;
                maxCount = *(int*)((byte*)current + 28);
            }
            current = (box*)((byte*)current + 32);
        }
        return which;
    }

    /// <summary>
    /// Returns the box with the largest volume, or null when every volume is 0.
    /// </summary>
    internal static box* FindBiggestVolume(box* boxlist, int numboxes)
    {
        int maxVolume = 0;
        box* which = null;
        box* current = boxlist;
        for (int index = 0; index < numboxes; index++)
        {
            if (*(int*)((byte*)current + 24) > maxVolume)
            {
                which = current;
                maxVolume = *(int*)((byte*)current + 24);
            }
            current = (box*)((byte*)current + 32);
        }
        return which;
    }

    /// <summary>
    /// Shrinks a box to the smallest bounds that still contain nonzero histogram cells by scanning
    /// each face inward: c0 low and high, then c1, then c2. It then recomputes the weighted volume
    /// at 24 and the count of occupied cells at 28. The bounds are stored at offsets 0 to 20 as c0
    /// min and max, c1 min and max, and c2 min and max.
    /// </summary>
    internal static void UpdateBox(jpeg_decompress_struct* cinfo, box* boxp)
    {
        my_cquantizer_a* cquantize = *(my_cquantizer_a**)((byte*)cinfo + 460);
        byte* histogram = (byte*)*(int*)((byte*)cquantize + 24);
        int c0min = *(int*)boxp;
        int c0max = *(int*)((byte*)boxp + 4);
        int c1min = *(int*)((byte*)boxp + 8);
        int c1max = *(int*)((byte*)boxp + 12);
        int c2min = *(int*)((byte*)boxp + 16);
        int c2max = *(int*)((byte*)boxp + 20);
        bool found;
        if (c0max > c0min)
        {
            found = false;
            for (int c0 = c0min; c0 <= c0max && !found; c0++)
            {
                for (int c1 = c1min; c1 <= c1max && !found; c1++)
                {
                    // Cells are 2 bytes and a c1 row of 32 cells takes 64 bytes, so this addresses
                    // cell (c0, c1, c2min).
                    ushort* cell = (ushort*)((byte*)*(int*)(histogram + c0 * 4) + c1 * 64 + c2min * 2);
                    for (int c2 = c2min; c2 <= c2max; c2++)
                    {
                        ushort value = *cell;
                        cell++;
                        if (value != 0)
                        {
                            c0min = c0;
                            *(int*)boxp = c0min;
                            found = true;
                            break;
                        }
                    }
                }
            }
        }
        if (c0max > c0min)
        {
            found = false;
            for (int c0 = c0max; c0 >= c0min && !found; c0--)
            {
                for (int c1 = c1min; c1 <= c1max && !found; c1++)
                {
                    ushort* cell = (ushort*)((byte*)*(int*)(histogram + c0 * 4) + c1 * 64 + c2min * 2);
                    for (int c2 = c2min; c2 <= c2max; c2++)
                    {
                        ushort value = *cell;
                        cell++;
                        if (value != 0)
                        {
                            c0max = c0;
                            *(int*)((byte*)boxp + 4) = c0max;
                            found = true;
                            break;
                        }
                    }
                }
            }
        }
        if (c1max > c1min)
        {
            found = false;
            for (int c1 = c1min; c1 <= c1max && !found; c1++)
            {
                for (int c0 = c0min; c0 <= c0max && !found; c0++)
                {
                    ushort* cell = (ushort*)((byte*)*(int*)(histogram + c0 * 4) + c1 * 64 + c2min * 2);
                    for (int c2 = c2min; c2 <= c2max; c2++)
                    {
                        ushort value = *cell;
                        cell++;
                        if (value != 0)
                        {
                            c1min = c1;
                            *(int*)((byte*)boxp + 8) = c1min;
                            found = true;
                            break;
                        }
                    }
                }
            }
        }
        if (c1max > c1min)
        {
            found = false;
            for (int c1 = c1max; c1 >= c1min && !found; c1--)
            {
                for (int c0 = c0min; c0 <= c0max && !found; c0++)
                {
                    ushort* cell = (ushort*)((byte*)*(int*)(histogram + c0 * 4) + c1 * 64 + c2min * 2);
                    for (int c2 = c2min; c2 <= c2max; c2++)
                    {
                        ushort value = *cell;
                        cell++;
                        if (value != 0)
                        {
                            c1max = c1;
                            *(int*)((byte*)boxp + 12) = c1max;
                            found = true;
                            break;
                        }
                    }
                }
            }
        }
        if (c2max > c2min)
        {
            found = false;
            for (int c2 = c2min; c2 <= c2max && !found; c2++)
            {
                for (int c0 = c0min; c0 <= c0max && !found; c0++)
                {
                    ushort* cell = (ushort*)((byte*)*(int*)(histogram + c0 * 4) + c1min * 64 + c2 * 2);
                    for (int c1 = c1min; c1 <= c1max; c1++)
                    {
                        if (*cell != 0)
                        {
                            c2min = c2;
                            *(int*)((byte*)boxp + 16) = c2min;
                            found = true;
                            break;
                        }
                        // When scanning along c1 for a fixed c2, each step moves 32 cells, one c1
                        // row.
                        cell += 32;
                    }
                }
            }
        }
        if (c2max > c2min)
        {
            found = false;
            for (int c2 = c2max; c2 >= c2min && !found; c2--)
            {
                for (int c0 = c0min; c0 <= c0max && !found; c0++)
                {
                    ushort* cell = (ushort*)((byte*)*(int*)(histogram + c0 * 4) + c1min * 64 + c2 * 2);
                    for (int c1 = c1min; c1 <= c1max; c1++)
                    {
                        if (*cell != 0)
                        {
                            c2max = c2;
                            *(int*)((byte*)boxp + 20) = c2max;
                            found = true;
                            break;
                        }
                        cell += 32;
                    }
                }
            }
        }
        // Ranges are scaled to 8-bit units (c0 and c2 cells span 8 values, c1 cells span 4) and
        // weighted 2, 3 and 1 before squaring. Example with ranges 2, 4 and 1: 32² + 48² + 8² =
        // 3392.
        int dist0 = (c0max - c0min << 3) * 2;
        int dist1 = (c1max - c1min << 2) * 3;
        int dist2 = c2max - c2min << 3;
        *(int*)((byte*)boxp + 24) = dist0 * dist0 + dist1 * dist1 + dist2 * dist2;
        int colorCount = 0;
        for (int c0 = c0min; c0 <= c0max; c0++)
        {
            for (int c1 = c1min; c1 <= c1max; c1++)
            {
                ushort* cell = (ushort*)((byte*)*(int*)(histogram + c0 * 4) + c1 * 64 + c2min * 2);
                for (int c2 = c2min; c2 <= c2max; c2++)
                {
                    if (*cell != 0)
                    {
                        colorCount++;
                    }
                    cell++;
                }
            }
        }
        *(int*)((byte*)boxp + 28) = colorCount;
    }

    /// <summary>
    /// Splits boxes until desired_colors boxes exist or none can be split, and returns the box
    /// count. While the count is at most half the target, the most populated box is split; after
    /// that, the box with the largest volume. Each new box goes at index numboxes, so boxlist must
    /// have room for desired_colors boxes.
    /// </summary>
    internal static int MedianCut(jpeg_decompress_struct* cinfo, box* boxlist, int numboxes, int desired_colors)
    {
        while (numboxes < desired_colors)
        {
            box* source;
            if (numboxes * 2 <= desired_colors)
            {
                source = FindBiggestColorPop(boxlist, numboxes);
            }
            else
            {
                source = FindBiggestVolume(boxlist, numboxes);
            }
            if (source == null)
            {
                break;
            }
            box* added = (box*)((byte*)boxlist + numboxes * 32);
            *(int*)((byte*)added + 4) = *(int*)((byte*)source + 4);
            *(int*)((byte*)added + 12) = *(int*)((byte*)source + 12);
            *(int*)((byte*)added + 20) = *(int*)((byte*)source + 20);
            *(int*)added = *(int*)source;
            *(int*)((byte*)added + 8) = *(int*)((byte*)source + 8);
            *(int*)((byte*)added + 16) = *(int*)((byte*)source + 16);
            // The split axis is the one with the largest weighted range, weighted as in UpdateBox.
            // Axis 1 wins any tie, and axis 0 wins a tie with axis 2.
            int range0 = (*(int*)((byte*)source + 4) - *(int*)source << 3) * 2;
            int range1 = (*(int*)((byte*)source + 12) - *(int*)((byte*)source + 8) << 2) * 3;
            int range2 = *(int*)((byte*)source + 20) - *(int*)((byte*)source + 16) << 3;
            int maxRange = range1;
            int axis = 1;
            if (range0 > maxRange)
            {
                maxRange = range0;
                axis = 0;
            }
            if (range2 > maxRange)
            {
                axis = 2;
            }
            switch (axis)
            {
            case 0:
            {
                // The source keeps the lower half and the new box takes the upper half. For
                // example, c0 from 4 to 11 splits at 7 into 4..7 and 8..11.
                int split = (*(int*)((byte*)source + 4) + *(int*)source) / 2;
                *(int*)((byte*)source + 4) = split;
                *(int*)added = split + 1;
                break;
            }
            case 1:
            {
                int split = (*(int*)((byte*)source + 12) + *(int*)((byte*)source + 8)) / 2;
                *(int*)((byte*)source + 12) = split;
                *(int*)((byte*)added + 8) = split + 1;
                break;
            }
            case 2:
            {
                int split = (*(int*)((byte*)source + 20) + *(int*)((byte*)source + 16)) / 2;
                *(int*)((byte*)source + 20) = split;
                *(int*)((byte*)added + 16) = split + 1;
                break;
            }
            }
            UpdateBox(cinfo, source);
            UpdateBox(cinfo, added);
            numboxes++;
        }
        int result = numboxes;
        return result;
    }

    /// <summary>
    /// Maps pixels to colormap indexes, using the histogram as an inverse color map. Each cell
    /// holds index + 1, so 0 means the cell is not yet filled, and FillInverseCmap is called for it
    /// on first use. The cell addressing matches HistogramPass.
    /// </summary>
    internal static void MapPixels(jpeg_decompress_struct* cinfo, byte** input_buf, byte** output_buf, int num_rows)
    {
        my_cquantizer_a* cquantize = *(my_cquantizer_a**)((byte*)cinfo + 460);
        hist1d** histogram = (hist1d**)*(int*)((byte*)cquantize + 24);
        uint width = (uint)(*(int*)((byte*)cinfo + 112));
        for (int row = 0; row < num_rows; row++)
        {
            byte* src = (byte*)*(int*)((byte*)input_buf + row * 4);
            byte* dst = (byte*)*(int*)((byte*)output_buf + row * 4);
            for (uint col = width; col > 0u; col--)
            {
                int c0 = *src >> 3;
                src++;
                int c1 = *src >> 2;
                src++;
                int c2 = *src >> 3;
                src++;
                ushort* cell = (ushort*)((byte*)*(int*)((byte*)histogram + c0 * 4) + c1 * 64 + c2 * 2);
                if (*cell == 0)
                {
                    FillInverseCmap(cinfo, c0, c1, c2);
                }
                *dst = (byte)(*cell - 1);
                dst++;
            }
        }
    }

    /// <summary>
    /// Ends the counting pass. It publishes the colormap from quantizer field 16 into cinfo field
    /// 136, selects colors up to the count at field 20, and sets field 28 to 1.
    /// </summary>
    internal static void QuantFinishPass1(jpeg_decompress_struct* cinfo)
    {
        my_cquantizer_a* cquantize = *(my_cquantizer_a**)((byte*)cinfo + 460);
        *(int*)((byte*)cinfo + 136) = *(int*)((byte*)cquantize + 16);
        SelectColors(cinfo, *(int*)((byte*)cquantize + 20));
        *(int*)((byte*)cquantize + 28) = 1;
    }

    internal static void QuantFinishPass2(jpeg_decompress_struct* cinfo)
    {
    }

    internal static void QuantNewColorMap(jpeg_decompress_struct* cinfo)
    {
        my_cquantizer_a* cquantize = *(my_cquantizer_a**)((byte*)cinfo + 460);
        *(int*)((byte*)cquantize + 28) = 1;
    }

    /// <summary>
    /// Output level for step j of maxj, rounded; for example, j 1 of 4 gives (255 + 2) / 4 = 64.
    /// </summary>
    internal static int OutputValue(jpeg_decompress_struct* cinfo, int ci, int j, int maxj)
    {
        int result = (j * 255 + maxj / 2) / maxj;
        return result;
    }

    /// <summary>
    /// Largest input that still maps to step j, the midpoint between outputs j and j + 1. For
    /// example, j 1 of 4 gives (765 + 4) / 8 = 96, halfway between 64 and 128.
    /// </summary>
    internal static int LargestInputValue(jpeg_decompress_struct* cinfo, int ci, int j, int maxj)
    {
        int result = ((j * 2 + 1) * 255 + maxj) / (maxj * 2);
        return result;
    }

    /// <summary>
    /// Gives each component a dither table built for its color count (quantizer field 32 + 4i) and
    /// stores it at field 52 + 4i. A component whose count matches an earlier component's count
    /// reuses that component's table.
    /// </summary>
    internal static void CreateOrderedDitherTables(jpeg_decompress_struct* cinfo)
    {
        my_cquantizer* cquantize = *(my_cquantizer**)((byte*)cinfo + 460);
        for (int i = 0; i < *(int*)((byte*)cinfo + 120); i++)
        {
            int colors = *(int*)((byte*)cquantize + 32 + i * 4);
            c.dl* table = null;
            for (int j = 0; j < i; j++)
            {
                if (colors == *(int*)((byte*)cquantize + 32 + j * 4))
                {
                    table = (c.dl*)*(int*)((byte*)cquantize + 52 + j * 4);
                    break;
                }
            }
            if (table == null)
            {
                table = MakeOrderedDitherArray(cinfo, colors);
            }
            *(int*)((byte*)cquantize + 52 + i * 4) = (int)table;
        }
    }

    internal static void QuantNoFinishPass(jpeg_decompress_struct* cinfo)
    {
    }

    /// <summary>
    /// Clears cinfo fields 216, 144 and 416, and fields 12, 16, 24 and 164 of the reader whose
    /// pointer is at cinfo 440.
    /// </summary>
    internal static void ResetMarkerReader(jpeg_decompress_struct* cinfo)
    {
        my_marker_reader* marker = *(my_marker_reader**)((byte*)cinfo + 440);
        *(int*)((byte*)cinfo + 216) = 0;
        *(int*)((byte*)cinfo + 144) = 0;
        *(int*)((byte*)cinfo + 416) = 0;
        *(int*)((byte*)marker + 12) = 0;
        *(int*)((byte*)marker + 16) = 0;
        *(int*)((byte*)marker + 24) = 0;
        *(int*)((byte*)marker + 164) = 0;
    }

    /// <summary>
    /// Allocates storage for every virtual array not yet realized, meaning its field 0 is still 0.
    /// It totals the minimum space (rows per access × width) and the maximum (all rows × width),
    /// with block arrays counting 128 bytes per block. It then asks jpeg_mem_available how much may
    /// be used and keeps whole arrays in memory when possible. Otherwise each array gets maxChunks
    /// access units in memory plus a backing store.
    /// </summary>
    internal static void RealizeVirtArrays(jpeg_common_struct* cinfo)
    {
        my_memory_mgr* mem = *(my_memory_mgr**)((byte*)cinfo + 4);
        int spaceMin = 0;
        int spaceMax = 0;
        for (jvirt_sarray_control* sptr = *(jvirt_sarray_control**)((byte*)mem + 68); sptr != null; sptr = *(jvirt_sarray_control**)((byte*)sptr + 44))
        {
            if (*(int*)sptr == 0)
            {
                spaceMin += *(int*)((byte*)sptr + 12) * *(int*)((byte*)sptr + 8);
                spaceMax += *(int*)((byte*)sptr + 4) * *(int*)((byte*)sptr + 8);
            }
        }
        for (jvirt_barray_control* bptr = *(jvirt_barray_control**)((byte*)mem + 72); bptr != null; bptr = *(jvirt_barray_control**)((byte*)bptr + 44))
        {
            if (*(int*)bptr == 0)
            {
                spaceMin += *(int*)((byte*)bptr + 12) * *(int*)((byte*)bptr + 8) * 128;
                spaceMax += *(int*)((byte*)bptr + 4) * *(int*)((byte*)bptr + 8) * 128;
            }
        }
        // No unrealized arrays means there is nothing to allocate.
        if (spaceMin <= 0)
        {
            return;
        }
        int available = jpeg_mem_available(cinfo, spaceMin, spaceMax, *(int*)((byte*)mem + 76));
        int maxChunks;
        if (available >= spaceMax)
        {
            // 1000000000 acts as no limit.
            maxChunks = 1000000000;
        }
        else
        {
            // Example: 25000 bytes available and a minimum of 1600 allow 15 access units per
            // array.
            maxChunks = available / spaceMin;
            if (maxChunks <= 0)
            {
                maxChunks = 1;
            }
        }
        for (jvirt_sarray_control* sptr = *(jvirt_sarray_control**)((byte*)mem + 68); sptr != null; sptr = *(jvirt_sarray_control**)((byte*)sptr + 44))
        {
            if (*(int*)sptr == 0)
            {
                // chunks is the row count rounded up to whole access units; 1000 rows at 16 per
                // access gives 63. With maxChunks 10, only 160 rows stay in memory, and the
                // backing store is opened for all 1000 rows.
                int chunks = (int)((uint)(*(int*)((byte*)sptr + 4) - 1) / (uint)(*(int*)((byte*)sptr + 12))) + 1;
                if (chunks <= maxChunks)
                {
                    *(int*)((byte*)sptr + 16) = *(int*)((byte*)sptr + 4);
                }
                else
                {
                    *(int*)((byte*)sptr + 16) = maxChunks * *(int*)((byte*)sptr + 12);
                    jpeg_open_backing_store(cinfo, (backing_store_struct*)((byte*)sptr + 48), *(int*)((byte*)sptr + 4) * *(int*)((byte*)sptr + 8));
                    *(int*)((byte*)sptr + 40) = 1;
                }
                *(int*)sptr = (int)AllocSarray(cinfo, 1, (uint)(*(int*)((byte*)sptr + 8)), (uint)(*(int*)((byte*)sptr + 16)));
                *(int*)((byte*)sptr + 20) = *(int*)((byte*)mem + 80);
                *(int*)((byte*)sptr + 24) = 0;
                *(int*)((byte*)sptr + 28) = 0;
                *(int*)((byte*)sptr + 36) = 0;
            }
        }
        for (jvirt_barray_control* bptr = *(jvirt_barray_control**)((byte*)mem + 72); bptr != null; bptr = *(jvirt_barray_control**)((byte*)bptr + 44))
        {
            if (*(int*)bptr == 0)
            {
                int chunks = (int)((uint)(*(int*)((byte*)bptr + 4) - 1) / (uint)(*(int*)((byte*)bptr + 12))) + 1;
                if (chunks <= maxChunks)
                {
                    *(int*)((byte*)bptr + 16) = *(int*)((byte*)bptr + 4);
                }
                else
                {
                    *(int*)((byte*)bptr + 16) = maxChunks * *(int*)((byte*)bptr + 12);
                    jpeg_open_backing_store(cinfo, (backing_store_struct*)((byte*)bptr + 48), *(int*)((byte*)bptr + 4) * *(int*)((byte*)bptr + 8) * 128);
                    *(int*)((byte*)bptr + 40) = 1;
                }
                *(int*)bptr = (int)AllocBarray(cinfo, 1, (uint)(*(int*)((byte*)bptr + 8)), (uint)(*(int*)((byte*)bptr + 16)));
                *(int*)((byte*)bptr + 20) = *(int*)((byte*)mem + 80);
                *(int*)((byte*)bptr + 24) = 0;
                *(int*)((byte*)bptr + 28) = 0;
                *(int*)((byte*)bptr + 36) = 0;
            }
        }
    }

    /// <summary>
    /// Frees pool 1 and then pool 0, then the 84-byte memory manager at cinfo 4, clearing that
    /// pointer before jpeg_mem_term.
    /// </summary>
    internal static void SelfDestruct(jpeg_common_struct* cinfo)
    {
        for (int pool = 1; pool >= 0; pool--)
        {
            FreePool(cinfo, pool);
        }
        jpeg_free_small(cinfo, (void*)*(int*)((byte*)cinfo + 4), 84u);
        *(int*)((byte*)cinfo + 4) = 0;
        jpeg_mem_term(cinfo);
    }

    /// <summary>
    /// Small and large allocations both use malloc and free, and the free functions ignore their
    /// size arguments.
    /// </summary>
    internal static void* jpeg_get_small(jpeg_common_struct* cinfo, uint sizeofobject)
    {
        void* result = malloc(sizeofobject);
        return result;
    }

    internal static void jpeg_free_small(jpeg_common_struct* cinfo, void* @object, uint sizeofobject)
    {
        free(@object);
    }

    internal static void* jpeg_get_large(jpeg_common_struct* cinfo, uint sizeofobject)
    {
        void* result = malloc(sizeofobject);
        return result;
    }

    internal static void jpeg_free_large(jpeg_common_struct* cinfo, void* @object, uint sizeofobject)
    {
        free(@object);
    }

    /// <summary>
    /// Closes the stdio file kept at offset 12 of the backing store record.
    /// </summary>
    internal static void CloseBackingStore(jpeg_common_struct* cinfo, backing_store_struct* info)
    {
        fclose((_iobuf*)*(int*)((byte*)info + 12));
    }

    /// <summary>
    /// Returns a fixed 1000000.
    /// </summary>
    internal static int jpeg_mem_init(jpeg_common_struct* cinfo)
    {
        int result = 1000000;
        return result;
    }

    internal static void jpeg_mem_term(jpeg_common_struct* cinfo)
    {
    }

    /// <summary>
    /// Returns this thread's CPtv, creating one on first use. The pointer lives in a thread-local
    /// slot, so each thread has its own CPtv and image manager. A new 8-byte CPtv is built with
    /// PtvConstruct; if that throws, the memory is released with delete. If the slot cannot be
    /// allocated, the new CPtv is still returned but not remembered, so the next call builds
    /// another.
    /// </summary>
    internal static CPtv* GetThreadPtv()
    {
        CPtv* ptv = (tlsAllocated != 0) ? (CPtv*)TlsGetValue(tlsIndex) : null;
        if (ptv == null)
        {
            CPtv* mem = (CPtv*)@new(8u);
            bool constructed = false;
            CPtv* created;
            try
            {
                created = mem != null ? PtvConstruct(mem) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(mem);
                }
            }
            ptv = created;
            if (created != null)
            {
                mtdllPutLocal((int)created);
            }
        }
        return ptv;
    }

    /// <summary>
    /// The vp functions form the entry layer: each one gets this thread's CPtv and forwards to the
    /// matching Ptv function, returning 0 or null when no CPtv can be obtained. Here the 16-bit
    /// format code is widened to int.
    /// </summary>
    internal static int vpIsFormatSupported(short iFormat)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvIsFormatSupported(ptr, iFormat);
    }

    /// <summary>
    /// When no CPtv exists, the output arguments are left untouched.
    /// </summary>
    internal static int vpGetImageSize(void* hData, HWND__* hWnd, tagRECT* pRect, ushort* wHorzRes, ushort* wVertRes)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvGetImageSize(ptr, hData, hWnd, pRect, wHorzRes, wVertRes);
    }

    internal static int vpIsLandscape(void* hData, HWND__* hWnd)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvIsLandscape(ptr, hData, hWnd);
    }

    internal static int vpEnableLandscapeRot(void* hData)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvEnableLandscapeRot(ptr, hData);
    }

    /// <summary>
    /// The zoom reaches the image and its overlay chain through PtvZoomImage.
    /// </summary>
    internal static int vpZoomImage(void* hData, int iPercentage)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvZoomImage(ptr, hData, iPercentage);
    }

    internal static int vpInitScrollBars(void* hData, HWND__* hWnd, int bResetPos)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvInitScrollBars(ptr, hData, hWnd, bResetPos);
    }

    /// <summary>
    /// Scroll messages are forwarded unchanged; wScrollCode and wPos are 16-bit.
    /// </summary>
    internal static int vpHandleScroll(void* hData, HWND__* hWnd, uint uMessage, ushort wScrollCode, ushort wPos)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvHandleScroll(ptr, hData, hWnd, uMessage, wScrollCode, wPos);
    }

    /// <summary>
    /// Returns the handle from PtvOpenImage, or null. The handle is later given to vpCloseImage,
    /// which picks the close routine by type tag.
    /// </summary>
    internal static void* vpOpenImage(sbyte* szName)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return null;
        }
        return PtvOpenImage(ptr, szName);
    }

    internal static int vpShowImage(HWND__* hWnd, HDC__* hDC, void* hData, tagRECT rcPos, int bKeepAspect, int bBorder)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvShowImage(ptr, hWnd, hDC, hData, rcPos, bKeepAspect, bBorder);
    }

    /// <summary>
    /// Variant that takes the rectangle as four 16-bit values instead of a RECT.
    /// </summary>
    internal static int vpShowImageVB(HWND__* hWnd, HDC__* hDC, void* hData, short iLeft, short iTop, short iRight, short iBottom, int bKeepAspect, int bBorder)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvShowImageVB(ptr, hWnd, hDC, hData, iLeft, iTop, iRight, iBottom, bKeepAspect, bBorder);
    }

    internal static int vpCloseImage(void* hData)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvCloseImage(ptr, hData);
    }

    internal static void* vpOpenMetafile(sbyte* szName)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return null;
        }
        return PtvOpenMetafile(ptr, szName);
    }

    internal static int vpShowMetafile(HWND__* hWnd, HDC__* hDC, void* hData, tagRECT rcPos, int bKeepAspect, int bBorder)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvShowMetafile(ptr, hWnd, hDC, hData, rcPos, bKeepAspect, bBorder);
    }

    internal static int vpCloseMetafile(void* hData)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvCloseMetafile(ptr, hData);
    }

    internal static void* vpOpenBitmap(sbyte* szName)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return null;
        }
        return PtvOpenBitmap(ptr, szName);
    }

    internal static int vpShowBitmap(HWND__* hWnd, HDC__* hDC, void* hData, tagRECT rcPos, int bKeepAspect, int bBorder)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvShowBitmap(ptr, hWnd, hDC, hData, rcPos, bKeepAspect, bBorder);
    }

    internal static int vpCloseBitmap(void* hData)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvCloseBitmap(ptr, hData);
    }

    internal static void* vpOpenDibHandle(void* hDib)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return null;
        }
        return PtvOpenDibHandle(ptr, hDib);
    }

    internal static void* vpOpenMetaHandle(void* hMeta)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return null;
        }
        return PtvOpenMetaHandle(ptr, hMeta);
    }

    internal static int vpGetNumPages(void* hData)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvGetNumPages(ptr, hData);
    }

    internal static int vpGetPageNum(void* hData)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvGetPageNum(ptr, hData);
    }

    internal static int vpGotoPage(void* hData, int iPageNum)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvGotoPage(ptr, hData, iPageNum);
    }

    internal static int vpSetOverlayFile(void* hData, sbyte* szName)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvSetOverlayFile(ptr, hData, szName);
    }

    /// <summary>
    /// Returns nothing; when no CPtv exists the call is skipped without any report.
    /// </summary>
    internal static void vpSetOverlayOffset(void* hData, int iOffsetX, int iOffsetY)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr != null)
        {
            PtvSetOverlayOffset(ptr, hData, iOffsetX, iOffsetY);
        }
    }

    internal static int vpRotateImage(void* hData, int iAngle)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvRotateImage(ptr, hData, iAngle);
    }

    internal static int vpCanRotateImage(void* hData, int iAngle)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return 0;
        }
        return PtvCanRotateImage(ptr, hData, iAngle);
    }

    /// <summary>
    /// Returns nothing; pDst is left unchanged when no CPtv exists or the image block fails its tag
    /// check.
    /// </summary>
    internal static void vpClientToImage(void* hData, HDC__* hDC, HWND__* hWnd, tagRECT* pDst, tagRECT* pSrc, short iUnits)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr != null)
        {
            PtvClientToImage(ptr, hData, hDC, hWnd, pDst, pSrc, iUnits);
        }
    }

    internal static void vpImageToClient(void* hData, HDC__* hDC, HWND__* hWnd, tagRECT* pDst, tagRECT* pSrc, short iUnits)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr != null)
        {
            PtvImageToClient(ptr, hData, hDC, hWnd, pDst, pSrc, iUnits);
        }
    }

    internal static void* vpGetDibHandle(sbyte* szName)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr == null)
        {
            return null;
        }
        return PtvGetDibHandle(ptr, szName);
    }

    internal static void vpSetBMViewStyle(ePTVBMStyle style)
    {
        CPtv* ptr = GetThreadPtv();
        if (ptr != null)
        {
            PtvSetBMViewStyle(ptr, style);
        }
    }

    /// <summary>
    /// Stores pLocal in this thread's TLS slot, allocating the process-wide slot index on first
    /// use. The lock ensures only one thread calls TlsAlloc. The store needs no lock because each
    /// thread writes its own slot. Returns TlsSetValue's result, or 0 if no index could be
    /// allocated; in that case tlsAllocated stays 0 and a later call tries again.
    /// </summary>
    internal static int mtdllPutLocal(int pLocal)
    {
        lock (tlsLock)
        {
            if (tlsAllocated == 0)
            {
                tlsIndex = TlsAlloc();
                // TlsAlloc signals failure with uint.MaxValue.
                if (tlsIndex == uint.MaxValue)
                {
                    tlsAllocated = 0;
                    return 0;
                }
                tlsAllocated = 1;
            }
        }
        // The value is passed as a 4-byte int cast back to a pointer.
        int result = TlsSetValue(tlsIndex, (void*)pLocal);
        return result;
    }
}
