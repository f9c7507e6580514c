// The run-code library's state and the helpers beside it: application-data file names, the registry
// key wrapper and the in-memory dialog's controls.
internal unsafe partial class Module1
{
    // Run-code context block (+832 INI section, +896 result, +908 paramR, +936 service mode, +944
    // failures, +948 last failure, +964 limit, +976 pages in the job, +1012 flag) and the INI path.
    internal static byte* tk;
    internal static sbyte* tc;

    // Service job id (-1: none), pipe handle (INVALID_HANDLE_VALUE: closed) and pipe cipher state.
    internal static int tv = -1;
    internal static void* ub = (void*)(-1);
    internal static ushort um;

    // The pipe request and the checksum stand in 007's CRunCode form of this library, whose putByte
    // and checksumFlush fill them: the request buffer (+2768) and its length, the checksum state, seed,
    // 6-character group (+3810) and its count.
    internal static CRunCode* rcRunCode = (CRunCode*)malloc(3820u);

    internal static int tr
    {
        get { return *(int*)((byte*)rcRunCode + 3792); }
        set { *(int*)((byte*)rcRunCode + 3792) = value; }
    }

    internal static uint uq
    {
        get { return *(uint*)((byte*)rcRunCode + 3804); }
        set { *(uint*)((byte*)rcRunCode + 3804) = value; }
    }

    internal static ushort uo
    {
        get { return *(ushort*)((byte*)rcRunCode + 3808); }
        set { *(ushort*)((byte*)rcRunCode + 3808) = value; }
    }

    internal static int up
    {
        get { return *(int*)((byte*)rcRunCode + 3816); }
        set { *(int*)((byte*)rcRunCode + 3816) = value; }
    }

    internal static uint CommonAppDataFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        return AppDataFileName(hModule, lpFilename, nSize, 0x23);
    }

    internal static uint UserAppDataFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        return AppDataFileName(hModule, lpFilename, nSize, 0x1A);
    }

    /// <summary>
    /// The module's file name moved into the application-data folder csidl (0x23 all users, 0x1A the
    /// user). Returns its length, 0 when it does not fit.
    /// </summary>
    internal static uint AppDataFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize, int csidl)
    {
        sbyte* module = stackalloc sbyte[260];
        sbyte* folder = stackalloc sbyte[260];
        if (0u == GetModuleFileNameA(hModule, module, 260u) || 0 != SHGetFolderPathA(null, csidl | 0x8000, null, 0u, folder))
        {
            return 0u;
        }

        GetLongPathNameA(module, module, 260u);
        assureBackslash(folder);
        if ((uint)(lstrlenA(folder) + lstrlenA(FindFileName(module))) >= nSize)
        {
            return 0u;
        }

        lstrcpyA(lpFilename, folder);
        lstrcatA(lpFilename, FindFileName(module));
        return (uint)lstrlenA(lpFilename);
    }

    /// <summary>
    /// RegCreateKeyExA with all access; with bShared the key's DACL gives everyone full control.
    /// Returns the registry error code.
    /// </summary>
    internal static int PtRegCreateKeyExA(HKEY__* hKey, sbyte* pKey, HKEY__** rKey, int bShared)
    {
        uint disposition;
        if (0 == bShared)
        {
            return RegCreateKeyExA(hKey, pKey, 0u, null, 0u, 0xF003Fu, null, rKey, &disposition);
        }

        sa_accR acc = default;
        void* sid;
        _SID_IDENTIFIER_AUTHORITY world = default;
        world.Value[5] = 1;
        AllocateAndInitializeSid(&world, 1, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, &sid);
        *(int*)&acc = (int)sid;

        _EXPLICIT_ACCESS_A access = default;
        access.grfAccessPermissions = 0xF003Fu;
        access.grfAccessMode = 2;
        access.grfInheritance = 3u;
        access.Trustee.TrusteeForm = 0;
        access.Trustee.TrusteeType = 5;
        access.Trustee.ptstrName = (int)sid;
        _ACL* acl;
        SetEntriesInAclA(1u, &access, null, &acl);
        *((int*)&acc + 2) = (int)acl;

        void* descriptor = LocalAlloc(64u, 20u);
        *((int*)&acc + 3) = (int)descriptor;
        InitializeSecurityDescriptor(descriptor, 1u);
        SetSecurityDescriptorDacl(descriptor, 1, acl, 0);

        _SECURITY_ATTRIBUTES attributes = default;
        attributes.nLength = 12u;
        attributes.lpSecurityDescriptor = (int)descriptor;
        int result = RegCreateKeyExA(hKey, pKey, 0u, null, 0u, 0xF003Fu, &attributes, rKey, &disposition);
        FreeSecurityAccess(&acc);
        return result;
    }

    /// <summary>
    /// Appends a DLGITEMTEMPLATE for a control of class cls (0x80 button, 0x82 static) with the
    /// style bits bstyle, and counts it in the header. Returns 1, or 0 when the template cannot grow.
    /// </summary>
    internal static int AddDialogItem(void* pHandle, tagRECT* pR, sbyte* pszTitle, int id, int cls, int bstyle)
    {
        int titleLength = lstrlenA(pszTitle);
        int size = (2 * titleLength + 29) & ~3;
        byte* item = (byte*)ReserveTemplateSpace((privR*)pHandle, size);
        if (null == item)
        {
            return 0;
        }

        // WS_CHILD | WS_VISIBLE, and WS_TABSTOP for buttons.
        *(int*)item = 0x50000000 | (cls == 128 ? 0x10000 : 0) | bstyle;
        *(int*)(item + 4) = 0;
        *(short*)(item + 8) = (short)PixelsToDialogUnits(pR->left);
        *(short*)(item + 10) = (short)PixelsToDialogUnits(pR->top);
        *(short*)(item + 12) = (short)PixelsToDialogUnits(pR->right - pR->left);
        *(short*)(item + 14) = (short)PixelsToDialogUnits(pR->bottom - pR->top);
        *(short*)(item + 16) = (short)id;
        *(ushort*)(item + 18) = 0xFFFF;
        *(short*)(item + 20) = (short)cls;
        char* title = (char*)(item + 22);
        MultiByteToWideChar(0u, 1u, pszTitle, titleLength, title, titleLength + 1);
        title[titleLength] = '\0';
        *(short*)(title + titleLength + 1) = 0;

        byte* template = (byte*)LockTemplate((privR*)pHandle);
        ++*(short*)(template + 8);
        return 1;
    }
}
