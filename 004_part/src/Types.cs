/*
 * Declares the enums and fixed-layout structs that other code reads through raw pointers, so each
 * struct's field order and declared Size must match the byte offsets used elsewhere. Structs with
 * a Size and no fields act as opaque blocks: sizeof and pointer arithmetic step by that many
 * bytes, while their members are reached by raw offsets. Structs that name some fields list only
 * the leading ones. The unsafe structs embed fixed buffers, and the length of each buffer sets the
 * offset of every field after it.
 */
#pragma warning disable
using System;
using System.Runtime.InteropServices;
using System.Security;

// The part's own types, with the fields the code names or the 32-bit sizes its raw offsets need.

internal enum eTPdf
{
    E_PDF_TEXTMODE = 0,
    E_PDF_IMAGEMODEVECT = 1,
}

/* barcode rectangle list: one block, freed whole */
[StructLayout(LayoutKind.Sequential)]
internal struct bcRectListR
{
    internal int n;
}

/* PTC callback coordinates: x0, y0, orientation */
[StructLayout(LayoutKind.Sequential)]
internal struct tcbR
{
    /// <summary>
    /// Three shorts back to back make this struct six bytes, with orient at byte 4.
    /// </summary>
    internal short x0;
    internal short y0;
    internal short orient;
}

/* TNX callback block, read as ints 0..9 */
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct tnxCallbackR
{
    /// <summary>
    /// Ten ints make this struct 40 bytes, so v[3] is the int at byte 12.
    /// </summary>
    internal fixed int v[10];
}

/* outline search node: next @0, child @4, point count @12, points @16 */
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct srchR
{
}

/* outline box, 28 bytes: group @4, link @8, left/top/right/bottom @12-24 */
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct olrectR
{
}

/* outline point */
[StructLayout(LayoutKind.Sequential)]
internal struct ptR
{
    /// <summary>
    /// Two ints make each point 8 bytes, which is the stride when stepping through a run of points.
    /// </summary>
    internal int x;
    internal int y;
}

/// <summary>
/// Only AMIAS_OK has an explicit value and the rest count up from it, so AMIAS_NOMATCH is 1 and
/// AMIAS_NOTUNIQUESECUAPT is 9. Inserting a member renumbers every member after it.
/// </summary>
internal enum eMailItemStatus
{
    AMIAS_OK = 0,
    AMIAS_NOMATCH,
    AMIAS_ADDRESSCHANGE,
    AMIAS_NOMATCHEXCEPTNOTHANDLED,
    AMIAS_NOMATCHPOLITICALLY,
    AMIAS_NOTUNIQUEDROPLOC,
    AMIAS_NOTFOUNDINDEX,
    AMIAS_HEURISTICSMATCH,
    AMIAS_NOTUNIQUEVANITYADDR,
    AMIAS_NOTUNIQUESECUAPT,
}

internal enum eP2ADocMode
{
    ADOC_UNKNOWN_MODE = 0,
}

/// <summary>
/// This enum has no members, but with the default int base it is still a 4-byte value, so any int
/// may be cast to it.
/// </summary>
internal enum eMailCbMgs
{
}

internal enum eEAddrType
{
}

/// <summary>
/// The explicit values skip 3, 4 and 6, so an int cast to this type can hold a value that matches
/// no member.
/// </summary>
internal enum elemType
{
    tpt_et_recipe = 1,
    tpt_et_recipe_var = 2,
    tpt_et_graph = 5,
    tpt_et_lex = 7,
    tpt_et_desc = 8,
}

internal enum eSegType
{
    tpt_start_job = 0,
    tpt_start_file,
    tpt_run_page,
    tpt_end_file,
    tpt_end_job,
}

internal enum esed_stage
{
    esed_none = 0,
    esed_firstread,
    esed_reading,
}

/* USPS IMb 104-bit number: digit[13] @8 */
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct cIMBBits
{
    internal int bits;
    internal int mask;
    internal fixed byte digit[13];
    /// <summary>
    /// Sequential layout aligns this int to 4 bytes, so it sits at byte 24, after the 13 digit
    /// bytes that end at byte 21, and the struct is 28 bytes.
    /// </summary>
    internal int ovfl;
}

/// <summary>
/// Only the first int is named, after its offset, so an array of these steps by 4 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct plineR
{
    internal int v0;
}

[StructLayout(LayoutKind.Sequential)]
internal struct strtlenR
{
    internal int iline;
    internal int nlines;
}

/// <summary>
/// Both members are pointers, so this struct's size follows the process pointer size rather than a
/// 32-bit layout.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct formR
{
    internal plineR* linesp;
    internal strtlenR* fxnsp;
}

/// <summary>
/// Four ints make each item 16 bytes, the stride used when indexing through mailrun_setR.setp.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct mailrun_itemR
{
    internal int docinx;
    internal int firstp;
    internal int lastp;
    internal int pad;
}

/* a mail run set: the fndaddrSumR state at 0 (the code casts it) */
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct mailrun_setR
{
    /// <summary>
    /// Sixteen bytes matches the declared Size of fndaddrSumR, so the state can be read in place as
    /// that struct, and setp begins at byte 16.
    /// </summary>
    internal fixed byte state[16];
    internal mailrun_itemR* setp;
    internal int used;
    internal int nall;
}

/// <summary>
/// Four ints plus the 256-byte text make each message 272 bytes, the slot size that msgQR's ring is
/// built on.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct msgInQR
{
    internal int code;
    internal int arg1;
    internal int arg2;
    internal int arg2IsStr;
    internal fixed sbyte szvalue[256];
}

/* message ring: the critical section at 0, then 16 messages */
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct msgQR
{
    /// <summary>
    /// Twenty-four bytes are reserved here, so uses begins at byte 24.
    /// </summary>
    internal fixed byte cs[24];
    internal int uses;
    internal int inp;
    internal int outp;
    /// <summary>
    /// Sixteen slots of 272 bytes, one msgInQR each, total 4352 bytes.
    /// </summary>
    internal fixed byte qbuf[16 * 272];
    internal msgInQR* q { get { fixed (byte* p = qbuf) { return (msgInQR*)p; } } }
}

/* multi-destination element, 24 bytes */
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct tMD_ElemR
{
    /// <summary>
    /// Only the first two ints are named, and the declared Size of 24 makes p[i] in tMD_SetR step
    /// 24 bytes.
    /// </summary>
    internal int sinx;
    internal int ndest;
}

/* multi-destination table */
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct tMD_SetR
{
    internal tMD_ElemR* p;
    internal int n;
    internal int errcode;
}

/* template field rectangle, 40 bytes: right and bottom edges in w and h */
[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct rectR
{
    /// <summary>
    /// Six named ints fill 24 bytes, and the explicit Size pads the struct to 40 so arrays step 40
    /// bytes. Because w and h hold edges, a width is w minus x.
    /// </summary>
    internal int x;
    internal int y;
    internal int w;
    internal int h;
    internal int nameTextstr;
    internal int valueTextstr;
}

/// <summary>
/// This struct is empty but has an explicit Size, so sizeof and pointer steps use 20 bytes; the
/// other size-only structs below work the same way.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct qrectR
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct textObjR
{
    internal int x;
    internal int y;
    internal int w;
    internal int h;
    internal int dpi;
}

[StructLayout(LayoutKind.Sequential)]
internal struct yhtR
{
    /// <summary>
    /// The members are named after their byte offsets 0, 4 and 8.
    /// </summary>
    internal int v0;
    internal int v4;
    internal int v8;
}

/*
** The page bitmap header, 24 bytes as on 32-bit (bits are allocated at base+24): the bits pointer
** is kept in 32 bits (heap memory lies below 2 GiB).
*/
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct memMonoBitmapR
{
    /// <summary>
    /// Six ints make the header 24 bytes.
    /// </summary>
    internal int pbits;
    internal int pixWidth;
    internal int pixHeight;
    internal int rowStride;
    internal int dpiX;
    internal int dpiY;
    /// <summary>
    /// pbits stores the address as an int, and the setter keeps only the low 32 bits of the pointer
    /// it is given.
    /// </summary>
    internal byte* bitsPtr { get { return (byte*)pbits; } set { pbits = (int)value; } }
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct infoSrcR
{
    internal sbyte* psz;
    internal int exists;
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct tokenR
{
}

[StructLayout(LayoutKind.Sequential, Size = 616)]
internal struct fabRetR
{
}

[StructLayout(LayoutKind.Sequential, Size = 680)]
internal struct fabSetR
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct fabelemR
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct fndaddrSumR
{
}

[StructLayout(LayoutKind.Sequential, Size = 396)]
internal struct fasCtxR
{
}

[StructLayout(LayoutKind.Sequential, Size = 1484)]
internal struct mailPclTptR
{
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct CFaSrcFile
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CFaSrcSet
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CFaDstSet
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct pmC
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct fsdStrmRestoreR
{
}

[StructLayout(LayoutKind.Sequential, Size = 1112)]
internal struct CXLEmit
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct CEmit
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct bmpMonoR
{
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct bmR
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct bmapR
{
}

[StructLayout(LayoutKind.Sequential, Size = 76)]
internal struct xl_opR
{
}

[StructLayout(LayoutKind.Sequential, Size = 72)]
internal struct slCtxR
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct slMemR
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct slantDivR
{
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct sobjfreeR
{
}

[StructLayout(LayoutKind.Sequential, Size = 72)]
internal struct sobjfreeScanR
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct sobjgridaxisR
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct xywhR
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct rastgridAxisR
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct typeMarkR
{
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct matchR
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct uivSectR
{
}

[StructLayout(LayoutKind.Sequential, Size = 52)]
internal struct uivItemR
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct uirngMinMaxR
{
}

/* FSDB records */
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct DBOBJECT
{
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct DBEXTRA
{
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct DBFHDR
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct DBCHARMAPHDR
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct DBCHARLINK
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct DBPOINTER
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct HDR
{
}

[StructLayout(LayoutKind.Sequential, Size = 128)]
internal struct FSDCONTEXT
{
}

/* PDFlib handles: opaque */
[StructLayout(LayoutKind.Sequential)]
internal struct PDF_s
{
    internal int unused;
}

[StructLayout(LayoutKind.Sequential)]
internal struct PDFlib_api_s
{
    internal int unused;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct paramR
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct sa_accR
{
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct privR
{
}

[StructLayout(LayoutKind.Sequential, Size = 1032)]
internal struct asctabR
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct cMacroGpps
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct bmppR
{
}

/* symbol set: 256 codes @8 */
[StructLayout(LayoutKind.Sequential, Size = 520)]
internal struct symsetR
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct charcodeMapR
{
}

[StructLayout(LayoutKind.Sequential, Size = 2304)]
internal struct _PDFINPUT
{
}

/* string pool block: the link to the next block in the first word */
[StructLayout(LayoutKind.Sequential)]
internal struct spblkR
{
    internal int next;
}

/* run-code text, read as chars */
[StructLayout(LayoutKind.Sequential)]
internal struct rcodeCtxR
{
    /// <summary>
    /// A one-byte field means a pointer to this struct steps one char at a time.
    /// </summary>
    internal sbyte c;
}
