/* Stand-in for the modem-control lines of a real serial port. SerialPort.Open sets DTR and RTS
 * with TIOCMBIS, TIOCMBIC, TIOCMGET and TIOCMSET, which a pseudo-terminal refuses ("Inappropriate
 * ioctl for device"). Preloaded with LD_PRELOAD, this library lets those four succeed on a pty,
 * keeping the line bits that were set, and passes every other call to the real ioctl.
 * build: gcc -shared -fPIC -o stubs/ptyioctl.so stubs/ptyioctl.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

static int lines;

static int is_pty(int fd)
{
    struct stat st;
    /* the terminal ends of Unix98 ptys (/dev/pts/N) have the majors 136 to 143 */
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode)
        && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    if ((request == TIOCMBIS || request == TIOCMBIC || request == TIOCMGET || request == TIOCMSET)
        && is_pty(fd)) {
        if (request == TIOCMBIS)
            lines |= *(int *)arg;
        else if (request == TIOCMBIC)
            lines &= ~*(int *)arg;
        else if (request == TIOCMSET)
            lines = *(int *)arg;
        else
            *(int *)arg = lines;
        return 0;
    }
    return real_ioctl(fd, request, arg);
}
