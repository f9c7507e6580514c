/*
 * Stand-in for kernel32: the legacy HFILE file calls (OpenFile, _lopen, _lread, _llseek, _lclose),
 * thread-local storage (TlsAlloc, TlsGetValue, TlsSetValue), MulDiv, lstrlenA, lstrcpyA, GetTickCount and
 * MultiByteToWideChar, on POSIX.
 * An HFILE is the POSIX descriptor; Windows path separators become '/'.
 */
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

#define OF_WRITE 0x0001
#define OF_READWRITE 0x0002
#define OF_CREATE 0x1000
#define OF_EXIST 0x4000

static int open_path(const char *name, int flags)
{
    char path[4096];
    size_t i;
    for (i = 0; name[i] && i < sizeof path - 1; i++)
        path[i] = name[i] == '\\' ? '/' : name[i];
    path[i] = 0;
    return open(path, flags, 0666);
}

int OpenFile(const char *name, void *of, unsigned style)
{
    int flags = (style & OF_READWRITE) ? O_RDWR : (style & OF_WRITE) ? O_WRONLY : O_RDONLY;
    int fd;
    if (style & OF_CREATE)
        flags |= O_CREAT | O_TRUNC;
    fd = open_path(name, flags);
    if (of) {
        unsigned char *o = of;
        memset(o, 0, 136);
        o[0] = 136;
        strncpy((char *)o + 8, name, 127);
    }
    if (fd < 0)
        return -1;
    if (style & OF_EXIST) {
        close(fd);
        return 1;
    }
    return fd;
}

int _lopen(const char *name, int mode)
{
    int fd = open_path(name, (mode & 3) == 2 ? O_RDWR : (mode & 3) == 1 ? O_WRONLY : O_RDONLY);
    return fd < 0 ? -1 : fd;
}

unsigned _lread(int fd, void *buf, unsigned n)
{
    size_t done = 0;
    while (done < n) {
        ssize_t r = read(fd, (char *)buf + done, n - done);
        if (r < 0)
            return done ? (unsigned)done : 0xFFFFFFFFu;
        if (r == 0)
            break;
        done += (size_t)r;
    }
    return (unsigned)done;
}

int _llseek(int fd, int offset, int origin)
{
    off_t r = lseek(fd, offset, origin == 1 ? SEEK_CUR : origin == 2 ? SEEK_END : SEEK_SET);
    return r < 0 ? -1 : (int)r;
}

int _lclose(int fd)
{
    return close(fd) == 0 ? 0 : -1;
}

unsigned TlsAlloc(void)
{
    pthread_key_t key;
    return pthread_key_create(&key, NULL) == 0 ? (unsigned)key : 0xFFFFFFFFu;
}

void *TlsGetValue(unsigned index)
{
    return pthread_getspecific((pthread_key_t)index);
}

int TlsSetValue(unsigned index, void *value)
{
    return pthread_setspecific((pthread_key_t)index, value) == 0;
}

int MulDiv(int a, int b, int c)
{
    int64_t p = (int64_t)a * b;
    if (c == 0)
        return -1;
    if ((p < 0) != (c < 0))
        return (int)((p - c / 2) / c);
    return (int)((p + c / 2) / c);
}

/* lstrlenA: the length of an ANSI string (0 for NULL). */
int lstrlenA(const char *s)
{
    return s ? (int)strlen(s) : 0;
}

/* GetTickCount: milliseconds since an arbitrary start, wrapping at 2^32 */
#include <time.h>
unsigned int GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (unsigned int)(ts.tv_sec * 1000u + ts.tv_nsec / 1000000u);
}

/* lstrcpyA: copy an ANSI string, returning the destination */
char *lstrcpyA(char *d, const char *s)
{
    return strcpy(d, s);
}

/* MultiByteToWideChar: each ANSI byte widened to its UTF-16 unit (Latin-1); srclen -1 takes the
 * terminator too; dstlen 0 asks for the count; 0 when dst is too small. */
int MultiByteToWideChar(unsigned cp, unsigned flags, const char *src, int srclen, unsigned short *dst, int dstlen)
{
    (void)cp; (void)flags;
    if (srclen < 0)
        srclen = (int)strlen(src) + 1;
    if (dstlen == 0)
        return srclen;
    if (srclen > dstlen)
        return 0;
    for (int i = 0; i < srclen; i++)
        dst[i] = (unsigned char)src[i];
    return srclen;
}
