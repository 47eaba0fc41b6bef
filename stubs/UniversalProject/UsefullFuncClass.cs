// 替身：代替作者通用库 UniversalProject 中的 UsefullFuncClass（原库无法获得）。
// 只实现本程序调用的成员：十六进制字符串与字节数组互转、字节串查找、Excel 列号转字母、读表地址文件。
using System;
using System.IO;
using System.Text;

namespace UniversalProject
{
    /// <summary>
    /// 常用函数
    /// </summary>
    public static class UsefullFuncClass
    {
        #region 十六进制转换
        /// <summary>
        /// 十六进制字符串转字节数组，按书写顺序（"000000000001" -> 00 00 00 00 00 01）；
        /// 忽略空白，奇数位时高位补 0
        /// </summary>
        /// <param name="_hex">十六进制字符串</param>
        public static byte[] HexStringToHexByte(string _hex)
        {
            StringBuilder _sb = new StringBuilder();
            foreach (char _c in _hex ?? string.Empty)
            {
                if (!char.IsWhiteSpace(_c))
                {
                    _sb.Append(_c);
                }
            }
            if (_sb.Length % 2 != 0)
            {
                _sb.Insert(0, '0');
            }
            byte[] _result = new byte[_sb.Length / 2];
            for (int i = 0; i < _result.Length; i++)
            {
                _result[i] = Convert.ToByte(_sb.ToString(i * 2, 2), 16);
            }
            return _result;
        }
        /// <summary>
        /// 十六进制字符串（可带空格，如 "68 0F 00"）转字节数组
        /// </summary>
        /// <param name="_str">十六进制字符串</param>
        public static byte[] stringToHexByte(string _str)
        {
            return HexStringToHexByte(_str);
        }
        /// <summary>
        /// 字节数组转带空格的十六进制字符串（"68 0F 00"）
        /// </summary>
        /// <param name="_data">字节数组</param>
        public static string byteToHexString(byte[] _data)
        {
            return _data == null ? string.Empty : BitConverter.ToString(_data).Replace('-', ' ');
        }
        /// <summary>
        /// 字节数组转无空格的十六进制字符串（"000000000001"）
        /// </summary>
        /// <param name="_data">字节数组</param>
        public static string byteToHexStringNoSpace(this byte[] _data)
        {
            return _data == null ? string.Empty : BitConverter.ToString(_data).Replace("-", string.Empty);
        }
        #endregion

        #region 查找
        /// <summary>
        /// _data 中是否含有连续的 _find（两者相等时也为真）
        /// </summary>
        /// <param name="_find">要查找的字节串（如表地址、发送的报文）</param>
        /// <param name="_data">被查找的字节串（如收到的数据）</param>
        /// <param name="_start">从 _data 的第几个字节开始查找</param>
        /// <param name="_count">查找的字节数，0 表示到末尾</param>
        public static bool InquireByteArrayIsExsit(this byte[] _find, byte[] _data, int _start = 0, int _count = 0)
        {
            if (_find == null || _data == null || _find.Length == 0)
            {
                return false;
            }
            int _end = (_count <= 0 || _start + _count > _data.Length) ? _data.Length : _start + _count;
            for (int i = Math.Max(_start, 0); i + _find.Length <= _end; i++)
            {
                int j = 0;
                while (j < _find.Length && _data[i + j] == _find[j])
                {
                    j++;
                }
                if (j == _find.Length)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region 其他
        /// <summary>
        /// 列号转 Excel 列字母（1 -> "A"，26 -> "Z"，27 -> "AA"）
        /// </summary>
        /// <param name="_num">列号，从 1 开始</param>
        public static string NumberToLetter(int _num)
        {
            string _result = string.Empty;
            while (_num > 0)
            {
                _num--;
                _result = (char)('A' + _num % 26) + _result;
                _num /= 26;
            }
            return _result;
        }
        /// <summary>
        /// 读表地址文件：地址以空格、制表符或换行分隔，空白忽略
        /// </summary>
        /// <param name="_path">文件路径</param>
        public static string[] ReadAddressFromFile(string _path)
        {
            return File.ReadAllText(_path).Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion
    }
}
