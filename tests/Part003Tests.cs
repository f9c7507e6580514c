extern alias P003;
using System.Text;
using Xunit;

public unsafe class Part003Tests
{
    static int Parse(string seq, out int rtype, out int rlen)
    {
        byte[] b = Encoding.ASCII.GetBytes(seq);
        int t = -1, l = -1, r;
        fixed (byte* p = b)
        {
            r = P003::Module1.escParse(p, b.Length, &t, &l);
        }
        rtype = t;
        rlen = l;
        return r;
    }

    // The classes of escParse that the PCL conversion steps by: command, raster data length,
    // universal exit, reset and plain text.
    [Fact]
    public void EscParseClassifiesTheSequencesTheConversionStepsBy()
    {
        int t, l;
        Assert.Equal(1, Parse("\x1b&l26A", out t, out l));
        Assert.Equal(0, t);
        Assert.Equal(1, Parse("\x1b*b2m512W", out t, out l));
        Assert.Equal(2, t);
        Assert.Equal(512, l);
        Assert.Equal(1, Parse("\x1b%-12345X", out t, out l));
        Assert.Equal(3, t);
        Assert.Equal(1, Parse("\x1b" + "E", out t, out l));
        Assert.Equal(5, t);
        Assert.Equal(1, Parse("A", out t, out l));
        Assert.Equal(6, t);
    }
}
