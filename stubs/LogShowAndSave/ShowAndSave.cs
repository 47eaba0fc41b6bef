// 替身：代替作者通用库 LogShowAndSave 中的 ShowAndSave（原库无法获得）。
// 只实现本程序调用的成员：把一行日志（时间 + 信息 + 数据，字节数组显示为十六进制）
// 线程安全地显示到 RichTextBox（超过最大行数时删去最早的行），并追加到当前 .txt 日志文件（UTF-8）。
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using UniversalProject;

namespace LogShowAndSave
{
    /// <summary>
    /// 日志显示与保存
    /// </summary>
    public class ShowAndSave
    {
        #region 选项
        /// <summary>
        /// 显示/保存选项。取值为标志组合：1 显示，2 保存，4 发送颜色，8 错误颜色
        /// </summary>
        public enum Option
        {
            /// <summary>只保存，不显示</summary>
            Hide = 2,
            /// <summary>显示并保存：一般信息、收到的数据</summary>
            SaveAndShow = 3,
            /// <summary>显示并保存，发送颜色：发出的数据</summary>
            Send = 7,
            /// <summary>显示并保存，错误颜色：异常、告警</summary>
            ERROR = 11
        }
        #endregion

        #region 字段
        /// <summary>
        /// 一行日志行头（时间 + 信息）的宽度，续行用同样宽的空格对齐
        /// </summary>
        public static int headLength = 40;
        private const int infoWidth = 20;
        private readonly RichTextBox box;
        private readonly int maxLines;
        private readonly object fileLock = new object();
        private StreamWriter writer;
        #endregion

        #region 构造
        /// <param name="_box">显示用的文本框，可为 null</param>
        /// <param name="_logPath">日志文件路径，为 null 时待 CreatNewLogFile 再保存</param>
        /// <param name="_maxLines">文本框最多保留的行数</param>
        public ShowAndSave(RichTextBox _box, string _logPath, int _maxLines)
        {
            box = _box;
            maxLines = _maxLines;
            if (_logPath != null)
            {
                CreatNewLogFile(_logPath);
            }
        }
        #endregion

        #region 文件
        /// <summary>
        /// 新建（或续写）日志文件，此后的日志保存到该文件
        /// </summary>
        /// <param name="_path">文件路径</param>
        public void CreatNewLogFile(string _path)
        {
            lock (fileLock)
            {
                if (writer != null)
                {
                    writer.Dispose();
                }
                string _dir = Path.GetDirectoryName(Path.GetFullPath(_path));
                Directory.CreateDirectory(_dir);
                writer = new StreamWriter(_path, true, new UTF8Encoding(false)) { AutoFlush = true };
            }
        }
        /// <summary>
        /// 关闭日志文件
        /// </summary>
        /// <param name="_clear">是否同时清空显示</param>
        public void Close(bool _clear)
        {
            lock (fileLock)
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
            if (_clear)
            {
                Show(null, Color.Black, true);
            }
        }
        #endregion

        #region 显示与保存
        /// <summary>
        /// 显示并保存一行日志（字节数组显示为带空格的十六进制）
        /// </summary>
        public void ShowSave(byte[] _data, string _info, Option _opt, long _ticks = 0, bool _clear = false, bool _show = true, bool _save = true)
        {
            ShowSave(UsefullFuncClass.byteToHexString(_data), _info, _opt, _ticks, _clear, _show, _save);
        }
        /// <summary>
        /// 显示并保存一行日志
        /// </summary>
        /// <param name="_data">内容</param>
        /// <param name="_info">信息（行头）</param>
        /// <param name="_opt">选项：是否显示、保存，颜色</param>
        /// <param name="_ticks">时间（DateTime 刻度），0 为当前时间</param>
        /// <param name="_clear">是否先清空显示</param>
        /// <param name="_show">是否显示（与选项同时成立才显示）</param>
        /// <param name="_save">是否保存（与选项同时成立才保存）</param>
        public void ShowSave(string _data, string _info, Option _opt, long _ticks = 0, bool _clear = false, bool _show = true, bool _save = true)
        {
            DateTime _time = _ticks > 0 ? new DateTime(_ticks) : DateTime.Now;
            string _head = _time.ToString("MM-dd HH:mm:ss.fff") + " " + (_info ?? string.Empty).PadRight(infoWidth) + " ";
            string _line = _head.PadRight(headLength) + _data;
            int _flag = (int)_opt;
            if (_save && (_flag & 2) != 0)
            {
                lock (fileLock)
                {
                    if (writer != null)
                    {
                        writer.WriteLine(_line);
                    }
                }
            }
            if (_show && (_flag & 1) != 0)
            {
                Color _color = (_flag & 8) != 0 ? Color.Red : (_flag & 4) != 0 ? Color.Blue : Color.Black;
                Show(_line, _color, _clear);
            }
        }
        /// <summary>
        /// 在文本框末尾加一行（其他线程调用时转到界面线程），超过最大行数时删去最早的行
        /// </summary>
        private void Show(string _line, Color _color, bool _clear)
        {
            if (box == null || box.IsDisposed)
            {
                return;
            }
            try
            {
                // 文本框在未选中的页上时可能还没有句柄：用最近的已有句柄的上级控件转到界面线程
                Control _target = box;
                while (_target != null && !_target.IsHandleCreated)
                {
                    _target = _target.Parent;
                }
                if (_target != null && _target.InvokeRequired)
                {
                    _target.BeginInvoke(new Action(() => Show(_line, _color, _clear)));
                    return;
                }
                if (_clear)
                {
                    box.Clear();
                }
                if (_line == null)
                {
                    return;
                }
                box.SelectionStart = box.TextLength;
                box.SelectionLength = 0;
                box.SelectionColor = _color;
                box.AppendText(_line + "\n");
                int _over = box.Lines.Length - 1 - maxLines;
                if (maxLines > 0 && _over > 0)
                {
                    box.Select(0, box.GetFirstCharIndexFromLine(_over));
                    box.SelectedText = string.Empty;
                }
                box.SelectionStart = box.TextLength;
                box.ScrollToCaret();
            }
            catch (InvalidOperationException)
            {
                // 窗口尚未创建或已关闭：不显示
            }
        }
        #endregion
    }
}
