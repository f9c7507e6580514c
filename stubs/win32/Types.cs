// Stand-in for the Windows SDK headers: the SDK types the parts pass to each other and to Win32,
// with the 32-bit layouts the code's raw offsets use.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct tagRECT
{
    public int left;
    public int top;
    public int right;
    public int bottom;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagPOINT
{
    public int x;
    public int y;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagSIZE
{
    public int cx;
    public int cy;
}

// Handle types (DECLARE_HANDLE): opaque, passed by pointer only.
[StructLayout(LayoutKind.Sequential)]
public struct HWND__
{
    public int unused;
}

[StructLayout(LayoutKind.Sequential)]
public struct HINSTANCE__
{
    public int unused;
}

[StructLayout(LayoutKind.Sequential)]
public struct HKEY__
{
    public int unused;
}

// The CRT's FILE; the code only passes the pointer that fopen returns.
[StructLayout(LayoutKind.Sequential)]
public struct _iobuf
{
    public int _ptr;
    public int _cnt;
    public int _base;
    public int _flag;
    public int _file;
    public int _charbuf;
    public int _bufsiz;
    public int _tmpfname;
}

[StructLayout(LayoutKind.Sequential)]
public struct _SECURITY_ATTRIBUTES
{
    public uint nLength;
    public int lpSecurityDescriptor;
    public int bInheritHandle;
}

[StructLayout(LayoutKind.Sequential)]
public struct _ACL
{
    public byte AclRevision;
    public byte Sbz1;
    public ushort AclSize;
    public ushort AceCount;
    public ushort Sbz2;
}

[StructLayout(LayoutKind.Sequential)]
public struct _OVERLAPPED
{
    public uint Internal;
    public uint InternalHigh;
    /// <summary>
    /// Offset and OffsetHigh are plain fields here. In the SDK's OVERLAPPED they share a union with
    /// a PVOID Pointer, which this stub does not declare.
    /// </summary>
    public uint Offset;
    public uint OffsetHigh;
    public int hEvent;
}

[StructLayout(LayoutKind.Sequential)]
public struct _SYSTEMTIME
{
    public ushort wYear;
    public ushort wMonth;
    public ushort wDayOfWeek;
    public ushort wDay;
    public ushort wHour;
    public ushort wMinute;
    public ushort wSecond;
    public ushort wMilliseconds;
}

[StructLayout(LayoutKind.Sequential)]
public struct _FILETIME
{
    public uint dwLowDateTime;
    public uint dwHighDateTime;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _SID_IDENTIFIER_AUTHORITY
{
    public fixed byte Value[6];
}

[StructLayout(LayoutKind.Sequential)]
public struct _NETRESOURCEA
{
    public uint dwScope;
    public uint dwType;
    public uint dwDisplayType;
    public uint dwUsage;
    public int lpLocalName;
    public int lpRemoteName;
    public int lpComment;
    public int lpProvider;
}

[StructLayout(LayoutKind.Sequential)]
public struct _TRUSTEE_A
{
    public int pMultipleTrustee;
    public int MultipleTrusteeOperation;
    public int TrusteeForm;
    public int TrusteeType;
    public int ptstrName;
}

[StructLayout(LayoutKind.Sequential)]
public struct _EXPLICIT_ACCESS_A
{
    public uint grfAccessPermissions;
    public int grfAccessMode;
    public uint grfInheritance;
    public _TRUSTEE_A Trustee;
}

[StructLayout(LayoutKind.Sequential, Pack = 2)]
public struct DLGTEMPLATE
{
    public uint style;
    public uint dwExtendedStyle;
    public ushort cdit;
    public short x;
    public short y;
    public short cx;
    public short cy;
}

[StructLayout(LayoutKind.Sequential)]
public struct tm
{
    public int tm_sec;
    public int tm_min;
    public int tm_hour;
    public int tm_mday;
    public int tm_mon;
    public int tm_year;
    public int tm_wday;
    public int tm_yday;
    public int tm_isdst;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _OFSTRUCT
{
    public byte cBytes;
    public byte fFixedDisk;
    public ushort nErrCode;
    public ushort Reserved1;
    public ushort Reserved2;
    public fixed byte szPathName[128];
}

[StructLayout(LayoutKind.Sequential)]
public struct _EXCEPTION_POINTERS
{
    public int ExceptionRecord;
    public int ContextRecord;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct tagBITMAP
{
    public int bmType;
    public int bmWidth;
    public int bmHeight;
    public int bmWidthBytes;
    public ushort bmPlanes;
    public ushort bmBitsPixel;
    public void* bmBits;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagBITMAPINFOHEADER
{
    public uint biSize;
    public int biWidth;
    public int biHeight;
    public ushort biPlanes;
    public ushort biBitCount;
    public uint biCompression;
    public uint biSizeImage;
    public int biXPelsPerMeter;
    public int biYPelsPerMeter;
    public uint biClrUsed;
    public uint biClrImportant;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagBITMAPINFO
{
    public tagBITMAPINFOHEADER bmiHeader;
    /// <summary>
    /// This is a single uint, where the SDK declares RGBQUAD bmiColors[1]. Both are 4 bytes, so
    /// header offsets match, but the first colour entry reads as one little-endian word with blue
    /// in its low byte.
    /// </summary>
    public uint bmiColors;
}

[StructLayout(LayoutKind.Sequential)]
public struct HDC__
{
    public int unused;
}

[StructLayout(LayoutKind.Sequential)]
public struct HFONT__
{
    public int unused;
}

[StructLayout(LayoutKind.Sequential)]
public struct HBRUSH__
{
    public int unused;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagMSG
{
    public int hwnd;
    public uint message;
    public uint wParam;
    public int lParam;
    public uint time;
    public tagPOINT pt;
}

// DEVMODEA, 156 bytes; passed by pointer only.
[StructLayout(LayoutKind.Sequential, Size = 156)]
public unsafe struct _devicemodeA
{
    public fixed byte dmDeviceName[32];
    public ushort dmSpecVersion;
    public ushort dmDriverVersion;
    public ushort dmSize;
    public ushort dmDriverExtra;
    /// <summary>
    /// dmFields is the last field named. The SDK's DEVMODEA goes on past it with the orientation
    /// and paper or position union, dmColor, dmFormName and more, which this stub leaves as unnamed
    /// padding inside the 156 bytes.
    /// </summary>
    public uint dmFields;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct tagLOGFONTA
{
    public int lfHeight;
    public int lfWidth;
    public int lfEscapement;
    public int lfOrientation;
    public int lfWeight;
    public byte lfItalic;
    public byte lfUnderline;
    public byte lfStrikeOut;
    public byte lfCharSet;
    public byte lfOutPrecision;
    public byte lfClipPrecision;
    public byte lfQuality;
    public byte lfPitchAndFamily;
    public fixed byte lfFaceName[32];
}

[StructLayout(LayoutKind.Sequential)]
public struct _PRINTER_DEFAULTSA
{
    public int pDatatype;
    public int pDevMode;
    public uint DesiredAccess;
}

[StructLayout(LayoutKind.Sequential)]
public struct _DOCINFOA
{
    public int cbSize;
    public int lpszDocName;
    public int lpszOutput;
    public int lpszDatatype;
    public uint fwType;
}

// The CRT's _finddata64i32_t (296 bytes).
[StructLayout(LayoutKind.Sequential)]
public unsafe struct _finddata64i32_t
{
    public uint attrib;
    public long time_create;
    public long time_access;
    public long time_write;
    public uint size;
    public fixed byte name[260];
}

[StructLayout(LayoutKind.Sequential)]
public struct HMENU__
{
    public int unused;
}

[StructLayout(LayoutKind.Sequential)]
public struct HMETAFILE__
{
    public int unused;
}

[StructLayout(LayoutKind.Sequential)]
public struct HENHMETAFILE__
{
    public int unused;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagCREATESTRUCTA
{
    public int lpCreateParams;
    public int hInstance;
    public int hMenu;
    public int hwndParent;
    public int cy;
    public int cx;
    public int y;
    public int x;
    public int style;
    public int lpszName;
    public int lpszClass;
    public uint dwExStyle;
}

[StructLayout(LayoutKind.Sequential)]
public struct HPALETTE__
{
    public int unused;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagXFORM
{
    public float eM11;
    public float eM12;
    public float eM21;
    public float eM22;
    public float eDx;
    public float eDy;
}

// ENHMETAHEADER, 108 bytes; passed by pointer only.
[StructLayout(LayoutKind.Sequential, Size = 108)]
public struct tagENHMETAHEADER
{
    public uint iType;
    public uint nSize;
    public tagRECT rclBounds;
    /// <summary>
    /// Only the first four fields are named. The SDK's ENHMETAHEADER continues with dSignature,
    /// nVersion, nBytes, nRecords and further fields that fill the rest of the 108 bytes, left
    /// unnamed here.
    /// </summary>
    public tagRECT rclFrame;
}

[StructLayout(LayoutKind.Sequential)]
public struct _HANDLE
{
    public int unused;
}

// CRITICAL_SECTION, 24 bytes as on 32-bit.
[StructLayout(LayoutKind.Sequential)]
public struct _RTL_CRITICAL_SECTION
{
    public int DebugInfo;
    public int LockCount;
    public int RecursionCount;
    public int OwningThread;
    public int LockSemaphore;
    public uint SpinCount;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagRGBQUAD
{
    public byte rgbBlue;
    public byte rgbGreen;
    public byte rgbRed;
    public byte rgbReserved;
}
