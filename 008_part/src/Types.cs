// The viewer's own types and the libjpeg structs it carries. The code reaches their fields by raw
// 32-bit offsets, so each type only fixes the size those offsets need.
using System.Runtime.InteropServices;

/// <summary>
/// The members carry no explicit values, so they are 0, 1 and 2 in declaration order. With the
/// default int underlying type, a style written to or read from a raw 4-byte slot maps onto them
/// directly.
/// </summary>
public enum ePTVBMStyle
{
    /// <summary>
    /// Because it is 0, Style0 is also what default(ePTVBMStyle) gives, and what zero-filled memory
    /// reads as when taken as this enum.
    /// </summary>
    Style0,
    Style1,
    Style2
}

// +0 CImgMan*, +4 bitmap view style.
[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct CPtv { }

// +8 status; +12.. the DIL objects, one per reader (TIFF, BMP, PCX, JPEG).
[StructLayout(LayoutKind.Sequential, Size = 216)]
public struct CImgMan { }

// +0 reader index, +4 last error.
[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct CImgDil { }

/// <summary>
/// With no fields, Size alone sets both sizeof and the marshalled size. Each reader DIL here is
/// therefore 8 bytes, the same as CImgDil, and pointer arithmetic over them steps by 8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct CTifDil { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct CJpgDil { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct CBmpDil { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct CPcxDil { }

[StructLayout(LayoutKind.Sequential, Size = 420)]
public struct vpImageData { }

[StructLayout(LayoutKind.Sequential, Size = 28)]
public struct ImageIO { }

[StructLayout(LayoutKind.Sequential, Size = 88)]
public struct tagINTERNALINFO { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct tagSTATUS { }

[StructLayout(LayoutKind.Sequential, Size = 216)]
public struct tagFileStruct { }

[StructLayout(LayoutKind.Sequential, Size = 160)]
public struct tagTiffStruct { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
public struct tagDirStruct { }

[StructLayout(LayoutKind.Sequential, Size = 24652)]
public struct tagLZWCONTEXT { }

[StructLayout(LayoutKind.Sequential, Size = 40)]
public struct tagScaleInfo { }

[StructLayout(LayoutKind.Sequential, Size = 1072)]
public struct tagBmpFileStruct { }

[StructLayout(LayoutKind.Sequential, Size = 696)]
public struct tagPcxFileStruct { }

[StructLayout(LayoutKind.Sequential, Size = 656)]
public struct tagJpgFileStruct { }

/// <summary>
/// In libjpeg these common fields lead jpeg_decompress_struct, so a pointer to the 464-byte
/// decompress struct can also be read through this 24-byte view.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
public struct jpeg_common_struct { }

[StructLayout(LayoutKind.Sequential, Size = 464)]
public struct jpeg_decompress_struct { }

[StructLayout(LayoutKind.Sequential, Size = 84)]
public struct jpeg_component_info { }

[StructLayout(LayoutKind.Sequential, Size = 40)]
public struct my_source_mgr { }

[StructLayout(LayoutKind.Sequential, Size = 116)]
public struct my_coef_controller_c { }

[StructLayout(LayoutKind.Sequential, Size = 160)]
public struct my_upsampler { }

/// <summary>
/// The plain and _a variants are separate types of different sizes: 160 and 48 bytes here, and
/// likewise 84 and 48 for my_cquantizer. A block allocated or copied as one cannot stand in for the
/// other.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48)]
public struct my_upsampler_a { }

[StructLayout(LayoutKind.Sequential, Size = 84)]
public struct my_cquantizer { }

[StructLayout(LayoutKind.Sequential, Size = 48)]
public struct my_cquantizer_a { }

[StructLayout(LayoutKind.Sequential, Size = 32)]
public struct my_jetready_deconverter { }

[StructLayout(LayoutKind.Sequential, Size = 168)]
public struct my_marker_reader { }

[StructLayout(LayoutKind.Sequential, Size = 84)]
public struct my_memory_mgr { }

/// <summary>
/// Both virtual-array controls are 52 bytes yet remain separate types, so turning a pointer to one
/// into the other needs an explicit cast.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 52)]
public struct jvirt_sarray_control { }

[StructLayout(LayoutKind.Sequential, Size = 52)]
public struct jvirt_barray_control { }

[StructLayout(LayoutKind.Sequential, Size = 28)]
public struct backing_store_struct { }

[StructLayout(LayoutKind.Sequential, Size = 32)]
public struct box { }

// 64 coefficients.
[StructLayout(LayoutKind.Sequential, Size = 128)]
public struct JBLOCK { }

// A row of 32 histogram cells.
[StructLayout(LayoutKind.Sequential, Size = 64)]
public struct hist1d { }

namespace c
{
    // ODITHER_MATRIX row.
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct dl { }
}
