#!/usr/bin/env python3
"""Stand-in for the CCO module (the local power-line-carrier communication module that the
concentrator drives over a serial line) and for the electricity meters behind it.

A plain device stand-in, Python 3 standard library only.  It opens its end of the virtual serial
cable (a pty made by socat, see stubs/cable/start.sh), splits Q/GDW 1376.2 frames out of the byte
stream and answers them as the module would (GDW side; the Southern Grid side is in south.py).

    python3 stubs/cco/cco_module.py <device> [--silent <12-digit meter address>]...

A --silent meter never answers.  Every frame in and out is logged to stderr
("<<" program -> module, ">>" module -> program).

Module API for south.py: send(frame), meters, master, answer_meter(frames), checksum(bs).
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

sys.modules.setdefault('cco_module', sys.modules[__name__])  # south.py may "import cco_module"
sys.dont_write_bytecode = True                                # no __pycache__ in the work tree

# ---------------------------------------------------------------- state shared with south.py
master = bytearray(6)   # master (concentrator) address, display order ("000000000001" -> 00 .. 01)
meters = []             # added meters: 6-byte display-order addresses, in the order added
silent = set()          # meters that never answer (display order)
version = 0x0100        # software version reported by 10H F112; +1 after each finished file transfer

METER_DATA = bytes([0x12, 0x34, 0x56, 0x78])   # the 4 data bytes every meter answers a read with
CONFIRM = bytes([0xFF, 0xFF, 0x00, 0x00])       # 00H F1 data unit: command state, wait time

_fd = None
_wlock = threading.Lock()
_seqs = itertools.count(1)   # the module's own SEQ counter (frames it starts itself)
_mode = 1               # communication mode (C bits 0-5), taken from the program's last frame


def checksum(bs):
    return sum(bs) & 0xFF


def hexs(bs):
    return ' '.join('%02X' % b for b in bs)


def log(text):
    print(time.strftime('%H:%M:%S ') + text, file=sys.stderr, flush=True)


def send(frame, note=''):
    """Write one frame to the program (note: what it is, for the log)."""
    with _wlock:
        log('>> %s%s' % (note and note + ' ', hexs(frame)))
        view = memoryview(frame)
        while view:
            view = view[os.write(_fd, view):]


def next_seq():
    return next(_seqs) & 0xFF


# ---------------------------------------------------------------- Q/GDW 1376.2 frames
class Gdw:
    """A parsed 1376.2 frame: 68 L L C R(6) [A] AFN DT1 DT2 DATA CS 16."""

    def __init__(self, f):
        self.c, r = f[3], f[4:10]
        self.up, self.mode, self.seq = bool(self.c & 0x80), self.c & 0x3F, r[5]
        p, self.addrs = 10, []
        if r[0] & 0x04:                      # comm-module flag: source, relays, destination
            n = 2 + (0 if self.up else r[0] >> 4)
            self.addrs = [bytes(reversed(f[p + 6 * i:p + 6 * i + 6])) for i in range(n)]
            p += 6 * n
        self.afn, self.fn = f[p], f[p + 2] * 8 + f[p + 1].bit_length()
        self.data = bytes(f[p + 3:-2])


def gdw(afn, fn, data=b'', seq=None, src=None, dst=None, prm=0, mode=None):
    """Build an UPLINK frame; src/dst (display order) give the address field A."""
    a = bytes(reversed(src)) + bytes(reversed(dst)) if src else b''
    r = bytes([0x04 if a else 0x00, 0x10, 0, 0, 0, next_seq() if seq is None else seq])  # phase 1
    body = bytes([0x80 | prm << 6 | (_mode if mode is None else mode)]) + r + a \
        + bytes([afn, 1 << (fn - 1) % 8, (fn - 1) // 8]) + bytes(data)
    return b'\x68' + (len(body) + 5).to_bytes(2, 'little') + body + bytes([checksum(body), 0x16])


def up(afn, fn, data=b'', seq=None, **kw):
    """Build and send an uplink frame."""
    seq = next_seq() if seq is None else seq
    send(gdw(afn, fn, data, seq, **kw), '%02XH F%d seq=%02X' % (afn, fn, seq))


def take_frames(buf, stale=False):
    """Cut the complete 68 L L ... CS 16 frames off the front of buf (a bytearray).
    stale: no more bytes are coming for now, so an unfinished start is noise."""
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


# ---------------------------------------------------------------- simulated meters (DL/T 645)
def split645(bs):
    """The 645-2007 / 645-1997 frames in bs (FE wake-up bytes and other noise skipped)."""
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
    """The reply of the meter the request names, b'' for a silent meter."""
    addr, c, data = req[1:7], req[8], req[10:10 + req[9]]
    if bytes(reversed(addr)) in silent:
        return b''
    plus33 = bytes((b + 0x33) & 0xFF for b in METER_DATA)
    if c == 0x11:                       # 645-2007 read: DI(4) + 4 data bytes
        c, body = 0x91, data[:4] + plus33
    elif c == 0x01:                     # 645-1997 read: DI(2) + 4 data bytes
        c, body = 0x81, data[:2] + plus33
    else:                               # any other command: normal reply, no data
        c, body = 0x80 | (c & 0x1F), b''
    f = b'\x68' + addr + bytes([0x68, c, len(body)]) + body
    return f + bytes([checksum(f), 0x16])


def answer_meter(frames):
    """Pass each 645/97 frame to its meter; the replies back to back (b'' if none answers)."""
    return b''.join(meter_reply(f) for f in split645(frames))


def reply_source(reply):
    """The answering meter (display order) of a reply."""
    return bytes(reversed(reply[1:7]))


# ---------------------------------------------------------------- routing mode (12H F1 .. 12H F2)
route_on = threading.Event()
route_gen = 0                    # +1 at each 12H F1: a running pass starts again
route_q = queue.Queue()          # the program's 14H F1 / 00H F1 downlinks, for the router


def route_wait(afn, fn, seq, timeout):
    """The program's downlink afn/fn carrying seq, or None after timeout seconds."""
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
    """Ask 14H F1 for meter i until the program says done (True); False: no answer / silent."""
    while route_on.is_set() and gen == route_gen and i < len(meters):
        addr, seq = meters[i], next_seq()
        up(0x14, 1, bytes([1]) + bytes(reversed(addr)) + (i + 1).to_bytes(2, 'little'), seq, prm=1)
        g = route_wait(0x14, 1, seq, 5)
        if g is None or not g.data:
            return False
        if g.data[0] != 0x02:                        # 01: nothing more to read for this meter
            return True
        reply = answer_meter(g.data[3:3 + g.data[2]])
        if not reply:                                # silent meter: the program counts a timeout
            return False
        seq = next_seq()
        up(0x06, 2, (i + 1).to_bytes(2, 'little') + bytes([0x02, 0, 0, len(reply)]) + reply,
           seq, src=reply_source(reply), dst=master, prm=1)
        route_wait(0x00, 1, seq, 3)                  # the program confirms the report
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


# ---------------------------------------------------------------- GDW request handling
def node_list(start, count, record):
    """Records of nodes start..start+count-1; node 1 is the CCO, then the meters."""
    nodes = [bytes(master)] + list(meters)
    first = max(start, 1)
    sel = range(first, min(first + count, len(nodes) + 1))
    return len(nodes).to_bytes(2, 'little') + start.to_bytes(2, 'little') + bytes([len(sel)]) \
        + b''.join(record(k, nodes[k - 1]) for k in sel)


def topology(k, addr):      # 10H F21 record: address, TEI, proxy TEI, level | role << 4
    rev = bytes(reversed(addr))
    if k == 1:
        return rev + (1).to_bytes(2, 'little') + (0).to_bytes(2, 'little') + bytes([0x40])
    return rev + k.to_bytes(2, 'little') + (1).to_bytes(2, 'little') + bytes([0x11])


def versions(k, addr):      # 10H F112 record: address, software version
    return bytes(reversed(addr)) + version.to_bytes(2, 'little')


def report_reset():
    up(0x03, 10, bytes([0x02] + [0] * 8) + bytes(reversed(master)), prm=1)


def handle_gdw(f):
    global _mode, route_gen, version
    g = Gdw(f)
    log('   GDW %02XH F%d seq=%02X%s' % (g.afn, g.fn, g.seq, ' (uplink, ignored)' if g.up else ''))
    if g.up:
        return
    _mode = g.mode
    key, d = (g.afn, g.fn), g.data

    def answer(afn, fn, data, **kw):
        up(afn, fn, data, g.seq, **kw)

    if key == (0x12, 2):                      # pause routing
        route_on.clear()
    elif key == (0x01, 1):                    # hardware reset: 03H F10 a moment later
        threading.Timer(1.0, report_reset).start()
    elif key == (0x01, 2):                    # parameter init: forget the meters
        meters.clear()
    elif key == (0x05, 1):                    # master address
        master[:] = bytes(reversed(d[:6]))
    elif key == (0x11, 1):                    # add slave nodes: n, n x (address, protocol)
        for k in range(d[0]):
            addr = bytes(reversed(d[1 + 7 * k:7 + 7 * k]))
            if len(addr) == 6 and addr not in meters:
                meters.append(addr)
    elif key == (0x12, 1):                    # restart routing: confirm first, then ask
        answer(0x00, 1, CONFIRM)
        route_gen += 1
        route_on.set()
        return
    elif key in ((0x14, 1), (0x00, 1)):       # the program answers the router
        route_q.put(g)
        return
    elif key == (0x14, 2):                    # time: no answer
        return
    elif key == (0x10, 21):                   # network topology
        answer(0x10, 21, node_list(d[0] | d[1] << 8, d[2], topology))
        return
    elif key == (0x10, 112):                  # node versions
        answer(0x10, 112, node_list(d[0] | d[1] << 8, d[2], versions))
        return
    elif key == (0x13, 1):                    # monitor a node: proto, delay, n attached(6 each), L, frame
        p = 3 + 6 * d[2]
        reply = answer_meter(d[p + 1:p + 1 + d[p]])
        if reply:
            answer(0x13, 1, bytes([0, 0, d[0], len(reply)]) + reply, src=reply_source(reply), dst=master)
        return
    elif key == (0xF1, 1):                    # concurrent reading: proto, reserved, L(2), frames
        reply = answer_meter(d[4:4 + (d[2] | d[3] << 8)])
        if reply:
            answer(0xF1, 1, bytes([d[0]]) + len(reply).to_bytes(2, 'little') + reply,
                   src=reply_source(reply), dst=master)
        return
    elif key == (0x15, 1):                    # file segment: sign, attr, cmd, total(2), index(4), len(2), data
        if len(d) < 11:
            answer(0x15, 1, b'\xFF\xFF\xFF\xFF')
            return
        total, index = d[3] | d[4] << 8, int.from_bytes(d[5:9], 'little')
        answer(0x15, 1, d[5:9])
        if d[1] == 1 or index + 1 >= total:
            version += 1
            log('   file transfer finished: version now %04X' % version)
        return
    elif key != (0x05, 2):                    # 05H F2 (event report on/off) is confirmed below
        log('   (no answer)')
        return
    answer(0x00, 1, CONFIRM)


# ---------------------------------------------------------------- Southern part (south.py, optional)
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


# ---------------------------------------------------------------- main loop
def main(argv):
    global _fd
    if len(argv) < 1:
        sys.exit(__doc__)
    args = iter(argv[1:])
    for a in args:
        if a == '--silent':
            silent.add(bytes.fromhex(next(args)))
    _fd = os.open(argv[0], os.O_RDWR | os.O_NOCTTY)
    tty.setraw(_fd, termios.TCSANOW)          # keep bytes the program sent already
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
