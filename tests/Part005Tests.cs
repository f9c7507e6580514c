extern alias P005;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using M5 = P005::Module1;

public unsafe class Part005Tests
{
    static int Add(P005::txHeadR* h, string s, int x, int y, int width = 0)
    {
        sbyte* text = (sbyte*)Marshal.StringToHGlobalAnsi(s);
        int rc = M5.tnxobjlistAddStr(h, x, y, x + width, text, width == 0 ? 10 * s.Length : width, 20, 10, 0);
        Marshal.FreeHGlobal((System.IntPtr)text);
        return rc;
    }

    static string Texts(P005::txHeadR* h)
    {
        var sb = new StringBuilder();
        for (P005::txoStrR* s = (P005::txoStrR*)h->strings; s != null; s = (P005::txoStrR*)s->next)
            sb.Append(new string((sbyte*)s->text)).Append('@').Append(s->y).Append(' ');
        return sb.ToString().Trim();
    }

    // The list keeps rows in y order and each row in x order, snapping a row's y within the
    // tolerance; the sort builds one line per row.
    [Fact]
    public void ListSortsByRowThenXAndBuildsLines()
    {
        P005::txHeadR h;
        M5.tnxobjlistInit(&h, 300, 4, 0, 0);
        Add(&h, "C", 50, 100);
        Add(&h, "D", 10, 200);
        Add(&h, "A", 10, 100);
        Add(&h, "B", 30, 98);
        Assert.Equal("A@100 B@100 C@100 D@200", Texts(&h));
        Assert.Equal(1, M5.tnxobjlistSort(&h, 0, 0, 0, 0, 0, 300));
        var line = (P005::txoLineR*)h.lines;
        Assert.Equal(100, line->y);
        Assert.Equal("A", new string((sbyte*)((P005::txoStrR*)line->first)->text));
        line = (P005::txoLineR*)line->next;
        Assert.Equal(200, line->y);
        Assert.Equal(0, line->next);
        M5.tnxobjlistClear(&h);
        Assert.Equal(0, h.strings);
        Assert.Equal(0, h.lines);
    }

    // With debold on, an overstruck copy (same text within the tolerance) is dropped, at the end
    // of the list as well; other text and copies further off stay.
    [Fact]
    public void DeboldDropsOverstruckDuplicates()
    {
        P005::txHeadR h;
        M5.tnxobjlistInit(&h, 300, 2, 1, 0);
        Add(&h, "Bold", 100, 50);
        Add(&h, "Bold", 101, 51);
        Add(&h, "Bold", 140, 50);
        Add(&h, "Bolt", 100, 50);
        Add(&h, "Bold", 141, 50);
        Assert.Equal("Bold@50 Bolt@50 Bold@50", Texts(&h));
        M5.tnxobjlistClear(&h);
    }

    // The grid search finds the character cell of fixed-pitch text; a grid test with another cell
    // width names the first row that does not fit.
    [Fact]
    public void GridSearchFindsTheCellSize()
    {
        P005::txHeadR h;
        M5.tnxobjlistInit(&h, 300, 4, 0, 0);
        Add(&h, "ABC", 0, 0);
        Add(&h, "DE", 40, 0);
        Add(&h, "FGHIJ", 0, 20);
        M5.tnxobjlistSort(&h, 0, 0, 0, 0, 0, 300);
        var g = new P005::txGridSrchR { strings = h.strings, minCellWidth = 8, fallbackStepX = 10, minCellHeight = 16, maxCellWidth = 12, maxCellHeight = 24 };
        Assert.Equal(1, M5.tnxobjGridSearch(&g));
        Assert.Equal(10, g.cellWidth);
        Assert.Equal(20, g.cellHeight);
        Assert.Equal(6, g.columns);
        Assert.Equal(2, g.rows);

        int bad;
        g.maxCellWidth = 10;
        g.maxCellHeight = 20;
        Assert.Equal(1, M5.tnxobjGridTest(&g, &bad));
        g.maxCellWidth = 15;
        Assert.Equal(0, M5.tnxobjGridTest(&g, &bad));
        Assert.Equal(0, bad);
        M5.tnxobjlistClear(&h);
    }

    static byte[] Tnx(string text)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write(Encoding.ASCII.GetBytes("TNX\x1A"));
        w.Write((ushort)1);
        w.Write((ushort)300);
        w.Write(1u);
        w.Write(0u);
        w.Write(1u);
        foreach (var v in new[] { 10u, 20u, 40u }) w.Write(v);
        foreach (var v in new ushort[] { 30, 20, 10 }) w.Write(v);
        w.Write((byte)0);
        w.Write((ushort)text.Length);
        w.Write(Encoding.ASCII.GetBytes(text));
        long table = ms.Position;
        w.Write(16u);
        ms.Position = 12;
        w.Write((uint)table);
        return ms.ToArray();
    }

    static int IsValid(byte[] bytes, out int pages)
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, bytes);
        sbyte* name = (sbyte*)Marshal.StringToHGlobalAnsi(path);
        int n = -1;
        int rc = M5.tnxdll_is_valid_tnx(name, &n);
        Marshal.FreeHGlobal((System.IntPtr)name);
        File.Delete(path);
        pages = n;
        return rc;
    }

    // A TNX file passes with its page count; a wrong signature, a newer version or a page table
    // past the end fails.
    [Fact]
    public void IsValidTnxChecksHeaderAndPageTable()
    {
        byte[] good = Tnx("abc");
        Assert.Equal(1, IsValid(good, out int pages));
        Assert.Equal(1, pages);

        byte[] bad = (byte[])good.Clone();
        bad[0] = (byte)'X';
        Assert.Equal(0, IsValid(bad, out pages));
        Assert.Equal(0, pages);
        bad = (byte[])good.Clone();
        bad[4] = 2;
        Assert.Equal(0, IsValid(bad, out pages));
        bad = (byte[])good.Clone();
        bad[12] = 200;
        Assert.Equal(0, IsValid(bad, out pages));
    }

    // The dump lists each page's strings into the listing file.
    [Fact]
    public void DumpListsThePageStrings()
    {
        string tnx = Path.GetTempFileName(), listing = Path.GetTempFileName();
        File.WriteAllBytes(tnx, Tnx("Hello"));
        sbyte** argv = stackalloc sbyte*[3];
        argv[0] = (sbyte*)Marshal.StringToHGlobalAnsi("tnxdump");
        argv[1] = (sbyte*)Marshal.StringToHGlobalAnsi(tnx);
        argv[2] = (sbyte*)Marshal.StringToHGlobalAnsi(listing);
        Assert.Equal(0, M5.tnxdll_dump_main(3, argv));
        string text = File.ReadAllText(listing);
        Assert.Contains("1 pages, 300 dpi", text);
        Assert.Contains("\"Hello\"", text);
        Assert.Contains("    10     20     40    30    20   10 0", text);
        File.Delete(tnx);
        File.Delete(listing);
    }
}
