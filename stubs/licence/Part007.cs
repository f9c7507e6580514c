// Stand-in for the run-code (licence) service and validator behind 007_part's CRunCode members
// (compiled into Part007): the check (cbc, cbf), its diagnostic and parameter leaves, the field and
// state checks, the group hash of the request checksum and the service pipe's request (cem). There is
// no service and no run code here: every check refuses, no key is made and nothing lets a check pass.
internal unsafe partial class Module1
{
    /// <summary>
    /// Checks the run code held in the context. None is loaded on this machine, so the check
    /// records the failure and refuses.
    /// </summary>
    internal static unsafe int cbc(CRunCode* runCode, sbyte* pszIniPath, sbyte* pszBaseKey, sbyte* pszProd, sbyte* pszSuppressKey, int* rResult, int* rOpts, int* rSerial, sbyte** rpszCompany, int a, int b, int c)
    {
        nint context = *(int*)((nint)runCode + 1812);
        *rResult = 0;
        *rOpts = 0;
        *rSerial = 0;
        if (rpszCompany != null)
        {
            *rpszCompany = (sbyte*)(context + 64);
        }
        refreshFromKey(runCode);
        if (*(sbyte*)(context + 192) == 0 || cdl(runCode, (sbyte*)(context + 192), 0) == 0)
        {
            cci(runCode, 0, 1);
            return 0;
        }
        return 0;
    }

    internal static unsafe int cbf(CRunCode* runCode, sbyte* pszBaseKey, sbyte* pszProd, int* rOpts)
    {
        int result, serial;
        return cbc(runCode, null, pszBaseKey, pszProd, null, &result, rOpts, &serial, null, 1, 0, 0);
    }

    internal static unsafe void cbi(CRunCode* runCode)
    {
        *(int*)((nint)runCode + 2088) = 0;
    }

    internal static unsafe void cci(CRunCode* runCode, int par, int code)
    {
        *(int*)((nint)runCode + 2104) = code << 8 | par & 255;
    }

    internal static unsafe void ccq(CRunCode* runCode, sbyte* pParams)
    {
        memset(pParams, 0, 104u);
    }

    internal static unsafe void cco(CRunCode* runCode, sbyte* pParams)
    {
        for (int i = 0; i < 104; i++)
        {
            if (pParams[i] != 0)
            {
                cci(runCode, 30, 4);
                return;
            }
        }
    }

    /// <summary>
    /// The run-code field check: its rule is not in the files, so no field passes (as its twins
    /// 002 azn, 003 aih, 004 hoh and 005 aaf).
    /// </summary>
    internal static unsafe int cdl(CRunCode* runCode, sbyte* s, int flag)
    {
        return 0;
    }

    /// <summary>
    /// Whether a valid run code is held: none is, here.
    /// </summary>
    internal static unsafe int cei(CRunCode* runCode)
    {
        return 0;
    }

    /// <summary>
    /// One request and reply over the service pipe: there is no run-code service, so no request is
    /// answered.
    /// </summary>
    internal static unsafe int cem(CRunCode* runCode, int nSend, int nReply)
    {
        return 0;
    }

    /// <summary>
    /// The group hash that checksumFlush adds to the request checksum: no part holds its algorithm,
    /// so it adds nothing.
    /// </summary>
    internal static unsafe uint cez(CRunCode* runCode, sbyte* group, ushort seed)
    {
        return 0u;
    }
}
