// 替身：Excel COM 互操作程序集 Microsoft.Office.Interop.Excel 中的 Workbook、Sheets、Worksheet
// （工作簿、工作表集合、工作表），用 ClosedXML 处理；只含 NetTest.NetTestUpdateExcelTable_COM 调用的成员。
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// 工作簿
    /// </summary>
    public class Workbook
    {
        private readonly Application application;
        internal readonly XLWorkbook xlBook;

        internal Workbook(Application _application, XLWorkbook _xlBook)
        {
            application = _application;
            xlBook = _xlBook;
            Sheets = new Sheets(this, _application);
        }

        /// <summary>
        /// 工作表集合
        /// </summary>
        public Sheets Sheets { get; }

        /// <summary>
        /// 另存为 _fileName（其余参数与 Excel 相同，不使用）
        /// </summary>
        public void SaveAs(object _fileName, object _fileFormat, object _password, object _writeResPassword,
            object _readOnlyRecommended, object _createBackup, XlSaveAsAccessMode _accessMode, object _conflictResolution,
            object _addToMru, object _textCodepage, object _textVisualLayout, object _local)
        {
            // Only the file name is used: the format, passwords and access mode are ignored, and
            // the file is always written as ClosedXML saves it, unlike Excel.
            xlBook.SaveAs((string)_fileName);
        }

        /// <summary>
        /// 关闭工作簿（不保存）
        /// </summary>
        public void Close()
        {
            // The workbook is disposed and unsaved changes are discarded without any prompt,
            // whereas Excel's Close accepts a SaveChanges argument and can ask the user.
            xlBook.Dispose();
            application.openBooks.Remove(this);
        }
    }

    /// <summary>
    /// 工作表集合
    /// </summary>
    public class Sheets
    {
        private readonly Workbook workbook;
        private readonly Application application;

        internal Sheets(Workbook _workbook, Application _application)
        {
            workbook = _workbook;
            application = _application;
        }

        /// <summary>
        /// 按名称（或从 1 起的序号）取工作表
        /// </summary>
        public object this[object _index]
        {
            get
            {
                IXLWorksheet _sheet = _index is string ? workbook.xlBook.Worksheet((string)_index) : workbook.xlBook.Worksheet(System.Convert.ToInt32(_index));
                return new Worksheet(application, _sheet);
            }
        }
    }

    /// <summary>
    /// 工作表
    /// </summary>
    public class Worksheet
    {
        private readonly Application application;
        private readonly IXLWorksheet xlSheet;

        internal Worksheet(Application _application, IXLWorksheet _xlSheet)
        {
            application = _application;
            xlSheet = _xlSheet;
        }

        /// <summary>
        /// 已使用区域（空表为 A1）
        /// </summary>
        public Range UsedRange
        {
            get { return new Range(application, xlSheet.RangeUsed() ?? xlSheet.Range("A1")); }
        }

        /// <summary>
        /// 整表区域：Cells[行, 列] 取单元格，列可为序号或字母
        /// </summary>
        public Range Cells
        {
            get { return new Range(application, xlSheet.AsRange()); }
        }

        /// <summary>
        /// 整表区域：Range["A1", "B2"] 或 Range["$A$2:$A$5"] 取区域
        /// </summary>
        public Range Range
        {
            get { return new Range(application, xlSheet.AsRange()); }
        }

        /// <summary>
        /// 激活：设为工作簿打开时显示的工作表
        /// </summary>
        public void Activate()
        {
            foreach (IXLWorksheet _sheet in xlSheet.Workbook.Worksheets)
            {
                _sheet.TabSelected = _sheet == xlSheet;
            }
            xlSheet.SetTabActive();
        }
    }
}
