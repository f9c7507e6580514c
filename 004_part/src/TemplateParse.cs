/*
 * Holds the helpers behind a template-driven document job, all sharing static fields of the
 * partial class. Template text lives in a buffer that tptParseAllocTPT allocates and
 * tptParseSetTPTSize terminates; nextInstruction, nextToken, matchKeyword and expectToken then
 * walk it statement by statement. The stmt* handlers always parse an empty "()" argument list but
 * act only when bExec is nonzero, so one pass can check syntax and another can execute. The
 * tptParse* lifecycle calls reset flags, run a segment through tptRunSegment and turn the exn and
 * evh flags into skip or exit results. The sed* routines copy a pending input region and new data
 * to an output stream, stage by stage.
 */
using System;


partial class Module1 {
    //*******************************************************************

    public static unsafe int tptmain_createtiffpdfrsrc (SByte* psrc, int* rid, int bmask) {  // returns 1 if success else 0
        // A zero bmask leaves preference 1097 as it was; only a nonzero mask is written.
        if (0 != bmask) { pclSetPreference (1097, (short)bmask); }
        pclSetStringPref (1019, psrc);  // source file path
        *rid = pclGetPreference (1084);  // id of placed file, if any

        // *rid is written even on failure, so the caller sees the raw value read back; the result
        // is 1 only when that id is positive.
        return *rid > 0 ? 1 : 0;
    }



    /// <summary>
    /// Every argument is narrowed to short before being stored, so values outside -32768..32767
    /// wrap. The id in 1084 is written after all the placement values.
    /// </summary>
    public static void tptmain_placetiffpdfrsrc (int id, int x, int y, int dpi, int delay, int monorgb, int bbottom) {
        pclSetPreference (1081, (short)x);  // placed upper left x
        pclSetPreference (1082, (short)y);  // placed upper left y
        pclSetPreference (1083, (short)dpi);  // placed dpi
        pclSetPreference (1085, (short)delay);  // page delay

        pclSetPreference (1098, (short)bbottom);

        // A negative monorgb leaves the colour preferences unset. Otherwise it is read as
        // 0xRRGGBB, so 0xFF8000 stores 255, 128 and 0, and 1096 is set to 1.
        if (monorgb >= 0) {
            pclSetPreference (1093, (short)((monorgb >> 16) & 0xff));
            pclSetPreference (1094, (short)((monorgb >> 8) & 0xff));
            pclSetPreference (1095, (short)((monorgb) & 0xff));
            pclSetPreference (1096, 1);
        }

        pclSetPreference (1084, (short)id);  // id of rasterfile to place
    }



    /// <summary>
    /// Forgets the stream and descriptor without closing anything; sedDestClose is the call that
    /// closes first.
    /// </summary>
    public static unsafe void sedDestReset () {
        sedOut = null;    // stream
        sedOutFd = 0;       // file descriptor
    }



    public static unsafe void sedDestClose () {
        // The null check skips fclose when no stream is open. Because sedDestReset nulls sedOut
        // afterwards, a second call closes nothing.
        if (null != sedOut) {
            fclose (sedOut);
        }

        sedDestReset ();

        return;
    }



    public static uint sedRegionStart () {
        return (sedRegionFrom);
    }  //*******************************************************************

    public static void sedDeactivate () {
        // Once this is zero, sedPut and sedPutFile return success without writing anything.
        sedActive = 0;
    }

    /// <summary>
    /// *pp is allocated lazily, only while it is still null, and is reused on later calls; the
    /// caller owns the buffer. When the record size is zero or malloc fails, *pp stays null and
    /// nothing is saved.
    /// </summary>
    public static unsafe void sedSaveEnviron (void** pp) {
        if (null == *pp) {
            int nbytes = pclGetEnvironRecBytes ();
            if (0 != nbytes) { *pp = malloc ((uint)nbytes); }
        }

        if (null != *pp) { pclSaveEnvironRef (*pp); }
    }

    /*============================================================================*/

    /* int sedCopyRegion (unsigned int lfrom, unsigned int lto)
     * returns: nonzero on success, 0 if error (returns 1 if lto <= lfrom.)
     */

    public static unsafe int sedCopyRegion (uint lfrom, uint lto) {
        // An empty or reversed range counts as success, with nothing copied.
        if (lto <= lfrom) {
            return (1/* NO_ERROR */);
        }

        {
            // Unsigned difference of the two offsets: copying from 100 up to 160 transfers 60
            // bytes.
            uint lregion = (uint)(lto - lfrom);     // number of bytes to transfer

            // Seeks sedIn to the absolute offset lfrom first, so sedCopyFile reads from the start
            // of the region.
            fseeku64 (sedIn, lfrom, 0/* SEEK_SET */);
            return sedCopyFile(sedIn, lregion, 0);
        }
    }



    public static unsafe void gtu () {
        // Nulling din after closing it makes repeated calls do nothing.
        if (null != din) {
            fclose(din);
            din = null;
        }

        return;
    }  //*******************************************************************



    public static unsafe int sedPut (void* p, int nbytes, int bNoAdv) {
        // When diz is zero or the stream is deactivated, this reports success and writes nothing.
        if (0 == diz || sedActive == 0) {
            return (1);
        }

        // A nonzero bNoAdv writes at once, whatever the stage, and skips the region copy.
        int bPut = bNoAdv;
        if (0 == bPut) {
            // The first put starts by copying the pending region from sedRegionFrom up to sedRegionTo. Only then
            // does the stage move to reading, so that region comes before the new data.
            if (esed_stage.esed_firstread == sedStage) {
                // The region environment is saved before the region is copied, and only when dfi
                // is set.
                if (0 != dfi) {
                    sedSaveRegionEnv ();
                }

                if (0 == sedCopyRegion (sedRegionFrom, sedRegionTo)) {
                    return (0);
                }

                sedStage = esed_stage.esed_reading;
            }

            // In any stage other than reading, such as esed_none, the data is dropped but the call
            // still returns 1.
            bPut = (esed_stage.esed_reading == sedStage) ? 1 : 0;
        }

        if (0 != bPut && 0 == sedWrite (p, nbytes)) {
            return (0);
        }
        return 1/* NO_ERROR */;
    }

    public static unsafe int sedPutFile (_iobuf*f, int bBefore) {
        if (0 == diz || sedActive == 0) {
            return (1);
        }

        // With bBefore set, the whole file f is copied in the none or firstread stage without
        // changing the stage. A later put therefore still copies the pending region, which ends up
        // after this file.
        if (0 != bBefore) {
            if (esed_stage.esed_firstread == sedStage || esed_stage.esed_none == sedStage) {
                if (0 == sedCopyFile (f, 0, 1)) {
                    return (0);
                }
            }
        }
        else {
            // Same first-read handling as in sedPut: copy the pending region, then switch to
            // reading before appending f.
            if (esed_stage.esed_firstread == sedStage) {
                if (0 != dfi) {
                    sedSaveRegionEnv ();
                }

                if (0 == sedCopyRegion (sedRegionFrom, sedRegionTo)) {
                    return (0);
                }

                sedStage = esed_stage.esed_reading;
            }
            if (esed_stage.esed_reading == sedStage && 0 == sedCopyFile (f, 0, 1)) {
                return (0);
            }
        }
        return (1);/* NO_ERROR */
    }  //*******************************************************************

    public static unsafe int buildOutputPathInfo (SByte* pDst, infoSrcR* pPath, infoSrcR* pBase, SByte* pExt, int  /* BOOL  */ bCreateDir) {
        // An infoSrcR holds a pointer at offset 0 and an int "exists" flag at offset 4; an absent
        // part is passed on as null.
        SByte* path = (0 == *(int*)((SByte*)pPath + 4/* path.exists */)) ? (SByte*)0 : *(SByte**)pPath;
        SByte* basename = (0 == *(int*)((SByte*)pBase + 4/* base.exists */)) ? (SByte*)0 : *(SByte**)pBase;
        return buildOutputPath (pDst, path, basename, pExt, bCreateDir);
    }

    public static unsafe int errors_silent () {
        // Falls back to dgh when dig is null; otherwise reads the int at byte offset 344 of dig.
        return (null == dig) ? dgh : *(int*)((SByte*)dig + 344);
    }

    public static unsafe void replaceExtension (SByte* pfrom, SByte* pto, SByte* pName) {
        SByte* p = pName;
        SByte* dot = (SByte*)0;

        // dot follows the last '.', so for "a.b.txt" only "txt" is compared.
        while (0 != *p) {
            if ((int)'.' == *p) { dot = p + 1; }
            p++;
        }

        // The match ignores case, and pto is copied in place over the old extension, so pName must
        // have room when pto is longer than pfrom. A name with no dot is left unchanged.
        if ((SByte*)0 != dot && 0 == _stricmp (dot, pfrom)) { strcpy (dot, pto); }
    }



    public static int retcodeIsOk (int retcode) {
        // Only 0 and 1 are accepted; every other code, negatives included, is not ok.
        return (0 == retcode || 1 == retcode) ? 1 : 0;
    }



    public static unsafe int storeResultPos (SByte** rp, SByte* p) {
        // char **rp;      // program result will be stored in *rp
        // char *p;        // int: current position in input

        if ((SByte**)0 != rp) { *rp = p; }

        // Always 0; a null rp is simply not written.
        return (0);    // tpt_ok
    }



    public static unsafe int isCommentLine (SByte* p) {
        // char *p;        // in: p[0] should point to a comment if we are in comment mode

        while (' ' == *p || '\t' == *p) { p++; }   // always ignore leading spaces

        // Only spaces and tabs are skipped, so a blank or empty line gives 0.
        return (';' == *p) ? 1 : 0;
    }

    //*******************************************************************

    public static void tptmain_commit_notify (int bSkip) {
        dil = 1;
        djn = bSkip;
    }



    public static unsafe SByte* strDupMalloc (SByte* pstr) {
        // pstr must not be null because strlen is called on it. The result is null if malloc
        // fails, and the caller frees it.
        SByte* pt = (SByte*)malloc ((uint)(strlen (pstr)+1));
        if (null != pt) { strcpy (pt, pstr); }

        return (pt);
    }

    public static void tptmain_set_pclxform_pref (int prefinx, int value) {
        // Only prefinx 2000 to 2003 has an effect; any other index is silently ignored.
        switch (prefinx - /* tpt_pr_spacer0 */ 2000) {
            case 0  /* tpt_pr_spacer0 */:
                // A nonzero value suspends debugging and zero resumes it.
                if (0 != value) { qrastchrSuspendDebug (); } else { qrastchrResumeDebug (); }
                break;
            case 1  /* tpt_pr_noshiftifoutside */:
                dfn = value;
                break;
            case 2  /* tpt_pr_geofitcoerce */:
                djp = value;
                break;
            case 3  /* tpt_pr_nospacesbetweenadjacentobjects */:
                bNoSpacesBetweenAdjacentObjects = value;
                // Preference 1143 receives 2 when the flag is on and 0 when it is off.
                pclSetPreference (1143, (short)((value != 0) ? 2 : 0));
                break;
        }
    }
    public static void tptmain_apply_ibl_offsets (int dx, int dy, int dpi) {
        // A zero dpi returns before any division and keeps the stored offsets.
        if (0 == dpi) { return; }

        // Determine ibl placement offset, if any.
        int l_iblx10 = ((dx * 1000) + (dpi / 2)) / dpi;   // round to nearest
        // dx*1000/dpi rounded: dx=150 at dpi=300 gives (150000+150)/300 = 500, and dx=1 at dpi=300
        // gives 1150/300 = 3.
        int l_ibly10 = ((dy * 1000) + (dpi / 2)) / dpi;

        // moveFieldsByIbl runs only when either offset actually changes, so repeating the same offsets costs
        // nothing.
        if (l_iblx10 != dgz || l_ibly10 != dgq) {
            // These stored values are also what tptmain_get_applied_offsets returns.
            dgz = l_iblx10;
            dgq = l_ibly10;
            moveFieldsByIbl ();
        }
    }  // tptmain_apply_ibl_offsets

    public static unsafe void tptmain_get_applied_offsets (int* rdx, int* rdy) {
        // Either output pointer may be null, and that value is then not returned.
        if (null != rdx) { *rdx = dgz; }
        if (null != rdy) { *rdy = dgq; }
    }

    public static int tptmain_debugging () { return dff; }



    /* int containsNoCase (char *ps, char *pm)
     * Returns 1 if pm occurs in ps, ignoring case (or if pm is empty) */

    public static unsafe int containsNoCase (SByte* ps, SByte* pm) {
        int len = (int)strlen (pm);
        int ret = 0;

        if (0 != len) {
            // inx starts at strlen(ps) and is tested before it is decremented, so there are
            // strlen(ps)-len+1 tries. For ps "abcd" and pm "cd" the offsets tried are 0, 1 and 2;
            // a pm longer than ps gets no try and gives 0.
            for (int inx = (int)strlen (ps); inx-- >= len; ps++) {  // for each possible starting inx, counting down
                if (0 == _strnicmp (ps, pm, (uint)len)) {
                    ret = 1;
                    break;
                }
            }
        } else { ret = 1; }

        return ret;
    }



    public static unsafe int inside_rect (textObjR* pt, int x, int y, int w, int h, int bgetall) {
        // Each value goes from dots to hundredths of an inch by integer division, so dpi must not
        // be zero. x=300 at dpi=300 gives xon=100.
        int xon = (100 * (pt)->x) / (pt)->dpi;
        int yon = (100 * (pt)->y) / (pt)->dpi;
        int wid = (100 * (pt)->w) / (pt)->dpi;
        int hgt = (100 * (pt)->h) / (pt)->dpi;

        if (bgetall != 0) {
            // In bgetall mode the horizontal spans only have to overlap, while the point three
            // quarters down the text height must lie within y..y+h inclusive. With hgt=40, yon
            // moves down by 30.
            yon = yon + (hgt * 3 / 4);
            return (xon + wid >= (x) && (yon) >= (y) && (xon) < ((x) + (w)) && (yon) <= ((y) + (h))) ? 1 : 0;
        }
        else {
            // Otherwise the whole box must lie inside: left and top at or past the bounds, right
            // and bottom strictly before x+w and y+h.
            return ((xon) >= (x) && (yon) >= (y) && (xon + wid) < ((x) + (w)) && (yon + hgt) < ((y) + (h))) ? 1 : 0;
        }
    }



    public static int tptmain_get_last_search_y () {
        return djz;
    }



    /// <summary>
    /// Forwards both arguments to hxw and returns its result.
    /// </summary>
    public static unsafe SByte* strstr (SByte* _Str, SByte* _SubStr) { return hxw (_Str, _SubStr); }



    public static unsafe void tptParseInit() {
        // Pointers are set to null without freeing them; tptParseQuit is where these buffers are
        // freed.
        ewl = (SByte*)0;
        ewa = null;
        exh = 0;
        exm = (SByte*)0;

        evu = 0;

        // The inline comments name the counts: 128 pages and 512 groups for the form manager.
        formmgrInit (128 /*FORMMGR_PAGECNT*/, 1 * 512 /*FORMMGR_GRPCNT*/);
        tmgrInit(4 * 1024, 1 * 1024, 4 * 1024, 1 * 256);
    }  // tptParseInit


    public static unsafe void tptParseQuit () {
        // tptParseCleanup runs before the managers quit. The buffers are freed after that and set
        // to null, so a second quit does not free them again.
        tptParseCleanup ();

        formmgrQuit ();
        tmgrQuit ();

        if (null != ewl) {
            free (ewl);
            ewl = (SByte*)0;
        }

        if (null != exm) {
            free (exm);
            exm = (SByte*)0;
        }
        exh = 0;

        evu = 0;
    }


    public static unsafe SByte* tptParseAllocTPT (int nbytes) {
        eve = nbytes;
        // Two bytes beyond nbytes are reserved for the terminators that tptParseSetTPTSize writes.
        // eve records the usable size, and the result is null if malloc fails.
        ewl = (SByte*)malloc ((uint)(eve + 2));
        return ewl;
    }

    public static unsafe int tptParseSetTPTSize (int nbytes) {
        // The size may only stay the same or shrink. After allocating 100 and setting 80,
        // ewl[80]=26, ewl[81]=0 and eve=80, so a later request for 90 fails.
        if ((SByte*)0 == ewl || nbytes > eve) { return 0; }
        eve = nbytes;
        // The text ends with ^Z followed by NUL, and lineEnd and nextInstruction both stop at either one. The two
        // extra bytes from tptParseAllocTPT make room for them.
        ewl[eve] = 26;  ewl[eve + 1] = 0;

        return 1;   // tpt_ok
    }

    public static int tptParseStartJob() {
        // Clears the exn, evh and ewd flags and records the start tick in exl before the job
        // segment runs.
        exn = 0;
        evh = 0;
        ewd = 0;
        exl = GetTickCount ();

        // A start that tptRunSegment accepted still fails if either flag was raised during it.
        if (0 != tptRunSegment (eSegType.tpt_start_job, 1) && 0 == exn && 0 == evh) {
            return 1; /* tpt_ok */
        }
        return 0;
    }



    public static unsafe int tptParseStartFile (int* rbExit  /*BOOL */, int* rbDelete  /*BOOL */, int* rbSkipJob) {
        exn = 0;
        // exn is cleared and the page count evs restarts for each new file.
        evs = 0; // new file - reset

        // Both flags default to false before the segment runs. rbSkipJob is written only on a
        // flagged failure, so callers must set it beforehand.
        if (null != rbExit) { *rbExit = 0  /* FALSE */; }
        if (null != rbDelete) { *rbDelete = 0  /* FALSE */; }


        int iret = tptRunSegment (eSegType.tpt_start_file, 1);
        // A tptRunSegment failure asks the caller to exit. A success that flagged exn or evh turns into
        // failure and reports the skip-job and delete flags.
        if (0 != iret) {
            if (0 != exn || 0 != evh) {
                iret = 0;    // tpt_fail
                if (null != rbSkipJob) { *rbSkipJob = evh; }
                if (null != rbDelete) { *rbDelete = ewd; }
            }
        }
        else if (null != rbExit) { *rbExit = 1/* TRUE */; }

        return iret;
    }

    // flags 1: trims leading and trailing blanks; flags 2: removes runs of two or more underscores.
    public static unsafe void tidyFieldText (int flags, SByte* p) {
        SByte* src;
        SByte* dst;

        // The trim works in place. Blanks are copied only once a non-blank has been seen, which
        // drops leading ones, and pend marks the spot just past the last non-blank. "  ab c  "
        // becomes "ab c".
        if (0 != (flags & 1)) {
            src = p;
            dst = p;
            SByte* pend = (SByte*)0;    // just after the last non-blank character

            for (; 0 != *src; src++) {
                if (' ' == *src || '\t' == *src) {
                    if (null != pend) {
                        *dst = *src;
                        dst++;
                    }
                }
                else {
                    *dst = *src;
                    dst++;
                    pend = dst;
                }
            }

            // For an empty or all-blank string pend stays null and dst is still p, so the string
            // becomes empty.
            if (null == pend) { *dst = 0; }
            else { *pend = 0; }
        }

        // dst stays null until the first run of two or more underscores, so nothing moves before
        // that point. A single '_' is kept, and "a__b___c" becomes "abc".
        if (0 != (flags & 2)) {
            src = p;
            dst = (SByte*)0;

            for (; 0 != *src; src++) {
                if ('_' == *src && '_' == src[1]) {
                    if (null == dst) { dst = src; }
                    // Moves src onto the last underscore of the run; the loop's src++ then steps
                    // past it.
                    do {
                        src++;
                    } while ('_' == src[1]);
                }
                else if (null != dst) {
                    *dst = *src;
                    dst++;
                }
            }

            if (null != dst) { *dst = 0; }
        }
    }

    public static unsafe int tptParseRunPage (int* rbSkipFile, int* rbSkipJob) {
        // evs counts the pages of the current file and is raised before the page segment runs.
        evs = evs + 1;                /* file page count */

        int ret = tptRunSegment (eSegType.tpt_run_page, 1);
        int nrectsin = get_nrects ();
        // After every page, whatever the segment returned, each rect name with a non-negative
        // string index is freed from the string pool.
        for (int rectsinx= 0;rectsinx < nrectsin;rectsinx++) {
            rectR* prect= get_rect (rectsinx);
            if (null != prect) {
                if (prect->nameTextstr >= 0) {
                    strpoolFreeStr (prect->nameTextstr);
                }//if

            }

        }
        // Skip flags are written only when exn or evh is raised, and the segment result is
        // returned unchanged, unlike tptParseStartFile, which turns such flags into failure.
        if (0 != exn || 0 != evh) {
            if (null != rbSkipFile) { *rbSkipFile = 1; }
            if (null != rbSkipJob) { *rbSkipJob = evh; }
        }
        return ret;
    }

    public static unsafe int tptParseEndFile (int* rbSkipJob) {
        // rbSkipJob is cleared first and becomes 1 only if evh was raised during the segment.
        if (null != rbSkipJob) { *rbSkipJob = 0; }
        int iret = tptRunSegment (eSegType.tpt_end_file, 1);

        if (0 != evh && null != rbSkipJob) { *rbSkipJob = 1; }
        return iret;
    }

    public static int tptParseEndJob () { return tptRunSegment (eSegType.tpt_end_job, 1); }

    public static int tptParseGetNFields () { return get_nrects (); }

    public static unsafe int tptParseGetRect (int rinx, int* rx, int* ry, int* rw, int* rh) {
        // A missing rect returns 0 and leaves all outputs untouched.
        rectR* tmp = get_rect (rinx);
        if (null == tmp) { return 0; }

        *rx = tmp->x;
        *ry = tmp->y;
        *rw = tmp->w - tmp->x;
        *rh = tmp->h - tmp->y;
        return 1; // tpt_ok
    }



    //*********************************************************************
    //*********************************************************************

    public static unsafe void skipToNextLine (SByte** pps, int* plen, int bNull, int* pinx) {
        // When pinx is null, counting starts at 0 and the result is discarded.
        int linx = (null != pinx) ? *pinx : 0;  // if null, use 0.

        SByte* p = *pps;
        int len = *plen;

        // First phase: move to the first CR, LF or NUL, or stop when len runs out.
        while (0 != *p && 0 != len && '\n' != *p && '\r' != *p) {
            p++;
            len--;
        }

        int iseol = 0;
        // Second phase: consume CR, LF and NUL bytes until another character appears, counting one
        // line per LF. With "ab\r\n\r\ncd" and len 8, four bytes are consumed, linx goes up by 2,
        // p lands on 'c' and len is 2.
        while (0 != len) {
            if (0 != *p) {
                iseol = ('\n' == *p) ? 1 : 0;
                if (0 == iseol && '\r' != *p) { break; }
            } else { iseol = 0; }
            len--;
            // With bNull set, each consumed terminator is overwritten, which leaves the preceding
            // line NUL-terminated.
            if (0 != bNull) { *p = (SByte)0; }
            p++;
            if (0 != iseol) { linx++; }
        }

        *pps = p;
        *plen = len;
        if (null != pinx) { *pinx = linx; }
    }




    public static unsafe int hasPrefixNoCase (SByte* pstr, SByte* psub) {
        // Compares strlen(psub) characters ignoring case, so an empty psub always matches.
        return (0 == _strnicmp (pstr, psub, strlen (psub))) ? 1 : 0;
    }



    public static unsafe int hasPrefixNoCaseLen (SByte* pstr, SByte* psub, int* rlen) {
        int len = (int)strlen (psub);
        int iret = (0 == _strnicmp (pstr, psub, (uint)len)) ? 1 : 0;
        // *rlen is written only on a match.
        if (0 != iret && null != rlen) { *rlen = len; }

        return iret;
    }
    // \n, \r, ^Z and \0 end a line
    public static unsafe SByte* lineEnd (SByte* s) {
        // returns the end of the current line

        while ('\r' != *s && '\n' != *s && 26 != *s && '\0' != *s) { s++; }
        return s;
    }


    /* Skips blank lines and ';' comment lines.  On success *pps is the start of the next
     * instruction, *ppe the end of its line, and 1 is returned;  0 at end of text.
     */
    public static unsafe int nextInstruction (SByte** pps, SByte** ppe, int* pinx) {
        SByte* pend = null;
        SByte* p = *pps;
        int linx = *pinx;

        // linx goes up once per loop pass, so once per skipped comment and once for the
        // instruction found, not once per newline. From linx 0, ";c\nX" ends with *pinx 2.
        for (int bSkip = 1; 0 != bSkip; linx++) {
            while (' ' == *p || '\t' == *p || '\r' == *p || '\n' == *p) { p++; }
            if (26 == *p || '\0' == *p) {
                *pinx = linx;
                return 0; // tpt_fail;
            }
            // lineEnd stops on the comment's line end, and the whitespace loop of the next pass
            // skips it.
            if (';' == *p) { p = lineEnd (p + 1); }   // comment

            else {
                bSkip = 0;
                pend = lineEnd (p + 1);
            }
        }

        *pps = p;
        *ppe = pend;
        *pinx = linx;
        return 1; // tpt_ok
    }

    // Returns 1 and moves *pp past the word if the next word equals pkey, ignoring case.
    public static unsafe int matchKeyword (SByte** pp, SByte* pkey) {
        SByte* start = nextToken (pp);
        // Null means the statement ended at ';' or NUL, with no word to match.
        if (null == start) { return 0; }

        int len = 0;
        SByte* p = start;
        // A word consists of letters and underscores, with digits allowed after the first
        // character; "abc123(" gives a length of 6.
        while ((*p >= 'A' && *p <= 'Z') || (*p >= 'a' && *p <= 'z') || (*p >= '0' && *p <= '9' && len > 0) || '_' == *p) {
            p++;
            len++;
        }

        // The length must equal the whole key, so "printx" does not match "print".
        int bMatch = (len == (int)strlen (pkey) && 0 == _strnicmp (start, pkey, (uint)len)) ? 1 : 0;
        *pp = (0 != bMatch) ? p : start;
        return bMatch;
    }


    public static unsafe int seterr (SByte* msg) { return tptSetError (msg, 1 /* TRUE */); }

    public static unsafe int expectToken (SByte** pp, SByte tok) {
        SByte* p = nextToken (pp);

        // The blanks before the token are consumed even when the match fails. On a match *pp moves
        // past the single character.
        if (null == p || *p != tok) {
            return 0; // tpt_fail;
        }

        *pp = p + 1;
        return 1; //tpt_ok
    }
    /* Retrieves a hex constant beginning with "0x". */

    public static unsafe int parse_hex_const (SByte** pp, int* rval) {
        SByte* hstart = nextToken (pp);
        // && binds tighter than ||, so both "0x" and "0X" are accepted.
        if (hstart == null || '0' != *hstart || 'x' != hstart[1] && 'X' != hstart[1]) {
            return 0;
        }
        hstart = hstart + 2;

        int val = 0;
        int len = 0;
        while (('0' <= *hstart && '9' >= *hstart) || ('a' <= *hstart && 'f' >= *hstart) ||
        ('A' <= *hstart && 'F' >= *hstart)) {
            // "0x1F" accumulates 1 and then 1*16+15 = 31. With more than eight digits the int
            // multiplication overflows, and in the default unchecked context only the low 32 bits
            // remain.
            val *= 16;
            if ('0' <= *hstart && '9' >= *hstart) { val += *hstart - '0'; }
            else if ('a' <= *hstart && 'f' >= *hstart) { val += *hstart - 'a' + 10; }
            else { val += *hstart - 'A' + 10; }

            hstart++;
            len++;
        }

        // "0x" with no digits fails and leaves *pp at the token start.
        if (0 < len) {
            *pp = hstart;
            *rval = val;
            return 1;
        }
        return 0;
    }

    public static unsafe int atStatementEnd (SByte** pp) {
        SByte* endp = nextToken (pp);
        // True at ';' or NUL; the ';' itself is not consumed.
        return (endp == null || ';' == *endp) ? 1 /* tpt_ok */ : 0 /*tpt_fail */;
    }
    // skips blanks; returns start of the next token, or null at the end of the statement
    public static unsafe SByte* nextToken (SByte** pp) {
        SByte* cur = *pp;

        while (' ' == *cur || '\t' == *cur) { cur++; }
        *pp = cur;

        // At ';' the result is null while *pp is left on the ';'.
        return ('\0' == *cur || ';' == *cur) ? null : cur;
    }



    public static unsafe int findNoCase (SByte* ps, SByte* pm, SByte** rp) {
        // returns: true if found; rp is set to point immediately after the match
        int len = (int)strlen (pm);
        // Unlike containsNoCase, an empty pm counts as not found.
        if (0 == len) { return 0; }
        for (int inx = (int)strlen (ps); inx-- >= len; ps++) {
            if (0 == _strnicmp (ps, pm, (uint)len)) {
                *rp = ps + len;
                return 1;
            }
        }
        return 0;
    }

    public static unsafe int stmtGridKeepPage (SByte** pp, int bExec) {
        // As in each stmt* handler, "()" is parsed even when bExec is zero, so a parse-only pass
        // still catches syntax errors.
        if (0 == expectToken (pp, 0x28) || 0 == expectToken (pp, 0x29)) {
            return 0; /* tpt_fail */
        }
        if (0 != bExec) { tnxextractGridKeepPage (); }
        return 1;   // tpt_ok
    }

    public static unsafe int stmtFreeAsciiPage (SByte** pp, int bExec) {
        if (0 == expectToken (pp, 0x28) || 0 == expectToken (pp, 0x29)) {
            return 0; /* tpt_fail */
        }
        if (0 != bExec) { tptmain_FreeAsciiPage (); }
        return 1;   // tpt_ok
    }

    public static unsafe int stmtCloseRasterPage (SByte** pp, int bExec, int* rbFnd) {
        *rbFnd = 0;

        if (0 == expectToken (pp, 0x28) || 0 == expectToken (pp, 0x29)) {
            return 0; /* tpt_fail */
        }
        if (0 != bExec) { *rbFnd = tptmain_CloseRasterPage (); }
        return 1;   // tpt_ok
    }

    public static unsafe int stmtOcrQuit (SByte** pp, int bExec) {
        if (0 == expectToken (pp, 0x28) || 0 == expectToken (pp, 0x29)) {
            return 0; /* tpt_fail */
        }
        if (0 != bExec) { qrastchrQuit (); }
        return 1;   // tpt_ok
    }

    public static unsafe int stmtGridProcessCells (SByte** pp, int bExec) {
        if (0 == expectToken (pp, 0x28) || 0 == expectToken (pp, 0x29)) {
            return 0; /* tpt_fail */
        }
        // The grid is processed only when euz exists; otherwise executing does nothing.
        if (0 != bExec && null != euz) {
            rastgridProcessTaggedCells (euz);
        }
        return 1;   // tpt_ok
    }

    public static unsafe int stmtGridDispose (SByte** pp, int bExec) {
        if (0 == expectToken (pp, 0x28) || 0 == expectToken (pp, 0x29)) {
            return 0; /* tpt_fail */
        }
        if (0 != bExec && null != euz) {
            // euz is set to null after disposal, so running the statement twice disposes only
            // once.
            rastgridDispose (euz);
            euz = null;
        }
        return 1;   // tpt_ok
    }

    public static unsafe int hah (SByte** pp, int bExec) {
        if (0 == expectToken (pp, 0x28) || 0 == expectToken (pp, 0x29)) {
            return 0; /* tpt_fail */
        }
        // Executing only sets evc to 1.
        if (0 != bExec) { evc = 1; }

        return 1;
    }
    public static unsafe int stmtWinFontsUsed (SByte** pp, int bExec, int* rbIfTrue) {
        if (0 == expectToken(pp, 0x28) || 0 == expectToken(pp, 0x29)) {
            return 0; /* tpt_fail */
        }
        if (0 != bExec) {
            *rbIfTrue = tptmain_win_dlfonts_used ();
        }
        return 1;
    }


    public static unsafe int hbn (SByte** pp, int bExec) {
        if (0 == expectToken(pp, 0x28) || 0 == expectToken(pp, 0x29)) {
            return 0; // tpt_fail;
        }
        if (0 != bExec && null != evz) {
            // Closing and nulling evz makes a repeated call do nothing.
            fclose (evz); evz = null;
        }

        return 1; // tpt_ok;
    }

    public static unsafe int hbp (SByte** pp, int bExec) {
        if (0 == expectToken (pp, 0x28) || 0 == expectToken (pp, 0x29)) {
            return 0; /* tpt_fail */
        }
        if (0 != bExec && null != exg) {
            // Closing and nulling exg makes a repeated call do nothing.
            fclose (exg); exg = null;
        }
        return 1;   // tpt_ok;
    }

    public static unsafe int findCharInSet (SByte* ps, SByte* pm, int* rinx) {
        int inx = 0;
        // Stops at the first character of ps that occurs in pm: ps "ab,c" with pm ",;" gives index
        // 2. With no match, or an empty pm, *rinx is strlen(ps) and the result is 0.
        while (0 != ps[inx]) {
            SByte* pchk = pm;
            for (; 0 != *pchk && (*pchk != ps[inx]); pchk++) {;}
            if (0 != *pchk) {
                break;
            }
            inx++;
        }
        *rinx = inx;
        return (0 != ps[inx]) ? 1 /* tpt_ok */ : 0; /* tpt_fail */
    }

    public static unsafe int findSubstring (SByte* ps, SByte* pm, int* rinx) {
        // A null or empty pm fails and reports strlen(ps) as the index.
        if ((SByte*)0 == pm || 0 == *pm) { *rinx = (int)strlen (ps); return 0; /* tpt_fail */ }

        int inx = 0;
        while (0 != ps[inx]) {
            SByte* pch = pm;
            int cinx = inx;
            // This match is case-sensitive, unlike findNoCase. The NUL at the end of ps differs
            // from any non-NUL in pm, so the compare never runs past ps. "hello" with "ll" gives
            // 2.
            while (0 != *pch && *pch == ps[cinx]) {
                cinx++;
                pch++;
            }
            if (0 == *pch) {
                break;
            }
            inx++;
        }
        *rinx = inx;
        return (0 != ps[inx]) ? 1 /* tpt_ok */ : 0; /* tpt_fail */
    }

    public static unsafe void postnetDigitBars (int cval, SByte* pd) {
        // All five entries are cleared first, because only set bars are written below.
        for (int ncharsentered = 0; ncharsentered < 5; ncharsentered++) { pd[ncharsentered] = 0; }
        {
            int ncharsentered = 0;

            // The five positions carry the PostNET weights 7, 4, 2, 1 and a filler. Zero is coded
            // as 11 = 7+4, giving 11000; 3 gives 00110 and 7 gives 10001, with the filler forced.
            if (0 == cval) { cval = 11; }             /* 0 is presented as 11 */
            if (cval >= 7) {
                cval -= 7;
                *pd = 1; ncharsentered++;
            }
            pd++;
            if (cval >= 4) {
                cval -= 4;
                *pd = 1; ncharsentered++;
            }
            pd++;
            if (cval >= 2) {
                cval -= 2;
                *pd = 1; ncharsentered++;
            }
            pd++;
            if (cval >= 1) {
                cval -= 1;
                *pd = 1; ncharsentered++;
            }
            pd++;

            if (2 > ncharsentered) { *pd = 1; }   /* force a second bar */
        }
    }



    //***************************************************************************

    /* USAGE NOTES: The pd buffer should be long enough to hold all of the bars
     *     required by the data string.  Each digit is 5 bars.  The bars begin and
     *     end with a single 1.
     */
    public static unsafe int postnetBars (SByte* ps, int bchk, SByte* pd, int* rnbars) {
        // The output is a frame bar, five entries per digit, an optional check digit and a closing
        // frame bar: "12345" with a check needs 2+25+5 = 32 entries.
        int inx = 0;
        int chksum = 0;

        pd[inx] = 1;
        inx++;
        while (true) {
            SByte sval = *ps;
            ps++;
            if ((SByte)0 == sval) { break; }   // end of string
            // A non-digit fails with pd partly written and *rnbars left unset.
            if ('0' > sval || '9' < sval) { return 0 /* tpt_fail */; }   // bad input character
            int bVal = sval - '0';
            // Only the running digit sum modulo 10 is kept. For "12345" the sum is 15, the
            // remainder 5, and the check digit (10-5)%10 = 5; a sum ending in 0 gives check digit
            // 0.
            chksum = (chksum + bVal) % 10;
            postnetDigitBars (bVal, &pd[inx]);
            inx = inx + 5;
        }
        if (0 != bchk) {
            postnetDigitBars ((10 - chksum) % 10, &pd[inx]);
            inx = inx + 5;
        }

        // An empty string still yields the two frame bars, or 7 entries with a check digit.
        pd[inx] = 1;
        inx++;
        *rnbars = inx;
        return 1/* tpt_ok */;
    }

    public static unsafe int stmtZumboxClose (SByte** pp, int bExec, int* rbFnd) {
        *rbFnd = 0;

        if (0 == expectToken(pp, 0x28  /* ( */) || 0 == expectToken(pp, 0x29  /* ) */)) {
            return 0; // tpt_fail;
        }

        if (0 != bExec) {
            zumboxutilClose ();
            *rbFnd = 1;
        }

        return 1/* tpt_ok */;
    }

    public static unsafe int stmtPrint2allQuit (SByte** pp, int bExec) {
        if (0 == expectToken(pp, 0x28) || 0 == expectToken(pp, 0x29)) {
            return 0; // tpt_fail;
        }
        if (0 != bExec) { print2allQuit (); }
        return 1 /* tpt_ok */;
    }



    public static unsafe int stmtSobjfreeDispose (SByte** pp, int bExec) {
        if (0 == expectToken(pp, 0x28  /* ( */) || 0 == expectToken(pp, 0x29  /* ) */)) {
            return 0; // tpt_fail;
        }
        // ewu is set to null after disposal, so a repeated call does nothing.
        if (0 != bExec && null != ewu) {
            sobjfreeDispose(ewu);
            ewu = null;
        }


        return 1 /* tpt_ok */;
    }



    // Returns the string of pInfo, or null if it is not present.
    public static unsafe SByte* infoSrcString (infoSrcR* pInfo) {
        return (0 == *(int*)((SByte*)pInfo + 4)) ? (SByte*)0 : *(SByte**)pInfo;
    }
    public static unsafe int infoSrcInt (infoSrcR* pInfo) {
        // Same layout as infoSrcString; an absent value reads as 0, the same as a stored 0.
        return (0 == *(int*)((SByte*)pInfo + 4)) ? 0 : *(int*)pInfo;
    }

    public static unsafe int stmtSedUseTiff (SByte** pp, int  /* BOOL */ bExec) {
        if (0 == expectToken (pp, 0x28) || 0 == expectToken (pp, 0x29)) {
            return 0; /* tpt_fail */
        }
        if (0 != bExec) { tptmain_sed_use_tiff (); }
        return 1;
    }

    public static unsafe int stmtRepeatFile (SByte** pp, int bExec) {
        if (0 == expectToken (pp, 0x28) || 0 == expectToken (pp, 0x29)) {
            return 0; /* tpt_fail */
        }
        // Executing always passes 1 to tptmain_set_repeat.
        if (0 != bExec) { tptmain_set_repeat (1); }
        return 1;  // tpt_ok
    }

    public static unsafe int stmtSedCloseDest (SByte** pp, int bExec) {
        if (0 == expectToken (pp, 0x28) || 0 == expectToken (pp, 0x29)) {
            return 0; /* tpt_fail */
        }
        if (0 != bExec) {
            tptmain_sed_closedest ();
        }

        return 1;  // tpt_ok
    }

    public static unsafe int findRecipeName(SByte* pname, int* pinx) {
        // Recipe names are searched before recipe variables, and || stops at the first kind that
        // matches.
        return (find_named_type(elemType.tpt_et_recipe, pname, pinx) != 0 || find_named_type(elemType.tpt_et_recipe_var, pname, pinx) != 0) ? 1 /* tpt_ok */ : 0 /* tpt_fail */;
    }

    public static unsafe int findGraphName(SByte* pname, int* pinx) {
        // Graph, lex and desc names are searched in that order, and the first kind found ends the
        // search.
        return (find_named_type(elemType.tpt_et_graph, pname, pinx) != 0 || find_named_type(elemType.tpt_et_lex, pname, pinx) != 0 || find_named_type(elemType.tpt_et_desc, pname, pinx) != 0) ? 1 /* tpt_ok */ : 0 /* tpt_fail */;
    }

    //***************************************************************************
    //*********************************************************************

    public static unsafe void tptParseGenChkCRC(uint* rCRC, uint* rPresent, uint* rCRC_AllSegs, int bAltMode) {
        // bAltMode picks between two sets of three fields; each is cast to uint, and all three
        // output pointers must be valid.
        if (0 != bAltMode) {
            *rCRC = (uint)ewo;
            *rCRC_AllSegs = (uint)evi;
            *rPresent = (uint)euy;
        }
        else {
            *rCRC = (uint)ewf;
            *rCRC_AllSegs = (uint)ewb;
            *rPresent = (uint)ewt;
        }
    }
}
