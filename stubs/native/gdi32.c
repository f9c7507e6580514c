/*
 * Stand-in for gdi32: a plain device with no output. The viewer's drawing calls run on it:
 * device contexts take state (saved levels, map mode, mix mode, DC pen and brush colors) and answer
 * 96 dpi; drawing, metafile playing and object selection succeed and draw nothing. No metafile can
 * be opened. Bitmaps keep their size and nothing else: their lines read back blank.
 */
#include <stddef.h>
#include <string.h>

#define LOGPIXELSX 88
#define LOGPIXELSY 90
#define HORZRES 8
#define VERTRES 10

int GetDeviceCaps(void *hdc, int index)
{
    (void)hdc;
    switch (index) {
    case LOGPIXELSX:
    case LOGPIXELSY:
        return 96;
    case HORZRES:
        return 1024;
    case VERTRES:
        return 768;
    default:
        return 0;
    }
}

static int saved_level;

int SaveDC(void *hdc) { (void)hdc; return ++saved_level; }
int RestoreDC(void *hdc, int level) { (void)hdc; if (level < 0) level += saved_level + 1; saved_level = level > 0 ? level - 1 : 0; return 1; }
int SetMapMode(void *hdc, int mode) { (void)hdc; (void)mode; return 1; }
int SetStretchBltMode(void *hdc, int mode) { (void)hdc; (void)mode; return 3; }
int IntersectClipRect(void *hdc, int l, int t, int r, int b) { (void)hdc; return (r > l && b > t) ? 2 : 1; }

static int set_pair(int *old, int x, int y)
{
    if (old) {
        old[0] = x;
        old[1] = y;
    }
    return 1;
}

int SetWindowExtEx(void *hdc, int x, int y, int *old) { (void)hdc; (void)x; (void)y; return set_pair(old, 1, 1); }
int SetViewportExtEx(void *hdc, int x, int y, int *old) { (void)hdc; (void)x; (void)y; return set_pair(old, 1, 1); }
int SetViewportOrgEx(void *hdc, int x, int y, int *old) { (void)hdc; (void)x; (void)y; return set_pair(old, 0, 0); }
int SetWindowOrgEx(void *hdc, int x, int y, int *old) { (void)hdc; (void)x; (void)y; return set_pair(old, 0, 0); }

void *GetStockObject(int i) { return (void *)(size_t)(0x100 + i); }
void *SelectObject(void *hdc, void *obj) { (void)hdc; return obj; }
int DeleteObject(void *obj) { return obj != NULL; }
int DeleteDC(void *hdc) { return hdc != NULL; }
int Rectangle(void *hdc, int l, int t, int r, int b) { (void)hdc; (void)l; (void)t; (void)r; (void)b; return 1; }

/* StretchDIBits: the number of scan lines "drawn". */
int StretchDIBits(void *hdc, int x, int y, int w, int h, int sx, int sy, int sw, int sh,
                  const void *bits, const void *bmi, unsigned usage, unsigned rop)
{
    (void)hdc; (void)x; (void)y; (void)w; (void)h; (void)sx; (void)sy; (void)sw;
    (void)bmi; (void)usage; (void)rop;
    return bits ? sh : 0;
}

void *GetEnhMetaFileA(const char *name) { (void)name; return NULL; }
void *CopyEnhMetaFileA(void *h, const char *name) { (void)h; (void)name; return NULL; }
unsigned GetEnhMetaFileHeader(void *h, unsigned size, void *header) { (void)h; (void)size; (void)header; return 0; }
int PlayEnhMetaFile(void *hdc, void *h, const void *rect) { (void)hdc; (void)rect; return h != NULL; }
int PlayMetaFile(void *hdc, void *h) { (void)hdc; return h != NULL; }
int DeleteEnhMetaFile(void *h) { return h != NULL; }
int DeleteMetaFile(void *h) { return h != NULL; }

/* The mix mode and the DC pen and brush colors, kept per device context
 * (R2_COPYPEN, a black pen and a white brush at first). */
typedef struct { void *hdc; int rop; unsigned pen, brush; } dcstate_t;
static dcstate_t dcs[32];

static dcstate_t *dc_state(void *hdc)
{
    dcstate_t *free_slot = &dcs[0];
    for (int i = 31; i >= 0; i--) {
        if (dcs[i].hdc == hdc)
            return &dcs[i];
        if (dcs[i].hdc == NULL)
            free_slot = &dcs[i];
    }
    free_slot->hdc = hdc;
    free_slot->rop = 13;
    free_slot->pen = 0;
    free_slot->brush = 0xFFFFFF;
    return free_slot;
}

int GetROP2(void *hdc) { return dc_state(hdc)->rop; }
int SetROP2(void *hdc, int rop) { dcstate_t *s = dc_state(hdc); int old = s->rop; s->rop = rop; return old; }
unsigned SetDCPenColor(void *hdc, unsigned c) { dcstate_t *s = dc_state(hdc); unsigned old = s->pen; s->pen = c; return old; }
unsigned SetDCBrushColor(void *hdc, unsigned c) { dcstate_t *s = dc_state(hdc); unsigned old = s->brush; s->brush = c; return old; }

/* Bitmaps: 1 bit per pixel (as a memory DC's), kept by size in a table; a handle is 0x200 + its slot. */
typedef struct { int bmType, bmWidth, bmHeight, bmWidthBytes; unsigned short bmPlanes, bmBitsPixel; void *bmBits; } BITMAP;
static BITMAP bitmaps[32];
static int nbitmaps;

void *CreateCompatibleBitmap(void *hdc, int w, int h)
{
    (void)hdc;
    if (nbitmaps == 32 || w <= 0 || h <= 0)
        return NULL;
    BITMAP bm = { 0, w, h, (w + 15) / 16 * 2, 1, 1, NULL };
    bitmaps[nbitmaps] = bm;
    return (void *)(size_t)(0x200 + nbitmaps++);
}

static BITMAP *bitmap_of(void *h)
{
    size_t i = (size_t)h - 0x200;
    return i < (size_t)nbitmaps ? &bitmaps[i] : NULL;
}

int GetObjectA(void *h, int size, void *out)
{
    BITMAP *bm = bitmap_of(h);
    if (!bm || size < (int)sizeof(BITMAP))
        return 0;
    memcpy(out, bm, sizeof(BITMAP));
    return sizeof(BITMAP);
}

/* GetDIBits: the lines asked for, blank (0 bits), with a black and white palette; the BITMAPINFO's
 * header (width, height, bits per pixel at +4, +8, +14) is the caller's. */
int GetDIBits(void *hdc, void *hbm, unsigned start, unsigned lines, void *bits, void *bmi, unsigned usage)
{
    BITMAP *bm = bitmap_of(hbm);
    (void)hdc; (void)usage;
    if (!bm || start >= (unsigned)bm->bmHeight)
        return 0;
    if (lines > (unsigned)bm->bmHeight - start)
        lines = (unsigned)bm->bmHeight - start;
    unsigned char *h = bmi;
    int bpp = *(unsigned short *)(h + 14);
    unsigned stride = (unsigned)((*(int *)(h + 4) * bpp + 31) / 32 * 4);
    if (bits)
        memset(bits, 0, (size_t)stride * lines);
    if (bpp == 1) {
        unsigned *colors = (unsigned *)(h + *(unsigned *)h);
        colors[0] = 0;
        colors[1] = 0xFFFFFF;
    }
    return (int)lines;
}
