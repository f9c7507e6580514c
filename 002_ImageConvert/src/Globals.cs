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

    internal static int jh;
    internal static sbyte* tiffrdErrBuf;
    internal static int sk;
    internal static uint TlsIndex;

    internal static void* aot;

    internal static void* lt;
    internal static sbyte* lv;

    internal static void* nl;
    internal static int mv;
    internal static int md;
    internal static int ng;
    internal static int mm;
    internal static int lx;
    internal static int mb;
    internal static int mc;
    internal static int nr;
    internal static int mk;
    internal static int mg;
    internal static int ly;
    internal static int nq;
    internal static int mf;
    internal static int mt;
    internal static byte ms;
    internal static int nn;
    internal static int ne;
    internal static int mo;
    internal static int nm;
    internal static int mz;
    internal static int lw;
    internal static int nh;
    internal static int nf;
    internal static int ml;
    internal static int mi;
    internal static int nc;
    internal static byte na;
    internal static byte mq;

    internal static byte nj;
    internal static byte np;
    internal static int me;
    internal static byte* mw;
    internal static int* nk;
    internal static int mj;
    internal static int my;

    internal static HINSTANCE__* qn;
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
