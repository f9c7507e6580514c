// The viewer's own types. The code reaches almost all of them through raw 32-bit offsets (see the
// comments); only privAppR and CSearchFileSet.eSrchOp are named members.
using System.Runtime.InteropServices;

// Application, frames, documents and views (MFC-derived; sizes as the code allocates them).
[StructLayout(LayoutKind.Sequential, Size = 272)] internal struct CTestMF3App { }     // +168 ptcInstR* (int), +248, +260
[StructLayout(LayoutKind.Sequential, Size = 600)] internal struct CMainFrame { }      // +236 CStatusBar, +392 CToolBar, +596 state mask
[StructLayout(LayoutKind.Sequential, Size = 196)] internal struct CChildFrame { }
[StructLayout(LayoutKind.Sequential, Size = 0x5c)] internal struct CTestMF3Doc { }    // +72 m_bModified, +84 PTC document
[StructLayout(LayoutKind.Sequential, Size = 0x5c)] internal struct CTestMF3ImgDoc { }
[StructLayout(LayoutKind.Sequential, Size = 664)] internal struct CTestMF3View { }    // +296 print view, +304/+308 dpi, +312 printer DC, +636 mode
[StructLayout(LayoutKind.Sequential, Size = 664)] internal struct CTestMF3PclView { }
[StructLayout(LayoutKind.Sequential, Size = 664)] internal struct CTestMF3ImgView { }
[StructLayout(LayoutKind.Sequential, Size = 664)] internal struct CTestMF3SrchView { }
[StructLayout(LayoutKind.Sequential)] internal struct streamDocR { public ATL.CStringT name; }

// Dialogs (fields from +116, after the CDialog part).
[StructLayout(LayoutKind.Sequential, Size = 132)] internal struct CAboutDlg { }       // four CString at +116..+128
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CPdfPrefs { }       // +116, +120
[StructLayout(LayoutKind.Sequential, Size = 140)] internal struct CPrintCalib { }     // +116..+136
[StructLayout(LayoutKind.Sequential, Size = 132)] internal struct CSetPage { }        // +120 max, +124 CString, +128 page
[StructLayout(LayoutKind.Sequential, Size = 120)] internal struct CSetZoomPct { }     // +116 percent
[StructLayout(LayoutKind.Sequential, Size = 324)] internal struct CStatusDlg { }      // +140/+144 pages, progress HWNDs at +188/+272
[StructLayout(LayoutKind.Sequential, Size = 216)] internal struct CIndexDlg { }       // +120 CString, +156 progress HWND, +208/+212 pending
[StructLayout(LayoutKind.Sequential, Size = 152)] internal struct CViewPrefs { }      // +116..+128, +148
[StructLayout(LayoutKind.Sequential, Size = 192)] internal struct CMyPrintDialog { }  // +188 CString
[StructLayout(LayoutKind.Sequential, Size = 10572)] internal struct CSearchDialog { } // +480 CStringList, +10516.. fields
[StructLayout(LayoutKind.Sequential, Size = 204)] internal struct CHitListScroll { }  // +116 CListBox (HWND +148), +200 notify target

// ptc client layer.
[StructLayout(LayoutKind.Sequential, Size = 5408)] internal struct ptcInstR { }       // +16 pdfInfoR, +2728 pdfPrefsR, +5404 page limit
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct pdfInfoR { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct pdfPrefsR { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct privDocR { }         // +0 name, +4 known, +8/+12 pages, +28 can rotate
[StructLayout(LayoutKind.Sequential, Size = 172)] internal struct privViewR { }       // +4/+8 size, +16 rotation, +20/+24, +160 image, +168 new doc
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct viewPageR { }        // +0 page, +16 rotation
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct docInfoR { }         // +0 pages, +4 known
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct pclidR { }           // ctrlId, prefId, extra
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct rgrpR { }             // ctrlId, value
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct mfcMenuUtilStructR { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct paramR { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct sa_accR { }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct privR { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CHiLite { }          // nAlloc, nUsed, elems (int)
[StructLayout(LayoutKind.Sequential, Size = 44)] internal struct CHiLiteElem { }      // RECT at +16, HLiteR at +32
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct HLiteR { }           // mode, flags, selected
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CHitList { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CLckList { }         // block (int), n, grow; 12-byte entries
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CStrLckList { }

/// <summary>
/// The application block ptcBeginApp returns (24 bytes: the pointers are kept in 32-bit slots).
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal unsafe struct privAppR
{
    public int allocted;
    public int bLibInit;
    private int imgMan, ptv, nativeReg, ccc;
    public CImgMan* pImgMan { get { return (CImgMan*)imgMan; } set { imgMan = (int)value; } }
    public CPtv* pPTV { get { return (CPtv*)ptv; } set { ptv = (int)value; } }
    public CLckList* pNativeReg { get { return (CLckList*)nativeReg; } set { nativeReg = (int)value; } }
    public CStrLckList* pCCC { get { return (CStrLckList*)ccc; } set { ccc = (int)value; } }
}

/// <summary>
/// The files of a search: +0 file count, +4 current file, +8 files searched, +12 matches ahead,
/// +16 names (int), +20 match pages (int), +28 match count, +80 ptcInstR*.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CSearchFileSet
{
    internal enum eSrchOp { eBeg, eEnd, eNext, ePrev, eNextMatch, ePrevMatch, eRandom }
}

// The image library's types are the viewer DLL's (008): see PartLinks.cs.
