// The viewer's globals (the code reads them; what sets them is noted beside each).
internal static unsafe partial class Module1
{
    /// <summary>HtmlHelp entry point once linked (PtcHasHtmlHelp); nothing in the program links it.</summary>
    internal static void* pfnHtmlHelp;
    /// <summary>Calls of the cdt format callback.</summary>
    internal static int alj;
    /// <summary>Set while a run-code monitor job is active (rcsvcJobsCancel).</summary>
    internal static int bgu;
    /// <summary>The run-code state block (+64 company, +192 run code, +320 short code, +900 serial,
    /// +944 retries, +948 last code, +964 count limit); the run-code service sets it up.</summary>
    internal static byte* bgz;
    /// <summary>Metafile text recording: scale numerators/denominators, its DC and the font selected into it.</summary>
    internal static int emfXNum, emfYDen, emfXDen, emfYNum;
    internal static HDC__* emfDC;
    internal static HFONT__* emfFont;
    /// <summary>theApp, the program's CTestMF3App block (getApp makes it; theAppRegisterExit registers its
    /// destructor theAppDestruct).</summary>
    internal static CTestMF3App* theApp;
}
