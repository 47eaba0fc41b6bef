// 替身：代替作者通用库 UniversalProject 中的 Ini / IniStruct（原库无法获得）。
// 只实现本程序调用的成员：UTF-8 INI 文本文件的读写（[节] / 键=值，键保持原顺序，写入时文件不存在则创建）。
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UniversalProject
{
    /// <summary>
    /// INI 文件读写
    /// </summary>
    public class Ini
    {
        #region 字段
        private readonly string path;
        private static readonly Encoding encoding = new UTF8Encoding(false);
        #endregion

        #region 构造
        /// <param name="_path">INI 文件路径</param>
        public Ini(string _path)
        {
            path = _path;
        }
        #endregion

        #region 读取
        /// <summary>
        /// 读取全部节（文件不存在时返回空列表）
        /// </summary>
        public List<IniStruct> ReadValues()
        {
            List<IniStruct> _result = new List<IniStruct>();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return _result;
            }
            IniStruct _current = null;
            foreach (string _raw in File.ReadAllLines(path, encoding))
            {
                string _line = _raw.Trim();
                if (_line.Length == 0 || _line.StartsWith(";") || _line.StartsWith("#"))
                {
                    continue;
                }
                if (_line.StartsWith("[") && _line.EndsWith("]"))
                {
                    string _name = _line.Substring(1, _line.Length - 2).Trim();
                    _current = FindSection(_result, _name);
                    if (_current == null)
                    {
                        _current = new IniStruct(_name);
                        _result.Add(_current);
                    }
                    continue;
                }
                int _index = _line.IndexOf('=');
                if (_current != null && _index > 0)
                {
                    _current.Set(_line.Substring(0, _index).Trim(), _line.Substring(_index + 1).Trim());
                }
            }
            return _result;
        }
        /// <summary>
        /// 读取一个键的值（注意参数顺序：先键后节）；不存在时返回空字符串
        /// </summary>
        /// <param name="_key">键</param>
        /// <param name="_section">节</param>
        public string ReadValue(string _key, string _section)
        {
            IniStruct _sec = FindSection(ReadValues(), _section);
            return _sec == null ? string.Empty : _sec[_key];
        }
        #endregion

        #region 写入
        /// <summary>
        /// 写入一个键值（已有的键原位覆盖，新键加在节末尾，新节加在文件末尾）
        /// </summary>
        /// <param name="_section">节</param>
        /// <param name="_key">键</param>
        /// <param name="_value">值</param>
        public void Write(string _section, string _key, string _value)
        {
            List<IniStruct> _all = ReadValues();
            IniStruct _sec = FindSection(_all, _section);
            if (_sec == null)
            {
                _sec = new IniStruct(_section);
                _all.Add(_sec);
            }
            _sec.Set(_key, _value ?? string.Empty);

            StringBuilder _sb = new StringBuilder();
            foreach (IniStruct _item in _all)
            {
                _sb.Append('[').Append(_item.Section).Append(']').AppendLine();
                foreach (KeyValuePair<string, string> _pair in _item)
                {
                    _sb.Append(_pair.Key).Append('=').Append(_pair.Value).AppendLine();
                }
                _sb.AppendLine();
            }
            string _dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!Directory.Exists(_dir))
            {
                Directory.CreateDirectory(_dir);
            }
            File.WriteAllText(path, _sb.ToString(), encoding);
        }
        #endregion

        #region 内部
        private static IniStruct FindSection(List<IniStruct> _list, string _section)
        {
            return _list.Find(_s => _s.Section == _section);
        }
        #endregion
    }

    /// <summary>
    /// INI 文件的一个节：节名与按顺序排列的键值对
    /// </summary>
    public class IniStruct : IEnumerable<KeyValuePair<string, string>>
    {
        #region 字段
        private readonly List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
        #endregion

        internal IniStruct(string _section)
        {
            Section = _section;
        }

        #region 属性
        /// <summary>
        /// 节名
        /// </summary>
        public string Section { get; private set; }
        /// <summary>
        /// 按键取值；键不存在时返回空字符串
        /// </summary>
        public string this[string _key]
        {
            get
            {
                int _index = IndexOf(_key);
                return _index < 0 ? string.Empty : pairs[_index].Value;
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 是否包含键
        /// </summary>
        public bool ContainKey(string _key)
        {
            return IndexOf(_key) >= 0;
        }
        /// <summary>
        /// 设置键值：已有则原位覆盖，否则追加
        /// </summary>
        internal void Set(string _key, string _value)
        {
            int _index = IndexOf(_key);
            if (_index < 0)
            {
                pairs.Add(new KeyValuePair<string, string>(_key, _value));
            }
            else
            {
                pairs[_index] = new KeyValuePair<string, string>(_key, _value);
            }
        }
        private int IndexOf(string _key)
        {
            return pairs.FindIndex(_p => _p.Key == _key);
        }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return pairs.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
