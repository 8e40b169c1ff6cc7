/* Stand-in for the serial line's hardware (modem lines), for the device stand-in on a
 * pseudo-terminal. Mono's SerialPort sets and reads the modem lines (TIOCMBIS, TIOCMBIC,
 * TIOCMGET, TIOCMSET), which a pty refuses with ENOTTY, so SerialPort.Open fails there.
 * Preloaded (LD_PRELOAD), this lets those four requests succeed when the device refuses them;
 * every other request, and every device that accepts them, goes to the real ioctl unchanged.
 * Build: gcc -shared -fPIC -o libptyioctl.so ptyioctl.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL) &&
        (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMGET || request == TIOCMSET)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
