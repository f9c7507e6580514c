extern alias P006;
extern alias P008;
using System;
using System.IO;
using System.Text;
using Xunit;
using M6 = P006::Module1;

// The viewer's own rules that run without MFC: the open-and-show-a-page job, page ranges, zoom and
// rotation geometry, and the TIFF/PCX/BMP row readers. Memory is the heap stand-in's (the code keeps
// pointers in 32-bit ints); files are opened with the program's own _lopen.
[Collection("PCLToolNet")]
public unsafe class PCLToolNetTests
{
    static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

    static byte* Block(int n) { return (byte*)M6.@new((uint)n); }

    static sbyte* Str(string s)
    {
        byte[] b = Latin1.GetBytes(s);
        sbyte* p = (sbyte*)Block(b.Length + 1);
        for (int i = 0; i < b.Length; i++) { p[i] = (sbyte)b[i]; }
        return p;
    }

    static string TempFile(string data)
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, Latin1.GetBytes(data));
        return path;
    }

    static byte[] Bytes(byte* p, int n)
    {
        byte[] b = new byte[n];
        for (int i = 0; i < n; i++) { b[i] = p[i]; }
        return b;
    }

    static int OpenFile(string path) { return M6._lopen(Str(path), 0); }

    // Two pages: text ended by FF, then A4 landscape text (an FF inside raster data does not count)
    // ended by ESC E.
    const string TwoPages = "\x1b" + "E" + "Hello\f" + "\x1b&l26a1OWorld\x1b*b3W\f\f\f" + "\x1b" + "E";

    // A fresh library instance with the given page limit at +168 of the app; no preferences set.
    static void Instance(int pageLimit)
    {
        foreach (int id in new[] { 1059, 1108, 1109, 1110 }) { M6.ptcinstSetPreference(id, 0); }
        byte* inst = Block(5408);
        *(int*)(inst + 5404) = pageLimit;
        *(int*)((byte*)M6.getApp() + 168) = (int)inst;
    }

    static byte* Doc(string path)
    {
        byte* d = Block(32);
        *(int*)d = (int)Str(path);
        return d;
    }

    [Fact]
    public void OpenPclFileAndShowPage()
    {
        string path = TempFile(TwoPages);
        try
        {
            foreach (int id in new[] { 1059, 1108, 1109, 1110 }) { M6.ptcinstSetPreference(id, 0); }
            P006::CTestMF3App* app = M6.getApp();
            Assert.Equal(1, M6.TestAppInitInstance(app));
            Assert.Equal(1, PclEngine.libInit);
            Assert.Equal(0, PclEngine.pclGetPreference(1080)); // the start-up challenge: no key made
            P006::CTestMF3Doc* doc = (P006::CTestMF3Doc*)M6.TestDocCreateObject();
            Assert.Equal(1, M6.TestDocOnOpenDocument(doc, Str(path)));
            void* pDoc = (void*)*(int*)((byte*)doc + 84);
            P006::CTestMF3PclView* view = (P006::CTestMF3PclView*)M6.PclViewCreateObject();
            Assert.Equal(300, *(int*)((byte*)view + 304));
            // activated, the view sets the main frame's toolbar to the PCL view's page mask
            byte* frame = Block(600);
            *(int*)((byte*)app + 28) = (int)frame;
            M6.PclViewOnActivateView(view, 1, (P006::CView*)view, null);
            *(int*)((byte*)app + 28) = 0;
            Assert.Equal(131072, *(int*)(frame + 596));

            byte* info = Block(16);
            int err;
            Assert.Equal(1, M6.PclViewGetDocPages(view, pDoc, (P006::docInfoR*)info, &err, 0));
            Assert.Equal(2, *(int*)info);
            Assert.Equal(1, M6.PclViewPageInRange(view, pDoc, 1, &err));
            Assert.Equal(0, M6.PclViewPageInRange(view, pDoc, 2, &err));

            byte* pg = Block(20);
            *(int*)pg = 1;
            *(int*)(pg + 16) = 1;
            byte* pv = (byte*)M6.PclViewOpenPage(view, pDoc, null, (P006::viewPageR*)pg, &err);
            Assert.True(pv != null);
            Assert.Equal(0, err);
            Assert.Equal(1, *(int*)pv);
            Assert.Equal(new[] { 2481, 3507, 1 }, new[] { *(int*)(pv + 4), *(int*)(pv + 8), *(int*)(pv + 16) });

            *(int*)pg = 2;
            Assert.True(M6.PclViewOpenPage(view, pDoc, null, (P006::viewPageR*)pg, &err) == null);
            Assert.Equal(3, err);

            // the page's highlights: a selected red rectangle with handles, drawn with the mix mode
            // and colors of a highlighter, and the DC's mix mode put back
            byte* list = Block(12), el = Block(44);
            *(int*)list = 1; *(int*)(list + 4) = 1; *(int*)(list + 8) = (int)el;
            *(int*)(el + 16) = 100; *(int*)(el + 20) = 100; *(int*)(el + 24) = 400; *(int*)(el + 28) = 200;
            *(int*)(el + 32) = 1; *(int*)(el + 36) = 1; *(int*)(el + 40) = 1;
            HDC__* hdc = M6.TestViewGetDC((P006::CTestMF3View*)view);
            M6.SetROP2(hdc, 13);
            M6.ptcDrawRectList(null, pv, hdc, null, null, 0, (P006::CHiLite*)list);
            Assert.Equal(13, M6.GetROP2(hdc));
            Assert.Equal(16711680u, M6.SetDCPenColor(hdc, 0));
            Assert.Equal(0x969696u, M6.SetDCBrushColor(hdc, 0));

            M6.ptcCloseView((uint)pv);

            // with JIT on the pages are counted later, and the first page is in range at once
            M6.ptcinstSetPreference(1059, 1);
            doc = (P006::CTestMF3Doc*)M6.TestDocCreateObject();
            Assert.Equal(1, M6.TestDocOnOpenDocument(doc, Str(path)));
            Assert.Equal(1, M6.PclViewPageInRange(view, (void*)*(int*)((byte*)doc + 84), 0, &err));
            M6.ptcinstSetPreference(1059, 0);
            Assert.Equal(0, M6.TestAppExitInstance(app));
            Assert.Equal(0, *(int*)((byte*)app + 168));
            Assert.Equal(0, PclEngine.libInit);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void OpenImageFileAndShowTurnedPage()
    {
        // two 8-bit gray pages: 30 x 20, white at the top left, and 16 x 8
        byte[] first = new byte[600], second = new byte[128];
        first[0] = 255;
        string path = Part008Tests.WriteTiff(
            new Part008Tests.Page { Width = 30, Height = 20, Bits = 8, Photometric = 1, Compression = 1, RowsPerStrip = 20, Strips = { first } },
            new Part008Tests.Page { Width = 16, Height = 8, Bits = 8, Photometric = 1, Compression = 1, RowsPerStrip = 8, Strips = { second } });
        try
        {
            P006::CTestMF3App* app = M6.getApp();
            Assert.Equal(1, M6.TestAppInitInstance(app));
            P006::CTestMF3ImgDoc* doc = (P006::CTestMF3ImgDoc*)M6.ImgDocCreateObject();
            Assert.Equal(1, M6.ImgDocOnOpenDocument(doc, Str(path)));
            void* d = (void*)*(int*)((byte*)doc + 84);
            P006::CTestMF3ImgView* view = (P006::CTestMF3ImgView*)M6.ImgViewCreateObject();
            byte* info = Block(16);
            int err;
            Assert.Equal(1, M6.ImgViewGetDocPages(view, d, (P006::docInfoR*)info, &err, 0));
            Assert.Equal(new[] { 2, 1 }, new[] { *(int*)info, *(int*)(info + 4) });
            Assert.Equal(1, M6.ImgViewPageInRange(view, d, 1, &err));
            Assert.Equal(0, M6.ImgViewPageInRange(view, d, 2, &err));
            byte* pg = Block(20);
            *(int*)(pg + 16) = 3;
            byte* pv = (byte*)M6.ImgViewOpenPage(view, d, null, (P006::viewPageR*)pg, &err);
            Assert.Equal(0, err);
            Assert.True(pv != null);
            Assert.Equal(new[] { 20, 30, 3 }, new[] { *(int*)(pv + 4), *(int*)(pv + 8), *(int*)(pv + 16) });
            // the page turned by 90 (counter-clockwise): the top left white pixel is now bottom left
            int* bits = (int*)M6.GlobalLock((void*)(nint)(*(int*)(pv + 160)));
            byte* dib = (byte*)(nint)bits[7];
            Assert.Equal(new[] { 20, 30 }, new[] { *(int*)(dib + 4), *(int*)(dib + 8) });
            byte* row = dib + 40 + 1024;
            Assert.Equal(new byte[] { 255, 0 }, Bytes(row, 2));
            Assert.Equal(new byte[] { 0, 0 }, Bytes(row + 29 * 20, 2));
            M6.GlobalUnlock((void*)(nint)(*(int*)(pv + 160)));
            // the second page, unturned, in the same view
            *(int*)pg = 1;
            *(int*)(pg + 16) = 0;
            Assert.True(pv == M6.ImgViewOpenPage(view, d, pv, (P006::viewPageR*)pg, &err));
            Assert.Equal(new[] { 16, 8, 0 }, new[] { *(int*)(pv + 4), *(int*)(pv + 8), *(int*)(pv + 16) });
            *(int*)pg = 2;
            Assert.True(M6.ImgViewOpenPage(view, d, null, (P006::viewPageR*)pg, &err) == null);
            Assert.Equal(3, err);
            M6.ptcCloseView((uint)pv);
            M6.TestAppExitInstance(app);
        }
        finally { File.Delete(path); }
    }

    static int[] SearchAt(byte* set) { return new[] { *(int*)(set + 4), *(int*)(set + 12) }; }

    [Fact]
    public void SearchMovesFromFirstAndLastMatch()
    {
        // two files with 3 and 2 matches; the position is the file and the matches still ahead in it
        byte* set = Block(84);
        int* names = (int*)Block(8), counts = (int*)Block(8);
        names[0] = (int)Str("a.pcl"); names[1] = (int)Str("b.pcl");
        counts[0] = 3; counts[1] = 2;
        *(int*)set = 2; *(int*)(set + 16) = (int)names; *(int*)(set + 20) = (int)counts;
        P006::CTestMF3SrchView* view = (P006::CTestMF3SrchView*)M6.SrchViewCreateObject();
        *(int*)((byte*)view + 640) = (int)set;
        Assert.Equal(1, M6.SearchFileSetBegin((P006::CSearchFileSet*)set, null));
        Assert.Equal(new[] { 0, 2 }, SearchAt(set));

        // from the first match: no previous file or match, next moves on (each move refreshes the view)
        Assert.Equal(0, M6.SearchFileSetCanMove((P006::CSearchFileSet*)set, P006::CSearchFileSet.eSrchOp.ePrev));
        M6.SearchPrevious(view);
        Assert.Equal(new[] { 0, 2 }, SearchAt(set));
        M6.SearchNext(view);
        Assert.Equal(new[] { 0, 1 }, SearchAt(set));
        M6.SearchPrevious(view);
        Assert.Equal(new[] { 0, 2 }, SearchAt(set));

        // from the last match: no next, previous moves back
        M6.SearchLast(view);
        Assert.Equal(new[] { 1, 0 }, SearchAt(set));
        Assert.Equal(1, M6.SearchFileSetCanMove((P006::CSearchFileSet*)set, P006::CSearchFileSet.eSrchOp.ePrev));
        M6.SearchNext(view);
        Assert.Equal(new[] { 1, 0 }, SearchAt(set));
        M6.SearchPrevious(view);
        Assert.Equal(new[] { 1, 1 }, SearchAt(set));

        // a hit chosen by index, and in the hit list (no list box here: its selection reads 0)
        M6.SearchGoTo(view, 1);
        Assert.Equal(new[] { 1, 0 }, SearchAt(set));
        byte* hits = Block(204);
        *(int*)(hits + 200) = (int)view;
        M6.HitListScrollOnSelChange((P006::CHitListScroll*)hits);
        Assert.Equal(new[] { 1, 1 }, SearchAt(set));
        M6.SearchFirst(view);
        Assert.Equal(new[] { 0, 2 }, SearchAt(set));
        M6.SearchViewClose(view);
    }

    [Fact]
    public void PclPageCount()
    {
        string[] files = {
            TwoPages,
            "one\x1b&l0Htwo",                      // eject after text, then a last page
            "\x1b&l0H\x1b" + "E\r\n",                 // ejects and resets on an empty page: nothing
            "\x1b*r1A\x1b*b2Wab\x1b*rB\f",            // raster only, one page
        };
        int[] pages = { 2, 2, 0, 1 };
        for (int i = 0; i < files.Length; i++)
        {
            string path = TempFile(files[i]);
            try { Assert.Equal(pages[i], M6.ptcPclFilePages(Str(path))); }
            finally { File.Delete(path); }
        }
        Assert.Equal(0, M6.ptcPclFilePages(Str("/nonexistent/none.pcl")));
    }

    [Fact]
    public void PageRanges()
    {
        string path = TempFile("a\fb\fc\f");
        string empty = TempFile("\r\n");
        try
        {
            // counted on the first page past 0 and capped by the instance's page limit
            Instance(2);
            byte* d = Doc(path);
            int err;
            Assert.Equal(0, M6.ptcPageInRange(d, 0, &err));
            Assert.Equal(1, M6.ptcPageInRange(d, 1, &err));
            Assert.Equal(2, *(int*)(d + 12));
            Assert.Equal(0, M6.ptcPageInRange(d, 2, &err));
            Assert.Equal(1, M6.ptcPageInRange(d, 0, &err));

            // the last page index does not apply the limit; a document with no pages is an error
            Instance(0);
            uint last;
            Assert.Equal(1, M6.ptcLastPageKnown(Doc(path), &last, 0));
            Assert.Equal(2u, last);
            Assert.Equal(0, M6.ptcPageInRange(Doc(empty), 1, &err));
            Assert.Equal(2, err);
            Assert.Equal(0, M6.ptcPclFileHasPages(Str(empty)));
            Assert.Equal(1, M6.ptcPclFileHasPages(Str(path)));

            // preference 1110: nothing is counted, only the limit applies
            Instance(5);
            M6.ptcinstSetPreference(1110, 1);
            Assert.Equal(1, M6.ptcPageInRange(Doc(empty), 4, &err));
            Assert.Equal(0, M6.ptcPageInRange(Doc(empty), 5, &err));

            // a preset count from preferences 1108/1109 is taken once
            Instance(0);
            d = Doc(path);
            Assert.Equal(0, M6.ptcSetKnownPages(d, 0, 0));
            M6.ptcinstSetPreference(1108, 1);
            M6.ptcinstSetPreference(1109, 7);
            Assert.Equal(1, M6.ptcSetKnownPages(d, 0, 0));
            Assert.Equal(7, *(int*)(d + 12));
            Assert.Equal(0, M6.ptcSetKnownPages(d, 3, 1));
            Assert.Equal(1, M6.ptcPageInRange(d, 6, &err));
            Assert.Equal(0, M6.ptcPageInRange(d, 7, &err));
            Assert.Equal(0, M6.ptcImgPageInRange(d, 7));

            // document info: with JIT on, an uncounted document is not an error; counting on print
            Instance(0);
            M6.ptcinstSetPreference(1059, 1);
            d = Doc(path);
            byte* info = Block(16);
            Assert.Equal(1, M6.ptcGetDocPages(d, (P006::docInfoR*)info, &err, 0));
            Assert.Equal(0, *(int*)(info + 4));
            Assert.Equal(1, M6.ptcGetDocPages(d, (P006::docInfoR*)info, &err, 1));
            Assert.Equal(3, *(int*)info);
        }
        finally
        {
            File.Delete(path);
            File.Delete(empty);
            Instance(0);
        }
    }

    [Fact]
    public void ZoomAndRotationGeometry()
    {
        Assert.Equal(100, M6.zoom_src_z(50, 300, 100, 150));
        Assert.Equal(50, M6.zoom_dst_z(100, 300, 100, 150));

        int ul, sdraw, dd, ddraw, dbmin, dbmax;
        // scrolled: the hidden part lies before the destination; the span stays inside the image
        Assert.Equal(1, M6.recalc_axis(1000, 500, &ul, &sdraw, &dd, &ddraw, 100, 300, 100, 100, &dbmin, &dbmax, 0, 10000));
        Assert.Equal(new[] { 300, 699, 0, 233, -100, 235 }, new[] { ul, sdraw, dd, ddraw, dbmin, dbmax });
        // the image starts inside the destination
        Assert.Equal(1, M6.recalc_axis(1000, 500, &ul, &sdraw, &dd, &ddraw, 0, 300, 100, 100, &dbmin, &dbmax, 60, 10000));
        Assert.Equal(new[] { 0, 999, 20, 333 }, new[] { ul, sdraw, dd, ddraw });
        // the destination is narrower than the scaled image; the image is clamped to lim
        Assert.Equal(1, M6.recalc_axis(1000, 100, &ul, &sdraw, &dd, &ddraw, 0, 300, 100, 100, null, null, 0, 600));
        Assert.Equal(new[] { 0, 300, 0, 100 }, new[] { ul, sdraw, dd, ddraw });
        // scrolled past the image: nothing to draw
        Assert.Equal(0, M6.recalc_axis(100, 500, &ul, &sdraw, &dd, &ddraw, 100, 300, 100, 100, null, null, 0, 10000));

        int rx, ry;
        Assert.Equal(1, M6.rotate_point(10, 20, 100, 200, -1, &rx, &ry));
        Assert.Equal(new[] { 80, 10 }, new[] { rx, ry });
        Assert.Equal(1, M6.rotate_point(10, 20, 100, 200, 5, &rx, &ry));
        Assert.Equal(new[] { 20, 190 }, new[] { rx, ry });
        Assert.Equal(1, M6.rotate_point(10, 20, 100, 200, 2, &rx, &ry));
        Assert.Equal(new[] { 90, 180 }, new[] { rx, ry });
        Assert.Equal(0, M6.rotate_point(101, 20, 100, 200, 0, &rx, &ry));

        tagRECT s, r;
        s.left = 1; s.top = 2; s.right = 10; s.bottom = 11;
        M6.scale_rect(&s, &r, 300, 100);
        Assert.Equal(new[] { 0, 0, 4, 4 }, new[] { r.left, r.top, r.right, r.bottom });
        M6.offset_rect(&s, &r, 5, -2);
        Assert.Equal(new[] { 6, 0, 15, 9 }, new[] { r.left, r.top, r.right, r.bottom });

        // a view turned from 1 to 3 quarter turns with an image it cannot turn keeps its size
        byte* pv = Block(172), pg = Block(20), man = Block(216);
        *(int*)(pv + 4) = 10; *(int*)(pv + 8) = 20; *(int*)(pv + 16) = 1; *(int*)(pg + 16) = 6;
        Assert.Equal(1, M6.ptcRotateImgView((P006::privViewR*)pv, (P006::viewPageR*)pg, (P008::CImgMan*)man));
        Assert.Equal(new[] { 10, 20, 2 }, new[] { *(int*)(pv + 4), *(int*)(pv + 8), *(int*)(pv + 16) });
    }

    static byte* TifStruct(string path, int bufSize)
    {
        byte* fs = (byte*)M6.GlobalAlloc(0x42u, (uint)(216 + bufSize + 16));
        *(int*)(fs + 4) = OpenFile(path);
        *(int*)(fs + 212) = bufSize;
        *(int*)(fs + 208) = bufSize;
        return fs;
    }

    [Fact]
    public void TiffRowReaders()
    {
        string packed = TempFile("\x02" + "abc" + "\xFE" + "z" + "\x00" + "q" + "\xFD" + "x");
        // two strips of two 4-byte rows, the second strip first in the file
        string raw = TempFile("HDR!" + "\x05\x06\x07\x08" + "\x0F\xF0\x00\xFF" + "\x01\x02\x03\x04" + "\x11\x12\x13\x14");
        try
        {
            byte* dil = Block(8);
            byte* fs = TifStruct(packed, 64);
            *(int*)(fs + 60) = 1;
            byte* row = Block(16);
            Assert.Equal(1, M6.unPackBits((P008::tagFileStruct*)fs, row, 6));
            Assert.Equal("abczzz", Latin1.GetString(Bytes(row, 6)));
            // photometric 0 (white is zero) inverts
            *(int*)(fs + 60) = 0;
            Assert.Equal(1, M6.unPackBits((P008::tagFileStruct*)fs, row, 1));
            Assert.Equal((byte)('q' ^ 0xFF), row[0]);
            // a run longer than the row is cut at the row's end and reported (10)
            *(int*)(fs + 60) = 1;
            Assert.Equal(10, M6.unPackBits((P008::tagFileStruct*)fs, row, 2));
            Assert.Equal("xx", Latin1.GetString(Bytes(row, 2)));
            M6._lclose(*(int*)(fs + 4));

            fs = TifStruct(raw, 64);
            *(int*)(fs + 8) = 4;            // header offset
            *(int*)(fs + 20) = 4;           // pixels per row
            *(int*)(fs + 28) = 8;           // bits per sample
            *(int*)(fs + 32) = 1;           // no compression
            *(int*)(fs + 36) = 2;           // strips
            *(int*)(fs + 48) = 2;           // rows per strip
            *(int*)(fs + 60) = 1;           // black is zero
            *(int*)(fs + 128) = 1;
            *(int*)(fs + 132) = 1;
            *(int*)(fs + 144) = 4;          // row bytes
            int* offsets = (int*)M6.GlobalAlloc(0x42u, 8u);
            offsets[0] = 8;
            offsets[1] = 0;
            *(int*)(fs + 44) = (int)offsets;
            Assert.Equal(4, M6.TifDILStripOffset(1, (P008::tagFileStruct*)fs));
            Assert.Equal(12, M6.TifDILStripOffset(0, (P008::tagFileStruct*)fs));

            Assert.Equal(1, M6.TifDILSelectRow((P008::CTifDil*)dil, fs, 3));
            Assert.Equal(3, *(int*)(fs + 176));
            Assert.Equal(1, M6.TifDILDecodeRow((P008::CTifDil*)dil, (P008::tagFileStruct*)fs, row));
            Assert.Equal(new byte[] { 0x0F, 0xF0, 0x00, 0xFF }, Bytes(row, 4));
            Assert.Equal(1, M6.TifDILSelectRow((P008::CTifDil*)dil, fs, 0));
            *(int*)(fs + 60) = 0;
            Assert.Equal(1, M6.TifDILDecodeRow((P008::CTifDil*)dil, (P008::tagFileStruct*)fs, row));
            Assert.Equal(new byte[] { 0xFE, 0xFD, 0xFC, 0xFB }, Bytes(row, 4));
            // a short read is a read error
            Assert.Equal(1, M6.TifDILSelectRow((P008::CTifDil*)dil, fs, 1));
            *(int*)(fs + 144) = 8;
            Assert.Equal(3, M6.TifDILDecodeRow((P008::CTifDil*)dil, (P008::tagFileStruct*)fs, row));
            Assert.Equal(2, *(int*)(dil + 4));
            // no rows per strip: bad page
            *(int*)(fs + 48) = 0;
            Assert.Equal(16, M6.TifDILSelectRow((P008::CTifDil*)dil, fs, 0));
            Assert.Equal(15, *(int*)(dil + 4));
            M6._lclose(*(int*)(fs + 4));

            Assert.Equal(1, M6.TifVerification((P008::CTifDil*)dil, (byte*)Str("II*"), 0));
            Assert.Equal(1, M6.TifVerification((P008::CTifDil*)dil, (byte*)Str("MM"), 0));
            Assert.Equal(0, M6.TifVerification((P008::CTifDil*)dil, (byte*)Str("BM"), 0));
        }
        finally
        {
            File.Delete(packed);
            File.Delete(raw);
        }
    }

    [Fact]
    public void PcxAndBmpRowReaders()
    {
        string pcx = TempFile("\xC3" + "U" + "\x07");
        string bmp = TempFile("\x04\x12" + "\x00\x03\x12\x30" + "\x00\x00");
        string cut = TempFile("\x08\x12" + "\x00\x00" + "\x04\x12");
        try
        {
            byte* fs = Block(696);
            *(int*)(fs + 4) = OpenFile(pcx);
            *(int*)(fs + 176) = 512;
            byte b;
            Assert.Equal(3, M6.PcxReadRunByte((P008::tagPcxFileStruct*)fs, &b));
            Assert.Equal((byte)'U', b);
            Assert.Equal(1, M6.PcxReadRunByte((P008::tagPcxFileStruct*)fs, &b));
            Assert.Equal(7, b);
            M6._lclose(*(int*)(fs + 4));

            fs = Block(1072);
            *(int*)(fs + 4) = OpenFile(bmp);
            *(int*)(fs + 8) = 8;
            *(int*)(fs + 1064) = 1024;
            byte* row = Block(8);
            // an encoded run of 4 pixels, then 3 absolute pixels, then end of line
            Assert.Equal(1, M6.ReadRLE4Row((P008::tagBmpFileStruct*)fs, row));
            Assert.Equal(new byte[] { 0x12, 0x12, 0x12, 0x30 }, Bytes(row, 4));
            M6._lclose(*(int*)(fs + 4));
            // a run of 8 in a row 4 wide stops at the row's end; a row the file ends in is an error
            *(int*)(fs + 4) = OpenFile(cut);
            *(int*)(fs + 8) = 4;
            *(int*)(fs + 1064) = 1024;
            row = Block(8);
            Assert.Equal(1, M6.ReadRLE4Row((P008::tagBmpFileStruct*)fs, row));
            Assert.Equal(new byte[] { 0x12, 0x12, 0, 0 }, Bytes(row, 4));
            Assert.Equal(0, M6.ReadRLE4Row((P008::tagBmpFileStruct*)fs, row));
            M6._lclose(*(int*)(fs + 4));

            byte* dil = Block(8);
            Assert.Equal(1, M6.BmpVerification((P008::CBmpDil*)dil, (byte*)Str("BM6"), 0));
            Assert.Equal(0, M6.BmpVerification((P008::CBmpDil*)dil, (byte*)Str("MB"), 0));
            Assert.Equal(1, M6.PcxVerification((P008::CPcxDil*)dil, (byte*)Str("\n\x05\x01"), 0));
            Assert.Equal(0, M6.PcxVerification((P008::CPcxDil*)dil, (byte*)Str("\n\x05\x02"), 0));
        }
        finally
        {
            File.Delete(pcx);
            File.Delete(bmp);
            File.Delete(cut);
        }
    }

    [Fact]
    public void MemorySeekAndNestedMenuCheck()
    {
        // from the end, as fseek: back toward the start
        P008::ImageIO* io = (P008::ImageIO*)Block(28);
        M6.ImageIOOpenMemory(io, Block(10), 10);
        Assert.Equal(1, M6.ImageIOSeek(io, -3, 2));
        Assert.Equal(7, M6.ImageIOTell(io));

        // menu entries of 12 bytes (id at +4, flags at +8) after a heading; id 0 opens a popup, -1
        // ends a level; an entry passes when its flags are among the options
        int Check(params int[] idFlags)
        {
            int* m = (int*)Block(12 + idFlags.Length * 6);
            for (int i = 0; i < idFlags.Length; i++) { m[3 + i / 2 * 3 + 1 + i % 2] = idFlags[i]; }
            return M6.mfcMenuUtilTreeNoneIncluded((P006::mfcMenuUtilStructR*)m, (uint)(1 + idFlags.Length / 2), 0x10001u);
        }
        Assert.Equal(0, Check(5, 0x10001, -1, 0));
        Assert.Equal(0, Check(0, 0, 7, 0x10001, -1, 0, -1, 0));
        Assert.Equal(1, Check(5, 0x10002, -1, 0, 6, 0x10001));
    }
}
