internal partial class Module1 {
    /// <summary>
    /// Returns 1 only when the string is one or more ASCII digits followed directly by the
    /// terminating zero. For example, "123" gives 1, while "12a" and "" give 0.
    /// </summary>
    internal static unsafe int IsDigitString(sbyte* p) {
        int count = 0;
        while ('0' <= *p && '9' >= *p) {
            p = (sbyte*)((nint)p + 1);
            count = count + 1;
        }
        int flag;
        if (count > 0 && 0 == *p) {
            flag = 1;
        } else {
            flag = 0;
        }
        int result = flag;
        return result;
    }
    /// <summary>
    /// Appends one 16-byte item to the set, growing the array first when used has reached nall.
    /// Returns 1 on success. Returns 0 when the larger array can't be allocated, and then the set
    /// is left as it was.
    /// </summary>
    internal static unsafe int mailrunAdd(mailrun_setR* pMSet, int inxInDoc, int iPageStart, int nPages) {
        int hasRoom;
        if ((pMSet->used) < (pMSet->nall)) {
            hasRoom = 1;
        } else {
            hasRoom = 0;
        }
        mailrun_itemR* item;
        int ok = hasRoom;
        int newCount, count;
        if (ok == 0) {
            // Grows by a fixed 1024 slots rather than doubling. For example, a full set of 1024
            // grows to 2048.
            newCount = (pMSet->nall) + 1024;
            count = newCount;
            int size;
            // 268435455 is the largest count whose 16-byte total still fits in an int. Above it
            // the requested size becomes -1.
            if ((uint)count <= 268435455u) {
                size = count * 16;
            } else {
                size = -1;
            }
            item = (mailrun_itemR*)@new((uint)size);
            int allocated;
            if (!(0 == (nint)item)) {
                allocated = 1;
            } else {
                allocated = 0;
            }
            ok = allocated;
            if (ok != 0) {
                // The whole new block is zeroed before only the used items are copied in, so the
                // slots beyond used start cleared.
                memset((void*)item, 0, (uint)(newCount * 16));
                memcpy((void*)item, pMSet->setp, (uint)((pMSet->used) * 16));
                // The old array is released only after its contents have been copied into the new
                // one.
                delete(pMSet->setp);
                pMSet->setp = item;
                pMSet->nall = newCount;
            }
        }
        if (ok != 0) {
            item = (pMSet->setp) + (pMSet->used);
            memset((void*)item, 0, 16u);
            item->docinx = inxInDoc;
            item->firstp = iPageStart;
            // lastp is the start plus the count, so a run starting at page 4 with 3 pages stores
            // firstp 4 and lastp 7.
            item->lastp = iPageStart + nPages;
            pMSet->used = (pMSet->used) + 1;
        }
        int result = ok;
        return result;
    }
    /// <summary>
    /// A null set is ignored. Otherwise the set pointer itself is handed, cast, to fndaddrSumClose.
    /// Then its item array and finally the set block are released, in that order.
    /// </summary>
    internal static unsafe void mailrunDispose(mailrun_setR* pMSet) {
        if (!(0 == (nint)pMSet)) {
            fndaddrSumClose((fndaddrSumR*)pMSet);
            if (null != pMSet->setp) {
                delete(pMSet->setp);
                pMSet->setp = null;
            }
            delete((void*)pMSet);
        }
    }
    /// <summary>
    /// Passes the request straight to print2allGetPdfDir and returns its result unchanged.
    /// </summary>
    internal static unsafe int mailrunGetOutDir(sbyte* pDst, int nCbDst) {
        int result = print2allGetPdfDir(pDst, nCbDst);
        return result;
    }
    internal static unsafe sbyte* GetSourceFilename(int inx, sbyte* pDst, int nCbDst) {
        sbyte* result = print2allGetFilenameFromIndex(inx, pDst, nCbDst);
        return result;
    }
    /// <summary>
    /// Posts into a 16-slot ring under the critical section stored at the start of the queue. A
    /// queue whose uses count is 0 is left untouched.
    /// </summary>
    internal static unsafe void QueuePostMessage(msgQR* pQ, eMailCbMgs msgType, uint arg1, int arg2, int bArg2IsStr) {
        if (pQ->uses != 0) {
            EnterCriticalSection((_RTL_CRITICAL_SECTION*)pQ);
            msgInQR* msg = pQ->q + pQ->inp;
            msg->code = (int)msgType;
            msg->arg1 = (int)arg1;
            msg->arg2 = arg2;
            msg->arg2IsStr = bArg2IsStr;
            // A nonzero arg2 flagged as a string is read as a pointer to text. Up to 256 bytes of
            // it are copied into the slot, so the message owns its own copy.
            if (bArg2IsStr != 0 && 0 != arg2) {
                StringCbCopyA(msg->szvalue, 256u, (sbyte*)arg2);
            }
            // The write index wraps at 16. It advances only when it wouldn't meet the read index,
            // so at most 15 messages wait at once. When the ring is full, the slot at inp is
            // written but not published, and the next post overwrites it. For example, inp 2 with
            // outp 3 stays at 2.
            uint next = (uint)(pQ->inp + 1) % 16u;
            if ((int)next != pQ->outp) {
                pQ->inp = (int)next;
            }
            LeaveCriticalSection((_RTL_CRITICAL_SECTION*)pQ);
        }
    }
    /// <summary>
    /// Finds the text between leading and trailing blanks (spaces or tabs) and reports whether it
    /// contains a comma. Returns 1 when any non-blank character exists. The outputs are written
    /// only in that case, and each null output pointer is skipped.
    /// </summary>
    internal static unsafe int GetTrimmedText(sbyte* pSrc, sbyte** ppSrc, int* rpLn, int* rbHasComma) {
        sbyte* start = pSrc;
        while ('\x0020' == *start || '\t' == *start) {
            start = (sbyte*)((nint)start + 1);
        }
        int len;
        sbyte ch;
        int pos;
        int commas = 0;
        len = commas;
        pos = len;
        while (true) {
            ch = *(sbyte*)((nint)start + pos);
            if (ch == 0) {
                break;
            }
            if ('\x0020' != ch && '\t' != ch) {
                // len always ends one past the last non-blank character seen, so trailing blanks
                // are excluded. For example, "  a, b  " yields start at 'a', a length of 4 and
                // hasComma 1.
                len = pos + 1;
                if (',' == ch) {
                    commas = commas + 1;
                }
            }
            pos = pos + 1;
        }
        int hasComma;
        if (len != 0) {
            if (!(0 == (nint)ppSrc)) {
                *ppSrc = start;
            }
            if (!(0 == (nint)rpLn)) {
                *rpLn = len;
            }
            if (!(0 == (nint)rbHasComma)) {
                if (commas > 0) {
                    hasComma = 1;
                } else {
                    hasComma = 0;
                }
                *rbHasComma = hasComma;
            }
        }
        int flag;
        if (len > 0) {
            flag = 1;
        } else {
            flag = 0;
        }
        int result = flag;
        return result;
    }
    /// <summary>
    /// Copies nSrc bytes and then writes a terminating zero at pDst[nSrc], so nSrc+1 bytes are
    /// written. Returns 0 and writes nothing when nSrc exceeds nDst.
    /// </summary>
    internal static unsafe int CopyChars(sbyte* pDst, int nDst, sbyte* pSrc, int nSrc) {
        int fits;
        if (nSrc <= nDst) {
            fits = 1;
        } else {
            fits = 0;
        }
        int ok = fits;
        if (ok != 0) {
            while (true) {
                int left = nSrc;
                nSrc = nSrc - 1;
                if (left == 0) {
                    break;
                }
                *pDst = *pSrc;
                pDst = (sbyte*)((nint)pDst + 1);
                pSrc = (sbyte*)((nint)pSrc + 1);
            }
            *pDst = 0;
        }
        int result = ok;
        return result;
    }
    /// <summary>
    /// Records errcode through rerr, closes the file and frees the buffer, skipping each null
    /// argument. It always returns 0, so a caller can return its result directly as a failure.
    /// </summary>
    internal static unsafe int FailAndRelease(int errcode, int* rerr, _iobuf* f, byte* pb) {
        if (rerr != null) {
            *rerr = errcode;
        }
        if (f != null) {
            fclose(f);
        }
        if (pb != null) {
            free((void*)pb);
        }
        int result = 0;
        return result;
    }
    /// <summary>
    /// Compares len bytes and stops at the first difference. A len of 0 or less counts as equal and
    /// returns 1.
    /// </summary>
    internal static unsafe int BytesEqual(byte* pa, byte* pb, int len) {
        int i = 0;
        while (i < len && *pa == *pb) {
            i = i + 1;
            pa = (byte*)((nint)pa + 1);
            pb = (byte*)((nint)pb + 1);
        }
        int equal;
        if (i >= len) {
            equal = 1;
        } else {
            equal = 0;
        }
        int result = equal;
        return result;
    }
    /// <summary>
    /// Resets the form manager's globals. maxfxns is kept in boe and maxforms in bnz. The form
    /// count bob and function count bof start at 0, and both arrays start null, so formmgrQuit is
    /// harmless right after this.
    /// </summary>
    internal static unsafe void formmgrInit(int maxfxns, int maxforms) {
        boa = 1;
        boe = maxfxns;
        bnz = maxforms;
        bof = 0;
        bob = 0;
        boc = null;
        bod = null;
    }
    /// <summary>
    /// Each of the first bob forms has its fxnsp block freed before the bod array holding those
    /// forms is freed. Reversing that order would read freed memory. The counts are reset so the
    /// getters report 0 afterwards.
    /// </summary>
    internal static unsafe void formmgrQuit() {
        if (boc != null) {
            free((void*)boc);
        }
        boc = null;
        if (bod != null) {
            int i = 0;
            while (i < bob) {
                free((bod + i)->fxnsp);
                i = i + 1;
            }
            free((void*)bod);
        }
        bod = null;
        bof = 0;
        bob = 0;
    }
    internal static int formmgrGetNForms() {
        int result = bob;
        return result;
    }
    internal static int formmgrGetNFxns() {
        int result = bof;
        return result;
    }
    /// <summary>
    /// Looks up the line range of one function section of one form. On success it returns 1 and
    /// sets the start pointer and line count. It returns 0 and leaves the outputs untouched when an
    /// index is at or above the current counts, or when the section has no start line or no lines.
    /// </summary>
    internal static unsafe int formmgrGetFormSection(int forminx, int fxninx, plineR** rpplines, int* rnlines) {
        strtlenR* fxn;
        int result;
        if (forminx >= bob || fxninx >= bof) {
            result = 0;
        } else {
            formR* form = bod + forminx;
            fxn = form->fxnsp + fxninx;
            if (fxn->iline < 0 || fxn->nlines <= 0) {
                result = 0;
            } else {
                *rpplines = form->linesp + fxn->iline;
                *rnlines = fxn->nlines;
                result = 1;
            }
        }
        return result;
    }
    /// <summary>
    /// Uses ftell while it reports a non-negative position. Otherwise it takes the descriptor's
    /// 64-bit position and subtracts the _cnt bytes still buffered in the stream. The result is
    /// cast to uint, so only the low 32 bits are returned.
    /// </summary>
    internal static unsafe uint ftelli64(_iobuf* f) {
        long pos64;
        uint pos;
        int pos32 = ftell(f);
        if (pos32 >= 0) {
            pos = (uint)pos32;
        } else {
            pos64 = _telli64(_fileno(f));
            pos64 = pos64 - f->_cnt;
            pos = (uint)pos64;
        }
        uint result = pos;
        return result;
    }
    /// <summary>
    /// Chooses between plain fseek and a descriptor-level 64-bit seek. Returns 0, or 1 only when a
    /// descriptor-level absolute seek lands somewhere other than the requested offset; fseek
    /// results aren't checked.
    /// </summary>
    internal static unsafe int fseeki64(_iobuf* f, uint os, int whence) {
        int failed;
        long offset;
        uint cur;
        int result = 0;
        int ret;
        // Seeks from the end, and small backward relative moves between -1023 and -1, go straight
        // to fseek.
        if (2 == whence || 1 == whence && (int)os < 0 && (int)os > -1024) {
            fseek(f, (int)os, whence);
        } else {
            cur = ftelli64(f);
            // When the offset and the current position are both below 2^31, and the seek is
            // absolute or the relative target stays non-negative, fseek handles it. For example,
            // whence 0 with os 100 takes this route. An absolute os of 3000000000 goes to
            // _lseeki64 instead.
            if (os < 2147483648u && cur < 2147483648u && (0 == whence || (int)(os + cur) >= 0)) {
                fseek(f, (int)os, whence);
            } else {
                offset = os;
                // Flushing before and after the descriptor move writes buffered data at the old
                // position and leaves the stream with no stale buffer once the descriptor has
                // moved.
                fflush(f);
                long newPos = _lseeki64(_fileno(f), offset, whence);
                fflush(f);
                if (0 == whence && offset != newPos) {
                    failed = 1;
                } else {
                    failed = 0;
                }
                result = failed;
            }
        }
        ret = result;
        return ret;
    }
    /// <summary>
    /// Always seeks through the descriptor with the full 64-bit offset, flushing the stream on both
    /// sides. Returns 1 only when an absolute seek ends anywhere other than os.
    /// </summary>
    internal static unsafe int fseeku64(_iobuf* f, long os, int whence) {
        fflush(f);
        int failed, ret, result;
        long newPos = _lseeki64(_fileno(f), os, whence);
        fflush(f);
        if (0 == whence && os != newPos) {
            failed = 1;
        } else {
            failed = 0;
        }
        result = failed;
        ret = result;
        return ret;
    }
    /// <summary>
    /// After flushing, reads the descriptor position by seeking 0 bytes from the current position
    /// (whence 1).
    /// </summary>
    internal static unsafe long ftellu64(_iobuf* f) {
        fflush(f);
        long result;
        long pos = _lseeki64(_fileno(f), 0L, 1);
        fflush(f);
        result = pos;
        return result;
    }
    /// <summary>
    /// Same as iblrwOpenReadEx with its extra argument set to 0.
    /// </summary>
    internal static unsafe int iblrwOpenRead(sbyte* pszName) {
        int result = iblrwOpenReadEx(pszName, 0);
        return result;
    }
    /// <summary>
    /// Forwards to iblrwReadNextEx with its three extra arguments set to 0.
    /// </summary>
    internal static unsafe int iblrwReadNext(sbyte* pName, int nameSize, int* rX, int* rY, int* rW, int* rH, int* rType, int* rErrLine) {
        int result = iblrwReadNextEx(pName, nameSize, rX, rY, rW, rH, rType, rErrLine, 0, 0, 0);
        return result;
    }
    /// <summary>
    /// Works only while bqm is open and bqo is nonzero. It seeks bqm back to offset bqn and resets
    /// the line counter bqi, which ReadTrimmedLine increments, to bqh. Then it reads the first key
    /// from there.
    /// </summary>
    internal static unsafe int iblrwReadFirstKey(sbyte* pDstName, int nDstName, sbyte* pDstValue, int nDstValue) {
        int ok, ready;
        if (!(0 == (nint)bqm) && 0 != bqo) {
            ready = 1;
        } else {
            ready = 0;
        }
        ok = ready;
        if (ok != 0) {
            fseek(bqm, bqn, 0);
            bqi = bqh;
            ok = iblrwReadNextKey(pDstName, nDstName, pDstValue, nDstValue);
        }
        int result = ok;
        return result;
    }
    /// <summary>
    /// Forwards to iblrwWriteNextEx with its two extra arguments set to 0.
    /// </summary>
    internal static unsafe int iblrwWriteNext(sbyte* pName, int x, int y, int w, int h, int type) {
        int result = iblrwWriteNextEx(pName, x, y, w, h, type, 0, 0);
        return result;
    }
    /// <summary>
    /// Closes both streams and nulls each one, so a second call does nothing.
    /// </summary>
    internal static unsafe void iblrwClose() {
        if (bqm != null) {
            fclose(bqm);
            bqm = null;
        }
        if (bqk != null) {
            fclose(bqk);
            bqk = null;
        }
    }
    /// <summary>
    /// Composites one channel over a white background: alpha*channel/255 plus the white share
    /// 255-alpha. For example, alpha 128 over channel 0 gives 127, alpha 255 returns the channel
    /// itself, and alpha 0 gives 255. The clamp covers inputs larger than a byte.
    /// </summary>
    internal static uint BlendOverWhite(uint alpha, uint channel) {
        uint value = alpha * channel / 255u + (255u - alpha);
        int clamped;
        if (value > 255u) {
            clamped = 255;
        } else {
            clamped = (int)value;
        }
        uint result = (uint)clamped;
        return result;
    }
    /// <summary>
    /// Converts 0xAARRGGBB into 0x00BBGGRR, with red in the low byte and each channel blended over
    /// white by the alpha byte. For example, opaque 0xFF102030 becomes 0x00302010, and 0x80000000
    /// becomes 0x007F7F7F.
    /// </summary>
    internal static uint ArgbToColorRef(uint argb) {
        uint result = BlendOverWhite(argb >> 24 & 255u, argb >> 16 & 255u) | BlendOverWhite(argb >> 24 & 255u, argb >> 8 & 255u) << 8 | BlendOverWhite(argb >> 24 & 255u, argb & 255u) << 16;
        return result;
    }
    /// <summary>
    /// Moves *pp past spaces and tabs and returns the new position. The parsers below start with
    /// this, so *pp ends up past leading blanks even when they fail.
    /// </summary>
    internal static unsafe sbyte* SkipBlanks(sbyte** pp) {
        sbyte* p = *pp;
        while ('\x0020' == *p || '\t' == *p) {
            p = (sbyte*)((nint)p + 1);
        }
        *pp = p;
        sbyte* result = p;
        return result;
    }
    /// <summary>
    /// Scans the zero-terminated set for cc. A zero cc matches the set's own terminator, so it
    /// counts as found.
    /// </summary>
    internal static unsafe int IsCharInSet(sbyte cc, sbyte* ppass) {
        sbyte* p = ppass;
        while ('\0' != *p && cc != *p) {
            p = (sbyte*)((nint)p + 1);
        }
        int found;
        if (cc == *p) {
            found = 1;
        } else {
            found = 0;
        }
        int result = found;
        return result;
    }
    /// <summary>
    /// Advances *pp while IsCharInSet reports a match, and always returns 1.
    /// </summary>
    internal static unsafe int SkipCharsInSet(sbyte** pp, sbyte* ppass) {
        sbyte* p = *pp;
        while (IsCharInSet(*p, ppass) != 0) {
            p = (sbyte*)((nint)p + 1);
        }
        *pp = p;
        int result = 1;
        return result;
    }
    /// <summary>
    /// Copies a run of letters, digits and underscores into pb and zero-terminates it, so pb needs
    /// isize+1 bytes. Returns 0 without moving past the identifier when the run is longer than
    /// isize, or when the run is empty.
    /// </summary>
    internal static unsafe int ReadIdentifier(sbyte** pp, sbyte* pb, int isize) {
        sbyte* p = SkipBlanks(pp);
        int len = 0;
        while (('0' <= *p && '9' >= *p) || ('a' <= *p && 'z' >= *p) || ('A' <= *p && 'Z' >= *p) || '_' == *p) {
            if (len >= isize) {
                int tooLong = 0;
                return tooLong;
            }
            *(sbyte*)((nint)pb + len) = *p;
            len = len + 1;
            p = (sbyte*)((nint)p + 1);
        }
        *(sbyte*)((nint)pb + len) = 0;
        *pp = p;
        int flag;
        if (len > 0) {
            flag = 1;
        } else {
            flag = 0;
        }
        int result = flag;
        return result;
    }
    /// <summary>
    /// Consumes cc after optional blanks, returning 1. The advanced pointer is stored through an
    /// int-sized write. On mismatch it returns 0 with *pp only past the blanks.
    /// </summary>
    internal static unsafe int ReadExpectedChar(sbyte** pp, sbyte cc) {
        int result;
        sbyte* p = SkipBlanks(pp);
        if (*p != cc) {
            result = 0;
        } else {
            *(int*)pp = (int)((nint)p + 1);
            result = 1;
        }
        return result;
    }
    /// <summary>
    /// Parses a number into tenths, keeping one fractional digit and truncating the rest. "12" and
    /// "12." give 120, "12.5" gives 125, "12.34" gives 1234/10 = 123, and ".5" gives 5. A second
    /// dot returns 0 before *pp and *rN are written.
    /// </summary>
    internal static unsafe int ReadDecimal(sbyte** pp, int* rN) {
        sbyte* p = SkipBlanks(pp);
        int value = 0;
        int scale = 1;
        int dots;
        int digits = 0;
        dots = 0;
        while (('0' <= *p && '9' >= *p) || '.' == *p) {
            if ('.' == *p) {
                if (dots != 0) {
                    int invalid = 0;
                    return invalid;
                }
                dots = dots + 1;
            } else {
                value = value * 10 + (*p - 48);
                digits = digits + 1;
                if (dots != 0) {
                    scale = scale * 10;
                }
            }
            p = (sbyte*)((nint)p + 1);
        }
        // scale counts the fractional digits as a power of ten. No fraction means multiplying by
        // 10, and more than one digit means dividing back to a single decimal place.
        if (scale <= 1) {
            value = value * 10;
        } else if (scale > 10) {
            value = value / (scale / 10);
        }
        *pp = p;
        *rN = value;
        int flag;
        if (digits > 0) {
            flag = 1;
        } else {
            flag = 0;
        }
        int result = flag;
        return result;
    }
    /// <summary>
    /// Compares case-insensitively against each entry of a null-terminated pointer list, stepping 4
    /// bytes per entry. Returns 1 on the first match.
    /// </summary>
    internal static unsafe int IsInList(sbyte* pstr, sbyte** plist) {
        sbyte** item = plist;
        while (null != *item && _stricmp(pstr, *item) != 0) {
            item = (sbyte**)((nint)item + 4);
        }
        int found;
        if (null != *item) {
            found = 1;
        } else {
            found = 0;
        }
        int result = found;
        return result;
    }
    /// <summary>
    /// Reads one line from bqm into pLine and cuts it at the first CR, LF or terminator. It drops
    /// trailing blanks, skips leading blanks and counts the line in bqi. Returns 0 at end of file
    /// or on a read error, with bqi unchanged.
    /// </summary>
    internal static unsafe int ReadTrimmedLine(sbyte* pLine, int nLine, sbyte** rpp) {
        sbyte* p;
        sbyte* line = fgets(pLine, nLine, bqm);
        int read;
        if (!(0 == (nint)line)) {
            read = 1;
        } else {
            read = 0;
        }
        sbyte* trail, next;
        int ok = read;
        if (ok != 0) {
            p = line;
            trail = null;
            // trail marks the start of the current run of blanks and is reset by any other
            // character. Where the scan stops, it points at the trailing blanks. For example, "
            // ab c \t\r\n" ends after 'c' and, once leading blanks are skipped, yields "ab c".
            while ('\0' != *p && '\r' != *p && '\n' != *p) {
                if ('\x0020' != *p && '\t' != *p) {
                    next = null;
                } else {
                    sbyte* mark;
                    if (!(0 != (nint)trail)) {
                        mark = p;
                    } else {
                        mark = trail;
                    }
                    next = mark;
                }
                trail = next;
                p = (sbyte*)((nint)p + 1);
            }
            sbyte* end;
            if (!(0 != (nint)trail)) {
                end = p;
            } else {
                end = trail;
            }
            *end = 0;
            bqi = bqi + 1;
            while ('\x0020' == *line || '\t' == *line) {
                line = (sbyte*)((nint)line + 1);
            }
            if (!(0 == (nint)rpp)) {
                *rpp = line;
            }
        }
        int result = ok;
        return result;
    }
    /// <summary>
    /// Copies pappend, including its zero, to *pp. It leaves *pp on the copied zero so the next
    /// append overwrites it and texts chain together. A null or empty pappend changes nothing.
    /// </summary>
    internal static unsafe sbyte* AppendText(sbyte** pp, sbyte* pappend) {
        sbyte* dst, result;
        if (0 == (nint)pappend || '\0' == *pappend) {
            result = *pp;
        } else {
            dst = *pp;
            while (true) {
                *dst = *pappend;
                sbyte ch = *dst;
                pappend = (sbyte*)((nint)pappend + 1);
                if (ch == 0) {
                    break;
                }
                dst = (sbyte*)((nint)dst + 1);
            }
            *pp = dst;
            result = dst;
        }
        return result;
    }
    /// <summary>
    /// Case-insensitive prefix test that moves *pp past the prefix on a match. An empty pmatch
    /// always matches and moves nothing.
    /// </summary>
    internal static unsafe int MatchPrefix(sbyte** pp, sbyte* pmatch) {
        int matched;
        int len = (int)strlen(pmatch);
        int flag;
        if (0 == _strnicmp(*pp, pmatch, (uint)len)) {
            flag = 1;
        } else {
            flag = 0;
        }
        matched = flag;
        if (matched != 0) {
            *(int*)pp = *(int*)pp + len;
        }
        int result = matched;
        return result;
    }
    /// <summary>
    /// Reads text up to cterm. A backslash is dropped and makes the next character literal, even
    /// when that character is cterm or another backslash. At most nArg-1 characters are kept and
    /// the rest is skipped. For example, with cterm ',' the text "a\,b,c" yields "a,b" and leaves
    /// *pp at 'c'.
    /// </summary>
    internal static unsafe int ReadUntil(sbyte** pp, sbyte cterm, sbyte* rpArg, int nArg) {
        sbyte* p;
        int len, escaped, found, isEscape, max, limit;
        if (!(0 == (nint)rpArg) && nArg > 0) {
            limit = nArg - 1;
        } else {
            limit = 0;
        }
        max = limit;
        p = *pp;
        escaped = 0;
        len = 0;
        while ('\0' != *p && (0 != escaped || *p != cterm)) {
            if (escaped == 0 && *p == 92) {
                isEscape = 1;
            } else {
                isEscape = 0;
            }
            escaped = isEscape;
            if (escaped == 0 && len < max) {
                *(sbyte*)((nint)rpArg + len) = *p;
                len = len + 1;
            }
            p = (sbyte*)((nint)p + 1);
        }
        if (max != 0) {
            *(sbyte*)((nint)rpArg + len) = 0;
        }
        int atTerm;
        // Finding cterm returns 1 and moves *pp past it. Reaching the string's end returns 0 with
        // *pp unchanged.
        if (*p == cterm) {
            atTerm = 1;
        } else {
            atTerm = 0;
        }
        found = atTerm;
        if (found != 0) {
            *(int*)pp = (int)((nint)p + 1);
        }
        int result = found;
        return result;
    }
    /// <summary>
    /// Fills pDst with every m-bit value that has exactly n set bits. Each value whose bit-reversal
    /// is larger is stored next to that reversal from the front, and values equal to their reversal
    /// are stored from the back downward. Returns 1 only when the two ends meet exactly. For
    /// example, m=3, n=1 and nDst=3 store 1 and 4 at the front and 2 at the back.
    /// </summary>
    internal static unsafe int BuildBitPatterns(uint n, uint m, uint* pDst, uint nDst) {
        uint value = 0u;
        uint bit;
        uint front = 0u;
        uint reversed;
        uint back = nDst;
        uint revBit;
        int result;
        uint ones;
        uint limit = 1u << (int)m;
        while (value < limit) {
            bit = 1u;
            ones = 0u;
            while (bit < limit) {
                if ((value & bit) != 0u) {
                    ones = ones + 1u;
                }
                bit = bit << 1;
            }
            if (ones != n) {
                value = value + 1u;
                continue;
            }
            reversed = 0u;
            bit = 1u;
            revBit = limit >> 1;
            while (revBit != 0u) {
                if ((value & bit) != 0u) {
                    reversed = reversed | revBit;
                }
                bit = bit << 1;
                revBit = revBit >> 1;
            }
            // A value whose reversal is smaller was already stored as the second half of an
            // earlier pair, so it is skipped.
            if (reversed < value) {
                value = value + 1u;
                continue;
            }
            if (value == reversed) {
                if (front == back) {
                    result = 0;
                    return result;
                }
                back = back - 1u;
                *(int*)((nint)pDst + (int)(back * 4u)) = (int)value;
            } else {
                // Two slots are written here, so both must lie below the palindromes at back.
                if (front + 2u > back) {
                    result = 0;
                    return result;
                }
                *(int*)((nint)pDst + (int)(front * 4u)) = (int)value;
                front = front + 1u;
                *(int*)((nint)pDst + (int)(front * 4u)) = (int)reversed;
                front = front + 1u;
            }
            value = value + 1u;
        }
        int complete;
        if (front == back) {
            complete = 1;
        } else {
            complete = 0;
        }
        result = complete;
        return result;
    }
    /// <summary>
    /// Sets 8 bits per digit with mask 255 and clears the 13 digit bytes held at offset 8, least
    /// significant first. This makes a 104-bit number.
    /// </summary>
    internal static unsafe cIMBBits* InitBits(cIMBBits* num) {
        num->bits = 8;
        num->mask = (1 << num->bits) - 1;
        ClearBits(num);
        return num;
    }
    internal static unsafe void FreeBits(cIMBBits* num) {
    }
    /// <summary>
    /// Zeroes all 13 digit bytes and the sticky overflow flag.
    /// </summary>
    internal static unsafe void ClearBits(cIMBBits* num) {
        int i = 0;
        while (i < 13) {
            *(sbyte*)((nint)num + 8 + i) = 0;
            i = i + 1;
        }
        num->ovfl = 0;
    }
    /// <summary>
    /// Multiplies in place from the least significant digit, carrying upward. For example, digits
    /// [200,0,...] times 3 become [88,2], which is 2*256+88 = 600. A carry left after the top digit
    /// sets ovfl. The result is 0 whenever ovfl is set, including from an earlier call.
    /// </summary>
    internal static unsafe int MultiplyBits(cIMBBits* num, uint mul) {
        int i = 0;
        uint carry = 0u;
        while (i < 13) {
            uint v = *(byte*)((nint)num + 8 + i) * mul + carry;
            *(sbyte*)((nint)num + 8 + i) = (sbyte)((int)v & num->mask);
            carry = v >> num->bits;
            i = i + 1;
        }
        if (carry != 0u) {
            num->ovfl = 1;
        }
        int flag;
        if (num->ovfl == 0) {
            flag = 1;
        } else {
            flag = 0;
        }
        int result = flag;
        return result;
    }
    /// <summary>
    /// Long division from the most significant digit, carrying each remainder into the next digit.
    /// For example, 600 divided by 7 leaves digits [85,0,...] and remainder 5. A zero divisor
    /// returns 0 and leaves the number untouched.
    /// </summary>
    internal static unsafe int DivideBits(cIMBBits* num, uint div, uint* rRem) {
        uint rem, i;
        int result;
        if (0u == div) {
            result = 0;
        } else {
            i = 13u;
            rem = 0u;
            while (i != 0u) {
                i = i - 1u;
                rem = (rem << num->bits) + *(byte*)((nint)num + 8 + (int)i);
                *(sbyte*)((nint)num + 8 + (int)i) = (sbyte)(rem / div);
                rem = rem % div;
            }
            if (!(0 == (nint)rRem)) {
                *(int*)rRem = (int)rem;
            }
            result = 1;
        }
        return result;
    }
    /// <summary>
    /// Adds inc at the lowest digit and stops once the carry is used up. A carry beyond 13 digits
    /// sets the sticky ovfl, and the result is 0 while ovfl is set.
    /// </summary>
    internal static unsafe int AddBits(cIMBBits* num, uint inc) {
        int i = 0;
        uint carry = inc;
        while (i < 13 && carry != 0u) {
            uint v = *(byte*)((nint)num + 8 + i) + carry;
            *(sbyte*)((nint)num + 8 + i) = (sbyte)((int)v & num->mask);
            carry = v >> num->bits;
            i = i + 1;
        }
        if (carry != 0u) {
            num->ovfl = 1;
        }
        int flag;
        if (num->ovfl == 0) {
            flag = 1;
        } else {
            flag = 0;
        }
        int result = flag;
        return result;
    }
    /// <summary>
    /// Computes an 11-bit CRC starting from all ones, over the digits from the most significant
    /// down. Only the low 6 bits of the top digit are fed in, followed by all 8 bits of the other
    /// 12, for 102 bits in total.
    /// </summary>
    internal static unsafe void ComputeCrc11(cIMBBits* num, uint* rCrc) {
        uint crc, i, bit, data, skip, mask;
        uint poly = 3893u;
        mask = 2047u;
        crc = 2047u;
        i = 13u;
        skip = 2u;
        while (i > 0u) {
            i = i - 1u;
            // Shifting by skip+3 lines up the first bit to feed with bit 10 of the CRC. That is
            // bit 5 of the top digit, then bit 7 of each later digit.
            data = (uint)(*(byte*)((nint)num + 8 + (int)i)) << (int)skip + 3;
            bit = skip;
            while (bit < 8u) {
                if (((crc ^ data) & 1024u) != 0u) {
                    crc = crc << 1 ^ 3893u;
                } else {
                    crc = crc << 1;
                }
                crc = crc & 2047u;
                data = data << 1;
                bit = bit + 1u;
            }
            skip = 0u;
        }
        *(int*)rCrc = (int)crc;
    }
    /// <summary>
    /// Builds antilog and log tables for a field of gf elements. Each power is doubled and reduced
    /// with pp once it reaches gf. For example, gf=8 and pp=11 give alog 1,2,4,3,6,7,5. log[0] gets
    /// 1-gf since zero has no logarithm, and both arrays need gf entries.
    /// </summary>
    internal static unsafe void BuildLogTables(int* log, int* alog, int gf, int pp) {
        *log = 1 - gf;
        *alog = 1;
        int i = 1;
        while (i < gf) {
            *(int*)((nint)alog + i * 4) = *(int*)((nint)alog + (i - 1) * 4) * 2;
            if (*(int*)((nint)alog + i * 4) >= gf) {
                *(int*)((nint)alog + i * 4) = *(int*)((nint)alog + i * 4) ^ pp;
            }
            *(int*)((nint)log + *(int*)((nint)alog + i * 4) * 4) = i;
            i = i + 1;
        }
    }
    /// <summary>
    /// Multiplies two field elements by adding their logs modulo gf-1 and looking up the antilog. A
    /// zero operand gives 0. With the gf=8 tables, 3 times 6 is alog[(3+4)%7] = 1.
    /// </summary>
    internal static unsafe int prod(int x, int y, int* log, int* alog, int gf) {
        int product;
        if (x != 0 && y != 0) {
            product = *(int*)((nint)alog + (*(int*)((nint)log + x * 4) + *(int*)((nint)log + y * 4)) % (gf - 1) * 4);
        } else {
            product = 0;
        }
        int result = product;
        return result;
    }
    /// <summary>
    /// Places the eight numbered bits of codeword chr in a block whose lower-right module is
    /// (row,col). The block has two modules in row-2, three in row-1 and three in row.
    /// </summary>
    internal static void PlaceUtah(int row, int col, int chr) {
        PlaceModule(row - 2, col - 2, chr, 1);
        PlaceModule(row - 2, col - 1, chr, 2);
        PlaceModule(row - 1, col - 2, chr, 3);
        PlaceModule(row - 1, col - 1, chr, 4);
        PlaceModule(row - 1, col, chr, 5);
        PlaceModule(row, col - 2, chr, 6);
        PlaceModule(row, col - 1, chr, 7);
        PlaceModule(row, col, chr, 8);
    }
    /// <summary>
    /// Splits codeword chr between three modules at the left of the bottom row and five down the
    /// right edge near the top.
    /// </summary>
    internal static void PlaceCorner1(int chr) {
        PlaceModule(bqu - 1, 0, chr, 1);
        PlaceModule(bqu - 1, 1, chr, 2);
        PlaceModule(bqu - 1, 2, chr, 3);
        PlaceModule(0, bqw - 2, chr, 4);
        PlaceModule(0, bqw - 1, chr, 5);
        PlaceModule(1, bqw - 1, chr, 6);
        PlaceModule(2, bqw - 1, chr, 7);
        PlaceModule(3, bqw - 1, chr, 8);
    }
    /// <summary>
    /// Places three modules up the left column at the bottom, then five along the top-right corner
    /// wrapping one row down.
    /// </summary>
    internal static void PlaceCorner2(int chr) {
        PlaceModule(bqu - 3, 0, chr, 1);
        PlaceModule(bqu - 2, 0, chr, 2);
        PlaceModule(bqu - 1, 0, chr, 3);
        PlaceModule(0, bqw - 4, chr, 4);
        PlaceModule(0, bqw - 3, chr, 5);
        PlaceModule(0, bqw - 2, chr, 6);
        PlaceModule(0, bqw - 1, chr, 7);
        PlaceModule(1, bqw - 1, chr, 8);
    }
    /// <summary>
    /// Places three modules up the left column at the bottom, two at the right end of the top row,
    /// then three more down the right column.
    /// </summary>
    internal static void PlaceCorner3(int chr) {
        PlaceModule(bqu - 3, 0, chr, 1);
        PlaceModule(bqu - 2, 0, chr, 2);
        PlaceModule(bqu - 1, 0, chr, 3);
        PlaceModule(0, bqw - 2, chr, 4);
        PlaceModule(0, bqw - 1, chr, 5);
        PlaceModule(1, bqw - 1, chr, 6);
        PlaceModule(2, bqw - 1, chr, 7);
        PlaceModule(3, bqw - 1, chr, 8);
    }
    /// <summary>
    /// Places two modules in the bottom corners, then two rows of three at the top-right.
    /// </summary>
    internal static void PlaceCorner4(int chr) {
        PlaceModule(bqu - 1, 0, chr, 1);
        PlaceModule(bqu - 1, bqw - 1, chr, 2);
        PlaceModule(0, bqw - 3, chr, 3);
        PlaceModule(0, bqw - 2, chr, 4);
        PlaceModule(0, bqw - 1, chr, 5);
        PlaceModule(1, bqw - 3, chr, 6);
        PlaceModule(1, bqw - 2, chr, 7);
        PlaceModule(1, bqw - 1, chr, 8);
    }
    /// <summary>
    /// Sizes above 32 are rejected with 0. Otherwise rows and columns are both set before
    /// PlaceCodewords runs, since the corner placements read them.
    /// </summary>
    internal static int SetMatrixSize(int ncolrows) {
        int result;
        if (ncolrows > 32) {
            result = 0;
        } else {
            bqu = ncolrows;
            bqw = ncolrows;
            PlaceCodewords();
            result = 1;
        }
        return result;
    }
    /// <summary>
    /// Encodes a pair of digits as one codeword, 130 plus its value, so "42" becomes 172. Any other
    /// byte becomes its value plus one, so 'A' becomes 66. With a null pEncoded it only counts. It
    /// returns 0 when nMax is exceeded, when a byte is 128 or above, or when the input is empty.
    /// </summary>
    internal static unsafe int EncodeAsciiCodewords(sbyte* pData, int* pEncoded, int nMax) {
        int i = 0;
        int count = 0;
        while (0 != *(sbyte*)((nint)pData + i)) {
            if ('0' <= *(sbyte*)((nint)pData + i) && '9' >= *(sbyte*)((nint)pData + i) && '0' <= *(sbyte*)((nint)pData + (i + 1)) && '9' >= *(sbyte*)((nint)pData + (i + 1))) {
                if (!(0 == (nint)pEncoded)) {
                    if (count >= nMax) {
                        int full = 0;
                        return full;
                    }
                    *(int*)((nint)pEncoded + count * 4) = (*(sbyte*)((nint)pData + i) - 48) * 10 + 130 + (*(sbyte*)((nint)pData + (i + 1)) - 48);
                }
                // Together with the later increment, this moves past both digits of the pair.
                i = i + 1;
            } else {
                // Bytes of 128 and above have no ASCII codeword.
                if (127 < *(byte*)((nint)pData + i)) {
                    int invalid = 0;
                    return invalid;
                }
                if (!(0 == (nint)pEncoded)) {
                    if (count >= nMax) {
                        int full = 0;
                        return full;
                    }
                    *(int*)((nint)pEncoded + count * 4) = *(sbyte*)((nint)pData + i) + 1;
                }
            }
            i = i + 1;
            count = count + 1;
        }
        return count;
    }
    /// <summary>
    /// Frees the loaded module once, then resets fifteen fields to 0, whether or not a module was
    /// loaded.
    /// </summary>
    internal static unsafe void LinkNetSmtp_Unlink() {
        if (!(0 == (nint)brw)) {
            FreeLibrary(brw);
            brw = null;
        }
        bsb = 0;
        bsd = 0;
        bsf = 0;
        brz = 0;
        bsg = 0;
        bsi = 0;
        bsa = 0;
        bru = 0;
        bry = 0;
        brt = 0;
        bse = 0;
        bsc = 0;
        brs = 0;
        brx = 0;
        brr = 0;
    }
    /// <summary>
    /// Loads the library once and caches success in byf. A handle of 32 or below counts as failure,
    /// and a failed load is retried on the next call.
    /// </summary>
    internal static unsafe int linkPrint2All() {
        int result;
        if (0 != byf) {
            result = 1;
        } else {
            byj = LoadLibraryA(print2allLibName());
            int loaded;
            if (!((nuint)(nint)byj <= unchecked((nuint)(nint)32))) {
                loaded = 1;
            } else {
                loaded = 0;
            }
            byf = loaded;
            result = byf;
        }
        return result;
    }
    /// <summary>
    /// Loads the library once and caches success in bzf, with the same 32 threshold and retry on
    /// failure.
    /// </summary>
    internal static unsafe int linkPTQRCode() {
        int result;
        if (0 != bzf) {
            result = 1;
        } else {
            bzg = LoadLibraryA(ptqrcodeLibName());
            int loaded;
            if (!((nuint)(nint)bzg <= unchecked((nuint)(nint)32))) {
                loaded = 1;
            } else {
                loaded = 0;
            }
            bzf = loaded;
            result = bzf;
        }
        return result;
    }
    internal static void repeat_mult_filename() {
        cdc = 1;
    }
    /// <summary>
    /// cde selects which handle is open: the stream cdb is closed and nulled, or the find handle
    /// cdd is closed and reset to -1.
    /// </summary>
    internal static unsafe void quit_mult_filename() {
        if (0 != cde) {
            if (0 != (nint)cdb) {
                fclose(cdb);
                cdb = null;
            }
        } else {
            if (-1 != cdd) {
                _findclose(cdd);
                cdd = -1;
            }
        }
    }
    /// <summary>
    /// Scans the 24-byte entries until the first one whose sinx is at or above inx. The entries
    /// must therefore be ordered by ascending sinx. Reports that entry's ndest on an exact match
    /// and 0 otherwise. Returns 0 only when the state isn't usable, leaving *rnItems unwritten.
    /// </summary>
    internal static unsafe int MultiDest_GetNumItems(int inx, int* rnItems) {
        tMD_ElemR* elem;
        int i, count, result;
        if (MultiDestIsOk() == 0) {
            result = 0;
        } else {
            i = 0;
            elem = ceg->p;
            while (i < ceg->n && inx > elem->sinx) {
                i = i + 1;
                elem = (tMD_ElemR*)((nint)elem + 24);
            }
            if (i < ceg->n && inx == elem->sinx) {
                count = elem->ndest;
            } else {
                count = 0;
            }
            *rnItems = count;
            result = 1;
        }
        return result;
    }
    /// <summary>
    /// Usable means ceg exists and has no error code recorded.
    /// </summary>
    internal static unsafe int MultiDestIsOk() {
        int ok;
        if (ceg != null && 0 == ceg->errcode) {
            ok = 1;
        } else {
            ok = 0;
        }
        int result = ok;
        return result;
    }
    /// <summary>
    /// Records the code only while no error is set, so the first error is kept. It always returns 0
    /// so a caller can return it as a failure.
    /// </summary>
    internal static unsafe int MultiDestSetError(int ecode) {
        if (MultiDestIsOk() != 0) {
            ceg->errcode = ecode;
        }
        int result = 0;
        return result;
    }
    /// <summary>
    /// Shows the message box only when netnameErrorsSilent returns 0.
    /// </summary>
    internal static unsafe void netnameReportError(sbyte* pMsg, sbyte* pHdr) {
        if (0 != netnameErrorsSilent()) {
        } else {
            MessageBox(null, pMsg, pHdr, 0u);
        }
    }
    internal static unsafe void netnameGetName(sbyte* pszExe, sbyte* pszIn, sbyte* pszOut, int* rbNet) {
        netnameGetNameCPP(pszExe, pszIn, pszOut, rbNet);
    }
}
