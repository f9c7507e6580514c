/*
 * Stand-in for user32: rectangle helpers and a plain window manager with no screen. A window's
 * client area is 640 x 480; scroll bars keep their range and position per window and bar;
 * device contexts, scrolling and painting succeed and show nothing. There are no controls and no
 * message queue: a sent message answers 0, a posted one is dropped, none is ever waiting.
 */
#include <stddef.h>

typedef struct { int left, top, right, bottom; } rect_t;

int SetRect(rect_t *r, int l, int t, int rr, int b)
{
    if (!r)
        return 0;
    r->left = l;
    r->top = t;
    r->right = rr;
    r->bottom = b;
    return 1;
}

int CopyRect(rect_t *dst, const rect_t *src)
{
    if (!dst || !src)
        return 0;
    *dst = *src;
    return 1;
}

int OffsetRect(rect_t *r, int dx, int dy)
{
    if (!r)
        return 0;
    r->left += dx;
    r->right += dx;
    r->top += dy;
    r->bottom += dy;
    return 1;
}

int InflateRect(rect_t *r, int dx, int dy)
{
    if (!r)
        return 0;
    r->left -= dx;
    r->right += dx;
    r->top -= dy;
    r->bottom += dy;
    return 1;
}

int IntersectRect(rect_t *dst, const rect_t *a, const rect_t *b)
{
    rect_t r;
    r.left = a->left > b->left ? a->left : b->left;
    r.top = a->top > b->top ? a->top : b->top;
    r.right = a->right < b->right ? a->right : b->right;
    r.bottom = a->bottom < b->bottom ? a->bottom : b->bottom;
    if (r.left >= r.right || r.top >= r.bottom) {
        SetRect(dst, 0, 0, 0, 0);
        return 0;
    }
    *dst = r;
    return 1;
}

int GetClientRect(void *hwnd, rect_t *r) { (void)hwnd; return SetRect(r, 0, 0, 640, 480); }
void *GetDC(void *hwnd) { (void)hwnd; return (void *)(size_t)0x200; }
int ReleaseDC(void *hwnd, void *hdc) { (void)hwnd; (void)hdc; return 1; }
int UpdateWindow(void *hwnd) { return hwnd != NULL; }
int ScrollWindow(void *hwnd, int dx, int dy, const void *r, const void *clip) { (void)dx; (void)dy; (void)r; (void)clip; return hwnd != NULL; }
int InvalidateRect(void *hwnd, const rect_t *r, int erase) { (void)hwnd; (void)r; (void)erase; return 1; }
int SendMessageA(void *hwnd, unsigned msg, unsigned wparam, int lparam) { (void)hwnd; (void)msg; (void)wparam; (void)lparam; return 0; }
int PostMessageA(void *hwnd, unsigned msg, unsigned wparam, int lparam) { (void)hwnd; (void)msg; (void)wparam; (void)lparam; return 1; }
int PeekMessageA(void *msg, void *hwnd, unsigned first, unsigned last, unsigned remove) { (void)msg; (void)hwnd; (void)first; (void)last; (void)remove; return 0; }
int TranslateMessage(const void *msg) { (void)msg; return 0; }
int DispatchMessageA(const void *msg) { (void)msg; return 0; }

#define NSCROLL 64
static struct { void *hwnd; int bar, min, max, pos; } scrolls[NSCROLL];

static int scroll_slot(void *hwnd, int bar)
{
    int i, free_slot = -1;
    for (i = 0; i < NSCROLL; i++) {
        if (scrolls[i].hwnd == hwnd && scrolls[i].bar == bar)
            return i;
        if (!scrolls[i].hwnd && free_slot < 0)
            free_slot = i;
    }
    if (free_slot < 0)
        free_slot = 0;
    scrolls[free_slot].hwnd = hwnd;
    scrolls[free_slot].bar = bar;
    scrolls[free_slot].min = scrolls[free_slot].max = scrolls[free_slot].pos = 0;
    return free_slot;
}

int SetScrollRange(void *hwnd, int bar, int min, int max, int redraw)
{
    int i = scroll_slot(hwnd, bar);
    (void)redraw;
    scrolls[i].min = min;
    scrolls[i].max = max;
    if (scrolls[i].pos > max)
        scrolls[i].pos = max;
    if (scrolls[i].pos < min)
        scrolls[i].pos = min;
    return 1;
}

int GetScrollPos(void *hwnd, int bar)
{
    return hwnd ? scrolls[scroll_slot(hwnd, bar)].pos : 0;
}

int SetScrollPos(void *hwnd, int bar, int pos, int redraw)
{
    int i = scroll_slot(hwnd, bar), old = scrolls[i].pos;
    (void)redraw;
    if (pos > scrolls[i].max)
        pos = scrolls[i].max;
    if (pos < scrolls[i].min)
        pos = scrolls[i].min;
    scrolls[i].pos = pos;
    return old;
}
