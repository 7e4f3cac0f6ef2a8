/* Stand-in for the reader's serial port: an LD_PRELOAD library that lets
 * Mono's SerialPort open a pseudo-terminal. Mono sets DTR and RTS with the
 * modem-line ioctls, which a pty refuses; where TIOCMGET, TIOCMSET, TIOCMBIS
 * or TIOCMBIC fails with ENOTTY or EINVAL it succeeds (TIOCMGET reads 0).
 * Every other call is passed on unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && (errno == ENOTTY || errno == EINVAL)
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        errno = 0;
        rc = 0;
    }
    return rc;
}
