// Stand-in for the run-code (licence) service that ImageConvert's rcsvc*/rcrm* client talks to over a
// named pipe, and for the run-code validation behind it. There is no service and no run code here:
// every check refuses, no key is made and nothing lets a check pass.
internal unsafe partial class Module1
{
    private static int rcFailPar;
    private static int rcFailCode;
    private static int rcFailCount;

    internal static int rcsvcGetValidRuncodeVers(sbyte* pszIniPath, sbyte* pszBaseKey, sbyte* pszProd,
        sbyte* pszSuppressKey, int* rResult, int* rOpts, int* rSerial, sbyte** rpszCompany, int nVers, int bQuiet,
        int nReserved)
    {
        *rResult = 1;
        *rOpts = 0;
        *rSerial = 0;
        *rpszCompany = null;
        return 0;
    }

    internal static int rcsvcStdTestQuiet(sbyte* pszBaseKey, sbyte* pszProd, int* rOpts)
    {
        int result, serial;
        sbyte* company;
        return rcsvcGetValidRuncode((sbyte*)ada, pszBaseKey, pszProd, null, &result, rOpts, &serial, &company);
    }

    internal static void rcsvcInformFail()
    {
    }

    internal static void rcsvcGetLastVersion(sbyte* pd, int nmax)
    {
        *pd = 0;
    }

    internal static void rcsvcReportJobPages(uint npages)
    {
        if (rcrmTestLocalPipe() == 0) return;

        adq = 0;
        putByte(rcRunCode, 20);
        rcrmSendWord(adu);
        rcrmSendWord((int)npages);
        bae(adq, 1);
    }

    internal static int rcrmTestLocalPipe()
    {
        return (nint)aea != -1 ? 1 : 0;
    }

    internal static int bae(int len, int bReply)
    {
        return rcrmTestLocalPipe();
    }

    internal static void ayi(int par, int code)
    {
        rcFailPar = par;
        rcFailCode = code;
        rcFailCount++;
    }

    // A licence result on a page-limited run: the job is cancelled (as 004 hnd, 003 ahd).
    internal static void ayj(int n)
    {
        rcrmJobCancel();
    }

    internal static int axu()
    {
        return rcFailCount;
    }

    internal static void ayq(paramR* pp)
    {
        *(int*)pp = 0;
    }

    internal static int ayo(paramR* pp)
    {
        return 0;
    }

    internal static int azn(sbyte* s, int n)
    {
        return 0;
    }

    internal static void azs()
    {
    }
}
