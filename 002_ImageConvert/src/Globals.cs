// The part's native globals (their initialisers lived in the DLL's start-up code).
internal unsafe partial class Module1
{
    // imgcvt state: init done, document open (ConvertBegin), input/output type set, source offsets
    // in 1/100 inch; hg id, hf licence checked, go/gp preferences.
    internal static int cvtInitDone;
    internal static int cvtDocOpen;
    internal static int cvtInType;
    internal static int cvtOutType;
    internal static int cvtOffsetX100;
    internal static int cvtOffsetY100;
    internal static int hg;
    internal static int hf;
    internal static int go;
    internal static int gp;

    internal static int winHelpOpen;
    internal static sbyte* tiffrdErrBuf;
    internal static int pclMacroId;
    internal static uint TlsIndex;

    internal static void* xpswPackage;

    internal static void* demoOverlayDib;
    internal static sbyte* demoOverlayTiffName;

    // The overlay DIB (pclSetOverlayDib) and its placement on the output page (ovdibOpen).
    internal static void* ovDib;
    internal static int mv;
    internal static int md;
    internal static int ovDibOk;
    internal static int ovDestRowBytes;
    internal static int ovDibX;
    internal static int ovDibY;
    internal static int ovDibXRes;
    internal static int ovDibYRes;
    internal static int ovDibWidth;
    internal static int ovDibRowBytes;
    internal static int ovDibStride;
    internal static int ovDibHeight;
    internal static int ovDibBitsOffset;
    internal static int ovDibOnesInk;
    internal static byte ovDibBlankByte;
    internal static int ovDestPixBits;
    internal static int ovDestBlack1;
    internal static int ovDestXRes;
    internal static int ovDestYRes;
    internal static int ovSrcSkipBytes;
    internal static int ovSrcBytes;
    internal static int ovDestOffset;
    internal static int ovDestBytes;
    internal static int ovSrcSkipRows;
    internal static int ovSrcRows;
    internal static int ovDestFirstRow;
    internal static byte ovDibLastMask;
    internal static byte ovDibLastFill;

    // The bit writer that scales an overlay row to the output resolution.
    internal static byte bitWriterByte;
    internal static byte bitWriterBit;
    internal static int bitWriterMax;
    internal static byte* bitWriterOut;
    internal static int* bitWriterCountOut;
    internal static int bitWriterAcc;
    internal static int bitWriterCount;

    internal static HINSTANCE__* ptViewerModule;
    internal static int pf, qi, po, pb, pi, pl, qb, qk, pz, pe, pj, pk, pt, qo, ph, pu, ql, qm, qa, pm, pw, pr, qd,
        qj, qf, qg, qc, pq, py, qh, px, qe;

    internal static void* ada;
    internal static void* adj = malloc(1024U);
    internal static int adu = -1;
    internal static void* aea = (void*)-1;
    internal static ushort aee;

    // The pipe request and the checksum stand in the PDF writer part's CRunCode form of this library,
    // whose putByte and checksumFlush fill them: the request (+2768) and its length adq, the checksum
    // state aei, seed aeg, 6-character group (+3810) and its count aeh.
    internal static CRunCode* rcRunCode = (CRunCode*)malloc(3820U);

    internal static int adq
    {
        get { return *(int*)((byte*)rcRunCode + 3792); }
        set { *(int*)((byte*)rcRunCode + 3792) = value; }
    }

    internal static uint aei
    {
        get { return *(uint*)((byte*)rcRunCode + 3804); }
        set { *(uint*)((byte*)rcRunCode + 3804) = value; }
    }

    internal static ushort aeg
    {
        get { return *(ushort*)((byte*)rcRunCode + 3808); }
        set { *(ushort*)((byte*)rcRunCode + 3808) = value; }
    }

    internal static int aeh
    {
        get { return *(int*)((byte*)rcRunCode + 3816); }
        set { *(int*)((byte*)rcRunCode + 3816) = value; }
    }
}
