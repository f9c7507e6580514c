/* Stand-in for the MSVC-only C runtime functions (msvcrt.dll names that glibc lacks) that the parts run. */
#include <errno.h>
#include <string.h>

int pt_strcpy_s(char *dst, unsigned size, const char *src)
{
    size_t n;
    if (dst == NULL || size == 0) return EINVAL;
    if (src == NULL) { dst[0] = 0; return EINVAL; }
    n = strlen(src);
    if (n >= size) { dst[0] = 0; return ERANGE; }
    memcpy(dst, src, n + 1);
    return 0;
}
