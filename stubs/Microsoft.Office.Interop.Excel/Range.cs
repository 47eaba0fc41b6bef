// 替身：Excel COM 互操作程序集 Microsoft.Office.Interop.Excel 中的 Range 和 Font
// （单元格区域及其字体），用 ClosedXML 处理；只含 NetTest.NetTestUpdateExcelTable_COM 调用的成员。
using System;
using System.Globalization;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// 单元格区域
    /// </summary>
    public class Range
    {
        #region 字段
        private readonly Application application;
        internal readonly IXLRange xlRange;
        /// <summary>
        /// Count 的值：Rows 为行数，Columns 为列数，否则为单元格数
        /// </summary>
        private readonly int count;
        /// <summary>
        /// 由字符串隐式转换而来、尚未写入单元格的值（Cells[r, c] = "..." 时使用）
        /// </summary>
        private readonly string pendingText;

        internal Range(Application _application, IXLRange _xlRange, int _count = -1)
        {
            application = _application;
            xlRange = _xlRange;
            count = _count >= 0 ? _count : _xlRange.RowCount() * _xlRange.ColumnCount();
        }

        private Range(string _text)
        {
            pendingText = _text;
        }

        /// <summary>
        /// 字符串赋给单元格：Cells[r, c] = "..."
        /// </summary>
        public static implicit operator Range(string _text)
        {
            return new Range(_text);
        }
        #endregion

        #region 取区域
        /// <summary>
        /// 取单元格（行、列从区域左上角起，从 1 计；列可为序号或字母）；
        /// 赋字符串时如同在 Excel 中输入：数字、百分数文本变为数值，"=..." 变为公式
        /// </summary>
        public Range this[object _rowIndex, object _columnIndex]
        {
            get
            {
                return new Range(application, GetCell(_rowIndex, _columnIndex).AsRange());
            }
            set
            {
                IXLCell _cell = GetCell(_rowIndex, _columnIndex);
                if (value == null)
                {
                    _cell.Clear(XLClearOptions.Contents);
                }
                else if (value.xlRange == null)
                {
                    SetText(_cell, value.pendingText);
                }
                else
                {
                    _cell.Value = value.xlRange.FirstCell().Value;
                }
            }
        }

        /// <summary>
        /// 取区域：["A1", "B2"] 两个角，或 ["$A$2:$A$5"] 一个地址
        /// </summary>
        public Range this[string _cell1, string _cell2 = null]
        {
            get
            {
                IXLWorksheet _sheet = xlRange.Worksheet;
                return new Range(application, _cell2 == null ? _sheet.Range(_cell1) : _sheet.Range(_cell1, _cell2));
            }
        }

        /// <summary>
        /// 行集合（Count 为行数）
        /// </summary>
        public Range Rows
        {
            get { return new Range(application, xlRange, xlRange.RowCount()); }
        }

        /// <summary>
        /// 列集合（Count 为列数）
        /// </summary>
        public Range Columns
        {
            get { return new Range(application, xlRange, xlRange.ColumnCount()); }
        }

        public int Count
        {
            get { return count; }
        }

        /// <summary>
        /// 区域所在的整列
        /// </summary>
        public Range EntireColumn
        {
            get
            {
                return new Range(application, xlRange.Worksheet.Range(1, xlRange.RangeAddress.FirstAddress.ColumnNumber,
                    XLHelper.MaxRowNumber, xlRange.RangeAddress.LastAddress.ColumnNumber));
            }
        }
        #endregion

        #region 内容和格式
        /// <summary>
        /// 左上角单元格按数字格式显示的文本
        /// </summary>
        public string Text
        {
            // Excel shows "####" when the column is too narrow for a number; this stub always
            // returns the full formatted string.
            get { return xlRange.FirstCell().GetFormattedString(); }
        }

        /// <summary>
        /// 数字格式，如 "0.00%"
        /// </summary>
        public string NumberFormatLocal
        {
            get { return xlRange.FirstCell().Style.NumberFormat.Format; }
            // The string is stored unchanged as the format code, whereas Excel reads
            // NumberFormatLocal in the user's language and locale.
            set { xlRange.Style.NumberFormat.Format = value; }
        }

        /// <summary>
        /// 水平对齐（只支持居中）
        /// </summary>
        public XlHAlign HorizontalAlignment
        {
            set
            {
                // Any alignment other than centre is ignored here and there is no getter, whereas
                // Excel applies and returns every XlHAlign value.
                if (value == XlHAlign.xlHAlignCenter)
                {
                    xlRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                }
            }
        }

        /// <summary>
        /// 字体
        /// </summary>
        public Font Font
        {
            get { return new Font(xlRange); }
        }
        #endregion

        #region 操作
        /// <summary>
        /// 按内容调整区域各列列宽
        /// </summary>
        public void AutoFit()
        {
            xlRange.Worksheet.Columns(xlRange.RangeAddress.FirstAddress.ColumnNumber, xlRange.RangeAddress.LastAddress.ColumnNumber).AdjustToContents();
        }

        /// <summary>
        /// 选中区域（冻结窗格的位置）
        /// </summary>
        public void Select()
        {
            application.selection = this;
            xlRange.Worksheet.ActiveCell = xlRange.FirstCell();
        }

        private IXLCell GetCell(object _rowIndex, object _columnIndex)
        {
            int _column = _columnIndex is string ? XLHelper.GetColumnNumberFromLetter((string)_columnIndex) : Convert.ToInt32(_columnIndex);
            return xlRange.Cell(Convert.ToInt32(_rowIndex), _column);
        }

        /// <summary>
        /// 如同在 Excel 中输入文本：数字、百分数变为数值，"=..." 变为公式，空串清空，其余为文本
        /// </summary>
        private static void SetText(IXLCell _cell, string _text)
        {
            // Text that looks like a date or time stays text here, whereas Excel typing would turn
            // it into a date value.
            string _trim = (_text ?? string.Empty).Trim();
            double _number;
            if (_trim.Length == 0)
            {
                _cell.Clear(XLClearOptions.Contents);
            }
            else if (_trim.StartsWith("=") && _trim.Length > 1)
            {
                _cell.FormulaA1 = _trim.Substring(1);
            }
            else if (double.TryParse(_trim, NumberStyles.Float, CultureInfo.CurrentCulture, out _number))
            {
                _cell.Value = _number;
            }
            else if (_trim.EndsWith("%") && double.TryParse(_trim.TrimEnd('%').Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out _number))
            {
                _cell.Value = _number / 100;
                if (_cell.Style.NumberFormat.NumberFormatId == 0 && string.IsNullOrEmpty(_cell.Style.NumberFormat.Format))
                {
                    //常规格式的单元格输入百分数时 Excel 自动改为百分比格式
                    _cell.Style.NumberFormat.Format = "0.00%";
                }
            }
            else
            {
                _cell.Value = _text;
            }
        }
        #endregion
    }

    /// <summary>
    /// 字体
    /// </summary>
    public class Font
    {
        private readonly IXLRange xlRange;

        internal Font(IXLRange _xlRange)
        {
            xlRange = _xlRange;
        }

        /// <summary>
        /// 粗体
        /// </summary>
        public bool Bold
        {
            get { return xlRange.FirstCell().Style.Font.Bold; }
            set { xlRange.Style.Font.Bold = value; }
        }
    }
}
