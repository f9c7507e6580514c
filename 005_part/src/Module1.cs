/*
 * Wraps C runtime and Win32 functions for raw-pointer use and builds small native-style helpers on
 * them: character and fixed-width digit parsers, a sorted linked list of positioned text strings
 * that tnxobjlistSort groups into lines, a grid-pitch search over int slots of a grid record,
 * day-index date conversions, run-code checks, a byte-wise send protocol through putByte, and an
 * in-memory dialog template builder. Records are read and written at fixed byte offsets, and links
 * and buffers are stored in 4-byte int slots, so these layouts round-trip pointers only in a
 * 32-bit process. State is shared through static fields such as tk, tnxFile, tnxListing, targetDpi
 * and the yBucket settings rather than passed in. A text list is driven in order: tnxobjlistInit
 * on the header, tnxobjlistAddStr per string, tnxobjlistSort to build lines, and tnxobjlistClear
 * to free it. Dialog templates go through inmemdlgOpen, the inmemdlgAdd calls, inmemdlgGetHandle,
 * then inmemdlgDispose.
 */
#pragma warning disable
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    /// <summary>
    /// The msvcrt imports are declared Cdecl because the C runtime exports use the caller-cleans
    /// convention; SetLastError lets Marshal.GetLastWin32Error read the error code after each call.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int fclose(_iobuf* stream);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern _iobuf* fopen(sbyte* fileName, sbyte* mode);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* fgets(sbyte* buffer, int count, _iobuf* stream);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void exit(int status);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern long _time64(long* time);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int _unlink(sbyte* fileName);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void srand(uint seed);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int rand();

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint fread(void* buffer, uint size, uint count, _iobuf* stream);

    /// <summary>
    /// Returns the C runtime's array of standard stream structures, from which stdin, stdout and
    /// stderr are taken by index.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern _iobuf* __iob_func();

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int _stricmp(sbyte* first, sbyte* second);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* malloc(uint size);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void free(void* block);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int strncmp(sbyte* first, sbyte* second, uint count);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int fseek(_iobuf* stream, int offset, int origin);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int ftell(_iobuf* stream);

    /// <summary>
    /// The Win32 imports leave the calling convention at the platform default, which matches the
    /// stdcall exports of kernel32, advapi32, user32, mpr and shell32.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* lstrcpyA(sbyte* destination, sbyte* source);

    [DllImport("advapi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int RegCloseKey(HKEY__* key);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int CloseHandle(void* handle);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* CreateMutexA(_SECURITY_ATTRIBUTES* attributes, int initialOwner, sbyte* name);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint GetModuleFileNameA(HINSTANCE__* module, sbyte* fileName, uint size);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strrchr(sbyte* text, int ch);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint fwrite(void* buffer, uint size, uint count, _iobuf* stream);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int WritePrivateProfileStringA(sbyte* appName, sbyte* keyName, sbyte* value, sbyte* fileName);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void GetLocalTime(_SYSTEMTIME* time);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint GetPrivateProfileStringA(sbyte* appName, sbyte* keyName, sbyte* defaultValue, sbyte* returnedString, uint size, sbyte* fileName);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint GetLastError();

    [DllImport("advapi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int RegOpenKeyExA(HKEY__* key, sbyte* subKey, uint options, uint desired, HKEY__** result);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* lstrcatA(sbyte* destination, sbyte* source);

    [DllImport("mpr.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint WNetOpenEnumA(uint scope, uint type, uint usage, _NETRESOURCEA* resource, void** enumHandle);

    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int MessageBoxA(HWND__* owner, sbyte* text, sbyte* caption, uint type);

    [DllImport("advapi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int RegEnumKeyExA(HKEY__* key, uint index, sbyte* name, uint* nameLength, uint* reserved, sbyte* className, uint* classLength, _FILETIME* lastWrite);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint GetPrivateProfileIntA(sbyte* appName, sbyte* keyName, int defaultValue, sbyte* fileName);

    [DllImport("advapi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int RegQueryValueExA(HKEY__* key, sbyte* valueName, uint* reserved, uint* type, byte* data, uint* dataLength);

    [DllImport("advapi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int RegSetValueExA(HKEY__* key, sbyte* valueName, uint reserved, uint type, byte* data, uint dataLength);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int _access(sbyte* path, int mode);

    [DllImport("mpr.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint WNetEnumResourceA(void* enumHandle, uint* count, void* buffer, uint* bufferSize);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int lstrlenA(sbyte* text);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int _strnicmp(sbyte* first, sbyte* second, uint count);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int GetComputerNameA(sbyte* buffer, uint* size);

    [DllImport("mpr.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint WNetCloseEnum(void* enumHandle);

    [DllImport("mpr.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint WNetGetUniversalNameA(sbyte* localPath, uint infoLevel, void* buffer, uint* bufferSize);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int ReadFile(void* file, void* buffer, uint toRead, uint* read, _OVERLAPPED* overlapped);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int WriteFile(void* file, void* buffer, uint toWrite, uint* written, _OVERLAPPED* overlapped);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int WaitNamedPipeA(sbyte* pipeName, uint timeout);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* CreateFileA(sbyte* fileName, uint access, uint share, _SECURITY_ATTRIBUTES* attributes, uint disposition, uint flags, void* template);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint GetFullPathNameA(sbyte* fileName, uint size, sbyte* buffer, sbyte** filePart);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* LocalFree(void* memory);

    [DllImport("advapi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* FreeSid(void* sid);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* LocalAlloc(uint flags, uint size);

    [DllImport("advapi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int AllocateAndInitializeSid(_SID_IDENTIFIER_AUTHORITY* authority, byte subAuthorityCount, uint sub0, uint sub1, uint sub2, uint sub3, uint sub4, uint sub5, uint sub6, uint sub7, void** sid);

    [DllImport("advapi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int RegCreateKeyExA(HKEY__* key, sbyte* subKey, uint reserved, sbyte* className, uint options, uint desired, _SECURITY_ATTRIBUTES* attributes, HKEY__** result, uint* disposition);

    [DllImport("advapi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int SetSecurityDescriptorDacl(void* descriptor, int daclPresent, _ACL* dacl, int daclDefaulted);

    [DllImport("advapi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int InitializeSecurityDescriptor(void* descriptor, uint revision);

    [DllImport("advapi32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint SetEntriesInAclA(uint count, _EXPLICIT_ACCESS_A* entries, _ACL* oldAcl, _ACL** newAcl);

    [DllImport("shell32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int SHGetFolderPathA(HWND__* owner, int folder, void* token, uint flags, sbyte* path);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint GetLongPathNameA(sbyte* shortPath, sbyte* longPath, uint size);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int atoi(sbyte* text);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalReAlloc(void* memory, uint size, uint flags);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalFree(void* memory);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int GlobalUnlock(void* memory);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int MultiByteToWideChar(uint codePage, uint flags, sbyte* multiByte, int multiByteLength, char* wide, int wideLength);

    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int SetRect(tagRECT* rect, int left, int top, int right, int bottom);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalAlloc(uint flags, uint size);

    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern int EndDialog(HWND__* dialog, int result);

    [DllImport("user32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern uint IsDlgButtonChecked(HWND__* dialog, int buttonId);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalLock(void* memory);

    [DllImport("kernel32.dll", SetLastError = true), SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint milliseconds);

    /// <summary>
    /// Treats carriage return, line feed and the string terminator all as the end of a line, so a
    /// parser stops at the same place whether or not the line has a trailing newline.
    /// </summary>
    internal static unsafe int IsLineEnd(sbyte cc)
    {
        return 13 == cc || 10 == cc || 0 == cc ? 1 : 0;
    }

    /// <summary>
    /// A separator is any line end plus tab, space or semicolon; returns 1 for these and 0
    /// otherwise.
    /// </summary>
    internal static unsafe int IsSeparator(sbyte cc)
    {
        return 0 == IsLineEnd(cc) && 9 != cc && 32 != cc && 59 != cc ? 0 : 1;
    }

    internal static unsafe int IsDigit(sbyte cc)
    {
        // Subtracting 48 through unsigned byte wraparound turns anything below '0' into a large
        // value, so one comparison checks both bounds: '5' gives 261 wrapped to 5, while 'A' gives
        // 17 and fails.
        return (byte)(cc + 208) > 9u ? 0 : 1;
    }

    /// <summary>
    /// Writes the hex digit value to rv and returns 1, or returns 0 and leaves rv untouched when cc
    /// is not a hex digit.
    /// </summary>
    internal static unsafe int HexDigitValue(sbyte cc, int* rv)
    {
        if (0 != IsDigit(cc))
        {
            *rv = cc - 48;
            return 1;
        }

        // The second test is the same wraparound trick for 'A' through 'F'. OR-ing with 32 folds
        // upper case onto lower case, so 'C' becomes 99 and 99 - 87 = 12, matching 'c'.
        if ((cc >= 97 && cc <= 102) || (byte)(cc + 191) <= 5u)
        {
            *rv = (cc | 32) - 87;
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// These three tnxdll_ functions forward unchanged to the tnxdump_ routines of the same
    /// purpose.
    /// </summary>
    internal static unsafe int tnxdll_dump_main(int c, sbyte** v)
    {
        return tnxdump_main(c, v);
    }

    internal static unsafe int tnxdll_is_valid_tnx(sbyte* pName, int* pr_npages)
    {
        return tnxdump_is_valid_tnx(pName, pr_npages);
    }

    internal static unsafe void tnxdll_get_version(sbyte* pd, int nmax)
    {
        tnxdump_version(pd, nmax);
    }

    /// <summary>
    /// Records the failure and its message pointer; the string itself is not copied, so it must
    /// outlive later reads of tnxMessage. Both streams are closed and nulled so a second failure
    /// does not close them again, and the 0 return lets callers write return FailWithMessage(...).
    /// </summary>
    internal static unsafe int FailWithMessage(sbyte* str)
    {
        tnxFailed = 1;
        tnxMessage = str;
        if (null != tnxFile)
        {
            fclose(tnxFile);
            tnxFile = null;
        }

        if (null != tnxListing)
        {
            fclose(tnxListing);
            tnxListing = null;
        }

        return 0;
    }

    /// <summary>
    /// These readers copy raw bytes in file order into host memory, so multi-byte values come out
    /// in the machine's byte order. Each returns 1 only when the full width was read; a short read
    /// at end of file returns 0.
    /// </summary>
    internal static unsafe int ReadU32(_iobuf* f, uint* r_u32)
    {
        return fread(r_u32, 1u, 4u, f) == 4u ? 1 : 0;
    }

    internal static unsafe int ReadU16(_iobuf* f, ushort* r_u16)
    {
        return fread(r_u16, 1u, 2u, f) == 2u ? 1 : 0;
    }

    internal static unsafe int ReadU8(_iobuf* f, sbyte* r_u8)
    {
        return fread(r_u8, 1u, 1u, f) == 1u ? 1 : 0;
    }

    internal static int ScaleValue(int v, int dv)
    {
        // Adds half the divisor before dividing, so non-negative values round to nearest: targetDpi =
        // 300, v = 10, dv = 72 gives 3036 / 72 = 42. dv must not be zero.
        return (targetDpi * v + dv / 2) / dv;
    }

    internal static unsafe int IsGapBreak(int dist, FontStrT* pF)
    {
        // Bit 2 is set when the gap is wider than gapLimit. Bit 1 is set when the gap is wider than gapPercent
        // percent of the font's int at offset 16.
        int flags = 0;
        if (dist > gapLimit)
        {
            flags = 2;
        }

        if (dist > *(int*)((byte*)pF + 16) * gapPercent / 100)
        {
            flags |= 1;
        }

        // gapRuleMask selects which bits matter. If gapRuleMask has bit 4, every selected condition must hold;
        // otherwise any one of them is enough. With gapRuleMask = 7 both gaps are required; with gapRuleMask = 3
        // either one breaks.
        int masked = (flags | 4) & gapRuleMask;
        return (0 != (masked & 4) ? masked == gapRuleMask : masked > 0) ? 1 : 0;
    }

    /// <summary>
    /// Accepts a decimal number optionally followed by exactly one final character from '@' to 'Z'.
    /// "12" gives 12; "12A" gives ((12 - 2) &lt;&lt; 5) + 65 = 385. No digits, a lower-case suffix
    /// or more than one trailing character returns 0 and leaves rId unchanged.
    /// </summary>
    internal static unsafe int ParseFontId(sbyte* psid, int* rId)
    {
        int value = 0;
        int digits = 0;

        sbyte ch = *psid;
        if (ch >= '0')
        {
            while (ch <= '9')
            {
                value = ch + (value * 10) - 48;
                ++psid;
                ++digits;
                ch = *psid;
                if (ch < '0')
                {
                    break;
                }
            }
        }

        if (0 == digits)
        {
            return 0;
        }

        ch = *psid;
        if (0 != ch)
        {
            // Reading psid[1] is safe here because ch is non-zero, so the string has at least one
            // more byte, its terminator.
            if (psid[1] == 0 && ch >= '@' && ch <= 'Z')
            {
                value = ((value - 2) << 5) + ch;
            }
            else
            {
                return 0;
            }
        }

        *rId = value;
        return 1;
    }

    /// <summary>
    /// Header layout used throughout: offset 0 dpi, 4 the head of the string list, 8 the head of
    /// the line list, 12 the y/x tolerance, 16 the debold flag. The list heads are overwritten
    /// without being freed, so a header that already holds entries needs tnxobjlistClear first.
    /// </summary>
    internal static unsafe int tnxobjlistInit(txHeadR* ph, int dpi, int tolerance, int bdebold, int divunits)
    {
        *(int*)ph = dpi;
        *(int*)((byte*)ph + 4) = 0;
        *(int*)((byte*)ph + 8) = 0;
        int tol;
        // A non-zero divunits scales the tolerance down, so tolerance 30 with divunits 10 stores
        // 3; zero keeps the tolerance as given and avoids dividing by zero.
        if (0 != divunits)
        {
            tol = tolerance / divunits;
        }
        else
        {
            tol = tolerance;
        }

        *(int*)((byte*)ph + 12) = tol;
        *(int*)((byte*)ph + 16) = bdebold;
        return 1;
    }

    /// <summary>
    /// True when y lies within tol of yref on either side: yref 100 and tol 3 accept y from 97 to
    /// 103 inclusive.
    /// </summary>
    internal static int IsWithinTolerance(int yref, int y, int tol)
    {
        return (y + tol >= yref && yref + tol >= y) ? 1 : 0;
    }

    /// <summary>
    /// String node layout: offset 0 next, 4 x, 8 y, 12 text length, 16 width, 20 height, 24 hmi, 28
    /// dirccw, 32 text pointer, 36 finx. The list is kept ordered top to bottom and left to right,
    /// with y values inside the tolerance treated as the same line.
    /// </summary>
    internal static unsafe void InsertStringSorted(txHeadR* ph, txoStrR* p)
    {
        txoStrR* next = (txoStrR*)*(int*)((byte*)ph + 4);
        txoStrR* prev = null;
        int y = 0;
        if (null != next)
        {
            y = *(int*)((byte*)p + 8);
            do
            {
                int nextY = *(int*)((byte*)next + 8);
                if (nextY >= y)
                {
                    int tol = *(int*)((byte*)ph + 12);
                    if (IsWithinTolerance(nextY, y, tol) == 0)
                    {
                        break;
                    }

                    int nextX = *(int*)((byte*)next + 4);
                    int x = *(int*)((byte*)p + 4);
                    // With debold on, entries whose x is within tolerance are walked past rather
                    // than stopped at. This puts p directly beside its near-duplicates so IsDeboldCopy can
                    // compare against them.
                    if (nextX > x && (*(int*)((byte*)ph + 16) == 0 || IsWithinTolerance(nextX, x, tol) == 0))
                    {
                        break;
                    }
                }

                prev = next;
                next = (txoStrR*)*(int*)next;
            }
            while (null != next);
        }

        // No predecessor means p belongs at the head, and in that case neither y snapping nor the
        // debold check runs.
        if (null == prev)
        {
            *(int*)((byte*)ph + 4) = (int)p;
        }
        else
        {
            int tolerance = *(int*)((byte*)ph + 12);
            // Snapping p's y onto a predecessor within tolerance makes a line share one exact y,
            // which QuantizeY later groups on: prevY 100, y 102, tolerance 3 stores 100 into p.
            if (0 != tolerance)
            {
                int prevY = *(int*)((byte*)prev + 8);
                if (IsWithinTolerance(prevY, y, tolerance) != 0)
                {
                    *(int*)((byte*)p + 8) = prevY;
                }
            }

            // When IsDeboldCopy matches p against either neighbour, p and its text are freed. The caller
            // must not touch p after this call.
            if (0 != *(int*)((byte*)ph + 16) && (0 != IsDeboldCopy(prev, p, *(int*)((byte*)ph + 12)) || 0 != IsDeboldCopy(next, p, *(int*)((byte*)ph + 12))))
            {
                free((void*)*(int*)((byte*)p + 32));
                free(p);
                return;
            }

            *(int*)prev = (int)p;
        }

        *(int*)p = (int)next;
    }

    /// <summary>
    /// Copies s into list-owned memory and inserts it in sorted position. An empty string returns 1
    /// without adding anything; 0 means an allocation failed and nothing was added. After success
    /// the node and its text belong to the list and are freed by tnxobjlistClear, a merge in
    /// tnxobjlistSort or the debold check.
    /// </summary>
    internal static unsafe int tnxobjlistAddStr(txHeadR* ph, int x, int y, int finx, sbyte* s, int width, int height, int hmi, int dirccw)
    {
        sbyte* end = s;
        if (*s != 0)
        {
            do
            {
                ++end;
            }
            while (*end != 0);
        }

        int length = (int)(end - s);
        if (length == 0)
        {
            return 1;
        }

        // 40 bytes holds the ten 4-byte fields of the node layout described in InsertStringSorted.
        txoStrR* str = (txoStrR*)malloc(40u);
        if (null != str)
        {
            sbyte* text = (sbyte*)malloc((uint)(length + 1));
            *(int*)((byte*)str + 32) = (int)text;
            if (null != text)
            {
                *(int*)((byte*)str + 4) = x;
                *(int*)((byte*)str + 8) = y;
                *(int*)((byte*)str + 12) = length;
                *(int*)((byte*)str + 36) = finx;
                *(int*)((byte*)str + 16) = width;
                *(int*)((byte*)str + 20) = height;
                *(int*)((byte*)str + 24) = hmi;
                *(int*)((byte*)str + 28) = dirccw;
                sbyte* src = s;
                sbyte* dst = text;
                sbyte ch;
                // The terminator is copied as the loop's last step, because the test runs after
                // the store, which is why length + 1 bytes were allocated.
                do
                {
                    ch = *src;
                    *dst = ch;
                    ++src;
                    ++dst;
                }
                while (ch != 0);

                InsertStringSorted(ph, str);
                return 1;
            }

            // The text allocation failed, so the node is released too and the caller sees 0.
            free(str);
        }

        return 0;
    }

    internal static int QuantizeY(int v)
    {
        // With yBucketSize set, y values fall into buckets of yBucketSize offset by yBucketOffset: yBucketOffset = 5 and yBucketSize = 10 put y =
        // 14 in bucket 1 and y = 24 in bucket 2.
        return yBucketSize != 0 ? (yBucketOffset + v) / yBucketSize : v;
    }

    /// <summary>
    /// Rebuilds the line list from the current strings: measures their bounding box, optionally
    /// shifts them to the origin, rotates them nccw quarter turns, then groups consecutive strings
    /// with the same quantized y into lines, optionally merging touching strings. Returns 0 only
    /// when a line record cannot be allocated, leaving a partial line list that the next free
    /// releases.
    /// </summary>
    internal static unsafe int tnxobjlistSort(txHeadR* ph, int bCombine, int nccw, int bFlushX, int bFlushY, int iMergeThreshold, int iDpi)
    {
        // Any previous line records point into the string list and are stale once strings are
        // moved or merged, so they are dropped first.
        tnxobjlistFreePages(ph);

        int maxRight = 0;
        int maxBottom = 0;
        int minX = 0;
        int minY = 0;

        txoStrR* head = (txoStrR*)*(int*)((byte*)ph + 4);
        txoStrR* str = head;
        int count = 0;

        // Minimums take x and y; maximums take the right edge x + width and the bottom edge y +
        // height. The first node seeds all four through the count == 0 test.
        if (null != str)
        {
            do
            {
                int x = *(int*)((byte*)str + 4);
                if (0 == count || x < minX)
                {
                    minX = x;
                }

                int y = *(int*)((byte*)str + 8);
                if (0 == count || y < minY)
                {
                    minY = y;
                }

                int right = *(int*)((byte*)str + 16) + x;
                if (0 == count || right > maxRight)
                {
                    maxRight = right;
                }

                int bottom = *(int*)((byte*)str + 20) + y;
                if (0 == count || bottom > maxBottom)
                {
                    maxBottom = bottom;
                }

                str = (txoStrR*)*(int*)str;
                ++count;
            }
            while (null != str);

            // Negative minimums are clamped to 0, so flushing never moves strings right or down.
            if (minX < 0)
            {
                minX = 0;
            }

            if (minY < 0)
            {
                minY = 0;
            }
        }

        // Flushing shifts every string so the smallest coordinate becomes 0 and shrinks the extent
        // to match: minX 50 and maxRight 600 move each x left by 50 and leave maxRight 550.
        if (0 != bFlushX || 0 != bFlushY)
        {
            if (0 != bFlushX)
            {
                maxRight -= minX;
            }

            if (0 != bFlushY)
            {
                maxBottom -= minY;
            }

            str = head;
            while (null != str)
            {
                if (0 != bFlushX)
                {
                    *(int*)((byte*)str + 4) -= minX;
                }

                if (0 != bFlushY)
                {
                    *(int*)((byte*)str + 8) -= minY;
                }

                str = (txoStrR*)*(int*)str;
            }
        }

        // Each pass turns the page a quarter counterclockwise: new x is the old y, new y is
        // maxRight minus the old right edge, and width and height swap. With maxRight 550, a
        // string at x 100, width 50, y 20 moves to x 20, y 400, and its dirccw count advances
        // modulo 4.
        if (nccw > 0)
        {
            int turns = nccw;
            do
            {
                str = (txoStrR*)*(int*)((byte*)ph + 4);
                while (null != str)
                {
                    int width = *(int*)((byte*)str + 16);
                    int right = width + *(int*)((byte*)str + 4);
                    *(int*)((byte*)str + 4) = *(int*)((byte*)str + 8);
                    *(int*)((byte*)str + 8) = maxRight - right;
                    *(int*)((byte*)str + 16) = *(int*)((byte*)str + 20);
                    *(int*)((byte*)str + 20) = width;
                    *(int*)((byte*)str + 28) = (*(int*)((byte*)str + 28) + 1) % 4;
                    str = (txoStrR*)*(int*)str;
                }

                int swap = maxRight;
                maxRight = maxBottom;
                maxBottom = swap;
                --turns;
            }
            while (turns > 0);

            // Rotation breaks the sort order, so every node is reinserted into an emptied list;
            // this also reapplies y snapping and, with debold on, can free nodes.
            str = (txoStrR*)*(int*)((byte*)ph + 4);
            *(int*)((byte*)ph + 4) = 0;
            while (null != str)
            {
                txoStrR* next = (txoStrR*)*(int*)str;
                InsertStringSorted(ph, str);
                str = next;
            }
        }

        // Line records are 12 bytes: offset 0 next, 4 the line's y, 8 its first string. Lines do
        // not cut the string chain; each one just marks where its run of strings starts.
        txoStrR* cur = (txoStrR*)*(int*)((byte*)ph + 4);
        txoLineR* lastLine = null;
        while (null != cur)
        {
            txoLineR* line = (txoLineR*)malloc(12u);
            if (null == line)
            {
                return 0;
            }

            *(int*)line = 0;
            *(int*)((byte*)line + 8) = (int)cur;
            *(int*)((byte*)line + 4) = *(int*)((byte*)cur + 8);
            if (null != lastLine)
            {
                *(int*)lastLine = (int)line;
            }
            else
            {
                *(int*)((byte*)ph + 8) = (int)line;
            }

            lastLine = line;
            int lineY = QuantizeY(*(int*)((byte*)cur + 8));
            txoStrR* prev = null;
            // The inner loop consumes strings while their quantized y matches the first string's,
            // so a line ends at the first string that falls into another bucket.
            while (null != cur && QuantizeY(*(int*)((byte*)cur + 8)) == lineY)
            {
                // Two neighbours merge when both are unrotated and the earlier one's right edge
                // plus iMergeThreshold - 1 passes the later one's x: prev at x 100 with width 40
                // and a threshold of 2 gives 141, so a string starting at 140 or less is absorbed.
                if (0 != bCombine && null != prev && iMergeThreshold + (*(int*)((byte*)prev + 16) + *(int*)((byte*)prev + 4)) - 1 > *(int*)((byte*)cur + 4) && 0 == *(int*)((byte*)prev + 28) && 0 == *(int*)((byte*)cur + 28))
                {
                    sbyte* merged = (sbyte*)malloc((uint)(*(int*)((byte*)prev + 12) + *(int*)((byte*)cur + 12) + 1));
                    if (null != merged)
                    {
                        sbyte* dst = merged;
                        sbyte* src = (sbyte*)*(int*)((byte*)prev + 32);
                        int left = *(int*)((byte*)prev + 12);
                        while (0 != left)
                        {
                            --left;
                            *dst = *src;
                            ++dst;
                            ++src;
                        }

                        src = (sbyte*)*(int*)((byte*)cur + 32);
                        left = *(int*)((byte*)cur + 12);
                        while (0 != left)
                        {
                            --left;
                            *dst = *src;
                            ++dst;
                            ++src;
                        }

                        *dst = 0;
                        free((void*)*(int*)((byte*)prev + 32));
                        free((void*)*(int*)((byte*)cur + 32));
                        *(int*)((byte*)prev + 32) = (int)merged;
                        *(int*)((byte*)prev + 12) = *(int*)((byte*)prev + 12) + *(int*)((byte*)cur + 12);
                        *(int*)((byte*)prev + 16) = *(int*)((byte*)cur + 16) - *(int*)((byte*)prev + 4) + *(int*)((byte*)cur + 4);
                        *(int*)prev = *(int*)cur;
                        // The merged text and the combined width, 140 + 30 - 100 = 70 for a string
                        // at 140 with width 30, now sit in prev, so cur is unlinked and freed. A
                        // line's first string is never freed this way, since only a string with a
                        // predecessor is absorbed.
                        free(cur);
                        // Stepping back to prev keeps it as the merge target, so a run of touching
                        // strings collapses into one node. If the merged allocation failed, both
                        // strings stay as they were.
                        cur = prev;
                    }
                }

                prev = cur;
                cur = (txoStrR*)*(int*)cur;
            }
        }

        return 1;
    }

    /// <summary>
    /// Releases the line records, then every string node along with its text, and empties the list
    /// so the header can be filled again.
    /// </summary>
    internal static unsafe int tnxobjlistClear(txHeadR* ph)
    {
        tnxobjlistFreePages(ph);
        txoStrR* str = (txoStrR*)*(int*)((byte*)ph + 4);
        if (null != str)
        {
            txoStrR* next;
            do
            {
                next = (txoStrR*)*(int*)str;
                free((void*)*(int*)((byte*)str + 32));
                free(str);
                str = next;
            }
            while (null != next);
        }

        *(int*)((byte*)ph + 4) = 0;
        return 1;
    }

    internal static int UnitsToInternal(int u)
    {
        // Converts to a 7200-per-unit scale with rounding: unitsPerInch = 300 and u = 30 give (216000 + 150)
        // / 300 = 720. InternalToUnits maps 720 back to 30. unitsPerInch must not be zero.
        return (u * 7200 + unitsPerInch / 2) / unitsPerInch;
    }

    /// <summary>
    /// Inverse of UnitsToInternal with rounding: unitsPerInch 300 and i = 720 give (216000 + 3600)
    /// / 7200 = 30.
    /// </summary>
    internal static int InternalToUnits(int i)
    {
        return (unitsPerInch * i + 3600) / 7200;
    }

    /// <summary>
    /// The grid record is treated as an int array: slot 13 is the cell width, slot 15 the x origin.
    /// Adding half a cell rounds to the nearest column: width 100, origin 20, ival 175 give (50 -
    /// 20 + 175) / 100 = 2.
    /// </summary>
    internal static unsafe int GridColumnOf(txGridSrchR* pGrid, int ival)
    {
        int cellWidth = *((int*)pGrid + 13);
        return (cellWidth / 2 - *((int*)pGrid + 15) + ival) / cellWidth;
    }

    /// <summary>
    /// Same rounding for rows, using slot 14 as cell height and slot 16 as y origin.
    /// </summary>
    internal static unsafe int GridRowOf(txGridSrchR* pGrid, int ival)
    {
        int cellHeight = *((int*)pGrid + 14);
        return (cellHeight / 2 - *((int*)pGrid + 16) + ival) / cellHeight;
    }

    internal static unsafe void tnxobjGridListY(txGridSrchR* pGrid, _iobuf* fdst)
    {
        ListGridY(pGrid, fdst);
    }

    /// <summary>
    /// Column and row counts round the extents in slots 10 and 11 up to whole cells: extent 950
    /// with width 100 gives (100 + 949) / 100 = 10. Stored counts in slots 17 and 18 only grow
    /// here, and zero is treated as unset.
    /// </summary>
    internal static unsafe void UpdateGridCounts(txGridSrchR* pGrid)
    {
        int cellWidth = *((int*)pGrid + 13);
        int columns = (cellWidth + *((int*)pGrid + 10) - 1) / cellWidth;
        int cellHeight = *((int*)pGrid + 14);
        int rows = (cellHeight + *((int*)pGrid + 11) - 1) / cellHeight;
        int currentColumns = *((int*)pGrid + 17);
        if (0 == currentColumns || currentColumns < columns)
        {
            *((int*)pGrid + 17) = columns;
        }

        int currentRows = *((int*)pGrid + 18);
        if (0 == currentRows || currentRows < rows)
        {
            *((int*)pGrid + 18) = rows;
        }
    }

    /// <summary>
    /// Tests one fixed grid: the cell size comes from slots 5 and 6 instead of a search, the counts
    /// are updated, and TestGridFit decides the result and fills rbadrow.
    /// </summary>
    internal static unsafe int tnxobjGridTest(txGridSrchR* pGrid, int* rbadrow)
    {
        PrepareGridSearch(pGrid);
        *((int*)pGrid + 13) = *((int*)pGrid + 5);
        *((int*)pGrid + 14) = *((int*)pGrid + 6);
        UpdateGridCounts(pGrid);
        return TestGridFit(pGrid, rbadrow);
    }

    internal static unsafe int tnxobjGridSearch(txGridSrchR* pGrid)
    {
        PrepareGridSearch(pGrid);

        // The column pitch is the estimate from EstimatePitchX capped at slot 5, or slot 2 when no
        // estimate comes back.
        int estimate = EstimatePitchX(pGrid, *((int*)pGrid + 6), 1);
        int* stepX = (int*)pGrid + 12;
        if (0 == estimate)
        {
            *stepX = *((int*)pGrid + 2);
        }
        else
        {
            int limit = *((int*)pGrid + 5);
            *stepX = estimate < limit ? estimate : limit;
        }

        // Dividing each span by the larger step gives the fewest columns or rows and by the
        // smaller one the most, so minCol to maxCol and minRow to maxRow bound the counts worth
        // trying.
        int spanX = *((int*)pGrid + 10) - *((int*)pGrid + 8);
        int minCol = spanX / *stepX;
        int maxCol = spanX / *((int*)pGrid + 1);
        int spanY = *((int*)pGrid + 11) - *((int*)pGrid + 9);
        int minRow = spanY / *((int*)pGrid + 6);
        int maxRow = spanY / *((int*)pGrid + 3);
        int found = 0;
        int row = minRow;
        int step = 0;

        while (0 == found)
        {
            // Rows are tried from fewest to most; running past maxRow without a fit returns 0.
            if (row > maxRow)
            {
                return 0;
            }

            // The first column guess is interpolated between minCol and maxCol by how far the row
            // search has advanced. minRow 4, maxRow 8, minCol 10, maxCol 20 at step 2 start at 10
            // * 2 / 4 + 10 = 15. Equal row bounds skip the division.
            int startCol = maxRow == minRow ? minCol : (maxCol - minCol) * step / (maxRow - minRow) + minCol;

            int offset = 0;
            int tried = 1;
            int upCol = startCol;
            int downCol = startCol;

            // Columns are tried outward from the guess, 15, 16, 14, 17, 13 and so on, until both
            // directions leave their range and tried stays 0.
            while (0 != tried)
            {
                tried = 0;
                if (upCol <= maxCol)
                {
                    tried = 1;
                    found = TryGridSize(pGrid, upCol, row);
                    if (0 != found)
                    {
                        break;
                    }
                }

                // On the first round the downward column equals the upward one, so the offset test
                // keeps it from being tried twice.
                if (0 != offset && downCol >= minCol)
                {
                    ++tried;
                    found = TryGridSize(pGrid, downCol, row);
                    if (0 != found)
                    {
                        break;
                    }
                }

                ++offset;
                ++upCol;
                --downCol;
            }

            ++row;
            ++step;
        }

        // After a fit, the origins are reduced below one cell and each removed cell is added to
        // the count: origin 250 with width 100 becomes 50 and adds 2 columns.
        int cellWidth = *((int*)pGrid + 13);
        while (*((int*)pGrid + 15) >= cellWidth)
        {
            *((int*)pGrid + 15) = *((int*)pGrid + 15) - cellWidth;
            ++*((int*)pGrid + 17);
        }

        int cellHeight = *((int*)pGrid + 14);
        while (*((int*)pGrid + 16) >= cellHeight)
        {
            *((int*)pGrid + 16) = *((int*)pGrid + 16) - cellHeight;
            ++*((int*)pGrid + 18);
        }

        return found;
    }

    internal static unsafe void tnxobjDisposePage(sbyte* ppage)
    {
        free(ppage);
    }

    /// <summary>
    /// Frees only the line records; the strings they point at stay in the string list.
    /// </summary>
    internal static unsafe void tnxobjlistFreePages(txHeadR* ph)
    {
        txoLineR* line = (txoLineR*)*(int*)((byte*)ph + 8);
        if (null != line)
        {
            txoLineR* next;
            do
            {
                next = (txoLineR*)*(int*)line;
                free(line);
                line = next;
            }
            while (null != next);
        }

        *(int*)((byte*)ph + 8) = 0;
    }

    internal static unsafe int vfseek(_iobuf* f, uint oset, int whence)
    {
        return fseek(f, (int)oset, whence);
    }

    /// <summary>
    /// ftell's failure result of -1 arrives here as uint.MaxValue.
    /// </summary>
    internal static unsafe uint vftell(_iobuf* f)
    {
        return (uint)ftell(f);
    }

    internal static unsafe uint GetPrivateProfileString(sbyte* lpAppName, sbyte* lpKeyName, sbyte* lpDefault, sbyte* lpReturnedString, uint nSize, sbyte* lpFileName)
    {
        return GetPrivateProfileStringA(lpAppName, lpKeyName, lpDefault, lpReturnedString, nSize, lpFileName);
    }

    internal static unsafe int rcsvcGetValidRuncode(
        sbyte* pszIniPath,
        sbyte* pszBaseKey,
        sbyte* pszProd,
        sbyte* pszSuppressKey,
        int* rResult,
        int* rOpts,
        int* rSerial,
        sbyte** rpszCompany)
    {
        return rcsvcGetValidRuncodeVers(pszIniPath, pszBaseKey, pszProd, pszSuppressKey, rResult, rOpts, rSerial, rpszCompany, 0, 1, 0);
    }

    /// <summary>
    /// Wraps the quiet check so that a failure also runs rcsvcInformFail before returning 0.
    /// </summary>
    internal static unsafe int rcsvcStdTest(sbyte* pszBaseKey, sbyte* pszProd, int* rOpts)
    {
        if (0 == rcsvcStdTestQuiet(pszBaseKey, pszProd, rOpts))
        {
            rcsvcInformFail();
            return 0;
        }

        return 1;
    }

    /// <summary>
    /// Counts one page in the counter at tk + 976.
    /// </summary>
    internal static unsafe void rcsvcPgLimPageDone()
    {
        ++*(int*)((byte*)tk + 976);
    }

    /// <summary>
    /// The page count is reported and reset only when the int at tk + 936 is non-zero; otherwise
    /// pages keep accumulating across jobs.
    /// </summary>
    internal static unsafe void rcsvcPgLimJobDone()
    {
        if (0 != *(int*)((byte*)tk + 936))
        {
            rcsvcReportJobPages((uint)*(int*)((byte*)tk + 976));
            *(int*)((byte*)tk + 976) = 0;
        }
    }

    /// <summary>
    /// From "\\server\share\path" writes "\\server" to pszDst and returns 1. A source that is not a
    /// UNC path, or is just the two backslashes, returns 0 with pszDst untouched; "\\\x" writes the
    /// two backslashes but returns 0. pszDst needs room for the server name plus three bytes.
    /// </summary>
    internal static unsafe int GetUncServer(sbyte* pszDst, sbyte* pszSrc)
    {
        if (*pszSrc == '\\' && pszSrc[1] == '\\')
        {
            sbyte* src = pszSrc + 2;
            if (*src != 0)
            {
                pszDst[0] = 92;
                pszDst[1] = pszSrc[1];

                int length = 2;
                while (*src != 0 && *src != 92)
                {
                    pszDst[length] = *src;
                    ++length;
                    ++src;
                }

                pszDst[length] = 0;
                return length > 2 ? 1 : 0;
            }
        }

        return 0;
    }

    internal static int TestLocalPipe()
    {
        return rcrmTestLocalPipe();
    }

    /// <summary>
    /// A path is absolute when it starts with a backslash or has a drive colon as its second
    /// character, so "C:file" counts as absolute and "/dir" or an empty string as relative. The
    /// second character is read only when the first is not the terminator.
    /// </summary>
    internal static unsafe int IsRelativePath(sbyte* ppath)
    {
        sbyte first = *ppath;
        if (0 != first && (first == 92 || ppath[1] == ':'))
        {
            return 0;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Returns a pointer into ppath just after the last ':' or '\'. "C:\a\b.txt" yields "b.txt", a
    /// path with neither yields the whole string, and "C:\dir\" yields the empty tail.
    /// </summary>
    internal static unsafe sbyte* FindFileName(sbyte* ppath)
    {
        sbyte* i = ppath;
        sbyte* fileName = ppath;
        sbyte ch = *ppath;
        if (ch != 0)
        {
            do
            {
                if (58 == ch || 92 == ch)
                {
                    fileName = i + 1;
                }

                ++i;
                ch = *i;
            }
            while (0 != ch);
        }

        return fileName;
    }

    /// <summary>
    /// Returns the text after the last dot of the final path component, but only when it is exactly
    /// three characters: "x.txt" gives "txt", while "x.html", "x." and "a.b\file" give null.
    /// </summary>
    internal static unsafe sbyte* FindThreeLetterExtension(sbyte* ppath)
    {
        sbyte* cur = ppath;
        sbyte* extension = null;
        sbyte ch = *ppath;
        if (ch != 0)
        {
            do
            {
                if (58 != ch && 92 != ch)
                {
                    if (46 == ch)
                    {
                        extension = cur + 1;
                    }
                }
                else
                {
                    // A separator clears any dot seen so far, so a dot in a directory name is not
                    // taken as the file's extension.
                    extension = null;
                }

                ++cur;
                ch = *cur;
            }
            while (0 != ch);

            if (null != extension)
            {
                sbyte* end = extension;
                if (*extension != 0)
                {
                    do
                    {
                        ++end;
                    }
                    while (0 != *end);
                }

                if (3 == end - extension)
                {
                    return extension;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Inverse of MmddyyToDayIndex on a calendar of twelve 31-day months from 1980. Index 9376 is
    /// 25 years and remainder 76, month 2 and day 14 zero-based; the arithmetic gives 295 * 100 +
    /// 2005 = 31505, read as 03/15/05. Subtracting year / 100 before adding the full year leaves
    /// only its last two digits.
    /// </summary>
    internal static uint DayIndexToMmddyy(uint ad)
    {
        uint years = ad / 372u;
        int year = (int)years + 1980;
        ad -= years * 372u;
        return (ad + (ad / 31u * 69u - (uint)(year / 100)) + 101u) * 100u + (uint)year;
    }

    /// <summary>
    /// Parses an mmddyy number into a day index where every month counts as 31 days: 31505 gives
    /// month 2 and day 14 zero-based, year 2005, and index (25 * 12 + 2) * 31 + 14 = 9376.
    /// </summary>
    internal static unsafe int MmddyyToDayIndex(uint num, uint* rad)
    {
        uint monthPart = num / 10000u;
        int month = (int)monthPart - 1;
        num -= monthPart * 10000u;
        uint dayPart = num / 100u;
        int day = (int)dayPart - 1;
        int year = (int)num - (int)dayPart * 100;
        int century;
        // Two-digit years 70 to 99 mean 19xx and 00 to 69 mean 20xx; the later check then rejects
        // 1970 to 1979.
        if (year >= 70)
        {
            century = 1900;
        }
        else
        {
            century = 2000;
        }

        year = century + year;
        // The unsigned casts turn a zero month or day into a huge value, so one comparison per
        // field rejects both ends. Day lengths are not checked per month, so 02/31 is accepted.
        if ((uint)month <= 11u && (uint)day <= 30u && year >= 1980)
        {
            *rad = (uint)(((year - 1980) * 12 + month) * 31 + day);
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Expects exactly ndigs digits followed by ':', as in "1234:" with ndigs 4. An empty string
    /// returns 0 without counting. Otherwise *ppar is incremented, and each rejection increments
    /// *pinv and calls za with clpar and a reason code. *rval is 0 unless the field is accepted.
    /// </summary>
    internal static unsafe int ParseNumberedField(sbyte* s, int ndigs, int clpar, int* pinv, int* ppar, uint* rval)
    {
        *rval = 0;

        if (0 == *s)
        {
            return 0;
        }

        int result = 1;
        ++*ppar;
        uint value = 0u;
        int digits = 0;

        sbyte ch = *s;
        if (ch >= '0')
        {
            while (ch <= '9')
            {
                value = (uint)ch + (value * 10u) - 48u;
                ++digits;
                ch = s[digits];
                if (ch < '0')
                {
                    break;
                }
            }
        }

        // Too few digits, a longer number or a missing colon is one rejection; a well-formed
        // prefix is then rejected only if aaf(s, 0) returns 0.
        if (digits == ndigs && s[digits] == ':')
        {
            if (0 == aaf(s, 0))
            {
                za(clpar, 8);
                ++*pinv;
                result = 0;
            }
            else
            {
                *rval = value;
            }
        }
        else
        {
            za(clpar, 2);
            ++*pinv;
            result = 0;
        }

        return result;
    }

    internal static unsafe void WriteProfileValue(sbyte* pszKey, sbyte* pszValue)
    {
        WritePrivateProfileStringA((sbyte*)((byte*)tk + 832), pszKey, pszValue, (sbyte*)tc);
    }

    /// <summary>
    /// zi is called on the parameter block at tk + 908 before zg's result on the same block is
    /// returned.
    /// </summary>
    internal static unsafe int CheckStoredParams()
    {
        zi((paramR*)((byte*)tk + 908));
        return zg((paramR*)((byte*)tk + 908));
    }

    /// <summary>
    /// Applies only to a block whose first int is 2; any other kind returns 0. Slot 1 is compared
    /// against tk + 964 and slots 2 and 3 against today's day index. The first limit exceeded is
    /// reported and sets result 11 or 12, and the call returns 1.
    /// </summary>
    internal static unsafe int CheckParamLimits(paramR* pp, int cls, uint ad_today)
    {
        if (*(int*)pp != 2)
        {
            return 0;
        }

        // The comparisons are unsigned, so a negative stored value counts as larger than any
        // limit.
        if ((uint)(*((int*)pp + 1)) > (uint)(*(int*)((byte*)tk + 964)))
        {
            za(cls, 3);
            SetResult(11);
            return 1;
        }

        if ((uint)(*((int*)pp + 2)) > ad_today)
        {
            za(cls + 1, 7);
            SetResult(12);
            return 1;
        }

        if ((uint)(*((int*)pp + 3)) > ad_today)
        {
            za(cls + 2, 7);
            SetResult(12);
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Returns the larger of a and b. A difference clears *rZeroIfDiff and calls za with par + 40,
    /// but equal values leave it unchanged, so a caller that starts it non-zero learns whether any
    /// of several pairs differed.
    /// </summary>
    internal static unsafe uint MaxAndFlagDiff(uint a, uint b, int par, int* rZeroIfDiff)
    {
        if (a != b)
        {
            *rZeroIfDiff = 0;
            za(par + 40, 4);
        }

        return a >= b ? a : b;
    }

    /// <summary>
    /// Appends a backslash unless the path is empty or already ends in '\' or ':': "C:\data"
    /// becomes "C:\data\", "C:" is unchanged. The buffer needs two spare bytes past the
    /// terminator's position.
    /// </summary>
    internal static unsafe void assureBackslash(sbyte* p)
    {
        sbyte ch = *p;
        int length = 0;
        if (ch != 0)
        {
            sbyte last;
            do
            {
                last = ch;
                ++length;
                ++p;
                ch = *p;
            }
            while (ch != 0);

            if (length != 0 && last != 92 && last != 58)
            {
                *p = 92;
                p[1] = 0;
            }
        }
    }

    /// <summary>
    /// Uses the same scale as MmddyyToDayIndex with a four-digit year and one-based month and day;
    /// 736592 is 1980 * 372 + 31 + 1, so 1980-01-01 gives 0 and 2005-03-15 gives 9376. The ushort
    /// result holds dates up to about 2156.
    /// </summary>
    internal static ushort DateToDayIndex(int year, int month, int day)
    {
        return (ushort)(day + (year * 12 + month) * 31 - 736592);
    }

    /// <summary>
    /// Stores res at tk + 896; when the int at tk + 936 is set and the one at tk + 1012 is clear,
    /// it also calls za(60, 9) and zb(ym()). Always returns 0, so callers can return it directly.
    /// </summary>
    internal static unsafe int SetResult(int res)
    {
        *(int*)((byte*)tk + 896) = res;
        if (0 != *(int*)((byte*)tk + 936) && 0 == *(int*)((byte*)tk + 1012))
        {
            za(60, 9);
            zb(ym());
        }

        return 0;
    }

    /// <summary>
    /// Takes the per-user data file name and cuts it just after the last backslash, leaving the
    /// folder with its trailing separator. A name without a backslash leaves an empty string.
    /// </summary>
    internal static unsafe void GetAppDataFolder(sbyte* rpath, int len)
    {
        appdataGetAppDataFileName(null, rpath, (uint)len);
        sbyte* lastSlash = strrchr(rpath, 92);
        if (null != lastSlash)
        {
            lastSlash[1] = 0;
        }
        else
        {
            *rpath = 0;
        }
    }

    /// <summary>
    /// Requires exactly nd leading digits; reading stops once nd are taken, so "12345" with nd 4
    /// gives 1234 and ignores the fifth. Fewer digits return 0 and leave *rval unchanged.
    /// </summary>
    internal static unsafe int ParseFixedDigits(sbyte* p, int nd, int* rval)
    {
        sbyte ch = *p;
        int digits = 0;
        int value = 0;

        if (ch >= '0')
        {
            while (ch <= '9' && digits < nd)
            {
                ++digits;
                value = ch + (value * 10) - 48;
                ++p;
                ch = *p;
                if (ch < '0')
                {
                    break;
                }
            }
        }

        if (digits != nd)
        {
            return 0;
        }

        *rval = value;

        return 1;
    }

    /// <summary>
    /// The cursor moves past the digits only on success, so on failure the caller can retry another
    /// format from the same place.
    /// </summary>
    internal static unsafe int ParseFixedDigitsAdvance(sbyte** ps, int nd, int* rval)
    {
        int result = ParseFixedDigits(*ps, nd, rval);
        if (0 != result)
        {
            *ps += nd;
        }

        return result;
    }

    /// <summary>
    /// The counter at tk + 944 allows three retries: the first three calls return 1 and count up,
    /// and from the fourth on the call returns 0 and sets result 15. The counter is not reset here.
    /// Every call records tcode at tk + 948 and calls aak.
    /// </summary>
    internal static unsafe int RegisterFailure(int tcode)
    {
        za(80, tcode);

        int result;
        rcodeCtxR* ctx = (rcodeCtxR*)((byte*)tk + 944);
        uint tries = (uint)*(int*)ctx;

        if (tries < 3u)
        {
            result = 1;
            *(int*)ctx = (int)tries + 1;
        }
        else
        {
            result = 0;
            SetResult(15);
        }

        *(int*)((byte*)tk + 948) = tcode;

        aak();

        return result;
    }

    /// <summary>
    /// Runs only while tv is non-negative: it sends byte 22 followed by tv as a two-byte word,
    /// calls aaw with tr and 1, then sets tv to -1 so a repeated call sends nothing.
    /// </summary>
    internal static void rcrmJobCancel()
    {
        if (tv >= 0)
        {
            tr = 0;
            putByte(rcRunCode, 22);
            SendWord(tv);
            aaw(tr, 1);
            tv = -1;
        }
    }

    /// <summary>
    /// -1, the Win32 invalid handle value, marks ub as closed, so calling this again does nothing.
    /// </summary>
    internal static unsafe void ClosePipeHandle()
    {
        if ((nint)ub != -1)
        {
            CloseHandle(ub);
            ub = (void*)(-1);
        }
    }

    /// <summary>
    /// Sends each byte of the string and then one zero byte, so the receiver can find the end
    /// without a length.
    /// </summary>
    internal static unsafe void SendString(sbyte* pszStr)
    {
        sbyte ch = *pszStr;

        if (0 != ch)
        {
            do
            {
                putByte(rcRunCode, (byte)ch);
                ++pszStr;
                ch = *pszStr;
            }
            while (0 != ch);
        }

        putByte(rcRunCode, 0);
    }

    /// <summary>
    /// Sends the low 16 bits high byte first: 300 goes out as 1 then 44.
    /// </summary>
    internal static void SendWord(int val)
    {
        putByte(rcRunCode, (byte)(val >> 8));
        putByte(rcRunCode, (byte)val);
    }

    /// <summary>
    /// Big-endian readers: bytes 01 02 03 04 give 0x01020304. A first byte of 0x80 or more makes
    /// the 32-bit result negative.
    /// </summary>
    internal static unsafe int ReadBigEndian16(byte* ps)
    {
        return *ps << 8 | ps[1];
    }

    internal static unsafe int ReadBigEndian32(byte* ps)
    {
        return ((*ps << 8 | ps[1]) << 8 | ps[2]) << 8 | ps[3];
    }

    internal static unsafe int PtRegCreateKeyA(HKEY__* hKey, sbyte* pKey, HKEY__** rKey)
    {
        return PtRegCreateKeyExA(hKey, pKey, rKey, 0);
    }

    /// <summary>
    /// Record layout: two SIDs at offsets 0 and 4 released with FreeSid, and two LocalAlloc blocks
    /// at 8 and 12 released with LocalFree; null slots are skipped. The slots are not cleared, so
    /// one record must not be freed twice. Returns null for the caller to store over its own
    /// pointer.
    /// </summary>
    internal static unsafe void* FreeSecurityAccess(sa_accR* psacc)
    {
        void* firstSid = (void*)*(int*)psacc;
        if (null != firstSid)
        {
            FreeSid(firstSid);
        }

        void* secondSid = (void*)*(int*)((byte*)psacc + 4);
        if (null != secondSid)
        {
            FreeSid(secondSid);
        }

        void* firstBlock = (void*)*(int*)((byte*)psacc + 8);
        if (null != firstBlock)
        {
            LocalFree(firstBlock);
        }

        void* secondBlock = (void*)*(int*)((byte*)psacc + 12);
        if (null != secondBlock)
        {
            LocalFree(secondBlock);
        }

        return null;
    }

    internal static unsafe uint appdataGetDataPathFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize, int bAsUser)
    {
        return 0 != bAsUser ? UserAppDataFileName(hModule, lpFilename, nSize) : CommonAppDataFileName(hModule, lpFilename, nSize);
    }

    /// <summary>
    /// Returns 1 unconditionally, so appdataGetAppDataFileName always resolves to the per-user data
    /// path.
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
    /// Same parsing and results as GetUncServer, from "\\server\share" to "\\server".
    /// </summary>
    internal static unsafe int GetUncServerName(sbyte* pszDst, sbyte* pszSrc)
    {
        if (*pszSrc == '\\' && pszSrc[1] == '\\')
        {
            sbyte* src = pszSrc + 2;
            if (*src != 0)
            {
                pszDst[0] = 92;
                pszDst[1] = pszSrc[1];

                int length = 2;
                while (*src != 0 && *src != 92)
                {
                    pszDst[length] = *src;
                    ++length;
                    ++src;
                }

                pszDst[length] = 0;
                return length > 2 ? 1 : 0;
            }
        }

        return 0;
    }

    /// <summary>
    /// Only the low 16 bits of the sum are kept in um.
    /// </summary>
    internal static void startEncrypt(ushort wKey)
    {
        um = (ushort)(wKey + 55511u);
    }

    /// <summary>
    /// Packs the length and the low five bits of the first three and last three characters into a
    /// 21-bit value, shifting three bits per step so neighbouring fields overlap by addition. The
    /// indexing assumes at least three characters.
    /// </summary>
    internal static unsafe uint deriveFontUnlockCode(sbyte* s)
    {
        sbyte* end = s;
        sbyte first = *s;
        if (0 != first)
        {
            do
            {
                ++end;
            }
            while (0 != *end);
        }

        int length = (int)(end - s);

        return (uint)((((((length * 8 + (first & 31)) * 8 + (s[1] & 31)) * 8 + (s[2] & 31)) * 8 + (s[length - 3] & 31)) * 8 + (s[length - 2] & 31)) * 8 + (s[length - 1] & 31) & 0x1FFFFF);
    }

    /// <summary>
    /// Copies exactly n digits and a terminator, then advances the caller's cursor. A non-digit
    /// returns 0 and leaves the cursor unmoved, but digits already copied stay in pDst without a
    /// terminator.
    /// </summary>
    internal static unsafe int CopyDigits(sbyte** ppSrc, sbyte* pDst, int n)
    {
        sbyte* src = *ppSrc;
        while (0 != n)
        {
            --n;
            sbyte ch = *src;
            if (ch < '0' || ch > '9')
            {
                return 0;
            }

            *pDst = ch;
            ++pDst;
            ++src;
        }

        *pDst = 0;
        *ppSrc = src;

        return 1;
    }

    /// <summary>
    /// 528 is 11 * '0', so this equals (p[0] - '0') * 10 + (p[1] - '0'): "42" gives 2 + 520 -
    /// 528... wait, 50 + 520 - 528 = 42. Neither character is checked to be a digit.
    /// </summary>
    internal static unsafe int TwoDigitValue(sbyte* p)
    {
        return p[1] + (*p * 10) - 528;
    }

    /// <summary>
    /// Returns 0 only when the string ends in exactly three digits below 800 preceded by '-' that
    /// is not the first character: "AB-123" gives 0, while "AB-812", "AB-0123" and "-123" give 1.
    /// </summary>
    internal static unsafe int CheckSerialSuffix(sbyte* p)
    {
        int length = 0;
        if (*p != 0)
        {
            do
            {
                ++length;
            }
            while (0 != p[length]);
        }

        int pos = length - 1;
        int value = 0;
        int factor = 1;
        if (pos >= 0)
        {
            int digits = 0;
            do
            {
                sbyte ch = p[pos];
                if (ch < '0' || ch > '9')
                {
                    break;
                }

                value = (ch - '0') * factor + value;
                factor *= 10;
                --pos;
                ++digits;
            }
            while (pos >= 0);

            if (3 == digits && pos > 0 && p[pos] == 45 && value < 800)
            {
                return 0;
            }
        }

        return 1;
    }

    /// <summary>
    /// Seeds uq with the full seed and uo with its low 16 bits, and zeroes up before a stream is
    /// checksummed.
    /// </summary>
    internal static void crcGenFromStreamInit(uint seed)
    {
        uq = seed;
        uo = (ushort)seed;
        up = 0;
    }

    /// <summary>
    /// When up is positive, checksumFlush runs first so pending input is folded in before uq is
    /// handed back.
    /// </summary>
    internal static unsafe void crcGenFromStreamFinish(uint* rval)
    {
        if (up > 0)
        {
            checksumFlush(rcRunCode);
        }

        *rval = uq;
    }

    /// <summary>
    /// Builds a dialog template in movable global memory and returns a 20-byte control record:
    /// offset 0 memory handle, 4 locked pointer or 0, 8 capacity, 12 bytes used rounded to 4, 16
    /// unrounded header size. Returns null when either allocation fails; the template is left
    /// unlocked.
    /// </summary>
    internal static unsafe void* inmemdlgOpen(tagRECT* pR, sbyte* pszTitle)
    {
        privR* dlg = (privR*)GlobalAlloc(64u, 20u);
        if (null != dlg)
        {
            int titleLength = lstrlenA(pszTitle);
            // The header is the 18-byte fixed part, the empty menu and class words and the title
            // in UTF-16 with its terminator: 18 + 2 + 2 + 2 * length + 2.
            int headerSize = 2 * titleLength + 24;

            *(int*)((byte*)dlg + 12) = headerSize;
            *(int*)((byte*)dlg + 16) = headerSize;

            // Items that follow must start on a 4-byte boundary, so the used size is rounded up: a
            // five-character title gives 34 rounded to 36.
            int remainder = headerSize % 4;
            if (0 != remainder)
            {
                *(int*)((byte*)dlg + 12) = headerSize - remainder + 4;
            }

            int capacity = *(int*)((byte*)dlg + 12) + 1024;

            *(int*)((byte*)dlg + 8) = capacity;

            // Flags 66 request movable, zero-filled memory, with 1024 bytes of headroom for items:
            // 36 + 1024 = 1060 for the example title. The zero fill also supplies the title's
            // terminator, since the conversion writes no terminator itself.
            void* memory = GlobalAlloc(66u, (uint)capacity);
            *(int*)dlg = (int)memory;
            if (null != memory)
            {
                // Fills the fixed template: offset 0 style, 4 extended style, 8 item count, then
                // x, y, width and height in dialog units from the pixel rectangle.
                DLGTEMPLATE* template = (DLGTEMPLATE*)LockTemplate(dlg);
                *(int*)((byte*)template + 4) = 0;
                *(int*)template = -1865938816;
                *(short*)((byte*)template + 8) = 0;
                *(short*)((byte*)template + 10) = (short)PixelsToDialogUnits(*(int*)pR);
                *(short*)((byte*)template + 12) = (short)PixelsToDialogUnits(*(int*)((byte*)pR + 4));
                *(short*)((byte*)template + 14) = (short)PixelsToDialogUnits(*(int*)((byte*)pR + 8) - *(int*)pR);
                *(short*)((byte*)template + 16) = (short)PixelsToDialogUnits(*(int*)((byte*)pR + 12) - *(int*)((byte*)pR + 4));

                ushort* extra = (ushort*)((byte*)template + 18);
                *(short*)extra = 0;
                *(short*)((byte*)extra + 2) = 0;
                // Converts the title with the ANSI code page, writing exactly titleLength UTF-16
                // characters after the menu and class words.
                MultiByteToWideChar(0u, 1u, pszTitle, titleLength, (char*)((byte*)extra + 4), 1024);
            }
            else
            {
                GlobalFree(dlg);
                dlg = null;
            }
        }

        // Releases the lock taken during setup; a null dlg is accepted here.
        UnlockTemplate(dlg);
        return dlg;
    }

    /// <summary>
    /// Unlocks, then frees the template memory and the control record; null is ignored.
    /// </summary>
    internal static unsafe void inmemdlgDispose(void* pHandle)
    {
        if (null != pHandle)
        {
            UnlockTemplate((privR*)pHandle);
            GlobalFree((void*)*(int*)pHandle);
            GlobalFree(pHandle);
        }
    }

    /// <summary>
    /// Returns the locked template; it stays locked until ReserveTemplateSpace grows it or
    /// inmemdlgDispose releases it.
    /// </summary>
    internal static unsafe void* inmemdlgGetHandle(void* pHandle)
    {
        return LockTemplate((privR*)pHandle);
    }

    /// <summary>
    /// 128 and 130 are the predefined button and static class ordinals; style 0 is a push button
    /// and 3 an automatic check box. The static control takes id -1.
    /// </summary>
    internal static unsafe int inmemdlgAddButton(void* pHandle, tagRECT* pR, sbyte* pszTitle, int id)
    {
        return AddDialogItem(pHandle, pR, pszTitle, id, 128, 0);
    }

    internal static unsafe int inmemdlgAddCheckBox(void* pHandle, tagRECT* pR, sbyte* pszTitle, int id)
    {
        return AddDialogItem(pHandle, pR, pszTitle, id, 128, 3);
    }

    internal static unsafe int inmemdlgAddStatic(void* pHandle, tagRECT* pR, sbyte* pszTitle)
    {
        return AddDialogItem(pHandle, pR, pszTitle, -1, 130, 0);
    }

    /// <summary>
    /// Locks at most once and caches the pointer, so repeated calls return the same address without
    /// adding lock counts.
    /// </summary>
    internal static unsafe void* LockTemplate(privR* pv)
    {
        if (null == pv)
        {
            return null;
        }

        if (null == (void*)*(int*)((byte*)pv + 4))
        {
            *(int*)((byte*)pv + 4) = (int)GlobalLock((void*)*(int*)pv);
        }

        return (void*)*(int*)((byte*)pv + 4);
    }

    internal static unsafe void UnlockTemplate(privR* pv)
    {
        if (pv != null && null != (void*)*(int*)((byte*)pv + 4))
        {
            GlobalUnlock((void*)*(int*)pv);
            *(int*)((byte*)pv + 4) = 0;
        }
    }

    /// <summary>
    /// Returns a pointer to nneed newly reserved bytes at the end of the template, growing the
    /// block when needed. The pointer is only good until the next growth, because reallocation can
    /// move the block.
    /// </summary>
    internal static unsafe void* ReserveTemplateSpace(privR* pv, int nneed)
    {
        if (null == pv)
        {
            return null;
        }

        // Growth leaves 1024 bytes of headroom past the request: used 36, capacity 1060 and a
        // 1100-byte request give 2160.
        if (*(int*)((byte*)pv + 12) + nneed > *(int*)((byte*)pv + 8))
        {
            UnlockTemplate(pv);
            int capacity = nneed + *(int*)((byte*)pv + 12) + 1024;
            // The block is unlocked first so it can move. On failure null is returned and the old
            // block, capacity and used size stay as they were.
            void* memory = GlobalReAlloc((void*)*(int*)pv, (uint)capacity, 66u);
            if (null == memory)
            {
                return null;
            }

            *(int*)((byte*)pv + 8) = capacity;
            *(int*)pv = (int)memory;
        }

        sbyte* space = (sbyte*)LockTemplate(pv);
        if (null != space)
        {
            int used = *(int*)((byte*)pv + 12);
            space += used;
            *(int*)((byte*)pv + 12) = used + nneed;
        }

        return space;
    }

    /// <summary>
    /// Halves the pixel value, truncating toward zero: 300 gives 150 and -3 gives -1.
    /// </summary>
    internal static int PixelsToDialogUnits(int dim)
    {
        return (dim << 1) / 4;
    }

    /// <summary>
    /// Dialog procedure for a check-box prompt: closes with 2 when check box id 3 is ticked at OK,
    /// 1 when it is not, and 0 on Cancel.
    /// </summary>
    internal static unsafe int CheckBoxDialogProc(HWND__* hDlg, uint message, uint wParam, int lParam)
    {
        switch (message)
        {
            // Returning 1 for the initialisation message lets the system set the default focus.
            case 272:
                return 1;

            case 273:
                switch (wParam)
                {
                    case 1u:
                        // The whole wParam is compared, so only the zero notification code, which
                        // button clicks send, reaches these cases.
                        int result = IsDlgButtonChecked(hDlg, 3) == 0u ? 1 : 2;
                        EndDialog(hDlg, result);
                        return 1;

                    case 2u:
                        EndDialog(hDlg, 0);
                        return 1;

                    case 3u:
                        return 1;
                }

                return 0;
        }

        return 0;
    }
}
