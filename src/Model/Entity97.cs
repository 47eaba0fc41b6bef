using System;
using System.Collections.Generic;
using System.Linq;

namespace Model
{
    /// <summary>
    /// DL/T 645-1997 帧
    /// 68 A0~A5(低字节在前) 68 C L DATA(各字节 +33H) CS 16；读数据 C=01，DATA = DI0 DI1
    /// </summary>
    public class Entity97
    {
        /// <summary>
        /// 控制码（功能）
        /// </summary>
        public enum TypeOf97 : byte
        {
            /// <summary>读数据</summary>
            Read = 0x01
        }

        #region 帧成员

        /// <summary>
        /// 整帧字节（含前导 FE）
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// 应答数据：数据标识(2) 之后的内容（已减 33H）
        /// </summary>
        public byte[] Payload { get; private set; }

        #endregion

        #region 构造

        /// <summary>
        /// 组帧
        /// </summary>
        /// <param name="_type">控制码</param>
        /// <param name="_address">表地址（显示顺序）</param>
        /// <param name="_dataSign">数据标识：十进制数 n，DI = n（DI0 在前）</param>
        /// <param name="_data">数据标识之后的数据（帧内顺序），可为 null</param>
        /// <param name="_broadcast">为 true 时使用广播地址 999999999999，忽略 _address</param>
        /// <param name="_feCount">帧前导 FE 字节个数</param>
        public Entity97(TypeOf97 _type, byte[] _address, string _dataSign, byte[] _data, bool _broadcast, int _feCount)
        {
            int _di = Convert.ToInt32(_dataSign);
            byte[] _content = new byte[] { (byte)(_di & 0xFF), (byte)((_di >> 8) & 0xFF) }.Concat(_data ?? new byte[0]).ToArray();
            byte[] _addr = _broadcast ? Enumerable.Repeat((byte)0x99, 6).ToArray() : _address;

            List<byte> _frame = new List<byte> { 0x68 };
            _frame.AddRange(_addr.Reverse());
            _frame.Add(0x68);
            _frame.Add((byte)_type);
            _frame.Add((byte)_content.Length);
            _frame.AddRange(_content.Select(b => (byte)(b + 0x33)));
            _frame.Add((byte)_frame.Sum(b => b));
            _frame.Add(0x16);
            _frame.InsertRange(0, Enumerable.Repeat((byte)0xFE, _feCount));
            Data = _frame.ToArray();
            Payload = _data ?? new byte[0];
        }

        /// <summary>
        /// 解析一帧（可带前导 FE）；不是正确的帧时抛出 ArgumentException
        /// </summary>
        public Entity97(byte[] _data)
        {
            int _s = 0;
            while (_s < _data.Length && _data[_s] == 0xFE)
            {
                _s++;
            }
            if (_data.Length - _s < 12 || _data[_s] != 0x68 || _data[_s + 7] != 0x68)
            {
                throw new ArgumentException("不是 DL/T 645-1997 帧");
            }
            int _len = _data[_s + 9];
            if (_s + 12 + _len > _data.Length || _data[_s + 11 + _len] != 0x16
                || (byte)_data.Skip(_s).Take(10 + _len).Sum(b => b) != _data[_s + 10 + _len])
            {
                throw new ArgumentException("DL/T 645-1997 帧长度或校验错误");
            }
            Data = _data.Skip(_s).Take(12 + _len).ToArray();
            Payload = _data.Skip(_s + 12).Take(_len - 2).Select(b => (byte)(b - 0x33)).ToArray();
        }

        #endregion
    }
}
