// Stand-in for the licence service and the run-code validator that 005_part calls (compiled into
// Part005): there is no run code and no licence service here, so every check refuses.
internal unsafe partial class Module1
{
    // The last licence diagnostic recorded by za: the parameter and its code.
    internal static int rcDiagPar;
    internal static int rcDiagCode;

    internal static int rcsvcGetValidRuncodeVers(sbyte* pszIniPath, sbyte* pszBaseKey, sbyte* pszProd, sbyte* pszSuppressKey, int* rResult, int* rOpts, int* rSerial, sbyte** rpszCompany, int a, int b, int c)
    {
        *rResult = 0;
        *rOpts = 0;
        *rSerial = 0;
        *rpszCompany = null;
        return 0;
    }

    internal static int rcsvcStdTestQuiet(sbyte* pszBaseKey, sbyte* pszProd, int* rOpts)
    {
        *rOpts = 0;
        return 0;
    }

    internal static void rcsvcInformFail()
    {
        System.Console.Error.WriteLine("no valid run code");
    }

    // No service takes the page counts.
    internal static void rcsvcReportJobPages(uint npages)
    {
    }

    internal static int rcrmTestLocalPipe()
    {
        return 0;
    }

    // The pipe transaction: no service answers.
    internal static int aaw(int len, int n)
    {
        return 0;
    }

    internal static void za(int par, int code)
    {
        rcDiagPar = par;
        rcDiagCode = code;
    }

    internal static int ym()
    {
        return rcDiagCode;
    }

    // A licence result on a page-limited run: the job is cancelled (as 004 hnd, 003 ahd).
    internal static void zb(int value)
    {
        rcrmJobCancel();
    }

    // No stored parameters: kind 0, which no limit check applies to.
    internal static void zi(paramR* pp)
    {
        *pp = default;
    }

    internal static int zg(paramR* pp)
    {
        return 0;
    }

    // No run-code field passes.
    internal static int aaf(sbyte* field, int n)
    {
        return 0;
    }

    internal static void aak()
    {
    }
}
