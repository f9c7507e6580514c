// The members of the viewer's own MFC classes (app, frames, documents, views, dialogs, lists) that
// the code calls and that had no body, written from their callers.
using System.Runtime.InteropServices;
using System.Security;

internal static unsafe partial class Module1
{
    [DllImport("gdi32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int GetTextExtentPoint32A(HDC__* hdc, sbyte* lpString, int c, tagSIZE* psizl);
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int PeekMessageA(tagMSG* lpMsg, HWND__* hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int TranslateMessage(tagMSG* lpMsg);
    [DllImport("user32.dll"), SuppressUnmanagedCodeSecurity]
    internal static extern int DispatchMessageA(tagMSG* lpMsg);

    /// <summary>theApp (made on first use; its destructor is registered by theAppRegisterExit).</summary>
    internal static CTestMF3App* getApp()
    {
        if (null == theApp)
        {
            theApp = (CTestMF3App*)@new((uint)sizeof(CTestMF3App));
            theAppRegisterExit();
        }
        return theApp;
    }

    /// <summary>The destructor of theApp that theAppRegisterExit registers (CWinApp::~CWinApp: the block
    /// goes).</summary>
    internal static void theAppDestruct()
    {
        if (null != theApp)
        {
            delete(theApp);
            theApp = null;
        }
    }

    /// <summary>CTestMF3App::InitInstance: starts the PCL library through ptcBeginApp and keeps the
    /// instance at +168 (TestAppExitInstance disposes it). 0 when the library does not start.</summary>
    internal static int TestAppInitInstance(CTestMF3App* pApp)
    {
        int err;
        void* pPriv = ptcBeginApp(&err);
        if (null == pPriv)
        {
            return 0;
        }
        ptcInstR* pI = (ptcInstR*)@new((uint)sizeof(ptcInstR));
        *(int*)pI = (int)pPriv;
        *(int*)((nint)pApp + 168) = (int)pI;
        return 1;
    }

    /// <summary>The main frame's window (CWinThread::m_pMainWnd at +28 of the app, its m_hWnd at +32).</summary>
    internal static HWND__* getMainFrameWindow()
    {
        int frame = *(int*)((nint)getApp() + 28);
        return (0 != frame) ? (HWND__*)(nint)(*(int*)((nint)frame + 32)) : null;
    }

    /// <summary>The app's library instance.</summary>
    internal static ptcInstR* getPtcInst()
    {
        return (ptcInstR*)(nint)(*(int*)((nint)getApp() + 168));
    }

    // Message maps: the entry tables (command id to handler) and the base-map links are not in the
    // files, so each class's map holds only the end marker.
    private static int mmSearchDlg, mmIndexDlg, mmMainFrame, mmPdfPrefs, mmStatusDlg, mmApp, mmPclView, mmSrchView, mmView, mmViewPrefs;

    private static AFX_MSGMAP* messageMap(ref int slot)
    {
        if (0 == slot)
        {
            slot = (int)@new(8u + 24u);
            *(int*)((nint)slot + 4) = slot + 8;
        }
        return (AFX_MSGMAP*)slot;
    }

    internal static AFX_MSGMAP* SearchDlgGetThisMessageMap() { return messageMap(ref mmSearchDlg); }
    internal static AFX_MSGMAP* IndexDlgGetThisMessageMap() { return messageMap(ref mmIndexDlg); }
    internal static AFX_MSGMAP* MainFrameGetThisMessageMap() { return messageMap(ref mmMainFrame); }
    internal static AFX_MSGMAP* PdfPrefsGetThisMessageMap() { return messageMap(ref mmPdfPrefs); }
    internal static AFX_MSGMAP* StatusDlgGetThisMessageMap() { return messageMap(ref mmStatusDlg); }
    internal static AFX_MSGMAP* TestAppGetThisMessageMap() { return messageMap(ref mmApp); }
    internal static AFX_MSGMAP* PclViewGetThisMessageMap() { return messageMap(ref mmPclView); }
    internal static AFX_MSGMAP* SearchViewGetThisMessageMap() { return messageMap(ref mmSrchView); }
    internal static AFX_MSGMAP* TestViewGetThisMessageMap() { return messageMap(ref mmView); }
    internal static AFX_MSGMAP* ViewPrefsGetThisMessageMap() { return messageMap(ref mmViewPrefs); }

    private static int rcTestView;

    /// <summary>CTestMF3View::GetThisClass (the base of the Img, Pcl and Srch views).</summary>
    internal static CRuntimeClass* TestViewGetThisClass() { return runtimeClass(ref rcTestView, "CTestMF3View", 664); }

    /// <summary>CTestMF3Doc constructor: the PTC document (+84) is opened later, by
    /// TestDocOpenPtcDoc.</summary>
    internal static CTestMF3Doc* TestDocConstruct(CTestMF3Doc* pDoc)
    {
        *(int*)((nint)pDoc + 72) = 0;
        *(int*)((nint)pDoc + 84) = 0;
        return pDoc;
    }

    internal static CTestMF3ImgDoc* ImgDocConstruct(CTestMF3ImgDoc* pDoc)
    {
        *(int*)((nint)pDoc + 72) = 0;
        *(int*)((nint)pDoc + 84) = 0;
        return pDoc;
    }

    /// <summary>Before CDocument::OnOpenDocument: the PCL file must have pages (or JIT be on); the
    /// PTC document (name, pages not yet known) is kept at +84. Until the pages are counted (from
    /// page 1 on, by ptcPageInRange) the first page is in range.</summary>
    internal static int TestDocOpenPtcDoc(CTestMF3Doc* pDoc, sbyte* lpszPathName)
    {
        if (0 == ptcPclFileHasPages(lpszPathName))
        {
            return 0;
        }
        privDocR* pD = docNew(lpszPathName);
        *(int*)((nint)pD + 12) = 1;
        *(int*)((nint)pDoc + 84) = (int)pD;
        return 1;
    }

    /// <summary>A PTC document: a copy of the name (+0), pages not yet known, can rotate (+28).</summary>
    private static privDocR* docNew(sbyte* lpszPathName)
    {
        int n = lstrlenA(lpszPathName);
        privDocR* pD = (privDocR*)@new((uint)sizeof(privDocR));
        sbyte* name = (sbyte*)@new((uint)n + 1u);
        memmove(name, lpszPathName, (uint)n + 1u);
        *(int*)pD = (int)name;
        *(int*)((nint)pD + 28) = 1;
        return pD;
    }

    /// <summary>CTestMF3ImgDoc::OnOpenDocument: the image is opened through the app's image library
    /// (ptcOpenImage) and its pages counted under the page limit; the PTC document (name, pages known)
    /// is kept at +84 for the image view. Then CDocument::OnOpenDocument.</summary>
    internal static int ImgDocOnOpenDocument(CTestMF3ImgDoc* pDoc, sbyte* lpszPathName)
    {
        ptcInstR* pI = getPtcInst();
        privAppR* pA = (null != pI) ? (privAppR*)(nint)(*(int*)pI) : null;
        int n;
        if (null == pA || null == ptcOpenImage(lpszPathName, pA->pImgMan, pA->pPTV, null, &n) || 0 == n)
        {
            return 0;
        }
        privDocR* pD = docNew(lpszPathName);
        *(int*)((nint)pD + 4) = 1;
        *(int*)((nint)pD + 8) = n;
        *(int*)((nint)pD + 12) = n;
        *(int*)((nint)pDoc + 84) = (int)pD;
        return CDocumentOnOpenDocument((CDocument*)pDoc, lpszPathName);
    }

    /// <summary>CTestMF3View constructor: no print view yet, 300 dpi, normal (not search) mode.</summary>
    internal static CTestMF3View* TestViewConstruct(CTestMF3View* view)
    {
        *(int*)((nint)view + 296) = 0;
        *(int*)((nint)view + 300) = 0;
        *(int*)((nint)view + 304) = 300;
        *(int*)((nint)view + 308) = 300;
        *(int*)((nint)view + 312) = 0;
        *(int*)((nint)view + 316) = 0;
        *(int*)((nint)view + 636) = 0;
        return view;
    }

    /// <summary>OnActivateView: the activated view sets the main frame's toolbar to its page mask.</summary>
    internal static void TestViewOnActivateView(CTestMF3View* view, int bActivate, CView* pActivateView, CView* pDeactiveView)
    {
        int frame = *(int*)((nint)getApp() + 28);
        if (0 != bActivate && (CView*)view == pActivateView && 0 != frame)
        {
            MainFrameSetStateMask((CMainFrame*)frame, viewGetPageMask(view));
        }
    }

    // The Img, Pcl and Srch views' classes. A view made by its class's CreateObject keeps the class
    // at +0 (the object's vtable slot), so that the virtuals the base calls reach the view's own.
    private static int rcImgView, rcPclView, rcSrchView;

    private static CObject* viewCreateObject(CRuntimeClass* rc)
    {
        CObject* view = TestViewCreateObject();
        if (null != view)
        {
            *(int*)view = (int)rc;
        }
        return view;
    }

    internal static CObject* ImgViewCreateObject() { return viewCreateObject(runtimeClass(ref rcImgView, "CTestMF3ImgView", 664)); }
    internal static CObject* PclViewCreateObject() { return viewCreateObject(runtimeClass(ref rcPclView, "CTestMF3PclView", 664)); }
    internal static CObject* SrchViewCreateObject() { return viewCreateObject(runtimeClass(ref rcSrchView, "CTestMF3SrchView", 664)); }

    /// <summary>GetPageMask of the view's own class (ImgViewGetPageMask, PclViewGetPageMask,
    /// SearchViewGetPageMask), else the base's.</summary>
    internal static uint viewGetPageMask(CTestMF3View* view)
    {
        int rc = *(int*)view;
        if (0 != rc && rcImgView == rc) { return ImgViewGetPageMask((CTestMF3ImgView*)view); }
        if (0 != rc && rcPclView == rc) { return PclViewGetPageMask((CTestMF3PclView*)view); }
        if (0 != rc && rcSrchView == rc) { return SearchViewGetPageMask((CTestMF3SrchView*)view); }
        return TestViewGetPageMask(view);
    }

    /// <summary>After the page count for printing: printing starts at the first page again.</summary>
    internal static void TestViewRestartPrint(CTestMF3View* view)
    {
        *(int*)((nint)view + 300) = 0;
        *(int*)((nint)view + 316) = 0;
    }

    /// <summary>OnUpdate command UI: a page command is enabled while the view has a print DC or a view.</summary>
    internal static void TestViewOnUpdatePageCmd(CTestMF3View* view, CCmdUI* pCmdUI)
    {
        CCmdUIEnable(pCmdUI, (0 != *(int*)((nint)view + 296) || 0 == *(int*)((nint)view + 636)) ? 1 : 0);
    }

    /// <summary>Toolbar update: each button's option flags (its TBBUTTON dwData) are tested against the
    /// state mask with opt_incl, and the button is enabled accordingly (TB_ENABLEBUTTON).</summary>
    internal static void MainFrameUpdateToolBar(CMainFrame* self, CToolBar* pBar, uint dwStateMask)
    {
        int hBar = *(int*)((nint)pBar + 32);
        int n = SendMessageA(hBar, 1048u, 0u, 0);
        int* button = (int*)@new(20u);
        for (int i = 0; i < n; i++)
        {
            if (0 != SendMessageA(hBar, 1047u, (uint)i, (int)button) && 0 != (uint)button[3])
            {
                SendMessageA(hBar, 1025u, (uint)button[1], opt_incl((uint)button[3], dwStateMask));
            }
        }
        delete(button);
    }

    /// <summary>Width in pixels of the first n characters of pStr on the DC.</summary>
    internal static int fmtpathTextExtent(sbyte* pStr, int n, CDC* pDC)
    {
        tagSIZE size;
        GetTextExtentPoint32A((HDC__*)(nint)(*(int*)((nint)pDC + 4)), pStr, n, &size);
        return size.cx;
    }

    private static void pumpMessages()
    {
        tagMSG msg;
        while (0 != PeekMessageA(&msg, null, 0u, 0u, 1u))
        {
            TranslateMessage(&msg);
            DispatchMessageA(&msg);
        }
    }

    /// <summary>Index dialog: lets the dialog's buttons be pressed while indexing runs.</summary>
    internal static void IndexDlgPumpMessages(CIndexDlg* self)
    {
        pumpMessages();
    }

    /// <summary>Status dialog: shows the values set while it was hidden (+116), then lets it paint.</summary>
    internal static void StatusDlgUpdate(CStatusDlg* pDlg)
    {
        if (0 != *(int*)((nint)pDlg + 116) && 0 != *(int*)((nint)pDlg + 120))
        {
            CWndUpdateData((CWnd*)pDlg, 0);
            *(int*)((nint)pDlg + 116) = 0;
        }
        pumpMessages();
    }

    /// <summary>The app's File Open, run by cgs with the open filter at +248.</summary>
    internal static void TestAppFileOpen(CTestMF3App* pApp)
    {
        CWinAppOnFileOpen((CWinApp*)pApp);
    }

    /// <summary>The hit list tells the search view (its notify target) which hit was chosen.</summary>
    internal static void HitListScrollNotify(int target, int sel)
    {
        if (0 <= sel)
        {
            SearchGoTo((CTestMF3SrchView*)target, sel);
        }
    }

    /// <summary>Finds a free (zeroed) slot of the lock list, growing it by its step when all are used.</summary>
    internal static int LckListFindFreeSlot(CLckList* self, int* rInx)
    {
        int n = *(int*)((nint)self + 4);
        int* block = (int*)(nint)(*(int*)self);
        for (int i = 0; i < n; i++)
        {
            if (0 == block[i * 3])
            {
                *rInx = i;
                return 1;
            }
        }
        int grow = *(int*)((nint)self + 8);
        int* bigger = (int*)@new((uint)((n + grow) * 12));
        if (null == bigger)
        {
            return 0;
        }
        memmove(bigger, block, (uint)(n * 12));
        delete(block);
        *(int*)self = (int)bigger;
        *(int*)((nint)self + 4) = n + grow;
        *rInx = n;
        return 1;
    }

    /// <summary>The search dialog's file list: every path the dialog returned goes into the list.</summary>
    internal static void SearchDlgGetFileList(CSearchDialog* self, CStringList* pList)
    {
        __POSITION* pos = (__POSITION*)(nint)(*(int*)((nint)CFileDialogGetOFN((CFileDialog*)self) + 28));
        int s = 0;
        while (null != pos && 0 != SearchDlgNextPathName(self, &pos, (ATL.CStringT*)&s))
        {
            CStringListAddTail(pList, (ATL.CStringT*)&s);
            s = 0;
        }
    }

    /// <summary>GetNextPathName: the OPENFILENAME buffer holds one full path, or a folder and then
    /// names, each 0-ended, with an empty one at the end. Gives the next full path and moves on
    /// (pos becomes null after the last one).</summary>
    internal static int SearchDlgNextPathName(CSearchDialog* self, __POSITION** pos, ATL.CStringT* CStr)
    {
        sbyte* buf = (sbyte*)(nint)(*(int*)((nint)CFileDialogGetOFN((CFileDialog*)self) + 28));
        sbyte* p = (sbyte*)(nint)(*(int*)pos);
        if (null == p || null == buf || 0 == *p)
        {
            *(int*)pos = 0;
            return 0;
        }
        int dirLen = lstrlenA(buf);
        int n = lstrlenA(p);
        sbyte* path;
        if (0 == buf[dirLen + 1])
        {
            path = (sbyte*)@new((uint)n + 1u);
            memmove(path, p, (uint)n + 1u);
        }
        else
        {
            if (p == buf)
            {
                p = buf + dirLen + 1;
                n = lstrlenA(p);
            }
            path = (sbyte*)@new((uint)(dirLen + n + 2));
            memmove(path, buf, (uint)dirLen);
            path[dirLen] = 92;
            memmove(path + dirLen + 1, p, (uint)n + 1u);
        }
        CStringDestruct(CStr);
        *(int*)CStr = (int)path;
        p = p + n + 1;
        *(int*)pos = (0 != *p && 0 != buf[dirLen + 1]) ? (int)p : 0;
        return 1;
    }
}
