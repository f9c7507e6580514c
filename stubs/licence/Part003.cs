// Stand-in for the run-code (licence) service that 003_part's rcsvc*/rcrm* client talks to, and for
// the run-code validator and its helpers (the result, abort, diagnostic, parameter, field and pipe
// leaves), compiled into Part003. There is no service and no run code here: every check refuses, no
// key is made and nothing lets a check pass.
using System;

unsafe internal partial class Module1
{
    // Diagnostic codes recorded per run-code parameter slot.
    internal static readonly int[] diagCodes = new int[128];

    /// <summary>
    /// The result code setResult stored.
    /// </summary>
    internal static int ago()
    {
        return *(int*)((nint)abq + 896);
    }

    /// <summary>
    /// Reports a licence result on a page-limited run by aborting the job (the flag statPoll reads).
    /// </summary>
    internal static void ahd(int res)
    {
        we = 1;
    }

    internal static void ahc(int par, int code)
    {
        if (par >= 0 && par < diagCodes.Length)
        {
            diagCodes[par] = code;
        }
    }

    /// <summary>
    /// Loads the parameter record; none is stored on this machine, so it is left empty.
    /// </summary>
    internal static void ahk(paramR* pp)
    {
        for (int i = 0; i < sizeof(paramR); i++) { ((byte*)pp)[i] = 0; }
    }

    internal static int ahi(paramR* pp)
    {
        DateTime now = DateTime.Now;
        return checkParamLimits(pp, 0, dayIndexFromDate(now.Year, now.Month, now.Day));
    }

    /// <summary>
    /// The run-code field checksum: no field is valid here (the licence check refuses).
    /// </summary>
    internal static int aih(sbyte* field, int n)
    {
        return 0;
    }

    /// <summary>
    /// The failure count and code stay in the context (abq) for this run.
    /// </summary>
    internal static void aim()
    {
    }

    /// <summary>
    /// A request of reqLen bytes to the run-code service and its reply: 007's pipe transaction.
    /// </summary>
    internal static int aiy(int reqLen, int replyLen)
    {
        return cem(rcb, reqLen, replyLen);
    }

    internal static int rcrmTestLocalPipe()
    {
        return servicePresent(rcb);
    }

    /// <summary>
    /// The licence check: no valid run code on this machine, it refuses.
    /// </summary>
    internal static int rcsvcGetValidRuncodeVers(sbyte* pszIniPath, sbyte* pszBaseKey, sbyte* pszProd, sbyte* pszSuppressKey, int* rResult, int* rOpts, int* rSerial, sbyte** rpszCompany, int a, int b, int c)
    {
        if (null != rResult) { *rResult = ago(); }
        if (null != rOpts) { *rOpts = 0; }
        if (null != rSerial) { *rSerial = 0; }
        if (null != rpszCompany) { *rpszCompany = null; }
        return 0;
    }

    internal static int rcsvcStdTestQuiet(sbyte* pszBaseKey, sbyte* pszProd, int* rOpts)
    {
        if (null != rOpts) { *rOpts = 0; }
        return 0;
    }

    /// <summary>
    /// The failure notice needs the program's dialog, which is not in the files: nothing is shown.
    /// </summary>
    internal static void rcsvcInformFail()
    {
    }

    /// <summary>
    /// Sends the job's page count to the run-code service (request 20: job id, pages; 13-byte reply).
    /// </summary>
    internal static void rcsvcReportJobPages(uint pages)
    {
        abx = 0;
        aja((byte)20);
        sendWord(acb);
        sendWord((int)pages);
        aiy(abx, 13);
    }
}
