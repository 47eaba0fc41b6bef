/*
 * Rebuilds serial bytes into whole frames of the configured types and queues them in RxQueue.
 * ReceiveData appends bytes to a lock-guarded buffer and calls Split. Split scans for 0x68, asks
 * CheckFrame about each type in turn, emits complete frames and skips bytes that start nothing. It
 * stops at a partial frame so those bytes wait for the next call. A pause longer than frameGapMs
 * flushes the buffer under end-of-data rules, and the buffer is capped at bufferSize.
 * AnalysisByteArray runs the same Split over a fixed array, with no length limit and always under
 * end-of-data rules.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace BLL
{
    /// <summary>
    /// 接收侧协议解析类：把串口收到的字节流按指定的帧类型切分成完整报文，放入接收队列 RxQueue
    /// </summary>
    public class ProtocolReceiveClass
    {
        #region 类型定义
        /// <summary>
        /// 帧类型
        /// </summary>
        public enum FrameType
        {
            /// <summary>
            /// CheckFrame has no case for None or Custom and returns Invalid for them, so listing
            /// either as a type never yields a frame.
            /// </summary>
            None,
            /// <summary>
            /// 1376.2 / 南网帧：68 L L C … CS 16（L 为整帧长度，2 字节小端）
            /// </summary>
            Frame3762,
            /// <summary>
            /// 376.1 帧：68 L L L L 68 C … CS 16（L 的高 14 位为用户数据长度）
            /// </summary>
            Frame3761,
            /// <summary>
            /// DL/T 645-2007 帧：68 A0..A5 68 C L DATA CS 16
            /// </summary>
            Frame645,
            /// <summary>
            /// DL/T 645-1997 帧（帧形与 645-2007 相同，按控制码区分）
            /// </summary>
            JQ97,
            Custom
        }

        /// <summary>
        /// 解析结果：一帧完整报文及其帧类型
        /// </summary>
        public class DataAnalysisResult
        {
            /// <summary>
            /// A copy of one frame from its 0x68 through its 0x16, without preamble bytes.
            /// </summary>
            public byte[] data;
            /// <summary>
            /// For a 645-shaped frame this is set from the control code, so it may differ from the
            /// type that was requested.
            /// </summary>
            public FrameType fType;

            internal DataAnalysisResult(byte[] _data, FrameType _fType)
            {
                data = _data;
                fType = _fType;
            }
        }

        /// <summary>
        /// 单个起始位置的校验结果
        /// </summary>
        private enum CheckResult
        {
            /// <summary>
            /// Nothing of this type can start at this position.
            /// </summary>
            Invalid,
            /// <summary>
            /// The bytes so far fit this type, but the frame is not all there yet.
            /// </summary>
            NeedMore,
            /// <summary>
            /// The length, the 0x16 end byte and the checksum all match.
            /// </summary>
            Complete
        }
        #endregion

        #region 字段
        /// <summary>
        /// 两次收到数据的间隔超过此值（毫秒）时，缓存中未完成的半帧视为残帧丢弃
        /// </summary>
        private const int frameGapMs = 500;
        private readonly object bufferLock = new object();
        /// <summary>
        /// Bytes received but not yet consumed. A partial frame sits at its start.
        /// </summary>
        private readonly List<byte> buffer = new List<byte>();
        private readonly int bufferSize;
        private readonly FrameType[] types;
        /// <summary>
        /// Set only by calls that carry data, so the gap is measured from the last real arrival.
        /// </summary>
        private DateTime lastReceiveTime = DateTime.MinValue;

        /// <summary>
        /// 接收队列：已切分出的完整报文
        /// </summary>
        public ConcurrentQueue<DataAnalysisResult> RxQueue { get; } = new ConcurrentQueue<DataAnalysisResult>();
        #endregion

        #region 构造
        /// <param name="_bufferSize">接收缓存最大字节数（也是单帧最大长度）</param>
        /// <param name="_types">需要切分的帧类型</param>
        public ProtocolReceiveClass(int _bufferSize, params FrameType[] _types)
        {
            bufferSize = _bufferSize;
            // With null types the array is empty: every 0x68 is skipped and nothing is ever
            // queued.
            types = _types ?? new FrameType[0];
        }
        #endregion

        #region 接收与释放
        /// <summary>
        /// 串口收到的字节送入此处；切分出的完整帧放入 RxQueue。
        /// _count 为 0 时只检查超时：间隔超过 frameGapMs 仍未收全的半帧被丢弃
        /// </summary>
        /// <param name="_data">收到的数据</param>
        /// <param name="_count">有效字节数</param>
        public void ReceiveData(byte[] _data, int _count)
        {
            lock (bufferLock)
            {
                DateTime _now = DateTime.Now;
                // Periodic calls with _count 0 are what trigger this flush once the line has been
                // quiet.
                if (buffer.Count > 0 && (_now - lastReceiveTime).TotalMilliseconds > frameGapMs)
                {
                    //间隔已久，缓存中的数据不会再有后续：取出其中完整的帧，其余丢弃
                    Split(buffer, types, bufferSize, true, EnqueueResult);
                    buffer.Clear();
                }
                if (_count <= 0)
                {
                    return;
                }
                // The time is stamped only when data arrives, so empty calls do not reset the gap.
                lastReceiveTime = _now;
                for (int i = 0; i < _count; i++)
                {
                    buffer.Add(_data[i]);
                }
                // Split returns how many leading bytes are consumed: emitted frames plus junk
                // before a partial frame. For example, with FE FE and then a half frame, it
                // returns 2 and only the two FE bytes are removed.
                int _used = Split(buffer, types, bufferSize, false, EnqueueResult);
                buffer.RemoveRange(0, _used);
                if (buffer.Count > bufferSize)
                {
                    //缓存溢出，丢弃最早的字节
                    buffer.RemoveRange(0, buffer.Count - bufferSize);
                }
            }
        }

        /// <summary>
        /// 释放：清空接收缓存和接收队列
        /// </summary>
        public void Release()
        {
            // Taking bufferLock keeps this from interleaving with ReceiveData. The queue is then
            // drained item by item.
            lock (bufferLock)
            {
                buffer.Clear();
                DataAnalysisResult _temp;
                while (RxQueue.TryDequeue(out _temp))
                {
                }
            }
        }

        private void EnqueueResult(DataAnalysisResult _result)
        {
            RxQueue.Enqueue(_result);
        }
        #endregion

        #region 静态解析
        /// <summary>
        /// 从一段完整数据（如数据单元）中取出指定类型的所有帧，帧前的 FE 等字节跳过
        /// </summary>
        public static List<DataAnalysisResult> AnalysisByteArray(byte[] _data, FrameType _type)
        {
            return AnalysisByteArray(_data, new FrameType[] { _type });
        }

        /// <summary>
        /// 从一段完整数据（如数据单元）中取出指定类型的所有帧，帧前的 FE 等字节跳过
        /// </summary>
        public static List<DataAnalysisResult> AnalysisByteArray(byte[] _data, FrameType[] _types)
        {
            List<DataAnalysisResult> _list = new List<DataAnalysisResult>();
            if (_data != null && _types != null)
            {
                // An int.MaxValue limit means no length cap. _isEnd is true because no more data
                // follows, so a frame cut off at the end is skipped.
                Split(new List<byte>(_data), _types, int.MaxValue, true, _list.Add);
            }
            return _list;
        }
        #endregion

        #region 帧切分
        /// <summary>
        /// 从缓存头部起切分帧：完整帧交给 _output，坏字节跳过；遇到未收全的帧停下等待
        /// （_isEnd 为真时没有后续数据，未收全按坏帧处理）
        /// </summary>
        /// <returns>已处理（可从缓存移除）的字节数</returns>
        private static int Split(List<byte> _buf, FrameType[] _types, int _maxLength, bool _isEnd, Action<DataAnalysisResult> _output)
        {
            int _pos = 0;
            while (_pos < _buf.Count)
            {
                // Bytes other than 0x68, such as FE preamble bytes, are passed over one at a time.
                if (_buf[_pos] != 0x68)
                {
                    _pos++;
                    continue;
                }
                bool _needMore = false;
                bool _found = false;
                // Types are tried in the given order and the first Complete wins, so order decides
                // when two shapes both fit.
                foreach (FrameType _type in _types)
                {
                    int _length;
                    FrameType _realType = _type;
                    CheckResult _check = CheckFrame(_buf, _pos, _maxLength, ref _realType, out _length);
                    if (_check == CheckResult.Complete)
                    {
                        _output(new DataAnalysisResult(_buf.GetRange(_pos, _length).ToArray(), _realType));
                        _pos += _length;
                        _found = true;
                        break;
                    }
                    // A NeedMore from any type keeps this position alive, even when other types
                    // say Invalid.
                    _needMore |= _check == CheckResult.NeedMore;
                }
                if (_found)
                {
                    continue;
                }
                if (_needMore && !_isEnd)
                {
                    //半帧：保留从此处起的字节等待后续数据
                    return _pos;
                }
                //此处的 68 不是帧头：丢弃一个字节继续查找
                _pos++;
            }
            // Reaching here means every byte was used or skipped, so the whole buffer can be
            // removed.
            return _pos;
        }

        /// <summary>
        /// 检查 _start 处起是否为一帧 _type 类型的完整报文（长度、帧尾、校验和）
        /// </summary>
        /// <param name="_type">要检查的类型；645 帧形返回时按控制码改为 Frame645 或 JQ97</param>
        /// <param name="_length">完整帧长度</param>
        private static CheckResult CheckFrame(List<byte> _buf, int _start, int _maxLength, ref FrameType _type, out int _length)
        {
            _length = 0;
            int _avail = _buf.Count - _start;
            int _csStart;
            switch (_type)
            {
                case FrameType.Frame3762:
                    //68 L L C … CS 16
                    if (_avail < 3)
                    {
                        return CheckResult.NeedMore;
                    }
                    // L is the whole frame length, little endian; for example, 68 0F 00 means 15
                    // bytes. The smallest frame, 68 L L C CS 16, is 6 bytes.
                    _length = _buf[_start + 1] | (_buf[_start + 2] << 8);
                    if (_length < 6)
                    {
                        return CheckResult.Invalid;
                    }
                    // The checksum covers bytes from C up to CS.
                    _csStart = 3;
                    break;
                case FrameType.Frame3761:
                    //68 L L L L 68 C … CS 16
                    if (_avail < 6)
                    {
                        return CheckResult.NeedMore;
                    }
                    // Both copies of L must agree and the second 0x68 must sit at offset 5.
                    if (_buf[_start + 1] != _buf[_start + 3] || _buf[_start + 2] != _buf[_start + 4] || _buf[_start + 5] != 0x68)
                    {
                        return CheckResult.Invalid;
                    }
                    // L's low two bits are dropped. For example, L bytes 32 00 give 0x32>>2 = 12
                    // user bytes, plus 8 for 68 L L L L 68 CS 16, making 20 bytes.
                    _length = ((_buf[_start + 1] | (_buf[_start + 2] << 8)) >> 2) + 8;
                    // The checksum starts at C, offset 6.
                    _csStart = 6;
                    break;
                case FrameType.Frame645:
                case FrameType.JQ97:
                    //68 A0..A5 68 C L DATA CS 16
                    if (_avail < 10)
                    {
                        return CheckResult.NeedMore;
                    }
                    if (_buf[_start + 7] != 0x68)
                    {
                        return CheckResult.Invalid;
                    }
                    // L at offset 9 counts only DATA. The other fields, 68, six address bytes, 68,
                    // C, L, CS and 16, add 12; for example, L=4 gives 16 bytes.
                    _length = _buf[_start + 9] + 12;
                    // The 645 checksum starts at the first 0x68.
                    _csStart = 0;
                    break;
                default:
                    return CheckResult.Invalid;
            }
            // A claimed length over the limit is Invalid rather than NeedMore, so a false 68 with
            // a huge length cannot stall the buffer.
            if (_length > _maxLength)
            {
                return CheckResult.Invalid;
            }
            if (_avail < _length)
            {
                return CheckResult.NeedMore;
            }
            // The sum is held in a byte, so it wraps modulo 256.
            byte _cs = 0;
            for (int i = _start + _csStart; i < _start + _length - 2; i++)
            {
                _cs += _buf[i];
            }
            if (_buf[_start + _length - 1] != 0x16 || _buf[_start + _length - 2] != _cs)
            {
                return CheckResult.Invalid;
            }
            if (_type == FrameType.Frame645 || _type == FrameType.JQ97)
            {
                //功能码 08 广播校时两版相同；其余小于 11H 的为 1997 版功能码
                int _function = _buf[_start + 8] & 0x1F;
                _type = (_function < 0x11 && _function != 0x08) ? FrameType.JQ97 : FrameType.Frame645;
            }
            return CheckResult.Complete;
        }
        #endregion
    }
}
