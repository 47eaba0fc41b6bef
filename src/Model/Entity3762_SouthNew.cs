using System;
using System.Collections.Generic;
using System.Threading;

namespace Model
{
    /// <summary>
    /// 南方电网本地通信模块接口协议帧（Q/CSG 1209021，集中器与本地通信模块之间）
    /// 68 L(2) C [源地址(6) 目的地址(6)] AFN SEQ DI(4) 数据单元 CS 16
    /// L 为整帧字节数（含 68 与 16），低字节在前；CS 为从 C 到数据单元末尾的字节和（模 256）；
    /// C：D7 传输方向（0 下行，1 上行），D6 启动标志（1 主动发起），D5 地址域标识（1 带地址域）；
    /// DI 按 DI0 DI1 DI2 DI3 的顺序发送，DI3 固定为 E8，DI1 等于 AFN；
    /// 地址在程序内按显示顺序保存，帧内低字节在前。
    /// </summary>
    public class Entity3762_SouthNew
    {
        #region 常量
        private const byte startByte = 0x68;
        private const byte endByte = 0x16;
        /// <summary>
        /// 不带地址域时的最短帧长：68 L L C AFN SEQ DI×4 CS 16
        /// </summary>
        private const int minLength = 12;
        private const int addressLength = 6;
        #endregion

        #region 字段与属性
        private readonly byte[] data;
        private readonly bool isRightPacket;
        private readonly ApplicationArea appArea;
        private readonly AddressArea addrArea;

        /// <summary>
        /// 整帧字节
        /// </summary>
        public byte[] Data
        {
            get { return data; }
        }
        /// <summary>
        /// 解析时帧格式、校验和、数据标识均正确；组帧时恒为真
        /// </summary>
        public bool IsRightPacket
        {
            get { return isRightPacket; }
        }
        /// <summary>
        /// 应用数据域（AFN、SEQ、DI、数据单元）
        /// </summary>
        public ApplicationArea AppArea
        {
            get { return appArea; }
        }
        /// <summary>
        /// 地址域，帧内不带地址域时为 null
        /// </summary>
        public AddressArea AddrArea
        {
            get { return addrArea; }
        }
        #endregion

        #region 组帧
        /// <summary>
        /// 按数据标识组帧（命令、确认、对时等）
        /// </summary>
        /// <param name="_diType">数据标识</param>
        /// <param name="_data">数据单元内容，见 ApplicationArea 构造</param>
        /// <param name="_addrArea">地址域，null 表示不带地址域</param>
        /// <param name="_isUp">传输方向：true 上行，false 下行</param>
        /// <param name="_seq">帧序号，0x100 取下一个序号</param>
        /// <param name="_frameSeq">覆盖帧序号，0x100 表示沿用应用数据域的序号</param>
        public Entity3762_SouthNew(ApplicationArea.DiType _diType, object _data, AddressArea _addrArea, bool _isUp, int _seq, int _frameSeq)
            : this(new ApplicationArea(_diType, _data, _seq,
                  _diType != ApplicationArea.DiType.AFN00H_F1 && _diType != ApplicationArea.DiType.AFN00H_F2 && (_isUp || _diType != ApplicationArea.DiType.AFN06H)),
                  _isUp, _addrArea, _frameSeq)
        {
        }
        /// <summary>
        /// 由应用数据域与地址域组帧
        /// </summary>
        /// <param name="_appArea">应用数据域</param>
        /// <param name="_isUp">传输方向：true 上行，null 或 false 下行</param>
        /// <param name="_addrArea">地址域，null 表示不带地址域</param>
        /// <param name="_seq">覆盖帧序号，0x100 表示沿用应用数据域的序号</param>
        public Entity3762_SouthNew(ApplicationArea _appArea, bool? _isUp, AddressArea _addrArea, int _seq)
        {
            // The application area is shared, so overriding the sequence number below changes the
            // caller's object too.
            appArea = _appArea;
            addrArea = _addrArea;
            // Values 0x100 and up keep the sequence number chosen when the application area was
            // built.
            if (_seq < 0x100)
            {
                appArea.SequenceNum = (byte)_seq;
            }

            // The two length bytes are placeholders, filled in once CS and 16 are appended.
            List<byte> _frame = new List<byte> { startByte, 0, 0 };
            // C: D7 direction (null counts as downlink), D6 from IsPrm, D5 set when an address
            // area follows; D0..D4 stay 0. Example: uplink, start and address give 0xE0.
            _frame.Add((byte)((_isUp == true ? 0x80 : 0) | (appArea.IsPrm ? 0x40 : 0) | (addrArea != null ? 0x20 : 0)));
            if (addrArea != null)
            {
                // Addresses are reversed to low byte first; each needs at least 6 bytes or Reverse
                // throws.
                _frame.AddRange(Reverse(addrArea.OriAddress, 0));
                _frame.AddRange(Reverse(addrArea.DstAddress, 0));
            }
            uint _di = (uint)appArea.DIType;
            // AFN is DI1, so it always matches the DI written below. Example: 0xE8020402 gives AFN
            // 04 and DI bytes 02 04 02 E8.
            _frame.Add((byte)(_di >> 8));
            _frame.Add(appArea.SequenceNum);
            for (int i = 0; i < 4; i++)
            {
                _frame.Add((byte)(_di >> (8 * i)));
            }
            _frame.AddRange(appArea.DiContent);
            // The checksum covers C up to the end of the data unit and is taken before CS itself
            // is added.
            _frame.Add(CheckSum(_frame, 3, _frame.Count));
            _frame.Add(endByte);
            // L is written after CS and 16 are added, so it counts the whole frame. Example: no
            // address and an empty data unit give 12, sent as 0C 00.
            _frame[1] = (byte)_frame.Count;
            _frame[2] = (byte)(_frame.Count >> 8);

            data = _frame.ToArray();
            isRightPacket = true;
        }
        #endregion

        #region 解析
        /// <summary>
        /// 解析收到的帧，结果见 IsRightPacket
        /// </summary>
        /// <param name="_data">以 68 开头的整帧</param>
        public Entity3762_SouthNew(byte[] _data)
        {
            data = _data;
            // No FE preamble is skipped here; the frame must start with 68.
            if (_data == null || _data.Length < minLength || _data[0] != startByte)
            {
                return;
            }
            int _length = _data[1] | (_data[2] << 8);
            // Bytes past L are ignored. The CheckSum end is exclusive, so it sums C through the
            // byte before CS.
            if (_length < minLength || _length > _data.Length || _data[_length - 1] != endByte
                || _data[_length - 2] != CheckSum(_data, 3, _length - 2))
            {
                return;
            }
            int _pos = 4;
            if ((_data[3] & 0x20) != 0)
            {
                // Two 6-byte addresses raise the minimum to 24 bytes.
                if (_length < minLength + 2 * addressLength)
                {
                    return;
                }
                addrArea = new AddressArea(Reverse(_data, 4), Reverse(_data, 4 + addressLength));
                _pos += 2 * addressLength;
            }
            // _length - 2 is the CS position; the data unit ends before it.
            appArea = new ApplicationArea(_data, _pos, _length - 2);
            uint _di = (uint)appArea.DIType;
            // Valid only if the AFN byte equals DI1 and DI is a listed DiType; the areas stay set
            // even when this is false. _di must be a uint, DiType's underlying type, or
            // Enum.IsDefined throws.
            isRightPacket = _data[_pos] == (byte)(_di >> 8) && Enum.IsDefined(typeof(ApplicationArea.DiType), _di);
        }
        #endregion

        #region 工具
        /// <summary>
        /// 字节和校验（[_start, _end)）
        /// </summary>
        private static byte CheckSum(IList<byte> _bytes, int _start, int _end)
        {
            int _sum = 0;
            for (int i = _start; i < _end; i++)
            {
                _sum += _bytes[i];
            }
            return (byte)_sum;
        }
        /// <summary>
        /// 从 _start 起取 6 字节地址并颠倒顺序（显示顺序与帧内顺序互换）
        /// </summary>
        private static byte[] Reverse(byte[] _bytes, int _start)
        {
            byte[] _result = new byte[addressLength];
            for (int i = 0; i < addressLength; i++)
            {
                // Throws IndexOutOfRangeException when fewer than 6 bytes remain after _start.
                _result[i] = _bytes[_start + addressLength - 1 - i];
            }
            return _result;
        }
        #endregion

        #region 地址域
        /// <summary>
        /// 地址域：源地址、目的地址（显示顺序）
        /// </summary>
        public class AddressArea
        {
            /// <summary>
            /// 源地址：下行为集中器主节点地址，上行任务数据为电表地址
            /// </summary>
            public byte[] OriAddress { get; private set; }
            /// <summary>
            /// 目的地址
            /// </summary>
            internal byte[] DstAddress { get; private set; }

            /// <param name="_oriAddress">源地址（6 字节，显示顺序）</param>
            /// <param name="_dstAddress">目的地址（6 字节，显示顺序）</param>
            public AddressArea(byte[] _oriAddress, byte[] _dstAddress)
            {
                OriAddress = _oriAddress;
                DstAddress = _dstAddress;
            }
        }
        #endregion

        #region 应用数据域
        /// <summary>
        /// 应用数据域：AFN SEQ DI 数据单元（AFN 取 DI1）
        /// </summary>
        public class ApplicationArea
        {
            /// <summary>
            /// 数据标识 DI3 DI2 DI1 DI0（DI1 即 AFN）
            /// </summary>
            public enum DiType : uint
            {
                /// <summary>确认，数据单元：等待时间(2)</summary>
                AFN00H_F1 = 0xE8010001,
                /// <summary>否认，数据单元：错误状态字(1)</summary>
                AFN00H_F2 = 0xE8010002,
                /// <summary>复位硬件</summary>
                AFN01H_F1 = 0xE8020101,
                /// <summary>初始化档案</summary>
                AFN01H_F2 = 0xE8020102,
                /// <summary>初始化任务</summary>
                AFN01H_F3 = 0xE8020103,
                /// <summary>添加任务</summary>
                AFN02H_F1 = 0xE8020201,
                /// <summary>启动任务</summary>
                AFN02H_F8 = 0xE8020208,
                /// <summary>暂停任务</summary>
                AFN02H_F9 = 0xE8020209,
                /// <summary>本地通信模块运行模式信息（复位后模块主动上报）</summary>
                AFN03H_F2 = 0xE8000302,
                /// <summary>设置主节点地址</summary>
                AFN04H_F1 = 0xE8020401,
                /// <summary>添加从节点</summary>
                AFN04H_F2 = 0xE8020402,
                /// <summary>上报任务数据：任务号(2) 报文长度(1) 报文</summary>
                AFN05H_F1 = 0xE8050501,
                /// <summary>上报任务状态：任务号(2) 从节点地址(6) 任务状态(1)</summary>
                AFN05H_F5 = 0xE8050505,
                /// <summary>请求集中器时间（上行）/ 集中器时间（下行：秒分时日月年 BCD）</summary>
                AFN06H = 0xE8060601,
            }
            /// <summary>
            /// 否认帧错误状态字
            /// </summary>
            public enum DenyFrame : byte
            {
                /// <summary>主节点忙</summary>
                F0A0_Busy = 0x09,
                /// <summary>主节点不支持此命令</summary>
                F0A0_NotSupport = 0x0A,
                /// <summary>剩余可分配任务数不足</summary>
                F0A0_TaskFull = 0x0D,
                /// <summary>任务 ID 重复（同号任务尚未完成）</summary>
                REPAPTER_REC_OVERRUN = 0x0F,
            }

            /// <summary>
            /// Starts at -1 so the first automatic number is 0. Interlocked.Increment wraps on
            /// overflow without throwing, and the low byte keeps counting 0..255 across the wrap.
            /// This counter is separate from Entity3762's.
            /// </summary>
            private static int seqCounter = -1;

            /// <summary>
            /// 数据标识
            /// </summary>
            public DiType DIType { get; private set; }
            /// <summary>
            /// 帧序号 SEQ
            /// </summary>
            public byte SequenceNum { get; internal set; }
            /// <summary>
            /// 数据单元（DI 之后的字节）
            /// </summary>
            public byte[] DiContent { get; private set; }
            /// <summary>
            /// 启动标志 PRM
            /// </summary>
            internal bool IsPrm { get; private set; }

            /// <summary>
            /// 组应用数据域
            /// </summary>
            /// <param name="_diType">数据标识</param>
            /// <param name="_content">数据单元内容：AFN02H_F1 为 object[] { 任务号, 优先级, 是否需要回复(1/0), 超时时间(s), 报文长度, 报文 }；
            /// AFN04H_F1 为主节点地址，AFN04H_F2 为首尾相接的从节点地址（显示顺序，组帧时加数量并颠倒）；
            /// AFN06H 为空时填当前时间，AFN00H_F1 为空时填等待时间 0；其余为数据单元原样字节</param>
            /// <param name="_seq">帧序号，0x100 取下一个序号</param>
            /// <param name="_isPrm">启动标志：true 主动发起（命令、任务），false 应答</param>
            public ApplicationArea(DiType _diType, object _content, int _seq, bool _isPrm)
            {
                DIType = _diType;
                SequenceNum = _seq < 0x100 ? (byte)_seq : (byte)Interlocked.Increment(ref seqCounter);
                IsPrm = _isPrm;

                byte[] _bytes = _content as byte[];
                List<byte> _unit = new List<byte>();
                switch (_diType)
                {
                    case DiType.AFN02H_F1:
                        // Entries go through Convert.ToInt32, so any numeric type works. The
                        // message length in entry 4 is written as given, not taken from entry 5.
                        // Example: task 0x0123, priority 3, reply required, timeout 30 give 23 01
                        // 83 1E 00, then the length.
                        object[] _task = (object[])_content;
                        int _id = Convert.ToInt32(_task[0]);
                        int _timeout = Convert.ToInt32(_task[3]);
                        _unit.Add((byte)_id);
                        _unit.Add((byte)(_id >> 8));
                        // D7 is the reply flag and D0..D3 the priority; higher priority bits are
                        // dropped.
                        _unit.Add((byte)((Convert.ToInt32(_task[2]) != 0 ? 0x80 : 0) | (Convert.ToInt32(_task[1]) & 0x0F)));
                        _unit.Add((byte)_timeout);
                        _unit.Add((byte)(_timeout >> 8));
                        _unit.Add((byte)Convert.ToInt32(_task[4]));
                        _unit.AddRange((byte[])_task[5]);
                        break;
                    case DiType.AFN04H_F1:
                        // Content must be a byte[] of at least 6 bytes; other content leaves
                        // _bytes null and this throws.
                        _unit.AddRange(Reverse(_bytes, 0));
                        break;
                    case DiType.AFN04H_F2:
                        // Count of whole addresses as one byte; leftover bytes under 6 are
                        // dropped.
                        _unit.Add((byte)(_bytes.Length / addressLength));
                        for (int i = 0; i + addressLength <= _bytes.Length; i += addressLength)
                        {
                            _unit.AddRange(Reverse(_bytes, i));
                        }
                        break;
                    default:
                        // Content that is not a byte[] is handled like null here.
                        if (_bytes != null)
                        {
                            _unit.AddRange(_bytes);
                        }
                        else if (_diType == DiType.AFN06H)
                        {
                            DateTime _now = DateTime.Now;
                            foreach (int _v in new[] { _now.Second, _now.Minute, _now.Hour, _now.Day, _now.Month, _now.Year % 100 })
                            {
                                _unit.Add((byte)((_v / 10) << 4 | (_v % 10)));
                            }
                        }
                        else if (_diType == DiType.AFN00H_F1)
                        {
                            // Two zero bytes: waiting time 0.
                            _unit.AddRange(new byte[2]);
                        }
                        break;
                }
                DiContent = _unit.ToArray();
            }
            /// <summary>
            /// 从帧中解析应用数据域
            /// </summary>
            /// <param name="_frame">整帧</param>
            /// <param name="_start">AFN 所在位置</param>
            /// <param name="_end">数据单元结束位置（CS 所在位置）</param>
            internal ApplicationArea(byte[] _frame, int _start, int _end)
            {
                // SEQ follows AFN, and DI is read low byte first from _start + 2. The caller
                // checks the AFN byte against DI1.
                SequenceNum = _frame[_start + 1];
                DIType = (DiType)(uint)(_frame[_start + 2] | (_frame[_start + 3] << 8) | (_frame[_start + 4] << 16) | (_frame[_start + 5] << 24));
                // 6 covers AFN, SEQ and DI; the caller's length checks keep this from going
                // negative.
                DiContent = new byte[_end - _start - 6];
                Array.Copy(_frame, _start + 6, DiContent, 0, DiContent.Length);
            }
        }
        #endregion
    }
}
