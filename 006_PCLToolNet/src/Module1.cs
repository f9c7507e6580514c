internal partial class Module1 {
    /// <summary>
    /// Passes every argument straight to GetPrivateProfileStringA and returns its result unchanged.
    /// Missing keys and short buffers therefore behave exactly as they do in the ANSI Win32 call.
    /// </summary>
    internal static unsafe uint GetPrivateProfileString(sbyte* lpAppName, sbyte* lpKeyName, 
                                                        sbyte* lpDefault, sbyte* lpReturnedString, 
                                                        uint nSize, sbyte* lpFileName) {
        return GetPrivateProfileStringA(lpAppName, lpKeyName, lpDefault, 
                                        lpReturnedString, nSize, lpFileName);
    }

    /// <summary>
    /// Walks to the terminating zero while remembering the last character. If the string is
    /// non-empty and ends in neither 92 ('\') nor 58 (':') in ASCII, the terminator is overwritten
    /// with a backslash and a new zero is written after it, so the buffer needs room for one more
    /// byte. The returned pointer is the final terminator: "C:\dir" becomes "C:\dir\" and the
    /// caller can append a file name at the returned address, while "C:" is left unchanged.
    /// </summary>
    internal static unsafe sbyte* assureBackslashEnd(sbyte* p) {
        sbyte ch;
        int length;

        length = 0;
        ch = *p;
        if (ch != 0) {
            sbyte last;

            do {
                last = ch;
                length++;
                p = p + 1;
                ch = *p;
            } while (ch != 0);
            if (length != 0 && last != 92 && last != 58) {
                *p = 92;
                p = p + 1;
                *p = 0;
            }
        }
        // On an empty string p never advanced, so the returned pointer is the original start,
        // which already points at the zero.
        return p;
    }

    internal static unsafe CRuntimeClass* ChildFrameGetBaseClass() {
        return CMDIChildWndGetThisClass();
    }

    internal static unsafe void ChildFrameDestruct(CMDIChildWnd* self) {
        CFrameWndDestruct((CFrameWnd*)self);
    }

    /// <summary>
    /// The int at offset 32 of the 32-bit CREATESTRUCTA is the window style. The extra bits are
    /// ORed in so styles already requested are kept. The base MDI child PreCreateWindow then
    /// decides whether creation goes ahead, and its result is normalized to 1 or 0.
    /// </summary>
    internal static unsafe int ChildFramePreCreateWindow(CChildFrame* self, tagCREATESTRUCTA* cs) {
        *(int*)((nint)cs + 32) = *(int*)((nint)cs + 32) | 285212672;
        return (CMDIChildWndPreCreateWindow((CMDIChildWnd*)self, cs) != 0) ? 1 : 0;
    }

    internal static unsafe void bwx(CWnd* self, CDataExchange* pDX) {
    }

    internal static unsafe void bwy(CObject* self, CDumpContext* dc) {
    }

    internal static unsafe void bwz(CObject* self) {
    }

    internal static unsafe void bxa(CObject* self, CArchive* ar) {
    }

    internal static unsafe void operatorDelete(void* p) {
        delete(p);
    }

    /// <summary>
    /// The header holds three ints: capacity at offset 0, used count at offset 4 and the element
    /// buffer address at offset 8, with 44 bytes per element. A zero or negative nAlloc yields
    /// capacity 0 and no buffer. Otherwise the buffer is sized up front; for example, nAlloc 10
    /// requests 440 bytes.
    /// </summary>
    internal static unsafe CHiLite* HiLiteConstruct(CHiLite* self, int nAlloc) {
        int count;
        CHiLiteElem* elems;

        *(int*)((nint)self + 4) = 0;
        if (nAlloc <= 0) {
            count = 0;
        }
        else {
            count = nAlloc;
        }
        *(int*)self = count;
        if (count != 0) {
            int size;

            // 97612893 is the largest count whose size still fits in 32 bits (97612893 × 44 =
            // 4294967292). Larger counts request size -1, which becomes 0xFFFFFFFF as an unsigned
            // request instead of a wrapped, too-small size.
            if ((uint)count <= 97612893u) {
                size = count * 44;
            }
            else {
                size = -1;
            }
            elems = (CHiLiteElem*)@new((uint)size);
        }
        else {
            elems = null;
        }
        *(int*)((nint)self + 8) = (int)(nint)elems;
        return self;
    }

    /// <summary>
    /// Releases the buffer and zeroes pointer, count and capacity, returning the object to the
    /// state of a zero-size construction. A second call sees a zero pointer and skips delete.
    /// </summary>
    internal static unsafe void HiLiteFree(CHiLite* self) {
        uint elems;

        elems = (uint)*(int*)((nint)self + 8);
        if (elems != 0u) {
            delete(elems);
            *(int*)((nint)self + 8) = 0;
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)self = 0;
    }

    /// <summary>
    /// Clears only the used count. The buffer and capacity stay, so later entries reuse the
    /// existing storage without reallocating.
    /// </summary>
    internal static unsafe void HiLiteReset(CHiLite* self) {
        *(int*)((nint)self + 4) = 0;
    }

    internal static unsafe CRuntimeClass* HitListScrollGetBaseClass() {
        return CDialogGetThisClass();
    }

    /// <summary>
    /// Binds dialog control 141 to the window object embedded at offset 116. The list methods below
    /// read a handle at offset 148, which is offset 32 inside that embedded object, the same field
    /// WndEnable and WndDisable read from a CWnd. They therefore rely on this exchange having
    /// attached the control.
    /// </summary>
    internal static unsafe void HitListScrollDoDataExchange(CHitListScroll* self, CDataExchange* pDX) {
        DDX_Control(pDX, 141, (CWnd*)((nint)self + 116));
    }

    internal static unsafe void HitListScrollAddLine(CHitListScroll* self, sbyte* pszLine) {
        // The string address travels as the message lParam, cast to a 32-bit int. Whatever the
        // control answers is discarded.
        SendMessageA(*(int*)((nint)self + 148), 384u, 0u, (int)pszLine);
    }

    internal static unsafe int HitListScrollGetCount(CHitListScroll* self) {
        return SendMessageA(*(int*)((nint)self + 148), 395u, 0u, 0);
    }

    /// <summary>
    /// After the control's selection changes, UpdateData(0) pushes member values back into the
    /// dialog's controls.
    /// </summary>
    internal static unsafe void HitListScrollSetSel(CHitListScroll* self, int inx) {
        SendMessageA(*(int*)((nint)self + 148), 390u, (uint)inx, 0);
        CWndUpdateData((CWnd*)self, 0);
    }

    /// <summary>
    /// The value at offset 200 gates notification. While it is zero, selection changes are ignored;
    /// otherwise the control's current selection index is read and passed with that value to
    /// HitListScrollNotify.
    /// </summary>
    internal static unsafe void HitListScrollOnSelChange(CHitListScroll* self) {
        int selection;

        if (*(int*)((nint)self + 200) != 0) {
            selection = SendMessageA(*(int*)((nint)self + 148), 392u, 0u, 0);
            HitListScrollNotify(*(int*)((nint)self + 200), selection);
        }
    }

    /// <summary>
    /// The numeric template ID is narrowed to 16 bits and passed as a pointer value, the Win32
    /// integer-resource form, so IDs above 65535 lose their high bits.
    /// </summary>
    internal static unsafe int CDialogCreateById(CDialog* self, uint nIDTemplate, CWnd* pParentWnd) {
        return CDialogCreate(self, (sbyte*)(ushort)nIDTemplate, pParentWnd);
    }

    internal static unsafe void WndDisable(CWnd* self) {
        // EnableWindow is called on the handle stored at offset 32 of the CWnd; WndEnable below
        // makes the same call with 1.
        EnableWindow(*(int*)((nint)self + 32), 0);
    }

    internal static unsafe void WndEnable(CWnd* self) {
        EnableWindow(*(int*)((nint)self + 32), 1);
    }

    /// <summary>
    /// The layout is an entry block at offset 0, capacity at 4 and growth increment at 8, with
    /// 12-byte entries. Non-positive arguments are raised to 1, so nInitial 0 and nIncrement -5
    /// give one 12-byte entry and an increment of 1. The block is therefore always requested.
    /// </summary>
    internal static unsafe CLckList* LckListConstruct(CLckList* self, int nInitial, int nIncrement) {
        void* entry;
        int initial;
        uint remaining;
        int increment;
        void* block;
        int size;

        if (nInitial > 0) {
            initial = nInitial;
        }
        else {
            initial = 1;
        }
        *(int*)((nint)self + 4) = initial;
        // 357913941 × 12 = 4294967292 is the largest size that fits in 32 bits. A larger count
        // asks for size -1 (0xFFFFFFFF unsigned) rather than a wrapped small size.
        if ((uint)initial <= 357913941u) {
            size = initial * 12;
        }
        else {
            size = -1;
        }

        block = @new((uint)size);
        *(int*)self = (int)(nint)block;
        if (nIncrement > 0) {
            increment = nIncrement;
        }
        else {
            increment = 1;
        }
        *(int*)((nint)self + 8) = increment;
        // Each entry's three ints are zeroed so every slot starts empty. The count is read back
        // from the stored capacity, which is at least 1 here.
        if (0 < *(int*)((nint)self + 4)) {
            entry = block;
            remaining = (uint)*(int*)((nint)self + 4);
            do {
                *(int*)entry = 0;
                *(int*)((nint)entry + 4) = 0;
                *(int*)((nint)entry + 8) = 0;
                entry = (void*)((nint)entry + 12);
                remaining--;
            } while (remaining > 0u);
        }
        return self;
    }

    /// <summary>
    /// Frees the entry block and zeroes the pointer, so a repeated call does nothing. Capacity and
    /// increment are left as they were.
    /// </summary>
    internal static unsafe void LckListDestruct(CLckList* self) {
        uint block;

        block = (uint)*(int*)self;
        if (block != 0u) {
            delete(block);
            *(int*)self = 0;
        }
    }

    /// <summary>
    /// The out index is preset to -1 so it holds a defined value even if LckListFindFreeSlot does
    /// not write it. The return value is that function's result unchanged.
    /// </summary>
    internal static unsafe int LckListGetFreeSlot(CLckList* self, int* rInx) {
        *rInx = -1;
        return LckListFindFreeSlot(self, rInx);
    }

    /// <summary>
    /// Construction is delegated entirely to the base list with the same arguments, so the string
    /// variant shares its layout and its clamping of sizes.
    /// </summary>
    internal static unsafe CStrLckList* StrLckListConstruct(CStrLckList* self, int nInitial, int nIncrement) {
        LckListConstruct((CLckList*)self, nInitial, nIncrement);
        return self;
    }

    /// <summary>
    /// Repeats the base destructor's steps on the same offset-0 block pointer: it frees the block
    /// if set, then zeroes the pointer.
    /// </summary>
    internal static unsafe void StrLckListDestruct(CStrLckList* self) {
        uint block;

        block = (uint)*(int*)self;
        if (block != 0u) {
            delete(block);
            *(int*)self = 0;
        }
    }

    internal static unsafe CRuntimeClass* MyPrintDialogGetBaseClass() {
        return CPrintDialogGetThisClass();
    }

    internal static unsafe int MyPrintDialogOnInitDialog(CMyPrintDialog* self) {
        // The control text is set from the CString at offset 188 before the base OnInitDialog
        // runs, and the base result is returned unchanged.
        CWndSetDlgItemText((CWnd*)self, 1199, CStringGetText((ATL.CSimpleStringT*)((nint)self + 188)));
        return CDialogOnInitDialog((CDialog*)self);
    }

    internal static unsafe CRuntimeClass* SearchDlgGetBaseClass() {
        return CFileDialogGetThisClass();
    }

    internal static unsafe AFX_MSGMAP* SearchDlgGetMessageMap(CSearchDialog* self) {
        return SearchDlgGetThisMessageMap();
    }

    /// <summary>
    /// Data moves only while the flag at offset 10516 is nonzero; when it is zero, none of these
    /// controls is read or written in either direction. The radio group starting at 1209 stores a
    /// single group index at offset 10552. The three text controls 1206 to 1208 map to consecutive
    /// CStrings at 10556, 10560 and 10564.
    /// </summary>
    internal static unsafe void SearchDlgDoDataExchange(CSearchDialog* self, CDataExchange* pDX) {
        if (0 != *(int*)((nint)self + 10516)) {
            DDX_Check(pDX, 1210, (int*)((nint)self + 10524));
            DDX_Check(pDX, 1212, (int*)((nint)self + 10532));
            DDX_Radio(pDX, 1209, (int*)((nint)self + 10552));
            DDX_Check(pDX, 1215, (int*)((nint)self + 10536));
            DDX_Text(pDX, 1206, (ATL.CStringT*)((nint)self + 10556));
            DDX_Text(pDX, 1207, (ATL.CStringT*)((nint)self + 10560));
            DDX_Text(pDX, 1208, (ATL.CStringT*)((nint)self + 10564));
        }
    }

    internal static unsafe int SearchDlgOnFileNameOK(CSearchDialog* self) {
        // UpdateData(1) runs first so the flag at offset 10568 and the strings reflect the
        // controls before the file list is built into the CStringList at offset 480. Returning 0
        // tells the file dialog to accept the selection in every case.
        CWndUpdateData((CWnd*)self, 1);
        if (0 == *(int*)((nint)self + 10568)) {
            SearchDlgGetFileList(self, (CStringList*)((nint)self + 480));
        }
        return 0;
    }

    internal static unsafe void SearchDlgOnHelp(CSearchDialog* self) {
        // Null makes ptcinstShowHelp fall back to the application's instance pointer, and id 1023
        // is translated there through htmlhelpXlate to 1016.
        ptcinstShowHelp(null, 1023);
    }

    internal static unsafe int SearchDlgOnInitDialog(CSearchDialog* self) {
        CDialogOnInitDialog((CDialog*)self);
        // The enable state is computed from the member strings, which at this point hold whatever
        // they held before the dialog opened. The return of 1 does not depend on the base result.
        SearchDlgEnableControls(self);
        return 1;
    }

    internal static unsafe int SearchDlgFirstPathName(CSearchDialog* self, __POSITION** pos, ATL.CStringT* CStr) {
        *(int*)pos = *(int*)((nint)CFileDialogGetOFN((CFileDialog*)self) + 28);
        return SearchDlgNextPathName(self, pos, CStr);
    }

    internal static unsafe void bzu(CSearchDialog* self) {
        // Pulls control contents into the members before recomputing, because
        // SearchDlgEnableControls reads the member strings, not the controls. The two handlers
        // after this one repeat the same two steps.
        CWndUpdateData((CWnd*)self, 1);
        SearchDlgEnableControls(self);
    }

    internal static unsafe void bzv(CSearchDialog* self) {
        CWndUpdateData((CWnd*)self, 1);
        SearchDlgEnableControls(self);
    }

    internal static unsafe void bzw(CSearchDialog* self) {
        CWndUpdateData((CWnd*)self, 1);
        SearchDlgEnableControls(self);
    }

    /// <summary>
    /// Control 1207 is enabled when the string at offset 10556 is non-empty, and 1208 only when
    /// both 10556 and 10560 are non-empty. For example, text "abc" with an empty second string
    /// enables 1207 but disables 1208.
    /// </summary>
    internal static unsafe void SearchDlgEnableControls(CSearchDialog* self) {
        int enable;
        int hasText;
        ATL.CSimpleStringT* findText;

        findText = (ATL.CSimpleStringT*)((nint)self + 10556);
        hasText = !CStringIsEmpty(findText) ? 1 : 0;
        CWndEnableWindow(CWndGetDlgItem((CWnd*)self, 1207), hasText);
        if (!CStringIsEmpty(findText) && !CStringIsEmpty((ATL.CSimpleStringT*)((nint)self + 10560))) {
            enable = 1;
        }
        else {
            enable = 0;
        }
        CWndEnableWindow(CWndGetDlgItem((CWnd*)self, 1208), enable);
    }

    /// <summary>
    /// Clears the count at offset 0, frees the array at offset 12 whenever it is set, and zeroes
    /// offset 8. The array at offset 4 is freed only when the int at offset 16 is nonzero, so that
    /// int marks whether this object owns the array. In both cases the pointer and the marker end
    /// up zero.
    /// </summary>
    internal static unsafe void HitListReset(CHitList* self) {
        uint ptr;

        *(int*)self = 0;
        ptr = (uint)*(int*)((nint)self + 12);
        if (ptr != 0u) {
            mfcDeleteArray(ptr);
            *(int*)((nint)self + 12) = 0;
        }
        *(int*)((nint)self + 8) = 0;
        ptr = (uint)*(int*)((nint)self + 4);
        if (ptr != 0u && 0 != *(int*)((nint)self + 16)) {
            mfcDeleteArray(ptr);
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 16) = 0;
    }

    /// <summary>
    /// Walks the file count at offset 0. For each file, an index kind is built only if it was
    /// requested and either bRegenAll is set or that kind's verify call returns 0; when neither
    /// kind is needed, no call is made. The loop stops at the first ptcinstIndex result of 0 and
    /// returns it, so an empty set returns 1. Example: with bNeedTnx 1, bNeedHix 0 and bRegenAll 0,
    /// a file whose Tnx verifies is skipped.
    /// </summary>
    internal static unsafe int SearchFileSetIndex(CSearchFileSet* self, int bNeedTnx, int bNeedHix, int bRegenAll) {
        uint index;
        int needTnx;
        int needHix;
        int result;

        index = 0u;
        result = 1;
        while (index < (uint)*(int*)self) {
            needTnx = (0 != bNeedTnx && (0 != bRegenAll || 0 == ptcinstVfyTnx(SearchFileSetFileName(self, index)))) ? 1 : 0;
            needHix = (0 != bNeedHix && (0 != bRegenAll || 0 == ptcinstVfyHix(SearchFileSetFileName(self, index)))) ? 1 : 0;
            if (0 != needTnx || 0 != needHix) {
                // result is only overwritten here, so a skipped file keeps the previous result.
                result = ptcinstIndex(SearchFileSetFileName(self, index), needTnx, needHix);
            }
            index++;
            if (0 == result) {
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Stores the instance pointer at offset 80 and zeroes the fields at 4 and 8 before moving to
    /// the start, so a repeated Begin restarts from scratch. It reports 1 when the value at offset
    /// 28 is nonzero after the move; SearchFileSetCanMove also uses that value as the bound for
    /// ePrevMatch.
    /// </summary>
    internal static unsafe int SearchFileSetBegin(CSearchFileSet* self, ptcInstR* pInst) {
        *(int*)((nint)self + 80) = (int)(nint)pInst;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        SearchFileSetMove(self, CSearchFileSet.eSrchOp.eBeg, 0);
        if (0u != *(int*)((nint)self + 28)) {
            return 1;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Offset 0 is the file count and offset 4 the current position, compared unsigned, so a
    /// negative position reads as very large. With 3 files at position 2: eBeg and eNext give 1,
    /// eEnd gives 0 because 3 &lt; 3 fails, and ePrev gives 1. The match cases test the field at 12
    /// against 0 and against the value at 28. eRandom always answers 1 and unknown operations
    /// answer 0.
    /// </summary>
    internal static unsafe int SearchFileSetCanMove(CSearchFileSet* self, CSearchFileSet.eSrchOp op) {
        int result;

        switch (op) {
            case CSearchFileSet.eSrchOp.eBeg:
                result = ((uint)*(int*)((nint)self + 4) < (uint)*(int*)self) ? 1 : 0;
                break;
            case CSearchFileSet.eSrchOp.eEnd:
                result = ((uint)(*(int*)((nint)self + 4) + 1) < (uint)*(int*)self) ? 1 : 0;
                break;
            case CSearchFileSet.eSrchOp.eNext:
                result = ((uint)*(int*)((nint)self + 4) < (uint)*(int*)self) ? 1 : 0;
                break;
            case CSearchFileSet.eSrchOp.ePrev:
                result = (0 < *(int*)((nint)self + 4)) ? 1 : 0;
                break;
            case CSearchFileSet.eSrchOp.eNextMatch:
                result = (0u != *(int*)((nint)self + 12)) ? 1 : 0;
                break;
            case CSearchFileSet.eSrchOp.ePrevMatch:
                result = ((uint)(*(int*)((nint)self + 12) + 1) < (uint)*(int*)((nint)self + 28)) ? 1 : 0;
                break;
            case CSearchFileSet.eSrchOp.eRandom:
                result = 1;
                break;
            default:
                result = 0;
                break;
        }
        return result;
    }

    /// <summary>
    /// Counts bytes up to the terminator and returns ten per character without measuring anything,
    /// so "abc" gives 30 and an empty string gives 0.
    /// </summary>
    internal static unsafe int fmtpathStrWidth(sbyte* pszStr) {
        int length;

        length = 0;
        if (*pszStr != 0) {
            do {
                length++;
            } while (*(sbyte*)(length + (nint)pszStr) != 0);
        }
        return length * 10;
    }

    /// <summary>
    /// Grows a prefix one character at a time, measuring each prefix from the start with
    /// fmtpathTextExtent, until a prefix exceeds maxpix or all ln characters fit. It returns how
    /// many characters fit and writes the width of the last fitting prefix to rnpix. With extents
    /// 10, 20, 30 and maxpix 25 it returns 2 with width 20. With ln 0, or a first character already
    /// too wide, it returns 0 and width 0.
    /// </summary>
    internal static unsafe int fmtpathFitChars(sbyte* pStr, int ln, int maxpix, CDC* pDC, int* rnpix) {
        int width;
        int count;
        int more;
        int lastWidth;

        lastWidth = 0;
        count = 0;
        more = 1;
        if (0 < ln) {
            while (more != 0) {
                width = fmtpathTextExtent(pStr, count + 1, pDC);
                if (width <= maxpix) {
                    more = 1;
                    count++;
                    lastWidth = width;
                }
                else {
                    more = 0;
                }
                if (count >= ln) {
                    break;
                }
            }
        }
        *rnpix = lastWidth;
        return count;
    }

    internal static unsafe CRuntimeClass* IndexDlgGetBaseClass() {
        return CDialogGetThisClass();
    }

    internal static unsafe void IndexDlgDoDataExchange(CIndexDlg* self, CDataExchange* pDX) {
        DDX_Text(pDX, 1220, (ATL.CStringT*)((nint)self + 120));
        // The progress control is bound at offset 124, so its handle lands at offset 156 (124 +
        // 32), which IndexDlgSetProgress and IndexDlgOnInitDialog send to.
        DDX_Control(pDX, 1219, (CWnd*)((nint)self + 124));
    }

    internal static unsafe AFX_MSGMAP* IndexDlgGetMessageMap(CIndexDlg* self) {
        return IndexDlgGetThisMessageMap();
    }

    internal static unsafe void caz(CIndexDlg* self) {
        // Offsets 208 and 212 hold a pending flag and a request id. While a request is pending,
        // further ones are ignored, so the first one wins until IndexDlgTakeRequest clears it.
        // This handler posts id 0.
        if (0 == *(int*)((nint)self + 208)) {
            *(int*)((nint)self + 208) = 1;
            *(int*)((nint)self + 212) = 0;
        }
    }

    internal static unsafe void cba(CIndexDlg* self) {
        // Posts id 2 under the same first-wins rule and also disables control 9.
        if (0 == *(int*)((nint)self + 208)) {
            *(int*)((nint)self + 208) = 1;
            *(int*)((nint)self + 212) = 2;
            CWndEnableWindow(CWndGetDlgItem((CWnd*)self, 9), 0);
        }
    }

    internal static unsafe int IndexDlgTakeRequest(CIndexDlg* self, uint* rpId) {
        int pending;

        // Messages are pumped first so pending clicks reach the handlers that set the flag. A
        // nonzero return means a request was waiting. The id is copied only when rpId is non-null,
        // and the flag is cleared so each request is reported once.
        IndexDlgPumpMessages(self);
        pending = *(int*)((nint)self + 208);
        if (0 != pending) {
            if (0 != (nint)rpId) {
                *(int*)rpId = *(int*)((nint)self + 212);
            }
            *(int*)((nint)self + 208) = 0;
        }
        return pending;
    }

    internal static unsafe void IndexDlgSetProgress(CIndexDlg* self, uint pct) {
        // The percentage goes to the control at offset 156. Pumping messages afterwards lets the
        // window repaint and lets the request handlers run while the caller's long operation
        // continues.
        SendMessageA(*(int*)((nint)self + 156), 1026u, pct, 0);
        CWndUpdateData((CWnd*)self, 0);
        IndexDlgPumpMessages(self);
    }

    internal static unsafe int IndexDlgOnInitDialog(CIndexDlg* self) {
        CDialogOnInitDialog((CDialog*)self);
        // 6553600 is 100 × 65536, so the lParam carries 0 in its low word and 100 in its high
        // word. Returning 1 leaves initial focus to the default.
        SendMessageA(*(int*)((nint)self + 156), 1025u, 0u, 6553600);
        return 1;
    }

    internal static unsafe CRuntimeClass* MainFrameGetBaseClass() {
        return CMDIFrameWndGetThisClass();
    }

    internal static unsafe AFX_MSGMAP* MainFrameGetMessageMap(CMainFrame* self) {
        return MainFrameGetThisMessageMap();
    }

    internal static unsafe void MainFrameDestruct(CMDIFrameWnd* self) {
        CFrameWndDestruct((CFrameWnd*)self);
    }

    internal static unsafe void MainFrameSetStateMask(CMainFrame* self, uint dwStateMask) {
        // The last applied mask is cached at offset 596. The toolbar at offset 392 is updated only
        // when the mask differs, and the cache is written after that update.
        if ((int)dwStateMask != *(int*)((nint)self + 596)) {
            MainFrameUpdateToolBar(self, (CToolBar*)((nint)self + 392), dwStateMask);
            *(int*)((nint)self + 596) = (int)dwStateMask;
        }
    }

    internal static unsafe int MainFramePreCreateWindow(CMainFrame* self, tagCREATESTRUCTA* cs) {
        return (CMDIFrameWndPreCreateWindow((CMDIFrameWnd*)self, cs) != 0) ? 1 : 0;
    }

    internal static unsafe void MainFrameSetPaneText(CMainFrame* self, sbyte* pszText, int iPaneInx) {
        CStatusBarSetPaneText((CStatusBar*)((nint)self + 236), iPaneInx, pszText, 1);
    }

    internal static unsafe int CMenuLoadMenuIndirect(CMenu* self, void* lpMenuTemplate) {
        // Builds a menu from an in-memory template, such as one made of mfcMenuUtilWriteItem
        // entries, and attaches the new handle to this CMenu; the result is CMenuAttach's.
        return CMenuAttach(self, LoadMenuIndirectA(lpMenuTemplate));
    }

    internal static unsafe int makeemftextCloseMetaFile(HENHMETAFILE__** rpMeta) {
        HENHMETAFILE__ *meta;
        HFONT__ *oldFont;

        // Works on the module-wide emfDC and emfFont and returns 0 when no metafile DC is set.
        // When a font is stored, it is selected back in and the font it displaces is deleted. The
        // DC field is cleared even if closing fails. With rpMeta non-null the caller receives the
        // handle; with null the metafile is deleted here, and a failed delete returns 0.
        if (0 == (nint)emfDC) {
            return 0;
        }
        if (null != emfFont) {
            oldFont = (HFONT__*)SelectObject(emfDC, emfFont);
            emfFont = null;
            if (null != oldFont) {
                DeleteObject(oldFont);
            }
        }
        meta = CloseEnhMetaFile(emfDC);
        emfDC = null;
        if (0 == (nint)meta) {
            return 0;
        }
        if (null != rpMeta) {
            *(int*)rpMeta = (int)meta;
        }
        else if (0 == DeleteEnhMetaFile(meta)) {
            return 0;
        }
        return 1;
    }

    internal static unsafe int makeemftextTextOut(sbyte* pText, int iXPos, int iYPos) {
        int y;
        int x;

        // Scales each coordinate by a ratio, multiplying before dividing so truncation happens
        // once: with emfXNum 3 and emfXDen 2, x 5 becomes 15 / 2 = 7. The return is 1 whatever
        // ExtTextOutA reports.
        x = emfXNum * iXPos / emfXDen;
        y = emfYNum * iYPos / emfYDen;
        ExtTextOutA(emfDC, x, y, 0u, 0, pText, (uint)lstrlenA(pText), 0);
        return 1;
    }

    internal static int opt_incl(uint mask, uint opt) {
        int result;
        uint low;

        // Every bit in the low half of mask (65535 is 0xFFFF) must also be set in opt unless that
        // half is 0xFFFF, and a low half of 0 always passes. The high halves (4294901760 is
        // 0xFFFF0000) must share at least one bit. Mask 0x00010003 with opt 0x00010007 gives 3 ==
        // 3 and shared bit 0x10000, so 1; opt 0x00020007 shares no high bit and gives 0.
        low = mask & 65535u;
        if ((65535u == low || (mask & opt & 65535u) == low) && (mask & opt & 4294901760u) != 0u) {
            result = 1;
        }
        else {
            result = 0;
        }
        return result;
    }

    internal static unsafe void mfcMenuUtilDispose(void* pMenu) {
        // Null is ignored; any other template is released through mfcDeleteArray.
        if (null != pMenu) {
            mfcDeleteArray(pMenu);
        }
    }

    /// <summary>
    /// Writes one entry of a 16-bit menu template and returns the bytes used, text and terminator
    /// included. A popup has a flags word then UTF-16 text, giving header 4 (flag word plus
    /// terminator). A normal item adds a 16-bit ID, giving header 6. A separator writes flags, ID
    /// and an empty string, 6 bytes. LastItem adds 128 to the flags (144 = 16 + 128 for a popup).
    /// Example: item "Open" takes 4 × 2 + 6 = 14 bytes.
    /// </summary>
    internal static unsafe uint mfcMenuUtilWriteItem(void* MenuTemplate, char* MenuString, ushort MenuID, int IsPopup, int IsSep, int LastItem) {
        short* item;
        char* text;
        uint headerSize;
        uint length;

        item = (short*)MenuTemplate;
        if (0 != IsPopup) {
            item[0] = (short)((0 != LastItem) ? 144 : 16);
            text = (char*)(item + 1);
            headerSize = 4;
        }
        else if (0 != IsSep) {
            item[0] = 2048;
            *(ushort*)(item + 1) = MenuID;
            item[2] = 0;
            return 6;
        }
        else {
            item[0] = (short)((0 != LastItem) ? 128 : 0);
            *(ushort*)(item + 1) = MenuID;
            text = (char*)(item + 2);
            headerSize = 6;
        }
        length = 0;
        while (MenuString[length] != '\0') {
            text[length] = MenuString[length];
            length++;
        }
        text[length] = '\0';
        return length * 2 + headerSize;
    }

    /// <summary>
    /// Entries are 12 bytes with the id at offset 4, so pItems + 16 is entry 1's id. Entry 0 is
    /// taken as an open popup at depth 1; id 0 opens a nested popup and 0xFFFFFFFF closes one. The
    /// result counts entries from the header through the marker that returns depth to 0, capped at
    /// nItems, and nItems of 1 or less gives 1. Example: [popup, 5, popup, 6, end, end] returns 6.
    /// </summary>
    internal static unsafe uint mfcMenuUtilPopupLength(mfcMenuUtilStructR* pItems, uint nItems) {
        uint depth;
        uint index;

        index = 1u;
        depth = 1u;
        if (1u < nItems) {
            mfcMenuUtilStructR* item;

            item = (mfcMenuUtilStructR*)((nint)pItems + 16);
            while (depth > 0u) {
                uint id;

                id = (uint)*(int*)item;
                if (id == 0u) {
                    depth++;
                }
                else if (id == uint.MaxValue) {
                    depth--;
                }
                index++;
                item = (mfcMenuUtilStructR*)((nint)item + 12);
                if (index >= nItems) {
                    break;
                }
            }
        }
        return index;
    }

    /// <summary>
    /// Starts at offset 8 of entry 1, its flags, and reads the id 4 bytes earlier. It stops at the
    /// first end marker, including one closing a nested popup, because depth is not tracked. It
    /// returns 0 as soon as any entry's flags, popup entries included, pass the opt_incl rule
    /// against options. It returns 1 otherwise or when nItems is 1 or less.
    /// </summary>
    internal static unsafe int mfcMenuUtilNoneIncluded(mfcMenuUtilStructR* pItems, uint nItems, uint options) {
        mfcMenuUtilStructR *item;
        uint index;
        uint flags;
        uint low;

        index = 1u;
        if (1u < nItems) {
            item = (mfcMenuUtilStructR*)((nint)pItems + 20);
            while (*(int*)((nint)item - 4) != -1) {
                flags = (uint)*(int*)item;
                low = flags & 65535u;
                if ((65535u == low || (flags & options & 65535u) == low) && (flags & options & 4294901760u) != 0u) {
                    return 0;
                }
                index = index + 1;
                item = (mfcMenuUtilStructR*)((nint)item + 12);
                if (index >= nItems) {
                    break;
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// Like the flat check, but it descends into nested popups through mfcMenuUtilPopupAnyIncluded. Only entries at depth 0
    /// are tested directly.
    /// </summary>
    internal static unsafe int mfcMenuUtilTreeNoneIncluded(mfcMenuUtilStructR* pItems, uint nItems, uint options) {
        uint depth;
        mfcMenuUtilStructR *item;
        uint index;
        uint id;
        uint flags;
        uint low;

        index = 1u;
        depth = 0u;
        if (1u < nItems) {
            item = (mfcMenuUtilStructR*)((nint)pItems + 16);
            while (true) {
                id = (uint)*(int*)item;
                // Depth 0 is the list's own level, so an end marker there ends the scan with 1.
                if (id == uint.MaxValue) {
                    if (0u == depth) {
                        break;
                    }
                    depth--;
                }
                else if (id == 0u) {
                    // item - 4 is the start of the current entry, so the callee treats this popup
                    // as its entry 0, and nItems - index bounds it to the entries that remain. If
                    // nothing inside matches, depth rises and this loop then passes over the
                    // popup's entries without testing them.
                    if (0u == depth && mfcMenuUtilPopupAnyIncluded((mfcMenuUtilStructR*)((nint)item - 4), nItems - index, options) != 0) {
                        return 0;
                    }
                    depth++;
                }
                else if (0u == depth && id > 0u) {
                    flags = (uint)*(int*)((nint)item + 4);
                    low = flags & 65535u;
                    if ((65535u == low || (flags & options & 65535u) == low) && (flags & options & 4294901760u) != 0u) {
                        return 0;
                    }
                }
                index++;
                item = (mfcMenuUtilStructR*)((nint)item + 12);
                if (index >= nItems) {
                    break;
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// Treats entry 0 as the popup itself and scans from entry 1 until depth returns to 0 or nItems
    /// entries are used. Every ordinary entry at any nesting level is tested with the opt_incl
    /// rule; popup-open and end markers are not. Returns 1 at the first match, else 0.
    /// </summary>
    internal static unsafe int mfcMenuUtilPopupAnyIncluded(mfcMenuUtilStructR* pItems, uint nItems, uint options) {
        uint depth;
        mfcMenuUtilStructR *item;
        uint flags;
        uint low;
        int found;
        uint index;

        index = 1u;
        depth = 1u;
        found = 0;
        item = (mfcMenuUtilStructR*)((nint)pItems + 16);
        while (index < nItems && depth > 0u) {
            uint id;

            id = (uint)*(int*)item;
            if (id == uint.MaxValue) {
                depth--;
            }
            else if (id == 0u) {
                depth++;
            }
            else {
                flags = (uint)*(int*)((nint)item + 4);
                low = flags & 65535u;
                if ((65535u == low || (flags & options & 65535u) == low) && (flags & options & 4294901760u) != 0u) {
                    found = 1;
                }
            }
            index = index + 1u;
            item = (mfcMenuUtilStructR*)((nint)item + 12);
            if (found != 0) {
                break;
            }
        }
        return found;
    }

    internal static unsafe void netnameGetName(sbyte* pszExe, sbyte* pszIn, sbyte* pszOut, int* rbNet) {
        netnameGetNameCPP(pszExe, pszIn, pszOut, rbNet);
    }

    internal static int htmlhelpXlate(int oldid) {
        int newId;

        newId = 0;
        // Subtracting 1003 makes ids 1003 to 1062 select a case. Any id outside that range, and
        // any unlisted offset inside it, yields 0. Examples: 1003 gives 1001, 1011 gives 1017,
        // 1039 and 1047 both give 1026, and 1006 gives 0.
        int offset = oldid - 1003;
        switch (offset) {
            case 0:
                newId = 1001;
                break;
            case 1:
                newId = 1020;
                break;
            case 2:
                newId = 1021;
                break;
            case 3:
            case 7:
            case 10:
            case 11:
            case 12:
            case 18:
            case 21:
            case 23:
            case 24:
            case 25:
            case 26:
            case 27:
            case 28:
            case 29:
            case 30:
            case 31:
            case 32:
            case 33:
            case 34:
            case 35:
            case 37:
            case 38:
            case 39:
            case 40:
            case 41:
            case 42:
            case 43:
            case 45:
            case 48:
            case 51:
            case 52:
            case 53:
            case 54:
            case 55:
            case 56:
                break;
            case 4:
                newId = 1019;
                break;
            case 5:
                newId = 1024;
                break;
            case 6:
                newId = 1023;
                break;
            case 8:
                newId = 1017;
                break;
            case 9:
                newId = 1018;
                break;
            case 13:
                newId = 1014;
                break;
            case 14:
                newId = 1006;
                break;
            case 15:
                newId = 1009;
                break;
            case 16:
                newId = 1012;
                break;
            case 17:
                newId = 1010;
                break;
            case 19:
                newId = 1015;
                break;
            case 20:
                newId = 1016;
                break;
            case 22:
                newId = 1025;
                break;
            case 36:
            case 44:
                newId = 1026;
                break;
            case 46:
                newId = 1008;
                break;
            case 47:
                newId = 1011;
                break;
            case 49:
                newId = 1013;
                break;
            case 50:
                newId = 1022;
                break;
            case 57:
                newId = 1005;
                break;
            case 58:
                newId = 1003;
                break;
            case 59:
                newId = 1002;
                break;
        }
        return newId;
    }

    /// <summary>
    /// Each 16-byte entry holds a control ID at offset 0, a preference ID at 4 and an added value
    /// at 8. A checked box yields 1 plus the added value and an unchecked one yields 0. The
    /// preference is written when the added value is 0 or the result is nonzero: added value 0
    /// writes 0 or 1, while added value 2 writes 3 when checked and nothing when unchecked.
    /// Preference 1014 is set to 1 before and 0 after, even when nlist is 0 or less.
    /// </summary>
    internal static unsafe void PdfPrefsSaveChecks(CPdfPrefs* self, pclidR* pvals, int nlist) {
        pclidR *entry;
        int remaining, controlId;
        int value, isChecked;

        ptcinstSetPreference(1014, 1);
        if (0 < nlist) {
            entry = (pclidR*)((nint)pvals + 8);
            remaining = nlist;
            do {
                controlId = *(int*)((nint)entry - 8);
                if (0 == CWndIsDlgButtonChecked((CWnd*)self, controlId)) {
                    isChecked = 0;
                }
                else {
                    isChecked = 1;
                }
                value = isChecked;
                if (0 != isChecked) {
                    value = isChecked + *(int*)entry;
                }
                if (0 == *(int*)entry || 0 != value) {
                    ptcinstSetPreference(*(int*)((nint)entry - 4), value);
                }
                entry = (pclidR*)((nint)entry + 16);
                remaining--;
            } while (remaining > 0);
        }
        ptcinstSetPreference(1014, 0);
    }

    internal static unsafe void PdfPrefsOnOK(CPdfPrefs* self) {
        CDialogOnOK((CDialog*)self);
    }

    internal static unsafe void PdfPrefsDoDataExchange(CPdfPrefs* self, CDataExchange* pDX) {
        uint* firstValue;
        uint* secondValue;

        // Each value is exchanged, then range-checked; when saving, an out-of-range value makes
        // the exchange fail. The field at 116 may be 0 but the one at 120 must be at least 1, and
        // both top out at 1000000000.
        firstValue = (uint*)((nint)self + 116);
        DDX_Text(pDX, 32855, firstValue);
        DDV_MinMaxUInt(pDX, *firstValue, 0u, 1000000000u);
        secondValue = (uint*)((nint)self + 120);
        DDX_Text(pDX, 32838, secondValue);
        DDV_MinMaxUInt(pDX, *secondValue, 1u, 1000000000u);
    }

    internal static unsafe AFX_MSGMAP* PdfPrefsGetMessageMap(CPdfPrefs* self) {
        return PdfPrefsGetThisMessageMap();
    }

    internal static unsafe void PdfPrefsEnableControls(CPdfPrefs* self) {
        int enabled;
        CWnd* wnd = (CWnd*)self;

        // Thirteen controls follow checkbox 32862. Edits 32855 and 32838, which
        // PdfPrefsDoDataExchange range-checks, follow their own checkboxes 32854 and 32837. Live
        // control state is read, so no UpdateData is needed first.
        enabled = (int)CWndIsDlgButtonChecked(wnd, 32862);
        CWndEnableWindow(CWndGetDlgItem(wnd, 32821), enabled);
        CWndEnableWindow(CWndGetDlgItem(wnd, 32822), enabled);
        CWndEnableWindow(CWndGetDlgItem(wnd, 1216), enabled);
        CWndEnableWindow(CWndGetDlgItem(wnd, 1217), enabled);
        CWndEnableWindow(CWndGetDlgItem(wnd, 32902), enabled);
        CWndEnableWindow(CWndGetDlgItem(wnd, 32825), enabled);
        CWndEnableWindow(CWndGetDlgItem(wnd, 32832), enabled);
        CWndEnableWindow(CWndGetDlgItem(wnd, 32826), enabled);
        CWndEnableWindow(CWndGetDlgItem(wnd, 32827), enabled);
        CWndEnableWindow(CWndGetDlgItem(wnd, 32828), enabled);
        CWndEnableWindow(CWndGetDlgItem(wnd, 32829), enabled);
        CWndEnableWindow(CWndGetDlgItem(wnd, 32830), enabled);
        CWndEnableWindow(CWndGetDlgItem(wnd, 32831), enabled);
        CWndEnableWindow(CWndGetDlgItem(wnd, 32855), (int)CWndIsDlgButtonChecked(wnd, 32854));
        CWndEnableWindow(CWndGetDlgItem(wnd, 32838), (int)CWndIsDlgButtonChecked(wnd, 32837));
    }

    internal static unsafe void ccs(CPdfPrefs* self) {
        // Like the handlers after it, recomputes the whole enable state from the checkboxes rather
        // than changing a single control.
        PdfPrefsEnableControls(self);
    }

    internal static unsafe void cct(CPdfPrefs* self) {
        PdfPrefsEnableControls(self);
    }

    internal static unsafe void ccu(CPdfPrefs* self) {
        PdfPrefsEnableControls(self);
    }

    internal static unsafe void ccv(CPdfPrefs* self) {
        PdfPrefsEnableControls(self);
    }

    internal static unsafe void ccw(CPdfPrefs* self) {
        PdfPrefsEnableControls(self);
    }

    internal static unsafe void ccx(CPdfPrefs* self) {
        PdfPrefsEnableControls(self);
    }

    internal static unsafe void ccy(CPdfPrefs* self) {
        PdfPrefsEnableControls(self);
    }

    internal static unsafe void cdb(CPdfPrefs* self) {
        // Unchecking 32865 also clears 32866, and the next handler checks 32865 whenever 32866 is
        // checked. Together they keep 32866 from staying checked while 32865 is not. The following
        // pair applies the same rule to 32871 and 32867.
        if (0 == CWndIsDlgButtonChecked((CWnd*)self, 32865)) {
            CWndCheckDlgButton((CWnd*)self, 32866, 0u);
        }
    }

    internal static unsafe void cdc(CPdfPrefs* self) {
        if (0 != CWndIsDlgButtonChecked((CWnd*)self, 32866)) {
            CWndCheckDlgButton((CWnd*)self, 32865, 1u);
        }
    }

    internal static unsafe void cdd(CPdfPrefs* self) {
        if (0 == CWndIsDlgButtonChecked((CWnd*)self, 32867)) {
            CWndCheckDlgButton((CWnd*)self, 32871, 0u);
        }
    }

    internal static unsafe void cde(CPdfPrefs* self) {
        if (0 != CWndIsDlgButtonChecked((CWnd*)self, 32871)) {
            CWndCheckDlgButton((CWnd*)self, 32867, 1u);
        }
    }

    internal static unsafe void PdfPrefsOnHelp(CPdfPrefs* self) {
        ptcinstShowHelp(null, 1052);
    }

    internal static unsafe CRuntimeClass* PrintCalibGetBaseClass() {
        return CDialogGetThisClass();
    }

    internal static unsafe void PrintCalibDoDataExchange(CPrintCalib* self, CDataExchange* pDX) {
        uint* percentA;
        uint* percentB;
        uint* percentC;
        uint* offsetA;
        uint* offsetB;
        uint* offsetC;

        // Three values are limited to 0 to 100 and three to 0 to 15. Controls 1011 to 1016 map in
        // order to consecutive uints from offset 116 to 136.
        percentA = (uint*)((nint)self + 116);
        DDX_Text(pDX, 1011, percentA);
        DDV_MinMaxUInt(pDX, *percentA, 0u, 100u);
        percentB = (uint*)((nint)self + 120);
        DDX_Text(pDX, 1012, percentB);
        DDV_MinMaxUInt(pDX, *percentB, 0u, 100u);
        percentC = (uint*)((nint)self + 124);
        DDX_Text(pDX, 1013, percentC);
        DDV_MinMaxUInt(pDX, *percentC, 0u, 100u);
        offsetA = (uint*)((nint)self + 128);
        DDX_Text(pDX, 1014, offsetA);
        DDV_MinMaxUInt(pDX, *offsetA, 0u, 15u);
        offsetB = (uint*)((nint)self + 132);
        DDX_Text(pDX, 1015, offsetB);
        DDV_MinMaxUInt(pDX, *offsetB, 0u, 15u);
        offsetC = (uint*)((nint)self + 136);
        DDX_Text(pDX, 1016, offsetC);
        DDV_MinMaxUInt(pDX, *offsetC, 0u, 15u);
    }

    internal static unsafe void PrintCalibOnHelp(CPrintCalib* self) {
        // Through htmlhelpXlate, id 1011 reaches the help viewer as 1017.
        ptcinstShowHelp(null, 1011);
    }

    internal static unsafe void* ptcGetProcAddress(HINSTANCE__* hD, sbyte* pszFxnName) {
        return GetProcAddress(hD, pszFxnName);
    }

    internal static unsafe void* ptcDibOffset(void* hDib, int xoset, int yoset) {
        // Returns null for every input; the arguments are not read.
        return null;
    }

    internal static unsafe int PtcHasHtmlHelp() {
        // Reports as 1 or 0 whether the HtmlHelp function pointer has been set.
        return (int)pfnHtmlHelp != 0 ? 1 : 0;
    }

    internal static unsafe void ptcinstShowHelp(ptcInstR* pInst, int id) {
        // A null instance falls back to the pointer at offset 168 of the application object; if
        // that is also null, nothing happens. Help is shown only when the field at 2768 is
        // nonzero.
        if (0 == (nint)pInst) {
            pInst = (ptcInstR*)(nint)(*(int*)((nint)getApp() + 168));
            if (0 == (nint)pInst) {
                return;
            }
        }
        if (0u != *(int*)((nint)pInst + 2768)) {
            sbyte *helpFile;
            bool translate;

            helpFile = (sbyte*)((nint)pInst + 3032);
            // For id 1039, a non-empty alternate name at 3292 replaces the file at 3032 and is
            // opened with id 0 and no translation. With an empty alternate name, 1039 is
            // translated like other ids and becomes 1026.
            if (1039 == id) {
                sbyte* altHelpFile = (sbyte*)((nint)pInst + 3292);
                if (0 == *altHelpFile) {
                    translate = true;
                }
                else {
                    helpFile = altHelpFile;
                    id = 0;
                    translate = false;
                }
            }
            else {
                // Only positive ids go through htmlhelpXlate, so 1052 becomes 1013, while zero or
                // negative ids pass unchanged.
                translate = id > 0;
            }
            if (translate) {
                id = htmlhelpXlate(id);
            }
            pclHtmlHelp(getMainFrameWindow(), helpFile, id);
        }
    }
}
