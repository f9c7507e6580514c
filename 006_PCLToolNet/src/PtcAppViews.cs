internal partial class Module1
{
    /*************************************************************************

    Copy a string to another as a NUL-terminated ASCII string. Parameter `maxlen`
    is the maximum amount of space in the destination buffer to copy the source
    into. Hence, at most `maxlen-1` characters will be copied, and terminating
    NUL will be added. If `maxlen` is one or less, no characters are copied and
    only the terminating NUL is written. By design, if the destination buffer
    is not large enough to hold all the characters in the source, the
    characters will be cut off and the terminating NUL character will be put
    in the last allocated space of the buffer.

    \param pd            destination buffer where copying is to occur.
    \param ps            source string to be copied.
    \param maxlen        maximum capacity of destination buffer in chars

    \return              number of characters copied (not including
                          the terminating NUL)

    *************************************************************************/
    internal static unsafe  int to_charstr(sbyte* pd, sbyte* ps, int maxlen)
    {
        int rv=0;

        // Reserve one slot for the terminating NUL. When maxlen is 1 or less, the loop is skipped
        // and only the NUL is written, so pd must always have room for at least one byte.
        maxlen -= 1;
        if (0 < maxlen)
        {
            do
            {
                sbyte ch=*ps;
                if (0 == ch)
                    break;
                *pd++ = (sbyte ) ch;
                ps++;
                rv++;
            }
            while (rv < maxlen);
        }
        *pd = (sbyte) '\0';
        // This is the count of characters copied, not including the NUL. For example, "abcdef"
        // with maxlen 4 copies "abc" and returns 3.
        return rv;
    }

    internal static unsafe  int cdt(void* data)
    {
        wsprintfA((sbyte*)data+14, (sbyte*) *(int*)((nint)data + 4), *(ushort*)((nint)data + 8));
        alj += 1;
        return 1;
    }

    //
    // Pass the PDF settings held in `*pI` on to the conversion library.
    //
    // \param pI            PCL Client Toolkit library instance to read PDF settings from.

    internal static unsafe  void ptcinstPassPdfSettings(ptcInstR* pI)
    {
        pclSetPdfInfo((pdfInfoR*) ((nint)pI+16));
        if (0 != *(int*)((nint)pI + 2716))
        {
            pclSetPdfEncrypt((sbyte*)pI+2644, (sbyte*)pI+2680, *(int*) ((nint)pI + 2724), *(int*) ((nint)pI + 2720));
        }
        else
        {
            pclSetPdfEncrypt(null, null, 0, 0);
        }
        pclSetPdfPreferences((pdfPrefsR*)((nint)pI + 2728));
    }

    /***********************************************************************
    *
    * Get the value of the preference specified by `id`.
    *
    * \param id            identifier of preference to query.
    *
    * \return              Value of preference.

    *************************************************************************/

    internal static  int ptcinstGetPreference(int id)
    {
        return pclGetPreference((short) id);
    }

    /***********************************************************************
    *
    * Set the value of the preference specified by `id`.

    * \param id            Identifier of preference to set.
    *
    * \param val            Preference value to set.

    *************************************************************************/

    internal static  void ptcinstSetPreference(int id, int val)
    {
        pclSetPreference((short) id, (short) val);
    }

    /*************************************************************************

    Begin application support.

    Initialize the PCL Toolkit library and allocate the resources used by the
    application. Call ptcCloseApp to release them. The returned pointer is the
    address of an opaque data structure for use by the application library.

    \param rErr          If not null, a pointer to an integer that is set to 0,
    or to 1 if the library could not be initialized.

    \return           A pointer to be used with other application library
    functions, or a null pointer if the library could not be initialized.

    *************************************************************************/

    internal static unsafe  void* ptcBeginApp(int *rErr)
    {
        privAppR* pApp;
        int pclTest;

        if (null != rErr)
        {
            *rErr = 0;
        }
        if (0 == pclInitLibrary())
        {
            if (null != rErr)
            {
                *rErr = 1; // application error
            }
            return null;
        }
        // The preference must be set before any helper object is created. The objects are created
        // only after the library has started.
        pclTest = pclGetPreference(1080);
        pclSetPreference(1080, (short) crcBits((uint) pclTest));
        pclSetPreference(10807, 10878);
        // If an allocation below returns null, that field stays null. ptcCloseApp skips null
        // fields.
        pApp = (privAppR*) @new(24u);
        pApp->allocted = 1;
        pApp->bLibInit = 1;
        CImgMan* pIM = (CImgMan*) @new(216u);
        CImgMan* imgMan;
        bool imgManConstructed = false;
        try {
            if (pIM != null) {
                imgMan = ImgManConstruct(pIM);
                imgManConstructed = true;
            } else {
                imgMan = null;
                imgManConstructed = true;
            }
        } finally {
            // Free the raw block only when its constructor threw. On success the constructed
            // object now owns it.
            if (!imgManConstructed) { delete(pIM); }
        }
        pApp->pImgMan = imgMan;
        CPtv* pPTV = (CPtv*) @new(8u);
        CPtv* ptv;
        bool ptvConstructed = false;
        try {
            if (pPTV != null) {
                ptv = PtvConstruct(pPTV);
                ptvConstructed = true;
            } else {
                ptv = null;
                ptvConstructed = true;
            }
        } finally {
            if (!ptvConstructed) { delete(pPTV); }
        }
        pApp->pPTV = ptv;
        CLckList* pLock = (CLckList*) @new(12u);
        CLckList* lockList;
        bool lockListConstructed = false;
        try {
            if (pLock != null) {
                lockList = LckListConstruct(pLock, 64, 32);
                lockListConstructed = true;
            } else {
                lockList = null;
                lockListConstructed = true;
            }
        } finally {
            if (!lockListConstructed) { delete(pLock); }
        }
        pApp->pNativeReg = lockList;
        CStrLckList* pLock2 = (CStrLckList*) @new(12u);
        CStrLckList* strLockList;
        bool strLockListConstructed = false;
        try {
            if (pLock2 != null) {
                strLockList = StrLckListConstruct(pLock2, 64, 32);
                strLockListConstructed = true;
            } else {
                strLockList = null;
                strLockListConstructed = true;
            }
        } finally {
            if (!strLockListConstructed) { delete(pLock2); }
        }
        pApp->pCCC = strLockList;
        return pApp;
    }

    /* Determine whether the filename's extension is `pszExt` (do a
     * case-insensitive check)

     * \param pszName        the candidate filename, a NUL-terminated string.
     *
     * \param pszExt         the extension to test filename against.
     *
     * \return               non-zero if the filename has that extension (case
     *                        doesn't matter)

     */

    internal static unsafe  int fileHasExt(sbyte* pszName, sbyte* pszExt)
    {
        sbyte* loc=pszName;
        sbyte ch;
        sbyte* psz = null;

        while (0 != (ch=*loc))
        {
            // Only the text after the last dot is compared. A name with no dot never matches.
            if (((sbyte) '.') == ch)
                psz=loc + 1;

            loc++;
        }

        return (null != psz) ? (0 == stricmp(psz, pszExt) ? 1 : 0) : 0;
    }

    /***********************************************************************

    Open an image file through the parsing virtual machine `pPTV`.

    \param pszName       Filename of the image file to open and read

    \param *pIM          Pointer to `CImgMan` object (unused).

    \param *pPTV         Pointer to `CPtv` object used to open the file.

    \param                pData    (optional)
    If not null, receives the opened image, which is then left open.
    If null, the image is closed before returning.

    \param *pCount        (optional)
    If not null, receives the number of pages in the image file, limited
    by the page limit of the library instance.

    \return A handle for the image, or a null pointer if the image file
    cannot be opened.

    ***********************************************************************/

    internal static unsafe  void* ptcOpenImage(sbyte* pszName, CImgMan* pIM, CPtv* pPTV, void** pData, int* pCount)
    {
        void* pImg;
        int i;
        int j;
        ptcInstR* pI;
        void* rv = null;

        if (null != pCount)
        {
            *pCount = 0;
        }

        pImg = PtvOpenImage(pPTV, pszName);
        if (null != pImg)
        {
            rv = PtvGetImageDib(pPTV, pImg);
            if (null != pCount)
            {
                i = GetImagePageCount(pPTV, pImg);
                pI = getPtcInst();
                // A non-zero page limit at offset 5404 caps the count, but only when it is
                // smaller. Zero means no limit.
                if ((null != pI) && (0 != (j = *(int*) ((nint)pI + 5404))) && j < i)
                {
                    i = j;
                }
                *pCount = i;
            }
            // With pData given, the caller owns the open image and must close it. Otherwise it is
            // closed here.
            if (null != pData)
                *pData = pImg;
            else
                CloseImageData(pPTV, pImg);
        }
        else if (null != pData)
        {
            *pData = pImg;
        }
        return rv;
    }

    /***********************************************************************
     *
     * Set the number of pages in the document associated with the PTC
     * document handle `pDoc`, if it is not yet known.
     *
     * \param pDoc           The display document handle.
     *
     * \param nPages         If knowNow is not 0, then this is the number
     *                       of pages in the document.
     *
     * \param bKnowNow       0 means to take the page count from the
     *                       preferences, if they provide one.
     *
     * \return               non-zero if the page count was set by this
     *                       call.

     ***********************************************************************/

    internal static unsafe  int ptcSetKnownPages(void* pDoc, uint nPages, int bKnowNow)
    {
        // The count is set only once. A document whose count is already known is left alone and 0
        // is returned.
        if (!(0 == (nint)pDoc) && 0 == *(int*)((nint)pDoc + 4))
        {

            if (0 == bKnowNow)
            {
                // Take the count from preference 1109 only when preference 1108 is set and the
                // value is positive.
                if (0 != pclGetPreference(1108) && 0 < (nPages = (uint) pclGetPreference(1109)))
                {
                    *(int*) ((nint)pDoc + 12) = (int) nPages;
                    *(int*) ((nint)pDoc + 8) = (int) nPages;
                    *(int*) ((nint)pDoc + 4) = 1;
                    return 1;
                }
                return 0;
            }
            *(int*) ((nint)pDoc + 12) = (int) nPages;
            *(int*) ((nint)pDoc + 8) = (int) nPages;
            *(int*) ((nint)pDoc + 4) = 1;
            return 1;
        }
        return 0;
    }

    /***********************************************************************
     *
     * Check whether the page with index `iPage` is within the range of
     * pages of an opened PTC document, counting the pages of the document
     * first if they are not yet known.
     *
     * When preference 1110 is set, the pages of the document are not
     * counted; only the page limit of the library instance applies.

     * \param pDoc           The display document handle.
     *
     * \param iPage          A 0-based page index to test.

     * \param rErr           If not null, receives 0, or 2 if the document
     *                       has no pages.
     *
     * \return               non-zero if `iPage` is within range.

     ***********************************************************************/

    internal static unsafe  int ptcPageInRange(void* pDoc, uint iPage, int* rErr)
    {
        int i;
        int nLimit;
        uint nPages;
        ptcInstR* pI;

        if (null != rErr)
        {
            *rErr = 0;
        }
        if (0 == (nint)pDoc)
            return 0;

        // In this mode any page up to the instance limit is in range, because nLimit starts at
        // iPage+1. Example: iPage 7 with limit 5 is rejected, and with no limit it is accepted.
        if (0 != pclGetPreference(1110))
        {
            nLimit = (int) iPage + 1;
            pI = getPtcInst();
            if ((null != pI) && (0 != (i = *(int*) ((nint)pI + 5404))) && i < nLimit)
            {
                nLimit = i;
            }
            return (iPage < (uint) nLimit) ? 1 : 0;
        }

        // Page 0 never triggers counting. Only later pages force a count of the document.
        if (0 < iPage && 0 == *(int*) ((nint)pDoc + 4))
        {
            if (0 == (nPages = (uint) ptcPclFilePages((sbyte*)(nint)(*(int*)pDoc))))
            {
                if (null != rErr)
                {
                    *rErr = 2;
                }
                return 0;
            }
            nLimit = (int) nPages;
            pI = getPtcInst();
            if ((null != pI) && (0 != (i = *(int*) ((nint)pI + 5404))) && i < (int) nPages)
            {
                nLimit = i;
            }
            *(int*) ((nint)pDoc + 4) = 1;
            *(int*) ((nint)pDoc + 12) = nLimit;
        }
        // The comparison uses the capped count at offset 12.
        return (iPage < (uint) (*(int*) ((nint)pDoc + 12))) ? 1 : 0;
    }

    /***********************************************************************
     *
     * Check whether the page with index `iPage` is within the known range
     * of pages of an opened image document.

     * \param pDoc           The display document handle.
     *
     * \param iPage          A 0-based page index to test.

     * \return               non-zero if `iPage` is within range.

     * \sa                   ptcPageInRange

     ***********************************************************************/

    internal static unsafe  int ptcImgPageInRange(void* pDoc, uint iPage)
    {
        return (0 != (nint)pDoc) && (iPage < (uint) (*(int*) ((nint)pDoc + 12)))
                    ? 1
                    : 0;
    }

    internal static unsafe  int ptcRotateImgView(privViewR* pV, viewPageR* pPg, CImgMan* pIM)
    {
        // Both rotations are reduced to quarter turns, and the difference is kept in 0..3.
        // Example: page 3 and view 1 gives (3-1+4)%4 = 2, so the image is turned by (4-2)*90 = 180
        // degrees.
        int delta=(((*(int*)((nint)pPg + 16)) % 4)
                   - ((*(int*)((nint)pV + 16)) % 4) + 4)
                  % 4;

        if (0 != delta)
        {
            if (0 != ImgManRotatePage(pIM, *(int*)((nint)pV + 160),
                            (4 - delta) * 90, 0))
            {
                // An odd number of quarter turns swaps the axes. Both the width and height pair
                // and the pair at offsets 20 and 24 are exchanged.
                if (1 == (delta % 2))
                {
                    int tmp=*(int*)((nint)pV + 4);
                    *(int*)((nint)pV + 4) = *(int*)((nint)pV + 8);
                    *(int*)((nint)pV + 8) = tmp;
                    tmp = *(int*)((nint)pV + 20);
                    *(int*)((nint)pV + 20) = *(int*)((nint)pV + 24);
                    *(int*)((nint)pV + 24) = tmp;
                }
            }
        }
        *(int*)((nint)pV + 16) = (*(int*)((nint)pPg + 16)) % 4;
        return 1;
    }

    /***********************************************************************
     *
     * Report whether the file `pFile` may have pages.

     * \param pFile          Filename pointer of image file to analyze
     *                       (typically a PCL file)

     * \return               1 when JIT processing is enabled or the file
     *                       has pages; otherwise, 0.

     ***********************************************************************/

    internal static unsafe  int ptcPclFileHasPages(sbyte* pFile)
    {
        return ((0 != pclGetPreference(1059)) || (0 < ptcPclFilePages(pFile))) ? 1 : 0;
    }

    /***********************************************************************

    Mark a view so that it begins rendering anew from the start of its
    document.

    \param pView         Pointer to a valid opaque view structure.

    ***********************************************************************/

    internal static unsafe  void ptcSetViewNewDoc(void* pView)
    {
        if (null != pView)
        {
            *(int *) ((nint)pView + 168) = 1;
        }
    }

    /***********************************************************************
    *
    * Get a view of an open document.
    *

    \param pDoc          Pointer to open document state.

    \param pLastview     If not null, a view that this document was
                         previously open to.

    \param pPg           Pointer to a structure with page information.

    \param rErr          Pointer to a place for the function to store a
                         numeric error code.

    \returns             Opaque pointer to the view.

    ***********************************************************************/

    internal static unsafe  void* ptcGetView(void* pDoc, void* pLastView, viewPageR* pPg, int* rErr)
    {
        return ptcGetViewSetPages(pDoc, pLastView, pPg, rErr, 0, 0);
    }

    /***********************************************************************
    *
    * The counter-part to ptcBeginApp, this will deinitialize the library
    * and release the resources allocated for the application.

    \param pApp          pointer to privAppR object returned by ptcBeginApp.

    ***********************************************************************/

    internal static unsafe  void ptcCloseApp(void* pApp)
    {
        privAppR* pA;
        CPtv* pPTV;
        CImgMan* pIM;
        CLckList* pLock;
        CStrLckList* pLock2;

        if (0 != (nint)pApp)
        {
            pA = (privAppR *) pApp;
            if (0 != pA->bLibInit)
            {
                // The library is shut down before the helper objects are destroyed. Each field is
                // set to null once freed, and then the block itself is deleted.
                pclDeinitLibrary();
                pA->bLibInit = 0;
            }
            if (0 != (nint)pA->pImgMan)
            {
                pIM = pA->pImgMan;
                ImgManDestruct(pIM);
                delete(pIM);
                pA->pImgMan = null;
            }
            if (0 != (nint)pA->pPTV)
            {
                pPTV = pA->pPTV;
                PtvDestruct(pPTV);
                delete(pPTV);
                pA->pPTV = null;
            }
            if (0 != (nint)pA->pNativeReg)
            {
                pLock = (CLckList*) pA->pNativeReg;
                LckListDestruct(pLock);
                delete(pLock);
                pA->pNativeReg = null;
            }
            if (0 != (nint)pA->pCCC)
            {
                pLock2 = (CStrLckList*) pA->pCCC;
                StrLckListDestruct(pLock2);
                delete(pLock2);
                pA->pCCC = null;
            }
            delete(pApp);
        }
    }

    internal static unsafe  void ptcScrollUpdate(HWND__* hWnd, void* pPV, int bReset)
    {
    }

    internal static unsafe  void ptcDrawHandles(HDC__*hDC, tagRECT*pR)
    {
        // draw eight 10x10 handles on the corners and edge midpoints of the rectangle

        int middle=((*(int*) ((nint) pR + 8)) + (*(int*) pR) - 10) / 2;
        int midv=((*(int*) ((nint) pR + 12)) + (*(int*) ((nint) pR + 4)) - 10) / 2;
        SetDCBrushColor(hDC, 0x969696U);

        int t=*(int*)((nint)pR+4);// top
        int l=*(int*)pR;          // left
        int b=*(int*)((nint)pR+12);// bottom
        int r=*(int*)((nint)pR+8);// right

        Rectangle(hDC, l, t, l+10, t+10); // top left (NW)
        Rectangle(hDC, l, midv, l+10, midv+10); // left (W)
        Rectangle(hDC, l, b-10, l+10, b); // bottom left (SW)
        Rectangle(hDC, r-10, t, r, t+10); // top right (NE)
        Rectangle(hDC, r-10, midv, r, midv+10); // right (E)
        Rectangle(hDC, r-10, b-10, r, b); // bottom right (SE)
        Rectangle(hDC, middle, t, middle+10, t+10); // top middle (N)
        Rectangle(hDC, middle, b-10, middle+10, b); // bottom middle (S)
    }

    /***********************************************************************
     *
     * Draw the rectangles of the highlight list `pList` onto `hDC`, using
     * a masking (AND) raster operation, with handles on those rectangles
     * whose flags ask for them.

     * \param hDC            device context to draw on.
     *
     * \param pList          pointer to a hilite list with zero or more
     *                       elements in it.
     **/

    internal static unsafe  void ptcDrawRectList(HWND__* hWnd, void* pPV, HDC__* hDC, tagRECT* prd, tagRECT* prs, int nccw, CHiLite* pList)
    {
        getPtcInst();
        int i;
        HLiteR* pH;
        uint color;
        void* old_pen;
        void* old_brush;
        int old_rop;
        CHiLiteElem* pEl;

        // Count of highlight elements. Nothing is selected or restored when it is zero.
        i = *(int*) ((nint)pList + 4);
        if (0 != i)
        {
            old_pen = SelectObject(hDC, GetStockObject(18));
            old_brush = SelectObject(hDC, GetStockObject(19));
            old_rop = GetROP2(hDC);
            // Drawing with this raster mode (R2_MASKPEN) ANDs the colors into the page, like a
            // highlighter: the text under a rectangle stays readable.
            SetROP2(hDC, 9);
            pEl = (CHiLiteElem *) (nint) (*(int*) ((nint) pList + 8));
            if (0 < i)
            {
                // Each record is 44 bytes. pH points 32 bytes into the first one, and that
                // record's rectangle lies in the 16 bytes before pH.
                pH = (HLiteR *) ((nint) pEl + 32);
                do
                {
                    SetDCPenColor(hDC, 0!=(*(int*) ((nint)pH + 8)) ? 16711680U : 0U);
                    int curmode=*(int*)pH;
                    if (1 == curmode)
                        color = 255U;
                    else
                        color = (2 == curmode) ? 65280U : 13158600U;

                    SetDCBrushColor(hDC, color);
                    Rectangle(hDC, *(int*) ((nint)pH - 16), *(int*) ((nint)pH - 12), *(int*) ((nint)pH - 8), *(int*) ((nint)pH - 4));
                    // Bit 0 of the flags asks for resize handles.
                    if (0 != ((*(int*) ((nint)pH + 4) & 1)))
                    {
                        ptcDrawHandles(hDC, (tagRECT *) ((nint)pH - 16));
                    }
                    pH = (HLiteR *) ((nint)pH + 44);
                    --i;
                }
                while (0 < i);
            }
            // Put back the DC's original pen, brush and mix mode so the caller's drawing is not
            // affected.
            SelectObject(hDC, old_pen);
            SelectObject(hDC, old_brush);
            SetROP2(hDC, old_rop);
        }
    }

    internal static unsafe  int ptcDocPagesKnown(privDocR* pD, int bIndexIfNeeded)
    {
        int i;
        int j;
        uint nPages;
        ptcInstR* pI;

        if (0 == *(int*) ((nint)pD + 4))
        {
            // Count only when asked to, or when preference 1059 is off.
            if (0 != bIndexIfNeeded || 0 == (i = pclGetPreference(1059)))
            {
                if (0 < (nPages = (uint) ptcPclFilePages((sbyte*)(nint)(*(int*)pD))))
                {
                    j = (int) nPages;
                    pI = getPtcInst();
                    if ((null != pI) && (0 != (i = *(int*) ((nint)pI + 5404))) && i < (int) nPages)
                    {
                        j = i;
                    }
                    *(int*) ((nint)pD + 4) = 1;
                    *(int*) ((nint)pD + 12) = j;
                }
            }
        }
        return *(int*) ((nint)pD + 4);
    }

    /***********************************************************************
     *
     * Count the number of pages in an opened PTC document, if not yet
     * known, and get the page index of the last page in the document.

     * \param pDoc           The display document handle.
     *
     * \param rnPages        A pointer to an unsigned int in which the
     *                       index of the last page in the document
     *                       will be stored when the page count is
     *                       known. If the pointer is 0, nothing is
     *                       stored.
     *
     * \param bIndexIfNeeded Unused.

     * \return               non-zero if the number of pages in the
     *                       document is known.

     * \sa                   ptcPageInRange, ptcImgPageInRange

     *************************************************************************/

    internal static unsafe  int ptcLastPageKnown(void* pDoc, uint* rnPages, int bIndexIfNeeded)
    {
        int i;
        uint nPages;

        if (0 == (nint)pDoc)
            return 0;

        // Unlike ptcDocPagesKnown, this counts without applying the instance page limit.
        i = *(int*)((nint)pDoc + 4);
        if (0 == i)
        {
            if (0 < (nPages = (uint) ptcPclFilePages((sbyte*)(nint)(*(int*)pDoc))))
                i = 1;
            else
                return 0;
            *(int*)((nint)pDoc + 4) = 1;
            *(int*)((nint)pDoc + 12) = (int) nPages;
        }
        if (0 != (nint)rnPages)
            *rnPages = (*(uint *) ((nint)pDoc + 12)) - 1;

        return i;
    }

    /***********************************************************************

    Report whether the document can be rotated.

    \param pDoc      Opaque pointer to an open PTC display document.

    \return          1 if the document handle is valid and its rotation
                     flag is set; otherwise 0.
    ***********************************************************************/

    internal static unsafe  int ptcDocCanRotate(void* pDoc)
    {
        return ((0 != (nint)pDoc) && (0 != *(int*)((nint)pDoc + 28))) ? 1 : 0;
    }

    // Request that a conversion in progress be aborted.

    internal static void ptcAbortConvert()
    {
        pclAbortConvert();
    }

    internal static unsafe  int read_radio(HWND__* hWnd, rgrpR* pr, int nelems)
    {
        int i;

        i = 0;
        if (0 < nelems)
        {
            do
            {
                // Each entry is 8 bytes: a control id followed by its value. The first checked
                // button wins.
                if (0 != (IsDlgButtonChecked(hWnd, *(int*) ((nint) pr + i * 8))))
                {
                    return *(int*) ((nint)pr + 4 + i * 8);
                }
                i = i + 1;
            }
            while (i < nelems);
        }
        // When nothing is checked, the value of the first entry is returned.
        return *(int*) ((nint) pr + 4);
    }

    internal static unsafe  void set_radio(HWND__* hWnd, int val, rgrpR* pr, int nelems)
    {
        int i = 0;
        int fEncountered = 0;

        if (0 < nelems)
        {
            do
            {
                CheckDlgButton(hWnd, *(int*)((nint)pr + i * 8), (val == *(int*)((nint)pr + 4 + i * 8)) ? 1U : 0U);
                i = i + 1;
                fEncountered = fEncountered + ((val == *(int*)((nint)pr + 4 + (i - 1) * 8)) ? 1 : 0);
            }
            while (i < nelems);

            // When val matches no entry, the first button is checked, so the group is never left
            // empty.
            if (0 != fEncountered)
            {
                return;
            }
        }

        CheckDlgButton(hWnd, *(int*) pr, 1);
    }

    //////////////////////////////////////////////////////////////////////////
    // convert between source and destination space at a zoom percentage
    //////////////////////////////////////////////////////////////////////////

    internal static int zoom_src_z(int ndst, int sres, int dres, int zoompct)
    {
        // Destination to source. Example: ndst 50, sres 300, dres 100 and zoom 150 gives
        // 50*300*100/150/100 = 100. zoompct and dres must be non-zero. The intermediate product
        // overflows int for large values.
        return ndst * sres * 100 / zoompct / dres;
    }

    internal static int zoom_dst_z(int nsrc, int sres, int dres, int zoompct)
    {
        // Source to destination, the inverse of zoom_src_z. Example: nsrc 100, dres 100, zoom 150
        // and sres 300 gives 100*100*150/100/300 = 50. Integer division truncates at every step,
        // so a round trip can lose a pixel.
        return nsrc * dres * zoompct / 100 / sres;
    }

    internal static unsafe  int recalc_axis(int imgpix, int dstpix, int*pul, int*psdraw, int*pdd, int*pddraw, int scrollposn, int sres, int dres, int zoompct, int*pdbmin, int*pdbmax, int uldelta, int lim)
    {
        int z_srcupper;
        int z_srcdraw;
        int z_dstupper = 0;
        int z_dstdraw;
        int z_dstMin = 0;
        int z_dstMax;
        int numar;

        //
        // Clamp the image extent to `lim`.
        //
        if (imgpix > lim)
        {
            imgpix = lim;
        }
        // Convert the scroll position from destination pixels to source pixels, then take away
        // uldelta. For example, scroll 100, sres 300, dres 100 and zoom 200 gives
        // 100*300*100/200/100 = 150, before uldelta.
        z_srcupper = (((scrollposn * sres) * 0x64) / zoompct) / dres - uldelta;
        // A negative source origin means the image begins partway into the destination. The gap is
        // turned back into destination pixels and removed from the drawable width.
        if (z_srcupper < 0)
        {
            // The image starts inside the destination: skip that part of
            // the destination and draw from the start of the image.
            z_dstupper = (z_srcupper * dres) * zoompct / -100 / sres;
            z_srcupper = 0;
            dstpix -= z_dstupper;
        }
        else if (0 != z_srcupper)
        {
            // The image is scrolled: the hidden part lies before the
            // destination origin.
            z_dstMin = -zoom_dst_z(z_srcupper, sres, dres, zoompct);
        }
        // This is the part of the image that remains past the scrolled-off part. If the scroll
        // position passes imgpix, it can be zero or negative.
        numar = imgpix - z_srcupper;
        z_srcdraw = numar;
        z_dstMax = zoom_dst_z(z_srcdraw, sres, dres, zoompct);
        // Only the destination width can be drawn. When the scaled remainder is wider than that,
        // map the destination width back to source pixels.
        if (dstpix < z_dstMax)
        {
            z_dstdraw = dstpix;
            z_srcdraw = (((dstpix * sres) * 100) / zoompct) / dres;
        }
        else
        {
            z_srcdraw = numar;
            z_dstdraw = z_dstMax;
        }
        // Keep the source span inside the image, so that origin plus span stays below imgpix.
        if ((z_srcdraw + z_srcupper) >= imgpix)
        {
            z_srcdraw = numar - 1;
        }

        *psdraw = z_srcdraw;
        *pddraw = z_dstdraw;
        *pul = z_srcupper;
        *pdd = z_dstupper;
        if (null != pdbmin)
            *pdbmin = z_dstMin;
        if (null != pdbmax)
            *pdbmax = z_dstMax + 2;

        // Non-zero only when at least one source pixel is left to draw.
        return (z_srcdraw > 0) ? 1 : 0;
    }

    internal static unsafe  void swapints(int* pa, int* pb)
    {
        int ltmp=*pa;
        *pa = *pb;
        *pb = ltmp;
    }

    internal static unsafe  int rotate_point(int x, int y, int sw, int sh, int nccw, int*rx, int*ry)
    {
        // Fold any quarter-turn count into 0..3, including negative counts. For example, -1
        // becomes 3, -4 becomes 0 and 5 becomes 1.
        int norm_nCCW=((nccw < 0) ? ((4 - ((-nccw) % 4)) % 4) : (nccw % 4));

        switch (norm_nCCW)
        {
        case 0:
            *rx = x;
            *ry = y;
            break;
        case 1:
            *rx = y;
            *ry = sh - x;
            break;
        case 2:
            *rx = sw - x;
            *ry = sh - y;
            break;
        case 3:
            *rx = sw - y;
            *ry = x;
            break;
        }

        // The result tests the input point against the unrotated sw by sh bounds, not the rotated
        // output point. The outputs are written even when the point is out of bounds.
        return ((x >= 0) && (x <= sw) && (y >= 0) && (y <= sh)) ? 1 : 0;
    }

    internal static unsafe  void scale_rect(tagRECT*ps, tagRECT*pd, int sres, int dres)
    {
        // With sres of zero or less, pd is left untouched.
        if (0 < sres)
        {
            *(int*) pd = (*(int*) ps) * dres / sres;
            *(int*) ((nint) pd + 8) = (((*(int*) ((nint) ps + 8)) * dres) + sres - 1) / sres;
            *(int*) ((nint) pd + 4) = (*(int*) ((nint) ps + 4)) * dres / sres;
            *(int*) ((nint) pd + 12) = (((*(int*) ((nint) ps + 12)) * dres) + sres - 1) / sres;
        }
    }

    internal static unsafe  void offset_rect(tagRECT*ps, tagRECT*pd, int dx, int dy)
    {
        *(int*) pd = (*(int*) ps) + dx;
        *(int*) ((nint) pd + 8) = (*(int*) ((nint) ps + 8)) + dx;
        *(int*) ((nint) pd + 4) = (*(int*) ((nint) ps + 4)) + dy;
        *(int*) ((nint) pd + 12) = (*(int*) ((nint) ps + 12)) + dy;
    }

    /***********************************************************************

     \return           Value of the JIT preference.

     *************************************************************************/

    internal static  int ptcinstGetJIT()
    {
        return pclGetPreference(1059);
    }

    internal static  void ptcinstSetJIT(int bJIT)
    {
        pclSetPreference(1059, (short) bJIT);
    }

    internal static unsafe  CRuntimeClass* SetPageGetBaseClass()
    {
        return CDialogGetThisClass();
    }

    internal static unsafe  void SetPageDoDataExchange(CSetPage* pPage, CDataExchange*pDX)
    {
        DDX_Text(pDX, 1007, (ATL.CStringT*)((nint)pPage + 124));
        var p=(CSetPage*)((nint)pPage+128);
        DDX_Text(pDX, 1008, (uint *) p);
        // The page number must lie between 1 and the value at offset 120.
        DDV_MinMaxUInt(pDX, *(uint*) p, 1, *(uint*) ((nint) pPage + 120));
    }

    internal static unsafe  void SetPageOnHelp(CSetPage* _)
    {
        ptcinstShowHelp(null, 1053);
    }

    internal static unsafe  CRuntimeClass* SetZoomPctGetBaseClass()
    {
        return CDialogGetThisClass();
    }

    internal static unsafe  void SetZoomPctDoDataExchange(CSetZoomPct* pDlg, CDataExchange*pDX)
    {
        CSetZoomPct* p=(CSetZoomPct *)((nint)pDlg+116);

        DDX_Text(pDX, 1005, (uint*) p);
        // The zoom percentage must lie between 10 and 800.
        DDV_MinMaxUInt(pDX, *(uint*) p, 10, 800);
    }

    internal static unsafe  void SetZoomPctOnHelp(CSetZoomPct* _)
    {
        ptcinstShowHelp(null, 1025);
    }

    internal static unsafe  CRuntimeClass* StatusDlgGetBaseClass()
    {
        return CDialogGetThisClass();
    }

    internal static unsafe  void StatusDlgDoDataExchange(CStatusDlg* pDlg, CDataExchange* pDX)
    {
        DDX_Text(pDX, 1015, (uint*) ((nint)pDlg + 140));
        DDX_Text(pDX, 1013, (uint*) ((nint)pDlg + 144));
        DDX_Text(pDX, 1012, (ATL.CStringT*)((nint)pDlg + 148));
        DDX_Text(pDX, 1014, (ATL.CStringT*)((nint)pDlg + 152));
        DDX_Control(pDX, 1016, (CWnd*)((nint)pDlg + 156));
        DDX_Control(pDX, 1017, (CWnd*)((nint)pDlg + 240));
    }

        internal static unsafe AFX_MSGMAP*StatusDlgGetMessageMap(CStatusDlg* pDlg)
        {
            return StatusDlgGetThisMessageMap();
        }

        internal static unsafe  void cfs(CStatusDlg*pDlg, uint iPage)
        {
            *(int*)((nint)pDlg + 140) = (int) iPage;
            // When the flag at offset 120 is set, CWndUpdateData is called and the flag at 116 is cleared.
            // Otherwise 116 is set. StatusDlgUpdate is called in both cases.
            if (0 != (*(int*) ((nint)pDlg + 120)))
            {
                CWndUpdateData((CWnd *) pDlg, 0);
                *(int*) ((nint)pDlg + 116) = 0;
            }
            else
            {
                *(int*) ((nint)pDlg + 116) = 1;
            }
            StatusDlgUpdate(pDlg);
        }

        internal static unsafe  void cft(CStatusDlg*pDlg, uint iPage)
        {
            *(int*) ((nint)pDlg + 144) = (int) iPage;
            if (0 != (*(int*) ((nint)pDlg + 120)))
            {
                CWndUpdateData((CWnd *) pDlg, 0);
                *(int*) ((nint)pDlg + 116) = 0;
            }
            else
            {
                *(int*) ((nint)pDlg + 116) = 1;
            }
            StatusDlgUpdate(pDlg);
        }

        internal static unsafe  void cfu(CStatusDlg*pDlg, uint iPct)
        {
            SendMessageA(*(int*) ((nint) pDlg + 272), 0x402, iPct, 0);
            if (0 != (*(int*) ((nint) pDlg + 120)))
            {
                CWndUpdateData((CWnd *) pDlg, 0);
                *(int*) ((nint)pDlg + 116) = 0;
            }
            else
            {
                *(int*) ((nint)pDlg + 116) = 1;
            }
            StatusDlgUpdate(pDlg);
        }

        internal static unsafe  void cfv(CStatusDlg*pDlg, uint iPct)
        {
            SendMessageA(*(int*) ((nint) pDlg + 188), 0x402, iPct, 0);
            if (0 != (*(int*) ((nint) pDlg + 120)))
            {
                CWndUpdateData((CWnd *) pDlg, 0);
                *(int*) ((nint)pDlg + 116) = 0;
            }
            else
            {
                *(int*) ((nint)pDlg + 116) = 1;
            }
            StatusDlgUpdate(pDlg);
        }

        internal static unsafe  void theAppRegisterExit()
        {
            _atexit_m(&theAppDestruct);
        }

        internal static unsafe AFX_MSGMAP*TestAppGetMessageMap(CTestMF3App* _)
        {
            return TestAppGetThisMessageMap();
        }

        internal static unsafe  void get_dir_from_path(sbyte* pPath)
        {
            sbyte* loc=pPath;
            sbyte ch;
            sbyte* ptrToLastSlash = pPath;

            while (0!=(ch=*loc))
            {
                // Only backslashes count as separators. With none, the string is cut at its start
                // and becomes empty.
                if ('\\' == ch)
                    ptrToLastSlash = loc;
                loc++;
            }

            *ptrToLastSlash = (sbyte) '\0';
        }

        internal static unsafe  int TestAppExitInstance(CTestMF3App*pApp)
        {
            CWinAppExitInstance((CWinApp *) pApp);
            uint inst=*(uint*) ((nint)pApp + 168);
            if (0 != inst)
            {
                ptcinstDispose(inst);
                *(int*) ((nint)pApp + 168) = 0;
            }
            return 0;
        }

        internal static unsafe  void AboutDlgDoDataExchange(CAboutDlg*pDlg, CDataExchange*pDX)
        {
            DDX_Text(pDX, 114, (ATL.CStringT*)((nint)pDlg + 116));
            DDX_Text(pDX, 113, (ATL.CStringT*)((nint)pDlg + 120));
            DDX_Text(pDX, 116, (ATL.CStringT*)((nint)pDlg + 124));
            DDX_Text(pDX, 112, (ATL.CStringT*)((nint)pDlg + 128));
        }

        internal static unsafe  void cgs(CTestMF3App*pApp)
        {
            *(int*)((nint)pApp + 248) = *(int*)((nint)pApp + 260);
            TestAppFileOpen(pApp);
            *(int*)((nint)pApp + 248) = 0;
        }

        internal static unsafe  void cgz(CTestMF3App*_)
        {
        }

        internal static unsafe  void chc(CTestMF3App*_)
        {
        }

        internal static unsafe  void TestAppOnViewPrefs(CTestMF3App*pApp)
        {
            ptcinstViewPrefs(*(int*)((nint)pApp + 168));
        }

        internal static unsafe  void TestAppOnPdfPrefs(CTestMF3App*pApp)
        {
            ptcinstPdfPrefs(*(int*)((nint)pApp + 168));
        }

        internal static unsafe  void TestAppOnCloseAll(CTestMF3App*pApp)
        {
            CWinAppCloseAllDocuments((CWinApp *) pApp, 0);
        }

        internal static unsafe  void TestAppOnHelp(CTestMF3App*pApp)
        {
            uint whichInstance=*(uint*)((nint)pApp + 168);
            if (0 != whichInstance)
            {
                ptcinstShowHelp((ptcInstR*)whichInstance, 0);
            }
        }

        internal static unsafe CObject*TestDocCreateObject()
        {
            CTestMF3Doc* rv=(CTestMF3Doc*) @new(0x5cu);
            CTestMF3Doc* doc;
            bool constructed = false;
            try
            {
                doc = (0!=(nint)rv) ? TestDocConstruct(rv) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(rv);
                }
            }
            return (CObject*) doc;
        }

        internal static unsafe CRuntimeClass*TestDocGetBaseClass()
        {
            return CDocumentGetThisClass();
        }

        internal static unsafe  void streamDocDestruct(streamDocR*doc)
        {
            CStringDestruct((ATL.CStringT*) doc);
        }

        internal static unsafe  int TestDocOnNewDocument(CTestMF3Doc*pDoc)
        {
            return (0 != CDocumentOnNewDocument((CDocument *) pDoc)) ? 1 : 0;
        }

        internal static unsafe  int TestDocOnOpenDocument(CTestMF3Doc*doc, sbyte*lpszPathName)
        {
            return (0 != TestDocOpenPtcDoc(doc, lpszPathName)) ? CDocumentOnOpenDocument((CDocument *) doc, lpszPathName) : 0;
        }

        internal static unsafe  void TestDocSerialize(CTestMF3Doc*aDoc, CArchive* ar)
        {
        }

        internal static unsafe  int DocIsModified(CDocument*doc)
        {
            return *(int*)((nint)doc + 72);
        }

        internal static unsafe  void DocSetModifiedFlag(CDocument*doc, int bModified)
        {
            *(int*)((nint)doc + 72) = bModified;
        }

            internal static unsafe CObject*ImgDocCreateObject()
            {
                CTestMF3ImgDoc* rv=(CTestMF3ImgDoc*) @new(0x5cu);
                CTestMF3ImgDoc* doc;
                bool constructed = false;
                try
                {
                    doc = (0 != (nint)rv) ? ImgDocConstruct(rv) : null;
                    constructed = true;
                }
                finally
                {
                    if (!constructed)
                    {
                        delete(rv);
                    }
                }
                return (CObject*) doc;
            }

            internal static unsafe CRuntimeClass*ImgDocGetBaseClass()
            {
                return CDocumentGetThisClass();
            }

            internal static unsafe  int ImgDocOnNewDocument(CTestMF3ImgDoc* pDoc)
            {
                return (0 != CDocumentOnNewDocument((CDocument *) pDoc)) ? 1 : 0;
            }

            internal static unsafe  void ImgDocSerialize(CTestMF3ImgDoc* aDoc, CArchive* ar)
            {
            }

            internal static unsafe  void TestViewOnUpdate(CTestMF3View*_, CView* pSender, int lHint, CObject*pHint)
            {
            }

            internal static unsafe  int TestViewSetKnownPages(CTestMF3View*_, void* pDoc, uint nPages, int bKnowNow)
            {
                return 0;
            }

        internal static unsafe  void ciw(CTestMF3View*_, uint pageinx)
        {
        }

        internal static unsafe uint ImgViewGetPageMask(CTestMF3ImgView* _)
        {
            return 262144;
        }

        internal static unsafe CRuntimeClass*ImgViewGetBaseClass()
        {
            return TestViewGetThisClass();
        }

        internal static unsafe void*ImgViewOpenPage(CTestMF3ImgView*_, void* pDoc, void* pLastView, viewPageR* pPg, int* rErr)
        {
            return ptcGetImgView(pDoc, pLastView, pPg, rErr, 0);
        }

        internal static unsafe  int ImgViewPageInRange(CTestMF3ImgView*_, void* pDoc, uint iPage, int* rErr)
        {
            // ptcImgPageInRange reports no error, so rErr is cleared here.
            if (0 != (nint)rErr)
            {
                *rErr = 0;
            }
            return ptcImgPageInRange(pDoc, iPage);
        }

            internal static unsafe  int ImgViewGetDocPages(CTestMF3ImgView*_, void* pDoc, docInfoR* prDocInfo, int* rErr, int bPrint)
            {
                return ptcGetDocPages(pDoc, prDocInfo, rErr, 0);
            }

            internal static unsafe uint PclViewGetPageMask(CTestMF3PclView*_)
            {
                return 131072;
            }

            internal static unsafe CRuntimeClass*PclViewGetBaseClass()
            {
                return TestViewGetThisClass();
            }

            internal static unsafe AFX_MSGMAP*PclViewGetMessageMap(CTestMF3PclView*_)
            {
                return PclViewGetThisMessageMap();
            }

            internal static unsafe  void PclViewOnPrepareDC(CTestMF3PclView*pView, CDC* pDC, CPrintInfo*pInfo)
            {
                TestViewOnPrepareDC((CTestMF3View *) pView, pDC, pInfo);
                // When both the DC field at 12 and the view flag at 636 are set, the field at 16
                // of pInfo is cleared.
                if ((0 != *(int*)((nint)pDC + 12)) && (0 != *(int*)((nint)pView + 636)))
                    *(int*)((nint)pInfo + 16) = 0;
            }

            internal static unsafe  void PclViewSetModeOff(CTestMF3PclView*pView)
            {
                *(int*)((nint)pView + 636) = 0;
                TestViewRefresh((CTestMF3View *) pView);
            }

            internal static unsafe  void PclViewSetModeOn(CTestMF3PclView*pView)
            {
                *(int*)((nint)pView + 636) = 1;
                TestViewRefresh((CTestMF3View *) pView);
            }

        internal static unsafe void*PclViewOpenPage(CTestMF3PclView*_, void* pDoc, void* pLastView, viewPageR* pPg, int* rErr)
        {
            return ptcGetView(pDoc, pLastView, pPg, rErr);
        }

        internal static unsafe  int PclViewPageInRange(CTestMF3PclView*_, void* pDoc, uint iPage, int* rErr)
        {
            return ptcPageInRange(pDoc, iPage, rErr);
        }

        internal static unsafe  int PclViewGetDocPages(CTestMF3PclView*pView, void* pDoc, docInfoR* prDocInfo, int* rErr, int bPrint)
        {
            int rc=ptcGetDocPages(pDoc, prDocInfo, rErr, bPrint);

            // TestViewRestartPrint runs only after a successful count for printing.
            if ((0!=rc) && (0 != bPrint))
            {
                TestViewRestartPrint((CTestMF3View *) pView);
            }
            return rc;
        }

        internal static unsafe  int PclViewSetKnownPages(CTestMF3PclView*_, void* pDoc, uint nPages, int bKnowNow)
        {
            return ptcSetKnownPages(pDoc, nPages, bKnowNow);
        }

        internal static unsafe  void PclViewOnActivateView(CTestMF3PclView*pView, int bActivate, CView* pActivateView, CView *pDeactiveView)
        {
            TestViewOnActivateView((CTestMF3View *) pView, bActivate, pActivateView, pDeactiveView);
        }

        internal static unsafe uint SearchViewGetPageMask(CTestMF3SrchView*_)
        {
            return 524288;
        }

        internal static unsafe CRuntimeClass*SearchViewGetBaseClass()
        {
            return TestViewGetThisClass();
        }

        internal static unsafe AFX_MSGMAP*SearchViewGetMessageMap(CTestMF3SrchView*_)
        {
            return SearchViewGetThisMessageMap();
        }

        internal static unsafe  void SearchViewOnPrepareDC(CTestMF3SrchView*pView, CDC* pDC, CPrintInfo*pInfo)
        {
            TestViewOnPrepareDC((CTestMF3View *) pView, pDC, pInfo);
            if ((0 != *(int*)((nint)pDC + 12)) && (0 != *(int*)((nint)pView + 636)))
                *(int*)((nint)pInfo + 16) = 0;
        }
}
