using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

unsafe internal partial class Module1
{
[DllImportAttribute("kernel32.dll", EntryPoint="GetProcAddress", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
[SuppressUnmanagedCodeSecurityAttribute()]
[MethodImplAttribute(MethodImplOptions.Unmanaged)]
public static extern void * GetProcAddress(HINSTANCE__ * p0, sbyte * p1);

    // The PT viewer/converter DLL and its 32 entry points (filled by the loader, cleared by UnlinkFromPtViewer).
    internal static HINSTANCE__* hPtViewer;
    internal static void* pb, pc, pd, pe, pf, ph, pi, pj, pk, pl, pm, pn, po, pq, pr, pt, pu, pw, px, py, pz;
    internal static void* qa, qb, qc, qd, qe, qf, qg, qh, qi, qj, ql;

    // Printer device name and DEVMODE for GetPrinterDC32.
    internal static sbyte* pszPrinterName;
    internal static _devicemodeA* pPrinterDevMode;
    // First message kept by setFirstMessage.
    internal static sbyte* pszFirstMessage;
    // Status window, its Cancel (abort) flag and quiet mode.
    internal static HWND__* hStatusDlg;
    internal static int we;
    internal static int bQuiet;

    // The run-code context (rcodeCtxR, zeroed) and the INI file it is written to.
    internal static rcodeCtxR* abq = (rcodeCtxR*)zeroedBlock(sizeof(rcodeCtxR));
    internal static sbyte* abi;

    // The cipher, checksum and service-pipe state is 007's CRunCode block: these globals are its
    // fields, so aed and aja are 007's checksumFlush and putByte. No job (+2100) and no pipe (+2760) at start.
    internal static CRunCode* rcb = newRunCode();
    internal static ushort ed { get { return *(ushort*)((nint)rcb + 3796); } set { *(ushort*)((nint)rcb + 3796) = value; } }
    internal static uint eh { get { return *(uint*)((nint)rcb + 3804); } set { *(uint*)((nint)rcb + 3804) = value; } }
    internal static ushort ef { get { return *(ushort*)((nint)rcb + 3808); } set { *(ushort*)((nint)rcb + 3808) = value; } }
    internal static int eg { get { return *(int*)((nint)rcb + 3816); } set { *(int*)((nint)rcb + 3816) = value; } }
    internal static int abx { get { return *(int*)((nint)rcb + 3792); } set { *(int*)((nint)rcb + 3792) = value; } }
    internal static int acb { get { return *(int*)((nint)rcb + 2100); } set { *(int*)((nint)rcb + 2100) = value; } }
    internal static void* ach { get { return (void*)*(int*)((nint)rcb + 2760); } set { *(int*)((nint)rcb + 2760) = (int)value; } }

    internal static void* zeroedBlock(int nbytes)
    {
        byte* p = (byte*)Marshal.AllocHGlobal(nbytes);
        for (int i = 0; i < nbytes; i++) { p[i] = 0; }
        return p;
    }

    internal static CRunCode* newRunCode()
    {
        CRunCode* p = (CRunCode*)zeroedBlock(3824);
        *(int*)((nint)p + 2100) = -1;
        *(int*)((nint)p + 2760) = -1;
        return p;
    }

    internal static void aed()
    {
        checksumFlush(rcb);
    }

    internal static void aja(byte val)
    {
        putByte(rcb, val);
    }

    /// <summary>
    /// Appends nbytes when they fit; 1 when written, 0 when there is no room.
    /// </summary>
    internal static int storeBuffWrite(storeBuffR* pS, void* pbuff, int nbytes)
    {
        if (0 == storeBuffHasRoom(pS, nbytes))
        {
            return 0;
        }
        int used = *(int*)((byte*)pS + 8);
        Buffer.MemoryCopy(pbuff, (byte*)(uint)*(int*)pS + used, nbytes, nbytes);
        *(int*)((byte*)pS + 8) = used + nbytes;
        return 1;
    }

    /// <summary>
    /// The loader behind LinkToPtCnvrt. The converter DLL's name is not in the files, so nothing is
    /// loaded here: 1 only when the library is already linked.
    /// </summary>
    internal static int LinkToPtViewerWithPath(sbyte* pszPath)
    {
        return null != hPtViewer ? 1 : 0;
    }

    /// <summary>
    /// The data-path file name: the module's file name in the common or the user's application-data
    /// folder. Returns its length, 0 when it can't be made.
    /// </summary>
    internal static uint appdataGetCommonFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        return dataPathFileName(hModule, lpFilename, nSize, 35);
    }

    internal static uint appdataGetUserFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        return dataPathFileName(hModule, lpFilename, nSize, 26);
    }

    internal static uint dataPathFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize, int csidl)
    {
        sbyte* mod = stackalloc sbyte[260];
        sbyte* dir = stackalloc sbyte[262];
        *lpFilename = 0;
        if (0 == GetModuleFileNameA(hModule, mod, 260) || 0 != SHGetFolderPathA(null, csidl, null, 0, dir))
        {
            return 0;
        }
        assureBackslash(dir);
        sbyte* name = fileNamePart(mod);
        if ((uint)(lstrlenA(dir) + lstrlenA(name)) >= nSize)
        {
            return 0;
        }
        lstrcpyA(lpFilename, dir);
        lstrcatA(lpFilename, name);
        return (uint)lstrlenA(lpFilename);
    }

    /// <summary>
    /// Appends a dialog item (class atom 0x80 button or 0x82 static, with its style) to the
    /// in-memory template and counts it in the header; 1 when added.
    /// </summary>
    internal static int ajl(void* pHandle, tagRECT* pR, sbyte* pszTitle, int id, int classAtom, int style)
    {
        int* rect = (int*)pR;
        int n = lstrlenA(pszTitle);
        byte* pb = (byte*)reserveTemplate((privR*)pHandle, (22 + 2 * (n + 1) + 2 + 3) & ~3);
        if (null == pb)
        {
            return 0;
        }
        // WS_CHILD | WS_VISIBLE | WS_TABSTOP; the title's terminator and the empty creation data
        // come from the zeroed memory.
        *(int*)pb = 0x50010000 | style;
        *(int*)(pb + 4) = 0;
        *(short*)(pb + 8) = (short)toDialogUnits(rect[0]);
        *(short*)(pb + 10) = (short)toDialogUnits(rect[1]);
        *(short*)(pb + 12) = (short)toDialogUnits(rect[2] - rect[0]);
        *(short*)(pb + 14) = (short)toDialogUnits(rect[3] - rect[1]);
        *(short*)(pb + 16) = (short)id;
        *(ushort*)(pb + 18) = 0xFFFF;
        *(short*)(pb + 20) = (short)classAtom;
        MultiByteToWideChar(0, 1, pszTitle, n, (char*)(pb + 22), n);
        byte* pd = (byte*)lockTemplate((privR*)pHandle);
        *(short*)(pd + 8) = (short)(*(short*)(pd + 8) + 1);
        return 1;
    }

    /// <summary>
    /// Pumps the waiting messages, the status dialog's through IsDialogMessageA.
    /// </summary>
    internal static void DoPeeks()
    {
        tagMSG msg;
        while (0 != PeekMessageA(&msg, null, 0, 0, 1))
        {
            if (null == hStatusDlg || 0 == IsDialogMessageA(hStatusDlg, &msg))
            {
                TranslateMessage(&msg);
                DispatchMessageA(&msg);
            }
        }
    }

    internal static int PtRegCreateKeyExA(HKEY__* hKey, sbyte* pKey, HKEY__** rKey, int flags)
    {
        uint disp;
        return RegCreateKeyExA(hKey, pKey, 0, null, 0, 0xF003F, null, rKey, &disp);
    }

    /// <summary>
    /// The path's network name: a UNC path is its own and is on the network.
    /// </summary>
    internal static void netnameGetNameCPP(sbyte* pszExe, sbyte* pszIn, sbyte* pszOut, int* rbNet)
    {
        sbyte* host = stackalloc sbyte[260];
        lstrcpyA(pszOut, pszIn);
        *rbNet = uncServerName(host, pszIn);
    }
}
