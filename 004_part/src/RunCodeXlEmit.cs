/*
 * Mixes small helpers that work on NUL-terminated byte strings (UNC prefixes, leaf names,
 * extensions, ($NAME) references, fixed-width digit fields) with conversions between a packed day
 * number counted from 1 January 1980 and decimal mmddyy. Several checks record their outcome in
 * the shared fmh block through setResultCode and hnc. Bytes go out through hpg, and sendWord,
 * readWord and readDword all use high-byte-first order. The inmemdlg functions build a dialog
 * template in movable global memory: inmemdlgOpen writes the header, the Add functions pass items
 * to hpp, inmemdlgGetHandle locks the template for use and inmemdlgDispose frees it. The xlemit
 * functions wrap a CXLEmit context whose CEmit buffer starts at 0x400 bytes and collects the
 * value, attribute and operator codes the xl methods write; xlemitGet reads it out and xlemitQuit
 * releases it.
 */
using System;

internal partial class Module1
{
    /// <summary>
    /// Recognises "($NAME)" at *pps, where NAME is one or more of [A-Za-z0-9_]. On success *pps is
    /// left on the closing ')', not past it, and *ppx gets the pathmacro_lookup result or null. The input is
    /// briefly written to, so it must be writable.
    /// </summary>
    internal static unsafe int parseVariableRef(pmC* pC, sbyte** pps, sbyte** ppx)
    {
        int tn;
        sbyte* sn;
        sbyte* tcSave = *((sbyte**)pps);
        int result;

        // Both bytes must match: 40 is '(' and 36 is '$'. Any other start returns 0 and leaves
        // *pps and *ppx untouched.
        if (40 != *tcSave || 36 != tcSave[1])
        {
            result = 0;
        }
        else
        {
            // tcSave now points at the first name character; sn walks over the name while tn
            // counts it, so "($AB_1)" gives tn = 4 with sn resting on ')'.
            tcSave += 2;
            tn = 0;
            sn = tcSave;
            while (true)
            {
                char c = (char)(*sn);
                if ((c < '\x0041' || c > '\x005a') && 
                    (c < '\x0061' || c > '\x007a') && 
                    (c < '\x0030' || c > '\x0039') &&
                    c != '_')
                {
                    break;
                }
                tn += 1;
                sn += 1;
            }
            // An empty name such as "($)", or a name ended by anything but ')', fails here, again
            // without touching the out parameters.
            if (tn > 0 && ')' == *sn)
            {
                result = 1;

                *sn = (sbyte)'\x0000';
                // The ')' has just been replaced by NUL, so pathmacro_lookup sees only NAME as a
                // terminated string. The ')' is restored right after, whatever the lookup
                // returned, and a zero return turns *ppx into null.
                if (0 == pathmacro_lookup(pC, tcSave, ppx))
                {
                    *((sbyte**)ppx) = null;
                }
                *sn = (sbyte)')';
                *((sbyte**)pps) = sn;
            }
            else
            {
                result = 0;
            }
        }

        return result;
    }
    /// <summary>
    /// Copies the leading two backslashes plus the server name that follows, up to the next
    /// backslash or the end, into pszDst as a NUL-terminated string. "\\srv\share\x" gives "\\srv"
    /// and returns 1. "\\\share" gives "\\" and returns 0, because no name characters were copied.
    /// Input that does not start with two backslashes, or is only "\\", returns 0 and leaves pszDst
    /// unwritten. pszDst needs room for the name plus three bytes.
    /// </summary>
    internal static unsafe int getUncPrefix(sbyte* pszDst, sbyte* pszSrc)
    {
        sbyte cc, t;
        sbyte *pc;
        sbyte *pp;
        int compCount;

        /*
         *      Copy the \\server part of a UNC path
         */
        if ('\\' == *pszSrc && '\\' == pszSrc[1])
        {
            pszSrc += 2;
            pc = pszSrc;
            if (0 != *pc)
            {
                *pszDst = (sbyte)'\\';
                // pszSrc[-1] is the second backslash of the prefix, so this also writes a
                // backslash.
                pszDst[1] = pszSrc[-1];
                compCount = 2;
                t = *pc;
                if (0 != t)
                {
                    cc = t; pp = pc;
                    for (; ; )
                    {
                        if ('\\' == cc)
                            break;
                        pszDst[compCount] = cc;
                        compCount += 1;
                        pp += 1;
                        t = *pp;
                        cc = t;
                        if (0 == t)
                            break;
                    }
                }
                pszDst[compCount] = (sbyte)'\x0000';
                // compCount starts at 2 for the two backslashes, so any value above 2 means at
                // least one server character was copied.
                return ((compCount > 2) ? 1 : 0);
            }
        }
        return 0;
    }
    internal static unsafe int PtRegCreateKeyA(HKEY__* hKey, sbyte* pKey, HKEY__** rKey)
    {
        return PtRegCreateKeyExA(hKey, pKey, rKey, 0);
    }
    /// <summary>
    /// psacc is read as four 32-bit slots. The values at byte offsets 0 and 4 go to FreeSid, the
    /// values at 8 and 12 go to LocalFree, and a zero slot is skipped. The slots keep their values
    /// afterwards, and the return is always null.
    /// </summary>
    internal static unsafe void* freeSecurityAttrs(sa_accR* psacc)
    {
        uint ptrSID, ptrACL;
        ptrSID = (uint)(*(int*)psacc);
        if (0u != ptrSID)
            FreeSid(ptrSID);

        ptrSID = (uint)(*(int*)((byte*)psacc + 4));
        if (0u != ptrSID)
            FreeSid(ptrSID);

        ptrACL = (uint)(*(int*)((byte*)psacc + 8));
        if (0u != ptrACL)
            LocalFree(ptrACL);

        ptrSID = (uint)(*(int*)((byte*)psacc + 12));
        if (0u != ptrSID)
            LocalFree(ptrSID);
        return null;
    }
    /// <summary>
    /// Same as rcsvcGetValidRuncodeVers, with the three trailing arguments fixed at 0, 1 and 0.
    /// </summary>
    internal static unsafe int rcsvcGetValidRuncode(sbyte* pszIniPath, sbyte* pszBaseKey, sbyte* pszProd, sbyte* pszSuppressKey, int* rResult, int* rOpts, int* rSerial, sbyte** rpszCompany)
    {
        return rcsvcGetValidRuncodeVers(pszIniPath, pszBaseKey, pszProd, pszSuppressKey, rResult, rOpts, rSerial, rpszCompany, 0, 1, 0);
    }
    internal static unsafe int rcsvcGetShortRCandCo(sbyte** rpRC, sbyte** rpCO)
    {
        sbyte c;
        sbyte* pScanRC;
        rcodeCtxR* pTmpRC;
        rcodeCtxR* pShortRC;
        rcodeCtxR* pLenShortRC;
        sbyte et;
        // The source string sits at byte offset 192 of the fmh block and the copy is built at
        // offset 320. The company string handed out below sits at offset 0x40.
        pLenShortRC = (rcodeCtxR*)((byte*)fmh + 192);
        pTmpRC = pLenShortRC;
        pShortRC = (rcodeCtxR*)((byte*)fmh + 320);
        do
        {
            et = ((sbyte*)pTmpRC)[0];
            ((sbyte*)((long)pShortRC - (long)pLenShortRC))[(long)pTmpRC] = et;
            pTmpRC = (rcodeCtxR*)((byte*)pTmpRC + 1);
        }
        while (0 != et);
        // Truncation works on the copy only and takes two scans: first to the first ':', then from
        // there to the first '-'. A NUL is written where the second scan stops, so "AB:12-XY"
        // becomes "AB:12". With no ':', the scan ends on the terminator and the whole string is
        // kept, and a '-' that comes before the ':' is ignored.
        pScanRC = (sbyte*)pShortRC;
        c = *pScanRC;
        if (0 != c)
        {
            while (':' != c)
            {
                pScanRC += 1;
                c = *pScanRC;
                if (0 == c)
                    break;
            }
        }
        if (0 != *pScanRC)
        {
            while ('-' != *pScanRC)
            {
                pScanRC += 1;
                if (0 == *pScanRC)
                    break;
            }
        }
        *pScanRC = (sbyte)'\x0000';
        // Either out pointer may be null and is then skipped; the method always returns 1.
        if (null != rpRC)
        {
            *((sbyte* *)rpRC) = (sbyte*)pShortRC;
        }
        if (null != rpCO)
        {
            *((sbyte**)rpCO) = (sbyte*)((byte*)fmh + 0x40);
        }
        return 1;
    }
    internal static unsafe void rcsvcPgLimPageDone()
    {
        // The page counter is the int at offset 0x3D0 (976) of fmh; rcsvcPgLimJobDone reads and
        // clears it.
        ++*((int*)((byte*)fmh + 0x3D0));
    }
    internal static unsafe void rcsvcPgLimJobDone()
    {
        // The count is reported and reset to 0 only when the int at offset 936 is nonzero.
        // Otherwise pages from later jobs keep adding to it. The same flag also gates the extra
        // step in setResultCode.
        if (0 != *((int*)((byte*)fmh + 936)))
        {
            rcsvcReportJobPages((uint)(*((int*)((byte*)fmh + 0x3D0))));
            *((int*)((byte*)fmh + 0x3D0)) = 0;
        }
    }
    /// <summary>
    /// Gives the same result as getUncPrefix for every input: two backslashes plus the server name,
    /// NUL-terminated. It returns 1 only when at least one name character followed the prefix.
    /// </summary>
    internal static unsafe int getServerPrefix(sbyte* pszDst, sbyte* pszSrc)
    {
        sbyte cc, t;
        sbyte* pc;
        sbyte* pp;
        int servCount;

        /*
         *              Copy the \\servname part of a UNC path
         */
        if ('\\' == *pszSrc && '\\' == pszSrc[1])
        {
            pszSrc += 2;
            pc = pszSrc;
            if (0 != *pc)
            {
                *pszDst = (sbyte)'\\';
                pszDst[1] = pszSrc[-1];
                servCount = 2;
                t = *pc;
                if (0 != t)
                {
                    cc = t; pp = pc;
                    for (; ; )
                    {
                        if ('\\' == cc)
                            break;

                        pszDst[servCount] = cc;
                        servCount += 1;
                        pp += 1;
                        t = *pp;
                        cc = t;
                        if (0 == t)
                            break;
                    }
                }
                pszDst[servCount] = (sbyte)'\x0000';
                return ((servCount > 2) ? 1 : 0);
            }
        }
        return 0;
    }
    internal static int testLocalPipe()
    {
        return rcrmTestLocalPipe();
    }
    internal static unsafe int isRelativePath(sbyte* ppath)
    {
        // Returns 0 for a non-empty path that starts with '\' or whose second character is ':', so
        // "C:file" also counts as absolute. Anything else, the empty string included, returns 1.
        // ppath[1] is only read when the first byte is not NUL.
        return (0 != (*ppath)) && ('\\' == *ppath || ':' == ppath[1]) ? 0 : 1;
    }
    internal static unsafe sbyte* getLeafName(sbyte *ppath)
    {
        sbyte ctmp;
        sbyte *cur_name  = ppath, leaf_name = ppath;
        // leaf_name moves past every ':' or '\', so the result is the text after the last one.
        // "C:\dir\a.txt" gives "a.txt", a trailing '\' gives an empty string, and a path with
        // neither character is returned whole. The result points into ppath; nothing is copied.
        for (ctmp = *ppath; ctmp != 0 ; ctmp = *(++cur_name))
        {
            if ((':' == ctmp) || ('\\' == ctmp))
                leaf_name = cur_name + 1;
        }
        return leaf_name;

    }
    internal static unsafe sbyte* getThreeCharExtension(sbyte* ppath)
    {
        sbyte* dotp, result;
        sbyte cc, cc2;
        sbyte* tmpp;

        dotp = null; 
        tmpp = ppath;
        result = null;
        cc = *tmpp;
        if (cc != 0)
        {
            cc2 = cc;
            do
            {
                // dotp tracks the last '.' in the current component only. A later ':' or '\'
                // clears it, so "a.b\file" has no extension.
                if (':' == cc2 || '\\' == cc2)
                {
                    dotp = null;
                }
                else if ('.' == cc2)
                {
                    dotp = tmpp + 1;
                }
                ++tmpp;
                cc2 = *tmpp;
            }
            while (cc2 != 0);
            if (dotp != null)
            {
                result = dotp;
                if (*dotp != 0)
                {
                    do
                    {
                        result += 1;

                    } while (*result != 0);
                }
                // The extension must be exactly three characters running to the end. "file.txt"
                // returns a pointer to "txt", while "file.html", "file." and "file" return null.
                if (3 == result - dotp)
                {
                    return dotp;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// ad packs a date as ((year - 1980) * 12 + month0) * 31 + day0, with month and day counted
    /// from zero; this unpacks it into decimal mmddyy. Because ad + (ad / 31) * 69 equals month0 *
    /// 100 + day0, adding 101 gives mm*100+dd. Subtracting yr/100 before the *100 and then adding
    /// yr leaves yr % 100. Example: 3786 gives tmp 10, yr 1990, remainder 66 and month0 2; then (66
    /// + 138 - 19 + 101) * 100 + 1990 = 30590, which is 03/05/90.
    /// </summary>
    internal static uint adToMmddyy(uint ad)
    {
        int yr;
        uint tmp;

        tmp = ad / 372;
        yr = (int)tmp + 1980;
        ad = ad - tmp * 372u;
        return ((ad + ((ad / 31u) * 69 - (uint)(yr / 100)) + 101) * 100 + (uint)yr);
    }
    /// <summary>
    /// This is the inverse of adToMmddyy. 30590 splits into month 3, day 5 and year 90. Two-digit
    /// years 70 to 99 map to 19xx and 00 to 69 map to 20xx, and any year before 1980 (so 70 to 79)
    /// is rejected. The result here is ((1990 - 1980) * 12 + 2) * 31 + 4 = 3786.
    /// </summary>
    internal static unsafe int mmddyyToAd(uint num, uint *rad)
    {
        int di, lo_yr, nsmonth, nsday;
        uint nyr, tmp;


        nyr = num / 10000u;
        nsmonth = (int)nyr - 1;
        num = num - nyr * 10000u;
        tmp = num / 100;
        nsday = (int)tmp - 1;
        lo_yr = (int)num - (int)tmp * 100;
       
        if (lo_yr >= 70)
        {
            di = 1900;
        }
        else
        {
            di = 2000;
        }
        lo_yr += di;
        // Casting to uint turns a month or day of 0 into a huge value, so only months 1 to 12 and
        // days 1 to 31 pass; the day is not checked against the month's length. On failure *rad is
        // not written and 0 is returned.
        if (
            (uint)nsmonth <= 11u && 
            (uint)nsday <= 30u && lo_yr >= 1980)
        {
            *rad = (uint)(((lo_yr - 1980) * 12 + nsmonth) * 31 + nsday);
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// An empty s returns 0 without counting. Otherwise *ppar goes up by one, and the field must be
    /// exactly ndigs decimal digits followed by ':'. The digits are folded into tmpUInt, so "0425:"
    /// with ndigs 4 gives 425. *rval is cleared first and is set only when hoh(s, 0) is also
    /// nonzero. Each failure increments *pinv and calls hnc with clpar: 0x02 for a wrong shape,
    /// 0x08 for a field hoh rejects. s itself is never advanced.
    /// </summary>
    internal static unsafe int parseCodeField(sbyte* s, int ndigs, int clpar, int* pinv, int* ppar, uint* rval)
    {
        int result, ndcnt;
        *rval = 0;
        if (*s == 0)
            return 0;
        result = 1;

        (*ppar) += 1;

        ndcnt = 0;
        uint tmpUInt = 0;
        sbyte tmpB;
        for(tmpB = *s; tmpB >= '\x0030'; tmpB = *(ndcnt+s))
        {
            if (tmpB > '\x0039')
             {
                break;
             }
             tmpUInt = (uint)tmpB + (tmpUInt * 10) - 48;
             ndcnt = ndcnt + 1;
        }
        if (ndcnt == ndigs && *(sbyte*)(ndcnt + (sbyte*)s) == (sbyte)'\x003a')
        {
            if (0 == hoh(s, 0))
            {
                hnc(clpar, 0x08);
                *pinv = *pinv + 1;
                result = 0;
            }
            else
            {
                *rval = (uint)tmpUInt;
            }
        }
        else
        {
            hnc(clpar, 0x02);
            *pinv = *pinv + 1;
            result = 0;
        }

        return result;
    }
    /// <summary>
    /// Writes pszKey = pszValue through WritePrivateProfileStringA. The section name is the string
    /// at offset 0x340 of fmh and the file is the one named by flz.
    /// </summary>
    internal static unsafe void writeIniValue(sbyte* pszKey, sbyte* pszValue)
    {
        WritePrivateProfileStringA((sbyte*)((byte*)fmh + 0x340), pszKey, pszValue, (sbyte*)flz);
    }
    /// <summary>
    /// Runs hnk and then hni on the paramR block at offset 908 of fmh, and returns what hni
    /// returns.
    /// </summary>
    internal static unsafe int reloadParams()
    {
        hnk((paramR*)((byte*)fmh + 908));
        return hni((paramR*)((byte*)fmh + 908));
    }
    /// <summary>
    /// Only a block whose first int is 2 is checked; any other value returns 0 at once. The int at
    /// +4 must not exceed the int at offset 964 of fmh, and the ints at +8 and +12 must not exceed
    /// ad_today, all compared unsigned. Only the first failing test is reported: it calls hnc with
    /// cls, cls+1 or cls+2, sets result code 11 or 12, and the method returns 1. A return of 0
    /// means every limit held.
    /// </summary>
    internal static unsafe int checkParamLimits(paramR* pp, int cls, uint ad_today)
    {
        int result;
        if (*(int*)pp != 2)
        {
            return 0;
        }

        if ((uint)(*(int*)((byte*)pp + 4)) > (uint)(*(int*)((byte*)fmh + 964)))
        {
            hnc(cls, 0x03);
            setResultCode(11);
            result = 1;
        }
        else if ((uint)(*(int*)((byte*)pp + 8)) > ad_today)
        {
            hnc(cls + 1, 0x07);
            setResultCode(12);
            result = 1;
        }
        else if ((uint)(*(int*)((byte*)pp + 12)) > ad_today)
        {
            hnc(cls + 2, 0x07);
            setResultCode(12);
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    /// <summary>
    /// Returns the larger of a and b as unsigned values. When they differ it clears *rZeroIfDiff
    /// and calls hnc with par + 0x28. It never writes a nonzero value, so the caller's earlier
    /// value survives when a and b match.
    /// </summary>
    internal static unsafe uint compareAndMax(uint a, uint b, int par, int* rZeroIfDiff)
    {
        uint c;
        if (a != b)
        {
            *rZeroIfDiff = 0;
            hnc(par + 0x28, 0x4);
        }
        if (a >= b)
        {
            c = a;
        }
        else
        {
            c = b;
        }
        return c;
    }
    /// <summary>
    /// Appends '\' after the last character unless the string is empty or already ends in '\' or
    /// ':'. "C:\dir" becomes "C:\dir\", while "C:" stays as it is. The buffer needs room for one
    /// more character plus the new terminator.
    /// </summary>
    internal static unsafe void assureBackslash(sbyte* p)
    {
        sbyte tc, t;
        int i;

        i = 0;
        t = *p;
        if (t != 0)
        {
            for (; ; )
            {
                tc = t;
                i = i + 1;
                p = p + 1;
                t = *p;
                if (t == 0)
                    break;
            }
            if (i != 0 && '\\' != tc && ':' != tc)
            {
                *p = (sbyte)'\\';
                p[1] = 0;
            }
        }
    }
    /// <summary>
    /// Uses the same packing as mmddyyToAd, with month and day counted from one. (1980 * 12 + 1) *
    /// 31 + 1 is 736592, so 1 January 1980 gives 0 and 5 March 1990 gives 3786. The result is
    /// truncated to 16 bits.
    /// </summary>
    internal static ushort dateToAd(int year, int month, int day)
    {
        return (ushort)((year * 12 + month) * 31 + day - 736592);
    }
    /// <summary>
    /// Stores res in the int at offset 896 of fmh. When the flag at offset 936 is set and the int
    /// at 1012 is 0, it also calls hnc(60, 9) and passes hmo()'s result to hnd. It always returns
    /// 0.
    /// </summary>
    internal static unsafe int setResultCode(int res)
    {
        *((int*)((byte*)fmh + 896)) = res;
        if (*((int*)((byte*)fmh + 936)) != 0 && *((int*)((byte*)fmh + 1012)) == 0)
        {
            hnc(60, 9);
            hnd(hmo());
        }
        return 0;
    }
    internal static unsafe void getAppDataDir(sbyte* rpath, int len)
    {
        sbyte* ldot;

        appdataGetAppDataFileName(null, rpath, (uint)len);
        // If hxv(rpath, '\\') returns a non-null pointer, the byte after that position is set to
        // NUL, so rpath keeps everything up to and including it. A null result empties rpath.
        ldot = hxv(rpath, '\\');
        if (0 != (nint)ldot)
        {
            ldot[1] = 0;
        }
        else
        {
            *rpath = 0;
        }
        return;
    }
    /// <summary>
    /// Reads at most nd leading decimal digits and succeeds only if exactly nd were there; what
    /// follows is not checked. "12345" with nd 3 gives 123 and returns 1. "12a" with nd 3 returns 0
    /// and leaves *rval unchanged. With nd 0 the call returns 1 and stores 0.
    /// </summary>
    internal static unsafe int readDigits(sbyte* p, int nd, int* rval)
    {
        int ndcnt;
        sbyte cc;
        int tmp;

        ndcnt = 0;
        tmp = 0;
        cc = *p;
        if (cc >= '0')
        {
            while (cc <= '9' && ndcnt < nd)
            {
                ndcnt += 1;
                tmp = (int)cc + tmp * 10 - 48;
                p += 1;
                cc = *p;
                if (cc < '0')
                    break;
            }
        }
        if (ndcnt != nd)
            return 0;
        *rval = tmp;
        return 1;
    }
    /// <summary>
    /// On success the caller's pointer moves past exactly nd characters; on failure it stays where
    /// it was.
    /// </summary>
    internal static unsafe int scanDigits(sbyte **ps, int nd, int *rval)
    {
        int result = readDigits(*((sbyte**)ps), nd, rval);
        if (result != 0)
        {
            *ps = *ps + nd;
        }
        return result;
    }
    /// <summary>
    /// The counter at offset 944 of fmh allows three failures. Calls that find 0, 1 or 2 increment
    /// it and return 1. From the fourth call on it stays at 3, result code 15 is set and 0 is
    /// returned. hnc(0x50, tcode) runs first, and on every path tcode is stored at offset 0x3B4
    /// before hom() runs.
    /// </summary>
    internal static unsafe int countTrialFailure(int tcode)
    {
        int result;
        uint tmp;
        int* pTrialCount;
        hnc(0x50, tcode);
        pTrialCount = (int*)((byte*)fmh + 944);
        tmp = (uint)(*pTrialCount);
        if (tmp < 0x03u)
        {
            result = 1;
            *pTrialCount = (int)tmp + 1;
        }
        else
        {
            result = 0;
            setResultCode(15);
        }
        *((int*)((byte*)fmh + 0x3B4)) = tcode;
        hom();
        return result;
    }
    /// <summary>
    /// Seeds fmm with wKey plus 0xd8d7, wrapping within 16 bits.
    /// </summary>
    internal static void startEncrypt(ushort wKey)
    {
        fmm = (ushort)(wKey + 0xd8d7);
    }
    /// <summary>
    /// Builds a 21-bit value from the string's length and the low five bits of its first three and
    /// last three characters. Each step multiplies the running value by 8 and adds the next 5-bit
    /// piece, so neighbouring pieces overlap instead of sitting in separate fields. The characters
    /// used are at positions 0, 1, 2, i-3, i-2 and i-1, where i is the length found by the first
    /// loop.
    /// </summary>
    internal static unsafe uint deriveFontUnlockCode(sbyte *s)
    {
        sbyte* p = s;
        sbyte cc = *p;
        if (cc != 0)
        {
            do
            {
                p = p + 1;
            } while (*p != 0);
        }
        int i = (int)(p - s);

        return (uint)((((((i * 8 + (cc & 0x1f)) * 8 +
            (s[1] & 0x1f)) * 8 +
            (s[2] & 0x1f)) * 8 +
            (s[i - 3] & 0x1f)) * 8 +
            (s[i - 2] & 0x1f)) * 8 +
            (s[i - 1] & 0x1f) & 0x1fffff);
    }
    /// <summary>
    /// Copies exactly n digit characters from *ppSrc to pDst and ends pDst with NUL. Only then does
    /// *ppSrc advance past them and 1 come back. A non-digit returns 0, leaving pDst partly written
    /// and unterminated and *ppSrc unchanged. With n 0 it writes only the terminator and returns 1.
    /// </summary>
    internal static unsafe int copyDigits(sbyte** ppSrc, sbyte *pDst, int n)
    {
        int result;
        sbyte* p = *ppSrc;

        if (n != 0)
        {
            do
            {
                n = n - 1;
                char c = (char)(*p);
                if (c < '\x0030' || c > '\x0039')
                {
                    result = 0;
                    return result;
                }
                *pDst = (sbyte)c;
                pDst = pDst + 1;
                p = p + 1;
            } while (n != 0);
        }
        *pDst = 0;
        *ppSrc = p;
        result = 1;
        return result;
    }
    internal static unsafe int twoDigitValue(sbyte *p)
    {
        // 0x210 is 528, which is '0' * 11, so subtracting it removes the character offset from
        // both digits: "47" gives 55 + 520 - 528 = 47. The bytes are not checked to be digits.
        return ((p[1]) + (*p) * 10) - 0x210;
    }
    /// <summary>
    /// Returns 0 only when the string ends in exactly three digits preceded by '-', at least one
    /// character comes before that '-', and the three digits read below 800. Every other string,
    /// the empty one included, returns 1. "AB-123" gives 0, while "AB-900", "-123" and "AB-1234"
    /// give 1.
    /// </summary>
    internal static unsafe int checkSerialSuffix(sbyte *p)
    {
        sbyte cc;
        int si, pos, isnum1938, ineg;
        int i;

        si = 0;
        if (*p != 0)
        {
            do
            {
                si = si + 1;
            } while (p[si] != 0);
        }
        i = si + (-1);
        pos = 0;
        ineg = 1;
        isnum1938 = 0;
        if (i > -1)
        {
            // Walking back from the last character, pos gathers the trailing digits with ineg as
            // the place value, and isnum1938 counts them. cc keeps the character that stopped the
            // walk; it is still a digit when the walk reached the start.
            do
            {
                cc = p[i];
                if ((char)cc < '\x0030' || (char)cc > '\x0039')
                {
                    break;
                }
                pos = ((char)cc - '0') * ineg + pos;
                ineg = ineg * 10;
                i = i + (-1);
                isnum1938 = isnum1938 + 1;
            } while (-1 < i);
            if ((0 < i && 3 == isnum1938 && cc == '-') &&
                (pos < 800))
            {
                return 0;
            }
        }
        return 1;
    }
    /// <summary>
    /// Starts a run: fmq holds the full seed, fmo its low 16 bits, and fmp is reset to 0.
    /// crcGenFromStreamFinish reads the value back from fmq.
    /// </summary>
    internal static void crcGenFromStreamInit(uint seed)
    {
        fmq = seed;
        fmo = (ushort)seed;
        fmp = 0;
    }
    internal static unsafe void crcGenFromStreamFinish(uint *rval)
    {
        // hpa() runs first whenever fmp is above 0; only after that is fmq stored in *rval.
        if (fmp > 0)
        {
            hpa();
        }

        *rval = fmq;
    }
    /// <summary>
    /// fnd at -1 means there is nothing to cancel. Otherwise fmz is cleared, 22 goes out through
    /// hpg followed by fnd as two bytes, hpe(fmz, 1) runs, and fnd is set to -1, so a second call
    /// does nothing.
    /// </summary>
    internal static void rcrmJobCancel()
    {
        if (fnd >= 0)
        {
            fmz = 0;
            hpg(22);
            sendWord(fnd);
            hpe(fmz, 1);
            fnd = -1;
        }
        return;
    }
    internal static unsafe void closeJobHandle()
    {
        // fnj uses -1 as its closed marker. Resetting it after CloseHandle makes a repeat call do
        // nothing.
        if (fnj != (_HANDLE*)unchecked((long)(-1)))
        {
            CloseHandle(fnj);
            fnj = (_HANDLE*)unchecked((long)(-1));
        }
        return;
    }
    internal static unsafe void sendString(sbyte *pszStr)
    {
        sbyte cc;
        // Each byte of the string goes through hpg, followed by one 0, so the receiver gets the
        // terminator too.
        for(cc = *pszStr; cc != 0; cc = *pszStr)
        {
            hpg((byte)cc);
            pszStr = pszStr + 1;
        }
        hpg(0);
    }
    internal static void sendWord(int val)
    {
        // High byte first: 0x1234 goes out as 0x12 then 0x34. Only the low 16 bits of val are
        // sent.
        hpg((byte)(val>>8)); 
        hpg((byte)val);
    }
    internal static unsafe int readWord(byte *ps)
    {
        // Reads the two bytes high first, the order sendWord uses: 0x01 0x02 gives 258.
        return ((*ps << 8) + ps[1]);
    }
    internal static unsafe int readDword(byte *ps)
    {
        // Reads four bytes, most significant first: 0x00 0x00 0x01 0x00 gives 256. A first byte of
        // 0x80 or more gives a negative int.
        return (((((int)((*ps << 8) + ps[1])) << 8) + ps[2]) << 8) + ps[3];
    }

    /// <summary>
    /// Builds a dialog template in movable global memory for the given rectangle and title, and
    /// returns a privR record that tracks it. The Add functions, inmemdlgGetHandle and
    /// inmemdlgDispose all take that record. The record fields used here are: +0 the memory handle,
    /// +4 the locked pointer or null, +8 the capacity in bytes, +12 the bytes used so far rounded
    /// up to a multiple of 4, and +16 the unrounded header size.
    /// </summary>
    internal static unsafe void* inmemdlgOpen(tagRECT *pR, sbyte *pszTitle)
    {
        privR *pResult;
        DLGTEMPLATE *dialog_template;
        int tmpVariable;
        int newBytes;
        void *handleToMemory;
        int titleStrLen;

        pResult = (privR *)GlobalAlloc((uint)0x40u, 0x14u);
        if (null != pResult)
        {
            titleStrLen = lstrlenA(pszTitle);
            // The header holds 22 bytes of fixed fields, then the title as UTF-16, then 2 more
            // bytes. "Abc" needs 30 bytes: 30 is stored at +16 and 32 at +12, so the next item
            // starts on a 4-byte boundary. The block gets 1024 bytes more than the rounded size.
            newBytes = (titleStrLen * 2) + 24;
            *(int*)((byte*)pResult + 12) = newBytes;
            *(int*)((byte*)pResult + 16) = newBytes;
            tmpVariable = newBytes % 4;
            if (0 != tmpVariable)
            {
                *(int*)((byte*)pResult + 12) = ((newBytes - tmpVariable) + 4);
            }
            tmpVariable = *(int*)((byte*)pResult + 12) + 1024;
            *(int*)((byte*)pResult + 8) = tmpVariable;
            handleToMemory = GlobalAlloc(0x42u, (uint)tmpVariable);
            *(void**)pResult = handleToMemory;
            if (handleToMemory != null)
            {
                // Lays out the DLGTEMPLATE header: the style, a zero extended style, an item count
                // of 0 at +8, then position and size from the rectangle. Width is right minus left
                // and height is bottom minus top, and all four are halved by
                // inmemdlgForUpToTwoShorts. The zero words at +18 and +20 mean no menu and the
                // default class. The title text starts at +22.
                dialog_template = (DLGTEMPLATE*)inmemdlgLock(pResult);
                *(int*)((byte*)dialog_template + 4) = 0;
                *(int*)dialog_template = -1865938816;
                *(short*)((byte*)dialog_template + 8) = 0;
                *(short*)((byte*)dialog_template + 10) = (short)inmemdlgForUpToTwoShorts(((int*)pR)[0]);
                *(short*)((byte*)dialog_template + 12) = (short)inmemdlgForUpToTwoShorts(((int*)pR)[1]);
                *(short*)((byte*)dialog_template + 14) = (short)inmemdlgForUpToTwoShorts(((int*)pR)[2] - ((int*)pR)[0]);
                *(short*)((byte*)dialog_template + 16) = (short)inmemdlgForUpToTwoShorts(((int*)pR)[3] - ((int*)pR)[1]);
                *(short*)((byte*)dialog_template + 18) = 0;
                *(short*)((byte*)dialog_template + 20) = 0;
                MultiByteToWideChar(0u, 1u, pszTitle, titleStrLen, (char*)((byte*)dialog_template + 22), 1024);
            }
            else
            {
                // If the template block cannot be allocated, the record is freed and null is
                // returned.
                GlobalFree((void*)pResult);
                pResult = null;
            }
        }
        // The template is unlocked before returning, on success too, so +4 stays null until the
        // next inmemdlgLock. For a null record this call does nothing.
        inmemdlgUnlock(pResult);
        return pResult;
    }
    internal static unsafe void inmemdlgDispose(void *pHandle)
    {
        // Unlocking first drops the cached pointer; then the template block and the record are
        // freed. A null handle is ignored.
        if (pHandle != null)
        {
            inmemdlgUnlock((privR*)pHandle);
            GlobalFree(*(void**)pHandle);
            GlobalFree(pHandle);
        }
    }
    internal static unsafe void *inmemdlgGetHandle(void *pHandle)
    {
        // Locks the template and returns its address. The lock stays cached in the record until
        // inmemdlgUnlock or inmemdlgDispose.
        return inmemdlgLock((privR*)pHandle);
    }
    internal static unsafe int inmemdlgAddButton(void *pHandle, tagRECT *pR, sbyte *pszTitle, int id)
    {
        // Button, checkbox and static all go through hpp. They differ only in the class value (128
        // or 130) and the last argument, and the static item uses an id of -1.
        return hpp(pHandle, pR, pszTitle, id, 128, 0);
    }
    internal static unsafe int inmemdlgAddCheckBox(void *pHandle, tagRECT *pR, sbyte *pszTitle, int id)
    {
        return hpp(pHandle, pR, pszTitle, id, 128, 3);
    }
    internal static unsafe int inmemdlgAddStatic(void *pHandle, tagRECT *pR, sbyte *pszTitle)
    {
        return hpp(pHandle, pR, pszTitle, -1, 130, 0);
    }

    internal static unsafe void *inmemdlgLock(privR *pv)
    {
        if (0 != (nint)pv)
        {
            // GlobalLock runs only when no pointer is cached at +4. Repeated calls therefore reuse
            // one lock, and a single inmemdlgUnlock releases it.
            if (null == *(void**)((byte*)pv + 4))
            {
                *(void**)((byte*)pv + 4) = GlobalLock(*(void**)pv);
            }
            return *(void**)((byte*)pv + 4);
        }
        return null;
    }
    internal static unsafe void inmemdlgUnlock(privR* pv)
    {
        if (pv != null)
        {
            if (null != *(void**)((byte*)pv + 4))
            {
                GlobalUnlock(*(void**)pv);
                *(void**)((byte*)pv + 4) = null;
            }
        }
    }
    /// <summary>
    /// The block grows when used + nneed would pass capacity, to used + nneed + 1024 bytes; it is
    /// unlocked first. Example: 32 used, 1056 capacity and 1100 needed gives 2156. On success the
    /// method returns the address at the old used offset and advances used by nneed. A failed
    /// GlobalReAlloc returns null and keeps the old handle and sizes, with the block left unlocked.
    /// </summary>
    internal static unsafe void *inmemdlgReallocateMemToHoldAdditionalBytes(privR *pv, int nneed)
    {
        sbyte *ppt;
        int ptoff;

        if (0 == (nint)pv)
        {
            return null;
        }
        else if (*(int*)((byte*)pv + 12) + nneed > *(int*)((byte*)pv + 8))
        {
            inmemdlgUnlock(pv);
            void *tmp;
            int tmpLoc = nneed + *(int*)((byte*)pv + 12) + 0x400;
            tmp = GlobalReAlloc(*(void**)pv, (uint)tmpLoc, 0x42u);
            if (0 == (nint)tmp)
            {
                return null;
            }
            *(int*)((byte*)pv + 8) = tmpLoc;
            *(void**)pv = tmp;
        }
        ppt = (sbyte*)inmemdlgLock(pv);
        if (ppt != null)
        {
            ptoff = *(int*)((byte*)pv + 12);
            ppt = ptoff + ppt;
            *(int*)((byte*)pv + 12) = ptoff + nneed;
        }
        return ppt;
    }
    internal static int inmemdlgForUpToTwoShorts(int dim)
    {
        // dim * 2 / 4 halves dim, truncating toward zero: 101 gives 50 and -3 gives -1.
        return dim * 2 / 4;
    }
    internal static unsafe int inmemdlgDialogCallBackProc(HWND__ *hDlg, uint message, uint wParam, int lParam)
    {
        int result;
        uint tmpBool;
        int BtnCheckedState;

        // Message 0x110 returns 1. For 0x111 the whole wParam is matched. A value of 1 ends the
        // dialog with 2 when control 3 is checked and with 1 when it is not. A value of 2 ends it
        // with 0, and 3 is accepted without closing. Any other wParam, and any other message,
        // returns 0.
        switch (message)
        {
            case 0x110:
                return 1;
            case 0x111:
                switch (wParam)
                {
                    case 1:
                        tmpBool = IsDlgButtonChecked(hDlg, 3);
                        if (tmpBool == 0u)
                        {
                            BtnCheckedState = 1;
                        }
                        else
                        {
                            BtnCheckedState = 2;
                        }
                        result = BtnCheckedState;
                        EndDialog(hDlg, result);
                        return 1;
                    case 2:
                        EndDialog(hDlg, 0);
                        return 1;
                    case 3:
                        return 1;
                    default:
                        return 0;
                }
        }
    
        return 0;
    }
    internal static unsafe int xlemitInit(void** rpCtx)
    {
        int result;
        CXLEmit *tmpZ;
        CXLEmit *heapAlloc;
        bool constructed;
        
        // Allocates the 0x458-byte CXLEmit and builds it with 0 for bBigEndian. The finally block
        // frees the memory only if construction threw. Whenever the call returns, *rpCtx receives
        // the result, and the return value is 1 for a non-null context.
        tmpZ = (CXLEmit *)@new(0x458u);
        constructed = false;
        try
        {
            if (null != tmpZ)
            {
                heapAlloc = xlConstruct(tmpZ, 0);
            }
            else
            {
                heapAlloc = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed) { delete((void*)tmpZ); }
        }
        *((CXLEmit**)rpCtx) = heapAlloc;
        if (null == heapAlloc)
        {
            result = 0;
        }
        else
        {
            result = 1;
        }
        return result;
    }
    internal static unsafe void xlemitQuit(void *pCtx)
    {
        // Releases the emitter's buffer through xlDestruct and then frees the context itself. A
        // null context is ignored.
        if (0 != (nint)pCtx)
        {
            xlDestruct((CXLEmit*)pCtx);
            delete(pCtx);
        }
        return;
    }
    internal static unsafe int xlemitReset(void *pCtx)
    {
        // Each xlemit wrapper from here on returns 0 for a null context. Otherwise it forwards the
        // call and returns 1 or the xl method's result.
        if (0 != (nint)pCtx)
        {
            xlReset((CXLEmit*)pCtx);
            return 1;
        }
        return 0;
    }
    internal static unsafe int xlemitGet(void *pCtx, byte **rpData, int *rnBytes)
    {
       if (0 != (nint)pCtx)
       {
            // *rpData points into the emitter's own buffer, with no copy, and *rnBytes is the
            // count used so far.
            xlGetData((CXLEmit*)pCtx, rpData, rnBytes);
            return 1;
       }
       return 0;
    }
    internal static unsafe int xlemitComment(void *pCtx, sbyte *pComment)
    {
        if (0 != (nint)pCtx)
        {
            return xlComment((CXLEmit*)pCtx, pComment);
        }
        return 0;
    }
    internal static unsafe int xlemitPushGS(void *pCtx)
    {
        if (0 != (nint)pCtx)
        {
             return xlPushGS((CXLEmit*)pCtx);
        }
        return 0;
    }
    internal static unsafe int xlemitPopGS(void *pCtx)
    {
        if (0 != (nint)pCtx)
        {
            return xlPopGS((CXLEmit*)pCtx);
        }
        return 0;
    }
    internal static unsafe int xlemitSetFont(void *pCtx, sbyte *pname, int size, int sset, int rotcw)
    {
        if (0 != (nint)pCtx)
        {
            return xlSetFont((CXLEmit*)pCtx, pname, size, sset, rotcw);
        }
        return 0;
    }
    internal static unsafe int xlemitTextFill(void *pCtx, int bBlack)
    {
        if (0 != (nint)pCtx)
        {
            return xlTextFill((CXLEmit*)pCtx, bBlack);
        }
        return 0;
    }
    internal static unsafe int xlemitText(void* pCtx, sbyte* pstr, int x, int y)
    {
        if (0 != (nint)pCtx)
        {
            return xlText((CXLEmit*)pCtx, pstr, x, y);
        }
        return 0;
    }
    internal static unsafe int xlemitRectFill(void *pCtx, int bBlack)
    {
        if (0 != (nint)pCtx)
        {
            return xlFill((CXLEmit*)pCtx, bBlack);
        }
        return 0;
    }
    internal static unsafe int xlemitRect(void *pCtx, int x, int y, int w, int h)
    {
        if (0 != (nint)pCtx)
        {
            return xlRect((CXLEmit*)pCtx, x, y, w, h);
        }
        return 0;
    }
    internal static unsafe int xlemitOmrDims(void* pCtx, int width, int thickness, int xleft, int ytop, int yspacing, int num_marks)
    {
        if (0 != (nint)pCtx)
        {
            return xlOmrDims((CXLEmit*)pCtx, width, thickness, xleft, ytop, yspacing, num_marks);
        }
        return 0;
    }
    internal static unsafe int xlemitOmr(void* pCtx, int bits_lsb_top)
    {
        if (0 != (nint)pCtx)
        {
            return xlOmr((CXLEmit*)pCtx, bits_lsb_top);
        }
        return 0;
    }
    internal static unsafe int xlemitPostnetDims(void* pCtx, int barwd, int spacewd, int tallht, int shortht, int bcheck)
    {
        if (0 != (nint)pCtx)
        {
            return xlPostnetDims((CXLEmit*)pCtx, barwd, spacewd, tallht, shortht, bcheck);
        }
        return 0;
    }
    internal static unsafe int xlemitPostnet(void *pCtx, sbyte *pstr, int x, int y)
    {
        if (0 != (nint)pCtx)
        {
            return xlPostnet((CXLEmit*)pCtx, pstr, x, y);
        }
        return 0;
    }
    internal static unsafe int xlemitBC39Dims(void *pCtx, int narrow, int thick, int len, int ulx, int uly, int nrotcw, int bcheck)
    {
        if (0 != (nint)pCtx)
        {
            return xlBC39Dims((CXLEmit*)pCtx, narrow, thick, len, ulx, uly, nrotcw, bcheck);
        }
        return 0;
    }
    internal static unsafe int xlemitBC39(void* pCtx, sbyte* pszEncode)
    {
        if (0 != (nint)pCtx)
        {
            return xlBC39((CXLEmit*)pCtx, pszEncode);
        }
        return 0;
    }
    /// <summary>
    /// CEmit layout: +0 is the data block address held in an int, +4 the bytes used, and +8 the
    /// capacity, fixed here at 0x400.
    /// </summary>
    internal static unsafe CEmit *bufConstruct(CEmit *a)
    {
       *((int *)((byte*)a + 8)) = 0x400;
       *((int *)a) = (int)@new(0x400u);
       bufReset(a);
       return a;
    }
    internal static unsafe void bufDestruct(CEmit *a)
    {
        void* ad;

        ad = (void*)*((int*)a);
        if (ad != null)
        {
            delete(ad);
            *((int*)a) = 0;
        }
    }
    internal static unsafe void bufGetData(CEmit *a, byte **rpData, int *rnBytes)
    {
       *((byte**)rpData) = (byte*)*((int*)a);
       *rnBytes = *((int*)((byte*)a + 4));
    }
    internal static unsafe void bufReset(CEmit *a)
    {
        *((int *)((byte*)a + 4)) = 0;
        return;
    }
    /// <summary>
    /// The used count moves only when the request fits; the buffer never grows. For example, 1000
    /// used plus 30 requested against 1024 returns 0 and leaves the count alone. No address is
    /// returned.
    /// </summary>
    internal static unsafe int bufReserve(CEmit* a, int nBytes)
    {
        int result, tmp;

        tmp = nBytes + *((int*)((byte*)a + 4));
        if (tmp > *((int*)((byte*)a + 8)))
        {
            result = 0;
        }
        else
        {
            result = 1;
            *((int*)((byte*)a + 4)) = tmp;
        }
        return result;
    }
    /// <summary>
    /// Allocates and builds the 12-byte CEmit buffer, then stores it at +0 and the byte-order flag
    /// at +4. If the allocation returns null, the buffer pointer stays null. The finally block
    /// frees the raw memory only when bufConstruct threw.
    /// </summary>
    internal static unsafe CXLEmit *xlConstruct(CXLEmit *a, int bBigEndian)
    {
        CEmit *pTmp;
        CEmit* result;
        bool constructed;

        pTmp = (CEmit*)@new(12u);
        constructed = false;
        try
        {
            if (null != pTmp)
            {
                result = bufConstruct(pTmp);
            }
            else
            {
                result = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed) { delete((void*)pTmp); }
        }
        *((CEmit **)a) = result;

        *((int*)((byte*)a + 4)) = bBigEndian;
        return a;
    }
    internal static unsafe void xlDestruct(CXLEmit *a)
    {
        CEmit *ad_de;
        
        // Frees the buffer's data, then the CEmit, and nulls the pointer so a repeat call does
        // nothing.
        ad_de = *((CEmit**)a);
        if (null != ad_de)
        {
            bufDestruct(ad_de);
            delete((void*)ad_de);
            *((CEmit**)a) = null;
        }
    }
    internal static unsafe void xlReset(CXLEmit *a)
    {
        bufReset(*((CEmit**)a));
    }
    internal static unsafe void xlGetData(CXLEmit *a, byte **rpData, int *rnBytes)
    {
        bufGetData(*((CEmit**)a), rpData, rnBytes);
    }
    internal static unsafe int xlComment(CXLEmit *a, sbyte *pComment)
    {
        // Each sequence below writes the values first, then the attribute tag that names them,
        // then the operator that uses them. Changing that order changes the output stream.
        xlCommentData(a, pComment);
        xlAttr(a, 129);
        xlOp(a, 71);
        return 1;
    }
    internal static unsafe int xlPushGS(CXLEmit *a)
    {
        // Writes operator 97, then three value, attribute and operator groups: 100 by 100, 0, and
        // what xlScaleOne writes. It ends with operator 105; xlPopGS writes only operator 96.
        xlOp(a, 97);
        xlOp(a, 116);
        xlSInt16XY(a, 0x64, 0x64);
        xlAttr(a, 42);
        xlOp(a, 117);
        xlSInt16(a, 0);
        xlAttr(a, 41);
        xlOp(a, 118);
        xlScaleOne(a);
        xlAttr(a, 43);
        xlOp(a, 119);
        xlOp(a, 105);
        return 1;
    }
    internal static unsafe int xlPopGS(CXLEmit* a)
    {
        xlOp(a, 96);
        return 1;
    }
    internal static unsafe int xlTextFill(CXLEmit *a, int bBlack)
    {
        return xlFill(a, bBlack);
    }
    internal static unsafe int xlText(CXLEmit *a, sbyte *pstr, int x, int y)
    {
        int t, sizes_1;

        // The int at +12 picks the sign for the spacing array and the attribute id that tags it: 1
        // gives +1 and 0xB0, 2 gives -1 and 0xAF, 3 gives -1 and 0xB0, and any other value gives
        // +1 and 0xAF.
        switch (*((int*)((byte*)a + 12)))
        {
            case 1:
                sizes_1 = 1;
                t = 0xB0;
                break;
            case 2:
                sizes_1 = -1;
                t = 0xAF;
                break;
            case 3:
                sizes_1 = -1;
                t = 0xB0;
                break;
            default:
                sizes_1 = 1;
                t = 0xAF;
                break;
        }

        // Writes the position, then the string bytes under attribute 171, then the per-character
        // spacing under the chosen attribute, with operator 168 last.
        xlSInt16XY(a, x, y);
        xlAttr(a, 76);
        xlOp(a, 107);
        xlUByteArray(a, pstr);
        xlAttr(a, 171);
        xlSpacingArray(a, pstr, sizes_1);
        xlAttr(a, t);
        xlOp(a, 168);
        return 1;
    }
    internal static unsafe int xlFill(CXLEmit *a, int bBlack)
    {
        int gray;

        xlUByte(a, 1);
        xlAttr(a, 3);
        xlOp(a, 106);
        // A nonzero bBlack gives gray 0 and zero gives 255; all the other values written are
        // fixed.
        if (bBlack == 0)
        {
            gray = 255;
        }
        else
        {
            gray = 0;
        }
        xlUByte(a, gray);
        xlAttr(a, 9);
        xlOp(a, 99);
        xlUByte(a, 0);
        xlAttr(a, 45);
        xlOp(a, 120);
        xlUByte(a, 0);
        xlAttr(a, 45);
        xlOp(a, 124);
        xlUByte(a, 252);
        xlAttr(a, 44);
        xlOp(a, 123);
        return 1;
    }
    internal static unsafe int xlRect(CXLEmit *a, int x, int y, int w, int h)
    {
        xlOp(a, 0x85);
        // The corners are the top-left point and the top-left plus the size: x 10, y 20, w 5 and h
        // 3 give the box 10,20 to 15,23.
        xlSInt16Box(a, x, y, x + w, y + h);
        xlAttr(a, 66);
        xlOp(a, 161);
        xlOp(a, 134);
        return 1;
    }
    internal static unsafe int xlOmrDims(CXLEmit* a, int width, int thickness, int xleft, int ytop, int yspacing, int num_marks)
    {
        *((int*)((byte*)a + 1040)) = width;
        *((int*)((byte*)a + 1044)) = thickness;
        *((int*)((byte*)a + 1048)) = xleft;
        *((int*)((byte*)a + 1052)) = ytop;
        *((int*)((byte*)a + 1056)) = yspacing;
        *((int*)((byte*)a + 1060)) = num_marks;
        return 1;
    }
    /// <summary>
    /// Draws one rectangle per set bit, low bit first at ytop, with each later slot yspacing
    /// further along y. Every rectangle sits at xleft and is width by thickness. With bits 0b101,
    /// three marks, ytop 100 and spacing 20, rectangles go at y 100 and 140. Clear bits still
    /// advance the position.
    /// </summary>
    internal static unsafe int xlOmr(CXLEmit* a, int bits_lsb_top)
    {
        int bitand, num_marksFine, countVal;
        countVal = 0;

        bitand = 1;
        num_marksFine = *((int*)((byte*)a + 1052));
        if (0 < *((int*)((byte*)a + 1060)))
        {
            do
            {
                if (0 != (bitand & bits_lsb_top) && 0 == xlRect(a, *((int*)((byte*)a + 1048)), num_marksFine,
                                                    *((int*)((byte*)a + 1040)), *((int*)((byte*)a + 1044))))
                {
                    return 0;
                }
                countVal += 1;
                num_marksFine = *((int*)((byte*)a + 1056)) + num_marksFine;
                bitand = bitand << 1;
            }
            while (countVal < *((int*)((byte*)a + 1060)));
        }
        return 1;
    }
}
