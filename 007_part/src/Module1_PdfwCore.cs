// The pdfw* entry points and the CPdfWrite members beneath them, with the crypt, font, log and
// outline helpers, the PTC (error, system and run-code objects), the in-memory dialog template and
// the zlib deflate pieces.
internal unsafe partial class Module1
{
    /// <summary>
    /// Returns the value stored four bytes into the map entry for this code, or -1 when no entry
    /// exists for it.
    /// </summary>
    internal static unsafe int allsymsFF1toUnicode(short ff1val)
    {
        charcodeMapR* map = allsymsFindFF1(ff1val);
        if (map == null)
        {
            return -1;
        }
        return *(int*)((nint)map + 4);
    }

    /// <summary>
    /// Tries each provider type with each context flag and stops at the first combination that
    /// succeeds. The crypt argument is not read here.
    /// </summary>
    internal static unsafe int acquireCryptContext(CPdfCrypt* crypt, uint* pProv, sbyte* pszProv)
    {
        // Provider type 24 is tried before type 1, so the first type is preferred whenever both
        // are available.
        uint[] providerTypes = { 24u, 1u };
        uint[] contextFlags = { 0u, 8u, 4026531840u, 4026531848u };
        foreach (uint providerType in providerTypes)
        {
            foreach (uint contextFlag in contextFlags)
            {
                if (CryptAcquireContextA(pProv, null, pszProv, providerType, contextFlag) != 0)
                {
                    return 1;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Destroys the key before releasing the provider context that owns it. Each handle is zeroed
    /// afterwards, so a second call does nothing.
    /// </summary>
    internal static unsafe void releaseCrypt(CPdfCrypt* crypt)
    {
        uint key = (uint)*(int*)((nint)crypt + 4);
        if (key != 0u)
        {
            CryptDestroyKey(key);
            *(int*)((nint)crypt + 4) = 0;
        }
        uint provider = (uint)*(int*)crypt;
        if (provider != 0u)
        {
            CryptReleaseContext(provider, 0u);
            *(int*)crypt = 0;
        }
    }

    internal static unsafe int cryptGetObjectId(CPdfCrypt* crypt)
    {
        return *(int*)((nint)crypt + 8);
    }

    internal static unsafe int cryptSetObjectId(CPdfCrypt* crypt, int id)
    {
        *(int*)((nint)crypt + 8) = id;
        return 0;
    }

    internal static unsafe void cryptDestroyKey(CPdfCrypt* crypt, rc4_key* key)
    {
        uint handle = (uint)*(int*)key;
        if (handle != 0u)
        {
            CryptDestroyKey(handle);
            *(int*)key = 0;
        }
    }

    /// <summary>
    /// Algorithm id 32771 is the CryptoAPI MD5 id. The hash handle is written into the start of the
    /// context. A failure returns the result of cryptSetError with code 6.
    /// </summary>
    internal static unsafe int md5Init(CPdfCrypt* crypt, MD5_CTX* context)
    {
        if (CryptCreateHash((uint)*(int*)crypt, 32771u, 0u, 0u, (uint*)context) == 0)
        {
            return cryptSetError(crypt, 6);
        }
        return 1;
    }

    internal static unsafe int md5Update(CPdfCrypt* crypt, MD5_CTX* context, byte* input, uint inputLen)
    {
        if (CryptHashData((uint)*(int*)context, input, inputLen, 0u) == 0)
        {
            return cryptSetError(crypt, 7);
        }
        return 1;
    }

    /// <summary>
    /// An empty or null owner password falls back to the user password. Key length is bits/8 bytes:
    /// 40 bits gives 5, and anything other than 5 is capped at 16 (for example 256 bits gives 32,
    /// then 16).
    /// </summary>
    internal static unsafe void cryptSetPasswords(CPdfCrypt* crypt, byte* powner, byte* puser, int flags, int bits)
    {
        byte* ownerPassword = powner != null && *powner != 0 ? powner : puser;
        cryptPadPassword(crypt, (byte*)((nint)crypt + 188), ownerPassword);
        cryptPadPassword(crypt, (byte*)((nint)crypt + 220), puser);
        int keyBytes = bits >> 3;
        *(int*)((nint)crypt + 252) = keyBytes;
        // For a 5-byte key the low two bits of flags are cleared and -64 is OR-ed in. For other
        // key lengths the wider mask -3904 is OR-ed in instead.
        if (keyBytes == 5)
        {
            *(int*)((nint)crypt + 152) = flags & -4 | -64;
        }
        else
        {
            *(int*)((nint)crypt + 152) = flags & -4 | -3904;
            if (keyBytes > 16)
            {
                *(int*)((nint)crypt + 252) = 16;
            }
        }
        *(int*)((nint)crypt + 8) = 0;
    }

    /// <summary>
    /// Both steps must succeed. The MD5 context starts at offset 60 and the digest is written at
    /// offset 72.
    /// </summary>
    internal static unsafe int cryptBegin(CPdfCrypt* crypt)
    {
        return cryptAcquire(crypt) != 0 && md5Init(crypt, (MD5_CTX*)((nint)crypt + 60)) != 0 ? 1 : 0;
    }

    internal static unsafe void cryptEnd(CPdfCrypt* crypt)
    {
        releaseCrypt(crypt);
    }

    internal static unsafe int cryptHashData(CPdfCrypt* crypt, byte* pdata, int len)
    {
        return md5Update(crypt, (MD5_CTX*)((nint)crypt + 60), pdata, (uint)len);
    }

    internal static unsafe int cryptHashFinal(CPdfCrypt* crypt)
    {
        return md5Final(crypt, (byte*)((nint)crypt + 72), (MD5_CTX*)((nint)crypt + 60));
    }

    /// <summary>
    /// Copies exactly 16 bytes, the MD5 digest length, into the output record.
    /// </summary>
    internal static unsafe void cryptGetDigest(CPdfCrypt* crypt, pdfcryptOutR* pout)
    {
        byte* digest = (byte*)((nint)crypt + 72);
        byte* target = (byte*)pout;
        for (int i = 0; i < 16; i++)
        {
            target[i] = digest[i];
        }
    }

    /// <summary>
    /// Copies out the pending bytes stored at offset 156 and clears the pending count, so each
    /// pending block is handed over only once. The caller's buffer must hold as many bytes as the
    /// stored count.
    /// </summary>
    internal static unsafe int cryptTakePending(CPdfCrypt* crypt, byte* pbf)
    {
        int pending = *(int*)((nint)crypt + 256);
        if (pending != 0)
        {
            byte* source = (byte*)((nint)crypt + 156);
            for (int i = 0; i < pending; i++)
            {
                pbf[i] = source[i];
            }
            *(int*)((nint)crypt + 256) = 0;
        }
        return pending;
    }

    internal static unsafe int cryptCurrentObjectId(CPdfCrypt* crypt)
    {
        int id = *(int*)((nint)crypt + 8);
        return id != 0 ? id : cryptGetObjectId(crypt);
    }

    /// <summary>
    /// Writes an algorithm id and an AES flag (0 for RC4, 1 for AES). Returns 0 for an unknown type
    /// and leaves the fields unchanged.
    /// </summary>
    internal static unsafe int cryptSetType(CPdfCrypt* crypt, ePdfCryptType CType)
    {
        int known = 1;
        switch (CType)
        {
        case ePdfCryptType.Rc4:
            *(int*)((nint)crypt + 12) = 26625;
            *(int*)((nint)crypt + 16) = 0;
            break;
        case ePdfCryptType.Aes128:
            *(int*)((nint)crypt + 12) = 26126;
            *(int*)((nint)crypt + 16) = 1;
            break;
        case ePdfCryptType.Aes192:
            *(int*)((nint)crypt + 12) = 26127;
            *(int*)((nint)crypt + 16) = 1;
            break;
        case ePdfCryptType.Aes256:
            *(int*)((nint)crypt + 12) = 26128;
            *(int*)((nint)crypt + 16) = 1;
            break;
        default:
            known = 0;
            break;
        }
        return known;
    }

    /// <summary>
    /// Zeroes the provider, key and object-id fields before anything reads them, and makes RC4 the
    /// default type.
    /// </summary>
    internal static unsafe CPdfCrypt* cryptConstruct(CPdfCrypt* crypt)
    {
        *(int*)crypt = 0;
        *(int*)((nint)crypt + 4) = 0;
        *(int*)((nint)crypt + 8) = 0;
        cryptSetType(crypt, ePdfCryptType.Rc4);
        return crypt;
    }

    internal static unsafe int MessageBox(HWND__* hWnd, sbyte* lpText, sbyte* lpCaption, uint uType)
    {
        return MessageBoxA(hWnd, lpText, lpCaption, uType);
    }

    /// <summary>
    /// Builds the shared PTC and then the writer, which keeps a reference to that PTC. If a
    /// constructor throws, the finally block frees the raw memory. A null allocation leaves the
    /// pointer null, and the method then returns 0.
    /// </summary>
    internal static unsafe int pdfwInit()
    {
        PTC* ptcMemory = (PTC*)@new(12u);
        PTC* ptc = null;
        bool ptcBuilt = false;
        try
        {
            if (ptcMemory != null)
            {
                ptc = ptcConstruct(ptcMemory);
            }
            ptcBuilt = true;
        }
        finally
        {
            if (!ptcBuilt)
            {
                delete(ptcMemory);
            }
        }
        sharedPtc = ptc;
        // The writer block is 396964 bytes, so every fixed offset used on the writer must stay
        // below that size.
        CPdfWrite* writerMemory = (CPdfWrite*)@new(396964u);
        CPdfWrite* writer = null;
        bool writerBuilt = false;
        try
        {
            if (writerMemory != null)
            {
                writer = writerConstruct(writerMemory, sharedPtc);
            }
            writerBuilt = true;
        }
        finally
        {
            if (!writerBuilt)
            {
                delete(writerMemory);
            }
        }
        pdfWriter = writer;
        return writer == null ? 0 : 1;
    }

    /// <summary>
    /// Every pdfw* entry point returns 0, null, or nothing when pdfwInit has not produced a
    /// writer.
    /// </summary>
    internal static unsafe int pdfwOpenNewDoc(sbyte* fname)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return openDocument(pdfWriter, fname);
    }

    internal static unsafe int pdfwSetInfo(pdfInfoR* pInfo)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return setDocInfo(pdfWriter, pInfo);
    }

    internal static unsafe int pdfwCloseDoc()
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return closeDocument(pdfWriter);
    }

    internal static unsafe void pdfwDoneDoc()
    {
        if (pdfWriter != null)
        {
            writerDone(pdfWriter);
        }
    }

    internal static unsafe int pdfwOpenPage()
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return openPageLetter(pdfWriter);
    }

    internal static unsafe int pdfwOpenPageDims(int ptwidth, int ptheight)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return openPageDims(pdfWriter, ptwidth, ptheight);
    }

    internal static unsafe int pdfwClosePage()
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return closePage(pdfWriter);
    }

    internal static unsafe int pdfwOpenOLNode(sbyte* desc, int bOpen)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return openOutlineNode(pdfWriter, desc, bOpen);
    }

    internal static unsafe int pdfwCloseOLNode()
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return closeOutlineNode(pdfWriter);
    }

    internal static unsafe int pdfwAddOLLeaf(sbyte* desc)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return addOutlineLeaf(pdfWriter, desc);
    }

    internal static unsafe int pdfwColorAware()
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return colorAware(pdfWriter);
    }

    internal static unsafe int pdfwOpenTiff(int width, int height, int length, int K)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return openTiff(pdfWriter, width, height, length, K);
    }

    internal static unsafe int pdfwCloseTiff()
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return closeTiff(pdfWriter);
    }

    internal static unsafe int pdfwOpenTfRsrc(int width, int height, int K, int bColor)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return openTiffResource(pdfWriter, width, height, K, bColor);
    }

    internal static unsafe int pdfwCloseTfRsrc(int* rId)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return closeTiffResource(pdfWriter, rId);
    }

    internal static unsafe int pdfwCloseTiffRsrc(int* rId, int bPerm)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return closeTiffResourcePerm(pdfWriter, rId, bPerm);
    }

    internal static unsafe int pdfwSetTfRes(int wres, int hres)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return setImageResolution(pdfWriter, wres, hres);
    }

    internal static unsafe int pdfwPlaceTfRsrc(int id, int ptX100, int ptY100, int degCCW)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return placeTiffResource(pdfWriter, id, ptX100, ptY100, degCCW);
    }

    internal static unsafe int pdfwPassBytes(void* p, int nBytes)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return passBytes(pdfWriter, p, nBytes);
    }

    internal static unsafe void pdfwJBigDoc()
    {
        if (pdfWriter != null)
        {
            reserveJBigGlobals(pdfWriter);
        }
    }

    internal static unsafe int pdfwAddJBig2(void* p, int nBytes, int width, int height, int ptX100, int ptY100)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return addJBig2(pdfWriter, p, nBytes, width, height, ptX100, ptY100);
    }

    internal static unsafe int pdfwAddJBig2_Res(void* p, int nBytes, int width, int height, int ptX100, int ptY100, int resw, int resh)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return addJBig2Res(pdfWriter, p, nBytes, width, height, ptX100, ptY100, resw, resh);
    }

    internal static unsafe int pdfwReserveJBig2_Res(int width, int height, int ptX100, int ptY100, int resw, int resh, int* rObjId)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return reserveJBig2Res(pdfWriter, width, height, ptX100, ptY100, resw, resh, rObjId);
    }

    internal static unsafe int pdfwDefReservedJBig(int objId, void* p, int nBytes)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return defineReservedJBig2(pdfWriter, objId, p, nBytes);
    }

    internal static unsafe int pdfwJBigGlobals(void* p, int nBytes)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return addJBigGlobals(pdfWriter, p, nBytes);
    }

    internal static unsafe int pdfwOpenText()
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return openText(pdfWriter);
    }

    internal static unsafe int pdfwCloseText()
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return closeText(pdfWriter);
    }

    internal static unsafe int pdfwSetFont(int ptSize)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return setFontSize(pdfWriter, ptSize);
    }

    internal static unsafe int pdfwSetTextShade(int pctBlack)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return setTextShade(pdfWriter, pctBlack);
    }

    internal static unsafe int pdfwSetTextRGB(int r255, int g255, int b255)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return setTextRgb(pdfWriter, r255, g255, b255);
    }

    internal static unsafe int pdfwAddText(int ptX, int ptY, sbyte* pText)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return addText(pdfWriter, ptX, ptY, pText);
    }

    internal static unsafe int pdfwAddTextExt(int ptX100, int ptY100, sbyte* pText)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return addTextExt(pdfWriter, ptX100, ptY100, pText);
    }

    internal static unsafe int pdfwTextMode(int mode)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return setTextMode(pdfWriter, mode);
    }

    internal static unsafe int pdfwTextDir(int degCCW)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return setTextDirection(pdfWriter, degCCW);
    }

    internal static unsafe int pdfwTextAttrib(int bFixed, int hmi_7200)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return setTextAttrib(pdfWriter, bFixed, hmi_7200);
    }

    internal static unsafe int pdfwShadedRect(int ptX100, int ptY100, int wid100, int ht100, int wpct)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return shadedRect(pdfWriter, ptX100, ptY100, wid100, ht100, wpct);
    }

    internal static unsafe int pdfwDeclareFont(pdfwFontR* pF, ushort* pWid, int* rInx)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return declareFont(pdfWriter, pF, pWid, rInx);
    }

    internal static unsafe int pdfwAllocFontId(int* rInx)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return allocFontIndex(pdfWriter, rInx);
    }

    internal static unsafe int pdfwDecAllocFont(pdfwFontR* pF, ushort* pWid, int refinx, int* pNullOrSid)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return defineFont(pdfWriter, pF, pWid, refinx, pNullOrSid);
    }

    internal static unsafe int pdfwFontStream(int refinx, sbyte* pname, int oset, int flen)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return fontStream(pdfWriter, refinx, pname, oset, flen);
    }

    internal static unsafe int pdfwSelectFont(int refinx, int ptsize_x_100)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return selectFont(pdfWriter, refinx, ptsize_x_100);
    }

    internal static unsafe sbyte* pdfwGetError()
    {
        if (pdfWriter == null)
        {
            return null;
        }
        return getError(pdfWriter);
    }

    internal static unsafe void pdfwSysDate(sbyte* pszDext)
    {
        if (pdfWriter != null)
        {
            sysDate(pdfWriter, pszDext);
        }
    }

    internal static unsafe int pdfwCharsetDefined(int refid)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return charsetDefined(pdfWriter, refid);
    }

    internal static unsafe int pdfwAddCharset(ushort* p256UniCodes, int refid)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return addCharset(pdfWriter, p256UniCodes, refid);
    }

    internal static unsafe int pdfwSetCharset(int refid)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return setCharset(pdfWriter, refid);
    }

    internal static unsafe int pdfwPathBegin(pdfwPathR* pp)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return pathBegin(pdfWriter, pp);
    }

    internal static unsafe int pdfwPathAddPt(int ptX100, int ptY100, int bPenDown)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return pathAddPoint(pdfWriter, ptX100, ptY100, bPenDown);
    }

    internal static unsafe int pdfwPathEnd()
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return pathEnd(pdfWriter);
    }

    internal static unsafe int pdfwPattHatch(pdfwPattHatchR* pHatch)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return patternHatch(pdfWriter, pHatch);
    }

    internal static unsafe int pdfwPattBitmap(pdfwPattBMapR* pBMap)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return patternBitmap(pdfWriter, pBMap);
    }

    internal static unsafe int pdfwPattSolid()
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return patternSolid(pdfWriter);
    }

    internal static unsafe int pdfwSetPattRef(int refid)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return setPatternRef(pdfWriter, refid);
    }

    internal static unsafe void pdfwSetAttrib(int attrid, int val)
    {
        if (pdfWriter != null)
        {
            setAttrib(pdfWriter, attrid, val);
        }
    }

    internal static unsafe int pdfwGetAttrib(int attrid)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return getAttrib(pdfWriter, attrid);
    }

    internal static unsafe void pdfwSetEncrypt(sbyte* powner, sbyte* puser, int flags, int bits)
    {
        if (pdfWriter != null)
        {
            setEncrypt(pdfWriter, powner, puser, flags, bits);
        }
    }

    internal static unsafe void pdfwSetPreferences(pdfPrefsR* pPrefs)
    {
        if (pdfWriter != null)
        {
            setPreferences(pdfWriter, pPrefs);
        }
    }

    internal static unsafe int pdfwFontEmbeddable(sbyte* pName, int* rLen)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return fontEmbeddable(pdfWriter, pName, rLen);
    }

    internal static unsafe void pdfwSetPdfA(int pdfa_level)
    {
        if (pdfWriter != null)
        {
            setPdfALevel(pdfWriter, pdfa_level);
        }
    }

    internal static unsafe int pdfwGetPdfALevel()
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return getPdfALevel(pdfWriter);
    }

    internal static unsafe int pdfwMiscDebug(sbyte* pszName, void* pStrm, int nStrm, void* pGlob, int nGlob)
    {
        if (pdfWriter == null)
        {
            return 0;
        }
        return miscDebug(pdfWriter, pszName, pStrm, nStrm, pGlob, nGlob);
    }

    /// <summary>
    /// Stores the PTC, then creates the crypt and log sub-objects, then sets each state field to a
    /// known value. Only the fields listed here are set; the rest of the block keeps whatever the
    /// raw allocation holds.
    /// </summary>
    internal static unsafe CPdfWrite* writerConstruct(CPdfWrite* writer, PTC* pPTC)
    {
        *(int*)((nint)writer + 12) = (int)pPTC;
        *(int*)writer = 0;
        *(int*)((nint)writer + 4) = 0;
        *(int*)((nint)writer + 8) = 0;
        CPdfCrypt* cryptMemory = (CPdfCrypt*)@new(260u);
        CPdfCrypt* crypt = null;
        bool cryptBuilt = false;
        try
        {
            if (cryptMemory != null)
            {
                crypt = cryptConstruct(cryptMemory);
            }
            cryptBuilt = true;
        }
        finally
        {
            if (!cryptBuilt)
            {
                delete(cryptMemory);
            }
        }
        *(int*)((nint)writer + 16) = (int)crypt;
        LogLines* logMemory = (LogLines*)@new(16u);
        LogLines* log = null;
        bool logBuilt = false;
        try
        {
            if (logMemory != null)
            {
                log = logConstruct(logMemory);
            }
            logBuilt = true;
        }
        finally
        {
            if (!logBuilt)
            {
                delete(logMemory);
            }
        }
        *(int*)((nint)writer + 355064) = (int)log;
        *(int*)((nint)writer + 20) = 0;
        *(int*)((nint)writer + 355068) = 0;
        *(int*)((nint)writer + 352104) = -1;
        *(int*)((nint)writer + 352108) = 100;
        *(int*)((nint)writer + 352112) = 100;
        *(int*)((nint)writer + 352116) = -1;
        *(int*)((nint)writer + 352152) = 1;
        *(int*)((nint)writer + 352156) = 0;
        *(int*)((nint)writer + 352068) = 0;
        *(int*)((nint)writer + 352072) = 0;
        *(int*)((nint)writer + 352076) = 0;
        *(int*)((nint)writer + 352080) = 0;
        *(int*)((nint)writer + 352084) = 0;
        *(int*)((nint)writer + 352088) = 0;
        *(int*)((nint)writer + 352092) = 0;
        *(int*)((nint)writer + 352096) = 0;
        *(int*)((nint)writer + 352100) = 0;
        *(int*)((nint)writer + 352132) = 0;
        *(int*)((nint)writer + 352136) = 0;
        *(int*)((nint)writer + 352144) = 0;
        *(int*)((nint)writer + 352148) = 0;
        *(int*)((nint)writer + 352204) = 0;
        *(int*)((nint)writer + 352164) = 0;
        *(int*)((nint)writer + 352160) = 0;
        *(int*)((nint)writer + 352168) = 0;
        *(int*)((nint)writer + 352172) = 0;
        *(int*)((nint)writer + 352184) = 0;
        *(int*)((nint)writer + 352188) = 0;
        *(int*)((nint)writer + 352192) = 0;
        *(int*)((nint)writer + 355180) = 0;
        *(int*)((nint)writer + 355184) = 0;
        *(int*)((nint)writer + 355188) = 0;
        *(int*)((nint)writer + 355192) = 0;
        *(int*)((nint)writer + 355220) = 0;
        *(int*)((nint)writer + 355224) = 0;
        *(int*)((nint)writer + 355236) = 0;
        *(int*)((nint)writer + 355240) = 0;
        *(int*)((nint)writer + 355848) = 0;
        *(int*)((nint)writer + 355852) = 0;
        *(int*)((nint)writer + 394792) = 0;
        *(int*)((nint)writer + 394788) = 0;
        *(int*)((nint)writer + 394796) = 0;
        *(int*)((nint)writer + 352120) = 0;
        *(int*)((nint)writer + 352124) = 0;
        *(int*)((nint)writer + 352128) = 0;
        *(int*)((nint)writer + 352412) = 0;
        *(int*)((nint)writer + 352416) = 0;
        *(int*)((nint)writer + 352420) = 0;
        *(int*)((nint)writer + 352424) = 0;
        *(int*)((nint)writer + 352428) = 0;
        *(int*)((nint)writer + 352432) = 0;
        *(int*)((nint)writer + 352196) = 0;
        *(int*)((nint)writer + 352200) = 0;
        *(int*)((nint)writer + 352376) = 0;
        *(int*)((nint)writer + 352380) = 0;
        *(int*)((nint)writer + 352208) = 0;
        *(int*)((nint)writer + 352216) = 0;
        *(int*)((nint)writer + 352220) = 0;
        *(int*)((nint)writer + 396960) = 0;
        *(int*)((nint)writer + 352384) = 0;
        *(int*)((nint)writer + 352388) = 0;
        *(int*)((nint)writer + 352396) = 0;
        // Must run last, because it resets the outline root that is embedded in this block.
        outlineInit(writer);
        return writer;
    }

    /// <summary>
    /// Adds the buffer up as 32-bit words, swapping byte order when the flag at 355248 is set.
    /// Trailing bytes beyond a multiple of 4 are ignored: a length of 10 sums 2 words.
    /// </summary>
    internal static unsafe uint sumDwords(CPdfWrite* writer, void* p, int len)
    {
        uint* word = (uint*)p;
        uint sum = 0u;
        int swapBytes = *(int*)((nint)writer + 355248);
        for (int count = len >> 2; count != 0; count--)
        {
            sum += swapBytes != 0 ? swapBytes32(*word) : *word;
            word++;
        }
        return sum;
    }

    internal static unsafe Bits256* bitsConstruct(Bits256* bits)
    {
        bitsClear(bits);
        *(int*)((nint)bits + 4) = 0;
        *(int*)((nint)bits + 8) = 0;
        return bits;
    }

    /// <summary>
    /// Indices outside 0..255 are ignored. The count goes up only the first time a bit is set, so
    /// setting a bit twice counts once. Bits are stored most significant first: index 9 is byte 1,
    /// mask 0x40.
    /// </summary>
    internal static unsafe void bitsSet(Bits256* bits, int inx)
    {
        if ((uint)inx <= 255u && bitsTest(bits, inx) == 0)
        {
            *(int*)bits = *(int*)bits + 1;
            byte* cell = (byte*)((nint)bits + (inx >> 3) + 12);
            *cell = (byte)(128 >> (inx & 7) | *cell);
        }
    }

    internal static unsafe int bitsTest(Bits256* bits, int inx)
    {
        return (128 >> (inx & 7) & *(byte*)((nint)bits + (inx >> 3) + 12)) == 0 ? 0 : 1;
    }

    internal static unsafe int fontNameMatches(FntHead* head, pdfwFontR* pInfo)
    {
        return 0 == _stricmp((sbyte*)((nint)head + 44), (sbyte*)((nint)pInfo + 44)) ? 1 : 0;
    }

    internal static unsafe int fontGetId(FntHead* head)
    {
        return *(int*)((nint)head + 124);
    }

    /// <summary>
    /// The first call stores a heap copy of the name and reports a match. Later calls compare
    /// case-insensitively against that first name.
    /// </summary>
    internal static unsafe int fontMatchOrSetName(FntHead* head, sbyte* pname)
    {
        sbyte* stored = (sbyte*)*(int*)((nint)head + 108);
        if (stored != null)
        {
            return _stricmp(stored, pname) == 0 ? 1 : 0;
        }
        sbyte* end = pname;
        while (*end != 0)
        {
            end++;
        }
        sbyte* copy = (sbyte*)@new((uint)(end - pname + 1));
        *(int*)((nint)head + 108) = (int)copy;
        sbyte* source = pname;
        sbyte ch;
        do
        {
            ch = *source++;
            *copy++ = ch;
        } while (ch != 0);
        return 1;
    }

    internal static unsafe FntCsMgr* csMgrConstruct(FntCsMgr* mgr)
    {
        *(int*)mgr = 0;
        *(int*)((nint)mgr + 16) = 0;
        *(int*)((nint)mgr + 4) = 128;
        *(int*)((nint)mgr + 8) = (int)@new(512u);
        *(int*)((nint)mgr + 20) = 128;
        *(int*)((nint)mgr + 24) = (int)@new(512u);
        *(int*)((nint)mgr + 12) = 0;
        return mgr;
    }

    internal static unsafe int csMgrReady(FntCsMgr* mgr)
    {
        return 1;
    }

    internal static unsafe void markUsedChars(sbyte* pStr, Bits256* pUsed)
    {
        for (byte* ch = (byte*)pStr; *ch != 0; ch++)
        {
            bitsSet(pUsed, *ch);
        }
    }

    /// <summary>
    /// A mapping of 0 means unmapped, so the byte is left as it is. Only the low byte of each
    /// 16-bit map entry is used.
    /// </summary>
    internal static unsafe void remapString(sbyte* pStr, set256* pM)
    {
        ushort* map = (ushort*)pM;
        for (; *pStr != 0; pStr++)
        {
            byte ch = (byte)*pStr;
            byte mapped = (byte)map[ch];
            if (mapped != 0 && mapped != ch)
            {
                *pStr = (sbyte)mapped;
            }
        }
    }

    internal static unsafe int allCharsMapped(sbyte* pStr, set256* pM)
    {
        ushort* map = (ushort*)pM;
        for (; *pStr != 0; pStr++)
        {
            if (map[(byte)*pStr] == 0)
            {
                return 0;
            }
        }
        return 1;
    }

    /// <summary>
    /// Returns the first index whose entry equals the low 16 bits of val.
    /// </summary>
    internal static unsafe int findMappedIndex(set256* pTo, int val, int* rmap)
    {
        ushort* map = (ushort*)pTo;
        ushort wanted = (ushort)val;
        for (int i = 0; i < 256; i++)
        {
            if (map[i] == wanted)
            {
                *rmap = i;
                return 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// If the 256-byte buffer cannot be allocated, the capacity is set to 0 so later writes see no
    /// room.
    /// </summary>
    internal static unsafe LogLines* logConstruct(LogLines* log)
    {
        *(int*)((nint)log + 4) = 256;
        sbyte* buffer = (sbyte*)@new(256u);
        *(int*)log = (int)buffer;
        if (buffer == null)
        {
            *(int*)((nint)log + 4) = 0;
        }
        logClear(log);
        return log;
    }

    internal static unsafe void logClear(LogLines* log)
    {
        *(int*)((nint)log + 8) = 0;
        *(int*)((nint)log + 12) = 0;
    }

    internal static unsafe sbyte* logCurrent(LogLines* log)
    {
        int position = *(int*)((nint)log + 12);
        // Returns null once the read position reaches the written length.
        return position < *(int*)((nint)log + 8) ? (sbyte*)(position + *(int*)log) : null;
    }

    internal static unsafe void outlineInit(CPdfWrite* writer)
    {
        outlineClear(writer);
    }

    internal static unsafe void outlineReset(CPdfWrite* writer)
    {
        outlineFree(writer, (olnodeR*)((nint)writer + 355780));
        outlineClear(writer);
    }

    internal static unsafe int outlineOpenNode(CPdfWrite* writer, sbyte* desc, int pgobjid, int pght, int bOpen)
    {
        olnodeR* node = outlineNewNode(writer, desc);
        if (node == null)
        {
            return 0;
        }
        *(int*)((nint)node + 44) = bOpen;
        *(int*)((nint)node + 48) = pgobjid;
        *(int*)((nint)node + 56) = pght;
        *(int*)((nint)writer + 355840) = (int)node;
        *(int*)((nint)writer + 355844) = *(int*)((nint)writer + 355844) + 1;
        return 1;
    }

    internal static unsafe int outlineAddLeaf(CPdfWrite* writer, sbyte* desc, int pgobjid, int pght)
    {
        olnodeR* node = outlineNewNode(writer, desc);
        if (node == null)
        {
            return 0;
        }
        // A negative page reference means the page is not known yet. The flag records that
        // outlineResolvePending must fill it in later.
        if (pgobjid < 0 || pght < 0)
        {
            *(int*)((nint)writer + 352428) = 1;
        }
        *(int*)((nint)node + 40) = 1;
        *(int*)((nint)node + 48) = pgobjid;
        *(int*)((nint)node + 56) = pght;
        return 1;
    }

    /// <summary>
    /// Recursively fills every negative page object and height, walking both child and sibling
    /// links.
    /// </summary>
    internal static unsafe void outlineFillPending(CPdfWrite* writer, olnodeR* p, int pgobjid, int pght)
    {
        while (p != null)
        {
            if (*(int*)((nint)p + 48) < 0)
            {
                *(int*)((nint)p + 48) = pgobjid;
            }
            if (*(int*)((nint)p + 56) < 0)
            {
                *(int*)((nint)p + 56) = pght;
            }
            outlineFillPending(writer, (olnodeR*)*(int*)((nint)p + 12), pgobjid, pght);
            p = (olnodeR*)*(int*)((nint)p + 4);
        }
    }

    internal static unsafe void outlineResolvePending(CPdfWrite* writer, int pgobjid, int pght)
    {
        if (*(int*)((nint)writer + 352428) != 0)
        {
            outlineFillPending(writer, (olnodeR*)*(int*)((nint)writer + 355792), pgobjid, pght);
            *(int*)((nint)writer + 352428) = 0;
        }
    }

    /// <summary>
    /// Skips siblings that are neither leaves nor have visible children.
    /// </summary>
    internal static unsafe olnodeR* outlineNextVisible(CPdfWrite* writer, olnodeR* p)
    {
        while (p != null && *(int*)((nint)p + 40) == 0 && *(int*)((nint)p + 24) == 0)
        {
            p = (olnodeR*)*(int*)((nint)p + 4);
        }
        return p;
    }

    internal static unsafe void outlineClear(CPdfWrite* writer)
    {
        olnodeR* root = (olnodeR*)((nint)writer + 355780);
        outlineNodeInit(writer, root);
        *(int*)((nint)writer + 355840) = (int)root;
        *(int*)((nint)writer + 355844) = 0;
    }

    /// <summary>
    /// Recounts from zero. A child counts only if it is a leaf or has visible children. An open
    /// child adds its own open count, and every counted child gets an object id. Stops and returns
    /// 0 at the first id that cannot be allocated.
    /// </summary>
    internal static unsafe int outlineCount(CPdfWrite* writer, olnodeR* p)
    {
        *(int*)((nint)p + 20) = 0;
        *(int*)((nint)p + 24) = 0;
        *(int*)((nint)p + 28) = 0;
        *(int*)((nint)p + 32) = 0;
        if (*(int*)((nint)p + 40) == 0)
        {
            for (olnodeR* child = (olnodeR*)*(int*)((nint)p + 12); child != null; child = (olnodeR*)*(int*)((nint)child + 4))
            {
                if (outlineCount(writer, child) == 0)
                {
                    return 0;
                }
                if (*(int*)((nint)child + 40) != 0 || *(int*)((nint)child + 24) != 0)
                {
                    *(int*)((nint)p + 24) = *(int*)((nint)p + 24) + 1;
                    *(int*)((nint)p + 20) = *(int*)((nint)p + 20) + (*(int*)((nint)child + 20) + 1);
                    int openCount = ++*(int*)((nint)p + 28);
                    int totalCount = ++*(int*)((nint)p + 32);
                    if (*(int*)((nint)child + 24) != 0)
                    {
                        if (*(int*)((nint)child + 44) != 0)
                        {
                            *(int*)((nint)p + 28) = *(int*)((nint)child + 28) + openCount;
                        }
                        *(int*)((nint)p + 32) = *(int*)((nint)child + 32) + totalCount;
                    }
                    if (allocObjectId(writer, (int*)((nint)child + 52)) == 0)
                    {
                        return 0;
                    }
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// Frees the text and, for a non-leaf node, every child subtree. The node itself is not freed,
    /// so the caller frees it, as the child loop here does.
    /// </summary>
    internal static unsafe void outlineFree(CPdfWrite* writer, olnodeR* p)
    {
        void* text = (void*)*(int*)((nint)p + 36);
        if (text != null)
        {
            free(text);
            *(int*)((nint)p + 36) = 0;
        }
        if (*(int*)((nint)p + 40) == 0)
        {
            olnodeR* child = (olnodeR*)*(int*)((nint)p + 12);
            while (child != null)
            {
                olnodeR* next = (olnodeR*)*(int*)((nint)child + 4);
                outlineFree(writer, child);
                free(child);
                child = next;
            }
        }
        *(int*)((nint)p + 12) = 0;
        *(int*)((nint)p + 16) = 0;
    }

    internal static unsafe int writerReset(CPdfWrite* writer, void* pRcCtx)
    {
        if (pRcCtx != null)
        {
            *(int*)((nint)writer + 20) = (int)pRcCtx;
        }
        *(int*)((nint)writer + 352068) = 1;
        *(int*)((nint)writer + 352072) = 0;
        *(int*)((nint)writer + 352132) = 0;
        *(int*)((nint)writer + 352136) = 0;
        *(int*)((nint)writer + 352076) = 0;
        *(int*)((nint)writer + 352144) = 0;
        *(int*)((nint)writer + 352152) = 1;
        *(int*)((nint)writer + 352156) = 0;
        *(int*)((nint)writer + 352160) = 0;
        *(int*)((nint)writer + 352164) = 0;
        *(int*)((nint)writer + 352168) = 0;
        *(int*)((nint)writer + 352184) = 0;
        *(int*)((nint)writer + 352176) = 0;
        *(int*)((nint)writer + 352180) = 0;
        *(int*)((nint)writer + 352116) = -1;
        *(int*)((nint)writer + 352376) = 0;
        *(int*)((nint)writer + 352384) = 0;
        *(int*)((nint)writer + 352388) = 0;
        *(int*)((nint)writer + 352392) = 14;
        *(sbyte*)((nint)writer + 1128) = 0;
        *(int*)((nint)writer + 352196) = 0;
        *(int*)((nint)writer + 352380) = 0;
        return 1;
    }

    internal static unsafe void writerDone(CPdfWrite* writer)
    {
        logClear((LogLines*)*(int*)((nint)writer + 355064));
    }

    internal static unsafe void setPdfALevel(CPdfWrite* writer, int pdfa_level)
    {
        // Levels outside 0..2 (negative included, because of the unsigned compare) become 0. The
        // value at 352200 is only ever lowered to this level here, never raised.
        int level = (uint)pdfa_level > 2u ? 0 : pdfa_level;
        *(int*)((nint)writer + 352196) = level;
        if (*(int*)((nint)writer + 352200) > level)
        {
            *(int*)((nint)writer + 352200) = level;
        }
        if (level != 0)
        {
            *(int*)((nint)writer + 352392) = 14;
        }
    }

    internal static unsafe int getPdfALevel(CPdfWrite* writer)
    {
        return *(int*)((nint)writer + 352200);
    }

    internal static unsafe int colorAware(CPdfWrite* writer)
    {
        return 1;
    }

    internal static unsafe int hasText(sbyte* p)
    {
        return p != null && *p != 0 ? 1 : 0;
    }

    internal static unsafe int openPageLetter(CPdfWrite* writer)
    {
        *(int*)((nint)writer + 1108) = 612;
        *(int*)((nint)writer + 1112) = 792;
        return openPage(writer);
    }

    internal static unsafe int openPageDims(CPdfWrite* writer, int ptwidth, int ptheight)
    {
        *(int*)((nint)writer + 1108) = ptwidth;
        *(int*)((nint)writer + 1112) = ptheight;
        return openPage(writer);
    }

    /// <summary>
    /// Uses the current page when one is open. With deferral enabled (attribute 12) it uses -1 for
    /// later resolution; otherwise it uses 0.
    /// </summary>
    internal static unsafe int openOutlineNode(CPdfWrite* writer, sbyte* desc, int bOpen)
    {
        int pageObject, pageHeight;
        if (*(int*)((nint)writer + 352388) != 0)
        {
            pageObject = *(int*)((nint)writer + 1064);
            pageHeight = *(int*)((nint)writer + 1112);
        }
        else if (*(int*)((nint)writer + 352432) != 0)
        {
            pageObject = -1;
            pageHeight = -1;
        }
        else
        {
            pageObject = 0;
            pageHeight = 0;
        }
        return outlineOpenNode(writer, desc, pageObject, pageHeight, bOpen);
    }

    internal static unsafe int closeOutlineNode(CPdfWrite* writer)
    {
        return outlineCloseCurrent(writer);
    }

    /// <summary>
    /// A one-shot override set by attribute 5 reuses the remembered page. Otherwise the current
    /// page is used, or the page is deferred, or the text is kept as one pending bookmark. A second
    /// pending bookmark fails. The override is always cleared on the way out.
    /// </summary>
    internal static unsafe int addOutlineLeaf(CPdfWrite* writer, sbyte* desc)
    {
        int result;
        if (*(int*)((nint)writer + 352396) != 0 && *(int*)((nint)writer + 352400) >= 0)
        {
            result = outlineAddLeaf(writer, desc, *(int*)((nint)writer + 352400), *(int*)((nint)writer + 352404));
        }
        else if (*(int*)((nint)writer + 352388) != 0)
        {
            int pageObject = *(int*)((nint)writer + 1064);
            *(int*)((nint)writer + 352400) = pageObject;
            int pageHeight = *(int*)((nint)writer + 1112);
            *(int*)((nint)writer + 352404) = pageHeight;
            result = outlineAddLeaf(writer, desc, pageObject, pageHeight);
        }
        else if (*(int*)((nint)writer + 352432) != 0)
        {
            result = outlineAddLeaf(writer, desc, -1, -1);
        }
        else if (*(int*)((nint)writer + 396960) != 0)
        {
            result = 0;
        }
        else
        {
            sbyte* pending = (sbyte*)newArray((uint)(lstrlenA(desc) + 1));
            *(int*)((nint)writer + 396960) = (int)pending;
            if (pending != null)
            {
                lstrcpyA(pending, desc);
                result = 1;
            }
            else
            {
                result = 0;
            }
        }
        *(int*)((nint)writer + 352396) = 0;
        return result;
    }

    internal static unsafe void reserveJBigGlobals(CPdfWrite* writer)
    {
        int* globalsId = (int*)((nint)writer + 1124);
        if (*globalsId == 0)
        {
            allocObjectId(writer, globalsId);
        }
    }

    /// <summary>
    /// With bBottom the id is inserted at index 0 and the others move up. There is no capacity
    /// check here.
    /// </summary>
    internal static unsafe void pushResourceId(CPdfWrite* writer, int id, int bBottom)
    {
        int count = *(int*)((nint)writer + 352084);
        int* ids = (int*)((nint)writer + 34608);
        if (bBottom != 0)
        {
            for (int i = count; i > 0; i--)
            {
                ids[i] = ids[i - 1];
            }
            ids[0] = id;
        }
        else
        {
            ids[count] = id;
        }
        *(int*)((nint)writer + 352084) = count + 1;
    }

    /// <summary>
    /// Uses a fixed resolution of 300 by 300.
    /// </summary>
    internal static unsafe int addJBig2(CPdfWrite* writer, void* p, int nBytes, int width, int height, int ptX100, int ptY100)
    {
        return addJBig2Res(writer, p, nBytes, width, height, ptX100, ptY100, 300, 300);
    }

    internal static unsafe int addJBigGlobals(CPdfWrite* writer, void* p, int nBytes)
    {
        if (closeOpenImage(writer, 0) == 0)
        {
            return 0;
        }
        if (beginObject(writer, *(int*)((nint)writer + 1124)) != 0 && writeStreamDict(writer) != 0 && beginStream(writer) != 0 && passBytes(writer, p, nBytes) != 0 && endStreamObject(writer) != 0)
        {
            return 1;
        }
        return failWithLastError(writer);
    }

    internal static unsafe int openTiff(CPdfWrite* writer, int width, int height, int length, int K)
    {
        return openImage(writer, width, height, K, 0);
    }

    internal static unsafe int closeTiff(CPdfWrite* writer)
    {
        return closeImage(writer, 0, 1, null);
    }

    internal static unsafe int openTiffResource(CPdfWrite* writer, int width, int height, int K, int bColor)
    {
        return openImage(writer, width, height, K, bColor);
    }

    internal static unsafe int closeTiffResource(CPdfWrite* writer, int* rId)
    {
        return closeImage(writer, 1, 0, rId);
    }

    internal static unsafe int closeTiffResourcePerm(CPdfWrite* writer, int* rId, int bPerm)
    {
        return closeImage(writer, bPerm, 0, rId);
    }

    /// <summary>
    /// The flag at 352144 sends the bytes to the stream sink, otherwise to the plain writer. A
    /// failure is logged using the last error text.
    /// </summary>
    internal static unsafe int passBytes(CPdfWrite* writer, void* p, int nBytes)
    {
        if (*(int*)((nint)writer + 352144) != 0)
        {
            if (deflateStreamBytes(writer, p, nBytes) != 0)
            {
                return 1;
            }
            return failWithLastError(writer);
        }
        if (writeRaw(writer, p, nBytes) == 0)
        {
            return failWithLastError(writer);
        }
        return 1;
    }

    internal static unsafe sbyte* getError(CPdfWrite* writer)
    {
        return logNext((LogLines*)*(int*)((nint)writer + 355064));
    }

    /// <summary>
    /// Writes v100 as a number and then appends the optional text. On return *pd points at the
    /// final terminator, ready for the next append.
    /// </summary>
    internal static unsafe void appendNumberAndText(CPdfWrite* writer, sbyte** pd, int v100, sbyte* pcpy)
    {
        sbyte* end = *pd;
        formatHundredthsInto(writer, end, v100);
        while (*end != 0)
        {
            end++;
        }
        if (pcpy != null && *pcpy != 0)
        {
            sbyte* source = pcpy;
            sbyte* target = end;
            sbyte ch;
            do
            {
                ch = *source++;
                *target++ = ch;
            } while (ch != 0);
            while (*end != 0)
            {
                end++;
            }
        }
        *pd = end;
    }

    internal static unsafe void appendText(CPdfWrite* writer, sbyte** pd, sbyte* pcpy)
    {
        sbyte* end = *pd;
        sbyte* source = pcpy;
        sbyte* target = end;
        sbyte ch;
        do
        {
            ch = *source++;
            *target++ = ch;
        } while (ch != 0);
        while (*end != 0)
        {
            end++;
        }
        *pd = end;
    }

    /// <summary>
    /// Whole points are scaled by 100 into the hundredths of a point that addTextExt expects.
    /// </summary>
    internal static unsafe int addText(CPdfWrite* writer, int ptX, int ptY, sbyte* pText)
    {
        return addTextExt(writer, ptX * 100, ptY * 100, pText);
    }

    internal static unsafe int setTextMode(CPdfWrite* writer, int mode)
    {
        if (mode != *(int*)((nint)writer + 352076))
        {
            *(int*)((nint)writer + 352076) = mode;
            if (*(int*)((nint)writer + 352072) != 0 && emitRenderMode(writer) == 0)
            {
                return failWithLastError(writer);
            }
        }
        return 1;
    }

    internal static unsafe int declareFont(CPdfWrite* writer, pdfwFontR* pF, ushort* pWid, int* rInx)
    {
        if (allocFontIndex(writer, rInx) == 0)
        {
            return 0;
        }
        return defineFont(writer, pF, pWid, *rInx, null);
    }

    /// <summary>
    /// When deferral is on for a declared font (flag 1) that has not been forced (flag 4), only the
    /// request is recorded. An undeclared font is marked as forced before selection.
    /// </summary>
    internal static unsafe int selectFont(CPdfWrite* writer, int refinx, int ptsize_x_100)
    {
        *(int*)((nint)writer + 352220) = 0;
        *(int*)((nint)writer + 352212) = 0;
        int* fontFlags = (int*)((nint)writer + refinx * 16 + 1848);
        if (*(int*)((nint)writer + 352208) != 0 && (*fontFlags & 1) != 0 && (*fontFlags & 4) == 0)
        {
            *(int*)((nint)writer + 352224) = refinx;
            *(int*)((nint)writer + 352228) = ptsize_x_100;
            *(int*)((nint)writer + 352212) = 1;
            return 1;
        }
        if ((*fontFlags & 1) == 0)
        {
            *fontFlags = *fontFlags | 4;
        }
        return setCurrentFont(writer, refinx, ptsize_x_100, 1);
    }

    internal static unsafe int fontStreamFromCache(CPdfWrite* writer, int refinx, sbyte* pname, int bWin)
    {
        return csMgrFontWritten((FntCsMgr*)*(int*)((nint)writer + 355068), refinx, pname, bWin) != 0 ? 1 : 0;
    }

    /// <summary>
    /// Takes the cached stream only when the font index is in range and its slot still refers to
    /// itself.
    /// </summary>
    internal static unsafe int fontStream(CPdfWrite* writer, int refinx, sbyte* pname, int oset, int flen)
    {
        if (*(int*)((nint)writer + 352208) != 0 && refinx < *(int*)((nint)writer + 352080) && refinx == *(int*)((nint)writer + refinx * 16 + 1852))
        {
            return fontStreamFromCache(writer, refinx, pname, *(int*)((nint)writer + 352148));
        }
        return embedFontFile(writer, refinx, pname, oset, flen, *(int*)((nint)writer + 352148));
    }

    /// <summary>
    /// Normalizes to 0..359: -90 becomes 270 and 450 becomes 90.
    /// </summary>
    internal static unsafe int setTextDirection(CPdfWrite* writer, int degCCW)
    {
        int angle = degCCW % 360;
        *(int*)((nint)writer + 352096) = angle;
        if (angle < 0)
        {
            *(int*)((nint)writer + 352096) = angle + 360;
        }
        return 1;
    }

    internal static unsafe int setTextAttrib(CPdfWrite* writer, int bFixed, int hmi_7200)
    {
        *(int*)((nint)writer + 352120) = 1;
        *(int*)((nint)writer + 352124) = hmi_7200;
        *(int*)((nint)writer + 352128) = bFixed;
        return 1;
    }

    internal static unsafe int setTextShade(CPdfWrite* writer, int pctBlack)
    {
        *(int*)((nint)writer + 352108) = pctBlack;
        return 1;
    }

    /// <summary>
    /// Packs the colour as 0x1RRGGBB. The added 256 sets bit 24, which keeps an RGB value apart
    /// from a plain shade percentage. For example (255,0,0) gives 0x1FF0000.
    /// </summary>
    internal static unsafe int setTextRgb(CPdfWrite* writer, int r255, int g255, int b255)
    {
        *(int*)((nint)writer + 352108) = (((r255 & 255) + 256) * 256 + (g255 & 255)) * 256 + (b255 & 255);
        return 1;
    }

    internal static unsafe int charsetDefined(CPdfWrite* writer, int refid)
    {
        return findCharset(writer, refid, null);
    }

    internal static unsafe int setCharset(CPdfWrite* writer, int refid)
    {
        if (refid < 0)
        {
            *(int*)((nint)writer + 352104) = -1;
            return 1;
        }
        return findCharset(writer, refid, (int*)((nint)writer + 352104));
    }

    internal static unsafe void setAttrib(CPdfWrite* writer, int attrid, int val)
    {
        switch (attrid)
        {
        case 0:
            *(int*)((nint)writer + 352148) = val != 0 ? 1 : 0;
            break;
        case 1:
            *(int*)((nint)writer + 352152) = val != 0 ? 1 : 0;
            break;
        case 2:
            *(int*)((nint)writer + 352156) = val != 0 ? 1 : 0;
            break;
        case 5:
            *(int*)((nint)writer + 352396) = val;
            break;
        case 6:
            *(int*)((nint)writer + 352408) = val;
            *(int*)((nint)writer + 352412) = val < 0 ? 0 : 1;
            *(int*)((nint)writer + 352420) = 1;
            break;
        case 7:
            *(int*)((nint)writer + 352416) = val != 0 ? 1 : 0;
            break;
        case 8:
            *(int*)((nint)writer + 352420) = val != 0 ? 1 : 0;
            break;
        case 9:
            *(int*)((nint)writer + 352424) = val != 0 ? 1 : 0;
            break;
        case 11:
            *(int*)((nint)writer + 352176) = val;
            break;
        case 12:
            *(int*)((nint)writer + 352432) = val;
            break;
        case 13:
            *(int*)((nint)writer + 352204) = val;
            break;
        }
    }

    internal static unsafe int getAttrib(CPdfWrite* writer, int attrid)
    {
        switch (attrid)
        {
        case 0:
            return *(int*)((nint)writer + 352148);
        case 1:
            return *(int*)((nint)writer + 352152);
        case 2:
            return *(int*)((nint)writer + 352156);
        case 3:
            return 1;
        case 4:
            return *(int*)((nint)writer + 396924) != 0 ? *(int*)((nint)writer + 396928) : 0;
        case 5:
            return *(int*)((nint)writer + 352396);
        case 11:
            return *(int*)((nint)writer + 352176);
        }
        return 0;
    }

    /// <summary>
    /// Bit 24 of flags forces the key size from bits and is removed before the flags are passed on.
    /// Without an owner password, passwords are not set.
    /// </summary>
    internal static unsafe void setEncrypt(CPdfWrite* writer, sbyte* powner, sbyte* puser, int flags, int bits)
    {
        if ((flags & 16777216) != 0)
        {
            *(int*)((nint)writer + 352176) = bits;
        }
        flags = flags & 16777215;
        int hasOwner = powner != null && *powner != 0 ? 1 : 0;
        *(int*)((nint)writer + 352164) = hasOwner;
        if (hasOwner != 0)
        {
            int forcedBits = *(int*)((nint)writer + 352176);
            int keyBits = forcedBits != 0 ? forcedBits : bits;
            *(int*)((nint)writer + 352172) = keyBits;
            cryptSetPasswords((CPdfCrypt*)*(int*)((nint)writer + 16), (byte*)powner, (byte*)puser, flags, keyBits);
        }
    }

    /// <summary>
    /// Finds the pattern or adds it. The table holds at most 256 entries, and a new entry is added
    /// only after its object id is allocated. The entry is marked as used either way.
    /// </summary>
    internal static unsafe int usePattern(CPdfWrite* writer, int refid, int* rinx)
    {
        int count = *(int*)((nint)writer + 352092);
        int index = 0;
        while (index < count && *(int*)((nint)writer + index * 12 + 348992) != refid)
        {
            index++;
        }
        if (index >= 256)
        {
            return 0;
        }
        if (index >= count)
        {
            if (allocObjectId(writer, (int*)((nint)writer + index * 12 + 348996)) == 0)
            {
                return 0;
            }
            *(int*)((nint)writer + index * 12 + 348992) = refid;
            *(int*)((nint)writer + 352092) = *(int*)((nint)writer + 352092) + 1;
        }
        *(int*)((nint)writer + index * 12 + 349000) = 1;
        *rinx = index;
        return 1;
    }

    internal static unsafe int writeLengthObject(CPdfWrite* writer, int lenId)
    {
        if (endStream(writer) != 0 && endObject(writer) != 0 && beginObject(writer, lenId) != 0 && writeIntLine(writer, lastStreamLength(writer)) != 0 && endObject(writer) != 0)
        {
            return 1;
        }
        return failWithLastError(writer);
    }

    internal static unsafe int patternSolid(CPdfWrite* writer)
    {
        *(int*)((nint)writer + 352116) = -1;
        return 1;
    }

    internal static unsafe int setPatternRef(CPdfWrite* writer, int refid)
    {
        int count = *(int*)((nint)writer + 352092);
        int index = 0;
        while (index < count && *(int*)((nint)writer + index * 12 + 348992) != refid)
        {
            index++;
        }
        if (index >= count)
        {
            return 0;
        }
        *(int*)((nint)writer + 352116) = index;
        *(int*)((nint)writer + index * 12 + 349000) = 1;
        return 1;
    }

    /// <summary>
    /// With rInx given, it is set to the index, or to -1 when refid is missing.
    /// </summary>
    internal static unsafe int findCharset(CPdfWrite* writer, int refid, int* rInx)
    {
        int count = *(int*)((nint)writer + 352088);
        int index = 0;
        while (index < count && *(int*)((nint)writer + index * 12 + 345920) != refid)
        {
            index++;
        }
        if (rInx != null)
        {
            *rInx = index < count ? index : -1;
        }
        return index < *(int*)((nint)writer + 352088) ? 1 : 0;
    }

    internal static unsafe sbyte* escapeBackslashes(sbyte* psrc, sbyte* pbf)
    {
        sbyte* target = pbf;
        for (sbyte* source = psrc; *source != 0; source++)
        {
            if (*source == 92)
            {
                *target++ = 92;
            }
            *target++ = *source;
        }
        *target = 0;
        return pbf;
    }

    /// <summary>
    /// Grows the table when inx is past its end. A slot holds 16 ids and overflows through spillResourceSlot.
    /// Slot 0 also keeps a separate running count.
    /// </summary>
    internal static unsafe int addResourceId(CPdfWrite* writer, int inx, int id)
    {
        if (inx >= *(int*)((nint)writer + 352064) && addResourceSlot(writer) == 0)
        {
            return 0;
        }
        nint entry = (nint)writer + inx * 76 + 1384;
        if (*(int*)(entry + 4) >= 16 && spillResourceSlot(writer, inx, 1) == 0)
        {
            return 0;
        }
        int used = *(int*)(entry + 4);
        ((int*)(entry + 8))[used] = id;
        *(int*)(entry + 4) = used + 1;
        if (inx == 0)
        {
            *(int*)(entry + 72) = *(int*)(entry + 72) + 1;
        }
        return 1;
    }

    internal static unsafe int failWithLastError(CPdfWrite* writer)
    {
        return fail(writer, lastErrorText(writer));
    }

    internal static unsafe int fail(CPdfWrite* writer, sbyte* msg)
    {
        logAppend((LogLines*)*(int*)((nint)writer + 355064), msg);
        return 0;
    }

    /// <summary>
    /// The offset is relative to the base stored by passFontFile or readFontFile. Returns the fread
    /// item count, so 1 means all nbytes were read.
    /// </summary>
    internal static unsafe int readFontBytes(CPdfWrite* writer, int oset, void* p, int nbytes)
    {
        _iobuf* file = (_iobuf*)*(int*)((nint)writer + 355228);
        fseek(file, *(int*)((nint)writer + 355232) + oset, 0);
        return (int)fread(p, (uint)nbytes, 1u, file);
    }

    internal static unsafe int writeStreamBytes(CPdfWrite* writer, void* p, int nbytes)
    {
        return deflateStreamBytes(writer, p, nbytes);
    }

    internal static unsafe int passFontFile(CPdfWrite* writer, _iobuf* f, int oset, int flen, int bWin)
    {
        if (bWin != 0)
        {
            fseek(f, oset, 0);
            return passFileToStream(writer, f, flen);
        }
        *(int*)((nint)writer + 355228) = (int)f;
        *(int*)((nint)writer + 355232) = oset;
        return passFontBytes(writer, flen, 1);
    }

    internal static unsafe int readFontFile(CPdfWrite* writer, _iobuf* f, int oset, int flen, sbyte* pDst, int maxlen)
    {
        *(int*)((nint)writer + 355228) = (int)f;
        *(int*)((nint)writer + 355232) = oset;
        return readFontBytesInto(writer, flen, 1, pDst, maxlen);
    }

    internal static unsafe int streamPassCallback(void* p, int nb, void* pThis)
    {
        return deflateStreamBytes((CPdfWrite*)pThis, p, nb);
    }

    internal static unsafe int f_ustream_pass(void* p, int nb, void* pThis)
    {
        return writeStreamData((CPdfWrite*)pThis, p, nb);
    }

    internal static unsafe int miscDebug(CPdfWrite* writer, sbyte* pszName, void* pStrm, int nStrm, void* pGlob, int nGlob)
    {
        int ok = openDocument(writer, pszName);
        reserveJBigGlobals(writer);
        if (ok != 0)
        {
            ok = openPageDims(writer, 612, 792) != 0 && addJBig2Res(writer, pStrm, nStrm, 2550, 3300, 0, 0, 300, 300) != 0 && closePage(writer) != 0 && addJBigGlobals(writer, pGlob, nGlob) != 0 && closeDocument(writer) != 0 ? 1 : 0;
        }
        return ok;
    }

    /// <summary>
    /// Resets the object-offset blocks to a single block and clears the error text.
    /// </summary>
    internal static unsafe int outputBegin(CPdfWrite* writer, _iobuf* f)
    {
        *(sbyte*)((nint)writer + 393744) = 0;
        *(int*)((nint)writer + 355848) = (int)f;
        *(int*)((nint)writer + 355852) = 1;
        int* firstBlock = (int*)((nint)writer + 355856);
        *(int*)((nint)writer + 359952) = (int)firstBlock;
        *firstBlock = 0;
        *(int*)((nint)writer + 394780) = 0;
        *(int*)((nint)writer + 394784) = 0;
        *(int*)((nint)writer + 394788) = 0;
        *(int*)((nint)writer + 394792) = 0;
        return 1;
    }

    internal static unsafe int writeLine(CPdfWrite* writer, sbyte* p)
    {
        sbyte* end = p;
        while (*end != 0)
        {
            end++;
        }
        return writeRaw(writer, p, (int)(end - p)) != 0 && writeEol(writer) != 0 ? 1 : 0;
    }

    internal static unsafe int allocObjectId(CPdfWrite* writer, int* rId)
    {
        return newObjectId(writer, rId, 0);
    }

    internal static unsafe int lastStreamLength(CPdfWrite* writer)
    {
        return *(int*)((nint)writer + 394772);
    }

    internal static unsafe void appendRaw(sbyte** pp, sbyte* ps)
    {
        sbyte* target = *pp;
        while (*ps != 0)
        {
            *target++ = *ps++;
        }
        *pp = target;
    }

    internal static unsafe int writeInfoEntry(CPdfWrite* writer, sbyte* pszKey, sbyte* pszValue)
    {
        return writeInfoValue(writer, pszKey, 0, pszValue);
    }

    internal static unsafe int allDigits(sbyte* p, int nd)
    {
        for (int i = 0; i < nd; i++)
        {
            sbyte ch = p[i];
            if (ch < 48 || ch > 57)
            {
                return 0;
            }
        }
        return 1;
    }

    internal static unsafe int writeNewline(CPdfWrite* writer)
    {
        return writeEol(writer);
    }

    internal static unsafe sbyte* lastErrorText(CPdfWrite* writer)
    {
        return (sbyte*)((nint)writer + 393744);
    }

    internal static unsafe int writeRaw(CPdfWrite* writer, void* p, int nb)
    {
        *(int*)((nint)writer + 394768) = *(int*)((nint)writer + 394768) + nb;
        return fwrite(p, (uint)nb, 1u, (_iobuf*)*(int*)((nint)writer + 355848)) == 0u ? 0 : 1;
    }

    internal static unsafe int outputState(CPdfWrite* writer)
    {
        return *(int*)((nint)writer + 394792);
    }

    internal static unsafe int setErrorText(CPdfWrite* writer, sbyte* msg)
    {
        sbyte* target = (sbyte*)((nint)writer + 393744);
        sbyte ch;
        do
        {
            ch = *msg++;
            *target++ = ch;
        } while (ch != 0);
        return 0;
    }

    /// <summary>
    /// Moves the walker to the next object. Each block holds 1024 four-byte entries, so entry 1024
    /// moves to the next block. Returns 0 once the object count is reached.
    /// </summary>
    internal static unsafe int nextObjectSlot(CPdfWrite* writer, oWalkR* pw)
    {
        int objectCount = ++*(int*)((nint)pw + 8);
        int slot = ++*(int*)((nint)pw + 4);
        *(int*)((nint)pw + 12) = *(int*)((nint)pw + 12) + 4;
        if (objectCount >= *(int*)((nint)writer + 355852))
        {
            return 0;
        }
        if (slot >= 1024)
        {
            int block = ++*(int*)pw;
            *(int*)((nint)pw + 4) = 0;
            *(int*)((nint)pw + 12) = *(int*)(block * 4 + (nint)writer + 359952);
        }
        return 1;
    }

    internal static unsafe int bufferBegin(CPdfWrite* writer)
    {
        *(int*)((nint)writer + 394800) = 0;
        *(int*)((nint)writer + 394804) = 0;
        *(int*)((nint)writer + 394808) = 8192;
        void* buffer = malloc(8192u);
        *(int*)((nint)writer + 394796) = (int)buffer;
        return buffer != null ? 1 : 0;
    }

    /// <summary>
    /// The total is capped at 4 MiB. Growth goes to the needed size plus 8192. If realloc fails the
    /// old pointer is overwritten with null.
    /// </summary>
    internal static unsafe int bufferAppend(CPdfWrite* writer, void* p, int nbytes)
    {
        int used = *(int*)((nint)writer + 394800);
        int newLength = nbytes + used;
        if (newLength > 4194304)
        {
            return 0;
        }
        *(int*)((nint)writer + 394800) = newLength;
        if (newLength > *(int*)((nint)writer + 394808))
        {
            int capacity = newLength + 8192;
            *(int*)((nint)writer + 394808) = capacity;
            void* grown = realloc((void*)*(int*)((nint)writer + 394796), (uint)capacity);
            *(int*)((nint)writer + 394796) = (int)grown;
            if (grown == null)
            {
                return 0;
            }
        }
        memmove((void*)(*(int*)((nint)writer + 394796) + used), p, (uint)nbytes);
        return 1;
    }

    internal static unsafe int bufferLength(CPdfWrite* writer)
    {
        return *(int*)((nint)writer + 394800);
    }

    /// <summary>
    /// An empty buffer skips the write but is still freed.
    /// </summary>
    internal static unsafe int bufferFlush(CPdfWrite* writer)
    {
        int length = *(int*)((nint)writer + 394800);
        if (length != 0 && writeStreamData(writer, (void*)*(int*)((nint)writer + 394796), length) == 0)
        {
            return 0;
        }
        free((void*)*(int*)((nint)writer + 394796));
        *(int*)((nint)writer + 394796) = 0;
        return 1;
    }

    internal static unsafe int bufferCompress(CPdfWrite* writer)
    {
        if (*(int*)((nint)writer + 394796) == 0)
        {
            return 0;
        }
        *(int*)((nint)writer + 394804) = 0;
        *(int*)((nint)writer + 394812) = 0;
        *(int*)((nint)writer + 394816) = 1;
        int ok = deflateBuffer(writer);
        free((void*)*(int*)((nint)writer + 394796));
        *(int*)((nint)writer + 394796) = 0;
        return ok == 0 ? 0 : 1;
    }

    /// <summary>
    /// Feeds the input in 2048-byte output chunks until all input is consumed. Each chunk produced
    /// is passed on and counted.
    /// </summary>
    internal static unsafe int deflateChunk(CPdfWrite* writer, void* p, int nbytes)
    {
        *(int*)((nint)writer + 394800) = *(int*)((nint)writer + 394800) + nbytes;
        z_stream_s* stream = (z_stream_s*)((nint)writer + 394820);
        *(int*)stream = (int)p;
        *(int*)((nint)writer + 394824) = nbytes;
        byte* outBuffer = (byte*)((nint)writer + 394876);
        while ((uint)*(int*)((nint)writer + 394824) > 0u)
        {
            *(int*)((nint)writer + 394832) = (int)outBuffer;
            *(int*)((nint)writer + 394836) = 2048;
            if (deflate(stream, 0) < 0)
            {
                return 0;
            }
            int produced = 2048 - *(int*)((nint)writer + 394836);
            if (produced != 0)
            {
                *(int*)((nint)writer + 394804) = *(int*)((nint)writer + 394804) + produced;
                if (writeStreamData(writer, outBuffer, produced) == 0)
                {
                    return 0;
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// Flush code 4 finishes the stream. The loop runs until deflate returns 1, which means stream
    /// end.
    /// </summary>
    internal static unsafe int deflateFinish(CPdfWrite* writer)
    {
        z_stream_s* stream = (z_stream_s*)((nint)writer + 394820);
        byte* outBuffer = (byte*)((nint)writer + 394876);
        int status;
        do
        {
            *(int*)((nint)writer + 394832) = (int)outBuffer;
            *(int*)((nint)writer + 394836) = 2048;
            status = deflate(stream, 4);
            if (status < 0)
            {
                return 0;
            }
            int produced = 2048 - *(int*)((nint)writer + 394836);
            if (produced != 0)
            {
                *(int*)((nint)writer + 394804) = *(int*)((nint)writer + 394804) + produced;
                if (writeStreamData(writer, outBuffer, produced) == 0)
                {
                    return 0;
                }
            }
        } while (status != 1);
        return deflateEnd(stream) >= 0 ? 1 : 0;
    }

    internal static unsafe CErr* errConstruct(CErr* err)
    {
        return err;
    }

    internal static unsafe void errDestruct(CErr* err)
    {
    }

    internal static unsafe int errMessage(CErr* err, void* hwnd, sbyte* pszHdr, sbyte* pszBody, int flags)
    {
        return MessageBox((HWND__*)hwnd, pszBody, pszHdr, (uint)flags);
    }

    internal static unsafe CSys* sysConstruct(CSys* sys)
    {
        return sys;
    }

    internal static unsafe void sysDestruct(CSys* sys)
    {
    }

    internal static unsafe _iobuf* sysOpen(CSys* sys, sbyte* pszName, sbyte* pszAttr)
    {
        return fopen(pszName, pszAttr);
    }

    internal static unsafe int sysUnlink(CSys* sys, sbyte* s)
    {
        return _unlink(s);
    }

    internal static unsafe int sysClose(CSys* sys, _iobuf* f)
    {
        return fclose(f);
    }

    internal static unsafe int sysRename(CSys* sys, sbyte* pszOld, sbyte* pszNew)
    {
        return rename(pszOld, pszNew);
    }

    internal static unsafe void sysRemoveHidden(CSys* sys, sbyte* pprod)
    {
        removeHidden(pprod);
    }

    internal static unsafe int sysTestHidden(CSys* sys, sbyte* pprod)
    {
        return testHidden(pprod);
    }

    internal static unsafe int sysCreateHidden(CSys* sys, sbyte* pprod)
    {
        return createHidden(pprod);
    }

    internal static unsafe void ptcRelease(PTC* ptc)
    {
        CErr* err = (CErr*)*(int*)ptc;
        if (err != null)
        {
            deleteErr(err, 1u);
            *(int*)ptc = 0;
        }
        CSys* sys = (CSys*)*(int*)((nint)ptc + 4);
        if (sys != null)
        {
            deleteSys(sys, 1u);
            *(int*)((nint)ptc + 4) = 0;
        }
        CRunCode* runCode = (CRunCode*)*(int*)((nint)ptc + 8);
        if (runCode != null)
        {
            deleteRunCode(runCode, 1u);
            *(int*)((nint)ptc + 8) = 0;
        }
    }

    internal static unsafe void* deleteErr(CErr* err, uint flags)
    {
        errDestruct(err);
        if ((flags & 1u) != 0u)
        {
            delete(err);
        }
        return err;
    }

    internal static unsafe void* deleteSys(CSys* sys, uint flags)
    {
        sysDestruct(sys);
        if ((flags & 1u) != 0u)
        {
            delete(sys);
        }
        return sys;
    }

    internal static unsafe void* deleteRunCode(CRunCode* runCode, uint flags)
    {
        runCodeDestruct(runCode);
        if ((flags & 1u) != 0u)
        {
            delete(runCode);
        }
        return runCode;
    }

    internal static unsafe void appendBackslash(sbyte* p)
    {
        int length = 0;
        sbyte last = 0;
        while (*p != 0)
        {
            last = *p;
            length++;
            p++;
        }
        if (length != 0 && last != 92 && last != 58)
        {
            p[0] = 92;
            p[1] = 0;
        }
    }

    /// <summary>
    /// Finds the key followed directly by ';'. The loop stops before the last possible start, so a
    /// match at the very end of the text is not found.
    /// </summary>
    internal static unsafe int findProductEntry(sbyte* ssrch, sbyte* ssrchfor, int* rstart)
    {
        int keyLength = (int)strlen(ssrchfor);
        int lastStart = (int)strlen(ssrch) - keyLength;
        for (int position = 0; position < lastStart; position++)
        {
            if (0 == _strnicmp(ssrch + position, ssrchfor, (uint)keyLength) && 59 == ssrch[position + keyLength])
            {
                if (rstart != null)
                {
                    *rstart = position;
                }
                return 1;
            }
        }
        return 0;
    }

    internal static unsafe int testHidden(sbyte* pprod)
    {
        if (pprod == null || *pprod == 0)
        {
            return 0;
        }
        sbyte* entries = open_read_close();
        if (entries == null)
        {
            return 0;
        }
        int found = findProductEntry(entries, pprod, null);
        free(entries);
        return found;
    }

    internal static unsafe void runCodeSetContext(CRunCode* runCode, void* pctx)
    {
        rcodeCtxR* context = pctx != null ? (rcodeCtxR*)pctx : (rcodeCtxR*)((nint)runCode + 800);
        *(int*)((nint)runCode + 1812) = (int)context;
    }

    internal static unsafe int runCodeCheck(CRunCode* runCode, sbyte* pszIniPath, sbyte* pszBaseKey, sbyte* pszProd, sbyte* pszSuppressKey, int* rResult, int* rOpts, int* rSerial, sbyte** rpszCompany)
    {
        return cbc(runCode, pszIniPath, pszBaseKey, pszProd, pszSuppressKey, rResult, rOpts, rSerial, rpszCompany, 0, 1, 0);
    }

    internal static unsafe int runCodeQueryOptions(CRunCode* runCode, sbyte* pszBaseKey, sbyte* pszProd, int* rOpts)
    {
        if (cbf(runCode, pszBaseKey, pszProd, rOpts) == 0)
        {
            cbi(runCode);
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Copies the code and cuts it at the first '-' that comes after the first ':'. The copy is
    /// written in place inside the context.
    /// </summary>
    internal static unsafe int runCodeGetCodes(CRunCode* runCode, sbyte** rpRC, sbyte** rpCO)
    {
        nint context = *(int*)((nint)runCode + 1812);
        lstrcpyA((sbyte*)(context + 320), (sbyte*)(context + 192));
        sbyte* cursor = (sbyte*)(context + 320);
        while (*cursor != 0 && *cursor != 58)
        {
            cursor++;
        }
        while (*cursor != 0 && *cursor != 45)
        {
            cursor++;
        }
        *cursor = 0;
        if (rpRC != null)
        {
            *rpRC = (sbyte*)(context + 320);
        }
        if (rpCO != null)
        {
            *rpCO = (sbyte*)(context + 64);
        }
        return 1;
    }

    /// <summary>
    /// Copies "\\server" from a UNC path. Returns 0 when the path is not UNC or the server name is
    /// empty.
    /// </summary>
    internal static unsafe int uncServerName(sbyte* pszDst, sbyte* pszSrc)
    {
        if (pszSrc[0] == 92 && pszSrc[1] == 92 && pszSrc[2] != 0)
        {
            pszDst[0] = 92;
            pszDst[1] = pszSrc[1];
            int length = 2;
            for (sbyte* source = pszSrc + 2; *source != 0 && *source != 92; source++)
            {
                pszDst[length] = *source;
                length++;
            }
            pszDst[length] = 0;
            return length > 2 ? 1 : 0;
        }
        return 0;
    }

    /// <summary>
    /// Tests once and caches the result. The return value is the field written by
    /// TestRunningFromNetwork, not the inverted status.
    /// </summary>
    internal static unsafe int runningFromNetwork(CRunCode* runCode)
    {
        if (*(int*)((nint)runCode + 788) == 0)
        {
            *(int*)((nint)runCode + 796) = 0 == TestRunningFromNetwork((int*)((nint)runCode + 792), (sbyte*)((nint)runCode + 12)) ? 1 : 0;
            *(int*)((nint)runCode + 788) = 1;
        }
        return *(int*)((nint)runCode + 792);
    }

    internal static unsafe int runCodeState(CRunCode* runCode)
    {
        return cei(runCode);
    }

    /// <summary>
    /// A path is absolute if it starts with '\' or has a drive colon. An empty path counts as
    /// relative.
    /// </summary>
    internal static unsafe int isRelativePath(sbyte* ppath)
    {
        sbyte first = *ppath;
        if (first != 0 && (first == 92 || ppath[1] == 58))
        {
            return 0;
        }
        return 1;
    }

    internal static unsafe sbyte* fileNamePart(sbyte* ppath)
    {
        sbyte* name = ppath;
        for (sbyte* cursor = ppath; *cursor != 0; cursor++)
        {
            if (*cursor == 58 || *cursor == 92)
            {
                name = cursor + 1;
            }
        }
        return name;
    }

    internal static unsafe sbyte* threeCharExtension(sbyte* ppath)
    {
        sbyte* extension = null;
        for (sbyte* cursor = ppath; *cursor != 0; cursor++)
        {
            if (*cursor == 58 || *cursor == 92)
            {
                extension = null;
            }
            else if (*cursor == 46)
            {
                extension = cursor + 1;
            }
        }
        if (extension != null)
        {
            sbyte* end = extension;
            while (*end != 0)
            {
                end++;
            }
            if (end - extension == 3)
            {
                return extension;
            }
        }
        return null;
    }

    internal static unsafe int getDataPath(CRunCode* runCode, HINSTANCE__* hInst, sbyte* pDst, int nDst)
    {
        int ok = 0;
        *pDst = 0;
        if (runningFromNetwork(runCode) != 0 && ceb(runCode, (sbyte*)((nint)runCode + 12), 0) != 0 && cej(runCode, hInst, pDst, nDst) != 0)
        {
            ok = 1;
        }
        return ok;
    }

    /// <summary>
    /// The day encoding uses 31-day months and 372-day years from 1980. The result packs the fields
    /// as MMDDYYYY.
    /// </summary>
    internal static uint encodedDayToDate(uint ad)
    {
        uint yearIndex = ad / 372u;
        int year = (int)yearIndex + 1980;
        ad = ad % 372u;
        return (ad + (ad / 31u * 69u - (uint)(year / 100)) + 101u) * 100u + (uint)year;
    }

    /// <summary>
    /// Takes MMDDYY. Years 70..99 mean 19xx and the rest mean 20xx, and dates before 1980 are
    /// rejected. For example 010280 gives month 0, day 1, year 1980, so 1.
    /// </summary>
    internal static unsafe int dateToEncodedDay(uint num, uint* rad)
    {
        uint monthField = num / 10000u;
        int month = (int)monthField - 1;
        num = num % 10000u;
        uint dayField = num / 100u;
        int day = (int)dayField - 1;
        int year = (int)num - (int)dayField * 100;
        year = (year >= 70 ? 1900 : 2000) + year;
        if ((uint)month <= 11u && (uint)day <= 30u && year >= 1980)
        {
            *rad = (uint)(((year - 1980) * 12 + month) * 31 + day);
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// The field must be exactly ndigs digits followed by ':'. A failure records an error code and
    /// raises the invalid count.
    /// </summary>
    internal static unsafe int parseCodeField(CRunCode* runCode, sbyte* s, int ndigs, int clpar, int* pinv, int* ppar, uint* rval)
    {
        *rval = 0u;
        if (*s == 0)
        {
            return 0;
        }
        int ok = 1;
        *ppar = *ppar + 1;
        int digits = 0;
        uint value = 0u;
        while (s[digits] >= 48 && s[digits] <= 57)
        {
            value = (uint)s[digits] + value * 10u - 48u;
            digits++;
        }
        if (digits == ndigs && s[digits] == 58)
        {
            if (cdl(runCode, s, 0) == 0)
            {
                cci(runCode, clpar, 8);
                *pinv = *pinv + 1;
                ok = 0;
            }
            else
            {
                *rval = value;
            }
        }
        else
        {
            cci(runCode, clpar, 2);
            *pinv = *pinv + 1;
            ok = 0;
        }
        return ok;
    }

    internal static unsafe void writeProfileValue(CRunCode* runCode, sbyte* pszKey, sbyte* pszValue)
    {
        WritePrivateProfileStringA((sbyte*)(*(int*)((nint)runCode + 1812) + 832), pszKey, pszValue, (sbyte*)*(int*)((nint)runCode + 2084));
    }

    internal static unsafe void refreshFromKey(CRunCode* runCode)
    {
        ccq(runCode, (sbyte*)(*(int*)((nint)runCode + 1812) + 908));
        cco(runCode, (sbyte*)(*(int*)((nint)runCode + 1812) + 908));
    }

    internal static unsafe uint maxAndFlagDiff(CRunCode* runCode, uint first, uint second, int par, int* rZeroIfDiff)
    {
        if (first != second)
        {
            *rZeroIfDiff = 0;
            cci(runCode, par + 40, 4);
        }
        return first >= second ? first : second;
    }

    internal static unsafe void assureBackslash(sbyte* p)
    {
        if (*p != 0)
        {
            sbyte last = 0;
            while (*p != 0)
            {
                last = *p;
                p++;
            }
            if (last != 92 && last != 58)
            {
                p[0] = 92;
                p[1] = 0;
            }
        }
    }

    /// <summary>
    /// Uses the same 31-day and 12-month encoding, counted from a fixed base.
    /// </summary>
    internal static ushort dayNumber(int year, int month, int day)
    {
        return (ushort)(day + (year * 12 + month) * 31 - 736592);
    }

    internal static unsafe void dataDirectory(sbyte* rpath, int len)
    {
        appdataGetAppDataFileName(null, rpath, (uint)len);
        sbyte* lastSlash = strrchr(rpath, 92);
        if (lastSlash != null)
        {
            lastSlash[1] = 0;
        }
        else
        {
            *rpath = 0;
        }
    }

    internal static unsafe int parseDigits(sbyte* p, int nd, uint* rval)
    {
        int count = 0;
        uint value = 0u;
        while (count < nd && *p >= 48 && *p <= 57)
        {
            value = (uint)*p + value * 10u - 48u;
            count++;
            p++;
        }
        if (count != nd)
        {
            return 0;
        }
        *rval = value;
        return 1;
    }

    internal static unsafe int takeDigits(sbyte** ps, int nd, uint* rval)
    {
        int ok = parseDigits(*ps, nd, rval);
        if (ok != 0)
        {
            *ps = *ps + nd;
        }
        return ok;
    }

    internal static unsafe int rcsvcGetDataPath(HINSTANCE__* hInst, sbyte* pDst, int nDst)
    {
        if (bmk == null)
        {
            return 0;
        }
        return getDataPath(bmk, hInst, pDst, nDst);
    }

    internal static unsafe void runCodeDestruct(CRunCode* runCode)
    {
        void* mutex = (void*)*(int*)((nint)runCode + 2764);
        if (mutex != null)
        {
            CloseHandle(mutex);
            *(int*)((nint)runCode + 2764) = 0;
        }
        bmk = null;
    }

    internal static unsafe int serviceVersion(CRunCode* runCode, int* rVers)
    {
        if (*(sbyte*)((nint)runCode + 2244) == 0)
        {
            return 0;
        }
        if (*(int*)((nint)runCode + 2092) == 0)
        {
            *(sbyte*)((nint)runCode + 2768) = 48;
            int available = cem(runCode, 1, 2) != 0 && *(byte*)((nint)runCode + 3280) == 0 ? 1 : 0;
            *(int*)((nint)runCode + 2092) = available;
            if (available != 0)
            {
                *(int*)((nint)runCode + 2096) = *(byte*)((nint)runCode + 3281);
            }
        }
        if (rVers != null)
        {
            *rVers = *(int*)((nint)runCode + 2092) != 0 ? *(int*)((nint)runCode + 2096) : 0;
        }
        return *(int*)((nint)runCode + 2092);
    }

    internal static unsafe int servicePresent(CRunCode* runCode)
    {
        if (*(sbyte*)((nint)runCode + 2244) == 0)
        {
            return 0;
        }
        if (*(int*)((nint)runCode + 2088) == 0)
        {
            *(sbyte*)((nint)runCode + 2768) = 16;
            *(int*)((nint)runCode + 2088) = cem(runCode, 1, 1) != 0 && *(byte*)((nint)runCode + 3280) == 0 ? 1 : 0;
        }
        return *(int*)((nint)runCode + 2088);
    }

    internal static unsafe int serviceRegister(CRunCode* runCode, sbyte* pszProd, sbyte* pszKey, int* r_err)
    {
        sbyte* product = (sbyte*)((nint)runCode + 2116);
        lstrcpyA(product, pszProd);
        sbyte* key = (sbyte*)((nint)runCode + 2180);
        lstrcpyA(key, pszKey);
        if (servicePresent(runCode) == 0)
        {
            *r_err = 19;
            return 0;
        }
        *(int*)((nint)runCode + 3792) = 0;
        putByte(runCode, 17);
        putString(runCode, product);
        putString(runCode, key);
        putString(runCode, (sbyte*)((nint)runCode + 2500));
        int ok = cem(runCode, *(int*)((nint)runCode + 3792), 1);
        if (ok == 0)
        {
            *r_err = 20;
        }
        else
        {
            int status = *(byte*)((nint)runCode + 3280);
            *r_err = status;
            ok = status == 0 ? 1 : 0;
        }
        return ok;
    }

    internal static unsafe void serviceRelease(CRunCode* runCode)
    {
        if (*(int*)((nint)runCode + 2100) >= 0)
        {
            *(int*)((nint)runCode + 3792) = 0;
            putByte(runCode, 22);
            putWord(runCode, *(int*)((nint)runCode + 2100));
            cem(runCode, *(int*)((nint)runCode + 3792), 1);
            *(int*)((nint)runCode + 2100) = -1;
        }
    }

    internal static unsafe void serviceReportPages(CRunCode* runCode, int n_addl_pages, int* r_pginstall, int* r_pginterval, int* r_tamp, int* r_lasttamp)
    {
        *(int*)((nint)runCode + 2112) = *(int*)((nint)runCode + 2112) + n_addl_pages;
        *r_pginstall = 0;
        *r_pginterval = 0;
        *r_tamp = 0;
        *r_lasttamp = 0;
        *(int*)((nint)runCode + 3792) = 0;
        putByte(runCode, 20);
        putWord(runCode, *(int*)((nint)runCode + 2100));
        putWord(runCode, *(int*)((nint)runCode + 2112));
        if (cem(runCode, 5, 13) != 0)
        {
            *r_pginstall = getDword((byte*)((nint)runCode + 3281));
            *r_pginterval = getDword((byte*)((nint)runCode + 3285));
            *r_tamp = getWord((byte*)((nint)runCode + 3289));
            *r_lasttamp = getWord((byte*)((nint)runCode + 3291));
        }
        *(int*)((nint)runCode + 2108) = 0;
        *(int*)((nint)runCode + 2112) = 0;
        *(int*)((nint)runCode + 2100) = -1;
    }

    /// <summary>
    /// Retries up to 5 times only while the pipe is busy (error 231). Each retry waits up to 5 s.
    /// </summary>
    internal static unsafe int servicePipeOpen(CRunCode* runCode)
    {
        sbyte* pipeName = (sbyte*)((nint)runCode + 2244);
        for (int attempt = 0; attempt < 5; attempt++)
        {
            void* pipe = CreateFileA(pipeName, 3221225472u, 3u, null, 3u, 0u, null);
            *(int*)((nint)runCode + 2760) = (int)pipe;
            if ((nint)pipe != -1)
            {
                return 1;
            }
            if (GetLastError() != 231u || WaitNamedPipeA(pipeName, 5000u) == 0)
            {
                return 0;
            }
        }
        return 0;
    }

    internal static unsafe void servicePipeClose(CRunCode* runCode)
    {
        int pipe = *(int*)((nint)runCode + 2760);
        if (pipe != -1)
        {
            CloseHandle((void*)pipe);
            *(int*)((nint)runCode + 2760) = -1;
        }
    }

    /// <summary>
    /// Appends to the request buffer at offset 2768. The length at 3792 must be reset to 0 before
    /// each new request.
    /// </summary>
    internal static unsafe void putByte(CRunCode* runCode, byte val)
    {
        *(byte*)(*(int*)((nint)runCode + 3792) + (nint)runCode + 2768) = val;
        *(int*)((nint)runCode + 3792) = *(int*)((nint)runCode + 3792) + 1;
    }

    internal static unsafe void putString(CRunCode* runCode, sbyte* pszStr)
    {
        for (; *pszStr != 0; pszStr++)
        {
            putByte(runCode, (byte)*pszStr);
        }
        putByte(runCode, 0);
    }

    /// <summary>
    /// Words are sent big-endian, high byte first.
    /// </summary>
    internal static unsafe void putWord(CRunCode* runCode, int val)
    {
        putByte(runCode, (byte)(val >> 8));
        putByte(runCode, (byte)val);
    }

    internal static unsafe int getWord(byte* ps)
    {
        return ps[0] << 8 | ps[1];
    }

    internal static unsafe int getDword(byte* ps)
    {
        return ((ps[0] << 8 | ps[1]) << 8 | ps[2]) << 8 | ps[3];
    }

    internal static unsafe uint appdataGetDataPathFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize, int bAsUser)
    {
        if (bAsUser != 0)
        {
            return ceu(hModule, lpFilename, nSize);
        }
        return cet(hModule, lpFilename, nSize);
    }

    internal static int appdataDataPathAsUser()
    {
        return 1;
    }

    internal static unsafe uint appdataGetAppDataFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        return appdataGetDataPathFileName(hModule, lpFilename, nSize, appdataDataPathAsUser());
    }

    internal static unsafe int uncServerNameCopy(sbyte* pszDst, sbyte* pszSrc)
    {
        if (pszSrc[0] == 92 && pszSrc[1] == 92 && pszSrc[2] != 0)
        {
            pszDst[0] = 92;
            pszDst[1] = pszSrc[1];
            int length = 2;
            for (sbyte* source = pszSrc + 2; *source != 0 && *source != 92; source++)
            {
                pszDst[length] = *source;
                length++;
            }
            pszDst[length] = 0;
            return length > 2 ? 1 : 0;
        }
        return 0;
    }

    internal static unsafe void cipherInit(CRunCode* runCode, ushort wKey)
    {
        *(short*)((nint)runCode + 3796) = (short)(wKey + 55511);
    }

    /// <summary>
    /// Each output byte feeds back into the 16-bit state, so bytes must be processed in order.
    /// </summary>
    internal static unsafe byte cipherByte(CRunCode* runCode, byte plain)
    {
        ushort state = *(ushort*)((nint)runCode + 3796);
        byte cipher = (byte)((state >> 8) ^ plain);
        *(short*)((nint)runCode + 3796) = (short)((state + cipher) * *(ushort*)((nint)runCode + 3798) + *(ushort*)((nint)runCode + 3800));
        return cipher;
    }

    /// <summary>
    /// Packs the length and the low 5 bits of the first three and last three characters into 21
    /// bits. Names shorter than 3 characters read before the start of the string.
    /// </summary>
    internal static unsafe uint nameHash(CRunCode* runCode, sbyte* s)
    {
        int length = 0;
        while (s[length] != 0)
        {
            length++;
        }
        return (uint)((((((length * 8 + (s[0] & 31)) * 8 + (s[1] & 31)) * 8 + (s[2] & 31)) * 8 + (s[length - 3] & 31)) * 8 + (s[length - 2] & 31)) * 8 + (s[length - 1] & 31) & 2097151);
    }

    internal static unsafe int copyDigits(sbyte** ppSrc, sbyte* pDst, int n)
    {
        sbyte* source = *ppSrc;
        for (; n != 0; n--)
        {
            sbyte ch = *source;
            if (ch < 48 || ch > 57)
            {
                return 0;
            }
            *pDst++ = ch;
            source++;
        }
        *pDst = 0;
        *ppSrc = source;
        return 1;
    }

    /// <summary>
    /// Two ASCII digits: 528 is 48*11, so "42" gives 42.
    /// </summary>
    internal static unsafe int twoDigitValue(sbyte* p)
    {
        return p[1] + p[0] * 10 - 528;
    }

    /// <summary>
    /// Returns 0 only for a suffix of "-" and then exactly three digits with a value under 800.
    /// </summary>
    internal static unsafe int isValidSerialSuffix(sbyte* p)
    {
        int length = 0;
        while (p[length] != 0)
        {
            length++;
        }
        int position = length - 1;
        int value = 0;
        int scale = 1;
        int digits = 0;
        while (position >= 0 && p[position] >= 48 && p[position] <= 57)
        {
            value = (p[position] - 48) * scale + value;
            scale = scale * 10;
            position--;
            digits++;
        }
        if (digits == 3 && position > 0 && p[position] == 45 && value < 800)
        {
            return 0;
        }
        return 1;
    }

    internal static unsafe void checksumInit(CRunCode* runCode, uint seed)
    {
        *(int*)((nint)runCode + 3804) = (int)seed;
        *(short*)((nint)runCode + 3808) = (short)seed;
        *(int*)((nint)runCode + 3816) = 0;
    }

    /// <summary>
    /// Pads the group to 6 characters with spaces and rotates the state left by 19 bits before
    /// adding the group hash.
    /// </summary>
    internal static unsafe void checksumFlush(CRunCode* runCode)
    {
        while (*(int*)((nint)runCode + 3816) < 6)
        {
            *(sbyte*)(*(int*)((nint)runCode + 3816) + (nint)runCode + 3810) = 32;
            *(int*)((nint)runCode + 3816) = *(int*)((nint)runCode + 3816) + 1;
        }
        *(sbyte*)((nint)runCode + 3816) = 0;
        uint state = (uint)*(int*)((nint)runCode + 3804);
        *(int*)((nint)runCode + 3804) = (int)(state >> 13) + (int)state * 524288;
        *(int*)((nint)runCode + 3804) = *(int*)((nint)runCode + 3804) + (int)cez(runCode, (sbyte*)((nint)runCode + 3810), *(ushort*)((nint)runCode + 3808));
    }

    internal static unsafe void checksumAdd(CRunCode* runCode, sbyte cc)
    {
        *(sbyte*)(*(int*)((nint)runCode + 3816) + (nint)runCode + 3810) = cc;
        *(int*)((nint)runCode + 3816) = *(int*)((nint)runCode + 3816) + 1;
        if (*(int*)((nint)runCode + 3816) >= 6)
        {
            checksumFlush(runCode);
            *(int*)((nint)runCode + 3816) = 0;
        }
    }

    internal static unsafe void checksumResult(CRunCode* runCode, uint* rval)
    {
        if (*(int*)((nint)runCode + 3816) > 0)
        {
            checksumFlush(runCode);
        }
        *rval = (uint)*(int*)((nint)runCode + 3804);
    }

    /// <summary>
    /// The header is 24 bytes plus the title in UTF-16, rounded up to 4-byte alignment, with 1 KiB
    /// spare for controls.
    /// </summary>
    internal static unsafe void* inmemdlgOpen(tagRECT* pR, sbyte* pszTitle)
    {
        privR* priv = (privR*)GlobalAlloc(64u, 20u);
        if (priv != null)
        {
            int titleLength = lstrlenA(pszTitle);
            int used = titleLength * 2 + 24;
            *(int*)((nint)priv + 12) = used;
            *(int*)((nint)priv + 16) = used;
            int remainder = used % 4;
            if (remainder != 0)
            {
                *(int*)((nint)priv + 12) = used - remainder + 4;
            }
            int capacity = *(int*)((nint)priv + 12) + 1024;
            *(int*)((nint)priv + 8) = capacity;
            void* memory = GlobalAlloc(66u, (uint)capacity);
            *(int*)priv = (int)memory;
            if (memory != null)
            {
                DLGTEMPLATE* dialog = (DLGTEMPLATE*)lockTemplate(priv);
                *(int*)((nint)dialog + 4) = 0;
                *(int*)dialog = 281020416;
                *(short*)((nint)dialog + 8) = 0;
                *(short*)((nint)dialog + 10) = (short)pixelsToDialogUnits(*(int*)pR);
                *(short*)((nint)dialog + 12) = (short)pixelsToDialogUnits(*(int*)((nint)pR + 4));
                *(short*)((nint)dialog + 14) = (short)pixelsToDialogUnits(*(int*)((nint)pR + 8) - *(int*)pR);
                *(short*)((nint)dialog + 16) = (short)pixelsToDialogUnits(*(int*)((nint)pR + 12) - *(int*)((nint)pR + 4));
                ushort* menuAndClass = (ushort*)((nint)dialog + 18);
                menuAndClass[0] = 0;
                menuAndClass[1] = 0;
                MultiByteToWideChar(0u, 1u, pszTitle, titleLength, (char*)(menuAndClass + 2), 1024);
            }
            else
            {
                GlobalFree(priv);
                priv = null;
            }
        }
        // Leaves the template unlocked. Callers lock it again through inmemdlgGetHandle.
        unlockTemplate(priv);
        return priv;
    }

    internal static unsafe void inmemdlgDispose(void* pHandle)
    {
        if (pHandle != null)
        {
            unlockTemplate((privR*)pHandle);
            GlobalFree((void*)*(int*)pHandle);
            GlobalFree(pHandle);
        }
    }

    internal static unsafe void* inmemdlgGetHandle(void* pHandle)
    {
        return lockTemplate((privR*)pHandle);
    }

    internal static unsafe int inmemdlgAddButton(void* pHandle, tagRECT* pR, sbyte* pszTitle, int id)
    {
        return inmemdlgAddItem(pHandle, pR, pszTitle, id, 128, 0);
    }

    internal static unsafe int inmemdlgAddCheckBox(void* pHandle, tagRECT* pR, sbyte* pszTitle, int id)
    {
        return inmemdlgAddItem(pHandle, pR, pszTitle, id, 128, 3);
    }

    internal static unsafe int inmemdlgAddStatic(void* pHandle, tagRECT* pR, sbyte* pszTitle)
    {
        return inmemdlgAddItem(pHandle, pR, pszTitle, -1, 130, 0);
    }

    internal static unsafe void* lockTemplate(privR* pv)
    {
        if (pv == null)
        {
            return null;
        }
        if (*(int*)((nint)pv + 4) == 0)
        {
            *(int*)((nint)pv + 4) = (int)GlobalLock((void*)*(int*)pv);
        }
        return (void*)*(int*)((nint)pv + 4);
    }

    internal static unsafe void unlockTemplate(privR* pv)
    {
        if (pv != null && *(int*)((nint)pv + 4) != 0)
        {
            GlobalUnlock((void*)*(int*)pv);
            *(int*)((nint)pv + 4) = 0;
        }
    }

    /// <summary>
    /// Grows by the request plus 1 KiB and returns a pointer to the reserved space. The block must
    /// be unlocked before it is reallocated.
    /// </summary>
    internal static unsafe void* reserveTemplate(privR* pv, int nneed)
    {
        if (pv == null)
        {
            return null;
        }
        if (*(int*)((nint)pv + 12) + nneed > *(int*)((nint)pv + 8))
        {
            unlockTemplate(pv);
            int capacity = nneed + *(int*)((nint)pv + 12) + 1024;
            void* memory = GlobalReAlloc((void*)*(int*)pv, (uint)capacity, 66u);
            if (memory == null)
            {
                return null;
            }
            *(int*)((nint)pv + 8) = capacity;
            *(int*)pv = (int)memory;
        }
        sbyte* block = (sbyte*)lockTemplate(pv);
        if (block != null)
        {
            int used = *(int*)((nint)pv + 12);
            block = block + used;
            *(int*)((nint)pv + 12) = used + nneed;
        }
        return block;
    }

    /// <summary>
    /// Halves the pixel count, for example 300 becomes 150.
    /// </summary>
    internal static int pixelsToDialogUnits(int dim)
    {
        return (dim << 1) / 4;
    }

    /// <summary>
    /// Message 272 is init and 273 is command. OK returns 2 when checkbox 3 is checked and 1
    /// otherwise, and Cancel returns 0.
    /// </summary>
    internal static unsafe int dialogProc(HWND__* hDlg, uint message, uint wParam, int lParam)
    {
        switch (message)
        {
        case 272:
            return 1;
        case 273:
            switch (wParam)
            {
            case 1:
                EndDialog(hDlg, IsDlgButtonChecked(hDlg, 3) == 0u ? 1 : 2);
                return 1;
            case 2:
                EndDialog(hDlg, 0);
                return 1;
            case 3:
                return 1;
            }
            return 0;
        }
        return 0;
    }

    internal static unsafe int deflateInit_(z_stream_s* strm, int level, sbyte* version, int stream_size)
    {
        return deflateInit2_(strm, level, 8, 15, 8, 0, version, stream_size);
    }

    internal static unsafe int deflateReset(z_stream_s* strm)
    {
        if (strm == null || *(int*)((nint)strm + 28) == 0 || *(int*)((nint)strm + 32) == 0 || *(int*)((nint)strm + 36) == 0)
        {
            return -2;
        }
        *(int*)((nint)strm + 20) = 0;
        *(int*)((nint)strm + 8) = 0;
        *(int*)((nint)strm + 24) = 0;
        *(int*)((nint)strm + 44) = 2;
        internal_state* state = (internal_state*)*(int*)((nint)strm + 28);
        *(int*)((nint)state + 20) = 0;
        *(int*)((nint)state + 16) = *(int*)((nint)state + 8);
        if (*(int*)((nint)state + 24) < 0)
        {
            *(int*)((nint)state + 24) = 0;
        }
        *(int*)((nint)state + 4) = *(int*)((nint)state + 24) != 0 ? 113 : 42;
        *(int*)((nint)strm + 48) = 1;
        *(int*)((nint)state + 32) = 0;
        _tr_init(state);
        lm_init(state);
        return 0;
    }

    /// <summary>
    /// Stops early once the match reaches the nice length. The chain is shortened to a quarter once
    /// a good match is found. The result never exceeds the lookahead.
    /// </summary>
    internal static unsafe uint longestMatch(internal_state* s, uint cur_match)
    {
        uint chainLength = (uint)*(int*)((nint)s + 116);
        byte* window = (byte*)*(int*)((nint)s + 48);
        int strstart = *(int*)((nint)s + 100);
        byte* scan = window + strstart;
        int bestLength = *(int*)((nint)s + 112);
        int niceMatch = *(int*)((nint)s + 136);
        int maxDistance = *(int*)((nint)s + 36) - 262;
        uint limit = (uint)strstart > (uint)maxDistance ? (uint)(strstart - maxDistance) : 0u;
        ushort* prev = (ushort*)*(int*)((nint)s + 56);
        uint windowMask = (uint)*(int*)((nint)s + 44);
        byte* strend = window + strstart + 258;
        byte scanEnd1 = scan[bestLength - 1];
        byte scanEnd = scan[bestLength];
        int lookahead = *(int*)((nint)s + 108);
        if ((uint)*(int*)((nint)s + 112) >= (uint)*(int*)((nint)s + 132))
        {
            chainLength = chainLength >> 2;
        }
        if ((uint)niceMatch > (uint)lookahead)
        {
            niceMatch = lookahead;
        }
        do
        {
            byte* match = window + cur_match;
            if (match[bestLength] == scanEnd && match[bestLength - 1] == scanEnd1 && match[0] == scan[0] && match[1] == scan[1])
            {
                scan += 2;
                match += 2;
                do
                {
                    scan++;
                    match++;
                } while (*scan == *match && scan < strend);
                int length = 258 - (int)(strend - scan);
                scan = strend - 258;
                if (length > bestLength)
                {
                    *(int*)((nint)s + 104) = (int)cur_match;
                    bestLength = length;
                    if (length >= niceMatch)
                    {
                        break;
                    }
                    scanEnd1 = scan[bestLength - 1];
                    scanEnd = scan[bestLength];
                }
            }
            cur_match = prev[cur_match & windowMask];
            if (cur_match <= limit)
            {
                break;
            }
            chainLength = chainLength - 1u;
        } while (chainLength != 0u);
        return (uint)bestLength <= (uint)lookahead ? (uint)bestLength : (uint)lookahead;
    }

    /// <summary>
    /// Reduces every 5552 bytes, the largest run that cannot overflow 32 bits before the modulo by
    /// 65521.
    /// </summary>
    internal static unsafe uint adler32(uint adler, byte* buf, uint len)
    {
        if (buf == null)
        {
            return 1u;
        }
        uint sum1 = adler & 65535u;
        uint sum2 = adler >> 16 & 65535u;
        while (len > 0u)
        {
            int chunk = (int)(len < 5552u ? len : 5552u);
            len = len - (uint)chunk;
            for (; chunk != 0; chunk--)
            {
                sum1 = sum1 + *buf++;
                sum2 = sum2 + sum1;
            }
            sum1 = sum1 % 65521u;
            sum2 = sum2 % 65521u;
        }
        return sum2 << 16 | sum1;
    }

    internal static void trStaticInit()
    {
    }

    internal static unsafe void initBlock(internal_state* s)
    {
        for (int n = 0; n < 286; n++)
        {
            *(short*)((nint)s + 140 + n * 4) = 0;
        }
        for (int n = 0; n < 30; n++)
        {
            *(short*)((nint)s + 2432 + n * 4) = 0;
        }
        for (int n = 0; n < 19; n++)
        {
            *(short*)((nint)s + 2676 + n * 4) = 0;
        }
        *(short*)((nint)s + 1164) = 1;
        *(int*)((nint)s + 5796) = 0;
        *(int*)((nint)s + 5792) = 0;
        *(int*)((nint)s + 5800) = 0;
        *(int*)((nint)s + 5784) = 0;
    }

    /// <summary>
    /// Ties on frequency go to the smaller depth, which keeps the tree shallower.
    /// </summary>
    internal static unsafe void pqDownHeap(internal_state* s, ct_data_s* tree, int k)
    {
        int* heap = (int*)((nint)s + 2900);
        byte* depth = (byte*)((nint)s + 5200);
        int heapLength = *(int*)((nint)s + 5192);
        int node = heap[k];
        int child = k << 1;
        while (child <= heapLength)
        {
            if (child < heapLength)
            {
                int right = heap[child + 1];
                int left = heap[child];
                ushort rightFreq = *(ushort*)((nint)tree + right * 4);
                ushort leftFreq = *(ushort*)((nint)tree + left * 4);
                if (rightFreq < leftFreq || rightFreq == leftFreq && depth[right] <= depth[left])
                {
                    child++;
                }
            }
            int smallest = heap[child];
            ushort nodeFreq = *(ushort*)((nint)tree + node * 4);
            ushort smallestFreq = *(ushort*)((nint)tree + smallest * 4);
            if (nodeFreq < smallestFreq || nodeFreq == smallestFreq && depth[node] <= depth[smallest])
            {
                break;
            }
            heap[k] = smallest;
            k = child;
            child = child << 1;
        }
        heap[k] = node;
    }

    /// <summary>
    /// Counts the repeat codes: slot 32 repeats the previous length, 34 is a short run of zeros (3
    /// to 10), and 36 a long run (11 to 138).
    /// </summary>
    internal static unsafe void scanTree(internal_state* s, ct_data_s* tree, int max_code)
    {
        short* blTree = (short*)((nint)s + 2676);
        int previousLength = -1;
        int nextLength = *(ushort*)((nint)tree + 2);
        int count = 0;
        int maxCount = 7;
        int minCount = 4;
        if (nextLength == 0)
        {
            maxCount = 138;
            minCount = 3;
        }
        *(short*)((nint)tree + (max_code + 1) * 4 + 2) = -1;
        for (int n = 0; n <= max_code; n++)
        {
            int currentLength = nextLength;
            nextLength = *(ushort*)((nint)tree + (n + 1) * 4 + 2);
            count++;
            if (count < maxCount && currentLength == nextLength)
            {
                continue;
            }
            if (count < minCount)
            {
                blTree[currentLength * 2] = (short)(blTree[currentLength * 2] + count);
            }
            else if (currentLength != 0)
            {
                if (currentLength != previousLength)
                {
                    blTree[currentLength * 2]++;
                }
                blTree[32]++;
            }
            else if (count <= 10)
            {
                blTree[34]++;
            }
            else
            {
                blTree[36]++;
            }
            count = 0;
            previousLength = currentLength;
            if (nextLength == 0)
            {
                maxCount = 138;
                minCount = 3;
            }
            else if (currentLength == nextLength)
            {
                maxCount = 6;
                minCount = 3;
            }
            else
            {
                maxCount = 7;
                minCount = 4;
            }
        }
    }

    /// <summary>
    /// The stream is marked binary when control and high bytes are more than a quarter of the ASCII
    /// text bytes.
    /// </summary>
    internal static unsafe void setDataType(internal_state* s)
    {
        int n = 0;
        uint binaryFreq = 0u;
        uint asciiFreq = 0u;
        while (n < 7)
        {
            binaryFreq = binaryFreq + *(ushort*)((nint)s + 140 + n * 4);
            n++;
        }
        while (n < 128)
        {
            asciiFreq = asciiFreq + *(ushort*)((nint)s + 140 + n * 4);
            n++;
        }
        while (n < 256)
        {
            binaryFreq = binaryFreq + *(ushort*)((nint)s + 140 + n * 4);
            n++;
        }
        *(sbyte*)((nint)s + 28) = (sbyte)(binaryFreq > asciiFreq >> 2 ? 0 : 1);
    }

    internal static uint biReverse(uint code, int len)
    {
        uint result = 0u;
        do
        {
            result = result | code & 1u;
            code = code >> 1;
            result = result << 1;
            len = len - 1;
        } while (len > 0);
        return result >> 1;
    }

    internal static unsafe void* zcalloc(void* opaque, uint items, uint size)
    {
        return calloc(items, size);
    }

    internal static unsafe void zcfree(void* opaque, void* ptr)
    {
        free(ptr);
    }
}
