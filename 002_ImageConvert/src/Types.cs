/*
 * The code allocates these native blocks with malloc and reads them at fixed byte offsets. Each
 * Size must keep matching the layout those offsets assume.
 */
using System.Runtime.InteropServices;

// The part's own native types. The code reaches them by raw byte offsets (32-bit layouts), so most
// carry only their size.
[StructLayout(LayoutKind.Sequential, Size = 228)]
internal struct tagFileStruct
{
}

[StructLayout(LayoutKind.Sequential, Size = 164)]
internal struct tagTiffStruct
{
}

[StructLayout(LayoutKind.Sequential, Size = 24652)]
internal struct tagLZWCONTEXT
{
}

/// <summary>
/// A 12-byte TIFF directory entry: tag, field type, value count, and the value or its offset.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct tagDirStruct
{
    internal ushort tag;
    internal ushort type;
    internal int count;
    internal int value;
}

/// <summary>
/// The reader writes +16, +836/+840 resolution, +852/+856 size and +872 bits per pixel. The
/// converter writes +832 and +844 and reads +812/+816 page size, and the PCL writer reads the paper
/// code at +808.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 876)]
internal struct imgWritePageInfoR
{
}

/// <summary>
/// +16, +20 and +24 hold the current page's source, 1-bit and error row buffers.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct jobR
{
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct progR
{
}

[StructLayout(LayoutKind.Sequential, Size = 160)]
internal struct ctxR
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct logOptsR
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct paramR
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct pmC
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct pm_elem_t
{
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct privR
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct sa_accR
{
}

[StructLayout(LayoutKind.Sequential, Size = 0x730)]
internal struct pdfInfoR
{
}

/// <summary>
/// Two 36-byte strings followed by nine ints, 108 bytes in all.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct pdfPrefsPermsR
{
    internal fixed sbyte szOwnerPassword[36];
    internal fixed sbyte szUserPassword[36];
    internal int scale;
    internal int scalepct;
    internal int pagemode;
    internal int startpage;
    internal int pagelayout;
    internal int flags;
    internal int bencrypt;
    internal int encryptbits;
    internal int permissions;
}
