using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Model
{
    /// <summary>
    /// Q/GDW 1376.2 帧（国网 集中器 与 本地通信模块 接口）
    /// 68 L(2) C R(6) [A] AFN DT1 DT2 数据单元 CS 16
    /// 地址在程序中按显示顺序保存，帧内低字节在前（组帧、解析时反转）
    /// </summary>
    public class Entity3762
    {
        #region 帧成员

        /// <summary>
        /// 整帧字节（含前导 FE）；解析时为传入的字节
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// 解析时：起始符、长度、校验和、结束符均正确
        /// </summary>
        public bool IsRightPacket { get; private set; }

        /// <summary>
        /// 长度域 L（整帧，含 68 与 16）
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// 信息域 R
        /// </summary>
        public InfoArea infoArea { get; private set; }

        /// <summary>
        /// 地址域 A（通信模块标识为 0 时为 null）
        /// </summary>
        public AddressArea addressArea { get; private set; }

        /// <summary>
        /// 应用数据域（AFN、DT、数据单元）
        /// </summary>
        public ApplicationArea appArea { get; private set; }

        #endregion

        #region 构造

        /// <summary>
        /// 组下行帧
        /// </summary>
        /// <param name="_infoArea">信息域</param>
        /// <param name="_appArea">应用数据域</param>
        /// <param name="_addressArea">地址域，为 null 时不带地址域（通信模块标识随之置 0）</param>
        /// <param name="_controlArea">控制域，为 null 时为 下行、启动站、宽带载波</param>
        /// <param name="_feCount">帧前导 FE 字节个数</param>
        public Entity3762(InfoArea _infoArea, ApplicationArea _appArea, AddressArea _addressArea = null, ControlArea _controlArea = null, int _feCount = 0)
        {
            // The InfoArea passed in is modified below, so reusing one across frames carries over
            // its address sign and relay level.
            infoArea = _infoArea;
            appArea = _appArea;
            addressArea = _addressArea;
            // The default control byte is 0x40 | 3 = 0x43: downlink, start station, broadband
            // carrier.
            ControlArea _control = _controlArea ?? new ControlArea(ControlArea.ControlAreaType.DownStart, ControlArea.CommunicationMode.Broadband);

            // 通信模块标识、中继级别 与 地址域 保持一致
            infoArea.SetAddressSign(addressArea != null, addressArea == null ? 0 : addressArea.RelayCount);

            // The body runs from C to the end of the data unit. It is what L counts besides the
            // framing bytes, and it is exactly what the checksum covers.
            List<byte> _body = new List<byte>();
            _body.Add(_control.Value);
            _body.AddRange(infoArea.GetBytes());
            // The address area goes between R and AFN only when present. This must agree with the
            // R1 D2 bit set above, because the parser uses that bit to decide whether to read 12 +
            // 6n address bytes.
            if (addressArea != null)
            {
                _body.AddRange(addressArea.GetBytes());
            }
            _body.AddRange(appArea.GetBytes());

            // L adds 68, the two length bytes, CS and 16 to the body, but not the FE preamble.
            // Example: no address and an empty data unit give 1 + 6 + 3 = 10 body bytes, so L =
            // 15, the parser's minimum.
            Length = _body.Count + 5;
            List<byte> _frame = new List<byte>();
            // FE bytes sit before 68 and are outside both L and the checksum.
            _frame.AddRange(Enumerable.Repeat((byte)0xFE, _feCount));
            _frame.Add(0x68);
            // L is sent low byte first.
            _frame.Add((byte)(Length & 0xFF));
            _frame.Add((byte)(Length >> 8));
            _frame.AddRange(_body);
            // The checksum covers only the body, from C to the last data-unit byte.
            _frame.Add(CheckSum(_body, 0, _body.Count));
            _frame.Add(0x16);
            Data = _frame.ToArray();
            // A built frame is always marked valid; nothing here checks field ranges.
            IsRightPacket = true;
        }

        /// <summary>
        /// 解析一帧（可带前导 FE）；不正确时 IsRightPacket 为 false，各域为 null
        /// </summary>
        /// <param name="_data">帧字节</param>
        public Entity3762(byte[] _data)
        {
            // Data keeps the input as given, FE bytes included, even when the frame is rejected. A
            // null array throws on the next line.
            Data = _data;
            int _s = 0;
            // Skip any number of FE preamble bytes; _s ends where 68 is expected.
            while (_s < _data.Length && _data[_s] == 0xFE)
            {
                _s++;
            }
            // 最短帧：68 L L C R(6) AFN DT1 DT2 CS 16 = 15 字节
            if (_data.Length - _s < 15 || _data[_s] != 0x68)
            {
                // Early returns leave IsRightPacket false and every area null, since those are
                // only assigned after all checks pass.
                return;
            }
            // L is little-endian and counts from 68 to 16, so the frame ends at _s + _len - 1;
            // bytes past that are ignored.
            int _len = _data[_s + 1] | (_data[_s + 2] << 8);
            // CS covers _len - 5 bytes starting at C (offset 3), that is everything between the
            // length bytes and CS.
            if (_len < 15 || _s + _len > _data.Length || _data[_s + _len - 1] != 0x16
                || CheckSum(_data, _s + 3, _len - 5) != _data[_s + _len - 2])
            {
                return;
            }

            // C D7 set means uplink. It decides both the InfoArea subtype and whether the data
            // unit gets parsed into an object.
            bool _isUp = (_data[_s + 3] & 0x80) != 0;
            byte[] _r = _data.Skip(_s + 4).Take(6).ToArray();
            InfoArea _info = _isUp ? new InfoAreaUp(_r) : new InfoAreaDown(_r);
            int _p = _s + 10;
            // _end is the CS position, so the application data ends just before it.
            int _end = _s + _len - 2;
            AddressArea _addr = null;
            // R1 D2 (communication module sign) says an address area follows R.
            if ((_r[0] & 0x04) != 0)
            {
                // The relay count is the high nibble of R1, 0 to 15.
                int _relays = _r[0] >> 4;
                // Source, n relays and destination take 12 + 6n bytes, and AFN DT1 DT2 must still
                // fit before CS. Example: n = 2 needs 24 + 3 = 27 bytes from _p.
                if (_p + 12 + 6 * _relays + 3 > _end)
                {
                    return;
                }
                _addr = new AddressArea(_data, _p, _relays);
                _p += 12 + 6 * _relays;
            }
            // Without an address area this still guarantees AFN, DT1 and DT2 before CS.
            if (_p + 3 > _end)
            {
                return;
            }

            // Areas are assigned only here, after every length check, so a rejected frame never
            // exposes partial areas.
            infoArea = _info;
            addressArea = _addr;
            // The data unit is everything between DT2 and CS, possibly empty.
            appArea = new ApplicationArea(_data[_p], _data[_p + 1], _data[_p + 2], _data.Skip(_p + 3).Take(_end - _p - 3).ToArray(), _isUp);
            Length = _len;
            IsRightPacket = true;
        }

        #endregion

        #region 工具

        /// <summary>
        /// 累加和（模 256）
        /// </summary>
        private static byte CheckSum(IList<byte> _bytes, int _offset, int _count)
        {
            // The int sum truncated to a byte gives the sum modulo 256. It cannot overflow for any
            // length a 16-bit L allows.
            int _sum = 0;
            for (int i = _offset; i < _offset + _count; i++)
            {
                _sum += _bytes[i];
            }
            return (byte)_sum;
        }

        /// <summary>
        /// 反转字节顺序（显示顺序 与 帧内低字节在前 互换）
        /// </summary>
        private static byte[] Rev(byte[] _bytes, int _offset = 0, int _count = 6)
        {
            // Returns fewer than _count bytes, without throwing, when the array ends before
            // _offset + _count.
            return _bytes.Skip(_offset).Take(_count).Reverse().ToArray();
        }

        /// <summary>
        /// 小端 16 位数
        /// </summary>
        private static int U16(byte[] _bytes, int _offset)
        {
            // Throws IndexOutOfRangeException when _offset + 1 is past the end. The data-unit
            // parsers rely on that exception to mark a unit as incomplete.
            return _bytes[_offset] | (_bytes[_offset + 1] << 8);
        }

        #endregion

        #region 控制域 C

        /// <summary>
        /// 控制域 C：D7 传输方向，D6 启动标志，D0~D5 通信方式
        /// </summary>
        public class ControlArea
        {
            /// <summary>
            /// 方向与启动标志（C 的 D7、D6）；集中器发出的帧均为下行
            /// </summary>
            public enum ControlAreaType : byte
            {
                /// <summary>下行、从动站：集中器应答模块的请求</summary>
                Reply = 0x00,
                /// <summary>下行、启动站：集中器发起的命令</summary>
                DownStart = 0x40
            }

            /// <summary>
            /// 通信方式（C 的 D0~D5）：3 宽带载波通信
            /// </summary>
            public enum CommunicationMode : byte
            {
                Broadband = 3
            }

            /// <summary>
            /// 控制域字节
            /// </summary>
            internal byte Value { get; private set; }

            public ControlArea(ControlAreaType _type, CommunicationMode _mode)
            {
                // The mode is masked to D0..D5 so it cannot disturb the direction or start bits.
                // Example: DownStart with Broadband gives 0x43, Reply with Broadband gives 0x03.
                Value = (byte)((byte)_type | ((byte)_mode & 0x3F));
            }
        }

        #endregion

        #region 信息域 R

        /// <summary>
        /// 信息域 R（6 字节），R6 为报文序列号
        /// </summary>
        public abstract class InfoArea
        {
            /// <summary>
            /// 下一个自动分配的序列号（0~255 循环）
            /// </summary>
            private static int nextSequenceNum = 0;
            /// <summary>
            /// The counter is static and shared by every InfoArea, so concurrent frame building
            /// needs this lock to hand out distinct numbers.
            /// </summary>
            private static readonly object sequenceLock = new object();

            /// <summary>
            /// R1~R6
            /// </summary>
            protected byte[] r = new byte[6];

            /// <summary>
            /// 报文序列号 R6
            /// </summary>
            public byte SequenceNum
            {
                get { return r[5]; }
            }

            /// <summary>
            /// 设序列号：0x100 表示取下一个序号
            /// </summary>
            protected void SetSequenceNum(int _seq)
            {
                // 0x100 is outside the byte range, so it cannot clash with a real sequence number.
                // Other values are truncated to their low byte.
                if (_seq == 0x100)
                {
                    lock (sequenceLock)
                    {
                        _seq = nextSequenceNum;
                        // Wraps 255 back to 0; the first automatic number is 0.
                        nextSequenceNum = (nextSequenceNum + 1) & 0xFF;
                    }
                }
                r[5] = (byte)_seq;
            }

            /// <summary>
            /// 设通信模块标识（R1 D2）与中继级别（R1 D4~D7）
            /// </summary>
            internal void SetAddressSign(bool _hasAddress, int _relayLevel)
            {
                // Keeps D0, D1 and D3 (mask 0x0B), sets D2 from address presence and takes the
                // relay level from the address area. Without an address the old high nibble is
                // kept. Example: 0x0D with two relays becomes 0x09 | 0x04 | 0x20 = 0x2D.
                r[0] = (byte)((r[0] & 0x0B) | (_hasAddress ? 0x04 : 0x00) | (_hasAddress ? (_relayLevel & 0x0F) << 4 : r[0] & 0xF0));
            }

            internal byte[] GetBytes()
            {
                // Returns a copy so the caller cannot change R through the result.
                return (byte[])r.Clone();
            }
        }

        /// <summary>
        /// 下行信息域
        /// R1: D0 路由标识, D1 附属节点标识, D2 通信模块标识, D3 冲突检测, D4~D7 中继级别
        /// R2: D0~D3 信道标识, D4~D7 纠错编码标识; R3 预计应答字节数; R4~R5 通信速率(D15 单位 1=kbit/s); R6 序列号
        /// </summary>
        public class InfoAreaDown : InfoArea
        {
            /// <param name="_commModuleSign">通信模块标识（带地址域时为 true，组帧时按地址域修正）</param>
            /// <param name="_seq">序列号，0x100 表示取下一个序号</param>
            /// <param name="_routeSign">路由标识</param>
            /// <param name="_relayLevel">中继级别（组帧时按地址域修正）</param>
            /// <param name="_channel">信道标识</param>
            /// <param name="_conflictDetect">冲突检测</param>
            /// <param name="_attachedNodeSign">附属节点标识</param>
            /// <param name="_reserve">保留，不进帧</param>
            /// <param name="_eccCode">纠错编码标识</param>
            /// <param name="_replyBytes">预计应答字节数</param>
            /// <param name="_rateUnitKbps">速率单位 kbit/s</param>
            /// <param name="_rate">通信速率，0 为默认</param>
            public InfoAreaDown(bool _commModuleSign, int _seq, bool _routeSign = false, byte _relayLevel = 0, byte _channel = 0,
                bool _conflictDetect = false, bool _attachedNodeSign = false, bool _reserve = false, byte _eccCode = 0,
                byte _replyBytes = 0, bool _rateUnitKbps = false, int _rate = 0)
            {
                // The relay level is masked to four bits; values above 15 lose their high bits.
                r[0] = (byte)((_routeSign ? 0x01 : 0) | (_attachedNodeSign ? 0x02 : 0) | (_commModuleSign ? 0x04 : 0)
                    | (_conflictDetect ? 0x08 : 0) | ((_relayLevel & 0x0F) << 4));
                r[1] = (byte)((_channel & 0x0F) | ((_eccCode & 0x0F) << 4));
                r[2] = _replyBytes;
                r[3] = (byte)(_rate & 0xFF);
                // The rate takes 15 bits across R4 and R5, low byte first, with D15 as the kbit/s
                // unit flag. Example: 9600 = 0x2580 gives R4 = 0x80, R5 = 0x25; bit 15 and above
                // of the rate are dropped.
                r[4] = (byte)(((_rate >> 8) & 0x7F) | (_rateUnitKbps ? 0x80 : 0));
                SetSequenceNum(_seq);
            }

            /// <summary>
            /// 解析下行帧的信息域
            /// </summary>
            internal InfoAreaDown(byte[] _r)
            {
                // Keeps the given array without copying; the parser passes a fresh array.
                r = _r;
            }
        }

        /// <summary>
        /// 上行信息域
        /// R1: D2 通信模块标识, D4~D7 中继级别; R2: D0~D3 信道标识, D4~D7 实测相线标识;
        /// R3、R4 信号品质; R5 事件标志; R6 序列号
        /// </summary>
        public class InfoAreaUp : InfoArea
        {
            /// <summary>
            /// 实测相线标识（0 不确定，1~3 第 1~3 相）
            /// </summary>
            public byte ActualPhaseSign
            {
                // High nibble of R2.
                get { return (byte)(r[1] >> 4); }
            }

            internal InfoAreaUp(byte[] _r)
            {
                r = _r;
            }
        }

        #endregion

        #region 地址域 A

        /// <summary>
        /// 地址域 A：源地址(6) [中继地址(6×n)] 目的地址(6)，帧内低字节在前
        /// </summary>
        public class AddressArea
        {
            /// <summary>
            /// 源地址（显示顺序）；上行应答时为电表地址
            /// </summary>
            public byte[] OriAddress { get; private set; }

            /// <summary>
            /// 目的地址（显示顺序）
            /// </summary>
            private byte[] dstAddress;

            /// <summary>
            /// 中继地址（显示顺序，每个 6 字节，首尾相接）
            /// </summary>
            private byte[] relays;

            /// <summary>
            /// 中继个数
            /// </summary>
            internal int RelayCount
            {
                // A trailing partial 6-byte chunk in relays is not counted.
                get { return relays.Length / 6; }
            }

            /// <param name="_src">源地址（显示顺序）</param>
            /// <param name="_dst">目的地址（显示顺序）</param>
            public AddressArea(byte[] _src, byte[] _dst)
                : this(_src, _dst, null)
            {
            }

            /// <param name="_src">源地址（显示顺序）</param>
            /// <param name="_dst">目的地址（显示顺序）</param>
            /// <param name="_relays">中继地址（显示顺序，首尾相接），可为 null</param>
            public AddressArea(byte[] _src, byte[] _dst, byte[] _relays)
            {
                OriAddress = _src;
                dstAddress = _dst;
                // Null becomes an empty array, so RelayCount is 0 and GetBytes adds no relays.
                relays = _relays ?? new byte[0];
            }

            /// <summary>
            /// 从帧中解析
            /// </summary>
            internal AddressArea(byte[] _frame, int _offset, int _relayCount)
            {
                // The frame holds source, relays, destination, each low byte first; they are
                // reversed here to display order.
                OriAddress = Rev(_frame, _offset);
                relays = new byte[6 * _relayCount];
                for (int i = 0; i < _relayCount; i++)
                {
                    Array.Copy(Rev(_frame, _offset + 6 + 6 * i), 0, relays, 6 * i, 6);
                }
                dstAddress = Rev(_frame, _offset + 6 + 6 * _relayCount);
            }

            internal byte[] GetBytes()
            {
                // Same order the parser reads: source, relays, destination. An address array
                // shorter than 6 bytes yields fewer bytes.
                List<byte> _bytes = new List<byte>(Rev(OriAddress));
                for (int i = 0; i < RelayCount; i++)
                {
                    _bytes.AddRange(Rev(relays, 6 * i));
                }
                _bytes.AddRange(Rev(dstAddress));
                return _bytes.ToArray();
            }
        }

        #endregion

        #region 应用数据域

        /// <summary>
        /// 应用数据域：AFN(1) DT1 DT2 数据单元
        /// </summary>
        public class ApplicationArea
        {
            /// <summary>
            /// AFN 与 Fn：值 = (AFN &lt;&lt; 8) | Fn
            /// </summary>
            public enum AFNType
            {
                /// <summary>00H F1 确认</summary>
                AFN00H_F1 = 0x0001,
                /// <summary>00H F2 否认</summary>
                AFN00H_F2 = 0x0002,
                /// <summary>01H F1 硬件初始化（复位）</summary>
                AFN01H_F1 = 0x0101,
                /// <summary>01H F2 参数区初始化（清档案）</summary>
                AFN01H_F2 = 0x0102,
                /// <summary>03H F10 模块运行模式信息（复位后上报）</summary>
                AFN03H_F10 = 0x030A,
                /// <summary>05H F1 设置主节点地址</summary>
                AFN05H_F1 = 0x0501,
                /// <summary>05H F2 允许/禁止从节点事件上报</summary>
                AFN05H_F2 = 0x0502,
                /// <summary>06H F2 路由上报抄读数据</summary>
                AFN06H_F2 = 0x0602,
                /// <summary>06H F5 上报从节点事件</summary>
                AFN06H_F5 = 0x0605,
                /// <summary>10H F21 查询网络拓扑信息</summary>
                AFN10H_F21 = 0x1015,
                /// <summary>10H F112 查询节点版本信息</summary>
                AFN10H_F112 = 0x1070,
                /// <summary>11H F1 添加从节点</summary>
                AFN11H_F1 = 0x1101,
                /// <summary>12H F1 路由重启</summary>
                AFN12H_F1 = 0x1201,
                /// <summary>12H F2 路由暂停</summary>
                AFN12H_F2 = 0x1202,
                /// <summary>13H F1 监控从节点</summary>
                AFN13H_F1 = 0x1301,
                /// <summary>13H F2</summary>
                AFN13H_F2 = 0x1302,
                /// <summary>14H F1 路由请求抄读内容</summary>
                AFN14H_F1 = 0x1401,
                /// <summary>14H F2 路由请求集中器时钟</summary>
                AFN14H_F2 = 0x1402,
                /// <summary>14H F3</summary>
                AFN14H_F3 = 0x1403,
                /// <summary>15H F1 文件传输</summary>
                AFN15H_F1 = 0x1501,
                /// <summary>F1H F1 并发抄表</summary>
                AFNF1H_F1 = 0xF101
            }

            /// <summary>
            /// 规约年份（不改变帧格式）
            /// </summary>
            public enum StandardYear
            {
                Y2005,
                Y2009
            }

            /// <summary>
            /// 协议类型（不改变帧格式，转发的 645 帧协议类型固定为 02）
            /// </summary>
            public enum ProtocolType
            {
                CJT188,
                _698_1_2013
            }

            /// <summary>
            /// AFN 与 Fn
            /// </summary>
            public AFNType Type { get; private set; }

            /// <summary>
            /// 数据单元（帧内原样字节）
            /// </summary>
            public byte[] DataUnit { get; private set; }

            /// <summary>
            /// 上行数据单元解析结果：DT10H_F21、DT10H_F112、DT13H_F1、DT14H_F1、DT06H_F2、DT15H_F1，其他为 null
            /// </summary>
            public object DataUnitObj { get; private set; }

            #region 构造（下行）

            /// <summary>
            /// 组下行数据单元。_data 的含义：
            /// F1H F1、13H F1：645 帧（可多帧），由此处加上协议类型和长度；
            /// 11H F1：6 字节显示顺序地址首尾相接；05H F1：主节点地址（显示顺序）；
            /// 00H F1 为 null 时 FF FF 00 00；14H F2 为 null 时填当前时间；其他原样
            /// </summary>
            public ApplicationArea(AFNType _type, byte[] _data = null)
            {
                Type = _type;
                DataUnit = BuildDataUnit(_type, _data);
            }

            /// <summary>
            /// 单字节数据单元（如 05H F2：0 禁止，1 允许）
            /// </summary>
            public ApplicationArea(AFNType _type, int _value)
                : this(_type, new byte[] { (byte)_value })
            {
            }

            /// <summary>
            /// 由数据单元对象组帧（DT15H_F1）；
            /// 参数为 object，使实参 null 仍选中 byte[] 重载
            /// </summary>
            public ApplicationArea(AFNType _type, object _dataUnit)
                : this(_type, ((DT15H_F1)_dataUnit).GetBytes())
            {
            }

            /// <summary>
            /// 同 (AFNType, byte[])；规约年份、协议类型、_reserve 不改变帧格式
            /// </summary>
            public ApplicationArea(AFNType _type, byte[] _data, StandardYear _year, ProtocolType _protocol, bool _reserve)
                : this(_type, _data)
            {
            }

            /// <summary>
            /// 解析
            /// </summary>
            internal ApplicationArea(byte _afn, byte _dt1, byte _dt2, byte[] _dataUnit, bool _isUp)
            {
                // Fn comes from the lowest set bit of DT1 and the group in DT2: Fn = DT2 * 8 + bit
                // + 1. Example: DT1 = 0x10, DT2 = 2 gives F21; DT1 = 0x80, DT2 = 13 gives F112.
                // DT1 = 0 leaves Fn at 0.
                int _fn = 0;
                for (int i = 0; i < 8; i++)
                {
                    if ((_dt1 & (1 << i)) != 0)
                    {
                        _fn = _dt2 * 8 + i + 1;
                        break;
                    }
                }
                // The cast accepts AFN/Fn pairs not listed in AFNType; such values parse no
                // data-unit object.
                Type = (AFNType)((_afn << 8) | _fn);
                DataUnit = _dataUnit;
                // Only uplink data units are turned into objects; downlink frames keep just the
                // raw bytes.
                if (_isUp)
                {
                    try
                    {
                        // Only IndexOutOfRangeException is caught; other exceptions from the
                        // parsers propagate.
                        DataUnitObj = ParseDataUnit(Type, _dataUnit);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // 数据单元不完整，不解析
                        DataUnitObj = null;
                    }
                }
            }

            #endregion

            /// <summary>
            /// AFN DT1 DT2 数据单元
            /// </summary>
            internal byte[] GetBytes()
            {
                // Inverse of the parse: Fn 21 gives DT1 = 1 << 4 = 0x10 and DT2 = 20 / 8 = 2; Fn 0
                // gives DT1 = DT2 = 0.
                int _fn = (int)Type & 0xFF;
                List<byte> _bytes = new List<byte>();
                _bytes.Add((byte)((int)Type >> 8));
                _bytes.Add(_fn == 0 ? (byte)0 : (byte)(1 << ((_fn - 1) % 8)));
                _bytes.Add(_fn == 0 ? (byte)0 : (byte)((_fn - 1) / 8));
                // DataUnit is never null here: every build path either replaces null or throws.
                _bytes.AddRange(DataUnit);
                return _bytes.ToArray();
            }

            /// <summary>
            /// 按 AFN 组下行数据单元
            /// </summary>
            private static byte[] BuildDataUnit(AFNType _type, byte[] _data)
            {
                List<byte> _du = new List<byte>();
                switch (_type)
                {
                    case AFNType.AFN00H_F1:
                        // 命令状态(2) 等待时间(2)
                        return _data ?? new byte[] { 0xFF, 0xFF, 0x00, 0x00 };
                    case AFNType.AFN05H_F1:
                        // Needs a non-null array; the first 6 bytes are reversed to low byte
                        // first.
                        return Rev(_data);
                    case AFNType.AFN11H_F1:
                        // 数量 n，n × (地址(6) 协议类型(1)=02 DL/T645-2007)
                        _du.Add((byte)(_data.Length / 6));
                        for (int i = 0; i + 6 <= _data.Length; i += 6)
                        {
                            _du.AddRange(Rev(_data, i));
                            _du.Add(0x02);
                        }
                        return _du.ToArray();
                    case AFNType.AFN13H_F1:
                        // 协议类型(1)=02 延时相关标志(1)=0 附属节点数(1)=0 报文长度(1) 报文
                        _du.AddRange(new byte[] { 0x02, 0x00, 0x00, (byte)_data.Length });
                        _du.AddRange(_data);
                        return _du.ToArray();
                    case AFNType.AFNF1H_F1:
                        // 协议类型(1)=02 保留(1)=0 报文长度(2) 报文
                        _du.AddRange(new byte[] { 0x02, 0x00, (byte)(_data.Length & 0xFF), (byte)(_data.Length >> 8) });
                        _du.AddRange(_data);
                        return _du.ToArray();
                    case AFNType.AFN14H_F2:
                        // 当前时间 秒 分 时 日 月 年 (BCD)
                        if (_data == null || _data.Length == 0)
                        {
                            DateTime _now = DateTime.Now;
                            // Local time, seconds first, each value packed as BCD: 47 becomes 0x47
                            // (4 << 4 | 7). The year is reduced to two digits.
                            return new int[] { _now.Second, _now.Minute, _now.Hour, _now.Day, _now.Month, _now.Year % 100 }
                                .Select(v => (byte)(((v / 10) << 4) | (v % 10))).ToArray();
                        }
                        // A non-empty _data is sent unchanged as the time.
                        return _data;
                    default:
                        return _data ?? new byte[0];
                }
            }

            /// <summary>
            /// 按 AFN 解析上行数据单元
            /// </summary>
            private static object ParseDataUnit(AFNType _type, byte[] _du)
            {
                // Unlisted types leave DataUnitObj null.
                switch (_type)
                {
                    case AFNType.AFN10H_F21:
                        return new DT10H_F21(_du);
                    case AFNType.AFN10H_F112:
                        return new DT10H_F112(_du);
                    case AFNType.AFN13H_F1:
                        return new DT13H_F1(_du);
                    case AFNType.AFN14H_F1:
                        return new DT14H_F1(_du);
                    case AFNType.AFN06H_F2:
                        return new DT06H_F2(_du);
                    case AFNType.AFN15H_F1:
                        // The uplink 15H F1 unit is the acknowledged segment number, not the
                        // downlink payload.
                        return new DT15H_F1(_du);
                    default:
                        return null;
                }
            }
        }

        #endregion

        #region 数据单元

        /// <summary>
        /// 10H F21 上行：节点总数(2) 起始序号(2) 本次数量 n(1)，n × 11 字节：
        /// 地址(6) TEI(2) 代理 TEI(2) 层级/角色(1: 低 4 位层级，高 4 位角色 4=CCO 1=STA)
        /// </summary>
        public class DT10H_F21
        {
            /// <summary>节点总数量</summary>
            public int NodeNumTotal { get; private set; }

            /// <summary>本次应答的节点数量</summary>
            public int NodeNum { get; private set; }

            /// <summary>本次应答的节点</summary>
            public List<NodeInfo10F21> NodeList { get; private set; }

            internal DT10H_F21(byte[] _du)
            {
                // The start index at bytes 2..3 and the proxy TEI at entry bytes 8..9 are not
                // read.
                NodeNumTotal = U16(_du, 0);
                NodeNum = _du[4];
                NodeList = new List<NodeInfo10F21>();
                // Entries start at byte 5, 11 bytes each, so node 2 starts at 27. A unit shorter
                // than 5 + 11 × NodeNum throws IndexOutOfRangeException, which the caller turns
                // into a null DataUnitObj.
                for (int i = 0; i < NodeNum; i++)
                {
                    int _p = 5 + 11 * i;
                    NodeList.Add(new NodeInfo10F21
                    {
                        Address = Rev(_du, _p),
                        Tei = U16(_du, _p + 6),
                        Level = _du[_p + 10] & 0x0F,
                        Role = _du[_p + 10] >> 4
                    });
                }
            }

            public override string ToString()
            {
                StringBuilder _sb = new StringBuilder("Total " + NodeNumTotal + ", Num " + NodeNum);
                foreach (NodeInfo10F21 _node in NodeList)
                {
                    _sb.Append("; " + string.Concat(_node.Address.Select(b => b.ToString("X2")))
                        + " TEI " + _node.Tei + " Level " + _node.Level + " Role " + _node.Role);
                }
                return _sb.ToString();
            }
        }

        /// <summary>
        /// 10H F21 的节点拓扑信息
        /// </summary>
        public class NodeInfo10F21
        {
            /// <summary>节点地址（显示顺序）</summary>
            public byte[] Address { get; internal set; }
            public int Tei { get; internal set; }
            /// <summary>层级，CCO 为 0</summary>
            public int Level { get; internal set; }
            /// <summary>角色：4 CCO，1 STA</summary>
            public int Role { get; internal set; }
        }

        /// <summary>
        /// 10H F112 上行：节点总数(2) 起始序号(2) 本次数量 n(1)，n × 8 字节：地址(6) 软件版本(2)
        /// </summary>
        public class DT10H_F112
        {
            public List<NodeInfo10F112> nodeInfo10F112s { get; private set; }

            internal DT10H_F112(byte[] _du)
            {
                nodeInfo10F112s = new List<NodeInfo10F112>();
                // The count is byte 4; entries are 8 bytes from byte 5, so entry 1 starts at 13.
                for (int i = 0; i < _du[4]; i++)
                {
                    int _p = 5 + 8 * i;
                    nodeInfo10F112s.Add(new NodeInfo10F112 { Address = Rev(_du, _p), SwVersion = U16(_du, _p + 6) });
                }
            }
        }

        /// <summary>
        /// 10H F112 的节点版本信息
        /// </summary>
        public class NodeInfo10F112
        {
            /// <summary>节点地址（显示顺序）</summary>
            public byte[] Address { get; internal set; }
            /// <summary>软件版本</summary>
            public int SwVersion { get; internal set; }
        }

        /// <summary>
        /// 13H F1 上行：上行时长(2) 协议类型(1) 报文长度 L(1) 报文(L)
        /// </summary>
        public class DT13H_F1
        {
            /// <summary>报文长度 L</summary>
            public int DtLength { get; private set; }

            /// <summary>报文</summary>
            public byte[] DtData { get; private set; }

            internal DT13H_F1(byte[] _du)
            {
                // Length at byte 3, after the duration and protocol type. Take stops at the end of
                // the array, so DtData can be shorter than DtLength.
                DtLength = _du[3];
                DtData = _du.Skip(4).Take(DtLength).ToArray();
            }
        }

        /// <summary>
        /// 14H F1 上行：通信相位(1) 从节点地址(6) 从节点序号(2)
        /// </summary>
        public class DT14H_F1
        {
            /// <summary>请求抄读的从节点地址（显示顺序）</summary>
            public byte[] Address { get; private set; }

            internal DT14H_F1(byte[] _du)
            {
                // Throws so that a short unit is handled like other incomplete units by the
                // caller's catch; Rev alone would return a short address.
                if (_du.Length < 7)
                {
                    throw new IndexOutOfRangeException();
                }
                // The address is bytes 1..6 after the phase byte; the node index is not read.
                Address = Rev(_du, 1);
            }
        }

        /// <summary>
        /// 06H F2 上行：从节点序号(2) 协议类型(1) 上行时长(2) 报文长度 L(1) 报文(L)
        /// </summary>
        public class DT06H_F2
        {
            /// <summary>抄读到的报文</summary>
            public byte[] Content { get; private set; }

            internal DT06H_F2(byte[] _du)
            {
                // Message length is byte 5 and the message starts at byte 6. A unit shorter than 6
                // bytes throws; a short message is clipped.
                Content = _du.Skip(6).Take(_du[5]).ToArray();
            }
        }

        /// <summary>
        /// 15H F1 文件传输
        /// 下行：文件标识(1) 文件属性(1: 0 起始/中间段，1 最后段) 文件指令(1)=0 总段数(2) 段号(4) 段长度(2) 段数据
        /// 上行：收到的段号(4)，0xFFFFFFFF 为出错
        /// </summary>
        public class DT15H_F1
        {
            /// <summary>上行：收到的段号</summary>
            public uint Numofparagraph { get; private set; }

            /// <summary>下行数据单元</summary>
            private byte[] bytes;

            /// <param name="_fileSign">文件标识</param>
            /// <param name="_total">总段数</param>
            /// <param name="_index">段号（从 0 起）</param>
            /// <param name="_data">段数据</param>
            /// <param name="_isEnd">是否最后一段</param>
            public DT15H_F1(byte _fileSign, int _total, int _index, byte[] _data, bool _isEnd)
            {
                // The attribute is 1 on the last segment and 0 otherwise; the command byte is
                // always 0.
                List<byte> _du = new List<byte> { _fileSign, (byte)(_isEnd ? 1 : 0), 0x00 };
                // BitConverter writes in host byte order, which gives the low-byte-first layout on
                // little-endian hosts. Total and data length are cut to 16 bits.
                _du.AddRange(BitConverter.GetBytes((ushort)_total));
                _du.AddRange(BitConverter.GetBytes((uint)_index));
                _du.AddRange(BitConverter.GetBytes((ushort)_data.Length));
                _du.AddRange(_data);
                bytes = _du.ToArray();
            }

            internal DT15H_F1(byte[] _du)
            {
                // Four bytes, low first. The high half reaches the int sign bit from 0x8000 up,
                // but the uint cast keeps the bit pattern, so 0xFFFFFFFF (error) reads back
                // intact.
                Numofparagraph = (uint)(U16(_du, 0) | (U16(_du, 2) << 16));
            }

            internal byte[] GetBytes()
            {
                // Returns the internal array without copying; it is null for an object parsed from
                // a frame.
                return bytes;
            }
        }

        #endregion
    }
}
