/* Stand-in for the line of a real serial port (part of the virtual serial cable: socat pty pair).
 * A pseudo terminal has no modem signals and no parity bit, so Mono's SerialPort.Open fails on it:
 *  - ioctl TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC (read/set DTR, RTS ...) give ENOTTY on a pty;
 *  - glibc's tcsetattr reports EINVAL when the pty drops PARENB (Parity.Even/Odd) or a 5-7 bit size.
 * Loaded with LD_PRELOAD, this answers the four modem ioctls on a pty with 0 (keeping the bits last
 * set), sets a pty's attributes without parity and with 8 bits, and passes everything else on.
 * Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>

static int modemBits;   /* the line's signals as last set (DTR, RTS ...) */

/* Unix98 pty slave (/dev/pts/N: majors 136-143) */
static int isPty(int fd)
{
    struct stat st;
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long req, ...)
{
    static int (*realIoctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if ((req == TIOCMGET || req == TIOCMSET || req == TIOCMBIS || req == TIOCMBIC) && arg && isPty(fd))
    {
        int *bits = (int *)arg;
        if (req == TIOCMGET) *bits = modemBits;
        else if (req == TIOCMSET) modemBits = *bits;
        else if (req == TIOCMBIS) modemBits |= *bits;
        else modemBits &= ~*bits;
        return 0;
    }
    if (!realIoctl) realIoctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    return realIoctl(fd, req, arg);
}

int tcsetattr(int fd, int action, const struct termios *tio)
{
    static int (*realTcsetattr)(int, int, const struct termios *);
    if (!realTcsetattr) realTcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    if (!tio || !isPty(fd)) return realTcsetattr(fd, action, tio);
    struct termios t = *tio;
    t.c_cflag = (t.c_cflag & ~(PARENB | PARODD | CMSPAR | CSIZE)) | CS8;
    return realTcsetattr(fd, action, &t);
}
