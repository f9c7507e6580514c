/*
 * Stand-in for msvcrt's FILE functions (fopen, tmpfile, fclose, fread, fwrite, fseek, ftell, fgets).
 * The parts keep a FILE* in 32-bit ints and glibc's FILE lies above 4 GiB, so fopen hands out a
 * small handle (the index in a table of open files) and the other calls look the FILE up there.
 * fseek and ftell take and give the 32-bit long of the Windows CRT.
 */
#include <stdio.h>
#include <stdint.h>
#include <pthread.h>

#define NFILES 1024

static FILE *files[NFILES];
static pthread_mutex_t files_lock = PTHREAD_MUTEX_INITIALIZER;

static void *file_put(FILE *f)
{
    if (!f)
        return NULL;
    pthread_mutex_lock(&files_lock);
    for (uintptr_t i = 1; i < NFILES; i++) {
        if (!files[i]) {
            files[i] = f;
            pthread_mutex_unlock(&files_lock);
            return (void *)i;
        }
    }
    pthread_mutex_unlock(&files_lock);
    fclose(f);
    return NULL;
}

static FILE *file_get(void *h)
{
    uintptr_t i = (uintptr_t)h;
    return i > 0 && i < NFILES ? files[i] : NULL;
}

void *pt_fopen(const char *name, const char *mode)
{
    return file_put(fopen(name, mode));
}

void *pt_tmpfile(void)
{
    return file_put(tmpfile());
}

int pt_fclose(void *h)
{
    FILE *f = file_get(h);
    if (!f)
        return EOF;
    pthread_mutex_lock(&files_lock);
    files[(uintptr_t)h] = NULL;
    pthread_mutex_unlock(&files_lock);
    return fclose(f);
}

size_t pt_fread(void *p, size_t size, size_t n, void *h)
{
    FILE *f = file_get(h);
    return f ? fread(p, size, n, f) : 0;
}

size_t pt_fwrite(const void *p, size_t size, size_t n, void *h)
{
    FILE *f = file_get(h);
    return f ? fwrite(p, size, n, f) : 0;
}

int pt_fseek(void *h, int offset, int whence)
{
    FILE *f = file_get(h);
    return f ? fseek(f, offset, whence) : -1;
}

int pt_ftell(void *h)
{
    FILE *f = file_get(h);
    return f ? (int)ftell(f) : -1;
}

char *pt_fgets(char *s, int n, void *h)
{
    FILE *f = file_get(h);
    return f ? fgets(s, n, f) : NULL;
}
