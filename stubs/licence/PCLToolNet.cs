// Stand-in for the run-code (licence) validator's leaves that 006_PCLToolNet calls and no part holds
// (compiled into PCLToolNet; the rest are 002's, joined in its PartLinks.cs). The run-code service
// itself is not part of the program (its state block bgz is never set up here), so nothing here
// makes or accepts a code.
internal static unsafe partial class Module1
{
    /// <summary>Records the class and code of a failed run-code check (last one kept at +952).</summary>
    internal static void cov(int cls, int code)
    {
        if (null != bgz)
        {
            *(int*)((nint)bgz + 952) = (cls << 16) | (code & 0xFFFF);
        }
    }

    /// <summary>The run-code field check: its rule is not in the files, so no field passes (as its
    /// twins 002 azn, 003 aih, 004 hoh and 005 aaf).</summary>
    internal static int cpp(sbyte* s, int flags)
    {
        return 0;
    }

    /// <summary>Keeping the run-code state is the run-code service's; nothing is written here.</summary>
    internal static void cps()
    {
    }
}
