// The writer's own types. The code reaches their fields by raw 32-bit offsets, so each type only
// fixes the size those offsets need.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 396964)]
public struct CPdfWrite { }

[StructLayout(LayoutKind.Sequential, Size = 260)]
public struct CPdfCrypt { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
public struct MD5_CTX { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct rc4_key { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct pdfcryptOutR { }

public enum ePdfCryptType
{
    Rc4,
    Aes128,
    Aes192,
    Aes256
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct LogLines { }

[StructLayout(LayoutKind.Sequential, Size = 60)]
public struct olnodeR { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct oWalkR { }

[StructLayout(LayoutKind.Sequential, Size = 44)]
public struct Bits256 { }

[StructLayout(LayoutKind.Sequential, Size = 512)]
public struct set256 { }

[StructLayout(LayoutKind.Sequential, Size = 128)]
public struct FntHead { }

[StructLayout(LayoutKind.Sequential, Size = 28)]
public struct FntCsMgr { }

// +0 flags, +4 size x 100, +44 font name.
[StructLayout(LayoutKind.Sequential, Size = 108)]
public struct pdfwFontR { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
public struct charcodeMapR { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
public struct PTC { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
public struct CErr { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
public struct CSys { }

[StructLayout(LayoutKind.Sequential, Size = 3820)]
public struct CRunCode { }

[StructLayout(LayoutKind.Sequential, Size = 1012)]
public struct rcodeCtxR { }

[StructLayout(LayoutKind.Sequential, Size = 20)]
public struct privR { }

[StructLayout(LayoutKind.Sequential, Size = 56)]
public struct z_stream_s { }

[StructLayout(LayoutKind.Sequential, Size = 5816)]
public struct internal_state { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct ct_data_s { }

// Creator @0 [256], CreationDate @0x100 [64], Producer @0x140, Author @0x240, Title @0x340,
// Subject @0x440 [256 each], Keywords @0x540.
[StructLayout(LayoutKind.Sequential, Size = 1840)]
public struct pdfInfoR { }

// scale, scalepct, pagemode, startpage, pagelayout, flags.
[StructLayout(LayoutKind.Sequential, Size = 24)]
public struct pdfPrefsR { }

// +0 fill (1) or stroke, +4 line width x 100, +8 % black.
[StructLayout(LayoutKind.Sequential, Size = 12)]
public struct pdfwPathR { }

// +0 refid, +4 spacing x 100, +8 angle, +12 line width x 100.
[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct pdfwPattHatchR { }

// +0 refid, +4 width, +8 height, +12 bits (1 bit per pixel, rows padded to bytes).
[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct pdfwPattBMapR { }
