/* 替身：代替真实串口的线路（虚拟串口线的一部分：socat 建立的 pty 对）。
 * 伪终端没有 modem 信号，也没有校验位，所以 Mono 的 SerialPort.Open 在其上会失败：
 *  - ioctl TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC（读/设 DTR、RTS ……）在 pty 上返回 ENOTTY；
 *  - pty 丢掉 PARENB（Parity.Even/Odd）或 5-7 位数据位时，glibc 的 tcsetattr 报 EINVAL。
 * 用 LD_PRELOAD 加载后，本库对 pty 上的这四个 modem ioctl 返回 0（保留最后一次设置的位），
 * 设置 pty 属性时去掉校验并改用 8 位数据位，其余调用原样转交。
 * 构建：gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>

static int modemBits;   /* 线路信号，取最后一次设置的值（DTR、RTS ……） */

/* Unix98 pty 从设备（/dev/pts/N：主设备号 136-143） */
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
