"""替身：代替 CCO 模块的南网（南方电网）部分：Q/CSG 1209021 的本地通信模块接口，
以程序的 "16标准_南网并发" 测试（NetTest_NDW）用到的部分为限。
只用 Python 3 标准库；由 cco_module.py 加载，它对每个完整帧先调用 handle(frame)，
再做自己的 GDW 处理。

帧：68 L(2, whole frame, LE) C [source(6) destination(6)] AFN SEQ DI(4, DI0 first) data CS 16
  C：bit7 DIR（1 上行），bit6 PRM（1 启动站），bit5 有地址域；
  CS = 从 C 到 data 末尾各字节之和；DI3 总是 E8，DI1 等于 AFN。
行为：确认各命令（暂停 / 启动任务、清除档案、清除任务、主节点地址、添加电表）；硬件复位后
上报运行模式（03H F2）而不是确认；不应答时间帧（06H），也不应答程序的确认；每个添加的任务
（02H F1）都在模拟电表上执行，并用 05H F1（task id(2), length(1), frame）上报电表的应答，
地址域以电表为源地址；静默电表不上报。添加的任务和其他命令一样，先确认再执行。
共用的组网检查（GDW 10H F21、05H F2）由 GDW 部分根据 cco.meters 和 cco.master 应答，
这两者由本部分填写。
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

_seq = 0                    # 本部分主动发起的帧所用的 SEQ


def parse(f):
    """南网帧的 (c, address field or b'', seq, di, data)，其他帧返回 None
    （GDW 1376.2 帧通不过 DI3 = E8 / DI1 = AFN / 已知 DI 的检查）。"""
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
    """组帧；addr 是按线路上顺序排列的地址域（低字节在前）。"""
    body = bytes([c | (0x20 if addr else 0)]) + addr + bytes([(di >> 8) & 0xFF, seq]) \
        + di.to_bytes(4, 'little') + bytes(data)
    return b'\x68' + (len(body) + 5).to_bytes(2, 'little') + body + bytes([sum(body) & 0xFF, 0x16])


def own_seq():
    global _seq
    _seq = (_seq + 1) & 0xFF
    return _seq


def report_run_mode(cco):
    """复位后上行 03H F2：mode, max frame length(2), max file packet(2), upgrade wait(1),
    master address(6), max nodes(2), node count(2), nodes per query(2), protocol date(3),
    vendor code(2), chip code(2), version date(3), version(2)."""
    data = bytes([0x02]) + (512).to_bytes(2, 'little') * 2 + bytes([30]) + bytes(reversed(cco.master)) \
        + (1024).to_bytes(2, 'little') + len(cco.meters).to_bytes(2, 'little') + (32).to_bytes(2, 'little') \
        + bytes([0x16, 0x05, 0x01]) + b'ZSCC' + bytes([0x01, 0x01, 0x24, 0x00, 0x01])
    cco.send(frame(0xC0, own_seq(), RUN_MODE, data), '03H F2 run mode')


def run_task(cco, addr, data):
    """添加任务的数据：id(2), mode(1), timeout(2), length(1), frame。上报电表的应答。"""
    reply = cco.answer_meter(data[6:6 + data[5]])
    if reply:
        back = addr[6:] + addr[:6]                  # 源地址 = 电表，目的地址 = 主节点
        cco.send(frame(0xC0, own_seq(), TASK_DATA, data[:2] + bytes([len(reply)]) + reply, back),
                 '05H F1 task %d' % (data[0] | data[1] << 8))


def handle(f):
    """处理一个完整帧；是南网帧（已处理或有意忽略）时返回 True。"""
    p = parse(f)
    if p is None:
        return False
    import cco_module as cco
    c, addr, seq, di, data = p
    cco.log('   CSG %08X seq=%02X%s' % (di, seq, ' (uplink, ignored)' if c & 0x80 else ''))
    if c & 0x80:
        return True
    if di == RESET:                                 # 不确认：改为上报运行模式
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
        cco.send(frame(0x80, seq, CONFIRM, b'\x00\x00'), '00H F1 seq=%02X' % seq)
        threading.Timer(0.1, run_task, (cco, addr, data)).start()
    return True
