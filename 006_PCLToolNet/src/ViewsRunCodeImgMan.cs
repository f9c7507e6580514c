unsafe internal partial class Module1
{
    /// <summary>
    /// Clears the int flag at byte offset 636 of the view, the same field SearchViewSetModeOn sets
    /// to 1. It then invalidates the window through TestViewRefresh so the next paint uses the new
    /// value.
    /// </summary>
    internal static void SearchViewSetModeOff(CTestMF3SrchView* view)
    {
        *(int*)((nint)view + 636) = 0;
        TestViewRefresh((CTestMF3View*)view);
    }

    /// <summary>
    /// Counterpart of SearchViewSetModeOff: stores 1 at offset 636 and then repaints.
    /// </summary>
    internal static void SearchViewSetModeOn(CTestMF3SrchView* view)
    {
        *(int*)((nint)view + 636) = 1;
        TestViewRefresh((CTestMF3View*)view);
    }

    internal static void SearchFirst(CTestMF3SrchView* view)
    {
        // Every navigation helper calls SearchViewMove with the operation; the index argument is used only by
        // GoTo and is 0 here.
        SearchViewMove(view, CSearchFileSet.eSrchOp.eBeg, 0);
    }

    internal static void SearchNext(CTestMF3SrchView* view)
    {
        SearchViewMove(view, CSearchFileSet.eSrchOp.eNextMatch, 0);
    }

    internal static void SearchPrevious(CTestMF3SrchView* view)
    {
        SearchViewMove(view, CSearchFileSet.eSrchOp.ePrevMatch, 0);
    }

    internal static void SearchLast(CTestMF3SrchView* view)
    {
        SearchViewMove(view, CSearchFileSet.eSrchOp.eEnd, 0);
    }

    /// <summary>
    /// Posts message 273 with wParam 57602 to the window handle stored at offset 32 of the view,
    /// the same handle TestViewGetDC passes to GetDC. PostMessageA only queues the message, so the
    /// view still exists when this returns.
    /// </summary>
    internal static void SearchViewClose(CTestMF3SrchView* view)
    {
        PostMessageA(*(int*)((nint)view + 32), 273U, 57602U, 0);
    }

    /// <summary>
    /// Ignores the view and forwards straight to ptcPageInRange.
    /// </summary>
    internal static int SearchViewPageInRange(CTestMF3SrchView* view, void* pDoc, uint iPage, int* rErr)
    {
        return ptcPageInRange(pDoc, iPage, rErr);
    }

    internal static int SearchViewGetDocPages(CTestMF3SrchView* view, void* pDoc, docInfoR* prDocInfo, int* rErr, int bPrint)
    {
        // The bPrint argument is dropped: ptcGetDocPages always receives 0 for it.
        return ptcGetDocPages(pDoc, prDocInfo, rErr, 0);
    }

    internal static void SearchGoTo(CTestMF3SrchView* view, int inx)
    {
        // The only navigation helper that passes a real index to SearchViewMove.
        SearchViewMove(view, CSearchFileSet.eSrchOp.eRandom, inx);
    }

    internal static uint TestViewGetPageMask(CTestMF3View* view)
    {
        // A fixed mask with the upper 16 bits set and the lower 16 bits clear, whatever the view.
        return 4294901760U;
    }

    internal static CObject* TestViewCreateObject()
    {
        // Allocates 664 bytes and constructs the view in place. If TestViewConstruct throws,
        // constructed stays false and the finally block frees the raw memory. A null allocation
        // gives a null result without calling the constructor.
        CTestMF3View* memory = (CTestMF3View*)@new(664U);
        bool constructed = false;
        CTestMF3View* view;
        try
        {
            if (memory != null)
            {
                view = TestViewConstruct(memory);
            }
            else
            {
                view = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed)
                ___CxxCallUnwindDelDtor((delegate* <void*, void>)(&operatorDelete), memory);
        }

        return (CObject*)view;
    }

    internal static CRuntimeClass* TestViewGetBaseClass()
    {
        // The runtime base class reported for the view is the scroll view class.
        return CScrollViewGetThisClass();
    }

    internal static AFX_MSGMAP* TestViewGetMessageMap(CTestMF3View* view)
    {
        return TestViewGetThisMessageMap();
    }

    internal static int TestViewPreCreateWindow(CTestMF3View* view, tagCREATESTRUCTA* cs)
    {
        return CViewPreCreateWindow((CView*)view, cs);
    }

    internal static HDC__* TestViewGetDC(CTestMF3View* view)
    {
        // GetDC on the window handle at offset 32 is wrapped by CDCFromHandle. The int at offset 4
        // of that wrapper is returned as the raw HDC.
        return (HDC__*)(*(int*)((nint)CDCFromHandle(GetDC(*(int*)((nint)view + 32))) + 4));
    }

    internal static void TestViewOnPrepareDC(CTestMF3View* view, CDC* pDC, CPrintInfo* pInfo)
    {
        CScrollViewOnPrepareDC((CScrollView*)view, pDC, pInfo);
    }

    /// <summary>
    /// Resets printing state before a print job. Offset 296 holds the print view handle that
    /// TestViewOnEndPrinting closes, so it must start at 0. Offsets 304 and 308 are set to 300, and
    /// offset 312 copies the int at offset 4 of pDC.
    /// </summary>
    internal static void TestViewOnBeginPrinting(CTestMF3View* view, CDC* pDC, CPrintInfo* pInfo)
    {
        *(int*)((nint)view + 296) = 0;
        *(int*)((nint)view + 300) = 0;
        *(int*)((nint)view + 304) = 300;
        *(int*)((nint)view + 308) = 300;
        *(int*)((nint)view + 312) = *(int*)((nint)pDC + 4);
        *(int*)((nint)view + 316) = 0;
    }

    internal static void TestViewOnEndPrinting(CTestMF3View* view, CDC* pDC, CPrintInfo* pInfo)
    {
        // The print view handle stored at offset 296.
        uint printView = (uint)(*(int*)((nint)view + 296));
        // The handle is zeroed after closing, so a second end-printing call does not close it
        // again.
        if ((printView != 0U))
        {
            ptcCloseView(printView);
            *(int*)((nint)view + 296) = 0;
        }
    }

    internal static void TestViewOnUpdateCommand(CTestMF3View* view, CCmdUI* pCmdUI)
    {
        TestViewOnUpdatePageCmd(view, pCmdUI);
    }

    internal static void TestViewRefresh(CTestMF3View* view)
    {
        CWndInvalidate((CView*)view);
    }

    /// <summary>
    /// Placeholder page hooks: opening a page yields null, and the page-range and page-count
    /// queries report 0.
    /// </summary>
    internal static void* TestViewOpenPage(CTestMF3View* view, void* pDoc, void* pLastView, viewPageR* pPg, int* rErr)
    {
        return null;
    }

    internal static int TestViewPageInRange(CTestMF3View* view, void* pDoc, uint iPage, int* rErr)
    {
        return 0;
    }

    internal static int TestViewGetDocPages(CTestMF3View* view, void* pDoc, docInfoR* prDocInfo, int* rErr, int bPrint)
    {
        return 0;
    }

    internal static CRuntimeClass* ViewPrefsGetBaseClass()
    {
        return CDialogGetThisClass();
    }

    /// <summary>
    /// In MFC, pDX sets the direction of the exchange. Two check boxes (controls 1018 and 1019) map
    /// to the ints at offsets 116 and 120. Two radio groups, starting at controls 1021 and 1024,
    /// map their selected index to offsets 124 and 128.
    /// </summary>
    internal static void ViewPrefsDoDataExchange(CViewPrefs* prefs, CDataExchange* pDX)
    {
        DDX_Check(pDX, 1018, (int*)((nint)prefs + 116));
        DDX_Check(pDX, 1019, (int*)((nint)prefs + 120));
        DDX_Radio(pDX, 1021, (int*)((nint)prefs + 124));
        DDX_Radio(pDX, 1024, (int*)((nint)prefs + 128));
    }

    internal static AFX_MSGMAP* ViewPrefsGetMessageMap(CViewPrefs* prefs)
    {
        return ViewPrefsGetThisMessageMap();
    }

    internal static void ViewPrefsOnHelp(CViewPrefs* prefs)
    {
        // Shows help topic 1016 and passes null for the first argument.
        ptcinstShowHelp(null, 1016);
    }

    internal static int ViewPrefsOnInitDialog(CViewPrefs* prefs)
    {
        CDialogOnInitDialog((CDialog*)prefs);
        // After the base initialization, control 1024 is enabled only when the int at offset 148
        // is nonzero. Returning 1 lets the dialog manager place the focus.
        CWndEnableWindow(CWndGetDlgItem((CWnd*)prefs, 1024), *(int*)((nint)prefs + 148));
        return 1;
    }

    internal static uint appdataGetAppDataFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        // Thin wrapper: the result and buffer semantics are those of appdataUserFileName.
        return appdataUserFileName(hModule, lpFilename, nSize);
    }

    /// <summary>
    /// Handles only sources that begin with two backslashes (92); pszSrc[1] is read only after
    /// pszSrc[0] matched. It copies the leading pair and then every character up to the next
    /// backslash or the end. For example, a source of two backslashes, then srv, a backslash and
    /// share gives two backslashes plus srv in pszDst and returns 1.
    /// </summary>
    internal static int ExtractUncServer(sbyte* pszDst, sbyte* pszSrc)
    {
        if (((pszSrc[0] == 92) && (pszSrc[1] == 92)))
        {
            sbyte* cursor = pszSrc + 2;
            // With nothing after the two backslashes, pszDst is not written and the result is 0.
            if ((*cursor != 0))
            {
                pszDst[0] = 92;
                pszDst[1] = pszSrc[1];
                int length = 2;
                sbyte ch = *cursor;
                while ((ch != 0) && (ch != 92))
                {
                    pszDst[length] = ch;
                    length = (length + 1);
                    cursor = cursor + 1;
                    ch = *cursor;
                }

                // pszDst must hold the server name plus three bytes. If a backslash follows at
                // once, pszDst is just the two backslashes and the result is 0.
                pszDst[length] = 0;
                return ((length > 2) ? 1 : 0);
            }
        }

        return 0;
    }

    /// <summary>
    /// Packs the string length and the low five bits of the first three and last three characters.
    /// Each step multiplies by 8, so the fields overlap and carry into each other. The result is
    /// masked to 21 bits. The indexing expects at least three characters.
    /// </summary>
    internal static uint deriveFontUnlockCode(sbyte* s)
    {
        int length;
        sbyte* end = s;
        sbyte first = *s;
        if ((first != 0))
        {
            do
            {
                end = end + 1;
            }
            while ((*end != 0));
        }

        // Example "ABCDEF": length 6, low bits 1 to 6. The steps give 49, 394, 3155, 25244, 201957
        // and 1615662, which is below 2097151, so 1615662 is returned.
        length = (int)((nint)end - (nint)s);
        return (uint)((((((((((length * 8) + (first & 31)) * 8) + (s[1] & 31)) * 8) + (s[2] & 31)) * 8
                              + (s[length - 3] & 31)) * 8 + (s[length - 2] & 31)) * 8 + (s[length - 1] & 31))
                            & 2097151);
    }

    /// <summary>
    /// Splits text of the form prefix, colon, 5 digits, 6 digits, dash, rest. For example,
    /// "AB:12345678901-XYZ" gives pDst "AB", pSid "12345", pDat "678901" and *pRc pointing at
    /// "XYZ". When pDst is null, the prefix is skipped without being copied.
    /// </summary>
    internal static int ParseResponseCode(sbyte* pSrc, sbyte* pDst, sbyte* pSid, sbyte* pDat, sbyte** pRc)
    {
        sbyte ch = *pSrc;
        if ((pDst != null))
        {
            while ((ch != 0) && (ch != 58))
            {
                *pDst = ch;
                pDst = pDst + 1;
                pSrc = pSrc + 1;
                ch = *pSrc;
            }

            *pDst = 0;
        }
        else
        {
            while ((ch != 0) && (ch != 58))
            {
                pSrc = pSrc + 1;
                ch = *pSrc;
            }
        }

        // No colon means failure; pDst has already been terminated by then.
        if ((*pSrc == 0))
        {
            return 0;
        }

        pSrc = pSrc + 1;
        // Exactly five digits are required. On a non-digit the function returns 0 and leaves pSid
        // partly written and unterminated; the same holds for pDat below.
        for (int i = 0; i < 5; i++)
        {
            sbyte digit = *pSrc;
            if (((digit < 48) || (digit > 57)))
            {
                return 0;
            }

            *pSid = digit;
            pSid = pSid + 1;
            pSrc = pSrc + 1;
        }

        *pSid = 0;
        for (int i = 0; i < 6; i++)
        {
            sbyte digit = *pSrc;
            if (((digit < 48) || (digit > 57)))
            {
                return 0;
            }

            *pDat = digit;
            pDat = pDat + 1;
            pSrc = pSrc + 1;
        }

        *pDat = 0;
        // The eleven digits must be followed directly by a dash. *pRc is set only on success.
        if ((*pSrc != 45))
            return 0;
        *pRc = pSrc + 1;
        return 1;
    }

    /// <summary>
    /// Returns 0 only for a string that ends in a dash followed by exactly three digits with a
    /// value below 800, and that has at least one character before the dash.
    /// </summary>
    internal static int CheckSerialSuffix(sbyte* p)
    {
        int length = 0;
        while ((p[length] != 0))
        {
            length = (length + 1);
        }

        int position = (length - 1);
        int value = 0;
        int scale = 1;
        int digits = 0;
        // Walks back from the end through every trailing digit, so digits counts all of them, not
        // just three.
        while ((position >= 0))
        {
            sbyte ch = p[position];
            if (((ch < 48) || (ch > 57)))
            {
                break;
            }

            value = ((ch - 48) * scale) + value;
            scale = (scale * 10);
            position = (position - 1);
            digits = (digits + 1);
        }

        // Examples: "AB-799" gives 0 and "AB-800" gives 1. "-123" gives 1 because the dash is at
        // position 0. "AB-0799" gives 1 because it has four digits. An empty string gives 1.
        if (((digits == 3) && (position > 0) && (p[position] == 45) && (value < 800)))
        {
            return 0;
        }

        return 1;
    }

    internal static int rcsvcGetLastSerial()
    {
        // Reads the int at offset 900 of the shared bgz block.
        return *(int*)((nint)bgz + 900);
    }

    /// <summary>
    /// Copies the string at bgz+192 into bgz+320, overwriting whatever the previous call left
    /// there. It then cuts the copy at the first dash that comes after the first colon. For
    /// example, "AB:123-XY" becomes "AB:123". A dash before the colon is kept, and a string without
    /// a colon is left whole.
    /// </summary>
    internal static int rcsvcGetShortRCandCo(sbyte** rpRC, sbyte** rpCO)
    {
        sbyte* source = (sbyte*)((nint)bgz + 192);
        sbyte* shortCode = (sbyte*)((nint)bgz + 320);
        sbyte* dest = shortCode;
        sbyte ch;
        do
        {
            ch = *source;
            *dest = ch;
            source = source + 1;
            dest = dest + 1;
        }
        while ((ch != 0));

        sbyte* cursor = shortCode;
        while ((*cursor != 0) && (*cursor != 58))
        {
            cursor = cursor + 1;
        }

        while ((*cursor != 0) && (*cursor != 45))
        {
            cursor = cursor + 1;
        }

        *cursor = 0;
        // Both out pointers point into bgz rather than at copies, so the next call rewrites the
        // short code they see. The function always returns 1.
        if ((rpRC != null))
        {
            *rpRC = shortCode;
        }

        if ((rpCO != null))
        {
            *rpCO = (sbyte*)((nint)bgz + 64);
        }

        return 1;
    }

    internal static void rcsvcJobsCancel()
    {
        // rcrmJobCancel is called only while bgu is nonzero.
        if ((bgu != 0))
        {
            rcrmJobCancel();
        }
    }

    /// <summary>
    /// Same logic and results as ExtractUncServer.
    /// </summary>
    internal static int ExtractUncServerName(sbyte* pszDst, sbyte* pszSrc)
    {
        if (((pszSrc[0] == 92) && (pszSrc[1] == 92)))
        {
            sbyte* cursor = pszSrc + 2;
            if ((*cursor != 0))
            {
                pszDst[0] = 92;
                pszDst[1] = pszSrc[1];
                int length = 2;
                sbyte ch = *cursor;
                while ((ch != 0) && (ch != 92))
                {
                    pszDst[length] = ch;
                    length = (length + 1);
                    cursor = cursor + 1;
                    ch = *cursor;
                }

                pszDst[length] = 0;
                return ((length > 2) ? 1 : 0);
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns a pointer into ppath just after the last colon or backslash, or ppath itself when
    /// there is neither. "C:\dir\file.txt" gives "file.txt". A trailing separator gives the empty
    /// string at the terminator. Forward slashes are not treated as separators.
    /// </summary>
    internal static sbyte* GetFileNamePart(sbyte* ppath)
    {
        sbyte* namePart = ppath;
        sbyte* cursor = ppath;
        sbyte ch = *ppath;
        while ((ch != 0))
        {
            if (((58 == ch) || (92 == ch)))
            {
                namePart = cursor + 1;
            }

            cursor = cursor + 1;
            ch = *cursor;
        }

        return namePart;
    }

    /// <summary>
    /// Tracks the last dot that follows the last separator. Each colon or backslash discards any
    /// dot seen before it.
    /// </summary>
    internal static sbyte* GetThreeCharExtension(sbyte* ppath)
    {
        sbyte* extension = null;
        sbyte* cursor = ppath;
        sbyte ch = *ppath;
        if ((ch != 0))
        {
            do
            {
                if (((58 != ch) && (92 != ch)))
                {
                    if ((46 == ch))
                    {
                        extension = cursor + 1;
                    }
                }
                else
                {
                    extension = null;
                }

                cursor = cursor + 1;
                ch = *cursor;
            }
            while ((ch != 0));
            if ((extension != null))
            {
                sbyte* end = extension;
                while ((*end != 0))
                {
                    end = end + 1;
                }

                // Only an extension of exactly three characters is returned. For example,
                // "C:\a.b\file.txt" gives "txt". "file.html", "file.tar.gz" and "C:\a.txt\file"
                // give null, and so does an empty string.
                if (((end - extension) == 3))
                {
                    return extension;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Decodes num as decimal MMDDYY. Two-digit years 70 and above map to 19xx and the rest to
    /// 20xx.
    /// </summary>
    internal static int DateToDayIndex(uint num, uint* rad)
    {
        uint monthPart = (num / 10000U);
        int month = ((int)monthPart - 1);
        num = num - (monthPart * 10000U);
        uint dayPart = (num / 100U);
        int day = ((int)dayPart - 1);
        int year = ((int)num - ((int)dayPart * 100));
        int century;
        if ((year >= 70))
        {
            century = 1900;
        }
        else
        {
            century = 2000;
        }

        year = (century + year);
        // The unsigned casts also reject a month or day of 00, because subtracting 1 makes them
        // huge. Years 1970 to 1979 fail the 1980 test. Day 31 is accepted in any month. On failure
        // *rad is left unchanged.
        if ((((uint)month <= 11U) && ((uint)day <= 30U) && (year >= 1980)))
        {
            *rad = (uint)((((year - 1980) * 12) + month) * 31 + day);
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// *rval is zeroed first. An empty string returns 0 without touching *ppar or *pinv. Otherwise
    /// *ppar is always incremented, and *pinv is incremented on each failure.
    /// </summary>
    internal static int ParseNumberField(sbyte* s, int ndigs, int clpar, int* pinv, int* ppar, uint* rval)
    {
        *rval = 0U;
        if ((*s == 0))
        {
            return 0;
        }

        int result = 1;
        *ppar = (*ppar + 1);
        int count = 0;
        uint value = 0U;
        sbyte ch = *s;
        // Collects the leading decimal digits; any character outside 0 to 9 ends the run.
        if ((ch >= 48))
        {
            while ((ch <= 57))
            {
                value = ((uint)ch + (value * 10U) - 48U);
                count = (count + 1);
                ch = s[count];
                if ((ch < 48))
                {
                    break;
                }
            }
        }

        // Requires exactly ndigs digits followed by a colon, for example "0123:" with ndigs 4
        // gives 123. The value is stored only if cpp(s, 0) is also nonzero. The two failure paths
        // report to cov with codes 8 and 2.
        if (((count == ndigs) && (s[count] == 58)))
        {
            if ((cpp(s, 0) == 0))
            {
                cov(clpar, 8);
                *pinv = (*pinv + 1);
                result = 0;
            }
            else
            {
                *rval = value;
            }
        }
        else
        {
            cov(clpar, 2);
            *pinv = (*pinv + 1);
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// Checks apply only when the first int of pp is 2; otherwise the result is 0. A result of 1
    /// means a check failed, and only the first failing check is reported.
    /// </summary>
    internal static int CheckParamDates(paramR* pp, int cls, uint ad_today)
    {
        if ((*(int*)pp != 2))
        {
            return 0;
        }

        // The three fields are compared as unsigned values. The first is compared with the int at
        // bgz+964, and the others with ad_today. They report through cov with cls, cls+1 and cls+2
        // and set results 11, 12 and 12.
        if ((((uint)*(int*)((nint)pp + 4)) > ((uint)*(int*)((nint)bgz + 964))))
        {
            cov(cls, 3);
            rcSetResult(11);
            return 1;
        }

        if ((((uint)*(int*)((nint)pp + 8)) > ad_today))
        {
            cov((cls + 1), 7);
            rcSetResult(12);
            return 1;
        }

        if ((((uint)*(int*)((nint)pp + 12)) > ad_today))
        {
            cov((cls + 2), 7);
            rcSetResult(12);
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Appends a backslash when the string does not already end in a backslash or colon. "C:\dir"
    /// becomes "C:\dir\" and "C:" stays as it is. The buffer needs room for one more byte, and an
    /// empty string is left unchanged.
    /// </summary>
    internal static void assureBackslash(sbyte* p)
    {
        sbyte ch;
        int length = 0;
        ch = *p;
        if ((ch != 0))
        {
            sbyte last;
            do
            {
                last = ch;
                length = (length + 1);
                p = p + 1;
                ch = *p;
            }
            while ((ch != 0));
            if (((length != 0) && ((last != 92) && (last != 58))))
            {
                p[0] = 92;
                p[1] = 0;
            }
        }
    }

    /// <summary>
    /// Reads at most nd digits and succeeds only if exactly nd were read. "12345" with nd 3 gives
    /// 123 and 1, and "07x" with nd 2 gives 7. With nd 0 it returns 1 and a value of 0. *rval is
    /// written only on success.
    /// </summary>
    internal static int ParseFixedDigits(sbyte* p, int nd, int* rval)
    {
        sbyte ch;
        int count = 0;
        int value = 0;
        ch = *p;
        if ((ch >= 48))
        {
            while (((ch <= 57) && (count < nd)))
            {
                count = (count + 1);
                value = (ch + (value * 10) - 48);
                p = p + 1;
                ch = *p;
                if ((ch < 48))
                {
                    break;
                }
            }
        }

        if ((count != nd))
        {
            return 0;
        }

        *rval = value;
        return 1;
    }

    /// <summary>
    /// cov(80, tcode) runs before the limit check.
    /// </summary>
    internal static int RecordRetry(int tcode)
    {
        cov(80, tcode);
        int result;
        int* attempts = (int*)((nint)bgz + 944);
        uint count = (uint)(*attempts);
        // The unsigned counter at bgz+944 allows three retries: counts 0, 1 and 2 return 1 and
        // advance. The fourth call and later ones return 0 and set result 15. Nothing here resets
        // the counter.
        if ((count < 3U))
        {
            result = 1;
            *attempts = ((int)count + 1);
        }
        else
        {
            result = 0;
            rcSetResult(15);
        }

        *(int*)((nint)bgz + 948) = tcode;
        cps();
        return result;
    }

    internal static int rcrmGetCtxInx()
    {
        return 0;
    }

    internal static int PtRegCreateKey(HKEY__* hKey, sbyte* pKey, HKEY__** rKey)
    {
        // Passes 0 as the last argument of PtRegCreateKeyExA.
        return PtRegCreateKeyExA(hKey, pKey, rKey, 0);
    }

    /// <summary>
    /// Releases two SIDs, at offsets 0 and 4, with FreeSid and two local blocks, at offsets 8 and
    /// 12, with LocalFree, skipping any field that is 0. Always returns null.
    /// </summary>
    internal static void* FreeSecurityAttributes(sa_accR* psacc)
    {
        uint firstSid = (uint)(*(int*)psacc);
        if ((firstSid != 0U))
        {
            FreeSid(firstSid);
        }

        uint secondSid = (uint)(*(int*)((nint)psacc + 4));
        if ((secondSid != 0U))
        {
            FreeSid(secondSid);
        }

        uint firstBlock = (uint)(*(int*)((nint)psacc + 8));
        if ((firstBlock != 0U))
        {
            LocalFree(firstBlock);
        }

        uint secondBlock = (uint)(*(int*)((nint)psacc + 12));
        if ((secondBlock != 0U))
        {
            LocalFree(secondBlock);
        }

        return null;
    }

    /// <summary>
    /// The 20-byte control block holds the memory handle at offset 0 and the locked pointer at 4.
    /// It also holds the capacity at 8, the used size rounded up to 4 at 12, and the unrounded
    /// header size at 16.
    /// </summary>
    internal static void* inmemdlgOpen(tagRECT* pR, sbyte* pszTitle)
    {
        privR* dialog = (privR*)GlobalAlloc(64U, 20U);
        if ((dialog == null))
        {
            return null;
        }

        int titleLength = lstrlenA(pszTitle);
        // The header is the 18-byte template, two zero words and the title as UTF-16 plus its
        // terminator: 2n+24 bytes. A three-character title gives 30, which is rounded to 32 at
        // offset 12.
        int headerSize = ((titleLength * 2) + 24);
        *(int*)((nint)dialog + 12) = headerSize;
        *(int*)((nint)dialog + 16) = headerSize;
        int remainder = (headerSize % 4);
        if ((remainder != 0))
        {
            *(int*)((nint)dialog + 12) = ((headerSize - remainder) + 4);
        }

        // Capacity is the header plus 1024 spare bytes, the space InMemDlgReserve hands out before
        // it has to grow the block.
        int allocSize = (*(int*)((nint)dialog + 12) + 1024);
        *(int*)((nint)dialog + 8) = allocSize;
        void* memory = GlobalAlloc(66U, (uint)allocSize);
        *(int*)dialog = (int)memory;
        // If the template memory cannot be allocated, the control block is freed too, so a null
        // return leaves nothing allocated.
        if ((memory == null))
        {
            GlobalFree((void*)dialog);
            return null;
        }

        int* lockedPtr = (int*)((nint)dialog + 4);
        if ((0 == *lockedPtr))
        {
            *lockedPtr = (int)GlobalLock(memory);
        }

        DLGTEMPLATE* template = (DLGTEMPLATE*)(*lockedPtr);
        *(int*)((nint)template + 4) = 0;
        *(int*)template = -1865938816;
        *(short*)((nint)template + 8) = (short)0;
        *(short*)((nint)template + 10) = (short)((*(int*)pR << 1) / 4);
        *(short*)((nint)template + 12) = (short)((*(int*)((nint)pR + 4) << 1) / 4);
        *(short*)((nint)template + 14) = (short)((*(int*)((nint)pR + 8) - *(int*)pR << 1) / 4);
        *(short*)((nint)template + 16) = (short)((*(int*)((nint)pR + 12) - *(int*)((nint)pR + 4) << 1) / 4);
        ushort* menu = (ushort*)((nint)template + 18);
        *(short*)menu = (short)0;
        *(short*)((nint)menu + 2) = (short)0;
        MultiByteToWideChar(0U, 1U, pszTitle, titleLength, (char*)((nint)menu + 4), 1024);

        // The block is unlocked before returning, so the handle at offset 0 is what persists
        // between calls.
        if ((*lockedPtr != 0))
        {
            GlobalUnlock((void*)(*(int*)dialog));
            *lockedPtr = 0;
        }

        return dialog;
    }

    /// <summary>
    /// Returns a pointer to nneed fresh bytes at the current end and advances the used size, with
    /// no alignment padding. A null pv gives null.
    /// </summary>
    internal static void* InMemDlgReserve(privR* pv, int nneed)
    {
        if ((pv == null))
            return null;
        // Growth reallocates to used+nneed+1024. With capacity 1056, used 32 and nneed 1100, the
        // new size is 2156. On failure the old block, size and used count stay as they were and
        // null is returned.
        if ((*(int*)((nint)pv + 12) + nneed > *(int*)((nint)pv + 8)))
        {
            // The block is unlocked before GlobalReAlloc so that the memory can move.
            if ((*(int*)((nint)pv + 4) != 0))
            {
                GlobalUnlock((void*)(*(int*)pv));
                *(int*)((nint)pv + 4) = 0;
            }

            int newSize = ((nneed + *(int*)((nint)pv + 12)) + 1024);
            void* memory = GlobalReAlloc((void*)(*(int*)pv), (uint)newSize, 66U);
            if ((memory == null))
            {
                return null;
            }
            *(int*)((nint)pv + 8) = newSize;
            *(int*)pv = (int)memory;
        }

        // The block is left locked on return, so the pointer stays valid until the next unlock,
        // such as a later growth.
        if ((0 == *(int*)((nint)pv + 4)))
        {
            *(int*)((nint)pv + 4) = (int)GlobalLock((void*)(*(int*)pv));
        }

        sbyte* block = (sbyte*)(*(int*)((nint)pv + 4));
        if ((block != null))
        {
            int used = *(int*)((nint)pv + 12);
            block = block + used;
            *(int*)((nint)pv + 12) = (used + nneed);
        }

        return block;
    }

    /// <summary>
    /// Returns 1 for message 272 and handles message 273. The whole wParam is compared, so only a
    /// wParam of exactly 1, 2 or 3 is acted on. Every other case returns 0.
    /// </summary>
    internal static int ConfirmDialogProc(HWND__* hDlg, uint message, uint wParam, int lParam)
    {
        switch (message)
        {
            case 272:
                return 1;
            case 273:
                switch (wParam)
                {
                    case 1:
                        int choice;
                        // wParam 1 ends the dialog with 2 when button 3 is checked and with 1
                        // otherwise. wParam 2 ends it with 0. wParam 3 is swallowed without
                        // closing.
                        if ((IsDlgButtonChecked(hDlg, 3) == 0U))
                        {
                            choice = 1;
                        }
                        else
                        {
                            choice = 2;
                        }

                        EndDialog(hDlg, choice);
                        return 1;
                    case 2:
                        EndDialog(hDlg, 0);
                        return 1;
                    case 3:
                        return 1;
                }

                return 0;
        }

        return 0;
    }

    /// <summary>
    /// Locks hData and accepts it only if its first int is one of four signatures. For any other
    /// value the lock is undone and null is returned. On success the block stays locked, and the
    /// caller must pair it with UnlockImageData.
    /// </summary>
    internal static vpImageData* LockImageData(CPtv* ptv, void* hData)
    {
        if ((hData == null))
        {
            return null;
        }

        vpImageData* data = (vpImageData*)GlobalLock(hData);
        if ((data == null))
        {
            return null;
        }

        uint signature = (uint)(*(int*)data);
        switch (signature)
        {
            case 1296450643U:
                break;
            case 1162232915U:
                break;
            case 1111835972U:
                break;
            case 1112360019U:
                break;
            default:
                GlobalUnlock(hData);
                data = null;
                break;
        }

        return data;
    }

    internal static void UnlockImageData(CPtv* ptv, void* hData)
    {
        GlobalUnlock(hData);
    }

    /// <summary>
    /// Locks only long enough to read the first int and returns 0 if the lock fails.
    /// </summary>
    internal static uint GetImageSignature(CPtv* ptv, void* hData)
    {
        uint* data = (uint*)GlobalLock(hData);
        if ((data == null))
        {
            return 0U;
        }

        int signature = *(int*)data;
        GlobalUnlock(hData);
        return (uint)signature;
    }

    /// <summary>
    /// The first three signatures go to PtvCloseMetafile and the fourth to PtvCloseBitmap. A null
    /// handle or an unknown signature gives 0.
    /// </summary>
    internal static int CloseImageData(CPtv* ptv, void* hData)
    {
        if ((hData == null))
        {
            return 0;
        }

        uint signature = GetImageSignature(ptv, hData);
        switch (signature)
        {
            case 1296450643U:
            case 1162232915U:
            case 1111835972U:
                return PtvCloseMetafile(ptv, hData);
        }

        if ((signature == 1112360019U))
        {
            return PtvCloseBitmap(ptv, hData);
        }

        return 0;
    }

    /// <summary>
    /// Hands the pointer at offset 332 to the caller and clears it and the int at offset 296, so
    /// the image data no longer refers to that buffer. An unrecognized signature gives null.
    /// </summary>
    internal static void* DetachImageBuffer(CPtv* ptv, void* hData)
    {
        if ((hData == null))
        {
            return null;
        }

        vpImageData* data = LockImageData(ptv, hData);
        if ((data == null))
        {
            return null;
        }

        int buffer = *(int*)((nint)data + 332);
        *(int*)((nint)data + 332) = 0;
        *(int*)((nint)data + 296) = 0;
        UnlockImageData(ptv, hData);
        return (void*)buffer;
    }

    internal static int GetImagePageCount(CPtv* ptv, void* hData)
    {
        if ((hData == null))
        {
            return 0;
        }

        vpImageData* data = LockImageData(ptv, hData);
        if ((data == null))
        {
            return 0;
        }

        // The page count is read from offset 308 while the data is locked.
        int value = *(int*)((nint)data + 308);
        UnlockImageData(ptv, hData);
        return value;
    }

    /// <summary>
    /// Offset 4 is cleared before anything can throw. If ImgManConstruct throws, the raw 216 bytes
    /// are deleted and the exception propagates. A failed allocation stores null at offset 0.
    /// </summary>
    internal static CPtv* PtvConstruct(CPtv* ptv)
    {
        *(int*)((nint)ptv + 4) = 0;
        CImgMan* memory = (CImgMan*)@new(216U);
        bool constructed = false;
        CImgMan* imgMan;
        try
        {
            if ((memory != null))
            {
                imgMan = ImgManConstruct(memory);
            }
            else
            {
                imgMan = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed)
                delete(memory);
        }

        *(int*)ptv = (int)imgMan;
        return ptv;
    }

    internal static void PtvDestruct(CPtv* ptv)
    {
        // The image manager at offset 0 is destroyed and deleted only when it is non-null.
        CImgMan* imgMan = (CImgMan*)(*(int*)ptv);
        if ((imgMan != null))
        {
            ImgManDestruct(imgMan);
            delete(imgMan);
        }
    }

    internal static int PreviousPagesExist(sbyte* szName, sbyte* szFmt, sbyte* pnum, int frompage)
    {
        // Counts downward, so the first failing name is the highest missing page. szName is left
        // holding the last name checked.
        int page = (frompage - 1);
        while ((page > 0))
        {
            // pnum points inside szName, so each sprintf rewrites the page number in the file name
            // before FileExists checks it. The result is 1 only if pages 1 to frompage-1 all pass;
            // frompage of 1 or less gives 1.
            sprintf(pnum, szFmt, page);
            if ((FileExists(szName) == 0))
            {
                return 0;
            }

            page = (page - 1);
        }

        return 1;
    }

    internal static int FindLastPage(sbyte* szName, sbyte* szFmt, sbyte* pnum, int frompage)
    {
        // Probes upward until FileExists fails or the counter overflows to a negative value. The result
        // is the last page that passed, or frompage when the next page fails.
        int page = (frompage + 1);
        // Example: with pages 3 to 5 present and frompage 3, it probes 4, 5 and 6. Page 6 fails,
        // so the result is 5 and szName holds page 6.
        if ((page > 0))
        {
            do
            {
                sprintf(pnum, szFmt, page);
                if ((FileExists(szName) == 0))
                {
                    break;
                }

                page = (page + 1);
            }
            while ((page > 0));
        }

        return (page - 1);
    }

    internal static ImageIO* ImageIOConstruct(ImageIO* io)
    {
        ImageIOReset(io);
        return io;
    }

    /// <summary>
    /// Closes the file at offset 0, frees the buffer at offset 4 with GlobalFree and then clears
    /// the fields. A buffer given to ImageIOOpenMemory is kept at offset 8, not 4, so the caller
    /// still owns it.
    /// </summary>
    internal static void ImageIODestruct(ImageIO* io)
    {
        uint file = (uint)(*(int*)io);
        if ((file != 0U))
        {
            fclose(file);
        }

        uint buffer = (uint)(*(int*)((nint)io + 4));
        if ((buffer != 0U))
        {
            GlobalFree((void*)buffer);
        }

        ImageIOReset(io);
    }

    /// <summary>
    /// Clears six ints; offset 24, which ImageIOOpenMemory writes, is not among them.
    /// </summary>
    internal static void ImageIOReset(ImageIO* io)
    {
        *(int*)io = 0;
        *(int*)((nint)io + 4) = 0;
        *(int*)((nint)io + 8) = 0;
        *(int*)((nint)io + 12) = 0;
        *(int*)((nint)io + 16) = 0;
        *(int*)((nint)io + 20) = 0;
    }

    /// <summary>
    /// Memory mode sets the base and the cursor at offsets 8 and 12 to buffer and the size at 16.
    /// It always returns 1, and the file field is not checked.
    /// </summary>
    internal static int ImageIOOpenMemory(ImageIO* io, byte* buffer, int size)
    {
        *(int*)((nint)io + 24) = 0;
        *(int*)((nint)io + 12) = (int)buffer;
        *(int*)((nint)io + 8) = (int)buffer;
        *(int*)((nint)io + 16) = size;
        return 1;
    }

    /// <summary>
    /// Affects only the file; memory-mode fields stay as they are, so ImageIOIsOpen may still
    /// report 1.
    /// </summary>
    internal static int ImageIOCloseFile(ImageIO* io)
    {
        uint file = (uint)(*(int*)io);
        if ((file != 0U))
        {
            fclose(file);
            *(int*)io = 0;
        }

        return 1;
    }

    /// <summary>
    /// Open means either a file (offset 0) or a memory base (offset 8) is set.
    /// </summary>
    internal static int ImageIOIsOpen(ImageIO* io)
    {
        int isOpen;
        if (((*(int*)io == 0) && (*(int*)((nint)io + 8) == 0)))
        {
            isOpen = 0;
        }
        else
        {
            isOpen = 1;
        }

        return isOpen;
    }

    /// <summary>
    /// A file, when present, takes priority over memory mode.
    /// </summary>
    internal static int ImageIOSeek(ImageIO* io, int lOffset, int iDir)
    {
        uint file = (uint)(*(int*)io);
        if ((file != 0U))
        {
            return ((fseek(file, lOffset, iDir) == 0) ? 1 : 0);
        }

        // Memory mode has no bounds checks and always returns 1, and an unknown iDir leaves the
        // cursor unchanged. With size 100, seeking -10 from the end puts the cursor at base+90.
        switch (iDir)
        {
            case 0:
                *(int*)((nint)io + 12) = (*(int*)((nint)io + 8) + lOffset);
                break;
            case 1:
                *(int*)((nint)io + 12) = (*(int*)((nint)io + 12) + lOffset);
                break;
            // From the end, as fseek: a negative offset moves backwards toward the base.
            case 2:
                *(int*)((nint)io + 12) = ((*(int*)((nint)io + 16) + *(int*)((nint)io + 8)) + lOffset);
                break;
        }

        return 1;
    }

    internal static int ImageIOTell(ImageIO* io)
    {
        uint file = (uint)(*(int*)io);
        if ((file != 0U))
        {
            return ftell(file);
        }

        // In memory mode the position is the cursor minus the base, so the seek example above
        // reports 90.
        return (*(int*)((nint)io + 12) - *(int*)((nint)io + 8));
    }

    /// <summary>
    /// These CImgDil methods ignore their arguments and write no out parameters. Each returns a
    /// fixed value: DilSetExtension gives 1, DilDraw 5, DilGetType 9 and every other method 0.
    /// </summary>
    internal static int DilSetExtension(CImgDil* dil, void* handle, byte* ext)
    {
        return 1;
    }

    internal static int DilOpen(CImgDil* dil, sbyte* fileName, void** handle, int page, int width, int height)
    {
        return 0;
    }

    internal static int DilClose(CImgDil* dil, void* handle)
    {
        return 0;
    }

    internal static int DilGetHandle(CImgDil* dil, void* handle, void** result)
    {
        return 0;
    }

    internal static int DilSetFileHandle(CImgDil* dil, void* handle, int fHand)
    {
        return 0;
    }

    internal static int DilReleaseFile(CImgDil* dil, void* handle)
    {
        return 0;
    }

    internal static int DilRead(CImgDil* dil, void* handle, byte* buffer, uint first, uint second, uint third, tagSTATUS* status)
    {
        return 0;
    }

    internal static int DilSelectRow(CImgDil* dil, void* handle, uint row)
    {
        return 0;
    }

    internal static int DilGetMetafile(CImgDil* dil, void* handle, HMETAFILE__** metafile, tagRECT* rect)
    {
        return 0;
    }

    internal static int DilGetInfo(CImgDil* dil, void* handle, tagINTERNALINFO* info)
    {
        return 0;
    }

    internal static int DilDraw(CImgDil* dil, void* handle, HDC__* hdc, tagRECT* source, tagRECT* target)
    {
        return 5;
    }

    internal static int DilPrint(CImgDil* dil, void* handle, HDC__* hdc, tagRECT* source, tagRECT* target)
    {
        return 0;
    }

    internal static int DilVerification(CImgDil* dil, byte* lpVerfBuf, int fHand)
    {
        return 0;
    }

    internal static int DilSelectPage(CImgDil* dil, void* handle, int page)
    {
        return 0;
    }

    internal static int DilGetPageNumber(CImgDil* dil, void* handle, int* rPage)
    {
        return 0;
    }

    internal static int DilExtVerification(CImgDil* dil, byte* ext, int fHand)
    {
        return 0;
    }

    internal static int DilGetType(CImgDil* dil)
    {
        return 9;
    }

    internal static int DilCanDraw(CImgDil* dil)
    {
        return 0;
    }

    internal static int DilCanPrint(CImgDil* dil)
    {
        return 0;
    }

    internal static int ImgManGetStatus(CImgMan* imgMan)
    {
        // The status is kept at offset 8. ImgManResetStatus sets it to 1, the value the page
        // methods below store on success.
        return *(int*)((nint)imgMan + 8);
    }

    internal static void ImgManSetStatus(CImgMan* imgMan, int newstatus)
    {
        *(int*)((nint)imgMan + 8) = newstatus;
    }

    internal static void ImgManResetStatus(CImgMan* imgMan)
    {
        *(int*)((nint)imgMan + 8) = 1;
    }

    internal static int ImgManGetPageCount(CImgMan* imgMan, void* handle, int* pageCount)
    {
        // If the info cannot be locked, the result is 0 and the status is left unchanged.
        tagINTERNALINFO* info = ImgManLockInfo(imgMan, handle);
        if ((info == null))
        {
            return 0;
        }

        *pageCount = *(int*)((nint)info + 76);
        // ImgManLockInfo returns the info locked through the handle, so every path that gets info must unlock
        // it.
        GlobalUnlock(handle);
        *(int*)((nint)imgMan + 8) = 1;
        return 1;
    }

    internal static int ImgManSelectPage(CImgMan* imgMan, void* handle, int page)
    {
        tagINTERNALINFO* info = ImgManLockInfo(imgMan, handle);
        if ((info == null))
        {
            return 0;
        }

        int status;
        // Valid pages are 0 to count-1. Anything else reports status 16 through ImgManSetError and leaves the
        // current page unchanged.
        if (((page >= 0) && (page < *(int*)((nint)info + 76))))
        {
            // The file is reopened using the ints at info offsets 24, 20 and 60, and then the page
            // is set. Cache flags 1, 1 and 1 are passed so that stale page data is dropped. The
            // info is then reread into the same locked block.
            status = ImgManDilReopen(imgMan, *(int*)((nint)info + 24), *(int*)((nint)info + 20), *(int*)((nint)info + 60));
            if ((status == 1))
            {
                status = ImgManDilSetPage(imgMan, *(int*)((nint)info + 24), *(int*)((nint)info + 20), page);
                if ((status == 1))
                {
                    ImgManFreeCache(imgMan, handle, 1, 1, 1);
                    ImgManDilGetInfo(imgMan, *(int*)((nint)info + 24), *(int*)((nint)info + 20), info);
                }

                // Runs whenever ImgManDilReopen succeeded, even if ImgManDilSetPage failed. The page index is recorded in
                // either case.
                ImgManDilCloseFile(imgMan, *(int*)((nint)info + 24), *(int*)((nint)info + 20));
                *(int*)((nint)info + 80) = page;
            }
        }
        else
        {
            ImgManSetError(imgMan, 0, 16, *(int*)((nint)info + 24), *(int*)((nint)info + 20), 200);
            status = 16;
        }

        // The status stored and returned is 1 on success. Otherwise it is the failing code from
        // reopen or set-page, or 16 for an index out of range.
        GlobalUnlock(handle);
        *(int*)((nint)imgMan + 8) = status;
        return status;
    }

    internal static void* ImgManOpen(CImgMan* imgMan, sbyte* path, sbyte* options)
    {
        // Opens by path alone, passing null for the two middle arguments of ImgManOpenImage.
        return ImgManOpenImage(imgMan, path, null, null, options);
    }
}
