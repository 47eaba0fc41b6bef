// 替身：Excel COM 互操作程序集 Microsoft.Office.Interop.Excel 中的 Application、Workbooks、Window
// （Excel 主程序）。不启动 Excel，用 ClosedXML 直接处理工作簿文件；只含 NetTest.NetTestUpdateExcelTable_COM 调用的成员。
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Excel 应用程序
    /// </summary>
    public class Application
    {
        #region 字段
        /// <summary>
        /// 当前选中的单元格区域（Range.Select 设置，冻结窗格以它为准）
        /// </summary>
        internal Range selection;
        internal readonly List<Workbook> openBooks = new List<Workbook>();

        /// <summary>
        /// These three are only stored here and change nothing, whereas in Excel they show the
        /// window, hand it to the user and turn prompts on or off.
        /// </summary>
        public bool Visible { get; set; }
        public bool UserControl { get; set; }
        public bool DisplayAlerts { get; set; }

        /// <summary>
        /// 工作簿集合
        /// </summary>
        public Workbooks Workbooks { get; }

        /// <summary>
        /// 当前窗口
        /// </summary>
        public Window ActiveWindow { get; }

        /// <summary>
        /// 窗口句柄：没有 Excel 进程，恒为 0
        /// </summary>
        public int Hwnd
        {
            get { return 0; }
        }
        #endregion

        public Application()
        {
            Workbooks = new Workbooks(this);
            ActiveWindow = new Window(this);
        }

        /// <summary>
        /// 退出：关闭所有未关闭的工作簿（不保存）
        /// </summary>
        public void Quit()
        {
            foreach (Workbook _book in openBooks.ToArray())
            {
                _book.Close();
            }
        }
    }

    /// <summary>
    /// 工作簿集合
    /// </summary>
    public class Workbooks
    {
        private readonly Application application;

        internal Workbooks(Application _application)
        {
            application = _application;
        }

        /// <summary>
        /// 打开工作簿文件
        /// </summary>
        public Workbook Open(string _fileName)
        {
            Workbook _book = new Workbook(application, new XLWorkbook(_fileName));
            application.openBooks.Add(_book);
            return _book;
        }
    }

    /// <summary>
    /// 窗口
    /// </summary>
    public class Window
    {
        private readonly Application application;

        internal Window(Application _application)
        {
            application = _application;
        }

        /// <summary>
        /// 设为 true 时在选中单元格处冻结窗格（冻结其上方的行和左侧的列）
        /// </summary>
        public bool FreezePanes
        {
            // Only a setter exists here, and false does nothing; Excel's FreezePanes can be read,
            // and setting it to false unfreezes the panes.
            set
            {
                if (value && application.selection != null)
                {
                    IXLCell _cell = application.selection.xlRange.FirstCell();
                    _cell.Worksheet.SheetView.Freeze(_cell.Address.RowNumber - 1, _cell.Address.ColumnNumber - 1);
                }
            }
        }
    }
}
