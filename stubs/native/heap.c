/*
 * Stand-in for the Windows heap (msvcrt malloc/calloc/realloc/free, C++ operator new/delete,
 * GlobalAlloc/LocalAlloc/HeapAlloc and friends) that the parts call.
 * The parts keep pointers in 32-bit ints, so every block comes from one arena below 2 GiB
 * (512 MiB under 0x40000000, where Mono's JIT starts),
 * zeroed, in power-of-two size classes; a handle is the block's own address.
 */
#define _GNU_SOURCE
#include <stddef.h>
#include <stdint.h>
#include <string.h>
#include <pthread.h>
#include <sys/mman.h>

#ifndef MAP_FIXED_NOREPLACE
#define MAP_FIXED_NOREPLACE 0x100000
#endif

#define ARENA_SIZE ((size_t)1 << 29)
#define MIN_CLASS 4
#define NCLASS 31

typedef struct { uint32_t cls; uint32_t size; uint32_t pad[2]; } head_t;

static char *arena, *arena_top, *arena_end;
static void *free_list[NCLASS];
static pthread_mutex_t heap_lock = PTHREAD_MUTEX_INITIALIZER;

static int arena_open(void)
{
    static const uintptr_t hints[] = { 0x20000000, 0x60000000, 0x10000000 };
    for (size_t i = 0; i < sizeof hints / sizeof hints[0]; i++) {
        void *p = mmap((void *)hints[i], ARENA_SIZE, PROT_READ | PROT_WRITE,
                       MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_FIXED_NOREPLACE, -1, 0);
        if (p == (void *)hints[i]) {
            arena = arena_top = p;
            arena_end = arena + ARENA_SIZE;
            return 1;
        }
        if (p != MAP_FAILED)
            munmap(p, ARENA_SIZE);
    }
    return 0;
}

void *pt_malloc(size_t n)
{
    uint32_t cls = MIN_CLASS;
    head_t *h;
    while (((size_t)1 << cls) < n + sizeof(head_t))
        if (++cls >= NCLASS)
            return NULL;
    pthread_mutex_lock(&heap_lock);
    if (!arena && !arena_open()) {
        pthread_mutex_unlock(&heap_lock);
        return NULL;
    }
    if (free_list[cls]) {
        h = free_list[cls];
        free_list[cls] = *(void **)(h + 1);
    } else if (arena_end - arena_top >= ((ptrdiff_t)1 << cls)) {
        h = (head_t *)arena_top;
        arena_top += (size_t)1 << cls;
    } else {
        pthread_mutex_unlock(&heap_lock);
        return NULL;
    }
    pthread_mutex_unlock(&heap_lock);
    memset(h, 0, (size_t)1 << cls);
    h->cls = cls;
    h->size = (uint32_t)n;
    return h + 1;
}

void pt_free(void *p)
{
    head_t *h = (head_t *)p - 1;
    if (!p || (char *)p < arena || (char *)p >= arena_end)
        return;
    pthread_mutex_lock(&heap_lock);
    *(void **)p = free_list[h->cls];
    free_list[h->cls] = h;
    pthread_mutex_unlock(&heap_lock);
}

size_t pt_msize(void *p)
{
    return p ? ((head_t *)p - 1)->size : 0;
}

void *pt_calloc(size_t n, size_t m)
{
    return pt_malloc(n * m);
}

void *pt_realloc(void *p, size_t n)
{
    void *q;
    if (!p)
        return pt_malloc(n);
    if (!n) {
        pt_free(p);
        return NULL;
    }
    if (n + sizeof(head_t) <= ((size_t)1 << ((head_t *)p - 1)->cls)) {
        head_t *h = (head_t *)p - 1;
        if (n > h->size)
            memset((char *)p + h->size, 0, n - h->size);
        h->size = (uint32_t)n;
        return p;
    }
    q = pt_malloc(n);
    if (q) {
        memcpy(q, p, pt_msize(p));
        pt_free(p);
    }
    return q;
}

char *pt_strdup(const char *s)
{
    size_t n = strlen(s) + 1;
    char *p = pt_malloc(n);
    if (p)
        memcpy(p, s, n);
    return p;
}

/* kernel32: GlobalAlloc, LocalAlloc, HeapAlloc; the handle is the block. */
void *GlobalAlloc(unsigned flags, size_t n) { (void)flags; return pt_malloc(n ? n : 1); }
void *GlobalReAlloc(void *h, size_t n, unsigned flags) { (void)flags; return pt_realloc(h, n); }
void *GlobalLock(void *h) { return h; }
int GlobalUnlock(void *h) { (void)h; return 0; }
void *GlobalFree(void *h) { pt_free(h); return NULL; }
size_t GlobalSize(void *h) { return pt_msize(h); }
void *GlobalHandle(void *p) { return p; }
void *LocalAlloc(unsigned flags, size_t n) { (void)flags; return pt_malloc(n ? n : 1); }
void *LocalReAlloc(void *h, size_t n, unsigned flags) { (void)flags; return pt_realloc(h, n); }
void *LocalLock(void *h) { return h; }
int LocalUnlock(void *h) { (void)h; return 0; }
void *LocalFree(void *h) { pt_free(h); return NULL; }
size_t LocalSize(void *h) { return pt_msize(h); }
void *GetProcessHeap(void) { return (void *)1; }
void *HeapAlloc(void *heap, unsigned flags, size_t n) { (void)heap; (void)flags; return pt_malloc(n); }
void *HeapReAlloc(void *heap, unsigned flags, void *p, size_t n) { (void)heap; (void)flags; return pt_realloc(p, n); }
int HeapFree(void *heap, unsigned flags, void *p) { (void)heap; (void)flags; pt_free(p); return 1; }
size_t HeapSize(void *heap, unsigned flags, void *p) { (void)heap; (void)flags; return pt_msize(p); }
