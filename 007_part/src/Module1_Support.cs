using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

// The writer's outline, log, font-file, crypt, PTC and run-code members, the in-memory dialog
// item, and the zlib entry points, whose compression is handed to System.IO.Compression.
internal unsafe partial class Module1
{
    static readonly byte[] passwordPadding = { 0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08, 0x2E, 0x2E, 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53, 0x69, 0x7A };

    internal static unsafe int failWith(CPdfWrite* writer, string msg)
    {
        setError(writer, msg);
        return failWithLastError(writer);
    }

    internal static unsafe void outlineNodeInit(CPdfWrite* writer, olnodeR* node)
    {
        memset(node, 0, 60u);
    }

    /// <summary>
    /// A new node with a copy of the text, linked as the last child of the current node.
    /// </summary>
    internal static unsafe olnodeR* outlineNewNode(CPdfWrite* writer, sbyte* desc)
    {
        olnodeR* node = (olnodeR*)malloc(60u);
        if (node == null)
        {
            return null;
        }
        outlineNodeInit(writer, node);
        uint length = desc != null ? strlen(desc) : 0u;
        sbyte* text = (sbyte*)malloc(length + 1u);
        if (text == null)
        {
            free(node);
            return null;
        }
        if (length != 0u)
        {
            memcpy(text, desc, length);
        }
        text[length] = 0;
        *(int*)((nint)node + 36) = (int)text;
        nint parent = *(int*)((nint)writer + 355840);
        *(int*)((nint)node + 8) = (int)parent;
        if (*(int*)(parent + 16) != 0)
        {
            *(int*)(*(int*)(parent + 16) + 4) = (int)node;
        }
        else
        {
            *(int*)(parent + 12) = (int)node;
        }
        *(int*)(parent + 16) = (int)node;
        return node;
    }

    internal static unsafe int outlineCloseCurrent(CPdfWrite* writer)
    {
        nint current = *(int*)((nint)writer + 355840);
        if (current == (nint)writer + 355780)
        {
            return 0;
        }
        *(int*)((nint)writer + 355840) = *(int*)(current + 8);
        *(int*)((nint)writer + 355844) = *(int*)((nint)writer + 355844) - 1;
        return 1;
    }

    /// <summary>
    /// Appends a message, with its terminator, growing the buffer as needed.
    /// </summary>
    internal static unsafe void logAppend(LogLines* log, sbyte* msg)
    {
        if (log == null || msg == null)
        {
            return;
        }
        int n = (int)strlen(msg) + 1;
        int used = *(int*)((nint)log + 8);
        int capacity = *(int*)((nint)log + 4);
        if (used + n > capacity)
        {
            int grown = Math.Max(capacity * 2, used + n + 256);
            sbyte* buffer = (sbyte*)@new((uint)grown);
            if (buffer == null)
            {
                return;
            }
            sbyte* old = (sbyte*)*(int*)log;
            if (old != null)
            {
                memcpy(buffer, old, (uint)used);
                delete(old);
            }
            *(int*)log = (int)buffer;
            *(int*)((nint)log + 4) = grown;
        }
        memcpy((void*)(*(int*)log + used), msg, (uint)n);
        *(int*)((nint)log + 8) = used + n;
    }

    /// <summary>
    /// Returns the next message not yet read, or null when all have been read.
    /// </summary>
    internal static unsafe sbyte* logNext(LogLines* log)
    {
        sbyte* msg = logCurrent(log);
        if (msg != null)
        {
            *(int*)((nint)log + 12) = *(int*)((nint)log + 12) + (int)strlen(msg) + 1;
        }
        return msg;
    }

    internal static uint swapBytes32(uint v)
    {
        return v >> 24 | v >> 8 & 0xFF00u | v << 8 & 0xFF0000u | v << 24;
    }

    internal static unsafe void bitsClear(Bits256* bits)
    {
        memset(bits, 0, 4u);
        memset((void*)((nint)bits + 12), 0, 32u);
    }

    /// <summary>
    /// The FF1 character-code table is data these files do not hold, so no code has an entry.
    /// </summary>
    internal static unsafe charcodeMapR* allsymsFindFF1(short ff1val)
    {
        return null;
    }

    internal static unsafe int passFileToStream(CPdfWrite* writer, _iobuf* f, int flen)
    {
        byte* chunk = stackalloc byte[4096];
        while (flen > 0)
        {
            int n = flen > 4096 ? 4096 : flen;
            if (fread(chunk, 1u, (uint)n, f) != (uint)n || writeStreamData(writer, chunk, n) == 0)
            {
                return failWith(writer, "cannot copy the font file");
            }
            flen -= n;
        }
        return 1;
    }

    internal static unsafe int passFontBytes(CPdfWrite* writer, int flen, int flag)
    {
        byte* chunk = stackalloc byte[4096];
        for (int oset = 0; oset < flen; oset += 4096)
        {
            int n = flen - oset > 4096 ? 4096 : flen - oset;
            if (readFontBytes(writer, oset, chunk, n) != 1 || writeStreamData(writer, chunk, n) == 0)
            {
                return failWith(writer, "cannot copy the font file");
            }
        }
        return 1;
    }

    internal static unsafe int readFontBytesInto(CPdfWrite* writer, int flen, int flag, sbyte* pDst, int maxlen)
    {
        int n = flen < maxlen ? flen : maxlen;
        return n > 0 && readFontBytes(writer, 0, pDst, n) == 1 ? n : 0;
    }

    /// <summary>
    /// Embeds a TrueType file (the whole file when flen is 0) as the font's FontFile2 stream.
    /// </summary>
    internal static unsafe int embedFontFile(CPdfWrite* writer, int inx, sbyte* name, int oset, int flen, int bWin)
    {
        sbyte* rec = inx >= 0 && inx < *(int*)((nint)writer + 352080) ? fontRecord(writer, inx) : null;
        sbyte* mode = stackalloc sbyte[3];
        mode[0] = 114;
        mode[1] = 98;
        mode[2] = 0;
        _iobuf* f = rec != null ? fopen(name, mode) : null;
        if (f == null)
        {
            return failWith(writer, "cannot open the font " + cString(name));
        }
        if (flen <= 0)
        {
            fseek(f, 0, 2);
            flen = ftell(f) - oset;
        }
        int id = 0;
        int lenId = 0;
        int ok = closeOpenImage(writer, 0) != 0 && allocObjectId(writer, &id) != 0 && allocObjectId(writer, &lenId) != 0 && beginObject(writer, id) != 0 && writeString(writer, "<< /Length " + lenId + " 0 R /Length1 " + flen + " >>\n") != 0 && beginStream(writer) != 0 && passFontFile(writer, f, oset, flen, bWin) != 0 && writeLengthObject(writer, lenId) != 0 ? 1 : 0;
        fclose(f);
        if (ok == 0)
        {
            return failWithLastError(writer);
        }
        *(int*)(rec + 584) = id;
        return 1;
    }

    /// <summary>
    /// A TrueType file is embeddable unless its OS/2 fsType has the restricted-licence bit (2).
    /// </summary>
    internal static unsafe int fontEmbeddable(CPdfWrite* writer, sbyte* name, int* rLen)
    {
        sbyte* mode = stackalloc sbyte[3];
        mode[0] = 114;
        mode[1] = 98;
        mode[2] = 0;
        _iobuf* f = fopen(name, mode);
        if (f == null)
        {
            return 0;
        }
        fseek(f, 0, 2);
        *rLen = ftell(f);
        byte* head = stackalloc byte[16];
        int embeddable = 0;
        fseek(f, 4, 0);
        if (fread(head, 2u, 1u, f) == 1u)
        {
            int tables = head[0] << 8 | head[1];
            for (int i = 0; i < tables; i++)
            {
                fseek(f, 12 + i * 16, 0);
                if (fread(head, 16u, 1u, f) != 1u)
                {
                    break;
                }
                if (head[0] == 79 && head[1] == 83 && head[2] == 47 && head[3] == 50)
                {
                    fseek(f, (int)swapBytes32(*(uint*)(head + 8)) + 8, 0);
                    embeddable = fread(head, 2u, 1u, f) == 1u && (head[1] & 2) == 0 ? 1 : 0;
                    break;
                }
            }
        }
        fclose(f);
        return embeddable;
    }

    /// <summary>
    /// The manager's first list holds the fonts whose stream is already written.
    /// </summary>
    internal static unsafe int csMgrFontWritten(FntCsMgr* mgr, int refinx, sbyte* pname, int bWin)
    {
        if (mgr == null)
        {
            return 0;
        }
        int* fonts = (int*)*(int*)((nint)mgr + 8);
        for (int i = 0; i < *(int*)mgr; i++)
        {
            if (fonts[i] == refinx)
            {
                return 1;
            }
        }
        return 0;
    }

    internal static unsafe void cryptPadPassword(CPdfCrypt* crypt, byte* dst32, byte* pw)
    {
        int n = 0;
        while (pw != null && n < 32 && pw[n] != 0)
        {
            dst32[n] = pw[n];
            n++;
        }
        for (int i = 0; n < 32; i++, n++)
        {
            dst32[n] = passwordPadding[i];
        }
    }

    internal static unsafe int cryptAcquire(CPdfCrypt* crypt)
    {
        return acquireCryptContext(crypt, (uint*)crypt, null) != 0 ? 1 : cryptSetError(crypt, (int)GetLastError());
    }

    internal static unsafe int cryptSetError(CPdfCrypt* crypt, int code)
    {
        *(int*)((nint)crypt + 20) = code;
        return 0;
    }

    internal static unsafe int md5Final(CPdfCrypt* crypt, byte* dst16, MD5_CTX* context)
    {
        uint length = 16u;
        uint hash = (uint)*(int*)context;
        int ok = CryptGetHashParam(hash, 2u, dst16, &length, 0u);
        CryptDestroyHash(hash);
        *(int*)context = 0;
        return ok != 0 ? 1 : cryptSetError(crypt, 8);
    }

    /// <summary>
    /// Builds the PTC: its error and system objects and the run-code object, which starts with
    /// no pipe, no job and its own context.
    /// </summary>
    internal static unsafe PTC* ptcConstruct(PTC* ptc)
    {
        *(int*)ptc = (int)errConstruct((CErr*)@new(1u));
        *(int*)((nint)ptc + 4) = (int)sysConstruct((CSys*)@new(1u));
        CRunCode* runCode = (CRunCode*)@new(3820u);
        if (runCode != null)
        {
            memset(runCode, 0, 3820u);
            *(int*)((nint)runCode + 2760) = -1;
            *(int*)((nint)runCode + 2100) = -1;
            runCodeSetContext(runCode, null);
            bmk = runCode;
        }
        *(int*)((nint)ptc + 8) = (int)runCode;
        return ptc;
    }

    internal static unsafe int ceb(CRunCode* runCode, sbyte* path, int flag)
    {
        sbyte* server = stackalloc sbyte[260];
        return strlen(path) < 260u && uncServerName(server, path) != 0 ? 1 : 0;
    }

    internal static unsafe int cej(CRunCode* runCode, HINSTANCE__* hInst, sbyte* pDst, int nDst)
    {
        sbyte* path = (sbyte*)((nint)runCode + 12);
        if (*path == 0 || strlen(path) + 1u > (uint)nDst)
        {
            return 0;
        }
        strncpy(pDst, path, (uint)nDst);
        return 1;
    }

    internal static unsafe uint appdataPath(Environment.SpecialFolder folder, sbyte* lpFilename, uint nSize)
    {
        string path = Environment.GetFolderPath(folder) + "\\" + typeof(Module1).Assembly.GetName().Name + ".ini";
        if ((uint)path.Length + 1u > nSize)
        {
            *lpFilename = 0;
            return 0u;
        }
        for (int i = 0; i < path.Length; i++)
        {
            lpFilename[i] = (sbyte)path[i];
        }
        lpFilename[path.Length] = 0;
        return (uint)path.Length;
    }

    internal static unsafe uint cet(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        return appdataPath(Environment.SpecialFolder.CommonApplicationData, lpFilename, nSize);
    }

    internal static unsafe uint ceu(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        return appdataPath(Environment.SpecialFolder.ApplicationData, lpFilename, nSize);
    }

    internal static unsafe int TestRunningFromNetwork(int* rNetwork, sbyte* path)
    {
        *rNetwork = path[0] == 92 && path[1] == 92 ? 1 : 0;
        return 0;
    }

    internal static unsafe string hiddenListPath()
    {
        sbyte* dir = stackalloc sbyte[520];
        dataDirectory(dir, 520);
        return cString(dir) + "products.lst";
    }

    /// <summary>
    /// Reads the product marker list ("name;" entries) into a malloc'd string.
    /// </summary>
    internal static unsafe sbyte* open_read_close()
    {
        string path = hiddenListPath();
        if (!File.Exists(path))
        {
            return null;
        }
        byte[] text = File.ReadAllBytes(path);
        sbyte* entries = (sbyte*)malloc((uint)text.Length + 1u);
        if (entries != null)
        {
            for (int i = 0; i < text.Length; i++)
            {
                entries[i] = (sbyte)text[i];
            }
            entries[text.Length] = 0;
        }
        return entries;
    }

    internal static unsafe int createHidden(sbyte* pprod)
    {
        if (testHidden(pprod) != 0)
        {
            return 1;
        }
        try
        {
            File.AppendAllText(hiddenListPath(), cString(pprod) + ";");
            return 1;
        }
        catch (IOException)
        {
            return 0;
        }
    }

    internal static unsafe void removeHidden(sbyte* pprod)
    {
        sbyte* entries = open_read_close();
        int start;
        if (entries != null && findProductEntry(entries, pprod, &start) != 0)
        {
            string text = cString(entries);
            File.WriteAllText(hiddenListPath(), text.Remove(start, (int)strlen(pprod) + 1));
        }
        free(entries);
    }

    /// <summary>
    /// Adds a control to the in-memory dialog template: DWORD aligned, class atom cls, the title
    /// in UTF-16 and no creation data.
    /// </summary>
    internal static unsafe int inmemdlgAddItem(void* pHandle, tagRECT* pR, sbyte* pszTitle, int id, int cls, int style)
    {
        privR* pv = (privR*)pHandle;
        if (pv == null)
        {
            return 0;
        }
        int titleLength = (int)strlen(pszTitle);
        int pad = (4 - *(int*)((nint)pv + 12) % 4) % 4;
        byte* item = (byte*)reserveTemplate(pv, pad + 26 + titleLength * 2);
        if (item == null)
        {
            return 0;
        }
        item += pad;
        *(int*)item = 0x50000000 | (cls == 128 && style == 0 ? 0x10000 : 0) | style;
        *(int*)(item + 4) = 0;
        *(short*)(item + 8) = (short)pixelsToDialogUnits(pR->left);
        *(short*)(item + 10) = (short)pixelsToDialogUnits(pR->top);
        *(short*)(item + 12) = (short)pixelsToDialogUnits(pR->right - pR->left);
        *(short*)(item + 14) = (short)pixelsToDialogUnits(pR->bottom - pR->top);
        *(short*)(item + 16) = (short)id;
        *(ushort*)(item + 18) = 0xFFFF;
        *(ushort*)(item + 20) = (ushort)cls;
        ushort* title = (ushort*)(item + 22);
        for (int i = 0; i < titleLength; i++)
        {
            title[i] = (byte)pszTitle[i];
        }
        title[titleLength] = 0;
        title[titleLength + 1] = 0;
        DLGTEMPLATE* dialog = (DLGTEMPLATE*)lockTemplate(pv);
        dialog->cdit = (ushort)(dialog->cdit + 1);
        return 1;
    }

    // zlib's lm_init over the 1.1.x deflate_state layout.
    internal static unsafe void lm_init(internal_state* s)
    {
        int[] good = { 0, 4, 4, 4, 4, 8, 8, 8, 32, 32 };
        int[] lazy = { 0, 4, 5, 6, 4, 16, 16, 32, 128, 258 };
        int[] nice = { 0, 8, 16, 32, 16, 32, 128, 128, 258, 258 };
        int[] chain = { 0, 4, 8, 32, 16, 32, 128, 256, 1024, 4096 };
        nint p = (nint)s;
        *(int*)(p + 52) = 2 * *(int*)(p + 36);
        ushort* head = (ushort*)*(int*)(p + 60);
        if (head != null && *(int*)(p + 68) > 0)
        {
            memset(head, 0, (uint)(*(int*)(p + 68) * 2));
        }
        int level = *(int*)(p + 124);
        *(int*)(p + 120) = lazy[level];
        *(int*)(p + 132) = good[level];
        *(int*)(p + 136) = nice[level];
        *(int*)(p + 116) = chain[level];
        *(int*)(p + 100) = 0;
        *(int*)(p + 84) = 0;
        *(int*)(p + 108) = 0;
        *(int*)(p + 88) = 2;
        *(int*)(p + 112) = 2;
        *(int*)(p + 96) = 0;
        *(int*)(p + 64) = 0;
    }

    internal static unsafe void _tr_init(internal_state* s)
    {
        nint p = (nint)s;
        *(int*)(p + 2832) = (int)(p + 140);
        *(int*)(p + 2844) = (int)(p + 2432);
        *(int*)(p + 2856) = (int)(p + 2676);
        *(short*)(p + 5808) = 0;
        *(int*)(p + 5812) = 0;
        *(int*)(p + 5804) = 8;
        initBlock(s);
    }

    sealed class ZDeflater
    {
        internal readonly MemoryStream Pending = new MemoryStream();
        internal DeflateStream Deflater;
        internal int Taken;
        internal bool Finished;
    }

    static readonly Dictionary<int, ZDeflater> deflaters = new Dictionary<int, ZDeflater>();

    /// <summary>
    /// Sets up a zlib (RFC 1950) stream. The state block keeps the parameters; the compression
    /// itself is System.IO.Compression's, with the header written here and the adler32 trailer
    /// from adler32.
    /// </summary>
    internal static unsafe int deflateInit2_(z_stream_s* strm, int level, int method, int windowBits, int memLevel, int strategy, sbyte* version, int stream_size)
    {
        if (level == -1)
        {
            level = 6;
        }
        if (strm == null || method != 8 || windowBits < 8 || windowBits > 15 || level < 0 || level > 9)
        {
            return -2;
        }
        nint s = (nint)calloc(1u, 5816u);
        if (s == 0)
        {
            return -4;
        }
        nint z = (nint)strm;
        *(int*)(z + 28) = (int)s;
        *(int*)s = (int)z;
        *(int*)(s + 40) = windowBits;
        *(int*)(s + 36) = 1 << windowBits;
        *(int*)(s + 44) = (1 << windowBits) - 1;
        *(int*)(s + 124) = level;
        *(int*)(s + 128) = strategy;
        *(byte*)(s + 29) = 8;
        *(int*)(s + 4) = 42;
        *(int*)(z + 8) = 0;
        *(int*)(z + 20) = 0;
        *(int*)(z + 24) = 0;
        *(int*)(z + 44) = 2;
        *(int*)(z + 48) = 1;
        var d = new ZDeflater();
        d.Pending.WriteByte(0x78);
        d.Pending.WriteByte(0x9C);
        d.Deflater = new DeflateStream(d.Pending, level == 0 ? CompressionLevel.NoCompression : level < 6 ? CompressionLevel.Fastest : CompressionLevel.Optimal, true);
        lock (deflaters)
        {
            deflaters[(int)s] = d;
        }
        return 0;
    }

    internal static unsafe int deflate(z_stream_s* strm, int flush)
    {
        nint z = (nint)strm;
        ZDeflater d;
        lock (deflaters)
        {
            if (strm == null || !deflaters.TryGetValue(*(int*)(z + 28), out d))
            {
                return -2;
            }
        }
        int n = *(int*)(z + 4);
        if (n > 0)
        {
            byte* input = (byte*)*(int*)z;
            byte[] data = new byte[n];
            for (int i = 0; i < n; i++)
            {
                data[i] = input[i];
            }
            d.Deflater.Write(data, 0, n);
            *(int*)(z + 48) = (int)adler32((uint)*(int*)(z + 48), input, (uint)n);
            *(int*)z = *(int*)z + n;
            *(int*)(z + 4) = 0;
            *(int*)(z + 8) = *(int*)(z + 8) + n;
        }
        if (flush == 4 && !d.Finished)
        {
            d.Deflater.Dispose();
            uint adler = (uint)*(int*)(z + 48);
            d.Pending.WriteByte((byte)(adler >> 24));
            d.Pending.WriteByte((byte)(adler >> 16));
            d.Pending.WriteByte((byte)(adler >> 8));
            d.Pending.WriteByte((byte)adler);
            d.Finished = true;
        }
        int pending = (int)d.Pending.Length - d.Taken;
        int k = pending < *(int*)(z + 16) ? pending : *(int*)(z + 16);
        if (k > 0)
        {
            byte[] buffer = d.Pending.GetBuffer();
            byte* output = (byte*)*(int*)(z + 12);
            for (int i = 0; i < k; i++)
            {
                output[i] = buffer[d.Taken + i];
            }
            d.Taken += k;
            *(int*)(z + 12) = *(int*)(z + 12) + k;
            *(int*)(z + 16) = *(int*)(z + 16) - k;
            *(int*)(z + 20) = *(int*)(z + 20) + k;
        }
        if (d.Taken == (int)d.Pending.Length)
        {
            d.Pending.SetLength(0);
            d.Pending.Position = 0;
            d.Taken = 0;
            if (d.Finished)
            {
                return 1;
            }
        }
        return 0;
    }

    internal static unsafe int deflateEnd(z_stream_s* strm)
    {
        if (strm == null)
        {
            return -2;
        }
        int s = *(int*)((nint)strm + 28);
        lock (deflaters)
        {
            if (deflaters.TryGetValue(s, out ZDeflater d))
            {
                d.Deflater.Dispose();
                deflaters.Remove(s);
            }
        }
        free((void*)s);
        *(int*)((nint)strm + 28) = 0;
        return 0;
    }
}
