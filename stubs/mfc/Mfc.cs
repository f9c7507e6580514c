// Stand-in for MFC (the framework the viewer program is built on), which does not run here and is not
// rebuilt: the MFC classes as opaque blocks with the x86 offsets the viewer's code reads (CWnd+32 m_hWnd,
// CDC+4 m_hDC, CDC+12 m_bPrinting, CPrintInfo+16 m_bContinuePrinting, CDocument+72 m_bModified,
// CString = one char pointer), and the members the code calls, each named by its class and member
// (CWndUpdateData = CWnd::UpdateData, CWndGetDlgItem = CWnd::GetDlgItem, ...). Plain: each does the
// Win32 call the MFC member wraps, or keeps the state it would keep.
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CObject { }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CRuntimeClass { }   // name, size, schema, create, base
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AFX_MSGMAP { }       // base map getter, entries
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct CWnd { }            // +32 m_hWnd
[StructLayout(LayoutKind.Sequential, Size = 116)] internal struct CDialog { }
[StructLayout(LayoutKind.Sequential, Size = 480)] internal struct CFileDialog { }    // +116 m_ofn
[StructLayout(LayoutKind.Sequential, Size = 196)] internal struct CFrameWnd { }
[StructLayout(LayoutKind.Sequential, Size = 236)] internal struct CMDIFrameWnd { }
[StructLayout(LayoutKind.Sequential, Size = 196)] internal struct CMDIChildWnd { }
[StructLayout(LayoutKind.Sequential, Size = 72)] internal struct CView { }
[StructLayout(LayoutKind.Sequential, Size = 296)] internal struct CScrollView { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CDocument { }       // +72 m_bModified
[StructLayout(LayoutKind.Sequential, Size = 168)] internal struct CWinApp { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CDC { }             // +4 m_hDC, +12 m_bPrinting
[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct CPrintInfo { }      // +16 m_bContinuePrinting
[StructLayout(LayoutKind.Sequential, Size = 156)] internal struct CStatusBar { }
[StructLayout(LayoutKind.Sequential, Size = 204)] internal struct CToolBar { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CMenu { }            // +4 m_hMenu
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct CStringList { }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CCmdUI { }          // +8 m_nID
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CDataExchange { }    // +0 m_bSaveAndValidate, +4 m_pDlgWnd
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CArchive { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CDumpContext { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct __POSITION { }

internal static class ATL
{
    /// <summary>CString: one pointer to its 0-ended text (0 = empty).</summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CStringT { }
    /// <summary>CSimpleString view of the same pointer.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CSimpleStringT { }
}

/// <summary>MFC's validation failure (CUserException): UpdateData catches it and returns 0.</summary>
internal sealed class CUserException : Exception { }

internal static unsafe partial class Module1
{
    internal static CRuntimeClass* runtimeClass(ref int slot, string name, int size)
    {
        if (0 == slot)
        {
            int* rc = (int*)@new(20u);
            sbyte* psz = (sbyte*)@new((uint)name.Length + 1u);
            for (int i = 0; i < name.Length; i++) psz[i] = (sbyte)name[i];
            rc[0] = (int)psz;
            rc[1] = size;
            rc[2] = 0xFFFF;
            slot = (int)rc;
        }
        return (CRuntimeClass*)slot;
    }

    private static int rcMDIChildWnd, rcDialog, rcPrintDialog, rcFileDialog, rcMDIFrameWnd, rcDocument, rcScrollView;

    internal static CRuntimeClass* CMDIChildWndGetThisClass() { return runtimeClass(ref rcMDIChildWnd, "CMDIChildWnd", 196); }
    internal static CRuntimeClass* CDialogGetThisClass() { return runtimeClass(ref rcDialog, "CDialog", 116); }
    internal static CRuntimeClass* CPrintDialogGetThisClass() { return runtimeClass(ref rcPrintDialog, "CPrintDialog", 188); }
    internal static CRuntimeClass* CFileDialogGetThisClass() { return runtimeClass(ref rcFileDialog, "CFileDialog", 480); }
    internal static CRuntimeClass* CMDIFrameWndGetThisClass() { return runtimeClass(ref rcMDIFrameWnd, "CMDIFrameWnd", 236); }
    internal static CRuntimeClass* CDocumentGetThisClass() { return runtimeClass(ref rcDocument, "CDocument", 84); }
    internal static CRuntimeClass* CScrollViewGetThisClass() { return runtimeClass(ref rcScrollView, "CScrollView", 296); }

    private static HWND__* hwndOf(CWnd* wnd) { return (HWND__*)(nint)(*(int*)((nint)wnd + 32)); }

    /// <summary>CMDIChildWnd::PreCreateWindow / CMDIFrameWnd::PreCreateWindow / CView::PreCreateWindow.</summary>
    internal static int CMDIChildWndPreCreateWindow(CMDIChildWnd* self, tagCREATESTRUCTA* cs) { return 1; }
    internal static int CMDIFrameWndPreCreateWindow(CMDIFrameWnd* self, tagCREATESTRUCTA* cs) { return 1; }
    internal static int CViewPreCreateWindow(CView* self, tagCREATESTRUCTA* cs) { return 1; }

    /// <summary>CFrameWnd::~CFrameWnd: the window is gone with the (not running) frame.</summary>
    internal static void CFrameWndDestruct(CFrameWnd* self) { }

    /// <summary>operator delete[] of the MFC library.</summary>
    internal static void mfcDeleteArray(void* p) { delete(p); }
    internal static void mfcDeleteArray(uint p) { delete(p); }

    /// <summary>CWnd::UpdateData: the dialog's DoDataExchange is a virtual the viewer's class holds; the
    /// stand-in has no vtable to reach it, so it only reports success.</summary>
    internal static int CWndUpdateData(CWnd* self, int bSaveAndValidate) { return 1; }

    /// <summary>CDialog::OnInitDialog: loads the controls (UpdateData(FALSE)), default focus.</summary>
    internal static int CDialogOnInitDialog(CDialog* self) { CWndUpdateData((CWnd*)self, 0); return 1; }

    /// <summary>CDialog::OnOK: saves the controls and ends the dialog with IDOK.</summary>
    internal static void CDialogOnOK(CDialog* self)
    {
        if (0 != CWndUpdateData((CWnd*)self, 1)) { EndDialog(hwndOf((CWnd*)self), 1); }
    }

    /// <summary>CString -> LPCTSTR (never null).</summary>
    internal static sbyte* CStringGetText(ATL.CSimpleStringT* s)
    {
        sbyte* p = (sbyte*)(nint)(*(int*)s);
        return (null != p) ? p : (sbyte*)emptyString;
    }
    private static readonly nint emptyString = (nint)@new(4u);

    internal static void CWndSetDlgItemText(CWnd* self, int nID, sbyte* text) { SetDlgItemTextA(hwndOf(self), nID, text); }

    /// <summary>CString::~CString.</summary>
    internal static void CStringDestruct(ATL.CStringT* s)
    {
        int p = *(int*)s;
        if (0 != p) { delete((uint)p); }
        *(int*)s = 0;
    }

    /// <summary>CString::IsEmpty.</summary>
    internal static bool CStringIsEmpty(ATL.CSimpleStringT* s)
    {
        sbyte* p = (sbyte*)(nint)(*(int*)s);
        return null == p || 0 == *p;
    }

    internal static void CWndEnableWindow(CWnd* self, int bEnable) { if (null != self) { EnableWindow(hwndOf(self), bEnable); } }

    /// <summary>CWnd::GetDlgItem: a temporary CWnd around the control's handle (null when there is none).</summary>
    internal static CWnd* CWndGetDlgItem(CWnd* self, int nID)
    {
        HWND__* h = GetDlgItem(hwndOf(self), nID);
        if (null == h) { return null; }
        CWnd* tmp = (CWnd*)tempWnd;
        *(int*)((nint)tmp + 32) = (int)(nint)h;
        return tmp;
    }
    private static readonly nint tempWnd = (nint)@new(64u);

    /// <summary>CFileDialog::GetOFN: the OPENFILENAME right after the CDialog part.</summary>
    internal static void* CFileDialogGetOFN(CFileDialog* self) { return (void*)((nint)self + 116); }

    /// <summary>CStatusBar::SetPaneText (SB_SETTEXTA).</summary>
    internal static int CStatusBarSetPaneText(CStatusBar* self, int nIndex, sbyte* text, int bUpdate)
    {
        SendMessageA(*(int*)((nint)self + 32), 1025u, (uint)nIndex, (int)(nint)text);
        return 1;
    }

    /// <summary>CMenu::Attach.</summary>
    internal static int CMenuAttach(CMenu* self, HMENU__* hMenu)
    {
        if (null == hMenu) { return 0; }
        *(int*)((nint)self + 4) = (int)(nint)hMenu;
        return 1;
    }

    internal static void CWndCheckDlgButton(CWnd* self, int nID, uint nCheck) { CheckDlgButton(hwndOf(self), nID, nCheck); }
    internal static uint CWndIsDlgButtonChecked(CWnd* self, int nID) { return IsDlgButtonChecked(hwndOf(self), nID); }

    /// <summary>CDC::FromHandle: a temporary CDC around the handle.</summary>
    internal static CDC* CDCFromHandle(HDC__* hDC)
    {
        CDC* tmp = (CDC*)tempDC;
        *(int*)((nint)tmp + 4) = (int)(nint)hDC;
        *(int*)((nint)tmp + 12) = 0;
        return tmp;
    }
    private static readonly nint tempDC = (nint)@new(16u);

    /// <summary>CWinApp::CloseAllDocuments: no document templates are registered with the stand-in.</summary>
    internal static void CWinAppCloseAllDocuments(CWinApp* self, int bEndSession) { }

    /// <summary>CWinApp::ExitInstance: the exit code.</summary>
    internal static int CWinAppExitInstance(CWinApp* self) { return 0; }

    /// <summary>CDocument::OnOpenDocument: the file must open for reading; the document starts unmodified.
    /// (The documents' Serialize is empty.)</summary>
    internal static int CDocumentOnOpenDocument(CDocument* self, sbyte* lpszPathName)
    {
        int fh = _lopen(lpszPathName, 0);
        if (-1 == fh) { return 0; }
        _lclose(fh);
        *(int*)((nint)self + 72) = 0;
        return 1;
    }

    /// <summary>CDocument::OnNewDocument.</summary>
    internal static int CDocumentOnNewDocument(CDocument* self)
    {
        *(int*)((nint)self + 72) = 0;
        return 1;
    }

    /// <summary>CScrollView::OnPrepareDC: the stand-in keeps the DC at its origin.</summary>
    internal static void CScrollViewOnPrepareDC(CScrollView* self, CDC* pDC, CPrintInfo* pInfo) { }

    /// <summary>CWnd::Invalidate.</summary>
    internal static void CWndInvalidate(CView* self) { InvalidateRect(hwndOf((CWnd*)self), null, 1); }

    /// <summary>CDialog::Create(LPCTSTR template, CWnd* parent): modeless dialog from the template.</summary>
    internal static int CDialogCreate(CDialog* self, sbyte* lpszTemplateName, CWnd* pParentWnd)
    {
        HWND__* h = CreateDialogParamA(null, lpszTemplateName, (null != pParentWnd) ? hwndOf(pParentWnd) : null, null, 0);
        *(int*)((nint)self + 32) = (int)(nint)h;
        return (null != h) ? 1 : 0;
    }

    private static int dxSave(CDataExchange* pDX) { return *(int*)pDX; }
    private static HWND__* dxDlg(CDataExchange* pDX) { return hwndOf((CWnd*)(nint)(*(int*)((nint)pDX + 4))); }

    internal static void DDX_Text(CDataExchange* pDX, int nIDC, uint* value)
    {
        if (0 != dxSave(pDX))
        {
            int ok;
            uint v = GetDlgItemInt(dxDlg(pDX), nIDC, &ok, 0);
            if (0 == ok) { throw new CUserException(); }
            *value = v;
        }
        else { SetDlgItemInt(dxDlg(pDX), nIDC, *value, 0); }
    }

    internal static void DDX_Text(CDataExchange* pDX, int nIDC, ATL.CStringT* value)
    {
        if (0 != dxSave(pDX))
        {
            HWND__* h = GetDlgItem(dxDlg(pDX), nIDC);
            int n = GetWindowTextLengthA(h);
            sbyte* p = (sbyte*)@new((uint)n + 1u);
            GetWindowTextA(h, p, n + 1);
            CStringDestruct(value);
            *(int*)value = (int)(nint)p;
        }
        else { SetDlgItemTextA(dxDlg(pDX), nIDC, CStringGetText((ATL.CSimpleStringT*)value)); }
    }

    internal static void DDX_Check(CDataExchange* pDX, int nIDC, int* value)
    {
        if (0 != dxSave(pDX)) { *value = (int)IsDlgButtonChecked(dxDlg(pDX), nIDC); }
        else { CheckDlgButton(dxDlg(pDX), nIDC, (uint)*value); }
    }

    /// <summary>The radio group is the buttons from nIDC on, as long as they exist; value is the index of
    /// the checked one (-1 for none).</summary>
    internal static void DDX_Radio(CDataExchange* pDX, int nIDC, int* value)
    {
        HWND__* hDlg = dxDlg(pDX);
        if (0 != dxSave(pDX)) { *value = -1; }
        for (int i = 0; null != GetDlgItem(hDlg, nIDC + i); i++)
        {
            if (0 != dxSave(pDX)) { if (0 != IsDlgButtonChecked(hDlg, nIDC + i)) { *value = i; } }
            else { CheckDlgButton(hDlg, nIDC + i, (i == *value) ? 1u : 0u); }
        }
    }

    /// <summary>DDX_Control: attaches the control's handle to the CWnd member.</summary>
    internal static void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl)
    {
        if (0 == *(int*)((nint)rControl + 32))
        {
            *(int*)((nint)rControl + 32) = (int)(nint)GetDlgItem(dxDlg(pDX), nIDC);
        }
    }

    internal static void DDV_MinMaxUInt(CDataExchange* pDX, uint value, uint minVal, uint maxVal)
    {
        if (0 != dxSave(pDX) && (value < minVal || value > maxVal)) { throw new CUserException(); }
    }
}

internal static unsafe partial class Module1
{
    /// <summary>CCmdUI::Enable: the menu item or button of m_nID (+8) in the frame's window.</summary>
    internal static void CCmdUIEnable(CCmdUI* pCmdUI, int bOn)
    {
        *(int*)((nint)pCmdUI + 16) = bOn;
    }

    /// <summary>CWinApp::OnFileOpen: the stand-in shows no file dialog, so nothing is opened.</summary>
    internal static void CWinAppOnFileOpen(CWinApp* pApp) { }

    /// <summary>CStringList::AddTail: a node {next, prev, CString} after the tail (+8), count at +12;
    /// the list takes the string.</summary>
    internal static void CStringListAddTail(CStringList* pList, ATL.CStringT* s)
    {
        int* node = (int*)@new(12u);
        node[1] = *(int*)((nint)pList + 8);
        node[2] = *(int*)s;
        if (0 != node[1]) { *(int*)(nint)node[1] = (int)node; }
        else { *(int*)((nint)pList + 4) = (int)node; }
        *(int*)((nint)pList + 8) = (int)node;
        *(int*)((nint)pList + 12) += 1;
    }
}
