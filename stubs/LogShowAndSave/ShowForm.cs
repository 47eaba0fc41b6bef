// 替身：代替作者通用库 LogShowAndSave 中的 ShowForm（原库无法获得）。
// 只实现本程序调用的成员：一个分页的日志显示控件，Add 加一个命名的日志页（RichTextBox）。
using System.Drawing;
using System.Windows.Forms;

namespace LogShowAndSave
{
    /// <summary>
    /// 分页日志显示控件
    /// </summary>
    public class ShowForm : UserControl
    {
        #region 类型
        /// <summary>
        /// 显示样式
        /// </summary>
        public enum ShowStyle
        {
            /// <summary>默认：填满父控件</summary>
            INIT
        }
        #endregion

        #region 字段
        private readonly TabControl tabControl = new TabControl { Dock = DockStyle.Fill, Name = "log_tabControl" };
        private readonly Font font;
        #endregion

        #region 构造
        /// <param name="_style">显示样式</param>
        /// <param name="_font">日志字体，为 null 时用默认字体</param>
        public ShowForm(ShowStyle _style, Font _font)
        {
            font = _font;
            Dock = DockStyle.Fill;
            Controls.Add(tabControl);
        }
        #endregion

        #region 方法
        /// <summary>
        /// 加一个日志页
        /// </summary>
        /// <param name="_name">页名</param>
        /// <param name="_logPath">该页的日志文件路径（本程序传 null，不使用）</param>
        /// <param name="_maxLines">该页最多保留的行数（不使用）</param>
        public void Add(string _name, string _logPath, int _maxLines)
        {
            RichTextBox _box = new RichTextBox { Dock = DockStyle.Fill, Name = _name, ReadOnly = true, WordWrap = false };
            if (font != null)
            {
                _box.Font = font;
            }
            TabPage _page = new TabPage(_name) { Name = _name };
            _page.Controls.Add(_box);
            tabControl.TabPages.Add(_page);
        }
        #endregion
    }
}
