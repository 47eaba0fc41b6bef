"""Stand-in for the Southern Grid (南方电网) side of the CCO module: the local communication module
interface of Q/CSG 1209021 as far as the program's "16标准_南网并发" test (NetTest_NDW) uses it.
Python 3 standard library only; loaded by cco_module.py, which calls handle(frame) for every
complete frame before its own GDW handling.

Frame: 68 L(2, whole frame, LE) C [source(6) destination(6)] AFN SEQ DI(4, DI0 first) data CS 16
  C: bit7 DIR (1 up), bit6 PRM (1 initiator), bit5 address field present;
  CS = sum of bytes from C to the end of data; DI3 is always E8 and DI1 equals AFN.
Behaviour: confirm the commands (pause / start tasks, clear archives, clear tasks, master address,
add meters); after a hardware reset report the running mode (03H F2) instead of a confirm; no
answer to the time frame (06H) or to the program's confirms; run each added task (02H F1) on the
simulated meter and report its reply with 05H F1 (task id(2), length(1), frame), address field
with the meter as source; a silent meter gives no report.  An added task gets no confirm (the
program, reading meters, would take a confirm for the answer to a restart and stall).  The shared network check (GDW 10H F21,
05H F2) is answered by the GDW part from cco.meters and cco.master, which this part fills.
"""
import threading

# 数据标识 DI3 DI2 DI1 DI0
CONFIRM = 0xE8010001        # 00H F1 确认：等待时间(2)
DENY = 0xE8010002           # 00H F2 否认
RESET = 0xE8020101          # 01H F1 复位硬件
CLEAR_ARCHIVES = 0xE8020102  # 01H F2 初始化档案
CLEAR_TASKS = 0xE8020103    # 01H F3 初始化任务
ADD_TASK = 0xE8020201       # 02H F1 添加任务
START_TASKS = 0xE8020208    # 02H F8 启动任务
PAUSE_TASKS = 0xE8020209    # 02H F9 暂停任务
RUN_MODE = 0xE8000302       # 03H F2 本地通信模块运行模式信息
SET_MASTER = 0xE8020401     # 04H F1 设置主节点地址
ADD_METERS = 0xE8020402     # 04H F2 添加从节点
TASK_DATA = 0xE8050501      # 05H F1 上报任务数据
TASK_STATE = 0xE8050505     # 05H F5 上报任务状态
TIME = 0xE8060601           # 06H F1 请求集中器时间 / 集中器时间
KNOWN = {CONFIRM, DENY, RESET, CLEAR_ARCHIVES, CLEAR_TASKS, ADD_TASK, START_TASKS, PAUSE_TASKS,
         RUN_MODE, SET_MASTER, ADD_METERS, TASK_DATA, TASK_STATE, TIME}
COMMANDS = {CLEAR_ARCHIVES, CLEAR_TASKS, START_TASKS, PAUSE_TASKS, SET_MASTER, ADD_METERS}

_seq = 0                    # SEQ of the frames this part starts itself


def parse(f):
    """(c, address field or b'', seq, di, data) of a Southern frame, None for anything else
    (a GDW 1376.2 frame fails the DI3 = E8 / DI1 = AFN / known DI checks)."""
    if len(f) < 12 or f[0] != 0x68 or (f[1] | f[2] << 8) != len(f) or f[-1] != 0x16 \
            or sum(f[3:-2]) & 0xFF != f[-2]:
        return None
    p = 16 if f[3] & 0x20 else 4
    if len(f) < p + 8:
        return None
    di = int.from_bytes(f[p + 2:p + 6], 'little')
    if di not in KNOWN or f[p] != (di >> 8) & 0xFF:
        return None
    return f[3], bytes(f[4:p]), f[p + 1], di, bytes(f[p + 6:-2])


def frame(c, seq, di, data=b'', addr=b''):
    """Build a frame; addr is the address field as it goes on the line (low bytes first)."""
    body = bytes([c | (0x20 if addr else 0)]) + addr + bytes([(di >> 8) & 0xFF, seq]) \
        + di.to_bytes(4, 'little') + bytes(data)
    return b'\x68' + (len(body) + 5).to_bytes(2, 'little') + body + bytes([sum(body) & 0xFF, 0x16])


def own_seq():
    global _seq
    _seq = (_seq + 1) & 0xFF
    return _seq


def report_run_mode(cco):
    """03H F2 up after a reset: mode, max frame length(2), max file packet(2), upgrade wait(1),
    master address(6), max nodes(2), node count(2), nodes per query(2), protocol date(3),
    vendor code(2), chip code(2), version date(3), version(2)."""
    data = bytes([0x02]) + (512).to_bytes(2, 'little') * 2 + bytes([30]) + bytes(reversed(cco.master)) \
        + (1024).to_bytes(2, 'little') + len(cco.meters).to_bytes(2, 'little') + (32).to_bytes(2, 'little') \
        + bytes([0x16, 0x05, 0x01]) + b'ZSCC' + bytes([0x01, 0x01, 0x24, 0x00, 0x01])
    cco.send(frame(0xC0, own_seq(), RUN_MODE, data), '03H F2 run mode')


def run_task(cco, addr, data):
    """Add-task data: id(2), mode(1), timeout(2), length(1), frame.  Report the meter's reply."""
    reply = cco.answer_meter(data[6:6 + data[5]])
    if reply:
        back = addr[6:] + addr[:6]                  # source = meter, destination = master
        cco.send(frame(0xC0, own_seq(), TASK_DATA, data[:2] + bytes([len(reply)]) + reply, back),
                 '05H F1 task %d' % (data[0] | data[1] << 8))


def handle(f):
    """Handle one complete frame; True if it is a Southern frame (handled or deliberately ignored)."""
    p = parse(f)
    if p is None:
        return False
    import cco_module as cco
    c, addr, seq, di, data = p
    cco.log('   CSG %08X seq=%02X%s' % (di, seq, ' (uplink, ignored)' if c & 0x80 else ''))
    if c & 0x80:
        return True
    if di == RESET:                                 # no confirm: the running mode comes instead
        threading.Timer(0.5, report_run_mode, (cco,)).start()
    elif di in COMMANDS:
        if di == CLEAR_ARCHIVES:
            cco.meters.clear()
        elif di == SET_MASTER:
            cco.master[:] = bytes(reversed(data[:6]))
        elif di == ADD_METERS:
            for k in range(data[0]):
                m = bytes(reversed(data[1 + 6 * k:7 + 6 * k]))
                if len(m) == 6 and m not in cco.meters:
                    cco.meters.append(m)
        cco.send(frame(0x80, seq, CONFIRM, b'\x00\x00'), '00H F1 seq=%02X' % seq)
    elif di == ADD_TASK and addr and len(data) >= 6:
        threading.Timer(0.1, run_task, (cco, addr, data)).start()
    return True
