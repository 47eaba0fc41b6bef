/*
 * Checks that the BLL MyExcel writer saves its workbook after every change, not only when it is
 * closed. It creates a workbook with a Node sheet, inserts rows, and updates one row by matching
 * its 序号 column. It then reads the file back with ClosedXML while MyExcel still holds it. It also
 * covers closing, a write that arrives after closing, and reopening without overwrite.
 */
using System;
using System.IO;
using BLL;
using ClosedXML.Excel;
using Xunit;

namespace SimulatedConcentrator.Tests
{
    /// <summary>
    /// 统计结果 Excel：MyExcel 插入、按关键列更新并即时存盘
    /// </summary>
    public class ExcelTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own temp file,
        /// and Dispose deletes it.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "SimulatedConcentratorTest_" + Guid.NewGuid().ToString("N") + ".xlsx");
        private static readonly string[] title = { "序号", "地址", "成功率", "平均时间", "事件" };

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void MyExcel_InsertAndUpdateByKey_SavedAfterEachChange()
        {
            MyExcel _excel = new MyExcel();
            // true overwrites; the later call with false reopens the existing file instead.
            _excel.CreatExcel(path, true);
            _excel.UpdateConnectionStr(path);
            _excel.CreatExcelSheet("Node", title, true);
            _excel.insertRowToExcelSheet("Node", title, new[] { "1", "000000000001", "_", "_", "_" }, false);
            _excel.insertRowToExcelSheet("Node", title, new[] { "2", "000000000002", "_", "_", "_" }, false);
            //按“序号”列更新第 2 行
            Assert.True(_excel.updateRowToExcel("Node", title, new[] { "2", "000000000002", "95.00%", "1.250", "3" }, "2", "序号", false));
            // No row has 9 in the key column, so the update returns false and leaves the sheet as
            // it was.
            Assert.False(_excel.updateRowToExcel("Node", title, new[] { "9", "", "", "", "" }, "9", "序号", false));
            Assert.True(_excel.IsOpened);

            //未关闭时磁盘上已是最新内容
            using (XLWorkbook _book = new XLWorkbook(path))
            {
                IXLWorksheet _sheet = _book.Worksheet("Node");
                Assert.Equal("序号", _sheet.Cell(1, 1).GetString());
                // Three rows means the header plus the two inserts; the failed update did not add
                // a row.
                Assert.Equal(3, _sheet.LastRowUsed().RowNumber());
                // Row 2 keeps its "_" placeholders, so the update touched only the row whose key
                // matched.
                Assert.Equal("_", _sheet.Cell(2, 3).GetString());
                Assert.Equal("000000000002", _sheet.Cell(3, 2).GetString());
                Assert.Equal("95.00%", _sheet.Cell(3, 3).GetString());
                Assert.Equal("3", _sheet.Cell(3, 5).GetString());
            }
            _excel.ConnectionClose();
            Assert.False(_excel.IsOpened);
            //关闭后定时器迟到的写入不动作
            _excel.insertRowToExcelSheet("Node", title, new[] { "3", "", "", "", "" }, false);
            // Still three rows, so the insert made after ConnectionClose did nothing.
            Assert.Equal(3, new XLWorkbook(path).Worksheet("Node").LastRowUsed().RowNumber());

            //不覆盖时打开已有文件，续写其中的 sheet
            _excel.CreatExcel(path, false);
            _excel.insertRowToExcelSheet("Node", title, new[] { "3", "000000000003", "_", "_", "_" }, false);
            _excel.ConnectionClose();
            // Row 3 keeps its earlier content, so reopening with false appends rather than
            // recreating the sheet.
            Assert.Equal("000000000002", new XLWorkbook(path).Worksheet("Node").Cell(3, 2).GetString());
            Assert.Equal(4, new XLWorkbook(path).Worksheet("Node").LastRowUsed().RowNumber());
        }
    }
}
