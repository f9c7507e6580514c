// The TNX tools' own records, laid out as the code's raw offsets read them (32-bit: a pointer field is
// 4 bytes and holds arena memory, which lies below 2 GiB).
using System.Runtime.InteropServices;

/// <summary>List header: the strings in row then x order, and the lines tnxobjlistSort builds over them.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct txHeadR
{
    public int dpi;
    public int strings;     // txoStrR*
    public int lines;       // txoLineR*
    public int tolerance;
    public int debold;
}

/// <summary>One positioned string, malloc(40).</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct txoStrR
{
    public int next;        // txoStrR*
    public int x;
    public int y;
    public int length;
    public int width;
    public int height;
    public int hmi;
    public int dirccw;
    public int text;        // sbyte*, malloc'd
    public int finx;
}

/// <summary>One line: its y and its first string, malloc(12).</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct txoLineR
{
    public int next;        // txoLineR*
    public int y;
    public int first;       // txoStrR*
}

/// <summary>Grid search state, read as ints [0]..[18].</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct txGridSrchR
{
    public int strings;     // [0] txoStrR*, the sorted string list
    public int minCellWidth;
    public int fallbackStepX; // [2] x step used when no pitch is found
    public int minCellHeight;
    public int reserved4;
    public int maxCellWidth;
    public int maxCellHeight;
    public int reserved7;
    public int minX;        // [8]..[11] extents: left, top, right edge, bottom edge
    public int minY;
    public int maxX;
    public int maxY;
    public int stepX;
    public int cellWidth;   // [13], [14]
    public int cellHeight;
    public int originX;     // [15], [16]
    public int originY;
    public int columns;     // [17], [18]
    public int rows;
}

/// <summary>Font record: only the size at +16 is read.</summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
internal struct FontStrT
{
    [FieldOffset(16)] public int size;
}

/// <summary>Stored licence parameters: kind (2 = limits), a count limit and two dates (day indexes).</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct paramR
{
    public int kind;
    public uint count;
    public uint date1;
    public uint date2;
}

/// <summary>The failure record in the run-code context: its first int counts failures.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct rcodeCtxR
{
    public int failures;
}

/// <summary>In-memory dialog handle, GlobalAlloc(64, 20).</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct privR
{
    public int memory;      // HGLOBAL
    public int locked;      // locked pointer or 0
    public int capacity;
    public int used;
    public int headerSize;
}

/// <summary>Security pieces freed by FreeSecurityAccess: two SIDs and two LocalAlloc blocks.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct sa_accR
{
    public int sid1;
    public int sid2;
    public int block1;
    public int block2;
}
