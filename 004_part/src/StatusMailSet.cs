internal partial class Module1
{
    /// <summary>
    /// Copies the NUL-terminated pSrc into pDst and replaces every case-insensitive match of pPatt
    /// with pRepl. nCh is the size of pDst, including its terminator. Returns 1 only when the whole
    /// source was used and every replacement fit; pDst is terminated either way. Example: nCh 8,
    /// source "abXYcd", pattern "xy" and replacement "123" give "ab123cd" (7 chars plus NUL) and 1.
    /// </summary>
    internal static unsafe int strReplaceNoCase(sbyte* pDst, int nCh, sbyte* pSrc, sbyte* pPatt, sbyte* pRepl)
    {
        sbyte* src = pSrc;
        sbyte* dst = pDst;
        int ok = 1;
        int pattLen = lstrlenA(pPatt);
        int replLen = lstrlenA(pRepl);
        // nCh counts the bytes still free in pDst; stopping at 1 keeps the last byte for the
        // terminator written after the loop.
        while (ok != 0 && *src != 0 && nCh > 1)
        {
            if (0 == _strnicmp(src, pPatt, (uint)pattLen))
            {
                // the replacement must fit in the remaining space
                if (replLen < nCh)
                {
                    ok = 1;
                }
                else
                {
                    ok = 0;
                }
                // The strict < leaves at least one byte after the replacement, so the terminator
                // from lstrcpyA stays inside the buffer. When the replacement is refused, ok
                // becomes 0 and that also ends the loop.
                if (ok != 0)
                {
                    lstrcpyA(dst, pRepl);
                    dst += replLen;
                    nCh = nCh - replLen;
                }
                // The pattern is skipped even when its replacement was refused, but the loop ends
                // right after because ok is 0.
                src += pattLen;
            }
            else
            {
                *dst = *src;
                dst++;
                src++;
                nCh = nCh - 1;
            }
        }
        *dst = 0;
        int result;
        // A source character left over means the output was cut off, so 0 is returned even if
        // every replacement fit.
        if (ok != 0 && 0 == *src)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Forwards to the ANSI DispatchMessageA and hands back its result unchanged.
    /// </summary>
    internal static unsafe int DispatchMessage(tagMSG* lpMsg)
    {
        int result = DispatchMessageA(lpMsg);
        return result;
    }

    /// <summary>
    /// Forwards to SendMessageA, with wParam and lParam passed as 32-bit values.
    /// </summary>
    internal static unsafe int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam)
    {
        int result = SendMessageA(hWnd, Msg, wParam, lParam);
        return result;
    }

    /// <summary>
    /// Enables or disables the five dialog items with these IDs together, so all of them follow the
    /// same bDestStarted value; nonzero enables them.
    /// </summary>
    internal static unsafe void EnableControls(HWND__* hDlg, short bDestStarted)
    {
        EnableWindow(GetDlgItem(hDlg, 110), bDestStarted);
        EnableWindow(GetDlgItem(hDlg, 101), bDestStarted);
        EnableWindow(GetDlgItem(hDlg, 102), bDestStarted);
        EnableWindow(GetDlgItem(hDlg, 103), bDestStarted);
        EnableWindow(GetDlgItem(hDlg, 104), bDestStarted);
    }

    /// <summary>
    /// Replaces the mask in bbb and returns the earlier value, so a caller can restore it later by
    /// passing that value back in.
    /// </summary>
    internal static int cvstatusSetMask(int newmask)
    {
        int previous = bbb;
        bbb = newmask;
        return previous;
    }

    internal static void cvstatusDstPage(int pg)
    {
        bat = pg;
    }

    internal static void cvstatusSrcPct(int pct)
    {
        bax = pct;
    }

    /// <summary>
    /// Destroys the window held in bas and nulls the field, so a second call skips DestroyWindow.
    /// The mask in bbb is reset to 0 before DoPeeks runs.
    /// </summary>
    internal static unsafe void cvstatusClose()
    {
        if (bas != null)
        {
            DestroyWindow(bas);
            bas = null;
        }
        bbb = 0;
        DoPeeks();
    }

    internal static int cvstatusAborted()
    {
        int aborted = baq;
        return aborted;
    }

    internal static unsafe int MessageBox(HWND__* hWnd, sbyte* lpText, sbyte* lpCaption, uint uType)
    {
        int result = MessageBoxA(hWnd, lpText, lpCaption, uType);
        return result;
    }

    /// <summary>
    /// Undoes the overlay setup. The engine's overlay name and DIB are cleared first. The file
    /// named by bbk is deleted only when that name is non-empty, and the global memory in bbi is
    /// released with GlobalFree. Both fields are then nulled, so a repeat call does not delete or
    /// free them again.
    /// </summary>
    internal static unsafe void quitDemoOverlay()
    {
        PclEngine.pclSetOverlayG4TiffName(0, 0);
        if (bbk != null && *bbk != 0)
        {
            _unlink(bbk);
        }
        bbk = null;
        pclSetOverlayDib(null, 0, 0);
        if (bbi != null)
        {
            GlobalFree(bbi);
            bbi = null;
        }
    }

    internal static unsafe int DeleteFile(sbyte* lpFileName)
    {
        int result = DeleteFileA(lpFileName);
        return result;
    }

    /// <summary>
    /// Opens or creates pName with CreateFileA as the bit flags direct, and returns 1 on success or
    /// 0 otherwise. Bits 256 and 512 request read and write access, bits 1 and 2 choose opening and
    /// creating, and bit 4 requests truncation. On success the handle goes to *rHndl as a 32-bit
    /// value; on failure *rHndl is left untouched. Example: flags 0x301 opens an existing file for
    /// reading and writing.
    /// </summary>
    internal static unsafe int ffutilOpen(sbyte* pName, uint flags, uint* rHndl)
    {
        void* hFile = null;
        int ret;
        uint dwDesiredAccess, dwCreationDisposition;
        // The flags are accepted only if bit 1 or 2 is set, bit 256 or 512 is set, and bit 4 comes
        // with write access 512. For example, 0x105 (read plus truncate) fails here and the file
        // is never touched.
        if (0u != (flags & 3u) && 0u != (flags & 768u) && (0u == (flags & 4u) || 0u != (flags & 512u)))
        {
            ret = 1;
        }
        else
        {
            ret = 0;
        }
        if (ret != 0)
        {
            // deal with read/write/createRW/createW flags
            uint readAccess;
            // These are the standard Win32 GENERIC_READ and GENERIC_WRITE access bits.
            if ((flags & 256u) != 0u)
            {
                readAccess = 0x80000000u;
            }
            else
            {
                readAccess = 0u;
            }
            uint writeAccess;
            if ((flags & 512u) != 0u)
            {
                writeAccess = 0x40000000u;
            }
            else
            {
                writeAccess = 0u;
            }
            dwDesiredAccess = readAccess | writeAccess;
            // Bits 1 and 2 together give CREATE_ALWAYS with bit 4, or OPEN_ALWAYS without it. Bit
            // 2 alone gives CREATE_NEW. Bit 1 alone gives TRUNCATE_EXISTING with bit 4, or
            // OPEN_EXISTING without it.
            if ((flags & 2u) != 0u)
            {
                if ((flags & 1u) != 0u)
                {
                    if ((flags & 4u) != 0u)
                    {
                        dwCreationDisposition = 2u;
                    }
                    else
                    {
                        dwCreationDisposition = 4u;
                    }
                }
                else
                {
                    dwCreationDisposition = 1u;
                }
            }
            else
            {
                if ((flags & 4u) != 0u)
                {
                    dwCreationDisposition = 5u;
                }
                else
                {
                    dwCreationDisposition = 3u;
                }
            }
            // try to open with read sharing first
            hFile = CreateFileA(pName, dwDesiredAccess, 1u, null, dwCreationDisposition, 128u, null);
            // Share mode 1 is FILE_SHARE_READ and attribute 128 is FILE_ATTRIBUTE_NORMAL. A result
            // of -1 is INVALID_HANDLE_VALUE, which is the signal for the second attempt.
            if (-1 == (nint)hFile)
            {
                // retry without sharing
                hFile = CreateFileA(pName, dwDesiredAccess, 0u, null, dwCreationDisposition, 128u, null);
            }
            if (-1 != (nint)hFile)
            {
                ret = 1;
            }
            else
            {
                ret = 0;
            }
        }
        if (ret != 0)
        {
            *rHndl = (uint)hFile;
        }
        return ret;
    }

    /// <summary>
    /// Goes through the DeleteFile wrapper, so the result is nonzero on success as DeleteFileA
    /// reports it.
    /// </summary>
    internal static unsafe int ffutilDeleteFile(sbyte* pName)
    {
        int result = DeleteFile(pName);
        return result;
    }

    /// <summary>
    /// Parses an unsigned number into *rVal, which is written in every case. Input is hex when it
    /// starts with "x", "X", "0x" or "0X", and decimal otherwise. Returns 1 only when at least one
    /// digit was read and each character was valid for the base; an empty string or "0x" alone
    /// gives 0. Overflow past 64 bits is not detected, and the high bits are lost. Example: "0x1F"
    /// reads 1, then F as 15, giving 1*16+15 = 31.
    /// </summary>
    internal static unsafe int str_to_uint64(sbyte* pStr, ulong* rVal)
    {
        int isHex = 0;
        // sets the base if there's 'x' or '0x' on the head
        if (120 == (*pStr | 32))
        {
            pStr++;
            isHex = 1;
        }
        else if (48 == *pStr && 120 == (pStr[1] | 32))
        {
            pStr += 2;
            isHex = 1;
        }
        int ok = 1;
        uint nDigits = 0u;
        uint digit = 0u;
        ulong value = 0ul;
        while (ok != 0 && *pStr != 0)
        {
            sbyte ch = *pStr;
            if (ch >= 48 && ch <= 57)
            {
                ok = 1;
            }
            else
            {
                ok = 0;
            }
            if (ok != 0)
            {
                digit = (uint)(ch - 48);
            }
            else
            {
                int isUpper = 0;
                // try A-F and a-f if hex
                if (isHex != 0)
                {
                    if (ch >= 65 && ch <= 70)
                    {
                        isUpper = 1;
                    }
                    if (isUpper != 0 || (ch >= 97 && ch <= 102))
                    {
                        ok = 1;
                    }
                }
                if (ok != 0)
                {
                    int baseChar;
                    // Uppercase and lowercase hex letters both map so that 'A' and 'a' give 10 and
                    // 'F' and 'f' give 15.
                    if (isUpper != 0)
                    {
                        baseChar = 65;
                    }
                    else
                    {
                        baseChar = 97;
                    }
                    digit = (uint)(ch - baseChar + 10);
                }
            }
            // For hex the running value shifts left by 4 bits; for decimal it is multiplied by 10.
            // The digit is added after that.
            if (isHex != 0)
            {
                value = Int64ShllMod32(value, 4u);
            }
            else
            {
                value = value * 10ul;
            }
            value = value + digit;
            nDigits = nDigits + 1u;
            pStr++;
        }
        *rVal = value;
        int result;
        if (ok != 0 && nDigits > 0u)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Stores ctx as a pointer in *rfHndl even when ctx is 0, and returns 1 only for a nonzero ctx.
    /// </summary>
    internal static unsafe int handleFromCtx(uint ctx, void** rfHndl)
    {
        *rfHndl = (void*)ctx;
        int result;
        if (0u != ctx)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Two right shifts of 16 move the value 32 bits in total, so the cast keeps the upper half.
    /// For example, 0x0000000500000007 gives 5.
    /// </summary>
    internal static uint uint64HighPart(ulong lVal)
    {
        uint high = (uint)Int64ShrlMod32(Int64ShrlMod32(lVal, 16u), 16u);
        return high;
    }

    /// <summary>
    /// Builds hiword * 2^32 + loword from two left shifts of 16. loword is added unmasked, so any
    /// bits it has above 32 add into the high half. Example: hiword 5 and loword 7 give
    /// 0x0000000500000007.
    /// </summary>
    internal static ulong uint64FromParts(ulong hiword, ulong loword)
    {
        ulong value = Int64ShllMod32(Int64ShllMod32(hiword, 16u), 16u) + loword;
        return value;
    }

    /// <summary>
    /// Clears bcm, bck and bcl without releasing anything they point to; fileasmQuit is the call
    /// that releases bcm and bck.
    /// </summary>
    internal static unsafe void fileasmInit()
    {
        bcm = null;

        bck = null;

        bcl = null;
    }

    /// <summary>
    /// Each set is destroyed with flag 1 so that its storage is freed too. Each field is then
    /// nulled, so a second call skips it.
    /// </summary>
    internal static unsafe void fileasmQuit()
    {
        if (bcm != null)
        {
            // dispose the source set with delete flag
            srcSetDestroy(bcm, 1u);
            bcm = null;
        }
        if (bck != null)
        {
            // the dst context
            dstSetDestroy(bck, 1u);
            bck = null;
        }
    }

    /// <summary>
    /// Runs srcSetDestruct on the set, then frees its memory when bit 1 of flags is set. The
    /// pointer is returned in both cases, so after flag 1 the caller must not use it again.
    /// </summary>
    internal static unsafe void* srcSetDestroy(CFaSrcSet* pSet, uint flags)
    {
        srcSetDestruct(pSet);
        if ((flags & 1u) != 0u)
        {
            delete((void*)pSet);
        }
        return (void*)pSet;
    }

    /// <summary>
    /// Same shape as srcSetDestroy, with dstSetDestruct as the cleanup step.
    /// </summary>
    internal static unsafe void* dstSetDestroy(CFaDstSet* pSet, uint flags)
    {
        dstSetDestruct(pSet);
        if ((flags & 1u) != 0u)
        {
            delete((void*)pSet);
        }
        return (void*)pSet;
    }

    /// <summary>
    /// When bcl holds a message, copies it into pszDst and returns 1; otherwise returns 0 and
    /// leaves pszDst untouched. strncpy writes at most nmax bytes and adds no terminator when the
    /// message is nmax bytes or longer.
    /// </summary>
    internal static unsafe int fileasmGetError(sbyte* pszDst, int nmax)
    {
        int hasError;
        if (bcl != null)
        {
            hasError = 1;
        }
        else
        {
            hasError = 0;
        }
        if (hasError != 0)
        {
            strncpy(pszDst, bcl, (uint)nmax);
        }
        return hasError;
    }

    internal static unsafe sbyte* strDup(sbyte* p)
    {
        sbyte* copy = (sbyte*)@new(strlen(p) + 1u);
        strcpy(copy, p);
        return copy;
    }

    /// <summary>
    /// Frees the string *pps points to, if there is one, then points *pps at a fresh strDup copy of
    /// ps.
    /// </summary>
    internal static unsafe void strAssign(sbyte** pps, sbyte* ps)
    {
        if (*pps != null)
        {
            delete((void*)*pps);
        }
        *pps = strDup(ps);
    }

    /// <summary>
    /// Frees the five pointer fields stored 4 bytes apart, from offset 8 to offset 24 of the
    /// record, and nulls each one. A second call therefore frees nothing twice. The record itself
    /// is not freed here.
    /// </summary>
    internal static unsafe void srcFileRelease(CFaSrcFile* pFile)
    {
        if (*(void**)((nint)pFile + 8) != null)
        {
            delete(*(void**)((nint)pFile + 8));
            *(void**)((nint)pFile + 8) = null;
        }
        if (*(void**)((nint)pFile + 12) != null)
        {
            delete(*(void**)((nint)pFile + 12));
            *(void**)((nint)pFile + 12) = null;
        }
        if (*(void**)((nint)pFile + 16) != null)
        {
            delete(*(void**)((nint)pFile + 16));
            *(void**)((nint)pFile + 16) = null;
        }
        if (*(void**)((nint)pFile + 20) != null)
        {
            delete(*(void**)((nint)pFile + 20));
            *(void**)((nint)pFile + 20) = null;
        }
        if (*(void**)((nint)pFile + 24) != null)
        {
            delete(*(void**)((nint)pFile + 24));
            *(void**)((nint)pFile + 24) = null;
        }
    }

    /// <summary>
    /// srcFileRelease empties the record's fields, and bit 1 of flags also frees the record itself.
    /// </summary>
    internal static unsafe void* srcFileDestroy(CFaSrcFile* pFile, uint flags)
    {
        srcFileRelease(pFile);
        if ((flags & 1u) != 0u)
        {
            delete((void*)pFile);
        }
        return (void*)pFile;
    }

    /// <summary>
    /// Copies pszSrc into a buffer of cchDest characters; the largest size accepted is 2147483647.
    /// Returns 0 for a full copy and E_INVALIDARG for a size of 0 or above that limit. Returns the
    /// insufficient-buffer code when the text had to be cut.
    /// </summary>
    internal static unsafe int
    StringCchCopyA(sbyte* pszDest, uint cchDest, sbyte* pszSrc)
    {
        int hr = stringValidateDest(pszDest, cchDest, 2147483647u);
        if (hr >= 0)
        {
            hr = stringCopyWorker(pszDest, cchDest, null, pszSrc, 2147483646u);
        }
        return hr;
    }

    /// <summary>
    /// With one-byte characters the byte count equals the character count, so this behaves exactly
    /// like StringCchCopyA.
    /// </summary>
    internal static unsafe int
    StringCbCopyA(sbyte* pszDest, uint cbDest, sbyte* pszSrc)
    {
        int hr;
        uint cchDest = cbDest;
        hr = stringValidateDest(pszDest, cchDest, 2147483647u);
        if (hr >= 0)
        {
            hr = stringCopyWorker(pszDest, cchDest, null, pszSrc, 2147483646u);
        }
        return hr;
    }

    /// <summary>
    /// Only the size is checked and pszDest is never read, so a count of 0 or an oversized count is
    /// the only cause of E_INVALIDARG.
    /// </summary>
    internal static unsafe int
    stringValidateDest(sbyte* pszDest, uint cchDest, uint cchMax)
    {
        int hr = 0;
        if (cchDest == 0u || cchDest > cchMax)
        {
            hr = unchecked((int)0x80070057); // E_INVALIDARG
        }
        return hr;
    }

    /// <summary>
    /// Copies until the destination is full, cchToCopy runs out or the source ends. With cchDest of
    /// at least 1, the result is terminated inside the buffer. Example: cchDest 4 and "hello" copy
    /// "hell", then the step back writes NUL over the last 'l', giving "hel", length 3 and the
    /// insufficient-buffer code. "hi" gives "hi", length 2 and 0.
    /// </summary>
    internal static unsafe int
    stringCopyWorker(sbyte* pszDest, uint cchDest, uint* pcchNewDestLength, sbyte* pszSrc, uint cchToCopy)
    {
        uint cchNewDestLength = 0u;
        int hr = 0;
        while (cchDest != 0u && cchToCopy != 0u && *pszSrc != 0)
        {
            *pszDest = *pszSrc;
            pszDest = pszDest + 1;
            pszSrc = pszSrc + 1;
            cchDest = cchDest - 1u;
            cchToCopy = cchToCopy - 1u;
            cchNewDestLength = cchNewDestLength + 1u;
        }
        // A count of 0 means the last copied character fills the final slot, so the terminator has
        // to replace it.
        if (cchDest == 0u)
        {
            // truncate
            pszDest = pszDest - 1;
            cchNewDestLength = cchNewDestLength - 1u;
            hr = unchecked((int)0x8007007A); // STRSAFE_E_INSUFFICIENT_BUFFER
        }
        *pszDest = 0;
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = cchNewDestLength;
        }
        return hr;
    }

    /// <summary>
    /// Formats into pszDest with _vsnprintf and allows only cchDest-1 characters, keeping one slot
    /// for the terminator. A negative return means the output did not fit: the text is cut at
    /// cchMax and the insufficient-buffer code is returned. Output of exactly cchMax characters
    /// gets no terminator from _vsnprintf, so the NUL is placed here. Example: cchDest 6 with
    /// "hello" succeeds; "hello!" is cut to "hello" with the error code.
    /// </summary>
    internal static unsafe int
    stringVPrintfWorker(sbyte* pszDest, uint cchDest, uint* pcchNewDestLength, sbyte* pszFormat, sbyte* argList)
    {
        uint cchMax;
        int written;
        uint cchNewDestLength;
        int hr = 0;
        cchNewDestLength = 0u;
        cchMax = cchDest - 1u;
        written = _vsnprintf(pszDest, cchMax, pszFormat, argList);
        if (written < 0 || (uint)written > cchMax)
        {
            pszDest = pszDest + (int)cchMax;
            *pszDest = 0;
            cchNewDestLength = cchMax;
            hr = unchecked((int)0x8007007A); // STRSAFE_E_INSUFFICIENT_BUFFER
        }
        else if (written == (int)cchMax)
        {
            pszDest = pszDest + (int)cchMax;
            *pszDest = 0;
            cchNewDestLength = cchMax;
        }
        else
        {
            cchNewDestLength = (uint)written;
        }
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = cchNewDestLength;
        }
        return hr;
    }

    /// <summary>
    /// Releases bmo and bmg if they are set and nulls each, so a second call skips them, then runs
    /// mailsetInit.
    /// </summary>
    internal static unsafe void mailsetQuit()
    {
        // release the internal data extraction
        if (bmo != null)
        {
            fndaddrIblDispose(bmo);
            bmo = null;
        }
        // release the drop-box and all mailpieces
        if (bmg != null)
        {
            mailrunDispose(bmg);
            bmg = null;
        }
        // reinit and done
        mailsetInit();
    }

    /// <summary>
    /// Reads the element's rectangle as four ints (x, y, width, height) and asks pclQueryByLoc for
    /// the text in that area. pdst is emptied first, so it holds an empty string if the query
    /// writes nothing. Near edges are truncated when divided by 10; far edges are rounded by adding
    /// 5 first. Example: 123, 47, 200, 38 give left 12, top 4, right 328/10 = 32 and bottom 90/10 =
    /// 9, a 20 by 5 query.
    /// </summary>
    internal static unsafe sbyte* queryTextAtElement(fabelemR* pfe, sbyte* pdst, int ndst)
    {
        *pdst = 0;
        int* pRect = (int*)pfe;

        int left = pRect[0] / 10;
        int top = pRect[1] / 10;

        // turn it into PCL coordinates, rounding the far edges
        int right = (pRect[0] + pRect[2] + 5) / 10;
        int bottom = (pRect[1] + pRect[3] + 5) / 10;

        pclQueryByLoc(left, top, right - left, bottom - top, pdst, ndst);
        return pdst;
    }

    /// <summary>
    /// Compares two strings and returns 1 when they are equal. Flag 1 folds only ASCII A-Z to
    /// lowercase. Flag 2 skips spaces and tabs before every character on both sides, so blanks
    /// anywhere are ignored, trailing ones included. The loop stops at the first mismatch or when
    /// either string ends; an end counts as equal only if both strings end together. Example: with
    /// flags 3, "Ab c" and "a bC" are equal.
    /// </summary>
    internal static unsafe int strCompareFlags(sbyte* pa, sbyte* pb, uint flags)
    {
        int equal;
        int bothPresent;
        do
        {
            // skip blanks if requested
            if ((flags & 2u) != 0u)
            {
                while (32 == *pa || 9 == *pa)
                {
                    pa = pa + 1;
                }
                while (32 == *pb || 9 == *pb)
                {
                    pb = pb + 1;
                }
            }
            if (*pa != 0 && *pb != 0)
            {
                bothPresent = 1;
            }
            else
            {
                bothPresent = 0;
            }
            if (bothPresent != 0)
            {
                // compare ignoring case if requested
                if ((flags & 1u) != 0u)
                {
                    int ca, cb;
                    if (*pa >= 65 && *pa <= 90)
                    {
                        ca = *pa | 32;
                    }
                    else
                    {
                        ca = *pa;
                    }
                    if (*pb >= 65 && *pb <= 90)
                    {
                        cb = *pb | 32;
                    }
                    else
                    {
                        cb = *pb;
                    }
                    if (ca == cb)
                    {
                        equal = 1;
                    }
                    else
                    {
                        equal = 0;
                    }
                }
                else
                {
                    if (*pa == *pb)
                    {
                        equal = 1;
                    }
                    else
                    {
                        equal = 0;
                    }
                }
            }
            else
            {
                if (*pa == 0 && *pb == 0)
                {
                    equal = 1;
                }
                else
                {
                    equal = 0;
                }
            }
            pa = pa + 1;
            pb = pb + 1;
        } while (equal != 0 && bothPresent != 0);
        return equal;
    }

    /// <summary>
    /// Splits pLine at spaces, tabs and commas into 12-byte records. Each record holds a pointer
    /// into pLine, a length, and a flag set when a comma follows the token directly. Tokens are not
    /// NUL-terminated and pLine is not changed, so the records stay valid only while the line does.
    /// Returns 1 if at least one token was found, and the count goes to *rnTokens when given.
    /// Example: "a, bc" gives "a" (length 1, comma 1) and "bc" (length 2, comma 0).
    /// </summary>
    internal static unsafe int tokenizeLine(tokenR* ptokens, int nmax, sbyte* pLine, int* rnTokens)
    {
        sbyte* p = pLine;
        int count = 0;
        while (*p != 0)
        {
            while (32 == *p || 9 == *p || 44 == *p)
            {
                p = p + 1;
            }
            if (*p != 0)
            {
                int len = 1;
                while (p[len] != 0 && 32 != p[len] && 9 != p[len] && 44 != p[len])
                {
                    len = len + 1;
                }
                // When full, tokensRemove is called on the array and count is stepped back one, so the
                // newest token takes the last slot.
                if (count >= nmax)
                {
                    tokensRemove(ptokens, 0, 1, nmax);
                    count = count - 1;
                }
                // token's pointer, length and trailing-comma flag
                *(sbyte**)((nint)ptokens + count * 12) = p;
                *(int*)((nint)ptokens + count * 12 + 4) = len;
                int comma;
                if (44 == p[len])
                {
                    comma = 1;
                }
                else
                {
                    comma = 0;
                }
                *(int*)((nint)ptokens + count * 12 + 8) = comma;
                count = count + 1;
                p = p + len;
            }
        }
        if (rnTokens != null)
        {
            *rnTokens = count;
        }
        int result;
        if (count > 0)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Appends at most nc characters of ps at *pp, stopping early at the end of ps, and writes a
    /// terminator. *pp moves to that terminator so the next call continues the string. An nc of 0
    /// or less just writes a NUL.
    /// </summary>
    internal static unsafe void appendChars(sbyte** pp, sbyte* ps, int nc)
    {
        sbyte* dst = *pp;
        int count = 0;
        while (count < nc && *ps != 0)
        {
            *dst = *ps;
            dst = dst + 1;
            ps = ps + 1;
            count = count + 1;
        }
        *dst = 0;
        *pp = dst;
    }

    /// <summary>
    /// Returns 1 when the first nc bytes are all '0'-'9'. It does not stop at a terminator, and an
    /// nc of 0 or less returns 1.
    /// </summary>
    internal static unsafe int isAllDigits(sbyte* p, int nc)
    {
        int allDigits = 1;
        for (int i = 0; i < nc && allDigits != 0; i++)
        {
            if (p[i] >= 48 && p[i] <= 57)
            {
                allDigits = 1;
            }
            else
            {
                allDigits = 0;
            }
        }
        return allDigits;
    }

    /// <summary>
    /// Ignores pLine and always returns 0.
    /// </summary>
    internal static unsafe int lineIgnore(sbyte* pLine)
    {
        int result = 0;
        return result;
    }

    internal static int isKeyChar(sbyte cc)
    {
        int result;
        // cc is a letter, a digit, '_' or '-'
        if ((cc >= 97 && cc <= 122) || (cc >= 65 && cc <= 90) || (cc >= 48 && cc <= 57) || cc == 95 || cc == 45)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Parses one key=value pair at *pp and returns 1 on success. On success it writes NULs into
    /// the buffer to end the key and value, points *rpkey and *rpvalue at them, and moves *pp past
    /// the pair, a following comma and any blanks. Repeated calls can therefore walk a
    /// comma-separated list. On failure nothing is written and *pp is unchanged. Example: `name =
    /// "a,b", x=1` gives "name" and "a,b", then "x" and "1".
    /// </summary>
    internal static unsafe int
    parseKeyValue(sbyte** pp, sbyte** rpkey, sbyte** rpvalue)
    {
        sbyte* p = *pp;
        while (32 == *p || 9 == *p)
        {
            p = p + 1;
        }
        sbyte* key = p;
        int keyLen = 0;
        while (isKeyChar(*p) != 0)
        {
            keyLen = keyLen + 1;
            p = p + 1;
        }
        int ok;
        if (keyLen > 0)
        {
            ok = 1;
        }
        else
        {
            ok = 0;
        }
        if (ok != 0)
        {
            sbyte* keyEnd = p;
            while (32 == *p || 9 == *p)
            {
                p = p + 1;
            }
            // if the character is '='
            if (61 == *p)
            {
                ok = 1;
            }
            else
            {
                ok = 0;
            }
            if (ok != 0)
            {
                p = p + 1;
                while (32 == *p || 9 == *p)
                {
                    p = p + 1;
                }
                int quoted;
                if (34 == *p)
                {
                    quoted = 1;
                }
                else
                {
                    quoted = 0;
                }
                if (quoted != 0)
                {
                    p = p + 1;
                }
                sbyte* value = p;
                // a quoted value ends at the closing quote, a plain one at the next comma
                while (*p != 0)
                {
                    bool inValue;
                    if (quoted != 0)
                    {
                        inValue = 34 != *p;
                    }
                    else
                    {
                        inValue = 44 != *p;
                    }
                    if (!inValue)
                    {
                        break;
                    }
                    p = p + 1;
                }
                // An unquoted value keeps any blanks before its comma, since only the comma or the
                // end of the string stops it.
                sbyte* valueEnd = p;
                // A quoted value must end with its closing quote; if there is none, the whole call
                // fails.
                if (quoted != 0)
                {
                    if (34 == *p)
                    {
                        ok = 1;
                    }
                    else
                    {
                        ok = 0;
                    }
                    if (ok != 0)
                    {
                        p = p + 1;
                        while (32 == *p || 9 == *p)
                        {
                            p = p + 1;
                        }
                    }
                }
                // The terminators are written only now because the character at keyEnd is a blank
                // or the '='. Zeroing it earlier would have stopped the scan before the '=' and
                // the value were found.
                if (ok != 0)
                {
                    if (44 == *p)
                    {
                        p = p + 1;
                        while (32 == *p || 9 == *p)
                        {
                            p = p + 1;
                        }
                    }
                    *rpkey = key;
                    *keyEnd = 0;
                    *rpvalue = value;
                    *valueEnd = 0;
                    *pp = p;
                }
            }
        }
        return ok;
    }

    /// <summary>
    /// Copies up to 128 bytes of pValue into the field at offset 488 of pR and returns 1 when the
    /// copied text is non-empty. strncpy adds no terminator when pValue is 128 bytes or longer.
    /// </summary>
    internal static unsafe int fabRetSetValue(sbyte* pValue, fabRetR* pR)
    {
        strncpy((sbyte*)((nint)pR + 488), pValue, 128u);
        int result;
        if (0 != *(sbyte*)((nint)pR + 488))
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Frees pSet with free and returns 1, or returns 0 for a null pointer. After a result of 1 the
    /// caller must not use pSet.
    /// </summary>
    internal static unsafe int fndaddrIblDispose(fabSetR* pSet)
    {
        int disposed;
        if (pSet != null)
        {
            disposed = 1;
        }
        else
        {
            disposed = 0;
        }
        if (disposed != 0)
        {
            free((void*)pSet);
        }
        return disposed;
    }

    /// <summary>
    /// Stores einx in blw and always returns 0.
    /// </summary>
    internal static int setErrorIndex(int einx)
    {
        blw = einx;
        int result = 0;
        return result;
    }

    /// <summary>
    /// Writes back whatever the context marks dirty and returns 0 if any fwrite wrote nothing. The
    /// FILE pointer sits at offset 0, and the 360-byte header copy at offset 4 goes to file offset
    /// 0. The data block pointed to at offset 364 goes right after it, at file offset 360. Its size
    /// is the count at offset 36, which lies inside the header, times 8 bytes. Offsets 376 and 380
    /// are the dirty flags for the header and data.
    /// </summary>
    internal static unsafe int fasFlush(fasCtxR* pC)
    {
        // return code
        int ok = 1;

        // if dirty, write back header
        if (*(int*)((nint)pC + 376) != 0)
        {
            // move to beginning of file
            fseek(*(_iobuf**)pC, 0, 0);
            if (fwrite((void*)((nint)pC + 4), 360u, 1u, *(_iobuf**)pC) == 0u)
            {
                ok = 0;
            }
            *(int*)((nint)pC + 376) = 0;
        }

        // if dirty, write back data block
        if (*(int*)((nint)pC + 380) != 0)
        {
            // seek to data block start
            fseek(*(_iobuf**)pC, 360, 0);
            if (fwrite(*(void**)((nint)pC + 364), (uint)(*(int*)((nint)pC + 36) * 8), 1u, *(_iobuf**)pC) == 0u)
            {
                ok = 0;
            }
            *(int*)((nint)pC + 380) = 0;
        }
        return ok;
    }

    /// <summary>
    /// Flushes, closes the file and frees the buffers at offsets 364 and 368. It then zeroes all
    /// 396 bytes, which also clears the value at offset 4 that fasFromSum checks, and frees the
    /// context. The result is the one from fasFlush.
    /// </summary>
    internal static unsafe int fasClose(fasCtxR* pC)
    {
        int result = fasFlush(pC);
        fclose(*(_iobuf**)pC);
        // now free any allocated buffers
        if (null != *(void**)((nint)pC + 364))
        {
            free(*(void**)((nint)pC + 364));
        }
        if (null != *(void**)((nint)pC + 368))
        {
            free(*(void**)((nint)pC + 368));
        }
        memset((void*)pC, 0, 396u);
        free((void*)pC);
        return result;
    }

    /// <summary>
    /// Takes the context pointer at offset 8 of the summary and accepts it only when it is non-null
    /// and the int at its offset 4 equals 201376238. *rpC is written only on success, so callers
    /// must test the result before using it.
    /// </summary>
    internal static unsafe int fasFromSum(fndaddrSumR* pCtx, fasCtxR** rpC)
    {
        fasCtxR* pC = null;
        int ok = 0;
        if (pCtx != null)
        {
            pC = *(fasCtxR**)((nint)pCtx + 8);
            if (pC != null && 201376238 == *(int*)((nint)pC + 4))
            {
                ok = 1;
            }
        }
        if (ok != 0)
        {
            *rpC = pC;
        }
        return ok;
    }

    /// <summary>
    /// Returns 1 for the seven statuses listed and 0 for every other value, including AMIAS_OK,
    /// AMIAS_NOMATCH and AMIAS_ADDRESSCHANGE.
    /// </summary>
    internal static int addr_status_is_exception(eMailItemStatus status)
    {
        int isException = 0;
        switch (status)
        {
        case eMailItemStatus.AMIAS_NOMATCHPOLITICALLY:
        case eMailItemStatus.AMIAS_NOTUNIQUEDROPLOC:
        case eMailItemStatus.AMIAS_NOMATCHEXCEPTNOTHANDLED:
        case eMailItemStatus.AMIAS_NOTFOUNDINDEX:
        case eMailItemStatus.AMIAS_HEURISTICSMATCH:
        case eMailItemStatus.AMIAS_NOTUNIQUEVANITYADDR:
        case eMailItemStatus.AMIAS_NOTUNIQUESECUAPT:
            isException = 1;
            break;
        }
        return isException;
    }

    /// <summary>
    /// Maps flag bits to one status, tested in a fixed order: bit 4 first, then 128, 256, 64 and
    /// 32. With none of them set the status is AMIAS_OK. Under bit 4, bit 8 selects between
    /// AMIAS_NOMATCH and the cases that depend on bit 16. Example: 4|8 gives
    /// AMIAS_NOMATCHEXCEPTNOTHANDLED, 4|8|16 gives AMIAS_ADDRESSCHANGE and 128|64 gives
    /// AMIAS_NOTUNIQUEVANITYADDR.
    /// </summary>
    internal static int addr_flags_to_status(uint fbs_flags, int bOkOutsideUSA)
    {
        eMailItemStatus status = eMailItemStatus.AMIAS_OK;

        if ((fbs_flags & 4u) != 0u)
        {
            if ((fbs_flags & 8u) != 0u)
            {
                if ((fbs_flags & 16u) != 0u)
                {
                    status = eMailItemStatus.AMIAS_ADDRESSCHANGE;
                }
                else
                {
                    status = eMailItemStatus.AMIAS_NOMATCHEXCEPTNOTHANDLED;
                }
            }
            else
            {
                status = eMailItemStatus.AMIAS_NOMATCH;
            }
        }
        else if ((fbs_flags & 128u) != 0u)
        {
            status = eMailItemStatus.AMIAS_NOTUNIQUEVANITYADDR;
        }
        else if ((fbs_flags & 256u) != 0u)
        {
            status = eMailItemStatus.AMIAS_NOTUNIQUESECUAPT;
        }
        else if ((fbs_flags & 64u) != 0u)
        {
            status = eMailItemStatus.AMIAS_HEURISTICSMATCH;
        }
        else if ((fbs_flags & 32u) != 0u)
        {
            status = eMailItemStatus.AMIAS_NOTFOUNDINDEX;
        }

        int result = (int)status;
        return result;
    }

    /// <summary>
    /// Copies psrc without its leading and trailing spaces and tabs; blanks inside are kept. len
    /// ends one past the last non-blank, so "  ab c \t" copies "ab c" and an all-blank source gives
    /// an empty string. pdst needs room for the trimmed text plus the NUL.
    /// </summary>
    internal static unsafe void trimCopy(sbyte* pdst, sbyte* psrc)
    {
        while (32 == *psrc || 9 == *psrc)
        {
            psrc = psrc + 1;
        }
        int len = 0;
        for (int i = 0; psrc[i] != 0; i++)
        {
            if (32 != psrc[i] && 9 != psrc[i])
            {
                len = i + 1;
            }
        }
        for (int i = 0; i < len; i++)
        {
            pdst[i] = psrc[i];
        }
        pdst[len] = 0;
    }

    /// <summary>
    /// Returns 1 for an empty string or one made only of spaces and tabs, and 0 as soon as another
    /// character appears.
    /// </summary>
    internal static unsafe int isBlankLine(sbyte* p)
    {
        int blank = 1;
        while (blank != 0 && *p != 0)
        {
            if (32 != *p && 9 != *p)
            {
                blank = 0;
            }
            else
            {
                blank = 1;
            }
            p = p + 1;
        }
        return blank;
    }

    /// <summary>
    /// Stores the level at offset 56, which mailsetPrepSingle later copies into bmn, and always
    /// returns 1.
    /// </summary>
    internal static unsafe int mailsetSetLogging(mailPclTptR* pM, int loglevel)
    {
        *(int*)((nint)pM + 56) = loglevel;
        int result = 1;
        return result;
    }

    /// <summary>
    /// Closes the summary at offset 20 only when the flag at offset 16 says it is open, and frees
    /// the block at offset 92. It then zeroes the whole 1484-byte context, which also sets the
    /// state at offset 0 to 0. Returns 1.
    /// </summary>
    internal static unsafe int mailsetDispose(mailPclTptR* pM)
    {
        if (*(int*)((nint)pM + 16) != 0)
        {
            fndaddrSumClose((fndaddrSumR*)((nint)pM + 20));
            *(int*)((nint)pM + 16) = 0;
        }
        if (null != *(void**)((nint)pM + 92))
        {
            delete(*(void**)((nint)pM + 92));
            *(void**)((nint)pM + 92) = null;
        }
        memset((void*)pM, 0, 1484u);
        int result = 1;
        return result;
    }

    /// <summary>
    /// Writes ecode to *rErr when rErr is not null, and always returns 0.
    /// </summary>
    internal static unsafe int setError(int* rErr, int ecode)
    {
        if (rErr != null)
        {
            *rErr = ecode;
        }
        int result = 0;
        return result;
    }

    /// <summary>
    /// Touches only the open-summary flag at offset 16, the summary itself and the state at offset
    /// 0; the rest of the context keeps its values.
    /// </summary>
    internal static unsafe void mailsetReset(mailPclTptR* pM)
    {

        // invalidate transit code if any and release transit code,
        // if any
        if (*(int*)((nint)pM + 16) != 0)
        {
            *(int*)((nint)pM + 16) = 0;
            fndaddrSumClose((fndaddrSumR*)((nint)pM + 20));
        }

        // reset progress to idle
        *(int*)pM = 0;
    }

    /// <summary>
    /// Prepares the context for a single mailpiece of nPages pages. It resets the context and
    /// evaluates the address at offset 52 of bmo when bmo is set. It also zeroes bmp, blu, bmx,
    /// bmf, bls and bmm, and points bmj at this context's summary. The summary file named at offset
    /// 900 is then opened, given one record and an end record with nPages, and closed; the
    /// &amp;&amp; chain stops at the first step that fails. The state at offset 0 ends as 1.
    /// </summary>
    internal static unsafe int mailsetPrepSingle(mailPclTptR* pM, int nPages)
    {
        // reset context
        mailsetReset(pM);

        // set mailpiece for address lookup if defined
        fabRetR* pRet;
        if (bmo != null)
        {
            pRet = (fabRetR*)((nint)bmo + 52);
        }
        else
        {
            pRet = null;
        }

        if (pRet != null)
        {
            fndaddrEvalAddress(pRet);
        }
        bmp = 0;
        blu = 0;
        bmx = 0;
        bmf = 0;
        bmn = *(int*)((nint)pM + 56);
        bmj = (fndaddrSumR*)((nint)pM + 20);
        bls = 0u;
        bmm = 0u;

        // attempt to open the transit code summary file and write the first record
        int written;
        if (fndaddrSumOpen((sbyte*)((nint)pM + 900), 1, (fndaddrSumR*)((nint)pM + 20)) != 0 && fndaddrSumWriteAdd(bmj, pRet, 1u) != 0 && fndaddrSumWriteEnd((fndaddrSumR*)((nint)pM + 20), (uint)nPages) != 0 && fndaddrSumClose((fndaddrSumR*)((nint)pM + 20)) != 0)
        {
            written = 1;
        }
        else
        {
            written = 0;
        }

        *(int*)((nint)pM + 4) = 0;
        *(int*)((nint)pM + 12) = 1;
        *(int*)((nint)pM + 16) = 1;
        *(int*)((nint)pM + 72) = nPages;
        *(int*)((nint)pM + 76) = 0;
        *(int*)((nint)pM + 80) = 1;

        // mail set is completely defined
        *(int*)pM = 1;

        int result = 1;
        return result;
    }

    /// <summary>
    /// Returns 1 only when the state at offset 0 is 2. mailsetReset sets it to 0 and
    /// mailsetPrepSingle sets it to 1, so neither one makes the context ready on its own.
    /// </summary>
    internal static unsafe int mailsetReadyMail(mailPclTptR* pM)
    {
        int ready;
        if (2 == *(int*)pM)
        {
            ready = 1;
        }
        else
        {
            ready = 0;
        }
        return ready;
    }

    internal static int isEmailChar(sbyte cc)
    {
        int result;
        // cc is a letter, a digit, '-', '_', '+' or '.'
        if ((cc >= 97 && cc <= 122) || (cc >= 65 && cc <= 90) || (cc >= 48 && cc <= 57) || cc == 45 || cc == 95 || cc == 43 || cc == 46)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    internal static unsafe int extractEmail(sbyte* pDst, int nDst, sbyte* pSrc)
    {
        sbyte* entry = pSrc;
        int found = 0;
        while (*entry != 0 && found == 0)
        {
            // Only one comma is skipped here. An empty entry between two commas fails the check,
            // and the next pass skips the following comma.
            if (44 == *entry)
            {
                entry = entry + 1;
            }
            sbyte* p = entry;
            int localLen = 0;
            int domainLen = 0;
            int topLen = 0;
            int part = 0;
            int valid = 1;
            // check the entry: local part '@' domain '.' top level
            for (; *p != 0 && *p != 44; p++)
            {
                if (valid != 0 && *p != 32 && *p != 9)
                {
                    switch (part)
                    {
                    case 0:
                        if (64 == *p)
                        {
                            part = part + 1;
                        }
                        else
                        {
                            valid = isEmailChar(*p);
                            if (valid != 0)
                            {
                                localLen = localLen + 1;
                            }
                        }
                        break;
                    case 1:
                        if (46 == *p)
                        {
                            part = part + 1;
                        }
                        else
                        {
                            valid = isEmailChar(*p);
                            if (valid != 0)
                            {
                                domainLen = domainLen + 1;
                            }
                        }
                        break;
                    case 2:
                        valid = isEmailChar(*p);
                        if (valid != 0)
                        {
                            topLen = topLen + 1;
                        }
                        break;
                    }
                }
            }
            if (valid != 0 && localLen > 0 && domainLen > 0 && topLen > 0)
            {
                found = 1;
            }
            else
            {
                found = 0;
            }
            if (found != 0)
            {
                // copy the entry without blanks
                sbyte* dst = pDst;
                // One byte is held back for the terminator. If the entry does not fit, found drops
                // to 0 and the search resumes from the character where copying stopped.
                int room = nDst - 1;
                for (p = entry; found != 0 && *p != 0 && *p != 44; p++)
                {
                    if (*p != 32 && *p != 9)
                    {
                        if (room > 0)
                        {
                            found = 1;
                        }
                        else
                        {
                            found = 0;
                        }
                        if (found != 0)
                        {
                            *dst = *p;
                            dst = dst + 1;
                            room = room - 1;
                        }
                    }
                }
                if (found != 0)
                {
                    *dst = 0;
                }
            }
            entry = p;
        }
        return found;
    }

    /// <summary>
    /// Reads the mode as the int at offset 48 of bmo, or returns ADOC_UNKNOWN_MODE when bmo is
    /// null.
    /// </summary>
    internal static unsafe eP2ADocMode getDocMode()
    {
        eP2ADocMode mode;
        if (bmo != null)
        {
            mode = (eP2ADocMode)(*(int*)((nint)bmo + 48));
        }
        else
        {
            mode = eP2ADocMode.ADOC_UNKNOWN_MODE;
        }
        return mode;
    }

}
