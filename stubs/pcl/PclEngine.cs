// Stand-in for the PCL interpreter library's API (pclInitLibrary, pclSetPreference, ...), which 003, 004
// and 006 call and no part holds. Plain state only: the preference table, the string preference, the PDF
// info/encryption/preferences handed in for the next conversion, the overlay name and the abort flag.
// The interpreter run itself is PclInterp.cs, compiled into 004.
using System.Collections.Generic;

public static unsafe class PclEngine
{
    public static int libInit;
    public static readonly Dictionary<short, short> prefs = new Dictionary<short, short>();
    public static readonly Dictionary<short, string> stringPrefs = new Dictionary<short, string>();
    public static void* pdfInfo;
    public static void* pdfPrefs;
    public static string pdfOwnerPw, pdfUserPw;
    public static int pdfPerms, pdfKeyBits;
    public static int overlayG4TiffName, overlayG4TiffFlag;
    public static volatile int abortConvert;

    /// <summary>Starts the library; nonzero when it is ready.</summary>
    public static int pclInitLibrary()
    {
        libInit = 1;
        abortConvert = 0;
        return 1;
    }

    public static void pclDeinitLibrary()
    {
        libInit = 0;
        prefs.Clear();
        stringPrefs.Clear();
        pdfInfo = null;
        pdfPrefs = null;
    }

    public static void pclSetPreference(short id, short val)
    {
        prefs[id] = val;
    }

    /// <summary>The preference's value; 0 when it was never set.</summary>
    public static int pclGetPreference(short id)
    {
        short v;
        return prefs.TryGetValue(id, out v) ? v : 0;
    }

    public static void pclSetStringPref(short id, sbyte* s)
    {
        if (null == s) { stringPrefs.Remove(id); }
        else { stringPrefs[id] = new string(s); }
    }

    /// <summary>The environment record is the preference table: a count, then id/value pairs.</summary>
    public static int pclGetEnvironRecBytes()
    {
        return 4 + 4 * prefs.Count;
    }

    public static void pclSaveEnvironRef(void* p)
    {
        short* d = (short*)((int*)p + 1);
        *(int*)p = prefs.Count;
        foreach (KeyValuePair<short, short> kv in prefs) { *d++ = kv.Key; *d++ = kv.Value; }
    }

    /// <summary>Copies into dst (n bytes, 0-ended) the text the last conversion placed inside the
    /// rectangle x, y, w, h (1/100 inch); returns its length.</summary>
    public static int pclQueryByLoc(int x, int y, int w, int h, sbyte* dst, int n)
    {
        int k = 0;
        foreach (textRun t in textRuns)
        {
            if (t.x < x || t.y < y || t.x >= x + w || t.y >= y + h) { continue; }
            foreach (char c in t.text)
            {
                if (k + 1 >= n) { break; }
                dst[k++] = (sbyte)c;
            }
        }
        if (n > 0) { dst[k] = 0; }
        return k;
    }

    public struct textRun { public int x, y; public string text; }
    /// <summary>The text the interpreter placed on the current page, at 1/100 inch.</summary>
    public static readonly List<textRun> textRuns = new List<textRun>();

    public static void pclSetOverlayG4TiffName(int name, int flag)
    {
        overlayG4TiffName = name;
        overlayG4TiffFlag = flag;
    }

    /// <summary>Ends the G4 TIFF overlay output: nothing is written while no overlay is named.</summary>
    public static void pclTIFG4Stop()
    {
        overlayG4TiffName = 0;
        overlayG4TiffFlag = 0;
    }

    /// <summary>Keeps the document information (a pdfInfoR) for the next conversion.</summary>
    public static void pclSetPdfInfo(void* pInfo)
    {
        pdfInfo = pInfo;
    }

    public static void pclSetPdfEncrypt(sbyte* owner, sbyte* user, int perms, int bits)
    {
        pdfOwnerPw = null == owner ? null : new string(owner);
        pdfUserPw = null == user ? null : new string(user);
        pdfPerms = perms;
        pdfKeyBits = bits;
    }

    /// <summary>Keeps the PDF preferences (a pdfPrefsR) for the next conversion.</summary>
    public static void pclSetPdfPreferences(void* pPrefs)
    {
        pdfPrefs = pPrefs;
    }

    public static void pclAbortConvert()
    {
        abortConvert = 1;
    }

    /// <summary>No help viewer runs here: the topic is not shown (0).</summary>
    public static int pclHtmlHelp(void* hWnd, sbyte* helpFile, int id)
    {
        return 0;
    }
}
