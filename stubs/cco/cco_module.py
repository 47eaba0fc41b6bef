#!/usr/bin/env python3
"""替身：代替 CCO 模块（集中器经串口驱动的本地电力线载波通信模块）
及其后面的电能表。

普通的设备替身，只用 Python 3 标准库。它打开虚拟串口线
（socat 建立的 pty，见 stubs/cable/start.sh）的自己一端，从字节流中切出 Q/GDW 1376.2 帧，
并像模块那样应答（GDW 部分；南方电网部分在 south.py 中）。

    python3 stubs/cco/cco_module.py <device> [--silent <12-digit meter address>]... [--drop-add <n>]

用 --silent 指定的电表从不应答；--drop-add 使模块对最先的 n 帧添加从节点（11H F1）不应答（忙）。收发的每一帧都记录到 stderr
（"<<" 程序 -> 模块，">>" 模块 -> 程序）。

供 south.py 使用的模块接口：send(frame)、meters、master、answer_meter(frames)、checksum(bs)。
"""
import itertools
import os
import queue
import select
import sys
import threading
import termios
import time
import tty

sys.modules.setdefault('cco_module', sys.modules[__name__])  # south.py 可以 "import cco_module"
sys.dont_write_bytecode = True                                # 工作树中不产生 __pycache__

# ---------------------------------------------------------------- 与 south.py 共享的状态
master = bytearray(6)   # 主节点（集中器）地址，显示顺序（"000000000001" -> 00 .. 01）
meters = []             # 已添加的电表：6 字节显示顺序地址，按添加先后排列
silent = set()          # 从不应答的电表（显示顺序）
drop_add = 0            # 还要不应答的添加从节点帧数
version = 0x0100        # 10H F112 上报的软件版本；每完成一次文件传输 +1

METER_DATA = bytes([0x12, 0x34, 0x56, 0x78])   # 每块电表应答读数据时给出的 4 个数据字节
CONFIRM = bytes([0xFF, 0xFF, 0x00, 0x00])       # 00H F1 数据单元：command state, wait time

_fd = None
_wlock = threading.Lock()
_seqs = itertools.count(1)   # 模块自己的 SEQ 计数器（用于它主动发起的帧）
_mode = 1               # 通信方式（C 的 bit 0-5），取自程序最近发来的一帧


def checksum(bs):
    return sum(bs) & 0xFF


def hexs(bs):
    return ' '.join('%02X' % b for b in bs)


def log(text):
    print(time.strftime('%H:%M:%S ') + text, file=sys.stderr, flush=True)


def send(frame, note=''):
    """向程序写出一帧（note：这是什么帧，供日志用）。"""
    with _wlock:
        log('>> %s%s' % (note and note + ' ', hexs(frame)))
        view = memoryview(frame)
        while view:
            view = view[os.write(_fd, view):]


def next_seq():
    return next(_seqs) & 0xFF


# ---------------------------------------------------------------- Q/GDW 1376.2 帧
class Gdw:
    """解析后的 1376.2 帧：68 L L C R(6) [A] AFN DT1 DT2 DATA CS 16。"""

    def __init__(self, f):
        self.c, r = f[3], f[4:10]
        self.up, self.mode, self.seq = bool(self.c & 0x80), self.c & 0x3F, r[5]
        p, self.addrs = 10, []
        if r[0] & 0x04:                      # 通信模块标识：source, relays, destination
            n = 2 + (0 if self.up else r[0] >> 4)
            self.addrs = [bytes(reversed(f[p + 6 * i:p + 6 * i + 6])) for i in range(n)]
            p += 6 * n
        self.afn, self.fn = f[p], f[p + 2] * 8 + f[p + 1].bit_length()
        self.data = bytes(f[p + 3:-2])


def gdw(afn, fn, data=b'', seq=None, src=None, dst=None, prm=0, mode=None):
    """组上行帧；src/dst（显示顺序）给出地址域 A。"""
    a = bytes(reversed(src)) + bytes(reversed(dst)) if src else b''
    r = bytes([0x04 if a else 0x00, 0x10, 0, 0, 0, next_seq() if seq is None else seq])  # 相位 1
    body = bytes([0x80 | prm << 6 | (_mode if mode is None else mode)]) + r + a \
        + bytes([afn, 1 << (fn - 1) % 8, (fn - 1) // 8]) + bytes(data)
    return b'\x68' + (len(body) + 5).to_bytes(2, 'little') + body + bytes([checksum(body), 0x16])


def up(afn, fn, data=b'', seq=None, **kw):
    """组上行帧并发送。"""
    seq = next_seq() if seq is None else seq
    send(gdw(afn, fn, data, seq, **kw), '%02XH F%d seq=%02X' % (afn, fn, seq))


def take_frames(buf, stale=False):
    """从 buf（bytearray）前部切下完整的 68 L L ... CS 16 帧。
    stale：暂时不会再有字节到来，所以未收完的帧开头算作噪声。"""
    frames = []
    while buf:
        i = buf.find(0x68)
        if i < 0:
            buf.clear()
            break
        del buf[:i]
        if len(buf) < 3:
            break
        n = buf[1] | buf[2] << 8
        if n < 6 or n > 2048:
            del buf[0]
            continue
        if len(buf) < n:
            if stale:
                del buf[0]
                continue
            break
        if buf[n - 1] == 0x16 and checksum(buf[3:n - 2]) == buf[n - 2]:
            frames.append(bytes(buf[:n]))
            del buf[:n]
        else:
            del buf[0]
    return frames


# ---------------------------------------------------------------- 模拟电表（DL/T 645）
def split645(bs):
    """bs 中的 645-2007 / 645-1997 帧（跳过 FE 唤醒字节和其他噪声）。"""
    out, i = [], 0
    while i + 12 <= len(bs):
        if bs[i] == 0x68 and bs[i + 7] == 0x68:
            n = 12 + bs[i + 9]
            f = bs[i:i + n]
            if len(f) == n and f[-1] == 0x16 and checksum(f[:-2]) == f[-2]:
                out.append(bytes(f))
                i += n
                continue
        i += 1
    return out


def meter_reply(req):
    """请求所指电表的应答，静默电表为 b''。"""
    addr, c, data = req[1:7], req[8], req[10:10 + req[9]]
    if bytes(reversed(addr)) in silent:
        return b''
    plus33 = bytes((b + 0x33) & 0xFF for b in METER_DATA)
    if c == 0x11:                       # 645-2007 读数据：DI(4) + 4 个数据字节
        c, body = 0x91, data[:4] + plus33
    elif c == 0x01:                     # 645-1997 读数据：DI(2) + 4 个数据字节
        c, body = 0x81, data[:2] + plus33
    else:                               # 其他命令：正常应答，无数据
        c, body = 0x80 | (c & 0x1F), b''
    f = b'\x68' + addr + bytes([0x68, c, len(body)]) + body
    return f + bytes([checksum(f), 0x16])


def answer_meter(frames):
    """把每个 645/97 帧交给它的电表；返回首尾相接的各应答（无电表应答时为 b''）。"""
    return b''.join(meter_reply(f) for f in split645(frames))


def reply_source(reply):
    """应答帧来自的电表（显示顺序）。"""
    return bytes(reversed(reply[1:7]))


# ---------------------------------------------------------------- 路由模式（12H F1 .. 12H F2）
route_on = threading.Event()
route_gen = 0                    # 每次 12H F1 时 +1：进行中的一轮重新开始
route_q = queue.Queue()          # 程序发来的 14H F1 / 00H F1 下行帧，交给路由线程


def route_wait(afn, fn, seq, timeout):
    """程序发来的、带 seq 的下行 afn/fn 帧；timeout 秒后仍未收到则为 None。"""
    end = time.time() + timeout
    while time.time() < end:
        try:
            g = route_q.get(timeout=max(0.0, end - time.time()))
        except queue.Empty:
            break
        if (g.afn, g.fn, g.seq) == (afn, fn, seq):
            return g
    return None


def route_meter(i, gen):
    """为电表 i 发 14H F1 询问，直到程序表示完成（True）；False：无应答 / 静默。"""
    while route_on.is_set() and gen == route_gen and i < len(meters):
        addr, seq = meters[i], next_seq()
        up(0x14, 1, bytes([1]) + bytes(reversed(addr)) + (i + 1).to_bytes(2, 'little'), seq, prm=1)
        g = route_wait(0x14, 1, seq, 5)
        if g is None or not g.data:
            return False
        if g.data[0] != 0x02:                        # 01：此电表已无需再抄
            return True
        reply = answer_meter(g.data[3:3 + g.data[2]])
        if not reply:                                # 静默电表：程序计一次超时
            return False
        seq = next_seq()
        up(0x06, 2, (i + 1).to_bytes(2, 'little') + bytes([0x02, 0, 0, len(reply)]) + reply,
           seq, src=reply_source(reply), dst=master, prm=1)
        route_wait(0x00, 1, seq, 3)                  # 程序确认此次上报
    return False


def router():
    while True:
        route_on.wait()
        gen = route_gen
        time.sleep(0.3)
        done = [route_meter(i, gen) for i in range(len(meters))]
        if gen == route_gen and all(done):
            route_on.clear()
            log('routing: every meter done, quiet until the next 12H F1')
        time.sleep(0.05)


# ---------------------------------------------------------------- GDW 请求处理
def node_list(start, count, record):
    """节点 start..start+count-1 的记录；节点 1 是 CCO，其后是各电表。"""
    nodes = [bytes(master)] + list(meters)
    first = max(start, 1)
    sel = range(first, min(first + count, len(nodes) + 1))
    return len(nodes).to_bytes(2, 'little') + start.to_bytes(2, 'little') + bytes([len(sel)]) \
        + b''.join(record(k, nodes[k - 1]) for k in sel)


def topology(k, addr):      # 10H F21 记录：address, TEI, proxy TEI, level | role << 4
    rev = bytes(reversed(addr))
    if k == 1:
        return rev + (1).to_bytes(2, 'little') + (0).to_bytes(2, 'little') + bytes([0x40])
    return rev + k.to_bytes(2, 'little') + (1).to_bytes(2, 'little') + bytes([0x11])


def versions(k, addr):      # 10H F112 记录：address, software version
    return bytes(reversed(addr)) + version.to_bytes(2, 'little')


def report_reset():
    up(0x03, 10, bytes([0x02] + [0] * 8) + bytes(reversed(master)), prm=1)


def handle_gdw(f):
    global _mode, route_gen, version, drop_add
    g = Gdw(f)
    log('   GDW %02XH F%d seq=%02X%s' % (g.afn, g.fn, g.seq, ' (uplink, ignored)' if g.up else ''))
    if g.up:
        return
    _mode = g.mode
    key, d = (g.afn, g.fn), g.data

    def answer(afn, fn, data, **kw):
        up(afn, fn, data, g.seq, **kw)

    if key == (0x12, 2):                      # 暂停路由
        route_on.clear()
    elif key == (0x01, 1):                    # 硬件复位：稍后上报 03H F10
        threading.Timer(1.0, report_reset).start()
    elif key == (0x01, 2):                    # 参数初始化：清空电表
        meters.clear()
    elif key == (0x05, 1):                    # 主节点地址
        master[:] = bytes(reversed(d[:6]))
    elif key == (0x11, 1) and drop_add > 0:   # 忙：不应答
        drop_add -= 1
        return
    elif key == (0x11, 1):                    # 添加从节点：n, n x (address, protocol)
        for k in range(d[0]):
            addr = bytes(reversed(d[1 + 7 * k:7 + 7 * k]))
            if len(addr) == 6 and addr not in meters:
                meters.append(addr)
    elif key == (0x12, 1):                    # 重启路由：先确认，再询问
        answer(0x00, 1, CONFIRM)
        route_gen += 1
        route_on.set()
        return
    elif key in ((0x14, 1), (0x00, 1)):       # 程序应答路由询问
        route_q.put(g)
        return
    elif key == (0x14, 2):                    # 时间：不应答
        return
    elif key == (0x10, 21):                   # 网络拓扑
        answer(0x10, 21, node_list(d[0] | d[1] << 8, d[2], topology))
        return
    elif key == (0x10, 112):                  # 节点版本
        answer(0x10, 112, node_list(d[0] | d[1] << 8, d[2], versions))
        return
    elif key == (0x13, 1):                    # 监控节点：proto, delay, n attached(6 each), L, frame
        p = 3 + 6 * d[2]
        reply = answer_meter(d[p + 1:p + 1 + d[p]])
        if reply:
            answer(0x13, 1, bytes([0, 0, d[0], len(reply)]) + reply, src=reply_source(reply), dst=master)
        return
    elif key == (0xF1, 1):                    # 并发抄表：proto, reserved, L(2), frames
        reply = answer_meter(d[4:4 + (d[2] | d[3] << 8)])
        if reply:
            answer(0xF1, 1, bytes([d[0]]) + len(reply).to_bytes(2, 'little') + reply,
                   src=reply_source(reply), dst=master)
        return
    elif key == (0x15, 1):                    # 文件段：sign, attr, cmd, total(2), index(4), len(2), data
        if len(d) < 11:
            answer(0x15, 1, b'\xFF\xFF\xFF\xFF')
            return
        total, index = d[3] | d[4] << 8, int.from_bytes(d[5:9], 'little')
        answer(0x15, 1, d[5:9])
        if d[1] == 1 or index + 1 >= total:
            version += 1
            log('   file transfer finished: version now %04X' % version)
        return
    elif key != (0x05, 2):                    # 05H F2（事件上报开/关）在下面确认
        log('   (no answer)')
        return
    answer(0x00, 1, CONFIRM)


# ---------------------------------------------------------------- 南方电网部分（south.py，可选）
try:
    import south
except ImportError:
    south = None


def dispatch(f):
    log('<< ' + hexs(f))
    try:
        if south is not None and south.handle(f):
            return
    except Exception as e:
        log('   south.handle failed: %r' % e)
    try:
        handle_gdw(f)
    except Exception as e:
        log('   not handled: %r' % e)


# ---------------------------------------------------------------- 主循环
def main(argv):
    global _fd, drop_add
    if len(argv) < 1:
        sys.exit(__doc__)
    args = iter(argv[1:])
    for a in args:
        if a == '--silent':
            silent.add(bytes.fromhex(next(args)))
        elif a == '--drop-add':
            drop_add = int(next(args))
    _fd = os.open(argv[0], os.O_RDWR | os.O_NOCTTY)
    tty.setraw(_fd, termios.TCSANOW)          # 保留程序已发来的字节
    log('CCO stand-in on %s, silent meters: %s' % (argv[0], ' '.join(s.hex() for s in silent) or '-'))
    threading.Thread(target=router, daemon=True).start()
    buf = bytearray()
    while True:
        ready = select.select([_fd], [], [], 0.5)[0]
        if ready:
            try:
                chunk = os.read(_fd, 4096)
            except OSError:
                chunk = b''
            if not chunk:
                log('line closed')
                return
            buf += chunk
        for f in take_frames(buf, stale=not ready):
            dispatch(f)


if __name__ == '__main__':
    try:
        main(sys.argv[1:])
    except KeyboardInterrupt:
        pass
