// Stand-in for the PCL interpreter's conversion run (the library behind the pcl* API; no part holds it),
// compiled into Part004. Plain: it reads a PCL file and drives 004's PDF output glue (pdf_direct_init,
// pclpdfSetPageSize, pclpdfPassPackBits, pclpdfPassMemory) and 007's pdfw* writer. It knows printable
// text with CR, LF, FF; ESC E; page size ESC&l#A and orientation ESC&l#O; cursor moves ESC&a#R/C/H/V and
// ESC*p#X/Y; point size ESC(s#V and pitch ESC(s#H; page eject (FF, ESC&l0H); raster graphics (ESC*t#R,
// ESC*r#S/T/A/B/C, ESC*b#M modes 0 to 3: plain, run-length, PackBits, delta row; ESC*b#W); rectangles
// ESC*c#A/B/H/V with ESC*c#P; the PJL lines (@PJL ...) after a universal exit ESC%-12345X, skipped.
// Every other escape sequence is classified by 003's escParse and skipped with its data.
extern alias P003;
extern alias P007;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("PclPdfNet64")]

partial class Module1
{
    /// <summary>
    /// Converts the PCL file pclName into the PDF file pdfName: 1 when the PDF was written, 2 when the
    /// input can't be read, 3 when the output can't be written, 4 when the writer fails, 6 when aborted.
    /// </summary>
    internal static int pclConvertToPdf(string pclName, string pdfName)
    {
        byte[] data;
        try
        {
            data = File.ReadAllBytes(pclName);
        }
        catch (Exception)
        {
            return 2;
        }
        return new PclInterp().Run(data, pdfName);
    }
}

unsafe internal class PclInterp
{
    // Positions are in decipoints (1/720 inch): x from the logical page's left edge, y from the page top.
    const int LeftOffset = 180, TopMargin = 360;
    int pageW, pageH, pageSize = 2, orient;
    int x, y, vmi = 120, hmi = 72;
    int pointSize = 12, pitch = 10;
    bool pageOpen, textOpen, fontSet;
    int pages;
    // the text run waiting to be written, and where it starts
    readonly List<byte> run = new List<byte>();
    int runX, runY;
    // raster graphics
    int rasterRes = 75, rasterW, rasterH, rasterMode;
    bool rasterOn;
    int rasterX, rasterY;
    readonly List<byte[]> rows = new List<byte[]>();
    readonly List<int> rowModes = new List<int>();
    // the last row decoded, which a delta row changes; a raster start clears it
    byte[] seed = new byte[0];
    // rectangle size
    int rectW, rectH;
    sbyte* textBuf;

    internal int Run(byte[] data, string pdfName)
    {
        byte[] name = System.Text.Encoding.Default.GetBytes(pdfName);
        sbyte* pszName = (sbyte*)Module1.malloc((uint)name.Length + 1);
        textBuf = (sbyte*)Module1.malloc(1024);
        if (null == pszName || null == textBuf || 0 == Module1.pdf_direct_init())
        {
            return 4;
        }
        for (int i = 0; i < name.Length; i++) { pszName[i] = (sbyte)name[i]; }
        pszName[name.Length] = 0;
        int ok = pdfwOpenNewDoc(pszName);
        Module1.free(pszName);
        if (0 == ok)
        {
            pdfwDoneDoc();
            return 3;
        }
        if (null != PclEngine.pdfInfo) { pdfwSetInfo((P007::pdfInfoR*)PclEngine.pdfInfo); }
        if (null != PclEngine.pdfPrefs) { pdfwSetPreferences((P007::pdfPrefsR*)PclEngine.pdfPrefs); }
        PclEngine.abortConvert = 0;
        Reset();
        Interpret(data);
        EndRaster();
        if (pageOpen || 0 == pages)
        {
            Eject();
        }
        ok = pdfwCloseDoc();
        pdfwDoneDoc();
        Module1.free(textBuf);
        if (0 != PclEngine.abortConvert)
        {
            return 6;
        }
        return 0 != ok ? 1 : 4;
    }

    void Interpret(byte[] d)
    {
        int i = 0;
        while (i < d.Length && 0 == PclEngine.abortConvert)
        {
            byte c = d[i];
            if (27 != c)
            {
                Control(c);
                i++;
                continue;
            }
            // One escape sequence: ESC and a character, or ESC, a parameter character (! to /)
            // and parameters up to an upper-case terminator.
            int end = i + 2;
            if (i + 1 < d.Length && d[i + 1] >= 33 && d[i + 1] <= 47)
            {
                while (end < d.Length && end - i < 1023 && !(d[end - 1] >= 64 && d[end - 1] <= 94 && end - i > 2))
                {
                    end++;
                }
            }
            end = Math.Min(end, d.Length);
            int rtype = 0, rlen = 0, ok;
            fixed (byte* p = &d[i])
            {
                ok = P003::Module1.escParse(p, end - i, &rtype, &rlen);
            }
            int start = i;
            i = end;
            if (0 == ok)
            {
                continue;
            }
            rlen = Math.Max(0, Math.Min(rlen, d.Length - i));
            switch (rtype)
            {
                case 5:
                    EndRaster();
                    if (pageOpen) { Eject(); }
                    Reset();
                    break;
                case 4:
                    // HP-GL/2 follows until the next escape sequence: skipped
                    while (i < d.Length && 27 != d[i]) { i++; }
                    break;
                case 3:
                    // the PJL lines after a universal exit are skipped up to the PCL that follows
                    while (i + 4 <= d.Length && "@PJL" == System.Text.Encoding.ASCII.GetString(d, i, 4))
                    {
                        while (i < d.Length && 10 != d[i]) { i++; }
                        i++;
                    }
                    break;
                default:
                    Commands(d, start, end, rtype == 2 ? i : -1, rlen);
                    if (1 == rtype || 2 == rtype) { i += rlen; }
                    break;
            }
        }
    }

    void Control(byte c)
    {
        switch (c)
        {
            case 13:
                FlushText();
                x = 0;
                break;
            case 10:
                FlushText();
                y += vmi;
                break;
            case 12:
                EndRaster();
                Eject();
                break;
            default:
                if (c >= 32 && 127 != c)
                {
                    Text(c);
                }
                break;
        }
    }

    // The commands of one parameterized sequence: ESC p g value letter value letter ... Letter.
    void Commands(byte[] d, int start, int end, int dataAt, int dataLen)
    {
        if (end - start < 3)
        {
            return;
        }
        byte pc = d[start + 1];
        byte gc = 0;
        int j = start + 2;
        if (d[j] >= 96 && d[j] <= 126)
        {
            gc = d[j];
            j++;
        }
        while (j < end)
        {
            int k = j;
            bool rel = j < end && (43 == d[j] || 45 == d[j]);
            while (k < end && (d[k] == 43 || d[k] == 45 || d[k] == 46 || (d[k] >= 48 && d[k] <= 57))) { k++; }
            if (k >= end) { break; }
            double v = 0;
            if (k > j)
            {
                double.TryParse(System.Text.Encoding.ASCII.GetString(d, j, k - j), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v);
            }
            Command(pc, gc, (byte)(d[k] & ~32), v, rel, d, dataAt, dataLen);
            j = k + 1;
        }
    }

    void Command(byte pc, byte gc, byte cmd, double v, bool rel, byte[] d, int dataAt, int dataLen)
    {
        int n = (int)v;
        if ('&' == pc && 'l' == gc)
        {
            if ('A' == cmd || 'O' == cmd)
            {
                EndRaster();
                if (pageOpen) { Eject(); }
                if ('A' == cmd && (2 == n || 3 == n || 26 == n)) { pageSize = n; }
                if ('O' == cmd) { orient = n & 1; }
                SetPage();
                Home();
            }
            else if ('H' == cmd && 0 == n)
            {
                EndRaster();
                Eject();
            }
        }
        else if ('&' == pc && 'a' == gc)
        {
            FlushText();
            switch ((char)cmd)
            {
                case 'R': y = Move(y, TopMargin + vmi * 3 / 4 + (int)(v * vmi), v * vmi, rel); break;
                case 'C': x = Move(x, (int)(v * hmi), v * hmi, rel); break;
                case 'H': x = Move(x, (int)v, v, rel); break;
                case 'V': y = Move(y, TopMargin + (int)v, v, rel); break;
            }
        }
        else if ('*' == pc && 'p' == gc)
        {
            FlushText();
            if ('X' == cmd) { x = Move(x, (int)(v * 2.4), v * 2.4, rel); }
            if ('Y' == cmd) { y = Move(y, TopMargin + (int)(v * 2.4), v * 2.4, rel); }
        }
        else if ('(' == pc && 's' == gc)
        {
            if ('V' == cmd && v > 0) { FlushText(); pointSize = Math.Max(1, (int)Math.Round(v)); fontSet = false; }
            if ('H' == cmd && v > 0) { FlushText(); pitch = Math.Max(1, (int)Math.Round(v)); hmi = (int)(720 / v); fontSet = false; }
        }
        else if ('*' == pc && 't' == gc && 'R' == cmd && n > 0)
        {
            rasterRes = n;
        }
        else if ('*' == pc && 'r' == gc)
        {
            switch ((char)cmd)
            {
                case 'S': rasterW = n; break;
                case 'T': rasterH = n; break;
                case 'A': StartRaster(n); break;
                case 'B':
                case 'C': EndRaster(); break;
            }
        }
        else if ('*' == pc && 'b' == gc)
        {
            if ('M' == cmd) { rasterMode = n; }
            if ('W' == cmd && dataAt >= 0)
            {
                if (!rasterOn) { StartRaster(0); }
                byte[] row = new byte[dataLen];
                Array.Copy(d, dataAt, row, 0, dataLen);
                byte[] plain = Decode(row);
                // run-length and delta rows go on as plain rows
                bool asPlain = 1 == rasterMode || 3 == rasterMode;
                rows.Add(asPlain ? plain : row);
                rowModes.Add(asPlain ? 0 : rasterMode);
            }
        }
        else if ('*' == pc && 'c' == gc)
        {
            switch ((char)cmd)
            {
                case 'A': rectW = (int)(v * 2.4); break;
                case 'B': rectH = (int)(v * 2.4); break;
                case 'H': rectW = (int)v; break;
                case 'V': rectH = (int)v; break;
                case 'P': Rect(n); break;
            }
        }
    }

    static int Move(int cur, int abs, double delta, bool rel)
    {
        return rel ? cur + (int)delta : abs;
    }

    void Reset()
    {
        pageSize = 2;
        orient = 0;
        pointSize = 12;
        pitch = 10;
        hmi = 72;
        vmi = 120;
        rasterRes = 75;
        rasterW = rasterH = rasterMode = 0;
        rectW = rectH = 0;
        fontSet = false;
        SetPage();
        Home();
    }

    void SetPage()
    {
        int w = 6120, h = 7920;
        if (3 == pageSize) { h = 10080; }
        if (26 == pageSize) { w = 5953; h = 8419; }
        pageW = 0 == orient ? w : h;
        pageH = 0 == orient ? h : w;
    }

    void Home()
    {
        x = 0;
        y = TopMargin + vmi * 3 / 4;
    }

    void OpenPage()
    {
        if (pageOpen)
        {
            return;
        }
        int dpi, w, h;
        Module1.pclpdfSetPageSize(720, pageW, pageH);
        Module1.pclpdfGetPageDims(&dpi, &w, &h);
        pdfwOpenPageDims(w * 72 / dpi, h * 72 / dpi);
        PclEngine.textRuns.Clear();
        pageOpen = true;
        fontSet = false;
        pages++;
    }

    void Eject()
    {
        OpenPage();
        FlushText();
        CloseText();
        pdfwClosePage();
        pageOpen = false;
        Home();
    }

    void Text(byte c)
    {
        EndRaster();
        OpenPage();
        if (!textOpen)
        {
            pdfwOpenText();
            textOpen = true;
        }
        if (!fontSet)
        {
            pdfwTextAttrib(1, hmi * 10);
            pdfwSetFont(pointSize);
            fontSet = true;
        }
        if (0 == run.Count)
        {
            runX = x;
            runY = y;
        }
        if (run.Count < 1023)
        {
            run.Add(c);
        }
        x += hmi;
    }

    void FlushText()
    {
        if (0 == run.Count)
        {
            return;
        }
        for (int i = 0; i < run.Count; i++) { textBuf[i] = (sbyte)run[i]; }
        textBuf[run.Count] = 0;
        pdfwAddTextExt((LeftOffset + runX) * 10, (pageH - runY) * 10, textBuf);
        PclEngine.textRuns.Add(new PclEngine.textRun { x = (LeftOffset + runX) * 100 / 720, y = runY * 100 / 720, text = System.Text.Encoding.Default.GetString(run.ToArray()) });
        run.Clear();
    }

    void CloseText()
    {
        if (textOpen)
        {
            pdfwCloseText();
            textOpen = false;
        }
    }

    void Rect(int pattern)
    {
        // 0 fills black, 1 white; the other patterns need fill commands this stand-in does not know
        if (pattern > 1 || rectW <= 0 || rectH <= 0)
        {
            return;
        }
        EndRaster();
        OpenPage();
        FlushText();
        CloseText();
        pdfwShadedRect((LeftOffset + x) * 10, (pageH - y - rectH) * 10, rectW * 10, rectH * 10, 0 == pattern ? 100 : 0);
    }

    // A start while raster graphics are on is ignored.
    void StartRaster(int mode)
    {
        if (rasterOn)
        {
            return;
        }
        FlushText();
        rasterOn = true;
        seed = new byte[0];
        rasterX = 1 == mode ? x : 0;
        rasterY = y;
    }

    // Decodes one row of the current mode (0 plain, 1 run-length: count and byte pairs, 2 PackBits,
    // 3 delta row: a command byte with the count and offset of the bytes that replace the seed row's)
    // into plain bytes, which become the seed row. A row of another mode is returned as it is.
    byte[] Decode(byte[] r)
    {
        List<byte> o = new List<byte>();
        int i = 0;
        switch (rasterMode)
        {
            case 0:
                o.AddRange(r);
                break;
            case 1:
                for (; i + 1 < r.Length; i += 2)
                {
                    for (int k = 0; k <= r[i]; k++) { o.Add(r[i + 1]); }
                }
                break;
            case 2:
                while (i < r.Length)
                {
                    int b = r[i++];
                    if (b < 128)
                    {
                        for (int k = 0; k <= b && i < r.Length; k++) { o.Add(r[i++]); }
                    }
                    else if (b > 128 && i < r.Length)
                    {
                        for (int k = b; k <= 256; k++) { o.Add(r[i]); }
                        i++;
                    }
                }
                break;
            case 3:
                o.AddRange(seed);
                for (int pos = 0; i < r.Length;)
                {
                    int n = (r[i] >> 5) + 1, off = r[i++] & 31;
                    if (31 == off)
                    {
                        // offset bytes follow, up to one below 255
                        int b;
                        do { b = i < r.Length ? r[i++] : 0; off += b; } while (255 == b);
                    }
                    for (pos += off; n > 0 && i < r.Length; n--, pos++)
                    {
                        while (o.Count <= pos) { o.Add(0); }
                        o[pos] = r[i++];
                    }
                }
                break;
            default:
                return r;
        }
        seed = o.ToArray();
        return seed;
    }

    // The decoded length of one PackBits (mode 2) row.
    static int PackedLength(byte[] r)
    {
        int n = 0;
        for (int i = 0; i < r.Length;)
        {
            int b = r[i];
            if (b < 128) { n += b + 1; i += b + 2; }
            else if (b > 128) { n += 257 - b; i += 2; }
            else { i++; }
        }
        return n;
    }

    // Writes the rows received since the raster start as one image at the start position.
    void EndRaster()
    {
        if (!rasterOn)
        {
            return;
        }
        rasterOn = false;
        if (0 == rows.Count)
        {
            return;
        }
        int bpr = (rasterW + 7) / 8;
        for (int i = 0; i < rows.Count; i++)
        {
            bpr = Math.Max(bpr, 2 == rowModes[i] ? PackedLength(rows[i]) : 0 == rowModes[i] ? rows[i].Length : 0);
        }
        int height = Math.Max(rasterH, rows.Count);
        if (0 == bpr)
        {
            rows.Clear();
            rowModes.Clear();
            return;
        }
        OpenPage();
        FlushText();
        CloseText();
        byte* line = (byte*)Module1.malloc((uint)bpr + 256);
        pdfwOpenTfRsrc(bpr * 8, height, -3, 0);
        for (int i = 0; i < height; i++)
        {
            byte[] r = i < rows.Count ? rows[i] : new byte[0];
            int mode = i < rows.Count ? rowModes[i] : 0;
            if (2 == mode)
            {
                // the row is completed with zero runs up to the image width
                List<byte> packed = new List<byte>(r);
                for (int left = bpr - PackedLength(r); left > 0; left -= Math.Min(left, 128))
                {
                    packed.Add((byte)(257 - Math.Min(left, 128)));
                    packed.Add(0);
                }
                byte[] pr = packed.ToArray();
                fixed (byte* pp = pr)
                {
                    Module1.pclpdfPassPackBits(pp, bpr, 1, 8);
                }
            }
            else
            {
                for (int k = 0; k < bpr; k++) { line[k] = 0 == mode && k < r.Length ? r[k] : (byte)0; }
                Module1.pclpdfPassMemory((sbyte*)line, bpr);
            }
        }
        Module1.free(line);
        int id;
        pdfwCloseTfRsrc(&id);
        pdfwSetTfRes(rasterRes, rasterRes);
        int hdp = height * 720 / rasterRes;
        pdfwPlaceTfRsrc(id, (LeftOffset + rasterX) * 10, (pageH - rasterY - hdp) * 10, 0);
        y = rasterY + hdp;
        rows.Clear();
        rowModes.Clear();
    }
}
