// The ptc client layer's functions that the code calls and that had no body, written from their
// callers: the PCL page count, views of PCL and image pages, document info, instance disposal,
// preferences hand-over, text indexes and search moves.
using System;
using System.IO;

internal static unsafe partial class Module1
{
    /// <summary>
    /// Page count of a PCL file (0 when it can't be read or prints nothing). A page ends at a form
    /// feed, and at a page eject (ESC&amp;l0H) or reset (ESC E) when something was put on it; what is left
    /// at the end is the last page. Binary data of ESC...#W and ESC&amp;p#X, and HP-GL/2, are skipped.
    /// </summary>
    internal static int ptcPclFilePages(sbyte* file)
    {
        int w, h;
        return pclScanPages(file, -1, &w, &h);
    }

    /// <summary>
    /// The page count (as ptcPclFilePages), and the size of page want in 1/100 inch as its page size
    /// (ESC&amp;l#A: 1 executive, 2 letter, 3 legal, 26 A4) and orientation (ESC&amp;l#O) give it;
    /// letter portrait by default and after a reset.
    /// </summary>
    private static int pclScanPages(sbyte* file, int want, int* rw, int* rh)
    {
        *rw = 850;
        *rh = 1100;
        byte[] d;
        try
        {
            d = File.ReadAllBytes(new string(file));
        }
        catch (Exception)
        {
            return 0;
        }
        int pages = 0, size = 2, orient = 0;
        bool marked = false;
        int i = 0;
        while (i < d.Length)
        {
            byte c = d[i++];
            if (12 == c)
            {
                pclPageDone(ref pages, want, size, orient, rw, rh);
                marked = false;
            }
            else if (27 == c && i < d.Length)
            {
                byte g = d[i++];
                if ('E' == g)
                {
                    if (marked) { pclPageDone(ref pages, want, size, orient, rw, rh); marked = false; }
                    size = 2;
                    orient = 0;
                    continue;
                }
                if (g < 33 || g > 47 || i >= d.Length)
                {
                    continue;
                }
                if ('%' == g)
                {
                    // ESC%-12345X (UEL), or ESC%#B: HP-GL/2 up to the next escape
                    while (i < d.Length && !(d[i] >= 64 && d[i] <= 94)) { i++; }
                    if (i < d.Length && 'B' == d[i++])
                    {
                        marked = true;
                        while (i < d.Length && 27 != d[i]) { i++; }
                    }
                    continue;
                }
                byte kind = d[i++];
                while (i < d.Length)
                {
                    int value = 0, sign = 1;
                    while (i < d.Length && (d[i] == '+' || d[i] == '-' || d[i] == '.' || (d[i] >= '0' && d[i] <= '9')))
                    {
                        if ('-' == d[i]) { sign = -1; }
                        else if (d[i] >= '0' && d[i] <= '9' && value < 100000000) { value = value * 10 + d[i] - '0'; }
                        i++;
                    }
                    if (i >= d.Length) { break; }
                    byte t = d[i++];
                    int upper = t & ~32;
                    if ('W' == upper || ('&' == g && 'p' == kind && 'X' == upper))
                    {
                        i += Math.Max(0, Math.Min(value, d.Length - i));
                        marked = true;
                    }
                    else if ('&' == g && 'l' == kind && 'H' == upper && 0 == value)
                    {
                        if (marked) { pclPageDone(ref pages, want, size, orient, rw, rh); marked = false; }
                    }
                    else if ('&' == g && 'l' == kind && 'A' == upper)
                    {
                        size = value;
                    }
                    else if ('&' == g && 'l' == kind && 'O' == upper)
                    {
                        orient = value & 1;
                    }
                    else if ('*' == g && ('r' == kind || 'c' == kind) && 'A' == upper && 1 == sign)
                    {
                        marked = true;
                    }
                    if (t >= 64 && t <= 94) { break; }
                }
            }
            else if (c >= 32)
            {
                marked = true;
            }
        }
        if (marked)
        {
            pclPageDone(ref pages, want, size, orient, rw, rh);
        }
        return pages;
    }

    private static void pclPageDone(ref int pages, int want, int size, int orient, int* rw, int* rh)
    {
        if (pages++ == want)
        {
            int w = 850, h = 1100;
            if (1 == size) { w = 725; h = 1050; }
            if (3 == size) { h = 1400; }
            if (26 == size) { w = 827; h = 1169; }
            *rw = (0 == orient) ? w : h;
            *rh = (0 == orient) ? h : w;
        }
    }

    /// <summary>The answer to the PCL library's start-up challenge (preference 1080). The answer is
    /// a key whose algorithm is not in the files, so none is made: it answers 0.</summary>
    internal static short crcBits(uint val)
    {
        return 0;
    }

    /// <summary>
    /// The view of a page of a PCL document: the page (viewPageR +0) must be in range; the view is the
    /// last one when given, else a new one. It holds the page, the document, the page's size (from its
    /// PCL) at the 300 dpi source resolution (+4/+8) and in 1/100 inch (+20/+24), turned by the page
    /// rotation (+16), and the pages asked for (+28/+32). The page's pixels are the PCL renderer's,
    /// which no part holds.
    /// </summary>
    internal static void* ptcGetViewSetPages(void* pDoc, void* pLastView, viewPageR* pPg, int* rErr, int iFirst, int nPages)
    {
        if (null != rErr) { *rErr = 0; }
        if (null == pDoc || null == pPg)
        {
            if (null != rErr) { *rErr = 1; }
            return null;
        }
        uint page = *(uint*)pPg;
        if (0 == ptcPageInRange(pDoc, page, rErr))
        {
            if (null != rErr && 0 == *rErr) { *rErr = 3; }
            return null;
        }
        privViewR* pV = (privViewR*)pLastView;
        if (null == pV)
        {
            pV = (privViewR*)@new((uint)sizeof(privViewR));
            if (null == pV)
            {
                if (null != rErr) { *rErr = 1; }
                return null;
            }
        }
        int w, h;
        pclScanPages((sbyte*)(nint)(*(int*)pDoc), (int)page, &w, &h);
        *(int*)pV = (int)page;
        *(int*)((nint)pV + 12) = (int)pDoc;
        *(int*)((nint)pV + 4) = w * 3;
        *(int*)((nint)pV + 8) = h * 3;
        *(int*)((nint)pV + 20) = w;
        *(int*)((nint)pV + 24) = h;
        *(int*)((nint)pV + 16) = (*(int*)((nint)pPg + 16)) % 4;
        if (1 == *(int*)((nint)pV + 16) % 2)
        {
            swapints((int*)((nint)pV + 4), (int*)((nint)pV + 8));
            swapints((int*)((nint)pV + 20), (int*)((nint)pV + 24));
        }
        *(int*)((nint)pV + 28) = iFirst;
        *(int*)((nint)pV + 32) = nPages;
        *(int*)((nint)pV + 168) = 0;
        return pV;
    }

    /// <summary>
    /// The view of a page of an image document: the image (the document's name) is opened through the
    /// app's image manager, the page selected, its size taken from the bitmap, and the view turned to
    /// the page rotation (ptcRotateImgView).
    /// </summary>
    internal static void* ptcGetImgView(void* pDoc, void* pLastView, viewPageR* pPg, int* rErr, int bPrint)
    {
        if (null != rErr) { *rErr = 0; }
        ptcInstR* pI = getPtcInst();
        privAppR* pA = (null != pI) ? (privAppR*)(nint)(*(int*)pI) : null;
        if (null == pDoc || null == pPg || null == pA || null == pA->pImgMan)
        {
            if (null != rErr) { *rErr = 1; }
            return null;
        }
        uint page = *(uint*)pPg;
        if (0 == ptcImgPageInRange(pDoc, page))
        {
            if (null != rErr) { *rErr = 3; }
            return null;
        }
        CImgMan* pIM = pA->pImgMan;
        privViewR* pV = (privViewR*)pLastView;
        if (null != pV && 0 != *(int*)((nint)pV + 160))
        {
            ImgManCloseImage(pIM, (void*)(nint)(*(int*)((nint)pV + 160)));
            *(int*)((nint)pV + 160) = 0;
        }
        void* hImage = ImgManOpen(pIM, (sbyte*)(nint)(*(int*)pDoc), null);
        if (null == hImage || 1 != ImgManSelectPage(pIM, hImage, (int)page))
        {
            if (null != hImage) { ImgManCloseImage(pIM, hImage); }
            if (null != rErr) { *rErr = 2; }
            return null;
        }
        if (null == pV)
        {
            pV = (privViewR*)@new((uint)sizeof(privViewR));
        }
        tagBITMAPINFO* bi = GetImgInfo(pIM, hImage, null);
        *(int*)pV = (int)page;
        *(int*)((nint)pV + 12) = (int)pDoc;
        *(int*)((nint)pV + 4) = bi->bmiHeader.biWidth;
        *(int*)((nint)pV + 8) = bi->bmiHeader.biHeight;
        *(int*)((nint)pV + 20) = bi->bmiHeader.biWidth;
        *(int*)((nint)pV + 24) = bi->bmiHeader.biHeight;
        *(int*)((nint)pV + 16) = 0;
        *(int*)((nint)pV + 160) = (int)hImage;
        *(int*)((nint)pV + 168) = 0;
        ptcRotateImgView(pV, pPg, pIM);
        return pV;
    }

    /// <summary>
    /// Document info: the page count (+0) and whether it is known (+4). The pages are counted now when
    /// asked to (printing) or when JIT is off; with JIT on an uncounted document is not an error.
    /// </summary>
    internal static int ptcGetDocPages(void* pDoc, docInfoR* prDocInfo, int* rErr, int bPrint)
    {
        if (null != rErr) { *rErr = 0; }
        if (null == pDoc)
        {
            if (null != rErr) { *rErr = 1; }
            return 0;
        }
        int known = ptcDocPagesKnown((privDocR*)pDoc, bPrint);
        if (null != prDocInfo)
        {
            *(int*)prDocInfo = (0 != known) ? *(int*)((nint)pDoc + 12) : 0;
            *(int*)((nint)prDocInfo + 4) = known;
        }
        if (0 == known && 0 == pclGetPreference(1059))
        {
            if (null != rErr) { *rErr = 2; }
            return 0;
        }
        return 1;
    }

    /// <summary>Frees a view (and closes the image it holds).</summary>
    internal static void ptcCloseView(uint view)
    {
        if (0u == view)
        {
            return;
        }
        int hImage = *(int*)((nint)view + 160);
        ptcInstR* pI = getPtcInst();
        if (0 != hImage && null != pI && 0 != *(int*)pI)
        {
            ImgManCloseImage(((privAppR*)(nint)(*(int*)pI))->pImgMan, (void*)(nint)hImage);
        }
        delete(view);
    }

    /// <summary>Disposes the instance: the application support (ptcCloseApp) it holds at +0, then itself.</summary>
    internal static void ptcinstDispose(uint inst)
    {
        if (0u != inst)
        {
            ptcCloseApp((void*)(nint)(*(int*)(nint)inst));
            delete(inst);
        }
    }

    /// <summary>After the PDF preferences: the instance's PDF settings go to the library.</summary>
    internal static void ptcinstPdfPrefs(int inst)
    {
        if (0 != inst)
        {
            ptcinstPassPdfSettings((ptcInstR*)inst);
        }
    }

    /// <summary>The view preferences are the library's (set through the dialog's controls); nothing is
    /// kept in the instance.</summary>
    internal static void ptcinstViewPrefs(int inst)
    {
    }

    private static string indexName(sbyte* file, string ext)
    {
        return Path.ChangeExtension(new string(file), ext);
    }

    private static int indexCurrent(sbyte* file, string ext)
    {
        string name = new string(file), index = indexName(file, ext);
        return (File.Exists(name) && File.Exists(index) && File.GetLastWriteTimeUtc(index) >= File.GetLastWriteTimeUtc(name)) ? 1 : 0;
    }

    /// <summary>The text index (.tnx beside the file) is there and not older than the file.</summary>
    internal static int ptcinstVfyTnx(sbyte* file) { return indexCurrent(file, ".tnx"); }

    /// <summary>The hit index (.hix beside the file) is there and not older than the file.</summary>
    internal static int ptcinstVfyHix(sbyte* file) { return indexCurrent(file, ".hix"); }

    /// <summary>Building the indexes needs the text of the pages from the PCL renderer, which no part
    /// holds: it fails (0).</summary>
    internal static int ptcinstIndex(sbyte* file, int bTnx, int bHix)
    {
        return 0;
    }

    /// <summary>Name of file i of the set (names at +16, an array of 32-bit pointers).</summary>
    internal static sbyte* SearchFileSetFileName(CSearchFileSet* self, uint i)
    {
        return (sbyte*)(nint)(*(int*)((nint)(*(int*)((nint)self + 16)) + (int)i * 4));
    }

    private static int matchesIn(CSearchFileSet* self, int file)
    {
        int counts = *(int*)((nint)self + 20);
        return (0 != counts && file >= 0 && file < *(int*)self) ? *(int*)((nint)counts + file * 4) : 0;
    }

    /// <summary>
    /// One search move: eBeg to the first match of the first file, eEnd to the last match of the
    /// last file, eNext/ePrev to the next/previous file, eNextMatch/ePrevMatch to the next/previous
    /// match (on into the next/previous file with matches), eRandom to match inx of the current
    /// file. +28 is the current file's match count (from the per-file counts at +20), +12 the
    /// matches still ahead in it (as SearchFileSetCanMove reads it), +8 the files visited.
    /// </summary>
    internal static void SearchFileSetMove(CSearchFileSet* self, CSearchFileSet.eSrchOp op, int inx)
    {
        int nFiles = *(int*)self;
        int file = *(int*)((nint)self + 4);
        int match = *(int*)((nint)self + 28) - 1 - *(int*)((nint)self + 12);
        switch (op)
        {
            case CSearchFileSet.eSrchOp.eBeg: file = 0; match = 0; break;
            case CSearchFileSet.eSrchOp.eEnd: file = nFiles - 1; match = matchesIn(self, file) - 1; break;
            case CSearchFileSet.eSrchOp.eNext: file++; match = 0; break;
            case CSearchFileSet.eSrchOp.ePrev: file--; match = 0; break;
            case CSearchFileSet.eSrchOp.eNextMatch:
                if (match + 1 < matchesIn(self, file)) { match++; break; }
                do { file++; } while (file < nFiles && 0 == matchesIn(self, file));
                match = 0;
                break;
            case CSearchFileSet.eSrchOp.ePrevMatch:
                if (match > 0) { match--; break; }
                do { file--; } while (file >= 0 && 0 == matchesIn(self, file));
                match = Math.Max(0, matchesIn(self, file) - 1);
                break;
            case CSearchFileSet.eSrchOp.eRandom: match = inx; break;
        }
        if (file < 0 || file >= nFiles)
        {
            return;
        }
        *(int*)((nint)self + 4) = file;
        *(int*)((nint)self + 28) = matchesIn(self, file);
        *(int*)((nint)self + 12) = Math.Max(0, *(int*)((nint)self + 28) - 1 - match);
        if (file + 1 > *(int*)((nint)self + 8))
        {
            *(int*)((nint)self + 8) = file + 1;
        }
    }

    /// <summary>Search navigation of the view: the move is made when still possible
    /// (SearchFileSetCanMove) on the view's file set (+640), then the view is redrawn.</summary>
    internal static void SearchViewMove(CTestMF3SrchView* view, CSearchFileSet.eSrchOp op, int inx)
    {
        CSearchFileSet* set = (CSearchFileSet*)(nint)(*(int*)((nint)view + 640));
        if (null != set && 0 != SearchFileSetCanMove(set, op))
        {
            SearchFileSetMove(set, op, inx);
            TestViewRefresh((CTestMF3View*)view);
        }
    }
}
