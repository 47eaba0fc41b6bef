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
            Data = new Entity645((byte)_type, _content, _address, _feCount, _broadcast).Data;
            Payload = _data ?? new byte[0];
        }

        /// <summary>
        /// 解析一帧（可带前导 FE）；不是正确的帧时抛出 ArgumentException
        /// </summary>
        public Entity97(byte[] _data)
        {
            Entity645 _frame = new Entity645(_data);    //帧结构与 645-2007 相同
            Data = _frame.Data;
            Payload = _frame.dataArea.GetBytes().Skip(2).ToArray();
        }

        #endregion
    }
}
