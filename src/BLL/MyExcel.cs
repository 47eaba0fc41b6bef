/*
 * Keeps one ClosedXML workbook in memory behind a single lock and writes the whole workbook to
 * filePath after every change, so each public call is one complete locked step. CreatExcel must
 * run first; until then, and after ConnectionClose, workbook is null and sheet creation, row
 * insertion and row update return without acting. CreatExcelSheet writes the titles into row 1.
 * insertRowToExcelSheet appends below the last used row, and updateRowToExcel rewrites the first
 * data row whose key column matches. Both place each value under the column whose title matches,
 * through FindColumn and WriteRow.
 */
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace BLL
{
    /// <summary>
    /// 统计结果 Excel 文件（.xlsx）：按 sheet 和行写入，每次修改后立即保存到磁盘。
    /// 多个定时器线程同时调用，所有操作加锁；文件关闭后或 sheet 不存在时的写入不动作。
    /// </summary>
    public class MyExcel
    {
        #region 字段
        /// <summary>
        /// Guards workbook and filePath. The private helpers take no lock and rely on the public
        /// caller already holding it.
        /// </summary>
        private readonly object excelLock = new object();
        private XLWorkbook workbook;
        private string filePath;

        /// <summary>
        /// 文件是否已打开
        /// </summary>
        public bool IsOpened
        {
            get { return workbook != null; }
        }
        #endregion

        #region 文件
        /// <summary>
        /// 创建 Excel 文件（首次建 sheet 时写到磁盘）
        /// </summary>
        /// <param name="_path">文件路径</param>
        /// <param name="_isCover">true：删除同名旧文件；false：同名文件已存在时打开它</param>
        public void CreatExcel(string _path, bool _isCover)
        {
            lock (excelLock)
            {
                // With _isCover false an existing file is loaded with its sheets and rows. With
                // true it is deleted, so the workbook starts empty.
                if (_isCover && File.Exists(_path))
                {
                    File.Delete(_path);
                }
                filePath = _path;
                // A new workbook is not written here; nothing reaches disk until Save runs with at
                // least one sheet.
                workbook = File.Exists(_path) ? new XLWorkbook(_path) : new XLWorkbook();
            }
        }

        /// <summary>
        /// 指定保存到的文件
        /// </summary>
        public void UpdateConnectionStr(string _path)
        {
            lock (excelLock)
            {
                // Nothing is moved or saved now; the next Save writes the whole workbook to the
                // new path.
                filePath = _path;
            }
        }

        /// <summary>
        /// 保存并关闭文件
        /// </summary>
        public void ConnectionClose()
        {
            lock (excelLock)
            {
                if (workbook != null)
                {
                    // Save comes before Dispose so the last state is written. Setting workbook to
                    // null makes IsOpened false and turns later writes into no-ops.
                    Save();
                    workbook.Dispose();
                    workbook = null;
                }
            }
        }

        private void Save()
        {
            // A workbook with no sheets is never saved, so a file created without sheets leaves
            // nothing on disk.
            if (workbook.Worksheets.Count > 0)
            {
                workbook.SaveAs(filePath);
            }
        }
        #endregion

        #region sheet 和行
        /// <summary>
        /// 创建 sheet，第一行写标题
        /// </summary>
        /// <param name="_sheetName">sheet 名</param>
        /// <param name="_title">列标题</param>
        /// <param name="_isCover">true：同名 sheet 已存在时删除重建；false：已存在时不动作</param>
        public void CreatExcelSheet(string _sheetName, string[] _title, bool _isCover)
        {
            lock (excelLock)
            {
                if (workbook == null)
                {
                    return;
                }
                if (workbook.Worksheets.Contains(_sheetName))
                {
                    if (!_isCover)
                    {
                        return;
                    }
                    // With _isCover true the old sheet is deleted with all its rows, and a fresh
                    // sheet of the same name is added.
                    workbook.Worksheets.Delete(_sheetName);
                }
                IXLWorksheet _sheet = workbook.Worksheets.Add(_sheetName);
                for (int i = 0; i < _title.Length; i++)
                {
                    // Titles fill row 1 from column A; for example, {"Addr","Count"} fills A1 and
                    // B1. FindColumn later looks names up in this row.
                    _sheet.Cell(1, i + 1).Value = _title[i];
                }
                Save();
            }
        }

        /// <summary>
        /// 在 sheet 末尾插入一行，数据按标题对应到列（以文本写入）
        /// </summary>
        /// <param name="_isCreatSheet">不使用：sheet 由 CreatExcelSheet 创建</param>
        public void insertRowToExcelSheet(string _sheetName, string[] _title, string[] _data, bool _isCreatSheet)
        {
            lock (excelLock)
            {
                IXLWorksheet _sheet = GetSheet(_sheetName);
                if (_sheet == null)
                {
                    return;
                }
                IXLRow _lastRow = _sheet.LastRowUsed();
                // LastRowUsed is null on a sheet with no used cells, so the row goes to row 1.
                // Right after the title row it goes to row 2, then row 3, and so on.
                WriteRow(_sheet, _lastRow == null ? 1 : _lastRow.RowNumber() + 1, _title, _data);
                Save();
            }
        }

        /// <summary>
        /// 更新关键列 _keyColumnName 的值为 _keyValue 的那一行
        /// </summary>
        /// <param name="_isCreatSheet">不使用：sheet 由 CreatExcelSheet 创建</param>
        /// <returns>是否找到并更新</returns>
        public bool updateRowToExcel(string _sheetName, string[] _title, string[] _data, string _keyValue, string _keyColumnName, bool _isCreatSheet)
        {
            lock (excelLock)
            {
                IXLWorksheet _sheet = GetSheet(_sheetName);
                if (_sheet == null)
                {
                    return false;
                }
                int _keyColumn = FindColumn(_sheet, _keyColumnName);
                IXLRow _lastRow = _sheet.LastRowUsed();
                // A key title missing from row 1, or a sheet with no used rows, reports false.
                if (_keyColumn == 0 || _lastRow == null)
                {
                    return false;
                }
                // The search starts at row 2 so the title row never matches. Only the first
                // matching row is rewritten.
                for (int r = 2; r <= _lastRow.RowNumber(); r++)
                {
                    if (_sheet.Cell(r, _keyColumn).GetFormattedString() == _keyValue)
                    {
                        WriteRow(_sheet, r, _title, _data);
                        Save();
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// 取 sheet；文件未打开或 sheet 不存在时返回 null
        /// </summary>
        private IXLWorksheet GetSheet(string _sheetName)
        {
            IXLWorksheet _sheet = null;
            if (workbook != null)
            {
                workbook.TryGetWorksheet(_sheetName, out _sheet);
            }
            return _sheet;
        }

        /// <summary>
        /// 按标题查找列号（从 1 起），找不到返回 0
        /// </summary>
        private static int FindColumn(IXLWorksheet _sheet, string _columnName)
        {
            // The leftmost row-1 cell whose text equals the name wins, so duplicate titles map to
            // the first such column.
            IXLCell _cell = _sheet.Row(1).CellsUsed(c => c.GetString() == _columnName).FirstOrDefault();
            return _cell == null ? 0 : _cell.Address.ColumnNumber;
        }

        /// <summary>
        /// 第 _row 行按标题写入数据；标题在表中找不到时按序号对应列
        /// </summary>
        private static void WriteRow(IXLWorksheet _sheet, int _row, string[] _title, string[] _data)
        {
            for (int i = 0; i < _data.Length; i++)
            {
                // A title found in row 1 gives its column. When the title is missing from the
                // sheet, or _data is longer than _title, value i falls back to column i+1.
                int _column = (_title != null && i < _title.Length) ? FindColumn(_sheet, _title[i]) : 0;
                // A null value is written as an empty string.
                _sheet.Cell(_row, _column == 0 ? i + 1 : _column).Value = _data[i] ?? string.Empty;
            }
        }
        #endregion
    }
}
