extern alias P002;
extern alias P005;
extern alias P006;
extern alias P007;
using System.Runtime.InteropServices;
using Xunit;
using M2 = P002::Module1;
using M5 = P005::Module1;
using M6 = P006::Module1;
using M7 = P007::Module1;

// The run-code checks that the parts run: none accepts a code here, and a page-limited run that
// ends in a licence result cancels its job.
public unsafe class RunCodeTests
{
    // A field of digits up to ':' is refused by the viewer's (006) and the PDF writer's (007) checks,
    // even with a code loaded in 007's context.
    [Fact]
    public void NoRunCodeFieldIsAccepted()
    {
        sbyte* field = (sbyte*)Marshal.StringToHGlobalAnsi("123:");
        int inv = 0, par = 0;
        uint val = 1;
        Assert.Equal(0, M6.ParseNumberField(field, 3, 10, &inv, &par, &val));
        Assert.Equal(0u, val);

        P007::CRunCode* rc = (P007::CRunCode*)M7.@new(3820u);
        M7.runCodeSetContext(rc, null);
        sbyte* code = (sbyte*)(*(int*)((byte*)rc + 1812) + 192);
        code[0] = 49;
        Assert.Equal(0, M7.parseCodeField(rc, field, 3, 10, &inv, &par, &val));
        Assert.Equal(0, M7.runCodeState(rc));
        Marshal.FreeHGlobal((System.IntPtr)field);
    }

    // 002 and 005: a licence result on a page-limited run (+936) cancels the service job, as 004 does.
    [Fact]
    public void PageLimitedResultCancelsTheJob()
    {
        *(int*)((byte*)M2.adj + 936) = 1;
        M2.adu = 7;
        M2.rcSetResult(15);
        *(int*)((byte*)M2.adj + 936) = 0;
        Assert.Equal(-1, M2.adu);

        byte* ctx = (byte*)Marshal.AllocHGlobal(1024);
        for (int i = 0; i < 1024; i++) { ctx[i] = 0; }
        *(int*)(ctx + 936) = 1;
        M5.tk = ctx;
        M5.tv = 7;
        M5.SetResult(15);
        M5.tk = null;
        Marshal.FreeHGlobal((System.IntPtr)ctx);
        Assert.Equal(-1, M5.tv);
    }
}
