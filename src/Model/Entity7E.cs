using System.Collections.Generic;
using System.Linq;

namespace Model
{
    /// <summary>
    /// 7E 帧：模块私有的参数（PIB）设置接口，本程序只用它设置 RRC 模式。
    /// 无公开标准，按最小形式组帧：7E 类型(1) PIB(2, 低字节在前) 长度(1) 值 校验(1: 类型到值的累加和) 7E
    /// </summary>
    public class Entity7E
    {
        /// <summary>
        /// 帧类型
        /// </summary>
        public enum Type : byte
        {
            /// <summary>设置参数</summary>
            SetStruct = 0x02
        }

        /// <summary>
        /// 参数名
        /// </summary>
        public enum PIB_Name : ushort
        {
            /// <summary>RRC 模式</summary>
            RrcMode = 0x0001
        }

        /// <summary>
        /// 整帧字节
        /// </summary>
        public byte[] Data { get; private set; }

        /// <param name="_type">帧类型</param>
        /// <param name="_pib">参数名</param>
        /// <param name="_value">参数值</param>
        public Entity7E(Type _type, PIB_Name _pib, byte _value)
        {
            List<byte> _body = new List<byte> { (byte)_type, (byte)((ushort)_pib & 0xFF), (byte)((ushort)_pib >> 8), 0x01, _value };
            Data = new byte[] { 0x7E }.Concat(_body).Concat(new byte[] { (byte)_body.Sum(b => b), 0x7E }).ToArray();
        }
    }
}
