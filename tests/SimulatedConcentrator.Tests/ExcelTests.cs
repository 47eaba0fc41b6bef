using System;
using System.IO;
using BLL;
using ClosedXML.Excel;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace SimulatedConcentrator.Tests
{
    /// <summary>
    /// 统计结果 Excel：MyExcel 插入、按关键列更新并即时存盘；Excel 替身把文本转成数值、公式并保存
    /// </summary>
    public class ExcelTests : IDisposable
    {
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
            _excel.CreatExcel(path, true);
            _excel.UpdateConnectionStr(path);
            _excel.CreatExcelSheet("Node", title, true);
            _excel.insertRowToExcelSheet("Node", title, new[] { "1", "000000000001", "_", "_", "_" }, false);
            _excel.insertRowToExcelSheet("Node", title, new[] { "2", "000000000002", "_", "_", "_" }, false);
            //按“序号”列更新第 2 行
            Assert.True(_excel.updateRowToExcel("Node", title, new[] { "2", "000000000002", "95.00%", "1.250", "3" }, "2", "序号", false));
            Assert.False(_excel.updateRowToExcel("Node", title, new[] { "9", "", "", "", "" }, "9", "序号", false));
            Assert.True(_excel.IsOpened);

            //未关闭时磁盘上已是最新内容
            using (XLWorkbook _book = new XLWorkbook(path))
            {
                IXLWorksheet _sheet = _book.Worksheet("Node");
                Assert.Equal("序号", _sheet.Cell(1, 1).GetString());
                Assert.Equal(3, _sheet.LastRowUsed().RowNumber());
                Assert.Equal("_", _sheet.Cell(2, 3).GetString());
                Assert.Equal("000000000002", _sheet.Cell(3, 2).GetString());
                Assert.Equal("95.00%", _sheet.Cell(3, 3).GetString());
                Assert.Equal("3", _sheet.Cell(3, 5).GetString());
            }
            _excel.ConnectionClose();
            Assert.False(_excel.IsOpened);
            //关闭后定时器迟到的写入不动作
            _excel.insertRowToExcelSheet("Node", title, new[] { "3", "", "", "", "" }, false);
            Assert.Equal(3, new XLWorkbook(path).Worksheet("Node").LastRowUsed().RowNumber());
        }

        [Fact]
        public void ExcelStandIn_TextToNumbersAndFormulas_FormatsAndSaves()
        {
            MyExcel _excel = new MyExcel();
            _excel.CreatExcel(path, true);
            _excel.CreatExcelSheet("Node", title, true);
            _excel.insertRowToExcelSheet("Node", title, new[] { "1", "000000000001", "90.00%", "1.5", "_" }, false);
            _excel.insertRowToExcelSheet("Node", title, new[] { "2", "000000000002", "95.00%", "2.5", "_" }, false);
            _excel.ConnectionClose();

            Microsoft.Office.Interop.Excel.Application _app = new Microsoft.Office.Interop.Excel.Application();
            Workbook _wkb = _app.Workbooks.Open(path);
            Worksheet _wks = (Worksheet)_wkb.Sheets["Node"];
            int _row = _wks.UsedRange.Rows.Count + 1;
            Assert.Equal(4, _row);
            Assert.Equal(5, _wks.UsedRange.Columns.Count);
            Range _range = _wks.Range["$C$2:$C$" + _row];
            _range.NumberFormatLocal = "0.00%";
            _wks.Range["D2", "D" + _row].NumberFormatLocal = "0.000";
            for (int r = 2; r < _row; r++)
            {
                for (int c = 1; c <= 5; c++)
                {
                    if (c != 2)
                    {
                        _wks.Cells[r, c] = _wks.Cells[r, c].Text;
                    }
                }
            }
            _wks.Cells[_row, 1] = "统计";
            _wks.Cells[_row, 4] = "=AVERAGE(D2:D3)";
            _wks.Range["A1", "E1"].Font.Bold = true;
            _wks.Range["A1", "E" + _row].EntireColumn.AutoFit();
            _wks.Range["A1", "E" + _row].HorizontalAlignment = XlHAlign.xlHAlignCenter;
            _range = _wks.Cells[2, "B"];
            _wks.Activate();
            _range.Select();
            _app.ActiveWindow.FreezePanes = true;
            Assert.Equal("2.500", _wks.Cells[3, 4].Text);
            _wkb.SaveAs(path, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange,
                XlSaveConflictResolution.xlLocalSessionChanges, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            _wkb.Close();
            _app.Quit();
            Assert.Equal(0, _app.Hwnd);

            using (XLWorkbook _book = new XLWorkbook(path))
            {
                IXLWorksheet _sheet = _book.Worksheet("Node");
                Assert.Equal(2.0, _sheet.Cell(3, 1).Value.GetNumber());
                Assert.Equal("000000000002", _sheet.Cell(3, 2).GetString());
                Assert.Equal(0.95, _sheet.Cell(3, 3).Value.GetNumber(), 6);
                Assert.Equal("0.00%", _sheet.Cell(3, 3).Style.NumberFormat.Format);
                Assert.Equal(2.5, _sheet.Cell(3, 4).Value.GetNumber(), 6);
                Assert.Equal("_", _sheet.Cell(3, 5).GetString());
                Assert.Equal("AVERAGE(D2:D3)", _sheet.Cell(4, 4).FormulaA1);
                Assert.True(_sheet.Cell(1, 1).Style.Font.Bold);
                Assert.Equal(XLAlignmentHorizontalValues.Center, _sheet.Cell(3, 3).Style.Alignment.Horizontal);
                Assert.Equal(1, _sheet.SheetView.SplitRow);
                Assert.Equal(1, _sheet.SheetView.SplitColumn);
            }
        }
    }
}
