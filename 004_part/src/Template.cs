#pragma warning disable
using System;
using System.Runtime.InteropServices;

/*
** The template (TPT) runtime pieces and the stream editor ("sed") that no file holds, written from
** their callers.
*/
internal unsafe partial class Module1
{
    /*--stream editor------------------------------------------------------*/

    /* write to the sed output stream */
    public static unsafe int sedWrite(void* p, int nbytes)
    {
        if (null == sedOut) { return 0; }
        if (nbytes <= 0) { return 1; }
        return (fwrite(p, (uint)nbytes, 1u, sedOut) == 1u) ? 1 : 0;
    }

    /* copy n bytes (or all that is left when bAll) of f to the sed output */
    public static unsafe int sedCopyFile(_iobuf* f, uint n, int bAll)
    {
        if (null == f) { return 0; }
        byte* buf = (byte*)malloc(0x8000u);
        if (null == buf) { return 0; }
        int ok = 1;
        while (0 != ok && (0 != bAll || n > 0u)) {
            uint want = (0 != bAll || n > 0x8000u) ? 0x8000u : n;
            uint got = fread(buf, 1u, want, f);
            if (0u == got) {
                if (0 == bAll) { ok = 0; }
                break;
            }
            ok = sedWrite(buf, (int)got);
            if (0 == bAll) { n -= got; }
        }
        free(buf);
        return ok;
    }

    /* before the first copy: save the interpreter environment of the region start */
    private static void* sedEnv;

    public static unsafe void sedSaveRegionEnv()
    {
        void* p = sedEnv;
        sedSaveEnviron(&p);
        sedEnv = p;
    }

    public static unsafe void tptmain_sed_closedest()
    {
        sedDestClose();
        sedActive = 0;
        sedStage = esed_stage.esed_none;
    }

    /* the sed output goes to a TIFF: the page bitmap is written instead of the PCL */
    private static int sedUseTiff;

    public static void tptmain_sed_use_tiff()
    {
        sedUseTiff = 1;
    }

    /* run the current input file again */
    public static void tptmain_set_repeat(int bRepeat)
    {
        if (0 != bRepeat) { repeat_mult_filename(); }
    }

    /* Windows soft fonts downloaded by the job: the stand-in interpreter downloads none */
    public static int tptmain_win_dlfonts_used()
    {
        return 0;
    }

    /* the page bitmap is closed by the interpreter after the template ran; 1 when one was open */
    public static unsafe int tptmain_CloseRasterPage()
    {
        int bOpen = (null != pageBitmap) ? 1 : 0;
        pageBitmap = null;
        return bOpen;
    }

    /* keep the grid page after the page is done */
    private static int gridKeepPage;

    public static void tnxextractGridKeepPage()
    {
        gridKeepPage = 1;
    }

    /* the IBL placement offsets (1/1000 inch) changed: move the fields (1/100 inch) by the change */
    private static int iblAppliedX, iblAppliedY;

    public static unsafe void moveFieldsByIbl()
    {
        int dx = (dgz - iblAppliedX) / 10, dy = (dgq - iblAppliedY) / 10;
        for (int i = 0; i < feo; i++) {
            rectR* r = get_rect(i);
            r->x += dx; r->w += dx;
            r->y += dy; r->h += dy;
        }
        iblAppliedX = dgz;
        iblAppliedY = dgq;
    }

    /* build "path\base.ext" into pDst; create the folder when asked */
    public static unsafe int buildOutputPath(SByte* pDst, SByte* path, SByte* basename, SByte* pExt, int bCreateDir)
    {
        string p = (null == path) ? "" : new string(path);
        string b = (null == basename) ? "" : new string(basename);
        if (p.Length > 0 && 0 != bCreateDir) {
            try { System.IO.Directory.CreateDirectory(p); } catch (Exception) { return 0; }
        }
        if (p.Length > 0 && !p.EndsWith("\\") && !p.EndsWith("/")) { p += System.IO.Path.DirectorySeparatorChar; }
        string e = (null == pExt) ? "" : new string(pExt);
        if (e.Length > 0 && e[0] != '.') { e = "." + e; }
        if (0 != b.Length) {
            int dot = b.LastIndexOf('.');
            if (dot > 0 && e.Length > 0) { b = b.Substring(0, dot); }
        }
        byte[] s = System.Text.Encoding.Default.GetBytes(p + b + e);
        for (int i = 0; i < s.Length; i++) { pDst[i] = (SByte)s[i]; }
        pDst[s.Length] = 0;
        return 1;
    }

    /* record a template error; the job stops on it when bFatal */
    public static unsafe int tptSetError(SByte* msg, int bFatal)
    {
        errListAdd(msg);
        if (0 != bFatal) { evh = 1; }
        return 0;
    }

    /* add an error message to the list at exm (exh bytes used), one line each */
    internal static unsafe void errListAdd(sbyte* pmsg)
    {
        if (null == pmsg) { return; }
        int n = (int)strlen(pmsg);
        sbyte* p = (sbyte*)((null == exm) ? malloc((uint)(exh + n + 2)) : realloc(exm, (uint)(exh + n + 2)));
        if (null == p) { return; }
        exm = p;
        memcpy(exm + exh, pmsg, (uint)n);
        exh += n;
        exm[exh++] = (sbyte)'\n';
        exm[exh] = 0;
    }

    /* parse cleanup: drop the error list and the open template file */
    public static unsafe void tptParseCleanup()
    {
        close_file_handle();
        evh = 0;
        exn = 0;
    }

    /* free one UI variable: its value string @4 */
    internal static unsafe void tptuivarFreeItem(uivItemR* a)
    {
        sbyte* p = (sbyte*)*((int*)((nint)a + 4));
        if (null != p) { free(p); }
        *((int*)((nint)a + 4)) = 0;
    }

    /*
    **  Run the template segment of one stage. The statement keywords are among the part's hidden
    **  strings, so a loaded template cannot be read here; with no template every stage passes.
    */
    public static unsafe int tptRunSegment(eSegType seg, int bExec)
    {
        if ((SByte*)0 == ewl || 0 == eve) { return 1; }
        tptSetError(null, 1);
        exn = 1;
        return 0;
    }

    /*--template manager tables-------------------------------------------*/

    /* capacities: rects (40 bytes), entries (16 bytes), qrects (20 bytes), lookups */
    internal static unsafe void tmgrInit(int nrects, int nqrects, int nentries, int nlookups)
    {
        tmgr_reset();
        fei = (rectR*)malloc((uint)(nrects * 40));
        fet = (qrectR*)malloc((uint)(nqrects * 20));
        few = malloc((uint)(nentries * 16));
        feg = malloc((uint)(nlookups * 8));
        fes = malloc((uint)(nlookups * 4));
        fen = nrects;
        feq = nqrects;
        fep = nentries;
        feh = nlookups;
        if (null != fei) { memset(fei, 0, (uint)(nrects * 40)); }
        if (null != few) { memset(few, 0, (uint)(nentries * 16)); }
        strpoolInit(nentries * 2);
    }

    /* find a named entry of a type: 16-byte entries {type, name index, value index, n} */
    internal static unsafe int find_named_type(elemType et, sbyte* pname, int* pinx)
    {
        int a;
        for (a = 0; a < fez; a++) {
            byte* e = (byte*)few + a * 16;
            if (*(int*)e == (int)et) {
                sbyte* n = strpoolSaveStrInx(*(int*)(e + 4));
                if (null != n && 0 == _stricmp(n, pname)) {
                    if (null != pinx) { *pinx = a; }
                    return 1;
                }
            }
        }
        return 0;
    }

    /*--string pool: slots of strings by index, cwk the slot table, cwh the const flags--*/

    internal static unsafe int strpoolInit(int nslots)
    {
        strpoolQuit();
        cwk = malloc((uint)(nslots * 4));
        cwh = (sbyte*)malloc((uint)nslots);
        if (null == cwk || null == cwh) { strpoolQuit(); return 0; }
        memset(cwk, 0, (uint)(nslots * 4));
        memset(cwh, 0, (uint)nslots);
        cwe = nslots;
        return 1;
    }

    internal static unsafe sbyte* strpoolSaveStrInx(int inx)
    {
        if (inx < 0 || inx >= cwl || null == cwk) { return null; }
        return (sbyte*)*((int*)cwk + inx);
    }

    internal static unsafe void strpoolFreeStr(int inx)
    {
        if (inx < 0 || inx >= cwl || null == cwk || 0 != cwh[inx]) { return; }
        sbyte* p = (sbyte*)*((int*)cwk + inx);
        if (null != p) { free(p); }
        *((int*)cwk + inx) = 0;
    }

    /*--ASCII page grid: the text placed by the template at grid cells--*/

    private static System.Collections.Generic.List<string> asciiRows;

    internal static unsafe void asciipageStore(int x, int y, sbyte* pszStr)
    {
        if (null == asciiRows) { asciiRows = new System.Collections.Generic.List<string>(); }
        while (asciiRows.Count <= y) { asciiRows.Add(""); }
        string row = asciiRows[y].PadRight(x);
        string s = new string(pszStr);
        asciiRows[y] = row.Substring(0, x) + s + ((row.Length > x + s.Length) ? row.Substring(x + s.Length) : "");
    }

    internal static void asciipageFree()
    {
        asciiRows = null;
    }

    /* overlay and ASCII page init for a new page */
    internal static void overlayPageInit()
    {
        asciipageFree();
        dgm = 0;
    }

    internal static unsafe int fileExists(sbyte* p)
    {
        return (null != p && System.IO.File.Exists(new string(p))) ? 1 : 0;
    }

    /*--INI reading from a file or from an in-memory template--------------*/

    private static unsafe string iniValue(sbyte* sect, sbyte* key, sbyte* fname, sbyte* psrc)
    {
        string[] lines;
        if (null != fname) {
            string f = new string(fname);
            if (!System.IO.File.Exists(f)) { return null; }
            lines = System.IO.File.ReadAllLines(f, System.Text.Encoding.Default);
        }
        else if (null != psrc) {
            var l = new System.Collections.Generic.List<string>();
            sbyte* line = stackalloc sbyte[1024];
            sbyte* src = psrc;
            while (null != mem_gets(line, 1024, &src)) { l.Add(new string(line)); }
            lines = l.ToArray();
        }
        else { return null; }
        string s = new string(sect), k = new string(key);
        bool inSect = false;
        foreach (string raw in lines) {
            string t = raw.Trim();
            if (t.StartsWith("[")) {
                inSect = string.Equals(t.Trim('[', ']').Trim(), s, StringComparison.OrdinalIgnoreCase);
                continue;
            }
            int eq = t.IndexOf('=');
            if (inSect && eq > 0 && string.Equals(t.Substring(0, eq).Trim(), k, StringComparison.OrdinalIgnoreCase)) {
                return t.Substring(eq + 1).Trim();
            }
        }
        return null;
    }

    internal static unsafe void gpps_worker(sbyte* sect, sbyte* key, sbyte* dflt, sbyte* dst, int sz, sbyte* fname, sbyte* psrc)
    {
        string v = iniValue(sect, key, fname, psrc);
        if (null == v) {
            if (null == dflt) { *dst = 0; }
            else { safe_strcpy(dst, dflt, sz); }
            return;
        }
        byte[] b = System.Text.Encoding.Default.GetBytes(v);
        int n = Math.Min(b.Length, sz - 1);
        for (int i = 0; i < n; i++) { dst[i] = (sbyte)b[i]; }
        dst[n] = 0;
    }

    internal static unsafe int gppi_worker(sbyte* sect, sbyte* key, int dflt, sbyte* fname, sbyte* psrc, int bHex)
    {
        string v = iniValue(sect, key, fname, psrc);
        int r;
        if (null == v) { return dflt; }
        if (v.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || 0 != bHex) {
            return int.TryParse(v.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? v.Substring(2) : v,
                System.Globalization.NumberStyles.HexNumber, null, out r) ? r : dflt;
        }
        int i = 0;
        while (i < v.Length && (char.IsDigit(v[i]) || (i == 0 && v[i] == '-'))) { i++; }
        return int.TryParse(v.Substring(0, i), out r) ? r : dflt;
    }
}
